/*
 * Shows a dialog that adds a new bonus for an employee or edits an existing one, chosen by whether
 * the edit code is empty. The constructor sets language and layout direction, fills the employee
 * search list and a code-to-name map, adds the bonus types, then loads the stored row in edit
 * mode. LoadEmployees must run before LoadEditData, because the edit load looks up the display
 * name in that map. Saving checks permission, the employee, the amount and the payroll lock. It
 * then runs an UPDATE or an INSERT, reports the change to the sync service when one exists, and
 * closes with a positive dialog result.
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
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    public partial class AddBonusWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic text with right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Empty string means add mode; otherwise it is the bonus_code of the row being edited.
        /// </summary>
        private string _editId;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction throws, so every use below
        /// checks for null first.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// emp_code of the chosen employee; empty means nothing is chosen, and Save rejects that.
        /// </summary>
        private string _selectedEmpId = "";

        /// <summary>
        /// Maps emp_code to the "code - name" text shown in the picker; if a code repeats, the last
        /// row's text wins.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();

        public AddBonusWindow(int language, string editId)
        {
            InitializeComponent();
            _language = language;
            _editId = editId;
            _isDarkMode = App.IsDarkMode;

            // A failure here is swallowed so the window still opens, just without sync tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            FlowDirection = _language == 0
                ? System.Windows.FlowDirection.RightToLeft
                : System.Windows.FlowDirection.LeftToRight;

            // Default bonus date is today.
            dpBonusDate.SelectedDate = DateTime.Today;
            // Default payroll month is the first day of the current month, e.g. any day in March
            // gives 1 March.
            dpPayrollMonth.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

            ApplyLanguage();
            LoadEmployees();
            LoadBonusTypes();

            // Runs after LoadEmployees so the stored employee's display name can be found in
            // _empNames.
            if (_editId != "") LoadEditData();

            // ✅ تطبيق الصلاحيات
            Loaded += (s, e) => PermissionGate.ApplyToForm(this, "payroll", _editId != "");


        }

        // ══════════════════════════════════════════════════════════════
        // 👤 الموظف
        // ══════════════════════════════════════════════════════════════
        private void LoadEmployees()
        {
            // Any query error leaves the picker empty without a message.
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                // Both the control and the map are cleared first, so a repeated call does not add
                // duplicates.
                searchEmployee.Clear();
                _empNames.Clear();

                // The name column follows the language; ISNULL falls back to the Arabic name when
                // the English one is missing, and the list is sorted by the chosen column.
                string nCol = _language == 0 ? "full_name_ar" : "full_name_en";
                DataTable emps = DatabaseHelper.ExecuteQuery($@"
                    SELECT Id, emp_code, ISNULL({nCol}, full_name_ar) AS ename
                    FROM employees WHERE   is_active=1
                    ORDER BY {nCol}");

                foreach (DataRow row in emps.Rows)
                {
                    string code = row["emp_code"]?.ToString() ?? "";
                    string name = $"{code} - {row["ename"]}";
                    _empNames[code] = name;
                    // The display text is shown in the picker and the code is the value returned
                    // on selection.
                    searchEmployee.AddItem(name, code);
                }
            }
            catch { }
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            // The popup must be open before the search control is told to open inside it.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Work_Hub.Controls.SearchItemSelectedEventArgs e)
        {
            // A null code becomes empty, and the box then shows the localized placeholder instead
            // of a name.
            _selectedEmpId = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : e.Name;
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        // ══════════════════════════════════════════════════════════════
        // 🏷️ أنواع المكافآت
        // ══════════════════════════════════════════════════════════════
        private void LoadBonusTypes()
        {
            // Each Tag is the value written to bonus_type while Content is the localized label;
            // Performance is preselected, so a new bonus has a type even if the user never touches
            // the list.
            cmbBonusType.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "🏅 أداء" : "🏅 Performance",
                Tag = "Performance",
                IsSelected = true
            });
            cmbBonusType.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "📅 سنوية" : "📅 Annual",
                Tag = "Annual"
            });
            cmbBonusType.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "📁 مشروع" : "📁 Project",
                Tag = "Project"
            });
            cmbBonusType.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "📦 أخرى" : "📦 Other",
                Tag = "Other"
            });
        }

        private void LoadEditData()
        {
            try
            {
                // Embedded quotes in the code are doubled before it is placed in the SQL literal;
                // if no row matches, the form keeps its defaults.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_id, bonus_type, amount, bonus_date,
                        payroll_month, reason, is_taxable
                    FROM bonuses WHERE bonus_code='{_editId?.Replace("'", "''")}'");

                if (dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];

                    _selectedEmpId = row["emp_id"]?.ToString() ?? "";
                    // If the stored employee is not in the active list, the raw id is shown
                    // instead of a name.
                    txtEmployee.Text = _empNames.TryGetValue(_selectedEmpId, out string name) ? name : _selectedEmpId;
                    brdEmployee.IsEnabled = false;  // لا تغيير الموظف عند التعديل

                    // A missing type is treated as Other; a tag that matches no item leaves
                    // Performance selected.
                    SelectByTag(cmbBonusType, row["bonus_type"]?.ToString() ?? "Other");
                    // Formatted with N2, so 1500 becomes "1,500.00" in a culture that uses commas;
                    // Save strips commas before parsing.
                    txtAmount.Text = row["amount"] != DBNull.Value
                        ? Convert.ToDecimal(row["amount"]).ToString("N2") : "";

                    dpBonusDate.SelectedDate = row["bonus_date"] != DBNull.Value
                        ? Convert.ToDateTime(row["bonus_date"]) : DateTime.Today;
                    // A null payroll month clears the picker, and Save then writes NULL.
                    dpPayrollMonth.SelectedDate = row["payroll_month"] != DBNull.Value
                        ? Convert.ToDateTime(row["payroll_month"]) : (DateTime?)null;

                    txtReason.Text = row["reason"]?.ToString() ?? "";
                    chkTaxable.IsChecked = row["is_taxable"] != DBNull.Value &&
                        Convert.ToBoolean(row["is_taxable"]);
                }
            }
            catch (Exception ex) { msgs.Show(ex.Message); Loaded += (s, e) => Close(); }
        }

        private void SelectByTag(ComboBox cmb, string tag)
        {
            // Selects the first item whose Tag text equals the given tag; with no match the
            // current selection is kept.
            foreach (ComboBoxItem item in cmb.Items)
            {
                if (item.Tag?.ToString() == tag)
                {
                    cmb.SelectedItem = item;
                    break;
                }
            }
        }

        // ══════════════════════════════════════════════════════════════
        // 💾 حفظ
        // ══════════════════════════════════════════════════════════════
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Add mode needs add permission and edit mode needs edit permission on the payroll
            // module.
            bool allowed = _editId == ""
                ? PermissionGate.CanAdd("payroll")
                : PermissionGate.CanEdit("payroll");
            if (!allowed)
            {
                msgs.Show(_language == 0
                    ? "❌ ليس لديك صلاحية"
                    : "❌ You don't have permission");
                return;
            }

            try
            {
                string empId = _selectedEmpId;
                if (empId == "")
                {
                    msgs.Show(_language == 0
                        ? "يرجى اختيار الموظف"
                        : "Select employee");
                    return;
                }

                // Commas are removed first; a failed parse leaves 0, which the check below rejects
                // along with negatives.
                decimal.TryParse(txtAmount.Text?.Replace(",", ""), out decimal amount);
                if (amount <= 0)
                {
                    msgs.Show(_language == 0
                        ? "يرجى إدخال المبلغ"
                        : "Enter amount");
                    return;
                }

                string bonusType = (cmbBonusType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Other";
                // Invariant yyyy-MM-dd keeps the date literal independent of the user's culture.
                string bonusDate = (dpBonusDate.SelectedDate ?? DateTime.Today).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                // Either a quoted date literal or the bare word NULL, ready to drop straight into
                // the SQL text.
                string payMSql = dpPayrollMonth.SelectedDate.HasValue
                    ? $"'{dpPayrollMonth.SelectedDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}'" : "NULL";
                // شهر الصرف: يوقف لو مغلق (وإلا تاريخ المكافأة)
                DateTime payCheckM = dpPayrollMonth.SelectedDate ?? dpBonusDate.SelectedDate ?? DateTime.Today;
                // A chosen payroll month is normalized to its first day, e.g. 15 April becomes 1
                // April; without one, the bonus date is checked as is.
                if (dpPayrollMonth.SelectedDate != null) payCheckM = new DateTime(payCheckM.Year, payCheckM.Month, 1);
                // When the lock refuses the month, nothing is written and the window stays open.
                if (!Work_Hub.Services.PayrollLock.Allow(payCheckM)) return;
                string reason = txtReason.Text?.Trim() ?? "";
                bool isTaxable = chkTaxable.IsChecked == true;

                // The UPDATE does not change emp_id, matching the disabled employee picker in edit
                // mode.
                if (_editId != "")
                {
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE bonuses SET
                        bonus_type=N'{bonusType}', amount={amount.ToString(CultureInfo.InvariantCulture)},
                        bonus_date='{bonusDate}', payroll_month={payMSql},
                        reason=N'{reason.Replace("'", "''")}', is_taxable={(isTaxable ? 1 : 0)},
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE bonus_code='{_editId?.Replace("'", "''")}'");

                    if (_syncService != null)
                    {
                        // The same object is passed as both old and new values; PayrollMonth
                        // carries the SQL literal text, quotes or NULL included.
                        var bonusData = new { Code = _editId, EmpId = empId, BonusType = bonusType,
                              Amount = amount, Date = bonusDate, PayrollMonth = payMSql,
                              Reason = reason, IsTaxable = isTaxable };
                        _syncService.TrackUpdate("bonuses", 0, bonusData, bonusData);
                    }
                }
                else
                {
                    // The code is "BN-" followed by the current time down to the second.
                    string code = $"BN-{DateTime.Now:yyyyMMddHHmmss}";

                    // New bonuses start as Pending and not yet applied to payroll, stamped with
                    // company, user and machine name.
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO bonuses
                        (bonus_code, emp_id, bonus_type, bonus_date, amount,
                         reason, is_taxable, status, applied_to_payroll,
                         payroll_month, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{code}', '{empId.Replace("'", "''")}', N'{bonusType}', '{bonusDate}', {amount.ToString(CultureInfo.InvariantCulture)},
                        N'{reason.Replace("'", "''")}', {(isTaxable ? 1 : 0)}, N'Pending', 0,
                        {payMSql}, {App.CompanyId}, {App.UserCode}, GETDATE(),
                        {App.UserCode}, N'{Environment.MachineName}')");

                    DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM bonuses");

                    _syncService?.TrackInsert("bonuses", 0,
                        new { Code = code, EmpId = empId, BonusType = bonusType,
                              Amount = amount, Date = bonusDate, PayrollMonth = payMSql,
                              Reason = reason, IsTaxable = isTaxable, Status = "Pending",
                              AppliedToPayroll = false });
                }

                // Reports success to a caller that opened the window with ShowDialog.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // On any error the message is shown and the window stays open so the user can
                // retry.
                msgs.Show(ex.Message);
            }
        }

        private void BtnCancel_Click(object s, RoutedEventArgs e)
        {
            // A false result tells a ShowDialog caller that nothing was saved.
            DialogResult = false;
            Close();
        }

        // ══════════════════════════════════════════════════════════════
        // 🎨 التهيئة
        // ══════════════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // The brushes are stored under fixed resource keys in this window's resources; the
            // search control is themed separately.
            _isDarkMode = isDarkMode;
            SolidColorBrush bgC = isDarkMode ? TB("#1E293B") : TB("#FFFFFF");
            SolidColorBrush labC = isDarkMode ? TB("#94A3B8") : TB("#64748B");
            SolidColorBrush valC = isDarkMode ? TB("#E2E8F0") : TB("#1E293B");
            SolidColorBrush inC = isDarkMode ? TB("#334155") : TB("#F8FAFC");
            SolidColorBrush inBC = isDarkMode ? TB("#475569") : TB("#E2E8F0");

            Resources["WindowBackgroundBrush"] = bgC;
            Resources["LabelBrush"] = labC;
            Resources["ValueBrush"] = valC;
            Resources["InputBg"] = inC;
            Resources["InputBorder"] = inBC;

            searchEmployee?.ApplyTheme(isDarkMode);
        }

        private SolidColorBrush TB(string hex)
        {
            // A string that is not a valid color throws from ConvertFromString.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        private void ApplyLanguage()
        {
            // Runs in the constructor after _editId is set, so the title already reflects add or
            // edit mode.
            if (_language == 0)
            {
                txtTitle.Text = _editId != "" ? "✏️ تعديل المكافأة" : "🏆 إضافة مكافأة";
                lblEmployee.Text = "👤 الموظف *";
                lblBonusType.Text = "🏷️ نوع المكافأة";
                // The placeholder is written only when no employee is chosen, so a selected name
                // is never overwritten.
                if (string.IsNullOrEmpty(_selectedEmpId))
                {
                    txtEmployee.Text = "— اختر الموظف —";
                }
                lblAmount.Text = "💰 المبلغ *";
                lblDate.Text = "📅 تاريخ المكافأة";
                lblPayMonth.Text = "📆 شهر الصرف";
                lblReason.Text = "📝 السبب / الملاحظات";
                lblTaxable.Text = "💲 خاضع للضريبة";
                btnSave.Content = "💾 حفظ";
                btnCancel2.Content = "إلغاء";
            }
            else
            {
                txtTitle.Text = _editId != "" ? "✏️ Edit Bonus" : "🏆 Add Bonus";
                lblEmployee.Text = "👤 Employee *";
                lblBonusType.Text = "🏷️ Bonus Type";
                // Same placeholder rule as the Arabic branch.
                if (string.IsNullOrEmpty(_selectedEmpId))
                {
                    txtEmployee.Text = "— Select employee —";
                }
                lblAmount.Text = "💰 Amount *";
                lblDate.Text = "📅 Bonus Date";
                lblPayMonth.Text = "📆 Payroll Month";
                lblReason.Text = "📝 Reason / Notes";
                lblTaxable.Text = "💲 Taxable";
                btnSave.Content = "💾 Save";
                btnCancel2.Content = "Cancel";
            }
        }
    }
}
