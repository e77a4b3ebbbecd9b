using System.Collections.Generic;
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Attendance
{
    /// <summary>Contract hours per employee per date — جدول ساعات العقد.
    /// It is simply: the daily contract hours taken from the employee's
    /// job title for that date (through project_manpower_plan/assignments).
    /// If an employee's job title has no contract hours, there is no value —
    /// never a guessed value.
    /// A missing column or any read failure leaves the table empty.</summary>
    public sealed class ContractHours
    {
        // employee code ⇒ list of (from,to,status,hours)
        private readonly Dictionary<string, List<(System.DateTime? From, System.DateTime? To, bool Active, decimal Hours)>> _byEmp =
            new Dictionary<string, List<(System.DateTime? From, System.DateTime? To, bool Active, decimal Hours)>>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>Standard hours per day from the Regional Settings.
        /// Default 8 if not set.</summary>
        public static decimal NormalDailyHours
        {
            get
            {
                var v = StandardHours.Get();
                // StandardHours.Get returns 0 when the setting is unset, unreadable or outside
                // 0–24, so any non-positive value falls back to 8: a setting of 9 gives 9, an
                // unset one gives 8.
                return v > 0 ? v : 8m;
            }
        }

        public static ContractHours Load()
        {
            var ch = new ContractHours();
            try
            {
                System.Data.DataTable dt;
                // If this query fails (for example, the assignment column is missing), the
                // plan-only query below runs instead. If that one also fails, the outer catch
                // leaves the table empty.
                try
                {
                    // First preference: the override hour entered on the assignment;
                    // falls back to the job title (plan) if the value is still empty,
                    // then to the plan column alone if the assignment column is missing.
                    dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT a.emp_code, a.start_date, a.end_date, ISNULL(a.status,'') AS st, ISNULL(a.contract_daily_hours, p.contract_daily_hours) AS h
                    FROM project_manpower_assign a
                    INNER JOIN project_manpower_plan p ON p.position_code = a.plan_code AND ISNULL(p.is_deleted,0) = 0
                    WHERE ISNULL(a.is_deleted,0) = 0 AND ISNULL(a.contract_daily_hours, ISNULL(p.contract_daily_hours,0)) > 0");
                }
                catch
                {
                    dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT a.emp_code, a.start_date, a.end_date, ISNULL(a.status,'') AS st, p.contract_daily_hours AS h
                    FROM project_manpower_assign a
                    INNER JOIN project_manpower_plan p ON p.position_code = a.plan_code AND ISNULL(p.is_deleted,0) = 0
                    WHERE ISNULL(a.is_deleted,0) = 0 AND ISNULL(p.contract_daily_hours,0) > 0");
                }
                foreach (DataRow r in dt.Rows)
                {
                    var emp = r["emp_code"]?.ToString()?.Trim() ?? "";
                    // Blank codes are skipped. Keys ignore case, so "e01" and "E01" share one
                    // list.
                    if (emp.Length == 0) continue;
                    if (!ch._byEmp.TryGetValue(emp, out var lst))
                        ch._byEmp[emp] = lst = new List<(System.DateTime?, System.DateTime?, bool, decimal)>();
                    // Only a status of exactly "Active" (case-sensitive) marks a period active.
                    // The WHERE clause keeps only rows with hours > 0, so h is never NULL here.
                    lst.Add((D(r["start_date"]), D(r["end_date"]),
                             r["st"]?.ToString() == "Active",
                             System.Convert.ToDecimal(r["h"])));
                }
            }
            catch { /* missing column — empty table */ }
            return ch;
        }

        private static System.DateTime? D(object v)
        {
            if (v == null || v == System.DBNull.Value) return null;
            // The time part is dropped so periods compare by whole date. An unparseable value
            // becomes null, which HoursFor treats as an open end.
            if (v is System.DateTime dt0) return dt0.Date;
            return System.DateTime.TryParse(v.ToString(), out var p) ? p.Date : (System.DateTime?)null;
        }

        /// <summary>Contract hours on this date (null if unknown).</summary>
        public decimal? HoursFor(string empCode, System.DateTime date)
        {
            if (!_byEmp.TryGetValue(empCode ?? "", out var lst) || lst.Count == 0) return null;
            date = date.Date;
            // A period spanning this date takes precedence; otherwise the active one.
            foreach (var t in lst)
                if ((t.From == null || t.From.Value <= date) && (t.To == null || t.To.Value >= date))
                    return t.Hours;
            // If no period covers the date, any row marked Active is used, even if its own dates
            // exclude the date.
            foreach (var t in lst)
                if (t.Active) return t.Hours;
            return null;
        }

        /// <summary>Pre-approved overtime for this date from the job title —
        /// the hours beyond the standard daily hours on a normal working day,
        /// zero on a rest day/holiday. Null if not set.</summary>
        public decimal? PreApprovedOt(string empCode, System.DateTime date, bool restOrHoliday)
        {
            var h = HoursFor(empCode, date);
            if (h == null) return null;
            // A rest day gives 0 rather than null, so callers can tell "known, none" apart from
            // "unknown".
            if (restOrHoliday) return 0m;
            // Never negative: 10 contract hours with a standard of 8 gives 2, and 7 gives 0.
            return System.Math.Max(0m, h.Value - NormalDailyHours);
        }
    }
}
