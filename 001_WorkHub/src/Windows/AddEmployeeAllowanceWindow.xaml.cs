/*
 * Runs a dialog that adds or edits one employee allowance row: it fills an employee search list
 * and an allowance-type combo from the database, and in edit mode loads the existing row into the
 * form. On save it checks permission and required fields, then looks for another active, undeleted
 * row with the same employee and type whose date range overlaps the entered one. Only if none is
 * found does it run an UPDATE or an INSERT with a new code. The change is then passed to the sync
 * service when one exists, and the dialog closes with DialogResult true. Language 0 selects Arabic
 * text and right-to-left layout; any other value selects English.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Work_Hub.Tools;
using System.Windows.Input;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Windows
{
    public partial class AddEmployeeAllowanceWindow : Window
    {
        private int _language;
        /// <summary>
        /// Empty string means add mode; otherwise it is the code of the employee_allowances row
        /// being edited, and it changes the title, the permission checked and the SQL run on save.
        /// </summary>
        private string _editId;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// Holds the emp_code of the chosen employee; empty means none chosen, which blocks saving.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps emp_code to the "code - name" display text, so edit mode can show the stored
        /// employee with the same label the search list uses.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();

        public AddEmployeeAllowanceWindow(int language, string editId)
        {
            InitializeComponent();
            _language = language;
            _editId = editId;
            _isDarkMode = App.IsDarkMode;
            // The sync service is built only when a connection string exists; if construction
            // throws, the field stays null and every later sync call is skipped.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // Order matters: LoadEmployees must fill _empNames before LoadEditData looks up the
            // stored employee's display text in it.
            ApplyLanguage();
            LoadEmployees();
            LoadAllowanceTypes();
            if (_editId != "") LoadEditData();
            // Permissions are applied once the window has loaded; the third argument tells the
            // gate whether the form is in edit mode.
            Loaded += (s, e) => Services.PermissionGate.ApplyToForm(
                this, "payroll", _editId != "");
        }

        /// <summary>
        /// Clears and refills both the search control and _empNames from active employees, sorted
        /// by the name column for the current language; any error leaves the lists empty without a
        /// message.
        /// </summary>
        private void LoadEmployees()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();

                var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // If the English name is NULL the Arabic name is used, so every row gets a label.
                var sql = "SELECT Id, emp_code, ISNULL(" + nameCol + ", full_name_ar) AS ename " +
                          "FROM employees WHERE is_active=1 ORDER BY " + nameCol;

                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    var code = row["emp_code"]?.ToString() ?? "";
                    var name = $"{code} - {row["ename"]}";
                    // Assigning by index means a repeated emp_code keeps the last row's label
                    // instead of throwing.
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code);
                }
            }
            catch { }
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            // A null code is treated as no selection, and the placeholder text is shown again.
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

        /// <summary>
        /// Each combo item shows the type's name and carries its code as Tag; this Tag is what save
        /// parses as allowance_type_id and what SelectByTag matches in edit mode.
        /// </summary>
        private void LoadAllowanceTypes()
        {
            try
            {
                var nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, aname) AS tname," +
                    $" default_value, calc_method FROM allowance_types WHERE is_active=1 ORDER BY {nameCol}");
                foreach (System.Data.DataRow r in dt.Rows)
                    cmbAllowanceType.Items.Add(new System.Windows.Controls.ComboBoxItem
                    { Content = r["tname"]?.ToString() ?? "", Tag = r["code"].ToString()! });

                // Selecting the first type fires CmbType_Changed, which can prefill the amount
                // from that type's default.
                if (cmbAllowanceType.Items.Count > 0)
                    cmbAllowanceType.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Reads the chosen type's default_value and calc_method again from the database to prefill
        /// the amount and relabel the amount field.
        /// </summary>
        private void CmbType_Changed(object s, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cmbAllowanceType.SelectedItem is not System.Windows.Controls.ComboBoxItem item) return;
            // A Tag that is not an integer leaves the form unchanged.
            if (!int.TryParse(item.Tag?.ToString(), out int allowTypeId)) return;

            try
            {
                // جلب القيم الافتراضية من allowance_types
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT default_value, calc_method FROM allowance_types " +
                    $"WHERE code='{allowTypeId}'");
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    if (row["default_value"] != System.DBNull.Value)
                    {
                        var defVal = Convert.ToDecimal(row["default_value"]);
                        // Only a positive default overwrites the amount, so a zero or NULL default
                        // keeps what the user typed; for example, a default of 1500 appears as
                        // "1,500.00".
                        if (defVal > 0) txtAmount.Text = defVal.ToString("N2");
                    }
                    // A NULL calc_method counts as Fixed; only the exact text "Percentage"
                    // switches the label to percent.
                    var calcMethod = row["calc_method"]?.ToString() ?? "Fixed";
                    if (_language == 0)
                        lblAmount.Text = calcMethod == "Percentage" ? "📊 النسبة المئوية % *" : "💰 المبلغ *";
                    else
                        lblAmount.Text = calcMethod == "Percentage" ? "📊 Percentage % *" : "💰 Amount *";
                }
            }
            catch { }
        }

        /// <summary>
        /// Loads the row whose code matches _editId into the form; a missing row leaves the form
        /// empty.
        /// </summary>
        private void LoadEditData()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT emp_id, allowance_type_id, amount, percentage, " +
                    "effective_from, effective_to, is_recurring, is_active, notes " +
                    "FROM employee_allowances WHERE code='" + _editId.Replace("'", "''") + "'");
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    _selectedEmpId = row["emp_id"]?.ToString() ?? "";
                    // If the stored employee is not among the active employees loaded earlier, the
                    // raw emp_id is shown instead.
                    txtEmployee.Text = _empNames.TryGetValue(_selectedEmpId, out var _empNm) ? _empNm : _selectedEmpId;
                    // Disabling the picker keeps the employee fixed, and the UPDATE in
                    // BtnSave_Click does not write emp_id.
                    brdEmployee.IsEnabled = false; // readonly في التعديل
                    SelectByTag(cmbAllowanceType, row["allowance_type_id"]?.ToString() ?? "");
                    txtAmount.Text = row["amount"] != DBNull.Value ? Convert.ToDecimal(row["amount"]).ToString("N2") : "";
                    txtPercentage.Text = row["percentage"] != DBNull.Value ? Convert.ToDecimal(row["percentage"]).ToString("N2") : "";
                    dpStartDate.SelectedDate = row["effective_from"] != DBNull.Value ? Convert.ToDateTime(row["effective_from"]) : null;
                    dpEndDate.SelectedDate = row["effective_to"] != DBNull.Value ? Convert.ToDateTime(row["effective_to"]) : null;
                    chkRecurring.IsChecked = row["is_recurring"] != DBNull.Value && Convert.ToBoolean(row["is_recurring"]);
                    chkActive.IsChecked = row["is_active"] != DBNull.Value && Convert.ToBoolean(row["is_active"]);
                    txtNotes.Text = row["notes"]?.ToString() ?? "";
                }
            }
            catch (Exception ex) { msgs.Show(ex.Message); Loaded += (s, e) => Close(); }
        }

        /// <summary>
        /// Selects the first item whose Tag text equals tag; if none matches, the current selection
        /// stays.
        /// </summary>
        private void SelectByTag(System.Windows.Controls.ComboBox cmb, string tag)
        {
            foreach (System.Windows.Controls.ComboBoxItem item in cmb.Items)
                if (item.Tag?.ToString() == tag) { cmb.SelectedItem = item; return; }
        }

        /// <summary>
        /// Checks edit or add permission, validates, rejects overlapping periods, writes the row,
        /// records the change for sync, then closes with DialogResult true.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            if (_editId != "" ?
                !Work_Hub.Services.PermissionGate.CanEdit("payroll") :
                !Work_Hub.Services.PermissionGate.CanAdd("payroll"))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            try
            {
                var empId = _selectedEmpId;
                int allowTypeId = 0;
                // A missing selection or a non-integer Tag leaves allowTypeId at 0, which the
                // check below rejects.
                if (cmbAllowanceType.SelectedItem is System.Windows.Controls.ComboBoxItem typeItem)
                    int.TryParse(typeItem.Tag?.ToString(), out allowTypeId);

                if (empId == "")
                {
                    msgs.Show(_language == 0 ? "يرجى اختيار الموظف" : "Select employee"); return;
                }
                if (allowTypeId == 0)
                {
                    msgs.Show(_language == 0 ? "يرجى اختيار نوع البدل" : "Select allowance type"); return;
                }

                // Group separators are removed because amounts are shown in N2 form; text that
                // still does not parse gives 0, not an error.
                decimal.TryParse(txtAmount.Text?.Replace(",", ""), out decimal amount);
                decimal.TryParse(txtPercentage.Text?.Replace(",", ""), out decimal percentage);

                // Dates become quoted invariant yyyy-MM-dd literals, or the bare word NULL, so
                // they can be placed straight into the SQL text.
                var effFrom = dpStartDate.SelectedDate.HasValue
                    ? $"'{dpStartDate.SelectedDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'" : "NULL";
                var effTo = dpEndDate.SelectedDate.HasValue
                    ? $"'{dpEndDate.SelectedDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'" : "NULL";
                var recurring = chkRecurring.IsChecked ?? false;
                var active = chkActive.IsChecked ?? false;
                var notes = txtNotes.Text?.Trim() ?? "";

                // ── تحقق Overlap: لو نفس (emp_id, allowance_type_id) ومتداخل في التواريخ ────
                var skipCode = _editId != "" ? " AND code <> '" + _editId.Replace("'", "''") + "'" : "";
                // Two ranges overlap when the existing start is on or before the new end and the
                // existing end is on or after the new start; a NULL bound on either side counts as
                // open. Both comparisons are inclusive, so an existing row ending on day 10
                // clashes with a new one starting on day 10 but not on day 11.
                var fromCheck = effTo == "NULL" ? "1=1" : "(effective_from IS NULL OR effective_from <= " + effTo + ")";
                var toCheck = effFrom == "NULL" ? "1=1" : "(effective_to   IS NULL OR effective_to   >= " + effFrom + ")";
                // A NULL is_active counts as active and a NULL is_deleted as not deleted, and '1'
                // or 'true' in either form counts as set.
                var dupWhere = "emp_id = N'" + empId.Replace("'", "''") + "'" +
                               " AND allowance_type_id = " + allowTypeId +
                               " AND (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true'))" +
                               " AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')" +
                               skipCode +
                               " AND " + fromCheck +
                               " AND " + toCheck;
                var dupDt = DatabaseHelper.ExecuteQuery(
                    "SELECT TOP 1 code, " +
                    "CONVERT(varchar(10), effective_from, 23) AS ef, " +
                    "CONVERT(varchar(10), effective_to,   23) AS et " +
                    "FROM employee_allowances " +
                    "WHERE " + dupWhere);
                if (dupDt.Rows.Count > 0)
                {
                    var ef = dupDt.Rows[0]["ef"]?.ToString();
                    var et = dupDt.Rows[0]["et"]?.ToString();
                    // Empty bounds from the clashing row are shown as open-ended in the warning.
                    if (string.IsNullOrEmpty(ef)) ef = _language == 0 ? "بدون بداية" : "open";
                    if (string.IsNullOrEmpty(et)) et = _language == 0 ? "بدون نهاية" : "open";
                    string typeNm = "";
                    if (cmbAllowanceType.SelectedItem is System.Windows.Controls.ComboBoxItem ti)
                        typeNm = ti.Content?.ToString() ?? "";
                    msgs.Show(_language == 0
                        ? $"⚠ هذا الموظف عنده نفس البدل ({typeNm}) في فترة متداخلة\nمن {ef} إلى {et}\n\nغيّر التواريخ أو عدّل البدل الموجود."
                        : $"⚠ Employee already has the same allowance ({typeNm}) in an overlapping period\nfrom {ef} to {et}\n\nChange dates or edit the existing one.");
                    return;
                }

                if (_editId != "")
                {
                    DatabaseHelper.ExecuteNonQuery(
                        "UPDATE employee_allowances SET " +
                        $"allowance_type_id={allowTypeId}, amount={amount.ToString(System.Globalization.CultureInfo.InvariantCulture)}, percentage={percentage.ToString(System.Globalization.CultureInfo.InvariantCulture)}, " +
                        $"effective_from={effFrom}, effective_to={effTo}, " +
                        $"is_recurring={(recurring ? 1 : 0)}, is_active={(active ? 1 : 0)}, " +
                        $"notes=N'{notes.Replace("'", "''")}', " +
                        $"Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}' " +
                        $"WHERE code='{_editId.Replace("'", "''")}'");
                    if (_syncService != null)
                    {
                        var upd = new { _editId, empId, allowTypeId, amount, percentage,
                            effFrom = CleanStr(effFrom), effTo = CleanStr(effTo), recurring, active, notes };
                        // The record id argument is 0, and the same values object is passed in
                        // both value positions.
                        _syncService.TrackUpdate("employee_allowances", 0, upd, upd);
                    }
                }
                else
                {
                    // This branch runs only in add mode, so the code always comes from
                    // GetNextCode.
                    var newCode = _editId == "" ? GetNextCode().ToString() : _editId;
                    DatabaseHelper.ExecuteNonQuery(
                        "INSERT INTO employee_allowances " +
                        "(code, emp_id, allowance_type_id, amount, percentage," +
                        " effective_from, effective_to, is_recurring, is_active," +
                        " notes, company_id, created_by, created_date, Iding, pc_nm) " +
                        $"VALUES ({newCode}, '{empId.Replace("'", "''")}', '{allowTypeId}', {amount.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {percentage.ToString(System.Globalization.CultureInfo.InvariantCulture)}, " +
                        $"{effFrom}, {effTo}, {(recurring ? 1 : 0)}, {(active ? 1 : 0)}, " +
                        $"N'{notes.Replace("'", "''")}', {App.CompanyId}, {App.UserCode}, GETDATE(), " +
                        $"{App.UserCode}, N'{Environment.MachineName}')");
                    DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM employee_allowances");
                    if (_syncService != null)
                    {
                        // newCode is parsed back to int so the sync payload carries the code as a
                        // number.
                        var ins = new { code = int.Parse(newCode), empId, allowTypeId, amount, percentage,
                            effFrom = CleanStr(effFrom), effTo = CleanStr(effTo), recurring, active, notes };
                        _syncService.TrackInsert("employee_allowances", 0, ins);
                    }
                }

                // DialogResult is set only after the write and the sync tracking succeed; any
                // exception shows its message and keeps the dialog open.
                DialogResult = true;
                Close();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        /// <summary>
        /// Removes the SQL quoting added in BtnSave_Click for the sync payload: "'yyyy-MM-dd'"
        /// becomes the bare date, and "NULL" or empty becomes "".
        /// </summary>
        private static string CleanStr(string val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return "";
            return val.Replace("N'", "").Replace("'", "").Trim();
        }

        /// <summary>
        /// Returns the largest code cast to int plus one, or 1 for an empty table; a failed query,
        /// such as a code that cannot be cast, also returns 1.
        /// </summary>
        private int GetNextCode()
        {
            try
            {
                return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM employee_allowances");
            }
            catch { return 1; }
        }

        private void BtnCancel_Click(object s, RoutedEventArgs e) { DialogResult = false; Close(); }

        /// <summary>
        /// Swaps the brushes in the window's resources that the form's elements look up by key,
        /// then passes the mode on to the employee search control.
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
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Turns a hex colour string into a solid brush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every label and button for the current language; the title depends on add or edit
        /// mode, and the employee placeholder is set only while no employee is chosen.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                txtTitle.Text = _editId != "" ? "✏️ تعديل بدل الموظف" : "➕ إضافة بدل موظف";
                lblEmployee.Text = "👤 الموظف *";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblAllowType.Text = "🏷️ نوع البدل *";
                lblAmount.Text = "💰 المبلغ *";
                lblPercentage.Text = "📊 النسبة %";
                lblStartDate.Text = "📅 ساري من";
                lblEndDate.Text = "📅 ساري إلى (اختياري)";
                lblRecurring.Text = "🔄 متكرر";
                lblActive.Text = "✅ نشط";
                lblNotes.Text = "📝 ملاحظات";
                btnSave.Content = "💾 حفظ";
                btnCancel2.Content = "إلغاء";
            }
            else
            {
                txtTitle.Text = _editId != "" ? "✏️ Edit Allowance" : "➕ Add Allowance";
                lblEmployee.Text = "👤 Employee *";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblAllowType.Text = "🏷️ Allowance Type *";
                lblAmount.Text = "💰 Amount *";
                lblPercentage.Text = "📊 Percentage %";
                lblStartDate.Text = "📅 Effective From";
                lblEndDate.Text = "📅 Effective To (optional)";
                lblRecurring.Text = "🔄 Recurring";
                lblActive.Text = "✅ Active";
                lblNotes.Text = "📝 Notes";
                btnSave.Content = "💾 Save";
                btnCancel2.Content = "Cancel";
            }
        }
    }
}
