/*
 * Lets a user create or edit one employee document record by choosing an employee and a document
 * type from popup search lists, filling in the document fields and attaching a file that
 * FileUploadHelper uploads, then writing the row to employee_documents. The constructor checks add
 * or edit permission first. It then applies the language, which also fills the document types,
 * applies the theme and loads the employees, so that LoadDocument or a preselected employee can
 * turn stored codes into display names. The selected employee code, document type key, file path
 * and file size are kept in fields that SaveDocument reads when it builds the INSERT or UPDATE
 * text. When a SyncService could be created, each save is also tracked for sync. A summary panel
 * and an expiry banner show the current state of the form.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;
using Work_Hub.Helpers;

namespace Work_Hub.Employee.Employee2
{
    public partial class AddDocumentPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language switch used throughout the page: 0 selects the Arabic text and right-to-left
        /// layout, and any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// doc_code of the record being edited, or null when adding. Save &amp; New sets it back to
        /// null so that the next save inserts a new row.
        /// </summary>
        private int? _editId;
        /// <summary>
        /// Employee supplied by the caller for a new document. A full ClearForm selects this
        /// employee again.
        /// </summary>
        private int? _preselectedEmpId;
        private bool _isEditMode;
        /// <summary>
        /// Stays null when there is no connection string or when construction throws. SaveDocument
        /// then saves without tracking.
        /// </summary>
        private SyncService _syncService;

        // Selected values from SearchControl
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps emp_code to the employee's name in the current language. LoadComboBoxes fills it,
        /// and SetEmployee reads it to turn a code into a label.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new Dictionary<string, string>();
        /// <summary>
        /// Holds a DocTypeList Key such as "Passport", not the localized name. This key is what
        /// gets written to doc_type.
        /// </summary>
        private string _selectedDocType = "";
        private readonly Dictionary<string, string> _docTypeNames = new Dictionary<string, string>();

        /// <summary>
        /// Server path returned by an upload, or the file_path loaded from the row. Null or empty
        /// means no file is attached.
        /// </summary>
        private string _filePath;
        private long _fileSize;
        /// <summary>
        /// doc_code picked by BuildInsertSql and reused as DocCode in the sync payload.
        /// SaveDocument builds the SQL before the payload, so the value is current when the payload
        /// reads it.
        /// </summary>
        private int nextCode = 1;
        
        /// <summary>
        /// Key is the value stored in the database, and AR and EN are the display names. The order
        /// written here does not matter because LoadDocTypes sorts the list before showing it.
        /// </summary>
        internal static readonly (string Key, string AR, string EN)[] DocTypeList = new[]
        {
             ("Passport",                    "جواز السفر",                   "Passport"),
             ("QID",                         "البطاقة الشخصية",              "QID / National ID"),
             ("Visa",                        "تأشيرة",                       "Visa"),
             ("DrivingLicense",              "رخصة قيادة",                   "Driving License"),
             ("HealthCard",                  "بطاقة صحية",                   "Health Card"),
             ("Degree",                      "شهادة علمية",                  "Degree/Certificate"),
             ("Experience",                  "شهادة خبرة",                   "Experience Letter"),
             ("Contract",                    "عقد عمل",                      "Employment Contract"),
             ("Medical",                     "تقرير طبي",                    "Medical Report"),
             ("HealthCertificate",           "شهادة صحية",                   "Health Certificate"),
             ("PassportCustody",             "إقرار تسليم جواز السفر",       "Passport Custody Declaration"),
             ("Investigation",               "تحقيق",                        "Investigation"),
             ("WarningLetter",               "خطاب إنذار",                   "Warning Letter"),
             ("JoiningRejoining",            "ورقة التحاق / إعادة التحاق",   "Joining and Rejoining Paper"),
             ("BankDetails",                 "بيانات بنكية",                 "Bank Details"),
             ("EmergencyLeave",              "إجازة طارئة",                  "Emergency Leave"),
             ("VacationsSettlement",         "تسوية إجازات",                  "Vacations Settlement"),
             ("FinalSettlement",             "تسوية نهائية",                  "Final Settlement"),
             ("AirTicket",                   "تذكرة طيران",                   "Air Ticket"),
             ("MobilityTransferIncrement",   "نقل كفالة وعلاوة",             "Mobility Transfer and Increment"),
             ("GeneralRequests",             "طلبات عامة",                    "General Requests"),
             ("Evaluation",                  "تقييم",                        "Evaluation"),
             ("CV",                          "السيرة الذاتية",                "CV"),
             ("OfferLetter",                 "خطاب عرض عمل",                 "Offer Letter"),
             ("JobDescription",              "الوصف الوظيفى",                 "Job Description"),
             ("AdvanceGratuity",             "سلفة مكافأة",                  "Advance Gratuity"),
             ("Other",                       "أخرى",                         "Other"),
        };

        /// <summary>
        /// editId switches the page into edit mode, and empId preselects an employee for a new
        /// document. If permission is denied the constructor returns right after DenyAndClose, and
        /// nothing is loaded. ApplyLanguage (through LoadDocTypes) and LoadComboBoxes run before
        /// LoadDocument or SetEmployee, so both name dictionaries are filled before any code is
        /// converted into a label.
        /// </summary>
        public AddDocumentPage(int? editId = null, int? empId = null)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editId = editId;
            _preselectedEmpId = empId;
            _isEditMode = editId.HasValue;

            // Permission gate: user needs edit rights for edit, add rights for new doc
            if (!(_isEditMode ? PermissionGate.CanEdit("employees") : PermissionGate.CanAdd("employees")))
            {
                PermissionGate.DenyAndClose(this);
                return;
            }

            // Any failure while creating the sync service is swallowed. _syncService stays null
            // and the page works without sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadComboBoxes();

            // In edit mode a passed empId is ignored, and the emp_id stored in the row is used
            // instead.
            if (_isEditMode) LoadDocument();
            else if (_preselectedEmpId.HasValue) SetEmployee(_preselectedEmpId.Value.ToString());

            // Re-apply button permissions once the page is loaded
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        #region Data
        /// <summary>
        /// Fills the employee picker with active employees only. The name column depends on the
        /// language, and the list is ordered by that name. The code is used as the item key and the
        /// name as the shown text. Any failure is shown in the status bar, and the list may be left
        /// partly filled.
        /// </summary>
        private void LoadComboBoxes()
        {
            try
            {
                // Employees
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                // The control and the dictionary are cleared first so that calling this again does
                // not add the entries twice.
                searchEmployee.Clear();
                _empNames.Clear();
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dtEmp = DatabaseHelper.ExecuteQuery($"SELECT emp_code, {nameCol} as Name FROM employees WHERE  is_active = 1 ORDER BY {nameCol}");
                foreach (DataRow row in dtEmp.Rows)
                {
                    // Null cells become empty strings. If two rows share an emp_code, the
                    // dictionary keeps the last name, but both rows are still added to the search
                    // control.
                    string c = row[0]?.ToString() ?? "";
                    string n = row[1]?.ToString() ?? "";
                    _empNames[c] = n;
                    searchEmployee.AddItem(n, c);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// A null code is treated as empty. The label shows the prompt when nothing is selected,
        /// the name when the code is in _empNames, and otherwise the raw code. For example, "E12"
        /// with no matching active employee is shown as "E12". The summary is refreshed afterwards.
        /// </summary>
        private void SetEmployee(string code)
        {
            _selectedEmpId = code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : (_empNames.TryGetValue(_selectedEmpId, out var n) && !string.IsNullOrEmpty(n) ? n : _selectedEmpId);
            UpdateSummary();
        }

        /// <summary>
        /// Opens the popup first, then the search control inside it.
        /// </summary>
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        /// <summary>
        /// A null Code clears the selection and brings the prompt back.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        // =============================================
        // Document Type — same SearchControl pattern
        // =============================================
        private void LoadDocTypes()
        {
            // Rebuilds the document-type picker in the current language. "Other" gets the sort key
            // 1 and all other types get 0, so it always ends up last. The rest are sorted by
            // localized name with a case-insensitive comparer for that culture; in English this
            // gives "Advance Gratuity", "Air Ticket", … "Warning Letter", then "Other".
            try
            {
                searchDocType.Language = _language;
                searchDocType.ApplyTheme(_isDarkMode);
                searchDocType.Clear();
                _docTypeNames.Clear();

                var culture = _language == 0 ? new CultureInfo("ar") : new CultureInfo("en");
                var ordered = DocTypeList
                    .Select(t => (t.Key, Name: _language == 0 ? t.AR : t.EN))
                    .OrderBy(t => t.Key == "Other" ? 1 : 0)
                    .ThenBy(t => t.Name, StringComparer.Create(culture, true))
                    .ToList();

                foreach (var t in ordered)
                {
                    _docTypeNames[t.Key] = t.Name;
                    searchDocType.AddItem(t.Name, t.Key);
                }

                // If a type was already chosen (edit mode), refresh display
                if (!string.IsNullOrEmpty(_selectedDocType))
                    SetDocType(_selectedDocType);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DocTypePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupDocType.IsOpen = true;
            searchDocType.Open();
        }

        private void searchDocType_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            SetDocType(e.Code ?? "");
            popupDocType.IsOpen = false;
        }

        private void searchDocType_SearchClosed(object sender, EventArgs e)
        {
            popupDocType.IsOpen = false;
        }

        /// <summary>
        /// Works the same way as SetEmployee. A stored key that is not in DocTypeList is shown as
        /// the raw key rather than dropped.
        /// </summary>
        private void SetDocType(string code)
        {
            _selectedDocType = code ?? "";
            txtDocType.Text = string.IsNullOrEmpty(_selectedDocType)
                ? (_language == 0 ? "— اختر نوع المستند —" : "— Select document type —")
                : (_docTypeNames.TryGetValue(_selectedDocType, out var n) && !string.IsNullOrEmpty(n)
                    ? n
                    : _selectedDocType);
            UpdateSummary();
        }

        /// <summary>
        /// Reads the row whose doc_code equals _editId and closes the page if no row is found. A
        /// NULL column leaves its control at the default value. DBNull.ToString() gives an empty
        /// string, so NULL text columns load as empty.
        /// </summary>
        private void LoadDocument()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM employee_documents WHERE doc_code = '{_editId}'  ");
                if (dt.Rows.Count == 0) { ClosePage(); return; }
                var row = dt.Rows[0];

                // A NULL emp_id leaves the employee unselected, and ValidateData will then ask for
                // one.
                if (row["emp_id"] != DBNull.Value)
                    SetEmployee(Convert.ToString(row["emp_id"]) ?? "");

                SetDocType(row["doc_type"]?.ToString() ?? "");
                txtDocName.Text = row["doc_name"]?.ToString();
                txtDocNumber.Text = row["doc_number"]?.ToString();
                if (row["issue_date"] != DBNull.Value)
                    dpIssueDate.SelectedDate = Convert.ToDateTime(row["issue_date"]);
                if (row["expiry_date"] != DBNull.Value)
                    dpExpiryDate.SelectedDate = Convert.ToDateTime(row["expiry_date"]);
                txtIssuingAuth.Text = row["issuing_authority"]?.ToString();
                // A NULL is_verified loads as unchecked.
                chkVerified.IsChecked = row["is_verified"] != DBNull.Value && Convert.ToBoolean(row["is_verified"]);
                // Treat missing/NULL as visible
                try
                {
                    // The column check lets a table without this column still load. The checkbox
                    // means "hidden", which is the opposite of the stored column. The surrounding
                    // empty catch keeps a conversion error from stopping the rest of the row from
                    // loading.
                    if (row.Table.Columns.Contains("visible_to_employee") && row["visible_to_employee"] != DBNull.Value)
                        chkHiddenFromMobile.IsChecked = !Convert.ToBoolean(row["visible_to_employee"]);
                }
                catch { }
                txtNotes.Text = row["notes"]?.ToString();

                _filePath = row["file_path"]?.ToString();
                // A NULL file_size becomes 0, which FormatFileSize shows as "0 B".
                _fileSize = row["file_size"] != DBNull.Value ? Convert.ToInt64(row["file_size"]) : 0;

                // The file panel is switched to the "uploaded" state only when a path is stored.
                // Otherwise it stays as the empty drop zone.
                if (!string.IsNullOrEmpty(_filePath))
                {
                    txtFileIcon.Text = "✅";
                    txtFileName.Text = Path.GetFileName(_filePath);
                    txtFileName.Visibility = Visibility.Visible;
                    txtFileSize.Text = FormatFileSize(_fileSize);
                    txtFileSize.Visibility = Visibility.Visible;
                    txtFileLabel.Text = _language == 0 ? "تم رفع الملف" : "File uploaded";
                    btnRemoveFile.Visibility = Visibility.Visible;
                    btnOpenFile.Visibility = Visibility.Visible;
                }

                txtPageTitle.Text = _language == 0 ? "تعديل المستند" : "Edit Document";
                UpdateSummary();
                // Sets the expiry banner and the status badge from the loaded expiry date.
                CheckExpiry();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Selects the first item whose Tag string equals tag and leaves the selection unchanged if
        /// none matches. Every item must be a ComboBoxItem, because the foreach cast throws for any
        /// other item type.
        /// </summary>
        private void SetComboByTag(ComboBox cmb, string tag)
        {
            foreach (ComboBoxItem item in cmb.Items)
            {
                if (item.Tag?.ToString() == tag) { cmb.SelectedItem = item; break; }
            }
        }

        /// <summary>
        /// Checks the required fields in a fixed order (employee, type, name), stops at the first
        /// one that fails and shows a message. A missing type reopens the type picker, and a
        /// missing name moves focus to the name box. Number, dates, authority, notes and the file
        /// are optional.
        /// </summary>
        private bool ValidateData()
        {
            if (string.IsNullOrEmpty(_selectedEmpId))
            {
                msgs.Show(_language == 0 ? "الرجاء اختيار الموظف" : "Please select employee");
                return false;
            }
            if (string.IsNullOrEmpty(_selectedDocType))
            {
                msgs.Show(_language == 0 ? "الرجاء اختيار نوع المستند" : "Please select document type");
                popupDocType.IsOpen = true;
                searchDocType.Open();
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtDocName.Text))
            {
                msgs.Show(_language == 0 ? "الرجاء إدخال اسم المستند" : "Please enter document name");
                txtDocName.Focus(); return false;
            }
            return true;
        }

        /// <summary>
        /// Passing true (Save) closes the page after saving, and passing false (Save &amp; New)
        /// keeps it open. The SQL is run first, then the row Id is looked up for sync. Any
        /// exception is shown in the status bar and the form is left unchanged.
        /// </summary>
        private void SaveDocument(bool closeAfterSave)
        {
            if (!ValidateData()) return;
            try
            {
                // With no file attached, an empty path is saved.
                string fp = _filePath ?? "";
                string sql = _isEditMode ? BuildUpdateSql(fp) : BuildInsertSql(fp);
                DatabaseHelper.ExecuteNonQuery(sql);

                if (_syncService != null)
                {
                    // The value passed to sync is the table's Id column, not doc_code. Edit mode
                    // looks it up by doc_code, and insert mode takes the largest Id after the
                    // insert.
                    int code = _isEditMode ? DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM employee_documents WHERE doc_code = '{_editId}'") : DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM employee_documents  ");
                    // Dates are sent as yyyy-MM-dd or as an empty string. VisibleToEmployee is the
                    // inverse of the "hide from mobile" checkbox.
                    var data = new
                    {
                        DocCode = _isEditMode ? _editId!.Value : nextCode,
                        EmpId = _selectedEmpId,
                        DocType = _selectedDocType,
                        DocName = txtDocName.Text,
                        DocNumber = txtDocNumber.Text,
                        IssueDate = dpIssueDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
                        ExpiryDate = dpExpiryDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
                        IssuingAuthority = txtIssuingAuth.Text,
                        FilePath = fp,
                        IsVerified = chkVerified.IsChecked == true,
                        VisibleToEmployee = chkHiddenFromMobile.IsChecked != true
                    };
                    // For an update, the same object is passed as both the old and the new values.
                    if (_isEditMode) _syncService.TrackUpdate("employee_documents", code, data, data);
                    else _syncService.TrackInsert("employee_documents", code, data);
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح ✓" : "Saved ✓", true);
                // Save & New switches to add mode and clears the form while keeping the employee,
                // so several documents for the same person can be entered one after another.
                if (closeAfterSave) ClosePage(); else { _isEditMode = false; _editId = null; ClearForm(true); }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The new doc_code is the largest existing value plus 1; for example, a maximum of 41
        /// gives 42, and an empty table gives 1 through ISNULL. If that query throws, nextCode
        /// stays 1. Text values go through Safe with an N prefix for Unicode, and dates go through
        /// DateSql. App.UserCode is written to both created_by and Iding, created_date comes from
        /// GETDATE() on the server, and pc_nm gets the machine name.
        /// </summary>
        private string BuildInsertSql(string fp)
        {
            nextCode = 1;
            try { nextCode = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(doc_code), 0) + 1 FROM employee_documents  "); } catch { }
            return $@"INSERT INTO employee_documents (
                doc_code, emp_id, doc_type, doc_name, doc_number,
                issue_date, expiry_date, issuing_authority,
                file_path, file_size, is_verified, visible_to_employee, notes,
                company_id, created_by, created_date, Iding, pc_nm
            ) VALUES (
                {nextCode}, '{Safe(_selectedEmpId)}',
                N'{Safe(_selectedDocType)}', N'{Safe(txtDocName.Text)}', N'{Safe(txtDocNumber.Text)}',
                {DateSql(dpIssueDate.SelectedDate)}, {DateSql(dpExpiryDate.SelectedDate)},
                N'{Safe(txtIssuingAuth.Text)}',
                N'{Safe(fp)}', {_fileSize}, {(chkVerified.IsChecked == true ? 1 : 0)},
                {(chkHiddenFromMobile.IsChecked != true ? 1 : 0)},
                N'{Safe(txtNotes.Text)}',
                {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}'
            )";
        }

        /// <summary>
        /// Always rewrites file_path and file_size. If the file was removed, fp is empty and the
        /// size is forced to 0. company_id and the created_* columns are not touched.
        /// </summary>
        private string BuildUpdateSql(string fp)
        {
            string fileSql = $", file_path = N'{Safe(fp)}', file_size = {(string.IsNullOrEmpty(fp) ? "0" : _fileSize.ToString())}";

            return $@"UPDATE employee_documents SET
                emp_id = '{Safe(_selectedEmpId)}',
                doc_type = N'{Safe(_selectedDocType)}', doc_name = N'{Safe(txtDocName.Text)}',
                doc_number = N'{Safe(txtDocNumber.Text)}',
                issue_date = {DateSql(dpIssueDate.SelectedDate)}, expiry_date = {DateSql(dpExpiryDate.SelectedDate)},
                issuing_authority = N'{Safe(txtIssuingAuth.Text)}',
                is_verified = {(chkVerified.IsChecked == true ? 1 : 0)},
                visible_to_employee = {(chkHiddenFromMobile.IsChecked != true ? 1 : 0)},
                notes = N'{Safe(txtNotes.Text)}'
                {fileSql}
                WHERE doc_code = '{_editId}'  ";
        }

        /// <summary>
        /// Save &amp; New passes keepEmployee = true. A full clear empties the employee and then
        /// selects _preselectedEmpId again if one exists. The summary fields are reset explicitly
        /// because UpdateSummary writes the expiry only when a date is set, so it would never clear
        /// an old value.
        /// </summary>
        private void ClearForm(bool keepEmployee = false)
        {
            if (!keepEmployee) SetEmployee("");
            SetDocType("");
            txtDocName.Text = "";
            txtDocNumber.Text = "";
            dpIssueDate.SelectedDate = null;
            dpExpiryDate.SelectedDate = null;
            txtIssuingAuth.Text = "";
            chkVerified.IsChecked = false;
            txtNotes.Text = "";
            ResetFileUI();
            txtSummaryEmpName.Text = "—";
            txtSummaryDocType.Text = "—";
            txtSummaryDocName.Text = "—";
            txtSummaryExpiry.Text = "—";
            txtSummaryStatus.Text = "—";
            borderExpiryWarning.Visibility = Visibility.Collapsed;
            if (!keepEmployee && _preselectedEmpId.HasValue)
                SetEmployee(_preselectedEmpId.Value.ToString());
            // When the employee is kept, the summary's employee name is filled in again after the
            // "—" resets above.
            if (keepEmployee) UpdateSummary();
        }

        /// <summary>
        /// Clears the attached file from the page state and returns the drop zone to its prompt.
        /// This method only changes fields and controls. The next save writes the empty path.
        /// </summary>
        private void ResetFileUI()
        {
            _filePath = null;
            _fileSize = 0;
            txtFileIcon.Text = "📄";
            txtFileLabel.Text = _language == 0 ? "اضغط أو اسحب الملف هنا" : "Click or drag file here";
            txtFileHint.Text = _language == 0 ? "PDF, DOC, DOCX, JPG, PNG — حتى 50MB" : "PDF, DOC, DOCX, JPG, PNG — up to 50MB";
            txtFileName.Visibility = Visibility.Collapsed;
            txtFileSize.Visibility = Visibility.Collapsed;
            btnRemoveFile.Visibility = Visibility.Collapsed;
            btnOpenFile.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A null value becomes empty before DatabaseHelper.SafeString handles it.
        /// </summary>
        private string Safe(string t) => DatabaseHelper.SafeString(t ?? "");
        /// <summary>
        /// Formats the date with the invariant culture so that Arabic UI settings cannot change the
        /// digits or the calendar. A picked day becomes a quoted 'yyyy-MM-dd', and no date becomes
        /// an unquoted SQL NULL.
        /// </summary>
        private string DateSql(DateTime? d) => d.HasValue ? "'" + d.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'" : "NULL";
        /// <summary>
        /// Returns the Tag of the selected ComboBoxItem, or an empty string when nothing is
        /// selected or there is no tag.
        /// </summary>
        private string GetTag(ComboBox c) => (c.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

        /// <summary>
        /// Uses 1024 and 1048576 (1 MiB) as the limits between units. For example, 500 gives "500
        /// B", 1536 gives "1.5 KB" and 5242880 gives "5.0 MB". The decimal separator follows the
        /// current culture.
        /// </summary>
        private string FormatFileSize(long bytes)
        {
            if (bytes < 1024) return $"{bytes} B";
            if (bytes < 1048576) return $"{bytes / 1024.0:F1} KB";
            return $"{bytes / 1048576.0:F1} MB";
        }
        #endregion

        #region Summary & Expiry
        /// <summary>
        /// The employee entry copies txtEmployee, so SetEmployee must set that label before calling
        /// here, which it does. The expiry is written only when a date is set, so clearing the date
        /// leaves the previous text in place.
        /// </summary>
        private void UpdateSummary()
        {
            txtSummaryEmpName.Text = string.IsNullOrEmpty(_selectedEmpId) ? "—" : txtEmployee.Text;
            txtSummaryDocType.Text = string.IsNullOrEmpty(_selectedDocType) ? "—"
                : (_docTypeNames.TryGetValue(_selectedDocType, out var n) ? n : _selectedDocType);
            txtSummaryDocName.Text = !string.IsNullOrWhiteSpace(txtDocName.Text) ? txtDocName.Text : "—";
            if (dpExpiryDate.SelectedDate.HasValue)
                txtSummaryExpiry.Text = dpExpiryDate.SelectedDate.Value.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// days is the expiry date minus today, in whole days. Below 0 is shown as expired with the
        /// absolute count, so an expiry 10 days ago gives -10 and "Expired 10 days ago". A value
        /// from 0 to 30, including expiry today, counts as expiring soon. 31 or more counts as
        /// valid and hides the banner. No date gives a neutral badge.
        /// </summary>
        private void CheckExpiry()
        {
            if (dpExpiryDate.SelectedDate.HasValue)
            {
                int days = (dpExpiryDate.SelectedDate.Value - DateTime.Today).Days;
                if (days < 0)
                {
                    borderExpiryWarning.Visibility = Visibility.Visible;
                    borderExpiryWarning.Background = ToBrush("#FEE2E2");
                    txtExpiryWarning.Text = _language == 0 ? $"⛔ منتهي الصلاحية منذ {Math.Abs(days)} يوم" : $"⛔ Expired {Math.Abs(days)} days ago";
                    txtExpiryWarning.Foreground = ToBrush("#991B1B");
                    txtSummaryStatus.Text = _language == 0 ? "منتهي" : "Expired";
                    borderSummaryStatus.Background = ToBrush("#FEE2E2");
                    txtSummaryStatus.Foreground = ToBrush("#991B1B");
                }
                else if (days <= 30)
                {
                    borderExpiryWarning.Visibility = Visibility.Visible;
                    borderExpiryWarning.Background = ToBrush("#FEF3C7");
                    txtExpiryWarning.Text = _language == 0 ? $"⚠️ ينتهي خلال {days} يوم" : $"⚠️ Expires in {days} days";
                    txtExpiryWarning.Foreground = ToBrush("#92400E");
                    txtSummaryStatus.Text = _language == 0 ? "قريب الانتهاء" : "Expiring Soon";
                    borderSummaryStatus.Background = ToBrush("#FEF3C7");
                    txtSummaryStatus.Foreground = ToBrush("#92400E");
                }
                else
                {
                    borderExpiryWarning.Visibility = Visibility.Collapsed;
                    txtSummaryStatus.Text = _language == 0 ? "ساري" : "Valid";
                    borderSummaryStatus.Background = ToBrush("#DCFCE7");
                    txtSummaryStatus.Foreground = ToBrush("#166534");
                }
            }
            else
            {
                borderExpiryWarning.Visibility = Visibility.Collapsed;
                txtSummaryStatus.Text = "—";
                borderSummaryStatus.Background = ToBrush("#F1F5F9");
                txtSummaryStatus.Foreground = ToBrush("#64748B");
            }
        }
        #endregion

        #region File Handling
        /// <summary>
        /// Opens a file picker and uploads the chosen file with the category "employee_document",
        /// the employee code selected at that moment (empty if none yet) and a limit of 52,428,800
        /// bytes (50 MB). Cancelling or a failed upload leaves the current file unchanged.
        /// Exceptions are caught here because an async void handler cannot pass them to the caller.
        /// </summary>
        private async void BtnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var res = await Services.FileUploadHelper.PickAndUploadAsync(
                    Services.FileUploadHelper.DocumentsFilter(),
                    Services.FileUploadHelper.PickerTitle("اختر المستند", "Select Document"),
                    "employee_document", _selectedEmpId, 50L * 1024 * 1024);
                if (res.Cancelled || !res.Success) return;
                ApplyUploadedFile(res);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Resets the highlight that DragEnter set. Only the first dropped file is uploaded, with
        /// the same category and the same 50 MB limit as the picker.
        /// </summary>
        private async void DropZone_Drop(object sender, DragEventArgs e)
        {
            borderDropZone.BorderBrush = ToBrush("#C4B5FD");
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length == 0) return;
                try
                {
                    var res = await Services.FileUploadHelper.UploadLocalFileAsync(files[0], "employee_document", _selectedEmpId, 50L * 1024 * 1024);
                    if (!res.Cancelled && res.Success) ApplyUploadedFile(res);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// The label shows the original file name, while _filePath keeps the server path that gets
        /// saved.
        /// </summary>
        private void ApplyUploadedFile(Services.FileUploadHelper.UploadResult result)
        {
            // Store the server path in file_path so other PCs can resolve the file.
            _filePath = result.ServerPath;
            _fileSize = result.SizeBytes;
            txtFileIcon.Text = "✅";
            txtFileLabel.Text = _language == 0 ? "تم رفع الملف" : "File uploaded";
            txtFileName.Text = result.OriginalFileName;
            txtFileName.Visibility = Visibility.Visible;
            txtFileSize.Text = FormatFileSize(_fileSize);
            txtFileSize.Visibility = Visibility.Visible;
            btnRemoveFile.Visibility = Visibility.Visible;
            btnOpenFile.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Highlights the drop zone only when files are being dragged. DragLeave and Drop put the
        /// normal border back.
        /// </summary>
        private void DropZone_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                borderDropZone.BorderBrush = ToBrush("#7C3AED");
        }
        private void DropZone_DragLeave(object sender, DragEventArgs e) => borderDropZone.BorderBrush = ToBrush("#C4B5FD");
        /// <summary>
        /// Clears only the file state held by the page. The stored row keeps its file until the
        /// next save.
        /// </summary>
        private void BtnRemoveFile_Click(object sender, RoutedEventArgs e) => ResetFileUI();

        /// <summary>
        /// An existing local path is opened directly. Otherwise FileCacheService produces a
        /// temporary decrypted copy, which is opened instead. UseShellExecute lets the system's
        /// default application for that file type open it.
        /// </summary>
        private async void BtnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_filePath)) return;
            try
            {
                if (System.IO.File.Exists(_filePath))
                {
                    Process.Start(new ProcessStartInfo(_filePath) { UseShellExecute = true });
                    return;
                }
                var cache = new Work_Hub.Services.FileCacheService();
                // Fetches the stored file and decrypts it to a temp path
                string url = await cache.GetTempDecryptedPathAsync(_filePath);
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        #region Buttons
        /// <summary>
        /// Save writes the record and closes the page.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e) => SaveDocument(true);
        /// <summary>
        /// Save &amp; New writes the record and keeps the page open for the next entry.
        /// </summary>
        private void BtnSaveNew_Click(object s, RoutedEventArgs e) => SaveDocument(false);
        /// <summary>
        /// A full clear, with the preselected employee selected again if there is one.
        /// </summary>
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        private void BtnCancel_Click(object s, RoutedEventArgs e) => ClosePage();
        private void BtnClose_Click(object s, RoutedEventArgs e) => ClosePage();
        /// <summary>
        /// Collapses only this page, not its host window.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // Opens the help as a modal dialog owned by the window that hosts this page.
            var h = new DocumentHelpWindow(_language, _isEditMode) { Owner = Window.GetWindow(this) };
            h.ShowDialog();
        }

        /// <summary>
        /// Inside the desktop host, closes only the current page. Inside any other window, closes
        /// that window. With no window but a ContentControl parent, removes this page from it.
        /// </summary>
        private void ClosePage()
        {
            var parentWindow = Window.GetWindow(this);
            if (parentWindow is desktop)
                ((desktop)parentWindow).CloseCurrentPage();
            else if (parentWindow != null)
                parentWindow.Close();
            else if (this.Parent is ContentControl cc)
                cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored so that the status bar is still updated. The status dot
        /// switches between two colors depending on ok.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }
        #endregion

        #region Theme
        /// <summary>
        /// Writes one of two palettes into the page Resources under fixed keys and sets the grid
        /// background. The employee search control is re-themed here, while the type search control
        /// is themed only when LoadDocTypes runs.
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
        /// Parses a "#RRGGBB" string into a new brush. A string that cannot be parsed throws.
        /// </summary>
        private SolidColorBrush ToBrush(string hex)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }
        #endregion

        #region Language
        /// <summary>
        /// Arabic sets right-to-left flow. The picker prompts are written only when nothing is
        /// selected yet, so a chosen name is not replaced by the prompt.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = _isEditMode ? "تعديل المستند" : "إضافة مستند جديد";
                txtPageSubtitle.Text = "أدخل بيانات المستند";
                lblSectionBasic.Text = "بيانات المستند";
                lblSectionFile.Text = "ملف المستند";
                lblSectionNotes.Text = "ملاحظات";
                lblEmployee.Text = "الموظف";
                lblDocType.Text = "نوع المستند";
                lblDocName.Text = "اسم المستند";
                lblDocNumber.Text = "رقم المستند";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblIssueDate.Text = "تاريخ الإصدار";
                lblExpiryDate.Text = "تاريخ الانتهاء";
                lblIssuingAuth.Text = "جهة الإصدار";
                lblVerified.Text = "التحقق";
                lblVerifiedText.Text = "مُتحقق منه";
                lblHiddenFromMobile.Text = "🔒 إخفاء عن الموبايل";
                txtFileLabel.Text = "اضغط أو اسحب الملف هنا";
                txtFileHint.Text = "PDF, DOC, DOCX, JPG, PNG — حتى 50MB";
                txtSelectFileBtn.Text = "اختر ملف";
                txtRemoveFileBtn.Text = "إزالة";
                txtOpenFileBtn.Text = "فتح";
                lblSummaryTitle.Text = "ملخص المستند";
                lblSummaryEmp.Text = "الموظف";
                lblSummaryDocType.Text = "النوع";
                lblSummaryDocName.Text = "الاسم";
                lblSummaryExpiry.Text = "الانتهاء";
                lblSummaryStatus.Text = "الحالة";
                if (string.IsNullOrEmpty(_selectedDocType)) txtDocType.Text = "— اختر نوع المستند —";
                txtSaveBtn.Text = "حفظ";
                txtSaveNewBtn.Text = "حفظ وجديد";
                txtClearBtn.Text = "مسح";
                txtCancelBtn.Text = "إلغاء";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = _isEditMode ? "Edit Document" : "Add New Document";
                txtPageSubtitle.Text = "Enter document details";
                lblSectionBasic.Text = "Document Info";
                lblSectionFile.Text = "Document File";
                lblSectionNotes.Text = "Notes";
                lblEmployee.Text = "Employee";
                lblDocType.Text = "Document Type";
                lblDocName.Text = "Document Name";
                lblDocNumber.Text = "Document Number";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblIssueDate.Text = "Issue Date";
                lblExpiryDate.Text = "Expiry Date";
                lblIssuingAuth.Text = "Issuing Authority";
                lblVerified.Text = "Verification";
                lblVerifiedText.Text = "Verified";
                lblHiddenFromMobile.Text = "🔒 Hide from Mobile";
                txtFileLabel.Text = "Click or drag file here";
                txtFileHint.Text = "PDF, DOC, DOCX, JPG, PNG — up to 50MB";
                txtSelectFileBtn.Text = "Select File";
                txtRemoveFileBtn.Text = "Remove";
                txtOpenFileBtn.Text = "Open";
                lblSummaryTitle.Text = "Document Summary";
                lblSummaryEmp.Text = "Employee";
                lblSummaryDocType.Text = "Type";
                lblSummaryDocName.Text = "Name";
                lblSummaryExpiry.Text = "Expiry";
                lblSummaryStatus.Text = "Status";
                if (string.IsNullOrEmpty(_selectedDocType)) txtDocType.Text = "— Select document type —";
                txtSaveBtn.Text = "Save";
                txtSaveNewBtn.Text = "Save & New";
                txtClearBtn.Text = "Clear";
                txtCancelBtn.Text = "Cancel";
                txtStatus.Text = "Ready";
            }

            // Refills the type list in the current language. The constructor relies on this call
            // to fill _docTypeNames before LoadDocument runs.
            LoadDocTypes();
        }
        #endregion
    }
}
