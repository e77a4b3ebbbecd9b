using System;
using System.Collections.Generic;
using System.Linq;

namespace Work_Hub.Services
{
    /// <summary>Per-employee project-assignment date RANGES, keyed on the employee primary key,
    /// same granularity as <see cref="AttendanceForecast"/>/<see cref="AttendanceAlert"/>.
    /// Ranges (not one project forever): enter a new range when a person is reassigned instead
    /// of overwriting, so the report/alert can attribute a given date to the project that
    /// actually covered it.</summary>
    public sealed class AssignRanges
    {
        public static string K(string? s) => (s ?? "").Trim().ToUpperInvariant();

        private readonly Dictionary<string, List<(string Project, DateTime? Start, DateTime? End)>> _m = new(StringComparer.OrdinalIgnoreCase);

        public void Add(string emp, string project, DateTime? start, DateTime? end)
        {
            emp = K(emp);
            project = (project ?? "").Trim();
            // Blank employee or project is silently dropped.
            if (emp.Length == 0 || project.Length == 0) return;
            if (!_m.TryGetValue(emp, out var l)) _m[emp] = l = new List<(string, DateTime?, DateTime?)>();
            // Bounds are cut to the day, so an end date covers that whole day.
            l.Add((project, start?.Date, end?.Date));
        }

        private static bool In((string Project, DateTime? Start, DateTime? End) r, DateTime d)
            => (r.Start is null || r.Start.Value <= d.Date) && (r.End is null || r.End.Value >= d.Date);

        /// <summary>Project this employee was assigned on date <paramref name="d"/>, or null if
        /// nothing covers it. Most recently-starting matching range wins when overlaps exist.</summary>
        public string? ProjectOn(string emp, DateTime d)
        {
            if (!_m.TryGetValue(K(emp), out var l)) return null;
            // Latest start wins; an open start sorts as MinValue, so it loses to any dated range,
            // and equal starts keep insertion order, so the earlier-added one wins.
            return l.Where(r => In(r, d)).OrderByDescending(r => r.Start ?? DateTime.MinValue).Select(r => r.Project).FirstOrDefault();
        }

        public bool Covers(string emp, string project, DateTime d)
            => _m.TryGetValue(K(emp), out var l) && l.Any(r => string.Equals(r.Project, project, StringComparison.OrdinalIgnoreCase) && In(r, d));

        /// <summary>
        /// Inclusive overlap test: a range ending on from, or starting on to, still counts. A null
        /// bound is open on that side.
        /// </summary>
        public bool AnyIn(string emp, string project, DateTime from, DateTime to)
            => _m.TryGetValue(K(emp), out var l) && l.Any(r => string.Equals(r.Project, project, StringComparison.OrdinalIgnoreCase)
                && (r.Start is null || r.Start.Value <= to.Date) && (r.End is null || r.End.Value >= from.Date));

        public IEnumerable<string> Employees => _m.Keys;
    }
}
