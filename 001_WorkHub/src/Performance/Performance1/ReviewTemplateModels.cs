/*
 * Holds plain data rows for review templates, the KPIs assigned to a template, and the KPI
 * catalogue, plus read-only display properties derived from their stored values. TemplateItem
 * turns IsActive into a status symbol and a matching background and foreground brush.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Performance.Performance1
{
    public class TemplateItem
    {
        public int Code { get; set; }
        public string AName { get; set; } = "";
        public string EName { get; set; } = "";
        public string ReviewType { get; set; } = "";
        public bool IsActive { get; set; } = true;
        public string DisplayName { get; set; } = "";
        public string TypeDisplay {get; set; } = "";


        public string StatusText =>
            IsActive ? "✅" : "❌";

        /// <summary>
        /// Each read builds a new brush through ToBrush, pale green when active and pale red
        /// otherwise.
        /// </summary>
        public SolidColorBrush StatusBg =>
            ToBrush(IsActive ? "#D1FAE5" : "#FEE2E2");

        public SolidColorBrush StatusFg =>
            ToBrush(IsActive ? "#16A34A" : "#DC2626");

        /// <summary>
        /// Parses a "#RRGGBB" string into a Color and wraps it in a brush.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
        {
            return new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(hex));
        }
    }

    public class TemplateKPIItem
    {
        public int TemplateCode { get; set; }
        public string KPICode { get; set; } = "";
        public string KPIName { get; set; } = "";
        public int Order { get; set; }
        public decimal Weight { get; set; }
        public bool IsRequired { get; set; } = true;
        public string RequiredText { get; set; } = "";

        /// <summary>
        /// Prefixes the position with a hash, so Order 3 shows as "#3".
        /// </summary>
        public string OrderText => $"#{Order}";
        /// <summary>
        /// Appends a percent sign without rounding, so Weight 12.5 shows as "12.5%".
        /// </summary>
        public string WeightText => $"{Weight}%";
    }

    public class KPIItem
    {
        public string Code { get; set; } = "";
        public string AName { get; set; } = "";
        public string EName { get; set; } = "";
        public string Unit { get; set; } = "";
        public bool IsActive { get; set; } = true;
        public string DisplayName { get; set; } = "";
        public string UnitText { get; set; } = "";
    }
}
