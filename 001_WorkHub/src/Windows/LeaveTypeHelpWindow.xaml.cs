/*
 * Shows a fixed help dialog for the leave-type setup screen, describing its fields, toggles and
 * sample leave types in Arabic or English. The constructor picks one language and writes the
 * title, subtitle, three section labels, three section bodies and the OK caption. Nothing is
 * stored in fields afterwards. ApplyTheme can then swap the colour resources to dark, and both
 * buttons close the window.
 */
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
namespace Work_Hub.Windows
{
    public partial class LeaveTypeHelpWindow : Window
    {
        /// <summary>
        /// InitializeComponent runs before any assignment because it creates txtTitle, lblS1 and
        /// the other named elements written below. Language 0 means Arabic, and every other value
        /// selects English.
        /// </summary>
        public LeaveTypeHelpWindow(int language = 0) { InitializeComponent();
            // The Arabic branch also sets right-to-left layout so content reads from the right,
            // while the subtitle is left in English.
            if (language == 0) { FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - أنواع الإجازات"; txtSubtitle.Text = "Leave Types"; btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "شاشة إعداد أنواع الإجازات — الأساس لكل نظام الإجازات.\n\nكل نوع إجازة يحدد القواعد الأساسية:\n— هل مدفوعة أم بدون راتب\n— هل قابلة للترحيل\n— هل تتطلب مرفقاً\n— الحد الأدنى والأقصى للأيام\n\n5 مؤشرات: إجمالي 🏷️ | نشطة ✅ | مدفوعة 💰 | ترحيل 🔄 | مرفق 📎\n\nجدول + نموذج (Settings-Style) مع دائرة ملونة لكل نوع.";
                lblS2.Text = "الحقول";
                txtS2.Text = "📌 كود + اسم عربي/إنجليزي\n📅 الأيام الافتراضية — default_days\n📊 أدنى/أقصى أيام لكل طلب\n🔄 أقصى ترحيل — max_carry_days\n📅 إشعار مسبق — advance_notice_days\n👤 مخصص للجنس — ذكور فقط / إناث فقط / الكل\n🎨 رمز اللون — يظهر في التقويم والجدول\n\n✅ Toggles:\n💰 إجازة مدفوعة (is_paid)\n🔄 قابلة للترحيل (is_carry_forward)\n📎 تطلب مرفقاً (requires_attachment)\n💸 خصم من الراتب (deduct_from_salary)\n✅ نشط (is_active)";
                lblS3.Text = "أنواع شائعة";
                // The day counts and rules listed here are plain display text; no code in this
                // window reads, validates or applies them.
                txtS3.Text = "أمثلة لأنواع الإجازات حسب قانون العمل القطري:\n\n🟢 سنوية — 30 يوم، مدفوعة، قابلة للترحيل\n🔵 مرضية — 14 يوم، مدفوعة، تطلب مرفق\n🟣 أمومة — 50 يوم، مدفوعة، إناث فقط\n🟡 أبوة — 3 أيام، مدفوعة، ذكور فقط\n🔴 بدون راتب — بلا حد، غير مدفوعة\n🟠 حج — 21 يوم، مدفوعة (مرة واحدة)\n⚫ وفاة — 3-40 يوم حسب القرابة\n🟤 زواج — 3 أيام، مدفوعة"; }
            else { FlowDirection = FlowDirection.LeftToRight;
                // The English branch fills the same nine texts with left-to-right layout, so each
                // language writes exactly the same set of elements.
                txtTitle.Text = "Help - Leave Types"; txtSubtitle.Text = "Leave Types Guide"; btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Setup screen for leave types — the foundation of the leave system.\n\nEach type defines basic rules:\n— Paid or unpaid\n— Carry forward allowed\n— Attachment required\n— Min/max days per request\n\n5 KPIs: Total 🏷️ | Active ✅ | Paid 💰 | Carry 🔄 | Attach 📎\n\nGrid + form (Settings-Style) with color circle per type.";
                lblS2.Text = "Fields";
                txtS2.Text = "📌 Code + Arabic/English name\n📅 Default days — default_days\n📊 Min/max days per request\n🔄 Max carry forward — max_carry_days\n📅 Advance notice — advance_notice_days\n👤 Gender specific — male only / female only / all\n🎨 Color code — shown in calendar and grid\n\n✅ Toggles:\n💰 Paid leave (is_paid)\n🔄 Carry forward (is_carry_forward)\n📎 Requires attachment (requires_attachment)\n💸 Deduct from salary (deduct_from_salary)\n✅ Active (is_active)";
                lblS3.Text = "Common Types";
                txtS3.Text = "Examples per Qatar Labor Law:\n\n🟢 Annual — 30 days, paid, carry forward\n🔵 Sick — 14 days, paid, requires attachment\n🟣 Maternity — 50 days, paid, female only\n🟡 Paternity — 3 days, paid, male only\n🔴 Unpaid — no limit, unpaid\n🟠 Hajj — 21 days, paid (once)\n⚫ Bereavement — 3-40 days by relation\n🟤 Marriage — 3 days, paid"; } }
        /// <summary>
        /// This works in dark mode only: it parses five hex strings into brushes and writes them
        /// into the window's resource dictionary under fixed keys. Passing false leaves the current
        /// brushes untouched, so this method cannot turn a dark window back to light.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) { if (isDarkMode) {
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B")); Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155")); Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A")); Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9")); Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1")); } }
        /// <summary>
        /// Close and OK behave identically and set no dialog result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close(); }
}
