/*
 * Renders a read-only Gantt chart of schedule activities into a WPF grid that is built in code.
 * The constructor checks access, fills the project filter, applies language and theme, seeds a
 * date window from six months before today to six months after, and calls BuildGantt; the Load
 * button calls it again. BuildGantt queries activities into the shared _rows list, refreshes the
 * dashboard totals, then sizes time-bucket columns (never more than MAX_BUCKETS) and draws
 * status-colored bars with progress strips. Printing copies _rows and the header captions set by
 * ApplyLanguage into App's static report fields before opening a preview, so it depends on a prior
 * successful build.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects7
{
    public partial class ScheduleGanttPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// TABLE_NAME is interpolated into the FROM clause of BuildGantt's query; FEATURE is the
        /// feature key passed to the permission gate.
        /// </summary>
        private const string TABLE_NAME = "schedule_activities";
        private const string FEATURE = "planning";
        /// <summary>
        /// Filled by BuildGantt and read by UpdateDashboard and BtnPrint_Click. It is cleared at
        /// the start of every build, so it holds only rows from the latest query, or the rows read
        /// before an exception stopped it.
        /// </summary>
        private readonly List<GanttRowItem> _rows = new List<GanttRowItem>();
        /// <summary>
        /// 0 selects the Arabic name columns, Arabic texts and right-to-left layout; any other
        /// value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Upper bound on the number of timeline columns; BuildGantt widens each bucket beyond a
        /// week to stay within it.
        /// </summary>
        private const int MAX_BUCKETS = 60;

        /// <summary>
        /// Column captions set by ApplyLanguage and shared by the grid header row and the printed
        /// report columns; they stay empty until ApplyLanguage runs, which the constructor does
        /// before the first build.
        /// </summary>
        private string _hCode = "", _hName = "", _hResp = "", _hStart = "", _hFinish = "",
            _hDur = "", _hPlanned = "", _hActual = "", _hStatus = "";

        public ScheduleGanttPage()
        {
            InitializeComponent();
            // When access is refused the rest of setup is skipped, so the combo, texts, theme and
            // chart are never filled.
            if (!Services.PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Runs before any GanttRowItem is created by BuildGantt.
            GanttRowItem.SetLanguage(_language);

            // Order matters: BuildGantt reads cmbFilterProject.SelectedValue, which LoadCombos
            // sets, and the header captions, which ApplyLanguage sets.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // The window is written as yyyy-MM-dd text; BuildGantt re-parses it with
            // DateTime.TryParse, and a bound that fails to parse is simply left out of the filter.
            dpFrom.Text = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.AddMonths(6).ToString("yyyy-MM-dd");
            BuildGantt();
        }

        /// <summary>
        /// Fills the project filter with key/value pairs of code and "code - name", preceded by an
        /// entry with an empty key that means all projects. Any exception is swallowed, leaving the
        /// combo unfilled; SelectedValue is then null, which BuildGantt treats as no project
        /// filter.
        /// </summary>
        private void LoadCombos()
        {
            // ISNULL falls back to the English name when the language-specific name column is
            // null.
            string nameCol = _language == 0 ? "aname" : "ename";
            try
            {
                var list = new List<KeyValuePair<string, string>>();
                // Non-deleted projects are listed by code in descending order.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects
                       WHERE is_deleted = 0 ORDER BY code DESC").Rows)
                    list.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "",
                        r["code"]?.ToString()?.Trim() + " - " + (r["pname"]?.ToString()?.Trim() ?? "")));
                // The "All" entry has an empty key, so selecting index 0 gives BuildGantt an empty
                // projCode and no project condition.
                var pkv = new List<KeyValuePair<string, string>>
                    { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                pkv.AddRange(list);
                cmbFilterProject.ItemsSource = pkv;
                cmbFilterProject.DisplayMemberPath = "Value";
                cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => BuildGantt();

        private static decimal Num(string t)
        {
            if (decimal.TryParse((t ?? "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal v)) return v;
            if (decimal.TryParse((t ?? "").Trim(), out v)) return v;
            return 0;
        }
        private static string Inv(decimal v) => v.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Parses a hex color string into a new SolidColorBrush on every call; a string
        /// ColorConverter cannot parse throws, which BuildGantt's catch reports in the status bar.
        /// </summary>
        private Brush TB(string hex) => new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString(hex)!);

        /// <summary>
        /// Rebuilds the whole chart: query, dashboard, column sizing, header row, then one grid row
        /// per activity with text cells and bar cells. Any exception is shown as the status message
        /// and leaves the grid partly drawn.
        /// </summary>
        private void BuildGantt()
        {
            try
            {
                // Everything is cleared first so repeated loads do not stack columns, rows or
                // child elements.
                gridGantt.Children.Clear();
                gridGantt.ColumnDefinitions.Clear();
                gridGantt.RowDefinitions.Clear();
                _rows.Clear();

                string nameCol = _language == 0 ? "aname" : "ename";
                string respCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // An empty or null selection means every project is included.
                string projCode = (cmbFilterProject.SelectedValue)?.ToString()?.Trim() ?? "";
                string where = "WHERE a.is_deleted = 0";
                // Both sides are trimmed so project codes stored with padding still match.
                if (!string.IsNullOrEmpty(projCode))
                    where += " AND LTRIM(RTRIM(a.project_code)) = LTRIM(RTRIM(N'" + DatabaseHelper.SafeString(projCode) + "'))";
                // The two date conditions keep activities that overlap the window: finish on or
                // after From and start on or before To. An activity with a null date passes the
                // matching check.
                if (DateTime.TryParse(dpFrom.Text, out var fDate))
                    where += $" AND (a.planned_finish IS NULL OR a.planned_finish >= '{fDate:yyyy-MM-dd}')";
                if (DateTime.TryParse(dpTo.Text, out var tDate))
                    where += $" AND (a.planned_start IS NULL OR a.planned_start <= '{tDate:yyyy-MM-dd}')";

                // LEFT JOINs keep activities that have no matching project or employee. The
                // responsible name falls back to the English full name. Sorting by wbs and then
                // activity_code fixes the row order used by both the chart and the printout.
                string sql = $@"
SELECT a.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(e.{respCol}, e.full_name_en) AS resp_name
FROM {TABLE_NAME} a
LEFT JOIN projects p ON LTRIM(RTRIM(a.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(a.responsible)) = LTRIM(RTRIM(e.emp_code))
{where} ORDER BY a.wbs, a.activity_code";

                foreach (DataRow r in DatabaseHelper.ExecuteQuery(sql).Rows)
                {
                    // Null numeric columns become 0 and null dates stay null, so undated
                    // activities are listed but get no bar. A null Id makes Convert.ToInt32 throw,
                    // which aborts the build through the outer catch.
                    _rows.Add(new GanttRowItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        Wbs = r["wbs"]?.ToString()?.Trim() ?? "",
                        ActivityCode = r["activity_code"]?.ToString()?.Trim() ?? "",
                        ActivityName = r["activity_name"]?.ToString()?.Trim() ?? "",
                        ResponsibleCode = r["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = r["resp_name"]?.ToString()?.Trim() ?? "",
                        PlannedStart = r["planned_start"] != DBNull.Value ? Convert.ToDateTime(r["planned_start"]) : (DateTime?)null,
                        PlannedFinish = r["planned_finish"] != DBNull.Value ? Convert.ToDateTime(r["planned_finish"]) : (DateTime?)null,
                        PlannedDuration = r["planned_duration"] != DBNull.Value ? Convert.ToInt32(r["planned_duration"]) : 0,
                        ActivityWeight = r["activity_weight"] != DBNull.Value ? Convert.ToDecimal(r["activity_weight"]) : 0,
                        PlannedPct = r["planned_pct"] != DBNull.Value ? Convert.ToDecimal(r["planned_pct"]) : 0,
                        ActualPct = r["actual_pct"] != DBNull.Value ? Convert.ToDecimal(r["actual_pct"]) : 0,
                        Status = r["activity_status"]?.ToString()?.Trim() ?? "NotStarted",
                        IsDeleted = DatabaseHelper.ToBool(r["is_deleted"], false)
                    });
                }

                txtRecordsCount.Text = _language == 0 ? $"{_rows.Count} نشاط" : $"{_rows.Count} activities";

                // Chart bounds use only date parts, so times of day never shift bucket edges;
                // minStart and maxFinish may come from different activities.
                var pStarts = _rows.Where(x => x.PlannedStart.HasValue).Select(x => x.PlannedStart!.Value.Date).ToList();
                var pFinishes = _rows.Where(x => x.PlannedFinish.HasValue).Select(x => x.PlannedFinish!.Value.Date).ToList();
                DateTime? minStart = pStarts.Count > 0 ? pStarts.Min() : (DateTime?)null;
                DateTime? maxFinish = pFinishes.Count > 0 ? pFinishes.Max() : (DateTime?)null;

                // The dashboard is refreshed before the no-data check, so counts and dates reflect
                // even an empty or undated result.
                UpdateDashboard(minStart, maxFinish);

                // Drawing needs at least one start, one finish, and a latest finish that is not
                // before the earliest start; otherwise only the header-less empty grid and a "No
                // data" status remain.
                if (_rows.Count == 0 || !minStart.HasValue || !maxFinish.HasValue || maxFinish.Value < minStart.Value)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // Inclusive day span with weekly buckets by default. Example: a 300-day span needs
                // ceil(300/7)=43 columns, which is within 60, so days stays 7. A 700-day span
                // would need 100, so days becomes ceil(700/60)=12 and colCount becomes
                // ceil(700/12)=59.
                int totalDays = (maxFinish.Value - minStart.Value).Days + 1;
                int days = 7;
                if ((int)Math.Ceiling(totalDays / (double)days) > MAX_BUCKETS)
                    days = (int)Math.Ceiling(totalDays / (double)MAX_BUCKETS);
                // totalDays is at least 1 here, so these floors and the cap only guard the column
                // count against rounding.
                if (days < 1) days = 1;
                int colCount = (int)Math.Ceiling(totalDays / (double)days);
                if (colCount < 1) colCount = 1;
                if (colCount > MAX_BUCKETS) colCount = MAX_BUCKETS;

                // Three fixed text columns (code, name, responsible) come first, so bucket c is
                // always grid column 3 + c.
                gridGantt.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
                gridGantt.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
                gridGantt.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
                for (int c = 0; c < colCount; c++)
                    gridGantt.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });

                // Row 0 is the header; activity i lives in grid row i + 1.
                gridGantt.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) });
                for (int i = 0; i < _rows.Count; i++)
                    gridGantt.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });

                // The bucket size is shown next to the responsible header only when buckets are
                // not weekly.
                string daysHint = days == 7 ? "" : (_language == 0 ? $" (كل {days} يوم)" : $" ({days} d/col)");
                AddHeaderCell(_hCode, 0);
                AddHeaderCell(_hName, 1);
                AddHeaderCell(_hResp + daysHint, 2);
                for (int c = 0; c < colCount; c++)
                {
                    // Each bucket header shows its first day as MM-dd, without the year.
                    DateTime bStart = minStart.Value.AddDays(c * days);
                    AddHeaderCell(bStart.ToString("MM-dd"), 3 + c);
                }

                for (int i = 0; i < _rows.Count; i++)
                {
                    var row = _rows[i];
                    int gridRow = i + 1;

                    // Odd rows get a band behind the three text columns only; its opacity is
                    // chosen from the theme at build time, so a later theme switch shows only
                    // after the next build.
                    if (i % 2 == 1)
                    {
                        var bg = new Border
                        {
                            Background = TB("#F8FAFC"),
                            Opacity = _isDarkMode ? 0.06 : 1.0
                        };
                        Grid.SetRow(bg, gridRow); Grid.SetColumn(bg, 0); Grid.SetColumnSpan(bg, 3);
                        gridGantt.Children.Add(bg);
                    }

                    AddTextCell(row.ActivityCode, gridRow, 0);
                    AddTextCell(row.ActivityName, gridRow, 1);
                    AddTextCell(row.ResponsibleName, gridRow, 2);
                    if (row.PlannedStart.HasValue && row.PlannedFinish.HasValue)
                    {
                        var pStart = row.PlannedStart.Value.Date;
                        var pFinish = row.PlannedFinish.Value.Date;
                        // Activities whose finish is before their start get text cells only.
                        if (pFinish >= pStart)
                        {
                            var coveredCols = new List<int>();
                            for (int c = 0; c < colCount; c++)
                            {
                                // Bucket c covers minStart + c*days through days-1 days later,
                                // inclusive, and the activity is drawn in every bucket it
                                // overlaps. Example with weekly buckets: an activity on days 10 to
                                // 15 after minStart overlaps bucket 1 (days 7 to 13) and bucket 2
                                // (days 14 to 20).
                                DateTime bStart = minStart.Value.AddDays(c * days);
                                DateTime bEnd = bStart.AddDays(days - 1);
                                if (pStart <= bEnd && pFinish >= bStart) coveredCols.Add(c);
                            }
                            if (coveredCols.Count > 0)
                            {
                                // One brush is built from the row's StatusColor string and shared
                                // by all of its bar cells.
                                var bar = TB(row.StatusColor);
                                foreach (int c in coveredCols)
                                {
                                    var cell = new Border
                                    {
                                        Background = bar,
                                        CornerRadius = new CornerRadius(3),
                                        Height = 16,
                                        Margin = new Thickness(1),
                                        VerticalAlignment = VerticalAlignment.Center
                                    };
                                    Grid.SetRow(cell, gridRow); Grid.SetColumn(cell, 3 + c);
                                    gridGantt.Children.Add(cell);
                                }

                                // Actual progress is clamped to 0..100 so the strip count stays
                                // within the bar.
                                decimal act = row.ActualPct;
                                if (act < 0) act = 0;
                                if (act > 100) act = 100;
                                // Progress strips fill the first covered buckets in proportion to
                                // the actual percentage, rounded up. Example: 5 covered buckets at
                                // 30% gives ceil(1.5) = 2 strips, so any positive percentage
                                // lights at least one bucket.
                                int litCols = (int)Math.Ceiling(coveredCols.Count * (double)act / 100.0);
                                if (litCols > coveredCols.Count) litCols = coveredCols.Count;
                                for (int k = 0; k < litCols; k++)
                                {
                                    var inner = new Border
                                    {
                                        Background = TB("#1E293B"),
                                        Opacity = 0.4,
                                        CornerRadius = new CornerRadius(3),
                                        Height = 5,
                                        Margin = new Thickness(1, 0, 1, 5),
                                        VerticalAlignment = VerticalAlignment.Bottom
                                    };
                                    // Each strip sits at the bottom of the same cell as its bar,
                                    // layered on top because it is added later.
                                    Grid.SetRow(inner, gridRow); Grid.SetColumn(inner, 3 + coveredCols[k]);
                                    gridGantt.Children.Add(inner);
                                }
                            }
                        }
                    }
                }

                // A successful build reports the bucket count in the status bar.
                UpdateStatus(_language == 0
                    ? $"✅ تم بناء المخطط ({colCount} فترة)"
                    : $"✅ Chart built ({colCount} periods)", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Header cells go in row 0 with fixed teal colors that ApplyTheme does not change; long
        /// captions are cut with an ellipsis.
        /// </summary>
        private void AddHeaderCell(string text, int col)
        {
            var bd = new Border
            {
                Background = TB("#14B8A6"),
                BorderBrush = TB("#0D9488"),
                BorderThickness = new Thickness(0, 0, 1, 1)
            };
            var tb = new TextBlock
            {
                Text = text, FontSize = 10, FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(3, 0, 3, 0)
            };
            bd.Child = tb;
            Grid.SetRow(bd, 0); Grid.SetColumn(bd, col);
            gridGantt.Children.Add(bd);
        }

        /// <summary>
        /// The foreground is bound by resource reference, so when ApplyTheme replaces
        /// GridTextBrush, existing cells repaint without a rebuild.
        /// </summary>
        private void AddTextCell(string text, int row, int col)
        {
            var tb = new TextBlock
            {
                Text = text, FontSize = 12,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 4, 0)
            };
            tb.SetResourceReference(TextBlock.ForegroundProperty, "GridTextBrush");
            Grid.SetRow(tb, row); Grid.SetColumn(tb, col);
            gridGantt.Children.Add(tb);
        }

        /// <summary>
        /// Fills the summary cards from _rows and the chart bounds. The week count is the inclusive
        /// day span divided by 7 and rounded up; for example, 10 days gives 2 weeks.
        /// </summary>
        private void UpdateDashboard(DateTime? minStart, DateTime? maxFinish)
        {
            txtTotalActivities.Text = _rows.Count.ToString();
            txtStartDate.Text = minStart.HasValue ? minStart.Value.ToString("yyyy-MM-dd") : "—";
            txtFinishDate.Text = maxFinish.HasValue ? maxFinish.Value.ToString("yyyy-MM-dd") : "—";

            int weeks = 0;
            if (minStart.HasValue && maxFinish.HasValue && maxFinish.Value >= minStart.Value)
                weeks = (int)Math.Ceiling(((maxFinish.Value - minStart.Value).Days + 1) / 7.0);
            txtWeeksSpan.Text = weeks.ToString();

            // Overall progress is the weight-averaged actual percentage. Example: weights 2 and 1
            // with actual 50 and 80 give (100 + 80) / 3 = 60.
            decimal sumW = 0m;
            decimal weightedSum = 0m;
            foreach (var it in _rows)
            {
                sumW += it.ActivityWeight;
                weightedSum += it.ActivityWeight * it.ActualPct;
            }
            decimal pct = 0m;
            // When the weights sum to zero or less, a plain average of actual percentages is used
            // instead; with no rows the result stays 0.
            if (sumW > 0) pct = weightedSum / sumW;
            else if (_rows.Count > 0) pct = _rows.Sum(x => x.ActualPct) / _rows.Count;
            txtOverallPct.Text = pct.ToString("N1");
        }

        /// <summary>
        /// Loads the report header, column layout and row data into App's static report fields,
        /// then opens PrintPreviewWindow modally with the page title and theme.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing needs rows from a prior BuildGantt; with none it only reports "No
                // data".
                if (_rows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle reuses the dashboard labels and values currently on screen, so it
                // matches the last build.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblStartDate.Text}: {txtStartDate.Text} | {lblFinishDate.Text}: {txtFinishDate.Text} | {lblOverallPct.Text}: {txtOverallPct.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Width, height and caption slots are reset before the nine report columns are
                // set, so values left by other reports do not carry over.
                for (int z = 1; z <= 9; z++) App.rep_cols_w[z] = 0;
                for (int z = 0; z <= 20; z++) { App.ssrep_cols_w[z] = 0; App.ssrep_cols_h[z] = -30; App.srep_cols[z] = ""; }
                for (int z = 0; z <= 2; z++) { App.rep_cols_l[z] = 0; App.rep_cols_wl[z] = 0; App.rep_cols_l2[z] = 0; App.rep_cols_wl2[z] = 0; }
                for (int z = 1; z <= 9; z++) App.rep_cols_h[z] = 0;
                for (int z = 10; z <= 26; z++) { App.rep_cols_h[z] = -10; App.rep_cols_w[z] = 0; }

                App.doc_orin = "2";
                // Nine column widths, in the same order as the captions in rep_cols below.
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 4;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;
                App.rep_cols[1] = _hCode; App.rep_cols[2] = _hName; App.rep_cols[3] = _hResp;
                App.rep_cols[4] = _hStart; App.rep_cols[5] = _hFinish; App.rep_cols[6] = _hDur;
                App.rep_cols[7] = _hPlanned; App.rep_cols[8] = _hActual; App.rep_cols[9] = _hStatus;

                // Every report array is reallocated with one slot more than the row count; only
                // data1 through data9 receive values, so the spare slot and all other arrays keep
                // null or default entries.
                int total = _rows.Count + 1;
                App.data1 = new string[total]; App.data2 = new string[total]; App.data3 = new string[total];
                App.data4 = new string[total]; App.data5 = new string[total]; App.data6 = new string[total];
                App.data7 = new string[total]; App.data8 = new string[total]; App.data9 = new string[total];
                App.data10 = new string[total]; App.data11 = new string[total]; App.data12 = new string[total];
                App.data13 = new string[total]; App.data14 = new string[total]; App.data15 = new string[total];
                App.data16 = new string[total]; App.data17 = new string[total]; App.data18 = new string[total];
                App.data19 = new string[total]; App.data20 = new string[total]; App.data21 = new string[total];
                App.data22 = new string[total]; App.data23 = new string[total]; App.data24 = new string[total];
                App.data25 = new string[total]; App.data26 = new string[total];
                App.datasignature1 = new string[total]; App.datasignature2 = new string[total];
                App.datasignature3 = new string[total]; App.datasignature4 = new string[total];
                App.datasignature5 = new string[total]; App.datasignature6 = new string[total];
                App.datasignature7 = new string[total]; App.datasignature8 = new string[total];
                App.datasignature9 = new string[total]; App.datasignature10 = new string[total];
                App.datasignature11 = new string[total]; App.datasignature12 = new string[total];
                App.datasignature13 = new string[total]; App.datasignature14 = new string[total];
                App.datalast1 = new string[total]; App.datalast2 = new string[total]; App.datalast3 = new string[total];
                App.datalast4 = new string[total]; App.datalast5 = new string[total]; App.datalast6 = new string[total];
                App.datalast7 = new string[total]; App.datalast8 = new string[total]; App.datalast9 = new string[total];
                App.datalast10 = new string[total]; App.datalast11 = new string[total]; App.datalast12 = new string[total];
                App.datalast13 = new string[total]; App.datalast14 = new string[total];
                App.data_back_color = new System.Drawing.Color[total];
                App.data_Fore_color = new System.Drawing.Color[total];

                // Rows are copied in grid order, using GanttRowItem's display strings for dates,
                // percentages and status.
                for (int i = 0; i < _rows.Count; i++)
                {
                    App.data1[i] = _rows[i].ActivityCode;
                    App.data2[i] = _rows[i].ActivityName;
                    App.data3[i] = _rows[i].ResponsibleName;
                    App.data4[i] = _rows[i].StartDisplay;
                    App.data5[i] = _rows[i].FinishDisplay;
                    App.data6[i] = _rows[i].PlannedDuration.ToString();
                    App.data7[i] = _rows[i].PlannedDisplay;
                    App.data8[i] = _rows[i].ActualDisplay;
                    App.data9[i] = _rows[i].StatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                var previewWindow = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                previewWindow.ApplyTheme(_isDarkMode);
                previewWindow.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Hiding keeps the page and its loaded state, unlike BtnClose_Click, which removes it.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) =>
            this.Visibility = Visibility.Hidden;

        private void BtnHelp_Click(object sender, RoutedEventArgs e) =>
            Windows.ProjectsHelp.Show(this, "ScheduleGanttPage", _language);

        /// <summary>
        /// When hosted in a desktop window the close is delegated to it; otherwise the page
        /// detaches itself from a ContentControl parent, and with any other parent nothing happens.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop dt) dt.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Toast failures are swallowed so the status text and the green or red indicator are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")!);
        }

        /// <summary>
        /// Swaps the brushes in this control's resource dictionary, so elements bound to these keys
        /// by resource reference update in place. Header cells and the row bands drawn by
        /// BuildGantt use fixed colors and are not affected.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
        }

        /// <summary>
        /// Sets the flow direction, all visible texts and the header caption fields from _language.
        /// Captions already drawn in the grid keep their text until the next BuildGantt.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "مخطط جانت الزمني";
                txtPageSubtitle.Text = "عرض بصري أسبوعي لأنشطة البرنامج الزمني ونسب الإنجاز";
                lblGridTitle.Text = "مخطط جانت الأسبوعي";
                txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:";
                txtGenerateBtn.Text = "تحميل";
                lblTotalActivities.Text = "عدد الأنشطة"; lblStartDate.Text = "بداية المشروع"; lblFinishDate.Text = "نهاية المشروع";
                lblWeeksSpan.Text = "عدد الأسابيع"; lblOverallPct.Text = "الإنجاز الكلي %";
                lblLegendDone.Text = "منجز"; lblLegendInProgress.Text = "قيد التنفيذ"; lblLegendDelayed.Text = "متأخر";
                lblLegendOnHold.Text = "متوقف"; lblLegendNotStarted.Text = "لم يبدأ";
                _hCode = "كود النشاط"; _hName = "اسم النشاط"; _hResp = "المسؤول";
                _hStart = "البداية المخططة"; _hFinish = "النهاية المخططة"; _hDur = "المدة";
                _hPlanned = "المخطط %"; _hActual = "الفعلي %"; _hStatus = "الحالة";
                // The hint states that the screen is view-only and explains the inner progress
                // bar; the English version appears below.
                txtHint.Text = "💡 شاشة عرض فقط — كل عمود يمثل فترة زمنية، والشريط الداخلي يمثل نسبة الإنجاز الفعلية";
            }
            else
            {
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Schedule Gantt Chart";
                txtPageSubtitle.Text = "Weekly visual view of schedule activities and progress";
                lblGridTitle.Text = "Weekly Gantt Chart";
                txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:";
                txtGenerateBtn.Text = "Load";
                lblTotalActivities.Text = "Activities"; lblStartDate.Text = "Project Start"; lblFinishDate.Text = "Project Finish";
                lblWeeksSpan.Text = "Weeks Span"; lblOverallPct.Text = "Overall Progress %";
                lblLegendDone.Text = "Done"; lblLegendInProgress.Text = "In Progress"; lblLegendDelayed.Text = "Delayed";
                lblLegendOnHold.Text = "On Hold"; lblLegendNotStarted.Text = "Not Started";
                _hCode = "Activity Code"; _hName = "Activity Name"; _hResp = "Responsible";
                _hStart = "Planned Start"; _hFinish = "Planned Finish"; _hDur = "Duration";
                _hPlanned = "Planned %"; _hActual = "Actual %"; _hStatus = "Status";
                txtHint.Text = "💡 View-only screen — each column is a time bucket; the inner bar shows actual progress";
            }
        }
    }
}
