/*
 * Maintains the project engineers registry: a WPF page that lists rows of project_engineers joined
 * to employee names and engineer roles, and lets the user register, edit, soft-delete and print
 * them. The constructor checks screen access, loads the employee and role pickers, fills the grid
 * and puts the form into new-entry mode. Selecting a grid row switches the form into edit mode
 * keyed by employee code. Saving then updates that row, reactivates a soft-deleted row for the
 * same code, or inserts a new one. Every successful write reloads the grid, resets the form and,
 * when a sync service exists, is also tracked there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects6
{
    public partial class ProjectEngineersPage : UserControl, IThemeable
    {
        // ⭐⭐ جدول المهندسين ⭐⭐
        const string TABLE_NAME = "project_engineers";
        /// <summary>
        /// Passed to every PermissionGate call together with the module name "projects", and to
        /// FeatureGate when a new engineer is registered.
        /// </summary>
        const string FEATURE    = "site_management"; // ⭐⭐ ميزة صلاحيات هذه الشاشة ⭐⭐

        /// <summary>
        /// Read once from App.Language in the constructor. 0 selects Arabic text, right-to-left
        /// layout and the Arabic name columns; any other value selects English.
        /// </summary>
        int _language;
        /// <summary>
        /// Updated by ApplyTheme and reused for the pickers and the print preview window.
        /// </summary>
        bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction throws. Every write checks
        /// for null before tracking, so the page still works without sync.
        /// </summary>
        SyncService _syncService;

        /// <summary>
        /// Bound once as the grid's ItemsSource. LoadData clears and refills this same instance, so
        /// the grid follows without rebinding.
        /// </summary>
        ObservableCollection<ProjectEngineerRow> _items = new ObservableCollection<ProjectEngineerRow>();
        /// <summary>
        /// Empty means the form registers a new engineer. Otherwise it holds the code of the row
        /// being edited, which is the key for UPDATE and soft delete.
        /// </summary>
        string _editEmpCode = "";
        /// <summary>
        /// Code chosen in the employee picker. Save reads it only when _editEmpCode is empty.
        /// </summary>
        string _selectedEmpCode = "";
        /// <summary>
        /// Maps a trimmed employee code to the "code - name" text built in LoadCombos, so
        /// SetEmployee can label a code without querying.
        /// </summary>
        Dictionary<string, string> _empNames = new Dictionary<string, string>();

        // ⭐ فلترة الجدول بالكود أو الاسم (بحث قابل للكتابة) ⭐
        string _searchCode = "";
        /// <summary>
        /// Re-entry guard for FillSearchFilter. While it is true, further calls return immediately
        /// instead of refilling the picker again.
        /// </summary>
        bool _loading;

        public ProjectEngineersPage()
        {
            InitializeComponent();

            // ⭐⭐ بوابة الفتح: الشاشة محمية بصلاحية ⭐⭐
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;

            // Button permissions are applied on Loaded, once the visual tree exists. If
            // RequireAccess fails above, the constructor has already returned and none of the
            // setup below runs.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Set before any row objects are created, so their display text follows the page
            // language.
            ProjectEngineerRow.SetLanguage(_language);

            // Any failure creating the sync service is swallowed, leaving the field null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Must run before LoadData, which reads cmbFilterRole.SelectedValue. An unfilled combo
            // gives an empty filter, which loads every role.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Binding happens before LoadData so the first rows appear as they are added.
            dgData.ItemsSource = _items;
            LoadData();
            // Called with null arguments only to reset the form into new-entry mode; the handler
            // never reads them.
            BtnNew_Click(null, null);
        }

        // ===== القوائم الدوّارة =====
        void LoadCombos()
        {
            // Picks the localized name columns. The queries below use ISNULL to fall back to the
            // English column when the localized value is null.
            string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            string roleCol = _language == 0 ? "aname" : "ename";

            // ⭐ الموظفون — منتقي قابل للبحث بالكود/الاسم ⭐
            try
            {
                // Only active employees are listed. An engineer whose employee is no longer active
                // therefore has no dictionary entry, and SetEmployee shows only the raw code.
                DataTable dtEmp = DatabaseHelper.ExecuteQuery($"SELECT emp_code, ISNULL({nameCol}, full_name_en) AS ename FROM employees WHERE is_active=1 ORDER BY emp_code");
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                // The picker and the dictionary are cleared together so a reload does not leave
                // duplicates or stale names.
                searchEmployee.Clear();
                _empNames.Clear();
                foreach (DataRow r in dtEmp.Rows)
                {
                    // Codes are trimmed, so "E7 " becomes "E7" and displays as "E7 - name". If two
                    // rows trim to the same code, the dictionary keeps the last one while the
                    // picker receives both entries.
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    string name = code + " - " + r["ename"]?.ToString()?.Trim();
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code);
                }
            }
            catch { }
            // Re-renders the label from the refreshed dictionary. This runs even if the query
            // failed, in which case the label falls back to the raw code.
            SetEmployee(_selectedEmpCode);

            // الأدوار من engineer_roles (قالب قائمة لا تعداد)
            try
            {
                // The first entry has an empty key and reads "None". A role is therefore optional,
                // and choosing it saves an empty role_code.
                var list = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                // Only active, non-deleted roles are listed, in sort_order. Their codes are
                // trimmed to match the trimmed comparisons used in LoadData.
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({roleCol}, ename) AS rname FROM engineer_roles WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order");
                foreach (DataRow r in dt.Rows) list.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["rname"]?.ToString()?.Trim() ?? ""));
                // The editor combo binds by key: SelectedValue yields the role code and the
                // displayed text is the localized name.
                cmbRole.ItemsSource = new List<KeyValuePair<string, string>>(list);
                cmbRole.DisplayMemberPath = "Value";
                cmbRole.SelectedValuePath = "Key";
                cmbRole.SelectedIndex = 0;

                // فلتر الجدول (بدون خيار "بدون")
                var filterList = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                // Starts at index 1 to skip the "None" entry. The "All" entry keeps the empty key,
                // which LoadData treats as no role filter.
                for (int i = 1; i < list.Count; i++) filterList.Add(list[i]);
                cmbFilterRole.ItemsSource = filterList;
                cmbFilterRole.DisplayMemberPath = "Value";
                cmbFilterRole.SelectedValuePath = "Key";
                cmbFilterRole.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// An empty code shows the placeholder prompt. A known code shows its "code - name" text.
        /// An unknown code, or one with an empty name, shows the code itself.
        /// </summary>
        void SetEmployee(string code)
        {
            _selectedEmpCode = code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpCode) ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —") :
                (_empNames.TryGetValue(_selectedEmpCode, out string n) && !string.IsNullOrEmpty(n) ? n : _selectedEmpCode);
        }

        /// <summary>
        /// Opens the popup and the search control together; the two close handlers below close the
        /// popup again.
        /// </summary>
        void EmployeePicker_Click(object sender, System.Windows.Input.MouseButtonEventArgs e) { popupEmployee.IsOpen = true; searchEmployee.Open(); }
        /// <summary>
        /// A null code becomes empty, which clears the selection back to the placeholder.
        /// </summary>
        void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e) { SetEmployee(e.Code ?? ""); popupEmployee.IsOpen = false; }
        /// <summary>
        /// Closing the search without a choice only hides the popup and keeps the current employee.
        /// </summary>
        void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        // ===== منتقي البحث (فلتر الجدول الحي) =====
        void SearchPicker_Click(object sender, System.Windows.Input.MouseButtonEventArgs e) { popupSearch.IsOpen = true; searchFilter.Open(); }
        /// <summary>
        /// The "All" entry carries an empty code, which clears the filter and restores the
        /// placeholder. Any other code narrows the grid to that one engineer. The label shows the
        /// item's name, or the bare code when the name is empty.
        /// </summary>
        void searchFilter_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            _searchCode = e.Code ?? "";
            txtSearchLabel.Text = string.IsNullOrEmpty(_searchCode) ? (_language == 0 ? "— بحث بالكود أو الاسم —" : "— Search by code or name —")
                : (string.IsNullOrEmpty(e.Name) ? _searchCode : e.Name);
            popupSearch.IsOpen = false;
            // The grid reloads immediately on selection, without waiting for the Load button.
            LoadData();
        }
        void searchFilter_SearchClosed(object sender, EventArgs e) => popupSearch.IsOpen = false;

        // يملأ منتقي الفلتر بالمهندسين المسجّلين اللي عندهم بيانات (وفق فلتر الكل)
        void FillSearchFilter(string whereBase)
        {
            // Returns at once if a refill is already running. The flag is cleared in finally, so a
            // failed query does not leave the picker locked.
            if (_loading) return;
            _loading = true;
            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                searchFilter.Language = _language;
                searchFilter.ApplyTheme(_isDarkMode);
                searchFilter.Clear();
                // The "All" entry goes first, with an empty code, so the user can always clear the
                // search from the picker itself.
                searchFilter.AddItem(_language == 0 ? "— الكل —" : "— All —", "");
                // Uses the base filter passed in (not deleted, plus any role filter) without the
                // search clause. The picker therefore keeps listing every engineer in the role
                // while the grid is narrowed to one. LEFT JOIN keeps engineers with no matching
                // employee row; their name is null and displays as "code - ".
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
SELECT pe.emp_code, ISNULL(e.{nameCol}, e.full_name_en) AS emp_name
FROM {TABLE_NAME} pe
LEFT JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
{whereBase} ORDER BY pe.emp_code");
                foreach (DataRow r in dt.Rows)
                {
                    // Codes are trimmed so the value handed back on selection matches the trimmed
                    // comparison in LoadData.
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    searchFilter.AddItem(code + " - " + r["emp_name"]?.ToString()?.Trim(), code);
                }
            }
            catch { }
            finally { _loading = false; }
        }

        // زر "تحميل": يعيد القراءة من القاعدة وفق الفلاتر الحالية
        void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        // ===== تحميل الجدول (قراءة فقط) =====
        void LoadData()
        {
            // Cleared before the query, so if the query throws, the grid stays empty and the
            // status bar shows the exception message.
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string roleCol = _language == 0 ? "aname" : "ename";
                // Empty when "All" is chosen or nothing is selected, which adds no role condition.
                string roleFilter = (cmbFilterRole.SelectedValue)?.ToString()?.Trim() ?? "";
                string where = "WHERE pe.is_deleted=0";
                // Role codes are compared after LTRIM/RTRIM on the column, matching the trimmed
                // codes loaded into the combos.
                if (!string.IsNullOrEmpty(roleFilter)) where += " AND LTRIM(RTRIM(pe.role_code)) = N'" + DatabaseHelper.SafeString(roleFilter) + "'";
                // ⭐ فلترة بالكود أو الاسم (بحث قابل للكتابة) ⭐
                string listWhere = where;
                // Adds an exact employee-code match only to the grid query. The base filter is
                // kept separately for the search picker.
                if (!string.IsNullOrEmpty(_searchCode)) listWhere += " AND LTRIM(RTRIM(pe.emp_code)) = N'" + DatabaseHelper.SafeString(_searchCode) + "'";
                // LEFT JOINs keep engineers whose employee or role row is missing. Their name and
                // role name then come back empty, and the role color uses the fallback below.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
SELECT pe.*, ISNULL(e.{nameCol}, e.full_name_en) AS emp_name,
       ISNULL(rl.{roleCol}, rl.ename) AS role_name, rl.color AS role_color
FROM {TABLE_NAME} pe
LEFT JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
LEFT JOIN engineer_roles rl ON LTRIM(RTRIM(pe.role_code)) = LTRIM(RTRIM(rl.code))
{listWhere} ORDER BY pe.emp_code");
                foreach (DataRow row in dt.Rows)
                {
                    // Mapping rules: a null max_projects becomes 0, shown as unlimited on the
                    // form. The approval and NCR flags default to false, while is_active defaults
                    // to true when ToBool cannot read the value. A blank role color falls back to
                    // a fixed neutral color.
                    _items.Add(new ProjectEngineerRow
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        EmpCode = row["emp_code"]?.ToString()?.Trim() ?? "",
                        EmpName = row["emp_name"]?.ToString()?.Trim() ?? "",
                        RoleCode = row["role_code"]?.ToString()?.Trim() ?? "",
                        RoleName = row["role_name"]?.ToString()?.Trim() ?? "",
                        RoleColor = string.IsNullOrWhiteSpace(row["role_color"]?.ToString()) ? "#64748B" : row["role_color"].ToString().Trim(),
                        Specialty = row["specialty"]?.ToString()?.Trim() ?? "",
                        Phone = row["phone"]?.ToString()?.Trim() ?? "",
                        LicenseNo = row["license_no"]?.ToString()?.Trim() ?? "",
                        MaxProjects = row["max_projects"] != DBNull.Value ? Convert.ToInt32(row["max_projects"]) : 0,
                        CanApproveReports = DatabaseHelper.ToBool(row["can_approve_reports"], false),
                        CanCloseNcr = DatabaseHelper.ToBool(row["can_close_ncr"], false),
                        IsActive = DatabaseHelper.ToBool(row["is_active"], true),
                        HireNote = row["hire_note"]?.ToString()?.Trim() ?? "",
                        Notes = row["notes"]?.ToString()?.Trim() ?? ""
                    });
                }
                // Dashboard totals describe the filtered rows currently in the grid, not the whole
                // table.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مهندس" : $"{_items.Count} engineers";
                // Runs last and receives the base filter, so the picker lists engineers that exist
                // under the current role filter.
                FillSearchFilter(where); // مهندسون اللي عندهم بيانات فقط
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// For example, rows with roles A, A, B and none give 4 total and 2 for roles, because
        /// empty codes are excluded before Distinct.
        /// </summary>
        void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtActive.Text = _items.Count(x => x.IsActive).ToString();
            txtCanApprove.Text = _items.Count(x => x.CanApproveReports).ToString();
            txtCanCloseNcr.Text = _items.Count(x => x.CanCloseNcr).ToString();
            txtRoles.Text = _items.Where(x => !string.IsNullOrEmpty(x.RoleCode)).Select(x => x.RoleCode).Distinct().Count().ToString();
        }

        /// <summary>
        /// Lenient integer parse: " 7 " gives 7, while null, empty or "abc" give 0 instead of
        /// throwing.
        /// </summary>
        static int NumI(string t) { int v; return int.TryParse((t ?? "").Trim(), out v) ? v : 0; }

        // ===== حفظ =====
        void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // صلاحية إضافة/تعديل حسب نوع العملية
            if (!(string.IsNullOrEmpty(_editEmpCode) ? PermissionGate.CanAddScreen("projects", FEATURE) : PermissionGate.CanEditScreen("projects", FEATURE)))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // تسجيل مهندس جديد: التحقق من حدود الميزة
            if (string.IsNullOrEmpty(_editEmpCode) && !FeatureGate.CanPerformAction(FEATURE, _language, out string gateErr)) { msgs.Show(gateErr); return; }
            // The gates above choose the add permission plus feature limits when _editEmpCode is
            // empty, and the edit permission otherwise.
            try
            {
                // In edit mode the stored code is used and the picker is ignored; the picker is
                // also disabled then.
                string empCode = !string.IsNullOrEmpty(_editEmpCode) ? _editEmpCode : (_selectedEmpCode?.Trim() ?? "");
                // A new registration without a picked employee stops here, before any database
                // call.
                if (string.IsNullOrEmpty(empCode)) { msgs.Show(_language == 0 ? "يرجى اختيار الموظف" : "Select an employee"); return; }
                string roleCode   = cmbRole.SelectedValue?.ToString()?.Trim() ?? "";
                string specialty  = txtSpecialty.Text?.Trim() ?? "";
                string phone      = txtPhone.Text?.Trim() ?? "";
                string license    = txtLicense.Text?.Trim() ?? "";
                string hireNote   = txtHireNote.Text?.Trim() ?? "";
                string notes      = txtNotes.Text?.Trim() ?? "";
                // A non-numeric entry saves as 0, the value the form labels as unlimited.
                int maxProjects   = NumI(txtMaxProjects.Text);
                // An indeterminate checkbox (null) counts as unchecked. The SQL stores 1 or 0,
                // while the sync payloads below carry booleans.
                int approve       = chkApproveReports.IsChecked == true ? 1 : 0;
                int closeNcr      = chkCloseNcr.IsChecked == true ? 1 : 0;
                int active        = chkActive.IsChecked == true ? 1 : 0;

                if (!string.IsNullOrEmpty(_editEmpCode))
                {
                    // Matches on emp_code alone and stamps the current user with the server time
                    // from GETDATE().
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET role_code=N'{DatabaseHelper.SafeString(roleCode)}',
                        specialty=N'{DatabaseHelper.SafeString(specialty)}', phone=N'{DatabaseHelper.SafeString(phone)}', license_no=N'{DatabaseHelper.SafeString(license)}',
                        max_projects={maxProjects}, can_approve_reports={approve}, can_close_ncr={closeNcr},
                        hire_note=N'{DatabaseHelper.SafeString(hireNote)}', is_active={active}, notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE emp_code=N'{DatabaseHelper.SafeString(empCode)}'");
                    if (_syncService != null)
                    {
                        // The payload mirrors the saved values and is passed as both object
                        // arguments of TrackUpdate.
                        var d = new { emp_code = empCode, role_code = roleCode, specialty, phone, license_no = license,
                            max_projects = maxProjects, can_approve_reports = approve == 1, can_close_ncr = closeNcr == 1,
                            hire_note = hireNote, is_active = active == 1, notes };
                        _syncService.TrackUpdate(TABLE_NAME, 0, d, d);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // ⭐ تسجيل مهندس جديد — الموظف لا يتكرر كمهندس نشط ⭐
                    // لو موجود بسجل محذوف منطقياً نعيد تفعيله بدل الإضافة
                    DataTable chk1 = DatabaseHelper.ExecuteQuery($"SELECT COUNT(*) AS cnt FROM {TABLE_NAME} WHERE emp_code = N'{DatabaseHelper.SafeString(empCode)}' AND is_deleted = 0");
                    // Reads the count defensively: no row or a null count is treated as 0.
                    int cnt1 = chk1.Rows.Count > 0 && chk1.Rows[0]["cnt"] != DBNull.Value ? Convert.ToInt32(chk1.Rows[0]["cnt"]) : 0;
                    // Returns without reloading, so the form keeps what the user typed.
                    if (cnt1 > 0) { msgs.Show(_language == 0 ? "هذا الموظف مسجّل بالفعل كمهندس" : "This employee is already registered as an engineer"); return; }

                    // Because non-deleted rows were excluded above, any row found here is a
                    // soft-deleted one for the same employee.
                    if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM {TABLE_NAME} WHERE emp_code = N'{DatabaseHelper.SafeString(empCode)}'") > 0)
                    {
                        // سجل محذوف منطقياً سابقاً → إعادة تنشيط وتحديثه
                        DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET role_code=N'{DatabaseHelper.SafeString(roleCode)}',
                            specialty=N'{DatabaseHelper.SafeString(specialty)}', phone=N'{DatabaseHelper.SafeString(phone)}', license_no=N'{DatabaseHelper.SafeString(license)}',
                            max_projects={maxProjects}, can_approve_reports={approve}, can_close_ncr={closeNcr},
                            hire_note=N'{DatabaseHelper.SafeString(hireNote)}', is_active={active}, notes=N'{DatabaseHelper.SafeString(notes)}', is_deleted=0,
                            modified_by={App.UserCode}, modified_date=GETDATE() WHERE emp_code=N'{DatabaseHelper.SafeString(empCode)}'");
                        // The reactivation is tracked as an update, with is_deleted false in the
                        // payload.
                        if (_syncService != null)
                        {
                            var d = new { emp_code = empCode, role_code = roleCode, specialty, phone, license_no = license,
                                max_projects = maxProjects, can_approve_reports = approve == 1, can_close_ncr = closeNcr == 1,
                                hire_note = hireNote, is_active = active == 1, notes, is_deleted = false };
                            _syncService.TrackUpdate(TABLE_NAME, 0, d, d);
                        }
                        UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + empCode : "✅ Saved: " + empCode, true);
                        // This branch reloads and resets itself, then returns, so it skips the
                        // shared reload at the end of the try.
                        LoadData();
                        BtnNew_Click(null, null);
                        return;
                    }
                    else
                    {
                        // A brand-new row stores is_deleted 0, the company, the creating user in
                        // both created_by and Iding, and the local machine name.
                        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO {TABLE_NAME}
                        (emp_code, role_code, specialty, phone, license_no, max_projects, can_approve_reports, can_close_ncr,
                         hire_note, is_active, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{DatabaseHelper.SafeString(empCode)}', N'{DatabaseHelper.SafeString(roleCode)}', N'{DatabaseHelper.SafeString(specialty)}', N'{DatabaseHelper.SafeString(phone)}', N'{DatabaseHelper.SafeString(license)}',
                         {maxProjects}, {approve}, {closeNcr}, N'{DatabaseHelper.SafeString(hireNote)}', {active}, N'{DatabaseHelper.SafeString(notes)}', 0,
                         {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{System.Environment.MachineName}')");
                        if (_syncService != null)
                        {
                            var d = new { emp_code = empCode, role_code = roleCode, specialty, phone, license_no = license,
                                max_projects = maxProjects, can_approve_reports = approve == 1, can_close_ncr = closeNcr == 1,
                                hire_note = hireNote, is_active = active == 1, notes, is_deleted = false };
                            // New rows are tracked as inserts, unlike the update and reactivation
                            // paths.
                            _syncService.TrackInsert(TABLE_NAME, 0, d);
                        }
                        UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + empCode : "✅ Saved: " + empCode, true);
                    }
                }
                // Shared tail for the update and insert paths. Resetting the form leaves edit mode
                // and re-enables the employee picker.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editEmpCode = "";
            // Unlocks the employee picker that a grid selection disabled.
            brdEmployee.IsEnabled = true; brdEmployee.Opacity = 1.0;
            SetEmployee("");
            // Guarded because the role combo stays empty if LoadCombos failed.
            if (cmbRole.Items.Count > 0) cmbRole.SelectedIndex = 0;
            txtSpecialty.Text = ""; txtPhone.Text = ""; txtLicense.Text = "";
            // "0" matches the form's hint that zero means unlimited.
            txtMaxProjects.Text = "0"; txtHireNote.Text = ""; txtNotes.Text = "";
            // New engineers default to active with neither approval right.
            chkApproveReports.IsChecked = false; chkCloseNcr.IsChecked = false; chkActive.IsChecked = true;
            brdEmployee.Focus();
        }

        void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Works only in edit mode, that is after a grid row has been selected.
            if (_editEmpCode == "") return;
            // ⭐ صلاحية الحذف ⭐
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // Stops here unless the user confirms the question dialog.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا المهندس؟" : "Delete this engineer?")) return;
            try
            {
                // Soft delete: the row stays in the table with is_deleted set. Registering the
                // same employee again later takes the reactivation path in save.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE emp_code=N'{DatabaseHelper.SafeString(_editEmpCode)}'");
                // The sync payload carries only the key and the deleted flag.
                if (_syncService != null) { var d = new { emp_code = _editEmpCode, is_deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, d, d); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                // Reloading drops the row from the grid, since LoadData always filters out deleted
                // rows.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// If the selection is cleared, for example when LoadData empties the collection, the
        /// pattern match fails and the form and edit mode stay as they are.
        /// </summary>
        void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is ProjectEngineerRow row)
            {
                // Entering edit mode: from now on Save updates this code and Delete targets it.
                _editEmpCode = row.EmpCode;
                SetEmployee(row.EmpCode ?? "");
                // The employee is locked and dimmed because its code is the key the update and
                // delete statements use.
                brdEmployee.IsEnabled = false; brdEmployee.Opacity = 0.6;
                cmbRole.SelectedValue = row.RoleCode;
                txtSpecialty.Text = row.Specialty;
                txtPhone.Text = row.Phone;
                txtLicense.Text = row.LicenseNo;
                // MaxProjects is numeric, so it is converted back to text for the input box.
                txtMaxProjects.Text = row.MaxProjects.ToString();
                txtHireNote.Text = row.HireNote;
                txtNotes.Text = row.Notes;
                chkApproveReports.IsChecked = row.CanApproveReports;
                chkCloseNcr.IsChecked = row.CanCloseNcr;
                chkActive.IsChecked = row.IsActive;
            }
        }

        /// <summary>
        /// Prints exactly the rows currently in the grid, including any role or search filter.
        /// Everything is handed to the preview through static report fields on App.
        /// </summary>
        void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty grid only sets a red status message and opens no preview.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle repeats the record count, active count and role count shown on the
                // dashboard.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblActive.Text}: {txtActive.Text} | {lblRoles.Text}: {txtRoles.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // These loops reset the shared width, header and label arrays on App, so values
                // left by an earlier report do not carry into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Widths for the eight printed columns. All other columns keep width 0 from the
                // resets above.
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 8; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 5;
                App.rep_cols_w[5] = 4; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 3;
                // Headers are read from the grid columns, so the printout follows the language set
                // in ApplyLanguage.
                App.rep_cols[1] = (colEmpCode.Header)?.ToString() ?? "";
                App.rep_cols[2] = (colEmpName.Header)?.ToString() ?? "";
                App.rep_cols[3] = (colRole.Header)?.ToString() ?? "";
                App.rep_cols[4] = (colSpecialty.Header)?.ToString() ?? "";
                App.rep_cols[5] = (colPhone.Header)?.ToString() ?? "";
                App.rep_cols[6] = (colLicense.Header)?.ToString() ?? "";
                App.rep_cols[7] = (colMaxProjects.Header)?.ToString() ?? "";
                App.rep_cols[8] = (colActive.Header)?.ToString() ?? "";
                // Every data, signature and trailing array is reallocated with one more slot than
                // the row count. Only the first Count entries of data1 through data8 are filled
                // below; the rest stay null.
                int rc = _items.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc];
                App.data5 = new string[rc]; App.data6 = new string[rc]; App.data7 = new string[rc]; App.data8 = new string[rc];
                App.data9 = new string[rc]; App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc]; App.data16 = new string[rc];
                App.data17 = new string[rc]; App.data18 = new string[rc]; App.data19 = new string[rc]; App.data20 = new string[rc];
                App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc]; App.datalast4 = new string[rc];
                App.datalast5 = new string[rc]; App.datalast6 = new string[rc]; App.datalast7 = new string[rc]; App.datalast8 = new string[rc];
                App.datalast9 = new string[rc]; App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].EmpCode;
                    App.data2[i] = _items[i].EmpName;
                    App.data3[i] = _items[i].RoleName;
                    App.data4[i] = _items[i].Specialty;
                    App.data5[i] = _items[i].Phone;
                    App.data6[i] = _items[i].LicenseNo;
                    // Uses the row's display text for max projects and status rather than the raw
                    // number and flag.
                    App.data7[i] = _items[i].MaxProjectsDisplay;
                    App.data8[i] = _items[i].ActiveDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview opens modally, so this handler returns only after the window is
                // closed.
                PrintPreviewWindow pw = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its state and loaded data are kept.
        /// </summary>
        void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        void BtnHelp_Click(object s, RoutedEventArgs e) => Work_Hub.Windows.ProjectsHelp.Show(this, "ProjectEngineersPage", _language);
        void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When hosted in the desktop window, that window closes the page. Otherwise the page
            // detaches itself from a ContentControl parent; with any other parent nothing happens.
            var dw = Window.GetWindow(this) as desktop;
            if (dw != null) { dw.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored, so the status text and indicator are still updated: green
        /// when ok is true, red otherwise.
        /// </summary>
        void UpdateStatus(string msg, bool ok) { try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so later calls, such as the print preview, reuse the current theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Replaces the page-level brush resources under fixed keys, one set for each
                // theme.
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
            // The form card is set directly rather than through the resources above.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshing makes the grid rows render again with the new brushes.
            dgData.Items.Refresh();
            // Passes the theme on to both search pickers.
            searchEmployee?.ApplyTheme(isDarkMode);
            searchFilter?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Parses the hex text on every call and returns a new brush each time.
        /// </summary>
        SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Rewrites labels, headers and layout direction for the language stored at construction.
        /// It does not reload the combos, whose text comes from LoadCombos.
        /// </summary>
        void ApplyLanguage()
        {
            if (searchEmployee != null) searchEmployee.Language = _language;
            if (searchFilter != null) searchFilter.Language = _language;
            // Re-renders the employee label or placeholder in the current language.
            SetEmployee(_selectedEmpCode); // أعد صياغة العرض بحسب اللغة
            // The search placeholder is rewritten only when no search is active, so a chosen
            // engineer's label is kept.
            if (string.IsNullOrEmpty(_searchCode))
                txtSearchLabel.Text = _language == 0 ? "— بحث بالكود أو الاسم —" : "— Search by code or name —";
            if (_language == 0)
            {
                // Arabic mirrors the whole page to right-to-left.
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "مهندسو المشاريع"; txtPageSubtitle.Text = "سجل المهندسين المعتمدين — من هنا تُبنى قوائم المهندسين والمسؤولين بكل شاشات المشاريع";
                lblGridTitle.Text = "المهندسون المسجّلون"; txtStatus.Text = "جاهز";
                lblFilterRole.Text = "🏷️ الدور:"; lblSearch.Text = "🔍 بحث:"; txtGenerateBtn.Text = "تحميل";
                lblEmployee.Text = "👤 الموظف *:"; lblRole.Text = "🏷️ الدور:"; lblSpecialty.Text = "🧰 التخصص:";
                lblPhone.Text = "📞 الهاتف:"; lblLicense.Text = "🪪 رقم القيد:"; lblMaxProjects.Text = "📁 حد المشاريع:"; lblMaxHint.Text = "(0 = بلا حد)";
                chkApproveReports.Content = "يعتمد التقارير"; chkCloseNcr.Content = "يقفل ملاحظات الجودة"; chkActive.Content = "نشط";
                lblHireNote.Text = "📝 ملاحظة التعيين:"; lblNotes.Text = "🗒️ ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "إجمالي المهندسين"; lblActive.Text = "نشط"; lblCanApprove.Text = "يعتمد التقارير"; lblCanCloseNcr.Text = "يقفل الجودة"; lblRoles.Text = "عدد الأدوار";
                // These headers also become the printed column titles in BtnPrint_Click.
                colEmpCode.Header = "كود الموظف"; colEmpName.Header = "اسم الموظف"; colRole.Header = "الدور"; colSpecialty.Header = "التخصص";
                colPhone.Header = "الهاتف"; colLicense.Header = "رقم القيد"; colMaxProjects.Header = "حد المشاريع"; colActive.Header = "الحالة";
                txtHint.Text = "💡 سجّل هنا المهندسين قبل بدء العمل — لن يظهر في قوائم المهندسين والمسؤولين بشاشات المشاريع إلا من سُجِّل هنا";
            }
            else
            {
                // Every other language value uses left-to-right layout with English text.
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Project Engineers"; txtPageSubtitle.Text = "Approved engineers registry — engineer/responsible lists across project screens are built from here";
                lblGridTitle.Text = "Registered Engineers"; txtStatus.Text = "Ready";
                lblFilterRole.Text = "🏷️ Role:"; lblSearch.Text = "🔍 Search:"; txtGenerateBtn.Text = "Load";
                lblEmployee.Text = "👤 Employee *:"; lblRole.Text = "🏷️ Role:"; lblSpecialty.Text = "🧰 Specialty:";
                lblPhone.Text = "📞 Phone:"; lblLicense.Text = "🪪 License No:"; lblMaxProjects.Text = "📁 Max Projects:"; lblMaxHint.Text = "(0 = unlimited)";
                chkApproveReports.Content = "Can approve reports"; chkCloseNcr.Content = "Can close NCR"; chkActive.Content = "Active";
                lblHireNote.Text = "📝 Hire Note:"; lblNotes.Text = "🗒️ Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Total Engineers"; lblActive.Text = "Active"; lblCanApprove.Text = "Can Approve"; lblCanCloseNcr.Text = "Can Close NCR"; lblRoles.Text = "Roles";
                colEmpCode.Header = "Emp Code"; colEmpName.Header = "Employee Name"; colRole.Header = "Role"; colSpecialty.Header = "Specialty";
                colPhone.Header = "Phone"; colLicense.Header = "License No"; colMaxProjects.Header = "Max Projects"; colActive.Header = "Status";
                txtHint.Text = "💡 Register engineers here before starting work — only those registered here appear in engineer/responsible lists across project screens";
            }
        }
    }
}
