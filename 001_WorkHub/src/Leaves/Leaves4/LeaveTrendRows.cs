/*
 * Holds display-ready values for three kinds of table rows, with figures preformatted as strings
 * and cell colors as WPF brushes.
 */
using System.Windows.Media;

namespace Work_Hub.Leaves.Leaves4;

/// <summary>Year-over-Year comparison row</summary>
public class YoYRow
{
    public int current_year { get; set; }
    public int prev_year { get; set; }
    public string month_name { get; set; } = "";
    public string change_display { get; set; } = "";
    /// <summary>
    /// The defaults come from Brushes, which hands out shared frozen instances, so give a row a new
    /// brush rather than changing this one's color.
    /// </summary>
    public SolidColorBrush change_bg { get; set; } = Brushes.Transparent;
    public SolidColorBrush change_fg { get; set; } = Brushes.Black;
}

/// <summary>Seasonal analysis row (by quarter)</summary>
public class SeasonRow
{
    public string quarter_name { get; set; } = "";
    /// <summary>
    /// A plain double with no range check here, so any clamping must happen where rows are filled.
    /// </summary>
    public double bar_width { get; set; }
    public string avg_requests { get; set; } = "";
    public string avg_days { get; set; } = "";
    public SolidColorBrush season_color { get; set; } = Brushes.Gray;
    public string season_emoji { get; set; } = "";
}

/// <summary>Yearly growth report row</summary>
public class GrowthRow
{
    public int year { get; set; }
    public int requests { get; set; }
    public string days { get; set; } = "";
    public string growth_display { get; set; } = "";
    public SolidColorBrush growth_bg { get; set; } = Brushes.Transparent;
    public SolidColorBrush growth_fg { get; set; } = Brushes.Black;
}
