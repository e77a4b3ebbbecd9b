using System;
using System.Collections.Generic;
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Attendance
{
    /// <summary>Per-site hours for one attendance date, built from the
    /// attendance_location_moves rows: check-in site, then each move's
    /// from→to, final leg ending at check-out — so an employee who moved
    /// between sites has the day's hours split between them.</summary>
    public static class SiteMoves
    {
        public static string Key(string emp, System.DateTime date)
            => (emp ?? "").Trim() + "|" + date.ToString("yyyy-MM-dd");

        /// <summary>One site move: when it happened and the sites it went from and to.</summary>
        public sealed class Move
        {
            public System.DateTime At;
            public System.Nullable<int> FromId, ToId;
            public string FromName = "", ToName = "";
        }

        /// <summary>Site moves for the date range, ordered by time,
        /// keyed "emp|date".</summary>
        public static Dictionary<string, List<Move>> Load(System.DateTime from, System.DateTime to)
        {
            var map = new Dictionary<string, List<Move>>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT emp_id, attendance_date, move_at,
       from_location_code, ISNULL(from_location_name, N'') AS from_name,
       to_location_code,   ISNULL(to_location_name,   N'') AS to_name
  FROM attendance_location_moves
 WHERE attendance_date BETWEEN '{from.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}' AND '{to.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'
   AND ISNULL(is_deleted, 0) = 0 AND move_at IS NOT NULL
 ORDER BY emp_id, move_at");
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    var emp = r["emp_id"]?.ToString()?.Trim() ?? "";
                    if (emp.Length == 0 || r["attendance_date"] == System.DBNull.Value) continue;
                    var key = Key(emp, System.Convert.ToDateTime(r["attendance_date"]));
                    if (!map.TryGetValue(key, out var lst)) map[key] = lst = new List<Move>();
                    lst.Add(new Move {
                        At = System.Convert.ToDateTime(r["move_at"]),
                        FromId = r["from_location_code"] == System.DBNull.Value ? (int?)null : System.Convert.ToInt32(r["from_location_code"]),
                        ToId = r["to_location_code"] == System.DBNull.Value ? (int?)null : System.Convert.ToInt32(r["to_location_code"]),
                        FromName = r["from_name"]?.ToString()?.Trim() ?? "",
                        ToName = r["to_name"]?.ToString()?.Trim() ?? ""
                    });
                }
            }
            catch { }
            return map;
        }

        public sealed class Segment
        {
            public int? SiteId;
            public string Site = "";
            public System.DateTime Start;
            public System.DateTime? End;          // null = still ongoing → no hours counted
            public double Hours => End.HasValue ? System.Math.Max(0, (End.Value - Start).TotalHours) : 0;
        }

        /// <summary>Build the per-site timeline from the moves that fall between
        /// check-in and check-out.</summary>
        public static List<Segment> BuildSegments(System.DateTime? checkIn, System.DateTime? checkOut,
                                                  int? firstSiteId, string firstSiteName,
                                                  List<Move> moves)
        {
            var segs = new List<Segment>();
            if (checkIn == null || moves == null || moves.Count == 0) return segs;
            var ms = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(
                System.Linq.Enumerable.Where(moves, m => m.At > checkIn.Value && (checkOut == null || m.At < checkOut.Value)),
                m => m.At));
            if (ms.Count == 0) return segs;
            var cur = checkIn.Value;
            var curId = firstSiteId ?? ms[0].FromId;
            var curName = ms[0].FromName.Length > 0 ? ms[0].FromName : (firstSiteName ?? "");
            foreach (var m in ms)
            {
                segs.Add(new Segment { SiteId = curId, Site = curName, Start = cur, End = m.At });
                cur = m.At; curId = m.ToId; curName = m.ToName;
            }
            segs.Add(new Segment { SiteId = curId, Site = curName, Start = cur, End = checkOut });
            return segs;
        }

        /// <summary>"Site A 08:00 (3.0 h) → Site B 11:00 (5.5 h)" — each site with its
        /// start time and hours.</summary>
        public static string Summary(List<Segment> segs, int language)
        {
            if (segs == null || segs.Count == 0) return "";
            var unit = language == 0 ? "س" : "h";
            return string.Join(language == 0 ? " ← " : " → ", System.Linq.Enumerable.Select(segs, s =>
                (s.Site.Length > 0 ? s.Site : "?") + " " + s.Start.ToString("HH:mm") +
                " (" + (s.End.HasValue ? s.Hours.ToString("0.0") + " " + unit : "…") + ")"));
        }

        /// <summary>Fraction of the shift's total hours spent at a predicate-matched site,
        /// [0,1]. Null when there are no segments or any is still ongoing (its
        /// length is unknown).</summary>
        public static double? Share(List<Segment> segs, System.Func<int?, bool> isTarget)
        {
            if (segs == null || segs.Count == 0 || System.Linq.Enumerable.Any(segs, s => s.End == null)) return null;
            double total = System.Linq.Enumerable.Sum(segs, s => s.Hours);
            if (total <= 0) return null;
            return System.Linq.Enumerable.Sum(System.Linq.Enumerable.Where(segs, s => isTarget(s.SiteId)), s => s.Hours) / total;
        }
    }
}
