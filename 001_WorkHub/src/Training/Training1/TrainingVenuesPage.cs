/*
 * Lists, edits and prints training venues stored in the training_venues table. LoadData reads
 * every row into _allRows as display-ready VenueRow objects, and UpdateStats and ApplySearch then
 * derive the counters and the grid contents from that list. Selecting a grid row fills the form
 * and switches to edit mode keyed by _editCode; BtnSave_Click then either updates that code or
 * inserts a row with a code from GenerateNextCode, and it reports the change to the SyncService
 * when one exists. Each save or delete ends with ClearForm and LoadData, so the list always
 * reflects the last read from the table. Printing copies the grid's current rows into static App
 * report arrays before it opens a preview window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Training.Training1
{
    public partial class TrainingVenuesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Set once in the constructor. A value of 0 selects the Arabic strings and a right-to-left
        /// layout across the page; any other value selects English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Kept so that the print preview gets the same theme as the page. ApplyTheme updates it.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Set when a grid row is selected and reset by ClearForm. BtnSave_Click uses it to choose
        /// between UPDATE and INSERT and between the edit and add permission checks.
        /// </summary>
        private bool _isEditMode;
        /// <summary>
        /// Holds the code of the row being edited and is empty otherwise. The update path runs only
        /// when edit mode is on and this code is non-empty.
        /// </summary>
        private string _editCode = "";
        private List<VenueRow> _allRows = new();
        /// <summary>
        /// Null when no connection string is set or when construction throws. Every tracking call
        /// checks it first, so saves still reach the database without sync.
        /// </summary>
        private readonly SyncService? _syncService;

        /// <summary>
        /// The venue-type combo box's SelectedIndex is read as an index into this array when
        /// saving, and Array.IndexOf on it sets that index when a row is selected. The combo items
        /// therefore have to follow this order.
        /// </summary>
        private static readonly string[] VenueTypeKeys = new[] { "Room", "Hall", "Lab", "Online", "Outdoor" };

        public TrainingVenuesPage()
        {
            InitializeComponent();
            // If access is refused, the constructor returns here, so the language, theme, sync
            // service and data load are all skipped.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "training", autoClose: true)) return;
            // Runs on every Loaded event, and each run reapplies the button permissions for the
            // "training" area.
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "training");
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Any failure while creating the sync service is swallowed, which leaves _syncService
            // null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }
            // ApplyLanguage sets the status bar to "Ready", and LoadData's UpdateStatus then
            // overwrites it with the loaded count or the error message.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
        }

        /// <summary>
        /// Returns one more than the largest numeric code in the table, and non-numeric codes count
        /// as 0. For example, codes "3", "7" and "A1" give 7, so the result is "8". An empty table
        /// gives ISNULL 0, so the result is "1".
        /// </summary>
        private string GenerateNextCode()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT ISNULL(MAX(CAST(
                        CASE WHEN ISNUMERIC(code) = 1 THEN code ELSE '0' END 
                        AS INT)), 0) AS max_code 
                    FROM training_venues 
                     ");
                if (dt.Rows.Count > 0) return (Convert.ToInt32(dt.Rows[0]["max_code"]) + 1).ToString();
            }
            catch { }
            // A failed query also falls back to "1".
            return "1";
        }

        // ══════════════════════════════════════════
        //  LOAD DATA
        // ══════════════════════════════════════════
        private void LoadData()
        {
            try
            {
                // Rows arrive sorted by Arabic name, and the grid keeps that order after
                // filtering.
                var dt = DatabaseHelper.ExecuteQuery("SELECT * FROM training_venues  ORDER BY aname");
                // A new list is built on each load, so rows removed from the table disappear from
                // the grid.
                _allRows = new();
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    // A DBNull flag counts as false, and a DBNull capacity becomes 0 on the next
                    // lines.
                    var isAct = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]);
                    var proj = r["has_projector"] != DBNull.Value && Convert.ToBoolean(r["has_projector"]);
                    var inet = r["has_internet"] != DBNull.Value && Convert.ToBoolean(r["has_internet"]);
                    var cap = r["capacity"] != DBNull.Value ? Convert.ToInt32(r["capacity"]) : 0;
                    var vt = r["venue_type"]?.ToString() ?? "";
                    var (typeName, typeBg, typeFg) = GetTypeStyle(vt);
                    // Both facilities give both icons, one gives a single icon, and neither is
                    // replaced by a dash below.
                    var facIcons = (proj ? "📽️" : "") + (inet ? "🌐" : "");
                    if (string.IsNullOrEmpty(facIcons)) facIcons = "—";

                    _allRows.Add(new VenueRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        code = r["code"]?.ToString() ?? "",
                        aname = r["aname"]?.ToString() ?? "",
                        ename = r["ename"]?.ToString() ?? "",
                        display_name = _language == 0 ? (r["aname"]?.ToString() ?? "") : (r["ename"]?.ToString() ?? ""),
                        venue_type = vt,
                        type_display = typeName,
                        type_bg = ToBrush(typeBg),
                        type_fg = ToBrush(typeFg),
                        address = r["address"]?.ToString() ?? "",
                        capacity = cap,
                        capacity_display = cap > 0 ? cap.ToString() : "—",
                        contact_phone = r["contact_phone"]?.ToString() ?? "",
                        has_projector = proj,
                        has_internet = inet,
                        is_active = isAct,
                        facilities_icons = facIcons,
                        active_icon = isAct ? "✅" : "⬜",
                    });
                }
                // Stats always cover the full list, while ApplySearch reapplies the current search
                // text, so a reload keeps the user's filter.
                UpdateStats();
                ApplySearch();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} قاعة" : $"Loaded {_allRows.Count} venues", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Returns the localized label with background and foreground hex colours. An unknown type
        /// keeps its raw text and gets the neutral colour pair.
        /// </summary>
        private (string, string, string) GetTypeStyle(string vt)
        {
            return vt switch
            {
                "Room" => (_language == 0 ? "قاعة" : "Room", "#DBEAFE", "#1E40AF"),
                "Hall" => (_language == 0 ? "صالة" : "Hall", "#F3E8FF", "#581C87"),
                "Lab" => (_language == 0 ? "مختبر" : "Lab", "#DCFCE7", "#166534"),
                "Online" => (_language == 0 ? "أونلاين" : "Online", "#ECFEFF", "#164E63"),
                "Outdoor" => (_language == 0 ? "خارجي" : "Outdoor", "#FEF3C7", "#92400E"),
                _ => (vt, "#F1F5F9", "#475569"),
            };
        }

        /// <summary>
        /// Total counts every row, but the other counters only count active rows. For example,
        /// active venues of 30 and 20 plus an inactive one of 50 show a Total Capacity of 50.
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatActive.Text = _allRows.Count(r => r.is_active).ToString();
            txtStatCapacity.Text = _allRows.Where(r => r.is_active).Sum(r => r.capacity).ToString();
            txtStatProjector.Text = _allRows.Count(r => r.has_projector && r.is_active).ToString();
            txtStatInternet.Text = _allRows.Count(r => r.has_internet && r.is_active).ToString();
        }

        /// <summary>
        /// Matches the text as a case-insensitive substring of the Arabic name, English name,
        /// address or localized type label. An empty box shows all rows.
        /// </summary>
        private void ApplySearch()
        {
            var s = txtSearch.Text?.Trim().ToLower() ?? "";
            // Both branches assign a new List, which BtnPrint_Click relies on when it casts
            // ItemsSource back to List<VenueRow>.
            dgVenues.ItemsSource = string.IsNullOrEmpty(s) ? _allRows.ToList() :
                _allRows.Where(r => r.aname.ToLower().Contains(s) || r.ename.ToLower().Contains(s) || r.address.ToLower().Contains(s) || r.type_display.ToLower().Contains(s)).ToList();
        }

        // ══════════════════════════════════════════
        //  SAVE
        // ══════════════════════════════════════════
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Edit mode needs CanEdit and add mode needs CanAdd. The check runs before any input
            // is read.
            if (!(_isEditMode ? Work_Hub.Services.PermissionGate.CanEdit("training") : Work_Hub.Services.PermissionGate.CanAdd("training")))
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                var aName = txtAName.Text?.Trim() ?? ""; var eName = txtEName.Text?.Trim() ?? "";
                // One of the two names is enough; only both being empty stops the save.
                if (string.IsNullOrEmpty(aName) && string.IsNullOrEmpty(eName)) { UpdateStatus(_language == 0 ? "أدخل الاسم" : "Enter name", false); return; }
                // Empty or non-numeric capacity leaves cap at 0, which the grid shows as a dash.
                int.TryParse(txtCapacity.Text?.Trim(), out int cap);
                // A missing or out-of-range selection falls back to "Room".
                var vt = cmbVenueType.SelectedIndex >= 0 && cmbVenueType.SelectedIndex < VenueTypeKeys.Length ? VenueTypeKeys[cmbVenueType.SelectedIndex] : "Room";
                bool proj = chkProjector.IsChecked == true; bool inet = chkInternet.IsChecked == true; bool active = chkActive.IsChecked == true;

                // Updates find the row by its code, not by Id.
                if (_isEditMode && !string.IsNullOrEmpty(_editCode))
                {
                    // EscapeText trims each free-text field and doubles its single quotes; the
                    // venue type can only be one of the fixed keys.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE training_venues SET
                            aname=N'{EscapeText(txtAName)}', ename=N'{EscapeText(txtEName)}',
                            venue_type=N'{vt}', address=N'{EscapeText(txtAddress)}',
                            capacity={cap}, contact_phone=N'{EscapeText(txtPhone)}',
                            has_projector={(proj ? 1 : 0)}, has_internet={(inet ? 1 : 0)},
                            is_active={(active ? 1 : 0)},
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE code=N'{_editCode.Replace("'", "''")}'  ");
                    if (_syncService != null)
                    {
                        // The same object goes in as both arguments of TrackUpdate, with the text
                        // box values as typed rather than trimmed.
                        var up = new { code = _editCode, aname = txtAName.Text, ename = txtEName.Text,
                            venue_type = vt, address = txtAddress.Text, capacity = cap,
                            contact_phone = txtPhone.Text, has_projector = proj, has_internet = inet, is_active = active };
                        _syncService.TrackUpdate("training_venues", 0, up, up);
                    }

                    UpdateStatus(_language == 0 ? "تم التعديل" : "Updated", true);
                }
                else
                {
                    // The code is computed just before the insert, from the table as it stands at
                    // that moment.
                    var nextCode = GenerateNextCode();
                    // Only the insert writes company_id, from App.CompanyId; updates leave it
                    // unchanged.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO training_venues
                            (code, aname, ename, venue_type, address, capacity, contact_phone,
                             has_projector, has_internet, is_active, company_id, Iding, pc_nm)
                        VALUES
                            (N'{nextCode}', N'{EscapeText(txtAName)}', N'{EscapeText(txtEName)}', N'{vt}', N'{EscapeText(txtAddress)}',
                             {cap}, N'{EscapeText(txtPhone)}', {(proj ? 1 : 0)}, {(inet ? 1 : 0)},
                             {(active ? 1 : 0)}, {App.CompanyId}, {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        // The Id handed to TrackInsert is read as the largest Id in the table
                        // after the insert.
                        var newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM training_venues");
                        var ins = new { code = nextCode, aname = txtAName.Text, ename = txtEName.Text,
                            venue_type = vt, address = txtAddress.Text, capacity = cap,
                            contact_phone = txtPhone.Text, has_projector = proj, has_internet = inet, is_active = active };
                        _syncService.TrackInsert("training_venues", newId, ins);
                    }

                    UpdateStatus(_language == 0 ? "تم الحفظ (كود: " + nextCode + ")" : "Saved (Code: " + nextCode + ")", true);
                }
                // Clearing first resets edit mode, so the next save is an insert. The reload then
                // refreshes the grid and the counters.
                ClearForm(); LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selected row, and the delete only proceeds after the user
            // confirms Yes.
            if (dgVenues.SelectedItem is not VenueRow row) return;
            if (MessageBox.Show(_language == 0 ? "حذف '" + row.display_name + "'؟" : "Delete '" + row.display_name + "'?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                // Deletes by code, with single quotes doubled.
                DatabaseHelper.ExecuteNonQuery("DELETE FROM training_venues WHERE code=N'" + row.code.Replace("'", "''") + "'  ");
                if (_syncService != null)
                {
                    var d = new { code = row.code.Replace("'", "''") };
                    _syncService.TrackDelete("training_venues", 0, d);
                }

                // The form is cleared because it may still show the deleted row.
                ClearForm(); LoadData(); UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Selecting a row puts the form into edit mode with that row's values. When ClearForm sets
        /// SelectedItem to null, the pattern check below returns early.
        /// </summary>
        private void DgVenues_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (dgVenues.SelectedItem is not VenueRow row) return;
            _isEditMode = true; _editCode = row.code;
            txtCode.Text = row.code; txtCode.IsReadOnly = true;
            txtAName.Text = row.aname; txtEName.Text = row.ename;
            // A type not in VenueTypeKeys gives -1, which is then reset to index 0.
            cmbVenueType.SelectedIndex = Array.IndexOf(VenueTypeKeys, row.venue_type);
            if (cmbVenueType.SelectedIndex < 0) cmbVenueType.SelectedIndex = 0;
            // Capacity 0 shows as an empty box, and saving again stores 0.
            txtCapacity.Text = row.capacity > 0 ? row.capacity.ToString() : "";
            txtPhone.Text = row.contact_phone;
            txtAddress.Text = row.address;
            chkProjector.IsChecked = row.has_projector;
            chkInternet.IsChecked = row.has_internet;
            chkActive.IsChecked = row.is_active;
            txtFormTitle.Text = _language == 0 ? "تعديل القاعة" : "Edit Venue";
            txtSaveBtn.Text = _language == 0 ? "تحديث" : "Update";
        }

        private void ClearForm()
        {
            _isEditMode = false; _editCode = "";
            foreach (var t in new[] { txtCode, txtAName, txtEName, txtCapacity, txtPhone, txtAddress })
                t.Text = "";
            // The code box stays read-only in both modes because codes are generated.
            txtCode.IsReadOnly = true;
            cmbVenueType.SelectedIndex = 0;
            // New venues default to active.
            chkProjector.IsChecked = false; chkInternet.IsChecked = false; chkActive.IsChecked = true;
            dgVenues.SelectedItem = null;
            txtFormTitle.Text = _language == 0 ? "إضافة قاعة جديدة" : "Add New Venue";
            txtSaveBtn.Text = _language == 0 ? "حفظ" : "Save";
        }

        /// <summary>
        /// The preview window receives the report through static App fields, which are reset and
        /// refilled here on each print.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an empty list stops printing; the rows printed come from the grid's current
                // source.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات للطباعة" : "No data to print", false); return; }
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // These loops reset the headers and widths left by any earlier report.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Five report columns are used, so every column from mc through 26 is zeroed
                // below.
                int mc = 6;
                // Headers are copied from the first five grid columns in order, so that order must
                // match data1 to data5 below.
                App.rep_cols[1] = dgVenues.Columns[0].Header?.ToString() ?? "";
                App.rep_cols[2] = dgVenues.Columns[1].Header?.ToString() ?? "";
                App.rep_cols[3] = dgVenues.Columns[2].Header?.ToString() ?? "";
                App.rep_cols[4] = dgVenues.Columns[3].Header?.ToString() ?? "";
                App.rep_cols[5] = dgVenues.Columns[4].Header?.ToString() ?? "";
                App.rep_cols_w[1] = 7; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 5; App.rep_cols_w[5] = 2;
                for (int i = mc; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // The arrays get one slot more than the full row count. The filtered source is
                // never longer, so the indexes below stay in range, and the extra slots stay null.
                int rc = _allRows.Count + 1;
                // Every data, signature and last-row array is replaced even though only data1 to
                // data5 are filled, so no values from an earlier report remain.
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc];
                App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc];
                App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc];
                App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
                App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc];
                App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc];
                App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc];
                App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
                App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc];
                App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];

                // Uses the filtered grid list when the cast succeeds and falls back to every row
                // otherwise.
                var src = dgVenues.ItemsSource as List<VenueRow> ?? _allRows;
                for (int i = 0; i < src.Count; i++)
                {
                    var r = src[i];
                    App.data1[i] = r.display_name;
                    App.data2[i] = r.type_display;
                    App.data3[i] = r.capacity > 0 ? r.capacity.ToString() : "—";
                    var facs = new List<string>();
                    if (r.has_projector) facs.Add(_language == 0 ? "بروجكتور" : "Projector");
                    if (r.has_internet) facs.Add(_language == 0 ? "إنترنت" : "Internet");
                    // Facilities are written out as words joined by commas, with a dash when there
                    // are none.
                    App.data4[i] = facs.Count > 0 ? string.Join(", ", facs) : "—";
                    App.data5[i] = r.is_active ? (_language == 0 ? "نعم" : "Yes") : (_language == 0 ? "لا" : "No");
                }
                App.ReportName = txtPageTitle.Text;
                var previewWindow = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                // ShowDialog blocks until the preview closes, and only then is the status shown.
                previewWindow.ApplyTheme(_isDarkMode); previewWindow.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e) => ClearForm();
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) => ApplySearch();

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        { ClearForm(); LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        { var win = new Work_Hub.Windows.TrainingVenueHelpWindow(_language) { Owner = Window.GetWindow(this) }; win.ShowDialog(); }

        /// <summary>
        /// Only collapses the control; its state and data stay in place.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop window the page is closed through CloseCurrentPage; otherwise it
            // is detached from a ContentControl parent, and in any other host nothing happens.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool isSuccess)
        {
            // A failing toast is ignored so that the status bar still updates. The indicator turns
            // green for success and red for failure.
            try { Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        // ══════════════════════════════════════════
        //  THEME & LANGUAGE
        // ══════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) { mainGrid.Background = ToBrush("#0F172A"); Resources["PageBackgroundBrush"] = ToBrush("#0F172A"); Resources["CardBackgroundBrush"] = ToBrush("#1E293B"); Resources["LabelForegroundBrush"] = ToBrush("#94A3B8"); Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0"); Resources["BorderBrush"] = ToBrush("#334155"); }
            else { mainGrid.Background = ToBrush("#F1F5F9"); Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White); Resources["LabelForegroundBrush"] = ToBrush("#64748B"); Resources["ValueForegroundBrush"] = ToBrush("#1E293B"); Resources["BorderBrush"] = ToBrush("#E2E8F0"); }
        }

        /// <summary>
        /// ColorConverter throws on text that is not a colour, so only valid hex strings should
        /// reach this helper.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets only static labels. Grid row text such as type names and display names is localized
        /// in LoadData, so a language change needs a reload as well.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "قاعات التدريب" : "Training Venues";
            txtPageSubtitle.Text = ar ? "إدارة قاعات ومواقع التدريب" : "Manage training rooms & locations";
            lblStatTotal.Text = ar ? "الإجمالي" : "Total"; lblStatActive.Text = ar ? "نشط" : "Active";
            lblStatCapacity.Text = ar ? "إجمالي السعة" : "Total Capacity"; lblStatProjector.Text = ar ? "بروجكتور" : "Projector"; lblStatInternet.Text = ar ? "إنترنت" : "Internet";
            txtFormTitle.Text = ar ? "إضافة قاعة جديدة" : "Add New Venue";
            lblCode.Text = ar ? "الكود (تلقائي)" : "Code (Auto)"; lblAName.Text = ar ? "الاسم بالعربي" : "Arabic Name";
            lblEName.Text = ar ? "الاسم بالإنجليزي" : "English Name"; lblVenueType.Text = ar ? "نوع القاعة" : "Venue Type";
            lblCapacity.Text = ar ? "السعة" : "Capacity"; lblPhone.Text = ar ? "هاتف الاتصال" : "Contact Phone";
            lblAddress.Text = ar ? "العنوان" : "Address"; lblProjector.Text = ar ? "📽️ بروجكتور" : "📽️ Projector";
            lblInternet.Text = ar ? "🌐 إنترنت" : "🌐 Internet"; lblActive.Text = ar ? "✅ نشط" : "✅ Active";
            vtRoom.Content = ar ? "قاعة" : "Room"; vtHall.Content = ar ? "صالة" : "Hall";
            vtLab.Content = ar ? "مختبر" : "Lab"; vtOnline.Content = ar ? "أونلاين" : "Online"; vtOutdoor.Content = ar ? "خارجي" : "Outdoor";
            txtSaveBtn.Text = ar ? "حفظ" : "Save"; txtClearBtn.Text = ar ? "جديد" : "New";
            txtSearch.ToolTip = ar ? "بحث بالاسم أو العنوان" : "Search by name or address";
            // These headers are also the report column headings that BtnPrint_Click copies.
            colName.Header = ar ? "الاسم" : "Name"; colType.Header = ar ? "النوع" : "Type";
            colCapacity.Header = ar ? "السعة" : "Capacity"; colFacilities.Header = ar ? "المرافق" : "Facilities"; colActive.Header = ar ? "نشط" : "Active";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }

        // ── Helper ──
        internal static string EscapeText(TextBox t) => t.Text?.Trim().Replace("'", "''") ?? "";
    }
}
