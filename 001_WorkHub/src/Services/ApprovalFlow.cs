using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Work_Hub.Services;

/// <summary>
/// Reusable approval engine for every HR request. Builds on the generic workflow tables
/// (workflow_steps / request_types) and on WorkflowEngine's instance + notification helpers,
/// so a workflow configured in the Approval Workflows screen drives the requests
/// that enter HR (overtime, leave, transfer, requisition, …).
/// </summary>
public static class ApprovalFlow
{
    public const string CatLeave        = "Leave";
    public const string CatOvertime     = "Overtime";
    public const string CatTransfer     = "Transfer";
    public const string CatRequisition  = "Requisition";
    /// <summary>
    /// Route names matched against applies_to_routes for requisitions and offers. Act reads them
    /// from the payload.
    /// </summary>
    public const string RouteInBudget   = "InBudget";
    public const string RouteOverBudget = "OverBudget";
    public const string CatOffer        = "Offer";
    public const string CatResignation  = "Resignation";
    public const string CatRejoin       = "Rejoin";

    // ── comma separated emp_code lists (approver_emps) ──────────────────────
    public static List<string> Csv(string? csv) =>
        (csv ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                   .Select(x => x.Trim()).Where(x => x.Length > 0)
                   .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// A blank value is never in the list.
    /// </summary>
    public static bool InList(string? csv, string? v) =>
        !string.IsNullOrWhiteSpace(v) && Csv(csv).Any(x => string.Equals(x, v!.Trim(), StringComparison.OrdinalIgnoreCase));

    // ── SQL fragments for the visibility / "mine" lists ──────────────────────
    // These are membership tests over the comma separated approver sets instead of
    // equality with current_approver: a request can name several approvers on a step and
    // its path accumulates across steps, so equality would hide work that is actually
    // assigned to — or waiting on — the current user.
    // Membership pads both sides with commas, so the @empcode 'E001' never turns into a
    // 'E001%' prefix test and wrongly matches 'E0012'.

    /// <summary>Pending work that is assigned to this user — they have to act on it.</summary>
    public static string MineSql(string alias, string? me)
    {
        var e = S(me);
        // Example: current_approvers 'E001,E0012' becomes ',E001,E0012,'. It matches '%,E0012,%'
        // and '%,E001,%', but a lone 'E0012' never matches '%,E001,%'.
        return $"({alias}.current_approver = N'{e}' OR N',' + ISNULL({alias}.current_approvers, N'') + N',' LIKE N'%,{e},%')";
    }

    /// <summary>Work this user is part of — assigned now or anywhere on the request's approval path.</summary>
    public static string InvolvedSql(string alias, string? me) =>
        $"({MineSql(alias, me)} OR N',' + ISNULL({alias}.path_approvers, N'') + N',' LIKE N'%,{S(me)},%')";

    private static string S(string? v) => Data.DatabaseHelper.SafeString(v ?? "");

    private static SyncService? Sync()
    {
        // Null when there is no connection string or the service cannot be built. Callers then
        // skip change tracking.
        try { return string.IsNullOrEmpty(App.dbConns) ? null : new SyncService(App.dbConns); } catch { return null; }
    }

    private static bool Bool(object? o)
    {
        // Only a bool, "1" or "true" (any case, surrounding spaces ignored) count as true. Null,
        // DBNull and anything else are false.
        if (o == null || o == DBNull.Value) return false;
        if (o is bool b) return b;
        var s = o.ToString()?.Trim().ToLowerInvariant();
        return s == "1" || s == "true";
    }

    // ── settings (wf_*_enabled) with a 60s cache ─────────────────────────────
    private static readonly Dictionary<string, (bool V, DateTime T)> _enabled = new();

    public static bool Enabled(string category)
    {
        // Only these five categories have a setting. Requisition, Offer and unknown categories
        // always report disabled.
        var col = category switch
        {
            CatLeave => "wf_leave_enabled", CatOvertime => "wf_overtime_enabled",
            CatTransfer => "wf_transfer_enabled",
            CatResignation => "wf_resignation_enabled", CatRejoin => "wf_rejoin_enabled",
            _ => ""
        };
        if (col.Length == 0) return false;
        // The cache is keyed by column name and lasts 60 seconds. A failed read is cached as false
        // for the same time.
        if (_enabled.TryGetValue(col, out var c) && (DateTime.Now - c.T).TotalSeconds < 60) return c.V;
        var v = false;
        try { WorkflowSchema.EnsureLocal(); v = Bool(Data.DatabaseHelper.ExecuteScalar<object>($"SELECT TOP 1 {col} FROM regional_settings")); } catch { }
        _enabled[col] = (v, DateTime.Now);
        return v;
    }

    /// <summary>
    /// Call this after saving the wf_*_enabled settings so they take effect before the 60 second
    /// cache runs out.
    /// </summary>
    public static void InvalidateSettings() => _enabled.Clear();

    public static string MyEmpCode() => WorkflowEngine.GetCurrentEmpCode()?.Trim() ?? "";
    public static bool IsAdmin() => WorkflowEngine.IsAdmin();

    // ── a configured flow ─────────────────────────────────────────────────────
    public sealed class Step
    {
        public int Order;
        public string Name = "";
        public string Type = "";
        public string EmpCode = "";
        public string Routes = "";
        public string Projects = "";
        public string Titles = "";
        public string Grades = "";
        public string Emps = "";
        public bool Optional, Reliever, AllowReject = true, AllowReturn = true;
        public string Extra = "";   // approver_emps — extra approvers on this step
    }

    public static List<Step> Steps(string workflowCode)
    {
        var list = new List<Step>();
        if (string.IsNullOrEmpty(workflowCode)) return list;
        WorkflowSchema.EnsureLocal();
        // The Arabic step name is preferred, with the English name when it is blank. A missing
        // is_deleted counts as not deleted and a missing is_active counts as active. Both are
        // compared as text, so bit and string columns behave the same.
        var dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
            $@"SELECT step_order, ISNULL(NULLIF(name_ar,''), name_en) AS nm, ISNULL(approver_type,'') AS atype,
                    ISNULL(approver_emp_code,'') AS aemp, ISNULL(approver_emps,'') AS aextra, ISNULL(applies_to_routes,'') AS routes, ISNULL(applies_to_projects,'') AS projs,
                    ISNULL(applies_to_titles,'') AS titles, ISNULL(applies_to_grades,'') AS grades, ISNULL(applies_to_emps,'') AS emps,
                    is_optional, requires_reliever, allow_reject, allow_return
                FROM workflow_steps
                WHERE workflow_code = N'{S(workflowCode)}' AND company_id = {App.CompanyId}
                  AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                  AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')
                ORDER BY step_order");
        foreach (DataRow r in dt.Rows)
            list.Add(new Step
            {
                Order = r["step_order"] != DBNull.Value ? Convert.ToInt32(r["step_order"]) : list.Count + 1,
                Name = r["nm"]?.ToString() ?? "", Type = r["atype"]?.ToString() ?? "",
                EmpCode = r["aemp"]?.ToString()?.Trim() ?? "", Routes = r["routes"]?.ToString() ?? "",
                Projects = r["projs"]?.ToString() ?? "",
                Titles = r["titles"]?.ToString() ?? "", Grades = r["grades"]?.ToString() ?? "", Emps = r["emps"]?.ToString() ?? "",
                Optional = Bool(r["is_optional"]), Reliever = Bool(r["requires_reliever"]),
                AllowReject = r["allow_reject"] == DBNull.Value || Bool(r["allow_reject"]),
                AllowReturn = r["allow_return"] == DBNull.Value || Bool(r["allow_return"]),
                Extra = r["aextra"]?.ToString() ?? ""
            });
        return list;
    }

    /// <summary>True when this category's request type is linked through request_types.workflow_code
    /// to an existing workflow that has active steps.</summary>
    public static bool HasLinkedWorkflow(string category)
    {
        try
        {
            var code = WorkflowFor(category).Trim();
            if (code.Length == 0) return false;
            // True only when at least one non-deleted step exists and the workflow row itself is
            // not deleted.
            return Work_Hub.Data.DatabaseHelper.ExecuteScalar<int>(
                $@"SELECT COUNT(*) FROM workflow_steps WHERE workflow_code = N'{S(code)}' AND company_id = {App.CompanyId} AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                           AND EXISTS (SELECT 1 FROM workflows w WHERE w.code = N'{S(code)}' AND w.company_id = {App.CompanyId} AND ISNULL(LOWER(CONVERT(VARCHAR(10), w.is_deleted)), '0') NOT IN ('1','true'))") > 0;
        }
        catch { return false; }
    }

    public static string WorkflowFor(string category)
    {
        try
        {
            // request type for this category, default first
            var rt = WorkflowEngine.GetDefaultRequestType(category);
            if (string.IsNullOrEmpty(rt)) return "";
            return Work_Hub.Data.DatabaseHelper.ExecuteScalar<string>(
                $@"SELECT TOP 1 workflow_code FROM request_types WHERE code = N'{S(rt)}' AND company_id = {App.CompanyId}") ?? "";
        }
        catch { return ""; }
    }

    // ── who approves ──────────────────────────────────────────────────────────

    public static string RouteOf(string empId)
    {
        try
        {
            var r = Work_Hub.Data.DatabaseHelper.ExecuteScalar<string>(
                $"SELECT TOP 1 ISNULL(approval_route,'') FROM employees WHERE emp_code = N'{S(empId)}'") ?? "";
            // A missing employee, a blank route or a failed query all give "Site". That way
            // non-overtime requests always carry a route.
            return string.IsNullOrWhiteSpace(r) ? "Site" : r.Trim();
        }
        catch { return "Site"; }
    }

    /// <summary>An employee's project: the manpower assignment first, then the project of the
    /// employee's HR work location.</summary>
    public static string ProjectOf(string empId)
    {
        try
        {
            // An active assignment wins over any other one; the latest start date breaks ties.
            // Employees without an assignment fall back to their HR work location.
            var p = Work_Hub.Data.DatabaseHelper.ExecuteScalar<string>(
                $@"SELECT TOP 1 project_code FROM project_manpower_assign
                    WHERE emp_code = N'{S(empId)}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    ORDER BY CASE WHEN status = 'Active' THEN 0 ELSE 1 END, start_date DESC") ?? "";
            if (p.Length > 0) return p.Trim();
            // Codes are compared as NVARCHAR, so numeric and text location codes both match.
            return (Work_Hub.Data.DatabaseHelper.ExecuteScalar<string>(
                $@"SELECT TOP 1 wl.project_code FROM employees e
                    JOIN work_locations wl ON CONVERT(NVARCHAR(50), wl.code) = CONVERT(NVARCHAR(50), e.work_location_id)
                    WHERE e.emp_code = N'{S(empId)}'") ?? "").Trim();
        }
        catch { return ""; }
    }

    // ── who a step resolves to ──────────────────────────────────────────────
    public static string Resolve(Step s, string empId, string? project)
    {
        try
        {
            // Type names are matched case-sensitively. Any other type resolves to "", so the step
            // only counts if it has extra approvers.
            switch (s.Type)
            {
                case "Employee":
                    return s.EmpCode;
                case "ProjectHead":
                    if (string.IsNullOrEmpty(project)) return "";
                    return (Work_Hub.Data.DatabaseHelper.ExecuteScalar<string>(
                        $"SELECT TOP 1 ISNULL(manager_code,'') FROM projects WHERE code = N'{S(project)}'") ?? "").Trim();
                case "Manager":
                    if (string.IsNullOrEmpty(empId)) return "";
                    return (Work_Hub.Data.DatabaseHelper.ExecuteScalar<string>(
                        $"SELECT TOP 1 ISNULL(manager_id,'') FROM employees WHERE emp_code = N'{S(empId)}'") ?? "").Trim();
                default:
                    return "";
            }
        }
        catch { return ""; }
    }

    /// <summary>A step scoped to a project (applies_to_projects) only applies to the request
    /// coming from that project. Empty scope means every project. The scope is a comma
    /// separated list and is compared with the request's project code.</summary>
    public static bool AppliesToProject(Step s, string? project) =>
        string.IsNullOrWhiteSpace(s.Projects)
        || ((project ?? "").Trim() is { Length: > 0 } p
            && s.Projects.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(x => string.Equals(x.Trim(), p, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// An empty value never matches, even an empty entry.
    /// </summary>
    private static bool InCsv(string csv, string v) =>
        v.Length > 0 && csv.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Any(x => string.Equals(x.Trim(), v, StringComparison.OrdinalIgnoreCase));

    // ── find the next applicable step. Returns (null,"") when the flow is complete ──
    public static (Step? Step, string Approvers) NextStep(string workflowCode, int afterOrder, string? empId, string? route, string? project)
    {
        // Title and grade are loaded at most once per NextStep call and shared by every step it
        // tests through ref.
        Nullable<(string Title, string Grade)> info = null;
        foreach (var s in Steps(workflowCode).Where(x => x.Order > afterOrder))
        {
            // A step with no routes applies to every route. Routes are split on commas only.
            if (route != null && s.Routes.Length > 0 &&
                !s.Routes.Split(',').Any(x => string.Equals(x.Trim(), route, StringComparison.OrdinalIgnoreCase))) continue;
            if (!AppliesToProject(s, project) || !AppliesToEmployee(s, empId, ref info)) continue;
            // StepApprovers reads empId.Length, so callers pass "" rather than null when no
            // employee takes part.
            var apps = StepApprovers(s, empId!, project);
            // A step whose set comes out empty is skipped rather than blocking the request. This
            // happens with an unknown approver type, no manager, or when the only approver is the
            // requester.
            if (apps.Length > 0) return (s, apps);
        }
        return (null, "");
    }

    /// <summary>A step scoped to employees, job titles or grades (applies_to_emps, applies_to_titles,
    /// applies_to_grades) only applies to the listed ones. A scoped step with no employee in
    /// context cannot apply. Title and grade are read from employees.job_title_id / job_grade_id.</summary>
    public static bool AppliesToEmployee(Step s, string? empId, ref Nullable<(string Title, string Grade)> info)
    {
        // Every configured scope must match: listed employees, titles and grades are combined with
        // AND.
        var scoped = !string.IsNullOrWhiteSpace(s.Titles) || !string.IsNullOrWhiteSpace(s.Grades)
                  || !string.IsNullOrWhiteSpace(s.Emps);
        if (!scoped) return true;
        var e = (empId ?? "").Trim();
        if (e.Length == 0) return false;
        if (!string.IsNullOrWhiteSpace(s.Emps) && !InCsv(s.Emps, e)) return false;
        if ((!string.IsNullOrWhiteSpace(s.Titles) || !string.IsNullOrWhiteSpace(s.Grades))
            && info == null)
        {
            try
            {
                var d = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                    $@"SELECT TOP 1 CONVERT(NVARCHAR(20), job_title_id) AS t,
                                    CONVERT(NVARCHAR(20), job_grade_id) AS g FROM employees WHERE emp_code = N'{S(e)}'");
                // A missing employee, or a failed lookup, gives empty title and grade. InCsv never
                // matches an empty value, so title- or grade-scoped steps then do not apply.
                info = d.Rows.Count > 0 ? (d.Rows[0]["t"]?.ToString()?.Trim() ?? "", d.Rows[0]["g"]?.ToString()?.Trim() ?? "") : ("", "");
            }
            catch { info = ("", ""); }
        }
        if (!string.IsNullOrWhiteSpace(s.Titles) && !InCsv(s.Titles, info!.Value.Title)) return false;
        if (!string.IsNullOrWhiteSpace(s.Grades) && !InCsv(s.Grades, info!.Value.Grade)) return false;
        return true;
    }

    /// <summary>A step's FULL approver set: the role-resolved approver PLUS any extra parallel
    /// approvers recorded in approver_emps, without the requester. Approval is permissive
    /// (any one may act), so the extras flow to every current_approvers surface.</summary>
    public static string StepApprovers(Step s, string empId, string? project)
    {
        var set = new List<string>();
        var primary = Resolve(s, empId, project);
        if (primary.Length > 0) set.Add(primary);
        set.AddRange(Csv(s.Extra));
        // The requester is removed and duplicates are dropped case-insensitively, keeping the
        // first spelling. Example: Manager resolves "E005", Extra is "E001, e005;E007", empId is
        // "E001". The set is E005,E001,e005,E007, which becomes "E005,E007".
        return string.Join(",", set.Select(x => x.Trim())
            .Where(x => x.Length > 0 && (empId.Length <= 0 || !string.Equals(x, empId, StringComparison.OrdinalIgnoreCase)))
            .Distinct(StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>Every distinct approver across the ENTIRE remaining flow (primary + extras, all
    /// applicable steps), comma separated. The whole chain is stored on the request's path
    /// when it starts.</summary>
    public static string PathApprovers(string workflowCode, string? empId, string? route, string? project)
    {
        var all = new List<string>();
        int order = 0;
        // Each pass returns a step with a higher Order than the last, so the loop ends on its own.
        // The guard caps it at 50 steps.
        for (int guard = 0; guard < 50; guard++)
        {
            var (s, apps) = NextStep(workflowCode, order, empId, route, project);
            if (s == null) break;
            all.AddRange(Csv(apps));
            order = s.Order;
        }
        // The path is computed once with the route and project known at start. It is the set that
        // InvolvedSql matches against.
        return string.Join(",", all.Distinct(StringComparer.OrdinalIgnoreCase));
    }

    private static string First(string? csv) => Csv(csv).FirstOrDefault() ?? "";

    private static readonly object _codeLock = new();
    private static DateTime _lastCodeTime;

    /// <summary>A millisecond timestamp that is never handed out twice within this process.</summary>
    private static DateTime NextCodeTime()
    {
        lock (_codeLock)
        {
            var n = DateTime.Now;
            // Ticks are cut to whole milliseconds because the codes only print to fff. Otherwise
            // two calls in the same millisecond would differ in ticks yet produce the same code.
            // Example: the last value was .123 and now is .1234; that truncates to .123, which is
            // not later, so .124 is handed out. This also covers the clock moving backwards.
            n = new DateTime(n.Ticks - n.Ticks % TimeSpan.TicksPerMillisecond, n.Kind);
            if (n <= _lastCodeTime) n = _lastCodeTime.AddMilliseconds(1);
            _lastCodeTime = n;
            return n;
        }
    }

    /// <summary>Display names for an approver set: "Name 1 / Name 2 +N". Bounded (first 3) and
    /// cached per run, since this renders on every request line item.</summary>
    private static readonly Dictionary<string, string> _nameCache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Only the first three codes are looked up. Example: five codes give "A / B / C +2". Lookups
    /// are cached per language for the life of the process, including the fallback to the bare
    /// code.
    /// </summary>
    public static string ApproverNames(string? csv, int lang)
    {
        var codes = Csv(csv);
        if (codes.Count == 0) return "";
        // Language 0 prefers the Arabic name; any other value prefers the English name.
        var col = lang == 0 ? "full_name_ar" : "full_name_en";
        var names = new List<string>();
        foreach (var c in codes.Take(3))
        {
            var key = lang + "|" + c;
            if (!_nameCache.TryGetValue(key, out var n))
            {
                try
                {
                    n = Work_Hub.Data.DatabaseHelper.ExecuteScalar<string>(
                        $"SELECT TOP 1 ISNULL(NULLIF({col},''), ISNULL(full_name_en, full_name_ar)) FROM employees WHERE emp_code = N'{S(c)}'") ?? c;
                }
                catch { n = c; }
                _nameCache[key] = n;
            }
            names.Add(n);
        }
        return string.Join(" / ", names) + (codes.Count > 3 ? $" +{codes.Count - 3}" : "");
    }

    public enum Outcome { NotConfigured, Pending, Final, Rejected, Returned, Denied, Error }

    // ── start: create an instance + notify the first approver ───────
    /// <summary>Begin a request's approval. Returns (outcome, requestCode, stepName).</summary>
    public static (Outcome, string RequestCode, string StepName) Start(string category, string refCode, string empId, string title,
                                                   string? project = "", string? routeOverride = "", string? payload = null)
    {
        // The request's detail (carried in the request_instances payload column) doubles as the
        // route context that later steps are matched against. The requester's project still drives WHO approves.
        var context = payload ?? routeOverride;
        try
        {
            WorkflowSchema.EnsureLocal();

            // The workflow that drives this category comes from its request type.
            var rt = WorkflowEngine.GetDefaultRequestType(category);
            var wf = WorkflowFor(category);
            // Nothing is inserted when the category has no request type or linked workflow.
            if (rt.Length == 0 || wf.Length == 0) return (Outcome.NotConfigured, "", "");

            // Route / project in play for this request — needed both to resolve the first
            // step's approver and to decide whether that step applies at all.
            var route = category == CatOvertime ? null : (string.IsNullOrEmpty(routeOverride) ? RouteOf(empId) : routeOverride);
            var projectCode = string.IsNullOrEmpty(project) ? ProjectOf(empId) : project!;

            var (first, approvers) = NextStep(wf, 0, category == CatOvertime ? "" : empId, route, projectCode);
            // no applicable step with an approver: the request is recorded as already approved
            var status = first == null ? "Approved" : Outcome.Pending.ToString();

            var reqCode = $"REQ-D{NextCodeTime():yyMMddHHmmssfff}";
            // current_approver holds only the first approver and is NULL when there is none.
            // current_approvers holds the whole set.
            var approver = First(approvers);
            var path = PathApprovers(wf, category == CatOvertime ? "" : empId, category == CatOvertime ? null : route, projectCode);
            Work_Hub.Data.DatabaseHelper.ExecuteNonQuery(
                $@"INSERT INTO request_instances
                    (request_code, request_type_code, emp_id, title, payload, workflow_code, current_step, status, ref_code,
                     category, current_approver, current_approvers, path_approvers, step_name, project_code, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{reqCode}', N'{S(rt)}', N'{S(empId)}', N'{S(title)}', N'{S(context)}', N'{S(wf)}', {(first?.Order ?? 0)}, N'{status}', N'{S(refCode)}',
                     N'{S(category)}', {(approver.Length > 0 ? "N'" + S(approver) + "'" : "NULL")}, N'{S(approvers)}', N'{S(path)}', N'{S(first?.Name)}', N'{S(projectCode)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Environment.MachineName)}')");
            var sync = Sync();
            if (sync != null)
            {
                // The Id is found again by request code, which NextCodeTime keeps unique within
                // this process.
                int id = Work_Hub.Data.DatabaseHelper.ExecuteScalar<int>($"SELECT TOP 1 Id FROM request_instances WHERE request_code = N'{reqCode}'");
                int wfStep = first != null ? first.Order : 0;
                string stepLabel = first?.Name ?? "";
                sync.TrackInsert("request_instances", id, new
                {
                    request_code = reqCode, request_type_code = rt, emp_id = empId, title, payload = context,
                    workflow_code = wf, current_step = wfStep, status, ref_code = refCode, category,
                    current_approver = approver, current_approvers = approvers, path_approvers = path,
                    step_name = stepLabel, project_code = projectCode, is_deleted = false
                });
            }

            if (first != null) NotifyApprover(approvers, category, title);
            return (first == null ? Outcome.Final : Outcome.Pending, reqCode, first?.Name ?? "");
        }
        catch { return (Outcome.Error, "", ""); }

    }

    /// <summary>Start an approval instance for every pending leave request that has none yet.
    /// Returns how many of them are now waiting on an approver.</summary>
    public static int EnsureLeaveStarted()
    {
        if (!Enabled(CatLeave)) return 0;
        int open = 0;
        try
        {
            // Reads at most 300 rows per call. Rows that already have an instance drop out through
            // NOT EXISTS, so repeated calls work through a larger backlog. NOT EXISTS ignores
            // status and is_deleted, so a leave whose instance was cancelled below is not started
            // again.
            DataTable dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                $@"SELECT TOP 300 lr.request_code, lr.emp_id,
                           ISNULL(NULLIF(e.full_name_en, ''), ISNULL(e.full_name_ar, lr.emp_id)) AS en, ISNULL(lr.total_days, 0) AS td
                      FROM leave_requests lr LEFT JOIN employees e ON e.emp_code = lr.emp_id
                     WHERE lr.status = 'Pending' AND ISNULL(lr.request_code, '') <> ''
                       AND NOT EXISTS (SELECT 1 FROM request_instances ri
                                        WHERE ri.category = N'{CatLeave}' AND ri.ref_code = lr.request_code AND ri.company_id = {App.CompanyId})
                     ORDER BY lr.request_code");
            foreach (DataRow r in dt.Rows)
            {
                var code = r["request_code"]?.ToString()?.Trim() ?? "";
                var emp = r["emp_id"]?.ToString()?.Trim() ?? "";
                if (code.Length == 0 || emp.Length == 0) continue;
                decimal days = r["td"] != DBNull.Value ? Convert.ToDecimal(r["td"]) : 0m;
                var (o, reqCode, _) = Start(CatLeave, code, emp, $"{r["en"]} — {code} ({days:0.#} d)");
                // Other errors move on to the next leave. A missing configuration would fail the
                // same way for every row.
                if (o == Outcome.NotConfigured) break; // no workflow/request type — nothing further can start
                // With Outcome.Final the instance was already inserted as Approved. Cancelling it
                // leaves the leave_requests row untouched and stops this method from picking it up
                // again.
                if (o == Outcome.Final) Cancel(reqCode);  // no approver resolved: cancel the instance instead of approving the leave
                else if (o == Outcome.Pending) open++;
            }
        }
        catch { }
        return open;
    }

    /// <summary>The latest instance for a source request, a pending one first, or null.</summary>
    public static DataRow? Instance(string category, string refCode)
    {
        try
        {
            WorkflowSchema.EnsureLocal();
            // a record is resubmitted under the SAME reference code after it is edited
            // (transfers, requisitions, offers). A rejected or returned instance must therefore
            // never win over its pending resubmission.
            DataTable dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                $@"SELECT TOP 1 * FROM request_instances
                    WHERE category = N'{S(category)}' AND ref_code = N'{S(refCode)}' AND company_id = {App.CompanyId}
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    ORDER BY CASE WHEN status = 'Pending' THEN 0 ELSE 1 END, Id DESC");
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }
        catch { return null; }
    }

    /// <summary>refCode → (requestCode, stepName, approvers,current step) for every pending
    /// instance of a category — one bounded query so list screens can show the status line.</summary>
    public static Dictionary<string, (string ReqCode, string Step, string Approver, int CurrentStep, string Path)> PendingMap(string category)
    {
        var d = new Dictionary<string, (string, string, string, int, string)>(StringComparer.OrdinalIgnoreCase);
        try
        {
            WorkflowSchema.EnsureLocal();
            foreach (DataRow r in Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                $@"SELECT ref_code, request_code, ISNULL(step_name,'') sn,
                           ISNULL(NULLIF(current_approvers,''), ISNULL(current_approver,'')) ap, ISNULL(current_step,0) cs, ISNULL(path_approvers,'') pa
                    FROM request_instances WHERE category = N'{S(category)}' AND status = 'Pending' AND company_id = {App.CompanyId}
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY Id").Rows)
                d[r["ref_code"]?.ToString() ?? ""] = (r["request_code"]?.ToString() ?? "", r["sn"]?.ToString() ?? "", r["ap"]?.ToString() ?? "", Convert.ToInt32(r["cs"]), r["pa"]?.ToString() ?? "");
        }
        catch { }
        return d;
    }

    public static Step? CurrentStep(string requestCode)
    {
        try
        {
            var dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                $"SELECT TOP 1 workflow_code, current_step FROM request_instances WHERE request_code = N'{S(requestCode)}'");
            if (dt.Rows.Count == 0) return null;
            int cur = dt.Rows[0]["current_step"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["current_step"]) : 0;
            // Null when current_step is 0 (finished or cancelled) or that step is no longer
            // active.
            return Steps(dt.Rows[0]["workflow_code"]?.ToString() ?? "").FirstOrDefault(s => s.Order == cur);
        }
        catch { return null; }
    }

    /// <summary>Who may act on a request: the assigned approver (any approver on a multi-approver
    /// step) or an administrator.</summary>
    public static bool CanAct(string? currentApprovers) =>
        IsAdmin() || (MyEmpCode().Length > 0 && InList(currentApprovers, MyEmpCode()));

    public static DataTable History(string requestCode)
    {
        try
        {
            return Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                $@"SELECT ra.step_order, ISNULL(ra.step_name,'') step_name, ra.action, ISNULL(ra.comment,'') comment, ra.action_date,
                        COALESCE(NULLIF(e.full_name_en,''), e.full_name_ar, ra.approver_emp, p.name, '') AS by_name
                    FROM request_approvals ra
                    LEFT JOIN employees e ON e.emp_code = ra.approver_emp
                    LEFT JOIN pass p ON p.code = ra.approver_id
                    WHERE ra.request_code = N'{S(requestCode)}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), ra.is_deleted)), '0') NOT IN ('1','true')
                    ORDER BY ra.action_date");
        }
        catch { return new DataTable(); }
    }

    /// <summary>Apply an approval action. 'Approve' advances along the configured flow with
    /// route/condition matching; reaching the end closes the request Approved.
    /// Reject / Return are final (terminal) and finish the request.</summary>
    public static (Outcome Outcome, string Value) Act(string requestCode, string action, string comment)
    {
        try
        {
            WorkflowSchema.EnsureLocal();
            var dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                $"SELECT TOP 1 * FROM request_instances WHERE request_code = N'{S(requestCode)}'");
            if (dt.Rows.Count == 0) return (Outcome.Error, "Request not found");
            var inst = dt.Rows[0];
            // Only a status of exactly "Pending" can be acted on, so finished, returned and
            // cancelled instances are refused.
            if ((inst["status"]?.ToString() ?? "") != Outcome.Pending.ToString()) return (Outcome.Error, App.Language == 0 ? "الطلب ليس معلّقاً" : "Request is not pending");

            // admin override: any admin may act even when not the assigned approver
            var assigned = inst.Table.Columns.Contains("current_approvers") && !string.IsNullOrWhiteSpace(inst["current_approvers"]?.ToString())
                ? inst["current_approvers"].ToString()! : (inst["current_approver"]?.ToString() ?? "");
            if (!CanAct(assigned)) return (Outcome.Denied, App.Language == 0 ? "هذه الخطوة ليست لك" : "This step is not assigned to you");

            var wf = inst["workflow_code"]?.ToString() ?? "";
            var empId = inst["emp_id"]?.ToString() ?? "";
            var cat = inst["category"]?.ToString() ?? "";
            var project = inst["project_code"]?.ToString() ?? "";
            var title = inst["title"]?.ToString() ?? "";
            int cur = inst["current_step"] != DBNull.Value ? Convert.ToInt32(inst["current_step"]) : 0;
            // Null when the step was removed or deactivated after the request reached it. The
            // Skip, Reject and Return checks below are then not applied.
            var cur2 = Steps(wf).FirstOrDefault(s => s.Order == cur);

            if (action == "Skip" && cur2 != null && !cur2.Optional) return (Outcome.Error, App.Language == 0 ? "هذه الخطوة غير اختيارية" : "This step is not optional");
            if (action == "Reject" && cur2 != null && !cur2.AllowReject) return (Outcome.Error, App.Language == 0 ? "الرفض غير مسموح فى هذه الخطوة" : "Reject is not allowed at this step");
            if (action == "Return" && cur2 != null && !cur2.AllowReturn) return (Outcome.Error, App.Language == 0 ? "الإرجاع غير مسموح فى هذه الخطوة" : "Return is not allowed at this step");

            // The action is logged against the step being left, before Update moves current_step.
            LogAction(requestCode, cur, cur2?.Name ?? (inst["step_name"]?.ToString() ?? ""), action, comment);

            if (action == "Approve" || action == "Skip")
            {
                // empId/route decide which later steps apply — for overtime neither the
                // employee nor a route takes part; requisitions and offers route by their payload
                var route = cat == CatOvertime ? null :
                    cat == CatRequisition || cat == CatOffer ? ((inst["payload"]?.ToString() ?? "").Trim() is { Length: > 0 } payloadRoute ? payloadRoute : RouteInBudget) : RouteOf(empId);
                // Skip and Approve advance the same way: to the first applicable step after the
                // current one.
                var (next, approvers) = NextStep(wf, cur, cat == CatOvertime ? "" : empId, route, project);
                if (next == null)
                {
                    // The final approval keeps current_step on the last step acted on and clears
                    // both approver columns.
                    Update(requestCode, cur, "Approved", "", cur2?.Name ?? "");
                    NotifyRequester(inst, "Approved");
                    return (Outcome.Final, "");
                }
                Update(requestCode, next.Order, Outcome.Pending.ToString(), approvers, next.Name);
                NotifyApprover(approvers, cat, title);
                return (Outcome.Pending, next.Name);
            }

            if (action == "Reject")
            {
                // Reject and Return end this instance. A resubmission under the same ref_code
                // starts a new one, which Instance prefers.
                Update(requestCode, cur, Outcome.Rejected.ToString(), "", cur2?.Name ?? "");
                NotifyRequester(inst, "Rejected");
                return (Outcome.Rejected, "");
            }
            if (action == "Return")
            {
                Update(requestCode, cur, Outcome.Returned.ToString(), "", cur2?.Name ?? "");
                NotifyRequester(inst, "Returned");
                return (Outcome.Returned, "");
            }
            return (Outcome.Error, "Unknown action");
        }
        catch (Exception e) { return (Outcome.Error, e.Message); }
    }

    /// <summary>Cancel an instance when its source request is deleted/superseded.</summary>
    public static void Cancel(string requestCode)
    {
        // Step 0 and NULL approvers take the instance off every MineSql list. Errors are
        // swallowed.
        try { Update(requestCode, 0, "Cancelled", "", ""); } catch { }
    }

    private static void Update(string requestCode, int step, string status, string approver, string stepName)
    {
        var first = First(approver);
        Work_Hub.Data.DatabaseHelper.ExecuteNonQuery(
            $@"UPDATE request_instances SET current_step = {step}, status = N'{status}',
                current_approver = {(first.Length > 0 ? "N'" + S(first) + "'" : "NULL")}, current_approvers = {(approver.Length > 0 ? "N'" + S(approver) + "'" : "NULL")}, step_name = N'{S(stepName)}',
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE request_code = N'{S(requestCode)}'");
        var sync = Sync();
        if (sync != null)
        {
            var row = new
            {
                request_code = requestCode, current_step = step, status,
                current_approver = first, current_approvers = approver, step_name = stepName
            };
            sync.TrackUpdate("request_instances", 0, row, row);
        }
    }

    private static void LogAction(string requestCode, int step, string stepName, string action, string comment)
    {
        // Shares NextCodeTime with request codes, so REQ-D and RAP-D codes from one process never
        // reuse a millisecond.
        var code = $"RAP-D{NextCodeTime():yyMMddHHmmssfff}";
        var me = MyEmpCode();
        Work_Hub.Data.DatabaseHelper.ExecuteNonQuery(
            $@"INSERT INTO request_approvals
                (code, request_code, step_order, approver_id, approver_emp, step_name, action, comment, action_date, is_deleted, company_id, Iding, pc_nm)
                VALUES (N'{code}', N'{S(requestCode)}', {step}, {App.UserCode}, N'{S(me)}', N'{S(stepName)}', N'{S(action)}', N'{S(comment)}', GETDATE(), 0, {App.CompanyId}, {App.UserCode}, N'{S(Environment.MachineName)}')");
        var sync = Sync();
        if (sync != null)
        {
            int id = Work_Hub.Data.DatabaseHelper.ExecuteScalar<int>($"SELECT TOP 1 Id FROM request_approvals WHERE code = N'{code}'");
            sync.TrackInsert("request_approvals", id, new
            {
                code, request_code = requestCode, step_order = step, approver_id = App.UserCode, approver_emp = me,
                step_name = stepName, action, comment, action_date = DateTime.Now, is_deleted = false
            });
        }
    }

    /// <summary>
    /// Csv drops duplicates, so each approver is notified once even if listed twice.
    /// </summary>
    private static void NotifyApprover(string approvers, string category, string title)
    {
        // Extra per-step approvers are recorded as a WHOLE SET (primary + extras). Every one of
        // them must be told the request is waiting.
        foreach (var a in Csv(approvers))
            WorkflowEngine.InsertNotification(a, $"موافقة مطلوبة / Approval required",
                $"{CatAr(category)} بانتظار موافقتك: {title} / {CatEn(category)} awaiting your approval: {title}", "Workflow", "");
    }

    /// <summary>Tell the person who raised a request that it was approved / rejected /
    /// returned — bilingual. The request_instances row's emp_id is the requester.</summary>
    private static void NotifyRequester(DataRow inst, string status)
    {
        try
        {
            // No notification goes out when the instance has no emp_id.
            var who = inst["emp_id"]?.ToString()?.Trim() ?? "";
            if (who.Length == 0) return;
            var cat = inst["category"]?.ToString() ?? "";
            var title = inst["title"]?.ToString() ?? "";
            var statusAr = status switch
            {
                "Approved" => "تم اعتماد", "Rejected" => "تم رفض", "Returned" => "أُعيد للتعديل", _ => "تحديث"
            };
            var statusEn = status switch
            {
                "Approved" => "Approved", "Rejected" => "Rejected", "Returned" => "Returned for changes", _ => "Updated"
            };
            WorkflowEngine.InsertNotification(who,
                CatAr(cat) + " / " + CatEn(cat),
                $"{statusAr}: {title} / {statusEn}: {title}", "Workflow", "");
        }
        catch { }
    }

    /// <summary>
    /// Unknown categories fall back to a generic label.
    /// </summary>
    private static string CatAr(string c) => c switch
    {
        CatLeave => "إجازة", CatOvertime => "كشف إضافى", CatTransfer => "نقل بين المشاريع",
        CatRequisition => "طلب توظيف", CatOffer => "عرض عمل", CatResignation => "استقالة", CatRejoin => "مباشرة عمل بعد الإجازة", _ => "طلب"
    };

    private static string CatEn(string c) => c switch
    {
        CatLeave => CatLeave, CatOvertime => "Overtime batch", CatTransfer => "Project transfer",
        CatRequisition => "Job requisition", CatOffer => "Job offer", CatResignation => CatResignation, CatRejoin => "Rejoining after leave", _ => "Request"
    };
}
