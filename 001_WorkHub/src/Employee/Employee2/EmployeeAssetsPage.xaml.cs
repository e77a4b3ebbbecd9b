/*
 * Runs an asset-custody screen that records which employee holds which asset, marks assets as
 * returned and hides records by soft delete. The grid is bound to one collection that LoadData
 * empties and refills from the employee_assets table joined to employee names. The form's employee
 * comes from a popup search control whose selection lands in _selectedEmpId. Save, return and
 * delete each write to the database first, then report the change to the optional sync service,
 * then reload the whole list. Language and theme are read from App once in the constructor, and
 * the public ApplyTheme can change the theme later.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee2
{
    /// <summary>عهدة الأصول (تسليم لاب توب / موبايل / سيارة ...)</summary>
    public partial class EmployeeAssetsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language index: 0 gives Arabic text and right-to-left layout, and any other value gives
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction throws, and every Track
        /// call below is then skipped through the null-conditional operator.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// A single instance bound once to the grid, so LoadData's Clear and Add calls refresh the
        /// grid without rebinding it.
        /// </summary>
        private readonly ObservableCollection<AssetItem> _items = new();
        /// <summary>
        /// Employee code picked in the popup. An empty string means nothing is chosen, which blocks
        /// saving and brings back the placeholder text.
        /// </summary>
        private string _selectedEmpId = "";

        public EmployeeAssetsPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor stops here, so no sync service, language,
            // theme or Loaded handler is set up and the page never loads data.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before any data loads, so a new assignment defaults to today's date.
            dpAssignedDate.SelectedDate = DateTime.Today;
            LoadEmployees();
            LoadData();
            dgAssets.ItemsSource = _items;
        }

        #region Helpers

        /// <summary>
        /// Turns a stored type key into display text in the current language. Keys outside the five
        /// known ones are shown as stored.
        /// </summary>
        private string TypeName(string t) => t switch
        {
            "Laptop" => _language == 0 ? "لاب توب" : "Laptop",
            "Mobile" => _language == 0 ? "موبايل" : "Mobile",
            "SIM"    => _language == 0 ? "خط / SIM" : "SIM",
            "Car"    => _language == 0 ? "سيارة" : "Car",
            "Other"  => _language == 0 ? "أخرى" : "Other",
            _        => t
        };

        #endregion

        #region Employee picker (custom popup)

        /// <summary>تعبئة قائمة الموظفين داخل عنصر البحث المخصص</summary>
        private void LoadEmployees()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                // The name column follows the language, and the same column orders the list.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The COALESCE uses the trimmed language column unless it is blank, then the
                // Arabic name, then the English name, then the code. The is_active filter treats
                // NULL as active and accepts '1' or 'true' in any letter case, after the value is
                // converted to text.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, COALESCE(NULLIF(LTRIM(RTRIM({nameCol})),''), full_name_ar, full_name_en, emp_code) AS Name " +
                    $"FROM employees WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY {nameCol}");
                foreach (DataRow r in dt.Rows)
                {
                    string code = r["emp_code"]?.ToString() ?? "";
                    // The display name goes to the popup and the code is kept as the item's value.
                    // The code also becomes the display text when Name comes back null.
                    searchEmployee.AddItem(r["Name"]?.ToString() ?? code, code);
                }
            }
            catch { }
        }

        /// <summary>فتح القائمة المنسدلة عند النقر على الحقل</summary>
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        /// <summary>الموظف المختار من العنصر المخصص</summary>
        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            // A null code counts as no selection, so the field goes back to the placeholder
            // instead of showing a name.
            _selectedEmpId = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : e.Name;
            popupEmployee.IsOpen = false;
        }

        /// <summary>غلق القائمة من داخل العنصر</summary>
        private void searchEmployee_SearchClosed(object? sender, EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        #endregion

        #region Data

        /// <summary>تحميل سجل العهدة مع اسم الموظف</summary>
        private void LoadData()
        {
            try
            {
                // Cleared before the query runs, so if the query fails the grid stays empty and
                // the status bar shows the error.
                _items.Clear();
                // Soft-deleted rows are left out. A missing employee row falls back to showing
                // emp_id. Sorting status DESC puts 'Returned' ahead of 'InCustody', and within
                // each group the newest assignment comes first.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT a.asset_code, a.emp_id, ISNULL(e.full_name_ar, a.emp_id) AS emp_name,
                           a.asset_name, ISNULL(a.asset_type,'Other') AS asset_type,
                           ISNULL(a.serial_no,'') AS serial_no, a.assigned_date,
                           ISNULL(a.status,'InCustody') AS status, ISNULL(a.notes,'') AS notes
                    FROM employee_assets a
                    LEFT JOIN employees e ON a.emp_id = e.emp_code
                    WHERE ISNULL(a.is_deleted,0) = 0
                    ORDER BY a.status DESC, a.assigned_date DESC, a.Id DESC");

                foreach (DataRow r in dt.Rows)
                {
                    // Any status other than "Returned" is shown as in custody, using the second
                    // badge colour.
                    string st = r["status"]?.ToString() ?? "InCustody";
                    string at = r["asset_type"]?.ToString() ?? "Other";
                    _items.Add(new AssetItem
                    {
                        AssetCode = r["asset_code"]?.ToString() ?? "",
                        EmployeeName = r["emp_name"]?.ToString() ?? "",
                        EmployeeCode = r["emp_id"]?.ToString() ?? "",
                        AssetName = r["asset_name"]?.ToString() ?? "",
                        AssetType = at,
                        AssetTypeName = TypeName(at),
                        SerialNo = r["serial_no"]?.ToString() ?? "",
                        AssignedDate = r["assigned_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["assigned_date"]),
                        Status = st,
                        StatusText = st == "Returned" ? (_language == 0 ? "تم التسليم" : "Returned") : (_language == 0 ? "فى العهدة" : "In Custody"),
                        StatusColor = Brush(st == "Returned" ? "#94A3B8" : "#0EA5E9"),
                        Notes = r["notes"]?.ToString() ?? ""
                    });
                }
                // Both counters show the number of loaded rows, so deleted records are not
                // counted.
                txtRecordsCount.Text = $"{_items.Count} {(_language == 0 ? "أصل" : "assets")}";
                txtTotalBadge.Text = _items.Count.ToString();
                UpdateStatus(_language == 0 ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            string empId = _selectedEmpId;
            string name = txtAssetName.Text?.Trim() ?? "";

            // Employee is checked before asset name, so only the first missing field is reported.
            if (string.IsNullOrEmpty(empId)) { UpdateStatus(_language == 0 ? "اختر الموظف" : "Select employee", false); return; }
            if (string.IsNullOrEmpty(name)) { UpdateStatus(_language == 0 ? "اكتب اسم الأصل" : "Enter asset name", false); return; }

            try
            {
                // The stored type comes from the selected item's Tag, not its translated Content,
                // and falls back to "Other" when nothing is selected.
                string type = (cmbAssetType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Other";
                string serial = txtSerial.Text?.Trim() ?? "";
                string notes = txtNotes.Text?.Trim() ?? "";
                // The asset code is "AS" plus two-digit year, month, day, hour, minute and second,
                // which makes it 14 characters long.
                string code = "AS" + DateTime.Now.ToString("yyMMddHHmmss");
                // A chosen date becomes a quoted yyyy-MM-dd literal. With no date the server's
                // GETDATE() is used instead.
                string asDate = dpAssignedDate.SelectedDate.HasValue ? $"'{dpAssignedDate.SelectedDate.Value:yyyy-MM-dd}'" : "GETDATE()";
                // Single quotes in user-typed text are doubled before going into the statement.
                // The type, code and date values are built by this method.
                DatabaseHelper.ExecuteNonQuery($@"
                    INSERT INTO employee_assets
                        (asset_code, emp_id, asset_name, asset_type, serial_no, assigned_date,
                         status, notes, is_deleted, company_id, created_by, created_date, modified_at, pc_nm)
                    VALUES
                        (N'{code}', N'{empId.Replace("'", "''")}', N'{name.Replace("'", "''")}',
                         N'{type}', N'{serial.Replace("'", "''")}', {asDate},
                         'InCustody', N'{notes.Replace("'", "''")}', 0, {App.CompanyId},
                         {App.UserCode}, GETDATE(), GETDATE(), N'{Environment.MachineName}')");

                // Reports the same field values to the sync service. When no date is picked it
                // sends today's date, while the database got GETDATE().
                _syncService?.TrackInsert("employee_assets", 0, new
                {
                    asset_code = code, emp_id = empId, asset_name = name, asset_type = type,
                    serial_no = serial,
                    assigned_date = dpAssignedDate.SelectedDate?.ToString("yyyy-MM-dd") ?? DateTime.Today.ToString("yyyy-MM-dd"),
                    status = "InCustody", notes
                });

                UpdateStatus(_language == 0 ? "✅ تم تسليم الأصل" : "✅ Asset assigned", true);
                // The form is cleared before reloading, so the picked employee is forgotten and
                // the next save needs a new selection.
                ClearForm();
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e) => ClearForm();

        /// <summary>
        /// Puts the form back to its starting state: no employee, empty text boxes, the first type
        /// item and today's date.
        /// </summary>
        private void ClearForm()
        {
            _selectedEmpId = "";
            txtEmployee.Text = _language == 0 ? "— اختر الموظف —" : "— Select employee —";
            txtAssetName.Text = ""; txtSerial.Text = ""; txtNotes.Text = "";
            cmbAssetType.SelectedIndex = 0;
            dpAssignedDate.SelectedDate = DateTime.Today;
        }

        private void BtnReturn_Click(object sender, RoutedEventArgs e)
        {
            // The row button's DataContext is the AssetItem of its grid row. Any other sender is
            // ignored.
            if ((sender as FrameworkElement)?.DataContext is not AssetItem a) return;
            // A record already marked Returned is refused here, before any confirmation prompt.
            if (a.Status == "Returned") { UpdateStatus(_language == 0 ? "الأصل مُسلّم بالفعل" : "Asset already returned", false); return; }
            // A false answer from the confirmation dialog cancels the update.
            if (!msk_ask.Show(_language == 0 ? $"تأكيد استلام \"{a.AssetName}\" من {a.EmployeeName}؟" : $"Confirm return of \"{a.AssetName}\" from {a.EmployeeName}?")) return;

            try
            {
                // The record is found by asset_code, with quotes doubled the same way as on
                // insert.
                string code = a.AssetCode.Replace("'", "''");
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE employee_assets SET status = 'Returned', returned_date = GETDATE(),
                        modified_by = {App.UserCode}, modified_date = GETDATE(), modified_at = GETDATE()
                    WHERE asset_code = N'{code}'");
                // The same object is passed twice to TrackUpdate. It carries only the code, the
                // new status and today's date as the return date.
                _syncService?.TrackUpdate("employee_assets", 0, new
                {
                    asset_code = a.AssetCode, status = "Returned", returned_date = DateTime.Today.ToString("yyyy-MM-dd")
                }, new
                {
                    asset_code = a.AssetCode, status = "Returned", returned_date = DateTime.Today.ToString("yyyy-MM-dd")
                });
                UpdateStatus(_language == 0 ? "✅ تم تسجيل الاستلام" : "✅ Return recorded", true);
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not AssetItem a) return;
            // Delete asks for confirmation whatever the status, so in-custody and returned records
            // can both be removed.
            if (!msk_ask.Show(_language == 0 ? $"حذف سجل الأصل \"{a.AssetName}\"؟" : $"Delete asset record \"{a.AssetName}\"?")) return;
            try
            {
                string code = a.AssetCode.Replace("'", "''");
                // Soft delete: only is_deleted and the modified timestamps change, and LoadData's
                // is_deleted filter then hides the row.
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE employee_assets SET is_deleted = 1,
                        modified_date = GETDATE(), modified_at = GETDATE()
                    WHERE asset_code = N'{code}'");
                _syncService?.TrackUpdate("employee_assets", 0, new { asset_code = a.AssetCode, status = a.Status, is_deleted = true }, new { asset_code = a.AssetCode, status = a.Status, is_deleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Chrome

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the current language and theme and is shown modally with this
            // page's window as owner.
            var help = new EmployeeAssetsHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        /// <summary>
        /// Collapses the page instead of removing it, so its state and loaded data are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window, closing is left to that window. Otherwise the page takes
            // itself out of a ContentControl parent. Any other host leaves it in place.
            if (Window.GetWindow(this) is desktop mw) { mw.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        #endregion

        #region Status / theme

        /// <summary>
        /// Shows a message with a pass/fail indicator. Toast failures are swallowed so the inline
        /// status text and indicator are always updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = Brush(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// ColorConverter parses the hex string. Every caller here passes a fixed literal.
        /// </summary>
        private static SolidColorBrush Brush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets layout direction and all static labels, column headers and type item captions for
        /// the current language. The employee placeholder is only written when nothing is selected,
        /// so an already chosen name is kept.
        /// </summary>
        private void ApplyLanguage()
        {
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (_language == 0)
            {
                txtPageTitle.Text = "عهدة الأصول";
                txtPageSubtitle.Text = "أصول الموظفين — لاب توب / موبايل / سيارة...";
                txtFormTitle.Text = "تسليم أصل جديد";
                lblEmployee.Text = "الموظف *"; lblAssetName.Text = "اسم الأصل *"; lblAssetType.Text = "النوع";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblSerial.Text = "الرقم التسلسلى"; lblAssignedDate.Text = "تاريخ التسليم"; lblNotes.Text = "ملاحظات";
                txtSaveBtn.Text = "💾 حفظ"; txtNewBtn.Text = "➕ جديد";
                lblGridTitle.Text = "سجل عهدة الأصول";
                colEmployee.Header = "الموظف"; colAsset.Header = "الأصل"; colType.Header = "النوع";
                colSerial.Header = "الرقم التسلسلى"; colAssigned.Header = "تاريخ التسليم"; colStatus.Header = "الحالة"; colActions.Header = "إجراءات";
                itemLaptop.Content = "لاب توب"; itemMobile.Content = "موبايل"; itemSim.Content = "خط / SIM"; itemCar.Content = "سيارة"; itemOther.Content = "أخرى";
            }
            else
            {
                txtPageTitle.Text = "Asset Custody";
                txtPageSubtitle.Text = "Employee assets — laptop / mobile / car...";
                txtFormTitle.Text = "Assign New Asset";
                lblEmployee.Text = "Employee *"; lblAssetName.Text = "Asset Name *"; lblAssetType.Text = "Type";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblSerial.Text = "Serial No."; lblAssignedDate.Text = "Assigned Date"; lblNotes.Text = "Notes";
                txtSaveBtn.Text = "💾 Save"; txtNewBtn.Text = "➕ New";
                lblGridTitle.Text = "Asset Custody Log";
                colEmployee.Header = "Employee"; colAsset.Header = "Asset"; colType.Header = "Type";
                colSerial.Header = "Serial No."; colAssigned.Header = "Assigned Date"; colStatus.Header = "Status"; colActions.Header = "Actions";
                itemLaptop.Content = "Laptop"; itemMobile.Content = "Mobile"; itemSim.Content = "SIM"; itemCar.Content = "Car"; itemOther.Content = "Other";
            }
        }

        /// <summary>
        /// Stores the chosen set of brushes under fixed keys in this control's Resources, and
        /// passes the mode on to the employee search control.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["PageBackgroundBrush"] = Brush("#0F172A");
                Resources["CardBackgroundBrush"] = Brush("#1E293B");
                Resources["LabelForegroundBrush"] = Brush("#94A3B8");
                Resources["ValueForegroundBrush"] = Brush("#F1F5F9");
                Resources["BorderBrush"] = Brush("#334155");
                Resources["GridHeaderBrush"] = Brush("#334155");
                Resources["GridRowBrush"] = Brush("#1E293B");
                Resources["GridAltRowBrush"] = Brush("#162032");
            }
            else
            {
                Resources["PageBackgroundBrush"] = Brush("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brush("#FFFFFF");
                Resources["LabelForegroundBrush"] = Brush("#64748B");
                Resources["ValueForegroundBrush"] = Brush("#1E293B");
                Resources["BorderBrush"] = Brush("#E2E8F0");
                Resources["GridHeaderBrush"] = Brush("#475569");
                Resources["GridRowBrush"] = Brush("#FFFFFF");
                Resources["GridAltRowBrush"] = Brush("#F8FAFC");
            }
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        #endregion

        /// <summary>
        /// One grid row. Display fields such as type name, status text and badge colour are worked
        /// out in LoadData. The class raises no change notifications, so edits show up only when
        /// the list is reloaded.
        /// </summary>
        public class AssetItem
        {
            public string AssetCode { get; set; } = "";
            public string EmployeeName { get; set; } = "";
            public string EmployeeCode { get; set; } = "";
            public string AssetName { get; set; } = "";
            public string AssetType { get; set; } = "";
            public string AssetTypeName { get; set; } = "";
            public string SerialNo { get; set; } = "";
            public DateTime? AssignedDate { get; set; }
            public string Status { get; set; } = "InCustody";
            public string StatusText { get; set; } = "";
            public SolidColorBrush StatusColor { get; set; } = new(Colors.Gray);
            public string Notes { get; set; } = "";
        }
    }
}
