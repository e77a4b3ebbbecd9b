/*
 * Shows the work_schedules table in an editable grid and keeps the table in step with each edit.
 * Each row holds a code, Arabic and English names, a schedule type, and a shift id plus an off
 * flag for each weekday. LoadShiftsLookup fills the shared ShiftsList on WorkScheduleItem before
 * LoadData fills _items, so the day cells can show shift names. LoadData also adds one blank entry
 * row that already carries the next free code. Cell commits and combo choices go through SaveItem,
 * which updates the row if its code exists and inserts it otherwise, then reports the change to
 * the optional sync service. Deletes pass several checks before the row is removed and the list is
 * reloaded, and printing copies the rows into App-wide report arrays.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Interfaces;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance1
{
    public partial class WorkSchedulesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table name used by SaveItem, GetExistingRecord, DeleteItem, DeleteGuard and sync
        /// tracking; LoadData and GetNextCode spell the table name out in their SQL instead.
        /// </summary>
        private const string TABLE_NAME = "work_schedules";
        /// <summary>
        /// Bound to the grid as ItemsSource. After a successful LoadData its last element is the
        /// blank entry row, which is why UpdateRecordsCount subtracts one.
        /// </summary>
        private ObservableCollection<WorkScheduleItem> _items = new ObservableCollection<WorkScheduleItem>();
        /// <summary>
        /// 0 selects Arabic texts and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when the connection string is empty or the constructor throws, so every use
        /// is guarded by a null check or "?.".
        /// </summary>
        private Services.SyncService? _syncService;
        /// <summary>
        /// True only while CmbType_Loaded rebuilds the combo's items and sets its selection, so the
        /// SelectionChanged those steps raise does not trigger a save.
        /// </summary>
        private bool _isLoadingCombo = false;

        public WorkSchedulesPage()
        {
            // Must run first, because every later step touches named controls from the XAML.
            InitializeComponent();

            // Runs before the permission gate, so the delete column is added even when access is
            // refused and the constructor returns early. The callback ignores row objects that are
            // not WorkScheduleItem, such as the grid's placeholder row.
            Helpers.DeleteGuard.AddDeleteColumn(dgItems, o =>
            {
                if (o is WorkScheduleItem item) DeleteItem(item);
            });

            // Language and theme are read once here; a later theme change reaches the page only
            // through ApplyTheme.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // PERMISSION GATE — Attendance
            if (!Services.PermissionGate.RequireAccess(this, "attendance")) return;

            // Any failure while building the sync service is swallowed, and the page then saves
            // and deletes without tracking changes.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new Services.SyncService(App.dbConns);
            }
            catch { }
            // The order matters: the lookup is filled before rows exist so day cells can resolve
            // names. ApplyLanguage sets the status to "Ready", and LoadData then overwrites it
            // with its own load result.
            LoadShiftsLookup();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
            // Assigned after LoadData has filled the collection; later Add and Clear calls on the
            // ObservableCollection show in the grid without assigning it again.
            dgItems.ItemsSource = _items;
            // The initial focus and edit is deferred to Loaded, because columns and rows are not
            // realized inside the constructor.
            Loaded += Page_Loaded;

            // Button permissions are applied on Loaded as a second handler, once the buttons are
            // in the visual tree.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "attendance");
            // These two handlers only move focus into the editor and open drop-downs; saving is
            // done in DgItems_CellEditEnding.
            dgItems.BeginningEdit += DgItems_BeginningEdit;
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;
        }

        /// <summary>تحميل قائمة الورديات من جدول work_shifts للقوائم المنسدلة</summary>
        private void LoadShiftsLookup()
        {
            // ShiftsList is reached through the type, so every row and every instance of this page
            // shares it; clearing it first keeps a refresh from adding the entries twice.
            WorkScheduleItem.ShiftsList.Clear();
            // Any database error is swallowed, leaving whatever entries were added before it. For
            // example, if the query fails, only the Off entry stays.
            try
            {
                // -1 = إجازة
                WorkScheduleItem.ShiftsList.Add(new ShiftLookupItem
                {
                    Code = WorkScheduleItem.OFF_VALUE,
                    DisplayName = _language == 0 ? "🔴 — إجازة —" : "🔴 — Off —"
                });

                // Shifts come back ordered by code, so the drop-down lists them in code order
                // after the Off entry.
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    "SELECT code, aname, ename FROM work_shifts ORDER BY code");

                // A NULL code makes Convert.ToInt32 throw, which ends the loop in the catch and
                // skips every later shift.
                foreach (DataRow row in dt.Rows)
                {
                    int code = Convert.ToInt32(row["code"]);
                    string aName = row["aname"]?.ToString()?.Trim() ?? "";
                    string eName = row["ename"]?.ToString()?.Trim() ?? "";
                    // Builds "code - name" in the page language and falls back to the other
                    // language when that name is empty. For example, code 3 with an empty aname
                    // and the ename "Night" shows "3 - Night" in Arabic mode.
                    string displayName = _language == 0
                        ? $"{code} - {(string.IsNullOrEmpty(aName) ? eName : aName)}"
                        : $"{code} - {(string.IsNullOrEmpty(eName) ? aName : eName)}";

                    WorkScheduleItem.ShiftsList.Add(new ShiftLookupItem
                    {
                        Code = code,
                        DisplayName = displayName
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Public entry point that rebuilds the shared lookup, then refreshes the grid items so day
        /// cells show the new names.
        /// </summary>
        public void RefreshShiftsLookup()
        {
            LoadShiftsLookup();
            dgItems.Items.Refresh();
        }

        /// <summary>
        /// Rebuilds _items from the table ordered by code, then appends the blank entry row and
        /// updates the count and status. If an exception occurs, only the status shows the message,
        /// and the collection may be partly filled with no blank row.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                string sql = @"SELECT code, aname, ename, schedule_type,
                    sunday_shift_id, monday_shift_id, tuesday_shift_id, wednesday_shift_id,
                    thursday_shift_id, friday_shift_id, saturday_shift_id,
                    sunday_off, monday_off, tuesday_off, wednesday_off,
                    thursday_off, friday_off, saturday_off
                    FROM work_schedules ORDER BY code";
                // All seven shift ids and seven off flags are read for every row; NULL values are
                // turned into 0 and false by SafeInt and SafeBool.
                DataTable dt = DatabaseHelper.ExecuteQuery(sql);

                foreach (DataRow row in dt.Rows)
                {
                    _items.Add(new WorkScheduleItem
                    {
                        Code = Convert.ToInt32(row["code"]),
                        ArabicName = row["aname"]?.ToString()?.Trim() ?? "",
                        EnglishName = row["ename"]?.ToString()?.Trim() ?? "",
                        ScheduleType = row["schedule_type"]?.ToString()?.Trim() ?? "weekly",
                        SaturdayShiftId = SafeInt(row["saturday_shift_id"]),
                        SundayShiftId = SafeInt(row["sunday_shift_id"]),
                        MondayShiftId = SafeInt(row["monday_shift_id"]),
                        TuesdayShiftId = SafeInt(row["tuesday_shift_id"]),
                        WednesdayShiftId = SafeInt(row["wednesday_shift_id"]),
                        ThursdayShiftId = SafeInt(row["thursday_shift_id"]),
                        FridayShiftId = SafeInt(row["friday_shift_id"]),
                        SaturdayOff = SafeBool(row["saturday_off"]),
                        SundayOff = SafeBool(row["sunday_off"]),
                        MondayOff = SafeBool(row["monday_off"]),
                        TuesdayOff = SafeBool(row["tuesday_off"]),
                        WednesdayOff = SafeBool(row["wednesday_off"]),
                        ThursdayOff = SafeBool(row["thursday_off"]),
                        FridayOff = SafeBool(row["friday_off"])
                    });
                }

                // The blank row goes last, after every stored row; BtnNew_Click, Page_Loaded and
                // the print loop's stop condition all rely on that position.
                AddEmptyRow();
                UpdateRecordsCount();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Turns DBNull into 0, so a missing shift id reads as 0; any other value goes through
        /// Convert.ToInt32.
        /// </summary>
        private int SafeInt(object val) => val == DBNull.Value ? 0 : Convert.ToInt32(val);
        /// <summary>
        /// Turns DBNull into false; the &amp;&amp; short-circuits, so Convert.ToBoolean is never
        /// called on DBNull.
        /// </summary>
        private bool SafeBool(object val) => val != DBNull.Value && Convert.ToBoolean(val);

        /// <summary>
        /// The new row has only a code and empty names. SaveItem skips it until at least one name
        /// is typed.
        /// </summary>
        private void AddEmptyRow()
        {
            _items.Add(new WorkScheduleItem
            {
                Code = GetNextCode()
            });
        }

        /// <summary>
        /// Next code is MAX(code)+1 from the table, so only saved rows count. For example, codes 1,
        /// 2 and 5 give 6; an empty table gives 0+1 = 1 through ISNULL; a failed query also returns
        /// 1.
        /// </summary>
        private int GetNextCode()
        {
            try { return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(code), 0) + 1 FROM work_schedules"); }
            catch { return 1; }
        }

        // ===== ComboBox Loading =====

        private void CmbType_Loaded(object sender, RoutedEventArgs e)
        {
            // Rebuilds the four type options each time the combo loads. Each option shows a label
            // in the page language, and its Tag holds the value stored in schedule_type.
            var cmb = sender as ComboBox;
            if (cmb != null)
            {
                // Clear and the SelectedValue assignment can both raise SelectionChanged; the flag
                // makes CmbType_SelectionChanged return at once during these steps.
                _isLoadingCombo = true;
                cmb.Items.Clear();
                cmb.Items.Add(new ComboBoxItem { Content = _language == 0 ? "أسبوعي" : "Weekly", Tag = "weekly" });
                cmb.Items.Add(new ComboBoxItem { Content = _language == 0 ? "شهري" : "Monthly", Tag = "monthly" });
                cmb.Items.Add(new ComboBoxItem { Content = _language == 0 ? "متناوب" : "Rotating", Tag = "rotating" });
                cmb.Items.Add(new ComboBoxItem { Content = _language == 0 ? "مخصص" : "Custom", Tag = "custom" });

                // The combo's DataContext is the row it edits; its stored ScheduleType string is
                // matched against the options through the combo's SelectedValuePath.
                var item = cmb.DataContext as WorkScheduleItem;
                if (item != null)
                    cmb.SelectedValue = item.ScheduleType;
                _isLoadingCombo = false;

                // Opening the list right after loading lets the user pick a type as soon as the
                // cell enters edit mode.
                cmb.IsDropDownOpen = true;
            }
        }

        /// <summary>اختيار النوع يُثبَّت ويُحفظ تلقائياً</summary>
        private void CmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the selection changes raised while CmbType_Loaded is filling the combo; a
            // real user choice commits and saves the row.
            if (_isLoadingCombo) return;
            CommitComboSelection(sender as ComboBox);
        }

        private void CmbDay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isLoadingCombo) return;
            // The IsLoaded check skips selection changes raised while a day combo is still being
            // created and bound, before it is shown.
            if (sender is ComboBox cmb && cmb.IsLoaded)
                CommitComboSelection(cmb);
        }

        /// <summary>بعد التحميل تُفتح القائمة عمداً ليبدأ الاختيار فوراً.</summary>
        private void CmbDay_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox cmb)
            {
                // Deferred to Loaded priority so the list opens after layout. IsLoaded is checked
                // again because the cell may have left edit mode and unloaded the combo by then.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (cmb.IsLoaded)
                        cmb.IsDropDownOpen = true;
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        /// <summary>يُثبّت اختيار القائمة في مصدر البيانات ويحفظ السطر</summary>
        private void CommitComboSelection(ComboBox? cmb)
        {
            // Nothing is committed when the combo is missing or has no selection.
            if (cmb == null || cmb.SelectedValue == null) return;

            // Deferred so the combo's binding has written the chosen value to the row first. The
            // cell edit is committed, then the row edit, and only then is the row saved.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                    dgItems.CommitEdit(DataGridEditingUnit.Row, true);

                    // The saved row is the grid's current cell item, which is the row being edited
                    // when the combo sits in the current cell.
                    if (dgItems.CurrentCell.Item is WorkScheduleItem item)
                        SaveItem(item);
                }
                catch { }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        // ===== CRUD Operations =====

        private void SaveItem(WorkScheduleItem item)
        {
            // A row with neither name is not written. This keeps the blank entry row out of the
            // table until someone names it.
            if (string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                return;

            try
            {
                // Reading the row by code decides between update and insert. The same snapshot is
                // the "before" state passed to TrackUpdate.
                var existingData = GetExistingRecord(item);
                bool isExisting = existingData != null;

                if (isExisting)
                {
                    // Every column is rewritten. Names and type pass through SafeString inside N''
                    // literals, shift ids are written as plain integers, and off flags become 1 or
                    // 0 through B.
                    string sql = $@"UPDATE {TABLE_NAME} SET
                        aname = N'{DatabaseHelper.SafeString(item.ArabicName)}',
                        ename = N'{DatabaseHelper.SafeString(item.EnglishName)}',
                        schedule_type = N'{DatabaseHelper.SafeString(item.ScheduleType)}',
                        sunday_shift_id = {item.SundayShiftId},
                        monday_shift_id = {item.MondayShiftId},
                        tuesday_shift_id = {item.TuesdayShiftId},
                        wednesday_shift_id = {item.WednesdayShiftId},
                        thursday_shift_id = {item.ThursdayShiftId},
                        friday_shift_id = {item.FridayShiftId},
                        saturday_shift_id = {item.SaturdayShiftId},
                        sunday_off = {(B(item.SundayOff))},
                        monday_off = {(B(item.MondayOff))},
                        tuesday_off = {(B(item.TuesdayOff))},
                        wednesday_off = {(B(item.WednesdayOff))},
                        thursday_off = {(B(item.ThursdayOff))},
                        friday_off = {(B(item.FridayOff))},
                        saturday_off = {(B(item.SaturdayOff))}
                    WHERE code = {item.Code}";
                    DatabaseHelper.ExecuteNonQuery(sql);
                }
                else
                {
                    // Inserts with the row's own Code, taken from GetNextCode when the blank row
                    // was created, rather than a code made by the database.
                    string sql = $@"INSERT INTO {TABLE_NAME}
                        (code, aname, ename, schedule_type,
                         sunday_shift_id, monday_shift_id, tuesday_shift_id, wednesday_shift_id,
                         thursday_shift_id, friday_shift_id, saturday_shift_id,
                         sunday_off, monday_off, tuesday_off, wednesday_off,
                         thursday_off, friday_off, saturday_off)
                        VALUES (
                            {item.Code}, N'{DatabaseHelper.SafeString(item.ArabicName)}', N'{DatabaseHelper.SafeString(item.EnglishName)}',
                            N'{DatabaseHelper.SafeString(item.ScheduleType)}',
                            {item.SundayShiftId}, {item.MondayShiftId}, {item.TuesdayShiftId}, {item.WednesdayShiftId},
                            {item.ThursdayShiftId}, {item.FridayShiftId}, {item.SaturdayShiftId},
                            {B(item.SundayOff)}, {B(item.MondayOff)}, {B(item.TuesdayOff)}, {B(item.WednesdayOff)},
                            {B(item.ThursdayOff)}, {B(item.FridayOff)}, {B(item.SaturdayOff)}
                        )";
                    DatabaseHelper.ExecuteNonQuery(sql);
                }

                // Built only after the SQL statement succeeded; if it throws, the catch skips
                // tracking and shows the error.
                dynamic syncFormData = BuildSync(item);
                if (_syncService != null)
                {
                    // An update sends both the old snapshot and the new values; an insert sends
                    // only the new values.
                    if (isExisting)
                        _syncService.TrackUpdate(TABLE_NAME, item.Code, existingData, syncFormData);
                    else
                        _syncService.TrackInsert(TABLE_NAME, item.Code, syncFormData);
                }

                // Shown only when the write, and any tracking call, finished without throwing.
                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح" : "Saved successfully", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Turns a bool into 1 or 0 for the SQL text.
        /// </summary>
        private int B(bool v) => v ? 1 : 0;

        /// <summary>
        /// Snapshot of the row after the edit, with the table's column names as keys. Off flags
        /// stay bool here, while the SQL text uses 1 and 0.
        /// </summary>
        private object BuildSync(WorkScheduleItem i) => new
        {
            code = i.Code,
            aname = i.ArabicName,
            ename = i.EnglishName,
            schedule_type = i.ScheduleType,
            sunday_shift_id = i.SundayShiftId,
            monday_shift_id = i.MondayShiftId,
            tuesday_shift_id = i.TuesdayShiftId,
            wednesday_shift_id = i.WednesdayShiftId,
            thursday_shift_id = i.ThursdayShiftId,
            friday_shift_id = i.FridayShiftId,
            saturday_shift_id = i.SaturdayShiftId,
            sunday_off = i.SundayOff,
            monday_off = i.MondayOff,
            tuesday_off = i.TuesdayOff,
            wednesday_off = i.WednesdayOff,
            thursday_off = i.ThursdayOff,
            friday_off = i.FridayOff,
            saturday_off = i.SaturdayOff
        };

        /// <summary>
        /// Returns an anonymous snapshot of the stored row, or null when no row has this code. A
        /// failed query also returns null, so SaveItem then takes the insert path and DeleteItem
        /// treats the row as unsaved.
        /// </summary>
        private object? GetExistingRecord(WorkScheduleItem item)
        {
            try
            {
                string sql = $@"SELECT code, aname, ename, schedule_type,
                    sunday_shift_id, monday_shift_id, tuesday_shift_id, wednesday_shift_id,
                    thursday_shift_id, friday_shift_id, saturday_shift_id,
                    sunday_off, monday_off, tuesday_off, wednesday_off,
                    thursday_off, friday_off, saturday_off
                    FROM {TABLE_NAME} WHERE code = {item.Code}";
                DataTable dt = DatabaseHelper.ExecuteQuery(sql);
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    // Unlike LoadData, names here are not trimmed, so the snapshot holds the
                    // stored text exactly.
                    return new
                    {
                        code = Convert.ToInt32(row["code"]),
                        aname = row["aname"]?.ToString() ?? "",
                        ename = row["ename"]?.ToString() ?? "",
                        schedule_type = row["schedule_type"]?.ToString() ?? "",
                        sunday_shift_id = SafeInt(row["sunday_shift_id"]),
                        monday_shift_id = SafeInt(row["monday_shift_id"]),
                        tuesday_shift_id = SafeInt(row["tuesday_shift_id"]),
                        wednesday_shift_id = SafeInt(row["wednesday_shift_id"]),
                        thursday_shift_id = SafeInt(row["thursday_shift_id"]),
                        friday_shift_id = SafeInt(row["friday_shift_id"]),
                        saturday_shift_id = SafeInt(row["saturday_shift_id"]),
                        sunday_off = SafeBool(row["sunday_off"]),
                        monday_off = SafeBool(row["monday_off"]),
                        tuesday_off = SafeBool(row["tuesday_off"]),
                        wednesday_off = SafeBool(row["wednesday_off"]),
                        thursday_off = SafeBool(row["thursday_off"]),
                        friday_off = SafeBool(row["friday_off"]),
                        saturday_off = SafeBool(row["saturday_off"])
                    };
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Runs the delete permission check first, then requires a selected schedule row, and then
        /// hands over to DeleteItem for the remaining checks.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // PERMISSION GATE — Attendance
            if (!Services.PermissionGate.CanDelete("attendance"))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية الحذف" : "❌ You don't have delete permission");
                return;
            }

            // SelectedItem must be a WorkScheduleItem; the placeholder row or no selection shows
            // the "select first" message.
            if (!(dgItems.SelectedItem is WorkScheduleItem item))
            { msgs.Show(_language == 0 ? "اختر الجدول المطلوب حذفه أولاً" : "Select the schedule to delete first"); return; }
            DeleteItem(item);
        }

        /// <summary>
        /// The checks run in a fixed order, and each one can stop the delete: code 0, row not
        /// stored, row used by active employees, DeleteGuard refusal, and finally the user's answer
        /// to the confirmation.
        /// </summary>
        private void DeleteItem(WorkScheduleItem item)
        {
            // Code 0 is treated as having nothing to delete and returns without a message.
            if (item.Code == 0) return;

            // سطر الإدخال الفارغ (جدول جديد لم يُحفظ) لا سجل له — لا شيء يُحذف، فنتجاهله
            if (GetExistingRecord(item) == null)
            {
                // Shown for the blank entry row, which has a code from GetNextCode but no stored
                // record yet.
                msgs.Show(_language == 0 ? "هذا سطر إدخال جدول جديد ولم يُحفظ بعد، فلا يوجد ما يُحذف." : "This is the entry row for a new schedule and has not been saved, so there is nothing to delete.");
                return;
            }

            // حماية مرجعية: الجدول المرتبط بموظفين نشطين لا يُحذف
            try
            {
                // Counts employees that use this schedule and are active. is_active is turned into
                // lowercase text and NULL counts as '1'. So 1, 'True' and NULL count as active,
                // while 0 does not.
                int assigned = DatabaseHelper.ExecuteScalar<int>(
                    $"SELECT COUNT(*) FROM employees WHERE schedule_id = {item.Code} AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')");
                // Any active employee blocks the delete, and the message shows how many.
                if (assigned > 0)
                {
                    msgs.Show(_language == 0
                        ? $"لا يمكن حذف هذا الجدول لأنه مخصَّص لـ {assigned} موظف.\nغيّر جدولهم أولاً من شاشة «تخصيص الجداول للموظفين»."
                        : $"This schedule cannot be deleted because it is assigned to {assigned} employee(s).\nChange their schedule first from \"Employee Schedule Assignment\".");
                    return;
                }
            }
            catch { }

            // When DeleteGuard refuses, this method returns without a message of its own.
            if (!Helpers.DeleteGuard.CanDelete(TABLE_NAME, item.Code)) return;

            // The row is deleted only when the confirmation returns true.
            if (msk_ask.Show(_language == 0 ? "هل تريد حذف هذا الجدول؟" : "Do you want to delete this schedule?"))
            {
                try
                {
                    // The row is read again after the confirmation, so the sync record holds its
                    // state at delete time; a row removed meanwhile shows "Record not found".
                    var existingData = GetExistingRecord(item);
                    if (existingData == null)
                    {
                        msgs.Show(_language == 0 ? "السجل غير موجود" : "Record not found");
                        return;
                    }

                    // Delete then tracking: the delete is reported to the sync service only after
                    // the SQL statement succeeds.
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}");
                    _syncService?.TrackDelete(TABLE_NAME, item.Code, existingData);

                    // Reloading rebuilds the whole list and a fresh blank row, whose code now
                    // follows the remaining rows.
                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Deferred to Input priority so the cell's editing element exists by the time it runs. A
        /// ComboBox inside the cell gets focus and an open list; otherwise a TextBox gets focus
        /// with its text selected.
        /// </summary>
        private void DgItems_BeginningEdit(object? s, DataGridBeginningEditEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var currentCell = dgItems.CurrentCell;
                if (currentCell.Column != null && currentCell.Item != null)
                {
                    // GetCellContent returns null for cells not yet realized, and that case is
                    // skipped.
                    var cellContent = currentCell.Column.GetCellContent(currentCell.Item);
                    if (cellContent != null)
                    {
                        // The search starts from the content's parent, the cell, so it covers the
                        // content element and everything below it.
                        var cmb = FVC<ComboBox>(cellContent.Parent);
                        if (cmb != null)
                        {
                            cmb.Focus();
                            cmb.IsDropDownOpen = true;
                        }
                        else
                        {
                            var txt = FVC<TextBox>(cellContent.Parent);
                            if (txt != null)
                            {
                                txt.Focus();
                                txt.SelectAll();
                            }
                        }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Same focusing as DgItems_BeginningEdit, but starting from the editing element the grid
        /// supplies. FVC searches only below that element, so a TextBox editor is tested directly
        /// in the else branch.
        /// </summary>
        private void DgItems_PreparingCellForEdit(object? s, DataGridPreparingCellForEditEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var cmb = FVC<ComboBox>(e.EditingElement);
                if (cmb != null)
                {
                    cmb.Focus();
                    cmb.IsDropDownOpen = true;
                }
                else if (e.EditingElement is TextBox txt)
                {
                    txt.Focus();
                    txt.SelectAll();
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Depth-first, pre-order search of the visual tree under p that returns the first
        /// descendant of type T. The starting element itself is not tested, and null comes back
        /// when p is null or nothing matches.
        /// </summary>
        private T? FVC<T>(DependencyObject? p) where T : DependencyObject
        {
            if (p == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(p); i++)
            {
                var c = VisualTreeHelper.GetChild(p, i);
                if (c is T r) return r;
                var f = FVC<T>(c);
                if (f != null) return f;
            }
            return null;
        }

        // ===== Grid Events =====

        private void Page_Loaded(object s, RoutedEventArgs e)
        {
            // After load, selects the last row, normally the blank entry row, scrolls to it and
            // starts editing its first editable column. With an empty list nothing happens.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_items.Count > 0)
                {
                    dgItems.SelectedItem = _items[^1];
                    dgItems.ScrollIntoView(dgItems.SelectedItem);
                    int colIndex = FirstEditableColumn();
                    if (colIndex >= 0)
                    {
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[colIndex]);
                        dgItems.BeginEdit();
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Index of the first column that is both visible and not read-only, or -1 when there is
        /// none; a visible read-only code column is passed over.
        /// </summary>
        private int FirstEditableColumn()
        {
            for (int i = 0; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return i;
            return -1;
        }

        /// <summary>
        /// A double-click starts editing only when a current cell exists.
        /// </summary>
        private void DgItems_MouseDoubleClick(object s, MouseButtonEventArgs e)
        {
            if (dgItems.CurrentCell.Column != null) dgItems.BeginEdit();
        }

        /// <summary>
        /// A commit is cancelled when the user lacks edit permission, so the value never reaches
        /// the row. A cancelled edit (Escape) needs no save and falls through.
        /// </summary>
        private void DgItems_CellEditEnding(object s, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit && !Services.PermissionGate.CanEdit("attendance")) { e.Cancel = true; return; }
            if (e.EditAction == DataGridEditAction.Commit)
            {
                // Deferred to Loaded priority, so the binding has written the edited value into
                // the row before SaveItem reads it.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Row.Item is WorkScheduleItem item)
                    {
                        // When only the Arabic name is filled in, it is copied to the English name
                        // before saving; the reverse copy is not made.
                        if (!string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                            item.EnglishName = item.ArabicName;

                        SaveItem(item);

                        int idx = _items.IndexOf(item);
                        // Adds a new blank row only after the last row's last editable column is
                        // committed and the row has a name. For example, saving row 6 makes
                        // GetNextCode return 7 for the new blank row.
                        if (idx == _items.Count - 1 && IsLastCol(e.Column))
                        {
                            if (!string.IsNullOrWhiteSpace(item.ArabicName) ||
                                !string.IsNullOrWhiteSpace(item.EnglishName))
                                AddEmptyRow();
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// True when no visible, editable column follows col, so Enter or an edit there ends the
        /// row.
        /// </summary>
        private bool IsLastCol(DataGridColumn col)
        {
            int idx = dgItems.Columns.IndexOf(col);
            for (int i = idx + 1; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return false;
            return true;
        }

        private void DgItems_PreviewKeyDown(object s, KeyEventArgs e)
        {
            // Shift+Delete deletes the current row. A failed cast, such as on the placeholder row,
            // is swallowed and leaves the key unhandled.
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                try { DeleteItem((WorkScheduleItem)dgItems.CurrentCell.Item); e.Handled = true; } catch { }
            }
            else if (e.Key == Key.Enter)
            {
                // Enter is marked handled so the grid's default move-down does not run. Navigation
                // is done here instead: next editable column in the same row, else first editable
                // column of the next row.
                e.Handled = true;
                var currentCell = dgItems.CurrentCell;
                if (currentCell.Column == null) return;

                // Commits the cell and row before moving, which raises CellEditEnding and so
                // schedules the save.
                dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);

                int currentRowIndex = dgItems.Items.IndexOf(dgItems.CurrentItem);
                int currentColIndex = dgItems.Columns.IndexOf(currentCell.Column);

                int nextCol = -1;
                for (int i = currentColIndex + 1; i < dgItems.Columns.Count; i++)
                {
                    if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    {
                        nextCol = i;
                        break;
                    }
                }

                // When an editable column follows, editing moves right within the same row.
                if (nextCol >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[currentRowIndex], dgItems.Columns[nextCol]);
                    dgItems.BeginEdit();
                }
                else
                {
                    // On the last editable column of the last row nothing moves; a new blank row,
                    // if any, comes from the deferred CellEditEnding work.
                    int nextRow = currentRowIndex + 1;
                    if (nextRow < dgItems.Items.Count)
                    {
                        int firstCol = FirstEditableColumn();
                        if (firstCol >= 0)
                        {
                            dgItems.SelectedIndex = nextRow;
                            dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[nextRow], dgItems.Columns[firstCol]);
                            dgItems.ScrollIntoView(dgItems.Items[nextRow]);

                            // BeginEdit is deferred so the scrolled-to row is realized before it
                            // enters edit mode.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                dgItems.BeginEdit();
                            }), System.Windows.Threading.DispatcherPriority.Input);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// "New" creates no row; it jumps to the last row, normally the blank entry row, and starts
        /// editing it.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            if (_items.Count > 0)
            {
                dgItems.SelectedItem = _items[^1];
                dgItems.ScrollIntoView(dgItems.SelectedItem);
                dgItems.Focus();
                int colIndex = FirstEditableColumn();
                if (colIndex >= 0)
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[colIndex]);
                Dispatcher.BeginInvoke(new Action(() => { dgItems.BeginEdit(); }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // The report reads its content from App-wide static fields, so every field it uses
                // is set here before the preview opens.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Resets widths, headers and column settings left in the shared fields by any
                // earlier report, then sets the eleven column widths used by this one.
                for (int i = 1; i <= 11; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                App.rep_cols_w[1] = 0.9; App.rep_cols_w[2] = 2.9; App.rep_cols_w[3] = 2.9; App.rep_cols_w[4] = 1.4;
                App.rep_cols_w[5] = 1.7; App.rep_cols_w[6] = 1.7; App.rep_cols_w[7] = 1.7; App.rep_cols_w[8] = 1.7;
                App.rep_cols_w[9] = 1.7; App.rep_cols_w[10] = 1.7; App.rep_cols_w[11] = 1.7;

                // Report headers are copied from the grid's column headers, which ApplyLanguage
                // set in the page language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colArabicName.Header?.ToString() ?? "";
                App.rep_cols[3] = colEnglishName.Header?.ToString() ?? "";
                App.rep_cols[4] = colType.Header?.ToString() ?? "";
                App.rep_cols[5] = colSat.Header?.ToString() ?? "";
                App.rep_cols[6] = colSun.Header?.ToString() ?? "";
                App.rep_cols[7] = colMon.Header?.ToString() ?? "";
                App.rep_cols[8] = colTue.Header?.ToString() ?? "";
                App.rep_cols[9] = colWed.Header?.ToString() ?? "";
                App.rep_cols[10] = colThu.Header?.ToString() ?? "";
                App.rep_cols[11] = colFri.Header?.ToString() ?? "";

                // Each data array gets one slot more than the rows; slots that are never filled
                // stay null.
                int count = _items.Count + 1;
                App.data1 = new string[count]; App.data2 = new string[count]; App.data3 = new string[count];
                App.data4 = new string[count]; App.data5 = new string[count]; App.data6 = new string[count];
                App.data7 = new string[count]; App.data8 = new string[count]; App.data9 = new string[count];
                App.data10 = new string[count]; App.data11 = new string[count]; App.data12 = new string[count];
                App.data13 = new string[count]; App.data14 = new string[count]; App.data15 = new string[count];
                App.data16 = new string[count]; App.data17 = new string[count]; App.data18 = new string[count];
                App.data19 = new string[count]; App.data20 = new string[count]; App.data21 = new string[count];
                App.data22 = new string[count]; App.data23 = new string[count]; App.data24 = new string[count];
                App.data25 = new string[count]; App.data26 = new string[count];

                App.datasignature1 = new string[count]; App.datasignature2 = new string[count];
                App.datasignature3 = new string[count]; App.datasignature4 = new string[count];
                App.datasignature5 = new string[count]; App.datasignature6 = new string[count];
                App.datasignature7 = new string[count]; App.datasignature8 = new string[count];
                App.datasignature9 = new string[count]; App.datasignature10 = new string[count];
                App.datasignature11 = new string[count]; App.datasignature12 = new string[count];
                App.datasignature13 = new string[count]; App.datasignature14 = new string[count];

                App.datalast1 = new string[count]; App.datalast2 = new string[count]; App.datalast3 = new string[count];
                App.datalast4 = new string[count]; App.datalast5 = new string[count]; App.datalast6 = new string[count];
                App.datalast7 = new string[count]; App.datalast8 = new string[count]; App.datalast9 = new string[count];
                App.datalast10 = new string[count]; App.datalast11 = new string[count]; App.datalast12 = new string[count];
                App.datalast13 = new string[count]; App.datalast14 = new string[count];
                App.data_back_color = new System.Drawing.Color[count];
                App.data_Fore_color = new System.Drawing.Color[count];

                // Only data1 to data11 are filled, one per printed column, and the day columns run
                // Saturday to Friday as in the grid.
                for (int i = 0; i < _items.Count; i++)
                {
                    var item = _items[i];
                    // break, not continue: printing stops at the first row with no name, which is
                    // normally the blank entry row at the end.
                    if (string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName)) break;

                    App.data1[i] = item.Code.ToString();
                    App.data2[i] = item.ArabicName?.Trim() ?? "";
                    App.data3[i] = item.EnglishName?.Trim() ?? "";
                    App.data4[i] = item.ScheduleTypeDisplay;
                    App.data5[i] = item.SaturdayDisplay;
                    App.data6[i] = item.SundayDisplay;
                    App.data7[i] = item.MondayDisplay;
                    App.data8[i] = item.TuesdayDisplay;
                    App.data9[i] = item.WednesdayDisplay;
                    App.data10[i] = item.ThursdayDisplay;
                    App.data11[i] = item.FridayDisplay;
                }

                // Sets height and width values for columns 12 to 26, which this report leaves
                // unfilled.
                for (int i = 12; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.ReportName = txtPageTitle.Text;

                // The preview opens as a modal dialog with the page's theme. Any exception while
                // printing is swallowed without a message.
                var report = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                report.ApplyTheme(_isDarkMode);
                report.ShowDialog();
            }
            catch { }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window is modal and owned by the window that hosts this page.
            var helpWindow = new WorkSchedulesHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// Minimize only collapses this control; the page and its data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Closes through the host window when it is the desktop type; otherwise the page removes
        /// itself from its parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop desktopWindow) desktopWindow.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// The shown count leaves out the blank entry row. For example, 6 items gives "5
        /// schedules", and an empty list gives 0.
        /// </summary>
        private void UpdateRecordsCount() { int c = _items.Count > 0 ? _items.Count - 1 : 0; txtRecordsCount.Text = _language == 0 ? $"{c} جدول" : $"{c} schedules"; }
        /// <summary>
        /// A failing toast is ignored. The status text and the indicator are still set: green
        /// (#22C55E) for success, red (#EF4444) for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        // ═══════════════════════════════════════════════════
        // THEME - IThemeable
        // ═══════════════════════════════════════════════════

        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the flag, which BtnPrint_Click and BtnHelp_Click pass on to their windows. It
            // then replaces the page-level brushes and refreshes the items so rows pick up the new
            // colors.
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
            }
            dgItems.Items.Refresh();
        }

        /// <summary>
        /// Turns a "#RRGGBB" string into a new SolidColorBrush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets flow direction and every fixed caption for the page language. The column headers
        /// set here also become the printed report's headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "جداول العمل";
                txtPageSubtitle.Text = "إدارة جداول العمل الأسبوعية وتوزيع الورديات";
                lblGridTitle.Text = "قائمة جداول العمل";
                txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtPrintBtn.Text = "طباعة";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 اختر لكل يوم: إجازة 🔴 أو وردية من القائمة";
                colCode.Header = "الكود"; colArabicName.Header = "الاسم العربي"; colEnglishName.Header = "الاسم الإنجليزي";
                colType.Header = "النوع"; colSat.Header = "السبت"; colSun.Header = "الأحد"; colMon.Header = "الاثنين";
                colTue.Header = "الثلاثاء"; colWed.Header = "الأربعاء"; colThu.Header = "الخميس"; colFri.Header = "الجمعة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Work Schedules";
                txtPageSubtitle.Text = "Manage weekly work schedules and shift assignments";
                lblGridTitle.Text = "Work Schedules List";
                txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtPrintBtn.Text = "Print";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 For each day, choose: 🔴 Off or a shift from the list";
                colCode.Header = "Code"; colArabicName.Header = "Arabic Name"; colEnglishName.Header = "English Name";
                colType.Header = "Type"; colSat.Header = "Sat"; colSun.Header = "Sun"; colMon.Header = "Mon";
                colTue.Header = "Tue"; colWed.Header = "Wed"; colThu.Header = "Thu"; colFri.Header = "Fri";
            }
        }
    }
}
