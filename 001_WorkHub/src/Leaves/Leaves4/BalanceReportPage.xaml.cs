/*
 * Builds a yearly leave-balance report. For the selected year it loads leave_balances rows joined
 * to employee, department, leave-type and optional subsidiary data, and turns each row into a
 * display row with computed totals, utilization and colour tiers. _allRows holds every row for the
 * year, while _filtered is the subset bound to the grid and exported by printing. ApplyFilter
 * rebuilds _filtered in memory from the search text, department, company and utilization band.
 * Changing the year is the only action that queries the database again. KPI totals come from
 * _allRows, so filters never change them. Printing copies the filtered rows and KPI text into
 * App-wide static report fields before opening a modal preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Windows;
using Work_Hub.Services;
using Work_Hub.Interfaces;

namespace Work_Hub.Leaves.Leaves4;

public partial class BalanceReportPage : UserControl, IThemeable
{
    /// <summary>
    /// Language and theme are captured once from App when the page is created. Language 0 selects
    /// Arabic names and text, and any other value selects English.
    /// </summary>
    private int _language = App.Language;
    private bool _isDarkMode = App.IsDarkMode;
    /// <summary>
    /// Both lists start empty rather than null, so filtering and printing run without a null check
    /// before the first load.
    /// </summary>
    private List<BalRptRow> _allRows = new();
    private List<BalRptRow> _filtered = new();

    public BalanceReportPage()
    {
        InitializeComponent();
        // When the gate refuses access, the constructor stops after InitializeComponent, so the
        // page shows no labels, filters or data.
        if (!PermissionGate.RequireReportAccess(this, "leaves", true)) return;
        // Order matters here. LoadFilters fills cmbYear before LoadData reads its selection, and
        // LoadSubsidiaries sets _hasSub before LoadData builds the subsidiary SELECT and JOIN
        // fragments.
        ApplyLanguage(); ApplyTheme(_isDarkMode); LoadFilters(); LoadSubsidiaries(); LoadData();
    }

    /// <summary>
    /// _hasSub decides whether the query adds subsidiary columns. An empty _filterSubsidiaryId
    /// means no company filter.
    /// </summary>
    private bool _hasSub;
    private string _filterSubsidiaryId = "";
    private void LoadSubsidiaries()
    {
        // The lookup is bound with index 0 selected. showFilter hides or shows the label, the
        // combo and the grid column together.
        var (lookup, showFilter, hasSub) = SubsidiaryFilter.Load(_language);
        _hasSub = hasSub;
        cmbSubsidiary.ItemsSource = lookup; cmbSubsidiary.DisplayMemberPath = "Name";
        cmbSubsidiary.SelectedValuePath = "Id"; cmbSubsidiary.SelectedIndex = 0;
        Visibility vis = showFilter ? Visibility.Visible : Visibility.Collapsed;
        lblFilterSubsidiary.Visibility = vis; cmbSubsidiary.Visibility = vis;
        if (colSubsidiary is not null) colSubsidiary.Visibility = vis;
        lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
    }
    private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e)
    {
        // Setting SelectedIndex during construction raises this event before the page is loaded,
        // and the IsLoaded guard ignores those early calls.
        if (!IsLoaded) return;
        // A null or non-string value becomes empty, which ApplyFilter reads as all companies.
        _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? "";
        ApplyFilter();
    }

    void LoadFilters()
    {
        // Lists the current year and the three before it, newest first. For a current year Y this
        // gives Y, Y-1, Y-2 and Y-3. The int kept in Tag lets LoadData read the year without
        // parsing.
        int curY = DateTime.Today.Year;
        cmbYear.Items.Clear();
        for (int y = curY; y >= curY - 3; y--) { cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y }); }
        cmbYear.SelectedIndex = 0;
        try
        {
            // The column name is one of two fixed names chosen by language. These are the only
            // values interpolated into this query.
            string nf = _language == 0 ? "aname" : "ename";
            var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nf} as nm FROM departments WHERE is_active=1 ORDER BY {nf}");
            // The leading option has an empty Id, which ApplyFilter treats as all departments. If
            // the query throws, the catch leaves the combo unfilled and its null SelectedValue
            // also means all departments.
            var l = new List<object> { new LookupOption { Id = "", Name = _language == 0 ? "كل الأقسام" : "All Depts" } };
            foreach (DataRow r in dt.Rows) l.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["nm"]?.ToString() ?? "" });
            cmbDept.DisplayMemberPath = "Name"; cmbDept.SelectedValuePath = "Id"; cmbDept.ItemsSource = l; cmbDept.SelectedIndex = 0;
        }
        catch { }
        // ApplyFilter matches on Val. The "zero" band tests remaining days, not utilization.
        var ul = new List<object> {
            new LookupOption { Val = "all", Name = _language == 0 ? "كل النسب" : "All %" },
            new LookupOption { Val = "high", Name = _language == 0 ? "🔴 عالي >80%" : "🔴 High >80%" },
            new LookupOption { Val = "mid", Name = _language == 0 ? "🟡 متوسط 40-80%" : "🟡 Mid 40-80%" },
            new LookupOption { Val = "low", Name = _language == 0 ? "🟢 منخفض <40%" : "🟢 Low <40%" },
            new LookupOption { Val = "zero", Name = _language == 0 ? "⚪ نفد الرصيد" : "⚪ Exhausted" }
        };
        cmbUtilFilter.DisplayMemberPath = "Name"; cmbUtilFilter.SelectedValuePath = "Val"; cmbUtilFilter.ItemsSource = ul; cmbUtilFilter.SelectedIndex = 0;
    }

    void LoadData()
    {
        try
        {
            // ld and nf2 both resolve to the same language column, used for leave-type and
            // department names. nf picks the employee name column.
            string ld = _language == 0 ? "aname" : "ename", nf = _language == 0 ? "full_name_ar" : "full_name_en", nf2 = _language == 0 ? "aname" : "ename";
            // Falls back to the current year when no year item is selected.
            int yr = (cmbYear.SelectedItem as ComboBoxItem)?.Tag is int y ? y : DateTime.Today.Year;
            string subSel = SubsidiaryFilter.Select(_hasSub, nf2), subJoin = SubsidiaryFilter.Join(_hasSub);
            // LEFT JOINs keep balance rows whose employee, department or leave type has no match.
            // Those names then arrive as DBNull and display as empty text or "—".
            var dt = DatabaseHelper.ExecuteQuery($@"SELECT lb.*, e.emp_code, e.{nf} as ename, e.dept_id,
                    d.{nf2} as dname, lt.{ld} as ltname {subSel}
                    FROM leave_balances lb
                    LEFT JOIN employees e ON lb.emp_id = e.emp_code
                    LEFT JOIN departments d ON e.dept_id = d.code
                    LEFT JOIN leave_types lt ON lb.leave_type_id = lt.code
                    {subJoin}
                    WHERE lb.balance_year={yr} ORDER BY e.{nf}, lt.{ld}");
            // A new list replaces the old one. The grid keeps showing the previous _filtered until
            // ApplyFilter runs at the end.
            _allRows = new();
            foreach (DataRow r in dt.Rows)
            {
                // Each NULL numeric column counts as 0.
                decimal ent = r["entitled_days"] != DBNull.Value ? Convert.ToDecimal(r["entitled_days"]) : 0;
                decimal car = r["carried_forward"] != DBNull.Value ? Convert.ToDecimal(r["carried_forward"]) : 0;
                decimal adj = r["adjustment_days"] != DBNull.Value ? Convert.ToDecimal(r["adjustment_days"]) : 0;
                // Available days are entitled plus carried plus adjustment. For example, 21 + 4 +
                // (-1) = 24.
                decimal tot = ent + car + adj;
                decimal tak = r["taken_days"] != DBNull.Value ? Convert.ToDecimal(r["taken_days"]) : 0;
                decimal pen = r["pending_days"] != DBNull.Value ? Convert.ToDecimal(r["pending_days"]) : 0;
                // The stored remaining value wins. Only when it is NULL is it derived as total
                // minus taken, without subtracting pending, so 24 − 10 = 14.
                decimal rem = r["remaining_days"] != DBNull.Value ? Convert.ToDecimal(r["remaining_days"]) : (tot - tak);
                // Utilization is taken over total as a percentage, and 0 when total is not
                // positive. For example, 18 / 24 gives 75. It can exceed 100.
                double util = tot > 0 ? (double)(tak / tot) * 100.0 : 0;
                SolidColorBrush rBg, rFg;
                // Remaining-day tiers are at or below 0, then at or below 5, then above 5.
                if (rem <= 0) { rBg = TB("#FEE2E2"); rFg = TB("#991B1B"); }
                else if (rem <= 5) { rBg = TB("#FEF3C7"); rFg = TB("#92400E"); }
                else { rBg = TB("#DCFCE7"); rFg = TB("#166534"); }
                SolidColorBrush uCol;
                // The utilization colour uses thresholds of 80 and 40. A value of 80 falls in the
                // top tier.
                if (util >= 80) uCol = TB("#EF4444"); else if (util >= 40) uCol = TB("#F59E0B"); else uCol = TB("#22C55E");
                // Display strings use one decimal. Carried and pending show "—" unless positive,
                // and adjustment shows "—" only when zero. The raw decimals in the *_v fields feed
                // the KPIs and filters. util_bar scales utilization, capped at 100, to 0–60, so
                // 75% gives 45 and 130% gives 60.
                _allRows.Add(new BalRptRow
                {
                    emp_no = r["emp_code"]?.ToString() ?? "", emp_name = r["ename"]?.ToString() ?? "",
                    dept_name = r["dname"]?.ToString() ?? "—", leave_type = r["ltname"]?.ToString() ?? "",
                    entitled = ent.ToString("N1"), carried = car > 0 ? car.ToString("N1") : "—",
                    adjustment = adj != 0 ? adj.ToString("N1") : "—", total_available = tot.ToString("N1"),
                    taken = tak.ToString("N1"), pending = pen > 0 ? pen.ToString("N1") : "—",
                    remaining = rem.ToString("N1"), util_pct = $"{util:N0}%",
                    remain_bg = rBg, remain_fg = rFg, util_color = uCol,
                    util_bar = Math.Min(util, 100) / 100 * 60,
                    ent_v = ent, tak_v = tak, rem_v = rem, pen_v = pen, total_v = tot, util_v = util,
                    dept_id = r["dept_id"]?.ToString() ?? "",
                    subsidiary_id = r.Table.Columns.Contains("subsidiary_id") ? r["subsidiary_id"]?.ToString() ?? "" : "",
                    subsidiary_name = r.Table.Columns.Contains("subsidiary_name") ? r["subsidiary_name"]?.ToString() ?? "" : ""
                });
            }
            // KPIs are computed before filtering, and the status count is the full row total for
            // the year, not the filtered count.
            UpdateKPIs(); ApplyFilter(); UpdateStatus(_language == 0 ? $"{_allRows.Count} سجل — {yr}" : $"{_allRows.Count} records — {yr}", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    void UpdateKPIs()
    {
        if (_allRows == null) return;
        // Counts distinct employee names across all rows, not distinct codes.
        txtK1.Text = _allRows.Select(r => r.emp_name).Distinct().Count().ToString();
        txtK2.Text = _allRows.Sum(r => r.total_v).ToString("N1");
        txtK3.Text = _allRows.Sum(r => r.tak_v).ToString("N1");
        txtK4.Text = _allRows.Sum(r => r.rem_v).ToString("N1");
        txtK5.Text = _allRows.Sum(r => r.pen_v).ToString("N1");
        decimal tEnt = _allRows.Sum(r => r.total_v), tTak = _allRows.Sum(r => r.tak_v);
        // Overall utilization is summed taken over summed available days. For example, 150 over
        // 600 shows 25%. It shows 0% when the total is not positive.
        txtK6.Text = tEnt > 0 ? $"{tTak / tEnt * 100:N0}%" : "0%";
    }

    void ApplyFilter()
    {
        if (_allRows == null) return;
        // The search text is trimmed and lower-cased, then matched as a substring of the employee
        // name, number or department name.
        string s = txtSearch.Text?.Trim().ToLower() ?? "";
        string dId = cmbDept.SelectedValue?.ToString() ?? "";
        // Defaults to "all" when no band is selected.
        string uf = cmbUtilFilter.SelectedValue?.ToString() ?? "all";
        // All conditions must hold. "low" excludes zero utilization, so rows with nothing taken
        // appear only under All, or under Exhausted when nothing remains.
        _filtered = _allRows.Where(r =>
            (string.IsNullOrEmpty(s) || r.emp_name.ToLower().Contains(s) || r.emp_no.ToLower().Contains(s) || r.dept_name.ToLower().Contains(s)) &&
            (string.IsNullOrEmpty(dId) || r.dept_id == dId) &&
            (string.IsNullOrEmpty(_filterSubsidiaryId) || r.subsidiary_id == _filterSubsidiaryId) &&
            (uf == "all" || (uf == "high" && r.util_v >= 80) || (uf == "mid" && r.util_v >= 40 && r.util_v < 80) ||
             (uf == "low" && r.util_v > 0 && r.util_v < 40) || (uf == "zero" && r.rem_v <= 0))
        ).ToList();
        // Assigning a fresh list each time makes the grid rebind to the new rows.
        dgReport.ItemsSource = _filtered;
    }

    /// <summary>
    /// Unlike the combo handlers this one has no IsLoaded guard. It still runs before loading
    /// because both lists start empty.
    /// </summary>
    void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();
    /// <summary>
    /// The year is the only filter that reloads from the database. The other filters re-filter the
    /// rows already held.
    /// </summary>
    void CmbYear_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) LoadData(); }
    void CmbDept_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) ApplyFilter(); }
    void CmbUtil_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) ApplyFilter(); }

    private void BtnPrint_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // With no filtered rows the method only posts a status message and opens no preview.
            if (_filtered == null || _filtered.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
            // These App statics are shared state read by the print preview, so every print first
            // resets the header, width and column arrays.
            App.doc_orin = "1";
            App.rep_hed1 = txtPageTitle.Text;
            App.rep_sub_hed1 = $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text}";
            App.rep_sub_hed2 = $"{lblK4.Text}: {txtK4.Text} | {lblK5.Text}: {txtK5.Text} | {lblK6.Text}: {txtK6.Text}";
            App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
            for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
            for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
            // bIdx marks the first unused column. Columns 13 to 26 get header value -10 and width
            // 0.
            int bIdx = 13;
            // Headers are read from the grid columns, so the printout follows the current
            // language. The subsidiary column is not exported.
            App.rep_cols[1] = colEmpNo.Header?.ToString() ?? "";
            App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
            App.rep_cols[3] = colDept.Header?.ToString() ?? "";
            App.rep_cols[4] = colType.Header?.ToString() ?? "";
            App.rep_cols[5] = colEntitled.Header?.ToString() ?? "";
            App.rep_cols[6] = colCarried.Header?.ToString() ?? "";
            App.rep_cols[7] = colAdjust.Header?.ToString() ?? "";
            App.rep_cols[8] = colTotal.Header?.ToString() ?? "";
            App.rep_cols[9] = colTaken.Header?.ToString() ?? "";
            App.rep_cols[10] = colPending.Header?.ToString() ?? "";
            App.rep_cols[11] = colRemaining.Header?.ToString() ?? "";
            App.rep_cols[12] = colUtil.Header?.ToString() ?? "";
            // These are relative column weights, with the employee name widest at 3.
            App.rep_cols_w[1] = 1; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2;
            App.rep_cols_w[5] = 1.5; App.rep_cols_w[6] = 1.5; App.rep_cols_w[7] = 1.5; App.rep_cols_w[8] = 1.5;
            App.rep_cols_w[9] = 1.5; App.rep_cols_w[10] = 1.5; App.rep_cols_w[11] = 1.5; App.rep_cols_w[12] = 1.5;
            for (int i = bIdx; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
            // Each array gets one slot more than the row count, and only the first Count slots are
            // filled. Columns 13–26 and the signature and last arrays are allocated but left with
            // null entries.
            int cnt = _filtered.Count + 1;
            App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt]; App.data4 = new string[cnt];
            App.data5 = new string[cnt]; App.data6 = new string[cnt]; App.data7 = new string[cnt]; App.data8 = new string[cnt];
            App.data9 = new string[cnt]; App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
            App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt]; App.data16 = new string[cnt];
            App.data17 = new string[cnt]; App.data18 = new string[cnt]; App.data19 = new string[cnt]; App.data20 = new string[cnt];
            App.data21 = new string[cnt]; App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
            App.data25 = new string[cnt]; App.data26 = new string[cnt];
            App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt];
            App.datasignature4 = new string[cnt]; App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt];
            App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt]; App.datasignature9 = new string[cnt];
            App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
            App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
            App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt];
            App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt];
            App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt]; App.datalast9 = new string[cnt];
            App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
            App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
            // Colour arrays are allocated but no row colours are assigned.
            App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];
            for (int r = 0; r < _filtered.Count; r++)
            {
                var row = _filtered[r];
                App.data1[r] = row.emp_no; App.data2[r] = row.emp_name; App.data3[r] = row.dept_name; App.data4[r] = row.leave_type;
                App.data5[r] = row.entitled; App.data6[r] = row.carried; App.data7[r] = row.adjustment; App.data8[r] = row.total_available;
                App.data9[r] = row.taken; App.data10[r] = row.pending; App.data11[r] = row.remaining; App.data12[r] = row.util_pct;
            }
            App.ReportName = txtPageTitle.Text;
            // The preview window reads the App fields set above. ShowDialog blocks until it
            // closes.
            var pw = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
            pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    private void BtnHelp_Click(object s, RoutedEventArgs e)
    {
        // The help window opens modally, themed to match and owned by the hosting window.
        var hw = new BalRptHelpWindow(_language);
        hw.ApplyTheme(_isDarkMode);
        hw.Owner = Window.GetWindow(this);
        hw.ShowDialog();
    }
    /// <summary>
    /// Minimize only collapses the control and keeps its data and filters.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
    private void BtnClose_Click(object s, RoutedEventArgs e)
    {
        // Inside the desktop host the page closes through that host. Otherwise it detaches by
        // clearing its ContentControl parent.
        if (Window.GetWindow(this) is desktop dw) dw.CloseCurrentPage();
        else if (Parent is ContentControl cc) cc.Content = null;
    }

    /// <summary>
    /// A toast failure is ignored, so the status text and indicator colour still update.
    /// </summary>
    private void UpdateStatus(string msg, bool ok) { try { Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444"); }
    /// <summary>
    /// Each call parses the hex text into a new brush, and an invalid string throws.
    /// </summary>
    private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    // ===== THEME (IThemeable) =====
    public void ApplyTheme(bool isDarkMode)
    {
        // The stored mode is also passed to the help and print windows when they open.
        _isDarkMode = isDarkMode;
        if (isDarkMode)
        {
            mainGrid.Background = TB("#0F172A");
            // Replaces brushes under these keys in the page's own Resources dictionary.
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

    // ===== TRANSLATIONS =====
    private void ApplyLanguage()
    {
        if (_language == 0)
        {
            // Right-to-left flow mirrors the whole page layout for Arabic.
            FlowDirection = FlowDirection.RightToLeft;
            txtPageTitle.Text = "تقرير الأرصدة";
            txtPageSubtitle.Text = "تقرير تفصيلي لأرصدة الإجازات مع نسبة الاستخدام";
            lblK1.Text = "موظفون";
            lblK2.Text = "إجمالي مستحق";
            lblK3.Text = "مستخدم";
            lblK4.Text = "متبقي";
            lblK5.Text = "معلق";
            lblK6.Text = "نسبة الاستخدام";
            // These headers are what BtnPrint_Click copies into the report column titles.
            colEmpNo.Header = "الرقم"; colEmpName.Header = "الموظف"; colDept.Header = "القسم"; colSubsidiary.Header = "الشركة";
            colType.Header = "النوع"; colEntitled.Header = "مستحق";
            colCarried.Header = "مرحّل"; colAdjust.Header = "تعديل";
            colTotal.Header = "الإجمالي"; colTaken.Header = "مستخدم";
            colPending.Header = "معلق"; colRemaining.Header = "متبقي";
            colUtil.Header = "استخدام%";
            txtSearch.ToolTip = "بحث";
            txtStatus.Text = "جاهز";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight;
            txtPageTitle.Text = "Balance Report";
            txtPageSubtitle.Text = "Detailed leave balance report with utilization %";
            lblK1.Text = "Employees";
            lblK2.Text = "Total Entitled";
            lblK3.Text = "Taken";
            lblK4.Text = "Remaining";
            lblK5.Text = "Pending";
            lblK6.Text = "Utilization %";
            colEmpNo.Header = "No"; colEmpName.Header = "Employee"; colDept.Header = "Dept"; colSubsidiary.Header = "Company";
            colType.Header = "Type"; colEntitled.Header = "Entitled";
            colCarried.Header = "Carried"; colAdjust.Header = "Adjust";
            colTotal.Header = "Total"; colTaken.Header = "Taken";
            colPending.Header = "Pending"; colRemaining.Header = "Remain";
            colUtil.Header = "Util%";
            txtSearch.ToolTip = "Search";
            txtStatus.Text = "Ready";
        }
    }
}
