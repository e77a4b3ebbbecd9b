/*
 * Shows a WPF dialog that adds an employee deduction or edits an existing one, depending on
 * whether a non-empty edit code is passed in. The constructor fills the employee picker and the
 * deduction-type list before it loads an existing record, because loading that record looks up
 * both of them. The user picks an employee through a search popup and a type from the combo box.
 * On save, the code checks permission and required fields, queries for an active deduction of the
 * same type for that employee whose dates overlap, then runs an UPDATE or an INSERT built as SQL
 * text. When a sync service exists, the same values are also reported to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using Work_Hub.Services;
using Work_Hub.Data;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    public partial class AddEmployeeDeductionWindow : Window
    {
        /// <summary>
        /// Interface language: 0 selects Arabic text and right-to-left layout, and any other value
        /// selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Empty string means add mode; otherwise this holds the code of the employee_deductions
        /// row being edited, used in the title, the WHERE clauses and the overlap exclusion.
        /// </summary>
        private string _editId;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// Holds the chosen employee's emp_code, not a display name; it is saved as emp_id, and an
        /// empty value blocks saving.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps emp_code to the "code - name" text shown in the picker, so the edit load can show
        /// the same text for a stored emp_id.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();

        public AddEmployeeDeductionWindow(int language, string editId)
        {
            InitializeComponent();
            _language = language;
            _editId = editId;
            _isDarkMode = App.IsDarkMode;
            try
            {
                // The sync service is created only when a connection string is set; if creating it
                // throws, the field stays null and saving skips all change tracking.
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Language 0 mirrors the whole window to right-to-left; every other value keeps
            // left-to-right.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            ApplyLanguage();
            // Employees and types must be loaded before LoadEditData, which looks up the
            // employee's display text and selects the combo item by tag.
            LoadEmployees();
            LoadDeductionTypes();

            if (_editId != "") LoadEditData();
            // The permission gate runs once the window has loaded, and its last argument tells it
            // whether the form is in edit mode.
            Loaded += (s, e) => PermissionGate.ApplyToForm(this, "payroll", _editId != "");
        }

        // ═══════════ Employee picker ═══════════
        private void LoadEmployees()
        {
            // Reloads the picker from scratch: it clears both the control and the lookup map, then
            // adds each active employee.
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                // The name column follows the language; ISNULL falls back to the Arabic name when
                // an English name is empty, and the list is sorted by the chosen column.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT Id, emp_code, ISNULL(" + nameCol + @", full_name_ar) AS ename
                    FROM employees
                    WHERE   is_active=1
                    ORDER BY " + nameCol);
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    string code = r["emp_code"]?.ToString() ?? "";
                    // For example, code E12 and name Sara give the display text "E12 - Sara",
                    // while the code stays the value carried by the item.
                    string display = $"{code} - {r["ename"]}";
                    _empNames[code] = display;
                    searchEmployee.AddItem(display, code);
                }
            }
            catch { }
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            // Clicking the employee field opens the popup and then opens the search control inside
            // it.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Work_Hub.Controls.SearchItemSelectedEventArgs e)
        {
            _selectedEmpId = e.Code ?? "";
            // An empty code puts the localized placeholder back, so the field never shows blank
            // after a cleared choice.
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : e.Name;
            popupEmployee.IsOpen = false;
        }

        /// <summary>
        /// Closing the search without a choice just hides the popup and keeps the current
        /// selection.
        /// </summary>
        private void searchEmployee_SearchClosed(object sender, System.EventArgs e) => popupEmployee.IsOpen = false;

        private void LoadDeductionTypes()
        {
            try
            {
                // Each active type becomes a combo item with its localized name as content and its
                // code as the tag; the first item is selected when any exist.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, aname) AS tname, default_value, calc_method " +
                    $"FROM deduction_types WHERE is_active=1 ORDER BY {nameCol}");

                foreach (System.Data.DataRow row in dt.Rows)
                {
                    cmbDeductionType.Items.Add(new ComboBoxItem
                    {
                        Content = row["tname"]?.ToString() ?? "",
                        Tag = row["code"].ToString()
                    });
                }

                if (cmbDeductionType.Items.Count > 0)
                    cmbDeductionType.SelectedIndex = 0;
            }
            catch { }
        }

        private void CmbType_Changed(object s, SelectionChangedEventArgs e)
        {
            // Only tags that parse as integers are handled, so a non-numeric type code leaves the
            // amount and its label unchanged.
            if (cmbDeductionType.SelectedItem is ComboBoxItem item
                && int.TryParse(item.Tag?.ToString(), out int typeId))
            {
                try
                {
                    var dt = DatabaseHelper.ExecuteQuery(
                        $"SELECT default_value, calc_method FROM " +
                        $"deduction_types WHERE code='{typeId}'");
                    if (dt.Rows.Count > 0)
                    {
                        var row = dt.Rows[0];
                        if (row["default_value"] != DBNull.Value)
                        {
                            var dv = Convert.ToDecimal(row["default_value"]);
                            // A default replaces the amount text only when it is above zero; a
                            // zero or missing default keeps what the user typed.
                            if (dv > 0) txtAmount.Text = dv.ToString("N2");
                        }
                        // Any calc_method other than "Percentage" gets the plain amount label.
                        var method = row["calc_method"]?.ToString() ?? "Fixed";
                        if (_language == 0)
                            lblAmount.Text = method == "Percentage" ? "📊 النسبة المئوية % *"
                                                                     : "💰 المبلغ *";
                        else
                            lblAmount.Text = method == "Percentage" ? "📊 Percentage % *"
                                : "💰 Amount *";
                    }
                }
                catch { }
            }
        }

        private void LoadEditData()
        {
            // Copies one stored row into the controls. If loading throws, the error is shown and a
            // Close is scheduled for Loaded, because the window is still being built at this
            // point.
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT emp_id, deduction_type_id, amount, percentage,
                        effective_from, effective_to, is_recurring, is_active, notes
                    FROM employee_deductions WHERE code='" + _editId?.Replace("'", "''") + "'");

                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    _selectedEmpId = row["emp_id"]?.ToString() ?? "";
                    // An emp_id missing from the active-employee map, such as an inactive
                    // employee, is shown as the raw code.
                    txtEmployee.Text = _empNames.TryGetValue(_selectedEmpId, out var nm) ? nm : _selectedEmpId;
                    // Employee not changeable on edit
                    brdEmployee.IsEnabled = false;
                    SelectByTag(cmbDeductionType, row["deduction_type_id"]?.ToString() ?? "");
                    // The amount is set after the type is selected, so the stored value remains
                    // even if a type change has written a default into the box.
                    txtAmount.Text = row["amount"] != DBNull.Value ? Convert.ToDecimal(row["amount"]).ToString("N2") : "";
                    txtPercentage.Text = row["percentage"] != DBNull.Value ? Convert.ToDecimal(row["percentage"]).ToString("N2") : "";
                    dpStartDate.SelectedDate = row["effective_from"] != DBNull.Value
                        ? Convert.ToDateTime(row["effective_from"]) : null;
                    dpEndDate.SelectedDate = row["effective_to"] != DBNull.Value
                        ? Convert.ToDateTime(row["effective_to"]) : null;
                    // NULL flags read as unchecked.
                    chkRecurring.IsChecked = row["is_recurring"] != DBNull.Value && Convert.ToBoolean(row["is_recurring"]);
                    chkActive.IsChecked = row["is_active"] != DBNull.Value && Convert.ToBoolean(row["is_active"]);
                    txtNotes.Text = row["notes"]?.ToString() ?? "";
                }
            }
            catch (Exception ex) { msgs.Show(ex.Message); Loaded += (s, e) => Close(); }
        }

        private void SelectByTag(ComboBox cmb, string tag)
        {
            // Selects the first item whose tag text equals the given tag; with no match, the
            // current selection stays as it was.
            foreach (ComboBoxItem item in cmb.Items)
                if (item.Tag?.ToString() == tag)
                { cmb.SelectedItem = item; break; }
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Edit mode needs edit permission on payroll and add mode needs add permission,
            // checked before any input is read.
            if (_editId != "" ? !PermissionGate.CanEdit("payroll") : !PermissionGate.CanAdd("payroll")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string empId = _selectedEmpId;

                int typeId = 0;
                // typeId stays 0 when nothing is selected or the tag is not an integer, and that
                // triggers the type message below.
                if (cmbDeductionType.SelectedItem is ComboBoxItem selType && int.TryParse(selType.Tag?.ToString(), out int tid))
                    typeId = tid;

                if (empId == "")
                { msgs.Show(_language == 0 ? "يرجى اختيار الموظف" : "Select employee"); return; }

                if (typeId == 0)
                { msgs.Show(_language == 0 ? "يرجى اختيار نوع الخصم" : "Select deduction type"); return; }

                // Commas are removed so a value written with N2, such as 1,250.00, parses as 1250;
                // unparsable or empty text leaves the value at 0.
                decimal.TryParse(txtAmount.Text?.Replace(",", ""), out decimal amount);
                decimal.TryParse(txtPercentage.Text?.Replace(",", ""), out decimal percentage);

                string notes = txtNotes.Text?.Trim() ?? "";

                // Each date becomes a quoted invariant yyyy-MM-dd literal or the bare keyword
                // NULL, so it can be placed straight into the SQL text.
                string effFrom = dpStartDate.SelectedDate.HasValue
                    ? $"'{dpStartDate.SelectedDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'" : "NULL";
                string effTo = dpEndDate.SelectedDate.HasValue
                    ? $"'{dpEndDate.SelectedDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'" : "NULL";
                bool recurring = chkRecurring.IsChecked ?? false;
                bool active = chkActive.IsChecked ?? false;
                // ═══════════ Overlap check (SAME period) ═══════════
                // No double-counting: two sets for the SAME employee + SAME deduction type
                // are allowed ONLY if their effective_from..effective_to dates do NOT overlap.
                string excludeClause = (_editId != "") ? $" AND code <> '{_editId.Replace("'", "''")}'" : "";
                // Date-range overlap: open-ended (NULL) rows are always treated as covering.
                string fromCheck = (effTo == "NULL")
                    ? "1=1"
                    : $"(effective_from IS NULL OR effective_from <= {effTo})";
                // A NULL bound on the new range turns its half of the test into 1=1. Two ranges
                // overlap when the existing row starts no later than the new end and ends no
                // earlier than the new start. For example, an existing row running from day 1 to
                // day 10 and a new range starting on day 11 fail the second test, so saving is
                // allowed.
                string toCheck = (effFrom == "NULL")
                    ? "1=1"
                    : $"(effective_to   IS NULL OR effective_to   >= {effFrom})";

                // Only rows for the same employee and type count, and in edit mode the row being
                // edited is left out so it cannot clash with itself. is_active and is_deleted are
                // compared as text, so bit or string storage both work; a NULL is_active counts as
                // active and a NULL is_deleted counts as not deleted. Only the first clash is
                // returned, with its dates in style 23, which is yyyy-mm-dd.
                var chk = DatabaseHelper.ExecuteQuery(
                    $@"
                        SELECT TOP 1 code,
                               CONVERT(varchar(10), effective_from, 23) AS ef,
                               CONVERT(varchar(10), effective_to,   23) AS et
                        FROM employee_deductions
                        WHERE emp_id = N'{empId.Replace("'", "''")}'
                          AND deduction_type_id = {typeId}
                          AND (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true'))
                          AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                          {excludeClause}
                          AND {fromCheck}
                          AND {toCheck}");

                if (chk.Rows.Count > 0)
                {
                    string ef = chk.Rows[0]["ef"]?.ToString();
                    string et = chk.Rows[0]["et"]?.ToString();
                    // Empty dates mean an open-ended bound and are shown as "open" in the warning.
                    if (string.IsNullOrEmpty(ef)) ef = _language == 0 ? "بدون بداية" : "open";
                    if (string.IsNullOrEmpty(et)) et = _language == 0 ? "بدون نهاية" : "open";
                    string typeName = "";
                    if (cmbDeductionType.SelectedItem is ComboBoxItem ti) typeName = ti.Content?.ToString() ?? "";
                    msgs.Show(_language == 0
                        ? $"⚠ هذا الموظف عنده نفس الخصم ({typeName}) في فترة متداخلة\nمن {ef} إلى {et}\n\nغيّر التواريخ أو عدّل الخصم الموجود."
                        : $"⚠ Employee already has the same deduction ({typeName}) in an overlapping period\nfrom {ef} to {et}\n\nChange dates or edit the existing one.");
                    return;
                }

                if (_editId != "")
                {
                    // In edit mode, emp_id is not rewritten, since the employee field is disabled
                    // while editing.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE employee_deductions SET
                        deduction_type_id={typeId}, amount={amount.ToString(System.Globalization.CultureInfo.InvariantCulture)}, percentage={percentage.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        effective_from={effFrom}, effective_to={effTo},
                        is_recurring={(recurring ? 1 : 0)}, is_active={(active ? 1 : 0)},
                        notes=N'{notes.Replace("'", "''")}',
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE code='{_editId.Replace("'", "''")}'");

                    if (_syncService != null)
                    {
                        // The sync payload gets the dates with their SQL quotes removed by
                        // CleanStr, and the same object is passed as both arguments.
                        var data = new { Code = _editId, emp_id = empId, deduction_type_id = typeId, amount, percentage, effective_from = CleanStr(effFrom), effective_to = CleanStr(effTo), is_recurring = recurring, is_active = active, notes };
                        _syncService.TrackUpdate("employee_deductions", 0, data, data);
                    }
                }
                else
                {
                    // This branch runs only in add mode, so the new code comes from GetNextCode.
                    string newCode = _editId == "" ? GetNextCode().ToString() : _editId;

                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO employee_deductions
                        (code,emp_id, deduction_type_id, amount, percentage,
                         effective_from, effective_to, is_recurring, is_active,
                         notes, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ('{newCode}','{empId.Replace("'", "''")}', {typeId}, {amount.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {percentage.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        {effFrom}, {effTo}, {(recurring ? 1 : 0)}, {(active ? 1 : 0)},
                        N'{notes.Replace("'", "''")}', {App.CompanyId}, {App.UserCode}, GETDATE(),
                        {App.UserCode}, N'{Environment.MachineName}')");

                    DatabaseHelper.ExecuteScalar<int>(
                        "SELECT MAX(Id) FROM employee_deductions");

                    if (_syncService != null)
                    {
                        var data = new { Code= newCode, emp_id = empId, deduction_type_id = typeId, amount, percentage, effective_from = CleanStr(effFrom), effective_to = CleanStr(effTo), is_recurring = recurring, is_active = active, notes };
                        _syncService.TrackInsert("employee_deductions", 0, data);
                    }
                }

                // DialogResult true tells the caller that a row was written; validation failures
                // return earlier and leave the dialog open.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // A failed save shows the error and keeps the dialog open with the entered values.
                msgs.Show(ex.Message);
            }
        }

        /// <summary>
        /// Turns a SQL date literal back into plain text: "'2020-01-31'" becomes "2020-01-31", and
        /// null, empty or "NULL" becomes an empty string.
        /// </summary>
        private static string CleanStr(string? val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return "";
            return val.Replace("N'", "").Replace("'", "").Trim();
        }

        /// <summary>
        /// Takes the numeric maximum of the existing codes plus one; for example, codes 1, 2 and 7
        /// give 8. An empty table gives 1, and so does a query that throws.
        /// </summary>
        private int GetNextCode()
        {
            try
            {
                return DatabaseHelper.ExecuteScalar<int>(
                    "SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM employee_deductions");
            }
            catch { return 1; }
        }

        /// <summary>
        /// Cancel reports false to the caller and writes nothing.
        /// </summary>
        private void BtnCancel_Click(object s, RoutedEventArgs e) { DialogResult = false; Close(); }

        // ═══════════ THEME ═══════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Replaces five brushes by key in the window's own resources, with one fixed palette
            // for dark mode and one for light mode, and then passes the mode on to the search
            // control.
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
        /// Parses a hex colour into a new brush and falls back to black when the converter does not
        /// return a Color.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new(System.Windows.Media.ColorConverter.ConvertFromString(hex) is System.Windows.Media.Color c ? c : System.Windows.Media.Colors.Black);

        private void ApplyLanguage()
        {
            // The title depends on edit mode, and the employee placeholder is written only while
            // no employee is selected, so it does not overwrite a chosen name.
            if (_language == 0)
            {
                txtTitle.Text = _editId != "" ? "✏️ تعديل خصم الموظف" : "➕ إضافة خصم موظف";
                lblEmployee.Text = "👤 الموظف *";
                lblDeductType.Text = "🏷️ نوع الخصم *";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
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
                txtTitle.Text = _editId != "" ? "✏️ Edit Deduction" : "➕ Add Deduction";
                lblEmployee.Text = "👤 Employee *";
                lblDeductType.Text = "🏷️ Deduction Type *";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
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
