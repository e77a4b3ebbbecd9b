/*
 * Fills a four-card help dialog with Arabic or English text and paints it in a dark or light
 * palette. The constructor fixes the language for the window's lifetime and takes the starting
 * theme from the app-wide App.IsDarkMode flag. ApplyTheme stays public, so a caller can switch
 * palettes on an open window without rebuilding it. Both buttons only close the window.
 */
using System;
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class ScheduleInterviewHelpWindow : Window
    {
        /// <summary>
        /// Language code read only by ApplyLanguage: 0 selects Arabic, and any other value (1, 2,
        /// -1) falls through to English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// The default of 0 means a caller that passes no argument gets the Arabic, right-to-left
        /// layout.
        /// </summary>
        public ScheduleInterviewHelpWindow(int language = 0)
        {
            // InitializeComponent must run first, because ApplyLanguage and ApplyTheme write to
            // the named XAML elements (txtHelpTitle, card1 and so on), which are null until it
            // runs.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            // Passes the flag it just read, so the window opens matching the app's current theme.
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces the five brush entries in the window's own Resources dictionary, then sets the
        /// four card backgrounds directly. Each call builds new brush objects rather than changing
        /// existing ones.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored first because the card brush choice below reads the field, not the parameter.
            // After this line the two are equal.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // The light branch uses the shared Brushes.White for the card resource instead of
                // a parsed hex brush.
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // Same choice as the CardBackgroundBrush resource above, applied straight to each card
            // so the cards get the colour whatever brush their XAML names. The dark case calls TB
            // again, so this is a separate brush instance from the resource entry.
            var cb = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cb; card2.Background = cb; card3.Background = cb; card4.Background = cb;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string with ColorConverter and wraps the result in a new
        /// SolidColorBrush. A string the converter cannot parse throws instead of falling back to a
        /// default colour.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Sets FlowDirection, every title and body TextBlock, and the OK button label
            // together, so the two branches must assign the same set of elements.
            if (_language == 0)
            {
                // FlowDirection is an inherited WPF property, so setting it on the window mirrors
                // the whole layout for Arabic.
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة جدولة المقابلة";
                txtHelpSubtitle.Text = "كيفية تحديد موعد مقابلة مع المرشحين";
                txtC1Title.Text = "بيانات المقابلة";
                // Each "\n" starts a new bullet line inside one TextBlock. The text only describes
                // the scheduling screen; nothing here enforces it.
                txtC1Body.Text = "• الكود يُنشأ تلقائياً بصيغة INT00001\n• اختر المرشح — تظهر بطاقة معلومات (تقييم، خبرة، حالة)\n• يمكن ربط المقابلة بإعلان وظيفي (اختياري)\n• نوع المقابلة: حضوري، هاتفي، فيديو، لجنة، تقني، HR، نهائي\n• الجولة: من 1 إلى 4 (أول مقابلة ← نهائية)";
                txtC2Title.Text = "الموعد والمكان";
                txtC2Body.Text = "• حدد التاريخ (الافتراضي: غداً)\n• اختر وقت البداية والنهاية (كل 30 دقيقة: 07:00-21:00)\n• حدد المدة: 15، 30، 45، 60، 90، أو 120 دقيقة\n• أدخل المكان (اسم الغرفة أو العنوان)\n• أدخل رابط الاجتماع للمقابلات الافتراضية (Zoom/Teams)";
                txtC3Title.Text = "لجنة المقابلة";
                txtC3Body.Text = "• اختر المحاور الرئيسي من قائمة الموظفين\n• اختر قالب المقابلة (الأسئلة المعدة مسبقاً)\n• أضف أعضاء لجنة إضافيين في حقل نصي (اختياري)\n• أضف ملاحظات خاصة بالمقابلة\n• القالب يساعد في توحيد الأسئلة عبر المقابلات";
                txtC4Title.Text = "حالات المقابلة";
                txtC4Body.Text = "• مجدولة: تم تحديد الموعد\n• مؤكدة: المرشح أكد الحضور\n• قيد التنفيذ: المقابلة جارية الآن\n• مكتملة: انتهت المقابلة\n• ملغاة / لم يحضر / أُعيد جدولتها\n• عند الحفظ، يتحول حالة المرشح تلقائياً إلى «مقابلة»";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Schedule Interview Help";
                txtHelpSubtitle.Text = "How to schedule interviews with candidates";
                txtC1Title.Text = "Interview Details";
                txtC1Body.Text = "• Code auto-generated as INT00001\n• Select candidate — info card shows (rating, exp, status)\n• Optionally link to a job posting\n• Types: In-Person, Phone, Video, Panel, Technical, HR, Final\n• Round: 1 to 4 (first interview → final)";
                txtC2Title.Text = "Schedule & Location";
                txtC2Body.Text = "• Select date (default: tomorrow)\n• Choose start and end time (30 min intervals: 07:00-21:00)\n• Set duration: 15, 30, 45, 60, 90, or 120 minutes\n• Enter location (room name or address)\n• Enter meeting link for virtual interviews (Zoom/Teams)";
                txtC3Title.Text = "Interview Panel";
                txtC3Body.Text = "• Select lead interviewer from employees list\n• Choose interview template (pre-defined questions)\n• Add extra panel members in text field (optional)\n• Add notes specific to this interview\n• Templates help standardize questions across interviews";
                txtC4Title.Text = "Interview Statuses";
                txtC4Body.Text = "• Scheduled: appointment set\n• Confirmed: candidate confirmed attendance\n• In Progress: interview happening now\n• Completed: interview finished\n• Cancelled / No Show / Rescheduled\n• On save, candidate status auto-changes to 'Interview'";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}
