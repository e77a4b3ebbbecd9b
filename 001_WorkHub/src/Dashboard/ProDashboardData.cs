/*
 * Builds the data for a start-page dashboard as one nested dictionary of anonymous objects, lists
 * and counters, by running SQL Server queries through small helpers that turn any failure into an
 * empty table or zero. Build gates each section through the caller's allowed callback, and a
 * section's key is written only when its gate passes and its query succeeds. All queries share a
 * single captured today, the month-start string and an optional subquery of the chosen project's
 * active assignees. The active-employee count found early in the staff block is reused by the
 * 30-day attendance and the movement sections, so those blocks must stay after it. Monetary
 * figures are dropped when hideAmounts is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Work_Hub.Data;

namespace Work_Hub.Dashboard
{
    /// <summary>
    /// بيانات لوحة البداية: مؤشرات الموارد البشرية مجمّعة في قاموس واحد.
    /// كل استعلام مقيد بصلاحية الشاشة المقابلة، ويمكن تقييده بموظفي مشروع واحد،
    /// وتُخفى المبالغ المالية عن غير المخولين.
    /// + بطاقات الخدمات حسب التفعيل (مخيم/أسطول/تقنية المعلومات).
    /// </summary>
    public static class ProDashboardData
    {
        /// <summary>
        /// Every parse and format goes through the invariant culture, so dates and decimals read
        /// from the database do not change with the thread culture.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // ---------- DB helpers (أي استثناء يعيد نتيجة فارغة) ----------
        private static DataTable Q(string sql)
        {
            // Any exception, including a missing table or column, yields a new DataTable with no
            // columns and no rows. Later checks on Columns.Count use this to tell a failed query
            // apart from a successful query that returned nothing.
            try { return DatabaseHelper.ExecuteQuery(sql); }
            catch (Exception) { return new DataTable(); }
        }

        /// <summary>هل العمود موجود في الجدول.</summary>
        private static bool HasCol(string table, string col)
        {
            try
            {
                // COL_LENGTH returns NULL when either the table or the column does not exist. The
                // result is not cached, so each HasCol or Live call costs a database round trip.
                var t = DatabaseHelper.ExecuteQuery($"SELECT COL_LENGTH(N'{table}', N'{col}') AS L");
                // True only when a row came back and its length value is non-null; a failed query
                // or exception counts as the column being absent.
                return t.Rows.Count > 0 && t.Rows[0]["L"] != DBNull.Value;
            }
            catch { return false; }
        }

        /// <summary>شرط «غير محذوف ناعماً» للجداول التي تحمله.</summary>
        private static string Live(string table, string alias)
            => HasCol(table, "is_deleted") ? $" AND ISNULL(LOWER(CONVERT(VARCHAR(10), {alias}.is_deleted)), '0') NOT IN ('1','true')" : "";

        private static string Str(DataRow r, string c)
        {
            if (!r.Table.Columns.Contains(c) || r[c] == DBNull.Value) return "";
            return (Convert.ToString(r[c], Inv) ?? "").Trim();
        }

        /// <summary>
        /// Parses through decimal and then rounds with Math.Round's default banker's rounding, so
        /// 2.5 gives 2 and 3.5 gives 4. Blank or unparseable text gives 0.
        /// </summary>
        private static int I(DataRow r, string c)
            => decimal.TryParse(Str(r, c), NumberStyles.Any, Inv, out var d) ? (int)Math.Round(d) : 0;

        /// <summary>
        /// Returns 0 for blank or unparseable text, so a NULL aggregate such as a SUM over no rows
        /// reads as zero.
        /// </summary>
        private static decimal M(DataRow r, string c)
            => decimal.TryParse(Str(r, c), NumberStyles.Any, Inv, out var d) ? d : 0m;

        /// <summary>
        /// Reads only the first column of the first row. A failed query or an empty result gives 0,
        /// so count KPIs show 0 instead of being left out.
        /// </summary>
        private static int Scalar(string sql)
        {
            var t = Q(sql);
            return t.Rows.Count > 0 && t.Columns.Count > 0 ? I(t.Rows[0], t.Columns[0].ColumnName) : 0;
        }

        /// <summary>
        /// ISO day strings are embedded as SQL literals and used as chart labels. Only the date
        /// part is kept.
        /// </summary>
        private static string D(DateTime d) => d.ToString("yyyy-MM-dd", Inv);
        /// <summary>
        /// Doubles single quotes so a value can sit inside an N'...' literal; null becomes an empty
        /// string.
        /// </summary>
        private static string Esc(string s) => (s ?? "").Replace("'", "''");

        // ---------- بناء البيانات ----------

        /// <summary>
        /// كل مؤشر يستعلم قاعدة البيانات فقط إذا منحت <paramref name="allowed"/> صلاحية شاشته،
        /// والمبالغ المالية تُخفى عند <paramref name="hideAmounts"/>.
        /// </summary>
        public static Dictionary<string, object> Build(string project, int lang,
            Func<string[], bool> allowed, bool hideAmounts, bool camp, bool fleet,
            (int posted, int draft, int forReview)? pro, bool it = false)
        {
            // Today is captured once so every query and month window in one call uses the same
            // day. Only the time field and the approval ages read the clock again.
            var today = DateTime.Today;
            // td is today and mtd is the first of the current month. On the 17th of a month, the
            // month-to-date ranges run from the 1st up to but not including the 18th.
            string td = D(today), mtd = D(new DateTime(today.Year, today.Month, 1));
            // A lang of 0 selects Arabic; any other value falls back to English for both the label
            // and the project-name column.
            bool ar = lang == 0;
            // عمود اسم المشروع حسب لغة العرض
            string name = ar ? "aname" : "ename";
            // A null or blank project becomes empty, and that switches off every project filter:
            // inProj, InProj and p3 all produce nothing.
            project = (project ?? "").Trim();
            // تقييد اختياري بموظفي المشروع المحدد (التعيين النشط)
            string liveA = Live("project_manpower_assign", "pa");
            // A subquery of employee codes with an Active assignment to the chosen project. InProj
            // wraps it as an IN filter on an employee column, and an empty string means no filter.
            string inProj = project.Length == 0 ? ""
                : $"SELECT pa.emp_code FROM project_manpower_assign pa WHERE pa.project_code = N'{Esc(project)}' AND pa.status = N'Active'" + liveA;

            // The result root. Sections are added later only when permitted and found, so a
            // missing key means either no permission or no data.
            var o = new Dictionary<string, object>
            {
                ["lang"] = ar ? "ar" : "en",
                ["asOf"] = td,
                ["time"] = DateTime.Now.ToString("HH:mm", Inv),
                ["project"] = project,
            };

            // الهوية: اسم الشركة + العملة (للعرض في الهيدر / الكينيات)
            var comp = Q("SELECT TOP 1 company_name_ar, company_name_en FROM company_info");
            // Each language falls back to the other, so the company name is blank only when both
            // columns are empty or the table has no row.
            if (comp.Rows.Count > 0)
            {
                string cAr = Str(comp.Rows[0], "company_name_ar"), cEn = Str(comp.Rows[0], "company_name_en");
                o["company"] = new { ar = cAr != "" ? cAr : cEn, en = cEn != "" ? cEn : cAr };
            }
            var cur = Q("SELECT TOP 1 currency_code FROM regional_settings");
            // Currency is an empty string when the settings table has no row or the query fails.
            o["currency"] = cur.Rows.Count > 0 ? Str(cur.Rows[0], "currency_code") : "";

            // قائمة المشاريع — لمحدد المشروع في الهيدر.
            try
            {
                // The project list ignores the selected project filter. It shows active,
                // non-deleted projects and falls back to aname when the localized name is blank. Q
                // already swallows query errors, so the surrounding try only guards the row
                // projection.
                var pr = Q($"SELECT p.code, ISNULL(NULLIF(p.{name}, N''), p.aname) AS n FROM projects p\n" +
                           $"                              WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), p.is_active)), '1') IN ('1','true'){Live("projects", "p")}\n" +
                           $"                              ORDER BY p.code");
                // Each entry is a two-element array: the code used as the value, and "code — name"
                // used as the display text.
                var projs = pr.Rows.Cast<DataRow>().Select(x => new string[] { Str(x, "code"), Str(x, "code") + " — " + Str(x, "n") }).ToList();
                o["projects"] = projs;
            }
            catch { /* للعرض فقط */ }

            // Collects scalar KPIs under "kpi". The same instance is attached to o further down,
            // once all KPI blocks have run.
            var k = new Dictionary<string, object>();

            // بوابة الصلاحية: إن رمى الفحص استثناءً يُعامل كرفض.
            bool Q_(params string[] f) { try { return allowed(f); } catch { return false; } }

            // شرط تقييد عمود الموظف بموظفي المشروع المحدد
            string InProj(string col) => inProj.Length != 0 ? $" AND {col} IN ({inProj})" : "";

            // أعمدة عدّ انتهاء وثيقة: منتهية، خلال 30/60/90 يوماً، سارية، غير مسجلة
            string SelDocBuckets(string col)
            {
                // Removes "e." to build alias prefixes, so "e.passport_expiry" yields columns
                // passport_expiry_0 through passport_expiry_m. The document block later reads them
                // back by those names.
                string cn = col.Replace("e.", "");
                // Six counts per document column: _0 expired, _1 0–30 days ahead, _2 31–60, _3
                // 61–90, _v valid from today on, and _m missing or dated in year 1901 or earlier.
                // The near-expiry buckets overlap _v, so a date 45 days ahead counts in both _2
                // and _v.
                return $@"SUM(CASE WHEN {col} IS NOT NULL AND CAST({col} AS DATE) < '{td}' AND YEAR({col}) > 1901 THEN 1 ELSE 0 END) AS {cn}_0,
                       SUM(CASE WHEN DATEDIFF(day, '{td}', {col}) BETWEEN 0 AND 30 THEN 1 ELSE 0 END) AS {cn}_1,
                       SUM(CASE WHEN DATEDIFF(day, '{td}', {col}) BETWEEN 31 AND 60 THEN 1 ELSE 0 END) AS {cn}_2,
                       SUM(CASE WHEN DATEDIFF(day, '{td}', {col}) BETWEEN 61 AND 90 THEN 1 ELSE 0 END) AS {cn}_3,
                       SUM(CASE WHEN {col} IS NOT NULL AND YEAR({col}) > 1901 AND CAST({col} AS DATE) >= '{td}' THEN 1 ELSE 0 END) AS {cn}_v,
                       SUM(CASE WHEN {col} IS NULL OR YEAR({col}) <= 1901 THEN 1 ELSE 0 END) AS {cn}_m";
            }

            // ---------- طاقم العاملين ----------
            int empCount = 0;
            // The shared test for a present attendance row: either a check-in exists or the status
            // is Present, Late or EarlyLeave. It is reused by the present, absent, 30-day and
            // per-project queries so they agree.
            string nLeave = "(da.check_in IS NOT NULL OR da.status IN (N'Present', N'Late', N'EarlyLeave'))";
            // Correlated on the outer alias e. It matches approved leave that started on or before
            // today and has no actual return date, regardless of the planned end date.
            string onLeave = $"lr.emp_id = e.emp_code AND lr.status = N'Approved' AND lr.actual_return_date IS NULL AND CAST(lr.start_date AS DATE) <= '{td}'";
            // When the terminations table has termination_date, the departure date is taken from
            // the latest termination row (falling back to its last_working_day), and otherwise
            // from the employee's own termination_date. Otherwise only the employee column is
            // used.
            string leaveDate = HasCol("terminations", "termination_date")
                ? "COALESCE((SELECT TOP 1 COALESCE(t.termination_date, t.last_working_day) FROM terminations t WHERE t.emp_id = e.emp_code ORDER BY t.termination_date DESC), e.termination_date)"
                : "e.termination_date";
            {   // الحضور/الغياب اليومي
                // Either screen unlocks the headcount. Without it, empCount stays 0 and later
                // sections recount on their own.
                if (Q_("EmployeesListForm", "DailyAttendanceForm"))
                {
                    // Active means is_active is 1 or NULL and emp_status is exactly Active. The
                    // same pair of conditions is repeated in every active-headcount query in this
                    // method.
                    empCount = Scalar($"SELECT COUNT(*) FROM employees e WHERE ISNULL(e.is_active, 1) = 1 AND e.emp_status = N'Active'{InProj("e.emp_code")}");
                    k["active"] = empCount;
                }
                if (Q_("DailyAttendanceForm"))
                {
                    // Counts distinct employees, so several attendance rows for one person on the
                    // same day still count once.
                    k["present"] = Scalar($"SELECT COUNT(DISTINCT da.emp_id) FROM daily_attendance da WHERE CAST(da.attendance_date AS DATE) = '{td}' AND {nLeave}{InProj("da.emp_id")}");
                    // Late counts any row today with positive late_minutes, without the presence
                    // test, so it can include rows that present does not.
                    k["late"] = Scalar($"SELECT COUNT(DISTINCT da.emp_id) FROM daily_attendance da WHERE CAST(da.attendance_date AS DATE) = '{td}' AND ISNULL(da.late_minutes, 0) > 0{InProj("da.emp_id")}");
                    // Absent is derived rather than read from an Absent status: any active
                    // employee with no present row today who is not on approved leave counts as
                    // absent. An employee with no attendance row at all is therefore absent.
                    k["absent"] = Scalar($@"SELECT COUNT(*) FROM employees e WHERE ISNULL(e.is_active, 1) = 1 AND e.emp_status = N'Active'{InProj("e.emp_code")}
                    AND NOT EXISTS (SELECT 1 FROM daily_attendance da WHERE da.emp_id = e.emp_code AND CAST(da.attendance_date AS DATE) = '{td}' AND {nLeave})
                    AND NOT EXISTS (SELECT 1 FROM leave_requests lr WHERE {onLeave})");
                }

                // في إجازة معتمدة الآن + طلبات إجازة بانتظار القرار
                if (Q_("AllLeaveRequestsForm", "PendingLeaveApprovalsForm"))
                {
                    // The join keeps only employees whose is_active is 1 or NULL; emp_status is
                    // not checked here, unlike the headcount.
                    k["onLeave"] = Scalar($@"SELECT COUNT(DISTINCT lr.emp_id) FROM leave_requests lr JOIN employees e ON e.emp_code = lr.emp_id AND ISNULL(e.is_active, 1) = 1
                    WHERE lr.status = N'Approved' AND lr.actual_return_date IS NULL AND CAST(lr.start_date AS DATE) <= '{td}'{InProj("lr.emp_id")}");
                    // Counts every pending request row, so one employee with two pending requests
                    // adds 2.
                    k["pendingLeave"] = Scalar($"SELECT COUNT(*) FROM leave_requests lr WHERE lr.status = N'Pending'{InProj("lr.emp_id")}");
                }

                // التعيينات والمغادرون منذ بداية الشهر
                if (Q_("EmployeesListForm"))
                {
                    // Counts active employees whose hire date falls on or after the first of this
                    // month.
                    k["hires"] = Scalar($"SELECT COUNT(*) FROM employees e WHERE ISNULL(e.is_active, 1) = 1 AND CAST(e.hire_date AS DATE) >= '{mtd}'{InProj("e.emp_code")}");
                    // The inner query names the departure date td, a SQL alias unrelated to the C#
                    // variable. The outer filter keeps non-deleted employees whose departure date
                    // falls between the month start and today inclusive.
                    k["leavers"] = Scalar($@"SELECT COUNT(*) FROM (SELECT {leaveDate} AS td FROM employees e
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_deleted)), '0') NOT IN ('1','true'){InProj("e.emp_code")}) x
                    WHERE CAST(x.td AS DATE) >= '{mtd}' AND CAST(x.td AS DATE) <= '{td}'");
                }

                // ساعات العمل منذ بداية الشهر واليوم (من الحضور الفعلي)
                if (Q_("DailyAttendanceForm") && HasCol("daily_attendance", "work_hours"))
                {
                    // Sums work_hours from the month start up to, but not including, tomorrow, so
                    // rows for today whose date carries a time part still fall inside the range.
                    // tdy is the part dated today.
                    var wh = Q($@"SELECT SUM(ISNULL(da.work_hours, 0)) AS mtd,
                                     SUM(CASE WHEN CAST(da.attendance_date AS DATE) = '{td}' THEN ISNULL(da.work_hours, 0) ELSE 0 END) AS tdy
                              FROM daily_attendance da
                              WHERE da.attendance_date >= '{mtd}' AND da.attendance_date < '{D(today.AddDays(1))}'{InProj("da.emp_id")}");
                    // Both totals are rounded to whole hours. With no attendance rows the SUMs are
                    // NULL, and M turns them into 0.
                    if (wh.Rows.Count > 0) { k["manHours"] = Math.Round(M(wh.Rows[0], "mtd"), 0); k["manHoursToday"] = Math.Round(M(wh.Rows[0], "tdy"), 0); }
                }

                // الفئة الوظيفية + الجنس
                if (Q_("EmployeesListForm", "DailyAttendanceForm"))
                {
                    // When neither column exists the breakdown is skipped, and no staff or gender
                    // keys are written.
                    bool hasType = HasCol("employees", "employment_type"), hasSex = HasCol("employees", "gender");
                    if (hasType || hasSex)
                    {
                        // A missing column is replaced by an empty literal so the same GROUP BY
                        // still works. Every employee then falls into the unset bucket for that
                        // dimension.
                        string tCol = hasType ? "e.employment_type" : "N''", sCol = hasSex ? "e.gender" : "N''";
                        var bs = Q($"SELECT {tCol} AS t, {sCol} AS g, COUNT(*) AS c FROM employees e\n" +
                                   $"                                  WHERE ISNULL(e.is_active, 1) = 1 AND e.emp_status = N'Active'{InProj("e.emp_code")}\n" +
                                   $"                                  GROUP BY {tCol}, {sCol}");
                        int staff = 0, ops = 0, jTu = 0, male = 0, female = 0, gUn = 0;
                        foreach (DataRow rr in bs.Rows)
                        {
                            int n = I(rr, "c");
                            // Only the normalizer results "Staff" and "Operative" are recognised;
                            // every other result, including blank, adds to typeUnset.
                            var tp = Employee.Employee2.EmployeeHousing.NormalizeEmploymentType(Str(rr, "t"));
                            if (tp == "Staff") staff += n; else if (tp == "Operative") ops += n; else jTu += n;
                            // After trimming and upper-casing, only exactly "M" or "F" match.
                            // Longer spellings such as "Male" count as genderUnset.
                            var sx = Str(rr, "g").ToUpperInvariant();
                            if (sx == "M") male += n; else if (sx == "F") female += n; else gUn += n;
                        }
                        // Keys are written only for the dimensions whose column exists, so a front
                        // end sees no zeros standing in for data that was never recorded.
                        if (hasType) { k["staff"] = staff; k["operatives"] = ops; k["typeUnset"] = jTu; }
                        if (hasSex) { k["male"] = male; k["female"] = female; k["genderUnset"] = gUn; }
                    }
                }
            }

            // ---------- الوقت الإضافي المعتمد ----------
            string live = Live("overtime_entries", "o");
            if (Q_("OvertimeEntryForm", "OvertimeBatchesForm"))
            {
                // Approved overtime from the month start to the end of today, optionally limited
                // to the project's assignees.
                var ot = Q($@"SELECT SUM(ISNULL(o.total_hours, 0)) AS h, SUM(ISNULL(o.ot_amount, 0)) AS a FROM overtime_entries o
                              WHERE o.status = N'Approved' AND o.ot_date >= '{mtd}' AND o.ot_date < '{D(today.AddDays(1))}'{live}{InProj("o.emp_id")}");
                // Hours keep one decimal place. The amount key is omitted entirely when amounts
                // are hidden, not set to zero.
                if (ot.Rows.Count > 0) { k["otHours"] = Math.Round(M(ot.Rows[0], "h"), 1); if (!hideAmounts) k["otAmount"] = Math.Round(M(ot.Rows[0], "a"), 0); }
            }

            // ---------- الرواتب: فقط مع الصلاحية وعدم إخفاء المبالغ ----------
            bool pay = !hideAmounts && Q_("ProcessPayrollForm", "PayrollHistoryForm", "PayslipsForm");
            // Computed early and consumed only by the 12-month payroll query.
            string livePS = Live("payslips", "ps");

            // الطلبات المعلقة مجمّعة حسب الفئة
            List<object[]> apprRows = null;
            // Only this permission creates apprRows. Its being non-null later decides whether
            // "approvals" is written to o.
            if (Q_("ApprovalsInboxForm"))
            {
                // A blank or NULL category is grouped as Other. since is the oldest
                // modified-or-created date among the pending requests, and categories are ordered
                // with the largest count first.
                var ap = Q($@"SELECT ISNULL(NULLIF(ri.category, N''), N'Other') AS cat, COUNT(*) AS c,
                                     MIN(ISNULL(ri.modified_date, ri.created_date)) AS since
                              FROM request_instances ri
                              WHERE ri.status = N'Pending'{Live("request_instances", "ri")}{InProj("ri.emp_id")}
                              GROUP BY ISNULL(NULLIF(ri.category, N''), N'Other')
                              ORDER BY COUNT(*) DESC");
                apprRows = new List<object[]>();
                int tot = 0;
                foreach (DataRow rr in ap.Rows)
                {
                    string cat = Str(rr, "cat"); int n = I(rr, "c"); tot += n;
                    int age = 0;
                    // Age is whole days since the oldest pending request, truncated, so 3.8 days
                    // gives 3. A timestamp in the future is clamped to 0, and a conversion error
                    // leaves 0.
                    if (rr["since"] != DBNull.Value) { try { age = Math.Max(0, (int)(DateTime.Now - Convert.ToDateTime(rr["since"], Inv)).TotalDays); } catch { } }
                    // Each row holds category, count, age in days and the screen chosen by
                    // ApprovalForm for that category.
                    apprRows.Add(new object[] { cat, n, age, ApprovalForm(cat) });
                }
                // The KPI total is the sum of all category counts, so it matches the rows sent
                // under "approvals".
                k["approvals"] = tot;
            }
            // Stores a reference to k, so values set on k up to this point all appear under "kpi".
            o["kpi"] = k;
            if (apprRows != null) o["approvals"] = apprRows;

            // ---------- حضور آخر 30 يوماً (استعلام مجمّع واحد) ----------
            if (Q_("DailyAttendanceForm", "AttendanceCalendarForm"))
            {
                // Going back 29 days gives a 30-day window that ends with today.
                DateTime from = today.AddDays(-29);
                // Per day: distinct present employees by the shared presence test, distinct
                // employees with an Absent status, and distinct late employees. A person can
                // appear in more than one of these.
                var ag = Q($@"SELECT CAST(da.attendance_date AS DATE) AS d,
                                     COUNT(DISTINCT CASE WHEN {nLeave} THEN da.emp_id END) AS p,
                                     COUNT(DISTINCT CASE WHEN da.status = N'Absent' THEN da.emp_id END) AS ab,
                                     COUNT(DISTINCT CASE WHEN ISNULL(da.late_minutes, 0) > 0 THEN da.emp_id END) AS lt
                              FROM daily_attendance da
                              WHERE da.attendance_date >= '{D(from)}' AND da.attendance_date < '{D(today.AddDays(1))}'{InProj("da.emp_id")}
                              GROUP BY CAST(da.attendance_date AS DATE)");
                // Rows with a NULL day are skipped; the rest are keyed by date for lookup.
                var map = ag.Rows.Cast<DataRow>().Where(x => x["d"] != DBNull.Value).ToDictionary(x => Convert.ToDateTime(x["d"], Inv).Date, x => x);
                // Building all 30 days means a day without attendance rows still gets a label and
                // zeros in every series.
                var days = Enumerable.Range(0, 30).Select(i => from.AddDays(i)).ToList();
                // Reuses the headcount from the staff block. A recount runs when empCount is 0,
                // either because that block was not permitted or because it found no one.
                int total = empCount > 0 ? empCount
                    : Scalar($"SELECT COUNT(*) FROM employees e WHERE ISNULL(e.is_active, 1) = 1 AND e.emp_status = N'Active'{InProj("e.emp_code")}");
                o["att30"] = new
                {
                    total,
                    labels = days.Select(D).ToList(),
                    present = days.Select(d => map.TryGetValue(d, out var rw) ? I(rw, "p") : 0).ToList(),
                    absent = days.Select(d => map.TryGetValue(d, out var rw) ? I(rw, "ab") : 0).ToList(),
                    late = days.Select(d => map.TryGetValue(d, out var rw) ? I(rw, "lt") : 0).ToList(),
                };
            }


            // ---------- القوى العاملة بالمشاريع: المخطط مقابل المعيَّن ----------
            string p3 = project.Length == 0 ? "" : $" AND p.code = N'{Esc(project)}'";

            // This section filters on the project code through p3, not on employee membership.
            if (Q_("ManpowerAssignment", "ManpowerPlanning"))
            {
                // planned sums plan headcounts whose status is not Closed, Cancelled or Inactive;
                // a NULL status counts as open. assigned counts distinct employees with an Active
                // assignment.
                var ms = Q($@"SELECT p.code, ISNULL(NULLIF(p.{name}, N''), p.aname) AS n,
                                     ISNULL((SELECT SUM(ISNULL(pl.headcount, 0)) FROM project_manpower_plan pl
                                             WHERE pl.project_code = p.code AND ISNULL(pl.status, N'') NOT IN (N'Closed', N'Cancelled', N'Inactive'){Live("project_manpower_plan", "pl")}), 0) AS planned,
                                     (SELECT COUNT(DISTINCT pa.emp_code) FROM project_manpower_assign pa
                                      WHERE pa.project_code = p.code AND pa.status = N'Active'{liveA}) AS assigned
                              FROM projects p
                              WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), p.is_active)), '1') IN ('1','true'){Live("projects", "p")}{p3}");
                // Projects with neither planned nor assigned staff are dropped before the totals
                // are summed.
                var ps = ms.Rows.Cast<DataRow>().Select(x => new { c = Str(x, "code"), n = Str(x, "n"), pl = I(x, "planned"), a = I(x, "assigned") })
                        .Where(x => x.pl > 0 || x.a > 0).ToList();
                // The totals cover only the kept projects. Rows are sorted by assigned, then
                // planned, both descending, and each row is [label, planned, assigned].
                o["manpower"] = new {
                    totalPlanned = ps.Sum(x => x.pl), totalAssigned = ps.Sum(x => x.a),
                    rows = ps.OrderByDescending(x => x.a).ThenByDescending(x => x.pl).Select(x => (object)new object[] { x.c + " — " + x.n, x.pl, x.a }).ToList()
                };
            }

            // ---------- الحضور حسب المشروع (حاضرين / إجمالي) ----------
            if (Q_("DailyAttendanceForm"))
            {
                // tot counts each active assignee once per project. pres counts those who matched
                // the distinct list of today's present employees. An employee with active
                // assignments to two projects is counted in both.
                var ad = Q($@"SELECT p.code, ISNULL(NULLIF(p.{name}, N''), p.aname) AS n,
                                      COUNT(DISTINCT pa.emp_code) AS tot,
                                      COUNT(DISTINCT CASE WHEN tp.emp_id IS NOT NULL THEN pa.emp_code END) AS pres
                               FROM project_manpower_assign pa JOIN projects p ON p.code = pa.project_code
                               -- حاضرو اليوم مضمومون مرة واحدة (SQL Server يمنع استعلاماً فرعياً داخل COUNT)
                               LEFT JOIN (SELECT DISTINCT da.emp_id FROM daily_attendance da
                                          WHERE CAST(da.attendance_date AS DATE) = '{td}' AND {nLeave}) tp ON tp.emp_id = pa.emp_code
                               WHERE pa.status = N'Active'{liveA}{p3}
                               GROUP BY p.code, ISNULL(NULLIF(p.{name}, N''), p.aname)
                               HAVING COUNT(DISTINCT pa.emp_code) > 0
                               ORDER BY COUNT(DISTINCT pa.emp_code) DESC");
                // A failed query returns a table with no columns and adds no key. A successful
                // query with no rows still writes an empty list.
                if (ad.Columns.Count > 0)
                    o["attProj"] = ad.Rows.Cast<DataRow>().Select(x => (object)new object[] { Str(x, "code") + " — " + Str(x, "n"), I(x, "pres"), I(x, "tot") }).ToList();
            }

            // ---------- ساعات إضافي بالمشاريع + اتجاه 6 أشهر ----------
            if (Q_("OvertimeEntryForm", "OvertimeBatchesForm"))
            {
                // Overtime reaches projects through active assignments, so an employee with two
                // active assignments adds the same hours to both projects. Entries for employees
                // with no active assignment are left out.
                var os = Q($@"SELECT p.code, ISNULL(NULLIF(p.{name}, N''), p.aname) AS n, SUM(ISNULL(o.total_hours, 0)) AS h, SUM(ISNULL(o.ot_amount, 0)) AS a
                              FROM overtime_entries o
                              JOIN project_manpower_assign pa ON pa.emp_code = o.emp_id AND pa.status = N'Active'{liveA}
                              JOIN projects p ON p.code = pa.project_code
                              WHERE o.status = N'Approved' AND o.ot_date >= '{mtd}' AND o.ot_date < '{D(today.AddDays(1))}'{live}{p3}
                              GROUP BY p.code, ISNULL(NULLIF(p.{name}, N''), p.aname)
                              ORDER BY SUM(ISNULL(o.total_hours, 0)) DESC");
                // Only the ten projects with the most hours are kept. The amount slot is null when
                // amounts are hidden, so each row keeps three elements either way.
                if (os.Columns.Count > 0)
                    o["otProj"] = os.Rows.Cast<DataRow>().Take(10).Select(x => (object)new object[] { Str(x, "code") + " — " + Str(x, "n"), Math.Round(M(x, "h"), 1), hideAmounts ? null : Math.Round(M(x, "a"), 0) }).ToList();

                // 6 أشهر
                var m6 = new DateTime(today.Year, today.Month, 1).AddMonths(-5);
                // The window starts on the first of the month five months back. In any month M, it
                // covers M-5 through M, up to the end of today.
                var og6 = Q($@"SELECT YEAR(o.ot_date) AS y, MONTH(o.ot_date) AS m, SUM(ISNULL(o.total_hours, 0)) AS h, SUM(ISNULL(o.ot_amount, 0)) AS a
                              FROM overtime_entries o
                              WHERE o.status = N'Approved' AND o.ot_date >= '{D(m6)}' AND o.ot_date < '{D(today.AddDays(1))}'{live}{InProj("o.emp_id")}
                              GROUP BY YEAR(o.ot_date), MONTH(o.ot_date)");
                // Six month starts serve both as chart labels and as lookup keys.
                var mk = Enumerable.Range(0, 6).Select(i => m6.AddMonths(i)).ToList();
                // Linear search over the grouped rows by year and month. A month with no approved
                // overtime gets 0.
                DataRow mrow(DateTime mm) => og6.Rows.Cast<DataRow>().FirstOrDefault(x => I(x, "y") == mm.Year && I(x, "m") == mm.Month);
                // Under hideAmounts, amounts is null while hours is still sent.
                o["ot6"] = new
                {
                    labels = mk.Select(x => x.ToString("yyyy-MM", Inv)).ToList(),
                    hours = mk.Select(x => mrow(x) is DataRow d ? Math.Round(M(d, "h"), 1) : 0m).ToList(),
                    amounts = hideAmounts ? null! : mk.Select(x => mrow(x) is DataRow d ? Math.Round(M(d, "a"), 0) : 0m).ToList()
                };
            }

            // ---------- الرواتب 12 شهر ----------
            if (pay)
            {
                // Month start eleven months back, which gives twelve months including the current
                // one.
                var m12 = new DateTime(today.Year, today.Month, 1).AddMonths(-11);
                // Folds year and month into one integer so the SQL filter is a single comparison.
                // If m12 is April of the previous year, periods with pay_year*12+pay_month at or
                // above that value pass.
                int ymLo = m12.Year * 12 + m12.Month;
                // Gross and net are summed from payslips joined to their pay period, grouped by
                // the period's year and month rather than by any payslip date.
                var pr12 = Q($@"SELECT pp.pay_year AS y, pp.pay_month AS m, SUM(ISNULL(ps.total_earnings, 0)) AS g, SUM(ISNULL(ps.net_salary, 0)) AS nt
                              FROM payslips ps JOIN pay_periods pp ON pp.code = ps.pay_period_id
                              WHERE pp.pay_year * 12 + pp.pay_month >= {ymLo}{livePS}{InProj("ps.emp_id")}
                              GROUP BY pp.pay_year, pp.pay_month");
                // The pay12 key is written only when at least one period row came back.
                if (pr12.Rows.Count > 0)
                {
                    var mk = Enumerable.Range(0, 12).Select(i => m12.AddMonths(i)).ToList();
                    DataRow prw(DateTime mm) => pr12.Rows.Cast<DataRow>().FirstOrDefault(x => I(x, "y") == mm.Year && I(x, "m") == mm.Month);
                    o["pay12"] = new
                    {
                        labels = mk.Select(x => x.ToString("yyyy-MM", Inv)).ToList(),
                        gross = mk.Select(x => prw(x) is DataRow d ? Math.Round(M(d, "g"), 0) : 0m).ToList(),
                        net = mk.Select(x => prw(x) is DataRow d ? Math.Round(M(d, "nt"), 0) : 0m).ToList()
                    };
                }
            }

            // ---------- امتثال الوثائق ----------
            if (Q_("EmployeeDocumentsForm", "EmployeesListForm"))
            {
                // Candidate document columns paired with output keys. Each column is kept only if
                // it exists, and Substring(2) drops the "e." prefix for the column check.
                var cols = new[] { ("qid", "e.national_id_expiry"), ("passport", "e.passport_expiry"), ("health", "e.health_card_expiry"), ("contract", "e.contract_end") }
                    .Where(x => HasCol("employees", x.Item2.Substring(2))).ToList();
                if (cols.Count > 0)
                {
                    // All kept columns are bucketed in one query so the counts share the same
                    // active-employee set.
                    string sel = string.Join(", ", cols.Select(x => SelDocBuckets(x.Item2)));
                    // total_active is counted in the same row, so every bucket can be read as a
                    // share of it.
                    var dc = Q("SELECT COUNT(*) AS total_active, " + sel + "\n" +
                               "                                  FROM employees e WHERE ISNULL(e.is_active, 1) = 1 AND e.emp_status = N'Active'" + InProj("e.emp_code"));
                    if (dc.Rows.Count > 0)
                    {
                        var docs = new Dictionary<string, int[]>();
                        foreach (var c in cols)
                        {
                            // k_ is the output key, for example "qid", and cn is the alias prefix
                            // that SelDocBuckets built from the same column.
                            string k_ = c.Item1; string cn = c.Item2.Substring(2);
                            // Array order is fixed as expired, 0–30, 31–60, 61–90, valid, missing.
                            // This matches the bucket aliases _0, _1, _2, _3, _v, _m.
                            docs[k_] = new[]
                            {
                                I(dc.Rows[0], cn + "_0"), I(dc.Rows[0], cn + "_1"), I(dc.Rows[0], cn + "_2"), I(dc.Rows[0], cn + "_3"),
                                I(dc.Rows[0], cn + "_v"), I(dc.Rows[0], cn + "_m")
                            };
                        }
                        o["docs"] = docs;
                        o["docsTotal"] = I(dc.Rows[0], "total_active");
                    }
                }
            }

            // ---------- ديناميات الكادر والحركات ----------
            if (Q_("EmployeesListForm"))
            {
                // The twelve-month window starts on the first of the month eleven months back,
                // matching the payroll window.
                var ym12 = new DateTime(today.Year, today.Month, 1).AddMonths(-11);
                // Loads every non-deleted employee, including inactive ones, with hire date,
                // departure date and a current-active flag. The monthly headcount is then rebuilt
                // in memory.
                var em = Q("SELECT e.hire_date AS h, " + leaveDate + " AS t,\n" +
                           "                                     CASE WHEN ISNULL(e.is_active, 1) = 1 AND e.emp_status = N'Active' THEN 1 ELSE 0 END AS act\n" +
                           "                              FROM employees e\n" +
                           "                              WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_deleted)), '0') NOT IN ('1','true')" + InProj("e.emp_code"));
                var months12 = Enumerable.Range(0, 12).Select(i => ym12.AddMonths(i)).ToList();
                // Each array has one slot per month, indexed as an offset from ym12.
                int[] hires = new int[12], leaves = new int[12], hc = new int[12];
                foreach (var rr in em.Rows.Cast<DataRow>())
                {
                    // SafeDate turns pre-1901 placeholders and unparseable values into null, so
                    // they do not count as hires or departures.
                    DateTime? h = rr["h"] != DBNull.Value ? SafeDate(rr["h"]) : null, l = rr["t"] != DBNull.Value ? SafeDate(rr["t"]) : null;
                    // The index is the year difference times 12 plus the month difference. If ym12
                    // is in month 5 of last year and the hire is in month 2 of this year, the
                    // index is 12+2-5 = 9. Dates after today are ignored.
                    if (h is DateTime hd && hd >= ym12 && hd <= today) hires[(hd.Year - ym12.Year) * 12 + hd.Month - ym12.Month]++;
                    if (l is DateTime lv && lv >= ym12 && lv <= today) leaves[(lv.Year - ym12.Year) * 12 + lv.Month - ym12.Month]++;
                    // An employee enters the headcount if currently active or if they have a
                    // departure date. Inactive people with no departure date are skipped entirely.
                    bool active = I(rr, "act") == 1 || l.HasValue;
                    if (!active) continue;
                    for (int i = 0; i < 12; i++)
                    {
                        // Each month is measured at its last day, except the current month, which
                        // is measured at today.
                        DateTime en = i == 11 ? today : months12[i].AddMonths(1).AddDays(-1);
                        // An employee is counted in a month if hired by its end, or if no hire
                        // date is known.
                        if (h.HasValue && h.Value > en) continue;
                        // Someone whose departure date falls on or before the month end is treated
                        // as gone for that month.
                        if (l.HasValue && l.Value <= en) continue;
                        hc[i]++;
                    }
                }
                // Same reuse as the 30-day block: recount only when empCount is 0.
                int emp = empCount > 0 ? empCount
                    : Scalar($"SELECT COUNT(*) FROM employees e WHERE ISNULL(e.is_active, 1) = 1 AND e.emp_status = N'Active'{InProj("e.emp_code")}");
                // Turnover is twelve-month leavers as a percentage of the current active
                // headcount, rounded to one decimal. 6 leavers over 120 active gives 5.0. It is 0
                // when no one is active.
                o["moves"] = new { labels = months12.Select(x => x.ToString("yyyy-MM", Inv)).ToList(), hires, leaves, turnover = emp > 0 ? Math.Round(leaves.Sum() * 100.0 / emp, 1) : 0.0 };
                // Headcount and movement charts share the same twelve labels.
                o["headcount"] = new { labels = months12.Select(x => x.ToString("yyyy-MM", Inv)).ToList(), count = hc };
            }

            // ---------- سكن الموظفين ----------
            if (Q_("CampForm", "CampRoomsForm", "EmployeesListForm") && HasCol("employees", "accommodation_type"))
            {
                // Camp sites are loaded only when the camp module is enabled. Otherwise every
                // company-housed location goes into otherCount.
                var sites = new List<AccomSite>();
                if (camp)
                {
                    // beds sums beds from rooms that are not Closed (a NULL status counts as
                    // Active), and occ counts Active allocations, each taken per site.
                    var cs = Q("SELECT s.code, s.name, s.location,\n" +
                               "                                         (SELECT ISNULL(SUM(ISNULL(cr.beds, 0)), 0) FROM camp_rooms cr WHERE cr.site_code = s.code AND ISNULL(cr.status, N'Active') <> N'Closed'" + Live("camp_rooms", "cr") + ") AS beds,\n" +
                               "                                         (SELECT COUNT(*) FROM camp_allocations ca WHERE ca.site_code = s.code AND ca.status = N'Active'" + Live("camp_allocations", "ca") + ") AS occ\n" +
                               "                                  FROM camp_sites s WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), s.is_active)), '1') IN ('1','true')" + Live("camp_sites", "s") + "");
                    // The display name falls back to the code. Name, code and location are all
                    // kept as keys so an employee's free-text location can match any of them.
                    foreach (DataRow rw in cs.Rows)
                        sites.Add(new AccomSite { Name = Str(rw, "name") is { Length: > 0 } av ? av : Str(rw, "code"),
                            Keys = new[] { Str(rw, "name"), Str(rw, "code"), Str(rw, "location") },
                            Beds = I(rw, "beds"), Alloc = I(rw, "occ") });
                }
                // Grouped by the raw type and location texts; normalization happens per group in
                // the loop below.
                var em = Q($"SELECT ISNULL(e.accommodation_type, N'') AS t, ISNULL(e.accommodation_location, N'') AS l, COUNT(*) AS c FROM employees e\n" +
                           $"                              WHERE ISNULL(e.is_active, 1) = 1 AND e.emp_status = N'Active'{InProj("e.emp_code")}\n" +
                           $"                              GROUP BY ISNULL(e.accommodation_type, N''), ISNULL(e.accommodation_location, N'')");
                // Keyed by the normalized location. The stored name is the first raw spelling
                // seen, and later groups with the same key only add to the count.
                var otherCount = new Dictionary<string, (string Name, int Emp)>(StringComparer.Ordinal);
                int campEmp = 0, selfEmp = 0, noneEmp = 0, campUnset = 0;
                foreach (DataRow rr in em.Rows)
                {
                    int n = I(rr, "c");
                    // The branches below compare the normalizer's results only with "Self" and the
                    // empty string.
                    var ty = Employee.Employee2.EmployeeHousing.NormalizeAccommodationType(Str(rr, "t"));
                    var lo = Employee.Employee2.EmployeeHousing.CleanLocation(Str(rr, "l"));
                    if (ty == "Self") { selfEmp += n; continue; }      // الموظف يسكن بنفسه
                    if (ty == "" && lo == "") { noneEmp += n; continue; }       // سجل فارغ — حياد
                    campEmp += n;                                       // سكن الشركة

                    if (lo == "") { campUnset += n; continue; }         // سكن الشركة بلا مخيم محدد
                    // Normalization makes " Camp  A" and "camp a" both become "CAMP A", so spacing
                    // or case differences still match.
                    var key = AccomKey(lo);
                    // The first site with any non-empty key that normalizes to the same text wins.
                    var site = sites.FirstOrDefault(sx => sx.Keys.Any(k => k != "" && AccomKey(k) == key));
                    if (site != null) site.Emp += n;
                    else otherCount[key] = otherCount.TryGetValue(key, out var o_) ? (o_.Item1, o_.Emp + n) : (lo, n);
                }
                // Occupancy prefers the camp module's allocation count and uses the employee count
                // only when allocations are zero. Capacity is null when a site has no beds, and
                // locations outside the camp module never have a capacity.
                var rows = sites.Select(sx => new { n = sx.Name, occ = sx.Alloc > 0 ? sx.Alloc : sx.Emp, cap = sx.Beds > 0 ? (int?)sx.Beds : null })
                    .Concat(otherCount.Values.Select(o_ => new { n = o_.Item1, occ = o_.Emp, cap = (int?)null }))
                    .Where(x => x.occ > 0 || (x.cap ?? 0) > 0).OrderByDescending(x => x.occ).ThenByDescending(x => x.cap ?? 0).ToList();
                // Rows with neither occupancy nor capacity were removed. occTotal adds only rows
                // that have a capacity, while siteOcc adds all rows.
                if (rows.Count > 0 || campEmp + selfEmp > 0)
                    o["accom"] = new { rows = rows.Select(x => (object)new object[] { x.n, x.occ, x.cap }).ToList(),
                        campEmp, selfEmp, noneEmp, campUnset, capTotal = rows.Sum(x => x.cap ?? 0), occTotal = rows.Where(x => x.cap.HasValue).Sum(x => x.occ), siteOcc = rows.Sum(x => x.occ) };
            }

            // ---------- بطاقة المخيمات ----------
            if (camp && Q_("CampForm", "CampRoomsForm"))
            {
                // Camp card totals cover all sites and are not limited by the selected project.
                var cp = Q($"SELECT (SELECT ISNULL(SUM(ISNULL(cr.beds, 0)), 0) FROM camp_rooms cr WHERE ISNULL(cr.status, N'Active') <> N'Closed'" + Live("camp_rooms", "cr") + ") AS beds,\n" +
                           $"                                     (SELECT COUNT(*) FROM camp_allocations ca WHERE ca.status = N'Active'" + Live("camp_allocations", "ca") + ") AS occ,\n" +
                           $"                                     (SELECT COUNT(*) FROM camp_tickets ct WHERE ISNULL(ct.status, N'Open') <> N'Closed'" + Live("camp_tickets", "ct") + ") AS tk");
                // Beds, active allocations and tickets that are not Closed (a NULL status counts
                // as Open).
                if (cp.Rows.Count > 0) o["camp"] = new { beds = I(cp.Rows[0], "beds"), occ = I(cp.Rows[0], "occ"), tk = I(cp.Rows[0], "tk") };
            }

            // ---------- ملخص الأسطول ----------
            if (fleet && Q_("FleetForm", "FleetAlertsForm"))
            {
                // Thirty- and seven-day look-ahead limits. Both have no lower bound, so items
                // already past due also count.
                string d30 = D(today.AddDays(30)), d7 = D(today.AddDays(7));
                // A NULL status is treated as Active. Disposed vehicles are excluded from the
                // total, the expiring count and the service count. A vehicle expiring on both
                // registration and insurance counts once.
                var fl = Q($@"SELECT COUNT(CASE WHEN ISNULL(v.status, N'Active') <> N'Disposed' THEN 1 END) AS tot,
                                     COUNT(CASE WHEN ISNULL(v.status, N'Active') = N'Active' THEN 1 END) AS act,
                                     COUNT(CASE WHEN ISNULL(v.status, N'Active') <> N'Disposed' AND (v.registration_expiry <= '{d30}' OR v.insurance_expiry <= '{d30}') THEN 1 END) AS ex,
                                     COUNT(CASE WHEN ISNULL(v.status, N'Active') <> N'Disposed' AND v.next_service_date <= '{d7}' THEN 1 END) AS sv
                              FROM fleet_vehicles v WHERE 1 = 1{Live("fleet_vehicles", "v")}");
                if (fl.Rows.Count > 0)
                {
                    var frow = new Dictionary<string, object> { ["vehicles"] = I(fl.Rows[0], "tot"), ["active"] = I(fl.Rows[0], "act"),
                        ["expiring"] = I(fl.Rows[0], "ex"), ["service"] = I(fl.Rows[0], "sv") };
                    string liveFA = Live("fleet_assignments", "fa"), liveL = Live("fleet_logs", "l");
                    // Counts distinct vehicles, so several active assignments on one vehicle count
                    // once.
                    frow["allocated"] = Scalar($"SELECT COUNT(DISTINCT fa.vehicle_code) FROM fleet_assignments fa WHERE fa.status = N'Active'{liveFA}");
                    frow["driversExpiring"] = Scalar($@"SELECT COUNT(*) FROM fleet_drivers d WHERE ISNULL(d.status, N'Active') = N'Active'
                                                      AND d.license_expiry IS NOT NULL AND d.license_expiry <= '{d30}'{Live("fleet_drivers", "d")}");
                    // Pending deduction logs are counted without a date range.
                    frow["pendingDed"] = Scalar($"SELECT COUNT(*) FROM fleet_logs l WHERE l.ded_status = N'Pending'{liveL}");
                    // Each non-disposed vehicle is attributed to the project of its most recent
                    // active assignment by from_date, or else to its own project_code. Vehicles
                    // with neither are grouped under an empty code.
                    var fbp = Q($@"SELECT ISNULL(NULLIF(x.pc, N''), N'') AS pc, ISNULL(NULLIF(p.{name}, N''), p.aname) AS n, COUNT(*) AS c FROM (
                                      SELECT ISNULL((SELECT TOP 1 fa.project_code FROM fleet_assignments fa WHERE fa.vehicle_code = v.code AND fa.status = N'Active'{liveFA}
                                                     ORDER BY fa.from_date DESC), v.project_code) AS pc
                                      FROM fleet_vehicles v WHERE ISNULL(v.status, N'Active') <> N'Disposed'{Live("fleet_vehicles", "v")}) x
                                  LEFT JOIN projects p ON p.code = x.pc
                                  GROUP BY ISNULL(NULLIF(x.pc, N''), N''), ISNULL(NULLIF(p.{name}, N''), p.aname)
                                  ORDER BY COUNT(*) DESC");
                    // A vehicle with no project gets an empty label instead of a dangling " — "
                    // separator.
                    frow["byProject"] = fbp.Rows.Cast<DataRow>().Select(x => (object)new object[] { Str(x, "pc") == "" ? "" : Str(x, "pc") + " — " + Str(x, "n"), I(x, "c") }).ToList();
                    // Fleet cost data is built only when amounts may be shown, so costMonth and
                    // cost6 are absent otherwise.
                    if (!hideAmounts)
                    {
                        var cm = Q($@"SELECT l.log_type AS t, SUM(ISNULL(l.amount, 0)) AS a, COUNT(*) AS c FROM fleet_logs l
                                      WHERE l.log_date >= '{mtd}' AND l.log_date < '{D(today.AddDays(1))}'{liveL}
                                      GROUP BY l.log_type");
                        // Month-to-date cost per log type. Types totalling zero are dropped, and
                        // the rest are ordered by amount, largest first.
                        frow["costMonth"] = cm.Rows.Cast<DataRow>().Where(x => M(x, "a") != 0).OrderByDescending(x => M(x, "a"))
                            .Select(x => (object)new object[] { Str(x, "t"), Math.Round(M(x, "a"), 0), I(x, "c") }).ToList();
                        var m6 = new DateTime(today.Year, today.Month, 1).AddMonths(-5);
                        // Splits each month's cost into Fuel, Maintenance and everything else, so
                        // the three series add up to the month's total.
                        var ct6 = Q($@"SELECT YEAR(l.log_date) AS y, MONTH(l.log_date) AS m,
                                             SUM(CASE WHEN l.log_type = N'Fuel' THEN ISNULL(l.amount, 0) ELSE 0 END) AS fu,
                                             SUM(CASE WHEN l.log_type = N'Maintenance' THEN ISNULL(l.amount, 0) ELSE 0 END) AS mt,
                                             SUM(CASE WHEN l.log_type NOT IN (N'Fuel', N'Maintenance') THEN ISNULL(l.amount, 0) ELSE 0 END) AS ot
                                      FROM fleet_logs l WHERE l.log_date >= '{D(m6)}' AND l.log_date < '{D(today.AddDays(1))}'{liveL}
                                      GROUP BY YEAR(l.log_date), MONTH(l.log_date)");
                        var mk = Enumerable.Range(0, 6).Select(i => m6.AddMonths(i)).ToList();
                        // Same per-month lookup as the overtime trend; months with no logs show 0
                        // in all three series.
                        DataRow ctr(DateTime mm) => ct6.Rows.Cast<DataRow>().FirstOrDefault(x => I(x, "y") == mm.Year && I(x, "m") == mm.Month);
                        frow["cost6"] = new
                        {
                            labels = mk.Select(x => x.ToString("yyyy-MM", Inv)).ToList(),
                            fuel = mk.Select(x => ctr(x) is DataRow d ? Math.Round(M(d, "fu"), 0) : 0m).ToList(),
                            maint = mk.Select(x => ctr(x) is DataRow d ? Math.Round(M(d, "mt"), 0) : 0m).ToList(),
                            other = mk.Select(x => ctr(x) is DataRow d ? Math.Round(M(d, "ot"), 0) : 0m).ToList()
                        };
                    }
                    // The fleet card is written only when the summary row came back, even though
                    // the sub-queries ran independently.
                    o["fleet"] = frow;
                }
            }

            // ---------- بطاقة تقنية المعلومات (الأصول والصلاحيات والطلبات والخروج) ----------
            if (it && Q_("ItAssetsForm", "ItAccessForm", "ItRequestsForm", "ItExitForm"))
            {
                string liveAs = Live("it_assets", "a");
                string dend = D(today.AddDays(30));
                // A NULL status counts as InStock. gone covers Retired and Lost, and lost is
                // counted again on its own so it can be reported.
                var ags = Q($@"SELECT ISNULL(a.asset_type, N'Other') AS t,
                                     SUM(CASE WHEN a.status = N'Assigned' THEN 1 ELSE 0 END) AS asg,
                                     SUM(CASE WHEN ISNULL(a.status, N'InStock') = N'InStock' THEN 1 ELSE 0 END) AS stk,
                                     SUM(CASE WHEN a.status = N'Repair' THEN 1 ELSE 0 END) AS rep,
                                     SUM(CASE WHEN a.status IN (N'Retired', N'Lost') THEN 1 ELSE 0 END) AS gone,
                                     SUM(CASE WHEN a.status = N'Lost' THEN 1 ELSE 0 END) AS lost
                              FROM it_assets a WHERE 1 = 1{liveAs}
                              GROUP BY ISNULL(a.asset_type, N'Other')");
                var itr = new Dictionary<string, object>();
                var rows = ags.Rows.Cast<DataRow>().Select(x => new { t = Str(x, "t"), asg = I(x, "asg"), stk = I(x, "stk"), rep = I(x, "rep"), gone = I(x, "gone"), lost = I(x, "lost") }).ToList();
                // The total covers only assigned, in-stock and repair assets; retired and lost
                // assets are left out.
                itr["total"] = rows.Sum(x => x.asg + x.stk + x.rep);
                itr["assigned"] = rows.Sum(x => x.asg);
                itr["inStock"] = rows.Sum(x => x.stk);
                itr["repair"] = rows.Sum(x => x.rep);
                itr["lost"] = rows.Sum(x => x.lost);
                // Types whose live assets add up to zero are omitted. Each row is [type, assigned,
                // in stock, repair].
                itr["types"] = rows.Where(x => x.asg + x.stk + x.rep > 0).OrderByDescending(x => x.asg + x.stk + x.rep)
                    .Select(x => (object)new object[] { x.t, x.asg, x.stk, x.rep }).ToList();
                // Warranty counts only end dates from today through thirty days ahead, excluding
                // retired and lost assets.
                itr["warrantyExpiring"] = Scalar($@"SELECT COUNT(*) FROM it_assets a WHERE a.status NOT IN (N'Retired', N'Lost')
                                                    AND a.warranty_end IS NOT NULL AND a.warranty_end >= '{td}' AND a.warranty_end <= '{dend}'{liveAs}");
                // The licence count has no lower bound, so licences that have already expired are
                // included.
                itr["licenseExpiring"] = Scalar($"SELECT COUNT(*) FROM it_assets a WHERE a.status NOT IN (N'Retired', N'Lost')\n" +
                                                   $"                                                   AND a.license_expiry IS NOT NULL AND a.license_expiry <= '{dend}'{liveAs}");
                itr["accessActive"] = Scalar($"SELECT COUNT(*) FROM it_access x WHERE ISNULL(x.status, N'Active') = N'Active'{Live("it_access", "x")}");
                string liveR = Live("it_requests", "q");
                itr["reqOpen"] = Scalar($"SELECT COUNT(*) FROM it_requests q WHERE q.status = N'Open'{liveR}");
                // Late means still Open with a due date before today.
                itr["reqLate"] = Scalar($"SELECT COUNT(*) FROM it_requests q WHERE q.status = N'Open' AND q.due_date IS NOT NULL AND q.due_date < '{td}'{liveR}");
                // Counts distinct employees who are no longer active but still hold an assigned
                // asset or an active access grant.
                itr["exitPending"] = Scalar($@"SELECT COUNT(DISTINCT e.emp_code) FROM employees e
                    WHERE NOT (ISNULL(e.is_active, 1) = 1 AND e.emp_status = N'Active')
                      AND (EXISTS (SELECT 1 FROM it_assets a WHERE a.assigned_to = e.emp_code AND a.status = N'Assigned'{liveAs})
                           OR EXISTS (SELECT 1 FROM it_access x WHERE x.emp_code = e.emp_code AND ISNULL(x.status, N'Active') = N'Active'{Live("it_access", "x")}))");
                o["it"] = itr;
            }

            // ---------- أرقام مُمرَّرة من المستدعي ----------
            if (pro.HasValue) o["pro"] = new { posted = pro.Value.posted, draft = pro.Value.draft, forReview = pro.Value.forReview };

            // Returns the root dictionary; keys for denied or empty sections are simply absent.
            return o;
        }

        /// <summary>
        /// تطبيع اسم للمقارنة: تُقَصّ المسافات وتُوحَّد وتُكبَّر الأحرف، ليلتقي موقع سكن الموظف
        /// بأسماء المخيمات رغم اختلاف المسافات.
        /// </summary>
        private static string AccomKey(string s)
            => Regex.Replace((s ?? "").Trim(), @"\s+", " ").ToUpperInvariant();

        /// <summary>تحليل تاريخ آمن: يقبل DateTime أو نصاً؛ يعيد null للقيم غير الصالحة أو السابقة لعام 1901.</summary>
        private static DateTime? SafeDate(object? o)
        {
            try
            {
                // A DateTime value is used directly. Anything else is converted to invariant text
                // and parsed, and a parse failure is caught below and returns null.
                var vd = o is DateTime dt ? dt : DateTime.Parse(Convert.ToString(o, Inv) ?? "", Inv);
                // Years before 1901 are treated as placeholders and give null. The time of day is
                // dropped so comparisons against month ends work by whole days.
                return vd.Year >= 1901 ? vd.Date : (DateTime?)null;
            }
            catch { return null; }
        }

        /// <summary>
        /// فئة طلب معلق → شاشة معالجته؛ أي فئة أخرى تذهب إلى صندوق الطلبات.
        /// </summary>
        public static string ApprovalForm(string category) => category switch
        {
            "Leave" => "PendingLeaveApprovalsForm",
            "Overtime" => "OvertimeBatchesForm",
            "Transfer" => "TransferRequestsForm",
            "Requisition" => "JobRequisitionsForm",
            "Offer" => "RecOfferApprovalForm",
            "Resignation" => "ResignationRequestsForm",
            "Rejoin" => "ReturnFromLeaveForm",
            _ => "ApprovalsInboxForm",
        };

        /// <summary>
        /// Mutable per-site totals. Beds and Alloc come from the camp query, and Emp is increased
        /// by the housing loop each time an employee location matches one of Keys.
        /// </summary>
        private sealed class AccomSite { public string Name = ""; public string[] Keys = Array.Empty<string>(); public int Beds; public int Alloc; public int Emp; }
    }
}
