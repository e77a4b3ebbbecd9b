/*
 * Shows active employees in a grid filtered by department and search text, and lets the user
 * assign each one a work schedule and default shift, either inline in a row or in bulk for checked
 * rows. The constructor checks access, loads the department, schedule and shift lookups, then
 * loads employees. The schedule and shift lists are static on EmployeeScheduleItem and shared by
 * all rows. _allEmployees keeps every loaded row, and ApplyFilter copies the matching ones into
 * _items, which is the grid's source; bulk apply, select all and print act on _items only. Each
 * save updates one employees row by emp_code, then, when a SyncService exists, re-reads the full
 * row and passes it to TrackUpdate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>
    /// EmployeeSchedulesPage - تخصيص جداول العمل والورديات للموظفين
    /// </summary>
    public partial class EmployeeSchedulesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table used by every UPDATE, by the full-row re-read for sync, and as the table name
        /// passed to TrackUpdate.
        /// </summary>
        private const string TABLE_NAME = "employees";

        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English. It is
        /// copied from App once, in the constructor.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws. Each sync step checks for
        /// null and then skips tracking, while the database update itself still runs.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Stops the department and search handlers from filtering until construction ends, because
        /// LoadDepartments sets SelectedIndex and so raises SelectionChanged. If access is denied
        /// the constructor returns early and this stays false, so those handlers never filter.
        /// </summary>
        private bool _isInitialized = false;

        // Data
        private ObservableCollection<EmployeeScheduleItem> _items = new();
        /// <summary>
        /// Every active employee from the last LoadEmployees call, each with OnItemPropertyChanged
        /// attached.
        /// </summary>
        private List<EmployeeScheduleItem> _allEmployees = new();
        /// <summary>
        /// Department filter entries. Index 0 is always the "all" entry with Code -1.
        /// </summary>
        private List<EmpLookupItem> _depts = new();

        public EmployeeSchedulesPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // On denial the constructor stops here, leaving the lookups empty, the grid unbound
            // and no edit handlers attached.
            if (!PermissionGate.RequireAccess(this, "attendance", autoClose: true)) return;

            // A failure while creating the sync service is ignored, and the page then works
            // without sync tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // The lookups are filled before employees load, so the shared schedule and shift lists
            // are ready before any grid row exists.
            LoadDepartments();
            LoadSchedulesLookup();
            LoadShiftsLookup();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadEmployees();
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "attendance");
            dgItems.ItemsSource = _items;

            // Both handlers move keyboard focus into the row's combo box once a cell enters edit
            // mode.
            dgItems.BeginningEdit += DgItems_BeginningEdit;
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;

            _isInitialized = true;
        }

        // ================================================================
        // LOAD
        // ================================================================
        private void LoadDepartments()
        {
            _depts.Clear();
            // ApplyFilter treats any code not above zero as "no department filter", so -1 shows
            // everyone.
            _depts.Add(new EmpLookupItem { Code = -1, DisplayName = _language == 0 ? "📂 كل الأقسام" : "📂 All Departments" });

            try
            {
                // A department is listed only if is_active, as lowercase text, is '1' or 'true'. A
                // NULL is_active becomes '1' through ISNULL and counts as active.
                var dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT code, aname, ename FROM departments 
                      WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')
                      ORDER BY aname");
                foreach (DataRow r in dt.Rows)
                {
                    int code = Convert.ToInt32(r["code"]);
                    string ar = r["aname"]?.ToString()?.Trim() ?? "";
                    string en = r["ename"]?.ToString()?.Trim() ?? "";
                    // Arabic mode uses aname and falls back to ename when aname is empty; English
                    // mode does the reverse. With aname "" and ename "Sales", both languages show
                    // "Sales".
                    string display = _language == 0
                        ? (string.IsNullOrEmpty(ar) ? en : ar)
                        : (string.IsNullOrEmpty(en) ? ar : en);
                    _depts.Add(new EmpLookupItem { Code = code, DisplayName = display });
                }
            }
            catch { }

            // Setting SelectedIndex raises SelectionChanged. During construction _isInitialized
            // blocks filtering; on a later RefreshLookups it resets the filter to all departments
            // and re-filters.
            cmbDepartment.ItemsSource = _depts;
            cmbDepartment.SelectedIndex = 0;
        }

        private void LoadSchedulesLookup()
        {
            // The list is static, so clearing and refilling it changes the choices for every row
            // at once.
            EmployeeScheduleItem.SchedulesList.Clear();
            // Code 0 is the "not set" entry. It matches the ISNULL(schedule_id, 0) default in
            // LoadEmployees, so employees with no schedule resolve to this entry.
            EmployeeScheduleItem.SchedulesList.Add(new EmpLookupItem { Code = 0, DisplayName = _language == 0 ? "— لم يحدد —" : "— Not Set —" });

            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT code, aname, ename FROM work_schedules ORDER BY code");
                foreach (DataRow r in dt.Rows)
                {
                    int code = Convert.ToInt32(r["code"]);
                    string ar = r["aname"]?.ToString()?.Trim() ?? "";
                    string en = r["ename"]?.ToString()?.Trim() ?? "";
                    // The code is prefixed to the name. For example, code 3 with ename "Morning"
                    // shows "3 - Morning" in English mode, falling back to aname if ename is
                    // empty.
                    string display = _language == 0
                        ? $"{code} - {(string.IsNullOrEmpty(ar) ? en : ar)}"
                        : $"{code} - {(string.IsNullOrEmpty(en) ? ar : en)}";
                    EmployeeScheduleItem.SchedulesList.Add(new EmpLookupItem { Code = code, DisplayName = display });
                }
            }
            catch { }
        }

        private void LoadShiftsLookup()
        {
            // Same static rebuild as the schedules list. Code 0 matches the ISNULL(shift_id, 0)
            // default.
            EmployeeScheduleItem.ShiftsList.Clear();
            EmployeeScheduleItem.ShiftsList.Add(new EmpLookupItem { Code = 0, DisplayName = _language == 0 ? "— لم يحدد —" : "— Not Set —" });

            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT code, aname, ename FROM work_shifts ORDER BY code");
                foreach (DataRow r in dt.Rows)
                {
                    int code = Convert.ToInt32(r["code"]);
                    string ar = r["aname"]?.ToString()?.Trim() ?? "";
                    string en = r["ename"]?.ToString()?.Trim() ?? "";
                    string display = _language == 0
                        ? $"{code} - {(string.IsNullOrEmpty(ar) ? en : ar)}"
                        : $"{code} - {(string.IsNullOrEmpty(en) ? ar : en)}";
                    EmployeeScheduleItem.ShiftsList.Add(new EmpLookupItem { Code = code, DisplayName = display });
                }
            }
            catch { }
        }

        /// <summary>
        /// Reloads the three lookups and redraws the existing rows so their cells use the new
        /// entries. It does not reload employees, so each row's DeptName keeps its old text.
        /// </summary>
        public void RefreshLookups()
        {
            LoadDepartments();
            LoadSchedulesLookup();
            LoadShiftsLookup();
            dgItems.Items.Refresh();
        }

        private void LoadEmployees()
        {
            // Handlers are detached before the old items are dropped, so discarded items can no
            // longer trigger UpdateRecordsCount.
            foreach (var e in _allEmployees)
                e.PropertyChanged -= OnItemPropertyChanged;
            _allEmployees.Clear();

            try
            {
                // Returns active employees only; a NULL is_active counts as active. The LEFT JOIN
                // sets has_custom_off to 1 when an employee_off_days row matches emp_code;
                // otherwise it returns 0 for every off-day flag and an empty note.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT e.Id, 
                           ISNULL(e.emp_code, '') AS emp_code,
                           ISNULL(e.full_name_ar, '') AS full_name_ar,
                           ISNULL(e.full_name_en, '') AS full_name_en,
                           ISNULL(e.dept_id, 0) AS dept_id,
                           ISNULL(d.aname, '') AS dept_aname,
                           ISNULL(d.ename, '') AS dept_ename,
                           ISNULL(e.schedule_id, 0) AS schedule_id,
                           ISNULL(e.shift_id, 0) AS shift_id,
                           CASE WHEN eod.emp_code IS NULL THEN 0 ELSE 1 END AS has_custom_off,
                           ISNULL(eod.saturday_off, 0)  AS sat_off,
                           ISNULL(eod.sunday_off, 0)    AS sun_off,
                           ISNULL(eod.monday_off, 0)    AS mon_off,
                           ISNULL(eod.tuesday_off, 0)   AS tue_off,
                           ISNULL(eod.wednesday_off, 0) AS wed_off,
                           ISNULL(eod.thursday_off, 0)  AS thu_off,
                           ISNULL(eod.friday_off, 0)    AS fri_off,
                           ISNULL(eod.notes, '')        AS off_notes
                    FROM employees e
                    LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN employee_off_days eod ON eod.emp_code = e.emp_code
                    WHERE ISNULL(e.is_active, 1) = 1
                    ORDER BY e.full_name_ar, e.full_name_en");

                foreach (DataRow r in dt.Rows)
                {
                    string deptAr = r["dept_aname"]?.ToString()?.Trim() ?? "";
                    string deptEn = r["dept_ename"]?.ToString()?.Trim() ?? "";
                    string deptName = _language == 0
                        ? (string.IsNullOrEmpty(deptAr) ? deptEn : deptAr)
                        : (string.IsNullOrEmpty(deptEn) ? deptAr : deptEn);

                    // The ISNULL defaults in the query mean the Convert.ToInt32 calls never
                    // receive DBNull for department, schedule or shift.
                    var item = new EmployeeScheduleItem
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        EmpCode = r["emp_code"]?.ToString()?.Trim() ?? "",
                        ArabicName = r["full_name_ar"]?.ToString()?.Trim() ?? "",
                        EnglishName = r["full_name_en"]?.ToString()?.Trim() ?? "",
                        DeptId = Convert.ToInt32(r["dept_id"]),
                        DeptName = deptName,
                        ScheduleId = Convert.ToInt32(r["schedule_id"]),
                        ShiftId = Convert.ToInt32(r["shift_id"]),

                        HasCustomOffDays = SafeBool(r["has_custom_off"]),
                        CustomSatOff = SafeBool(r["sat_off"]),
                        CustomSunOff = SafeBool(r["sun_off"]),
                        CustomMonOff = SafeBool(r["mon_off"]),
                        CustomTueOff = SafeBool(r["tue_off"]),
                        CustomWedOff = SafeBool(r["wed_off"]),
                        CustomThuOff = SafeBool(r["thu_off"]),
                        CustomFriOff = SafeBool(r["fri_off"]),
                        CustomOffNotes = r["off_notes"]?.ToString() ?? ""
                    };
                    // Checking or unchecking a row raises IsSelected, which updates the selected
                    // count in the footer.
                    item.PropertyChanged += OnItemPropertyChanged;
                    _allEmployees.Add(item);
                }
                // Rebuilds _items using the current department and search text, so a reload keeps
                // the user's filter.
                ApplyFilter();
                UpdateStatus(_language == 0 ? "تم تحميل الموظفين" : "Employees loaded", true);
            }
            catch (Exception ex)
            {
                // On failure the message goes to the status bar and _items is not rebuilt.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// DBNull reads as false; any other value goes through Convert.ToBoolean. For example, the
        /// int 1 from the has_custom_off CASE gives true.
        /// </summary>
        private bool SafeBool(object v) => v != DBNull.Value && Convert.ToBoolean(v);

        private void OnItemPropertyChanged(object? s, PropertyChangedEventArgs e)
        {
            // Only IsSelected changes update the count; schedule and shift changes on an item do
            // not.
            if (e.PropertyName == nameof(EmployeeScheduleItem.IsSelected))
                UpdateRecordsCount();
        }

        // ================================================================
        // FILTER
        // ================================================================
        private void ApplyFilter()
        {
            // With no selected department the code falls back to -1, which means all departments.
            int deptId = (cmbDepartment?.SelectedItem as EmpLookupItem)?.Code ?? -1;
            // The search is trimmed and lowercased, then tested as a substring of code, Arabic
            // name and English name joined by spaces. Because of that joining, "e12 ahmad" matches
            // an employee whose code is E12 and whose Arabic name starts with Ahmad.
            string search = (txtSearch?.Text ?? "").Trim().ToLower();

            _items.Clear();
            foreach (var e in _allEmployees)
            {
                // A deptId of -1 or 0 skips the department test entirely.
                if (deptId > 0 && e.DeptId != deptId) continue;
                if (!string.IsNullOrEmpty(search))
                {
                    var match = $"{e.EmpCode} {e.ArabicName} {e.EnglishName}".ToLower();
                    if (!match.Contains(search)) continue;
                }
                _items.Add(e);
            }
            UpdateRecordsCount();
        }

        private void CmbDepartment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized) return;
            ApplyFilter();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isInitialized) return;
            ApplyFilter();
        }

        private void BtnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            // Each of these two assignments raises its own handler, which filters again. The final
            // call filters with both the department and the search reset.
            cmbDepartment.SelectedIndex = 0;
            txtSearch.Text = "";
            ApplyFilter();
        }

        // ================================================================
        // INLINE ROW EDITING - Schedule & Shift
        // ================================================================
        private void CmbSchedule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is not ComboBox cmb) return;
            if (!cmb.IsLoaded) return; // Skip during grid cell loading
            // Only an int SelectedValue is saved; a null value, meaning no choice, is ignored.
            if (cmb.SelectedValue is not int newVal) return;

            if (cmb.DataContext is not EmployeeScheduleItem item) return;
            // The old schedule and the unchanged shift are read before the item is modified, and
            // both are passed to SaveEmployeeField.
            int oldVal = item.ScheduleId;
            int shiftId = item.ShiftId;
            // Re-selecting the current value saves nothing.
            if (oldVal == newVal) return;
            // Reverting SelectedValue raises this handler again. That second call returns at the
            // equality check, because item.ScheduleId still equals oldVal.
            if (!PermissionGate.CanEdit("attendance"))
            {
                cmb.SelectedValue = oldVal;
                msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }

            // The item is updated before the database write, so the row shows the new value even
            // if the UPDATE fails; in that case SaveEmployeeField only reports the error.
            item.ScheduleId = newVal;
            SaveEmployeeField(item, oldVal, shiftId, "schedule_id");
            CommitCellEdit();
        }

        /// <summary>
        /// Mirrors CmbSchedule_SelectionChanged for the shift. The arguments stay ordered schedule
        /// first, then shift.
        /// </summary>
        private void CmbShift_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is not ComboBox cmb) return;
            if (!cmb.IsLoaded) return; // Skip during grid cell loading
            if (cmb.SelectedValue is not int newVal) return;

            if (cmb.DataContext is not EmployeeScheduleItem item) return;
            int scheduleId = item.ScheduleId;
            int oldVal = item.ShiftId;
            if (oldVal == newVal) return;
            if (!PermissionGate.CanEdit("attendance"))
            {
                cmb.SelectedValue = oldVal;
                msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }

            // Same order as the schedule handler: change the item, write the shift_id column, then
            // end the grid edit.
            item.ShiftId = newVal;
            SaveEmployeeField(item, scheduleId, oldVal, "shift_id");
            CommitCellEdit();
        }

        // ================================================================
        // INLINE ROW EDITING - يفتح الدروبلست تلقائياً عند التحميل
        // ================================================================
        private void CmbInRow_Loaded(object sender, RoutedEventArgs e)
        {
            // Opens the drop-down of a row's combo box as soon as it loads, so one click both
            // enters edit mode and shows the choices.
            if (sender is ComboBox cmb)
            {
                // تأخير بسيط ليكون الكومبوبوكس مرئي في الشاشة قبل فتح الدروبلست
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                {
                    // The combo box can be unloaded before this Background-priority callback runs,
                    // so IsLoaded is checked again here.
                    if (cmb.IsLoaded)
                        cmb.IsDropDownOpen = true;
                }));
            }
        }

        /// <summary>
        /// Commit the cell edit after selection changes so the row updates visually.
        /// Uses Dispatcher to avoid grid thread conflicts.
        /// </summary>
        private void CommitCellEdit()
        {
            // Runs at Background priority, after the current selection change completes. It
            // commits the cell first and then the row; any exception from either commit is
            // ignored.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                try
                {
                    dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                    dgItems.CommitEdit(DataGridEditingUnit.Row, true);
                }
                catch { }
            }));
        }

        // ================================================================
        // CUSTOM OFF DAYS
        // ================================================================
        private void BtnEditOffDays_Click(object sender, RoutedEventArgs e)
        {
            // The row's item is passed to the dialog. This page saves nothing itself and only
            // reports status when the dialog returns true and reports IsModified.
            if (sender is not Button btn) return;
            if (btn.DataContext is not EmployeeScheduleItem emp) return;

            var dlg = new EmployeeOffDaysWindow(emp, _language);
            dlg.ApplyTheme(_isDarkMode);
            dlg.Owner = Window.GetWindow(this);
            if (dlg.ShowDialog() == true && dlg.IsModified)
            {
                UpdateStatus(_language == 0
                    ? $"تم تحديث أيام إجازة {emp.ArabicName}"
                    : $"Updated off days for {emp.EnglishName}", true);
            }
        }

        // ================================================================
        // SAVE HELPERS
        // ================================================================
        private object? GetFullEmployeeForSync(string empId)
        {
            // Reads the whole employees row by emp_code, with single quotes doubled. It returns an
            // ExpandoObject as a dictionary: DBNull becomes null and DateTime becomes text in
            // "yyyy-MM-dd HH:mm:ss" form. It returns null when no row matches or the query throws,
            // and uses only the first row if several match.
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT * FROM {TABLE_NAME} WHERE emp_code = '{(empId ?? "").Replace("'", "''")}'");
                if (dt.Rows.Count == 0) return null;

                var row = dt.Rows[0];
                IDictionary<string, object> data = new ExpandoObject();
                foreach (DataColumn col in dt.Columns)
                {
                    object? val = row[col] == DBNull.Value ? null : row[col];
                    if (val is DateTime dtVal) val = dtVal.ToString("yyyy-MM-dd HH:mm:ss");
                    else if (val is bool b) val = b;
                    data[col.ColumnName] = val;
                }
                return data;
            }
            catch { return null; }
        }

        /// <summary>
        /// changedField is inserted as the column name. The value written is ScheduleId only for
        /// "schedule_id"; any other string writes ShiftId.
        /// </summary>
        private void SaveEmployeeField(EmployeeScheduleItem item, int oldScheduleId, int oldShiftId, string changedField)
        {
            try
            {
                int newValue = changedField == "schedule_id" ? item.ScheduleId : item.ShiftId;
                // Updates every row with this emp_code and stamps modified_date.
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE {TABLE_NAME} 
                       SET {changedField} = {newValue}, modified_date = GETDATE() 
                       WHERE emp_code = '{(item.EmpCode ?? "").Replace("'", "''")}'");

                // Sync uses item.Id as the key and passes the freshly re-read row as both record
                // arguments to TrackUpdate.
                if (_syncService != null)
                {
                    var record = GetFullEmployeeForSync(item.EmpCode);
                    if (record != null)
                        _syncService.TrackUpdate(TABLE_NAME, item.Id, record, record);
                }
                UpdateStatus(_language == 0 ? "تم الحفظ" : "Saved", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        // ================================================================
        // BULK APPLY
        // ================================================================
        private void BtnApplyToSelected_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionGate.CanEdit("attendance"))
            {
                msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }

            // Only checked rows inside the current filter are used; checked employees hidden by
            // the filter are not updated.
            var selected = _items.Where(i => i.IsSelected).ToList();
            if (selected.Count == 0)
            {
                msgs.Show(_language == 0 ? "اختر موظف على الأقل" : "Select at least one employee");
                return;
            }

            int? newScheduleId = null, newShiftId = null;

            // A bulk picker with SelectedIndex -1 yields null, meaning "leave unchanged". Choosing
            // an entry with Code 0 is a real value and writes 0. For example, picking code 3 for
            // schedule and nothing for shift sets only schedule_id = 3.
            var schedLookup = cmbBulkSchedule.SelectedItem as EmpLookupItem;
            if (schedLookup != null) newScheduleId = schedLookup.Code;

            var shiftLookup = cmbBulkShift.SelectedItem as EmpLookupItem;
            if (shiftLookup != null) newShiftId = shiftLookup.Code;

            if (!newScheduleId.HasValue && !newShiftId.HasValue)
            {
                msgs.Show(_language == 0 ? "اختر جدول أو وردية للتطبيق" : "Select a schedule or shift to apply");
                return;
            }

            // The names appear only in the confirmation text. If a code is not in the list, the
            // code itself is shown.
            string schedName = newScheduleId.HasValue ? GetLookupName(EmployeeScheduleItem.SchedulesList, newScheduleId.Value) : "";
            string shiftName = newShiftId.HasValue ? GetLookupName(EmployeeScheduleItem.ShiftsList, newShiftId.Value) : "";

            string confirmMsg = _language == 0
                ? $"تطبيق التغيير على {selected.Count} موظف؟"
                  + (newScheduleId.HasValue ? $"\nالجدول: {schedName}" : "")
                  + (newShiftId.HasValue ? $"\nالوردية: {shiftName}" : "")
                : $"Apply changes to {selected.Count} employees?"
                  + (newScheduleId.HasValue ? $"\nSchedule: {schedName}" : "")
                  + (newShiftId.HasValue ? $"\nShift: {shiftName}" : "");

            // Stops unless msk_ask.Show returns true for the confirmation text.
            if (!msk_ask.Show(confirmMsg)) return;

            // Counts only employees whose update did not throw. Item properties are set before
            // each UPDATE, so they stay changed even when that employee's update throws.
            int applied = 0;
            foreach (var emp in selected)
            {
                try
                {
                    var setClauses = new List<string>();
                    if (newScheduleId.HasValue)
                    {
                        setClauses.Add($"schedule_id = {newScheduleId.Value}");
                        emp.ScheduleId = newScheduleId.Value;
                    }
                    if (newShiftId.HasValue)
                    {
                        setClauses.Add($"shift_id = {newShiftId.Value}");
                        emp.ShiftId = newShiftId.Value;
                    }
                    // modified_date is always added, so the SET clause is never empty.
                    setClauses.Add("modified_date = GETDATE()");

                    DatabaseHelper.ExecuteNonQuery(
                        $@"UPDATE {TABLE_NAME} SET {string.Join(", ", setClauses)} 
                           WHERE emp_code = '{(emp.EmpCode ?? "").Replace("'", "''")}'");

                    if (_syncService != null)
                    {
                        var record = GetFullEmployeeForSync(emp.EmpCode);
                        if (record != null)
                            _syncService.TrackUpdate(TABLE_NAME, emp.Id, record, record);
                    }
                    applied++;
                }
                catch { }
            }

            UpdateStatus(_language == 0
                ? $"تم تطبيق التغيير على {applied} موظف"
                : $"Applied to {applied} employees", true);

            // Clears both bulk pickers, so the next bulk apply needs a fresh choice.
            cmbBulkSchedule.SelectedIndex = -1;
            cmbBulkShift.SelectedIndex = -1;
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Applies only to rows in the current filter. Each change raises PropertyChanged, so
            // the count refreshes once per item.
            foreach (var item in _items) item.IsSelected = true;
        }

        private void BtnDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in _items) item.IsSelected = false;
        }

        private string GetLookupName(ObservableCollection<EmpLookupItem> list, int id)
        {
            // Returns the entry's DisplayName, or the code as text when no entry matches.
            return list.FirstOrDefault(x => x.Code == id)?.DisplayName ?? id.ToString();
        }

        // ================================================================
        // DATAGRID EDIT - فتح الكومبوبوكس داخل الصف عند الضغط
        // ================================================================
        private void DgItems_BeginningEdit(object? s, DataGridBeginningEditEventArgs e)
        {
            // Input priority lets the grid build the editing content before the search. The search
            // starts from the content's parent and focuses the first ComboBox found.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
            {
                var cell = dgItems.CurrentCell;
                if (cell.Column != null && cell.Item != null)
                {
                    var content = cell.Column.GetCellContent(cell.Item);
                    if (content != null)
                    {
                        var cmb = FVC<ComboBox>(content.Parent);
                        if (cmb != null)
                            cmb.Focus();
                    }
                }
            }));
        }

        private void DgItems_PreparingCellForEdit(object? s, DataGridPreparingCellForEditEventArgs e)
        {
            // Searches inside the editing element the grid supplies for the cell and focuses the
            // first ComboBox found there.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
            {
                var cmb = FVC<ComboBox>(e.EditingElement);
                cmb?.Focus();
            }));
        }

        /// <summary>
        /// Depth-first, pre-order search of visual children that returns the first element of type
        /// T. It checks only descendants, never p itself, and returns null for a null root or when
        /// nothing matches.
        /// </summary>
        private T? FVC<T>(DependencyObject? p) where T : DependencyObject
        {
            if (p == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(p); i++)
            {
                var c = VisualTreeHelper.GetChild(p, i);
                if (c is T t) return t;
                var f = FVC<T>(c);
                if (f != null) return f;
            }
            return null;
        }

        // ================================================================
        // PRINT
        // ================================================================
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Fills App-wide static report fields that the preview window reads, then opens the
            // preview. Only seven columns carry data.
            try
            {
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // The shared report arrays are reset first, so values left by another report don't
                // leak into this one.
                for (int i = 1; i <= 11; i++) { App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) { App.rep_cols_h[i] = 0; }

                // Widths for columns 1–7, in the same order as the headers and data1–data7 below.
                App.rep_cols_w[1] = 2.0;
                App.rep_cols_w[2] = 3.75;
                App.rep_cols_w[3] = 3.75;
                App.rep_cols_w[4] = 2.0;
                App.rep_cols_w[5] = 2.5;
                App.rep_cols_w[6] = 2.5;
                App.rep_cols_w[7] = 3.5;

                // Headers come from the grid columns, so the printout uses the language chosen in
                // ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colArName.Header?.ToString() ?? "";
                App.rep_cols[3] = colEnName.Header?.ToString() ?? "";
                App.rep_cols[4] = colDept.Header?.ToString() ?? "";
                App.rep_cols[5] = colSchedule.Header?.ToString() ?? "";
                App.rep_cols[6] = colShift.Header?.ToString() ?? "";
                App.rep_cols[7] = colCustomOff.Header?.ToString() ?? "";

                int rowCount = _items.Count;
                // Arrays are sized rowCount + 1 and only indexes 0..rowCount-1 are filled, so the
                // last slot stays null. With 5 rows, each array has length 6 and indexes 0–4 are
                // filled.
                int rowsArraySize = rowCount + 1;

                // All 26 data arrays, the signature and datalast arrays, and both color arrays are
                // reallocated, though only data1–data7 receive values.
                App.data1 = new string[rowsArraySize]; App.data2 = new string[rowsArraySize];
                App.data3 = new string[rowsArraySize]; App.data4 = new string[rowsArraySize];
                App.data5 = new string[rowsArraySize]; App.data6 = new string[rowsArraySize];
                App.data7 = new string[rowsArraySize]; App.data8 = new string[rowsArraySize];
                App.data9 = new string[rowsArraySize]; App.data10 = new string[rowsArraySize];
                App.data11 = new string[rowsArraySize]; App.data12 = new string[rowsArraySize];
                App.data13 = new string[rowsArraySize]; App.data14 = new string[rowsArraySize];
                App.data15 = new string[rowsArraySize]; App.data16 = new string[rowsArraySize];
                App.data17 = new string[rowsArraySize]; App.data18 = new string[rowsArraySize];
                App.data19 = new string[rowsArraySize]; App.data20 = new string[rowsArraySize];
                App.data21 = new string[rowsArraySize]; App.data22 = new string[rowsArraySize];
                App.data23 = new string[rowsArraySize]; App.data24 = new string[rowsArraySize];
                App.data25 = new string[rowsArraySize]; App.data26 = new string[rowsArraySize];

                App.datasignature1 = new string[rowsArraySize]; App.datasignature2 = new string[rowsArraySize];
                App.datasignature3 = new string[rowsArraySize]; App.datasignature4 = new string[rowsArraySize];
                App.datasignature5 = new string[rowsArraySize]; App.datasignature6 = new string[rowsArraySize];
                App.datasignature7 = new string[rowsArraySize]; App.datasignature8 = new string[rowsArraySize];
                App.datasignature9 = new string[rowsArraySize]; App.datasignature10 = new string[rowsArraySize];
                App.datasignature11 = new string[rowsArraySize]; App.datasignature12 = new string[rowsArraySize];
                App.datasignature13 = new string[rowsArraySize]; App.datasignature14 = new string[rowsArraySize];

                App.datalast1 = new string[rowsArraySize]; App.datalast2 = new string[rowsArraySize];
                App.datalast3 = new string[rowsArraySize]; App.datalast4 = new string[rowsArraySize];
                App.datalast5 = new string[rowsArraySize]; App.datalast6 = new string[rowsArraySize];
                App.datalast7 = new string[rowsArraySize]; App.datalast8 = new string[rowsArraySize];
                App.datalast9 = new string[rowsArraySize]; App.datalast10 = new string[rowsArraySize];
                App.datalast11 = new string[rowsArraySize]; App.datalast12 = new string[rowsArraySize];
                App.datalast13 = new string[rowsArraySize]; App.datalast14 = new string[rowsArraySize];

                App.data_back_color = new System.Drawing.Color[rowsArraySize];
                App.data_Fore_color = new System.Drawing.Color[rowsArraySize];

                // Rows come from _items, so the printout follows the current filter and grid
                // order.
                for (int i = 0; i < rowCount; i++)
                {
                    var item = _items[i];
                    App.data1[i] = item.EmpCode;
                    App.data2[i] = item.ArabicName;
                    App.data3[i] = item.EnglishName;
                    App.data4[i] = item.DeptName;
                    App.data5[i] = item.ScheduleDisplay;
                    App.data6[i] = item.ShiftDisplay;
                    App.data7[i] = item.CustomOffSummary;
                }

                // Columns 8–26 get zero width and an h value of -10, leaving the seven data
                // columns as the only visible ones.
                for (int i = 8; i <= 26; i++)
                {
                    App.rep_cols_h[i] = -10;
                    App.rep_cols_w[i] = 0;
                }

                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch { }
        }

        // ================================================================
        // HELP / REFRESH / WINDOW
        // ================================================================
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window is modal and owned by the hosting window.
            var helpWindow = new EmployeeSchedulesHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e)
        {
            // Reloads schedules, shifts and employees but not departments. Filtering reuses the
            // current department selection and search text.
            LoadSchedulesLookup();
            LoadShiftsLookup();
            LoadEmployees();
        }

        private void BtnMinimize_Click(object s, RoutedEventArgs e)
        {
            // Only collapses the page; its state and data stay in memory.
            this.Visibility = Visibility.Collapsed;
        }

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When the hosting window is a desktop, its CloseCurrentPage handles closing;
            // otherwise the page detaches itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop dsk) dsk.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateRecordsCount()
        {
            // Both totals count _items only, so rows hidden by the filter are not included.
            int total = _items.Count;
            int selected = _items.Count(i => i.IsSelected);
            txtRecordsCount.Text = _language == 0
                ? $"{total} موظف · {selected} محدد"
                : $"{total} employees · {selected} selected";
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green for success, red for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ================================================================
        // THEME
        // ================================================================
        public void ApplyTheme(bool isDarkMode)
        {
            // Replaces the named brushes in the page's own resource dictionary and sets mainGrid's
            // background directly. Items.Refresh then rebuilds the grid rows.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["GridEditBrush"] = TB("#FFFFFF");
                Resources["FilterFieldBrush"] = TB("#273548");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["GridEditBrush"] = TB("#1E293B");
                Resources["FilterFieldBrush"] = TB("#F8FAFC");
            }
            dgItems.Items.Refresh();
        }
        /// <summary>
        /// Converts a hex color string into a new brush on every call.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((Color)ColorConverter.ConvertFromString(hex));

        // ================================================================
        // LANGUAGE
        // ================================================================
        private void ApplyLanguage()
        {
            // 0 gives Arabic right-to-left; any other value gives English left-to-right. The
            // column headers set here are what BtnPrint_Click copies into the report.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تخصيص الجداول للموظفين";
                txtPageSubtitle.Text = "تعيين جدول العمل أو الوردية لكل موظف";
                lblGridTitle.Text = "قائمة الموظفين";
                lblDepartment.Text = "القسم:";
                lblSearch.Text = "بحث:";
                lblBulkSchedule.Text = "جدول جماعي:";
                lblBulkShift.Text = "وردية جماعية:";
                txtClearFilter.Text = "مسح الفلتر";
                txtRefresh.Text = "تحديث";
                txtPrint.Text = "طباعة";
                txtSelectAll.Text = "تحديد الكل";
                txtDeselectAll.Text = "إلغاء التحديد";
                txtApply.Text = "تطبيق على المحدد";
                txtSearchPlaceholder.Text = "اسم أو كود الموظف";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 اختر جدول/وردية من داخل الصف للحفظ الفوري - أو حدّد عدة موظفين للتطبيق الجماعي";
                colSelect.Header = "☑";
                colCode.Header = "الكود";
                colArName.Header = "الاسم العربي";
                colEnName.Header = "الاسم الإنجليزي";
                colDept.Header = "القسم";
                colSchedule.Header = "جدول العمل";
                colShift.Header = "الوردية الافتراضية";
                colCustomOff.Header = "إجازة خاصة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employee Schedule Assignment";
                txtPageSubtitle.Text = "Assign work schedule or default shift per employee";
                lblGridTitle.Text = "Employees List";
                lblDepartment.Text = "Department:";
                lblSearch.Text = "Search:";
                lblBulkSchedule.Text = "Bulk Schedule:";
                lblBulkShift.Text = "Bulk Shift:";
                txtClearFilter.Text = "Clear Filter";
                txtRefresh.Text = "Refresh";
                txtPrint.Text = "Print";
                txtSelectAll.Text = "Select All";
                txtDeselectAll.Text = "Clear Selection";
                txtApply.Text = "Apply to Selected";
                txtSearchPlaceholder.Text = "Employee name or code";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 Pick schedule/shift inline for instant save - or select multiple employees for bulk apply";
                colSelect.Header = "☑";
                colCode.Header = "Code";
                colArName.Header = "Arabic Name";
                colEnName.Header = "English Name";
                colDept.Header = "Department";
                colSchedule.Header = "Work Schedule";
                colShift.Header = "Default Shift";
                colCustomOff.Header = "Custom Off";
            }
        }
    }
}
