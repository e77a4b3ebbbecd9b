/*
 * Builds one month's raw attendance sheet per employee: it selects the employees in scope and
 * pages them, then loads month-wide lookups keyed by employee code and day (project share, daily
 * attendance, overtime, approved leave, remarks, latest leave). It then walks each employee day by
 * day to pick a cell code and count absences, leave and overtime. Result is filled in order:
 * period, then weekend weekdays, then holiday days, and EmployeeRestDays.Load needs those weekend
 * weekdays. WorkdayRule reuses the same weekend and holiday loading for other screens. The Txt,
 * Dec, Dt and Bit helpers turn nulls and bad values into "", 0, DateTime.MinValue and false, so
 * missing data falls through rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Work_Hub.Data;

namespace Work_Hub.Attendance.Attendance2
{
    /// <summary>
    /// Attendance 2.0 — يبنى كشف الحضور الشهرى الخام (نفس منطق شاشة الحضور القديمة) بدون أى منسق.
    /// الهدف: مطابقة أرقام الشاشة القديمة فى أعمدة الحالة والأيام والملاحظات.
    /// </summary>
    public static class AttendanceSheetBuilder
    {
        public const bool SickDeductsWorkDays = false;

        /// <summary>«يوم الراحة يحسب W» — الافتراضى معطل.</summary>
        public const string RestWKey = "sheet_rest_w";
        /// <summary>
        /// True only when the company setting, trimmed, is exactly "1"; a missing setting becomes
        /// "" and so gives false.
        /// </summary>
        public static bool RestAsW()
            => (Work_Hub.Services.GridColumnLayout.GetCompany(RestWKey) ?? "").Trim() == "1";

        /// <summary>عدد أيام شهر المرتبات.</summary>
        public const decimal PayrollMonthDays = 30m;

        /// <summary>
        /// The order of steps matters here. Auto overtime runs before overtime_entries is read, so
        /// its rows are included. Weekend weekdays are loaded before the rest map is built. The
        /// page window is cut before the lookup queries, so InClause can restrict them to that
        /// page.
        /// </summary>
        public static Result Build(Options o)
        {
            var res = new Result();
            // For a 29-day February, dim is 29, PeriodEnd is the 29th, and every per-day loop
            // below runs from 1 to 29.
            int dim = DateTime.DaysInMonth(o.Year, o.Month);
            res.DaysInMonth = dim;
            res.PeriodStart = new DateTime(o.Year, o.Month, 1);
            res.PeriodEnd = new DateTime(o.Year, o.Month, dim);
            // ds and de are written with the invariant culture as yyyy-MM-dd, so the date literals
            // in every query do not depend on the current UI culture or calendar.
            string ds = res.PeriodStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            string de = res.PeriodEnd.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Language 0 selects the Arabic name columns and labels; any other value gives
            // English.
            bool ar = o.Language == 0;

            // Callers can set SkipAutoOvertime to avoid running the processor over the whole
            // period.
            if (!o.SkipAutoOvertime)
            {
                AutoOvertimeProcessor.Run(res.PeriodStart, res.PeriodEnd);
            }

            string nameCol = ar ? "aname" : "ename";
            LoadWeekendDows(res);                  // أيام الإجازة من جدول الدوام الفعلى
            LoadHolidayDays(res, ds, de, ar);      // إجازات رسمية → الأيام نفسها يوم إجازة

            // الإجازة الأسبوعية من جدول الدوام: اليوم الفعلى لكل موظف بالشهر
            var restMap = EmployeeRestDays.Load(res.WeekendDows);

            // ---- نطاق الموظفين
            var sb = $@"
SELECT e.emp_code,
       ISNULL(e.ee_no, e.emp_code)                                   AS ee_no,
       ISNULL(e.emp_status, '')                                      AS emp_status,
       ISNULL(e.full_name_{(ar ? "ar" : "en")}, e.full_name_en)       AS emp_name,
       ISNULL(j.{nameCol}, '')                                       AS designation,
       ISNULL(d.{nameCol}, '')                                       AS department,
       ISNULL(w.{nameCol}, '')                                       AS work_location,
       e.work_location_id                                            AS wl_code,
       e.termination_date, e.hire_date
  FROM employees e
  LEFT JOIN job_titles     j ON e.job_title_id      = j.code
  LEFT JOIN departments    d ON e.dept_id           = d.code
  LEFT JOIN work_locations w ON e.work_location_id  = w.code
 WHERE 1 = 1";
            // Even when inactive employees are excluded, an employee whose termination date is on
            // or after the first of the month still gets a row, so someone leaving mid-month
            // appears.
            if (!o.IncludeInactive)
                sb += $" AND (e.is_active = 1 OR (e.termination_date IS NOT NULL AND e.termination_date >= '{ds}'))";
            // A DeptCode of zero or below means no department filter.
            if (o.DeptCode > 0)
                sb += $" AND e.dept_id = {o.DeptCode} AND e.dept_id IS NOT NULL";
            // "All", in any letter case, disables the subsidiary filter; any other value must
            // match subsidiary_id.
            if (!string.Equals(o.Subsidiary, "All", StringComparison.OrdinalIgnoreCase))
                sb += $" AND e.subsidiary_id = N'{DatabaseHelper.SafeString(o.Subsidiary)}' AND e.subsidiary_id IS NOT NULL";
            // A non-blank EmpCode narrows the sheet to that single employee.
            if (!string.IsNullOrWhiteSpace(o.EmpCode))
                sb += $" AND e.emp_code = N'{DatabaseHelper.SafeString(o.EmpCode.Trim())}'";
            // Numeric ee_no values sort as numbers. Non-numeric ones give NULL from TRY_CONVERT,
            // which SQL Server sorts first in ascending order, and emp_code breaks ties.
            sb += " ORDER BY TRY_CONVERT(INT, ISNULL(e.ee_no, e.emp_code)), e.emp_code";

            var dt = SafeQuery(sb);
            // TotalEmployees counts every matching employee before paging, so a caller can size
            // its pages.
            res.TotalEmployees = dt.Rows.Count;

            var allRows = dt.Rows.Cast<DataRow>().ToList();
            // Example: Skip 50 and Take 25 keep rows 51 to 75. Take 0 keeps everything after Skip.
            var window = allRows.Skip(o.Skip).ToList();
            if (o.Take > 0) window = window.Take(o.Take).ToList();

            // حصر الاستعلامات فى موظفى الصفحة الحالية عند تحديد حجم الصفحة
            string inList = "";
            // The IN list is built only when paging is active. With Take 0, or an empty window,
            // inList stays "" and the lookups read the whole month for all employees.
            if (o.Take > 0 && window.Count > 0)
                inList = string.Join(",", window.Select(x => "N'" + DatabaseHelper.SafeString(Txt(x["emp_code"])) + "'").Distinct());
            // This returns " AND col IN (...)" for the given column, or nothing when no list was
            // built.
            string InClause(string col) => inList.Length > 0 ? $" AND {col} IN ({inList})" : "";

            // ---- شريط المشروع: نصيب المشروع من كل يوم + الموظفون المشمولون
            HashSet<int> projLocs = null;
            HashSet<string> projEmps = null;
            // Assignment-based project days are used only when a project code is given and
            // ProjectDaySource.ByAssignment() reports true. When present, they replace the
            // location-based share below.
            Work_Hub.Services.AssignRanges projDays =
                !string.IsNullOrWhiteSpace(o.ProjectCode) && Work_Hub.Services.ProjectDaySource.ByAssignment()
                    ? Work_Hub.Services.ProjectDaySource.Load(o.ProjectCode)
                    : null;
            // For each employee, maps day of month to the fraction of that day spent on the
            // project and whether the day ended at a project location.
            var projShare = new Dictionary<string, Dictionary<int, (double share, bool proj)>>(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrWhiteSpace(o.ProjectCode))
            {
                projLocs = new HashSet<int>();
                projEmps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Location codes that do not parse as integers are left out of projLocs.
                var locRows = SafeQuery($"SELECT code FROM work_locations WHERE project_code = N'{DatabaseHelper.SafeString(o.ProjectCode)}' AND code IS NOT NULL");
                foreach (DataRow r in locRows.Rows)
                {
                    if (int.TryParse(Txt(r["code"]), out int lc)) projLocs.Add(lc);
                }

                // تنقّلات الموظف بين المواقع خلال اليوم ⇒ نصيب المشروع بقدر الوقت فى مواقعه
                var siteMoves = SiteMoves.Load(res.PeriodStart, res.PeriodEnd);

                // Only days with a check-in count toward project share; days without a check-in
                // get no entry at all.
                var attRows = SafeQuery($@"SELECT emp_id, attendance_date, check_in, check_out, check_in_location_id, check_out_location_id
                         FROM daily_attendance
                        WHERE attendance_date BETWEEN '{ds}' AND '{de}' AND check_in IS NOT NULL{InClause("emp_id")}");
                foreach (DataRow r in attRows.Rows)
                {
                    string emp = Txt(r["emp_id"]);
                    if (emp.Length == 0) continue;
                    DateTime day = Dt(r["attendance_date"]);
                    // Dt returns MinValue for null or unparsable dates, so such rows are skipped.
                    if (day == DateTime.MinValue) continue;

                    int? inLoc = int.TryParse(Txt(r["check_in_location_id"]), out int a1) ? a1 : (int?)null;
                    int? outLoc = int.TryParse(Txt(r["check_out_location_id"]), out int a2) ? a2 : (int?)null;
                    DateTime? ci = Dt(r["check_in"]) == DateTime.MinValue ? (DateTime?)null : Dt(r["check_in"]);
                    DateTime? co = Dt(r["check_out"]) == DateTime.MinValue ? (DateTime?)null : Dt(r["check_out"]);

                    double? dayShare = null;
                    // The check-out location is preferred as the day's location, falling back to
                    // the check-in location.
                    int? dayLoc = outLoc ?? inLoc;
                    // When the employee moved between sites that day, the share is the fraction of
                    // segment time spent at project locations. The last segment's site then
                    // becomes the day's location.
                    if (siteMoves.TryGetValue(SiteMoves.Key(emp, day), out var mv))
                    {
                        var segs = SiteMoves.BuildSegments(ci, co, null, "", mv);
                        dayShare = SiteMoves.Share(segs, id => id.HasValue && projLocs.Contains(id.Value));
                        if (segs.Count > 0) dayLoc = segs[segs.Count - 1].SiteId ?? dayLoc;
                    }
                    // Without recorded moves the share is all or nothing by check-in location.
                    // Example: check in at a project site and check out elsewhere gives share 1.0
                    // but proj false, because dayLoc is the check-out site.
                    double share = dayShare ?? (inLoc.HasValue && projLocs.Contains(inLoc.Value) ? 1.0 : 0.0);
                    bool proj = dayLoc.HasValue && projLocs.Contains(dayLoc.Value);
                    // تكليف المشروع الفعّال لليوم يغلب موقع البصمة
                    if (projDays != null)
                    {
                        bool eff = projDays.Covers(emp, o.ProjectCode, day);
                        share = eff ? 1.0 : 0.0;   // يوم المشروع = يوم عمل كامل
                        proj = eff;
                    }
                    if (!projShare.TryGetValue(emp, out var pd))
                    {
                        projShare[emp] = pd = new Dictionary<int, (double, bool)>();
                    }
                    // Entries are keyed by day of month, so a later row for the same employee and
                    // day replaces an earlier one.
                    pd[day.Day] = (share, proj);
                    // projEmps gathers everyone with a positive share on any day; the employee
                    // filter later keeps them even when their home location is outside the
                    // project.
                    if (share > 0) projEmps.Add(emp);
                }
            }

            // ---- «الشهر الجزئى بالأيام الفعلية» من الإعدادات الإقليمية
            bool ho = false;
            try
            {
                // This reads the newest regional_settings row and accepts 1 or true as enabled. No
                // row, or any error, leaves the partial-month rule off.
                var hoDt = SafeQuery(
                    @"SELECT TOP 1 CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), partial_month_actual_days)), '0') IN ('1','true') THEN 1 ELSE 0 END AS v
                                        FROM regional_settings ORDER BY Id DESC");
                ho = hoDt.Rows.Count > 0 && Convert.ToInt32(hoDt.Rows[0]["v"]) == 1;
            }
            catch { ho = false; }

            bool restEnabled = Work_Hub.Services.RestBetweenAbsences.Enabled();
            bool restAsW = RestAsW();

            // ---- سجلات الحضور اليومية: الحالة + الساعات + الشكل لكل يوم
            var manual = new Dictionary<string, Dictionary<int, (string status, decimal wh, string shape)>>(StringComparer.OrdinalIgnoreCase);
            // This loads every daily_attendance row in the month, including those without a
            // check-in, keyed by employee and day. A later row for the same day overwrites an
            // earlier one.
            var attLog = SafeQuery($@"SELECT emp_id, DAY(attendance_date) AS d, ISNULL(status,'') AS status,
                          ISNULL(work_hours,0) AS work_hours, check_in, check_out,
                          ISNULL(manual_reason,'') AS manual_reason
                     FROM daily_attendance
                    WHERE attendance_date BETWEEN '{ds}' AND '{de}'{InClause("emp_id")}");
            foreach (DataRow r in attLog.Rows)
            {
                string e = Txt(r["emp_id"]);
                if (e.Length == 0) continue;
                decimal wh = Dec(r["work_hours"]);
                // ساعات غير مسجّلة ⇒ تُحسب من وقتى الحضور والانصراف
                if (wh <= 0)
                {
                    // Example: check-in 08:00 and check-out 16:30 give 8.5 hours. A missing time,
                    // or a check-out not after the check-in, leaves the hours at 0.
                    DateTime ci = Dt(r["check_in"]), co = Dt(r["check_out"]);
                    if (ci != DateTime.MinValue && co != DateTime.MinValue && co > ci)
                        wh = Math.Round((decimal)(co - ci).TotalHours, 2);
                }
                // الشكل المسجّل يدوياً بصيغة SHEET:*
                string shape = "";
                string rw = Txt(r["manual_reason"]);
                // The Length > 6 check requires text after the prefix. Example: "SHEET: s" becomes
                // shape "S".
                if (rw.StartsWith("SHEET:", StringComparison.OrdinalIgnoreCase) && rw.Length > 6)
                    shape = rw.Substring(6).Trim().ToUpperInvariant();
                if (!manual.TryGetValue(e, out var md))
                {
                    manual[e] = md = new Dictionary<int, (string, decimal, string)>();
                }
                md[Convert.ToInt32(r["d"])] = (Txt(r["status"]), wh, shape);
            }

            // ---- ساعات الإضافى: عادى / عطلة
            var otByDay = new Dictionary<string, Dictionary<int, (decimal normal, decimal holiday)>>(StringComparer.OrdinalIgnoreCase);
            // Rejected rows, rows flagged deleted, and auto or processing-page overtime are left
            // out. The auto rows are dropped only when ManualOtExistsSql finds manual overtime for
            // the same employee and date.
            var otRows = SafeQuery($@"SELECT emp_id, DAY(ot_date) AS d, ISNULL(total_hours,0) AS hrs, ISNULL(ot_type,'') AS ot_type, ot_date
                     FROM overtime_entries
                    -- ot_date نوعه DATETIME لا DATE: BETWEEN إلى '{de}' تعنى منتصف ليل
                    -- آخر يوم، فأى صفّ يحمل وقتاً فى ذلك اليوم يسقط من الشهر بلا أثر.
                    WHERE ot_date >= '{ds}' AND ot_date < DATEADD(DAY, 1, '{de}'){InClause("emp_id")}
                      AND ISNULL(status,'') <> 'Rejected'
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                      -- #82: إضافى المعالجة/التلقائى لا يُجمع مع إضافى يدوى لنفس اليوم — اليدوى يلغيه
                      AND NOT ((reason LIKE N'%معالجة تلقائية%' OR reason LIKE N'Auto-processed%' OR reason LIKE N'ترحيل من شاشة المعالجة%' OR reason LIKE N'Posted from processing page%')
                               AND {AttendanceProcessingPage.ManualOtExistsSql("overtime_entries.emp_id", "CAST(overtime_entries.ot_date AS DATE)")})");
            foreach (DataRow r in otRows.Rows)
            {
                string e = Txt(r["emp_id"]);
                if (e.Length == 0) continue;
                int day = Convert.ToInt32(r["d"]);
                decimal rawHrs = Dec(r["hrs"]);
                // Zero or negative hours are ignored, so they never create an empty entry for the
                // day.
                if (rawHrs <= 0) continue;    // معدومة/سالبة ليست إضافىّاً
                DateTime d = new DateTime(o.Year, o.Month, day);
                // Hours count as holiday overtime when the day is the employee's rest day, a
                // public holiday, or the entry's type is Holiday; otherwise they count as normal.
                bool fri = restMap.IsRest(e, d) || res.HolidayDays.Contains(day) ||
                           Txt(r["ot_type"]).Equals("Holiday", StringComparison.OrdinalIgnoreCase);
                if (!otByDay.TryGetValue(e, out var od))
                {
                    otByDay[e] = od = new Dictionary<int, (decimal, decimal)>();
                }
                // On the first entry for a day, TryGetValue leaves cur as (0, 0). Entries then add
                // up. Example: 1.5 h and 2 h on a workday give normal 3.5.
                od.TryGetValue(day, out var cur);
                otByDay[e][day] = fri ? (cur.normal, cur.holiday + rawHrs) : (cur.normal + rawHrs, cur.holiday);
            }

            // ---- الإجازات المعتمدة: رمز + أيام كل إجازة داخل الشهر
            var leaveDays = new Dictionary<string, Dictionary<int, string>>(StringComparer.OrdinalIgnoreCase);
            // This reads approved or taken leave that overlaps the month; both start and end dates
            // are required here.
            var lrRows = SafeQuery($@"SELECT lr.emp_id, lr.start_date, lr.end_date,
                          ISNULL(lt.ename, '') AS lt_en, ISNULL(lt.aname, '') AS lt_ar
                     FROM leave_requests lr
                     LEFT JOIN leave_types lt ON lr.leave_type_id = lt.code
                    WHERE ISNULL(lr.status,'') IN ('Approved','Taken')
                      AND lr.start_date IS NOT NULL AND lr.end_date IS NOT NULL
                      AND lr.start_date <= '{de}' AND lr.end_date >= '{ds}'{InClause("lr.emp_id")}");
            foreach (DataRow r in lrRows.Rows)
            {
                string emp = Txt(r["emp_id"]);
                if (emp.Length == 0) continue;
                DateTime from = Dt(r["start_date"]), to = Dt(r["end_date"]);
                if (from == DateTime.MinValue || to == DateTime.MinValue) continue;
                // The leave symbol comes from the leave type names: S, E or V.
                string sym = LeaveSymbol(Txt(r["lt_en"]), Txt(r["lt_ar"]));
                if (!leaveDays.TryGetValue(emp, out var md))
                {
                    leaveDays[emp] = md = new Dictionary<int, string>();
                }
                for (DateTime d = from.Date; d <= to.Date; d = d.AddDays(1))
                {
                    // Leave days outside the month are dropped. When leaves overlap, the later
                    // row's symbol wins for the shared days.
                    if (d < res.PeriodStart || d > res.PeriodEnd) continue;
                    md[d.Day] = sym;
                }
            }

            // ---- ملاحظات الموظفين: يدوية/متجاوزة أو آخر سبب إجازة
            var overrides = new Dictionary<string, (string text, bool overridden)>(StringComparer.OrdinalIgnoreCase);
            var remRows = SafeQuery($@"SELECT emp_code, ISNULL(remark_text,'') AS remark_text, ISNULL(is_overridden,0) AS is_overridden
                     FROM attendance_remarks
                    WHERE period_year = {o.Year} AND period_month = {o.Month}{InClause("emp_code")}
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
            foreach (DataRow r in remRows.Rows)
            {
                string e = Txt(r["emp_code"]);
                // When an employee has several remark rows, the last one read wins.
                if (e.Length > 0) overrides[e] = (Txt(r["remark_text"]), Bit(r["is_overridden"]));
            }

            // This holds the leave with the latest start date per employee. Rows come ordered by
            // start date descending, and only the first one for each employee is kept. Unlike the
            // query above, a missing end_date is treated as the start date.
            var autoLeave = new Dictionary<string, (DateTime start, DateTime actualReturn, string symbol)>(StringComparer.OrdinalIgnoreCase);
            var autoRows = SafeQuery($@"SELECT lr.emp_id, lr.start_date, lr.actual_return_date,
                          ISNULL(lt.ename,'') AS lt_en, ISNULL(lt.aname,'') AS lt_ar
                     FROM leave_requests lr
                     LEFT JOIN leave_types lt ON lr.leave_type_id = lt.code
                    WHERE ISNULL(lr.status,'') IN ('Approved','Taken')
                      AND lr.start_date IS NOT NULL
                      AND lr.start_date <= '{de}' AND ISNULL(lr.end_date, lr.start_date) >= '{ds}'{InClause("lr.emp_id")}
                    ORDER BY lr.emp_id, lr.start_date DESC");
            foreach (DataRow r in autoRows.Rows)
            {
                string emp = Txt(r["emp_id"]);
                if (emp.Length == 0 || autoLeave.ContainsKey(emp)) continue;
                autoLeave[emp] = (Dt(r["start_date"]), Dt(r["actual_return_date"]), LeaveSymbol(Txt(r["lt_en"]), Txt(r["lt_ar"])));
            }

            // Serial numbers continue from Skip, so numbering runs across pages. Example: Skip 50
            // makes the first Sn 51.
            int serial = o.Skip;
            int done = 0, total = window.Count;
            foreach (var employee in window)
            {
                // Progress is reported every 25 employees and once at the end. Exceptions thrown
                // by the callback are swallowed so they cannot stop the build.
                if (o.Progress != null && (++done % 25 == 0 || done == total))
                {
                    try { o.Progress(done, total); } catch { }
                }
                string emp = Txt(employee["emp_code"]);
                if (emp.Length == 0) continue;

                // In project mode an employee is kept in any of three cases: assigned to the
                // project within the period (assignment source), with a home location on the
                // project (location source), or with a positive share on some day. Anyone else is
                // skipped.
                if (projLocs != null
                    && !(projDays != null ? projDays.AnyIn(emp, o.ProjectCode, res.PeriodStart, res.PeriodEnd)
                        : (int.TryParse(Txt(employee["wl_code"]), out int lw) && projLocs.Contains(lw)))
                    && !projEmps.Contains(emp))
                    continue;

                projShare.TryGetValue(emp, out var psMap);

                string rawStatus = Txt(employee["emp_status"]);
                // الشهر المكتمل: حالة الإجازة المحفوظة لا تسبق أيام الشهر،
                // ومن انتهت خدمته بعد الشهر يظهر على رأس العمل.
                bool monthIsComplete = res.PeriodEnd.Date < DateTime.Today;
                string empStatus = rawStatus;
                if (monthIsComplete)
                {
                    string rs = rawStatus.Trim().ToLowerInvariant();
                    bool onLeaveMarker = rs == "onleave" || rs == "vacation" || rs == "emergency";
                    bool resigned = rs == "resigned" || rs == "resignation" || rs == "terminated";
                    if (onLeaveMarker) empStatus = "Active";
                    DateTime termination = Dt(employee["termination_date"]);
                    // A resigned or terminated employee whose termination falls after this month
                    // is shown as Active for it.
                    if (resigned && termination != DateTime.MinValue && termination.Date > res.PeriodEnd.Date)
                        empStatus = "Active";
                }
                // The status label is provisional; for complete months it may be replaced after
                // the day loop.
                var row = new AttendanceSheetRow
                {
                    Sn = ++serial,
                    EeNo = Txt(employee["ee_no"]),
                    EmpCode = emp,
                    EmpStatus = StatusLabel(empStatus, ar),
                    EmpName = Txt(employee["emp_name"]),
                    Designation = Txt(employee["designation"]),
                    Department = Txt(employee["department"]),
                    WorkLocation = Txt(employee["work_location"])
                };

                manual.TryGetValue(emp, out var empManual);
                otByDay.TryGetValue(emp, out var empOt);
                leaveDays.TryGetValue(emp, out var empLeave);
                DateTime hire = Dt(employee["hire_date"]);
                DateTime term = Dt(employee["termination_date"]);

                for (int day = 1; day <= dim; day++)
                {
                    var d = new DateTime(o.Year, o.Month, day);
                    // A day is a holiday if it is this employee's own rest day or a public
                    // holiday.
                    bool holiday = restMap.IsRest(emp, d) || res.HolidayDays.Contains(day);
                    // Service includes both the hire day and the termination day. A missing hire
                    // or termination date leaves that side open.
                    bool inService = (hire == DateTime.MinValue || d.Date >= hire.Date)
                                     && (term == DateTime.MinValue || d.Date <= term.Date);
                    bool hasShare = psMap != null && psMap.TryGetValue(day, out _);
                    // zeroFlex marks days that have a project record but no project share; they
                    // show a dash instead of a status.
                    bool zeroFlex = hasShare && psMap[day].share <= 0;

                    // Overtime is shown and totalled unless the day has a project record whose
                    // final location is off the project.
                    if ((!hasShare || psMap[day].proj)
                        && empOt != null && empOt.TryGetValue(day, out var otDay))
                    {
                        if (otDay.normal > 0) row.OtNormal[day] = Num(otDay.normal);
                        if (otDay.holiday > 0) row.OtHoliday[day] = Num(otDay.holiday);
                        row.NormalDayOt += otDay.normal;
                        row.HolidayFridayOt += otDay.holiday;
                    }
                    row.InService[day] = inService;
                    // Cell priority, in order: out of service is blank, zero project share is a
                    // dash, then approved leave unless hours were recorded, then the daily
                    // attendance record, then holiday blank, then absence.
                    if (!inService)
                    {
                        row.Work[day] = "";
                    }
                    else if (zeroFlex)
                    {
                        row.Work[day] = "—";                 // يوم خارج المشروع
                    }
                    // الساعات المسجّلة تغلب الإجازة
                    else if (!(empManual != null && empManual.TryGetValue(day, out var pm) && pm.wh > 0)
                        && empLeave != null && empLeave.TryGetValue(day, out var lvSym))
                    {
                        // Only S counts as sick; E and V both count into VacEmergDays.
                        row.Work[day] = lvSym;
                        if (lvSym == "S") row.SickDays++; else row.VacEmergDays++;
                    }
                    else if (empManual != null && empManual.TryGetValue(day, out var man))
                    {
                        string st = man.status;
                        // Recorded hours take priority over the status text.
                        if (man.wh > 0)
                        {
                            // الساعات بنسبة نصيب المشروع من اليوم
                            decimal eff = man.wh;
                            // The hours are scaled by project share. Example: 8 h with share 0.5
                            // shows 4.
                            if (hasShare && psMap[day].share < 1)
                                eff = Math.Round(man.wh * (decimal)psMap[day].share, 2);
                            row.Work[day] = Num(eff);
                        }
                        else switch (st)
                        {
                            case "Absent":
                                // An Absent record on a rest day or public holiday shows blank and
                                // is not counted.
                                if (holiday) { row.Work[day] = ""; break; }
                                row.Work[day] = "A"; row.AbsentDays++; break;
                            case "OnLeave":
                                // OnLeave uses the SHEET shape: S counts as sick, T is shown
                                // without counting, E and anything else count as vacation or
                                // emergency.
                                if (man.shape == "S") { row.Work[day] = "S"; row.SickDays++; break; }
                                if (man.shape == "T") { row.Work[day] = "T"; break; }
                                if (man.shape == "E") { row.Work[day] = "E"; row.VacEmergDays++; break; }
                                row.Work[day] = "V"; row.VacEmergDays++; break;
                            case "Holiday":
                                row.Work[day] = ""; break;   // عطلة مسجّلة = عطلة رسمية
                            case "":
                                // A record with no status behaves like no record: a past working
                                // day becomes A, while today and future days stay blank.
                                row.Work[day] = holiday ? "" : d.Date < DateTime.Today ? "A" : "";
                                if (row.Work[day] == "A") row.AbsentDays++;
                                break;
                            default:
                                // Any other status with zero hours shows P and adds to no counter.
                                row.Work[day] = "P"; break;
                        }
                    }
                    else if (holiday)
                    {
                        row.Work[day] = "";
                    }
                    else
                    {
                        // A working day with no record counts as absent only once it has passed.
                        row.Work[day] = d.Date < DateTime.Today ? "A" : "";
                        if (row.Work[day] == "A") row.AbsentDays++;
                    }
                }

                // يوم الراحة الفارغ يظهر W عند تفعيل الإعداد
                if (restAsW)
                    for (int day = 1; day <= dim; day++)
                        if (row.InService[day] && string.IsNullOrEmpty(row.Work[day])
                            && !res.HolidayDays.Contains(day)
                            && restMap.IsRest(emp, new DateTime(o.Year, o.Month, day)))
                            row.Work[day] = "W";

                // الراحة/العطلة بين غيابين تُحسب غياباً
                if (restEnabled)
                {
                    // once marks in-service rest or holiday cells that are still blank or W, and
                    // relabels them W (rest setting on, not a public holiday) or H. It needs dim +
                    // 1 slots because days index from 1.
                    var once = new bool[dim + 1];
                    for (int day = 1; day <= dim; day++)
                    {
                        var d = new DateTime(o.Year, o.Month, day);
                        once[day] = row.InService[day] && ((row.Work[day] ?? "").Length == 0 || row.Work[day] == "W")
                                    && (restMap.IsRest(emp, d) || res.HolidayDays.Contains(day));
                        if (!once[day]) continue;
                        row.Work[day] = restAsW && !res.HolidayDays.Contains(day) ? "W" : "H";
                    }
                    for (int day = 1; day <= dim; day++)
                    {
                        // Example: A on Thursday, Friday rest, A on Saturday adds one absence.
                        // With Friday and Saturday both rest between two A days, each rest day is
                        // bracketed, so two are added. Today and future days are never counted.
                        if (!once[day] || new DateTime(o.Year, o.Month, day) >= DateTime.Today) continue;
                        int bef = day - 1; while (bef >= 1 && once[bef]) bef--;
                        int aft = day + 1; while (aft <= dim && once[aft]) aft++;
                        if (bef >= 1 && aft <= dim && row.Work[bef] == "A" && row.Work[aft] == "A")
                            row.AbsentDays++;
                    }
                }

                // الشهر المكتمل: آخر إجازة فى الشهر هى الحالة المعروضة
                if (monthIsComplete)
                {
                    // This scans backward from the month end for the last in-service day that is
                    // not blank, H or W.
                    string lastState = "";
                    for (int day = dim; day >= 1; day--)
                    {
                        if (!row.InService[day]) continue;
                        string w0 = row.Work[day] ?? "";
                        if (w0.Length == 0 || w0 == "H" || w0 == "W") continue;
                        lastState = w0;
                        break;
                    }

                    // A final V, E or S sets the status to that leave type. Any other final mark
                    // (A, P, hours, T, dash) turns a leave-type status into Active. With no mark
                    // at all, the status is left as it was.
                    string mapped = lastState == "V" ? "Vacation" : lastState == "E" ? "Emergency" : lastState == "S" ? "Sick" : "";
                    if (mapped.Length > 0) row.EmpStatus = StatusLabel(mapped, ar);
                    else if (lastState.Length > 0)
                    {
                        var rs = empStatus.Trim().ToLowerInvariant();
                        if (rs == "onleave" || rs == "vacation" || rs == "emergency" || rs == "sick")
                            row.EmpStatus = StatusLabel("Active", ar);
                    }
                }

                // أيام العمل = 30 − (الغياب + الإجازات والطوارئ)
                decimal lost = row.AbsentDays + row.VacEmergDays;
                // The base count is 30 payroll days minus absences and vacation or emergency days,
                // floored at 0. Example: 2 absent and 3 vacation give 25, even in a 31-day month.
                row.TotalWorkDays = Math.Max(0m, PayrollMonthDays - lost);
                int inServiceDays = 0;
                for (int day = 1; day <= dim; day++)
                    if (row.InService[day]) inServiceDays++;
                // The month counts as partial when service does not cover every day, or when leave
                // covers the first or last day.
                bool leaveAtStart = row.InService[1] && IsVacationOrEmergency(row.Work[1]);
                bool leaveAtEnd = row.InService[dim] && IsVacationOrEmergency(row.Work[dim]);
                bool hiredInMonth = hire != DateTime.MinValue && hire.Date > new DateTime(o.Year, o.Month, 1);
                // In a partial month the count comes from in-service days instead. Example: hired
                // on the 11th of a 31-day month with 1 absence gives 21 − 1 = 20. The cap is 30
                // unless the regional rule is on and the employee was hired this month or was on
                // leave on day 1, in which case the cap is the month's length.
                if (inServiceDays < dim || leaveAtStart || leaveAtEnd)
                {
                    int cap = ho && (hiredInMonth || leaveAtStart) ? dim : 30;
                    row.TotalWorkDays = Math.Min(cap, Math.Max(0m, inServiceDays - lost));
                }
                // شريط المشروع: أيام العمل = مجموع نصيب المشروع من الأيام
                if (projLocs != null)
                {
                    // In project mode the total is replaced by the sum of positive daily shares,
                    // ignoring absences. Example: shares of 1.0, 1.0 and 0.5 give 2.5.
                    row.TotalWorkDays = Math.Round((decimal)(psMap != null
                        ? psMap.Values.Where(v => v.share > 0).Sum(v => v.share)
                        : 0d), 2);
                }

                var leave = autoLeave.TryGetValue(emp, out var lv) ? ((DateTime, DateTime, string)?)lv : null;
                string autoText = BuildAutoRemark(leave, term, o, ar);
                // A stored remark is used only when it is flagged as overridden and has text;
                // otherwise the generated remark is shown and marked as not overridden.
                if (overrides.TryGetValue(emp, out var remark) && remark.overridden && remark.text.Length > 0)
                {
                    row.Remarks = remark.text;
                    row.RemarksOverridden = true;
                }
                else
                {
                    row.Remarks = autoText;
                    row.RemarksOverridden = false;
                }

                res.Rows.Add(row);
            }

            return res;
        }

        /// <summary>
        /// قاعدة «يوم عمل» المشتركة لشاشات الحضور:
        /// يوم رسمى أو راحة ⇒ لا يخصم/لا يُحسب غياباً؛ غير ذلك ⇒ يوم عمل.
        /// </summary>
        public static Func<string, DateTime, bool> WorkdayRule(DateTime from, DateTime to)
        {
            // A temporary Result lets LoadWeekendDows be reused. Holidays are kept here as full
            // dates, not day numbers, so the range may span several months.
            var res = new Result { PeriodStart = from.Date, PeriodEnd = to.Date };
            LoadWeekendDows(res);
            var hol = new HashSet<DateTime>();
            var inv = CultureInfo.InvariantCulture;
            // Any failure while reading holidays leaves the set empty, so only rest days are
            // excluded.
            try
            {
                var ds = from.ToString("yyyy-MM-dd", inv);
                var de = to.ToString("yyyy-MM-dd", inv);
                foreach (DataRow r in SafeQuery($@"SELECT start_date, end_date FROM public_holidays
                        WHERE start_date <= '{de}' AND ISNULL(end_date, start_date) >= '{ds}'").Rows)
                {
                    var s = Dt(r["start_date"]);
                    var e = Dt(r["end_date"]);
                    if (s == DateTime.MinValue) continue;
                    if (e == DateTime.MinValue) e = s;
                    for (var d = s.Date; d <= e.Date; d = d.AddDays(1)) hol.Add(d);
                }
            }
            catch { }
            var restMap = EmployeeRestDays.Load(res.WeekendDows);
            // The rule is true for a working day: not the employee's rest day and not a public
            // holiday.
            return (emp, date) => !restMap.IsRest(emp, date) && !hol.Contains(date.Date);
        }

        /// <summary>
        /// Only the first active schedule row is read. The column order matches DayOfWeek
        /// numbering, with Sunday as 0, so index i is added as that weekday.
        /// </summary>
        private static void LoadWeekendDows(Result res)
        {
            // أيام الإجازة الأسبوعية من جدول الدوام الفعلى
            try
            {
                var dt = SafeQuery(@"SELECT TOP 1 sunday_off, monday_off, tuesday_off, wednesday_off,
                             thursday_off, friday_off, saturday_off
                        FROM work_schedules WHERE is_active = 1");
                // With no active schedule, no flagged day, or a failed query, Friday (DayOfWeek 5)
                // is used as the only weekend day.
                if (dt.Rows.Count == 0) { res.WeekendDows.Add(5); return; }
                var r = dt.Rows[0];
                string[] cols = { "sunday_off", "monday_off", "tuesday_off", "wednesday_off", "thursday_off", "friday_off", "saturday_off" };
                for (int i = 0; i < cols.Length; i++)
                    if (dt.Columns.Contains(cols[i]) && Bit(r[cols[i]])) res.WeekendDows.Add(i);
                if (res.WeekendDows.Count == 0) res.WeekendDows.Add(5);
            }
            catch { res.WeekendDows.Add(5); }
        }

        /// <summary>
        /// Holiday days are clipped to the month and stored as day numbers. A missing end date
        /// makes the holiday a single day, and errors leave the set empty.
        /// </summary>
        private static void LoadHolidayDays(Result res, string ds, string de, bool ar)
        {
            try
            {
                var dt = SafeQuery($@"SELECT start_date, end_date,
                              ISNULL(aname, '') AS aname, ISNULL(ename, '') AS ename
                         FROM public_holidays
                        WHERE start_date <= '{de}' AND ISNULL(end_date, start_date) >= '{ds}'");
                foreach (DataRow r in dt.Rows)
                {
                    var s = Dt(r["start_date"]);
                    var e = Dt(r["end_date"]);
                    if (s == DateTime.MinValue) continue;
                    if (e == DateTime.MinValue) e = s;
                    string an = Txt(r["aname"]);
                    string en = Txt(r["ename"]);
                    // The name in the sheet's language is preferred, falling back to the other.
                    // When holidays overlap, the later one's name wins for the shared days.
                    string name = ar ? (an.Length > 0 ? an : en) : (en.Length > 0 ? en : an);
                    for (var d = s.Date; d <= e.Date; d = d.AddDays(1))
                    {
                        if (d < res.PeriodStart || d > res.PeriodEnd) continue;
                        res.HolidayDays.Add(d.Day);
                        if (name.Length > 0) res.HolidayNames[d.Day] = name;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// A null result from DatabaseHelper becomes an empty table, so callers can loop over rows
        /// without null checks.
        /// </summary>
        private static DataTable SafeQuery(string sql)
        {
            return DatabaseHelper.ExecuteQuery(sql) ?? new DataTable();
        }

        /// <summary>
        /// Null and DBNull become "", and other values are trimmed.
        /// </summary>
        private static string Txt(object v)
            => v == null || v == DBNull.Value ? "" : (v.ToString() ?? "").Trim();

        /// <summary>
        /// A value that fails to convert becomes 0 instead of throwing.
        /// </summary>
        private static decimal Dec(object v)
        {
            try { return v == null || v == DBNull.Value ? 0m : Convert.ToDecimal(v); }
            catch { return 0m; }
        }

        /// <summary>
        /// DateTime.MinValue serves as the "no date" marker throughout this class, for nulls and
        /// unparsable values alike.
        /// </summary>
        private static DateTime Dt(object v)
        {
            try { return v == null || v == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(v); }
            catch { return DateTime.MinValue; }
        }

        /// <summary>
        /// Only 1, true or yes, in any case and after trimming, read as set.
        /// </summary>
        private static bool Bit(object v)
        {
            if (v == null || v == DBNull.Value) return false;
            var s = (v.ToString() ?? "").Trim().ToLowerInvariant();
            return s == "1" || s == "true" || s == "yes";
        }

        /// <summary>
        /// Whole numbers are shown without decimals; others get up to two. Example: 8 gives "8",
        /// 7.5 gives "7.5", and 7.456 gives "7.46".
        /// </summary>
        private static string Num(decimal v)
            => v == Math.Truncate(v) ? Math.Truncate(v).ToString(CultureInfo.InvariantCulture) : v.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>يوم إجازة أو طارئة.</summary>
        internal static bool IsVacationOrEmergency(string w) => w == "V" || w == "E";
        /// <summary>
        /// Holds the caller's parameters for Build: period, language, filters, paging, project and
        /// progress callback.
        /// </summary>
        public sealed class Options
        {
            public int Year;
            public int Month;
            public int Language;        // 0 = AR, 1 = EN
            public int DeptCode = 0;
            public bool IncludeInactive;
            /// <summary>
            /// Skip sets how many of the ordered employees to pass over before the page starts.
            /// </summary>
            public int Skip;
            public int Take;             // 0 = all
            public bool SkipAutoOvertime;
            public Action<int, int> Progress;   // (done, total)
            public string Subsidiary = "All";
            public string ProjectCode = "";     // شريط المشروع
            public string EmpCode = "";         // موظف واحد (كشف موظف)
        }

        /// <summary>
        /// Holds Build's output. HolidayDays and WeekendDows also feed the rest-day and holiday
        /// checks during the build.
        /// </summary>
        public sealed class Result
        {
            public int DaysInMonth;
            public DateTime PeriodStart;
            public DateTime PeriodEnd;
            public int TotalEmployees;
            public List<AttendanceSheetRow> Rows { get; } = new List<AttendanceSheetRow>();
            public HashSet<int> HolidayDays { get; } = new HashSet<int>();
            public Dictionary<int, string> HolidayNames { get; } = new Dictionary<int, string>(); // day -> holiday/religious name
            public HashSet<int> WeekendDows { get; } = new HashSet<int>(); // DayOfWeek values that are weekend days (from work schedule)
        }

        // ---- ملاحظات الموظف التلقائية ----
        // إجازة بعودة مسجّلة ⇒ «عاد فى التاريخ»، بلا عودة ⇒ نوع الإجازة + آخر يوم عمل
        // (يوم بدء الإجازة − 1)، وإلا انتهاء خدمة فى الشهر أو بعده ⇒ «ترك الخدمة».
        /// <summary>
        /// أمثلة: <c>RESIGNED 05-JAN-2026</c> · <c>SICK LWD 15-JAN-2026</c> ·
        /// <c>REJOINED 01-FEB-2026</c>.</summary>
        private static string BuildAutoRemark((DateTime start, DateTime actualReturn, string symbol)? leave, DateTime termDate, Options o, bool ar)
        {
            // Errors while building the text give an empty remark.
            try
            {
                // For the latest leave: a recorded actual return gives the rejoined text.
                // Otherwise, if there is a start date, the last working day is the day before it,
                // so leave starting on the 16th shows the 15th. When both dates are missing, it
                // falls through to the termination check.
                if (leave.HasValue)
                {
                    var (start, fin, sym) = leave.Value;
                    string label = sym == "S" ? (ar ? "مرضية" : "SICK")
                                   : sym == "E" ? (ar ? "طارئة" : "EMERGENCY")
                                   : (ar ? "إجازة" : "VACATION");
                    if (fin != DateTime.MinValue)
                        return ar ? $"عاد فى {fin:dd-MMM-yyyy}" : "REJOINED " + fin.ToString("dd-MMM-yyyy").ToUpperInvariant();
                    if (start != DateTime.MinValue)
                    {
                        // آخر يوم عمل = يوم بدء الإجازة − 1
                        DateTime lwd = start.AddDays(-1);
                        return ar ? $"{label} — آخر يوم عمل {lwd:dd-MMM-yyyy}" : label + " LWD " + lwd.ToString("dd-MMM-yyyy").ToUpperInvariant();
                    }
                }
                var td = termDate;
                // Termination before the month starts gives no remark; termination on the first of
                // the month or later is reported.
                if (td != DateTime.MinValue && td >= new DateTime(o.Year, o.Month, 1))
                    return ar ? $"ترك الخدمة {td:dd-MMM-yyyy}" : "RESIGNED " + td.ToString("dd-MMM-yyyy").ToUpperInvariant();
            }
            catch { }
            return "";
        }

        /// <summary>
        /// English and Arabic names are checked together. Sick is tested first, so a name matching
        /// both sick and emergency gives S; anything unmatched is V.
        /// </summary>
        private static string LeaveSymbol(string en, string arName)
        {
            string t = (en + " " + arName).ToLowerInvariant();
            if (t.Contains("sick") || t.Contains("مرض")) return "S";
            if (t.Contains("emergency") || t.Contains("طارئ") || t.Contains("طوارئ")) return "E";
            return "V";
        }

        /// <summary>
        /// Known raw statuses map to fixed labels in either language. Unknown values are shown
        /// upper-cased as they stand, and null gives "".
        /// </summary>
        private static string StatusLabel(string raw, bool ar)
        {
            switch ((raw ?? "").Trim().ToLowerInvariant())
            {
                case "active": return ar ? "على رأس العمل" : "ACTIVE";
                case "onleave":
                case "vacation": return ar ? "فى إجازة" : "VACATION";
                case "resigned":
                case "resignation": return ar ? "استقالة" : "RESIGNATION";
                case "emergency": return ar ? "طارئ" : "EMERGENCY";
                case "sick": return ar ? "إجازة مرضية" : "SICK";
                case "terminated": return ar ? "منتهى الخدمة" : "TERMINATED";
                case "suspended": return ar ? "موقوف" : "SUSPENDED";
                default: return (raw ?? "").ToUpperInvariant();
            }
        }
    }
}
