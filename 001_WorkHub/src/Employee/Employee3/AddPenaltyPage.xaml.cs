/*
 * Backs a form for adding or editing an employee penalty record. The constructor checks add or
 * edit permission, loads active employees and warnings, and proposes the next PEN- code. In edit
 * mode it then fills the fields from the penalties row whose penalty_code equals the given id.
 * Picking an employee from the search popup goes through SetEmployee, which stores the code,
 * refreshes the summary panel and narrows the related-warning list to that employee. Saving
 * validates the form, checks the penalty date with PayrollLock, and writes an INSERT or UPDATE
 * built from the control values. When a SyncService exists, it also records those values as a
 * tracked change, then either closes the page or resets the form to add mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee3
{
    public partial class AddPenaltyPage : UserControl, IThemeable
    {
        #region Variables
        /// <summary>
        /// 0 selects Arabic labels, right-to-left flow and the full_name_ar column; any other value
        /// selects English.
        /// </summary>
        private int _language = 0;
        private bool _isDarkMode = false;
        /// <summary>
        /// True when a non-empty editId was passed; it is reset to false after a save-and-new so
        /// the next save inserts a new row.
        /// </summary>
        private bool _isEditMode = false;
        /// <summary>
        /// Holds the penalty_code used to find the row to load, the row to update and the row Id
        /// for sync tracking.
        /// </summary>
        private string _editId = null;
        /// <summary>
        /// Applied once at construction in add mode and again at the end of every ClearForm, so the
        /// form keeps returning to this employee.
        /// </summary>
        private string _preselectedEmpId = null;
        /// <summary>
        /// Employee code written to emp_id; an empty value means no employee is chosen, which
        /// ValidateData rejects.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws; saves then skip change
        /// tracking entirely.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Maps each active employee's code to its display name; SetEmployee falls back to showing
        /// the raw code when a code is not in this map.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new Dictionary<string, string>();
        #endregion

        #region Constructor
        public AddPenaltyPage(string editId = null, string empId = null)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editId = editId;
            _preselectedEmpId = empId;
            _isEditMode = !string.IsNullOrEmpty(_editId);
            // Edit mode needs edit permission on "employees" and add mode needs add permission; on
            // denial the constructor returns before anything is loaded.
            if (!(_isEditMode ? PermissionGate.CanEdit("employees") : PermissionGate.CanAdd("employees")))
            {
                PermissionGate.DenyAndClose(this, null);
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                {
                    _syncService = new SyncService(App.dbConns);
                }
            }
            catch
            {
                // Sync is optional; the page still has normal database save/update.
            }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // LoadComboBoxes must run before LoadPenalty or SetEmployee, so that _empNames can
            // resolve names and the per-employee warning list replaces the full one.
            LoadComboBoxes();
            GenerateCode();

            // These defaults are set first so that LoadPenalty can overwrite them with stored
            // values in edit mode.
            cmbPenaltyType.SelectedIndex = 0;
            cmbDeductionType.SelectedIndex = 0;
            dpPenaltyDate.SelectedDate = DateTime.Today;

            if (_isEditMode) LoadPenalty();
            else if (!string.IsNullOrEmpty(_preselectedEmpId)) SetEmployee(_preselectedEmpId);
            // 🔐 Visual permissions
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }
        #endregion

        #region Methods
        private void GenerateCode()
        {
            // In edit mode the stored code comes from LoadPenalty, so no new code is proposed.
            if (_isEditMode) return;
            try
            {
                // Takes the text after the four-character "PEN-" prefix, skips tails that don't
                // cast to INT, and adds one to the highest. For example, a highest code of
                // PEN-00041 gives 42, shown as PEN-00042 by the D5 padding. An empty table gives
                // ISNULL 0, so the first code is PEN-00001.
                int next = DatabaseHelper.ExecuteScalar<int>(
                    @"SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(penalty_code, 5, 50) AS INT)), 0) + 1
                        FROM penalties
                        WHERE penalty_code LIKE 'PEN-%'");
                txtPenaltyCode.Text = $"PEN-{next:D5}";
            }
            catch
            {
                // Any query failure falls back to the first code; the insert path may replace the
                // shown code anyway.
                txtPenaltyCode.Text = "PEN-00001";
            }
        }

        private void LoadComboBoxes()
        {
            try
            {
                // Employee
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();

                // The same language-chosen column is used for the displayed name and for the sort
                // order.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var empRows = DatabaseHelper.ExecuteQuery(
                    "SELECT emp_code, " + nameCol + " as Name FROM employees WHERE is_active=1 ORDER BY " + nameCol);

                foreach (System.Data.DataRow r in empRows.Rows)
                {
                    string empCode = r[0]?.ToString() ?? "";
                    string empName = r[1]?.ToString() ?? "";
                    // The indexer assignment lets a repeated emp_code overwrite the earlier name
                    // instead of throwing.
                    _empNames[empCode] = empName;
                    searchEmployee.AddItem(empName, empCode);
                }

                // Related Warning
                var warnings = new List<object>();
                // Lists every warning, newest first, until an employee is chosen and SetEmployee
                // swaps in that employee's warnings only.
                var wTable = DatabaseHelper.ExecuteQuery("SELECT Id, warning_code + ' - ' + subject as Name FROM warnings ORDER BY warning_date DESC");
                foreach (System.Data.DataRow r in wTable.Rows)
                    warnings.Add(new LookupOption { Id = r[0], Name = r[1]?.ToString() ?? "" });
                cmbRelatedWarning.ItemsSource = warnings;
            }
            catch { }
        }

        /// <summary>
        /// Loads the penalty row for _editId into the controls and closes the page when no row
        /// matches. Each DBNull check leaves the constructor's default in place for a null column.
        /// </summary>
        private void LoadPenalty()
        {
            try
            {
                var t = DatabaseHelper.ExecuteQuery("SELECT * FROM penalties WHERE penalty_code=N'" + Safe(_editId ?? "") + "'");
                if (t.Rows.Count == 0) { ClosePage(); return; }
                var r = t.Rows[0];

                txtPenaltyCode.Text = r["penalty_code"]?.ToString();
                // SetEmployee reloads the warning list for this employee, so it must run before
                // related_warning_id is selected below.
                if (r["emp_id"] != DBNull.Value) SetEmployee(r["emp_id"]?.ToString() ?? "");
                if (r["penalty_date"] != DBNull.Value) dpPenaltyDate.SelectedDate = Convert.ToDateTime(r["penalty_date"]);
                SetComboByTag(cmbPenaltyType, r["penalty_type"]?.ToString() ?? "");
                // A null deduction_type falls back to the "Fixed" tag; an unmatched tag leaves the
                // index-0 default selected.
                SetComboByTag(cmbDeductionType, r["deduction_type"]?.ToString() ?? "Fixed");
                txtDeductionAmount.Text = r["deduction_amount"]?.ToString();
                txtDeductionDays.Text = r["deduction_days"] != DBNull.Value ? Convert.ToInt16(r["deduction_days"]).ToString() : "";
                if (r["related_warning_id"] != DBNull.Value) cmbRelatedWarning.SelectedValue = Convert.ToInt32(r["related_warning_id"]);
                chkAppliedPayroll.IsChecked = r["applied_to_payroll"] != DBNull.Value && Convert.ToBoolean(r["applied_to_payroll"]);
                if (r["payroll_month"] != DBNull.Value) dpPayrollMonth.SelectedDate = Convert.ToDateTime(r["payroll_month"]);
                // Keeps the month picker's enabled state consistent with the applied flag, as
                // ChkPayroll_Changed does on user clicks.
                dpPayrollMonth.IsEnabled = chkAppliedPayroll.IsChecked == true;
                txtReason.Text = r["reason"]?.ToString();
                txtNotes.Text = r["notes"]?.ToString();

                txtPageTitle.Text = _language == 0 ? "تعديل الجزاء" : "Edit Penalty";
                UpdateSummary();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Selects the first ComboBoxItem whose Tag text equals tag; with no match the current
        /// selection is left unchanged.
        /// </summary>
        private void SetComboByTag(ComboBox c, string tag)
        {
            foreach (ComboBoxItem i in c.Items)
            {
                if (i.Tag?.ToString() == tag) { c.SelectedItem = i; return; }
            }
        }

        /// <summary>
        /// Checks employee, penalty type and date in that order and shows a message only for the
        /// first failure. Deduction amount and days are not checked here; unparsable text is saved
        /// as 0.
        /// </summary>
        private bool ValidateData()
        {
            if (string.IsNullOrEmpty(_selectedEmpId))
            { Msg("الرجاء اختيار الموظف", "Please select employee"); return false; }
            if (cmbPenaltyType.SelectedItem == null)
            { Msg("الرجاء اختيار نوع الجزاء", "Please select penalty type"); return false; }
            if (!dpPenaltyDate.SelectedDate.HasValue)
            { Msg("الرجاء تحديد التاريخ", "Please select date"); return false; }
            return true;
        }

        private void Msg(string ar, string en)
        {
            Tools.msgs.Show(_language == 0 ? ar : en);
        }

        private void SavePenalty(bool closeAfterSave)
        {
            // Validation and the payroll-lock check both return without writing anything.
            if (!ValidateData()) return;

            if (dpPenaltyDate.SelectedDate.HasValue && !PayrollLock.Allow(dpPenaltyDate.SelectedDate.Value)) return;

            try
            {
                if (_isEditMode)
                    DatabaseHelper.ExecuteNonQuery(BuildUpdateSql());
                else
                {
                    // In add mode the INSERT text with its @code placeholder is handed to
                    // GenerateSequentialCode with the table, column, "PEN-" prefix and width 5. A
                    // non-empty returned code replaces the proposed one shown.
                    string generatedCode = DatabaseHelper.GenerateSequentialCode(
                        "penalties", "penalty_code", "PEN-", 5, BuildInsertSql(), 0, null);
                    if (!string.IsNullOrEmpty(generatedCode))
                        txtPenaltyCode.Text = generatedCode;
                }

                // Reached only after the database write succeeded, because an exception jumps
                // straight to the catch.
                if (_syncService != null)
                {
                    // In edit mode the key is the code the row was loaded by; in add mode it is
                    // the code just shown after the insert.
                    string code = _isEditMode ? _editId : txtPenaltyCode.Text;
                    string empCode = _selectedEmpId;
                    string penaltyDate = dpPenaltyDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                    string penaltyType = GetTag(cmbPenaltyType);
                    string deductionType = GetTag(cmbDeductionType);
                    // Failed parses leave 0, matching the 0 that ToDec and ToInt write into the
                    // SQL.
                    decimal.TryParse(txtDeductionAmount.Text, out decimal deductionAmount);
                    int.TryParse(txtDeductionDays.Text, out int deductionDays);
                    string reason = txtReason.Text;
                    string relatedWarningId = IdOrNull(cmbRelatedWarning);
                    bool appliedToPayroll = chkAppliedPayroll.IsChecked == true;
                    string payrollMonth = dpPayrollMonth.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                    string notes = txtNotes.Text;
                    var syncData = new
                    {
                        penalty_code = code,
                        emp_code = empCode,
                        penalty_date = penaltyDate,
                        penalty_type = penaltyType,
                        deduction_type = deductionType,
                        deduction_amount = deductionAmount,
                        deduction_days = deductionDays,
                        reason = reason,
                        related_warning_id = relatedWarningId,
                        applied_to_payroll = appliedToPayroll,
                        payroll_month = payrollMonth,
                        notes = notes
                    };

                    if (_isEditMode)
                    {
                        // Looks up the row Id by penalty_code and passes the same values object in
                        // both value positions.
                        _syncService.TrackUpdate("penalties", DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM penalties WHERE penalty_code=N'" + Safe(code) + "'"), syncData, syncData);
                    }
                    else
                    {
                        // The new row's Id is taken as the highest Id in penalties after the
                        // insert.
                        int rowId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM penalties");
                        _syncService.TrackInsert("penalties", rowId, syncData);
                    }
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح ✓" : "Saved ✓", true);
                if (closeAfterSave) ClosePage();
                else
                {
                    // Edit mode must be cleared before ClearForm, because GenerateCode does
                    // nothing while _isEditMode is true and the old code would remain.
                    _isEditMode = false;
                    _editId = null;
                    txtPageTitle.Text = _language == 0 ? "إضافة جزاء" : "Add Penalty";
                    txtPageSubtitle.Text = _language == 0 ? "أدخل بيانات الجزاء" : "Enter penalty details";
                    ClearForm();
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private string BuildInsertSql()
        {
            // @code is left for GenerateSequentialCode to fill. Text goes through Safe, numbers
            // through ToDec and ToInt (defaulting to 0), and dates through DateSql (NULL or a
            // quoted ISO date). approved_by, created_by and Iding all receive App.UserCode.
            return $@"INSERT INTO penalties (penalty_code, emp_id, penalty_date, penalty_type, deduction_type, deduction_amount, deduction_days, reason, related_warning_id, approved_by, applied_to_payroll, payroll_month, notes, company_id, created_by, created_date, Iding, pc_nm)
            VALUES (@code, '{Safe(_selectedEmpId)}', {DateSql(dpPenaltyDate.SelectedDate)}, N'{GetTag(cmbPenaltyType)}', N'{GetTag(cmbDeductionType)}', {ToDec(txtDeductionAmount.Text)}, {ToInt(txtDeductionDays.Text)}, N'{Safe(txtReason.Text)}', {IdOrNull(cmbRelatedWarning)}, {App.UserCode}, {(chkAppliedPayroll.IsChecked == true ? 1 : 0)}, {DateSql(dpPayrollMonth.SelectedDate)}, N'{Safe(txtNotes.Text)}', {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')";
        }

        private string BuildUpdateSql()
        {
            // Uses the same value formatting as the insert but leaves the code, company and
            // creation columns untouched, keyed by _editId.
            return $@"UPDATE penalties SET emp_id='{Safe(_selectedEmpId)}', penalty_date={DateSql(dpPenaltyDate.SelectedDate)}, penalty_type=N'{GetTag(cmbPenaltyType)}', deduction_type=N'{GetTag(cmbDeductionType)}', deduction_amount={ToDec(txtDeductionAmount.Text)}, deduction_days={ToInt(txtDeductionDays.Text)}, reason=N'{Safe(txtReason.Text)}', related_warning_id={IdOrNull(cmbRelatedWarning)}, applied_to_payroll={(chkAppliedPayroll.IsChecked == true ? 1 : 0)}, payroll_month={DateSql(dpPayrollMonth.SelectedDate)}, notes=N'{Safe(txtNotes.Text)}' WHERE penalty_code=N'{Safe(_editId ?? "")}'";
        }

        private void ClearForm()
        {
            // Clearing the employee first also refreshes the summary before the remaining fields
            // are reset.
            SetEmployee("");
            cmbPenaltyType.SelectedIndex = 0;
            cmbDeductionType.SelectedIndex = 0;
            dpPenaltyDate.SelectedDate = DateTime.Today;
            txtDeductionAmount.Text = "";
            txtDeductionDays.Text = "";
            // Index -1 makes IdOrNull return NULL for the related warning.
            cmbRelatedWarning.SelectedIndex = -1;
            chkAppliedPayroll.IsChecked = false;
            dpPayrollMonth.SelectedDate = null;
            dpPayrollMonth.IsEnabled = false;
            txtReason.Text = "";
            txtNotes.Text = "";
            txtSummaryEmpName.Text = "—";
            txtSummaryType.Text = "—";
            txtSummaryDeduction.Text = "—";
            txtSummaryPayroll.Text = "—";
            // In edit mode this is a no-op, so Clear keeps the penalty code being edited.
            GenerateCode();
            if (!string.IsNullOrEmpty(_preselectedEmpId)) SetEmployee(_preselectedEmpId); // إعادة التعيين
        }

        /// <summary>
        /// A null argument becomes an empty string before it reaches SafeString.
        /// </summary>
        private string Safe(string t) { return DatabaseHelper.SafeString(t ?? ""); }

        private string DateSql(DateTime? d)
        {
            // Returns an unquoted NULL or a quoted yyyy-MM-dd literal. The invariant culture keeps
            // the format independent of the machine's calendar settings.
            return d == null ? "NULL" : $"'{d.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'";
        }

        private string ToDec(string t)
        {
            // Parses with the current culture but writes with the invariant one, so SQL always
            // gets a dot decimal separator; empty or invalid text becomes 0.
            return decimal.TryParse(t, out decimal n) ? n.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
        }

        private string ToInt(string t)
        {
            // Empty or invalid text becomes 0, so deduction_days is stored as 0 rather than NULL.
            return int.TryParse(t, out int n) ? n.ToString() : "0";
        }

        /// <summary>
        /// Returns an empty string when nothing is selected or the item has no tag.
        /// </summary>
        private string GetTag(ComboBox c) { return (c.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? ""; }

        /// <summary>
        /// Returns an unquoted value for direct insertion into SQL, or the literal NULL when
        /// nothing is selected.
        /// </summary>
        private string IdOrNull(ComboBox c) { return c.SelectedValue == null ? "NULL" : c.SelectedValue.ToString(); }

        /// <summary>
        /// Rebuilds the summary panel from the current controls. The deduction text shows days only
        /// for the Days type with a positive count. Otherwise a positive amount shows as "amt%" for
        /// Percentage, or rounded to a whole number with group separators for other types. For
        /// example, Fixed with 1500.6 shows as 1,501.
        /// </summary>
        private void UpdateSummary()
        {
            txtSummaryEmpName.Text = string.IsNullOrEmpty(_selectedEmpId) ? "—" : txtEmployee.Text;
            txtSummaryType.Text = (cmbPenaltyType.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "—";

            string deductionType = GetTag(cmbDeductionType);
            if (deductionType == "Days" && int.TryParse(txtDeductionDays.Text, out int days) && days > 0)
                txtSummaryDeduction.Text = $"{days} " + (_language == 0 ? "يوم" : "days");
            else if (decimal.TryParse(txtDeductionAmount.Text, out decimal amt) && amt > 0)
                txtSummaryDeduction.Text = deductionType == "Percentage" ? $"{amt}%" : amt.ToString("N0");
            else
                txtSummaryDeduction.Text = "—";

            // The payroll badge text and colours switch on the applied flag alone, whether or not
            // a month is set.
            if (chkAppliedPayroll.IsChecked == true)
            {
                txtSummaryPayroll.Text = _language == 0 ? "✅ مطبق" : "✅ Applied";
                borderSummaryPayroll.Background = TB("#DCFCE7");
                txtSummaryPayroll.Foreground = TB("#166534");
            }
            else
            {
                txtSummaryPayroll.Text = _language == 0 ? "⏳ غير مطبق" : "⏳ Not Applied";
                borderSummaryPayroll.Background = TB("#FEF3C7");
                txtSummaryPayroll.Foreground = TB("#92400E");
            }
        }

        /// <summary>
        /// Stores the code, shows the mapped name, the raw code, or a placeholder for an empty
        /// code, and refreshes the summary. For a non-empty code it also reloads only that
        /// employee's warnings; an empty code keeps the previous list.
        /// </summary>
        private void SetEmployee(string code)
        {
            _selectedEmpId = code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : (_empNames.TryGetValue(_selectedEmpId, out var name) && !string.IsNullOrEmpty(name) ? name : _selectedEmpId);
            UpdateSummary();

            // تحديث قائمة الإنذارات بناء على الموظف المختار
            if (!string.IsNullOrEmpty(_selectedEmpId))
            {
                try
                {
                    var warnings = new List<object>();
                    // Replacing ItemsSource drops any warning selected for a previous employee.
                    var wTable = DatabaseHelper.ExecuteQuery($"SELECT Id, warning_code + ' - ' + subject as Name FROM warnings WHERE emp_id='{Safe(_selectedEmpId)}' ORDER BY warning_date DESC");
                    foreach (System.Data.DataRow r in wTable.Rows)
                        warnings.Add(new LookupOption { Id = r[0], Name = r[1]?.ToString() ?? "" });
                    cmbRelatedWarning.ItemsSource = warnings;
                }
                catch { }
            }
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            // The popup and the search list are opened together; both close paths below close the
            // popup.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e) { popupEmployee.IsOpen = false; }

        /// <summary>
        /// Days enables the days box and empties the amount; any other type does the reverse, so
        /// the field that does not apply is saved as 0.
        /// </summary>
        private void DeductionType_Changed(object s, SelectionChangedEventArgs e)
        {
            var t = GetTag(cmbDeductionType);
            txtDeductionDays.IsEnabled = t == "Days";
            txtDeductionAmount.IsEnabled = t != "Days";
            if (t == "Days") txtDeductionAmount.Text = ""; else txtDeductionDays.Text = "";
            UpdateSummary();
        }

        private void Amount_Changed(object s, TextChangedEventArgs e) { UpdateSummary(); }

        /// <summary>
        /// Checking the box defaults the month to today when none is set. Unchecking only disables
        /// the picker; any chosen date stays and is still saved as payroll_month.
        /// </summary>
        private void ChkPayroll_Changed(object s, RoutedEventArgs e)
        {
            dpPayrollMonth.IsEnabled = chkAppliedPayroll.IsChecked == true;
            if (chkAppliedPayroll.IsChecked == true && dpPayrollMonth.SelectedDate == null)
                dpPayrollMonth.SelectedDate = DateTime.Today;
            UpdateSummary();
        }

        /// <summary>
        /// Save closes the page on success; Save &amp; New resets the form for another entry.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e) { SavePenalty(true); }

        private void BtnSaveNew_Click(object s, RoutedEventArgs e) { SavePenalty(false); }

        private void BtnClear_Click(object s, RoutedEventArgs e) { ClearForm(); }

        private void BtnCancel_Click(object s, RoutedEventArgs e) { ClosePage(); }

        private void BtnClose_Click(object s, RoutedEventArgs e) { ClosePage(); }
        /// <summary>
        /// Minimize hides the control by collapsing it; its state and data stay intact.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            new Work_Hub.Windows.PenaltyHelpWindow(_language, _isEditMode) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        /// <summary>
        /// Inside a desktop window it asks that window to close the current page, and any other
        /// window is closed. Without a window, it detaches itself from a ContentControl parent.
        /// </summary>
        private void ClosePage()
        {
            var w = Window.GetWindow(this);
            if (w != null) { if (w is desktop d) d.CloseCurrentPage(); else w.Close(); }
            else { if (this.Parent is ContentControl cc) cc.Content = null; }
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are swallowed so the status text and indicator below still update.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Builds a new brush from a colour string; an unparsable string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)); }

        /// <summary>
        /// Swaps the page background and the named brushes in this control's Resources for the
        /// chosen mode, then passes the mode on to the employee search control.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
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
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Sets flow direction and every label for the current language. The employee placeholder
        /// is written only while no employee is chosen, so it never hides a selected name.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = _isEditMode ? "تعديل الجزاء" : "إضافة جزاء";
                txtPageSubtitle.Text = "أدخل بيانات الجزاء";
                lblSectionBasic.Text = "بيانات الجزاء";
                lblSectionDeduction.Text = "تفاصيل الخصم";
                lblSectionNotes.Text = "الراتب والملاحظات";
                lblEmployee.Text = "الموظف"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblPenaltyCode.Text = "كود الجزاء";
                lblPenaltyType.Text = "نوع الجزاء";
                lblPenaltyDate.Text = "تاريخ الجزاء";
                lblDeductionType.Text = "نوع الخصم";
                lblDeductionAmount.Text = "مبلغ الخصم";
                lblDeductionDays.Text = "عدد أيام الخصم";
                lblRelatedWarning.Text = "الإنذار المرتبط";
                lblAppliedPayroll.Text = "مطبق على الراتب"; lblAppliedText.Text = "نعم";
                lblPayrollMonth.Text = "شهر الراتب";
                lblReason.Text = "السبب";
                lblNotes.Text = "ملاحظات";
                itemDeduction.Content = "خصم من الراتب"; itemSuspension.Content = "إيقاف عن العمل";
                itemDemotion.Content = "تخفيض درجة"; itemTermination.Content = "فصل"; itemOther.Content = "أخرى";
                itemFixedAmount.Content = "مبلغ ثابت"; itemPercentage.Content = "نسبة من الراتب"; itemDays.Content = "أيام خصم";
                lblSummaryTitle.Text = "ملخص الجزاء";
                lblSummaryEmp.Text = "الموظف"; lblSummaryType.Text = "النوع"; lblSummaryDeduction.Text = "الخصم"; lblSummaryPayroll.Text = "الراتب";
                txtSaveBtn.Text = "حفظ"; txtSaveNewBtn.Text = "حفظ وجديد"; txtClearBtn.Text = "مسح"; txtCancelBtn.Text = "إلغاء";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = _isEditMode ? "Edit Penalty" : "Add Penalty";
                txtPageSubtitle.Text = "Enter penalty details";
                lblSectionBasic.Text = "Penalty Info";
                lblSectionDeduction.Text = "Deduction Details";
                lblSectionNotes.Text = "Payroll & Notes";
                lblEmployee.Text = "Employee"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblPenaltyCode.Text = "Penalty Code";
                lblPenaltyType.Text = "Penalty Type";
                lblPenaltyDate.Text = "Penalty Date";
                lblDeductionType.Text = "Deduction Type";
                lblDeductionAmount.Text = "Deduction Amount";
                lblDeductionDays.Text = "Deduction Days";
                lblRelatedWarning.Text = "Related Warning";
                lblAppliedPayroll.Text = "Applied to Payroll"; lblAppliedText.Text = "Yes";
                lblPayrollMonth.Text = "Payroll Month";
                lblReason.Text = "Reason";
                lblNotes.Text = "Notes";
                itemDeduction.Content = "Salary Deduction"; itemSuspension.Content = "Suspension";
                itemDemotion.Content = "Demotion"; itemTermination.Content = "Termination"; itemOther.Content = "Other";
                itemFixedAmount.Content = "Fixed Amount"; itemPercentage.Content = "Percentage"; itemDays.Content = "Days Deduction";
                lblSummaryTitle.Text = "Penalty Summary";
                lblSummaryEmp.Text = "Employee"; lblSummaryType.Text = "Type"; lblSummaryDeduction.Text = "Deduction"; lblSummaryPayroll.Text = "Payroll";
                txtSaveBtn.Text = "Save"; txtSaveNewBtn.Text = "Save & New"; txtClearBtn.Text = "Clear"; txtCancelBtn.Text = "Cancel";
                txtStatus.Text = "Ready";
            }
        }
        #endregion
    }
}
