/*
 * Manages the tasks of one project in a WPF page. Choosing a project reloads its phases and its
 * task rows from project_tasks into _all. ApplyFilter then copies the rows that match the status,
 * priority and search filters into _items, which the grid shows. Selecting a grid row fills the
 * form and sets _editCode, and save, delete and approval all read it to decide which task they act
 * on; BtnNew_Click clears it. Writes build SQL from the form, record the change with SyncService
 * when one exists, then reload and reset the form, while dependency rules force Blocked and
 * prevent deleting a prerequisite.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects3
{
    /// <summary>
    /// المهام — project_tasks: مهام المشروع بمراحلها والمسؤول والأولوية والاعتماديات.
    /// نسبة الإنجاز تأتي من «إنجاز المهام» (task_progress)؛ مدير المشاريع يعتمد المعلّق من هنا.
    /// </summary>
    public partial class TasksPage : UserControl, IThemeable
    {
        /// <summary>
        /// Used by every query and by sync tracking, including the self-join that reads each task's
        /// prerequisite.
        /// </summary>
        private const string TABLE_NAME = "project_tasks";
        /// <summary>
        /// 0 selects Arabic captions and the aname/full_name_ar columns; any other value selects
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or its construction throws, and every sync
        /// call is then skipped.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Every loaded task of the current project, unfiltered; dashboard counts, dependency
        /// lookups and the delete check use this list, so filters never affect them.
        /// </summary>
        private readonly List<TaskItem> _all = new();
        /// <summary>
        /// The grid's bound collection, cleared and refilled by ApplyFilter rather than replaced.
        /// </summary>
        private readonly ObservableCollection<TaskItem> _items = new();
        /// <summary>
        /// Empty means the form describes a new task; otherwise it holds the code of the task being
        /// edited.
        /// </summary>
        private string _editCode = "";

        /// <summary>
        /// Statuses the form can set. PendingApproval is not among them, so it appears only as a
        /// filter choice and can't be picked in the form.
        /// </summary>
        private static readonly string[] Statuses = { "Todo", "InProgress", "Blocked", "OnHold", "Done" };

        public TasksPage()
        {
            InitializeComponent();
            // When access is refused the constructor returns here, so no language, theme, grid
            // binding or data is set up.
            if (!PermissionGate.RequireAccess(this, "projects", true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Set before any TaskItem exists, including the throwaway items LoadLookups creates to
            // get status captions.
            TaskItem.SetLanguage(_language);
            // Any failure is swallowed and leaves _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Bound once; later refreshes change the contents of _items instead of rebinding.
            dgData.ItemsSource = _items;
            // Lookups are bound before projects so the phase-independent combos already have items
            // when the form is reset.
            LoadLookups();
            LoadProjects();
            // Puts the form in new-task state with default values.
            BtnNew_Click(null, null);
        }

        /// <summary>
        /// Code of the selected project, or "" when none; queries filter on it and saving refuses
        /// to run without it.
        /// </summary>
        private string Proj => cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
        /// <summary>
        /// A null input becomes "" before it is passed on.
        /// </summary>
        private static string Safe(string s) => DatabaseHelper.SafeString(s ?? "");
        private string L(string ar, string en) => _language == 0 ? ar : en;

        #region Lookups & Data

        /// <summary>
        /// Column 0 of each row becomes the key and column 1 the shown text. A non-null none adds a
        /// leading entry with an empty key, meaning no value or no filter; null adds nothing. An
        /// empty table with a none value gives a list with only that entry.
        /// </summary>
        private static List<KeyValuePair<string, string>> Pairs(DataTable dt, string none)
        {
            var list = new List<KeyValuePair<string, string>>();
            if (none != null) list.Add(new KeyValuePair<string, string>("", none));
            foreach (DataRow r in dt.Rows)
                list.Add(new KeyValuePair<string, string>(r[0]?.ToString()?.Trim() ?? "", r[1]?.ToString()?.Trim() ?? ""));
            return list;
        }

        /// <summary>
        /// Key is used as SelectedValue and Value as the shown text; the first item is selected so
        /// a non-empty combo never starts blank.
        /// </summary>
        private static void Bind(ComboBox c, List<KeyValuePair<string, string>> items)
        {
            c.ItemsSource = items; c.DisplayMemberPath = "Value"; c.SelectedValuePath = "Key";
            if (items.Count > 0) c.SelectedIndex = 0;
        }

        private void LoadLookups()
        {
            string nameCol = _language == 0 ? "aname" : "ename", empCol = _language == 0 ? "full_name_ar" : "full_name_en";
            string none = L("— بدون —", "— None —"), all = L("— الكل —", "— All —");
            try
            {
                // Only active employees, shown as "code - name", with a fallback to the English
                // name when the localized one is null. A failed query leaves the combo unbound
                // without any message.
                Bind(cmbAssigned, Pairs(DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, emp_code + ' - ' + ISNULL({empCol}, full_name_en) FROM employees WHERE is_active=1 ORDER BY emp_code"), none));
            }
            catch { }
            try
            {
                // One priority query feeds both the form combo (with a None entry) and the filter
                // combo (with an All entry), ordered by sort_order.
                var pri = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL(icon,'') + ' ' + ISNULL({nameCol}, aname) FROM task_priorities WHERE is_deleted=0 ORDER BY sort_order");
                Bind(cmbPriority, Pairs(pri, none));
                Bind(cmbFilterPriority, Pairs(pri, all));
            }
            catch { }
            // Captions come from TaskItem.StatusDisplay by building a temporary item for each
            // status value.
            var st = Statuses.Select(x => new KeyValuePair<string, string>(x, new TaskItem { TaskStatus = x }.StatusDisplay)).ToList();
            Bind(cmbStatus, st);
            // Filter choices are All (empty key), the five form statuses, then PendingApproval.
            var fst = new List<KeyValuePair<string, string>> { new("", all) };
            fst.AddRange(st);
            fst.Add(new KeyValuePair<string, string>("PendingApproval", new TaskItem { TaskStatus = "PendingApproval" }.StatusDisplay));
            Bind(cmbFilterStatus, fst);
        }

        private void LoadProjects()
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // No None entry is passed, so the first project in descending code order is
                // selected automatically when any exist.
                Bind(cmbProject, Pairs(DatabaseHelper.ExecuteQuery(
                    $"SELECT code, code + ' - ' + ISNULL({nameCol}, aname) FROM projects WHERE is_deleted=0 ORDER BY code DESC"), null));
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Phases are limited to the chosen project; the task list is then reloaded and the form
        /// reset.
        /// </summary>
        private void CmbProject_Changed(object s, SelectionChangedEventArgs e)
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                Bind(cmbPhase, Pairs(DatabaseHelper.ExecuteQuery(
                    $"SELECT code, code + ' - ' + ISNULL({nameCol}, aname) FROM project_phases WHERE project_id=N'{Safe(Proj)}' AND is_deleted=0 ORDER BY sort_order, code"),
                    L("— بدون —", "— None —")));
            }
            catch { }
            // LoadData rebuilds the dependency list before BtnNew_Click resets its selection to
            // the first entry.
            LoadData();
            BtnNew_Click(null, null);
        }

        private void LoadData()
        {
            // Cleared even when no project is selected, so tasks from the previous project don't
            // linger.
            _all.Clear();
            if (Proj.Length > 0)
            {
                try
                {
                    string nameCol = _language == 0 ? "aname" : "ename", empCol = _language == 0 ? "full_name_ar" : "full_name_en";
                    // The self-join on the same project returns the prerequisite's code and
                    // status. Because it requires d.is_deleted = 0, a deleted prerequisite yields
                    // null dep_code and dep_status, which the mapping turns into "".
                    var dt = DatabaseHelper.ExecuteQuery($@"
                        SELECT t.*, ISNULL(e.{empCol}, e.full_name_en) AS assigned_name,
                               ISNULL(tp.{nameCol}, tp.aname) AS pri_name, ISNULL(tp.icon,'') AS pri_icon, ISNULL(tp.color,'#3B82F6') AS pri_color,
                               d.code AS dep_code, d.task_status AS dep_status
                        FROM {TABLE_NAME} t
                        LEFT JOIN employees e ON t.assigned_to = e.emp_code
                        LEFT JOIN task_priorities tp ON t.priority_id = tp.code
                        LEFT JOIN {TABLE_NAME} d ON d.project_id = t.project_id AND d.code = t.depends_on_task_id AND d.is_deleted = 0
                        WHERE t.project_id = N'{Safe(Proj)}' AND t.is_deleted = 0
                        ORDER BY t.code");
                    foreach (DataRow r in dt.Rows)
                        _all.Add(new TaskItem
                        {
                            DbId = Convert.ToInt32(r["Id"]),
                            ProjectId = r["project_id"]?.ToString()?.Trim() ?? "",
                            PhaseId = r["phase_id"]?.ToString()?.Trim() ?? "",
                            Code = r["code"]?.ToString()?.Trim() ?? "",
                            NameAr = r["aname"]?.ToString()?.Trim() ?? "",
                            NameEn = r["ename"]?.ToString()?.Trim() ?? "",
                            AssignedTo = r["assigned_to"]?.ToString()?.Trim() ?? "",
                            AssignedName = r["assigned_name"]?.ToString()?.Trim() ?? "",
                            PriorityId = r["priority_id"]?.ToString()?.Trim() ?? "",
                            PriorityName = r["pri_name"]?.ToString()?.Trim() ?? "",
                            PriorityIcon = r["pri_icon"]?.ToString()?.Trim() ?? "",
                            PriorityColor = r["pri_color"]?.ToString()?.Trim() ?? "#3B82F6",
                            DependsOnTaskId = r["depends_on_task_id"]?.ToString()?.Trim() ?? "",
                            DependsOnCode = r["dep_code"]?.ToString()?.Trim() ?? "",
                            DependsOnStatus = r["dep_status"]?.ToString()?.Trim() ?? "",
                            TaskStatus = r["task_status"]?.ToString()?.Trim() ?? "Todo",
                            StartDate = r["start_date"] != DBNull.Value ? Convert.ToDateTime(r["start_date"]) : null,
                            DueDate = r["due_date"] != DBNull.Value ? Convert.ToDateTime(r["due_date"]) : null,
                            EstimatedHours = r["estimated_hours"] != DBNull.Value ? Convert.ToDecimal(r["estimated_hours"]) : 0,
                            CompletionPct = r["completion_pct"] != DBNull.Value ? Convert.ToInt32(r["completion_pct"]) : 0,
                            Notes = r["notes"]?.ToString()?.Trim() ?? ""
                        });
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
            // Every loaded task is offered as a prerequisite, after a None entry with an empty
            // key. The task being edited is included as well, and BtnSave_Click rejects that
            // choice.
            var deps = new List<KeyValuePair<string, string>> { new("", L("— بدون —", "— None —")) };
            deps.AddRange(_all.Select(t => new KeyValuePair<string, string>(t.Code, t.Code + " - " + t.DisplayName)));
            // Bound by hand instead of through Bind, so no item is selected automatically here.
            cmbDependsOn.ItemsSource = deps; cmbDependsOn.DisplayMemberPath = "Value"; cmbDependsOn.SelectedValuePath = "Key";
            // The dashboard is computed from all tasks before the filter narrows what the grid
            // shows.
            UpdateDashboard();
            ApplyFilter();
        }

        private void Filter_Changed(object s, SelectionChangedEventArgs e) => ApplyFilter();

        private void TxtSearch_TextChanged(object s, TextChangedEventArgs e)
        {
            // The hint text shows only while the search box is empty.
            txtSearchHint.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            // Returns early while txtSearch is still null, so filter events raised before the page
            // is fully built do nothing.
            if (_items == null || txtSearch == null) return;
            // An empty key from the All entry means no filter on that field.
            string st = cmbFilterStatus.SelectedValue?.ToString() ?? "", pr = cmbFilterPriority.SelectedValue?.ToString() ?? "";
            string q = (txtSearch.Text ?? "").Trim();
            _items.Clear();
            // All three conditions must hold. The search is a case-insensitive substring match
            // over code, both names and the assignee's name, so "tsk-00" matches a task with code
            // "TSK-0003".
            foreach (var t in _all.Where(t => (st.Length == 0 || t.TaskStatus == st) && (pr.Length == 0 || t.PriorityId == pr)
                         && (q.Length == 0 || $"{t.Code} {t.NameAr} {t.NameEn} {t.AssignedName}".Contains(q, StringComparison.OrdinalIgnoreCase))))
                _items.Add(t);
            // Shows the filtered count, not the total.
            txtRecordsCount.Text = L($"{_items.Count} مهمة", $"{_items.Count} tasks");
        }

        private void UpdateDashboard()
        {
            // Counts use _all and ignore the filters. Tasks in PendingApproval or OnHold are
            // counted only in the total, unless they also fall under the overdue or blocked
            // counts.
            txtTotal.Text = _all.Count.ToString();
            txtTodo.Text = _all.Count(t => t.TaskStatus == "Todo").ToString();
            txtWorking.Text = _all.Count(t => t.TaskStatus == "InProgress").ToString();
            txtDone.Text = _all.Count(t => t.TaskStatus == "Done").ToString();
            // متأخر = فات الاستحقاق ولم تكتمل
            txtOverdue.Text = _all.Count(t => t.TaskStatus != "Done" && t.DueDate.HasValue && t.DaysLeft < 0).ToString();
            // محظور = حالة Blocked أو اعتمادية لم تكتمل
            txtBlocked.Text = _all.Count(t => t.TaskStatus != "Done" && (t.TaskStatus == "Blocked" || t.IsDepBlocked)).ToString();
        }

        #endregion

        #region Form

        /// <summary>
        /// The task chosen in cmbDependsOn, found in _all; null for the None entry or for a code
        /// that is not loaded.
        /// </summary>
        private TaskItem? DepTask => _all.FirstOrDefault(t => t.Code == (cmbDependsOn.SelectedValue?.ToString() ?? ""));

        /// <summary>
        /// A prerequisite that is not Done shows the warning and forces the status combo to
        /// Blocked. Picking a done task or None only hides the warning and leaves the status as it
        /// is.
        /// </summary>
        private void CmbDependsOn_Changed(object s, SelectionChangedEventArgs e)
        {
            var dep = DepTask;
            bool blocked = dep != null && dep.TaskStatus != "Done";
            bdDepWarning.Visibility = blocked ? Visibility.Visible : Visibility.Collapsed;
            if (!blocked) return;
            txtDepWarning.Text = L($"⚠️ هذه المهمة تعتمد على {dep!.Code} ولم تكتمل بعد — الحالة «محظور» حتى اكتمالها.",
                                   $"⚠️ This task depends on {dep!.Code}, which is not done yet — status is 'Blocked' until it completes.");
            cmbStatus.SelectedValue = "Blocked";
        }

        /// <summary>
        /// Parameters are nullable so other methods can call it directly with nulls. Clearing
        /// _editCode makes the next save an insert.
        /// </summary>
        private void BtnNew_Click(object? s, RoutedEventArgs? e)
        {
            _editCode = "";
            // Placeholder only; the real code is produced when the task is saved.
            txtCode.Text = L("(تلقائي)", "(Auto)");
            txtNameAr.Text = ""; txtNameEn.Text = ""; txtNotes.Text = "";
            txtEstHours.Text = "0"; txtCompletion.Text = "0%";
            if (cmbPhase.Items.Count > 0) cmbPhase.SelectedIndex = 0;
            if (cmbAssigned.Items.Count > 0) cmbAssigned.SelectedIndex = 0;
            if (cmbPriority.Items.Count > 0) cmbPriority.SelectedIndex = 0;
            if (cmbDependsOn.Items.Count > 0) cmbDependsOn.SelectedIndex = 0;
            cmbStatus.SelectedValue = "Todo";
            // New tasks default to starting today and being due seven days later, written as
            // yyyy-MM-dd text.
            dpStart.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpDue.Text = DateTime.Today.AddDays(7).ToString("yyyy-MM-dd");
            // Approval buttons never show for a new task.
            btnApprove.Visibility = btnReturn.Visibility = Visibility.Collapsed;
            // Clearing the grid selection raises SelectionChanged, and the handler ignores it
            // because the selected item is then not a TaskItem.
            dgData.SelectedItem = null;
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Null or non-task selections leave the form unchanged.
            if (dgData.SelectedItem is not TaskItem t) return;
            _editCode = t.Code;
            txtCode.Text = t.Code;
            txtNameAr.Text = t.NameAr; txtNameEn.Text = t.NameEn; txtNotes.Text = t.Notes;
            // If the stored code is not in the combo's list, for example an employee who is no
            // longer active, the combo is left with no selection.
            cmbPhase.SelectedValue = t.PhaseId;
            cmbAssigned.SelectedValue = t.AssignedTo;
            cmbPriority.SelectedValue = t.PriorityId;
            cmbDependsOn.SelectedValue = t.DependsOnTaskId;
            // Set after the dependency combo, so the task's stored status replaces any Blocked
            // that the dependency change forced.
            cmbStatus.SelectedValue = t.TaskStatus;
            dpStart.Text = t.StartDate?.ToString("yyyy-MM-dd") ?? "";
            dpDue.Text = t.DueDate?.ToString("yyyy-MM-dd") ?? "";
            // The invariant culture and "0.##" give "2.5" for 2.50 and "8" for 8, matching the
            // invariant parse on save.
            txtEstHours.Text = t.EstimatedHours.ToString("0.##", CultureInfo.InvariantCulture);
            // Display only; saving never reads txtCompletion.
            txtCompletion.Text = t.CompletionDisplay;
            // Approve and Return show only for a PendingApproval task and only when the current
            // user is an approver.
            bool pending = t.TaskStatus == "PendingApproval" && TaskApproval.IsApprover();
            btnApprove.Visibility = btnReturn.Visibility = pending ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Validates the form, derives status and percent, runs an UPDATE or an INSERT, records
        /// sync data, then reloads and resets.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool isEdit = _editCode.Length > 0;
            // Editing needs edit permission and adding needs add permission.
            if (isEdit ? !PermissionGate.CanEdit("projects") : !PermissionGate.CanAdd("projects")) { msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            try
            {
                string proj = Proj;
                if (proj.Length == 0) { msgs.Show(L("يرجى اختيار المشروع", "Select a project")); return; }
                string nameAr = txtNameAr.Text?.Trim() ?? "", nameEn = txtNameEn.Text?.Trim() ?? "";
                if (nameAr.Length == 0 && nameEn.Length == 0) { msgs.Show(L("يرجى إدخال اسم المهمة", "Enter the task name")); txtNameAr.Focus(); return; }
                // An empty or unparsable date is stored as NULL without any message; the order of
                // the dates is checked only when both parse.
                DateTime? start = DateTime.TryParse(dpStart.Text, out var sd) ? sd : null;
                DateTime? due = DateTime.TryParse(dpDue.Text, out var dd) ? dd : null;
                if (start.HasValue && due.HasValue && due.Value.Date < start.Value.Date) { msgs.Show(L("تاريخ الاستحقاق قبل تاريخ البداية", "The due date is before the start date")); return; }
                // Invalid or negative hours become 0 without a message, so both "abc" and "-3"
                // save as 0.
                if (!decimal.TryParse((txtEstHours.Text ?? "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var est) || est < 0) est = 0;

                string dep = cmbDependsOn.SelectedValue?.ToString() ?? "";
                // Only a direct self-reference is checked here.
                if (isEdit && dep == _editCode) { msgs.Show(L("لا يمكن أن تعتمد المهمة على نفسها", "A task cannot depend on itself")); return; }
                var current = _all.FirstOrDefault(t => t.Code == _editCode);
                string status = cmbStatus.SelectedValue?.ToString() ?? current?.TaskStatus ?? "Todo";
                var depTask = DepTask;
                // An unfinished prerequisite refuses InProgress and Done. Any other chosen status,
                // such as OnHold, is saved as Blocked.
                if (depTask != null && depTask.TaskStatus != "Done")
                {
                    if (status == "InProgress" || status == "Done")
                    {
                        msgs.Show(L($"لا يمكن بدء المهمة أو إكمالها قبل اكتمال المهمة {depTask.Code}", $"The task cannot start or finish before {depTask.Code} is done"));
                        return;
                    }
                    status = "Blocked";
                }
                // Done always stores 100; any other status keeps the loaded percent, or 0 for a
                // new task. A task at 40 saved as OnHold stays at 40, and saved as Done it becomes
                // 100.
                int pct = status == "Done" ? 100 : current?.CompletionPct ?? 0;

                string phase = cmbPhase.SelectedValue?.ToString() ?? "", assigned = cmbAssigned.SelectedValue?.ToString() ?? "", pri = cmbPriority.SelectedValue?.ToString() ?? "";
                // Dates become quoted yyyy-MM-dd literals, or NULL when missing.
                string startSql = start.HasValue ? $"'{start.Value:yyyy-MM-dd}'" : "NULL", dueSql = due.HasValue ? $"'{due.Value:yyyy-MM-dd}'" : "NULL";
                // The invariant culture makes the decimal separator a period in the SQL whatever
                // the user's culture.
                string estSql = est.ToString(CultureInfo.InvariantCulture), notes = txtNotes.Text?.Trim() ?? "";
                // Empty optional values such as phase, assignee, priority and dependency are
                // stored as NULL rather than as empty strings.
                string N(string v) => v.Length > 0 ? $"N'{Safe(v)}'" : "NULL";
                string code = _editCode;
                if (isEdit)
                {
                    // Limited to the current project and to rows that are not deleted. ISNULL
                    // keeps an existing actual_end_date, so it is set only the first time the task
                    // is saved as Done.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET phase_id={N(phase)}, aname=N'{Safe(nameAr)}', ename=N'{Safe(nameEn)}',
                        assigned_to={N(assigned)}, priority_id={N(pri)}, depends_on_task_id={N(dep)}, task_status=N'{status}',
                        start_date={startSql}, due_date={dueSql}, estimated_hours={estSql}, completion_pct={pct}, notes=N'{Safe(notes)}'
                        {(status == "Done" ? ", actual_end_date=ISNULL(actual_end_date, GETDATE())" : "")},
                        modified_by={App.UserCode}, modified_date=GETDATE()
                        WHERE code=N'{Safe(code)}' AND project_id=N'{Safe(proj)}' AND is_deleted=0");
                }
                else
                {
                    // The insert text uses an @code placeholder; GenerateSequentialCode is given
                    // the "TSK-" prefix, a width of 4 and a per-project scope filter, and its
                    // result becomes the new task's code. A task created as Done gets its end date
                    // now, and actual_hours starts at 0.
                    code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "TSK-", 4, $@"INSERT INTO {TABLE_NAME}
                        (project_id, phase_id, code, aname, ename, assigned_to, priority_id, depends_on_task_id, task_status, start_date, due_date,
                         actual_end_date, estimated_hours, actual_hours, completion_pct, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{Safe(proj)}', {N(phase)}, @code, N'{Safe(nameAr)}', N'{Safe(nameEn)}', {N(assigned)}, {N(pri)}, {N(dep)}, N'{status}', {startSql}, {dueSql},
                         {(status == "Done" ? "GETDATE()" : "NULL")}, {estSql}, 0, {pct}, N'{Safe(notes)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Safe(Environment.MachineName)}')",
                        scopeFilter: $"project_id=N'{Safe(proj)}'");
                }
                // The sync record is built from the form values; updates pass the same object as
                // both arguments.
                if (_syncService != null)
                {
                    var d = new
                    {
                        project_id = proj, phase_id = phase, code, aname = nameAr, ename = nameEn, assigned_to = assigned, priority_id = pri,
                        depends_on_task_id = dep, task_status = status, start_date = start?.ToString("yyyy-MM-dd"), due_date = due?.ToString("yyyy-MM-dd"),
                        estimated_hours = est, completion_pct = pct, notes, is_deleted = false
                    };
                    if (isEdit) _syncService.TrackUpdate(TABLE_NAME, 0, d, d); else _syncService.TrackInsert(TABLE_NAME, 0, d);
                }
                // A new task's message includes its generated code.
                UpdateStatus(isEdit ? L("✅ تم التحديث", "✅ Updated") : L("✅ تم الحفظ: ", "✅ Saved: ") + code, true);
                // Reload first so the reset form sees the fresh dependency list.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Deletion is soft: the row is flagged with is_deleted=1, not removed.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Does nothing when no task is selected.
            if (_editCode.Length == 0) return;
            if (!PermissionGate.CanDelete("projects")) { msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            // Refuses while any loaded task names this one as its prerequisite. If TSK-0004 and
            // TSK-0007 depend on it, both codes are listed in the message.
            var dependents = _all.Where(t => t.DependsOnTaskId == _editCode).Select(t => t.Code).ToList();
            if (dependents.Count > 0)
            {
                msgs.Show(L($"لا يمكن حذف المهمة — تعتمد عليها: {string.Join(", ", dependents)}", $"Cannot delete — these tasks depend on it: {string.Join(", ", dependents)}"));
                return;
            }
            if (!msk_ask.Show(L($"هل تريد حذف المهمة {_editCode}؟", $"Delete task {_editCode}?"))) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{Safe(_editCode)}' AND project_id=N'{Safe(Proj)}'");
                // The sync record carries only the project, the code and the deleted flag.
                if (_syncService != null) { var d = new { project_id = Proj, code = _editCode, is_deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, d, d); }
                UpdateStatus(L("✅ تم الحذف", "✅ Deleted"), true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Approval (projects manager)

        private void BtnApprove_Click(object s, RoutedEventArgs e) => Decide(true);
        private void BtnReturn_Click(object s, RoutedEventArgs e) => Decide(false);

        /// <summary>
        /// Both approval buttons end here, which checks the selection and the approver again.
        /// Approving asks for confirmation with the pending summary; returning asks for a reason.
        /// It then reports the count returned by DecideAllPending.
        /// </summary>
        private void Decide(bool approve)
        {
            if (_editCode.Length == 0 || !TaskApproval.IsApprover()) return;
            string reason = "";
            if (approve)
            {
                if (!msk_ask.Show(L("اعتماد التحديثات المعلّقة؟\n", "Approve the pending updates?\n") + TaskApproval.PendingSummary(Proj, _editCode, _language))) return;
            }
            else
            {
                string? r = AskReason(this, _language);
                // null means the dialog was cancelled; an empty reason from OK still goes ahead.
                if (r == null) return;
                reason = r;
            }
            try
            {
                int n = TaskApproval.DecideAllPending(Proj, _editCode, approve, reason, _syncService);
                UpdateStatus(approve ? L($"✅ اعتُمد {n} تحديث", $"✅ {n} update(s) approved") : L($"↩ أُعيد {n} تحديث", $"↩ {n} update(s) returned"), true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>يسأل عن سبب الإرجاع؛ null عند الإلغاء.</summary>
        public static string? AskReason(FrameworkElement owner, int language)
        {
            bool ar = language == 0;
            // Builds a modal dialog in code, centred on the window that hosts owner and mirrored
            // right-to-left for Arabic.
            var w = new Window
            {
                Title = ar ? "إرجاع التحديث" : "Return the update", Width = 420, SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner,
                FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
                Owner = Window.GetWindow(owner)
            };
            var p = new StackPanel { Margin = new Thickness(16) };
            p.Children.Add(new TextBlock { Text = ar ? "سبب الإرجاع:" : "Reason for returning:", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) });
            // AcceptsReturn lets Enter add a new line inside the box instead of pressing the
            // default button.
            var tb = new TextBox { Height = 60, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true };
            p.Children.Add(tb);
            var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 12, 0, 0) };
            var ok = new Button { Content = ar ? "موافق" : "OK", Width = 100, Height = 32, Margin = new Thickness(6), IsDefault = true };
            var cancel = new Button { Content = ar ? "إلغاء" : "Cancel", Width = 100, Height = 32, Margin = new Thickness(6), IsCancel = true };
            // Only OK sets DialogResult to true; Cancel is IsCancel, so it or Esc closes the
            // dialog with a false result.
            ok.Click += (_, _) => w.DialogResult = true;
            row.Children.Add(ok); row.Children.Add(cancel);
            p.Children.Add(row);
            w.Content = p;
            // Focus goes to the text box as soon as the dialog appears, so typing can start at
            // once.
            w.Loaded += (_, _) => tb.Focus();
            // Returns the trimmed text when OK was pressed, otherwise null.
            return w.ShowDialog() == true ? (tb.Text ?? "").Trim() : null;
        }

        #endregion

        #region Chrome

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window takes this page's theme and is shown modally.
            var hw = new TasksHelpWindow(_language) { Owner = Window.GetWindow(this) };
            hw.ApplyTheme(_isDarkMode);
            hw.ShowDialog();
        }

        /// <summary>
        /// Only hides the control; it stays loaded and keeps its state.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // A desktop host window closes the page itself; otherwise the page detaches from a
            // ContentControl parent.
            if (Window.GetWindow(this) is desktop dsk) { dsk.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored, so the status text and indicator are still updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Parses a hex string into a new brush on each call.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Swaps the brushes stored under fixed keys in the page's Resources. mainGrid and cardForm
        /// get their backgrounds set directly, and the grid's items are refreshed so rows are
        /// redrawn.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Arabic mirrors the whole page right-to-left; every caption, label and column header is
        /// then set for the chosen language, and the dependency column uses an icon in both.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = L("المهام", "Tasks");
            txtPageSubtitle.Text = L("مهام المشروع: المسؤول والأولوية والاعتماديات والإنجاز", "Project tasks: assignee, priority, dependencies and progress");
            lblProject.Text = L("📁 المشروع:", "📁 Project:"); lblFilterStatus.Text = L("🚦 الحالة:", "🚦 Status:"); lblFilterPriority.Text = L("🔥 الأولوية:", "🔥 Priority:");
            txtSearchHint.Text = L("بحث بالكود أو الاسم أو المسؤول", "Search by code, name or assignee");
            lblCode.Text = L("🔢 الكود:", "🔢 Code:"); lblNameAr.Text = L("📝 الاسم عربي:", "📝 Arabic name:"); lblNameEn.Text = L("📝 الاسم إنجليزي:", "📝 English name:");
            lblPhase.Text = L("🧩 المرحلة:", "🧩 Phase:"); lblAssigned.Text = L("👤 المسؤول:", "👤 Assigned to:"); lblPriority.Text = L("🔥 الأولوية:", "🔥 Priority:");
            lblStatus.Text = L("🚦 الحالة:", "🚦 Status:"); lblDependsOn.Text = L("🔗 تعتمد على:", "🔗 Depends on:");
            lblStartDate.Text = L("📅 البداية:", "📅 Start:"); lblDueDate.Text = L("⏰ الاستحقاق:", "⏰ Due:");
            lblEstHours.Text = L("⏱️ الساعات المقدرة:", "⏱️ Est. hours:"); lblCompletion.Text = L("📈 الإنجاز:", "📈 Completion:"); lblNotes.Text = L("🗒️ ملاحظات:", "🗒️ Notes:");
            txtSaveBtn.Text = L("حفظ", "Save"); txtNewBtn.Text = L("جديد", "New"); txtDeleteBtn.Text = L("حذف", "Delete");
            txtApproveBtn.Text = L("اعتماد الإنجاز", "Approve"); txtReturnBtn.Text = L("إرجاع", "Return");
            lblTotal.Text = L("الإجمالي", "Total"); lblTodo.Text = L("للتنفيذ", "Todo"); lblWorking.Text = L("جاري", "Working");
            lblDone.Text = L("مكتمل", "Done"); lblOverdue.Text = L("متأخر", "Overdue"); lblBlocked.Text = L("محظور", "Blocked");
            lblGridTitle.Text = L("مهام المشروع", "Project Tasks");
            colCode.Header = L("الكود", "Code"); colName.Header = L("المهمة", "Task"); colAssigned.Header = L("المسؤول", "Assigned to");
            colPriority.Header = L("الأولوية", "Priority"); colStatus.Header = L("الحالة", "Status"); colDue.Header = L("الاستحقاق", "Due");
            colDaysLeft.Header = L("المتبقي", "Left"); colCompletion.Header = L("الإنجاز", "Completion"); colDep.Header = "🔗";
            txtStatus.Text = L("جاهز", "Ready");
        }

        #endregion
    }
}
