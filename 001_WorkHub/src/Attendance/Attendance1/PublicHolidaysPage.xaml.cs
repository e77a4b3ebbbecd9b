/*
 * Edits the public_holidays table in a WPF DataGrid bound to an ObservableCollection of
 * PublicHolidayItem rows. LoadData reads every row, newest year first, and appends one blank row
 * carrying the next free code. Committing a cell edit saves that row by deleting and reinserting
 * it by code, reports the change to SyncService when one exists, and adds a fresh blank row once
 * the last row's last editable column is filled. Enter walks across editable columns and down
 * rows; Shift+Delete or the delete column removes a stored record after confirmation. Printing
 * copies the rows into static App report fields before opening a preview window.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance1
{
    public partial class PublicHolidaysPage : UserControl, IThemeable
    {
        /// <summary>
        /// Used by save, delete, lookup and sync tracking. LoadData and GetNextCode spell the table
        /// name out literally, so a rename must touch both places.
        /// </summary>
        private const string TABLE_NAME = "public_holidays";
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws. Every use is null-checked,
        /// so saves and deletes still run without change tracking.
        /// </summary>
        private SyncService _syncService;

        /// <summary>
        /// After a successful LoadData the last element is the blank entry row. UpdateRecordsCount,
        /// Page_Loaded and BtnNew_Click all rely on that position.
        /// </summary>
        private ObservableCollection<PublicHolidayItem> _items = new ObservableCollection<PublicHolidayItem>();

        public PublicHolidaysPage()
        {
            InitializeComponent();

            // The delete column is added before the permission check, so it exists even when the
            // constructor returns early.
            Helpers.DeleteGuard.AddDeleteColumn(dgItems, o =>
            {
                if (o is PublicHolidayItem item) DeleteItem(item);
            });

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused, the constructor stops here: no language, theme, data,
            // ItemsSource or edit handlers are set up.
            if (!Services.PermissionGate.RequireAccess(this, "attendance", true)) return;
            // Any failure creating the sync service is swallowed and leaves _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // The collection is filled before it becomes ItemsSource. Because it is observable,
            // the Clear and Add calls of later reloads update the grid directly.
            LoadData();
            dgItems.ItemsSource = _items;

            Loaded += Page_Loaded;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "attendance");

            dgItems.BeginningEdit += DgItems_BeginningEdit;
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;
        }

        /// <summary>
        /// Null columns fall back to defaults: both dates become now, total days 1, year the
        /// current year, recurring false, applies-to-all true. The list is cleared before the query
        /// runs, so a failed query leaves it empty with no blank row and shows the exception
        /// message as status.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT code, aname, ename, start_date, end_date, 
                               total_days, holiday_year, is_recurring, applies_to_all
                               FROM public_holidays ORDER BY holiday_year DESC, start_date");

                foreach (System.Data.DataRow row in dt.Rows)
                {
                    _items.Add(new PublicHolidayItem
                    {
                        Code = Convert.ToInt32(row["code"]),
                        ArabicName = row["aname"]?.ToString()?.Trim() ?? "",
                        EnglishName = row["ename"]?.ToString()?.Trim() ?? "",
                        StartDate = row["start_date"] != DBNull.Value ? Convert.ToDateTime(row["start_date"]) : DateTime.Now,
                        EndDate = row["end_date"] != DBNull.Value ? Convert.ToDateTime(row["end_date"]) : DateTime.Now,
                        TotalDays = row["total_days"] != DBNull.Value ? Convert.ToInt32(row["total_days"]) : 1,
                        HolidayYear = row["holiday_year"] != DBNull.Value ? Convert.ToInt32(row["holiday_year"]) : DateTime.Now.Year,
                        IsRecurring = row["is_recurring"] != DBNull.Value && Convert.ToBoolean(row["is_recurring"]),
                        AppliesToAll = row["applies_to_all"] == DBNull.Value || Convert.ToBoolean(row["applies_to_all"])
                    });
                }

                // The blank row comes after the data rows. Its code is the database maximum plus
                // one, e.g. stored codes 1, 2 and 5 give the blank row code 6.
                AddEmptyRow();
                UpdateRecordsCount();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Used only for the old-record snapshot, so stored dates come out in the same yyyy-MM-dd
        /// form that BuildSync produces. Values that are not DateTime are returned as trimmed text.
        /// </summary>
        private string FormatDate(object val)
        {
            if (val == null || val == DBNull.Value) return "";
            if (val is DateTime dt) return dt.ToString("yyyy-MM-dd");
            return val.ToString()?.Trim() ?? "";
        }

        /// <summary>
        /// Formatting with the invariant culture keeps the literal independent of the thread
        /// culture's calendar and digits. It yields a quoted value such as '2024-03-10'.
        /// </summary>
        private string DateToSql(DateTime date)
        {
            return $"'{date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'";
        }

        /// <summary>
        /// The row is not written to the database until a name is entered, because SaveItem skips
        /// rows with both names blank.
        /// </summary>
        private void AddEmptyRow()
        {
            _items.Add(new PublicHolidayItem { Code = GetNextCode() });
        }

        /// <summary>
        /// ISNULL makes an empty table give 1, and any query failure also returns 1. Only stored
        /// rows count, so an unsaved blank row's code is not reserved.
        /// </summary>
        private int GetNextCode()
        {
            try { return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(code), 0) + 1 FROM public_holidays"); }
            catch { return 1; }
        }

        /// <summary>
        /// Rows with both names blank are ignored, so editing dates on the blank row alone creates
        /// nothing. The old record is read before writing; it decides whether sync sees an update
        /// or an insert, and it supplies the previous values for an update.
        /// </summary>
        private void SaveItem(PublicHolidayItem item)
        {
            if (string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                return;

            try
            {
                // GetExistingRecord also returns null when its query fails, in which case this
                // save is tracked as an insert.
                var oldRecord = GetExistingRecord(item);
                bool isNew = oldRecord == null;

                // Delete and insert are passed together to ExecuteTransaction, making the save an
                // upsert keyed on code. Booleans are written as 1 or 0, and names go in as
                // N-prefixed literals so Arabic text keeps its characters.
                DatabaseHelper.ExecuteTransaction($"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}",
                    $@"INSERT INTO {TABLE_NAME} 
                    (code, aname, ename, start_date, end_date, total_days, holiday_year, is_recurring, applies_to_all)
                    VALUES (
                        {item.Code}, 
                        N'{DatabaseHelper.SafeString(item.ArabicName)}', 
                        N'{DatabaseHelper.SafeString(item.EnglishName)}',
                        {DateToSql(item.StartDate)}, {DateToSql(item.EndDate)},
                        {item.TotalDays}, {item.HolidayYear},
                        {(item.IsRecurring != false ? 1 : 0)}, {(item.AppliesToAll != false ? 1 : 0)}
                    )");

                // Uses the same member names and date format as GetExistingRecord, so the old and
                // new snapshots handed to TrackUpdate can be compared field by field.
                dynamic newData = BuildSync(item);

                if (_syncService != null)
                {
                    if (!isNew)
                        _syncService.TrackUpdate(TABLE_NAME, item.Code, oldRecord, newData);
                    else
                        _syncService.TrackInsert(TABLE_NAME, item.Code, newData);
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح" : "Saved successfully", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Builds an anonymous object whose members match the column names. Dates are yyyy-MM-dd
        /// strings and flags are bool values.
        /// </summary>
        private object BuildSync(PublicHolidayItem i)
        { return new { code = i.Code, aname = i.ArabicName, ename = i.EnglishName, start_date = i.StartDate.ToString("yyyy-MM-dd"), end_date = i.EndDate.ToString("yyyy-MM-dd"), total_days = i.TotalDays, holiday_year = i.HolidayYear, is_recurring = i.IsRecurring, applies_to_all = i.AppliesToAll }; }

        /// <summary>
        /// Returns the stored row for the item's code as an anonymous snapshot, or null when no row
        /// exists or the query throws. Defaults mirror LoadData, except that a null year becomes 0
        /// and names are not trimmed.
        /// </summary>
        private object GetExistingRecord(PublicHolidayItem item)
        {
            try
            {
                var table = DatabaseHelper.ExecuteQuery($@"SELECT code, aname, ename, start_date, end_date,
                    total_days, holiday_year, is_recurring, applies_to_all
                    FROM {TABLE_NAME} WHERE code = {item.Code}");
                if (table.Rows.Count > 0)
                {
                    var row = table.Rows[0];
                    return new
                    {
                        code = Convert.ToInt32(row["code"]),
                        aname = row["aname"]?.ToString() ?? "",
                        ename = row["ename"]?.ToString() ?? "",
                        start_date = FormatDate(row["start_date"]),
                        end_date = FormatDate(row["end_date"]),
                        total_days = row["total_days"] != DBNull.Value ? Convert.ToInt32(row["total_days"]) : 1,
                        holiday_year = row["holiday_year"] != DBNull.Value ? Convert.ToInt32(row["holiday_year"]) : 0,
                        is_recurring = row["is_recurring"] != DBNull.Value && Convert.ToBoolean(row["is_recurring"]),
                        applies_to_all = row["applies_to_all"] == DBNull.Value || Convert.ToBoolean(row["applies_to_all"])
                    };
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Code 0 is skipped. After confirmation, a code with no stored row, such as the unsaved
        /// blank row, only shows a message. A real delete is tracked with the prior snapshot, then
        /// LoadData rebuilds the list and re-adds the blank row.
        /// </summary>
        private void DeleteItem(PublicHolidayItem item)
        {
            if (item.Code == 0) return;
            if (msk_ask.Show(_language == 0 ? "هل تريد حذف هذه العطلة؟" : "Do you want to delete this holiday?"))
            {
                try
                {
                    var oldRecord = GetExistingRecord(item);
                    if (oldRecord == null) { msgs.Show(_language == 0 ? "السجل غير موجود" : "Record not found"); return; }
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}");
                    _syncService?.TrackDelete(TABLE_NAME, item.Code, oldRecord);
                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        // ==================== AUTO SELECT ====================

        private void DgItems_BeginningEdit(object s, DataGridBeginningEditEventArgs e)
        {
            // BeginningEdit fires before the cell has switched to its editing element. The
            // focus-and-select step is therefore queued at Input priority so it runs after the
            // switch.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var cell = dgItems.CurrentCell;
                if (cell.Column != null && cell.Item != null)
                {
                    var content = cell.Column.GetCellContent(cell.Item);
                    if (content != null)
                    {
                        // Searches depth-first from the parent of the cell content and acts on the
                        // first TextBox found.
                        var tb = FindVisualChild<TextBox>(content.Parent);
                        if (tb != null)
                        {
                            tb.Focus();
                            tb.SelectAll();
                        }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void DgItems_PreparingCellForEdit(object s, DataGridPreparingCellForEditEventArgs e)
        {
            // تأجيل إضافي للتأكد من أن الـ TextBox اتعمله render
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only a TextBox editing element is handled here. Other editing elements rely on
                // the tree search in DgItems_BeginningEdit.
                if (e.EditingElement is TextBox tb)
                {
                    tb.Focus();
                    tb.SelectAll();
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Depth-first search in child order that returns the first match, or null when p is null
        /// or nothing matches.
        /// </summary>
        private T FindVisualChild<T>(System.Windows.DependencyObject p) where T : System.Windows.DependencyObject
        {
            if (p == null) return null;
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(p); i++)
            {
                var c = System.Windows.Media.VisualTreeHelper.GetChild(p, i);
                if (c is T tb) return tb;
                var found = FindVisualChild<T>(c);
                if (found != null) return found;
            }
            return null;
        }

        // ==================== EVENTS ====================

        private void Page_Loaded(object s, RoutedEventArgs e)
        {
            // Background priority lets pending layout finish so rows exist before selection. The
            // last item, normally the blank row, is selected, scrolled into view, and opened for
            // editing at its first editable column.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_items.Count > 0)
                {
                    dgItems.SelectedItem = _items[_items.Count - 1];
                    dgItems.ScrollIntoView(dgItems.SelectedItem);

                    int editableCol = FindFirstEditableColumn();
                    if (editableCol >= 0)
                    {
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[editableCol]);
                        dgItems.BeginEdit();
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns the index in the Columns collection of the first visible, non-read-only column,
        /// or -1 if there is none.
        /// </summary>
        private int FindFirstEditableColumn()
        {
            for (int i = 0; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return i;
            return -1;
        }

        private void DgItems_MouseDoubleClick(object s, MouseButtonEventArgs e)
        {
            // Double-clicking opens edit mode only when a current cell is set.
            if (dgItems.CurrentCell.Column != null)
                dgItems.BeginEdit();
        }

        private void DgItems_CellEditEnding(object s, DataGridCellEditEndingEventArgs e)
        {
            // Without edit permission a commit is cancelled, which keeps the cell in edit mode and
            // saves nothing.
            if (e.EditAction == DataGridEditAction.Commit && !Services.PermissionGate.CanEdit("attendance")) { e.Cancel = true; return; }
            if (e.EditAction == DataGridEditAction.Commit)
            {
                // When CellEditEnding fires, the edited value has not yet been pushed into the
                // bound item. Deferring to Background priority lets SaveItem read the new value.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Row.Item is PublicHolidayItem item)
                    {
                        // Copying goes one way only: an Arabic name fills an empty English name,
                        // never the reverse.
                        if (!string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                            item.EnglishName = item.ArabicName;

                        SaveItem(item);

                        int itemIndex = _items.IndexOf(item);
                        // A new blank row is added only when the edited row is the last one, the
                        // edited column has no editable column after it, and the row has a name.
                        // Editing earlier columns of the last row adds nothing.
                        if (itemIndex == _items.Count - 1 && IsLastColumn(e.Column))
                        {
                            if (!string.IsNullOrWhiteSpace(item.ArabicName) || !string.IsNullOrWhiteSpace(item.EnglishName))
                                AddEmptyRow();
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Returns true when no visible editable column follows col. If col is not in the grid,
        /// IndexOf gives -1 and the scan starts at column 0.
        /// </summary>
        private bool IsLastColumn(DataGridColumn col)
        {
            for (int i = dgItems.Columns.IndexOf(col) + 1; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible) return false;
            return true;
        }

        private void DgItems_PreviewKeyDown(object s, KeyEventArgs e)
        {
            // Shift+Delete deletes the current row. A failed cast or any delete error is
            // swallowed, and the key is then left unhandled.
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                try { DeleteItem((PublicHolidayItem)dgItems.CurrentCell.Item); e.Handled = true; } catch { }
                return;
            }

            if (e.Key != Key.Enter) return;
            e.Handled = true;

            var cell = dgItems.CurrentCell;
            if (cell.Column == null) return;

            // Committing the cell and then the row raises CellEditEnding, which queues the save
            // before the cursor moves.
            dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
            dgItems.CommitEdit(DataGridEditingUnit.Row, true);

            int rowIndex = dgItems.Items.IndexOf(dgItems.CurrentItem);
            int curCol = dgItems.Columns.IndexOf(cell.Column);

            int nextCol = -1;
            for (int i = curCol + 1; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible) { nextCol = i; break; }

            // Editing moves to the next editable column in the same row. Otherwise it moves to the
            // first editable column of the next row; on the last row the cursor stays put.
            if (nextCol >= 0)
            {
                dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[rowIndex], dgItems.Columns[nextCol]);
                dgItems.BeginEdit();
            }
            else
            {
                int newRow = rowIndex + 1;
                if (newRow < dgItems.Items.Count)
                {
                    int firstEditable = FindFirstEditableColumn();
                    if (firstEditable >= 0)
                    {
                        dgItems.SelectedIndex = newRow;
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[newRow], dgItems.Columns[firstEditable]);
                        dgItems.ScrollIntoView(dgItems.Items[newRow]);
                        // BeginEdit is queued so the new current cell and the scroll take effect
                        // before editing starts.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            dgItems.BeginEdit();
                        }), System.Windows.Threading.DispatcherPriority.Input);
                    }
                }
            }
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Adds no row itself. It jumps to the existing last row, normally the blank entry row,
            // and queues edit mode at its first editable column.
            if (_items.Count > 0)
            {
                dgItems.SelectedItem = _items[_items.Count - 1];
                dgItems.ScrollIntoView(dgItems.SelectedItem);
                dgItems.Focus();

                int editableCol = FindFirstEditableColumn();
                if (editableCol >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[editableCol]);
                }
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    dgItems.BeginEdit();
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        // ==================== PRINT ====================

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Fills shared static App fields that the preview window reads. Any exception is
            // swallowed, so a failed print shows nothing to the user.
            try
            {
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // Resets report column settings so values from an earlier report do not carry
                // over.
                for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) { App.rep_cols_h[i] = 0; }
                App.doc_orin = "1";

                // The seven widths add up to 2+5+5+3+3+1+1 = 20, so the correction below leaves
                // column 3 unchanged. If they summed to 22, column 3 would become 20 - (22 - 5) =
                // 3.
                int totalWidth = 20;
                App.rep_cols_w[1] = 2;
                App.rep_cols_w[2] = 5;
                App.rep_cols_w[3] = 5;
                App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 3;
                App.rep_cols_w[6] = 1;
                App.rep_cols_w[7] = 1;

                double usedWidth = 0;
                for (int i = 1; i <= 7; i++) { usedWidth += App.rep_cols_w[i]; }
                if (usedWidth != totalWidth) { App.rep_cols_w[3] = totalWidth - (usedWidth - App.rep_cols_w[3]); }

                // Headers come from the grid as set by ApplyLanguage, so the report follows the UI
                // language. The casts require these exact column types.
                App.rep_cols[1] = ((DataGridTextColumn)colCode).Header?.ToString() ?? "";
                App.rep_cols[2] = ((DataGridTextColumn)colArabicName).Header?.ToString() ?? "";
                App.rep_cols[3] = ((DataGridTextColumn)colEnglishName).Header?.ToString() ?? "";
                App.rep_cols[4] = ((DataGridTemplateColumn)colStartDate).Header?.ToString() ?? "";
                App.rep_cols[5] = ((DataGridTemplateColumn)colEndDate).Header?.ToString() ?? "";
                App.rep_cols[6] = ((DataGridTextColumn)colTotalDays).Header?.ToString() ?? "";
                App.rep_cols[7] = ((DataGridTextColumn)colYear).Header?.ToString() ?? "";

                // Every data, signature and last array is reallocated with one slot more than the
                // item count, so stale rows from a previous report are dropped.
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
                    // Copying stops at the first row with no name, normally the trailing blank
                    // row; rows after any earlier nameless row are not copied.
                    if (string.IsNullOrWhiteSpace(_items[i].ArabicName) && string.IsNullOrWhiteSpace(_items[i].EnglishName))
                        break;

                    App.data1[i] = _items[i].Code.ToString();
                    App.data2[i] = _items[i].ArabicName?.Trim() ?? "";
                    App.data3[i] = _items[i].EnglishName?.Trim() ?? "";
                    App.data4[i] = _items[i].StartDate.ToString("yyyy-MM-dd");
                    App.data5[i] = _items[i].EndDate.ToString("yyyy-MM-dd");
                    App.data6[i] = _items[i].TotalDays.ToString();
                    App.data7[i] = _items[i].HolidayYear.ToString();
                }

                // Columns 8 to 26 get zero width, leaving only the seven filled columns with a
                // width.
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.ReportName = txtPageTitle.Text;

                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch { }
        }

        // ==================== OTHER EVENTS ====================

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var helpWindow = new Work_Hub.Windows.PublicHolidaysHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            // The help dialog is owned by the window that hosts this page.
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }
        /// <summary>
        /// Collapsing only hides the page; its rows and edit state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page asks that window to close it. Otherwise it removes
            // itself by clearing its ContentControl host.
            if (Window.GetWindow(this) is desktop mainWindow)
                mainWindow.CloseCurrentPage();
            else if (Parent is ContentControl cc)
                cc.Content = null;
        }

        private void UpdateRecordsCount()
        {
            // The subtraction excludes the trailing blank row, e.g. 5 holidays plus the blank row
            // gives 6 items and a count of 5.
            int count = _items.Count > 0 ? _items.Count - 1 : 0;
            txtRecordsCount.Text = _language == 0 ? $"{count} عطلة" : $"{count} holidays";
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored so that the status text and the green or red indicator
            // are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps brushes in the page's own Resources for each theme. Items.Refresh then regenerates
        /// the rows from the collection.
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
        /// Parses a hex color and returns a new brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Language 0 switches the whole page to right-to-left. The column headers set here are
            // also what BtnPrint_Click sends to the report.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "العطل الرسمية";
                txtPageSubtitle.Text = "إدارة العطل والإجازات الرسمية";
                lblGridTitle.Text = "قائمة العطل الرسمية";
                txtNewBtn.Text = "جديد";
                txtPrintBtn.Text = "طباعة";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 اضغط على خلية التاريخ للتعديل باستخدام التقويم";

                colCode.Header = "الكود"; colArabicName.Header = "الاسم العربي"; colEnglishName.Header = "الاسم الإنجليزي";
                colStartDate.Header = "من تاريخ"; colEndDate.Header = "إلى تاريخ"; colTotalDays.Header = "عدد الأيام";
                colYear.Header = "السنة"; colRecurring.Header = "سنوي ♻️"; colAppliesToAll.Header = "الكل ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Public Holidays";
                txtPageSubtitle.Text = "Manage public holidays and official vacations";
                lblGridTitle.Text = "Public Holidays List";
                txtNewBtn.Text = "New";
                txtPrintBtn.Text = "Print";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 Click on the date cell to edit using the calendar";

                colCode.Header = "Code"; colArabicName.Header = "Arabic Name"; colEnglishName.Header = "English Name";
                colStartDate.Header = "Start Date"; colEndDate.Header = "End Date"; colTotalDays.Header = "Days";
                colYear.Header = "Year"; colRecurring.Header = "Recurring ♻️"; colAppliesToAll.Header = "All ✓";
            }
        }
    }
}
