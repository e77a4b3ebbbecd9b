/*
 * Manages interview templates on a WPF page: it lists them from the database, filters them, edits
 * them in a popup, deletes them and prints them. LoadData rebuilds _allRows from
 * interview_templates joined to job_categories, then refreshes the KPI counters and calls
 * ApplyFilters, which derives _filteredRows for the grid and for printing. The add and edit paths
 * share one popup, and _editingCode decides whether BtnSave_Click runs an INSERT or an UPDATE.
 * When a SyncService could be built, each insert, update and delete is also reported to it. Every
 * database action reloads the list afterwards and reports its outcome through UpdateStatus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Tools;

namespace Work_Hub.Recruitment.Recruitment1
{
    public partial class InterviewTemplatesPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Captured once from App.Language in the constructor; 0 selects Arabic texts and the aname
        /// columns, any other value selects English and ename.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Every row from the last LoadData, unfiltered; the KPI counters are computed from this
        /// list.
        /// </summary>
        private List<TemplateRow> _allRows     = new List<TemplateRow>();
        /// <summary>
        /// The subset currently bound to the grid; printing reads this list, so the printout
        /// matches what is visible.
        /// </summary>
        private List<TemplateRow> _filteredRows = new List<TemplateRow>();
        /// <summary>
        /// Empty while adding and set to the row's code while editing; BtnSave_Click uses it to
        /// choose between INSERT and UPDATE.
        /// </summary>
        private string _editingCode = "";

        /// <summary>
        /// Stays null when App.dbConns is empty, when construction throws, or when access is
        /// refused; every sync call checks for null first.
        /// </summary>
        private readonly Services.SyncService _syncService;

        public InterviewTemplatesPage()
        {
            InitializeComponent();
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor stops here, so no data, language or theme is
            // loaded and the sync service is never created.
            if (!Services.PermissionGate.RequireAccess(this, "recruitment", true)) return;
            this.Loaded += (s,e) => Services.PermissionGate.ApplyToButtons(this, "recruitment");
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }
            // Language and theme are applied before loading because LoadData picks name columns
            // and badge texts from _language.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadCategoryCombo();
            LoadData();
        }

        // ══════════════════════════════════════════════════════
        // LOAD
        // ══════════════════════════════════════════════════════
        private void LoadCategoryCombo()
        {
            try
            {
                // The column name is chosen by language and placed into both the SELECT and the
                // ORDER BY, so options appear sorted in the display language.
                string nameCol = _language == 0 ? "aname" : "ename";
                int compId = App.CompanyId;
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, {nameCol} as cname FROM job_categories
                       WHERE is_active=1   ORDER BY {nameCol}");
                // The filter list starts with an empty-code entry meaning all categories, which
                // ApplyFilters treats as no category filter.
                var filterItems = new List<LookupOption>
                    { new LookupOption { Code = "", Name = _language == 0 ? "— كل التصنيفات —" : "— All Categories —" } };
                // In the form list the empty-code entry means no category; BtnSave_Click turns an
                // empty code into SQL NULL.
                var formItems = new List<LookupOption>
                    { new LookupOption { Code = "", Name = _language == 0 ? "— بدون تصنيف —" : "— No Category —" } };
                foreach (DataRow r in dt.Rows)
                {
                    var opt = new LookupOption { Code = r["code"]?.ToString() ?? "", Name = r["cname"]?.ToString() ?? "" };
                    // The same option object is added to both lists, so the two combos share
                    // instances but keep their own selection.
                    filterItems.Add(opt); formItems.Add(opt);
                }
                cmbCategoryFilter.DisplayMemberPath = "Name"; cmbCategoryFilter.SelectedValuePath = "Code";
                cmbCategoryFilter.ItemsSource = filterItems; cmbCategoryFilter.SelectedIndex = 0;
                cmbCategory.DisplayMemberPath = "Name"; cmbCategory.SelectedValuePath = "Code";
                cmbCategory.ItemsSource = formItems; cmbCategory.SelectedIndex = 0;
            }
            catch
            {
                var empty = new LookupOption { Code = "", Name = "—" };
                cmbCategoryFilter.ItemsSource = new[] { empty }; cmbCategoryFilter.SelectedIndex = 0;
                cmbCategory.ItemsSource = new[] { empty }; cmbCategory.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Converts a category code to the integer sent in sync payloads: "12" gives 12, while ""
        /// or any non-numeric text gives null.
        /// </summary>
        private static int? CatInt(string cat) => int.TryParse(cat, out int n) ? n : null;

        private void LoadData()
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                int compId     = App.CompanyId;
                // The LEFT JOIN keeps templates with no or unmatched category, and ISNULL turns
                // their category name into an empty string.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT t.code, t.aname, t.ename, t.template_content,
                           t.is_active, t.job_category_id,
                           ISNULL(jc.{nameCol},'') as cat_name
                    FROM interview_templates t
                    LEFT JOIN job_categories jc ON t.job_category_id=jc.code  
               
                    ORDER BY t.{nameCol}");

                // A new list replaces the old one, so the grid, counters and print data never mix
                // rows from two loads.
                _allRows = new List<TemplateRow>();
                foreach (DataRow row in dt.Rows)
                {
                    // A NULL is_active counts as inactive.
                    bool isActive  = row["is_active"] != DBNull.Value && Convert.ToBoolean(row["is_active"]);
                    string content = row["template_content"]?.ToString() ?? "";
                    // The preview holds at most 80 characters: 100 characters of content become
                    // the first 80 plus "…", while 80 or fewer are kept whole.
                    string preview = content.Length > 80 ? content.Substring(0, 80) + "…" : content;
                    _allRows.Add(new TemplateRow
                    {
                        code             = row["code"]?.ToString() ?? "",
                        template_name    = _language == 0 ? row["aname"]?.ToString() ?? "" : row["ename"]?.ToString() ?? "",
                        aname            = row["aname"]?.ToString() ?? "",
                        ename            = row["ename"]?.ToString() ?? "",
                        category_name    = row["cat_name"]?.ToString() ?? "",
                        category_code    = row["job_category_id"]?.ToString() ?? "",
                        content_full     = content,
                        content_preview  = preview,
                        is_active        = isActive,
                        active_display   = isActive ? _language == 0 ? "نشط" : "Active" : _language == 0 ? "معطل" : "Inactive",
                        active_bg        = isActive ? ToBrush("#DCFCE7") : ToBrush("#FEE2E2"),
                        active_fg        = isActive ? ToBrush("#166534") : ToBrush("#991B1B")
                    });
                }
                // Counters and filters both read _allRows, so they must run after the list has
                // been rebuilt.
                UpdateKPIs();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} قالب" : $"Loaded {_allRows.Count} templates", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateKPIs()
        {
            txtKAll.Text        = _allRows.Count.ToString();
            txtTotalCount.Text  = _allRows.Count.ToString();
            txtKActive.Text     = _allRows.Count(r => r.is_active).ToString();
            txtKInactive.Text   = _allRows.Count(r => !r.is_active).ToString();
            // Counts distinct non-empty category codes: the codes "3", "3", "" and "5" give 2.
            txtKCategories.Text = _allRows.Select(r => r.category_code).Where(c => !string.IsNullOrEmpty(c)).Distinct().Count().ToString();
        }

        private void ApplyFilters()
        {
            // Matching ignores case and surrounding spaces; an empty search lets every row through
            // this test.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            string catF   = cmbCategoryFilter.SelectedValue as string ?? "";

            _filteredRows = _allRows.Where(r =>
            {
                // Search looks in the name, the code and the 80-character preview only, so text
                // deeper in the content is not found.
                if (!string.IsNullOrEmpty(search) &&
                    !r.template_name.ToLower().Contains(search) &&
                    !r.code.ToLower().Contains(search) &&
                    !r.content_preview.ToLower().Contains(search)) return false;
                // The category filter is an exact code match; the all-categories entry has an
                // empty code and skips this test.
                if (!string.IsNullOrEmpty(catF) && r.category_code != catF) return false;
                return true;
            }).ToList();

            dgTemplates.ItemsSource = _filteredRows;
            // The empty-state message appears whenever filtering leaves no rows, including when
            // the table itself is empty.
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private string GenerateCode()
        {
            try
            {
                // Only numeric codes are considered, so the next code is the highest numeric code
                // plus one.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT MAX(CAST(code AS INT)) FROM interview_templates 
                       WHERE  ISNUMERIC(code)=1");
                // An empty table makes MAX return NULL, which counts as 0, so the first code is
                // "1"; a highest code of 41 gives "42".
                int next = (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value
                    ? Convert.ToInt32(dt.Rows[0][0]) : 0) + 1;
                return next.ToString();
            }
            catch { return DateTime.Now.ToString("HHmmss"); }
        }

        // ══════════════════════════════════════════════════════
        // EVENTS
        // ══════════════════════════════════════════════════════
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Clearing _editingCode switches the shared popup to add mode before the fields are
            // reset.
            _editingCode              = "";
            txtCode.Text              = GenerateCode();
            txtAName.Text             = "";
            txtEName.Text             = "";
            // Index 0 is the no-category entry that LoadCategoryCombo puts first.
            cmbCategory.SelectedIndex = 0;
            txtContent.Text           = "";
            chkActive.IsChecked       = true;
            txtPopupTitle.Text        = _language == 0 ? "إضافة قالب مقابلة" : "Add Interview Template";
            popupOverlay.Visibility   = Visibility.Visible;
            txtAName.Focus();
        }

        private void DgTemplates_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double click while a TemplateRow is selected opens the editor.
            if (dgTemplates.SelectedItem is TemplateRow row)
                OpenEditPopup(row);
        }

        private void OpenEditPopup(TemplateRow row)
        {
            _editingCode              = row.code;
            txtCode.Text              = row.code;
            txtAName.Text             = row.aname;
            txtEName.Text             = row.ename;
            txtContent.Text           = row.content_full;
            chkActive.IsChecked       = row.is_active;
            // If the stored category is not among the active categories, the selection drops to -1
            // and the next line resets it to no category, so saving then clears the category.
            cmbCategory.SelectedValue = row.category_code;
            if (cmbCategory.SelectedIndex < 0) cmbCategory.SelectedIndex = 0;
            txtPopupTitle.Text        = _language == 0 ? "تعديل قالب المقابلة" : "Edit Interview Template";
            popupOverlay.Visibility   = Visibility.Visible;
            txtAName.Focus();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The mode is read from _editingCode so that edit permission is checked for updates
            // and add permission for inserts.
            bool _isEdit = !string.IsNullOrEmpty(_editingCode);
            if ((_isEdit ? !Services.PermissionGate.CanEdit("recruitment") : !Services.PermissionGate.CanAdd("recruitment")))
            {
                Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            try
            {
                string code    = txtCode.Text.Trim();
                string aname   = txtAName.Text.Trim();
                string ename   = txtEName.Text.Trim();
                string content = txtContent.Text.Trim();
                string categ   = cmbCategory.SelectedValue as string ?? "";
                bool isActive  = chkActive.IsChecked == true;
                int compId     = App.CompanyId;

                // At least one of the two names is required; either one alone is enough.
                if (string.IsNullOrEmpty(aname) && string.IsNullOrEmpty(ename))
                {
                    UpdateStatus(_language == 0 ? "أدخل اسم القالب" : "Enter template name", false);
                    return;
                }

                // Single quotes are doubled because each value is placed inside an N'...' literal
                // in the SQL text.
                string an     = aname.Replace("'", "''");
                string en     = ename.Replace("'", "''");
                string cont   = content.Replace("'", "''");
                string cd     = code.Replace("'", "''");
                string catVal = categ.Replace("'", "''");
                // An empty category becomes the bare keyword NULL rather than an empty string
                // literal.
                string cidStr = string.IsNullOrEmpty(catVal) ? "NULL" : $"N'{catVal}'";
                int act = isActive ? 1 : 0;

                bool isEdit = !string.IsNullOrEmpty(_editingCode);
                if (isEdit)
                {
                    string ed = _editingCode.Replace("'", "''");
                    // The code is parsed only when sync is active, and this happens before the
                    // UPDATE, so a non-numeric code throws and is caught below, and nothing is
                    // written.
                    int _editId = _syncService != null ? int.Parse(_editingCode) : 0;
                    DatabaseHelper.ExecuteNonQuery(
                        $@"
                        UPDATE interview_templates SET
                            aname=N'{an}', ename=N'{en}',
                            template_content=N'{cont}',
                            job_category_id={cidStr},
                            is_active={act},
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE code=N'{ed}' ");
                    if (_syncService != null)
                    {
                        var _upd = new { id = _editId, aname = an, ename = en, template_content = cont, job_category_id = CatInt(catVal), is_active = act == 1 };
                        // The same payload object is passed as both arguments, with 0 as the
                        // second argument.
                        _syncService.TrackUpdate("interview_templates", 0, _upd, _upd);
                    }
                }
                else
                {
                    // Parsed before the INSERT, so with sync active a non-numeric code stops the
                    // save before anything is written.
                    int _codeId = _syncService != null ? int.Parse(cd) : 0;
                    DatabaseHelper.ExecuteNonQuery(
                        $@"
                        INSERT INTO interview_templates
                            (code, aname, ename, template_content, job_category_id, is_active, company_id, Iding, pc_nm)
                        VALUES
                            (N'{cd}', N'{an}', N'{en}', N'{cont}',
                             {cidStr}, {act}, {compId}, {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        var _val = new { id = _codeId, aname = an, ename = en, template_content = cont, job_category_id = CatInt(catVal), is_active = act == 1 };
                        // The new row's Id is read as the highest Id right after the insert and
                        // passed to TrackInsert.
                        int _nid = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM interview_templates");
                        _syncService.TrackInsert("interview_templates", _nid, _val);
                    }
                }

                // The popup closes and the list reloads only after the database calls succeed;
                // after a failure the popup stays open with its inputs.
                popupOverlay.Visibility = Visibility.Collapsed;
                LoadData();
                UpdateStatus(_language == 0 ? (isEdit ? "تم التعديل" : "تم الإضافة") : (isEdit ? "Updated" : "Added"), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected TemplateRow nothing happens and no confirmation is shown.
            if (dgTemplates.SelectedItem is not TemplateRow row) return;
            if (MessageBox.Show(
                _language == 0 ? $"حذف قالب «{row.template_name}»؟" : $"Delete template «{row.template_name}»?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                string code = row.code.Replace("'", "''");
                DatabaseHelper.ExecuteNonQuery(
                    $@"DELETE FROM interview_templates WHERE code=N'{code}'  ");
                if (_syncService != null)
                {
                    // The delete is reported with the code as its key and 0 as the id argument.
                    var _keys = new { code };
                    _syncService.TrackDelete("interview_templates", 0, _keys);
                }
                LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Search runs on every keystroke over the rows already in memory, with no database query.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) => ApplyFilters();
        /// <summary>
        /// The IsLoaded guard skips the selection changes fired while LoadCategoryCombo fills the
        /// combo in the constructor.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (IsLoaded) ApplyFilters(); }
        private void BtnClearFilters_Click(object sender, RoutedEventArgs e)
        {
            // Setting the text and index may already trigger filtering; the explicit call makes
            // sure it runs once with both filters reset.
            txtSearch.Text = ""; cmbCategoryFilter.SelectedIndex = 0; ApplyFilters();
        }
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

        private void PopupOverlay_Click(object sender, MouseButtonEventArgs e)
        {
            // A click closes the popup only when the element under the pointer is a Border other
            // than popupCard itself.
            if (e.OriginalSource is Border b && b != popupCard)
                popupOverlay.Visibility = Visibility.Collapsed;
        }
        private void BtnPopupClose_Click(object sender, RoutedEventArgs e)
        {
            popupOverlay.Visibility = Visibility.Collapsed;
        }

        // ══════════════════════════════════════════════════════
        // PRINT
        // ══════════════════════════════════════════════════════
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing uses _filteredRows, so it follows the current search and category
                // filter.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات للطباعة" : "No data to print", false); return; }
                // Report settings live in static App fields, so every value the report reads is
                // reset here to keep nothing from a previous print.
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // Five columns are filled; from index ncols onward, columns get a header value of
                // -10 and a width of 0.
                int ncols = 6;
                App.rep_cols[1] = (colCode.Header)?.ToString() ?? ""; App.rep_cols[2] = (colName.Header)?.ToString() ?? ""; App.rep_cols[3] = (colCategory.Header)?.ToString() ?? ""; App.rep_cols[4] = (colPreview.Header)?.ToString() ?? ""; App.rep_cols[5] = (colActive.Header)?.ToString() ?? "";
                // Relative widths 2, 6, 3, 7 and 2 give the name and content preview most of the
                // space.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 7; App.rep_cols_w[5] = 2;
                for (int i = ncols; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Arrays are one element longer than the row count, so the last element of each
                // stays null.
                int rows = _filteredRows.Count + 1;
                // All 26 data arrays and the signature and last arrays are reallocated, although
                // only data1 to data5 are filled below.
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows]; App.data4 = new string[rows];
                App.data5 = new string[rows]; App.data6 = new string[rows]; App.data7 = new string[rows]; App.data8 = new string[rows];
                App.data9 = new string[rows]; App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows]; App.data16 = new string[rows];
                App.data17 = new string[rows]; App.data18 = new string[rows]; App.data19 = new string[rows]; App.data20 = new string[rows];
                App.data21 = new string[rows]; App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows]; App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows];
                App.datasignature3 = new string[rows]; App.datasignature4 = new string[rows]; App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows]; App.datasignature9 = new string[rows]; App.datasignature10 = new string[rows];
                App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows]; App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows]; App.datalast4 = new string[rows];
                App.datalast5 = new string[rows]; App.datalast6 = new string[rows]; App.datalast7 = new string[rows]; App.datalast8 = new string[rows];
                App.datalast9 = new string[rows]; App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows]; App.data_back_color = new System.Drawing.Color[rows]; App.data_Fore_color = new System.Drawing.Color[rows];
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    // Columns take the display-language name and the 80-character preview, as in
                    // the grid.
                    App.data1[i] = r.code; App.data2[i] = r.template_name; App.data3[i] = r.category_name;
                    App.data4[i] = r.content_preview; App.data5[i] = r.active_display;
                }
                App.ReportName = txtPageTitle.Text;
                var previewWindow = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                previewWindow.ApplyTheme(_isDarkMode);
                // ShowDialog blocks until the preview closes, so the status line below updates
                // only afterwards.
                previewWindow.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        // ══════════════════════════════════════════════════════
        // HELP
        // ══════════════════════════════════════════════════════
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window gets the language code and this page's window as owner, so it opens
            // modally over it.
            var w = new Work_Hub.Windows.InterviewTemplatesHelpWindow(_language)
                { Owner = Window.GetWindow(this) };
            w.ShowDialog();
        }

        /// <summary>
        /// Only hides this control; it stays in memory and keeps its state.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing tries the host desktop window's page closing first, then closes any other
            // hosting window, and finally detaches the control from a ContentControl parent.
            var parentWindow = Window.GetWindow(this);
            if (parentWindow is desktop mainW) { mainW.CloseCurrentPage(); return; }
            if (parentWindow != null) { parentWindow.Close(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status bar text and indicator below are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator turns green for success and red for failure, following the ok flag.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ══════════════════════════════════════════════════════
        // THEME & LANGUAGE
        // ══════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the flag so that later print previews open in the same theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background             = ToBrush("#0F172A");
                // Replaces brush entries in the control's own resource dictionary under fixed
                // keys, alongside setting the grid background directly.
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"]= ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"]= ToBrush("#E2E8F0");
                Resources["BorderBrush"]         = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background              = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"]= ToBrush("#64748B");
                Resources["ValueForegroundBrush"]= ToBrush("#1E293B");
                Resources["BorderBrush"]         = ToBrush("#E2E8F0");
            }
        }

        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Language 0 also switches the whole page to right-to-left layout.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text    = ar ? "قوالب المقابلات" : "Interview Templates";
            txtPageSubtitle.Text = ar ? "إدارة قوالب أسئلة المقابلات" : "Manage interview question templates";
            txtAddBtn.Text       = ar ? "قالب جديد" : "New Template";
            lblKAll.Text         = ar ? "الإجمالي" : "Total";
            lblKActive.Text      = ar ? "نشط" : "Active";
            lblKInactive.Text    = ar ? "غير نشط" : "Inactive";
            lblKCategories.Text  = ar ? "تصنيفات" : "Categories";
            txtSearch.ToolTip    = ar ? "بحث بالاسم أو الكود" : "Search by name or code";
            // Column headers set here are read back as report column titles by BtnPrint_Click.
            colCode.Header       = ar ? "الكود" : "Code";
            colName.Header       = ar ? "اسم القالب" : "Template Name";
            colCategory.Header   = ar ? "التصنيف الوظيفي" : "Job Category";
            colPreview.Header    = ar ? "محتوى القالب" : "Template Content";
            colActive.Header     = ar ? "الحالة" : "Status";
            lblCode.Text         = ar ? "الكود" : "Code";
            lblAName.Text        = ar ? "الاسم بالعربية" : "Arabic Name";
            lblEName.Text        = ar ? "الاسم بالإنجليزية" : "English Name";
            lblCategory.Text     = ar ? "التصنيف الوظيفي" : "Job Category";
            lblContent.Text      = ar ? "محتوى القالب (الأسئلة)" : "Template Content (Questions)";
            lblActive.Text       = ar ? "نشط" : "Active";
            txtSaveBtn.Text      = ar ? "💾 حفظ" : "💾 Save";
            txtCancelBtn.Text    = ar ? "إلغاء" : "Cancel";
            txtEmpty.Text        = ar ? "لا توجد قوالب" : "No templates";
            // Sets the initial status text; later UpdateStatus calls overwrite it.
            txtStatus.Text       = ar ? "جاهز" : "Ready";
        }
    }
}
