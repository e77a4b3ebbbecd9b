/*
 * Lets a user browse, search, add, edit and delete rows of the kpi_library table, with text in
 * Arabic when App.Language is 0 and in English otherwise. The constructor checks the "performance"
 * permission, then fills the category combo box and loads every KPI into an in-memory list, which
 * the search box filters without going back to the database. Picking a list item rereads that row
 * and puts the form into edit mode through _isEditing and _editingCode, and ClearForm puts it back
 * into add mode. Save and delete write through DatabaseHelper, report the change to SyncService
 * when one exists, and then reload the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Performance.Performance1
{
    public partial class KPILibraryPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once at construction; 0 selects Arabic text and the aname column, and any other
        /// value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction threw, and every sync call
        /// below is then skipped.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Cache of the rows from the last LoadData; ApplySearch filters this list instead of
        /// querying again.
        /// </summary>
        private List<KPIItem> _allItems = new();
        /// <summary>
        /// Together with _editingCode, decides whether Save runs an UPDATE or an INSERT and which
        /// row Delete removes; both are set in the selection handler and reset in ClearForm.
        /// </summary>
        private bool _isEditing = false;
        private string _editingCode = "";

        public KPILibraryPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, so no data is loaded and language
            // and theme are never applied.
            if (!PermissionGate.RequireAccess(this, "performance", autoClose: true)) return;
            this.Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "performance");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // A failure while creating the sync service is swallowed, leaving sync off rather than
            // stopping the page from opening.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Categories are loaded before ClearForm because ClearForm selects index 0, and
            // LoadCategories guarantees at least one item.
            LoadCategories();
            LoadData();
            ClearForm();
        }

        private void LoadCategories()
        {
            cmbCategory.Items.Clear();
            try
            {
                // The name column follows the UI language and also drives the ORDER BY, so the
                // list is sorted by the names the user sees.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nameCol} as cname FROM kpi_categories ORDER BY {nameCol}");
                foreach (DataRow row in dt.Rows) cmbCategory.Items.Add(new ComboBoxItem { Content = row["cname"]?.ToString(), Tag = row["code"]?.ToString() });
            }
            catch { }
            // If the query failed or returned no rows, a single "General" entry tagged "0" is
            // added so index 0 is always valid.
            if (cmbCategory.Items.Count == 0) cmbCategory.Items.Add(new ComboBoxItem { Content = _language == 0 ? "عام" : "General", Tag = "0" });
            cmbCategory.SelectedIndex = 0;
        }

        private void LoadData()
        {
            try
            {
                // The list is always sorted by the Arabic name, whatever the UI language.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT kpi_code, aname, ename, measurement_unit, is_active FROM kpi_library ORDER BY aname");
                _allItems.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    string aname = row["aname"]?.ToString() ?? "";
                    string ename = row["ename"]?.ToString() ?? "";
                    string unit = row["measurement_unit"]?.ToString() ?? "";
                    // A bit column reads back as "True" and an int as "1"; any other value,
                    // including DBNull, counts as inactive.
                    bool active = row["is_active"]?.ToString() == "1" || row["is_active"]?.ToString() == "True";
                    _allItems.Add(new KPIItem
                    {
                        Code = row["kpi_code"]?.ToString() ?? "", AName = aname, EName = ename,
                        Unit = unit, IsActive = active,
                        DisplayName = _language == 0 ? (string.IsNullOrEmpty(aname) ? ename : aname) : (string.IsNullOrEmpty(ename) ? aname : ename),
                        UnitText = GetUnitLabel(unit)
                    });
                }
                // Re-applies the current search text so a reload after save or delete keeps the
                // user's filter.
                ApplySearch();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allItems.Count} مؤشر" : $"Loaded {_allItems.Count} KPIs", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void ApplySearch()
        {
            // Both the search text and the fields are lowered, making the match case-insensitive;
            // empty or whitespace text shows every item.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            // Matches a substring of the Arabic name, English name or code, not DisplayName.
            var filtered = string.IsNullOrEmpty(search) ? _allItems :
                _allItems.Where(k => k.AName.ToLower().Contains(search) || k.EName.ToLower().Contains(search) || k.Code.ToLower().Contains(search)).ToList();
            lstKPIs.ItemsSource = new ObservableCollection<KPIItem>(filtered);
            txtItemCount.Text = _language == 0 ? $"{filtered.Count} مؤشر" : $"{filtered.Count} KPIs";
        }

        /// <summary>
        /// Strips the "KPI-" prefix, casts the rest to int, takes the maximum and adds one, padded
        /// to four digits: a top code of KPI-0041 gives KPI-0042, and an empty table gives ISNULL 0
        /// and so KPI-0001. Any error also yields KPI-0001.
        /// </summary>
        private static string GetNextCode()
        {
            try
            {
                var result = DatabaseHelper.ExecuteScalar("SELECT ISNULL(MAX(CAST(REPLACE(kpi_code,'KPI-','') AS INT)), 0) FROM kpi_library");
                return $"KPI-{(Convert.ToInt32(result) + 1):D4}";
            }
            catch { return "KPI-0001"; }
        }

        private void LstKPIs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also runs when ClearForm sets the selection to null; in that case the form is left
            // untouched.
            if (lstKPIs.SelectedItem is not KPIItem item) return;
            try
            {
                // The full row is reread because the cached KPIItem holds only five columns, not
                // description, targets, category or target type.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM kpi_library WHERE kpi_code = N'{Safe(item.Code)}'");
                // If the row no longer exists, the form and edit mode stay as they were.
                if (dt.Rows.Count == 0) return;
                var row = dt.Rows[0];
                _isEditing = true;
                _editingCode = item.Code;
                txtAName.Text = row["aname"]?.ToString() ?? "";
                txtEName.Text = row["ename"]?.ToString() ?? "";
                txtDescription.Text = row["description"]?.ToString() ?? "";
                txtDefaultTarget.Text = row["default_target"]?.ToString() ?? "";
                txtDefaultWeight.Text = row["default_weight"]?.ToString() ?? "";
                // SetTag falls back to the first item when the stored value matches no combo tag.
                SetTag(cmbCategory, row["category_id"]?.ToString() ?? "0");
                SetTag(cmbUnit, row["measurement_unit"]?.ToString() ?? "%");
                SetTag(cmbTargetType, row["target_type"]?.ToString() ?? "Higher");
                bool active = row["is_active"]?.ToString() == "1" || row["is_active"]?.ToString() == "True";
                // Index 0 is used for active and 1 for inactive.
                cmbActive.SelectedIndex = !active ? 1 : 0;
                UpdateStatus(_language == 0 ? "تم تحميل: " + item.DisplayName : "Loaded: " + item.DisplayName, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Edit permission is required in edit mode and add permission otherwise.
            if ((_isEditing && !PermissionGate.CanEdit("performance")) ||
                (!_isEditing && !PermissionGate.CanAdd("performance")))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }

            // Either name alone is enough to save.
            if (string.IsNullOrWhiteSpace(txtAName.Text) && string.IsNullOrWhiteSpace(txtEName.Text)) { UpdateStatus(_language == 0 ? "أدخل اسم المؤشر" : "Enter KPI name", false); return; }
            try
            {
                string aname = Safe(txtAName.Text);
                string ename = Safe(txtEName.Text);
                string desc = Safe(txtDescription.Text);
                // Each combo item's Tag holds the stored value; the defaults apply only when
                // nothing is selected.
                string catCode = (cmbCategory.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
                string unit = (cmbUnit.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "%";
                string targetType = (cmbTargetType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Higher";
                // This value and catCode go into the SQL unquoted, so their tags must be numeric.
                string active = (cmbActive.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "1";
                // A failed parse leaves 0, so an empty target or weight is saved as 0.
                decimal.TryParse(txtDefaultTarget.Text, out decimal dt);
                decimal.TryParse(txtDefaultWeight.Text, out decimal dw);

                if (_isEditing)
                {
                    // The decimals are formatted with the invariant culture so the SQL always gets
                    // a dot separator, e.g. 12.5 rather than "12,5" under an Arabic or European
                    // locale.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE kpi_library SET
                            aname = N'{aname}', ename = N'{ename}', category_id = {catCode},
                            description = N'{desc}', measurement_unit = N'{unit}', target_type = N'{targetType}',
                            default_target = {dt.ToString(CultureInfo.InvariantCulture)}, default_weight = {dw.ToString(CultureInfo.InvariantCulture)}, is_active = {active}
                        WHERE kpi_code = N'{Safe(_editingCode)}'");
                    // The row's Id is looked up by code after the update so the sync record
                    // carries the table key; is_active is sent as a bool.
                    if (_syncService != null) { int _i = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM kpi_library WHERE kpi_code = N'{Safe(_editingCode)}'"); var _n = new { kpi_code = _editingCode, aname, ename, category_id = catCode, description = desc, measurement_unit = unit, target_type = targetType, default_target = dt, default_weight = dw, is_active = active == "1" }; _syncService.TrackUpdate("kpi_library", _i, _n, _n); }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The INSERT text uses @code for the new code, and the code returned here is
                    // what the sync lookup and status message use; the row is also stamped with
                    // company, user code and machine name.
                    string code = DatabaseHelper.GenerateSequentialCode("kpi_library", "kpi_code", "KPI-", 4,
                        $@"
                        INSERT INTO kpi_library
                            (kpi_code, aname, ename, category_id, description, measurement_unit,
                             target_type, default_target, default_weight, is_active, company_id, Iding, pc_nm)
                        VALUES
                            (@code, N'{aname}', N'{ename}', {catCode}, N'{desc}', N'{unit}',
                             N'{targetType}', {dt.ToString(CultureInfo.InvariantCulture)}, {dw.ToString(CultureInfo.InvariantCulture)}, {active},
                             {App.CompanyId}, {App.UserCode}, N'{Safe(Environment.MachineName)}')");
                    // The new row's Id is found through the returned code before the insert is
                    // tracked.
                    if (_syncService != null) { int _i = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM kpi_library WHERE kpi_code = N'{code}'"); var _n = new { kpi_code = code, aname, ename, category_id = catCode, description = desc, measurement_unit = unit, target_type = targetType, default_target = dt, default_weight = dw, is_active = active == "1" }; _syncService.TrackInsert("kpi_library", _i, _n); }
                    UpdateStatus(_language == 0 ? $"✅ تم الإضافة ({code})" : $"✅ Added ({code})", true);
                }
                // Edit mode is not changed here, so after an update the form still targets the
                // same code, and after an insert a second Save adds another row.
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Delete only works on a KPI loaded through the list selection.
            if (!_isEditing) { UpdateStatus(_language == 0 ? "اختر مؤشر للحذف" : "Select a KPI to delete", false); return; }
            bool ar = _language == 0;
            // The prompt shows the Arabic name in Arabic mode and the English name otherwise.
            if (MessageBox.Show(ar ? $"هل تريد حذف '{txtAName.Text}'؟" : $"Delete '{txtEName.Text}'?",
                ar ? "تأكيد" : "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                // The Id must be read before the DELETE, since the row cannot be found afterwards;
                // it stays 0 when sync is off.
                int _i = _syncService != null ? DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM kpi_library WHERE kpi_code = N'{Safe(_editingCode)}'") : 0;
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM kpi_library WHERE kpi_code = N'{Safe(_editingCode)}'");
                if (_syncService != null) { var _n = new { kpi_code = _editingCode }; _syncService.TrackDelete("kpi_library", _i, _n); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                // The form is cleared before reloading, so edit mode no longer points at the
                // deleted code.
                ClearForm(); LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// No code is reserved here; a code is generated only when the new KPI is saved.
        /// </summary>
        private void BtnAddNew_Click(object sender, RoutedEventArgs e) { ClearForm(); txtAName.Focus(); }
        private void BtnClear_Click(object sender, RoutedEventArgs e) { ClearForm(); }

        private void ClearForm()
        {
            _isEditing = false; _editingCode = "";
            txtAName.Text = ""; txtEName.Text = ""; txtDescription.Text = "";
            txtDefaultTarget.Text = ""; txtDefaultWeight.Text = "";
            cmbCategory.SelectedIndex = 0; cmbUnit.SelectedIndex = 0;
            cmbTargetType.SelectedIndex = 0; cmbActive.SelectedIndex = 0;
            // Clearing the selection raises SelectionChanged, which returns at once because
            // nothing is selected.
            lstKPIs.SelectedItem = null;
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e) { ApplySearch(); }

        /// <summary>
        /// Selects the first item whose Tag text equals the given value; with no match it selects
        /// the first item, and an empty combo is left alone.
        /// </summary>
        private static void SetTag(ComboBox cmb, string tag)
        {
            for (int i = 0; i < cmb.Items.Count; i++)
                if (cmb.Items[i] is ComboBoxItem ci && ci.Tag?.ToString() == tag) { cmb.SelectedIndex = i; return; }
            if (cmb.Items.Count > 0) cmb.SelectedIndex = 0;
        }

        /// <summary>
        /// Turns a stored unit into a list label in the current language; unknown units are shown
        /// as stored.
        /// </summary>
        private string GetUnitLabel(string unit)
        {
            return unit switch
            {
                "%" => _language == 0 ? "% نسبة" : "% Percentage",
                "Number" => _language == 0 ? "# عدد" : "# Number",
                "Currency" => _language == 0 ? "💰 مبلغ" : "💰 Currency",
                "Days" => _language == 0 ? "📅 أيام" : "📅 Days",
                "Hours" => _language == 0 ? "⏰ ساعات" : "⏰ Hours",
                "Score" => _language == 0 ? "⭐ تقييم" : "⭐ Score",
                "YesNo" => _language == 0 ? "✅ نعم/لا" : "✅ Yes/No",
                _ => unit
            };
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside an N'...' SQL literal, and trims it;
        /// null becomes "".
        /// </summary>
        private static string Safe(string? text) => (text ?? "").Replace("'", "''").Trim();
        private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void UpdateStatus(string msg, bool isSuccess)
        {
            // A failing toast is ignored so the status bar below is still updated.
            try { Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help dialog takes the current language and theme and is owned by the host
            // window, so it stays modal over it.
            var helpWindow = new Work_Hub.Windows.KPILibraryHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// Only hides this control; it stays loaded in its parent.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop host window the page is closed through it; otherwise the control
            // detaches itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop mw) { mw.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl p) p.Content = null;
        }

        /// <summary>
        /// Swaps the brush resources that the XAML looks up and also sets the card backgrounds
        /// directly; the stored mode is later passed to the help window.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            }
            var cards = isDarkMode ? ToBrush("#1E293B") : new SolidColorBrush(Colors.White);
            cardList.Background = cards; cardForm.Background = cards;
            cardTargets.Background = cards; cardDesc.Background = cards; cardActions.Background = cards;
        }

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic switches the whole control to right-to-left layout.
            this.FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "مكتبة مؤشرات الأداء" : "KPI Library";
            txtSubTitle.Text = ar ? "تعريف وإدارة مؤشرات قياس الأداء KPI" : "Define and manage Key Performance Indicators";
            txtAddBtn.Text = ar ? "مؤشر جديد" : "New KPI";
            lblListTitle.Text = ar ? "المؤشرات" : "KPIs";
            lblFormTitle.Text = ar ? "بيانات المؤشر" : "KPI Details";
            lblAName.Text = ar ? "الاسم بالعربي" : "Arabic Name";
            lblEName.Text = ar ? "الاسم بالإنجليزي" : "English Name";
            lblCategory.Text = ar ? "التصنيف" : "Category";
            lblUnit.Text = ar ? "وحدة القياس" : "Measurement Unit";
            lblTargetType.Text = ar ? "نوع الهدف" : "Target Type";
            lblActive.Text = ar ? "الحالة" : "Status";
            unitPercent.Content = ar ? "% نسبة مئوية" : "% Percentage";
            unitNumber.Content = ar ? "# عدد" : "# Number";
            unitCurrency.Content = ar ? "💰 مبلغ" : "💰 Currency";
            unitDays.Content = ar ? "📅 أيام" : "📅 Days";
            unitHours.Content = ar ? "⏰ ساعات" : "⏰ Hours";
            unitScore.Content = ar ? "⭐ تقييم" : "⭐ Score";
            unitYesNo.Content = ar ? "✅ نعم/لا" : "✅ Yes/No";
            targetHigher.Content = ar ? "📈 الأعلى أفضل" : "📈 Higher is Better";
            targetLower.Content = ar ? "📉 الأقل أفضل" : "📉 Lower is Better";
            targetExact.Content = ar ? "🎯 قيمة محددة" : "🎯 Exact Value";
            targetRange.Content = ar ? "📊 نطاق" : "📊 Range";
            activeYes.Content = ar ? "✅ فعّال" : "✅ Active";
            activeNo.Content = ar ? "❌ غير فعّال" : "❌ Inactive";
            lblTargetsTitle.Text = ar ? "الأهداف والأوزان" : "Targets & Weights";
            lblDefaultTarget.Text = ar ? "الهدف الافتراضي" : "Default Target";
            lblDefaultWeight.Text = ar ? "الوزن الافتراضي (%)" : "Default Weight (%)";
            lblDescTitle.Text = ar ? "الوصف" : "Description";
            txtSaveBtn.Text = ar ? "حفظ" : "Save";
            txtDeleteBtn.Text = ar ? "حذف" : "Delete";
            txtClearBtn.Text = ar ? "تنظيف" : "Clear";
            // In the constructor LoadData runs later and replaces this text with the load result.
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
