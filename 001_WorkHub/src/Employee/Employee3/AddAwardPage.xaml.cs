/*
 * Creates or edits an employee award row in the awards table from a WPF form. The constructor
 * checks add or edit permission for "employees" and then prepares language, theme, the employee
 * search list and a proposed code. In edit mode it then loads the existing row by its code. Each
 * employee choice goes through SetEmployee, which stores the code and refreshes the summary panel.
 * Saving validates the form, runs an INSERT or UPDATE built from the fields, and, when a
 * SyncService exists, records the same values as a tracked insert or update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;
using Color = System.Windows.Media.Color;

namespace Work_Hub.Employee.Employee3
{
    /// <summary>
    /// إضافة / تعديل مكافأة
    /// </summary>
    public partial class AddAwardPage : UserControl, IThemeable
    {
        /// <summary>
        /// Ids holds the Id of the row loaded in edit mode and is passed to TrackUpdate; it stays 0
        /// when the loaded row's Id is DBNull.
        /// </summary>
        private int Ids;
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Set once from a non-empty editId and cleared after a save that keeps the page open, so
        /// the next save from that page inserts a new row.
        /// </summary>
        private bool _isEditMode;
        /// <summary>
        /// The award_code of the row being edited, used both to load it and in the UPDATE's WHERE
        /// clause.
        /// </summary>
        private string _editId;
        private SyncService _syncService;
        /// <summary>
        /// Server path of the attachment, from an upload or from the loaded row; null means no
        /// attachment and is written to the database as an empty string.
        /// </summary>
        private string _documentPath;

        // قيد الموظف
        private string _preselectedEmpCode = "";
        /// <summary>
        /// The chosen employee's emp_code, stored in the emp_id column; an empty value means no
        /// employee and is rejected by ValidateData.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps emp_code to the display name in the current language, filled by LoadComboBoxes so
        /// SetEmployee can turn a code into a name.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();

        /// <summary>
        /// A non-null editId opens the page in edit mode; empCode preselects an employee for new
        /// awards and is reapplied after every ClearForm.
        /// </summary>
        public AddAwardPage(string editId = null, string empCode = "")
        {
            InitializeComponent();

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editId = editId;
            _preselectedEmpCode = empCode ?? "";

            if (!string.IsNullOrEmpty(_editId))
                _isEditMode = true;

            // فحص صلاحيات الصفحة (تعديل/إضافة)
            if (!(_isEditMode ? Services.PermissionGate.CanEdit("employees")
                              : Services.PermissionGate.CanAdd("employees")))
            {
                // When permission is denied the constructor stops here, so no data is loaded and
                // no handlers are attached.
                Services.PermissionGate.DenyAndClose(this);
                return;
            }

            // Any failure creating the sync service is swallowed; _syncService then stays null and
            // saving skips change tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // LoadComboBoxes must run before SetEmployee or LoadAward so _empNames can supply the
            // name; GenerateCode returns at once in edit mode and LoadAward sets the code instead.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadComboBoxes();
            GenerateCode();

            // نوع المكافأة الافتراضي = مكافأة مالية
            cmbAwardType.SelectedIndex = 0;
            // These defaults are set before LoadAward, so the loaded row overwrites them; a row
            // with a null award_date keeps today's date.
            dpAwardDate.SelectedDate = DateTime.Today;

            // In edit mode the preselected employee is ignored and the row's emp_id is used.
            if (_isEditMode)
                LoadAward();
            else if (!string.IsNullOrEmpty(_preselectedEmpCode))
                SetEmployee(_preselectedEmpCode);

            // تطبيق الصلاحيات على الأزرار
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        // =========================================================
        // توليد كود المكافأة التالي
        // =========================================================
        private void GenerateCode()
        {
            // Edit mode keeps the code of the loaded row.
            if (_isEditMode) return;
            try
            {
                // Takes the text after the four-character "AWD-" prefix, drops values TRY_CAST
                // cannot read as a number, and adds one; with no matching rows ISNULL gives 0, so
                // the result is 1. A highest code of AWD-00042 yields 43.
                int maxNum = DatabaseHelper.ExecuteScalar<int>(@"
                    SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(award_code, 5, 50) AS INT)), 0) + 1
                    FROM awards
                    WHERE award_code LIKE 'AWD-%'");
                // D5 pads to five digits, so 43 shows as AWD-00043. This is only the code shown on
                // the form; SaveAward may replace it with the code returned on insert.
                txtAwardCode.Text = $"AWD-{maxNum:D5}";
            }
            catch
            {
                // Any query error falls back to the first code.
                txtAwardCode.Text = "AWD-00001";
            }
        }

        // =========================================================
        // تحميل الموظفين
        // =========================================================
        private void LoadComboBoxes()
        {
            try
            {
                // The search control is themed and emptied before refilling, so reloading does not
                // duplicate entries.
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();

                // Language 0 selects the Arabic name column, and any other value selects the
                // English one. Only active employees are listed, sorted by that name.
                var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var empData = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameCol} as Name FROM employees WHERE is_active=1 ORDER BY {nameCol}");
                foreach (DataRow row in empData.Rows)
                {
                    var code = row["emp_code"]?.ToString() ?? "";
                    var name = row["Name"]?.ToString() ?? "";
                    // Indexer assignment means a repeated emp_code overwrites the earlier name
                    // instead of throwing, but each row is still added to the search list.
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code);
                }
            }
            catch { }
        }

        // =========================================================
        // اختيار الموظف
        // =========================================================
        private void SetEmployee(string code)
        {
            // Null is treated as empty, and an empty code shows the localized "select employee"
            // prompt.
            _selectedEmpId = code ?? "";
            if (string.IsNullOrEmpty(_selectedEmpId))
            {
                txtEmployee.Text = _language == 0 ? "— اختر الموظف —" : "— Select employee —";
            }
            else
            {
                // Shows the raw code when it is not in _empNames, for example an employee no
                // longer active loaded in edit mode, or when the stored name is empty.
                txtEmployee.Text = _empNames.TryGetValue(_selectedEmpId, out var n) && !string.IsNullOrEmpty(n)
                    ? n : _selectedEmpId;
            }
            UpdateSummary();
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            // The popup is opened first so the search control is visible when it opens.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // Selecting an item stores it through SetEmployee and then closes the popup.
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        // =========================================================
        // تحميل بيانات المكافأة (وضع التعديل)
        // =========================================================
        private void LoadAward()
        {
            try
            {
                // No row with that code closes the page at once.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM awards WHERE award_code='{Safe(_editId)}'");
                if (dt.Rows.Count == 0) { ClosePage(); return; }
                var row = dt.Rows[0];

                // Ids is assigned only when the row has an Id.
                if (row["Id"] != DBNull.Value) Ids = Convert.ToInt32(row["Id"]);
                txtAwardCode.Text = row["award_code"]?.ToString();
                // Routed through SetEmployee so the displayed name comes from _empNames and the
                // summary updates.
                if (row["emp_id"] != DBNull.Value) SetEmployee(row["emp_id"]?.ToString() ?? "");
                if (row["award_date"] != DBNull.Value)
                    dpAwardDate.SelectedDate = Convert.ToDateTime(row["award_date"]);
                // Matches the stored award_type against item Tags; no match keeps the
                // constructor's index 0 selection.
                SetComboByTag(cmbAwardType, row["award_type"]?.ToString() ?? "");
                txtAwardName.Text = row["award_name"]?.ToString();
                txtAmount.Text = row["amount"]?.ToString();
                txtReason.Text = row["reason"]?.ToString();
                txtNotes.Text = row["notes"]?.ToString();

                // An existing attachment shows its file name and enables the remove button.
                _documentPath = row["document_path"]?.ToString();
                if (!string.IsNullOrEmpty(_documentPath))
                {
                    txtAttachName.Text = "✅ " + Path.GetFileName(_documentPath);
                    btnRemoveAttach.Visibility = Visibility.Visible;
                }

                txtPageTitle.Text = _language == 0 ? "تعديل المكافأة" : "Edit Award";
                UpdateSummary();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex)
            {
                // A load error is reported in the status bar, and the form keeps its defaults.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Every item is cast to ComboBoxItem by the foreach. The first item whose Tag string
        /// equals tag is selected, and no match leaves the selection unchanged.
        /// </summary>
        private void SetComboByTag(ComboBox c, string tag)
        {
            foreach (ComboBoxItem item in c.Items)
            {
                if (item.Tag?.ToString() == tag) { c.SelectedItem = item; return; }
            }
        }

        // =========================================================
        // التحقق
        // =========================================================
        private bool ValidateData()
        {
            // Checks run in order and stop at the first failure with one message; only the award
            // name gets focus. The amount is not checked here, because ToDec turns unreadable text
            // into 0.
            if (string.IsNullOrEmpty(_selectedEmpId))
            {
                msgs.Show(_language == 0 ? "الرجاء اختيار الموظف" : "Please select employee");
                return false;
            }
            if (cmbAwardType.SelectedItem == null)
            {
                msgs.Show(_language == 0 ? "الرجاء اختيار نوع المكافأة" : "Please select award type");
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtAwardName.Text))
            {
                msgs.Show(_language == 0 ? "الرجاء إدخال اسم المكافأة" : "Please enter award name");
                txtAwardName.Focus();
                return false;
            }
            if (!dpAwardDate.SelectedDate.HasValue)
            {
                msgs.Show(_language == 0 ? "الرجاء تحديد التاريخ" : "Please select date");
                return false;
            }
            return true;
        }

        // =========================================================
        // حفظ
        // =========================================================
        private void SaveAward(bool closeAfterSave)
        {
            if (!ValidateData()) return;
            try
            {
                // The employee's emp_code is what goes into the emp_id column.
                var empCode = _selectedEmpId;

                if (_isEditMode)
                {
                    // The UPDATE targets the row whose award_code equals _editId.
                    DatabaseHelper.ExecuteNonQuery(BuildUpdateSql(empCode));
                }
                else
                {
                    // The INSERT text carries an @code parameter in place of the code. A non-empty
                    // code returned by GenerateSequentialCode replaces the one on the form, so the
                    // tracked record below uses it.
                    var awardCode = DatabaseHelper.GenerateSequentialCode("awards", "award_code", "AWD-", 5,
                        BuildInsertSql(empCode));
                    if (!string.IsNullOrEmpty(awardCode)) txtAwardCode.Text = awardCode;
                }

                if (_syncService != null)
                {
                    // Read back from the text box, which after an insert holds the returned code.
                    string awardCode = txtAwardCode.Text;
                    // The amount is parsed in the current culture with 0 on failure, and the date
                    // is formatted as yyyy-MM-dd, or empty when unset.
                    var record = new
                    {
                        award_code = awardCode,
                        emp_id = empCode,
                        award_date = dpAwardDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
                        award_type = GetTag(cmbAwardType),
                        award_name = txtAwardName.Text,
                        amount = decimal.TryParse(txtAmount.Text, out var a) ? a : 0m,
                        reason = txtReason.Text,
                        document_path = _documentPath ?? "",
                        notes = txtNotes.Text
                    };
                    if (_isEditMode)
                        _syncService.TrackUpdate("awards", Ids, record, record);
                    else
                    {
                        // The new row's Id is taken as the table's largest Id right after the
                        // insert.
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM awards");
                        _syncService.TrackInsert("awards", newId, record);
                    }
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح ✓" : "Saved ✓", true);

                // Save passes true and closes the page. Save & New passes false, which drops edit
                // mode so the next save inserts.
                if (closeAfterSave) ClosePage();
                else
                {
                    _isEditMode = false;
                    _editId = null;
                    ClearForm();
                }
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Text values pass through Safe inside N'' literals. App.UserCode is inserted unquoted
        /// into approved_by, created_by and Iding, pc_nm gets the machine name, and created_date
        /// comes from the server's GETDATE().
        /// </summary>
        private string BuildInsertSql(string empCode)
        {
            return $@"INSERT INTO awards (award_code, emp_id, award_date, award_type, award_name, amount, reason, approved_by, document_path, notes, created_by, created_date, Iding, pc_nm)
            VALUES (@code, N'{Safe(empCode)}', {DateSql(dpAwardDate.SelectedDate)}, N'{GetTag(cmbAwardType)}', N'{Safe(txtAwardName.Text)}', {ToDec(txtAmount.Text)}, N'{Safe(txtReason.Text)}', {App.UserCode}, N'{Safe(_documentPath ?? "")}', N'{Safe(txtNotes.Text)}', {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')";
        }

        /// <summary>
        /// Rewrites every editable column including document_path, so a removed attachment becomes
        /// an empty string. award_code and the creation columns are left as they are.
        /// </summary>
        private string BuildUpdateSql(string empCode)
        {
            var docPart = ", document_path=N'" + Safe(_documentPath ?? "") + "'";
            return $"UPDATE awards SET emp_id=N'{Safe(empCode)}', award_date={DateSql(dpAwardDate.SelectedDate)}, award_type=N'{GetTag(cmbAwardType)}', award_name=N'{Safe(txtAwardName.Text)}', amount={ToDec(txtAmount.Text)}, reason=N'{Safe(txtReason.Text)}', notes=N'{Safe(txtNotes.Text)}' {docPart} WHERE award_code='{Safe(_editId)}'";
        }

        /// <summary>
        /// In edit mode GenerateCode returns early and _isEditMode stays true, so clearing keeps
        /// the loaded code and the next save still updates that row.
        /// </summary>
        private void ClearForm()
        {
            SetEmployee("");
            cmbAwardType.SelectedIndex = 0;
            dpAwardDate.SelectedDate = DateTime.Today;
            txtAwardName.Text = "";
            txtAmount.Text = "";
            txtReason.Text = "";
            txtNotes.Text = "";
            _documentPath = null;
            txtAttachName.Text = "";
            btnRemoveAttach.Visibility = Visibility.Collapsed;
            // SetEmployee("") refreshed the summary while the old field values were still present,
            // so the summary lines are reset explicitly here.
            txtSummaryEmpName.Text = "—";
            txtSummaryType.Text = "—";
            txtSummaryName.Text = "—";
            txtSummaryAmount.Text = "—";
            GenerateCode();
            // The employee passed to the constructor is reselected for the next entry.
            if (!string.IsNullOrEmpty(_preselectedEmpCode)) SetEmployee(_preselectedEmpCode);
        }

        // =========================================================
        // هيلبرس
        // =========================================================
        private string Safe(string t) => DatabaseHelper.SafeString(t ?? "");
        /// <summary>
        /// Invariant culture keeps the digits and separators fixed whatever the UI locale. No date
        /// becomes an unquoted SQL NULL.
        /// </summary>
        private string DateSql(DateTime? d) => d.HasValue ? "'" + d.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'" : "NULL";
        /// <summary>
        /// Parses in the current culture and writes invariant text, so "1,500" under an English
        /// culture becomes 1500; empty or unreadable input gives "0".
        /// </summary>
        private string ToDec(string t)
        {
            return decimal.TryParse(t, out var d) ? d.ToString(CultureInfo.InvariantCulture) : "0";
        }
        /// <summary>
        /// Returns empty when nothing is selected or the item has no Tag.
        /// </summary>
        private string GetTag(ComboBox c) => (c.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

        /// <summary>
        /// The amount appears only when it parses and is positive. N0 rounds to a whole number with
        /// group separators, so 1500.75 shows as 1,501 in an English culture.
        /// </summary>
        private void UpdateSummary()
        {
            txtSummaryEmpName.Text = !string.IsNullOrEmpty(_selectedEmpId) ? txtEmployee.Text : "—";
            txtSummaryType.Text = (cmbAwardType.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "—";
            txtSummaryName.Text = string.IsNullOrWhiteSpace(txtAwardName.Text) ? "—" : txtAwardName.Text;
            txtSummaryAmount.Text = decimal.TryParse(txtAmount.Text, out var a) && a > 0 ? a.ToString("N0") : "—";
        }

        private void Amount_Changed(object s, TextChangedEventArgs e) => UpdateSummary();

        /// <summary>
        /// Errors from the async upload are caught here and shown in the status bar. A cancelled or
        /// failed upload leaves any earlier attachment in place.
        /// </summary>
        private async void BtnAttach_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var res = await FileUploadHelper.PickAndUploadAsync(
                    FileUploadHelper.DocumentsFilter(),
                    FileUploadHelper.PickerTitle("اختر مرفق المكافأة", "Select Award Attachment"),
                    "award", txtAwardCode.Text?.Trim() ?? "", 0);
                if (res.Cancelled || !res.Success) return;
                // Only the path is stored on the page; it reaches the database at the next save.
                _documentPath = res.ServerPath;
                txtAttachName.Text = "✅ " + res.OriginalFileName;
                btnRemoveAttach.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        private void BtnRemoveAttach_Click(object s, RoutedEventArgs e)
        {
            // Removal clears only the in-memory path, and the next save writes an empty
            // document_path.
            _documentPath = null;
            txtAttachName.Text = "";
            btnRemoveAttach.Visibility = Visibility.Collapsed;
        }

        private void BtnSave_Click(object s, RoutedEventArgs e) => SaveAward(true);
        private void BtnSaveNew_Click(object s, RoutedEventArgs e) => SaveAward(false);
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        private void BtnCancel_Click(object s, RoutedEventArgs e) => ClosePage();
        private void BtnClose_Click(object s, RoutedEventArgs e) => ClosePage();

        /// <summary>
        /// Minimizing only hides the control; it is not closed.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e)
            => Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the current language, mode and theme and opens modally over the
            // hosting window.
            var h = new AwardHelpWindow(_language, _isEditMode);
            h.ApplyTheme(_isDarkMode);
            h.Owner = Window.GetWindow(this);
            h.ShowDialog();
        }

        /// <summary>
        /// Inside a desktop window the page asks that window to close the current page, and any
        /// other window is closed. With no window, the page detaches itself from a ContentControl
        /// parent.
        /// </summary>
        private void ClosePage()
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                if (window is desktop dw) dw.CloseCurrentPage();
                else window.Close();
                return;
            }
            // صفحة مدمجة في الديسك توب
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast errors are ignored so the status text and indicator are still updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks failure.
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Parses a hex colour string and returns a new brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Stores the mode and sets the page background, then replaces five named brushes in the
        /// control's Resources with dark or light values.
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

        // =========================================================
        // اللغة
        // =========================================================
        private void ApplyLanguage()
        {
            // Language 0 is Arabic with right-to-left flow, and any other value is English. The
            // employee prompt is replaced only when no employee is chosen, so a chosen name is
            // kept.
            if (_language == 0) // عربي
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = _isEditMode ? "تعديل المكافأة" : "إضافة مكافأة / جائزة";
                txtPageSubtitle.Text = "أدخل بيانات المكافأة";
                lblSectionBasic.Text = "بيانات المكافأة";
                lblSectionNotes.Text = "السبب والملاحظات";
                lblEmployee.Text = "الموظف";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblAwardCode.Text = "كود المكافأة";
                lblAwardType.Text = "نوع المكافأة";
                lblAwardDate.Text = "التاريخ";
                lblAwardName.Text = "اسم المكافأة";
                lblAmount.Text = "المبلغ";
                txtPayrollNote.Text = "ℹ أي مبلغ يُدخل هنا يُضاف تلقائيًا إلى مستحقات الموظف في مسير الرواتب للفترة التي يقع فيها تاريخ المكافأة، أيًّا كان نوعها. اترك المبلغ فارغًا إن لم تكن المكافأة تُصرف عبر الراتب. الحفظ لا يرسل إشعارًا للموظف.";
                lblReason.Text = "سبب المكافأة";
                lblNotes.Text = "ملاحظات";
                txtAttachBtn.Text = "إرفاق مستند";
                // أنواع المكافآت
                itemBonus.Content = "مكافأة مالية";
                itemCertificate.Content = "شهادة تقدير";
                itemPromotion.Content = "ترقية تقديرية";
                itemGift.Content = "هدية عينية";
                itemLeave.Content = "إجازة مكافأة";
                itemRecognition.Content = "تكريم";
                itemOther.Content = "أخرى";
                lblSummaryTitle.Text = "ملخص المكافأة";
                lblSummaryEmp.Text = "الموظف";
                lblSummaryType.Text = "النوع";
                lblSummaryName.Text = "المكافأة";
                lblSummaryAmount.Text = "المبلغ";
                txtSaveBtn.Text = "حفظ";
                txtSaveNewBtn.Text = "حفظ وجديد";
                txtClearBtn.Text = "مسح";
                txtCancelBtn.Text = "إلغاء";
                txtStatus.Text = "جاهز";
            }
            else // إنجليزي
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = _isEditMode ? "Edit Award" : "Add New Award";
                txtPageSubtitle.Text = "Enter award details";
                lblSectionBasic.Text = "Award Info";
                lblSectionNotes.Text = "Reason & Notes";
                lblEmployee.Text = "Employee";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblAwardCode.Text = "Award Code";
                lblAwardType.Text = "Award Type";
                lblAwardDate.Text = "Date";
                lblAwardName.Text = "Award Name";
                lblAmount.Text = "Amount";
                txtPayrollNote.Text = "ℹ Any amount entered here is added automatically to the employee's earnings in the payroll of the period containing the award date, whatever the award type. Leave the amount empty if the award is not paid through salary. Saving does not send a notification to the employee.";
                lblReason.Text = "Reason";
                lblNotes.Text = "Notes";
                txtAttachBtn.Text = "Attach Document";
                // Award types
                itemBonus.Content = "Cash Bonus";
                itemCertificate.Content = "Certificate";
                itemPromotion.Content = "Recognition Promotion";
                itemGift.Content = "Gift";
                itemLeave.Content = "Bonus Leave";
                itemRecognition.Content = "Recognition";
                itemOther.Content = "Other";
                lblSummaryTitle.Text = "Award Summary";
                lblSummaryEmp.Text = "Employee";
                lblSummaryType.Text = "Type";
                lblSummaryName.Text = "Award";
                lblSummaryAmount.Text = "Amount";
                txtSaveBtn.Text = "Save";
                txtSaveNewBtn.Text = "Save & New";
                txtClearBtn.Text = "Clear";
                txtCancelBtn.Text = "Cancel";
                txtStatus.Text = "Ready";
            }
        }
    }
}
