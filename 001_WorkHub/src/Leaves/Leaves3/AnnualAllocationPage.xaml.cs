/*
 * Builds a year's leave balances for the employees that match a set of filters, then writes them.
 * The constructor checks edit permission and fills the year, department, leave type, project and
 * employee combo boxes. A preview takes a snapshot of those filters and runs BuildRows on a worker
 * thread. BuildRows returns one AllocRow per employee and leave type, and can add an accrued
 * opening balance from LoadOpeningData and ComputeOpening. _allRows holds the last preview and
 * _busy blocks overlapping runs. Any filter change clears the preview, and allocation writes new
 * and opening-update rows in one transaction, queues sync records, then previews again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Leaves.Leaves3;

public partial class AnnualAllocationPage : UserControl, IThemeable
{
    /// <summary>
    /// Read once from App at construction. 0 selects the Arabic name columns and texts throughout
    /// the page; any other value selects English.
    /// </summary>
    private int _language;
    private bool _isDarkMode;
    /// <summary>
    /// Rows of the last preview, one per employee and leave type. It is emptied by
    /// InvalidatePreview, and allocation refuses to run while it is empty.
    /// </summary>
    private List<AllocRow> _allRows = new();
    /// <summary>
    /// The part of _allRows that matches the search box. The grid shows it and the print button
    /// reads from it.
    /// </summary>
    private List<AllocRow> _filtered = new();
    /// <summary>
    /// Set while a preview or an allocation is running. New clicks and filter-change invalidation
    /// are ignored until it is cleared.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Year of the preview that produced _allRows. Allocation writes for this year, not for
    /// whatever the year combo shows at click time.
    /// </summary>
    private int _previewYear;
    /// <summary>
    /// Stays null when there is no connection string or construction throws. DoAllocate then writes
    /// the balances but queues nothing for sync.
    /// </summary>
    private SyncService? _syncService;

    public AnnualAllocationPage()
    {
        InitializeComponent();
        _language = App.Language;
        _isDarkMode = App.IsDarkMode;
        // Without edit permission on "leaves" the page closes itself and returns before any theme,
        // language or filter setup runs.
        if (!PermissionGate.CanEdit("leaves")) { PermissionGate.DenyAndClose(this); return; }
        Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "leaves");
        // A failure to create the sync service is swallowed on purpose. The page still works, only
        // without sync queueing.
        try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
        ApplyLanguage(); ApplyTheme(_isDarkMode);
        LoadFilters();
    }

    private void LoadFilters()
    {
        int yr = DateTime.Today.Year;
        cmbYear.Items.Clear();
        // Offers next year, this year and the two before it, newest first. For example, in 2025
        // the items are 2026, 2025, 2024 and 2023, and index 1 selects 2025. The year is kept in
        // Tag so ReadFilters can read it as an int.
        for (int i = yr + 1; i >= yr - 2; i--) cmbYear.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = i.ToString(), Tag = i });
        cmbYear.SelectedIndex = 1;

        // Only one of two fixed column names is ever put into the SQL text.
        string nameCol = _language == 0 ? "aname" : "ename";
        // If either lookup query throws, the combos it feeds stay empty. Their SelectedValue is
        // then null, which ReadFilters turns into "", so no filter applies.
        try
        {
            var depts = DatabaseHelper.ExecuteQuery($"SELECT code, {nameCol} as nm FROM departments WHERE is_active=1 ORDER BY {nameCol}");
            // The leading entry with an empty Id stands for "no filter". BuildRows skips a
            // condition whenever its filter string is empty.
            var dlist = new List<object> { new LookupOption { Id = "", Name = _language == 0 ? "كل الأقسام" : "All Depts" } };
            foreach (System.Data.DataRow r in depts.Rows) dlist.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["nm"]?.ToString() ?? "" });
            cmbDept.DisplayMemberPath = "Name"; cmbDept.SelectedValuePath = "Id"; cmbDept.ItemsSource = dlist; cmbDept.SelectedIndex = 0;

            var lts = DatabaseHelper.ExecuteQuery($"SELECT code, {nameCol} as nm FROM leave_types WHERE is_active=1 ORDER BY {nameCol}");
            var ltlist = new List<object> { new LookupOption { Id = "", Name = _language == 0 ? "كل الأنواع" : "All Types" } };
            foreach (System.Data.DataRow r in lts.Rows) ltlist.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["nm"]?.ToString() ?? "" });
            cmbLeaveType.DisplayMemberPath = "Name"; cmbLeaveType.SelectedValuePath = "Id"; cmbLeaveType.ItemsSource = ltlist; cmbLeaveType.SelectedIndex = 0;
        }
        catch { }

        // Project & employee filters
        try
        {
            // A project with an empty name in the chosen language shows its Arabic name instead.
            // Soft-deleted projects are left out whether is_deleted is stored as 1 or as 'true'.
            var projs = DatabaseHelper.ExecuteQuery(
                $@"SELECT p.code, ISNULL(NULLIF(p.{nameCol},''), p.aname) AS n
                        FROM projects p WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), p.is_deleted)), '0') NOT IN ('1','true') ORDER BY p.code");
            var plist = new List<object> { new LookupOption { Id = "", Name = _language == 0 ? "كل المشاريع" : "All Projects" } };
            foreach (System.Data.DataRow r in projs.Rows) plist.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = $"{r["code"]} — {r["n"]}" });
            cmbProject.DisplayMemberPath = "Name"; cmbProject.SelectedValuePath = "Id"; cmbProject.ItemsSource = plist; cmbProject.SelectedIndex = 0;
            Helpers.ComboSearch.Attach(cmbProject);
        }
        catch { }
        try
        {
            string empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            // ORDER BY 2 sorts by the display name column, after the Arabic fallback for blank
            // names.
            var emps = DatabaseHelper.ExecuteQuery(
                $@"SELECT emp_code, ISNULL(NULLIF({empNameCol},''), full_name_ar) AS n
                        FROM employees WHERE is_active=1 ORDER BY 2");
            var elist = new List<object> { new LookupOption { Id = "", Name = _language == 0 ? "كل الموظفين" : "All Employees" } };
            foreach (System.Data.DataRow r in emps.Rows) elist.Add(new LookupOption { Id = r["emp_code"]?.ToString() ?? "", Name = $"{r["emp_code"]} — {r["n"]}" });
            cmbEmployee.DisplayMemberPath = "Name"; cmbEmployee.SelectedValuePath = "Id"; cmbEmployee.ItemsSource = elist; cmbEmployee.SelectedIndex = 0;
            Helpers.ComboSearch.Attach(cmbEmployee);
        }
        catch { }
    }

    // ═══════════════ PREVIEW ═══════════════

    private sealed class PreviewFilter
    {
        /// <summary>
        /// Plain value snapshot of the filters, taken on the UI thread. BuildRows can then run on a
        /// worker thread without touching any control. Empty strings mean "no filter".
        /// </summary>
        public int Year;
        public string Dept = "";
        public string Project = "";
        public string Emp = "";
        public string LeaveType = "";
        public bool Opening;
        public int Lang;
    }

    /// <summary>
    /// The year falls back to today's year when the selection is not a ComboBoxItem carrying an int
    /// Tag.
    /// </summary>
    private PreviewFilter ReadFilters() => new()
    {
        Year = cmbYear.SelectedItem is System.Windows.Controls.ComboBoxItem ci && ci.Tag is int y ? y : DateTime.Today.Year,
        Dept = (cmbDept.SelectedValue)?.ToString() ?? "",
        Project = (cmbProject.SelectedValue)?.ToString() ?? "",
        Emp = (cmbEmployee.SelectedValue)?.ToString() ?? "",
        LeaveType = (cmbLeaveType.SelectedValue)?.ToString() ?? "",
        Opening = chkOpening.IsChecked == true,
        Lang = _language,
    };

    /// <summary>
    /// Every filter that changes which rows a preview returns makes the current preview invalid.
    /// </summary>
    private void CmbYear_Changed(object s, SelectionChangedEventArgs e) => InvalidatePreview();
    private void CmbDept_Changed(object s, SelectionChangedEventArgs e) => InvalidatePreview();
    private void CmbType_Changed(object s, SelectionChangedEventArgs e) => InvalidatePreview();
    private void CmbFilter_Changed(object s, SelectionChangedEventArgs e) => InvalidatePreview();
    private void ChkOpening_Changed(object s, RoutedEventArgs e) => InvalidatePreview();
    /// <summary>
    /// The search box only narrows the rows already loaded, so it refilters instead of
    /// invalidating.
    /// </summary>
    private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();

    /// تغيّرت الفلاتر — الشبكة المعروضة لم تعد تخص العرض الجديد،
    /// فنُبطلها لئلا يُخصَّص بها عن طريق الخطأ.
    private void InvalidatePreview()
    {
        // Skipped while busy, so the preview's own work is not wiped. Also skipped before the
        // control is loaded, because setting SelectedIndex during setup fires these handlers. Also
        // skipped when there is nothing to clear.
        if (_busy || !IsLoaded || _allRows.Count == 0) return;
        // With an empty list the KPIs drop to zero and the grid empties, so stale rows cannot be
        // allocated with the new filters.
        _allRows = new List<AllocRow>();
        UpdateKPIs(); ApplyFilter();
        UpdateStatus(_language == 0 ? "تغيّرت الفلاتر — اضغط «معاينة» من جديد" : "Filters changed — click 'Preview' again", true);
    }

    private async void BtnPreview_Click(object s, RoutedEventArgs e)
    {
        await RunPreviewAsync();
    }

    private async System.Threading.Tasks.Task RunPreviewAsync(string? doneMsg = null)
    {
        // A second click while a preview or an allocation runs does nothing.
        if (_busy) return;
        // Filters are read here, on the UI thread, because BuildRows runs on the thread pool.
        var f = ReadFilters();
        _busy = true;
        progBar.IsIndeterminate = true; progBar.Visibility = Visibility.Visible;
        UpdateStatus(_language == 0 ? "جارٍ تحميل المعاينة..." : "Loading preview...", true);
        try
        {
            // BuildRows only runs SQL and builds plain objects. Its brushes are frozen, so the
            // rows can be bound on the UI thread once the task returns.
            var (rows, note) = await System.Threading.Tasks.Task.Run(() => BuildRows(f));
            _allRows = rows;
            // Recorded only after the rows are in place. Allocation then writes for the year these
            // rows were built for.
            _previewYear = f.Year;
            UpdateKPIs(); ApplyFilter();

            // An empty result is shown as a failure status; non-empty results are shown as
            // success.
            if (rows.Count == 0)
            {
                UpdateStatus(_language == 0 ? "لا يوجد موظفون نشطون بهذه الفلاتر" : "No active employees match these filters", false);
            }
            else
            {
                // When called after an allocation, doneMsg replaces the summary. Otherwise the
                // summary counts rows, new rows and opening updates. For example, 10 rows with 4
                // not yet existing and 2 opening updates gives "Preview: 10 records (4 new, 2
                // opening updates)".
                string msg = doneMsg ?? (_language == 0
                    ? $"معاينة: {rows.Count} سجل ({rows.Count(r => !r.exists)} جديد{(rows.Any(r => r.update_opening) ? $"، {rows.Count(r => r.update_opening)} تحديث افتتاحى" : "")})"
                    : $"Preview: {rows.Count} records ({rows.Count(r => !r.exists)} new{(rows.Any(r => r.update_opening) ? $", {rows.Count(r => r.update_opening)} opening updates" : "")})");
                if (!string.IsNullOrEmpty(note)) msg += " — " + note;   // ملاحظة فرعية (مثل تنبيه غياب نوع «سنوية»)
                UpdateStatus(msg, true);   // معاينة صحيحة حتى لو لم يوجد ما يُنشأ
            }
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
        finally
        {
            progBar.IsIndeterminate = false; progBar.Visibility = Visibility.Collapsed;
            // Cleared in finally, so a failed preview does not leave the page locked.
            _busy = false;
        }
    }

    // ─── Data build (runs on background thread; SQL only, no UI) ───
    private static string S(string v) => (v ?? "").Replace("'", "''");
    /// <summary>
    /// Returns 0 for null, DBNull or any value that will not convert to decimal.
    /// </summary>
    private static decimal Dec(object? o) { try { return o == null || o == DBNull.Value ? 0 : Convert.ToDecimal(o); } catch { return 0; } }
    /// <summary>
    /// Returns null for null, DBNull or any value that will not convert to DateTime.
    /// </summary>
    private static DateTime? Dt(object? o) { try { return o == null || o == DBNull.Value ? null : Convert.ToDateTime(o); } catch { return null; } }

    /// <summary>
    /// Runs on a worker thread. It loads eligible employees, leave types, accrual rules and the
    /// current and previous year's balances, then crosses every employee with every selected type.
    /// Note carries one secondary message back to RunPreviewAsync.
    /// </summary>
    private (List<AllocRow> Rows, string Note) BuildRows(PreviewFilter f)
    {
        string nameCol = f.Lang == 0 ? "full_name_ar" : "full_name_en";
        string deptNameCol = f.Lang == 0 ? "aname" : "ename";
        int yr = f.Year;
        // Filled only when an opening balance was asked for and no annual type is in the selected
        // types.
        string note = "";

        // ── active employees ──
        string empWhere = $"e.is_active=1 AND (e.termination_date IS NULL OR e.termination_date>'{yr}-01-01')";
        // An employee is eligible when active and not terminated on or before 1 January of the
        // year. Each non-empty filter adds one AND condition, and S doubles any single quotes
        // inside the N'' literals.
        if (!string.IsNullOrEmpty(f.Dept)) empWhere += $" AND e.dept_id=N'{S(f.Dept)}'";
        if (!string.IsNullOrEmpty(f.Emp)) empWhere += $" AND e.emp_code=N'{S(f.Emp)}'";
        // For a project filter, the employee must have an assignment to that project that is
        // Active and not soft-deleted. A null status counts as Active.
        if (!string.IsNullOrEmpty(f.Project))
            empWhere += $@" AND EXISTS (SELECT 1 FROM project_manpower_assign a WHERE a.emp_code = e.emp_code AND a.project_code = N'{S(f.Project)}'
                                  AND ISNULL(a.status,'Active') = 'Active' AND ISNULL(LOWER(CONVERT(VARCHAR(10), a.is_deleted)), '0') NOT IN ('1','true'))";

        // A blank name in the chosen language falls back to the Arabic name. A blank or whitespace
        // law_country comes back as an empty string, which ComputeOpening treats as "use the
        // company country".
        var empTable = DatabaseHelper.ExecuteQuery(
            $@"SELECT e.emp_code, ISNULL(NULLIF(e.{nameCol},''), e.full_name_ar) AS nm, e.dept_id, e.hire_date, e.job_grade_id,
                    ISNULL(NULLIF(LTRIM(RTRIM(e.law_country)), ''), '') AS law_country, e.leave_days_year
                FROM employees e WHERE {empWhere} ORDER BY 2");
        // With no eligible employees, no other query runs. The caller reports that nothing
        // matched.
        if (empTable.Rows.Count == 0) return (new List<AllocRow>(), note);

        // Built from active departments only. An employee in an inactive department gets a blank
        // department name.
        var deptMap = new Dictionary<string, string>();
        var depts = DatabaseHelper.ExecuteQuery($"SELECT code, {deptNameCol} as nm FROM departments WHERE is_active=1");
        foreach (System.Data.DataRow r in depts.Rows) deptMap[r["code"]?.ToString() ?? ""] = r["nm"]?.ToString() ?? "";

        string typeWhere = "lt.is_active=1";
        if (!string.IsNullOrEmpty(f.LeaveType)) typeWhere += $" AND lt.code=N'{S(f.LeaveType)}'";
        // is_annual is 1 for a paid type (a null is_paid counts as paid) whose Arabic or English
        // name contains the word for annual. Only such types receive an opening balance.
        var leaveTypes = DatabaseHelper.ExecuteQuery(
            $@"SELECT lt.code, lt.{deptNameCol} as nm, lt.default_days, lt.is_carry_forward, lt.max_carry_days,
                    CASE WHEN ISNULL(lt.is_paid, 1) = 1 AND (lt.aname LIKE N'%سنوي%' OR lt.ename LIKE '%Annual%' OR lt.ename LIKE '%annual%') THEN 1 ELSE 0 END AS is_annual
                FROM leave_types lt WHERE {typeWhere}");

        // ── accrual rules ──
        var rules = new List<(string Type, int From, int To, int Grade, decimal? Days)>();
        // If the rules table cannot be read, the list stays empty (or keeps the rows read before
        // the failure). Types then fall back to default_days. Nulls map to from 0, to 99 and grade
        // 0, which means any grade; a null day count stays null.
        try
        {
            var r = DatabaseHelper.ExecuteQuery(
                @"SELECT leave_type_id, ISNULL(from_service_years,0) AS f, ISNULL(to_service_years,99) AS t,
                        ISNULL(job_grade_id,0) AS g, days_per_period
                    FROM leave_accrual_rules
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')");
            foreach (System.Data.DataRow dr in r.Rows)
                rules.Add((dr["leave_type_id"]?.ToString() ?? "", Convert.ToInt32(dr["f"]), Convert.ToInt32(dr["t"]), Convert.ToInt32(dr["g"]), dr["days_per_period"] == DBNull.Value ? (decimal?)null : Convert.ToDecimal(dr["days_per_period"])));
        }
        catch { }

        // ── existing balances (this year) + prior-year remaining (for carried) ──
        var existing = new Dictionary<string, decimal>();
        // Keyed "employee_type". A key being present is what marks a balance as already existing
        // for this year, and its value is the stored carried_forward.
        var cur = DatabaseHelper.ExecuteQuery($"SELECT emp_id, leave_type_id, carried_forward FROM leave_balances WHERE balance_year={yr}");
        foreach (System.Data.DataRow r in cur.Rows) existing[$"{r["emp_id"]}_{r["leave_type_id"]}"] = Dec(r["carried_forward"]);

        var prevRem = new Dictionary<string, decimal>();
        // The previous year's remaining_days, used as the carry-forward source and also as the
        // test that an employee already has history for a type.
        var prev = DatabaseHelper.ExecuteQuery($"SELECT emp_id, leave_type_id, remaining_days FROM leave_balances WHERE balance_year={yr - 1}");
        foreach (System.Data.DataRow r in prev.Rows) prevRem[$"{r["emp_id"]}_{r["leave_type_id"]}"] = Dec(r["remaining_days"]);

        // Checked only against the types the leave-type filter kept. Filtering to a non-annual
        // type therefore skips the opening calculation and sets the note.
        bool hasAnnual = leaveTypes.Rows.Cast<System.Data.DataRow>().Any(t => Convert.ToInt32(t["is_annual"]) == 1);

        OpeningData? od = null;
        if (f.Opening)
        {
            // Opening data covers all employees and is loaded once per preview, only when the
            // checkbox is ticked and an annual type is present.
            if (hasAnnual) od = LoadOpeningData(yr);
            else note = f.Lang == 0 ? "لا يوجد نوع إجازة «سنوية» بالاسم — لم يُحتسب رصيد افتتاحى" : "No leave type named 'Annual' — opening balance not computed";
        }

        var rows = new List<AllocRow>();
        // Service years for accrual rules are measured at 1 January of the year, or at the hire
        // date if that is later.
        var asOf = new DateTime(yr, 1, 1);
        foreach (System.Data.DataRow emp in empTable.Rows)
        {
            string eid = emp["emp_code"]?.ToString() ?? "";
            string edept = emp["dept_id"]?.ToString() ?? "";
            DateTime? hire = Dt(emp["hire_date"]);
            int grade = 0;
            // Grade stays 0 when null or not numeric. An employee with grade 0 matches only
            // generic rules.
            try { if (emp["job_grade_id"] != DBNull.Value) grade = Convert.ToInt32(emp["job_grade_id"]); } catch { }
            // Example: for year 2025 an employee hired on 2025-03-10 is measured at the hire date.
            // This gives 0 service years instead of a negative span.
            DateTime hereDate = hire.HasValue && hire.Value > asOf ? hire.Value : asOf;

            foreach (System.Data.DataRow lt in leaveTypes.Rows)
            {
                string tCode = lt["code"]?.ToString() ?? "";
                decimal defDays = Dec(lt["default_days"]);
                decimal entitled = EntitledDays(rules, tCode, hire, grade, hereDate, defDays);
                // Also applies when a matching rule gives exactly 0 days, since EntitledDays
                // returns that 0 as is.
                if (entitled <= 0) entitled = defDays; // fall back to the type's default

                // A null is_carry_forward counts as no carry-forward.
                bool carry = lt["is_carry_forward"] != DBNull.Value && Convert.ToBoolean(lt["is_carry_forward"]);
                decimal maxCarry = Dec(lt["max_carry_days"]);
                bool isAnnual = Convert.ToInt32(lt["is_annual"]) == 1;
                string key = eid + "_" + tCode;
                // existCF holds the stored carried_forward when the balance exists and is 0
                // otherwise.
                bool exists = existing.TryGetValue(key, out var existCF);

                decimal carried = 0; bool isOpening = false; bool updateOpening = false; string accrualFrom = "";

                // Carry-forward takes the previous year's remaining days, capped at max_carry_days
                // when that is positive and never below zero. For example, remaining 25 with a cap
                // of 15 gives 15, and remaining -3 gives 0.
                if (carry && prevRem.ContainsKey(key))
                {
                    carried = prevRem[key];
                    if (maxCarry > 0 && carried > maxCarry) carried = maxCarry;
                    if (carried < 0) carried = 0;
                }
                else if (od != null && isAnnual && !prevRem.ContainsKey(key))
                {
                    // Reached only for annual types when opening data was loaded and the employee
                    // has no previous-year row for the type. A carry-forward type with a
                    // previous-year row always takes the first branch instead.
                    var (opening, lastWork) = ComputeOpening(od, emp, yr);
                    // A zero opening leaves the row an ordinary new or existing row. An existing
                    // row with a non-zero carried_forward is never overwritten; only an exact zero
                    // is marked for update.
                    if (opening > 0)
                    {
                        // accrual_from shows the start of the accrual window that ComputeOpening
                        // used: the last annual return, or the hire date.
                        isOpening = true; accrualFrom = lastWork?.ToString("dd/MM/yyyy") ?? "";
                        if (!exists) carried = opening;                       // رصيد جديد
                        else if (existCF == 0) { carried = opening; updateOpening = true; } // تحديث الافتتاحى الصفرى
                    }
                }

                string act; System.Windows.Media.SolidColorBrush bg, fg;
                // Label priority: an opening update first, then an existing balance, else a new
                // one. The brushes are built from hex strings through TB.
                if (updateOpening) { act = f.Lang == 0 ? "🔄 افتتاحى" : "🔄 Opening"; bg = TB("#DBEAFE"); fg = TB("#1E40AF"); }
                else if (exists) { act = f.Lang == 0 ? "✅ موجود" : "✅ Exists"; bg = TB("#DCFCE7"); fg = TB("#166534"); }
                else { act = f.Lang == 0 ? "🆕 جديد" : "🆕 New"; bg = TB("#FEF3C7"); fg = TB("#92400E"); }
                // Frozen brushes can be created here on the worker thread and still be used by the
                // grid on the UI thread.
                bg.Freeze(); fg.Freeze();

                // An existing row that is not being updated shows its stored carried_forward;
                // otherwise the computed carried value is shown. Carried prints as "—" when it is
                // zero or less.
                rows.Add(new AllocRow
                {
                    emp_code = eid, emp_no = eid, emp_name = emp["nm"]?.ToString() ?? "", dept_code = edept,
                    dept_name = deptMap.ContainsKey(edept) ? deptMap[edept] : "",
                    leave_type_code = tCode, leave_type = lt["nm"]?.ToString() ?? "",
                    entitled = entitled, carried = (exists && !updateOpening) ? existCF : carried,
                    entitled_display = entitled.ToString("N1"),
                    carried_display = (exists && !updateOpening ? existCF : carried) > 0 ? (exists && !updateOpening ? existCF : carried).ToString("N2") : "—",
                    exists = exists, exists_icon = exists ? "✅" : "⬜", action_text = act, action_bg = bg, action_fg = fg,
                    is_opening = isOpening, update_opening = updateOpening, accrual_from = accrualFrom,
                });
            }
        }
        // Rows follow employee name order, then the order in which leave types came back from the
        // query.
        return (rows, note);
    }

    /// <summary>
    /// Service years are the days from hire to asOf divided by 365.25 and floored. For example,
    /// hire 2020-07-01 with asOf 2025-01-01 gives 1645 / 365.25 ≈ 4.50, so y = 4. Rules match the
    /// type code trimmed and case-insensitively, need From ≤ y ≤ To, and must be generic (grade 0)
    /// or for the employee's grade. A grade-specific rule comes before a generic one, then the
    /// highest From wins.
    /// </summary>
    private static decimal EntitledDays(List<(string Type, int From, int To, int Grade, decimal? Days)> rules, string tCode, DateTime? hire, int grade, DateTime asOf, decimal defDays)
    {
        // Without a hire date the result is 0, which BuildRows then replaces with the type's
        // default.
        if (!hire.HasValue) return 0;
        double years = (asOf - hire.Value).TotalDays / 365.25;
        // A span that comes out negative is clamped to zero service years.
        if (years < 0) years = 0;
        int y = (int)Math.Floor(years);
        // grade-specific rule wins, then the generic rule
        var rule = rules.Where(r => string.Equals(r.Type.Trim(), tCode.Trim(), StringComparison.OrdinalIgnoreCase)
                                    && r.From <= y && r.To >= y && (r.Grade == 0 || r.Grade == grade))
                        .OrderBy(r => r.Grade == 0 ? 1 : 0).ThenByDescending(r => r.From)
                        .Select(r => (decimal?)(r.Days ?? -1m)).FirstOrDefault();
        // no matching rule, or a rule without a day count: fall back to the type's default
        if (rule.HasValue && rule.Value >= 0) return rule.Value;
        // Reached when no rule matched, or when the best rule had a null day count (mapped to -1
        // above).
        return defDays;
    }

    // ═══════════════ OPENING BALANCE ═══════════════

    /// data the accrued-opening step needs, loaded once for all employees
    private sealed class OpeningData
    {
        /// <summary>
        /// 31 December of the year before the allocation year. It is the end of every accrual
        /// window.
        /// </summary>
        public DateTime Cutoff;
        /// <summary>
        /// Used when an employee has no law_country of their own.
        /// </summary>
        public string CompanyCountry = "QA";
        public Dictionary<string, DateTime> LastReturn = new();     // approved annual leave
        /// <summary>
        /// Total unpaid days per employee, keyed by trimmed code. It shifts the milestone date in
        /// ComputeOpening.
        /// </summary>
        public Dictionary<string, int> Unpaid = new();
        /// <summary>
        /// Over-vacation days per employee, added to the unpaid days.
        /// </summary>
        public Dictionary<string, decimal> OverVacation = new();
        /// <summary>
        /// Per employee, whether emergency days come from "History" or "Manual", plus the manual
        /// day count.
        /// </summary>
        public Dictionary<string, (string Source, decimal Days)> LeaveInfo = new();
        /// <summary>
        /// Emergency rows from the leave history, kept per series label so each series can be
        /// counted once.
        /// </summary>
        public Dictionary<string, List<(string Label, DateTime? From, DateTime? To, decimal TDT)>> HistEmergency = new();
        /// <summary>
        /// Latest return from a non-emergency, non-unpaid history row. Only history emergencies
        /// after this date are deducted.
        /// </summary>
        public Dictionary<string, DateTime> HistLastNonEmergency = new();
        /// <summary>
        /// Approved emergency leave requests as date ranges, used when the source is not "History".
        /// </summary>
        public Dictionary<string, List<(DateTime From, DateTime To)>> ReqEmergency = new();
    }

    /// <summary>
    /// Every dictionary is filled for all employees, keyed by trimmed employee code. The
    /// leave_history and employee_leave_info reads are each wrapped in try, so a failure leaves
    /// those maps empty. The leave_requests reads are not wrapped, so their failures reach
    /// RunPreviewAsync as a status message.
    /// </summary>
    private static OpeningData LoadOpeningData(int yr)
    {
        var d = new OpeningData { Cutoff = new DateTime(yr - 1, 12, 31), CompanyCountry = RegionalHelper.CountryCode ?? "QA" };
        // LastReturn below keeps the latest end_date of approved annual requests that ended
        // strictly before the cutoff. The annual-type condition from LeaveSettlementPage is
        // inserted into that SQL as is.
        string cutoffStr = d.Cutoff.ToString("yyyy-MM-dd");
        string annualCond = Payroll.Payroll5.LeaveSettlementPage.AnnualTypeCond();

        // ALL employees, not only this year's eligible ones.
        foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery(
            $@"SELECT lr.emp_id, MAX(lr.end_date) AS d FROM leave_requests lr
                    INNER JOIN leave_types lt ON lr.leave_type_id = lt.code
                    WHERE lr.status = 'Approved' AND {annualCond} AND lr.end_date < '{cutoffStr}' GROUP BY lr.emp_id").Rows)
        { var dt = Dt(r["d"]); if (dt != null) d.LastReturn[r["emp_id"]?.ToString()?.Trim() ?? ""] = dt.Value; }

        // Sums the inclusive day spans of every approved request of an unpaid type, with no
        // cutoff. For example, 1 to 5 March counts as 5 days.
        foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery(
            @"SELECT lr.emp_id, SUM(DATEDIFF(day, lr.start_date, lr.end_date) + 1) AS d FROM leave_requests lr
                    INNER JOIN leave_types lt ON lr.leave_type_id = lt.code
                    WHERE ISNULL(lt.is_paid, 1) = 0 AND lr.status = 'Approved' GROUP BY lr.emp_id").Rows)
            d.Unpaid[r["emp_id"]?.ToString()?.Trim() ?? ""] = (int)Dec(r["d"]);

        try
        {
            // Takes the largest over_vacation_days within each series label, then adds these
            // across series. Only rows whose travel_from is null or before the cutoff count. For
            // example, series A with 2 and 3 plus series B with 4 gives 3 + 4 = 7.
            foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery(
                @"SELECT emp_code, SUM(ov) AS ov FROM (
                        SELECT emp_code, series_label, MAX(ISNULL(over_vacation_days,0)) AS ov FROM leave_history
                        WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')" + $" AND (travel_from IS NULL OR travel_from < '{cutoffStr}') GROUP BY emp_code, series_label) t GROUP BY emp_code").Rows)
                d.OverVacation[r["emp_code"]?.ToString()?.Trim() ?? ""] = Dec(r["ov"]);

            // A history row counts as emergency when leave_type contains the Arabic word or
            // "EMERGENCY" in any case.
            foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery(
                @"SELECT emp_code, series_label, travel_from, travel_to, ISNULL(total_days_taken,0) AS tdt
                        FROM leave_history WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND (leave_type LIKE N'%طارئ%' OR UPPER(leave_type) LIKE '%EMERGENCY%')").Rows)
            {
                string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                // Creates the employee's list on first sight, then appends to it.
                if (!d.HistEmergency.TryGetValue(code, out var list)) d.HistEmergency[code] = list = new();
                list.Add((r["series_label"]?.ToString() ?? "", Dt(r["travel_from"]), Dt(r["travel_to"]), Dec(r["tdt"])));
            }
            // Only rows with a travel_to are considered, and rows whose pay_type is Unpaid are
            // left out of this latest-return date.
            foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery(
                "SELECT emp_code, MAX(travel_to) AS d FROM leave_history\n                        WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')" +
                " AND NOT (leave_type LIKE N'%طارئ%' OR UPPER(leave_type) LIKE '%EMERGENCY%') AND ISNULL(pay_type, N'') <> N'Unpaid' AND travel_to IS NOT NULL GROUP BY emp_code").Rows)
            { var dt = Dt(r["d"]); if (dt != null) d.HistLastNonEmergency[r["emp_code"]?.ToString()?.Trim() ?? ""] = dt.Value; }
        }
        catch { }

        // unpaid leave logged directly in the history (no request_code): each distinct date range counted once
        try
        {
            // These history-only unpaid ranges are added onto the request-based totals already in
            // Unpaid, not in place of them.
            foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery(
                @"SELECT emp_code, SUM(d) AS d FROM (
                        SELECT DISTINCT emp_code, travel_from, travel_to, DATEDIFF(day, travel_from, travel_to) + 1 AS d FROM leave_history
                        WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND pay_type = N'Unpaid' AND ISNULL(request_code, N'') = N''
                          AND travel_from IS NOT NULL AND travel_to IS NOT NULL AND travel_from < '" + cutoffStr + @"') t GROUP BY emp_code").Rows)
            { string c = r["emp_code"]?.ToString()?.Trim() ?? ""; int inc = d.Unpaid.TryGetValue(c, out var prev) ? prev : 0; d.Unpaid[c] = inc + (int)Dec(r["d"]); }
        }
        catch { }

        // per-employee source of the unaccrued emergency days and the manual day count
        try
        {
            // A null source counts as "Manual" and a null day count as 0.
            foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery(
                "SELECT emp_code, ISNULL(unaccrued_source,'Manual') AS src, ISNULL(emergency_unaccrued_days,0) AS em FROM employee_leave_info"
                ).Rows)
            {
                string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                // If an employee has several rows, only the first one returned is kept.
                if (!d.LeaveInfo.ContainsKey(code))
                    d.LeaveInfo[code] = (r["src"]?.ToString() ?? "Manual", Dec(r["em"]));
            }
        }
        catch { }

        // Approved emergency requests with both dates present. An emergency type is recognised by
        // its Arabic or English name.
        foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery(
            @"SELECT lr.emp_id, lr.start_date, lr.end_date FROM leave_requests lr
                    INNER JOIN leave_types lt ON lr.leave_type_id = lt.code
                    WHERE lr.status = 'Approved' AND lr.start_date IS NOT NULL AND lr.end_date IS NOT NULL
                      AND (lt.aname LIKE N'%طارئ%' OR lt.ename LIKE '%Emergency%' OR lt.ename LIKE '%emergency%')").Rows)
        {
            string code = r["emp_id"]?.ToString()?.Trim() ?? "";
            if (!d.ReqEmergency.TryGetValue(code, out var list)) d.ReqEmergency[code] = list = new();
            // Both dates are converted directly, since the query already excludes null dates.
            list.Add((Convert.ToDateTime(r["start_date"]), Convert.ToDateTime(r["end_date"])));
        }
        return d;
    }

    /// accrued annual-leave days from the last return (or hire date) up to the cutoff
    private static (decimal Days, DateTime? LastWork) ComputeOpening(OpeningData od, System.Data.DataRow emp, int yr)
    {
        // Returns the opening days and the start of the accrual window. The window runs from the
        // last annual return (or the hire date) to the cutoff. Emergency days are taken off the
        // window, and the days are then turned into leave with the employee's country rates or
        // their own yearly rate.
        string code = emp["emp_code"]?.ToString()?.Trim() ?? "";
        DateTime? empHire = Dt(emp["hire_date"]);
        // Without a hire date there is no window, so the opening is 0 and BuildRows adds nothing.
        if (empHire == null) return (0, null);

        DateTime lastWorkingDate = od.Cutoff;
        DateTime lastLeaveReturned = od.LastReturn.TryGetValue(code, out var lr) ? lr : empHire.Value;
        // A window that starts after the cutoff gives 0. For example, an employee hired on
        // 2025-03-01, previewed for 2025 with a cutoff of 2024-12-31, gets no opening.
        if (lastLeaveReturned > lastWorkingDate) return (0, lastLeaveReturned);

        int emergencyDeducted = 0;
        // Employees without a leave-info row are treated as Manual with 0 days.
        var calc = od.LeaveInfo.TryGetValue(code, out var ec) ? ec : (Source: "Manual", Days: 0m);
        od.HistEmergency.TryGetValue(code, out var empHistEm);

        if (string.Equals(calc.Source, "History", StringComparison.OrdinalIgnoreCase))
        {
            // أكبر فترة طارئة لكل سلسلة بعد آخر إجازة غير طارئة (أو 1900 إن لم توجد)، داخل النافذة
            DateTime floor = od.HistLastNonEmergency.TryGetValue(code, out var fl) ? fl : new DateTime(1900, 1, 1);
            // Within each series, the longest span is kept: the inclusive date span when both
            // dates exist, otherwise total_days_taken. The series results are then added up. For
            // example, one series with spans of 3 and 5 days counts as 5.
            if (empHistEm != null)
                emergencyDeducted = (int)Math.Round(empHistEm
                    .Where(h => h.From != null && h.From.Value < lastWorkingDate && h.From.Value > floor)
                    .GroupBy(h => h.Label)
                    .Sum(g => g.Max(h => h.From.HasValue && h.To.HasValue ? (decimal)((h.To.Value - h.From.Value).TotalDays + 1) : h.TDT)));
        }
        else if (od.ReqEmergency.TryGetValue(code, out var empReqEm))
        {
            // Counts only requests lying wholly inside the window, in inclusive days. A request
            // that overlaps the window edge is not counted.
            emergencyDeducted = (int)empReqEm
                .Where(x => x.From >= lastLeaveReturned && x.To <= lastWorkingDate)
                .Sum(x => (x.To - x.From).TotalDays + 1);
        }

        // The manual day count is used when nothing was deducted and the employee has no history
        // emergency rows. This holds even when the source is "History".
        if (emergencyDeducted == 0 && (empHistEm == null || empHistEm.Count == 0))
            emergencyDeducted = (int)Math.Round(calc.Days);

        // Inclusive window days minus emergency days, never below zero. For example, last return
        // 2024-06-30 with cutoff 2024-12-31 gives 184 + 1 = 185, and after 3 emergency days, 182.
        int workingDays = (int)Math.Max(0, (lastWorkingDate - lastLeaveReturned).TotalDays + 1 - emergencyDeducted);
        od.OverVacation.TryGetValue(code, out decimal ovDec);
        int ovDays = (int)Math.Round(ovDec);
        // This total only moves the milestone date below; it is not taken off workingDays.
        int unpaidDays = (od.Unpaid.TryGetValue(code, out int unp) ? unp : 0) + ovDays;   // unpaid + over-vacation days

        var rawLaw = emp["law_country"]?.ToString() ?? "";
        // The employee's law_country, in upper case, wins over the company country.
        string cc = !string.IsNullOrWhiteSpace(rawLaw) ? rawLaw.ToUpperInvariant() : od.CompanyCountry;
        double custom = 0;
        try { if (emp["leave_days_year"] != DBNull.Value) custom = Convert.ToDouble(emp["leave_days_year"]); } catch { }
        // EOSCalculator is asked for the yearly leave days at 0 and at 99 service years. These are
        // the rates before and after the service milestone.
        int priorDays = EOSCalculator.GetAnnualLeaveDays(cc, 0, "Default");
        int laterDays = EOSCalculator.GetAnnualLeaveDays(cc, 99, "Default");
        decimal days;

        if (custom > 0)
        {
            // Example: 182 working days at a custom rate of 30 gives 182 × 30 / 365 ≈ 14.96.
            days = (decimal)(workingDays * custom / 365.0); // custom per-employee annual rate
        }
        else if (priorDays == laterDays)
        {
            // When both rates are equal there is no milestone to split on.
            days = (decimal)(workingDays * laterDays / 365.0); // single flat rate
        }
        else
        {
            // The milestone comes after 10 years of service for "EG" and after 5 years otherwise,
            // pushed later by the unpaid days plus one. For example, hire 2018-01-01 with 9 unpaid
            // days and a 5-year milestone gives 2023-01-11.
            decimal dm = cc.ToUpperInvariant() == "EG" ? 10m : 5m;
            DateTime milestone = empHire.Value.AddYears((int)dm).AddDays(unpaidDays + 1);
            // The later rate applies when the whole window starts on or after the milestone. The
            // earlier rate applies when the window ends on or before it.
            if (lastLeaveReturned >= milestone) days = (decimal)(workingDays * laterDays / 365.0);
            else if (lastWorkingDate <= milestone) days = (decimal)(workingDays * priorDays / 365.0);
            else
            {
                // The window is split at the milestone: days before it exclude the milestone day,
                // and days after it include the cutoff day. Emergency days come off the earlier
                // part first, and any excess comes off the later part. For example, 100 days
                // before and 85 after, with rates 21 and 30, gives (2100 + 2550) / 365 ≈ 12.74.
                double dbm = (milestone - lastLeaveReturned).TotalDays;
                double dam = (lastWorkingDate - milestone).TotalDays + 1;
                dbm -= emergencyDeducted;
                if (dbm < 0) { dam += dbm; dbm = 0; }
                days = (decimal)((dbm * priorDays + dam * laterDays) / 365.0);
            }
        }
        // Rounded to two decimals. The window start is returned as well, for the accrual-from
        // column.
        return (Math.Round(days, 2), lastLeaveReturned);
    }

    private void UpdateKPIs()
    {
        // The KPIs show distinct employees, distinct leave types, existing rows, rows to be
        // written (new or opening update) and the total of entitled plus carried days.
        if (_allRows == null) return;
        txtK1.Text = _allRows.Select(r => r.emp_code).Distinct().Count().ToString();
        txtK2.Text = _allRows.Select(r => r.leave_type_code).Distinct().Count().ToString();
        txtK3.Text = _allRows.Count(r => r.exists).ToString();
        // An opening-update row is also an existing row, so it counts in both the existing and the
        // to-create figures.
        txtK4.Text = _allRows.Count(r => !r.exists || r.update_opening).ToString();
        txtK5.Text = _allRows.Sum(r => r.entitled + r.carried).ToString("N1");
    }

    private void ApplyFilter()
    {
        if (_allRows == null) return;
        // Matching is a case-insensitive substring test on name, employee number and department
        // name.
        string f = txtSearch.Text?.Trim().ToLower() ?? "";
        // Always builds a new list, so the grid is given a fresh ItemsSource even when the search
        // is empty.
        _filtered = string.IsNullOrEmpty(f) ? _allRows.ToList() : _allRows.Where(r => r.emp_name.ToLower().Contains(f) || r.emp_no.ToLower().Contains(f) || r.dept_name.ToLower().Contains(f)).ToList();
        dgAlloc.ItemsSource = _filtered;
    }

    // ═══════════════ ALLOCATE ═══════════════

    private async void BtnAllocate_Click(object s, RoutedEventArgs e)
    {
        // Ignored while a preview or another allocation is running.
        if (_busy) return;
        if (_allRows.Count == 0)
        {
            UpdateStatus(_language == 0 ? "اضغط «معاينة» أولاً لعرض الأرصدة المطلوب تخصيصها" : "Click 'Preview' first to list the balances to allocate", false);
            return;
        }
        // Rows with no balance for the year are inserted.
        var toCreate = _allRows.Where(r => !r.exists).ToList();   // NEW balances
        // Existing rows whose carried_forward was zero at preview time get the computed opening.
        var toUpdate = _allRows.Where(r => r.update_opening).ToList(); // existing with 0 opening → enrich
        if (toCreate.Count == 0 && toUpdate.Count == 0)
        {
            UpdateStatus(_language == 0 ? "كل الأرصدة المعروضة موجودة بالفعل — لا يوجد ما يُنشأ" : "All listed balances already exist — nothing to create", false);
            return;
        }

        // Taken from the preview, not from the year combo.
        int yr = _previewYear;
        string confirm = _language == 0
            ? $"إنشاء {toCreate.Count} رصيد جديد لسنة {yr}{(toUpdate.Count > 0 ? $" وتحديث الرصيد الافتتاحى لـ {toUpdate.Count} رصيد موجود" : "")}؟"
            : $"Create {toCreate.Count} new balances for {yr}{(toUpdate.Count > 0 ? $" and update the opening balance of {toUpdate.Count} existing ones" : "")}?";
        // Nothing is written unless the user answers Yes.
        if (MessageBox.Show(confirm, "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

        _busy = true;
        progBar.IsIndeterminate = true; progBar.Visibility = Visibility.Visible;
        UpdateStatus(_language == 0 ? "جارٍ التخصيص..." : "Allocating...", true);
        try
        {
            // Created on the UI thread, so each report runs there and can touch the progress bar.
            // It switches the bar from indeterminate to a done/total count.
            var progress = new Progress<(int done, int total)>(p =>
            {
                progBar.IsIndeterminate = false;
                // Kept at least 1, so a total of zero does not give a zero maximum.
                progBar.Maximum = Math.Max(1, p.total);
                progBar.Value = p.done;
                UpdateStatus(_language == 0 ? $"جارٍ تسجيل المزامنة {p.done}/{p.total}" : $"Queuing sync {p.done}/{p.total}", true);
            });
            // The database work and the sync queueing run on a worker thread, and an exception
            // from there lands in the catch below.
            await System.Threading.Tasks.Task.Run(() => DoAllocate(yr, toCreate, toUpdate, progress));

            // Cleared before the follow-up preview, because RunPreviewAsync returns at once while
            // _busy is set.
            _busy = false;
            string done2 = _language == 0
                ? $"تم تخصيص {toCreate.Count} رصيد{(toUpdate.Count > 0 ? $" وتحديث {toUpdate.Count} افتتاحى" : "")} بنجاح ✅"
                : $"{toCreate.Count} balances allocated{(toUpdate.Count > 0 ? $", {toUpdate.Count} opening updated" : "")} ✅";
            // Rebuilds the rows so the just-written balances now show as existing, with the
            // success text as the status.
            await RunPreviewAsync(done2);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
        finally
        {
            progBar.IsIndeterminate = false; progBar.Visibility = Visibility.Collapsed;
            // Cleared in finally, so a failed allocation does not leave the page locked.
            _busy = false;
        }
    }

    /// runs one statement on the batch's own connection and transaction
    private static void Exec(string sql, SqlConnection conn, SqlTransaction tx)
    { using var cmd = new SqlCommand(sql, conn, tx); cmd.CommandTimeout = 600; cmd.ExecuteNonQuery(); }

    /// <summary>
    /// Works out the year's period bounds and collects the earlier periods that will be archived.
    /// It then writes all rows through a temporary table inside one transaction from
    /// DatabaseHelper.ExecuteTransaction, and afterwards queues sync records for each changed row.
    /// </summary>
    private void DoAllocate(int yr, List<AllocRow> toCreate, List<AllocRow> toUpdate, IProgress<(int done, int total)> progress)
    {
        var start = new DateTime(yr, 1, 1);
        // For example, year 2025 gives the period 2025-01-01 to 2025-12-31.
        var end = start.AddYears(1).AddDays(-1);
        string psS = start.ToString("yyyy-MM-dd"), peS = end.ToString("yyyy-MM-dd");
        // The machine name, with quotes doubled, is written into the pc_nm column of each inserted
        // row.
        string pc = S(Environment.MachineName);         // inlined literal

        // ── earlier periods still active for the pairs being created (archived by the batch) ──
        var createKeys = new HashSet<string>(toCreate.Select(r => r.emp_code + "\x01" + r.leave_type_code));
        // Still-active earlier periods of the pairs being created are gathered before the batch
        // archives them, so they can be queued for sync later. Keys join the two codes with \x01.
        var prevList = new List<(string Emp, string Lt, int PrevYear)>();
        foreach (System.Data.DataRow row in DatabaseHelper.ExecuteQuery($"SELECT emp_id, leave_type_id, balance_year FROM leave_balances WHERE balance_year < {yr} AND ISNULL(is_active_period, 1) = 1").Rows)
        {
            string empId = row["emp_id"]?.ToString() ?? "";
            string ltId = row["leave_type_id"]?.ToString() ?? "";
            if (createKeys.Contains(empId + "\x01" + ltId)) prevList.Add((empId, ltId, Convert.ToInt32(row["balance_year"])));
        }

        // The column order matches #alloc. is_new is true for rows to insert and false for opening
        // updates.
        var tbl = new System.Data.DataTable();
        tbl.Columns.Add("emp_id", typeof(string));
        tbl.Columns.Add("leave_type_id", typeof(string));
        tbl.Columns.Add("entitled", typeof(decimal));
        tbl.Columns.Add("carried", typeof(decimal));
        tbl.Columns.Add("is_new", typeof(bool));
        foreach (var a in toCreate) tbl.Rows.Add(a.emp_code, a.leave_type_code, a.entitled, a.carried, true);
        foreach (var a in toUpdate) tbl.Rows.Add(a.emp_code, a.leave_type_code, a.entitled, a.carried, false);

        // Every statement below uses the connection and transaction handed in, and the bulk copy
        // runs inside the same transaction.
        DatabaseHelper.ExecuteTransaction((conn, tx) =>
        {
            // DATABASE_DEFAULT collation makes the temp table's text columns match the database.
            // This lets the joins with leave_balances compare them even when tempdb has a
            // different collation.
            Exec(@"CREATE TABLE #alloc (emp_id NVARCHAR(50) COLLATE DATABASE_DEFAULT, leave_type_id NVARCHAR(50) COLLATE DATABASE_DEFAULT,
                        entitled DECIMAL(18,2), carried DECIMAL(18,2), is_new BIT)", conn, tx);

            // One bulk copy loads every row into #alloc, instead of one insert per balance.
            using (var bulk = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, tx))
            { bulk.DestinationTableName = "#alloc"; bulk.BulkCopyTimeout = 600; bulk.WriteToServer(tbl); }

            // إنشاء: حذف أى صف لنفس السنة وأرشفة الفترات السابقة، ثم الإدراج النظيف
            Exec($@"DELETE lb FROM leave_balances lb INNER JOIN #alloc a ON lb.emp_id = a.emp_id AND lb.leave_type_id = a.leave_type_id
                        WHERE a.is_new = 1 AND lb.balance_year = {yr}", conn, tx);
            // Runs after the same-year delete above, and only for new pairs. Earlier periods that
            // are still active are marked inactive, so the inserted row becomes the single active
            // period.
            Exec($@"UPDATE lb SET is_active_period = 0, modified_by = {App.UserCode}, modified_date = GETDATE()
                        FROM leave_balances lb INNER JOIN #alloc a ON lb.emp_id = a.emp_id AND lb.leave_type_id = a.leave_type_id
                        WHERE a.is_new = 1 AND lb.balance_year < {yr} AND ISNULL(lb.is_active_period, 1) = 1", conn, tx);
            // New rows start with remaining = entitled + carried and zero adjustment, taken and
            // pending days. They cover the full calendar year and are flagged active.
            Exec($@"INSERT INTO leave_balances(emp_id,leave_type_id,balance_year,entitled_days,carried_forward,
                            adjustment_days,taken_days,pending_days,remaining_days,
                            period_start_date, period_end_date, is_active_period,
                            company_id, created_by,created_date,Iding,pc_nm)
                        SELECT a.emp_id, a.leave_type_id, {yr}, a.entitled, a.carried, 0, 0, 0, a.entitled + a.carried,
                            '{psS}', '{peS}', 1, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{pc}'
                        FROM #alloc a WHERE a.is_new = 1", conn, tx);
            // تحديث الرصيد الافتتاحى على الصفوف الموجودة الصفرية
            Exec($@"UPDATE lb SET carried_forward = a.carried, remaining_days = ISNULL(lb.remaining_days, 0) + a.carried,
                            modified_by = {App.UserCode}, modified_date = GETDATE()
                        FROM leave_balances lb INNER JOIN #alloc a ON lb.emp_id = a.emp_id AND lb.leave_type_id = a.leave_type_id
                        WHERE a.is_new = 0 AND lb.balance_year = {yr} AND ISNULL(lb.carried_forward, 0) = 0", conn, tx);
            // The update above touches only rows whose carried_forward is still zero at write
            // time, and adds the carried days onto remaining_days. For example, 20 + 12.5 gives
            // 32.5. The temp table is dropped inside the same transaction.
            Exec("DROP TABLE #alloc", conn, tx);
        });

        // ── queue the changes for sync ──
        if (_syncService == null) return;

        // Updated rows are read back after the write, so sync carries the stored carried_forward
        // and remaining_days values.
        var existingNew = new Dictionary<string, (decimal Cf, decimal Rem)>();
        if (toUpdate.Count > 0)
        {
            var keys = new HashSet<string>(toUpdate.Select(r => r.emp_code + "\x01" + r.leave_type_code));
            foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery($"SELECT emp_id, leave_type_id, carried_forward, remaining_days FROM leave_balances WHERE balance_year = {yr}").Rows)
            {
                string k = r["emp_id"]?.ToString() + "\x01" + r["leave_type_id"]?.ToString();
                if (keys.Contains(k)) existingNew[k] = (Dec(r["carried_forward"]), Dec(r["remaining_days"]));
            }
        }

        // Progress is reported every 200 items and at the last one, so the UI is not flooded with
        // updates.
        int total = prevList.Count + toCreate.Count + existingNew.Count, done = 0;
        // One sync update is queued for each archived earlier period.
        foreach (var p in prevList)  // earlier periods archived (is_active_period=0)
        {
            var oldKey = new { emp_id = p.Emp, leave_type_id = p.Lt, balance_year = p.PrevYear, is_active_period = false };
            _syncService.TrackUpdate("leave_balances", 0, oldKey, oldKey);
            done++; if (done % 200 == 0 || done == total) progress.Report((done, total));
        }
        foreach (var a in toCreate)
        {
            // The insert payload repeats the values written by the batch, including the same
            // period dates.
            var newKey = new { emp_id = a.emp_code, leave_type_id = a.leave_type_code, balance_year = yr, entitled_days = a.entitled, carried_forward = a.carried, adjustment_days = 0, taken_days = 0, pending_days = 0, remaining_days = a.entitled + a.carried, period_start_date = psS, period_end_date = peS, is_active_period = true, company_id = 0 };
            _syncService.TrackInsert("leave_balances", 0, newKey);
            done++; if (done % 200 == 0 || done == total) progress.Report((done, total));
        }
        // existing rows whose opening balance was updated: only the changed fields
        foreach (var kv in existingNew)
        {
            // Splits the key back into the employee and leave type codes.
            var parts = kv.Key.Split('\x01');
            var oldKey = new { emp_id = parts[0], leave_type_id = parts[1], balance_year = yr, carried_forward = kv.Value.Cf, remaining_days = kv.Value.Rem };
            _syncService.TrackUpdate("leave_balances", 0, oldKey, oldKey);
            done++; if (done % 200 == 0 || done == total) progress.Report((done, total));
        }
    }

    // ═══════════════ PRINT ═══════════════

    private void BtnPrint_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Printing uses the searched rows. With none, only a status message is shown.
            if (_filtered == null || _filtered.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

            // تجهيز الإحصاءات والعناوين
            App.doc_orin = "1";
            // The report reads its title and subtitles from shared App fields. The subtitles copy
            // the KPI labels and values as they currently show.
            App.rep_hed1 = txtPageTitle.Text;
            App.rep_sub_hed1 = $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text}";
            App.rep_sub_hed2 = $"{lblK4.Text}: {txtK4.Text} | {lblK5.Text}: {txtK5.Text}";
            App.rep_sub_hed3 = "";
            App.rep_sub_hed4 = "";

            // تنظيف أعمدة التقرير
            for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
            // Resets the shared column settings so leftovers from a previously printed report do
            // not carry over.
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
            for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

            // الأعمدة من رؤوس الشبكة، والصفوف من _filtered
            int cidx = 10;
            // Report columns take the grid headers, so they follow the current language.
            App.rep_cols[1] = colEmpNo.Header?.ToString() ?? "";
            App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
            App.rep_cols[3] = colDept.Header?.ToString() ?? "";
            App.rep_cols[4] = colType.Header?.ToString() ?? "";
            App.rep_cols[5] = colEntitled.Header?.ToString() ?? "";
            App.rep_cols[6] = colCarried.Header?.ToString() ?? "";
            App.rep_cols[7] = colFrom.Header?.ToString() ?? "";
            App.rep_cols[8] = colExists.Header?.ToString() ?? "";
            App.rep_cols[9] = colAction.Header?.ToString() ?? "";

            // Relative widths for the nine columns; the name column gets the most room.
            App.rep_cols_w[1] = 1.5; App.rep_cols_w[2] = 5.0; App.rep_cols_w[3] = 3.0;
            App.rep_cols_w[4] = 3.0; App.rep_cols_w[5] = 2.0; App.rep_cols_w[6] = 2.0;
            App.rep_cols_w[7] = 2.2; App.rep_cols_w[8] = 1.5; App.rep_cols_w[9] = 2.0;

            // Columns 10 to 26 are given zero width, so only the nine filled columns show.
            for (int i = cidx; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

            // Every shared data array has one slot more than there are rows. Arrays past data9 and
            // the signature and footer arrays stay empty.
            int n = _filtered.Count + 1;
            App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
            App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
            App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
            App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
            App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
            App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
            App.data25 = new string[n]; App.data26 = new string[n];
            App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
            App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n];
            App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
            App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
            App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n];
            App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n];
            App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
            App.datalast13 = new string[n]; App.datalast14 = new string[n];
            App.data_back_color = new System.Drawing.Color[n];
            App.data_Fore_color = new System.Drawing.Color[n];

            // Copies the display strings rather than the numbers, so the report shows the same
            // formatting as the grid.
            for (int i = 0; i < _filtered.Count; i++)
            {
                var r = _filtered[i];
                App.data1[i] = r.emp_no; App.data2[i] = r.emp_name; App.data3[i] = r.dept_name; App.data4[i] = r.leave_type;
                App.data5[i] = r.entitled_display; App.data6[i] = r.carried_display; App.data7[i] = r.accrual_from; App.data8[i] = r.exists_icon; App.data9[i] = r.action_text;
            }

            App.ReportName = txtPageTitle.Text;
            // Shown modally, so the report fields stay in place until the preview closes.
            var previewWin = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
            previewWin.ApplyTheme(_isDarkMode);
            previewWin.ShowDialog();
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    // ═══════════════ HELP / UI / THEME ═══════════════

    private void BtnHelp_Click(object s, RoutedEventArgs e)
    {
        // The help window follows the page's language and theme and is owned by the hosting
        // window.
        var w = new Windows.AllocHelpWindow(_language);
        w.ApplyTheme(_isDarkMode);
        w.Owner = Window.GetWindow(this);
        w.ShowDialog();
    }

    /// <summary>
    /// Only hides the page; its state and rows are kept.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

    private void BtnClose_Click(object s, RoutedEventArgs e)
    {
        // Inside the desktop window the page is closed through that window. Otherwise it is
        // detached from its ContentControl parent.
        if (Window.GetWindow(this) is desktop desktopWindow) desktopWindow.CloseCurrentPage();
        else if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
    }

    private void UpdateStatus(string msg, bool ok)
    {
        // A toast failure is ignored, so the status text and indicator are still updated.
        try { Toast.Status(this, msg, ok); } catch { }
        txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
    }

    /// <summary>
    /// Parses a "#RRGGBB" string into a new unfrozen brush each time it is called.
    /// </summary>
    private static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Swaps the page-level brush resources, which the XAML is expected to pick up through resource
    /// lookups.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        if (isDarkMode)
        {
            mainGrid.Background = TB("#0F172A");
            Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
            Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155");
        }
        else
        {
            mainGrid.Background = TB("#F1F5F9");
            Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
            Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["BorderBrush"] = TB("#E2E8F0");
        }
    }

    /// <summary>
    /// Besides the texts, sets FlowDirection: right-to-left for Arabic and left-to-right for
    /// English. The grid column headers set here are also the ones the print button copies.
    /// </summary>
    private void ApplyLanguage()
    {
        if (_language == 0)
        {
            this.FlowDirection = FlowDirection.RightToLeft;
            txtPageTitle.Text = "التخصيص السنوي"; txtPageSubtitle.Text = "توزيع أرصدة الإجازات لكل الموظفين حسب السياسات";
            lblK1.Text = "موظفون"; lblK2.Text = "أنواع إجازة"; lblK3.Text = "أرصدة موجودة"; lblK4.Text = "سيتم إنشاؤها"; lblK5.Text = "إجمالي الأيام";
            txtPreviewBtn.Text = "معاينة"; txtAllocateBtn.Text = "تخصيص الآن";
            lblYear.Text = "السنة"; lblDept.Text = "القسم"; lblLeaveType.Text = "نوع الإجازة"; lblProject.Text = "المشروع"; lblEmployee.Text = "الموظف";
            chkOpening.Content = "احتساب الرصيد الافتتاحى (المتراكم من آخر رجوع أو التعيين)";
            chkOpening.ToolTip = "لمن ليس له رصيد للسنة السابقة: يُرحَّل للإجازة السنوية المتراكم من آخر رجوع من إجازة سنوية معتمدة (أو تاريخ التعيين) حتى 31/12 من السنة السابقة، بنفس معادلة تسوية الإجازة.\nتنبيه: إذا لم يُرفع سجل الإجازات السابقة فسيُحتسب المتراكم من تاريخ التعيين.";
            colEmpNo.Header = "الرقم"; colEmpName.Header = "الموظف"; colDept.Header = "القسم"; colType.Header = "نوع الإجازة";
            colEntitled.Header = "مستحق"; colCarried.Header = "مرحّل"; colFrom.Header = "متراكم من"; colExists.Header = "موجود"; colAction.Header = "الإجراء";
            txtSearch.ToolTip = "بحث";
            txtStatus.Text = "جاهز — اضغط 'معاينة' للبدء";
        }
        else
        {
            this.FlowDirection = FlowDirection.LeftToRight;
            txtPageTitle.Text = "Annual Allocation"; txtPageSubtitle.Text = "Allocate leave balances for all employees per policies";
            lblK1.Text = "Employees"; lblK2.Text = "Leave Types"; lblK3.Text = "Existing"; lblK4.Text = "To Create"; lblK5.Text = "Total Days";
            txtPreviewBtn.Text = "Preview"; txtAllocateBtn.Text = "Allocate Now";
            lblYear.Text = "Year"; lblDept.Text = "Department"; lblLeaveType.Text = "Leave Type"; lblProject.Text = "Project"; lblEmployee.Text = "Employee";
            chkOpening.Content = "Compute opening balance (accrued since last return or hire date)";
            chkOpening.ToolTip = "For employees with no previous-year balance: carries forward to annual leave the days accrued since the last return from an approved annual leave (or the hire date) up to 31/12 of the previous year, using the Leave Settlement formula.\nNote: if past leave history was not imported, accrual is counted from the hire date.";
            colEmpNo.Header = "No"; colEmpName.Header = "Employee"; colDept.Header = "Department"; colType.Header = "Leave Type";
            colEntitled.Header = "Entitled"; colCarried.Header = "Carried"; colFrom.Header = "Accrued From"; colExists.Header = "Exists"; colAction.Header = "Action";
            txtSearch.ToolTip = "Search";
            txtStatus.Text = "Ready — click 'Preview' to start";
        }
    }
}
