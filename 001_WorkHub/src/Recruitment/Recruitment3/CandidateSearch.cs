/*
 * Holds one candidate's row in WPF search results, pairing raw fields such as skills, rating,
 * experience, status and match score with separate text, brush or bar values ready to show.
 */
#nullable disable
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Recruitment.Recruitment3;

/// <summary>
/// Every string starts empty, so unset fields read as "" rather than null.
/// </summary>
public class SearchResultRow
{
    public string candidate_code { get; set; } = "";
    public string full_name { get; set; } = "";
    public string email { get; set; } = "";
    public string phone { get; set; } = "";
    public string skills { get; set; } = "";
    public string skills_preview { get; set; } = "";
    public int rating { get; set; }
    public string rating_stars { get; set; } = "";
    public int experience_years { get; set; }
    public string exp_display { get; set; } = "";
    public string status { get; set; } = "";
    public string status_display { get; set; } = "";
    /// <summary>
    /// Status colours start as gray background with white text until a caller assigns other
    /// brushes.
    /// </summary>
    public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
    public SolidColorBrush status_fg { get; set; } = Brushes.White;
    public string cv_path { get; set; } = "";
    public string cv_icon { get; set; } = "";
    public string qualification_id { get; set; } = "";
    public string gender { get; set; } = "";
    public string source { get; set; } = "";
    public string notes { get; set; } = "";
    /// <summary>
    /// Nothing here keeps the score and its text, colour and bar value in step, so whoever sets one
    /// must set the others.
    /// </summary>
    public int match_score { get; set; }
    public string match_display { get; set; } = "";
    public SolidColorBrush match_color { get; set; } = Brushes.Gray;
    public double match_bar { get; set; }
}
