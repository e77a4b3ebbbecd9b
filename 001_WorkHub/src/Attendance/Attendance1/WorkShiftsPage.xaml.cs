/*
 * Edits the work_shifts table through one editable DataGrid. The constructor checks access, loads
 * every row into an observable collection of WorkShiftItem, and appends a blank row with the next
 * free code so new shifts are typed in place. Committed cell edits and time-picker changes are
 * deferred on the dispatcher and then saved by SaveItem, which replaces the row by deleting and
 * reinserting it; when a SyncService exists, it records an insert or an update with a snapshot of
 * the old row. Deleting passes DeleteGuard and a confirmation, records the removal for sync, and
 * reloads the grid. Tab moves between editable visible cells, Ctrl+Space deletes, and printing
 * fills shared App report arrays before opening a preview.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance1
{
    public partial class WorkShiftsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table name used in the statements this page builds by interpolation and passed to sync
        /// tracking and DeleteGuard; the load query and GetNextCode write the table name out
        /// directly instead.
        /// </summary>
        private const string TABLE_NAME = "work_shifts";

        /// <summary>
        /// Backing list for the grid; after a successful LoadData its last element is the blank
        /// placeholder row from AddEmptyRow, which UpdateRecordsCount leaves out of the count.
        /// </summary>
        private ObservableCollection<WorkShiftItem> _items = new ObservableCollection<WorkShiftItem>();
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout, and any other value selects English; it
        /// is read from App once, at construction.
        /// </summary>
        private int _language;
        /// <summary>
        /// Updated by ApplyTheme and passed on to time pickers, the print preview and the help
        /// window when they are opened.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws; every sync call checks for
        /// null, so saving and deleting still run without it.
        /// </summary>
        private SyncService? _syncService;

        public WorkShiftsPage()
        {
            InitializeComponent();
            // The delete column is added before the access check, so it is present even when the
            // constructor returns early below; its callback ignores items that are not
            // WorkShiftItem.
            Helpers.DeleteGuard.AddDeleteColumn(dgItems, o => { if (o is WorkShiftItem w) DeleteItem(w); });
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When access is refused, the constructor stops here: no sync service, language,
            // theme, data or event handlers are set up.
            if (!Services.PermissionGate.RequireAccess(this, "attendance", autoClose: true)) return;
            // Any exception while creating the SyncService is swallowed, which leaves _syncService
            // null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Language is applied before loading, so the status text written by LoadData replaces
            // the ready text that ApplyLanguage sets.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // _items is filled before it is bound below; because the collection is observable,
            // later reloads update the grid without rebinding.
            LoadData();
            dgItems.ItemsSource = _items;
            // Page_Loaded puts the caret on the last row, and the second handler applies
            // per-button permission rules once the page is loaded.
            Loaded += Page_Loaded;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "attendance");

            // Both handlers only move keyboard focus into the editor the grid creates for the cell
            // being edited.
            dgItems.BeginningEdit += DgItems_BeginningEdit;
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;
        }

        /// <summary>
        /// Rebuilds _items from the table in code order and converts each column, giving database
        /// nulls defaults: empty text, zero numbers and false flags. It then appends the
        /// placeholder row. If anything throws, the rows added so far stay, no placeholder is
        /// added, and the exception message is shown.
        /// </summary>
        private void LoadData()
        {
            // Clearing first means a reload after a delete also drops the old placeholder, so only
            // one blank row results.
            _items.Clear();
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT code, aname, ename, start_time, end_time, 
                               break_start, break_end, break_duration_min, 
                               grace_in_min, grace_out_min, min_hours,
                               is_night_shift, is_flexible, flex_start_from, flex_start_to,
                               break_mode, allow_split_break
                               FROM work_shifts ORDER BY code");
                foreach (DataRow row in dt.Rows)
                {
                    // Times go through FormatTime, so TimeSpan values become hh:mm text.
                    // EmployeeBreak is true for every break_mode except "Company" in any letter
                    // case: "company" gives false, while "Employee" or a NULL (whose string form
                    // is empty) gives true.
                    _items.Add(new WorkShiftItem
                    {
                        Code = Convert.ToInt32(row["code"]),
                        ArabicName = row["aname"]?.ToString()?.Trim() ?? "",
                        EnglishName = row["ename"]?.ToString()?.Trim() ?? "",
                        StartTime = FormatTime(row["start_time"]),
                        EndTime = FormatTime(row["end_time"]),
                        BreakStart = FormatTime(row["break_start"]),
                        BreakEnd = FormatTime(row["break_end"]),
                        BreakDurationMin = row["break_duration_min"] != DBNull.Value ? Convert.ToInt32(row["break_duration_min"]) : 0,
                        GraceInMin = row["grace_in_min"] != DBNull.Value ? Convert.ToInt32(row["grace_in_min"]) : 0,
                        GraceOutMin = row["grace_out_min"] != DBNull.Value ? Convert.ToInt32(row["grace_out_min"]) : 0,
                        MinHours = row["min_hours"] != DBNull.Value ? Convert.ToDecimal(row["min_hours"]) : 0,
                        IsNightShift = row["is_night_shift"] != DBNull.Value && Convert.ToBoolean(row["is_night_shift"]),
                        IsFlexible = row["is_flexible"] != DBNull.Value && Convert.ToBoolean(row["is_flexible"]),
                        FlexStartFrom = FormatTime(row["flex_start_from"]),
                        FlexStartTo = FormatTime(row["flex_start_to"]),
                        EmployeeBreak = !string.Equals(row["break_mode"]?.ToString(), "Company", StringComparison.OrdinalIgnoreCase),
                        AllowSplitBreak = row["allow_split_break"] != DBNull.Value && Convert.ToBoolean(row["allow_split_break"])
                    });
                }
                // Placeholder row carrying the next code from the database, so a new shift can be
                // typed directly under the loaded ones.
                AddEmptyRow();
                // Counted after the placeholder is added, because UpdateRecordsCount subtracts one
                // for it.
                UpdateRecordsCount();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Turns a database time value into grid text. Null or DBNull gives an empty string, and a
        /// TimeSpan is written as two-digit hours and minutes with seconds dropped, so 9:05:30
        /// becomes "09:05". Any other value becomes its trimmed string form.
        /// </summary>
        private string FormatTime(object val)
        {
            if (val == null || val == DBNull.Value) return "";
            if (val is TimeSpan ts) return ts.ToString(@"hh\:mm");
            return val.ToString()?.Trim() ?? "";
        }

        /// <summary>
        /// Builds the SQL literal for a time column. Blank or whitespace input becomes the unquoted
        /// keyword NULL; any other text is passed through DatabaseHelper.SafeString and wrapped in
        /// single quotes.
        /// </summary>
        private string TimeToSql(string? time)
        {
            if (string.IsNullOrWhiteSpace(time)) return "NULL";
            return $"'{DatabaseHelper.SafeString(time)}'";
        }

        /// <summary>
        /// The new item gets only a code and no names, so SaveItem skips it until a name is
        /// entered.
        /// </summary>
        private void AddEmptyRow()
        {
            _items.Add(new WorkShiftItem { Code = GetNextCode() });
        }

        /// <summary>
        /// Returns one more than the highest stored code, or 1 for an empty table because ISNULL
        /// turns the missing maximum into 0; stored codes 1, 2 and 7 give 8. A failed query also
        /// yields 1. The code is held only in memory until SaveItem writes the row.
        /// </summary>
        private int GetNextCode()
        {
            try { return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(code), 0) + 1 FROM work_shifts"); }
            catch { return 1; }
        }

        /// <summary>
        /// Writes one shift as a full replace. It snapshots the current row, then runs a delete of
        /// that code and an insert of the item's values through DatabaseHelper.ExecuteTransaction,
        /// and finally reports the change to sync. It runs after each committed cell edit and each
        /// time-picker change, so a row is rewritten repeatedly while it is being filled in.
        /// </summary>
        private void SaveItem(WorkShiftItem item)
        {
            // A row with neither name is never written; this keeps the blank placeholder out of
            // the table, and edits to other columns of such a row are not stored.
            if (string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName)) return;

            try
            {
                // The old record must be read before the delete; it decides between TrackUpdate
                // and TrackInsert and is sent as the previous state. If the read fails,
                // GetExistingRecord returns null and the save is tracked as an insert.
                var oldRecord = GetExistingRecord(item);
                var isUpdate = (oldRecord != null);

                // With delete-then-insert, the same statements work whether or not the code
                // already exists; for a new code the delete matches no rows.
                string deleteSql = $"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}";
                
                // Names are written as N-prefixed literals. Numbers are inserted unquoted, flags
                // become 1 or 0, and break_mode is stored as "Employee" or "Company" according to
                // EmployeeBreak.
                string sql = $@"INSERT INTO {TABLE_NAME} 
                    (code, aname, ename, start_time, end_time, break_start, break_end, 
                     break_duration_min, grace_in_min, grace_out_min, min_hours,
                     is_night_shift, is_flexible, flex_start_from, flex_start_to, break_mode, allow_split_break)
                    VALUES ({item.Code}, 
                        N'{DatabaseHelper.SafeString(item.ArabicName)}', 
                        N'{DatabaseHelper.SafeString(item.EnglishName)}',
                        {TimeToSql(item.StartTime)}, {TimeToSql(item.EndTime)},
                        {TimeToSql(item.BreakStart)}, {TimeToSql(item.BreakEnd)},
                        {item.BreakDurationMin}, {item.GraceInMin}, {item.GraceOutMin}, {item.MinHours},
                        {(item.IsNightShift ? 1 : 0)}, {(item.IsFlexible ? 1 : 0)},
                        {TimeToSql(item.FlexStartFrom)}, {TimeToSql(item.FlexStartTo)},
                        N'{(item.EmployeeBreak ? "Employee" : "Company")}', {(item.AllowSplitBreak ? 1 : 0)}
                    )";

                // The delete and the insert are passed in one call, delete first, so the insert
                // never collides with the old row.
                DatabaseHelper.ExecuteTransaction(deleteSql, sql);

                // The sync payload is built from the in-memory item as saved, not read back from
                // the database.
                dynamic syncData = BuildSyncData(item);
                
                if (_syncService != null)
                {
                    // isUpdate says whether a row existed before this save, not whether the delete
                    // removed anything.
                    if (isUpdate)
                        _syncService.TrackUpdate(TABLE_NAME, item.Code, oldRecord, syncData);
                    else
                        _syncService.TrackInsert(TABLE_NAME, item.Code, syncData);
                }
                
                // Reached only when the statements and sync tracking did not throw; any exception
                // from them replaces this message with the exception's own.
                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح" : "Saved successfully", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Returns an anonymous object whose property names match the work_shifts columns, with
        /// times kept as grid text and break_mode turned back into its stored word; SyncService
        /// receives it as the new state.
        /// </summary>
        private object BuildSyncData(WorkShiftItem item)
        {
            return new
            {
                code = item.Code,
                aname = item.ArabicName,
                ename = item.EnglishName,
                start_time = item.StartTime,
                end_time = item.EndTime,
                break_start = item.BreakStart,
                break_end = item.BreakEnd,
                break_duration_min = item.BreakDurationMin,
                grace_in_min = item.GraceInMin,
                grace_out_min = item.GraceOutMin,
                min_hours = item.MinHours,
                is_night_shift = item.IsNightShift,
                is_flexible = item.IsFlexible,
                flex_start_from = item.FlexStartFrom,
                flex_start_to = item.FlexStartTo,
                break_mode = item.EmployeeBreak ? "Employee" : "Company",
                allow_split_break = item.AllowSplitBreak
            };
        }

        /// <summary>
        /// Reads the stored row for the item's code and returns it as an anonymous object with
        /// column-named properties, or null when no row matches or the query throws. Its properties
        /// follow the columns selected in this query. Names keep their stored spacing here, since
        /// they are not trimmed as they are in LoadData.
        /// </summary>
        private object? GetExistingRecord(WorkShiftItem item)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT code, aname, ename, start_time, end_time, break_start, break_end,
                       break_duration_min, grace_in_min, grace_out_min, min_hours,
                       is_night_shift, is_flexible, flex_start_from, flex_start_to
                       FROM {TABLE_NAME} WHERE code = {item.Code}");
                // Only the first row is read; SaveItem's delete-then-insert keeps one row per code
                // for rows written through this page.
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    return new
                    {
                        code = Convert.ToInt32(row["code"]),
                        aname = row["aname"]?.ToString() ?? "",
                        ename = row["ename"]?.ToString() ?? "",
                        start_time = FormatTime(row["start_time"]),
                        end_time = FormatTime(row["end_time"]),
                        break_start = FormatTime(row["break_start"]),
                        break_end = FormatTime(row["break_end"]),
                        break_duration_min = row["break_duration_min"] != DBNull.Value ? Convert.ToInt32(row["break_duration_min"]) : 0,
                        grace_in_min = row["grace_in_min"] != DBNull.Value ? Convert.ToInt32(row["grace_in_min"]) : 0,
                        grace_out_min = row["grace_out_min"] != DBNull.Value ? Convert.ToInt32(row["grace_out_min"]) : 0,
                        min_hours = row["min_hours"] != DBNull.Value ? Convert.ToDecimal(row["min_hours"]) : 0,
                        is_night_shift = row["is_night_shift"] != DBNull.Value && Convert.ToBoolean(row["is_night_shift"]),
                        is_flexible = row["is_flexible"] != DBNull.Value && Convert.ToBoolean(row["is_flexible"]),
                        flex_start_from = FormatTime(row["flex_start_from"]),
                        flex_start_to = FormatTime(row["flex_start_to"])
                    };
                }
            }
            catch { }
            // Returned both when no row matched and when the query threw, so callers cannot tell
            // the two cases apart.
            return null;
        }

        /// <summary>
        /// Removes a stored shift only after three checks pass: a nonzero code,
        /// DeleteGuard.CanDelete for this table and code, and msk_ask.Show returning true. The old
        /// row is read before deleting so that the sync record carries the removed values. The grid
        /// is then reloaded, which also rebuilds the placeholder.
        /// </summary>
        private void DeleteItem(WorkShiftItem item)
        {
            // The placeholder row has a code from GetNextCode, not 0, so it still goes on to the
            // checks below.
            if (item.Code == 0) return;
            if (!DeleteGuard.CanDelete(TABLE_NAME, item.Code)) return;
            if (msk_ask.Show(_language == 0 ? "هل تريد حذف هذه الوردية؟" : "Do you want to delete this shift?"))
            {
                try
                {
                    var oldRecord = GetExistingRecord(item);
                    // The blank placeholder also ends here, since it has a code but no stored row;
                    // nothing is deleted or tracked.
                    if (oldRecord == null) { msgs.Show(_language == 0 ? "السجل غير موجود" : "Record not found"); return; }
                    
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}");
                    // Sync is told only after the delete succeeds; if the delete throws, the catch
                    // shows the message and no sync entry is made.
                    _syncService?.TrackDelete(TABLE_NAME, item.Code, oldRecord);
                    
                    // Reloading rebuilds every item and a fresh placeholder, whose next code is
                    // recomputed from the database.
                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Waits until the dispatcher reaches Input priority, after the cell has switched into edit
        /// mode. It then focuses the cell's time picker if one is found, or else focuses and
        /// selects all text in the first TextBox found. It reads the cell from CurrentCell rather
        /// than from the event arguments, and searches below the content's parent.
        /// </summary>
        private void DgItems_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var cell = dgItems.CurrentCell;
                if (cell.Column != null && cell.Item != null)
                {
                    var content = cell.Column.GetCellContent(cell.Item);
                    if (content != null)
                    {
                        // The time picker is looked for first, so a cell that holds both a picker
                        // and a text box focuses the picker.
                        var timePicker = FindVisualChild<TimePickerControl>(content.Parent);
                        if (timePicker != null)
                        { timePicker.Focus(); }
                        else 
                        {
                            var tb = FindVisualChild<TextBox>(content.Parent);
                            if (tb != null) { tb.Focus(); tb.SelectAll(); }
                        }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Runs once the grid has created the editing element. A time picker gets the page's
        /// current language and theme before it is focused, text editors are fully selected, and a
        /// ComboBox has its drop-down opened.
        /// </summary>
        private void DgItems_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The search looks only below the editing element; FindVisualChild never tests the
                // element passed to it.
                var tp = FindVisualChild<TimePickerControl>(e.EditingElement);
                if (tp != null)
                { 
                    tp.Language = _language; 
                    tp.ApplyTheme(_isDarkMode); 
                    tp.Focus();
                    return;
                }
                // Selecting all text makes typing replace the old value instead of adding to it.
                if (e.EditingElement is TextBox tb)
                { tb.Focus(); tb.SelectAll(); return; }
                if (e.EditingElement is ComboBox cb)
                { cb.IsDropDownOpen = true; }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Depth-first search of the visual tree below parent that returns the first descendant of
        /// type T, or null for a null parent or no match. For children A (which has child A1) and
        /// B, the order checked is A, A1, B.
        /// </summary>
        private T? FindVisualChild<T>(DependencyObject? parent) where T : DependencyObject
        {
            if (parent == null) return null;
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T result) return result;
                var childResult = FindVisualChild<T>(child);
                if (childResult != null) return childResult;
            }
            return null;
        }


        /// <summary>
        /// At Render priority, after layout, selects and scrolls to the last item and starts
        /// editing its first editable visible column. After a successful load, that item is the
        /// placeholder. With an empty list, for example after a failed load, nothing happens.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_items.Count > 0)
                {
                    dgItems.SelectedItem = _items[_items.Count - 1];
                    dgItems.ScrollIntoView(dgItems.SelectedItem);
                    int col = FindFirstEditableColumn();
                    if (col >= 0)
                    {
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[col]);
                        dgItems.BeginEdit();
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Returns the index of the leftmost column that is both writable and visible, or -1 if
        /// there is none; new rows start editing here, and Tab wraps to it.
        /// </summary>
        private int FindFirstEditableColumn()
        {
            for (int i = 0; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible) return i;
            return -1;
        }

        /// <summary>
        /// Copies a time-picker change into the item property for the current column and saves the
        /// row. The item is taken from CurrentCell when the event fires, but the column is read
        /// again inside the deferred action.
        /// </summary>
        private void TimePicker_TimeChanged(object sender, TimeSpan e)
        {
            if (dgItems.CurrentCell.Item is WorkShiftItem item)
            {
                Dispatcher.BeginInvoke(new Action(() => {
                    if (sender is TimePickerControl tp)
                    {
                        // Two-digit hours and minutes, matching FormatTime, so 7:05 becomes
                        // "07:05". A span over one day keeps only its hours component, so 1.02:30
                        // gives "02:30".
                        string timeStr = $"{e.Hours:00}:{e.Minutes:00}";
                        var col = dgItems.CurrentCell.Column;
                        // The column decides which property changes; in any other column no
                        // property changes, but the row is still saved.
                        if (col == colStartTime) item.StartTime = timeStr;
                        else if (col == colEndTime) item.EndTime = timeStr;
                        else if (col == colBreakStart) item.BreakStart = timeStr;
                        else if (col == colBreakEnd) item.BreakEnd = timeStr;
                        else if (col == colFlexFrom) item.FlexStartFrom = timeStr;
                        else if (col == colFlexTo) item.FlexStartTo = timeStr;
                    }
                    // Saves even when sender is not a TimePickerControl; SaveItem skips the row if
                    // it has no name.
                    SaveItem(item);
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// Starting an edit here triggers the focusing handlers above for the current cell.
        /// </summary>
        private void DgItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgItems.CurrentCell.Column != null) dgItems.BeginEdit();
        }

        /// <summary>
        /// A commit is cancelled when PermissionGate.CanEdit refuses "attendance"; cancel actions
        /// pass through without saving.
        /// </summary>
        private void DgItems_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit && !Services.PermissionGate.CanEdit("attendance")) { e.Cancel = true; return; }
            if (e.EditAction == DataGridEditAction.Commit)
            {
                // Deferred to Render priority so the edited value has reached the item before it
                // is read and saved.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Row.Item is WorkShiftItem item)
                    {
                        // A missing English name is copied from the Arabic one before saving, so a
                        // row entered only in Arabic stores both names; the reverse copy is never
                        // made.
                        if (!string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                            item.EnglishName = item.ArabicName;
                        SaveItem(item);
                        // A new placeholder is added only when the committed cell is the last
                        // editable column of the last row and the row has a name, as when a new
                        // shift's final field is finished; other commits never add rows.
                        int idx = _items.IndexOf(item);
                        bool isLastRow = (idx == _items.Count - 1);
                        bool isLastColumn = IsLastEditableColumn(e.Column);
                        if (isLastRow && isLastColumn)
                        {
                            if (!string.IsNullOrWhiteSpace(item.ArabicName) || !string.IsNullOrWhiteSpace(item.EnglishName))
                                AddEmptyRow();
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// True when no writable visible column comes after col; for a column not in the grid,
        /// IndexOf gives -1 and the scan covers every column.
        /// </summary>
        private bool IsLastEditableColumn(DataGridColumn col)
        {
            int idx = dgItems.Columns.IndexOf(col);
            for (int i = idx + 1; i < dgItems.Columns.Count; i++)
            {
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Ctrl+Space deletes the current row through DeleteItem; if the current item is not a
        /// shift, the cast throws, the exception is swallowed and the key stays unhandled. Tab is
        /// always consumed and replaced by a custom move.
        /// </summary>
        private void DgItems_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space && Keyboard.Modifiers == ModifierKeys.Control)
            {
                try { DeleteItem((WorkShiftItem)dgItems.CurrentCell.Item); e.Handled = true; } catch { }
            }
            else if (e.Key == Key.Tab)
            {
                // Marked handled before any check, so Tab never reaches the grid's default
                // navigation, even when there is no current column.
                e.Handled = true;
                var cell = dgItems.CurrentCell;
                if (cell.Column == null) return;
                // The cell and then the row are committed before moving, so CellEditEnding saves
                // the value being left.
                dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);
                // Row position is read after the commits, from CurrentItem's index in Items.
                int currentRow = dgItems.Items.IndexOf(dgItems.CurrentItem);
                int currentCol = dgItems.Columns.IndexOf(cell.Column);
                int nextCol = -1;
                for (int i = currentCol + 1; i < dgItems.Columns.Count; i++)
                {
                    if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    {
                        nextCol = i;
                        break;
                    }
                }
                // Moves to the next writable visible column in the same row, skipping read-only
                // and hidden ones.
                if (nextCol >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[currentRow], dgItems.Columns[nextCol]);
                    dgItems.BeginEdit();
                }
                else
                {
                    // After the last editable column, moves to the first editable column of the
                    // next row; on the last row the caret stays where it is.
                    int nextRow = currentRow + 1;
                    if (nextRow < dgItems.Items.Count)
                    {
                        int firstEditableCol = FindFirstEditableColumn();
                        if (firstEditableCol >= 0)
                        {
                            dgItems.SelectedIndex = nextRow;
                            dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[nextRow], dgItems.Columns[firstEditableCol]);
                            dgItems.ScrollIntoView(dgItems.Items[nextRow]);
                            // BeginEdit is deferred to Input priority so it runs after the
                            // selection and scrolling above take effect.
                            Dispatcher.BeginInvoke(new Action(() => { dgItems.BeginEdit(); }), System.Windows.Threading.DispatcherPriority.Input);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds no row; it jumps to the last item, normally the placeholder, and begins editing its
        /// first editable column. With an empty list the button does nothing.
        /// </summary>
        private void BtnNew_Click(object sender, RoutedEventArgs e) 
        { 
            if (_items.Count > 0) 
            { 
                dgItems.SelectedItem = _items[_items.Count - 1]; 
                dgItems.ScrollIntoView(dgItems.SelectedItem); 
                dgItems.Focus(); 
                int col = FindFirstEditableColumn();
                if (col >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[col]);
                }
                Dispatcher.BeginInvoke(new Action(() => { dgItems.BeginEdit(); }), System.Windows.Threading.DispatcherPriority.Input);
            } 
        }

        /// <summary>
        /// Fills shared App report fields and opens PrintPreviewWindow as a dialog. Eight columns
        /// are printed: code, both names, start and end times, both grace values and minimum hours.
        /// Any exception is swallowed without a message.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e) 
        {
            try
            {
                App.rep_hed1 = txtPageTitle.Text;
                // Headings, widths, heights and column arrays are static on App, so they are reset
                // before this report's values are set.
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // Widths of the eight printed columns; header text is copied from the grid
                // headers, so printed titles follow the current language.
                App.rep_cols_w[1] = 1.5; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 1.5; App.rep_cols_w[7] = 1.5; App.rep_cols_w[8] = 1.5;
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colArabicName.Header?.ToString() ?? "";
                App.rep_cols[3] = colEnglishName.Header?.ToString() ?? ""; App.rep_cols[4] = colStartTime.Header?.ToString() ?? "";
                App.rep_cols[5] = colEndTime.Header?.ToString() ?? ""; App.rep_cols[6] = colGraceIn.Header?.ToString() ?? "";
                App.rep_cols[7] = colGraceOut.Header?.ToString() ?? ""; App.rep_cols[8] = colMinHours.Header?.ToString() ?? "";
                // Every data array gets one slot more than the item count.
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
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows]; App.datasignature3 = new string[rows];
                App.datasignature4 = new string[rows]; App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows]; App.datasignature9 = new string[rows];
                App.datasignature10 = new string[rows]; App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows];
                App.datalast4 = new string[rows]; App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows]; App.datalast9 = new string[rows];
                App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows];
                App.data_Fore_color = new System.Drawing.Color[rows];
                for (int i = 0; i < _items.Count; i++)
                {
                    // Stops at the first row with no name, normally the trailing placeholder; rows
                    // after it are not printed, and their slots stay null.
                    if (string.IsNullOrWhiteSpace(_items[i].ArabicName) && string.IsNullOrWhiteSpace(_items[i].EnglishName)) break;
                    App.data1[i] = _items[i].Code.ToString();
                    App.data2[i] = _items[i].ArabicName?.Trim() ?? ""; App.data3[i] = _items[i].EnglishName?.Trim() ?? "";
                    App.data4[i] = _items[i].StartTime; App.data5[i] = _items[i].EndTime;
                    App.data6[i] = _items[i].GraceInMin.ToString(); App.data7[i] = _items[i].GraceOutMin.ToString();
                    // Minimum hours are printed with one decimal place, so 8 prints as "8.0".
                    App.data8[i] = _items[i].MinHours.ToString("N1");
                }
                // Columns 9 to 26 get zero width and height -10, so only the eight filled columns
                // take width.
                for (int j = 9; j <= 26; j++) { App.rep_cols_h[j] = -10; App.rep_cols_w[j] = 0; }
                App.ReportName = txtPageTitle.Text;
                var win = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch { }
        }

        /// <summary>
        /// The help window opens modally with the page's language and theme and is owned by the
        /// window that holds this page.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var helpWindow = new Work_Hub.Windows.WorkShiftsHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// Minimise only collapses the page; its items and state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }
        /// <summary>
        /// Asks a hosting desktop window to close the current page; outside one, the page removes
        /// itself from a ContentControl parent, and otherwise nothing happens.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mainWindow) mainWindow.CloseCurrentPage();
            else if (this.Parent is ContentControl parent) parent.Content = null;
        }

        /// <summary>
        /// The shown count leaves out the trailing placeholder, so 5 items display as 4 shifts; an
        /// empty list shows 0.
        /// </summary>
        private void UpdateRecordsCount()
        {
            var count = _items.Count > 0 ? _items.Count - 1 : 0;
            txtRecordsCount.Text = _language == 0 ? $"{count} وردية" : $"{count} shifts";
        }

        /// <summary>
        /// Shows msg in a toast, ignoring toast failures, and in the status bar, with the indicator
        /// colour chosen by ok; every load, save and delete result is reported here.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        /// <summary>
        /// Records the mode and replaces the main grid background and the named brush resources
        /// with the set for that mode. The grid's items are then refreshed. Being public, it lets
        /// the host change the theme after construction.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A"); Resources["PageBackgroundBrush"] = ToBrush("#0F172A"); Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["GridHeaderBrush"] = ToBrush("#334155"); Resources["LabelForegroundBrush"] = ToBrush("#94A3B8"); Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["GridRowBrush"] = ToBrush("#1E293B"); Resources["GridAltRowBrush"] = ToBrush("#273548"); Resources["GridTextBrush"] = ToBrush("#E2E8F0"); Resources["GridEditBrush"] = ToBrush("#FFFFFF");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9"); Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = ToBrush("#475569"); Resources["LabelForegroundBrush"] = ToBrush("#64748B"); Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = ToBrush("#F8FAFC"); Resources["GridTextBrush"] = ToBrush("#1E293B"); Resources["GridEditBrush"] = ToBrush("#1E293B");
                            }
            dgItems.Items.Refresh();
        }
        /// <summary>
        /// Parses a colour string such as "#1E293B" into a new brush; an unparsable string throws.
        /// </summary>
        private SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets flow direction, titles, button captions, the hint and every column header for
        /// language 0 or for any other value; BtnPrint later copies these headers into the report.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "ورديات العمل"; txtPageSubtitle.Text = "إدارة ورديات وأوقات العمل";
                lblGridTitle.Text = "قائمة ورديات العمل"; txtNewBtn.Text = "جديد"; txtPrintBtn.Text = "طباعة";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 انقر مرتين على خلية الوقت لفتح منتقي الوقت";
                colCode.Header = "الكود"; colArabicName.Header = "الاسم العربي"; colEnglishName.Header = "الاسم الإنجليزي";
                colStartTime.Header = "بداية الدوام"; colEndTime.Header = "نهاية الدوام"; colBreakStart.Header = "بداية الاستراحة";
                colBreakEnd.Header = "نهاية الاستراحة"; colBreakMin.Header = "مدة الاستراحة (د)"; colGraceIn.Header = "سماح الدخول (د)";
                colGraceOut.Header = "سماح الخروج (د)"; colMinHours.Header = "أقل ساعات"; colIsNight.Header = "ليلي";
                colIsFlexible.Header = "مرن"; colEmployeeBreak.Header = "استراحة يحددها الموظف"; colSplitBreak.Header = "تقسيم الاستراحة"; colFlexFrom.Header = "مرن من"; colFlexTo.Header = "مرن إلى";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Work Shifts"; txtPageSubtitle.Text = "Manage work shifts and schedules";
                lblGridTitle.Text = "Work Shifts List"; txtNewBtn.Text = "New"; txtPrintBtn.Text = "Print"; txtStatus.Text = "Ready";
                txtHint.Text = "💡 Double-click a time cell to open the time picker";
                colCode.Header = "Code"; colArabicName.Header = "Arabic Name"; colEnglishName.Header = "English Name";
                colStartTime.Header = "Start Time"; colEndTime.Header = "End Time"; colBreakStart.Header = "Break Start";
                colBreakEnd.Header = "Break End"; colBreakMin.Header = "Break (min)"; colGraceIn.Header = "Grace In (min)";
                colGraceOut.Header = "Grace Out (min)"; colMinHours.Header = "Min Hours"; colIsNight.Header = "Night";
                colIsFlexible.Header = "Flexible"; colEmployeeBreak.Header = "Employee-led Break"; colSplitBreak.Header = "Split Break"; colFlexFrom.Header = "Flex From"; colFlexTo.Header = "Flex To";
            }
        }
    }
}
