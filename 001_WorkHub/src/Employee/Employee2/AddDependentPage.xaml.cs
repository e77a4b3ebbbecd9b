/*
 * A WPF form that adds a new row to the dependents table, or edits an existing one, for one active
 * employee. The constructor checks the "employees" add or edit permission. It then applies
 * language and theme and fills the employee search list. In edit mode it loads the row by
 * dep_code; otherwise it can preselect a passed employee code. Saving validates the form, builds
 * an INSERT or UPDATE from the control values, runs it, and, when a sync service exists, queues a
 * snapshot of the saved row. After construction the chosen employee code changes only through
 * SetEmployee, which also refreshes the summary panel that UpdateSummary recomputes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee2
{
    public partial class AddDependentPage : UserControl , IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; every other value selects English, since
        /// each language branch compares against 0.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// True when an editId was passed; it decides which permission is checked, the title, and
        /// whether saving builds an UPDATE or an INSERT.
        /// </summary>
        private bool _isEditMode;
        /// <summary>
        /// dep_code of the row being edited, placed in the WHERE clauses of the load, update and
        /// sync queries.
        /// </summary>
        private int? _editId;
        /// <summary>
        /// Employee code applied on open in add mode and reapplied by ClearForm, so "save and new"
        /// keeps the same employee selected.
        /// </summary>
        private int? _preselectedEmpId;
        /// <summary>
        /// emp_code of the chosen employee as text; an empty string means none is chosen, which
        /// ValidateData rejects.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps emp_code to the display name in the current language; SetEmployee reads it to show
        /// a name instead of a code.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();
        /// <summary>
        /// Stays null when there is no connection string or creation throws; saving then writes the
        /// row without queueing anything.
        /// </summary>
        private SyncService? _syncService;  // [SYNC]

        #region Init

        public AddDependentPage(int? editId = null, int? empId = null)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editId = editId;
            _preselectedEmpId = empId;
            // Edit mode is derived solely from editId; empId is used only when editId is null.
            _isEditMode = editId.HasValue;

            // حماية: تعديل/إضافة تابع — permissions "employees"
            if (!(_isEditMode ? Services.PermissionGate.CanEdit("employees") : Services.PermissionGate.CanAdd("employees")))
            { Services.PermissionGate.DenyAndClose(this); return; }

            // [SYNC] طابور المزامنة - لا يؤثر على الحفظ
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // LoadComboBoxes must run before LoadDependent or SetEmployee so _empNames already
            // holds names; otherwise txtEmployee would show the raw code.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadComboBoxes();
            // Both combos default to their first item; in edit mode LoadDependent overrides this
            // by matching stored tags.
            cmbRelationship.SelectedIndex = 0;
            cmbGender.SelectedIndex = 0;

            if (_isEditMode) LoadDependent();
            else if (_preselectedEmpId.HasValue)
                SetEmployee(_preselectedEmpId.Value.ToString());

            // Button permissions are applied on Loaded rather than here, so the buttons they act
            // on are already part of the loaded control.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        private void LoadComboBoxes()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                // The name column follows the language, so both the displayed names and the sort
                // order change with it.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = Data.DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameCol} as Name FROM employees WHERE is_active = 1 ORDER BY {nameCol}");
                foreach (DataRow row in dt.Rows)
                {
                    // Columns are read by position: column 0 is emp_code and column 1 is the
                    // aliased name.
                    string code = row[0]?.ToString() ?? "";
                    string name = row[1]?.ToString() ?? "";
                    // A duplicate code overwrites the earlier dictionary entry, while the search
                    // control still receives both items.
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// A null or empty code shows the placeholder. Otherwise the mapped name is shown, falling
        /// back to the code itself. For example, an inactive employee's code loaded in edit mode is
        /// not in _empNames, so the code is displayed.
        /// </summary>
        private void SetEmployee(string? code)
        {
            _selectedEmpId = code ?? "";
            if (string.IsNullOrEmpty(_selectedEmpId))
                txtEmployee.Text = _language == 0 ? "— اختر الموظف —" : "— Select employee —";
            else
                txtEmployee.Text = _empNames.TryGetValue(_selectedEmpId, out var nm) && !string.IsNullOrEmpty(nm) ? nm : _selectedEmpId;
            UpdateSummary();
        }

        // ===== منتقي الموظف =====
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e) { popupEmployee.IsOpen = true; searchEmployee.Open(); }
        /// <summary>
        /// Picking an item stores its code, updates the display and summary, and closes the popup.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e) { SetEmployee(e.Code); popupEmployee.IsOpen = false; }
        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        #endregion

        #region Load Data

        /// <summary>
        /// Reads the row whose dep_code equals _editId; if none exists the page closes at once
        /// without any message.
        /// </summary>
        private void LoadDependent()
        {
            try
            {
                var dt = Data.DatabaseHelper.ExecuteQuery($"SELECT * FROM dependents WHERE dep_code = {_editId}");
                if (dt.Rows.Count == 0) { ClosePage(); return; }
                var row = dt.Rows[0];

                // A null emp_id leaves the "select employee" placeholder, and saving is then
                // blocked until one is picked.
                if (row["emp_id"] != DBNull.Value)
                    SetEmployee(Convert.ToString(row["emp_id"]) ?? "");

                // Combos are matched by Tag against the stored value; an unmatched value keeps the
                // constructor's default first item.
                SetComboByTag(cmbRelationship, row["relationship"]?.ToString() ?? "");
                SetComboByTag(cmbGender, row["gender"]?.ToString() ?? "");

                if (row["birth_date"] != DBNull.Value)
                    dpBirthDate.SelectedDate = Convert.ToDateTime(row["birth_date"]);

                txtNameAr.Text = row["full_name_ar"]?.ToString();
                txtNameEn.Text = row["full_name_en"]?.ToString();
                txtNationalId.Text = row["national_id"]?.ToString();
                txtPhone.Text = row["phone"]?.ToString();

                // A null is_insured counts as not insured.
                chkInsured.IsChecked = row["is_insured"] != DBNull.Value && Convert.ToBoolean(row["is_insured"]);
                txtInsuranceNo.Text = row["insurance_no"]?.ToString();
                // The insurance number box is enabled only when insured, the same rule that
                // ChkInsured_Changed applies.
                txtInsuranceNo.IsEnabled = chkInsured.IsChecked == true;

                txtNotes.Text = row["notes"]?.ToString();

                txtPageTitle.Text = _language == 0 ? "تعديل التابع" : "Edit Dependent";
                UpdateSummary();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Selects the first item whose Tag text equals tag; with no match the current selection
        /// stays unchanged.
        /// </summary>
        private void SetComboByTag(ComboBox cmb, string tag)
        {
            foreach (ComboBoxItem item in cmb.Items)
                if (item.Tag?.ToString() == tag) { cmb.SelectedItem = item; break; }
        }

        #endregion

        #region Save

        /// <summary>
        /// Checks run in order and stop at the first failure, showing one message. Only the Arabic
        /// name box receives focus. English name, gender, birth date and the other fields are
        /// optional.
        /// </summary>
        private bool ValidateData()
        {
            if (string.IsNullOrEmpty(_selectedEmpId))
            { Msg("الرجاء اختيار الموظف", "Please select employee"); return false; }
            if (cmbRelationship.SelectedItem == null)
            { Msg("الرجاء اختيار صلة القرابة", "Please select relationship"); return false; }
            if (string.IsNullOrWhiteSpace(txtNameAr.Text))
            { Msg("الرجاء إدخال الاسم بالعربي", "Please enter Arabic name"); txtNameAr.Focus(); return false; }
            return true;
        }

        private void Msg(string ar, string en)
        {
            Tools.msgs.Show(_language == 0 ? ar : en);
        }

        /// <summary>
        /// closeAfterSave true closes the page after a successful save; false clears the form for
        /// another entry. An exception after ExecuteNonQuery, for example in the sync queries,
        /// still reports failure although the row is already written, and the form is neither
        /// closed nor cleared.
        /// </summary>
        private void SaveDependent(bool closeAfterSave)
        {
            if (!ValidateData()) return;
            try
            {
                string sql = _isEditMode ? BuildUpdateSql() : BuildInsertSql();
                Data.DatabaseHelper.ExecuteNonQuery(sql);

                // [SYNC] قيد الطابور فقط
                if (_syncService != null)
                {
                    // In edit mode the row Id is read by dep_code; after an insert it is taken as
                    // the largest Id in the table.
                    var newId = _isEditMode ? Data.DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM dependents WHERE dep_code = {_editId}") : Data.DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM dependents");
                    // In edit mode the key is _editId itself; after an insert the new dep_code is
                    // read back through the Id found above.
                    var pk = _isEditMode ? (int)_editId! : Data.DatabaseHelper.ExecuteScalar<int>($"SELECT dep_code FROM dependents WHERE Id = {newId}");
                    // The snapshot holds the listed columns only; insurance_no, notes and the
                    // company and machine columns are not included.
                    var snap = new
                    {
                        dep_code = pk,
                        emp_id = _selectedEmpId,
                        full_name_ar = txtNameAr.Text,
                        full_name_en = txtNameEn.Text,
                        relationship = GetTag(cmbRelationship),
                        birth_date = dpBirthDate.SelectedDate,
                        gender = GetTag(cmbGender),
                        national_id = txtNationalId.Text,
                        phone = txtPhone.Text,
                        is_insured = chkInsured.IsChecked == true
                    };
                    // Edits are queued as updates and additions as inserts, both keyed by table
                    // name and row Id.
                    if (_isEditMode) _syncService.TrackUpdate("dependents", newId, snap, snap);
                    else  _syncService.TrackInsert("dependents", newId, snap);
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح ✓" : "Saved ✓", true);
                if (closeAfterSave) ClosePage();
                else ClearForm();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The new dep_code is the current maximum plus one; for example, existing codes 1, 2 and 5
        /// give 6, and an empty table gives ISNULL(NULL,0)+1 = 1. If the query throws, the code
        /// stays 1.
        /// </summary>
        private string BuildInsertSql()
        {
            int newCode = 1;
            try { newCode = Data.DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(dep_code), 0) + 1 FROM dependents"); }
            catch { }

            // Text columns use the N prefix for Unicode literals, while emp_id does not. Besides
            // the form values, the row stores App.CompanyId in company_id, App.UserCode in Iding
            // and the machine name in pc_nm.
            return $@"INSERT INTO dependents (
                dep_code, emp_id, full_name_ar, full_name_en, relationship,
                birth_date, gender, national_id, phone,
                is_insured, insurance_no, notes,
                company_id, Iding, pc_nm
            ) VALUES (
                {newCode}, '{Safe(_selectedEmpId)}',
                N'{Safe(txtNameAr.Text)}', N'{Safe(txtNameEn.Text)}', N'{GetTag(cmbRelationship)}',
                {DateSql(dpBirthDate.SelectedDate)}, N'{GetTag(cmbGender)}',
                N'{Safe(txtNationalId.Text)}', N'{Safe(txtPhone.Text)}',
                {(chkInsured.IsChecked == true ? 1 : 0)}, N'{Safe(txtInsuranceNo.Text)}',
                N'{Safe(txtNotes.Text)}',
                {App.CompanyId}, {App.UserCode}, N'{Safe(Environment.MachineName)}'
            )";
        }

        /// <summary>
        /// Updates only the form columns; dep_code, company_id, Iding and pc_nm keep their stored
        /// values.
        /// </summary>
        private string BuildUpdateSql()
        {
            return $@"UPDATE dependents SET
                emp_id = '{Safe(_selectedEmpId)}',
                full_name_ar = N'{Safe(txtNameAr.Text)}', full_name_en = N'{Safe(txtNameEn.Text)}',
                relationship = N'{GetTag(cmbRelationship)}',
                birth_date = {DateSql(dpBirthDate.SelectedDate)}, gender = N'{GetTag(cmbGender)}',
                national_id = N'{Safe(txtNationalId.Text)}', phone = N'{Safe(txtPhone.Text)}',
                is_insured = {(chkInsured.IsChecked == true ? 1 : 0)}, insurance_no = N'{Safe(txtInsuranceNo.Text)}',
                notes = N'{Safe(txtNotes.Text)}'
                WHERE dep_code = {_editId}";
        }

        private void ClearForm()
        {
            // SetEmployee(null) recomputes the summary before the fields below are emptied, so it
            // would still show old values; the explicit reset after the clearing handles that.
            SetEmployee(null);
            cmbRelationship.SelectedIndex = 0;
            cmbGender.SelectedIndex = 0;
            dpBirthDate.SelectedDate = null;
            txtNameAr.Text = ""; txtNameEn.Text = "";
            txtNationalId.Text = ""; txtPhone.Text = "";
            chkInsured.IsChecked = false; txtInsuranceNo.Text = ""; txtInsuranceNo.IsEnabled = false;
            txtNotes.Text = "";

            txtSummaryEmpName.Text = "—"; txtSummaryName.Text = "—";
            txtSummaryRelation.Text = "—"; txtSummaryAge.Text = "—"; txtSummaryInsurance.Text = "—";

            // Reapplying the preselected employee runs UpdateSummary again, now against the
            // cleared fields.
            if (_preselectedEmpId.HasValue) SetEmployee(_preselectedEmpId.Value.ToString());
        }

        private string Safe(string? t) => Data.DatabaseHelper.SafeString(t ?? "");
        /// <summary>
        /// null becomes the unquoted SQL NULL; otherwise the date is written as a quoted yyyy-MM-dd
        /// string in the invariant culture, so the result does not depend on the machine's locale.
        /// </summary>
        private string DateSql(DateTime? d) => d == null ? "NULL" : $"'{d.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'";

        /// <summary>
        /// Returns an empty string when nothing is selected or the item has no Tag, so an empty
        /// value is then written to the column.
        /// </summary>
        private string GetTag(ComboBox c) => (c.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

        /// <summary>تحديث لوحة الملخص</summary>
        private void UpdateSummary()
        {
            txtSummaryEmpName.Text = !string.IsNullOrEmpty(_selectedEmpId) ? txtEmployee.Text : "—";
            txtSummaryName.Text = string.IsNullOrWhiteSpace(txtNameAr.Text) ? "—" : txtNameAr.Text;
            // Uses the item's Content, the localized label, not the Tag that is saved.
            txtSummaryRelation.Text = (cmbRelationship.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "—";

            // حساب العمر
            if (dpBirthDate.SelectedDate.HasValue)
            {
                // Subtracts the years, then takes one off if this year's birthday has not yet
                // come. For example, a birth date one day short of thirty years ago gives 30, then
                // 29.
                int age = DateTime.Today.Year - dpBirthDate.SelectedDate.Value.Year;
                if (dpBirthDate.SelectedDate.Value.Date > DateTime.Today.AddYears(-age)) age--;
                txtSummaryAge.Text = _language == 0 ? $"{age} سنة" : $"{age} years";
            }
            else
            {
                txtSummaryAge.Text = "—";
            }

            // التأمين
            if (chkInsured.IsChecked == true)
            {
                txtSummaryInsurance.Text = _language == 0 ? "مؤمّن ✅" : "Insured ✅";
                // The insured and not-insured states each set their own text, background and
                // foreground, so toggling fully replaces the previous look.
                borderSummaryIns.Background = ToBrush("#DCFCE7");
                txtSummaryInsurance.Foreground = ToBrush("#166534");
            }
            else
            {
                txtSummaryInsurance.Text = _language == 0 ? "غير مؤمّن" : "Not Insured";
                borderSummaryIns.Background = ToBrush("#FEE2E2");
                txtSummaryInsurance.Foreground = ToBrush("#991B1B");
            }
        }

        #endregion

        #region Events

        private void DpBirthDate_Changed(object s, SelectionChangedEventArgs e) => UpdateSummary();
        /// <summary>
        /// Unchecking empties the insurance number, so it is saved as an empty string rather than
        /// the earlier value.
        /// </summary>
        private void ChkInsured_Changed(object s, RoutedEventArgs e)
        {
            txtInsuranceNo.IsEnabled = chkInsured.IsChecked == true;
            if (chkInsured.IsChecked != true) txtInsuranceNo.Text = "";
            UpdateSummary();
        }

        private void BtnSave_Click(object s, RoutedEventArgs e) => SaveDependent(true);
        private void BtnSaveNew_Click(object s, RoutedEventArgs e) => SaveDependent(false);
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        private void BtnCancel_Click(object s, RoutedEventArgs e) => ClosePage();
        private void BtnClose_Click(object s, RoutedEventArgs e) => ClosePage();
        /// <summary>
        /// Minimizing only collapses this control; the page stays open and keeps its entered
        /// values.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Opens the help window modally, owned by the hosting window and told the language and
        /// mode.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var owner = Window.GetWindow(this);
            new DependentHelpWindow(_language, _isEditMode) { Owner = owner }
                .ShowDialog();
        }

        /// <summary>
        /// Closing depends on the host: a desktop window closes its current page, any other window
        /// closes entirely, and with no window the page removes itself from a parent
        /// ContentControl.
        /// </summary>
        private void ClosePage()
        {
            var win = Window.GetWindow(this);
            if (win is desktop dsk) dsk.CloseCurrentPage();
            else if (win != null) win.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        #endregion

        #region Theme & Language

        private void UpdateStatus(string msg, bool ok)
        {
            // A failure in the toast notification is ignored, so the inline status text and
            // indicator below are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }   // إشعار عام أنيق (يبقى السطر الداخلي كما هو احتياطاً)
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces brushes under fixed keys in this control's Resources and sets the grid
        /// background directly; elements pick up the new brushes only if they look these keys up
        /// dynamically.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
            // Passes the theme on to the employee search control as well.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Parses a hex color string and creates a new brush on every call.
        /// </summary>
        private SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Sets flow direction and every label, combo item and button text for the chosen
            // language; the title also depends on edit mode.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = _isEditMode ? "تعديل التابع" : "إضافة تابع جديد";
                txtPageSubtitle.Text = "أدخل بيانات التابع";
                lblSectionBasic.Text = "البيانات الأساسية";
                lblSectionInsurance.Text = "التأمين الصحي";
                lblSectionNotes.Text = "ملاحظات";
                lblEmployee.Text = "الموظف";
                // The placeholder is written only when no employee is chosen, so a name already
                // shown is kept.
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblRelationship.Text = "صلة القرابة";
                lblGender.Text = "الجنس";
                lblBirthDate.Text = "تاريخ الميلاد";
                lblNameAr.Text = "الاسم بالعربي";
                lblNameEn.Text = "الاسم بالإنجليزي";
                lblNationalId.Text = "رقم الهوية";
                lblPhone.Text = "رقم الهاتف";
                lblInsured.Text = "مؤمّن عليه";
                lblInsuredText.Text = "نعم، مؤمّن";
                lblInsuranceNo.Text = "رقم التأمين";
                itemSpouse.Content = "زوج/زوجة"; itemSon.Content = "ابن"; itemDaughter.Content = "ابنة";
                itemFather.Content = "أب"; itemMother.Content = "أم";
                itemBrother.Content = "أخ"; itemSister.Content = "أخت";
                itemOther.Content = "أخرى";
                itemMale.Content = "ذكر"; itemFemale.Content = "أنثى";
                lblSummaryTitle.Text = "ملخص التابع"; lblSummaryEmp.Text = "الموظف";
                lblSummaryName.Text = "الاسم"; lblSummaryRelation.Text = "القرابة";
                lblSummaryAge.Text = "العمر"; lblSummaryInsurance.Text = "التأمين";
                txtSaveBtn.Text = "حفظ";
                txtSaveNewBtn.Text = "حفظ وجديد";
                txtClearBtn.Text = "مسح";
                txtCancelBtn.Text = "إلغاء";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = _isEditMode ? "Edit Dependent" : "Add New Dependent";
                txtPageSubtitle.Text = "Enter dependent details";
                lblSectionBasic.Text = "Basic Information";
                lblSectionInsurance.Text = "Health Insurance";
                lblSectionNotes.Text = "Notes";
                lblEmployee.Text = "Employee";
                // Same rule as the Arabic branch: a shown employee name is not replaced by the
                // placeholder.
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblRelationship.Text = "Relationship";
                lblGender.Text = "Gender";
                lblBirthDate.Text = "Birth Date";
                lblNameAr.Text = "Name (Arabic)";
                lblNameEn.Text = "Name (English)";
                lblNationalId.Text = "National ID";
                lblPhone.Text = "Phone";
                lblInsured.Text = "Insured";
                lblInsuredText.Text = "Yes, insured";
                lblInsuranceNo.Text = "Insurance No.";
                itemSpouse.Content = "Spouse"; itemSon.Content = "Son"; itemDaughter.Content = "Daughter";
                itemFather.Content = "Father"; itemMother.Content = "Mother";
                itemBrother.Content = "Brother"; itemSister.Content = "Sister";
                itemOther.Content = "Other";
                itemMale.Content = "Male"; itemFemale.Content = "Female";
                lblSummaryTitle.Text = "Dependent Summary"; lblSummaryEmp.Text = "Employee";
                lblSummaryName.Text = "Name"; lblSummaryRelation.Text = "Relationship";
                lblSummaryAge.Text = "Age"; lblSummaryInsurance.Text = "Insurance";
                txtSaveBtn.Text = "Save";
                txtSaveNewBtn.Text = "Save & New";
                txtClearBtn.Text = "Clear";
                txtCancelBtn.Text = "Cancel";
                txtStatus.Text = "Ready";
            }
        }

        #endregion
    }
}
