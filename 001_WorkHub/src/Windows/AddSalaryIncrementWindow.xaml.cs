/*
 * A WPF dialog that records a salary increment for one active employee, either inserting a new
 * salary_increments row or updating the row whose increment code it was given. The constructor
 * fills the method and type lists, applies the language, loads the employee picker and, in edit
 * mode, fills the form from the stored row. Picking an employee reads that employee's current
 * basic salary, and CalcNew refreshes the displayed new salary whenever the method or value
 * changes. BtnSave_Click recomputes amount, percentage and new salary from the text boxes, writes
 * them with SQL built as strings, and reports the change to the sync service when one exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    public partial class AddSalaryIncrementWindow : Window
    {
        /// <summary>
        /// A value of 0 selects Arabic text and right-to-left layout, and any other value selects
        /// English text and left-to-right layout.
        /// </summary>
        private int _language;
        /// <summary>
        /// An empty string means add mode. Otherwise it is the increment_code being edited, and it
        /// decides the title, the permission checked, whether the employee picker is locked, and
        /// whether saving runs an UPDATE or an INSERT.
        /// </summary>
        private string _editId;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// Holds the emp_code of the chosen employee. It stays empty until one is picked or loaded
        /// for editing, and Save refuses to continue while it is empty.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps emp_code to its "code - name" display text so edit mode can show the stored
        /// employee the same way the picker does. LoadEmployees fills it, so it must run before
        /// LoadEditData.
        /// </summary>
        private readonly Dictionary<string, string> _empNames
            = new Dictionary<string, string>();

        public AddSalaryIncrementWindow(int language, string editId)
        {
            InitializeComponent();
            _language = language;
            _editId = editId;
            _isDarkMode = App.IsDarkMode;

            // If creating the sync service throws, the error is swallowed and _syncService stays
            // null. Every save path checks for null before tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            FlowDirection = _language == 0
                ? FlowDirection.RightToLeft
                : FlowDirection.LeftToRight;

            dpEffectiveDate.SelectedDate = DateTime.Today;

            // CalcNew and Save compare the Tag values "Fixed" and "Percentage", not the translated
            // text. Index 0 is fixed and index 1 is percentage, which LoadEditData relies on when
            // it sets SelectedIndex.
            cmbMethod.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "مبلغ ثابت" : "Fixed Amount",
                Tag = "Fixed",
                IsSelected = true
            });
            cmbMethod.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "نسبة مئوية %" : "Percentage %",
                Tag = "Percentage"
            });

            // Order matters here. Employees must be loaded before LoadEditData so _empNames can
            // turn the stored emp_id into display text. ApplyLanguage runs while no employee is
            // selected, so it writes the placeholder that LoadEditData later replaces.
            LoadIncrementTypes();
            ApplyLanguage();
            LoadEmployees();

            if (_editId != "") LoadEditData();

            // Permissions are applied once the window has loaded. The flag passed says whether
            // this is an edit, so the gate can use edit rights instead of add rights.
            Loaded += (s, e) => PermissionGate.ApplyToForm(this, "payroll", _editId != "");
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL string literal. A null
        /// value becomes an empty string.
        /// </summary>
        private static string Esc(string value) => value?.Replace("'", "''") ?? "";

        private void LoadEmployees()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();

                // The name column follows the language. ISNULL falls back to full_name_ar when the
                // English name is null, and only rows with is_active=1 are listed.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT Id, emp_code, ISNULL({nameCol}, full_name_ar) AS ename
                    FROM employees WHERE   is_active=1
                    ORDER BY {nameCol}");

                foreach (DataRow r in dt.Rows)
                {
                    string code = r["emp_code"]?.ToString() ?? "";
                    string name = r["ename"]?.ToString() ?? "";
                    string disp = $"{code} - {name}";
                    // The indexer is used instead of Add, so a repeated emp_code overwrites the
                    // earlier display text rather than throwing.
                    _empNames[code] = disp;
                    searchEmployee.AddItem(disp, code);
                }
            }
            catch { }
        }

        private void EmployeePicker_Click(object sender,
                                           MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender,
                                                  SearchItemSelectedEventArgs e)
        {
            // A null or empty code clears the selection and restores the placeholder.
            // LoadEmployeeSalary then returns at once and leaves the old salary as it was.
            _selectedEmpId = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : e.Name;
            popupEmployee.IsOpen = false;
            LoadEmployeeSalary(_selectedEmpId);
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
            => popupEmployee.IsOpen = false;

        private void LoadIncrementTypes()
        {
            cmbIncrementType.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "سنوية" : "Annual",
                Tag = "Annual",
                IsSelected = true
            });
            cmbIncrementType.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "ترقية" : "Promotion",
                Tag = "Promotion"
            });
            cmbIncrementType.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "أداء" : "Performance",
                Tag = "Performance"
            });
            cmbIncrementType.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "تعديل" : "Adjustment",
                Tag = "Adjustment"
            });
            cmbIncrementType.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "أخرى" : "Other",
                Tag = "Other"
            });
        }

        private void LoadEmployeeSalary(string empCode)
        {
            if (string.IsNullOrEmpty(empCode)) return;
            try
            {
                // Only the employee_salaries row marked is_current=1 is read. With no such row the
                // old salary shows 0.00, so a percentage increment then adds nothing.
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    "SELECT basic_salary FROM employee_salaries WHERE emp_id=N'" +
                    Esc(empCode) + "' AND is_current=1");
                // The N2 format adds group separators such as 4,000.00, which is why CalcNew and
                // Save strip commas before parsing.
                txtOldSalary.Text = dt.Rows.Count > 0
                    ? Convert.ToDecimal(dt.Rows[0]["basic_salary"]).ToString("N2")
                    : "0.00";
                CalcNew();
            }
            catch { txtOldSalary.Text = "0.00"; }
        }

        private void LoadEditData()
        {
            try
            {
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_id, old_basic_salary, increment_amount, increment_pct,
                        new_basic_salary, increment_type, effective_date, reason, ISNULL(reason_en,'') AS reason_en
                    FROM salary_increments WHERE increment_code='{Esc(_editId)}'");

                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    // In edit mode the picker is disabled so the increment stays tied to its
                    // stored employee. If the emp_id is not among the active employees, the raw
                    // code is shown.
                    _selectedEmpId = r["emp_id"]?.ToString() ?? "";
                    txtEmployee.Text = _empNames.TryGetValue(
                        _selectedEmpId, out string dName) ? dName : _selectedEmpId;
                    brdEmployee.IsEnabled = false;

                    // The old salary comes from the stored increment row, not from the employee's
                    // current salary.
                    txtOldSalary.Text = r["old_basic_salary"] != DBNull.Value
                        ? Convert.ToDecimal(r["old_basic_salary"]).ToString("N2")
                        : "0.00";

                    decimal pct = r["increment_pct"] != DBNull.Value
                        ? Convert.ToDecimal(r["increment_pct"])
                        : 0;
                    decimal oldSal = r["old_basic_salary"] != DBNull.Value
                        ? Convert.ToDecimal(r["old_basic_salary"]) : 0;
                    decimal amt = r["increment_amount"] != DBNull.Value
                        ? Convert.ToDecimal(r["increment_amount"]) : 0;
                    // Infers which method was used, since only the amount and percentage are
                    // stored. For example, old 5000 with pct 10 and amount 500 gives 5000*10/100 =
                    // 500, so the form shows Percentage with 10.00. Old 3000 with amount 250 and
                    // pct 8.3333 fails the two-decimal check, so it shows Fixed with 250.00.
                    if (pct > 0 && pct == Math.Round(pct, 2)
                        && Math.Round(oldSal * pct / 100, 2) == Math.Round(amt, 2))
                    {
                        cmbMethod.SelectedIndex = 1;
                        txtValue.Text = pct.ToString("N2");
                    }
                    else
                    {
                        cmbMethod.SelectedIndex = 0;
                        txtValue.Text = r["increment_amount"] != DBNull.Value
                            ? Convert.ToDecimal(r["increment_amount"]).ToString("N2")
                            : "";
                    }

                    // A null increment_type falls back to Annual. A tag with no matching item
                    // leaves the default Annual selection in place.
                    SelectByTag(cmbIncrementType,
                        r["increment_type"]?.ToString() ?? "Annual");
                    dpEffectiveDate.SelectedDate = r["effective_date"] != DBNull.Value
                        ? Convert.ToDateTime(r["effective_date"])
                        : DateTime.Today;
                    txtReason.Text = r["reason"]?.ToString() ?? "";
                    txtReasonEn.Text = r.Table.Columns.Contains("reason_en") ? r["reason_en"]?.ToString() ?? "" : "";
                    // Recomputes the new salary from the old salary and value just restored,
                    // rather than showing the stored new_basic_salary.
                    CalcNew();
                }
            }
            catch { }
        }

        /// <summary>
        /// Selects the first item whose Tag string equals the given tag. With no match, the current
        /// selection is left unchanged.
        /// </summary>
        private void SelectByTag(ComboBox cmb, string tag)
        {
            foreach (ComboBoxItem item in cmb.Items)
                if (item.Tag?.ToString() == tag)
                { cmb.SelectedItem = item; return; }
        }

        private void Method_Changed(object s, SelectionChangedEventArgs e) => CalcNew();
        private void Value_Changed(object s, TextChangedEventArgs e) => CalcNew();

        private void CalcNew()
        {
            // A failed TryParse leaves zero, so an empty or non-numeric value shows the new salary
            // equal to the old one. With old 4,000.00 and value 5, Percentage gives 4000 + 200 =
            // 4,200.00 and Fixed gives 4,005.00.
            decimal.TryParse(txtOldSalary.Text.Replace(",", ""), out decimal old);
            decimal.TryParse(txtValue.Text.Replace(",", ""), out decimal val);
            string method = (cmbMethod.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Fixed";
            decimal newSalary = method == "Percentage"
                ? old + (old * val / 100)
                : old + val;
            txtNewSalary.Text = newSalary.ToString("N2");
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Adding needs CanAdd rights and editing needs CanEdit rights on "payroll". The check
            // is repeated here as well as in the form gate.
            if (_editId == "" ? !PermissionGate.CanAdd("payroll") : !PermissionGate.CanEdit("payroll"))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            try
            {
                string empCode = _selectedEmpId;
                if (empCode == "")
                {
                    msgs.Show(_language == 0
                        ? "يرجى اختيار الموظف" : "Select employee");
                    return;
                }

                // Save parses the text boxes again instead of reading txtNewSalary, so the stored
                // figures follow the same formulas as CalcNew.
                decimal.TryParse(txtOldSalary.Text.Replace(",", ""),
                                  out decimal oldSalary);
                decimal.TryParse(txtValue.Text.Replace(",", ""),
                                  out decimal val);

                // Any value that is zero, negative or unparsable is rejected, because a failed
                // parse yields zero.
                if (val <= 0)
                {
                    msgs.Show(_language == 0
                        ? "يرجى إدخال قيمة الزيادة"
                        : "Enter increment value");
                    return;
                }

                string method = (cmbMethod.SelectedItem as ComboBoxItem)
                                ?.Tag?.ToString() ?? "Fixed";
                decimal incAmount = method == "Percentage"
                    ? oldSalary * val / 100 : val;
                // For Fixed, the percentage is derived from the amount: old 4000 with value 300
                // gives 300/4000*100 = 7.5. When the old salary is zero, the percentage is stored
                // as 0 instead of dividing.
                decimal incPct = method == "Percentage"
                    ? val
                    : oldSalary > 0 ? val / oldSalary * 100 : 0;
                decimal newSalary = oldSalary + incAmount;
                string effDate = dpEffectiveDate.SelectedDate?.ToString("yyyy-MM-dd")
                                 ?? DateTime.Today.ToString("yyyy-MM-dd");
                string reason = txtReason.Text?.Trim() ?? "";
                string reasonEn = txtReasonEn.Text?.Trim() ?? "";
                string incType = (cmbIncrementType.SelectedItem as ComboBoxItem)
                                 ?.Tag?.ToString() ?? "Annual";
                // The new code is built from the current time down to the second, for example
                // INC-yyyyMMddHHmmss.
                string incCode = $"INC-{DateTime.Now:yyyyMMddHHmmss}";

                if (_editId != "")
                {
                    // FormattableString.Invariant formats the decimals with a dot as the separator
                    // whatever the current culture, so they read as valid SQL numbers. The UPDATE
                    // leaves emp_id, increment_code and the creation fields untouched.
                    DatabaseHelper.ExecuteNonQuery(FormattableString.Invariant($@"UPDATE salary_increments SET
                        old_basic_salary={oldSalary}, increment_amount={incAmount},
                        increment_pct={incPct}, new_basic_salary={newSalary},
                        increment_type=N'{incType}',
                        effective_date='{effDate}', reason=N'{Esc(reason)}', reason_en=N'{Esc(reasonEn)}',
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE increment_code='{Esc(_editId)}'"));
                    // An update is reported with record id 0 and the same object for both old and
                    // new values.
                    if (_syncService != null) { var _d = new { _editId, empCode, effDate, oldSalary, newSalary, incAmount, incPct, incType, reason, reasonEn }; _syncService.TrackUpdate("salary_increments", 0, _d, _d); }
                }
                else
                {
                    DatabaseHelper.ExecuteNonQuery(FormattableString.Invariant($@"INSERT INTO salary_increments
                        (increment_code, emp_id, effective_date,
                         old_basic_salary, new_basic_salary, increment_amount, increment_pct,
                         increment_type, reason, reason_en,
                         company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{incCode}', '{Esc(empCode)}', '{effDate}',
                        {oldSalary}, {newSalary}, {incAmount}, {incPct},
                        N'{incType}', N'{Esc(reason)}', N'{Esc(reasonEn)}',
                        {App.CompanyId}, {App.UserCode}, GETDATE(),
                        {App.UserCode}, N'{Environment.MachineName}')"));

                    // The new row's Id is taken as the highest Id in the table after the insert
                    // and is passed to TrackInsert.
                    int id = DatabaseHelper.ExecuteScalar<int>(
                        "SELECT MAX(Id) FROM salary_increments");
                    if (_syncService != null)
                    {
                        // A failure in TrackInsert is swallowed. Errors from the salary query and
                        // TrackUpdate below reach the outer catch, which shows the message and
                        // keeps the dialog open even though the insert has already run.
                        try { var _d = new { incCode, empCode, effDate, oldSalary, newSalary, incAmount, incPct, incType, reason, reasonEn, isDeleted = false }; _syncService.TrackInsert("salary_increments", id, _d); } catch { }
                        // Nothing here changes employee_salaries. The current row is only read and
                        // reported to the sync service alongside the new increment.
                        DataTable _e2 = DatabaseHelper.ExecuteQuery(
                            "SELECT effective_date, basic_salary, total_salary FROM employee_salaries WHERE emp_id=N'" + Esc(empCode) + "' AND is_current=1");
                        if (_e2.Rows.Count > 0) { var _d = new { empCode, eDate = Convert.ToDateTime(_e2.Rows[0]["effective_date"]).ToString("yyyy-MM-dd"), basic = _e2.Rows[0]["basic_salary"], total = _e2.Rows[0]["total_salary"] }; _syncService.TrackUpdate("employee_salaries", 0, _d, _d); }
                    }
                }

                // Setting DialogResult to true makes ShowDialog return true for the caller. Cancel
                // sets it to false.
                DialogResult = true;
                Close();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        private void BtnCancel_Click(object s, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Replaces the five brushes in the window's resources and re-themes the search control.
        /// The constructor only records App.IsDarkMode and does not call this method.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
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
            // The null-conditional skips the search control when it has not been created.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Turns a hex colour string into a new brush. ColorConverter throws when the string is not
        /// a valid colour.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every label for the chosen language. The title depends on edit mode, and the
        /// employee placeholder is written only while nothing is selected, so a chosen name is not
        /// overwritten.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                txtTitle.Text = _editId != "" ? "✏️ تعديل الزيادة" : "📈 إضافة زيادة";
                lblEmployee.Text = "👤 الموظف *";
                lblOldSalary.Text = "💰 الراتب الحالي";
                if (string.IsNullOrEmpty(_selectedEmpId))
                    txtEmployee.Text = "— اختر الموظف —";
                lblMethod.Text = "🔧 طريقة الزيادة";
                lblValue.Text = "📊 القيمة (مبلغ أو نسبة)";
                lblNewSalary.Text = "✅ الراتب الجديد (تلقائي)";
                lblIncrementType.Text = "📋 نوع الزيادة";
                lblEffDate.Text = "📅 تاريخ السريان";
                lblReason.Text = "📝 السبب (اختياري)";
                lblReasonEn.Text = "📝 السبب بالإنجليزي (اختياري)";
                btnSave.Content = "💾 حفظ";
                btnCancel2.Content = "إلغاء";
            }
            else
            {
                txtTitle.Text = _editId != "" ? "✏️ Edit Increment" : "📈 Add Increment";
                lblEmployee.Text = "👤 Employee *";
                lblOldSalary.Text = "💰 Current Salary";
                if (string.IsNullOrEmpty(_selectedEmpId))
                    txtEmployee.Text = "— Select employee —";
                lblMethod.Text = "🔧 Increment Method";
                lblValue.Text = "📊 Value (amount or %)";
                lblNewSalary.Text = "✅ New Salary (auto)";
                lblIncrementType.Text = "📋 Increment Type";
                lblEffDate.Text = "📅 Effective Date";
                lblReason.Text = "📝 Reason (Arabic, optional)";
                lblReasonEn.Text = "📝 Reason (English, optional)";
                btnSave.Content = "💾 Save";
                btnCancel2.Content = "Cancel";
            }
        }
    }
}
