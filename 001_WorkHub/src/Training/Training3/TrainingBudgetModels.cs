/*
 * Holds the plain row objects for the training budget screens. BudgetDeptRow pairs one
 * department's numeric totals with preformatted strings, a bar width and a brush for grid display.
 * ReqRow carries a training request's raw status and priority values alongside their display text
 * and badge brushes.
 */
using System.Windows.Media;

namespace Work_Hub.Training.Training3
{
    // ── Budget dept row ───────────────────────────────────────────
    public class BudgetDeptRow
    {
        public string  dept_name         { get; set; } = "";
        public int     course_count      { get; set; }
        public int     emp_count         { get; set; }
        public decimal allocated         { get; set; }
        public decimal spent             { get; set; }
        /// <summary>
        /// Set by the page to allocated minus spent, so it goes negative when a department
        /// overspends.
        /// </summary>
        public decimal remaining         { get; set; }
        /// <summary>
        /// Pixel length of the utilization bar, kept between 0 and 120 by the page.
        /// </summary>
        public double  bar_width         { get; set; }
        public Brush   bar_color         { get; set; } = Brushes.Gray;
        public string  allocated_display { get; set; } = "";
        public string  spent_display     { get; set; } = "";
        public string  remaining_display { get; set; } = "";
        public string  util_pct          { get; set; } = "";
    }

    // ── Request row ───────────────────────────────────────────────
    public class ReqRow
    {
        public string  request_code      { get; set; } = "";
        public string  emp_name          { get; set; } = "";
        public string  course_name       { get; set; } = "";
        public string  category_name     { get; set; } = "";
        public decimal estimated_cost    { get; set; }
        public string  cost_display      { get; set; } = "";
        public string  request_date      { get; set; } = "";
        /// <summary>
        /// The raw code is kept beside the display text so logic can compare codes whatever the
        /// display language.
        /// </summary>
        public string  status_raw        { get; set; } = "";
        public string  status_display    { get; set; } = "";
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
        public string  priority_raw      { get; set; } = "";
        public string  priority_display  { get; set; } = "";
        public string  category_code     { get; set; } = "";
        public SolidColorBrush priority_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush priority_fg { get; set; } = Brushes.White;
    }
}
