/*
 * Three property-only row classes hold precomputed per-group values for display: a name, a request
 * count, days as text, and a bar width or percentage text.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Leaves.Leaves4
{
    public class DeptSumRow
    {
        public string dept_name { get; set; } = "";
        public int requests { get; set; }
        /// <summary>
        /// Days are stored as preformatted text, not a number.
        /// </summary>
        public string days { get; set; } = "";
        public double bar_width { get; set; }
        public string pct_display { get; set; } = "";
    }

    public class TypeSumRow 
    {
        public string type_name { get; set; } = "";
        public int requests { get; set; }
        public string days { get; set; } = "";
        public string pct_display { get; set; } = "";
        /// <summary>
        /// Defaults to the shared, frozen gray brush until assigned.
        /// </summary>
        public SolidColorBrush color_brush { get; set; } = Brushes.Gray;
    }

    public class MonthSumRow {
        public string month_name { get; set; } = "";
        public int requests { get; set; }
        public string days { get; set; } = "";
        public double bar_width { get; set; } 
    }
}
