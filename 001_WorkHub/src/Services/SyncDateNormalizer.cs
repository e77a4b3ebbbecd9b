using System;
using System.Globalization;
using System.Text.Json;

namespace Work_Hub.Services
{
    /// <summary>
    /// تطبيع قيم التواريخ قبل الإرسال للسيرفر.
    ///
    /// بعض الجداول تخزن التواريخ كأعداد OLE (مثل "43527" = 2019-03-03)، بينما
    /// أعمدة PostgreSQL المقابلة من نوع date ولا تقبل إلا صيغ التاريخ المعيارية.
    /// هذه الفئة تحوّل كل الأشكال (OLE number / DateTime / "yyyy-MM-dd" / نص تاريخ)
    /// إلى سلسلة بصيغة "yyyy-MM-dd" أو "yyyy-MM-dd HH:mm:ss" صالحة لـ PostgreSQL.
    /// </summary>
    public static class SyncDateNormalizer
    {
        public static readonly DateTime MinAllowedDate = new DateTime(1936, 3, 1);

        // حدود OLE serial: من 1901-01-01 (= 367) حتى 110000 (≈ سنة 2201)
        private const double MAX_OLE_SERIAL = 110_000;
        private const double MIN_OLE_SERIAL = 367;

        /// <summary>
        /// يحوّل قيمة من قاعدة SQL Server (string / double / DateTime) إلى صيغة
        /// معيارية "yyyy-MM-dd" صالحة للإرسال إلى PostgreSQL. يُرجع null لو فشل.
        /// </summary>
        public static string? NormalizeDate(object? raw)
        {
            var dt = ParseDate(raw);
            if (dt is null) return null;
            if (dt.Value < MinAllowedDate) dt = MinAllowedDate;
            return dt.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// يحوّل قيمة من SQL Server إلى "yyyy-MM-dd HH:mm:ss" لأعمدة timestamp في PG.
        /// </summary>
        public static string? NormalizeTimestamp(object? raw)
        {
            var dt = ParseDate(raw);
            if (dt is null) return null;
            if (dt.Value < MinAllowedDate) dt = MinAllowedDate;
            return dt.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// يقرأ عنصر JSON من قالب الرفع ويُرجع قيمة SQL جاهزة للحشر، أو NULL لو
        /// القيمة فارغة. الأشكال المدعومة: JsonValueKind.String و JsonValueKind.Number.
        /// </summary>
        public static string ToPgDateLiteral(JsonElement el)
        {
            string? normalized = el.ValueKind switch
            {
                JsonValueKind.String => NormalizeDate(el.GetString()),
                JsonValueKind.Number => NormalizeDate(el.GetDouble()),
                _ => null
            };
            return normalized is null ? "NULL" : $"'{normalized}'";
        }

        public static string ToPgTimestampLiteral(JsonElement el)
        {
            string? normalized = el.ValueKind switch
            {
                JsonValueKind.String => NormalizeTimestamp(el.GetString()),
                JsonValueKind.Number => NormalizeTimestamp(el.GetDouble()),
                _ => null
            };
            return normalized is null ? "NULL" : $"'{normalized}'";
        }

        // ───────────────── Time-of-day normalization ─────────────────
        //
        // بعض الأعمدة تحمل وقتاً في اليوم (من، إلى، بداية الدوام، نهاية الدوام)
        // وتُرسل إلى أعمدة postgres من نوع `time without time zone`، وقد تأتي
        // القيمة كتاريخ ووقت كامل مثل "1900-01-01 08:00:00.000".
        // هنا نستخرج الوقت فقط بصيغة "HH:mm:ss".

        /// <summary>
        /// يحوّل قيمة الوقت في اليوم من أي شكل شائع إلى "HH:mm:ss".
        /// يقبل: DateTime, TimeSpan, "1900-01-01 08:00:00.000", "08:00:00".
        /// يُرجع null لو لم يستطع التحليل (يُرسل NULL إلى PG حينها).
        /// </summary>
        public static string? NormalizeTimeOfDay(object? raw)
        {
            if (raw == null || raw == DBNull.Value) return null;

            if (raw is DateTime dt)
                return dt.TimeOfDay.ToString(@"hh\:mm\:ss");

            if (raw is TimeSpan ts)
                return FormatTimeOfDay(ts);

            var s = (raw.ToString() ?? "").Trim();
            if (s.Length == 0 || s.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;

            // 1) نص تاريخ ووقت مثل "1900-01-01 08:00:00.000" أو "yyyy-MM-ddTHH:mm:ss"
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
                return parsed.TimeOfDay.ToString(@"hh\:mm\:ss");

            // 2) HH:mm:ss مباشرة
            if (TimeSpan.TryParse(s, CultureInfo.InvariantCulture, out var ts2))
                return FormatTimeOfDay(ts2);

            return null;
        }

        /// <summary>
        /// نسخة تنتج قيمة بصيغة "hh:mm:ss" جاهزة للحشر في SQL،
        /// أو "NULL" لو القيمة غير صالحة.
        /// </summary>
        public static string ToPgTimeLiteral(JsonElement el)
        {
            string? normalized = el.ValueKind switch
            {
                JsonValueKind.String => NormalizeTimeOfDay(el.GetString()),
                JsonValueKind.Undefined => null,
                _ => el.ValueKind == JsonValueKind.Null ? null : null
            };
            return normalized is null ? "NULL" : $"'{normalized}'";
        }

        // ───────────────── helpers ─────────────────

        private static DateTime? ParseDate(object? raw)
        {
            if (raw is null || raw == DBNull.Value) return null;

            if (raw is DateTime dt) return dt;
            if (raw is double d) return TryOADate(d);
            if (raw is float f) return TryOADate((double)f);
            if (raw is decimal m) return TryOADate((double)m);
            if (raw is int i) return TryOADate(i);
            if (raw is long l) return TryOADate(l);

            var s = (raw.ToString() ?? "").Trim();
            if (s.Length == 0) return null;

            // .NET يقبل: "yyyy-MM-dd", "MM/dd/yyyy", ISO 8601
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
                return parsed;

            // محاولة أخيرة: ربما كان OLE serial محفوظاً كسلسلة ("43527")
            if (double.TryParse(s,
                                NumberStyles.Float,
                                CultureInfo.InvariantCulture,
                                out var ole))
                return TryOADate(ole);

            return null;
        }

        private static DateTime? TryOADate(double serial)
        {
            if (serial < MIN_OLE_SERIAL || serial > MAX_OLE_SERIAL) return null;
            try { return DateTime.FromOADate(serial); } catch { return null; }
        }

        /// <summary>يأخذ جزء الوقت داخل اليوم (مع لفّ القيم السالبة) بصيغة "HH:mm:ss".</summary>
        internal static string FormatTimeOfDay(TimeSpan t)
        {
            var day = t - TimeSpan.FromDays(Math.Floor(t.TotalDays));
            if (day < TimeSpan.Zero) day += TimeSpan.FromDays(1);
            return $"{(int)day.TotalHours:00}:{day.Minutes:00}:{day.Seconds:00}";
        }
    }
}
