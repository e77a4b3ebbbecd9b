using System;
using System.Globalization;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Attendance
{
    /// <summary>Overtime settings — Regional Settings: automatic overtime and
    /// the minimum overtime minutes counted. Loaded independently and
    /// lightly: on any problem, automatic overtime stays off and nothing is deducted.</summary>
    public static class OvertimeSettings
    {
        private static bool _auto;
        private static int _minMinutes;
        // Deduct the break from overtime as well: on by default.
        private static bool _deductBreak = true;
        private static int _roundAfter;   // round-up threshold in minutes (خيار التقريب)
        // Cap on daily overtime (0 = no cap) — a control against unreasonable hours.
        private static decimal _maxDaily;
        private static DateTime _readAt = DateTime.MinValue;
        /// <summary>Configuration key for the maximum daily overtime in hours (0 = no cap).</summary>
        public const string MaxDailyKey = "max_daily_ot_hours";
        /// <summary>Configuration key for the round-up threshold in minutes.</summary>
        public const string RoundUpAfterKey = "ot_round_up_after_min";

        private static void Load()
        {
            // Values are re-read at most every 30 seconds; Invalidate forces the next call to
            // re-read.
            if ((DateTime.Now - _readAt).TotalSeconds < 30) return;
            // These defaults (auto off, no minimum, deduct break) are used when no row or a read
            // failure occurs.
            bool a = false, d = true; int m = 0;
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    @"
SELECT TOP 1
       CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), auto_overtime)), '0') IN ('1','true') THEN 1 ELSE 0 END AS a,
       ISNULL(min_ot_minutes, 0) AS m,
       CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), deduct_break)), '1') IN ('0','false') THEN 0 ELSE 1 END AS b
  FROM regional_settings ORDER BY Id DESC");
                if (dt.Rows.Count > 0)
                {
                    a = Convert.ToInt32(dt.Rows[0]["a"]) == 1;
                    m = Convert.ToInt32(dt.Rows[0]["m"]);
                    d = Convert.ToInt32(dt.Rows[0]["b"]) == 1;
                }
            }
            catch { a = false; m = 0; d = true; }
            // A minimum outside 0–600 minutes is treated as no minimum.
            if (m < 0 || m > 600) m = 0;
            // Maximum daily overtime — read from the company configuration store as a
            // decimal-hours string under the key above. Empty/0 = no cap.
            decimal mx;
            try
            {
                if (!decimal.TryParse(GridColumnLayout.GetCompany(MaxDailyKey) ?? "0", NumberStyles.Any, CultureInfo.InvariantCulture, out mx))
                    mx = 0;
            }
            catch { mx = 0; }
            // A cap counts only in the range (0, 24] hours; anything else means no cap.
            _maxDaily = (mx > 0 && mx <= 24) ? mx : 0m;
            // Round-up threshold in minutes.
            int ra;
            try
            {
                if (!int.TryParse((GridColumnLayout.GetCompany(RoundUpAfterKey) ?? "0").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ra)) ra = 0;
            }
            catch { ra = 0; }
            // A threshold counts only from 1 to 59 minutes; 0 disables rounding.
            _roundAfter = (ra > 0 && ra < 60) ? ra : 0;
            // _readAt is set last, after all the values are in place.
            _auto = a; _minMinutes = m; _deductBreak = d; _readAt = DateTime.Now;
        }

        public static bool AutoEnabled { get { Load(); return _auto; } }
        /// <summary>Minimum overtime minutes — a lower amount is ignored.</summary>
        public static int MinMinutes { get { Load(); return _minMinutes; } }
        /// <summary>Deduct the break from overtime as well — the settings toggle.</summary>
        public static bool DeductBreak { get { Load(); return _deductBreak; } }
        /// <summary>Daily overtime cap in hours (0 = no cap) — the most overtime counted per day.
        /// Configured via <see cref="MaxDailyKey"/>; empty/0 = no cap.</summary>
        public static decimal MaxDailyHours { get { Load(); return _maxDaily; } }

        /// <summary>Round-up threshold in minutes; 0 = disabled.
        /// Configured via <see cref="RoundUpAfterKey"/>.</summary>
        public static int RoundUpAfterMinutes { get { Load(); return _roundAfter; } }

        /// <summary>Applies the overtime rules: overtime smaller than the minimum minutes does not
        /// count; with a round-up threshold the overtime is floored to the whole hour and rounded
        /// up only once the partial hour's minutes pass the threshold; finally the daily cap applies.</summary>
        public static decimal ApplyMinimum(decimal otHours)
        {
            // Zero or negative overtime passes through untouched.
            if (otHours <= 0) return otHours;
            int m = MinMinutes;
            // With a minimum of 30 minutes, 0.4 h (24 minutes) becomes 0.
            if (m > 0 && otHours * 60 < m) return 0;
            // Floor to the hour; round up only if the minutes past it exceed the threshold
            int ra = RoundUpAfterMinutes;
            if (ra > 0)
            {
                var whole = Math.Floor(otHours);
                // The comparison is strictly greater than. With a threshold of 15: 2.3 h → 18
                // minutes → 3 h; 2.25 h → 15 minutes → 2 h; 0.2 h → 0, which returns 0.
                otHours = Math.Round((otHours - whole) * 60, 0, MidpointRounding.AwayFromZero) > ra
                    ? whole + 1 : whole;
                if (otHours <= 0) return 0;
            }
            // Daily cap — overtime is never counted above the configured maximum for the day.
            var max = MaxDailyHours;
            // With a cap of 4, 5 h becomes 4 h.
            return (max > 0 && otHours > max) ? max : otHours;
        }

        // Announce that the overtime settings changed — the cache is re-read on the
        // next access rather than after its 30-second lifetime.
        public static void Invalidate() { _readAt = DateTime.MinValue; }
    }
}
