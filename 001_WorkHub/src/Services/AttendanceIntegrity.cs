/*
 * Keeps signed device punches and compares them with attendance, overtime and reviews.
 * LogDevicePunches appends each punch once, with a signature from PunchSig. Scan loads every table
 * into dictionaries keyed by Key ("emp|yyyy-MM-dd"), matches them per employee-day, builds issues
 * and marks the ones whose review carries the same signature. MarkReviewed stores that signature
 * under ReviewCode, and CountOpen wraps Scan for the last 30 days. Sign fingerprints both the
 * punch rows and the issues, so the invariant-culture text fed into it must stay stable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Work_Hub.Attendance;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// Punch attendance integrity: the original punches (attendance_punch_log, kept append-only with
    /// a signature per row) against current attendance. A day whose times moved beyond the tolerance
    /// (TIME), a punched day now absent (ABSENT), manual attendance without any punch (MANUAL),
    /// overtime above what the punches support (OT) and an original whose signature no longer
    /// matches (SIG) are listed; a reviewed issue stays hidden until its attendance changes again.
    /// </summary>
    public static class AttendanceIntegrity
    {
        /// <summary>
        /// Keys, signatures and SQL dates are all built with this culture, so the same values give
        /// the same strings under any user culture.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// A null is_deleted counts as not deleted, and the test works whether the column holds a
        /// bit or text. Only '1' or 'true', in any case, excludes a row.
        /// </summary>
        private const string NotDeleted = "ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')";

        /// <summary>
        /// One reported difference. Sig covers type, employee, date, original and current text, so
        /// any change in what is shown gives a new signature.
        /// </summary>
        public sealed class Issue
        {
            public DateTime Date { get; set; }
            public string DateText => Date.ToString("yyyy-MM-dd", Inv);
            public string EmpCode { get; set; } = "";
            public string EmpName { get; set; } = "";
            public string Type { get; set; } = "";
            public string TypeText { get; set; } = "";
            public string Source { get; set; } = "";
            public string Original { get; set; } = "";
            public string Current { get; set; } = "";
            public string Diff { get; set; } = "";
            public string Effect { get; set; } = "";
            public string EditedBy { get; set; } = "";
            public string Sig { get; set; } = "";
            public bool Reviewed { get; set; }
            public string ReviewText { get; set; } = "";
            /// <summary>
            /// The slot a review is stored under, such as "E7|yyyyMMdd|OT". For SIG the original
            /// text is appended, so two altered punches on one day get separate codes.
            /// </summary>
            public string ReviewCode => $"{EmpCode}|{Date:yyyyMMdd}|{Type}" + (Type == "SIG" ? "|" + Original : "");
        }

        /// <summary>A fingerprint of the text (40 hex characters).</summary>
        public static string Sign(string text)
        {
            using var sha = SHA256.Create();
            // The SHA-256 of the UTF-8 text is written as 64 hex characters, of which the first 40
            // are kept. A null text hashes like an empty one.
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")))[..40];
        }

        /// <summary>
        /// Editing any of these stored columns makes the value Scan recomputes differ from row_sig.
        /// The employee is upper-cased, so a change of case alone does not alter the signature.
        /// </summary>
        private static string PunchSig(string code, string emp, DateTime date, DateTime time, string source, string kind)
            => Sign($"PUNCH|{code}|{emp.ToUpperInvariant()}|{date:yyyy-MM-dd}|{time.ToString("yyyy-MM-dd HH:mm:ss", Inv)}|{source}|{kind}");

        public static string TypeName(string type, bool ar) => type switch
        {
            "TIME" => ar ? "⏱ تغيّر وقت البصمة" : "⏱ Time changed",
            "ABSENT" => ar ? "❌ يوم بصمة صار غياباً" : "❌ Punched day turned absent",
            "MANUAL" => ar ? "✍ حضور يدوى بلا بصمة" : "✍ Manual without a punch",
            "OT" => ar ? "⏰ إضافى أكثر من البصمات" : "⏰ OT above the punches",
            "SIG" => ar ? "⚠ سجل أصلى معدَّل" : "⚠ Altered original",
            _ => type
        };

        /// <summary>The first day with an original punch (null = none recorded yet).</summary>
        public static DateTime? ProtectionStart()
        {
            // Null when the log has no rows that are not deleted. Scan starts here, so days before
            // logging began never show as manual or absent.
            var v = DatabaseHelper.ExecuteQuery($"SELECT MIN(attendance_date) AS d FROM attendance_punch_log WHERE {NotDeleted}");
            return v.Rows.Count > 0 && v.Rows[0]["d"] != DBNull.Value ? Convert.ToDateTime(v.Rows[0]["d"]).Date : null;
        }

        /// <summary>Keeps the device punches of one day, append-only: a punch already kept (same
        /// employee and time) is not written again and nothing is ever deleted.</summary>
        public static void LogDevicePunches(string empCode, DateTime attDate, DateTime? checkIn, DateTime? checkOut,
                                            DateTime?[] breakPunches, string deviceName, string batch, SyncService? sync)
        {
            var list = new List<(DateTime t, string kind)>();
            if (checkIn.HasValue) list.Add((checkIn.Value, "IN"));
            // Break punches alternate: index 0 is BREAK_OUT, 1 is BREAK_IN, and so on. A null slot
            // is skipped but still uses its index, so the pairing holds.
            for (int i = 0; i < (breakPunches?.Length ?? 0); i++)
                if (breakPunches![i].HasValue) list.Add((breakPunches[i]!.Value, i % 2 == 0 ? "BREAK_OUT" : "BREAK_IN"));
            if (checkOut.HasValue) list.Add((checkOut.Value, "OUT"));
            string emp = (empCode ?? "").Trim();
            if (emp.Length == 0) return;
            var seen = new HashSet<string>();
            foreach (var (t, kind) in list)
            {
                // The code has one-second resolution, so two punches in the same second share a
                // code. The first one in list order (in, breaks, out) keeps its kind, and seen
                // drops the rest within this call.
                string code = $"D-{emp}-{t:yyyyMMddHHmmss}";
                if (!seen.Add(code)) continue;
                string sc = DatabaseHelper.SafeString(code);
                // A code already in the log is skipped. Re-importing the same device day writes
                // nothing new and never rewrites a kept row or its signature.
                if (DatabaseHelper.ExecuteQuery($"SELECT TOP 1 1 FROM attendance_punch_log WHERE punch_code = N'{sc}'").Rows.Count > 0) continue;
                // The date is signed as attDate.Date, which matches the attendance_date that Scan
                // reads back to recompute it.
                string sig = PunchSig(code, emp, attDate.Date, t, "Device", kind);
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO attendance_punch_log
    (punch_code, emp_code, attendance_date, punch_time, source, punch_kind, device_name, batch_code, captured_by, captured_at, row_sig, is_deleted, company_id)
    VALUES (N'{sc}', N'{DatabaseHelper.SafeString(emp)}', '{attDate:yyyy-MM-dd}', '{t.ToString("yyyy-MM-dd HH:mm:ss", Inv)}', N'Device', N'{kind}',
            N'{DatabaseHelper.SafeString(deviceName ?? "")}', N'{DatabaseHelper.SafeString(batch ?? "")}', N'{DatabaseHelper.SafeString(App.UserName ?? "")}',
            GETDATE(), N'{sig}', 0, {App.CompanyId})");
                sync?.TrackInsert("attendance_punch_log", 0, new
                {
                    punch_code = code, emp_code = emp, attendance_date = attDate.ToString("yyyy-MM-dd"), punch_time = t.ToString("yyyy-MM-dd HH:mm:ss", Inv),
                    source = "Device", punch_kind = kind, device_name = deviceName ?? "", batch_code = batch ?? "",
                    captured_by = App.UserName ?? "", captured_at = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv), row_sig = sig, is_deleted = false
                });
            }
        }

        private sealed class Punch { public DateTime Time; public string Source = "", Kind = "", Code = "", Sig = ""; }

        /// <summary>Every difference between the original punches and current attendance in the range.</summary>
        public static List<Issue> Scan(DateTime from, DateTime to, int toleranceMin, bool includeReviewed, int lang)
        {
            bool ar = lang == 0;
            var issues = new List<Issue>();
            var boundary = ProtectionStart();
            // With no punches kept, nothing is reported. from is raised to the first kept day, and
            // a range ending before that day returns empty.
            if (boundary == null) return issues;
            if (from < boundary.Value) from = boundary.Value;
            if (to < from) return issues;
            string range = $"BETWEEN '{from:yyyy-MM-dd}' AND '{to:yyyy-MM-dd}'";

            // Employee codes are compared case-insensitively, so codes that differ only in case
            // merge into one day. ORDER BY punch_time keeps each list chronological.
            var punches = new Dictionary<string, List<Punch>>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT punch_code, emp_code, attendance_date, punch_time, ISNULL(source, N'') AS source,
                    ISNULL(punch_kind, N'') AS kind, ISNULL(row_sig, N'') AS sig FROM attendance_punch_log
                    WHERE attendance_date {range} AND punch_time IS NOT NULL AND {NotDeleted} ORDER BY punch_time").Rows)
            {
                string emp = r["emp_code"]?.ToString()?.Trim() ?? "";
                var date = Convert.ToDateTime(r["attendance_date"]).Date;
                var p = new Punch { Time = Convert.ToDateTime(r["punch_time"]), Source = r["source"]?.ToString() ?? "", Kind = r["kind"]?.ToString() ?? "",
                                    Code = r["punch_code"]?.ToString() ?? "", Sig = r["sig"]?.ToString() ?? "" };
                string key = Key(emp, date);
                if (!punches.TryGetValue(key, out var l)) punches[key] = l = new List<Punch>();
                l.Add(p);
            }

            // Overtime hours, without Rejected entries, are summed per emp_id and day under the
            // same Key format, so they line up with the punch keys.
            var ot = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT emp_id, CAST(ot_date AS DATE) AS d, SUM(ISNULL(total_hours, 0)) AS h FROM overtime_entries
                    WHERE CAST(ot_date AS DATE) {range} AND ISNULL(status, N'') <> N'Rejected' AND {NotDeleted} GROUP BY emp_id, CAST(ot_date AS DATE)").Rows)
                ot[Key(r["emp_id"]?.ToString()?.Trim() ?? "", Convert.ToDateTime(r["d"]))] = Convert.ToDecimal(r["h"]);

            var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The name comes in the chosen language, falling back to English and then Arabic when
            // empty.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT emp_code, ISNULL(NULLIF(full_name_{(ar ? "ar" : "en")}, N''), ISNULL(full_name_en, full_name_ar)) AS nm FROM employees").Rows)
                names[r["emp_code"]?.ToString()?.Trim() ?? ""] = r["nm"]?.ToString() ?? "";

            var att = new Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase);
            // A day is manual when is_manual reads true or check_in_method is Manual. The editor
            // is the last modifier, or else the creator, matched to pass by code as text.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT da.emp_id, da.attendance_date, da.check_in, da.check_out, ISNULL(da.status, N'') AS status,
                    CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), da.is_manual)), '0') IN ('1','true') OR ISNULL(da.check_in_method, N'') = N'Manual' THEN 1 ELSE 0 END AS manual,
                    ISNULL(pu.name, N'') AS editor, ISNULL(da.modified_date, da.created_date) AS edited_at
                    FROM daily_attendance da
                    LEFT JOIN pass pu ON CAST(pu.code AS NVARCHAR(20)) = CAST(ISNULL(da.modified_by, da.created_by) AS NVARCHAR(20))
                    WHERE da.attendance_date {range}").Rows)
                att[Key(r["emp_id"]?.ToString()?.Trim() ?? "", Convert.ToDateTime(r["attendance_date"]))] = r;

            var rest = EmployeeRestDays.Load(AutoOvertimeProcessor.WeekendDows());
            var holidays = AutoOvertimeProcessor.Holidays(from, to);
            decimal std = ContractHours.NormalDailyHours;
            string H(DateTime? t) => t?.ToString("HH:mm", Inv) ?? "—";
            // Minutes are rounded and positives get a plus sign: 12.6 gives "+13m" and -7 gives
            // "-7m".
            string Mins(double m) => (m > 0 ? "+" : "") + Math.Round(m).ToString(Inv) + (ar ? "د" : "m");

            // The issue name is empty when the employee has no employees row. The signature
            // includes the current text, so a later attendance change brings back an issue that
            // was reviewed.
            void Add(string emp, DateTime date, string type, string source, string original, string current, string diff, string effect, string editedBy)
                => issues.Add(new Issue
                {
                    Date = date, EmpCode = emp, EmpName = names.TryGetValue(emp, out var n) ? n : "", Type = type, TypeText = TypeName(type, ar),
                    Source = source, Original = original, Current = current, Diff = diff, Effect = effect, EditedBy = editedBy,
                    Sig = Sign($"{type}|{emp}|{date:yyyy-MM-dd}|{original}|{current}")
                });

            foreach (var kv in punches)
            {
                var ps = kv.Value;
                string emp = kv.Key.Split('|')[0];
                var date = DateTime.ParseExact(kv.Key.Split('|')[1], "yyyy-MM-dd", Inv);
                // A row with an empty signature is not checked. Each mismatching punch adds its
                // own SIG issue.
                foreach (var p in ps.Where(p => p.Sig.Length > 0 && p.Sig != PunchSig(p.Code, emp, date, p.Time, p.Source, p.Kind)))
                    Add(emp, date, "SIG", p.Source, $"{p.Kind} {H(p.Time)}", ar ? "السجل الأصلى تغيّر بعد حفظه" : "The original changed after it was kept", "", "", "");

                var first = ps.Min(p => p.Time);
                var last = ps.Max(p => p.Time);
                string source = string.Join("/", ps.Select(p => p.Source).Where(s => s.Length > 0).Distinct());
                // The original window runs from the first to the last punch, or is a single time
                // when there is one punch.
                string original = ps.Count > 1 ? $"{H(first)} – {H(last)}" : H(first);
                att.TryGetValue(kv.Key, out var a);
                DateTime? ci = a == null || a["check_in"] == DBNull.Value ? null : Convert.ToDateTime(a["check_in"]);
                DateTime? co = a == null || a["check_out"] == DBNull.Value ? null : Convert.ToDateTime(a["check_out"]);
                string editor = a == null ? "" : Editor(a);
                string status = a?["status"]?.ToString() ?? "";

                // No attendance row, no check-in or status Absent gives ABSENT. continue skips the
                // time and overtime checks for that day.
                if (a == null || ci == null || status == "Absent")
                {
                    Add(emp, date, "ABSENT", source, original, a == null ? (ar ? "لا يوجد حضور" : "No attendance") : (ar ? "غياب" : "Absent"), "",
                        ar ? "يوم مثبت بالبصمة يُحتسب غياباً" : "A punched day counts as absent", editor);
                    continue;
                }
                // The out shift counts only when there are at least two punches and a check-out.
                // Example: first punch 08:00, check-in 08:20, tolerance 5 gives dIn 20 and "In
                // +20m".
                double dIn = (ci.Value - first).TotalMinutes;
                double dOut = ps.Count > 1 && co.HasValue ? (co.Value - last).TotalMinutes : 0;
                if (Math.Abs(dIn) > toleranceMin || Math.Abs(dOut) > toleranceMin)
                {
                    var diff = new List<string>();
                    if (Math.Abs(dIn) > toleranceMin) diff.Add((ar ? "دخول " : "In ") + Mins(dIn));
                    if (Math.Abs(dOut) > toleranceMin) diff.Add((ar ? "خروج " : "Out ") + Mins(dOut));
                    // A later check-out adds hours and a later check-in removes them. With dIn 20
                    // and dOut 40 the effect is (40-20)/60, shown as "Hours +0.33".
                    double effect = (dOut - dIn) / 60.0;
                    Add(emp, date, "TIME", source, original, $"{H(ci)} – {H(co)}", string.Join(" · ", diff),
                        (ar ? "الساعات " : "Hours ") + (effect > 0 ? "+" : "") + effect.ToString("0.##", Inv), editor);
                }
                // A day can give both TIME and OT. On a work day the standard hours are subtracted
                // from the punch span. On a rest day or holiday the whole span supports overtime.
                // Example with 8 standard hours: a 10 h span supports 2 h, and with tolerance 5
                // the limit is 2.083. Overtime of 3 is flagged as "+1h".
                if (ps.Count > 1 && ot.TryGetValue(kv.Key, out var otHours) && otHours > 0)
                {
                    decimal span = (decimal)(last - first).TotalHours;
                    bool off = rest.IsRest(emp, date) || holidays.Contains(date);
                    decimal supported = Math.Max(0m, span - (off ? 0m : std));
                    if (otHours > supported + toleranceMin / 60m)
                        Add(emp, date, "OT", source, original + $" ({span:0.##}{(ar ? "س" : "h")})", (ar ? "إضافى " : "OT ") + otHours.ToString("0.##", Inv),
                            "+" + (otHours - supported).ToString("0.##", Inv) + (ar ? "س" : "h"),
                            ar ? "إضافى لا تثبته البصمات" : "Overtime the punches do not support", editor);
                }
            }

            // These are days with attendance but no kept punch, and only manual ones with a
            // check-in count. The range already starts at the first kept punch.
            foreach (var kv in att.Where(x => !punches.ContainsKey(x.Key)))
            {
                var a = kv.Value;
                if (Convert.ToInt32(a["manual"]) != 1 || a["check_in"] == DBNull.Value) continue;
                string emp = kv.Key.Split('|')[0];
                var date = Convert.ToDateTime(a["attendance_date"]).Date;
                DateTime? co = a["check_out"] == DBNull.Value ? null : Convert.ToDateTime(a["check_out"]);
                Add(emp, date, "MANUAL", ar ? "يدوى" : "Manual", ar ? "لا توجد بصمة" : "No punch", $"{H(Convert.ToDateTime(a["check_in"]))} – {H(co)}", "",
                    ar ? "حضور بلا بصمة أصلية" : "Attendance without an original punch", Editor(a));
            }

            // reviews: the same issue signature ⇒ reviewed
            var reviews = new Dictionary<string, (string sig, string text)>(StringComparer.OrdinalIgnoreCase);
            // Rows are ordered by Id, so for a repeated review_code the last row wins.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT review_code, ISNULL(issue_sig, N'') AS sig, ISNULL(reviewed_by_name, N'') AS nm, reviewed_at, ISNULL(note, N'') AS note
                    FROM attendance_reviews WHERE attendance_date {range} AND {NotDeleted} ORDER BY Id").Rows)
            {
                string when = r["reviewed_at"] == DBNull.Value ? "" : Convert.ToDateTime(r["reviewed_at"]).ToString("yyyy-MM-dd HH:mm", Inv);
                string note = r["note"]?.ToString() ?? "";
                reviews[r["review_code"]?.ToString() ?? ""] = (r["sig"]?.ToString() ?? "", $"✔ {r["nm"]} · {when}" + (note.Length > 0 ? " · " + note : ""));
            }
            foreach (var i in issues)
                if (reviews.TryGetValue(i.ReviewCode, out var rv) && rv.sig == i.Sig) { i.Reviewed = true; i.ReviewText = rv.text; }

            return issues.Where(i => includeReviewed || !i.Reviewed).OrderBy(i => i.Date).ThenBy(i => i.EmpCode).ToList();
        }

        private static string Editor(DataRow a)
        {
            string nm = a["editor"]?.ToString() ?? "";
            string at = a["edited_at"] == DBNull.Value ? "" : Convert.ToDateTime(a["edited_at"]).ToString("yyyy-MM-dd HH:mm", Inv);
            // Gives "name · time", only the time when no editor name was found, or empty when both
            // are missing.
            return nm.Length > 0 ? $"{nm} · {at}" : at;
        }

        private static string Key(string emp, DateTime d) => emp + "|" + d.ToString("yyyy-MM-dd", Inv);

        /// <summary>Marks the issues reviewed under their current signature; returns how many.</summary>
        public static int MarkReviewed(List<Issue> items, string note, SyncService? sync)
        {
            int n = 0;
            foreach (var i in items)
            {
                string code = DatabaseHelper.SafeString(i.ReviewCode);
                string user = DatabaseHelper.SafeString(App.UserName ?? "");
                string nt = DatabaseHelper.SafeString(note ?? "");
                int upd = DatabaseHelper.ExecuteNonQuery($@"UPDATE attendance_reviews SET issue_sig = N'{i.Sig}', reviewed_by = {App.UserCode},
                        reviewed_by_name = N'{user}', reviewed_at = GETDATE(), note = N'{nt}', is_deleted = 0 WHERE review_code = N'{code}'");
                if (upd == 0)
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO attendance_reviews (review_code, emp_code, attendance_date, issue_type, issue_sig, reviewed_by, reviewed_by_name, reviewed_at, note, is_deleted, company_id)
                        VALUES (N'{code}', N'{DatabaseHelper.SafeString(i.EmpCode)}', '{i.Date:yyyy-MM-dd}', N'{i.Type}', N'{i.Sig}', {App.UserCode}, N'{user}', GETDATE(), N'{nt}', 0, {App.CompanyId})");
                var data = new
                {
                    review_code = i.ReviewCode, emp_code = i.EmpCode, attendance_date = i.Date.ToString("yyyy-MM-dd"), issue_type = i.Type, issue_sig = i.Sig,
                    reviewed_by = App.UserCode, reviewed_by_name = App.UserName ?? "", reviewed_at = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv), note = note ?? "", is_deleted = false
                };
                try
                {
                    if (upd == 0) sync?.TrackInsert("attendance_reviews", 0, data);
                    else sync?.TrackUpdate("attendance_reviews", 0, new { review_code = i.ReviewCode }, data);
                }
                catch { }
                n++;
            }
            return n;
        }

        /// <summary>Open (unreviewed) issues of the last 30 days, for the dashboard card; 0 on any failure.</summary>
        public static int CountOpen()
        {
            // Covers today and the 30 days before it, with a 5-minute tolerance and reviewed
            // issues left out.
            try { return Scan(DateTime.Today.AddDays(-30), DateTime.Today, 5, false, App.Language).Count; }
            catch { return 0; }
        }
    }
}
