using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Work_Hub.Services
{
    /// <summary>
    /// البلاغات والاستفسارات إلى فريق التطوير: جدول feedback على الخادم الرئيسي (MasterDb).
    /// Feedback to the development team, in the master server's feedback table (through MasterDb).
    /// </summary>
    public static class FeedbackService
    {
        /// <summary>This device, as the sync engine names it (the support server finds its unseen replies by it).</summary>
        public static string DeviceId => Helpers.SyncEngine.Instance.DeviceId;

        /// <summary>A new ticket number, shown to the user at once: yyMMdd-HHmmss-NN.</summary>
        public static string NewTicket()
            => DateTime.Now.ToString("yyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture) + "-" + Random.Shared.Next(10, 100);

        /// <summary>Saves a report, question or answer (linkedTicket = the ticket it answers); the row starts as «new».</summary>
        public static Task<(bool ok, string err)> SendFeedbackAsync(string kind, string message, string imagePath = "", string screen = "",
            string version = "", string ticket = "", string linkedTicket = "", string user = null)
        {
            static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";
            if (string.IsNullOrEmpty(user)) user = App.UserName;
            return ExecMasterAsync(
                "INSERT INTO feedback (program, company_code, user_name, kind, screen_name, message, status, app_version, ticket, " +
                "image_path, device_id, linked_ticket, created_at) VALUES ('workhub', " +
                $"{Q(App.CompanyId.ToString())}, {Q(user)}, {Q(kind)}, {Q(screen)}, {Q(message)}, 'new', {Q(version)}, {Q(ticket)}, " +
                $"{Q(imagePath)}, {Q(DeviceId)}, {Q(linkedTicket)}, NOW())");
        }

        public static Task<(bool ok, List<Dictionary<string, string>> rows, string error)> QueryMasterAsync(string sql, int fieldCount)
            => MasterDb.QueryAsync(sql, fieldCount);

        public static Task<(bool ok, string error)> ExecMasterAsync(string sql) => MasterDb.ExecuteAsync(sql);
    }
}
