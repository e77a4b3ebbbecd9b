/*
 * Reads one housing ticket report from the server and, when a ticket moves to InProgress or
 * Closed, queues a notification for the reporting employee. Both methods build their SQL with Q
 * for quoting and Co for the company filter. GetAsync returns the report fields, and NotifyAsync
 * writes the notification and a sync signal.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>
/// بلاغ السكن — قراءة التفاصيل + إشعار تتبُّع حالة الطلب.
/// </summary>
public static class CampMobileReports
{
    private static string Co => App.CompanyId.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// Doubles embedded single quotes and wraps the value in quotes, so O'Neil becomes 'O''Neil';
    /// null becomes ''.
    /// </summary>
    private static string Q(string? s) => "'" + (s ?? "").Replace("'", "''") + "'";
    private static string Dev => Q("desktop-" + System.Environment.MachineName);
    /// <summary>
    /// Columns are keyed f1, f2, … in SELECT order; a missing key or null value yields "" and
    /// values are trimmed.
    /// </summary>
    private static string F(Dictionary<string, string?> r, int i) => r.TryGetValue("f" + i, out var v) ? (v ?? "").Trim() : "";

    public sealed class Report
    {
        public string Emp = "", EmpNo = "", EmpAr = "", EmpEn = "", Photo = "", Created = "";
    }

    public static async Task<(bool Ok, Report? R, string Error)> GetAsync(string ticket)
    {
        var (ok, rows, error) = await ServerSyncHelper.QueryFromServerAsync(
            $@"SELECT COALESCE(r.emp_code,''), COALESCE(e.ee_no::text,''), COALESCE(e.full_name_ar,''), COALESCE(e.full_name_en,''),
                    COALESCE(r.photo_path,''), COALESCE(to_char(r.created_at,'YYYY-MM-DD HH24:MI'),'')
                FROM camp_ticket_reports r LEFT JOIN employees e ON e.company_code::text = r.company_code AND e.emp_code::text = r.emp_code
                WHERE r.company_code = {Q(Co)} AND r.ticket_code = {Q(ticket)} LIMIT 1", 6);
        if (!ok) return (false, null, error);
        // No matching ticket is a success with a null report, distinct from a query failure.
        if (rows == null || rows.Count == 0) return (true, null, "");
        var r = rows[0];
        return (true, new Report { Emp = F(r, 1), EmpNo = F(r, 2), EmpAr = F(r, 3), EmpEn = F(r, 4), Photo = F(r, 5), Created = F(r, 6) }, "");
    }

    /// <summary>إشعار للمُبلِّغ بتغيُّر حالة طلبه (قيد التنفيذ / مُغلق) — يقرأه من «طلبات السكن» فى الجوَّال.</summary>
    public static async Task NotifyAsync(string ticket, string status, string action)
    {
        // Any other status returns without writing anything.
        if (status != "InProgress" && status != "Closed") return;
        var title = status == "Closed" ? "أُغلق طلبك فى السكن" : "طلبك فى السكن قيد التنفيذ";
        var msg = status == "Closed"
            ? "أُغلق طلبك فى السكن" + (string.IsNullOrWhiteSpace(action) ? "." : ". الإجراء المتخذ: " + action.Trim()) + " افتح «طلبات السكن» فى التطبيق للتفاصيل."
            : "بدأ فريق السكن العمل على طلبك. افتح «طلبات السكن» فى التطبيق للمتابعة.";
        // Caps the message at 900 characters; only the Closed text with a long action can reach
        // this.
        if (msg.Length > 900) msg = msg.Substring(0, 900);
        try
        {
            await ServerSyncHelper.ExecuteOnServerAsync(
                $@"INSERT INTO notifications (company_code, emp_code, title, message, notification_type, module, reference_type, is_read, created_date, is_deleted, modified_at, modified_by_device)
                       SELECT {Q(Co)}, r.emp_code, {Q(title)}, {Q(msg)}, 'Camp', 'camp', 'Camp', '0', NOW(), '0', NOW(), {Dev}
                       FROM camp_ticket_reports r WHERE r.company_code = {Q(Co)} AND r.ticket_code = {Q(ticket)} AND COALESCE(r.emp_code,'') <> ''",
                $@"INSERT INTO sync_signal (company_code, table_name, modified_at, modified_by_device) VALUES ({Q(Co)}, 'notifications', NOW(), {Dev})
                       ON CONFLICT (company_code, table_name) DO UPDATE SET modified_at = NOW(), modified_by_device = EXCLUDED.modified_by_device");
        }
        catch { /* الإشعار لا يعطّل متابعة الطلب */ }
    }
}
