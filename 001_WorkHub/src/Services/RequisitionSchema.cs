/*
 * Keeps job requisitions in a job_requisitions table that is created on first use, and moves them
 * through their status lifecycle. Save writes Draft or Returned rows together with a budget
 * snapshot from Evaluate. Submit refreshes that snapshot and hands the requisition to
 * ApprovalFlow.Start. Decide settles pending ones, either through ApprovalFlow.Act or, when no
 * workflow instance exists, through a screen-permission check. Cancel, Close and CreatePosting end
 * the lifecycle, and Reconcile copies final workflow outcomes back onto pending rows. Most writes
 * finish with Push, which forwards the changed row when a sync service is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>Job requisitions — the ask for a position before hiring.
/// Pipeline: Draft → Pending → Approved → Posted → (Closed) ; Rejected / Returned to rework / Cancelled.
/// Approval runs through <see cref="ApprovalFlow"/> (a workflow instance under the 'Requisition' family);
/// without a defined workflow, anyone with edit permission on the screen decides.</summary>
public static class RequisitionSchema
{
    /// <summary>
    /// Push sends this name to the sync layer; the SQL text below repeats the table name literally
    /// rather than using this constant.
    /// </summary>
    public const string Table = "job_requisitions";

    /// <summary>Posting / budget control: a requisition reserves a vacancy against the plan only while
    /// it is in one of these states; Draft / Rejected / Returned / Cancelled / Closed free it again.</summary>
    public static readonly string[] Reserving = { "Pending", "Approved", "Posted" };

    /// <summary>
    /// The full status set; Label has a case for each of these values.
    /// </summary>
    public static readonly string[] Statuses =
        { "Draft", "Pending", "Returned", "Approved", "Posted", "Rejected", "Closed", "Cancelled" };

    /// <summary>Budget check of a request against its manpower-plan position: how many vacancies are
    /// really open (planned − filled − reserved by other open requisitions) and whether the proposed
    /// monthly pay exceeds the per-person budget.</summary>
    public sealed class Check
    {
        /// <summary>
        /// Bilingual reason texts are filled side by side, so the Arabic and English explanations
        /// always list the same problems.
        /// </summary>
        public string PlanCode = "", Project = "", Desc = "", ReasonAr = "", ReasonEn = "";
        /// <summary>
        /// Requested is at least 1 even for a zero or negative request, and Open is clamped at 0.
        /// Both are copied into the stored snapshot columns.
        /// </summary>
        public int JobTitleId, PlanHeadcount, Filled, Reserved, Open, Requested;
        public decimal BudgetPerHead, Proposed;
        public bool Over;
        /// <summary>
        /// Stored in budget_status. Over is set by any reason, so a vacancy shortage or a cancelled
        /// plan position also reads as "OverBudget", not just pay above budget.
        /// </summary>
        public string Status => Over ? "OverBudget" : "InBudget";
        public string Reason(bool ar) => ar ? ReasonAr : ReasonEn;
    }

    /// <summary>
    /// Invariant culture makes decimals and dates written into SQL text use '.' and fixed formats,
    /// whatever the user's locale.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// The OBJECT_ID guard only creates a missing table. An existing table is left as it is, even
    /// if its columns differ from this definition.
    /// </summary>
    public const string Sql = @"
IF OBJECT_ID(N'job_requisitions') IS NULL
    CREATE TABLE job_requisitions (
        code NVARCHAR(30) NOT NULL, project_code NVARCHAR(20) NULL, plan_code NVARCHAR(20) NULL,
        job_title_id INT NULL, position_desc NVARCHAR(200) NULL, headcount INT NULL,
        proposed_salary DECIMAL(18,2) NULL, proposed_allowances DECIMAL(18,2) NULL, proposed_total DECIMAL(18,2) NULL,
        budget_per_head DECIMAL(18,2) NULL, plan_headcount INT NULL, filled INT NULL, reserved INT NULL, open_slots INT NULL,
        budget_status NVARCHAR(12) NULL, over_reason NVARCHAR(400) NULL, justification NVARCHAR(1000) NULL, needed_by DATE NULL,
        requested_by NVARCHAR(20) NULL, requested_name NVARCHAR(150) NULL, status NVARCHAR(12) NULL,
        request_code NVARCHAR(30) NULL, posting_code NVARCHAR(40) NULL, decided_by NVARCHAR(100) NULL, decided_date DATE NULL,
        notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);";

    /// <summary>
    /// Set only after the create script succeeds, so a failed attempt is retried on the next call.
    /// </summary>
    static bool _done;

    /// <summary>Create job_requisitions if it is missing. Idempotent, once per process.</summary>
    public static void EnsureLocal()
    {
        if (_done) return;
        // Errors are swallowed and _done stays false. The caller carries on, and its own queries
        // surface the problem if the table is still missing.
        try { DatabaseHelper.ExecuteNonQuery(Sql); _done = true; } catch { }
    }

    /// <summary>
    /// A null value becomes an empty string before SafeString is applied, so every SQL literal
    /// built with S has a value.
    /// </summary>
    public static string S(string? v) => DatabaseHelper.SafeString(v ?? "");
    /// <summary>
    /// Null and DBNull read as "", and other values are trimmed, so status comparisons ignore
    /// padding.
    /// </summary>
    public static string T(object? o) => o == null || o == DBNull.Value ? "" : (o.ToString() ?? "").Trim();
    /// <summary>
    /// Null, DBNull and values that cannot be converted all read as 0. For example, a stored "abc"
    /// yields 0m instead of throwing.
    /// </summary>
    public static decimal D(object? o) { if (o == null || o == DBNull.Value) return 0m; try { return Convert.ToDecimal(o, Inv); } catch { return 0m; } }
    public static int I(object? o) { if (o == null || o == DBNull.Value) return 0; try { return Convert.ToInt32(o, Inv); } catch { return 0; } }
    static string Dec(decimal d) => d.ToString(Inv);
    /// <summary>
    /// The a prefix is a table alias: NotDel("r.") tests r.is_deleted. A null flag counts as '0',
    /// and both bit ('1') and text ('true') forms count as deleted.
    /// </summary>
    static string NotDel(string a = "") => "ISNULL(LOWER(CONVERT(VARCHAR(10), " + a + "is_deleted)), '0') NOT IN ('1','true')";
    /// <summary>
    /// Uses the display name when there is one, otherwise "U" followed by the user code. This value
    /// is stored as requester name and decider.
    /// </summary>
    static string Who => !string.IsNullOrWhiteSpace(App.UserName) ? App.UserName : ("U" + App.UserCode);
    /// <summary>
    /// Trims text to the column width it is written into, such as 200, 400 or 1000 characters.
    /// </summary>
    static string Cut(string s, int n) => s.Length <= n ? s : s.Substring(0, n);

    /// <summary>
    /// "RQD" plus a 15-digit millisecond timestamp gives an 18-character code. CreatePosting swaps
    /// the leading "RQ" for "JP" and keeps the result within its 20-character cut.
    /// </summary>
    public static string NewCode() => "RQD" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv);

    /// <summary>
    /// Unknown statuses are shown as their raw text.
    /// </summary>
    public static string Label(string status, bool ar) => status switch
    {
        "Draft" => ar ? "📝 مسودة" : "📝 Draft",
        "Pending" => ar ? "⏳ قيد الاعتماد" : "⏳ Pending",
        "Returned" => ar ? "↩ أُعيد للتعديل" : "↩ Returned",
        "Approved" => ar ? "✅ معتمد" : "✅ Approved",
        "Posted" => ar ? "📢 أُنشئ إعلان" : "📢 Posted",
        "Rejected" => ar ? "❌ مرفوض" : "❌ Rejected",
        "Closed" => ar ? "🔒 مغلق" : "🔒 Closed",
        "Cancelled" => ar ? "ملغى" : "Cancelled",
        _ => status
    };

    public static void Push(SyncService? sync, string code, bool isNew)
    {
        // With no sync service or no code there is nothing to forward. The row is identified by
        // its code filter, and isNew is passed through unchanged.
        if (sync == null || string.IsNullOrEmpty(code)) return;
        ExcelImportHelper.PushRow(sync, Table, "code = N'" + S(code) + "'", isNew,
            new Dictionary<string, object?> { [nameof(code)] = code });
    }

    /// <summary>Validate a request against its manpower-plan position: existence, remaining vacancies
    /// (planned − filled − reserved by OTHER open requisitions) and the per-person budget.</summary>
    public static Check? Evaluate(string planCode, int headcount, decimal proposedTotal, string excludeCode = "")
    {
        EnsureLocal();
        // A plan position with no status is treated as 'Open'. Deleted plan rows are never found.
        var pl = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 project_code, job_title_id, ISNULL(position_desc,'') AS position_desc, ISNULL(headcount,0) AS headcount,
                    ISNULL(budgeted_salary,0) AS bs, ISNULL(budgeted_allowances,0) AS ba, ISNULL(budgeted_total,0) AS bt, ISNULL(status,'Open') AS status
                FROM project_manpower_plan WHERE position_code = N'{S(planCode)}' AND {NotDel()}");
        // A null result means the position is missing or deleted. Save and Submit turn it into a
        // "not found" message.
        if (pl.Rows.Count == 0) return null;
        var row = pl.Rows[0];
        var c = new Check
        {
            PlanCode = planCode, Project = T(row["project_code"]), Desc = T(row["position_desc"]),
            JobTitleId = I(row["job_title_id"]), PlanHeadcount = I(row["headcount"]),
            Requested = Math.Max(1, headcount), Proposed = proposedTotal
        };
        // Salary plus allowances is the budget when positive, otherwise the plan's total. For
        // example, 4000 + 1000 gives 5000; with both 0 and a total of 4500, the budget is 4500.
        var bs = D(row["bs"]); var ba = D(row["ba"]); var bt = D(row["bt"]);
        c.BudgetPerHead = bs + ba > 0 ? bs + ba : bt;
        // Only Active assignments that have no end date, or end today or later, count as filled.
        c.Filled = DatabaseHelper.ExecuteScalar<int>($@"SELECT COUNT(*) FROM project_manpower_assign WHERE plan_code = N'{S(planCode)}' AND {NotDel()}
                AND status = 'Active' AND (end_date IS NULL OR end_date >= CAST(GETDATE() AS DATE))");
        // Sums headcount over the same states as Reserving, counting a null headcount as 1.
        // excludeCode keeps the requisition being evaluated out of its own reservation, so
        // re-checking a pending one does not block itself.
        c.Reserved = DatabaseHelper.ExecuteScalar<int>($@"SELECT ISNULL(SUM(ISNULL(headcount,1)),0) FROM job_requisitions WHERE plan_code = N'{S(planCode)}' AND {NotDel()}
                AND status IN ('Pending','Approved','Posted') AND code <> N'{S(excludeCode)}'");
        // For example, plan 5, filled 2 and reserved 2 leave 1 open. A request for 2 then adds the
        // vacancy reason.
        c.Open = Math.Max(0, c.PlanHeadcount - c.Filled - c.Reserved);

        var reasons = new List<string>(); var reasonsEn = new List<string>();
        if (T(row["status"]) == "Cancelled") { reasons.Add("الوظيفة ملغاة فى خطة العمالة"); reasonsEn.Add("The position is cancelled in the manpower plan"); }
        if (c.Requested > c.Open) { reasons.Add($"المطلوب {c.Requested} والشاغر {c.Open} (المخطط {c.PlanHeadcount} − المعيَّنون {c.Filled} − طلبات مفتوحة {c.Reserved})"); reasonsEn.Add($"Requested {c.Requested}, vacant {c.Open} (planned {c.PlanHeadcount} − filled {c.Filled} − open requisitions {c.Reserved})"); }
        // A missing budget is itself a reason, and in that case no pay comparison is made.
        if (c.BudgetPerHead <= 0m) { reasons.Add("لا توجد ميزانية راتب للوظيفة فى الخطة"); reasonsEn.Add("No salary budget for the position in the plan"); }
        else if (proposedTotal > c.BudgetPerHead) { reasons.Add($"الراتب المقترح {proposedTotal:N2} يتجاوز ميزانية الفرد {c.BudgetPerHead:N2} بمقدار {proposedTotal - c.BudgetPerHead:N2}"); reasonsEn.Add($"Proposed pay {proposedTotal:N2} exceeds the per-person budget {c.BudgetPerHead:N2} by {proposedTotal - c.BudgetPerHead:N2}"); }
        // Reasons are joined with " · ". One requisition can report a cancelled position, a
        // shortage and excess pay together.
        c.Over = reasons.Count > 0;
        c.ReasonAr = string.Join(" · ", reasons); c.ReasonEn = string.Join(" · ", reasonsEn);
        return c;
    }

    /// <summary>
    /// Form values for Save. An empty Code means a new requisition, and Headcount defaults to 1.
    /// </summary>
    public sealed class Input
    {
        public string Code = "", PlanCode = "", Justification = "", Notes = "";
        public decimal Salary, Allowances;
        public int Headcount = 1;
        public System.DateTime? NeededBy;
    }

    /// <summary>Create or edit ONLY as Draft / Returned. Re-evaluates the budget at save time and stores it.</summary>
    public static (string code, string error) Save(SyncService? sync, Input x, bool ar)
    {
        EnsureLocal();
        // These checks run before any database read, so bad input is rejected without touching the
        // table.
        if (x.PlanCode.Length == 0) return ("", ar ? "اختر الوظيفة من خطة العمالة." : "Choose the position from the manpower plan.");
        if (x.Headcount < 1) return ("", ar ? "العدد المطلوب يجب أن يكون 1 على الأقل." : "Headcount must be at least 1.");
        if (x.Salary < 0 || x.Allowances < 0) return ("", ar ? "الراتب والبدلات لا تكون سالبة." : "Salary and allowances cannot be negative.");
        bool isNew = x.Code.Length == 0;
        if (!isNew)
        {
            // This lookup does not filter deleted rows. A missing row yields "", which fails the
            // status check below.
            var curSt = DatabaseHelper.ExecuteScalar<string>("SELECT TOP 1 status FROM job_requisitions WHERE code = N'" + S(x.Code) + "'") ?? "";
            if (curSt != "Draft" && curSt != "Returned") return ("", ar ? "لا يُعدَّل الطلب إلا وهو مسودة أو مُعاد." : "Only a draft or returned requisition can be edited.");
        }
        var total = x.Salary + x.Allowances;
        // Passing the requisition's own code (empty for a new one) keeps its earlier reservation
        // out of the count.
        var c = Evaluate(x.PlanCode, x.Headcount, total, x.Code);
        if (c == null) return ("", ar ? "الوظيفة غير موجودة فى خطة العمالة." : "The position was not found in the manpower plan.");
        var code = isNew ? NewCode() : x.Code;
        // The requester is stored as an employee code. When none is found, "U" plus the user code
        // is used, and NotifyRequester later skips such values.
        var who = ApprovalFlow.MyEmpCode();
        // One SET list serves both create and edit. Texts are cut to column widths, a zero job
        // title is written as NULL, and the need-by date is ISO formatted.
        var setSql = $@"project_code = N'{S(c.Project)}', plan_code = N'{S(x.PlanCode)}', job_title_id = {(c.JobTitleId > 0 ? c.JobTitleId.ToString(Inv) : "NULL")},
                position_desc = N'{S(Cut(c.Desc, 200))}', headcount = {x.Headcount}, proposed_salary = {Dec(x.Salary)}, proposed_allowances = {Dec(x.Allowances)},
                proposed_total = {Dec(total)}, budget_per_head = {Dec(c.BudgetPerHead)}, plan_headcount = {c.PlanHeadcount}, filled = {c.Filled}, reserved = {c.Reserved},
                open_slots = {c.Open}, budget_status = N'{c.Status}', over_reason = N'{S(Cut(c.Reason(ar), 400))}', justification = N'{S(Cut(x.Justification, 1000))}',
                needed_by = {(x.NeededBy.HasValue ? "'" + x.NeededBy.Value.ToString("yyyy-MM-dd", Inv) + "'" : "NULL")}, notes = N'{S(Cut(x.Notes, 500))}'";
        if (isNew)
        {
            // A new row is first inserted with only identity, status and audit fields. The UPDATE
            // below then fills the rest, exactly as it does for an edit.
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO job_requisitions (code, status, requested_by, requested_name, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{code}', N'Draft', N'{S(who.Length > 0 ? who : "U" + App.UserCode)}', N'{S(Cut(Who, 150))}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}')");
        }
        DatabaseHelper.ExecuteNonQuery($"UPDATE job_requisitions SET {setSql}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        // isNew lets the sync layer tell a created row from an edited one.
        Push(sync, code, isNew);
        return (code, "");
    }

    /// <summary>Submit for approval: refresh the budget check, then start the approval workflow
    /// (instance under 'Requisition').</summary>
    public static (string message, bool ok) Submit(SyncService? sync, string code, bool ar)
    {
        EnsureLocal();
        var rows = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM job_requisitions WHERE code = N'{S(code)}' AND {NotDel()}");
        if (rows.Rows.Count == 0) return (ar ? "الطلب غير موجود." : "Requisition not found.", false);
        var row = rows.Rows[0];
        var st = T(row["status"]);
        if (st != "Draft" && st != "Returned") return (ar ? "لا يُقدَّم إلا مسودة أو طلب مُعاد." : "Only a draft or returned requisition can be submitted.", false);
        // Justification is optional when saving but required before submitting.
        if (T(row["justification"]).Length == 0) return (ar ? "اكتب مبرر الطلب قبل التقديم." : "Enter the justification before submitting.", false);
        // Re-checks the budget using the stored values, excluding this requisition's own
        // reservation, because plan, assignments or other requisitions may have changed since
        // saving.
        var c = Evaluate(T(row["plan_code"]), I(row["headcount"]), D(row["proposed_total"]), code);
        if (c == null) return (ar ? "الوظيفة غير موجودة فى خطة العمالة." : "The position was not found in the manpower plan.", false);
        // The refreshed snapshot is written before the workflow starts, so it stays in place even
        // if starting fails below. The proposed pay columns are left unchanged.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE job_requisitions SET budget_per_head = {Dec(c.BudgetPerHead)}, plan_headcount = {c.PlanHeadcount}, filled = {c.Filled},
                reserved = {c.Reserved}, open_slots = {c.Open}, budget_status = N'{c.Status}', over_reason = N'{S(Cut(c.Reason(ar), 400))}',
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        // Builds the inbox label from description (or plan code if empty), headcount and project,
        // with an over-budget marker when any reason was found.
        var label = $"{(c.Desc.Length > 0 ? c.Desc : T(row["plan_code"]))} × {I(row["headcount"])} — {c.Project}" + (c.Over ? (ar ? " (خارج الميزانية)" : " (over budget)") : "");
        // Returns the outcome, the workflow request code, and who must act next.
        var (oc, reqCode, actor) = ApprovalFlow.Start("Requisition", code, T(row["requested_by"]), label, c.Project, c.Status);
        string msg;
        switch (oc)
        {
            // Final approves at once and records the decider. NotConfigured leaves request_code
            // empty, which is what sends Decide down its screen-permission path.
            case ApprovalFlow.Outcome.Pending: SetStatus(code, "Pending", reqCode); msg = (ar ? "✅ قُدِّم الطلب — بانتظار: " : "✅ Submitted — awaiting: ") + actor; break;
            case ApprovalFlow.Outcome.Final: SetStatus(code, "Approved", reqCode, Who); msg = ar ? "✅ اعتُمد الطلب (لا توجد خطوة اعتماد منطبقة)." : "✅ Approved (no approval step applies)."; break;
            case ApprovalFlow.Outcome.NotConfigured: SetStatus(code, "Pending", ""); msg = ar ? "✅ قُدِّم الطلب — لا يوجد سير اعتماد معرَّف، فيعتمده من له صلاحية التعديل على هذه الشاشة. (يمكن تعريفه من «مسارات الموافقات» ← «مسارات جاهزة» ← «طلب التوظيف».)" : "✅ Submitted — no approval workflow is defined, so anyone with edit permission on this screen approves it. (Define one in «Approval Workflows» ← «Ready workflows» ← «Job requisition».)"; break;
            // An unrecognised outcome returns before Push and leaves the status as it was.
            default: return (ar ? "تعذّر بدء سير الاعتماد." : "Could not start the approval workflow.", false);
        }
        Push(sync, code, false);
        // Being over budget does not block submission; the reasons are only appended as a warning.
        if (c.Over) msg += "\n" + (ar ? "⚠\uFE0F خارج الميزانية: " : "⚠\uFE0F Over budget: ") + c.Reason(ar);
        return (msg, true);
    }

    /// <summary>
    /// request_code is written only when non-empty, so passing "" keeps any existing code. A
    /// decider also stamps today's date.
    /// </summary>
    static void SetStatus(string code, string status, string requestCode, string decidedBy = "")
    {
        var sets = new List<string> { "status = N'" + S(status) + "'" };
        if (requestCode.Length > 0) sets.Add("request_code = N'" + S(requestCode) + "'");
        if (decidedBy.Length > 0) sets.Add("decided_by = N'" + S(Cut(decidedBy, 100)) + "', decided_date = CAST(GETDATE() AS DATE)");
        DatabaseHelper.ExecuteNonQuery($"UPDATE job_requisitions SET {string.Join(", ", sets)}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
    }

    /// <summary>Decide a pending requisition. The approver acts through the standard inbox (ApprovalFlow.Act);
    /// <paramref name="canEditScreen"/> is the screen-specific gate for a legacy request with no workflow step.</summary>
    public static (string message, bool ok) Decide(SyncService? sync, string code, string action, string comment, bool canEditScreen, bool ar)
    {
        var rows = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 status, ISNULL(request_code,'') AS rc FROM job_requisitions WHERE code = N'{S(code)}' AND {NotDel()}");
        if (rows.Rows.Count == 0) return (ar ? "الطلب غير موجود." : "Requisition not found.", false);
        // Only Pending requisitions can be decided, which also stops a second decision on the same
        // row.
        if (T(rows.Rows[0]["status"]) != "Pending") return (ar ? "الطلب ليس قيد الاعتماد." : "The requisition is not pending.", false);
        var reqCode = T(rows.Rows[0]["rc"]);
        string next, msg;
        // An empty request code means the requisition was submitted without a workflow. Edit
        // permission on the screen then decides, and only Approve, Reject or Return are accepted.
        if (reqCode.Length == 0)
        {
            if (!canEditScreen) return (ar ? "لا تملك صلاحية اعتماد طلبات التوظيف." : "You do not have permission to approve requisitions.", false);
            next = action switch { "Approve" => "Approved", "Reject" => "Rejected", "Return" => "Returned", _ => "" };
            if (next.Length == 0) return (ar ? "إجراء غير متاح." : "Action not available.", false);
            msg = ar ? "✅ تم" : "✅ Done";
        }
        else
        {
            var (oc, detail) = ApprovalFlow.Act(reqCode, action, comment);
            switch (oc)
            {
                case ApprovalFlow.Outcome.Final: next = "Approved"; msg = ar ? "✅ اعتُمد الطلب نهائياً" : "✅ Finally approved"; break;
                // Pending means the workflow moved to its next step. The requisition stays
                // Pending, and this returns without writing, pushing or notifying.
                case ApprovalFlow.Outcome.Pending: return ((ar ? "✅ انتقل الطلب إلى: " : "✅ Moved to: ") + detail, true);
                case ApprovalFlow.Outcome.Rejected: next = "Rejected"; msg = ar ? "تم الرفض" : "Rejected"; break;
                case ApprovalFlow.Outcome.Returned: next = "Returned"; msg = ar ? "أُعيد الطلب لمقدّمه" : "Returned to the requester"; break;
                // Any other outcome returns the workflow's detail text when it has one.
                default: return (detail.Length > 0 ? detail : ar ? "تعذّر التنفيذ" : "Could not complete", false);
            }
        }
        // Passes "" as request code so the workflow link is kept, and records the current user as
        // decider.
        SetStatus(code, next, "", Who);
        if (comment.Length > 0)
            DatabaseHelper.ExecuteNonQuery($"UPDATE job_requisitions SET notes = LEFT(ISNULL(notes,'') + CASE WHEN ISNULL(notes,'') = '' THEN '' ELSE ' | ' END + N'{S(comment)}', 500) WHERE code = N'{S(code)}'");
        Push(sync, code, false);
        // The requester is notified here only for decisions made without a workflow instance.
        if (reqCode.Length == 0) NotifyRequester(code, next);
        return (msg, true);
    }

    static void NotifyRequester(string code, string status)
    {
        try
        {
            var emp = DatabaseHelper.ExecuteScalar<string>("SELECT TOP 1 ISNULL(requested_by,'') FROM job_requisitions WHERE code = N'" + S(code) + "'") ?? "";
            // Empty requesters and "U"-prefixed user-code fallbacks from Save have no employee to
            // notify.
            if (emp.Length == 0 || emp.StartsWith("U")) return;
            // Picks an Arabic verb phrase for the three decisions, with a generic phrase for any
            // other status.
            string verb = status switch { "Approved" => "تم اعتماد", "Rejected" => "تم رفض", "Returned" => "أُعيد للتعديل", _ => "تحديث" };
            WorkflowEngine.InsertNotification(emp, "طلب توظيف / Job requisition", verb + " طلب التوظيف " + code, "Workflow", code);
        }
        catch { }
    }

    public static (string message, bool ok) Cancel(SyncService? sync, string code, bool ar)
    {
        var rows = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 status, ISNULL(request_code,'') AS rc FROM job_requisitions WHERE code = N'{S(code)}' AND {NotDel()}");
        if (rows.Rows.Count == 0) return (ar ? "الطلب غير موجود." : "Requisition not found.", false);
        var st = T(rows.Rows[0]["status"]);
        // Approved and Posted requisitions cannot be cancelled here; Close handles them.
        if (st != "Draft" && st != "Returned" && st != "Pending") return (ar ? "لا يُلغى إلا مسودة أو مُعاد أو قيد الاعتماد." : "Only a draft, returned or pending requisition can be cancelled.", false);
        // A linked workflow instance is cancelled only for a Pending requisition. Draft and
        // Returned rows have no active instance to stop.
        if (st == "Pending" && T(rows.Rows[0]["rc"]).Length > 0) ApprovalFlow.Cancel(T(rows.Rows[0]["rc"]));
        SetStatus(code, "Cancelled", "", Who);
        Push(sync, code, false);
        return (ar ? "أُلغي الطلب" : "Requisition cancelled", true);
    }

    public static (string message, bool ok) Close(SyncService? sync, string code, bool ar)
    {
        // This lookup does not filter deleted rows, and a missing row reads as "", which is
        // refused.
        var st = DatabaseHelper.ExecuteScalar<string>("SELECT TOP 1 status FROM job_requisitions WHERE code = N'" + S(code) + "'") ?? "";
        if (st != "Approved" && st != "Posted") return (ar ? "لا يُغلق إلا طلب معتمد أو مُعلَن." : "Only an approved or posted requisition can be closed.", false);
        // Closed is not a reserving state, so Evaluate stops counting this headcount from now on.
        SetStatus(code, "Closed", "", Who);
        Push(sync, code, false);
        return (ar ? "أُغلق الطلب وحُرِّرت الأماكن المحجوزة" : "Closed — reserved slots released", true);
    }

    /// <summary>Create a Draft job posting from an approved requisition.</summary>
    public static (string message, bool ok, string postingCode) CreatePosting(SyncService? sync, string code, bool ar)
    {
        // Job title code and id are compared as text, so the join works whichever numeric or text
        // type each column has.
        var rows = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 r.*, ISNULL(j.ename,'') AS jt_en, ISNULL(j.aname,'') AS jt_ar FROM job_requisitions r
                LEFT JOIN job_titles j ON CONVERT(NVARCHAR(20), j.code) = CONVERT(NVARCHAR(20), r.job_title_id)
                WHERE r.code = N'{S(code)}' AND {NotDel("r.")}");
        if (rows.Rows.Count == 0) return (ar ? "الطلب غير موجود." : "Requisition not found.", false, "");
        var row = rows.Rows[0];
        if (T(row["status"]) != "Approved") return (ar ? "يُنشأ الإعلان لطلب معتمد فقط." : "A posting can be created only for an approved requisition.", false, "");
        // The posting code is derived from the requisition code. Repeated calls therefore map to
        // the same posting.
        var pcode = Cut("JP" + (code.StartsWith("RQ") ? code.Substring(2) : code), 20);
        // A posting is inserted only when none has this code yet. Otherwise the existing one is
        // just linked below.
        if (DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM job_postings WHERE posting_code = N'" + S(pcode) + "'") == 0)
        {
            // Titles fall back to the position description when the job title has no name in that
            // language.
            var title = T(row["jt_en"]).Length > 0 ? T(row["jt_en"]) : T(row["position_desc"]);
            var titleAr = T(row["jt_ar"]).Length > 0 ? T(row["jt_ar"]) : T(row["position_desc"]);
            var desc = T(row["justification"]) + (T(row["project_code"]).Length > 0 ? "\n" + (ar ? "المشروع" : "Project") + ": " + T(row["project_code"]) : "")
                     + "\n" + (ar ? "طلب التوظيف" : "Requisition") + ": " + code;
            // Salary range runs from proposed salary to proposed total, and the salary is hidden.
            // Vacancies are at least 1, and the posting starts as Draft.
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO job_postings (posting_code, job_title, job_title_ar, vacancies, description, salary_from, salary_to, show_salary,
                        posting_date, status, total_applications, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{S(pcode)}', N'{S(Cut(title, 150))}', N'{S(Cut(titleAr, 150))}', {Math.Max(1, I(row["headcount"]))}, N'{S(desc)}', {Dec(D(row["proposed_salary"]))}, {Dec(D(row["proposed_total"]))}, 0,
                        CAST(GETDATE() AS DATE), N'Draft', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}')");
            if (sync != null)
                ExcelImportHelper.PushRow(sync, "job_postings", "posting_code = N'" + S(pcode) + "'", true,
                    new System.Collections.Generic.Dictionary<string, object?> { ["posting_code"] = pcode });
        }
        // Marks the requisition Posted and links the posting whether it was inserted now or
        // already existed. Posted still reserves the vacancy.
        DatabaseHelper.ExecuteNonQuery($"UPDATE job_requisitions SET status = N'Posted', posting_code = N'{S(pcode)}', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, code, false);
        return ((ar ? "📢 أُنشئ إعلان الوظيفة كمسودة: " : "📢 Job posting created as draft: ") + pcode + (ar ? " — أكمله وانشره من «إعلانات الوظائف»." : " — complete and publish it from «Job Postings»."), true, pcode);
    }

    /// <summary>Bring pending requisitions up to date with the final state of their workflow instance.
    /// Safe no-op when there are none.</summary>
    public static void Reconcile(SyncService? sync)
    {
        // Errors are swallowed so a failed refresh never interrupts the caller.
        try
        {
            EnsureLocal();
            // Only Pending requisitions linked to a workflow instance that reached a final state
            // are picked up; ongoing instances are left alone.
            var rows = DatabaseHelper.ExecuteQuery($@"SELECT r.code, ri.status FROM job_requisitions r
                    JOIN request_instances ri ON ri.request_code = r.request_code
                    WHERE r.status = 'Pending' AND ISNULL(r.request_code,'') <> '' AND ri.status IN ('Approved','Rejected','Returned','Cancelled') AND {NotDel("r.")}");
            foreach (System.Data.DataRow r in rows.Rows)
            {
                var st = T(r["status"]);
                // The workflow status is copied verbatim; each of the four final values is also a
                // requisition status. No decider, notes or notification are written here.
                DatabaseHelper.ExecuteNonQuery($"UPDATE job_requisitions SET status = N'{S(st)}', modified_date = GETDATE() WHERE code = N'{S(T(r["code"]))}'");
                Push(sync, T(r["code"]), false);
            }
        }
        catch { }
    }
}
