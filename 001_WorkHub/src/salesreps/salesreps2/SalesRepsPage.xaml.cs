/*
 * Manages the employees assigned as sales reps. Reps are loaded from the sales_reps table, joined
 * with employees, departments and territories and counted against clients and visits, into an
 * observable collection bound to the grid. A side form edits one rep at a time. The field _editId
 * sets the mode: empty means a new assignment, otherwise it holds the selected rep's employee
 * code, and both the employee picker query and the save path branch on it. Each save or removal
 * writes SQL, reports to an optional sync service, then reloads the grid, the picker and a blank
 * form in that order. Printing copies rows into shared App report arrays.
 */
using Stimulsoft.Report.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Services;
using Color = System.Drawing.Color;
using Brushes = System.Windows.Media.Brushes;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using UserControl = System.Windows.Controls.UserControl;

namespace Work_Hub.salesreps.salesreps2
{
    public partial class SalesRepsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Grid rows. This same instance is bound to dgData once in the constructor, so every
        /// reload clears and refills it instead of replacing it.
        /// </summary>
        private ObservableCollection<SalesRepItem> _items = new();
        /// <summary>
        /// 0 selects the Arabic texts, the right-to-left layout and the Arabic name columns; any
        /// other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Employee code of the rep being edited; an empty string means the form is in
        /// new-assignment mode.
        /// </summary>
        private string _editId = "";
        private const string TABLE_NAME = "sales_reps";
        private Services.SyncService? _syncService;
        /// <summary>
        /// Maps an employee code to the "code - name" text shown in the picker; LoadEmployees
        /// rebuilds it.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();
        /// <summary>
        /// Code chosen through the picker or the grid; Save reads this field rather than any
        /// control.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Subsidiary id handed to SubsidiaryFilter.Where; it stays empty until the user changes
        /// the company combo.
        /// </summary>
        private string _filterSubsidiaryId = "";
        private bool _hasSub;
        /// <summary>
        /// Stays false during construction, so selection events raised while the combos fill do not
        /// start extra data loads.
        /// </summary>
        private bool _repsLoaded;

        public SalesRepsPage()
        {
            InitializeComponent();
            // Without access the constructor stops here, leaving combos, language, theme and data
            // unloaded.
            if (!PermissionGate.RequireAccess(this, "salesreps", true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "salesreps");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            SalesRepItem.SetLanguage(_language);
            // The sync service is created only when a connection string exists, and a failing
            // constructor leaves it null; every later call uses ?. so saves still run without it.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            // Subsidiaries load before data because LoadSubsidiaries sets _hasSub, which decides
            // the extra select, join and where fragments of the LoadData query.
            LoadSubsidiaries();
            LoadData();
            // Resets the form to new mode, which rebuilds the employee picker a second time after
            // LoadCombos did.
            BtnNew_Click(null, null);
            _repsLoaded = true;
        }

        private void LoadSubsidiaries()
        {
            // hasSub feeds the query builders, while show toggles the combo, its label and the
            // grid column together.
            var (subs, show, hasSub) = SubsidiaryFilter.Load(_language);
            _hasSub = hasSub;
            cmbSubsidiary.ItemsSource = subs;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            // Setting the index raises CmbSubsidiary_Changed, which returns early here because
            // _repsLoaded is still false.
            cmbSubsidiary.SelectedIndex = 0;
            var vis = show ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis; cmbSubsidiary.Visibility = vis;
            if (colSubsidiary != null) colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }
        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e)
        {
            if (!_repsLoaded) return;
            // A missing or non-string selected value falls back to an empty string before the list
            // reloads.
            _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? "";
            LoadData();
        }

        // ===== Load Combos =====
        private void LoadCombos()
        {
            // Employees (exclude already assigned)
            LoadEmployees();

            // Territories
            try
            {
                // The leading entry with an empty key is the no-territory choice; Save turns an
                // empty key into SQL NULL, and DgData_SelectionChanged selects this entry for reps
                // with no territory.
                var terrs = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— بدون —" : "— None —") };
                string tNameCol = _language == 0 ? "aname" : "ename";
                // Lists only active, non-deleted territories, sorted by the name column of the
                // current language; if the query throws, the catch leaves the combo without items.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT  code, {tNameCol} AS tname FROM territories WHERE is_active=1 AND is_deleted=0 ORDER BY {tNameCol}");
                foreach (DataRow r in dt.Rows)
                    terrs.Add(new(r["code"]?.ToString()?.Trim() ?? "", r["tname"]?.ToString()?.Trim() ?? ""));
                cmbTerritory.ItemsSource = terrs;
                cmbTerritory.DisplayMemberPath = "Value";
                cmbTerritory.SelectedValuePath = "Key";
                cmbTerritory.SelectedIndex = 0;
            }
            catch { }

            // Rep Types
            var types = _language == 0
                ? new List<KeyValuePair<string, string>> { new("Field", "🚗 ميداني"), new("Telesales", "📞 هاتفي"), new("Hybrid", "🔄 مختلط") }
                : new List<KeyValuePair<string, string>> { new("Field", "🚗 Field"), new("Telesales", "📞 Telesales"), new("Hybrid", "🔄 Hybrid") };
            // Two more rep types are offered only while the sales_dist addon is active.
            if (AddonGate.IsActive("sales_dist")) { types.Add(new("Promo", _language == 0 ? "📣 دعاية" : "📣 Promo")); types.Add(new("Distribution", _language == 0 ? "🚚 توزيع" : "🚚 Distribution")); }
            cmbRepType.ItemsSource = types;
            cmbRepType.DisplayMemberPath = "Value";
            cmbRepType.SelectedValuePath = "Key";
            cmbRepType.SelectedIndex = 0;

            // Active
            var actives = _language == 0
                ? new List<KeyValuePair<int, string>> { new(1, "✅ نشط"), new(0, "❌ غير نشط") }
                : new List<KeyValuePair<int, string>> { new(1, "✅ Active"), new(0, "❌ Inactive") };
            // Keys are ints, which Save reads back with an int pattern match.
            cmbActive.ItemsSource = actives;
            cmbActive.DisplayMemberPath = "Value";
            cmbActive.SelectedValuePath = "Key";
            cmbActive.SelectedIndex = 0;
        }

        private void LoadEmployees()
        {
            try
            {
                // Picks the Arabic or English name column; the query falls back to the English
                // name when the chosen one is NULL.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // Get employees NOT already in sales_reps (except current edit)
                string exclude = _editId != "" ? $"AND emp_code<>'{DatabaseHelper.SafeString(_editId)}'" : "";

                // Only employees that are active, have status Active and have no non-deleted rep
                // row qualify, so soft-deleted reps come back as candidates.
                var dt = DatabaseHelper.ExecuteQuery($@"
    SELECT e.emp_code, ISNULL(e.{nameCol}, e.full_name_en) AS ename 
    FROM employees e 
    WHERE e.is_active=1 
    AND e.emp_status='Active'
    AND e.emp_code NOT IN (
        SELECT emp_code FROM {TABLE_NAME} 
        WHERE is_deleted=0 {exclude}
    )
    ORDER BY e.emp_code");
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                // The clearing happens only after the query succeeded; if the query throws, the
                // catch keeps the previous picker items and name map.
                searchEmployee.Clear();
                _empNames.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    // Display text is the code, " - ", then the name, for example "E05 - "
                    // followed by the employee's name.
                    string name = code + " - " + r["ename"]?.ToString()?.Trim();
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code);         // searchable item
                }
            }
            catch { }
        }

        private void SetEmployee(string code)
        {
            // With no code a placeholder is shown; otherwise the text from _empNames, or the bare
            // code when the map has no entry.
            _selectedEmpId = code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : (_empNames.TryGetValue(_selectedEmpId, out var nm) && !string.IsNullOrEmpty(nm) ? nm : _selectedEmpId);
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            // A saved rep's employee code is the key that update and delete use, so the picker is
            // refused in edit mode.
            if (_editId != "")
            {
                UpdateStatus(_language == 0
                    ? "لا يمكن تغيير موظف المندوب — احذف المندوب ثم أضف الموظف الجديد"
                    : "The rep's employee cannot be changed — delete the rep and add the new employee", false);
                return;
            }
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            // A null code becomes empty, which SetEmployee shows as the placeholder.
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, System.EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        // ===== Load Data =====
        private void LoadData()
        {
            // The list is cleared before the try, so a failing query leaves the grid empty and
            // only the status shows the error.
            _items.Clear();
            try
            {
                string langSuffix = _language == 0 ? "ar" : "en";
                string dnameCol = _language == 0 ? "aname" : "ename";
                // Client and visit counts come from correlated subqueries that match rep_id to the
                // employee code and skip rows marked deleted; these counts later block deletion.
                // The SubsidiaryFilter pieces add a column, a join and a condition on alias e,
                // depending on _hasSub and the chosen company.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT sr.Id, sr.emp_code, sr.territory_id, sr.rep_type, sr.phone, sr.car_plate, sr.driving_license, sr.is_active, ISNULL(sr.can_view_all_clients, 0) AS can_view_all_clients, sr.notes,
                    ISNULL(e.full_name_{langSuffix}, e.full_name_en) AS emp_name, ISNULL(dp.{dnameCol},'') AS dept_name, ISNULL(t.{dnameCol},'') AS territory_name,
                    (SELECT COUNT(*) FROM rep_clients rc WHERE rc.rep_id = sr.emp_code AND ISNULL(rc.is_deleted,0) = 0) AS clients_count,
                    (SELECT COUNT(*) FROM client_visits cv WHERE cv.rep_id = sr.emp_code AND ISNULL(cv.is_deleted,0) = 0) AS visits_count
                    {SubsidiaryFilter.Select(_hasSub, dnameCol)}
                FROM {TABLE_NAME} sr
                LEFT JOIN employees e ON sr.emp_code = e.emp_code
                LEFT JOIN departments dp ON e.dept_id = dp.code
                LEFT JOIN territories t ON sr.territory_id = t.code
                {SubsidiaryFilter.Join(_hasSub)}
                WHERE sr.is_deleted = 0{SubsidiaryFilter.Where(_filterSubsidiaryId, _hasSub, "e")} ORDER BY sr.emp_code");
                foreach (DataRow r in dt.Rows)
                    _items.Add(new SalesRepItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        EmpCode = r["emp_code"]?.ToString()?.Trim() ?? "",
                        EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                        DeptName = r["dept_name"]?.ToString()?.Trim() ?? "",
                        TerritoryId = r["territory_id"]?.ToString()?.Trim() == "0" ? "" : r["territory_id"]?.ToString()?.Trim() ?? "",
                        TerritoryName = r["territory_name"]?.ToString()?.Trim() ?? "",
                        RepType = r["rep_type"]?.ToString()?.Trim() ?? "Field",
                        Phone = r["phone"]?.ToString()?.Trim() ?? "",
                        CarPlate = r["car_plate"]?.ToString()?.Trim() ?? "",
                        DrivingLicense = r["driving_license"]?.ToString()?.Trim() ?? "",
                        IsActive = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]),
                        CanViewAllClients = r["can_view_all_clients"] != DBNull.Value && Convert.ToBoolean(r["can_view_all_clients"]),
                        ClientsCount = Convert.ToInt32(r["clients_count"]),
                        VisitsCount = Convert.ToInt32(r["visits_count"]),
                        Notes = r["notes"]?.ToString()?.Trim() ?? "",
                            SubsidiaryId = r.Table.Columns.Contains("subsidiary_id") ? r["subsidiary_id"]?.ToString() ?? "" : "",
                            SubsidiaryName = r.Table.Columns.Contains("subsidiary_name") ? r["subsidiary_name"]?.ToString() ?? "" : ""
                    });
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مندوب" : $"{_items.Count} reps";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ===== Save (Assign employee as rep) =====
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Edit mode needs the edit right and new mode the add right; without it a message is
            // shown and nothing is written.
            if (!string.IsNullOrEmpty(_editId) ? !Work_Hub.Services.PermissionGate.CanEdit("salesreps") : !Work_Hub.Services.PermissionGate.CanAdd("salesreps")) { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string empId = _selectedEmpId;
                // The employee comes only from _selectedEmpId, so a save without a picked employee
                // stops here.
                if (string.IsNullOrEmpty(empId)) { msgs.Show(_language == 0 ? "يرجى اختيار الموظف" : "Select employee"); return; }

                string terr = cmbTerritory.SelectedValue?.ToString() ?? "";
                // Both "0" and the empty None key mean no territory.
                if (terr == "0") terr = "";
                // tId is a ready SQL literal, either the word NULL or an N-prefixed quoted string,
                // placed unquoted into the statements below; territoryIdObj carries the same
                // choice as a real null for the sync payload.
                string tId = terr == "" ? "NULL" : "N'" + DatabaseHelper.SafeString(terr) + "'";
                object? territoryIdObj = terr == "" ? null : terr;
                string repType = cmbRepType.SelectedValue?.ToString() ?? "Field";
                string phone = DatabaseHelper.SafeString(txtPhone.Text?.Trim() ?? "");
                string car = DatabaseHelper.SafeString(txtCarPlate.Text?.Trim() ?? "");
                string license = DatabaseHelper.SafeString(txtLicense.Text?.Trim() ?? "");
                // Falls back to 1, active, when the combo has no int selection.
                int active = cmbActive.SelectedValue is int av ? av : 1;
                int viewAll = chkViewAllClients.IsChecked == true ? 1 : 0;
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                // There are three paths. Edit mode updates the row of _editId; new mode either
                // restores an existing row for the employee or inserts a new one.
                if (_editId != "")
                {
                    // Edit existing rep
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET
                        territory_id={tId},
                        rep_type=N'{repType}', phone=N'{phone}', car_plate=N'{car}', driving_license=N'{license}',
                        is_active={active}, can_view_all_clients={viewAll}, notes=N'{notes}', modified_by={App.UserCode}, modified_date=GETDATE()
                        WHERE emp_code=N'{DatabaseHelper.SafeString(_editId)}'");
                    _syncService?.TrackUpdate(TABLE_NAME, 0, new { EmpCode = empId, TerritoryId = territoryIdObj, RepType = repType, Phone = phone, CarPlate = car, Lic = license, IsActive = active == 1, CanViewAllClients = viewAll == 1, Notes = notes }, new { EmpCode = empId, TerritoryId = territoryIdObj, RepType = repType, Phone = phone, CarPlate = car, Lic = license, IsActive = active == 1, CanViewAllClients = viewAll == 1, Notes = notes });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // Check if employee already has a rep record
                    int existCount = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM {TABLE_NAME} WHERE emp_code = N'{DatabaseHelper.SafeString(empId)}'");
                    // The count includes deleted rows. Because the picker lists no employee with a
                    // non-deleted rep row, a match is normally a rep removed earlier, and the
                    // update revives it by setting is_deleted back to 0.
                    if (existCount > 0)
                    {
                        // Re-activate / restore rep
                        DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET territory_id={tId}, rep_type=N'{repType}', phone=N'{phone}', car_plate=N'{car}',
                        driving_license=N'{license}', is_active={active}, can_view_all_clients={viewAll}, notes=N'{notes}', is_deleted=0,
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE emp_code=N'{DatabaseHelper.SafeString(empId)}'");
                        _syncService?.TrackUpdate(TABLE_NAME, 0, new { EmpCode = empId, TerritoryId = territoryIdObj, RepType = repType, Phone = phone, CarPlate = car, Lic = license, IsActive = active == 1, CanViewAllClients = viewAll == 1, Notes = notes, IsDeleted = false }, new { EmpCode = empId, TerritoryId = territoryIdObj, RepType = repType, Phone = phone, CarPlate = car, Lic = license, IsActive = active == 1, CanViewAllClients = viewAll == 1, Notes = notes, IsDeleted = false });
                        UpdateStatus(_language == 0 ? "✅ تم تعيين " + empId + " كمندوب" : "✅ " + empId + " assigned as rep", true);
                    }
                    else
                    {
                        // Insert new rep (Id identity auto-generated)
                        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO {TABLE_NAME}
                        (emp_code, territory_id, rep_type, phone, car_plate, driving_license, is_active, can_view_all_clients, notes, is_deleted,
                         company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{DatabaseHelper.SafeString(empId)}', {tId}, N'{repType}',
                            N'{phone}', N'{car}', N'{license}', {active}, {viewAll}, N'{notes}', 0,
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                        DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM sales_reps");
                        _syncService?.TrackInsert(TABLE_NAME, 0, new { EmpCode = empId, TerritoryId = territoryIdObj, RepType = repType, Phone = phone, CarPlate = car, Lic = license, IsActive = active == 1, CanViewAllClients = viewAll == 1, Notes = notes });
                        UpdateStatus(_language == 0 ? "✅ تم تعيين " + empId + " كمندوب" : "✅ " + empId + " assigned as rep", true);
                    }
                }
                // The grid reloads first, then the picker so a newly assigned employee drops out
                // of it, then the blank form, which reloads the picker once more.
                LoadData(); LoadEmployees(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            LoadEmployees(); SetEmployee("");
            cmbTerritory.SelectedIndex = 0; cmbRepType.SelectedIndex = 0; cmbActive.SelectedIndex = 0;
            txtPhone.Text = ""; txtCarPlate.Text = ""; txtLicense.Text = ""; txtNotes.Text = "";
            chkViewAllClients.IsChecked = false;
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Delete acts only in edit mode and only on a rep present in the loaded list.
            if (_editId == "") return;
            var item = _items.FirstOrDefault(x => x.EmpCode == _editId);
            if (item == null) return;
            // Counts come from the last LoadData, so any linked client or visit blocks removal.
            // Example: 3 clients and 0 visits still blocks it.
            if (item.ClientsCount > 0 || item.VisitsCount > 0)
            { msgs.Show(_language == 0 ? $"لا يمكن حذف المندوب — مرتبط بـ {item.ClientsCount} عميل و {item.VisitsCount} زيارة" : $"Cannot delete — linked to {item.ClientsCount} clients and {item.VisitsCount} visits"); return; }
            // If msk_ask.Show returns false the delete stops with nothing changed.
            if (!msk_ask.Show(_language == 0 ? "هل تريد إزالة هذا المندوب؟" : "Remove this rep?")) return;
            try
            {
                // Removal is a soft delete by employee code. The row stays, so a later save for
                // the same employee takes the restore path in BtnSave_Click.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE emp_code='{DatabaseHelper.SafeString(_editId)}'");
                _syncService?.TrackUpdate(TABLE_NAME, 0, new { EmpCode = _editId, IsDeleted = true }, new { EmpCode = _editId, IsDeleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الإزالة" : "✅ Removed", true);
                LoadData(); LoadEmployees(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Clearing the selection yields null and does nothing, so the form and _editId keep
            // the previous rep.
            if (dgData.SelectedItem is SalesRepItem item)
            {
                // _editId is set before LoadEmployees so its exclusion clause keeps this employee
                // in the picker list.
                _editId = item.EmpCode;
                LoadEmployees(); // to include current in dropdown
                // An employee who no longer passes the picker filters, for example one no longer
                // active, is added from the grid row so SetEmployee can still show a name.
                if (!_empNames.ContainsKey(item.EmpCode))
                {
                    string nm = item.EmpCode + " - " + item.EmpName;
                    _empNames[item.EmpCode] = nm;
                    searchEmployee.AddItem(nm, item.EmpCode);
                }
                SetEmployee(item.EmpCode);
                // An empty TerritoryId selects the None entry with its empty key.
                cmbTerritory.SelectedValue = item.TerritoryId;
                cmbRepType.SelectedValue = item.RepType;
                txtPhone.Text = item.Phone;
                txtCarPlate.Text = item.CarPlate;
                txtLicense.Text = item.DrivingLicense;
                // The active combo has int keys, so the bool maps to 1 or 0.
                cmbActive.SelectedValue = item.IsActive != false ? 1 : 0;
                chkViewAllClients.IsChecked = item.CanViewAllClients;
                txtNotes.Text = item.Notes;
            }
        }

        /// <summary>
        /// Opens the help dialog modally, owned by the host window, in the page's current language
        /// and theme.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        { var h = new Windows.SalesRepsHelpWindow(_language); h.ApplyTheme(_isDarkMode); h.Owner = Window.GetWindow(this); h.ShowDialog(); }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty list is refused before any shared report state is touched.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The print layout lives in static App fields; every width, height, position and
                // label slot is reset first so values from an earlier report do not carry over.
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = txtRecordsCount.Text; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0; for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0; for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Nine columns are used in grid order, and the employee name gets the largest
                // width value, 7.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 4; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;
                App.rep_cols[1] = colEmpCode?.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName?.Header?.ToString() ?? "";
                App.rep_cols[3] = colDept?.Header?.ToString() ?? ""; App.rep_cols[4] = colTerritory?.Header?.ToString() ?? "";
                App.rep_cols[5] = colRepType?.Header?.ToString() ?? ""; App.rep_cols[6] = colPhone?.Header?.ToString() ?? "";
                App.rep_cols[7] = colClientsCount?.Header?.ToString() ?? ""; App.rep_cols[8] = colVisitsCount?.Header?.ToString() ?? ""; App.rep_cols[9] = colActive?.Header?.ToString() ?? "";
                // Arrays get one slot more than there are reps. With 12 reps each array has 13
                // entries, and index 12 stays null.
                int c = _items.Count + 1;
                // Every data, signature and last array is reallocated, though only data1 to data9
                // receive values, so older contents are dropped.
                App.data1 = new string[c]; App.data2 = new string[c]; App.data3 = new string[c]; App.data4 = new string[c]; App.data5 = new string[c];
                App.data6 = new string[c]; App.data7 = new string[c]; App.data8 = new string[c]; App.data9 = new string[c]; App.data10 = new string[c];
                App.data11 = new string[c]; App.data12 = new string[c]; App.data13 = new string[c]; App.data14 = new string[c]; App.data15 = new string[c];
                App.data16 = new string[c]; App.data17 = new string[c]; App.data18 = new string[c]; App.data19 = new string[c]; App.data20 = new string[c];
                App.data21 = new string[c]; App.data22 = new string[c]; App.data23 = new string[c]; App.data24 = new string[c]; App.data25 = new string[c]; App.data26 = new string[c];
                App.datasignature1 = new string[c]; App.datasignature2 = new string[c]; App.datasignature3 = new string[c]; App.datasignature4 = new string[c]; App.datasignature5 = new string[c];
                App.datasignature6 = new string[c]; App.datasignature7 = new string[c]; App.datasignature8 = new string[c]; App.datasignature9 = new string[c]; App.datasignature10 = new string[c];
                App.datasignature11 = new string[c]; App.datasignature12 = new string[c]; App.datasignature13 = new string[c]; App.datasignature14 = new string[c]; App.datalast1 = new string[c];
                App.datalast2 = new string[c]; App.datalast3 = new string[c]; App.datalast4 = new string[c]; App.datalast5 = new string[c]; App.datalast6 = new string[c];
                App.datalast7 = new string[c]; App.datalast8 = new string[c]; App.datalast9 = new string[c]; App.datalast10 = new string[c]; App.datalast11 = new string[c];
                App.datalast12 = new string[c]; App.datalast13 = new string[c]; App.datalast14 = new string[c];
                App.data_back_color = new Color[c]; App.data_Fore_color = new Color[c];
                for (int i = 0; i < _items.Count; i++)
                {
                    var it = _items[i];
                    // RepTypeDisplay and ActiveDisplay supply localized text rather than the raw
                    // keys.
                    App.data1[i] = it.EmpCode; App.data2[i] = it.EmpName; App.data3[i] = it.DeptName;
                    App.data4[i] = it.TerritoryName; App.data5[i] = it.RepTypeDisplay; App.data6[i] = it.Phone;
                    App.data7[i] = it.ClientsCount.ToString(); App.data8[i] = it.VisitsCount.ToString(); App.data9[i] = it.ActiveDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is modal and reads the App fields set above.
                var w = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); w.ApplyTheme(_isDarkMode); w.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; the instance and its state stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        /// <summary>
        /// Inside the desktop window, the window closes the page; otherwise the page detaches
        /// itself from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        { if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; } if (Parent is ContentControl cc) cc.Content = null; }
        /// <summary>
        /// Toast failures are swallowed so the status text and indicator still update; ok chooses
        /// one of two fixed indicator colors.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        // ===== Theme =====
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so later calls, such as LoadEmployees theming the picker and the dialogs
            // opened from here, use the same mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Page resources are replaced by key, so elements that look these keys up get the
                // new brushes.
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
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refresh re-renders the grid so the new row and text brushes reach rows already
            // shown.
            dgData.Items.Refresh();
            searchEmployee?.ApplyTheme(isDarkMode);
        }
        /// <summary>
        /// Parses a hex color string into a new brush; an invalid string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) { return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex)); }

        // ===== Language =====
        private void ApplyLanguage()
        {
            // Besides labels, this sets the page title and column headers that BtnPrint_Click
            // copies into the report.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "المندوبين"; txtPageSubtitle.Text = "تعيين وإدارة مندوبي المبيعات من الموظفين"; lblGridTitle.Text = "قائمة المندوبين"; txtStatus.Text = "جاهز";
                // The placeholder is written only when no employee is chosen, so a selected
                // employee's text is kept.
                lblEmployee.Text = "👤 الموظف *:"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —"; lblTerritory.Text = "🗺️ المنطقة:";
                lblRepType.Text = "🏷️ النوع:"; lblPhone.Text = "📱 الهاتف:"; lblCarPlate.Text = "🚗 رقم السيارة:"; lblLicense.Text = "🪪 رخصة القيادة:";
                lblActive.Text = "✅ الحالة:"; lblNotes.Text = "📎 ملاحظات:";
                txtViewAllClients.Text = "👁️ يرى كل العملاء";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                colEmpCode.Header = "كود الموظف"; colEmpName.Header = "اسم الموظف"; colDept.Header = "القسم";
                colSubsidiary.Header = "الشركة";
                colTerritory.Header = "المنطقة"; colRepType.Header = "النوع"; colPhone.Header = "الهاتف";
                colCarPlate.Header = "السيارة"; colClientsCount.Header = "العملاء"; colVisitsCount.Header = "الزيارات"; colActive.Header = "الحالة"; colNotes.Header = "ملاحظات";
                txtHint.Text = "💡 اختر موظف من القائمة لتعيينه كمندوب — لا يتم إنشاء كود جديد";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Sales Reps"; txtPageSubtitle.Text = "Assign and manage sales representatives from employees"; lblGridTitle.Text = "Sales Reps List"; txtStatus.Text = "Ready";
                lblEmployee.Text = "👤 Employee *:"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —"; lblTerritory.Text = "🗺️ Territory:";
                txtViewAllClients.Text = "👁️ View all clients";
                lblRepType.Text = "🏷️ Type:"; lblPhone.Text = "📱 Phone:"; lblCarPlate.Text = "🚗 Car Plate:"; lblLicense.Text = "🪪 License:";
                lblActive.Text = "✅ Status:"; lblNotes.Text = "📎 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                colEmpCode.Header = "Emp Code"; colEmpName.Header = "Employee"; colDept.Header = "Department";
                colSubsidiary.Header = "Company";
                colTerritory.Header = "Territory"; colRepType.Header = "Type"; colPhone.Header = "Phone";
                colCarPlate.Header = "Car"; colClientsCount.Header = "Clients"; colVisitsCount.Header = "Visits"; colActive.Header = "Status"; colNotes.Header = "Notes";
                txtHint.Text = "💡 Select an employee to assign as sales rep — no new code created";
            }
        }
    }
}
