/*
 * One row of a sales-rep route-tracking report: a tracking session with its rep, date, start and
 * end times, point count, distance and route data, plus read-only properties that format those
 * values for display. All instances share one static language index, set through SetLanguage,
 * which the duration and status texts read each time they are fetched. The status text and its two
 * brushes follow the same branching on IsActive and then EndReason, so a change to one mapping
 * needs the same change in the other two.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps4
{
    public class TrackingReportItem : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every row; 0 means Arabic and any other value means English.
        /// </summary>
        private static int _lang = 0;
        /// <summary>
        /// Changing the language does not raise PropertyChanged, so rows that are already displayed
        /// keep their old text until they are read again.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;

        public string      SessionCode   { get; set; } = "";
        public string      RepId         { get; set; } = "";
        public string      RepName       { get; set; } = "";
        public DateTime    SessionDate   { get; set; }
        public DateTime    StartTime     { get; set; }
        /// <summary>
        /// Null while the session has no recorded end; EndTimeStr then shows "—" and DurationStr
        /// measures up to the current time.
        /// </summary>
        public DateTime?   EndTime       { get; set; }
        public int         PointsCount   { get; set; }

        /// <summary>
        /// Shown through DistanceDisplay with the invariant culture, so the decimal separator is
        /// always '.'.
        /// </summary>
        public decimal     DistanceKm    { get; set; }
        public bool        IsActive      { get; set; }
        public string      RouteData     { get; set; } = "";

        /// <summary>
        /// Compared by exact, case-sensitive match against "manual", "timeout" and "app_closed";
        /// null or any other value gives the neutral status.
        /// </summary>
        public string?     EndReason     { get; set; }

        public string SessionDateDisplay => SessionDate.ToString("yyyy-MM-dd");
        public string StartTimeStr       => StartTime.ToString("HH:mm");
        public string EndTimeStr         => EndTime?.ToString("HH:mm") ?? "—";

        // DistanceDisplay: km with 1 decimal
        public string DistanceDisplay
            => DistanceKm.ToString("F1",
               System.Globalization.CultureInfo.InvariantCulture);

        public string DurationStr
        {
            get
            {
                // An open session is measured against DateTime.Now, so its duration keeps growing
                // on each read.
                var d = (EndTime ?? DateTime.Now) - StartTime;
                // Total hours, cut to a whole number, are used instead of the Hours component, so
                // long sessions do not wrap at 24. For example, 08:15 to 10:05 gives h = 1 and
                // Minutes = 50, shown as "1h 50m", and 26 hours 30 minutes shows as "26h 30m".
                int h = (int)d.TotalHours;
                return _lang == 0
                    ? $"{h}س {d.Minutes:D2}د"
                    : $"{h}h {d.Minutes:D2}m";
            }
        }

        // ── Status display ─────────────────────────────────────────────────
        //   IsActive = true                            → Active (regardless of EndReason)
        //   IsActive = false + EndReason="manual"      → Ended
        //   IsActive = false + EndReason="timeout"     → Timeout
        //   IsActive = false + EndReason="app_closed"  → Broken session
        //   IsActive = false + any other EndReason     → "—"
        public string StatusDisplay
        {
            get
            {
                if (IsActive)
                    return _lang == 0 ? "🟢 نشط" : "🟢 Active";

                // A null EndReason matches none of the string patterns and falls to the discard
                // branch.
                return EndReason switch
                {
                    "manual"    => _lang == 0 ? "✓ منتهي"  : "✓ Ended",
                    "timeout"   => _lang == 0 ? "⏰ منتهي" : "⏰ Timeout",
                    "app_closed"=> _lang == 0 ? "⚠️ مقطوع": "⚠️ Broken",
                    _           => "—",
                };
            }
        }

        public System.Windows.Media.Brush StatusBrush
        {
            get
            {
                // Each read builds a new brush from the hex string, and the colours follow the
                // same cases as StatusDisplay.
                if (IsActive)
                    return new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#DCFCE7"));

                // Unknown or null reasons give a transparent background.
                return EndReason switch
                {
                    "manual"     => new SolidColorBrush(
                                        (Color)ColorConverter.ConvertFromString("#DBEAFE")),
                    "timeout"    => new SolidColorBrush(
                                        (Color)ColorConverter.ConvertFromString("#FEF3C7")),
                    "app_closed" => new SolidColorBrush(
                                        (Color)ColorConverter.ConvertFromString("#FEE2E2")),
                    _            => System.Windows.Media.Brushes.Transparent,
                };
            }
        }

        public System.Windows.Media.Brush StatusTextBrush
        {
            get
            {
                if (IsActive)
                    return new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#166534"));

                // Unknown or null reasons give black text.
                return EndReason switch
                {
                    "manual"     => new SolidColorBrush(
                                        (Color)ColorConverter.ConvertFromString("#1E40AF")),
                    "timeout"    => new SolidColorBrush(
                                        (Color)ColorConverter.ConvertFromString("#92400E")),
                    "app_closed" => new SolidColorBrush(
                                        (Color)ColorConverter.ConvertFromString("#991B1B")),
                    _            => System.Windows.Media.Brushes.Black,
                };
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    }
}
