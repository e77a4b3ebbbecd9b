/*
 * Lets a user record or replace one employee's attendance for one day by hand, then writes the day
 * row and its dependent late, early-departure, overtime and absence rows through DatabaseHelper.
 * Picking an employee loads that employee's shift times and hourly rate, runs DetectStatus against
 * approved leave and public holidays, and CalcAll fills work hours, late minutes, early minutes
 * and overtime into text boxes that SaveRecord later parses back. The detected status held in
 * _detectedStatus shapes every calculation and picks which insert branch SaveRecord runs. When a
 * SyncService exists, the saved rows are also reported to it, with each row's Id read back by
 * MAX(Id).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Services;                                       // ← PermissionGate + PayrollLock
using Work_Hub.Tools;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using FlowDirection = System.Windows.FlowDirection;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace Work_Hub.Windows
{
    public partial class ManualAttendanceEntryWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic texts, right-to-left layout and the Arabic name and shift columns; any
        /// other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when no connection string is set or construction throws; every sync call
        /// below checks for null first, so saving still works without it.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Becomes true only after SaveRecord finishes all its writes; callers read it through
        /// Saved after the window closes.
        /// </summary>
        private bool _saved;
        public bool Saved => _saved;

        /// <summary>
        /// Shift code from the employee row; SaveRecord falls back to it when the shift combo's
        /// selected value is not an int.
        /// </summary>
        private int _shiftId;
        /// <summary>
        /// Start and end of the employee's shift, null when the employee has no shift or the
        /// columns are NULL. Late, early and overtime calculations only use the shift when the
        /// values they need are present.
        /// </summary>
        private TimeSpan? _shiftStart;
        private TimeSpan? _shiftEnd;
        /// <summary>
        /// Rate used to price overtime; taken from employees.hourly_rate when that column exists,
        /// otherwise derived from basic salary in OnEmployeeChanged. A zero rate gives zero
        /// overtime amounts.
        /// </summary>
        private decimal _hourlyRate;
        /// <summary>
        /// Maps employee code to the "code - name" text shown in the picker; a repeated code keeps
        /// the last row read.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();
        private string _empCode = "";
        /// <summary>
        /// Leave request code and half-day details found by DetectStatus; _halfDayPeriod is
        /// compared with "AM" and "PM" when moving the expected arrival or departure.
        /// </summary>
        private string _leaveRequestCode = "";
        private string _halfDayPeriod = "";
        private bool _isHalfDayLeave;
        private bool _isPublicHoliday;
        /// <summary>
        /// One of "Present", "OnLeave", "HalfDay" or "Holiday" as set by DetectStatus; it decides
        /// which derived fields are zeroed and which branch SaveRecord uses.
        /// </summary>
        private string _detectedStatus = "Present";
        /// <summary>
        /// Attendance table used by every attendance query here and by the sync tracking.
        /// </summary>
        const string TABLE_NAME = "daily_attendance";
        /// <summary>
        /// Uses today when no date is passed, then fills the lists before ApplyLanguage, which
        /// relies on the still-empty _empCode to show the employee placeholder.
        /// </summary>
        public ManualAttendanceEntryWindow(int language = 0, DateTime? defaultDate = null)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;

            // A failing SyncService constructor is swallowed, leaving _syncService null and sync
            // tracking off for the life of the window.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                {
                    _syncService = new SyncService(App.dbConns);
                }
            }
            catch { }

            // The date is kept as yyyy-MM-dd text; OnEmployeeChanged and SaveRecord parse it back
            // and fall back to today when parsing fails.
            dpDate.Text = (defaultDate ?? DateTime.Today).ToString("yyyy-MM-dd");
            LoadEmployees();
            LoadShifts();
            LoadStatuses();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The permission call runs on Loaded so the controls already exist when
            // PermissionGate.ApplyToForm is given the form and the "attendance" key.
            this.Loaded += (s, e) => PermissionGate.ApplyToForm(this, "attendance", false);
        }

        /// <summary>
        /// Fills the search picker with active employees in code order; any database error is shown
        /// in the status bar and leaves the list empty or partly filled.
        /// </summary>
        private void LoadEmployees()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();

                _empNames.Clear();
                // ISNULL in the query falls back to the English name when the chosen language
                // column is NULL.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                DataTable dt = DatabaseHelper.ExecuteQuery($@"SELECT emp_code, ISNULL({nameCol}, full_name_en) AS emp_name
                    FROM employees WHERE is_active = 1 AND emp_status = 'Active' ORDER BY emp_code");

                foreach (DataRow row in dt.Rows)
                {
                    string code = row["emp_code"]?.ToString()?.Trim() ?? "";
                    string name = row["emp_name"]?.ToString()?.Trim() ?? "";
                    // Each entry displays as code and name joined by " - ", with the bare code
                    // passed as the item key that searchEmployee_ItemSelected later receives.
                    string display = code + " - " + name;
                    _empNames[code] = display;
                    searchEmployee.AddItem(display, code);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// The Id 0 "no shift" entry comes first and is selected by default; if the query throws,
        /// the catch leaves the combo without any items.
        /// </summary>
        private void LoadShifts()
        {
            try
            {
                var items = new List<LookupOption> { new() { Id = 0, Name = _language == 0 ? "— بدون وردية —" : "— No Shift —" } };
                string col = _language == 0 ? "aname" : "ename";
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT code, {col} AS sname FROM work_shifts WHERE is_active = 1 ORDER BY {col}");
                // Shift Ids are stored as ints, which is what the int pattern match on
                // SelectedValue in SaveRecord expects.
                foreach (DataRow row in dt.Rows) items.Add(new LookupOption { Id = Convert.ToInt32(row["code"]), Name = row["sname"]?.ToString()?.Trim() ?? "" });
                cmbShift.ItemsSource = items;
                cmbShift.DisplayMemberPath = "Name";
                cmbShift.SelectedValuePath = "Id";
                cmbShift.SelectedIndex = 0;
            }
            catch { }
        }
        /// <summary>
        /// Only Present and Absent can be chosen; the other statuses come from DetectStatus, and
        /// SaveRecord combines both into the stored status.
        /// </summary>
        private void LoadStatuses()
        {
            var items = _language == 0 ? new List<LookupOption> { new() { Id = "Present", Name = "✅ حاضر" }, new() { Id = "Absent", Name = "❌ غائب" } } : new List<LookupOption> { new() { Id = "Present", Name = "✅ Present" }, new() { Id = "Absent", Name = "❌ Absent" } };
            cmbStatus.ItemsSource = items;
            cmbStatus.DisplayMemberPath = "Name";
            cmbStatus.SelectedValuePath = "Id";
            cmbStatus.SelectedIndex = 0;
        }
        /// <summary>
        /// Opens the employee popup and the search control together; a selection or closing the
        /// search closes the popup again.
        /// </summary>
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }
        /// <summary>
        /// An empty code resets the label to the placeholder and still calls OnEmployeeChanged,
        /// which then clears _empCode and stops.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            string code = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(code) ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —") : e.Name;
            popupEmployee.IsOpen = false;
            OnEmployeeChanged(code);
        }
        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        /// <summary>
        /// Reloads everything that depends on the employee: shift, rate, detected status and
        /// derived fields. Shift times must be set before DetectStatus and CalcAll, because late,
        /// early and overtime are measured against them.
        /// </summary>
        private void OnEmployeeChanged(string empCode)
        {
            _empCode = empCode;
            if (string.IsNullOrEmpty(_empCode)) return;

            try
            {
                // Checks the schema for an hourly_rate column so the next query selects either
                // that column or the literal 0.
                string rateCol = DatabaseHelper.ExecuteQuery("SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'employees' AND COLUMN_NAME = 'hourly_rate'").Rows.Count > 0 ? "ISNULL(hourly_rate, 0)" : "0";
                DataTable empDt = DatabaseHelper.ExecuteQuery($"SELECT shift_id, {rateCol} AS hourly_rate, ISNULL(basic_salary, 0) AS basic_salary FROM employees WHERE emp_code='{_empCode}'");
                // Reset before reading so a previous employee's shift and rate do not carry over
                // when this employee has none.
                _shiftStart = null; _shiftEnd = null; _hourlyRate = 0; _shiftId = 0;

                if (empDt.Rows.Count > 0)
                {
                    _hourlyRate = empDt.Rows[0]["hourly_rate"] != DBNull.Value
                        ? Convert.ToDecimal(empDt.Rows[0]["hourly_rate"])
                        : 0m;
                    if (empDt.Rows[0]["shift_id"] != DBNull.Value)
                    {
                        _shiftId = Convert.ToInt32(empDt.Rows[0]["shift_id"]);
                        // Selects the employee's shift in the combo; the shift times then prefill
                        // check-in and check-out as hh:mm.
                        cmbShift.SelectedValue = _shiftId;
                        DataTable sDt = DatabaseHelper.ExecuteQuery($"SELECT start_time, end_time FROM work_shifts WHERE code = {_shiftId}");
                        if (sDt.Rows.Count > 0)
                        {
                            _shiftStart = sDt.Rows[0]["start_time"] == DBNull.Value
                                ? null
                                : (TimeSpan?)sDt.Rows[0]["start_time"];
                            _shiftEnd = sDt.Rows[0]["end_time"] == DBNull.Value
                                ? null
                                : (TimeSpan?)sDt.Rows[0]["end_time"];
                            if (_shiftStart.HasValue)
                            {
                                txtCheckIn.Text = _shiftStart.Value.ToString(@"hh\:mm");
                            }

                            if (_shiftEnd.HasValue)
                            {
                                txtCheckOut.Text = _shiftEnd.Value.ToString(@"hh\:mm");
                            }
                        }
                    }
                    // Fallback rate when none is stored: basic salary divided by 30 and by the
                    // shift length after StandardHours.Apply. Example: a 08:00 to 16:00 shift
                    // gives 8 hours; if Apply leaves 8, a basic salary of 6000 gives 6000 / 30 / 8
                    // = 25.0000. A shift crossing midnight, such as 22:00 to 06:00, first gives
                    // -16, which becomes 8 after adding 24.
                    if (_hourlyRate <= 0 && _shiftStart.HasValue && _shiftEnd.HasValue)
                    {
                        decimal h = (decimal)(_shiftEnd.Value - _shiftStart.Value).TotalHours; if (h < 0) h += 24;
                        h = Work_Hub.Attendance.StandardHours.Apply(h);
                        if (h > 0) _hourlyRate = Math.Round(Convert.ToDecimal(empDt.Rows[0]["basic_salary"]) / 30m / h, 4);
                    }
                }

                // ── اكتشف الحالة تلقائياً ──
                string attDate = DateTime.TryParse(dpDate.Text, out DateTime dt2)
                    ? dt2.ToString("yyyy-MM-dd")
                    : DateTime.Today.ToString("yyyy-MM-dd");

                // The date used here falls back to today when its text cannot be parsed.
                // DetectStatus sets _detectedStatus, and the display step then writes the matching
                // message to the status bar.
                DetectStatus(attDate);
                UpdateDetectedStatusDisplay();

                // Skipped for a full-day leave so the zeros written by UpdateDetectedStatusDisplay
                // are kept.
                if (_detectedStatus != "OnLeave") CalcAll();

                // تحقق من وجود سجل سابق
                DataTable existing = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_id FROM {TABLE_NAME} WHERE emp_id = '{_empCode}' AND attendance_date = '{attDate}'");
                // An existing row only produces a warning here, replacing the detected-status
                // message in the status bar; the replacement itself is confirmed again in
                // SaveRecord.
                if (existing.Rows.Count > 0)
                    UpdateStatus(_language == 0 ? "⚠️ يوجد سجل - سيتم التحديث" : "⚠️ Record exists - will update", false);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>اكتشف هل الموظف في إجازة أو هل هو نصف يوم أو عطلة رسمية</summary>
        private void DetectStatus(string attDate)
        {
            // Defaults are reset before the try, so a failing query leaves the employee treated as
            // Present with no leave and no holiday.
            _leaveRequestCode = ""; _isHalfDayLeave = false; _halfDayPeriod = ""; _isPublicHoliday = false;
            _detectedStatus = "Present";
            try
            {
                // 1. هل في إجازة معتمدة في هذا التاريخ؟
                DataTable leaveDt = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 request_code, is_half_day, half_day_period
                    FROM leave_requests WHERE emp_id = '{_empCode}' 
                    AND '{attDate}' BETWEEN start_date AND end_date
                    AND (status = 'Approved' OR actual_return IS NOT NULL)
                    ORDER BY start_date DESC");

                // A leave counts when the date lies inside its range and it is either Approved or
                // has an actual return recorded; with several matches the latest start_date wins.
                // Leave is checked first and returns early, so a holiday that falls on a leave day
                // is reported as leave.
                if (leaveDt.Rows.Count > 0)
                {
                    _leaveRequestCode = leaveDt.Rows[0]["request_code"]?.ToString() ?? "";
                    // A NULL is_half_day counts as a full-day leave, giving OnLeave rather than
                    // HalfDay.
                    _isHalfDayLeave = leaveDt.Rows[0]["is_half_day"] != DBNull.Value && Convert.ToBoolean(leaveDt.Rows[0]["is_half_day"]);
                    _halfDayPeriod = leaveDt.Rows[0]["half_day_period"]?.ToString() ?? "";
                    _detectedStatus = _isHalfDayLeave ? "HalfDay" : "OnLeave";
                    return;
                }

                // 2. هل عطلة رسمية؟
                var holidayDt = DatabaseHelper.ExecuteQuery(
                    "SELECT TOP 1 Id FROM public_holidays WHERE '" + attDate + "' BETWEEN start_date AND end_date  ");
                // Any holiday whose range contains the date makes the day a Holiday, and
                // CalcOvertime then counts all work hours as overtime.
                if (holidayDt.Rows.Count > 0)
                {
                    _isPublicHoliday = true;
                    _detectedStatus = "Holiday";
                }
            }
            catch { }
        }

        /// <summary>
        /// Turns _detectedStatus into a status-bar message and, for a full-day leave, blanks both
        /// times and zeroes the derived fields. The English half-day text leaves out the AM or PM
        /// period that the Arabic text shows.
        /// </summary>
        private void UpdateDetectedStatusDisplay()
        {
            string text = _detectedStatus switch
            {
                "OnLeave" => _language == 0 ? "📋 إجازة معتمدة: " + _leaveRequestCode : "📋 Approved leave: " + _leaveRequestCode,
                "HalfDay" => _language == 0 ? $"🕐 نصف يوم: {_leaveRequestCode} ({_halfDayPeriod})" : $"🕐 Half day: {_leaveRequestCode}",
                "Holiday" => _language == 0 ? "🎉 عطلة رسمية — كل الوقت عمل إضافي" : "🎉 Public holiday — all hours overtime",
                _ => _language == 0 ? "جاهز" : "Ready"
            };

            if (_detectedStatus == "OnLeave")
            {
                txtCheckIn.Text = "";
                txtCheckOut.Text = "";
                txtWorkHours.Text = "0.00";
                txtOvertime.Text = "0.00";
                txtLateMin.Text = "0";
                txtEarlyLeave.Text = "0";
            }

            UpdateStatus(text, true);
        }

        /// <summary>
        /// Recomputes every derived field whenever check-in changes.
        /// </summary>
        private void txtCheckIn_TimeChanged(object sender, TimeSpan e)
        {
            CalcAll();
        }
        /// <summary>
        /// Order matters for holidays: CalcOvertime reads txtWorkHours, so CalcWorkHours must run
        /// first.
        /// </summary>
        private void CalcAll()
        {
            CalcWorkHours();
            CalcLateMinutes();
            CalcEarlyLeaveMinutes();
            CalcOvertime();
        }
        /// <summary>
        /// Work hours are check-out minus check-in, wrapped past midnight, minus the break.
        /// Example: 22:00 to 06:00 gives -16 hours, plus 24 is 8; with a 30-minute break the box
        /// shows 7.50. A result below zero shows 0.00, and an unparsable time leaves the box empty.
        /// </summary>
        private void CalcWorkHours()
        {
            if (TryParseTime(txtCheckIn.Text, out TimeSpan tin) && TryParseTime(txtCheckOut.Text, out TimeSpan tout))
            {
                TimeSpan diff = tout - tin;
                if (diff.TotalHours < 0) diff = diff.Add(TimeSpan.FromHours(24));
                double wh = diff.TotalHours - BreakHours();
                if (wh < 0) wh = 0;
                txtWorkHours.Text = Math.Round(wh, 2).ToString("F2");
            }
            else txtWorkHours.Text = "";
        }

        /// <summary>
        /// Break length runs from break-out to break-in, wrapped past midnight the same way; 12:00
        /// to 12:30 gives 0.5. A missing or unparsable time gives 0, and equal times also give 0.
        /// </summary>
        private double BreakHours()
        {
            if (!TryParseTime(txtBreakOut.Text, out TimeSpan bOut)) return 0;
            if (!TryParseTime(txtBreakIn.Text, out TimeSpan bIn)) return 0;
            TimeSpan diff = bIn - bOut;
            if (diff.TotalHours < 0) diff = diff.Add(TimeSpan.FromHours(24));
            return diff.TotalHours > 0 ? diff.TotalHours : 0;
        }

        /// <summary>
        /// Late minutes are check-in minus the expected start, rounded up and never negative; leave
        /// and holiday days are always 0. Example: shift start 08:00 and check-in 08:12 give 12.
        /// </summary>
        private void CalcLateMinutes()
        {
            if (_detectedStatus == "Holiday" || _detectedStatus == "OnLeave")
            {
                txtLateMin.Text = "0"; return;
            }

            if (_shiftStart.HasValue && TryParseTime(txtCheckIn.Text, out TimeSpan tin))
            {
                // A morning half-day leave moves the expected arrival to the middle of the shift.
                TimeSpan start = _detectedStatus == "HalfDay" && _halfDayPeriod == "AM" && _shiftEnd.HasValue ? ShiftMiddle() : _shiftStart.Value;
                // Example for a morning half day: an 08:00 to 16:00 shift moves the expected
                // arrival to 12:00, so a check-in at 12:20 counts 20 late minutes.
                TimeSpan diff = tin - start;
                txtLateMin.Text = (diff.TotalMinutes > 0 ? (int)Math.Ceiling(diff.TotalMinutes) : 0).ToString();
            }
            else txtLateMin.Text = "0";
        }

        /// <summary>
        /// Mirrors CalcLateMinutes for departures: expected end minus check-out, rounded up, never
        /// negative, and 0 on leave or holiday days.
        /// </summary>
        private void CalcEarlyLeaveMinutes()
        {
            if (_detectedStatus == "Holiday" || _detectedStatus == "OnLeave")
            {
                txtEarlyLeave.Text = "0"; return;
            }

            if (_shiftEnd.HasValue && TryParseTime(txtCheckOut.Text, out TimeSpan tout))
            {
                // An afternoon half-day leave moves the expected departure to the middle of the shift.
                TimeSpan end = _detectedStatus == "HalfDay" && _halfDayPeriod == "PM" && _shiftStart.HasValue ? ShiftMiddle() : _shiftEnd.Value;
                // Example: shift end 16:00 and check-out 15:40 give 20. With an afternoon half day
                // on an 08:00 to 16:00 shift the expected end is 12:00, so leaving at 11:50 gives
                // 10.
                TimeSpan diff = end - tout;
                txtEarlyLeave.Text = (diff.TotalMinutes > 0 ? (int)Math.Ceiling(diff.TotalMinutes) : 0).ToString();
            }
            else txtEarlyLeave.Text = "0";

        }
        /// <summary>
        /// On a holiday, overtime is the whole work-hours value. Otherwise it is the part of
        /// check-in to check-out beyond the shift length, both wrapped past midnight. Unlike work
        /// hours, the break is not subtracted here.
        /// </summary>
        private void CalcOvertime()
        {
            if (_detectedStatus == "Holiday")
            {
                // إذا عطلة → كل ساعات العمل عمل إضافي
                decimal.TryParse(txtWorkHours.Text, out decimal wh);
                txtOvertime.Text = wh > 0 ? wh.ToString("F2") : "0.00";
                return;
            }

            if (_detectedStatus == "OnLeave")
            {
                txtOvertime.Text = "0.00"; return;
            }

            if (_shiftStart.HasValue && _shiftEnd.HasValue &&
                TryParseTime(txtCheckIn.Text, out TimeSpan tin) &&
                TryParseTime(txtCheckOut.Text, out TimeSpan tout))
            {
                // Example: an 08:00 to 16:00 shift is 8 hours; working 07:30 to 17:00 is 9.5
                // hours, so overtime shows 1.50. Working less than the shift length shows 0.00.
                TimeSpan shiftDur = _shiftEnd.Value - _shiftStart.Value;
                if (shiftDur.TotalHours < 0) shiftDur = shiftDur.Add(TimeSpan.FromHours(24));
                TimeSpan actual = tout - tin;
                if (actual.TotalHours < 0) actual = actual.Add(TimeSpan.FromHours(24));
                TimeSpan ot = actual - shiftDur;
                txtOvertime.Text = (ot.TotalHours > 0 ? Math.Round((decimal)ot.TotalHours, 2) : 0m).ToString("F2");
            }
            else txtOvertime.Text = "0.00";
        }
        /// <summary>The middle of the shift (one past midnight included).</summary>
        private TimeSpan ShiftMiddle()
        {
            // Callers check that both shift times exist first. Example: 08:00 to 16:00 lasts 8
            // hours, and half of that added to the start gives 12:00. For 22:00 to 06:00 the
            // duration wraps to 8 hours, and the result is 22:00 plus 4 hours, a TimeSpan of 26
            // hours that is not brought back below 24.
            TimeSpan dur = _shiftEnd.Value - _shiftStart.Value;
            if (dur.TotalHours < 0) dur = dur.Add(TimeSpan.FromHours(24));
            return _shiftStart.Value + dur / 2;
        }

        /// <summary>
        /// Accepts trimmed hour and minute text with one or two hour digits, using the invariant
        /// culture; null text does not parse. Seconds are not accepted, so every derived minute
        /// count is whole.
        /// </summary>
        private bool TryParseTime(string text, out TimeSpan result) =>
            TimeSpan.TryParseExact(text?.Trim(), @"hh\:mm", CultureInfo.InvariantCulture, out result) ||
            TimeSpan.TryParseExact(text?.Trim(), @"h\:mm", CultureInfo.InvariantCulture, out result) ||
            TimeSpan.TryParseExact(text?.Trim(), @"HH:mm", CultureInfo.InvariantCulture, out result) ||
            TimeSpan.TryParseExact(text?.Trim(), @"H:mm", CultureInfo.InvariantCulture, out result);
        /// <summary>
        /// Writes hours and minutes with two digits each and fixed zero seconds, so 7:05 becomes
        /// 07:05:00.
        /// </summary>
        private string FmtTime(TimeSpan ts) => $"{ts.Hours:D2}:{ts.Minutes:D2}:00";
        /// <summary>attendance_date + HH:mm:ss، وتُضاف يوماً للانصراف إذا وقته أصغر من الحضور (وردية عابرة لليوم التالي).</summary>
        private string AttStamp(string attDate, TimeSpan? tin, TimeSpan t)
        {
            // Only a time earlier than check-in moves to the next day. With check-in at 22:00, a
            // time of 06:00 is stamped on the day after attDate, while 23:00 stays on attDate.
            // With no check-in, or a date not in yyyy-MM-dd form, the time stays on attDate.
            if (tin.HasValue && t < tin.Value && DateTime.TryParseExact(attDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dayBase))
                return $"{dayBase.AddDays(1):yyyy-MM-dd} {FmtTime(t)}";
            return attDate + " " + FmtTime(t);
        }
        /// <summary>
        /// Requires an employee, a check-in when Present is chosen and no full-day leave was
        /// detected, a well-formed check-out whenever any text is given, and a reason. Each failure
        /// shows a message, focuses the field where there is one, and stops the save.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrEmpty(_empCode)) { msgs.Show(_language == 0 ? "يرجى اختيار الموظف" : "Select employee"); return false; }
            string sel = cmbStatus.SelectedValue?.ToString() ?? "Present";
            if (sel == "Present" && _detectedStatus != "OnLeave" && !TryParseTime(txtCheckIn.Text, out _)) {
                msgs.Show(_language == 0 ? "يرجى إدخال وقت الحضور" : "Enter check-in time"); txtCheckIn.Focus(); return false;
            }
            if (!string.IsNullOrWhiteSpace(txtCheckOut.Text) && !TryParseTime(txtCheckOut.Text, out _)) {
                msgs.Show(_language == 0 ? "صيغة وقت الانصراف غير صحيحة" : "Invalid check-out time"); txtCheckOut.Focus(); return false;
            }
            if (string.IsNullOrWhiteSpace(txtReason.Text)) { msgs.Show(_language == 0 ? "يرجى إدخال السبب" : "Enter reason"); txtReason.Focus(); return false; }
            return true;
        }

        // ─── SaveRecord ───────────────────────────────────────────────────────
        private bool SaveRecord()
        {
            // Checks run in order before anything is written: validation, the payroll lock for the
            // date, add or edit permission depending on whether a row exists, and confirmation
            // before replacing. Any failed check returns false with nothing saved.
            if (!Validate()) return false;
            try
            {
                string empId = _empCode;
                // Same date fallback as OnEmployeeChanged, so the record is saved under today if
                // the date text cannot be parsed.
                string attDate = DateTime.TryParse(dpDate.Text, out DateTime ddt) ? ddt.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");

                // ── PayrollLock: لا تعديل بعد ترحيل الرواتب ──
                if (!PayrollLock.Allow(DateTime.ParseExact(attDate, "yyyy-MM-dd", CultureInfo.InvariantCulture))) return false;

                // ── صلاحية: إضافة / تعديل حسب ما إذا كان السجل موجوداً ──
                bool exists = GetExisting(empId, attDate) != null;
                // Replacing an existing day needs edit permission and a new day needs add
                // permission. A failing lookup in GetExisting returns null and so asks for add
                // permission.
                if (exists ? !PermissionGate.CanEdit("attendance") : !PermissionGate.CanAdd("attendance"))
                {
                    msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                    return false;
                }

                // ── حماية "الحفظ فوق سجل موجود" — يتطلب تأكيداً صريحاً ──
                if (exists)
                {
                    // The result of msk_ask.Show is negated, so anything other than a true answer
                    // cancels the save.
                    bool deny = !msk_ask.Show(_language == 0
                        ? $"⚠ هذا الموظف لديه سجل حضور بالفعل في يوم {attDate}\n\nهل تريد استبداله بالقيم الجديدة؟"
                        : $"⚠ This employee already has an attendance record on {attDate}\n\nDo you want to replace it with the new values?");
                    if (deny) return false;
                }

                // Uses the combo's shift when its selected value is a boxed int, otherwise the
                // employee's own shift code.
                int shiftId = cmbShift.SelectedValue is int v ? v : _shiftId;
                string status = cmbStatus.SelectedValue?.ToString() ?? "Present";
                // Reason and notes pass through DatabaseHelper.SafeString before being placed
                // inside N'...' literals.
                string reason = DatabaseHelper.SafeString(txtReason.Text?.Trim() ?? "");
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                // ci and co hold either the SQL word NULL or a quoted timestamp, so they can be
                // placed straight into the VALUES lists.
                string ci = "NULL", co = "NULL";
                TimeSpan? tin = null, tout = null;
                // Check-in always stays on attDate because it is never earlier than itself;
                // check-out and break times earlier than check-in move to the next day through
                // AttStamp.
                if (TryParseTime(txtCheckIn.Text, out TimeSpan t1)) { tin = t1; ci = "'" + AttStamp(attDate, tin, t1) + "'"; }
                if (TryParseTime(txtCheckOut.Text, out TimeSpan t2)) { tout = t2; co = "'" + AttStamp(attDate, tin, t2) + "'"; }

                TimeSpan? bOut = null, bIn = null;
                string bOutS = "NULL", bInS = "NULL";
                if (TryParseTime(txtBreakOut.Text, out TimeSpan bo)) { bOut = bo; bOutS = "'" + AttStamp(attDate, tin, bo) + "'"; }
                if (TryParseTime(txtBreakIn.Text, out TimeSpan bi)) { bIn = bi; bInS = "'" + AttStamp(attDate, tin, bi) + "'"; }
                // Two missing break times are already null, and two equal times are treated as no
                // break and stored as NULL.
                if (bOut == bIn) { bOut = null; bIn = null; bOutS = "NULL"; bInS = "NULL"; }

                string punchIn = ci;
                string punchOut = co;
                // When both times exist and differ, derived fields are recomputed if work hours is
                // blank, unparsable or zero, so the saved numbers follow the entered times.
                if (tin.HasValue && tout.HasValue && tin != tout)
                {
                    if (!decimal.TryParse(txtWorkHours.Text, out decimal wh) || wh == 0) CalcAll();
                }

                // Derived values are read back from the text boxes; a failed parse leaves 0.
                decimal.TryParse(txtWorkHours.Text, out decimal workHours);
                decimal.TryParse(txtOvertime.Text, out decimal overtime);
                int.TryParse(txtLateMin.Text, out int lateMin);
                int.TryParse(txtEarlyLeave.Text, out int earlyMin);

                // Read again after the confirmation; the sync step uses it to choose between
                // reporting an update and an insert.
                bool isExisting = GetExisting(empId, attDate) != null;

                string finalStatus;
                // Absent chosen keeps OnLeave when a full-day leave was detected, otherwise stores
                // Absent. Present chosen takes the detected status, and a plain Present with any
                // late minutes becomes Late. Example: no leave, an 08:00 shift and check-in at
                // 08:05 give Late.
                if (status == "Absent") finalStatus = _detectedStatus == "OnLeave" ? "OnLeave" : "Absent";
                else { finalStatus = _detectedStatus; if (finalStatus == "Present" && lateMin > 0) finalStatus = "Late"; }

                // BD هو مصدر الحقيقة: احذف أي سجل قديم لنفس اليوم، ثم أدرج
                string deleteSql = $"DELETE FROM {TABLE_NAME} WHERE emp_id = '{empId}' AND attendance_date = '{attDate}'";

                // Each branch runs deleteSql and its insert together through ExecuteTransaction,
                // so the delete and the new row are written as one unit.
                if (finalStatus == "Absent")
                {
                    DatabaseHelper.ExecuteTransaction(deleteSql, $@"INSERT INTO {TABLE_NAME} 
                        (emp_id, attendance_date, shift_id, check_in, check_out, check_in_method, check_out_method,
                         work_hours, overtime_hours, late_minutes, early_leave_minutes,
                         status, is_manual, manual_reason, notes, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ('{empId}', '{attDate}', {shiftId}, NULL, NULL, N'Manual', N'Manual',
                            0, 0, 0, 0, N'Absent', 1, N'{reason}', N'{notes}', {App.CompanyId},
                            {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // Absent days also replace any absences row for the date. The new code is the
                    // highest ABS- number plus one, padded to five digits, so a maximum of 41
                    // gives ABS-00042; if that lookup fails the count starts from 0.
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM absences WHERE emp_id = '{empId}' AND absence_date = '{attDate}'");
                    int lastAbsNo = 0; try { lastAbsNo = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(REPLACE(code,'ABS-','') AS INT)),0) FROM absences"); } catch { }
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO absences 
                        (code, emp_id, absence_date, absence_type, days_count, is_excused, reason, deduction_amount,
                         company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'ABS-{lastAbsNo + 1:D5}', '{empId}', '{attDate}', N'FullDay', 1, 0, N'{reason}', 0,
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                }
                else if (finalStatus == "OnLeave")
                {
                    // Full-day leave rows store no times and zero minutes; the leave request code,
                    // when known, is placed before the notes.
                    string lr = string.IsNullOrEmpty(_leaveRequestCode) ? notes : "طلب إجازة: " + _leaveRequestCode + " | " + notes;
                    DatabaseHelper.ExecuteTransaction(deleteSql, $@"INSERT INTO {TABLE_NAME} 
                        (emp_id, attendance_date, shift_id, check_in, check_out, check_in_method, check_out_method,
                         work_hours, overtime_hours, late_minutes, early_leave_minutes,
                         status, is_manual, manual_reason, notes, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ('{empId}', '{attDate}', {shiftId}, NULL, NULL, N'Manual', N'Manual',
                            0, 0, 0, 0, N'OnLeave', 1, N'{reason}', N'{DatabaseHelper.SafeString(lr)}',
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                }
                else if (finalStatus == "Holiday")
                {
                    // عطلة رسمية → كل ساعات العمل عمل إضافي 100%
                    decimal otHours = workHours;
                    // Holiday rows store the punches and count every work hour as overtime, with
                    // late and early minutes fixed at 0; InsertLate and InsertEarly are not called
                    // for this branch.
                    DatabaseHelper.ExecuteTransaction(deleteSql, $@"INSERT INTO {TABLE_NAME} 
                        (emp_id, attendance_date, shift_id, check_in, check_out, check_in_method, check_out_method,
                         punch1, punch2, punch3, punch4,
                         work_hours, overtime_hours, late_minutes, early_leave_minutes,
                         status, is_manual, manual_reason, notes, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ('{empId}', '{attDate}', {shiftId}, {ci}, {co}, N'Manual', N'Manual',
                            {punchIn}, {bOutS}, {bInS}, {punchOut},
                            {workHours.ToString(CultureInfo.InvariantCulture)}, {otHours.ToString(CultureInfo.InvariantCulture)},
                            0, 0, N'Holiday', 1, N'{reason}', N'{notes}', {App.CompanyId},
                            {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                    // تسجيل العمل الإضافي تلقائياً
                    if (otHours > 0 && tin.HasValue && tout.HasValue)
                    {
                        // Replaces only Pending overtime entries for the date, then inserts a
                        // Holiday entry at multiplier 2 running from the check-in to the check-out
                        // stamp. Example: 8 hours at a rate of 25 gives 8 × 2 × 25 = 400.00.
                        DatabaseHelper.ExecuteNonQuery($"DELETE FROM overtime_entries WHERE emp_id = '{empId}' AND ot_date = '{attDate}' AND status = 'Pending'");
                        int otNum2 = 0; try { otNum2 = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(TRY_CAST(REPLACE(ot_code,'OT-','') AS INT)),0) FROM overtime_entries"); } catch { }
                        decimal otAmt = Math.Round(otHours * 2.0m * _hourlyRate, 2);
                        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO overtime_entries 
                            (ot_code, emp_id, ot_date, start_time, end_time, total_hours,
                             ot_type, multiplier, hourly_rate, ot_amount, status, reason, notes,
                             company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (N'OT-{otNum2 + 1:D5}', '{empId}', '{attDate}',
                                '{AttStamp(attDate, tin, tin.Value)}', '{AttStamp(attDate, tin, tout.Value)}',
                                {otHours.ToString(CultureInfo.InvariantCulture)}, N'Holiday', 2.00,
                                {_hourlyRate.ToString(CultureInfo.InvariantCulture)}, {otAmt.ToString(CultureInfo.InvariantCulture)},
                                N'Pending', N'{reason}', N'عطلة رسمية',
                                {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                        // The tracked insert reads back the newest ot_code for the employee and
                        // date, ordered by Id, to report the code just written.
                        if (_syncService != null && otHours > 0 && tin.HasValue && tout.HasValue)
                        {
                            _syncService.TrackDelete("overtime_entries", 0, new { emp_id = empId, ot_date = attDate });
                            _syncService.TrackInsert("overtime_entries", 1, new
                            {
                                ot_code = DatabaseHelper.ExecuteScalar<string>($"SELECT TOP 1 ot_code FROM overtime_entries WHERE emp_id='{empId}' AND ot_date='{attDate}' ORDER BY Id DESC") ?? "",
                                emp_id = empId,
                                ot_date = attDate,
                                start_time = AttStamp(attDate, tin, tin.Value),
                                end_time = AttStamp(attDate, tin, tout.Value),
                                total_hours = otHours,
                                ot_type = "Holiday",
                                multiplier = 2.00m,
                                hourly_rate = _hourlyRate,
                                ot_amount = otAmt,
                                reason = reason,
                                status = "Pending",
                                notes = "عطلة رسمية"
                            });
                        }
                    }
                }
                else if (finalStatus == "HalfDay")
                {
                    // Half-day rows keep late and early minutes, which were measured against the
                    // shift middle, and store zero overtime; the notes carry the leave request
                    // code.
                    string hrNote = "نصف يوم: " + _leaveRequestCode + " | " + notes;
                    DatabaseHelper.ExecuteTransaction(deleteSql, $@"INSERT INTO {TABLE_NAME} 
                        (emp_id, attendance_date, shift_id, check_in, check_out, check_in_method, check_out_method,
                         punch1, punch2, punch3, punch4,
                         work_hours, overtime_hours, late_minutes, early_leave_minutes,
                         status, is_manual, manual_reason, notes, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ('{empId}', '{attDate}', {shiftId}, {ci}, {co}, N'Manual', N'Manual',
                            {punchIn}, {bOutS}, {bInS}, {punchOut},
                            {workHours.ToString(CultureInfo.InvariantCulture)}, 0,
                            {lateMin}, {earlyMin}, N'HalfDay', 1, N'{reason}', N'{DatabaseHelper.SafeString(hrNote)}',
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // InsertLate and InsertEarly clear the date's rows first, so a half day with
                    // no late or early minutes still removes earlier rows for it.
                    InsertLate(empId, attDate, lateMin, tin, reason, "نصف يوم");
                    InsertEarly(empId, attDate, earlyMin, tout, reason, "نصف يوم");
                }
                else
                {
                    // Present and Late rows store every calculated value, then replace the late,
                    // early and Pending overtime rows for the date.
                    DatabaseHelper.ExecuteTransaction(deleteSql, $@"INSERT INTO {TABLE_NAME} 
                        (emp_id, attendance_date, shift_id, check_in, check_out, check_in_method, check_out_method,
                         punch1, punch2, punch3, punch4,
                         work_hours, overtime_hours, late_minutes, early_leave_minutes,
                         status, is_manual, manual_reason, notes, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ('{empId}', '{attDate}', {shiftId}, {ci}, {co}, N'Manual', N'Manual',
                            {punchIn}, {bOutS}, {bInS}, {punchOut},
                            {workHours.ToString(CultureInfo.InvariantCulture)}, {overtime.ToString(CultureInfo.InvariantCulture)},
                            {lateMin}, {earlyMin}, N'{finalStatus}', 1, N'{reason}', N'{notes}', {App.CompanyId},
                            {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    InsertLate(empId, attDate, lateMin, tin, reason, "إدخال يدوي");
                    InsertEarly(empId, attDate, earlyMin, tout, reason, "إدخال يدوي");
                    InsertOvertime(empId, attDate, overtime, tin, tout, reason);
                }

                // ─── تسجيل في مزامنة الحضور (كل العمليات التابعة) ───
                if (_syncService != null)
                {
                    // المعرف الصحيح لسجل الحضور (من الجدول نفسه): MAX(Id) للموظف/التاريخ
                    int attLocalId = DatabaseHelper.ExecuteScalar<int>(
                        $"SELECT MAX(Id) FROM {TABLE_NAME} WHERE emp_id='{empId}' AND attendance_date='{attDate}'");

                    // 1) جدول daily_attendance
                    var attRecord = new
                    {
                        emp_id = empId,
                        attendance_date = attDate,
                        shift_id = shiftId,
                        check_in = tin.HasValue ? AttStamp(attDate, tin, tin.Value) : "",
                        check_out = tout.HasValue ? AttStamp(attDate, tin, tout.Value) : "",
                        check_in_method = "Manual",
                        check_out_method = "Manual",
                        punch1 = tin.HasValue ? AttStamp(attDate, tin, tin.Value) : "",
                        punch2 = bOut.HasValue ? AttStamp(attDate, tin, bOut.Value) : "",
                        punch3 = bIn.HasValue ? AttStamp(attDate, tin, bIn.Value) : "",
                        punch4 = tout.HasValue ? AttStamp(attDate, tin, tout.Value) : "",
                        work_hours = workHours,
                        overtime_hours = overtime,
                        late_minutes = lateMin,
                        early_leave_minutes = earlyMin,
                        status = finalStatus,
                        is_manual = true,
                        manual_reason = reason,
                        notes = notes
                    };
                    // The attendance Id is MAX(Id) read after the delete and insert, which is the
                    // row just written. A day that had a row before the save is reported as an
                    // update, passing the same record as both old and new values; otherwise as an
                    // insert. Missing times are sent as empty strings.
                    if (isExisting)
                        _syncService.TrackUpdate(TABLE_NAME, attLocalId, attRecord, attRecord);
                    else
                        _syncService.TrackInsert(TABLE_NAME, attLocalId, attRecord);

                    // 2) الغائبون
                    if (finalStatus == "Absent")
                    {
                        // For Absent days the sync gets a delete keyed by employee and date, then
                        // an insert of the new absences row with its Id and code read back from
                        // the table.
                        _syncService.TrackDelete("absences", 0, new { emp_id = empId, absence_date = attDate });
                        int aId = DatabaseHelper.ExecuteScalar<int>($"SELECT MAX(Id) FROM absences WHERE emp_id='{empId}' AND absence_date='{attDate}'");
                        _syncService.TrackInsert("absences", aId, new
                        {
                            code = DatabaseHelper.ExecuteScalar<string>($"SELECT code FROM absences WHERE Id={aId}") ?? "",
                            emp_id = empId,
                            absence_date = attDate,
                            absence_type = "FullDay",
                            days_count = 1,
                            is_excused = false,
                            reason = reason,
                            deduction_amount = 0
                        });
                    }
                }
                // Reached only after every write succeeded; any exception above is shown in the
                // status bar and the method returns false, so the window stays open.
                _saved = true;
                UpdateStatus(_language == 0 ? "✅ تم الحفظ — الحالة: " + finalStatus : "✅ Saved — Status: " + finalStatus, true);
                return true;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); return false; }
        }

        /// <summary>
        /// Clears the date's late_arrivals rows, then inserts one when there are late minutes and a
        /// check-in. Severity and deduction minutes grow in bands: up to 5 is Minor with no
        /// deduction, up to 15 Moderate at the same minutes, up to 30 Severe at 1.5 times, above
        /// that Critical at 2 times. Example: 20 minutes is Severe with (int)(20 × 1.5) = 30
        /// deduction minutes. deduction_amount stays 0.
        /// </summary>
        private void InsertLate(string empId, string attDate, int lateMin, TimeSpan? tin, string reason, string note)
        {
            DatabaseHelper.ExecuteNonQuery($"DELETE FROM late_arrivals WHERE emp_id = '{empId}' AND late_date = '{attDate}'");
            if (lateMin <= 0 || !tin.HasValue) return;
            string severity = lateMin <= 5 ? "Minor" : lateMin <= 15 ? "Moderate" : lateMin <= 30 ? "Severe" : "Critical";
            int deduction = lateMin <= 5 ? 0 : lateMin <= 15 ? lateMin : lateMin <= 30 ? (int)(lateMin * 1.5) : lateMin * 2;
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO late_arrivals 
                (emp_id, late_date, late_minutes, severity, is_excused, excuse_reason, deduction_minutes, deduction_amount, notes,
                 company_id, created_by, created_date, Iding, pc_nm)
                VALUES ('{empId}', '{attDate}', {lateMin}, N'{severity}', 0, N'{reason}', {deduction}, 0, N'{note}',
                    {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
            if (_syncService != null)
            {
                int lateId = DatabaseHelper.ExecuteScalar<int>($"SELECT MAX(Id) FROM late_arrivals WHERE emp_id='{empId}' AND late_date='{attDate}'");
                _syncService.TrackInsert("late_arrivals", lateId, new
                {
                    emp_id = empId,
                    late_date = attDate,
                    late_minutes = lateMin,
                    severity = severity,
                    is_excused = false,
                    excuse_reason = reason,
                    deduction_minutes = deduction,
                    deduction_amount = 0,
                    notes = note
                });
            }
        }

        /// <summary>
        /// Same scheme as InsertLate for early departures, but Minor is below 10 minutes and the
        /// bands end at 30 and 60. Example: 45 minutes is Severe with (int)(45 × 1.5) = 67
        /// deduction minutes, and exactly 10 minutes is Moderate with 10.
        /// </summary>
        private void InsertEarly(string empId, string attDate, int earlyMin, TimeSpan? tout, string reason, string note)
        {
            DatabaseHelper.ExecuteNonQuery($"DELETE FROM early_departures WHERE emp_id = '{empId}' AND early_date = '{attDate}'");
            if (earlyMin <= 0 || !tout.HasValue) return;
            string severity = earlyMin < 10 ? "Minor" : earlyMin <= 30 ? "Moderate" : earlyMin <= 60 ? "Severe" : "Critical";
            int deduction = earlyMin < 10 ? 0 : earlyMin <= 30 ? earlyMin : earlyMin <= 60 ? (int)(earlyMin * 1.5) : earlyMin * 2;
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO early_departures 
                (emp_id, early_date, early_minutes, severity, is_excused, excuse_reason, deduction_minutes, deduction_amount, notes,
                 company_id, created_by, created_date, Iding, pc_nm)
                VALUES ('{empId}', '{attDate}', {earlyMin}, N'{severity}', 0, N'{reason}', {deduction}, 0, N'{note}',
                    {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
            if (_syncService != null)
            {
                int earlyId = DatabaseHelper.ExecuteScalar<int>($"SELECT MAX(Id) FROM early_departures WHERE emp_id='{empId}' AND early_date='{attDate}'");
                _syncService.TrackInsert("early_departures", earlyId, new
                {
                    emp_id = empId,
                    early_date = attDate,
                    early_minutes = earlyMin,
                    severity = severity,
                    is_excused = false,
                    excuse_reason = reason,
                    deduction_minutes = deduction,
                    deduction_amount = 0,
                    notes = note
                });
            }
        }

        /// <summary>
        /// Pending overtime rows are read for the sync deletes before they are removed, since their
        /// codes are gone afterwards; entries with other statuses are kept. A new Normal entry is
        /// written only when overtime is positive and both times exist.
        /// </summary>
        private void InsertOvertime(string empId, string attDate, decimal overtime, TimeSpan? tin, TimeSpan? tout, string reason)
        {
            if (_syncService != null)
            {
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT ot_code FROM overtime_entries WHERE emp_id='{empId}' AND ot_date='{attDate}' AND status='Pending'").Rows)
                {
                    _syncService.TrackDelete("overtime_entries", 0, new { ot_code = r["ot_code"]?.ToString() });
                }
            }
            DatabaseHelper.ExecuteNonQuery($"DELETE FROM overtime_entries WHERE emp_id = '{empId}' AND ot_date = '{attDate}' AND status = 'Pending'");
            if (overtime <= 0 || !tin.HasValue || !tout.HasValue) return;

            int otNum = 0;
            try { otNum = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(TRY_CAST(REPLACE(ot_code,'OT-','') AS INT)),0) FROM overtime_entries"); } catch { }
            // Numbering uses the highest OT- number plus one with five digits; a failing lookup
            // starts from 0, giving OT-00001.
            string otCode = $"OT-{(otNum + 1):D5}";
            // Overtime is taken to start at the shift end when that is known, otherwise at
            // check-in, and to end at check-out.
            string otStart = _shiftEnd.HasValue ? "'" + AttStamp(attDate, tin, _shiftEnd.Value) + "'" : "'" + AttStamp(attDate, tin, tin.Value) + "'";
            // Priced at 1.5 times the hourly rate: 1.50 hours at a rate of 25 gives 1.5 × 1.5 × 25
            // = 56.25.
            decimal otAmount = Math.Round(overtime * 1.5m * _hourlyRate, 2);
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO overtime_entries 
        (ot_code, emp_id, ot_date, start_time, end_time, total_hours,
         ot_type, multiplier, hourly_rate, ot_amount, status, reason, notes,
         company_id, created_by, created_date, Iding, pc_nm)
        VALUES (N'{otCode}', '{empId}', '{attDate}',
            {otStart}, '{AttStamp(attDate, tin, tout.Value)}',
            {overtime.ToString(CultureInfo.InvariantCulture)}, N'Normal', 1.50,
            {_hourlyRate.ToString(CultureInfo.InvariantCulture)}, {otAmount.ToString(CultureInfo.InvariantCulture)},
            N'Pending', N'{reason}', N'إدخال يدوي',
            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

            if (_syncService != null)
            {
                int otId = DatabaseHelper.ExecuteScalar<int>($"SELECT MAX(Id) FROM overtime_entries WHERE emp_id='{empId}' AND ot_date='{attDate}'");
                _syncService.TrackInsert("overtime_entries", otId, new
                {
                    ot_code = otCode,
                    emp_id = empId,
                    ot_date = attDate,
                    start_time = _shiftEnd.HasValue ? AttStamp(attDate, tin, _shiftEnd.Value) : AttStamp(attDate, tin, tin.Value),
                    end_time = AttStamp(attDate, tin, tout.Value),
                    total_hours = overtime,
                    ot_type = "Normal",
                    multiplier = 1.50m,
                    hourly_rate = _hourlyRate,
                    ot_amount = otAmount,
                    reason = reason,
                    status = "Pending",
                    notes = "إدخال يدوي"
                });
            }
        }

        /// <summary>
        /// Returns a small object with the code and status of the first matching row, or null when
        /// there is none or the query throws; callers only compare it with null.
        /// </summary>
        private object GetExisting(string empId, string attDate)
        {
            try
            {
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT emp_id, status FROM {TABLE_NAME} WHERE emp_id = '{empId}' AND attendance_date = '{attDate}'");
                if (dt.Rows.Count > 0) return new { emp_id = dt.Rows[0]["emp_id"]?.ToString() ?? "", status = dt.Rows[0]["status"]?.ToString() ?? "" };
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Save closes the window and Save &amp; New clears the form, each only when SaveRecord
        /// returns true.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e) { if (SaveRecord()) Close(); }
        private void BtnSaveNew_Click(object s, RoutedEventArgs e) { if (SaveRecord()) ClearForm(); }
        /// <summary>
        /// Opens the help window modally, owned by this window and using the same language and
        /// theme.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var win = new ManualAttendanceHelpWindow(_language);
            win.ApplyTheme(_isDarkMode);
            win.Owner = this;
            win.ShowDialog();
        }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Resets fields and state to their starting values for the next entry; the date, the
        /// employee list and _saved are left as they are.
        /// </summary>
        private void ClearForm()
        {
            txtEmployee.Text = _language == 0 ? "— اختر الموظف —" : "— Select employee —";
            cmbShift.SelectedIndex = 0;
            cmbStatus.SelectedIndex = 0;
            txtCheckIn.Text = "";
            txtCheckOut.Text = "";
            txtBreakOut.Text = "";
            txtBreakIn.Text = "";
            txtWorkHours.Text = "";
            txtOvertime.Text = "0.00";
            txtLateMin.Text = "0";
            txtEarlyLeave.Text = "0";
            txtReason.Text = "";
            txtNotes.Text = "";
            _shiftStart = null; _shiftEnd = null; _hourlyRate = 0; _empCode = ""; _shiftId = 0;
            _leaveRequestCode = ""; _isHalfDayLeave = false; _halfDayPeriod = ""; _isPublicHoliday = false;
            _detectedStatus = "Present";
            UpdateStatus(_language == 0 ? "جاهز" : "Ready", true);
        }

        /// <summary>
        /// Shows the message as a toast and in the status bar; toast failures are ignored so the
        /// status bar still updates. ok chooses between the two indicator colours.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#F59E0B"));
        }

        /// <summary>
        /// Swaps the brushes that the XAML reads by resource key between a dark and a light set,
        /// and also sets the three card backgrounds directly. The search control is themed last
        /// through a null-conditional call.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // بطاقات: #1E293B في الداكن — #FFF في الفاتح
            var cardBr = _isDarkMode ? TB("#1E293B") : Brushes.White;
            cardEmployee.Background = cardBr;
            cardTimes.Background = cardBr;
            cardReason.Background = cardBr;
            searchEmployee?.ApplyTheme(isDarkMode);
        }
        /// <summary>
        /// Builds a solid brush from a hex colour string; ColorConverter throws on a string it
        /// cannot read.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
        /// <summary>
        /// Language 0 switches the window to right-to-left with Arabic texts; any other value uses
        /// left-to-right English. The employee placeholder is only written while no employee is
        /// selected, so a chosen name is kept.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "إدخال حضور يدوي";
                txtSubtitle.Text = "تسجيل حضور وانصراف الموظف يدوياً";
                lblSec1.Text = "بيانات الموظف والتاريخ";
                lblSec2.Text = "أوقات الحضور والانصراف";
                lblSec3.Text = "سبب الإدخال اليدوي والملاحظات";
                lblEmployee.Text = "👤 الموظف *";
                if (string.IsNullOrEmpty(_empCode)) txtEmployee.Text = "— اختر الموظف —";
                lblDate.Text = "📅 التاريخ *";
                lblShift.Text = "🕐 الوردية";
                lblStatus.Text = "📊 حاضر / غائب *";
                lblCheckIn.Text = "🟢 وقت الحضور";
                lblCheckOut.Text = "🔴 وقت الانصراف";
                lblWorkHours.Text = "⏱️ ساعات العمل";
                lblOvertime.Text = "⏱️ إضافي (Pending)";
                lblLateMin.Text = "⚠️ تأخير (دقيقة)";
                lblEarlyLeave.Text = "🚪 خروج مبكر (دقيقة)";
                lblReason.Text = "📝 السبب *";
                lblNotes.Text = "📎 ملاحظات";
                txtStatus.Text = "جاهز";
                lblBreakOut.Text = "🍽️ خروج الاستراحة (HH:mm)";
                lblBreakIn.Text = "🍽️ العودة من الاستراحة (HH:mm)";
                SetBtnText(btnSave, "txtSaveBtn", "حفظ");
                SetBtnText(btnSaveNew, "txtSaveNewBtn", "حفظ وجديد");
                SetBtnText(btnCancel, "txtCancelBtn", "إلغاء");
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Manual Attendance";
                txtSubtitle.Text = "Record employee attendance manually";
                lblSec1.Text = "Employee & Date";
                lblSec2.Text = "Check-in / Check-out";
                lblSec3.Text = "Reason & Notes";
                lblEmployee.Text = "👤 Employee *";
                if (string.IsNullOrEmpty(_empCode)) txtEmployee.Text = "— Select employee —";
                lblDate.Text = "📅 Date *";
                lblShift.Text = "🕐 Shift";
                lblStatus.Text = "📊 Present / Absent *";
                lblCheckIn.Text = "🟢 Check-in";
                lblCheckOut.Text = "🔴 Check-out";
                lblWorkHours.Text = "⏱️ Work Hours";
                lblOvertime.Text = "⏱️ Overtime (Pending)";
                lblLateMin.Text = "⚠️ Late (min)";
                lblEarlyLeave.Text = "🚪 Early (min)";
                lblReason.Text = "📝 Reason *";
                lblNotes.Text = "📎 Notes";
                txtStatus.Text = "Ready";
                lblBreakOut.Text = "🍽️ Break out (HH:mm)";
                lblBreakIn.Text = "🍽️ Break in (HH:mm)";
                SetBtnText(btnSave, "txtSaveBtn", "Save");
                SetBtnText(btnSaveNew, "txtSaveNewBtn", "Save & New");
                SetBtnText(btnCancel, "txtCancelBtn", "Cancel");
            }
        }
        /// <summary>
        /// Button captions live in a TextBlock inside each button's template, so the template is
        /// applied first to let FindName locate it by name; if it is missing or anything throws,
        /// the caption stays unchanged.
        /// </summary>
        private static void SetBtnText(System.Windows.Controls.Button btn, string name, string text)
        {
            try
            {
                btn.ApplyTemplate();
                if (btn.Template?.FindName(name, btn) is System.Windows.Controls.TextBlock tb) tb.Text = text;
            }
            catch { }
        }
    }
}
