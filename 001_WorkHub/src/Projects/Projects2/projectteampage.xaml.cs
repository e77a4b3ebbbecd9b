/*
 * Manages which employees belong to the team of a selected project, with each member's role,
 * allocation percentage, join date and notes. Changing the project combo reloads the grid from the
 * project_team table, joined with employee and department names and per-member task counts.
 * Clicking a grid row fills the form and enters edit mode, keyed by `_editId`. In that mode the
 * save button updates the row; otherwise it inserts a new row or revives a soft-deleted one. The
 * page also prints the grid through the App-wide report arrays, and switches theme and language.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects2
{
    public partial class ProjectTeamPage : UserControl, IThemeable
    {
        private const string TABLE_NAME = "project_team";
        /// <summary>
        /// UI language flag: 0 selects the Arabic, right-to-left texts and Arabic name columns, and
        /// any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or its constructor throws, so every sync
        /// call below goes through `?.` and is skipped.
        /// </summary>
        private Services.SyncService _syncService;

        private ObservableCollection<TeamMemberItem> _items = new ObservableCollection<TeamMemberItem>();
        /// <summary>
        /// Employee code currently picked in the form. An empty string means nothing is picked, and
        /// SetEmployee then shows the placeholder text.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps each active employee's code to its "code - name" display text. It is rebuilt by
        /// LoadCombos and read by SetEmployee.
        /// </summary>
        private Dictionary<string, string> _empNames = new Dictionary<string, string>();
        /// <summary>
        /// An empty string means new-record mode. Otherwise it holds the employee code, not the
        /// database Id, of the grid row being edited, and both the UPDATE and DELETE statements
        /// match on it.
        /// </summary>
        private string _editId = "";

        public ProjectTeamPage()
        {
            InitializeComponent();
            // If access is denied, the constructor stops here and the combos, theme and language
            // are never set up.
            if (!PermissionGate.RequireAccess(this, "projects", autoClose: true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            TeamMemberItem.SetLanguage(_language);

            // Failure is swallowed here so the page still works without sync tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }

            // LoadCombos selects the first project, which gives LoadData and UpdateProjectInfo a
            // project code to query.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The grid is bound after LoadCombos has run. Rows loaded earlier still show, because
            // LoadData fills this same ObservableCollection in place.
            dgData.ItemsSource = _items;
            // Resets the form to new-record defaults. The handler ignores its sender and args, so
            // passing nulls is fine.
            BtnNew_Click(null, null);
        }

        private void LoadCombos()
        {
            // Falls back to aname in SQL when the English project name is NULL.
            string nCol = _language == 0 ? "aname" : "ename";

            // المشاريع
            try
            {
                var dt = Data.DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nCol}, aname) AS n FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                // The key is the trimmed project code, which is what SelectedValue returns
                // elsewhere. The display text is "code - name", and projects are listed newest
                // code first.
                var list = new List<KeyValuePair<string, string>>(); foreach (System.Data.DataRow r in dt.Rows) list.Add(new(r["code"]?.ToString()?.Trim() ?? "", r["code"]?.ToString()?.Trim() + " - " + r["n"]?.ToString()?.Trim())); cmbProject.ItemsSource = list;
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";
                // With no projects, nothing is selected and every later code lookup yields an
                // empty string.
                if (list.Count > 0) cmbProject.SelectedIndex = 0;
            }
            catch { }

            // الموظفين
            try
            {
                // If the chosen-language name is NULL, the query falls back to full_name_en.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = Data.DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, ISNULL({nameCol}, full_name_en) AS ename FROM employees WHERE is_active=1 ORDER BY emp_code");

                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                // The search list and the name map are cleared together before refilling, so both
                // always hold the same set of active employees.
                searchEmployee.Clear();
                _empNames.Clear();

                foreach (System.Data.DataRow r in dt.Rows)
                {
                    string code    = r["emp_code"]?.ToString()?.Trim() ?? "";
                    string display = code + " - " + r["ename"]?.ToString()?.Trim();
                    _empNames[code] = display;
                    searchEmployee.AddItem(display, code);
                }
            }
            catch { }
            // Re-renders the current employee's text against the rebuilt name map. It runs outside
            // the try block, so it happens even when the query fails.
            SetEmployee(_selectedEmpId);

            // أدوار الفريق
            var roles = _language != 0
                ? new List<KeyValuePair<string,string>>
                  {
                      new("Manager",    "👨‍💼 Manager"),
                      new("Lead",       "🏅 Lead"),
                      new("Senior",     "⭐ Senior"),
                      new("Member",     "👤 Member"),
                      new("Consultant", "🎓 Consultant"),
                  }
                : new List<KeyValuePair<string,string>>
                  {
                      new("Manager",    "👨‍💼 مدير"),
                      new("Lead",       "🏅 قائد"),
                      new("Senior",     "⭐ خبير"),
                      new("Member",     "👤 عضو"),
                      new("Consultant", "🎓 مستشار"),
                  };
            // Keys are always the English role names that are stored in team_role and used in the
            // SQL ORDER BY. Only the display text is localized.
            cmbRole.ItemsSource        = roles;
            cmbRole.DisplayMemberPath  = "Value";
            cmbRole.SelectedValuePath  = "Key";
            // Index 3 is "Member" in both lists, which is the default role.
            cmbRole.SelectedIndex      = 3; // Member
        }

        /// <summary>
        /// Shows the picked employee's display text. For a code missing from `_empNames`, for
        /// example a team member who is no longer active and so was not loaded, the raw code is
        /// shown instead.
        /// </summary>
        private void SetEmployee(string code)
        {
            _selectedEmpId = code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : (_empNames.TryGetValue(_selectedEmpId, out var d) && !string.IsNullOrEmpty(d) ? d : _selectedEmpId);
        }

        private void EmployeePicker_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The employee is locked while editing because the UPDATE matches on `_editId` while
            // the sync payload uses `_selectedEmpId`. Keeping the picker closed keeps those two
            // values equal.
            if (_editId != "") return; // لا يتغير الموظف أثناء التعديل
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }
        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        { SetEmployee(e.Code ?? ""); popupEmployee.IsOpen = false; }
        private void searchEmployee_SearchClosed(object sender, System.EventArgs e) => popupEmployee.IsOpen = false;

        /// <summary>
        /// Reloading the data also clears `_editId`, so switching project always drops any edit in
        /// progress.
        /// </summary>
        private void CmbProject_Changed(object s, SelectionChangedEventArgs e)
        {
            LoadData();
            UpdateProjectInfo();
        }

        private void UpdateProjectInfo()
        {
            // Builds a one-line summary of the selected project's status name and its start and
            // end dates. A missing date shows as "—", and an empty selection or a query error also
            // shows "—".
            string projCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
            if (string.IsNullOrEmpty(projCode)) { txtProjectInfo.Text = "—"; return; }
            try
            {
                string nCol = _language == 0 ? "aname" : "ename";
                var dt = Data.DatabaseHelper.ExecuteQuery($@"
                    SELECT ISNULL(ps.{nCol},'') AS st, p.start_date, p.end_date
                    FROM projects p
                    LEFT JOIN project_statuses ps ON p.status_id = ps.code
                    WHERE p.code = N'{projCode}'");
                // With no matching row, the previous text is left as it was.
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    string sd = r["start_date"] != System.DBNull.Value ? Convert.ToDateTime(r["start_date"]).ToString("yyyy-MM-dd") : "—";
                    string ed = r["end_date"]   != System.DBNull.Value ? Convert.ToDateTime(r["end_date"]).ToString("yyyy-MM-dd")   : "—";
                    txtProjectInfo.Text = $"🚦 {r["st"]}  |  📅 {sd} → {ed}";
                }
            }
            catch { txtProjectInfo.Text = "—"; }
        }

        private void LoadData()
        {
            // Clearing `_editId` here means every reload returns the form to insert mode unless a
            // row is selected again.
            _items.Clear(); _editId = "";
            string projCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
            if (string.IsNullOrEmpty(projCode)) return;

            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string deptCol = _language == 0 ? "aname"        : "ename";
                // Members are ordered by role rank (Manager 1 … Member 4, any other role 5), then
                // by employee code. The two subqueries count this member's non-deleted tasks in
                // this project, in total and those marked 'Done'.
                var dt = Data.DatabaseHelper.ExecuteQuery($@"
                    SELECT pt.*,
                           ISNULL(e.{nameCol}, e.full_name_en) AS emp_name,
                           ISNULL(d.{deptCol},'') AS dept_name,
                           (SELECT COUNT(*) FROM project_tasks t WHERE t.project_id=N'{projCode}' AND t.assigned_to=pt.emp_code AND t.is_deleted=0)                           AS tasks_count,
                           (SELECT COUNT(*) FROM project_tasks t WHERE t.project_id=N'{projCode}' AND t.assigned_to=pt.emp_code AND t.task_status='Done' AND t.is_deleted=0) AS tasks_done
                    FROM {TABLE_NAME} pt
                    LEFT JOIN employees  e ON pt.emp_code = e.emp_code
                    LEFT JOIN departments d ON e.dept_id  = d.code
                    WHERE pt.project_id = N'{projCode}' AND pt.is_deleted = 0
                    ORDER BY CASE pt.team_role WHEN 'Manager' THEN 1 WHEN 'Lead' THEN 2 WHEN 'Senior' THEN 3 WHEN 'Member' THEN 4 ELSE 5 END, e.emp_code");

                foreach (System.Data.DataRow r in dt.Rows)
                    _items.Add(new TeamMemberItem
                    {
                        DbId          = Convert.ToInt32(r["Id"]),
                        ProjectId     = projCode,
                        EmpCode       = r["emp_code"]?.ToString()?.Trim() ?? "",
                        EmpName       = r["emp_name"]?.ToString()?.Trim() ?? "",
                        DeptName      = r["dept_name"]?.ToString()?.Trim() ?? "",
                        TeamRole      = r["team_role"]?.ToString()?.Trim() ?? "Member",
                        AllocationPct = r["allocation_pct"] != System.DBNull.Value ? Convert.ToInt32(r["allocation_pct"]) : 100,
                        JoinDate      = r["join_date"] != System.DBNull.Value ? Convert.ToDateTime(r["join_date"]) : (DateTime?)null,
                        TasksCount    = Convert.ToInt32(r["tasks_count"]),
                        TasksDone     = Convert.ToInt32(r["tasks_done"]),
                        Notes         = r["notes"]?.ToString()?.Trim() ?? "",
                    });

                // The member count is only refreshed on a successful load. BtnPrint reuses this
                // text as a report subheading.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} عضو" : $"{_items.Count} members";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ─────────────────────────────────────────
        //  SAVE
        // ─────────────────────────────────────────
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // New records (`_editId` empty) need add permission, and existing ones need edit
            // permission.
            if (string.IsNullOrEmpty(_editId) ? !PermissionGate.CanAdd("projects") : !PermissionGate.CanEdit("projects")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string projCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(projCode)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select project"); return; }

                string empCode = _selectedEmpId.Trim();
                if (string.IsNullOrEmpty(empCode)) { msgs.Show(_language == 0 ? "يرجى اختيار الموظف" : "Select employee"); return; }

                string role   = cmbRole.SelectedValue?.ToString() ?? "Member";
                // Clamps the allocation to 0–100. For example, "150" saves as 100, "-5" saves as
                // 0, and non-numeric text saves as 100.
                int    alloc  = int.TryParse(txtAllocation.Text, out var ap) ? Math.Min(100, Math.Max(0, ap)) : 100;
                // Produces either a quoted SQL date literal in yyyy-MM-dd form or the bare word
                // NULL, which is spliced straight into the statements below. CleanStr strips the
                // quotes again for the sync payloads.
                string joinDt = DateTime.TryParse(dpJoinDate.Text, out var jd) ? $"'{jd:yyyy-MM-dd}'" : "NULL";
                string notes  = Data.DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                // Edit path: updates only the active row for this project and the employee being
                // edited. The employee code itself is never changed.
                if (_editId != "")
                {
                    Data.DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE {TABLE_NAME} SET
                            team_role     = N'{role}',
                            allocation_pct= {alloc},
                            join_date     = {joinDt},
                            notes         = N'{notes}',
                            modified_by   = {App.UserCode},
                            modified_date = GETDATE()
                        WHERE project_id = N'{projCode}' AND emp_code = N'{_editId}' AND is_deleted = 0");
                    // Records the update for sync, sending the same field snapshot in both object
                    // arguments.
                    _syncService?.TrackUpdate(TABLE_NAME, 0,
                        new { project_id = projCode, emp_code = empCode, team_role = role, allocation_pct = alloc, join_date = CleanStr(joinDt), notes },
                        new { project_id = projCode, emp_code = empCode, team_role = role, allocation_pct = alloc, join_date = CleanStr(joinDt), notes });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // تحقق من عدم التكرار
                    var existing = Data.DatabaseHelper.ExecuteQuery(
                        $"SELECT Id FROM {TABLE_NAME} WHERE project_id=N'{projCode}' AND emp_code=N'{empCode}' AND is_deleted=0");
                    // Refuses a second active membership for the same project and employee pair.
                    if (existing.Rows.Count > 0) { msgs.Show(_language == 0 ? "هذا الموظف موجود بالفعل في فريق المشروع" : "Employee already in project team"); return; }

                    // تحقق من soft-deleted
                    int cntSoft = Data.DatabaseHelper.ExecuteScalar<int>(
                        $"SELECT COUNT(*) FROM {TABLE_NAME} WHERE project_id=N'{projCode}' AND emp_code=N'{empCode}'");
                    if (cntSoft > 0)
                    {
                        // Revives the old row by setting is_deleted=0 and overwriting its fields,
                        // instead of inserting a duplicate pair.
                        Data.DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET team_role=N'{role}', allocation_pct={alloc}, join_date={joinDt}, notes=N'{notes}', is_deleted=0,\r\n                            modified_by={App.UserCode}, modified_date=GETDATE() WHERE project_id=N'{projCode}' AND emp_code=N'{empCode}'");
                        _syncService?.TrackUpdate(TABLE_NAME, 0,
                            new { project_id=projCode, emp_code=empCode, team_role=role, allocation_pct=alloc, join_date=CleanStr(joinDt), notes, is_deleted=false },
                            new { project_id=projCode, emp_code=empCode, team_role=role, allocation_pct=alloc, join_date=CleanStr(joinDt), notes, is_deleted=false });
                        UpdateStatus(_language == 0 ? "✅ تمت الإضافة" : "✅ Added", true);
                        // Returns early so the shared refresh at the end of the method does not
                        // run twice.
                        LoadData(); BtnNew_Click(null, null); return;
                    }

                    Data.DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO {TABLE_NAME}
                            (project_id, emp_code, team_role, allocation_pct, join_date, notes,
                             is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            (N'{projCode}', N'{empCode}', N'{role}', {alloc}, {joinDt}, N'{notes}',
                             0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // Reads back the newest active Id for this pair to get the row just inserted,
                    // then passes it to TrackInsert.
                    var newId = Data.DatabaseHelper.ExecuteScalar<int>($"SELECT TOP 1 Id FROM {TABLE_NAME} WHERE project_id=N'{projCode}' AND emp_code=N'{empCode}' AND is_deleted=0 ORDER BY Id DESC");
                    _syncService?.TrackInsert(TABLE_NAME, newId,
                        new { project_id = projCode, emp_code = empCode, team_role = role, allocation_pct = alloc, join_date = CleanStr(joinDt), notes });
                    UpdateStatus(_language == 0 ? "✅ تمت الإضافة" : "✅ Added", true);
                }

                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Turns a SQL literal back into a plain value for sync payloads. For example, "NULL"
        /// becomes "", "'2020-01-31'"-style quoted text loses its quotes, and "N'abc'" becomes
        /// "abc".
        /// </summary>
        private static string CleanStr(string val) =>
            string.IsNullOrEmpty(val) || val == "NULL" ? "" : val.Replace("N'", "").Replace("'", "").Trim();

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            // Re-enables the employee picker border that DgData_SelectionChanged disables in edit
            // mode.
            brdEmployee.IsEnabled = true;
            brdEmployee.Opacity   = 1;
            SetEmployee("");
            cmbRole.SelectedIndex   = 3; // Member
            txtAllocation.Text      = "100";
            // The join date defaults to today, so a new member saves with a date unless the picker
            // is cleared.
            dpJoinDate.Text         = DateTime.Today.ToString("yyyy-MM-dd");
            txtNotes.Text           = "";
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Delete only applies to a row selected in edit mode.
            if (_editId == "") return;
            string projCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
            // Looks the member up in the loaded items by employee code to read its task count from
            // the last LoadData.
            var item = _items.FirstOrDefault(x => x.EmpCode == _editId);
            if (item == null) return;
            // A member with any assigned, non-deleted tasks in this project cannot be removed.
            if (item.TasksCount > 0)
            {
                msgs.Show(_language == 0
                    ? $"لا يمكن حذف العضو — لديه {item.TasksCount} مهمة مسندة"
                    : $"Cannot remove — has {item.TasksCount} assigned tasks");
                return;
            }
            // Stops if the confirmation returns false.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا العضو من الفريق؟" : "Remove this team member?")) return;

            try
            {
                // Soft delete: the row stays with is_deleted=1, and the save path can later revive
                // it.
                Data.DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE()
                    WHERE project_id = N'{projCode}' AND emp_code = N'{_editId}'");
                _syncService?.TrackUpdate(TABLE_NAME, 0,
                    new { project_id = projCode, emp_code = _editId, is_deleted = true },
                    new { project_id = projCode, emp_code = _editId, is_deleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Removed", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ─────────────────────────────────────────
        //  GRID
        // ─────────────────────────────────────────
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Clearing `_items` in LoadData also clears the selection. That null selection fails
            // this type test, so the form is not disturbed.
            if (dgData.SelectedItem is not TeamMemberItem item) return;
            // Enters edit mode for this member and greys out the employee picker, which
            // EmployeePicker_Click also refuses to open.
            _editId = item.EmpCode;
            SetEmployee(item.EmpCode ?? "");
            brdEmployee.IsEnabled = false;
            brdEmployee.Opacity   = 0.6;
            cmbRole.SelectedValue       = item.TeamRole;
            txtAllocation.Text          = item.AllocationPct.ToString();
            // A NULL join date shows as an empty picker, which saves back as NULL.
            dpJoinDate.Text             = item.JoinDate?.ToString("yyyy-MM-dd") ?? "";
            txtNotes.Text               = item.Notes;
        }

        // ─────────────────────────────────────────
        //  HELP
        // ─────────────────────────────────────────
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new ProjectTeamHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
            // An empty grid produces no report.
            if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // Uses the project combo text and the member-count text as the subheading and
                // blanks the other subheadings.
                App.rep_sub_hed1 = cmbProject.Text + " | " + txtRecordsCount.Text; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Resets the shared App report settings that other pages may have left set before
                // this report's values are filled in.
                for (int _pi = 1; _pi <= 8; _pi++) App.rep_cols_w[_pi] = 0;
                for (int _pi = 1; _pi <= 8; _pi++) App.rep_cols_h[_pi] = 0;
                for (int _pi = 9; _pi <= 26; _pi++) { App.rep_cols_h[_pi] = -10; App.rep_cols_w[_pi] = 0; }
                for (int _pi = 0; _pi <= 20; _pi++) { App.ssrep_cols_w[_pi] = 0; App.ssrep_cols_h[_pi] = -30; App.srep_cols[_pi] = ""; }
                for (int _pi = 0; _pi <= 2; _pi++) { App.rep_cols_l[_pi] = 0;  App.rep_cols_wl[_pi] = 0;  App.rep_cols_l2[_pi] = 0;  App.rep_cols_wl2[_pi] = 0; }
                App.doc_orin = "1";
                // Column widths for the eight printed columns, in the same order as the rep_cols
                // headers below.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 1.5; App.rep_cols_w[5] = 1.5; App.rep_cols_w[6] = 1.25; App.rep_cols_w[7] = 1.25; App.rep_cols_w[8] = 3.5;
                // Headers come from the grid columns, so the printed report follows the language
                // chosen in ApplyLanguage.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? ""; App.rep_cols[3] = colDept.Header?.ToString() ?? ""; App.rep_cols[4] = colRole.Header?.ToString() ?? ""; App.rep_cols[5] = colAllocation.Header?.ToString() ?? ""; App.rep_cols[6] = colTasksCount.Header?.ToString() ?? ""; App.rep_cols[7] = colTasksDone.Header?.ToString() ?? ""; App.rep_cols[8] = colNotes.Header?.ToString() ?? "";
                // Every data array gets one more slot than there are items. The fill loop below
                // leaves that last slot unset.
                int arrRows = _items.Count + 1;
                App.data1 = new string[arrRows]; App.data2 = new string[arrRows]; App.data3 = new string[arrRows]; App.data4 = new string[arrRows]; App.data5 = new string[arrRows]; App.data6 = new string[arrRows]; App.data7 = new string[arrRows]; App.data8 = new string[arrRows]; App.data9 = new string[arrRows]; App.data10 = new string[arrRows]; App.data11 = new string[arrRows]; App.data12 = new string[arrRows]; App.data13 = new string[arrRows]; App.data14 = new string[arrRows]; App.data15 = new string[arrRows]; App.data16 = new string[arrRows]; App.data17 = new string[arrRows]; App.data18 = new string[arrRows]; App.data19 = new string[arrRows]; App.data20 = new string[arrRows]; App.data21 = new string[arrRows]; App.data22 = new string[arrRows]; App.data23 = new string[arrRows]; App.data24 = new string[arrRows]; App.data25 = new string[arrRows]; App.data26 = new string[arrRows];
                App.datasignature1 = new string[arrRows]; App.datasignature2 = new string[arrRows]; App.datasignature3 = new string[arrRows]; App.datasignature4 = new string[arrRows]; App.datasignature5 = new string[arrRows]; App.datasignature6 = new string[arrRows]; App.datasignature7 = new string[arrRows]; App.datasignature8 = new string[arrRows]; App.datasignature9 = new string[arrRows]; App.datasignature10 = new string[arrRows]; App.datasignature11 = new string[arrRows]; App.datasignature12 = new string[arrRows]; App.datasignature13 = new string[arrRows]; App.datasignature14 = new string[arrRows];
                App.datalast1 = new string[arrRows]; App.datalast2 = new string[arrRows]; App.datalast3 = new string[arrRows]; App.datalast4 = new string[arrRows]; App.datalast5 = new string[arrRows]; App.datalast6 = new string[arrRows]; App.datalast7 = new string[arrRows]; App.datalast8 = new string[arrRows]; App.datalast9 = new string[arrRows]; App.datalast10 = new string[arrRows]; App.datalast11 = new string[arrRows]; App.datalast12 = new string[arrRows]; App.datalast13 = new string[arrRows]; App.datalast14 = new string[arrRows];
                App.data_back_color = new System.Drawing.Color[arrRows]; App.data_Fore_color = new System.Drawing.Color[arrRows];
                // Fills columns 1–8 per member, using the localized role and allocation display
                // texts rather than the raw values.
                for (int _ri = 0; _ri < _items.Count; _ri++)
                {
                    App.data1[_ri] = _items[_ri].EmpCode;
                    App.data2[_ri] = _items[_ri].EmpName;
                    App.data3[_ri] = _items[_ri].DeptName;
                    App.data4[_ri] = _items[_ri].RoleDisplay;
                    App.data5[_ri] = _items[_ri].AllocationDisplay;
                    App.data6[_ri] = _items[_ri].TasksCount.ToString();
                    App.data7[_ri] = _items[_ri].TasksDone.ToString();
                    App.data8[_ri] = _items[_ri].Notes;
                }
                App.ReportName = txtPageTitle.Text;
                var pw = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page. Its state and loaded data stay in place.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // The page closes through the hosting window when that window is `desktop`; otherwise
            // it detaches itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop win) win.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the status text and indicator below are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks an error.
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ─────────────────────────────────────────
        //  THEME & LANG
        // ─────────────────────────────────────────
        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the mode so later calls, such as the help window, print preview and card
            // background, use the same theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // The brushes are replaced in this page's resource dictionary, so elements that
                // look up these keys dynamically pick up the new theme.
                this.Resources["PageBackgroundBrush"]  = TB("#0F172A");
                this.Resources["CardBackgroundBrush"]  = TB("#1E293B");
                this.Resources["GridHeaderBrush"]      = TB("#334155");
                this.Resources["LabelForegroundBrush"] = TB("#94A3B8");
                this.Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                this.Resources["GridRowBrush"]         = TB("#1E293B");
                this.Resources["GridAltRowBrush"]      = TB("#273548");
                this.Resources["GridTextBrush"]        = TB("#E2E8F0");
                this.Resources["InputBackgroundBrush"] = TB("#334155");
                this.Resources["InputBorderBrush"]     = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                this.Resources["PageBackgroundBrush"]  = TB("#F1F5F9");
                this.Resources["CardBackgroundBrush"]  = System.Windows.Media.Brushes.White;
                this.Resources["GridHeaderBrush"]      = TB("#475569");
                this.Resources["LabelForegroundBrush"] = TB("#64748B");
                this.Resources["ValueForegroundBrush"] = TB("#1E293B");
                this.Resources["GridRowBrush"]         = System.Windows.Media.Brushes.White;
                this.Resources["GridAltRowBrush"]      = TB("#F8FAFC");
                this.Resources["GridTextBrush"]        = TB("#1E293B");
                this.Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                this.Resources["InputBorderBrush"]     = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // Rebuilds the grid rows so they render again with the new brushes.
            dgData.Items.Refresh();
            searchEmployee?.ApplyTheme(isDarkMode);
        }
        /// <summary>
        /// Parses a "#RRGGBB" string and makes a new brush on each call.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Language 0 also flips the whole page to right-to-left.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text    = "فريق المشروع";
                txtPageSubtitle.Text = "تعيين أعضاء الفريق مع الدور ونسبة التخصيص";
                lblGridTitle.Text    = "أعضاء الفريق";
                txtStatus.Text       = "جاهز";
                lblProject.Text      = "📁 المشروع *:";
                lblEmployee.Text     = "👤 الموظف *:";
                // The employee placeholder is set only when no employee is picked, so a current
                // selection's text is not overwritten.
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblRole.Text         = "🏷️ الدور:";
                lblAllocation.Text   = "📊 %:";
                lblJoinDate.Text     = "📅 الانضمام:";
                lblNotes.Text        = "📎:";
                txtSaveBtn.Text      = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                // These headers also become the printed report's column titles in BtnPrint_Click.
                colEmpCode.Header    = "الكود";   colEmpName.Header   = "الموظف";
                colDept.Header       = "القسم";   colRole.Header      = "الدور";
                colAllocation.Header = "التخصيص %"; colJoinDate.Header= "الانضمام";
                colTasksCount.Header = "المهام";  colTasksDone.Header = "مكتمل";
                colNotes.Header      = "ملاحظات";
                txtHint.Text         = "💡 اختر المشروع ثم أضف أعضاء الفريق | التخصيص % = نسبة وقت الموظف المخصصة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text    = "Project Team";
                txtPageSubtitle.Text = "Assign team members with role and allocation %";
                lblGridTitle.Text    = "Team Members";
                txtStatus.Text       = "Ready";
                lblProject.Text      = "📁 Project *:";
                lblEmployee.Text     = "👤 Employee *:";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblRole.Text         = "🏷️ Role:";
                lblAllocation.Text   = "📊 %:";
                lblJoinDate.Text     = "📅 Joined:";
                lblNotes.Text        = "📎:";
                txtSaveBtn.Text      = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                colEmpCode.Header    = "Code";       colEmpName.Header   = "Employee";
                colDept.Header       = "Dept";       colRole.Header      = "Role";
                colAllocation.Header = "Alloc %";    colJoinDate.Header  = "Joined";
                colTasksCount.Header = "Tasks";      colTasksDone.Header = "Done";
                colNotes.Header      = "Notes";
                txtHint.Text         = "💡 Select project then add team members | Allocation % = employee time dedicated";
            }
        }
    }
}
