using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Windows
{
    /// <summary>
    /// Probation-end notifications: settings, message texts and the automatic daily pass.
    /// The message is an ordinary note (type 'Info') — there is no approval or request behind it.
    ///
    /// Settings are per company: they are read from the Layout table under <see cref="LayoutKey"/>.
    /// </summary>
    public static class ProbationNotices
    {
        /// <summary>Layout record holding the settings (per company, never public).</summary>
        public const string LayoutKey = "probation_notice_settings";

        /// <summary>reference_type of every notification this feature writes.</summary>
        public const string RefType = "ProbationEnd";

        /// <summary>Column sizes of the notifications table.</summary>
        public const int MaxTitle = 200;
        public const int MaxBody = 500;

        /// <summary>Defaults and limits of the settings.</summary>
        public const int DefaultMonths = 6;
        public const int DefaultHour = 9;
        public const int MinMonths = 1;
        public const int MaxMonths = 24;
        /// <summary>A missed end date is still sent up to this many days later.</summary>
        public const int CatchUpDays = 7;

        public sealed class Settings
        {
            public bool Enabled { get; set; }
            public int Hour { get; set; } = DefaultHour;
            public int Months { get; set; } = DefaultMonths;
            public string Title { get; set; } = "";
            public string Body { get; set; } = "";
        }

        public static string DefaultTitle(bool ar) => ar
            ? "🎉 اكتمال فترة التجربة"
            : "🎉 Probation Period Completed";

        /// <summary>Default text with the {name} and {date} fields.</summary>
        public static string DefaultBody(bool ar) => ar
            ? "عزيزنا {name}،\nنفيدكم باكتمال فترة التجربة الخاصة بكم بتاريخ {date}. نتمنى لكم دوام التوفيق والنجاح.\nإدارة الموارد البشرية"
            : "Dear {name},\nThis is to inform you that your probation period is completed on {date}. We wish you continued success.\nHuman Resources";

        // ---- saved settings ------------------------------------------------------

        public static Settings Load()
        {
            var s = new Settings();
            string raw = GridColumnLayout.GetCompany(LayoutKey);
            // With no record the feature stays disabled with empty texts, which TextUsable
            // rejects.
            if (raw == null) return s;
            try
            {
                // Any non-string JSON value makes this throw, and the catch returns all defaults.
                var d = JsonSerializer.Deserialize<Dictionary<string, string>>(raw);
                if (d == null) return s;
                // Only the exact string "1" enables the feature; a missing key leaves it off.
                s.Enabled = d.GetValueOrDefault("on") == "1";
                s.Title = d.GetValueOrDefault("title") ?? "";
                s.Body = d.GetValueOrDefault("body") ?? "";
                // An hour outside 0–23, or months outside MinMonths–MaxMonths, keeps the default
                // instead of failing.
                if (int.TryParse(d.GetValueOrDefault("hour"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int h) && h >= 0 && h <= 23)
                    s.Hour = h;
                if (int.TryParse(d.GetValueOrDefault("months"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int m) && m >= MinMonths && m <= MaxMonths)
                    s.Months = m;
            }
            catch { /* broken record — use the defaults */ }
            return s;
        }

        /// <summary>
        /// Every value is written as a string in invariant culture, because Load reads the record
        /// back as a string dictionary.
        /// </summary>
        public static string Serialize(Settings s) => JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["on"] = s.Enabled ? "1" : "0",
            ["hour"] = s.Hour.ToString(CultureInfo.InvariantCulture),
            ["months"] = s.Months.ToString(CultureInfo.InvariantCulture),
            ["title"] = s.Title ?? "",
            ["body"] = s.Body ?? "",
        });

        // ---- pure logic (no UI, no database) ----

        /// <summary>The end date: the recorded one, otherwise hire date + <paramref name="months"/>
        /// months (keeping the day — 2026-01-15 + 6 = 2026-07-15). Null when neither is known.</summary>
        public static DateTime? EndDate(DateTime? probationEnd, DateTime? hire, int months) =>
            probationEnd ?? (hire?.AddMonths(months));

        /// <summary>The number stored beside the employee code: the end date as YYYYMMDD.</summary>
        public static int RefId(DateTime end) => end.Year * 10000 + end.Month * 100 + end.Day;

        /// <summary>Key for "already sent" checks — trimmed code + ref id.</summary>
        public static string SentKey(string emp, int refId) => $"{(emp ?? "").Trim()}|{refId}";

        /// <summary>The date as yyyy-MM-dd.</summary>
        public static string DateText(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        public static bool HasArabic(string s) => !string.IsNullOrEmpty(s) && Regex.IsMatch(s, @"[\u0600-\u06FF]");

        /// <summary>Expands {name}/{date} into the recipient's name (Arabic text → Arabic name,
        /// Latin text → English name, whichever is filled) and the yyyy-MM-dd date.</summary>
        public static string Fill(string text, string lang, string nameAr, string nameEn, DateTime? end)
        {
            // Falls back to the other language's name when the preferred one is blank, and to ""
            // when both are null.
            string name = (HasArabic(lang) ? (string.IsNullOrWhiteSpace(nameAr) ? nameEn : nameAr)
                                           : (string.IsNullOrWhiteSpace(nameEn) ? nameAr : nameEn)) ?? "";
            // Tokens match case-insensitively, so {Name} and {DATE} are filled too. A null end
            // date turns {date} into "".
            return (text ?? "")
                .Replace("{name}", name.Trim(), StringComparison.OrdinalIgnoreCase)
                .Replace("{date}", end.HasValue ? DateText(end.Value) : "", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The first {…} token that is neither supported field — the save refuses it
        /// instead of letting a typo (e.g. {nmae}) print inside every message.</summary>
        public static string FirstUnknownToken(string text)
        {
            // Only innermost braces match: "{{name}}" yields "{name}", which passes, while "{}" is
            // reported as unknown.
            foreach (Match m in Regex.Matches(text ?? "", @"\{[^{}]*\}"))
                if (!m.Value.Equals("{name}", StringComparison.OrdinalIgnoreCase)
                    && !m.Value.Equals("{date}", StringComparison.OrdinalIgnoreCase))
                    return m.Value;
            return null;
        }

        /// <summary>True when the texts can safely become a message (non-empty, no unknown tokens).</summary>
        public static bool TextUsable(string title, string body) =>
            !string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(body)
            && FirstUnknownToken(title + " " + body) == null;

        // ---- access to the two tables the feature uses ---------------------------

        static DateTime? ToDate(object v)
        {
            DateTime p;
            if (v is DateTime dt) p = dt;
            else if (!DateTime.TryParse(v?.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out p)) return null;
            // yearless columns arrive as 1900 — no valid date
            if (p.Year < 1950) return null;
            // The time part is dropped so day comparisons in the pass stay exact.
            return p.Date;
        }

        public sealed class Emp
        {
            public DateTime? Hire { get; set; }
            public DateTime? ProbationEnd { get; set; }
            public string Code { get; set; } = "";
            public string NameAr { get; set; } = "";
            public string NameEn { get; set; } = "";
            public string Dept { get; set; } = "";
        }

        public static List<Emp> LoadEmployees(bool arabic)
        {
            string deptCol = arabic ? "aname" : "ename";
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT e.emp_code, e.full_name_ar, e.full_name_en, e.hire_date, e.probation_end_date, ISNULL(d." + deptCol + ", '') AS dept_name " +
                "FROM employees e LEFT JOIN departments d ON e.dept_id = d.code " +
                "WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)), '0') IN ('1','true')");
            var list = new List<Emp>();
            foreach (DataRow r in dt.Rows)
            {
                string code = (r["emp_code"]?.ToString() ?? "").Trim();
                // Rows without a code are skipped, since the code is the notification key.
                if (code.Length == 0) continue;
                list.Add(new Emp
                {
                    Code = code,
                    NameAr = (r["full_name_ar"]?.ToString() ?? "").Trim(),
                    NameEn = (r["full_name_en"]?.ToString() ?? "").Trim(),
                    Dept = (r["dept_name"]?.ToString() ?? "").Trim(),
                    Hire = ToDate(r["hire_date"]),
                    ProbationEnd = ToDate(r["probation_end_date"]),
                });
            }
            return list;
        }

        /// <summary>Every (employee, reference) pair that already has a probation notification,
        /// not deleted. Null on a database error, so callers can refuse instead of duplicating.</summary>
        public static HashSet<string> LoadSent()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT emp_code, reference_id FROM notifications " +
                    "WHERE reference_type = N'ProbationEnd' AND reference_id IS NOT NULL " +
                    "  AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                var s = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (DataRow r in dt.Rows)
                    s.Add(SentKey(r["emp_code"]?.ToString() ?? "", Convert.ToInt32(r["reference_id"])));
                return s;
            }
            catch { return null; }
        }

        /// <summary>
        /// Inserts one probation message. <paramref name="onlyIfNew"/> guards the inserted row (race-safe).
        /// <paramref name="createdDate"/> is stored as the message's creation time.
        /// The insertion is queued through <see cref="SyncService"/> when one is given.
        /// Returns true when a row was written.
        /// </summary>
        public static bool Insert(string empCode, int refId, string title, string body,
                                  DateTime createdDate, SyncService sync, bool onlyIfNew)
        {
            // Deleted notifications do not block the NOT EXISTS check, so a deleted message can be
            // sent again.
            int rows = DatabaseHelper.ExecuteNonQuery(
                onlyIfNew
                    ? "INSERT INTO notifications (emp_code, title, message, notification_type, module, reference_id, reference_type, is_read, created_date, created_by, is_deleted, company_id, Iding, pc_nm) " +
                      "SELECT @emp_code, @title, @message, 'Info', 'HR', @ref_id, @ref_type, 0, @created_date, @created_by, 0, @company_id, @iding, @pc_nm " +
                      "WHERE NOT EXISTS (SELECT 1 FROM notifications WHERE emp_code = @emp_code AND reference_type = @ref_type AND reference_id = @ref_id " +
                      "                    AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true'))"
                    : "INSERT INTO notifications (emp_code, title, message, notification_type, module, reference_id, reference_type, is_read, created_date, created_by, is_deleted, company_id, Iding, pc_nm) " +
                      "VALUES (@emp_code, @title, @message, 'Info', 'HR', @ref_id, @ref_type, 0, @created_date, @created_by, 0, @company_id, @iding, @pc_nm)",
                new SqlParameter("@emp_code", SqlDbType.NVarChar, 20) { Value = empCode },
                new SqlParameter("@title", SqlDbType.NVarChar, MaxTitle) { Value = title },
                new SqlParameter("@message", SqlDbType.NVarChar, MaxBody) { Value = body },
                new SqlParameter("@ref_id", SqlDbType.Int) { Value = refId },
                new SqlParameter("@ref_type", SqlDbType.NVarChar, 50) { Value = RefType },
                new SqlParameter("@created_date", SqlDbType.DateTime) { Value = createdDate },
                new SqlParameter("@created_by", SqlDbType.Int) { Value = App.UserCode },
                new SqlParameter("@company_id", SqlDbType.Int) { Value = App.CompanyId },
                new SqlParameter("@iding", SqlDbType.Int) { Value = App.UserCode },
                new SqlParameter("@pc_nm", SqlDbType.NVarChar, 35) { Value = Environment.MachineName });
            // With onlyIfNew, zero rows means a live message already exists; nothing is queued for
            // sync then.
            if (onlyIfNew && rows <= 0) return false;

            int newId = 0;
            // The company's highest Id is taken as the new row's id; on error 0 is passed to sync.
            try { newId = DatabaseHelper.ExecuteScalar<int>($"SELECT MAX(Id) FROM notifications WHERE company_id = {App.CompanyId}"); }
            catch { /* identity read is best-effort */ }
            sync?.TrackInsert("notifications", newId, new
            {
                company_id = App.CompanyCode.ToString(),
                emp_code = empCode,
                title = title,
                message = body,
                notification_type = "Info",
                module = "HR",
                reference_id = (int?)refId,
                reference_type = RefType,
                is_read = false,
                created_date = createdDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                is_deleted = false
            });
            return true;
        }

        /// <summary>
        /// Saves the end date into the employee record when it was missing — only ever into an
        /// EMPTY field, never overwriting a date the company already set. The change is queued
        /// through <see cref="SyncService"/> when one is given.
        /// </summary>
        public static void SaveEndDateIfEmpty(string empCode, DateTime end, SyncService sync)
        {
            // The IS NULL condition keeps any date the company already set untouched.
            int rows = DatabaseHelper.ExecuteNonQuery(
                "UPDATE employees SET probation_end_date = @d, modified_by = @by, modified_date = GETDATE() " +
                "WHERE emp_code = @emp AND probation_end_date IS NULL",
                new SqlParameter("@d", SqlDbType.DateTime) { Value = end },
                new SqlParameter("@by", SqlDbType.Int) { Value = App.UserCode },
                new SqlParameter("@emp", SqlDbType.NVarChar, 20) { Value = empCode });
            // Sync is queued only when a row actually changed.
            if (rows > 0)
                sync?.TrackUpdate("employees", 0, new { emp_code = empCode }, new { emp_code = empCode, probation_end_date = DateText(end) });
        }

        // ---- automatic pass ------------------------------------------------------

        static DateTime _autoDoneDay = DateTime.MinValue;
        /// <summary>
        /// Set for the duration of a pass so a call arriving meanwhile returns 0; the finally block
        /// always clears it.
        /// </summary>
        static bool _autoRunning;

        /// <summary>Clears the once-per-day guard so the next pass runs again today.</summary>
        public static void ResetAutoDay() => _autoDoneDay = DateTime.MinValue;

        /// <summary>
        /// Sends every probation message that is due. Runs at most once per day — only after the
        /// configured hour and once the settings hold usable texts.
        ///
        /// No-op while the user's project scope is restricted.
        /// </summary>
        public static int RunAutoIfDue()
        {
            DateTime today = DateTime.Today;
            // A pass already running, a day already finished, or a restricted scope returns 0.
            // Only the first two are final for the day; a restricted call leaves the day open, so
            // a later call can still run.
            if (_autoRunning || _autoDoneDay == today || UserProjectScope.Restricted) return 0;
            _autoRunning = true;
            try
            {
                Settings s = Load();
                DateTime now = DateTime.Now;
                // Disabled, too early or unusable texts return 0 without marking the day, so the
                // same call succeeds later once the hour passes or the texts are fixed.
                if (!s.Enabled || now.Hour < s.Hour || !TextUsable(s.Title, s.Body)) return 0;

                SyncService sync = null;
                try
                {
                    if (!string.IsNullOrEmpty(App.dbConns))
                        sync = new SyncService(App.dbConns);
                }
                catch { }
                // Title and body together decide the name language: any Arabic letter in either
                // picks the Arabic name for both.
                string title = s.Title.Trim(), body = s.Body.Trim(), texts = title + body;
                // The message carries the hour it was due, not the moment the PC got around
                // to it — a late open must not show a notification as sent at 14:30.
                DateTime createdAt = today.AddHours(s.Hour).AddSeconds(30);
                int sent = 0;
                bool anyFailed = false;

                foreach (var e in LoadEmployees(App.Language == 0))
                {
                    DateTime? end = EndDate(e.ProbationEnd, e.Hire, s.Months);
                    if (end is not { } d) continue;
                    // Due on its date or any day after it; past CatchUpDays for a missed one.
                    if (d > today || d < today.AddDays(-CatchUpDays)) continue;

                    string titleOut = Fill(title, texts, e.NameAr, e.NameEn, end);
                    string bodyOut = Fill(body, texts, e.NameAr, e.NameEn, end);
                    if (titleOut.Length > MaxTitle || bodyOut.Length > MaxBody) continue; // {name} expanded too long for the columns

                    // The reference id comes from the end date, so a changed end date counts as a
                    // new message. Repeating the same date within the catch-up window is absorbed
                    // by onlyIfNew.
                    try { if (Insert(e.Code, RefId(d), titleOut, bodyOut, createdAt, sync, true)) sent++; }
                    catch { anyFailed = true; }
                }

                // The day is marked done only when no insert threw, so a failed employee is
                // retried on the next call. Rows that were already written are not duplicated
                // because every insert uses the NOT EXISTS guard.
                if (!anyFailed) _autoDoneDay = today;
                return sent;
            }
            catch { return 0; }
            finally { _autoRunning = false; }
        }
    }
}
