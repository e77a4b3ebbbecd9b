/*
 * Builds a headcount report page for employees, with summary counts and bar charts by department,
 * project, subsidiary, work location, nationality and job title. LoadData runs one query, counts
 * active, inactive and per-gender totals into the shared _overall group, and then calls
 * ApplyScope. ApplyScope sets the scope totals that every percentage uses and calls RenderBars.
 * RenderBars groups the scoped rows through GroupBy and draws each section with BuildBars. The two
 * checkboxes re-run those steps, and the print button rebuilds the same groups into static App
 * fields before it opens a print preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Employee.Employee4
{
    public partial class HeadcountReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic column names, labels and right-to-left layout, and any other
        /// value selects English. It is read from App once, in the constructor.
        /// </summary>
        private int _language;
        /// <summary>
        /// Read each time bars and detail lines are built, so a theme change only affects bars
        /// drawn after it.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Holds one row per employee from the query. It starts as an empty table, so ScopedRows
        /// and the print guard have something to read before loading ends.
        /// </summary>
        private DataTable _allData = new DataTable();

        /// <summary>
        /// Whole-population counts, set once per load. _totalAll is the number of query rows,
        /// whatever the current scope.
        /// </summary>
        private int _totalAll;
        private int _totalActive;
        private int _totalInactive;
        private int _totalMale;
        private int _totalFemale;
        /// <summary>
        /// Denominator for every scoped percentage (gender cards, bar values, totals and printed
        /// counts): the active count when _activeOnly is set, otherwise _totalAll.
        /// </summary>
        private int _scopeTotal;
        /// <summary>
        /// Starts true, so the first render counts only active employees.
        /// </summary>
        private bool _activeOnly = true;
        private bool _showDetails;
        /// <summary>
        /// Fixed width of the right-hand "count (percent)" column of every bar row.
        /// </summary>
        private const double CountColumnWidth = 110;

        // تجميع يحمل الأعداد الأربعة (النشطون • غير النشطون × ذكور • إناث)
        private sealed class HeadGroup
        {
            /// <summary>
            /// One bucket per group value. Each Add increments count and exactly one of the six
            /// gender/status counters, so count always equals actM+actF+actO+inM+inF+inO.
            /// </summary>
            public string name = "";
            public int count, actM, actF, actO, inM, inF, inO;

            /// <summary>
            /// Resets the counters but keeps the name. LoadData calls it on _overall before
            /// recounting, so a reload does not add onto the old totals.
            /// </summary>
            public void Clear() { count = actM = actF = actO = inM = inF = inO = 0; }

            /// <summary>
            /// The gender match is exact and case-sensitive: only "M" and "F" are split out, and
            /// anything else, including "m" or an empty string from a NULL gender, goes into the
            /// "other" counters.
            /// </summary>
            public void Add(bool active, string gender)
            {
                count++;
                if (gender == "M") { if (active) actM++; else inM++; }
                else if (gender == "F") { if (active) actF++; else inF++; }
                else { if (active) actO++; else inO++; }
            }

            /// <summary>
            /// Merges another group's counters into this one. TotalOf uses it to build the total
            /// row that follows each section.
            /// </summary>
            public void Add(HeadGroup o)
            {
                count += o.count;
                actM += o.actM; actF += o.actF; actO += o.actO;
                inM += o.inM; inF += o.inF; inO += o.inO;
            }
        }

        /// <summary>
        /// Aggregates every employee, whatever the scope. ApplyScope, the KPI cards and the printed
        /// header choose which counters to read from it.
        /// </summary>
        private readonly HeadGroup _overall = new();

        /// <summary>
        /// Bar colours are taken in turn by group index modulo the array length. With 12 entries,
        /// the 13th group reuses the first colour.
        /// </summary>
        private string[] _colors = new[]
        {
            "#22C55E", "#3B82F6", "#8B5CF6", "#F59E0B", "#EF4444", "#0891B2", "#EC4899", "#14B8A6", "#F97316", "#6366F1", "#D946EF", "#65A30D"
        };

        public HeadcountReportPage()
        {
            InitializeComponent();
            // Language and theme are captured once. Later changes to App are only seen through an
            // external ApplyTheme call.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // حوكمة: تقارير الموظفين — employees
            if (!Services.PermissionGate.RequireReportAccess(this, "employees", autoClose: true)) return;

            // Must run before LoadData, because GenderLine, DetailLine and the print headers read
            // the label texts that ApplyLanguage sets.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
            // LoadData is async void, so this line runs as soon as LoadData reaches its first
            // await. The date is therefore shown before the data arrives.
            txtReportDate.Text = (_language == 0 ? "تاريخ التقرير: " : "Report: ") + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        }

        /// <summary>
        /// Any exception from the query or the counting is caught here and shown in the status bar.
        /// The page keeps whatever totals it had before.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                // عمود الاسم حسب اللغة (AR=aname, EN=ename)
                string ecol = _language == 0 ? "aname" : "ename";      // departments
                // All three pick the same language column. The department variable ecol is also
                // used for the location, subsidiary and project name columns.
                string ncol = _language == 0 ? "aname" : "ename";      // nationalities
                string jcol = _language == 0 ? "aname" : "ename";      // job_titles

                // Every join is a LEFT JOIN, so employees with no matching lookup still appear,
                // and ISNULL turns their missing names into empty strings. The project subquery
                // keeps only 'Active' assignments that are not deleted, treating is_deleted text
                // of '1' or 'true' (lower-cased, NULL as '0') as deleted. ROW_NUMBER ordered by
                // start_date then Id descending keeps the single latest assignment per employee
                // (rn = 1). The project name falls back to aname, then to the project code.
                _allData = await DatabaseHelper.ExecuteQueryBg($@"SELECT e.Id, e.is_active, e.gender, e.nationality_id, e.dept_id, 0, e.job_title_id,
                    ISNULL(d.{ecol},'') as dept_name, ISNULL(wl.{ecol},'') as branch_name,
                    ISNULL(n.{ncol},'') as nat_name, ISNULL(j.{jcol},'') as job_name,
                    ISNULL(sub.{ecol},'') as sub_name, ISNULL(prj.project_name,'') as project_name
                    FROM employees e
                    LEFT JOIN departments d ON e.dept_id=d.code
                    LEFT JOIN nationalities n ON e.nationality_id=n.code
                    LEFT JOIN job_titles j ON e.job_title_id=j.code
                    LEFT JOIN subsidiaries sub ON e.subsidiary_id=sub.code
                    LEFT JOIN work_locations wl ON e.work_location_id=wl.code
                    LEFT JOIN (SELECT pa.emp_code,
                                      ISNULL(NULLIF(p.{ecol},''), ISNULL(p.aname, pa.project_code)) AS project_name,
                                      ROW_NUMBER() OVER (PARTITION BY pa.emp_code ORDER BY pa.start_date DESC, pa.Id DESC) AS rn
                                 FROM project_manpower_assign pa LEFT JOIN projects p ON p.code = pa.project_code
                                WHERE pa.status = 'Active'
                                  AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')) prj
                           ON prj.emp_code = e.emp_code AND prj.rn = 1", 120);

                // Counts every row once. Because each row goes to exactly one of active or
                // inactive, _totalActive + _totalInactive equals _totalAll.
                _totalAll = _allData.Rows.Count;
                _totalActive = _totalInactive = 0;
                _overall.Clear();
                foreach (DataRow row in _allData.Rows)
                {
                    bool active = IsActive(row);
                    if (active) _totalActive++; else _totalInactive++;
                    // A NULL gender reaches Add as an empty string and is counted as "other".
                    _overall.Add(active, row["gender"]?.ToString() ?? "");
                }

                // The total, active and inactive cards and their percentages always use the whole
                // population, unlike the male/female cards set in ApplyScope.
                txtKpiTotal.Text      = _totalAll.ToString();
                txtKpiActive.Text     = _totalActive.ToString();
                txtKpiActivePct.Text  = Pct(_totalActive, _totalAll);
                txtKpiInactive.Text   = _totalInactive.ToString();
                txtKpiInactivePct.Text= Pct(_totalInactive, _totalAll);
                // The total gender line adds each gender's active and inactive counts. GenderLine
                // appends the unspecified part only when it is non-zero.
                txtKpiTotalGender.Text = GenderLine(_overall.actM + _overall.inM, _overall.actF + _overall.inF, _overall.actO + _overall.inO);
                txtKpiActiveGender.Text= GenderLine(_overall.actM, _overall.actF, _overall.actO);
                txtKpiInactiveGender.Text = GenderLine(_overall.inM, _overall.inF, _overall.inO);

                // Must come after the counts above, because ApplyScope reads _totalActive,
                // _totalAll and _overall.
                ApplyScope(); // الرسوم حسب مجال التقرير

            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // زر "عرض الذكور والإناث": إظهار/إخفاء تفصيل كل عمود (الاسم • العدد) بتقسيم الذكور/الإناث
        private void ChkDetails_Click(object sender, RoutedEventArgs e)
        {
            // Only the bars are rebuilt, because the detail lines exist only inside bar rows. The
            // KPI cards do not change.
            _showDetails = chkDetails.IsChecked == true;
            RenderBars();
        }

        private void ChkActiveOnly_Click(object sender, RoutedEventArgs e)
        {
            // Changing the scope changes the denominator and the set of rows, so the cards, the
            // bars and the status text are all recomputed.
            _activeOnly = chkActiveOnly.IsChecked == true;
            ApplyScope();
        }

        // كل الأرقام والرسوم حسب الاختيار: نشطون فقط (الافتراضي) أو الجميع مع تقسيم النشط/غير النشط
        private void ApplyScope()
        {
            // Example: 80 employees, 50 of them active with actM = 30. In active-only mode the
            // scope total is 50 and the male card shows 30 (60.0%). In all mode the scope total is
            // 80 and the count becomes actM + inM.
            _scopeTotal = _activeOnly ? _totalActive : _totalAll;
            _totalMale = _activeOnly ? _overall.actM : _overall.actM + _overall.inM;
            _totalFemale = _activeOnly ? _overall.actF : _overall.actF + _overall.inF;

            // بطاقات الذكور/الإناث تمثل المجال الحالي (لا رقم مضلل في وضع "الجميع")
            txtKpiMale.Text = _totalMale.ToString();
            // The male and female cards leave out the "other" gender, so their percentages can add
            // up to less than 100%.
            txtKpiMalePct.Text = Pct(_totalMale, _scopeTotal);
            txtKpiFemale.Text = _totalFemale.ToString();
            txtKpiFemalePct.Text = Pct(_totalFemale, _scopeTotal);

            RenderBars();
            // In all mode the scope word is empty, so the message reads, for example, "Report: 80
            // employees".
            var scope = _activeOnly ? (_language == 0 ? " نشط" : " active") : "";
            UpdateStatus(_language == 0 ? $"تقرير {_scopeTotal} موظف{scope}" : $"Report: {_scopeTotal}{scope} employees", true);
        }

        private IEnumerable<DataRow> ScopedRows()
        {
            // A lazy query that re-reads _activeOnly and re-enumerates every row each time it is
            // used. RenderBars and the print button call it once per section.
            return _allData.Rows.Cast<DataRow>().Where(r => !_activeOnly || IsActive(r));
        }

        // رسم الأشرطة حسب مجال التقرير المختار
        private void RenderBars()
        {
            // Departments are always drawn. Blank names are collected under the localized "no
            // department" label.
            BuildBars(spDeptBars, GroupBy("dept_name", _language == 0 ? "بدون قسم" : "No Department"));

            // المشروع: الشريحة تظهر فقط إذا توجد بيانات مشاريع داخل المجال المحدد
            bool anyProject = ScopedRows().Any(r => !string.IsNullOrWhiteSpace(r["project_name"]?.ToString()));
            // The project section is shown only if at least one scoped row has a project name.
            // Otherwise its panel is left as it is and the whole section is collapsed.
            if (anyProject)
                BuildBars(spProjectBars, GroupBy("project_name", _language == 0 ? "بدون مشروع" : "No Project"));
            borderProjectSection.Visibility = anyProject ? Visibility.Visible : Visibility.Collapsed;

            // Grouped before the check so that blank locations fall under "No Location". The
            // section is still hidden when no scoped row has any location.
            var branches = GroupBy("branch_name", _language == 0 ? "بدون موقع" : "No Location");
            if (ScopedRows().Any(r => !string.IsNullOrWhiteSpace(r["branch_name"]?.ToString())))
            {
                BuildBars(spBranchBars, branches);
                borderBranchSection.Visibility = Visibility.Visible;
            }
            else
                borderBranchSection.Visibility = Visibility.Collapsed;

            BuildBars(spNatBars, GroupBy("nat_name", _language == 0 ? "غير محدد" : "Unspecified"));
            BuildBars(spJobBars, GroupBy("job_name", _language == 0 ? "غير محدد" : "Unspecified"));

            // الشركة الفرعية: تظهر فقط إذا توجد بيانات بين الموظفين (نفس منطق موقع العمل)
            var subs = GroupBy("sub_name", "");
            // The subsidiary grouping uses "" as its no-group label, so every blank name falls
            // into a single "" group that is removed here. Its total row can therefore be lower
            // than the scope total.
            subs.RemoveAll(x => string.IsNullOrEmpty(x.name));
            if (subs.Count > 0)
            {
                BuildBars(spSubBars, subs);
                borderSubSection.Visibility = Visibility.Visible;
            }
            else
                borderSubSection.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns one decimal place, for example part 3 of total 8 gives "37.5%". A zero or
        /// negative total gives "0%" instead of dividing by zero.
        /// </summary>
        private string Pct(int part, int total) => total > 0 ? $"{(part * 100.0 / total):F1}%" : "0%";

        // عمود نشط عندما تكون قيمته غير NULL ومفعّلة
        private static bool IsActive(DataRow r) => r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]);

        // سطر الذكور/الإناث مع ما لا ينطبق عليه الجنس (بطاقات KPI)
        private string GenderLine(int male, int female, int other)
        {
            // Uses the current label texts, so the line follows the page language. Example
            // (English): "Male 30 · Female 18 · Unspecified 2".
            var s = $"{lblKpiMale.Text} {male} · {lblKpiFemale.Text} {female}";
            if (other > 0)
                s += $" · {(_language == 0 ? "غير محدد" : "Unspecified")} {other}";
            return s;
        }

        // تفصيل الذكور/الإناث داخل العمود: عندما الموظفون النشطون فقط تكفي قيمة واحدة (لا حاجة لفصل النشط/غير النشط)
        private string DetailLine(HeadGroup g)
        {
            // In all mode the line shows an active part and an inactive part. In active-only mode
            // the scoped rows have no inactive counts, so only the active part is shown.
            if (!_activeOnly)
                return $"{lblKpiActive.Text}: {GenderLine(g.actM, g.actF, g.actO)}   |   {lblKpiInactive.Text}: {GenderLine(g.inM, g.inF, g.inO)}";
            return $"{lblKpiActive.Text}: " + GenderLine(g.actM, g.actF, g.actO);
        }

        // الصف العام ليعكس ما سيظهر في الشريط (نشطون فقط بشكل افتراضي / الجميع إذا ألغي الخيار)
        private HeadGroup TotalOf(IEnumerable<HeadGroup> items)
        {
            // The total group is named by language, and its counters are the sum of the listed
            // groups. ScopedRows already filtered those groups, so the total matches what is
            // shown.
            var tot = new HeadGroup { name = _language == 0 ? "الإجمالي" : "Total" };
            foreach (var g in items) tot.Add(g);
            return tot;
        }

        /// <summary>
        /// Groups the scoped rows by a text column. Whitespace-only or empty values are merged
        /// under noGroup. The result is sorted by count, largest first.
        /// </summary>
        private List<HeadGroup> GroupBy(string col, string noGroup)
        {
            var dict = new Dictionary<string, HeadGroup>();
            foreach (DataRow r in ScopedRows())
            {
                string cat = r[col]?.ToString() ?? "";
                if (string.IsNullOrWhiteSpace(cat)) cat = noGroup;
                // Creates the bucket the first time a category appears. The out variable then
                // refers to the same instance stored in the dictionary, so later rows add into it.
                if (!dict.TryGetValue(cat, out var g)) dict[cat] = g = new HeadGroup { name = cat };
                g.Add(IsActive(r), r["gender"]?.ToString() ?? "");
            }
            return dict.Values.OrderByDescending(x => x.count).ToList();
        }

        // ===== بناء الأشرطة — 3 أعمدة: [الاسم][الشريط][العدد والنسبة]، وسطر ثانٍ للتفصيل إذا "عرض الذكور والإناث" مفعّل =====
        private Grid NewBarRow(Thickness margin)
        {
            // Three columns: a fixed label column, a star-sized bar column that takes the
            // remaining width, and the count column of width CountColumnWidth.
            var g = new Grid { Margin = margin };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(CountColumnWidth) });
            return g;
        }

        // سطر التفصيل (يُضاف فقط عند تفعيل _showDetails)
        private void AddDetailLine(Grid row, HeadGroup g)
        {
            // Without the two row definitions the grid has one implicit row, and the label, bar
            // and count sit in it. The definitions are added only when a detail line will occupy
            // row 1.
            if (!_showDetails) return;
            row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // صف الشريط/العدد
            row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // صف التفصيل
            var detail = new TextBlock { Text = DetailLine(g), FontSize = 11, Foreground = TB(_isDarkMode ? "#94A3B8" : "#64748B"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
            // The detail text spans all three columns under the bar and wraps if it is longer than
            // the row.
            Grid.SetRow(detail, 1); Grid.SetColumnSpan(detail, 3);
            row.Children.Add(detail);
        }

        /// <summary>
        /// Rebuilds the panel from scratch: one row per group in the given order, then a total row
        /// inside a top-bordered container, or a "No data" line when the list is empty.
        /// </summary>
        private void BuildBars(StackPanel panel, List<HeadGroup> data)
        {
            panel.Children.Clear();
            // Bar lengths are relative to the largest group, not to the scope total. An empty list
            // uses 1 so that Max is never called on an empty sequence.
            int max = data.Count > 0 ? data.Max(d => d.count) : 1;
            int ci = 0;
            foreach (var item in data)
            {
                string? cat = item.name;
                int val = item.count;
                // ci advances once per row, so colours follow the sorted order of the groups.
                string color = _colors[ci % _colors.Length]; ci++;

                var row = NewBarRow(new Thickness(0, 0, 0, 6));

                var lbl = new TextBlock { Text = cat, FontSize = 12, Foreground = TB(_isDarkMode ? "#CBD5E1" : "#475569"), VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, ToolTip = cat };
                Grid.SetColumn(lbl, 0); row.Children.Add(lbl);

                // Example: the largest group has 40 and this one 10, so pct = 0.25. In a 400-pixel
                // container the fill is 100 pixels wide.
                double pct = max > 0 ? (double)val / max : 0;
                var container = new Border
                {
                    Background = TB(_isDarkMode ? "#334155" : "#F1F5F9"),
                    CornerRadius = new CornerRadius(4), Height = 20,
                    Margin = new Thickness(8, 0, 8, 0)
                };
                var fill = new Border
                {
                    Background = TB(color), CornerRadius = new CornerRadius(4),
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                container.Child = fill;
                Grid.SetColumn(container, 1); row.Children.Add(container);

                // ActualWidth is 0 until layout runs. The width is therefore set when the fill
                // loads and set again whenever the container resizes, keeping the bar
                // proportional.
                fill.Loaded += (s, e) => fill.Width = container.ActualWidth * pct;
                container.SizeChanged += (s, e) => fill.Width = container.ActualWidth * pct;

                var val12 = new TextBlock { FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = TB(color), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
                // The text after the count is the share of the scope total, which is different
                // from the bar length relative to the largest group.
                val12.Text = $"{val} ({Pct(val, _scopeTotal)})";
                Grid.SetColumn(val12, 2); row.Children.Add(val12);
                AddDetailLine(row, item);

                panel.Children.Add(row);
            }

            // صف إجمالي يعرض مجموع كل الشرائح أعلاه (بنفس التفصيل إذا مفعّل — يجمع النشطين وغير النشطين × الجنس)
            if (data.Count > 0)
            {
                // The total row has no bar. Its count is the sum of the groups above, and the same
                // detail line is added when details are on.
                var tot = TotalOf(data);

                var totalRow = NewBarRow(new Thickness(0));
                var totalBrush = TB(_isDarkMode ? "#E2E8F0" : "#1E293B");

                var totalLbl = new TextBlock { Text = tot.name, FontSize = 12, FontWeight = FontWeights.Bold, Foreground = totalBrush, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(totalLbl, 0); totalRow.Children.Add(totalLbl);

                var totalVal = new TextBlock { Text = $"{tot.count} ({Pct(tot.count, _scopeTotal)})", FontSize = 12, FontWeight = FontWeights.Bold, Foreground = totalBrush, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
                Grid.SetColumn(totalVal, 2); totalRow.Children.Add(totalVal);
                AddDetailLine(totalRow, tot);

                // فاصل خفيف + نص بارز بين الشرائح وصف الإجمالي
                panel.Children.Add(new Border
                {
                    BorderBrush = TB(_isDarkMode ? "#334155" : "#E2E8F0"),
                    BorderThickness = new Thickness(0, 1, 0, 0),
                    Padding = new Thickness(0, 6, 0, 0),
                    Margin = new Thickness(0, 4, 0, 0),
                    Child = totalRow
                });
            }

            // An empty group list skips the total row and shows a localized "No data" line
            // instead.
            if (data.Count == 0)
            {
                panel.Children.Add(new TextBlock { Text = _language == 0 ? "لا توجد بيانات" : "No data", FontSize = 13, Foreground = TB("#94A3B8"), Margin = new Thickness(0, 5, 0, 0) });
            }
        }

        // ===== زر طباعة =====
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing is refused when no employee is in the current scope.
                if (_allData == null || _scopeTotal == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // The report header, columns and rows are handed to the print preview through
                // static fields on App, all of which are set before the preview window is created.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblKpiTotal.Text}: {txtKpiTotal.Text} | {lblKpiActive.Text}: {txtKpiActive.Text} | {lblKpiInactive.Text}: {txtKpiInactive.Text}";
                App.rep_sub_hed2 = $"{lblKpiMale.Text}: {txtKpiMale.Text} | {lblKpiFemale.Text}: {txtKpiFemale.Text}" + (_activeOnly ? $" | {chkActiveOnly.Content}" : "");
                // The third subheading reuses DetailLine on the all-employee _overall group. In
                // active-only mode this shows only the active gender split.
                App.rep_sub_hed3 = DetailLine(_overall);
                App.rep_sub_hed4 = "";

                // 3 أعمدة تطابق الشاشة: التصنيف • الاسم • العدد
                // عند تفعيل "عرض الذكور والإناث" تضاف أعمدة الذكور/الإناث
                int colCount = _showDetails ? (_activeOnly ? 5 : 7) : 3;
                // colCount is 3 without details, 5 with details in active-only mode (active male
                // and active female), and 7 with details in all mode (adding inactive male and
                // inactive female).
                for (int i = 1; i <= colCount; i++) App.rep_cols_h[i] = 0;
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                var colCat = _language == 0 ? "الفئة" : "Category";
                var colName = _language == 0 ? "الاسم" : "Name";
                var colCount2 = _language == 0 ? "العدد" : "Count";
                App.rep_cols[1] = colCat;
                App.rep_cols[2] = colName;
                App.rep_cols[3] = colCount2;
                // Each branch assigns relative widths to the columns it uses. Wider category and
                // name columns are given when fewer columns are printed.
                if (_showDetails && _activeOnly)
                {
                    App.rep_cols[4] = lblKpiActive.Text + " - " + lblKpiMale.Text;
                    App.rep_cols[5] = lblKpiActive.Text + " - " + lblKpiFemale.Text;
                    App.rep_cols_w[1] = 4; App.rep_cols_w[2] = 8; App.rep_cols_w[3] = 4;
                    App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2;
                }
                else if (_showDetails)
                {
                    App.rep_cols[4] = lblKpiActive.Text + " - " + lblKpiMale.Text;
                    App.rep_cols[5] = lblKpiActive.Text + " - " + lblKpiFemale.Text;
                    App.rep_cols[6] = lblKpiInactive.Text + " - " + lblKpiMale.Text;
                    App.rep_cols[7] = lblKpiInactive.Text + " - " + lblKpiFemale.Text;
                    App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 3;
                    App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2;
                }
                else
                { App.rep_cols_w[1] = 5; App.rep_cols_w[2] = 11; App.rep_cols_w[3] = 4; }
                // Resets every column after the used ones, up to 26, with the -10 height value and
                // zero width.
                for (int i = colCount + 1; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                var printData = new List<(string cat, HeadGroup item)>();
                // Adds a section's groups tagged with the section title, then that section's total
                // row. An empty section adds nothing, not even a total.
                void AddSection(string cat, List<HeadGroup> items) { foreach (var it in items) printData.Add((cat, it)); if (items.Count > 0) printData.Add((cat, TotalOf(items))); }
                AddSection(lblSecDept.Text, GroupBy("dept_name", _language == 0 ? "بدون قسم" : "No Dept"));
                // Projects and locations are printed only if the last RenderBars showed their
                // sections, so the printout matches the screen.
                if (borderProjectSection.Visibility == Visibility.Visible) AddSection(lblSecProject.Text, GroupBy("project_name", _language == 0 ? "بدون مشروع" : "No Project"));
                // Subsidiaries are regrouped here with the same blank-name removal as in
                // RenderBars, so this section appears only when some scoped row has a subsidiary.
                var subs = GroupBy("sub_name", ""); subs.RemoveAll(x => string.IsNullOrEmpty(x.name));
                if (subs.Count > 0) AddSection(lblSecSub.Text, subs);
                if (borderBranchSection.Visibility == Visibility.Visible) AddSection(lblSecBranch.Text, GroupBy("branch_name", _language == 0 ? "بدون موقع" : "No Location"));
                AddSection(lblSecNat.Text, GroupBy("nat_name", _language == 0 ? "غير محدد" : "N/A"));
                AddSection(lblSecJob.Text, GroupBy("job_name", _language == 0 ? "غير محدد" : "N/A"));

                // Every data column array gets one slot more than the number of printed rows. Rows
                // fill indices 0 to printData.Count − 1, and the rest of each array stays null.
                int cs = printData.Count + 1;
                App.data1 = new string[cs]; App.data2 = new string[cs]; App.data3 = new string[cs]; App.data4 = new string[cs]; App.data5 = new string[cs];
                App.data6 = new string[cs]; App.data7 = new string[cs]; App.data8 = new string[cs]; App.data9 = new string[cs]; App.data10 = new string[cs];
                App.data11 = new string[cs]; App.data12 = new string[cs]; App.data13 = new string[cs]; App.data14 = new string[cs]; App.data15 = new string[cs];
                App.data16 = new string[cs]; App.data17 = new string[cs]; App.data18 = new string[cs]; App.data19 = new string[cs]; App.data20 = new string[cs];
                App.data21 = new string[cs]; App.data22 = new string[cs]; App.data23 = new string[cs]; App.data24 = new string[cs]; App.data25 = new string[cs]; App.data26 = new string[cs];
                App.datasignature1 = new string[cs]; App.datasignature2 = new string[cs]; App.datasignature3 = new string[cs]; App.datasignature4 = new string[cs]; App.datasignature5 = new string[cs];
                App.datasignature6 = new string[cs]; App.datasignature7 = new string[cs]; App.datasignature8 = new string[cs]; App.datasignature9 = new string[cs]; App.datasignature10 = new string[cs];
                App.datasignature11 = new string[cs]; App.datasignature12 = new string[cs]; App.datasignature13 = new string[cs]; App.datasignature14 = new string[cs];
                App.datalast1 = new string[cs]; App.datalast2 = new string[cs]; App.datalast3 = new string[cs]; App.datalast4 = new string[cs]; App.datalast5 = new string[cs];
                App.datalast6 = new string[cs]; App.datalast7 = new string[cs]; App.datalast8 = new string[cs]; App.datalast9 = new string[cs]; App.datalast10 = new string[cs];
                App.datalast11 = new string[cs]; App.datalast12 = new string[cs]; App.datalast13 = new string[cs]; App.datalast14 = new string[cs];
                App.data_back_color = new System.Drawing.Color[cs]; App.data_Fore_color = new System.Drawing.Color[cs];

                // Row i of the printout is category in data1, group name in data2, and "count
                // (percent of scope total)" in data3.
                for (int i = 0; i < printData.Count; i++)
                {
                    var item = printData[i].item;
                    App.data1[i] = printData[i].cat;
                    App.data2[i] = item.name;
                    App.data3[i] = $"{item.count} ({Pct(item.count, _scopeTotal)})";
                    // Gender columns are filled only when details are on, and the inactive ones
                    // only in all mode, matching the colCount chosen above.
                    if (_showDetails)
                    {
                        App.data4[i] = item.actM.ToString(); App.data5[i] = item.actF.ToString();
                        if (!_activeOnly) { App.data6[i] = item.inM.ToString(); App.data7[i] = item.inF.ToString(); }
                    }
                }
                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes, so the App report fields are not
                // changed by this page while the preview is open.
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window is owned by the page's window and gets the current language and
            // theme before it is shown modally.
            var w = new Windows.HeadcountHelpWindow(_language) { Owner = Window.GetWindow(this) };
            w.ApplyTheme(_isDarkMode);
            w.ShowDialog();
        }

        /// <summary>
        /// Only hides the page. Its data and controls stay in memory and reappear as they were when
        /// it is made visible again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;

        // إغلاق الصفحة: عبر CloseCurrentPage في النافذة الرئيسية إن أمكن، وإلا تفريغ ContentControl الأب
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the main desktop window the page closes through that window. Otherwise it
            // detaches itself by clearing a parent ContentControl, and it does nothing when
            // neither is present.
            if (Window.GetWindow(this) is desktop dsk) { dsk.CloseCurrentPage(); return; }
            if (this.Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Any exception from the toast is swallowed, so the status text and indicator below
            // are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Parses a hex colour string and creates a new brush on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the mode for later bar rendering and swaps the brushes in this control's
            // resources. Bars that were already drawn keep their old colours until the next
            // RenderBars.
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
            // Language 0 sets right-to-left flow and Arabic texts, and every other value sets
            // left-to-right flow and English texts. The section and KPI labels set here are reused
            // in bar details and print headers.
            if (_language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير القوى العاملة";
                txtPageSubtitle.Text = "إحصائيات شاملة عن الموظفين";
                lblKpiTotal.Text = "إجمالي الموظفين"; lblKpiActive.Text = "نشط"; lblKpiInactive.Text = "غير نشط";
                lblKpiMale.Text = "ذكور"; lblKpiFemale.Text = "إناث";
                chkDetails.Content = "عرض الذكور والإناث حسب الحالة";
                chkActiveOnly.Content = "النشطون فقط";
                lblSecDept.Text = "حسب القسم"; lblSecProject.Text = "حسب المشروع"; lblSecSub.Text = "حسب الشركة الفرعية"; lblSecBranch.Text = "حسب موقع العمل";
                lblSecNat.Text = "حسب الجنسية"; lblSecJob.Text = "حسب المسمى الوظيفي";
                txtStatus.Text = "جاهز";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Headcount Report";
                txtPageSubtitle.Text = "Comprehensive employee statistics";
                lblKpiTotal.Text = "Total Employees"; lblKpiActive.Text = "Active"; lblKpiInactive.Text = "Inactive";
                lblKpiMale.Text = "Male"; lblKpiFemale.Text = "Female";
                chkDetails.Content = "Show Male/Female by Status";
                chkActiveOnly.Content = "Active only";
                lblSecDept.Text = "By Department"; lblSecProject.Text = "By Project"; lblSecSub.Text = "By Subsidiary"; lblSecBranch.Text = "By Work Location";
                lblSecNat.Text = "By Nationality"; lblSecJob.Text = "By Job Title";
                txtStatus.Text = "Ready";
            }
        }
    }
}
