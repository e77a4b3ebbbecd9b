/*
 * Builds an employee turnover report for a chosen year and, optionally, one month. LoadData
 * queries employees and termination records into two DataTables, attaches a project name to each
 * row, and then calls BuildReport. BuildReport works only from those in-memory tables to fill the
 * KPI figures and five sections: monthly trend, termination type, department or project, tenure
 * and recent terminations. Filter changes update _selectedYear, _selectedMonth or _byProject and
 * redraw without querying again. Printing copies the month-by-month figures into static App fields
 * and opens a preview window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Employee.Employee4
{
    public partial class TurnoverReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value gives English. It is
        /// copied from App once, at construction.
        /// </summary>
        private int  _language;
        private bool _isDarkMode;
        /// <summary>
        /// Together with _selectedMonth this defines the period that InPeriod tests. Month 0 means
        /// the whole year.
        /// </summary>
        private int  _selectedYear;
        private int  _selectedMonth; // 0 = All months

        /// <summary>
        /// _empData has one row per employee and _termData one row per termination, whether
        /// recorded or inferred. Both start as empty tables, so the builders can run before any
        /// load and draw empty sections.
        /// </summary>
        private DataTable _empData  = new DataTable();
        private DataTable _termData = new DataTable();

        /// <summary>
        /// BuildSimpleBars cycles through this palette with a modulo index, so any number of
        /// departments gets a colour.
        /// </summary>
        private readonly string[] _barColors = ["#7E22CE","#3B82F6","#F59E0B","#EC4899","#0891B2","#EF4444","#22C55E","#6366F1","#F97316","#14B8A6"];

        public TurnoverReportPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _selectedYear = DateTime.Today.Year;

            // If report access is refused, the constructor stops here and leaves labels, filters
            // and data unset.
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "employees", true))
                return;

            // The language is applied before the filters are filled because the month and
            // breakdown item texts read _language.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            LoadYearFilter();
            LoadMonthFilter();
            LoadBreakdownFilter();
            // LoadData calls LoadYearFilter again once _termData is loaded, so this first call
            // only offers the default six-year range.
            LoadData();

            txtReportDate.Text = (_language == 0 ? "تاريخ التقرير: " : "Report: ") + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        }

        // ════ DATA ════════════════════════════════════════════════════════════
        private void LoadYearFilter()
        {
            // Example in 2025: the range gives 2020..2025, the selected year is added, and then
            // every termination year from 1990 to 2026 is added. The SortedSet removes duplicates,
            // and Reverse lists the newest year first.
            var years = new SortedSet<int>(Enumerable.Range(DateTime.Today.Year - 5, 6)) { _selectedYear };
            foreach (DataRow r in _termData.Rows)
                if (r["termination_date"] != DBNull.Value) { var y = Convert.ToDateTime(r["termination_date"]).Year; if (y >= 1990 && y <= DateTime.Today.Year + 1) years.Add(y); }
            // The flag makes YearFilter_Changed ignore the selection events raised while
            // ItemsSource and SelectedItem are replaced. Without it, the refill would trigger a
            // report rebuild partway through.
            _fillingYears = true;
            cmbYear.ItemsSource = years.Reverse().ToList();
            cmbYear.SelectedItem = _selectedYear;
            _fillingYears = false;
        }

        private void LoadMonthFilter()
        {
            // "All months" sits at index 0, so SelectedIndex equals the month number (1..12) and 0
            // means every month. MonthFilter_Changed relies on this.
            var months = new List<string> { _language == 0 ? "كل الأشهر" : "All Months" };
            months.AddRange(Enumerable.Range(1, 12).Select(m => MonthName(m, false)));
            cmbMonth.ItemsSource = months;
            cmbMonth.SelectedIndex = 0;
        }

        private const string BreakdownLayoutKey = "turnover_report_breakdown";
        private bool _byProject;

        private void LoadBreakdownFilter()
        {
            // The breakdown choice is stored per user under BreakdownLayoutKey. Only the stored
            // value "project" selects project mode; anything else, including null, falls back to
            // departments.
            _byProject = Work_Hub.Services.GridColumnLayout.GetUser(BreakdownLayoutKey) == "project";
            cmbBreakdown.ItemsSource = new List<string>
            {
                _language == 0 ? "حسب القسم" : "By Department",
                _language == 0 ? "حسب المشروع" : "By Project"
            };
            cmbBreakdown.SelectedIndex = _byProject ? 1 : 0;
            UpdateBreakdownTitle();
        }

        private void UpdateBreakdownTitle()
        {
            lblSecDept.Text = _byProject
                ? (_language == 0 ? "دوران حسب المشروع" : "Turnover by Project")
                : (_language == 0 ? "دوران حسب القسم" : "Turnover by Department");
        }

        private static readonly string[] MonthsAr = ["يناير","فبراير","مارس","أبريل","مايو","يونيو","يوليو","أغسطس","سبتمبر","أكتوبر","نوفمبر","ديسمبر"];
        /// <summary>
        /// m must be 1..12. Arabic uses the fixed array, and English uses invariant-culture names
        /// so the text does not depend on the machine locale. The abbreviated form labels the chart
        /// axis.
        /// </summary>
        private string MonthName(int m, bool abbreviated) => _language == 0
            ? MonthsAr[m - 1]
            : (abbreviated ? CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(m)
                           : CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(m));

        /// <summary>
        /// A null date never counts. With year 2024 and month 3, a date of 2024-03-15 is in the
        /// period and 2024-04-01 is not; with month 0, any 2024 date counts.
        /// </summary>
        private bool InPeriod(DataRow r, string col)
        {
            if (r[col] == DBNull.Value) return false;
            var d = Convert.ToDateTime(r[col]);
            return d.Year == _selectedYear && (_selectedMonth == 0 || d.Month == _selectedMonth);
        }

        private void LoadData()
        {
            try
            {
                // Both column names are fixed literals picked by language, and they are the only
                // values interpolated into the SQL text.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string deptCol = _language == 0 ? "aname" : "ename";
                // The LEFT JOIN keeps employees with no matching department, and ISNULL turns
                // their name into an empty string. The department breakdown later shows that as
                // the "no department" label.
                _empData = DatabaseHelper.ExecuteQuery($@"SELECT e.Id, e.emp_code, e.hire_date, e.is_active, e.dept_id, ISNULL(d.{deptCol},'') as dept_name
                    FROM employees e LEFT JOIN departments d ON e.dept_id=d.code");
                // The column is added empty here and filled by FillProjects. Only the project
                // breakdown reads it.
                _empData.Columns.Add("project_name", typeof(string));
                // Terminations are taken from BOTH `terminations` and inactive employees that have no terminations row.
                string termQ = $@"SELECT t.Id, t.emp_id, t.termination_date, t.termination_type, e.hire_date, e.{nameCol} as emp_name, e.dept_id, ISNULL(d.{deptCol},'') as dept_name
                    FROM (SELECT Id, emp_id, termination_date, termination_type FROM terminations
                          UNION ALL
                          SELECT 0, e0.emp_code, e0.termination_date, ISNULL(NULLIF(LTRIM(RTRIM(e0.emp_status)), N''), N'Terminated')
                            FROM employees e0
                           WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), e0.is_active)), '1') IN ('0','false')
                             AND LOWER(LTRIM(RTRIM(ISNULL(e0.emp_status, N'')))) NOT IN (N'onleave', N'on leave', N'suspended')
                             AND ISNULL(LTRIM(RTRIM(e0.emp_code)), '') <> ''
                             {"{DEL}"}
                             AND NOT EXISTS (SELECT 1 FROM terminations t2 WHERE t2.emp_id = e0.emp_code)) t
                    INNER JOIN employees e ON t.emp_id=e.emp_code LEFT JOIN departments d ON e.dept_id=d.code";
                // The {DEL} placeholder first becomes an is_deleted filter on the inferred rows.
                // The inferred half of the UNION gives those rows Id 0 and takes their type from
                // emp_status, or 'Terminated' when the status is blank. It excludes on-leave and
                // suspended staff and anyone who already has a terminations row, so no employee is
                // counted twice.
                try
                {
                    _termData = DatabaseHelper.ExecuteQuery(termQ.Replace("{DEL}", "AND ISNULL(LOWER(CONVERT(VARCHAR(10), e0.is_deleted)), '0') NOT IN ('1','true')"));
                }
                catch
                {
                    // If the filtered query throws for any reason, the same query runs with the
                    // placeholder removed. A failure here reaches the outer catch and appears as a
                    // status error.
                    _termData = DatabaseHelper.ExecuteQuery(termQ.Replace("{DEL}", ""));
                }
                // FillProjects needs both tables loaded and must run before BuildReport, because
                // the project breakdown reads project_name. The year list is refilled so that
                // years found in the termination data become selectable.
                FillProjects(deptCol);
                LoadYearFilter();
                BuildReport();

                // Warn about inactive employees with no termination date — they're not counted in the report.
                int missing = _termData.AsEnumerable().Count(r => r["termination_date"] == DBNull.Value);
                // The missing-date count covers every loaded termination row, not just the
                // selected period. It is computed only on load, so changing a filter does not
                // update this message.
                string ready = _language == 0 ? "تم إنشاء التقرير" : "Report generated";
                UpdateStatus(missing == 0 ? ready
                    : ready + (_language == 0
                        ? $" — عدد الموظفين غير النشطين بلا تاريخ إنهاء ولم يُحتسبوا: {missing}. يمكن إكمال تواريخهم من شاشة «إنهاء الخدمات»."
                        : $" — Inactive employees with no termination date (not counted): {missing}. Complete their dates from the Terminations screen."),
                    true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// nameCol is the same language-dependent column name used for departments, here applied to
        /// the projects table. Assignments are fetched newest start first and grouped by trimmed
        /// employee code, ignoring case. Both loops below depend on that newest-first order.
        /// </summary>
        private void FillProjects(string nameCol)
        {
            if (!_termData.Columns.Contains("project_name")) _termData.Columns.Add("project_name", typeof(string));
            var assign = DatabaseHelper.ExecuteQuery($@"SELECT pa.emp_code, pa.start_date, ISNULL(NULLIF(p.{nameCol},''), ISNULL(p.aname, pa.project_code)) AS project_name
                    FROM project_manpower_assign pa LEFT JOIN projects p ON p.code = pa.project_code
                   WHERE ISNULL(pa.status,'') IN ('Active','Transferred','Ended')
                     AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                   ORDER BY pa.start_date DESC, pa.Id DESC")
                .AsEnumerable().ToLookup(r => (r["emp_code"]?.ToString() ?? "").Trim(), StringComparer.OrdinalIgnoreCase);
            foreach (DataRow t in _termData.Rows)
            {
                // A lookup returns an empty sequence for an unknown key, so employees with no
                // assignment get an empty project name instead of an error.
                var list = assign[(t["emp_id"]?.ToString() ?? "").Trim()].ToList();
                if (list.Count == 0) { t["project_name"] = ""; continue; }
                // On the newest-first list, FirstOrDefault finds the latest assignment that
                // started on or before the termination date. Example: assignments starting 2024-05
                // and 2023-01 with a termination on 2024-03 pick the 2023-01 one. With no match or
                // no date, list[0], the newest assignment, is used.
                var at = t["termination_date"] == DBNull.Value ? null
                    : list.FirstOrDefault(r => r["start_date"] != DBNull.Value && Convert.ToDateTime(r["start_date"]) <= Convert.ToDateTime(t["termination_date"]));
                t["project_name"] = ((at ?? list[0])["project_name"]?.ToString() ?? "");
            }
            // Hires: the earliest assignment starting on or after the hire date (the list is newest first).
            foreach (DataRow r in _empData.Rows)
            {
                // Employees without a hire date keep a null project_name. BuildProjectColumns
                // places them under the "no project" label.
                if (r["hire_date"] == DBNull.Value) continue;
                var list = assign[(r["emp_code"]?.ToString() ?? "").Trim()].ToList();
                if (list.Count == 0) continue;
                var hired = Convert.ToDateTime(r["hire_date"]).Date;
                // Example: hire date 2023-02-10 with assignments starting 2024-06, 2023-03 and
                // 2022-11 (newest first). The last qualifying entry is 2023-03. If every
                // assignment started before the hire date, list[0] is used.
                var at = list.LastOrDefault(a => a["start_date"] != DBNull.Value && Convert.ToDateTime(a["start_date"]).Date >= hired);
                r["project_name"] = ((at ?? list[0])["project_name"]?.ToString() ?? "");
            }
        }

        // Normalize termination type spellings
        private static string NormType(string t)
        {
            // Matching uses a trimmed, lower-case copy and maps known spellings to the canonical
            // keys that GetTypeDisplay translates. Null, empty and "active" all become
            // "Terminated". Any other value is returned trimmed in its original case and is merged
            // case-insensitively by the grouping in BuildTermTypeBars.
            var s = (t ?? "").Trim();
            return s.ToLowerInvariant() switch
            {
                "resigned" or "resignation" => "Resignation",
                "deceased" or "death" or "dead" => "Deceased",
                "dismissed" or "dismissal" => "Dismissal",
                "retired" or "retirement" => "Retirement",
                "terminated" or "active" or "" => "Terminated",
                _ => s
            };
        }

        private void BuildReport()
        {
            int year = _selectedYear;

            // Headcount is the current number of active employees. It does not depend on the
            // selected year or month.
            int headcount = _empData.AsEnumerable().Count(r => r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]));
            int hired = _empData.AsEnumerable().Count(r => InPeriod(r, "hire_date"));
            int terminated = _termData.AsEnumerable().Count(r => InPeriod(r, "termination_date"));
            int net = hired - terminated;

            // The rate is terminations in the period divided by current headcount, times 100, with
            // 1 used when headcount is 0. Example: headcount 200 and 10 terminations give 5.0%
            // turnover and 95.0% retention.
            double avg = headcount > 0 ? headcount : 1;
            double turnoverRate = avg > 0 ? (double)terminated / avg * 100 : 0;
            double retention = 100 - turnoverRate;

            txtKpiHeadcount.Text = headcount.ToString();
            txtKpiHired.Text = hired.ToString();
            txtKpiTerminated.Text = terminated.ToString();
            // A positive net gets an explicit plus, a negative value carries its own minus, and
            // zero shows as "+0".
            txtKpiNet.Text = (net >= 0 ? "+" : "") + net;
            txtKpiRate.Text = $"{turnoverRate:F1}%";
            txtKpiRetention.Text = $"{retention:F1}%";

            // Every section builder clears its own panel first, so calling BuildReport again
            // replaces the content instead of appending to it.
            BuildMonthlyTrend(year);
            BuildTermTypeBars();
            BuildDeptTurnover();
            BuildTenureSummary();
            BuildRecentTerms();
        }

        // ════ MONTHLY TREND (bar chart, 170px plot area) ════
        private void BuildMonthlyTrend(int year)
        {
            spMonthlyBars.Children.Clear();

            // The trend always counts all twelve months of the selected year. The month filter
            // only changes how the months are highlighted below.
            var monthly = Enumerable.Range(1, 12).Select(m => (m,
                hired: _empData.AsEnumerable().Count(r => r["hire_date"] != DBNull.Value && Convert.ToDateTime(r["hire_date"]).Year == year && Convert.ToDateTime(r["hire_date"]).Month == m),
                terminated: _termData.AsEnumerable().Count(r => r["termination_date"] != DBNull.Value && Convert.ToDateTime(r["termination_date"]).Year == year && Convert.ToDateTime(r["termination_date"]).Month == m)
            )).ToList();

            const double plotH = 170;
            // The axis is split into four equal steps based on the tallest bar. Example: a maximum
            // of 9 gives step ceil(9/4)=3, axisMax 12 and labels 0,3,6,9,12. When every month is
            // zero, step is 1 and the axis runs 0..4.
            int step = Math.Max(1, (int)Math.Ceiling(Math.Max(1, monthly.Max(d => Math.Max(d.hired, d.terminated))) / 4.0));
            int axisMax = step * 4;

            var chart = new Grid();
            chart.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });
            chart.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The 186px row is the 170px plot plus 16px, leaving room for the value text above the
            // tallest bar.
            chart.RowDefinitions.Add(new RowDefinition { Height = new GridLength(186) });
            chart.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var axis = new Grid();
            var gridLines = new Grid();
            for (int i = 0; i <= 4; i++)
            {
                // y is measured from the bottom. Each axis label's bottom margin is y−6 so the
                // text sits beside its grid line, clamped to 0 on the baseline.
                double y = plotH * i / 4;
                axis.Children.Add(new TextBlock { Text = (step * i).ToString(), FontSize = 10, Foreground = TB("#94A3B8"), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 4, Math.Max(0, y - 6)) });
                gridLines.Children.Add(new Border { Height = 1, Background = TB(_isDarkMode ? "#334155" : "#E2E8F0"), VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, y) });
            }

            var plot = new UniformGrid { Rows = 1, Columns = 12 };
            var labels = new UniformGrid { Rows = 1, Columns = 12, Margin = new Thickness(0, 4, 0, 0) };
            foreach (var (m, hired, terminated) in monthly)
            {
                // When a month is selected, the other months are drawn at 30% opacity; with month
                // 0 every month is fully shown.
                bool inPeriod = _selectedMonth == 0 || m == _selectedMonth;
                // The transparent background makes the whole column area hit-testable, so the
                // tooltip also appears over the gap between the two bars.
                var col = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Opacity = inPeriod ? 1.0 : 0.30, Background = Brushes.Transparent };
                col.Children.Add(CreateTrendBar(hired, axisMax, plotH, "#22C55E"));
                col.Children.Add(CreateTrendBar(terminated, axisMax, plotH, "#EF4444"));
                col.ToolTip = $"{MonthName(m, false)}: {(_language == 0 ? "تعيينات" : "Hired")} {hired} · {(_language == 0 ? "إنهاءات" : "Terminated")} {terminated}";
                plot.Children.Add(col);
                labels.Children.Add(new TextBlock { Text = MonthName(m, true), FontSize = 10, FontWeight = _selectedMonth == m ? FontWeights.Bold : FontWeights.Normal, Foreground = TB(_isDarkMode ? "#CBD5E1" : "#475569"), HorizontalAlignment = HorizontalAlignment.Center });
            }
            // The plot goes into the same grid cell as the grid lines, so the bars are drawn over
            // the lines.
            gridLines.Children.Add(plot);

            Grid.SetColumn(axis, 0);
            chart.Children.Add(axis);
            Grid.SetColumn(gridLines, 1);
            chart.Children.Add(gridLines);
            Grid.SetRow(labels, 1);
            Grid.SetColumn(labels, 1);
            chart.Children.Add(labels);
            spMonthlyBars.Children.Add(chart);

            var legend = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
            legend.Children.Add(CreateLegend("#22C55E", _language == 0 ? "تعيينات" : "Hired"));
            legend.Children.Add(CreateLegend("#EF4444", _language == 0 ? "إنهاءات" : "Terminated"));
            spMonthlyBars.Children.Add(legend);
        }

        // A bar with its value on top — the height is proportional to the shared axis
        private StackPanel CreateTrendBar(int value, int axisMax, double plotHeight, string color, double width = 18)
        {
            var col = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom, Width = width };
            // A zero value returns an empty column of the given width, so a pair keeps its spacing
            // but shows no bar and no number.
            if (value == 0) return col;
            col.Children.Add(new TextBlock { Text = value.ToString(), FontSize = 9, FontWeight = FontWeights.SemiBold, Foreground = TB(color), HorizontalAlignment = HorizontalAlignment.Center });
            // Example: plotHeight 170, value 3 and axisMax 12 give a height of 42.5. The minimum
            // of 2 keeps small values visible.
            col.Children.Add(new Border { Background = TB(color), CornerRadius = new CornerRadius(3, 3, 0, 0), Width = 12, Height = Math.Max(2, plotHeight * value / axisMax), HorizontalAlignment = HorizontalAlignment.Center });
            return col;
        }

        private Border CreateLegend(string color, string text)
        {
            var p = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 15, 0) };
            p.Children.Add(new Border { Background = TB(color), Width = 12, Height = 12, CornerRadius = new CornerRadius(3), Margin = new Thickness(0, 0, 4, 0) });
            p.Children.Add(new TextBlock { Text = text, FontSize = 11, Foreground = TB("#64748B") });
            return new Border { Child = p };
        }

        // ════ TERMINATION TYPE ════
        private void BuildTermTypeBars()
        {
            spTermTypeBars.Children.Clear();
            // Only terminations in the period are included. Grouping uses the normalized type so
            // spelling variants merge, and the key is translated after grouping. Groups are
            // ordered by count, largest first.
            var termTypes = _termData.AsEnumerable().Where(r => InPeriod(r, "termination_date"))
                .GroupBy(r => NormType(r["termination_type"]?.ToString()), StringComparer.OrdinalIgnoreCase)
                .Select(g => (type: GetTypeDisplay(g.Key), count: g.Count())).OrderByDescending(x => x.count).ToList();

            BuildSimpleBars(spTermTypeBars, termTypes, ["#EF4444","#F97316","#F59E0B","#EC4899","#8B5CF6","#64748B"]);
        }

        // ════ DEPT/PROJECT TURNOVER ════
        private void BuildDeptTurnover()
        {
            spDeptBars.Children.Clear();
            // The column name and the "none" label are chosen before branching, and the label is
            // passed to the project chart as well.
            string col = _byProject ? "project_name" : "dept_name";
            string none = _byProject ? (_language == 0 ? "بدون مشروع" : "No Project")
                                     : (_language == 0 ? "بدون قسم" : "No Dept");

            // By project: vertical columns (Hired | Terminated) per project with the project name under each.
            if (_byProject) { BuildProjectColumns(none); return; }

            // Department mode counts only terminations; hires are shown only in project mode.
            // Blank or whitespace department names are grouped under the "none" label.
            var deptStats = _termData.AsEnumerable().Where(r => InPeriod(r, "termination_date"))
                .GroupBy(r => { var v = r[col]?.ToString() ?? ""; return string.IsNullOrWhiteSpace(v) ? none : v; })
                .Select(g => (dept: g.Key, count: g.Count())).OrderByDescending(x => x.count).ToList();

            BuildSimpleBars(spDeptBars, deptStats, _barColors);
        }

        // Columns chart: each project gets a pair of bars (Hired, Terminated), labeled under the pair and with a per-project Resigned count in the tooltip.
        private void BuildProjectColumns(string none)
        {
            // Hires are counted per project, while terminations are kept as row lists so each
            // project's resignations can be counted afterwards.
            var hires = _empData.AsEnumerable().Where(r => InPeriod(r, "hire_date"))
                .GroupBy(r => { var v = r["project_name"]?.ToString() ?? ""; return string.IsNullOrWhiteSpace(v) ? none : v;
            }).ToDictionary(g => g.Key, g => g.Count());
            var terms = _termData.AsEnumerable().Where(r => InPeriod(r, "termination_date"))
                .GroupBy(r => { var v = r["project_name"]?.ToString() ?? ""; return string.IsNullOrWhiteSpace(v) ? none : v;
            }).ToDictionary(g => g.Key, g => g.ToList());

            // The union of names means a project with only hires or only terminations still
            // appears, with 0 for the missing side. The resigned count uses NormType, so every
            // resignation spelling matches. Projects are sorted by total activity, then by name.
            var data = hires.Keys.Union(terms.Keys).Select(n => { terms.TryGetValue(n, out var t); return (name: n, hired: hires.TryGetValue(n, out var h) ? h : 0, terminated: (t ?? new List<DataRow>()).Count, resigned: (t ?? new List<DataRow>()).Count(r => NormType(r["termination_type"]?.ToString()) == "Resignation")); })
                .OrderByDescending(d => d.hired + d.terminated).ThenBy(d => d.name).ToList();

            if (data.Count == 0)
            {
                spDeptBars.Children.Add(new TextBlock { Text = _language == 0 ? "لا توجد بيانات" : "No data", FontSize = 13, Foreground = TB("#94A3B8") });
                return;
            }

            const double plotH = 170;
            // This uses the same four-step axis rule as the monthly trend, applied to the largest
            // per-project value.
            int step = Math.Max(1, (int)Math.Ceiling(Math.Max(1, data.Max(d => Math.Max(d.hired, d.terminated))) / 4.0));
            int axisMax = step * 4;

            // Axis labels on a fixed-height grid
            var chart = new Grid { Height = 186, VerticalAlignment = VerticalAlignment.Top };
            var gridLines = new Grid();
            for (int i = 0; i <= 4; i++)
            {
                double y = plotH * i / 4;
                chart.Children.Add(new TextBlock { Text = (step * i).ToString(), FontSize = 10, Foreground = TB("#94A3B8"), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 4, Math.Max(0, y - 6)) });
                gridLines.Children.Add(new Border { Height = 1, Background = TB(_isDarkMode ? "#334155" : "#E2E8F0"), VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, y) });
            }
            var plot = new UniformGrid { Rows = 1, Columns = data.Count };
            var labels = new UniformGrid { Rows = 1, Columns = data.Count, Margin = new Thickness(0, 4, 0, 0) };
            string lblHired = _language == 0 ? "تعيينات" : "Hired", lblTerm = _language == 0 ? "إنهاءات" : "Terminated";
            foreach (var d in data)
            {
                var col = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Background = Brushes.Transparent };
                col.Children.Add(CreateTrendBar(d.hired, axisMax, plotH, "#22C55E", 26));
                col.Children.Add(CreateTrendBar(d.terminated, axisMax, plotH, "#EF4444", 26));
                col.ToolTip = $"{d.name}: {lblHired} {d.hired} · {lblTerm} {d.terminated}" + (d.resigned > 0 ? $" ({(_language == 0 ? "منها استقالات" : "incl. resignations")} {d.resigned})" : "");
                plot.Children.Add(col);
                // Centered without an explicit Width — wraps over two lines, trimmed with an ellipsis (full name stays in the tooltip)
                labels.Children.Add(new TextBlock { Text = d.name, ToolTip = d.name, FontSize = 10, MaxHeight = 28, TextWrapping = TextWrapping.Wrap, TextTrimming = TextTrimming.CharacterEllipsis, TextAlignment = TextAlignment.Center, Margin = new Thickness(2, 0, 2, 0), Foreground = TB(_isDarkMode ? "#CBD5E1" : "#475569") });
            }
            gridLines.Children.Add(plot);

            // Chart + label row: many projects need horizontal room — only this content grows
            var semantics = new Grid { MinWidth = data.Count * 72 };
            // Each project reserves at least 72px, so 10 projects need 720px. When the viewport is
            // narrower, the ScrollViewer shows a horizontal scrollbar.
            semantics.RowDefinitions.Add(new RowDefinition { Height = new GridLength(186) });
            semantics.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            semantics.Children.Add(gridLines);
            Grid.SetRow(labels, 1);
            semantics.Children.Add(labels);
            var scroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled, Content = semantics };
            // The wheel event is marked handled so the inner ScrollViewer does not consume it, and
            // it is forwarded to svBody. Subtracting Delta makes a downward turn move the page
            // down.
            scroll.PreviewMouseWheel += (s, e) => { e.Handled = true; svBody.ScrollToVerticalOffset(svBody.VerticalOffset - e.Delta); }; // keep page scrolling working

            // The axis labels sit in the fixed 34px column outside the ScrollViewer, so the scale
            // stays in place while the project columns scroll.
            var board = new Grid();
            board.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });
            board.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(chart, 0); board.Children.Add(chart);
            Grid.SetColumn(scroll, 1); board.Children.Add(scroll);
            spDeptBars.Children.Add(board);

            var legend = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
            legend.Children.Add(CreateLegend("#22C55E", lblHired));
            legend.Children.Add(CreateLegend("#EF4444", lblTerm));
            spDeptBars.Children.Add(legend);
        }

        // ════ TENURE ════
        private void BuildTenureSummary()
        {
            spTenureSummary.Children.Clear();
            // A row needs a hire date, and its termination date must fall in the period; rows
            // missing either are left out of every tenure figure.
            var rows = _termData.AsEnumerable().Where(r => r["hire_date"] != DBNull.Value && InPeriod(r, "termination_date")).ToList();
            if (rows.Count == 0) { spTenureSummary.Children.Add(new TextBlock { Text = _language == 0 ? "لا توجد بيانات" : "No data", FontSize = 13, Foreground = TB("#94A3B8") }); return; }

            // Exact (fractional) years
            var years = rows.Select(r => (Convert.ToDateTime(r["termination_date"]) - Convert.ToDateTime(r["hire_date"])).TotalDays / 365.25).ToList();
            // Dividing by 365.25 averages out leap years. Example: 730 days gives 1.9986 years,
            // which falls in the 1-3 bucket. The buckets are half-open, so exactly 1.0 counts as
            // 1-3 and exactly 3.0 as 3-5; a termination before the hire date lands in "<1".
            double avg = years.Average();
            int lt1 = years.Count(t => t < 1);
            int t1_3 = years.Count(t => t >= 1 && t < 3);
            int t3_5 = years.Count(t => t >= 3 && t < 5);
            int t5 = years.Count(t => t >= 5);

            AddTenureRow(_language == 0 ? "المتوسط" : "Average", $"{avg:F1} {(_language == 0 ? "سنة" : "yrs")}", "#7E22CE");
            AddTenureRow(_language == 0 ? "أقل من سنة" : "<1 year", lt1.ToString(), "#EF4444");
            AddTenureRow(_language == 0 ? "1-3 سنوات" : "1-3 years", t1_3.ToString(), "#F59E0B");
            AddTenureRow(_language == 0 ? "3-5 سنوات" : "3-5 years", t3_5.ToString(), "#3B82F6");
            AddTenureRow(_language == 0 ? "أكثر من 5" : "5+ years", t5.ToString(), "#22C55E");
        }

        private void AddTenureRow(string label, string value, string color)
        {
            var row = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            var lbl = new TextBlock { Text = label, FontSize = 12, Foreground = TB(_isDarkMode ? "#CBD5E1" : "#475569") };
            var val = new TextBlock { Text = value, FontSize = 13, FontWeight = FontWeights.Bold, Foreground = TB(color) };
            Grid.SetColumn(lbl, 0); Grid.SetColumn(val, 1);
            row.Children.Add(lbl); row.Children.Add(val);
            spTenureSummary.Children.Add(row);
        }

        // ════ RECENT TERMINATIONS ════
        private void BuildRecentTerms()
        {
            spRecentTerms.Children.Clear();
            // With all months selected, the list shows the five latest terminations across every
            // loaded year, not only the selected year. With a month selected, it is limited to
            // that month of the selected year.
            var recent = _termData.AsEnumerable().Where(r => r["termination_date"] != DBNull.Value && (_selectedMonth == 0 || InPeriod(r, "termination_date"))).OrderByDescending(r => Convert.ToDateTime(r["termination_date"])).Take(5);

            foreach (var r in recent)
            {
                var row = new Border { Background = TB(_isDarkMode ? "#334155" : "#F8FAFC"), CornerRadius = new CornerRadius(8), Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 0, 0, 4) };
                var g = new Grid();
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                var name = new TextBlock { Text = r["emp_name"]?.ToString() ?? "", FontSize = 12, FontWeight = FontWeights.Medium, Foreground = TB(_isDarkMode ? "#E2E8F0" : "#1E293B") };
                var date = new TextBlock { Text = Convert.ToDateTime(r["termination_date"]).ToString("yyyy-MM-dd"), FontSize = 11, Foreground = TB("#EF4444") };
                Grid.SetColumn(name, 0); Grid.SetColumn(date, 1);
                g.Children.Add(name); g.Children.Add(date);
                row.Child = g;
                spRecentTerms.Children.Add(row);
            }
            // The placeholder appears only when no termination matched.
            if (!recent.Any()) spRecentTerms.Children.Add(new TextBlock { Text = _language == 0 ? "لا توجد إنهاءات" : "No terminations", FontSize = 13, Foreground = TB("#94A3B8") });
        }

        // ════ BAR HELPER ════
        private void BuildSimpleBars(StackPanel panel, List<(string label, int count)> data, string[] colors)
        {
            // Bars are scaled to the largest count. Example: counts 8 and 2 fill 100% and 25% of
            // the track. An empty list draws only the placeholder added at the end.
            int max = data.Count > 0 ? data.Max(d => d.count) : 1;
            int ci = 0;
            foreach (var (label, count) in data)
            {
                var barColor = colors[ci % colors.Length]; ci++;
                var grid = new Grid { Margin = new Thickness(0, 0, 0, 5) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                var labelText = new TextBlock { Text = label, FontSize = 11, Foreground = TB(_isDarkMode ? "#CBD5E1" : "#475569"), VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, ToolTip = label };
                Grid.SetColumn(labelText, 0); grid.Children.Add(labelText);

                double pct = max > 0 ? (double)count / max : 0;
                var container = new Border { Background = TB(_isDarkMode ? "#334155" : "#F1F5F9"), CornerRadius = new CornerRadius(4), Height = 18, Margin = new Thickness(6, 0, 6, 0) };
                var fill = new Border { Background = TB(barColor), CornerRadius = new CornerRadius(4), HorizontalAlignment = HorizontalAlignment.Left };
                container.Child = fill;
                Grid.SetColumn(container, 1); grid.Children.Add(container);
                // The container width is only known after layout
                fill.Loaded += (s, e) => fill.Width = container.ActualWidth * pct;
                // pct is captured per bar, so any later resize of the track recomputes that bar's
                // fill width.
                container.SizeChanged += (s, e) => fill.Width = container.ActualWidth * pct;

                var countText = new TextBlock { Text = count.ToString(), FontSize = 11, FontWeight = FontWeights.Bold, Foreground = TB(barColor), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(countText, 2); grid.Children.Add(countText);

                panel.Children.Add(grid);
            }
            if (data.Count == 0) panel.Children.Add(new TextBlock { Text = _language == 0 ? "لا توجد بيانات" : "No data", FontSize = 13, Foreground = TB("#94A3B8") });
        }

        /// <summary>
        /// The keys are NormType's canonical outputs plus EndContract and Mutual, which pass
        /// through NormType unchanged. English renames only three keys and shows the others as they
        /// are.
        /// </summary>
        private string GetTypeDisplay(string t) => _language == 0
            ? t switch { "Resignation"=>"استقالة", "Dismissal"=>"فصل", "EndContract"=>"انتهاء عقد", "Retirement"=>"تقاعد", "Mutual"=>"اتفاق", "Deceased"=>"وفاة", "Terminated"=>"منتهي الخدمة", _=>t }
            : t switch { "EndContract"=>"End of Contract", "Mutual"=>"Mutual Agreement", "Deceased"=>"Death", _=>t };

        // ════ FILTERS ════
        private bool _fillingYears; // blocks self-trigger while year filter is being filled
        /// <summary>
        /// Events before Loaded or during a year refill are ignored. A non-integer selection falls
        /// back to the current year. The report is rebuilt from memory without a new query.
        /// </summary>
        private void YearFilter_Changed(object s, SelectionChangedEventArgs e) { if (!IsLoaded || _fillingYears) return; _selectedYear = cmbYear.SelectedItem is int y ? y : DateTime.Today.Year; BuildReport(); }
        /// <summary>
        /// SelectedIndex −1 (no selection) is clamped to 0, which means all months.
        /// </summary>
        private void MonthFilter_Changed(object s, SelectionChangedEventArgs e) { if (!IsLoaded) return; _selectedMonth = Math.Max(0, cmbMonth.SelectedIndex); BuildReport(); }
        private void BreakdownFilter_Changed(object s, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            // Only the breakdown section is redrawn; the KPIs and other sections are unchanged.
            // Saving null for department mode means it is read back as the default.
            _byProject = cmbBreakdown.SelectedIndex == 1;
            Work_Hub.Services.GridColumnLayout.SetUser(BreakdownLayoutKey, _byProject ? "project" : null);
            UpdateBreakdownTitle();
            BuildDeptTurnover();
        }
        /// <summary>
        /// Refresh re-queries both tables and reassigns projects. The selected year and month are
        /// kept, because LoadYearFilter reselects _selectedYear and the month filter is not reset.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        // ════ PRINT ════
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The print preview receives its content through static App fields. Headers,
                // widths and data arrays are all reset here so that only this report's values
                // remain set.
                Work_Hub.App.doc_orin = "1";
                Work_Hub.App.rep_hed1 = txtPageTitle.Text;
                Work_Hub.App.rep_sub_hed1 = $"{lblKpiHeadcount.Text}: {txtKpiHeadcount.Text} | {lblKpiHired.Text}: {txtKpiHired.Text} | {lblKpiTerminated.Text}: {txtKpiTerminated.Text}";
                Work_Hub.App.rep_sub_hed2 = $"{lblKpiRate.Text}: {txtKpiRate.Text} | {lblKpiRetention.Text}: {txtKpiRetention.Text} | {(_language == 0 ? "السنة" : "Year")}: {_selectedYear}{(_selectedMonth == 0 ? "" : " | " + (_language == 0 ? "الشهر" : "Month") + ": " + MonthName(_selectedMonth, false))}";
                Work_Hub.App.rep_sub_hed3 = "";
                Work_Hub.App.rep_sub_hed4 = "";
                for (int j = 1; j <= 9; j++) Work_Hub.App.rep_cols_w[j] = 0f;
                for (int j = 0; j <= 20; j++) { Work_Hub.App.ssrep_cols_w[j] = 0f; Work_Hub.App.ssrep_cols_h[j] = -30f; Work_Hub.App.srep_cols[j] = ""; }
                for (int j = 0; j <= 2; j++) { Work_Hub.App.rep_cols_l[j] = 0; Work_Hub.App.rep_cols_wl[j] = 0; Work_Hub.App.rep_cols_l2[j] = 0; Work_Hub.App.rep_cols_wl2[j] = 0; }
                for (int j = 1; j <= 4; j++) Work_Hub.App.rep_cols_h[j] = 0f;

                // Columns 1..4 hold month, hired, terminated and net. Columns from end to 26 get
                // zero width and a header value of −10, as in the earlier reset of the first four.
                int end = 5;

                // ═══ العناوين ═══
                var h1 = _language == 0 ? "الشهر" : "Month";
                var h2 = _language == 0 ? "تعيينات" : "Hired";
                var h3 = _language == 0 ? "إنهاءات" : "Terminated";
                var h4 = _language == 0 ? "صافي" : "Net";
                Work_Hub.App.rep_cols[1] = h1; Work_Hub.App.rep_cols[2] = h2;
                Work_Hub.App.rep_cols[3] = h3; Work_Hub.App.rep_cols[4] = h4;
                Work_Hub.App.rep_cols_w[1] = 5f; Work_Hub.App.rep_cols_w[2] = 5f; Work_Hub.App.rep_cols_w[3] = 5f; Work_Hub.App.rep_cols_w[4] = 5f;
                for (int j = end; j <= 26; j++) { Work_Hub.App.rep_cols_h[j] = -10f; Work_Hub.App.rep_cols_w[j] = 0f; }

                // Example: all months gives 12+1 = 13 entries per array, and the last entry is
                // left null. A single month gives 2. Every data, signature and last array is
                // allocated at this length.
                int rowCount = (_selectedMonth == 0 ? 12 : 1) + 1;
                Work_Hub.App.data1 = new string[rowCount]; Work_Hub.App.data2 = new string[rowCount]; Work_Hub.App.data3 = new string[rowCount]; Work_Hub.App.data4 = new string[rowCount];
                Work_Hub.App.data5 = new string[rowCount]; Work_Hub.App.data6 = new string[rowCount]; Work_Hub.App.data7 = new string[rowCount]; Work_Hub.App.data8 = new string[rowCount]; Work_Hub.App.data9 = new string[rowCount]; Work_Hub.App.data10 = new string[rowCount]; Work_Hub.App.data11 = new string[rowCount]; Work_Hub.App.data12 = new string[rowCount]; Work_Hub.App.data13 = new string[rowCount]; Work_Hub.App.data14 = new string[rowCount];
                Work_Hub.App.data15 = new string[rowCount]; Work_Hub.App.data16 = new string[rowCount]; Work_Hub.App.data17 = new string[rowCount]; Work_Hub.App.data18 = new string[rowCount]; Work_Hub.App.data19 = new string[rowCount]; Work_Hub.App.data20 = new string[rowCount]; Work_Hub.App.data21 = new string[rowCount]; Work_Hub.App.data22 = new string[rowCount]; Work_Hub.App.data23 = new string[rowCount]; Work_Hub.App.data24 = new string[rowCount]; Work_Hub.App.data25 = new string[rowCount]; Work_Hub.App.data26 = new string[rowCount];
                Work_Hub.App.datasignature1 = new string[rowCount]; Work_Hub.App.datasignature2 = new string[rowCount]; Work_Hub.App.datasignature3 = new string[rowCount]; Work_Hub.App.datasignature4 = new string[rowCount]; Work_Hub.App.datasignature5 = new string[rowCount]; Work_Hub.App.datasignature6 = new string[rowCount]; Work_Hub.App.datasignature7 = new string[rowCount]; Work_Hub.App.datasignature8 = new string[rowCount]; Work_Hub.App.datasignature9 = new string[rowCount]; Work_Hub.App.datasignature10 = new string[rowCount]; Work_Hub.App.datasignature11 = new string[rowCount]; Work_Hub.App.datasignature12 = new string[rowCount]; Work_Hub.App.datasignature13 = new string[rowCount]; Work_Hub.App.datasignature14 = new string[rowCount];
                Work_Hub.App.datalast1 = new string[rowCount]; Work_Hub.App.datalast2 = new string[rowCount]; Work_Hub.App.datalast3 = new string[rowCount]; Work_Hub.App.datalast4 = new string[rowCount]; Work_Hub.App.datalast5 = new string[rowCount]; Work_Hub.App.datalast6 = new string[rowCount]; Work_Hub.App.datalast7 = new string[rowCount]; Work_Hub.App.datalast8 = new string[rowCount]; Work_Hub.App.datalast9 = new string[rowCount]; Work_Hub.App.datalast10 = new string[rowCount]; Work_Hub.App.datalast11 = new string[rowCount]; Work_Hub.App.datalast12 = new string[rowCount]; Work_Hub.App.datalast13 = new string[rowCount]; Work_Hub.App.datalast14 = new string[rowCount];
                Work_Hub.App.data_back_color = new System.Drawing.Color[rowCount];
                Work_Hub.App.data_Fore_color = new System.Drawing.Color[rowCount];

                // ═══ بيانات الصف ═══
                int year = _selectedYear;
                int rIdx = 0;
                for (int monthNum = 1; monthNum <= 12; monthNum++)
                {
                    // Months that are not selected are skipped without advancing rIdx, so the
                    // filled rows stay contiguous from index 0.
                    if (_selectedMonth > 0 && monthNum != _selectedMonth) continue;
                    // These counts follow the trend chart's per-month logic, not InPeriod, so the
                    // printed table matches the bars.
                    int hired = _empData.AsEnumerable().Count(r => r["hire_date"] != DBNull.Value && Convert.ToDateTime(r["hire_date"]).Year == year && Convert.ToDateTime(r["hire_date"]).Month == monthNum);
                    int terminated = _termData.AsEnumerable().Count(r => r["termination_date"] != DBNull.Value && Convert.ToDateTime(r["termination_date"]).Year == year && Convert.ToDateTime(r["termination_date"]).Month == monthNum);
                    Work_Hub.App.data1[rIdx] = MonthName(monthNum, false); Work_Hub.App.data2[rIdx] = hired.ToString(); Work_Hub.App.data3[rIdx] = terminated.ToString(); Work_Hub.App.data4[rIdx] = (hired - terminated).ToString();
                    rIdx++;
                }

                Work_Hub.App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes. Any exception during setup or
                // preview is shown in the status bar.
                var win = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // Setting the owner to the page's window keeps the help dialog above it.
            var win = new Work_Hub.Windows.TurnoverHelpWindow(_language);
            win.ApplyTheme(_isDarkMode);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }
        /// <summary>
        /// Minimizing only collapses the control. The loaded data and filter state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window, closing is handed to CloseCurrentPage. Otherwise the page
            // removes itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop m) { m.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is swallowed so the status text and indicator are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Every call parses the hex string and returns a new brush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        // ════════════════════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // The stored flag is read by the section builders, so bars drawn later match the
            // theme. Sections already drawn keep their colours until the next BuildReport.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        private void ApplyLanguage()
        {
            // Arabic switches the whole page to right-to-left, which also mirrors the chart grids
            // and bar layouts.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير دوران الموظفين"; txtPageSubtitle.Text = "تحليل التعيينات والاستقالات ومعدل الدوران";
                lblKpiHeadcount.Text = "عدد الموظفين"; lblKpiHired.Text = "تعيينات"; lblKpiTerminated.Text = "إنهاءات";
                lblKpiNet.Text = "صافي التغيير"; lblKpiRate.Text = "معدل الدوران"; lblKpiRetention.Text = "معدل الاحتفاظ";
                lblSecMonthly.Text = "الاتجاه الشهري"; lblSecTermType.Text = "حسب نوع الإنهاء"; lblSecDept.Text = "دوران حسب القسم"; lblSecTenure.Text = "متوسط مدة الخدمة"; lblSecRecent.Text = "آخر الإنهاءات";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Turnover Report"; txtPageSubtitle.Text = "Hiring, termination trends & turnover rate analysis";
                lblKpiHeadcount.Text = "Headcount"; lblKpiHired.Text = "Hired"; lblKpiTerminated.Text = "Terminated";
                lblKpiNet.Text = "Net Change"; lblKpiRate.Text = "Turnover Rate"; lblKpiRetention.Text = "Retention Rate";
                lblSecMonthly.Text = "Monthly Trend"; lblSecTermType.Text = "By Termination Type"; lblSecDept.Text = "Turnover by Department"; lblSecTenure.Text = "Avg Tenure"; lblSecRecent.Text = "Recent Terminations";
                txtStatus.Text = "Ready";
            }
        }
    }
}
