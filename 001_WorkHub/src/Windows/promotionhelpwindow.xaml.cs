/*
 * Shows a static help dialog for the promotion screens. The constructor picks one of two fixed
 * text sets, Arabic when language is 0 and English for any other value. It writes that text into
 * the title, subtitle, OK button and three labeled sections, and isAddMode changes only the title.
 * ApplyTheme can then be called to swap in dark brushes, and both buttons simply close the window.
 * No state is kept beyond what the constructor writes into the controls.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class PromotionHelpWindow : Window
    {
        /// <summary>
        /// Both parameters are optional, so new PromotionHelpWindow() gives the Arabic list-screen
        /// variant. Passing isAddMode true swaps only the title, while the three sections stay the
        /// same in both modes.
        /// </summary>
        public PromotionHelpWindow(int language = 0, bool isAddMode = false)
        {
            // Must run before any text is assigned, because the named controls such as txtTitle
            // and btnOK are created by this call and are null until then.
            InitializeComponent();
            // Only 0 selects Arabic; 1, 2 or a negative value all fall through to the English
            // branch.
            if (language == 0)
            {
                // Setting the direction on the window mirrors the layout of every child element
                // that inherits it, so the Arabic text reads right to left.
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtTitle.Text = isAddMode ? "مساعدة - إضافة/تعديل ترقية" : "مساعدة - الترقيات";
                txtSubtitle.Text = "دليل استخدام شاشات الترقيات";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "نظام الترقيات يتيح تسجيل وتتبع جميع الترقيات الوظيفية للموظفين.\n\n" +
                    "يشمل مقارنة بين الوضع قبل وبعد الترقية:\n" +
                    "• المسمى الوظيفي (القديم → الجديد)\n" +
                    "• الدرجة الوظيفية\n" +
                    "• القسم\n" +
                    "• المشروع\n" +
                    "• استحقاق التذاكر (كل سنة / كل سنتين)\n" +
                    "• الوضع العائلي (أعزب / عائلي)\n" +
                    "• الراتب مع حساب الفرق تلقائياً\n\n" +
                    "عند اختيار موظف، يتم تعبئة بياناته الحالية تلقائياً في خانة \"قبل الترقية\".\n\n" +
                    "⚠️ الترقية سجل توثيقي ولا تغيّر راتب الموظف ولا بياناته. لتعديل الراتب الذي يدخل المسير استخدم شاشة «زيادات الرواتب» ثم «تطبيق»، وتُعدَّل البدلات (السكن، المواصلات وغيرها) من شاشتي «رواتب الموظفين» و«البدلات».";
                lblS2.Text = "المقارنة (قبل ← بعد)";
                txtS2.Text = "الشاشة مقسمة لجزئين:\n\n" +
                    "🔴 قبل الترقية (أحمر فاتح) — الوضع الحالي للموظف، يتم تعبئته تلقائياً\n" +
                    "🟢 بعد الترقية (أخضر فاتح) — الوضع الجديد بعد الترقية\n\n" +
                    "فرق الراتب يُحسب ويظهر في الملخص الجانبي:\n" +
                    "• أخضر (+) = زيادة\n" +
                    "• أحمر (-) = تخفيض\n\n" +
                    "يمكن إرفاق قرار الترقية (PDF/صورة).";
                lblS3.Text = "نصائح مفيدة";
                txtS3.Text = "💡 كود الترقية يُنشأ تلقائياً (PRM-XXXXX)\n" +
                    "💡 بيانات الموظف الحالية تُعبأ تلقائياً عند اختياره\n" +
                    "💡 متوسط الزيادة يظهر في بطاقة إحصائية\n" +
                    "💡 يمكن إرفاق قرار الترقية الرسمي\n" +
                    "💡 النقر المزدوج على ترقية يفتحها للتعديل\n" +
                    "💡 الحذف نهائي — تأكد قبل الحذف";
            }
            else
            {
                // Both branches set FlowDirection explicitly, so the window's direction always
                // follows the language argument rather than any earlier value.
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtTitle.Text = isAddMode ? "Help - Add/Edit Promotion" : "Help - Promotions";
                txtSubtitle.Text = "Promotions Module Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "The promotions module tracks all employee career advancements.\n\n" +
                    "Includes before/after comparison:\n" +
                    "• Job Title (Old → New)\n" +
                    "• Job Grade\n• Department\n• Project\n" +
                    "• Ticket Entitlement (every year / every two years)\n" +
                    "• Family Status (Single / Family)\n" +
                    "• Salary with auto-calculated difference\n\n" +
                    "When selecting an employee, current data auto-fills in the 'Before' section.\n\n" +
                    "⚠️ A promotion is a record only and does not change the employee's salary or data. To change the salary used in payroll, use «Salary Increments» then «Apply»; allowances (housing, transport, etc.) are changed from the «Employee Salaries» and «Allowances» screens.";
                lblS2.Text = "Comparison (Before → After)";
                txtS2.Text = "The form is split into two sections:\n\n" +
                    "🔴 Before Promotion (red background) — Current employee status, auto-filled\n" +
                    "🟢 After Promotion (green background) — New status after promotion\n\n" +
                    "Salary difference shows in sidebar summary:\n" +
                    "• Green (+) = Increase\n• Red (-) = Decrease\n\n" +
                    "Attach official promotion decision (PDF/image).";
                lblS3.Text = "Helpful Tips";
                txtS3.Text = "💡 Promo code auto-generated (PRM-XXXXX)\n" +
                    "💡 Current employee data auto-fills on selection\n" +
                    "💡 Average increase shown in stat card\n" +
                    "💡 Attach official promotion documents\n" +
                    "💡 Double-click to edit a promotion\n" +
                    "💡 Deletion is permanent";
            }
        }

        /// <summary>
        /// Only the dark case is handled. With false nothing is written and the window keeps
        /// whatever brushes it already has, so calling true and then false does not bring the
        /// earlier colors back.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Each call creates new brushes for the same five keys. Elements pick up the
                // replacement only if they look these keys up through DynamicResource, since a
                // static lookup resolves once.
                this.Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                this.Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                this.Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Neither handler sets DialogResult, so if the window was opened with ShowDialog, closing
        /// through either button makes ShowDialog return false.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}
