/*
 * A WPF page that shows one of several extra HR reports, chosen by a kind string that is
 * normalized through HrExtraReports (aliased H). The constructor checks report access, then builds
 * a filter bar whose controls depend on H.FilterOf, and then starts loading. LoadAsync reads the
 * filter values on the UI thread and runs the SQL for the kind on a worker thread into _rows, a
 * list of dictionaries. Fill then applies the search text and rebuilds _sheet and the grid. Export
 * and print work from _sheet, so they follow the current search, while the photo print rebuilds
 * cards from the same filtered rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Payroll.Provisions;
using Work_Hub.Services;
using H = Work_Hub.Services.HrExtraReports;

namespace Work_Hub.HrReports;

/// <summary>
/// تقارير الموارد البشرية الإضافية (<see cref="HrExtraReports"/>): الموظفون الجدد، القائمة بالصور، مقارنة الترقيات،
/// الموظفون في إجازة، ملخص الرواتب حسب فئة الدفع، وكشف الراتب الدوري — عرض وبحث وتصدير وطباعة.
/// </summary>
public class HrExtraReportPage : UserControl, IThemeable
{
    /// <summary>
    /// The normalized kind chooses the filter controls, the SQL branch in Query and the sheet
    /// layout built by H.
    /// </summary>
    readonly string _kind;
    bool _isDarkMode;
    readonly DataGrid _dg = ProvisionUi.MakeGrid(false);
    readonly TextBlock _lblSummary = new() { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 4), TextWrapping = TextWrapping.Wrap };
    readonly TextBlock _lblStatus = new() { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
    readonly DatePicker _dpFrom = new() { Width = 125, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
    readonly DatePicker _dpTo = new() { Width = 125, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
    readonly TextBox _txtSearch = new() { Width = 180, Height = 32, VerticalContentAlignment = VerticalAlignment.Center };
    /// <summary>
    /// These start as plain controls and are replaced by MonthPicker only for month kinds, so the
    /// fields are never null when a kind does not use them.
    /// </summary>
    ComboBox _m1 = new(), _m2 = new(); TextBox _y1 = new(), _y2 = new();
    /// <summary>
    /// This stays null for kinds without an employee filter, and LoadAsync then passes an empty
    /// employee code.
    /// </summary>
    ComboBox? _cbEmp;
    List<ProvisionUi.EmpItem> _emps = new();
    Grid _root = new();
    /// <summary>
    /// Holds the full query result, so typing in the search box filters it again without going back
    /// to the database.
    /// </summary>
    List<Dictionary<string, object>> _rows = new();
    /// <summary>
    /// This is the last sheet built by Fill, and DoExport and DoPrint refuse to run while it is
    /// null or has no rows.
    /// </summary>
    XlsxBook.Sheet? _sheet;
    /// <summary>
    /// Empty until a load finishes, and Fill passes it to H.Sheet, so a sheet built before the
    /// first load has no period line.
    /// </summary>
    string _periodLine = "";

    public HrExtraReportPage(string kind)
    {
        _kind = H.Normalize(kind);
        _isDarkMode = App.IsDarkMode;
        FlowDirection = ProvisionUi.Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        // When access is denied the constructor returns early, so the page gets no content, loads
        // nothing and no theme is applied.
        if (!PermissionGate.RequireReportAccess(this, H.Module(_kind), H.Form(_kind), true)) return;
        Build();
        // Fire-and-forget is enough here because LoadAsync catches its own exceptions and writes
        // them to the status label.
        _ = LoadAsync();
        // Runs after Build because Build replaces _root, which is the control the theme colours.
        ApplyTheme(_isDarkMode);
    }

    void Build()
    {
        bool ar = ProvisionUi.Ar;
        var stack = ProvisionUi.Header(this, H.Title(_kind, ar), H.Subtitle(_kind, ar), H.Form(_kind));
        var bar = new WrapPanel();
        var today = DateTime.Today;
        switch (H.FilterOf(_kind))
        {
            case H.FilterKind.Dates:
                // The on-leave report defaults to today only, which shows who is away now; other
                // date reports start on the first of the current month.
                _dpFrom.SelectedDate = _kind == H.OnLeave ? today : new DateTime(today.Year, today.Month, 1);
                _dpTo.SelectedDate = today;
                bar.Children.Add(ProvisionUi.L(ar ? "من:" : "From:")); bar.Children.Add(_dpFrom);
                bar.Children.Add(ProvisionUi.L(ar ? "إلى:" : "To:")); bar.Children.Add(_dpTo);
                break;
            case H.FilterKind.Month:
                (_m1, _y1) = ProvisionUi.MonthPicker(today.AddMonths(-1));
                bar.Children.Add(ProvisionUi.L(ar ? "الشهر:" : "Month:")); bar.Children.Add(_m1); bar.Children.Add(_y1);
                break;
            case H.FilterKind.MonthRange:
                (_m1, _y1) = ProvisionUi.MonthPicker(new DateTime(today.Year, 1, 1));
                (_m2, _y2) = ProvisionUi.MonthPicker(today.AddMonths(-1));
                bar.Children.Add(ProvisionUi.L(ar ? "من شهر:" : "From:")); bar.Children.Add(_m1); bar.Children.Add(_y1);
                bar.Children.Add(ProvisionUi.L(ar ? "إلى شهر:" : "To:")); bar.Children.Add(_m2); bar.Children.Add(_y2);
                break;
        }
        if (H.HasEmployeeFilter(_kind))
        {
            // If loading the employee list fails, the error is ignored and the combo is built from
            // an empty list.
            try { _emps = ProvisionUi.Employees(false); } catch { }
            _cbEmp = ProvisionUi.EmpCombo(_emps, "");
            _cbEmp.Width = 220; _cbEmp.Margin = new Thickness(0, 0, 8, 0);
            bar.Children.Add(ProvisionUi.L(ar ? "الموظف (فارغ = الكل):" : "Employee (empty = all):")); bar.Children.Add(_cbEmp);
        }
        bar.Children.Add(ProvisionUi.L(ar ? "بحث:" : "Search:")); bar.Children.Add(_txtSearch);
        // Every keystroke re-filters the rows already loaded and rebuilds the sheet and grid
        // locally.
        _txtSearch.TextChanged += (_, _) => Fill();
        stack.Children.Add(bar);
        var actions = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        actions.Children.Add(ProvisionUi.Btn(ar ? "🔍 عرض" : "🔍 Show", "#2563EB", async (_, _) => await LoadAsync()));
        actions.Children.Add(ProvisionUi.Btn("📤 Excel", "#0F766E", (_, _) => DoExport()));
        actions.Children.Add(ProvisionUi.Btn(ar ? "🖨️ طباعة" : "🖨️ Print", "#475569", (_, _) => DoPrint()));
        // Only the photo-list kind gets the browser print that includes photos.
        if (_kind == H.Photos) actions.Children.Add(ProvisionUi.Btn(ar ? "🖼️ طباعة بالصور" : "🖼️ Print with photos", "#7C3AED", async (_, _) => await PrintPhotos()));
        stack.Children.Add(actions);
        // The layout replaces the placeholder _root, and ApplyTheme later sets its background.
        _root = ProvisionUi.Layout(stack, _lblSummary, _dg, _lblStatus);
        Content = _root;
    }

    // ------------------------------------------------------------ data

    static string T(object o) => o == null || o == DBNull.Value ? "" : (o.ToString() ?? "").Trim();
    /// <summary>
    /// Turns null or DBNull into 0, so missing amounts add up as zero.
    /// </summary>
    static decimal D(object o) => o == null || o == DBNull.Value ? 0m : Convert.ToDecimal(o);
    /// <summary>
    /// A date cell holds either a DateTime or an empty string, and never DBNull.
    /// </summary>
    static object Dt(object o) => o is DateTime d ? d : "";
    /// <summary>
    /// Gives a quoted SQL date literal in yyyy-MM-dd form for the date filters built into the
    /// queries below.
    /// </summary>
    static string Q(DateTime d) => "'" + d.ToString("yyyy-MM-dd") + "'";

    /// <summary>اسم الجدول المرجعي باللغة الجارية.</summary>
    static string Nm(string a) => ProvisionUi.Ar ? $"ISNULL(NULLIF({a}.aname, N''), {a}.ename)" : $"ISNULL(NULLIF({a}.ename, N''), {a}.aname)";
    /// <summary>
    /// Prefers the employee name in the current UI language and falls back to the other language;
    /// NULLIF turns an empty name into NULL so the fallback also covers blanks.
    /// </summary>
    static string EmpName => ProvisionUi.Ar ? "ISNULL(NULLIF(e.full_name_ar, N''), e.full_name_en)" : "ISNULL(NULLIF(e.full_name_en, N''), e.full_name_ar)";
    /// <summary>مشروع الموظف: إسناد القوى العاملة الحي، وإلا مشروع موقع عمله.</summary>
    static string ProjectOf => $@"(SELECT TOP 1 {Nm("p")} FROM project_manpower_assign pa JOIN projects p ON p.code = pa.project_code
                                   WHERE pa.emp_code = e.emp_code AND pa.status = N'Active' AND ISNULL(pa.is_deleted, 0) = 0 ORDER BY pa.start_date DESC)";

    (DateTime From, DateTime To, int Y1, int M1, int Y2, int M2) Range()
    {
        var today = DateTime.Today;
        switch (H.FilterOf(_kind))
        {
            case H.FilterKind.Dates:
                // A missing From date becomes today and a missing To date becomes From; a To
                // before From is clamped, so From on the 10th with To on the 5th gives the 10th to
                // the 10th.
                var f = _dpFrom.SelectedDate ?? today; var t = _dpTo.SelectedDate ?? f;
                return (f, t < f ? f : t, 0, 0, 0, 0);
            case H.FilterKind.Month:
                // A bad year throws here, and LoadAsync shows the message in the status label.
                if (!ProvisionUi.ReadMonth(_m1, _y1, out var y, out var m)) throw new InvalidOperationException(ProvisionUi.Ar ? "السنة غير صحيحة" : "Invalid year");
                // Covers the first to the last day of the month; for February in a leap year,
                // AddMonths(1).AddDays(-1) gives the 29th.
                return (new DateTime(y, m, 1), new DateTime(y, m, 1).AddMonths(1).AddDays(-1), y, m, y, m);
            case H.FilterKind.MonthRange:
                if (!ProvisionUi.ReadMonth(_m1, _y1, out var y1, out var m1) || !ProvisionUi.ReadMonth(_m2, _y2, out var y2, out var m2))
                    throw new InvalidOperationException(ProvisionUi.Ar ? "السنة غير صحيحة" : "Invalid year");
                // Months are compared as year×12+month, so a start at month 11 and an end at month
                // 3 of the same year are swapped into order.
                if (y1 * 12 + m1 > y2 * 12 + m2) (y1, m1, y2, m2) = (y2, m2, y1, m1);
                return (new DateTime(y1, m1, 1), new DateTime(y2, m2, 1).AddMonths(1).AddDays(-1), y1, m1, y2, m2);
            default:
                // Kinds without a filter, such as the photo list, get today twice, and their query
                // does not use it.
                return (today, today, 0, 0, 0, 0);
        }
    }

    /// <summary>
    /// Called from a worker thread, this runs one SQL query for the kind and maps each row into a
    /// dictionary whose keys the sheet builder in H reads; emp is only used by the pay-category and
    /// statement kinds.
    /// </summary>
    List<Dictionary<string, object>> Query(DateTime from, DateTime to, string emp)
    {
        var list = new List<Dictionary<string, object>>();
        DataTable dt;
        switch (_kind)
        {
            case H.Photos:
                // Lists all active employees with no date filter, and carries the photo file path
                // under the "_photo" key for PrintPhotos.
                dt = DatabaseHelper.ExecuteQuery($@"SELECT e.emp_code, ISNULL(e.ee_no, N'') AS ee, {EmpName} AS nm, {Nm("j")} AS job, {Nm("d")} AS dept, {Nm("n")} AS nat,
                        {ProjectOf} AS project, e.hire_date, ISNULL(e.mobile, N'') AS mobile, ISNULL(e.photo_path, N'') AS photo
                    FROM employees e LEFT JOIN job_titles j ON j.code = e.job_title_id LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN nationalities n ON n.code = e.nationality_id
                    WHERE e.is_active = 1 ORDER BY e.emp_code");
                foreach (DataRow r in dt.Rows)
                    list.Add(new() { ["emp"] = T(r["emp_code"]), ["ee"] = Ee(r), ["name"] = T(r["nm"]), ["job"] = T(r["job"]), ["dept"] = T(r["dept"]), ["nat"] = T(r["nat"]),
                                     ["project"] = T(r["project"]), ["hire"] = Dt(r["hire_date"]), ["mobile"] = T(r["mobile"]), ["_photo"] = T(r["photo"]) });
                break;
            case H.Promotions:
                // Promotions dated within the range, both ends included; the LEFT JOINs keep a
                // promotion even when its employee or lookup rows are missing, which leaves those
                // fields blank.
                dt = DatabaseHelper.ExecuteQuery($@"SELECT pr.emp_id, ISNULL(e.ee_no, N'') AS ee, {EmpName} AS nm, pr.promo_date,
                        {Nm("j0")} AS job0, {Nm("j1")} AS job1, {Nm("g0")} AS grade0, {Nm("g1")} AS grade1, {Nm("d0")} AS dept0, {Nm("d1")} AS dept1,
                        ISNULL(pr.old_salary, 0) AS sal0, ISNULL(pr.new_salary, 0) AS sal1, ISNULL(pr.reason, N'') AS reason
                    FROM promotions pr LEFT JOIN employees e ON e.emp_code = pr.emp_id
                    LEFT JOIN job_titles j0 ON j0.code = pr.old_job_title_id LEFT JOIN job_titles j1 ON j1.code = pr.new_job_title_id
                    LEFT JOIN job_grades g0 ON g0.code = pr.old_job_grade_id LEFT JOIN job_grades g1 ON g1.code = pr.new_job_grade_id
                    LEFT JOIN departments d0 ON d0.code = pr.old_dept_id LEFT JOIN departments d1 ON d1.code = pr.new_dept_id
                    WHERE pr.promo_date BETWEEN {Q(from)} AND {Q(to)} ORDER BY pr.promo_date, pr.emp_id");
                foreach (DataRow r in dt.Rows)
                    list.Add(new() { ["emp"] = T(r["emp_id"]), ["ee"] = Ee(r, "emp_id"), ["name"] = T(r["nm"]), ["date"] = Dt(r["promo_date"]),
                                     ["job0"] = T(r["job0"]), ["job1"] = T(r["job1"]), ["grade0"] = T(r["grade0"]), ["grade1"] = T(r["grade1"]),
                                     ["dept0"] = T(r["dept0"]), ["dept1"] = T(r["dept1"]), ["sal0"] = D(r["sal0"]), ["sal1"] = D(r["sal1"]), ["reason"] = T(r["reason"]) });
                break;
            case H.OnLeave:
                // Selects approved leaves that overlap the window at all (start ≤ To and end ≥
                // From), so a leave from the 5th to the 12th shows in a window from the 10th to
                // the 20th.
                dt = DatabaseHelper.ExecuteQuery($@"SELECT lr.emp_id, ISNULL(e.ee_no, N'') AS ee, {EmpName} AS nm, {Nm("d")} AS dept, {ProjectOf} AS project,
                        {Nm("lt")} AS ltype, lr.start_date, lr.end_date, ISNULL(lr.total_days, 0) AS days
                    FROM leave_requests lr LEFT JOIN employees e ON e.emp_code = lr.emp_id LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN leave_types lt ON lt.code = lr.leave_type_id
                    WHERE lr.status = N'Approved' AND lr.start_date <= {Q(to)} AND lr.end_date >= {Q(from)} ORDER BY lr.start_date, lr.emp_id");
                foreach (DataRow r in dt.Rows)
                {
                    // The cast with "as" gives null for DBNull, which the overlap and return-date
                    // logic below check for.
                    var s = r["start_date"] as DateTime?; var e = r["end_date"] as DateTime?;
                    // "ret" is the day after the leave ends; "inper" comes from H.Overlap using
                    // the leave dates and the window, and is 0 when either leave date is missing.
                    list.Add(new() { ["emp"] = T(r["emp_id"]), ["ee"] = Ee(r, "emp_id"), ["name"] = T(r["nm"]), ["dept"] = T(r["dept"]), ["project"] = T(r["project"]),
                                     ["type"] = T(r["ltype"]), ["from"] = Dt(r["start_date"]), ["to"] = Dt(r["end_date"]), ["days"] = (int)D(r["days"]),
                                     ["ret"] = e.HasValue ? e.Value.AddDays(1) : "", ["inper"] = s.HasValue && e.HasValue ? H.Overlap(s.Value, e.Value, from, to) : 0 });
                }
                break;
            case H.PayCategory:
            case H.Statement:
                bool cat = _kind == H.PayCategory;
                // ROW_NUMBER keeps one non-deleted payslip per employee, period and subsidiary (a
                // NULL subsidiary is grouped as empty), taking the highest payslip_code and then
                // the highest Id. Periods are compared as year×100+month, so March of year Y is
                // Y03. The employee code is inlined with its quotes doubled.
                dt = DatabaseHelper.ExecuteQuery($@"SELECT ps.emp_id, ISNULL(e.ee_no, N'') AS ee, {EmpName} AS nm, ISNULL(NULLIF(e.employment_type, N''), N'—') AS cat,
                        pp.pay_year, pp.pay_month, ISNULL(ps.actual_working_days, 0) AS days, ISNULL(ps.basic_salary, 0) AS basic, ISNULL(ps.total_allowances, 0) AS allow,
                        ISNULL(ps.overtime_amount, 0) AS ot, ISNULL(ps.bonus_amount, 0) AS other,
                        ISNULL(ps.total_deductions, 0) + ISNULL(ps.loan_deduction, 0) + ISNULL(ps.advance_deduction, 0) + ISNULL(ps.penalty_deduction, 0) + ISNULL(ps.absence_deduction, 0) AS ded,
                        ISNULL(ps.net_salary, 0) AS net
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, p.pay_period_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                            FROM payslips p WHERE ISNULL(p.is_deleted, 0) = 0) ps
                    JOIN pay_periods pp ON pp.code = ps.pay_period_id LEFT JOIN employees e ON e.emp_code = ps.emp_id
                    WHERE ps.rn = 1 AND pp.pay_year * 100 + pp.pay_month BETWEEN {from.Year * 100 + from.Month} AND {to.Year * 100 + to.Month}
                      {(emp.Length > 0 ? $"AND ps.emp_id = N'{emp.Replace("'", "''")}'" : "")}
                    ORDER BY ps.emp_id, pp.pay_year, pp.pay_month");
                // The pay-category kind folds slips into one row per category, while the statement
                // kind keeps one row per slip, with month shown as year-MM, so pay_month 3 becomes
                // "-03".
                if (cat)
                {
                    // Groups by employment type, where a blank type was already shown as '—', in
                    // key order; count is of distinct employees, so one employee over three months
                    // counts once while the amounts add up all three slips.
                    foreach (var g in dt.Rows.Cast<DataRow>().GroupBy(r => T(r["cat"])).OrderBy(g => g.Key))
                        list.Add(new() { ["cat"] = g.Key, ["count"] = g.Select(r => T(r["emp_id"])).Distinct().Count(),
                                         ["basic"] = g.Sum(r => D(r["basic"])), ["allow"] = g.Sum(r => D(r["allow"])), ["ot"] = g.Sum(r => D(r["ot"])),
                                         ["other"] = g.Sum(r => D(r["other"])), ["ded"] = g.Sum(r => D(r["ded"])), ["net"] = g.Sum(r => D(r["net"])) });
                }
                else
                    foreach (DataRow r in dt.Rows)
                        list.Add(new() { ["emp"] = T(r["emp_id"]), ["ee"] = Ee(r, "emp_id"), ["name"] = T(r["nm"]), ["month"] = $"{T(r["pay_year"])}-{(int)D(r["pay_month"]):D2}",
                                         ["days"] = (int)D(r["days"]), ["basic"] = D(r["basic"]), ["allow"] = D(r["allow"]), ["ot"] = D(r["ot"]), ["other"] = D(r["other"]),
                                         ["ded"] = D(r["ded"]), ["net"] = D(r["net"]) });
                break;
            default:
                // New hires whose hire date falls in the range; the basic comes from the current
                // salary record unless that is null or zero, and then from the employee row.
                dt = DatabaseHelper.ExecuteQuery($@"SELECT e.emp_code, ISNULL(e.ee_no, N'') AS ee, {EmpName} AS nm, e.hire_date, {Nm("d")} AS dept, {Nm("j")} AS job,
                        {Nm("n")} AS nat, ISNULL(e.employment_type, N'') AS cat, {ProjectOf} AS project,
                        ISNULL(NULLIF(es.basic_salary, 0), ISNULL(e.basic_salary, 0)) AS basic
                    FROM employees e LEFT JOIN job_titles j ON j.code = e.job_title_id LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN nationalities n ON n.code = e.nationality_id LEFT JOIN employee_salaries es ON es.emp_id = e.emp_code AND es.is_current = 1
                    WHERE e.hire_date BETWEEN {Q(from)} AND {Q(to)} ORDER BY e.hire_date, e.emp_code");
                foreach (DataRow r in dt.Rows)
                    list.Add(new() { ["emp"] = T(r["emp_code"]), ["ee"] = Ee(r), ["name"] = T(r["nm"]), ["hire"] = Dt(r["hire_date"]), ["dept"] = T(r["dept"]),
                                     ["job"] = T(r["job"]), ["nat"] = T(r["nat"]), ["cat"] = T(r["cat"]), ["project"] = T(r["project"]), ["basic"] = D(r["basic"]) });
                break;
        }
        // Every branch passes its list through H.Finish before it is returned.
        H.Finish(_kind, list);
        return list;
    }

    /// <summary>
    /// Shows the ee number when there is one, and otherwise falls back to the employee code from
    /// the given column (emp_id for promotion, leave and payslip rows).
    /// </summary>
    static string Ee(DataRow r, string codeCol = "emp_code") => T(r["ee"]).Length > 0 ? T(r["ee"]) : T(r[codeCol]);

    async Task LoadAsync()
    {
        ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "⏳ جارٍ التحميل…" : "⏳ Loading…", true);
        try
        {
            // Range and EmpOf read WPF controls, so they must run here on the UI thread before the
            // work moves to Task.Run.
            var (from, to, y1, m1, y2, m2) = Range();
            string emp = _cbEmp != null ? ProvisionUi.EmpOf(_cbEmp, _emps) : "";
            _rows = await Task.Run(() => Query(from, to, emp));
            bool ar = ProvisionUi.Ar;
            // Built after the query; for the photo list it stays empty, so the status line just
            // says it has loaded.
            _periodLine = H.FilterOf(_kind) switch
            {
                H.FilterKind.Dates => H.DatesLine(from, to, ar),
                H.FilterKind.Month or H.FilterKind.MonthRange => H.MonthsLine(y1, m1, y2, m2, ar),
                _ => "",
            };
            // Fill must come after _periodLine is set, because it passes that line into the sheet.
            Fill();
            ProvisionUi.Status(_lblStatus, _periodLine.Length > 0 ? _periodLine : (ar ? "تم التحميل" : "Loaded"), true);
        }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    /// <summary>
    /// Keeps the loaded rows that H.Match accepts for the current search text, and null text is
    /// treated as empty.
    /// </summary>
    List<Dictionary<string, object>> Shown() => _rows.Where(r => H.Match(r, _txtSearch.Text ?? "")).ToList();

    void Fill()
    {
        var rows = Shown();
        // Rebuilding the sheet on every fill is what keeps export and print in line with the
        // search box.
        _sheet = H.Sheet(_kind, rows, _periodLine, ProvisionUi.Ar);
        _dg.ItemsSource = ProvisionUi.SheetTable(_sheet).DefaultView;
        _lblSummary.Text = H.CountLine(_kind, rows, ProvisionUi.Ar);
    }

    void DoExport()
    {
        // Stops the export when nothing has loaded yet or the search matches no rows.
        if (_sheet == null || _sheet.Rows.Count == 0) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "لا توجد بيانات للتصدير" : "Nothing to export", false); return; }
        try { ProvisionUi.SaveBook(this, H.FileName(_kind), new List<XlsxBook.Sheet> { _sheet }); }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    void DoPrint()
    {
        if (_sheet == null || _sheet.Rows.Count == 0) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "لا توجد بيانات للطباعة" : "Nothing to print", false); return; }
        // Passes the stored theme flag, which ApplyTheme keeps current, on to the printer.
        try { ProvisionUi.Print(_sheet.Title, _sheet.SubLines, H.PrintTable(_sheet), _isDarkMode); }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    /// <summary>صفحة HTML بالصور (مضمّنة) تُفتح في المتصفح للطباعة أو الحفظ PDF.</summary>
    async Task PrintPhotos()
    {
        // Uses the search-filtered rows directly instead of _sheet, because the cards need the
        // photo path, which the sheet does not carry.
        var rows = Shown();
        if (rows.Count == 0) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "لا توجد بيانات" : "No data", false); return; }
        bool ar = ProvisionUi.Ar;
        try
        {
            string path = await Task.Run(() =>
            {
                // Turns a missing or null value into an empty string and a DateTime into
                // yyyy-MM-dd; other values use ToString.
                string S(Dictionary<string, object> r, string k) => r.TryGetValue(k, out var v) && v != null ? (v is DateTime d ? d.ToString("yyyy-MM-dd") : v.ToString() ?? "") : "";
                var cards = rows.Select(r =>
                {
                    var file = S(r, "_photo");
                    byte[]? bytes = null;
                    // A missing or unreadable photo file is ignored, and that card gets an empty
                    // Photo.
                    try { if (file.Length > 0 && File.Exists(file)) bytes = File.ReadAllBytes(file); } catch { }
                    // The image bytes are put into the HTML as a data URI through H.DataUri, so
                    // the page needs no separate image files.
                    return new H.PhotoCard { Photo = bytes != null ? H.DataUri(bytes) : "", Ee = S(r, "ee"), Name = S(r, "name"), Job = S(r, "job"),
                                             Dept = S(r, "dept"), Nat = S(r, "nat"), Project = S(r, "project"), Hire = S(r, "hire") };
                }).ToList();
                // The file name carries a timestamp to the second and goes in the user's temp
                // folder.
                var p = Path.Combine(Path.GetTempPath(), "EmployeePhotos_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".html");
                File.WriteAllText(p, H.PhotoHtml(ar ? App.CompanyNameAr : App.CompanyNameEn, cards, ar), System.Text.Encoding.UTF8);
                return p;
            });
            // UseShellExecute opens the HTML file with its default program, usually the browser.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    /// <summary>
    /// Stores the mode for later prints and repaints the root background.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        _root.Background = ProvisionUi.B(isDarkMode ? "#0F172A" : "#F1F5F9");
    }
}
