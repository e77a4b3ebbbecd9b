/*
 * Records an employee promotion as a before-and-after pair of job title, grade, department,
 * salary, project, ticket entitlement and family status, either as a new record or by editing one
 * found through its promo code. The constructor checks permissions, fills the lookups, previews
 * the next code, and then either loads the stored promotion or pre-fills the "before" side from
 * the employee's latest promotion or employee record. Saving builds SQL text from the controls,
 * inserts or updates the row, and reports the change to the sync service when one exists. It then
 * calls PromotionApply.Apply for the saved code. The fields _selectedEmpId, _documentPath and
 * _isEditMode decide which SQL is built and whether the "before" values are pre-filled. An
 * admin-only checkbox turns the company setting for applying promotions on or off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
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

namespace Work_Hub.Employee.Employee3
{
    public partial class AddPromotionPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language index taken from App.Language; 0 selects the Arabic texts, Arabic lookup
        /// columns and right-to-left layout, and any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// True when an edit id was passed to the constructor. SavePromotion sets it back to false
        /// after "save and new", so the next save inserts a new row.
        /// </summary>
        private bool _isEditMode;
        private string _editId;
        /// <summary>
        /// Kept after construction because ClearForm selects this employee again, so a page opened
        /// for one employee stays on that employee after each "save and new".
        /// </summary>
        private string _preselectedEmpCode;
        /// <summary>
        /// Employee code of the current selection, or empty when none is chosen. ValidateData
        /// refuses to save while it is empty, and both SQL builders write it into emp_id.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Stays null when no connection string is configured or the SyncService constructor
        /// throws. Every sync step checks for null first, so saving still works without it.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Path of the attached decision file, set by an upload or by a loaded record. A null value
        /// is saved as an empty string, so removing the attachment and saving an existing record
        /// clears the stored path.
        /// </summary>
        private string? _documentPath;
        /// <summary>
        /// Maps each active employee code to its display name in the current language. SetEmployee
        /// uses it to show a name and falls back to the raw code when the code is missing or its
        /// name is empty.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();

        public AddPromotionPage(string? editId = null, string? empCode = null)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editId = editId;
            _preselectedEmpCode = empCode;
            _isEditMode = !string.IsNullOrEmpty(editId);

            // Editing needs the edit right and a new record needs the add right on "employees".
            // When the check fails, the return skips all later setup, so no lookups or data are
            // loaded.
            if (!(_isEditMode ? PermissionGate.CanEdit("employees") : PermissionGate.CanAdd("employees")))
            { PermissionGate.DenyAndClose(this); return; }

            // Creating the sync service is optional; a failure leaves _syncService null and the
            // page keeps working without change tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                {
                    _syncService = new SyncService(App.dbConns);
                }
            }
            catch
            {
                // ignored
            }
#pragma warning disable CS0618, CS0612
            // The toggle is set up on Loaded instead of here. InitApplyToggle guards itself with a
            // flag because Loaded can fire more than once when the control is added to the visual
            // tree again.
            Loaded += (_, _) => InitApplyToggle();
#pragma warning restore CS0618, CS0612

            // The order matters. Labels are set first, the combo item lists and _empNames must
            // exist before LoadPromotion or SetEmployee select values or show names, and the
            // promotion date defaults to today so that LoadPromotion can overwrite it with the
            // stored date.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadComboBoxes();
            GenerateCode();
            dpPromoDate.SelectedDate = DateTime.Today;

            // An edit loads the stored row. Otherwise a preselected employee is chosen, which also
            // pre-fills that employee's current values on the "before" side.
            if (_isEditMode)
                LoadPromotion();
            else if (!string.IsNullOrEmpty(_preselectedEmpCode))
                SetEmployee(_preselectedEmpCode);
            // Button states are adjusted once the control is in the tree, using the same
            // "employees" permission area that the constructor checked.
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "employees");
        }

        /// <summary>
        /// Only shows a preview of the next code for new records; in edit mode the code comes from
        /// the stored row. SavePromotion may replace this preview with the code that
        /// GenerateSequentialCode returns.
        /// </summary>
        private void GenerateCode()
        {
            if (!_isEditMode)
            {
                try
                {
                    // Takes the numeric part after the four-character "PRM-" prefix of each
                    // matching code and adds one to the highest. For example, a highest code of
                    // PRM-00042 gives 43, which is shown as "PRM-00043". When there are no rows,
                    // ISNULL gives 0 + 1, which is PRM-00001. Suffixes that cannot be cast become
                    // NULL and are skipped by MAX.
                    object result = DatabaseHelper.ExecuteScalar<int>(
                        @"SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(promo_code, 5, 50) AS INT)), 0) + 1
                        FROM promotions
                        WHERE promo_code LIKE 'PRM-%'"
                    );
                    txtPromoCode.Text = $"PRM-{result:D5}";
                }
                catch
                {
                    // When the query fails, the preview falls back to the first code in the
                    // sequence.
                    txtPromoCode.Text = "PRM-00001";
                }
            }
        }

        private void LoadComboBoxes()
        {
            try
            {
                // Employee names come from the Arabic or English name column, depending on the
                // language, and only active employees are listed, sorted by that name.
                string empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                // Each row both fills the search control and records the code-to-name pair. A
                // repeated code keeps the last name read.
                foreach (System.Data.DataRow dr in DatabaseHelper.ExecuteQuery($"SELECT emp_code, {empNameCol} as Name FROM employees WHERE   is_active=1 ORDER BY {empNameCol}").Rows)
                {
                    string code = dr["emp_code"]?.ToString() ?? "";
                    string name = dr["Name"]?.ToString() ?? "";
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code);
                }

                // All lookup tables are read through the same localized name column, aname or
                // ename.
                string lookupName = _language == 0 ? "aname" : "ename";

                // المسمى الوظيفي
                List<LookupItem> jobTitles = LoadLookup($"SELECT code, {lookupName} as Name FROM job_titles    ORDER BY {lookupName}");
                cmbOldJobTitle.ItemsSource = jobTitles;
                // The "after" combo gets its own list instance holding the same items, so each
                // side of the form has a separate collection and a separate selection.
                cmbNewJobTitle.ItemsSource = new List<LookupItem>(jobTitles);

                // الدرجة الوظيفية
                List<LookupItem> grades = LoadLookup($"SELECT code, {lookupName} as Name FROM job_grades     ORDER BY {lookupName}");
                cmbOldGrade.ItemsSource = grades;
                cmbNewGrade.ItemsSource = new List<LookupItem>(grades);

                // القسم
                List<LookupItem> depts = LoadLookup($"SELECT code, {lookupName} as Name FROM departments   ORDER BY {lookupName}");
                cmbOldDept.ItemsSource = depts;
                cmbNewDept.ItemsSource = new List<LookupItem>(depts);

                // المشروع
                List<LookupItem> projects = LoadLookup($"SELECT code, ISNULL(NULLIF({lookupName},''), ISNULL(aname, code)) as Name FROM projects WHERE ISNULL(is_deleted, 0) = 0 ORDER BY Name");
                cmbOldProject.ItemsSource = projects;
                cmbNewProject.ItemsSource = new List<LookupItem>(projects);

                // استحقاق التذاكر — `ticket_status` قيمة مفردة
                bool ar = _language == 0;
                // The item ids are the stored values of the ticket_status and
                // new/old_ticket_status columns, and only the display names are translated.
                var ticketItems = new List<LookupItem>
                {
                    new() { Id = "None",     Name = ar ? "لا يوجد" : "None" },
                    new() { Id = "OneYear",  Name = ar ? "كل سنة" : "Every year" },
                    new() { Id = "TwoYears", Name = ar ? "كل سنتين" : "Every two years" },
                };
                cmbOldTicket.ItemsSource = ticketItems;
                cmbNewTicket.ItemsSource = new List<LookupItem>(ticketItems);

                // الوضع العائلي
                var familyItems = new List<LookupItem>
                {
                    new() { Id = "Single", Name = ar ? "أعزب" : "Single" },
                    new() { Id = "Family", Name = ar ? "عائلي" : "Family" },
                };
                cmbOldFamily.ItemsSource = familyItems;
                cmbNewFamily.ItemsSource = new List<LookupItem>(familyItems);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Reads the first column as Id and the second as Name from each row. Any query error is
        /// swallowed and returns an empty list, so a failing lookup leaves its combo empty instead
        /// of stopping the page.
        /// </summary>
        private List<LookupItem> LoadLookup(string sql)
        {
            var list = new List<LookupItem>();
            try
            {
                foreach (System.Data.DataRow dr in DatabaseHelper.ExecuteQuery(sql).Rows)
                {
                    list.Add(new LookupItem
                    {
                        Id = dr[0]?.ToString() ?? "",
                        Name = dr[1]?.ToString() ?? ""
                    });
                }
            }
            catch
            {
                // ignored
            }

            return list;
        }

        /// <summary>
        /// Fills only the "before" side for a newly chosen employee. SetEmployee calls it only
        /// outside edit mode, so a stored record's old values are never overwritten.
        /// </summary>
        private void LoadCurrentEmployeeData(string empId)
        {
            try
            {
                // البيانات الحالية من آخر ترقية للموظف (الأحدث Id)، وإلا من بيانات الموظف نفسها
                string safeEmpId = Safe(empId);
                // Joins the employee row to that employee's newest promotion (highest Id) and to
                // the latest active project assignment by start_date. Assignments flagged as
                // deleted through '1' or 'true' are excluded. The LEFT JOIN keeps the employee row
                // even when no promotion exists, and the promotion columns are then NULL.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"SELECT e.job_title_id, e.job_grade_id, e.dept_id, e.basic_salary, e.ticket_status AS emp_ticket, e.family_status AS emp_family,
                              p.new_job_title_id, p.new_job_grade_id, p.new_dept_id, p.new_salary,
                              p.new_project_code, p.new_ticket_status, p.new_family_status,
                              (SELECT TOP 1 CONVERT(NVARCHAR(50), pa.project_code) FROM project_manpower_assign pa
                                WHERE pa.emp_code = e.emp_code AND pa.status = 'Active'
                                  AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                                ORDER BY pa.start_date DESC) AS current_project
                       FROM employees e
                       LEFT JOIN (
                           SELECT TOP 1 * FROM promotions 
                           WHERE emp_id = '{safeEmpId}'   
                           ORDER BY Id DESC
                       ) p ON p.emp_id = e.emp_code
                       WHERE e.emp_code = '{safeEmpId}'"
                );

                if (dt.Rows.Count > 0)
                {
                    DataRow r = dt.Rows[0];

                    // A non-null new_job_title_id is treated as proof that a previous promotion
                    // exists. Title, grade, department and salary then come from that promotion's
                    // "after" values; otherwise they come from the employee record.
                    if (r["new_job_title_id"] != DBNull.Value)
                    {
                        // من آخر ترقية
                        cmbOldJobTitle.SelectedValue = Convert.ToInt32(r["new_job_title_id"]);
                        if (r["new_job_grade_id"] != DBNull.Value)
                            cmbOldGrade.SelectedValue = Convert.ToInt32(r["new_job_grade_id"]);
                        if (r["new_dept_id"] != DBNull.Value)
                            cmbOldDept.SelectedValue = Convert.ToInt32(r["new_dept_id"]);
                        txtOldSalary.Text = r["new_salary"]?.ToString();
                    }
                    else
                    {
                        // لو ماعليهوش ترقية قبل كده، ناخد الحالية
                        if (r["job_title_id"] != DBNull.Value)
                            cmbOldJobTitle.SelectedValue = Convert.ToInt32(r["job_title_id"]);
                        if (r["job_grade_id"] != DBNull.Value)
                            cmbOldGrade.SelectedValue = Convert.ToInt32(r["job_grade_id"]);
                        if (r["dept_id"] != DBNull.Value)
                            cmbOldDept.SelectedValue = Convert.ToInt32(r["dept_id"]);
                        txtOldSalary.Text = r["basic_salary"]?.ToString();
                    }

                    // The project comes from the active assignment first and from the last
                    // promotion's new project only when no assignment is found. An empty result
                    // clears the selection.
                    string curProject = r["current_project"]?.ToString() ?? "";
                    if (curProject.Length == 0) curProject = r["new_project_code"]?.ToString() ?? "";
                    cmbOldProject.SelectedValue = curProject.Length > 0 ? curProject : null;

                    // The order here is reversed compared with the job fields: the employee
                    // record's ticket and family status win, and the last promotion's new values
                    // fill in only when the employee values are empty.
                    string curTicket = r["emp_ticket"]?.ToString() ?? "";
                    if (curTicket.Length == 0) curTicket = r["new_ticket_status"]?.ToString() ?? "";
                    cmbOldTicket.SelectedValue = curTicket.Length > 0 ? curTicket : null;

                    string curFamily = r["emp_family"]?.ToString() ?? "";
                    if (curFamily.Length == 0) curFamily = r["new_family_status"]?.ToString() ?? "";
                    cmbOldFamily.SelectedValue = curFamily.Length > 0 ? curFamily : null;
                }
            }
            catch (Exception ex)
            {
                msgs.Show("Error: " + ex.Message);
            }
        }
        // تحميل ترقية للتعديل
        private void LoadPromotion()
        {
            try
            {
                // Looks the record up by promo code. When it is missing, the page closes without a
                // message.
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM promotions WHERE promo_code = N'{Safe(_editId)}'");
                if (dt.Rows.Count == 0)
                {
                    ClosePage();
                    return;
                }

                DataRow r = dt.Rows[0];

                txtPromoCode.Text = r["promo_code"]?.ToString();

                // SetEmployee runs while _isEditMode is still true, so it does not load current
                // employee data over the stored old values that are set below.
                if (r["emp_id"] != DBNull.Value)
                    SetEmployee(r["emp_id"]?.ToString() ?? "");

                if (r["promo_date"] != DBNull.Value)
                    dpPromoDate.SelectedDate = Convert.ToDateTime(r["promo_date"]);

                if (r["approval_date"] != DBNull.Value)
                    dpApprovalDate.SelectedDate = Convert.ToDateTime(r["approval_date"]);

                // تعيين الكمبوبوكسات
                if (r["old_job_title_id"] != DBNull.Value) cmbOldJobTitle.SelectedValue = Convert.ToInt32(r["old_job_title_id"]);
                if (r["new_job_title_id"] != DBNull.Value) cmbNewJobTitle.SelectedValue = Convert.ToInt32(r["new_job_title_id"]);
                if (r["old_job_grade_id"] != DBNull.Value) cmbOldGrade.SelectedValue = Convert.ToInt32(r["old_job_grade_id"]);
                if (r["new_job_grade_id"] != DBNull.Value) cmbNewGrade.SelectedValue = Convert.ToInt32(r["new_job_grade_id"]);
                if (r["old_dept_id"] != DBNull.Value) cmbOldDept.SelectedValue = Convert.ToInt32(r["old_dept_id"]);
                if (r["new_dept_id"] != DBNull.Value) cmbNewDept.SelectedValue = Convert.ToInt32(r["new_dept_id"]);
                txtOldSalary.Text = r["old_salary"]?.ToString();
                txtNewSalary.Text = r["new_salary"]?.ToString();
                // TextOrDefault turns NULL or empty stored text into a null selection, so those
                // combos show nothing instead of an item that does not match.
                cmbOldProject.SelectedValue = TextOrDefault(r["old_project_code"]);
                cmbNewProject.SelectedValue = TextOrDefault(r["new_project_code"]);
                cmbOldTicket.SelectedValue = TextOrDefault(r["old_ticket_status"]);
                cmbNewTicket.SelectedValue = TextOrDefault(r["new_ticket_status"]);
                cmbOldFamily.SelectedValue = TextOrDefault(r["old_family_status"]);
                cmbNewFamily.SelectedValue = TextOrDefault(r["new_family_status"]);

                txtReason.Text = r["reason"]?.ToString();
                txtNotes.Text = r["notes"]?.ToString();

                // Restores the attachment display only when a path is stored; otherwise the open
                // and remove buttons keep their default state.
                _documentPath = r["document_path"]?.ToString();
                if (!string.IsNullOrEmpty(_documentPath))
                {
                    txtAttachName.Text = "✅ " + Path.GetFileName(_documentPath);
                    btnRemoveAttach.Visibility = Visibility.Visible;
                    btnOpenAttach.Visibility = Visibility.Visible;
                }

                txtPageTitle.Text = _language == 0 ? "تعديل الترقية" : "Edit Promotion";
                // The summary is refreshed by hand because setting the salaries and employee here
                // does not go through the save path.
                CalculateDiff();
                UpdateSummary();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }
        /// <summary>
        /// Only the employee and the promotion date are required. Every other field may be left
        /// empty and is saved as NULL, 0 or an empty string by the SQL builders.
        /// </summary>
        private bool ValidateData()
        {
            if (string.IsNullOrEmpty(_selectedEmpId))
            {
                Msg("الرجاء اختيار الموظف", "Please select employee");
                return false;
            }
            if (!dpPromoDate.SelectedDate.HasValue)
            {
                Msg("الرجاء تحديد تاريخ الترقية", "Please select promotion date");
                return false;
            }
            return true;
        }

        private void Msg(string ar, string en)
        {
            msgs.Show(_language == 0 ? ar : en);
        }

        /// <summary>
        /// With closeAfterSave true the page closes after a successful save ("Save"); with false
        /// the form resets for another new record ("Save &amp; New"). Any exception during the save
        /// or sync is shown in the status bar and leaves the form as it is.
        /// </summary>
        private void SavePromotion(bool closeAfterSave)
        {
            if (!ValidateData()) return;

            try
            {
                // A missing attachment is stored as an empty string, not NULL, in both the insert
                // and the update.
                string dp = _documentPath ?? "";

                if (_isEditMode)
                {
                    DatabaseHelper.ExecuteNonQuery(BuildUpdateSql(dp));
                }
                else
                {
                    // The insert text uses an @code placeholder instead of the previewed code. The
                    // code returned by GenerateSequentialCode replaces the text box only when it
                    // is not empty, so later steps use whatever code the text box then holds.
                    string generatedCode = DatabaseHelper.GenerateSequentialCode("promotions", "promo_code", "PRM-", 5, BuildInsertSql(dp));
                    if (!string.IsNullOrEmpty(generatedCode))
                        txtPromoCode.Text = generatedCode;
                }

                if (_syncService != null)
                {
                    if (_isEditMode)
                    {
                        // For an update the same snapshot of the form is passed as both the old
                        // and the new data, with a row id of 0.
                        object syncData = BuildSyncData(dp);
                        _syncService.TrackUpdate("promotions", 0, syncData, syncData);
                    }
                    else
                    {
                        // The id of the new row is taken as the current highest Id in promotions
                        // right after the insert.
                        var newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM promotions");
                        _syncService.TrackInsert("promotions", newId, BuildSyncData(dp));
                    }
                }

                // تطبيق الترقية على ملف الموظف
                string applyMsg = "";
                // Applying runs after the row is saved and uses the code in the text box, which is
                // why the generated code must be written back first. An exception is turned into a
                // message with the warning mark, so a failure here does not undo or block the
                // save.
                try { applyMsg = PromotionApply.Apply(txtPromoCode.Text, _syncService); }
                catch (Exception aex) { applyMsg = "⚠ " + aex.Message; }
                // التحذيرات تُعرض فى نافذة، وكذلك الرسالة عند الإغلاق بعد الحفظ
                if (applyMsg.Contains("⚠") || (applyMsg.Length > 0 && closeAfterSave))
                    msgs.Show(applyMsg);

                // The status bar shows the apply message when there is one and the plain saved
                // text otherwise.
                UpdateStatus(applyMsg.Length > 0 ? applyMsg : (_language == 0 ? "تم الحفظ بنجاح ✓" : "Saved ✓"), true);

                if (closeAfterSave)
                    ClosePage();
                else
                {
                    // The edit flag is cleared before ClearForm, because GenerateCode inside it
                    // previews a new code only when not in edit mode.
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

        // تحويل قيمة خام من SQL إلى int آمن (للحقول المخزنة كأرقام)
        private static int CleanInt(string? val)
        {
            // Turns the text from IdOrNull back into a number for the sync snapshot. For example,
            // "NULL" or an empty value gives 0, "7" gives 7, and any text that cannot be parsed
            // after removing N' and quotes also gives 0.
            if (string.IsNullOrEmpty(val) || val == "NULL") return 0;
            return int.TryParse(val.Replace("N'", "").Replace("'", "").Trim(), out int v) ? v : 0;
        }

        // تنظيف النصوص الخام من علامات SQL
        private static string CleanStr(string? val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return "";
            return val.Replace("N'", "").Replace("'", "").Trim();
        }

        /// <summary>
        /// Builds the record sent to the sync service from the current controls. Ids are numbers
        /// with 0 for none, salaries are decimals parsed in the current culture with 0 on failure,
        /// and dates are yyyy-MM-dd strings or empty.
        /// </summary>
        private object BuildSyncData(string dp)
        {
            return new
            {
                promo_code = txtPromoCode.Text,
                emp_id = _selectedEmpId,
                promo_date = dpPromoDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
                old_job_title_id = CleanInt(IdOrNull(cmbOldJobTitle)),
                new_job_title_id = CleanInt(IdOrNull(cmbNewJobTitle)),
                old_job_grade_id = CleanInt(IdOrNull(cmbOldGrade)),
                new_job_grade_id = CleanInt(IdOrNull(cmbNewGrade)),
                old_dept_id = CleanInt(IdOrNull(cmbOldDept)),
                new_dept_id = CleanInt(IdOrNull(cmbNewDept)),
                old_salary = decimal.TryParse(txtOldSalary.Text, out var os) ? os : 0m,
                new_salary = decimal.TryParse(txtNewSalary.Text, out var ns) ? ns : 0m,
                old_project_code = ComboText(cmbOldProject),
                new_project_code = ComboText(cmbNewProject),
                old_ticket_status = ComboText(cmbOldTicket),
                new_ticket_status = ComboText(cmbNewTicket),
                old_family_status = ComboText(cmbOldFamily),
                new_family_status = ComboText(cmbNewFamily),
                reason = txtReason.Text,
                approval_date = dpApprovalDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
                document_path = dp,
                notes = txtNotes.Text
            };
        }

        /// <summary>
        /// Values are written into the SQL text directly: ids are unquoted numbers or NULL,
        /// project, ticket and family values are N'' literals or NULL, and free text goes through
        /// Safe. The user code fills approved_by, created_by and Iding, and pc_nm stores the
        /// machine name.
        /// </summary>
        private string BuildInsertSql(string dp)
        {
            return $@"INSERT INTO promotions (
            promo_code, emp_id, promo_date, old_job_title_id, new_job_title_id, old_job_grade_id, new_job_grade_id,
            old_dept_id, new_dept_id, old_salary, new_salary,
            old_project_code, new_project_code, old_ticket_status, new_ticket_status, old_family_status, new_family_status,
            reason, approved_by, approval_date,
            document_path, notes, company_id, created_by, created_date, Iding, pc_nm
        ) VALUES (
            @code, '{Safe(_selectedEmpId)}', {DateSql(dpPromoDate.SelectedDate)},
            {IdOrNull(cmbOldJobTitle)}, {IdOrNull(cmbNewJobTitle)}, {IdOrNull(cmbOldGrade)}, {IdOrNull(cmbNewGrade)},
            {IdOrNull(cmbOldDept)}, {IdOrNull(cmbNewDept)}, {ToDec(txtOldSalary.Text)}, {ToDec(txtNewSalary.Text)},
            {TextOrNull(cmbOldProject)}, {TextOrNull(cmbNewProject)}, {TextOrNull(cmbOldTicket)}, {TextOrNull(cmbNewTicket)}, {TextOrNull(cmbOldFamily)}, {TextOrNull(cmbNewFamily)},
            N'{Safe(txtReason.Text)}', {App.UserCode}, {DateSql(dpApprovalDate.SelectedDate)},
            N'{Safe(dp)}', N'{Safe(txtNotes.Text)}', {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}'
        )";
        }

        private string BuildUpdateSql(string dp)
        {
            // The document path is always written, so an attachment removed in the form becomes an
            // empty path in the stored row.
            string docSql = $", document_path = N'{Safe(dp)}'";
            // Rewrites every editable column, found through the promo code in the text box, and
            // leaves the created_* columns as they are. The text box is not editable in the
            // update, so the WHERE clause matches the loaded record.
            return $@"UPDATE promotions SET 
                emp_id='{Safe(_selectedEmpId)}', promo_date={DateSql(dpPromoDate.SelectedDate)},
                old_job_title_id={IdOrNull(cmbOldJobTitle)}, new_job_title_id={IdOrNull(cmbNewJobTitle)},
                old_job_grade_id={IdOrNull(cmbOldGrade)}, new_job_grade_id={IdOrNull(cmbNewGrade)},
                old_dept_id={IdOrNull(cmbOldDept)}, new_dept_id={IdOrNull(cmbNewDept)},
                old_salary={ToDec(txtOldSalary.Text)}, new_salary={ToDec(txtNewSalary.Text)},
                old_project_code={TextOrNull(cmbOldProject)}, new_project_code={TextOrNull(cmbNewProject)},
                old_ticket_status={TextOrNull(cmbOldTicket)}, new_ticket_status={TextOrNull(cmbNewTicket)},
                old_family_status={TextOrNull(cmbOldFamily)}, new_family_status={TextOrNull(cmbNewFamily)},
                reason=N'{Safe(txtReason.Text)}', approval_date={DateSql(dpApprovalDate.SelectedDate)},
                notes=N'{Safe(txtNotes.Text)}' {docSql}
                WHERE promo_code='{Safe(txtPromoCode.Text)}' ";
        }

        // تنظيف النموذج
        private void ClearForm()
        {
            // Resets every input, the attachment and the summary, and then previews a fresh code.
            // SetEmployee("") also puts back the placeholder text for the employee.
            SetEmployee("");
            dpPromoDate.SelectedDate = DateTime.Today;
            dpApprovalDate.SelectedDate = null;
            cmbOldJobTitle.SelectedIndex = -1;
            cmbNewJobTitle.SelectedIndex = -1;
            cmbOldGrade.SelectedIndex = -1;
            cmbNewGrade.SelectedIndex = -1;
            cmbOldDept.SelectedIndex = -1;
            cmbNewDept.SelectedIndex = -1;
            cmbOldProject.SelectedIndex = -1;
            cmbNewProject.SelectedIndex = -1;
            cmbOldTicket.SelectedIndex = -1;
            cmbNewTicket.SelectedIndex = -1;
            cmbOldFamily.SelectedIndex = -1;
            cmbNewFamily.SelectedIndex = -1;
            txtOldSalary.Text = "";
            txtNewSalary.Text = "";
            txtReason.Text = "";
            txtNotes.Text = "";
            _documentPath = null;
            txtAttachName.Text = "";
            btnRemoveAttach.Visibility = Visibility.Collapsed;
            btnOpenAttach.Visibility = Visibility.Collapsed;
            txtSummaryEmpName.Text = "—";
            txtSummaryDate.Text = "—";
            txtSummarySalaryDiff.Text = "—";
            // The preselected employee is chosen again after the reset, which also pre-fills that
            // employee's current values.
            GenerateCode();
            if (!string.IsNullOrEmpty(_preselectedEmpCode))
                SetEmployee(_preselectedEmpCode);
        }

        #region Helpers

        /// <summary>
        /// A null input is turned into an empty string before being passed to
        /// DatabaseHelper.SafeString.
        /// </summary>
        private string Safe(string t) => DatabaseHelper.SafeString(t ?? "");

        /// <summary>
        /// Gives a quoted invariant-culture yyyy-MM-dd literal, or the bare keyword NULL when no
        /// date is chosen.
        /// </summary>
        private string DateSql(DateTime? d) => d.HasValue ? $"'{d.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'" : "NULL";

        private string ToDec(string t)
        {
            // Parses in the current culture and writes in the invariant culture, so the SQL always
            // uses '.' as the decimal separator. Text that cannot be parsed, including an empty
            // box, becomes "0".
            return decimal.TryParse(t, out var v) ? v.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
        }

        /// <summary>
        /// Writes the selected value unquoted, so it is used in SQL as a number literal, or as NULL
        /// when nothing is selected.
        /// </summary>
        private string IdOrNull(ComboBox c) => c.SelectedValue != null ? c.SelectedValue.ToString() : "NULL";

        /// <summary>
        /// Returns the selected value as text, or an empty string when there is no selection.
        /// TextOrNull and the sync snapshot use this.
        /// </summary>
        private static string ComboText(ComboBox c) => c.SelectedValue?.ToString() ?? "";

        /// <summary>
        /// Non-empty text becomes a Unicode N'...' literal; an empty selection becomes SQL NULL.
        /// </summary>
        private string TextOrNull(ComboBox c)
        {
            string value = ComboText(c);
            return value.Length > 0 ? "N'" + Safe(value) + "'" : "NULL";
        }

        private static string? TextOrDefault(object? v)
        {
            // Treats null, DBNull and empty text alike and returns null, which clears the combo
            // selection.
            string value = v != null && v != DBNull.Value ? v.ToString() ?? "" : "";
            return value.Length > 0 ? value : null;
        }

        #endregion

        #region Summary & Diff

        private void CalculateDiff()
        {
            // Empty or unparseable salaries count as 0. For example, an old salary of 5000 and a
            // new one of 5500 show "+500", while an old salary of 6000 and a new one of 5500 show
            // "-500". The N0 format rounds to whole units and adds group separators.
            decimal oldSalary = decimal.TryParse(txtOldSalary.Text, out var o) ? o : 0;
            decimal newSalary = decimal.TryParse(txtNewSalary.Text, out var n) ? n : 0;
            decimal salaryDiff = newSalary - oldSalary;

            // A positive difference gets an explicit plus sign because the N0 format adds only the
            // minus sign.
            if (salaryDiff > 0)
            {
                txtSummarySalaryDiff.Text = $"+{salaryDiff:N0}";
                txtSummarySalaryDiff.Foreground = ToBrush("#059669");
            }
            else if (salaryDiff < 0)
            {
                txtSummarySalaryDiff.Text = salaryDiff.ToString("N0");
                txtSummarySalaryDiff.Foreground = ToBrush("#EF4444");
            }
            else
                txtSummarySalaryDiff.Text = "—";
        }

        private void UpdateSummary()
        {
            // The employee text is copied only when an employee is chosen, so the placeholder text
            // never shows up as a name in the summary.
            txtSummaryEmpName.Text = string.IsNullOrEmpty(_selectedEmpId) ? "—" : txtEmployee.Text;
            txtSummaryDate.Text = dpPromoDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "—";
        }

        #endregion

        #region Employee Picker

        private void SetEmployee(string? code)
        {
            // Null and empty both mean "no employee". The text shown is the placeholder, the name
            // from _empNames, or the raw code when no name is known.
            _selectedEmpId = code ?? "";
            if (string.IsNullOrEmpty(_selectedEmpId))
                txtEmployee.Text = _language == 0 ? "— اختر الموظف —" : "— Select employee —";
            else if (_empNames.TryGetValue(_selectedEmpId, out var n) && !string.IsNullOrEmpty(n)) txtEmployee.Text = n;
            else txtEmployee.Text = _selectedEmpId;
            UpdateSummary();
            // Current data is pre-filled only for new records, so an edit keeps the old values
            // that were stored.
            if (!string.IsNullOrEmpty(_selectedEmpId) && !_isEditMode)
                LoadCurrentEmployeeData(_selectedEmpId);
        }

        /// <summary>
        /// Opens the popup and then the search list inside it; the selection is handled in
        /// searchEmployee_ItemSelected.
        /// </summary>
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        /// <summary>
        /// The chosen code goes through SetEmployee, which updates the display, the summary and,
        /// for new records, the "before" values, and then the popup closes.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            SetEmployee(e.Code);
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        #endregion

        #region Events

        private async void BtnOpenAttach_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // When no path is set, the user is told and nothing is opened.
                if (string.IsNullOrEmpty(_documentPath))
                {
                    msgs.Show(_language == 0 ? "لا يوجد مرفق" : "No attachment found");
                    return;
                }

                // A path that exists on this machine is opened directly with the program the shell
                // links to it.
                if (File.Exists(_documentPath))
                {
                    Process.Start(new ProcessStartInfo { FileName = _documentPath, UseShellExecute = true });
                    return;
                }

                // Otherwise the path is treated as a stored server path. FileCacheService provides
                // a temporary decrypted local copy, which is then opened the same way. Any error
                // goes to the status bar because this is an async void handler.
                var cacheService = new FileCacheService();
                var localPath = await cacheService.GetTempDecryptedPathAsync(_documentPath);
                Process.Start(new ProcessStartInfo { FileName = localPath, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        private void Salary_TextChanged(object s, TextChangedEventArgs e) => CalculateDiff();

        private async void BtnAttach_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Uploads under the "promotion" category with the current promo code as the key.
                // When the box holds null, an empty key is passed.
                var result = await FileUploadHelper.PickAndUploadAsync(
                    FileUploadHelper.DocumentsFilter(),
                    FileUploadHelper.PickerTitle("اختر مرفق الترقية", "Select Promotion Attachment"),
                    "promotion", txtPromoCode.Text?.Trim() ?? "");

                // A cancelled or failed upload leaves the earlier attachment as it was.
                if (result.Cancelled || !result.Success)
                    return;

                _documentPath = result.ServerPath;
                txtAttachName.Text = "✅ " + result.OriginalFileName;
                btnRemoveAttach.Visibility = Visibility.Visible;
                btnOpenAttach.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        private void BtnRemoveAttach_Click(object s, RoutedEventArgs e)
        {
            // Only the in-memory path is cleared; the stored record changes only when the form is
            // saved.
            _documentPath = null;
            txtAttachName.Text = "";
            btnRemoveAttach.Visibility = Visibility.Collapsed;
            btnOpenAttach.Visibility = Visibility.Collapsed;
        }

        // ═══════════════════════════════════════════════════════════════════
        // ═══ خيار شركة: تطبيق الترقيات تلقائياً على ملف الموظف ═══
        // مفتاح `promotion_apply_to_file`؛ هنا فقط واجهة الخيار.
        // ═══════════════════════════════════════════════════════════════════
#pragma warning disable CS0618, CS0612
        private bool _applyToggleInit;

        private void InitApplyToggle()
        {
            // The flag makes the setup run once, even when Loaded fires again.
            if (_applyToggleInit) return;
            _applyToggleInit = true;
            chkApplyToFile.Content = _language == 0
                ? "تطبيق الترقية على ملف الموظف تلقائياً (للشركة)"
                : "Apply promotions to the employee file automatically (company)";
            // The checkbox shows the current company setting and is visible only when
            // PermissionGate.IsAdmin is true.
            chkApplyToFile.IsChecked = PromotionApply.Enabled;
            // الخيار للمسؤول فقط
            chkApplyToFile.Visibility = PermissionGate.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ChkApplyToFile_Click(object s, RoutedEventArgs e)
        {
            // Enabling stores "1" and disabling passes null for the company key. When the write
            // fails, the checkbox is set back and the error is shown, so the box matches the
            // stored setting.
            bool on = chkApplyToFile.IsChecked == true;
            if (!GridColumnLayout.SetCompany("promotion_apply_to_file", on ? "1" : null, _syncService, out string err))
            {
                chkApplyToFile.IsChecked = !on;   // أعد الحالة إذا فشل الحفظ
                UpdateStatus(err, false);
                return;
            }
            if (!on)
            {
                UpdateStatus(_language == 0
                    ? "أُوقف تطبيق الترقية على ملف الموظف"
                    : "Applying promotions to the file is off", true);
                return;
            }

            // هل توجد ترقيات سارية لم تُطبَّق؟
            int pending = PromotionApply.CountPending();
            // When turning the setting on with unapplied promotions, the user chooses between
            // applying them now through RunDue and marking them as already applied through
            // StampAllPending. With no pending promotions, neither call is made.
            if (pending > 0)
            {
                bool now = msk_ask.Show(_language == 0
                    ? $"توجد {pending} ترقية سارية لم تُطبَّق على ملفات الموظفين.\n\n" +
                      "نعم = تطبيقها الآن بالترتيب الزمنى (المسمى والدرجة والقسم والراتب والمشروع).\n" +
                      "لا = اعتبارها مطبَّقة كما هى، وتُطبَّق الترقيات الجديدة فقط."
                    : $"{pending} effective promotion(s) have not been applied to the employee files.\n\n" +
                      "Yes = apply them now in date order (title, grade, department, salary, project).\n" +
                      "No = treat them as applied; only new promotions will be applied.");

                if (now)
                {
                    string msg = PromotionApply.RunDue(_syncService);
                    if (msg.Length > 0) msgs.Show(msg);
                }
                else
                {
                    PromotionApply.StampAllPending(_syncService);
                }
            }
            UpdateStatus(_language == 0
                ? "✅ تُطبَّق الترقيات على ملف الموظف"
                : "✅ Promotions are applied to the employee file", true);
        }
#pragma warning restore CS0618, CS0612

        /// <summary>
        /// Both save buttons share SavePromotion and differ only in whether the page closes
        /// afterwards.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e) => SavePromotion(true);
        private void BtnSaveNew_Click(object s, RoutedEventArgs e) => SavePromotion(false);
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        private void BtnCancel_Click(object s, RoutedEventArgs e) => ClosePage();
        private void BtnClose_Click(object s, RoutedEventArgs e) => ClosePage();
        /// <summary>
        /// Minimize only collapses this control; its state stays in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the language and mode, and it is owned by the hosting window so
            // that ShowDialog blocks it.
            var dlg = new PromotionHelpWindow(_language, _isEditMode)
            {
                Owner = Window.GetWindow(this)
            };
            dlg.ShowDialog();
        }
        private void ClosePage()
        {
            // Closing depends on the host: the main desktop window closes its current page, any
            // other window closes itself, and a plain content host drops this control.
            var window = Window.GetWindow(this);
            if (window is desktop main) main.CloseCurrentPage();
            else if (window != null) window.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failure in the toast is ignored so that the status text and indicator below are
            // still updated.
            try { Helpers.Toast.Status(this, msg, ok); }
            catch { }

            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            // Sets the page background and replaces the shared brush resources that the page's
            // XAML reads by key, and then passes the theme to the employee search control.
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

        private SolidColorBrush ToBrush(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        #endregion

        #region Language

        private void ApplyLanguage()
        {
            // Language 0 switches the whole control to right-to-left. The employee text is
            // overwritten only when no employee is chosen, so a name already shown stays in place.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = _isEditMode ? "تعديل الترقية" : "إضافة ترقية جديدة";
                txtPageSubtitle.Text = "أدخل بيانات الترقية";

                lblSectionBasic.Text = "بيانات الترقية";
                lblSectionChanges.Text = "التغييرات (قبل ← بعد)";
                lblSectionNotes.Text = "السبب والملاحظات";

                lblEmployee.Text = "الموظف";
                if (string.IsNullOrEmpty(_selectedEmpId))
                    txtEmployee.Text = "— اختر الموظف —";
                lblPromoCode.Text = "كود الترقية";
                lblPromoDate.Text = "تاريخ الترقية";
                lblApprovalDate.Text = "تاريخ الاعتماد";

                lblOldTitle.Text = "⬅ قبل الترقية";
                lblNewTitle.Text = "➡ بعد الترقية";
                lblOldJobTitle.Text = "المسمى الوظيفي"; lblNewJobTitle.Text = "المسمى الوظيفي";
                lblOldGrade.Text = "الدرجة الوظيفية"; lblNewGrade.Text = "الدرجة الوظيفية";
                lblOldDept.Text = "القسم"; lblNewDept.Text = "القسم";
                lblOldSalary.Text = "الراتب"; lblNewSalary.Text = "الراتب";
                lblOldProject.Text = "المشروع"; lblNewProject.Text = "المشروع";
                lblOldTicket.Text = "استحقاق التذاكر"; lblNewTicket.Text = "استحقاق التذاكر";
                lblOldFamily.Text = "الوضع العائلي"; lblNewFamily.Text = "الوضع العائلي";
                txtPayrollNote.Text = "ℹ الترقية سجل توثيقي ولا تغيّر راتب الموظف ولا بياناته. لتعديل الراتب الذي يدخل المسير استخدم شاشة «زيادات الرواتب» ثم «تطبيق»، أما البدلات (السكن، المواصلات وغيرها) فتُعدَّل من شاشتي «رواتب الموظفين» و«البدلات».";
                lblReason.Text = "سبب الترقية";
                lblNotes.Text = "ملاحظات";

                txtAttachBtn.Text = "إرفاق قرار";

                lblSummaryTitle.Text = "ملخص الترقية";
                lblSummaryEmp.Text = "الموظف";
                lblSummaryDate.Text = "التاريخ";
                lblSummarySalaryDiff.Text = "فرق الراتب";

                txtSaveBtn.Text = "حفظ";
                txtSaveNewBtn.Text = "حفظ وجديد";
                txtClearBtn.Text = "مسح";
                txtCancelBtn.Text = "إلغاء";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = _isEditMode ? "Edit Promotion" : "Add New Promotion";
                txtPageSubtitle.Text = "Enter promotion details";

                lblSectionBasic.Text = "Promotion Info";
                lblSectionChanges.Text = "Changes (Before → After)";
                lblSectionNotes.Text = "Reason & Notes";

                lblEmployee.Text = "Employee";
                if (string.IsNullOrEmpty(_selectedEmpId))
                    txtEmployee.Text = "— Select employee —";
                lblPromoCode.Text = "Promo Code";
                lblPromoDate.Text = "Promotion Date";
                lblApprovalDate.Text = "Approval Date";

                lblOldTitle.Text = "⬅ Before";
                lblNewTitle.Text = "➡ After";
                lblOldJobTitle.Text = "Job Title"; lblNewJobTitle.Text = "Job Title";
                lblOldGrade.Text = "Grade"; lblNewGrade.Text = "Grade";
                lblOldDept.Text = "Department"; lblNewDept.Text = "Department";
                lblOldSalary.Text = "Salary"; lblNewSalary.Text = "Salary";
                lblOldProject.Text = "Project"; lblNewProject.Text = "Project";
                lblOldTicket.Text = "Ticket Entitlement"; lblNewTicket.Text = "Ticket Entitlement";
                lblOldFamily.Text = "Family Status"; lblNewFamily.Text = "Family Status";
                txtPayrollNote.Text = "ℹ A promotion is a record only and does not change the employee's salary or data. To change the salary used in payroll, use «Salary Increments» then «Apply»; allowances (housing, transport, etc.) are changed from the «Employee Salaries» and «Allowances» screens.";
                lblReason.Text = "Reason";
                lblNotes.Text = "Notes";

                txtAttachBtn.Text = "Attach Decision";

                lblSummaryTitle.Text = "Promotion Summary";
                lblSummaryEmp.Text = "Employee";
                lblSummaryDate.Text = "Date";
                lblSummarySalaryDiff.Text = "Salary Difference";

                txtSaveBtn.Text = "Save";
                txtSaveNewBtn.Text = "Save & New";
                txtClearBtn.Text = "Clear";
                txtCancelBtn.Text = "Cancel";
                txtStatus.Text = "Ready";
            }
        }
        #endregion
        /// <summary>
        /// Item type for every combo on the page. Id holds the stored code and Name the display
        /// text, and ToString returns Name so that a combo without a template shows the name.
        /// </summary>
        public class LookupItem
        {
            public string Id { get; set; }
            public string Name { get; set; } = "";
            public override string ToString() => Name ?? "";
        }
    }
}
