using System;
using Work_Hub.Data;

namespace Work_Hub.Attendance
{
    /// <summary>The company's standard daily hours, read from Regional Settings ⇒
    /// standard_daily_hours. Loaded independently and lightly and cached for 30 seconds;
    /// when it is not set (0), callers keep their own value.</summary>
    public static class StandardHours
    {
        private static DateTime _readAt = DateTime.MinValue;
        private static decimal _cached;

        public static decimal Get()
        {
            // The cache lasts 30 seconds and also holds a result of 0, so an unset value is not
            // re-queried every call.
            if ((DateTime.Now - _readAt).TotalSeconds < 30) return _cached;
            decimal h = 0;
            try
            {
                var dt = DatabaseHelper.ExecuteQuery("SELECT TOP 1 ISNULL(standard_daily_hours, 0) AS h FROM regional_settings ORDER BY Id DESC");
                if (dt.Rows.Count > 0 && dt.Rows[0]["h"] != DBNull.Value) h = Convert.ToDecimal(dt.Rows[0]["h"]);
            }
            catch { h = 0; }
            // A value outside 0–24 is treated as unset.
            if (h < 0 || h > 24) h = 0;
            _cached = h; _readAt = DateTime.Now;
            return h;
        }

        /// <summary>The company standard replaces the shift's scheduled daily hours.
        /// Falls back to the shift value when no standard is set.</summary>
        public static decimal Apply(decimal shiftHours)
        {
            decimal sh = Get();
            // A standard of 9 replaces a shift's 8. An unset standard (0) keeps the shift's own
            // hours.
            return sh > 0 ? sh : shiftHours;
        }

        // Announce that the standard changed — the next calculation re-reads it
        // rather than waiting out the cache lifetime.
        public static void Invalidate() { _readAt = DateTime.MinValue; }
    }
}
