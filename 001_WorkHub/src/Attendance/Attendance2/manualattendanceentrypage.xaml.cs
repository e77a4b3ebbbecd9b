/*
 * A WPF page for viewing and editing one day's rows in daily_attendance. The rows can be narrowed
 * by date, subsidiary, department and status in SQL, and by a quick-search filter on the loaded
 * rows. A committed grid edit goes through SaveItem. SaveItem recomputes hours, overtime, lateness
 * and early leave from the employee's shift with CalcAttendanceMetrics, replaces the stored row by
 * delete-then-insert, stamps audit columns and reports the change to the sync service. The CSV
 * import runs the same calculation for each line against shift data loaded in advance, then writes
 * the attendance row together with any absence, late, early-departure or overtime rows in one SQL
 * transaction per line. One blank item kept at the end of _items is the entry row for new records;
 * the save, delete, count, summary, print and export code paths skip it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance2
{
    public partial class ManualAttendanceEntryPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table name used by SaveItem, DeleteItem, GetExistingRecord, the import batch, sync
        /// tracking and the activity log; some queries still spell daily_attendance out literally,
        /// so a rename has to touch both.
        /// </summary>
        private const string TABLE_NAME = "daily_attendance";
        /// <summary>
        /// Bound to the grid once and reused, so LoadData's Clear and Add calls update the grid in
        /// place. After a successful load it holds the fetched rows followed by one blank entry row
        /// with an empty EmpId.
        /// </summary>
        private ObservableCollection<DailyAttendanceItem> _items = new ObservableCollection<DailyAttendanceItem>();
        /// <summary>
        /// 0 selects Arabic captions, the aname and full_name_ar columns and right-to-left layout;
        /// any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays false while the constructor runs its loaders, so that date and selection handlers
        /// fired during setup do not call LoadData early; it is set true as the constructor's last
        /// step.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Left null when App.dbConns is empty or the SyncService constructor throws; each sync
        /// call checks for null, so the page still works without syncing.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// The date whose rows LoadData fetches, and the date stamped on each new blank entry row.
        /// </summary>
        private DateTime _filterDate = DateTime.Today;
        /// <summary>
        /// A value of 0 means no department filter. LoadDepartments resets it to 0 each time it
        /// rebuilds the list.
        /// </summary>
        private int _filterDeptId;
        /// <summary>
        /// Subsidiary code as text, taken from the combo's SelectedValue; the empty string of the
        /// "All" entry disables the subsidiary condition in LoadDepartments, LoadData and BtnPrint.
        /// </summary>
        private string _filterSubsidiaryId = "";
        /// <summary>
        /// True only when more than one active subsidiary was found; it decides whether the
        /// subsidiary filter and grid column are shown and whether the printout gets a subsidiary
        /// subheading.
        /// </summary>
        private bool _hasMultipleSubs;
        /// <summary>
        /// English status key such as Late or OnLeave compared against daily_attendance.status;
        /// empty means all statuses.
        /// </summary>
        private string _filterStatus = "";
        /// <summary>
        /// Trimmed search text; it is applied as a collection-view filter over rows already in
        /// _items and never reaches SQL.
        /// </summary>
        private string _quickSearch = "";

        /// <summary>
        /// Setup order matters: subsidiaries load before departments because LoadDepartments reads
        /// _filterSubsidiaryId, all filter controls are filled before LoadData, and _isLoaded is
        /// set last.
        /// </summary>
        public ManualAttendanceEntryPage()
        {
            InitializeComponent();
            // Adds a delete column whose handler sends the clicked row to DeleteItem; objects that
            // are not DailyAttendanceItem are ignored.
            DeleteGuard.AddDeleteColumn(dgItems, o => { if (o is DailyAttendanceItem it) DeleteItem(it); });
            // The quick-search hint text is written once the control has loaded and its named
            // elements exist.
            Loaded += (_, __) => SetQuickSearchHint();

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // الإدخال اليدوى يتطلب صلاحية الإضافة على الحضور
            if (!PermissionGate.CanAdd("attendance")) { PermissionGate.DenyAndClose(this); return; }
            // Reached only when add permission is granted; otherwise the constructor already
            // returned after DenyAndClose, which leaves the grid unbound and _isLoaded false.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "attendance");

            // A failure to create the sync service is swallowed, so edits and imports go on
            // without sync tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Tells the item class which language to use before any rows are created, since
            // LoadData builds items right after this.
            DailyAttendanceItem.SetLanguage(_language);
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Each loader sets SelectedIndex to 0. If that raises a selection handler here, the
            // handler only updates its filter field, because _isLoaded is still false.
            LoadSubsidiariesFilter();
            LoadDepartments();
            LoadStatusFilter();
            // dpFilterDate_DateChanged returns early while _isLoaded is false, so setting the
            // picker here does not trigger a second load.
            dpFilterDate.SelectedDate = _filterDate;
            LoadData();
            // The grid is bound after the first LoadData has filled the collection; later loads
            // reuse the same instance.
            dgItems.ItemsSource = _items;
            // Page_Loaded is queued to put the caret in the blank entry row; Loaded can fire again
            // if the control is removed and re-attached.
            Loaded += Page_Loaded;
            dgItems.BeginningEdit += DgItems_BeginningEdit;
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;
            // Only from this point on do filter changes reload the data.
            _isLoaded = true;
        }

        /// <summary>
        /// Builds the subsidiary combo as an "All" entry plus every active subsidiary, provided the
        /// subsidiaries table exists. For example, two active rows give a list of three, and 3 − 1
        /// = 2 &gt; 1 shows the filter; a single subsidiary leaves it hidden. Any exception hides
        /// the label, the combo, the spacer and the grid column.
        /// </summary>
        private void LoadSubsidiariesFilter()
        {
            try
            {
                var list = new List<LookupOption>();
                list.Add(new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" });

                // Checks INFORMATION_SCHEMA first, so databases without a subsidiaries table just
                // get the lone "All" entry.
                if (DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'subsidiaries'").Rows.Count > 0)
                {
                    var nameCol = _language == 0 ? "aname" : "ename";
                    // is_active is converted to lowercase text so that bit values and 'true'
                    // strings both pass, and ISNULL counts a NULL flag as active. The localized
                    // name falls back to aname when it is NULL.
                    var sql = $@"SELECT code, ISNULL({nameCol}, aname) AS sub_name 
                           FROM subsidiaries 
                           WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')) 
                           ORDER BY {nameCol}";
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery(sql).Rows)
                        list.Add(new LookupOption { Id = r["code"]?.ToString()?.Trim(), Name = r["sub_name"]?.ToString()?.Trim() ?? "" });
                    // Subtracts one for the "All" entry before comparing, so only two or more real
                    // subsidiaries count as multiple.
                    _hasMultipleSubs = list.Count - 1 > 1;
                }

                cmbSubsidiary.ItemsSource = list;
                cmbSubsidiary.DisplayMemberPath = "Name";
                cmbSubsidiary.SelectedValuePath = "Id";
                cmbSubsidiary.SelectedIndex = 0;

                // The spacer and the grid's subsidiary column follow the same visibility as the
                // filter itself.
                var vis = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
                lblFilterSubsidiary.Visibility = vis;
                cmbSubsidiary.Visibility = vis;
                subSpacer.Visibility = vis;
                colSubsidiary.Visibility = vis;
            }
            catch
            {
                // When loading fails, the page behaves as if there were one subsidiary;
                // _filterSubsidiaryId keeps its empty default, so the subsidiary conditions in the
                // SQL stay off.
                _hasMultipleSubs = false;
                lblFilterSubsidiary.Visibility = Visibility.Collapsed;
                cmbSubsidiary.Visibility = Visibility.Collapsed;
                subSpacer.Visibility = Visibility.Collapsed;
                colSubsidiary.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The department list is rebuilt because LoadDepartments narrows it to the chosen
        /// subsidiary. Rebuilding it also resets _filterDeptId to 0, so changing the subsidiary
        /// clears any department filter before the reload.
        /// </summary>
        private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If SelectedValue is not a string, for example null, the previous subsidiary filter
            // is kept.
            if (cmbSubsidiary.SelectedValue is string subId) _filterSubsidiaryId = subId;
            if (_isLoaded) { LoadDepartments(); LoadData(); }
        }

        // جلب بيانات الوردية والراتب للموظف
        private ShiftRateInfo GetShiftRateForEmployee(string empCode)
        {
            // A fresh ShiftRateInfo holds ShiftHours 8 and zeros. It is returned as is when the
            // employee is not found, and with whatever was already filled in when a later step
            // throws.
            var info = new ShiftRateInfo();
            try
            {
                // The LEFT JOIN still returns a row for an employee without a matching shift. The
                // NULL start and end times then leave the times unset, and the ISNULL calls turn
                // missing numbers into 0.
                var sql = $@"
                    SELECT 
                        ISNULL(e.shift_id, 0) AS shift_id,
                        ISNULL(e.basic_salary, 0) AS basic_salary,
                        ws.start_time, ws.end_time,
                        ISNULL(ws.break_duration_min, 0) AS break_duration_min,
                        ISNULL(ws.grace_in_min, 0) AS grace_in_min,
                        ISNULL(ws.grace_out_min, 0) AS grace_out_min
                    FROM employees e
                    LEFT JOIN work_shifts ws ON e.shift_id = ws.code
                    WHERE e.emp_code = '{DatabaseHelper.SafeString(empCode)}'";
                var dt = DatabaseHelper.ExecuteQuery(sql);
                if (dt.Rows.Count == 0) return info;
                var r = dt.Rows[0];
                info.ShiftId = Convert.ToInt32(r["shift_id"]);
                info.BasicSalary = Convert.ToDecimal(r["basic_salary"]);
                info.BreakDurationMin = Convert.ToInt32(r["break_duration_min"]);
                info.GraceInMin = Convert.ToInt32(r["grace_in_min"]);
                info.GraceOutMin = Convert.ToInt32(r["grace_out_min"]);
                // SQL time columns arrive as TimeSpan and are cast directly; NULL leaves the
                // nullable property empty.
                if (r["start_time"] != DBNull.Value) info.StartTime = (TimeSpan)r["start_time"];
                if (r["end_time"] != DBNull.Value) info.EndTime = (TimeSpan)r["end_time"];

                // حساب ساعات الوردية
                if (info.StartTime != null && info.EndTime != null)
                {
                    // An overnight shift wraps past midnight: 22:00–06:00 gives −16 h, plus 24 h
                    // is 8 h. A 60-minute break on an 08:00–17:00 shift gives 9 − 1 = 8 h. If the
                    // break is as long as the shift or longer, the full span is used instead.
                    var ts = info.EndTime.Value - info.StartTime.Value;
                    if (ts.TotalHours < 0) ts = ts.Add(TimeSpan.FromHours(24));
                    var full = (decimal)ts.TotalHours;
                    var breakH = (decimal)info.BreakDurationMin / 60m;
                    var net = full - breakH;
                    info.ShiftHours = net > 0 ? net : full;
                }
                // Runs even when the shift has no times; in that case StandardHours.Apply receives
                // the default of 8.
                info.ShiftHours = StandardHours.Apply(info.ShiftHours);
                // حساب سعر الساعة على أساس الراتب الأساسي
                if (info.BasicSalary > 0 && info.ShiftHours > 0)
                    info.HourlyRate = Math.Round(info.BasicSalary / 30m / info.ShiftHours, 4);
            }
            catch { }
            return info;
        }

        // جلب مضاعف الإضافي من جدول قواعد الإضافي
        private decimal GetOvertimeMultiplier(string otType, decimal defaultValue)
        {
            // Returns the first active multiplier for the overtime type. When there is no row, the
            // multiplier is NULL or the query throws, the caller's defaultValue is returned
            // instead; the import passes 1.0 for Normal and 2.0 for Holiday.
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 multiplier FROM overtime_rules WHERE ot_type = N'{DatabaseHelper.SafeString(otType)}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')");
                if (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value)
                    return Convert.ToDecimal(dt.Rows[0][0]);
            }
            catch { }
            return defaultValue;
        }

        // حساب ساعات العمل والإضافي والتأخير حسب الحالة
        // الاستراحة تُحسَم متى أُدخلت أو متى عرفها النظام.
        private AttendanceCalc CalcAttendanceMetrics(TimeSpan? checkIn, TimeSpan? checkOut, ShiftRateInfo shift, string status, TimeSpan? breakOut = null, TimeSpan? breakIn = null)
        {
            // Every field starts at zero, so Absent and OnLeave return all zeros whatever punches
            // were entered. Present, Late and HalfDay share the same path; Holiday stops after net
            // hours. Overtime is net hours minus ShiftHours when positive: 9.25 h on an 8 h shift
            // gives 1.25. An employee with no shift data in the import gets the default 8.
            var calc = new AttendanceCalc();

            // لا ساعات للغائب أو المُجاز.
            if (status == "Absent" || status == "OnLeave") return calc;

            decimal worked = 0;                       // دخول-خروج كما هو مسجل
            decimal? fromPunches = null;              // الاستراحة كما سُجّلت برمتها

            // Worked time needs both punches; with only one, hours stay 0. Overnight wraps: in at
            // 22:00 and out at 06:00 gives −16 + 24 = 8 h. Only time of day is compared, so the
            // date part of the punches plays no role.
            if (checkIn.HasValue && checkOut.HasValue)
            {
                TimeSpan diff = checkOut.Value - checkIn.Value;
                if (diff.TotalHours < 0) diff = diff.Add(TimeSpan.FromHours(24));
                worked = (decimal)diff.TotalHours;
            }

            // A break is taken from punches only when both exist and the span after wrapping is
            // positive. Equal break-out and break-in times leave fromPunches null, so the shift's
            // break applies instead.
            if (breakOut.HasValue && breakIn.HasValue)
            {
                TimeSpan bd = breakIn.Value - breakOut.Value;
                if (bd.TotalHours < 0) bd = bd.Add(TimeSpan.FromHours(24));
                if (bd.TotalHours > 0) fromPunches = (decimal)bd.TotalHours;
            }

            // متى سُجّلت الاستراحة تُحسم كما هى، وإلا تُحسم استراحة الوردية
            // فلا يُحسب وقت الاستراحة ساعات عمل.
            decimal hours = worked;
            // Recorded break punches win: 9 h worked with a 12:00–13:00 break gives 8 h. A break
            // longer than the worked span is clamped to 0 rather than going negative.
            if (fromPunches.HasValue)
            {
                hours = worked - fromPunches.Value;
                if (hours < 0) hours = 0;
            }
            else
            {
                // The shift break is only taken off when worked time exceeds it by more than half
                // an hour. With a 60-minute break, 1.4 h stays 1.4 because it is not above 1.5,
                // while 9 h becomes 8.
                decimal breakH = (decimal)shift.BreakDurationMin / 60m;
                if (breakH > 0 && worked > breakH + 0.5m)
                    hours = worked - breakH;
            }

            // عطلة: يداوم وينصرف ببصمته فيجب أن يُرى عمله (وإضافى) لا أن يُصفَّر.
            if (status == "Holiday")
            {
                // On a holiday every net hour is also overtime, ShiftHours is not consulted, and
                // lateness and early leave are forced to 0.
                calc.WorkHours = Math.Round(hours, 2);
                calc.OvertimeHours = Math.Round(hours, 2);  // كلها إضافى في العمل في العطلة
                calc.LateMinutes = 0;
                calc.EarlyLeaveMinutes = 0;
                return calc;
            }

            // حساب ساعات العمل
            calc.WorkHours = Math.Round(hours, 2);

            // حساب التأخير — مع السماح
            if (checkIn.HasValue && shift.StartTime != null)
            {
                // Minutes are rounded up: a shift starting 08:00 and a check-in at 08:12:30 give
                // 12.5, which becomes 13. Grace is a threshold, not a deduction. With a grace of
                // 10, 13 minutes are recorded in full; 8 minutes become 0. Arriving before the
                // start yields 0.
                var late = (checkIn.Value - shift.StartTime.Value);
                var lateMin = late.TotalMinutes > 0 ? (int)Math.Ceiling(late.TotalMinutes) : 0;
                calc.LateMinutes = lateMin > shift.GraceInMin ? lateMin : 0;
            }

            // حساب الانصراف المبكر — مع السماح
            if (checkOut.HasValue && shift.EndTime != null)
            {
                // Mirrors the lateness rule against the shift end and GraceOutMin. Leaving at
                // 16:40 from a 17:00 shift gives 20 minutes, kept when above the grace; leaving
                // after the end gives 0.
                var early = (shift.EndTime.Value - checkOut.Value);
                var earlyMin = early.TotalMinutes > 0 ? (int)Math.Ceiling(early.TotalMinutes) : 0;
                calc.EarlyLeaveMinutes = earlyMin > shift.GraceOutMin ? earlyMin : 0;
            }

            // ساعات إضافية: لو الساعات الفعلية أكثر من ساعات الوردية
            if (shift.ShiftHours > 0 && hours > shift.ShiftHours)
                calc.OvertimeHours = Math.Round(hours - shift.ShiftHours, 2);

            return calc;
        }

        /// <summary>
        /// Fills the department combo with an "All" entry (Id 0, an int) and the active
        /// departments. When a subsidiary is selected and departments has a subsidiary_id column,
        /// the list is narrowed to that subsidiary plus departments with no subsidiary. A failure
        /// is swallowed and leaves the previous list and filter in place.
        /// </summary>
        private void LoadDepartments()
        {
            try
            {
                var list = new List<LookupOption> { new LookupOption { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" } };
                var nameCol = _language == 0 ? "aname" : "ename";

                var sql = $"SELECT code, {nameCol} AS dname FROM departments WHERE is_active = 1";
                if (_filterSubsidiaryId != "")
                {
                    // Checks the column exists first, so databases without per-subsidiary
                    // departments still list every active department.
                    var deptColsCheck = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'");
                    if (deptColsCheck.Rows.Count > 0)
                    {
                        sql += $" AND (subsidiary_id = '{DatabaseHelper.SafeString(_filterSubsidiaryId)}' OR subsidiary_id IS NULL)";
                    }
                }
                sql += $" ORDER BY {nameCol}";

                foreach (DataRow r in DatabaseHelper.ExecuteQuery(sql).Rows)
                    list.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["dname"]?.ToString()?.Trim() ?? "" });
                cmbDepartment.ItemsSource = list;
                cmbDepartment.DisplayMemberPath = "Name";
                cmbDepartment.SelectedValuePath = "Id";
                cmbDepartment.SelectedIndex = 0;
                // The rebuilt list starts on "All", so the filter is reset to match what the combo
                // shows.
                _filterDeptId = 0;
            }
            catch { }
        }

        /// <summary>
        /// The six Ids are the English keys stored in daily_attendance.status and matched exactly
        /// by the CSV import; only the display names depend on the language. The empty Id of the
        /// first entry clears the status filter.
        /// </summary>
        private void LoadStatusFilter()
        {
            var list = new List<LookupOption>
            {
                new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" }
            };
            if (_language == 0)
            {
                list.Add(new LookupOption { Id = "Present", Name = "حاضر" });
                list.Add(new LookupOption { Id = "Absent", Name = "غائب" });
                list.Add(new LookupOption { Id = "Late", Name = "متأخر" });
                list.Add(new LookupOption { Id = "OnLeave", Name = "إجازة" });
                list.Add(new LookupOption { Id = "Holiday", Name = "عطلة" });
                list.Add(new LookupOption { Id = "HalfDay", Name = "نصف يوم" });
            }
            else
            {
                list.Add(new LookupOption { Id = "Present", Name = "Present" });
                list.Add(new LookupOption { Id = "Absent", Name = "Absent" });
                list.Add(new LookupOption { Id = "Late", Name = "Late" });
                list.Add(new LookupOption { Id = "OnLeave", Name = "On Leave" });
                list.Add(new LookupOption { Id = "Holiday", Name = "Holiday" });
                list.Add(new LookupOption { Id = "HalfDay", Name = "Half Day" });
            }
            cmbStatus.ItemsSource = list;
            cmbStatus.DisplayMemberPath = "Name";
            cmbStatus.SelectedValuePath = "Id";
            cmbStatus.SelectedIndex = 0;
        }

        private void LoadData()
        {
            // إنهاء أى تعديل عالق قبل إعادة ملء _items.
            try { dgItems.CancelEdit(DataGridEditingUnit.Cell); dgItems.CancelEdit(DataGridEditingUnit.Row); } catch { }
            try
            {
                // Clearing happens inside the try, and AddEmptyRow comes after the loop. A query
                // failure therefore leaves whatever rows were already added, with no blank entry
                // row, and shows the exception text in the status bar.
                _items.Clear();
                var nameCol = _language == 0 ? "aname" : "ename";
                // The filter date becomes a yyyy-MM-dd literal compared directly with
                // attendance_date.
                var dateStr = $"'{_filterDate:yyyy-MM-dd}'";
                bool hasSubsidiaryCol = false;
                // Subsidiary data is used only when employees has a subsidiary_id column and the
                // subsidiaries table exists; an error in either check is treated as absent.
                try
                {
                    var empCols = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'");
                    var subsTable = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'");
                    hasSubsidiaryCol = empCols.Rows.Count > 0 && subsTable.Rows.Count > 0;
                }
                catch { }

                // The fallback selects NULL and an empty string under the same aliases, so the
                // row-reading code below finds subsidiary_id and subsidiary_name either way.
                string subsCol = hasSubsidiaryCol ? $", e.subsidiary_id, ISNULL(sub.{nameCol}, ISNULL(sub.aname, '')) AS subsidiary_name" : ", NULL AS subsidiary_id, '' AS subsidiary_name";
                string subsJoin = hasSubsidiaryCol ? "LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code" : "";

                // employees and departments are LEFT JOINed, so an attendance row for an unknown
                // employee code still appears with an empty name. The subsidiary and department
                // conditions added below compare e columns, though, so such rows drop out whenever
                // those filters are active. The name column follows the language and falls back to
                // full_name_en.
                var sql = $@"SELECT da.emp_id, da.attendance_date, da.shift_id,
                    da.check_in, da.check_out, da.punch2, da.punch3, da.check_in_method, da.check_out_method,
                    da.check_in_location_id, da.check_out_location_id,
                    da.check_in_lat, da.check_in_lng, da.check_out_lat, da.check_out_lng,
                    da.check_in_photo, da.check_out_photo,
                    da.face_match_score_in, da.face_match_score_out,
                    da.work_hours, da.overtime_hours, da.late_minutes, da.early_leave_minutes,
                    da.status, da.is_manual, da.manual_reason, da.approved_by, da.notes,
                    da.company_id, da.Id,
                    e.emp_code, 
                    ISNULL(e.full_name_{(_language == 0 ? "ar" : "en")}, e.full_name_en) AS emp_name,
                    ISNULL(d.{nameCol}, '') AS dept_name
                    {subsCol}
                FROM daily_attendance da
                LEFT JOIN employees e ON da.emp_id = e.emp_code
                LEFT JOIN departments d ON e.dept_id = d.code
                {subsJoin}
                WHERE da.attendance_date = {dateStr}";

                // The subsidiary condition is skipped when the schema has no subsidiary support,
                // even if a subsidiary is selected.
                if (_filterSubsidiaryId != "" && hasSubsidiaryCol)
                    sql += $" AND e.subsidiary_id = '{DatabaseHelper.SafeString(_filterSubsidiaryId)}'";
                // The department id is an int from the combo and is inlined without quotes.
                if (_filterDeptId > 0)
                    sql += $" AND e.dept_id = {_filterDeptId}";
                // Status is compared as a Unicode literal against the stored English key.
                if (!string.IsNullOrEmpty(_filterStatus))
                    sql += $" AND da.status = N'{DatabaseHelper.SafeString(_filterStatus)}'";

                sql += " ORDER BY e.emp_code";

                foreach (DataRow row in DatabaseHelper.ExecuteQuery(sql).Rows)
                {
                    // NULL numbers map to 0 and NULL strings to empty text. A subsidiary code that
                    // is not numeric leaves SubsidiaryId null. SaveItem writes the break-out time
                    // into punch2 and the break-in time into punch3; here those two columns are
                    // read back into Punch2 and Punch3.
                    _items.Add(new DailyAttendanceItem
                    {
                        EmpId = row["emp_id"]?.ToString()?.Trim() ?? "",
                        EmpCode = row["emp_code"]?.ToString()?.Trim() ?? "",
                        EmpName = row["emp_name"]?.ToString()?.Trim() ?? "",
                        DeptName = row["dept_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryId = int.TryParse(row["subsidiary_id"]?.ToString(), out var subIdVal) ? subIdVal : (int?)null,
                        SubsidiaryName = row["subsidiary_name"]?.ToString()?.Trim() ?? "",
                        ShiftId = row["shift_id"] != DBNull.Value ? Convert.ToInt32(row["shift_id"]) : 0,
                        AttendanceDate = row["attendance_date"] != DBNull.Value ? Convert.ToDateTime(row["attendance_date"]) : DateTime.Today,
                        CheckInTime = row["check_in"] == DBNull.Value ? null : Convert.ToDateTime(row["check_in"]),
                        CheckOutTime = row["check_out"] == DBNull.Value ? null : Convert.ToDateTime(row["check_out"]),
                        Punch2 = row.Table.Columns.Contains("punch2") && row["punch2"] != DBNull.Value ? Convert.ToDateTime(row["punch2"]) : (DateTime?)null,
                        Punch3 = row.Table.Columns.Contains("punch3") && row["punch3"] != DBNull.Value ? Convert.ToDateTime(row["punch3"]) : (DateTime?)null,
                        CheckInMethod = row["check_in_method"]?.ToString()?.Trim() ?? "",
                        CheckOutMethod = row["check_out_method"]?.ToString()?.Trim() ?? "",
                        CheckInLocationId = row["check_in_location_id"] != DBNull.Value ? Convert.ToInt32(row["check_in_location_id"]) : 0,
                        CheckOutLocationId = row["check_out_location_id"] != DBNull.Value ? Convert.ToInt32(row["check_out_location_id"]) : 0,
                        CheckInLat = row["check_in_lat"] != DBNull.Value ? Convert.ToDecimal(row["check_in_lat"]) : 0,
                        CheckInLng = row["check_in_lng"] != DBNull.Value ? Convert.ToDecimal(row["check_in_lng"]) : 0,
                        CheckOutLat = row["check_out_lat"] != DBNull.Value ? Convert.ToDecimal(row["check_out_lat"]) : 0,
                        CheckOutLng = row["check_out_lng"] != DBNull.Value ? Convert.ToDecimal(row["check_out_lng"]) : 0,
                        CheckInPhoto = row["check_in_photo"]?.ToString()?.Trim() ?? "",
                        CheckOutPhoto = row["check_out_photo"]?.ToString()?.Trim() ?? "",
                        FaceMatchScoreIn = row["face_match_score_in"] != DBNull.Value ? Convert.ToDecimal(row["face_match_score_in"]) : 0,
                        FaceMatchScoreOut = row["face_match_score_out"] != DBNull.Value ? Convert.ToDecimal(row["face_match_score_out"]) : 0,
                        WorkHours = row["work_hours"] != DBNull.Value ? Convert.ToDecimal(row["work_hours"]) : 0,
                        OvertimeHours = row["overtime_hours"] != DBNull.Value ? Convert.ToDecimal(row["overtime_hours"]) : 0,
                        LateMinutes = row["late_minutes"] != DBNull.Value ? Convert.ToInt32(row["late_minutes"]) : 0,
                        EarlyLeaveMinutes = row["early_leave_minutes"] != DBNull.Value ? Convert.ToInt32(row["early_leave_minutes"]) : 0,
                        StatusKey = row["status"]?.ToString()?.Trim() ?? "Present",
                        IsManual = row["is_manual"] != DBNull.Value && Convert.ToBoolean(row["is_manual"]),
                        ManualReason = row["manual_reason"]?.ToString()?.Trim() ?? "",
                        ApprovedBy = row["approved_by"] != DBNull.Value ? Convert.ToInt32(row["approved_by"]) : 0,
                        Notes = row["notes"]?.ToString()?.Trim() ?? "",
                        CompanyId = row["company_id"] != DBNull.Value ? Convert.ToInt32(row["company_id"]) : 0,
                        DbId = Convert.ToInt32(row["Id"])
                    });
                }

                // The blank entry row is appended after the database rows, so the record counter
                // subtracts one and Page_Loaded focuses this last row.
                AddEmptyRow();
                UpdateRecordsCount();
                UpdateSummary();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// New entry row stamped with the current filter date and Present. Its empty EmpId keeps
        /// SaveItem from writing it until an employee is entered.
        /// </summary>
        private void AddEmptyRow()
        {
            _items.Add(new DailyAttendanceItem { AttendanceDate = _filterDate, StatusKey = "Present" });
        }

        /// <summary>
        /// Called after each committed cell. It recomputes the derived columns, replaces the stored
        /// row, stamps audit data, logs the change and tracks it for sync. Failures show in the
        /// status bar without reloading.
        /// </summary>
        private void SaveItem(DailyAttendanceItem item)
        {
            // The blank entry row, or any row still without an employee, is never written.
            if (string.IsNullOrEmpty(item.EmpId)) return;
            // When the payroll lock rejects the row's date, reloading throws away the edit the
            // grid is still showing.
            if (!PayrollLock.Allow(item.AttendanceDate)) { LoadData(); return; }
            try
            {
                // The old row is read before it is deleted. Its existence chooses INSERT or UPDATE
                // for the log and sync, and its values serve as the before-image for TrackUpdate.
                var existing = GetExistingRecord(item);
                bool isNew = existing == null;

                // جلب بيانات الوردية والراتب
                var shift = GetShiftRateForEmployee(item.EmpId);

                // حساب ساعات العمل والإضافي والتأخير
                var calc = CalcAttendanceMetrics(item.CheckInTime?.TimeOfDay, item.CheckOutTime?.TimeOfDay, shift, item.StatusKey, item.BreakOutTime?.TimeOfDay, item.BreakInTime?.TimeOfDay);
                // Derived values overwrite whatever the user typed in these columns, so only
                // punches, status and the text fields are really editable inputs. After this step
                // a Present row with lateness is upgraded to Late, and a missing shift id is taken
                // from the employee.
                item.WorkHours = calc.WorkHours;
                item.OvertimeHours = calc.OvertimeHours;
                item.LateMinutes = calc.LateMinutes;
                item.EarlyLeaveMinutes = calc.EarlyLeaveMinutes;

                // لو التأخير > 0 والحالة Present → تحديث إلى Late
                if (item.LateMinutes > 0 && item.StatusKey == "Present")
                    item.StatusKey = "Late";

                // تحديث shift_id إذا لم يكن موجوداً
                if (item.ShiftId == 0 && shift.ShiftId > 0)
                    item.ShiftId = shift.ShiftId;

                // Punches keep their full date and time in the SQL literal; a missing punch
                // becomes the keyword NULL rather than a quoted value.
                var checkInStr = item.CheckInTime.HasValue ? $"'{item.CheckInTime.Value:yyyy-MM-dd HH:mm:ss}'" : "NULL";
                var checkOutStr = item.CheckOutTime.HasValue ? $"'{item.CheckOutTime.Value:yyyy-MM-dd HH:mm:ss}'" : "NULL";
                var breakOutStr = item.BreakOutTime.HasValue ? $"'{item.BreakOutTime.Value:yyyy-MM-dd HH:mm:ss}'" : "NULL";
                var breakInStr = item.BreakInTime.HasValue ? $"'{item.BreakInTime.Value:yyyy-MM-dd HH:mm:ss}'" : "NULL";

                // Replacement is keyed on employee and date. Every row for that pair is removed
                // before the single insert, and both statements go to ExecuteTransaction together.
                var deleteSql = $"DELETE FROM {TABLE_NAME} WHERE emp_id = '{DatabaseHelper.SafeString(item.EmpId)}' AND attendance_date = '{item.AttendanceDate:yyyy-MM-dd}'";

                // punch1 to punch4 are check-in, break-out, break-in and check-out in that order.
                // Decimals use InvariantCulture so the SQL always gets a '.' separator under
                // Arabic or other locales. company_id comes from App.CompanyId, not from the
                // loaded item.
                var sql = $@"INSERT INTO daily_attendance
                    (emp_id, attendance_date, shift_id, check_in, check_out,
                     punch1, punch2, punch3, punch4,
                     check_in_method, check_out_method,
                     check_in_location_id, check_out_location_id,
                     check_in_lat, check_in_lng, check_out_lat, check_out_lng,
                     check_in_photo, check_out_photo,
                     face_match_score_in, face_match_score_out,
                     work_hours, overtime_hours, late_minutes, early_leave_minutes,
                     status, is_manual, manual_reason, approved_by, notes, company_id)
                    VALUES (
                        '{DatabaseHelper.SafeString(item.EmpId)}', '{item.AttendanceDate:yyyy-MM-dd}', {item.ShiftId},
                        {checkInStr}, {checkOutStr},
                        {checkInStr}, {breakOutStr},
                        {breakInStr}, {checkOutStr},
                        N'{DatabaseHelper.SafeString(item.CheckInMethod)}', N'{DatabaseHelper.SafeString(item.CheckOutMethod)}',
                        {item.CheckInLocationId}, {item.CheckOutLocationId},
                        {item.CheckInLat.ToString(System.Globalization.CultureInfo.InvariantCulture)}, 
                        {item.CheckInLng.ToString(System.Globalization.CultureInfo.InvariantCulture)}, 
                        {item.CheckOutLat.ToString(System.Globalization.CultureInfo.InvariantCulture)}, 
                        {item.CheckOutLng.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        N'{DatabaseHelper.SafeString(item.CheckInPhoto)}', N'{DatabaseHelper.SafeString(item.CheckOutPhoto)}',
                        {item.FaceMatchScoreIn.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        {item.FaceMatchScoreOut.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        {item.WorkHours.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        {item.OvertimeHours.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        {item.LateMinutes}, {item.EarlyLeaveMinutes},
                        N'{DatabaseHelper.SafeString(item.StatusKey)}', {(item.IsManual ? 1 : 0)},
                        N'{DatabaseHelper.SafeString(item.ManualReason)}', {item.ApprovedBy},
                        N'{DatabaseHelper.SafeString(item.Notes)}', {App.CompanyId}
                    )";
                DatabaseHelper.ExecuteTransaction(deleteSql, sql);

                // حفظ بيانات التتبع الكاملة
                try
                {
                    // Audit columns are set in a separate statement after the insert. A failure
                    // here or in ActivityLog is swallowed, so the save still reports success.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE daily_attendance SET modified_by = {App.UserCode}, modified_date = GETDATE(),
                            pc_nm = N'{DatabaseHelper.SafeString(Environment.MachineName)}'
                        WHERE emp_id = '{DatabaseHelper.SafeString(item.EmpId)}' AND attendance_date = '{item.AttendanceDate:yyyy-MM-dd}'");

                    // The log key is employee plus date; the detail line shows check-in →
                    // check-out times and the resulting status.
                    ActivityLog.Add(isNew ? "INSERT" : "UPDATE", TABLE_NAME, $"{item.EmpId} {item.AttendanceDate:yyyy-MM-dd}",
                        $"{item.CheckInTime:HH:mm} → {item.CheckOutTime:HH:mm} · {item.StatusKey}");
                }
                catch { }

                // The payload is built after the derived fields and status were updated above, so
                // sync sees the same values that were written.
                dynamic syncData = BuildSync(item);
                if (_syncService != null)
                {
                    // Rows loaded from the database reuse their DbId. A row typed into the blank
                    // entry row has DbId 0, so the highest Id in the table, read after the insert,
                    // is used instead.
                    int syncId = item.DbId > 0 ? item.DbId : DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM daily_attendance");
                    if (isNew) _syncService.TrackInsert(TABLE_NAME, syncId, syncData);
                    else _syncService.TrackUpdate(TABLE_NAME, syncId, existing, syncData);
                }
                // Only the summary is refreshed here; the record counter and the next blank row
                // are handled by LoadData and DgItems_CellEditEnding.
                UpdateSummary();
                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح" : "Saved successfully", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Sync payload with column-named fields matching the snapshot from GetExistingRecord.
        /// Dates are yyyy-MM-dd and missing punches are empty strings; break punches, location,
        /// photo and face-score columns are not included.
        /// </summary>
        private object BuildSync(DailyAttendanceItem item)
        {
            return new
            {
                company_id = App.CompanyId,
                emp_id = item.EmpId,
                attendance_date = item.AttendanceDate.ToString("yyyy-MM-dd"),
                shift_id = item.ShiftId,
                check_in = item.CheckInTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                check_out = item.CheckOutTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                check_in_method = item.CheckInMethod, check_out_method = item.CheckOutMethod,
                check_in_lat = item.CheckInLat, check_in_lng = item.CheckInLng, check_out_lat = item.CheckOutLat, check_out_lng = item.CheckOutLng,
                work_hours = item.WorkHours, overtime_hours = item.OvertimeHours, late_minutes = item.LateMinutes,
                early_leave_minutes = item.EarlyLeaveMinutes, status = item.StatusKey, is_manual = item.IsManual,
                manual_reason = item.ManualReason, notes = item.Notes
            };
        }

        /// <summary>
        /// Before-image of the stored row, using the same field names and formats as BuildSync. It
        /// returns null when no row exists or the query throws; SaveItem treats null as a new
        /// record and DeleteItem as "not found".
        /// </summary>
        private object GetExistingRecord(DailyAttendanceItem item)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT emp_id, attendance_date, check_in, check_out,
                    check_in_method, check_out_method, work_hours, overtime_hours,
                    late_minutes, early_leave_minutes, status, is_manual, manual_reason, notes
                    FROM {TABLE_NAME} WHERE emp_id = '{DatabaseHelper.SafeString(item.EmpId)}' AND attendance_date = '{item.AttendanceDate:yyyy-MM-dd}'");
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    return new
                    {
                        emp_id = r["emp_id"]?.ToString() ?? "",
                        attendance_date = r["attendance_date"] != DBNull.Value ? Convert.ToDateTime(r["attendance_date"]).ToString("yyyy-MM-dd") : "",
                        check_in = r["check_in"] != DBNull.Value ? Convert.ToDateTime(r["check_in"]).ToString("yyyy-MM-dd HH:mm:ss") : "",
                        check_out = r["check_out"] != DBNull.Value ? Convert.ToDateTime(r["check_out"]).ToString("yyyy-MM-dd HH:mm:ss") : "",
                        check_in_method = r["check_in_method"]?.ToString() ?? "",
                        check_out_method = r["check_out_method"]?.ToString() ?? "",
                        work_hours = r["work_hours"] != DBNull.Value ? Convert.ToDecimal(r["work_hours"]) : 0,
                        overtime_hours = r["overtime_hours"] != DBNull.Value ? Convert.ToDecimal(r["overtime_hours"]) : 0,
                        late_minutes = r["late_minutes"] != DBNull.Value ? Convert.ToInt32(r["late_minutes"]) : 0,
                        early_leave_minutes = r["early_leave_minutes"] != DBNull.Value ? Convert.ToInt32(r["early_leave_minutes"]) : 0,
                        status = r["status"]?.ToString() ?? "",
                        is_manual = r["is_manual"] != DBNull.Value && Convert.ToBoolean(r["is_manual"]),
                        manual_reason = r["manual_reason"]?.ToString() ?? "",
                        notes = r["notes"]?.ToString() ?? ""
                    };
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Blank rows and dates rejected by the payroll lock return without a message. Otherwise
        /// the user confirms, the row's existence is checked, every row for that employee and date
        /// is deleted, the deletion is tracked with the old snapshot, and the grid reloads.
        /// </summary>
        private void DeleteItem(DailyAttendanceItem item)
        {
            if (string.IsNullOrEmpty(item.EmpId)) return;
            if (!PayrollLock.Allow(item.AttendanceDate)) return;
            if (msk_ask.Show(_language == 0 ? "هل تريد حذف سجل الحضور هذا؟" : "Do you want to delete this attendance record?"))
            {
                try
                {
                    var existing = GetExistingRecord(item);
                    if (existing == null)
                    {
                        msgs.Show(_language == 0 ? "السجل غير موجود" : "Record not found");
                        return;
                    }
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE emp_id = '{DatabaseHelper.SafeString(item.EmpId)}' AND attendance_date = '{item.AttendanceDate:yyyy-MM-dd}'");
                    _syncService?.TrackDelete(TABLE_NAME, item.DbId, existing);
                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Deferred at Input priority so the cell's editing template exists. The first TextBox
        /// under the cell content's parent is then focused with its text selected, so typing
        /// replaces the old value.
        /// </summary>
        private void DgItems_BeginningEdit(object s, DataGridBeginningEditEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var cellInfo = dgItems.CurrentCell;
                if (cellInfo.Column == null || cellInfo.Item == null) return;
                
                var cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
                if (cellContent != null)
                {
                    var textBox = FVC<TextBox>(cellContent.Parent);
                    if (textBox != null)
                    {
                        textBox.Focus();
                        textBox.SelectAll();
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Covers editing elements that are themselves a TextBox; for one edit this and
        /// DgItems_BeginningEdit may both run, and focusing twice is harmless.
        /// </summary>
        private void DgItems_PreparingCellForEdit(object s, DataGridPreparingCellForEditEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.EditingElement is TextBox textBox)
                {
                    textBox.Focus();
                    textBox.SelectAll();
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T, checking each child
        /// before its subtree. The start element itself is not tested, and a null start or no match
        /// returns null.
        /// </summary>
        private T FVC<T>(DependencyObject p) where T : DependencyObject
        {
            if (p == null) return null;
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(p); i++)
            { var c = System.Windows.Media.VisualTreeHelper.GetChild(p, i); if (c is T t) return t; var r = FVC<T>(c); if (r != null) return r; }
            return null;
        }

        /// <summary>
        /// Queued at Background priority so the grid has generated its rows. It then selects the
        /// last item (after a successful load, the blank entry row), scrolls to it and opens the
        /// first editable column for typing.
        /// </summary>
        private void Page_Loaded(object s, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_items.Count > 0)
                {
                    dgItems.SelectedItem = _items[_items.Count - 1];
                    dgItems.ScrollIntoView(dgItems.SelectedItem);
                    var editCol = FirstEditableColumn();
                    if (editCol >= 0)
                    {
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[editCol]);
                        dgItems.BeginEdit();
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Index in Columns order of the first visible column that is not read-only, or −1 when
        /// none exists; the collapsed subsidiary column is skipped this way.
        /// </summary>
        private int FirstEditableColumn()
        {
            for (int i = 0; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible) return i;
            return -1;
        }

        /// <summary>
        /// Starts editing the current cell on double-click, but only when a column is current.
        /// </summary>
        private void DgItems_MouseDoubleClick(object s, MouseButtonEventArgs e)
        {
            if (dgItems.CurrentCell.Column != null) dgItems.BeginEdit();
        }

        /// <summary>
        /// The permission check cancels only commits; a cancelled edit goes ahead. The save is
        /// posted at Background priority so the binding has already pushed the edited value into
        /// the item before SaveItem reads it. SaveItem therefore runs once per committed cell.
        /// </summary>
        private void DgItems_CellEditEnding(object s, DataGridCellEditEndingEventArgs e)
        {
            // صلاحية الجدول — منع التعديل إن لم يُسمح
            if (e.EditAction == DataGridEditAction.Commit && !PermissionGate.CanEdit("attendance")) { e.Cancel = true; return; }
            if (e.EditAction == DataGridEditAction.Commit)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Row.Item is DailyAttendanceItem it)
                    {
                        SaveItem(it);
                        // A new blank row is added only when the edited row is last, the edit
                        // ended on its last editable column and an employee has been set.
                        if (_items.IndexOf(it) == _items.Count - 1 && IsLastEditableColumn(e.Column) && !string.IsNullOrEmpty(it.EmpId)) AddEmptyRow();
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// True when no visible, editable column comes after the given one in Columns order;
        /// DgItems_CellEditEnding uses it to tell when a row's entry is complete.
        /// </summary>
        private bool IsLastEditableColumn(DataGridColumn col)
        {
            for (int i = dgItems.Columns.IndexOf(col) + 1; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible) return false;
            return true;
        }

        /// <summary>
        /// Shift+Delete removes the current row, and any exception from that path is swallowed.
        /// Enter is taken over from the grid's default move-down: it commits the cell and row,
        /// which triggers the deferred save, then moves right to the next editable column or to the
        /// first editable column of the next row.
        /// </summary>
        private void DgItems_PreviewKeyDown(object s, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift) { try { DeleteItem(dgItems.CurrentCell.Item as DailyAttendanceItem); e.Handled = true; } catch { } return; }

            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                var ci = dgItems.CurrentCell;
                if (ci.Column == null) return;

                dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);

                // The row index is read after the commits. Because the save and the extra blank
                // row are posted for later, Enter on the last column of the last row finds no next
                // row yet and stays put.
                int ri = dgItems.Items.IndexOf(dgItems.CurrentItem);
                int ci2 = dgItems.Columns.IndexOf(ci.Column);

                // البحث عن العمود التالي المرئي والقابل للتعديل
                int nextCol = -1;
                for (int i = ci2 + 1; i < dgItems.Columns.Count; i++)
                {
                    if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    { nextCol = i; break; }
                }

                // Within the same row, editing starts at once because the cell is already
                // realized.
                if (nextCol >= 0)
                {
                    // انتقال إلى العمود التالي في نفس الصف — بدء التعديل مباشرة
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[ri], dgItems.Columns[nextCol]);
                    dgItems.BeginEdit();
                }
                else
                {
                    // انتقال إلى أول عمود في الصف التالي
                    int ni = ri + 1;
                    if (ni < dgItems.Items.Count)
                    {
                        // العثور على أول عمود مرئي وقابل للتعديل
                        int firstCol = FirstEditableColumn();
                        if (firstCol >= 0)
                        {
                            dgItems.SelectedIndex = ni;
                            dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[ni], dgItems.Columns[firstCol]);
                            dgItems.ScrollIntoView(dgItems.Items[ni]);
                            
                            // بدء التعديل بشكل غير متزامن
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Editing on the next row is posted at Input priority so
                                // ScrollIntoView can realize the row first.
                                dgItems.BeginEdit();
                            }), System.Windows.Threading.DispatcherPriority.Input);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the picker's Text rather than the event argument; if the text cannot be converted,
        /// the filter falls back to today without updating the picker.
        /// </summary>
        private void dpFilterDate_DateChanged(object sender, DateTime e)
        {
            if (!_isLoaded) return;
            try { _filterDate = Convert.ToDateTime(dpFilterDate.Text); } catch { _filterDate = DateTime.Today; }
            LoadData();
        }

        /// <summary>
        /// A non-int selection, such as null while the list is rebuilt, keeps the previous
        /// department filter.
        /// </summary>
        private void CmbDepartment_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (cmbDepartment.SelectedValue is int id) _filterDeptId = id;
            if (_isLoaded) LoadData();
        }

        /// <summary>
        /// A null selection keeps the previous status filter; the empty Id of "All" clears it.
        /// </summary>
        private void CmbStatus_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (cmbStatus.SelectedValue is string status) _filterStatus = status;
            if (_isLoaded) LoadData();
        }

        /// <summary>
        /// The hint shows only while the box is empty, and every keystroke reapplies the view
        /// filter.
        /// </summary>
        private void TxtQuickSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            _quickSearch = txtQuickSearch.Text?.Trim() ?? "";
            txtQuickSearchHint.Visibility = _quickSearch.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            ApplyQuickSearch();
        }

        /// <summary>مطابقة جزئية دون تمييز حالة الأحرف.</summary>
        private static bool QsHas(string v, string q) => !string.IsNullOrEmpty(v) && v.IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0;

        /// <summary>بحث فورى بين الصفوف المحمّلة.</summary>
        private void ApplyQuickSearch()
        {
            // The filter is set on the default view of _items, so it stays in force across
            // LoadData's Clear and Add calls until the text changes again.
            try
            {
                // Pending edits are committed first because a collection view refuses filter
                // changes while an item is being edited.
                try { dgItems.CommitEdit(DataGridEditingUnit.Cell, true); dgItems.CommitEdit(DataGridEditingUnit.Row, true); } catch { }
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(_items);
                if (view == null) return;
                var q = _quickSearch;
                // An empty query removes the filter. The query is captured in q, so the predicate
                // keeps using that text until this method runs again.
                view.Filter = q.Length == 0 ? null : (o =>
                {
                    if (!(o is DailyAttendanceItem r)) return false;
                    // The blank entry row stays visible under any search so new records can still
                    // be typed.
                    if (string.IsNullOrEmpty(r.EmpId) && string.IsNullOrEmpty(r.EmpCode)) return true; // صف جديد فارغ
                    return QsHas(r.EmpCode, q) || QsHas(r.EmpId, q) || QsHas(r.EmpName, q) || QsHas(r.DeptName, q)
                        || Helpers.EmployeeNoCache.Matches(r.EmpId, q)
                        || Helpers.EmployeeNoCache.Matches(r.EmpCode, q);
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Guarded because it runs from Loaded and the named hint element is required before its
        /// text can be set.
        /// </summary>
        private void SetQuickSearchHint()
        {
            if (txtQuickSearchHint != null)
                txtQuickSearchHint.Text = _language == 0 ? "🔎 بحث بالاسم أو الكود أو الرقم الوظيفى" : "🔎 Search name, code or employee no.";
        }

        /// <summary>
        /// Search re-runs the SQL query with the current filters; quick search needs no button
        /// because it filters as the user types.
        /// </summary>
        private void BtnSearch_Click(object s, RoutedEventArgs e) => LoadData();
        /// <summary>
        /// Rebuilding the subsidiary and department lists puts both combos back on "All" before the
        /// data reloads.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadSubsidiariesFilter(); LoadDepartments(); LoadData(); }

        /// <summary>
        /// Opens the separate entry dialog for the current filter date and reloads only when the
        /// dialog reports that it saved.
        /// </summary>
        private void BtnManualEntry_Click(object s, RoutedEventArgs e)
        {
            var w = new ManualAttendanceEntryWindow(_language, _filterDate);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
            if (w.Saved) LoadData();
        }

        /// <summary>
        /// Count of 1 or less means only the blank row exists. Report settings go through App-level
        /// globals that PrintPreviewWindow reads: title with date, optional subsidiary subheading,
        /// nine headed columns taken from the grid headers, and data arrays. Printing covers every
        /// loaded row, not only the rows left visible by quick search.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items == null || _items.Count <= 1) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text + " - " + _filterDate.ToString("yyyy-MM-dd");
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // The subsidiary subheading appears only when a specific subsidiary is selected
                // and the filter is visible at all.
                if (_filterSubsidiaryId != "" && _hasMultipleSubs)
                {
                    var subName = (cmbSubsidiary.SelectedItem as LookupOption)?.Name ?? "";
                    App.rep_sub_hed1 = (_language == 0 ? "الشركة: " : "Subsidiary: ") + subName;
                }

                // reset
                for (int j = 1; j <= 9; j++) { App.rep_cols_w[j] = 0; }
                for (int j = 0; j <= 20; j++) { App.ssrep_cols_w[j] = 0; App.ssrep_cols_h[j] = -30; App.srep_cols[j] = ""; }
                for (int j = 0; j <= 2; j++) { App.rep_cols_l[j] = 0; App.rep_cols_wl[j] = 0; App.rep_cols_l2[j] = 0; App.rep_cols_wl2[j] = 0; }
                for (int j = 1; j <= 9; j++) { App.rep_cols_h[j] = 0; }

                App.doc_orin = "2";
                // The nine widths line up with the nine headings and data columns filled below, in
                // the same order.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 4;
                App.rep_cols_w[5] = 2.5; App.rep_cols_w[6] = 2.5; App.rep_cols_w[7] = 2.5; App.rep_cols_w[8] = 2.5; App.rep_cols_w[9] = 2;

                // Headings come from the grid columns, so they follow whatever language
                // ApplyLanguage last set.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colCheckIn.Header?.ToString() ?? "";
                App.rep_cols[4] = colCheckOut.Header?.ToString() ?? "";
                App.rep_cols[5] = colWorkHours.Header?.ToString() ?? "";
                App.rep_cols[6] = colOvertimeHours.Header?.ToString() ?? "";
                App.rep_cols[7] = colLateMin.Header?.ToString() ?? "";
                App.rep_cols[8] = colEarlyLeaveMin.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";

                // hide other columns
                for (int c = 10; c <= 26; c++) { App.rep_cols_h[c] = -10; App.rep_cols_w[c] = 0; }

                // Every data and signature array gets one slot more than the item count; slots
                // that are not filled stay null.
                int rows = _items.Count + 1;
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows];
                App.data4 = new string[rows]; App.data5 = new string[rows]; App.data6 = new string[rows];
                App.data7 = new string[rows]; App.data8 = new string[rows]; App.data9 = new string[rows];
                App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows];
                App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows];
                App.data19 = new string[rows]; App.data20 = new string[rows]; App.data21 = new string[rows];
                App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows];
                App.datasignature3 = new string[rows]; App.datasignature4 = new string[rows];
                App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows];
                App.datasignature9 = new string[rows]; App.datasignature10 = new string[rows];
                App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows];
                App.datalast4 = new string[rows]; App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows]; App.datalast9 = new string[rows];
                App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows];
                App.data_Fore_color = new System.Drawing.Color[rows];

                for (int r = 0; r < _items.Count; r++)
                {
                    // Stops at the first row without an employee, which after a normal load is the
                    // trailing blank row. The status column prints the localized Status rather
                    // than the stored key.
                    if (string.IsNullOrEmpty(_items[r].EmpId)) break;
                    App.data1[r] = _items[r].EmpCode;
                    App.data2[r] = _items[r].EmpName;
                    App.data3[r] = _items[r].CheckInTime?.ToString("HH:mm") ?? "";
                    App.data4[r] = _items[r].CheckOutTime?.ToString("HH:mm") ?? "";
                    App.data5[r] = _items[r].WorkHours.ToString("F2");
                    App.data6[r] = _items[r].OvertimeHours.ToString("F2");
                    App.data7[r] = _items[r].LateMinutes.ToString();
                    App.data8[r] = _items[r].EarlyLeaveMinutes.ToString();
                    App.data9[r] = _items[r].Status;
                }

                App.ReportName = txtPageTitle.Text;
                var pv = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode);
                pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Opens the help window modally, owned by the page's window and themed to match.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new DailyAttendanceHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }
        /// <summary>
        /// Only hides the page; its state and loaded rows stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop shell the shell closes the page; elsewhere the page detaches itself
        /// from its ContentControl host.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop parentWin) parentWin.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Writes a CSV in the layout BtnImportCSV reads by header name, including the break
        /// columns. Current rows are exported when there are any; otherwise five sample lines for
        /// the filter date show each status.
        /// </summary>
        private void BtnDownloadCSV_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var sfd = new SaveFileDialog
                {
                    FileName = $"attendance_template_{_filterDate:yyyy-MM-dd}",
                    DefaultExt = ".csv",
                    Filter = "CSV Files|*.csv",
                    Title = _language == 0 ? "تحميل نموذج CSV" : "Download CSV Template"
                };
                if (sfd.ShowDialog() != true) return;

                // الأعمدة كما يقرأها المستورد بالاسم بالضبط، ومعها وقتا خروج وعودة الاستراحة.
                var csv = new StringBuilder();
                csv.AppendLine("emp_code,emp_name,attendance_date,check_in,break_out,break_in,check_out,status,reason,notes");

                // تحميل البيانات الحالية من الصفوف
                var activeRows = _items.Where(x => !string.IsNullOrEmpty(x.EmpId)).ToList();
                
                if (activeRows.Count > 0)
                {
                    foreach (var r in activeRows)
                    {
                        csv.AppendLine($"{r.EmpCode},\"{(r.EmpName ?? "").Replace("\"", "\"\"")}\",{r.AttendanceDate:yyyy-MM-dd}," 
                            + $"{(r.CheckInTime.HasValue ? r.CheckInTime.Value.ToString("HH:mm") : "")},"
                            + $"{(r.BreakOutTime.HasValue ? r.BreakOutTime.Value.ToString("HH:mm") : "")},"
                            + $"{(r.BreakInTime.HasValue ? r.BreakInTime.Value.ToString("HH:mm") : "")},"
                            + $"{(r.CheckOutTime.HasValue ? r.CheckOutTime.Value.ToString("HH:mm") : "")},"
                            + $"{r.StatusKey},"
                            + $"\"{r.ManualReason.Replace("\"", "\"\"")}\",\"{r.Notes.Replace("\"", "\"\"")}\"");
                    }
                }
                else
                {
                    // توليد 5 صفوف توضيحية
                    csv.AppendLine($"EMP-00001,\"(مثال: حضور كامل)\",{_filterDate:yyyy-MM-dd},08:00,12:00,13:00,17:00,Present,CSV Import,استراحة ساعة");
                    csv.AppendLine($"EMP-00002,\"(مثال: تأخير)\",{_filterDate:yyyy-MM-dd},08:30,,,17:00,Late,CSV Import,بلا استراحة — يُطبَّق بدل الوردية");
                    csv.AppendLine($"EMP-00003,\"(مثال: غياب)\",{_filterDate:yyyy-MM-dd},,,,,Absent,CSV Import,غائب");
                    csv.AppendLine($"EMP-00004,\"(مثال: إجازة)\",{_filterDate:yyyy-MM-dd},,,,,OnLeave,CSV Import,إجازة سنوية");
                    csv.AppendLine($"EMP-00005,\"(مثال: عمل فى عطلة)\",{_filterDate:yyyy-MM-dd},09:00,,,18:30,Holiday,CSV Import,عمل في عطلة");
                }

                // Encoding.UTF8 writes a byte-order mark ahead of the text, which keeps the Arabic
                // names and notes readable as UTF-8.
                File.WriteAllText(sfd.FileName, csv.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? "تم حفظ النموذج: " + sfd.FileName : "Template saved: " + sfd.FileName, true);
                msgs.Show(_language == 0 ? "تم تحميل النموذج بنجاح" : "Template downloaded successfully");
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Imports one attendance record per CSV line. Lines are skipped when blank, short, missing
        /// the code or date, unparseable or in a locked period. Each accepted line runs one SQL
        /// batch that replaces the day's attendance row and, depending on the status, its absence,
        /// late, early-departure or overtime row. Sync is pushed afterwards, and a failure on one
        /// line only raises the error count.
        /// </summary>
        private void BtnImportCSV_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // وقت بصيغة SQL: ساعات ودقائق بلا ثوانٍ
                static string SqlTime(TimeSpan ts) => $"{ts.Hours:D2}:{ts.Minutes:D2}:00";

                var ofd = new OpenFileDialog
                {
                    DefaultExt = ".csv",
                    Filter = "CSV Files|*.csv|All Files|*.*",
                    Title = _language == 0 ? "استيراد حضور من CSV" : "Import Attendance from CSV"
                };
                if (ofd.ShowDialog() != true) return;

                // The file is read as UTF-8. A header plus at least one data line are required;
                // anything shorter is reported as empty.
                var lines = File.ReadAllLines(ofd.FileName, Encoding.UTF8);
                if (lines.Length < 2)
                {
                    msgs.Show(_language == 0 ? "الملف فارغ" : "File is empty");
                    return;
                }

                // The count shown in the prompt includes blank lines, which the loop later skips
                // without counting.
                if (!msk_ask.Show(_language == 0 ? $"سيتم استيراد {lines.Length - 1} سجل.\nالسجلات المتكررة سيتم تحديثها.\nهل تريد المتابعة؟" : $"Will import {lines.Length - 1} records.\nDuplicate records will be updated.\nContinue?"))
                    return;

                // جلب جميع معلومات الورديات والرواتب
                var shiftRates = new Dictionary<string, ShiftRateInfo>();
                // فترات الشهور المقفلة — لا نعبث بها حتى بالاستيراد.
                var closedRanges = Services.PayrollLock.ClosedRanges();
                // Shift and salary data for every active employee are loaded once, instead of one
                // query per line, using the same shift-hours and hourly-rate arithmetic as
                // GetShiftRateForEmployee. If the query fails, the dictionary stays empty and
                // every line uses the defaults.
                try
                {
                    var shiftData = DatabaseHelper.ExecuteQuery(@"
                        SELECT e.emp_code, 
                               ISNULL(e.shift_id, 0) AS shift_id,
                               ISNULL(e.basic_salary, 0) AS basic_salary,
                               ws.start_time, ws.end_time,
                               ISNULL(ws.break_duration_min, 0) AS break_duration_min,
                               ISNULL(ws.grace_in_min, 0) AS grace_in_min,
                               ISNULL(ws.grace_out_min, 0) AS grace_out_min
                        FROM employees e
                        LEFT JOIN work_shifts ws ON e.shift_id = ws.code
                        WHERE e.is_active = 1");
                    foreach (DataRow r in shiftData.Rows)
                    {
                        var empCode = r["emp_code"]?.ToString()?.Trim() ?? "";
                        if (string.IsNullOrEmpty(empCode)) continue;
                        var info = new ShiftRateInfo
                        {
                            ShiftId = Convert.ToInt32(r["shift_id"]),
                            BasicSalary = Convert.ToDecimal(r["basic_salary"]),
                            BreakDurationMin = Convert.ToInt32(r["break_duration_min"]),
                            GraceInMin = Convert.ToInt32(r["grace_in_min"]),
                            GraceOutMin = Convert.ToInt32(r["grace_out_min"])
                        };
                        if (r["start_time"] != DBNull.Value) info.StartTime = (TimeSpan)r["start_time"];
                        if (r["end_time"] != DBNull.Value) info.EndTime = (TimeSpan)r["end_time"];

                        // Same derivation as in GetShiftRateForEmployee: the overnight span wraps
                        // past midnight and the break is taken off only when hours remain.
                        if (info.StartTime != null && info.EndTime != null)
                        {
                            var ts = info.EndTime.Value - info.StartTime.Value;
                            if (ts.TotalHours < 0) ts = ts.Add(TimeSpan.FromHours(24));
                            var full = (decimal)ts.TotalHours;
                            var net = full - ((decimal)info.BreakDurationMin / 60m);
                            info.ShiftHours = net > 0 ? net : full;
                        }
                        info.ShiftHours = StandardHours.Apply(info.ShiftHours);

                        if (info.BasicSalary > 0 && info.ShiftHours > 0)
                            info.HourlyRate = Math.Round(info.BasicSalary / 30m / info.ShiftHours, 4);

                        // Keyed by trimmed emp_code with ordinal, case-sensitive matching.
                        // Inactive or unknown codes get a default ShiftRateInfo later: 8 shift
                        // hours, no times, no hourly rate.
                        shiftRates[empCode] = info;
                    }
                }
                catch { }

                // قراءة الرأس والبحث عن الأعمدة بالاسم، مع الرجوع إلى الإزاحة الثابتة للقالب القديم.
                string[] hdr = ParseCSVLine(lines[0]);
                var colIx = new Dictionary<string,int>(StringComparer.OrdinalIgnoreCase);
                for (int ix = 0; ix < hdr.Length; ix++)
                {
                    // Header names are trimmed, stripped of quotes and lowercased; if a name
                    // repeats, its first column wins.
                    string c = (hdr[ix] ?? "").Trim().Trim('"').ToLowerInvariant();
                    if (c.Length > 0 && !colIx.ContainsKey(c)) colIx[c] = ix;
                }
                // Name lookup is used only when both emp_code and attendance_date are present;
                // otherwise the legacy positions 0 to 6 apply. Even in name mode, a missing
                // optional column falls back to its legacy position.
                bool byName = colIx.ContainsKey("emp_code") && colIx.ContainsKey("attendance_date");
                int ColumnIndex(string name, int legacy) => (byName && colIx.TryGetValue(name, out var found)) ? found : legacy;

                // With the current template the lookups give emp_code 0, attendance_date 2,
                // check_in 3, check_out 6, status 7, reason 8 and notes 9. The emp_name column is
                // never read.
                var iCode      = ColumnIndex("emp_code",          0);
                var iDate      = ColumnIndex("attendance_date",  1);
                var iIn        = ColumnIndex("check_in",         2);
                var iOut       = ColumnIndex("check_out",        3);
                var iStatus    = ColumnIndex("status",           4);
                var iReason    = ColumnIndex("reason",           5);
                var iNotes     = ColumnIndex("notes",            6);
                // The break columns have no legacy position; −1 makes Cell return an empty string,
                // so no break punches are stored.
                int iBreakOut  = (byName && colIx.TryGetValue("break_out", out var bo)) ? bo : -1;
                int iBreakIn   = (byName && colIx.TryGetValue("break_in",  out var bi)) ? bi : -1;

                // Each multiplier is read once per import and applied to every overtime row it
                // creates.
                var otMultiplierNormal = GetOvertimeMultiplier("Normal", 1.0m);
                var otMultiplierHoliday = GetOvertimeMultiplier("Holiday", 2.0m);

                int imported = 0, skipped = 0, errors = 0;
                string importPcName = Environment.MachineName;

                // Starts at 1 to skip the header. Each line has its own try, so an exception
                // counts as an error and the loop moves on.
                for (int i = 1; i < lines.Length; i++)
                {
                    try
                    {
                        var line = lines[i].Trim();
                        if (string.IsNullOrEmpty(line)) continue;

                        var cols = ParseCSVLine(line);
                        // Fewer than five fields counts as skipped in either layout.
                        if (cols.Length < 5) { skipped++; continue; }

                        // Trims the field and returns the default for an index outside the parsed
                        // fields, which covers short lines and the −1 break indexes.
                        string Cell(int ix, string dflt = "") => (ix >= 0 && ix < cols.Length) ? cols[ix].Trim() : dflt;

                        var empCode = Cell(iCode, "");
                        var dateStr = Cell(iDate, "");
                        var checkInStr = Cell(iIn, "");
                        var checkOutStr = Cell(iOut, "");
                        var statusRaw = Cell(iStatus, "");
                        var reason = Cell(iReason, "");
                        // An empty reason becomes "CSV Import", so absence and late rows always
                        // carry some reason text.
                        if (reason.Length == 0) reason = "CSV Import";
                        var notes = Cell(iNotes, "");
                        var lBreakOut = Cell(iBreakOut, "");
                        var lBreakIn = Cell(iBreakIn, "");

                        if (string.IsNullOrEmpty(empCode) || string.IsNullOrEmpty(dateStr))
                        {
                            skipped++;
                            continue;
                        }

                        // Locked month — once frozen, import must not alter it either.
                        if (!DateTime.TryParse(dateStr, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var attDateVal)
                            && !DateTime.TryParse(dateStr, out attDateVal))
                        {
                            skipped++;
                            continue;
                        }
                        // The date is tried under the invariant culture first, so yyyy-MM-dd
                        // parses the same on any machine, and then under the current culture. The
                        // parsed date is re-rendered as yyyy-MM-dd for every SQL literal.
                        var attDateStr = attDateVal.ToString("yyyy-MM-dd");
                        // Lines whose date falls in a closed payroll range are counted as skipped,
                        // not as errors.
                        if (closedRanges.Any(lr => lr.Contains(attDateVal)))
                        {
                            skipped++;
                            continue;
                        }

                        // التطبيع إلى القيم الست المعرَّفة — أى قيمة أخرى تُعدّ حاضراً.
                        var (statusOk, statusVal) = statusRaw switch
                        {
                            "Present" => (true, "Present"), "Absent" => (true, "Absent"),
                            "Late"    => (true, "Late"),    "OnLeave" => (true, "OnLeave"),
                            "Holiday" => (true, "Holiday"), "HalfDay" => (true, "HalfDay"),
                            _ => (false, "")
                        };
                        // Matching is exact and case-sensitive: "Absent" stays Absent, but
                        // "absent" or an empty cell becomes Present.
                        var status = statusOk ? statusVal : "Present";

                        TimeSpan? checkInTime = null;
                        TimeSpan? checkOutTime = null;
                        TimeSpan? breakOut = null, breakIn = null;
                        // Times parse with TimeSpan.TryParse, so "08:30" gives 8 h 30 min. Empty
                        // or unparseable cells leave the punch null, which makes
                        // CalcAttendanceMetrics treat it as missing.
                        if (TimeSpan.TryParse(checkInStr, out var ci)) checkInTime = ci;
                        if (TimeSpan.TryParse(checkOutStr, out var co)) checkOutTime = co;
                        if (TimeSpan.TryParse(lBreakOut, out var bo2)) breakOut = bo2;
                        if (TimeSpan.TryParse(lBreakIn, out var bi2)) breakIn = bi2;

                        // Codes not in the dictionary get a default shift: no times means no
                        // lateness, early leave or normal overtime row.
                        var shift = shiftRates.ContainsKey(empCode) ? shiftRates[empCode] : new ShiftRateInfo();
                        var calc = CalcAttendanceMetrics(checkInTime, checkOutTime, shift, status, breakOut, breakIn);

                        // The same Present-to-Late upgrade SaveItem applies, done before the
                        // status is written and before choosing which extra rows to create.
                        if (calc.LateMinutes > 0 && status == "Present") status = "Late";

                        // Punches combine the attendance date with SqlTime, which keeps only hours
                        // and minutes and sets seconds to 00. For example, 08:05 becomes the date
                        // plus 08:05:00.
                        var checkInSql = checkInTime.HasValue ? $"'{attDateStr} {SqlTime(checkInTime.Value)}'" : "NULL";
                        var checkOutSql = checkOutTime.HasValue ? $"'{attDateStr} {SqlTime(checkOutTime.Value)}'" : "NULL";
                        var breakOutSql = breakOut.HasValue ? $"'{attDateStr} {SqlTime(breakOut.Value)}'" : "NULL";
                        var breakInSql = breakIn.HasValue ? $"'{attDateStr} {SqlTime(breakIn.Value)}'" : "NULL";

                        // حفظ الحضور مع كافة عمليات الإدراج الفرعية (الغياب / العطل / التأخير والخروج المبكر / الإضافي)
                        var saveSql = $@"
BEGIN TRY
    BEGIN TRAN;

    DELETE FROM {TABLE_NAME} WHERE emp_id = '{DatabaseHelper.SafeString(empCode)}' AND attendance_date = '{attDateStr}';

    INSERT INTO {TABLE_NAME} 
        (emp_id, attendance_date, shift_id, check_in, check_out, check_in_method, check_out_method,
         punch1, punch2, punch3, punch4,
         work_hours, overtime_hours, late_minutes, early_leave_minutes,
         status, is_manual, manual_reason, notes, company_id, created_by, created_date, Iding, pc_nm)
    VALUES 
        ('{DatabaseHelper.SafeString(empCode)}', '{attDateStr}', {shift.ShiftId}, {checkInSql}, {checkOutSql}, N'CSV', N'CSV',
         {checkInSql}, {breakOutSql}, {breakInSql}, {checkOutSql},
         {calc.WorkHours.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {calc.OvertimeHours.ToString(System.Globalization.CultureInfo.InvariantCulture)},
         {calc.LateMinutes}, {calc.EarlyLeaveMinutes},
         N'{DatabaseHelper.SafeString(status)}', 1, 
         N'{DatabaseHelper.SafeString(reason)}', N'{DatabaseHelper.SafeString(notes)}',
         {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(importPcName)}');";

                        // Absent adds an absence row and replaces any existing one for that
                        // employee and date. Its code is one above the highest numeric part of the
                        // existing ABS- codes, zero-padded to five digits, so ABS-00041 is
                        // followed by ABS-00042. That maximum is read by a separate query before
                        // the batch runs.
                        if (status == "Absent")
                        {
                            // توليد كود غياب متزايد
                            int lastAbsCode = 0;
                            // ISNULL turns an empty table into 0, so the first code is ABS-00001.
                            // If the query fails, the code also starts from 1.
                            try { lastAbsCode = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(REPLACE(code,'ABS-','') AS INT)),0) FROM absences"); } catch { }
                            saveSql += $@"
    DELETE FROM absences WHERE emp_id = '{DatabaseHelper.SafeString(empCode)}' AND absence_date = '{attDateStr}';
    INSERT INTO absences 
        (code, emp_id, absence_date, absence_type, days_count, is_excused, reason, deduction_amount,
         company_id, created_by, created_date, Iding, pc_nm)
    VALUES 
        (N'ABS-{(lastAbsCode + 1):D5}', '{DatabaseHelper.SafeString(empCode)}', '{attDateStr}', N'FullDay', 1, 0, 
         N'{DatabaseHelper.SafeString(reason)}', 0,
         {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(importPcName)}');";
                        }
                        else if (status == "Holiday" && calc.WorkHours > 0 && checkInTime.HasValue && checkOutTime.HasValue)
                        {
                            // توليد كود إضافي متزايد
                            int lastOtCode = 0;
                            // TRY_CAST ignores overtime codes whose numeric part does not parse,
                            // so they do not break the numbering.
                            try { lastOtCode = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(TRY_CAST(REPLACE(ot_code,'OT-','') AS INT)),0) FROM overtime_entries"); } catch { }
                            // Holiday amount = overtime hours × holiday multiplier × hourly rate.
                            // Eight hours at 2.0 and a rate of 25 gives 400.00; with no salary
                            // data the rate is 0 and so is the amount. Only pending overtime rows
                            // for that date are replaced.
                            var holidayOtAmount = Math.Round(calc.OvertimeHours * otMultiplierHoliday * shift.HourlyRate, 2);
                            saveSql += $@"
    DELETE FROM overtime_entries WHERE emp_id = '{DatabaseHelper.SafeString(empCode)}' AND ot_date = '{attDateStr}' AND status = 'Pending';
    INSERT INTO overtime_entries 
        (ot_code, emp_id, ot_date, start_time, end_time, total_hours, ot_type, multiplier, hourly_rate, ot_amount,
         status, reason, notes, company_id, created_by, created_date, Iding, pc_nm)
    VALUES 
        (N'OT-{(lastOtCode + 1):D5}', '{DatabaseHelper.SafeString(empCode)}', '{attDateStr}', {checkInSql}, {checkOutSql},
         {calc.OvertimeHours.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'Holiday', 
         {otMultiplierHoliday.ToString(System.Globalization.CultureInfo.InvariantCulture)},
         {shift.HourlyRate.ToString(System.Globalization.CultureInfo.InvariantCulture)},
         {holidayOtAmount.ToString(System.Globalization.CultureInfo.InvariantCulture)},
         N'Pending', N'{DatabaseHelper.SafeString(reason)}', N'CSV عطلة',
         {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(importPcName)}');";
                        }
                        else if (status == "Present" || status == "Late" || status == "HalfDay")
                        {
                            // توليد التأخير
                            if (calc.LateMinutes > 0)
                            {
                                // Lateness severity bands: up to 5 minutes Minor, up to 15
                                // Moderate, up to 30 Severe, above that Critical; 13 minutes is
                                // Moderate. Deduction minutes equal the late minutes, and the
                                // amount is left at 0.
                                string sev = calc.LateMinutes <= 5 ? "Minor" : calc.LateMinutes <= 15 ? "Moderate" : calc.LateMinutes <= 30 ? "Severe" : "Critical";
                                saveSql += $@"
    DELETE FROM late_arrivals WHERE emp_id = '{DatabaseHelper.SafeString(empCode)}' AND late_date = '{attDateStr}';
    INSERT INTO late_arrivals 
        (emp_id, late_date, late_minutes, severity, is_excused, excuse_reason, deduction_minutes, deduction_amount, notes,
         company_id, created_by, created_date, Iding, pc_nm)
    VALUES 
        ('{DatabaseHelper.SafeString(empCode)}', '{attDateStr}', {calc.LateMinutes}, N'{sev}', 0, 
         N'{DatabaseHelper.SafeString(reason)}', {calc.LateMinutes}, 0, N'CSV',
         {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(importPcName)}');";
                            }
                            // توليد الخروج المبكر
                            if (calc.EarlyLeaveMinutes > 0)
                            {
                                // Early-leave bands differ from lateness: under 10 minutes Minor,
                                // up to 30 Moderate, up to 60 Severe, above that Critical. So 10
                                // minutes is already Moderate, and 45 is Severe.
                                string earlySev = calc.EarlyLeaveMinutes < 10 ? "Minor" : calc.EarlyLeaveMinutes <= 30 ? "Moderate" : calc.EarlyLeaveMinutes <= 60 ? "Severe" : "Critical";
                                saveSql += $@"
    DELETE FROM early_departures WHERE emp_id = '{DatabaseHelper.SafeString(empCode)}' AND early_date = '{attDateStr}';
    INSERT INTO early_departures 
        (emp_id, early_date, early_minutes, severity, is_excused, excuse_reason, deduction_minutes, deduction_amount, notes,
         company_id, created_by, created_date, Iding, pc_nm)
    VALUES 
        ('{DatabaseHelper.SafeString(empCode)}', '{attDateStr}', {calc.EarlyLeaveMinutes}, N'{earlySev}', 0, 
         N'{DatabaseHelper.SafeString(reason)}', {calc.EarlyLeaveMinutes}, 0, N'CSV',
         {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(importPcName)}');";
                            }
                            // توليد الإضافي
                            if (calc.OvertimeHours > 0 && checkInTime.HasValue && checkOutTime.HasValue)
                            {
                                // A normal overtime row needs a known shift end. Its interval runs
                                // from the shift end to check-out, both on the attendance date.
                                if (shift.EndTime.HasValue)
                                {
                                    var lastOtCode2 = 0;
                                    try { lastOtCode2 = DatabaseHelper.ExecuteScalar<int>($"SELECT ISNULL(MAX(TRY_CAST(REPLACE(ot_code,'OT-','') AS INT)),0) FROM overtime_entries"); } catch { }
                                    var otInTime = $"'{attDateStr} {SqlTime(shift.EndTime.Value)}'";
                                    var otOutTime = $"'{attDateStr} {SqlTime(checkOutTime.Value)}'";
                                    // Normal amount = overtime hours × normal multiplier × hourly
                                    // rate; 1.25 h × 1.0 × 25 gives 31.25.
                                    var normalOtAmount = Math.Round(calc.OvertimeHours * otMultiplierNormal * shift.HourlyRate, 2);
                                    saveSql += $@"
    DELETE FROM overtime_entries WHERE emp_id = '{DatabaseHelper.SafeString(empCode)}' AND ot_date = '{attDateStr}' AND status = 'Pending';
    INSERT INTO overtime_entries 
        (ot_code, emp_id, ot_date, start_time, end_time, total_hours, ot_type, multiplier, hourly_rate, ot_amount,
         status, reason, notes, company_id, created_by, created_date, Iding, pc_nm)
    VALUES 
        (N'OT-{(lastOtCode2 + 1):D5}', '{DatabaseHelper.SafeString(empCode)}', '{attDateStr}', {otInTime}, {otOutTime},
         {calc.OvertimeHours.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'Normal', 
         {otMultiplierNormal.ToString(System.Globalization.CultureInfo.InvariantCulture)},
         {shift.HourlyRate.ToString(System.Globalization.CultureInfo.InvariantCulture)},
         {normalOtAmount.ToString(System.Globalization.CultureInfo.InvariantCulture)},
         N'Pending', N'{DatabaseHelper.SafeString(reason)}', N'CSV',
         {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(importPcName)}');";
                                }
                            }
                        }

                        // The closing CATCH rolls back the whole line's batch, attendance row
                        // included, and THROW re-raises the error to ExecuteNonQuery.
                        saveSql += "\n    COMMIT TRAN;\nEND TRY\nBEGIN CATCH\n    IF @@TRANCOUNT > 0 ROLLBACK TRAN;\n    THROW;\nEND CATCH";

                        // تنفيذ كامل السيناريو داخل معاملة آمنة لإجهاض العملية وكافة تنسيقاتها في حال حدوث فشل داخلي
                        DatabaseHelper.ExecuteNonQuery(saveSql);
                        // Counted once the batch call has returned.
                        imported++;

                        // مزامنة الصفوف الجديدة
                        if (_syncService != null)
                        {
                            // Each row the batch wrote is pushed to sync by reading it back under
                            // the same conditions that chose the SQL branches above. When a branch
                            // condition changes, its matching push must change with it.
                            var empCodeSafe = DatabaseHelper.SafeString(empCode);
                            PushRowFull(TABLE_NAME, $"emp_id='{empCodeSafe}' AND attendance_date='{attDateStr}'");
                            
                            if (status == "Absent")
                            {
                                PushRowFull("absences", $"emp_id='{empCodeSafe}' AND absence_date='{attDateStr}'");
                            }
                            else if (status == "Holiday" && calc.WorkHours > 0 && checkInTime.HasValue && checkOutTime.HasValue)
                            {
                                PushRowFull("overtime_entries", $"emp_id='{empCodeSafe}' AND ot_date='{attDateStr}' AND status='Pending'");
                            }
                            else if (status == "Present" || status == "Late" || status == "HalfDay")
                            {
                                if (calc.LateMinutes > 0)
                                    PushRowFull("late_arrivals", $"emp_id='{empCodeSafe}' AND late_date='{attDateStr}'");
                                    
                                if (calc.EarlyLeaveMinutes > 0)
                                    PushRowFull("early_departures", $"emp_id='{empCodeSafe}' AND early_date='{attDateStr}'");
                                    
                                if (calc.OvertimeHours > 0 && checkInTime.HasValue && checkOutTime.HasValue)
                                {
                                    if (shift.EndTime.HasValue)
                                    {
                                        PushRowFull("overtime_entries", $"emp_id='{empCodeSafe}' AND ot_date='{attDateStr}' AND status='Pending'");
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {
                        // حبس الاستثناء وزيادة عداد الأخطاء بدلاً من إيقاف الاستيراد
                        errors++;
                    }
                }

                // Reloads the grid with the current filters, then reports imported, skipped and
                // error counts. The old-template warning appears whenever either break column is
                // missing, including in legacy positional mode.
                LoadData();
                var msg = _language == 0 ? $"تم الاستيراد: {imported} سجل | تم تخطي: {skipped} | أخطاء: {errors}" : $"Imported: {imported} | Skipped: {skipped} | Errors: {errors}";
                if (iBreakOut < 0 || iBreakIn < 0)
                    msg += _language == 0
                        ? "\n\n⚠️ الملف بالقالب القديم — بلا عمودَى break_out و break_in،\nفلم تُسجَّل أوقات الاستراحة. نزّل القالب الجديد من زرّ «CSV Template»."
                        : "\n\n⚠️ Old template — break_out and break_in columns are missing,\nso break times were not recorded. Download the new template from 'CSV Template'.";
                // The status bar shows only the first line of the message and turns green only
                // when no line failed.
                UpdateStatus(msg.Split('\n')[0], errors == 0);
                msgs.Show(msg);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Splits on commas outside quotes. Each double quote flips the in-quotes state and is
        /// dropped, so a quoted comma stays in its field. A doubled quote flips twice and leaves no
        /// quote character. An empty line gives one empty field, and a trailing comma gives a
        /// trailing empty field.
        /// </summary>
        private string[] ParseCSVLine(string line)
        {
            var result = new List<string>();
            bool inQuotes = false;
            var current = new StringBuilder();
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '\"') inQuotes = !inQuotes;
                else if (c == ',' && !inQuotes) { result.Add(current.ToString()); current.Clear(); }
                else current.Append(c);
            }
            result.Add(current.ToString());
            return result.ToArray();
        }

        /// <summary>
        /// Reads back every row matching the condition and sends each one as an update with id 0
        /// and the same dictionary as old and new values. The Id, Iding and pc_nm columns are left
        /// out, and DBNull becomes null. Errors are swallowed so the import continues.
        /// </summary>
        private void PushRowFull(string table, string whereSql)
        {
            if (_syncService == null) return;
            try
            {
                var dt = DatabaseHelper.ExecuteQuery("SELECT * FROM " + table + " WHERE " + whereSql);
                if (dt == null) return;
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    var data = new Dictionary<string, object>();
                    foreach (System.Data.DataColumn col in dt.Columns)
                    {
                        var colName = col.ColumnName;
                        if (colName.Equals("Id", StringComparison.OrdinalIgnoreCase) ||
                            colName.Equals("Iding", StringComparison.OrdinalIgnoreCase) ||
                            colName.Equals("pc_nm", StringComparison.OrdinalIgnoreCase))
                            continue;
                        data[colName] = r[col] == DBNull.Value ? (object)null : r[col];
                    }
                    _syncService.TrackUpdate(table, 0, data, data);
                }
            }
            catch { }
        }

        private void UpdateRecordsCount()
        {
            // Subtracts one for the trailing blank row, so a day with 12 stored rows shows 12.
            int c = _items.Count > 0 ? _items.Count - 1 : 0;
            txtRecordsCount.Text = _language == 0 ? $"{c} سجل" : $"{c} records";
        }

        /// <summary>
        /// Present includes Late; HalfDay and Holiday rows fall into none of the three counts. Rows
        /// without an employee, such as the blank row, are not counted.
        /// </summary>
        private void UpdateSummary()
        {
            var validItems = _items.Where(x => !string.IsNullOrEmpty(x.EmpId)).ToList();
            var present = validItems.Count(x => x.StatusKey == "Present" || x.StatusKey == "Late");
            var absent = validItems.Count(x => x.StatusKey == "Absent");
            var onLeave = validItems.Count(x => x.StatusKey == "OnLeave");
            txtSummary.Text = _language == 0 ? $"✅ حاضر: {present} | ❌ غائب: {absent} | 📋 إجازة: {onLeave}" : $"✅ Present: {present} | ❌ Absent: {absent} | 📋 Leave: {onLeave}";
        }

        /// <summary>
        /// A toast failure is ignored so the status text and the green or red indicator are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Per-employee shift and pay data read from employees and work_shifts. ShiftHours starts
        /// at 8 and is replaced only when both shift times are known; HourlyRate stays 0 without a
        /// salary, which makes the overtime amounts 0.
        /// </summary>
        private class ShiftRateInfo
        {
            public int ShiftId { get; set; }
            public TimeSpan? StartTime { get; set; }
            public TimeSpan? EndTime { get; set; }
            public int BreakDurationMin { get; set; }
            public int GraceInMin { get; set; }
            public int GraceOutMin { get; set; }
            public decimal BasicSalary { get; set; }
            public decimal ShiftHours { get; set; } = 8;
            public decimal HourlyRate { get; set; }
        }

        /// <summary>
        /// Derived values that CalcAttendanceMetrics returns and its callers copy into the item or
        /// the import SQL; all start at zero.
        /// </summary>
        private class AttendanceCalc
        {
            public decimal WorkHours { get; set; }
            public decimal OvertimeHours { get; set; }
            public int LateMinutes { get; set; }
            public int EarlyLeaveMinutes { get; set; }
        }

        #region Theme & Language

        /// <summary>
        /// Sets the page background and writes the light or dark brushes into this control's
        /// resource dictionary under fixed keys. It then refreshes the grid items so the rows
        /// render again; the refresh also reapplies any quick-search filter.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["GridEditBrush"] = TB("#FFFFFF");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B"); Resources["GridEditBrush"] = TB("#1E293B");
            }
            dgItems.Items.Refresh();
        }

        /// <summary>
        /// Converts a hex color string into a new solid brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets flow direction and every caption for the chosen language. The column headers set
        /// here are also what BtnPrint copies as report headings.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "الحضور اليومي";
                txtPageSubtitle.Text = "تسجيل ومتابعة حضور وانصراف الموظفين";
                lblGridTitle.Text = "سجل الحضور اليومي";
                txtManualEntryBtn.Text = "إدخال يدوي"; 
                txtRefreshBtn.Text = "تحديث";
                txtPrintBtn.Text = "طباعة"; 
                txtSearchBtn.Text = "بحث";
                txtDownloadCSVBtn.Text = "نموذج CSV"; 
                txtImportCSVBtn.Text = "استيراد CSV";
                txtStatus.Text = "جاهز";
                lblFilterDate.Text = "📅 التاريخ:"; 
                lblFilterDept.Text = "🏷️ القسم:"; 
                lblFilterStatus.Text = "📊 الحالة:";
                lblFilterSubsidiary.Text = "🏢 الشركة:";
                colEmpCode.Header = "كود الموظف"; 
                colEmpName.Header = "اسم الموظف"; 
                colDeptName.Header = "القسم";
                colSubsidiary.Header = "الشركة";
                colAttDate.Header = "التاريخ"; 
                colCheckIn.Header = "وقت الحضور"; 
                colCheckOut.Header = "وقت الانصراف";
                colBreakOut.Header = "خروج الاستراحة"; 
                colBreakIn.Header = "العودة من الاستراحة";
                colCheckInMethod.Header = "طريقة الحضور";
                colCheckOutMethod.Header = "طريقة الانصراف";
                colWorkHours.Header = "ساعات العمل"; 
                colOvertimeHours.Header = "ساعات إضافية";
                colLateMin.Header = "تأخير (دقيقة)"; 
                colEarlyLeaveMin.Header = "خروج مبكر (د)"; 
                colStatus.Header = "الحالة";
                colIsManual.Header = "يدوي 📝";
                colManualReason.Header = "سبب التعديل اليدوي";
                colNotes.Header = "ملاحظات";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Daily Attendance";
                txtPageSubtitle.Text = "Track employee check-in and check-out";
                lblGridTitle.Text = "Daily Attendance Records";
                txtManualEntryBtn.Text = "Manual Entry"; 
                txtRefreshBtn.Text = "Refresh";
                txtPrintBtn.Text = "Print"; 
                txtSearchBtn.Text = "Search";
                txtDownloadCSVBtn.Text = "CSV Template"; 
                txtImportCSVBtn.Text = "Import CSV";
                txtStatus.Text = "Ready";
                lblFilterDate.Text = "📅 Date:"; 
                lblFilterDept.Text = "🏷️ Department:"; 
                lblFilterStatus.Text = "📊 Status:";
                lblFilterSubsidiary.Text = "🏢 Subsidiary:";
                colEmpCode.Header = "Emp Code"; 
                colEmpName.Header = "Employee Name"; 
                colDeptName.Header = "Department";
                colSubsidiary.Header = "Subsidiary";
                colAttDate.Header = "Date"; 
                colCheckIn.Header = "Check In"; 
                colCheckOut.Header = "Check Out";
                colBreakOut.Header = "Break Out"; 
                colBreakIn.Header = "Break In";
                colCheckInMethod.Header = "In Method";
                colCheckOutMethod.Header = "Out Method";
                colWorkHours.Header = "Work Hours"; 
                colOvertimeHours.Header = "Overtime";
                colLateMin.Header = "Late (min)"; 
                colEarlyLeaveMin.Header = "Early Leave (m)"; 
                colStatus.Header = "Status";
                colIsManual.Header = "Manual 📝";
                colManualReason.Header = "Manual Reason";
                colNotes.Header = "Notes";
            }
        }
        #endregion
    }
}
