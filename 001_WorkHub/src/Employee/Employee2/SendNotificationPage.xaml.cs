/*
 * Provides a page for composing and sending a notification to all active employees, one
 * department, one project's assigned staff or a single employee. The constructor checks the add
 * permission, ensures the notifications table exists, then loads departments, employees, projects,
 * types and modules in that order. LoadProjects must run after LoadEmployees because it writes
 * each employee's project code into the shared _employees list. UpdateSummary and BtnSend_Click
 * both resolve recipients from that list and the selected-* fields. Sending writes one
 * notifications row per recipient code and, when a SyncService exists, records each insert with
 * it.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Input;
using System.Data.SqlClient;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2
{
    public partial class SendNotificationPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language flag read once from App at construction; 0 selects Arabic text and
        /// right-to-left layout, any other value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Active employees from LoadEmployees, later enriched with ProjectCode by LoadProjects; it
        /// is the single source for both the summary count and the send target list.
        /// </summary>
        private List<EmployeeItem> _employees = new List<EmployeeItem>();
        private List<DeptItem> _departments   = new List<DeptItem>();
        /// <summary>
        /// An empty string means no employee has been picked; Validate, UpdateSummary and
        /// BtnSend_Click all test for emptiness rather than null.
        /// </summary>
        private string _selectedEmpId   = "";
        private string _selectedEmpName = "";
        /// <summary>
        /// Same empty-means-unselected rule as the employee fields; it is matched against
        /// EmployeeItem.ProjectCode with ordinal, case-sensitive string equality.
        /// </summary>
        private string _selectedProjectCode = "";
        private string _selectedProjectName = "";
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws, in which case sends still
        /// write rows but skip sync tracking.
        /// </summary>
        private SyncService _syncService;

        public SendNotificationPage()
        {
            InitializeComponent();
            _language    = App.Language;
            _isDarkMode  = App.IsDarkMode;
            // The theme is applied before the permission check, so even a denied page is styled
            // when DenyAndClose runs.
            ApplyTheme(_isDarkMode);
            // 🔒 حماية الدخول بالرابط
            if (!PermissionGate.CanAdd("employees"))
            {
                PermissionGate.DenyAndClose(this);
                // Returning here skips all loading and event wiring, leaving the controls
                // unpopulated.
                return;
            }

            // Any exception from creating the sync service is swallowed so the page still opens
            // without sync tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                {
                    _syncService = new SyncService(App.dbConns);
                }
            }
            catch { }

            // Runs before the loaders so the table and its columns exist before any insert can
            // happen.
            EnsureNotificationsSchema();
            // Sets the Arabic or English labels before the loaders, so LoadProjects can later
            // replace the project radio label when no projects are found.
            ApplyLanguage();
            LoadDepartments();
            LoadEmployees();
            // Depends on _employees already being filled by LoadEmployees, since it copies project
            // codes onto those items.
            LoadProjects();
            LoadTypes();
            LoadModules();

            // The handlers are attached after LoadTypes sets SelectedIndex, so that initial
            // selection does not trigger UpdateSummary; the explicit calls below draw the first
            // state instead.
            txtMessage.TextChanged += (s, e) => UpdateCharCount();
            cmbType.SelectionChanged += (s, e) => UpdateSummary();
            UpdateCharCount();
            UpdateSummary();
            UpdateProbationState();
            // Focus is deferred to Loaded because the control is not yet in a visual tree during
            // construction.
            Loaded += (s, e) => txtTitle.Focus();
        }

        // ─────────────────────────────────────────────────────────────
        private void EnsureNotificationsSchema()
        {
            try
            {
                // Creates the notifications table when it is absent, then adds each listed column
                // that an existing table lacks, so the INSERT in BtnSend_Click finds every column
                // it names. Each ALTER is guarded by COL_LENGTH, so running this on every page
                // open is repeatable. Any failure is swallowed and the page keeps loading.
                DatabaseHelper.ExecuteNonQuery(@"
                    IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='notifications' AND xtype='U')
                    BEGIN
                        CREATE TABLE notifications (
                            user_id INT NULL,
                            emp_code NVARCHAR(20) NULL,
                            title NVARCHAR(200) NULL,
                            message NVARCHAR(500) NULL,
                            notification_type NVARCHAR(30) NULL,
                            module NVARCHAR(30) NULL,
                            reference_id INT NULL,
                            reference_type NVARCHAR(50) NULL,
                            is_read BIT DEFAULT 0,
                            read_date DATETIME NULL,
                            is_sent BIT DEFAULT 0,
                            sent_date DATETIME NULL,
                            created_date DATETIME DEFAULT GETDATE(),
                            created_by INT NULL,
                            is_deleted BIT DEFAULT 0,
                            company_id INT NULL,
                            Iding INT NULL,
                            pc_nm NVARCHAR(35) NULL,
                            Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
                        )
                    END;
                    IF COL_LENGTH('notifications','emp_code') IS NULL ALTER TABLE notifications ADD emp_code NVARCHAR(20) NULL;
                    IF COL_LENGTH('notifications','title') IS NULL ALTER TABLE notifications ADD title NVARCHAR(200) NULL;
                    IF COL_LENGTH('notifications','message') IS NULL ALTER TABLE notifications ADD message NVARCHAR(500) NULL;
                    IF COL_LENGTH('notifications','notification_type') IS NULL ALTER TABLE notifications ADD notification_type NVARCHAR(30) NULL;
                    IF COL_LENGTH('notifications','module') IS NULL ALTER TABLE notifications ADD module NVARCHAR(30) NULL;
                    IF COL_LENGTH('notifications','reference_id') IS NULL ALTER TABLE notifications ADD reference_id INT NULL;
                    IF COL_LENGTH('notifications','reference_type') IS NULL ALTER TABLE notifications ADD reference_type NVARCHAR(50) NULL;
                    IF COL_LENGTH('notifications','is_read') IS NULL ALTER TABLE notifications ADD is_read BIT DEFAULT 0;
                    IF COL_LENGTH('notifications','created_date') IS NULL ALTER TABLE notifications ADD created_date DATETIME DEFAULT GETDATE();
                    IF COL_LENGTH('notifications','created_by') IS NULL ALTER TABLE notifications ADD created_by INT NULL;
                    IF COL_LENGTH('notifications','is_deleted') IS NULL ALTER TABLE notifications ADD is_deleted BIT DEFAULT 0;
                    IF COL_LENGTH('notifications','company_id') IS NULL ALTER TABLE notifications ADD company_id INT NULL;
                    IF COL_LENGTH('notifications','Iding') IS NULL ALTER TABLE notifications ADD Iding INT NULL;
                    IF COL_LENGTH('notifications','pc_nm') IS NULL ALTER TABLE notifications ADD pc_nm NVARCHAR(35) NULL;
                ");
            }
            catch (Exception) { }
        }

        // ─────────────────────────────────────────────────────────────
        private void ApplyLanguage()
        {
            // Only the two branches exist; the placeholder texts are written only while nothing is
            // selected, so a chosen project or employee name is kept.
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text      = "إرسال إشعار";
                txtPageSubtitle.Text   = "إرسال إشعار لموظف أو لمجموعة موظفين";
                lblRecipientTitle.Text = "المستلم";
                rbAll.Content          = "كل الموظفين";
                rbDept.Content         = "قسم محدد";
                rbProject.Content       = "مشروع محدد";
                rbEmployee.Content     = "موظف محدد";
                lblDept.Text           = "القسم";
                lblProject.Text         = "المشروع";
                if (string.IsNullOrEmpty(_selectedProjectCode))
                    txtProject.Text = "— اختر المشروع —";
                lblEmployee.Text       = "الموظف";
                if (string.IsNullOrEmpty(_selectedEmpId))
                    txtEmployee.Text = "— اختر الموظف —";
                lblContent.Text        = "محتوى الإشعار";
                lblTitle.Text          = "العنوان";
                lblMessage.Text        = "الرسالة";
                lblSettings.Text       = "الإعدادات";
                lblType.Text           = "النوع";
                lblModule.Text         = "الموديول (اختياري)";
                lblSummaryTitle.Text     = "ملخص الإرسال";
                lblSummaryRecipient.Text = "المستلم";
                lblSummaryCount.Text     = "عدد المستلمين";
                lblSummaryType.Text      = "النوع";
                lblSummaryTip.Text       = "💡 نصيحة";
                txtSummaryTip.Text       = "الإشعار يصل للموبيل فور المزامنة مع السيرفر";
                lblProbationTitle.Text   = "اكتمال فترة التجربة";
                btnProbation.Content     = "🏁 إشعارات اكتمال التجربة";
                btnClear.Content         = "🧹 مسح";
                btnSend.Content          = "📤 إرسال";
                txtStatus.Text           = "جاهز";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text      = "Send Notification";
                txtPageSubtitle.Text   = "Send a notification to an employee or group";
                lblRecipientTitle.Text = "Recipient";
                rbAll.Content          = "All Employees";
                rbDept.Content         = "Specific Department";
                rbProject.Content      = "Specific Project";
                rbEmployee.Content     = "Specific Employee";
                lblDept.Text           = "Department";
                lblProject.Text        = "Project";
                if (string.IsNullOrEmpty(_selectedProjectCode))
                    txtProject.Text = "— Select project —";
                lblEmployee.Text       = "Employee";
                if (string.IsNullOrEmpty(_selectedEmpId))
                    txtEmployee.Text = "— Select employee —";
                lblContent.Text        = "Notification Content";
                lblTitle.Text          = "Title";
                lblMessage.Text        = "Message";
                lblSettings.Text       = "Settings";
                lblType.Text           = "Type";
                lblModule.Text         = "Module (Optional)";
                lblSummaryTitle.Text     = "Send Summary";
                lblSummaryRecipient.Text = "Recipient";
                lblSummaryCount.Text     = "Recipients";
                lblSummaryType.Text      = "Type";
                lblSummaryTip.Text       = "💡 Tip";
                txtSummaryTip.Text       = "Notifications reach mobile right after server sync";
                lblProbationTitle.Text   = "Probation Completion";
                btnProbation.Content     = "🏁 Probation Notices";
                btnClear.Content         = "🧹 Clear";
                btnSend.Content          = "📤 Send";
                txtStatus.Text           = "Ready";
            }
        }

        // ─────────────────────────────────────────────────────────────
        private void LoadEmployees()
        {
            try
            {
                // The name column is chosen by language and also used for ordering, so the list
                // sorts by the displayed name.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // An employee counts as active when is_active, converted to lowercase text, is '1'
                // or 'true'; a NULL is treated as '1', so rows with no flag are included. For
                // example, a bit 1 becomes '1' and a text 'True' becomes 'true', and both pass.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT emp_code, {nameCol} AS nm, dept_id
                       FROM employees
                       WHERE   ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')
                       ORDER BY {nameCol}");
                _employees.Clear();
                foreach (DataRow r in dt.Rows)
                    _employees.Add(new EmployeeItem { Code = r["emp_code"]?.ToString()?.Trim() ?? "", Name = r["nm"]?.ToString() ?? "",
                        DeptId = r["dept_id"] == DBNull.Value ? (int?)null : Convert.ToInt32(r["dept_id"]) });

                // The search control is rebuilt from scratch each load, with the visible name as
                // text and the employee code as the value returned on selection.
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                foreach (var e in _employees)
                    searchEmployee.AddItem(e.Name, e.Code);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        // ─────────────────────────────────────────────────────────────
        private void LoadProjects()
        {
            // المشاريع مستخرجة من المُسكَّنين: كل موظف نشط له مشروع
            // مكان عمل حالي (project_manpower_assign - نفس رابط شاشة
            // التسكين).
            var projects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The exception is caught inside, so the project picker below is still populated from
            // whatever was collected, possibly empty.
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // The project name falls back from the language column to aname and then to the
                // project code itself, so every row has a non-empty display name. Only active,
                // non-deleted assignments are read, newest start_date first.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT pa.emp_code, CONVERT(NVARCHAR(50), pa.project_code) AS project_code,
                              ISNULL(NULLIF(p.{nameCol}, ''), ISNULL(NULLIF(p.aname, ''), CONVERT(NVARCHAR(50), pa.project_code))) AS project_name
                       FROM project_manpower_assign pa
                       LEFT JOIN projects p ON p.code = pa.project_code
                       WHERE pa.status = 'Active'
                         AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                       ORDER BY pa.start_date DESC");

                // Because rows arrive newest first and TryAdd keeps only the first row per code,
                // each employee maps to their latest assignment. For example, rows E1/P2 (newer)
                // and E1/P1 (older) leave E1 mapped to P2.
                var assignByCode = new Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase);
                foreach (DataRow r in dt.Rows)
                    assignByCode.TryAdd(r["emp_code"]?.ToString()?.Trim() ?? "", r);

                // Employees without an active assignment keep an empty ProjectCode and are never
                // counted for any project.
                foreach (var e in _employees)
                {
                    if (!assignByCode.TryGetValue(e.Code, out var r)) continue;
                    e.ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "";
                    // Several employees on the same project write the same key, so each project
                    // appears once; the dictionary ignores case when merging codes.
                    if (e.ProjectCode.Length > 0)
                        projects[e.ProjectCode] = r["project_name"]?.ToString()?.Trim() ?? e.ProjectCode;
                }
            }
            catch (Exception ex) { Status(ex.Message, false); }

            searchProject.Language = _language;
            searchProject.ApplyTheme(_isDarkMode);
            searchProject.Clear();
            // Projects are listed alphabetically by display name, with the project code as the
            // value handed back on selection.
            foreach (var p in projects.OrderBy(x => x.Value, StringComparer.CurrentCultureIgnoreCase))
                searchProject.AddItem(p.Value, p.Key);

            // With no projects, the project recipient option is disabled and its label replaced,
            // overriding the text ApplyLanguage set earlier.
            if (projects.Count == 0)
            {
                rbProject.IsEnabled = false;
                rbProject.Content = _language == 0
                    ? "مشروع محدد (لا يوجد موظفون مسكّنون)"
                    : "Specific Project (no assigned employees)";
            }
        }

        // ─────────────────────────────────────────────────────────────
        private void ProjectPicker_Click(object sender, MouseButtonEventArgs e)
        {
            // The popup is opened before the search control so the control is visible when it
            // takes focus.
            popupProject.IsOpen = true;
            searchProject.Open();
        }

        private void searchProject_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // A null code or name from the search event is normalised to empty, which resets the
            // selection and restores the placeholder text.
            _selectedProjectCode = e.Code ?? "";
            _selectedProjectName = e.Name ?? "";
            txtProject.Text = string.IsNullOrEmpty(_selectedProjectCode)
                ? (_language == 0 ? "— اختر المشروع —" : "— Select project —")
                : _selectedProjectName;
            popupProject.IsOpen = false;
            // Refreshes the recipient count for the newly chosen project.
            UpdateSummary();
        }

        /// <summary>
        /// Closing the search without a choice only hides the popup and leaves the previous project
        /// selection unchanged.
        /// </summary>
        private void searchProject_SearchClosed(object sender, EventArgs e) => popupProject.IsOpen = false;

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // Same normalisation as the project picker: an empty code clears the selection and
            // shows the placeholder.
            _selectedEmpId = e.Code ?? "";
            _selectedEmpName = e.Name ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : _selectedEmpName;
            popupEmployee.IsOpen = false;
            UpdateSummary();
        }

        /// <summary>
        /// Dismissing the search keeps any earlier employee selection.
        /// </summary>
        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        // ─────────────────────────────────────────────────────────────
        private void LoadDepartments()
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // No filter is applied, so every department row is listed, ordered by the name in
                // the current language.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT code, {nameCol} AS nm
                       FROM departments
                        
                       ORDER BY {nameCol}");
                _departments.Clear();
                foreach (DataRow r in dt.Rows)
                    _departments.Add(new DeptItem { Code = r["code"] != DBNull.Value ? Convert.ToInt32(r["code"]) : 0, Name = r["nm"]?.ToString() ?? "" });
                cmbDept.ItemsSource = _departments;
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        private void LoadTypes()
        {
            // Only the display names depend on language; the stored codes stay the same in both,
            // so saved rows are language independent.
            var items = _language == 0
                ? new[] { new ComboItem { Code="Info",     Name="ℹ️ معلومة" },
                          new ComboItem { Code="Reminder",  Name="🔔 تذكير" },
                          new ComboItem { Code="Warning",   Name="⚠️ تحذير" },
                          new ComboItem { Code="Alert",     Name="🚨 تنبيه عاجل" } }
                : new[] { new ComboItem { Code="Info",     Name="ℹ️ Info" },
                          new ComboItem { Code="Reminder",  Name="🔔 Reminder" },
                          new ComboItem { Code="Warning",   Name="⚠️ Warning" },
                          new ComboItem { Code="Alert",     Name="🚨 Alert" } };
            cmbType.ItemsSource = items.ToList();
            // Selecting the first item makes Info the default type.
            cmbType.SelectedIndex = 0;
        }

        private void LoadModules()
        {
            // The first item has an empty code, so choosing none stores an empty module string
            // rather than NULL.
            var items = _language == 0
                ? new[] { new ComboItem { Code="",            Name="— بدون —" },
                          new ComboItem { Code="HR",          Name="الموارد البشرية" },
                          new ComboItem { Code="Payroll",     Name="الرواتب" },
                          new ComboItem { Code="Attendance",  Name="الحضور" },
                          new ComboItem { Code="Leaves",      Name="الإجازات" },
                          new ComboItem { Code="Tasks",       Name="المهام" },
                          new ComboItem { Code="Training",    Name="التدريب" },
                          new ComboItem { Code="Performance", Name="تقييم الأداء" },
                          new ComboItem { Code="Documents",   Name="المستندات" },
                          new ComboItem { Code="Sales",       Name="المبيعات" },
                          new ComboItem { Code="General",     Name="عام" } }
                : new[] { new ComboItem { Code="",            Name="— None —" },
                          new ComboItem { Code="HR",          Name="HR" },
                          new ComboItem { Code="Payroll",     Name="Payroll" },
                          new ComboItem { Code="Attendance",  Name="Attendance" },
                          new ComboItem { Code="Leaves",      Name="Leaves" },
                          new ComboItem { Code="Tasks",       Name="Tasks" },
                          new ComboItem { Code="Training",    Name="Training" },
                          new ComboItem { Code="Performance", Name="Performance" },
                          new ComboItem { Code="Documents",   Name="Documents" },
                          new ComboItem { Code="Sales",       Name="Sales" },
                          new ComboItem { Code="General",     Name="General" } };
            cmbModule.ItemsSource  = items.ToList();
            // Index 0 is the none entry, so no module is the default.
            cmbModule.SelectedIndex = 0;
        }

        // ─────────────────────────────────────────────────────────────
        private void RbRecipient_Changed(object sender, RoutedEventArgs e)
        {
            // Returns early while any of these controls is still unassigned, which guards calls
            // made before InitializeComponent has wired every named element.
            if (cmbDept == null || brdProject == null || brdEmployee == null) return;
            // Only the input matching the checked radio is enabled; the other selections are kept
            // but ignored.
            cmbDept.IsEnabled     = rbDept.IsChecked     == true;
            brdProject.IsEnabled   = rbProject.IsChecked   == true;
            brdEmployee.IsEnabled = rbEmployee.IsChecked == true;
            UpdateSummary();
        }

        private void CmbDept_SelectionChanged(object s, SelectionChangedEventArgs e) => UpdateSummary();

        /// <summary>
        /// Recomputes the recipient label, count and type shown in the summary panel from the same
        /// rules BtnSend_Click uses, except that BtnSend_Click also drops employees with empty
        /// codes, so the sent count can be lower than shown here.
        /// </summary>
        private void UpdateSummary()
        {
            int count = 0;
            // Both languages start from the same dash, shown when no radio is checked.
            string recipient = _language == 0 ? "—" : "—";

            if (rbAll.IsChecked == true)
            {
                count = _employees.Count;
                recipient = _language == 0 ? "كل الموظفين" : "All Employees";
            }
            else if (rbDept.IsChecked == true)
            {
                var dept = cmbDept.SelectedItem as DeptItem;
                if (dept != null)
                {
                    // Counts employees whose department id equals the chosen code; for dept ids 3,
                    // 3, null and 5 with department 3 selected, the count is 2.
                    count = _employees.Count(emp => emp.DeptId.HasValue && emp.DeptId.Value == dept.Code);
                    recipient = (_language == 0 ? "قسم: " : "Dept: ") + dept.Name;
                }
                else
                {
                    recipient = _language == 0 ? "اختر القسم..." : "Choose department...";
                }
            }
            else if (rbProject.IsChecked == true)
            {
                if (!string.IsNullOrEmpty(_selectedProjectCode))
                {
                    // Uses the ProjectCode set by LoadProjects, so only employees with a latest
                    // active assignment to this project are counted.
                    count = _employees.Count(emp => emp.ProjectCode == _selectedProjectCode);
                    recipient = (_language == 0 ? "مشروع: " : "Project: ") + _selectedProjectName;
                }
                else
                {
                    recipient = _language == 0 ? "اختر المشروع..." : "Choose project...";
                }
            }
            else if (rbEmployee.IsChecked == true)
            {
                if (!string.IsNullOrEmpty(_selectedEmpId))
                {
                    // A single chosen employee always counts as one recipient.
                    count = 1;
                    recipient = _selectedEmpName;
                }
                else
                {
                    recipient = _language == 0 ? "اختر الموظف..." : "Choose employee...";
                }
            }

            txtSummaryRecipient.Text = recipient;
            txtSummaryCount.Text     = count.ToString();
            // The count badge switches between two color pairs, one for a positive count and one
            // for zero.
            borderSummaryCount.Background = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(count > 0 ? "#DBEAFE" : "#FEE2E2"));
            txtSummaryCount.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(count > 0 ? "#1D4ED8" : "#DC2626"));

            // Shows the localised type name, or a dash when nothing is selected.
            txtSummaryType.Text = (cmbType.SelectedItem as ComboItem)?.Name ?? "—";
        }

        private void UpdateCharCount()
        {
            // The shown limit of 500 matches the message column size and the @message parameter
            // size; typing past it is not blocked here.
            int len = txtMessage.Text?.Length ?? 0;
            txtCharCount.Text = $"{len} / 500";
        }

        private void Status(string msg, bool ok)
        {
            // Also used for load errors, so the status bar shows the last failure message in the
            // failure color.
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Null input is turned into an empty string before being passed to
        /// DatabaseHelper.SafeString.
        /// </summary>
        private string Safe(string t) => DatabaseHelper.SafeString(t ?? "");

        // ─────────────────────────────────────────────────────────────
        private bool Validate(out string err)
        {
            // Checks run in a fixed order and the first failure wins, so a missing title is
            // reported before a missing message or recipient.
            err = "";
            if (string.IsNullOrWhiteSpace(txtTitle.Text))
            {
                err = _language == 0 ? "الرجاء إدخال عنوان الإشعار" : "Please enter notification title";
                txtTitle.Focus(); return false;
            }
            if (string.IsNullOrWhiteSpace(txtMessage.Text))
            {
                err = _language == 0 ? "الرجاء إدخال نص الرسالة" : "Please enter message text";
                txtMessage.Focus(); return false;
            }
            // The department check is based on SelectedValue, so it also fails after ClearForm
            // resets SelectedIndex to -1.
            if (rbDept.IsChecked == true && cmbDept.SelectedValue == null)
            {
                err = _language == 0 ? "الرجاء اختيار القسم" : "Please select department";
                cmbDept.Focus(); return false;
            }
            // No focus is moved for project or employee errors because those are chosen through
            // popup pickers.
            if (rbProject.IsChecked == true && string.IsNullOrEmpty(_selectedProjectCode))
            {
                err = _language == 0 ? "الرجاء اختيار المشروع" : "Please select project";
                return false;
            }
            if (rbEmployee.IsChecked == true && string.IsNullOrEmpty(_selectedEmpId))
            {
                err = _language == 0 ? "الرجاء اختيار الموظف" : "Please select employee";
                return false;
            }
            return true;
        }

        private void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            // Stops before any recipient resolution when validation fails and shows the message
            // through msgs.
            if (!Validate(out string err)) { msgs.Show(err); return; }

            List<string> targetCodes = new List<string>();

            if (rbAll.IsChecked == true)
            {
                // Employees with an empty code are dropped from every branch, so no row is written
                // with a blank emp_code.
                targetCodes = _employees.Select(emp => emp.Code).Where(c => !string.IsNullOrEmpty(c)).ToList();
            }
            else if (rbDept.IsChecked == true)
            {
                var dept = cmbDept.SelectedItem as DeptItem;
                if (dept != null)
                {
                    targetCodes = _employees.Where(emp => emp.DeptId.HasValue && emp.DeptId.Value == dept.Code)
                                            .Select(emp => emp.Code).Where(c => !string.IsNullOrEmpty(c)).ToList();
                }
            }
            else if (rbProject.IsChecked == true)
            {
                if (!string.IsNullOrEmpty(_selectedProjectCode))
                {
                    targetCodes = _employees.Where(emp => emp.ProjectCode == _selectedProjectCode)
                                            .Select(emp => emp.Code).Where(c => !string.IsNullOrEmpty(c)).ToList();
                }
            }
            else if (rbEmployee.IsChecked == true)
            {
                if (!string.IsNullOrEmpty(_selectedEmpId))
                {
                    // A single picked employee is sent to directly, without being checked against
                    // _employees.
                    targetCodes = new List<string> { _selectedEmpId };
                }
            }

            // Reached when, for example, a department or project has no matching employees with
            // codes.
            if (targetCodes.Count == 0)
            {
                msgs.Show(_language == 0 ? "لا يوجد مستلمون لإرسال الإشعار إليهم" : "No recipients found");
                return;
            }

            // Sending only proceeds on an explicit Yes, and the prompt shows the exact number of
            // rows that will be written.
            if (MessageBox.Show(
                _language == 0 ? $"هل تريد إرسال هذا الإشعار إلى {targetCodes.Count} موظف؟" : $"Send this notification to {targetCodes.Count} employee(s)?",
                _language == 0 ? "تأكيد الإرسال" : "Confirm Send", MessageBoxButton.YesNo, MessageBoxImage.Question)
                != MessageBoxResult.Yes) return;

            // The button is disabled for the whole loop and re-enabled in finally, so a second
            // click cannot start an overlapping send.
            btnSend.IsEnabled = false;
            int success = 0, fail = 0;

            try
            {
                string title     = Safe(txtTitle.Text);
                string message   = Safe(txtMessage.Text);
                // Falls back to Info when the selected value is not a string; module falls back to
                // an empty string.
                string notType   = (cmbType.SelectedValue as string) ?? "Info";
                string module    = (cmbModule.SelectedValue as string) ?? "";
                int    companyId = App.CompanyId;
                string companyCode = App.CompanyCode.ToString();

                // One parameterised INSERT is reused for every recipient; reference columns are
                // written as NULL and is_read and is_deleted as 0.
                var sql = @"INSERT INTO notifications (
                                        emp_code, title, message, notification_type, module,
                                        reference_id, reference_type,
                                        is_read, created_date, created_by, is_deleted,
                                        company_id, Iding, pc_nm
                                     ) VALUES (
                                        @emp_code, @title, @message, @notification_type, @module,
                                        NULL, NULL,
                                        0, @created_date, @created_by, 0,
                                        @company_id, @iding, @pc_nm
                                     )";

                // Each recipient has its own try block, so a failed insert increments fail and the
                // loop continues with the next code.
                foreach (var code in targetCodes)
                {
                    try
                    {
                        // The same moment is kept as a formatted text for sync tracking and as a
                        // DateTime for the created_date parameter.
                        string currentSyncDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        var now = DateTime.Now;

                        // Parameter sizes match the column sizes created in
                        // EnsureNotificationsSchema; created_by and Iding both receive the current
                        // user code.
                        var parameters = new SqlParameter[]
                        {
                            new SqlParameter("@emp_code", System.Data.SqlDbType.NVarChar, 20) { Value = (object)code ?? DBNull.Value },
                            new SqlParameter("@title", System.Data.SqlDbType.NVarChar, 200) { Value = (object)(txtTitle.Text ?? "") ?? DBNull.Value },
                            new SqlParameter("@message", System.Data.SqlDbType.NVarChar, 500) { Value = (object)(txtMessage.Text ?? "") ?? DBNull.Value },
                            new SqlParameter("@notification_type", System.Data.SqlDbType.NVarChar, 30) { Value = (object)notType ?? DBNull.Value },
                            new SqlParameter("@module", System.Data.SqlDbType.NVarChar, 30) { Value = (object)module ?? DBNull.Value },
                            new SqlParameter("@created_date", System.Data.SqlDbType.DateTime) { Value = now },
                            new SqlParameter("@created_by", System.Data.SqlDbType.Int) { Value = App.UserCode },
                            new SqlParameter("@company_id", System.Data.SqlDbType.Int) { Value = companyId },
                            new SqlParameter("@iding", System.Data.SqlDbType.Int) { Value = App.UserCode },
                            new SqlParameter("@pc_nm", System.Data.SqlDbType.NVarChar, 35) { Value = Environment.MachineName }
                        };

                        DatabaseHelper.ExecuteNonQuery(sql, parameters);

                        int insertedId = 0;
                        try
                        {
                            // Reads the highest Id for this company after the insert and passes it
                            // to sync tracking; if this query fails the id stays 0 and the send
                            // still counts as successful.
                            insertedId = DatabaseHelper.ExecuteScalar<int>($"SELECT MAX(Id) FROM notifications WHERE company_id = {companyId}");
                        }
                        catch { }

                        if (_syncService != null)
                        {
                            // Records the insert for later syncing with a tuple of company code,
                            // recipient, title, message, type and module, followed by null, empty
                            // and flag values.
                            _syncService.TrackInsert("notifications", insertedId, (companyCode, code, txtTitle.Text ?? "", txtMessage.Text ?? "", notType, module, (int?)null, "", false, currentSyncDate, false));
                        }
                        success++;
                    }
                    catch { fail++; }
                }

                // The status turns to the success color only when no row failed, and the failure
                // count is added to the text only when it is above zero.
                Status(_language == 0 ? $"✅ تم إرسال {success} إشعار" + (fail > 0 ? $" — فشل {fail}" : "") : $"✅ Sent {success} notification(s)" + (fail > 0 ? $" — {fail} failed" : ""), fail == 0);
                msgs.Show(_language == 0 ? $"✅ تم إرسال الإشعار بنجاح إلى {success} موظف" : $"✅ Notification sent successfully to {success} employee(s)");
                // The form is kept when any row failed, so the same content can be sent again.
                if (fail == 0) ClearForm();
            }
            catch (Exception ex) { Status(ex.Message, false); msgs.Show(ex.Message); }
            finally { btnSend.IsEnabled = true; }
        }

        // ─────────────────────────────────────────────────────────────
        private void UpdateProbationState()
        {
            // Probation settings are loaded fresh on each call, so the text reflects the last
            // saved configuration.
            var cfg = Windows.ProbationNotices.Load();
            // A disabled configuration is treated as usable, so the warning text appears only when
            // auto send is on and TextUsable rejects the title or body.
            bool usable = !cfg.Enabled || Windows.ProbationNotices.TextUsable(cfg.Title, cfg.Body);
            // The hour is formatted with two digits; for example, an hour of 7 is shown as 07:00.
            txtProbationAuto.Text = !cfg.Enabled
                ? (_language == 0 ? "الإرسال التلقائي: متوقف" : "Auto send: Off")
                : (usable
                    ? (_language == 0 ? $"الإرسال التلقائي: يعمل الساعة {cfg.Hour:00}:00" : $"Auto send: On at {cfg.Hour:00}:00")
                    : (_language == 0 ? "⚠️ الإرسال التلقائي: راجع نص الإشعار" : "⚠️ Auto send: Check the message text"));
        }

        private void BtnProbation_Click(object sender, RoutedEventArgs e)
        {
            // رسالة اكتمال التجربة
            var win = new Windows.ProbationNoticeWindow(_language);
            // Setting the owner is attempted but any failure is ignored, so the dialog still opens
            // without one.
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ShowDialog();
            // The auto-send text is refreshed only when the dialog reports a save.
            if (win.Saved) UpdateProbationState();
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e) => ClearForm();

        /// <summary>
        /// Resets content, recipient choice, pickers, type and module to their initial defaults,
        /// then recalculates the counter, summary and status.
        /// </summary>
        private void ClearForm()
        {
            txtTitle.Text             = "";
            txtMessage.Text           = "";
            // Checking rbAll raises the recipient change handler, which disables the department
            // and picker inputs again.
            rbAll.IsChecked           = true;
            cmbDept.SelectedIndex     = -1;
            // The selected codes are cleared along with their display text, because Validate and
            // the send logic read the fields rather than the text.
            _selectedProjectCode       = "";
            _selectedProjectName       = "";
            txtProject.Text            = _language == 0 ? "— اختر المشروع —" : "— Select project —";
            _selectedEmpId            = "";
            _selectedEmpName          = "";
            txtEmployee.Text          = _language == 0 ? "— اختر الموظف —" : "— Select employee —";
            cmbType.SelectedIndex     = 0;
            cmbModule.SelectedIndex   = 0;
            UpdateCharCount();
            UpdateSummary();
            Status(_language == 0 ? "جاهز" : "Ready", true);
            txtTitle.Focus();
        }

        // ─────────────────────────────────────────────────────────────
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so dialogs opened later, such as the help window, use the same theme.
            _isDarkMode = isDarkMode;
            Helpers.ThemeHelper.Apply(this, isDarkMode);
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window gets the page's language and current theme before being shown
            // modally.
            var helpWin = new Windows.SendNotificationHelpWindow(_language);
            helpWin.ApplyTheme(_isDarkMode);
            helpWin.Owner = Window.GetWindow(this);
            helpWin.ShowDialog();
        }

        private void BtnList_Click(object sender, RoutedEventArgs e)
        {
            var parentWin = Window.GetWindow(this);
            // Inside the desktop host the list replaces this page; otherwise it opens in a
            // separate modal window owned by the current window.
            if (parentWin is desktop desktop)
            {
                desktop.SwitchPage(new Employee.Employee2.NotificationsListPage());
            }
            else
            {
                var win = new Window
                {
                    Content = new Employee.Employee2.NotificationsListPage(),
                    Title = _language == 0 ? "الإشعارات المرسلة" : "Sent Notifications",
                    Width = 1100,
                    Height = 700,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Owner = parentWin
                };
                win.ShowDialog();
            }
        }

        /// <summary>
        /// Only hides the control; it stays loaded and keeps its state.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e) => ClosePage();

        /// <summary>
        /// Closes through the desktop host when present, closes any other owning window, or, with
        /// no window, detaches itself from a parent ContentControl.
        /// </summary>
        private void ClosePage()
        {
            var parent = Window.GetWindow(this);
            if (parent != null)
            {
                if (parent is desktop desk) desk.CloseCurrentPage();
                else parent.Close();
            }
            else if (this.Parent is System.Windows.Controls.ContentControl cc)
            {
                cc.Content = null;
            }
        }

        // ─────────────────────────────────────────────────────────────
        private class EmployeeItem
        {
            public string Code { get; set; } = "";
            public string Name { get; set; } = "";
            public int?   DeptId { get; set; }
            public string ProjectCode { get; set; } = "";
        }

        /// <summary>
        /// Department entry bound to cmbDept; Code is compared with EmployeeItem.DeptId.
        /// </summary>
        private class DeptItem
        {
            public int    Code { get; set; }
            public string Name { get; set; } = "";
        }

        /// <summary>
        /// Display name and stored code for the type and module combo boxes.
        /// </summary>
        private class ComboItem
        {
            public string Code { get; set; } = "";
            public string Name { get; set; } = "";
        }
    }
}
