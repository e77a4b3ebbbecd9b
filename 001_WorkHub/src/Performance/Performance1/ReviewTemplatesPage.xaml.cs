/*
 * Manages review templates stored in review_templates, together with the KPI lines linked to each
 * template in review_template_items. The constructor checks the "performance" permission, applies
 * language and theme, loads the template list and resets the form. Selecting a template fills the
 * form and sets _isEditing and _editingCode, which the Save, Delete and KPI add/remove handlers
 * then use to target that row. ClearForm switches the form back to "new template" mode. Every
 * write goes through DatabaseHelper with SQL text built by interpolation, and when a SyncService
 * exists each insert, update or delete is also reported to it with the row's Id.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using System.Collections.ObjectModel;
using System.Linq;
using Work_Hub.Services;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Performance.Performance1
{
    public partial class ReviewTemplatesPage : System.Windows.Controls.UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Language 0 means Arabic and any other value means English. It is read once in the
        /// constructor, so the page keeps the language it was opened with.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or when the SyncService constructor
        /// throws. Every tracking call checks for null, so the page still works without sync.
        /// </summary>
        private SyncService? _syncService;

        /// <summary>
        /// True while the form shows a saved template whose code is in _editingCode. It is false,
        /// with code 0, while the form describes a new template. Adding a KPI requires this flag so
        /// that new items always reference a saved template code.
        /// </summary>
        private bool _isEditing;
        private int _editingCode;
        /// <summary>
        /// Holds the full list from the last LoadData. ApplySearch filters this list in memory, so
        /// typing in the search box never re-queries the database.
        /// </summary>
        private List<TemplateItem> _allItems = new List<TemplateItem>();
        /// <summary>
        /// The same collection instance stays bound to lstKPIItems. It is cleared and refilled in
        /// place rather than replaced.
        /// </summary>
        private ObservableCollection<TemplateKPIItem> _kpiItems = new ObservableCollection<TemplateKPIItem>();

        public ReviewTemplatesPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, so language, theme, data and sync
            // are never set up. Button permissions are applied on Loaded, only after access has
            // passed.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "performance", autoClose: true)) return;
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "performance");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Any failure to build the sync service is swallowed, and the page carries on with
            // tracking off.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // LoadData binds the list first, and ClearForm then clears any selection so the page
            // opens in "new template" mode.
            LoadData();
            ClearForm();
        }

        // ========== تحميل البيانات ==========
        private void LoadData()
        {
            try
            {
                // Only the columns the list needs are read here. The full row, including the
                // review option flags, is fetched again when an item is selected.
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT code, aname, ename, review_type, is_active
                                                       FROM review_templates ORDER BY aname");
                _allItems.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    string aName = row["aname"]?.ToString() ?? "";
                    string eName = row["ename"]?.ToString() ?? "";
                    string type = row["review_type"]?.ToString() ?? "";
                    // The flag may come back as a number or a bool, whose text forms are "1" or
                    // "True". Any other text, including that of DBNull, counts as inactive.
                    bool isActive = row["is_active"]?.ToString() == "1" || row["is_active"]?.ToString() == "True";

                    _allItems.Add(new TemplateItem
                    {
                        Code = row["code"] is DBNull ? 0 : Convert.ToInt32(row["code"]),
                        AName = aName,
                        EName = eName,
                        ReviewType = type,
                        IsActive = isActive,
                        DisplayName = _language == 0 ? (string.IsNullOrEmpty(aName) ? eName : aName) : (string.IsNullOrEmpty(eName) ? aName : eName),
                        TypeDisplay = GetTypeLabel(type),
                    });
                }
                // Re-applies the current search text, so a reload after a save keeps the user's
                // filter.
                ApplySearch();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allItems.Count} قالب" : $"Loaded {_allItems.Count} templates", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void ApplySearch()
        {
            // Matching is case-insensitive because both sides are lowered, and the search text is
            // trimmed. An empty search shows _allItems itself without filtering.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            var filtered = string.IsNullOrEmpty(search) ? _allItems
                : _allItems.Where(i => i.AName.ToLower().Contains(search) || i.EName.ToLower().Contains(search)).ToList();
            // A new collection is bound on every call, and the count label shows the filtered
            // number, not the total.
            lstItems.ItemsSource = new ObservableCollection<TemplateItem>(filtered);
            txtItemCount.Text = _language == 0 ? $"{filtered.Count} قالب" : $"{filtered.Count} templates";
        }

        /// <summary>
        /// Returns the highest existing code plus one. For example, with a maximum of 7 it returns
        /// 8. An empty table makes ISNULL yield 0, giving 1, and any error also gives 1. The code
        /// is only read here, not reserved.
        /// </summary>
        private static int GetNextCode()
        {
            try { return Convert.ToInt32(DatabaseHelper.ExecuteScalar("SELECT ISNULL(MAX(code), 0) FROM review_templates")) + 1; }
            catch { return 1; }
        }

        // ========== KPI Items ==========
        private void LoadKPIItems(int templateCode)
        {
            // The list is cleared before the query. If the query fails, the error is swallowed and
            // the page shows an empty list with the "no KPIs" hint.
            _kpiItems.Clear();
            try
            {
                // The KPI name column follows the UI language. The LEFT JOIN keeps template items
                // whose kpi_id has no matching kpi_library row.
                string kpiCol = _language == 0 ? "k.aname" : "k.ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ti.template_id, ti.kpi_id, {kpiCol} as kpi_name,
                           ti.item_order, ti.weight, ti.is_required
                    FROM review_template_items ti
                    LEFT JOIN kpi_library k ON k.kpi_code = ti.kpi_id
                    WHERE ti.template_id = {templateCode}
                    ORDER BY ti.item_order");

                foreach (DataRow row in dt.Rows)
                {
                    // Same "1"/"True" rule as is_active. The text shown beside each item is chosen
                    // here from the flag and the language.
                    bool isReq = row["is_required"]?.ToString() == "1" || row["is_required"]?.ToString() == "True";
                    _kpiItems.Add(new TemplateKPIItem
                    {
                        TemplateCode = templateCode,
                        KPICode = row["kpi_id"]?.ToString() ?? "",
                        KPIName = row["kpi_name"]?.ToString() ?? "—",
                        Order = row["item_order"] is DBNull ? 0 : Convert.ToInt32(row["item_order"]),
                        Weight = row["weight"] is DBNull ? 0 : Convert.ToDecimal(row["weight"]),
                        IsRequired = isReq,
                        RequiredText = isReq ? (_language == 0 ? "إلزامي" : "Required") : (_language == 0 ? "اختياري" : "Optional"),
                    });
                }
            }
            catch { }
            // Rebinding runs even after a failed query, so the hint's visibility and the total
            // always match the current collection.
            lstKPIItems.ItemsSource = _kpiItems;
            txtNoKPIs.Visibility = _kpiItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            UpdateTotalWeight();
        }

        private void LoadKPICombo()
        {
            // The combo is rebuilt each time the add panel opens. Only active KPIs are listed, and
            // each item's Tag holds the kpi_code that the insert uses. The first entry is
            // preselected when any exist.
            cmbKPISelect.Items.Clear();
            try
            {
                string kpiCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT kpi_code, {kpiCol} as kname FROM kpi_library WHERE is_active = 1 ORDER BY {kpiCol}");
                foreach (DataRow row in dt.Rows)
                    cmbKPISelect.Items.Add(new ComboBoxItem { Content = row["kname"]?.ToString(), Tag = row["kpi_code"]?.ToString() });
            }
            catch { }
            if (cmbKPISelect.Items.Count > 0) cmbKPISelect.SelectedIndex = 0;
        }

        private void UpdateTotalWeight()
        {
            // The label turns green at exactly 100, red above 100 and grey below. For example,
            // 40+30+30 = 100 shows green, and 40+70 = 110 shows red.
            decimal total = _kpiItems.Sum(k => k.Weight);
            txtTotalWeight.Text = _language == 0 ? $"الإجمالي: {total}%" : $"Total: {total}%";
            txtTotalWeight.Foreground = total == 100 ? ToBrush("#16A34A") : total > 100 ? ToBrush("#DC2626") : ToBrush("#64748B");
        }

        private void BtnAddKPI_Click(object sender, RoutedEventArgs e)
        {
            // KPI items need a saved template code, so a new, unsaved template must be saved
            // first.
            if (!_isEditing) { UpdateStatus(_language == 0 ? "احفظ القالب أولاً" : "Save template first", false); return; }
            LoadKPICombo();
            // Each time the panel opens, the weight box is reset to a default of 10.
            txtKPIWeight.Text = "10";
            pnlAddKPI.Visibility = Visibility.Visible;
        }

        private void BtnCancelKPI_Click(object sender, RoutedEventArgs e) => pnlAddKPI.Visibility = Visibility.Collapsed;

        private void BtnConfirmKPI_Click(object sender, RoutedEventArgs e)
        {
            // With no KPI selected the handler returns silently. The weight only has to parse as a
            // decimal.
            var sel = cmbKPISelect.SelectedItem as ComboBoxItem;
            if (sel == null) return;
            if (!decimal.TryParse(txtKPIWeight.Text, out decimal weight)) { UpdateStatus(_language == 0 ? "أدخل وزن صحيح" : "Enter valid weight", false); return; }

            try
            {
                string kpiCode = sel.Tag?.ToString() ?? "";
                // The new item is placed after the loaded ones. With 3 items already in the list,
                // it gets order 4.
                int nextOrder = _kpiItems.Count + 1;
                // Each new item is stored with is_required = 1, along with the company, the user
                // code and the machine name.
                DatabaseHelper.ExecuteNonQuery(@"
                    INSERT INTO review_template_items
                        (template_id, kpi_id, item_order, weight, is_required, company_id, Iding, pc_nm)
                    VALUES
                        (" + _editingCode + @", N'" + Safe(kpiCode) + @"', " + nextOrder + @", " + weight + @", 1,
                         " + App.CompanyId + @", " + App.UserCode + @", N'" + Safe(Environment.MachineName) + @"')");

                if (_syncService != null)
                {
                    // The insert returns no Id, so the new row's Id is looked up by template and
                    // KPI code before it is reported to sync.
                    int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM review_template_items WHERE template_id = {_editingCode} AND kpi_id = N'{Safe(kpiCode)}'");
                    _syncService.TrackInsert("review_template_items", newId, new { template_id = _editingCode, kpi_id = kpiCode, item_order = nextOrder, weight = weight, is_required = true });
                }

                pnlAddKPI.Visibility = Visibility.Collapsed;
                // Reloading from the database refreshes the list, the no-KPI hint and the weight
                // total together.
                LoadKPIItems(_editingCode);
                UpdateStatus(_language == 0 ? "✅ تمت إضافة المؤشر" : "✅ KPI added", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRemoveKPI_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag is read as the KPI code of the row to remove. A button
            // without a Tag does nothing.
            var btn = sender as Button;
            if (btn?.Tag == null) return;
            string kpiCode = btn.Tag.ToString() ?? "";
            try
            {
                // The Id is read before the DELETE because the row can't be found afterwards. The
                // DELETE removes every row of this template that has that KPI code.
                int itemId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM review_template_items WHERE template_id = {_editingCode} AND kpi_id = N'{Safe(kpiCode)}'");
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM review_template_items WHERE template_id = {_editingCode} AND kpi_id = N'{Safe(kpiCode)}'");
                if (_syncService != null) _syncService.TrackDelete("review_template_items", itemId, new { template_id = _editingCode, kpi_id = kpiCode });
                LoadKPIItems(_editingCode);
                UpdateStatus(_language == 0 ? "✅ تم حذف المؤشر" : "✅ KPI removed", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ========== اختيار ==========
        private void LstItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as the one ClearForm sets or a list rebind causes, returns
            // without touching the form or the edit state.
            var item = lstItems.SelectedItem as TemplateItem; if (item == null) return;
            try
            {
                // The row is re-read in full because the review option flags are not kept in
                // TemplateItem.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM review_templates WHERE code = {item.Code}");
                // If the row no longer exists, the form and the edit state are left unchanged.
                if (dt.Rows.Count == 0) return;
                var row = dt.Rows[0];
                _isEditing = true; _editingCode = item.Code;
                txtAName.Text = row["aname"]?.ToString() ?? "";
                txtEName.Text = row["ename"]?.ToString() ?? "";
                // Selects the review type whose Tag matches the stored value, or the first entry
                // if none matches.
                SetTag(cmbReviewType, row["review_type"]?.ToString() ?? "General");
                bool active = row["is_active"]?.ToString() == "1" || row["is_active"]?.ToString() == "True";
                // Index 0 is the active entry and index 1 the inactive one, matching ClearForm's
                // default of 0.
                cmbActive.SelectedIndex = active ? 0 : 1;
                chkSelfReview.IsChecked = row["includes_self_review"]?.ToString() == "1" || row["includes_self_review"]?.ToString() == "True";
                chkManagerReview.IsChecked = row["includes_manager_review"]?.ToString() == "1" || row["includes_manager_review"]?.ToString() == "True";
                chkPeerReview.IsChecked = row["includes_peer_review"]?.ToString() == "1" || row["includes_peer_review"]?.ToString() == "True";
                chk360.IsChecked = row["includes_360"]?.ToString() == "1" || row["includes_360"]?.ToString() == "True";

                LoadKPIItems(item.Code);
                // Hides the add panel so that a half-filled KPI entry is not applied to the newly
                // selected template.
                pnlAddKPI.Visibility = Visibility.Collapsed;
                UpdateStatus(_language == 0 ? "تم تحميل: " + item.DisplayName : "Loaded: " + item.DisplayName, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ========== حفظ ==========
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Updating an existing template needs edit permission, while creating a new one needs
            // add permission.
            if (_isEditing ? !Work_Hub.Services.PermissionGate.CanEdit("performance") : !Work_Hub.Services.PermissionGate.CanAdd("performance"))
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // At least one of the two names is required. Either one alone is enough.
            if (string.IsNullOrWhiteSpace(txtAName.Text) && string.IsNullOrWhiteSpace(txtEName.Text))
            { UpdateStatus(_language == 0 ? "أدخل اسم القالب" : "Enter template name", false); return; }
            try
            {
                // Safe doubles single quotes and trims both names before they are placed inside
                // N'...' literals.
                string aName = Safe(txtAName.Text); string eName = Safe(txtEName.Text);
                string type = (cmbReviewType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "General";
                // The status Tag, which defaults to "1", is written unquoted into the SQL as the
                // is_active value.
                string active = (cmbActive.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "1";
                int selfRev = chkSelfReview.IsChecked == true ? 1 : 0;
                int mgrRev = chkManagerReview.IsChecked == true ? 1 : 0;
                int peerRev = chkPeerReview.IsChecked == true ? 1 : 0;
                int mgr360 = chk360.IsChecked == true ? 1 : 0;

                if (_isEditing)
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE review_templates SET
                            aname = N'{aName}', ename = N'{eName}', review_type = N'{type}', is_active = {active},
                            includes_self_review = {selfRev}, includes_manager_review = {mgrRev},
                            includes_peer_review = {peerRev}, includes_360 = {mgr360}
                        WHERE code = {_editingCode}");
                    // The row's Id is looked up by code for tracking. Both objects passed to
                    // TrackUpdate are built from the newly saved values.
                    if (_syncService != null) _syncService.TrackUpdate("review_templates",
                        DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM review_templates WHERE code = {_editingCode}"),
                        new { code = _editingCode, aname = aName, ename = eName, review_type = type,
                              includes_self_review = selfRev == 1, includes_manager_review = mgrRev == 1,
                              includes_peer_review = peerRev == 1, includes_360 = mgr360 == 1, is_active = active == "1" },
                        new { code = _editingCode, aname = aName, ename = eName, review_type = type,
                              includes_self_review = selfRev == 1, includes_manager_review = mgrRev == 1,
                              includes_peer_review = peerRev == 1, includes_360 = mgr360 == 1, is_active = active == "1" });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The new code is computed just before the insert, as the current maximum plus
                    // one.
                    int newCode = GetNextCode();
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO review_templates
                            (code, aname, ename, review_type, includes_self_review, includes_manager_review,
                             includes_peer_review, includes_360, is_active, company_id, Iding, pc_nm)
                        VALUES
                            ({newCode}, N'{aName}', N'{eName}', N'{type}', {selfRev}, {mgrRev}, {peerRev}, {mgr360}, {active},
                             {App.CompanyId}, {App.UserCode}, N'{Safe(Environment.MachineName)}')");
                    if (_syncService != null) _syncService.TrackInsert("review_templates",
                        DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM review_templates WHERE code = {newCode}"),
                        new { code = newCode, aname = aName, ename = eName, review_type = type,
                              includes_self_review = selfRev == 1, includes_manager_review = mgrRev == 1,
                              includes_peer_review = peerRev == 1, includes_360 = mgr360 == 1, is_active = active == "1" });
                    // Switches to edit mode for the new code, so KPIs can be added immediately
                    // without reselecting the template.
                    _editingCode = newCode; _isEditing = true;
                    UpdateStatus(_language == 0 ? "✅ تم الإضافة - يمكنك إضافة المؤشرات الآن" : "✅ Added - you can add KPIs now", true);
                }
                // Rebinding the list clears its selection. LstItems_SelectionChanged ignores that
                // null selection, so the form and the edit state stay on the template just saved.
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Only a template loaded into the form can be deleted.
            if (!_isEditing) { UpdateStatus(_language == 0 ? "اختر قالب للحذف" : "Select a template to delete", false); return; }
            bool ar = _language == 0;
            // The confirmation shows the Arabic or English name according to the UI language. Any
            // answer other than Yes cancels the delete.
            if (System.Windows.MessageBox.Show(
                    ar ? $"هل تريد حذف '{txtAName.Text}'؟\nسيتم حذف جميع المؤشرات المرتبطة."
                       : $"Delete '{txtEName.Text}'?\nAll linked KPIs will be removed.",
                    ar ? "تأكيد" : "Confirm",
                    System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.Yes) return;
            try
            {
                // حذف KPIs أولاً
                if (_syncService != null)
                {
                    // Child rows are read and reported to sync before their DELETE, because their
                    // Ids are needed. The items are then removed before the template itself.
                    var kpiDt = DatabaseHelper.ExecuteQuery($"SELECT Id, template_id, kpi_id FROM review_template_items WHERE template_id = {_editingCode}");
                    foreach (DataRow kr in kpiDt.Rows) _syncService.TrackDelete("review_template_items", Convert.ToInt32(kr["Id"]), new { template_id = Convert.ToInt32(kr["template_id"]), kpi_id = kr["kpi_id"]?.ToString() ?? "" });
                }
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM review_template_items WHERE template_id = {_editingCode}");
                // The template's Id is likewise read before its row is deleted.
                if (_syncService != null) _syncService.TrackDelete("review_templates",
                    DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM review_templates WHERE code = {_editingCode}"),
                    new { code = _editingCode });
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM review_templates WHERE code = {_editingCode}");
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                // ClearForm resets the edit state to 0 before the list reloads, so nothing still
                // points at the deleted code.
                ClearForm(); LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ========== تنظيف ==========
        private void BtnAddNew_Click(object sender, RoutedEventArgs e) { ClearForm(); txtAName.Focus(); }
        private void BtnClear_Click(object sender, RoutedEventArgs e) => ClearForm();

        private void ClearForm()
        {
            // Sets the defaults for a new template: first review type, active status, self and
            // manager reviews on, peer and 360 reviews off, and an empty KPI list with a 0% total.
            _isEditing = false; _editingCode = 0;
            txtAName.Text = ""; txtEName.Text = "";
            cmbReviewType.SelectedIndex = 0; cmbActive.SelectedIndex = 0;
            chkSelfReview.IsChecked = true; chkManagerReview.IsChecked = true;
            chkPeerReview.IsChecked = false; chk360.IsChecked = false;
            _kpiItems.Clear(); lstKPIItems.ItemsSource = _kpiItems;
            txtNoKPIs.Visibility = Visibility.Visible;
            pnlAddKPI.Visibility = Visibility.Collapsed;
            txtTotalWeight.Text = _language == 0 ? "الإجمالي: 0%" : "Total: 0%";
            // Clearing the selection fires LstItems_SelectionChanged, which returns at once on
            // null.
            lstItems.SelectedItem = null;
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e) => ApplySearch();

        // ========== مساعدات ==========
        private static void SetTag(ComboBox cmb, string tag)
        {
            // Matching compares Tag text exactly, so stored values must use the same spelling and
            // case as the item Tags.
            for (int i = 0; i < cmb.Items.Count; i++)
                if (cmb.Items[i] is ComboBoxItem cbi && cbi.Tag?.ToString() == tag) { cmb.SelectedIndex = i; return; }
            if (cmb.Items.Count > 0) cmb.SelectedIndex = 0;
        }

        /// <summary>
        /// Any type other than Annual, Probation or Project, including an empty one, is shown with
        /// the General label.
        /// </summary>
        private string GetTypeLabel(string type) => type switch
        {
            "Annual" => _language == 0 ? "📅 سنوي" : "📅 Annual",
            "Probation" => _language == 0 ? "🔍 فترة تجربة" : "🔍 Probation",
            "Project" => _language == 0 ? "📊 مشروع" : "📊 Project",
            _ => _language == 0 ? "📋 عام" : "📋 General",
        };

        /// <summary>
        /// Turns null into "", doubles each single quote and trims. For example, " O'Neil " becomes
        /// "O''Neil".
        /// </summary>
        private static string Safe(string text) => (text ?? "").Replace("'", "''").Trim();
        /// <summary>
        /// Parses a hex colour such as "#16A34A" into a new brush each time it is called.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void UpdateStatus(string msg, bool isSuccess)
        {
            // Errors from the toast are swallowed. The inline status text and its green or red dot
            // are always updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }

            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
            => new Windows.ReviewTemplatesHelpWindow(_language) { Owner = System.Windows.Window.GetWindow(this) }.ShowDialog();

        /// <summary>
        /// Only collapses this control; nothing is reloaded or released.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside a desktop window, the window is asked to close the current page. Otherwise the
        /// control removes itself from a ContentControl host.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var wnd = System.Windows.Window.GetWindow(this);
            if (wnd is desktop dk) { dk.CloseCurrentPage(); return; }
            if (Parent is ContentControl host) host.Content = null;
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Records the mode, then sets the grid background, the page-level brush resources and
            // the five card backgrounds directly.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                ((Panel)mainGrid).Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A"); Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8"); Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
            }
            else
            {
                ((Panel)mainGrid).Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B"); Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            }
            // Cards use the same brush as the CardBackgroundBrush resource, which is dark slate in
            // dark mode and white otherwise.
            var cb = isDarkMode ? ToBrush("#1E293B") : new SolidColorBrush(Colors.White);
            cardList.Background = cb; cardForm.Background = cb; cardOptions.Background = cb;
            cardItems.Background = cb; cardActions.Background = cb;
        }

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic switches the whole page to right-to-left layout. The review type texts match
            // those that GetTypeLabel produces for the list.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "قوالب التقييم" : "Review Templates";
            txtSubTitle.Text = ar ? "تصميم نماذج التقييم وربط مؤشرات الأداء" : "Design evaluation forms & link KPIs";
            txtAddBtn.Text = ar ? "قالب جديد" : "New Template";
            lblListTitle.Text = ar ? "القوالب" : "Templates";
            lblFormTitle.Text = ar ? "بيانات القالب" : "Template Details";
            lblAName.Text = ar ? "الاسم بالعربي" : "Arabic Name";
            lblEName.Text = ar ? "الاسم بالإنجليزي" : "English Name";
            lblReviewType.Text = ar ? "نوع التقييم" : "Review Type";
            lblActive.Text = ar ? "الحالة" : "Status";
            typeAnnual.Content = ar ? "📅 سنوي" : "📅 Annual";
            typeProbation.Content = ar ? "🔍 فترة تجربة" : "🔍 Probation";
            typeProject.Content = ar ? "📊 مشروع" : "📊 Project";
            typeGeneral.Content = ar ? "📋 عام" : "📋 General";
            activeYes.Content = ar ? "✅ فعّال" : "✅ Active";
            activeNo.Content = ar ? "❌ غير فعّال" : "❌ Inactive";
            lblOptionsTitle.Text = ar ? "خيارات التقييم" : "Review Options";
            lblSelfReview.Text = ar ? "📝 تقييم ذاتي" : "📝 Self Review";
            lblManagerReview.Text = ar ? "👔 تقييم المدير" : "👔 Manager Review";
            lblPeerReview.Text = ar ? "👥 تقييم الزملاء" : "👥 Peer Review";
            lbl360.Text = ar ? "🔄 تقييم 360°" : "🔄 360° Review";
            lblItemsTitle.Text = ar ? "مؤشرات الأداء (KPIs)" : "KPI Items";
            txtNoKPIs.Text = ar ? "لم يتم إضافة مؤشرات بعد" : "No KPIs added yet";
            txtSaveBtn.Text = ar ? "حفظ" : "Save";
            txtDeleteBtn.Text = ar ? "حذف" : "Delete";
            txtClearBtn.Text = ar ? "تنظيف" : "Clear";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
