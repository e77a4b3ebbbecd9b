/*
 * Lets a user pick a project and one of its tasks that is not Done, shows that task's details, and
 * records dated progress updates into the task_progress table. Each update holds a new percentage,
 * hours spent and notes, and each task keeps at most one active row per work day. A project change
 * reloads the task list, and a task change reloads both the info card and the log grid. Every
 * save, approval, return or delete writes the log row, queues the change with SyncService when one
 * exists, asks TaskApproval to resync the task from its log, and then reloads the log, the info
 * card and the task list. Updates by users who are not approvers stay Pending until an approver
 * approves or returns them from the grid. _currentTaskPct is the baseline for every save check,
 * and _editRowId is the log row that delete acts on.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Helpers;
using Work_Hub.Windows;
using Work_Hub.Services;
using Work_Hub.Interfaces;
using PrintPreviewWindow = Work_Hub.Tools.PrintPreviewWindow;

namespace Work_Hub.Projects.Projects3
{
    public partial class TaskProgressPage : UserControl, IThemeable
    {
        /// <summary>
        /// Log table used by every query on this page and named in every sync-queue entry.
        /// </summary>
        private const string TABLE_NAME = "task_progress";
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Bound to dgData in the constructor. LoadLog clears and refills this same instance, so
        /// the grid keeps its binding.
        /// </summary>
        private ObservableCollection<ProgressLogItem> _items = new();
        /// <summary>
        /// Stays null when there is no connection string or when construction throws. Every sync
        /// call checks for null first, so saving still works without sync.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Id of the log row picked in the grid. 0 means none is picked, and BtnDeleteLog_Click
        /// then refuses to run. LoadLog and every approve or return reset it.
        /// </summary>
        private int _editRowId = 0;
        /// <summary>
        /// Completion percentage of the selected task as read by LoadTaskInfo. Save compares the
        /// new value against it, and new log rows store it as old_pct.
        /// </summary>
        private int _currentTaskPct = 0;

        public TaskProgressPage()
        {
            InitializeComponent();
            // When access is refused the constructor returns here, so the page gets no data, no
            // language or theme, and no grid source.
            if (!PermissionGate.RequireAccess(this, "projects", true)) return;
            this.Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // A failure while building the sync service is swallowed so the page still opens
            // without sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            dpDate.Text = DateTime.Today.ToString("yyyy-MM-dd");

            // Selecting the first project can cascade through the selection handlers into
            // LoadTasks, LoadTaskInfo and LoadLog. _items is the same instance throughout, so
            // binding it at the end still shows any rows already loaded.
            LoadProjects();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
        }

        #region Data Loading
        private void LoadProjects()
        {
            try
            {
                // Language 0 reads the Arabic name column aname. Otherwise it reads ename, and
                // ISNULL falls back to aname when the English name is null.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, aname) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                var items = new List<KeyValuePair<string, string>>();
                // Key is the trimmed project code, used as SelectedValue, and Value is the display
                // text. For example code P12 named Tower gives Key "P12" and Value "P12 - Tower".
                foreach (DataRow r in dt.Rows)
                    items.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["code"]?.ToString()?.Trim() + " - " + r["pname"]?.ToString()?.Trim()));
                cmbProject.ItemsSource = items;
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";
                // With no projects the combo stays empty and no task is loaded. Query errors are
                // swallowed, leaving the combo as it was.
                if (items.Count > 0) cmbProject.SelectedIndex = 0;
            }
            catch { }
        }

        private void CmbProject_Changed(object s, SelectionChangedEventArgs e) => LoadTasks();

        /// <summary>
        /// keepCode is the task to reselect after a refresh. If it is empty or not in the new list,
        /// the first task is selected instead.
        /// </summary>
        private void LoadTasks(string keepCode = "")
        {
            string projCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
            // With no project selected, the task combo keeps whatever items it had before.
            if (string.IsNullOrEmpty(projCode)) return;
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // Tasks whose task_status is Done are left out. After a refresh, a task that is
                // now Done cannot be kept selected, so the first remaining task is chosen.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, aname) AS tname, task_status, completion_pct " +
                    $"FROM project_tasks WHERE project_id=N'{DatabaseHelper.SafeString(projCode)}' AND is_deleted=0 AND task_status<>'Done' ORDER BY code");
                var items = new List<KeyValuePair<string, string>>();
                foreach (DataRow r in dt.Rows)
                {
                    // A null completion_pct is shown as 0. A row appears as, for example, "T3 -
                    // Design (40%)".
                    int pct = r["completion_pct"] != DBNull.Value ? Convert.ToInt32(r["completion_pct"]) : 0;
                    items.Add(new KeyValuePair<string, string>(
                        r["code"]?.ToString()?.Trim() ?? "",
                        $"{r["code"]?.ToString()?.Trim()} - {r["tname"]?.ToString()?.Trim()} ({pct}%)"));
                }
                cmbTask.ItemsSource = items;
                cmbTask.DisplayMemberPath = "Value";
                cmbTask.SelectedValuePath = "Key";
                // تحديد المهمة المطلوبة (بعد إدخال تحديث مثلاً) بدل الأولى
                if (!string.IsNullOrEmpty(keepCode) && items.Any(i => i.Key == keepCode))
                    cmbTask.SelectedValue = keepCode;
                else if (items.Count > 0) cmbTask.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Both methods read the same cmbTask selection. LoadTaskInfo sets _currentTaskPct, which
        /// later save checks rely on.
        /// </summary>
        private void CmbTask_Changed(object s, SelectionChangedEventArgs e) { LoadTaskInfo(); LoadLog(); }

        private void LoadTaskInfo()
        {
            string taskCode = cmbTask.SelectedValue?.ToString()?.Trim() ?? "";
            // With no task selected, the card and the baseline are reset to empty and zero values.
            if (string.IsNullOrEmpty(taskCode)) { ClearTaskInfo(); return; }
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The task is matched on both its code and the selected project's code.
                string projectCodeSafe = DatabaseHelper.SafeString(cmbProject.SelectedValue?.ToString()?.Trim() ?? "");
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT t.task_status, t.completion_pct, t.due_date, t.estimated_hours, t.actual_hours,
                        ISNULL(tp.{nameCol}, tp.aname) AS pri_name, ISNULL(tp.icon,'') AS pri_icon,
                        ISNULL(e.{empNameCol}, e.full_name_en) AS assigned_name
                    FROM project_tasks t
                    LEFT JOIN task_priorities tp ON t.priority_id = tp.code
                    LEFT JOIN employees       e  ON t.assigned_to = e.emp_code
                    WHERE t.code=N'{DatabaseHelper.SafeString(taskCode)}' AND t.project_id=N'{projectCodeSafe}' AND t.is_deleted=0");
                // When no row matches, the card keeps its previous values and _currentTaskPct is
                // not changed.
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    _currentTaskPct = r["completion_pct"] != DBNull.Value ? Convert.ToInt32(r["completion_pct"]) : 0;
                    string status = r["task_status"]?.ToString()?.Trim() ?? "";
                    txtTaskStatus.Text = status;
                    txtTaskPriority.Text = $"{r["pri_icon"]} {r["pri_name"]}";
                    // A null assigned name is shown as an em dash.
                    txtTaskAssigned.Text = r["assigned_name"]?.ToString()?.Trim() ?? "—";
                    txtTaskDue.Text = r["due_date"] != DBNull.Value ? Convert.ToDateTime(r["due_date"]).ToString("yyyy-MM-dd") : "—";
                    decimal est = r["estimated_hours"] != DBNull.Value ? Convert.ToDecimal(r["estimated_hours"]) : 0;
                    decimal act = r["actual_hours"] != DBNull.Value ? Convert.ToDecimal(r["actual_hours"]) : 0;
                    // F0 drops the fractions, so actual 12.4 against an estimate of 40 shows as
                    // "12/40h".
                    txtTaskHours.Text = $"{act:F0}/{est:F0}h";
                    txtCurrentPct.Text = $"{_currentTaskPct}%";
                    // The new-percentage box is prefilled with the current value. Saving it
                    // unchanged then needs hours above zero, or must be the completion case, to
                    // pass the no-change check.
                    txtNewPct.Text = _currentTaskPct.ToString();
                    UpdateProgressBar(_currentTaskPct);
                }
            }
            catch { ClearTaskInfo(); }
        }

        /// <summary>
        /// Resets every displayed field and _currentTaskPct to 0, so a save made afterwards uses 0
        /// as the old percentage.
        /// </summary>
        private void ClearTaskInfo()
        {
            _currentTaskPct = 0;
            txtTaskStatus.Text = "—"; txtTaskPriority.Text = "—"; txtTaskAssigned.Text = "—";
            txtTaskDue.Text = "—"; txtTaskHours.Text = "0/0h"; txtCurrentPct.Text = "0%";
            txtNewPct.Text = "0"; UpdateProgressBar(0);
        }

        private void UpdateProgressBar(int pct)
        {
            // 1.6 pixels per percent: 100 gives 160 px and 45 gives 72 px.
            barProgress.Width = pct * 1.6; // 160px width bar
            // Color bands: 80 and above green, 50 to 79 amber, 25 to 49 orange, below 25 red. For
            // example 60 shows amber (#F59E0B).
            barProgress.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(
                pct >= 80 ? "#22C55E" : pct >= 50 ? "#F59E0B" : pct >= 25 ? "#F97316" : "#EF4444"));
        }

        private void LoadLog()
        {
            // The grid is cleared and the edit row reset before the task check, so an empty task
            // selection leaves an empty log with nothing selected for delete.
            _items.Clear(); _editRowId = 0;
            string taskCode = cmbTask.SelectedValue?.ToString()?.Trim() ?? "";
            if (string.IsNullOrEmpty(taskCode)) return;
            try
            {
                string projectCodeSafe = DatabaseHelper.SafeString(cmbProject.SelectedValue?.ToString()?.Trim() ?? "");
                // The user name comes from the pass table, joined where created_by equals that
                // table's code cast to an integer.
                string nameCol = "name";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT tp.*, ISNULL(e.{nameCol}, e.name) AS user_name
                    FROM {TABLE_NAME} tp
                    LEFT JOIN pass e ON tp.created_by = CAST(e.code AS INT)
                    WHERE tp.task_id=N'{DatabaseHelper.SafeString(taskCode)}'
                      AND tp.project_id = N'{projectCodeSafe}'
                      AND tp.is_deleted=0
                    ORDER BY tp.progress_date DESC, tp.Id DESC");
                foreach (DataRow r in dt.Rows)
                    _items.Add(new ProgressLogItem
                    {
                        RowId = r["Id"] != DBNull.Value ? Convert.ToInt32(r["Id"]) : 0,
                        DbId = r["task_id"]?.ToString()?.Trim() ?? "",
                        ProgressDate = Convert.ToDateTime(r["progress_date"]),
                        OldPct = r["old_pct"] != DBNull.Value ? Convert.ToInt32(r["old_pct"]) : 0,
                        NewPct = r["new_pct"] != DBNull.Value ? Convert.ToInt32(r["new_pct"]) : 0,
                        HoursSpent = r["hours_spent"] != DBNull.Value ? Convert.ToDecimal(r["hours_spent"]) : 0,
                        UserName = r["user_name"]?.ToString()?.Trim() ?? "",
                        Notes = r["notes"]?.ToString()?.Trim() ?? "",
                        ApprovalStatus = r.Table.Columns.Contains("approval_status") ? r["approval_status"]?.ToString()?.Trim() ?? "" : ""
                    });
                txtRecordsCount.Text = (_language == 0) ? $"{_items.Count} تحديث" : $"{_items.Count} updates";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        #region Save / Edit Progress
        /// <summary>
        /// يعيد ضبط المهمة في الجدول الأصلي حسب سجل التحديثات.
        /// </summary>
        private int ResyncTaskFromLog(string taskCode)
        {
            string projectCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
            // Passes the selected project code with the given task code. The save path treats a 0
            // result, when no row existed for that day beforehand, as a task that could not be
            // updated.
            return TaskApproval.ResyncTask(projectCode, taskCode, _syncService);
        }

        /// <summary>
        /// Validates the inputs against _currentTaskPct, then either merges into that day's row or
        /// inserts a new one. It then resyncs the task from its log, reloads everything, and
        /// reports whether the update was applied or left Pending.
        /// </summary>
        private void BtnSaveProgress_Click(object s, RoutedEventArgs e)
        {
            try
            {
                string taskCode = cmbTask.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(taskCode)) { msgs.Show(_language == 0 ? "يرجى اختيار المهمة" : "Select a task"); return; }
                // التحقق من النسبة الجديدة
                if (!int.TryParse(txtNewPct.Text?.Trim(), out int newPct))
                {
                    msgs.Show(_language == 0 ? "نسبة الإنجاز يجب أن تكون رقماً من 0 إلى 100" : "Progress must be a number from 0 to 100");
                    return;
                }
                if (newPct < 0 || newPct > 100)
                {
                    msgs.Show(_language == 0 ? "نسبة الإنجاز من 0 إلى 100 فقط" : "Progress must be between 0 and 100");
                    return;
                }
                // التحقق من الساعات
                if (!decimal.TryParse(txtHoursSpent.Text?.Trim(), out decimal hoursSpent) || hoursSpent < 0)
                {
                    msgs.Show(_language == 0 ? "الساعات يجب أن تكون رقماً غير سالب" : "Hours must be a non-negative number");
                    return;
                }
                DateTime progressDate;
                // A date that cannot be parsed falls back to today.
                if (!DateTime.TryParse(dpDate.Text, out var gd)) gd = DateTime.Today;
                progressDate = gd;
                // Only the calendar day is compared, so today is allowed and tomorrow is rejected.
                if (progressDate.Date > DateTime.Today)
                {
                    msgs.Show(_language == 0 ? "لا يمكن تسجيل تحديث بتاريخ مستقبلي" : "A progress update cannot be dated in the future");
                    return;
                }
                string progressDateStr = progressDate.ToString("yyyy-MM-dd");
                string notes = txtProgressNotes.Text?.Trim() ?? "";
                string notesSafe = DatabaseHelper.SafeString(notes);

                // حالة المهمة الحالية
                string taskStatus = txtTaskStatus.Text?.Trim() ?? "";
                // Lets a zero-hour save go through when the task is already at 100 but its status
                // is neither Done nor PendingApproval. For example: current 100, new 100, 0 hours,
                // status "In Progress".
                bool isTaskCompleteAction = newPct >= 100 && _currentTaskPct >= 100
                    && taskStatus != "Done" && taskStatus != "PendingApproval";

                // Rejects a save that changes nothing: the same percentage and zero hours, unless
                // it is the completion case above.
                if (newPct == _currentTaskPct && hoursSpent <= 0 && !isTaskCompleteAction)
                {
                    msgs.Show(_language == 0 ? "لا يوجد تغيير: النسبة كما هي والساعات صفر" : "Nothing changed: same percentage and zero hours");
                    return;
                }
                // منع ادعاء إنجاز بلا أثر: رفع النسبة مع صفر ساعات و بدون ملاحظة
                if (newPct > _currentTaskPct && hoursSpent <= 0 && string.IsNullOrEmpty(notes))
                {
                    msgs.Show(_language == 0
                        ? $"لا يمكن رفع الإنجاز من {_currentTaskPct}% إلى {newPct}% بدون عمل مسجَّل.\nأدخل الساعات المبذولة، أو اكتب ملاحظة توضّح سبب الرفع."
                        : $"Progress cannot rise from {_currentTaskPct}% to {newPct}% with no recorded work.\nEnter the hours spent, or add a note explaining the increase.");
                    return;
                }
                // تأكيد عند التراجع
                if (newPct < _currentTaskPct)
                    if (!msk_ask.Show(_language == 0
                        ? $"النسبة هتقل من {_currentTaskPct}% إلى {newPct}%. متأكد؟"
                        : $"Progress will drop from {_currentTaskPct}% to {newPct}%. Continue?")) return;

                string projCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // تحديث غير المعتمِد يبقى معلقاً حتى اعتماد مدير المشاريع
                bool isManager = TaskApproval.IsApprover();
                string approvalStatus = isManager ? "Approved" : "Pending";
                string approver = isManager ? TaskApproval.ApproverStamp : "";

                // توحيد سجل اليوم: المحور تاريخ العمل — تاريخ واحد = سجل واحد مع دمج الساعات.
                string dayKeyPred = $@"LTRIM(RTRIM(task_id))=N'{DatabaseHelper.SafeString(taskCode)}'
                        AND project_id=N'{DatabaseHelper.SafeString(projCode)}'
                        AND CAST(progress_date AS DATE)='{progressDateStr}'";

                // يبقى سجل واحد نشط لليوم: يُعدَّل أحدهما ويُحذف ما عداه — المرجع هو الأحدث إن وُجد نشط وإلا المحذوف
                var existResNet = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 Id, ISNULL(is_deleted,0) AS del FROM {TABLE_NAME} WHERE {dayKeyPred} ORDER BY ISNULL(is_deleted,0), Id DESC");
                bool hasExistRes = existResNet.Rows.Count > 0;
                if (hasExistRes)
                {
                    int keepId = Convert.ToInt32(existResNet.Rows[0]["Id"]);
                    bool keepDel = Convert.ToBoolean(existResNet.Rows[0]["del"]);
                    // For an active row: old_pct stays, new_pct is overwritten, and hours add up
                    // (2 plus 1.5 gives 3.5). New notes are appended after " | " and only the last
                    // 1000 characters are kept; empty notes leave the existing ones. For a revived
                    // deleted row: old_pct becomes the current percentage and the hours and notes
                    // are replaced. In both cases approval is reset and the row is made active.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET
                            old_pct = {(keepDel ? _currentTaskPct.ToString() : "old_pct")}, new_pct = {newPct},
                            hours_spent = {(keepDel ? hoursSpent.ToString(System.Globalization.CultureInfo.InvariantCulture) : "ISNULL(hours_spent,0) + " + hoursSpent.ToString(System.Globalization.CultureInfo.InvariantCulture))},
                            notes = {(keepDel || notesSafe.Length == 0 ? (keepDel ? "N'" + notesSafe + "'" : "notes") : $"RIGHT(CASE WHEN ISNULL(LTRIM(RTRIM(notes)),'') = '' THEN N'{notesSafe}' ELSE notes + N' | {notesSafe}' END, 1000)")},
                            approval_status = N'{approvalStatus}', approved_by = N'{approver}', is_deleted = 0,
                            modified_by = {App.UserCode}, modified_date = GETDATE()
                        WHERE Id = {keepId}");
                    // Soft-deletes any other active rows for the same day, so keepId is the only
                    // active row left.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET is_deleted = 1 WHERE {dayKeyPred} AND Id <> {keepId} AND ISNULL(is_deleted,0) = 0");

                    if (_syncService != null)
                    { var resRow = DatabaseHelper.ExecuteQuery($"SELECT old_pct, hours_spent, notes FROM {TABLE_NAME} WHERE Id = {keepId}").Rows[0];
                      var resVals = new { task_id = taskCode, project_id = projCode, progress_date = progressDateStr,
                            old_pct = resRow["old_pct"] != DBNull.Value ? Convert.ToInt32(resRow["old_pct"]) : 0, new_pct = newPct,
                            hours_spent = resRow["hours_spent"] != DBNull.Value ? Convert.ToDecimal(resRow["hours_spent"]) : 0m, notes = resRow["notes"]?.ToString() ?? "",
                            approval_status = approvalStatus, approved_by = approver, is_deleted = false };
                      _syncService.TrackUpdate(TABLE_NAME, 0, resVals, resVals); }
                }
                else
                {
                    // First update for that day: old_pct is the task's current percentage, and the
                    // machine name is stored in pc_nm.
                    DatabaseHelper.ExecuteNonQuery($@"
                    INSERT INTO {TABLE_NAME} (task_id, project_id, progress_date, old_pct, new_pct, hours_spent, notes, approval_status, approved_by, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{DatabaseHelper.SafeString(taskCode)}', N'{DatabaseHelper.SafeString(projCode)}', '{progressDateStr}', {_currentTaskPct}, {newPct}, {hoursSpent.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'{notesSafe}', N'{approvalStatus}', N'{approver}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                    // Track log insert in sync queue
                    if (_syncService != null)
                    { var logVals = new { task_id = taskCode, project_id = projCode, progress_date = progressDateStr, old_pct = _currentTaskPct, new_pct = newPct,
                            hours_spent = hoursSpent, notes = notesSafe, approval_status = approvalStatus, approved_by = approver };
                      _syncService.TrackInsert(TABLE_NAME, 0, logVals); }
                }
                // إعادة ضبط نسبة المهمة من سجل التحديثات
                if (ResyncTaskFromLog(taskCode) == 0 && !hasExistRes)
                {
                    // لم يتبقَّ أي سجل نشط: التحديث كان على مهمة غير موجودة/مجهولة — نتراجع عن السجل العائم
                    DatabaseHelper.ExecuteNonQuery($@"DELETE FROM {TABLE_NAME}
                        WHERE LTRIM(RTRIM(task_id))=N'{DatabaseHelper.SafeString(taskCode)}'
                          AND project_id=N'{DatabaseHelper.SafeString(projCode)}'
                          AND progress_date='{progressDateStr}' AND new_pct={newPct} AND is_deleted=0
                          AND Id = (SELECT MAX(Id) FROM {TABLE_NAME}
                                    WHERE LTRIM(RTRIM(task_id))=N'{DatabaseHelper.SafeString(taskCode)}'
                                      AND project_id=N'{DatabaseHelper.SafeString(projCode)}' AND is_deleted=0)");
                    msgs.Show(_language == 0
                        ? "❌ تعذّر تحديث المهمة " + taskCode + " — لم يُعثر عليها في جدول المهام أو أنها محذوفة.\nتم التراجع عن التحديث ولم يُسجَّل شيء."
                        : "❌ Could not update task " + taskCode + " — it was not found in the tasks table or is deleted.\nThe update was rolled back and nothing was recorded.");
                    UpdateStatus(_language == 0 ? "❌ لم يتم التحديث" : "❌ Not updated", false);
                    // Reloads the log so the grid no longer shows the removed row.
                    LoadLog();
                    return;
                }
                // Only an approver's save moves the baseline right away. LoadTaskInfo then
                // re-reads the stored percentage in either case.
                if (isManager) _currentTaskPct = newPct;

                // Refresh
                LoadTaskInfo(); LoadLog();
                // Keeps the updated task selected unless it is now Done and has dropped out of the
                // list.
                LoadTasks(taskCode); // أبقِ المهمة المحدّثة محددة

                txtHoursSpent.Text = "0"; txtProgressNotes.Text = "";

                // In the Pending message, _currentTaskPct is the value LoadTaskInfo just re-read,
                // shown next to the requested newPct.
                if (!isManager)
                {
                    UpdateStatus(_language == 0
                        ? $"⏳ أُرسل تحديث المهمة {taskCode} ({_currentTaskPct}% → {newPct}%) لاعتماد مدير المشاريع"
                        : $"⏳ The update of task {taskCode} ({_currentTaskPct}% → {newPct}%) was sent for the projects manager's approval", true);
                }
                else
                    UpdateStatus(_language == 0
                        ? $"✅ المهمة {taskCode} أصبحت {newPct}% — الحالة: {(newPct >= 100 ? "مكتملة" : newPct > 0 ? "قيد التنفيذ" : "لم تبدأ")}"
                        : $"✅ Task {taskCode} is now {newPct}% — status: {(newPct >= 100 ? "Done" : newPct > 0 ? "In Progress" : "Todo")}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        #region Approve / Decline (Manager)
        private void BtnApproveLog_Click(object s, RoutedEventArgs e) => DecideLog(true);
        private void BtnReturnLog_Click(object s, RoutedEventArgs e) => DecideLog(false);

        /// <summary>
        /// Acts only on a selected grid row that is Pending, and re-checks approver rights even
        /// though the buttons are hidden for other users. Approving asks for confirmation;
        /// returning asks for a reason.
        /// </summary>
        private void DecideLog(bool approve)
        {
            if (dgData.SelectedItem is not ProgressLogItem it || it.ApprovalStatus != "Pending") return;
            if (!TaskApproval.IsApprover())
            {
                msgs.Show(_language == 0 ? "اعتماد الإنجاز لمدير المشاريع أو مدير النظام فقط." : "Only a projects manager or an administrator can approve progress.");
                return;
            }
            string reason = "";
            if (approve)
            {
                if (!msk_ask.Show(_language == 0 ? $"اعتماد التحديث {it.OldPct}% → {it.NewPct}%؟" : $"Approve the update {it.OldPct}% → {it.NewPct}%?")) return;
            }
            else
            {
                // AskReason returning null means the prompt was cancelled, and nothing is changed.
                string? r = TasksPage.AskReason(this, _language);
                if (r == null) return;
                reason = r;
            }
            try
            {
                // Holds the selected task code, or the row's task_id when no task is selected. It
                // is used for both the resync and reselecting the task.
                string projCode = cmbTask.SelectedValue?.ToString()?.Trim() ?? it.DbId;
                // Updates the log row by its Id. The resync that follows recalculates the task
                // from the log.
                TaskApproval.SetRowStatus(it.RowId, approve, reason, _syncService);
                ResyncTaskFromLog(projCode);   // الجدول الأصلي = الاعتماد الأحدث

                _editRowId = 0;
                // The log and the info card are reloaded first, then the task list, which keeps
                // the same task selected when it is still listed.
                LoadLog(); LoadTaskInfo(); LoadTasks(projCode); // أبقِ المهمة محددة بعد الاعتماد/الإرجاع
                UpdateStatus(approve
                    ? (_language == 0 ? "✅ تم اعتماد التحديث" : "✅ Update approved")
                    : (_language == 0 ? "↩ أُعيد التحديث" : "↩ Update returned"), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        #region Delete Log Entry
        /// <summary>
        /// Soft-deletes the log row held in _editRowId, queues the change for sync, and resyncs the
        /// task from the rows that remain.
        /// </summary>
        private void BtnDeleteLog_Click(object s, RoutedEventArgs e)
        {
            if (!PermissionGate.CanDelete("projects")) { msgs.Show(App.Language==0?"❌ ليس لديك صلاحية":"❌ You don't have permission"); return; }
            // _editRowId is set only by a grid selection, and LoadLog resets it to 0.
            if (_editRowId <= 0) { msgs.Show(_language == 0 ? "اختر تحديثاً من السجل أولاً" : "Select an update from the log first"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا التحديث؟" : "Delete this update?")) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={_editRowId}");
                // The sync entry is built from the grid's selected item. With nothing selected it
                // uses today's date, empty text and zero values.
                if (_syncService != null) { var pl=dgData.SelectedItem as ProgressLogItem; string pd=pl!=null?pl.ProgressDate.ToString("yyyy-MM-dd"):DateTime.Today.ToString("yyyy-MM-dd"); var delVals = new { task_id = pl?.DbId ?? "", project_id = cmbProject.SelectedValue?.ToString()?.Trim() ?? "", progress_date = pd, old_pct = pl?.OldPct ?? 0, new_pct = pl?.NewPct ?? 0, hours_spent = pl?.HoursSpent ?? 0m, notes = pl?.Notes ?? "", is_deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, delVals, delVals); }
                string delProjCode = cmbTask.SelectedValue?.ToString()?.Trim() ?? "";
                // Resyncs only when a task is selected, so the task's stored progress follows the
                // rows that remain.
                if (!string.IsNullOrEmpty(delProjCode)) ResyncTaskFromLog(delProjCode);
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                _editRowId = 0; LoadLog(); LoadTaskInfo();
                LoadTasks(delProjCode);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        /// <summary>
        /// Picking a row stores its Id for delete. Clearing the selection leaves the previous Id in
        /// place. Approve and Return are shown only for Pending rows, and only to approvers.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is ProgressLogItem sel) _editRowId = sel.RowId;
            bool pending = dgData.SelectedItem is ProgressLogItem pi
                           && pi.ApprovalStatus == "Pending" && TaskApproval.IsApprover();
            btnApproveLog.Visibility = pending ? Visibility.Visible : Visibility.Collapsed;
            btnReturnLog.Visibility  = pending ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Buttons
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var hw = new TaskProgressHelpWindow(_language);
            hw.ApplyTheme(_isDarkMode);
            hw.Owner = Window.GetWindow(this);
            hw.ShowDialog();
        }
        /// <summary>
        /// Fills the static App report fields that PrintPreviewWindow reads, after resetting the
        /// column slots it uses. The six printed columns come from the current log items and the
        /// column headers.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = cmbTask.Text + " | " + txtRecordsCount.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Slots 1 to 26 and the other column arrays are reset before the six printed
                // columns are set.
                for (int i = 1; i <= 6; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "1";
                // Widths for the six printed columns, in this order: date, old, new, change, hours
                // and notes.
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 2;
                App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 8;
                App.rep_cols[1] = colDate.Header?.ToString() ?? "";
                App.rep_cols[2] = colOldPct.Header?.ToString() ?? "";
                App.rep_cols[3] = colNewPct.Header?.ToString() ?? "";
                App.rep_cols[4] = colChange.Header?.ToString() ?? "";
                App.rep_cols[5] = colHours.Header?.ToString() ?? "";
                App.rep_cols[6] = colNotes.Header?.ToString() ?? "";
                // Every array is one longer than the item count. Only the first _items.Count
                // entries are filled, and the last stays null.
                int rc = _items.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc];
                App.data5 = new string[rc]; App.data6 = new string[rc]; App.data7 = new string[rc]; App.data8 = new string[rc];
                App.data9 = new string[rc]; App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc]; App.data16 = new string[rc];
                App.data17 = new string[rc]; App.data18 = new string[rc]; App.data19 = new string[rc]; App.data20 = new string[rc];
                App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc];
                App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
                App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc];
                App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc];
                App.data_Fore_color = new System.Drawing.Color[rc];
                for (int i = 0; i < _items.Count; i++)
                {
                    // Uses each item's display strings, so the printout shows the same formatting
                    // as the grid.
                    App.data1[i] = _items[i].DateDisplay; App.data2[i] = _items[i].OldPctDisplay;
                    App.data3[i] = _items[i].NewPctDisplay; App.data4[i] = _items[i].ChangeDisplay;
                    App.data5[i] = _items[i].HoursDisplay; App.data6[i] = _items[i].Notes;
                }
                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// Only hides the control; its state and data stay as they were.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the page closes through CloseCurrentPage. Otherwise it is
            // removed by clearing its ContentControl parent.
            if (Window.GetWindow(this) is desktop dsk) { dsk.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }
        #endregion

        /// <summary>
        /// Shows a toast, then sets the status text and a green (ok) or red (error) indicator.
        /// Toast errors are swallowed so the status line is always updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #region Theme & Language
        /// <summary>
        /// Swaps the page's named resource brushes and the two card backgrounds for dark or light
        /// colors. It then refreshes the grid items so the rows are drawn again.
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
            cardTaskInfo.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgData.Items.Refresh();
        }
        /// <summary>
        /// Builds a new brush from a hex color string on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Language 0 sets Arabic text and right-to-left layout; any other value sets English and
        /// left-to-right. The column headers set here are also the print headers that
        /// BtnPrint_Click reads.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "تحديث الإنجاز";
                txtPageSubtitle.Text = "تسجيل تقدم المهام مع الساعات والنسبة وسجل التحديثات";
                lblGridTitle.Text = "سجل التحديثات";
                txtStatus.Text = "جاهز";
                lblProject.Text = "📁 المشروع:"; lblTask.Text = "✅ المهمة *:";
                lblDate.Text = "📅 التاريخ:"; lblNewPct.Text = "📊 الإنجاز %:";
                lblHoursSpent.Text = "⏱️ ساعات:"; lblProgressNotes.Text = "📎 ملاحظات:";
                txtSaveProgressBtn.Text = "تحديث"; txtDeleteLogBtn.Text = "حذف";
                colDate.Header = "التاريخ"; colOldPct.Header = "القديم"; colNewPct.Header = "الجديد";
                colChange.Header = "التغيير"; colProgressBar.Header = "الإنجاز"; colHours.Header = "الساعات";
                colUser.Header = "المستخدم"; colNotes.Header = "ملاحظات"; colApproval.Header = "الاعتماد";
                txtApproveLogBtn.Text = "اعتماد"; txtReturnLogBtn.Text = "إرجاع";
                // Lang is static on ProgressLogItem, so it applies to every log item, not just
                // those on this page.
                ProgressLogItem.Lang = 0;
                txtHint.Text = "💡 التحديث يسجّل نسبة الإنجاز الجديدة والساعات ويحدّث المهمة تلقائياً | 100% = مكتمل";
            }
            else
            {
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Progress Update";
                txtPageSubtitle.Text = "Log task progress with hours, percentage and update history";
                lblGridTitle.Text = "Update Log";
                txtStatus.Text = "Ready";
                lblProject.Text = "📁 Project:"; lblTask.Text = "✅ Task *:";
                lblDate.Text = "📅 Date:"; lblNewPct.Text = "📊 Progress %:";
                lblHoursSpent.Text = "⏱️ Hours:"; lblProgressNotes.Text = "📎 Notes:";
                txtSaveProgressBtn.Text = "Update"; txtDeleteLogBtn.Text = "Delete";
                colDate.Header = "Date"; colOldPct.Header = "Old"; colNewPct.Header = "New";
                colChange.Header = "Change"; colProgressBar.Header = "Progress"; colHours.Header = "Hours";
                colUser.Header = "User"; colNotes.Header = "Notes"; colApproval.Header = "Approval";
                txtApproveLogBtn.Text = "Approve"; txtReturnLogBtn.Text = "Return";
                ProgressLogItem.Lang = 1;
                txtHint.Text = "💡 Updates log new progress % and hours, auto-updates the task | 100% = Done";
            }
        }

        #endregion
    }
}
