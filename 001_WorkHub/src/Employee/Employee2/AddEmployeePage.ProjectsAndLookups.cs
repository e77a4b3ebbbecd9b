/*
 * Fills the project, subsidiary, bank and city pickers on the employee page, and after the
 * employee is saved places him on a project position. LoadProjects builds the project list and
 * decides from permissions whether assignment is allowed. In edit mode, LoadCurrentProject then
 * locks the picker to the employee's active assignment, so it must run after LoadProjects, which
 * resets that state. SaveProjectAssignment calls PickProjectPlan to find or create a plan row,
 * then inserts or updates the assignment, recomputes the plan's status and pushes each changed row
 * to the sync service. The country, law-country and bank handlers keep dependent fields in step.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2
{
    public partial class AddEmployeePage : UserControl, IThemeable
    {
        /// <summary>
        /// Each project that is not deleted, is active and has a non-blank code appears as "code —
        /// name", or as just the code when the name is empty or equals it. The first entry always
        /// has an empty Id and means "no project". If the query fails, only that placeholder
        /// remains.
        /// </summary>
        private void LoadProjects()
        {
            bool ar = _language == 0;
            lblProject.Text = ar ? "المشروع" : "Project";
            var items = new System.Collections.Generic.List<object> { new LookupOption { Id = "", Name = ar ? "— بدون مشروع —" : "— No project —" } };
            try
            {
                // Arabic (_language 0) reads aname, other languages read ename, and an empty ename
                // falls back to aname. The is_deleted and is_active flags are compared as
                // lowercased text, so both bit values and 'true' strings match.
                string nc = ar ? "aname" : "ename";
                foreach (DataRow dr in DatabaseHelper.ExecuteQuery($@"SELECT code, ISNULL(NULLIF({nc}, ''), ISNULL(aname, '')) AS nm FROM projects
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY code").Rows)
                {
                    string c = dr["code"]?.ToString()?.Trim() ?? ""; string n = dr["nm"]?.ToString()?.Trim() ?? "";
                    if (c.Length > 0) items.Add(new LookupOption { Id = c, Name = n.Length > 0 && n != c ? $"{c} — {n}" : c });
                }
            }
            catch { }
            cmbProject.ItemsSource = items;
            cmbProject.SelectedIndex = 0;
            // A count of 2 means the placeholder plus exactly one project, so a restricted user
            // adding a new employee gets that project preselected. Edit mode keeps "no project"
            // until LoadCurrentProject runs.
            if (!_isEditMode && UserProjectScope.Restricted && items.Count == 2) cmbProject.SelectedIndex = 1;
            _curProject = "";
            // Assignment needs both add rights on projects and manpower edit rights.
            // SaveProjectAssignment checks this flag again.
            _canAssignProject = PermissionGate.CanAdd("projects") && PermissionGate.CanEditManpower;
            cmbProject.IsEnabled = _canAssignProject;
            cmbProject.ToolTip = ar
                ? "يُسكَّن الموظف عند الحفظ على وظيفة المشروع المطابقة لمسماه الوظيفي، وإن لم توجد تُضاف له وظيفة «زيادة على البدجيت»."
                : "On save the employee is assigned to the project position matching his job title; if none exists, an «over budget» position is added.";
            SetProjectHint(_canAssignProject ? "" : (ar ? "لا تملك صلاحية تسكين العمالة على المشاريع." : "You are not allowed to assign manpower to projects."));
            // The project panel moves to column 2 only when the subsidiary panel is visible, so
            // LoadSubsidiaries has to run first for the layout to be right.
            Grid.SetColumn(spProject, spSubsidiary.Visibility == Visibility.Visible ? 2 : 0);
        }

        /// <summary>
        /// Empty text collapses the hint so it leaves no blank row.
        /// </summary>
        private void SetProjectHint(string text)
        {
            txtProjectHint.Text = text;
            txtProjectHint.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        // تعديل: المشروع الحالي (للتسكين إن وُجد بعد الحفظ) + تحذير بشأن معيَّن حالياً على مشروع آخر
        private void LoadCurrentProject()
        {
            bool ar = _language == 0;
            try
            {
                // Takes the active, non-deleted assignment with the latest start_date. A query
                // failure counts as no assignment.
                _curProject = (DatabaseHelper.ExecuteScalar<string>($@"SELECT TOP 1 project_code FROM project_manpower_assign
                    WHERE emp_code = N'{S(txtEmpCode.Text)}' AND status = 'Active' AND ISNULL(is_deleted, 0) = 0 ORDER BY start_date DESC") ?? "").Trim();
            }
            catch { _curProject = ""; }
            // With no active assignment, the picker keeps the state LoadProjects gave it.
            if (_curProject.Length == 0) return;
            var items = cmbProject.ItemsSource as System.Collections.Generic.List<object>;
            // The assigned project can be missing from the list, for example when it is inactive
            // and so filtered out; a bare code entry is then added. ItemsSource is set to null and
            // back so the combo re-reads the changed list.
            if (items != null && !items.OfType<LookupOption>().Any(o => string.Equals(o.Id?.ToString(), _curProject, StringComparison.OrdinalIgnoreCase)))
            {
                items.Add(new LookupOption { Id = _curProject, Name = _curProject });
                cmbProject.ItemsSource = null; cmbProject.ItemsSource = items;
            }
            cmbProject.SelectedValue = _curProject;
            // Disabling the picker also makes SaveProjectAssignment return early, so saving an
            // existing assignee never touches his assignment.
            cmbProject.IsEnabled = false;
            SetProjectHint(ar ? "معيَّن حالياً على هذا المشروع. للنقل إلى مشروع آخر استخدم زر «نقل» في شاشة «تعيين العمالة»." : "Currently assigned to this project. To move him, use the «Transfer» button in «Manpower Assignment».");
        }

        // حفظ التسكين على مشروع: يسكَّن على الوظيفة المخطّطة المطابقة لمسمّاه الوظيفي، وإن لم توجد يُنشأ له صف «زيادة على البدجيت»
        private string SaveProjectAssignment()
        {
            string proj = (cmbProject.SelectedValue?.ToString() ?? "").Trim();
            // Returns an empty string on success or when nothing is to be done; otherwise it
            // returns a message for the user. It does nothing when no project is chosen,
            // assignment is not permitted, the picker is locked or the status tag is inactive.
            if (proj.Length == 0 || _canAssignProject == false || !cmbProject.IsEnabled || IsInactiveStatus(GetTag(cmbStatus))) return "";
            string empCode = (txtEmpCode.Text ?? "").Trim();
            if (empCode.Length == 0) return "";
            bool ar = _language == 0;
            string e = S(empCode), sp = S(proj);
            try
            {
                // موظف مُسكَّن فعلاً على مشروع آخر: لا تنقله بصمت من هنا
                string onProj = (DatabaseHelper.ExecuteScalar<string>($"SELECT TOP 1 project_code FROM project_manpower_assign WHERE emp_code = N'{e}' AND status = 'Active' AND ISNULL(is_deleted, 0) = 0") ?? "").Trim();
                // An active assignment to the same project needs no change and returns empty. A
                // different project returns a warning and nothing is written.
                if (onProj.Length > 0)
                    return !string.Equals(onProj, proj, StringComparison.OrdinalIgnoreCase)
                        ? (ar ? $"لم يُسكَّن الموظف على المشروع «{proj}» لأنه معيَّن حالياً على «{onProj}». للنقل استخدم زر «نقل» في شاشة «تعيين العمالة»." : $"The employee was not assigned to project «{proj}» because he is currently assigned to «{onProj}». To move him, use «Transfer» in «Manpower Assignment».")
                        : "";

                string planCode = PickProjectPlan(sp);
                // An empty plan code means PickProjectPlan could not create a row.
                if (planCode.Length == 0) return ar ? "تعذّر تحديد وظيفة للموظف في المشروع؛ سكّنه من شاشة «تعيين العمالة»." : "Could not determine a project position; assign him from «Manpower Assignment».";
                string pl = S(planCode);

                // An unparsable salary becomes 0. Allowances add up the active, non-deleted
                // amounts except allowance_type_id 1, and a failure leaves them at 0. Example:
                // salary 3000 with allowances 500 gives actual_total 3500.
                decimal salary = decimal.TryParse(txtBasicSalary.Text?.Trim(), out var bs) ? bs : 0m;
                decimal allowances = 0m;
                try { allowances = DatabaseHelper.ExecuteScalar<decimal>($@"SELECT ISNULL(SUM(amount), 0) FROM employee_allowances WHERE emp_id = N'{e}'
                        AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND ISNULL(allowance_type_id, 0) <> 1"); }
                catch { }
                string sd = DateSql(dpHireDate.SelectedDate ?? DateTime.Today);
                string notes = S(ar ? "سُكِّن من شاشة إضافة موظف" : "Assigned from Add Employee");
                // Looks for the newest row for this plan and employee, whether deleted or ended or
                // not, and reactivates it, clearing transfer and end data, instead of adding
                // another. A result of 0 or less counts as no row.
                int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT TOP 1 Id FROM project_manpower_assign WHERE plan_code = N'{pl}' AND emp_code = N'{e}' ORDER BY Id DESC");
                bool asNew = newId <= 0;
                if (!asNew)
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE project_manpower_assign SET project_code = N'{sp}', actual_salary = {FormatInvariant(salary)}, actual_allowances = {FormatInvariant(allowances)}, actual_total = {FormatInvariant(salary + allowances)},
                        start_date = {sd}, end_date = NULL, status = N'Active', transfer_to_project = NULL, transfer_date = NULL, notes = N'{notes}', is_deleted = 0,
                        modified_by = {App.UserCode}, modified_date = GETDATE() WHERE Id = {newId}");
                else
                {
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO project_manpower_assign (plan_code, project_code, emp_code, actual_salary, actual_allowances, actual_total,
                        start_date, status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{pl}', N'{sp}', N'{e}', {FormatInvariant(salary)}, {FormatInvariant(allowances)}, {FormatInvariant(salary + allowances)}, {sd}, N'Active', N'{notes}', 0,
                        {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Environment.MachineName)}')");
                    // The insert returns no Id, so the new row is read back with the same filter.
                    newId = DatabaseHelper.ExecuteScalar<int>($"SELECT TOP 1 Id FROM project_manpower_assign WHERE plan_code = N'{pl}' AND emp_code = N'{e}' ORDER BY Id DESC");
                }
                // The asNew flag tells the sync push whether this row was inserted or updated.
                ExcelImportHelper.PushRow(_syncService, "project_manpower_assign", $"Id = {newId}", asNew,
                    new System.Collections.Generic.Dictionary<string, object?> { ["plan_code"] = planCode, ["emp_code"] = empCode }, newId);

                // أخبر الوظيفة بشغلها (Filled لو اكتملت، وإلا Open — مثلاً بعد حذف التسكين «النشط» الأصلي)
                DatabaseHelper.ExecuteNonQuery($@"UPDATE project_manpower_plan SET status = CASE WHEN (SELECT COUNT(*) FROM project_manpower_assign WHERE plan_code = N'{pl}' AND ISNULL(is_deleted, 0) = 0 AND status = 'Active') >= ISNULL(headcount, 0) THEN N'Filled' ELSE N'Open' END,
                    modified_date = GETDATE() WHERE position_code = N'{pl}' AND ISNULL(status, N'') <> N'Cancelled'");
                ExcelImportHelper.PushRow(_syncService, "project_manpower_plan", "position_code = N'" + S(planCode) + "'", false, new System.Collections.Generic.Dictionary<string, object?> { ["position_code"] = planCode });

                // Runs ProjectDaySource.FollowSite for the employee and project, then invalidates
                // UserProjectScope. Setting _curProject records the new assignment on the page.
                ProjectDaySource.FollowSite(empCode, proj, _syncService);
                UserProjectScope.Invalidate();
                _curProject = proj;
                return "";
            }
            catch (Exception ex) { return (ar ? "حُفظ الموظف، لكن تعذّر تسكينه على المشروع: " : "The employee was saved, but could not be assigned to the project: ") + ex.Message; }
        }

        /// <summary>وظيفة المشروع للموظف: مخطّطة بنفس مسماه الوظيفي (إن تعدّدت يُفضَّل غير المكتملة)، وإلا يُنشأ صف «زيادة على البدجيت».</summary>
        private string PickProjectPlan(string sp)
        {
            // The selected job title id, possibly empty, decides which plans can match.
            string job = (cmbJobTitle.SelectedValue?.ToString() ?? "").Trim();
            string planNotDeleted = "ISNULL(p.is_deleted, 0) = 0 AND ISNULL(p.status, N'') <> N'Cancelled'";
            string activeCnt = "(SELECT COUNT(*) FROM project_manpower_assign a WHERE a.plan_code = p.position_code AND ISNULL(a.is_deleted, 0) = 0 AND a.status = 'Active')";
            // With a job title, plans match when their job_title_id, as text, equals it. Without
            // one, only plans with no job title and headcount 0 match, which is how over-budget
            // rows created below look.
            string jc = job.Length > 0 ? "CONVERT(NVARCHAR(50), p.job_title_id) = N'" + S(job) + "'" : "p.job_title_id IS NULL AND ISNULL(p.headcount, 0) = 0";
            // Plans with free seats (headcount above the active count) sort first, then by
            // position_code. Example: PMP-0001 with headcount 1 and 1 active loses to PMP-0002
            // with headcount 3 and 1 active.
            string existing = (DatabaseHelper.ExecuteScalar<string>($@"SELECT TOP 1 p.position_code FROM project_manpower_plan p
                WHERE p.project_code = N'{sp}' AND {planNotDeleted} AND {jc}
                ORDER BY CASE WHEN ISNULL(p.headcount, 0) > {activeCnt} THEN 0 ELSE 1 END, p.position_code") ?? "").Trim();
            if (existing.Length > 0) return existing;
            bool ar = _language == 0;
            string posName = job.Length > 0 ? (((cmbJobTitle.SelectedItem as LookupOption)?.Name ?? "").Trim()) : "";
            // With no job title or no display name, the new position is named "Additional".
            if (posName.Length == 0) posName = "Additional";
            // A non-numeric job id stores NULL in job_title_id.
            string jid = int.TryParse(job, out var _jid) ? _jid.ToString() : "NULL";
            string notes = S(ar ? "زيادة على البدجيت — أُنشئت من شاشة إضافة موظف" : "Over budget — created from Add Employee");
            // GenerateSequentialCode supplies the new code as @code for the insert, using prefix
            // "PMP-" and 4 as the remaining argument. Zero headcount and zero budgets mark the row
            // as over budget.
            string code = DatabaseHelper.GenerateSequentialCode("project_manpower_plan", "position_code", "PMP-", 4, $@"
                INSERT INTO project_manpower_plan (project_code, position_code, job_title_id, position_desc, headcount, budgeted_salary, budgeted_allowances, budgeted_total,
                    priority, status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                VALUES (N'{sp}', @code, {jid}, N'{S(posName)}', 0, 0, 0, 0, N'Normal', N'Open', N'{notes}', 0,
                    {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Environment.MachineName)}')") ?? "";
            // An empty code means creation failed. No sync push happens, and the caller shows its
            // own message.
            if (code.Length == 0) return "";
            ExcelImportHelper.PushRow(_syncService, "project_manpower_plan", "position_code = N'" + S(code) + "'", true,
                new System.Collections.Generic.Dictionary<string, object?> { ["position_code"] = code });
            return code;
        }

        /// <summary>
        /// The picker and its panel are shown only when more than one active, non-deleted
        /// subsidiary exists. The first query only counts rows, and the second loads code and Name
        /// for the picker.
        /// </summary>
        private void LoadSubsidiaries()
        {
            try
            {
                string nc = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT Id, ISNULL({nc}, aname) AS Name FROM subsidiaries WHERE   ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND is_active=1 ORDER BY sort_order, {nc}");
                if (dt.Rows.Count > 1)
                {
                    cmbSubsidiary.ItemsSource = LoadLookup($"SELECT code, ISNULL({nc}, aname) AS Name FROM subsidiaries WHERE   ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND is_active=1 ORDER BY sort_order, {nc}");
                    spSubsidiary.Visibility = Visibility.Visible;
                    var def = DatabaseHelper.ExecuteQuery("SELECT code FROM subsidiaries WHERE   is_default=1 AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                    // The subsidiary flagged is_default is preselected. With none flagged, nothing
                    // is selected.
                    if (def.Rows.Count > 0) cmbSubsidiary.SelectedValue = def.Rows[0]["code"];
                }
            }
            catch { }
        }

        /// <summary>
        /// Bank names come from the distinct non-empty values already stored on employees. The list
        /// is rebuilt through Items, and a failure leaves it empty.
        /// </summary>
        private void LoadEmployeeBanks()
        {
            try
            {
                cmbBankId.Items.Clear();
                var dt = DatabaseHelper.ExecuteQuery("SELECT DISTINCT emp_bank_name FROM employees WHERE emp_bank_name IS NOT NULL AND emp_bank_name <> '' ORDER BY emp_bank_name");
                foreach (DataRow row in dt.Rows)
                {
                    string val = row["emp_bank_name"]?.ToString() ?? "";
                    cmbBankId.Items.Add(val);
                }
            }
            catch { }
        }

        private void CmbCountry_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (cmbCountry.SelectedValue != null)
            {
                try
                {
                    string nc = _language == 0 ? "aname" : "ename";
                    string country = cmbCountry.SelectedValue?.ToString() ?? "";
                    // A numeric country code goes into the query unquoted, and any other code as a
                    // quoted N'' string.
                    string cc = long.TryParse(country, out var num) ? num.ToString() : "N'" + S(country) + "'";
                    cmbCity.ItemsSource = LoadLookup($"SELECT code, {nc} as Name FROM Cities WHERE country_code = {cc} ORDER BY code");
                    // The city selection is cleared so a city from the previous country is not
                    // kept.
                    cmbCity.SelectedIndex = -1;
                }
                catch { }
            }
            else
            {
                // Clearing the country empties the city list.
                cmbCity.ItemsSource = null;
            }
        }

        /// <summary>
        /// Calls the handler directly. Its body never reads the event args, so passing null is
        /// fine.
        /// </summary>
        private void LoadCities() => CmbCountry_Changed(cmbCountry, null);

        private void CmbLawCountry_Changed(object sender, SelectionChangedEventArgs e)
        {
            // A law country other than SA resets the worker category to "Default". The exit permit
            // policy is reapplied in every case.
            if (GetTag(cmbLawCountry) != "SA") SetComboByTag(cmbWorkerCategory, "Default");
            ApplyExitPermitPolicy();
        }

        private void CmbBankId_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Uses the selected item, or the typed text when the name is new.
            string bankName = (cmbBankId.SelectedItem as string ?? cmbBankId.Text)?.Trim() ?? "";
            if (!string.IsNullOrEmpty(bankName))
            {
                try
                {
                    // Copies the short name from any employee with the same bank name. When none
                    // is found, txtBankShort keeps its current text.
                    var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 ISNULL(bank_short_name,'') AS sn FROM employees WHERE emp_bank_name = N'{bankName.Replace("'", "''")}' AND bank_short_name IS NOT NULL AND bank_short_name <> ''");
                    if (dt.Rows.Count > 0)
                    {
                        txtBankShort.Text = dt.Rows[0]["sn"]?.ToString() ?? "";
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Maps the first column to Id, kept as the raw value, and the second to Name. A failing
        /// query returns an empty list, so callers always get a usable ItemsSource.
        /// </summary>
        private System.Collections.Generic.List<object> LoadLookup(string sql)
        {
            var items = new System.Collections.Generic.List<object>();
            try { foreach (DataRow dr in DatabaseHelper.ExecuteQuery(sql).Rows) items.Add(new LookupOption { Id = dr[0], Name = dr[1]?.ToString() ?? "" }); }
            catch { }
            return items;
        }
    }
}
