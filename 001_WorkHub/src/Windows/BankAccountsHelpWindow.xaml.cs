/*
 * Shows the bank-accounts help text in Arabic or English with light or dark colours. The
 * constructor loads the XAML, stores the language code and App.IsDarkMode, writes all titles and
 * bodies through ApplyLanguage, and then colours the window through ApplyTheme. The window has
 * four cards, card1 to card4, and ApplyTheme must colour each of them. ApplyTheme can be called
 * again later to restyle the open window, but the text is chosen only once, during construction.
 * The close and OK buttons both just call Close.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    public partial class BankAccountsHelpWindow : Window
    {
        /// <summary>
        /// _language decides between Arabic (0) and English (anything else). _isDarkMode records
        /// the theme that ApplyTheme applied most recently.
        /// </summary>
        private int _language; private bool _isDarkMode;
        /// <summary>
        /// The order of calls matters: the named text blocks and cards are null until
        /// InitializeComponent has built the tree.
        /// </summary>
        public BankAccountsHelpWindow(int language = 0)
        { InitializeComponent(); _language = language; _isDarkMode = App.IsDarkMode; ApplyLanguage(); ApplyTheme(_isDarkMode); }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// Replaces the five shared brush keys in this window's own Resources, so the new colours
        /// reach only elements that resolve these keys dynamically.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Works out the card colour from _isDarkMode, which was set just above, so it always
            // agrees with the branch that was taken. In dark mode it repeats the card resource's
            // hex value, and in light mode it uses White.
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Every card is set here by hand. A fifth card added to the XAML would keep whatever
            // colour it had unless it is added to this line.
            card1.Background = bg; card2.Background = bg; card3.Background = bg; card4.Background = bg;
        }
        /// <summary>
        /// Makes a new SolidColorBrush from a hex string and throws if ColorConverter cannot parse
        /// the string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
        private void ApplyLanguage()
        {
            // Any value other than 0, including a negative number, gives the English branch.
            if (_language == 0)
            {
                // With right-to-left flow, the bullet lists and card order are mirrored for Arabic
                // readers.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة الحسابات البنكية"; txtHelpSubtitle.Text = "دليل إعداد البنوك والحسابات";
                txtC1Title.Text = "بيانات البنك";
                txtC1Body.Text = "• اسم البنك بالعربي والإنجليزي\n• الكود يتولد تلقائياً عند الإضافة\n• رمز SWIFT: الرمز الدولي للبنك (8-11 حرف)\n• الفرع: اسم أو رقم الفرع البنكي";
                txtC2Title.Text = "أرقام الحسابات";
                txtC2Body.Text = "• رقم الحساب: رقم الحساب البنكي المحلي\n• IBAN: رقم الحساب البنكي الدولي (29 خانة لقطر)\n• العملة: عملة الحساب (QAR, SAR, AED, USD...)\n• هذه البيانات تُستخدم في تحويل الرواتب";
                txtC3Title.Text = "البنك الافتراضي";
                txtC3Body.Text = "• يمكن تحديد بنك واحد كافتراضي للشركة\n• عند اختيار بنك افتراضي جديد، يُلغى السابق تلقائياً\n• البنك الافتراضي يظهر بنجمة ⭐ في القائمة\n• يُستخدم تلقائياً في شاشة تحويل الرواتب";
                txtC4Title.Text = "الطباعة والإدارة";
                txtC4Body.Text = "• 🖨️ طباعة: يطبع قائمة جميع البنوك والحسابات\n• 🗑️ حذف: يحذف البنك المحدد بعد التأكيد\n• 🔄 تحديث: يعيد تحميل البيانات\n• 🔍 بحث: بالاسم أو رقم الحساب أو SWIFT";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Sets left-to-right explicitly, so the English layout does not depend on any
                // inherited direction.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Bank Accounts Help"; txtHelpSubtitle.Text = "Guide to setting up banks and accounts";
                txtC1Title.Text = "Bank Information";
                txtC1Body.Text = "• Arabic & English bank names\n• Code is auto-generated when adding\n• SWIFT Code: International bank identifier (8-11 chars)\n• Branch: Branch name or number";
                txtC2Title.Text = "Account Numbers";
                txtC2Body.Text = "• Account Number: Local bank account number\n• IBAN: International Bank Account Number (29 digits for Qatar)\n• Currency: Account currency (QAR, SAR, AED, USD...)\n• This data is used for salary transfers";
                txtC3Title.Text = "Default Bank";
                txtC3Body.Text = "• One bank can be set as company default\n• Setting a new default automatically clears the previous one\n• Default bank shows ⭐ in the list\n• Used automatically in salary transfer screen";
                txtC4Title.Text = "Printing & Management";
                txtC4Body.Text = "• 🖨️ Print: Prints all banks and accounts\n• 🗑️ Delete: Removes selected bank after confirmation\n• 🔄 Refresh: Reloads data from database\n• 🔍 Search: By name, account number, or SWIFT";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}
