/*
 * A WPF page that creates a new employment contract or edits an existing one, found by its
 * contract code, for an employee picked from a searchable list of active employees. The
 * constructor checks add or edit permission. It then fills the employee list, proposes the next
 * CTR- code and applies defaults; in edit mode it overwrites them from the stored row. Saving
 * validates the form, builds an INSERT or UPDATE statement from the current control values, runs
 * it through DatabaseHelper and, when a SyncService exists, records the change for
 * synchronisation. Form state lives in the controls plus a few fields (selected employee code,
 * attachment path, edit flag) that the save, clear and attachment handlers all read and reset.
 */
using Work_Hub.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2
{
    public partial class AddContractPage : UserControl, IThemeable
    {
        /// <summary>
        /// Interface language read from App at construction; 0 selects Arabic text and
        /// right-to-left layout, and any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Contract code of the record being edited; null or empty means add mode. It is also the
        /// WHERE key of the update statement.
        /// </summary>
        private string _editId;
        /// <summary>
        /// Employee code selected on open and selected again after every form clear, so "Save &amp;
        /// New" keeps the same employee.
        /// </summary>
        private int? _preselectedEmpId;
        /// <summary>
        /// Derived from _editId in the constructor; SaveContract sets it back to false after a save
        /// that keeps the page open.
        /// </summary>
        private bool _isEditMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws, and SaveContract then skips
        /// change tracking entirely.
        /// </summary>
        private SyncService _syncService;

        /// <summary>
        /// Code of the chosen employee as written to emp_id; an empty string means no employee is
        /// chosen, and ValidateData then rejects the save.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Path of the contract file as returned by the upload or read from the record; null means
        /// no attachment, which is saved as an empty string.
        /// </summary>
        private string _attachmentPath = null;

        /// <summary>
        /// editId opens the page on an existing contract code; empId preselects an employee for a
        /// new one. The order of the setup calls matters: the employee list must be loaded before
        /// SetEmployee looks up names, and SetDefaults must run before LoadContract so stored
        /// values replace the defaults.
        /// </summary>
        public AddContractPage(string editId = null, int? empId = null)
        {
            InitializeComponent();

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editId = editId;
            _preselectedEmpId = empId;
            _isEditMode = !string.IsNullOrEmpty(editId);

            // Edit mode needs edit permission on "employees" and add mode needs add permission; on
            // denial the page is closed and the rest of the setup is skipped.
            if (!(_isEditMode ? Services.PermissionGate.CanEdit("employees") : Services.PermissionGate.CanAdd("employees")))
            {
                Services.PermissionGate.DenyAndClose(this);
                return;
            }

            // Any failure while building the sync service is swallowed, leaving _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadComboBoxes();
            GenerateCode();
            SetDefaults();

            // Edit mode loads the stored contract; otherwise a preselected employee, if given, is
            // applied to the empty form.
            if (_isEditMode) LoadContract();
            else if (_preselectedEmpId.HasValue) SetEmployee(_preselectedEmpId.Value.ToString());

            // تطبيق الصلاحيات على أزرار الصفحة
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "employees");

            // إخفاء الراتب والإجمالي عند منع رؤية المبالغ
            if (Services.PermissionGate.HideAmounts)
            {
                // Only the salary section and the summary total are hidden; totals are still
                // calculated from the text boxes and saved.
                secContractSalary.Visibility = Visibility.Collapsed;
                brdSummarySalary.Visibility = Visibility.Collapsed;
            }
        }

        // ══════════════════════════════════════════════════════════
        // كود العقد — auto: CTR-00001
        // ══════════════════════════════════════════════════════════
        private void GenerateCode()
        {
            // Proposes the next code for display only; in edit mode the stored code is kept. The
            // query drops the four-character "CTR-" prefix, casts the rest to an integer
            // (non-numeric suffixes become NULL and are ignored) and adds one. For example, a
            // highest code of CTR-00042 gives 43 and the text CTR-00043, and with no rows ISNULL
            // gives 0 + 1 = 1. D5 pads to five digits but does not cut longer numbers. Any query
            // error falls back to CTR-00001.
            if (!_isEditMode)
            {
                try
                {
                    var nextNo = DatabaseHelper.ExecuteScalar<int>(
                        @"
                        SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(contract_code, 5, 50) AS INT)), 0) + 1
                        FROM employment_contracts
                        WHERE contract_code LIKE 'CTR-%'");
                    txtContractCode.Text = $"CTR-{nextNo:D5}";
                }
                catch { txtContractCode.Text = "CTR-00001"; }
            }
        }

        // ══════════════════════════════════════════════════════════
        // القيم الافتراضية
        // ══════════════════════════════════════════════════════════
        private void SetDefaults()
        {
            // Index 0 of each combo box is the default choice; the start date defaults to today,
            // and the end and signed dates stay empty.
            cmbContractType.SelectedIndex = 0;
            cmbContractStatus.SelectedIndex = 0;
            cmbCurrency.SelectedIndex = 0;
            cmbPayMethod.SelectedIndex = 0;
            dpStartDate.SelectedDate = DateTime.Today;
        }

        // ══════════════════════════════════════════════════════════
        // تحميل القوائم
        // ══════════════════════════════════════════════════════════
        private readonly Dictionary<string, string> _empNames = new Dictionary<string, string>();

        /// <summary>
        /// Rebuilds the employee picker and the _empNames map from active employees, keyed by
        /// emp_code. The Arabic or English name column is chosen by _language, and rows are sorted
        /// by that name. A repeated code keeps the last name in the map. Errors are shown in the
        /// status bar and leave the list as far as it got.
        /// </summary>
        private void LoadComboBoxes()
        {
            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // الموظف — SearchControl
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                var empDt = DatabaseHelper.ExecuteQuery($@"SELECT emp_code, {nameCol} as Name FROM employees WHERE   is_active = 1 ORDER BY {nameCol}");
                foreach (DataRow row in empDt.Rows)
                {
                    // Null cells become empty strings, so every row still adds an entry to the map
                    // and the picker.
                    var code = row[0]?.ToString() ?? "";
                    var name = row[1]?.ToString() ?? "";
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Runs a two-column query and wraps each row as a LookupOption, with column 0 as Id and
        /// column 1 as Name. Any error returns the items read so far, or an empty list.
        /// </summary>
        private List<object> LoadLookup(string sql)
        {
            var items = new List<object>();
            try
            {
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(sql).Rows)
                    items.Add(new LookupOption { Id = row[0], Name = row[1]?.ToString() ?? "" });
            }
            catch { }
            return items;
        }

        // ══════════════════════════════════════════════════════════
        // تحميل عقد موجود
        // ══════════════════════════════════════════════════════════
        private void LoadContract()
        {
            // Loads the contract whose code equals _editId; when no row matches, the page closes.
            // Combo boxes are matched by Tag, so an unknown stored value leaves the default
            // selection from SetDefaults in place.
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT * FROM employment_contracts WHERE contract_code = '{Safe(_editId)}'  ");

                if (dt.Rows.Count == 0) { ClosePage(); return; }
                var row = dt.Rows[0];

                txtContractCode.Text = row["contract_code"]?.ToString();
                // A NULL emp_id leaves the employee unselected.
                if (row["emp_id"] != DBNull.Value)
                    SetEmployee(Convert.ToString(row["emp_id"]) ?? "");

                SetComboByTag(cmbContractType, row["contract_type"]?.ToString() ?? "");
                SetComboByTag(cmbContractStatus, row["contract_status"]?.ToString() ?? "");

                if (row["start_date"] != DBNull.Value) dpStartDate.SelectedDate = Convert.ToDateTime(row["start_date"]);
                if (row["end_date"] != DBNull.Value) dpEndDate.SelectedDate = Convert.ToDateTime(row["end_date"]);
                if (row["signed_date"] != DBNull.Value) dpSignedDate.SelectedDate = Convert.ToDateTime(row["signed_date"]);

                txtRenewalCount.Text = row["renewal_count"]?.ToString() ?? "0";
                txtProbationMonths.Text = row["probation_months"]?.ToString() ?? "3";
                txtNoticeDays.Text = row["notice_period_days"]?.ToString() ?? "30";
                txtWorkHours.Text = row["working_hours"]?.ToString() ?? "8";
                txtAnnualLeave.Text = row["annual_leave_days"]?.ToString() ?? "30";

                txtBasicSalary.Text = row["basic_salary"]?.ToString();
                txtHousingAllow.Text = row["housing_allowance"]?.ToString();
                txtTransportAllow.Text = row["transport_allowance"]?.ToString();
                txtFoodAllow.Text = row["food_allowance"]?.ToString();
                txtPhoneAllow.Text = row["phone_allowance"]?.ToString();
                txtOtherAllow.Text = row["other_allowance"]?.ToString();

                SetComboByTag(cmbCurrency, row["currency_code"]?.ToString() ?? "QAR");
                SetComboByTag(cmbPayMethod, row["payment_method"]?.ToString() ?? "BankTransfer");

                txtNotes.Text = row["notes"]?.ToString();

                // المرفق
                _attachmentPath = row["attachment_path"]?.ToString();
                // Only the file-name part of the stored path is shown in the label, while the full
                // path stays in _attachmentPath.
                if (!string.IsNullOrEmpty(_attachmentPath))
                {
                    txtAttachIcon.Text = "✅";
                    txtAttachLabel.Text = System.IO.Path.GetFileName(_attachmentPath);
                    btnOpenAttach.Visibility = Visibility.Visible;
                    btnRemoveAttach.Visibility = Visibility.Visible;
                }

                txtPageTitle.Text = _language == 0 ? "تعديل العقد" : "Edit Contract";
                // Refreshes the total and the summary from the loaded amounts before the status is
                // reported.
                CalculateTotal();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Selects the first item whose Tag string equals tag; if none matches, the current
        /// selection is left unchanged.
        /// </summary>
        private void SetComboByTag(ComboBox cmb, string tag)
        {
            foreach (ComboBoxItem item in cmb.Items)
                if (item.Tag?.ToString() == tag) { cmb.SelectedItem = item; return; }
        }

        // ══════════════════════════════════════════════════════════
        // التحقق
        // ══════════════════════════════════════════════════════════
        private bool ValidateData()
        {
            // Only the employee and the start date are required; every numeric field falls back to
            // 0 when saved.
            if (string.IsNullOrEmpty(_selectedEmpId))
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "الرجاء اختيار الموظف" : "Please select employee"); return false; }

            if (!dpStartDate.SelectedDate.HasValue)
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "الرجاء تحديد تاريخ البداية" : "Please select start date"); dpStartDate.Focus(); return false; }

            return true;
        }

        // ══════════════════════════════════════════════════════════
        // الحفظ
        // ══════════════════════════════════════════════════════════
        private void SaveContract(bool closeAfterSave)
        {
            // With closeAfterSave true the page closes after saving. With false it stays open in
            // add mode with a cleared form, even when an existing contract was just edited.
            if (!ValidateData()) return;
            try
            {
                var attachPath = _attachmentPath ?? "";

                if (_isEditMode)
                    DatabaseHelper.ExecuteNonQuery(BuildUpdateSql(attachPath));
                else
                {
                    // The insert text keeps the @code placeholder. GenerateSequentialCode receives
                    // it together with the table, the column, the "CTR-" prefix and width 5, and a
                    // non-empty returned code replaces the proposed one on screen.
                    var finalCode = DatabaseHelper.GenerateSequentialCode(
                        "employment_contracts", "contract_code", "CTR-", 5,
                        BuildInsertSql(attachPath));
                    if (!string.IsNullOrEmpty(finalCode)) txtContractCode.Text = finalCode;
                }

                // المزامنة
                if (_syncService != null)
                {
                    // In edit mode the record id is parsed from _editId, giving 0 when it is not
                    // numeric; after an insert it is the highest Id in the table. The anonymous
                    // object mirrors the saved columns but holds the text box values as entered,
                    // not the converted SQL values.
                    int recordId = _isEditMode
                        ? int.TryParse(_editId, out var eid) ? eid : 0
                        : DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM employment_contracts  ");

                    var row = new
                    {
                        contract_code = txtContractCode.Text, emp_id = _selectedEmpId,
                        contract_type = GetTag(cmbContractType), contract_status = GetTag(cmbContractStatus),
                        start_date = dpStartDate.SelectedDate, end_date = dpEndDate.SelectedDate, signed_date = dpSignedDate.SelectedDate,
                        renewal_count = txtRenewalCount.Text, probation_months = txtProbationMonths.Text, notice_period_days = txtNoticeDays.Text,
                        working_hours = txtWorkHours.Text, annual_leave_days = txtAnnualLeave.Text,
                        basic_salary = txtBasicSalary.Text, housing_allowance = txtHousingAllow.Text, transport_allowance = txtTransportAllow.Text,
                        food_allowance = txtFoodAllow.Text, phone_allowance = txtPhoneAllow.Text, other_allowance = txtOtherAllow.Text,
                        total_salary = CalculateTotalValue(), currency_code = GetCurrencyTag(), payment_method = GetTag(cmbPayMethod),
                        notes = txtNotes.Text, attachment_path = attachPath
                    };

                    if (_isEditMode) _syncService.TrackUpdate("employment_contracts", recordId, row, row);
                    else _syncService.TrackInsert("employment_contracts", recordId, row);
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح ✓" : "Saved ✓", true);

                if (closeAfterSave) ClosePage();
                else
                {
                    // _isEditMode must be cleared before ClearForm, because GenerateCode inside it
                    // only proposes a new code in add mode.
                    _isEditMode = false;
                    _editId = null;
                    txtPageTitle.Text = _language == 0 ? "إضافة عقد جديد" : "Add New Contract";
                    txtPageSubtitle.Text = _language == 0 ? "أدخل بيانات العقد" : "Enter contract details";
                    ClearForm();
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Builds the INSERT from the current controls. Text values pass through Safe and are
        /// written as N'' literals, dates go through DateSql, counts through ToInt and amounts
        /// through ToDec, so blank or unparsable numbers become 0. total_salary is the client-side
        /// sum from CalculateTotalValue in invariant format. created_by and Iding both take
        /// App.UserCode, pc_nm takes the machine name, and is_active is set to 1.
        /// </summary>
        private string BuildInsertSql(string attachPath) =>
            $@"INSERT INTO employment_contracts (
                contract_code, emp_id, contract_type, contract_status,
                start_date, end_date, signed_date, renewal_count,
                probation_months, notice_period_days, working_hours, annual_leave_days,
                basic_salary, housing_allowance, transport_allowance, food_allowance,
                phone_allowance, other_allowance, total_salary,
                currency_code, payment_method, notes, attachment_path,
                company_id, created_by, created_date, is_active, Iding, pc_nm
            ) VALUES (
                @code, '{Safe(_selectedEmpId)}',
                N'{GetTag(cmbContractType)}', N'{GetTag(cmbContractStatus)}',
                {DateSql(dpStartDate.SelectedDate)}, {DateSql(dpEndDate.SelectedDate)},
                {DateSql(dpSignedDate.SelectedDate)}, {ToInt(txtRenewalCount.Text)},
                {ToInt(txtProbationMonths.Text)}, {ToInt(txtNoticeDays.Text)},
                {ToDec(txtWorkHours.Text)}, {ToInt(txtAnnualLeave.Text)},
                {ToDec(txtBasicSalary.Text)}, {ToDec(txtHousingAllow.Text)},
                {ToDec(txtTransportAllow.Text)}, {ToDec(txtFoodAllow.Text)},
                {ToDec(txtPhoneAllow.Text)}, {ToDec(txtOtherAllow.Text)}, {CalculateTotalValue().ToString(System.Globalization.CultureInfo.InvariantCulture)},
                N'{GetCurrencyTag()}', N'{GetTag(cmbPayMethod)}',
                N'{Safe(txtNotes.Text)}', N'{Safe(attachPath)}',
                {App.CompanyId}, {App.UserCode}, GETDATE(), 1, {App.UserCode}, N'{Environment.MachineName}'
            )";

        /// <summary>
        /// Builds the UPDATE keyed on the original contract code, so contract_code itself is never
        /// changed. attachment_path is always written, so an attachment removed in the form is
        /// stored as an empty string on the next save.
        /// </summary>
        private string BuildUpdateSql(string attachPath)
        {
            string attachSql = $", attachment_path = N'{Safe(attachPath)}'";
            return $@"UPDATE employment_contracts SET
                emp_id = '{Safe(_selectedEmpId)}',
                contract_type = N'{GetTag(cmbContractType)}', contract_status = N'{GetTag(cmbContractStatus)}',
                start_date = {DateSql(dpStartDate.SelectedDate)}, end_date = {DateSql(dpEndDate.SelectedDate)},
                signed_date = {DateSql(dpSignedDate.SelectedDate)}, renewal_count = {ToInt(txtRenewalCount.Text)},
                probation_months = {ToInt(txtProbationMonths.Text)}, notice_period_days = {ToInt(txtNoticeDays.Text)},
                working_hours = {ToDec(txtWorkHours.Text)}, annual_leave_days = {ToInt(txtAnnualLeave.Text)},
                basic_salary = {ToDec(txtBasicSalary.Text)}, housing_allowance = {ToDec(txtHousingAllow.Text)},
                transport_allowance = {ToDec(txtTransportAllow.Text)}, food_allowance = {ToDec(txtFoodAllow.Text)},
                phone_allowance = {ToDec(txtPhoneAllow.Text)}, other_allowance = {ToDec(txtOtherAllow.Text)},
                total_salary = {CalculateTotalValue().ToString(System.Globalization.CultureInfo.InvariantCulture)},
                currency_code = N'{GetCurrencyTag()}', payment_method = N'{GetTag(cmbPayMethod)}',
                notes = N'{Safe(txtNotes.Text)}',
                modified_by = {App.UserCode}, modified_date = GETDATE()
                {attachSql}
                WHERE contract_code = '{Safe(_editId)}'  ";
        }

        /// <summary>
        /// Returns every field to its new-contract default and resets the attachment and summary.
        /// It then proposes a fresh code and reapplies the preselected employee, if there is one.
        /// </summary>
        private void ClearForm()
        {
            SetEmployee("");
            cmbContractType.SelectedIndex = 0;
            cmbContractStatus.SelectedIndex = 0;
            dpStartDate.SelectedDate = DateTime.Today;
            dpEndDate.SelectedDate = null; dpSignedDate.SelectedDate = null;
            txtRenewalCount.Text = "0"; txtProbationMonths.Text = "3"; txtNoticeDays.Text = "30";
            txtWorkHours.Text = "8"; txtAnnualLeave.Text = "30";
            txtBasicSalary.Text = ""; txtHousingAllow.Text = ""; txtTransportAllow.Text = "";
            txtFoodAllow.Text = ""; txtPhoneAllow.Text = ""; txtOtherAllow.Text = "";
            cmbCurrency.SelectedIndex = 0; cmbPayMethod.SelectedIndex = 0;
            txtNotes.Text = "";
            _attachmentPath = null; txtAttachIcon.Text = "📎";
            txtAttachLabel.Text = _language == 0 ? "اضغط لإرفاق ملف" : "Click to attach";
            btnOpenAttach.Visibility = Visibility.Collapsed; btnRemoveAttach.Visibility = Visibility.Collapsed;
            txtSummaryEmpName.Text = "—"; txtSummaryType.Text = "—"; txtSummaryPeriod.Text = "—"; txtSummarySalary.Text = "0.00";
            GenerateCode();
            if (_preselectedEmpId.HasValue) SetEmployee(_preselectedEmpId.Value.ToString());
        }

        // ══════════════════════════════════════════════════════════
        // مساعدات
        // ══════════════════════════════════════════════════════════
        private string Safe(string t) => DatabaseHelper.SafeString(t ?? "");

        /// <summary>
        /// Produces a quoted yyyy-MM-dd literal in invariant culture, or the bare word NULL for an
        /// empty picker, so the caller inserts it without surrounding quotes.
        /// </summary>
        private string DateSql(DateTime? d) => d.HasValue ? "'" + d.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "'" : "NULL";
        /// <summary>
        /// Parses with the current culture and writes with the invariant one, so the SQL always
        /// gets a dot as the decimal separator; empty or unparsable text gives "0".
        /// </summary>
        private string ToDec(string t) => decimal.TryParse(t, out var v) ? v.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
        /// <summary>
        /// Any text that is not a whole number, including a decimal such as "2.5", gives "0".
        /// </summary>
        private string ToInt(string t) => int.TryParse(t, out var v) ? v.ToString() : "0";
        /// <summary>
        /// Returns the selected item's Tag as a string, or an empty string when nothing is selected
        /// or the selection is not a ComboBoxItem.
        /// </summary>
        private string GetTag(ComboBox c) => (c.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        /// <summary>
        /// Works like GetTag on the currency box but falls back to "QAR".
        /// </summary>
        private string GetCurrencyTag() => (cmbCurrency.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "QAR";

        /// <summary>
        /// Adds the basic salary and the five allowances, counting each blank or unparsable box as
        /// 0. For example, 5000 basic, 1500 housing, 500 transport and empty others give 7000.
        /// </summary>
        private decimal CalculateTotalValue()
        {
            decimal basic = decimal.TryParse(txtBasicSalary.Text, out var b) ? b : 0;
            decimal housing = decimal.TryParse(txtHousingAllow.Text, out var h) ? h : 0;
            decimal transport = decimal.TryParse(txtTransportAllow.Text, out var tr) ? tr : 0;
            decimal food = decimal.TryParse(txtFoodAllow.Text, out var f) ? f : 0;
            decimal phone = decimal.TryParse(txtPhoneAllow.Text, out var p) ? p : 0;
            decimal other = decimal.TryParse(txtOtherAllow.Text, out var o) ? o : 0;
            return basic + housing + transport + food + phone + other;
        }

        /// <summary>
        /// Shows the sum with two decimals and the current culture's group separators, so 7000
        /// becomes 7,000.00 under an English culture. The same text goes to both the total box and
        /// the summary.
        /// </summary>
        private void CalculateTotal()
        {
            var total = CalculateTotalValue();
            txtTotalSalary.Text = total.ToString("N2");
            txtSummarySalary.Text = total.ToString("N2");
        }

        // ── الموظف المختار ──
        private void SetEmployee(string code)
        {
            // The display name comes from _empNames; when the code is missing from the map or its
            // name is empty, the code itself is shown. An empty code shows the placeholder in the
            // picker and a dash in the summary.
            _selectedEmpId = code ?? "";
            var text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : (_empNames.TryGetValue(_selectedEmpId, out var n) && !string.IsNullOrEmpty(n) ? n : _selectedEmpId);
            txtEmployee.Text = text;
            txtSummaryEmpName.Text = string.IsNullOrEmpty(_selectedEmpId) ? "—" : text;
        }

        /// <summary>
        /// Opens the popup that hosts the employee search control and starts the search.
        /// </summary>
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        /// <summary>
        /// A null code from the search control clears the selection; the popup closes either way.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;
        #region events
        /// <summary>
        /// Shared by the salary boxes, so the total is recalculated on every change to any of them.
        /// </summary>
        private void Salary_TextChanged(object sender, TextChangedEventArgs e) => CalculateTotal();

        /// <summary>
        /// Lets the user pick a document and uploads it under the "contract" category with the
        /// current contract code. Cancel or failure returns without a message and keeps any
        /// previous attachment. The new path lives only in _attachmentPath until the contract is
        /// saved.
        /// </summary>
        private async void BtnSelectAttachment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = await FileUploadHelper.PickAndUploadAsync(
                    FileUploadHelper.DocumentsFilter(),
                    FileUploadHelper.PickerTitle("اختر ملف العقد", "Select Contract File"),
                    "contract", txtContractCode.Text?.Trim() ?? "");
                if (result.Cancelled) return;
                if (!result.Success) return;
                _attachmentPath = result.ServerPath;
                txtAttachIcon.Text = "✅";
                txtAttachLabel.Text = result.OriginalFileName;
                btnOpenAttach.Visibility = Visibility.Visible;
                btnRemoveAttach.Visibility = Visibility.Visible;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// A path that exists on this machine is opened directly through the shell. Otherwise
        /// FileCacheService supplies a temporary local path, which is opened the same way. Errors
        /// go to the status bar.
        /// </summary>
        private async void BtnOpenAttachment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(_attachmentPath)) return;
                if (System.IO.File.Exists(_attachmentPath))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = _attachmentPath, UseShellExecute = true });
                    return;
                }

                var cache = new FileCacheService();
                var path = await cache.GetTempDecryptedPathAsync(_attachmentPath);

                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = true
                });
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// Clears only the in-memory path and the UI; the stored record changes when the contract
        /// is next saved.
        /// </summary>
        private void BtnRemoveAttachment_Click(object sender, RoutedEventArgs e)
        {
            _attachmentPath = null;
            txtAttachIcon.Text = "📎";
            txtAttachLabel.Text = _language == 0 ? "اضغط لإرفاق ملف" : "Click to attach";
            btnOpenAttach.Visibility = Visibility.Collapsed;
            btnRemoveAttach.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Save closes the page, while Save &amp; New keeps it open for another contract.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e) => SaveContract(true);
        private void BtnSaveNew_Click(object sender, RoutedEventArgs e) => SaveContract(false);
        private void BtnClear_Click(object sender, RoutedEventArgs e) => ClearForm();
        private void BtnCancel_Click(object sender, RoutedEventArgs e) => ClosePage();
        private void BtnClose_Click(object sender, RoutedEventArgs e) => ClosePage();
        /// <summary>
        /// Collapses the control without closing it, so the entered data remains.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Opens the help window modally, owned by this page's window and given the language and
        /// the edit state.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Work_Hub.Windows.ContractHelpWindow(_language, _isEditMode) { Owner = Window.GetWindow(this) };
            dlg.ShowDialog();
        }

        // ══════════════════════════════════════════════════════════
        // إغلاق
        // ══════════════════════════════════════════════════════════
        private void ClosePage()
        {
            // Inside a desktop window, the current page is closed through that window; any other
            // window is closed outright. With no window, the page detaches itself from a
            // ContentControl parent.
            var win = Window.GetWindow(this);
            if (win != null)
            {
                if (win is desktop dt) dt.CloseCurrentPage();
                else win.Close();
                return;
            }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        // ══════════════════════════════════════════════════════════
        // الحالة
        // ══════════════════════════════════════════════════════════
        private void UpdateStatus(string msg, bool ok)
        {
            // Toast errors are ignored so the status text and the colour dot are always updated:
            // green for success, red for failure.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Parses a #RRGGBB string into a new brush on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        #endregion
        #region themes
        // ══════════════════════════════════════════════════════════
        // IThemeable
        // ══════════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Sets the grid background directly and replaces the brushes stored under these keys
            // in the control's own Resources, for dark or light mode. It then passes the mode on
            // to the employee search control; the null-conditional covers a call made before that
            // control exists.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(System.Windows.Media.Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        // ══════════════════════════════════════════════════════════
        // اللغة
        // ══════════════════════════════════════════════════════════
        private void ApplyLanguage()
        {
            // Sets the flow direction, titles, labels, combo item captions and button texts for
            // Arabic (0) or English. The titles depend on _isEditMode, so the constructor sets
            // that flag first. The employee placeholder is written only when no employee is
            // chosen, so a selected name is kept.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = _isEditMode ? "تعديل العقد" : "إضافة عقد جديد";
                txtPageSubtitle.Text = "أدخل بيانات العقد";
                lblSectionBasic.Text = "بيانات العقد الأساسية";
                lblSectionTerms.Text = "شروط العمل";
                lblSectionSalary.Text = "الراتب والبدلات";
                lblSectionNotes.Text = "ملاحظات";
                lblContractCode.Text = "كود العقد";
                lblEmployee.Text = "الموظف";
                lblContractType.Text = "نوع العقد";
                lblContractStatus.Text = "حالة العقد";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblStartDate.Text = "تاريخ البداية";
                lblEndDate.Text = "تاريخ النهاية";
                lblSignedDate.Text = "تاريخ التوقيع";
                lblRenewalCount.Text = "عدد التجديدات";
                lblProbation.Text = "فترة التجربة (أشهر)";
                lblNoticePeriod.Text = "فترة الإشعار (أيام)";
                lblWorkHours.Text = "ساعات العمل اليومية";
                lblAnnualLeave.Text = "الإجازة السنوية (أيام)";
                lblBasicSalary.Text = "الراتب الأساسي";
                lblHousingAllow.Text = "بدل السكن";
                lblTransportAllow.Text = "بدل المواصلات";
                lblFoodAllow.Text = "بدل الطعام";
                lblPhoneAllow.Text = "بدل الهاتف";
                lblOtherAllow.Text = "بدلات أخرى";
                lblCurrency.Text = "العملة";
                lblPayMethod.Text = "طريقة الدفع";
                lblTotalSalaryLabel.Text = "إجمالي الراتب:";
                lblCurrencyDisplay.Text = "ر.ق";
                lblSummaryTitle.Text = "ملخص العقد";
                lblSummaryEmp.Text = "الموظف";
                lblSummaryType.Text = "النوع";
                lblSummaryPeriod.Text = "الفترة";
                lblSummarySalary.Text = "الإجمالي";
                lblAttachTitle.Text = "مرفق العقد";
                txtAttachLabel.Text = "اضغط لإرفاق ملف";

                // Only the item Content is set here; the Tag read by GetTag and SetComboByTag is
                // untouched, so saved values do not depend on the language.
                itemPermanent.Content = "دائم"; itemFixed.Content = "محدد المدة"; itemPartTime.Content = "جزئي";
                itemTemporary.Content = "مؤقت"; itemFreelance.Content = "مستقل";
                itemStatusActive.Content = "ساري"; itemStatusExpired.Content = "منتهي"; itemStatusRenewed.Content = "مجدد";
                itemStatusTerminated.Content = "ملغي"; itemStatusDraft.Content = "مسودة";
                itemBankTransfer.Content = "تحويل بنكي"; itemCash.Content = "نقدي"; itemCheque.Content = "شيك";

                txtSaveBtn.Text = "حفظ"; txtSaveNewBtn.Text = "حفظ وجديد";
                txtClearBtn.Text = "مسح"; txtCancelBtn.Text = "إلغاء";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = _isEditMode ? "Edit Contract" : "Add New Contract";
                txtPageSubtitle.Text = "Enter contract details";
                lblSectionBasic.Text = "Basic Contract Info";
                lblSectionTerms.Text = "Work Terms";
                lblSectionSalary.Text = "Salary & Allowances";
                lblSectionNotes.Text = "Notes";
                lblContractCode.Text = "Contract Code";
                lblEmployee.Text = "Employee";
                lblContractType.Text = "Contract Type";
                lblContractStatus.Text = "Contract Status";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblStartDate.Text = "Start Date";
                lblEndDate.Text = "End Date";
                lblSignedDate.Text = "Signed Date";
                lblRenewalCount.Text = "Renewals";
                lblProbation.Text = "Probation (months)";
                lblNoticePeriod.Text = "Notice Period (days)";
                lblWorkHours.Text = "Daily Work Hours";
                lblAnnualLeave.Text = "Annual Leave (days)";
                lblBasicSalary.Text = "Basic Salary";
                lblHousingAllow.Text = "Housing Allowance";
                lblTransportAllow.Text = "Transport Allowance";
                lblFoodAllow.Text = "Food Allowance";
                lblPhoneAllow.Text = "Phone Allowance";
                lblOtherAllow.Text = "Other Allowances";
                lblCurrency.Text = "Currency";
                lblPayMethod.Text = "Payment Method";
                lblTotalSalaryLabel.Text = "Total Salary:";
                lblCurrencyDisplay.Text = "QAR";
                lblSummaryTitle.Text = "Contract Summary";
                lblSummaryEmp.Text = "Employee";
                lblSummaryType.Text = "Type";
                lblSummaryPeriod.Text = "Period";
                lblSummarySalary.Text = "Total";
                lblAttachTitle.Text = "Contract Attachment";
                txtAttachLabel.Text = "Click to attach file";

                itemPermanent.Content = "Permanent"; itemFixed.Content = "Fixed Term"; itemPartTime.Content = "Part Time";
                itemTemporary.Content = "Temporary"; itemFreelance.Content = "Freelance";
                itemStatusActive.Content = "Active"; itemStatusExpired.Content = "Expired"; itemStatusRenewed.Content = "Renewed";
                itemStatusTerminated.Content = "Terminated"; itemStatusDraft.Content = "Draft";
                itemBankTransfer.Content = "Bank Transfer"; itemCash.Content = "Cash"; itemCheque.Content = "Cheque";

                txtSaveBtn.Text = "Save"; txtSaveNewBtn.Text = "Save & New";
                txtClearBtn.Text = "Clear"; txtCancelBtn.Text = "Cancel";
                txtStatus.Text = "Ready";
            }
        }
        #endregion
    }

    // ══════════════════════════════════════════════════════════
    // نموذج عنصر القائمة
    // ══════════════════════════════════════════════════════════
    public class LookupOption { public object Id { get; set; } public string Name { get; set; } }
}
