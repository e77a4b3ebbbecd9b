/*
 * Shows a fixed help dialog about the overtime report, in Arabic or English and in light or dark
 * colours. The constructor builds the XAML elements, stores the language, reads App.IsDarkMode,
 * then fills all texts through ApplyLanguage and paints the window through ApplyTheme. ApplyTheme
 * is public, so the owner can switch colours later without rebuilding the window, while the
 * language is fixed once the window is constructed.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    /// <summary>نافذة المساعدة — تقرير الساعات الإضافية — RTL: عربي | LTR: إنجليزي</summary>
    public partial class OvertimeReportHelpWindows : Window
    {
        /// <summary>
        /// Picks the text set: 0 gives Arabic with right-to-left flow, and every other value,
        /// negatives included, gives English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Theme last applied; ApplyTheme overwrites it on every call and reads it back to choose
        /// the card colour.
        /// </summary>
        private bool _isDarkMode;

        public OvertimeReportHelpWindows(int language = 0)
        {
            // Must run first, because it creates txtHelpTitle, card1, btnOK and the other named
            // elements that ApplyLanguage and ApplyTheme write to.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both the title-bar button and OK just close the dialog; the caller gets no result back.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five brush entries in this window's own resource dictionary; elements that use
        /// them through DynamicResource repaint at once, but StaticResource lookups keep the brush
        /// they first resolved.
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
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // The two cards are also painted directly, matching CardBackgroundBrush in each theme,
            // so they change even if their XAML does not use that key.
            var c = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = c; card2.Background = c;
        }
        /// <summary>
        /// Parses a hex string such as "#0F172A" into a new SolidColorBrush; a string
        /// ColorConverter cannot parse throws rather than giving a default colour.
        /// </summary>
        private SolidColorBrush TB(string h) => new(
            (Color)ColorConverter.ConvertFromString(h));

        private void ApplyLanguage()
        {
            if (_language == 0)
            { // عربي
                // FlowDirection set on the window is inherited by its children, which mirrors the
                // whole layout for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير الوقت الإضافي";
                txtHelpSubtitle.Text = "تقرير تفصيلي بساعات العمل الإضافي";
                txtC1Title.Text = "محتوى التقرير";
                txtC1Body.Text = "• تقرير تفصيلي لساعات العمل الإضافي حسب فترة زمنية\n" +
                    "• يعرض لكل سجل: كود الموظف + الاسم + القسم + التاريخ + الساعات + المضاعف + المبلغ\n" +
                    "• المضاعف (multiplier): 1.25 عادي — 1.5 ليلي — 2.0 عطلة رسمية\n" +
                    "• المبلغ = الساعات × المعدل الساعي × المضاعف\n" +
                    "• الحالة: ⏳ معلق — ✅ معتمد — ❌ مرفوض\n" +
                    "• المطبق: ✅ = تم احتسابه في مسير الرواتب — ⬜ = لم يُحتسب بعد\n" +
                    "• 5 بطاقات: عدد السجلات + إجمالي الساعات + إجمالي المبالغ + عدد الموظفين + المعتمد";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text = "• استخدم فلتر التاريخ لتحديد الفترة المطلوبة (افتراضي: الشهر الحالي)\n" +
                    "• فلتر القسم لعرض أقسام محددة\n" +
                    "• فلتر الحالة لعرض المعتمد فقط أو المعلق فقط\n" +
                    "• السجلات المطبقة (✅) تم احتسابها عند قفل المسير ولا يمكن تعديلها\n" +
                    "• 🖨\uFE0F طباعة Landscape (8 أعمدة) + 📊 تصدير CSV كامل بكل الأعمدة\n" +
                    "• زر البحث يُحدّث البيانات حسب الفلاتر المحددة";
                btnOK.Content = "فهمت ✓";
            }
            else
            { // English
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Overtime Report Help";
                txtHelpSubtitle.Text = "Detailed overtime hours report";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text = "• Detailed overtime report for a specific date range\n" +
                    "• Shows per record: Code + Name + Dept + Date + Hours + Multiplier + Amount\n" +
                    "• Multiplier: 1.25 regular — 1.5 night — 2.0 holiday\n" +
                    "• Amount = Hours × Hourly Rate × Multiplier\n" +
                    "• Status: ⏳ Pending — ✅ Approved — ❌ Rejected\n" +
                    "• Applied: ✅ = included in payroll — ⬜ = not yet\n" +
                    "• 5 cards: Records + Total Hours + Total Amount + Employees + Approved";
                txtC2Title.Text = "Tips";
                txtC2Body.Text = "• Use date filter for the desired range (default: current month)\n" +
                    "• Department filter for specific departments\n" +
                    "• Status filter for Approved only or Pending only\n" +
                    "• Applied records (✅) were included when payroll was locked — cannot be modified\n" +
                    "• 🖨\uFE0F Landscape print (8 columns) + 📊 Full CSV export\n" +
                    "• Search button refreshes data based on selected filters";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}
