/*
 * Builds the data for a human-capital dashboard covering January up to a selected month of one
 * year, as a dictionary of named series, optionally scoped to one subsidiary. Employees are loaded
 * once into Emp records, and nearly every figure is then computed in memory by testing IsEmployed
 * against the month-end dates in `ends` or against the snapshot date. Smaller queries add lookup
 * names, approved leaves, document renewals, attendance, overtime, payslips and recruitment rows.
 * Every query runs through Q, which turns a failure into an empty table, so a failing section
 * yields zeros or its key is left out. Optional keys are added only when their data exists:
 * nationals, license, employmentTypes, accommodation, projects, att, pay and rec.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Work_Hub.Data;
using Work_Hub.Employee.Employee2;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee4
{
    // ============================================================
    //  Human-Capital Analytics — a management dashboard (board view).
    //
    //  Headcount uses an end-of-month timeline: for each month of the year up
    //  to the selected one — trailing/current periods only, nothing projected
    //  into the future — the workforce is counted at the last day of that month
    //  (today for the current month): those hired on/before it and still
    //  employed (no termination, or one that happened after it). That draws the
    //  TRUE curve; adding joiners and subtracting leavers each month instead
    //  drifts by whatever happened before January 1st.
    // ============================================================
    public static class HrDashboardData
    {
        private static DataTable Q(string sql)
        {
            try { return DatabaseHelper.ExecuteQuery(sql); }
            catch (Exception) { return new DataTable(); }
        }

        // Treats a missing table/column as absent rather than an error —
        // some DBs are on another schema branch, and the dashboard must not fall over on those.
        private static bool HasCol(string table, string col)
        {
            // COL_LENGTH returns NULL when either the table or the column does not exist, so
            // DBNull means absent. Any exception also gives false.
            try { return DatabaseHelper.ExecuteQuery($"SELECT COL_LENGTH(N'{table}', N'{col}') AS L").Rows[0]["L"] != DBNull.Value; }
            catch { return false; }
        }
        // Soft-deleted rows are NOT removed — they only get is_deleted = 1 — so a
        // query that does not filter them counts tombstones.
        private static string NotDeleted(string table, string alias)
        {
            // Returns an empty string when the column is absent, so callers can always append the
            // result. Otherwise the fragment starts with AND and must follow an existing WHERE.
            // NULL counts as not deleted, and '1' or 'true' in any case counts as deleted.
            if (!HasCol(table, "is_deleted")) return "";
            return " AND ISNULL(LOWER(CONVERT(VARCHAR(10), " + alias + ".is_deleted)), '0') NOT IN ('1','true')";
        }
        /// <summary>
        /// Every parse and format below uses the invariant culture, so numbers and dates read the
        /// same whatever the server locale is.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Gives "" for a missing column or DBNull, and otherwise the trimmed invariant text. Int
        /// and Dec parse this result.
        /// </summary>
        private static string Str(DataRow r, string c)
            => r.Table.Columns.Contains(c) && r[c] != DBNull.Value
            ? (Convert.ToString(r[c], Inv) ?? "").Trim() : "";
        private static DateTime? Dt(DataRow r, string c)
        {
            if (!r.Table.Columns.Contains(c) || r[c] == DBNull.Value) return null;
            try
            {
                var v = r[c];
                // Values that are not already DateTime are parsed as invariant text. A parse
                // failure falls through to the catch and gives null.
                var d = v is DateTime dt ? dt : DateTime.Parse(Convert.ToString(v, Inv) ?? "", Inv);
                // Only the date part is kept, so later comparisons against month-ends are by day.
                // Years before 1901 become null, so a stored 1900-01-01 reads as having no date.
                return d.Year >= 1901 ? (DateTime?)d.Date : null;
            }
            catch { return null; }
        }
        private static int? Int(DataRow r, string c)
        {
            var s = Str(r, c);
            // Tries a whole-number parse first.
            if (int.TryParse(s, NumberStyles.Integer, Inv, out var i)) return i;
            // Falls back to a decimal parse and casts toward zero, so "12.9" gives 12 and "1,200"
            // gives 1200 under NumberStyles.Any.
            if (decimal.TryParse(s, NumberStyles.Any, Inv, out var d)) return (int)d;
            return null;
        }
        /// <summary>
        /// Missing or unparsable values become 0, not null. This is why the trade salary statistics
        /// keep only Salary &gt; 0.
        /// </summary>
        private static decimal Dec(DataRow r, string c)
            => decimal.TryParse(Str(r, c), NumberStyles.Any, Inv, out var d) ? d : 0;

        // ToBool accepts 1/True/"1" etc. — needed for bit columns (is_present, is_active, ...).
        private static bool Bool(DataRow r, string c, bool def = false)
            => r.Table.Columns.Contains(c) ? DatabaseHelper.ToBool(r[c], def) : def;

        /// <summary>
        /// The last calendar day of the month, for example (2024, 2) gives 29 Feb 2024.
        /// </summary>
        private static DateTime MonthEnd(int y, int m) => new DateTime(y, m, DateTime.DaysInMonth(y, m));
        /// <summary>
        /// False for a null date, so employees with no hire or exit date never count as joiners or
        /// leavers.
        /// </summary>
        private static bool InMonth(DateTime? d, int y, int m) => d.HasValue && d.Value.Year == y && d.Value.Month == m;
        /// <summary>
        /// lang 0 prefers the first (Arabic) string and any other value prefers the English one.
        /// Each falls back to the other when it is empty.
        /// </summary>
        private static string Pick(int lang, string ar, string en) => lang == 0 ? (ar != "" ? ar : en) : (en != "" ? en : ar);

        /// <summary>
        /// One in-memory record per loaded employee row. Term is set only for inactive employees,
        /// and the expiry fields hold the current expiries as stored on the employee.
        /// </summary>
        private sealed class Emp
        {
            public string Code = "", NameAr = "", NameEn = "", Gender = "", TermType = "", CandidateCode = "", EmpType = "", AccType = "", AccLoc = "";
            public DateTime? Birth, Hire, Term, Probation, QidExp, PassExp, HcExp, ContractStart, ContractEnd, LicExp, VisaCancel;
            public int? Nat, Dept, Title, Sponsor, Loc;
            public bool Active, UnknownExit;   // UnknownExit: inactive with no date — excluded from every count rather than counted wrong
            public bool HasQidNo, HasPassNo, HasHcNo, HasLicNo;
            public decimal Salary;
        }
        /// <summary>
        /// One document renewal: Old is the expiry that the renewal replaced, and Renewed is the
        /// date it was done. EffExpiry uses these to rebuild past expiries.
        /// </summary>
        private sealed class Renewal { public string Emp = "", Doc = ""; public DateTime? Old; public DateTime Renewed; }

        // Was the person still with the company AT that point in time? Hired on/before it, and not yet terminated at it.
        // UnknownExit (inactive, no date) is excluded.
        private static bool IsEmployed(Emp e, DateTime d)
            => !e.UnknownExit && (e.Hire ?? DateTime.MinValue) <= d && (!e.Term.HasValue || e.Term.Value > d);

        /// <summary>
        /// Returns the dashboard dictionary. `month` is 1-based on input, but the output months are
        /// 0-based. `subsidiaryId` is passed to SubsidiaryFilter, and `lang` picks the label
        /// language.
        /// </summary>
        public static Dictionary<string, object> Build(int year, int month, string subsidiaryId, int lang)
        {
            DateTime today = DateTime.Today;
            // العام الحالي دائماً، ويُختتم بالشهر الحالي: لا بيانات في المستقبل أبداً.
            if (year > today.Year || (year == today.Year && month > today.Month)) { year = today.Year; month = today.Month; }
            // Clamps the month, so 0 or a negative month shows January only and anything above 12
            // shows the whole year.
            int n = Math.Max(1, Math.Min(12, month));                 // 1..12 — months shown, Jan..month
            // One end date per shown month. For example, on 14 May 2024 with year 2024 and month
            // 5, ends is 31 Jan, 29 Feb, 31 Mar, 30 Apr, 14 May. Every per-month array below has
            // length n and lines up with these dates.
            DateTime[] ends = Enumerable.Range(1, n).Select(m => { var e = MonthEnd(year, m); return e > today ? today : e; }).ToArray();   // الشهر الحالي ينتهي اليوم
            DateTime dSel = ends[n - 1];                              // snapshot date (≤ today)
            // 31 December of the year before, used only for headcountOpening.
            DateTime openingDate = new DateTime(year - 1, 12, 31);

            bool hasSub = SubsidiaryFilter.HasColumnAndTable();
            // subWhere refers to alias e, so queries on other tables must bring in employees
            // through EmpJoin before they can append it.
            string subWhere = SubsidiaryFilter.Where(subsidiaryId, hasSub, "e");
            // True exactly when the filter produced a clause. Only then do EmpJoin add a join, so
            // unfiltered attendance, overtime and payslip totals are not limited to rows with a
            // matching employee.
            bool filtered = subWhere != "";
            // a single company is scoped by joining onto employees
            string EmpJoin(string col) => filtered ? " JOIN employees e ON e.emp_code = " + col : "";

            var o = new Dictionary<string, object>();
            string cAr = "", cEn = "";
            // The company name is read from the first row. The English name falls back to the
            // Arabic one.
            var cr = Q("SELECT TOP 1 company_name_ar, company_name_en FROM company_info");
            if (cr.Rows.Count > 0) { cAr = Str(cr.Rows[0], "company_name_ar"); cEn = Str(cr.Rows[0], "company_name_en"); }
            o["company"] = new { ar = cAr, en = cEn != "" ? cEn : cAr };
            o["year"] = year;
            // Both month keys are 0-based, for example a selected May gives 4.
            o["month"] = n - 1;
            o["lastMonth"] = n - 1;
            o["demo"] = false;
            o["host"] = true;
            // The snapshot date used for all composition figures. It can be earlier than today
            // when a past month is selected.
            o["asOf"] = dSel.ToString("yyyy-MM-dd", Inv);
            o["today"] = today.ToString("yyyy-MM-dd", Inv);

            var periods = new List<object>();
            // The picker always lists the 24 months back from today, whatever year is selected.
            // Each month is 0-based.
            for (int i = 0; i < 24; i++)
            {
                var d = new DateTime(today.Year, today.Month, 1).AddMonths(-i);
                periods.Add(new { y = d.Year, m = d.Month - 1 });
            }
            o["periods"] = periods;   // period picker: the last 24 months, newest first

            // ---- headcount: one timeline walk per month-end
            string termRow = HasCol("terminations", "termination_date")
                ? @"OUTER APPLY (SELECT TOP 1 COALESCE(tt.termination_date, tt.last_working_day) AS term_date, tt.termination_type AS term_type
                                FROM terminations tt WHERE tt.emp_id = e.emp_code
                                ORDER BY tt.termination_date DESC) t"
                : "OUTER APPLY (SELECT CAST(NULL AS DATE) AS term_date, CAST(NULL AS NVARCHAR(30)) AS term_type) t";
            // When the licence column is missing, NULL placeholders are selected so the reader
            // sees no licence number. HasLicNo is then false for everyone and the licence figures
            // stay empty.
            var licCol = HasCol("employees", "prof_license_no") ? "e.prof_license_no, e.prof_license_expiry, e.visa_cancel_date" : "NULL AS prof_license_no, NULL AS prof_license_expiry, NULL AS visa_cancel_date";
            // Employee base: every employee except the soft-deleted ones.
            var rawEmps = Q($@"SELECT e.emp_code, e.full_name_ar, e.full_name_en, e.gender, e.birth_date, e.nationality_id, e.dept_id, e.job_title_id,
                                    e.hire_date, e.is_active, e.emp_status, e.termination_date, e.basic_salary, e.sponsor_id, e.candidate_code, e.work_location_id,
                                    e.employment_type, e.accommodation_type, e.accommodation_location,
                                    e.national_id, e.national_id_expiry, e.passport_no, e.passport_expiry, e.health_card_no, e.health_card_expiry,
                                    e.contract_start, e.contract_end, e.probation_end_date, {licCol},
                                    t.term_date, t.term_type
                             FROM employees e
                             {termRow}
                             WHERE ISNULL(LTRIM(RTRIM(e.emp_code)), '') <> ''
                               AND ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_deleted)), '0') NOT IN ('1','true'){subWhere}");
            // The detailed select failed, for example because a named column does not exist, so
            // everything is re-read with e.*. The Str, Dt and Int readers turn absent columns into
            // empty or null values. This fallback uses NotDeleted, which checks that is_deleted
            // exists before filtering on it.
            if (rawEmps.Columns.Count == 0)
                rawEmps = Q("SELECT e.*, t.term_date, t.term_type FROM employees e " + termRow + " WHERE ISNULL(LTRIM(RTRIM(e.emp_code)), '') <> ''" + NotDeleted("employees", "e") + subWhere);
            var emps = new List<Emp>();
            foreach (DataRow r in rawEmps.Rows)
            {
                // The raw status text is compared case-sensitively to "Terminated" and "Resigned".
                string stRaw = Str(r, "emp_status");
                // An employee is active only if is_active is true (true when the column is
                // missing) and the status is neither of those two values.
                bool active = Bool(r, "is_active", true) && stRaw != "Terminated" && stRaw != "Resigned";
                var e = new Emp
                {
                    Code = Str(r, "emp_code"), NameAr = Str(r, "full_name_ar"), NameEn = Str(r, "full_name_en"),
                    Gender = Str(r, "gender").ToUpperInvariant(), Birth = Dt(r, "birth_date"), Hire = Dt(r, "hire_date"),
                    Nat = Int(r, "nationality_id"), Dept = Int(r, "dept_id"), Title = Int(r, "job_title_id"),
                    Sponsor = Int(r, "sponsor_id"), Loc = Int(r, "work_location_id"), Active = active, Salary = Dec(r, "basic_salary"),
                    CandidateCode = Str(r, "candidate_code"),
                    QidExp = Dt(r, "national_id_expiry"), PassExp = Dt(r, "passport_expiry"), HcExp = Dt(r, "health_card_expiry"),
                    ContractStart = Dt(r, "contract_start"), ContractEnd = Dt(r, "contract_end"), Probation = Dt(r, "probation_end_date"), LicExp = Dt(r, "prof_license_expiry"), VisaCancel = Dt(r, "visa_cancel_date"),
                    HasQidNo = Str(r, "national_id") != "", HasPassNo = Str(r, "passport_no") != "", HasHcNo = Str(r, "health_card_no") != "", HasLicNo = Str(r, "prof_license_no") != "",
                    TermType = Str(r, "term_type"),
                    EmpType = EmployeeHousing.NormalizeEmploymentType(Str(r, "employment_type")),
                    AccType = EmployeeHousing.NormalizeAccommodationType(Str(r, "accommodation_type")),
                    AccLoc  = EmployeeHousing.CleanLocation(Str(r, "accommodation_location")),
                };
                // sponsor_id = 0 is the placeholder for "no sponsor".
                if (e.Sponsor == 0) e.Sponsor = null;
                // Only inactive employees get an exit date. A termination_date on an active row is
                // ignored, so that person stays employed at every date after hire.
                bool termInactive = !active;
                // Exit date: the record's own termination_date, else the latest terminations row.
                e.Term = termInactive ? (Dt(r, "termination_date") ?? Dt(r, "term_date")) : null;
                // An inactive employee with no date from either source gets UnknownExit, which
                // removes them from every IsEmployed count, including past months.
                e.UnknownExit = termInactive && e.Term == null;
                emps.Add(e);
            }
            var byCode = new Dictionary<string, Emp>(StringComparer.OrdinalIgnoreCase);   // هشاشة حالة الأحرف: تسجل الإجازات رمز الموظف بأحرف كبيرة
            // When two codes differ only by case, the later row replaces the earlier one in this
            // lookup, while both stay in emps.
            foreach (var e in emps) byCode[e.Code] = e;

            // Headcount at each month-end. For example, someone hired 10 Feb and terminated 31 Mar
            // is counted at 29 Feb only, because IsEmployed requires Term to be strictly after the
            // date. A null hire date counts as DateTime.MinValue.
            var headcount = ends.Select(d => emps.Count(e => IsEmployed(e, d))).ToArray();
            // The same rule applied at 31 December of the previous year.
            int headcountOpening = emps.Count(e => IsEmployed(e, openingDate));
            // Counts hires in each month of the year among all loaded employees, including those
            // with UnknownExit. The opening figure plus joiners minus separations can therefore
            // differ from the headcount.
            var joiners = Enumerable.Range(1, n).Select(m => emps.Count(e => InMonth(e.Hire, year, m))).ToArray();
            // Counts exits by exit month. Only inactive employees have Term, so only they appear
            // here.
            var separations = Enumerable.Range(1, n).Select(m => emps.Count(e => InMonth(e.Term, year, m))).ToArray();
            o["headcountOpening"] = headcountOpening;
            o["headcount"] = headcount;
            o["joiners"] = joiners;
            o["separations"] = separations;

            // leave drill-down: approved leaves; a leave lasts until its actual return date, if any.
            var leaves = new List<(string Emp, DateTime Start, DateTime? Actual)>();
            // Only leaves with status exactly Approved are read.
            foreach (DataRow r in Q("SELECT emp_id, start_date, actual_return_date FROM leave_requests WHERE status = N'Approved'").Rows)
            {
                // A leave with no start date cannot be placed on the timeline and is skipped.
                var sd = Dt(r, "start_date"); if (!sd.HasValue) continue;
                leaves.Add((Str(r, "emp_id"), sd.Value, Dt(r, "actual_return_date")));
            }
            // For each month-end, a leave counts when it started on or before that date and has no
            // actual return date or returned after it. Employee codes are matched
            // case-insensitively through byCode, so leaves of employees not loaded (deleted, or
            // outside the subsidiary) drop out. Codes are uppercased before Distinct, so
            // overlapping leaves of one person count once.
            o["onLeave"] = ends.Select(d => leaves.Where(l => l.Start <= d
                && (!l.Actual.HasValue || l.Actual.Value > d) && l.Item1 is var ec && byCode.TryGetValue(ec, out var ee) && IsEmployed(ee, d))
                .Select(l => l.Emp.ToUpperInvariant()).Distinct().Count()).ToArray();   // only people employed at that date
            // Exits in the selected year up to month n, grouped by termination type, with a blank
            // type as "Other". Each item is [type, count], largest first.
            o["sepTypes"] = emps.Where(e => e.Term.HasValue && e.Term.Value.Year == year && e.Term.Value.Month <= n)
                .GroupBy(e => e.TermType == "" ? "Other" : e.TermType)
                .Select(g => new object[] { g.Key, g.Count() }).OrderByDescending(x => (int)x[1]).ToList();

            // The lookups below are keyed by integer code. Rows whose code does not parse are
            // skipped.
            var nationalNames = new Dictionary<int, (string ar, string en, string cc)>();
            foreach (DataRow r in Q("SELECT code, aname, ename, country_code FROM nationalities").Rows)
            { var c = Int(r, "code"); if (c.HasValue) nationalNames[c.Value] = (Str(r, "aname"), Str(r, "ename"), Str(r, "country_code").ToUpperInvariant()); }
            var deptNames = new Dictionary<int, (string ar, string en)>();
            foreach (DataRow r in Q("SELECT code, aname, ename FROM departments").Rows)
            { var c = Int(r, "code"); if (c.HasValue) deptNames[c.Value] = (Str(r, "aname"), Str(r, "ename")); }
            bool hasJobCat = HasCol("job_titles", "job_category_id");
            var titles = new Dictionary<int, (string ar, string en, int? cat, bool lic)>();
            // Without job_category_id the shorter query is used. The cat and licence fields then
            // read as null and false, so categories collapse into one group and no licence section
            // is produced.
            foreach (DataRow r in Q(hasJobCat ? "SELECT code, aname, ename, job_category_id, requires_prof_license FROM job_titles" : "SELECT code, aname, ename FROM job_titles").Rows)
            { var c = Int(r, "code"); if (c.HasValue) titles[c.Value] = (Str(r, "aname"), Str(r, "ename"), Int(r, "job_category_id"), Bool(r, "requires_prof_license")); }
            var cats = new Dictionary<int, (string ar, string en)>();
            foreach (DataRow r in Q("SELECT code, aname, ename FROM job_categories").Rows)
            { var c = Int(r, "code"); if (c.HasValue) cats[c.Value] = (Str(r, "aname"), Str(r, "ename")); }

            // Label for groups whose key is missing or not found in a lookup, in the requested
            // language.
            string unk = lang == 0 ? "غير محدد" : "Not set";

            // people employed at the snapshot date — the same rule the headcount uses.
            var actives = emps.Where(e => IsEmployed(e, dSel)).ToList();

            // ---------- composition (snapshot) ----------
            o["nationalities"] = actives.GroupBy(e => e.Nat ?? 0)
                .Select(g => { var (ar_, en_, _) = g.Key != 0 && nationalNames.TryGetValue(g.Key, out var na) ? na : (unk, unk, ""); return new object[] { en_ != "" ? en_ : ar_, ar_ != "" ? ar_ : en_, g.Count() }; })
                .OrderByDescending(x => (int)x[2]).ToList();
            // Gender was uppercased on load, so "m" and "f" count here. Any other value, including
            // empty, counts as unset.
            o["gender"] = new {
                male = actives.Count(e => e.Gender == "M"),
                female = actives.Count(e => e.Gender == "F"),
                unset = actives.Count(e => e.Gender != "M" && e.Gender != "F") };

            // Age in whole years at the snapshot date. For birth 15 Jun 1990 and snapshot 31 May
            // 2024: 2024 − 1990 = 34, then 15 Jun 1990 is later than 31 May 1990, so the result is
            // 33.
            int Age(DateTime b) { int age = dSel.Year - b.Year; if (b.Date > dSel.AddYears(-age)) age--; return age; }
            // Only ages from 11 to 89 are kept, so implausible birth dates do not affect the bands
            // or the average.
            var ages = actives.Where(e => e.Birth.HasValue).Select(e => Age(e.Birth!.Value)).Where(a => a > 10 && a < 90).ToList();
            o["age"] = new object[] {
                new object[] { "<20", ages.Count(a => a < 20) }, new object[] { "20s", ages.Count(a => a >= 20 && a < 30) },
                new object[] { "30s", ages.Count(a => a >= 30 && a < 40) }, new object[] { "40s", ages.Count(a => a >= 40 && a < 50) },
                new object[] { "50s", ages.Count(a => a >= 50 && a < 60) }, new object[] { "60+", ages.Count(a => a >= 60) }
            };
            // Rounded to one decimal. Null when no usable birth date exists.
            o["avgAge"] = ages.Count > 0 ? (double?)Math.Round(ages.Average(), 1) : null;

            // Tenure in years using 365.25-day years. For example, 548 days is about 1.5 years,
            // which falls in the "1-3" band.
            var tenure = actives.Where(e => e.Hire.HasValue).Select(e => (dSel - e.Hire!.Value).TotalDays / 365.25).ToList();
            o["tenure"] = new object[] {
                new object[] { "<1", tenure.Count(t => t < 1) }, new object[] { "1-3", tenure.Count(t => t >= 1 && t < 3) },
                new object[] { "3-5", tenure.Count(t => t >= 3 && t < 5) }, new object[] { "5-10", tenure.Count(t => t >= 5 && t < 10) },
                new object[] { "10+", tenure.Count(t => t >= 10) }
            };
            o["avgTenure"] = tenure.Count > 0 ? (double?)Math.Round(tenure.Average(), 1) : null;

            // Same shape as nationalities: [English, Arabic, count], largest first. A null
            // department groups under key 0 with the "not set" label.
            o["depts"] = actives.GroupBy(e => e.Dept ?? 0)
                .Select(g => { var (ar_, en_) = g.Key != 0 && deptNames.TryGetValue(g.Key, out var d) ? d : (unk, unk); return new object[] { en_ != "" ? en_ : ar_, ar_ != "" ? ar_ : en_, g.Count() }; })
                .OrderByDescending(x => (int)x[2]).ToList();

            string cc = "";
            var sCr = Q("SELECT TOP 1 country_code FROM regional_settings");
            // The country code is uppercased so it matches the nationality codes, which were
            // uppercased on load.
            if (sCr.Rows.Count > 0) cc = Str(sCr.Rows[0], "country_code").ToUpperInvariant();
            // The nationals figure is added only when a country code is configured and at least
            // one nationality row carries it.
            if (cc != "" && nationalNames.Values.Any(v => v.cc == cc))
            {
                int nats = actives.Count(e => e.Nat.HasValue && nationalNames.TryGetValue(e.Nat.Value, out var x) && x.cc == cc);
                o["nationals"] = new { count = nats, country = cc };
            }
            // Groups people with a title by title id. Ids not in job_titles still form their own
            // group, with the "not set" labels.
            o["trades"] = actives.Where(e => e.Title.HasValue)
                .GroupBy(e => e.Title!.Value)
                .Select(g => { var (ar_, en_, cat_, _) = titles.TryGetValue(g.Key, out var t) ? t : (unk, unk, (int?)null, false);
                    // Zero salaries, including unparsable ones, are left out of the range.
                    var sal = g.Where(e => e.Salary > 0).Select(e => e.Salary).ToList();
                    // Item layout is [English, Arabic, count, category id or 0, min, max, average
                    // rounded to whole units]. The salary slots are null when nobody in the trade
                    // has a salary.
                    return new object[] { en_ != "" ? en_ : ar_, ar_ != "" ? ar_ : en_, g.Count(), cat_ ?? 0, sal.Count > 0 ? sal.Min() : (decimal?)null,
                        sal.Count > 0 ? sal.Max() : (decimal?)null, sal.Count > 0 ? Math.Round(sal.Average(), 0) : (decimal?)null }; })
                .OrderByDescending(x => (int)x[2]).ToList();
            // People in the snapshot workforce with no job title. They are missing from trades.
            o["noTitle"] = actives.Count(e => !e.Title.HasValue);

            // Salary ranges per trade can be switched off through the hr_dash_salary_range setting.
            bool showSalaryRange = true;
            // With no setting row the ranges stay on. Any stored value other than "0", including
            // an empty one, also keeps them on.
            var sr = Q("SELECT TOP 1 setting_value FROM system_settings WHERE setting_key = N'hr_dash_salary_range'");
            if (sr.Rows.Count > 0) showSalaryRange = Str(sr.Rows[0], "setting_value") != "0";
            o["showSalaryRange"] = showSalaryRange;
            // Clears slots 4–6 of each trade item in place. The pattern matches because trades was
            // built with ToList over object[].
            if (!showSalaryRange && o["trades"] is List<object[]> trd)
                foreach (var rec in trd) { rec[4] = null; rec[5] = null; rec[6] = null; }

            // The shape of the workforce only shows once people are grouped into
            // job categories (Professional / Skilled / Unskilled etc.).
            o["categories"] = actives.GroupBy(e => e.Title.HasValue && titles.TryGetValue(e.Title.Value, out var t2) ? t2.cat ?? 0 : 0)
                .Select(g => { var (ar_, en_) = g.Key != 0 && cats.TryGetValue(g.Key, out var c) ? c : (unk, unk);
                    // Item layout is [category id, English, Arabic, count]. Key 0 collects people
                    // with no title, an unknown title, or a title without a category.
                    return new object[] { g.Key, en_ != "" ? en_ : ar_, ar_ != "" ? ar_ : en_, g.Count() }; })
                .OrderByDescending(x => (int)x[3]).ToList();

            // Professional licences: only rendered when some trade actually requires one.
            var trades = actives.Where(e => e.Title.HasValue && titles.TryGetValue(e.Title.Value, out var t) && t.lic).ToList();
            // `trades` here holds the employed people whose job title requires a licence, not the
            // trade groups above.
            if (trades.Count > 0)
            {
                // Valid means a licence number is present and the expiry is either absent or on or
                // after the snapshot date.
                int withL = trades.Count(e => e.HasLicNo && (!e.LicExp.HasValue || e.LicExp.Value >= dSel));
                // Expiring is a subset of valid: expiry from the snapshot date through 60 days
                // after it, both ends included.
                int expL = trades.Count(e => e.HasLicNo && e.LicExp.HasValue && e.LicExp.Value >= dSel && e.LicExp.Value <= dSel.AddDays(60));
                o["license"] = new { total = trades.Count, valid = withL, expiring = expL };
            }

            // ---------- documents: renewal history ----------
            // A renewal row keeps the expiry date it replaced, so the expiry in force at
            // any past date can be rebuilt.
            var ren = new Dictionary<string, List<Renewal>>(StringComparer.OrdinalIgnoreCase);
            // Every renewal is kept in allRen as well, for the QID due/renewed series further
            // down.
            var allRen = new List<Renewal>();
            foreach (DataRow r in Q("SELECT emp_code, doc_type, old_expiry, renewed_date FROM employee_doc_renewals").Rows)
            {
                // A renewal without a renewal date cannot be placed in time and is dropped.
                var rd = Dt(r, "renewed_date"); if (!rd.HasValue) continue;
                // doc_type is uppercased so keys match the "QID", "PASSPORT", "HEALTH" and
                // "CONTRACT" names used below. Codes match case-insensitively through the
                // dictionary comparer.
                var x = new Renewal { Emp = Str(r, "emp_code"), Doc = Str(r, "doc_type").ToUpperInvariant(), Old = Dt(r, "old_expiry"), Renewed = rd.Value };
                allRen.Add(x);
                string key = x.Emp + "|" + x.Doc;
                if (!ren.TryGetValue(key, out var list)) ren[key] = list = new List<Renewal>();
                list.Add(x);
            }
            // Ascending renewal order is required: EffExpiry returns the first renewal after d,
            // which must be the earliest one.
            foreach (var list in ren.Values) list.Sort((a, b) => a.Renewed.CompareTo(b.Renewed));

            // Expiry in force at date d: the one replaced by the first renewal made after d, else the current one.
            DateTime? EffExpiry(Emp e, string doc, DateTime? current, DateTime d)
            {
                // Example: current QID expiry 1 Mar 2026, and one renewal on 10 Feb 2024 that
                // replaced 31 Jan 2024. At d = 31 Jan 2024 the renewal is still in the future, so
                // 31 Jan 2024 is returned, which counts as valid because it is not before d. At 29
                // Feb 2024 no renewal is after d, so 1 Mar 2026 is returned. A renewal dated d
                // itself counts as already done.
                if (ren.TryGetValue(e.Code + "|" + doc, out var list))
                    foreach (var x in list)
                        if (x.Renewed.Date > d) return x.Old;
                return current;
            }

            // Per month-end, among people employed then: document valid / expired / missing.
            // `openEnded` keeps a missing date on the valid side.
            object docBuckets(string doc, Func<Emp, DateTime?> cur, Func<Emp, bool>? openEnded = null)
            {
                // Three parallel series of length n, lined up with ends.
                var valid = new int[n]; var expired = new int[n]; var missing = new int[n];
                for (int i = 0; i < n; i++)
                {
                    var d = ends[i];
                    foreach (var e in emps)
                    {
                        // Only people employed at that month-end are classified, so each month's
                        // three counts add up to that month's headcount.
                        if (!IsEmployed(e, d)) continue;
                        var x = EffExpiry(e, doc, cur(e), d);
                        // A missing expiry counts as missing, unless openEnded says it belongs
                        // with the valid ones. An expiry equal to the month-end date is still
                        // valid.
                        if (!x.HasValue) { if (openEnded != null && openEnded(e)) valid[i]++; else missing[i]++; }
                        else if (x.Value >= d) valid[i]++;
                        else expired[i]++;
                    }
                }
                return new { valid, expired, missing };
            }

            // The doc names passed here must match the uppercased doc_type values in
            // employee_doc_renewals, or no renewal history applies.
            var docs = new Dictionary<string, object> {
                ["qid"] = docBuckets("QID", e => e.QidExp), ["passport"] = docBuckets("PASSPORT", e => e.PassExp),
                ["hcard"] = docBuckets("HEALTH", e => e.HcExp),
                // No contract end = permanent — it counts VALID when the contract has a start.
                ["contract"] = docBuckets("CONTRACT", e => e.ContractEnd, e => e.ContractStart.HasValue)
            };
            // Sponsorship per month-end; people who left stay under sponsorship until their visa is cancelled.
            var sponsored = new int[n]; var unsponsored = new int[n]; var uncancelled = new int[n];
            // For each month-end, employed people are split by whether they have a sponsor. A
            // sponsor id of 0 was turned into null on load.
            for (int i = 0; i < n; i++)
            {
                var d = ends[i];
                foreach (var e in emps)
                {
                    // Someone who has left counts as uncancelled while they have a sponsor and
                    // their visa has no cancel date or one after that month-end. UnknownExit
                    // employees have no Term and never count here.
                    if (IsEmployed(e, d)) { if (e.Sponsor.HasValue) sponsored[i]++; else unsponsored[i]++; }
                    else if (e.Term.HasValue && e.Term.Value <= d && e.Sponsor.HasValue && (!e.VisaCancel.HasValue || e.VisaCancel.Value > d))
                        uncancelled[i]++;
                }
            }
            docs["sponsor"] = new { sponsored, unsponsored, uncancelled };
            o["docs"] = docs;

            var spNames = new Dictionary<int, (string ar, string en)>();
            foreach (DataRow r in Q("SELECT code, aname, ename FROM sponsors").Rows)
            { var c = Int(r, "code"); if (c.HasValue) spNames[c.Value] = (Str(r, "aname"), Str(r, "ename")); }
            string noSpAr = "بدون كفيل", noSpEn = "No sponsor";
            // Snapshot workforce grouped by sponsor id, with key 0 for no sponsor.
            o["sponsors"] = actives.GroupBy(e => e.Sponsor ?? 0)
                .Select(g =>
                {
                    // Unknown sponsor ids are shown as "#" followed by the id, in both languages.
                    var (ar_, en_) = g.Key == 0 ? (noSpAr, noSpEn)
                        : spNames.TryGetValue(g.Key, out var s) ? s
                        : ("#" + g.Key.ToString(Inv), "#" + g.Key.ToString(Inv));
                    int valid = 0, expired = 0, missing = 0;
                    foreach (var e in g)
                    {
                        // QID status at the snapshot date, with renewals applied as in docBuckets.
                        var x = EffExpiry(e, "QID", e.QidExp, dSel);
                        if (!x.HasValue) missing++; else if (x.Value >= dSel) valid++; else expired++;
                    }
                    // Item layout is [English, Arabic, count, valid, expired, missing,
                    // isNoSponsor]. The flag puts the no-sponsor group last, and the rest are
                    // sorted by size.
                    return new object[] { en_ != "" ? en_ : ar_, ar_ != "" ? ar_ : en_, g.Count(), valid, expired, missing, g.Key == 0 };
                })
                .OrderBy(x => (bool)x[6] ? 1 : 0).ThenByDescending(x => (int)x[2]).ToList();

            // Added only when some employee has a type. Only the normalized values "Operative" and
            // "Staff" are counted; any other non-empty value falls in none of the three counts.
            if (actives.Any(e => e.EmpType != ""))
                o["employmentTypes"] = new {
                    operative = actives.Count(e => e.EmpType == "Operative"),
                    staff = actives.Count(e => e.EmpType == "Staff"),
                    unset = actives.Count(e => e.EmpType == "") };

            // Accommodation; locations are grouped case-insensitively and shown in their most common spelling.
            if (actives.Any(e => e.AccType != "" || e.AccLoc != ""))
                o["accommodation"] = new {
                    company = actives.Count(e => e.AccType == "Company"),
                    self = actives.Count(e => e.AccType == "Self"),
                    unset = actives.Count(e => e.AccType == ""),
                    locations = actives.Where(e => e.AccType != "Self")
                        .GroupBy(e => e.AccLoc.ToUpperInvariant())
                        .Select(g => new object[] { g.Key == "" ? "" : g.GroupBy(x => x.AccLoc).OrderByDescending(x => x.Count()).First().Key, g.Count(), g.Key == "" })
                        .OrderBy(x => (bool)x[2] ? 1 : 0).ThenByDescending(x => (int)x[1]).ToList() };

            // Location rows keep their project code, so a location can roll up into its project.
            var locInfo = new Dictionary<int, (string ar, string en, string project)>();
            foreach (DataRow r in Q("SELECT code, aname, ename, project_code FROM work_locations").Rows)
            { var c = Int(r, "code"); if (c.HasValue) locInfo[c.Value] = (Str(r, "aname"), Str(r, "ename"), Str(r, "project_code")); }
            var prjNames = new Dictionary<string, (string ar, string en)>(StringComparer.OrdinalIgnoreCase);
            // Project codes match case-insensitively.
            foreach (DataRow r in Q("SELECT code, aname, ename FROM projects").Rows)
            { var c = Str(r, "code"); if (c != "") prjNames[c] = (Str(r, "aname"), Str(r, "ename")); }
            // The project section is skipped entirely when work_locations returns no rows.
            if (locInfo.Count > 0)
            {
                string naAr = "غير مخصص", naEn = "Not assigned";
                // a work location tied to a project is counted under that project
                string SiteKey(Emp e)
                {
                    // Employees with no location, or one not found in work_locations, fall into
                    // the "not assigned" group.
                    if (!e.Loc.HasValue || !locInfo.TryGetValue(e.Loc.Value, out var l)) return "";
                    // The "P:" and "L:" prefixes keep project codes and location ids from
                    // colliding as group keys.
                    return l.project != "" ? "P:" + l.project : "L:" + e.Loc.Value.ToString(Inv);
                }
                o["projects"] = actives.GroupBy(e => SiteKey(e))
                    .Select(g =>
                    {
                        string ar_, en_;
                        if (g.Key == "") { ar_ = naAr; en_ = naEn; }
                        else if (g.Key.StartsWith("P:"))
                        {
                            var code = g.Key.Substring(2);
                            // An unknown project code, or a project with blank names, is labelled
                            // by its code. The English name falls back to the Arabic one.
                            if (prjNames.TryGetValue(code, out var p)) { ar_ = p.ar; en_ = p.en; } else ar_ = en_ = code;
                            if (ar_ == "") ar_ = code;
                            if (en_ == "") en_ = ar_;
                        }
                        else
                        {
                            // An "L:" key was built from a location id found in locInfo, so it
                            // parses back to an int that is present in the dictionary.
                            var l = locInfo[int.Parse(g.Key.Substring(2), Inv)];
                            ar_ = l.ar != "" ? l.ar : l.en;
                            en_ = l.en != "" ? l.en : ar_;
                        }
                        // Item layout is [English, Arabic, count, isUnassigned]. Unassigned is
                        // sorted last.
                        return new object[] { en_, ar_, g.Count(), g.Key == "" };
                    })
                    .OrderBy(x => (bool)x[3] ? 1 : 0).ThenByDescending(x => (int)x[2]).ToList();
            }

            {   // QID expiries of the snapshot workforce by year/month over six years.
                //   kNear — already expired at the snapshot date
                //   kFar  — beyond the window
                int fy = dSel.Year;
                // Six rows by twelve months: row 0 is the snapshot year and row 5 is five years
                // later.
                var jm = new int[6][]; for (int i = 0; i < jm.Length; i++) jm[i] = new int[12];
                int kN = 0, kF = 0;
                foreach (var e in actives)
                {
                    // Uses the QID expiry in force at the snapshot date, so renewals made after
                    // the snapshot are ignored. People without an expiry are skipped.
                    var d = EffExpiry(e, "QID", e.QidExp, dSel);
                    if (!d.HasValue) continue;
                    // Example: snapshot 31 May 2024 and expiry 10 Feb 2027 → jm[3][1]. An expiry
                    // in 2030 or later goes to kFar, and one before 31 May 2024 goes to kNear.
                    if (d.Value < dSel) kN++;
                    else if (d.Value.Year > fy + 5) kF++;
                    else jm[d.Value.Year - fy][d.Value.Month - 1]++;
                }
                // dueSeeded is the 0-based month of the snapshot.
                o["qidForecast"] = new
                {
                    years = Enumerable.Range(fy, jm.Length).ToArray(), months = jm,
                    kNear = kN, kFar = kF, dueSeeded = dSel.Month - 1
                };
            }
            // These two series always cover all twelve months of the selected year, not just the n
            // shown months.
            var qidDue = new int[12]; var qidRenewed = new int?[12];
            for (int m = 1; m <= 12; m++)
            {
                // Renewals whose replaced QID expiry fell in month m, limited to employees who
                // were loaded.
                var due = allRen.Where(x => x.Doc == "QID" && InMonth(x.Old, year, m) && byCode.ContainsKey(x.Emp)).ToList();
                // Adds people employed today whose current QID expiry falls in month m, meaning it
                // is still due. This test uses today, not the snapshot date.
                int ongoing = emps.Count(e => IsEmployed(e, today) && InMonth(e.QidExp, year, m));
                // Employees are counted once per month whatever the case of their code.
                qidDue[m - 1] = due.Select(x => x.Emp.ToUpperInvariant()).Distinct().Count() + ongoing;
                bool past = year < today.Year || (year == today.Year && m <= today.Month);
                // Renewed counts exist only for months up to the current one. Future months are
                // null, not zero.
                qidRenewed[m - 1] = past ? due.Select(x => x.Emp.ToUpperInvariant()).Distinct().Count() : (int?)null;
            }
            o["qidDue"] = qidDue; o["qidRenewed"] = qidRenewed;

            // ---------- documents: outstanding expiries today ----------
            var employedToday = emps.Where(e => IsEmployed(e, today)).ToList();
            // outstanding expiries per document, bucketed — for the drill-down
            var expiring = new Dictionary<string, int[]>();
            var actionList = new List<(DateTime d, object[] o)>();
            // Each entry pairs an output key with a reader for the current stored expiry; renewal
            // history is not used here. The licence reader yields null when there is no licence
            // number.
            foreach (var (Authority, it) in new (string, Func<Emp, DateTime?>)[] { ("qid", e => e.QidExp), ("passport", e => e.PassExp), ("hcard", e => e.HcExp), ("contract", e => e.ContractEnd), ("license", e => e.HasLicNo ? e.LicExp : null) })
            {
                var b = new int[4];   // expired, <=30d, <=60d, <=90d
                foreach (var e in employedToday)
                {
                    var xd = it(e); if (!xd.HasValue) continue;
                    // Days are truncated toward zero, so an expiry later on the same day gives 0.
                    // Today is a midnight date, so it is a whole-day difference.
                    var days = (int)((xd!.Value - today).TotalDays);
                    // Buckets are expired, 0–30, 31–60 and 61–90 days. Anything later than 90 days
                    // is counted nowhere.
                    if (days < 0) b[0]++; else if (days <= 30) b[1]++; else if (days <= 60) b[2]++; else if (days <= 90) b[3]++;
                    // Any document expired or due within 30 days becomes an action row: [code,
                    // name, document key, expiry date, days].
                    if (days <= 30)
                        actionList.Add((xd!.Value, new object[] { e.Code,
                            Pick(lang, e.NameAr, e.NameEn), Authority, xd!.Value.ToString("yyyy-MM-dd", Inv), days }));
                }
                // Each document key maps to its four bucket counts.
                expiring[Authority] = b;
            }
            o["expiring"] = expiring;
            // Soonest first, those expired more than 60 days ago last, at most 30 rows.
            o["actionList"] = actionList.OrderBy(x => Math.Abs((x.d - today).TotalDays) > 60 ? 1 : 0).ThenBy(x => x.d)
                .Take(30).Select(x => x.o).ToList();
            // The total before the 30-row cut, so the UI can show how many were left out.
            o["actionTotal"] = actionList.Count;
            // probation ending within the next 30 days
            o["probationEnding"] = employedToday.Count(e => e.Probation.HasValue && e.Probation.Value >= today && e.Probation.Value <= today.AddDays(30));

            // --- attendance: actual field reality behind the headcount ---
            {
                // a0 is 1 January. a1e is the first day after month n, used as an exclusive bound;
                // for n = 5 it is 1 June.
                var a0 = new DateTime(year, 1, 1).ToString("yyyy-MM-dd", Inv); var a1e = new DateTime(year, n, 1).AddMonths(1).ToString("yyyy-MM-dd", Inv);
                var aRows = Q($@"SELECT MONTH(a.attendance_date) AS m,
                                  SUM(CASE WHEN a.check_in IS NOT NULL OR a.status IN (N'Present', N'Late') THEN 1 ELSE 0 END) AS p,
                                  SUM(CASE WHEN a.status = N'Absent' THEN 1 ELSE 0 END) AS ab,
                                  SUM(CASE WHEN ISNULL(a.late_minutes, 0) > 0 THEN 1 ELSE 0 END) AS lt,
                                  SUM(ISNULL(a.late_minutes, 0)) AS ltm
                           FROM daily_attendance a{EmpJoin("a.emp_id")}
                           WHERE a.attendance_date >= '{a0}' AND a.attendance_date < '{a1e}'{subWhere}
                           GROUP BY MONTH(a.attendance_date)");
                var otRows = Q($@"SELECT MONTH(o.ot_date) AS m, SUM(ISNULL(o.total_hours, 0)) AS h, SUM(ISNULL(o.ot_amount, 0)) AS amt
                          FROM overtime_entries o{EmpJoin("o.emp_id")}
                          WHERE o.status = N'Approved' AND o.ot_date >= '{a0}' AND o.ot_date < '{a1e}'{NotDeleted("overtime_entries","o")}{subWhere}
                          GROUP BY MONTH(o.ot_date)");
                // Month-indexed arrays. Result rows whose month falls outside 1..n are ignored.
                var present = new int[n]; var absent = new int[n]; var late = new int[n];
                var otH = new decimal[n]; var otAmt = new decimal[n];
                // A row counts as present with a check-in or a Present/Late status. A row counts
                // as late whenever late_minutes is positive.
                foreach (DataRow r in aRows.Rows) { var m = Int(r, "m") ?? 0; if (m < 1 || m > n) continue; present[m - 1] = Int(r, "p") ?? 0; absent[m - 1] = Int(r, "ab") ?? 0; late[m - 1] = Int(r, "lt") ?? 0; }
                // Overtime hours are rounded to one decimal and amounts to whole units.
                foreach (DataRow r in otRows.Rows) { var m = Int(r, "m") ?? 0; if (m < 1 || m > n) continue; otH[m - 1] = Math.Round(Dec(r, "h"), 1); otAmt[m - 1] = Math.Round(Dec(r, "amt"), 0); }
                // The attendance block is added only when some attendance or overtime exists. The
                // rate is present ÷ (present + absent) as a percentage, for example 180 and 20
                // give 90.0. It is null for a month with neither.
                if (present.Sum() + absent.Sum() > 0 || otH.Sum() > 0)
                    o["att"] = new { present, absent, late, otHours = otH, otAmount = otAmt,
                        attendanceRate = Enumerable.Range(0, n).Select(i => present[i] + absent[i] > 0 ? (double?)Math.Round(100.0 * present[i] / (present[i] + absent[i]), 1) : null).ToArray() };
            }

            // ---------- payroll trend from processed payslips ----------
            {
                // soft-deleted payslips are excluded (NotDeleted)
                var py = Q($@"SELECT pp.pay_month AS m, SUM(ISNULL(ps.total_earnings, 0)) AS g, SUM(ISNULL(ps.net_salary, 0)) AS nt,
                                  SUM(ISNULL(ps.overtime_amount, 0)) AS ota, COUNT(DISTINCT ps.emp_id) AS c
                           FROM payslips ps JOIN pay_periods pp ON pp.code = ps.pay_period_id{EmpJoin("ps.emp_id")}
                           WHERE pp.pay_year = {year} AND pp.pay_month BETWEEN 1 AND {n}{NotDeleted("payslips","ps")}{subWhere}
                           GROUP BY pp.pay_month");
                // The pay block is added only when some payslip group came back.
                if (py.Rows.Count > 0)
                {
                    // Nullable arrays, so months without payslips stay null instead of showing 0.
                    var gross = new decimal?[n]; var net = new decimal?[n]; var cnt = new int?[n];
                    foreach (DataRow r in py.Rows)
                    { var m = Int(r, "m") ?? 0; if (m < 1 || m > n) continue; gross[m - 1] = Math.Round(Dec(r, "g"), 0); net[m - 1] = Math.Round(Dec(r, "nt"), 0); cnt[m - 1] = Int(r, "c"); }
                    string cur = "";
                    var sk = Q("SELECT TOP 1 currency_code FROM regional_settings");
                    // The currency code is read from regional settings, and is empty when no row
                    // exists.
                    if (sk.Rows.Count > 0) cur = Str(sk.Rows[0], "currency_code");
                    o["pay"] = new { gross, net, employees = cnt, currency = cur };
                }
            }

            // ---------- open vacancies: postings against hires ----------
            {
                // Postings are restricted to the period being viewed; a hire is attributed to the month of their hire date.
                var ts = new DateTime(year, 1, 1).ToString("yyyy-MM-dd", Inv);
                var te = new DateTime(year, n, 1).AddMonths(1).ToString("yyyy-MM-dd", Inv);
                var jp = Q($@"SELECT p.posting_date, ISNULL(p.vacancies, 1) AS v, p.dept_id FROM job_postings p
                             WHERE ISNULL(p.status, N'') NOT IN (N'Draft', N'Cancelled'){NotDeleted("job_postings","p")}
                               AND p.posting_date >= '{ts}' AND p.posting_date < '{te}'");

                // hires that came through recruitment (with a candidate code) in the period
                List<Emp> Hired() => emps.Where(e => e.CandidateCode != ""
                    && e.Hire.HasValue && e.Hire.Value.Year == year && e.Hire.Value.Month <= n).ToList();

                // The recruitment block is added only when postings exist in the period.
                if (jp.Rows.Count > 0)
                {
                    var pc = new int[n];
                    var shortByDept = new Dictionary<int, int>();
                    foreach (DataRow r in jp.Rows)
                    {
                        var pd = Dt(r, "posting_date"); if (!pd.HasValue) continue;
                        // A second check of the period after parsing the date in C#.
                        if (pd.Value.Year != year || pd.Value.Month > n) continue;
                        // A posting with no vacancy count adds one position.
                        var v = Int(r, "v") ?? 1; pc[pd.Value.Month - 1] += v;
                        // Postings with no department group under key 0.
                        var dk = Int(r, "dept_id") ?? 0;
                        shortByDept[dk] = (shortByDept.TryGetValue(dk, out var a0) ? a0 : 0) + v;
                    }
                    var pf = new int[n]; var hired = Hired();
                    // Filled counts recruited hires (those with a candidate code) by hire month,
                    // whether or not they match a posting.
                    foreach (var e in hired) pf[e.Hire!.Value.Month - 1]++;
                    var pl = new int[n]; int o2 = 0;
                    // Carries open positions from month to month and never lets the figure drop
                    // below zero. Example: posted [3,0,2] and filled [1,2,0] give 2, then 0, then
                    // 2.
                    for (int i = 0; i < n; i++) { o2 = Math.Max(0, o2 + pc[i] - pf[i]); pl[i] = o2; }

                    // Accepted offers whose candidate is not yet an employee still fill a posting.
                    var filledCodes = new HashSet<string>(emps.Where(e => e.CandidateCode != "").Select(e => e.CandidateCode), StringComparer.OrdinalIgnoreCase);
                    var selByDept = new Dictionary<int, int>();
                    var offRows = Q($@"SELECT o.candidate_id, o.department_id FROM job_offers o
                                       WHERE o.status = N'Accepted' AND ISNULL(o.offer_date, o.response_date) >= '{ts}' AND ISNULL(o.offer_date, o.response_date) < '{te}'{NotDeleted("job_offers","o")}");
                    foreach (DataRow r in offRows.Rows)
                    {
                        // Offers whose candidate is already an employee are skipped, so that
                        // person counts only through the hire.
                        if (filledCodes.Contains(Str(r, "candidate_id"))) continue;
                        var dk = Int(r, "department_id") ?? 0; selByDept[dk] = (selByDept.TryGetValue(dk, out var a1) ? a1 : 0) + 1;
                    }
                    // Recruited hires per department, with key 0 for none.
                    var onByDept = hired.GroupBy(e => e.Dept ?? 0).ToDictionary(g => g.Key, g => g.Count());
                    // Every department that appears in postings, hires or pending offers.
                    var ps = Enumerable.Distinct(shortByDept.Keys.Union(onByDept.Keys).Union(selByDept.Keys))
                        .Select(k =>
                        {
                            var (ar_, en_) = k != 0 && deptNames.TryGetValue(k, out var d) ? d : (unk, unk);
                            var posted = shortByDept.TryGetValue(k, out var a1) ? a1 : 0;
                            var on = onByDept.TryGetValue(k, out var a2) ? a2 : 0;
                            var offer = selByDept.TryGetValue(k, out var a3) ? a3 : 0;
                            // Item layout is [English, Arabic, posted, hired, offers, open]. Open
                            // is posted minus hired minus offers, floored at zero.
                            return new object[] { en_ != "" ? en_ : ar_, ar_ != "" ? ar_ : en_, posted, on, offer, Math.Max(0, posted - on - offer) };
                        })
                        .Where(x => (int)x[2] + (int)x[3] + (int)x[4] > 0)
                        .OrderByDescending(x => (int)x[2]).ToList();

                    // posted, filled and planned line up with the shown months. depts keeps only
                    // departments with some activity, sorted by positions posted.
                    o["rec"] = new { posted = pc, filled = pf, planned = pl, depts = ps };
                }
            }

            // Callers receive every section built above. Optional keys are simply missing when
            // their data was absent.
            return o;
        }
    }
}
