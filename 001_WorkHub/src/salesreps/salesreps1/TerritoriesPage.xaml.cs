/*
 * Shows territory records in a grid, with a form for adding, editing and soft-deleting them, and a
 * print path that fills the report fields on App. The constructor reads language and theme from
 * App, fills both combos, loads the grid, and then calls BtnNew_Click to put the form in
 * new-record mode. Selecting a grid row copies that record into the form and sets _editId. Save
 * and Delete use _editId to decide what to do, then reload the grid and the parent list and clear
 * the form. When a SyncService was created from App.dbConns, every save and delete is also
 * reported to it with the row's numeric Id.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.salesreps.salesreps1
{
    public partial class TerritoriesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Every query here uses this table name, including the self-join that finds each
        /// territory's parent.
        /// </summary>
        private const string TABLE_NAME = "territories";

        /// <summary>
        /// A value of 0 selects Arabic text and the aname column. Any other value selects English
        /// and ename.
        /// </summary>
        private int     _language;
        private bool    _isDarkMode;
        /// <summary>
        /// Holds the code of the record shown in the form. An empty string means new-record mode:
        /// Save then inserts, and Delete does nothing.
        /// </summary>
        private string  _editId = "";
        /// <summary>
        /// This collection is bound to the grid once. LoadData clears and refills it rather than
        /// replacing it, so the binding keeps working.
        /// </summary>
        private readonly ObservableCollection<TerritoryItem> _items = new();
        /// <summary>
        /// This stays null when App.dbConns is empty or construction throws. Every sync call checks
        /// for null first, so saving still works without it.
        /// </summary>
        private SyncService? _syncService;

        public TerritoriesPage()
        {
            InitializeComponent();
            // If the access check fails, the constructor returns here. The Loaded handler, combos,
            // data, theme and language are then never set up.
            if (!PermissionGate.RequireAccess(this, "salesreps", true)) return;

            // Button permissions are applied once the page has loaded, not during construction.
            Loaded += (s, e) =>
            {
                Services.PermissionGate.ApplyToButtons(this, "salesreps");
            };

            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The language is set on TerritoryItem before LoadData creates any items.
            TerritoryItem.SetLanguage(_language);

            // A failure while creating the sync service is ignored, and the page carries on with
            // _syncService left null.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // The combos must be filled before BtnNew_Click sets their SelectedIndex to 0. The
            // grid must be bound before LoadData fills the collection.
            LoadParentCombo();
            LoadActiveCombo();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            LoadData();
            BtnNew_Click(null, null);
        }

        // ══════════════════════════════════════════════════════════════
        //  LOAD COMBOS
        // ══════════════════════════════════════════════════════════════
        private void LoadParentCombo()
        {
            // Only territories that are active and not deleted are offered as parents, sorted by
            // name in the current language. If the query throws, the combo keeps whatever it
            // showed before.
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, " +
                    $"{(_language == 0 ? "aname" : "ename")} AS tname " +
                    $"FROM {TABLE_NAME} WHERE is_active=1 AND is_deleted=0 " +
                    $"ORDER BY {(_language == 0 ? "aname" : "ename")}");

                // The first entry has an empty key and means "no parent". Save turns that empty
                // key into an unquoted SQL NULL.
                var list = new List<KeyValuePair<string, string>>
                {
                    new("", _language == 0 ? "— بدون —" : "— None —")
                };
                foreach (DataRow r in dt.Rows)
                    list.Add(new(
                        r["code"]?.ToString()?.Trim()  ?? "",
                        r["tname"]?.ToString()?.Trim() ?? ""));

                // Key holds the territory code and Value the display name, so
                // cmbParent.SelectedValue returns the code string.
                cmbParent.ItemsSource        = list;
                cmbParent.DisplayMemberPath  = "Value";
                cmbParent.SelectedValuePath  = "Key";
                cmbParent.SelectedIndex      = 0;
            }
            catch { }
        }

        private void LoadActiveCombo()
        {
            // The keys 1 and 0 are the values written to is_active. Save reads SelectedValue as an
            // int.
            var items = _language == 0
                ? new List<KeyValuePair<int, string>> {
                    new(1, "✅ نشط"),
                    new(0, "❌ غير نشط") }
                : new List<KeyValuePair<int, string>> {
                    new(1, "✅ Active"),
                    new(0, "❌ Inactive") };

            cmbActive.ItemsSource       = items;
            cmbActive.DisplayMemberPath = "Value";
            cmbActive.SelectedValuePath = "Key";
            cmbActive.SelectedIndex     = 0;
        }

        // ══════════════════════════════════════════════════════════════
        //  LOAD DATA
        // ══════════════════════════════════════════════════════════════
        private void LoadData()
        {
            // The list is cleared before the try block. A failed query therefore leaves the grid
            // empty and shows the error in the status bar.
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // The self-join on parent_id = code fetches the parent's name, and ISNULL makes it
                // '' when there is no parent. reps_count counts non-deleted sales_reps whose
                // territory_id equals this code. clients_count counts non-deleted rep_clients
                // linked through rep_id = emp_code to those reps. Deleted territories are left
                // out, but inactive ones are shown.
                string sql = $@"
                    SELECT t.Id, t.code, t.aname, t.ename, t.city,
                           t.parent_id, t.is_active, t.notes,
                           ISNULL(p.{nameCol}, '')  AS parent_name,
                           (SELECT COUNT(*) FROM sales_reps sr
                            WHERE sr.territory_id = t.code AND ISNULL(sr.is_deleted,0) = 0) AS reps_count,
                           (SELECT COUNT(*) FROM rep_clients rc
                            JOIN sales_reps sr ON rc.rep_id = sr.emp_code
                            WHERE sr.territory_id = t.code AND ISNULL(sr.is_deleted,0) = 0 AND ISNULL(rc.is_deleted,0) = 0) AS clients_count
                    FROM {TABLE_NAME} t
                    LEFT JOIN {TABLE_NAME} p ON t.parent_id = p.code
                    WHERE t.is_deleted = 0
                    ORDER BY t.code";

                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow row in dt.Rows)
                {
                    // A NULL is_active becomes false. The two counts are converted directly
                    // because COUNT(*) never returns NULL.
                    _items.Add(new TerritoryItem
                    {
                        DbId         = Convert.ToInt32(row["Id"]),
                        Code         = row["code"]?.ToString()?.Trim()       ?? "",
                        NameAr       = row["aname"]?.ToString()?.Trim()      ?? "",
                        NameEn       = row["ename"]?.ToString()?.Trim()      ?? "",
                        City         = row["city"]?.ToString()?.Trim()       ?? "",
                        ParentCode   = row["parent_id"]?.ToString()?.Trim()  ?? "",
                        ParentName   = row["parent_name"]?.ToString()?.Trim()?? "",
                        RepsCount    = Convert.ToInt32(row["reps_count"]),
                        ClientsCount = Convert.ToInt32(row["clients_count"]),
                        IsActive     = row["is_active"] != DBNull.Value && Convert.ToBoolean(row["is_active"]),
                        Notes        = row["notes"]?.ToString()?.Trim()      ?? ""
                    });
                }
                // This count text is also used as the print subheading in BtnPrint_Click.
                txtRecordsCount.Text = _language == 0
                    ? $"{_items.Count} منطقة"
                    : $"{_items.Count} territories";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ══════════════════════════════════════════════════════════════
        //  SAVE
        // ══════════════════════════════════════════════════════════════
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // An empty _editId means an insert, which needs add permission. Otherwise the record
            // is being edited, which needs edit permission.
            if (string.IsNullOrEmpty(_editId)
                ? !PermissionGate.CanAdd("salesreps")
                : !PermissionGate.CanEdit("salesreps"))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }

            try
            {
                string nameAr = txtNameAr.Text?.Trim() ?? "";
                string nameEn = txtNameEn.Text?.Trim() ?? "";

                // Either name alone is enough. Only the case where both names are blank is
                // rejected.
                if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn))
                {
                    msgs.Show(_language == 0 ? "يرجى إدخال اسم المنطقة" : "Enter territory name");
                    return;
                }

                // City, notes and parent are escaped here. The two names are escaped inline in the
                // SQL instead, because their unescaped values also go into the sync row.
                string city       = DatabaseHelper.SafeString(txtCity.Text?.Trim() ?? "");
                string parentCode = cmbParent.SelectedValue?.ToString()?.Trim() ?? "";
                // A chosen parent is written as a quoted N'' literal. No parent is written as a
                // bare NULL.
                string parentVal  = string.IsNullOrEmpty(parentCode) ? "NULL"
                                    : $"N'{DatabaseHelper.SafeString(parentCode)}'";
                // If SelectedValue is not an int, the record is saved as active (1).
                int    isActive   = cmbActive.SelectedValue is int v ? v : 1;
                string notes      = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                // The UPDATE finds the row by code, because the form tracks records by code rather
                // than by Id.
                if (!string.IsNullOrEmpty(_editId))
                {
                    // ── UPDATE ──
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE {TABLE_NAME} SET
                            aname       = N'{DatabaseHelper.SafeString(nameAr)}',
                            ename       = N'{DatabaseHelper.SafeString(nameEn)}',
                            city        = N'{city}',
                            parent_id   = {parentVal},
                            is_active   = {isActive},
                            notes       = N'{notes}',
                            modified_by = {App.UserCode},
                            modified_date = GETDATE()
                        WHERE code = N'{DatabaseHelper.SafeString(_editId)}'");

                    if (_syncService != null)
                    {
                        // The numeric Id is looked up after the update because the sync service
                        // tracks rows by Id. The same anonymous object is passed as both arguments
                        // to TrackUpdate.
                        int existingId = DatabaseHelper.ExecuteScalar<int>(
                            $"SELECT Id FROM {TABLE_NAME} WHERE code = N'{DatabaseHelper.SafeString(_editId)}'");
                        // In the sync row, parent_id is an empty string when no parent is chosen,
                        // while the database receives NULL.
                        var row = new
                        {
                            code = _editId, aname = nameAr, ename = nameEn,
                            city, parent_id = parentCode,
                            is_active = isActive == 1, notes
                        };
                        _syncService.TrackUpdate(TABLE_NAME, existingId, row, row);
                    }

                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // ── INSERT ──
                    string newCode = DatabaseHelper.GenerateSequentialCode(
                        TABLE_NAME, "code", "TER-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                            (code, aname, ename, city, parent_id, is_active, notes, is_deleted,
                             company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            (@code,
                             N'{DatabaseHelper.SafeString(nameAr)}', N'{DatabaseHelper.SafeString(nameEn)}',
                             N'{city}', {parentVal}, {isActive}, N'{notes}', 0,
                             {App.CompanyId}, {App.UserCode}, GETDATE(),
                             {App.UserCode}, N'{Environment.MachineName}')",
                        0,
                        null);
                    // GenerateSequentialCode above receives an INSERT template with an @code
                    // placeholder, the prefix "TER-" and the value 4, and returns the code it
                    // used. Iding is given the user code and pc_nm the machine name. The new row's
                    // Id is then taken as the highest Id in the table.
                    int insertedId = DatabaseHelper.ExecuteScalar<int>($"SELECT MAX(Id) FROM {TABLE_NAME}");

                    if (_syncService != null)
                    {
                        var row = new
                        {
                            code = newCode, aname = nameAr, ename = nameEn,
                            city, parent_id = parentCode,
                            is_active = isActive == 1, notes
                        };
                        // The inserted row is reported to the sync service under the Id read just
                        // above.
                        _syncService.TrackInsert(TABLE_NAME, insertedId, row);
                    }

                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode :
                                                  "✅ Saved: " + newCode, true);
                }

                // The parent combo is reloaded so a new or renamed territory appears as a parent
                // choice. BtnNew_Click runs last so its SelectedIndex = 0 applies to the rebuilt
                // list.
                LoadData();
                LoadParentCombo();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        
        // ══════════════════════════════════════════════════════════════
        //  CRUD BUTTONS
        // ══════════════════════════════════════════════════════════════
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Clearing _editId switches Save to insert mode and makes Delete do nothing. The code
            // box only shows a placeholder, because the real code is generated on save.
            _editId        = "";
            txtCode.Text   = _language == 0 ? "(تلقائي)" : "(Auto)";
            txtNameAr.Text = "";
            txtNameEn.Text = "";
            txtCity.Text   = "";
            txtNotes.Text  = "";
            cmbParent.SelectedIndex = 0;
            cmbActive.SelectedIndex = 0;
            txtNameAr.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Delete works only on a record that was loaded from the grid.
            if (_editId == "") return;

            var item = _items.FirstOrDefault(x => x.Code == _editId);
            if (item == null) return;

            // The counts come from the last LoadData. For example, RepsCount 2 and ClientsCount 0
            // still blocks the delete, because either count above zero is enough.
            if (item.RepsCount > 0 || item.ClientsCount > 0)
            {
                msgs.Show(_language == 0
                    ? $"لا يمكن حذف المنطقة — مرتبطة بـ {item.RepsCount} مندوب و {item.ClientsCount} عميل"
                    : $"Cannot delete — linked to {item.RepsCount} reps and {item.ClientsCount} clients");
                return;
            }

            // The delete goes ahead only if msk_ask.Show returns true.
            if (!msk_ask.Show(_language == 0
                ? "هل تريد حذف هذه المنطقة؟"
                : "Delete this territory?")) return;

            try
            {
                // This is a soft delete: the row stays and is_deleted is set to 1, so LoadData and
                // LoadParentCombo stop listing it. The Id is read first so it can be sent to the
                // sync service.
                int existingId = DatabaseHelper.ExecuteScalar<int>(
                    $"SELECT Id FROM {TABLE_NAME} WHERE code = N'{DatabaseHelper.SafeString(_editId)}'");
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE {TABLE_NAME}
                    SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE()
                    WHERE code = N'{DatabaseHelper.SafeString(_editId)}'");

                if (_syncService != null)
                {
                    // The sync row for a delete carries only the code and the deleted flag.
                    var row = new { code = _editId, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, existingId, row, row);
                }

                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                LoadParentCombo();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ══════════════════════════════════════════════════════════════
        //  GRID SELECTION
        // ══════════════════════════════════════════════════════════════
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // If the selection is cleared or is not a TerritoryItem, the form keeps its current
            // contents.
            if (dgData.SelectedItem is TerritoryItem item)
            {
                _editId        = item.Code;
                txtCode.Text   = item.Code;
                txtNameAr.Text = item.NameAr;
                txtNameEn.Text = item.NameEn;
                txtCity.Text   = item.City;
                // LoadParentCombo lists only active parents, so an inactive parent would have no
                // matching entry. For example, if the parent TER-0003 is inactive, it is added
                // here under its name, or under its code when the name is empty, and the list is
                // refreshed so SelectedValue can select it.
                if (!string.IsNullOrEmpty(item.ParentCode)
                    && cmbParent.ItemsSource is List<KeyValuePair<string, string>> parentList
                    && !parentList.Any(p => p.Key == item.ParentCode))
                {
                    parentList.Add(new(item.ParentCode,
                        string.IsNullOrEmpty(item.ParentName) ? item.ParentCode : item.ParentName));
                    cmbParent.Items.Refresh();
                }
                cmbParent.SelectedValue = item.ParentCode;
                // IsActive is a bool, so this picks key 1 for true and key 0 for false.
                cmbActive.SelectedValue = item.IsActive != false ? 1 : 0;
                txtNotes.Text  = item.Notes;
            }
        }

        // ══════════════════════════════════════════════════════════════
        //  HELP
        // ══════════════════════════════════════════════════════════════
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window opens in the page's language and theme, owned by the host window,
            // and is modal.
            var help = new TerritoriesHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        // ══════════════════════════════════════════════════════════════
        //  PRINT
        // ══════════════════════════════════════════════════════════════
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows, printing stops and shows an error status.
                if (_items.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return;
                }

                // The report gets its data through static fields on App. All column settings are
                // reset first so values left by an earlier report do not carry over.
                App.rep_hed1      = txtPageTitle.Text;
                App.rep_sub_hed1  = txtRecordsCount.Text;
                App.rep_sub_hed2  = "";
                App.rep_sub_hed3  = "";
                App.rep_sub_hed4  = "";

                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++)
                {
                    App.ssrep_cols_w[i] = 0;
                    App.ssrep_cols_h[i] = -30;
                    App.srep_cols[i]    = "";
                }
                for (int i = 0; i <= 2; i++)
                {
                    App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0;
                    App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0;
                }
                for (int i = 1; i <= 9;  i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";

                // Only columns 1 to 8 get widths and headers. The headers are read from the grid
                // columns, so the printout matches the current language. The notes column is not
                // printed.
                App.rep_cols_w[1] = 2;
                App.rep_cols_w[2] = 6;
                App.rep_cols_w[3] = 6;
                App.rep_cols_w[4] = 4;
                App.rep_cols_w[5] = 5;
                App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2;
                App.rep_cols_w[8] = 2;

                App.rep_cols[1] = colCode.Header?.ToString()    ?? "";
                App.rep_cols[2] = colNameAr.Header?.ToString()  ?? "";
                App.rep_cols[3] = colNameEn.Header?.ToString()  ?? "";
                App.rep_cols[4] = colCity.Header?.ToString()    ?? "";
                App.rep_cols[5] = colParent.Header?.ToString()  ?? "";
                App.rep_cols[6] = colRepsCount.Header?.ToString() ?? "";
                App.rep_cols[7] = colClientsCount.Header?.ToString() ?? "";
                App.rep_cols[8] = colActive.Header?.ToString()  ?? "";

                // Every data array is allocated with one more slot than there are rows. Only data1
                // to data8 are filled, and every other slot stays null.
                int n = _items.Count + 1;
                App.data1  = new string[n]; App.data2  = new string[n];
                App.data3  = new string[n]; App.data4  = new string[n];
                App.data5  = new string[n]; App.data6  = new string[n];
                App.data7  = new string[n]; App.data8  = new string[n];
                App.data9  = new string[n]; App.data10 = new string[n];
                App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n];
                App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n];
                App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n];
                App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n];
                App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6 = new string[n];
                App.datasignature7 = new string[n]; App.datasignature8 = new string[n];
                App.datasignature9 = new string[n]; App.datasignature10= new string[n];
                App.datasignature11= new string[n]; App.datasignature12= new string[n];
                App.datasignature13= new string[n]; App.datasignature14= new string[n];
                App.datalast1  = new string[n]; App.datalast2  = new string[n];
                App.datalast3  = new string[n]; App.datalast4  = new string[n];
                App.datalast5  = new string[n]; App.datalast6  = new string[n];
                App.datalast7  = new string[n]; App.datalast8  = new string[n];
                App.datalast9  = new string[n]; App.datalast10 = new string[n];
                App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];

                // Row i of the grid fills index i of data1 to data8, in the same column order as
                // the headers above.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].NameAr;
                    App.data3[i] = _items[i].NameEn;
                    App.data4[i] = _items[i].City;
                    App.data5[i] = _items[i].ParentName;
                    App.data6[i] = _items[i].RepsCount.ToString();
                    App.data7[i] = _items[i].ClientsCount.ToString();
                    App.data8[i] = _items[i].ActiveDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // The preview is shown modally with the page title and the current theme.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        

        // ══════════════════════════════════════════════════════════════
        //  WINDOW CONTROLS
        // ══════════════════════════════════════════════════════════════
        private void BtnMinimize_Click(object s, RoutedEventArgs e)
            => this.Visibility = Visibility.Collapsed;

        /// <summary>
        /// When the page is hosted in the desktop window, that window closes it. Otherwise the page
        /// removes itself from its parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop host)
            {
                host.CloseCurrentPage();
                return;
            }
            if (Parent is ContentControl holder)
                holder.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored, so the status text and indicator still update.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator gets one fixed color for success and another for failure.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ══════════════════════════════════════════════════════════════
        //  THEME / LANGUAGE
        // ══════════════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // The flag is stored first so the later cardForm line uses the new mode. The page's
            // resource brushes are replaced by key for each mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"]  = TB("#0F172A");
                Resources["CardBackgroundBrush"]  = TB("#1E293B");
                Resources["GridHeaderBrush"]      = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"]         = TB("#1E293B");
                Resources["GridAltRowBrush"]      = TB("#273548");
                Resources["GridTextBrush"]        = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"]     = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"]  = TB("#F1F5F9");
                Resources["CardBackgroundBrush"]  = Brushes.White;
                Resources["GridHeaderBrush"]      = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"]         = Brushes.White;
                Resources["GridAltRowBrush"]      = TB("#F8FAFC");
                Resources["GridTextBrush"]        = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"]     = TB("#CBD5E1");
            }
            // The form card's background is set directly as well as through the resources.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // The grid items are refreshed so the rows are redrawn with the new brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a new solid brush from a hex color string on each call.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Language 0 gives Arabic text with right-to-left layout, and any other value gives
            // English with left-to-right layout. The column headers set here are also copied into
            // the print header fields.
            if (_language == 0) // Arabic
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text    = "المناطق";
                txtPageSubtitle.Text = "تعريف وإدارة المناطق الجغرافية للمندوبين";
                lblGridTitle.Text    = "قائمة المناطق";
                txtStatus.Text       = "جاهز";

                lblCode.Text    = "🔢 الكود:";
                lblNameAr.Text  = "🗺️ الاسم (عربي):";
                lblNameEn.Text  = "🗺️ الاسم (إنجليزي):";
                lblCity.Text    = "🏙️ المدينة:";
                lblParent.Text  = "📂 المنطقة الرئيسية:";
                lblActive.Text  = "✅ الحالة:";
                lblNotes.Text   = "📎 ملاحظات:";

                txtSaveBtn.Text   = "حفظ";
                txtNewBtn.Text    = "جديد";
                txtDeleteBtn.Text = "حذف";

                colCode.Header        = "الكود";
                colNameAr.Header      = "الاسم (عربي)";
                colNameEn.Header      = "الاسم (إنجليزي)";
                colCity.Header        = "المدينة";
                colParent.Header      = "المنطقة الرئيسية";
                colRepsCount.Header   = "المندوبين";
                colClientsCount.Header= "العملاء";
                colActive.Header      = "الحالة";
                colNotes.Header       = "ملاحظات";

                txtHint.Text = "💡 المناطق تُستخدم لتوزيع المندوبين والعملاء جغرافياً";
            }
            else // English
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text    = "Territories";
                txtPageSubtitle.Text = "Define and manage geographic territories for sales reps";
                lblGridTitle.Text    = "Territories List";
                txtStatus.Text       = "Ready";

                lblCode.Text    = "🔢 Code:";
                lblNameAr.Text  = "🗺️ Name (Ar):";
                lblNameEn.Text  = "🗺️ Name (En):";
                lblCity.Text    = "🏙️ City:";
                lblParent.Text  = "📂 Parent Territory:";
                lblActive.Text  = "✅ Status:";
                lblNotes.Text   = "📎 Notes:";

                txtSaveBtn.Text   = "Save";
                txtNewBtn.Text    = "New";
                txtDeleteBtn.Text = "Delete";

                colCode.Header        = "Code";
                colNameAr.Header      = "Name (Ar)";
                colNameEn.Header      = "Name (En)";
                colCity.Header        = "City";
                colParent.Header      = "Parent Territory";
                colRepsCount.Header   = "Reps";
                colClientsCount.Header= "Clients";
                colActive.Header      = "Status";
                colNotes.Header       = "Notes";

                txtHint.Text = "💡 Territories are used to distribute reps and clients geographically";
            }
        }
    }
}
