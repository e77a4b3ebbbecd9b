/*
 * Holds one project category's stored fields and turns them into WPF display values: brushes
 * parsed from hex colour strings, and an active-status label whose language comes from a flag that
 * all instances share.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects1;

// ══════════════════════════════════════════════
//  Model
// ══════════════════════════════════════════════
public class ProjectCategoryItem : INotifyPropertyChanged
{
    public int DbId { get; set; }

    public string Code { get; set; } = "";
    public string NameAr { get; set; } = "";
    public string NameEn { get; set; } = "";
    public string Color { get; set; } = "#0EA5E9";
    public bool IsActive { get; set; } = true;
    public string Notes { get; set; } = "";
    public int ProjectsCount { get; set; } = 0;

    /// <summary>
    /// Changes the language for every instance at once because _lang is static; 0 selects Arabic
    /// text and any other value selects English.
    /// </summary>
    public static void SetLanguage(int lang) => _lang = lang;

    public SolidColorBrush ColorBrush
    {
        get
        {
            // A Color string that ColorConverter cannot parse lands in the catch and yields the
            // same default as Color's initial value, rather than throwing while the brush is read.
            try
            {
                return new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(Color));
            }
            catch
            {
                return TB("#0EA5E9");
            }
        }
    }

    public string ActiveDisplay
        => IsActive
            ? (_lang == 0 ? "✅ نشط" : "✅ Active")
            : (_lang == 0 ? "❌ غير نشط" : "❌ Inactive");


    public SolidColorBrush ActiveBrush => IsActive
        ? TB("#DCFCE7")
        : TB("#FEE2E2");

    public SolidColorBrush ActiveTextBrush => IsActive
        ? TB("#166534")
        : TB("#991B1B");

    /// <summary>
    /// Throws on an invalid hex string; the callers here pass only fixed literals.
    /// </summary>
    private static SolidColorBrush TB(string hex) =>
        new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Starts from App.Language when the class is first used; SetLanguage overwrites it afterwards.
    /// </summary>
    private static int _lang = App.Language;
}
