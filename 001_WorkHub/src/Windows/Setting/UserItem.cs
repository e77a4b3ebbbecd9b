using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows.Setting;

/// <summary>ユーザー情報</summary>
public class UserItem
{
    public string  Code      { get; set; } = "";
    public string  Name      { get; set; } = "";
    public string  Level     { get; set; } = "1";
    public string  Gender    { get; set; } = "0";
    public string  LevelText { get; set; } = "";

    /// <summary>
    /// Only Gender "1" gives the woman emoji; the default "0" and any other value give the man
    /// emoji.
    /// </summary>
    public string Avatar     => Gender == "1" ? "👩" : "👨";
    /// <summary>
    /// Level "0" gets its own colour pair and every other level, including the default "1", shares
    /// the other; each read builds a new brush.
    /// </summary>
    public SolidColorBrush LevelBg =>
        new((Color)ColorConverter.ConvertFromString(
            Level == "0" ? "#FEF3C7" : "#E0F2FE"));
    public SolidColorBrush LevelFg =>
        new((Color)ColorConverter.ConvertFromString(
            Level == "0" ? "#92400E" : "#0369A1"));
}
