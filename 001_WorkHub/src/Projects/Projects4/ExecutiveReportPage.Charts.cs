/*
 * Builds the WPF elements that draw a report section as horizontal bars, vertical columns or pies,
 * all made from nested Grids whose star-sized columns and rows turn values straight into
 * proportions. BarChart and ColumnChart share one scale from MaxOf, so every row's bars are
 * measured against the same maximum. PieChart either merges all rows into one pie through
 * SinglePieParts or draws one small pie per row through PieTile, and both feed PieLegendRow for
 * the legend lines. Wherever a row has an Open action, its whole area gets a hand cursor and runs
 * that action on left-click. A star marks the event handled before calling ToggleFav, so a
 * favourite click does not also open the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Interfaces;

namespace Work_Hub.Projects.Projects4
{
    public partial class ExecutiveReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Draws one bar as two star columns: the filled part takes v and the empty rest takes max
        /// − v. For example, v = 30 and max = 120 give 30* and 90*, so the bar fills a quarter of
        /// the width.
        /// </summary>
        private static Grid HBar(double v, double max, System.Windows.Media.Brush color, double h)
        {
            // Clamping keeps both star widths at zero or above. A value above max fills the whole
            // track, and a negative value draws nothing. When max is 0, v also becomes 0, so no
            // bar is added.
            v = Math.Max(0, Math.Min(v, max));
            var g = new Grid { Height = h, Margin = new Thickness(0, 1, 0, 1) };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(v, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(max - v, GridUnitType.Star) });
            // The bar goes into column 0 by default. MinWidth 2 keeps a very small positive value
            // visible, and a zero value adds no Border at all.
            if (v > 0)
                g.Children.Add(new Border { Background = color, CornerRadius = new CornerRadius(3), MinWidth = 2 });
            return g;
        }

        /// <summary>
        /// Joins every series as "name value" with a dot separator, in series order. The same text
        /// is used for a row's tooltip and for its right-hand value column.
        /// </summary>
        private string ValuesText(Sec sec, ExecRow r) =>
            string.Join("   ·   ", sec.Series.Select(s => s.Name + " " + Fmt(sec, r.V.GetValueOrDefault(s.Key))));

        // ── Chart renderers ──────────────────────────────────────────────────

        private UIElement BarChart(Sec sec, List<ExecRow> rows)
        {
            var stack = new StackPanel();
            stack.Children.Add(Legend(sec));
            // One maximum for the whole section, so bar lengths can be compared across rows.
            double max = MaxOf(sec, rows);
            foreach (var r in rows)
            {
                var row = new Grid
                {
                    Margin = new Thickness(0, 4, 0, 4),
                    Background = Brushes.Transparent,      // keeps tooltip + click target whole-row
                    ToolTip = r.Label + "\n" + ValuesText(sec, r)
                };
                // Layout per row: a fixed 250 for the label, the remaining width for the bars, and
                // a fixed 300 for the value text.
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });

                var label = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                // An empty Star string means no star is shown and the row has no favourite toggle.
                if (r.Star.Length > 0)
                {
                    var starT = new TextBlock
                    {
                        Text = r.Star, Foreground = B("#F59E0B"), FontSize = 16,
                        Margin = new Thickness(0, 0, 6, 0), Cursor = Cursors.Hand,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    string key = r.Key;
                    // Setting Handled stops the bubbling click from reaching the row's own
                    // MouseLeftButtonUp handler below, so toggling a favourite does not also run
                    // Open.
                    starT.MouseLeftButtonUp += (s, e) => { e.Handled = true; ToggleFav(key); };
                    label.Children.Add(starT);
                }
                label.Children.Add(new TextBlock
                {
                    Text = r.Label, Foreground = r.Bad ? BadB : Fg,
                    FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis,
                    MaxWidth = 225, VerticalAlignment = VerticalAlignment.Center
                });
                row.Children.Add(label);

                var bars = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
                // Stacked mode puts every series in one 16-high track, each segment as wide as its
                // value.
                if (sec.Stacked)
                {
                    var track = new Grid { Height = 16 };
                    double sum = 0;
                    foreach (var s in sec.Series)
                    {
                        // Negative values count as zero, so they cannot shrink the segments before
                        // them or the running sum.
                        double v = Math.Max(0, r.V.GetValueOrDefault(s.Key));
                        sum += v;
                        // A column is added even for a zero value, so segment positions stay in
                        // series order. Only positive values get a coloured Border.
                        track.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(v, GridUnitType.Star) });
                        if (v > 0)
                        {
                            var seg = new Border { Background = B(s.Color) };
                            // The segment goes into the column just added, which is the last one
                            // at this point.
                            Grid.SetColumn(seg, track.ColumnDefinitions.Count - 1);
                            track.Children.Add(seg);
                        }
                    }
                    // The trailing filler scales the whole stack against the section maximum. For
                    // example, values 20 and 30 with max 100 give 20*, 30* and 50*, so the stack
                    // covers half the track. If the sum goes over max, the filler is 0 and the
                    // stack fills the track.
                    track.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(0, max - sum), GridUnitType.Star) });
                    bars.Children.Add(track);
                }
                else
                {
                    // Without stacking, each series gets its own HBar line, and bars get thinner
                    // when there are more than two series so the row stays compact.
                    double thick = sec.Series.Count > 2 ? 9 : 12;
                    foreach (var s in sec.Series)
                        bars.Children.Add(HBar(r.V.GetValueOrDefault(s.Key), max, B(s.Color), thick));
                }
                Grid.SetColumn(bars, 1);
                row.Children.Add(bars);

                var vals = new TextBlock
                {
                    Text = ValuesText(sec, r), FontSize = 11.5, Foreground = MutedB,
                    TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(vals, 2);
                row.Children.Add(vals);

                // The Open action is copied into a local variable, and the handler awaits it on
                // each left-click anywhere in the row.
                if (r.Open != null)
                {
                    row.Cursor = Cursors.Hand;
                    var open = r.Open;
                    row.MouseLeftButtonUp += async (s, e) => await open();
                }

                stack.Children.Add(row);
                // A thin line after each row separates neighbouring rows.
                stack.Children.Add(new Border { Height = 1, Background = BorderB, Opacity = 0.6 });
            }
            return stack;
        }

        private UIElement ColumnChart(Sec sec, List<ExecRow> rows)
        {
            var stack = new StackPanel();
            stack.Children.Add(Legend(sec));
            double max = MaxOf(sec, rows);
            stack.Children.Add(new TextBlock
            {
                Text = (Ar ? "أعلى قيمة: " : "Max: ") + Fmt(sec, max),
                FontSize = 11, Foreground = MutedB, Margin = new Thickness(0, 0, 0, 4)
            });

            int n = rows.Count;
            // Above 16 columns, only every n-th label is shown so the labels do not crowd. For
            // example, 40 rows give ceil(40/16) = 3, so rows 0, 3, 6, … up to 39 are labelled,
            // which is 14 labels.
            int every = n > 16 ? (int)Math.Ceiling(n / 16.0) : 1;
            // A left-to-right FlowDirection keeps the columns in row order even when the page
            // around them flows right to left.
            var chart = new Grid { Height = 260, FlowDirection = FlowDirection.LeftToRight };
            for (int i = 0; i < n; i++)
            {
                var r = rows[i];
                chart.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Very dense charts, with more than 40 columns, shrink the side margin from 3 to
                // 0.5 so the bars keep some width.
                var cell = new Grid
                {
                    Margin = new Thickness(n > 40 ? 0.5 : 3, 0, n > 40 ? 0.5 : 3, 0),
                    Background = Brushes.Transparent,
                    ToolTip = (r.C.GetValueOrDefault("p") ?? r.Label) + "\n" + ValuesText(sec, r)
                };
                // The star row holds the bars, and the fixed 20-high row under it holds the axis
                // label.
                cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

                var bars = new Grid();
                if (sec.Stacked)
                {
                    // The stack height is the sum of the non-negative values, measured against the
                    // shared max.
                    double sum = sec.Series.Sum(s => Math.Max(0, r.V.GetValueOrDefault(s.Key)));
                    // The empty space goes first so the stack sits at the bottom of the cell.
                    // Series are then added in reverse, so the first series ends up lowest. For
                    // example, max 100 with A = 10 and B = 30 gives rows 60*, 30* (B) and 10* (A).
                    bars.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Math.Max(0, max - sum), GridUnitType.Star) });
                    foreach (var s in sec.Series.AsEnumerable().Reverse())
                    {
                        double v = Math.Max(0, r.V.GetValueOrDefault(s.Key));
                        bars.RowDefinitions.Add(new RowDefinition { Height = new GridLength(v, GridUnitType.Star) });
                        if (v > 0)
                        {
                            var seg = new Border { Background = B(s.Color) };
                            Grid.SetRow(seg, bars.RowDefinitions.Count - 1);
                            bars.Children.Add(seg);
                        }
                    }
                }
                else
                {
                    for (int k = 0; k < sec.Series.Count; k++)
                    {
                        var s = sec.Series[k];
                        // Side-by-side mode gives each series its own sub-column. The value is
                        // clamped to [0, max] so the star heights below are never negative.
                        double v = Math.Max(0, Math.Min(max, r.V.GetValueOrDefault(s.Key)));
                        bars.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        var col = new Grid();
                        // The empty part on top (max − v) and the bar below (v) place the bar's
                        // top at v/max of the height.
                        col.RowDefinitions.Add(new RowDefinition { Height = new GridLength(max - v, GridUnitType.Star) });
                        col.RowDefinitions.Add(new RowDefinition { Height = new GridLength(v, GridUnitType.Star) });
                        if (v > 0)
                        {
                            var b = new Border
                            {
                                Background = B(s.Color), CornerRadius = new CornerRadius(2, 2, 0, 0),
                                MinHeight = 1
                            };
                            Grid.SetRow(b, 1);
                            col.Children.Add(b);
                        }
                        Grid.SetColumn(col, k);
                        bars.Children.Add(col);
                    }
                }
                cell.Children.Add(bars);

                var lbl = new TextBlock
                {
                    Text = (i % every == 0) ? r.Label : "",
                    FontSize = 10, Foreground = MutedB, HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Bottom, TextTrimming = TextTrimming.CharacterEllipsis
                };
                Grid.SetRow(lbl, 1);
                cell.Children.Add(lbl);

                if (r.Open != null)
                {
                    cell.Cursor = Cursors.Hand;
                    var open = r.Open;
                    cell.MouseLeftButtonUp += async (s, e) => await open();
                }
                Grid.SetColumn(cell, i);
                chart.Children.Add(cell);
            }

            // The chart is wrapped in a border that draws only its bottom edge, which forms a
            // baseline under the columns.
            var scroll = new Border { BorderBrush = BorderB, BorderThickness = new Thickness(0, 0, 0, 1), Child = chart };
            stack.Children.Add(scroll);
            return stack;
        }

        /// <summary>
        /// Negative values are treated as zero, because a pie slice or a share cannot be negative.
        /// </summary>
        private static double Pos(ExecRow r, string key) => Math.Max(0, r.V.GetValueOrDefault(key));

        private UIElement PieChart(Sec sec, List<ExecRow> rows)
        {
            // A section that is Vertical, or has only one series, gets one combined pie. Otherwise
            // each row gets its own pie tile, and the tiles wrap across the width.
            if (sec.Vertical || sec.Series.Count == 1) return SinglePie(sec, rows);

            var wrap = new WrapPanel();
            foreach (var r in rows)
                wrap.Children.Add(PieTile(sec, r));
            return wrap;
        }

        /// <summary>One measure → one working pie: a column's total, or a bar group's
        /// rows sharing ONE measure (that is what a bar group IS). A column chosen as
        /// the bar group would be rows of distinct measures — no whole to split — so
        /// it is split into one slice per column instead: an honest "how the rows break
        /// down", never four meaningless tiles.</summary>
        private List<PiePart> SinglePieParts(Sec sec, List<ExecRow> rows)
        {
            // With several series, each series becomes one slice holding its total over all rows,
            // and series whose total is zero are dropped.
            if (sec.Series.Count > 1)
                return sec.Series.Select(s => new PiePart(s.Name, rows.Sum(r => Pos(r, s.Key)), s.Color)).Where(p => p.V > 0).ToList();

            string key = sec.Series[0].Key;
            // With one series, only rows with a positive value become slices, largest first, so
            // the cap below keeps the biggest rows.
            var nonzero = rows.Where(r => Pos(r, key) > 0).OrderByDescending(r => Pos(r, key)).ToList();
            bool cap = nonzero.Count > PieMaxSlices;
            // Over the cap, one slot is kept for "Others". With a cap of N and N + 4 non-zero
            // rows, the N − 1 largest rows stay and the other 5 are summed into "Others", so there
            // are N slices in total. Colours cycle through PiePalette by position.
            var slices = nonzero.Take(cap ? PieMaxSlices - 1 : PieMaxSlices)
                .Select((r, i) => new PiePart(r.Label, Pos(r, key), PiePalette[i % PiePalette.Length], r)).ToList();
            if (cap)
                slices.Add(new PiePart(Ar ? "أخرى" : "Others", nonzero.Skip(PieMaxSlices - 1).Sum(r => Pos(r, key)), "#94A3B8"));
            return slices;
        }

        private UIElement SinglePie(Sec sec, List<ExecRow> rows)
        {
            var parts = SinglePieParts(sec, rows);
            double total = parts.Sum(p => p.V);
            // When nothing adds up to a positive total, a muted message is shown instead of a pie,
            // which also avoids dividing by zero for the shares.
            if (total <= 0) return Muted(Ar ? "لا توجد قيم لعرضها في الرسم." : "No values to chart.");

            var grid = new Grid();
            // The fixed 270-wide first column holds the 230-wide pie with some room around it, and
            // the legend takes the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(270) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var pie = PieShape(parts, 230);
            pie.HorizontalAlignment = HorizontalAlignment.Center;
            pie.VerticalAlignment = VerticalAlignment.Center;
            grid.Children.Add(pie);

            var legend = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
            foreach (var p in parts)
                legend.Children.Add(PieLegendRow(sec, p, total));
            Grid.SetColumn(legend, 1);
            grid.Children.Add(legend);
            return grid;
        }

        private UIElement PieTile(Sec sec, ExecRow r)
        {
            // Unlike SinglePieParts, this keeps zero-value series as parts, so every tile lists
            // the same series in the same order. The total can be 0, and then the legend shows no
            // percentages.
            var parts = sec.Series.Select(s => new PiePart(s.Name, Pos(r, s.Key), s.Color)).ToList();
            double total = parts.Sum(p => p.V);

            var tile = new StackPanel
            {
                Width = 240, Margin = new Thickness(0, 6, 12, 12),
                Background = Brushes.Transparent,
                ToolTip = r.Label + "\n" + ValuesText(sec, r)
            };
            var labelRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            if (r.Star.Length > 0)
            {
                var starT = new TextBlock
                {
                    Text = r.Star, Foreground = B("#F59E0B"), FontSize = 16,
                    Margin = new Thickness(0, 0, 6, 0), Cursor = Cursors.Hand,
                    VerticalAlignment = VerticalAlignment.Center
                };
                string key = r.Key;
                // Handled keeps the star click from also triggering the tile's Open handler below.
                starT.MouseLeftButtonUp += (s, e) => { e.Handled = true; ToggleFav(key); };
                labelRow.Children.Add(starT);
            }
            labelRow.Children.Add(new TextBlock
            {
                Text = r.Label, Foreground = r.Bad ? BadB : Fg,
                FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 210, VerticalAlignment = VerticalAlignment.Center
            });
            tile.Children.Add(labelRow);

            var pie = PieShape(parts, 140);
            pie.HorizontalAlignment = HorizontalAlignment.Center;
            pie.Margin = new Thickness(0, 8, 0, 8);
            tile.Children.Add(pie);

            foreach (var p in parts)
                tile.Children.Add(PieLegendRow(sec, p, total));

            if (r.Open != null)
            {
                tile.Cursor = Cursors.Hand;
                var open = r.Open;
                tile.MouseLeftButtonUp += async (s, e) => await open();
            }
            return tile;
        }

        /// <summary>One pie slice: colour swatch, name and "value (share%)" — the share is
        /// the point of a pie, so it is printed rather than left for the reader to guess.</summary>
        private UIElement PieLegendRow(Sec sec, PiePart p, double total)
        {
            var g = new Grid { Margin = new Thickness(0, 2, 0, 2), Background = Brushes.Transparent };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var nameCell = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // Only parts that carry a row with a non-empty Star get a favourite toggle.
            // Series-total slices have no row, so they get no star and no click action.
            if (p.Row is { Star: { Length: > 0 } star })
            {
                var starT = new TextBlock
                {
                    Text = star, Foreground = B("#F59E0B"), FontSize = 15,
                    Margin = new Thickness(0, 0, 6, 0), Cursor = Cursors.Hand, VerticalAlignment = VerticalAlignment.Center
                };
                string key = p.Row.Key;
                starT.MouseLeftButtonUp += (s, e) => { e.Handled = true; ToggleFav(key); };
                nameCell.Children.Add(starT);
            }
            nameCell.Children.Add(new Border
            {
                Width = 12, Height = 12, CornerRadius = new CornerRadius(3),
                Background = B(p.Color), Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            g.Children.Add(nameCell);

            // The name is shown in the bad-row colour only when the part has a row and that row's
            // Bad flag is true. A null row uses the normal colour.
            var name = new TextBlock
            {
                Text = p.Name, FontSize = 12.5, Foreground = p.Row?.Bad == true ? BadB : Fg,
                TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(name, 1);
            g.Children.Add(name);

            // The share is the part's fraction of the pie with one decimal place. For example, 30
            // out of a total of 120 gives "  (25.0%)". When the total is 0, the share is left out.
            string share = total > 0 ? "  (" + (p.V / total * 100).ToString("N1", Inv) + "%)" : "";
            var num = new TextBlock
            {
                Text = Fmt(sec, p.V) + share, FontSize = 12, Foreground = MutedB,
                Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(num, 2);
            g.Children.Add(num);

            if (p.Row?.Open != null)
            {
                g.Cursor = Cursors.Hand;
                var open = p.Row.Open;
                g.MouseLeftButtonUp += async (s, e) => await open();
            }
            return g;
        }
    }
}
