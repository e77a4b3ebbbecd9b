/*
 * Scans Pending requests whose current non-deleted step has sla_hours above zero. For each one it
 * measures the hours since the latest non-deleted approval action, or since creation when there is
 * none. Any request waiting past the SLA triggers a reminder to the instance's current_approver
 * and a notice to the step's resolved escalate_to. A request_escalations row keyed
 * "request_code|step" then stops the same pair from being escalated again. Run returns how many
 * requests were escalated.
 */
using System;
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Services;

/// <summary>
/// محرك تصعيد المسارات — يمر على الطلبات المعلّقة:
///   طلب Pending عند خطوة عمرها (الآن − آخر قرار أو إنشاء) > SLA
///     ⇒ إشعار تذكيري للموافِق + إشعار تصعيد لـ escalate_to (إن وُجد)، مرة واحدة لكل (طلب+خطوة)
///       عبر request_escalations (code=request_code|step).
///     لا تُنقل الخطوة تلقائياً — الإشعار وحده.
/// </summary>
public static class WorkflowEscalation
{
private static string S(string v) => DatabaseHelper.SafeString(v ?? "");

// DatabaseHelper.ExecuteScalar يُرجع object?؛ يُحوَّل إلى نص مشذَّب.
private static string T(object? o) => o is null || o == DBNull.Value ? "" : (o.ToString() ?? "").Trim();

public static int Run()
{
    WorkflowSchema.EnsureLocal(); // ضمان الجداول محلياً
    int n = 0;
    DataTable pending;
    try
    {
        // DATEDIFF(HOUR) counts hour boundaries crossed, not full hours: 10:59 to 11:01 gives 1.
        pending = DatabaseHelper.ExecuteQuery(@"
                    SELECT ri.request_code, ri.current_step, ISNULL(ri.current_approver,'') AS approver, ISNULL(ri.title,'') AS title,
                           ISNULL(ri.step_name,'') AS step_name, ws.sla_hours, ISNULL(ws.escalate_to,'') AS escalate_to,
                           DATEDIFF(HOUR, ISNULL((SELECT MAX(ra.action_date) FROM request_approvals ra WHERE ra.request_code = ri.request_code
                                                   AND ISNULL(LOWER(CONVERT(VARCHAR(10), ra.is_deleted)), '0') NOT IN ('1','true')), ri.created_date), GETDATE()) AS waited
                      FROM request_instances ri
                      JOIN workflow_steps ws ON ws.workflow_code = ri.workflow_code AND ws.step_order = ri.current_step
                       AND ISNULL(LOWER(CONVERT(VARCHAR(10), ws.is_deleted)), '0') NOT IN ('1','true')
                     WHERE ri.status = 'Pending' AND ISNULL(LOWER(CONVERT(VARCHAR(10), ri.is_deleted)), '0') NOT IN ('1','true')
                       AND ISNULL(ws.sla_hours, 0) > 0");
    }
    catch { return 0; }

    // sync can stay null. It is still passed to PushRow for each escalation.
    SyncService? sync = null; try { if (!string.IsNullOrEmpty(App.dbConns)) sync = new SyncService(App.dbConns); } catch { }

    foreach (DataRow r in pending.Rows)
    {
        try
        {
            var sla = Convert.ToInt32(r["sla_hours"]);
            var waited = r["waited"] == DBNull.Value ? 0 : Convert.ToInt32(r["waited"]);
            // The wait must be strictly greater than the SLA: with sla 24, a wait of 24 is skipped
            // and 25 escalates.
            if (waited <= sla) continue;
            var rc = T(r["request_code"]); var step = Convert.ToInt32(r["current_step"]);
            // The key is per step, so a request that moves to its next step can be escalated again
            // there.
            var code = $"{rc}|{step}";
            // مُصعَّد سابقاً؟ لا تكرار لكل (طلب+خطوة)
            if (DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM request_escalations WHERE code = N'" + S(code) + "'") > 0) continue;

            var approver = T(r["approver"]); var title = T(r["title"]); var stepName = T(r["step_name"]);
            // Only escalate_to is resolved to an emp_code. approver is used exactly as stored on
            // the instance.
            var esc = ResolveEmp(T(r["escalate_to"]));
            var waitedStr = waited.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (approver.Length > 0)
                WorkflowEngine.InsertNotification(approver, "تذكير: طلب ينتظر اعتمادك",
                    $"الطلب «{title}» ({rc}) في خطوة «{stepName}» ينتظر قرارك منذ {waitedStr} ساعة، والمهلة {sla} ساعة.",
                    "Escalation", rc);
            // No escalation notice is sent when the target is the approver, so one person never
            // gets both notices.
            if (esc.Length > 0 && esc != approver)
                WorkflowEngine.InsertNotification(esc, "تصعيد: طلب تجاوز مهلة الاعتماد",
                    $"الطلب «{title}» ({rc}) في خطوة «{stepName}» لدى الموافِق {EmpName(approver)} تجاوز مهلته ({sla} ساعة) بانتظار {waitedStr} ساعة.",
                    "Escalation", rc);

            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO request_escalations (code, request_code, step_order, notified_emp, escalated_to, waited_hours, escalated_at, is_deleted, company_id, created_by, created_date, pc_nm)
                        VALUES (N'{S(code)}', N'{S(rc)}', {step}, N'{S(approver)}', N'{S(esc)}', {waited}, GETDATE(), 0, {App.CompanyId}, {App.UserCode}, GETDATE(), N'{S(Environment.MachineName.Length > 35 ? Environment.MachineName.Substring(0, 35) : Environment.MachineName)}')");
            Helpers.ExcelImportHelper.PushRow(sync, "request_escalations", "code = N'" + S(code) + "'", true,
                new System.Collections.Generic.Dictionary<string, object?> { ["code"] = code }, 0);
            // A row counts only after its escalation record is inserted. If a step throws before
            // the insert, the row is skipped and can send its notices again on the next run.
            n++;
        }
        catch { }
    }
    try { if (n > 0) ActivityLog.Add("UPDATE", "request_escalations", "", $"Escalated {n}", ""); } catch { }
    return n;
}

/// <summary>الموافِق قد يُسجَّل بالكود الوظيفي أو برقم الموظف (ee_no) ⇒ نوحّده إلى emp_code.</summary>
public static string ResolveEmp(string v)
{
    v = (v ?? "").Trim();
    if (v.Length == 0) return "";
    try
    {
        // Matches either emp_code or ee_no, and the ORDER BY puts an exact emp_code match first.
        // Example: if "105" is one employee's emp_code and another's ee_no, the first employee is
        // returned. The method returns "" when no employee matches.
        return T(DatabaseHelper.ExecuteScalar($@"SELECT TOP 1 emp_code FROM employees WHERE emp_code = N'{S(v)}' OR ee_no = N'{S(v)}'
                    ORDER BY CASE WHEN emp_code = N'{S(v)}' THEN 0 ELSE 1 END"));
    }
    catch { return ""; }
}
private static string EmpName(string emp)
{
    if (emp.Length == 0) return "";
    // Uses the Arabic name unless it is empty, then the English name. On error it falls back to
    // the code itself.
    try { return T(DatabaseHelper.ExecuteScalar("SELECT TOP 1 ISNULL(NULLIF(full_name_ar,''), full_name_en) FROM employees WHERE emp_code = N'" + S(emp) + "'")); }
    catch { return emp; }
}
}
