/*
 * Builds shared WPF theme helpers for the contract pages. ApplyTheme writes the same set of brush
 * resource keys for a dark or light palette onto a page, plus the main grid's background. Ask
 * builds a modal text-input dialog in code, matching that palette and the language direction. Ask
 * returns the trimmed input on OK, and an empty string on any other close.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects11;

/// <summary>أدوات واجهة مشتركة: ألوان السمة ومربع إدخال نصي.</summary>
internal static class ContractUi {
    /// <summary>
    /// Each call parses a "#RRGGBB" string through ColorConverter and returns a new brush. An
    /// unparsable string throws rather than falling back.
    /// </summary>
    public static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>يضبط أسطح الصفحة حسب السمة.</summary>
    public static void ApplyTheme(FrameworkElement page, Panel mainGrid, bool dark) {
        // Both branches must assign the same ten resource keys. A key set in only one branch would
        // keep the other theme's brush after switching.
        if (dark) {
            // The grid background is assigned directly, not through a resource key. So it is set
            // here alongside PageBackgroundBrush.
            mainGrid.Background = TB("#0F172A");
            page.Resources["PageBackgroundBrush"] = TB("#0F172A");
            page.Resources["CardBackgroundBrush"] = TB("#1E293B");
            page.Resources["GridHeaderBrush"] = TB("#334155");
            page.Resources["LabelForegroundBrush"] = TB("#94A3B8");
            page.Resources["ValueForegroundBrush"] = TB("#E2E8F0");
            page.Resources["GridRowBrush"] = TB("#1E293B");
            page.Resources["GridAltRowBrush"] = TB("#273548");
            page.Resources["GridTextBrush"] = TB("#E2E8F0");
            page.Resources["InputBackgroundBrush"] = TB("#334155");
            page.Resources["InputBorderBrush"] = TB("#475569");
        }
        else {
            mainGrid.Background = TB("#F1F5F9");
            page.Resources["PageBackgroundBrush"] = TB("#F1F5F9");
            page.Resources["CardBackgroundBrush"] = Brushes.White;
            page.Resources["GridHeaderBrush"] = TB("#475569");
            page.Resources["LabelForegroundBrush"] = TB("#64748B");
            page.Resources["ValueForegroundBrush"] = TB("#1E293B");
            page.Resources["GridRowBrush"] = Brushes.White;
            page.Resources["GridAltRowBrush"] = TB("#F8FAFC");
            page.Resources["GridTextBrush"] = TB("#1E293B");
            page.Resources["InputBackgroundBrush"] = TB("#F8FAFC");
            page.Resources["InputBorderBrush"] = TB("#CBD5E1");
        }
    }

    /// <summary>مربع إدخال نصي منسجم مع السمة — يرجع نصاً فارغاً عند الإلغاء.</summary>
    public static string Ask(Window? owner, string title, string label, string value, int lang, bool dark) {
        // A null owner centers the dialog on screen instead of on its owner. lang 0 flips the
        // layout to right-to-left.
        Window w = new() {
            Title = title, Width = 420, SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            FlowDirection = lang == 0 ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight,
            Background = TB(dark? "#1E293B" : "#FFFFFF"), Owner = owner
        };
        StackPanel p = new() { Margin = new Thickness(16) };
        p.Children.Add(new TextBlock {
            Text = label, Foreground = TB(dark? "#E2E8F0" : "#1E293B"), FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 6)
        });
        // A null initial value is shown as empty text.
        TextBox tb = new() { Text = value ?? "", Height = 32, VerticalContentAlignment = VerticalAlignment.Center };
        p.Children.Add(tb);
        StackPanel row = new() { Orientation = System.Windows.Controls.Orientation.Horizontal,
                                 HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Margin = new Thickness(0, 12, 0, 0) };
        // IsDefault lets Enter trigger OK, and IsCancel lets Escape close the dialog with a
        // non-true result.
        Button ok = new() { Content = lang == 0 ? "موافق" : "OK", Width = 100, Height = 32, Margin = new Thickness(6), IsDefault = true };
        Button cancel = new() { Content = lang == 0 ? "إلغاء" : "Cancel", Width = 100, Height = 32, Margin = new Thickness(6), IsCancel = true };
        // Setting DialogResult closes the modal window, so OK needs no explicit Close call.
        ok.Click += (_, _) => { w.DialogResult = true; };
        row.Children.Add(ok);
        row.Children.Add(cancel);
        p.Children.Add(row);
        w.Content = p;
        // Focusing and selecting the text on load means typing immediately replaces the prefilled
        // value.
        w.Loaded += (_, _) => { tb.Focus(); tb.SelectAll(); };
        // Cancel, Escape, the close button and an OK with blank text all yield "". A caller cannot
        // tell an empty answer from a cancelled one.
        return w.ShowDialog() == true ? (tb.Text ?? "").Trim() : "";
    }
}
