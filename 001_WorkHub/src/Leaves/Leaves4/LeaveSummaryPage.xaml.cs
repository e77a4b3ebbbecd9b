/*
 * Shows a leave-request summary dashboard for one calendar year, optionally narrowed to one
 * company. LoadData runs four queries against leave_requests that share the same year and company
 * condition. It fills six KPI text blocks and three grids: by department, by leave type, and a
 * twelve-month series. LoadData reruns whenever the year or company combo changes after the
 * control has loaded. The print button reads those grids back into App-wide report fields before
 * opening PrintPreviewWindow, so a printout reflects the last load. Language and theme are read
 * from App at construction.
 */
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using System.Linq;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Interfaces;
using Work_Hub.Helpers;
using Work_Hub.Windows;

namespace Work_Hub.Leaves.Leaves4 {
    public partial class LeaveSummaryPage : UserControl, IThemeable {
        /// <summary>
        /// A value of 0 selects Arabic text with right-to-left layout, and any other value selects
        /// English; it is read once from App and not refreshed afterwards.
        /// </summary>
        private int _language;
        /// <summary>
        /// _isDarkMode is kept current by ApplyTheme and passed to the help and print preview
        /// windows; _hasSub comes from SubsidiaryFilter.Load and is handed back to
        /// SubsidiaryFilter.Where.
        /// </summary>
        private bool _isDarkMode, _hasSub;
        /// <summary>
        /// Id of the chosen company from cmbSubsidiary; it stays empty until the user changes that
        /// selection.
        /// </summary>
        private string _filterSubsidiaryId = "";

        public LeaveSummaryPage() {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When the permission gate refuses access, the constructor returns at this point and
            // leaves the page untranslated, unthemed and without data.
            if (!PermissionGate.RequireReportAccess(this, "leaves", true)) return;
            // LoadYears and LoadSubsidiaries must run before LoadData, because LoadData reads the
            // selected year and _hasSub. Their SelectedIndex assignments raise the Changed
            // handlers, but the IsLoaded guards stop an extra reload during construction.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadYears(); LoadSubsidiaries(); LoadData();
        }

        private void LoadSubsidiaries() {
            // The tuple gives the combo items, whether the filter should be visible, and the flag
            // that is stored for building WHERE clauses.
            var (list, show, hasSub) = SubsidiaryFilter.Load(_language);
            _hasSub = hasSub;
            cmbSubsidiary.ItemsSource = list; cmbSubsidiary.DisplayMemberPath = "Name"; cmbSubsidiary.SelectedValuePath = "Id";
            // Selecting the first item raises CmbSubsidiary_Changed, which does nothing here
            // because the control is not loaded yet.
            cmbSubsidiary.SelectedIndex = 0;
            var vis = show ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis; cmbSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e) {
            if (!IsLoaded) return;
            // A selected value that is not a string becomes the empty string before the reload.
            _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? "";
            LoadData();
        }

        /// <summary>
        /// For a current year Y, the combo lists Y down to Y-4, newest first; each Tag holds the
        /// int that LoadData reads.
        /// </summary>
        private void LoadYears() {
            int y = DateTime.Today.Year;
            cmbYear.Items.Clear();
            for (int i = y; i >= y - 4; i--) cmbYear.Items.Add(new ComboBoxItem { Content = i.ToString(), Tag = i });
            cmbYear.SelectedIndex = 0;
        }

        /// <summary>
        /// Rebuilds every KPI and grid from the database. An exception from any query or conversion
        /// jumps to the final catch and shows a red status, leaving any controls that were not yet
        /// reached unchanged.
        /// </summary>
        private void LoadData() {
            try {
                // cdn and dn2 both pick the Arabic or English name column; cdn is used for leave
                // types and dn2 for departments.
                string cdn = _language == 0 ? "aname" : "ename", dn2 = _language == 0 ? "aname" : "ename";
                // Falls back to the current year when nothing is selected or the Tag is not an
                // int.
                int year = (cmbYear.SelectedItem as ComboBoxItem)?.Tag is int ty ? ty : DateTime.Today.Year;
                string yw = $"YEAR(lr.start_date)={year}";
                // where2 is appended straight after the year condition with no separator added
                // here, and it refers to the alias "e".
                string where2 = SubsidiaryFilter.Where(_filterSubsidiaryId, _hasSub, "e");
                // The employees join is added only when there is a filter clause, so the "e" alias
                // exists whenever where2 is non-empty.
                string join2 = where2.Length > 0 ? "LEFT JOIN employees e ON lr.emp_id = e.emp_code" : "";

                // KPIs
                var stats = DatabaseHelper.ExecuteQuery($"SELECT COUNT(*) as total,\n                    SUM(CASE WHEN status='Approved' THEN 1 ELSE 0 END) as approved,\n                    SUM(CASE WHEN status='Pending' THEN 1 ELSE 0 END) as pending,\n                    SUM(CASE WHEN status='Rejected' THEN 1 ELSE 0 END) as rejected,\n                    SUM(CASE WHEN status='Approved' THEN total_days ELSE 0 END) as total_days,\n                    COUNT(DISTINCT emp_id) as emps\n                    FROM leave_requests lr {join2} WHERE {yw}{where2}");
                // SUM yields NULL when no request matches, which is why the DBNull checks below
                // turn an empty year into zeros.
                if (stats.Rows.Count > 0) {
                    var r = stats.Rows[0];
                    int total = r["total"] != DBNull.Value ? Convert.ToInt32(r["total"]) : 0;
                    int approved = r["approved"] != DBNull.Value ? Convert.ToInt32(r["approved"]) : 0;
                    int pending = r["pending"] != DBNull.Value ? Convert.ToInt32(r["pending"]) : 0;
                    int rejected = r["rejected"] != DBNull.Value ? Convert.ToInt32(r["rejected"]) : 0;
                    decimal days = r["total_days"] != DBNull.Value ? Convert.ToDecimal(r["total_days"]) : 0;
                    int emps = r["emps"] != DBNull.Value ? Convert.ToInt32(r["emps"]) : 0;
                    txtK1.Text = total.ToString();
                    txtK2.Text = approved.ToString();
                    txtK3.Text = pending.ToString();
                    txtK4.Text = rejected.ToString();
                    txtK5.Text = days.ToString("N1");
                    // Gives the approved days per distinct requesting employee, where emps counts
                    // employees with a request of any status. For example, 45 approved days across
                    // 10 employees shows 4.5, and zero employees shows "0" instead of dividing.
                    txtK6.Text = emps > 0 ? (days / emps).ToString("N1") : "0";
                }

                // By Department
                var depts = DatabaseHelper.ExecuteQuery($"SELECT d.{dn2} as dname, COUNT(*) as cnt,\n                    SUM(CASE WHEN lr.status='Approved' THEN lr.total_days ELSE 0 END) as td\n                    FROM leave_requests lr\n                    LEFT JOIN employees e ON lr.emp_id = e.emp_code\n                    LEFT JOIN departments d ON e.dept_id = d.code\n                    WHERE {yw}{where2} GROUP BY d.{dn2} ORDER BY cnt DESC");
                // The department query joins employees itself rather than through join2, so the
                // "e" alias used by where2 is always present there.
                int maxDept = 0;
                foreach (DataRow r in depts.Rows) { int c = Convert.ToInt32(r["cnt"]); if (c > maxDept) maxDept = c; }
                // totalReqs is the sum of the per-department counts and is reused below as the
                // denominator for the type percentages.
                int totalReqs = depts.Rows.Cast<DataRow>().Sum(r => Convert.ToInt32(r["cnt"]));
                var deptRows = new List<DeptSumRow>();
                foreach (DataRow r in depts.Rows) {
                    int cnt = Convert.ToInt32(r["cnt"]); decimal td = r["td"] != DBNull.Value ? Convert.ToDecimal(r["td"]) : 0;
                    double pct = totalReqs > 0 ? (double)cnt / totalReqs * 100 : 0;
                    // Requests without a matching department give a NULL name, which is shown as a
                    // placeholder. Bars scale the busiest department to 70 units, and percentages
                    // are taken of totalReqs: counts 30, 20 and 10 give widths 70, 46.7 and 23.3
                    // and 50%, 33% and 17%.
                    deptRows.Add(new DeptSumRow { dept_name = (r["dname"] == DBNull.Value ? null : r["dname"]?.ToString()) ?? (_language == 0 ? "بدون" : "N/A"), requests = cnt, days = td.ToString("N1"), bar_width = maxDept > 0 ? (double)cnt / maxDept * 70 : 0, pct_display = $"{pct:N0}%" });
                }
                dgDept.ItemsSource = deptRows;

                // By Type
                var types = DatabaseHelper.ExecuteQuery($"SELECT lt.{cdn} as tname, lt.color_code, COUNT(*) as cnt,\n                    SUM(CASE WHEN lr.status='Approved' THEN lr.total_days ELSE 0 END) as td\n                    FROM leave_requests lr\n                    LEFT JOIN leave_types lt ON lr.leave_type_id = lt.code\n                    {join2}\n                    WHERE {yw}{where2} GROUP BY lt.{cdn}, lt.color_code ORDER BY cnt DESC");
                var typeRows = new List<TypeSumRow>();
                foreach (DataRow r in types.Rows) {
                    int cnt = Convert.ToInt32(r["cnt"]); decimal td = r["td"] != DBNull.Value ? Convert.ToDecimal(r["td"]) : 0;
                    double pct = totalReqs > 0 ? (double)cnt / totalReqs * 100 : 0;
                    // A NULL color code becomes an empty string here rather than null, so it
                    // reaches TB and fails like any unparsable value. The catch below then uses
                    // the fixed fallback color instead.
                    string col = r["color_code"]?.ToString() ?? "#7E22CE";
                    SolidColorBrush cb;
                    try { cb = TB(col); } catch { cb = TB("#7E22CE"); }
                    // Leave types with no name are shown as a dash.
                    typeRows.Add(new TypeSumRow { type_name = (r["tname"] == DBNull.Value ? null : r["tname"]?.ToString()) ?? "—", requests = cnt, days = td.ToString("N1"), pct_display = $"{pct:N0}%", color_brush = cb });
                }
                dgType.ItemsSource = typeRows;

                // Monthly
                var months = DatabaseHelper.ExecuteQuery($"SELECT MONTH(lr.start_date) as mn, COUNT(*) as cnt,\n                    SUM(CASE WHEN lr.status='Approved' THEN lr.total_days ELSE 0 END) as td\n                    FROM leave_requests lr {join2} WHERE {yw}{where2} GROUP BY MONTH(lr.start_date) ORDER BY mn");
                // maxMo scales the month bars so that the busiest month is 60 units wide.
                int maxMo = 0;
                foreach (DataRow r in months.Rows) { int c = Convert.ToInt32(r["cnt"]); if (c > maxMo) maxMo = c; }
                var moRows = new List<MonthSumRow>();
                DateTimeFormatInfo arDtf = null;
                // Arabic month names are taken through the culture's Gregorian calendar when one
                // is available, so each name matches the Gregorian month number that MONTH()
                // returns.
                if (_language == 0) { var arCi = new CultureInfo("ar"); var greg = arCi.OptionalCalendars.OfType<GregorianCalendar>().FirstOrDefault(); if (greg != null) arCi.DateTimeFormat.Calendar = greg; arDtf = arCi.DateTimeFormat; }
                // Always emits twelve rows, and months absent from the query get zero requests and
                // zero days. For example, a year with requests only in March and May still lists
                // January with 0.
                for (int m = 1; m <= 12; m++) {
                    // DataTable.Select filters the already fetched month rows in memory, and at
                    // most one row matches because the query groups by month.
                    var matches = months.Select($"mn={m}");
                    int cnt = 0; decimal td = 0;
                    if (matches.Length > 0) { cnt = Convert.ToInt32(matches[0]["cnt"]); td = matches[0]["td"] != DBNull.Value ? Convert.ToDecimal(matches[0]["td"]) : 0; }
                    // arDtf is assigned only when _language is 0, which is the same condition that
                    // reads it here.
                    string mname = _language == 0 ? arDtf.GetAbbreviatedMonthName(m) : CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(m);
                    moRows.Add(new MonthSumRow { month_name = mname, requests = cnt, days = td.ToString("N1"), bar_width = maxMo > 0 ? (double)cnt / maxMo * 60 : 0 });
                }
                dgMonth.ItemsSource = moRows;
                UpdateStatus(_language == 0 ? $"ملخص {year}" : $"Summary {year}", true);
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The IsLoaded guard skips the reload raised by LoadYears during construction.
        /// </summary>
        private void CmbYear_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) LoadData(); }

        /// <summary>
        /// Copies the on-screen summary into App's static report fields and then opens
        /// PrintPreviewWindow; every field it uses is assigned before ShowDialog.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e) {
            try {
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                // The two sub-header lines carry the six KPI labels and values as they are
                // currently displayed.
                App.rep_sub_hed1 = $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text}";
                App.rep_sub_hed2 = $"{lblK4.Text}: {txtK4.Text} | {lblK5.Text}: {txtK5.Text} | {lblK6.Text}: {txtK6.Text}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Resets the widths, heights and names that an earlier report left in the shared
                // App arrays, so they do not carry into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                var deptItems = dgDept.ItemsSource as List<DeptSumRow>;
                var typeItems = dgType.ItemsSource as List<TypeSumRow>;
                var moItems = dgMonth.ItemsSource as List<MonthSumRow>;
                // Makes room for every grid row plus three extra slots; the month grid always
                // contributes twelve rows once data has loaded.
                int rowCount = (deptItems?.Count ?? 0) + (typeItems?.Count ?? 0) + (moItems?.Count ?? 0) + 3;

                // Only the first four columns carry data; columns from max (5) through 26 are
                // given zero width.
                int max = 5;
                App.rep_cols[1] = _language == 0 ? "الفئة" : "Category";
                App.rep_cols[2] = _language == 0 ? "البيان" : "Item";
                App.rep_cols[3] = _language == 0 ? "طلبات" : "Requests";
                App.rep_cols[4] = _language == 0 ? "أيام" : "Days";
                App.rep_cols_w[1] = 6; App.rep_cols_w[2] = 8; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3;
                for (int i = max; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Every data, signature and trailer array is reallocated at the same length so
                // that row indexes line up across them.
                int totalRows = rowCount + 1;
                App.data1 = new string[totalRows]; App.data2 = new string[totalRows]; App.data3 = new string[totalRows];
                App.data4 = new string[totalRows]; App.data5 = new string[totalRows]; App.data6 = new string[totalRows];
                App.data7 = new string[totalRows]; App.data8 = new string[totalRows]; App.data9 = new string[totalRows];
                App.data10 = new string[totalRows]; App.data11 = new string[totalRows]; App.data12 = new string[totalRows];
                App.data13 = new string[totalRows]; App.data14 = new string[totalRows]; App.data15 = new string[totalRows];
                App.data16 = new string[totalRows]; App.data17 = new string[totalRows]; App.data18 = new string[totalRows];
                App.data19 = new string[totalRows]; App.data20 = new string[totalRows]; App.data21 = new string[totalRows];
                App.data22 = new string[totalRows]; App.data23 = new string[totalRows]; App.data24 = new string[totalRows];
                App.data25 = new string[totalRows]; App.data26 = new string[totalRows];
                App.datasignature1 = new string[totalRows]; App.datasignature2 = new string[totalRows]; App.datasignature3 = new string[totalRows];
                App.datasignature4 = new string[totalRows]; App.datasignature5 = new string[totalRows]; App.datasignature6 = new string[totalRows];
                App.datasignature7 = new string[totalRows]; App.datasignature8 = new string[totalRows]; App.datasignature9 = new string[totalRows];
                App.datasignature10 = new string[totalRows]; App.datasignature11 = new string[totalRows]; App.datasignature12 = new string[totalRows];
                App.datasignature13 = new string[totalRows]; App.datasignature14 = new string[totalRows];
                App.datalast1 = new string[totalRows]; App.datalast2 = new string[totalRows]; App.datalast3 = new string[totalRows];
                App.datalast4 = new string[totalRows]; App.datalast5 = new string[totalRows]; App.datalast6 = new string[totalRows];
                App.datalast7 = new string[totalRows]; App.datalast8 = new string[totalRows]; App.datalast9 = new string[totalRows];
                App.datalast10 = new string[totalRows]; App.datalast11 = new string[totalRows]; App.datalast12 = new string[totalRows];
                App.datalast13 = new string[totalRows]; App.datalast14 = new string[totalRows];
                App.data_back_color = new System.Drawing.Color[totalRows]; App.data_Fore_color = new System.Drawing.Color[totalRows];

                // Rows are laid out as department block, separator, type block, separator, month
                // block. idx tracks the next free row and stays within totalRows, since only two
                // separators are written.
                int idx = 0;
                string catDept = _language == 0 ? "حسب القسم" : "By Dept";
                // Column 1 holds the section name, column 2 the item, column 3 the request count
                // and column 4 the already formatted day total.
                if (deptItems != null) foreach (var d in deptItems) { App.data1[idx] = catDept; App.data2[idx] = d.dept_name; App.data3[idx] = d.requests.ToString(); App.data4[idx] = d.days; idx++; }
                App.data1[idx] = "───"; App.data2[idx] = "───"; App.data3[idx] = "───"; App.data4[idx] = "───"; idx++;
                string catType = _language == 0 ? "حسب النوع" : "By Type";
                if (typeItems != null) foreach (var t in typeItems) { App.data1[idx] = catType; App.data2[idx] = t.type_name; App.data3[idx] = t.requests.ToString(); App.data4[idx] = t.days; idx++; }
                App.data1[idx] = "───"; App.data2[idx] = "───"; App.data3[idx] = "───"; App.data4[idx] = "───"; idx++;
                string catMo = _language == 0 ? "شهري" : "Monthly";
                if (moItems != null) foreach (var m in moItems) { App.data1[idx] = catMo; App.data2[idx] = m.month_name; App.data3[idx] = m.requests.ToString(); App.data4[idx] = m.days; idx++; }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes, and exceptions from building or
                // showing it go to the status bar.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text); preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// Opens the help window as a modal dialog owned by the window hosting this page, in the
        /// current language and theme.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e) { var w = new LeaveSumHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog(); }
        /// <summary>
        /// Minimizing only hides the control; it stays where it is with its data intact.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop host window, the host closes the page; otherwise the page detaches
        /// itself by clearing its ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop desktopWindow) desktopWindow.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }
        private void UpdateStatus(string msg, bool ok) {
            // A failure inside the toast is swallowed so that the status text and indicator still
            // update.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Parses a hex color string and throws on text that ColorConverter cannot read; the
        /// leave-type loop catches that case.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        /// <summary>
        /// Stores the mode for later dialogs, sets mainGrid's background directly, and replaces the
        /// page's brush resources under fixed keys.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) {
            _isDarkMode = isDarkMode;
            if (isDarkMode) {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155");
            } else {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }
        /// <summary>
        /// Sets the flow direction, titles, KPI labels, section titles and grid headers for Arabic
        /// when _language is 0 and for English otherwise.
        /// </summary>
        private void ApplyLanguage() {
            if (_language == 0) {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "ملخص الإجازات"; txtPageSubtitle.Text = "لوحة شاملة لإحصائيات الإجازات";
                lblK1.Text = "إجمالي الطلبات"; lblK2.Text = "معتمدة"; lblK3.Text = "معلقة"; lblK4.Text = "مرفوضة"; lblK5.Text = "إجمالي الأيام"; lblK6.Text = "معدل/موظف";
                lblDeptTitle.Text = "🏢 حسب القسم"; lblTypeTitle.Text = "🏷️ حسب النوع"; lblMonthTitle.Text = "📈 الاتجاه الشهري";
                colDeptName.Header = "القسم"; colDeptReqs.Header = "طلبات"; colDeptDays.Header = "أيام"; colDeptBar.Header = "%";
                colTypeName.Header = "النوع"; colTypeReqs.Header = "طلبات"; colTypeDays.Header = "أيام"; colTypePct.Header = "%";
                colMonthName.Header = "الشهر"; colMonthReqs.Header = "طلبات"; colMonthDays.Header = "أيام";
                txtStatus.Text = "جاهز";
            } else {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Leave Summary"; txtPageSubtitle.Text = "Comprehensive leave statistics dashboard";
                lblK1.Text = "Total Requests"; lblK2.Text = "Approved"; lblK3.Text = "Pending"; lblK4.Text = "Rejected"; lblK5.Text = "Total Days"; lblK6.Text = "Avg/Employee";
                lblDeptTitle.Text = "🏢 By Department"; lblTypeTitle.Text = "🏷️ By Type"; lblMonthTitle.Text = "📈 Monthly Trend";
                colDeptName.Header = "Department"; colDeptReqs.Header = "Reqs"; colDeptDays.Header = "Days"; colDeptBar.Header = "%";
                colTypeName.Header = "Type"; colTypeReqs.Header = "Reqs"; colTypeDays.Header = "Days"; colTypePct.Header = "%";
                colMonthName.Header = "Month"; colMonthReqs.Header = "Reqs"; colMonthDays.Header = "Days";
                txtStatus.Text = "Ready";
            }
        }
    }
}
