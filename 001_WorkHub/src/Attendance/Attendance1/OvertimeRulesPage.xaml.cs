/*
 * Shows the rows of the overtime_rules table in an editable WPF grid and writes each committed row
 * edit straight back to the database. When a connection string is present, it also records
 * inserts, updates and deletes through a SyncService. The constructor runs the permission check,
 * loads the data, binds the grid and attaches the edit handlers, in that order. After a load, the
 * grid always ends with a blank row that already holds the next free code. Committing a cell saves
 * the row, and committing the last editable cell of that trailing row appends a new blank row.
 * Printing copies the rows into static App report fields and then opens a preview window.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Data;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance1
{
    public partial class OvertimeRulesPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Grid source. After a load, its last entry is the blank row from AddEmptyRow, which
        /// UpdateRecordsCount leaves out of the count.
        /// </summary>
        private ObservableCollection<OvertimeRuleItem> _items = new();
        /// <summary>
        /// Used by save, delete and sync tracking. LoadData and GetNextCode write the table name
        /// out literally instead.
        /// </summary>
        private const string TABLE_NAME = "overtime_rules";

        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or the service constructor throws. Every tracking
        /// call checks for null first, so database writes still happen without tracking.
        /// </summary>
        private SyncService? _syncService;

        public OvertimeRulesPage()
        {
            InitializeComponent();

            // The delete column is added before the permission check, so the grid has it even when
            // the constructor returns early.
            DeleteGuard.AddDeleteColumn(dgItems, o => { if (o is OvertimeRuleItem it) DeleteItem(it); });

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When access is refused, the constructor stops here. No data is loaded, the grid is
            // not bound and no edit handlers are attached.
            if (!PermissionGate.RequireAccess(this, "attendance", true)) return;

            // Any exception from creating the service is swallowed on purpose, and the page simply
            // works without sync tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();

            dgItems.ItemsSource = _items;
            // Page_Loaded puts the user straight into editing the trailing blank row. The second
            // handler reapplies button permissions on every Loaded event.
            Loaded += Page_Loaded;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "attendance");

            // Both handlers focus the cell's TextBox and select its text, so typing replaces the
            // old value.
            dgItems.BeginningEdit += DgItems_BeginningEdit;
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;
        }

        #region Data

        private void LoadData()
        {
            // The list is cleared first, so a reload after a delete does not duplicate rows.
            _items.Clear();
            try
            {
                // Rows come back ordered by code. The blank row appended afterwards has
                // MAX(code)+1, so it stays at the bottom.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"SELECT code, aname, ename, ot_type, multiplier, 
                               max_daily_hours, max_monthly_hours, requires_approval
                               FROM overtime_rules ORDER BY code");
                
                foreach (DataRow row in dt.Rows)
                {
                    // Null columns default to multiplier 1.5, zero hour limits and approval
                    // required. GetExistingRecord uses the same defaults, so old and new sync
                    // snapshots match on these fields.
                    _items.Add(new OvertimeRuleItem
                    {
                        Code = Convert.ToInt32(row["code"]),
                        ArabicName = row["aname"]?.ToString()?.Trim() ?? "",
                        EnglishName = row["ename"]?.ToString()?.Trim() ?? "",
                        OtType = row["ot_type"]?.ToString()?.Trim() ?? "",
                        Multiplier = row["multiplier"] != DBNull.Value ? Convert.ToDouble(row["multiplier"]) : 1.5,
                        MaxDailyHours = row["max_daily_hours"] != DBNull.Value ? Convert.ToDouble(row["max_daily_hours"]) : 0,
                        MaxMonthlyHours = row["max_monthly_hours"] != DBNull.Value ? Convert.ToDouble(row["max_monthly_hours"]) : 0,
                        RequiresApproval = row["requires_approval"] == DBNull.Value ? true : Convert.ToBoolean(row["requires_approval"])
                    });
                }
                // The blank row is added only when the query and loop succeed. On an exception,
                // the catch shows the message and no blank row is appended.
                AddEmptyRow();
                // Called after AddEmptyRow, because the count subtracts the blank row.
                UpdateRecordsCount();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void AddEmptyRow()
        {
            // The code is assigned now, so the row is saved under that key once it gets a name.
            _items.Add(new OvertimeRuleItem { Code = GetNextCode() });
        }

        private int GetNextCode()
        {
            // Reads the database, not _items. For example, stored codes 1, 2 and 5 give 6, and an
            // empty table gives 0+1=1. If the query fails, 1 is returned.
            try { return DatabaseHelper.ExecuteScalar<int>($"SELECT ISNULL(MAX(code), 0) + 1 FROM overtime_rules"); }
            catch { return 1; }
        }

        private void SaveItem(OvertimeRuleItem item)
        {
            // A row with neither name is never written. Editing only the type or the numbers of
            // the blank row therefore saves nothing.
            if (string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName)) return;

            try
            {
                // The stored row is read before it is replaced. Its presence decides update versus
                // insert tracking, and it supplies the old values.
                var oldRow = GetExistingRecord(item);
                bool isUpdate = oldRow != null;

                // Deletes then inserts the same code, so one method covers both new and changed
                // rows. FormattableString.Invariant formats the doubles with a '.' decimal point
                // whatever the UI culture, so 1.5 is written as 1.5 and not 1,5.
                DatabaseHelper.ExecuteTransaction($"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}",
                    FormattableString.Invariant($@"INSERT INTO {TABLE_NAME} 
                    (code, aname, ename, ot_type, multiplier, max_daily_hours, max_monthly_hours, requires_approval)
                    VALUES (
                        {item.Code}, 
                        N'{DatabaseHelper.SafeString(item.ArabicName)}', 
                        N'{DatabaseHelper.SafeString(item.EnglishName)}',
                        N'{DatabaseHelper.SafeString(item.OtType)}',
                        {item.Multiplier}, {item.MaxDailyHours}, {item.MaxMonthlyHours},
                        {(item.RequiresApproval ? 1 : 0)}
                    )"));

                // The new snapshot is built from the item as saved, in the same shape as the old
                // snapshot.
                var newRow = BuildSync(item);

                if (_syncService != null)
                {
                    // An existing row is tracked as an update with before and after values, and a
                    // new code is tracked as an insert.
                    if (isUpdate)
                        _syncService.TrackUpdate(TABLE_NAME, item.Code, oldRow, newRow);
                    else
                        _syncService.TrackInsert(TABLE_NAME, item.Code, newRow);
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح" : "Saved successfully", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The property names match those in GetExistingRecord, so the old and new sync objects
        /// describe the same fields.
        /// </summary>
        private object BuildSync(OvertimeRuleItem i) => new
        {
            Code = i.Code,
            ArabicName = i.ArabicName,
            EnglishName = i.EnglishName,
            OtType = i.OtType,
            Multiplier = i.Multiplier,
            MaxDailyHours = i.MaxDailyHours,
            MaxMonthlyHours = i.MaxMonthlyHours,
            RequiresApproval = i.RequiresApproval
        };

        /// <summary>
        /// Returns null both when no row has the code and when the query throws. SaveItem then
        /// treats the save as an insert, and DeleteItem reports the record as not found.
        /// </summary>
        private object? GetExistingRecord(OvertimeRuleItem item)
        {
            try
            {
                DataTable dt = DatabaseHelper.ExecuteQuery($@"SELECT code, aname, ename, ot_type, multiplier,
                    max_daily_hours, max_monthly_hours, requires_approval
                    FROM {TABLE_NAME} WHERE code = {item.Code}");
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    return new
                    {
                        Code = Convert.ToInt32(row["code"]),
                        ArabicName = row["aname"]?.ToString() ?? "",
                        EnglishName = row["ename"]?.ToString() ?? "",
                        OtType = row["ot_type"]?.ToString() ?? "",
                        Multiplier = row["multiplier"] != DBNull.Value ? Convert.ToDouble(row["multiplier"]) : 1.5,
                        MaxDailyHours = row["max_daily_hours"] != DBNull.Value ? Convert.ToDouble(row["max_daily_hours"]) : 0,
                        MaxMonthlyHours = row["max_monthly_hours"] != DBNull.Value ? Convert.ToDouble(row["max_monthly_hours"]) : 0,
                        RequiresApproval = row["requires_approval"] == DBNull.Value ? true : Convert.ToBoolean(row["requires_approval"])
                    };
                }
            }
            catch { }
            return null;
        }

        private void DeleteItem(OvertimeRuleItem item)
        {
            // Items with code 0 are ignored.
            if (item.Code == 0) return;

            // منع حذف قاعدة مستخدمة في أي سجل
            if (!DeleteGuard.CanDelete(TABLE_NAME, item.Code, item.OtType)) return;
            
            // Nothing is deleted unless the user confirms the dialog.
            if (msk_ask.Show(_language == 0 ? "هل تريد حذف هذه القاعدة؟" : "Do you want to delete this rule?"))
            {
                try
                {
                    // The row is read again from the database. The unsaved blank row has no stored
                    // record, so deleting it only shows the not-found message.
                    var oldRow = GetExistingRecord(item);
                    if (oldRow == null)
                    {
                        msgs.Show(_language == 0 ? "السجل غير موجود" : "Record not found");
                        return;
                    }

                    // A single statement, not a transaction. The snapshot read just before it is
                    // what gets tracked.
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}");

                    _syncService?.TrackDelete(TABLE_NAME, item.Code, oldRow);

                    // The reload rebuilds the whole list, including a fresh blank row whose code
                    // comes from the new MAX.
                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        #endregion

        #region DataGrid Handlers

        /// <summary>
        /// The focus work is queued at Input priority, so it runs after the edit has started and
        /// the editing template exists to search.
        /// </summary>
        private void DgItems_BeginningEdit(object? s, DataGridBeginningEditEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                var ci = dgItems.CurrentCell;
                if (ci.Column != null && ci.Item != null)
                {
                    var fe = ci.Column.GetCellContent(ci.Item);
                    if (fe != null)
                    {
                        // Searches downward from the content's parent, because the TextBox may be
                        // the content itself or sit inside it.
                        var tb = FVC<TextBox>(fe.Parent);
                        if (tb != null) { tb.Focus(); tb.SelectAll(); }
                    }
                }
            }, DispatcherPriority.Input);
        }

        private void DgItems_PreparingCellForEdit(object? s, DataGridPreparingCellForEditEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // EditingElement is the element the column created for editing. When it is a
                // TextBox, its text is selected so typing overwrites the value.
                if (e.EditingElement is TextBox tb) { tb.Focus(); tb.SelectAll(); }
            }, DispatcherPriority.Input);
        }

        /// <summary>
        /// Depth-first search. Each child is tested before its own children are searched, and the
        /// first match is returned. Null input or no match gives null.
        /// </summary>
        private T? FVC<T>(DependencyObject? p) where T : DependencyObject
        {
            if (p == null) return null;
            int c = VisualTreeHelper.GetChildrenCount(p);
            for (int i = 0; i < c; i++)
            {
                var ch = VisualTreeHelper.GetChild(p, i);
                if (ch is T t) return t;
                var r = FVC<T>(ch);
                if (r != null) return r;
            }
            return null;
        }

        private void Page_Loaded(object s, RoutedEventArgs e)
        {
            // Background priority lets layout finish, so the rows exist before selecting,
            // scrolling and starting the edit.
            Dispatcher.BeginInvoke(() =>
            {
                if (_items.Count > 0)
                {
                    // The last item is normally the blank row added by LoadData.
                    dgItems.SelectedItem = _items[^1];
                    dgItems.ScrollIntoView(dgItems.SelectedItem);
                    int col = FirstEditableColumn();
                    if (col >= 0)
                    {
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[col]);
                        dgItems.BeginEdit();
                    }
                }
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns -1 when every column is read-only or hidden. Callers then skip starting an edit.
        /// </summary>
        private int FirstEditableColumn()
        {
            for (int i = 0; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible) return i;
            return -1;
        }

        private void DgItems_MouseDoubleClick(object s, MouseButtonEventArgs e)
        {
            // Edit starts only when a current cell exists. Clicking outside the columns does
            // nothing.
            if (dgItems.CurrentCell.Column != null) dgItems.BeginEdit();
        }

        /// <summary>
        /// Without edit permission, a commit is cancelled before anything is saved. Cancelled edits
        /// fall through to the next check and return.
        /// </summary>
        private void DgItems_CellEditEnding(object? s, DataGridCellEditEndingEventArgs e)
        {
            // منع التعديل بدون صلاحيات
            if (e.EditAction == DataGridEditAction.Commit && !PermissionGate.CanEdit("attendance")) { e.Cancel = true; return; }

            if (e.EditAction != DataGridEditAction.Commit) return;

            // CellEditEnding fires before the edited value reaches the item. Deferring to
            // Background priority lets the binding update the item first, so SaveItem sees the new
            // value.
            Dispatcher.InvokeAsync(() =>
            {
                if (e.Row.Item is OvertimeRuleItem item)
                {
                    // An empty English name takes the Arabic one, so entering only the Arabic name
                    // stores that text in both columns.
                    if (!string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                        item.EnglishName = item.ArabicName;

                    SaveItem(item);

                    // A new blank row is added only after the last row's last editable visible
                    // column is committed with a name. SaveItem has already stored that code, so
                    // GetNextCode returns the next one: saving code 7 produces a blank row with
                    // code 8.
                    if (_items.IndexOf(item) == _items.Count - 1 && IsLastEditableColumn(e.Column))
                        if (!string.IsNullOrWhiteSpace(item.ArabicName) || !string.IsNullOrWhiteSpace(item.EnglishName))
                            AddEmptyRow();
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns true when no editable visible column lies to the right of col, which includes
        /// col being the last column.
        /// </summary>
        private bool IsLastEditableColumn(DataGridColumn col)
        {
            for (int i = dgItems.Columns.IndexOf(col) + 1; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible) return false;
            return true;
        }

        private void DgItems_PreviewKeyDown(object s, KeyEventArgs e)
        {
            // Shift+Delete deletes the current row. The cast sits inside the try, so a current
            // item that is not an OvertimeRuleItem is silently ignored.
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                try { DeleteItem((OvertimeRuleItem)dgItems.CurrentCell.Item); e.Handled = true; } catch { }
            }
            else if (e.Key == Key.Enter)
            {
                // Enter is marked handled, so the grid's own Enter handling, which moves down a
                // row, does not run.
                e.Handled = true;
                var ci = dgItems.CurrentCell;
                if (ci.Column == null) return;

                // Committing the cell and then the row raises CellEditEnding, which queues the
                // save before the focus moves.
                dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);

                int ri = dgItems.Items.IndexOf(dgItems.CurrentItem);
                int ci2 = dgItems.Columns.IndexOf(ci.Column);
                int nc = -1;
                // Finds the next column to the right that is editable and visible. nc stays -1
                // when none exists.
                for (int i = ci2 + 1; i < dgItems.Columns.Count; i++)
                    if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible) { nc = i; break; }

                if (nc >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[ri], dgItems.Columns[nc]);
                    dgItems.BeginEdit();
                }
                else
                {
                    // Past the last editable column, the first editable column of the next row is
                    // used. On the last row, nothing moves.
                    int nr = ri + 1;
                    if (nr < dgItems.Items.Count)
                    {
                        int fc = FirstEditableColumn();
                        if (fc >= 0)
                        {
                            dgItems.SelectedIndex = nr;
                            dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[nr], dgItems.Columns[fc]);
                            dgItems.ScrollIntoView(dgItems.Items[nr]);
                            // BeginEdit is deferred, so the new selection and scroll settle before
                            // the editor opens.
                            Dispatcher.BeginInvoke(() => dgItems.BeginEdit(), DispatcherPriority.Input);
                        }
                    }
                }
            }
        }

        #endregion

        #region Buttons

        /// <summary>
        /// Does not create a row. It jumps to the existing last, usually blank, row and starts
        /// editing its first editable column.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e) { if (_items.Count > 0) { dgItems.SelectedItem = _items[^1]; dgItems.ScrollIntoView(dgItems.SelectedItem); dgItems.Focus(); int c = FirstEditableColumn(); if (c >= 0) dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[c]); Dispatcher.BeginInvoke(() => dgItems.BeginEdit(), DispatcherPriority.Input); } }

        /// <summary>
        /// The report reads its headers, widths and data from static App fields, so all of them are
        /// reset before the preview opens.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Clears widths, headers and column settings from any earlier report before
                // filling them for this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                
                App.doc_orin = "1";
                // Column widths should sum to td. Here 2+5+5+3+2+2+1 = 20, so no change is made.
                // If they summed to 18, column 3 would grow from 5 to 7.
                double td = 20;
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 1;
                double sum = 0;
                for (int i = 1; i <= 7; i++) sum += App.rep_cols_w[i];
                if (sum != td) App.rep_cols_w[3] = App.rep_cols_w[3] + (int)(td - sum);
                
                // Headers are taken from the grid columns, so the printout follows the language
                // chosen in ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colArabicName.Header?.ToString() ?? "";
                App.rep_cols[3] = colEnglishName.Header?.ToString() ?? "";
                App.rep_cols[4] = colOtType.Header?.ToString() ?? "";
                App.rep_cols[5] = colMultiplier.Header?.ToString() ?? "";
                App.rep_cols[6] = colMaxDaily.Header?.ToString() ?? "";
                App.rep_cols[7] = colMaxMonthly.Header?.ToString() ?? "";
                
                // Every data array gets the same length, one more than the number of items.
                int rows = _items.Count + 1;
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows]; App.data4 = new string[rows];
                App.data5 = new string[rows]; App.data6 = new string[rows]; App.data7 = new string[rows]; App.data8 = new string[rows];
                App.data9 = new string[rows]; App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows]; App.data16 = new string[rows];
                App.data17 = new string[rows]; App.data18 = new string[rows]; App.data19 = new string[rows]; App.data20 = new string[rows];
                App.data21 = new string[rows]; App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows]; App.datasignature3 = new string[rows];
                App.datasignature4 = new string[rows]; App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows]; App.datasignature9 = new string[rows];
                App.datasignature10 = new string[rows]; App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows]; App.datalast4 = new string[rows];
                App.datalast5 = new string[rows]; App.datalast6 = new string[rows]; App.datalast7 = new string[rows]; App.datalast8 = new string[rows];
                App.datalast9 = new string[rows]; App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows]; App.data_Fore_color = new System.Drawing.Color[rows];
                
                for (int i = 0; i < _items.Count; i++)
                {
                    // The loop stops at the first item with neither name, which is normally the
                    // trailing blank row, so that row is not printed.
                    if (string.IsNullOrWhiteSpace(_items[i].ArabicName) && string.IsNullOrWhiteSpace(_items[i].EnglishName)) break;
                    App.data1[i] = _items[i].Code.ToString();
                    App.data2[i] = _items[i].ArabicName?.Trim() ?? "";
                    App.data3[i] = _items[i].EnglishName?.Trim() ?? "";
                    App.data4[i] = _items[i].OtType;
                    // N2 prints 1.5 as "1.50", and N1 prints hours with one decimal, both in the
                    // current culture's number format.
                    App.data5[i] = _items[i].Multiplier.ToString("N2");
                    App.data6[i] = _items[i].MaxDailyHours.ToString("N1");
                    App.data7[i] = _items[i].MaxMonthlyHours.ToString("N1");
                }
                // Columns 8 to 26 are cleared, because only the first seven carry data.
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                
                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { }
        }
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window opens in the page's language and theme, modally over the window that
            // hosts the page.
            var help = new Windows.OvertimeRulesHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        /// <summary>
        /// Only hides the page. Its data and state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        /// <summary>
        /// Asks the hosting desktop window to close the page. Otherwise it clears the parent
        /// ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

        #endregion

        #region Helpers

        private void UpdateRecordsCount()
        {
            // One is subtracted for the blank row, so 5 items show as 4 rules. An empty list shows
            // 0.
            int c = _items.Count > 0 ? _items.Count - 1 : 0;
            txtRecordsCount.Text = _language == 0 ? $"{c} قاعدة" : $"{c} rules";
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failed toast is ignored, so the status text and indicator are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the brushes stored in the page's Resources by key, then refreshes the grid items
        /// so the rows are regenerated.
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
        /// Parses the hex string on every call and returns a new brush each time.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Language 0 gives Arabic text with right-to-left layout, and any other value gives
            // English with left-to-right layout.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "قواعد العمل الإضافي";
                txtPageSubtitle.Text = "إدارة أنواع ومعدلات العمل الإضافي";
                lblGridTitle.Text = "قائمة قواعد العمل الإضافي";
                txtNewBtn.Text = "جديد"; txtPrintBtn.Text = "طباعة";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 المضاعف 1.50 = ساعة ونصف عن كل ساعة إضافية";
                colCode.Header = "الكود";
                colArabicName.Header = "الاسم العربي";
                colEnglishName.Header = "الاسم الإنجليزي";
                colOtType.Header = "النوع";
                colMultiplier.Header = "المضاعف";
                colMaxDaily.Header = "أقصى يومي (س)";
                colMaxMonthly.Header = "أقصى شهري (س)";
                colRequiresApproval.Header = "يحتاج موافقة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Overtime Rules";
                txtPageSubtitle.Text = "Manage overtime types and rates";
                lblGridTitle.Text = "Overtime Rules List";
                txtNewBtn.Text = "New"; txtPrintBtn.Text = "Print";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 Multiplier 1.50 = 1.5 hours pay per overtime hour";
                colCode.Header = "Code";
                colArabicName.Header = "Arabic Name";
                colEnglishName.Header = "English Name";
                colOtType.Header = "OT Type";
                colMultiplier.Header = "Multiplier";
                colMaxDaily.Header = "Max Daily (h)";
                colMaxMonthly.Header = "Max Monthly (h)";
                colRequiresApproval.Header = "Needs Approval";
            }
        }

        #endregion
    }
}
