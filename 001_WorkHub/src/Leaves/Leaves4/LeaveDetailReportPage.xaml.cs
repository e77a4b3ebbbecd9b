/*
 * Builds a leave-request report page that reads leave requests, with their employee, lookup and
 * project data, into rows for a grid, then exports or prints them. The constructor seeds five date
 * ranges with the current month and fills the filter combos. Pressing Show runs LoadData, which
 * turns ticked ranges and combo choices into SQL, applies the status filter in memory, and stores
 * the result in _all. ApplyFilter narrows _all by the search text into _shown and recomputes the
 * counters. Export, print and the print caption all read _shown and the filter state left by the
 * last Show.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Leaves.Leaves4
{
    /// <summary>
    /// تقرير الإجازات التفصيلي — كل طلبات الإجازة في فترة، بفلاتر متعددة
    /// (القسم / المشروع / الموقع / الحالة / النوع / فئة الدفع / المسمى / الموظف)،
    /// مع فترات المغادرة والوصول والعودة للعمل (عرض يدوي + تصدير + طباعة + مساعدة).
    /// </summary>
    public partial class LeaveDetailReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language index taken from App at construction; 0 means Arabic (see Ar), and any other
        /// value gives the English texts and name columns.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private bool Ar => _language == 0;

        /// <summary>
        /// Every row returned by the last LoadData after the status filter, before the search box
        /// is applied.
        /// </summary>
        private List<LeaveDetailRow> _all = new();
        /// <summary>
        /// Rows left after the search filter; the grid, the counters, export and print all read
        /// this list.
        /// </summary>
        private List<LeaveDetailRow> _shown = new();
        /// <summary>
        /// Caption parts for the ticked date ranges, rebuilt by each LoadData and read later by
        /// FilterCaption.
        /// </summary>
        private readonly List<string> _caption = new();
        /// <summary>
        /// Column-existence results keyed "table.column", compared without regard to case and
        /// shared by all instances, so each column is checked against the schema only once per
        /// process.
        /// </summary>
        private static readonly Dictionary<string, bool> _colCache = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Reads the cell's text and parses it, dropping any time part; null, DBNull or text that
        /// doesn't parse gives null instead of throwing.
        /// </summary>
        internal static DateTime? ToDate(object o) =>
            o != null && o != DBNull.Value && DateTime.TryParse(o.ToString(), out var v) ? v.Date : (DateTime?)null;
        /// <summary>
        /// Wraps a value in double quotes and doubles any inner quote, so a value such as He said
        /// "hi" becomes "He said ""hi""" and can hold commas; null becomes an empty quoted field.
        /// </summary>
        internal static string CsvQuote(string? v) => "\"" + (v ?? "").Replace("\"", "\"\"") + "\"";

        public LeaveDetailReportPage()
        {
            InitializeComponent();
            this._language = App.Language;
            this._isDarkMode = App.IsDarkMode;
            // If the permission gate refuses, the constructor stops here, so the combos stay empty
            // and the language and theme are never applied.
            if (!Services.PermissionGate.RequireReportAccess(this, "leaves", true)) return;

            // فترة افتراضية: الشهر الحالي لكل نطاق (علِّم المربع لتفعيل النطاق)
            var now = DateTime.Today;
            // Last day of the month is the first of next month minus one day, so a leap-year
            // February ends on the 29th.
            var first = new DateTime(now.Year, now.Month, 1);
            var last = first.AddMonths(1).AddDays(-1);
            // Each pair is a From/To picker for one range. All five get the same month, but a
            // range only counts once its checkbox is ticked.
            foreach (var (f, t) in new[] { (dpStartFrom, dpStartTo), (dpEndFrom, dpEndTo), (dpRejoinFrom, dpRejoinTo), (dpDepartFrom, dpDepartTo), (dpArrivalFrom, dpArrivalTo) })
            { f.SelectedDate = first; t.SelectedDate = last; }

            // Language runs before LoadCombos because LoadCombos and the column headers read Ar
            // and the labels set here.
            ApplyLanguage();
            ApplyTheme(this._isDarkMode);
            LoadCombos();
            // Project/location combos are set up separately and any failure is swallowed, so the
            // page still opens without them.
            try { Helpers.ProjLocFilter.Init(cmbProjectF, cmbLocationF, lblProjF, lblLocF, this._language); } catch { }
        }

        /// <summary>
        /// Fills each lookup combo from its own table. Every list starts with an "All" entry whose
        /// Id is empty, which LoadData and FilterCaption treat as no filter. Each query sits in its
        /// own try, so one missing table leaves only that combo empty.
        /// </summary>
        private void LoadCombos()
        {
            // Lookup tables keep an Arabic name in aname and an English one in ename; when the
            // chosen column is empty, the queries fall back to aname.
            var nameCol = Ar ? "aname" : "ename";
            // الأقسام
            try
            {
                // Only active departments are listed, and a NULL is_active counts as active.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL(NULLIF({nameCol}, N''), aname) AS n FROM departments WHERE ISNULL(is_active, 1) = 1 ORDER BY n");
                var items = new List<LookupOption> { new LookupOption { Id = "", Name = Ar ? "— الكل —" : "— All —" } };
                foreach (DataRow r in dt.Rows) items.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["n"]?.ToString() ?? "" });
                cmbDept.DisplayMemberPath = "Name"; cmbDept.SelectedValuePath = "Id"; cmbDept.ItemsSource = items; cmbDept.SelectedIndex = 0;
            }
            catch { }
            // أنواع الإجازات
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL(NULLIF({nameCol}, N''), aname) AS n FROM leave_types ORDER BY n");
                var items = new List<LookupOption> { new LookupOption { Id = "", Name = Ar ? "— الكل —" : "— All —" } };
                foreach (DataRow r in dt.Rows) items.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["n"]?.ToString() ?? "" });
                cmbType.DisplayMemberPath = "Name"; cmbType.SelectedValuePath = "Id"; cmbType.ItemsSource = items; cmbType.SelectedIndex = 0;
            }
            catch { }
            // المسميات الوظيفية
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL(NULLIF({nameCol}, N''), aname) AS n FROM job_titles ORDER BY n");
                var items = new List<LookupOption> { new LookupOption { Id = "", Name = Ar ? "— الكل —" : "— All —" } };
                foreach (DataRow r in dt.Rows) items.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["n"]?.ToString() ?? "" });
                cmbJob.DisplayMemberPath = "Name"; cmbJob.SelectedValuePath = "Id"; cmbJob.ItemsSource = items; cmbJob.SelectedIndex = 0;
            }
            catch { }
            // فئات الدفع (من بيانات الموظفين)
            try
            {
                // Pay categories come from the distinct employment_type values actually used by
                // employees, not from the type table. The codes are compared as text so that
                // numeric and string codes match, and a code with no named type shows the raw
                // code.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT DISTINCT e.employment_type AS c, ISNULL(NULLIF(et.{nameCol}, N''), ISNULL(et.aname, e.employment_type)) AS n
                         FROM employees e LEFT JOIN employment_types et ON CONVERT(NVARCHAR(20), et.code) = CONVERT(NVARCHAR(20), e.employment_type)
                         WHERE ISNULL(e.employment_type, N'') <> N'' ORDER BY n");
                var items = new List<LookupOption> { new LookupOption { Id = "", Name = Ar ? "— الكل —" : "— All —" } };
                foreach (DataRow r in dt.Rows) items.Add(new LookupOption { Id = r["c"]?.ToString() ?? "", Name = r["n"]?.ToString() ?? "" });
                cmbPayCat.DisplayMemberPath = "Name"; cmbPayCat.SelectedValuePath = "Id"; cmbPayCat.ItemsSource = items; cmbPayCat.SelectedIndex = 0;
            }
            catch { }
            // الموظفون
            try
            {
                // Employee names fall back to the Arabic full name when the chosen language's name
                // is empty.
                var nf = Ar ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT emp_code, ISNULL(NULLIF({nf}, N''), full_name_ar) AS n FROM employees ORDER BY emp_code");
                var items = new List<LookupOption> { new LookupOption { Id = "", Name = Ar ? "— الكل —" : "— All —" } };
                foreach (DataRow r in dt.Rows)
                {
                    var code = r["emp_code"]?.ToString() ?? "";
                    // The display text pairs the formatted employee number with the name, while Id
                    // keeps the raw emp_code that LoadData compares with lr.emp_id.
                    items.Add(new LookupOption { Id = code, Name = $"{Helpers.EmpNoDisplay.Display(code)} — {r["n"]}" });
                }
                cmbEmp.DisplayMemberPath = "Name"; cmbEmp.SelectedValuePath = "Id"; cmbEmp.ItemsSource = items; cmbEmp.SelectedIndex = 0;
            }
            catch { }
            // الحالة
            var st = new List<LookupOption>
            {
                new LookupOption { Id = "", Name = Ar ? "— الكل —" : "— All —" },
                new LookupOption { Id = "A", Name = Ar ? "✅ معتمدة" : "✅ Approved" },
                new LookupOption { Id = "R", Name = Ar ? "❌ مرفوضة" : "❌ Rejected" },
                new LookupOption { Id = "P", Name = Ar ? "⏳ قيد الاعتماد" : "⏳ Pending" },
                new LookupOption { Id = "C", Name = Ar ? "🚫 ملغاة" : "🚫 Cancelled" }
            };
            // The status Ids are the same one-letter keys that StatusKeyOf returns, because
            // LoadData filters rows by comparing the two.
            cmbStatus.DisplayMemberPath = "Name"; cmbStatus.SelectedValuePath = "Id"; cmbStatus.ItemsSource = st; cmbStatus.SelectedIndex = 0;

            // ComboBox قابلة للبحث في القوائم الطويلة.
            try { Helpers.ComboSearch.Attach(cmbDept); Helpers.ComboSearch.Attach(cmbJob); Helpers.ComboSearch.Attach(cmbEmp); } catch { }
        }

        /// <summary>
        /// Reports whether a column exists by asking INFORMATION_SCHEMA, caching the answer in
        /// _colCache. A failed query is cached as false, so that column is treated as absent for
        /// the rest of the process.
        /// </summary>
        private static bool HasCol(string table, string col)
        {
            var key = table + "." + col;
            if (_colCache.TryGetValue(key, out var v)) return v;
            try { v = DatabaseHelper.ExecuteQuery($"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '{table}' AND COLUMN_NAME = '{col}'").Rows.Count > 0; }
            catch { v = false; }
            // Assigns into the cache and returns the same value in one expression.
            return _colCache[key] = v;
        }

        /// <summary>نطاق تاريخ إن علِّم مربعه (وإلا يُتجاهل)، مرتّب المنطرفين.</summary>
        private static string Range(CheckBox chk, DatePicker a, DatePicker b, string expr, List<string> cap, string label)
        {
            // An unticked range adds nothing, neither a condition nor a caption part.
            if (chk.IsChecked != true) return "";
            // A picker with no date falls back to today.
            var f = (a.SelectedDate ?? DateTime.Today).Date; var t = (b.SelectedDate ?? DateTime.Today).Date;
            // Reversed ends are swapped, so From on the 31st and To on the 1st still give a range
            // from the 1st to the 31st.
            if (t < f) (f, t) = (t, f);
            cap.Add($"{label} {f:yyyy-MM-dd} ← {t:yyyy-MM-dd}");
            // Returns a condition to append to the WHERE clause, such as " AND lr.start_date
            // BETWEEN 'from' AND 'to'", using ISO dates so the server reads them the same in any
            // culture.
            return $" AND {expr} BETWEEN '{f:yyyy-MM-dd}' AND '{t:yyyy-MM-dd}'";
        }

        /// <summary>
        /// Maps the free-text status column to one key, trimmed and without regard to case. "Taken"
        /// or "Completed" give A, "Declined" gives R, either spelling of cancelled gives C, and
        /// anything else, including an empty status, counts as pending P.
        /// </summary>
        private static string StatusKeyOf(string? s)
        {
            switch ((s ?? "").Trim().ToLowerInvariant())
            {
                case "approved": case "taken": case "completed": return "A";
                case "rejected": case "declined": return "R";
                case "canceled": case "cancelled": return "C";
                default: return "P";
            }
        }

        /// <summary>
        /// Builds and runs one query for the report, then converts each row into a LeaveDetailRow.
        /// Optional columns are probed with HasCol so the same SQL works whether or not a database
        /// has them. Any exception ends up as a red status message, and _all keeps its previous
        /// contents.
        /// </summary>
        private void LoadData()
        {
            try
            {
                var nf = Ar ? "full_name_ar" : "full_name_en";
                var nfAlt = Ar ? "full_name_en" : "full_name_ar";
                var nameCol = Ar ? "aname" : "ename";
                // Actual return prefers actual_return_date and falls back to actual_return when
                // both exist; with neither column the expression is the literal NULL, which also
                // turns off the Rejoin range below.
                var actRetExpr = HasCol("leave_requests", "actual_return_date")
                    ? (HasCol("leave_requests", "actual_return") ? "COALESCE(lr.actual_return_date, lr.actual_return)" : "lr.actual_return_date")
                    : "NULL";
                // Approval date uses approved_date, approval_date or both merged, whichever exist,
                // otherwise NULL.
                var apprExpr = HasCol("leave_requests", "approved_date")
                    ? (HasCol("leave_requests", "approval_date") ? "COALESCE(lr.approved_date, lr.approval_date)" : "lr.approved_date")
                    : (HasCol("leave_requests", "approval_date") ? "lr.approval_date" : "NULL");
                var hasDel = HasCol("leave_requests", "is_deleted");
                // is_deleted is cast to lower-case text so that both a bit 1 and a 'true' string
                // are excluded, while NULL is treated as '0' and kept.
                var delCond = hasDel ? " AND ISNULL(LOWER(CONVERT(VARCHAR(10), lr.is_deleted)), '0') NOT IN ('1','true')" : "";
                var flightDepExpr = HasCol("leave_requests", "flight_departure_date") ? "lr.flight_departure_date" : "NULL";
                // Expected arrival is the flight return date when recorded, otherwise the day
                // after the leave ends, so this range always has something to filter on.
                var flightRetExpr = HasCol("leave_requests", "flight_return_date") ? "COALESCE(lr.flight_return_date, DATEADD(DAY, 1, lr.end_date))" : "DATEADD(DAY, 1, lr.end_date)";

                // Cleared before the ranges are rebuilt, so the caption matches only this run's
                // ticked ranges.
                _caption.Clear();
                // شروط النطاقات كلها تلقائيًا (وأصغر تاريخ/وأكبر تاريخ ← نستخدمهما للفترة الجذرية)
                var extra = new System.Text.StringBuilder(" WHERE 1 = 1" + delCond);
                extra.Append(Range(chkStart, dpStartFrom, dpStartTo, "lr.start_date",
                    _caption, Ar ? "البداية:" : "Start:"));
                extra.Append(Range(chkEnd, dpEndFrom, dpEndTo, "lr.end_date",
                    _caption, Ar ? "النهاية:" : "End:"));
                // Rejoin and Departure ranges are added only when their column exists, because
                // comparing the literal NULL with BETWEEN would match no rows.
                if (actRetExpr != "NULL")
                    extra.Append(Range(chkRejoin, dpRejoinFrom, dpRejoinTo, actRetExpr,
                        _caption, Ar ? "العودة للعمل:" : "Rejoin:"));
                if (flightDepExpr != "NULL")
                    extra.Append(Range(chkDepart, dpDepartFrom, dpDepartTo, flightDepExpr,
                        _caption, Ar ? "المغادرة:" : "Departure:"));
                extra.Append(Range(chkArrival, dpArrivalFrom, dpArrivalTo, flightRetExpr,
                    _caption, Ar ? "الوصول المتوقع:" : "Expected arrival:"));

                // الفترة الجذرية = MIN/MAX من كل النطاقات المفعّلة
                var allFrom = new[] { (chkStart, dpStartFrom), (chkEnd, dpEndFrom), (chkRejoin, dpRejoinFrom), (chkDepart, dpDepartFrom), (chkArrival, dpArrivalFrom) };
                // Matches allFrom index by index, so each i refers to the same range's From and To
                // pickers.
                var allTo = new[] { (chkStart, dpStartTo), (chkEnd, dpEndTo), (chkRejoin, dpRejoinTo), (chkDepart, dpDepartTo), (chkArrival, dpArrivalTo) };
                // Today serves as the starting value for both bounds, and also as the value that
                // says no range has been taken yet.
                DateTime minFrom = DateTime.Today, maxTo = DateTime.Today;
                for (int i = 0; i < allFrom.Length; i++)
                {
                    if (allFrom[i].Item1.IsChecked == true)
                    {
                        var fd = (allFrom[i].Item2.SelectedDate ?? DateTime.Today).Date;
                        var td = (allTo[i].Item2.SelectedDate ?? DateTime.Today).Date;
                        // While both bounds still equal today, the ticked range replaces them with
                        // its own ends in order; after that each later range can only widen them.
                        // With no range ticked, both stay today.
                        if (minFrom == DateTime.Today && maxTo == DateTime.Today)
                        { minFrom = fd < td ? fd : td; maxTo = fd < td ? td : fd; }
                        else
                        { if (fd < minFrom) minFrom = fd; if (td > maxTo) maxTo = td; }
                    }
                }
                // The overall span is used only by the project/location condition below, not by
                // the date ranges, which were already appended.
                var f = minFrom.ToString("yyyy-MM-dd");
                var t = maxTo.ToString("yyyy-MM-dd");
                // فلتر المسمى الوظيفي
                var fJob = (cmbJob.SelectedValue)?.ToString() ?? "";
                // Single quotes in combo values are doubled before being placed inside the N'...'
                // literal; codes are compared as NVARCHAR text so numeric and string keys match.
                if (fJob.Length > 0) extra.Append($" AND CONVERT(NVARCHAR(20), e.job_title_id) = N'{fJob.Replace("'", "''")}'");
                // فلتر فئة الدفع
                var fPayCat = (cmbPayCat.SelectedValue)?.ToString() ?? "";
                if (fPayCat.Length > 0) extra.Append($" AND CONVERT(NVARCHAR(20), e.employment_type) = N'{fPayCat.Replace("'", "''")}'");
                var fEmp = (cmbEmp.SelectedValue)?.ToString() ?? "";
                if (fEmp.Length > 0) extra.Append($" AND lr.emp_id = N'{fEmp.Replace("'", "''")}'");
                var fDept = (cmbDept.SelectedValue)?.ToString() ?? "";
                if (fDept.Length > 0) extra.Append($" AND CONVERT(NVARCHAR(20), e.dept_id) = N'{fDept.Replace("'", "''")}'");
                var fType = (cmbType.SelectedValue)?.ToString() ?? "";
                if (fType.Length > 0) extra.Append($" AND CONVERT(NVARCHAR(20), lr.leave_type_id) = N'{fType.Replace("'", "''")}'");
                // فلتر المشروع / الموقع
                extra.Append(Helpers.ProjLocFilter.Cond(cmbProjectF, cmbLocationF, f, t, "e"));

                // Everything except the main table is a LEFT JOIN, so a request whose employee or
                // lookup row is missing is still listed, with empty names.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT lr.request_code, lr.emp_id, ISNULL(e.ee_no, N'') AS ee_no,
       ISNULL(NULLIF(e.{nf}, N''), ISNULL(e.{nfAlt}, N'')) AS ename,
       ISNULL(NULLIF(d.{nameCol}, N''), ISNULL(d.aname, N'')) AS dept,
       ISNULL(NULLIF(j.{nameCol}, N''), ISNULL(j.aname, N'')) AS job,
       ISNULL(NULLIF(et.{nameCol}, N''), ISNULL(et.aname, ISNULL(e.employment_type, N''))) AS paycat,
       {flightDepExpr} AS depart, {flightRetExpr} AS arrival,
       ISNULL(NULLIF(lt.{nameCol}, N''), ISNULL(lt.aname, N'')) AS ltype,
       lr.start_date, lr.end_date, ISNULL(lr.total_days, 0) AS total_days, ISNULL(lr.status, N'') AS status,
       {actRetExpr} AS act_ret, {apprExpr} AS ap_date, ISNULL(p.name, CONVERT(NVARCHAR(30), lr.approved_by)) AS ap_by,
       ISNULL(lr.reason, N'') AS reason, ISNULL(lr.rejection_reason, N'') AS rej,
       ISNULL(pj.pcode, ISNULL(w.project_code, N'')) AS pcode,
       ISNULL(NULLIF(pr.{nameCol}, N''), ISNULL(pr.aname, N'')) AS pname,
       ISNULL(NULLIF(w.{nameCol}, N''), ISNULL(w.aname, N'')) AS loc
FROM leave_requests lr
LEFT JOIN employees e ON e.emp_code = lr.emp_id
LEFT JOIN departments d ON d.code = e.dept_id
LEFT JOIN job_titles j ON j.code = e.job_title_id
LEFT JOIN employment_types et ON CONVERT(NVARCHAR(20), et.code) = CONVERT(NVARCHAR(20), e.employment_type)
LEFT JOIN leave_types lt ON lt.code = lr.leave_type_id
LEFT JOIN pass p ON CONVERT(NVARCHAR(30), p.code) = CONVERT(NVARCHAR(30), lr.approved_by)
LEFT JOIN work_locations w ON CONVERT(NVARCHAR(20), w.code) = CONVERT(NVARCHAR(20), e.work_location_id)
OUTER APPLY (SELECT TOP 1 pa.project_code AS pcode FROM project_manpower_assign pa
              WHERE pa.emp_code = lr.emp_id AND ISNULL(pa.is_deleted, 0) = 0 AND ISNULL(pa.status, N'') IN (N'Active', N'Transferred', N'Ended')
                AND (pa.start_date IS NULL OR pa.start_date <= lr.start_date) AND (pa.end_date IS NULL OR pa.end_date >= lr.start_date)
              ORDER BY pa.start_date DESC) pj
LEFT JOIN projects pr ON pr.code = ISNULL(pj.pcode, w.project_code)
{extra}
ORDER BY lr.start_date, ename");

                // Status is filtered here in memory rather than in SQL, because the stored status
                // text has several spellings that only StatusKeyOf folds into one key.
                var sKey = (cmbStatus.SelectedValue)?.ToString() ?? "";
                _all = new List<LeaveDetailRow>();
                foreach (DataRow r in dt.Rows)
                {
                    var key = StatusKeyOf(r["status"]?.ToString());
                    if (sKey.Length > 0 && key != sKey) continue;

                    // End date is read once because it feeds both To and the expected-return
                    // fallback.
                    var end = ToDate(r["end_date"]);
                    var pcode = r["pcode"]?.ToString()?.Trim() ?? "";
                    var pname = r["pname"]?.ToString()?.Trim() ?? "";
                    var by = r["ap_by"]?.ToString()?.Trim() ?? "";
                    var apd = ToDate(r["ap_date"]);
                    var reason = r["reason"]?.ToString()?.Trim() ?? "";
                    var rej = r["rej"]?.ToString()?.Trim() ?? "";

                    // Project shows "code — name", only the code when no name was found, or
                    // nothing without a code. Expected return falls back to the end date plus one
                    // day. Notes show the prefixed rejection reason only for rejected requests
                    // that have one, and the request reason otherwise.
                    var row = new LeaveDetailRow
                    {
                        Code = r["request_code"]?.ToString() ?? "",
                        EmpCode = r["emp_id"]?.ToString() ?? "",
                        EmpNo = Helpers.EmpNoDisplay.Display(r["emp_id"]?.ToString()),
                        Name = r["ename"]?.ToString() ?? "",
                        Dept = r["dept"]?.ToString() ?? "",
                        Job = r["job"]?.ToString() ?? "",
                        PayCat = r["paycat"]?.ToString() ?? "",
                        Depart = ToDate(r["depart"]),
                        Project = pcode.Length == 0 ? "" : (pname.Length > 0 ? pcode + " — " + pname : pcode),
                        Location = r["loc"]?.ToString() ?? "",
                        LeaveType = r["ltype"]?.ToString() ?? "",
                        From = ToDate(r["start_date"]),
                        To = end,
                        Days = r["total_days"] == DBNull.Value ? 0m : Convert.ToDecimal(r["total_days"]),
                        ExpReturn = ToDate(r["arrival"]) ?? (end.HasValue ? end.Value.AddDays(1) : (DateTime?)null),
                        ActReturn = ToDate(r["act_ret"]),
                        StatusKey = key,
                        StatusText = Ar
                            ? key switch { "A" => "✅ معتمدة", "R" => "❌ مرفوضة", "C" => "🚫 ملغاة", _ => "⏳ قيد الاعتماد" }
                            : key switch { "A" => "✅ Approved", "R" => "❌ Rejected", "C" => "🚫 Cancelled", _ => "⏳ Pending" },
                        StatusBrush = TB(key switch { "A" => "#16A34A", "R" => "#DC2626", "C" => "#64748B", _ => "#D97706" }),
                        ApprovalText = string.Join(" · ", new[] { by, apd?.ToString("yyyy-MM-dd") ?? "" }.Where(x => x.Length > 0)),
                        Notes = key == "R" && rej.Length > 0 ? (Ar ? "سبب الرفض: " : "Rejected: ") + rej : reason
                    };
                    // Rows keep the SQL order, by start date and then name.
                    _all.Add(row);
                }

                // The search box is reapplied to the new rows, so the grid and counters stay in
                // step with the current search text.
                ApplyFilter();
                // The count is of rows after the status filter but before the search, so it can
                // differ from the grid count shown in K1.
                UpdateStatus(Ar ? $"تم التحميل — {_all.Count} طلب" : $"Loaded — {_all.Count} requests", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Narrows _all into _shown and recomputes the seven counters from _shown, so every counter
        /// follows both the server-side filters and the search text.
        /// </summary>
        private void ApplyFilter()
        {
            // Search is a lower-case substring match on a space-joined line of the main text
            // fields; an empty box shows a copy of all rows.
            var q = (txtSearch.Text ?? "").Trim().ToLowerInvariant();
            _shown = q.Length == 0 ? _all.ToList() : _all.Where(r =>
                $"{r.EmpNo} {r.EmpCode} {r.Name} {r.Dept} {r.Job} {r.PayCat} {r.Project} {r.Location} {r.LeaveType} {r.Code}".ToLowerInvariant().Contains(q)).ToList();

            dgItems.ItemsSource = _shown;
            var today = DateTime.Today;
            txtK1.Text = _shown.Count.ToString();
            // Counts distinct employee codes, so one employee with three requests adds 1 here and
            // 3 to K1.
            txtK2.Text = _shown.Select(r => r.EmpCode).Distinct().Count().ToString();
            txtK3.Text = _shown.Count(r => r.StatusKey == "A").ToString();
            txtK4.Text = _shown.Count(r => r.StatusKey == "R").ToString();
            // Cancelled rows (key C) have no counter, so K3 + K4 + K5 can be less than K1.
            txtK5.Text = _shown.Count(r => r.StatusKey == "P").ToString();
            // Approved days are summed as decimals and printed with at most one decimal in
            // invariant culture, so 12.5 shows as "12.5" and 3.0 as "3".
            txtK6.Text = _shown.Where(r => r.StatusKey == "A").Sum(r => r.Days).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
            // Not-returned counts approved leaves with no actual return whose expected return is
            // today or earlier; a row with no expected return is not counted.
            txtK7.Text = _shown.Count(r => r.StatusKey == "A" && r.ActReturn == null && r.ExpReturn != null && r.ExpReturn.Value <= today).ToString();
        }

        private void BtnShow_Click(object s, RoutedEventArgs e) => LoadData();
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();
        /// <summary>
        /// Joins the ticked range captions from the last Show with the display names of the
        /// non-"All" combo choices, separated by " · ". The ranges reflect the last LoadData, while
        /// the combos reflect whatever is selected now.
        /// </summary>
        private string FilterCaption()
        {
            var parts = new List<string>(_caption);
            var fJob = cmbJob.SelectedValue?.ToString() ?? "";
            if (fJob.Length > 0) parts.Add((Ar ? "المسمى: " : "Designation: ") + (cmbJob.SelectedItem as LookupOption)?.Name);
            var fPayCat = cmbPayCat.SelectedValue?.ToString() ?? "";
            if (fPayCat.Length > 0) parts.Add((Ar ? "فئة الدفع: " : "Pay category: ") + (cmbPayCat.SelectedItem as LookupOption)?.Name);
            var fEmp = cmbEmp.SelectedValue?.ToString() ?? "";
            if (fEmp.Length > 0) parts.Add((Ar ? "الموظف: " : "Employee: ") + (cmbEmp.SelectedItem as LookupOption)?.Name);
            var fDept = cmbDept.SelectedValue?.ToString() ?? "";
            if (fDept.Length > 0) parts.Add((Ar ? "القسم: " : "Department: ") + (cmbDept.SelectedItem as LookupOption)?.Name);
            var fStatus = cmbStatus.SelectedValue?.ToString() ?? "";
            if (fStatus.Length > 0) parts.Add((Ar ? "الحالة: " : "Status: ") + (cmbStatus.SelectedItem as LookupOption)?.Name);
            var fType = cmbType.SelectedValue?.ToString() ?? "";
            if (fType.Length > 0) parts.Add((Ar ? "النوع: " : "Type: ") + (cmbType.SelectedItem as LookupOption)?.Name);
            return string.Join(" · ", parts);
        }

        // ------------------------------------------------------------- Export --
        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Export uses _shown, so the file holds exactly the rows the search box currently
                // lets through.
                if (_shown.Count == 0) { UpdateStatus(Ar ? "لا توجد بيانات للتصدير" : "No data to export", false); return; }
                var sfd = new Microsoft.Win32.SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = $"Leave_History_{DateTime.Now:yyyyMMdd}" };
                if (sfd.ShowDialog() != true) return;
                // The column order here must match the value order in the loop below, because the
                // header line and the data lines are built separately.
                var cols = new[] { colNo, colName, colDept, colJob, colPayCat, colProject, colLoc, colType, colFrom, colTo,
                                   colDays, colDepart, colExpRet, colActRet, colStatus, colApprover, colNotes };
                var lines = new List<string> { string.Join(",", cols.Select(c => CsvQuote(c.Header?.ToString()))) };
                foreach (var r in _shown)
                    lines.Add(string.Join(",", new[] { r.EmpNo, r.Name, r.Dept, r.Job, r.PayCat, r.Project, r.Location, r.LeaveType,
                        r.FromText, r.ToText, r.DaysText, r.DepartText, r.ExpReturnText, r.ActReturnText, r.StatusText, r.ApprovalText, r.Notes }.Select(CsvQuote)));
                // Lines are joined with CRLF and written as UTF-8 with a byte-order mark, which
                // marks the file's encoding for the Arabic text.
                System.IO.File.WriteAllText(sfd.FileName, string.Join("\r\n", lines), new System.Text.UTF8Encoding(true));
                UpdateStatus(Ar ? "تم التصدير" : "Exported", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // -------------------------------------------------------------- Print --
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Print hands data to the preview through App-wide static fields, so everything
                // below fills those fields before the window opens.
                if (_shown.Count == 0) { UpdateStatus(Ar ? "لا توجد بيانات" : "No data", false); return; }

                App.doc_orin = "2";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = FilterCaption();
                // The printed summary repeats counters K1 to K6 with their labels; K7 is left out.
                App.rep_sub_hed2 = $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text} | {lblK4.Text}: {txtK4.Text} | {lblK5.Text}: {txtK5.Text} | {lblK6.Text}: {txtK6.Text}";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = Helpers.ProjLocFilter.Caption(cmbProjectF, cmbLocationF, _language);
                // These App fields are static and keep whatever an earlier print left in them, so
                // each slot range is reset before this report's own columns are filled.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // Twelve columns are printed: department, pay category, location, approver and
                // notes are left out. Widths pair with headers by index.
                var headers = new[] { colNo, colName, colJob, colProject, colType, colFrom, colTo, colDays, colDepart, colExpRet, colActRet, colStatus };
                var widths = new[] { 2.0, 5.2, 2.6, 3.0, 2.1, 1.9, 1.9, 1.1, 1.9, 1.9, 1.9, 1.8 };
                // n is one past the last used column (13), so columns 13 to 26 get zero width.
                int n = headers.Length + 1;
                for (int i = 0; i < headers.Length; i++) { App.rep_cols[i + 1] = headers[i].Header?.ToString() ?? ""; App.rep_cols_w[i + 1] = widths[i]; }
                for (int i = n; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Each data array gets one more slot than there are rows; the last slot stays
                // null.
                int len = _shown.Count + 1;
                App.data1 = new string[len]; App.data2 = new string[len]; App.data3 = new string[len]; App.data4 = new string[len];
                App.data5 = new string[len]; App.data6 = new string[len]; App.data7 = new string[len]; App.data8 = new string[len];
                App.data9 = new string[len]; App.data10 = new string[len]; App.data11 = new string[len]; App.data12 = new string[len];
                App.data13 = new string[len]; App.data14 = new string[len]; App.data15 = new string[len]; App.data16 = new string[len];
                App.data17 = new string[len]; App.data18 = new string[len]; App.data19 = new string[len]; App.data20 = new string[len];
                App.data21 = new string[len]; App.data22 = new string[len]; App.data23 = new string[len]; App.data24 = new string[len];
                App.data25 = new string[len]; App.data26 = new string[len];
                App.datasignature1 = new string[len]; App.datasignature2 = new string[len]; App.datasignature3 = new string[len]; App.datasignature4 = new string[len];
                App.datasignature5 = new string[len]; App.datasignature6 = new string[len]; App.datasignature7 = new string[len]; App.datasignature8 = new string[len];
                App.datasignature9 = new string[len]; App.datasignature10 = new string[len]; App.datasignature11 = new string[len]; App.datasignature12 = new string[len];
                App.datasignature13 = new string[len]; App.datasignature14 = new string[len];
                App.datalast1 = new string[len]; App.datalast2 = new string[len]; App.datalast3 = new string[len]; App.datalast4 = new string[len];
                App.datalast5 = new string[len]; App.datalast6 = new string[len]; App.datalast7 = new string[len]; App.datalast8 = new string[len];
                App.datalast9 = new string[len]; App.datalast10 = new string[len]; App.datalast11 = new string[len]; App.datalast12 = new string[len];
                App.datalast13 = new string[len]; App.datalast14 = new string[len];
                App.data_back_color = new System.Drawing.Color[len]; App.data_Fore_color = new System.Drawing.Color[len];

                // Only data1 to data12 are filled, in the same order as the twelve headers above;
                // the other arrays stay all-null.
                for (int i = 0; i < _shown.Count; i++)
                {
                    var r = _shown[i];
                    App.data1[i] = r.EmpNo; App.data2[i] = r.Name; App.data3[i] = r.Job; App.data4[i] = r.Project;
                    App.data5[i] = r.LeaveType; App.data6[i] = r.FromText; App.data7[i] = r.ToText; App.data8[i] = r.DaysText;
                    App.data9[i] = r.DepartText; App.data10[i] = r.ExpReturnText; App.data11[i] = r.ActReturnText; App.data12[i] = r.StatusText;
                }
                App.ReportName = txtPageTitle.Text;
                var win = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Minimize only hides the page; its data and filters stay as they were.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object sender, RoutedEventArgs e) => Windows.ScreenHelp.Show(this, null);
        /// <summary>
        /// Inside the desktop window the page asks it to close the current page; otherwise, when
        /// its parent is a ContentControl, it removes itself by clearing that content.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl c) c.Content = null;
        }

        /// <summary>
        /// Shows a message both as a toast and in the status bar, with a green dot for success and
        /// red for failure. A toast failure is swallowed so the status bar still updates.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }
        /// <summary>
        /// Builds a brush from a hex string; a malformed string would throw, and every caller here
        /// passes a fixed value.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Switches the page colors by setting the grid background and overwriting the brush keys
        /// in this control's own resource dictionary; the flag is kept so print preview gets the
        /// same theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// Sets every visible text and the flow direction (right-to-left for Arabic). It must run
        /// before export or print, because both copy the column headers set here.
        /// </summary>
        private void ApplyLanguage()
        {
            var a = Ar;
            FlowDirection = a ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = a ? "تقرير الإجازات التفصيلي" : "Leave Detail Report";
            txtPageSubtitle.Text = a ? "كل طلبات الإجازة في فترة، حسب القسم أو المشروع أو الموقع، مع الحالة وتاريخ العودة" : "All leave requests in a period by department, project or location, with status and return date";
            txtShow.Text = a ? "🔄 عرض" : "🔄 Show";
            lblDept.Text = a ? "القسم:" : "Department:";
            lblStatusF.Text = a ? "الحالة:" : "Status:";
            lblType.Text = a ? "نوع الإجازة:" : "Leave type:";
            lblPayCat.Text = a ? "فئة الدفع:" : "Pay category:";
            lblJob.Text = a ? "المسمى الوظيفي:" : "Designation:";
            lblEmp.Text = a ? "الموظف:" : "Employee:";
            lblStart.Text = a ? "بداية الإجازة بين:" : "Leave start between:";
            lblEnd.Text = a ? "نهاية الإجازة بين:" : "Leave end between:";
            lblRejoin.Text = a ? "العودة للعمل بين:" : "Rejoin date between:";
            lblDepart.Text = a ? "المغادرة بين:" : "Departure between:";
            lblArrival.Text = a ? "الوصول المتوقع بين:" : "Expected arrival between:";
            var tip = a ? "علِّم لتفعيل هذا النطاق" : "Tick to apply this range";
            foreach (var c in new CheckBox[] { chkStart, chkEnd, chkRejoin, chkDepart, chkArrival })
                c.ToolTip = tip;
            lblSearch.Text = a ? "بحث:" : "Search:";
            lblK1.Text = a ? "طلبات" : "Requests";
            lblK2.Text = a ? "موظفون" : "Employees";
            lblK3.Text = a ? "معتمدة" : "Approved";
            lblK4.Text = a ? "مرفوضة" : "Rejected";
            lblK5.Text = a ? "قيد الاعتماد" : "Pending";
            lblK6.Text = a ? "أيام معتمدة" : "Approved days";
            lblK7.Text = a ? "لم يعودوا بعد" : "Not returned yet";

            // The employee-number header comes from the shared helper and is not switched by
            // language here.
            colNo.Header = Helpers.EmpNoDisplay.HeaderText;
            colName.Header = a ? "الموظف" : "Employee";
            colDept.Header = a ? "القسم" : "Department";
            colProject.Header = a ? "المشروع" : "Project";
            colJob.Header = a ? "المسمى الوظيفي" : "Designation";
            colPayCat.Header = a ? "فئة الدفع" : "Pay category";
            colDepart.Header = a ? "المغادرة" : "Departure";
            colLoc.Header = a ? "الموقع" : "Location";
            colType.Header = a ? "النوع" : "Type";
            colFrom.Header = a ? "من" : "From";
            colTo.Header = a ? "إلى" : "To";
            colDays.Header = a ? "الأيام" : "Days";
            colExpRet.Header = a ? "الوصول المتوقع" : "Expected arrival";
            colActRet.Header = a ? "العودة للعمل" : "Rejoin date";
            colStatus.Header = a ? "الحالة" : "Status";
            colApprover.Header = a ? "المعتمِد / التاريخ" : "Approver / date";
            colNotes.Header = a ? "السبب / سبب الرفض" : "Reason / rejection";
            txtStatus.Text = a ? "اختر الفترة والفلاتر ثم اضغط «عرض»" : "Choose the period and filters, then press Show";
        }
    }
}
