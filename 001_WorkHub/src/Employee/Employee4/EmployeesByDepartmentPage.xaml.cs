/*
 * Shows every employee grouped by department as collapsible sections, with stat cards, a search
 * box and company and department filters. The constructor checks report access, applies language
 * and theme, fills the company filter and then calls LoadData, which queries employees once into
 * _allEmps. Search and filter changes do not query again: they re-run BuildDepartmentGroups over
 * that in-memory list through GetFiltered. The stat cards from UpdateStats always describe the
 * whole loaded list, whatever the filters. Printing copies the currently filtered rows into static
 * App report fields and then opens a print preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Employee.Employee2;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee4
{
    public partial class EmployeesByDepartmentPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic labels, Arabic name columns and right-to-left layout; any other value
        /// selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Cache of every row from the last LoadData. Views, stats, the department list and
        /// printing are all derived from it.
        /// </summary>
        private List<DeptEmpRow> _allEmps = new();
        /// <summary>
        /// Mirrors the expanders placed in spDepartments and is rebuilt with them, so Expand All
        /// and Collapse All only touch the groups currently shown.
        /// </summary>
        private List<Expander> _expanders = new();
        /// <summary>
        /// "All" means no company filter; any other value is compared to a row's subsidiary_id
        /// code.
        /// </summary>
        private string _filterSubsidiary = "All";
        // 1A: قسم محدد من القائمة المنسدلة (فارغ = الكل)
        private string _filterDept = "";
        /// <summary>
        /// Set while code changes the department combo, so DeptFilter_Changed ignores the selection
        /// events raised by that refill.
        /// </summary>
        private bool _fillingDeptFilter;

        public EmployeesByDepartmentPage()
        {
            InitializeComponent();

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If the gate refuses, construction stops here, so no language, theme, filters or data
            // are applied.
            if (!PermissionGate.RequireReportAccess(this, "employees", true)) return;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadSubsidiaryFilter();
            LoadData();
            // Button permissions are applied on Loaded, once the button elements are in the visual
            // tree.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        // ========== LOAD SUBSIDIARY FILTER ==========
        private void LoadSubsidiaryFilter()
        {
            try
            {
                // Uses the Arabic name column for language 0; in the query, ISNULL falls back to
                // aname when the chosen column is null.
                string nameCol = _language == 0 ? "aname" : "ename";
                // Keeps active companies whose is_deleted is not 1 or true; a null is_deleted
                // counts as '0'. Rows are ordered by sort_order, then by name.
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT code, ISNULL(" + nameCol + ", aname) AS Name FROM subsidiaries WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND is_active=1 ORDER BY sort_order, " + nameCol);
                // The combo is made visible only when at least one company is returned. Its first
                // item, "All", matches the default value of _filterSubsidiary.
                if (dt.Rows.Count >= 1)
                {
                    var items = new List<object>();
                    items.Add(new LookupOption { Id = "All", Name = _language == 0 ? "— كل الشركات —" : "— All Companies —" });
                    foreach (System.Data.DataRow r in dt.Rows)
                        items.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["Name"]?.ToString() ?? "" });
                    cmbFilterSubsidiary.DisplayMemberPath = "Name";
                    cmbFilterSubsidiary.SelectedValuePath = "Id";
                    cmbFilterSubsidiary.ItemsSource = items;
                    // Selecting index 0 raises SubsidiaryFilter_Changed, but inside the
                    // constructor IsLoaded is still false, so that event is ignored.
                    cmbFilterSubsidiary.SelectedIndex = 0;
                    cmbFilterSubsidiary.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        private void SubsidiaryFilter_Changed(object s, SelectionChangedEventArgs e)
        {
            // The IsLoaded check skips events raised while the constructor fills the combo. A null
            // selection falls back to "All".
            if (IsLoaded) { _filterSubsidiary = cmbFilterSubsidiary.SelectedValue?.ToString() ?? "All"; BuildDepartmentGroups(CurrentSearch()); }
        }

        /// <summary>
        /// Trims and lowercases the search text; GetFiltered compares it against lowercased name,
        /// code and department, and against mobile as stored.
        /// </summary>
        private string CurrentSearch() => txtSearch.Text?.Trim().ToLower() ?? "";

        // تعبئة قائمة الأقسام المنسدلة من الأقسام المعروفة في الصفحة
        private void LoadDeptFilter()
        {
            // The guard is raised before ItemsSource and SelectedIndex change, because both can
            // raise DeptFilter_Changed.
            _fillingDeptFilter = true;
            try
            {
                var items = new List<LookupOption>();
                items.Add(new LookupOption { Id = "", Name = _language == 0 ? "— كل الأقسام —" : "— All Departments —" });
                // Departments come from the loaded rows, so the placeholder name for employees
                // without a department appears here too. The names are distinct and sorted
                // alphabetically.
                foreach (var d in _allEmps.Select(e => e.dept_name).Distinct().OrderBy(n => n))
                    items.Add(new LookupOption { Id = d, Name = d });
                cmbFilterDept.DisplayMemberPath = "Name";
                cmbFilterDept.SelectedValuePath = "Id";
                cmbFilterDept.ItemsSource = items;
                // Restores the previous choice after a reload. If "Sales" was selected and now
                // sits at index 3, idx is 3. If Sales is gone, FindIndex returns -1, Math.Max
                // turns it into 0, and the next line clears the filter.
                int idx = _filterDept.Length == 0 ? 0 : Math.Max(0, items.FindIndex(i => (string)i.Id == _filterDept));
                if (idx == 0) _filterDept = "";
                cmbFilterDept.SelectedIndex = idx;
            }
            finally { _fillingDeptFilter = false; }
        }

        private void DeptFilter_Changed(object s, SelectionChangedEventArgs e)
        {
            // Ignores events raised during construction and during LoadDeptFilter refills.
            if (!IsLoaded || _fillingDeptFilter) return;
            // The "All Departments" item has the Id "", and an empty value turns the department
            // filter off.
            _filterDept = cmbFilterDept.SelectedValue?.ToString() ?? "";
            BuildDepartmentGroups(CurrentSearch());
        }

        // GetFiltered: يطبق البحث + القسم المحدد + الشركة في آن واحد
        private List<DeptEmpRow> GetFiltered(string search)
        {
            // The filters combine as AND: each Where narrows the result of the one before it.
            IEnumerable<DeptEmpRow> f = _allEmps;
            // Substring match on any of the four fields. For example, "12" matches the code
            // "e120", a mobile number containing 12, or a department name containing 12.
            if (!string.IsNullOrEmpty(search))
                f = f.Where(e => e.full_name.ToLower().Contains(search) || e.emp_code.ToLower().Contains(search) || e.mobile.Contains(search) || e.dept_name.ToLower().Contains(search));
            // Exact match on the displayed department name, including the "No Department"
            // placeholder.
            if (_filterDept.Length > 0)
                f = f.Where(e => e.dept_name == _filterDept);
            if (_filterSubsidiary != "All")
                f = f.Where(e => e.subsidiary_id == _filterSubsidiary);
            // Materialized so that callers can count and regroup the result without running the
            // filters again.
            return f.ToList();
        }

        // ========== DATA LOADING ==========
        private void LoadData()
        {
            try
            {
                // Column names are chosen by language; otherDeptName is the other language's
                // column and is used as a fallback for the department name.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string deptName = _language == 0 ? "aname" : "ename";
                string jobName = _language == 0 ? "aname" : "ename";
                string otherDeptName = _language == 0 ? "ename" : "aname";

                // LEFT JOINs keep employees with no job title or department. dept_name takes the
                // trimmed name in the chosen language, then the trimmed other-language name, then
                // ''. NULLIF makes blank names count as missing. Rows are ordered by department,
                // then by employee name.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT e.Id, e.emp_code, e.{nameCol} as full_name, e.mobile, e.is_active, e.dept_id,
                    ISNULL(j.{jobName},'') as job_title, COALESCE(NULLIF(LTRIM(RTRIM(d.{deptName})),''), NULLIF(LTRIM(RTRIM(d.{otherDeptName})),''), '') as dept_name, ISNULL(e.subsidiary_id,'') as subsidiary_id
                    FROM employees e LEFT JOIN job_titles j ON e.job_title_id=j.code LEFT JOIN departments d ON e.dept_id=d.code
                    ORDER BY d.{deptName}, e.{nameCol}");

                // A fresh list replaces the old one, so a refresh drops rows that no longer exist
                // in the database.
                _allEmps = new List<DeptEmpRow>();
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    // A null is_active is treated as inactive.
                    bool isActive = row["is_active"] != DBNull.Value && Convert.ToBoolean(row["is_active"]);
                    string name = row["full_name"]?.ToString() ?? "";
                    string dName = row["dept_name"]?.ToString() ?? "";

                    // Display values are precomputed per row: initials, a localized department
                    // placeholder with the no_dept flag, status text and badge brushes.
                    _allEmps.Add(new DeptEmpRow
                    {
                        Id = Convert.ToInt32(row["Id"]),
                        emp_code = row["emp_code"]?.ToString() ?? "",
                        full_name = name,
                        initials = GetInitials(name),
                        job_title = row["job_title"]?.ToString() ?? "",
                        mobile = row["mobile"]?.ToString() ?? "—",
                        is_active = isActive,
                        dept_code = row["dept_id"]?.ToString() ?? "",
                        dept_name = dName.Length > 0 ? dName : (_language == 0 ? "بدون قسم" : "No Department"),
                        // 1C: تمييز صريح للموظف غير المُعيّن لأي قسم
                        no_dept = dName.Length == 0,
                        subsidiary_id = row["subsidiary_id"]?.ToString() ?? "",
                        status_text = isActive ? (_language == 0 ? "نشط" : "Active") : (_language == 0 ? "غير نشط" : "Inactive"),
                        status_bg = TB(isActive ? "#DCFCE7" : "#FEE2E2"),
                        status_fg = TB(isActive ? "#166534" : "#991B1B")
                    });
                }

                // LoadDeptFilter must run before the build, so a surviving department choice is
                // restored first. UpdateStats reads only _allEmps, so its position does not depend
                // on the filters.
                LoadDeptFilter();
                UpdateStats();
                BuildDepartmentGroups(CurrentSearch());
                // This count covers all loaded rows, inactive ones included.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allEmps.Count} موظف" : $"Loaded {_allEmps.Count} employees", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateStats()
        {
            if (_allEmps == null) return;

            // Groups by display name, so all unassigned employees form one group and count as one
            // department in deptCount.
            var groups = _allEmps.GroupBy(e => e.dept_name).ToList();
            int allCount = _allEmps.Count;           // الكل شامل غير النشطين
            int deptCount = groups.Count;            // عدد الأقسام/المجموعات الكلي

            // The Active Employees card and txtTotalCount show only active staff; the line below
            // gives the total including inactive staff.
            int active = _allEmps.Count(e => e.is_active);

            // بطاقة "الموظفون النشطون" = عدد النشطين في كل البيانات المحمّلة
            txtStatTotal.Text = active.ToString();
            txtStatDepts.Text = deptCount.ToString();
            txtTotalCount.Text = active.ToString();

            txtStatAllIncl.Text = (_language == 0) ? $"الإجمالي شامل غير النشطين: {allCount}" : $"Total incl. inactive: {allCount}";

            // أكبر/أصغر قسم حسب عدد الموظفين المحمّلين في كل قسم
            ShowDeptExtreme(true, txtStatLargest, txtStatLargestDept);
            // Largest and smallest are computed by the same routine; the first argument chooses
            // max or min.
            ShowDeptExtreme(false, txtStatSmallest, txtStatSmallestDept);
        }

        // يعرض العدد الأقصى أو الأدنى للموظفين عبر كل الأقسام (دون الموظفين بلا قسم)
        private void ShowDeptExtreme(bool largest, TextBlock countText, TextBlock nameText)
        {
            // Leaves out unassigned employees so the placeholder group can never be reported.
            // Inactive employees still count toward a department's size.
            var comps = _allEmps
                .Where(e => !e.no_dept)
                .GroupBy(e => e.dept_name)
                .Select(g => new { Name = g.Key, Count = g.Count() })
                .ToList();
            // When every employee lacks a department, or none are loaded, the card shows 0 and a
            // dash and has no tooltip.
            if (comps.Count == 0) { countText.Text = "0"; nameText.Text = "—"; nameText.ToolTip = null; return; }

            // Ties are kept. With Sales 5, HR 2 and IT 2, the smallest target is 2, the names are
            // [HR, IT], and the card shows "HR +1" with both names in the tooltip.
            int target = largest ? comps.Max(g => g.Count) : comps.Min(g => g.Count);
            var names = comps.Where(g => g.Count == target).Select(g => g.Name).OrderBy(n => n).ToList();
            countText.Text = target.ToString();
            nameText.Text = names.Count > 1 ? $"{names[0]} +{names.Count - 1}" : names[0];
            // Uses the Arabic comma as the separator when the language is 0.
            nameText.ToolTip = string.Join(_language == 0 ? "، " : ", ", names);
        }

        // ========== GROUPING ==========
        private void BuildDepartmentGroups(string search)
        {
            // Rebuilds the whole tree on every call, so groups the user collapsed come back
            // expanded.
            spDepartments.Children.Clear();
            _expanders.Clear();
            if (_allEmps == null) return;

            var filtered = GetFiltered(search);
            // Groups are built from the filtered rows only and are ordered alphabetically by
            // department name.
            var depts = filtered.GroupBy(e => e.dept_name).OrderBy(g => g.Key).ToList();
            int total = 0;
            // The palette cycles through ci modulo 10, so the 11th group reuses the first color.
            string[] colors = { "#4F46E5", "#6366F1", "#7C3AED", "#8B5CF6", "#A78BFA", "#6D28D9", "#5B21B6", "#4338CA", "#3730A3", "#312E81" };
            int ci = 0;

            foreach (var dept in depts)
            {
                string color = colors[ci % colors.Length]; ci++;
                var expander = new Expander { IsExpanded = true, Margin = new Thickness(0, 0, 0, 8) };

                var header = new Border { Background = TB(color), CornerRadius = new CornerRadius(10), Padding = new Thickness(15, 10, 15, 10) };
                var headGrid = new Grid();
                headGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                headGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var icon = new TextBlock { Text = "🏢", FontSize = 16, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
                Grid.SetColumn(icon, 0); headGrid.Children.Add(icon);

                var name = new TextBlock { Text = dept.Key, FontSize = 15, FontWeight = FontWeights.SemiBold, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(name, 1); headGrid.Children.Add(name);

                // The count badge is white at alpha 80 out of 255, which lets the group color show
                // through.
                var countBorder = new Border { Background = new SolidColorBrush(Color.FromArgb(80, 255, 255, 255)), CornerRadius = new CornerRadius(10), Padding = new Thickness(10, 3, 10, 3) };
                countBorder.Child = new TextBlock { Text = dept.Count().ToString(), FontSize = 13, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
                Grid.SetColumn(countBorder, 2); headGrid.Children.Add(countBorder);

                header.Child = headGrid;
                expander.Header = header;

                // The content background reads _isDarkMode at build time, so existing groups take
                // a new theme only on the next rebuild.
                var content = new Border { Background = TB(_isDarkMode ? "#1E293B" : "#FFFFFF"), CornerRadius = new CornerRadius(0, 0, 10, 10), Padding = new Thickness(8) };
                content.Effect = new System.Windows.Media.Effects.DropShadowEffect { ShadowDepth = 1, BlurRadius = 4, Opacity = 0.06 };

                // Each row uses EmpRowTemplate with a DeptEmpRow as its DataContext; EmpRow_Click
                // relies on that to find the clicked employee.
                var empList = new ItemsControl
                {
                    ItemTemplate = (DataTemplate)Resources["EmpRowTemplate"],
                    ItemsSource = dept.ToList()
                };
                content.Child = empList;

                expander.Content = content;
                spDepartments.Children.Add(expander);
                _expanders.Add(expander);
                // Sums the filtered rows, so the summary below reflects the current filters.
                total += dept.Count();
            }

            // Summary text: filtered employees and the number of groups shown.
            txtResultInfo.Text = _language == 0 ? $"{total} موظف في {depts.Count} قسم" : $"{total} employees in {depts.Count} departments";
        }

        /// <summary>
        /// Takes the first letters of the first and last space-separated words: "Ahmed Ali Hassan"
        /// gives "AH". A single word gives up to its first two letters, so "Omar" gives "OM" and
        /// "A" gives "A". A blank name gives "?".
        /// </summary>
        private string GetInitials(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "?";
            var p = name.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length >= 2) return $"{p[0][0]}{p[^1][0]}".ToUpper();
            return p[0].Substring(0, Math.Min(2, p[0].Length)).ToUpper();
        }

        // ========== EVENTS ==========
        private void TxtSearch_Changed(object s, TextChangedEventArgs e)
        {
            // The hint is shown only while the box is empty.
            txtSearchHint.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
            BuildDepartmentGroups(CurrentSearch());
        }

        /// <summary>
        /// Assigning Text raises TxtSearch_Changed, and resetting the company combo raises
        /// SubsidiaryFilter_Changed. The department reset is guarded, and the final call rebuilds
        /// with everything cleared.
        /// </summary>
        private void BtnClearSearch_Click(object s, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            _fillingDeptFilter = true;
            cmbFilterDept.SelectedIndex = 0; _filterDept = "";
            _fillingDeptFilter = false;
            cmbFilterSubsidiary.SelectedIndex = 0; _filterSubsidiary = "All";
            BuildDepartmentGroups("");
        }
        /// <summary>
        /// Both buttons affect only the expanders made by the last build.
        /// </summary>
        private void BtnExpandAll_Click(object s, RoutedEventArgs e) { foreach (var ex in _expanders) ex.IsExpanded = true; }
        private void BtnCollapseAll_Click(object s, RoutedEventArgs e) { foreach (var ex in _expanders) ex.IsExpanded = false; }
        /// <summary>
        /// Reloads from the database. The department choice is kept if it still exists, and the
        /// company filter is not reloaded.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadData(); }

        // فتح ملف موظف (ملف أفقي عريض — يُعرض بنافذة 1100×750)
        private void EmpRow_Click(object sender, MouseButtonEventArgs e)
        {
            // Only reacts when the sender is a template Border bound to a DeptEmpRow.
            if (sender is Border border && border.DataContext is DeptEmpRow emp)
            {
                try
                {
                    // The profile is looked up by employee code.
                    var pp = new EmployeeProfilePage(emp.emp_code);
                    var w = new Window { Title = _language == 0 ? "ملف الموظف" : "Employee Profile", Content = pp, Width = 1100, Height = 750, WindowStartupLocation = WindowStartupLocation.CenterScreen, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent, ResizeMode = ResizeMode.NoResize };
                    // Owner assignment is best effort; a failure still lets the window open
                    // centered on the screen.
                    try { var ow = Window.GetWindow(this); if (ow != null) w.Owner = ow; } catch { }
                    // Gives the page a reference to its hosting window through Tag.
                    pp.Tag = w;
                    // Modal: this handler does not return until the profile window closes.
                    w.ShowDialog();
                }
                catch (Exception ex) { msgs.Show((_language == 0 ? "خطأ: " : "Error: ") + ex.Message); }
            }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 1B: نطبع فقط المعروض حسب الفلترة الحالية (البحث + الشركة + القسم المحدد)
                var all = _allEmps == null ? new List<DeptEmpRow>() : GetFiltered(CurrentSearch());
                // Nothing matches the filters: shows a status message and opens no preview.
                if (all.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The filter line is printed only when filters dropped some rows, and it names the
                // selected department when there is one.
                string filterSummary = (all.Count != _allEmps.Count)
                    ? (_language == 0 ? $"المعروض حسب الفلتر: {all.Count}" : $"Filtered: {all.Count}") + (_filterDept.Length > 0 ? " | " + _filterDept : "")
                    : "";

                // Report settings live in static App fields that keep values between reports, so
                // each one used here is set or reset before filling.
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text;
                // Header lines copy the stat cards' current text, so the print shows the same
                // figures as the screen.
                App.rep_sub_hed1 = $"{lblStatTotal.Text}: {txtStatTotal.Text} | {txtStatAllIncl.Text} | {lblStatDepts.Text}: {txtStatDepts.Text}";
                App.rep_sub_hed2 = $"{lblStatLargest.Text}: {txtStatLargestDept.Text} ({txtStatLargest.Text}) | {lblStatSmallest.Text}: {txtStatSmallestDept.Text} ({txtStatSmallest.Text})";
                App.rep_sub_hed3 = filterSummary;
                App.rep_sub_hed4 = "";
                for (int c = 1; c <= 9; c++) App.rep_cols_w[c] = 0;
                for (int r = 0; r <= 20; r++) { App.ssrep_cols_w[r] = 0; App.ssrep_cols_h[r] = -30; App.srep_cols[r] = ""; }
                for (int x = 0; x <= 2; x++) { App.rep_cols_l[x] = 0; App.rep_cols_wl[x] = 0; App.rep_cols_l2[x] = 0; App.rep_cols_wl2[x] = 0; }
                for (int h = 1; h <= 5; h++) App.rep_cols_h[h] = 0;

                string cCode = _language == 0 ? "الكود" : "Code"; string cName = _language == 0 ? "الاسم" : "Name";
                string cDept = _language == 0 ? "القسم" : "Dept"; string cJob = _language == 0 ? "الوظيفة" : "Job";
                string cStatus = _language == 0 ? "الحالة" : "Status";

                App.rep_cols[1] = cCode; App.rep_cols[2] = cName; App.rep_cols[3] = cDept; App.rep_cols[4] = cJob; App.rep_cols[5] = cStatus;
                // Five columns with relative widths 2, 7, 4, 5 and 2; columns 6 to 26 get zero
                // width and are not printed.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 5; App.rep_cols_w[5] = 2;
                for (int h = 6; h <= 26; h++) { App.rep_cols_h[h] = -10; App.rep_cols_w[h] = 0; }

                // Every array gets one slot more than the row count: 12 rows give length 13, and
                // the loop below fills only indices 0 to 11.
                int n = all.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n];
                App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n]; App.data10 = new string[n];
                App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n];
                App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n];
                App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n];
                App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n];
                App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];

                // 1B: الطباعة مرتبة حسب الأقسام (القسم ثم الاسم) لتطابق الشاشة
                var printRows = all.OrderBy(emp => emp.dept_name).ThenBy(emp => emp.full_name).ToList();
                for (int i = 0; i < printRows.Count; i++)
                {
                    var emp = printRows[i];
                    App.data1[i] = emp.emp_code; App.data2[i] = emp.full_name; App.data3[i] = emp.dept_name;
                    App.data4[i] = emp.job_title; App.data5[i] = emp.status_text;
                }
                App.ReportName = txtPageTitle.Text;
                // The theme is applied before the modal preview opens.
                var pp = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pp.ApplyTheme(_isDarkMode);
                pp.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ========== HELP BUTTON ==========
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the current language and theme and is owned by this page's
            // window.
            var helpWin = new EmployeesByDeptHelpWindow(_language);
            helpWin.ApplyTheme(_isDarkMode);
            helpWin.Owner = Window.GetWindow(this);
            helpWin.ShowDialog();
        }
        /// <summary>
        /// Minimizing only collapses the control; its data and state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page is closed through that window; otherwise it
            // detaches itself from its ContentControl parent.
            var win = Window.GetWindow(this); if (win is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }
        /// <summary>
        /// A failing toast is ignored, so the status bar text and indicator still update.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444"); }
        /// <summary>
        /// Parses a hex string such as "#22C55E" into a new SolidColorBrush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        // ========== THEME ==========
        public void ApplyTheme(bool isDarkMode)
        {
            // Remembered so that group content built later uses the matching background.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Replaces the brushes stored under these keys in the control's Resources, along
                // with the main grid background.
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

        /// <summary>
        /// Sets layout direction and the fixed labels only; stat values and status messages are
        /// written elsewhere.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic uses right-to-left layout for the whole control.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "الموظفون حسب القسم";
                txtPageSubtitle.Text = "عرض هيكلي حسب الأقسام";
                lblStatTotal.Text = "الموظفون النشطون"; lblStatDepts.Text = "عدد الأقسام";
                lblStatLargest.Text = "أكبر قسم"; lblStatSmallest.Text = "أصغر قسم";
                txtSearchHint.Text = "بحث بالاسم أو الكود أو الجوال أو القسم";
                txtSearch.ToolTip = txtSearchHint.Text;
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employees By Department";
                txtPageSubtitle.Text = "Organizational view by department";
                lblStatTotal.Text = "Active Employees"; lblStatDepts.Text = "Departments";
                lblStatLargest.Text = "Largest Dept"; lblStatSmallest.Text = "Smallest Dept";
                txtSearchHint.Text = "Search by name, code, mobile or department";
                txtSearch.ToolTip = txtSearchHint.Text;
                txtStatus.Text = "Ready";
            }
        }
    }
}
