/*
 * Shows the leave_types table in an editable grid, saves each committed row straight back to the
 * database, and can print the list. LoadData fills the _items collection the grid is bound to and
 * always appends one blank row with the next free code; this row is where new types are entered.
 * When a cell edit is committed, CellEditEnding saves the row through SaveItem, which replaces the
 * stored record and reports the old and new values to the optional sync service. Enter moves the
 * editor across editable columns and rows. Language and theme are read from App at construction
 * and applied before the data is loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Work_Hub.Helpers;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Interfaces;
using Work_Hub.Windows;

namespace Work_Hub.Leaves.Leaves1
{
    /// <summary>
    /// Leave types &amp; rules (Personnel).
    /// </summary>
    public partial class LeaveTypesPage : UserControl, IThemeable
    {
        #region Private Fields

        /// <summary>
        /// Table name used for saves, existence lookups, deletes and sync tracking; LoadData and
        /// GetNextCode write the table name into their SQL directly.
        /// </summary>
        private const string TABLE_NAME = "leave_types";
        /// <summary>
        /// Language flag read once from App.Language; 0 selects Arabic text and right-to-left
        /// layout, and any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Backing list for the grid, the print preview and the record count. After a successful
        /// load its last entry is always the blank row added by AddEmptyRow.
        /// </summary>
        private ObservableCollection<LeaveTypeItem> _items = new ObservableCollection<LeaveTypeItem>();
        /// <summary>
        /// Stays null when no connection string is set or construction throws; every tracking call
        /// checks for null first, so saves and deletes still work without it.
        /// </summary>
        private SyncService _syncService;

        #endregion

        #region Constructor

        public LeaveTypesPage()
        {
            // The delete column is added before the permission check, so the grid has it even when
            // the constructor returns early.
            InitializeComponent();
            
            // Add delete column via centralized guard
            DeleteGuard.AddDeleteColumn(dgItems, obj => { if (obj is LeaveTypeItem item) DeleteItem(item); });

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor stops here, so no data is loaded and the grid
            // never gets an ItemsSource.
            if (!PermissionGate.RequireAccess(this, "leaves", true)) { return; }
            
            // Apply save/delete permissions to buttons
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "leaves");

            // Choices for the gender column, matching the codes in the hint text: A for all, M for
            // male and F for female.
            var genderOpts = new List<string> { "A", "M", "F" };
            colGender.ItemsSource = genderOpts;

            // Any failure while creating the sync service is ignored and the page runs without
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Loads rows before the collection is bound, so the grid starts with the full list
            // plus the blank row.
            LoadData();
            dgItems.ItemsSource = _items;
            
            Loaded += Page_Loaded;
            
            // Double-click for editing
            dgItems.BeginningEdit += DgItems_BeginningEdit;
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;
        }

        #endregion

        #region Data Methods

        /// <summary>
        /// Rebuilds _items from the database ordered by code and then appends the blank entry row.
        /// NULL columns take fixed defaults: is_paid counts as true, min_days_per_request as 0.5,
        /// and the other numbers and flags as 0 or false. On any exception the error goes to the
        /// status bar and _items may be left partly filled, with no blank row.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                var q = @"SELECT code, aname, ename, default_days, is_paid, is_carry_forward,
                    max_carry_days, requires_attachment, min_days_per_request, max_days_per_request,
                    advance_notice_days, gender_specific, deduct_from_salary
                    FROM leave_types ORDER BY code";
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(q).Rows)
                {
                    _items.Add(new LeaveTypeItem
                    {
                        Code = Convert.ToInt32(row["code"]),
                        ArabicName = row["aname"]?.ToString()?.Trim() ?? "",
                        EnglishName = row["ename"]?.ToString()?.Trim() ?? "",
                        DefaultDays = row["default_days"] != DBNull.Value ? Convert.ToDouble(row["default_days"]) : 0,
                        IsPaid = row["is_paid"] == DBNull.Value || Convert.ToBoolean(row["is_paid"]),
                        IsCarryForward = row["is_carry_forward"] != DBNull.Value && Convert.ToBoolean(row["is_carry_forward"]),
                        MaxCarryDays = row["max_carry_days"] != DBNull.Value ? Convert.ToDouble(row["max_carry_days"]) : 0,
                        RequiresAttachment = row["requires_attachment"] != DBNull.Value && Convert.ToBoolean(row["requires_attachment"]),
                        MinDaysPerRequest = row["min_days_per_request"] != DBNull.Value ? Convert.ToDouble(row["min_days_per_request"]) : 0.5,
                        MaxDaysPerRequest = row["max_days_per_request"] != DBNull.Value ? Convert.ToDouble(row["max_days_per_request"]) : 0,
                        AdvanceNoticeDays = row["advance_notice_days"] != DBNull.Value ? Convert.ToInt32(row["advance_notice_days"]) : 0,
                        GenderSpecific = row["gender_specific"]?.ToString()?.Trim() ?? "A",
                        DeductFromSalary = row["deduct_from_salary"] != DBNull.Value && Convert.ToBoolean(row["deduct_from_salary"])
                    });
                }
                // Every reload ends with the blank row; UpdateRecordsCount and the print loop both
                // rely on it being last.
                AddEmptyRow();
                UpdateRecordsCount();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The code is fixed when the row is created, so a row that stays open while another row is
        /// saved can end up with the same code as the saved row.
        /// </summary>
        private void AddEmptyRow()
        {
            _items.Add(new LeaveTypeItem { Code = GetNextCode() });
        }

        /// <summary>
        /// Returns one more than the highest stored code, and ISNULL makes an empty table give 1.
        /// For example, codes 1, 2 and 5 give 6. If the query fails it also returns 1.
        /// </summary>
        private int GetNextCode()
        {
            try
            {
                return DatabaseHelper.ExecuteScalar<int>(
                    "SELECT ISNULL(MAX(code), 0) + 1 FROM leave_types");
            }
            catch { return 1; }
        }

        /// <summary>
        /// Rows with both names blank are skipped, so the placeholder row is never written. The old
        /// record is read before the write so sync can report the before and after values. The row
        /// is then replaced by a DELETE followed by an INSERT in one transaction, so saving an
        /// existing code overwrites all its columns.
        /// </summary>
        private void SaveItem(LeaveTypeItem item)
        {
            if (string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName)) return;
            try
            {
                // If the lookup fails or finds nothing, the item counts as new and is tracked as
                // an insert.
                var existing = GetExistingRecord(item);
                bool isNew = existing == null;

                // FormattableString.Invariant formats the doubles with a period as the decimal
                // separator whatever the UI culture is, so 0.5 is written as 0.5 and not 0,5.
                DatabaseHelper.ExecuteTransaction($"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}",
                    FormattableString.Invariant($@"INSERT INTO {TABLE_NAME} 
                    (code, aname, ename, default_days, is_paid, is_carry_forward, max_carry_days,
                     requires_attachment, min_days_per_request, max_days_per_request,
                     advance_notice_days, gender_specific, deduct_from_salary)
                    VALUES (
                        {item.Code}, 
                        N'{DatabaseHelper.SafeString(item.ArabicName)}', 
                        N'{DatabaseHelper.SafeString(item.EnglishName)}',
                        {item.DefaultDays}, {B(item.IsPaid)}, {B(item.IsCarryForward)}, {item.MaxCarryDays},
                        {B(item.RequiresAttachment)}, {item.MinDaysPerRequest}, {item.MaxDaysPerRequest},
                        {item.AdvanceNoticeDays}, N'{DatabaseHelper.SafeString(item.GenderSpecific)}', {B(item.DeductFromSalary)}
                    )"));

                // Snapshot of the values just written, in the same shape GetExistingRecord
                // returns, so old and new objects can be compared field by field.
                dynamic currentData = BuildSync(item);

                if (_syncService != null)
                {
                    if (isNew) _syncService.TrackInsert(TABLE_NAME, item.Code, currentData);
                    else _syncService.TrackUpdate(TABLE_NAME, item.Code, existing, currentData);
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح" : "Saved successfully", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Turns a flag into the 1 or 0 literal that the INSERT writes into the bit columns.
        /// </summary>
        private int B(bool v) => v ? 1 : 0;

        /// <summary>
        /// Copies the item into an anonymous object whose property names match the ones
        /// GetExistingRecord uses, giving sync the same shape for the old and new values.
        /// </summary>
        private object BuildSync(LeaveTypeItem i)
        {
            return new
            {
                Code = i.Code,
                ArabicName = i.ArabicName,
                EnglishName = i.EnglishName,
                DefaultDays = i.DefaultDays,
                IsPaid = i.IsPaid,
                IsCarryForward = i.IsCarryForward,
                MaxCarryDays = i.MaxCarryDays,
                RequiresAttachment = i.RequiresAttachment,
                MinDaysPerRequest = i.MinDaysPerRequest,
                MaxDaysPerRequest = i.MaxDaysPerRequest,
                AdvanceNoticeDays = i.AdvanceNoticeDays,
                GenderSpecific = i.GenderSpecific,
                DeductFromSalary = i.DeductFromSalary
            };
        }

        /// <summary>
        /// Reads the stored row for the item's code with the same NULL defaults as LoadData, except
        /// that the names are not trimmed. Returns null when no row exists or the query throws, and
        /// callers take null to mean a new record.
        /// </summary>
        private object GetExistingRecord(LeaveTypeItem item)
        {
            try
            {
                var table = DatabaseHelper.ExecuteQuery($@"SELECT code, aname, ename, default_days, is_paid, is_carry_forward,
                    max_carry_days, requires_attachment, min_days_per_request, max_days_per_request,
                    advance_notice_days, gender_specific, deduct_from_salary
                    FROM {TABLE_NAME} WHERE code = {item.Code}");
                if (table.Rows.Count > 0)
                {
                    var row = table.Rows[0];
                    return new
                    {
                        Code = Convert.ToInt32(row["code"]),
                        ArabicName = row["aname"]?.ToString() ?? "",
                        EnglishName = row["ename"]?.ToString() ?? "",
                        DefaultDays = row["default_days"] != DBNull.Value ? Convert.ToDouble(row["default_days"]) : 0.0,
                        IsPaid = row["is_paid"] == DBNull.Value || Convert.ToBoolean(row["is_paid"]),
                        IsCarryForward = row["is_carry_forward"] != DBNull.Value && Convert.ToBoolean(row["is_carry_forward"]),
                        MaxCarryDays = row["max_carry_days"] != DBNull.Value ? Convert.ToDouble(row["max_carry_days"]) : 0.0,
                        RequiresAttachment = row["requires_attachment"] != DBNull.Value && Convert.ToBoolean(row["requires_attachment"]),
                        MinDaysPerRequest = row["min_days_per_request"] != DBNull.Value ? Convert.ToDouble(row["min_days_per_request"]) : 0.5,
                        MaxDaysPerRequest = row["max_days_per_request"] != DBNull.Value ? Convert.ToDouble(row["max_days_per_request"]) : 0,
                        AdvanceNoticeDays = row["advance_notice_days"] != DBNull.Value ? Convert.ToInt32(row["advance_notice_days"]) : 0,
                        GenderSpecific = row["gender_specific"]?.ToString() ?? "A",
                        DeductFromSalary = row["deduct_from_salary"] != DBNull.Value && Convert.ToBoolean(row["deduct_from_salary"])
                    };
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Skips code 0 and codes that DeleteGuard.CanDelete refuses, then asks for confirmation.
        /// The stored row is read before the delete so the sync service gets the values that were
        /// removed. After a successful delete the whole grid reloads, which also recreates the
        /// blank row.
        /// </summary>
        private void DeleteItem(LeaveTypeItem item)
        {
            if (item.Code == 0) return;
            if (!DeleteGuard.CanDelete(TABLE_NAME, item.Code, null)) return;
            if (msk_ask.Show(_language == 0 ? "هل تريد حذف نوع الإجازة؟" : "Do you want to delete this leave type?"))
            {
                try
                {
                    var existing = GetExistingRecord(item);
                    // Reached for an unsaved row such as the blank row, whose code exists only in
                    // memory.
                    if (existing == null) { msgs.Show(_language == 0 ? "السجل غير موجود" : "Record not found"); return; }

                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}");
                    _syncService?.TrackDelete(TABLE_NAME, item.Code, existing);

                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        #endregion

        #region DataGrid Editing

        /// <summary>
        /// Deferred to Input priority so the cell's editing content exists by the time it runs. The
        /// method then looks for a TextBox anywhere inside the cell and focuses it with its text
        /// selected, so typing replaces the old value.
        /// </summary>
        private void DgItems_BeginningEdit(object s, DataGridBeginningEditEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var cell = dgItems.CurrentCell;
                if (cell.Column != null && cell.Item != null)
                {
                    var cc = cell.Column.GetCellContent(cell.Item);
                    if (cc != null)
                    {
                        var tb = FVC<TextBox>(cc.Parent);
                        if (tb != null) { tb.Focus(); tb.SelectAll(); }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Does the same for columns whose editing element is itself a TextBox, again deferred so
        /// focus is set after the grid finishes preparing the cell.
        /// </summary>
        private void DgItems_PreparingCellForEdit(object s, DataGridPreparingCellForEditEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.EditingElement is TextBox tb) { tb.Focus(); tb.SelectAll(); }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Depth-first search of the visual tree under p that returns the first descendant of type
        /// T, checking each child before going into that child's own children. Returns null for a
        /// null root or when nothing matches.
        /// </summary>
        private T FVC<T>(DependencyObject p) where T : DependencyObject
        {
            if (p == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(p); i++)
            {
                var c = VisualTreeHelper.GetChild(p, i);
                if (c is T t) return t;
                var r = FVC<T>(c);
                if (r != null) return r;
            }
            return null;
        }

        /// <summary>
        /// Deferred to Background priority so the grid has generated its rows. It then selects the
        /// last item, which after a load is the blank row, and opens its first editable cell so a
        /// new type can be typed straight away.
        /// </summary>
        private void Page_Loaded(object s, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_items.Count > 0)
                {
                    dgItems.SelectedItem = _items[_items.Count - 1];
                    dgItems.ScrollIntoView(dgItems.SelectedItem);
                    int firstEditableCol = FirstEditableColumn();
                    if (firstEditableCol >= 0)
                    {
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[firstEditableCol]);
                        dgItems.BeginEdit();
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        
        /// <summary>
        /// Index of the leftmost column that is visible and not read-only, or -1 when there is
        /// none. Callers skip positioning when the result is -1.
        /// </summary>
        private int FirstEditableColumn()
        {
            for (int i = 0; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return i;
            return -1;
        }

        private void DgItems_MouseDoubleClick(object s, MouseButtonEventArgs e) 
        { 
            if (dgItems.CurrentCell.Column != null) 
                dgItems.BeginEdit(); 
        }

        /// <summary>
        /// Only commits are handled. Without edit permission the commit is cancelled. Otherwise the
        /// save is deferred to Background priority so it runs after the edited value has reached
        /// the item. A missing English name is filled from the Arabic one before saving.
        /// </summary>
        private void DgItems_CellEditEnding(object s, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit && !PermissionGate.CanEdit("leaves")) { e.Cancel = true; return; }
            if (e.EditAction == DataGridEditAction.Commit)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    var item = e.Row.Item as LeaveTypeItem;
                    if (item != null)
                    {
                        if (!string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                            item.EnglishName = item.ArabicName;

                        SaveItem(item);

                        // A new blank row is added only after committing the last editable column
                        // of the last row with a name present, so tabbing through an empty last
                        // row adds nothing.
                        if (_items.IndexOf(item) == _items.Count - 1 && IsLastEditableColumn(e.Column))
                        {
                            if (!string.IsNullOrWhiteSpace(item.ArabicName) || !string.IsNullOrWhiteSpace(item.EnglishName))
                                AddEmptyRow();
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }
        
        /// <summary>
        /// True when no visible, editable column follows col. An unknown column gives IndexOf -1,
        /// so the scan starts at column 0.
        /// </summary>
        private bool IsLastEditableColumn(DataGridColumn col)
        {
            for (int i = dgItems.Columns.IndexOf(col) + 1; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return false;
            return true;
        }

        /// <summary>
        /// Shift+Delete deletes the current item, and any error, such as a current item that is not
        /// a LeaveTypeItem, is swallowed. Enter commits the cell and then the row, which triggers
        /// the save in CellEditEnding, and moves to the next editable column. After the last column
        /// it moves to the first editable column of the next row. On the last row Enter only
        /// commits.
        /// </summary>
        private void DgItems_PreviewKeyDown(object s, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                try { DeleteItem((LeaveTypeItem)dgItems.CurrentCell.Item); e.Handled = true; } catch { }
            }
            else if (e.Key == Key.Enter)
            {
                e.Handled = true;
                var currentCell = dgItems.CurrentCell;
                if (currentCell.Column == null) return;

                dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);

                int currentRowIndex = dgItems.Items.IndexOf(dgItems.CurrentItem);
                int currentColIndex = dgItems.Columns.IndexOf(currentCell.Column);

                int nextColIndex = -1;
                for (int i = currentColIndex + 1; i < dgItems.Columns.Count; i++)
                {
                    if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    {
                        nextColIndex = i;
                        break;
                    }
                }

                if (nextColIndex >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[currentRowIndex], dgItems.Columns[nextColIndex]);
                    dgItems.BeginEdit();
                }
                else
                {
                    int nextRowIndex = currentRowIndex + 1;
                    if (nextRowIndex < dgItems.Items.Count)
                    {
                        int firstEditableCol = FirstEditableColumn();
                        if (firstEditableCol >= 0)
                        {
                            dgItems.SelectedIndex = nextRowIndex;
                            dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[nextRowIndex], dgItems.Columns[firstEditableCol]);
                            dgItems.ScrollIntoView(dgItems.Items[nextRowIndex]);

                            // BeginEdit is deferred so it runs after the selection change and
                            // scrolling have brought the new row's cells into view.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                dgItems.BeginEdit();
                            }), System.Windows.Threading.DispatcherPriority.Input);
                        }
                    }
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Moves the editor to the last row, normally the blank entry row, and opens its first
        /// editable cell. Nothing happens when the list is empty.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            if (_items.Count > 0)
            {
                dgItems.SelectedItem = _items[_items.Count - 1];
                dgItems.ScrollIntoView(dgItems.SelectedItem);
                dgItems.Focus();

                int firstEditableCol = FirstEditableColumn();
                if (firstEditableCol >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[firstEditableCol]);
                }

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    dgItems.BeginEdit();
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Fills the shared App report fields (title, column widths and headers, and per-row data
        /// arrays) and then opens the preview dialog, which is expected to read those fields. Any
        /// exception is swallowed, so a failed print shows nothing.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                #region Print Preview
                //---Print Preview
            App.rep_hed1 = txtPageTitle.Text;
            App.rep_sub_hed1 = "";
            App.rep_sub_hed2 = "";
            App.rep_sub_hed3 = "";
            App.rep_sub_hed4 = "";
            // Every width, header and layout slot is reset first so values from an earlier report
            // do not carry over into this one.
            for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = 0; }
            for (int i = 0; i <= 20; i++)
            {
                App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = "";
            }
            for (int i = 0; i <= 2; i++)
            {
                App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0;
            }
            for (int i = 1; i <= 6; i++) { App.rep_cols_h[i] = 0; }
            App.doc_orin = "2";

            // The nine column widths add up to exactly 29 (1+6+6+3+2+2+3+3+3). If they are
            // changed, the difference is added to or taken from the English name column. For
            // example, a total of 27 widens column 3 by 2.
            int printWidth = 29;
            App.rep_cols_w[1] = 1;   // كود
            App.rep_cols_w[2] = 6;   // العربي
            App.rep_cols_w[3] = 6;   // English
            App.rep_cols_w[4] = 3;   // رصيد
            App.rep_cols_w[5] = 2;   // مدفوعة
            App.rep_cols_w[6] = 2;   // ترحيل
            App.rep_cols_w[7] = 3;   // أقصى ترحيل
            App.rep_cols_w[8] = 3;   // الجنس
            App.rep_cols_w[9] = 3;   // خصم

            double total = 0;
            for (int i = 1; i <= 9; i++) { total += App.rep_cols_w[i]; }
            if (total != printWidth) { App.rep_cols_w[3] += (int)(printWidth - total); }

            App.rep_cols[1] = colCode.Header?.ToString() ?? "";
            App.rep_cols[2] = colArabicName.Header?.ToString() ?? "";
            App.rep_cols[3] = colEnglishName.Header?.ToString() ?? "";
            App.rep_cols[4] = colDefaultDays.Header?.ToString() ?? "";
            App.rep_cols[5] = colIsPaid.Header?.ToString() ?? "";
            App.rep_cols[6] = colCarryFwd.Header?.ToString() ?? "";
            App.rep_cols[7] = colMaxCarry.Header?.ToString() ?? "";
            App.rep_cols[8] = colGender.Header?.ToString() ?? "";
            App.rep_cols[9] = colDeduct.Header?.ToString() ?? "";
            // The arrays get one slot more than there are items; slots for rows that are not
            // printed stay null.
            int itemCount = _items.Count + 1;
            App.data1 = new string[itemCount]; App.data2 = new string[itemCount]; App.data3 = new string[itemCount];
            App.data4 = new string[itemCount]; App.data5 = new string[itemCount]; App.data6 = new string[itemCount];
            App.data7 = new string[itemCount]; App.data8 = new string[itemCount]; App.data9 = new string[itemCount];
            App.data10 = new string[itemCount]; App.data11 = new string[itemCount]; App.data12 = new string[itemCount];
            App.data13 = new string[itemCount]; App.data14 = new string[itemCount]; App.data15 = new string[itemCount];
            App.data16 = new string[itemCount]; App.data17 = new string[itemCount]; App.data18 = new string[itemCount];
            App.data19 = new string[itemCount]; App.data20 = new string[itemCount]; App.data21 = new string[itemCount];
            App.data22 = new string[itemCount]; App.data23 = new string[itemCount]; App.data24 = new string[itemCount];
            App.data25 = new string[itemCount]; App.data26 = new string[itemCount];
            App.datasignature1 = new string[itemCount]; App.datasignature2 = new string[itemCount];
            App.datasignature3 = new string[itemCount]; App.datasignature4 = new string[itemCount];
            App.datasignature5 = new string[itemCount]; App.datasignature6 = new string[itemCount];
            App.datasignature7 = new string[itemCount]; App.datasignature8 = new string[itemCount];
            App.datasignature9 = new string[itemCount]; App.datasignature10 = new string[itemCount];
            App.datasignature11 = new string[itemCount]; App.datasignature12 = new string[itemCount];
            App.datasignature13 = new string[itemCount]; App.datasignature14 = new string[itemCount];
            App.datalast1 = new string[itemCount]; App.datalast2 = new string[itemCount]; App.datalast3 = new string[itemCount];
            App.datalast4 = new string[itemCount]; App.datalast5 = new string[itemCount]; App.datalast6 = new string[itemCount];
            App.datalast7 = new string[itemCount]; App.datalast8 = new string[itemCount]; App.datalast9 = new string[itemCount];
            App.datalast10 = new string[itemCount]; App.datalast11 = new string[itemCount]; App.datalast12 = new string[itemCount];
            App.datalast13 = new string[itemCount]; App.datalast14 = new string[itemCount];
            App.data_back_color = new System.Drawing.Color[itemCount];
            App.data_Fore_color = new System.Drawing.Color[itemCount];

            for (int k = 0; k < _items.Count; k++)
            {
                // Printing stops at the first row with both names blank, normally the trailing
                // blank row, so every row after it is left out.
                if (string.IsNullOrWhiteSpace(_items[k].ArabicName) && string.IsNullOrWhiteSpace(_items[k].EnglishName))
                    break;
                    //---DataGrid variable to print preview
                App.data1[k] = _items[k].Code.ToString();
                App.data2[k] = _items[k].ArabicName?.Trim() ?? "";
                App.data3[k] = _items[k].EnglishName?.Trim() ?? "";
                App.data4[k] = _items[k].DefaultDays.ToString("N1");
                App.data5[k] = _items[k].IsPaid ? "✓" : "✗";
                App.data6[k] = _items[k].IsCarryForward ? "✓" : "✗";
                App.data7[k] = _items[k].MaxCarryDays.ToString("N1");
                var g = _items[k].GenderSpecific;
                // The stored code is shown as a word in the current language. Anything other than
                // M or F prints as the label for all.
                App.data8[k] = g == "M" ? (_language == 0 ? "ذكور" : "Male") : g == "F" ? (_language == 0 ? "إناث" : "Female") : (_language == 0 ? "الكل" : "All");
                App.data9[k] = _items[k].DeductFromSalary ? "✓" : "✗";
            }
            // Report columns 10 to 26 are given zero width so only the nine filled columns appear.
            for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
            App.ReportName = txtPageTitle.Text;
            var p = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
            p.ApplyTheme(_isDarkMode);
            p.ShowDialog();
                #endregion
            }
            catch { }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var help = new LeaveTypesHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        /// <summary>
        /// Only hides the page. It stays loaded and keeps its data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) 
        { 
            Visibility = Visibility.Collapsed; 
        }

        /// <summary>
        /// Inside the desktop window the page asks that window to close it. Otherwise it removes
        /// itself from a ContentControl parent, and under any other parent nothing happens.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mw)
                mw.CloseCurrentPage();
            else if (Parent is ContentControl cc)
                cc.Content = null;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Subtracts one for the blank entry row, so three saved types plus the blank row show 3.
        /// </summary>
        private void UpdateRecordsCount()
        {
            int count = _items.Count > 0 ? _items.Count - 1 : 0;
            txtRecordsCount.Text = _language == 0 ? $"{count} نوع" : $"{count} types";
        }

        /// <summary>
        /// Toast failures are ignored so the status text and the indicator are still updated. The
        /// indicator is green for success and red for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #endregion

        #region Theme & Language

        /// <summary>
        /// Part of IThemeable, so the host can call it to switch themes. It replaces the page-level
        /// brushes that the XAML looks up by key, and refreshes the grid so existing rows redraw
        /// with the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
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
        /// Parses a hex colour string into a new brush on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction, titles, hint and column headers for the current language. The
        /// print preview copies the column headers, so they must be set before printing.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أنواع الإجازات";
                txtPageSubtitle.Text = "إدارة أنواع الإجازات وسياساتها";
                lblGridTitle.Text = "قائمة أنواع الإجازات";
                txtNewBtn.Text = "جديد"; txtPrintBtn.Text = "طباعة";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 الرصيد = عدد الأيام السنوية | أقل طلب 0.5 = نصف يوم | الجنس: A=الكل M=ذكور F=إناث | رصيد مختلف لدرجة وظيفية: من «قواعد الاستحقاق»";
                colCode.Header = "الكود"; colArabicName.Header = "الاسم العربي"; colEnglishName.Header = "الاسم الإنجليزي";
                colDefaultDays.Header = "الرصيد"; colIsPaid.Header = "مدفوعة"; colCarryFwd.Header = "ترحيل";
                colMaxCarry.Header = "أقصى ترحيل"; colAttach.Header = "مرفق";
                colMinDays.Header = "أقل طلب"; colMaxDays.Header = "أقصى طلب"; colNotice.Header = "إشعار مسبق";
                colGender.Header = "الجنس"; colDeduct.Header = "خصم";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Leave Types";
                txtPageSubtitle.Text = "Manage leave types and policies";
                lblGridTitle.Text = "Leave Types List";
                txtNewBtn.Text = "New"; txtPrintBtn.Text = "Print";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 Balance = annual days | Min request 0.5 = half day | Gender: A=All M=Male F=Female | Different balance per job grade: use Accrual Rules";
                colCode.Header = "Code"; colArabicName.Header = "Arabic Name"; colEnglishName.Header = "English Name";
                colDefaultDays.Header = "Balance"; colIsPaid.Header = "Paid"; colCarryFwd.Header = "Carry";
                colMaxCarry.Header = "Max Carry"; colAttach.Header = "Attach";
                colMinDays.Header = "Min Req"; colMaxDays.Header = "Max Req"; colNotice.Header = "Notice Days";
                colGender.Header = "Gender"; colDeduct.Header = "Deduct";
            }
        }
        #endregion
    }
}
