/*
 * Presents a dialog for adding or editing an employee's salary row in employee_salaries. The
 * constructor fills the employee search list and the structure, bank and payment pickers. When an
 * edit id is given, it then loads that employee's current row and locks the employee and date. The
 * amount text boxes feed CalcTotal, which shows the totals as they change, and BtnSave_Click
 * computes the same sums again before writing. Saving either updates the loaded row, matched by
 * its original date, or demotes the employee's current rows and inserts a new one, and reports the
 * changes to SyncService when one exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Collections.Generic;  // Dictionary
using System.Data;                 // DataTable
using System.Globalization;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Controls;

namespace Work_Hub.Windows
{
    public partial class AddEmployeeSalaryWindow : Window
    {
        /// <summary>
        /// Zero selects the Arabic texts and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// An empty string means add mode; otherwise it holds the emp_id whose salary row is
        /// edited, and the code compares it with "" rather than checking for null.
        /// </summary>
        private string _editId;
        /// <summary>
        /// Holds the loaded row's effective date in yyyy-MM-dd form, which the edit UPDATE matches
        /// on; it stays empty in add mode or when the loaded row had no date.
        /// </summary>
        private string _editDate = "";
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when no connection string is set or construction throws; each sync call
        /// checks for null, so saving goes ahead without it.
        /// </summary>
        private SyncService _syncService;
        private string _selectedEmpId = "";      // selected employee from the search control
        /// <summary>
        /// Maps emp_code to the "code - name" label, so edit mode can show the locked employee with
        /// the same text the search list uses.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();

        public AddEmployeeSalaryWindow(int language, string editId)
        {
            InitializeComponent();
            _language  = language;
            _editId    = editId;
            _isDarkMode = App.IsDarkMode;
            // Any exception here is swallowed and leaves _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            FlowDirection = _language == 0 ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            // Order matters: ApplyLanguage runs while _selectedEmpId is still empty, so it writes
            // the placeholder, and LoadEmployees must fill _empNames before LoadEditData reads it.
            ApplyLanguage();
            LoadEmployees();
            LoadStructures();
            LoadBanks();
            LoadPaymentMethods();
            // In edit mode the date comes from the loaded row; a new entry starts at today.
            if (_editId != "") LoadEditData();
            else dpEffectiveDate.SelectedDate = DateTime.Today;
            // Permissions are applied once the window has loaded, with a flag that says whether
            // this is an edit.
            Loaded += (s, e) => PermissionGate.ApplyToForm(this, "payroll", _editId != "");
        }

        /// <summary>
        /// Rebuilds the search list from active employees only. It sorts by the name column of the
        /// current language and falls back to full_name_ar when that column is null. A failed query
        /// leaves the list empty and shows no message.
        /// </summary>
        private void LoadEmployees()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                // Only one of two fixed column names is placed into the query text.
                string nm = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_code, ISNULL({nm}, full_name_ar) AS ename
                    FROM employees
                    WHERE   is_active=1
                    ORDER BY {nm}");
                foreach (DataRow row in dt.Rows)
                {
                    string code = row["emp_code"]?.ToString() ?? "";
                    string name = $"{code} - {row["ename"]}";
                    // A repeated emp_code overwrites the earlier label in the map but still adds a
                    // second search item.
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code); // code = emp_code, matches employee_salaries.emp_id
                }
            }
            catch { }
        }

        // Open the employee picker (opens the popup + search box)
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        /// <summary>
        /// Stores the picked code, which BtnSave_Click uses as the employee id; an empty code puts
        /// back the placeholder in the current language, and the popup closes in both cases.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            _selectedEmpId = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : e.Name;
            popupEmployee.IsOpen = false;
        }

        /// <summary>
        /// Closing the search without a pick leaves _selectedEmpId and the shown text unchanged.
        /// </summary>
        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        /// <summary>
        /// Puts a leading "no structure" item tagged "0" first, which Save turns into
        /// salary_structure_id 0; that item stays selectable and selected even if the query fails.
        /// </summary>
        private void LoadStructures()
        {
            cmbStructure.Items.Add(new ComboBoxItem { Content = _language == 0 ? "— بدون هيكل —" : "— No Structure —", Tag = "0" });
            try
            {
                string nm = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nm}, aname) AS sname
                    FROM salary_structure
                    WHERE   is_active=1
                    ORDER BY {nm}");
                foreach (DataRow row in dt.Rows)
                    cmbStructure.Items.Add(new ComboBoxItem
                    {
                        Content = row["sname"]?.ToString() ?? "",
                        Tag     = row["code"].ToString()
                    });
            }
            catch { }
            cmbStructure.SelectedIndex = 0;
        }

        private void LoadBanks()
        {
            cmbBank.Items.Add(new ComboBoxItem { Content = _language == 0 ? "— بدون بنك —" : "— No Bank —", Tag = "0" });
            try
            {
                string nm = _language == 0 ? "aname" : "ename";
                // ORDER BY is_default DESC puts banks flagged as default ahead of the rest, and
                // each group is sorted by name.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nm}, aname) AS bname
                    FROM bank_accounts
                    WHERE   is_active=1
                    ORDER BY is_default DESC, {nm}");
                foreach (DataRow row in dt.Rows)
                    cmbBank.Items.Add(new ComboBoxItem
                    {
                        Content = row["bname"]?.ToString() ?? "",
                        Tag     = row["code"].ToString()
                    });
            }
            catch { }
            // Index 1 is the first real bank, which is a default one whenever a default exists;
            // with no rows or a failed query, the "0" placeholder stays selected.
            cmbBank.SelectedIndex = cmbBank.Items.Count > 1 ? 1 : 0; // default bank
        }

        /// <summary>
        /// The tags are the fixed codes stored in payment_method; BankTransfer is preselected and
        /// is also the value Save falls back to when nothing is selected.
        /// </summary>
        private void LoadPaymentMethods()
        {
            cmbPaymentMethod.Items.Add(new ComboBoxItem
            {
                Content  = _language == 0 ? "تحويل بنكي" : "Bank Transfer",
                Tag      = "BankTransfer",
                IsSelected = true
            });
            cmbPaymentMethod.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "نقداً" : "Cash",
                Tag     = "Cash"
            });
            cmbPaymentMethod.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "شيك" : "Cheque",
                Tag     = "Cheque"
            });
        }

        /// <summary>
        /// Fills the form from one salary row of _editId. Rows whose is_current is 1 or null sort
        /// first, then the newest effective date, so the current row wins and the latest older row
        /// is the fallback. Errors are swallowed, leaving whatever fields were already filled.
        /// </summary>
        private void LoadEditData()
        {
            try
            {
                // Load the current (or latest) salary row of this employee; its
                // effective date identifies the row that Save updates.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_id, effective_date, salary_structure_id,
                        basic_salary, housing_allowance, transport_allowance,
                        phone_allowance, other_allowance, total_salary,
                        currency_code, payment_method, bank_id, bank_account_no, iban,
                        is_current, notes
                    FROM employee_salaries WHERE emp_id='{Esc(_editId)}'
                    ORDER BY CASE WHEN ISNULL(is_current,1)=1 THEN 0 ELSE 1 END, effective_date DESC");
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    _selectedEmpId = row["emp_id"]?.ToString() ?? "";
                    // Falls back to the raw code when the employee is inactive or absent, since
                    // _empNames holds only active employees.
                    txtEmployee.Text = _empNames.TryGetValue(_selectedEmpId, out var nm) ? nm : _selectedEmpId;
                    // The employee is locked because the edit UPDATE is keyed on _editId and
                    // _editDate, not on the picker values.
                    brdEmployee.IsEnabled = false;      // employee is locked
                    if (row["effective_date"] != DBNull.Value)
                    {
                        dpEffectiveDate.SelectedDate = Convert.ToDateTime(row["effective_date"]);
                        _editDate = Convert.ToDateTime(row["effective_date"]).ToString("yyyy-MM-dd");
                    }
                    dpEffectiveDate.IsEnabled = false;  // can't change effective date in edit mode

                    // A DBNull column turns into an empty string rather than null, so no tag
                    // matches and the combo keeps its earlier choice: the placeholder for
                    // structure, the default bank for banks.
                    SelectByTag(cmbStructure, row["salary_structure_id"]?.ToString() ?? "0");
                    // N2 formats 12500 as 12,500.00 under comma grouping; CalcTotal and Save
                    // remove the commas again before parsing.
                    txtBasicSalary.Text    = row["basic_salary"] != DBNull.Value
                        ? Convert.ToDecimal(row["basic_salary"]).ToString("N2") : "";
                    txtHousingAllow.Text   = row["housing_allowance"] != DBNull.Value
                        ? Convert.ToDecimal(row["housing_allowance"]).ToString("N2") : "";
                    txtTransportAllow.Text = row["transport_allowance"] != DBNull.Value
                        ? Convert.ToDecimal(row["transport_allowance"]).ToString("N2") : "";
                    txtPhoneAllow.Text     = row["phone_allowance"] != DBNull.Value
                        ? Convert.ToDecimal(row["phone_allowance"]).ToString("N2") : "";
                    txtOtherAllow.Text     = row["other_allowance"] != DBNull.Value
                        ? Convert.ToDecimal(row["other_allowance"]).ToString("N2") : "";
                    SelectByTag(cmbPaymentMethod, row["payment_method"]?.ToString() ?? "BankTransfer");
                    SelectByTag(cmbBank, row["bank_id"]?.ToString() ?? "0");
                    txtBankAccountNo.Text = row["bank_account_no"]?.ToString() ?? "";
                    txtIban.Text          = row["iban"]?.ToString() ?? "";
                    txtNotes.Text         = row["notes"]?.ToString() ?? "";
                    // Recomputes the two total boxes from the amounts just loaded.
                    CalcTotal();
                }
            }
            catch { }
        }

        /// <summary>
        /// Selects the first item whose Tag text equals tag; when none matches, the selection is
        /// left unchanged.
        /// </summary>
        private void SelectByTag(ComboBox cmb, string tag)
        {
            foreach (ComboBoxItem item in cmb.Items)
                if (item.Tag?.ToString() == tag) { cmb.SelectedItem = item; break; }
        }

        // Doubles single quotes so a value can sit inside an SQL string literal
        private static string Esc(string value) => (value ?? "").Replace("'", "''");

        /// <summary>
        /// Text box handler that recalculates the totals on every edit of an amount.
        /// </summary>
        private void Calc_Changed(object s, TextChangedEventArgs e) => CalcTotal();

        /// <summary>
        /// Removes grouping commas, parses each box and treats unparsable text as zero. Example:
        /// basic 5,000, housing 1,500 and transport 500 show 2,000.00 in allowances and 7,000.00 in
        /// total.
        /// </summary>
        private void CalcTotal()
        {
            decimal.TryParse(txtBasicSalary.Text?.Replace(",", ""), out decimal basic);
            decimal.TryParse(txtHousingAllow.Text?.Replace(",", ""), out decimal housing);
            decimal.TryParse(txtTransportAllow.Text?.Replace(",", ""), out decimal trans);
            decimal.TryParse(txtPhoneAllow.Text?.Replace(",", ""), out decimal phone);
            decimal.TryParse(txtOtherAllow.Text?.Replace(",", ""), out decimal other);
            decimal totalAllow = housing + trans + phone + other;
            txtTotalAllow.Text = totalAllow.ToString("N2");
            txtTotalSalary.Text = (basic + totalAllow).ToString("N2");
        }

        /// <summary>
        /// Checks the payroll add or edit permission, validates the employee and the date, and
        /// reads every field. It then runs either the edit UPDATE or the add path; any exception
        /// shows its message and the window stays open.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            if ((_editId == "" ? !PermissionGate.CanAdd("payroll") : !PermissionGate.CanEdit("payroll")))
            {
                Tools.msgs.Show(_language == 0
                    ? "❌ ليس لديك صلاحية"
                    : "❌ You don't have permission");
                return;
            }
            try
            {
                // Employee comes from the search selection
                string empId = _selectedEmpId;
                if (string.IsNullOrEmpty(empId))
                {
                    Tools.msgs.Show(_language == 0 ? "يرجى اختيار الموظف" : "Select employee");
                    return;
                }
                if (dpEffectiveDate.SelectedDate == null)
                {
                    Tools.msgs.Show(_language == 0 ? "يرجى تحديد تاريخ السريان" : "Select effective date");
                    return;
                }

                // The yyyy-MM-dd form equals the CONVERT(VARCHAR(10), ..., 120) text used in the
                // WHERE clauses, so rows are matched by day alone.
                string effDate   = dpEffectiveDate.SelectedDate.Value.ToString("yyyy-MM-dd");
                int    structId  = 0;
                // A missing or non-numeric tag leaves structId at 0, the same value the
                // placeholder gives; bankId below follows the same rule.
                if ((cmbStructure.SelectedItem as ComboBoxItem)?.Tag is string sv)
                    int.TryParse(sv, out structId);
                int bankId = 0;
                if ((cmbBank.SelectedItem as ComboBoxItem)?.Tag is string bv)
                    int.TryParse(bv, out bankId);
                string payMeth = (cmbPaymentMethod.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "BankTransfer";
                string bankAcc = txtBankAccountNo.Text?.Trim() ?? "";
                string iban    = txtIban.Text?.Trim() ?? "";
                string notes   = txtNotes.Text?.Trim() ?? "";

                // The amounts are parsed again here instead of being read from the total boxes, so
                // total uses the same rule CalcTotal shows.
                decimal.TryParse(txtBasicSalary.Text?.Replace(",",""), out decimal basic);
                decimal.TryParse(txtHousingAllow.Text?.Replace(",",""), out decimal housing);
                decimal.TryParse(txtTransportAllow.Text?.Replace(",",""), out decimal trans);
                decimal.TryParse(txtPhoneAllow.Text?.Replace(",",""), out decimal phone);
                decimal.TryParse(txtOtherAllow.Text?.Replace(",",""), out decimal other);
                decimal total = basic + housing + trans + phone + other;

                // In edit mode the date picker is locked, so the date written back matches the
                // loaded one. Amounts go through InvariantCulture so their SQL literals always use
                // a period as the decimal point.
                if (_editId != "")
                {
                    // Update the loaded row, matched by its original effective date
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE employee_salaries SET
                        effective_date='{effDate}',
                        salary_structure_id={structId},
                        basic_salary={basic.ToString(CultureInfo.InvariantCulture)}, housing_allowance={housing.ToString(CultureInfo.InvariantCulture)},
                        transport_allowance={trans.ToString(CultureInfo.InvariantCulture)}, phone_allowance={phone.ToString(CultureInfo.InvariantCulture)},
                        other_allowance={other.ToString(CultureInfo.InvariantCulture)}, total_salary={total.ToString(CultureInfo.InvariantCulture)},
                        payment_method=N'{Esc(payMeth)}', bank_id={bankId},
                        bank_account_no=N'{Esc(bankAcc)}', iban=N'{Esc(iban)}',
                        notes=N'{Esc(notes)}',
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE emp_id='{Esc(_editId)}' AND CONVERT(VARCHAR(10), effective_date, 120) = '{Esc(_editDate)}'");

                    // The sync record carries the original date, or the picked date when none was
                    // loaded, and is passed as both arguments of TrackUpdate with id 0.
                    if (_syncService != null)
                    {
                        var upd = new { emp_id = _editId,
                                        effective_date = _editDate.Length > 0 ? _editDate : effDate,
                                        salary_structure_id = structId,
                                        basic_salary = basic, housing_allowance = housing,
                                        transport_allowance = trans, phone_allowance = phone,
                                        other_allowance = other, total_salary = total,
                                        payment_method = payMeth, bank_id = bankId,
                                        bank_account_no = bankAcc, iban = iban,
                                        notes = notes };
                        _syncService.TrackUpdate("employee_salaries", 0, upd, upd);
                    }
                }
                else
                {
                    // Duplicate check: no second salary for the SAME effective date
                    int dupCount = DatabaseHelper.ExecuteScalar<int>(
                        $"SELECT COUNT(*) FROM employee_salaries WHERE emp_id=N'{Esc(empId)}' AND CONVERT(VARCHAR(10), effective_date, 120) = '{effDate}'");
                    // Any existing row for this employee on the same day stops the add before any
                    // row is changed.
                    if (dupCount > 0)
                    {
                        Tools.msgs.Show(_language == 0
                            ? "يوجد راتب لهذا الموظف بنفس تاريخ السريان — عدّله بدل الإضافة"
                            : "This employee already has a salary on this effective date — edit it instead");
                        return;
                    }

                    // Demote the current salary rows (with the insert below, in one transaction); their dates are kept for sync
                    var oldCurrent = DatabaseHelper.ExecuteQuery($@"SELECT CONVERT(VARCHAR(10), effective_date, 120) AS d FROM employee_salaries WHERE emp_id=N'{Esc(empId)}' AND ISNULL(is_current,1)=1");
                    // The demote statement is only built here; oldCurrent is read first so the
                    // demoted dates can be reported to sync afterwards. The INSERT leaves
                    // is_current out, and a null counts as current wherever ISNULL(is_current,1)
                    // is used.
                    string demoteSql =
                        $"UPDATE employee_salaries SET is_current=0 WHERE emp_id=N'{Esc(empId)}' AND ISNULL(is_current,1)=1";

                    // Currency: the default one, never empty
                    string addCurrency = "QAR";
                    // A failing query or a null result keeps the fallback code; the check after
                    // the try also replaces a blank code.
                    try
                    {
                        string cur = DatabaseHelper.ExecuteScalar<string>(
                            "SELECT TOP 1 currency_code FROM currencies WHERE is_default=1");
                        addCurrency = cur ?? "QAR";
                    }
                    catch { }
                    if (string.IsNullOrWhiteSpace(addCurrency)) addCurrency = "QAR";

                    // company_id, created_by and Iding come from App values, and created_date
                    // comes from the database server through GETDATE().
                    DatabaseHelper.ExecuteTransaction(demoteSql, $@"INSERT INTO employee_salaries
                        (emp_id, effective_date, salary_structure_id,
                         basic_salary, housing_allowance, transport_allowance,
                         phone_allowance, other_allowance, total_salary,
                         currency_code, payment_method, bank_id, bank_account_no, iban,
                         notes, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{Esc(empId)}', '{effDate}', {structId},
                        {basic.ToString(CultureInfo.InvariantCulture)}, {housing.ToString(CultureInfo.InvariantCulture)}, {trans.ToString(CultureInfo.InvariantCulture)}, {phone.ToString(CultureInfo.InvariantCulture)}, {other.ToString(CultureInfo.InvariantCulture)}, {total.ToString(CultureInfo.InvariantCulture)},
                        N'{Esc(addCurrency)}', N'{Esc(payMeth)}', {bankId}, N'{Esc(bankAcc)}', N'{Esc(iban)}',
                        N'{Esc(notes)}', {App.CompanyId}, {App.UserCode}, GETDATE(),
                        {App.UserCode}, N'{Environment.MachineName}')");
                    // Each demoted row is reported by employee and original date with is_current
                    // false.
                    if (_syncService != null)
                        foreach (DataRow rDem in oldCurrent.Rows)
                            _syncService.TrackUpdate("employee_salaries", 0,
                                new { emp_id = empId, effective_date = rDem["d"]?.ToString() ?? "", is_current = false },
                                new { emp_id = empId, effective_date = rDem["d"]?.ToString() ?? "", is_current = false });

                    // The new row's id is read as the highest Id in the table after the insert.
                    int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT MAX(Id) FROM employee_salaries");
                    if (_syncService != null)
                        _syncService.TrackInsert("employee_salaries", newId,
                            new { emp_id = empId, effective_date = effDate,
                                  salary_structure_id = structId,
                                  basic_salary = basic, housing_allowance = housing,
                                  transport_allowance = trans, phone_allowance = phone,
                                  other_allowance = other, total_salary = total,
                                  currency_code = addCurrency, is_current = true,
                                  payment_method = payMeth, bank_id = bankId,
                                  bank_account_no = bankAcc, iban = iban,
                                  notes = notes });
                }

                // A true DialogResult tells the caller of ShowDialog that a row was written.
                DialogResult = true;
                Close();
            }
            catch (Exception ex) { Tools.msgs.Show(ex.Message); }
        }

        /// <summary>
        /// Cancel reports false to the caller and writes nothing.
        /// </summary>
        private void BtnCancel_Click(object s, RoutedEventArgs e) { DialogResult = false; Close(); }

        /// <summary>
        /// Switches the five brush resources between a dark and a light palette and passes the mode
        /// on to the search control. The constructor only records App.IsDarkMode, so the brushes
        /// change only when this method is called.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            this._isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                this.Resources["WindowBackgroundBrush"] = (SolidColorBrush)TB("#1E293B");
                this.Resources["LabelBrush"]            = (SolidColorBrush)TB("#94A3B8");
                this.Resources["ValueBrush"]            = (SolidColorBrush)TB("#E2E8F0");
                this.Resources["InputBg"]               = (SolidColorBrush)TB("#334155");
                this.Resources["InputBorder"]           = (SolidColorBrush)TB("#475569");
            }
            else
            {
                this.Resources["WindowBackgroundBrush"] = (SolidColorBrush)TB("#FFFFFF");
                this.Resources["LabelBrush"]            = (SolidColorBrush)TB("#64748B");
                this.Resources["ValueBrush"]            = (SolidColorBrush)TB("#1E293B");
                this.Resources["InputBg"]               = (SolidColorBrush)TB("#F8FAFC");
                this.Resources["InputBorder"]           = (SolidColorBrush)TB("#E2E8F0");
            }
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Parses a hex colour string into a new brush; a string the converter can't read throws.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every label and button text for the chosen language; the title depends on _editId,
        /// and the employee placeholder is written only while no employee is selected, so a chosen
        /// name is never overwritten.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                txtTitle.Text              = _editId != "" ? "✏️ تعديل راتب الموظف" : "➕ إضافة راتب موظف";
                lblEmployee.Text           = "👤 الموظف *";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblEffectiveDate.Text      = "📅 تاريخ السريان *";
                lblStructure.Text          = "🏗️ هيكل الراتب";
                lblBasic.Text              = "💰 الراتب الأساسي";
                lblHousing.Text            = "🏠 بدل السكن";
                lblTransport.Text          = "🚗 بدل النقل";
                lblPhone.Text              = "📱 بدل الهاتف";
                lblOther.Text              = "📦 بدلات أخرى";
                lblTotalAllow.Text         = "📊 إجمالي البدلات";
                lblTotalSalary.Text        = "✅ إجمالي الراتب";
                lblPaymentMethod.Text      = "💳 طريقة الدفع";
                lblBank.Text               = "🏦 البنك";
                lblBankAccountNo.Text      = "🔢 رقم الحساب";
                lblIban.Text               = "🌐 IBAN";
                lblNotes.Text              = "📝 ملاحظات";
                btnSave.Content            = "💾 حفظ";
                btnCancel2.Content         = "إلغاء";
            }
            else
            {
                txtTitle.Text              = _editId != "" ? "✏️ Edit Employee Salary" : "➕ Add Employee Salary";
                lblEmployee.Text           = "👤 Employee *";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblEffectiveDate.Text      = "📅 Effective Date *";
                lblStructure.Text          = "🏗️ Salary Structure";
                lblBasic.Text              = "💰 Basic Salary";
                lblHousing.Text            = "🏠 Housing";
                lblTransport.Text          = "🚗 Transport";
                lblPhone.Text              = "📱 Phone";
                lblOther.Text              = "📦 Other Allow.";
                lblTotalAllow.Text         = "📊 Total Allowances";
                lblTotalSalary.Text        = "✅ Total Salary";
                lblPaymentMethod.Text      = "💳 Payment Method";
                lblBank.Text               = "🏦 Bank";
                lblBankAccountNo.Text      = "🔢 Account No";
                lblIban.Text               = "🌐 IBAN";
                lblNotes.Text              = "📝 Notes";
                btnSave.Content            = "💾 Save";
                btnCancel2.Content         = "Cancel";
            }
        }
    }
}
