using System;
using System.Windows;
using System.Windows.Media;
using Work_Hub;
using Work_Hub.Reports;

namespace Work_Hub.Employee.Employee3
{
    // ── ViewModel for one promotion row ──────────────────────
    public class PromotionRow
    {
        /// <summary>
        /// Plain auto-properties without change notification, so set values before a view binds the
        /// row.
        /// </summary>
        public int      Id           { get; set; }
        public string   promo_code   { get; set; } = "";
        public string   emp_code     { get; set; } = "";
        public string   emp_name     { get; set; } = "";
        public string   project_name { get; set; } = "";
        /// <summary>
        /// Null allows a row with no promotion date.
        /// </summary>
        public DateTime? promo_date  { get; set; }
        public decimal  old_salary   { get; set; }
        public decimal  new_salary   { get; set; }
        /// <summary>
        /// Stored as given, not computed here from old_salary and new_salary.
        /// </summary>
        public string   diff_display { get; set; } = "";
        /// <summary>
        /// Stays gray until a caller sets it.
        /// </summary>
        public SolidColorBrush diff_color { get; set; } = Brushes.Gray;
    }
}
