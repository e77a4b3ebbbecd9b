/*
 * Builds a page for adding or editing an employee. The constructor first checks the add or edit
 * permission and stops if it is denied. It then localizes the text, applies the theme, fills the
 * lookup combo boxes, proposes a new code in add mode, and sets the form defaults. An exit-permit
 * policy read from the database decides whether the exit-permit option is shown or pre-checked. In
 * edit mode the employee record is loaded asynchronously, and button permissions are applied once
 * the page has loaded.
 */
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Employee.Employee2
{
    public partial class AddEmployeePage : UserControl, IThemeable
    {
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// When null the page is in add mode; when it has a value, the record with this id is
        /// edited.
        /// </summary>
        private int? _editId;
        private string _originalEmpStatus = "";
        private bool _isEditMode;
        private string app_device_id = "";
        /// <summary>
        /// The code passed in by the caller; null is stored as an empty string.
        /// </summary>
        private string _emp_code;
        private SyncService _syncService;
        private byte[] _selectedPhoto;
        private string _photoPath;
        private bool _suppressJobLink;
        private bool _canAssignProject;
        private string _curProject = "";
        /// <summary>
        /// Starts empty and is reset to an empty list when loading fails, so readers never see
        /// null.
        /// </summary>
        private List<Work_Hub.Services.JobGradeBands.Band> _gradeBands = new List<Work_Hub.Services.JobGradeBands.Band>();
        private bool _salaryRevealed;
        private bool _syncingSalary;
        private decimal _grandTotalSalary;
        private decimal _lastGradeSalary;

        public AddEmployeePage(string emp_code, int? editId = null)
        {
            InitializeComponent();
            _language  = App.Language;
            _isDarkMode = App.IsDarkMode;
            Work_Hub.Services.WorkflowSchema.EnsureLocal();
            _editId    = editId;
            _isEditMode = editId.HasValue;
            _emp_code  = emp_code ?? "";
            // The permission for the current mode (edit or add) is checked before anything else,
            // and the early return leaves the form unloaded when access is denied.
            if (_isEditMode && !Work_Hub.Services.PermissionGate.CanEdit("employees"))
            { Work_Hub.Services.PermissionGate.DenyAndClose(this); return; }
            if (!_isEditMode && !Work_Hub.Services.PermissionGate.CanAdd("employees"))
            { Work_Hub.Services.PermissionGate.DenyAndClose(this); return; }
            // A missing connection string or a constructor failure leaves the sync service null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadComboBoxes();
            GenerateCode();
            SetDefaults();
            if (Work_Hub.Services.PermissionGate.HideAmounts) secSalary.Visibility = Visibility.Collapsed;
            { foreach (var f in new ComboBox[] { cmbJobTitle, cmbDepartment, cmbManager, cmbNationality, cmbSponsor }) Work_Hub.Helpers.ComboSearch.Attach(f); }
            ApplyExitPermitPolicy();
            // The minimize button is hidden in edit mode, and the record is then loaded into the
            // already-filled combo boxes.
            if (_isEditMode) { btnMinimize.Visibility = Visibility.Collapsed; LoadEmployeeAsync(); }
            // Focus and button permissions wait for Loaded, because the visual tree is not ready
            // inside the constructor.
            Loaded += (_, _) => { txtFirstNameAr.Focus(); Work_Hub.Services.PermissionGate.ApplyToButtons(this, "employees", "AddEmployeeForm"); };
        }

        private void GenerateCode()
        {
            if (_isEditMode) return;
            try
            {
                // Takes the text after the four-character "EMP-" prefix, casts it to int, and adds
                // one to the maximum. Suffixes that are not numeric become NULL and are ignored by
                // MAX; an empty table gives 0 + 1. For example, the highest code EMP-00042 yields
                // 43.
                int max = DatabaseHelper.ExecuteScalar<int>(
                    @"SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(emp_code, 5, 50) AS INT)), 0) + 1
                        FROM employees
                        WHERE emp_code LIKE 'EMP-%'");
                // D5 pads to five digits, so 43 becomes "EMP-00043"; values above 99999 simply
                // print with more digits.
                txtEmpCode.Text = $"EMP-{max:D5}";
            }
            catch { txtEmpCode.Text = "EMP-00001"; }
        }

        private void ApplyLanguage()
        {
            // Language 0 selects Arabic, with a right-to-left layout and the first half of each
            // split text.
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            Localize(mainGrid, ar);
            txtPageTitle.Text = ar ? "إضافة موظف جديد" : "Add New Employee";
            txtPageSubtitle.Text = ar ? "أدخل بيانات الموظف ثم اضغط حفظ" : "Enter the employee's data, then press Save";
            btnToggleSalary.Content = ar ? "👁 إظهار المرتب" : "👁 Show Salary";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }

        // Texts of the view are written "عربي|English": keep the side of the current language.
        private static void Localize(object node, bool ar)
        {
            // "عربي|English" splits into two parts: index 0 is kept for Arabic and index 1 for
            // English. Only TextBlocks and string contents that contain '|' are changed.
            if (node is TextBlock tb && tb.Text.Contains('|')) tb.Text = tb.Text.Split('|')[ar ? 0 : 1];
            else if (node is ContentControl cc && cc.Content is string s && s.Contains('|')) cc.Content = s.Split('|')[ar ? 0 : 1];
            // Recurses through the logical tree, so texts nested inside panels and controls are
            // localized too.
            if (node is DependencyObject d)
                foreach (var child in LogicalTreeHelper.GetChildren(d)) Localize(child, ar);
        }

        private void SetDefaults()
        {
            cmbGender.SelectedIndex       = 0;  
            cmbContractType.SelectedIndex = 0;  
            cmbReligion.SelectedIndex     = 0;
            cmbStatus.SelectedIndex       = 0;  
            cmbCurrency.SelectedIndex     = 0;  
            cmbPaymentMethod.SelectedIndex = 0; 
            dpHireDate.SelectedDate       = DateTime.Today;
            dpContractStart.SelectedDate  = DateTime.Today;
        }
        #region Regional Process Center gating

        private void ApplyExitPermitPolicy()
        {
            try
            {
                // The chosen law country's tag, together with the latest regional exit-permit
                // setting, decides the mode.
                string lawCode = GetTag(cmbLawCountry);
                string exitPolicy = "None";
                try
                {
                    var rdt = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                        "SELECT TOP 1 ISNULL(exit_permit_policy,'None') AS p FROM regional_settings ORDER BY Id DESC");
                    // Uses the newest regional_settings row; no row, a null value, or a query
                    // failure keeps the "None" default.
                    if (rdt.Rows.Count > 0) exitPolicy = rdt.Rows[0]["p"]?.ToString() ?? "None";
                }
                catch { }
                string mode = Work_Hub.Services.EOSCalculator.GetExitPermitPolicyForEmployee(lawCode, exitPolicy);
                // The checkbox panel is shown only for "Selective", where each employee can
                // differ. "All" hides it but forces the box checked, and any other mode hides it.
                pnlRequiresExit.Visibility = mode == "Selective"
                    ? Visibility.Visible : Visibility.Collapsed;
                if (mode == "All" && chkRequiresExitPermit != null)
                    chkRequiresExitPermit.IsChecked = true;
            }
            catch { pnlRequiresExit.Visibility = Visibility.Collapsed; }
        }

        
        
        private void CmbJobTitle_Changed(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ChkPassportReceived_Click(object sender, RoutedEventArgs e)
            => UpdatePassportReleaseVisibility();

        private void UpdatePassportReleaseVisibility()
        {
            try
            {
                // The release panel is shown whenever the passport is not marked received,
                // including when the checkbox state is null.
                if (pnlPassportRelease != null)
                    pnlPassportRelease.Visibility = chkPassportReceived.IsChecked == true
                        ? Visibility.Collapsed : Visibility.Visible;
            }
            catch { }
        }
        #endregion

        #region ComboBox + bank-picker lookups
        private void LoadComboBoxes()
        {
            try
            {
                // Chooses the Arabic or English name column for every lookup according to the
                // current language.
                string nameAr = _language == 0 ? "aname" : "ename";
                _ = App.CompanyId; 
                
                cmbDepartment.ItemsSource = LoadLookup($"SELECT code, {nameAr} as Name FROM departments WHERE is_active = 1 ORDER BY code");
                cmbJobTitle.ItemsSource = LoadLookup($"SELECT code, {nameAr} as Name FROM job_titles WHERE is_active = 1 ORDER BY code");
                cmbJobGrade.ItemsSource = LoadLookup($"SELECT code, {nameAr} as Name FROM job_grades WHERE is_active = 1 ORDER BY code");
                try { _gradeBands = Work_Hub.Services.JobGradeBands.LoadActive(); } catch { _gradeBands = new List<Work_Hub.Services.JobGradeBands.Band>(); }
                cmbQualification.ItemsSource = LoadLookup($"SELECT code, {nameAr} as Name FROM qualifications WHERE is_active = 1 ORDER BY code");
                // Nationalities are sorted by displayed name rather than by code, which makes
                // searching easier.
                cmbNationality.ItemsSource = LoadLookup($"SELECT code, {nameAr} as Name FROM nationalities WHERE is_active = 1 ORDER BY {nameAr}");
                cmbMaritalStatus.ItemsSource = LoadLookup($"SELECT code, {nameAr} as Name FROM marital_status WHERE is_active = 1 ORDER BY code");
                cmbBloodType.ItemsSource = LoadLookup($"SELECT code, {nameAr} as Name FROM blood_types ORDER BY code");
                // is_active and is_deleted are compared as lowercase text, so both bit and
                // "true"/"false" storage work. A NULL is treated as active and not deleted, and a
                // missing English name falls back to the Arabic one.
                cmbSponsor.ItemsSource = LoadLookup($"SELECT code, ISNULL({nameAr}, aname) as Name FROM sponsors WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')   ORDER BY {nameAr}");
                cmbShift.ItemsSource = LoadLookup($"SELECT code, {nameAr} as Name FROM work_shifts ORDER BY code");
                // Autocomplete sources — every distinct value ever used
                try { var lst = new List<string>(); foreach (DataRow lr in Work_Hub.Data.DatabaseHelper.ExecuteQuery("SELECT DISTINCT LTRIM(RTRIM(accommodation_location)) AS L FROM employees WHERE ISNULL(LTRIM(RTRIM(accommodation_location)), '') <> '' ORDER BY 1").Rows) lst.Add(lr["L"]?.ToString() ?? ""); cmbAccommodationLocation.ItemsSource = lst; } catch { }
                try { var lst = new List<string>(); foreach (DataRow lr in Work_Hub.Data.DatabaseHelper.ExecuteQuery("SELECT DISTINCT LTRIM(RTRIM(parent_location)) AS L FROM employees WHERE ISNULL(LTRIM(RTRIM(parent_location)), '') <> '' ORDER BY 1").Rows) lst.Add(lr["L"]?.ToString() ?? ""); cmbParentLocation.ItemsSource = lst; } catch { }
                // Countries are a single global list — loaded unfiltered.
                cmbCountry.ItemsSource = LoadLookup($"SELECT code, {nameAr} as Name FROM Countries ORDER BY code");

                
                string managerNameAr = _language == 0 ? "full_name_ar" : "full_name_en";
                // Only employees who are both Active and flagged active are offered as managers.
                cmbManager.ItemsSource = LoadLookup($@"SELECT emp_code, {managerNameAr} as Name FROM employees WHERE emp_status = 'Active' AND is_active = 1 ORDER BY {managerNameAr}");

                
                string bankNameAr = _language == 0 ? "aname" : "ename";
                // A bank's short name is preferred over its full name in the chosen language.
                cmbTransferBank.ItemsSource = LoadLookup($"SELECT code, ISNULL(short_name, {bankNameAr}) as Name FROM bank_accounts WHERE is_active=1 ORDER BY {bankNameAr}");

                LoadEmployeeBanks();
                LoadSubsidiaries();
                LoadProjects();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion
    }
}
