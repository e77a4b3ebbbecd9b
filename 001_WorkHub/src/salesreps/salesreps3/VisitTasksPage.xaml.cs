/*
 * Lets a user pick a sales rep, a day and one of that rep's client visits, then view, add, edit,
 * soft-delete and print the tasks recorded against that visit. The flow is a chain of combo
 * changes: the subsidiary filter limits the reps, the rep and date pick the visits, and the chosen
 * visit loads its header details and its task rows. The task grid and the form share edit state,
 * which is the selected row's visit id and task type; an empty visit id means the form adds a new
 * task. Every write is also reported to an optional sync service, and printing copies the loaded
 * rows into the application's static report fields before it opens a preview.
 */
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps3
{
    public partial class VisitTasksPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Table that every task query and write, and every sync record, uses.
        /// </summary>
        private const string TABLE_NAME = "visit_tasks";
        /// <summary>
        /// 0 selects the Arabic texts and right-to-left layout throughout the page; any other value
        /// selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when no connection string is set or construction throws, so every sync call
        /// below uses ?. and is then skipped.
        /// </summary>
        private Work_Hub.Services.SyncService? _syncService;

        /// <summary>
        /// Visit id of the row picked in the grid; empty means Save inserts, non-empty means Save
        /// updates that row.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Task type of the row picked in the grid; together with _editId it identifies the row
        /// that updates and deletes touch.
        /// </summary>
        private string _editTaskTypeId = "";
        /// <summary>
        /// Bound once to the grid in the constructor and cleared and refilled in place afterwards,
        /// so the binding never has to be reset.
        /// </summary>
        private ObservableCollection<VisitTaskItem> _items = new();
        /// <summary>
        /// Passed to SubsidiaryFilter.Where so the rep query knows whether to add a subsidiary
        /// condition.
        /// </summary>
        private bool _hasSub;
        private string _selectedVisitCode = "";
        /// <summary>
        /// Always ends up equal to _selectedVisitCode through _visitIdMap; an empty value tells
        /// LoadData and BtnSave that no visit is chosen.
        /// </summary>
        private string _selectedVisitDbId = "";
        /// <summary>
        /// Filled by LoadVisits with each visit code mapped to itself, because visit tasks
        /// reference the visit by its code.
        /// </summary>
        private readonly Dictionary<string, string> _visitIdMap = new();

        public VisitTasksPage()
        {
            InitializeComponent();
            // On a failed permission check the constructor stops here, so no combos, theme or grid
            // source are set up.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "salesreps", autoClose: true)) return;
            Loaded += delegate { Work_Hub.Services.PermissionGate.ApplyToButtons(this, "salesreps"); };
            _language    = App.Language;
            _isDarkMode  = App.IsDarkMode;

            // Sets the language on VisitTaskItem before any item exists, for the display texts
            // used by the grid and the print export.
            VisitTaskItem.SetLanguage(_language);

            try
            {
                // Any exception while building the sync service is swallowed; the page then works
                // without sync tracking.
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new Work_Hub.Services.SyncService(App.dbConns);
            }
            catch { }

            // The date is stored as text because LoadVisits parses dpFilterDate.Text and falls
            // back to today if parsing fails.
            dpFilterDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // Must run before LoadCombos, because the rep query reads the selected subsidiary and
            // _hasSub.
            LoadSubsidiaries();

            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            dgData.ItemsSource = _items;
        }

        /// <summary>
        /// Fills the company filter from SubsidiaryFilter.Load, which returns the options, whether
        /// there is more than one choice, and the flag later passed to SubsidiaryFilter.Where.
        /// </summary>
        private void LoadSubsidiaries()
        {
            var (opts, multi, hasSub) = SubsidiaryFilter.Load(_language);
            _hasSub = hasSub;
            cmbFilterSubsidiary.ItemsSource       = opts;
            cmbFilterSubsidiary.DisplayMemberPath = "Name";
            cmbFilterSubsidiary.SelectedValuePath = "Id";
            // The first option is selected up front so the first LoadCombos call already has a
            // subsidiary value to filter by.
            cmbFilterSubsidiary.SelectedIndex     = 0;
            // With only one choice the label and combo are hidden, but the selected first option
            // still feeds the filter.
            var subVis = multi ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = subVis;
            cmbFilterSubsidiary.Visibility = subVis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void CmbFilterSubsidiary_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // During construction IsLoaded is false, so the SelectedIndex set in LoadSubsidiaries
            // does not run LoadCombos twice; the constructor calls it explicitly.
            if (!IsLoaded) return;
            LoadCombos();
        }

        /// <summary>
        /// Rebuilds the rep, task-type and status combos; the two database blocks each swallow
        /// their own errors, so a failed rep query still leaves the task types and statuses filled.
        /// </summary>
        private void LoadCombos()
        {
            // مندوبين
            try
            {
                string empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The subsidiary condition is written against alias "e", the employees join, and
                // is appended right after the fixed WHERE terms.
                string sub = SubsidiaryFilter.Where((cmbFilterSubsidiary?.SelectedValue as string) ?? "", _hasSub, "e");
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"
                    SELECT sr.emp_code, ISNULL(e.{empNameCol}, e.full_name_en) AS ename
                    FROM sales_reps sr
                    LEFT JOIN employees e ON sr.emp_code = e.emp_code
                    WHERE sr.is_active=1 AND sr.is_deleted=0{sub}
                    ORDER BY sr.emp_code");

                var list = new List<KeyValuePair<string, string>>();
                foreach (DataRow row in dt.Rows)
                {
                    string code = row["emp_code"]?.ToString()?.Trim() ?? "";
                    string name = row["ename"]?.ToString()?.Trim() ?? "";
                    // The key is the bare emp_code, which LoadVisits matches against
                    // client_visits.rep_id; the shown text is "code - name".
                    list.Add(new KeyValuePair<string, string>(code, $"{code} - {name}"));
                }
                cmbFilterRep.ItemsSource         = list;
                cmbFilterRep.DisplayMemberPath   = "Value";
                cmbFilterRep.SelectedValuePath    = "Key";
                // Choosing the first rep changes the selection, which goes through
                // CmbFilterRep_SelectionChanged and loads that rep's visits.
                if (list.Count > 0) cmbFilterRep.SelectedIndex = 0;
            }
            catch { }

            // أنواع المهام
            try
            {
                // Task types are sorted by the column for the current language, so the order
                // follows what the user reads.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nameCol} AS tname FROM rep_task_types WHERE is_active=1 AND is_deleted=0 ORDER BY {nameCol}");

                var list = new List<KeyValuePair<string, string>>();
                foreach (DataRow row in dt.Rows)
                    list.Add(new KeyValuePair<string, string>(
                        row["code"]?.ToString()?.Trim() ?? "",
                        row["tname"]?.ToString()?.Trim() ?? ""));

                cmbTaskType.ItemsSource       = list;
                cmbTaskType.DisplayMemberPath = "Value";
                cmbTaskType.SelectedValuePath  = "Key";
                // The first task type is preselected so Save has a value even if the user never
                // opens the combo.
                if (list.Count > 0) cmbTaskType.SelectedIndex = 0;
            }
            catch { }

            // حالة المهمة
            var statuses = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Done",    _language == 0 ? "✅ تم" : "✅ Done"),
                new KeyValuePair<string, string>("Partial", _language == 0 ? "🔶 جزئي" : "🔶 Partial"),
                new KeyValuePair<string, string>("NotDone", _language == 0 ? "❌ لم يتم" : "❌ Not Done"),
                new KeyValuePair<string, string>("Pending", _language == 0 ? "⏳ معلق" : "⏳ Pending"),
            };
            // The keys Done, Partial, NotDone and Pending are what gets stored in task_status and
            // what LoadData counts; only the shown text is translated.
            cmbTaskStatus.ItemsSource       = statuses;
            cmbTaskStatus.DisplayMemberPath = "Value";
            cmbTaskStatus.SelectedValuePath  = "Key";
            cmbTaskStatus.SelectedIndex      = 0;
        }

        private void CmbFilterRep_SelectionChanged(object? s, SelectionChangedEventArgs e)
        {
            LoadVisits();
        }

        /// <summary>
        /// Loads the chosen rep's visits for the filter date, ordered by check-in time, and selects
        /// the first one, which loads its details and tasks.
        /// </summary>
        private void LoadVisits()
        {
            string repCode = cmbFilterRep.SelectedValue?.ToString()?.Trim() ?? "";
            // The date is normalised to yyyy-MM-dd text for the SQL literal; text that cannot be
            // parsed silently becomes today.
            string date    = DateTime.TryParse(dpFilterDate.Text, out var dt)
                ? dt.ToString("yyyy-MM-dd")
                : DateTime.Today.ToString("yyyy-MM-dd");

            try
            {
                string clientCol = _language == 0 ? "client_name_ar" : "client_name_en";
                var data = DatabaseHelper.ExecuteQuery($@"
                    SELECT cv.code,
                           ISNULL(rc.{clientCol}, rc.client_name_ar) AS cname,
                           cv.check_in_time
                    FROM client_visits cv
                    LEFT JOIN rep_clients rc ON cv.client_id = rc.code
                    WHERE cv.rep_id     = N'{DatabaseHelper.SafeString(repCode)}'
                      AND cv.visit_date = '{date}'
                      AND cv.is_deleted = 0
                    ORDER BY cv.check_in_time");

                // The map is cleared before it is refilled, so codes from an earlier rep or date
                // cannot resolve to a visit id.
                _visitIdMap.Clear();
                var list = new List<KeyValuePair<string, string>>();
                foreach (DataRow row in data.Rows)
                {
                    string code  = row["code"]?.ToString()?.Trim() ?? "";
                    // A null check-in time shows as "?"; otherwise a TimeSpan of 9 hours 5 minutes
                    // shows as 09:05.
                    string time  = row["check_in_time"] == DBNull.Value ? "?" : ((TimeSpan)row["check_in_time"]).ToString(@"hh\:mm");
                    // code هو الـ natural key — نستخدمه للـ lookup وللـ FK
                    _visitIdMap[code] = code;
                    list.Add(new KeyValuePair<string, string>(code, $"{code} — {row["cname"]?.ToString()?.Trim()} ({time})"));
                }

                cmbFilterVisit.ItemsSource       = list;
                cmbFilterVisit.DisplayMemberPath  = "Value";
                cmbFilterVisit.SelectedValuePath   = "Key";
                // With no visits nothing fires the visit handler, so the selection is cleared by
                // hand and LoadData empties the grid.
                if (list.Count > 0) cmbFilterVisit.SelectedIndex = 0;
                else { _selectedVisitCode = ""; _selectedVisitDbId = ""; LoadData(); }
            }
            catch { }
        }

        private void CmbFilterVisit_SelectionChanged(object? s, SelectionChangedEventArgs e)
        {
            string visitCode = cmbFilterVisit.SelectedValue?.ToString()?.Trim() ?? "";
            // Replacing the visit ItemsSource first clears the selection and raises this handler
            // with no value; returning here keeps the current selection state until the new first
            // item is selected.
            if (string.IsNullOrEmpty(visitCode)) return;
            _selectedVisitCode  = visitCode;
            // A code that is not in the map gives an empty id, which makes LoadData show an empty
            // grid.
            _selectedVisitDbId  = _visitIdMap.TryGetValue(visitCode, out var dbId) ? dbId : "";
            LoadVisitInfo();
            LoadData();
        }

        /// <summary>
        /// Reloading the visits also covers a changed date, because LoadVisits reads the date box
        /// each time.
        /// </summary>
        private void BtnLoad_Click(object s, RoutedEventArgs e) => LoadVisits();

        /// <summary>
        /// Fills the client, date, time range and duration for the selected visit; if the query
        /// finds no row, the previous texts stay.
        /// </summary>
        private void LoadVisitInfo()
        {
            if (string.IsNullOrEmpty(_selectedVisitCode)) return;
            try
            {
                string clientCol = _language == 0 ? "client_name_ar" : "client_name_en";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT cv.visit_date, cv.check_in_time, cv.check_out_time, cv.duration_minutes,
                           ISNULL(rc.{clientCol}, rc.client_name_ar) AS cname
                    FROM client_visits cv
                    LEFT JOIN rep_clients rc ON cv.client_id = rc.code
                    WHERE cv.code = N'{DatabaseHelper.SafeString(_selectedVisitCode)}'");

                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    txtVisitClient.Text   = row["cname"]?.ToString()?.Trim() ?? "—";
                    txtVisitDate.Text     = row["visit_date"] != DBNull.Value
                        ? Convert.ToDateTime(row["visit_date"]).ToString("yyyy-MM-dd") : "—";
                    string t1 = row["check_in_time"]  != DBNull.Value ? ((TimeSpan)row["check_in_time"]).ToString(@"hh\:mm")  : "?";
                    string t2 = row["check_out_time"] != DBNull.Value ? ((TimeSpan)row["check_out_time"]).ToString(@"hh\:mm") : "?";
                    txtVisitTime.Text     = t1 + " → " + t2;
                    // A missing or zero duration shows as "—"; 45 minutes shows as "45 د".
                    int dur               = row["duration_minutes"] != DBNull.Value ? Convert.ToInt32(row["duration_minutes"]) : 0;
                    txtVisitDuration.Text = dur > 0 ? $"{dur} د" : "—";
                }
            }
            catch { }
        }

        /// <summary>
        /// Reloads the selected visit's non-deleted tasks into _items and recomputes the
        /// achievement percentage and the task count.
        /// </summary>
        private void LoadData()
        {
            // Edit state is cleared on every reload, so after any reload the form is back in add
            // mode with the task type unlocked.
            _items.Clear();
            _editId = "";
            _editTaskTypeId = "";
            cmbTaskType.IsEnabled = true;

            // With no visit the method returns after clearing, and the achievement and count texts
            // keep their last values.
            if (_selectedVisitDbId == "") return;

            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT vt.Id, vt.visit_id, vt.task_type_id, vt.task_status, vt.notes,
                           ISNULL(rt.{nameCol},'')                AS task_type_name,
                           ISNULL(rt.requires_photo,   0)    AS req_photo,
                           ISNULL(rt.requires_signature, 0)  AS req_sign
                    FROM {TABLE_NAME} vt
                    LEFT JOIN rep_task_types rt ON vt.task_type_id = rt.code
                    WHERE vt.visit_id = '{DatabaseHelper.SafeString(_selectedVisitDbId)}' AND vt.is_deleted = 0
                    ORDER BY vt.Id");

                // Requires-photo and requires-signature come from the task type through
                // ISNULL(...,0), so tasks with an unknown type show both as false.
                foreach (DataRow row in dt.Rows)
                    _items.Add(new VisitTaskItem
                    {
                        DbId          = Convert.ToInt32(row["Id"]),
                        VisitDbId     = row["visit_id"]?.ToString() ?? "",
                        TaskTypeId    = row["task_type_id"]?.ToString()?.Trim() ?? "",
                        TaskTypeName  = row["task_type_name"]?.ToString()?.Trim() ?? "",
                        ReqPhoto      = row["req_photo"] != DBNull.Value && Convert.ToBoolean(row["req_photo"]),
                        ReqSign       = row["req_sign"]  != DBNull.Value && Convert.ToBoolean(row["req_sign"]),
                        TaskStatus    = row["task_status"]?.ToString()?.Trim() ?? "Pending",
                        Notes         = row["notes"]?.ToString()?.Trim() ?? ""
                    });

                // نسبة الإنجاز
                int total = _items.Count;
                int done  = _items.Count(x => x.TaskStatus == "Done");
                int part  = _items.Count(x => x.TaskStatus == "Partial");
                // Done counts as 1 and Partial as 0.5. With 4 tasks, 2 Done and 1 Partial: (2 +
                // 0.5) / 4 * 100 = 62.5, which decimal Math.Round to even gives as 62. With no
                // tasks the result is 0.
                decimal achieve = total > 0 ? Math.Round(((decimal)done + (decimal)part * 0.5m) / total * 100, 0) : 0;
                txtVisitAchieve.Text       = $"{achieve}%";
                // The colour follows the rounded value: 80 and above is green, 50 to 79 is amber
                // and below 50 is red, so 62 shows amber.
                txtVisitAchieve.Foreground = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(
                        achieve >= 80 ? "#22C55E" : achieve >= 50 ? "#F59E0B" : "#EF4444"));

                txtRecordsCount.Text = _language == 0 ? $"{total} مهمة" : $"{total} tasks";
            }
            catch (Exception ex)
            {
                // Load errors appear only as a red status message; the grid stays empty.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Saves the form as an update when a grid row is being edited, and otherwise as an insert
        /// that revives a soft-deleted row for the same visit and task type where there is one.
        /// </summary>
        private void BtnSave_Click(object what, RoutedEventArgs rea)
        {
            // Add mode needs the add permission and edit mode needs the edit permission; without
            // it nothing is written.
            if (string.IsNullOrEmpty(_editId) ? !Work_Hub.Services.PermissionGate.CanAdd("salesreps") : !Work_Hub.Services.PermissionGate.CanEdit("salesreps")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                if (_selectedVisitDbId == "")
                {
                    msgs.Show(_language == 0 ? "يرجى اختيار الزيارة أولاً" : "Select visit first");
                    return;
                }

                string taskTypeId = cmbTaskType.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(taskTypeId))
                {
                    msgs.Show(_language == 0 ? "يرجى اختيار نوع المهمة" : "Select task type");
                    return;
                }

                // The stored status is the combo key, not its translated text; with no selection
                // it defaults to Done.
                string taskStatus = cmbTaskStatus.SelectedValue?.ToString() ?? "Done";
                // Notes are escaped once here and put into the SQL as they are, so they are not
                // passed through SafeString again below.
                string notes      = DatabaseHelper.SafeString(txtTaskNotes.Text?.Trim() ?? "");

                // In edit mode the task type comes from _editTaskTypeId, because the combo is
                // locked and the visit and type pair picks the row.
                if (_editId != "")
                {
                    // تحديث
                    taskTypeId = _editTaskTypeId;
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE {TABLE_NAME} SET
                            task_status   = N'{DatabaseHelper.SafeString(taskStatus)}',
                            notes         = N'{notes}',
                            modified_by   = {App.UserCode},
                            modified_date = GETDATE()
                        WHERE visit_id = '{DatabaseHelper.SafeString(_editId)}' AND task_type_id = N'{DatabaseHelper.SafeString(_editTaskTypeId)}' AND is_deleted = 0");

                    // Id 0 and the same object for both arguments are passed, so the tracked
                    // change is located by visit_id and task_type_id.
                    _syncService?.TrackUpdate(TABLE_NAME, 0,
                        new { visit_id = _editId, task_type_id = taskTypeId, task_status = taskStatus, notes = notes },
                        new { visit_id = _editId, task_type_id = taskTypeId, task_status = taskStatus, notes = notes });

                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // إدراج جديد
                    string currentEmpCode = GetCurrentUserEmpCode();
                    // Used only in the sync payload; the database row gets its created_date from
                    // GETDATE() on the server.
                    string now            = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // التحقق من وجود مهمة محذوفة سابقاً — الـ UNIQUE constraint لا يستثني المحذوف
                    var existing = DatabaseHelper.ExecuteQuery(
                        $"SELECT TOP 1 ISNULL(is_deleted,0) AS d FROM {TABLE_NAME} WHERE visit_id='{DatabaseHelper.SafeString(_selectedVisitDbId)}' AND task_type_id=N'{DatabaseHelper.SafeString(taskTypeId)}'");

                    // A matching row that is not deleted blocks the insert and sends the user to
                    // the grid to edit it; a deleted one is brought back with the new status and
                    // notes.
                    if (existing.Rows.Count > 0)
                    {
                        // موجودة — حدّثها (revive) بدل INSERT
                        if (!Convert.ToBoolean(existing.Rows[0]["d"]))
                        {
                            msgs.Show(_language == 0 ? "هذه المهمة مسجلة بالفعل في الزيارة — اضغط عليها للتعديل" : "This task already exists in the visit — click it to edit");
                            return;
                        }
                        // The revive sets is_deleted back to 0 and keeps the row's original
                        // creation fields, changing only the modified fields.
                        DatabaseHelper.ExecuteNonQuery(
                            $@"UPDATE {TABLE_NAME} SET task_status=N'{DatabaseHelper.SafeString(taskStatus)}', notes=N'{notes}', is_deleted=0,
                            modified_by={App.UserCode}, modified_date=GETDATE()
                            WHERE visit_id='{DatabaseHelper.SafeString(_selectedVisitDbId)}' AND task_type_id=N'{DatabaseHelper.SafeString(taskTypeId)}'");
                        _syncService?.TrackUpdate(TABLE_NAME, 0,
                            new { visit_id = _selectedVisitDbId, task_type_id = taskTypeId, task_status = taskStatus, notes = notes, is_deleted = false },
                            new { visit_id = _selectedVisitDbId, task_type_id = taskTypeId, task_status = taskStatus, notes = notes, is_deleted = false });
                        UpdateStatus(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
                        // The revive path returns here because the shared reload and reset at the
                        // end of the try block would otherwise run as well.
                        LoadData(); BtnNew_Click(null!, null!); return;
                    }

                    // created_by stores the employee code from GetCurrentUserEmpCode, while Iding
                    // stores the numeric App.UserCode, and pc_nm stores this machine's name.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO {TABLE_NAME}
                            (visit_id, task_type_id, task_status, notes,
                             is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            ('{DatabaseHelper.SafeString(_selectedVisitDbId)}', N'{DatabaseHelper.SafeString(taskTypeId)}', N'{DatabaseHelper.SafeString(taskStatus)}', N'{notes}', 0,
                             {App.CompanyId}, N'{currentEmpCode.Replace("'", "''")}', GETDATE(),
                             {App.UserCode}, N'{Environment.MachineName}')");

                    _syncService?.TrackInsert(TABLE_NAME, 0,
                        new { visit_id = _selectedVisitDbId, task_type_id = taskTypeId,
                              task_status = taskStatus, notes = notes, is_deleted = false,
                              created_by = currentEmpCode, created_date = now });

                    UpdateStatus(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
                }

                // The reload runs before the reset; LoadData already clears the edit state, and
                // BtnNew_Click then resets the combos and notes.
                LoadData();
                BtnNew_Click(null!, null!);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Returns the form to add mode: clears the edit keys, unlocks and resets the task type,
        /// sets the status to its first entry and clears the notes. Save and Delete call it with
        /// null arguments, which it never reads.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            _editTaskTypeId = "";
            cmbTaskType.IsEnabled = true;
            // Selecting index 0 on an empty combo would fail, so the task type is only reset when
            // there are entries.
            if (cmbTaskType.Items.Count > 0)
                cmbTaskType.SelectedIndex = 0;
            cmbTaskStatus.SelectedIndex = 0;
            txtTaskNotes.Text = "";
        }

        /// <summary>
        /// Soft-deletes the row picked in the grid by setting is_deleted, after the user confirms.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With no grid row picked there is no visit and task type pair to delete.
            if (_editId == "") return;
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذه المهمة؟" : "Delete this task?")) return;

            try
            {
                // The row stays in the table, which is why an insert of the same visit and task
                // type later finds it and revives it.
                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE visit_id='{DatabaseHelper.SafeString(_editId)}' AND task_type_id=N'{DatabaseHelper.SafeString(_editTaskTypeId)}'");

                _syncService?.TrackUpdate(TABLE_NAME, 0,
                    new { visit_id = _editId, task_type_id = _editTaskTypeId, is_deleted = true },
                    new { visit_id = _editId, task_type_id = _editTaskTypeId, is_deleted = true });

                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null!, null!);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Loads the picked task into the form and switches Save to edit mode; a cleared selection,
        /// such as during a reload, leaves the state alone.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is not VisitTaskItem item) return;

            // The visit id and task type, not the grid Id, are what the update and delete
            // statements use to find the row.
            _editId         = item.VisitDbId.ToString();
            _editTaskTypeId = item.TaskTypeId;

            cmbTaskType.SelectedValue = item.TaskTypeId;
            // The task type is locked while editing, because changing it would point the update at
            // a different row.
            cmbTaskType.IsEnabled = false;

            cmbTaskStatus.SelectedValue = item.TaskStatus;
            txtTaskNotes.Text           = item.Notes;
        }

        /// <summary>
        /// Finds the logged-in user's employee code by matching the pass entry's name against
        /// either the Arabic or the English employee name; on no match, an empty code or any error
        /// it returns App.UserCode as text.
        /// </summary>
        private string GetCurrentUserEmpCode()
        {
            try
            {
                // TOP 1 keeps the first match when more than one active employee shares the
                // matched name.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 e.emp_code
                       FROM employees e
                       INNER JOIN pass p ON (e.full_name_ar = p.name OR e.full_name_en = p.name)
                       WHERE p.code = {App.UserCode} AND ISNULL(e.is_active, 1) = 1");
                if (dt.Rows.Count > 0)
                {
                    string c = dt.Rows[0]["emp_code"]?.ToString()?.Trim() ?? "";
                    if (!string.IsNullOrEmpty(c)) return c;
                }
            }
            catch { }
            return App.UserCode.ToString();
        }

        private void BtnHelp_Click(object? s, RoutedEventArgs? e)
        {
            var w = new Windows.VisitTasksHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            // Setting the owner keeps the help dialog above the window that hosts this page.
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }
        
         /// <summary>
         /// Puts the loaded tasks into the application's shared report fields and opens a print
         /// preview; with no rows it only shows a message.
         /// </summary>
         private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // The header uses the on-screen title, client, date, time and achievement texts,
                // so it matches what the page currently shows.
                App.rep_hed1     = txtPageTitle.Text + " — " + txtVisitClient.Text;
                App.rep_sub_hed1 = $"{lblVisitDate.Text}: {txtVisitDate.Text} | {lblVisitTime.Text}: {txtVisitTime.Text} | {lblVisitAchieve.Text}: {txtVisitAchieve.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // Report column settings are reset to fixed values before the five used columns
                // are set, so settings from a previous report do not carry over.
                for (int i = 1; i <= 5;  i++) { App.rep_cols_w[i] = 0; App.rep_cols_h[i] = 0; }
                for (int i = 6; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2;  i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                App.doc_orin = "1";

                // Widths for the five printed columns, in the order task type, photo, signature,
                // status and notes; notes gets the largest share.
                App.rep_cols_w[1] = 5;
                App.rep_cols_w[2] = 2;
                App.rep_cols_w[3] = 2;
                App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 8;

                // Print headers are taken from the grid column headers, which ApplyLanguage sets,
                // so they follow the page language.
                App.rep_cols[1] = colTaskType.Header?.ToString()   ?? "";
                App.rep_cols[2] = colReqPhoto.Header?.ToString()   ?? "";
                App.rep_cols[3] = colReqSign.Header?.ToString()    ?? "";
                App.rep_cols[4] = colStatus.Header?.ToString()     ?? "";
                App.rep_cols[5] = colNotes.Header?.ToString()      ?? "";

                // Every shared data array is rebuilt with one slot more than the item count; only
                // the first five data arrays are filled, and the rest stay empty so nothing left
                // from an earlier report is printed.
                int max = _items.Count + 1;
                App.data1  = new string[max]; App.data2  = new string[max]; App.data3  = new string[max];
                App.data4  = new string[max]; App.data5  = new string[max]; App.data6  = new string[max];
                App.data7  = new string[max]; App.data8  = new string[max]; App.data9  = new string[max];
                App.data10 = new string[max]; App.data11 = new string[max]; App.data12 = new string[max];
                App.data13 = new string[max]; App.data14 = new string[max]; App.data15 = new string[max];
                App.data16 = new string[max]; App.data17 = new string[max]; App.data18 = new string[max];
                App.data19 = new string[max]; App.data20 = new string[max]; App.data21 = new string[max];
                App.data22 = new string[max]; App.data23 = new string[max]; App.data24 = new string[max];
                App.data25 = new string[max]; App.data26 = new string[max];
                App.datasignature1  = new string[max]; App.datasignature2  = new string[max];
                App.datasignature3  = new string[max]; App.datasignature4  = new string[max];
                App.datasignature5  = new string[max]; App.datasignature6  = new string[max];
                App.datasignature7  = new string[max]; App.datasignature8  = new string[max];
                App.datasignature9  = new string[max]; App.datasignature10 = new string[max];
                App.datasignature11 = new string[max]; App.datasignature12 = new string[max];
                App.datasignature13 = new string[max]; App.datasignature14 = new string[max];
                App.datalast1  = new string[max]; App.datalast2  = new string[max]; App.datalast3  = new string[max];
                App.datalast4  = new string[max]; App.datalast5  = new string[max]; App.datalast6  = new string[max];
                App.datalast7  = new string[max]; App.datalast8  = new string[max]; App.datalast9  = new string[max];
                App.datalast10 = new string[max]; App.datalast11 = new string[max]; App.datalast12 = new string[max];
                App.datalast13 = new string[max]; App.datalast14 = new string[max];
                App.data_back_color = new System.Drawing.Color[max];
                App.data_Fore_color = new System.Drawing.Color[max];

                // Rows use the item display texts, so the printed photo, signature and status
                // values are the translated labels, not the raw flags and keys.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].TaskTypeName;
                    App.data2[i] = _items[i].ReqPhotoDisplay;
                    App.data3[i] = _items[i].ReqSignDisplay;
                    App.data4[i] = _items[i].StatusDisplay;
                    App.data5[i] = _items[i].Notes;
                }

                App.ReportName = txtPageTitle.Text;

                // The preview reads the shared App fields set above, so they must all be assigned
                // before it is created.
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }
        /// <summary>
        /// Only hides the page; its state and loaded data stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Closes the page through the hosting desktop window when there is one; otherwise it
        /// detaches the page from its parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d)
                d.CloseCurrentPage();
            else if (Parent is ContentControl cc)
                cc.Content = null;
        }

        /// <summary>
        /// Shows a message both as a toast and in the status bar, with a green dot for success and
        /// a red dot for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is ignored so the status bar text and dot are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ═══════════════════════════════════════════════════════════════
        // Theme & Language
        // ═══════════════════════════════════════════════════════════════

        public void ApplyTheme(bool isDarkMode)
        {
            // Replaces the page's brush resources by key for the dark or light palette, sets the
            // main grid and form card backgrounds directly, then refreshes the grid so existing
            // rows are drawn again.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background                = TB("#0F172A");
                Resources["PageBackgroundBrush"]   = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["GridHeaderBrush"]       = TB("#334155");
                Resources["LabelForegroundBrush"]  = TB("#94A3B8");
                Resources["ValueForegroundBrush"]  = TB("#E2E8F0");
                Resources["GridRowBrush"]          = TB("#1E293B");
                Resources["GridAltRowBrush"]       = TB("#273548");
                Resources["GridTextBrush"]         = TB("#E2E8F0");
                Resources["InputBackgroundBrush"]  = TB("#334155");
                Resources["InputBorderBrush"]      = TB("#475569");
            }
            else
            {
                mainGrid.Background                = TB("#F1F5F9");
                Resources["PageBackgroundBrush"]   = TB("#F1F5F9");
                Resources["CardBackgroundBrush"]   = System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"]       = TB("#475569");
                Resources["LabelForegroundBrush"]  = TB("#64748B");
                Resources["ValueForegroundBrush"]  = TB("#1E293B");
                Resources["GridRowBrush"]          = System.Windows.Media.Brushes.White;
                Resources["GridAltRowBrush"]       = TB("#F8FAFC");
                Resources["GridTextBrush"]         = TB("#1E293B");
                Resources["InputBackgroundBrush"]  = TB("#F8FAFC");
                Resources["InputBorderBrush"]      = TB("#CBD5E1");
            }

            cardForm.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // Refreshing the items re-creates the row visuals so existing rows pick up the new row
            // and text brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a solid brush from a hex colour string.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the page direction and all fixed texts for Arabic (language 0) or English; the
        /// column headers set here are also the print headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection          = FlowDirection.RightToLeft;
                txtPageTitle.Text           = "مهام الزيارة";
                txtPageSubtitle.Text        = "المهام التي أنجزها المندوب أثناء الزيارة وحالة إنجازها";
                lblGridTitle.Text           = "مهام هذه الزيارة";
                txtStatus.Text              = "جاهز";
                lblFilterRep.Text           = "👤 المندوب:";
                lblFilterDate.Text          = "📅 التاريخ:";
                lblFilterVisit.Text         = "📍 الزيارة:";
                txtLoadBtn.Text             = "تحميل";
                lblVisitClient.Text         = "🏢 العميل";
                lblVisitDate.Text           = "📅 التاريخ";
                lblVisitTime.Text           = "⏱️ الوقت";
                lblVisitDuration.Text       = "⏱️ المدة";
                lblVisitAchieve.Text        = "📊 الإنجاز";
                lblTaskType.Text            = "📋 نوع المهمة *:";
                lblTaskStatus.Text          = "📊 الحالة:";
                lblTaskNotes.Text           = "📎 ملاحظات:";
                txtSaveBtn.Text             = "حفظ";
                txtNewBtn.Text              = "جديد";
                txtDeleteBtn.Text           = "حذف";
                colTaskType.Header          = "نوع المهمة";
                colReqPhoto.Header          = "صورة";
                colReqSign.Header           = "توقيع";
                colStatus.Header            = "الحالة";
                colNotes.Header             = "ملاحظات";
                txtHint.Text                = "💡 اختر الزيارة أولاً ثم أضف المهام | الإنجاز = المهام المكتملة ÷ الإجمالي";
            }
            else
            {
                this.FlowDirection          = FlowDirection.LeftToRight;
                txtPageTitle.Text           = "Visit Tasks";
                txtPageSubtitle.Text        = "Tasks performed by rep during visit and their status";
                lblGridTitle.Text           = "Tasks for this Visit";
                txtStatus.Text              = "Ready";
                lblFilterRep.Text           = "👤 Rep:";
                lblFilterDate.Text          = "📅 Date:";
                lblFilterVisit.Text         = "📍 Visit:";
                txtLoadBtn.Text             = "Load";
                lblVisitClient.Text         = "🏢 Client";
                lblVisitDate.Text           = "📅 Date";
                lblVisitTime.Text           = "⏱️ Time";
                lblVisitDuration.Text       = "⏱️ Duration";
                lblVisitAchieve.Text        = "📊 Achievement";
                lblTaskType.Text            = "📋 Task Type *:";
                lblTaskStatus.Text          = "📊 Status:";
                lblTaskNotes.Text           = "📎 Notes:";
                txtSaveBtn.Text             = "Save";
                txtNewBtn.Text              = "New";
                txtDeleteBtn.Text           = "Delete";
                colTaskType.Header          = "Task Type";
                colReqPhoto.Header          = "Photo";
                colReqSign.Header           = "Sign";
                colStatus.Header            = "Status";
                colNotes.Header             = "Notes";
                txtHint.Text                = "💡 Select visit first then add tasks | Achievement = completed ÷ total";
            }
        }
    }
}
