/*
 * A WPF page for maintaining the rows of the project_statuses table. A grid lists the rows that
 * are not deleted, each with a count of the live projects that use it, and a side form edits one
 * row at a time. Selecting a grid row copies its values into the form and sets _editId. Save then
 * updates that row by code, or, when _editId is empty, inserts a new row whose code comes from a
 * sequential generator. Delete only flags the row as deleted and is refused while projects still
 * reference the status; every successful write is also reported to an optional SyncService,
 * reloads the grid and resets the form. Print copies the loaded rows into App-wide report arrays
 * and opens a preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Helpers;
using Stimulsoft.Report;

namespace Work_Hub.Projects.Projects1
{
    public partial class ProjectStatusesPage : System.Windows.Controls.UserControl, IThemeable
    {
        /// <summary>
        /// Used by the save, delete and sync calls; LoadData and the MAX(Id) query spell the table
        /// name literally, so a rename has to touch those too.
        /// </summary>
        private const string TABLE_NAME = "project_statuses";
        /// <summary>
        /// 0 selects Arabic text with right-to-left layout and any other value selects English; it
        /// is read once from App.Language in the constructor.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private ObservableCollection<ProjectStatusItem> _items = new ObservableCollection<ProjectStatusItem>();
        /// <summary>
        /// Code of the status being edited; the empty string puts the form in new-record mode,
        /// which changes both the permission checked and the SQL run by Save.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws; every tracking call uses ?.
        /// so database writes still run without it.
        /// </summary>
        private SyncService _syncService;

        public ProjectStatusesPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, so combos, data, language and
            // theme are never set up.
            if (!PermissionGate.RequireAccess(this, "projects")) return;
            // Button permissions are applied on every Loaded event, not once.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Called on the type itself, before LoadData creates any items.
            ProjectStatusItem.SetLanguage(_language);
            // Any exception from creating the sync service is swallowed, leaving _syncService
            // null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // Combos are filled before BtnNew_Click runs, because that method sets their
            // SelectedIndex.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Bound once to the observable collection, so the Clear and Add calls in LoadData
            // refresh the grid without rebinding.
            dgData.ItemsSource = _items;
            LoadData();
            // Starts the form in new-record mode with default values.
            BtnNew_Click(null, null);
        }

        private void LoadCombos()
        {
            // Keys 0 and 1 are written straight into is_final by Save; with SelectedValuePath
            // "Key" the SelectedValue is a boxed int, which Save pattern-matches.
            var ds = _language == 0
                ? new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(0, "— لا"), new KeyValuePair<int, string>(1, "🏁 نعم — نهائية") }
                : new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(0, "— No"), new KeyValuePair<int, string>(1, "🏁 Yes — Final") };
            cmbIsFinal.ItemsSource = ds; cmbIsFinal.DisplayMemberPath = "Value"; cmbIsFinal.SelectedValuePath = "Key"; cmbIsFinal.SelectedIndex = 0;
            // The 1 (Active) entry is listed first, so index 0 means Active here but means No on
            // the final combo.
            var bs = _language == 0
                ? new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(1, "✅ نشط"), new KeyValuePair<int, string>(0, "❌ غير نشط") }
                : new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(1, "✅ Active"), new KeyValuePair<int, string>(0, "❌ Inactive") };
            cmbActive.ItemsSource = bs; cmbActive.DisplayMemberPath = "Value"; cmbActive.SelectedValuePath = "Key"; cmbActive.SelectedIndex = 0;
        }

        private void LoadData()
        {
            // Cleared before the query, so a failing query leaves the grid empty and the record
            // count text unchanged.
            _items.Clear();
            try
            {
                // The subquery matches projects.status_id against the status code, not its Id, and
                // ignores deleted projects; Delete relies on this count to block removal.
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT ps.Id, ps.code, ps.aname, ps.ename, ps.color, ps.sort_order, ps.is_final, ps.is_active, ps.notes,
                    (SELECT COUNT(*) FROM projects p WHERE p.status_id = ps.code AND p.is_deleted=0) AS projects_count
                FROM project_statuses ps WHERE ps.is_deleted = 0 ORDER BY ps.sort_order, ps.code");
                // A null sort_order becomes 0 and a null is_final or is_active becomes false.
                foreach (DataRow r in dt.Rows)
                    _items.Add(new ProjectStatusItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        NameAr = r["aname"]?.ToString()?.Trim() ?? "",
                        NameEn = r["ename"]?.ToString()?.Trim() ?? "",
                        Color = r["color"]?.ToString()?.Trim() ?? "#64748B",
                        SortOrder = r["sort_order"] != DBNull.Value ? Convert.ToInt32(r["sort_order"]) : 0,
                        IsFinal = r["is_final"] != DBNull.Value && Convert.ToBoolean(r["is_final"]),
                        IsActive = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]),
                        ProjectsCount = Convert.ToInt32(r["projects_count"]),
                        Notes = r["notes"]?.ToString()?.Trim() ?? "",
                    });
                // This text also becomes the report subheading in BtnPrint_Click.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} حالة" : $"{_items.Count} statuses";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // An existing row needs edit permission and a new row needs add permission.
            if (!string.IsNullOrEmpty(_editId) ? !PermissionGate.CanEdit("projects") : !PermissionGate.CanAdd("projects")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                var nameAr = txtNameAr.Text?.Trim() ?? ""; var nameEn = txtNameEn.Text?.Trim() ?? "";
                // Either name alone is enough; only both empty is rejected.
                if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn)) { msgs.Show(_language == 0 ? "يرجى إدخال اسم الحالة" : "Enter status name"); return; }
                var color = txtColor.Text?.Trim() ?? "#64748B";
                // Non-numeric input falls back to 0, for example "abc" gives 0 and "3" gives 3.
                int sortOrder = int.TryParse(txtSortOrder.Text, out int so) ? so : 0;
                // With no selection, is_final defaults to 0 and is_active to 1.
                int isFinal = (cmbIsFinal.SelectedValue is int f) ? f : 0;
                int isActive = (cmbActive.SelectedValue is int a) ? a : 1;
                // Notes are escaped here once and embedded as is below, while the other text
                // values are escaped inline.
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                // The row is matched by code, and the modifying user and time are stamped.
                if (_editId != "")
                {
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET 
                        aname=N'{DatabaseHelper.SafeString(nameAr)}', ename=N'{DatabaseHelper.SafeString(nameEn)}',
                        color=N'{DatabaseHelper.SafeString(color)}', sort_order={sortOrder}, is_final={isFinal}, is_active={isActive}, notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // The sync payload identifies the row by its code, with 0 passed as the
                    // numeric id.
                    _syncService?.TrackUpdate(TABLE_NAME, 0, new { code = _editId, aname = nameAr, ename = nameEn, color, sort_order = sortOrder, is_final = isFinal == 1, is_active = isActive == 1, notes }, new { code = _editId, aname = nameAr, ename = nameEn, color, sort_order = sortOrder, is_final = isFinal == 1, is_active = isActive == 1, notes });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The INSERT text carries an @code placeholder that GenerateSequentialCode
                    // fills; the code it returns is what the status message and sync payload use.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "PS-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, aname, ename, color, sort_order, is_final, is_active, notes, is_deleted,
                         company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(nameAr)}', N'{DatabaseHelper.SafeString(nameEn)}',
                            N'{DatabaseHelper.SafeString(color)}', {sortOrder}, {isFinal}, {isActive}, N'{notes}', 0,
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // The new row's Id is read back as the highest Id in the table and passed as
                    // the sync id.
                    int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM project_statuses");
                    _syncService?.TrackInsert(TABLE_NAME, newId, new { code = newCode, aname = nameAr, ename = nameEn, color, sort_order = sortOrder, is_final = isFinal == 1, is_active = isActive == 1, notes });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // Runs after either branch; an exception skips it, so the form keeps what the user
                // typed.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Resets the form to new-record mode; the "(Auto)" text in txtCode is only a placeholder
        /// and is never read by Save.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            txtNameAr.Text = ""; txtNameEn.Text = ""; txtColor.Text = "#64748B"; txtSortOrder.Text = "0";
            txtNotes.Text = "";
            cmbIsFinal.SelectedIndex = 0; cmbActive.SelectedIndex = 0;
            txtNameAr.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Does nothing in new-record mode.
            if (_editId == "") return;
            // ProjectsCount comes from the last LoadData, so it reflects the grid as loaded, not a
            // fresh count.
            var item = _items.FirstOrDefault(x => x.Code == _editId);
            if (item == null) return;
            // For example, a status with ProjectsCount 3 shows the message and is not deleted.
            if (item.ProjectsCount > 0) { msgs.Show(_language == 0 ? $"لا يمكن حذف الحالة — مرتبطة بـ {item.ProjectsCount} مشروع" : $"Cannot delete — linked to {item.ProjectsCount} projects"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذه الحالة؟" : "Delete this status?")) return;
            // The row stays in the table with is_deleted=1 and is filtered out by the next
            // LoadData; the reload and form reset happen only when the update succeeds.
            try { DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'"); _syncService?.TrackUpdate(TABLE_NAME, 0, new { code = _editId, is_deleted = true }, new { code = _editId, is_deleted = true }); UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true); LoadData(); BtnNew_Click(null, null); }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // When the selection is cleared, for instance by LoadData emptying the list, the
            // pattern fails and the form and _editId keep their values.
            if (dgData.SelectedItem is ProjectStatusItem item)
            {
                _editId = item.Code; txtCode.Text = item.Code;
                txtNameAr.Text = item.NameAr; txtNameEn.Text = item.NameEn;
                txtColor.Text = item.Color; txtSortOrder.Text = item.SortOrder.ToString();
                // Ints 1 or 0 are assigned so they match the combos' int keys.
                cmbIsFinal.SelectedValue = item.IsFinal == true ? 1 : 0; cmbActive.SelectedValue = item.IsActive == true ? 1 : 0;
                txtNotes.Text = item.Notes;
            }
        }

        /// <summary>
        /// Opens the help window as a modal dialog owned by the page's window, themed to match.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e) { var hw = new Windows.ProjectStatusesHelpWindow(_language); hw.ApplyTheme(_isDarkMode); hw.Owner = Window.GetWindow(this); hw.ShowDialog(); }
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows, only a status message is shown and no preview opens.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = txtRecordsCount.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // These report settings are static fields on App, so every width, height and label
                // is reset here before this page's layout is applied.
                for (int i = 1; i <= 7; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 7; i++) App.rep_cols_h[i] = 0;
                // Columns 8 to 26 get width 0 and height -10.
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "1";
                // Relative widths for the seven printed columns are 1, 2, 4, 4, 2, 2 and 5.
                App.rep_cols_w[1] = 1; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 4; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 5;
                // Titles are taken from the grid headers that ApplyLanguage set, so the report
                // follows the page language.
                App.rep_cols[1] = "#"; App.rep_cols[2] = colCode.Header?.ToString() ?? ""; App.rep_cols[3] = colNameAr.Header?.ToString() ?? ""; App.rep_cols[4] = colNameEn.Header?.ToString() ?? "";
                App.rep_cols[5] = colIsFinal.Header?.ToString() ?? ""; App.rep_cols[6] = colProjectsCount.Header?.ToString() ?? ""; App.rep_cols[7] = colNotes.Header?.ToString() ?? "";
                // Each array holds one more slot than there are rows; with 5 rows the length is 6,
                // indexes 0 to 4 are filled and the last stays null.
                int len = _items.Count + 1;
                App.data1 = new string[len]; App.data2 = new string[len]; App.data3 = new string[len]; App.data4 = new string[len]; App.data5 = new string[len]; App.data6 = new string[len]; App.data7 = new string[len]; App.data8 = new string[len]; App.data9 = new string[len]; App.data10 = new string[len];
                App.data11 = new string[len]; App.data12 = new string[len]; App.data13 = new string[len]; App.data14 = new string[len]; App.data15 = new string[len]; App.data16 = new string[len]; App.data17 = new string[len]; App.data18 = new string[len]; App.data19 = new string[len]; App.data20 = new string[len];
                App.data21 = new string[len]; App.data22 = new string[len]; App.data23 = new string[len]; App.data24 = new string[len]; App.data25 = new string[len]; App.data26 = new string[len];
                App.datasignature1 = new string[len]; App.datasignature2 = new string[len]; App.datasignature3 = new string[len]; App.datasignature4 = new string[len]; App.datasignature5 = new string[len]; App.datasignature6 = new string[len]; App.datasignature7 = new string[len]; App.datasignature8 = new string[len]; App.datasignature9 = new string[len]; App.datasignature10 = new string[len]; App.datasignature11 = new string[len]; App.datasignature12 = new string[len]; App.datasignature13 = new string[len]; App.datasignature14 = new string[len];
                App.datalast1 = new string[len]; App.datalast2 = new string[len]; App.datalast3 = new string[len]; App.datalast4 = new string[len]; App.datalast5 = new string[len]; App.datalast6 = new string[len]; App.datalast7 = new string[len]; App.datalast8 = new string[len]; App.datalast9 = new string[len]; App.datalast10 = new string[len]; App.datalast11 = new string[len]; App.datalast12 = new string[len]; App.datalast13 = new string[len]; App.datalast14 = new string[len];
                App.data_back_color = new System.Drawing.Color[len]; App.data_Fore_color = new System.Drawing.Color[len];
                // Column 1, titled "#", is filled with SortOrder rather than a running row number.
                for (int i = 0; i < _items.Count; i++) { App.data1[i] = _items[i].SortOrder.ToString(); App.data2[i] = _items[i].Code; App.data3[i] = _items[i].NameAr; App.data4[i] = _items[i].NameEn; App.data5[i] = _items[i].IsFinalDisplay; App.data6[i] = _items[i].ProjectsCount.ToString(); App.data7[i] = _items[i].Notes; }
                App.ReportName = txtPageTitle.Text;
                // Opens a themed preview dialog for the report, using the page title as its title.
                var pp = new PrintPreviewWindow("Store_code", txtPageTitle.Text); pp.ApplyTheme(_isDarkMode); pp.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// Only hides the control, so its form state and grid data remain.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop window the page is closed through it; otherwise it is removed by
        /// clearing the hosting ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl c) c.Content = null; }

        /// <summary>
        /// Toast failures are ignored, but the status text and indicator are always updated, green
        /// on success and red on failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }
        /// <summary>
        /// Replaces the brushes in this control's resource dictionary for the chosen mode, sets the
        /// form card background directly, and refreshes the grid so rows pick up the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) { _isDarkMode = isDarkMode; if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569"); } else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1"); } cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White; dgData.Items.Refresh(); }
        /// <summary>
        /// Parses a hex string such as "#1E293B" into a new brush on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        /// <summary>
        /// Language 0 sets right-to-left layout and Arabic text, any other value sets left-to-right
        /// and English; the column headers set here are the ones BtnPrint_Click copies into report
        /// titles.
        /// </summary>
        private void ApplyLanguage() { if (_language == 0) { FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "حالات المشاريع"; txtPageSubtitle.Text = "تعريف مراحل وحالات المشاريع مع ألوان مميزة وترتيب"; lblGridTitle.Text = "قائمة الحالات"; txtStatus.Text = "جاهز"; lblCode.Text = "🔢 الكود:"; lblNameAr.Text = "🚦 الاسم (عربي):"; lblNameEn.Text = "🚦 الاسم (إنجليزي):"; lblColor.Text = "🎨 اللون:"; lblSortOrder.Text = "🔃 الترتيب:"; lblIsFinal.Text = "🏁 نهائية:"; lblActive.Text = "✅ الحالة:"; lblNotes.Text = "📎 ملاحظات:"; txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; colSortOrder.Header = "#"; colCode.Header = "الكود"; colStatusBadge.Header = "الحالة"; colNameAr.Header = "الاسم (عربي)"; colNameEn.Header = "الاسم (إنجليزي)"; colIsFinal.Header = "نهائية"; colProjectsCount.Header = "المشاريع"; colActive.Header = "فعّالة"; colNotes.Header = "ملاحظات"; txtHint.Text = "💡 الترتيب يحدد تسلسل الحالات | 'نهائية' تعني أن المشروع انتهى (مكتمل/ملغي)"; } else { FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Project Statuses"; txtPageSubtitle.Text = "Define project stages and statuses with colors and sort order"; lblGridTitle.Text = "Statuses List"; txtStatus.Text = "Ready"; lblCode.Text = "🔢 Code:"; lblNameAr.Text = "🚦 Name (Ar):"; lblNameEn.Text = "🚦 Name (En):"; lblColor.Text = "🎨 Color:"; lblSortOrder.Text = "🔃 Order:"; lblIsFinal.Text = "🏁 Final:"; lblActive.Text = "✅ Status:"; lblNotes.Text = "📎 Notes:"; txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; colSortOrder.Header = "#"; colCode.Header = "Code"; colStatusBadge.Header = "Status"; colNameAr.Header = "Name (Ar)"; colNameEn.Header = "Name (En)"; colIsFinal.Header = "Final"; colProjectsCount.Header = "Projects"; colActive.Header = "Active"; colNotes.Header = "Notes"; txtHint.Text = "💡 Sort order defines status sequence | 'Final' means project ended (Completed/Cancelled)"; } }
    }
}
