/*
 * Shows recruitment email templates in a grid with count tiles, text and type filters, and a popup
 * for adding and editing templates. LoadData reads every template into _allRows, works out display
 * text, badge brushes and a short plain-text preview for each, refreshes the counts and then calls
 * ApplyFilters. ApplyFilters narrows _allRows into _filteredRows, which feeds the grid and the
 * print export. The popup and BtnSave_Click share _editingCode, where empty means insert and a
 * code means update that row. After each write or delete, the change goes to SyncService when one
 * exists, and LoadData runs again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment1
{
    /// <summary>
    /// Row model that LoadData fills: raw database values plus display strings and brushes worked
    /// out ahead of time, so the grid needs no conversion.
    /// </summary>
    public class EmailTmplRow
    {
        public string code             { get; set; } = "";
        public string template_name    { get; set; } = "";
        public string template_type    { get; set; } = "";
        public string type_display     { get; set; } = "";
        /// <summary>
        /// The brushes default to transparent, so a row built without styling shows no badge
        /// colour.
        /// </summary>
        public SolidColorBrush type_bg { get; set; } = new SolidColorBrush(Colors.Transparent);
        public SolidColorBrush type_fg { get; set; } = new SolidColorBrush(Colors.Transparent);
        public string subject          { get; set; } = "";
        public string body_html        { get; set; } = "";
        /// <summary>
        /// Tag-stripped and trimmed body text, cut to 70 characters plus an ellipsis when it is
        /// longer.
        /// </summary>
        public string body_preview     { get; set; } = "";
        public bool is_active          { get; set; }
        public string active_display   { get; set; } = "";
        public SolidColorBrush active_bg { get; set; } = new SolidColorBrush(Colors.Transparent);
        public SolidColorBrush active_fg { get; set; } = new SolidColorBrush(Colors.Transparent);
    }

    public partial class RecruitmentEmailTemplatesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once from App.Language; 0 selects Arabic text and right-to-left layout, and any
        /// other value selects English.
        /// </summary>
        private readonly int _language;
        private bool         _isDarkMode;
        /// <summary>
        /// Every template from the last load; the count tiles read this list, not the filtered one.
        /// </summary>
        private List<EmailTmplRow> _allRows      = new();
        /// <summary>
        /// The subset that passes the current filters; it is bound to the grid and is also the
        /// source for printing.
        /// </summary>
        private List<EmailTmplRow> _filteredRows = new();
        /// <summary>
        /// Empty while adding; it holds the code of the row being edited, and BtnSave_Click chooses
        /// UPDATE or INSERT from it.
        /// </summary>
        private string             _editingCode  = "";
        /// <summary>
        /// Stays null when there is no connection string or the constructor threw, and every sync
        /// call checks for null first.
        /// </summary>
        private readonly SyncService? _syncService;

        public RecruitmentEmailTemplatesPage()
        {
            InitializeComponent();
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When access is refused the constructor returns here, so the combos, theme and data
            // are never loaded.
            if (!PermissionGate.RequireAccess(this, "recruitment", autoClose: true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");

            // Any failure while creating the sync service is swallowed, and the page then works
            // without sync tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // ApplyLanguage runs first because it sets the column headers that printing copies
            // later. LoadTypeCombos must run before LoadData, because ApplyFilters reads the
            // filter combo and needs its empty "all types" entry selected.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadTypeCombos();
            LoadData();
        }

        /// <summary>
        /// The stored template_type values, in combo order; GetTypeName, GetTypeStyle and
        /// UpdateKPIs all match on these exact strings.
        /// </summary>
        private static readonly string[] _typeKeys =
            { "Invite","Offer","Rejection","Acknowledgment","FollowUp","Other" };

        private void LoadTypeCombos()
        {
            bool isAr = _language == 0;

            // The filter list starts with an entry whose code is empty, and ApplyFilters reads
            // that as "no type filter".
            var filterItems = new List<object> { new LookupOption { Code = "",
                Name = isAr ? "— كل الأنواع —" : "— All Types —" } };
            foreach (var k in _typeKeys)
                filterItems.Add(new LookupOption { Code = k, Name = GetTypeName(k) });

            cmbTypeFilter.DisplayMemberPath = "Name";
            cmbTypeFilter.SelectedValuePath = "Code";
            cmbTypeFilter.ItemsSource = filterItems;
            // Setting SelectedIndex here raises SelectionChanged before the page is loaded, which
            // Filter_Changed ignores.
            cmbTypeFilter.SelectedIndex = 0;

            // The edit combo has no "all" entry, so index 0 is Invite, the default type for new
            // templates.
            var editItems = new List<object>();
            foreach (var k in _typeKeys)
                editItems.Add(new LookupOption { Code = k, Name = GetTypeName(k) });

            cmbType.DisplayMemberPath = "Name";
            cmbType.SelectedValuePath = "Code";
            cmbType.ItemsSource = editItems;
            cmbType.SelectedIndex = 0;
        }

        /// <summary>
        /// A key outside the six known types is returned unchanged, so unexpected stored values
        /// still show as raw text.
        /// </summary>
        private string GetTypeName(string key) => key switch
        {
            "Invite"          => _language == 0 ? "دعوة مقابلة" : "Interview Invite",
            "Offer"           => _language == 0 ? "عرض وظيفي"   : "Job Offer",
            "Rejection"       => _language == 0 ? "رفض"          : "Rejection",
            "Acknowledgment"  => _language == 0 ? "إشعار استلام"  : "Acknowledgment",
            "FollowUp"        => _language == 0 ? "متابعة"        : "Follow-Up",
            "Other"           => _language == 0 ? "أخرى"          : "Other",
            _                 => key
        };

        /// <summary>
        /// Background and foreground brushes for the type badge; Other and any unknown type share
        /// the last pair. These do not change with the theme.
        /// </summary>
        private (SolidColorBrush bg, SolidColorBrush fg) GetTypeStyle(string type) => type switch
        {
            "Invite"        => (ToBrush("#DBEAFE"), ToBrush("#1E40AF")),
            "Offer"         => (ToBrush("#F3E8FF"), ToBrush("#581C87")),
            "Rejection"     => (ToBrush("#FEE2E2"), ToBrush("#991B1B")),
            "Acknowledgment" => (ToBrush("#DCFCE7"), ToBrush("#166534")),
            "FollowUp"      => (ToBrush("#FEF3C7"), ToBrush("#92400E")),
            _               => (ToBrush("#F1F5F9"), ToBrush("#475569")),
        };

        /// <summary>
        /// Reloads all templates from the database and rebuilds every derived display field, then
        /// refreshes the counts, filters and status. Any exception is shown in the status bar
        /// instead of being thrown.
        /// </summary>
        private void LoadData()
        {
            try
            {
                int cid = App.CompanyId;
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, template_name, template_type, subject, body_html, is_active
                    FROM recruitment_email_templates
                 
                    ORDER BY template_name");

                _allRows = new List<EmailTmplRow>();
                foreach (DataRow r in dt.Rows)
                {
                    // A DBNull value counts as inactive.
                    bool active = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]);
                    string body = r["body_html"]?.ToString() ?? "";
                    // Each tag becomes a space so words in separate elements do not run together.
                    // For example, "<p>Hi</p><p>there</p>" gives " Hi  there ", which trims to "Hi
                    // there". HTML entities are left as written.
                    string textOnly = Regex.Replace(body, @"<[^>]+>", " ").Trim();
                    // With 100 characters of text, the first 70 are kept and an ellipsis added,
                    // giving 71. Text of exactly 70 characters is kept whole.
                    string preview = textOnly.Length > 70 ? textOnly.Substring(0, 70) + "…" : textOnly;
                    // A DBNull value turns into an empty string through ToString, not "Other", so
                    // that row gets the fallback badge style and an empty type name.
                    string type = r["template_type"]?.ToString() ?? "Other";
                    var (typeBg, typeFg) = GetTypeStyle(type);

                    _allRows.Add(new EmailTmplRow
                    {
                        code           = r["code"]?.ToString() ?? "",
                        template_name  = r["template_name"]?.ToString() ?? "",
                        template_type  = type,
                        type_display   = GetTypeName(type),
                        type_bg        = typeBg,
                        type_fg        = typeFg,
                        subject        = r["subject"]?.ToString() ?? "",
                        body_html      = body,
                        body_preview   = preview,
                        is_active      = active,
                        active_display = active ? (_language == 0 ? "نشط" : "Active") : (_language == 0 ? "معطل" : "Inactive"),
                        active_bg      = active ? ToBrush("#DCFCE7") : ToBrush("#FEE2E2"),
                        active_fg      = active ? ToBrush("#166534") : ToBrush("#991B1B"),
                    });
                }

                // The counts come from _allRows, so they ignore the active filters.
                UpdateKPIs();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} قالب" : $"Loaded {_allRows.Count} templates", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Counts by raw type key. Acknowledgment, FollowUp and Other have no tile of their own, so
        /// Total can be larger than the sum of the type tiles.
        /// </summary>
        private void UpdateKPIs()
        {
            txtKAll.Text      = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtKActive.Text   = _allRows.Count(r => r.is_active).ToString();
            txtKInvite.Text   = _allRows.Count(r => r.template_type == "Invite").ToString();
            txtKOffer.Text    = _allRows.Count(r => r.template_type == "Offer").ToString();
            txtKReject.Text   = _allRows.Count(r => r.template_type == "Rejection").ToString();
        }

        private void ApplyFilters()
        {
            // Matching is case-insensitive and looks at name, code and subject, never the body.
            string search  = txtSearch.Text?.Trim().ToLower() ?? "";
            string typeF   = cmbTypeFilter.SelectedValue as string ?? "";

            _filteredRows = _allRows.Where(r =>
            {
                // A row is kept when the search is empty or any of the three fields contains it,
                // and when the type filter is empty or equals the row's type.
                if (!string.IsNullOrEmpty(search) &&
                    !r.template_name.ToLower().Contains(search) &&
                    !r.code.ToLower().Contains(search) &&
                    !r.subject.ToLower().Contains(search)) return false;
                if (!string.IsNullOrEmpty(typeF) && r.template_type != typeF) return false;
                return true;
            }).ToList();

            // A new list is assigned each time, so the grid always rebinds to the current result.
            dgTemplates.ItemsSource = _filteredRows;
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Proposes the next code as the largest numeric code plus one. For example, codes "3",
        /// "12" and "abc" give MAX 12 and return "13". With no numeric codes MAX is NULL, which
        /// gives "1". If the query throws, the current time is returned as HHmmss, so 14:05:09
        /// gives "140509".
        /// </summary>
        private string GenerateCode()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT MAX(CAST(code AS INT)) FROM recruitment_email_templates WHERE  ISNUMERIC(code)=1");
                int next = (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value ? Convert.ToInt32(dt.Rows[0][0]) : 0) + 1;
                return next.ToString();
            }
            catch { return DateTime.Now.ToString("HHmmss"); }
        }

        /// <summary>
        /// Resets the popup for a new template, with the code already filled in and the template
        /// active by default.
        /// </summary>
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Clearing this makes BtnSave_Click take the INSERT path.
            _editingCode  = "";
            txtCode.Text  = GenerateCode();
            txtTmplName.Text = "";
            txtSubject.Text  = "";
            txtBody.Text     = "";
            cmbType.SelectedIndex = 0;
            chkActive.IsChecked = true;
            txtPopupTitle.Text = _language == 0 ? "إضافة قالب بريد" : "Add Email Template";
            popupOverlay.Visibility = Visibility.Visible;
            txtTmplName.Focus();
        }

        private void DgTemplates_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the editor only when a row is selected; it does nothing otherwise.
            if (dgTemplates.SelectedItem is EmailTmplRow r) OpenEditPopup(r);
        }

        private void OpenEditPopup(EmailTmplRow row)
        {
            _editingCode       = row.code;
            txtCode.Text       = row.code;
            txtTmplName.Text   = row.template_name;
            txtSubject.Text    = row.subject;
            txtBody.Text       = row.body_html;
            chkActive.IsChecked = row.is_active;

            // SelectedValue is matched against the Code of the edit items. A stored type outside
            // _typeKeys leaves nothing selected, so the next line falls back to Invite, and saving
            // then stores Invite.
            cmbType.SelectedValue = row.template_type;
            if (cmbType.SelectedIndex < 0) cmbType.SelectedIndex = 0;

            txtPopupTitle.Text    = _language == 0 ? "تعديل قالب البريد" : "Edit Email Template";
            popupOverlay.Visibility = Visibility.Visible;
            txtTmplName.Focus();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            bool isEdit = !string.IsNullOrEmpty(_editingCode);
            // The permission checked depends on the mode: edit rights for an update, add rights
            // for an insert.
            if (isEdit ? !PermissionGate.CanEdit("recruitment") : !PermissionGate.CanAdd("recruitment"))
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                // The code box is written only on insert. An update matches on _editingCode, so
                // changing the box while editing does not change which row is updated.
                string code    = txtCode.Text.Trim();
                string tname   = txtTmplName.Text.Trim();
                string subject = txtSubject.Text.Trim();
                string body    = txtBody.Text.Trim();
                // With nothing selected, the type is saved as "Other".
                string type    = cmbType.SelectedValue as string ?? "Other";
                // An indeterminate checkbox is saved as inactive.
                bool   active  = chkActive.IsChecked ?? false;
                int    cid     = App.CompanyId;

                // Only the name is required; the subject and body may be empty.
                if (string.IsNullOrEmpty(tname))
                { UpdateStatus(_language == 0 ? "أدخل اسم القالب" : "Enter template name", false); return; }

                // Doubles each single quote so the value can sit inside an N'...' SQL literal; for
                // example, O'Neil becomes O''Neil.
                string esc(string? v) => (v ?? "").Replace("'", "''");

                string e_tname   = esc(tname);
                string e_subject = esc(subject);
                string e_body    = esc(body);
                string e_code    = esc(code);
                string e_type    = esc(type);
                int    activeInt = active ? 1 : 0;

                // Both paths stamp the Iding and pc_nm columns with the current user code and
                // machine name.
                if (isEdit)
                {
                    string e_editCode = esc(_editingCode);
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE recruitment_email_templates SET
                            template_name=N'{e_tname}', template_type=N'{e_type}',
                            subject=N'{e_subject}', body_html=N'{e_body}',
                            is_active={activeInt},
                            Iding={App.UserCode}, pc_nm=N'{System.Environment.MachineName}'
                        WHERE code=N'{e_editCode}' ");
                    if (_syncService != null)
                    {
                        // The same object is passed as both the before and after values, with
                        // record id 0 and the code parsed as a number.
                        var syncData = new { code = int.Parse(e_editCode), template_name = e_tname, template_type = e_type, subject = e_subject, body_html = e_body, is_active = activeInt == 1 };
                        _syncService.TrackUpdate("recruitment_email_templates", 0, syncData, syncData);
                    }
                }
                else
                {
                    // A new row is stamped with App.CompanyId in company_id.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO recruitment_email_templates
                            (code, template_name, template_type, subject, body_html, is_active, company_id, Iding, pc_nm)
                        VALUES
                            (N'{e_code}', N'{e_tname}', N'{e_type}',
                             N'{e_subject}', N'{e_body}', {activeInt}, {cid}, {App.UserCode}, N'{System.Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        // The id given to sync tracking is read as the table's MAX(Id) right after
                        // the insert.
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM recruitment_email_templates");
                        _syncService.TrackInsert("recruitment_email_templates", newId,
                            new { code = int.Parse(e_code), template_name = e_tname, template_type = e_type, subject = e_subject, body_html = e_body, is_active = activeInt == 1 });
                    }
                }

                // The popup closes and the list reloads only when the write succeeds. On an
                // exception the popup stays open with the input intact.
                popupOverlay.Visibility = Visibility.Collapsed;
                LoadData();
                UpdateStatus(_language == 0 ? (isEdit ? "تم التعديل" : "تم الإضافة") : (isEdit ? "Updated" : "Added"), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Deletes the selected template after a Yes/No confirmation; with no selection it does
        /// nothing.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dgTemplates.SelectedItem is not EmailTmplRow row) return;
            var result = MessageBox.Show(
                _language == 0 ? "حذف قالب «" + row.template_name + "»؟" : "Delete template «" + row.template_name + "»?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result != MessageBoxResult.Yes) return;

            try
            {
                // Single quotes in the code are doubled, the same way esc does it in
                // BtnSave_Click.
                string esc = (row.code).Replace("'", "''");
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM recruitment_email_templates WHERE code=N'{esc}' ");
                if (_syncService != null)
                    _syncService.TrackDelete("recruitment_email_templates", 0,
                        new { code = int.Parse(esc) });
                // Reloading also refreshes the count tiles and keeps the filters in place.
                LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Every keystroke re-filters the in-memory list; no database query runs.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) => ApplyFilters();
        /// <summary>
        /// The IsLoaded guard skips SelectionChanged events raised while the constructor fills the
        /// combos.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (IsLoaded) ApplyFilters(); }

        /// <summary>
        /// Clearing the text and resetting the combo each raise their own change events; the last
        /// call makes sure the grid refreshes either way.
        /// </summary>
        private void BtnClearFilters_Click(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            cmbTypeFilter.SelectedIndex = 0;
            ApplyFilters();
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Closes the popup when a click lands on a Border other than popupCard, such as the
        /// overlay backdrop. Clicks on popupCard itself do not close it.
        /// </summary>
        private void PopupOverlay_Click(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Border b && b != popupCard)
                popupOverlay.Visibility = Visibility.Collapsed;
        }
        private void BtnPopupClose_Click(object sender, RoutedEventArgs e)
            => popupOverlay.Visibility = Visibility.Collapsed;

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing to print, only a status message is shown and no preview opens.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
            // Report settings live in static App fields shared with other pages, so the loops
            // below reset widths, heights and labels left over from an earlier report.
            App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9;  i++) App.rep_cols_w[i]  = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i]=0; App.ssrep_cols_h[i]=-30; App.srep_cols[i]=""; }
                for (int i = 0; i <= 2;  i++) { App.rep_cols_l[i]=0; App.rep_cols_wl[i]=0; App.rep_cols_l2[i]=0; App.rep_cols_wl2[i]=0; }
                for (int i = 1; i <= 6;  i++) App.rep_cols_h[i] = 0;

                // rp is the first unused column; columns rp through 26 get height -10 and width 0
                // below.
                int rp = 6;
                App.rep_cols[1] = (colCode.Header)?.ToString() ?? "";
                App.rep_cols[2] = (colName.Header)?.ToString() ?? "";
                App.rep_cols[3] = (colType.Header)?.ToString() ?? "";
                App.rep_cols[4] = (colSubject.Header)?.ToString() ?? "";
                App.rep_cols[5] = (colActive.Header)?.ToString() ?? "";
                // Relative widths 2:6:3:7:2 for code, name, type, subject and status. The content
                // preview column is not printed.
                App.rep_cols_w[1]=2.0; App.rep_cols_w[2]=6.0; App.rep_cols_w[3]=3.0; App.rep_cols_w[4]=7.0; App.rep_cols_w[5]=2.0;
                for (int i=rp; i<=26; i++) { App.rep_cols_h[i]=-10; App.rep_cols_w[i]=0; }

                // Each array is one slot longer than the row count, and the last slot is left
                // null. For example, 4 rows give arrays of length 5 with indexes 0 to 3 filled.
                int total=_filteredRows.Count+1;
                App.data1=new string[total]; App.data2=new string[total]; App.data3=new string[total]; App.data4=new string[total];
                App.data5=new string[total]; App.data6=new string[total]; App.data7=new string[total]; App.data8=new string[total];
                App.data9=new string[total]; App.data10=new string[total]; App.data11=new string[total]; App.data12=new string[total];
                App.data13=new string[total]; App.data14=new string[total]; App.data15=new string[total]; App.data16=new string[total];
                App.data17=new string[total]; App.data18=new string[total]; App.data19=new string[total]; App.data20=new string[total];
                App.data21=new string[total]; App.data22=new string[total]; App.data23=new string[total]; App.data24=new string[total];
                App.data25=new string[total]; App.data26=new string[total];
                App.datasignature1=new string[total]; App.datasignature2=new string[total]; App.datasignature3=new string[total];
                App.datasignature4=new string[total]; App.datasignature5=new string[total]; App.datasignature6=new string[total];
                App.datasignature7=new string[total]; App.datasignature8=new string[total]; App.datasignature9=new string[total];
                App.datasignature10=new string[total]; App.datasignature11=new string[total]; App.datasignature12=new string[total];
                App.datasignature13=new string[total]; App.datasignature14=new string[total];
                App.datalast1=new string[total]; App.datalast2=new string[total]; App.datalast3=new string[total]; App.datalast4=new string[total];
                App.datalast5=new string[total]; App.datalast6=new string[total]; App.datalast7=new string[total]; App.datalast8=new string[total];
                App.datalast9=new string[total]; App.datalast10=new string[total]; App.datalast11=new string[total]; App.datalast12=new string[total];
                App.datalast13=new string[total]; App.datalast14=new string[total];
                App.data_back_color = new System.Drawing.Color[total];
                App.data_Fore_color = new System.Drawing.Color[total];

                // Only data1 to data5 are filled, in column order; the other arrays stay empty.
                for (int i=0; i<_filteredRows.Count; i++)
                {
                    var r=_filteredRows[i];
                    App.data1[i]=r.code; App.data2[i]=r.template_name; App.data3[i]=r.type_display;
                    App.data4[i]=r.subject; App.data5[i]=r.active_display;
                }
                App.ReportName = txtPageTitle.Text;

                var preview=new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
                UpdateStatus(_language==0?"تم فتح معاينة الطباعة":"Print preview opened",true);
            }
            catch(Exception ex){UpdateStatus(ex.Message,false);}
        }

        /// <summary>
        /// Opens the help window as a modal dialog owned by the window that hosts this page.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var win = new RecruitmentEmailTemplatesHelpWindow(_language) { Owner = Window.GetWindow(this) };
            win.ShowDialog();
        }

        /// <summary>
        /// Only hides the control; its data and filters stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;

        /// <summary>
        /// Inside the desktop host the page is closed through CloseCurrentPage, inside any other
        /// window that window is closed, and with no window the page is detached from its
        /// ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this);
            if (w is desktop d) d.CloseCurrentPage();
            else if (w != null) w.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored, and the status text and indicator colour are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")!);
        }

        /// <summary>
        /// Stores the mode and assigns new brushes under the page's resource keys; the badge
        /// colours set in LoadData stay the same in both themes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"]  = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"]  = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"]           = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"]  = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"]  = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"]           = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Parses a hex colour string into a new brush; ColorConverter throws on a malformed
        /// string.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)!);

        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            // Mirrors the whole page layout for Arabic.
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text    = isAr ? "قوالب البريد الإلكتروني" : "Recruitment Email Templates";
            txtPageSubtitle.Text = isAr ? "قوالب رسائل التوظيف الإلكترونية" : "Email templates for recruitment communications";
            txtAddBtn.Text       = isAr ? "قالب جديد" : "New Template";

            lblKAll.Text      = isAr ? "الإجمالي" : "Total";
            lblKActive.Text   = isAr ? "نشط" : "Active";
            lblKInvite.Text   = isAr ? "دعوة مقابلة" : "Invite";
            lblKOffer.Text    = isAr ? "عرض وظيفي" : "Offer";
            lblKReject.Text   = isAr ? "رفض" : "Rejection";

            txtSearch.ToolTip = isAr ? "بحث بالاسم أو الموضوع" : "Search by name or subject";

            // These headers are also copied into the report column titles when printing.
            colCode.Header    = isAr ? "الكود"        : "Code";
            colName.Header    = isAr ? "اسم القالب"   : "Template Name";
            colType.Header    = isAr ? "النوع"         : "Type";
            colSubject.Header = isAr ? "الموضوع"       : "Subject";
            colPreview.Header = isAr ? "المحتوى"       : "Content";
            colActive.Header  = isAr ? "الحالة"        : "Status";

            lblCode.Text     = isAr ? "الكود"         : "Code";
            lblTmplName.Text = isAr ? "اسم القالب"    : "Template Name";
            lblType.Text     = isAr ? "نوع القالب"    : "Template Type";
            lblSubject.Text  = isAr ? "موضوع الرسالة" : "Email Subject";
            lblBody.Text     = isAr ? "محتوى الرسالة (HTML)" : "Email Body (HTML)";
            lblActive.Text   = isAr ? "نشط" : "Active";
            txtSaveBtn.Text  = isAr ? "💾 حفظ" : "💾 Save";
            txtCancelBtn.Text = isAr ? "إلغاء" : "Cancel";

            // This text only lists the placeholders for the user; nothing on this page replaces
            // them.
            txtPlaceholders.Text = isAr
                ? "المتغيرات المتاحة: {CandidateName} {JobTitle} {InterviewDate} {InterviewTime} {Location} {CompanyName} {OfferSalary} {StartDate}"
                : "Available placeholders: {CandidateName} {JobTitle} {InterviewDate} {InterviewTime} {Location} {CompanyName} {OfferSalary} {StartDate}";

            txtEmpty.Text  = isAr ? "لا توجد قوالب" : "No templates";
            txtStatus.Text = isAr ? "جاهز" : "Ready";
        }
    }
}
