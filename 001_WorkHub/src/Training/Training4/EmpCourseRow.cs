/*
 * Holds one staff member's course record as settable properties, with text defaulting to empty
 * strings and status colours to a grey background with white text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Services;

namespace Work_Hub.Training.Training4;

// ════════════════════════════════════════════════════════════════════════════════
// EmpCourseRow — One row in the per-staff course status list
// ════════════════════════════════════════════════════════════════════════════════
public class EmpCourseRow
{
    /// <summary>
    /// Empty-string defaults let readers use the text fields without null checks.
    /// </summary>
    public string course_code    { get; set; } = "";
    public string course_name    { get; set; } = "";
    public string provider_name  { get; set; } = "";
    public string start_date     { get; set; } = "";
    public string hours          { get; set; } = "";
    public decimal cost          { get; set; }
    public int year              { get; set; }
    public string cert_icon      { get; set; } = "";

    /// <summary>
    /// Nothing here links status_raw to status_display, so whoever fills the row must set both.
    /// </summary>
    public string status_raw      { get; set; } = "";
    public string status_display  { get; set; } = "";
    public string category_name   { get; set; } = "";
    /// <summary>
    /// Brushes.Gray is a shared frozen brush, so assign a new brush rather than editing this one.
    /// </summary>
    public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
    public SolidColorBrush status_fg { get; set; } = Brushes.White;
}
