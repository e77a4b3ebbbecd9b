/*
 * Adds or edits one row of the transfers table for an employee. The constructor checks add or edit
 * permission and fills the lookups. It then either loads an existing row by transfer code or
 * pre-selects an employee. Picking an employee in the search popup calls SetEmployee, which in add
 * mode fills the "before" department, branch, manager and project from the employee's current
 * data. Saving validates the form, writes SQL built from the controls, reports the change to
 * SyncService when one exists, then calls TransferApplyService.ApplyOne and either closes the page
 * or resets it for another entry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Data;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee3
{
    public partial class AddTransferPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// 0 picks the Arabic texts and Arabic name columns; any other value picks English, because
        /// every check is written as _language == 0.
        /// </summary>
        int _language;
        /// <summary>
        /// _isEditMode is set only when a non-empty editId is passed in. SaveTransfer sets it back
        /// to false after "save and new", so the next save inserts a new row.
        /// </summary>
        bool _isDarkMode, _isEditMode;
        /// <summary>
        /// _editId holds the transfer_code of the row being edited, used in the UPDATE WHERE clause
        /// and for ApplyOne. _preselectedEmpId is applied again after every ClearForm.
        /// </summary>
        string _editId, _preselectedEmpId;
        /// <summary>
        /// Holds the emp_code of the chosen employee; an empty string means none is chosen, and
        /// ValidateData refuses to save in that case.
        /// </summary>
        string _selectedEmpId = "";
        /// <summary>
        /// Filled by LoadComboBoxes and read by SetEmployee, which shows the raw code when the code
        /// is missing here or maps to an empty name.
        /// </summary>
        readonly Dictionary<string, string> _empNames = new Dictionary<string, string>(); // كود ← اسم
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws. Save then skips sync
        /// tracking but still passes null to ApplyOne.
        /// </summary>
        Services.SyncService _syncService;

        public AddTransferPage(string editId = null, string empId = null)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editId = editId; _preselectedEmpId = empId;
            if (!string.IsNullOrEmpty(_editId)) _isEditMode = true;

            // ⑦ حماية الصلاحيات: التعديل يتطلب صلاحية "تعديل"، والإضافة تتطلب صلاحية "إضافة".
            if (!(_isEditMode ? Services.PermissionGate.CanEdit("employees")
                              : Services.PermissionGate.CanAdd("employees")))
            {
                // The constructor returns right after this, so no lookups, theme or data are
                // loaded for a denied user.
                Services.PermissionGate.DenyAndClose(this);
                return;
            }

            // Any failure while creating the sync service is swallowed, and the page works without
            // sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Language is applied before LoadComboBoxes because the search control receives
            // _language there.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Must run before LoadTransfer and SetEmployee: they select combo items by
            // SelectedValue and read names from _empNames, and both only work once the item
            // sources are filled.
            LoadComboBoxes();
            // In edit mode this does nothing; LoadTransfer later puts the stored code into the
            // text box.
            GenerateCode();

            // These defaults apply in both modes; LoadTransfer overrides them with the stored
            // type, status and date.
            cmbTransferType.SelectedIndex = 0;
            cmbStatus.SelectedIndex = 0;
            dpTransferDate.SelectedDate = DateTime.Today;

            // In edit mode the empId argument is ignored, and the employee comes from the stored
            // row.
            if (_isEditMode) LoadTransfer();
            else if (!string.IsNullOrEmpty(_preselectedEmpId)) SetEmployee(_preselectedEmpId);

            // ⑩ تطبيق الصلاحيات على الأزرار بعد التحميل.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        /// <summary>
        /// Shows a preview of the next code in add mode only. Example: if the largest existing
        /// numeric suffix is TRF-00041, SUBSTRING from position 5 gives "00041", which casts to 41;
        /// adding 1 gives 42, shown as TRF-00042. Suffixes that do not cast become NULL, which MAX
        /// ignores. With no matching rows, ISNULL gives 0 + 1, so TRF-00001.
        /// </summary>
        void GenerateCode()
        {
            if (!_isEditMode)
            {
                try
                {
                    int n = DatabaseHelper.ExecuteScalar<int>(@"
                        SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(transfer_code, 5, 50) AS INT)), 0) + 1
                        FROM transfers
                        WHERE transfer_code LIKE 'TRF-%'");
                    // D5 pads to five digits; values above 99999 print with more digits and are
                    // not cut.
                    txtTransferCode.Text = $"TRF-{n:D5}";
                }
                catch { txtTransferCode.Text = "TRF-00001"; }
            }
        }

        /// <summary>
        /// Any exception here is swallowed, so a failed lookup leaves the combos partly or fully
        /// empty instead of stopping the page.
        /// </summary>
        void LoadComboBoxes()
        {
            try
            {
                // The name column follows the UI language, and the list is sorted by that same
                // column.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var employees = LoadLookup("SELECT emp_code as Id, " + nameCol + " as Name FROM employees WHERE is_active=1 ORDER BY " + nameCol);

                // ✅ كمبوبوكس البحث عن الموظف: القيمة المخزّنة هي emp_code، والعرض هو اسم الموظف.
                searchEmployee.Language = _language;
                // The search list is cleared and rebuilt, so calling this again does not duplicate
                // entries.
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                foreach (var e in employees)
                {
                    // Each element is a LookupOption built by LoadLookup; dynamic reads its Id and
                    // Name, and nulls become empty strings.
                    string code = ((dynamic)e).Id?.ToString() ?? "";
                    string nm = ((dynamic)e).Name?.ToString() ?? "";
                    // A duplicate emp_code overwrites the earlier name in the dictionary, while
                    // AddItem still adds both entries to the search list.
                    _empNames[code] = nm;
                    searchEmployee.AddItem(nm, code);
                }

                // Each manager combo gets its own copy of the list, so the old and new selections
                // are held apart. Manager Id is emp_code, matching manager_id values stored as
                // text.
                cmbOldManager.ItemsSource = new List<object>(employees); cmbOldManager.DisplayMemberPath = "Name"; cmbOldManager.SelectedValuePath = "Id";
                cmbNewManager.ItemsSource = new List<object>(employees); cmbNewManager.DisplayMemberPath = "Name"; cmbNewManager.SelectedValuePath = "Id";

                // The department query uses its own name columns, aname and ename, chosen by
                // language in the same way.
                string deptCol = _language == 0 ? "aname" : "ename";
                var depts = LoadLookup("SELECT code, " + deptCol + " as Name FROM departments ORDER BY " + deptCol);
                // The department code becomes Id through LoadLookup's first column, even though
                // the column is not aliased.
                cmbOldDept.ItemsSource = depts; cmbOldDept.DisplayMemberPath = "Name"; cmbOldDept.SelectedValuePath = "Id";
                cmbNewDept.ItemsSource = new List<object>(depts); cmbNewDept.DisplayMemberPath = "Name"; cmbNewDept.SelectedValuePath = "Id";

                // The project name falls back in steps: the language column when it is non-empty,
                // else aname, else the code. Deleted projects, where ISNULL(is_deleted, 0) is not
                // 0, are left out.
                var projects = LoadLookup(@"SELECT code, ISNULL(NULLIF(" + deptCol + @",''), ISNULL(aname, code)) as Name FROM projects WHERE ISNULL(is_deleted, 0) = 0 ORDER BY Name");
                cmbOldProject.ItemsSource = projects;
                // The new-project combo gets a copy of the list so it does not share one list
                // object with the old-project combo.
                cmbNewProject.ItemsSource = new List<object>(projects);
            }
            catch { }
        }

        /// <summary>
        /// Maps every result row to a LookupOption, with column 0 as Id and column 1 as Name, both
        /// as strings. A query failure returns whatever was collected, which is usually an empty
        /// list.
        /// </summary>
        List<object> LoadLookup(string sql)
        {
            var list = new List<object>();
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow row in dt.Rows)
                    list.Add(new LookupOption { Id = row[0]?.ToString() ?? "", Name = row[1]?.ToString() ?? "" });
            }
            catch { }
            return list;
        }

        void LoadTransfer()
        {
            try
            {
                // The lookup is by transfer_code, not by the numeric Id; _editId is escaped
                // through Safe.
                var dt = DatabaseHelper.ExecuteQuery("SELECT * FROM transfers WHERE transfer_code=N'" + Safe(_editId) + "'");
                // A missing row closes the page instead of showing an empty edit form.
                if (dt.Rows.Count == 0) { ClosePage(); return; }
                DataRow row = dt.Rows[0];

                txtTransferCode.Text = row["transfer_code"]?.ToString();
                // _isEditMode is already true here, so SetEmployee only shows the name and does
                // not overwrite the stored "before" values with the employee's current data.
                if (row["emp_id"] != DBNull.Value) SetEmployee(row["emp_id"]?.ToString() ?? "");
                if (row["transfer_date"] != DBNull.Value) dpTransferDate.SelectedDate = Convert.ToDateTime(row["transfer_date"]);
                if (row["effective_date"] != DBNull.Value) dpEffectiveDate.SelectedDate = Convert.ToDateTime(row["effective_date"]);
                if (row["approval_date"] != DBNull.Value) dpApprovalDate.SelectedDate = Convert.ToDateTime(row["approval_date"]);

                string transferTypeVal = row["transfer_type"]?.ToString() ?? "";
                // ✅ لا يظهر كـ "داخلي" خطأً للسجلات الأولية: إذا كان النوع Initial أضفه للقائمة.
                if (transferTypeVal == "Initial")
                {
                    // "Initial" is not among the fixed type items, so a matching item is added
                    // only for such a row. The combo is disabled so the type cannot be changed,
                    // and saving writes the Initial tag back unchanged.
                    cmbTransferType.Items.Add(new ComboBoxItem
                    {
                        Content = _language == 0 ? "تعيين أولي" : "Initial",
                        Tag = "Initial"
                    });
                    cmbTransferType.IsEnabled = false; // لا يُعدَّل من هنا
                }
                // SetComboByTag leaves the selection from the constructor (index 0) in place when
                // no item has the stored tag.
                SetComboByTag(cmbTransferType, transferTypeVal);
                // A null status is treated as Pending.
                SetComboByTag(cmbStatus, row["status"]?.ToString() ?? "Pending");

                // SelectedValue is matched against the string Ids from LoadLookup; a stored id
                // that is not in the list leaves the combo with no selection.
                if (row["old_dept_id"] != DBNull.Value) cmbOldDept.SelectedValue = row["old_dept_id"]?.ToString();
                if (row["new_dept_id"] != DBNull.Value) cmbNewDept.SelectedValue = row["new_dept_id"]?.ToString();
                if (row["old_branch_id"] != DBNull.Value) cmbOldBranch.SelectedValue = row["old_branch_id"]?.ToString();
                if (row["new_branch_id"] != DBNull.Value) cmbNewBranch.SelectedValue = row["new_branch_id"]?.ToString();
                if (row["old_manager_id"] != DBNull.Value) cmbOldManager.SelectedValue = row["old_manager_id"]?.ToString();
                if (row["new_manager_id"] != DBNull.Value) cmbNewManager.SelectedValue = row["new_manager_id"]?.ToString();
                // ✅ المشروع يُحدَّد بالكود — وإلا فلا يُعاد تحديده عند التعديل
                if (row["old_project_code"] != DBNull.Value) cmbOldProject.SelectedValue = row["old_project_code"]?.ToString();
                if (row["new_project_code"] != DBNull.Value) cmbNewProject.SelectedValue = row["new_project_code"]?.ToString();

                txtReason.Text = row["reason"]?.ToString();
                txtNotes.Text = row["notes"]?.ToString();
                txtPageTitle.Text = _language == 0 ? "تعديل النقل" : "Edit Transfer";
                // The summary is refreshed after the combos are set, so it shows the loaded type
                // and status.
                UpdateSummary();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Selects the first ComboBoxItem whose Tag text equals tag, and leaves the current
        /// selection untouched when none match.
        /// </summary>
        void SetComboByTag(ComboBox c, string tag)
        {
            foreach (ComboBoxItem item in c.Items)
                if (item.Tag?.ToString() == tag) { c.SelectedItem = item; return; }
        }

        /// <summary>
        /// Only the employee, the transfer type and the transfer date are required; the dates,
        /// departments, branches, managers and projects may be empty.
        /// </summary>
        bool ValidateData()
        {
            if (string.IsNullOrEmpty(_selectedEmpId)) { Msg("الرجاء اختيار الموظف", "Please select employee"); return false; }
            if (cmbTransferType.SelectedItem == null) { Msg("الرجاء اختيار نوع النقل", "Please select transfer type"); return false; }
            if (dpTransferDate.SelectedDate == null) { Msg("الرجاء تحديد تاريخ النقل", "Please select transfer date"); return false; }
            return true;
        }

        /// <summary>
        /// Picks the Arabic or English text by _language and shows it with Tools.msgs.Show.
        /// </summary>
        void Msg(string ar, string en) => Tools.msgs.Show(_language == 0 ? ar : en);

        void SaveTransfer(bool closeAfterSave)
        {
            // Nothing is written when validation fails; the helper has already shown the message.
            if (!ValidateData()) return;
            try
            {
                // Edit mode updates the row matching _editId; add mode inserts through
                // GenerateSequentialCode.
                if (_isEditMode)
                    DatabaseHelper.ExecuteNonQuery(BuildUpdateSql());
                else
                {
                    // The INSERT text is given together with the table, the column, the "TRF-"
                    // prefix and width 5. A non-empty returned code replaces the preview shown by
                    // GenerateCode, so the saved code can differ from the one first displayed.
                    string newCode = DatabaseHelper.GenerateSequentialCode("transfers", "transfer_code", "TRF-", 5, BuildInsertSql());
                    if (!string.IsNullOrEmpty(newCode)) txtTransferCode.Text = newCode;
                }

                // مزامنة للسيرفر
                if (_syncService != null)
                {
                    if (_isEditMode)
                    {
                        dynamic data = BuildSyncData();
                        // The same data object is passed as both arguments, and the id argument is
                        // 0.
                        _syncService.TrackUpdate("transfers", 0, data, data);
                    }
                    else
                    {
                        // The new row's id is read back as the largest Id in transfers after the
                        // insert.
                        int nid = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM transfers");
                        _syncService.TrackInsert("transfers", nid, BuildSyncData());
                    }
                }

                bool applied = false;
                // The code of the just-saved row is used: _editId in edit mode, otherwise the text
                // box that was updated after the insert. An exception from ApplyOne counts as "not
                // applied" and does not undo the save.
                try { applied = TransferApplyService.ApplyOne(_isEditMode ? _editId : txtTransferCode.Text, _syncService); } catch { }

                // The status message says whether ApplyOne reported that the employee's department
                // was updated.
                UpdateStatus(applied
                     ? (_language == 0 ? "تم الحفظ وتحديث قسم الموظف ✓" : "Saved — employee department updated ✓")
                     : (_language == 0 ? "تم الحفظ بنجاح ✓" : "Saved ✓"), true);
                // "Save and new" leaves edit mode before ClearForm, so GenerateCode makes a fresh
                // code and the next save inserts.
                if (closeAfterSave) ClosePage(); else { _isEditMode = false; _editId = null; ClearForm(); }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // تنظيف قيم الفهارس (للأرقام) — نفس أسلوب TerminationPage
        static int CleanInt(string val)
        {
            // Accepts the raw values from IdOrNull. Examples: "NULL" or "" gives 0; "12" gives 12;
            // "N'7'" becomes "7" after the quotes are stripped, giving 7; text that is not numeric
            // gives 0.
            if (string.IsNullOrEmpty(val) || val == "NULL") return 0;
            return int.TryParse(val.Replace("N'", "").Replace("'", "").Trim(), out int v) ? v : 0;
        }
        // تنظيف قيم النصوص (للكودات)
        static string CleanStr(string val) =>
            string.IsNullOrEmpty(val) || val == "NULL" ? "" : val.Replace("N'", "").Replace("'", "").Trim();

        /// <summary>
        /// Builds the payload sent to the sync service. Dates are yyyy-MM-dd or empty; department
        /// and branch ids become ints through CleanInt, so a missing id is 0. Manager and project
        /// values stay as text, with empty meaning none.
        /// </summary>
        dynamic BuildSyncData() => new
        {
            code = _isEditMode ? _editId : txtTransferCode.Text,
            empId = _selectedEmpId,
            transferDate = dpTransferDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
            effectiveDate = dpEffectiveDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
            oldDepId = CleanInt(IdOrNull(cmbOldDept)),
            newDepId = CleanInt(IdOrNull(cmbNewDept)),
            oldBrId = CleanInt(IdOrNull(cmbOldBranch)),
            newBrId = CleanInt(IdOrNull(cmbNewBranch)),
            oldMgrId = cmbOldManager.SelectedValue?.ToString() ?? "",
            newMgrId = cmbNewManager.SelectedValue?.ToString() ?? "",
            oldProject = cmbOldProject.SelectedValue?.ToString() ?? "",
            newProject = cmbNewProject.SelectedValue?.ToString() ?? "",
            transferType = GetTag(cmbTransferType),
            reason = txtReason.Text,
            approvalDate = dpApprovalDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
            status = GetTag(cmbStatus),
            notes = txtNotes.Text
        };

        /// <summary>بناء INSERT للنقل</summary>
        string BuildInsertSql()
        {
            // Department and branch ids are written unquoted through IdOrNull, while manager and
            // project codes are written as N'...' through NIdOrNull. approved_by, created_by and
            // Iding all take App.UserCode, and pc_nm takes the machine name.
            return $@"INSERT INTO transfers (
            transfer_code, emp_id, transfer_date, effective_date, old_dept_id, new_dept_id,
            old_branch_id, new_branch_id, old_manager_id, new_manager_id, old_project_code, new_project_code, transfer_type,
            reason, approved_by, approval_date, status, notes,
            company_id, created_by, created_date, Iding, pc_nm
        ) VALUES (
            @code, N'{Safe(_selectedEmpId)}',
            {DateSql(dpTransferDate.SelectedDate)}, {DateSql(dpEffectiveDate.SelectedDate)},
            {IdOrNull(cmbOldDept)}, {IdOrNull(cmbNewDept)}, {IdOrNull(cmbOldBranch)}, {IdOrNull(cmbNewBranch)},
            {NIdOrNull(cmbOldManager)}, {NIdOrNull(cmbNewManager)}, {NIdOrNull(cmbOldProject)}, {NIdOrNull(cmbNewProject)}, N'{GetTag(cmbTransferType)}',
            N'{Safe(txtReason.Text)}', {App.UserCode}, {DateSql(dpApprovalDate.SelectedDate)},
            N'{GetTag(cmbStatus)}', N'{Safe(txtNotes.Text)}',
            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}'
        )";
        }

        /// <summary>بناء UPDATE للنقل</summary>
        string BuildUpdateSql()
        {
            // The UPDATE sets only the form fields plus Iding and pc_nm; transfer_code, company_id
            // and the created_* columns keep their stored values.
            return $@"UPDATE transfers SET
            emp_id=N'{Safe(_selectedEmpId)}', transfer_date={DateSql(dpTransferDate.SelectedDate)},
            effective_date={DateSql(dpEffectiveDate.SelectedDate)},
            old_dept_id={IdOrNull(cmbOldDept)}, new_dept_id={IdOrNull(cmbNewDept)},
            old_branch_id={IdOrNull(cmbOldBranch)}, new_branch_id={IdOrNull(cmbNewBranch)},
            old_manager_id={NIdOrNull(cmbOldManager)}, new_manager_id={NIdOrNull(cmbNewManager)},
            old_project_code={NIdOrNull(cmbOldProject)}, new_project_code={NIdOrNull(cmbNewProject)},
            transfer_type=N'{GetTag(cmbTransferType)}', reason=N'{Safe(txtReason.Text)}',
            approval_date={DateSql(dpApprovalDate.SelectedDate)}, status=N'{GetTag(cmbStatus)}',
            notes=N'{Safe(txtNotes.Text)}',
            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
            WHERE transfer_code=N'{Safe(_editId)}'";
        }

        /// <summary>
        /// Resets every input to the same defaults the constructor uses for a new entry, then makes
        /// a new code.
        /// </summary>
        void ClearForm()
        {
            // Passing "" shows the "select employee" prompt and skips the employee lookup.
            SetEmployee("");
            cmbTransferType.SelectedIndex = 0; cmbStatus.SelectedIndex = 0;
            dpTransferDate.SelectedDate = DateTime.Today; dpEffectiveDate.SelectedDate = null; dpApprovalDate.SelectedDate = null;
            cmbOldDept.SelectedIndex = -1; cmbNewDept.SelectedIndex = -1;
            cmbOldBranch.SelectedIndex = -1; cmbNewBranch.SelectedIndex = -1;
            cmbOldManager.SelectedIndex = -1; cmbNewManager.SelectedIndex = -1;
            cmbOldProject.SelectedIndex = -1; cmbNewProject.SelectedIndex = -1;
            txtReason.Text = ""; txtNotes.Text = "";
            txtSummaryEmpName.Text = "—"; txtSummaryType.Text = "—"; txtSummaryDate.Text = "—";
            // Runs after the caller has turned off edit mode, so a new code is made.
            GenerateCode();
            // Re-selecting the preset employee fills the "before" combos again from that
            // employee's current data.
            if (!string.IsNullOrEmpty(_preselectedEmpId)) SetEmployee(_preselectedEmpId);
        }

        string Safe(string t) => DatabaseHelper.SafeString(t ?? "");
        /// <summary>
        /// InvariantCulture keeps the digits and separators of the quoted date literal the same
        /// whatever the user's culture settings are.
        /// </summary>
        string DateSql(DateTime? d) => d == null ? "NULL" : "'" + d.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "'";
        /// <summary>
        /// Returns the Tag of the selected ComboBoxItem, or "" when nothing is selected.
        /// </summary>
        string GetTag(ComboBox c) => (c.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        /// <summary>
        /// Returns the raw value unquoted, or the literal NULL, for the numeric id columns.
        /// </summary>
        string IdOrNull(ComboBox c) => c.SelectedValue == null || string.IsNullOrEmpty(c.SelectedValue.ToString()) ? "NULL" : c.SelectedValue.ToString();
        /// <summary>
        /// Returns the value as an escaped N'...' literal, or NULL when nothing is selected, for
        /// the text code columns.
        /// </summary>
        string NIdOrNull(ComboBox c) => c.SelectedValue == null || string.IsNullOrEmpty(c.SelectedValue.ToString()) ? "NULL" : "N'" + Safe(c.SelectedValue.ToString()) + "'";

        void UpdateSummary()
        {
            // Reads the name from txtEmployee, so SetEmployee sets that text before it calls this
            // method.
            txtSummaryEmpName.Text = !string.IsNullOrEmpty(_selectedEmpId) ? txtEmployee.Text : "—";
            txtSummaryType.Text = (cmbTransferType.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "—";
            txtSummaryDate.Text = dpTransferDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "—";
            // Maps the status tag to a background and foreground color pair; any other tag,
            // including Pending or empty, gets the default pair.
            var (bg, fg) = GetTag(cmbStatus) switch
            {
                "Approved" => ("#DCFCE7", "#166534"), "Rejected" => ("#FEE2E2", "#991B1B"),
                "Completed" => ("#DBEAFE", "#1E40AF"), "Cancelled" => ("#F1F5F9", "#64748B"),
                _ => ("#FEF3C7", "#92400E"),
            };
            borderSummaryStatus.Background = ToBrush(bg);
            txtSummaryStatus.Foreground = ToBrush(fg);
            txtSummaryStatus.Text = (cmbStatus.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "—";
        }

        /// <summary>
        /// Stores the code, shows the name or a prompt, and refreshes the summary. In add mode it
        /// also fills the "before" side from the employee's current data.
        /// </summary>
        void SetEmployee(string code)
        {
            _selectedEmpId = code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : (_empNames.TryGetValue(_selectedEmpId, out string nm) && !string.IsNullOrEmpty(nm) ? nm : _selectedEmpId);
            UpdateSummary();

            // ✅ تحميل الحالة الحالية للموظف كقيم قديمة (في الإضافة فقط — التعديل يُبقي القيم المحفوظة كما هي)
            // القسم/الفرع/المدير من بيانات الموظف، والمشروع من آخر تخصيص عمالة نشط (غير محذوف)
            if (!string.IsNullOrEmpty(_selectedEmpId) && !_isEditMode)
            {
                try
                {
                    // Returns the employee's department, branch and manager, plus the project of
                    // the latest Active assignment by start_date. is_deleted counts as deleted
                    // when its lower-case text is '1' or 'true'; NULL counts as '0'.
                    var dt = DatabaseHelper.ExecuteQuery(
                        "SELECT e.dept_id, e.branch_id, e.manager_id, " +
                        // ✅ آخر تخصيص نشط، مع استبعاد المحذوف منطقياً
                        // ✅ project_code → CAST إلى NVARCHAR للمطابقة مع SelectedValue النصي
                        "(SELECT TOP 1 CONVERT(NVARCHAR(50), pa.project_code) FROM project_manpower_assign pa " +
                        " WHERE pa.emp_code = e.emp_code AND pa.status = 'Active' " +
                        "   AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true') " +
                        " ORDER BY pa.start_date DESC) AS current_project " +
                        "FROM employees e WHERE e.emp_code=N'" + Safe(_selectedEmpId) + "'");
                    // An unknown code returns no row and leaves the "before" combos as they are;
                    // query errors are swallowed by the catch.
                    if (dt.Rows.Count > 0)
                    {
                        DataRow r = dt.Rows[0];
                        if (r["dept_id"] != DBNull.Value) cmbOldDept.SelectedValue = r["dept_id"]?.ToString();
                        if (r["branch_id"] != DBNull.Value) cmbOldBranch.SelectedValue = r["branch_id"]?.ToString();
                        if (r["manager_id"] != DBNull.Value) cmbOldManager.SelectedValue = r["manager_id"]?.ToString();
                        string oldProj = r["current_project"]?.ToString() ?? "";
                        // The old project is cleared when the employee has no active assignment,
                        // so the value left from a previously chosen employee is not kept.
                        cmbOldProject.SelectedValue = oldProj.Length > 0 ? oldProj : null;
                    }
                }
                catch { }
            }
        }

        // ✅ منتقي الموظف — يفتح منتقي الاختيار الموحّد (SearchControl)
        void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            // The popup is opened before the search control is activated.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }
        void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            // A null code from the event becomes "", which clears the selection.
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }
        void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        void BtnSave_Click(object s, RoutedEventArgs e) => SaveTransfer(true);
        void BtnSaveNew_Click(object s, RoutedEventArgs e) => SaveTransfer(false);
        void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        void BtnCancel_Click(object s, RoutedEventArgs e) => ClosePage();
        void BtnClose_Click(object s, RoutedEventArgs e) => ClosePage();
        /// <summary>
        /// Only hides the page; its state and data are kept.
        /// </summary>
        void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// The help window opens modally, owned by the page's window, and receives the language and
        /// the edit flag.
        /// </summary>
        void BtnHelp_Click(object s, RoutedEventArgs e) => new Windows.TransferHelpWindow(_language, _isEditMode) { Owner = Window.GetWindow(this) }.ShowDialog();

        /// <summary>
        /// Inside the desktop host window it asks the host to close the current page. Any other
        /// window is closed whole. Without a window, it clears the parent ContentControl's content.
        /// </summary>
        void ClosePage()
        {
            var mw = Window.GetWindow(this);
            if (mw != null) { if (mw is desktop dsk) dsk.CloseCurrentPage(); else mw.Close(); }
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        // ✅ توست + رسالة الحالة
        void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored; the status text and the indicator are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the page-level resource brushes with a dark or light set and passes the mode on
        /// to the employee search control.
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
            // The null-conditional call skips the search control when it is null.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the reading direction and every fixed label for the chosen language; the employee
        /// prompt is written only when no employee is selected, so a chosen name is not
        /// overwritten.
        /// </summary>
        void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = _isEditMode ? "تعديل النقل" : "إضافة نقل جديد";
                txtPageSubtitle.Text = "أدخل بيانات النقل";
                lblSectionBasic.Text = "بيانات النقل"; lblSectionChanges.Text = "التغييرات (قبل ← بعد)"; lblSectionNotes.Text = "السبب والملاحظات";
                // Only the empty-selection prompt is set here; a selected employee keeps its name.
                lblEmployee.Text = "الموظف"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblTransferCode.Text = "كود النقل"; lblTransferType.Text = "نوع النقل"; lblStatus.Text = "الحالة";
                lblTransferDate.Text = "تاريخ النقل"; lblEffectiveDate.Text = "تاريخ التنفيذ"; lblApprovalDate.Text = "تاريخ الاعتماد";
                lblOldTitle.Text = "⬅ قبل النقل"; lblNewTitle.Text = "➡ بعد النقل";
                lblOldDept.Text = "القسم"; lblNewDept.Text = "القسم";
                lblOldBranch.Text = "الفرع"; lblNewBranch.Text = "الفرع";
                lblOldProject.Text = "المشروع"; lblNewProject.Text = "المشروع";
                // This text tells the user that the project pair is stored for reference only,
                // while the department and manager reach the employee's file once the transfer is
                // approved and its date arrives.
                lblProjectHint.Text = "عند اعتماد النقل وحلول تاريخه يتغير القسم والمدير في ملف الموظف. أما المشروع فيُسجَّل هنا للتوثيق فقط، ولنقل الموظف فعليًا بين المشاريع استخدم زر «نقل» في شاشة «تعيين العمالة».";
                lblOldManager.Text = "المدير المباشر"; lblNewManager.Text = "المدير المباشر";
                lblReason.Text = "سبب النقل"; lblNotes.Text = "ملاحظات";
                // Only the visible content of the type and status items changes; their Tags, which
                // are saved and compared, stay the same in both languages.
                itemInternal.Content = "نقل داخلي"; itemExternal.Content = "نقل خارجي (فرع)"; itemTemporary.Content = "انتداب مؤقت";
                itemPending.Content = "قيد الانتظار"; itemApproved.Content = "معتمد"; itemRejected.Content = "مرفوض";
                itemCompleted.Content = "مكتمل"; itemCancelled.Content = "ملغي";
                lblSummaryTitle.Text = "ملخص النقل"; lblSummaryEmp.Text = "الموظف"; lblSummaryType.Text = "النوع";
                lblSummaryDate.Text = "التاريخ"; lblSummaryStatus.Text = "الحالة";
                txtSaveBtn.Text = "حفظ"; txtSaveNewBtn.Text = "حفظ وجديد"; txtClearBtn.Text = "مسح"; txtCancelBtn.Text = "إلغاء";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = _isEditMode ? "Edit Transfer" : "Add New Transfer";
                txtPageSubtitle.Text = "Enter transfer details";
                lblSectionBasic.Text = "Transfer Info"; lblSectionChanges.Text = "Changes (Before → After)"; lblSectionNotes.Text = "Reason & Notes";
                lblEmployee.Text = "Employee"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblTransferCode.Text = "Transfer Code"; lblTransferType.Text = "Transfer Type"; lblStatus.Text = "Status";
                lblTransferDate.Text = "Transfer Date"; lblEffectiveDate.Text = "Effective Date"; lblApprovalDate.Text = "Approval Date";
                lblOldTitle.Text = "⬅ Before"; lblNewTitle.Text = "➡ After";
                lblOldDept.Text = "Department"; lblNewDept.Text = "Department";
                lblOldBranch.Text = "Branch"; lblNewBranch.Text = "Branch";
                lblOldProject.Text = "Project"; lblNewProject.Text = "Project";
                lblProjectHint.Text = "When the transfer is approved and its date arrives, the department and manager change on the employee file. The project is recorded here for reference only; to actually move the employee between projects, use the «Transfer» button in the «Manpower Assignment» screen.";
                lblOldManager.Text = "Manager"; lblNewManager.Text = "Manager";
                lblReason.Text = "Reason"; lblNotes.Text = "Notes";
                itemInternal.Content = "Internal Transfer"; itemExternal.Content = "Branch Transfer"; itemTemporary.Content = "Temporary Assignment";
                itemPending.Content = "Pending"; itemApproved.Content = "Approved"; itemRejected.Content = "Rejected";
                itemCompleted.Content = "Completed"; itemCancelled.Content = "Cancelled";
                lblSummaryTitle.Text = "Transfer Summary"; lblSummaryEmp.Text = "Employee"; lblSummaryType.Text = "Type";
                lblSummaryDate.Text = "Date"; lblSummaryStatus.Text = "Status";
                txtSaveBtn.Text = "Save"; txtSaveNewBtn.Text = "Save & New"; txtClearBtn.Text = "Clear"; txtCancelBtn.Text = "Cancel";
                txtStatus.Text = "Ready";
            }
        }
    }
}
