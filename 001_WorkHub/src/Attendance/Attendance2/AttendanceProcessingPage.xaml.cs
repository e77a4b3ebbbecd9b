/*
 * Loads raw daily attendance rows for a date range into a preview grid and computes, in memory,
 * work hours, late and early minutes, rest-day status and overtime for each row. LoadData first
 * fills several caches (schedules, off days, approved permissions, rate overrides) and reads the
 * shift, multiplier and rate caches that the constructor and Refresh load. It sets the shift,
 * hourly rate, rest-day flag and overtime multiplier on each ProcessingItem before
 * CalculatePreview runs. ProcessItems writes each row through ProcessSingleItem as one SQL
 * transaction covering daily_attendance, absences, late arrivals, early departures and overtime,
 * while BtnPostOT_Click writes only overtime_entries. Both paths read the old overtime codes
 * before writing, queue their deletion, push the fresh rows to the sync queue and then reload the
 * grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Windows;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Controls;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance2
{
    public partial class AttendanceProcessingPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table targeted by the load query, the processing UPDATE and its sync push; the other
        /// table names are written directly into their SQL.
        /// </summary>
        private const string TABLE_NAME = "daily_attendance";

        /// <summary>
        /// A value of 0 selects Arabic texts, Arabic name columns (aname, full_name_ar) and
        /// right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Copied from App at construction and updated by ApplyTheme; handed to the help window so
        /// it opens in the same theme.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The grid's item source; LoadData clears and refills this same instance, so every reload,
        /// including the one after processing or posting, discards selections and in-memory notes.
        /// </summary>
        private ObservableCollection<ProcessingItem> _items = new();
        /// <summary>
        /// Overtime type to multiplier. Seeded with four built-in values, then overwritten by
        /// active overtime_rules rows; LoadData falls back to 1.0 for a type that is missing.
        /// </summary>
        private Dictionary<string, decimal> _otMultipliers = new();
        /// <summary>
        /// Keys shaped employee|yyyy-MM-dd|type, rebuilt on each load; HasApprovedPermission builds
        /// the same key, so the date format on both sides must stay identical.
        /// </summary>
        private readonly HashSet<string> _approvedPermissions = new();
        /// <summary>
        /// 'All' adds no subsidiary condition to the load query; any other value is compared with
        /// employees.subsidiary_id.
        /// </summary>
        private string _filterSubsidiary = "All";
        /// <summary>
        /// Active shifts ordered by start time; searched by code in ResolveEmployeeShift and by
        /// nearest start time in FindBestShift.
        /// </summary>
        private List<(int code, TimeSpan start, TimeSpan end, int breakMin, int graceIn, int graceOut)> _allShifts = new();
        /// <summary>
        /// Employee code to schedule id and default shift id, each 0 when not set; keys compare
        /// ignoring case.
        /// </summary>
        private Dictionary<string, (int sched, int shift)> _empSched = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Schedule code to two seven-slot arrays indexed by DayOfWeek, so slot 0 is Sunday, in the
        /// same order as DayCols.
        /// </summary>
        private Dictionary<int, (int[] shifts, bool[] offs)> _schedDays = new();
        /// <summary>
        /// Per-employee off-day flags; when an employee has an entry here it fully replaces the
        /// schedule's off days in IsScheduledOff.
        /// </summary>
        private Dictionary<string, bool[]> _customOff = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds only the overtime types actually read from active overtime_rules; LoadData types a
        /// rest day as Holiday only when Holiday is in this set, so the built-in Holiday seed alone
        /// never switches the type.
        /// </summary>
        private HashSet<string> _otTypesInDb = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Index i matches (int)DayOfWeek == i; LoadScheduleMaps builds column names such as
        /// monday_shift_id and monday_off from these prefixes.
        /// </summary>
        private static readonly string[] DayCols = { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };

        // Sync
        private SyncService? _syncService;

        // ── إعدادات حساب الإضافي (OT) ──
        private enum OTRateMode { Calculated, Fixed }            // اختيار طريقة حساب معدل الساعة
        /// <summary>
        /// Stays Calculated when regional_settings has no row, cannot be read, or holds any method
        /// other than 'fixed'.
        /// </summary>
        private OTRateMode _otRateMode = OTRateMode.Calculated;
        /// <summary>
        /// Used only in Fixed mode and only when above zero; otherwise ComputeHourlyRate falls
        /// through to the salary formula.
        /// </summary>
        private decimal _otFixedRate = 0m;                        // المعدل الثابت

        // ── سجلات الإضافي التي تنشئها هذه الشاشة ──
        // ترحيل (من شاشة المعالجة) + معالجة تلقائية: نفس الشرط مرة واحدة كي لا تنحرف الشاشتان
        internal const string ProcOtReasonSql = "(reason LIKE N'%معالجة تلقائية%' OR reason LIKE N'Auto-processed%' OR reason LIKE N'ترحيل من شاشة المعالجة%' OR reason LIKE N'Posted from processing page%')";

        // إدخال يدوي — لا نؤثر عليه أبداً، مهما تكرّر الترحيل
        internal const string ManualOtReasonSql = "NOT (ISNULL(reason,N'') LIKE N'%معالجة تلقائية%' OR ISNULL(reason,N'') LIKE N'Auto-processed%' OR ISNULL(reason,N'') LIKE N'ترحيل من شاشة المعالجة%' OR ISNULL(reason,N'') LIKE N'Posted from processing page%')";

        // وجود إدخال يدوي نشط (غير مرفوض، غير محذوف) ليوم معيّن
        internal static string ManualOtExistsSql(string empExpr, string dateExpr) =>
            $"EXISTS (SELECT 1 FROM overtime_entries mo WHERE mo.emp_id = {empExpr} AND CAST(mo.ot_date AS DATE) = {dateExpr} " +
            $"AND {ManualOtReasonSql} AND ISNULL(mo.status,N'') <> N'Rejected' " +
            $"AND ISNULL(LOWER(CONVERT(VARCHAR(10), mo.is_deleted)),'0') NOT IN ('1','true') AND ISNULL(mo.total_hours,0) > 0)";

        // سجلات الترحيل/الحساب التلقائي لنفس الموظف/اليوم (لا تشمل أبداً الإدخال اليدوي)
        private static string ProcOtDayWhere(string empIdValue, string attDate) =>
            $"emp_id=N'{empIdValue}' AND CAST(ot_date AS DATE)='{attDate}' AND {ProcOtReasonSql}";

        /// <summary>
        /// True when applied_to_payroll is null or anything other than 1/true once lowered; limits
        /// deletions and replacements to processing rows that are not marked as applied to payroll.
        /// </summary>
        private const string OtNotAppliedSql = "ISNULL(LOWER(CONVERT(VARCHAR(10), applied_to_payroll)), '0') NOT IN ('1','true')";

        /// <summary>أكواد أذون الإضافي لنفس الموظف/اليوم — تُحذف من السيرفر أيضاً عبر الطابور.</summary>
        private static List<string> GetReplacedOtCodes(string empIdValue, string attDate)
        {
            // Gathers the ot_code values of this screen's overtime rows for one employee and day,
            // so their removal can be queued to the server after the local rows are replaced.
            var codes = new List<string>();
            try
            {
                // The applied flag is computed with the same OtNotAppliedSql condition used by
                // BuildOvertimeSql, so both sides agree on what counts as applied. Callers pass a
                // code already passed through SafeString and a yyyy-MM-dd date.
                var t = DatabaseHelper.ExecuteQuery(
                    $"SELECT ot_code, CASE WHEN {OtNotAppliedSql} THEN 0 ELSE 1 END AS applied\n" +
                    $"                    FROM overtime_entries WHERE {ProcOtDayWhere(empIdValue, attDate)}");
                // If any matching row is marked applied, the whole list is discarded and an empty
                // one returned, so no server deletes are queued for that day.
                foreach (DataRow r in t.Rows)
                {
                    if (Convert.ToInt32(r["applied"]) == 1) return new List<string>();     // committed to payroll → do not touch
                    string? code = r["ot_code"]?.ToString()?.Trim();
                    // Blank codes are skipped, so QueueOtDeletes is never handed an empty ot_code.
                    if (!string.IsNullOrEmpty(code)) codes.Add(code!);
                }
            }
            catch { /* overtime_entries unavailable — skip, do not block */ }
            // When the query fails before the loop, the list is empty and the caller continues
            // without queued deletes.
            return codes;
        }

        /// <summary>يرسل حذف أكواد الإضافي إلى السيرفر عبر طابور المزامنة.</summary>
        private void QueueOtDeletes(List<string>? codes)
        {
            // Does nothing without a sync service or without codes. Each delete is tracked with id
            // 0 and a row holding only ot_code, passed as both row arguments.
            if (_syncService == null || codes == null || codes.Count == 0) return;
            foreach (string code in codes)
            {
                // Each code has its own try, so one failing TrackChange does not stop the
                // remaining codes.
                try
                {
                    var row = new Dictionary<string, object> { ["ot_code"] = code };
                    _syncService.TrackChange("overtime_entries", 0, "DELETE", row, row);
                }
                catch { /* ignore — local row is already gone */ }
            }
        }

        /// <summary>
        /// يوجد إضافي قابل للترحيل: ساعات إضافية وانصراف مسجَّل، ووردية معروفة أو يوم راحة به حضور.
        /// </summary>
        private static bool HasOvertime(ProcessingItem item) =>
            item.CalcOvertimeHours > 0 && item.CheckOutTime.HasValue &&
            (item.ShiftEnd.HasValue || (item.IsScheduledOff && item.CheckInTime.HasValue));

        /// <summary>
        /// يبني أمر ترحيل الإضافي لموظف/يوم: إدخال يدوي نشط ⇒ حذف سجلات المعالجة غير المطبَّقة على المرتبات فقط؛
        /// وإلا (ما لم يكن سجل المعالجة مطبَّقاً على المرتبات) ⇒ استبداله بسجل جديد بكود OT متسلسل.
        /// </summary>
        private string BuildOvertimeSql(ProcessingItem item, string empIdValue, string attDate, string pcNm, bool approved)
        {
            // approved ⇒ معتمد باسم المستخدم الحالي؛ وإلا معلّق بانتظار الاعتماد
            string apprExprLocal = approved ? $"N'Approved',{App.UserCode},GETDATE()" : "N'Pending',NULL,NULL";
            // The note goes into the reason column and must keep matching one of the
            // ProcOtReasonSql patterns: the Arabic texts hit the 'معالجة تلقائية' and 'ترحيل من
            // شاشة المعالجة' patterns, the English ones 'Auto-processed' and 'Posted from
            // processing page'. A non-matching text would make the row count as a manual entry
            // that later runs never replace.
            string autoNote = approved
                ? (_language == 0 ? "ترحيل من شاشة المعالجة — معتمد" : "Posted from processing page — approved")
                : (_language == 0 ? "معالجة تلقائية - بانتظار الاعتماد" : "Auto-processed - Pending approval");
            // Callers check HasOvertime first, which guarantees CheckOutTime and guarantees
            // ShiftEnd whenever the rest-day start (the check-in time) is not used.
            var sql = new System.Text.StringBuilder();

            // يوم راحة ⇒ الإضافي من وقت الحضور؛ وإلا من نهاية الوردية
            string startExpr = item.IsScheduledOff && item.CheckInTime.HasValue
                ? $"'{item.CheckInTime.Value.TimeOfDay:hh\\:mm\\:ss}'"
                : $"'{item.ShiftEnd.Value:hh\\:mm\\:ss}'";
            // Only the time of day is written, so a checkout moved to the next day still gives,
            // for example, 02:00:00 as end_time.
            string endExpr = $"'{item.CheckOutTime.Value.TimeOfDay:hh\\:mm\\:ss}'";

            // Three outcomes in one batch. An active manual entry for the day only removes this
            // screen's unapplied rows and inserts nothing, so manual hours are not doubled. An
            // applied processing row leaves the day untouched. Otherwise old unapplied processing
            // rows are deleted and one new row is inserted. Its code is the highest numeric OT-
            // suffix plus one, padded to five digits (OT-00041 ⇒ OT-00042), read with TABLOCKX and
            // HOLDLOCK hints; codes that do not cast to int are ignored by TRY_CAST. Numbers use
            // invariant culture, so the decimal separator is always a dot.
            sql.AppendLine(
                $"IF {ManualOtExistsSql("N'" + empIdValue + "'", "'" + attDate + "'")} " +
                $"BEGIN DELETE FROM overtime_entries WHERE {ProcOtDayWhere(empIdValue, attDate)} AND {OtNotAppliedSql}; END " +
                $"ELSE IF NOT EXISTS (SELECT 1 FROM overtime_entries WHERE {ProcOtDayWhere(empIdValue, attDate)} AND NOT ({OtNotAppliedSql})) " +
                $"BEGIN DELETE FROM overtime_entries WHERE {ProcOtDayWhere(empIdValue, attDate)} AND {OtNotAppliedSql}; " +
                "DECLARE @maxOT INT=ISNULL((SELECT MAX(TRY_CAST(REPLACE(ot_code,'OT-','') AS INT)) FROM overtime_entries WITH(TABLOCKX,HOLDLOCK)),0); " +
                "DECLARE @otCode NVARCHAR(20)=CONCAT('OT-',RIGHT('00000'+CAST((@maxOT+1) AS NVARCHAR),5)); " +
                "INSERT INTO overtime_entries(ot_code,emp_id,ot_date,start_time,end_time,total_hours,ot_type,multiplier,hourly_rate,ot_amount,status,approved_by,approval_date,reason,notes,company_id,created_by,created_date,Iding,pc_nm) " +
                $"VALUES(@otCode,N'{empIdValue}','{attDate}',{startExpr},{endExpr},{item.CalcOvertimeHours.ToString(CultureInfo.InvariantCulture)},N'{item.OTType}'," +
                $"{item.OTMultiplier.ToString(CultureInfo.InvariantCulture)},{item.HourlyRate.ToString(CultureInfo.InvariantCulture)},{item.CalcOTAmount.ToString(CultureInfo.InvariantCulture)},{apprExprLocal}," +
                $"N'{DatabaseHelper.SafeString(autoNote)}',N'{DatabaseHelper.SafeString(_language == 0 ? "من شاشة المعالجة — يحتاج اعتماد" : "From processing page — needs approval")}'," +
                $"{App.CompanyId},{App.UserCode},GETDATE(),{App.UserCode},N'{pcNm}'); END");

            // ProcessSingleItem appends this text inside its own TRY and transaction;
            // BtnPostOT_Click executes it by itself.
            return sql.ToString();
        }

        /// <summary>
        /// The permission check runs before any query, and the multiplier, rate and shift caches
        /// are filled before the first LoadData. No attendance data is loaded here; the grid stays
        /// empty until Load is pressed.
        /// </summary>
        public AttendanceProcessingPage()
        {
            InitializeComponent();
            // Language and theme are read once; ApplyTheme can later change the theme, but nothing
            // on the page changes the language afterwards.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // Requires edit permission on attendance
            if (!PermissionGate.CanEdit("attendance"))
            {
                // After DenyAndClose the constructor returns, so no caches, filters, texts or grid
                // source are set up.
                PermissionGate.DenyAndClose(this);
                return;
            }
            // The lambda runs each time the control raises Loaded, re-applying the button
            // permissions for the attendance area.
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "attendance");

            // A missing connection string or a failing SyncService constructor leaves _syncService
            // null; every sync call here then does nothing while the local writes still happen.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }
            // These three loads fill state that LoadData and CalculatePreview read but do not
            // reload; BtnRefresh_Click repeats them.
            LoadOvertimeMultipliers();
            LoadOTRateConfig();
            LoadAllShifts();
            
            // Default range is the last seven days through today; LoadData falls back to the same
            // range when a picker has no date.
            dpDateFrom.SelectedDate = DateTime.Today.AddDays(-7);
            dpDateTo.SelectedDate = DateTime.Today;
            
            // LoadFilters and LoadSubsidiaryFilter build their lists in the current language, so
            // they must run after _language is set.
            LoadFilters();
            LoadSubsidiaryFilter();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Bound once; later loads refill the same collection rather than replacing the source.
            dgItems.ItemsSource = _items;
        }

        private void LoadOvertimeMultipliers()
        {
            // Built-in multipliers are set first so they exist even when overtime_rules cannot be
            // read; a matching rule then overwrites them, e.g. a Normal rule of 1.25 replaces 1.0.
            _otMultipliers["Normal"] = 1.0m;
            _otMultipliers["Holiday"] = 2.0m;
            _otMultipliers["Night"] = 1.5m;
            _otMultipliers["Emergency"] = 2.5m;

            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT ot_type, multiplier FROM overtime_rules WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')");
                // Cleared only after the query succeeds, so a failed reload keeps the previously
                // found types.
                _otTypesInDb.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    string? otType = row["ot_type"]?.ToString()?.Trim();
                    // Rows with a blank type or a null multiplier are ignored and are not counted
                    // as types present in the database.
                    if (!string.IsNullOrEmpty(otType) && row["multiplier"] != DBNull.Value)
                    {
                        _otMultipliers[otType!] = Convert.ToDecimal(row["multiplier"]);
                        _otTypesInDb.Add(otType!);
                    }
                }
            }
            catch { }
        }

        // ── OT-01: اختيار طريقة معدل الساعة بالإضافي ──
        // 'calculated' = من المرتب; 'fixed' = من ot_fixed_rate (لو أكبر من صفر); + override الموظف يغلب الكل
        private void LoadOTRateConfig()
        {
            try
            {
                // Only the first regional_settings row is read. The method is trimmed and lowered,
                // so 'Fixed ' selects Fixed mode; a null rate becomes 0, which makes
                // ComputeHourlyRate skip Fixed mode.
                var dt = DatabaseHelper.ExecuteQuery("SELECT TOP 1 ISNULL(ot_rate_method,'calculated') AS method, ISNULL(ot_fixed_rate,0) AS rate FROM regional_settings");
                if (dt.Rows.Count > 0)
                {
                    string method = dt.Rows[0]["method"]?.ToString()?.Trim().ToLower() ?? "calculated";
                    _otRateMode = method == "fixed" ? OTRateMode.Fixed : OTRateMode.Calculated;
                    _otFixedRate = Convert.ToDecimal(dt.Rows[0]["rate"]);
                }
            }
            catch { }
        }

        // يحسب معدل الساعة — يطبّق أولوية الإعدادات (OT-01)
        private decimal ComputeHourlyRate(decimal basicSalary, decimal shiftHours, decimal empOverride = 0m)
        {
            // Example: salary 6000, eight shift hours, no override, Calculated mode ⇒ 6000 / 30 /
            // 8 = 25.0000 (rounded to four places). In Fixed mode with rate 40 the result is 40
            // whatever the salary. Zero salary or zero shift hours gives 0, which CalculatePreview
            // notes and which makes every overtime amount 0.
            if (empOverride > 0m) return empOverride;                                   // override الموظف يغلب
            if (_otRateMode == OTRateMode.Fixed && _otFixedRate > 0m) return _otFixedRate; // ثابت من الإعدادات
            // Calculated (الافتراضي): الشهري ÷ 30 ÷ ساعات الوردية
            if (basicSalary > 0 && shiftHours > 0) return Math.Round(basicSalary / 30m / shiftHours, 4);
            return 0m;
        }

        private void LoadAllShifts()
        {
            // Cleared before querying, so a failed query leaves no shifts and both shift fallbacks
            // in LoadData find nothing. Rows with a null start or end are dropped; the casts
            // expect time columns.
            _allShifts.Clear();
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT code, start_time, end_time, ISNULL(break_duration_min,0) AS brk, ISNULL(grace_in_min,0) AS gi, ISNULL(grace_out_min,0) AS go2 FROM work_shifts WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY start_time");
                foreach (DataRow r in dt.Rows)
                {
                    if (r["start_time"] != DBNull.Value && r["end_time"] != DBNull.Value)
                        _allShifts.Add((Convert.ToInt32(r["code"]), (TimeSpan)r["start_time"], (TimeSpan)r["end_time"],
                            Convert.ToInt32(r["brk"]), Convert.ToInt32(r["gi"]), Convert.ToInt32(r["go2"])));
                }
            }
            catch { }
        }

        /// <summary>أقرب وردية لوقت الحضور (حسب بداية الوردية).</summary>
        private (TimeSpan start, TimeSpan end, int breakMin, int graceIn, int graceOut)? FindBestShift(DateTime checkIn)
        {
            // Compares the time of day of the check-in with each shift start. Example: 07:50
            // against shifts starting at 08:00 and 16:00 gives 10 and 490 minutes, so the 08:00
            // shift is returned. On equal differences the strict comparison keeps the earlier
            // shift in start-time order.
            if (_allShifts.Count == 0) return null;
            TimeSpan t = checkIn.TimeOfDay;
            int best = -1;
            double bestDiff = double.MaxValue;
            for (int i = 0; i < _allShifts.Count; i++)
            {
                double diff = Math.Abs((t - _allShifts[i].start).TotalMinutes);
                if (diff < bestDiff) { bestDiff = diff; best = i; }
            }
            if (best < 0) return null;
            var s = _allShifts[best];
            return (s.start, s.end, s.breakMin, s.graceIn, s.graceOut);
        }

        /// <summary>
        /// Reads database flags: a real bool is returned as is, the texts '1', 'true' and 'True'
        /// are true, and null, DBNull or any other text such as 'TRUE' or 'yes' is false.
        /// </summary>
        private static bool ToBool(object v)
        {
            if (v == null || v == DBNull.Value) return false;
            if (v is bool b) return b;
            string s = (v.ToString() ?? "").Trim();
            return s == "1" || s == "true" || s == "True";
        }

        /// <summary>يحمّل جداول العمل: جدول/وردية كل موظف، ورديات وأيام راحة كل جدول، وأيام الراحة الخاصة بالموظف.</summary>
        private void LoadScheduleMaps()
        {
            // The three maps are cleared first and each block has its own try, so a failing query
            // leaves only its own map empty.
            _empSched.Clear();
            _schedDays.Clear();
            _customOff.Clear();
            try
            {
                // The employees query adapts to whether a schedule_id column exists; without it
                // every employee gets schedule 0 and only the default shift_id applies.
                bool hasSchedCol = DatabaseHelper.ExecuteQuery("SELECT TOP 1 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='schedule_id'").Rows.Count > 0;
                var dt = DatabaseHelper.ExecuteQuery("SELECT emp_code, " + (hasSchedCol ? "ISNULL(schedule_id,0)" : "0") + " AS sched, ISNULL(shift_id,0) AS shift FROM employees");
                foreach (DataRow r in dt.Rows)
                {
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    if (code.Length == 0) continue;
                    // Null or unparsable values become 0, which both ResolveEmployeeShift and
                    // IsScheduledOff treat as not set.
                    int.TryParse(r["sched"]?.ToString(), out int sched);
                    int.TryParse(r["shift"]?.ToString(), out int shift);
                    // A later row whose code matches ignoring case overwrites an earlier one.
                    _empSched[code] = (sched, shift);
                }
            }
            catch { }

            try
            {
                // Produces 'ISNULL(sunday_shift_id,0) AS sunday_s, sunday_off AS sunday_o' and the
                // same for the other six days, so work_schedules must have all fourteen columns or
                // this map stays empty.
                string cols = string.Join(", ", DayCols.Select(d => $"ISNULL({d}_shift_id,0) AS {d}_s, {d}_off AS {d}_o"));
                foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT code, " + cols + " FROM work_schedules").Rows)
                {
                    if (r["code"] == DBNull.Value) continue;
                    var shifts = new int[7];
                    var offs = new bool[7];
                    for (int i = 0; i < 7; i++)
                    {
                        // A day shift id of 0 means the schedule sets no shift for that day, and
                        // ResolveEmployeeShift falls back to the employee's default shift.
                        int.TryParse(r[DayCols[i] + "_s"]?.ToString(), out shifts[i]);
                        offs[i] = ToBool(r[DayCols[i] + "_o"]);
                    }
                    _schedDays[Convert.ToInt32(r["code"])] = (shifts, offs);
                }
            }
            catch { }

            try
            {
                // Same off-flag aliases as work_schedules (sunday_off AS sunday_o), without shift
                // ids.
                string cols = string.Join(", ", DayCols.Select(d => d + "_off AS " + d + "_o"));
                foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT emp_code, " + cols + " FROM employee_off_days").Rows)
                {
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    if (code.Length == 0) continue;
                    var offs = new bool[7];
                    for (int i = 0; i < 7; i++)
                        offs[i] = ToBool(r[DayCols[i] + "_o"]);
                    _customOff[code] = offs;
                }
            }
            catch { }
        }

        /// <summary>
        /// يحدد وردية الموظف ليوم الحضور:
        /// 1) إذا كان للموظف جدول عمل وله وردية لذلك اليوم → تلك الوردية.
        /// 2) وإلا → وردية الموظف الافتراضية. لا وردية ⇒ null.
        /// </summary>
        private (TimeSpan start, TimeSpan end, int breakMin, int graceIn, int graceOut)? ResolveEmployeeShift(string empCode, DateTime date)
        {
            // Example: an employee on schedule 3, whose Monday shift is 2, with default shift 1,
            // gets shift 2 on Mondays and shift 1 on days where schedule 3 has 0. An unknown
            // employee, no shift at either level, or a shift code missing from the active shifts
            // gives null.
            if (!_empSched.TryGetValue(empCode, out var emp)) return null;
            int dow = (int)date.DayOfWeek;
            int shiftCode = 0;
            if (emp.sched > 0 && _schedDays.TryGetValue(emp.sched, out var days) && days.shifts[dow] > 0)
                shiftCode = days.shifts[dow];
            if (shiftCode == 0) shiftCode = emp.shift;
            if (shiftCode == 0) return null;
            foreach (var s in _allShifts)
            {
                if (s.code == shiftCode)
                    return (s.start, s.end, s.breakMin, s.graceIn, s.graceOut);
            }
            return null;
        }

        /// <summary>هل هذا اليوم يوم راحة للموظف؟ (أيام الراحة الخاصة أولاً ثم جدول العمل)</summary>
        private bool IsScheduledOff(string empCode, DateTime date)
        {
            // Example: the schedule marks Friday off but the employee's own off-day row has Friday
            // false ⇒ Friday counts as a working day, because an own row decides alone and the
            // schedule is not consulted.
            int dow = (int)date.DayOfWeek;
            if (_customOff.TryGetValue(empCode, out var offs)) return offs[dow];
            return _empSched.TryGetValue(empCode, out var emp) && emp.sched > 0
                && _schedDays.TryGetValue(emp.sched, out var days) && days.offs[dow];
        }

        private void LoadFilters()
        {
            try
            {
                // Id 0 is the all-departments entry; LoadData adds a department condition only for
                // ids above 0. Names come from the language's name column.
                var deptItems = new List<LookupOption> { new LookupOption { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" } };
                string d = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {d} AS dname FROM departments WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY {d}");
                foreach (DataRow r in dt.Rows) deptItems.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["dname"]?.ToString()?.Trim() ?? "" });
                cmbDepartment.ItemsSource = deptItems;
                cmbDepartment.DisplayMemberPath = "Name";
                cmbDepartment.SelectedValuePath = "Id";
                cmbDepartment.SelectedIndex = 0;
            }
            catch { }

            // LoadData compares against these ids: 'raw' and 'incomplete' add conditions, 'all'
            // adds none. 'raw' is selected initially, so a first load shows only rows with a
            // check-in and either no checkout or zero work hours.
            var filterItems = new List<LookupOption>
            {
                new LookupOption { Id = "raw", Name = _language == 0 ? "📥 البيانات الخام فقط" : "📥 Raw Data Only" },
                new LookupOption { Id = "all", Name = _language == 0 ? "📋 كل السجلات" : "📋 All Records" },
                new LookupOption { Id = "incomplete", Name = _language == 0 ? "⚠ الناقصة (بدون check_out)" : "⚠ Incomplete (No checkout)" }
            };
            cmbFilter.ItemsSource = filterItems;
            cmbFilter.DisplayMemberPath = "Name";
            cmbFilter.SelectedValuePath = "Id";
            cmbFilter.SelectedIndex = 0;
        }

        private void LoadSubsidiaryFilter()
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nameCol}, aname) AS Name 
                    FROM subsidiaries 
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND is_active=1 
                    ORDER BY sort_order, {nameCol}");
                
                // The combo and its label are shown only when at least one active subsidiary
                // exists; otherwise its SelectedValue stays null and LoadData reads it as 'All'.
                if (dt.Rows.Count >= 1)
                {
                    // The 'All' id must match the literal that LoadData tests for.
                    var items = new List<LookupOption> { new LookupOption { Id = "All", Name = _language == 0 ? "— كل الشركات —" : "— All —" } };
                    foreach (DataRow r in dt.Rows)
                        items.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["Name"]?.ToString() ?? "" });
                    
                    cmbSubsidiary.ItemsSource = items;
                    cmbSubsidiary.DisplayMemberPath = "Name";
                    cmbSubsidiary.SelectedValuePath = "Id";
                    cmbSubsidiary.SelectedIndex = 0;
                    cmbSubsidiary.Visibility = Visibility.Visible;
                    lblSub.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        /// <summary>
        /// Loading happens only on this click or on Refresh; changing the pickers or filters does
        /// not reload by itself.
        /// </summary>
        private void BtnLoad_Click(object sender, RoutedEventArgs e) => LoadData();

        private void LoadData()
        {
            // Cleared before validation, so an invalid range or an exception leaves an empty grid
            // rather than stale rows.
            _items.Clear();
            try
            {
                // Example: From on the 10th and To on the 5th of a month ⇒ status message and
                // return with an empty grid.
                DateTime dateFrom = dpDateFrom.SelectedDate == default ? DateTime.Today.AddDays(-7) : dpDateFrom.SelectedDate;
                DateTime dateTo = dpDateTo.SelectedDate == default ? DateTime.Today : dpDateTo.SelectedDate;
                if (dateFrom > dateTo) { UpdateStatus(_language == 0 ? "تاريخ 'من' أكبر من 'إلى'" : "From > To date", false); return; }

                // Any non-int or missing selection means all departments.
                int deptId = cmbDepartment.SelectedValue is int did ? did : 0;
                string filter = cmbFilter.SelectedValue?.ToString() ?? "raw";
                
                // Get subsidiary filter
                _filterSubsidiary = cmbSubsidiary.SelectedValue?.ToString() ?? "All";

                // Attendance rows are joined to employees by code, so rows without a matching
                // employee are left out; department and shift are left-joined and yield nulls when
                // missing. The stored shift_id supplies the shift columns, and rows without a
                // match get a shift from the fallback further down.
                string query = $@"SELECT da.Id AS db_id, da.emp_id, da.attendance_date, da.check_in, da.check_out, da.punch2, da.punch3, da.punch4, da.punch5, da.shift_id, da.work_hours,
                    e.emp_code, ISNULL(e.full_name_{(_language == 0 ? "ar" : "en")}, e.full_name_en) AS emp_name,
                    ISNULL(e.basic_salary,0) AS basic_salary, ISNULL(dp.{(_language == 0 ? "aname" : "ename")},'') AS dept_name,
                    ws.start_time AS shift_start, ws.end_time AS shift_end,
                    ISNULL(ws.break_duration_min,0) AS break_min, ISNULL(ws.grace_in_min,0) AS grace_in, ISNULL(ws.grace_out_min,0) AS grace_out
                FROM {TABLE_NAME} da
                INNER JOIN employees e ON da.emp_id = e.emp_code
                LEFT JOIN departments dp ON e.dept_id = dp.code
                LEFT JOIN work_shifts ws ON da.shift_id = ws.code
                WHERE da.attendance_date BETWEEN '{dateFrom:yyyy-MM-dd}' AND '{dateTo:yyyy-MM-dd}'";

                // Example for 'raw': check-in 08:00, checkout 17:00 and work_hours 8.5 is excluded
                // as already processed; the same row with work_hours 0 is included.
                if (filter == "raw") query += " AND da.check_in IS NOT NULL AND (ISNULL(da.work_hours,0)=0 OR da.check_out IS NULL)";
                else if (filter == "incomplete") query += " AND da.check_in IS NOT NULL AND da.check_out IS NULL";
                if (deptId > 0) query += $" AND e.dept_id = {deptId}";
                if (_filterSubsidiary != "All") query += $" AND e.subsidiary_id = N'{DatabaseHelper.SafeString(_filterSubsidiary)}'";

                // Newest dates first, then employee code within a date.
                query += " ORDER BY da.attendance_date DESC, e.emp_code";

                // These three caches are rebuilt on every load, so changes to rate overrides,
                // permissions and schedules show up after Load; shift definitions and overtime
                // settings need Refresh.
                var empOtRates = GetEmployeeRateOverrides();
                LoadApprovedPermissions(); // الأذون المعتمدة → إلغاء التأخير المعذور في الحساب
                LoadScheduleMaps();
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(query).Rows)
                {
                    // Falls back to emp_id only when emp_code is null; the trimmed code is the key
                    // for every later cache lookup.
                    string empCodeSafe = r["emp_code"]?.ToString()?.Trim() ?? r["emp_id"]?.ToString()?.Trim() ?? "";

                    // Break and grace values start from the joined shift (0 when none) and may be
                    // replaced by the fallback shift below.
                    var item = new ProcessingItem
                    {
                        DbId = Convert.ToInt32(r["db_id"]),
                        EmpCode = empCodeSafe,
                        EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                        DeptName = r["dept_name"]?.ToString()?.Trim() ?? "",
                        AttDate = r["attendance_date"] != DBNull.Value ? Convert.ToDateTime(r["attendance_date"]) : DateTime.Today,
                        CheckInTime = r["check_in"] != DBNull.Value ? Convert.ToDateTime(r["check_in"]) : (DateTime?)null,
                        CheckOutTime = r["check_out"] != DBNull.Value ? Convert.ToDateTime(r["check_out"]) : (DateTime?)null,
                        Punch2 = r["punch2"] != DBNull.Value ? Convert.ToDateTime(r["punch2"]) : (DateTime?)null,
                        Punch3 = r["punch3"] != DBNull.Value ? Convert.ToDateTime(r["punch3"]) : (DateTime?)null,
                        Punch4 = r["punch4"] != DBNull.Value ? Convert.ToDateTime(r["punch4"]) : (DateTime?)null,
                        Punch5 = r["punch5"] != DBNull.Value ? Convert.ToDateTime(r["punch5"]) : (DateTime?)null,
                        ShiftId = r["shift_id"] != DBNull.Value ? Convert.ToInt32(r["shift_id"]) : 0,
                        BreakMin = Convert.ToInt32(r["break_min"]),
                        GraceInMin = Convert.ToInt32(r["grace_in"]),
                        GraceOutMin = Convert.ToInt32(r["grace_out"])
                    };

                    // تحديد الوردية الصحيحة
                    if (r["shift_start"] != DBNull.Value && r["shift_end"] != DBNull.Value)
                    {
                        // The shift stored on the attendance row wins over the schedule; its break
                        // and grace values were already copied from the join.
                        item.ShiftStart = (TimeSpan)r["shift_start"];
                        item.ShiftEnd = (TimeSpan)r["shift_end"];
                    }
                    else
                    {
                        // لا وردية في السجل ⇒ جدول الموظف، ثم أقرب وردية لوقت الحضور
                        var resolved = ResolveEmployeeShift(empCodeSafe, item.AttDate);
                        // Without a stored shift, the employee's shift for that weekday or default
                        // shift is used first, and only then the active shift starting nearest the
                        // check-in. A row with no check-in and no schedule shift keeps no shift.
                        if (resolved.HasValue)
                        {
                            item.ShiftStart = resolved.Value.start;
                            item.ShiftEnd = resolved.Value.end;
                            item.BreakMin = resolved.Value.breakMin;
                            item.GraceInMin = resolved.Value.graceIn;
                            item.GraceOutMin = resolved.Value.graceOut;
                        }
                        else if (item.CheckInTime != null)
                        {
                            var bestShift = FindBestShift(item.CheckInTime.Value);
                            if (bestShift != null)
                            {
                                item.ShiftStart = bestShift.Value.start; item.ShiftEnd = bestShift.Value.end;
                                item.BreakMin = bestShift.Value.breakMin; item.GraceInMin = bestShift.Value.graceIn;
                                item.GraceOutMin = bestShift.Value.graceOut;
                            }
                        }
                    }

                    // ── shift hours = total shift hours − break hours ──
                    if (item.ShiftStart.HasValue && item.ShiftEnd.HasValue)
                    {
                        // Example: shift 22:00–06:00 gives −8h, corrected to 8h; with a 60-minute
                        // break and DeductBreak on, ShiftHours becomes 7. If the break is as long
                        // as the shift or longer, the gross length is kept so the deduction cannot
                        // bring ShiftHours to zero or below.
                        TimeSpan sk = item.ShiftEnd.Value - item.ShiftStart.Value;
                        if (sk.TotalHours < 0) sk = sk.Add(TimeSpan.FromHours(24));  // night shift
                        decimal skGross = (decimal)sk.TotalHours;
                        decimal skBrk = (decimal)item.BreakMin / 60m;
                        // خصم الاستراحة (DeductBreak) → ساعات الوردية ناقص الاستراحة، ما لم تصبح صفراً أو أقل
                        decimal skNet = skGross - (OvertimeSettings.DeductBreak ? skBrk : 0m);
                        item.ShiftHours = skNet > 0m ? skNet : skGross;
                    }

                    // تطبيق الساعات القياسية (StandardHours)
                    item.ShiftHours = StandardHours.Apply(item.ShiftHours);

                    // ── SYK-06: normalize overnight times ──
                    if (item.CheckInTime != null && item.CheckOutTime != null)
                    {
                        // A checkout before 08:00 on the same date as a check-in after 12:00 is
                        // moved to the next day, e.g. in 20:00 and out 05:30 ⇒ out 05:30 the
                        // following day, a 9.5h span. A checkout already dated later is kept as it
                        // is.
                        var sp = item.CheckOutTime.Value - item.CheckInTime.Value;
                        if (sp.TotalHours < 0 || (sp.TotalHours < 6 && item.CheckOutTime.Value.TimeOfDay < TimeSpan.FromHours(8)))
                            item.CheckOutTime = item.CheckOutTime.Value.AddDays(0);   // no-op safety
                        // if checkout carries next day's date but early morning ⇒ it likely belongs to same day
                        if (item.CheckOutTime.Value.Date > item.CheckInTime.Value.Date
                            && item.CheckOutTime.Value.TimeOfDay < TimeSpan.FromHours(8))
                        {
                            // keep checkout date if check-out is clearly "next morning" after a just-past-midnight checkin
                        }
                        // check-in after noon and check-out before 8am ⇒ check-out belongs to the next day
                        else if (item.CheckOutTime.Value.TimeOfDay < TimeSpan.FromHours(8) && item.CheckInTime.Value.TimeOfDay > TimeSpan.FromHours(12))
                            item.CheckOutTime = item.CheckOutTime.Value.Date.AddDays(1).Add(item.CheckOutTime.Value.TimeOfDay);
                    }

                    // معدل الساعة (OT-01): override الموظف ← الثابت ← المحسوب من المرتب
                    decimal basicSalary = Convert.ToDecimal(r["basic_salary"]);
                    // The override comes from employees.hourly_rate, where 0 means none;
                    // ShiftHours here is the value after StandardHours.Apply.
                    decimal empOverride = empOtRates.TryGetValue(item.EmpCode, out var ov) ? ov : 0m;
                    item.HourlyRate = ComputeHourlyRate(basicSalary, item.ShiftHours, empOverride);

                    // Example: a day that is off for the employee, with Holiday present in
                    // overtime_rules ⇒ type Holiday at its rule multiplier; without such a rule
                    // the day is typed Normal at the Normal multiplier.
                    item.IsScheduledOff = IsScheduledOff(empCodeSafe, item.AttDate);
                    item.OTType = item.IsScheduledOff && _otTypesInDb.Contains("Holiday") ? "Holiday" : "Normal";
                    item.OTMultiplier = _otMultipliers.GetValueOrDefault(item.OTType, 1.0m);

                    // CalculatePreview reads the shift, ShiftHours, HourlyRate, IsScheduledOff and
                    // OTMultiplier, so it must stay after all of them are set.
                    CalculatePreview(item);
                    _items.Add(item);
                }

                // Summary cards and counts are computed from the finished list; an exception
                // inside the loop skips them and leaves the rows added so far with an error
                // status.
                UpdateSummaryCards();
                UpdateRecordsCount();
                UpdateStatus(_language == 0 ? $"تم تحميل {_items.Count} سجل" : $"Loaded {_items.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>معدل الساعة الخاص بكل موظف (hourly_rate) إن وُجد.</summary>
        private Dictionary<string, decimal> GetEmployeeRateOverrides()
        {
            // Keys are trimmed codes under the default case-sensitive comparer; a null hourly_rate
            // becomes 0, which ComputeHourlyRate treats as no override.
            var rates = new Dictionary<string, decimal>();
            try
            {
                var dt = DatabaseHelper.ExecuteQuery("SELECT emp_code, ISNULL(hourly_rate,0) AS hr FROM employees");
                foreach (DataRow r in dt.Rows)
                {
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    if (!string.IsNullOrEmpty(code))
                        rates[code] = Convert.ToDecimal(r["hr"]);
                }
            }
            catch { }
            return rates;
        }

        /// <summary>يحمّل الأذون المعتمدة (موظف|تاريخ|نوع).</summary>
        private void LoadApprovedPermissions()
        {
            // Only non-deleted rows with status exactly 'Approved' are kept; CONVERT style 23
            // gives a yyyy-mm-dd date, matching the key format of HasApprovedPermission.
            _approvedPermissions.Clear();
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT emp_id, CONVERT(varchar(10), permission_date, 23) AS pdate, permission_type
                    FROM attendance_permissions
                    WHERE status = 'Approved' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                
                foreach (DataRow dr in dt.Rows)
                {
                    string empId = dr["emp_id"]?.ToString()?.Trim() ?? "";
                    string pDate = dr["pdate"]?.ToString() ?? "";
                    string type = dr["permission_type"]?.ToString()?.Trim() ?? "";
                    // Rows with an empty employee or date are skipped; an empty type is stored but
                    // matches none of the types that ApplyApprovedPermissions looks up.
                    if (!string.IsNullOrEmpty(empId) && !string.IsNullOrEmpty(pDate))
                        _approvedPermissions.Add($"{empId}|{pDate}|{type}");
                }
            }
            catch { }
        }

        /// <summary>هل لدى الموظف إذن معتمد من النوع المحدد في هذا اليوم؟</summary>
        private bool HasApprovedPermission(string empCode, DateTime date, string type)
            => _approvedPermissions.Contains($"{empCode}|{date:yyyy-MM-dd}|{type}");

        /// <summary>
        /// يطبّق الأذون المعتمدة على الحساب: التأخير المعذور/الانصراف المبكر المعذور يُصفّران.
        /// يُستدعى من CalculatePreview بعد حساب التأخير/الانصراف الخام.
        /// </summary>
        private void ApplyApprovedPermissions(ProcessingItem item, List<string> notes)
        {
            // Runs after the raw late and early minutes and before the status is set, so an
            // excused late arrival also returns the status to Present. Example: 20 late minutes
            // plus an approved LateArrival ⇒ 0 minutes and a note. ShortLeave only adds a note and
            // changes no numbers.
            if (item.CalcLateMinutes > 0 && HasApprovedPermission(item.EmpCode, item.AttDate, "LateArrival"))
            {
                item.CalcLateMinutes = 0;
                notes.Add(_language == 0 ? "✅ تأخير معذور بإذن معتمد" : "✅ Late excused by approved permission");
            }
            if (item.CalcEarlyMinutes > 0 && HasApprovedPermission(item.EmpCode, item.AttDate, "EarlyLeave"))
            {
                item.CalcEarlyMinutes = 0;
                notes.Add(_language == 0 ? "✅ انصراف مبكر معذور بإذن معتمد" : "✅ Early leave excused by approved permission");
            }
            if (HasApprovedPermission(item.EmpCode, item.AttDate, "ShortLeave"))
            {
                notes.Add(_language == 0 ? "ℹ إذن مغادرة مؤقتة معتمد" : "ℹ Approved short-leave permission");
            }
        }

        /// <summary>حساب المعاينة — يحسب قيم الصف دون حفظ.</summary>
        private void CalculatePreview(ProcessingItem item)
        {
            // Fills the Calc fields and notes of one row without writing to the database; each row
            // takes one of three paths: no check-in, check-in without checkout, or both punches.
            var notes = new List<string>();

            // بلا حضور  ⇒ غائب
            if (item.CheckInTime == null)
            {
                // Absent rows get zero hours and overtime and return at once, so no permission,
                // late or overtime step runs for them.
                item.CalcStatus = "Absent"; item.CalcWorkHours = 0; item.CalcOvertimeHours = 0; item.CalcOTAmount = 0;
                notes.Add(_language == 0 ? "غائب — لا يوجد تسجيل دخول" : "Absent — no check-in");
                item.ProcessingNotes = string.Join(" • ", notes); return;
            }

            // حضور بلا انصراف
            if (item.CheckOutTime == null)
            {
                // Without a checkout no hours or overtime are counted, but lateness is still
                // measured unless the day is off. Example: shift 08:00, grace 10, check-in 08:12 ⇒
                // 12 minutes and status Late; 08:09 ⇒ 9 minutes, within grace, so 0. Past grace
                // the full count is kept, not only the excess.
                item.CalcStatus = "Present"; item.CalcWorkHours = 0; item.CalcOvertimeHours = 0; item.CalcOTAmount = 0;
                if (item.ShiftStart.HasValue && !item.IsScheduledOff)
                {
                    TimeSpan l = item.CheckInTime.Value.TimeOfDay - item.ShiftStart.Value;
                    // Partial minutes round up, so a check-in at 08:00:30 against 08:00 counts as
                    // 1 minute.
                    int m = l.TotalMinutes > 0 ? (int)Math.Ceiling(l.TotalMinutes) : 0;
                    item.CalcLateMinutes = m > item.GraceInMin ? m : 0;
                }
                ApplyApprovedPermissions(item, notes);
                if (item.CalcLateMinutes > 0) item.CalcStatus = "Late";
                notes.Add(_language == 0 ? "⚠ حضور بدون تسجيل خروج" : "⚠ Check-in without check-out");
                if (!item.ShiftStart.HasValue) notes.Add(_language == 0 ? "بدون وردية (8س افتراضي)" : "No shift (default 8h)");
                item.ProcessingNotes = string.Join(" • ", notes); return;
            }

            // الساعات الإجمالية بين الحضور والانصراف
            TimeSpan workSpan = item.CheckOutTime.Value - item.CheckInTime.Value;
            // A negative span is wrapped by 24h. Example: check-in 10:00 and checkout 02:00 on the
            // same date ⇒ −8h + 24h = 16h, which also triggers the cross-midnight note further
            // down.
            if (workSpan.TotalHours < 0) workSpan += TimeSpan.FromHours(24);
            decimal grossHours = (decimal)workSpan.TotalHours;
            // الاستراحة الفعلية من بصمات البريك (punch2..punch5)
            decimal? actualBreakHours = null;
            // Break punches count only when DeductBreak is on and punch2 and punch3 both exist;
            // punch4 and punch5 add a second break only as a pair. Example: 12:00–12:30 and
            // 15:00–15:15 ⇒ 0.75h actual break.
            bool doDeductBreak = OvertimeSettings.DeductBreak;
            if (doDeductBreak)
            {
                if (item.Punch2.HasValue && item.Punch3.HasValue)
                {
                    TimeSpan bSpan = item.Punch3.Value - item.Punch2.Value;
                    if (bSpan.TotalHours < 0) bSpan += TimeSpan.FromHours(24);
                    if (item.Punch4.HasValue && item.Punch5.HasValue)
                    {
                        TimeSpan b2 = item.Punch5.Value - item.Punch4.Value;
                        if (b2.TotalHours < 0) b2 += TimeSpan.FromHours(24);
                        if (b2.TotalHours > 0) bSpan += b2;
                    }
                    if (bSpan.TotalHours > 0) actualBreakHours = (decimal)bSpan.TotalHours;
                }
            }

            decimal workHours;
            // An actual break replaces the shift's break minutes even when it is longer; work
            // hours are floored at 0.
            if (actualBreakHours.HasValue)
            {
                workHours = grossHours - actualBreakHours.Value;
                if (workHours < 0) workHours = 0;
                notes.Add(_language == 0 ? $"استراحة فعلية {actualBreakHours.Value:F2}س" : $"Actual break {actualBreakHours.Value:F2}h");
            }
            else
            {
                // Without break punches the shift break is deducted only if DeductBreak is on and
                // gross time exceeds the break by more than half an hour. Example: 60-minute break
                // and 1.4h gross ⇒ 1.4 is not above 1.5, nothing deducted; 9h gross ⇒ 8h.
                decimal breakHours = (decimal)item.BreakMin / 60m;
                workHours = grossHours;
                if (doDeductBreak && breakHours > 0 && grossHours > breakHours + 0.5m)
                    workHours = grossHours - breakHours;
            }
            // The stored value is rounded to two places; the overtime difference below uses the
            // unrounded hours and rounds the difference itself.
            item.CalcWorkHours = Math.Round(workHours, 2);

            if (item.ShiftStart.HasValue)
            {
                // Same lateness rule as the no-checkout path, but computed for rest days too; the
                // rest-day branch clears it again.
                TimeSpan lSpan = item.CheckInTime.Value.TimeOfDay - item.ShiftStart.Value;
                int mr = lSpan.TotalMinutes > 0 ? (int)Math.Ceiling(lSpan.TotalMinutes) : 0;
                item.CalcLateMinutes = mr > item.GraceInMin ? mr : 0;
            }
            if (item.ShiftEnd.HasValue)
            {
                // Early minutes are shift end minus checkout time of day. Example: end 17:00, out
                // 16:40, grace 10 ⇒ 20 minutes; out after 17:00 gives a negative span and 0. A
                // checkout on a later date or at an earlier clock time than the check-in counts as
                // past midnight and is never early, unless the shift ends before it starts.
                TimeSpan eSpan = item.ShiftEnd.Value - item.CheckOutTime.Value.TimeOfDay;
                if (eSpan.TotalMinutes < 0 && item.CheckOutTime.Value.TimeOfDay < TimeSpan.FromHours(8)) eSpan = TimeSpan.Zero;
                // وردية نهارية وانصراف بعد منتصف الليل ⇒ ليس انصرافاً مبكراً
                bool outPastMidnight = item.CheckOutTime.Value.Date > item.CheckInTime.Value.Date || item.CheckOutTime.Value.TimeOfDay < item.CheckInTime.Value.TimeOfDay;
                if (outPastMidnight && !(item.ShiftStart.HasValue && item.ShiftEnd.Value < item.ShiftStart.Value)) eSpan = TimeSpan.Zero;
                int mre = eSpan.TotalMinutes > 0 ? (int)Math.Ceiling(eSpan.TotalMinutes) : 0;
                item.CalcEarlyMinutes = mre > item.GraceOutMin ? mre : 0;
            }
            // On a rest day every worked hour is overtime. Example: 6.5 work hours, multiplier
            // 2.0, rate 25 ⇒ 6.5 × 2.0 × 25 = 325.00 when ApplyMinimum leaves the hours unchanged.
            if (item.IsScheduledOff)
            {
                item.CalcLateMinutes = 0;
                item.CalcEarlyMinutes = 0;
                item.CalcOvertimeHours = OvertimeSettings.ApplyMinimum(Math.Round(workHours, 2)); // كل الساعات إضافي + الحد الأدنى إذا مفعّلة
                item.CalcOTAmount = Math.Round(item.CalcOvertimeHours * item.OTMultiplier * item.HourlyRate, 2);
                notes.Add(_language == 0 ? "🛌 يوم راحة — كل الساعات إضافى" : "🛌 Rest day — all hours are overtime");
            }
            else if (item.ShiftHours > 0 && workHours > item.ShiftHours)
            {
                // Example: ShiftHours 8 and 9.25 worked ⇒ 1.25 overtime hours before ApplyMinimum;
                // at multiplier 1.5 and rate 25 the amount is 46.875, rounded to 46.88.
                item.CalcOvertimeHours = OvertimeSettings.ApplyMinimum(Math.Round(workHours - item.ShiftHours, 2)); // الفرق = إضافي (+ حد أدنى إذا)
                item.CalcOTAmount = Math.Round(item.CalcOvertimeHours * item.OTMultiplier * item.HourlyRate, 2);
            }
            // Applied again so excused minutes are cleared before the status and the late and
            // early notes are built; on rest days both are already 0.
            ApplyApprovedPermissions(item, notes);
            item.CalcStatus = item.CalcLateMinutes > 0 ? "Late" : "Present";
            if (!item.ShiftStart.HasValue) notes.Add(_language == 0 ? "بدون وردية (8س افتراضي)" : "No shift (default 8h)");
            if (item.HourlyRate <= 0) notes.Add(_language == 0 ? "⚠ معدل الساعة = 0" : "⚠ Hourly rate = 0");
            if (item.CalcOvertimeHours > 0) notes.Add(_language == 0 ? $"OT: {item.CalcOvertimeHours:F2}س × {item.OTMultiplier:F1} = {item.CalcOTAmount:F2}" : $"OT: {item.CalcOvertimeHours:F2}h × {item.OTMultiplier:F1} = {item.CalcOTAmount:F2}");
            if (item.CalcLateMinutes > 0) notes.Add(_language == 0 ? $"تأخير {item.CalcLateMinutes}د" : $"Late {item.CalcLateMinutes}m");
            if (item.CalcEarlyMinutes > 0) notes.Add(_language == 0 ? $"خروج مبكر {item.CalcEarlyMinutes}د" : $"Early {item.CalcEarlyMinutes}m");
            // Tests the raw punch span, so a gap of 16h or more is flagged even when a break
            // reduced the work hours.
            if (workSpan.TotalHours >= 16) notes.Add(_language == 0 ? "⚠ وردية تتخطى منتصف الليل" : "⚠ Cross-midnight shift");
            // 'Ready' appears only when no note at all was added.
            item.ProcessingNotes = notes.Count > 0 ? string.Join(" • ", notes) : (_language == 0 ? "جاهز للمعالجة" : "Ready");
        }

        /// <summary>
        /// Sends a copy of every loaded row; ProcessItems removes locked rows from that copy, never
        /// from the grid.
        /// </summary>
        private async void BtnProcessAll_Click(object sender, RoutedEventArgs e) => await ProcessItems(_items.ToList());
        private async void BtnProcessSelected_Click(object sender, RoutedEventArgs e)
        {
            var selected = _items.Where(x => x.IsSelected).ToList();
            // With nothing selected this button stops, whereas Post Overtime falls back to every
            // loaded row.
            if (selected.Count == 0) { msgs.Show(_language == 0 ? "يرجى تحديد سجلات أولاً" : "Please select records first"); return; }
            await ProcessItems(selected);
        }

        private async void BtnPostOT_Click(object sender, RoutedEventArgs e)
        {
            var selected = _items.Where(x => x.IsSelected).ToList();
            // لا اختيار ⇒ كل الصفوف المعروضة
            if (selected.Count == 0) selected = _items.ToList();
            // سجلات فترة رواتب مقفلة تُستبعد قبل العدّ
            var lockedRanges = PayrollLock.ClosedRanges();
            // Rows whose date lies inside any closed payroll range are dropped before counting.
            // Example: 30 rows with 5 in a closed period ⇒ a message about 5, and the remaining 25
            // are considered.
            int lockedOutOT = selected.RemoveAll(x => lockedRanges.Any(r => r.Contains(x.AttDate)));
            if (lockedOutOT > 0)
                msgs.Show(_language == 0 ? $"🔒 تم استبعاد {lockedOutOT} سجلاً لوقوعها في فترة رواتب مقفلة." : $"🔒 {lockedOutOT} record(s) excluded: they fall in a locked payroll period.");
            // skipped counts unlocked rows without postable overtime and is shown in the
            // confirmation.
            var withOt = selected.Where(HasOvertime).ToList();
            int skipped = selected.Count - withOt.Count;
            if (withOt.Count == 0)
            {
                msgs.Show(_language == 0
                    ? "لا يوجد إضافى قابل للترحيل فى السجلات المعروضة.\n\nالسبب المعتاد: لا انصراف مسجَّل، أو لا وردية محدَّدة، أو الساعات المحسوبة صفر."
                    : "No postable overtime in the loaded records.\n\nUsual causes: no check-out, no shift, or zero computed hours.");
                return;
            }
            // Previewed total shown before and after posting; it still includes rows whose write
            // failed or whose day was left untouched by BuildOvertimeSql.
            decimal hrs = withOt.Sum(i => i.CalcOvertimeHours);
            if (!msk_ask.Show(_language == 0
                ? $"ترحيل الإضافى إلى overtime_entries فقط:\n\n• سجلات: {withOt.Count}\n• ساعات: {hrs:F2}\n• تُتخطّى بلا إضافى: {skipped}\n\nلن يُمَسّ daily_attendance ولا التأخير ولا الغياب.\nوترحيل نفس اليوم مرة أخرى يستبدل السابق لا يكرّره.\n\nهل تريد المتابعة؟"
                : $"Post overtime to overtime_entries only:\n\n• Records: {withOt.Count}\n• Hours: {hrs:F2}\n• Skipped (no overtime): {skipped}\n\ndaily_attendance, late arrivals and absences are untouched.\nRe-posting the same day replaces rather than duplicates.\n\nContinue?"))
                return;

            // لا يتطلّب الإضافي اعتماداً ⇒ اعتماد مباشر؛ وإلا يُسأل المستخدم
            bool approveNow = !OvertimeApproval.RequiresApproval("Normal") || msk_ask.Show(_language == 0
                    ? "اعتماد مباشر؟\n\n• اعتماد مباشر ⇐ يدخل المرتبات فوراً.\n• معلَّق ⇐ يظهر فى تقويم الحضور فقط، ولا يدخل المرتبات حتى يُعتمد من شاشة الإضافى."
                    : "Approve now?\n\n• Approve ⇒ goes to payroll immediately.\n• Pending ⇒ shows on the attendance calendar only, and stays out of payroll until approved on the overtime screen.",
                    _language == 0 ? "اعتماد مباشر" : "Approve now", _language == 0 ? "يدخل معلَّقاً" : "Leave pending");

            // The approval choice applies to every posted row; it is asked only when Normal
            // overtime requires approval, otherwise rows are approved at once.
            progressBar.Visibility = Visibility.Visible;
            progressBar.Maximum = withOt.Count;
            progressBar.Value = 0;
            int ok = 0, failed = 0;
            // Database work runs on a worker thread while every UI change goes through the
            // dispatcher. Items are independent: a failure writes its message into that row's
            // notes and the loop continues.
            await Task.Run(() =>
            {
                foreach (var item in withOt)
                {
                    try
                    {
                        string empId = DatabaseHelper.SafeString(item.EmpCode);
                        string attDate = item.AttDate.ToString("yyyy-MM-dd");
                        string pcNm = DatabaseHelper.SafeString(Environment.MachineName);

                        // Order per item: read the codes to be replaced, run the replace or insert
                        // batch, queue server deletes for the old codes, then push the day's
                        // current processing rows. Reading the codes after the batch would return
                        // the new row instead of the old ones.
                        var replacedOtCodes = GetReplacedOtCodes(empId, attDate);
                        DatabaseHelper.ExecuteNonQuery(BuildOvertimeSql(item, empId, attDate, pcNm, approveNow));
                        QueueOtDeletes(replacedOtCodes);
                        PushRowFull("overtime_entries", ProcOtDayWhere(empId, attDate));
                        ok++;
                    }
                    catch (Exception ex)
                    {
                        failed++;
                        Application.Current.Dispatcher.Invoke(() => item.ProcessingNotes = "❌ " + ex.Message);
                    }
                    Application.Current.Dispatcher.Invoke(() => progressBar.Value++);
                }
            });
            // Runs after the worker finishes; ok and failed are final at this point.
            progressBar.Visibility = Visibility.Collapsed;
            string how = approveNow ? (_language == 0 ? "معتمد" : "approved") : (_language == 0 ? "معلَّق" : "pending");
            string summary = _language == 0
                ? $"⏱ رُحِّل: {ok} ({how}) | ❌ فشل: {failed} | ساعات: {hrs:F2}"
                : $"⏱ Posted: {ok} ({how}) | ❌ Failed: {failed} | Hours: {hrs:F2}";
            UpdateStatus(summary, failed == 0);
            msgs.Show(summary + (_language == 0 ? "\n\nافتح تقويم الحضور لنفس الشهر لتراه فى عمودَى الإضافى." : "\n\nOpen the attendance calendar for the same month to see the OT columns."));
            // The reload rebuilds every row from the database, so the failure notes set during
            // posting are replaced by freshly computed notes and only the summary reports
            // failures.
            LoadData();
        }

        private async Task ProcessItems(List<ProcessingItem> targets)
        {
            // سجلات فترة رواتب مقفلة تُستبعد قبل رسالة العدّ
            var lockedRanges = PayrollLock.ClosedRanges();
            // targets is changed in place; both callers pass new lists, so the grid collection
            // keeps its locked rows.
            int lockedOut = targets.RemoveAll(x => lockedRanges.Any(r => r.Contains(x.AttDate)));
            if (lockedOut > 0)
                msgs.Show(_language == 0 ? $"🔒 تم استبعاد {lockedOut} سجلاً لوقوعها في فترة رواتب مقفلة." : $"🔒 {lockedOut} record(s) excluded: they fall in a locked payroll period.");
            if (targets.Count == 0) { msgs.Show(_language == 0 ? "لا يوجد سجلات للمعالجة" : "No records to process"); return; }
            
            // Nothing is written unless the user confirms; the English text gives only the count.
            if (!msk_ask.Show(_language == 0 ? 
                $"سيتم معالجة {targets.Count} سجل وتحديث:\n• daily_attendance (الحسابات)\n• overtime_entries (معلّق — بانتظار الاعتماد)\n• late_arrivals / early_departures / absences\n\nهل تريد المتابعة؟"
                : $"Will process {targets.Count} records.\n\nContinue?")) return;

            progressBar.Visibility = Visibility.Visible;
            progressBar.Maximum = targets.Count;
            progressBar.Value = 0;
            int success = 0, failed = 0;
            // Adds CalcOTAmount of each successful row, whether or not BuildOvertimeSql inserted
            // an overtime row for it.
            decimal totalOT = 0;

            // The counters and total are changed only on the worker thread and read after the
            // await.
            await Task.Run(() =>
            {
                foreach (var item in targets)
                {
                    try
                    {
                        ProcessSingleItem(item);
                        success++;
                        totalOT += item.CalcOTAmount;
                    }
                    catch (Exception ex) 
                    { 
                        failed++; 
                        Application.Current.Dispatcher.Invoke(() => item.ProcessingNotes = "❌ " + ex.Message);
                    }
                    Application.Current.Dispatcher.Invoke(() => progressBar.Value++);
                }
            });

            progressBar.Visibility = Visibility.Collapsed;
            string summary = _language == 0 ? $"✅ نجح: {success} | ❌ فشل: {failed} | 💰 إجمالي OT: {totalOT:F2}" 
                : $"✅ Success: {success} | ❌ Failed: {failed} | 💰 Total OT: {totalOT:F2}";
            UpdateStatus(summary, failed == 0);
            msgs.Show(summary);
            LoadData();
        }

        /// <summary>
        /// All writes for one employee and day run as one T-SQL batch inside TRY and a transaction,
        /// so either every table changes or the transaction rolls back and THROW passes the error
        /// to ProcessItems. Sync pushes run only after the batch succeeds.
        /// </summary>
        private void ProcessSingleItem(ProcessingItem item)
        {
            // The code and date strings are reused in every statement and in the sync WHERE
            // clauses, so rows are found by the same values they were written with.
            string empId = DatabaseHelper.SafeString(item.EmpCode);
            string attDate = item.AttDate.ToString("yyyy-MM-dd");
            string pcNm = DatabaseHelper.SafeString(Environment.MachineName);
            // تحديث الحضور + الغياب/التأخير/الانصراف المبكر + الإضافي: معاملة واحدة
            var replacedOtCodes = GetReplacedOtCodes(empId, attDate); // أكواد الترحيل قبل التبديل — تُحذف من السيرفر عبر الطابور بعدها

            // The overtime codes were read before this batch because the batch deletes those rows
            // locally.
            var sb = new System.Text.StringBuilder();
            // The daily_attendance UPDATE appends the method text to existing notes with ' | ', so
            // each processing run adds another copy of it.
            sb.AppendLine("BEGIN TRY");
            sb.AppendLine("BEGIN TRAN;");
            // ملاحظة المعالجة تُضاف إلى ملاحظات السجل
            string method = (item.CheckInTime != null && item.CheckOutTime != null)
                ? (_language == 0 ? "معالجة تلقائية" : "Auto-processed")
                : (_language == 0 ? "حضور بدون خروج — معالجة تلقائية" : "Check-in without check-out — auto-processed");
            // تحديث سجل الحضور اليومي بالحسابات
            sb.AppendLine($"UPDATE {TABLE_NAME} SET work_hours={item.CalcWorkHours.ToString(CultureInfo.InvariantCulture)}, overtime_hours={item.CalcOvertimeHours.ToString(CultureInfo.InvariantCulture)}, late_minutes={item.CalcLateMinutes}, early_leave_minutes={item.CalcEarlyMinutes}, status=N'{DatabaseHelper.SafeString(item.CalcStatus)}', notes=CASE WHEN ISNULL(notes,'')='' THEN N'{DatabaseHelper.SafeString(method)}' ELSE notes+N' | {DatabaseHelper.SafeString(method)}' END WHERE emp_id=N'{empId}' AND attendance_date='{attDate}';");
            // غائب ⇒ سجل غياب يستبدل السابق لنفس اليوم
            if (item.CalcStatus == "Absent")
            {
                // Absent deletes every absence for that day, whatever its source, and inserts one
                // FullDay absence coded ABS- plus the next five-digit number (ABS-00007 ⇒
                // ABS-00008). Any other status deletes only absences carrying this screen's reason
                // text in either language.
                sb.AppendLine($"DELETE FROM absences WHERE emp_id=N'{empId}' AND absence_date='{attDate}'; DECLARE @maxAbs INT=ISNULL((SELECT MAX(CAST(REPLACE(code,'ABS-','') AS INT)) FROM absences WITH(TABLOCKX,HOLDLOCK)),0); DECLARE @absCode NVARCHAR(20)=CONCAT('ABS-',RIGHT('00000'+CAST((@maxAbs+1) AS NVARCHAR),5)); INSERT INTO absences(code,emp_id,absence_date,absence_type,days_count,is_excused,reason,deduction_amount,company_id,created_by,created_date,Iding,pc_nm) VALUES(@absCode,N'{empId}','{attDate}',N'FullDay',1,0,N'{DatabaseHelper.SafeString(_language == 0 ? "غياب - معالجة تلقائية" : "Auto-processed absence")}',0,{App.CompanyId},{App.UserCode},GETDATE(),{App.UserCode},N'{pcNm}');");
            }
            else
                sb.AppendLine($"DELETE FROM absences WHERE emp_id=N'{empId}' AND absence_date='{attDate}' AND reason IN (N'غياب - معالجة تلقائية', N'Auto-processed absence');");
            // Lateness replaces every late row for the day; with no lateness only rows whose
            // excuse_reason is 'Auto' are removed.
            if (item.CalcLateMinutes > 0)
            {
                // Bands: 1–5 Minor, 6–15 Moderate, 16–30 Severe, above 30 Critical; e.g. 12
                // minutes ⇒ Moderate.
                string sev = item.CalcLateMinutes <= 5 ? "Minor" : item.CalcLateMinutes <= 15 ? "Moderate" : item.CalcLateMinutes <= 30 ? "Severe" : "Critical";
                sb.AppendLine($"DELETE FROM late_arrivals WHERE emp_id=N'{empId}' AND late_date='{attDate}'; INSERT INTO late_arrivals(emp_id,late_date,late_minutes,severity,is_excused,excuse_reason,deduction_minutes,deduction_amount,notes,company_id,created_by,created_date,Iding,pc_nm) VALUES(N'{empId}','{attDate}',{item.CalcLateMinutes},N'{sev}',0,N'Auto',{item.CalcLateMinutes},0,N'{DatabaseHelper.SafeString(_language == 0 ? "معالجة تلقائية" : "Auto-processed")}',{App.CompanyId},{App.UserCode},GETDATE(),{App.UserCode},N'{pcNm}');");
            }
            else
                sb.AppendLine($"DELETE FROM late_arrivals WHERE emp_id=N'{empId}' AND late_date='{attDate}' AND excuse_reason=N'Auto';");
            if (item.CalcEarlyMinutes > 0)
            {
                // Early bands differ from late ones: under 10 Minor, 10–30 Moderate, 31–60 Severe,
                // above 60 Critical. Example: 8 minutes is Minor here but would be Moderate as
                // lateness.
                string sev = item.CalcEarlyMinutes < 10 ? "Minor" : item.CalcEarlyMinutes <= 30 ? "Moderate" : item.CalcEarlyMinutes <= 60 ? "Severe" : "Critical";
                sb.AppendLine($"DELETE FROM early_departures WHERE emp_id=N'{empId}' AND early_date='{attDate}'; INSERT INTO early_departures(emp_id,early_date,early_minutes,severity,is_excused,excuse_reason,deduction_minutes,deduction_amount,notes,company_id,created_by,created_date,Iding,pc_nm) VALUES(N'{empId}','{attDate}',{item.CalcEarlyMinutes},N'{sev}',0,N'Auto',{item.CalcEarlyMinutes},0,N'{DatabaseHelper.SafeString(_language == 0 ? "معالجة تلقائية" : "Auto-processed")}',{App.CompanyId},{App.UserCode},GETDATE(),{App.UserCode},N'{pcNm}');");
            }
            else
                sb.AppendLine($"DELETE FROM early_departures WHERE emp_id=N'{empId}' AND early_date='{attDate}' AND excuse_reason=N'Auto';");
            // الإضافي: حذف الترحيل القديم + إضافة المحسوب (إن وجد) — معلّقاً بانتظار الاعتماد
            if (HasOvertime(item))
                sb.Append(BuildOvertimeSql(item, empId, attDate, pcNm, false));
            else if (replacedOtCodes.Count > 0) // لا إضافي ⇒ حذف سجلات المعالجة القديمة غير المطبَّقة على المرتبات
                sb.AppendLine($"DELETE FROM overtime_entries WHERE {ProcOtDayWhere(empId, attDate)} AND {OtNotAppliedSql};");
            // Overtime written on this path is always Pending; with no overtime but old processing
            // codes, their unapplied rows are deleted inside the same transaction.
            sb.AppendLine("COMMIT TRAN;");
            sb.AppendLine("END TRY");
            sb.AppendLine("BEGIN CATCH");
            // Rolls back only if a transaction is still open; THROW re-raises the original error
            // so ExecuteNonQuery fails and the row counts as failed.
            sb.AppendLine("IF @@TRANCOUNT>0 ROLLBACK TRAN;");
            sb.AppendLine("THROW;");
            sb.AppendLine("END CATCH");
            DatabaseHelper.ExecuteNonQuery(sb.ToString());

            // المزامنة عبر الطابور
            if (_syncService != null)
            {
                // After commit each table that received a new row is re-read and pushed as full
                // rows; the overtime codes are the only deletions queued to the server.
                PushRowFull(TABLE_NAME, $"emp_id=N'{empId}' AND attendance_date='{attDate}'");
                if (item.CalcStatus == "Absent")
                    PushRowFull("absences", $"emp_id=N'{empId}' AND absence_date='{attDate}'");
                if (item.CalcLateMinutes > 0)
                    PushRowFull("late_arrivals", $"emp_id=N'{empId}' AND late_date='{attDate}'");
                if (item.CalcEarlyMinutes > 0)
                    PushRowFull("early_departures", $"emp_id=N'{empId}' AND early_date='{attDate}'");
                QueueOtDeletes(replacedOtCodes); // قبل إعادة الإدراج: يرسل DELETE(ot_code=…) إلى السيرفر أولاً
                if (HasOvertime(item))
                    PushRowFull("overtime_entries", ProcOtDayWhere(empId, attDate));
            }
        }

        /// <summary>
        /// يرسل الصفوف المطابقة كاملةً إلى طابور المزامنة (بدون Id/Iding/pc_nm).
        /// </summary>
        private void PushRowFull(string table, string whereSql)
        {
            // Sends each matching row as an update with id 0, leaving out Id, Iding and pc_nm and
            // turning DBNull into null. whereSql runs as given, so callers build it from the same
            // code and date strings used for the write. Every failure is swallowed here, so a sync
            // problem does not fail processing.
            if (_syncService == null) return;
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM {table} WHERE {whereSql}");
                if (dt == null) return;
                foreach (DataRow dr in dt.Rows)
                {
                    var rowData = new Dictionary<string, object>();
                    foreach (DataColumn col in dt.Columns)
                    {
                        string name = col.ColumnName;
                        if (name.Equals("Id", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("Iding", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("pc_nm", StringComparison.OrdinalIgnoreCase)) continue;
                        rowData[name] = dr[col] == DBNull.Value ? null! : dr[col]!;
                    }
                    _syncService.TrackUpdate(table, 0, rowData, rowData);
                }
            }
            catch { }
        }

        private void ChkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Copies the header checkbox to every loaded row; an indeterminate state counts as
            // unchecked.
            bool check = chkSelectAll.IsChecked == true;
            foreach (var item in _items) item.IsSelected = check;
        }

        private void UpdateRecordsCount()
        {
            // Counts every loaded row, not only the selected ones.
            txtRecordsCount.Text = _language == 0 ? $"{_items.Count} سجل" : $"{_items.Count} records";
        }

        private void UpdateSummaryCards()
        {
            // Ready needs a rate, a shift and a checkout; issues counts rows with no rate or no
            // checkout. A row lacking only a shift is therefore neither, and a row missing both
            // rate and checkout is counted once.
            int ready = _items.Count(i => i.HourlyRate > 0 && i.ShiftStart.HasValue && i.CheckOutTime.HasValue);
            int issues = _items.Count(i => i.HourlyRate <= 0 || !i.CheckOutTime.HasValue);
            int late = _items.Count(i => i.CalcLateMinutes > 0);
            decimal totalOT = _items.Sum(i => i.CalcOvertimeHours);
            decimal totalAmt = _items.Sum(i => i.CalcOTAmount);

            txtRawCount.Text = _items.Count.ToString();
            txtReadyCount.Text = ready.ToString();
            txtIssuesCount.Text = issues.ToString();
            txtLateCount.Text = late.ToString();
            // Hours show one decimal, amounts none.
            txtOTCount.Text = totalOT.ToString("F1");
            txtOTAmount.Text = totalAmt.ToString("F0");
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is ignored so the status text and the indicator are still updated:
            // green for success, red otherwise.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Reloads the caches that LoadData does not rebuild itself, then reloads the rows.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) { LoadOvertimeMultipliers(); LoadOTRateConfig(); LoadAllShifts(); LoadData(); }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window gets the current language and theme and opens modally over this
            // page's window.
            var helpWindow = new AttendanceProcessingHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }
        /// <summary>
        /// Only hides the control; loaded rows and caches remain in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop window the page closes through it; under a ContentControl it is
            // detached; in any other host nothing happens.
            if (Window.GetWindow(this) is desktop desktopWindow) desktopWindow.CloseCurrentPage();
            else if (Parent is ContentControl parent) parent.Content = null;
        }

        #region IThemeable
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so the help window later opens in the same theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
            }
            // Sets the page-level brush resources for the chosen theme, then refreshes dgItems so
            // existing rows are rendered again.
            dgItems.Items.Refresh();
        }

        /// <summary>
        /// Parses a #RRGGBB string into a new brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        #endregion

        private void ApplyLanguage()
        {
            // Called once from the constructor, after the filter lists were built in the same
            // language; Arabic sets right-to-left flow and Arabic texts, any other value
            // left-to-right English.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "معالجة بيانات الحضور";
                txtPageSubtitle.Text = "حساب ساعات العمل والتأخير والعمل الإضافي تلقائياً من البيانات الخام";
                lblGridTitle.Text = "معاينة الحسابات (قبل المعالجة)";
                lblDateFrom.Text = "📅 من:"; 
                lblDateTo.Text = "📅 إلى:"; 
                lblDept.Text = "🏢 القسم:"; 
                lblSub.Text = "🏬 الشركة:"; 
                lblFilter.Text = "🔍 النوع:";
                txtLoadBtn.Text = "جلب البيانات"; 
                txtProcessSelectedBtn.Text = "معالجة المختار"; 
                txtProcessAllBtn.Text = "معالجة الكل"; 
                txtPostOTBtn.Text = "ترحيل الإضافى";
                txtRefreshBtn.Text = "تحديث";
                lblRawCount.Text = "إجمالي"; 
                lblReadyCount.Text = "جاهز"; 
                lblIssuesCount.Text = "مشاكل"; 
                lblLateCount.Text = "متأخرين"; 
                lblOTCount.Text = "OT ساعة"; 
                lblOTAmount.Text = "مبلغ OT";
                colEmpCode.Header = "كود الموظف"; 
                colEmpName.Header = "اسم الموظف"; 
                colDeptName.Header = "القسم"; 
                colAttDate.Header = "التاريخ";
                colCheckIn.Header = "الحضور"; 
                colCheckOut.Header = "الانصراف"; 
                colBreaks.Header = "بصمات البريك"; 
                colShift.Header = "الوردية"; 
                colWorkHours.Header = "الساعات";
                colLate.Header = "تأخير"; 
                colEarly.Header = "مبكر"; 
                colOT.Header = "OT"; 
                colOTAmt.Header = "مبلغ OT";
                colStatus.Header = "الحالة"; 
                colIssues.Header = "ملاحظات المعالجة";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Attendance Processing";
                txtPageSubtitle.Text = "Auto-calculate work hours, late, and overtime from raw data";
                lblGridTitle.Text = "Calculation Preview (before processing)";
                lblDateFrom.Text = "📅 From:"; 
                lblDateTo.Text = "📅 To:"; 
                lblDept.Text = "🏢 Dept:"; 
                lblSub.Text = "🏬 Company:"; 
                lblFilter.Text = "🔍 Filter:";
                txtLoadBtn.Text = "Load Data"; 
                txtProcessSelectedBtn.Text = "Process Selected"; 
                txtProcessAllBtn.Text = "Process All"; 
                txtPostOTBtn.Text = "Post Overtime";
                txtRefreshBtn.Text = "Refresh";
                lblRawCount.Text = "Total"; 
                lblReadyCount.Text = "Ready"; 
                lblIssuesCount.Text = "Issues"; 
                lblLateCount.Text = "Late"; 
                lblOTCount.Text = "OT Hours"; 
                lblOTAmount.Text = "OT Amount";
                colEmpCode.Header = "Emp Code"; 
                colEmpName.Header = "Employee"; 
                colDeptName.Header = "Dept"; 
                colAttDate.Header = "Date";
                colCheckIn.Header = "Check-In"; 
                colCheckOut.Header = "Check-Out"; 
                colBreaks.Header = "Break Punches"; 
                colShift.Header = "Shift"; 
                colWorkHours.Header = "Hours";
                colLate.Header = "Late"; 
                colEarly.Header = "Early"; 
                colOT.Header = "OT"; 
                colOTAmt.Header = "OT Amt";
                colStatus.Header = "Status"; 
                colIssues.Header = "Processing Notes";
                txtStatus.Text = "Ready";
            }
        }
    }
}
