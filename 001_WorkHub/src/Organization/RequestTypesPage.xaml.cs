/*
 * Code-behind for a page that maintains request types for the current company: each type has
 * Arabic and English names, a category, a linked approval workflow and an action to run on final
 * approval. The constructor gates access, binds the grid to an observable list, applies language
 * and theme, fills the combo boxes and loads the rows. Selecting a grid row puts its code in
 * _editCode, which switches Save from insert to update and enables Delete. Insert, update, delete
 * and seeding write SQL through DatabaseHelper and, when a SyncService was created, record each
 * change with it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Tools;

namespace Work_Hub.Organization
{
    /// <summary>
    /// نوع طلب + ربطه بمسار موافقة (workflows) + إجراء عند الاعتماد النهائي.
    /// </summary>
    public partial class RequestTypesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table name spliced into every SQL statement below.
        /// </summary>
        private const string TBL = "request_types";
        /// <summary>
        /// Bound to the grid once in the constructor; LoadData clears and refills this same
        /// instance, so the grid updates without being rebound.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<RequestTypeItem> _items = new();
        private int _language;
        private bool _isDarkMode;
        private Services.SyncService _syncService;
        /// <summary>
        /// Code of the row being edited; empty means the form is in "new" mode. Save, Delete and
        /// the visibility handler all branch on it.
        /// </summary>
        private string _editCode = "";

        public RequestTypesPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, so no data is loaded and no
            // handlers are attached.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "organization", true)) { return; }
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "organization");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Any failure creating the sync service is swallowed and leaves _syncService null;
            // every tracking call below checks for null and is skipped.
            try { if (!string.IsNullOrEmpty(App.dbConns)) { _syncService = new Services.SyncService(App.dbConns); } } catch { }
            dgData.ItemsSource = _items;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadCombos();
            LoadData();
            // Starts in "new" mode with a blank form and the default category and action.
            BtnNew_Click(null, null);
            // إعادة تحميل مسارات الموافقة عند ظهور الصفحة (في حال أُنشئ مسار لاحقاً)
            IsVisibleChanged += (s, e) => { if ((bool)e.NewValue) { ReloadWorkflows(); if (string.IsNullOrEmpty(_editCode)) { LoadData(); } } };
        }

        /// <summary>
        /// Builds the category and action lists. Each item's Tag is the value stored in the
        /// database and matched by SetCombo; Content is only the text shown for the current
        /// language.
        /// </summary>
        private void LoadCombos()
        {
            cmbCategory.Items.Clear();
            cmbCategory.Items.Add(new ComboBoxItem { Content = _language == 0 ? "إجازة" : "Leave", Tag = "Leave" });
            cmbCategory.Items.Add(new ComboBoxItem { Content = _language == 0 ? "مستند/إقرار" : "Document", Tag = "Document" });
            cmbCategory.Items.Add(new ComboBoxItem { Content = _language == 0 ? "مخصص" : "Custom", Tag = "Custom" });
            cmbCategory.Items.Add(new ComboBoxItem { Content = _language == 0 ? "كشف إضافى" : "Overtime batch", Tag = "Overtime" });
            cmbCategory.Items.Add(new ComboBoxItem { Content = _language == 0 ? "نقل بين المشاريع" : "Project transfer", Tag = "Transfer" });
            cmbCategory.Items.Add(new ComboBoxItem { Content = _language == 0 ? "طلب توظيف" : "Job requisition", Tag = "Requisition" });
            cmbCategory.Items.Add(new ComboBoxItem { Content = _language == 0 ? "عرض عمل" : "Job offer", Tag = "Offer" });
            // Index 2 is the "Custom" entry, the default for a new type; BtnNew_Click uses the
            // same index.
            cmbCategory.SelectedIndex = 2;

            cmbAction.Items.Clear();
            cmbAction.Items.Add(new ComboBoxItem { Content = _language == 0 ? "بدون" : "None", Tag = "None" });
            cmbAction.Items.Add(new ComboBoxItem { Content = _language == 0 ? "اعتماد الإجازة" : "Approve Leave", Tag = "Leave" });
            cmbAction.Items.Add(new ComboBoxItem { Content = _language == 0 ? "السماح بطباعة المستند" : "Allow Print Doc", Tag = "PrintDoc" });
            cmbAction.SelectedIndex = 0;

            // The workflow list comes from the database, so it is refreshed along with the fixed
            // lists.
            ReloadWorkflows();
        }

        // تحميل مسارات الموافقات النشطة من جدول workflows (وليس ثابتاً في الكود)
        private void ReloadWorkflows()
        {
            // Lists non-deleted, active workflows of this company. A null is_deleted counts as not
            // deleted and a null is_active counts as active; the text comparison accepts both bit
            // and 'true' storage. The display name falls back to the other language, then to
            // empty: in Arabic mode with name_ar '' and name_en 'HR', code WF1 shows as "WF1 -
            // HR".
            try
            {
                string nameCol = _language == 0 ? "name_ar" : "name_en";
                string alt = _language == 0 ? "name_en" : "name_ar";
                var list = new List<KeyValuePair<string, string>>();
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, COALESCE(NULLIF({nameCol}, ''), NULLIF({alt}, ''), '') AS wname FROM workflows WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND company_id={App.CompanyId} ORDER BY code").Rows)
                    list.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", $"{r["code"]?.ToString()?.Trim()} - {r["wname"]}"));

                // Replacing ItemsSource drops the current selection, so the selected workflow code
                // is saved first and restored afterwards; a code no longer in the list stays
                // unselected.
                string keep = cmbWorkflow.SelectedValue?.ToString() ?? "";
                cmbWorkflow.ItemsSource = list;
                if (keep.Length > 0) { cmbWorkflow.SelectedValue = keep; }
                lblNoWorkflows.Text = _language == 0 ? "لا توجد مسارات موافقة نشطة محفوظة. أنشئ مسارًا أو فعّله من شاشة «مسارات الموافقات»." : "No active saved workflows. Create or activate one in the Approval Workflows screen.";
                // The hint shows only when the query succeeded and returned no rows.
                lblNoWorkflows.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex) { lblNoWorkflows.Visibility = Visibility.Collapsed; UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Reloads on every drop-down open, so workflows created or activated elsewhere appear
        /// without reopening the page.
        /// </summary>
        private void CmbWorkflow_DropDownOpened(object s, EventArgs e) { ReloadWorkflows(); }

        /// <summary>
        /// Maps a stored category to its display text; any value not listed, including an empty
        /// one, shows as Custom.
        /// </summary>
        private string CatDisplay(string cat) => cat switch
        {
            "Leave" => _language == 0 ? "إجازة" : "Leave",
            "Document" => _language == 0 ? "مستند" : "Document",
            "Overtime" => _language == 0 ? "كشف إضافى" : "Overtime batch",
            "Transfer" => _language == 0 ? "نقل بين المشاريع" : "Project transfer",
            "Requisition" => _language == 0 ? "طلب توظيف" : "Job requisition",
            "Offer" => _language == 0 ? "عرض عمل" : "Job offer",
            _ => _language == 0 ? "مخصص" : "Custom",
        };

        /// <summary>
        /// Resetting _editCode matters because the refilled grid has no selection. Rows are
        /// filtered by company and soft delete the same way as workflows.
        /// </summary>
        private void LoadData()
        {
            _items.Clear(); _editCode = "";
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM {TBL} WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND company_id={App.CompanyId} ORDER BY code");
                foreach (DataRow r in dt.Rows)
                {
                    string nar = r["name_ar"]?.ToString()?.Trim() ?? "";
                    string nen = r["name_en"]?.ToString()?.Trim() ?? "";
                    // A DBNull category converts to an empty string, not null, so it keeps ""
                    // here; CatDisplay shows that as Custom and SetCombo then selects the first
                    // category.
                    string cat = r["category"]?.ToString()?.Trim() ?? "Custom";
                    _items.Add(new RequestTypeItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        NameAr = nar,
                        NameEn = nen,
                        Category = cat,
                        WorkflowCode = r["workflow_code"]?.ToString()?.Trim() ?? "",
                        OnApproveAction = r["on_approve_action"]?.ToString()?.Trim() ?? "None",
                        IsActive = r["is_active"] == DBNull.Value || Convert.ToBoolean(r["is_active"]),
                        DisplayName = _language == 0 ? (string.IsNullOrEmpty(nar) ? nen : nar) : (string.IsNullOrEmpty(nen) ? nar : nen),
                        CategoryDisplay = CatDisplay(cat)
                    });
                }
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} نوع" : $"{_items.Count} types";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Permission depends on the mode: updating needs edit rights, inserting needs add
            // rights.
            bool editing = !string.IsNullOrEmpty(_editCode);
            if (editing ? !Work_Hub.Services.PermissionGate.CanEdit("organization") : !Work_Hub.Services.PermissionGate.CanAdd("organization")) { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ No permission"); return; }
            // Disabling the button blocks a second click while saving; the finally block
            // re-enables it, including after the validation returns inside the try.
            if (!btnSave.IsEnabled) { return; }
            btnSave.IsEnabled = false;
            try
            {
                string nar_ = txtNameAr.Text?.Trim() ?? ""; string nen_ = txtNameEn.Text?.Trim() ?? "";
                // Only one of the two names is required.
                if (string.IsNullOrEmpty(nar_) && string.IsNullOrEmpty(nen_))
                { Work_Hub.Tools.msgs.Show(_language == 0 ? "أدخل اسم النوع" : "Enter type name"); return; }

                string wf = cmbWorkflow.SelectedValue?.ToString() ?? "";
                if (string.IsNullOrEmpty(wf)) { Work_Hub.Tools.msgs.Show(_language == 0 ? "اختر مسار الموافقة" : "Select a workflow"); return; }

                string cat = (cmbCategory.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Custom";
                string action = (cmbAction.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "None";
                int act = chkActive.IsChecked == true ? 1 : 0;

                if (editing)
                {
                    // Updates by code within the current company and stamps the modifier and time.
                    // Free-text values go through S before being embedded; category and action
                    // come from the combo tags.
                    DatabaseHelper.ExecuteNonQuery($"UPDATE {TBL} SET name_ar=N'{S(nar_)}', name_en=N'{S(nen_)}', category=N'{cat}',\n                        workflow_code=N'{S(wf)}', on_approve_action=N'{action}', is_active={act}, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{S(_editCode)}' AND company_id={App.CompanyId}");
                    // Passes id 0 and the same object as both the old and new values.
                    if (_syncService != null) { var kv = new { code = _editCode, name_ar = nar_, name_en = nen_, category = cat, workflow_code = wf, on_approve_action = action, is_active = act == 1 }; _syncService.TrackUpdate(TBL, 0, kv, kv); }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The helper supplies @code for the statement. The statement deletes any row
                    // of this company with that code before inserting, so the insert does not
                    // collide with an existing row of the same code.
                    string code = DatabaseHelper.GenerateSequentialCode(TBL, "code", "RT-", 3,
                        $@"DELETE FROM {TBL} WHERE code=@code AND company_id={App.CompanyId};
                            INSERT INTO {TBL} (code, name_ar, name_en, category, workflow_code, on_approve_action, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (@code, N'{S(nar_)}', N'{S(nen_)}', N'{cat}', N'{S(wf)}', N'{action}', {act}, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{System.Environment.MachineName}')",
                        0, $"company_id={App.CompanyId}");

                    if (_syncService != null)
                    {
                        // The new row's Id is read back by code so the sync record carries the
                        // database key.
                        int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM {TBL} WHERE code=N'{code}' AND company_id={App.CompanyId}");
                        var row = new { code, name_ar = nar_, name_en = nen_, category = cat, workflow_code = wf, on_approve_action = action, is_active = act == 1 };
                        _syncService.TrackInsert(TBL, newId, row);
                    }

                    UpdateStatus(_language == 0 ? $"✅ تم الحفظ: {code}" : $"✅ Saved: {code}", true);
                }
                // Reloads the grid and returns the form to "new" mode, so the next Save inserts
                // rather than updating the row just saved.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            finally { btnSave.IsEnabled = true; }
        }

        /// <summary>
        /// Resets the form to "new" mode. Clearing the grid selection also raises
        /// DgData_SelectionChanged, which does nothing when no item is selected.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editCode = ""; txtNameAr.Text = ""; txtNameEn.Text = ""; cmbCategory.SelectedIndex = 2; cmbAction.SelectedIndex = 0;
            cmbWorkflow.SelectedIndex = -1; chkActive.IsChecked = true; dgData.SelectedItem = null;
            ReloadWorkflows();
            txtNameAr.Focus();
        }

        // أنواع جاهزة — تُضاف بدون مسار موافقة.
        private void BtnSeed_Click(object s, RoutedEventArgs e)
        {
            // Seeding inserts rows, so it needs add rights.
            if (!Work_Hub.Services.PermissionGate.CanAdd("organization")) { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ No permission"); return; }
            var presets = new (string ar, string en, string cat, string action)[]
            {
                ("طلب إجازة", "Leave Request", "Leave", "Leave"),
                ("خطاب لمن يهمه الأمر", "To Whom It May Concern", "Document", "PrintDoc"),
                ("طلب سلفة", "Advance Request", "Custom", "None"),
                ("تصريح خروج", "Exit Permit", "Custom", "None"),
            };
            try
            {
                int added = 0;
                foreach (var p in presets)
                {
                    // A preset is skipped when a non-deleted row of this company already has the
                    // same Arabic name, so pressing the button again adds nothing twice.
                    int found = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM {TBL} WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND company_id={App.CompanyId} AND name_ar=N'{S(p.ar)}'");
                    if (found > 0) continue;
                    // Unlike Save, this insert has no preceding DELETE and stores an empty
                    // workflow code; the user must link a workflow by editing each type.
                    string code = DatabaseHelper.GenerateSequentialCode(TBL, "code", "RT-", 3,
                        $@"INSERT INTO {TBL} (code, name_ar, name_en, category, workflow_code, on_approve_action, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (@code, N'{S(p.ar)}', N'{S(p.en)}', N'{p.cat}', N'', N'{p.action}', 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{System.Environment.MachineName}')",
                        0, $"company_id={App.CompanyId}");
                    if (_syncService != null)
                    {
                        int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM {TBL} WHERE code=N'{code}' AND company_id={App.CompanyId}");
                        var r = new { code, name_ar = p.ar, name_en = p.en, category = p.cat, workflow_code = "", on_approve_action = p.action, is_active = true };
                        _syncService.TrackInsert(TBL, newId, r);
                    }
                    // Counts only the presets actually inserted, for the status message.
                    added++;
                }
                LoadData();
                UpdateStatus(_language == 0 ? $"✅ تم إضافة {added} نوع (افتح كل نوع واربطه بمسار)" : $"✅ Added {added} types (open each and link a workflow)", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Works only on a row chosen from the grid.
            if (string.IsNullOrEmpty(_editCode)) return;
            if (!Work_Hub.Services.PermissionGate.CanEdit("organization")) { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ No permission"); return; }
            if (!Work_Hub.Tools.msk_ask.Show(_language == 0 ? "هل تريد حذف هذا النوع؟" : "Delete this type?")) return;
            try
            {
                // Soft delete: is_deleted is set to 1, so the row drops out of every query on this
                // page that filters is_deleted.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TBL} SET is_deleted=1, modified_date=GETDATE() WHERE code=N'{S(_editCode)}' AND company_id={App.CompanyId}");
                if (_syncService != null) { _syncService.TrackUpdate(TBL, 0, new { code = _editCode }, new { code = _editCode, is_deleted = true }); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the chosen row into the form and records its code for Save and Delete.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is RequestTypeItem item)
            {
                _editCode = item.Code;
                txtNameAr.Text = item.NameAr; txtNameEn.Text = item.NameEn;
                SetCombo(cmbCategory, item.Category);
                SetCombo(cmbAction, item.OnApproveAction);
                // Refreshes the workflow list before selecting, so the row's workflow is matched
                // against current data. If that workflow is no longer active, nothing is selected
                // and Save asks for one.
                ReloadWorkflows();
                cmbWorkflow.SelectedValue = item.WorkflowCode;
                chkActive.IsChecked = item.IsActive;
            }
        }

        private static void SetCombo(ComboBox c, string tag)
        {
            // Selects the first item whose Tag equals the stored value; with no match the first
            // item is selected, so an unknown category shows as Leave and an unknown action as
            // None.
            foreach (ComboBoxItem i in c.Items) { if (i.Tag?.ToString() == tag) { c.SelectedItem = i; return; } }
            if (c.Items.Count > 0) c.SelectedIndex = 0;
        }

        /// <summary>
        /// Null becomes an empty string before DatabaseHelper.SafeString is applied to values
        /// embedded in SQL.
        /// </summary>
        private static string S(string v) => DatabaseHelper.SafeString(v ?? "");

        private void BtnHelp_Click(object s, RoutedEventArgs e) => msgs.Show(_language == 0
            ? "عرّف نوع الطلب واربطه بمسار موافقة. عند الاعتماد النهائي يتنفّذ الإجراء (اعتماد إجازة / السماح بطباعة المستند)." : "Define a request type and link it to a workflow. On final approval the action runs (approve leave / allow print).");
        /// <summary>
        /// Only hides the page; when it becomes visible again the IsVisibleChanged handler reloads
        /// workflows and, if not editing, the grid.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside a desktop window the page is closed through it; otherwise it is removed from a
        /// ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the status text and indicator still update.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green for success, red for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Colors only the page background, both cards and the title; other controls keep their
        /// XAML styles.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            mainGrid.Background = isDarkMode ? TB("#0F172A") : TB("#F1F5F9");
            cardForm.Background = isDarkMode ? TB("#1E293B") : Brushes.White;
            headerCard.Background = isDarkMode ? TB("#1E293B") : Brushes.White;
            txtPageTitle.Foreground = isDarkMode ? TB("#F1F5F9") : TB("#1E293B");
        }

        /// <summary>
        /// Builds a new brush from a hex color string on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic (language 0) lays the page out right to left; other values use left to
                // right.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أنواع الطلبات"; txtPageSubtitle.Text = "تعريف أنواع الطلبات وربط كل نوع بمسار موافقة";
                lblListTitle.Text = "الأنواع المحفوظة";
                colCode.Header = "الكود"; colName.Header = "النوع"; colCat.Header = "التصنيف";
                lblNameAr.Text = "اسم النوع (عربي) *"; lblNameEn.Text = "اسم النوع (إنجليزي)";
                lblCategory.Text = "التصنيف"; lblAction.Text = "الإجراء عند الاعتماد"; lblWorkflow.Text = "مسار الموافقة *";
                chkActive.Content = "نشط";
                btnSave.Content = "💾 حفظ"; btnNew.Content = "➕ جديد"; btnSeed.Content = "📋 أنواع جاهزة"; btnDelete.Content = "🗑 حذف"; txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Request Types"; txtPageSubtitle.Text = "Define request types and link each to a workflow";
                lblListTitle.Text = "Saved Types";
                colCode.Header = "Code"; colName.Header = "Type"; colCat.Header = "Category";
                lblNameAr.Text = "Type Name (Ar) *"; lblNameEn.Text = "Type Name (En)";
                lblCategory.Text = "Category"; lblAction.Text = "On-Approve Action"; lblWorkflow.Text = "Workflow *";
                chkActive.Content = "Active";
                btnSave.Content = "💾 Save"; btnNew.Content = "➕ New"; btnSeed.Content = "📋 Ready Types"; btnDelete.Content = "🗑 Delete"; txtStatus.Text = "Ready";
            }
            // Rebuilds the combo boxes so their items and workflow names follow the language just
            // applied.
            LoadCombos();
        }
    }
}
