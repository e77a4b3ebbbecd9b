/*
 * Fills a help window for the monthly attendance calendar with text in one of two languages and
 * colours it for a light or dark theme. The constructor loads the XAML, stores the language code,
 * reads the app-wide dark-mode flag, and then runs ApplyLanguage followed by ApplyTheme. Both of
 * those write to named elements, so they only work after InitializeComponent. Theme brushes are
 * swapped through the window's resource dictionary, while the four cards also receive a directly
 * set background. Both buttons simply close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AttendanceCalendarHelpWindow : Window
    {
        /// <summary>
        /// Only 0 selects Arabic; every other value, such as 1 or 7, falls through to the English
        /// text in ApplyLanguage.
        /// </summary>
        private int _language; // 0=Arabic, 1=English
        /// <summary>
        /// Holds the theme last passed to ApplyTheme; it starts as App.IsDarkMode and decides the
        /// card background.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The default of 0 means a caller that passes no argument gets the Arabic, right-to-left
        /// layout.
        /// </summary>
        public AttendanceCalendarHelpWindow(int language = 0)
        {
            // Must run first because it creates txtHelpTitle, card1 and the other named elements,
            // which are null until then; ApplyLanguage and ApplyTheme would throw if moved above
            // it.
            InitializeComponent();
            _language  = language;
            // The flag is read once here, so a later change to App.IsDarkMode reaches this window
            // only if ApplyTheme is called again.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The title-bar close and the OK button do the same thing, so the caller cannot tell which
        /// one was used.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        // ═══ ApplyTheme ═══
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            // Replacing entries in Resources updates elements that use these keys through
            // DynamicResource; any StaticResource use keeps the brush it resolved at load time.
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"]  = TB("#F1F5F9");
                Resources["TextForegroundBrush"]   = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // The light card brush is the shared Brushes.White, while every TB call builds a
                // new brush object.
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]  = TB("#1E293B");
                Resources["TextForegroundBrush"]   = TB("#475569");
            }

            // Update card backgrounds explicitly
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // A Background set locally in code outranks a style or resource value the card got
            // from XAML, so the cards follow this brush even if they never look up
            // CardBackgroundBrush. The dark value repeats the CardBackgroundBrush hex above, so
            // the two stay equal only if they are edited together.
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Parses a string such as "#1E293B" with WPF's ColorConverter and wraps the resulting
        /// Color in a new SolidColorBrush; a malformed string makes ConvertFromString throw, so
        /// every hex literal must stay valid.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ═══ ApplyLanguage ═══
        private void ApplyLanguage()
        {
            // Sets every caption in one pass from the stored language. It runs only from the
            // constructor, so changing _language later would not re-translate the window.
            if (_language == 0) // Arabic
            {
                // FlowDirection on the window is inherited by its children, which mirrors the
                // whole layout for right-to-left reading, not only the text blocks.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة تقويم الحضور";
                txtHelpSubtitle.Text = "كيفية قراءة واستخدام تقويم الحضور الشهري";
                txtCard1Title.Text   = "قراءة التقويم";
                // Each body is one string with "\n" separators, so the bullet lines render as
                // separate lines inside a single text block.
                txtCard1Body.Text    =
                    "• كل صف يمثل موظف واحد\n" +
                    "• كل عمود يمثل يوم من أيام الشهر\n" +
                    "• الخلية تعرض رمز حالة الحضور لذلك اليوم\n" +
                    "• أعمدة الملخص على اليمين تعرض إجمالي كل حالة\n" +
                    "• رؤوس الأعمدة تعرض رقم اليوم واسمه المختصر";
                txtCard2Title.Text   = "دليل الألوان والرموز";
                txtCard2Body.Text    =
                    "• P (أخضر): حاضر - سجل حضوراً في الموعد\n" +
                    "• A (أحمر): غائب - لم يسجل حضوراً\n" +
                    "• L (أصفر): متأخر - سجل حضوراً بعد الموعد\n" +
                    "• V (أزرق): إجازة - في إجازة معتمدة\n" +
                    "• H (بنفسجي): عطلة رسمية\n" +
                    "• ½ (برتقالي): نصف يوم\n" +
                    "• W (رمادي): عطلة نهاية الأسبوع";
                txtCard3Title.Text   = "التنقل والفلترة";
                txtCard3Body.Text    =
                    "• ◀ ▶ للتنقل بين الأشهر\n" +
                    "• 📍 للعودة للشهر الحالي\n" +
                    "• فلتر القسم لعرض موظفي قسم معين فقط\n" +
                    "• انقر مرتين على أي خلية لعرض تفاصيل الحضور\n" +
                    "• العطل الرسمية تظهر بعمود بنفسجي الرأس\n" +
                    "• عطلة نهاية الأسبوع تظهر بعمود رمادي الرأس";
                txtCard4Title.Text   = "ملاحظات";
                txtCard4Body.Text    =
                    "• أيام عطلة نهاية الأسبوع تُقرأ من جدول الورديات\n" +
                    "• العطل الرسمية تُقرأ تلقائياً من جدول العطل\n" +
                    "• الأيام المستقبلية تظهر فارغة (بدون حالة)\n" +
                    "• الأيام الماضية بدون سجل تُعتبر غياب تلقائياً\n" +
                    "• أعمدة الملخص تساعد في التقييم السريع لكل موظف";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                // Sets the same elements as the Arabic branch and restores left-to-right flow; an
                // element set in only one branch would keep its XAML text in the other language.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Attendance Calendar Help";
                txtHelpSubtitle.Text = "How to read and use the monthly attendance calendar";
                txtCard1Title.Text   = "Reading the Calendar";
                txtCard1Body.Text    =
                    "• Each row represents one employee\n" +
                    "• Each column represents a day of the month\n" +
                    "• Each cell shows the attendance status code for that day\n" +
                    "• Summary columns on the right show totals per status\n" +
                    "• Column headers show day number and abbreviated name";
                txtCard2Title.Text   = "Color & Symbol Guide";
                txtCard2Body.Text    =
                    "• P (green): Present - checked in on time\n" +
                    "• A (red): Absent - no check-in recorded\n" +
                    "• L (yellow): Late - checked in after shift start\n" +
                    "• V (blue): On approved leave\n" +
                    "• H (purple): Public holiday\n" +
                    "• ½ (orange): Half day\n" +
                    "• W (gray): Weekend day off";
                txtCard3Title.Text   = "Navigation & Filtering";
                txtCard3Body.Text    =
                    "• ◀ ▶ to navigate between months\n" +
                    "• 📍 to return to current month\n" +
                    "• Department filter to show specific department only\n" +
                    "• Double-click any cell to view attendance details\n" +
                    "• Public holidays show with purple column header\n" +
                    "• Weekends show with gray column header";
                txtCard4Title.Text   = "Notes";
                txtCard4Body.Text    =
                    "• Weekend days are read from work schedule settings\n" +
                    "• Public holidays are read automatically from holidays table\n" +
                    "• Future days appear empty (no status)\n" +
                    "• Past days without records are automatically marked absent\n" +
                    "• Summary columns help quick evaluation of each employee";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}
