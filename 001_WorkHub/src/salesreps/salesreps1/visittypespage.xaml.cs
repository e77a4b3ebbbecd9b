/*
 * Lists, adds, edits and soft-deletes visit types stored in the visit_types table, with Arabic or
 * English text and a dark or light theme. The constructor checks access, fills the two yes/no
 * combos, applies language and theme, binds the grid to _items, loads the rows and clears the
 * form. _editId is the shared state: when it is empty Save inserts, and when a grid selection has
 * set it Save updates and Delete soft-deletes that code. Each successful save or delete reloads
 * the grid through LoadData and resets the form through BtnNew_Click. When a SyncService exists,
 * every change is also handed to it for tracking.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.salesreps.salesreps1
{
    public partial class VisitTypesPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Used in the write statements and sync calls, but LoadData's query and the MAX(Id) lookup
        /// spell the table name out directly, so a rename must touch those too.
        /// </summary>
        private const string TABLE_NAME = "visit_types";
        /// <summary>
        /// 0 selects Arabic and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction threw, which is why each
        /// sync call is guarded by a null check.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Bound once as the grid's ItemsSource; LoadData clears and refills this same instance so
        /// the binding stays live.
        /// </summary>
        private ObservableCollection<VisitTypeItem> _items = new();
        /// <summary>
        /// Holds the selected row's Code, not its DbId; an empty string means the form is in
        /// new-record mode.
        /// </summary>
        private string _editId = "";

        public VisitTypesPage()
        {
            InitializeComponent();
            // On denied access the constructor stops here, so combos, grid binding and data
            // loading are all skipped.
            if (!PermissionGate.RequireAccess(this, "salesreps", autoClose: true)) return;
            // Button permissions are applied each time the page raises Loaded rather than during
            // construction.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "salesreps");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Set before any VisitTypeItem is built by LoadData.
            VisitTypeItem.SetLanguage(_language);
            // A failed SyncService construction is swallowed; the page then works without change
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // Must run before BtnNew_Click, which resets both combos to index 0 and so needs their
            // lists in place.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            LoadData();
            // Leaves the page in new-record mode with default field values.
            BtnNew_Click(null, null);
        }

        private void LoadCombos()
        {
            // True for Arabic.
            var l = _language == 0;
            // Key is the 1/0 value written to SQL and Value is the shown text; putting the 1 entry
            // first makes index 0 mean Yes.
            var gpsList = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>
            {
                new(1, l ? "📍 نعم" : "📍 Yes"),
                new(0, l ? "— لا" : "— No")
            };
            cmbRequiresGps.ItemsSource = gpsList;
            cmbRequiresGps.DisplayMemberPath = "Value";
            cmbRequiresGps.SelectedValuePath = "Key";
            cmbRequiresGps.SelectedIndex = 0;

            // Same layout as the GPS list, so index 0 means Active.
            var activeList = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>
            {
                new(1, l ? "✅ نشط" : "✅ Active"),
                new(0, l ? "❌ غير نشط" : "❌ Inactive")
            };
            cmbActive.ItemsSource = activeList;
            cmbActive.DisplayMemberPath = "Value";
            cmbActive.SelectedValuePath = "Key";
            cmbActive.SelectedIndex = 0;
        }

        /// <summary>
        /// On any failure the list stays empty because it was cleared first, the error goes to the
        /// status bar, and the record count text keeps its old value.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                // visits_count matches client_visits.visit_type_id against the type's code, not
                // its Id. A visit with NULL is_deleted is counted, while a visit type with NULL
                // is_deleted fails the = 0 filter and is not listed.
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(
                    "SELECT vt.Id, vt.code, vt.aname, vt.ename, vt.color, vt.requires_gps, vt.is_active, vt.notes,\r\n                    (SELECT COUNT(*) FROM client_visits cv WHERE cv.visit_type_id = vt.code AND ISNULL(cv.is_deleted,0) = 0) AS visits_count\r\n                FROM visit_types vt WHERE vt.is_deleted = 0 ORDER BY vt.code").Rows)
                {
                    // RequiresGps and IsActive become false for NULL columns; visits_count is a
                    // COUNT and so never NULL.
                    _items.Add(new VisitTypeItem
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        NameAr = row["aname"]?.ToString()?.Trim() ?? "",
                        NameEn = row["ename"]?.ToString()?.Trim() ?? "",
                        Color = row["color"]?.ToString()?.Trim() ?? "#F59E0B",
                        RequiresGps = row["requires_gps"] != DBNull.Value && Convert.ToBoolean(row["requires_gps"]),
                        IsActive = row["is_active"] != DBNull.Value && Convert.ToBoolean(row["is_active"]),
                        VisitsCount = Convert.ToInt32(row["visits_count"]),
                        Notes = row["notes"]?.ToString()?.Trim() ?? ""
                    });
                }
                // For example, five loaded rows give "5 types" in English.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} نوع" : $"{_items.Count} types";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Edit permission is checked when a row is selected and add permission otherwise.
            if (!string.IsNullOrEmpty(_editId) ? !PermissionGate.CanEdit("salesreps") : !PermissionGate.CanAdd("salesreps"))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string aN = txtNameAr.Text?.Trim() ?? "", eN = txtNameEn.Text?.Trim() ?? "";
                // At least one of the two names is required; either one alone is accepted.
                if (string.IsNullOrEmpty(aN) && string.IsNullOrEmpty(eN))
                { msgs.Show(_language == 0 ? "يرجى إدخال اسم نوع الزيارة" : "Enter visit type name"); return; }

                string color = txtColor.Text?.Trim() ?? "#F59E0B";
                // With nothing selected SelectedValue is null, so the value falls back to 1.
                int gps = cmbRequiresGps.SelectedValue is int gv ? gv : 1;
                int active = cmbActive.SelectedValue is int av ? av : 1;
                // Notes are escaped once here, so the SQL below embeds notes without another
                // SafeString call; the other text values are escaped inline.
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                // Update mode: the row is matched by its code.
                if (_editId != "")
                {
                    DatabaseHelper.ExecuteNonQuery(
                        $"UPDATE {TABLE_NAME} SET " +
                        $"aname=N'{DatabaseHelper.SafeString(aN)}', ename=N'{DatabaseHelper.SafeString(eN)}',\r\n                        color=N'{DatabaseHelper.SafeString(color)}', requires_gps={gps}, is_active={active}, notes=N'{notes}',\r\n                        modified_by={App.UserCode}, modified_date=GETDATE()\r\n                        WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    if (_syncService != null)
                    {
                        // The same object is passed as both arguments with 0 as the id, so the
                        // payload identifies the row only by its code.
                        var up = new { code = _editId, aname = aN, ename = eN, color, requires_gps = gps == 1, is_active = active == 1, notes };
                        _syncService.TrackUpdate(TABLE_NAME, 0, up, up);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode receives the prefix, a width of 4 and an INSERT that
                    // uses an @code placeholder; the code it returns is shown in the status
                    // message.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "VT-", 4,
                        $"INSERT INTO {TABLE_NAME}\r\n                        (code, aname, ename, color, requires_gps, is_active, notes, is_deleted,\r\n                         company_id, created_by, created_date, Iding, pc_nm)\r\n                        VALUES (@code, N'{DatabaseHelper.SafeString(aN)}', N'{DatabaseHelper.SafeString(eN)}',\r\n                            N'{DatabaseHelper.SafeString(color)}', {gps}, {active}, N'{notes}', 0,\r\n                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                    // The new row's Id is taken as the table's highest Id, read right after the
                    // insert.
                    int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM visit_types");
                    if (_syncService != null)
                    {
                        var data = new { code = newCode, aname = aN, ename = eN, color, requires_gps = gps == 1, is_active = active == 1, notes };
                        _syncService.TrackInsert(TABLE_NAME, newId, data);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }

                // Reloading first shows the changed row, then the reset puts the form back into
                // new-record mode.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The parameters are nullable so that the constructor and the other handlers can call this
        /// directly with nulls.
        /// </summary>
        private void BtnNew_Click(object? s, RoutedEventArgs? e)
        {
            _editId = "";
            // Only a placeholder; the real code is generated when Save inserts.
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            txtNameAr.Text = "";
            txtNameEn.Text = "";
            txtColor.Text = "#F59E0B";
            txtNotes.Text = "";
            cmbRequiresGps.SelectedIndex = 0;
            cmbActive.SelectedIndex = 0;
            txtNameAr.Focus();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no row is selected.
            if (_editId == "") return;
            // The visit count comes from the loaded list, so it reflects the last LoadData call.
            var item = _items.FirstOrDefault(x => x.Code == _editId);
            if (item == null) return;
            // Deletion is refused while any non-deleted visit refers to this type's code.
            if (item.VisitsCount > 0)
            { msgs.Show(_language == 0 ? $"لا يمكن حذف النوع — مرتبط بـ {item.VisitsCount} زيارة" : $"Cannot delete — linked to {item.VisitsCount} visits"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا النوع؟" : "Delete this type?")) return;
            try
            {
                // Soft delete: the row stays in the table, and LoadData's is_deleted = 0 filter
                // hides it afterwards.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    // The sync payload carries only the code and the deleted flag.
                    var del = new { code = _editId, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, del, del);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // A null selection, such as while _items is being cleared, leaves the form and _editId
            // unchanged.
            if (dgData.SelectedItem is not VisitTypeItem item) return;
            // Switches Save and Delete into edit mode for this code.
            _editId = item.Code;
            txtCode.Text = item.Code;
            txtNameAr.Text = item.NameAr;
            txtNameEn.Text = item.NameEn;
            txtColor.Text = item.Color;
            // Maps true to 1 and false to 0, matching the combo keys.
            cmbRequiresGps.SelectedValue = item.RequiresGps != false ? 1 : 0;
            cmbActive.SelectedValue = item.IsActive != false ? 1 : 0;
            txtNotes.Text = item.Notes;
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opened as a modal dialog owned by this page's window, using the page's current
            // language and theme.
            var w = new VisitTypesHelpWindow(_language); w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this); w.ShowDialog();
        }

        /// <summary>
        /// Fills the App-level report fields and arrays, then opens the preview dialog; every field
        /// is set before ShowDialog.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty list shows a red status and opens no preview.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The title and the record count text become the report headings.
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = txtRecordsCount.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // These loops reset every width, height and column slot before the columns this
                // page uses are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 7; i++) App.rep_cols_h[i] = 0;
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Seven printed columns with relative widths 2, 6, 6, 2, 4, 2 and 7 match rep_cols
                // 1 to 7 below; the color column is not printed.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 6; App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 4; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 7;
                // Headers are taken from the grid columns, so the printout follows the page
                // language set in ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colNameAr.Header?.ToString() ?? "";
                App.rep_cols[3] = colNameEn.Header?.ToString() ?? "";
                App.rep_cols[4] = colRequiresGps.Header?.ToString() ?? "";
                App.rep_cols[5] = colVisitsCount.Header?.ToString() ?? "";
                App.rep_cols[6] = colActive.Header?.ToString() ?? "";
                App.rep_cols[7] = colNotes.Header?.ToString() ?? "";
                // One slot larger than the row count: with 5 items each array has 6 entries and
                // indexes 0 to 4 are filled.
                int n = _items.Count + 1;
                // Every data, signature and last-row array is reallocated, but only data1 to data7
                // receive values below.
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
                App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n];
                App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n];
                App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n];
                App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                // Grid row i goes to index i of each array, in the order LoadData sorted them by
                // code.
                for (int i = 0; i < _items.Count; i++)
                {
                    var item = _items[i];
                    App.data1[i] = item.Code; App.data2[i] = item.NameAr; App.data3[i] = item.NameEn;
                    App.data4[i] = item.RequiresGpsDisplay; App.data5[i] = item.VisitsCount.ToString(); App.data6[i] = item.ActiveDisplay;
                    App.data7[i] = item.Notes;
                }
                App.ReportName = txtPageTitle.Text;
                var previewWindow = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                previewWindow.ApplyTheme(_isDarkMode); previewWindow.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; it stays in memory with its state.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside a desktop window the window closes the page; otherwise the page detaches
            // itself from its ContentControl host.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl c) c.Content = null;
        }

        /// <summary>
        /// Sets the status text and a green or red indicator according to ok.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the status bar still updates.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")!);
        }

        /// <summary>
        /// Replaces the brush resources in this control's own Resources and stores the mode for
        /// later dialogs.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The form card's background is set directly as well as through the resources.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Forces the grid rows to be regenerated after the brushes change.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Turns a hex string into a new brush; an unparsable string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex)!);

        /// <summary>
        /// Sets flow direction and every label, button and column header; the column headers set
        /// here are later copied into the printed report.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أنواع الزيارات"; txtPageSubtitle.Text = "تعريف أنواع زيارات المندوبين للعملاء";
                lblGridTitle.Text = "قائمة أنواع الزيارات"; txtStatus.Text = "جاهز";
                lblCode.Text = "🔢 الكود:"; lblNameAr.Text = "🏷️ الاسم (عربي):"; lblNameEn.Text = "🏷️ الاسم (إنجليزي):";
                lblColor.Text = "🎨 اللون:"; lblRequiresGps.Text = "📍 يتطلب GPS:"; lblActive.Text = "✅ الحالة:"; lblNotes.Text = "📎 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                colCode.Header = "الكود"; colNameAr.Header = "الاسم (عربي)"; colNameEn.Header = "الاسم (إنجليزي)";
                colColor.Header = "اللون"; colRequiresGps.Header = "يتطلب GPS"; colVisitsCount.Header = "الزيارات"; colActive.Header = "الحالة"; colNotes.Header = "ملاحظات";
                txtHint.Text = "💡 أنواع الزيارات: بيع، تحصيل، صيانة، عرض، متابعة...";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Visit Types"; txtPageSubtitle.Text = "Define types of rep visits to clients";
                lblGridTitle.Text = "Visit Types List"; txtStatus.Text = "Ready";
                lblCode.Text = "🔢 Code:"; lblNameAr.Text = "🏷️ Name (Ar):"; lblNameEn.Text = "🏷️ Name (En):";
                lblColor.Text = "🎨 Color:"; lblRequiresGps.Text = "📍 Requires GPS:"; lblActive.Text = "✅ Status:"; lblNotes.Text = "📎 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                colCode.Header = "Code"; colNameAr.Header = "Name (Ar)"; colNameEn.Header = "Name (En)";
                colColor.Header = "Color"; colRequiresGps.Header = "GPS Required"; colVisitsCount.Header = "Visits"; colActive.Header = "Status"; colNotes.Header = "Notes";
                txtHint.Text = "💡 Visit types: Sale, Collection, Maintenance, Demo, Follow-up...";
            }
        }
    }
}
