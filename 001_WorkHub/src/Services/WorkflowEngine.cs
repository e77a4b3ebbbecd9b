/*
 * Moves a request through numbered approval steps. Submit looks up the request type's workflow and
 * on-approve action, counts the workflow's non-deleted steps and inserts a request_instances row
 * at step 1, either Pending or, when there are no steps, Approved at once. Approve, Reject and
 * Return each write a request_approvals row first, then change current_step and status through
 * UpdateInstance, then send notifications. Final approval runs the type's action: "Leave" approves
 * the leave record named by ref_code, and rejecting a Leave-type request rejects that record. Each
 * insert or update made here is also passed to a new SyncService when a connection string is set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Work_Hub.Data;

namespace Work_Hub.Services;

/// <summary>
/// محرك مسارات الموافقات (Workflows) — طبقة موحدة تمر بها طلبات الإجازات والاستأذان
/// والأعذار وأي نوع طلب مخصص.  مصادر الحقيقة:
///   request_types (أنواع الطلبات) → workflow_steps (خطواته) → request_instances (الطلبات الجارية) → request_approvals (سجل القرارات)
/// الموافِق في الخطوة يُحدَّد بنوعه (User/Manager/Employee/Role)،
/// والإجراء عند الاعتماد النهائي (Leave) ينفِّذ فعله في النظام.
/// </summary>
public static class WorkflowEngine
{
/// <summary>مزامنة السيرفر — SyncService جديدة لكل استدعاء (مدة حياتها قصيرة).</summary>
private static SyncService? Sync()
{
// Returns null when App.dbConns is empty or the constructor throws. Callers treat null as "skip
// tracking", so a sync problem never stops a workflow action.
try { return string.IsNullOrEmpty(App.dbConns) ? null : new SyncService(App.dbConns); } catch { return null; }
}

// =====================================================================
//  تقديم طلب جديد
// =====================================================================

/// <summary>الدور الحالي للمستخدم من جدول الصلاحيات (pass.lev).</summary>
public static int GetCurrentRoleId()
{
    try
    {
        // TRY_CAST gives NULL for a non-numeric lev, and ISNULL turns that into 0. A thrown
        // exception also returns 0.
        return DatabaseHelper.ExecuteScalar<int>(
            $"SELECT TOP 1 ISNULL(TRY_CAST(lev AS INT),0) FROM pass WHERE code=N'{App.UserCode}'");
    }
    catch { return 0; }
}

/// <summary>هل المستخدم إدارة (دور = 0 ⇒ مدير).</summary>
public static bool IsAdmin()
{
    try
    {
        var lev = DatabaseHelper.ExecuteScalar<string>(
            $"SELECT TOP 1 lev FROM pass WHERE code=N'{App.UserCode}'") ?? "";
        // This compares the raw lev text without a cast, so a stored value such as "00" or " 0"
        // does not count as admin, although GetCurrentRoleId would read it as 0.
        return lev == "0";
    }
    catch { return false; }
}

/// <summary>الكود الوظيفي (emp_code) للمستخدم الحالي من جدول pass.</summary>
public static string GetCurrentEmpCode()
{
    try
    {
        return DatabaseHelper.ExecuteScalar<string>(
            $"SELECT TOP 1 emp_code FROM pass WHERE code=N'{App.UserCode}'") ?? "";
    }
    catch { return ""; }
}

/// <summary>
/// Maps null to an empty string before calling DatabaseHelper.SafeString. Request-supplied strings
/// pass through this before they are put into SQL text.
/// </summary>
private static string S(string? v) => DatabaseHelper.SafeString(v ?? "");

/// <summary>
/// تقديم طلب جديد من أي نوع (العذر، عمل إضافي، إجازة...).
/// يُنشئ سطر request_instances، يحتفظ بالموظف صاحب الطلب في emp_id،
/// ويُرسل إشعاراً للموافِق في الخطوة الأولى، أو يعتمده فوراً إن لم يكن للنوع خطوات.
/// refCode = مفتاح السجل في جدوله الأصلي (مثلاً excuse_code) فيُنفَّذ الفعل المادي عند الاعتماد.
/// </summary>
public static string Submit(string requestTypeCode, string empId, string title, string payload, string refCode = "")
{
    // If the type code is unknown, wf stays empty and action becomes "None". The step count is
    // then 0, so the request is approved immediately and no action runs.
    var t = DatabaseHelper.ExecuteQuery(
        $"SELECT TOP 1 workflow_code, on_approve_action FROM request_types WHERE code=N'{S(requestTypeCode)}' AND company_id={App.CompanyId}");
    var wf = t.Rows.Count > 0 ? t.Rows[0]["workflow_code"]?.ToString() ?? "" : "";
    var action = t.Rows.Count > 0 ? t.Rows[0]["on_approve_action"]?.ToString() ?? "None" : "None";

    // is_deleted is converted to lower-case text, so both bit and text columns work: '1' or 'true'
    // is deleted, and NULL counts as not deleted. Approve uses the same count as the last step
    // number, so step_order is expected to run from 1 to N.
    var steps = string.IsNullOrEmpty(wf) ? 0 : DatabaseHelper.ExecuteScalar<int>(
        $"SELECT COUNT(*) FROM workflow_steps WHERE workflow_code=N'{S(wf)}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND company_id={App.CompanyId}");
    // بلا مسار موافقات ⇒ اعتماد فوري
    var status = steps == 0 ? "Approved" : "Pending";

    // The INSERT text binds @code, which GenerateSequentialCode supplies with a REQ- code. The
    // returned code is used for the sync record and notifications, and it is the method's result.
    // current_step is 1 even when the status is Approved.
    var code = DatabaseHelper.GenerateSequentialCode("request_instances", "request_code", "REQ-", 5,
        $@"INSERT INTO request_instances
                    (request_code, request_type_code, emp_id, title, payload, workflow_code, current_step, status, ref_code, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (@code, N'{S(requestTypeCode)}', N'{S(empId)}', N'{S(title)}', N'{S(payload)}', N'{S(wf)}', 1, N'{status}', N'{S(refCode)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')",
        0, $"company_id={App.CompanyId}");

    // تسجيل الطلب الجديد في التزامن ليصل إلى الأجهزة الأخرى
    var _sync = Sync();
    if (_sync != null)
    {
        // The new row's Id is read back by request_code so TrackInsert receives the row key.
        var rid = DatabaseHelper.ExecuteScalar<int>(
            $"SELECT Id FROM request_instances WHERE request_code=N'{S(code)}' AND company_id={App.CompanyId}");
        var rir = new { request_code = code, request_type_code = requestTypeCode, emp_id = empId, title,
                        payload, workflow_code = wf, current_step = 1, status, ref_code = refCode };
        _sync.TrackInsert("request_instances", rid, rir);
    }
    // An immediate approval runs the action but does not call NotifyRequester. A pending request
    // notifies the approvers of step 1 instead.
    if (status == "Approved")
        RunOnApprove(action, refCode);
    else
        NotifyStepApprovers(code);
    return code;
}

/// <summary>نوع الطلب الافتراضي لتصنيف معيّن (مثلاً "Leave" ⇒ تذاكر الإجازة).</summary>
public static string GetDefaultRequestType(string category)
{
    try
    {
        // Takes the active, non-deleted type with the lowest Id in the category. A NULL is_active
        // counts as active, and any error returns "".
        return DatabaseHelper.ExecuteScalar<string>(
            $"SELECT TOP 1 code FROM request_types WHERE category=N'{S(category)}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND company_id={App.CompanyId} ORDER BY Id") ?? "";
    }
    catch { return ""; }
}

/// <summary>تقديم طلب إجازة عبر محرك المسارات.</summary>
public static string SubmitLeave(string empId, string title, string payload, string leaveRequestCode)
{
    var rt = GetDefaultRequestType("Leave");
    // Without a Leave request type, nothing is inserted and the caller gets an empty code.
    if (string.IsNullOrEmpty(rt)) return "";
    return Submit(rt, empId, title, payload, leaveRequestCode);
}

// =====================================================================
//  القرارات: اعتماد / رفض / إرجاع
// =====================================================================

/// <summary>اعتماد الخطوة الحالية — إن كانت الأخيرة يُعتمد الطلب وينفَّذ الإجراء.</summary>
public static void Approve(string requestCode, string comment)
{
    var t = DatabaseHelper.ExecuteQuery(
        $"SELECT TOP 1 workflow_code, current_step, request_type_code, ref_code FROM request_instances WHERE request_code=N'{S(requestCode)}' AND company_id={App.CompanyId}");
    if (t.Rows.Count == 0) return;
    var wf = t.Rows[0]["workflow_code"]?.ToString() ?? "";
    // A NULL current_step is treated as step 1, the same default Reject and Return get from ISNULL
    // in SQL.
    var step = t.Rows[0]["current_step"] != DBNull.Value ? Convert.ToInt32(t.Rows[0]["current_step"]) : 1;
    var type = t.Rows[0]["request_type_code"]?.ToString() ?? "";
    var refCode = t.Rows[0]["ref_code"]?.ToString() ?? "";

    // The decision is logged against the step being decided, before the instance moves on.
    LogAction(requestCode, step, "Approve", comment);

    var maxStep = DatabaseHelper.ExecuteScalar<int>(
        $"SELECT COUNT(*) FROM workflow_steps WHERE workflow_code=N'{S(wf)}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND company_id={App.CompanyId}");
    // Example with three steps: approving at step 2 sets step 3 Pending and notifies step 3's
    // approvers. Approving at step 3 sets Approved, keeps current_step 3 and runs the action. If
    // every step was deleted after submission, maxStep is 0 and any approval is final.
    if (step >= maxStep)
    {
        UpdateInstance(requestCode, step, "Approved");
        // The action is read from request_types at approval time, not stored on the instance, so
        // editing a type changes the action for requests already in progress.
        var act = DatabaseHelper.ExecuteQuery(
            $"SELECT TOP 1 on_approve_action FROM request_types WHERE code=N'{S(type)}' AND company_id={App.CompanyId}");
        var action = act.Rows.Count > 0 ? act.Rows[0]["on_approve_action"]?.ToString() ?? "None" : "None";
        RunOnApprove(action, refCode);
        NotifyRequester(requestCode, "Approved");
    }
    else
    {
        UpdateInstance(requestCode, step + 1, "Pending");
        NotifyStepApprovers(requestCode);
    }
}

/// <summary>رفض الطلب — يُغلَق نهائياً.</summary>
public static void Reject(string requestCode, string comment)
{
    var step = DatabaseHelper.ExecuteScalar<int>(
        $"SELECT TOP 1 ISNULL(current_step,1) FROM request_instances WHERE request_code=N'{S(requestCode)}' AND company_id={App.CompanyId}");
    LogAction(requestCode, step, "Reject", comment);
    UpdateInstance(requestCode, step, "Rejected");
    // إجازة مرفوضة في مسار الموافقات: تُرفض التذكرة صاحبة الـ ref_code
    // (RunOnApprove يُنفَّذ عند الاعتماد فقط — فيُعالج الرفض هنا).
    var t = DatabaseHelper.ExecuteQuery(
        $@"SELECT TOP 1 i.ref_code, ISNULL(t.on_approve_action,'') AS act FROM request_instances i
                LEFT JOIN request_types t ON t.code = i.request_type_code AND t.company_id = i.company_id
                WHERE i.request_code=N'{S(requestCode)}' AND i.company_id={App.CompanyId}");
    // Only a type whose action is "Leave" triggers this. The LEFT JOIN yields '' for a missing
    // type, so the block is skipped. The block is outside any try: an exception from LeaveDecision
    // reaches the caller after the status is already Rejected and before the requester is
    // notified.
    if (t.Rows.Count > 0 && (t.Rows[0]["act"]?.ToString() ?? "") == "Leave")
    {
        var lv = LeaveDecision.Load(t.Rows[0]["ref_code"]?.ToString() ?? "");
        if (lv != null) LeaveDecision.Reject(lv, comment ?? "");
    }
    NotifyRequester(requestCode, "Rejected");
}

/// <summary>إرجاع الطلب للموظف — يعود إلى الخطوة الأولى بحالة Returned.</summary>
public static void Return(string requestCode, string comment)
{
    var step = DatabaseHelper.ExecuteScalar<int>(
        $"SELECT TOP 1 ISNULL(current_step,1) FROM request_instances WHERE request_code=N'{S(requestCode)}' AND company_id={App.CompanyId}");
    LogAction(requestCode, step, "Return", comment);
    // The logged step is the one the request was at, while the instance itself goes back to step 1
    // with status Returned.
    UpdateInstance(requestCode, 1, "Returned");
    NotifyRequester(requestCode, "Returned");
}

// =====================================================================
//  قواعد مساعدة
// =====================================================================

private static void UpdateInstance(string requestCode, int step, string status)
{
    // This is the only place that changes current_step and status after Submit. Modifier fields
    // take App.UserCode.
    DatabaseHelper.ExecuteNonQuery(
        $"UPDATE request_instances SET current_step={step}, status=N'{status}', modified_by={App.UserCode}, modified_date=GETDATE() WHERE request_code=N'{S(requestCode)}' AND company_id={App.CompanyId}");
    var _sync = Sync();
    // Unlike the inserts, no Id is looked up here: TrackUpdate gets 0 and the same object for both
    // of its last two arguments.
    if (_sync != null) { var r = new { request_code = requestCode, current_step = step, status }; _sync.TrackUpdate("request_instances", 0, r, r); }
}

private static void LogAction(string requestCode, int step, string action, string comment)
{
    // This audit row records the current user as approver_id, along with the step and action text.
    // Approve, Reject and Return always write it before changing the instance.
    var code = DatabaseHelper.GenerateSequentialCode("request_approvals", "code", "RAP-", 6,
        $@"INSERT INTO request_approvals
                    (code, request_code, step_order, approver_id, action, comment, action_date, is_deleted, company_id, Iding, pc_nm)
                    VALUES (@code, N'{S(requestCode)}', {step}, {App.UserCode}, N'{action}', N'{S(comment)}', GETDATE(), 0, {App.CompanyId}, {App.UserCode}, N'{Environment.MachineName}')",
        0, $"company_id={App.CompanyId}");

    var _s = Sync();
    if (_s != null)
    {
        var aid = DatabaseHelper.ExecuteScalar<int>(
            $"SELECT Id FROM request_approvals WHERE code=N'{S(code)}' AND company_id={App.CompanyId}");
        // action_date in the sync payload is the local DateTime.Now, while the stored row uses the
        // server's GETDATE(), so the two can differ.
        var ar = new { code, request_code = requestCode, step_order = step, approver_id = App.UserCode, action, comment, action_date = DateTime.Now };
        _s.TrackInsert("request_approvals", aid, ar);
    }
}

/// <summary>إشعار الموافقين في الخطوة الحالية — الموافِق يُحسب بنوعه:
/// User ⇒ مستخدم محدد في pass، Manager ⇒ مدير الموظف صاحب الطلب (employees.manager_id)،
/// Employee ⇒ موظف محدد (approver_emp_code)، Role ⇒ كل مستخدمي ذلك الدور في pass.</summary>
private static void NotifyStepApprovers(string requestCode)
{
    // Errors are swallowed, so a notification failure never undoes a decision that is already
    // saved.
    try
    {
        // The join matches the step whose step_order equals current_step. If no active step
        // matches, no row comes back and nobody is notified. A NULL approver_type is read as Role.
        var t = DatabaseHelper.ExecuteQuery(
            $@"
                    SELECT ri.title, ri.emp_id, ri.request_code,
                           ISNULL(ws.approver_type,'Role') AS approver_type, ws.approver_role_id, ISNULL(ws.approver_emp_code,'') AS approver_emp_code,
                           ISNULL(rt.name_ar, ri.request_type_code) AS type_name
                    FROM request_instances ri
                    JOIN workflow_steps ws ON ws.workflow_code=ri.workflow_code AND ws.step_order=ri.current_step AND ISNULL(ws.is_deleted,0)=0 AND ws.company_id={App.CompanyId}
                    LEFT JOIN request_types rt ON rt.code=ri.request_type_code AND rt.company_id={App.CompanyId}
                    WHERE ri.request_code=N'{S(requestCode)}' AND ri.company_id={App.CompanyId}");
        if (t.Rows.Count == 0) return;
        var row = t.Rows[0];
        var atype = row["approver_type"]?.ToString() ?? "Role";
        // approver_role_id is parsed as an integer. A missing or non-numeric value becomes "-1",
        // so the User and Role queries always receive a numeric literal.
        var roleId = int.TryParse(row["approver_role_id"]?.ToString(), out var rid)
            ? rid.ToString(System.Globalization.CultureInfo.InvariantCulture) : "-1";
        var empId = row["emp_id"]?.ToString() ?? "";
        var title = row["title"]?.ToString() ?? "";
        var typeName = row["type_name"]?.ToString() ?? "";

        string sql;
        switch (atype)
        {
            // The User branch reuses approver_role_id as a pass.code, not as a role.
            case "User":
                // مستخدم محدد ⇒ رقمه في pass.code
                sql = $"SELECT emp_code FROM pass WHERE code={roleId} AND emp_code IS NOT NULL AND LTRIM(RTRIM(emp_code))<>''";
                break;
            case "Manager":
                // The requester's employees.manager_id is returned under the emp_code alias, so
                // the loop below treats it like the other branches.
                sql = $"SELECT manager_id AS emp_code FROM employees WHERE emp_code=N'{S(empId)}' AND manager_id IS NOT NULL AND LTRIM(RTRIM(manager_id))<>''";
                break;
            case "Employee":
                // موظف صريح في الخطوة (approver_emp_code)
                sql = $@"SELECT N'{S(row["approver_emp_code"]?.ToString() ?? "")}' AS emp_code WHERE N'{S(row["approver_emp_code"]?.ToString() ?? "")}' <> ''";
                break;
            default: // Role
                // This covers "Role" and any unrecognised approver_type. It selects every pass
                // user whose numeric lev equals the id.
                sql = $"SELECT emp_code FROM pass WHERE TRY_CAST(lev AS INT)={roleId} AND emp_code IS NOT NULL AND LTRIM(RTRIM(emp_code))<>''";
                break;
        }
        var approvers = DatabaseHelper.ExecuteQuery(sql);

        var message = $"طلب جديد بانتظار موافقتك: {typeName} — {title}";
        // One notification is sent per row, and blank codes are skipped. The same emp_code
        // appearing twice produces two notifications.
        foreach (DataRow r in approvers.Rows)
        {
            var empCode = r["emp_code"]?.ToString()?.Trim() ?? "";
            if (!string.IsNullOrEmpty(empCode))
                InsertNotification(empCode, "موافقة مطلوبة", message, "Workflow", requestCode);
        }
    }
    catch { }
}

private static void NotifyRequester(string requestCode, string status)
{
    try
    {
        var t = DatabaseHelper.ExecuteQuery(
            $"SELECT TOP 1 emp_id, title, created_by FROM request_instances WHERE request_code=N'{S(requestCode)}' AND company_id={App.CompanyId}");
        if (t.Rows.Count == 0) return;
        var empId = t.Rows[0]["emp_id"]?.ToString()?.Trim() ?? "";
        var title = t.Rows[0]["title"]?.ToString() ?? "";
        // Example: "Approved" produces "تم اعتماد طلبك: " followed by the title. Any status other
        // than the three listed produces the generic "تحديث" prefix.
        var msg = (status == "Approved" ? "تم اعتماد" : status == "Rejected" ? "تم رفض" : status == "Returned" ? "تم إرجاع" : "تحديث") + " طلبك: " + title;
        // The notice goes to emp_id, the employee the request is for, not to created_by, although
        // both are read.
        if (!string.IsNullOrEmpty(empId))
            InsertNotification(empId, "نتيجة طلبك", msg, "Workflow", requestCode);
    }
    catch { }
}

/// <summary>إدراج إشعار في جدول الإشعارات.</summary>
internal static void InsertNotification(string empCode, string title, string message, string refType, string refCode)
{
    try
    {
        // Unlike the rest of the class, this insert uses parameters. A fixed NVarChar size makes
        // SqlClient truncate longer values, for example a message over 500 characters.
        var p = new SqlParameter[7];
        p[0] = new SqlParameter("@emp_code", SqlDbType.NVarChar, 20) { Value = (object?)empCode ?? DBNull.Value };
        p[1] = new SqlParameter("@title", SqlDbType.NVarChar, 200) { Value = (object?)title ?? DBNull.Value };
        p[2] = new SqlParameter("@message", SqlDbType.NVarChar, 500) { Value = (object?)message ?? DBNull.Value };
        p[3] = new SqlParameter("@reftype", SqlDbType.NVarChar, 50) { Value = (object?)refType ?? DBNull.Value };
        p[4] = new SqlParameter("@created_by", SqlDbType.Int) { Value = App.UserCode };
        p[5] = new SqlParameter("@company_id", SqlDbType.Int) { Value = App.CompanyId };
        p[6] = new SqlParameter("@pc_nm", SqlDbType.NVarChar, 35) { Value = Environment.MachineName };
        DatabaseHelper.ExecuteNonQuery(
            $@"INSERT INTO notifications
                    (emp_code, title, message, notification_type, module, reference_type, is_read, created_date, created_by, is_deleted, company_id, Iding, pc_nm)
                    VALUES (@emp_code, @title, @message, N'Workflow', N'organization', @reftype, 0, GETDATE(), @created_by, 0, @company_id, @created_by, @pc_nm)", p);

        // تسجيل الإشعار في التزامن ليصل إلى الأجهزة الأخرى
        var _sync = Sync();
        if (_sync != null)
        {
            // The highest Id among the company's notifications is taken as the Id of the row just
            // inserted.
            var nid = DatabaseHelper.ExecuteScalar<int>(
                $"SELECT MAX(Id) FROM notifications WHERE company_id={App.CompanyId}");
            var nr = new { emp_code = empCode, title, message, notification_type = "Workflow", module = "organization",
                           reference_type = refType, is_read = false, created_date = DateTime.Now, is_deleted = false };
            _sync.TrackInsert("notifications", nid, nr);
        }
    }
    catch { }
}

/// <summary>تنفيذ الإجراء الخلفي عند اعتماد الطلب نهائياً.</summary>
private static void RunOnApprove(string action, string refCode)
{
    try
    {
        // طلب إجازة مُعتمد عبر المسار ⇒ اعتماد تذكرة الإجازة صاحبة الـ ref_code
        if (action == "Leave" && !string.IsNullOrEmpty(refCode))
        {
            // Runs only for the "Leave" action with a non-empty refCode, and calls Approve with
            // null for both of its last arguments. Exceptions are swallowed, so a failed leave
            // approval still leaves the request Approved.
            var lv = LeaveDecision.Load(refCode);
            if (lv != null) LeaveDecision.Approve(lv, null, null);
        }
    }
    catch { }
}
}
