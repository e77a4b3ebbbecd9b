/*
 * Shows a fixed help page, in Arabic or English, about the employee deductions report and tips for
 * using it. The constructor stores the language and the starting mode from App.IsDarkMode, writes
 * the texts through ApplyLanguage, and then colors the window through ApplyTheme. This page has
 * two cards, card1 and card2, which ApplyTheme colors directly. Both buttons simply close the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class DeductionsReportHelpWindow : Window
    {
        /// <summary>
        /// 0 picks Arabic with right-to-left layout. Every other value picks English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// InitializeComponent comes first so that the named text blocks, button and cards exist
        /// before ApplyLanguage and ApplyTheme write to them.
        /// </summary>
        public DeductionsReportHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Swaps five brush entries in the window's Resources for the requested mode and remembers
        /// that mode. It can be called again at any time to recolor the window.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            } else {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Only two cards exist on this page, so only card1 and card2 get the direct Background
            // assignment.
            var cardBk = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBk; card2.Background = cardBk;
        }

        /// <summary>
        /// Each call parses the hex code and allocates a new opaque brush. For example, "#F8FAFC"
        /// gives R 248, G 250, B 252.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // The Arabic branch also mirrors the window with RightToLeft, and the English branch
            // restores LeftToRight.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير الخصومات";
                txtHelpSubtitle.Text = "شرح تقرير خصومات الموظفين";
                txtC1Title.Text = "محتوى التقرير";
                txtC1Body.Text = "• تقرير شامل لكل خصومات الموظفين من employee_deductions\n• يعرض: كود الموظف + الاسم + نوع الخصم + الطريقة + المبلغ + نشط\n• الطريقة: ثابت (Fixed) أو نسبة% (Percentage) أو أيام (Days)\n• المبلغ يظهر بلون أحمر عريض\n• 4 بطاقات: إجمالي السجلات + نشط + إجمالي المبالغ + عدد الموظفين\n• بحث فوري بالاسم أو الكود أو نوع الخصم";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text = "• البحث يعمل فوراً عند الكتابة\n• الإحصائيات تتحدث مع نتائج البحث\n• CSV Export يستخدم quotes للحقول النصية (يتعامل مع الفواصل في الأسماء)\n• 🖨\uFE0F طباعة + 📊 تصدير CSV\n• 🔄 تحديث يعيد تحميل البيانات ويمسح البحث";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Deductions Report Help";
                txtHelpSubtitle.Text = "Employee deductions report";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text = "• Comprehensive report of all employee deductions\n• Shows: Employee code + Name + Type + Method + Amount + Active\n• Method: Fixed, Percentage%, or Days\n• Amount shown in red bold\n• 4 cards: Total records + Active + Total amount + Employees count\n• Instant search by name, code or deduction type";
                txtC2Title.Text = "Tips";
                txtC2Body.Text = "• Search works instantly while typing\n• Stats update with search results\n• CSV Export uses quotes for text fields (handles commas in names)\n• 🖨\uFE0F Print + 📊 CSV Export\n• 🔄 Refresh reloads data and clears search";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}
