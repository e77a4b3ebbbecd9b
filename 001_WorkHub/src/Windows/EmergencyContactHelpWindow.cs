/*
 * Shows a help dialog for the emergency contacts screens, filled with three titled sections of
 * text in Arabic or English. Unlike the documents help window, the constructor applies the
 * language directly and keeps no fields, so the text cannot be refreshed after construction.
 * ApplyTheme independently swaps window brushes to a dark palette, and both buttons close the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EmergencyContactHelpWindow : Window
    {
        public EmergencyContactHelpWindow(int language = 0, bool isAddMode = false)
        {
            // Must come before the text assignments, since it creates the named controls they
            // write to.
            InitializeComponent();
            // 0 selects right-to-left Arabic; any other value, not just 1, gives left-to-right
            // English.
            if (language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                // isAddMode only changes this title; the section texts are the same in both modes.
                txtTitle.Text = isAddMode ? "مساعدة - إضافة جهة اتصال طوارئ" : "مساعدة - جهات اتصال الطوارئ";
                txtSubtitle.Text = "دليل استخدام شاشات الطوارئ";
                btnOK.Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                txtS1.Text = "نظام جهات اتصال الطوارئ يتيح تسجيل الأشخاص المرجعيين في حالات الطوارئ لكل موظف.\n\nالبيانات تشمل: الاسم، صلة القرابة، الهاتف، الجوال، البريد الإلكتروني، والعنوان.\n\n9 صلات قرابة مدعومة: زوج/زوجة، أب، أم، أخ، أخت، ابن، ابنة، صديق، أخرى.";

                lblS2.Text = "جهة الاتصال الرئيسية";
                // The rule about clearing the previous primary contact is only described here;
                // this window displays the text and does not apply the rule.
                txtS2.Text = "يمكن تحديد جهة اتصال واحدة كـ \"رئيسية\" لكل موظف:\n\n⭐ رئيسية — أول شخص يُتواصل معه في الطوارئ\n📋 ثانوية — جهات اتصال بديلة\n\nعند تحديد جهة اتصال كرئيسية، يتم إلغاء الرئيسية السابقة تلقائياً.\nالبطاقات الإحصائية تعرض عدد الرئيسية والثانوية.";

                lblS3.Text = "نصائح مفيدة";
                txtS3.Text = "💡 تأكد من وجود جهة اتصال رئيسية واحدة على الأقل لكل موظف\n💡 أضف رقم الجوال دائماً (حقل إلزامي)\n💡 يمكنك البحث بالاسم أو رقم الجوال\n💡 النقر المزدوج يفتح جهة الاتصال للتعديل\n💡 الحذف نهائي — تأكد قبل الحذف\n💡 يمكن الوصول من Profile الموظف مباشرة";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = isAddMode ? "Help - Add Emergency Contact" : "Help - Emergency Contacts";
                txtSubtitle.Text = "Emergency Contacts Guide";
                btnOK.Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = "The emergency contacts module registers reference persons for each employee.\n\nData includes: name, relationship, phone, mobile, email, and address.\n\n9 supported relationships: Spouse, Father, Mother, Brother, Sister, Son, Daughter, Friend, Other.";

                lblS2.Text = "Primary Contact";
                txtS2.Text = "One contact can be marked as \"Primary\" per employee:\n\n⭐ Primary — First person to call in emergencies\n📋 Secondary — Alternative contacts\n\nWhen setting a contact as primary, the previous primary is automatically cleared.\nStat cards show primary vs secondary counts.";

                lblS3.Text = "Helpful Tips";
                txtS3.Text = "💡 Ensure at least one primary contact per employee\n💡 Always add mobile number (required field)\n💡 Search by name or mobile number\n💡 Double-click to edit a contact\n💡 Deletion is permanent\n💡 Accessible from Employee Profile directly";
            }
        }

        /// <summary>
        /// Only the dark case is handled: passing false leaves the current brushes, default or
        /// dark, in place. Elements pick up the new brushes only where they reference these keys
        /// dynamically.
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
        /// Close and OK behave identically; each simply closes the window.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => this.Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => this.Close();
    }
}
