/*
 * Runs a dialog that creates or edits one salary advance row in the salary_advances table. The
 * constructor sets language and text direction, fills the employee search list and the repayment
 * choices, and loads the existing row when an advance code is passed. Picking an employee in the
 * popup search stores that employee's code, and edits to amount or installment count recompute the
 * shown installment amount. Save checks permission and input, runs an UPDATE or INSERT built with
 * quote-doubled strings, reports the same values to the sync service when one exists, and closes
 * with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    public partial class AddSalaryAdvanceWindow : Window
    {
        private int _language;
        private string _editId;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// Stays false until just after InitializeComponent, so a Calc_Changed raised while the
        /// XAML loads returns early in CalcInstallment.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Holds the employee code, not a numeric key; this is what gets written to the emp_id
        /// column.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps employee code to its "code - name" display text so edit mode can show the name for
        /// a stored emp_id.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();

        public AddSalaryAdvanceWindow(int language, string editId)
        {
            InitializeComponent();
            _language = language;
            _loaded = true;
            _editId = editId;
            _isDarkMode = App.IsDarkMode;
            // Any failure here leaves _syncService null, and every later use goes through ?. so
            // saving still works without change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Language 0 shows Arabic text, so the window is laid out right-to-left; any other
            // value is English left-to-right.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            dpRequestDate.SelectedDate = DateTime.Today;
            ApplyLanguage();
            LoadEmployees();
            LoadRepaymentMethods();
            // A non-empty editId is an advance_code and switches to edit mode; this runs after
            // LoadEmployees so _empNames is already filled for the name lookup.
            if (_editId != "") LoadEditData();

            // Applied on Loaded so the permission gate sees the finished form, passing true for
            // edit mode and false for a new request.
            Loaded += (s, e) => Services.PermissionGate.ApplyToForm(this, "payroll", _editId != "");
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL literal, e.g. O'Neil becomes
        /// O''Neil; null becomes an empty string.
        /// </summary>
        private static string Sql(string value) => (value ?? "").Replace("'", "''");

        private void LoadEmployees()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                // Column name comes from a fixed pair of literals; ISNULL falls back to the Arabic
                // name when the English one is null.
                string col = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT Id, emp_code, ISNULL({col}, full_name_ar) AS ename
                    FROM employees WHERE   is_active=1
                    ORDER BY {col}");
                foreach (DataRow row in dt.Rows)
                {
                    string code = row["emp_code"]?.ToString() ?? "";
                    string name = $"{code} - {row["ename"]}";
                    // A repeated emp_code overwrites the dictionary entry, while the search list
                    // still gets both items.
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code);
                }
            }
            catch { }
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        { popupEmployee.IsOpen = true; searchEmployee.Open(); }

        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // An empty code clears the selection and restores the localized placeholder instead of
            // the picked name.
            _selectedEmpId = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —") : e.Name;
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        private void LoadRepaymentMethods()
        {
            // Tag holds the value saved to repayment_method while Content is only the localized
            // label; Salary is preselected as the default.
            cmbRepaymentMethod.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = _language == 0 ? "خصم من الراتب" : "Salary Deduction", Tag = "Salary", IsSelected = true });
            cmbRepaymentMethod.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = _language == 0 ? "نقداً" : "Cash", Tag = "Cash" });
            cmbRepaymentMethod.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = _language == 0 ? "تحويل بنكي" : "Bank Transfer", Tag = "BankTransfer" });
        }

        private void LoadEditData()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_id, amount, request_date, reason,
                        repayment_method, installments, installment_amount, remaining_amount
                    FROM salary_advances WHERE advance_code='{Sql(_editId)}'");
                // With no matching row the form keeps its new-request defaults but stays in edit
                // mode, so a save runs an UPDATE against that code.
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    _selectedEmpId = r["emp_id"]?.ToString() ?? "";
                    // An employee missing from the active list, for example one since deactivated,
                    // is shown by raw code.
                    txtEmployee.Text = _empNames.TryGetValue(_selectedEmpId, out var ename) ? ename : _selectedEmpId;
                    // The employee cannot be changed while editing an existing advance.
                    brdEmployee.IsEnabled = false;
                    // N2 adds group separators in the current culture, e.g. 1500 becomes
                    // "1,500.00"; the parsers strip commas before reading it back.
                    txtAmount.Text = r["amount"] != DBNull.Value ? Convert.ToDecimal(r["amount"]).ToString("N2") : "";
                    dpRequestDate.SelectedDate = r["request_date"] != DBNull.Value ? Convert.ToDateTime(r["request_date"]) : DateTime.Today;
                    txtInstallments.Text = r["installments"] != DBNull.Value ? Convert.ToInt32(r["installments"]).ToString() : "1";
                    SelectByTag(cmbRepaymentMethod, r["repayment_method"]?.ToString() ?? "Salary");
                    txtReason.Text = r["reason"]?.ToString() ?? "";
                    // Called explicitly so the installment amount reflects the loaded values.
                    CalcInstallment();
                }
            }
            catch { }
        }

        /// <summary>
        /// Selects the first item whose Tag matches; with no match the current selection is left as
        /// it was.
        /// </summary>
        private void SelectByTag(System.Windows.Controls.ComboBox cmb, string tag)
        {
            foreach (System.Windows.Controls.ComboBoxItem item in cmb.Items)
                if (item.Tag?.ToString() == tag) { cmb.SelectedItem = item; return; }
        }

        private void Calc_Changed(object s, System.Windows.Controls.TextChangedEventArgs e) => CalcInstallment();

        private void CalcInstallment()
        {
            if (!_loaded) return;
            // A failed parse leaves 0, so blank or invalid text yields 0.00 rather than an error.
            // Example: "1,000" with "3" installments shows 333.33.
            decimal.TryParse(txtAmount.Text?.Replace(",", ""), out decimal amt);
            int.TryParse(txtInstallments.Text, out int n);
            // Blank, zero or negative counts are treated as one installment, which also keeps the
            // division below from dividing by zero.
            if (n < 1) n = 1;
            txtInstallmentAmount.Text = (n > 0 ? (amt / n).ToString("N2") : "0.00");
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Edit mode needs edit rights and new requests need add rights on payroll; without
            // them nothing is saved.
            var _ok = _editId != "" ? Work_Hub.Services.PermissionGate.CanEdit("payroll") : Work_Hub.Services.PermissionGate.CanAdd("payroll"); if (!_ok) { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string empId = _selectedEmpId;
                if (empId == "") { msgs.Show(_language == 0 ? "يرجى اختيار الموظف" : "Select employee"); return; }
                decimal.TryParse(txtAmount.Text?.Replace(",", ""), out decimal amt);
                if (amt <= 0) { msgs.Show(_language == 0 ? "يرجى إدخال المبلغ" : "Enter amount"); return; }
                string method = (cmbRepaymentMethod.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "Salary";

                int.TryParse(txtInstallments.Text, out int installments);
                if (installments < 1) installments = 1;
                // Decimal division is stored unrounded, e.g. 1000 / 3 = 333.333…, while the screen
                // shows the N2 rounded value.
                decimal instAmt = amt / installments;

                // Invariant yyyy-MM-dd keeps the date literal independent of the user's culture.
                string reqDate = (dpRequestDate.SelectedDate ?? DateTime.Today).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                string reason = txtReason.Text?.Trim() ?? "";
                // New advance codes are built from the local time to the second.
                string code = "ADV-" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                if (_editId != "")
                {
                    // FormattableString.Invariant makes the interpolated decimals use a dot
                    // separator in the SQL text. On edit, remaining_amount is reset to the full
                    // amount and Iding and pc_nm record the current user code and machine name.
                    DatabaseHelper.ExecuteNonQuery(FormattableString.Invariant(@$"UPDATE salary_advances SET
                        amount={amt}, request_date='{reqDate}',
                        repayment_method=N'{Sql(method)}',
                        installments={installments}, installment_amount={instAmt},
                        remaining_amount={amt},
                        reason=N'{Sql(reason)}',
                        Iding={App.UserCode}, pc_nm=N'{Sql(Environment.MachineName)}'
                        WHERE advance_code='{Sql(_editId)}'"));
                    // The same object is passed as both the old and new values, with 0 as the
                    // record id.
                    var updated = new { advance_code = _editId, emp_id = empId, amount = amt, request_date = reqDate, repayment_method = method, installments, installment_amount = instAmt, remaining_amount = amt, reason };
                    _syncService?.TrackUpdate("salary_advances", 0, updated, updated);
                }
                else
                {
                    // New rows start with status Pending and are stamped with the company, creator
                    // and server time from GETDATE().
                    DatabaseHelper.ExecuteNonQuery(FormattableString.Invariant(@$"INSERT INTO salary_advances
                        (advance_code, emp_id, request_date, amount, reason,
                         repayment_method, installments, installment_amount, remaining_amount,
                         status, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{code}', '{Sql(empId)}', '{reqDate}', {amt}, N'{Sql(reason)}',
                        N'{Sql(method)}', {installments}, {instAmt}, {amt},
                        N'Pending', {App.CompanyId}, {App.UserCode}, GETDATE(),
                        {App.UserCode}, N'{Sql(Environment.MachineName)}')"));
                    DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM salary_advances");
                    _syncService?.TrackInsert("salary_advances", 0,
                        new { advance_code = code, emp_id = empId, amount = amt, request_date = reqDate, repayment_method = method, installments, installment_amount = instAmt, remaining_amount = amt, reason, status = "Pending" });
                }
                // Reached only when the SQL ran without an exception, so callers can rely on a
                // true DialogResult to mean the change was saved.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // Any database or conversion error is shown to the user and the window stays open
                // with its input intact.
                msgs.Show(ex.Message);
            }
        }

        private void BtnCancel_Click(object s, RoutedEventArgs e)
        { DialogResult = false; Close(); }

        // ==================== THEME ====================
        public void ApplyTheme(bool isDarkMode)
        {
            // Swaps the brushes stored under these resource keys for the chosen mode, then passes
            // the mode on to the search control.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#1E293B");
                Resources["LabelBrush"] = TB("#94A3B8");
                Resources["ValueBrush"] = TB("#E2E8F0");
                Resources["InputBg"] = TB("#334155");
                Resources["InputBorder"] = TB("#475569");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#FFFFFF");
                Resources["LabelBrush"] = TB("#64748B");
                Resources["ValueBrush"] = TB("#1E293B");
                Resources["InputBg"] = TB("#F8FAFC");
                Resources["InputBorder"] = TB("#E2E8F0");
            }
            // Null-conditional so the call is harmless if the search control does not exist yet.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Parses a hex color string into a new brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                txtTitle.Text = _editId != "" ? "✏️ تعديل السلفة" : "💰 طلب سلفة";
                lblEmployee.Text = "👤 الموظف *";
                lblAmount.Text = "💰 المبلغ *";
                // The placeholder is written only when no employee is chosen; in edit mode
                // LoadEditData later replaces it with the stored employee.
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblInstallments.Text = "🔢 عدد الأقساط";
                lblInstallmentAmount.Text = "📊 مبلغ القسط (تلقائي)";
                lblRepaymentMethod.Text = "💳 طريقة السداد";
                lblRequestDate.Text = "📅 تاريخ الطلب";
                lblReason.Text = "📝 السبب";
                btnSave.Content = "💾 حفظ"; btnCancel2.Content = "إلغاء";
            }
            else
            {
                txtTitle.Text = _editId != "" ? "✏️ Edit Advance" : "💰 Request Advance";
                lblEmployee.Text = "👤 Employee *";
                lblAmount.Text = "💰 Amount *";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblInstallments.Text = "🔢 Installments";
                lblInstallmentAmount.Text = "📊 Installment Amount (auto)";
                lblRepaymentMethod.Text = "💳 Repayment Method";
                lblRequestDate.Text = "📅 Request Date";
                lblReason.Text = "📝 Reason";
                btnSave.Content = "💾 Save"; btnCancel2.Content = "Cancel";
            }
        }
    }
}
