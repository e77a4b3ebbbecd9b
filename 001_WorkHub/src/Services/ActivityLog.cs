/*
 * Records user actions in a local SQL Server table named user_activity_log, copies each record to
 * a server table scoped by company code, and reads the company's records back from the server.
 * TryLog and Add write the local row first, then start an unawaited server push that reuses the
 * same log_uid. Each table is created lazily the first time it is needed, and a static flag
 * remembers success for the rest of the process. PullAsync builds a filtered query against the
 * server copy. All failures are caught, and PullAsync reports its failure reason through
 * LastPullError.
 */
using System.Windows;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// ActivityLog — سجل عمليات الموظفين (الحركات التي يُدخلونها):
    /// تسجيل تلقائي عند كل إضافة/تعديل/حذف عبر DatabaseHelper، وعند
    /// الاعتماد/الرفض. ينسخ إلى السيرفر ثم يُجلب في أي جهاز حتى لو
    /// كان محلياً — في إطار الشركة (company_code).
    /// لا ترمي استثناءات أبداً — التسجيل لا يُعطّل العملية الأصلية.
    /// </summary>
    public static class ActivityLog
    {
        /// <summary>
        /// Each flag is set only after its create statement succeeds, so a failed attempt is
        /// retried on the next call.
        /// </summary>
        private static bool _localEnsured, _serverEnsured;
        private const string T = "user_activity_log";

        /// <summary>
        /// The local create statement is guarded by IF OBJECT_ID, so running it again is harmless.
        /// The unique log_uid constraint matches the key that the server copy relies on.
        /// </summary>
        private static void EnsureLocalOnce()
        {
            if (_localEnsured) return;
            try
            {
                Work_Hub.Data.DatabaseHelper.ExecuteNonQuery(
                    @"
                    IF OBJECT_ID('user_activity_log','U') IS NULL
                    CREATE TABLE user_activity_log (
                        Id          INT IDENTITY(1,1) PRIMARY KEY,
                        log_uid     NVARCHAR(40) NOT NULL,
                        log_date    DATETIME NOT NULL DEFAULT GETDATE(),
                        user_code   INT NULL,
                        user_name   NVARCHAR(100) NULL,
                        action      NVARCHAR(40) NULL,
                        entity      NVARCHAR(80) NULL,
                        entity_code NVARCHAR(80) NULL,
                        details     NVARCHAR(400) NULL,
                        module_code NVARCHAR(50) NULL,
                        pc_nm       NVARCHAR(60) NULL,
                        company_id  INT NULL,
                        CONSTRAINT UQ_user_activity_log UNIQUE (log_uid)
                    );");
                // This line is not reached when ExecuteNonQuery throws, so the next Add tries to
                // create the table again.
                _localEnsured = true;
            }
            catch { }
        }

        public static async Task EnsureServerAsync()
        {
            if (_serverEnsured) return;
            try
            {
                var result = await ServerSyncHelper.ExecuteOnServerAsync(
                    @"CREATE TABLE IF NOT EXISTS user_activity_log (
                        company_code INTEGER NOT NULL,
                        log_uid      VARCHAR(40) NOT NULL,
                        log_date     TIMESTAMP NOT NULL DEFAULT NOW(),
                        user_code    INTEGER,
                        user_name    VARCHAR(100),
                        action       VARCHAR(40),
                        entity       VARCHAR(80),
                        entity_code  VARCHAR(80),
                        details      VARCHAR(400),
                        module_code  VARCHAR(50),
                        pc_nm        VARCHAR(60),
                        PRIMARY KEY (company_code, log_uid))");
                // Item1 is the success flag from the server call. A failed result leaves the flag
                // false, so PushAsync and PullAsync retry the create each time.
                if (result.Item1) _serverEnsured = true;
            }
            catch { }
        }

        // الأسماء الإنسانية الشائعة لمفتاح الكيان
        private static readonly string[] _keyProps =
            { "emp_code", "code", "request_code", "ot_code", "promo_code",
              "transfer_code", "loan_code", "advance_code", "encash_code",
              "user_code", "module_code", "name", "full_name_ar", "full_name_en", "title" };

        // ===== التسجيل التلقائي من DatabaseHelper (آمن بالكامل) =====

        // جداول لا تُسجّل: السجل نفسه و حالة المزامنة و الجداول المؤقتة
        private static readonly HashSet<string> _skip = new(StringComparer.OrdinalIgnoreCase)
        {
            "activity_log", "user_activity_log", "local_change", "sync_status", "sync_log",
            "payroll_exports", "payroll_export_rows", "erp_payroll_handoff_line",
            "attendance_punch_log", "attendance_reviews", "attendance_sheet_rows",
            "daily_attendance", "attendance",
            "permission_screens", "permission_modules", "payslips"
        };

        /// <summary>يُسجّل تلقائياً عند كل إضافة/تعديل/حذف (لا تتجاوز أي خطأ).</summary>
        public static void TryLog(string table, string actionType, int recordId, object? data)
        {
            try
            {
                // The skip set is case-insensitive, so "Sync_Log" is skipped just like "sync_log".
                if (string.IsNullOrEmpty(table) || _skip.Contains(table)) return;
                var key = ExtractKey(data);
                // An object with emp_code "1023" is logged as "1023". Null data, or an object with
                // no matching non-blank property, falls back to the record id, e.g. "57".
                var ec = !string.IsNullOrEmpty(key) ? key : recordId.ToString();
                Add(actionType, table, ec, "", "");
            }
            catch { }
        }

        // ===== تسجيل يدوي (للاعتماد/الرفض/عمليات مخصّصة) =====
        public static string LastPullError { get; private set; } = "";
        /// <summary>يُسجّل محلياً فوراً ثم ينسخ للسيرفر في الخلفية (لاينتظر).</summary>
        public static void Add(string action, string entity = "", string entityCode = "", string details = "", string module = "")
        {
            // Format "N" gives 32 hex digits without hyphens. The local and server rows share this
            // uid, which lets the server ignore a repeated push.
            var uid = Guid.NewGuid().ToString("N");
            try
            {
                EnsureLocalOnce();
                // A turns null into an empty string and passes the text through
                // DatabaseHelper.SafeString before it goes into the N'' literals.
                string A(string t) => Escape(t ?? "");
                Work_Hub.Data.DatabaseHelper.ExecuteNonQuery(
                    "INSERT INTO user_activity_log (log_uid, log_date, user_code, user_name, action, entity, entity_code, details, module_code, pc_nm, company_id) " +
                    $"VALUES (N'{uid}', GETDATE(), {App.UserCode}, N'{A(App.UserName)}', N'{A(action)}', N'{A(entity)}', N'{A(entityCode)}', N'{A(details)}', N'{A(module)}', N'{A(Environment.MachineName)}', {App.CompanyId})");
            }
            catch { }
            // The push task is discarded, so Add returns as soon as the local insert finishes.
            // User code and name are passed in at call time, while the company id and machine name
            // are read inside PushAsync.
            try { _ = PushAsync(uid, App.UserCode, App.UserName, action, entity, entityCode, details, module); } catch { }
        }

        private static async Task PushAsync(string uid, int userCode, string userName, string action, string entity, string entityCode, string details, string module)
        {
            // Without a positive company id, nothing is sent and the record stays only in the
            // local table.
            if (App.CompanyId <= 0) return;
            try
            {
                await EnsureServerAsync();
                // The conflict clause relies on the (company_code, log_uid) primary key, so a row
                // already on the server is left untouched.
                await ServerSyncHelper.ExecuteOnServerAsync(
                    "INSERT INTO user_activity_log (company_code, log_uid, log_date, user_code, user_name, action, entity, entity_code, details, module_code, pc_nm) " +
                    $"VALUES ({App.CompanyId}, '{uid}', NOW(), {userCode}, '{P(userName)}', '{P(action)}', '{P(entity)}', '{P(entityCode)}', '{P(details)}', '{P(module)}', '{P(Environment.MachineName)}') ON CONFLICT DO NOTHING");
            }
            catch { }
        }

        // ===== جلب سجل الشركة =====
        public record Entry(string Date, string Action, string Entity, string EntityCode, string Details, string User, string Pc);

        /// <summary>
        /// A null return means failure, with the reason in LastPullError. An empty list means the
        /// query succeeded but matched no rows.
        /// </summary>
        public static async Task<List<Entry>?> PullAsync(int? userCode = null, DateTime? from = null,
            DateTime? to = null, string? action = null, string? entity = null, int limit = 500)
        {
            LastPullError = "";
            if (App.CompanyId <= 0) { LastPullError = "company = 0"; return null; }
            try
            {
                await EnsureServerAsync();
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                string w = $"company_code={App.CompanyId}";
                // A user code of zero or below applies no user filter.
                if (userCode.HasValue && userCode.Value > 0) w += $" AND user_code={userCode.Value}";
                // Dates are formatted with the invariant culture, so the literal does not depend
                // on the machine's locale. A "from" value starts at midnight and a "to" value ends
                // at 23:59:59, which makes both bounds cover whole days.
                if (from.HasValue) w += " AND log_date >= '" + from.Value.ToString("yyyy-MM-dd", inv) + " 00:00:00'";
                if (to.HasValue) w += " AND log_date <= '" + to.Value.ToString("yyyy-MM-dd", inv) + " 23:59:59'";
                if (!string.IsNullOrWhiteSpace(action)) w += " AND action='" + P(action!) + "'";
                if (!string.IsNullOrWhiteSpace(entity)) w += " AND entity='" + P(entity!) + "'";
                // The final argument 7 matches the seven selected columns. The rows come back
                // keyed f1 to f7 in select order, so Date maps to f1 and Pc maps to f7.
                var (ok, rows, msg) = await ServerSyncHelper.QueryFromServerAsync(
                    "SELECT TO_CHAR(log_date,'YYYY-MM-DD HH24:MI'), action, entity, entity_code, COALESCE(details,''), user_name, pc_nm " +
                    $"FROM {T} WHERE {w} ORDER BY log_date DESC LIMIT {limit}", 7);
                // A null rows value is treated as a failure even when ok is true.
                if (!ok || rows == null) { LastPullError = msg ?? ""; return null; }
                var list = new List<Entry>();
                foreach (var r in rows)
                    list.Add(new Entry(r["f1"] ?? "", r["f2"] ?? "", r["f3"] ?? "", r["f4"] ?? "", r["f5"] ?? "", r["f6"] ?? "", r["f7"] ?? ""));
                return list;
            }
            catch (Exception ex) { LastPullError = ex.Message; return null; }
        }

        // ===== أدوات مساعدة =====
        private static string ExtractKey(object? data)
        {
            if (data == null) return "";
            try
            {
                var props = data.GetType().GetProperties();
                // The outer loop runs over _keyProps, so the list order decides which key wins.
                // For example, an object with both name and emp_code yields emp_code, whatever
                // order its properties are declared in.
                foreach (var n in _keyProps)
                    foreach (var p in props)
                        if (string.Equals(p.Name, n, StringComparison.OrdinalIgnoreCase))
                        {
                            var v = p.GetValue(data)?.ToString()?.Trim() ?? "";
                            // Blank values are skipped in favour of the next candidate, and longer
                            // values are cut to their first 60 characters.
                            if (v.Length > 0) return v.Length > 60 ? v.Substring(0, 60) : v;
                        }
            }
            catch { }
            return "";
        }

        private static string Escape(string t) => Work_Hub.Data.DatabaseHelper.SafeString(t ?? "");

        /// <summary>
        /// P only doubles single quotes, e.g. O'Neil becomes O''Neil, for the server-side string
        /// literals.
        /// </summary>
        private static string P(string t) => (t ?? "").Replace("'", "''");
    }
}
