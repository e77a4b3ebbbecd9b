/*
 * Shows a help dialog for the contract expiry screen. Every caption and body text is filled in
 * code from a language code passed to the constructor: 0 gives Arabic, and any other value gives
 * English. The text controls come from the markup, so the constructor fills them right after
 * InitializeComponent. ApplyTheme can be called separately to replace five resource brushes, and
 * both buttons simply close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class ContractExpiryHelpWindow : Window
    {
        /// <summary>
        /// language selects the text set. Only 0 gives Arabic, so 1, -1 or any other value falls
        /// through to English. There is no mode parameter, so this window has a single title in
        /// each language.
        /// </summary>
        public ContractExpiryHelpWindow(int language = 0)
        {
            // InitializeComponent creates the named controls from the markup. The assignments
            // below would hit null fields if they ran before it.
            InitializeComponent();

            // Both branches set the same ten members: flow direction, title, subtitle, OK button
            // content and three label/body pairs. A control left out of one branch would keep
            // whatever the markup gives it in that language.
            if (language == 0)
            {
                // Setting FlowDirection on the window mirrors the layout for right-to-left
                // reading, and child elements inherit it unless they set their own.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - انتهاء العقود";
                txtSubtitle.Text = "دليل متابعة انتهاء العقود";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                // Each embedded \n becomes a line break in the displayed text, and a double \n
                // leaves a blank line between paragraphs.
                txtS1.Text = "تعرض هذه الشاشة عقود عمل الموظفين النشطين التي لها تاريخ نهاية، مرتبةً من الأقرب انتهاءً إلى الأبعد، لتجديدها أو إنهائها في الوقت المناسب.\nلكل موظف نشط صف واحد هو أحدث عقد له، ولا يدخل غير النشطين في الأعداد.\n\nلا تُضاف العقود أو تُحذف من هذه الشاشة، ويمكن تعديل تاريخي البداية والنهاية من زر ✏️ في السطر.\nمصدر بياناتها هو شاشة «عقود العمل»، ويُضاف إليها الموظفون النشطون الذين ليس لهم عقد مسجَّل، بتاريخ نهاية العقد المسجَّل في ملف الموظف أو المستورد من الإكسل.";
                lblS2.Text = "مناطق الانتهاء";
                // The zone list is plain text. The six cards, their day ranges and their colours
                // are only described here; this window neither computes nor checks them.
                txtS2.Text = "6 بطاقات ملونة:\n\n⛔ منتهي — العقود التي فات موعد انتهائها (أحمر)\n🔴 خلال 30 يوم — عاجل ويحتاج إجراء فوري (برتقالي)\n🟡 30-60 يوم — قريب الانتهاء (أصفر)\n🟢 60-90 يوم — آمن حالياً (أخضر)\n✅ ساري — الإجمالي مطروحًا منه المنتهي\n👥 الإجمالي — الموظفون النشطون الذين لهم تاريخ نهاية عقد (أزرق)\n\nانقر على أي بطاقة لفلترة العقود حسب المنطقة.";
                lblS3.Text = "إضافة العقود وحذفها والفرق عن المستندات";
                txtS3.Text = "➕ الإضافة: من القائمة الموظفين ← الإدارة ← عقود العمل، اضغط زر الإضافة، ثم اختر الموظف وحدد تاريخ البداية وتاريخ النهاية.\n✏️ تعديل التاريخين: اضغط زر ✏️ في سطر الموظف هنا، وأدخل تاريخ البداية وتاريخ النهاية ثم احفظ.\n✏️ التعديل الكامل أو التجديد: حدد العقد في شاشة «عقود العمل» واضغط زر التعديل.\n🗑️ الحذف: حدد العقد في شاشة «عقود العمل» واضغط زر الحذف، فيختفي من هنا أيضًا.\n\n📄 الفرق عن «المستندات»: عقد العمل سجل كامل يتضمن المدة والراتب والبدلات وهو الذي يُتابَع انتهاؤه هنا، أما شاشة «المستندات» فتحفظ الوثائق وملفاتها، والمستند من نوع «عقد عمل» لا يظهر في هذه الشاشة.\n📇 تاريخ نهاية العقد في ملف الموظف أو ملف الاستيراد يظهر هنا ما دام الموظف نشطًا وليس له عقد مسجَّل. وإذا سُجّل له عقد في «عقود العمل» فالمعتمد هو العقد.\n✏️ لإضافة التواريخ لموظفين موجودين: ارفع عمود «نهاية العقد» من شاشة «تحديث بيانات الموظفين».\n\n💡 البحث بالاسم أو الكود أو القسم\n💡 العمود الأخير يعرض أيقونات الحالة للتمييز السريع\n💡 العقود المفتوحة (بدون تاريخ نهاية) لا تظهر هنا";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Contract Expiry";
                txtSubtitle.Text = "Contract Expiry Tracker Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "This screen lists active employees' contracts that have an end date, from soonest to latest expiry, so they can be renewed or ended on time.\nEach active employee has one row showing their latest contract. Inactive employees are not counted.\n\nContracts are not added or deleted here, but the start and end dates can be edited with the ✏️ button on the row.\nIts data comes from the Contracts screen, plus active employees with no recorded contract, using the contract end date in the employee file or imported from Excel.";
                lblS2.Text = "Expiry Zones";
                txtS2.Text = "6 color-coded cards:\n\n⛔ Expired — Past due date (red)\n🔴 Within 30 days — Urgent action needed (orange)\n🟡 30-60 days — Approaching expiry (yellow)\n🟢 60-90 days — Currently safe (green)\n✅ Valid — Total minus Expired\n👥 Total — Active staff with a contract end date (blue)\n\nClick any card to filter by zone.";
                lblS3.Text = "Adding, Deleting and Documents";
                txtS3.Text = "➕ Add: from the menu Employees → Management → Contracts, press Add, choose the employee and set the start and end dates.\n✏️ Edit the dates: press ✏️ on the employee's row here, enter the start and end dates and save.\n✏️ Full edit or renewal: select the contract in the Contracts screen and press Edit.\n🗑️ Delete: select the contract in the Contracts screen and press Delete. It disappears from here too.\n\n📄 Difference from Documents: an employment contract is a full record with term, salary and allowances, and it is what this screen tracks. The Documents screen stores papers and their files, and a document of type Employment Contract does not appear here.\n📇 The contract end date in the employee file or import file appears here while the employee is active and has no recorded contract. Once a contract is recorded in Contracts, the contract applies.\n✏️ To add the dates for existing employees: upload the Contract End column from the Update Employees screen.\n\n💡 Search by name, code or department\n💡 Last column shows urgency icons for quick scanning\n💡 Open-ended contracts (no end date) are not shown here";
            }
        }

        /// <summary>
        /// Overrides five brush entries in this window's own Resources, but only when isDarkMode is
        /// true. Passing false changes nothing, so a window that was switched once keeps the
        /// replaced brushes; the original values come only from the markup at construction.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Each brush is parsed from a hex string at call time. ConvertFromString returns
                // object, hence the cast to Color. Elements show the new brush only where the
                // markup resolves these keys dynamically.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// The close and OK buttons end the dialog the same way, by calling Close without setting
        /// any result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}
