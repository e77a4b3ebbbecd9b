/*
 * Shows a help dialog for the employee leave screen, with its text chosen once by a language code.
 * After the markup loads, the constructor sets the flow direction and assigns nine named elements
 * from an Arabic branch or an English branch. ApplyTheme may then replace five brush resources
 * with dark colours. Both buttons close the window. Figures such as balances and percentages
 * appear only as explanatory text and are not calculated here.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EmpLeaveHelpWindow : Window
    {
        /// <summary>
        /// Passing no argument or 0 yields Arabic. Any nonzero value, for example 1, yields
        /// English.
        /// </summary>
        public EmpLeaveHelpWindow(int language = 0)
        {
            // Has to precede the assignments, since the txt, lbl and btn fields are populated by
            // loading the markup.
            InitializeComponent();
            if (language == 0)
            {
                // Setting FlowDirection on the window is enough: child elements inherit it unless
                // they override it.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - إجازات الموظف";
                txtSubtitle.Text = "Employee Leave";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "عرض شامل لإجازات موظف محدد في سنة معينة.\n\n" +
                    "بطاقة الموظف:\n👤 الاسم | رقم الموظف | القسم | تاريخ التعيين\n" +
                    "📊 إجمالي مستحق | متبقي | نسبة الاستخدام\n\n" +
                    "aختر الموظف من القائمة المنسدلة\nثم اختر السنة لعرض البيانات.";
                lblS2.Text = "بطاقات الأرصدة";
                // The balance formula (entitled + carried + adjustment) and the 40%/80% colour
                // bands in the tips are plain text. Nothing in this class applies them.
                txtS2.Text = "بطاقة مستقلة لكل نوع إجازة:\n🔵 دائرة ملونة بلون النوع\n📊 شريط تقدم بصري (progress bar)\n\n" +
                    "تفاصيل كل بطاقة:\n— الإجمالي (مستحق + مرحّل + تعديل)\n— المستخدم\n— المعلق (إن وجد)\n— المتبقي (ملوّن حسب الحالة)\n\n" +
                    "📋 سجل الطلبات أسفل الشاشة:\nرقم الطلب | النوع | من/إلى | أيام | الحالة | السبب | العودة";
                lblS3.Text = "نصائح";
                txtS3.Text = "💡 ComboBox الموظف يدعم البحث بالكتابة\n" +
                    "💡 غيّر السنة لمقارنة أرصدة سنوات مختلفة\n" +
                    "💡 شريط التقدم: أخضر < 40% | أصفر 40-80% | أحمر > 80%\n" +
                    "💡 التصدير يشمل بيانات الموظف + الأرصدة + السجل\n" +
                    "💡 مفيد للموظف نفسه ولمدير HR\n" +
                    "💡 سجل الطلبات يشمل حالة العودة";
            }
            else
            {
                // Mirrors the Arabic branch property for property, so both languages set the same
                // nine elements.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Employee Leave";
                txtSubtitle.Text = "Employee Leave Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Complete leave view for a specific employee in a given year.\n\n" +
                    "Employee Card:\n👤 Name | Emp No | Department | Join Date\n" +
                    "📊 Total Entitled | Remaining | Utilization %\n\n" +
                    "Select employee from dropdown\nthen choose year to load data.";
                lblS2.Text = "Balance Cards";
                txtS2.Text = "Independent card per leave type:\n🔵 Colored dot matching type color\n📊 Visual progress bar\n\n" +
                    "Each card shows:\n— Total (entitled + carried + adjustment)\n— Taken\n— Pending (if any)\n— Remaining (color-coded)\n\n" +
                    "📋 Request history at bottom:\nCode | Type | From/To | Days | Status | Reason | Return";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 Employee ComboBox supports type-to-search\n" +
                    "💡 Change year to compare different years\n" +
                    "💡 Progress bar: green <40% | yellow 40-80% | red >80%\n" +
                    "💡 Export includes employee info + balances + history\n" +
                    "💡 Useful for employee self-service and HR\n" +
                    "💡 History includes return status";
            }
        }

        /// <summary>
        /// Only the true case does anything. It writes five keys into the window-level Resources
        /// with newly created brushes, so a false argument leaves the existing brushes untouched.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // ConvertFromString parses the hex string and returns object, so the result is
                // cast to Color before it is wrapped in a brush. An unparsable string would throw.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// OK and close both call Close, so neither button reports a different outcome to the
        /// caller.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}
