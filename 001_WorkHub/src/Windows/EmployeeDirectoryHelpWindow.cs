/*
 * Shows a single-mode help dialog for the employee directory screen, with three titled sections in
 * Arabic or English. The constructor takes only a language code and sets all text once. There is
 * no add mode here, so the title is fixed per language. ApplyTheme swaps five window brushes to a
 * dark palette, and both buttons close the window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EmployeeDirectoryHelpWindow : Window
    {
        public EmployeeDirectoryHelpWindow(int language = 0)
        {
            // Must run first, because it creates the named controls that the text assignments
            // below write to.
            InitializeComponent();
            // Language 0 gives Arabic with right-to-left flow, which every child element inherits;
            // all other values give English.
            if (language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - دليل الموظفين";
                txtSubtitle.Text = "دليل استخدام شاشة الدليل";
                btnOK.Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                txtS1.Text = "دليل الموظفين يعرض جميع الموظفين في شكل بطاقات مرئية سهلة التصفح.\n\nكل بطاقة تعرض: الأحرف الأولى، الاسم، المسمى الوظيفي، القسم، الجوال، البريد، والحالة.\n\nالشريط الملون أعلى البطاقة يشير للحالة: أخضر = نشط، أحمر = غير نشط.";

                lblS2.Text = "البحث والفلترة";
                // The filters and the view toggle listed here belong to the directory screen; this
                // window only describes them and holds no link to that screen.
                txtS2.Text = "🔍 البحث: بالاسم، الكود، رقم الجوال، أو القسم\n🏢 فلتر القسم: اختر قسماً محدداً أو كل الأقسام\n📌 فلاتر المشروع والمسمى الوظيفي والكفيل وفئة الدفع (موظفون / عمالة تشغيلية): يمكن الجمع بينها\n📊 البطاقات الإحصائية: انقر لفلترة حسب الحالة\n\n🔄 تبديل العرض: بطاقات ↔ جدول\nزر التبديل في الشريط العلوي يغير بين وضع البطاقات والجدول.";

                lblS3.Text = "نصائح مفيدة";
                txtS3.Text = "💡 انقر على أي بطاقة لفتح ملف الموظف\n💡 النقر المزدوج في وضع الجدول يفتح الملف\n💡 البحث يعمل فورياً أثناء الكتابة\n💡 البطاقة الزرقاء تعرض عدد الأقسام\n💡 يمكنك الإضافة مباشرة من هنا\n💡 الأحرف الأولى تُستخرج تلقائياً من الاسم";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Employee Directory";
                txtSubtitle.Text = "Directory Guide";
                btnOK.Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = "The Employee Directory displays all employees as visual cards for easy browsing.\n\nEach card shows: initials, name, job title, department, mobile, email, and status.\n\nThe colored bar at top indicates status: green = active, red = inactive.";

                lblS2.Text = "Search & Filter";
                txtS2.Text = "🔍 Search: by name, code, mobile, or department\n🏢 Department filter: select specific or all\n📌 Project, Position, Sponsor and Pay Category (Staff / Operative) filters can be combined\n📊 Stat cards: click to filter by status\n\n🔄 Toggle view: Cards ↔ Table\nToggle button in header switches between card and table view.";

                lblS3.Text = "Helpful Tips";
                txtS3.Text = "💡 Click any card to open employee profile\n💡 Double-click in table view opens profile\n💡 Search works instantly as you type\n💡 Blue card shows department count\n💡 Add employees directly from here\n💡 Initials auto-extracted from name";
            }
        }

        /// <summary>
        /// Each call allocates new brushes from hex strings and stores them under the same five
        /// keys used by the other help windows. A false argument changes nothing, so it cannot undo
        /// an earlier dark call.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                this.Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                this.Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                this.Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// The short parameter names differ from the other windows, but the handlers are the same:
        /// each just closes the window.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => this.Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => this.Close();
    }
}
