/*
 * Holds one project-month of cashflow figures and turns them into text and colours for display.
 * The amounts are stored exactly as assigned; nothing here computes net, closing balance or gap
 * from the other values. Status drives three derived values: a label in the current language, a
 * hex colour, and a WPF brush built from that hex. The language is one static value shared by
 * every row.
 */
using System.Windows.Media;

namespace Work_Hub.Projects.Projects8
{
    public class CashflowRow
    {
        /// <summary>
        /// Read once from App.Language when the class is first used, then changed only through
        /// SetLanguage. The change applies to every row on its next StatusDisplay read. A value of
        /// 0 selects the Arabic labels, and any other value selects English.
        /// </summary>
        private static int _lang = App.Language;

        public static void SetLanguage(int lang) => _lang = lang;

        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public string ProjectName { get; set; } = "";
        /// <summary>
        /// A PeriodYear of zero or less shows as "—". Otherwise the month is padded to two digits,
        /// so 2025 and 3 give "2025-03".
        /// </summary>
        public int PeriodYear { get; set; }
        public int PeriodMonth { get; set; }
        /// <summary>
        /// Each amount displays with "N2", meaning the current culture's separators and two
        /// decimals, so 1234.5 shows as "1,234.50" under en-US.
        /// </summary>
        public decimal OpeningBalance { get; set; }
        public decimal PlannedIncome { get; set; }
        public decimal ActualIncome { get; set; }
        public decimal PlannedExpense { get; set; }
        public decimal ActualExpense { get; set; }
        public decimal PlannedNet { get; set; }
        public decimal ActualNet { get; set; }
        public decimal ClosingBalance { get; set; }
        public decimal CashGap { get; set; }
        public decimal SupportNeeded { get; set; }
        /// <summary>
        /// Only the exact, case-sensitive values "Risk" and "Watch" are recognised. Anything else,
        /// including "" or null, is treated as Good by StatusDisplay, StatusColor and
        /// StatusColorBrush.
        /// </summary>
        public string Status { get; set; } = "Good";
        public string Notes { get; set; } = "";

        /// <summary>Display string for the period (year-month), e.g. "2025-11".</summary>
        public string PeriodDisplay => PeriodYear > 0
            ? $"{PeriodYear}-{PeriodMonth:00}"
            : "—";

        /// <summary>Display for opening balance.</summary>
        public string OpeningDisplay => OpeningBalance.ToString("N2");

        /// <summary>Display for planned income.</summary>
        public string PlannedIncomeDisplay => PlannedIncome.ToString("N2");

        /// <summary>Display for actual income.</summary>
        public string ActualIncomeDisplay => ActualIncome.ToString("N2");

        /// <summary>Display for planned expense.</summary>
        public string PlannedExpenseDisplay => PlannedExpense.ToString("N2");

        /// <summary>Display for actual expense.</summary>
        public string ActualExpenseDisplay => ActualExpense.ToString("N2");

        /// <summary>Display for planned net.</summary>
        public string PlannedNetDisplay => PlannedNet.ToString("N2");

        /// <summary>Display for actual net.</summary>
        public string ActualNetDisplay => ActualNet.ToString("N2");

        /// <summary>Display for closing balance.</summary>
        public string ClosingDisplay => ClosingBalance.ToString("N2");

        /// <summary>Display for cash gap.</summary>
        public string GapDisplay => CashGap.ToString("N2");

        /// <summary>Display for support needed.</summary>
        public string SupportDisplay => SupportNeeded.ToString("N2");

        /// <summary>Localised status label.</summary>
        public string StatusDisplay
        {
            get
            {
                switch (Status)
                {
                    // For example, Status "Risk" with _lang 1 returns "Risk", while _lang 0
                    // returns the Arabic label.
                    case "Risk":  return _lang == 0 ? "خطر"    : "Risk";
                    case "Watch": return _lang == 0 ? "مراقبة" : "Watch";
                    default:      return _lang == 0 ? "جيد"    : "Good";
                }
            }
        }

        /// <summary>Status colour as hex string, e.g. "#EF4444".</summary>
        public string StatusColor
        {
            get
            {
                switch (Status)
                {
                    case "Risk":  return "#EF4444"; // Red
                    case "Watch": return "#F59E0B"; // Amber
                    default:      return "#22C55E"; // Green (Good)
                }
            }
        }

        /// <summary>Status colour as a WPF SolidColorBrush.</summary>
        public SolidColorBrush StatusColorBrush
        {
            get
            {
                // Each read creates a new brush from the StatusColor hex string. If the conversion
                // throws, the brush falls back to gray.
                try
                {
                    return new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString(StatusColor));
                }
                catch
                {
                    return new SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
            }
        }
    }
}
