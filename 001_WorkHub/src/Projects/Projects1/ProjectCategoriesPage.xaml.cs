/*
 * Manages project categories end to end. LoadData fills an observable collection bound to the grid
 * with every row of project_categories whose is_deleted is 0, plus a count of linked non-deleted
 * projects. Selecting a row copies it into the form and sets _editId, which decides whether Save
 * runs an UPDATE or an INSERT with a generated code. Delete is a soft delete and is refused while
 * projects are linked. Each successful write is also reported to a SyncService when one exists,
 * then the grid reloads and the form resets. Print copies the rows into static App report fields
 * and opens a preview.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Services;

namespace Work_Hub.Projects.Projects1
{
    public partial class ProjectCategoriesPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Used by the write statements and the sync calls; the SELECT in LoadData and the MAX(Id)
        /// query spell the table name out directly.
        /// </summary>
        private const string TABLE_NAME = "project_categories";
        /// <summary>
        /// 0 selects Arabic texts and right-to-left layout; any other value selects English. It is
        /// copied from App.Language once, in the constructor.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or when construction throws, and every
        /// Track call checks for null, so the page works without syncing.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Bound as the grid's ItemsSource. LoadData clears and refills this same instance, so the
        /// binding never has to be reset.
        /// </summary>
        private ObservableCollection<ProjectCategoryItem> _items = new ObservableCollection<ProjectCategoryItem>();
        /// <summary>
        /// Empty means the form is in new-record mode; otherwise it holds the Code of the selected
        /// category, which becomes the WHERE key for both update and delete.
        /// </summary>
        private string _editId = "";

        public ProjectCategoriesPage()
        {
            InitializeComponent();
            // When access is refused the constructor returns here, so nothing below is wired or
            // loaded.
            if (!PermissionGate.RequireAccess(this, "projects", autoClose: true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ProjectCategoryItem.SetLanguage(_language);

            // Any exception from creating the service is swallowed, leaving _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // The combo is filled before BtnNew_Click so that its SelectedIndex reset has items to
            // select.
            LoadActiveCombo();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            dgData.ItemsSource = _items;
            LoadData();
            // The handler ignores its arguments, so calling it with nulls simply puts the form
            // into new-record mode.
            BtnNew_Click(null, null);
        }

        private void LoadActiveCombo()
        {
            // Key 1 means active and 0 means inactive, matching the is_active column.
            // SelectedValuePath "Key" makes SelectedValue an int, which BtnSave_Click reads with a
            // pattern match.
            var items = _language == 0
                ? new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> { new System.Collections.Generic.KeyValuePair<int, string>(1, "✅ نشط"), new System.Collections.Generic.KeyValuePair<int, string>(0, "❌ غير نشط") }
                : new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> { new System.Collections.Generic.KeyValuePair<int, string>(1, "✅ Active"), new System.Collections.Generic.KeyValuePair<int, string>(0, "❌ Inactive") };
            cmbActive.ItemsSource = items; cmbActive.DisplayMemberPath = "Value"; cmbActive.SelectedValuePath = "Key"; cmbActive.SelectedIndex = 0;
        }

        private void LoadData()
        {
            // Clearing also drops the grid selection; DgData_SelectionChanged then sees a null
            // item and leaves the form untouched.
            _items.Clear();
            try
            {
                // The subquery matches projects by category_id against the category's code, not
                // its Id, and skips deleted projects. The result becomes ProjectsCount, which
                // BtnDelete_Click uses to block deletion.
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT pc.Id, pc.code, pc.aname, pc.ename, pc.color, pc.is_active, pc.notes,
                    (SELECT COUNT(*) FROM projects p WHERE p.category_id = pc.code AND p.is_deleted=0) AS projects_count
                FROM project_categories pc WHERE pc.is_deleted = 0 ORDER BY pc.code");
                // A NULL is_active is read as inactive.
                foreach (DataRow r in dt.Rows) _items.Add(new ProjectCategoryItem {
                    DbId = Convert.ToInt32(r["Id"]),
                    Code = r["code"]?.ToString()?.Trim() ?? "", NameAr = r["aname"]?.ToString()?.Trim() ?? "",
                    NameEn = r["ename"]?.ToString()?.Trim() ?? "", Color = r["color"]?.ToString()?.Trim() ?? "#0EA5E9",
                    IsActive = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]),
                    ProjectsCount = Convert.ToInt32(r["projects_count"]), Notes = r["notes"]?.ToString()?.Trim() ?? ""
                });
                // Only reached when the query succeeds; on failure the catch shows the error and
                // the count text keeps its previous value.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} تصنيف" : $"{_items.Count} categories";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Editing an existing record requires the edit right, and creating one requires the
            // add right.
            if (!string.IsNullOrEmpty(_editId) ? !PermissionGate.CanEdit("projects") : !PermissionGate.CanAdd("projects"))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string nameAr = txtNameAr.Text?.Trim() ?? ""; string nameEn = txtNameEn.Text?.Trim() ?? "";
                // Only one of the two names is required; the other may be saved empty.
                if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn)) { msgs.Show(_language == 0 ? "يرجى إدخال اسم التصنيف" : "Enter category name"); return; }
                string color = txtColor.Text?.Trim() ?? "#0EA5E9";
                // Falls back to 1 (active) when nothing in the combo is selected.
                int isActive = cmbActive.SelectedValue is int v ? v : 1;
                // Notes are escaped once here and interpolated as is below; the other text values
                // are escaped inline.
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                // A non-empty _editId comes from a grid selection, so this branch updates the
                // existing row matched by code.
                if (_editId != "")
                {
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET 
                        aname=N'{DatabaseHelper.SafeString(nameAr)}', ename=N'{DatabaseHelper.SafeString(nameEn)}',
                        color=N'{DatabaseHelper.SafeString(color)}', is_active={isActive}, notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // The row is identified by code inside the data object. The call passes 0 as
                    // the id and the same anonymous object for both of its data arguments.
                    if (_syncService != null) { var data = new { code = _editId, aname = nameAr, ename = nameEn, color, is_active = isActive == 1, notes }; _syncService.TrackUpdate(TABLE_NAME, 0, data, data); }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode receives the table, the code column, the "PC-"
                    // prefix, 4, and an INSERT that uses an @code parameter. The string it returns
                    // is what the status line and the sync record report as the new code.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "PC-", 4, $@"INSERT INTO {TABLE_NAME}
                        (code, aname, ename, color, is_active, notes, is_deleted,
                         company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(nameAr)}', N'{DatabaseHelper.SafeString(nameEn)}',
                            N'{DatabaseHelper.SafeString(color)}', {isActive}, N'{notes}', 0,
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')", 0, null);
                    // The highest Id after the insert is taken as the new row's Id and used as the
                    // record id for TrackInsert.
                    int lastId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM project_categories");
                    if (_syncService != null) _syncService.TrackInsert(TABLE_NAME, lastId, new { code, aname = nameAr, ename = nameEn, color, is_active = isActive == 1, notes });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }
                // Both branches end here: the grid reloads, and the form returns to new-record
                // mode with _editId cleared.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Clearing _editId is what switches the next Save to an INSERT. The code box only
            // shows a placeholder, because the real code is generated during Save.
            _editId = ""; txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)"; txtNameAr.Text = ""; txtNameEn.Text = "";
            txtColor.Text = "#0EA5E9"; txtNotes.Text = ""; cmbActive.SelectedIndex = 0;
            txtNameAr.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Delete needs a selected record. The item is looked up by code in the current _items,
            // so ProjectsCount reflects the last LoadData.
            if (_editId == "") return;
            var item = _items.FirstOrDefault(x => x.Code == _editId);
            if (item == null) return;
            // For example, a category with ProjectsCount 3 is refused with a message naming the 3
            // projects, and nothing is written.
            if (item.ProjectsCount > 0) { msgs.Show(_language == 0 ? $"لا يمكن حذف التصنيف — مرتبط بـ {item.ProjectsCount} مشروع" : $"Cannot delete — linked to {item.ProjectsCount} projects"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا التصنيف؟" : "Delete this category?")) return;
            try
            {
                // Only the flag is set. LoadData filters on is_deleted = 0, so the row disappears
                // from the grid after the reload.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                // The sync record, like the one in Save, carries id 0 and identifies the row by
                // code.
                if (_syncService != null) { var data = new { code = _editId, is_deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, data, data); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true); LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // The pattern test skips null selections, such as the one caused when LoadData clears
            // the collection.
            if (dgData.SelectedItem is ProjectCategoryItem item)
            {
                _editId = item.Code; txtCode.Text = item.Code; txtNameAr.Text = item.NameAr; txtNameEn.Text = item.NameEn;
                // IsActive true maps to combo key 1; anything else maps to 0.
                txtColor.Text = item.Color; cmbActive.SelectedValue = item.IsActive != false ? 1 : 0; txtNotes.Text = item.Notes;
            }
        }

        // ══════════════ Help & Print ══════════════
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the current language and theme, is owned by the host window,
            // and runs modally.
            var win = new Windows.ProjectCategoriesHelpWindow(_language); win.ApplyTheme(_isDarkMode);
            win.Owner = Window.GetWindow(this); win.ShowDialog();
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows, the status reports it and no preview opens.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The report is described entirely through static App fields, which
                // PrintPreviewWindow reads. Each field is reset here before this report's values
                // are set.
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = txtRecordsCount.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 6; i++) App.rep_cols_w[i] = 0; for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "1";
                // Widths of the six printed columns, in the same order as the headers assigned
                // below.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 1.5; App.rep_cols_w[5] = 1.5; App.rep_cols_w[6] = 5;
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colNameAr.Header?.ToString() ?? "";
                App.rep_cols[3] = colNameEn.Header?.ToString() ?? ""; App.rep_cols[4] = colProjectsCount.Header?.ToString() ?? "";
                App.rep_cols[5] = colActive.Header?.ToString() ?? ""; App.rep_cols[6] = colNotes.Header?.ToString() ?? "";
                // Every data, signature and last-row array is recreated with one slot more than
                // the row count, so no values carry over from an earlier report. Only the first
                // _items.Count slots of data1 to data6 are filled.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n];
                App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n]; App.data10 = new string[n];
                App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n];
                App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n];
                App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n];
                App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n];
                App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                // Columns go in this order: code, Arabic name, English name, projects count,
                // active display text, notes. The color column is not printed.
                for (int i = 0; i < _items.Count; i++) {
                    App.data1[i] = _items[i].Code; App.data2[i] = _items[i].NameAr; App.data3[i] = _items[i].NameEn;
                    App.data4[i] = _items[i].ProjectsCount.ToString(); App.data5[i] = _items[i].ActiveDisplay; App.data6[i] = _items[i].Notes;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is modal and uses the current theme.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text); preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Minimizing only collapses this control; it stays loaded with its state intact.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, the page is closed through that window. Otherwise it
            // detaches itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator are still updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator brush is chosen by ok, one color for success and another for failure.
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ══════════════ Theme ══════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so that the help and print windows opened later use the same mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Replaces the brush entries under these keys in the page's own resource
                // dictionary.
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // cardForm's background is set directly, in addition to the resource entries.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshing the items regenerates the rows so they pick up the new brushes.
            dgData.Items.Refresh();
        }
        /// <summary>
        /// Each call parses the hex string into a new brush; ColorConverter throws on a string it
        /// cannot parse.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        // ══════════════ Language ══════════════
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // The Arabic branch mirrors the whole page right-to-left.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تصنيفات المشاريع"; txtPageSubtitle.Text = "تعريف تصنيفات وأقسام المشاريع";
                lblGridTitle.Text = "قائمة التصنيفات"; txtStatus.Text = "جاهز";
                lblCode.Text = "🔢 الكود:"; lblNameAr.Text = "📂 الاسم (عربي):"; lblNameEn.Text = "📂 الاسم (إنجليزي):";
                lblColor.Text = "🎨 اللون:"; lblActive.Text = "✅ الحالة:"; lblNotes.Text = "📎 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                // These headers are also the printed column titles, because BtnPrint_Click copies
                // them into App.rep_cols.
                colCode.Header = "الكود"; colNameAr.Header = "الاسم (عربي)"; colNameEn.Header = "الاسم (إنجليزي)";
                colColor.Header = "اللون"; colProjectsCount.Header = "المشاريع"; colActive.Header = "الحالة"; colNotes.Header = "ملاحظات";
                txtHint.Text = "💡 التصنيفات تنظم المشاريع: تطوير برمجيات، بنية تحتية، تسويق، بحث وتطوير...";
            }
            else
            {
                // The English branch sets the same controls in the same order, with left-to-right
                // layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Project Categories"; txtPageSubtitle.Text = "Define project categories and classifications";
                lblGridTitle.Text = "Categories List"; txtStatus.Text = "Ready";
                lblCode.Text = "🔢 Code:"; lblNameAr.Text = "📂 Name (Ar):"; lblNameEn.Text = "📂 Name (En):";
                lblColor.Text = "🎨 Color:"; lblActive.Text = "✅ Status:"; lblNotes.Text = "📎 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                colCode.Header = "Code"; colNameAr.Header = "Name (Ar)"; colNameEn.Header = "Name (En)";
                colColor.Header = "Color"; colProjectsCount.Header = "Projects"; colActive.Header = "Status"; colNotes.Header = "Notes";
                txtHint.Text = "💡 Categories organize projects: Software Dev, Infrastructure, Marketing, R&D...";
            }
        }
    }
}
