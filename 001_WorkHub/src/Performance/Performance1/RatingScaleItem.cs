/*
 * Holds one rating-scale entry with its labels, score band and color, and derives read-only text
 * and brush properties from those fields for display binding.
 */
using System.Windows.Media;

namespace Work_Hub.Performance.Performance1
{
    public class RatingScaleItem
    {
        public string ArLabel { get; set; } = "";
        public string EnLabel { get; set; } = "";
        public string ColorCode { get; set; } = "#94A3B8";
        public int Code { get; set; }
        public int ScaleValue { get; set; }
        public decimal MinScore { get; set; }
        public decimal MaxScore { get; set; }
        public bool IsActive { get; set; } = true;
        public string DisplayName { get; set; } = "";

        public string ValueText => ScaleValue.ToString();
        /// <summary>
        /// F0 rounds away the decimals, so a MinScore of 12.4 and a MaxScore of 79.6 show as "12 -
        /// 80".
        /// </summary>
        public string RangeText => $"{MinScore:F0} - {MaxScore:F0}";
        public string StatusText => IsActive ? "✅" : "❌";
        /// <summary>
        /// A new brush is built on each read, and an invalid ColorCode falls back through SafeBrush
        /// instead of throwing.
        /// </summary>
        public SolidColorBrush ColorBrush => SafeBrush(ColorCode);
        public SolidColorBrush StatusBg => new SolidColorBrush((Color)ColorConverter.ConvertFromString(IsActive ? "#D1FAE5" : "#FEE2E2"));
        public SolidColorBrush StatusFg => new SolidColorBrush((Color)ColorConverter.ConvertFromString(IsActive ? "#16A34A" : "#DC2626"));

        private static SolidColorBrush SafeBrush(string hex)
        {
            // Any exception from parsing, such as malformed hex, returns the RGB equivalent of the
            // default ColorCode.
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)); }
            catch { return new SolidColorBrush(Color.FromRgb(148, 163, 184)); }
        }
    }
}
