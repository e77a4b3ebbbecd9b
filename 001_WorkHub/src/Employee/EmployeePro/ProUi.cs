/*
 * Shared builders for the PRO screens: coloured buttons, read-only grids, a card frame with title,
 * help and close buttons, status lines, and combo boxes that show a localized label but keep the
 * raw value. A page calls Frame once to set its content and keeps the returned root grid for
 * Theme. Combo and Tag work as a pair: Combo stores each untranslated value in the item's Tag and
 * Tag reads it back for saving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Employee.EmployeePro
{
    /// <summary>إطار مشترك لشاشات العلاقات الحكومية: بطاقة بعنوان وأزرار المساعدة والإغلاق، وأزرار ملوّنة.</summary>
    internal static class ProUi
    {
        /// <summary>
        /// Language 0 means Arabic; the flag is read anew on each access.
        /// </summary>
        public static bool Ar => App.Language == 0;

        public static Button Btn(string text, string color, RoutedEventHandler click)
        {
            // The colour string is converted on each call by BrushConverter, so any hex form such
            // as "#2563EB" is accepted.
            var b = new Button
            {
                Content = text, Height = 32, MinWidth = 90, Margin = new Thickness(3, 0, 3, 0), Padding = new Thickness(10, 0, 10, 0),
                Foreground = Brushes.White, Background = (Brush)new BrushConverter().ConvertFrom(color)!, BorderThickness = new Thickness(0),
                FontWeight = FontWeights.SemiBold, Cursor = System.Windows.Input.Cursors.Hand
            };
            b.Click += click; return b;
        }

        public static DataGrid Table(bool readOnly = true)
        {
            // Columns are generated from the bound source, and only one row can be selected, which
            // suits the pages' SelectedItem reads.
            var g = new DataGrid
            {
                AutoGenerateColumns = true, IsReadOnly = readOnly, CanUserAddRows = false, SelectionMode = DataGridSelectionMode.Single,
                HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 28, FontSize = 12.5, GridLinesVisibility = DataGridGridLinesVisibility.Horizontal
            };
            // أعمدة تبدأ بـ "_" مفاتيح داخلية لا تُعرض
            g.AutoGeneratingColumn += (s, e) => { if (e.PropertyName.StartsWith("_")) e.Cancel = true; };
            ProHelp.Widen(g);
            return g;
        }

        /// <summary>يبني الصفحة: عنوان + وصف + شريط أدوات أعلى، والمحتوى يملأ الباقي. يرجع الجذر لتلوينه مع السمة.</summary>
        public static Grid Frame(UserControl page, string title, string subtitle, string helpKey, Panel toolbar, UIElement body, TextBlock status)
        {
            // Flow direction is set before the children are built, so all of them inherit it.
            page.FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            var root = new Grid();
            var card = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(12), Padding = new Thickness(16), Margin = new Thickness(15) };
            var panel = new DockPanel();
            var top = new StackPanel();
            var hdr = new DockPanel();
            // Closing goes through the hosting desktop window when there is one; otherwise it
            // clears the content of a parent ContentControl.
            var close = Btn("✕", "#EF4444", (_, _) => { if (Window.GetWindow(page) is desktop d) d.CloseCurrentPage(); else if (page.Parent is ContentControl cc) cc.Content = null; });
            // Close is added first so it takes the outer edge, help docks beside it, and the
            // title, added last, fills the rest of the header.
            close.MinWidth = 36; DockPanel.SetDock(close, Dock.Right); hdr.Children.Add(close);
            var help = ProHelp.HelpButton(page, helpKey, Ar);
            DockPanel.SetDock(help, Dock.Right); hdr.Children.Add(help);
            hdr.Children.Add(new TextBlock { Text = title, FontSize = 20, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center });
            top.Children.Add(hdr);
            top.Children.Add(new TextBlock { Text = subtitle, Foreground = Brushes.SlateGray, FontSize = 12, Margin = new Thickness(0, 2, 0, 8), TextWrapping = TextWrapping.Wrap });
            toolbar.Margin = new Thickness(0, 0, 0, 8);
            top.Children.Add(toolbar);
            // The header block docks at the top and the status at the bottom before the body is
            // added, so the body, as the last child, fills the space between them.
            DockPanel.SetDock(top, Dock.Top); panel.Children.Add(top);
            status.Margin = new Thickness(0, 6, 0, 0); status.TextWrapping = TextWrapping.Wrap;
            DockPanel.SetDock(status, Dock.Bottom); panel.Children.Add(status);
            panel.Children.Add(body);
            card.Child = panel;
            root.Children.Add(card);
            // Replaces whatever content the page had.
            page.Content = root;
            return root;
        }

        /// <summary>
        /// Prefixes a dot or a warning sign and colours the text green or red depending on the
        /// outcome.
        /// </summary>
        public static void Status(TextBlock t, string m, bool ok) { t.Text = (ok ? "● " : "⚠ ") + m; t.Foreground = ok ? Brushes.SeaGreen : Brushes.IndianRed; }

        public static void Theme(Grid root, bool dark) => root.Background = (Brush)new BrushConverter().ConvertFrom(dark ? "#0F172A" : "#F1F5F9")!;

        /// <summary>عنوان وحقل في نوافذ الإدخال الصغيرة.</summary>
        public static void Field(Panel p, string label, UIElement ctl)
        {
            p.Children.Add(new TextBlock { Text = label, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 2) });
            p.Children.Add(ctl);
        }

        public static ComboBox Combo(string[] values, string selected)
        {
            var c = new ComboBox { Height = 30 };
            foreach (var v in values) c.Items.Add(new ComboBoxItem { Content = Work_Hub.Services.ProSchema.Label(v, Ar), Tag = v });
            // A value missing from the list gives index -1, which is raised to 0, so the first
            // item is selected; e.g. an empty doc_field selects the first DocFields entry unless
            // "" is itself in the list.
            c.SelectedIndex = Math.Max(0, Array.IndexOf(values, selected));
            return c;
        }

        /// <summary>
        /// Returns the raw value kept in Tag, or def when nothing is selected.
        /// </summary>
        public static string Tag(ComboBox c, string def = "") => (c.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? def;
    }
}
