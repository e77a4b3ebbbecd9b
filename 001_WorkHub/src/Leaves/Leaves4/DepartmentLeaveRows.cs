/*
 * Holds plain row records for leave tables, one per employee and one per leave type, pairing
 * preformatted text with brushes and numbers, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Leaves.Leaves4
{
    // بيانات لكل موظف في الجدول
    public class DeptEmpRow
    {
        public string emp_no { get; set; } = "";
        public string emp_name { get; set; } = "";
        public int requests { get; set; }
        public string days_used { get; set; } = "";
        public string days_left { get; set; } = "";
        public string util_pct { get; set; } = "";
        /// <summary>
        /// Starts as the shared gray brush until a caller assigns another.
        /// </summary>
        public SolidColorBrush util_color { get; set; } = Brushes.Gray;
        public double util_bar { get; set; }
        public string on_leave_icon { get; set; } = "";
        /// <summary>
        /// Decimal values kept alongside the string columns, which hold text only.
        /// </summary>
        public decimal used_v { get; set; }
        public decimal left_v { get; set; }
    }

    // بيانات لكل نوع إجازة في الإحصائيات
    public class DeptTypeRow
    {
        public string type_name { get; set; } = "";
        public int requests { get; set; }
        public string days { get; set; } = "";
        public string pct { get; set; } = "";
        public SolidColorBrush color_brush { get; set; } = Brushes.Gray;
    }
}
