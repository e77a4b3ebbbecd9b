/*
 * Shows a read-only help dialog describing manager levels, permissions and notes for the managers
 * screen. The constructor stores the language code and the app-wide dark-mode flag. It then calls
 * ApplyLanguage to fill every text block and ApplyTheme to set the brush resources and the two
 * cards' backgrounds. ApplyTheme is public and can be called again later to switch modes, and both
 * buttons just close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class ManagersHelpWindow : Window
    {
        /// <summary>
        /// Language 0 selects Arabic and any other value selects English. It is set once in the
        /// constructor and read by ApplyLanguage.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the mode last applied. It starts from App.IsDarkMode and is overwritten on every
        /// ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public ManagersHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            // Passing the stored flag makes the window open in the same mode as the application.
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Both branches assign all five keys, so a call with false after a call with true fully
        /// replaces the dark brushes with light ones.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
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
                // Brushes.White is the shared predefined white brush, used here instead of a new
                // brush from TB.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // card1 and card2 get their Background set directly, using the same colors as
            // CardBackgroundBrush above. A direct assignment is not updated by later resource
            // changes, so it is repeated on every call.
            var cardBg = _isDarkMode ? TB("#1E293B") : (SolidColorBrush)Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
        }

        /// <summary>
        /// Parses a hex color string such as "#0F172A" and wraps it in a new brush on each call. A
        /// string ColorConverter cannot parse makes ConvertFromString throw.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Each branch sets the flow direction, titles, both card bodies and the OK caption, so
            // every visible string is replaced for the chosen language.
            if (_language == 0) // عربي
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة إدارة المديرين";
                txtHelpSubtitle.Text = "تحديد المديرين وصلاحياتهم";

                txtC1Title.Text = "المستويات والصلاحيات";
                txtC1Body.Text =
                    "المستويات:\n" +
                    "• مشرف (TeamLead): يرى فريقه فقط\n" +
                    "• مدير (Manager): يرى قسمه\n" +
                    "• مدير عام (Director): يرى كل الأقسام\n" +
                    "• مسؤول (Admin): كل الصلاحيات\n\n" +
                    "الصلاحيات:\n" +
                    "👁️ عرض كل الفرق: يرى كل الموظفين لا فريقه فقط\n" +
                    "📊 التقارير: يستطيع عرض تقارير الحضور والإجازات\n" +
                    "📋 اعتماد الإجازات: يقبل/يرفض طلبات الإجازة\n" +
                    "📱 تفعيل الأجهزة: يفعّل أجهزة الموظفين للحضور\n" +
                    "📍 مواقع العمل: يحدد مواقع تسجيل الحضور";
                txtC2Title.Text = "ملاحظات";
                txtC2Body.Text =
                    "• الموظف الواحد يُسجّل مديراً مرة واحدة فقط\n" +
                    "• والتعديل لا يغيّر الموظف — بل المستوى والصلاحيات فقط\n" +
                    "• والحذف = حذف ناعم (is_deleted)\n" +
                    "• والجدول في PostgreSQL (cloud) لا SQL Server\n" +
                    "• ✅ = مفعّل | ⬜ = غير مفعّل\n" +
                    "• بحث فوري بالاسم أو الكود";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Managers Help";
                txtHelpSubtitle.Text = "Define managers and permissions";

                txtC1Title.Text = "Levels & Permissions";
                txtC1Body.Text =
                    "Levels:\n" +
                    "• TeamLead: sees own team only\n" +
                    "• Manager: sees own department\n" +
                    "• Director: sees all departments\n" +
                    "• Admin: full access\n\n" +
                    "Permissions:\n" +
                    "👁️ View All Teams: see all employees\n" +
                    "📊 Reports: access attendance & leave reports\n" +
                    "📋 Approve Leave: accept/reject leave requests\n" +
                    "📱 Activate Devices: activate employee devices\n" +
                    "📍 Work Locations: set attendance locations";
                txtC2Title.Text = "Notes";
                txtC2Body.Text =
                    "• Each employee can be registered as manager once\n" +
                    "• Edit doesn't change employee — only level & permissions\n" +
                    "• Delete = soft delete (is_deleted)\n" +
                    "• Table is in PostgreSQL (cloud) not SQL Server\n" +
                    "• ✅ = Enabled | ⬜ = Disabled\n" +
                    "• Instant search by name or code";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}
