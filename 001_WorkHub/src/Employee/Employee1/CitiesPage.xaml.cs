/*
 * Shows the Cities table in an editable grid and writes each committed cell edit straight to the
 * database, recording it as an insert or update when a sync service exists. Rows are loaded into
 * _items, followed by one trailing blank row that carries the next free code. Filling a name in
 * that row and committing saves it. Finishing its last editable column appends a fresh blank row.
 * Tab and Ctrl+Space are handled by hand to move between editable cells and to delete rows. The
 * page also fills the shared App report buffers for printing, and sets brushes and Arabic or
 * English labels from the App settings read at construction.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Data;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee1
{
    public partial class CitiesPage : UserControl, IThemeable
    {
        #region Constants
        /// <summary>
        /// Used in every SQL statement, in the sync tracking calls, in the delete guard check, and
        /// as the English page title.
        /// </summary>
        private const string TABLE_NAME = "Cities";
        private const string PAGE_ICON = "🏙️";
        private const string HEADER_COLOR = "#8B5CF6";
        #endregion

        #region Private Fields
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Holds the loaded rows plus one trailing blank placeholder row added by AddEmptyRow.
        /// Record counting, printing and the Tab logic all expect that last row.
        /// </summary>
        private ObservableCollection<CityItem> _items = new ObservableCollection<CityItem>();
        private ObservableCollection<CountryComboItem> _countries = new ObservableCollection<CountryComboItem>();
        /// <summary>
        /// Stays null when there is no connection string or when construction throws, so every sync
        /// call below is guarded against null.
        /// </summary>
        private Work_Hub.Services.SyncService _syncService;
        #endregion

        #region Constructor
        public CitiesPage()
        {
            InitializeComponent();

            // The callback ignores any row object that is not a CityItem and sends city rows to
            // DeleteItem, which applies its own code, guard and confirmation checks.
            Helpers.DeleteGuard.AddDeleteColumn(dgItems, o => { if (o is CityItem cci) DeleteItem(cci); });
            
            // Both settings are read once here. A language value of 0 selects Arabic text and
            // right-to-left layout throughout the page.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // فحص الصلاحية
            if (!Services.PermissionGate.RequireAccess(this, "employees", autoClose: true))
                return;

            // Reached only when access was granted. An early return above leaves the grid without
            // ItemsSource and without the edit handlers. Any failure while creating the sync
            // service is swallowed and leaves it null.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new Work_Hub.Services.SyncService(App.dbConns);
            }
            catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Countries are loaded before the rows so the country column already has its item list
            // when the city rows are bound.
            LoadCountries();
            LoadData();
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "employees");
            
            // ItemsSource points at the observable collection, so later Clear and Add calls in
            // LoadData and AddEmptyRow show up in the grid without rebinding.
            dgItems.ItemsSource = _items;
            Loaded += Page_Loaded;
            
            // Both handlers defer their focus work to Input priority, so the editing element
            // exists before it is looked up.
            dgItems.BeginningEdit += DgItems_BeginningEdit;
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;
        }
        #endregion

        #region Cell Click Edit

        /// <summary>
        /// تحديد النص بالكامل عند بدء التعديل
        /// </summary>
        private void DgItems_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // The current cell's content is searched from its parent down for the first TextBox.
            // That box gets focus and all its text is selected, so typing replaces the old value
            // instead of appending to it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var currentCell = dgItems.CurrentCell;
                if (currentCell.Column != null && currentCell.Item != null)
                {
                    var cellContent = currentCell.Column.GetCellContent(currentCell.Item);
                    if (cellContent != null)
                    {
                        var textBox = FindVisualChild<TextBox>(cellContent.Parent);
                        if (textBox != null)
                        {
                            textBox.Focus();
                            textBox.SelectAll();
                        }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Unlike BeginningEdit, these event args carry the actual editing element. A text box gets
        /// all its text selected, and a combo box opens its drop-down at once.
        /// </summary>
        private void DgItems_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.EditingElement is TextBox textBox)
                {
                    textBox.Focus();
                    textBox.SelectAll();
                }
                else if (e.EditingElement is ComboBox comboBox)
                {
                    comboBox.IsDropDownOpen = true;
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first descendant of type T. For a chain
        /// Border &gt; Grid &gt; TextBox it returns the TextBox. It returns null when parent is
        /// null or no match exists.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);

                if (child is T result) return result;

                var childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null) return childOfChild;
            }
            return null;
        }

        /// <summary>
        /// After loading, puts the user straight into the trailing placeholder row by selecting the
        /// last item and beginning an edit in the first editable column. The work is deferred to
        /// Loaded priority so rows and columns have been generated first.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_items.Count > 0)
                {
                    dgItems.SelectedItem = _items[_items.Count - 1];
                    dgItems.ScrollIntoView(dgItems.SelectedItem);
                    
                    int firstColumn = FindFirstEditableColumn();
                    if (firstColumn >= 0)
                    {
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[firstColumn]);
                        dgItems.BeginEdit();
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
        
        /// <summary>
        /// Returns the index of the first column that is visible and not read-only, or -1 if there
        /// is none. The Tab handler and IsLastEditableColumn repeat the same test inline.
        /// </summary>
        private int FindFirstEditableColumn()
        {
            for (int i = 0; i < dgItems.Columns.Count; i++)
            {
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return i;
            }
            return -1;
        }
        #endregion

        #region Data Loading
        /// <summary>
        /// Clears and refills the country list, picking the Arabic or English name by language. Any
        /// query failure is swallowed, which leaves the list empty or partly filled with no status
        /// message.
        /// </summary>
        private void LoadCountries()
        {
            _countries.Clear();
            try
            {
                var dt = DatabaseHelper.ExecuteQuery("SELECT code, aname, ename FROM Countries ORDER BY code");
                foreach (DataRow row in dt.Rows)
                {
                    _countries.Add(new CountryComboItem
                    {
                        Code = Convert.ToInt32(row["code"]),
                        DisplayName = _language == 0 ? (row["aname"]?.ToString()?.Trim() ?? "") : (row["ename"]?.ToString()?.Trim() ?? "")
                    });
                }
                // The combo column draws its choices from this collection and shows the localized
                // name through DisplayMemberPath.
                colCountry.ItemsSource = _countries;
                colCountry.DisplayMemberPath = "DisplayName";
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the whole list from the database in code order. ISNULL maps a missing country
        /// to 0, the same value the placeholder row uses.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                // On an exception the status shows the error message with the failure colour. In
                // that case no placeholder row is added and the record count is not refreshed.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, aname, ename, ISNULL(country_code, 0) as country_code FROM {TABLE_NAME} ORDER BY code");
                foreach (DataRow row in dt.Rows)
                {
                    _items.Add(new CityItem
                    {
                        Code = Convert.ToInt32(row["code"]),
                        ArabicName = row["aname"]?.ToString()?.Trim() ?? "",
                        EnglishName = row["ename"]?.ToString()?.Trim() ?? "",
                        CountryCode = Convert.ToInt32(row["country_code"])
                    });
                }
                
                // The placeholder is appended after all real rows so it is always the last item.
                // UpdateRecordsCount subtracts it and printing stops at it.
                AddEmptyRow();
                UpdateRecordsCount();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void AddEmptyRow()
        {
            // The placeholder takes the next free code, so saving it later inserts under that
            // number without any extra lookup.
            int nextCode = GetNextCode();
            _items.Add(new CityItem { Code = nextCode, ArabicName = "", EnglishName = "", CountryCode = 0 });
        }

        private int GetNextCode()
        {
            // Example: if the highest stored code is 12, this returns 13. For an empty table
            // ISNULL turns the missing maximum into 0, giving 1. Any query error also falls back
            // to 1.
            try { return DatabaseHelper.ExecuteScalar<int>($"SELECT ISNULL(MAX(code), 0) + 1 FROM {TABLE_NAME}"); }
            catch { return 1; }
        }
        #endregion

        #region CRUD Operations
        /// <summary>
        /// Writes one row by deleting any stored row with the same code and inserting the current
        /// values. It then reports the change to the sync service as an update or an insert,
        /// depending on whether a row existed before.
        /// </summary>
        private void SaveItem(CityItem item)
        {
            // Rows with both names blank are skipped, so the placeholder is not stored until a
            // name is typed into it.
            if (string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                return;

            try
            {
                // The old values are read before the write so TrackUpdate receives the previous
                // state. Reading them afterwards would return the new values.
                var existing = GetExistingRecord(item);
                bool isUpdate = existing != null;

                // Delete plus insert writes the whole row whether or not it already existed. Both
                // statements go to ExecuteTransaction together.
                string deleteSql = $"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}";

                string sql = $@"INSERT INTO {TABLE_NAME} (code, aname, ename, country_code) 
                               VALUES ({item.Code}, N'{DatabaseHelper.SafeString(item.ArabicName)}', N'{DatabaseHelper.SafeString(item.EnglishName)}', {item.CountryCode})";
                DatabaseHelper.ExecuteTransaction(deleteSql, sql);

                // The property names match the table's columns, giving the same shape that
                // GetExistingRecord returns for the old state.
                var newData = new { code = item.Code, aname = item.ArabicName, ename = item.EnglishName, country_code = item.CountryCode };

                if (_syncService != null)
                {
                    if (isUpdate)
                        _syncService.TrackUpdate(TABLE_NAME, item.Code, existing, newData);
                    else
                        _syncService.TrackInsert(TABLE_NAME, item.Code, newData);
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح" : "Saved successfully", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        
        /// <summary>
        /// Returns the stored row as an anonymous object with column-named properties. It returns
        /// null when no row matches and also when the query throws, so SaveItem treats a lookup
        /// error the same as a new record.
        /// </summary>
        private object GetExistingRecord(CityItem item)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, aname, ename, ISNULL(country_code, 0) as country_code FROM {TABLE_NAME} WHERE code = {item.Code}");
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    return new { code = Convert.ToInt32(row["code"]), aname = row["aname"]?.ToString() ?? "", ename = row["ename"]?.ToString() ?? "", country_code = Convert.ToInt32(row["country_code"]) };
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Deletion runs in this order: code 0 is rejected, DeleteGuard must allow it, the user
        /// must confirm, and the stored row must exist. Only then is the row deleted, tracked and
        /// the list reloaded.
        /// </summary>
        private void DeleteItem(CityItem item)
        {
            if (item.Code == 0) return;

            if (!Helpers.DeleteGuard.CanDelete(TABLE_NAME, item.Code)) return;

            if (msk_ask.Show(_language == 0 ? "هل تريد حذف هذا السجل؟" : "Do you want to delete this record?"))
            {
                try
                {
                    var existing = GetExistingRecord(item);
                    // The placeholder row's code has no stored record, so trying to delete it ends
                    // here with the not-found message.
                    if (existing == null) { msgs.Show(_language == 0 ? "السجل غير موجود" : "Record not found"); return; }
                    
                    string sql = $"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}";
                    DatabaseHelper.ExecuteNonQuery(sql);
                    
                    _syncService?.TrackDelete(TABLE_NAME, item.Code, existing);
                    // A full reload rebuilds the placeholder with a freshly computed next code and
                    // updates the record count.
                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Editing starts only when a current cell is set, so double-clicking outside any cell does
        /// nothing.
        /// </summary>
        private void DgItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgItems.CurrentCell.Column != null)
                dgItems.BeginEdit();
        }

        /// <summary>
        /// When the user lacks edit permission, the edit is cancelled and nothing is saved. On a
        /// commit, the save is deferred.
        /// </summary>
        private void DgItems_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // منع التعديل في صفحة العرض (read-only)
            if (!Services.PermissionGate.CanEdit("employees"))
            {
                e.Cancel = true;
                return;
            }
            if (e.EditAction == DataGridEditAction.Commit)
            {
                // Deferred to Loaded priority so the committed value has reached the CityItem
                // before it is read and saved.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Row.Item is CityItem item)
                    {
                        var col = e.Column.Header?.ToString();
                        int idx = e.Column.DisplayIndex;
                        
                        // نسخ الاسم العربي إلى الإنجليزي إذا كان الإنجليزي فارغ
                        if (!string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                        {
                            item.EnglishName = item.ArabicName;
                        }
                        
                        // Runs after every committed cell, so changing any single column rewrites
                        // the whole row.
                        SaveItem(item);
                        
                        // A new placeholder is added only when all three hold: the edited item is
                        // the last one, no editable column follows the edited one, and at least
                        // one name is filled. Leaving the last column of an untouched placeholder
                        // adds nothing.
                        bool isLastRow = _items.IndexOf(item) == _items.Count - 1;
                        bool isLastColumn = IsLastEditableColumn(e.Column);
                        bool hasContent = !string.IsNullOrWhiteSpace(item.ArabicName) || !string.IsNullOrWhiteSpace(item.EnglishName);
                        
                        if (isLastRow && isLastColumn && hasContent)
                        {
                            AddEmptyRow();
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }
        
        /// <summary>
        /// Scans the columns to the right of the current one and returns false as soon as a
        /// visible, non-read-only column appears. For the rightmost editable column it returns
        /// true.
        /// </summary>
        private bool IsLastEditableColumn(DataGridColumn currentColumn)
        {
            int currentIndex = dgItems.Columns.IndexOf(currentColumn);
            for (int i = currentIndex + 1; i < dgItems.Columns.Count; i++)
            {
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Ctrl+Space deletes the current row. A current item that is not a CityItem makes the cast
        /// throw, and the exception is swallowed.
        /// </summary>
        private void DgItems_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Space للحذف
            if (e.Key == Key.Space && Keyboard.Modifiers == ModifierKeys.Control)
            {
                try
                {
                    var currentCell = dgItems.CurrentCell;
                    var item = (CityItem)currentCell.Item;
                    DeleteItem(item);
                    e.Handled = true;
                }
                catch (Exception) { }
            }
            // Tab
            else if (e.Key == Key.Tab)
            {
                // Marked handled so the default Tab focus movement does not run alongside the
                // manual cell navigation below.
                e.Handled = true;
                
                var currentCell = dgItems.CurrentCell;
                if (currentCell.Column == null) return;
                
                // Committing the cell and then the row fires CellEditEnding, so the value is saved
                // before the current cell moves.
                dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);
                
                int rowIndex = dgItems.Items.IndexOf(dgItems.CurrentItem);
                int colIndex = dgItems.Columns.IndexOf(currentCell.Column);
                int nextColIndex = -1;
                
                // Looks for the next visible, non-read-only column in the same row.
                for (int i = colIndex + 1; i < dgItems.Columns.Count; i++)
                {
                    if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    {
                        nextColIndex = i;
                        break;
                    }
                }
                
                if (nextColIndex >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[rowIndex], dgItems.Columns[nextColIndex]);
                    dgItems.BeginEdit();
                }
                else
                {
                    // With no editable column left in the row, moves to the first editable column
                    // of the next row. On the last row the cell stays where it is.
                    int nextRowIndex = rowIndex + 1;
                    if (nextRowIndex < dgItems.Items.Count)
                    {
                        int firstEditableCol = -1;
                        for (int i = 0; i < dgItems.Columns.Count; i++)
                        {
                            if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                            {
                                firstEditableCol = i; break;
                            }
                        }
                        if (firstEditableCol >= 0)
                        {
                            dgItems.SelectedIndex = nextRowIndex;
                            dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[nextRowIndex], dgItems.Columns[firstEditableCol]);
                            dgItems.ScrollIntoView(dgItems.Items[nextRowIndex]);
                            // BeginEdit is deferred until the selection and scroll have been
                            // applied, so editing opens on the newly current cell.
                            Dispatcher.BeginInvoke(new Action(() => dgItems.BeginEdit()), System.Windows.Threading.DispatcherPriority.Input);
                        }
                    }
                }
            }
        }
        #endregion

        #region Toolbar Events
        /// <summary>
        /// Jumps to the trailing placeholder row and starts editing its first editable column.
        /// Nothing is written to the database, and nothing happens when the list is empty.
        /// </summary>
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            if (_items.Count > 0)
            {
                dgItems.SelectedItem = _items[_items.Count - 1];
                dgItems.ScrollIntoView(dgItems.SelectedItem);
                dgItems.Focus();
                
                int firstColumn = FindFirstEditableColumn();
                if (firstColumn >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[firstColumn]);
                }
                
                Dispatcher.BeginInvoke(new Action(() => dgItems.BeginEdit()), System.Windows.Threading.DispatcherPriority.Input);
            }
        }


        /// <summary>
        /// Fills the static report buffers on App that the print preview reads, then opens the
        /// preview as a modal dialog. Any exception is swallowed without a message.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";
                
                // Report columns 1 to 4 get widths for the four columns copied below. Columns 5 to
                // 9 are set to zero.
                App.rep_cols_w[1] = 3.0; App.rep_cols_w[2] = 6.0; App.rep_cols_w[3] = 6.0; App.rep_cols_w[4] = 5.0;
                App.rep_cols_w[5] = 0.0; App.rep_cols_w[6] = 0.0; App.rep_cols_w[7] = 0.0;
                App.rep_cols_w[8] = 0.0; App.rep_cols_w[9] = 0.0;
                App.rep_cols_l[0] = 0.0; App.rep_cols_l[1] = 0.0; App.rep_cols_l[2] = 0.0;
                App.rep_cols_wl[0] = 0.0; App.rep_cols_wl[1] = 0.0; App.rep_cols_wl[2] = 0.0;
                App.rep_cols_l2[0] = 0.0; App.rep_cols_l2[1] = 0.0; App.rep_cols_l2[2] = 0.0;
                App.rep_cols_wl2[0] = 0.0; App.rep_cols_wl2[1] = 0.0; App.rep_cols_wl2[2] = 0.0;
                App.rep_cols_h[1] = 0.0;

                // Resets slots 0 to 20 of the secondary report arrays before this report's columns
                // are filled in.
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0.0; App.ssrep_cols_h[i] = -30.0; App.srep_cols[i] = ""; }
                App.rep_cols_h[2] = 0.0; App.rep_cols_h[3] = 0.0; App.rep_cols_h[4] = 0.0; App.rep_cols_h[5] = 0.0; App.rep_cols_h[6] = 0.0;

                // Headers are taken from grid columns by position, so the report follows the
                // grid's column order and the current language.
                App.rep_cols[1] = dgItems.Columns[0].Header?.ToString() ?? "";
                App.rep_cols[2] = dgItems.Columns[1].Header?.ToString() ?? "";
                App.rep_cols[3] = dgItems.Columns[2].Header?.ToString() ?? "";
                App.rep_cols[4] = dgItems.Columns[3].Header?.ToString() ?? "";

                // Every buffer gets one slot more than the item count. These signature and last
                // arrays are assigned unfilled.
                var d = new string[_items.Count + 1]; var d1 = new string[_items.Count + 1];
                var d2 = new string[_items.Count + 1]; var d3 = new string[_items.Count + 1];
                var d4 = new string[_items.Count + 1]; var d5 = new string[_items.Count + 1];
                var d6 = new string[_items.Count + 1]; var d7 = new string[_items.Count + 1];
                var d8 = new string[_items.Count + 1]; var d9 = new string[_items.Count + 1];
                var d10 = new string[_items.Count + 1]; var d11 = new string[_items.Count + 1];
                var d12 = new string[_items.Count + 1]; var d13 = new string[_items.Count + 1];
                var d14 = new string[_items.Count + 1]; var d15 = new string[_items.Count + 1];
                var d16 = new string[_items.Count + 1]; var d17 = new string[_items.Count + 1];
                var d18 = new string[_items.Count + 1]; var d19 = new string[_items.Count + 1];
                var d20 = new string[_items.Count + 1]; var d21 = new string[_items.Count + 1];
                var d22 = new string[_items.Count + 1]; var d23 = new string[_items.Count + 1];
                var d24 = new string[_items.Count + 1]; var d25 = new string[_items.Count + 1];
                var d26 = new string[_items.Count + 1]; var d27 = new string[_items.Count + 1];

                App.datasignature1 = d; App.datasignature2 = d1; App.datasignature3 = d2; App.datasignature4 = d3;
                App.datasignature5 = d4; App.datasignature6 = d5; App.datasignature7 = d6;
                App.datasignature8 = d7; App.datasignature9 = d8; App.datasignature10 = d9;
                App.datasignature11 = d10; App.datasignature12 = d11; App.datasignature13 = d12; App.datasignature14 = d13;
                App.datalast1 = d14; App.datalast2 = d15; App.datalast3 = d16; App.datalast4 = d17; App.datalast5 = d18;
                App.datalast6 = d19; App.datalast7 = d20; App.datalast8 = d21; App.datalast9 = d22; App.datalast10 = d23;
                App.datalast11 = d24; App.datalast12 = d25; App.datalast13 = d26; App.datalast14 = d27;
                var c1 = new System.Drawing.Color[_items.Count + 1];
                var c2 = new System.Drawing.Color[_items.Count + 1];
                App.data_back_color = c1; App.data_Fore_color = c2;
                App.data1 = new string[_items.Count + 1]; App.data2 = new string[_items.Count + 1]; App.data3 = new string[_items.Count + 1];
                App.data4 = new string[_items.Count + 1]; App.data5 = new string[_items.Count + 1];
                App.data6 = new string[_items.Count + 1]; App.data7 = new string[_items.Count + 1];
                App.data8 = new string[_items.Count + 1]; App.data9 = new string[_items.Count + 1];
                App.data10 = new string[_items.Count + 1]; App.data11 = new string[_items.Count + 1];
                App.data12 = new string[_items.Count + 1]; App.data13 = new string[_items.Count + 1];
                App.data14 = new string[_items.Count + 1]; App.data15 = new string[_items.Count + 1]; App.data16 = new string[_items.Count + 1];
                App.data17 = new string[_items.Count + 1]; App.data18 = new string[_items.Count + 1]; App.data19 = new string[_items.Count + 1];
                App.data20 = new string[_items.Count + 1]; App.data21 = new string[_items.Count + 1]; App.data22 = new string[_items.Count + 1];
                App.data23 = new string[_items.Count + 1]; App.data24 = new string[_items.Count + 1]; App.data25 = new string[_items.Count + 1];
                App.data26 = new string[_items.Count + 1];

                // Copies rows in order and stops at the first row with both names blank, which is
                // normally the trailing placeholder. A country code with no match in _countries
                // prints as an empty string.
                for (int i = 0; i <= _items.Count - 1; i++)
                {
                    if (_items[i].ArabicName.Trim() == "" && _items[i].EnglishName.Trim() == "")
                        break;
                    App.data1[i] = _items[i].Code.ToString().Trim();
                    App.data2[i] = _items[i].ArabicName.Trim();
                    App.data3[i] = _items[i].EnglishName.Trim();
                    var country = _countries.FirstOrDefault(c => c.Code == _items[i].CountryCode);
                    App.data4[i] = country?.DisplayName ?? "";
                    App.data5[i] = ""; App.data6[i] = ""; App.data7[i] = ""; App.data8[i] = ""; App.data9[i] = ""; App.data10[i] = "";
                    App.data11[i] = ""; App.data12[i] = ""; App.data13[i] = "";
                }

                // Report columns 5 to 26 are reset, so only the four filled columns carry data.
                for (int i = 5; i <= 26; i++) { App.rep_cols_h[i] = -10.0; App.rep_cols_w[i] = 0.0; }

                App.ReportName = txtPageTitle.Text;

                var win = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The help dialog is owned by the host window, so it stays above the page while it is
        /// open.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
                    var helpWin = new Work_Hub.Windows.SimpleDefinitionHelpWindow(_language, txtPageTitle.Text, PAGE_ICON, HEADER_COLOR)
            {
                Owner = System.Windows.Window.GetWindow(this)
            };
            helpWin.ShowDialog();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the page. Its rows and edit state stay in memory.
            Visibility = Visibility.Collapsed;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            ClosePage();
        }

        /// <summary>
        /// Prefers letting the host desktop window close the current page. Otherwise it removes the
        /// page by clearing the parent ContentControl's content.
        /// </summary>
        private void ClosePage()
        {
            if (System.Windows.Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// The placeholder row is not counted. For example, 5 items give "4 records", and an empty
        /// list gives 0.
        /// </summary>
        private void UpdateRecordsCount()
        {
            int count = _items.Count > 0 ? _items.Count - 1 : 0;
            txtRecordsCount.Text = _language == 0 ? $"{count} سجل" : $"{count} records";
        }

        /// <summary>
        /// A failing toast is ignored, so the status text and the indicator colour are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string message, bool isSuccess)
        {
            try { Helpers.Toast.Status(this, message, isSuccess); } catch { }
            txtStatus.Text = message;
            // The indicator uses one fixed colour for success and another for failure, chosen by
            // isSuccess.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }
        #endregion

        #region Theme
        /// <summary>
        /// Swaps the brushes stored in the page resources and sets the main grid background
        /// directly. Refreshing the items lets the rows render with the new brushes. It is public
        /// through IThemeable, so it can be called again after construction.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["GridHeaderBrush"] = ToBrush("#334155");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["GridRowBrush"] = ToBrush("#1E293B");
                Resources["GridAltRowBrush"] = ToBrush("#273548");
                Resources["GridTextBrush"] = ToBrush("#E2E8F0");
                Resources["GridEditBrush"] = ToBrush("#FFFFFF");
                Resources["GridLineBrush"] = ToBrush("#334155");
                Resources["GridSelectedBrush"] = ToBrush("#1E3A5F");
                Resources["GridHoverBrush"] = ToBrush("#273548");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = ToBrush("#475569");
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = ToBrush("#F8FAFC");
                Resources["GridTextBrush"] = ToBrush("#1E293B");
                Resources["GridEditBrush"] = ToBrush("#1E293B");
                Resources["GridLineBrush"] = ToBrush("#E2E8F0");
                Resources["GridSelectedBrush"] = ToBrush("#DBEAFE");
                Resources["GridHoverBrush"] = ToBrush("#F1F5F9");
            }
            dgItems.Items.Refresh();
        }
        
        /// <summary>
        /// Creates a new brush on every call. A malformed hex string would make the conversion
        /// throw.
        /// </summary>
        private System.Windows.Media.SolidColorBrush ToBrush(string hex)
        {
            return new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        }
        #endregion

        #region Language
        /// <summary>
        /// Language 0 switches to right-to-left with Arabic labels, and any other value gives
        /// left-to-right English labels. The localized column headers are also what BtnPrint copies
        /// into the report.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "المدن";
                txtPageSubtitle.Text = "إدارة المدن";
                lblGridTitle.Text = "قائمة المدن";
                txtNewBtn.Text = "جديد";
                txtDeleteBtn.Text = "طباعه";
                txtStatus.Text = "جاهز";
                colCode.Header = "الكود";
                colArabicName.Header = "الاسم العربي";
                colEnglishName.Header = "الاسم الإنجليزي";
                colCountry.Header = "الدولة";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = TABLE_NAME;
                txtPageSubtitle.Text = "Manage cities";
                lblGridTitle.Text = "Cities List";
                txtNewBtn.Text = "New";
                txtDeleteBtn.Text = "Print";
                txtStatus.Text = "Ready";
                colCode.Header = "Code";
                colArabicName.Header = "Arabic Name";
                colEnglishName.Header = "English Name";
                colCountry.Header = "Country";
            }
        }
        #endregion
    }
}
