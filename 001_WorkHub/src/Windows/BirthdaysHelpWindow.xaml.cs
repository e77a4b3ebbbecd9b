/*
 * Shows a bilingual help window for the birthdays screen. The constructor fills the title, the
 * subtitle, the OK button and three label/text section pairs in either Arabic or English, and sets
 * the matching reading direction. ApplyTheme can then swap in dark brushes. Both buttons simply
 * close the window, so it passes no result back to the caller.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class BirthdaysHelpWindow : Window
    {
        /// <summary>
        /// The language argument defaults to 0, which selects Arabic; any other value, for example
        /// 1 or -1, falls through to English. InitializeComponent must run first, because it
        /// creates the named text blocks and button that are assigned below; they would be null
        /// before it.
        /// </summary>
        public BirthdaysHelpWindow(int language = 0)
        {
            InitializeComponent();
            if (language == 0)
            {
                // Right-to-left layout mirrors the whole window, so the Arabic text and the
                // emoji-prefixed lines read from the right.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - أعياد الميلاد";
                txtSubtitle.Text = "دليل متابعة أعياد الميلاد";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "شاشة أعياد الميلاد تعرض أعياد ميلاد الموظفين النشطين مرتبة حسب الأقرب.\n\nتحسب تلقائياً عدد الأيام المتبقية للعيد القادم والعمر الحالي.\nالموظفون بدون تاريخ ميلاد لا يظهرون.";
                lblS2.Text = "المناطق الزمنية";
                // Newlines inside the string put each zone on its own line. The day ranges listed
                // here are only help text and are not computed anywhere in this window.
                txtS2.Text = "5 مناطق ملونة:\n\n🎂 اليوم — عيد ميلاده اليوم! (وردي)\n🎈 هذا الأسبوع — خلال 7 أيام (أصفر)\n🎁 هذا الشهر — خلال 30 يوم (أزرق)\n📅 الشهر القادم — خلال 60 يوم (بنفسجي)\n📋 الإجمالي — كل الموظفين\n\nانقر على أي بطاقة لفلترة.";
                lblS3.Text = "نصائح مفيدة";
                txtS3.Text = "💡 فلتر الشهر يُصفّي حسب شهر الميلاد\n💡 أسماء الشهور بالعربية/الإنجليزية حسب اللغة\n💡 النقر المزدوج يفتح ملف الموظف\n💡 العمر يحسب بالسنوات القادمة\n💡 الأيقونة تتغير حسب قرب العيد\n💡 زر «تهنئة مواليد اليوم» أو زر 🎉 في السطر يرسل التهنئة كإشعار في تطبيق الجوال\n💡 يمكن إضافة قوالب التهنئة وتعديلها من نافذة الإرسال، واستخدام {name} للاسم و{age} للعمر\n💡 ✅ تعني أن الموظف تمت تهنئته\n💡 للإرسال الجماعي: حدد الموظفين من مربعات الجدول (مربع العنوان يحدد كل المعروضين حسب الفلتر) ثم اضغط «تهنئة المحددين»\n💡 زر «الإرسال التلقائي» يتيح لمدير النظام اختيار القالب ووقت الإرسال، فيُهنَّأ مواليد كل يوم تلقائيًا ما دام البرنامج مفتوحًا على أي جهاز في ذلك اليوم";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Birthdays";
                txtSubtitle.Text = "Birthday Tracker Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "The Birthdays screen shows active employees' birthdays sorted by nearest.\n\nAutomatically calculates days until next birthday and current age.\nEmployees without birth dates are excluded.";
                lblS2.Text = "Time Zones";
                txtS2.Text = "5 color-coded zones:\n\n🎂 Today — Birthday today! (pink)\n🎈 This Week — Within 7 days (yellow)\n🎁 This Month — Within 30 days (blue)\n📅 Next Month — Within 60 days (purple)\n📋 Total — All employees\n\nClick any card to filter.";
                lblS3.Text = "Helpful Tips";
                txtS3.Text = "💡 Month filter selects by birth month\n💡 Month names in Arabic/English based on language\n💡 Double-click opens employee profile\n💡 Age shows upcoming birthday age\n💡 Icons change based on proximity\n💡 \"Wish Today's Birthdays\" or the 🎉 button in a row sends wishes as a mobile app notification\n💡 Add and edit wish templates from the send window, using {name} for the name and {age} for the age\n💡 ✅ means the employee has been wished\n💡 Bulk sending: tick employees in the table (the header box selects everyone shown by the filters), then click \"Wish Selected\"\n💡 The \"Auto Send\" button lets an administrator choose the template and send time, so each day's birthdays are wished automatically as long as the program is open on any device that day";
            }
        }
        /// <summary>
        /// Only the dark case does anything: passing false leaves the brushes already in place, so
        /// calling it with true and then false does not bring back light colours. Call it after
        /// construction, since it writes into this window's Resources dictionary under fixed keys.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }
        /// <summary>
        /// Close and OK behave the same. Neither sets DialogResult, so a caller using ShowDialog
        /// cannot tell which button was pressed.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { Close(); }
        private void BtnOK_Click(object s, RoutedEventArgs e) { Close(); }
    }
}
