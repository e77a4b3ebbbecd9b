/*
 * Shows leave statistics for one department in a chosen year: per-employee request counts and
 * balances, six KPI totals, a breakdown by leave type and a summary by request status, with a
 * print export. The constructor checks report access, applies language and theme, then fills the
 * subsidiary, department and year pickers. Changing the department or year runs LoadData, which
 * queries the database, rebuilds _allEmps and the KPIs, and calls ApplyFilter to narrow rows by
 * the search text into _filtered. Both the employee grid and the print export read _filtered, and
 * printing copies it into static App report fields before opening the preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Leaves.Leaves4
{
    public partial class DepartmentLeavePage : UserControl, IThemeable
    {
        /// <summary>
        /// _language 0 selects the Arabic texts and Arabic name columns; any other value selects
        /// English. _hasSub and _deptHasSubCol must both be true, with a subsidiary chosen, before
        /// departments are filtered by company.
        /// </summary>
        private int _language; private bool _isDarkMode; private bool _hasSub; private bool _deptHasSubCol;
        /// <summary>
        /// Holds every active employee row of the selected department and year from the last
        /// LoadData; it is replaced on each load.
        /// </summary>
        private List<DeptEmpRow> _allEmps = new List<DeptEmpRow>();
        /// <summary>
        /// The subset of _allEmps matching the search box; it is the grid's source and the only
        /// data the print export uses.
        /// </summary>
        private List<DeptEmpRow> _filtered = new List<DeptEmpRow>();
        /// <summary>
        /// Empty means no company restriction on the department list.
        /// </summary>
        private string _filterSubsidiaryId = "";

        public DepartmentLeavePage()
        {
            InitializeComponent(); _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor stops here, so the texts, theme and pickers
            // are never set up.
            if (!PermissionGate.RequireReportAccess(this, "leaves", true)) return;
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            LoadSubsidiaries();
            LoadFilters();
        }

        // ══ Subsidiary ══
        private void LoadSubsidiaries()
        {
            var (options, showSub, hasSub) = SubsidiaryFilter.Load(_language);
            // The schema check below sets _deptHasSubCol only when the departments table has a
            // subsidiary_id column; if the query throws, the flag stays false and no company
            // filter is applied.
            _hasSub = hasSub;
            // Check if departments table has subsidiary_id column
            try { var c = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'"); _deptHasSubCol = c.Rows.Count > 0; } catch { }
            // Setting SelectedIndex raises CmbSubsidiary_Changed, but during construction IsLoaded
            // is false, so that handler does nothing and LoadFilters loads the departments
            // instead.
            cmbSubsidiary.ItemsSource = options; cmbSubsidiary.DisplayMemberPath = "Name"; cmbSubsidiary.SelectedValuePath = "Id"; cmbSubsidiary.SelectedIndex = 0;
            var v = showSub ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = v; cmbSubsidiary.Visibility = v;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }
        /// <summary>
        /// Ignored until the page is loaded; afterwards a null or non-string value becomes "",
        /// which lifts the company restriction before the departments are reloaded.
        /// </summary>
        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e) { if (!IsLoaded) return; _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? ""; LoadDepartments(); }

        private void LoadDepartments()
        {
            try
            {
                string nc = _language == 0 ? "aname" : "ename";
                // Rows with a NULL subsidiary_id stay in every company's list, and single quotes
                // in the id are doubled before it goes into the SQL text.
                string subFilter = _hasSub && _deptHasSubCol && !string.IsNullOrEmpty(_filterSubsidiaryId) ? $" AND (subsidiary_id = '{_filterSubsidiaryId.Replace("'","''")}' OR subsidiary_id IS NULL)" : "";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nc} as nm FROM departments WHERE is_active=1{subFilter} ORDER BY {nc}");
                // The first entry has an empty Id; while it is selected, LoadData clears the page
                // instead of querying.
                var items = new List<object> { new LookupOption { Id = "", Name = _language == 0 ? "— اختر قسماً —" : "— Select Department —" } };
                foreach (DataRow r in dt.Rows) items.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["nm"]?.ToString() ?? "" });
                // Selecting index 0 raises CmbDept_Changed, so once the page is loaded, reloading
                // departments (for example on a company change) resets the figures to zero.
                cmbDept.DisplayMemberPath = "Name"; cmbDept.SelectedValuePath = "Id"; cmbDept.ItemsSource = items; cmbDept.SelectedIndex = 0;
            }
            catch { }
        }

        private void LoadFilters()
        {
            LoadDepartments();
            // The year list runs from the current year down three years, so a current year Y gives
            // Y, Y-1, Y-2 and Y-3, each with its int in Tag for LoadData to read.
            int cur = DateTime.Today.Year; cmbYear.Items.Clear();
            for (int y = cur; y >= cur - 3; y--) cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y });
            cmbYear.SelectedIndex = 0;
        }

        private void LoadData()
        {
            string deptId = cmbDept.SelectedValue?.ToString() ?? "";
            // Covers the placeholder entry and a null selection.
            if (string.IsNullOrEmpty(deptId)) { ClearAll(); return; }
            try
            {
                string nc = _language == 0 ? "full_name_ar" : "full_name_en";
                string nc2 = _language == 0 ? "aname" : "ename";
                DateTime today = DateTime.Today;
                // Falls back to the current year if no item is selected or its Tag is not an int.
                int year = cmbYear.SelectedItem is ComboBoxItem ci && ci.Tag is int y ? y : DateTime.Today.Year;
                // The doubled quotes keep a department code containing ' inside the N'...'
                // literals used by all four queries.
                string deptKey = deptId.Replace("'", "''");

                // Employees with leave stats
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.emp_code, e.{nc} as ename,
                    (SELECT COUNT(*) FROM leave_requests lr WHERE lr.emp_id=e.emp_code AND YEAR(lr.start_date)={year}) as reqs,
                    ISNULL((SELECT SUM(lb.taken_days) FROM leave_balances lb WHERE lb.emp_id=e.emp_code AND lb.balance_year={year}),0) as used,
                    ISNULL((SELECT SUM(lb.remaining_days) FROM leave_balances lb WHERE lb.emp_id=e.emp_code AND lb.balance_year={year}),0) as remain,
                    ISNULL((SELECT SUM(lb.entitled_days+ISNULL(lb.carried_forward,0)+ISNULL(lb.adjustment_days,0)) FROM leave_balances lb WHERE lb.emp_id=e.emp_code AND lb.balance_year={year}),0) as total,
                    (SELECT COUNT(*) FROM leave_requests lr2 WHERE lr2.emp_id=e.emp_code AND lr2.status='Approved' AND lr2.start_date<='{today:yyyy-MM-dd}' AND lr2.end_date>='{today:yyyy-MM-dd}') as onleave
                    FROM employees e WHERE e.dept_id=N'{deptKey}' AND e.is_active=1 ORDER BY e.{nc}");

                // Per employee, the query above counts requests starting in the year, and sums
                // taken, remaining and entitled-plus-carried-plus-adjusted days over all that
                // year's balance rows, with 0 when there are none; onleave counts approved
                // requests whose range includes today.
                _allEmps = new List<DeptEmpRow>(); int totalReqs = 0; decimal totalDays = 0; int onLeaveNow = 0;
                foreach (DataRow r in dt.Rows)
                {
                    decimal used = Convert.ToDecimal(r["used"]), remain = Convert.ToDecimal(r["remain"]), total = Convert.ToDecimal(r["total"]);
                    int reqs = Convert.ToInt32(r["reqs"]), onleave = Convert.ToInt32(r["onleave"]);
                    // Utilization is used over total days, e.g. 12 used of 15 gives 80; a total of
                    // 0 gives 0 rather than dividing by zero.
                    double pct = total > 0 ? (double)(used / total) * 100 : 0;
                    // At 80 or more the first color is used, from 40 up to 80 the second, and
                    // below 40 the third.
                    var pctColor = pct >= 80 ? T("#EF4444") : pct >= 40 ? T("#F59E0B") : T("#22C55E");
                    // totalDays adds balance days taken, not the days of the counted requests.
                    totalReqs += reqs; totalDays += used;
                    // Counts employees on leave today, not requests, so two overlapping approved
                    // requests still count one.
                    if (onleave > 0) onLeaveNow++;
                    // The bar width is capped at 100 percent, e.g. 50% gives 30 and 120% also
                    // gives 60.
                    _allEmps.Add(new DeptEmpRow
                    {
                        emp_no = r["emp_code"]?.ToString() ?? "", emp_name = r["ename"]?.ToString() ?? "",
                        requests = reqs, days_used = used.ToString("N1"), days_left = remain.ToString("N1"),
                        util_pct = $"{pct:N0}%", util_color = pctColor,
                        util_bar = Math.Min(pct, 100) / 100.0 * 60.0, // width in px (max 60)
                        on_leave_icon = onleave > 0 ? "🏖\uFE0F" : "",
                        used_v = used, left_v = remain
                    });
                }

                // KPIs
                txtK1.Text = _allEmps.Count.ToString();
                // KPI 2 is the sum of the per-employee request counts, so it only covers active
                // employees.
                txtK2.Text = totalReqs.ToString();
                // KPI 3 counts approved requests starting in the year through a join on employees
                // of this department, without the is_active filter used for the employee rows.
                var apprDt = DatabaseHelper.ExecuteQuery($"SELECT COUNT(*) as c FROM leave_requests lr LEFT JOIN employees e ON lr.emp_id=e.emp_code WHERE e.dept_id=N'{deptKey}' AND lr.status='Approved' AND YEAR(lr.start_date)={year}");
                txtK3.Text = apprDt.Rows.Count > 0 ? apprDt.Rows[0]["c"]?.ToString() ?? "0" : "0";
                txtK4.Text = onLeaveNow.ToString();
                txtK5.Text = totalDays.ToString("N1");
                // The average is used days per listed employee, e.g. 45 days over 6 employees
                // shows 7.5.
                txtK6.Text = _allEmps.Count > 0 ? (totalDays / _allEmps.Count).ToString("N1") : "0";

                // Re-applies whatever search text is already typed to the new rows.
                ApplyFilter();

                // By Type
                var typesDt = DatabaseHelper.ExecuteQuery($@"
                    SELECT lt.{nc2} as tname, lt.color_code, COUNT(*) as cnt,
                    SUM(CASE WHEN lr.status='Approved' THEN lr.total_days ELSE 0 END) as td
                    FROM leave_requests lr
                    LEFT JOIN employees e ON lr.emp_id=e.emp_code
                    LEFT JOIN leave_types lt ON lr.leave_type_id=lt.code
                    WHERE e.dept_id=N'{deptKey}' AND YEAR(lr.start_date)={year}
                    GROUP BY lt.{nc2}, lt.color_code ORDER BY cnt DESC");
                // typeTotal counts requests of every status, while each type's days only add
                // approved requests; percentages below are shares of this count.
                int typeTotal = typesDt.Rows.Cast<DataRow>().Sum(r2 => Convert.ToInt32(r2["cnt"]));
                var typeRows = new List<DeptTypeRow>();
                foreach (DataRow r in typesDt.Rows)
                {
                    // A DBNull day sum is shown as 0.
                    int cnt = Convert.ToInt32(r["cnt"]); decimal d = r["td"] != DBNull.Value ? Convert.ToDecimal(r["td"]) : 0;
                    string clr = r["color_code"]?.ToString() ?? "#1D4ED8"; SolidColorBrush cb;
                    // A color_code that ColorConverter cannot parse makes T throw, and the type
                    // falls back to the default brush.
                    try { cb = T(clr); } catch { cb = T("#1D4ED8"); }
                    // For example 3 requests of a type out of 12 gives "25%"; with no requests at
                    // all "0%" is shown.
                    typeRows.Add(new DeptTypeRow { type_name = r["tname"]?.ToString() ?? "—", requests = cnt, days = d.ToString("N1"), pct = typeTotal > 0 ? $"{(double)cnt / typeTotal * 100:N0}%" : "0%", color_brush = cb });
                }
                dgTypes.ItemsSource = typeRows;

                // Status summary
                var statusDt = DatabaseHelper.ExecuteQuery($"SELECT lr.status, COUNT(*) as cnt FROM leave_requests lr LEFT JOIN employees e ON lr.emp_id=e.emp_code WHERE e.dept_id=N'{deptKey}' AND YEAR(lr.start_date)={year} GROUP BY lr.status");
                // The status panel is rebuilt from scratch on every load.
                pnlStatus.Children.Clear();
                foreach (DataRow r in statusDt.Rows)
                {
                    string st = r["status"]?.ToString() ?? ""; int cnt = Convert.ToInt32(r["cnt"]);
                    // Any status other than Approved, Pending or Rejected gets the last emoji and,
                    // in Arabic, the fourth label; in English the raw status text is shown.
                    string emoji = st == "Approved" ? "✅" : st == "Pending" ? "⏳" : st == "Rejected" ? "❌" : "🚫";
                    string stName = st;
                    if (_language == 0) stName = st == "Approved" ? "معتمد" : st == "Pending" ? "معلق" : st == "Rejected" ? "مرفوض" : "ملغى";
                    var row = new Grid { Margin = new Thickness(0, 0, 0, 4) };
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    // The label color follows _isDarkMode at build time, so rows already built
                    // keep their colors until the next load after a theme change.
                    var t1 = new TextBlock { Text = $"{emoji} {stName}", FontSize = 12, Foreground = _isDarkMode ? T("#CBD5E1") : T("#475569") };
                    var t2 = new TextBlock { Text = cnt.ToString(), FontSize = 13, FontWeight = FontWeights.Bold, Foreground = T("#1D4ED8") };
                    Grid.SetColumn(t1, 0); Grid.SetColumn(t2, 1);
                    row.Children.Add(t1); row.Children.Add(t2);
                    pnlStatus.Children.Add(row);
                }

                // The status line reports the employee count and the summed request count from KPI
                // 2.
                UpdateStatus(_language == 0 ? $"{_allEmps.Count} موظف — {totalReqs} طلب" : $"{_allEmps.Count} employees — {totalReqs} requests");
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Filtering is case-insensitive through ToLower and matches a substring of either the
        /// employee name or the employee number.
        /// </summary>
        private void ApplyFilter()
        {
            if (_allEmps == null) return;
            string srch = txtSearch.Text?.Trim().ToLower() ?? "";
            // ToList makes _filtered a separate list even without a search, so clearing _allEmps
            // does not empty it.
            _filtered = string.IsNullOrEmpty(srch) ? _allEmps.ToList()
                : _allEmps.Where(r => r.emp_name.ToLower().Contains(srch) || r.emp_no.ToLower().Contains(srch)).ToList();
            dgEmployees.ItemsSource = _filtered;
        }

        private void ClearAll()
        {
            // Resets the grids, status panel and all six KPIs to "0".
            _allEmps.Clear(); dgEmployees.ItemsSource = null; dgTypes.ItemsSource = null;
            pnlStatus.Children.Clear(); txtK1.Text = "0"; txtK2.Text = "0"; txtK3.Text = "0"; txtK4.Text = "0"; txtK5.Text = "0"; txtK6.Text = "0";
        }

        private void CmbDept_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) LoadData(); }
        private void CmbYear_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) LoadData(); }
        /// <summary>
        /// Searching works on the rows already loaded and runs no query.
        /// </summary>
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { ApplyFilter(); }

        // ══ PRINT ══
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing needs at least one row in _filtered, so a search that matches nobody
                // also stops here.
                if (_filtered == null || _filtered.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // Reads Name through dynamic from the selected LookupOption, the department
                // display name.
                string deptName = cmbDept.SelectedItem == null ? "" : (string)((dynamic)cmbDept.SelectedItem).Name;
                // The report header and sub-headers are passed to the preview through static App
                // fields, with the KPI labels and values in two lines.
                App.doc_orin = "1"; App.rep_hed1 = $"{txtPageTitle.Text} — {deptName}";
                App.rep_sub_hed1 = $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text}";
                App.rep_sub_hed2 = $"{lblK4.Text}: {txtK4.Text} | {lblK5.Text}: {txtK5.Text} | {lblK6.Text}: {txtK6.Text}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Clears the widths, heights and names of column slots so nothing is left over
                // from an earlier report.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0; for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // Only columns 1 to 6 are used; from t = 7 up to 26 each slot gets width 0 and
                // height -10.
                int t = 7;
                App.rep_cols[1] = colEmpNo.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colRequests.Header?.ToString() ?? ""; App.rep_cols[4] = colDaysUsed.Header?.ToString() ?? ""; App.rep_cols[5] = colDaysLeft.Header?.ToString() ?? ""; App.rep_cols[6] = colUtilBar.Header?.ToString() ?? "";
                // The relative widths give the employee name the widest column.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 8; App.rep_cols_w[3] = 2.5; App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 2.5; App.rep_cols_w[6] = 2.5;
                for (int i = t; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Each data array gets one slot more than the number of rows, and that last slot
                // stays null.
                int cnt = _filtered.Count + 1;
                App.data1=new string[cnt];App.data2=new string[cnt];App.data3=new string[cnt];App.data4=new string[cnt];App.data5=new string[cnt];
                App.data6=new string[cnt];App.data7=new string[cnt];App.data8=new string[cnt];App.data9=new string[cnt];App.data10=new string[cnt];
                App.data11=new string[cnt];App.data12=new string[cnt];App.data13=new string[cnt];App.data14=new string[cnt];App.data15=new string[cnt];
                App.data16=new string[cnt];App.data17=new string[cnt];App.data18=new string[cnt];App.data19=new string[cnt];App.data20=new string[cnt];
                App.data21=new string[cnt];App.data22=new string[cnt];App.data23=new string[cnt];App.data24=new string[cnt];App.data25=new string[cnt];App.data26=new string[cnt];
                App.datasignature1=new string[cnt];App.datasignature2=new string[cnt];App.datasignature3=new string[cnt];App.datasignature4=new string[cnt];
                App.datasignature5=new string[cnt];App.datasignature6=new string[cnt];App.datasignature7=new string[cnt];App.datasignature8=new string[cnt];
                App.datasignature9=new string[cnt];App.datasignature10=new string[cnt];App.datasignature11=new string[cnt];App.datasignature12=new string[cnt];
                App.datasignature13=new string[cnt];App.datasignature14=new string[cnt];
                App.datalast1=new string[cnt];App.datalast2=new string[cnt];App.datalast3=new string[cnt];App.datalast4=new string[cnt];
                App.datalast5=new string[cnt];App.datalast6=new string[cnt];App.datalast7=new string[cnt];App.datalast8=new string[cnt];
                App.datalast9=new string[cnt];App.datalast10=new string[cnt];App.datalast11=new string[cnt];App.datalast12=new string[cnt];
                App.datalast13=new string[cnt];App.datalast14=new string[cnt];
                App.data_back_color=new System.Drawing.Color[cnt];App.data_Fore_color=new System.Drawing.Color[cnt];
                // Only data1 to data6 are filled; every other array is only allocated with null
                // entries.
                for (int i = 0; i < _filtered.Count; i++)
                {
                    var d = _filtered[i];
                    App.data1[i] = d.emp_no; App.data2[i] = d.emp_name; App.data3[i] = d.requests.ToString();
                    App.data4[i] = d.days_used; App.data5[i] = d.days_left;
                    App.data6[i] = d.util_pct;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is modal, so the static App fields filled above stay as they are
                // until it closes.
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window is themed to match and owned by the host window so it opens as a
            // modal over it.
            var w = new DeptLeaveHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog();
        }
        /// <summary>
        /// Minimizing only collapses the control, so its state and data remain.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }
        /// <summary>
        /// Inside a desktop window the page is closed through it; otherwise a ContentControl parent
        /// just drops it as content.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop dk) dk.CloseCurrentPage(); else if (this.Parent is ContentControl cc) cc.Content = null; }
        /// <summary>
        /// Toast errors are swallowed so the status text and indicator are always updated; ok
        /// chooses the first color, failure the second.
        /// </summary>
        private void UpdateStatus(string msg, bool ok = true) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = T(ok ? "#22C55E" : "#EF4444"); }
        /// <summary>
        /// Builds a new brush on each call and throws on a string ColorConverter cannot parse.
        /// </summary>
        private SolidColorBrush T(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Stores the mode for later built status rows and replaces the page background and the
        /// named brushes in this control's Resources for both modes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) { mainGrid.Background = T("#0F172A"); Resources["PageBackgroundBrush"] = T("#0F172A"); Resources["CardBackgroundBrush"] = T("#1E293B"); Resources["LabelForegroundBrush"] = T("#94A3B8"); Resources["ValueForegroundBrush"] = T("#E2E8F0"); Resources["BorderBrush"] = T("#334155"); }
            else { mainGrid.Background = T("#F1F5F9"); Resources["PageBackgroundBrush"] = T("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White); Resources["LabelForegroundBrush"] = T("#64748B"); Resources["ValueForegroundBrush"] = T("#1E293B"); Resources["BorderBrush"] = T("#E2E8F0"); }
        }

        /// <summary>
        /// Sets layout direction and every label; the grid column headers set here are also what
        /// the print export uses as its column titles.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "إجازات القسم"; txtPageSubtitle.Text = "تحليل إجازات قسم محدد مع تفاصيل الموظفين";
                lblK1.Text = "موظفون"; lblK2.Text = "طلبات"; lblK3.Text = "معتمدة"; lblK4.Text = "في إجازة الآن"; lblK5.Text = "إجمالي أيام"; lblK6.Text = "معدل/موظف";
                lblEmpTitle.Text = "👥 موظفو القسم"; lblTypeTitle.Text = "🏷\uFE0F توزيع حسب النوع"; lblStatusTitle.Text = "📊 ملخص الحالات";
                colEmpNo.Header = "الرقم"; colEmpName.Header = "الموظف"; colRequests.Header = "طلبات"; colDaysUsed.Header = "مستخدم"; colDaysLeft.Header = "متبقي"; colUtilBar.Header = "استخدام"; colOnLeave.Header = "";
                colTName.Header = "النوع"; colTReqs.Header = "طلبات"; colTDays.Header = "أيام"; colTPct.Header = "%";
                txtSearch.ToolTip = "بحث"; txtStatus.Text = "اختر قسماً";
            }
            else
            {
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Department Leave"; txtPageSubtitle.Text = "Department leave analytics with employee details";
                lblK1.Text = "Employees"; lblK2.Text = "Requests"; lblK3.Text = "Approved"; lblK4.Text = "On Leave Now"; lblK5.Text = "Total Days"; lblK6.Text = "Avg/Employee";
                lblEmpTitle.Text = "👥 Department Employees"; lblTypeTitle.Text = "🏷\uFE0F By Type"; lblStatusTitle.Text = "📊 Status Summary";
                colEmpNo.Header = "No"; colEmpName.Header = "Employee"; colRequests.Header = "Reqs"; colDaysUsed.Header = "Used"; colDaysLeft.Header = "Left"; colUtilBar.Header = "Util"; colOnLeave.Header = "";
                colTName.Header = "Type"; colTReqs.Header = "Reqs"; colTDays.Header = "Days"; colTPct.Header = "%";
                txtSearch.ToolTip = "Search"; txtStatus.Text = "Select department";
            }
        }
    }
}
