/*
 * Holds one project's figures for a project execution grid and turns them into display text and
 * status colors. Money and percentages are formatted with the invariant culture, so separators
 * don't follow the user's locale. Status drives three derived members: a localized label, a hex
 * color, and a brush built from that hex.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Work_Hub.Data;

namespace Work_Hub.Projects.Projects10
{
    // ══════════════════════════════════════════════════════════════
    //  P10 — مصفوفة تنفيذ المشاريع
    // ══════════════════════════════════════════════════════════════
    public class ExecProjectRow
    {
        /// <summary>
        /// Shared by every row: it is read from App.Language when the type is first used, and
        /// SetLanguage switches the label language for all rows at once.
        /// </summary>
        private static int _lang = App.Language;
        public static void SetLanguage(int lang) { _lang = lang; }

        public string Code        { get; set; } = "";
        public string ProjectName { get; set; } = "";
        public string ClientName  { get; set; } = "";
        public string ManagerName { get; set; } = "";
        public decimal ContractValue  { get; set; }
        public decimal BudgetAmount   { get; set; }
        public decimal ActualCost     { get; set; }
        public decimal CommittedAmount{ get; set; }
        public decimal Collected      { get; set; }
        public decimal Outstanding    { get; set; }
        public decimal PlannedPct     { get; set; }
        public decimal ActualPct      { get; set; }
        public decimal Spi            { get; set; }
        public decimal Cpi            { get; set; }
        /// <summary>
        /// Only "Risk" and "Watch" are matched below; any other value, null included, is treated as
        /// Good.
        /// </summary>
        public string Status          { get; set; } = "Good";  // Good / Watch / Risk

        /// <summary>
        /// N2 adds thousands separators and two decimals, e.g. 1234567.5 becomes "1,234,567.50".
        /// </summary>
        public string ContractDisplay  => ContractValue.ToString("N2", CultureInfo.InvariantCulture);
        public string BudgetDisplay    => BudgetAmount.ToString("N2", CultureInfo.InvariantCulture);
        public string ActualDisplay    => ActualCost.ToString("N2", CultureInfo.InvariantCulture);
        public string CommittedDisplay => CommittedAmount.ToString("N2", CultureInfo.InvariantCulture);
        public string CollectedDisplay => Collected.ToString("N2", CultureInfo.InvariantCulture);
        public string OutstandingDisplay=>Outstanding.ToString("N2", CultureInfo.InvariantCulture);
        /// <summary>
        /// The value is not multiplied by 100, so 62.47 shows as "62.5%" but 0.62 shows as "0.6%".
        /// </summary>
        public string PlannedDisplay  => PlannedPct.ToString("F1", CultureInfo.InvariantCulture) + "%";
        public string ActualPctDisplay=> ActualPct.ToString("F1", CultureInfo.InvariantCulture) + "%";
        public string SpiDisplay       => Spi.ToString("F2", CultureInfo.InvariantCulture);
        public string CpiDisplay       => Cpi.ToString("F2", CultureInfo.InvariantCulture);

        /// <summary>
        /// Language 0 gives the Arabic label; any other value gives English.
        /// </summary>
        public string StatusDisplay => Status switch
        {
            "Risk"  => _lang == 0 ? "خطر"     : "Risk",
            "Watch" => _lang == 0 ? "مراقبة"  : "Watch",
            _       => _lang == 0 ? "جيد"     : "Good"
        };
        public string StatusColor => Status switch
        {
            "Risk"  => "#EF4444",
            "Watch" => "#F59E0B",
            _       => "#22C55E"
        };
        public System.Windows.Media.SolidColorBrush StatusColorBrush
        {
            get
            {
                // A new brush is built on each read; if the hex string can't be parsed, gray is
                // returned instead of an exception.
                try { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(StatusColor)); }
                catch { return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray); }
            }
        }
    }
}
