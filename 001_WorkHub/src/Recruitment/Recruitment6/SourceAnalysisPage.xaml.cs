/*
 * Builds a dashboard that compares where recruitment candidates come from. The constructor checks
 * report access, sets language and theme, then runs one grouped query that gives a row per source
 * with counts by status and an average rating. Those rows become SourceRow items in _sourceData,
 * which feeds five KPI text blocks, four bar and badge panels built in code, and the detail grid.
 * The print handler copies the same list into App-wide report arrays before opening a preview, so
 * it depends on LoadData having filled _sourceData.
 */
#nullable disable warnings
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
namespace Work_Hub.Recruitment.Recruitment6
{
    public partial class SourceAnalysisPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic text and right-to-left layout; any other value selects
        /// English. It is read once in the constructor and used again by BuildStageBreakdown.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Kept so the print preview opens in the same theme as the page; ApplyTheme updates it.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Holds rows in the order the query returns them, largest candidate total first. It stays
        /// empty until LoadData succeeds, and in that case the print handler exits without
        /// printing.
        /// </summary>
        private List<SourceRow> _sourceData = new();

        public SourceAnalysisPage()
        {
            InitializeComponent();
            // When access is refused, the constructor stops here, so no language, theme, data or
            // button rules are applied and _language keeps its default of 0.
            if (!Services.PermissionGate.RequireReportAccess(this, "recruitment", true)) return;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "recruitment");
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Language is applied before LoadData so the grid column headers, which printing later
            // copies, are already set.
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            LoadData();
        }

        private void LoadData()
        {
            try
            {
                // Candidates with no source fall into one group shown as Other. The interviewed
                // count includes both Interview and ShortListed statuses. Missing ratings are
                // averaged in as 0, so they pull a source's average down rather than being
                // ignored.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT ISNULL(c.source,'Other') as src,
                           COUNT(*) as total,
                           SUM(CASE WHEN c.status='Hired' THEN 1 ELSE 0 END) as hired,
                           SUM(CASE WHEN c.status='Rejected' THEN 1 ELSE 0 END) as rejected,
                           SUM(CASE WHEN c.status='Offered' THEN 1 ELSE 0 END) as offered,
                           SUM(CASE WHEN c.status IN ('Interview','ShortListed') THEN 1 ELSE 0 END) as interviewed,
                           AVG(CAST(ISNULL(c.rating,0) as FLOAT)) as avg_rating
                    FROM candidates c  
                    GROUP BY c.source ORDER BY total DESC");

                _sourceData = new List<SourceRow>();
                // Colours are taken from the palette by row position. BuildDistribution walks the
                // same order, so its colours match the grid, but the other charts re-sort the
                // rows, so their colours follow the new order.
                int ci = 0;
                foreach (DataRow r in dt.Rows)
                {
                    var (fg, bg) = SrcColors[ci % SrcColors.Length]; ci++;
                    int total = Convert.ToInt32(r["total"]);
                    int hired = Convert.ToInt32(r["hired"]);
                    double avgR = r["avg_rating"] != DBNull.Value ? Convert.ToDouble(r["avg_rating"]) : 0;
                    // Conversion and rating are stored as formatted strings. For example, 3 hired
                    // out of 12 gives "25.0%", and an average of 0 shows "—". Later ranking code
                    // parses the rating back out of this text.
                    _sourceData.Add(new SourceRow
                    {
                        source = r["src"]?.ToString() ?? "Other",
                        src_bg = ToBrush(bg), src_fg = ToBrush(fg),
                        total = total, hired = hired,
                        conv_rate = total > 0 ? $"{(double)hired / total * 100:F1}%" : "0%",
                        avg_rating = avgR > 0 ? $"{avgR:F1} ★" : "—",
                        interviewed = Convert.ToInt32(r["interviewed"]),
                        offered = Convert.ToInt32(r["offered"]),
                        rejected = Convert.ToInt32(r["rejected"])
                    });
                }

                int totalSources = _sourceData.Count;
                int totalCands = _sourceData.Sum(s => s.total);
                // Sorting is stable, so when hire counts tie, the source with more candidates
                // (earlier in query order) wins.
                var best = _sourceData.OrderByDescending(s => s.hired).FirstOrDefault();
                // Only sources with at least 3 candidates qualify, so a 1-of-1 source cannot win.
                // If none qualify, the KPI shows "0%".
                var bestConv = _sourceData.Where(s => s.total >= 3).OrderByDescending(s => s.total > 0 ? (double)s.hired / s.total : 0).FirstOrDefault();
                // The rating is recovered by removing " ★" and parsing. The "—" placeholder fails
                // to parse and ranks as 0. An empty list yields null, which shows as "—".
                var bestRate = _sourceData.OrderByDescending(s =>
                    double.TryParse(s.avg_rating.Replace(" ★", ""), out double v) ? v : 0).FirstOrDefault();

                txtK1.Text = totalSources.ToString();
                txtK2.Text = best?.source ?? "—";
                txtK3.Text = bestConv?.conv_rate ?? "0%";
                txtK4.Text = bestRate == null ? "—" : bestRate.source ?? "";
                txtK5.Text = totalCands.ToString();

                BuildDistribution();
                BuildConversion();
                BuildQuality();
                BuildStageBreakdown();
                dgSources.ItemsSource = _sourceData;
            }
            catch { }
        }

        private void BuildDistribution()
        {
            spDistribution.Children.Clear();
            // Bars are scaled to the largest total, and a zero maximum is forced to 1 to avoid
            // dividing by zero. With totals of 40 and 10, the bars are 300 and 75 pixels wide.
            int max = _sourceData.Count > 0 ? _sourceData.Max(s => s.total) : 1;
            if (max == 0) max = 1;
            int ci = 0;
            foreach (var s in _sourceData)
            {
                var (fg, _) = SrcColors[ci % SrcColors.Length]; ci++;
                double barW = (double)s.total / max * 300;
                // The share is truncated by the int cast. With three sources of 10 each, every row
                // shows 33%, so the shares can add up to less than 100.
                int pct = _sourceData.Sum(x => x.total) > 0 ? (int)((double)s.total / _sourceData.Sum(x => x.total) * 100) : 0;
                AddBarRow(spDistribution, s.source, barW, s.total.ToString(), $"{pct}%", fg);
            }
        }

        private void BuildConversion()
        {
            spConversion.Children.Clear();
            int ci = 0;
            // Rows are ordered by hire ratio, highest first. Sources with no candidates rank as 0.
            foreach (var s in _sourceData.OrderByDescending(x => x.total > 0 ? (double)x.hired / x.total : 0))
            {
                var (fg, _) = SrcColors[ci % SrcColors.Length]; ci++;
                double rate = s.total > 0 ? (double)s.hired / s.total * 100 : 0;
                // The bar is proportional to the rate alone: 100% gives 300 pixels. A 0% source
                // gets 0 here, which AddBarRow raises to a 3-pixel sliver.
                double barW = rate / 100 * 300;
                AddBarRow(spConversion, s.source, barW, $"{rate:F1}%", $"{s.hired}/{s.total}", fg);
            }
        }

        private void BuildQuality()
        {
            spQuality.Children.Clear();
            int ci = 0;
            // Rows are ordered by the rating parsed from the display string, with unparseable "—"
            // entries last.
            foreach (var s in _sourceData.OrderByDescending(x => double.TryParse(x.avg_rating.Replace(" ★", ""), out double v) ? v : 0))
            {
                var (fg, _) = SrcColors[ci % SrcColors.Length]; ci++;
                // When parsing fails, avg is left at 0, so the bar is empty and the stars text
                // becomes "—".
                double.TryParse(s.avg_rating.Replace(" ★", ""), out double avg);
                double barW = avg / 5.0 * 300;
                // The rating is rounded to whole stars out of 5. For example, 3.6 rounds to 4 and
                // gives ★★★★☆. Math.Round uses banker's rounding by default, so 2.5 shows two
                // stars.
                string stars = avg > 0 ? new string('★', (int)Math.Round(avg)) + new string('☆', 5 - (int)Math.Round(avg)) : "—";
                AddBarRow(spQuality, s.source, barW, stars, $"{avg:F1}", fg);
            }
        }

        private void BuildStageBreakdown()
        {
            spStageBreakdown.Children.Clear();
            bool ar = _language == 0;
            // Only the first six sources are shown, which are those with the most candidates.
            foreach (var s in _sourceData.Take(6))
            {
                // These colours are fixed and are not changed by ApplyTheme.
                var row = new Border
                {
                    Background = ToBrush("#FAFAFA"), CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(8, 4, 8, 4), Margin = new Thickness(0, 2, 0, 2)
                };
                var g = new StackPanel();
                g.Children.Add(new TextBlock { Text = s.source, FontSize = 11, FontWeight = FontWeights.Bold, Foreground = ToBrush("#1E293B"), Margin = new Thickness(0, 0, 0, 3) });
                var badges = new StackPanel { Orientation = Orientation.Horizontal };
                AddMiniBadge(badges, ar ? "مقابلة" : "Int", s.interviewed.ToString(), "#D97706", "#FEF3C7");
                AddMiniBadge(badges, ar ? "عرض" : "Offer", s.offered.ToString(), "#059669", "#D1FAE5");
                AddMiniBadge(badges, ar ? "توظيف" : "Hired", s.hired.ToString(), "#22C55E", "#DCFCE7");
                AddMiniBadge(badges, ar ? "رفض" : "Rej", s.rejected.ToString(), "#EF4444", "#FEE2E2");
                g.Children.Add(badges);
                row.Child = g;
                spStageBreakdown.Children.Add(row);
            }
        }

        /// <summary>
        /// Adds a small pill to sp with the bold value first and the label after it, both drawn in
        /// fg on a bg background.
        /// </summary>
        private void AddMiniBadge(StackPanel sp, string label, string value, string fg, string bg)
        {
            var b = new Border
            {
                Background = ToBrush(bg), CornerRadius = new CornerRadius(4),
                Padding = new Thickness(5, 1, 5, 1), Margin = new Thickness(0, 0, 4, 0)
            };
            var inner = new StackPanel { Orientation = Orientation.Horizontal };
            inner.Children.Add(new TextBlock { Text = value, FontSize = 10, FontWeight = FontWeights.Bold, Foreground = ToBrush(fg), Margin = new Thickness(0, 0, 2, 0) });
            inner.Children.Add(new TextBlock { Text = label, FontSize = 8, Foreground = ToBrush(fg), VerticalAlignment = VerticalAlignment.Center });
            b.Child = inner;
            sp.Children.Add(b);
        }

        /// <summary>
        /// Adds one chart row: a 75-pixel label column (trimmed with an ellipsis), a star-sized bar
        /// column, and a 60-pixel column for the value and the extra text.
        /// </summary>
        private void AddBarRow(StackPanel parent, string label, double barW, string value, string extra, string color)
        {
            var g = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            g.Children.Add(new TextBlock { Text = label, FontSize = 10, Foreground = ToBrush("#475569"), VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis });
            // The minimum width of 3 keeps zero-value rows visible. Widths over 300 do not occur
            // because every caller scales to at most 300.
            var bar = new Border { Background = ToBrush(color), CornerRadius = new CornerRadius(3), Height = 16, Width = Math.Max(barW, 3), HorizontalAlignment = HorizontalAlignment.Left, Opacity = 0.8 };
            Grid.SetColumn(bar, 1); g.Children.Add(bar);
            var valPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            valPanel.Children.Add(new TextBlock { Text = value, FontSize = 10, FontWeight = FontWeights.Bold, Foreground = ToBrush(color), Margin = new Thickness(0, 0, 4, 0) });
            valPanel.Children.Add(new TextBlock { Text = extra, FontSize = 8, Foreground = ToBrush("#94A3B8") });
            Grid.SetColumn(valPanel, 2); g.Children.Add(valPanel);

            parent.Children.Add(g);
        }

        // ── Print ──
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_sourceData.Count == 0) return;
                // The preview reads its content from these App static fields, so every field must
                // be set before the window opens.
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Resets column widths, headers and layout slots left over from any earlier report
                // before the six columns of this one are filled in.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Headers are copied from the grid columns, so the printout uses whichever
                // language ApplyLanguage set.
                App.rep_cols[1] = colSource.Header?.ToString() ?? "";
                App.rep_cols[2] = colTotal.Header?.ToString() ?? "";
                App.rep_cols[3] = colHired.Header?.ToString() ?? "";
                App.rep_cols[4] = colConvRate.Header?.ToString() ?? "";
                App.rep_cols[5] = colAvgRating.Header?.ToString() ?? "";
                App.rep_cols[6] = colRejected.Header?.ToString() ?? "";

                App.rep_cols_w[1] = 4.0; App.rep_cols_w[2] = 3.5; App.rep_cols_w[3] = 3.5;
                App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 4.0; App.rep_cols_w[6] = 2.5;
                // Slots 7 to 26 get zero width so only the six filled columns take space.
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Arrays are sized one past the row count, which leaves the last slot null.
                int rc = _sourceData.Count + 1;
                // Every data, signature and last-row array is reallocated, so no values from a
                // previous report carry over even though only six are filled below.
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc];
                App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc];
                App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc];
                App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
                App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc];
                App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc];
                App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc];
                App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
                App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc];
                App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];

                // Rows are printed in _sourceData order, so they match the grid rather than any
                // re-sorted chart.
                for (int i = 0; i < _sourceData.Count; i++)
                {
                    var s = _sourceData[i];
                    App.data1[i] = s.source; App.data2[i] = s.total.ToString(); App.data3[i] = s.hired.ToString();
                    App.data4[i] = s.conv_rate; App.data5[i] = s.avg_rating; App.data6[i] = s.rejected.ToString();
                }

                App.ReportName = txtPageTitle.Text;
                var pw = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pw.ApplyTheme(_isDarkMode);
                // The dialog is modal, so the App fields stay as set here until it closes.
                pw.ShowDialog();
            }
            catch { }
        }

        /// <summary>
        /// Tries to give the help window this page's window as its owner. If that fails, the window
        /// is still shown modally without an owner.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e) { var w = new Windows.SourceAnalysisHelpWindow(_language); try { w.Owner = Window.GetWindow(this); } catch { } w.ShowDialog(); }
        /// <summary>
        /// Only collapses the control; it stays in its parent and keeps its data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Closing depends on the host. Inside the desktop window, only the current page is closed.
        /// In any other window, the whole window closes. With no window, the page removes itself
        /// from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this);
            if (w is desktop dt) dt.CloseCurrentPage();
            else if (w != null) w.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Replaces the shared brush resources by key. Only elements that look up these keys
        /// dynamically will update, while the charts built in code keep their fixed colours.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Eight foreground and background pairs. A ninth source wraps around to the first pair.
        /// </summary>
        private static readonly (string fg, string bg)[] SrcColors = {
            ("#1E40AF","#DBEAFE"),("#059669","#D1FAE5"),("#D97706","#FEF3C7"),("#7C3AED","#F3E8FF"),
            ("#DC2626","#FEE2E2"),("#0EA5E9","#E0F2FE"),("#EC4899","#FCE7F3"),("#475569","#F1F5F9")
        };
        /// <summary>
        /// A new brush is created on each call. A malformed hex string makes ConvertFromString
        /// throw.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every visible label and grid header for Arabic (right-to-left) or English.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "تحليل المصادر" : "Source Analysis";
            txtPageSubtitle.Text = ar ? "تحليل أداء مصادر التوظيف" : "Recruitment source performance analysis";
            lblK1.Text = ar ? "إجمالي المصادر" : "Total Sources";
            lblK2.Text = ar ? "الأعلى أداءً" : "Top Source";
            lblK3.Text = ar ? "أعلى تحويل" : "Best Conv.";
            lblK4.Text = ar ? "أعلى تقييم" : "Best Quality";
            lblK5.Text = ar ? "إجمالي المرشحين" : "Total Candidates";
            lblChart1.Text = ar ? "توزيع المصادر" : "Source Distribution";
            lblChart2.Text = ar ? "معدل التحويل بالمصدر" : "Conversion by Source";
            lblChart3.Text = ar ? "جودة المصادر" : "Source Quality";
            lblChart4.Text = ar ? "تفصيل المراحل بالمصدر" : "Stage Breakdown";
            lblTable.Text = ar ? "جدول تفصيلي للمصادر" : "Source Detail Table";
            colSource.Header = ar ? "المصدر" : "Source"; colTotal.Header = ar ? "المرشحين" : "Candidates";
            colHired.Header = ar ? "تم التوظيف" : "Hired"; colConvRate.Header = ar ? "التحويل" : "Conv.";
            colAvgRating.Header = ar ? "متوسط التقييم" : "Avg Rating"; colInterviewed.Header = ar ? "مقابلات" : "Interviews";
            colOffered.Header = ar ? "عروض" : "Offers"; colRejected.Header = ar ? "مرفوض" : "Rejected";
        }
    }
}
