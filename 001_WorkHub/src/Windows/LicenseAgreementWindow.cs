/*
 * Shows the program's licence terms in Arabic or English inside a window whose whole UI is built
 * in code, with no XAML. It runs in one of two modes. In the gating mode it has agree and disagree
 * buttons. In the view-only mode it has a single Close button. RequireAcceptance builds the gating
 * mode, shows it modally and returns Accepted. The constructor lays out a DockPanel with a header
 * on top, the buttons at the bottom and the scrollable terms filling the rest. Accepted becomes
 * true only through the agree button, so any other way of closing the window reports refusal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    /// <summary>
    /// اتفاقية ترخيص البرنامج. requireAcceptance = true: زرا «أوافق» و«لا أوافق» وتُرجع
    /// ShowDialog() true فقط عند الضغط على «أوافق»؛ false: عرض فقط بزر «إغلاق».
    /// </summary>
    public class LicenseAgreementWindow : Window
    {
        /// <summary>
        /// Starts false and is set true only by the agree button's handler, so pressing disagree or
        /// closing the window from the title bar leaves it false.
        /// </summary>
        public bool Accepted { get; private set; }

        /// <summary>تعرض الاتفاقية قبل التسجيل وتُرجع هل وافق المستخدم عليها.</summary>
        public static bool RequireAcceptance(Window owner)
        {
            // The gating mode is always used here, and the language is Arabic only when
            // App.Language is 0; any other value gives the English texts.
            var w = new LicenseAgreementWindow(true, App.Language == 0);
            // WPF throws if Owner is set to a window that has never been shown, so the owner is
            // attached only once it is loaded; otherwise the dialog opens without an owner.
            if (owner != null && owner.IsLoaded) w.Owner = owner;
            // Blocks until a button sets DialogResult or the window is closed; the returned value
            // is ignored because Accepted carries the same answer.
            w.ShowDialog();
            return w.Accepted;
        }

        /// <summary>
        /// The ar flag drives every language-dependent choice: title, flow direction, button
        /// captions and which terms text is shown.
        /// </summary>
        public LicenseAgreementWindow(bool requireAcceptance, bool ar)
        {
            Title = ar ? "اتفاقية الترخيص" : "Licence Agreement";
            Width = 680; Height = 640;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            // Right-to-left also mirrors the horizontal footer, so in Arabic the agree button
            // appears on the right.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            bool dark = App.IsDarkMode;
            Background = B(dark ? "#0F172A" : "#F8FAFC");

            var root = new DockPanel();
            var head = new Border { Background = B("#1E40AF"), Padding = new Thickness(20, 16, 20, 16) };
            // Reuses Title, so the title must be assigned before this line.
            head.Child = new TextBlock { Text = "📜 " + Title, FontSize = 20, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
            // DockPanel fills the remaining space with its last child, so the header and footer
            // must be added before the ScrollViewer that is added last.
            DockPanel.SetDock(head, Dock.Top); root.Children.Add(head);

            var foot = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 12, 0, 14) };
            if (requireAcceptance)
            {
                // Setting DialogResult closes the window, but WPF allows it only for a window
                // opened with ShowDialog, so this mode must be shown modally.
                foot.Children.Add(Btn(ar ? "✓ أوافق" : "✓ I Agree", "#16A34A", () => { Accepted = true; DialogResult = true; }));
                // Sets DialogResult false and closes the window without touching Accepted, which
                // stays false.
                foot.Children.Add(Btn(ar ? "✕ لا أوافق" : "✕ I Do Not Agree", "#DC2626", () => DialogResult = false));
            }
            else foot.Children.Add(Btn(ar ? "إغلاق" : "Close", "#475569", Close));
            DockPanel.SetDock(foot, Dock.Bottom); root.Children.Add(foot);

            // The terms are one plain string; the blank lines between clauses become paragraph
            // gaps because the text wraps inside a fixed-width card.
            var text = new TextBlock { Text = ar ? TermsAr : TermsEn, TextWrapping = TextWrapping.Wrap, FontSize = 13, LineHeight = 22, Foreground = B(dark ? "#CBD5E1" : "#334155") };
            var card = new Border { Background = B(dark ? "#1E293B" : "#FFFFFF"), CornerRadius = new CornerRadius(10), Padding = new Thickness(18), Child = text };
            // The vertical scroll bar appears only when the wrapped terms are taller than the
            // space left between header and footer.
            root.Children.Add(new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(16, 14, 16, 0), Content = card });
            Content = root;
        }

        /// <summary>
        /// Adapts a parameterless action to the Click event, discarding the sender and event
        /// arguments, so the callers can pass Close or a lambda directly.
        /// </summary>
        private static Button Btn(string text, string color, System.Action click)
        {
            var b = new Button { Content = text, MinWidth = 130, Height = 36, Margin = new Thickness(6, 0, 6, 0), Foreground = Brushes.White, Background = B(color), BorderThickness = new Thickness(0), FontWeight = FontWeights.SemiBold, Cursor = System.Windows.Input.Cursors.Hand };
            b.Click += (s, e) => click();
            return b;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on each call; a malformed string makes
        /// ColorConverter throw.
        /// </summary>
        private static SolidColorBrush B(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// The Arabic and English texts are separate constants with parallel numbered clauses, so a
        /// change to one has to be repeated in the other.
        /// </summary>
        private const string TermsAr =
            "اتفاقية ترخيص استخدام برنامج Work Hub\n\n" +
            "١. الترخيص: يُمنح المشترك ترخيصاً غير حصرى وغير قابل للتحويل لاستخدام البرنامج لإدارة شؤون موظفى شركته طوال مدة الاشتراك المدفوع أو الفترة التجريبية، وفى حدود الخطة المختارة وعدد الموظفين والمستخدمين والإضافات المشمولة بها.\n\n" +
            "٢. القيود: لا يجوز نسخ البرنامج أو بيعه أو تأجيره أو إعادة ترخيصه للغير، ولا تعديله أو فك تجميعه أو الهندسة العكسية له، ولا تعطيل أو تجاوز فحص الترخيص والاشتراك.\n\n" +
            "٣. الاشتراك والدفع: تُفعَّل الخطة أو تُجدَّد فقط بعد تأكيد بوابة الدفع أن الفاتورة مدفوعة. عند انتهاء الاشتراك تتوقف الخصائص المدفوعة حتى التجديد، وتبقى بيانات الشركة محفوظة.\n\n" +
            "٤. البيانات: بيانات الشركة وموظفيها ملك للمشترك، وهو المسؤول عن صحتها وعن الحصول على موافقة موظفيه عند اللزوم، وعن أخذ نسخ احتياطية منها. تُستخدم البيانات المرسلة إلى خوادم الشركة فقط لتقديم الخدمة (المزامنة، التطبيق المحمول، الدعم).\n\n" +
            "٥. الضمان: يُقدَّم البرنامج «كما هو». نبذل جهدنا لصحة الحسابات (الرواتب، الإجازات، نهاية الخدمة...) لكن على المشترك مراجعة النتائج قبل اعتمادها ومطابقتها لأنظمة بلده.\n\n" +
            "٦. حدود المسؤولية: لا نتحمل أى أضرار غير مباشرة أو تبعية أو فقد بيانات أو أرباح، ولا تتجاوز مسؤوليتنا فى كل الأحوال قيمة ما دفعه المشترك عن آخر اثنى عشر شهراً.\n\n" +
            "٧. الإنهاء: ينتهى الترخيص تلقائياً عند مخالفة هذه الشروط أو انتهاء الاشتراك دون تجديد.\n\n" +
            "٨. التحديثات: قد تصدر تحديثات تلقائية للبرنامج وتسرى عليها هذه الاتفاقية.\n\n" +
            "بالضغط على «أوافق» تقر بأنك قرأت هذه الاتفاقية ووافقت عليها نيابة عن شركتك.";

        private const string TermsEn =
            "Work Hub Software Licence Agreement\n\n" +
            "1. Licence: the subscriber is granted a non-exclusive, non-transferable licence to use the software to manage its own employees for the term of the paid subscription or the trial, within the limits of the chosen plan, its employee and user counts and the add-ons it includes.\n\n" +
            "2. Restrictions: you may not copy, sell, rent or sub-license the software, modify, decompile or reverse-engineer it, or disable or bypass the licence and subscription checks.\n\n" +
            "3. Subscription and payment: a plan is activated or renewed only after the payment provider confirms that the invoice is paid. When the subscription ends, paid features stop until renewal; the company's data is kept.\n\n" +
            "4. Data: the company's and its employees' data belong to the subscriber, who is responsible for its accuracy, for obtaining employees' consent where required, and for keeping backups. Data sent to our servers is used only to provide the service (sync, mobile app, support).\n\n" +
            "5. Warranty: the software is provided \"as is\". We strive for correct calculations (payroll, leave, end of service...) but the subscriber must review results before approving them and check them against the laws of its country.\n\n" +
            "6. Limitation of liability: we are not liable for indirect or consequential damages or loss of data or profit, and our liability never exceeds what the subscriber paid in the last twelve months.\n\n" +
            "7. Termination: the licence ends automatically on breach of these terms or when the subscription ends without renewal.\n\n" +
            "8. Updates: the software may be updated automatically; this agreement applies to updates.\n\n" +
            "By clicking \"I Agree\" you confirm that you have read this agreement and accept it on behalf of your company.";
    }
}
