/*
 * Provides a bilingual page for entering, listing, editing, soft-deleting and printing weekly
 * schedule progress updates stored in one database table. The constructor checks access, fills the
 * project, responsible, status and activity lists, applies language and theme, then loads the grid
 * and clears the form. Picking a grid row copies that record into the form and sets _editId, which
 * switches Save from insert to update. Save, delete and reload each go through DatabaseHelper.
 * When a SyncService could be created, each change is also passed to it. Printing copies the
 * loaded rows into App's shared report arrays before the preview window opens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects7
{
    public partial class ScheduleWeeklyUpdatePage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Every query, update and sync call on this page names this table, so changing it moves
        /// all reads and writes together.
        /// </summary>
        private const string TABLE_NAME = "schedule_weekly_updates";
        /// <summary>
        /// Feature key used for each PermissionGate check and for the FeatureGate action limit on
        /// new records.
        /// </summary>
        private const string FEATURE = "planning";
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Backing list for the grid. LoadData refills it, and UpdateDashboard and BtnPrint_Click
        /// read it, so the totals and the printout always match what the grid shows.
        /// </summary>
        private readonly ObservableCollection<WeeklyUpdateItem> _items = new();
        /// <summary>
        /// Empty means the form is creating a new record. Otherwise it holds the record's code
        /// column, not its numeric Id, and Save and Delete match rows by it.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Maps activity code to activity name for the activity list currently loaded. The comparer
        /// is case-insensitive, so codes that differ only by letter case count as one entry.
        /// </summary>
        private readonly Dictionary<string, string> _activityNames = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Stays null when there is no connection string or the constructor fails to build the
        /// service. Every sync call then gets skipped, and the database write still happens.
        /// </summary>
        private SyncService? _syncService;

        public ScheduleWeeklyUpdatePage()
        {
            InitializeComponent();
            // If access is refused, the constructor stops here. The combos, grid source and form
            // are then never set up, and _language stays 0.
            if (!Services.PermissionGate.RequireAccess(this, "projects", FEATURE)) return;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            // The language and theme are read once here. The combos and the status-list labels
            // built later use this captured value.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The language is given to WeeklyUpdateItem before LoadData creates any items.
            WeeklyUpdateItem.SetLanguage(_language);
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // The combos are filled before LoadData because its project filter reads
            // cmbFilterProject.SelectedValue. LoadCombos sets that to the "All" entry.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The grid is bound to the collection before loading. Because the collection is
            // observable, later Clear and Add calls show up without rebinding.
            dgData.ItemsSource = _items;
            // The default filter window runs from 90 days before today up to today. LoadData
            // parses these texts back to bound report_date.
            dpFrom.Text = DateTime.Today.AddDays(-90).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            LoadData();
            // Called last so the form starts in new-record mode with today's report date. Setting
            // the project index to -1 there also reloads the full activity list.
            BtnNew_Click(null, null);
        }

        private void LoadCombos()
        {
            // The Arabic name column is used for language 0 and the English one otherwise. ISNULL
            // falls back to ename when the chosen column is NULL.
            string pCol = _language == 0 ? "aname" : "ename";
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({pCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                var projList = new List<KeyValuePair<string, string>>();
                // Each entry's key is the trimmed project code and its shown text is "code -
                // name". The Key becomes the SelectedValue through SelectedValuePath.
                foreach (DataRow r in dt.Rows) projList.Add(new(r["code"]?.ToString()?.Trim() ?? "", (r["code"]?.ToString()?.Trim() ?? "") + " - " + (r["pname"]?.ToString()?.Trim() ?? "")));
                // cmbProject gets its own copy of the list. flist below adds an "All" entry, and
                // that entry must not appear in the edit combo.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(projList);
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";

                // The empty key stands for "All". LoadData adds no project condition when the
                // selected value is empty.
                var flist = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— الكل —" : "— All —") };
                flist.AddRange(projList);
                cmbFilterProject.ItemsSource = flist;
                cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            // المسؤولون (مهندسو المشروع النشطون)
            try
            {
                string empName = _language == 0 ? "full_name_ar" : "full_name_en";
                // Lists only engineers active in both tables. The emp_code join trims both sides,
                // so padded codes still match.
                var dtRes = DatabaseHelper.ExecuteQuery($@"
SELECT e.emp_code, ISNULL(e.{empName}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // The empty "None" key is saved as an empty responsible value. LoadData's LEFT
                // JOIN then finds no name for it.
                var resList = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow r in dtRes.Rows)
                    resList.Add(new(r["emp_code"]?.ToString()?.Trim() ?? "", (r["emp_code"]?.ToString()?.Trim() ?? "") + " - " + (r["ename"]?.ToString()?.Trim() ?? "")));
                cmbResponsible.ItemsSource = resList;
                cmbResponsible.DisplayMemberPath = "Value"; cmbResponsible.SelectedValuePath = "Key";
                cmbResponsible.SelectedIndex = 0;
            }
            catch { }

            // These are not in a try block. The status list is built from constants, and
            // LoadActivities catches its own errors.
            BuildStatusCombo();
            LoadActivities("");
        }

        private void BuildStatusCombo()
        {
            // The keys are the values written to update_status and compared in UpdateDashboard.
            // Only the shown text depends on the language.
            var items = new List<KeyValuePair<string, string>>
            {
                new("Open", _language == 0 ? "مفتوح" : "Open"),
                new("InProgress", _language == 0 ? "قيد التنفيذ" : "In Progress"),
                new("Closed", _language == 0 ? "مغلق" : "Closed")
            };
            cmbStatus.ItemsSource = items;
            cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// Stays true while LoadActivities rebuilds cmbActivity. The finally block always clears
        /// it, even when the query throws.
        /// </summary>
        private bool _loadingActivities = false;
        private void LoadActivities(string projectCode)
        {
            // Setting ItemsSource and SelectedIndex below raises CmbActivity_SelectionChanged. The
            // flag makes that handler return, so txtActivityName is not touched during a rebuild.
            _loadingActivities = true;
            try
            {
                _activityNames.Clear();
                var list = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— بدون —" : "— None —") };
                // With an empty project code, activities from every project are listed. This is
                // the case right after BtnNew_Click clears the project.
                string where = "WHERE is_deleted=0";
                if (!string.IsNullOrEmpty(projectCode))
                    where += $" AND LTRIM(RTRIM(project_code)) = LTRIM(RTRIM(N'{DatabaseHelper.SafeString(projectCode)}'))";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT activity_code, activity_name FROM schedule_activities {where} ORDER BY wbs, activity_code");
                foreach (DataRow r in dt.Rows)
                {
                    var code = r["activity_code"]?.ToString()?.Trim() ?? "";
                    var name = r["activity_name"]?.ToString()?.Trim() ?? "";
                    // Rows come ordered by wbs and then activity_code, so the first row for a code
                    // wins. Later duplicates and blank codes are skipped. For example, two rows
                    // with code A1 yield one entry named after the first.
                    if (string.IsNullOrEmpty(code) || _activityNames.ContainsKey(code)) continue;
                    _activityNames[code] = name;
                    list.Add(new(code, code + " - " + name));
                }
                cmbActivity.ItemsSource = list;
                cmbActivity.DisplayMemberPath = "Value"; cmbActivity.SelectedValuePath = "Key";
                cmbActivity.SelectedIndex = 0;
            }
            catch { }
            finally { _loadingActivities = false; }
        }

        private void CmbProject_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Returns when cmbActivity does not exist yet, so the event can arrive safely before
            // that control has been created.
            if (cmbActivity == null) return;
            // A project change always rebuilds the activity list and resets it to "None". An
            // activity chosen earlier must therefore be picked again after the project.
            LoadActivities(cmbProject.SelectedValue?.ToString()?.Trim() ?? "");
        }

        // تعبئة اسم النشاط تلقائياً عند اختيار النشاط من الجدول الزمني
        private void CmbActivity_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Returns during a list rebuild, or when the name box does not exist yet.
            if (_loadingActivities || txtActivityName == null) return;
            string code = cmbActivity.SelectedValue?.ToString()?.Trim() ?? "";
            // Choosing "None" or an unknown typed code leaves the activity name text as it is.
            if (string.IsNullOrEmpty(code)) return;
            // Only a non-empty schedule name overwrites the box, so a name typed by hand survives
            // picking a code whose name is blank.
            if (_activityNames.TryGetValue(code, out var name) && !string.IsNullOrEmpty(name))
                txtActivityName.Text = name;
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) { LoadData(); }

        private void LoadData()
        {
            // The list is cleared before the query. If the query fails, the grid stays empty while
            // the dashboard keeps its previous numbers.
            _items.Clear();
            try
            {
                string pCol = _language == 0 ? "aname" : "ename";
                string eCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string pc = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";
                string filter = "WHERE w.is_deleted=0";
                if (!string.IsNullOrEmpty(pc))
                    filter += $" AND LTRIM(RTRIM(w.project_code)) = LTRIM(RTRIM(N'{DatabaseHelper.SafeString(pc)}'))";
                // A date text that does not parse drops that bound instead of failing. Clearing
                // dpFrom, for example, lists every date up to dpTo.
                if (DateTime.TryParse(dpFrom.Text, out var df)) filter += $" AND w.report_date >= '{df:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out var dt)) filter += $" AND w.report_date <= '{dt:yyyy-MM-dd}'";

                // The LEFT JOINs keep updates whose project or responsible code has no match.
                // prj_name and resp_name then come back NULL and are stored as empty strings.
                var table = DatabaseHelper.ExecuteQuery($@"
SELECT w.*, ISNULL(p.{pCol}, p.ename) AS prj_name,
       ISNULL(e.{eCol}, e.full_name_en) AS resp_name
FROM {TABLE_NAME} w
LEFT JOIN projects p ON LTRIM(RTRIM(w.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(w.responsible)) = LTRIM(RTRIM(e.emp_code))
{filter} ORDER BY w.week_no DESC, w.report_date DESC, w.Id DESC");

                foreach (DataRow r in table.Rows)
                {
                    _items.Add(new WeeklyUpdateItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        WeekNo = r["week_no"] != DBNull.Value ? Convert.ToInt32(r["week_no"]) : 0,
                        ReportDate = r["report_date"] != DBNull.Value ? Convert.ToDateTime(r["report_date"]) : null,
                        ActivityCode = r["activity_code"]?.ToString()?.Trim() ?? "",
                        ActivityName = r["activity_name"]?.ToString()?.Trim() ?? "",
                        ResponsibleCode = r["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = r["resp_name"]?.ToString()?.Trim() ?? "",
                        PlannedPct = r["planned_pct"] != DBNull.Value ? Convert.ToDecimal(r["planned_pct"]) : 0,
                        ActualPct = r["actual_pct"] != DBNull.Value ? Convert.ToDecimal(r["actual_pct"]) : 0,
                        DeviationPct = r["deviation_pct"] != DBNull.Value ? Convert.ToDecimal(r["deviation_pct"]) : 0,
                        DoneThisWeek = r["done_this_week"]?.ToString()?.Trim() ?? "",
                        PlannedNextWeek = r["planned_next_week"]?.ToString()?.Trim() ?? "",
                        Obstacle = r["obstacle"]?.ToString()?.Trim() ?? "",
                        MgmtSupport = r["mgmt_support"]?.ToString()?.Trim() ?? "",
                        CorrectiveAction = r["corrective_action"]?.ToString()?.Trim() ?? "",
                        CloseDate = r["close_date"] != DBNull.Value ? Convert.ToDateTime(r["close_date"]) : null,
                        Status = r["update_status"]?.ToString()?.Trim() ?? "Open",
                        Notes = r["notes"]?.ToString()?.Trim() ?? "",
                        IsDeleted = DatabaseHelper.ToBool(r["is_deleted"]),
                    });
                }
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} تحديث" : $"{_items.Count} updates";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Computes the summary tiles from the loaded rows only, so the project and date filters
        /// apply to them too.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            // The empty check is needed because Max and Average throw on an empty sequence.
            txtCurrentWeek.Text = _items.Count > 0 ? _items.Max(x => x.WeekNo).ToString() : "0";
            // Averages the stored deviations and shows one decimal. Deviations of -5, 0 and 2, for
            // example, show as -1.0.
            txtAvgDeviation.Text = _items.Count > 0 ? _items.Average(x => (double)x.DeviationPct).ToString("N1") : "0";
            // The comparison is exact and case-sensitive against the status key, not the
            // translated label.
            txtOpen.Text = _items.Count(x => x.Status == "Open").ToString();
            // Counts rows whose obstacle text has at least one non-whitespace character.
            txtWithObstacles.Text = _items.Count(x => !string.IsNullOrWhiteSpace(x.Obstacle)).ToString();
        }

        // تحويل نص إلى رقم بثبات الثقافة، ثم بثقافة الجهاز إن تعذّر ذلك
        private static decimal Num(string t) => decimal.TryParse((t ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
            ? v : (decimal.TryParse((t ?? "").Trim(), out var v2) ? v2 : 0m);
        /// <summary>
        /// Integer version of Num. It tries invariant with NumberStyles.Any first, then the current
        /// culture, then gives 0. "7" gives 7, and "" or "abc" gives 0.
        /// </summary>
        private static int NumI(string t) => int.TryParse((t ?? "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var v)
            ? v : (int.TryParse((t ?? "").Trim(), out var v2) ? v2 : 0);
        /// <summary>
        /// Decimals are formatted invariantly because they go straight into SQL text. A comma
        /// decimal separator would break the statement's value list.
        /// </summary>
        private static string Inv(decimal v) => v.ToString(CultureInfo.InvariantCulture);

        // الانحراف = الفعلي − المخطط (يُحسب تلقائياً)
        private void Calc_Changed(object s, TextChangedEventArgs e)
        {
            // Returns when a box does not exist yet, which can happen if TextChanged fires while
            // the form is still being built.
            if (txtDeviationPct == null || txtPlannedPct == null || txtActualPct == null) return;
            // With planned 40 and actual 35, this shows -5.00. The box is display only, because
            // BtnSave_Click computes the deviation again from the parsed values.
            var d = Num(txtActualPct.Text) - Num(txtPlannedPct.Text);
            txtDeviationPct.Text = d.ToString("N2", CultureInfo.InvariantCulture);
        }

        // استخراج كود النشاط (يدعم الكتابة في وضع القائمة القابلة للكتابة)
        private string GetActivityCode()
        {
            // A real list selection wins. Its value is the bare activity code key.
            var v = cmbActivity.SelectedValue?.ToString()?.Trim() ?? "";
            if (!string.IsNullOrEmpty(v)) return v;
            // الكتابة في وضع القائمة القابلة للكتابة — تحقق من "KEY - VALUE"
            var typed = (cmbActivity.Text ?? "").Trim();
            if (string.IsNullOrEmpty(typed)) return "";
            // Typed text such as "A100 - Excavation" gives "A100", and plain "A100" is returned as
            // it is. A separator at position 0 is not treated as a split, so the whole text is
            // returned.
            int sep = typed.IndexOf(" - ", StringComparison.Ordinal);
            return sep > 0 ? typed.Substring(0, sep).Trim() : typed;
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // The mode comes only from _editId, which DgData_SelectionChanged sets and
            // BtnNew_Click clears.
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // Edit permission is checked for updates and add permission for inserts.
            if (isEdit ? !Services.PermissionGate.CanEditScreen("projects", FEATURE) : !Services.PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The feature limit applies only to new records. Edits never count against it.
            if (!isEdit && !Services.FeatureGate.CanPerformAction(FEATURE, _language, out var limitMsg))
            { msgs.Show(limitMsg); return; }
            try
            {
                var pc = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // A project is the only required field. Every other field falls back to empty, 0
                // or NULL.
                if (string.IsNullOrEmpty(pc)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }
                var resp = cmbResponsible.SelectedValue?.ToString()?.Trim() ?? "";
                var status = cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Open";
                // Unparsable numbers are saved as 0, not rejected. An actual of "abc" against
                // planned 20 stores a deviation of -20.
                int weekNo = NumI(txtWeekNo.Text);
                decimal planned = Num(txtPlannedPct.Text);
                decimal actual = Num(txtActualPct.Text);
                decimal deviation = actual - planned;
                // These escaped values are used only inside the SQL text. The sync objects below
                // read the unescaped control text again.
                var act = DatabaseHelper.SafeString(GetActivityCode());
                var actName = DatabaseHelper.SafeString(txtActivityName.Text?.Trim() ?? "");
                var done = DatabaseHelper.SafeString(txtDoneWeek.Text?.Trim() ?? "");
                var next = DatabaseHelper.SafeString(txtNextWeek.Text?.Trim() ?? "");
                var obs = DatabaseHelper.SafeString(txtObstacle.Text?.Trim() ?? "");
                var mgmt = DatabaseHelper.SafeString(txtMgmtSupport.Text?.Trim() ?? "");
                var corr = DatabaseHelper.SafeString(txtCorrective.Text?.Trim() ?? "");
                var notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                // A date that does not parse is written as SQL NULL. The sync object below turns
                // this same NULL marker back into a null DateTime.
                string dateVal = DateTime.TryParse(dpDate.Text, out var d1) ? $"'{d1:yyyy-MM-dd}'" : "NULL";
                string closeVal = DateTime.TryParse(dpCloseDate.Text, out var d2) ? $"'{d2:yyyy-MM-dd}'" : "NULL";

                if (isEdit)
                {
                    // Rows are matched by code, not Id. modified_by is put into the statement as
                    // written, with no quotes.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET project_code=N'{DatabaseHelper.SafeString(pc)}', week_no={weekNo}, report_date={dateVal},
                        activity_code=N'{act}', activity_name=N'{actName}', responsible=N'{DatabaseHelper.SafeString(resp)}',
                        planned_pct={Inv(planned)}, actual_pct={Inv(actual)}, deviation_pct={Inv(deviation)},
                        done_this_week=N'{done}', planned_next_week=N'{next}',
                        obstacle=N'{obs}', mgmt_support=N'{mgmt}', corrective_action=N'{corr}',
                        close_date={closeVal}, update_status=N'{DatabaseHelper.SafeString(status)}', notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    if (_syncService != null)
                    {
                        // Builds the values a second time from the controls instead of reusing the
                        // escaped strings. GetActivityCode is called again for the same reason.
                        var upd = new { code = _editId, project_code = pc, week_no = weekNo, report_date = dateVal == "NULL" ? (DateTime?)null : d1, activity_code = GetActivityCode(), activity_name = txtActivityName.Text?.Trim() ?? "", responsible = resp, planned_pct = planned, actual_pct = actual, deviation_pct = deviation, done_this_week = txtDoneWeek.Text?.Trim() ?? "", planned_next_week = txtNextWeek.Text?.Trim() ?? "", obstacle = txtObstacle.Text?.Trim() ?? "", mgmt_support = txtMgmtSupport.Text?.Trim() ?? "", corrective_action = txtCorrective.Text?.Trim() ?? "", close_date = closeVal == "NULL" ? (DateTime?)null : d2, update_status = status, notes = txtNotes.Text?.Trim() ?? "" };
                        _syncService.TrackUpdate(TABLE_NAME, 0, upd, upd);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode gets the table, column, "WU-" prefix, 4 and an INSERT
                    // statement whose @code placeholder it fills. The code it returns is then used
                    // for the status message and the sync record.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "WU-", 4, $@"INSERT INTO {TABLE_NAME}
                        (code, project_code, week_no, report_date, activity_code, activity_name, responsible,
                         planned_pct, actual_pct, deviation_pct, done_this_week, planned_next_week, obstacle,
                         mgmt_support, corrective_action, close_date, update_status, notes,
                         is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(pc)}', {weekNo}, {dateVal}, N'{act}', N'{actName}', N'{DatabaseHelper.SafeString(resp)}',
                         {Inv(planned)}, {Inv(actual)}, {Inv(deviation)}, N'{done}', N'{next}', N'{obs}',
                         N'{mgmt}', N'{corr}', {closeVal}, N'{DatabaseHelper.SafeString(status)}', N'{notes}',
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')", 0);
                    if (_syncService != null) _syncService.TrackInsert(TABLE_NAME, 0, new { code = newCode, project_code = pc, week_no = weekNo, report_date = dateVal == "NULL" ? (DateTime?)null : d1, activity_code = GetActivityCode(), activity_name = txtActivityName.Text?.Trim() ?? "", responsible = resp, planned_pct = planned, actual_pct = actual, deviation_pct = deviation, done_this_week = txtDoneWeek.Text?.Trim() ?? "", planned_next_week = txtNextWeek.Text?.Trim() ?? "", obstacle = txtObstacle.Text?.Trim() ?? "", mgmt_support = txtMgmtSupport.Text?.Trim() ?? "", corrective_action = txtCorrective.Text?.Trim() ?? "", close_date = closeVal == "NULL" ? (DateTime?)null : d2, update_status = status, notes = txtNotes.Text?.Trim() ?? "", is_deleted = false });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // After both an insert and an update, the grid reloads and the form clears back to
                // new-record mode.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            // A placeholder only. The real code is created at insert time and is never read back
            // from this box.
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // Clearing the project raises CmbProject_SelectionChanged, which reloads the activity
            // list for all projects.
            cmbProject.SelectedIndex = -1;
            if (cmbResponsible.Items.Count > 0) cmbResponsible.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            if (cmbActivity.Items.Count > 0) cmbActivity.SelectedIndex = 0;
            txtWeekNo.Text = "0";
            txtActivityName.Text = "";
            // These reset values match what Calc_Changed would produce for 0 and 0, so the
            // deviation box shows 0.00 right away.
            txtPlannedPct.Text = "0"; txtActualPct.Text = "0"; txtDeviationPct.Text = "0.00";
            txtDoneWeek.Text = "";
            txtNextWeek.Text = "";
            txtObstacle.Text = "";
            txtMgmtSupport.Text = "";
            txtCorrective.Text = "";
            txtNotes.Text = "";
            dpDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpCloseDate.Text = "";
            cmbProject.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Returns silently when no record is selected.
            if (_editId == "") return;
            if (!Services.PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا التحديث؟" : "Delete this update?")) return;
            try
            {
                // A soft delete. The row stays in the table with is_deleted set, and LoadData's
                // filter hides it.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    // Only the code and the deleted flag go to sync, as an update rather than a
                    // delete.
                    var del = new { code = _editId, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, del, del);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // When LoadData clears the list and the selection becomes null, this skips, so the
            // form keeps its current values.
            if (dgData.SelectedItem is WeeklyUpdateItem w)
            {
                _editId = w.Code;
                txtCode.Text = w.Code;
                // The project is set first. Its change event and the explicit call below both
                // rebuild the activity list before the activity is chosen. Setting the activity
                // first would be wiped out by the rebuild.
                cmbProject.SelectedValue = w.ProjectCode;
                LoadActivities(w.ProjectCode);
                cmbActivity.SelectedValue = w.ActivityCode;
                // If the saved code is not in this project's activity list, the code is put into
                // the editable text, where GetActivityCode reads it back.
                if (cmbActivity.SelectedValue == null) cmbActivity.Text = w.ActivityCode;
                cmbResponsible.SelectedValue = w.ResponsibleCode;
                cmbStatus.SelectedValue = w.Status;
                txtWeekNo.Text = w.WeekNo.ToString();
                // This runs after the activity is selected, so the name stored in the update
                // replaces any schedule name the selection handler put in.
                txtActivityName.Text = w.ActivityName;
                // Written invariantly with two decimals so that Num's invariant parse reads them
                // back exactly.
                txtPlannedPct.Text = w.PlannedPct.ToString("F2", CultureInfo.InvariantCulture);
                txtActualPct.Text = w.ActualPct.ToString("F2", CultureInfo.InvariantCulture);
                txtDeviationPct.Text = w.DeviationPct.ToString("F2", CultureInfo.InvariantCulture);
                txtDoneWeek.Text = w.DoneThisWeek;
                txtNextWeek.Text = w.PlannedNextWeek;
                txtObstacle.Text = w.Obstacle;
                txtMgmtSupport.Text = w.MgmtSupport;
                txtCorrective.Text = w.CorrectiveAction;
                txtNotes.Text = w.Notes;
                dpDate.Text = w.ReportDate?.ToString("yyyy-MM-dd") ?? "";
                dpCloseDate.Text = w.CloseDate?.ToString("yyyy-MM-dd") ?? "";
            }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Returns with a status message when the list is empty, so the report arrays are
                // left as they were.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // Everything passed to the preview goes through App's static report fields. Each
                // one this report does not use is reset here, so values from an earlier report on
                // another page do not carry over.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblCurrentWeek.Text}: {txtCurrentWeek.Text} | {lblAvgDeviation.Text}: {txtAvgDeviation.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // These widths are given in the same order as rep_cols and the data1 to data9
                // arrays. Positions 1 to 9 must stay aligned across all three.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 5;
                App.rep_cols_w[5] = 7; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colWeek.Header?.ToString() ?? "";
                App.rep_cols[3] = colDate.Header?.ToString() ?? "";
                App.rep_cols[4] = colProject.Header?.ToString() ?? "";
                App.rep_cols[5] = colActivityName.Header?.ToString() ?? "";
                App.rep_cols[6] = colResponsible.Header?.ToString() ?? "";
                App.rep_cols[7] = colPlanned.Header?.ToString() ?? "";
                App.rep_cols[8] = colActual.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";
                // Every array gets one slot more than there are rows. Only data1 to data9 are
                // filled, and the rest stay allocated but empty.
                int cnt = _items.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt];
                App.data4 = new string[cnt]; App.data5 = new string[cnt]; App.data6 = new string[cnt];
                App.data7 = new string[cnt]; App.data8 = new string[cnt]; App.data9 = new string[cnt];
                App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
                App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt];
                App.data16 = new string[cnt]; App.data17 = new string[cnt]; App.data18 = new string[cnt];
                App.data19 = new string[cnt]; App.data20 = new string[cnt]; App.data21 = new string[cnt];
                App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
                App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt];
                App.datasignature4 = new string[cnt]; App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt];
                App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt]; App.datasignature9 = new string[cnt];
                App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
                App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt];
                App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt];
                App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt]; App.datalast9 = new string[cnt];
                App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
                App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].WeekNo.ToString();
                    // Uses the item's display properties, so the printout shows the same formatted
                    // text as the grid.
                    App.data3[i] = _items[i].DateDisplay;
                    App.data4[i] = _items[i].ProjectName;
                    App.data5[i] = _items[i].ActivityName;
                    App.data6[i] = _items[i].ResponsibleName;
                    App.data7[i] = _items[i].PlannedDisplay;
                    App.data8[i] = _items[i].ActualDisplay;
                    App.data9[i] = _items[i].StatusDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // The page title is used both as App.ReportName and as the preview's title. It was
                // set by ApplyLanguage.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page. It stays loaded and keeps its state.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }
        private void BtnHelp_Click(object s, RoutedEventArgs e) { ProjectsHelp.Show(this, "ScheduleWeeklyUpdatePage", _language); }

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the main desktop window, that window closes the page. Otherwise the page
            // detaches itself from a ContentControl parent, and any other parent is left
            // unchanged.
            if (Window.GetWindow(this) is desktop mw) { mw.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is ignored, so the status bar text and indicator are still updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // A success gives the indicator the first color and a failure the second.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // The mode is stored so later calls such as the print preview theme use the current
            // value.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Replaces brushes under fixed keys in this control's resource dictionary. Any key
                // renamed here has to be renamed wherever it is looked up.
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The form card gets its background set directly as well as through the resources.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // The grid's rows are redrawn so they pick up the new brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex color string each time it is called.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic mode switches the whole page to right-to-left layout. The English branch
                // switches it back.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "التحديث الأسبوعي للبرنامج الزمني"; txtPageSubtitle.Text = "متابعة أسبوعية للأنشطة والانحراف والعوائق والإجراءات التصحيحية";
                lblGridTitle.Text = "التحديثات الأسبوعية"; txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:";
                txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 التحديث:"; lblProject.Text = "📁 المشروع *:"; lblWeekNo.Text = "🔟 الأسبوع:";
                lblDate.Text = "📅 تاريخ التقرير:"; lblResponsible.Text = "👤 المسؤول:";
                lblActivity.Text = "🧱 النشاط:"; lblActivityName.Text = "📝 اسم النشاط:";
                lblPlannedPct.Text = "📊 المخطط %:"; lblActualPct.Text = "📈 الفعلي %:"; lblDeviationPct.Text = "⚖️ الانحراف %:";
                lblStatus.Text = "🚦 الحالة:"; lblDoneWeek.Text = "✅ المنجز هذا الأسبوع:"; lblNextWeek.Text = "📅 المخطط الأسبوع القادم:";
                lblObstacle.Text = "⛔ العائق:"; lblMgmtSupport.Text = "🏛️ المطلوب من الإدارة:"; lblCorrective.Text = "🛠️ الإجراء التصحيحي:";
                lblCloseDate.Text = "📆 تاريخ الإغلاق:"; lblNotes.Text = "🗒️ ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "عدد التحديثات"; lblCurrentWeek.Text = "الأسبوع الحالي"; lblAvgDeviation.Text = "متوسط الانحراف %";
                lblOpen.Text = "مفتوح"; lblWithObstacles.Text = "بها عوائق";
                // These column headers are also read by BtnPrint_Click for the report column
                // titles, so the printout follows the current language.
                colCode.Header = "التحديث"; colWeek.Header = "الأسبوع"; colDate.Header = "التاريخ";
                colProject.Header = "المشروع"; colActivityCode.Header = "كود النشاط"; colActivityName.Header = "اسم النشاط";
                colResponsible.Header = "المسؤول"; colPlanned.Header = "المخطط %"; colActual.Header = "الفعلي %";
                colDeviation.Header = "الانحراف %"; colStatus.Header = "الحالة";
                // The hint states the same rule Calc_Changed and BtnSave_Click use. A negative
                // deviation means actual is below planned.
                txtHint.Text = "💡 الانحراف = الفعلي − المخطط — القيمة السالبة تعني تأخراً يحتاج إجراءً تصحيحياً";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Schedule Weekly Update"; txtPageSubtitle.Text = "Weekly follow-up of activities, deviation, obstacles and corrective actions";
                lblGridTitle.Text = "Weekly Updates"; txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:";
                txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Update:"; lblProject.Text = "📁 Project *:"; lblWeekNo.Text = "🔟 Week:";
                lblDate.Text = "📅 Report Date:"; lblResponsible.Text = "👤 Responsible:";
                lblActivity.Text = "🧱 Activity:"; lblActivityName.Text = "📝 Activity Name:";
                lblPlannedPct.Text = "📊 Planned %:"; lblActualPct.Text = "📈 Actual %:"; lblDeviationPct.Text = "⚖️ Deviation %:";
                lblStatus.Text = "🚦 Status:"; lblDoneWeek.Text = "✅ Done This Week:"; lblNextWeek.Text = "📅 Planned Next Week:";
                lblObstacle.Text = "⛔ Obstacle:"; lblMgmtSupport.Text = "🏛️ Management Support:"; lblCorrective.Text = "🛠️ Corrective Action:";
                lblCloseDate.Text = "📆 Close Date:"; lblNotes.Text = "🗒️ Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Updates"; lblCurrentWeek.Text = "Current Week"; lblAvgDeviation.Text = "Avg Deviation %";
                lblOpen.Text = "Open"; lblWithObstacles.Text = "With Obstacles";
                colCode.Header = "Update"; colWeek.Header = "Week"; colDate.Header = "Date";
                colProject.Header = "Project"; colActivityCode.Header = "Activity Code"; colActivityName.Header = "Activity Name";
                colResponsible.Header = "Responsible"; colPlanned.Header = "Planned %"; colActual.Header = "Actual %";
                colDeviation.Header = "Deviation %"; colStatus.Header = "Status";
                txtHint.Text = "💡 Deviation = Actual − Planned — a negative value means a delay needing corrective action";
            }
        }
    }
}
