/*
 * Edits per-job-title overrides for presence verification. A WPF page lists the non-deleted rows
 * of attendance_liveness_job, joined to job_titles, and fills a form for one job that it writes
 * back with an INSERT or UPDATE built as SQL text. Form state lives in _editId, the row being
 * edited or 0 for a new one, and _selectedJobId, the job code chosen in the picker. Selecting a
 * grid row loads both fields and BtnNew resets them. Saving validates the boxes, rejects a second
 * live row for the same job, writes the row, reports it to SyncService when one exists, then
 * reloads the grid and reselects the saved row. Deleting marks the row deleted, and printing
 * copies the grid into App's shared report fields before opening a preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance5
{
    // شاشة إعداد التحقق من التواجد حسب الوظيفة
    //
    // الحفظ في جدول attendance_liveness_job بالـSQL المباشر (INSERT/UPDATE)، والحذف لا يحذف الصف
    // فعلياً وإنما يرفع is_deleted=1 ليرث الموظفون افتراض الشركة من جديد.
    // الخانة الفارغة تُحفظ NULL فترث افتراض الشركة.
    public partial class PresenceJobsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table name used by the load, save and soft-delete statements; the duplicate check and
        /// the post-insert Id query spell the table name literally, so renaming it means changing
        /// those strings too.
        /// </summary>
        private const string TABLE_NAME = "attendance_liveness_job";
        /// <summary>
        /// Feature key passed with the "attendance" module to the PermissionGate checks for page
        /// access, buttons, add and edit; delete is checked on the module alone.
        /// </summary>
        private const string FEATURE = "presence_verification";

        /// <summary>
        /// 0 selects Arabic text, right-to-left layout and the aname column; any other value
        /// selects English and ename.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// 0 means the form holds a new record, so Save inserts; a positive value makes Save update
        /// that Id and allows Delete to act on it.
        /// </summary>
        private int _editId;              // Id صف attendance_liveness_job
        /// <summary>
        /// 0 or less means no job is chosen, and Save refuses to run until the picker sets a
        /// positive code.
        /// </summary>
        private int _selectedJobId;       // ✅ كود الوظيفة المختارة (job_titles.code)
        /// <summary>
        /// Bound to dgData as its ItemsSource, so clearing and refilling it in LoadData redraws the
        /// grid; printing reads the same rows.
        /// </summary>
        private readonly ObservableCollection<PresenceJobRow> _items = new ObservableCollection<PresenceJobRow>();
        /// <summary>
        /// Job code to display name for active jobs, filled by LoadJobs; SetJob uses it to show
        /// "code - name" and LoadData uses it when the joined name is empty.
        /// </summary>
        private readonly Dictionary<int, string> _jobNames = new Dictionary<int, string>();

        public PresenceJobsPage()
        {
            // Must run first because the permission check and every later step touch controls
            // defined in XAML.
            InitializeComponent();

            // ✅ صلاحية دخول الصفحة قبل أي تهيئة
            if (!PermissionGate.RequireAccess(this, "attendance", FEATURE)) return;
            // Button permissions are applied on Loaded, once the page is in its visual tree.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "attendance", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The row type gets the language before LoadData builds any row.
            PresenceJobRow.SetLanguage(_language);

            // Without a connection string, or if SyncService construction throws, _syncService
            // stays null; saves and deletes then skip change tracking but still write to the
            // database.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Order matters: LoadJobs fills _jobNames before LoadData uses it as a fallback name,
            // and ApplyLanguage sets the column headers before the grid is bound.
            LoadJobs();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            CheckMasterSwitch();
            LoadData();
            // This also sets _editId to 0, clears any grid selection and posts the "new record"
            // status; the null arguments are not used by the handler.
            BtnNew_Click(null, null);        // نموذج فارغ بدل اختيار السطر الأول تلقائياً
        }

        #region ===== مساعدات =====

        // نص فارغ → NULL (يرث افتراض الشركة، لا الصفر)
        private static int? NullableInt(string t)
        {
            // Parses with the invariant culture first, then the current culture; " 15 " gives 15
            // and "" gives null, while "abc" also gives null, so unparsable text ends up saved as
            // NULL like an empty box.
            string s = (t ?? "").Trim();
            if (s == "") return null;
            int v;
            if (int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out v)) return v;
            return int.TryParse(s, out v) ? (int?)v : null;
        }

        /// <summary>
        /// Renders a nullable value as a SQL literal: 5 becomes 5 and null becomes the keyword
        /// NULL, which is how empty boxes reach the database.
        /// </summary>
        private static string SqlNum(int? v) => v.HasValue ? v.Value.ToString(CultureInfo.InvariantCulture) : "NULL";

        /// <summary>
        /// Counterpart for the form: null becomes an empty box, so an inherited value shows as
        /// blank when a row is loaded.
        /// </summary>
        private static string Txt(int? v) => v.HasValue ? v.Value.ToString(CultureInfo.InvariantCulture) : "";

        private static int IntOf(object o, int fallback = 0)
        {
            // Null, DBNull, or any value Convert cannot turn into an int yields fallback, which is
            // 0 unless given.
            if (o == null || o == DBNull.Value) return fallback;
            try { return Convert.ToInt32(o, CultureInfo.InvariantCulture); }
            catch { return fallback; }
        }

        private static int? NullIntOf(object o)
        {
            // Like IntOf but keeps NULL as null, so a NULL rule column stays distinct from a
            // stored 0.
            if (o == null || o == DBNull.Value) return null;
            try { return Convert.ToInt32(o, CultureInfo.InvariantCulture); }
            catch { return null; }
        }

        // ✅ قيمة لا تتحول إلى bool تعيد الافتراض بدل الاستثناء
        private static bool BoolOf(object o, bool fallback = false)
        {
            // Null and DBNull also return fallback; a string such as "1" that Convert.ToBoolean
            // rejects lands in the catch.
            if (o == null || o == DBNull.Value) return fallback;
            try { return Convert.ToBoolean(o); }
            catch { return fallback; }
        }

        /// <summary>
        /// Builds a new brush from a hex string on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void UpdateStatus(string msg, bool ok)
        {
            // A failure inside the toast is swallowed, so the status bar text and indicator are
            // still updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatusBar.Text = msg;
            // The indicator color depends only on ok.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // تنبيه حين يكون المفتاح العام للشركة مطفأً — لا يعمل شيء مما يُفعَّل هنا حتى يُشغَّل
        private void CheckMasterSwitch()
        {
            try
            {
                // Reads the newest non-deleted settings row; no row, a NULL is_enabled or a
                // non-boolean value all count as off and show the warning.
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT TOP 1 is_enabled FROM attendance_liveness_settings
                    WHERE is_deleted = 0 ORDER BY Id DESC");
                bool master = dt.Rows.Count > 0 && BoolOf(dt.Rows[0]["is_enabled"]);

                brdMasterWarn.Visibility = master ? Visibility.Collapsed : Visibility.Visible;
                if (!master)
                    txtMasterWarn.Text = _language == 0
                        ? "⚠️ المفتاح العام للتحقق من التواجد معطَّل على مستوى الشركة — أي تفعيل هنا لن يعمل حتى تفعّله من شاشة «إعدادات التحقق من التواجد»."
                        : "⚠️ The company master switch for presence verification is off — nothing enabled here will run until you turn it on in the \"Presence Verification Settings\" screen.";
            }
            catch
            {
                // If the query fails, the warning is hidden rather than shown.
                brdMasterWarn.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region ===== الوظائف =====

        // الوظائف النشطة فقط
        private void LoadJobs()
        {
            try
            {
                // Cleared before refilling so a reload drops names of jobs that are no longer
                // active; the search list is cleared below for the same reason.
                _jobNames.Clear();
                // The column name comes from the language switch, not user input; ISNULL falls
                // back to the Arabic name when the English one is NULL.
                string nameCol = _language == 0 ? "aname" : "ename";
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, ISNULL({nameCol}, aname) AS jname
                    FROM job_titles WHERE ISNULL(is_active,1) = 1 ORDER BY code");

                // The picker gets its language and theme before items are added.
                searchJob.Language = _language;
                searchJob.ApplyTheme(_isDarkMode);
                searchJob.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    int code = IntOf(r["code"]);
                    string name = r["jname"]?.ToString()?.Trim() ?? "";
                    // Codes of 0 or less are skipped, including unparsable ones that IntOf maps to
                    // 0, because 0 means "no job" elsewhere on the page.
                    if (code <= 0) continue;
                    _jobNames[code] = name;
                    // The invariant code string is stored with each item, and
                    // searchJob_ItemSelected parses e.Code back with IntOf.
                    searchJob.AddItem($"{code} - {name}", code.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch { }
        }

        private void SetJob(int code)
        {
            // A code missing from _jobNames, for example a job made inactive after its row was
            // saved, still becomes _selectedJobId but shows the placeholder text instead of a
            // name.
            _selectedJobId = code;
            txtJobDisplay.Text = code > 0 && _jobNames.TryGetValue(code, out string nm)
                ? $"{code} - {nm}"
                : (_language == 0 ? "— اختر وظيفة —" : "— Select a job —");
        }

        private void JobPicker_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the job display opens the popup that hosts searchJob and starts the search.
            popJob.IsOpen = true;
            searchJob.Open();
        }

        private void searchJob_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // IntOf turns an unparsable code into 0, which leaves the form without a job and
            // blocks Save.
            SetJob(IntOf(e.Code));
            popJob.IsOpen = false;
        }

        private void searchJob_SearchClosed(object sender, EventArgs e)
        {
            // Closing the search without a choice only hides the popup and keeps the previous job.
            popJob.IsOpen = false;
        }

        #endregion

        #region ===== البيانات =====

        private void LoadData()
        {
            // Cleared before the try, so a failed query leaves an empty grid plus the error in the
            // status bar.
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // Returns one row per live override, with the job name in the page language and a
                // subquery counting active employees in that job (a NULL is_active counts as
                // active); enabled rows sort first, then by job code.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
SELECT j.*, ISNULL(t.{nameCol}, t.aname) AS jname,
       (SELECT COUNT(*) FROM employees e WHERE e.job_title_id = j.job_title_id AND ISNULL(e.is_active,1) = 1) AS emp_count
FROM {TABLE_NAME} j
LEFT JOIN job_titles t ON t.code = j.job_title_id
WHERE j.is_deleted = 0
ORDER BY j.is_enabled DESC, j.job_title_id");

                foreach (DataRow r in dt.Rows)
                {
                    int jid = IntOf(r["job_title_id"]);
                    string jname = r["jname"]?.ToString()?.Trim();
                    _items.Add(new PresenceJobRow
                    {
                        DbId           = IntOf(r["Id"]),
                        JobTitleId     = jid,
                        JobName        = !string.IsNullOrEmpty(jname)
                                      ? jname
                                      : (_jobNames.TryGetValue(jid, out string code) ? code : jid.ToString(CultureInfo.InvariantCulture)),
                        IsEnabled      = BoolOf(r["is_enabled"]),
                        StillMinutes   = NullIntOf(r["rule_still_minutes"]),
                        OutsideMinutes = NullIntOf(r["rule_outside_minutes"]),
                        HeartbeatMinutes = NullIntOf(r["heartbeat_minutes"]),
                        MaxChecks      = NullIntOf(r["max_checks_per_shift"]),
                        MinGapChecks   = NullIntOf(r["min_gap_between_checks_minutes"]),
                        AlertCount     = NullIntOf(r["alert_count"]),
                        AlertInterval  = NullIntOf(r["alert_interval_minutes"]),
                        Grace          = NullIntOf(r["response_grace_minutes"]),
                        SkipUsed       = NullIntOf(r["skip_if_device_used_minutes"]),
                        Notes          = r["notes"]?.ToString()?.Trim() ?? "",
                        EmpCount       = IntOf(r["emp_count"]),
                    });
                }

                // The count reflects only the rows just loaded.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} وظيفة" : $"{_items.Count} jobs";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // The handler also fires when BtnNew sets SelectedItem to null; the type test returns
            // early then and the form is left alone.
            if (!(dgData.SelectedItem is PresenceJobRow r)) return;
            // Taking the row's Id makes the next Save an UPDATE of this row.
            _editId = r.DbId;
            SetJob(r.JobTitleId);
            chkJobEnabled.IsChecked = r.IsEnabled;
            // Txt turns null values into empty boxes, so saving without changes keeps them NULL.
            txtStill.Text = Txt(r.StillMinutes);
            txtOutside.Text = Txt(r.OutsideMinutes);
            txtBeat.Text = Txt(r.HeartbeatMinutes);
            txtMaxChecks.Text = Txt(r.MaxChecks);
            txtMinGap.Text = Txt(r.MinGapChecks);
            txtAlertCount.Text = Txt(r.AlertCount);
            txtAlertInterval.Text = Txt(r.AlertInterval);
            txtGrace.Text = Txt(r.Grace);
            txtSkipUsed.Text = Txt(r.SkipUsed);
            txtNotes.Text = r.Notes;
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Resetting both keys makes the next Save insert, and Delete refuses until a row is
            // picked again.
            _editId = 0;
            SetJob(0);
            chkJobEnabled.IsChecked = false;
            txtStill.Text = "";
            txtOutside.Text = "";
            txtBeat.Text = "";
            txtMaxChecks.Text = "";
            txtMinGap.Text = "";
            txtAlertCount.Text = "";
            txtAlertInterval.Text = "";
            txtGrace.Text = "";
            txtSkipUsed.Text = "";
            txtNotes.Text = "";
            // Clearing the selection raises DgData_SelectionChanged, which ignores a null item.
            dgData.SelectedItem = null;
            UpdateStatus(_language == 0 ? "سجل جديد" : "New record", true);
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool editing = _editId > 0;
            // The right needed depends on _editId: edit permission when a row is loaded, add
            // permission otherwise.
            if (editing ? !PermissionGate.CanEditScreen("attendance", FEATURE) : !PermissionGate.CanAddScreen("attendance", FEATURE))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            if (_selectedJobId <= 0)
            {
                msgs.Show(_language == 0 ? "يرجى اختيار الوظيفة" : "Select a job title");
                return;
            }

            // Empty or unparsable boxes become null and are stored as NULL; typed numbers are
            // range-checked below.
            int? still = NullableInt(txtStill.Text), outside = NullableInt(txtOutside.Text), beat = NullableInt(txtBeat.Text);
            int? checks = NullableInt(txtMaxChecks.Text), gap = NullableInt(txtMinGap.Text);
            int? alertCnt = NullableInt(txtAlertCount.Text), alertInt = NullableInt(txtAlertInterval.Text);
            int? grace = NullableInt(txtGrace.Text), skip = NullableInt(txtSkipUsed.Text);

            int?[] all = { still, outside, beat, checks, gap, alertCnt, alertInt, grace, skip };
            // No box may hold a negative number.
            if (all.Any(x => x.HasValue && x.Value < 0))
            {
                msgs.Show(_language == 0 ? "❌ لا يجوز إدخال قيم سالبة" : "❌ Negative values are not allowed");
                return;
            }
            // Still, outside, heartbeat, max checks and alert count must be at least 1 when given,
            // while gap, alert interval, grace and skip may be 0; for example, still=0 is rejected
            // but grace=0 is saved as 0.
            foreach ((int? v, string ck) in new[] { (still, "still"), (outside, "outside"),
                (beat, "beat"), (checks, "checks"), (alertCnt, "alerts") })
            {
                if (v.HasValue && v.Value < 1)
                {
                    msgs.Show(_language == 0
                        ? "❌ هذه القيم لا يجوز أن تكون صفراً — اترك الخانة فارغة لترث الافتراضي"
                        : "❌ These values cannot be zero — leave the box empty to inherit the default");
                    return;
                }
            }

            // ✅ الوظيفة الواحدة لها صف واحد غير محذوف
            int dupCount;
            try
            {
                // Counts other live rows for the same job, excluding the one being edited; editing
                // Id 5 for job 12 looks for job 12 rows with Id <> 5.
                string dupClause = $"job_title_id = {_selectedJobId} AND is_deleted = 0"
                    + (editing ? $" AND Id <> {_editId}" : "");
                dupCount = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM attendance_liveness_job WHERE {dupClause}");
            }
            catch { dupCount = 0; }
            // If the count query throws, dupCount is 0 and the save proceeds.
            if (dupCount > 0)
            {
                msgs.Show(_language == 0
                    ? "❌ هذه الوظيفة مسجَّلة بالفعل — اخترها من الجدول لتعديلها"
                    : "❌ This job title already has a row — pick it from the grid to edit it");
                return;
            }

            try
            {
                // An unchecked or indeterminate checkbox is saved as 0.
                bool enabled = chkJobEnabled.IsChecked == true;
                // Notes go through DatabaseHelper.SafeString before being placed inside the N''
                // literal; the sync payload below takes the trimmed box text directly.
                string notesSafe = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                // SET list for the UPDATE; null rules are written as NULL through SqlNum, so
                // clearing a box while editing puts that rule back to the company default.
                string sets = $@"job_title_id={_selectedJobId}, is_enabled={(enabled ? 1 : 0)},
                    rule_still_minutes={SqlNum(still)}, rule_outside_minutes={SqlNum(outside)}, heartbeat_minutes={SqlNum(beat)},
                    max_checks_per_shift={SqlNum(checks)}, min_gap_between_checks_minutes={SqlNum(gap)},
                    alert_count={SqlNum(alertCnt)}, alert_interval_minutes={SqlNum(alertInt)},
                    response_grace_minutes={SqlNum(grace)}, skip_if_device_used_minutes={SqlNum(skip)}, notes=N'{notesSafe}'";

                if (editing)
                {
                    // The update stamps modified_by and modified_date and leaves the creation
                    // fields as they were.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET {sets},
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={_editId}");
                }
                else
                {
                    // The insert also fills company_id, created_by, created_date, Iding with the
                    // user code, and pc_nm with the machine name, and starts the row with
                    // is_deleted 0.
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO {TABLE_NAME}
                        (job_title_id, is_enabled, rule_still_minutes, rule_outside_minutes, heartbeat_minutes,
                         max_checks_per_shift, min_gap_between_checks_minutes, alert_count, alert_interval_minutes,
                         response_grace_minutes, skip_if_device_used_minutes, notes,
                         is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ({_selectedJobId}, {(enabled ? 1 : 0)}, {SqlNum(still)}, {SqlNum(outside)}, {SqlNum(beat)},
                         {SqlNum(checks)}, {SqlNum(gap)}, {SqlNum(alertCnt)}, {SqlNum(alertInt)},
                         {SqlNum(grace)}, {SqlNum(skip)}, N'{notesSafe}',
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // The new row's Id is taken as the table's highest Id; _editId then holds it,
                    // so a second Save from the same form updates instead of inserting.
                    _editId = DatabaseHelper.ExecuteScalar<int>(
                        "SELECT ISNULL(MAX(Id),0) FROM attendance_liveness_job");
                }

                if (_syncService != null)
                {
                    // The payload carries the saved values with nulls intact; an update passes the
                    // same object as both old and new data.
                    var data = new
                    {
                        job_title_id = _selectedJobId, is_enabled = enabled,
                        rule_still_minutes = still, rule_outside_minutes = outside, heartbeat_minutes = beat,
                        max_checks_per_shift = checks, min_gap_between_checks_minutes = gap,
                        alert_count = alertCnt, alert_interval_minutes = alertInt,
                        response_grace_minutes = grace, skip_if_device_used_minutes = skip,
                        notes = txtNotes.Text?.Trim() ?? ""
                    };
                    if (editing) _syncService.TrackUpdate(TABLE_NAME, _editId, data, data);
                    else _syncService.TrackInsert(TABLE_NAME, _editId, data);
                }

                // After saving, the grid is reloaded, the company switch is rechecked and the
                // saved row is reselected by Id, which refills the form through the selection
                // handler.
                UpdateStatus(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
                LoadData();
                CheckMasterSwitch();
                SelectById(_editId);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void SelectById(int id)
        {
            // If the Id is not among the reloaded rows, nothing is selected and the form keeps its
            // current values.
            PresenceJobRow row = _items.FirstOrDefault(i => i.DbId == id);
            if (row != null) { dgData.SelectedItem = row; dgData.ScrollIntoView(row); }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Delete checks only the module-level right, not the feature-specific one.
            if (!PermissionGate.CanDelete("attendance"))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            if (_editId <= 0)
            {
                msgs.Show(_language == 0 ? "اختر وظيفة من الجدول أولاً" : "Select a job from the grid first");
                return;
            }
            // msk_ask returns false on cancel, which leaves the row untouched.
            if (!msk_ask.Show(_language == 0
                ? "حذف إعداد هذه الوظيفة؟ ستعود لترث افتراضي الشركة وتصبح معطَّلة."
                : "Delete this job's settings? It will revert to the company default and become disabled."))
                return;

            try
            {
                // Soft delete: the row stays with is_deleted=1, so LoadData and the duplicate
                // check ignore it and the same job can be added again as a new row.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET is_deleted=1,
                    modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={_editId}");
                if (_syncService != null)
                {
                    // The job code for the sync payload comes from the grid row with this Id,
                    // falling back to the form's job if that row is not found.
                    int jid = _items.FirstOrDefault(i => i.DbId == _editId)?.JobTitleId ?? _selectedJobId;
                    var data = new { job_title_id = jid, is_enabled = false, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, _editId, data, data);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                // Resetting the form sets _editId to 0, so the deleted Id is no longer targeted.
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region ===== شريط وثيمة ولغة =====

        private void BtnHelp_Click(object s, RoutedEventArgs e) => ProjectsHelp.Show(this, "PresenceJobsPage", _language);

        /// <summary>
        /// Minimize only collapses the page; its data and form state remain.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the window closes the page itself; otherwise the page
            // detaches from a ContentControl parent, and with any other parent nothing happens.
            if (Window.GetWindow(this) is desktop mw) { mw.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        // 🖨️ طباعة الأعمدة المعروضة في الجدول
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows, only a status message is shown and no preview opens.
                if (_items.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // Printing works through static fields on App: titles, column widths and headers,
                // and data arrays, all filled here before the preview opens.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = txtRecordsCount.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // تصفير إعدادات التخطيط
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                // Every layout array is reset first so values left by an earlier report do not
                // carry into this one.
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                // Slots 10 to 26 get height -10 and width 0; only columns 1 to 7 receive widths
                // below.
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";

                // Seven printed columns with relative widths 8, 4, 4, 5, 4, 5, 5 (35 in total);
                // notes and the remaining rule fields are not printed.
                App.rep_cols_w[1] = 8;                 // الوظيفة
                App.rep_cols_w[2] = 4;                 // مفعَّلة
                App.rep_cols_w[3] = 4;                 // السكون
                App.rep_cols_w[4] = 5;                 // خارج النطاق
                App.rep_cols_w[5] = 4;                 // النبضة
                App.rep_cols_w[6] = 5;                 // أقصى فحوص
                App.rep_cols_w[7] = 5;                 // عدد الموظفين

                // Headers are read from the grid, so the printout uses whatever language
                // ApplyLanguage set.
                App.rep_cols[1] = colJob.Header?.ToString() ?? "";
                App.rep_cols[2] = colEnabled.Header?.ToString() ?? "";
                App.rep_cols[3] = colStill.Header?.ToString() ?? "";
                App.rep_cols[4] = colOutside.Header?.ToString() ?? "";
                App.rep_cols[5] = colBeat.Header?.ToString() ?? "";
                App.rep_cols[6] = colChecks.Header?.ToString() ?? "";
                App.rep_cols[7] = colEmps.Header?.ToString() ?? "";

                // Arrays are sized rows + 1; with 3 jobs the length is 4, indexes 0 to 2 are
                // filled and the last slot stays null.
                int n = _items.Count + 1;
                // All 26 data arrays and the signature, last-row and color arrays are reallocated,
                // not only the seven used, so no rows from an earlier report remain.
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
                App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n];
                App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n];
                App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n];
                App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n];
                App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n];
                App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n];
                App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];

                for (int i = 0; i < _items.Count; i++)
                {
                    var r = _items[i];
                    App.data1[i] = r.JobName;
                    App.data2[i] = r.EnabledDisplay;
                    App.data3[i] = r.StillDisplay;
                    App.data4[i] = r.OutsideDisplay;
                    App.data5[i] = r.BeatDisplay;
                    App.data6[i] = r.MaxChecksDisplay;
                    App.data7[i] = r.EmpCount.ToString(CultureInfo.InvariantCulture);
                }

                App.ReportName = txtPageTitle.Text;
                var printWin = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                printWin.ApplyTheme(_isDarkMode);  // شريط الطباعة بثيمة الشاشة
                // The preview is modal, so this handler returns only after it closes.
                printWin.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Each call replaces the page-level brush resources with either the dark or the light
            // set.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;            // ✅ cardForm أبيض واضح كما سائر الشاشات
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");            // ✅ تباين أفضل على الخلفية #F1F5F9
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // cardForm and the warning banner are painted directly rather than through the
            // resources.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            brdMasterWarn.Background = TB(_isDarkMode ? "#3A2A08" : "#FFFBEB");
            brdMasterWarn.BorderBrush = TB(_isDarkMode ? "#92400E" : "#FDE68A");
            txtMasterWarn.Foreground = TB(_isDarkMode ? "#FCD34D" : "#92400E");
            searchJob?.ApplyTheme(isDarkMode);
            // Refresh re-renders the grid rows after the brushes change.
            dgData.Items.Refresh();
        }

        private void ApplyLanguage()
        {
            // Language 0 gets Arabic text with right-to-left flow; any other value gets English
            // left-to-right.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تفعيل التحقق حسب الوظيفة";
                txtPageSubtitle.Text = "الوظائف الميدانية فقط — الخانة الفارغة ترث افتراضي الشركة";
                lblJob.Text = "🧰 الوظيفة *:";
                chkJobEnabled.Content = "مفعَّلة لهذه الوظيفة";
                lblInheritNote.Text = "اترك الخانة فارغة لترث افتراضي الشركة";
                lblStill.Text = "⏸️ السكون (د):";
                lblOutside.Text = "📍 خارج النطاق (د):";
                lblBeat.Text = "💓 النبضة (د):";
                lblMaxChecks.Text = "🎯 أقصى فحوص:";
                lblMinGap.Text = "⏳ الفاصل (د):";
                lblAlertCount.Text = "🔔 التنبيهات:";
                lblAlertInterval.Text = "⏱️ فاصلها (د):";
                lblGrace.Text = "🕒 مهلة الرد (د):";
                lblSkipUsed.Text = "📱 إلغاء خلال (د):";
                lblNotes.Text = "🗒️ ملاحظات:";
                txtSaveBtn.Text = "حفظ";
                txtNewBtn.Text = "جديد";
                txtDeleteBtn.Text = "حذف";
                lblGridTitle.Text = "الوظائف";
                txtStatusBar.Text = "جاهز";
                colJob.Header = "الوظيفة";
                colEnabled.Header = "مفعَّلة";
                colStill.Header = "السكون";
                colOutside.Header = "خارج النطاق";
                colBeat.Header = "النبضة";
                colChecks.Header = "أقصى فحوص";
                colEmps.Header = "عدد الموظفين";
                colNotes.Header = "ملاحظات";
                txtHint.Text = "💡 «يرث» تعني أن الوظيفة تتبع افتراضي الشركة — أي موظف جديد يرث سلوك وظيفته تلقائياً";
                // The placeholder replaces the job label only when no job is selected, so a chosen
                // job's text is kept.
                if (_selectedJobId <= 0) txtJobDisplay.Text = "— اختر وظيفة —";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Presence Verification by Job";
                txtPageSubtitle.Text = "Field job titles only — an empty box inherits the company default";
                lblJob.Text = "🧰 Job title *:";
                chkJobEnabled.Content = "Enabled for this job";
                lblInheritNote.Text = "Leave a box empty to inherit the company default";
                lblStill.Text = "⏸️ Still (min):";
                lblOutside.Text = "📍 Outside (min):";
                lblBeat.Text = "💓 Heartbeat (min):";
                lblMaxChecks.Text = "🎯 Max checks:";
                lblMinGap.Text = "⏳ Gap (min):";
                lblAlertCount.Text = "🔔 Alerts:";
                lblAlertInterval.Text = "⏱️ Interval (min):";
                lblGrace.Text = "🕒 Grace (min):";
                lblSkipUsed.Text = "📱 Skip within (min):";
                lblNotes.Text = "🗒️ Notes:";
                txtSaveBtn.Text = "Save";
                txtNewBtn.Text = "New";
                txtDeleteBtn.Text = "Delete";
                lblGridTitle.Text = "Job titles";
                txtStatusBar.Text = "Ready";
                colJob.Header = "Job title";
                colEnabled.Header = "Enabled";
                colStill.Header = "Still";
                colOutside.Header = "Outside";
                colBeat.Header = "Heartbeat";
                colChecks.Header = "Max checks";
                colEmps.Header = "Employees";
                colNotes.Header = "Notes";
                txtHint.Text = "💡 \"inherit\" means the job follows the company default — a new employee inherits their job's behaviour automatically";
                if (_selectedJobId <= 0) txtJobDisplay.Text = "— Select a job —";
            }
            // LoadJobs also sets the search language when it fills the list; this keeps it in step
            // if the language is applied separately.
            if (searchJob != null) searchJob.Language = _language;
        }

        #endregion
    }
}
