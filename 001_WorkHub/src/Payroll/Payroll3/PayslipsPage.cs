/*
 * Shows the payslips of one pay period, lets the user narrow them down, and prints them. At
 * construction the period and department combos are filled, and `_loaded` is set last so that
 * selection events raised during setup do nothing. A period change runs a background load that
 * fills `_allRows`, then `LoadProjects` attaches each employee's project to those rows.
 * Department, project and search changes only re-filter `_allRows` into `_filteredRows`, which
 * feeds the grid and Print All. Selecting a grid row fills the detail panel. Both print buttons
 * build one page per payslip with `BuildPayslipVisual`.
 */
using System.Data;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;

using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll3;

public partial class PayslipsPage : UserControl, IThemeable
{
    /// <summary>
    /// Language switch used throughout: 0 picks Arabic texts and `aname`/`_ar` columns, and any
    /// other value picks English.
    /// </summary>
    private int _language;
    /// <summary>
    /// Current theme flag, refreshed whenever `ApplyTheme` is called. It is also passed to the help
    /// window.
    /// </summary>
    private bool _isDarkMode;
    /// <summary>
    /// Gate for the selection and text handlers. While it is false, events raised by filling the
    /// combos in the constructor neither load nor filter.
    /// </summary>
    private bool _loaded = false;
    /// <summary>
    /// Every payslip of the selected period, rebuilt on each load. `LoadProjects` later writes the
    /// project code and name onto these same objects.
    /// </summary>
    private List<PayslipRow> _allRows = new();
    /// <summary>
    /// Rows that pass the department, project and search filters. The grid shows this list, and
    /// Print All prints exactly this list.
    /// </summary>
    private List<PayslipRow> _filteredRows = new();

    // تحميل القسائم في الخلفية عشان الواجهة متفضلش معلقة وقت التحميل
    private bool _fillingProjects = false;
    /// <summary>
    /// Task of the load loop currently running. A non-null, uncompleted task means a load is in
    /// progress and new requests must join it.
    /// </summary>
    private System.Threading.Tasks.Task? _bgRunLoadData;
    /// <summary>
    /// Set when a load is requested while one is running. The loop then runs once more and reads
    /// whatever period is selected at that time.
    /// </summary>
    private bool _bgAgainLoadData;

    /// <summary>
    /// The permission check runs right after `InitializeComponent`. When it fails, the constructor
    /// returns before texts, theme or combos are set up, and `_loaded` stays false, so no handler
    /// ever loads or filters.
    /// </summary>
    public PayslipsPage()
    {
        // Language and theme are read once from `App`. A later change to `App.Language` does not
        // relabel this page unless `ApplyLanguage` runs again.
        InitializeComponent(); _language = App.Language; _isDarkMode = App.IsDarkMode;
        // بوابة الصلاحيات: قسائم الرواتب تتطلب صلاحية التقارير
        if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "payroll", true)) return;
        // Texts are applied before the theme. Neither step depends on data, so both run before any
        // query.
        ApplyLanguage(); ApplyTheme(_isDarkMode);
        // `FillProjects` runs while `_allRows` is still empty, so the project combo starts with
        // only the "all projects" entry. `_loaded` is set last so the `SelectedIndex` change made
        // in `LoadPeriods` does not start a load.
        LoadPeriods(); LoadDepartments(); FillProjects(); _loaded = true;
    }

    /// <summary>
    /// Project code currently filtered on. An empty string means no project filter. Codes are
    /// compared ignoring case.
    /// </summary>
    private string _filterProject = "";

    /// <summary>
    /// Fills the period combo with periods whose status is Processed, Approved or Closed. Any query
    /// failure is swallowed and leaves the combo empty.
    /// </summary>
    private void LoadPeriods()
    {
        try
        {
            // The display name falls back to `aname` when the chosen language column is NULL.
            string nc = _language == 0 ? "aname" : "ename";
            // Ordered by year and then month, newest first, so index 0 is the most recent eligible
            // period.
            var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nc}, aname) AS pname
                    FROM pay_periods
                    WHERE period_status IN (N'Processed',N'Approved',N'Closed')
                    ORDER BY pay_year DESC, pay_month DESC");
            // Each item's Tag holds the period code as text. `LoadDataCore` parses it back to an
            // int.
            foreach (DataRow r in dt.Rows) cmbPeriod.Items.Add(new ComboBoxItem { Content = r["pname"]?.ToString() ?? "", Tag = r["code"].ToString() });
            // Selecting the first period raises `CmbPeriod_Changed`, but during construction
            // `_loaded` is still false, so no load starts here.
            if (cmbPeriod.Items.Count > 0) cmbPeriod.SelectedIndex = 0;
        }
        catch { }
    }

    /// <summary>
    /// Appends active departments to whatever the combo already holds. Any item whose Tag does not
    /// parse to a positive number acts as "no department filter" in `ApplyDeptFilter`. Failures are
    /// swallowed.
    /// </summary>
    private void LoadDepartments()
    {
        try
        {
            // The same column name is used in ORDER BY, so the list is sorted by the
            // language-specific name. Rows where that name is NULL sort together.
            string nc = _language == 0 ? "aname" : "ename";
            // Department codes go into Tag as text and are compared with each row's numeric
            // `dept_id` after parsing.
            var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nc}, aname) AS dname
                    FROM departments WHERE is_active=1
                    ORDER BY {nc}");
            // The display falls back to an empty string if the name column comes back NULL.
            foreach (DataRow r in dt.Rows) cmbDepartment.Items.Add(new ComboBoxItem { Content = r["dname"]?.ToString() ?? "", Tag = r["code"].ToString() });
        }
        catch { }
    }

    /// <summary>
    /// Only a period change goes back to the database. The other filters work on rows already in
    /// memory.
    /// </summary>
    private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e)       { if (_loaded) LoadData(); }
    // الفلتر (قسم/مشروع/بحث) بيتطبق محلياً من غير إعادة تحميل
    private void CmbDept_Changed(object s, SelectionChangedEventArgs e)         { if (_loaded) ApplyDeptFilter(); }
    /// <summary>
    /// `_fillingProjects` blocks this handler while `FillProjects` replaces `ItemsSource` and
    /// `SelectedValue`, because those assignments raise this event with transient values.
    /// </summary>
    private void CmbProject_Changed(object s, SelectionChangedEventArgs e)
    {
        if (_fillingProjects || !_loaded) return;
        // `SelectedValue` carries the project code, the same value `FillProjects` assigns to it. A
        // null selection becomes "", meaning no project filter.
        _filterProject = cmbProject.SelectedValue?.ToString() ?? "";
        ApplyDeptFilter();
    }
    /// <summary>
    /// The placeholder hint updates on every keystroke, even before `_loaded`. Filtering waits for
    /// the page to finish loading.
    /// </summary>
    private void TxtSearch_Changed(object s, TextChangedEventArgs e)
    {
        txtSearchHint.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
        if (_loaded) ApplyDeptFilter();
    }

    // ── LOAD DATA ──
    private async void LoadData() { try { await LoadDataAsync(); } catch (Exception) { } }

    // التحميل في الخلفية — الطلبات المتتالية تترتب، ومثيل واحد في الخلفية.
    private System.Threading.Tasks.Task LoadDataAsync()
    {
        // A load is still running: the caller gets the running task back, and the flag makes the
        // loop repeat once it finishes.
        if (_bgRunLoadData != null && !_bgRunLoadData.IsCompleted)
        {
            // Several requests made during one load collapse into a single extra pass, because
            // this only sets a flag.
            _bgAgainLoadData = true; // اختيار والتحميل ماشي ⇒ حمّل مرة تانية بالفترة الأخيرة
            // Returning the running task lets the awaiting caller finish when the whole loop,
            // including the extra pass, is done.
            return _bgRunLoadData;
        }
        // No load is running, so a new loop starts and its task is stored. Later requests can then
        // detect it.
        return _bgRunLoadData = LoadDataLoop();
    }

    /// <summary>
    /// Runs `LoadDataCore` repeatedly until no new request arrived during the last pass. For
    /// example, if the user picks periods B and then C while A is loading, A finishes and one more
    /// pass loads C, the period then selected. B is never loaded.
    /// </summary>
    private async System.Threading.Tasks.Task LoadDataLoop()
    {
        // The busy cursor covers every pass. The finally block restores it even if a pass throws.
        Mouse.OverrideCursor = Cursors.AppStarting;
        try
        {
            // The flag is cleared before each pass, so only a request made during this pass
            // triggers another one.
            do { _bgAgainLoadData = false; await LoadDataCore(); }
            while (_bgAgainLoadData);
        }
        finally { Mouse.OverrideCursor = null; }
    }

    /// <summary>
    /// Loads the latest payslip per employee for the selected period, maps the rows into
    /// `PayslipRow`s, then attaches projects and re-filters. Errors are reported in the status bar,
    /// not thrown.
    /// </summary>
    private async System.Threading.Tasks.Task LoadDataCore()
    {
        // `periodId` stays 0 when nothing is selected or the Tag is not numeric.
        int periodId = 0;
        if (cmbPeriod.SelectedItem is ComboBoxItem pi) int.TryParse(pi.Tag?.ToString(), out periodId);
        // Returning here leaves `_allRows`, the grid and the status unchanged.
        if (periodId == 0) return;

        try
        {
            // Name columns are chosen by language. These four prefixes are interpolated into the
            // query below.
            string nc  = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
            string dnc = _language == 0 ? "d.aname"   : "d.ename";
            string bnc = _language == 0 ? "ba.aname"  : "ba.ename";
            string pnc = _language == 0 ? "pp.aname"  : "pp.ename";

            // The inner query numbers a period's non-deleted payslips per employee and subsidiary
            // (a NULL subsidiary counts as ""), newest `payslip_code` and then `Id` first, and `rn
            // = 1` keeps one per pair. An employee with slips under two subsidiaries therefore
            // gives two rows. The bank is the payslip's own `bank_id` if non-zero, otherwise the
            // current salary record's bank, otherwise the employee's `transfer_bank_id`. The INNER
            // JOIN drops slips without a matching employee.
            var dt = await DatabaseHelper.ExecuteQueryBg($@"
                    SELECT ps.Id, ps.emp_id, e.emp_code,
                        ISNULL({nc}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(e.dept_id,0) AS dept_id,
                        ISNULL({dnc}, '') AS dept_name,
                        ISNULL({bnc}, '') AS bank_name,
                        ISNULL({pnc}, '') AS period_name,
                        ISNULL(c.company_name_ar, '') AS company_aname,
                        ISNULL(c.company_name_en, '') AS company_ename,
                        ISNULL(ps.basic_salary, 0) AS basic_salary,
                        ISNULL(ps.total_allowances, 0) AS total_allowances,
                        ISNULL(ps.total_earnings, 0) AS total_earnings,
                        ISNULL(ps.overtime_hours, 0) AS overtime_hours,
                        ISNULL(ps.overtime_amount, 0) AS overtime_amount,
                        ISNULL(ps.bonus_amount, 0) AS bonus_amount,
                        ISNULL(ps.total_deductions, 0) AS total_deductions,
                        ISNULL(ps.loan_deduction, 0) AS loan_deduction,
                        ISNULL(ps.advance_deduction, 0) AS advance_deduction,
                        ISNULL(ps.penalty_deduction, 0) AS penalty_deduction,
                        ISNULL(ps.absence_deduction, 0) AS absence_deduction,
                        ISNULL(ps.net_salary, 0) AS net_salary,
                        ISNULL(ps.working_days, 0) AS working_days,
                        ISNULL(ps.actual_working_days, 0) AS actual_working_days,
                        ISNULL(ps.absent_days, 0) AS absent_days,
                        ISNULL(ps.leave_days, 0) AS leave_days,
                        ISNULL(ps.leave_settle_days, 0) AS leave_settle_days,
                        ISNULL(ps.leave_settle_amount, 0) AS leave_settle_amount
                    -- 🔴 #71: قسيمة واحدة لكل موظف (الأحدث) — كشوف تشغيل سابق متسرّبة من السحب كانت بتتكرر هنا
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                            FROM payslips p WHERE p.pay_period_id = {periodId} AND ISNULL(p.is_deleted, 0) = 0) ps
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    LEFT JOIN departments d ON e.dept_id = d.code
                    -- البنك: الكشف ما بيتختمش ببنك ⇒ بنك الراتب الحالى ثم بنك تحويل الموظف (كان بيطلع فاضى دايماً)
                    OUTER APPLY (SELECT TOP 1 es.bank_id FROM employee_salaries es WHERE es.emp_id = ps.emp_id AND es.is_current = 1 ORDER BY es.effective_date DESC) esb
                    LEFT JOIN bank_accounts ba ON ba.code = COALESCE(NULLIF(ps.bank_id, 0), NULLIF(esb.bank_id, 0), TRY_CONVERT(INT, e.transfer_bank_id))
                    LEFT JOIN pay_periods pp ON ps.pay_period_id = pp.code
                    LEFT JOIN company_info c ON ps.company_id = c.company_code
                    WHERE ps.pay_period_id={periodId} AND ps.rn = 1
                    ORDER BY e.emp_code");

            // Cleared only after the query has returned, so a failed query leaves the previous
            // period's rows in place.
            _allRows.Clear();
            foreach (DataRow r in dt.Rows)
            {
                // The query already applies ISNULL to these columns. The DBNull checks are a
                // second guard and turn NULL into 0.
                decimal basic     = r["basic_salary"]     != DBNull.Value ? Convert.ToDecimal(r["basic_salary"])     : 0;
                decimal allow     = r["total_allowances"] != DBNull.Value ? Convert.ToDecimal(r["total_allowances"]) : 0;
                decimal bonus     = r["bonus_amount"]     != DBNull.Value ? Convert.ToDecimal(r["bonus_amount"])     : 0;
                decimal overtime  = r["overtime_amount"]  != DBNull.Value ? Convert.ToDecimal(r["overtime_amount"])  : 0;
                decimal totalEarn = r["total_earnings"]   != DBNull.Value ? Convert.ToDecimal(r["total_earnings"])   : 0;
                // Gross uses the stored `total_earnings` when it is positive, and otherwise the
                // sum of the parts. Example: `total_earnings` 0 with basic 3000, allowances 500,
                // bonus 200 and overtime 100 gives 3800; `total_earnings` 4000 gives 4000 whatever
                // the parts are.
                decimal gross     = totalEarn > 0 ? totalEarn : basic + allow + bonus + overtime;

                // The company name is taken from the Arabic or English column according to
                // `_language`. Text fields are trimmed and default to "".
                _allRows.Add(new PayslipRow
                {
                    Id          = Convert.ToInt32(r["Id"]),
                    emp_id      = r["emp_id"]?.ToString()?.Trim()   ?? "",
                    emp_code    = r["emp_code"]?.ToString()?.Trim() ?? "",
                    emp_name    = r["emp_name"]?.ToString()?.Trim() ?? "",
                    dept_id     = r["dept_id"]      != DBNull.Value ? Convert.ToInt32(r["dept_id"])           : 0,
                    dept_name   = r["dept_name"]?.ToString()?.Trim()   ?? "",
                    bank_name   = r["bank_name"]?.ToString()?.Trim()   ?? "",
                    period_name = r["period_name"]?.ToString()?.Trim() ?? "",
                    company_name= _language == 0 ? (r["company_aname"]?.ToString() ?? "") : (r["company_ename"]?.ToString() ?? ""),
                    basic_salary          = basic,
                    total_allowances      = allow,
                    overtime_hours        = r["overtime_hours"]        != DBNull.Value ? Convert.ToDecimal(r["overtime_hours"])        : 0,
                    overtime_amount       = overtime,
                    bonus_amount          = bonus,
                    gross_salary          = gross,
                    total_deductions      = r["total_deductions"]      != DBNull.Value ? Convert.ToDecimal(r["total_deductions"])      : 0,
                    loan_deduction        = r["loan_deduction"]        != DBNull.Value ? Convert.ToDecimal(r["loan_deduction"])        : 0,
                    advance_deduction     = r["advance_deduction"]     != DBNull.Value ? Convert.ToDecimal(r["advance_deduction"])     : 0,
                    penalty_deduction     = r["penalty_deduction"]     != DBNull.Value ? Convert.ToDecimal(r["penalty_deduction"])     : 0,
                    absence_deduction     = r["absence_deduction"]     != DBNull.Value ? Convert.ToDecimal(r["absence_deduction"])     : 0,
                    net_salary            = r["net_salary"]            != DBNull.Value ? Convert.ToDecimal(r["net_salary"])            : 0,
                    working_days          = r["working_days"]          != DBNull.Value ? Convert.ToInt32(r["working_days"])            : 0,
                    actual_working_days   = r["actual_working_days"]   != DBNull.Value ? Convert.ToInt32(r["actual_working_days"])     : 0,
                    absent_days           = r["absent_days"]           != DBNull.Value ? Convert.ToInt32(r["absent_days"])             : 0,
                    leave_days            = r["leave_days"]            != DBNull.Value ? Convert.ToDecimal(r["leave_days"])            : 0,
                    leave_settle_days     = r.Table.Columns.Contains("leave_settle_days") && r["leave_settle_days"] != DBNull.Value
                                            ? Convert.ToInt32(r["leave_settle_days"]) : 0,
                    leave_settle_amount   = r.Table.Columns.Contains("leave_settle_amount") && r["leave_settle_amount"] != DBNull.Value
                                            ? Convert.ToDecimal(r["leave_settle_amount"]) : 0
                });
            }

            // Must run after `_allRows` is rebuilt, because it writes project fields onto these
            // row objects and rebuilds the project combo from them.
            await LoadProjects(periodId);
            // The detail panel is hidden because any slip it shows belongs to the replaced rows.
            slipContent.Visibility = Visibility.Collapsed;
            // Filtering also sets `_filteredRows`, which Print All depends on.
            ApplyDeptFilter(); // يطبق الفلاتر ويحدّث العدادات
            // The count reported is every loaded row, not the filtered count shown in the grid
            // counters.
            UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} قسيمة" : $"Loaded {_allRows.Count} payslips", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    // ── فلتر المشروع: مشروع الموظف خلال فترة الكشف ──
    // المصدر: تعيين العمالة (project_manpower_assign) المتداخل مع الفترة، وإلا التعيين الفعّال،
    // وإلا مشروع موقع العمل (work_locations.project_code).
    private async Task LoadProjects(int periodId)
    {
        // Maps employee id (case-insensitive) to project code and name. A later row for the same
        // employee overwrites an earlier one.
        var map = new Dictionary<string, (string code, string name)>(StringComparer.OrdinalIgnoreCase);
        try
        {
            // Project names use the language column, falling back to `aname` and then to the code
            // itself.
            string pnc = _language == 0 ? "aname" : "ename";
            // The period range comes from `start_date`/`end_date` when both exist and are in
            // order. Otherwise it is the whole calendar month of `pay_year`/`pay_month`;
            // `pay_month` 2 gives the first to the last day of February. Otherwise it is NULL, and
            // then no overlapping assignment can match. An assignment's end is `end_date`, or
            // `transfer_date` for Transferred ones. Precedence is the overlapping assignment, then
            // the newest Active one, then the work location's project. Employees with none of
            // these are left out by `pc IS NOT NULL`.
            var dt = await DatabaseHelper.ExecuteQueryBg($@"
                    SELECT x.emp_id, x.pc, ISNULL(NULLIF(pj.{pnc}, N''), ISNULL(pj.aname, x.pc)) AS pname
                    FROM (SELECT DISTINCT ps.emp_id, COALESCE(a1.pc, a2.pc, NULLIF(CONVERT(NVARCHAR(50), wl.project_code), N'')) AS pc
                            FROM payslips ps
                            LEFT JOIN employees e ON e.emp_code = ps.emp_id
                            LEFT JOIN pay_periods pp ON pp.code = ps.pay_period_id
                            LEFT JOIN work_locations wl ON wl.code = e.work_location_id
                            -- مدى الفترة: تاريخاها لو سليمان، وإلا الشهر الميلادى (pay_year/pay_month) — كمطابقة الكشوف
                            CROSS APPLY (SELECT CASE WHEN pp.start_date IS NOT NULL AND pp.end_date IS NOT NULL AND pp.end_date >= pp.start_date THEN CAST(pp.start_date AS DATE)
                                                     WHEN pp.pay_year > 2000 AND pp.pay_month BETWEEN 1 AND 12 THEN DATEFROMPARTS(pp.pay_year, pp.pay_month, 1) END AS pf,
                                                CASE WHEN pp.start_date IS NOT NULL AND pp.end_date IS NOT NULL AND pp.end_date >= pp.start_date THEN CAST(pp.end_date AS DATE)
                                                     WHEN pp.pay_year > 2000 AND pp.pay_month BETWEEN 1 AND 12 THEN EOMONTH(DATEFROMPARTS(pp.pay_year, pp.pay_month, 1)) END AS pt) sp
                            OUTER APPLY (SELECT TOP 1 CONVERT(NVARCHAR(50), a.project_code) AS pc FROM project_manpower_assign a
                                          WHERE a.emp_code = ps.emp_id AND ISNULL(LOWER(CONVERT(VARCHAR(10), a.is_deleted)), '0') NOT IN ('1','true') AND ISNULL(CONVERT(NVARCHAR(50), a.project_code), N'') <> N''
                                            AND sp.pf IS NOT NULL AND sp.pt IS NOT NULL
                                            AND (a.start_date IS NULL OR CAST(a.start_date AS DATE) <= sp.pt)
                                            AND (COALESCE(a.end_date, CASE WHEN a.status = N'Transferred' THEN a.transfer_date END) IS NULL OR CAST(COALESCE(a.end_date, CASE WHEN a.status = N'Transferred' THEN a.transfer_date END) AS DATE) >= sp.pf)
                                          ORDER BY a.start_date DESC) a1
                            OUTER APPLY (SELECT TOP 1 CONVERT(NVARCHAR(50), a.project_code) AS pc FROM project_manpower_assign a
                                          WHERE a.emp_code = ps.emp_id AND ISNULL(LOWER(CONVERT(VARCHAR(10), a.is_deleted)), '0') NOT IN ('1','true') AND ISNULL(CONVERT(NVARCHAR(50), a.project_code), N'') <> N'' AND a.status = N'Active'
                                          ORDER BY a.start_date DESC) a2
                           WHERE ps.pay_period_id = {periodId} AND ISNULL(ps.is_deleted, 0) = 0) x
                    LEFT JOIN projects pj ON CONVERT(NVARCHAR(50), pj.code) = x.pc
                    WHERE x.pc IS NOT NULL");
            // Rows with an empty employee id or project code are skipped, so those employees stay
            // without a project.
            foreach (DataRow r in dt.Rows)
            {
                string empNo = r["emp_id"]?.ToString()?.Trim() ?? "";
                string code  = r["pc"]?.ToString()?.Trim() ?? "";
                if (empNo.Length > 0 && code.Length > 0)
                    map[empNo] = (code, r["pname"]?.ToString()?.Trim() ?? code);
            }
        }
        catch (Exception) { /* يفضل الكشف يظهر حتى لو تعذّر حساب المشاريع */ }

        // Every row is reset. Employees missing from the map, including every employee when the
        // query failed, get empty project fields and so only match "all projects".
        foreach (var r in _allRows)
        {
            if (map.TryGetValue(r.emp_id, out var p)) { r.project_code = p.code; r.project_name = p.name; }
            else { r.project_code = ""; r.project_name = ""; }
        }
        // The combo is rebuilt from the new project set. Because `_filterProject` is kept when
        // still present, the user's project choice survives a period change.
        FillProjects();
    }

    /// <summary>
    /// Builds the project combo from the distinct project codes present in `_allRows`, with a
    /// leading "" entry meaning all projects. Codes are deduplicated ignoring case, and the first
    /// row seen supplies the label, falling back to the code when the name is empty.
    /// </summary>
    private void FillProjects()
    {
        // Suppresses `CmbProject_Changed` while the combo is rebuilt. The finally block clears the
        // flag even if binding throws.
        _fillingProjects = true;
        try
        {
            var pjDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var r in _allRows)
                if (r.project_code.Length > 0 && !pjDict.ContainsKey(r.project_code))
                    pjDict[r.project_code] = r.project_name.Length > 0 ? r.project_name : r.project_code;

            var opts = new List<KeyValuePair<string, string>>
            {
                new("", _language == 0 ? "كل المشاريع" : "All projects")
            };
            // Projects are sorted by display label with a culture-aware, case-insensitive
            // comparer. The "all" entry stays first because it is added before sorting.
            opts.AddRange(pjDict.OrderBy(kv => kv.Value, StringComparer.CurrentCultureIgnoreCase));

            // لو المشروع المختار اختفى من الفترة الجديدة يرجع ويظهر الكل
            if (!pjDict.ContainsKey(_filterProject)) _filterProject = "";

            // A new `ItemsSource` is assigned each time, so the combo shows the rebuilt list.
            // Selection is then restored by value.
            cmbProject.ItemsSource = opts;
            // After the reset above, `_filterProject` is either "" (the "all" entry) or a code
            // present in the list.
            cmbProject.SelectedValue = _filterProject;
        }
        finally { _fillingProjects = false; }
    }

    /// <summary>
    /// Keeps the rows that pass all three filters, department AND project AND search, then
    /// refreshes the grid and both counters. This is the single place `_filteredRows` is rebuilt.
    /// </summary>
    private void ApplyDeptFilter()
    {
        // The guard protects calls made directly, for example from `LoadDataCore`, as well as
        // those from handlers.
        if (!_loaded) return;
        int deptId = 0;
        // A `deptId` of 0 or less, from the "all" entry or an unparsable Tag, disables the
        // department filter.
        if (cmbDepartment.SelectedItem is ComboBoxItem di) int.TryParse(di.Tag?.ToString(), out deptId);
        // The search text is trimmed, so whitespace-only input counts as no search.
        string q = txtSearch.Text?.Trim() ?? "";

        // Example: department 3, project "P1" and search "ali" keep only rows in department 3
        // whose project code equals "p1" or "P1" and whose name, code or employee number matches
        // "ali".
        _filteredRows = _allRows.Where(r =>
            (deptId <= 0 || r.dept_id == deptId) &&
            (_filterProject.Length == 0 || string.Equals(r.project_code, _filterProject, StringComparison.OrdinalIgnoreCase)) &&
            MatchesSearch(r, q)).ToList();

        // `ItemsSource` is set to a new list each time rather than to a modified one.
        dgMain.ItemsSource = _filteredRows;
        // Auto-select happens only when a search is active. A department or project filter that
        // narrows the list to one row alone does not open it.
        if (q.Length > 0 && _filteredRows.Count == 1)
            dgMain.SelectedIndex = 0; // بحث يحدد موظف واحد ⇒ يفتح تفاصيله مباشرة
        // Both counters show the filtered count, not the size of `_allRows`.
        txtTotalCount.Text = _filteredRows.Count.ToString();
        txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} قسيمة" : $"{_filteredRows.Count} payslips";
    }

    // بحث فوري بالاسم/الكود/الرقم الوظيفى
    private static bool MatchesSearch(PayslipRow r, string q)
    {
        // An empty query matches every row.
        if (q.Length == 0) return true;
        // Name and code are substring checks ignoring case. The third check delegates to
        // `Helpers.EmployeeNoCache.Matches` with the row's `emp_code`.
        return r.emp_name.Contains(q, StringComparison.OrdinalIgnoreCase)
            || r.emp_code.Contains(q, StringComparison.OrdinalIgnoreCase)
            || Helpers.EmployeeNoCache.Matches(r.emp_code, q);
    }

    /// <summary>
    /// When the grid selection is cleared, or holds something other than a `PayslipRow`, the detail
    /// panel is hidden. This happens when the grid's source is replaced.
    /// </summary>
    private void DgMain_SelectionChanged(object s, SelectionChangedEventArgs e)
    {
        if (dgMain.SelectedItem is not PayslipRow r) { slipContent.Visibility = Visibility.Collapsed; return; }
        ShowSlipDetail(r);
    }

    /// <summary>
    /// Copies one row into the on-screen slip panel. Amounts use N2 format in the current culture,
    /// and the panel is made visible last.
    /// </summary>
    private void ShowSlipDetail(PayslipRow r)
    {
        txtCompanyName.Text = r.company_name;
        txtSlipTitle.Text   = _language == 0 ? "قسيمة راتب" : "Payslip";
        txtSlipPeriod.Text  = r.period_name;
        txtSlipEmpCode.Text = r.emp_code;
        txtSlipEmpName.Text = r.emp_name;
        txtSlipDept.Text    = r.dept_name;
        txtSlipBank.Text    = r.bank_name;
        txtSlipBasic.Text   = r.basic_salary.ToString("N2");
        txtSlipAllow.Text   = r.total_allowances.ToString("N2");
        txtSlipOvertime.Text= r.overtime_amount.ToString("N2");
        txtSlipBonus.Text   = r.bonus_amount.ToString("N2");
        txtSlipTotalEarn.Text = r.gross_salary.ToString("N2");
        txtSlipDeduct.Text  = r.total_deductions.ToString("N2");
        txtSlipLoans.Text   = r.loan_deduction.ToString("N2");
        txtSlipAdvance.Text = r.advance_deduction.ToString("N2");
        txtSlipPenalty.Text = r.penalty_deduction.ToString("N2");
        txtSlipAbsence.Text = r.absence_deduction.ToString("N2");
        // The total leaves out `absence_deduction`, matching its label as already contained in
        // basic. Example: deductions 100, loans 200, advances 50, penalties 25 and absence 80 give
        // 375.
        decimal totalDed = r.total_deductions + r.loan_deduction + r.advance_deduction + r.penalty_deduction;
        txtSlipTotalDed.Text  = totalDed.ToString("N2");
        // Net is shown as stored on the payslip and is not recomputed from the totals above.
        txtSlipNet.Text     = r.net_salary.ToString("N2");
        txtSlipDays.Text    = _language == 0
            ? $"أيام العمل: {r.working_days} | الفعلي: {r.actual_working_days} | الغياب: {r.absent_days} | الإجازات: {r.leave_days}"
            : $"Working: {r.working_days} | Actual: {r.actual_working_days} | Absent: {r.absent_days} | Leave: {r.leave_days}";
        // The settlement note is appended only when settled leave days are positive.
        if (r.leave_settle_days > 0)
            txtSlipDays.Text += _language == 0
                ? $" | صُرف فى تسوية الإجازة: {r.leave_settle_days} يوم ({r.leave_settle_amount:N2})"
                : $" | Paid in leave settlement: {r.leave_settle_days} days ({r.leave_settle_amount:N2})";
        // The panel becomes visible only after every field is filled.
        slipContent.Visibility = Visibility.Visible;
    }
    /// <summary>
    /// Prints the currently selected slip. It requires both a visible detail panel and a
    /// `PayslipRow` selected in the grid.
    /// </summary>
    private void BtnPrintSlip_Click(object s, RoutedEventArgs e)
    {
        PayslipRow row;
        // Printing stops with a status message when either condition fails.
        if (slipContent.Visibility == Visibility.Visible && dgMain.SelectedItem is PayslipRow r) row = r;
        else { UpdateStatus(_language == 0 ? "اختر موظف من القائمة أولاً" : "Select an employee first", false); return; }
        try
        {
            // Nothing happens if the dialog is cancelled. Any exception while building or writing
            // is shown in the status bar.
            var pd = new PrintDialog();
            if (pd.ShowDialog() == true)
            {
                // The printer's printable area becomes both the document page size and the
                // `FixedPage` size.
                double pw = pd.PrintableAreaWidth, ph = pd.PrintableAreaHeight;
                var doc = new FixedDocument();
                doc.DocumentPaginator.PageSize = new Size(pw, ph);
                // The page is left-to-right. Right-to-left direction is applied per `TextBlock`
                // inside the visual.
                var fp = new FixedPage { Width = pw, Height = ph, FlowDirection = FlowDirection.LeftToRight,
                    Language = System.Windows.Markup.XmlLanguage.GetLanguage(_language == 0 ? "ar-SA" : "en-US") };
                // The visual is 60 units narrower than the page and is placed at left 30, which
                // leaves 30 units on each side.
                var visual = BuildPayslipVisual(row, pw - 60);
                visual.FlowDirection = FlowDirection.LeftToRight;
                FixedPage.SetLeft(visual, 30); FixedPage.SetTop(visual, 20);
                fp.Children.Add(visual);
                // Measure, Arrange and `UpdateLayout` run before the page is handed to the
                // document, so it is written with a computed layout.
                fp.Measure(new Size(pw, ph));
                fp.Arrange(new Rect(new Point(0, 0), new Size(pw, ph)));
                fp.UpdateLayout();
                // `PageContent` takes its `FixedPage` through `IAddChild`.
                var pageContent = new PageContent();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(fp);
                doc.Pages.Add(pageContent);
                // Writes the whole document to the chosen queue in one synchronous call.
                PrintQueue.CreateXpsDocumentWriter(pd.PrintQueue).Write(doc);
                UpdateStatus(_language == 0 ? "✅ تم إرسال القسيمة للطباعة" : "✅ Payslip sent to printer", true);
            }
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Prints every row in `_filteredRows`, one page each, so the active filters decide what gets
    /// printed. It asks for confirmation through `Tools.msk_ask.Show` first.
    /// </summary>
    private void BtnPrintAll_Click(object s, RoutedEventArgs e)
    {
        // An empty filtered list stops printing before any dialog is shown.
        if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
        // The prompt shows the filtered count. A false answer stops without a status message.
        if (!Tools.msk_ask.Show(_language == 0 ? $"طباعة {_filteredRows.Count} قسيمة راتب؟" : $"Print {_filteredRows.Count} payslips?")) return;
        try
        {
            var pd = new PrintDialog();
            if (pd.ShowDialog() == true)
            {
                // All pages share one size taken from the printer's printable area.
                double pw = pd.PrintableAreaWidth, ph = pd.PrintableAreaHeight;
                var doc = new FixedDocument();
                doc.DocumentPaginator.PageSize = new Size(pw, ph);
                // Each row gets a new `FixedPage` and a new visual, because a WPF element can have
                // only one parent.
                foreach (var row in _filteredRows)
                {
                    var fp = new FixedPage { Width = pw, Height = ph, FlowDirection = FlowDirection.LeftToRight,
                        Language = System.Windows.Markup.XmlLanguage.GetLanguage(_language == 0 ? "ar-SA" : "en-US") };
                    var visual = BuildPayslipVisual(row, pw - 60);
                    visual.FlowDirection = FlowDirection.LeftToRight;
                    FixedPage.SetLeft(visual, 30); FixedPage.SetTop(visual, 20);
                    fp.Children.Add(visual);
                    fp.Measure(new Size(pw, ph));
                    fp.Arrange(new Rect(new Point(0, 0), new Size(pw, ph)));
                    fp.UpdateLayout();
                    var pageContent = new PageContent();
                    ((System.Windows.Markup.IAddChild)pageContent).AddChild(fp);
                    doc.Pages.Add(pageContent);
                }
                // Everything is sent as one document in a single write once all pages are built.
                PrintQueue.CreateXpsDocumentWriter(pd.PrintQueue).Write(doc);
                UpdateStatus(_language == 0 ? $"✅ تم طباعة {_filteredRows.Count} قسيمة" : $"✅ Printed {_filteredRows.Count} payslips", true);
            }
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Builds a detached, printable slip for one row: title, 2×2 employee info, a days line, the
    /// earnings section, the deductions section and the net box. Containers are left-to-right
    /// throughout, and for Arabic the label and value columns are swapped so labels sit on the
    /// right.
    /// </summary>
    private StackPanel BuildPayslipVisual(PayslipRow r, double maxWidth)
    {
        bool isAr = _language == 0;
        var mainPanel = new StackPanel { Width = maxWidth, Background = Brushes.White, FlowDirection = FlowDirection.LeftToRight, Language = System.Windows.Markup.XmlLanguage.GetLanguage(isAr ? "ar-SA" : "en-US") };
        // Display formatting mode is set on the root, and child `TextBlock`s inherit it.
        TextOptions.SetTextFormattingMode(mainPanel, TextFormattingMode.Display);

        // ══ عنوان القسيمة ══
        var titlePanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0,5,0,10), FlowDirection = FlowDirection.LeftToRight };
        titlePanel.Children.Add(MakeText(r.company_name,                                           18, FontWeights.Bold,     "#1E293B", isAr, HorizontalAlignment.Center));
        titlePanel.Children.Add(MakeText(isAr ? "قسيمة راتب" : "Payslip",                          14, FontWeights.SemiBold, "#2563EB", isAr, HorizontalAlignment.Center));
        titlePanel.Children.Add(MakeText(r.period_name,                                             12, FontWeights.Normal,   "#64748B", isAr, HorizontalAlignment.Center));
        mainPanel.Children.Add(titlePanel);

        // ══ بيانات الموظف — عمودين (label فوق، value تحته) ══
        var infoBorder = new Border { BorderBrush = TB("#E2E8F0"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8), Padding = new Thickness(15,10,0,0), Margin = new Thickness(0,0,0,10), FlowDirection = FlowDirection.LeftToRight };
        // Two equal star columns. For Arabic the code and department go into column 1 (right) and
        // the name and bank into column 0.
        var infoGrid = new Grid { FlowDirection = FlowDirection.LeftToRight };
        infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        infoGrid.RowDefinitions.Add(new RowDefinition());
        infoGrid.RowDefinitions.Add(new RowDefinition());
        // `AddInfoCell` chooses the value's direction from its content, so numeric codes stay
        // left-to-right even in Arabic mode.
        AddInfoCell(infoGrid, isAr ? "كود الموظف" : "Code",       r.emp_code,   0, isAr ? 1 : 0, isAr);
        AddInfoCell(infoGrid, isAr ? "اسم الموظف" : "Name",       r.emp_name,   0, isAr ? 0 : 1, isAr);
        AddInfoCell(infoGrid, isAr ? "القسم"      : "Department",    r.dept_name,  1, isAr ? 1 : 0, isAr);
        AddInfoCell(infoGrid, isAr ? "البنك"      : "Bank",          r.bank_name,  1, isAr ? 0 : 1, isAr);
        infoBorder.Child = infoGrid;
        mainPanel.Children.Add(infoBorder);

        // ══ أيام العمل — سطر توضيحي ══
        string daysText = isAr
            ? $"أيام العمل: {r.working_days}  |  الفعلي: {r.actual_working_days}  |  الغياب: {r.absent_days}  |  الإجازات: {r.leave_days}"
            : $"Working: {r.working_days}  |  Actual: {r.actual_working_days}  |  Absent: {r.absent_days}  |  Leave: {r.leave_days}";
        // Like the screen panel, the leave-settlement part appears only when settled days are
        // positive.
        if (r.leave_settle_days > 0)
            daysText += isAr
                ? $"  |  صُرف فى تسوية الإجازة: {r.leave_settle_days} يوم ({r.leave_settle_amount:N2})"
                : $"  |  Paid in leave settlement: {r.leave_settle_days} days ({r.leave_settle_amount:N2})";
        var daysBorder = new Border { Background = TB("#F8FAFC"), CornerRadius = new CornerRadius(6), Padding = new Thickness(10,4,0,0), Margin = new Thickness(0,0,0,8), FlowDirection = FlowDirection.LeftToRight };
        daysBorder.Child = MakeText(daysText, 10, FontWeights.Normal, "#64748B", isAr, HorizontalAlignment.Center);
        mainPanel.Children.Add(daysBorder);

        // ══ جدول الراتب ══
        decimal totalEarn = r.gross_salary;
        // Same formula as `ShowSlipDetail`: `absence_deduction` is excluded from the printed
        // total.
        decimal totalDed  = r.total_deductions + r.loan_deduction + r.advance_deduction + r.penalty_deduction;

        mainPanel.Children.Add(BuildSectionHeader(isAr ? "المستحقات" : "Earnings", "#059669", isAr));
        mainPanel.Children.Add(BuildRow(isAr ? "الراتب الأساسي" : "Basic Salary", r.basic_salary, "#1E293B", isAr));
        mainPanel.Children.Add(BuildRow(isAr ? "البدلات"       : "Allowances",   r.total_allowances, "#1E293B", isAr));
        // Overtime and bonus rows appear only when positive. Basic and allowances are always
        // printed, even when zero.
        if (r.overtime_amount > 0) mainPanel.Children.Add(BuildRow(isAr ? "الساعات الإضافية" : "Overtime", r.overtime_amount, "#0891B2", isAr));
        if (r.bonus_amount    > 0) mainPanel.Children.Add(BuildRow(isAr ? "المكافآت" : "Bonuses",  r.bonus_amount,  "#CA8A04", isAr));
        // The earnings total prints `gross_salary`, which can be the stored `total_earnings`
        // rather than the sum of the rows printed above it.
        mainPanel.Children.Add(BuildTotalRow(isAr ? "إجمالي المستحقات" : "Total Earnings", totalEarn, "#059669", isAr));

        mainPanel.Children.Add(BuildSectionHeader(isAr ? "الاستقطاعات" : "Deductions", "#DC2626", isAr));
        // Each deduction line is printed only when its amount is positive. The section header and
        // total are printed even when all lines are zero.
        if (r.total_deductions  > 0) mainPanel.Children.Add(BuildRow(isAr ? "الخصومات"         : "Deductions",       r.total_deductions,  "#EF4444", isAr));
        if (r.loan_deduction    > 0) mainPanel.Children.Add(BuildRow(isAr ? "أقساط القروض"     : "Loan Installments", r.loan_deduction,    "#F59E0B", isAr));
        if (r.advance_deduction > 0) mainPanel.Children.Add(BuildRow(isAr ? "السلف"             : "Advances",          r.advance_deduction, "#EA580C", isAr));
        if (r.penalty_deduction > 0) mainPanel.Children.Add(BuildRow(isAr ? "العقوبات/التأخير" : "Penalties/Late",    r.penalty_deduction, "#BE123C", isAr));
        // The absence line is informational and is not counted in `totalDed`.
        if (r.absence_deduction > 0) mainPanel.Children.Add(BuildRow(isAr ? "خصم الغياب (مخصوم من الأساسى — للعلم)" : "Absence Ded. (already in Basic — info)", r.absence_deduction, "#94A3B8", isAr));
        mainPanel.Children.Add(BuildTotalRow(isAr ? "إجمالي الاستقطاعات" : "Total Deductions", totalDed, "#DC2626", isAr));

        // صافي الراتب
        var netBorder = new Border { Background = TB("#EFF6FF"), CornerRadius = new CornerRadius(8), Padding = new Thickness(15,12,0,0), Margin = new Thickness(0,8,0,0), FlowDirection = FlowDirection.LeftToRight };
        // A star column for the label and an auto column for the amount. Swapping the columns for
        // Arabic puts the amount on the left.
        var netGrid = new Grid { FlowDirection = FlowDirection.LeftToRight };
        netGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        netGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var netLabel = MakeText(isAr ? "صافي الراتب" : "Net Salary", 16, FontWeights.Bold, "#1E293B", isAr, HorizontalAlignment.Stretch);
        var netValue = MakeNumberText(r.net_salary.ToString("N2"), 20, FontWeights.Bold, "#2563EB");
        // The columns are assigned after creation, so the same two `TextBlock`s serve both
        // languages.
        Grid.SetColumn(netValue, isAr ? 0 : 1);
        Grid.SetColumn(netLabel,  isAr ? 1 : 0);
        netGrid.Children.Add(netLabel); netGrid.Children.Add(netValue);
        netBorder.Child = netGrid;
        mainPanel.Children.Add(netBorder);

        return mainPanel;
    }

    /// <summary>
    /// Adds one label-over-value cell at (row, col). The label follows the language direction. The
    /// value switches to left-to-right and en-US whenever it contains an ASCII letter or digit, so
    /// codes and mixed text keep their character order.
    /// </summary>
    private void AddInfoCell(Grid g, string label, string value, int row, int col, bool isAr)
    {
        var panel = new StackPanel { Margin = new Thickness(5,3,5,3), FlowDirection = FlowDirection.LeftToRight };
        panel.Children.Add(new TextBlock { Text = label ?? "", FontSize = 10, Foreground = TB("#94A3B8"),
            TextAlignment = isAr ? TextAlignment.Right : TextAlignment.Left,
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(isAr ? "ar-SA" : "en-US") });
        // A null value counts as having no Latin characters and is shown as "".
        bool hasLatin = ContainsLatinOrDigits(value);
        panel.Children.Add(new TextBlock { Text = value ?? "", FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = TB("#1E293B"),
            TextAlignment = isAr ? TextAlignment.Right : TextAlignment.Left,
            FlowDirection = hasLatin ? FlowDirection.LeftToRight : (isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight),
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(hasLatin ? "en-US" : (isAr ? "ar-SA" : "en-US")) });
        // The caller chooses the column; for Arabic this is already swapped.
        Grid.SetRow(panel, row); Grid.SetColumn(panel, col);
        g.Children.Add(panel);
    }

    /// <summary>
    /// A shaded header bar. Its text direction and alignment follow the language, while the border
    /// itself stays left-to-right.
    /// </summary>
    private Border BuildSectionHeader(string text, string color, bool isAr)
    {
        var b = new Border { Background = TB("#F8FAFC"), Padding = new Thickness(12,6,0,0), Margin = new Thickness(0,8,0,2), CornerRadius = new CornerRadius(6), FlowDirection = FlowDirection.LeftToRight };
        b.Child = new TextBlock { Text = text ?? "", FontSize = 13, FontWeight = FontWeights.Bold, Foreground = TB(color),
            TextAlignment = isAr ? TextAlignment.Right : TextAlignment.Left,
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(isAr ? "ar-SA" : "en-US") };
        return b;
    }

    /// <summary>
    /// One label/amount line. The label takes the star column and the N2 amount the auto column,
    /// always left-to-right en-US. For Arabic the columns swap, putting the amount at the left
    /// edge.
    /// </summary>
    private Grid BuildRow(string label, decimal value, string color, bool isAr)
    {
        var g = new Grid { Margin = new Thickness(12,2,12,2), FlowDirection = FlowDirection.LeftToRight };
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var lbl = new TextBlock { Text = label ?? "", FontSize = 12, Foreground = TB("#64748B"), VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = isAr ? TextAlignment.Right : TextAlignment.Left,
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(isAr ? "ar-SA" : "en-US") };
        var val = new TextBlock { Text = value.ToString("N2"), FontSize = 12, Foreground = TB(color), VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Left, FlowDirection = FlowDirection.LeftToRight,
            Language = System.Windows.Markup.XmlLanguage.GetLanguage("en-US") };
        Grid.SetColumn(lbl, isAr ? 1 : 0); Grid.SetColumn(val, isAr ? 0 : 1);
        g.Children.Add(lbl); g.Children.Add(val);
        return g;
    }

    /// <summary>
    /// Same layout as `BuildRow`, but bold, in the section colour, and wrapped in a border with a
    /// one-unit top line that separates it from the lines above.
    /// </summary>
    private Border BuildTotalRow(string label, decimal value, string color, bool isAr)
    {
        var g = new Grid { Margin = new Thickness(0,0,0,0), FlowDirection = FlowDirection.LeftToRight };
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var lbl = new TextBlock { Text = label ?? "", FontSize = 13, FontWeight = FontWeights.Bold, Foreground = TB(color), VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = isAr ? TextAlignment.Right : TextAlignment.Left,
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(isAr ? "ar-SA" : "en-US") };
        var val = new TextBlock { Text = value.ToString("N2"), FontSize = 13, FontWeight = FontWeights.Bold, Foreground = TB(color), VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Left, FlowDirection = FlowDirection.LeftToRight,
            Language = System.Windows.Markup.XmlLanguage.GetLanguage("en-US") };
        Grid.SetColumn(lbl, isAr ? 1 : 0); Grid.SetColumn(val, isAr ? 0 : 1);
        g.Children.Add(lbl); g.Children.Add(val);
        var border = new Border { BorderBrush = TB("#E2E8F0"), BorderThickness = new Thickness(0,1,0,0), Padding = new Thickness(12,6,0,0), Margin = new Thickness(0,4,0,0) };
        border.Child = g;
        border.FlowDirection = FlowDirection.LeftToRight;
        return border;
    }

    /// <summary>
    /// Language-aware `TextBlock`: direction, alignment and language tag all follow `isAr`, and
    /// null text becomes "".
    /// </summary>
    private TextBlock MakeText(string text, double size, FontWeight weight, string color, bool isAr, HorizontalAlignment hAlign = HorizontalAlignment.Stretch) =>
        new TextBlock { Text = text ?? "", FontSize = size, FontWeight = weight, Foreground = TB(color), HorizontalAlignment = hAlign,
            TextAlignment = isAr ? TextAlignment.Right : TextAlignment.Left,
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(isAr ? "ar-SA" : "en-US") };

    /// <summary>
    /// `TextBlock` for numbers, always left-to-right, left-aligned and tagged en-US whatever the
    /// page language.
    /// </summary>
    private TextBlock MakeNumberText(string text, double size, FontWeight weight, string color) =>
        new TextBlock { Text = text ?? "", FontSize = size, FontWeight = weight, Foreground = TB(color),
            TextAlignment = TextAlignment.Left, FlowDirection = FlowDirection.LeftToRight,
            Language = System.Windows.Markup.XmlLanguage.GetLanguage("en-US"), HorizontalAlignment = HorizontalAlignment.Left };

    /// <summary>
    /// Returns true on the first ASCII letter or digit. Null, empty or whitespace-only text returns
    /// false, and non-ASCII digits such as Arabic-Indic ones do not count. Example: "A12" returns
    /// true at 'A'; "-" returns false.
    /// </summary>
    private bool ContainsLatinOrDigits(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        foreach (char c in text)
            if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')) return true;
        return false;
    }

    // ── MISC ──
    private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
    /// <summary>
    /// The help window gets the current language and theme and is shown modally over the host
    /// window.
    /// </summary>
    private void BtnHelp_Click(object s, RoutedEventArgs e)    { var wh = new PayslipsHelpWindow(_language); wh.ApplyTheme(_isDarkMode); wh.Owner = Window.GetWindow(this); wh.ShowDialog(); }
    /// <summary>
    /// Only hides this control. Its data and state stay in memory.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e){ Visibility = Visibility.Collapsed; }
    /// <summary>
    /// Inside a `Work_Hub.desktop` window the page is closed through `CloseCurrentPage`. Otherwise
    /// it is detached from a `ContentControl` parent, and in any other host nothing happens.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e)   { if (Window.GetWindow(this) is Work_Hub.desktop d) d.CloseCurrentPage(); else if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null; }

    /// <summary>
    /// The toast is best effort: its exceptions are swallowed, and the status text and indicator
    /// are updated in every case.
    /// </summary>
    private void UpdateStatus(string msg, bool ok)
    {
        try { Helpers.Toast.Status(this, msg, ok); } catch { }
        // The indicator takes the first colour on success and the second on failure.
        txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
    }

    /// <summary>
    /// Overwrites the named brushes in this control's Resources and sets a few backgrounds
    /// directly, then refreshes the grid so rows render again. Printed slips use fixed colours and
    /// ignore the theme.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        if (isDarkMode)
        {
            mainGrid.Background = TB("#0F172A");
            Resources["PageBackgroundBrush"]  = TB("#0F172A"); Resources["CardBackgroundBrush"]  = TB("#1E293B");
            Resources["GridHeaderBrush"]       = TB("#334155");  Resources["LabelForegroundBrush"] = TB("#94A3B8");
            Resources["ValueForegroundBrush"]  = TB("#E2E8F0");  Resources["GridRowBrush"]        = TB("#1E293B");
            Resources["GridAltRowBrush"]       = TB("#273548");  Resources["GridTextBrush"]       = TB("#E2E8F0");
            Resources["InputBackgroundBrush"]  = TB("#334155");  Resources["InputBorderBrush"]    = TB("#475569");
        }
        else
        {
            mainGrid.Background = TB("#F1F5F9");
            Resources["PageBackgroundBrush"]  = TB("#F1F5F9"); Resources["CardBackgroundBrush"]  = Brushes.White;
            Resources["GridHeaderBrush"]       = TB("#134E4A"); Resources["LabelForegroundBrush"] = TB("#64748B");
            Resources["ValueForegroundBrush"]  = TB("#1E293B"); Resources["GridRowBrush"]        = Brushes.White;
            Resources["GridAltRowBrush"]       = TB("#F8FAFC"); Resources["GridTextBrush"]       = TB("#1E293B");
            Resources["InputBackgroundBrush"]  = TB("#F8FAFC"); Resources["InputBorderBrush"]    = TB("#CBD5E1");
        }
        // These two cards are set directly here, separately from the resource brushes.
        cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
        slipBorder.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
        // Refreshing the items re-creates the row visuals so they pick up the replaced brushes.
        dgMain.Items.Refresh();
    }

    /// <summary>
    /// Creates a new brush on every call from a "#RRGGBB" string. `ColorConverter` throws on text
    /// it cannot parse.
    /// </summary>
    private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Sets the control's flow direction and every static label, tooltip and column header for the
    /// current language. The printed slip sets its own directions and does not rely on this.
    /// </summary>
    private void ApplyLanguage()
    {
        if (_language == 0)
        {
            // Right-to-left here flows to child elements that do not set their own direction.
            FlowDirection       = FlowDirection.RightToLeft;
            txtPageTitle.Text   = "قسائم الرواتب";
            txtPageSubtitle.Text= "عرض وطباعة قسائم رواتب الموظفين حسب القسم أو المشروع";
            lblPeriod.Text      = "📅 الفترة:"; lblDepartment.Text = "🏢 القسم:";
            deptAll.Content     = "كل الأقسام";
            lblProject.Text     = "📁 المشروع:"; cmbProject.ToolTip = "مشروع الموظف خلال الفترة: تعيين العمالة، وإلا مشروع موقع عمله";
            txtSearchHint.Text  = "🔍 بحث بالموظف..."; txtSearch.ToolTip = "بحث باسم الموظف أو كوده أو رقمه الوظيفي";
            txtPrintBtn.Text    = "طباعة القسيمة"; txtPrintAllBtn.Text = "طباعة الكل";
            lblEmpCode.Text     = "كود الموظف";   lblEmpName2.Text   = "اسم الموظف";
            lblDept2.Text       = "القسم";         lblBank2.Text      = "البنك";
            lblEarnings.Text    = "المستحقات";     lblBasicS.Text     = "الراتب الأساسي";
            lblAllowS.Text      = "البدلات";       lblOvertimeS.Text  = "الساعات الإضافية";
            lblBonusS.Text      = "المكافآت";      lblTotalEarn.Text  = "إجمالي المستحقات";
            lblDeductions2.Text = "الاستقطاعات";  lblDeductS.Text    = "الخصومات";
            lblLoansS.Text      = "أقساط القروض"; lblAdvanceS.Text   = "السلف";
            lblPenaltyS.Text    = "العقوبات/التأخير"; lblAbsenceS.Text  = "خصم الغياب (للعلم)";
            lblTotalDed.Text    = "إجمالي الاستقطاعات"; lblNetSalary.Text  = "صافي الراتب";
            lblGridTitle.Text   = "قسائم الرواتب";
            colCode.Header = "كود"; colName.Header = "الموظف"; colDept.Header = "القسم"; colNet.Header = "الصافي";
            txtStatus.Text = "اختر الفترة والقسم";
            txtHint.Text   = "💡 اختر الفترة + القسم أو المشروع أو ابحث بالموظف ← اضغط على موظف لعرض التفاصيل | طباعة القسيمة أو طباعة الكل";
        }
        else
        {
            FlowDirection       = FlowDirection.LeftToRight;
            txtPageTitle.Text   = "Payslips";
            txtPageSubtitle.Text= "View and print payslips by department or project";
            lblPeriod.Text      = "📅 Period:"; lblDepartment.Text = "🏢 Department:";
            deptAll.Content     = "All Departments";
            lblProject.Text     = "📁 Project:"; cmbProject.ToolTip = "The employee's project during the period: manpower assignment, otherwise the work location's project";
            txtSearchHint.Text  = "🔍 Search employee..."; txtSearch.ToolTip = "Search by employee name, code or employee no.";
            txtPrintBtn.Text    = "Print Slip"; txtPrintAllBtn.Text = "Print All";
            lblEmpCode.Text     = "Employee Code"; lblEmpName2.Text   = "Employee Name";
            lblDept2.Text       = "Department";    lblBank2.Text      = "Bank";
            lblEarnings.Text    = "Earnings";      lblBasicS.Text     = "Basic Salary";
            lblAllowS.Text      = "Allowances";    lblOvertimeS.Text  = "Overtime";
            lblBonusS.Text      = "Bonuses";       lblTotalEarn.Text  = "Total Earnings";
            lblDeductions2.Text = "Deductions";   lblDeductS.Text    = "Deductions";
            lblLoansS.Text      = "Loan Installments"; lblAdvanceS.Text   = "Advances";
            lblPenaltyS.Text    = "Penalties/Late"; lblAbsenceS.Text  = "Absence Ded. (info)";
            lblTotalDed.Text    = "Total Deductions"; lblNetSalary.Text  = "Net Salary";
            lblGridTitle.Text   = "Payslips";
            colCode.Header = "Code"; colName.Header = "Employee"; colDept.Header = "Dept"; colNet.Header = "Net";
            txtStatus.Text = "Select period and department";
            txtHint.Text   = "💡 Select period + department or project, or search employee → click employee for details | Print single or all";
        }
    }
}
