/*
 * Shows the attendance_devices table in an editable grid and writes each committed row back to the
 * database. When a sync service exists, it also reports every insert, update and delete to it. The
 * constructor loads the location choices and then the device rows into _items, which on a
 * successful load ends with one blank row for new entry. Committing a cell goes through
 * CellEditEnding to SaveItem, which replaces the row by code and then tracks the change. Deletes
 * from the grid column or Shift+Delete go through DeleteItem and reload everything. Key handlers
 * move Enter through the editable cells, and printing copies the rows into static App report
 * arrays before opening a preview.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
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
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance1
{
    public partial class AttendanceDevicesPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects the Arabic texts and right-to-left layout, and any other value selects
        /// English. It is copied from App once, so a later change in App does not reach this page
        /// until it is rebuilt.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Null when App.dbConns is empty or the service constructor throws. Every Track call is
        /// then skipped, while database writes still happen.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// The grid's source. After LoadData its last item is the unsaved blank row, which is why
        /// the record count subtracts one and why the load and New paths jump to the last item.
        /// </summary>
        private ObservableCollection<AttendanceDeviceItem> _items    = new();
        /// <summary>
        /// Choices for the location column. The first entry, code 0, stands for no location and
        /// matches the 0 that LoadData gives a row whose location_id is null.
        /// </summary>
        private List<LocationComboItem>                    _locations = new();
        private const string TABLE_NAME = "attendance_devices";

        public AttendanceDevicesPage()
        {
            InitializeComponent();
            // The delete column passes only AttendanceDeviceItem rows to DeleteItem, and any other
            // bound object is ignored.
            Helpers.DeleteGuard.AddDeleteColumn(dgItems, o => { if (o is AttendanceDeviceItem d) DeleteItem(d); });

            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When access is denied the constructor stops here. The grid stays unbound, no data
            // loads and none of the later handlers are attached.
            if (!Services.PermissionGate.RequireAccess(this, "attendance")) return;

            var types = new List<string> { "ZKTeco", "Hikvision", "Suprema", "Dahua",
                                            "Anviz", "BioMax", "eSSL", "ZKBioTime",
                                            "PUSH/ADMS", "Other" };
            colDeviceType.ItemsSource = types;

            // _locations is a plain List that sends no change notices, so it is filled before
            // being handed to the column.
            LoadLocations();
            colLocationId.ItemsSource = _locations;

            // Failure to build the sync service is ignored, and the page then runs without change
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); }
            catch { }
            // The language is applied before LoadData, so the "Ready" text set here is replaced by
            // the load result message.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();

            // The same collection instance stays bound, so the Clear and Add calls in later
            // LoadData runs update the grid in place.
            dgItems.ItemsSource = _items;

            // Page_Loaded queues the jump to the blank row, and the second handler reapplies
            // button permissions on each Loaded event.
            Loaded += Page_Loaded;
            Loaded += (_, __) => Services.PermissionGate.ApplyToButtons(this, "attendance");
            dgItems.BeginningEdit       += DgItems_BeginningEdit;
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;
        }

        /// <summary>
        /// Rebuilds the location list, naming each entry from the column for the current language
        /// and falling back to aname when that value is empty. For example, code 3 with an empty
        /// ename and an aname of X shows "3 - X" in English. A query failure is swallowed, leaving
        /// only the no-location entry.
        /// </summary>
        private void LoadLocations()
        {
            _locations.Clear();
            _locations.Add(new LocationComboItem { Code = 0,
                DisplayName = _language == 0 ? "-- بدون موقع --" : "-- No Location --" });
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // Both name columns are selected whatever the language, so the aname fallback
                // always has a value to read.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, aname, ename FROM work_locations WHERE is_active = 1 ORDER BY code");
                foreach (DataRow row in dt.Rows)
                {
                    string? nm = row[nameCol]?.ToString()?.Trim();
                    if (string.IsNullOrEmpty(nm)) nm = row["aname"]?.ToString()?.Trim() ?? "";
                    _locations.Add(new LocationComboItem
                    {
                        Code        = Convert.ToInt32(row["code"]),
                        DisplayName = $"{row["code"]} - {nm}"
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Clears and refills _items from the table with these defaults: a null port becomes 4370,
        /// a null location becomes 0, a null is_active counts as active, and last_sync is formatted
        /// as text. On any exception the status shows the message, rows read so far stay in the
        /// list and no blank row is added.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT code, device_name, device_type, serial_number,
                               ip_address, port, location_id, last_sync, is_active,
                               username, password
                               FROM attendance_devices ORDER BY code");

                foreach (DataRow row in dt.Rows)
                {
                    _items.Add(new AttendanceDeviceItem
                    {
                        Code         = Convert.ToInt32(row["code"]),
                        DeviceName   = row["device_name"]?.ToString()?.Trim()   ?? "",
                        DeviceType   = row["device_type"]?.ToString()?.Trim()   ?? "ZKTeco",
                        SerialNumber = row["serial_number"]?.ToString()?.Trim() ?? "",
                        IpAddress    = row["ip_address"]?.ToString()?.Trim()    ?? "",
                        Port         = row["port"] != DBNull.Value ? Convert.ToInt32(row["port"]) : 4370,
                        LocationId   = row["location_id"] != DBNull.Value ? Convert.ToInt32(row["location_id"]) : 0,
                        LastSync     = row["last_sync"] != DBNull.Value ? Convert.ToDateTime(row["last_sync"]).ToString("yyyy-MM-dd HH:mm") : "",
                        IsActive     = row["is_active"] == DBNull.Value || Convert.ToBoolean(row["is_active"]),
                        Username     = dt.Columns.Contains("username") ? row["username"]?.ToString()?.Trim() ?? "" : "",
                        Password     = dt.Columns.Contains("password") ? row["password"]?.ToString()?.Trim() ?? "" : "",
                    });
                }

                // The blank row takes the next code from the database, so with a maximum stored
                // code of 7 it gets Code 8.
                AddEmptyRow();
                UpdateRecordsCount();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void AddEmptyRow()
        {
            _items.Add(new AttendanceDeviceItem { Code = GetNextCode() });
        }

        /// <summary>
        /// Computes MAX(code)+1 from the table, using ISNULL so an empty table yields 1. A query
        /// failure also yields 1. The unsaved blank row does not move this value, because it is
        /// never read from _items.
        /// </summary>
        private int GetNextCode()
        {
            try { return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(code), 0) + 1 FROM attendance_devices"); }
            catch { return 1; }
        }

        /// <summary>
        /// Rows without a device name are skipped, so the blank row stays unsaved until a name is
        /// typed.
        /// </summary>
        private void SaveItem(AttendanceDeviceItem item)
        {
            if (string.IsNullOrWhiteSpace(item.DeviceName)) return;

            try
            {
                // The snapshot must be read before the transaction, because after the delete and
                // insert the row would always exist. Its presence decides whether the change is
                // tracked as an update or an insert, and it supplies the old values.
                var existing    = GetExistingRecord(item);
                bool exists     = existing != null;

                // Replaces by code: the delete and the insert run as one transaction, so an
                // existing row and a new one are written the same way.
                DatabaseHelper.ExecuteTransaction($"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}",
                    $@"INSERT INTO {TABLE_NAME}
                    (code, device_name, device_type, serial_number, ip_address, port, location_id, is_active, username, password)
                    VALUES (
                        {item.Code},
                        N'{DatabaseHelper.SafeString(item.DeviceName)}',
                        N'{DatabaseHelper.SafeString(item.DeviceType)}',
                        N'{DatabaseHelper.SafeString(item.SerialNumber)}',
                        N'{DatabaseHelper.SafeString(item.IpAddress)}',
                        {item.Port}, {item.LocationId}, {(item.IsActive == true ? 1 : 0)},
                        N'{DatabaseHelper.SafeString(item.Username)}',
                        N'{DatabaseHelper.SafeString(item.Password)}'
                    )");

                // The sync payload is built from the item as it was just written.
                var sync = BuildSync(item);
                if (_syncService != null)
                {
                    if (exists) _syncService.TrackUpdate(TABLE_NAME, item.Code, existing!, sync);
                    else        _syncService.TrackInsert(TABLE_NAME, item.Code, sync);
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح" : "Saved successfully", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Anonymous object whose property names follow the table's column names, for the sync
        /// service. It carries no last_sync.
        /// </summary>
        private dynamic BuildSync(AttendanceDeviceItem i) => new
        {
            code           = i.Code,
            device_name    = i.DeviceName,
            device_type    = i.DeviceType,
            serial_number  = i.SerialNumber,
            ip_address     = i.IpAddress,
            port           = i.Port,
            location_id    = i.LocationId,
            is_active      = i.IsActive == true,
            username       = i.Username,
            password       = i.Password
        };

        /// <summary>
        /// Returns an anonymous snapshot of the stored row, or null when there is no such row or
        /// the query fails. It uses the same null defaults as LoadData but does not trim values.
        /// Because a failure also gives null, SaveItem then tracks an insert and DeleteItem reports
        /// the record as not found.
        /// </summary>
        private object? GetExistingRecord(AttendanceDeviceItem item)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, device_name, device_type, serial_number,
                    ip_address, port, location_id, last_sync, is_active, username, password
                    FROM {TABLE_NAME} WHERE code = {item.Code}");

                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    return new
                    {
                        code          = Convert.ToInt32(row["code"]),
                        device_name   = row["device_name"]?.ToString() ?? "",
                        device_type   = row["device_type"]?.ToString() ?? "",
                        serial_number = row["serial_number"]?.ToString() ?? "",
                        ip_address    = row["ip_address"]?.ToString() ?? "",
                        port          = row["port"] != System.DBNull.Value ? Convert.ToInt32(row["port"]) : 4370,
                        location_id   = row["location_id"] != System.DBNull.Value ? Convert.ToInt32(row["location_id"]) : 0,
                        last_sync     = row["last_sync"] == System.DBNull.Value ? "" : Convert.ToDateTime(row["last_sync"]).ToString("yyyy-MM-dd HH:mm"),
                        is_active     = row["is_active"]  == System.DBNull.Value || Convert.ToBoolean(row["is_active"]),
                        username      = dt.Columns.Contains("username") ? row["username"]?.ToString() ?? "" : "",
                        password      = dt.Columns.Contains("password") ? row["password"]?.ToString() ?? "" : "",
                    };
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Code 0 is ignored, DeleteGuard may veto the delete, and the user must confirm. The row
        /// is then reread so the sync service gets its stored values. The blank row, for example
        /// Code 8 when 7 is the maximum, passes the first checks but is not found here and only
        /// shows a message.
        /// </summary>
        private void DeleteItem(AttendanceDeviceItem item)
        {
            if (item.Code == 0) return;
            if (!Helpers.DeleteGuard.CanDelete(TABLE_NAME, item.Code)) return;
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا الجهاز؟" : "Do you want to delete this device?")) return;

            try
            {
                var cur = GetExistingRecord(item);
                if (cur == null)
                {
                    msgs.Show(_language == 0 ? "السجل غير موجود" : "Record not found");
                    return;
                }

                DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}");
                _syncService?.TrackDelete(TABLE_NAME, item.Code, cur);
                // Reloading rebuilds the rows and the blank row from the table and refreshes the
                // record count.
                LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Deferred at Input priority so the cell's editing content exists before the search. It
        /// then focuses the first TextBox found under the cell's parent and selects its text.
        /// </summary>
        private void DgItems_BeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var cellInfo = dgItems.CurrentCell;
                if (cellInfo.Column != null && cellInfo.Item != null)
                {
                    var cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
                    if (cellContent != null)
                    {
                        var textBox = FVC<TextBox>(cellContent.Parent);
                        if (textBox != null) { textBox.Focus(); textBox.SelectAll(); }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Covers columns whose editing element is itself a TextBox. The selection is queued so it
        /// runs after the grid sets its own focus.
        /// </summary>
        private void DgItems_PreparingCellForEdit(object? sender, DataGridPreparingCellForEditEventArgs e)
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
        /// Depth-first search that returns the first descendant of type T, testing each child and
        /// then searching inside it before moving to the next sibling. The starting element itself
        /// is never tested, and null is returned when nothing matches.
        /// </summary>
        private T? FVC<T>(DependencyObject? p) where T : DependencyObject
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
        /// Background priority waits until the grid has generated its rows. It then selects the
        /// last item, which is normally the blank row, and starts editing its first editable
        /// column.
        /// </summary>
        private void Page_Loaded(object s, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_items.Count > 0)
                {
                    dgItems.SelectedItem = _items[_items.Count - 1];
                    dgItems.ScrollIntoView(dgItems.SelectedItem);
                    int c = FirstEditableColumn();
                    if (c >= 0) { dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[c]); dgItems.BeginEdit(); }
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns the index in Columns of the first column that is visible and not read-only, or
        /// -1 when there is none.
        /// </summary>
        private int FirstEditableColumn()
        {
            for (int i = 0; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible) return i;
            return -1;
        }

        private void DgItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        { if (dgItems.CurrentCell.Column != null) dgItems.BeginEdit(); }

        /// <summary>
        /// A commit without edit permission is cancelled, and cancelled edits are otherwise
        /// ignored. The save is deferred to Background priority so the binding has already pushed
        /// the edited value into the item when SaveItem reads it.
        /// </summary>
        private void DgItems_CellEditEnding(object s, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit && !Services.PermissionGate.CanEdit("attendance")) { e.Cancel = true; return; }
            if (e.EditAction != DataGridEditAction.Commit) return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.Row.Item is AttendanceDeviceItem item)
                {
                    SaveItem(item);
                    // A new blank row is added only when the edit ends on the last row, in its
                    // last editable column, with a name filled in. Finishing the name cell of the
                    // blank row therefore adds nothing if editable columns follow it.
                    if (_items.IndexOf(item) == _items.Count - 1 && IsLastEditableColumn(e.Column) &&
                        !string.IsNullOrWhiteSpace(item.DeviceName))
                        AddEmptyRow();
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// True when no visible, editable column comes after col. A column not in the grid gives
        /// index -1, so every column is scanned.
        /// </summary>
        private bool IsLastEditableColumn(DataGridColumn col)
        {
            int idx = dgItems.Columns.IndexOf(col);
            for (int i = idx + 1; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible) return false;
            return true;
        }

        /// <summary>
        /// Shift+Delete deletes the current row, and a failed cast, such as when there is no
        /// current item, is swallowed without marking the key handled. Enter is always handled: it
        /// moves to the next editable column or to the first editable column of the next row. On
        /// the last row's last editable column it stays put.
        /// </summary>
        private void DgItems_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                try { DeleteItem((AttendanceDeviceItem)dgItems.CurrentCell.Item); e.Handled = true; } catch { }
            }
            else if (e.Key == Key.Return)
            {
                e.Handled = true;
                var cell = dgItems.CurrentCell;
                if (cell.Column == null) return;

                // The cell and then the row are committed first, so CellEditEnding queues the save
                // before the current cell moves.
                dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);

                int rowNow = dgItems.Items.IndexOf(dgItems.CurrentItem);
                int colNow = dgItems.Columns.IndexOf(cell.Column);

                int next = -1;
                for (int c = colNow + 1; c < dgItems.Columns.Count; c++)
                    if (!dgItems.Columns[c].IsReadOnly && dgItems.Columns[c].Visibility == Visibility.Visible) { next = c; break; }

                if (next >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[rowNow], dgItems.Columns[next]);
                    dgItems.BeginEdit();
                }
                else
                {
                    int nr = rowNow + 1;
                    if (nr < dgItems.Items.Count)
                    {
                        int first = FirstEditableColumn();
                        if (first >= 0)
                        {
                            dgItems.SelectedIndex = nr;
                            dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[nr], dgItems.Columns[first]);
                            dgItems.ScrollIntoView(dgItems.Items[nr]);
                            // BeginEdit is queued so it runs after the new row has been scrolled
                            // into view and generated.
                            Dispatcher.BeginInvoke(new Action(() => dgItems.BeginEdit()), System.Windows.Threading.DispatcherPriority.Input);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds no row. It moves focus to the existing last item, the blank row, and starts editing
        /// its first editable column.
        /// </summary>
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            if (_items.Count > 0)
            {
                dgItems.SelectedItem = _items[_items.Count - 1];
                dgItems.ScrollIntoView(dgItems.SelectedItem);
                dgItems.Focus();
                int c = FirstEditableColumn();
                if (c >= 0) dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[c]);
                Dispatcher.BeginInvoke(new Action(() => dgItems.BeginEdit()), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Fills the static App report state read by the print preview, then shows it modally, and
        /// any exception is swallowed without a message. Eight columns are used, and their widths
        /// are summed against sw. Any difference is added to column 2: widths 1+6+4+5+2+2+6+3 total
        /// 29, so nothing changes, but a total of 31 would cut column 2 from 6 to 4.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) { App.rep_cols_h[i] = 0; }

                App.doc_orin = "2"; int sw = 29;
                App.rep_cols_w[1] = 1.0; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 5; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 6; App.rep_cols_w[8] = 3;

                double tw = 0; for (int i = 1; i <= 8; i++) { tw += App.rep_cols_w[i]; }
                if (tw != sw) App.rep_cols_w[2] += (int)(sw - tw);

                App.rep_cols[1] = colCode.Header?.ToString()       ?? "";
                App.rep_cols[2] = colDeviceName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDeviceType.Header?.ToString() ?? "";
                App.rep_cols[4] = colIP.Header?.ToString()         ?? "";
                App.rep_cols[5] = colPort.Header?.ToString()       ?? "";
                App.rep_cols[6] = colLocationId.Header?.ToString() ?? "";
                App.rep_cols[7] = colLastSync.Header?.ToString()   ?? "";
                App.rep_cols[8] = colIsActive.Header?.ToString()   ?? "";

                // Every data array gets one slot more than the row count, and only data1 to data8
                // are filled.
                int cc = _items.Count + 1;
                App.data1  = new string[cc]; App.data2  = new string[cc]; App.data3  = new string[cc]; App.data4  = new string[cc];
                App.data5  = new string[cc]; App.data6  = new string[cc]; App.data7  = new string[cc]; App.data8  = new string[cc];
                App.data9  = new string[cc]; App.data10 = new string[cc]; App.data11 = new string[cc]; App.data12 = new string[cc];
                App.data13 = new string[cc]; App.data14 = new string[cc]; App.data15 = new string[cc]; App.data16 = new string[cc];
                App.data17 = new string[cc]; App.data18 = new string[cc]; App.data19 = new string[cc]; App.data20 = new string[cc];
                App.data21 = new string[cc]; App.data22 = new string[cc]; App.data23 = new string[cc]; App.data24 = new string[cc];
                App.data25 = new string[cc]; App.data26 = new string[cc];
                App.datasignature1  = new string[cc]; App.datasignature2  = new string[cc]; App.datasignature3  = new string[cc]; App.datasignature4  = new string[cc];
                App.datasignature5  = new string[cc]; App.datasignature6  = new string[cc]; App.datasignature7  = new string[cc]; App.datasignature8  = new string[cc];
                App.datasignature9  = new string[cc]; App.datasignature10 = new string[cc]; App.datasignature11 = new string[cc]; App.datasignature12 = new string[cc];
                App.datasignature13 = new string[cc]; App.datasignature14 = new string[cc];
                App.datalast1  = new string[cc]; App.datalast2  = new string[cc]; App.datalast3  = new string[cc]; App.datalast4  = new string[cc];
                App.datalast5  = new string[cc]; App.datalast6  = new string[cc]; App.datalast7  = new string[cc]; App.datalast8  = new string[cc];
                App.datalast9  = new string[cc]; App.datalast10 = new string[cc]; App.datalast11 = new string[cc]; App.datalast12 = new string[cc];
                App.datalast13 = new string[cc]; App.datalast14 = new string[cc];
                App.data_back_color = new System.Drawing.Color[cc]; App.data_Fore_color = new System.Drawing.Color[cc];

                for (int i = 0; i < _items.Count; i++)
                {
                    // The loop stops at the first nameless row rather than skipping it, so it
                    // normally ends at the blank last row, and any row after an unnamed one is
                    // left out.
                    if (string.IsNullOrWhiteSpace(_items[i].DeviceName)) break;
                    App.data1[i] = _items[i].Code.ToString();
                    App.data2[i] = _items[i].DeviceName?.Trim()    ?? "";
                    App.data3[i] = _items[i].DeviceType?.Trim()    ?? "";
                    App.data4[i] = _items[i].IpAddress?.Trim()     ?? "";
                    App.data5[i] = _items[i].Port.ToString();
                    App.data6[i] = _items[i].LocationId.ToString();
                    App.data7[i] = _items[i].LastSync;
                    App.data8[i] = _items[i].IsActive ? "✓" : "✗";
                }

                // Report columns 9 to 26 get zero width and the same fixed height value, so only
                // the eight filled columns take space.
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.ReportName = txtPageTitle.Text;
                var pv = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode); pv.ShowDialog();
            }
            catch { }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var win = new AttendanceDevicesHelpWindow(_language);
            win.ApplyTheme(_isDarkMode);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        /// <summary>
        /// Only hides the page. Its rows and state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }

        /// <summary>
        /// Asks a host window of type desktop to close the current page, or otherwise clears the
        /// content of a parent ContentControl. If neither applies, nothing happens.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop parentWindow) parentWindow.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Subtracts the blank row, so 5 devices plus the blank row show as "5 devices". It runs
        /// only from LoadData, so rows added by editing are counted only after the next reload.
        /// </summary>
        private void UpdateRecordsCount()
        {
            int n = _items.Count > 0 ? _items.Count - 1 : 0;
            txtRecordsCount.Text = _language == 0 ? $"{n} جهاز" : $"{n} devices";
        }

        /// <summary>
        /// A failing toast is ignored so the status text and the indicator are still updated, green
        /// for success and red otherwise.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the page-level brushes for the chosen mode and stores the mode for dialogs
        /// opened later. Items.Refresh regenerates the rows so the grid picks up the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"]      = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"]         = TB("#1E293B");
                Resources["GridAltRowBrush"]      = TB("#273548");
                Resources["GridTextBrush"]        = TB("#E2E8F0");
                Resources["GridEditBrush"]        = TB("#FFFFFF");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"]      = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"]         = Brushes.White;
                Resources["GridAltRowBrush"]      = TB("#F8FAFC");
                Resources["GridTextBrush"]        = TB("#1E293B");
                Resources["GridEditBrush"]        = TB("#1E293B");
            }
            dgItems.Items.Refresh();
        }

        /// <summary>
        /// Builds a solid brush from a hex color string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Switches the flow direction and every fixed text and column header. Column headers set
        /// here are also what BtnPrint copies as report titles.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection       = FlowDirection.RightToLeft;
                txtPageTitle.Text    = "أجهزة الحضور";
                txtPageSubtitle.Text = "إدارة أجهزة البصمة وتسجيل الحضور";
                lblGridTitle.Text    = "قائمة أجهزة الحضور";
                txtNewBtn.Text       = "جديد";
                txtPrintBtn.Text     = "طباعة";
                txtStatus.Text       = "جاهز";
                txtHint.Text         = "💡 ZKTeco: منفذ 4370 (بدون مستخدم/باسورد) — Hikvision/Dahua: منفذ 80 + مستخدم وباسورد الجهاز";

                colCode.Header           = "الكود";
                colDeviceName.Header     = "اسم الجهاز";
                colDeviceType.Header     = "النوع";
                colIP.Header             = "عنوان IP";
                colPort.Header           = "المنفذ";
                colUsername.Header       = "مستخدم الجهاز";
                colPassword.Header       = "باسورد الجهاز";
                colLocationId.Header     = "الموقع";
                colLastSync.Header       = "آخر مزامنة";
                colIsActive.Header       = "فعّال ✓";
            }
            else
            {
                FlowDirection       = FlowDirection.LeftToRight;
                txtPageTitle.Text    = "Attendance Devices";
                txtPageSubtitle.Text = "Manage fingerprint and attendance devices";
                lblGridTitle.Text    = "Attendance Devices List";
                txtNewBtn.Text       = "New";
                txtPrintBtn.Text     = "Print";
                txtStatus.Text       = "Ready";
                txtHint.Text         = "💡 ZKTeco: port 4370 (no user/pass) — Hikvision/Dahua: port 80 + device username & password";

                colCode.Header           = "Code";
                colDeviceName.Header     = "Device Name";
                colDeviceType.Header     = "Type";
                colIP.Header             = "IP Address";
                colPort.Header           = "Port";
                colUsername.Header       = "Device User";
                colPassword.Header       = "Device Password";
                colLocationId.Header     = "Location";
                colLastSync.Header       = "Last Sync";
                colIsActive.Header       = "Active ✓";
            }
        }
    }
}
