/*
 * Runs a dialog that adds or edits one employee's manager record: the employee is chosen from a
 * searchable list, the level from a combo box, and the permissions from check boxes. The
 * constructor applies language and theme, fills the employee list, then loads any existing record.
 * `_empNames` is filled by `LoadEmployees` and read by `LoadRecord`, so that order matters. Save
 * writes to the managers table, scoped by `App.CompanyId`, and reports the same values to
 * `SyncService` when one exists. `_loadFailed` set during loading blocks saving, so a half-filled
 * form never overwrites a stored record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Services;
using Work_Hub.Controls;

namespace Work_Hub.Employee.Employee2
{
    public partial class ManagerWindow : Window
    {
        private int _language;
        /// <summary>
        /// An empty string means add mode; any other value is treated as an existing manager's
        /// emp_code, and it drives the title, the permission check and the save branch.
        /// </summary>
        private string _editId;
        private bool _isDarkMode;
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps emp_code to the "code — name" text shown in the list, so a loaded record can show
        /// the same label the picker would show.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new Dictionary<string, string>();
        private SyncService _syncService;
        private bool _loadFailed;

        public ManagerWindow(string editId = "", int language = 0)
        {
            InitializeComponent();
            _editId = editId;
            _language = language;
            _isDarkMode = App.IsDarkMode;
            // Any failure building the sync service is swallowed and leaves `_syncService` null;
            // every tracking call below checks for null, so saving still works without sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Must run before `LoadRecord`, which looks up the display name in `_empNames`.
            LoadEmployees();
            if (_editId != "0") LoadRecord();
            // Deferred to `Loaded` so the permission rules run on the fully built window; the flag
            // tells the gate whether this is an edit (non-empty id) or an add.
            Loaded += (s, e) => PermissionGate.ApplyToForm(this, "employees", _editId != "");
        }
        private void LoadEmployees()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                // Language 0 sorts and names by the Arabic column, any other value by the English
                // one.
                string nameColE = _language == 0 ? "full_name_ar" : "full_name_en";
                // The nested ISNULL falls back to the other language's name, so in English mode
                // with full_name_en null and full_name_ar set, the Arabic name is still shown.
                // Only active employees are listed.
                DataTable dt = DatabaseHelper.ExecuteQuery("SELECT emp_code, ISNULL(" + nameColE + ", ISNULL(full_name_ar, full_name_en)) AS ename FROM employees WHERE  is_active=1 ORDER BY " + nameColE);
                foreach (DataRow row in dt.Rows)
                {
                    string code = row["emp_code"]?.ToString() ?? "";
                    // Example: code E17 with name Sara gives "E17 — Sara"; this string is both the
                    // list text and the `_empNames` value.
                    string disp = $"{code} — {row["ename"]}";
                    _empNames[code] = disp;
                    searchEmployee.AddItem(disp, code);
                }
            }
            catch { }
        }
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }
        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // A null code is stored as empty, which `BtnSave_Click` rejects with "Select
            // employee".
            _selectedEmpId = e.Code ?? "";
            // An empty code puts the placeholder back in the picker box, otherwise the selected
            // item's name is shown.
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId) ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —") : e.Name;
            popupEmployee.IsOpen = false;
        }
        private void searchEmployee_SearchClosed(object sender, EventArgs e) { popupEmployee.IsOpen = false; }

        private void LoadRecord()
        {
            try
            {
                // Single quotes in the id are doubled so they stay inside the SQL string literal.
                DataTable dt = DatabaseHelper.ExecuteQuery("SELECT * FROM managers WHERE emp_code='" + _editId?.Replace("'", "''") + "'");
                // With no matching row the form keeps its add-mode defaults.
                if (dt.Rows.Count == 0) return;
                DataRow r = dt.Rows[0];
                string rc = r["emp_code"]?.ToString() ?? "";
                _selectedEmpId = rc;
                // Falls back to the bare code when the employee is not in the active list loaded
                // earlier.
                txtEmployee.Text = _empNames.TryGetValue(rc, out var n) ? n : rc;
                // The employee box is disabled for an existing record, so only its level and
                // permissions can change.
                brdEmployee.IsEnabled = false;

                // مستوى الإدارة: TeamLead / DeptManager / CompanyManager
                string lvl = r["manager_level"]?.ToString() ?? "TeamLead";
                // Selects the combo item whose Tag equals the stored level; if none matches, the
                // current selection is left unchanged.
                for (int i = 0; i < cmbLevel.Items.Count; i++)
                {
                    if (cmbLevel.Items[i] is ComboBoxItem ci2 && ci2.Tag?.ToString() == lvl) { cmbLevel.SelectedIndex = i; break; }
                }

                // A database NULL reads as unchecked, and only a non-null value is converted to
                // bool.
                chkViewAll.IsChecked  = r["can_view_all_teams"]   != DBNull.Value && Convert.ToBoolean(r["can_view_all_teams"]);
                chkReports.IsChecked  = r["can_view_reports"]     != DBNull.Value && Convert.ToBoolean(r["can_view_reports"]);
                chkLeave.IsChecked    = r["can_approve_leave"]    != DBNull.Value && Convert.ToBoolean(r["can_approve_leave"]);
                chkDevice.IsChecked   = r["can_activate_device"]  != DBNull.Value && Convert.ToBoolean(r["can_activate_device"]);
                chkLocation.IsChecked = r["can_set_location"]     != DBNull.Value && Convert.ToBoolean(r["can_set_location"]);
                // These later flags also check that the column exists, so a table without them
                // loads as unchecked instead of throwing.
                chkTracking.IsChecked = r.Table.Columns.Contains("can_view_tracking") && r["can_view_tracking"] != DBNull.Value && Convert.ToBoolean(r["can_view_tracking"]);
                chkExecReport.IsChecked = r.Table.Columns.Contains("can_view_exec_report") && r["can_view_exec_report"] != DBNull.Value && Convert.ToBoolean(r["can_view_exec_report"]);
                chkExecOwnOnly.IsChecked = r.Table.Columns.Contains("exec_report_own_only") && r["exec_report_own_only"] != DBNull.Value && Convert.ToBoolean(r["exec_report_own_only"]);
                chkBioQr.IsChecked = r.Table.Columns.Contains("can_issue_bio_qr") && r["can_issue_bio_qr"] != DBNull.Value && Convert.ToBoolean(r["can_issue_bio_qr"]);
            }
            catch (Exception ex) { _loadFailed = true; msgs.Show(ex.Message); }
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Editing needs edit rights on "employees" and adding needs add rights, chosen by
            // whether `_editId` is set.
            if (!(_editId != "" ? PermissionGate.CanEdit("employees") : PermissionGate.CanAdd("employees")))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (_loadFailed) { msgs.Show(_language == 0 ? "تعذّر تحميل بيانات المدير" : "Could not load manager data"); return; }
            try
            {
                string empId = _selectedEmpId.Trim();
                if (string.IsNullOrEmpty(empId)) { msgs.Show(_language == 0 ? "اختر الموظف" : "Select employee"); return; }
                string level  = "TeamLead";
                // A missing selection or a null Tag falls back to TeamLead.
                if (cmbLevel.SelectedItem is ComboBoxItem ci) level = ci.Tag?.ToString() ?? "TeamLead";
                bool viewAll  = chkViewAll.IsChecked  == true;
                bool reports  = chkReports.IsChecked  == true;
                bool leave    = chkLeave.IsChecked    == true;
                bool device   = chkDevice.IsChecked   == true;
                bool location = chkLocation.IsChecked == true;
                bool tracking = chkTracking.IsChecked == true;
                bool execReport = chkExecReport.IsChecked == true;
                // "Own projects only" is stored as true only when the executive report itself is
                // enabled; example: report unchecked and own-only checked saves 0.
                bool execOwnOnly = execReport && chkExecOwnOnly.IsChecked == true;
                // Each flag becomes the literal 1 or 0 so it can be placed directly into the SQL
                // text as a bit value.
                string execOwnFlag = execOwnOnly ? "1" : "0";
                bool bioQr = chkBioQr.IsChecked == true;
                string bioQrFlag = bioQr ? "1" : "0";
                string viewAllFlag = viewAll ? "1" : "0";
                string reportsFlag = reports ? "1" : "0";
                string leaveFlag  = leave ? "1" : "0";
                string deviceFlag = device ? "1" : "0";
                string locFlag    = location ? "1" : "0";
                string trackFlag  = tracking ? "1" : "0";
                string execFlag   = execReport ? "1" : "0";
                // The same company value scopes every query and is written to both company_code
                // and company_id on insert.
                int empCo = App.CompanyId;
                string empEsc = empId.Replace("'", "''");

                if (_editId != "")
                {
                    // Edit mode overwrites the level and all permission flags and stamps the
                    // modification time and this machine's name; the row is matched by company and
                    // emp_code.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE managers SET manager_level='{level}',
                        can_view_all_teams={viewAllFlag}, can_view_reports={reportsFlag}, can_approve_leave={leaveFlag},
                        can_activate_device={deviceFlag}, can_set_location={locFlag}, can_view_tracking={trackFlag}, can_view_exec_report={execFlag}, exec_report_own_only={execOwnFlag}, can_issue_bio_qr={bioQrFlag},
                        modified_at=GETDATE(), modified_by_device=N'{Environment.MachineName}' WHERE company_code={empCo} AND emp_code=N'{empEsc}'");
                    // The same anonymous object is passed as both arguments of `TrackUpdate`, with
                    // 0 as the second argument.
                    if (_syncService != null)
                    { var upd = new { emp_code = empId, manager_level = level, can_view_all_teams = viewAllFlag == "1", can_view_reports = reportsFlag == "1", can_approve_leave = leaveFlag == "1", can_activate_device = deviceFlag == "1", can_set_location = locFlag == "1", can_view_tracking = trackFlag == "1", can_view_exec_report = execFlag == "1", exec_report_own_only = execOwnOnly, can_issue_bio_qr = bioQr }; _syncService.TrackUpdate("managers", 0, upd, upd); }
                }
                else
                {
                    // لو السجل موجود لكن محذوف → إعادة تفعيل
                    var chkDel = DatabaseHelper.ExecuteQuery($"SELECT id FROM managers WHERE company_code={empCo} AND emp_code=N'{empEsc}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                    // A live record already exists, so adding stops without any change.
                    if (chkDel.Rows.Count > 0)
                    {
                        msgs.Show(_language == 0 ? "هذا الموظف مسجّل كمدير بالفعل" : "Employee already registered as manager");
                        return;
                    }
                    // Any row found now must be a deleted one, so it is revived instead of
                    // inserting a duplicate.
                    var chkExists = DatabaseHelper.ExecuteQuery($"SELECT id FROM managers WHERE company_code={empCo} AND emp_code=N'{empEsc}'");
                    if (chkExists.Rows.Count > 0)
                    {
                        // Revival writes the new level and flags and resets is_active to 1 and
                        // is_deleted to 0.
                        DatabaseHelper.ExecuteNonQuery($@"UPDATE managers SET manager_level=N'{level}',
                            can_view_all_teams={viewAllFlag}, can_view_reports={reportsFlag}, can_approve_leave={leaveFlag},
                            can_activate_device={deviceFlag}, can_set_location={locFlag}, can_view_tracking={trackFlag}, can_view_exec_report={execFlag}, exec_report_own_only={execOwnFlag}, can_issue_bio_qr={bioQrFlag},
                            is_active=1, is_deleted=0, modified_at=GETDATE(), modified_by_device=N'{Environment.MachineName}' WHERE company_code={empCo} AND emp_code=N'{empEsc}'");
                        if (_syncService != null)
                        { var updAct = new { emp_code = empId, manager_level = level, can_view_all_teams = viewAllFlag == "1", can_view_reports = reportsFlag == "1", can_approve_leave = leaveFlag == "1", can_activate_device = deviceFlag == "1", can_set_location = locFlag == "1", can_view_tracking = trackFlag == "1", can_view_exec_report = execFlag == "1", exec_report_own_only = execOwnOnly, can_issue_bio_qr = bioQr, is_active = true, is_deleted = false }; _syncService.TrackUpdate("managers", 0, updAct, updAct); }
                        // This branch closes the dialog itself and returns, so the insert below
                        // never runs.
                        DialogResult = true; Close();
                        return;
                    }
                    // A fresh row is created active and not deleted.
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO managers (company_code, company_id, emp_code, manager_level,
                        can_view_all_teams, can_view_reports, can_approve_leave, can_activate_device, can_set_location, can_view_tracking, can_view_exec_report, exec_report_own_only, can_issue_bio_qr,
                        is_active, is_deleted, modified_at, modified_by_device)
                        VALUES ({empCo}, {empCo}, N'{empEsc}', N'{level}', {viewAllFlag}, {reportsFlag}, {leaveFlag}, {deviceFlag}, {locFlag}, {trackFlag}, {execFlag}, {execOwnFlag}, {bioQrFlag},
                        1, 0, GETDATE(), N'{Environment.MachineName}')");
                    if (_syncService != null) {
                        var ins = new { emp_code = empEsc, manager_level = level, can_view_all_teams = viewAllFlag == "1", can_view_reports = reportsFlag == "1", can_approve_leave = leaveFlag == "1", can_activate_device = deviceFlag == "1", can_set_location = locFlag == "1", can_view_tracking = trackFlag == "1", can_view_exec_report = execFlag == "1", exec_report_own_only = execOwnOnly, can_issue_bio_qr = bioQr, is_active = true };
                        _syncService.TrackInsert("managers", 0, ins);
                    }
                }
                // Setting `DialogResult` to true tells the caller that a save succeeded; any
                // exception above skips this and keeps the dialog open with the message.
                DialogResult = true; Close();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        /// <summary>
        /// Closes with a false result, so the caller can tell a cancel from a save.
        /// </summary>
        private void BtnCancel_Click(object s, RoutedEventArgs e) { DialogResult = false; Close(); }

        // ================================================================
        // الثيم — نمط دوال الموظفين
        // ================================================================

        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so later theme-dependent calls use the current mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Dark palette: each key in the window's resources is replaced with a new brush,
                // and the light branch below sets the same six keys.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["LabelBrush"] = TB("#94A3B8");
                Resources["ValueBrush"] = TB("#E2E8F0");
                Resources["InputBgBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["LabelBrush"] = TB("#475569");
                Resources["ValueBrush"] = TB("#1E293B");
                Resources["InputBgBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The null-conditional call skips the search control if it is not there.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new solid brush for each call.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ================================================================
        // اللغة
        // ================================================================

        private void ApplyLanguage()
        {
            // Language 0 is Arabic and lays the window out right to left; any other value uses
            // English left to right.
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // The title follows the mode: "Edit" when `_editId` is set, "Add" otherwise.
            txtTitle.Text    = _editId != "" ? (ar ? "تعديل مدير" : "Edit Manager") : (ar ? "إضافة مدير" : "Add Manager");
            txtSubtitle.Text = ar ? "تحديد الصلاحيات" : "Set permissions";

            lblEmployee.Text = ar ? "الموظف *" : "Employee *";
            lblLevel.Text    = ar ? "المستوى *" : "Level *";
            // The placeholder is set only when nothing is selected; at construction this always
            // applies, and `LoadRecord` later replaces it with the employee's name.
            if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = ar ? "— اختر الموظف —" : "— Select employee —";
            lblPerms.Text    = ar ? "الصلاحيات" : "Permissions";
            lblViewAll.Text  = ar ? "عرض كل الفرق" : "View All Teams";
            lblReports.Text  = ar ? "عرض التقارير" : "View Reports";
            lblLeave.Text    = ar ? "اعتماد الإجازات" : "Approve Leave";
            lblDevice.Text   = ar ? "تفعيل الأجهزة" : "Activate Devices";
            lblLocation.Text = ar ? "تحديد مواقع العمل" : "Set Work Locations";
            lblTracking.Text = ar ? "تتبّع الفريق" : "Team Tracking";
            lblExecReport.Text = ar ? "تقرير الإدارة العليا" : "Executive Report";
            lblExecOwnOnly.Text = ar ? "مشاريعه فقط (المشاريع التى يديرها)" : "Own projects only (projects he manages)";
            lblBioQr.Text = ar ? "إصدار QR استثناء البصمة" : "Issue biometric exception QR";
            chkBioQr.ToolTip = ar ? "يُظهر رمز QR فى تطبيق الموبايل يمسحه العامل الذى تعذّرت بصمته، فتُسجَّل حركته بإذن المشرف" : "Shows a QR code in the mobile app that a worker whose biometric failed can scan, so the movement is recorded with the supervisor's approval";

            btnSave.Content   = ar ? "💾 حفظ" : "💾 Save";
            btnCancel.Content = ar ? "إلغاء" : "Cancel";
        }
    }
}
