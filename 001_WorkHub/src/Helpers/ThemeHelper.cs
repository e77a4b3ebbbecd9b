using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Helpers;

/// <summary>
/// Applies the light/dark theme to a scope by re-binding the shared brush keys
/// (PageBackgroundBrush, CardBackgroundBrush, ValueForegroundBrush, LabelForegroundBrush,
/// TitleForegroundBrush, Grid*Brush, BorderBrush) plus the local PageBg / CardBg / Label /
/// Value keys in the scope's own resources.
/// </summary>
public static class ThemeHelper
{
    /// <summary>dark=true applies the dark palette; false applies the light palette.</summary>
    public static void Apply(FrameworkElement? scope, bool dark)
    {
        // A null scope is a no-op, so callers can pass an element that may not exist yet.
        if (scope == null) return;
        if (dark)
        {
            Set(scope, "PageBackgroundBrush", "#0F172A"); // deep navy page
            Set(scope, "CardBackgroundBrush", "#1E293B"); // slate card
            Set(scope, "ValueForegroundBrush", "#E2E8F0");
            Set(scope, "LabelForegroundBrush", "#94A3B8");
            Set(scope, "TitleForegroundBrush", "#E2E8F0");
            Set(scope, "GridHeaderBrush", "#334155");
            Set(scope, "GridRowBrush", "#1E293B");
            Set(scope, "GridAltRowBrush", "#273548");
            Set(scope, "GridTextBrush", "#E2E8F0");
            Set(scope, "GridEditBrush", "#FFFFFF");
            Set(scope, "BorderBrush", "#334155");
            // local keys modules define on their root grid:
            Set(scope, "PageBg", "#0F172A");
            Set(scope, "CardBg", "#1E293B");
            Set(scope, "Label", "#94A3B8");
            Set(scope, "Value", "#E2E8F0");
        }
        else
        {
            Set(scope, "PageBackgroundBrush", "#F1F5F9");
            Set(scope, "CardBackgroundBrush", "#FFFFFF");
            Set(scope, "ValueForegroundBrush", "#1E293B");
            Set(scope, "LabelForegroundBrush", "#64748B");
            Set(scope, "TitleForegroundBrush", "#1E293B");
            Set(scope, "GridHeaderBrush", "#475569");
            Set(scope, "GridRowBrush", "#FFFFFF");
            Set(scope, "GridAltRowBrush", "#F8FAFC");
            Set(scope, "GridTextBrush", "#1E293B");
            Set(scope, "GridEditBrush", "#1E293B");
            Set(scope, "BorderBrush", "#E2E8F0");
            Set(scope, "PageBg", "#F1F5F9");
            Set(scope, "CardBg", "#FFFFFF");
            Set(scope, "Label", "#64748B");
            Set(scope, "Value", "#1E293B");
        }
    }

    /// <summary>
    /// Writes into the scope's own Resources, so only DynamicResource references at or below the
    /// scope update. StaticResource lookups resolved earlier keep their old brush.
    /// </summary>
    private static void Set(FrameworkElement scope, string key, string hex)
    {
        // Each key has its own try, so one failing key never stops the keys after it.
        try { scope.Resources[key] = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(hex)); }
        catch { /* never let a theme key break the app */ }
    }
}
