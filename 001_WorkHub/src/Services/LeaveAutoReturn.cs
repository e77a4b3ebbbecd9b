/*
 * Sets the return day on approved leave requests from attendance data. For each approved request
 * with no actual_return_date, a single query finds the earliest Present, Late or EarlyLeave day
 * after the leave start and not later than today. Each row is then stamped, synced and logged. For
 * leave types flagged is_carry_forward, the balance is also rolled over through OnReturnFromLeave.
 * Nothing runs while the Rejoin approval flow is enabled, and after at least one return is
 * recorded, LeaveStatusService.ReconcileAll runs once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// تسجيل العودة من الإجازة تلقائيًا من بيانات الحضور.
    /// أول يوم حضور فعلي (Present / Late / EarlyLeave) بعد بداية إجازة معتمدة مالهاش تاريخ عودة
    /// يعتبر يوم العودة (actual_return_date)، ولو نوع الإجازة رصيده بيترحّل
    /// بيتقفل الرصيد ويتفتح فترة جديدة من يوم العودة بـ LeaveAccrualService.OnReturnFromLeave.
    /// مش بيشتغل لو اعتماد العودة (Rejoin) مفعّل.
    /// </summary>
    public static class LeaveAutoReturn
    {
        /// <returns>الموظفين وأيام العودة اللى اتسجلت.</returns>
        public static List<(string empCode, DateTime returnDate)> Apply(SyncService sync)
        {
            var applied = new List<(string empCode, DateTime returnDate)>();
            if (ApprovalFlow.Enabled("Rejoin")) return applied;
            DataTable dt;
            try
            {
                // The attendance day must be strictly after the start date, so presence on the
                // start day itself is not a return. Requests with a blank request_code are left
                // out because the update is keyed by that code.
                dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT lr.Id, lr.request_code, lr.emp_id, ISNULL(CONVERT(NVARCHAR(50), lr.leave_type_id), '') AS leave_type_id, x.fp
                    FROM leave_requests lr
                    CROSS APPLY (SELECT MIN(CAST(da.attendance_date AS DATE)) AS fp
                                   FROM daily_attendance da
                                  WHERE da.emp_id = lr.emp_id
                                    AND CAST(da.attendance_date AS DATE) > CAST(lr.start_date AS DATE)
                                    AND CAST(da.attendance_date AS DATE) <= CAST(GETDATE() AS DATE)
                                    AND da.status IN (N'Present', N'Late', N'EarlyLeave')) x
                    WHERE lr.status = N'Approved' AND lr.actual_return_date IS NULL
                      AND lr.start_date IS NOT NULL AND x.fp IS NOT NULL
                      AND ISNULL(LTRIM(RTRIM(lr.request_code)), '') <> ''");
            }
            catch { return applied; } // الجدول ناقص أو SQL مش جاهز — نتجاوز وما نوقّعش الحالة
            if (dt.Rows.Count == 0) return applied;

            // Caches each leave type's carry flag, compared case-insensitively, so leave_types is
            // queried at most once per type per run. A failed lookup is cached as false.
            var carry = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in dt.Rows)
            {
                try
                {
                    string code = r["request_code"]?.ToString()?.Trim() ?? "";
                    string emp = r["emp_id"]?.ToString()?.Trim() ?? "";
                    string lt = r["leave_type_id"]?.ToString()?.Trim() ?? "";
                    DateTime fp = Convert.ToDateTime(r["fp"]).Date;
                    int idNum = r["Id"] != DBNull.Value ? Convert.ToInt32(r["Id"]) : 0;
                    var q = code.Replace("'", "''");
                    // The update checks again that actual_return_date is still null. If no row
                    // changes, the request was already stamped, and sync, carry-over and logging
                    // are skipped for it.
                    int n = DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_requests SET actual_return_date = '{fp:yyyy-MM-dd}',
                        modified_by = {App.UserCode}, modified_date = GETDATE()
                        WHERE request_code = N'{q}' AND actual_return_date IS NULL");
                    if (n <= 0) continue;
                    if (sync != null)
                    {
                        var data = new { request_code = code, actual_return_date = fp.ToString("yyyy-MM-dd") };
                        // When the Id column is null, the tracked update uses Id 0.
                        sync.TrackUpdate("leave_requests", idNum, data, data);
                    }
                    // ترحيل الرصيد بس لأنواع الإجازة اللى رصيدها بيترحّل (is_carry_forward).
                    if (lt.Length > 0 && emp.Length > 0)
                    {
                        if (!carry.TryGetValue(lt, out var carries))
                        {
                            try
                            {
                                var flag = DatabaseHelper.ExecuteScalar<object>($@"SELECT ISNULL(is_carry_forward, 0) FROM leave_types WHERE code = N'{lt.Replace("'", "''")}'");
                                carries = flag != null && flag != DBNull.Value && Convert.ToBoolean(flag);
                            }
                            catch { carries = false; }
                            carry[lt] = carries;
                        }
                        if (carries)
                        {
                            // A failed rollover is ignored, and the return date stays recorded.
                            try { LeaveAccrualService.OnReturnFromLeave(emp, lt, fp, sync); } catch { }
                        }
                    }
                    try { ActivityLog.Add("AUTO_RETURN", "leave_requests", code,
                            $"{emp} | {fp:yyyy-MM-dd} (attendance)", ""); } catch { }
                    applied.Add((emp, fp));
                }
                catch { /* one row's failure never kills the rest of the pull */ }
            }
            // Reconciliation runs once per batch, only after at least one return was recorded.
            if (applied.Count > 0)
                try { LeaveStatusService.ReconcileAll(); } catch { }
            return applied;
        }
    }
}
