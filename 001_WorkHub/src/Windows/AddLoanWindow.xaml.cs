/*
 * Shows a dialog that creates a new employee loan, or edits an existing one identified by its loan
 * code, and writes it to the loans table. When a sync service could be built from the connection
 * string, the change is also recorded through it. The constructor sets the language and layout
 * direction, fills the employee picker and the loan-type list, and then loads the stored loan when
 * an edit code is given. The amount and installment fields drive an automatic monthly amount and
 * end date. Saving checks permission and input, runs an UPDATE or INSERT built from the form, and
 * closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Windows
{
    public partial class AddLoanWindow : Window
    {
        /// <summary>
        /// A value of 0 selects Arabic text and right-to-left layout; any other value selects
        /// English.
        /// </summary>
        private int _language;
        /// <summary>
        /// An empty string means add mode; any other value is the loan_code of the row being
        /// edited, and every mode check compares against "".
        /// </summary>
        private string _editId;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// CalcInstallment returns at once while this is false, so TextChanged events raised inside
        /// InitializeComponent do not recalculate.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Holds the chosen employee's emp_code; empty means none is chosen, and saving is refused
        /// in that case.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps each emp_code to its "code - name" display text so LoadEditData can show the stored
        /// employee the same way the picker does.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new Dictionary<string, string>();

        public AddLoanWindow(int language, string editId)
        {
            InitializeComponent();
            _language = language;
            _loaded = true;
            _editId = editId;
            _isDarkMode = App.IsDarkMode;
            // Any failure here is swallowed, which leaves _syncService null, so saves then skip
            // change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // تاريخ البداية الافتراضي اليوم
            dpStartDate.SelectedDate = DateTime.Today;

            ApplyLanguage();
            // Employees and loan types must be filled before LoadEditData, which looks up the
            // display name in _empNames and selects the loan type by its Tag.
            LoadEmployees();
            LoadLoanTypes();

            if (_editId != "")
                LoadEditData();

            // The permission gate runs only after the window has loaded, for the payroll module,
            // and is told whether this is an edit.
            Loaded += (s, e) => Services.PermissionGate.ApplyToForm(this, "payroll", _editId != "");
        }

        private void LoadEmployees()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear(); _empNames.Clear();
                // The name column follows the language, and ISNULL falls back to the Arabic name
                // when the English one is missing.
                string nc = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_code, emp_code, ISNULL({nc}, full_name_ar) AS ename
                    FROM employees WHERE   is_active=1
                    ORDER BY {nc}");
                // Only active employees are listed; for example, code E01 with name N is added as
                // "E01 - N" with E01 as its code.
                foreach (DataRow r in dt.Rows)
                {
                    var empCode = r["emp_code"]?.ToString() ?? "";
                    var display = $"{empCode} - {r["ename"]}";
                    _empNames[empCode] = display;
                    searchEmployee.AddItem(display, empCode);
                }
            }
            catch { }
        }

        // ── اختيار موظف ──
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }
        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            // An empty code puts the placeholder text back instead of a name.
            _selectedEmpId = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId) ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —") : e.Name;
            popupEmployee.IsOpen = false;
        }
        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        private void LoadLoanTypes()
        {
            // Tag holds the value stored in loan_type, while Content is only display text;
            // Personal is preselected for new loans.
            cmbLoanType.Items.Add(new ComboBoxItem { Content = _language == 0 ? "قرض شخصي" : "Personal Loan", Tag = "Personal", IsSelected = true });
            cmbLoanType.Items.Add(new ComboBoxItem { Content = _language == 0 ? "قرض سيارة" : "Car Loan", Tag = "Car" });
            cmbLoanType.Items.Add(new ComboBoxItem { Content = _language == 0 ? "قرض سكني" : "Housing Loan", Tag = "Housing" });
            cmbLoanType.Items.Add(new ComboBoxItem { Content = _language == 0 ? "قرض تعليمي" : "Education Loan", Tag = "Education" });
            cmbLoanType.Items.Add(new ComboBoxItem { Content = _language == 0 ? "أخرى" : "Other", Tag = "Other" });
        }

        // ── تحميل بيانات التعديل ──
        private void LoadEditData()
        {
            // On failure the message is shown and the window closes as soon as it loads, because
            // this runs inside the constructor before the window is shown.
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_id, loan_type, loan_amount, installments,
                        interest_rate, start_date, end_date, notes
                    FROM loans WHERE loan_code='{Q(_editId)}'");
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    _selectedEmpId = r["emp_id"]?.ToString() ?? "";
                    // An employee who is missing from the active list is shown by the raw code
                    // alone.
                    txtEmployee.Text = _empNames.TryGetValue(_selectedEmpId, out var _en) ? _en : _selectedEmpId;
                    // The employee of an existing loan cannot be changed.
                    brdEmployee.IsEnabled = false;
                    // A null loan_type falls back to Personal; a tag with no matching item leaves
                    // the current selection in place.
                    SelectByTag(cmbLoanType, r["loan_type"]?.ToString() ?? "Personal");
                    txtLoanAmount.Text = r["loan_amount"] != DBNull.Value ? Convert.ToDecimal(r["loan_amount"]).ToString("N2") : "";
                    // When installments is null, the field defaults to 12.
                    txtInstallments.Text = r["installments"] != DBNull.Value ? Convert.ToInt32(r["installments"]).ToString() : "12";
                    dpStartDate.SelectedDate = r["start_date"] != DBNull.Value ? Convert.ToDateTime(r["start_date"]) : DateTime.Today;
                    if (r["end_date"] != DBNull.Value)
                        dpEndDate.Text = Convert.ToDateTime(r["end_date"]).ToString();
                    txtNotes.Text = r["notes"]?.ToString() ?? "";
                    // Recalculation overwrites the monthly amount and, when a start date is set,
                    // replaces the stored end date with start plus installments.
                    CalcInstallment();
                }
            }
            catch (Exception ex) { Tools.msgs.Show(ex.Message); Loaded += (s, e) => Close(); }
        }

        private void SelectByTag(ComboBox cmb, string tag)
        {
            // The first item whose Tag matches wins.
            foreach (ComboBoxItem item in cmb.Items)
                if (item.Tag?.ToString() == tag) { cmb.SelectedItem = item; return; }
        }

        // ── حساب تلقائي ──
        private void Calc_Changed(object s, TextChangedEventArgs e) => CalcInstallment();

        private void CalcInstallment()
        {
            if (!_loaded) return;
            // Thousand separators are stripped so "1,200.00" parses; text that fails to parse
            // leaves the amount at 0.
            decimal.TryParse(txtLoanAmount.Text?.Replace(",", ""), out decimal amount);
            int.TryParse(txtInstallments.Text, out int months);
            // A missing, zero or negative installment count becomes 1, so the division below never
            // divides by zero.
            if (months < 1) months = 1;

            // For example, 12000 over 12 months gives 1000, shown as "1,000.00" in the current
            // culture's N2 format.
            decimal monthly = months > 0 ? amount / months : 0;
            txtInstallmentAmount.Text = monthly.ToString("N2");

            // The end date is the start date plus the number of months; AddMonths clamps to month
            // end, so a start on the 31st plus one month lands on the last day of a shorter month.
            if (dpStartDate.SelectedDate.HasValue && months > 0)
                dpEndDate.Text = dpStartDate.SelectedDate.Value.AddMonths(months).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        // ── حفظ ──
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Adding needs CanAdd and editing needs CanEdit for payroll; without the matching
            // right nothing is written.
            if (_editId == "" ? !PermissionGate.CanAdd("payroll") : !PermissionGate.CanEdit("payroll"))
            {
                Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            try
            {
                string empId = _selectedEmpId;
                if (empId == "")
                { Tools.msgs.Show(_language == 0 ? "يرجى اختيار الموظف" : "Select employee"); return; }

                decimal.TryParse(txtLoanAmount.Text?.Replace(",", ""), out decimal amount);
                if (amount <= 0)
                { Tools.msgs.Show(_language == 0 ? "يرجى إدخال مبلغ القرض" : "Enter loan amount"); return; }

                int.TryParse(txtInstallments.Text, out int months);
                if (months < 1) months = 1;
                // The monthly amount is saved unrounded; only the display uses N2.
                decimal monthly = amount / months;

                var loanType = (cmbLoanType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Personal";
                var startDate = (dpStartDate.SelectedDate ?? DateTime.Today).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                // endVal is either the SQL literal NULL or the picker's text wrapped in quotes,
                // ready to insert into the statement.
                var endVal = string.IsNullOrEmpty(dpEndDate.Text) ? "NULL" : $"'{dpEndDate.Text}'";
                var notes = txtNotes.Text?.Trim() ?? "";
                // The new loan code is "LN-" plus the local time to the second, so two inserts
                // within the same second produce the same code.
                string parsedDate = $"LN-{DateTime.Now:yyyyMMddHHmmss}";

                if (_editId != "")
                {
                    int curPaid = 0;
                    // If the paid count cannot be read, it is treated as 0.
                    try { curPaid = DatabaseHelper.ExecuteScalar<int>($"SELECT ISNULL(paid_installments,0) FROM loans WHERE loan_code='{Q(_editId)}'"); } catch { }
                    // المتبقي = الكلي − (المدفوع × القسط)
                    decimal newRemaining = Math.Max(0, amount - curPaid * monthly);
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE loans SET
                        loan_type=N'{Q(loanType)}', loan_amount={amount.ToString(CultureInfo.InvariantCulture)},
                        installment_amount={monthly.ToString(CultureInfo.InvariantCulture)}, installments={months},
                        total_repayment={amount.ToString(CultureInfo.InvariantCulture)}, remaining_amount={newRemaining.ToString(CultureInfo.InvariantCulture)},
                        start_date='{startDate}', end_date={endVal},
                        notes=N'{Q(notes)}',
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE loan_code='{Q(_editId)}'");

                    if (_syncService != null)
                    {
                        var loanData = new { code = _editId, empId, loanType, amount, installmentAmt = monthly, months, totalRepayment = amount, remaining = newRemaining, startDate, endDate = CleanStr(endVal), notes };
                        // The same object is passed as both the old and the new data.
                        _syncService.TrackUpdate("loans", 0, loanData, loanData);
                    }
                }
                else
                {
                    // A new loan starts with interest 0, no paid installments, the full amount
                    // remaining, and the status Pending.
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO loans
                        (loan_code, emp_id, loan_type, loan_amount,
                         interest_rate, total_repayment, installments,
                         installment_amount, paid_installments, remaining_amount,
                         start_date, end_date, status, notes,
                         company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{parsedDate}', '{Q(empId)}', N'{Q(loanType)}', {amount.ToString(CultureInfo.InvariantCulture)},
                        0, {amount.ToString(CultureInfo.InvariantCulture)}, {months}, {monthly.ToString(CultureInfo.InvariantCulture)}, 0, {amount.ToString(CultureInfo.InvariantCulture)},
                        '{startDate}', {endVal}, N'Pending', N'{Q(notes)}',
                        {App.CompanyId}, {App.UserCode}, GETDATE(),
                        {App.UserCode}, N'{Environment.MachineName}')");

                    var newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM loans");

                    if (_syncService != null)
                    {
                        var loanData = new { code = parsedDate, empId, loanType, amount, paidAmount = 0, remaining = amount, months, monthly, paidMonths = 0, totalRepayment = amount, startDate, endDate = CleanStr(endVal), status = "Pending", notes };
                        _syncService.TrackInsert("loans", 0, loanData);
                    }
                }

                // Setting DialogResult to true tells the code that opened this dialog that the
                // save succeeded.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Tools.msgs.Show(ex.Message);
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a SQL string literal; null
        /// becomes empty.
        /// </summary>
        private static string Q(string val) => (val ?? "").Replace("'", "''");

        private static string CleanStr(string val)
        {
            // Turns endVal back into plain text for the sync payload: "NULL" becomes empty, and
            // the quoted date loses its quotes.
            if (string.IsNullOrEmpty(val) || val == "NULL") return "";
            return val.Replace("N'", "").Replace("'", "").Trim();
        }

        private void BtnCancel_Click(object s, RoutedEventArgs e)
        {
            // A false DialogResult reports that nothing was saved.
            DialogResult = false;
            Close();
        }

        // ══════════════════════════════════════
        //  الثيم
        // ══════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            // Each theme overwrites the same five brush keys in the window's resources.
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

            // The null check lets this run even when the search control has not been created yet.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new solid brush.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // The title depends on whether the window is adding or editing a loan.
                txtTitle.Text = _editId != "" ? "✏️ تعديل القرض" : "🏦 إضافة قرض";
                lblEmployee.Text = "👤 الموظف *";
                lblLoanType.Text = "📋 نوع القرض";
                // The placeholder is set only when no employee is chosen; in the constructor this
                // runs before LoadEditData, which then replaces it.
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblLoanAmount.Text = "💰 مبلغ القرض *";
                lblInstallments.Text = "🔢 عدد الأقساط";
                lblInstAmt.Text = "📊 مبلغ القسط الشهري (تلقائي)";
                lblStartDate.Text = "📅 تاريخ البداية";
                lblEndDate.Text = "📅 تاريخ النهاية (تلقائي)";
                lblNotes.Text = "📝 ملاحظات";
                btnSave.Content = "💾 حفظ";
                btnCancel2.Content = "إلغاء";
            }
            else
            {
                txtTitle.Text = _editId != "" ? "✏️ Edit Loan" : "🏦 Add Loan";
                lblEmployee.Text = "👤 Employee *";
                lblLoanType.Text = "📋 Loan Type";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblLoanAmount.Text = "💰 Loan Amount *";
                lblInstallments.Text = "🔢 Installments";
                lblInstAmt.Text = "📊 Monthly Installment (auto)";
                lblStartDate.Text = "📅 Start Date";
                lblEndDate.Text = "📅 End Date (auto)";
                lblNotes.Text = "📝 Notes";
                btnSave.Content = "💾 Save";
                btnCancel2.Content = "Cancel";
            }
        }
    }
}
