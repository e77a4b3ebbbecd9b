using System;
using Work_Hub.Data;

namespace Work_Hub.Services;

/// <summary>
/// يُزامن حقل الموظف (employees.emp_status / is_active) مع واقع طلبات الإجازة.
///
/// المشكلة: الحقل emp_status هو مصدر الحقيقة في التطبيق كله (البحث والتشغيل وتقارير الغياب)،
/// لكن لم يكن يُحدَّث عند إدخال إجازة أو عند نهايتها. فظلّ الموظف «نشط» والخيار مختفٍ.
/// </summary>
public static class LeaveStatusService
{
    /// <summary>يضبط الحالة مباشرة ويُبقي التزامن متسقاً مع الويب.</summary>
    public static void SetEmpStatus(string empCode, string status, SyncService svc = null)
    {
        // A blank employee code returns without touching the database.
        if (string.IsNullOrWhiteSpace(empCode)) return;
        try
        {
            // Single quotes are doubled because both values are embedded directly in the SQL
            // string literal.
            string ec = empCode.Replace("'", "''");
            string st = (status ?? "").Replace("'", "''");
            // Only "Terminated" and "Resigned" clear is_active. Every other status, including
            // "OnLeave" and an empty one, keeps the employee active.
            bool active = status != "Terminated" && status != "Resigned";
            DatabaseHelper.ExecuteNonQuery(
                $"UPDATE employees SET emp_status=N'{st}', is_active={(active ? 1 : 0)}, " +
                $"modified_by={App.UserCode}, modified_date=GETDATE() WHERE emp_code=N'{ec}'");

            // القيم المُحدَّثة تُسجَّل للمزامنة مع الويب.
            if (svc != null)
            {
                // The same object is passed as both the old and the new values, so only the
                // written fields are tracked.
                var now = new { emp_code = empCode, emp_status = status, is_active = active };
                svc.TrackUpdate("employees", 0, now, now);
            }
        }
        catch { }
    }

    /// <summary>
    /// يُصحح حالة كل الموظفين في الاتجاهين: من بدأت إجازته المعتمدة ومن انتهت.
    /// لا يُلمس إلا من كانت حالته «نشط» أو «في إجازة».
    /// </summary>
    public static void ReconcileAll()
    {
        // If no sync service can be built, statuses are still corrected locally but nothing is
        // tracked for the web.
        SyncService svc = null;
        try { if (!string.IsNullOrEmpty(App.dbConns)) svc = new SyncService(App.dbConns); } catch { }

        // The order matters. Someone moved to OnLeave in the first pass still has the covering
        // request, so the second pass never moves them back.
        try
        {
            // The invariant yyyy-MM-dd format compares correctly against the DATE cast whatever
            // the machine locale.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // في إجازة بموجب طلب معتمد يشمل اليوم.
            foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery($@"
                    SELECT DISTINCT e.emp_code
                    FROM employees e
                    JOIN leave_requests lr ON lr.emp_id = e.emp_code
                    WHERE ISNULL(e.is_active,1)=1 AND e.emp_status = N'Active'
                      AND lr.status = N'Approved' AND lr.actual_return_date IS NULL
                      AND CAST(lr.start_date AS DATE) <= '{today}'").Rows)
                SetEmpStatus(r["emp_code"]?.ToString(), "OnLeave", svc);

            // عاد — لا ينقصه طلب معتمد يشمل اليوم وكانت حالته «في إجازة».
            foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery($@"
                    SELECT e.emp_code
                    FROM employees e
                    WHERE e.emp_status = N'OnLeave'
                      AND NOT EXISTS (
                          SELECT 1 FROM leave_requests lr
                          WHERE lr.emp_id = e.emp_code AND lr.status = N'Approved'
                            AND lr.actual_return_date IS NULL
                            AND CAST(lr.start_date AS DATE) <= '{today}')").Rows)
                SetEmpStatus(r["emp_code"]?.ToString(), "Active", svc);
        }
        catch { }
    }
}
