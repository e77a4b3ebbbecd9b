/*
 * Builds the executive report's content in code rather than XAML. Render clears the main stack and
 * rebuilds it from the current model: an optional note banner, a wrap of KPI tiles, then one
 * header and card per section. Each card holds either a table or a chart. The main section's rows
 * pass through Filter, which applies the search box, the favourites-only switch and a row limit
 * before the rows are shown. Theme brushes are re-created on every read from the Dark flag, so
 * calling Render again after a theme or language change repaints everything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Data.SqlClient;
using Microsoft.Win32;
using Work_Hub.Interfaces;

namespace Work_Hub.Projects.Projects4
{
    public partial class ExecutiveReportPage : UserControl, IThemeable
    {
        private const int PieMaxSlices = 10;
        /// <summary>
        /// Key that Filter never gives a star to, even on project rows.
        /// </summary>
        private const string NoPos = "__none__";
        /// <summary>
        /// Rows shown in the main section before a Show all button is needed, unless a search query
        /// or _showAll lifts the cap.
        /// </summary>
        private const int ListLimit = 20;

        private readonly int _language;
        private bool _isDarkMode;
        private int _level;
        private bool _detail;
        private bool _chart;
        /// <summary>
        /// Once set by the Show all button, Filter stops capping the main section until something
        /// else clears this flag.
        /// </summary>
        private bool _showAll;
        /// <summary>
        /// When true, Filter hides project rows whose key is not a favourite; non-project rows
        /// still pass.
        /// </summary>
        private bool _favOnly;
        private int _seq;
        private Model _model;
        private HashSet<string> _favs;
        private UserControl _hr;
        private decimal _perSal;
        private decimal _perTot;

        private const string RegPath = "SOFTWARE\\WorkHub\\ExecReport";

        private bool _clearing;

        /// <summary>
        /// Parses a hex colour string into a new brush on each call. ColorConverter throws on a
        /// string it cannot parse, so every caller, KPI and series colours included, must pass a
        /// valid colour.
        /// </summary>
        private static SolidColorBrush B(string hex)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        /// <summary>
        /// Each theme brush below is built fresh on each read, so its colour follows the current
        /// value of Dark.
        /// </summary>
        private Brush Fg => B(Dark ? "#F1F5F9" : "#1E293B");

        private Brush MutedB => B(Dark ? "#94A3B8" : "#64748B");

        private Brush CardBg => B(Dark ? "#1E293B" : "#FFFFFF");

        private Brush BorderB => B(Dark ? "#334155" : "#E2E8F0");

        private Brush BadB => B(Dark ? "#F87171" : "#B91C1C");

        private TextBlock Muted(string t)
        {
            return new TextBlock
            {
                Text = t,
                Foreground = MutedB,
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(2, 0, 2, 8)
            };
        }

        private Border Card(UIElement c, bool bad = false)
        {
            return new Border
            {
                Background = CardBg,
                BorderBrush = bad ? B("#FCA5A5") : BorderB,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(14, 12, 14, 12),
                Margin = new Thickness(0, 0, 0, 10),
                Child = c
            };
        }

        /// <summary>
        /// Folds case and common Arabic letter variants so a search matches either spelling. It
        /// maps alef with hamza above, alef with hamza below and alef with madda to bare alef, teh
        /// marbuta to heh, and alef maksura to yeh. Null becomes an empty string.
        /// </summary>
        private static string Norm(string s)
        {
            return (s ?? "").ToLowerInvariant()
                .Replace('أ', 'ا')
                .Replace('إ', 'ا')
                .Replace('آ', 'ا')
                .Replace('ة', 'ه')
                .Replace('ى', 'ي');
        }

        /// <summary>
        /// Nothing is drawn without a model, and nothing is drawn while _tab is "hr", so that tab's
        /// content is left in place.
        /// </summary>
        private void Render()
        {
            if (_model == null || _tab == "hr")
                return;

            var model = _model;
            stackMain.Children.Clear();

            // Note and Empty are read through Length, so the model must supply them as non-null
            // strings; an empty string means no banner or empty message.
            if (model.Note.Length > 0)
            {
                stackMain.Children.Add(new Border
                {
                    Background = B(Dark ? "#422006" : "#FEF3C7"),
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(12, 8, 12, 8),
                    Margin = new Thickness(0, 0, 0, 10),
                    Child = new TextBlock
                    {
                        Text = model.Note,
                        TextWrapping = TextWrapping.Wrap,
                        Foreground = B(Dark ? "#FCD34D" : "#92400E"),
                        FontSize = 12.5
                    }
                });
            }

            if (model.Kpis.Count > 0)
            {
                var tiles = new WrapPanel { Margin = new Thickness(0, 0, 0, 2) };
                foreach (var kpi in model.Kpis)
                    tiles.Children.Add(KpiTile(kpi));
                stackMain.Children.Add(tiles);
            }

            // All() is true for a model with no sections too, so a model with only KPIs and an
            // Empty text shows that message instead of section headers.
            if (model.Empty.Length > 0 && model.Secs.All(s => s.Rows.Count == 0))
            {
                stackMain.Children.Add(Card(Muted(model.Empty)));
                return;
            }

            foreach (var sec in model.Secs)
                RenderSec(sec);
        }

        /// <summary>
        /// Label and value are always shown, and the sub line only when Sub is non-empty. MinWidth
        /// and MaxWidth keep the tiles a similar size as the WrapPanel flows them.
        /// </summary>
        private Border KpiTile(Kpi k)
        {
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock
            {
                Text = k.Label,
                FontSize = 11.5,
                Foreground = MutedB,
                TextWrapping = TextWrapping.Wrap
            });
            panel.Children.Add(new TextBlock
            {
                Text = k.Value,
                FontSize = 21,
                FontWeight = FontWeights.Bold,
                Foreground = B(k.Color),
                Margin = new Thickness(0, 2, 0, 0)
            });
            if (k.Sub.Length > 0)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = k.Sub,
                    FontSize = 11,
                    Foreground = MutedB,
                    TextWrapping = TextWrapping.Wrap
                });
            }

            return new Border
            {
                Background = CardBg,
                BorderBrush = BorderB,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 10, 10),
                MinWidth = 175,
                MaxWidth = 280,
                Child = panel
            };
        }

        private void RenderSec(Sec sec)
        {
            // Non-main sections with no rows are dropped entirely. The main section always gets a
            // header, so it can show a no-results or no-favourites message.
            if (sec.Rows.Count == 0 && !sec.Main)
                return;

            var header = new WrapPanel { Margin = new Thickness(2, 6, 2, 6) };
            header.Children.Add(new TextBlock
            {
                Text = sec.Title,
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Foreground = Fg,
                VerticalAlignment = VerticalAlignment.Center
            });
            if (sec.Hint.Length > 0)
            {
                header.Children.Add(new TextBlock
                {
                    Text = sec.Hint,
                    FontSize = 11,
                    Foreground = MutedB,
                    Margin = new Thickness(12, 0, 12, 0),
                    VerticalAlignment = VerticalAlignment.Center
                });
            }
            stackMain.Children.Add(header);

            List<ExecRow> rows = sec.Rows;
            int total = rows.Count;
            bool limited = false;
            // Only the main section is searched, favourite-sorted and capped. Other sections show
            // all their rows and have their stars blanked, so the star column never appears for
            // them.
            if (sec.Main)
            {
                rows = Filter(sec, out total, out limited);
            }
            else
            {
                foreach (var r in rows)
                    r.Star = "";
            }

            if (rows.Count == 0)
            {
                // The favourites hint appears only when favourites-only mode is on and the search
                // box is blank. Otherwise an empty list is blamed on the query.
                string msg = _favOnly && string.IsNullOrWhiteSpace(txtSearch.Text)
                    ? (Ar ? "لا توجد مشاريع مفضلة — اضغط ☆ على أى مشروع لإضافته." : "No favourite projects — click ☆ on any project to add it.")
                    : (Ar ? "لا توجد نتائج مطابقة." : "No matching results.");
                stackMain.Children.Add(Card(Muted(msg)));
                return;
            }

            // A chart needs chart mode on, the section not opted out, and at least one series. Pie
            // takes priority over the section's Vertical flag, which picks columns over horizontal
            // bars.
            bool asChart = _chart && !sec.NoChart && sec.Series.Count > 0;
            UIElement content = asChart
                ? (_pie ? PieChart(sec, rows) : sec.Vertical ? ColumnChart(sec, rows) : BarChart(sec, rows))
                : Table(sec, rows);
            stackMain.Children.Add(Card(content));

            if (limited)
            {
                var btn = new Button
                {
                    Content = Ar ? $"عرض الكل ({total})" : $"Show all ({total})",
                    Style = (Style)FindResource("PB"),
                    Height = 34,
                    Margin = new Thickness(0, 0, 0, 10),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Background = B(Dark ? "#1E293B" : "#E0E7FF"),
                    Foreground = B(Dark ? "#A5B4FC" : "#3730A3")
                };
                // Render rebuilds the whole page, not just this section, and Filter then returns
                // every row because _showAll is set.
                btn.Click += (s, e) =>
                {
                    _showAll = true;
                    Render();
                };
                stackMain.Children.Add(btn);
            }
        }

        /// <summary>
        /// Returns the rows to display and reports the count before capping. Matching uses the
        /// normalised, trimmed search text against Search, Label and Key joined together. Favourite
        /// projects are moved to the front, and the original index keeps the order inside each
        /// group. For example, with 35 matching rows, an empty query and _showAll false, total is
        /// 35, limited is true and 20 rows come back. Any non-empty query removes the cap.
        /// </summary>
        private List<ExecRow> Filter(Sec sec, out int total, out bool limited)
        {
            string q = Norm((txtSearch.Text ?? "").Trim());

            var list = sec.Rows
                .Select((r, i) => (Row: r, Index: i))
                .Where(x => (q.Length == 0 || Norm($"{x.Row.Search} {x.Row.Label} {x.Row.Key}").Contains(q))
                            && (!_favOnly || !x.Row.IsProj || Favs.Contains(x.Row.Key)))
                .OrderBy(x => x.Row.IsProj && Favs.Contains(x.Row.Key) ? 0 : 1)
                .ThenBy(x => x.Index)
                .Select(x => x.Row)
                .ToList();

            // Star is written onto the shared row objects, so the table binds to it directly. A
            // filled star marks a favourite and a hollow star marks a project that can be added.
            foreach (var r in list)
            {
                r.Star = r.IsProj && r.Key.Length > 0 && r.Key != NoPos
                    ? (Favs.Contains(r.Key) ? "★" : "☆")
                    : "";
            }

            int limit = _showAll || q.Length > 0 ? int.MaxValue : ListLimit;
            total = list.Count;
            limited = list.Count > limit;
            return list.Take(limit).ToList();
        }

        /// <summary>
        /// Formats with the section's format string and Inv as the format provider.
        /// </summary>
        private string Fmt(Sec sec, double v)
        {
            return v.ToString(sec.Fmt, Inv);
        }

        private UIElement Table(Sec sec, List<ExecRow> rows)
        {
            // Builds a TextBlock style for cells. Centred text is used for numeric and star
            // columns. Left-aligned text also wraps, so long labels grow the row height instead of
            // being cut off.
            Style Elem(bool center)
            {
                var st = new Style(typeof(TextBlock));
                st.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(8, 0, 8, 0)));
                st.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
                st.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, center ? TextAlignment.Center : TextAlignment.Left));
                if (!center)
                    st.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                return st;
            }

            var dg = new DataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                CanUserSortColumns = false,
                CanUserReorderColumns = false,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                HorizontalGridLinesBrush = BorderB,
                Background = Brushes.Transparent,
                RowBackground = Brushes.Transparent,
                AlternatingRowBackground = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                FontSize = 13,
                Foreground = Fg,
                SelectionMode = DataGridSelectionMode.Single,
                SelectionUnit = DataGridSelectionUnit.FullRow,
                MinRowHeight = 32,
                ItemsSource = rows
            };

            var headerStyle = new Style(typeof(DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(Control.BackgroundProperty, B(Dark ? "#0F172A" : "#F8FAFC")));
            headerStyle.Setters.Add(new Setter(Control.ForegroundProperty, MutedB));
            headerStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
            headerStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 7, 8, 7)));
            headerStyle.Setters.Add(new Setter(Control.BorderBrushProperty, BorderB));
            headerStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 1)));
            headerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            dg.ColumnHeaderStyle = headerStyle;

            var cellStyle = new Style(typeof(DataGridCell));
            cellStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            cellStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
            var selected = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            selected.Setters.Add(new Setter(Control.BackgroundProperty, B(Dark ? "#312E81" : "#E0E7FF")));
            selected.Setters.Add(new Setter(Control.ForegroundProperty, Fg));
            cellStyle.Triggers.Add(selected);
            dg.CellStyle = cellStyle;

            DataGridTextColumn starCol = null;
            // The star column is added only when some displayed row has a star. starCol stays null
            // otherwise, and the click handler below then does nothing.
            if (sec.Main && rows.Any(r => r.Star.Length > 0))
            {
                var starStyle = Elem(true);
                starStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, B("#F59E0B")));
                starStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 16d));
                starStyle.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
                starCol = new DataGridTextColumn
                {
                    Header = "",
                    Binding = new Binding("Star"),
                    Width = new DataGridLength(38),
                    ElementStyle = starStyle
                };
                dg.Columns.Add(starCol);
            }

            // Each cell binds through an indexer path built from the column key. A positive width
            // gives a fixed column with a minimum of 40. Zero or less gives a star-sized column
            // with a minimum of 160, which takes the leftover space.
            foreach (var col in sec.Cols)
            {
                dg.Columns.Add(new DataGridTextColumn
                {
                    Header = col.Header,
                    Binding = new Binding("C[" + col.Key + "]"),
                    ElementStyle = Elem(col.Num),
                    Width = col.W > 0 ? new DataGridLength(col.W) : new DataGridLength(1, DataGridLengthUnitType.Star),
                    MinWidth = col.W > 0 ? 40 : 160
                });
            }

            // Row containers can be reused, so both foreground and cursor are assigned in each
            // case rather than only for bad or openable rows.
            dg.LoadingRow += (s, e) =>
            {
                if (!(e.Row.Item is ExecRow row))
                    return;
                e.Row.Foreground = row.Bad ? BadB : Fg;
                e.Row.Cursor = row.Open != null ? Cursors.Hand : Cursors.Arrow;
                if (row.Open != null)
                    e.Row.ToolTip = Ar ? "انقر مرتين للتفاصيل" : "Double-click for details";
            };

            dg.MouseDoubleClick += async (s, e) =>
            {
                if (dg.SelectedItem is ExecRow row && row.Open != null)
                    await row.Open();
            };

            // Walks up from the clicked element to its DataGridCell. VisualTreeHelper.GetParent
            // only accepts Visual or Visual3D, so the walk falls back to the logical parent for
            // other elements, such as text content. A hit in the star column toggles the favourite
            // and marks the event handled.
            dg.PreviewMouseLeftButtonUp += (s, e) =>
            {
                if (starCol == null)
                    return;
                var node = e.OriginalSource as DependencyObject;
                while (node != null && !(node is DataGridCell))
                {
                    node = node is Visual || node is Visual3D
                        ? VisualTreeHelper.GetParent(node)
                        : LogicalTreeHelper.GetParent(node);
                }
                if (node is DataGridCell cell && cell.Column == starCol
                    && cell.DataContext is ExecRow row && row.Star.Length > 0)
                {
                    e.Handled = true;
                    ToggleFav(row.Key);
                }
            };

            // Every wheel event over the grid is taken from the grid and applied to svMain, so the
            // page keeps scrolling while the pointer is over a table.
            dg.PreviewMouseWheel += (s, e) =>
            {
                e.Handled = true;
                svMain.ScrollToVerticalOffset(svMain.VerticalOffset - e.Delta);
            };

            return dg;
        }

        /// <summary>
        /// One swatch and name per series, in series order, wrapped so long legends flow onto
        /// several lines.
        /// </summary>
        private UIElement Legend(Sec sec)
        {
            var panel = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
            foreach (var ser in sec.Series)
            {
                var item = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 0, 16, 0)
                };
                item.Children.Add(new Border
                {
                    Width = 12,
                    Height = 12,
                    CornerRadius = new CornerRadius(3),
                    Background = B(ser.Color),
                    Margin = new Thickness(0, 0, 6, 0),
                    VerticalAlignment = VerticalAlignment.Center
                });
                item.Children.Add(new TextBlock
                {
                    Text = ser.Name,
                    FontSize = 12,
                    Foreground = MutedB,
                    VerticalAlignment = VerticalAlignment.Center
                });
                panel.Children.Add(item);
            }
            return panel;
        }

        /// <summary>
        /// Finds the top of the value scale. Stacked sections sum each row's series values with
        /// negatives counted as zero. Other sections take the largest single value. Missing keys
        /// read as zero. For example, with values a=3 and b=-2 in one row and a=1 and b=1 in
        /// another, the stacked maximum is max(3, 2) = 3. The unstacked maximum is also 3.
        /// </summary>
        private double MaxOf(Sec sec, List<ExecRow> rows)
        {
            double max = rows.Count == 0
                ? 0
                : sec.Stacked
                    ? rows.Max(r => sec.Series.Sum(s => Math.Max(0, r.V.GetValueOrDefault(s.Key))))
                    : rows.Max(r => sec.Series.Max(s => r.V.GetValueOrDefault(s.Key)));
            // No rows, or all values zero or below, give 1, so the result is always positive and
            // can be used as a divisor.
            return max <= 0 ? 1 : max;
        }
    }
}
