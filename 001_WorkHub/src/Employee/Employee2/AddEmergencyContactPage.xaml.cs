/*
 * A WPF form that creates one employee emergency-contact row or edits an existing one. The
 * constructor checks add or edit permission and loads active employees into the search picker. It
 * then either fills the fields from the stored row (edit mode) or preselects an employee. Saving
 * validates the input, clears the primary flag on the employee's other contacts when this one is
 * marked primary, and runs an INSERT or UPDATE built from the fields. When a sync service exists,
 * each touched row is reported to it. The selected employee code and the `_empNames` map are
 * shared by the picker, the summary panel and both SQL builders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Windows;
using Work_Hub.Interfaces;

namespace Work_Hub.Employee.Employee2
{
    public partial class AddEmergencyContactPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects right-to-left layout and the Arabic captions; any other value
        /// selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Set once in the constructor from whether editId was given. It decides the permission
        /// check, the page title and whether saving runs UPDATE or INSERT.
        /// </summary>
        private bool _isEditMode;
        /// <summary>
        /// Holds the contact's contact_code, not its Id column; every edit-mode WHERE clause
        /// matches on contact_code.
        /// </summary>
        private int? _editId;
        /// <summary>
        /// Kept after construction so ClearForm can restore the same employee after "Save &amp;
        /// New".
        /// </summary>
        private int? _preselectedEmpId;
        /// <summary>
        /// The chosen emp_code as text. An empty string means no employee is chosen, which
        /// ValidateData rejects.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps emp_code to the employee's name in the current language. SetEmployee reads it to
        /// turn a code into a caption.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new Dictionary<string, string>();
        /// <summary>
        /// Stays null when there is no connection string or construction throws. Every tracking
        /// call checks for null, so saving still works without sync.
        /// </summary>
        private Services.SyncService _syncService;

        public AddEmergencyContactPage(int? editId = null, int? empId = null)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editId = editId;
            _preselectedEmpId = empId;
            _isEditMode = editId.HasValue;
            // On denial the constructor returns at once, so no data is loaded and no handlers are
            // attached.
            if (_isEditMode ? !PermissionGate.CanEdit("employees") : !PermissionGate.CanAdd("employees")) { PermissionGate.DenyAndClose(this); return; }

            // Any failure here is swallowed and only leaves `_syncService` null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) { _syncService = new Services.SyncService(App.dbConns); } } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Must run before LoadContact or SetEmployee so that `_empNames` can supply a name
            // instead of a bare code.
            LoadComboBoxes();

            // Gives a default relationship; LoadContact may replace it with the stored one.
            cmbRelationship.SelectedIndex = 0;

            if (_isEditMode) LoadContact();
            else if (_preselectedEmpId.HasValue) SetEmployee(_preselectedEmpId.Value.ToString());

            // Button permissions are applied on each Loaded event, after the constructor has
            // finished.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        private void LoadComboBoxes()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                // The name column follows the UI language, so both the shown names and their sort
                // order match it.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dtEmp = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameCol} as Name FROM employees WHERE is_active = 1 ORDER BY {nameCol}");
                foreach (DataRow row in dtEmp.Rows)
                {
                    // Column 0 is the code and column 1 the name, as ordered in the SELECT; null
                    // values become empty strings.
                    string code = row[0]?.ToString() ?? ""; string name = row[1]?.ToString() ?? "";
                    // Indexer assignment makes a duplicate code overwrite the earlier name instead
                    // of throwing.
                    _empNames[code] = name; searchEmployee.AddItem(name, code);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void SetEmployee(string code)
        {
            _selectedEmpId = code ?? "";
            // An empty code restores the placeholder caption. Otherwise the name is looked up; for
            // example, a code "17" missing from the map shows "17" itself.
            if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = _language == 0 ? "— اختر الموظف —" : "— Select employee —";
            else txtEmployee.Text = _empNames.TryGetValue(_selectedEmpId, out var nm) && !string.IsNullOrEmpty(nm) ? nm : _selectedEmpId;
            // Keeps the summary panel in step with every employee change.
            UpdateSummary();
        }
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e) { popupEmployee.IsOpen = true; searchEmployee.Open(); }
        /// <summary>
        /// A null code is treated as clearing the selection.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e) { SetEmployee(e.Code ?? ""); popupEmployee.IsOpen = false; }
        private void searchEmployee_SearchClosed(object sender, EventArgs e) { popupEmployee.IsOpen = false; }

        private void LoadContact()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM emergency_contacts WHERE contact_code = {_editId}");
                // A missing row closes the page rather than showing an empty edit form.
                if (dt.Rows.Count == 0) { ClosePage(); return; }
                var row = dt.Rows[0];

                // A null emp_id leaves no employee chosen, so validation will ask for one before
                // saving.
                if (row["emp_id"] != DBNull.Value) SetEmployee(Convert.ToString(row["emp_id"]) ?? "");
                txtContactName.Text = row["contact_name"]?.ToString();
                // The relationship is stored as the item's Tag, not its caption, so it matches in
                // either language. An unknown tag keeps the default first item.
                SetComboByTag(cmbRelationship, row["relationship"]?.ToString() ?? "");
                // DBNull counts as not primary.
                chkPrimary.IsChecked = row["is_primary"] != DBNull.Value && Convert.ToBoolean(row["is_primary"]);
                txtPhone.Text = row["phone"]?.ToString();
                txtMobile.Text = row["mobile"]?.ToString();
                txtEmail.Text = row["email"]?.ToString();
                txtAddress.Text = row["address"]?.ToString();

                txtPageTitle.Text = _language == 0 ? "تعديل جهة اتصال الطوارئ" : "Edit Emergency Contact";
                UpdateSummary();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Picks the first item whose Tag text equals the given tag. If nothing matches, the
        /// current selection is left unchanged.
        /// </summary>
        private void SetComboByTag(ComboBox c, string tag)
        {
            foreach (ComboBoxItem item in c.Items)
                if (item.Tag?.ToString() == tag) { c.SelectedItem = item; return; }
        }

        /// <summary>
        /// Checks run in this order and stop at the first failure with a message. Phone, email and
        /// address are optional.
        /// </summary>
        private bool ValidateData()
        {
            if (string.IsNullOrEmpty(_selectedEmpId)) { Msg("الرجاء اختيار الموظف", "Please select employee"); return false; }
            if (string.IsNullOrWhiteSpace(txtContactName.Text)) { Msg("الرجاء إدخال اسم جهة الاتصال", "Please enter contact name"); txtContactName.Focus(); return false; }
            if (cmbRelationship.SelectedItem == null) { Msg("الرجاء اختيار صلة القرابة", "Please select relationship"); return false; }
            if (string.IsNullOrWhiteSpace(txtMobile.Text)) { Msg("الرجاء إدخال رقم الجوال", "Please enter mobile number"); txtMobile.Focus(); return false; }
            return true;
        }
        private void Msg(string ar, string en) => Tools.msgs.Show(_language == 0 ? ar : en);

        private void SaveContact(bool closeAfterSave)
        {
            if (!ValidateData()) return;
            try
            {
                // Before this contact is saved as primary, the flag is cleared on the employee's
                // other primary contacts, so this one becomes the employee's only primary contact.
                if (chkPrimary.IsChecked == true)
                {
                    // The same WHERE clause drives both the SELECT and the UPDATE, so the tracked
                    // rows are exactly the cleared ones. In edit mode it skips the contact being
                    // saved.
                    string where = $"WHERE emp_id = '{Safe(_selectedEmpId)}' AND is_primary = 1" + (_isEditMode ? $" AND contact_code != {_editId}" : "");
                    // The SELECT must come first; after the UPDATE these rows no longer have
                    // is_primary = 1 and would not match.
                    var dtPrim = DatabaseHelper.ExecuteQuery("SELECT Id, contact_code FROM emergency_contacts " + where);
                    DatabaseHelper.ExecuteNonQuery("UPDATE emergency_contacts SET is_primary = 0 " + where);
                    // Each cleared row is reported as an update with IsPrimary false, and the same
                    // object is passed for both value arguments.
                    if (this._syncService != null) foreach (DataRow pr in dtPrim.Rows)
                        { var pd = new { Code = Convert.ToInt32(pr["contact_code"]), IsPrimary = false }; _syncService.TrackUpdate("emergency_contacts", Convert.ToInt32(pr["Id"]), pd, pd); }
                }

                DatabaseHelper.ExecuteNonQuery(_isEditMode ? BuildUpdateSql() : BuildInsertSql());

                if (this._syncService != null)
                {
                    // Edit mode looks up the Id by contact_code. Insert mode takes the largest Id
                    // in the table as the new row's Id.
                    int recId = _isEditMode ? DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM emergency_contacts WHERE contact_code = {_editId}") : DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM emergency_contacts");
                    // Only the contact name is sent as the sync payload.
                    var syncData = new { ContactName = txtContactName.Text };
                    if (_isEditMode) _syncService.TrackUpdate("emergency_contacts", recId, syncData, syncData);
                    else _syncService.TrackInsert("emergency_contacts", recId, syncData);
                }
                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح ✓" : "Saved ✓", true);
                // "Save" closes the page, while "Save & New" clears the form for the next entry.
                if (closeAfterSave) ClosePage(); else ClearForm();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The new code is the highest existing code plus one; for example, codes 1 to 5 give 6.
        /// ISNULL gives 1 for an empty table, and 1 is also kept if the query throws.
        /// </summary>
        private string BuildInsertSql()
        {
            int nextCode = 1;
            try { nextCode = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(contact_code), 0) + 1 FROM emergency_contacts"); } catch { }
            // Text values pass through Safe and use the N prefix for Unicode. The relationship
            // comes from the item tag, and the company, user code and machine name are recorded
            // too.
            return $@"INSERT INTO emergency_contacts (
                contact_code, emp_id, contact_name, relationship, phone, mobile, email, address, is_primary,
                company_id, Iding, pc_nm
            ) VALUES (
                {nextCode}, '{Safe(_selectedEmpId)}', N'{Safe(txtContactName.Text)}', N'{GetTag(cmbRelationship)}',
                N'{Safe(txtPhone.Text)}', N'{Safe(txtMobile.Text)}', N'{Safe(txtEmail.Text)}', N'{Safe(txtAddress.Text)}',
                {(chkPrimary.IsChecked == true ? 1 : 0)},
                {App.CompanyId}, {App.UserCode}, N'{Environment.MachineName}'
            )";
        }

        /// <summary>
        /// Rewrites only the contact fields, leaving company_id, Iding and pc_nm as inserted. The
        /// row is matched by contact_code.
        /// </summary>
        private string BuildUpdateSql() => $@"UPDATE emergency_contacts SET
                emp_id = '{Safe(_selectedEmpId)}', contact_name = N'{Safe(txtContactName.Text)}',
                relationship = N'{GetTag(cmbRelationship)}',
                phone = N'{Safe(txtPhone.Text)}', mobile = N'{Safe(txtMobile.Text)}',
                email = N'{Safe(txtEmail.Text)}', address = N'{Safe(txtAddress.Text)}',
                is_primary = {(chkPrimary.IsChecked == true ? 1 : 0)}
                WHERE contact_code = {_editId}";

        /// <summary>
        /// The first SetEmployee call refreshes the summary while the old field values are still
        /// present. That is why the summary texts and badge colors are reset by hand below.
        /// </summary>
        private void ClearForm()
        {
            SetEmployee("");
            cmbRelationship.SelectedIndex = 0; txtContactName.Text = ""; txtPhone.Text = "";
            txtMobile.Text = ""; txtEmail.Text = ""; txtAddress.Text = ""; chkPrimary.IsChecked = false;
            txtSummaryEmpName.Text = "—"; txtSummaryContact.Text = "—"; txtSummaryRelation.Text = "—";
            txtSummaryMobile.Text = "—"; txtSummaryPrimary.Text = "—";
            borderSummaryPrimary.Background = ToBrush("#F1F5F9"); txtSummaryPrimary.Foreground = ToBrush("#64748B");
            // Reselects the preselected employee, if any, so repeated entries stay on that
            // employee.
            if (_preselectedEmpId.HasValue) SetEmployee(_preselectedEmpId.Value.ToString());
        }

        /// <summary>
        /// Turns null into an empty string before DatabaseHelper.SafeString processes it.
        /// </summary>
        private string Safe(string t) => DatabaseHelper.SafeString(t ?? "");
        /// <summary>
        /// Returns an empty string when nothing is selected or the item has no Tag.
        /// </summary>
        private string GetTag(ComboBox c) => (c.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

        /// <summary>
        /// Mirrors the form, showing a dash for empty values. The employee is shown by its picker
        /// caption and the relationship by its visible Content, not its tag.
        /// </summary>
        private void UpdateSummary()
        {
            txtSummaryEmpName.Text = string.IsNullOrEmpty(_selectedEmpId) ? "—" : txtEmployee.Text;
            txtSummaryContact.Text = string.IsNullOrWhiteSpace(txtContactName.Text) ? "—" : txtContactName.Text;
            txtSummaryRelation.Text = (cmbRelationship.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "—";
            txtSummaryMobile.Text = string.IsNullOrWhiteSpace(txtMobile.Text) ? "—" : txtMobile.Text;

            // The badge text and colors switch between the primary and secondary styles.
            if (chkPrimary.IsChecked == true)
            {
                txtSummaryPrimary.Text = _language == 0 ? "⭐ رئيسية" : "⭐ Primary";
                borderSummaryPrimary.Background = ToBrush("#FEF3C7");
                txtSummaryPrimary.Foreground = ToBrush("#92400E");
            }
            else
            {
                txtSummaryPrimary.Text = _language == 0 ? "ثانوية" : "Secondary";
                borderSummaryPrimary.Background = ToBrush("#F1F5F9");
                txtSummaryPrimary.Foreground = ToBrush("#64748B");
            }
        }

        private void BtnSave_Click(object s, RoutedEventArgs e) => SaveContact(true);
        private void BtnSaveNew_Click(object s, RoutedEventArgs e) => SaveContact(false);
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        private void BtnCancel_Click(object s, RoutedEventArgs e) => ClosePage();
        private void BtnClose_Click(object s, RoutedEventArgs e) => ClosePage();
        /// <summary>
        /// Only collapses the control; the page stays open and keeps its values.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new EmergencyContactHelpWindow(_language, _isEditMode) { Owner = Window.GetWindow(this) };
            w.ShowDialog();
        }

        /// <summary>
        /// Inside a `desktop` window, the host is asked to close the current page. Any other window
        /// is closed outright. With no window, the page is removed from its ContentControl host.
        /// </summary>
        private void ClosePage()
        {
            var parent = Window.GetWindow(this);
            if (parent != null)
            {
                if (parent is desktop d) d.CloseCurrentPage();
                else parent.Close();
            }
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so that the status text and indicator are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the page-level brush resources under these keys with the dark or light palette
        /// and passes the mode on to the employee picker.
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
            searchEmployee?.ApplyTheme(isDarkMode);
        }
        /// <summary>
        /// Builds a brush from a hex color string through ColorConverter.
        /// </summary>
        private SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every caption for the chosen language. The employee placeholder is written only
        /// when no employee is chosen, so a selected name is not overwritten.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = _isEditMode ? "تعديل جهة اتصال الطوارئ" : "إضافة جهة اتصال طوارئ";
                txtPageSubtitle.Text = "أدخل بيانات جهة الاتصال";
                lblSectionBasic.Text = "بيانات جهة الاتصال";
                lblSectionAddress.Text = "العنوان";
                lblEmployee.Text = "الموظف"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblContactName.Text = "اسم جهة الاتصال";
                lblRelationship.Text = "صلة القرابة"; itemSpouse.Content = "زوج/زوجة"; itemFather.Content = "أب"; itemMother.Content = "أم";
                itemBrother.Content = "أخ"; itemSister.Content = "أخت"; itemSon.Content = "ابن"; itemDaughter.Content = "ابنة";
                itemFriend.Content = "صديق"; itemOther.Content = "أخرى";
                lblPrimary.Text = "جهة اتصال رئيسية"; lblPrimaryText.Text = "نعم، رئيسية";
                lblPhone.Text = "هاتف ثابت"; lblMobile.Text = "الجوال"; lblEmail.Text = "البريد الإلكتروني";
                lblSummaryTitle.Text = "ملخص جهة الاتصال"; lblSummaryEmp.Text = "الموظف"; lblSummaryContact.Text = "جهة الاتصال";
                lblSummaryRelation.Text = "القرابة"; lblSummaryMobile.Text = "الجوال"; lblSummaryPrimary.Text = "الأولوية";
                txtSaveBtn.Text = "حفظ"; txtSaveNewBtn.Text = "حفظ وجديد"; txtClearBtn.Text = "مسح"; txtCancelBtn.Text = "إلغاء"; txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = _isEditMode ? "Edit Emergency Contact" : "Add Emergency Contact";
                txtPageSubtitle.Text = "Enter contact details";
                lblSectionBasic.Text = "Contact Information"; lblSectionAddress.Text = "Address";
                lblEmployee.Text = "Employee"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblContactName.Text = "Contact Name";
                lblRelationship.Text = "Relationship"; itemSpouse.Content = "Spouse"; itemFather.Content = "Father"; itemMother.Content = "Mother";
                itemBrother.Content = "Brother"; itemSister.Content = "Sister"; itemSon.Content = "Son"; itemDaughter.Content = "Daughter";
                itemFriend.Content = "Friend"; itemOther.Content = "Other";
                lblPrimary.Text = "Primary Contact"; lblPrimaryText.Text = "Yes, primary";
                lblPhone.Text = "Phone"; lblMobile.Text = "Mobile"; lblEmail.Text = "Email";
                lblSummaryTitle.Text = "Contact Summary"; lblSummaryEmp.Text = "Employee"; lblSummaryContact.Text = "Contact";
                lblSummaryRelation.Text = "Relation"; lblSummaryMobile.Text = "Mobile"; lblSummaryPrimary.Text = "Priority";
                txtSaveBtn.Text = "Save"; txtSaveNewBtn.Text = "Save & New"; txtClearBtn.Text = "Clear"; txtCancelBtn.Text = "Cancel"; txtStatus.Text = "Ready";
            }
        }
    }
}
