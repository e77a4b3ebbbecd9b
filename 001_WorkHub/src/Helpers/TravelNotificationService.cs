/*
 * Finds approved, non-deleted travel requests whose departure or return date falls tomorrow and
 * writes one notification row per active sales rep for each trip and phase. CheckAndSendAlerts
 * runs two date-filtered queries through QueryByDate and passes each row to SendAlertToReps. That
 * method loops over the reps, calling CountExisting before InsertNotification so a repeat run adds
 * nothing new. The only shared state is the _lastRun throttle, which ResetThrottle clears.
 * Database errors are caught at each level, so callers get a count rather than an exception.
 */
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Helpers;

/// <summary>
/// Travel Notification Service
/// Sends alerts one day in advance when a business trip departs or returns.
/// Call <see cref="CheckAndSendAlerts"/> on an external schedule (no internal timer).
/// One alert per reservation per phase — a two-way trip gets the departure
/// alert AND a separate return alert. Subsequent calls won't duplicate.
/// </summary>
public static class TravelNotificationService
{
    /// <summary>
    /// Scan for trips leaving or returning tomorrow and send one alert per trip per
    /// phase (departure OR return). A trip with both dates tomorrow gets two alerts.
    /// Throttled by the last run time so repeated refreshes don't re-scan; the
    /// existing-notification check guards against duplicates.
    /// </summary>
    public static int CheckAndSendAlerts()
    {
        // A call within 50 minutes of the previous scan returns 0 without touching the database.
        // The first call always scans, because _lastRun starts at DateTime.MinValue.
        if ((DateTime.Now - _lastRun).TotalMinutes < 50) return 0;
        // The timestamp is stored before the scan runs, so a scan that throws still blocks the
        // next 50 minutes.
        _lastRun = DateTime.Now;
        int sent = 0;
        try
        {
            // Tomorrow is computed in .NET rather than in SQL.
            DateTime tomorrowDate = DateTime.Today.AddDays(1);
            string tomorrow = tomorrowDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The date is CAST to DATE, so a departure at any time of day tomorrow matches. A null
            // status counts as Pending and is excluded. A trip that leaves and returns tomorrow
            // appears in both queries and gets two alerts.
            var departures = QueryByDate(@"
                    SELECT tr.Id, tr.emp_id, tr.destination, tr.departure_date, tr.return_date,
                           ISNULL(e.full_name_ar, CAST(tr.emp_id AS NVARCHAR(20))) AS emp_name_ar,
                           ISNULL(e.full_name_en, CAST(tr.emp_id AS NVARCHAR(20))) AS emp_name_en
                    FROM travel_requests tr
                    LEFT JOIN employees e ON tr.emp_id = e.Id
                    WHERE ISNULL(tr.status,'Pending') = 'Approved'
                      AND CAST(tr.departure_date AS DATE) = @day
                      AND ISNULL(tr.is_deleted, 0) = 0", tomorrowDate);
            foreach (System.Data.DataRow travel in departures.Rows) sent += SendAlertToReps(travel, "Departure", tomorrow);

            var returns = QueryByDate(@"
                    SELECT tr.Id, tr.emp_id, tr.destination, tr.departure_date, tr.return_date,
                           ISNULL(e.full_name_ar, CAST(tr.emp_id AS NVARCHAR(20))) AS emp_name_ar,
                           ISNULL(e.full_name_en, CAST(tr.emp_id AS NVARCHAR(20))) AS emp_name_en
                    FROM travel_requests tr
                    LEFT JOIN employees e ON tr.emp_id = e.Id
                    WHERE ISNULL(tr.status,'Pending') = 'Approved'
                      AND CAST(tr.return_date AS DATE) = @day
                      AND ISNULL(tr.is_deleted, 0) = 0", tomorrowDate);
            // Return rows go through the same per-rep path, tagged "Return", so their dedupe key
            // differs from the departure one.
            foreach (System.Data.DataRow travel in returns.Rows) sent += SendAlertToReps(travel, "Return", tomorrow);
        }
        catch { /* non-critical */ }
        return sent;
    }

    private static DataTable QueryByDate(string sql, DateTime day)
    {
        using var conn = new SqlConnection(App.dbConns);
        using var cmd = new SqlCommand(sql, conn);
        // The Date type sends only the calendar day, which matches the CAST comparison in both
        // queries.
        cmd.Parameters.Add("@day", SqlDbType.Date).Value = day;
        var table = new DataTable();
        using var adapter = new SqlDataAdapter(cmd);
        // Fill opens and closes the connection itself, so no explicit Open is needed here.
        adapter.Fill(table);
        return table;
    }

    private static int SendAlertToReps(System.Data.DataRow travel, string phase, string targetDate)
    {
        int sent = 0;
        try
        {
            // A null Id becomes 0, and 0 is then used as the reference_id for both the dedupe
            // check and the insert.
            int travelId = travel["Id"] != DBNull.Value ? Convert.ToInt32(travel["Id"]) : 0;
            // The query already falls back to the emp_id text when no employee row joined, so the
            // name is rarely empty.
            string empName = travel["emp_name_ar"]?.ToString() ?? "";
            string empNameEn = travel["emp_name_en"]?.ToString();
            string dest = travel["destination"]?.ToString() ?? "";
            string depDate = travel["departure_date"] != DBNull.Value
                ? Convert.ToDateTime(travel["departure_date"]).ToString("yyyy-MM-dd") : "";
            string retDate = travel["return_date"] != DBNull.Value
                ? Convert.ToDateTime(travel["return_date"]).ToString("yyyy-MM-dd") : "";

            // Only the exact string "Departure" selects the departure wording. Any other phase
            // value gets the airport-pickup return text.
            string title = phase == "Departure"
                ? $"🛫 سفر غدًا: {empName}"
                : $"🛬 عودة غدًا: {empName}";
            string body = phase == "Departure"
                ? $"سفر الموظف {empName} إلى {dest} غدًا ({depDate}). من فضلك جهّز التوصيل للمطار."
                : $"عودة الموظف {empName} من {dest} غدًا ({retDate}). من فضلك جهّز الاستقبال من المطار.";

            // The rep list is queried again for every trip row. is_active is compared as lowercase
            // text, so bit 1, '1', 'true' and NULL all count as active.
            var reps = DatabaseHelper.ExecuteQuery(@"
                    SELECT emp_code FROM sales_reps
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ");

            foreach (System.Data.DataRow rep in reps.Rows)
            {
                string repCode = rep["emp_code"]?.ToString() ?? "";
                // A rep with no code is skipped, since the notification is addressed by emp_code.
                if (string.IsNullOrEmpty(repCode)) continue;

                // Check if notification already sent for this rep + trip + phase
                int alreadySent = CountExisting(repCode, travelId, $"travel_{phase.ToLower()}");
                // The key is rep, trip and "travel_" plus the lowercase phase, e.g.
                // "travel_return". A soft-deleted earlier notification does not count, so it would
                // be sent again.
                if (alreadySent > 0) continue;

                // Insert notification
                InsertNotification(repCode, title, body, "TravelAlert", "Travel", travelId, $"travel_{phase.ToLower()}");
                sent++;
            }
        }
        catch { /* non-critical */ }
        return sent;
    }

    /// <summary>
    /// Exceptions here are not caught locally. They reach SendAlertToReps, whose catch ends the
    /// loop for the remaining reps of that trip.
    /// </summary>
    private static int CountExisting(string empCode, int referenceId, string referenceType)
    {
        using var conn = new SqlConnection(App.dbConns);
        conn.Open();
        using var cmd = new SqlCommand(@"
                        SELECT COUNT(*) FROM notifications
                        WHERE emp_code = @emp_code
                          AND reference_id = @ref_id
                          AND reference_type = @ref_type
                          AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')", conn);
        cmd.Parameters.AddWithValue("@emp_code", empCode);
        cmd.Parameters.AddWithValue("@ref_id", referenceId);
        cmd.Parameters.AddWithValue("@ref_type", referenceType);
        var exists = cmd.ExecuteScalar();
        // A null or DBNull scalar is treated as zero existing rows.
        return exists != null && exists != DBNull.Value ? Convert.ToInt32(exists) : 0;
    }

    private static void InsertNotification(string empCode, string title, string message,
                                           string notifType, string module, int referenceId, string referenceType)
    {
        try
        {
            using var conn = new SqlConnection(App.dbConns);
            conn.Open();
            using var cmd = new SqlCommand(@"
                    INSERT INTO notifications
                        (emp_code, title, message, notification_type, module,
                         reference_id, reference_type, is_read, created_date, created_by,
                         is_deleted, company_id, Iding, pc_nm)
                    VALUES
                        (@emp_code, @title, @message, @notif_type, @module,
                         @ref_id, @ref_type, 0, GETDATE(), @created_by,
                         0, @company_id, 0, @pc_nm)", conn);
            cmd.Parameters.AddWithValue("@emp_code", empCode);
            cmd.Parameters.AddWithValue("@title", title);
            cmd.Parameters.AddWithValue("@message", message);
            cmd.Parameters.AddWithValue("@notif_type", notifType);
            cmd.Parameters.AddWithValue("@module", module);
            cmd.Parameters.AddWithValue("@ref_id", referenceId);
            cmd.Parameters.AddWithValue("@ref_type", referenceType);
            cmd.Parameters.AddWithValue("@created_by", App.UserCode);
            // A null CompanyId is stored as DBNull rather than failing parameter binding.
            cmd.Parameters.AddWithValue("@company_id", (object)App.CompanyId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@pc_nm", Environment.MachineName);
            cmd.ExecuteNonQuery();
        }
        catch { /* never crash the caller */ }
    }

    /// <summary>Allow the next CheckAndSendAlerts() call to scan again immediately (testing/admin).</summary>
    public static void ResetThrottle() => _lastRun = DateTime.MinValue;

    /// <summary>
    /// Holds the start time of the last scan for the whole process. MinValue means the next call
    /// scans immediately.
    /// </summary>
    private static DateTime _lastRun = DateTime.MinValue;
}
