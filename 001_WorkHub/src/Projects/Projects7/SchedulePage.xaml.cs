/*
 * A WPF page for managing a project's schedule activities. It lists, filters, creates, edits and
 * soft-deletes rows of the activity table, and shows them in a grid with a summary dashboard. The
 * constructor checks access and fills the lookup combos. It then applies language and theme, binds
 * the grid to `_items` and loads the data. `LoadData` builds one joined query from the filter
 * controls, refills `_items` and recomputes the dashboard. Selecting a grid row copies it into the
 * form and sets `_editId`. Save and Delete use `_editId` to choose between UPDATE and INSERT and
 * to find the row, then reload and reset the form. Print copies `_items` and the grid headers into
 * the shared report fields on `App`.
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

namespace Work_Hub.Projects.Projects7
{
    public partial class SchedulePage : UserControl, IThemeable
    {
        /// <summary>
        /// Every read, update, insert, soft delete and sync-tracking call on the activity rows goes
        /// through this constant. The lookup queries name their own tables.
        /// </summary>
        private const string TABLE_NAME = "schedule_activities";
        /// <summary>
        /// Passed with "projects" to each `PermissionGate` check. It is also passed to the
        /// `FeatureGate` limit check that runs before an insert.
        /// </summary>
        private const string FEATURE = "planning";

        /// <summary>
        /// The grid's `ItemsSource`. `LoadData` clears and refills it. `UpdateDashboard` and
        /// `BtnPrint_Click` read it. Because it is an `ObservableCollection`, the grid shows each
        /// row as soon as it is added.
        /// </summary>
        private readonly ObservableCollection<ScheduleActivityItem> _items = new();
        /// <summary>
        /// Code of the activity being edited. Empty means the form holds a new activity: Save then
        /// inserts, and Delete returns at once. `DgData_SelectionChanged` sets it to the selected
        /// row's code, and `BtnNew_Click` clears it.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// 0 selects the Arabic texts, the `aname` / `full_name_ar` columns and right-to-left
        /// layout. Any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or the constructor throws. Each tracking
        /// call checks for null, so saving still works without tracking.
        /// </summary>
        private SyncService? _syncService;

        public SchedulePage()
        {
            InitializeComponent();
            // When access is refused, the constructor returns here. Nothing below runs: no combos,
            // no `Loaded` hook, no data and no date handlers.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button rules are applied on `Loaded`, once the page's buttons exist in the visual
            // tree.
            Loaded += (s, e) => { PermissionGate.ApplyToButtons(this, "projects", FEATURE); };
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The item class is given the language before any item is created in `LoadData`.
            ScheduleActivityItem.SetLanguage(_language);

            // Any failure here is swallowed and `_syncService` stays null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // The combos must be filled before `LoadData`, which reads
            // `cmbFilterProject.SelectedValue`. `ApplyLanguage` sets the grid headers that
            // printing later copies.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;

            // The default window runs from 30 days before today to 180 days after. The yyyy-MM-dd
            // text is read back by `DateTime.TryParse` in `LoadData`.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.AddDays(180).ToString("yyyy-MM-dd");

            // `handledEventsToo` is true, so `Dates_Changed` runs even when the date control marks
            // `TextChanged` as handled. All three dates trigger it, but only the planned start and
            // the duration feed the result.
            dpPlannedStart.AddHandler(TextBox.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler(Dates_Changed), true);
            dpActualStart.AddHandler(TextBox.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler(Dates_Changed), true);
            dpActualFinish.AddHandler(TextBox.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler(Dates_Changed), true);

            // After the first load, `BtnNew_Click` puts the form into new-record mode. Its
            // arguments are not used, so nulls are accepted.
            LoadData();
            BtnNew_Click(null, null);
        }

        #region Combos
        /// <summary>
        /// Fills the project, responsible, type and priority combos from the database, each in its
        /// own try block. A failed query leaves only that combo empty, and the rest still load.
        /// Each item is a code/text pair, and `SelectedValuePath` "Key" makes `SelectedValue` the
        /// trimmed code.
        /// </summary>
        private void LoadCombos()
        {
            // Picks the localized name column. Each query wraps it in `ISNULL(..., ename)`, so a
            // row with no localized name shows its English name.
            string nameCol = _language == 0 ? "aname" : "ename";

            // المشاريع (لكل من الفلتر وحقل المشروع في النموذج)
            try
            {
                // Each project item has the trimmed code as key and "code - name" as text. For
                // example, code "P-7" with name "Tower" shows as "P-7 - Tower". The same list
                // feeds both the form combo and the filter combo.
                var projItems = new List<KeyValuePair<string, string>>();
                // Only projects not flagged deleted, sorted by code in descending string order.
                var pDt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                foreach (DataRow r in pDt.Rows)
                    projItems.Add(new KeyValuePair<string, string>((r["code"]?.ToString()?.Trim() ?? ""), (r["code"]?.ToString()?.Trim()) + " - " + (r["pname"]?.ToString()?.Trim() ?? "")));
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(projItems);
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";

                // The filter combo starts with an "All" entry whose key is empty. `LoadData`
                // treats an empty key as no project condition.
                var fItems = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— الكل —" : "— All —") };
                fItems.AddRange(projItems);
                cmbFilterProject.ItemsSource = fItems;
                cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key";
                // Index 0 is "All", so the first load is not limited to one project.
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            // مسؤول النشاط — من مهندسي المشروع
            try
            {
                string empName = _language == 0 ? "full_name_ar" : "full_name_en";
                // Lists only active engineers on active, non-deleted project assignments. Codes
                // are trimmed on both sides, so a code stored with padding still matches.
                var eDt = DatabaseHelper.ExecuteQuery($@"
SELECT e.emp_code, ISNULL(e.{empName}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // The "None" entry has an empty key. Saving with it selected stores an empty
                // responsible code.
                var rItems = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow r in eDt.Rows)
                    rItems.Add(new KeyValuePair<string, string>((r["emp_code"]?.ToString()?.Trim() ?? ""), (r["emp_code"]?.ToString()?.Trim()) + " - " + (r["ename"]?.ToString()?.Trim() ?? "")));
                cmbResponsible.ItemsSource = rItems;
                cmbResponsible.DisplayMemberPath = "Value"; cmbResponsible.SelectedValuePath = "Key";
                cmbResponsible.SelectedIndex = 0;
            }
            catch { }

            // نوع النشاط
            try
            {
                // Activity types show only their name, not their code, in the order given by
                // `sort_order`.
                var tItems = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— بدون —" : "— None —") };
                var tDt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS tname FROM schedule_activity_types WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order");
                foreach (DataRow r in tDt.Rows)
                    tItems.Add(new KeyValuePair<string, string>((r["code"]?.ToString()?.Trim() ?? ""), (r["tname"]?.ToString()?.Trim() ?? "")));
                cmbActivityType.ItemsSource = tItems;
                cmbActivityType.DisplayMemberPath = "Value"; cmbActivityType.SelectedValuePath = "Key";
                cmbActivityType.SelectedIndex = 0;
            }
            catch { }

            // الأولوية
            try
            {
                // Priorities are listed in `sort_order`, each shown by name only.
                var pItems = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— بدون —" : "— None —") };
                var pDt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS pname, color FROM task_priorities WHERE is_deleted=0 ORDER BY sort_order");
                foreach (DataRow r in pDt.Rows)
                    pItems.Add(new KeyValuePair<string, string>((r["code"]?.ToString()?.Trim() ?? ""), (r["pname"]?.ToString()?.Trim() ?? "")));
                cmbPriority.ItemsSource = pItems;
                cmbPriority.DisplayMemberPath = "Value"; cmbPriority.SelectedValuePath = "Key";
                cmbPriority.SelectedIndex = 0;
            }
            catch { }

            // Relation and status come from fixed lists outside the try blocks, so they are filled
            // even when every database query failed.
            BuildRelationCombo();
            BuildStatusCombo();
        }

        private void BuildRelationCombo()
        {
            // These keys are what is stored in `relation_type`. `LoadData` turns a blank stored
            // value into "FS", the first and default entry.
            var items = new List<KeyValuePair<string, string>>
            {
                new("FS", _language == 0 ? "FS — نهاية إلى بداية" : "FS — Finish to Start"),
                new("SS", _language == 0 ? "SS — بداية إلى بداية" : "SS — Start to Start"),
                new("FF", _language == 0 ? "FF — نهاية إلى نهاية" : "FF — Finish to Finish"),
                new("SF", _language == 0 ? "SF — بداية إلى نهاية" : "SF — Start to Finish")
            };
            cmbRelation.ItemsSource = items;
            cmbRelation.DisplayMemberPath = "Value"; cmbRelation.SelectedValuePath = "Key";
            cmbRelation.SelectedIndex = 0;
        }
        private void BuildStatusCombo()
        {
            // These keys are what is stored in `activity_status`. "Delayed" is counted by
            // `UpdateDashboard`, and a blank stored value is read back as "NotStarted".
            var items = new List<KeyValuePair<string, string>>
            {
                new("NotStarted", _language == 0 ? "لم يبدأ" : "Not Started"),
                new("InProgress", _language == 0 ? "قيد التنفيذ" : "In Progress"),
                new("Delayed",    _language == 0 ? "متأخر" : "Delayed"),
                new("Done",       _language == 0 ? "منجز" : "Done"),
                new("OnHold",     _language == 0 ? "متوقف" : "On Hold")
            };
            cmbStatus.ItemsSource = items;
            cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;
        }
        #endregion

        #region Data
        /// <summary>
        /// Reloads with whatever the project and date filters hold now.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Builds one SELECT from the current filters and joins each lookup table for display
        /// names. Each row becomes a `ScheduleActivityItem` in `_items`, and the dashboard and
        /// record count are refreshed. Errors go to the status bar.
        /// </summary>
        private void LoadData()
        {
            // Cleared before querying. If the query fails, the grid stays empty or partly filled,
            // and the error appears in the status bar while the dashboard keeps its old figures.
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string empName = _language == 0 ? "full_name_ar" : "full_name_en";
                string filterPrj = (cmbFilterProject.SelectedValue as string)?.Trim() ?? "";
                // Only non-deleted rows are shown. A chosen project adds a match on the trimmed
                // project code.
                string where = "WHERE a.is_deleted=0";
                if (!string.IsNullOrEmpty(filterPrj))
                    where += $" AND LTRIM(RTRIM(a.project_code)) = N'{DatabaseHelper.SafeString(filterPrj)}'";

                // فلتر التاريخ على البداية المخططة — النشاط يظهر ضمن النطاق إذا بدأ داخله
                if (DateTime.TryParse(dpFrom.Text, out var dtFrom))
                    where += $" AND a.planned_start >= '{dtFrom:yyyy-MM-dd}'";
                // Both bounds are inclusive, and text that does not parse drops that bound. While
                // any bound is set, activities with no planned start are left out, because a NULL
                // comparison is never true in SQL.
                if (DateTime.TryParse(dpTo.Text, out var dtTo))
                    where += $" AND a.planned_start <= '{dtTo:yyyy-MM-dd}'";

                // `LEFT JOIN`s keep activities whose project, responsible, type or priority has no
                // match; those names come back null and end up as "". Rows are ordered by planned
                // start, then `Id`, so rows with equal starts keep a stable order.
                string sql = $@"
SELECT a.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(e.{empName}, e.full_name_en) AS resp_name,
       ISNULL(t.{nameCol}, t.ename) AS type_name,
       ISNULL(pr.{nameCol}, pr.ename) AS pri_name, pr.color AS pri_color
FROM {TABLE_NAME} a
LEFT JOIN projects p ON LTRIM(RTRIM(a.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(a.responsible)) = LTRIM(RTRIM(e.emp_code))
LEFT JOIN schedule_activity_types t ON LTRIM(RTRIM(a.activity_type)) = LTRIM(RTRIM(t.code))
LEFT JOIN task_priorities pr ON LTRIM(RTRIM(a.priority_code)) = LTRIM(RTRIM(pr.code))
{where} ORDER BY a.planned_start, a.Id";

                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow row in dt.Rows)
                {
                    // Text columns are trimmed, with null read as "". Numeric columns read
                    // `DBNull` as 0, and date columns read it as null. Blank relation and status
                    // fall back to "FS" and "NotStarted", the same defaults the combos and the
                    // save path use.
                    _items.Add(new ScheduleActivityItem
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        ProjectCode = row["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = row["prj_name"]?.ToString()?.Trim() ?? "",
                        Wbs = row["wbs"]?.ToString()?.Trim() ?? "",
                        ActivityCode = row["activity_code"]?.ToString()?.Trim() ?? "",
                        WorkGroup = row["work_group"]?.ToString()?.Trim() ?? "",
                        ActivityName = row["activity_name"]?.ToString()?.Trim() ?? "",
                        ActivityType = row["activity_type"]?.ToString()?.Trim() ?? "",
                        ActivityTypeName = row["type_name"]?.ToString()?.Trim() ?? "",
                        PlannedDuration = row["planned_duration"] == DBNull.Value ? 0 : Convert.ToInt32(row["planned_duration"]),
                        PlannedStart = row["planned_start"] == DBNull.Value ? null : Convert.ToDateTime(row["planned_start"]),
                        PlannedFinish = row["planned_finish"] == DBNull.Value ? null : Convert.ToDateTime(row["planned_finish"]),
                        ActualStart = row["actual_start"] == DBNull.Value ? null : Convert.ToDateTime(row["actual_start"]),
                        ActualFinish = row["actual_finish"] == DBNull.Value ? null : Convert.ToDateTime(row["actual_finish"]),
                        PredecessorCode = row["predecessor_code"]?.ToString()?.Trim() ?? "",
                        RelationType = string.IsNullOrWhiteSpace(row["relation_type"]?.ToString()) ? "FS" : row["relation_type"].ToString().Trim(),
                        LagDays = row["lag_days"] == DBNull.Value ? 0 : Convert.ToInt32(row["lag_days"]),
                        ResponsibleCode = row["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = row["resp_name"]?.ToString()?.Trim() ?? "",
                        PriorityCode = row["priority_code"]?.ToString()?.Trim() ?? "",
                        PriorityName = row["pri_name"]?.ToString()?.Trim() ?? "",
                        PriorityColor = row["pri_color"]?.ToString()?.Trim() ?? "",
                        ActivityWeight = row["activity_weight"] == DBNull.Value ? 0 : Convert.ToDecimal(row["activity_weight"]),
                        PlannedPct = row["planned_pct"] == DBNull.Value ? 0 : Convert.ToDecimal(row["planned_pct"]),
                        ActualPct = row["actual_pct"] == DBNull.Value ? 0 : Convert.ToDecimal(row["actual_pct"]),
                        DeviationPct = row["deviation_pct"] == DBNull.Value ? 0 : Convert.ToDecimal(row["deviation_pct"]),
                        Status = string.IsNullOrWhiteSpace(row["activity_status"]?.ToString()) ? "NotStarted" : row["activity_status"].ToString().Trim(),
                        Notes = row["notes"]?.ToString()?.Trim() ?? ""
                    });
                }

                // Runs only after every row has been added, so the figures cover the full filtered
                // list.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} نشاط" : $"{_items.Count} activities";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>لوحة المؤشرات. SPI = مجموع(وزن×فعلي) ÷ مجموع(وزن×مخطط).</summary>
        private void UpdateDashboard()
        {
            // Every figure is computed over `_items` as currently filtered, not over the whole
            // table.
            txtCount.Text = _items.Count.ToString();

            // Example: activity A has weight 0.6, planned 50 and actual 40; activity B has weight
            // 0.4, planned 100 and actual 100. Then `wActual` = 24 + 40 = 64 and `wPlanned` = 30 +
            // 40 = 70.
            decimal wActual = _items.Sum(x => x.ActivityWeight * x.ActualPct);
            decimal wPlanned = _items.Sum(x => x.ActivityWeight * x.PlannedPct);
            // Continuing that example, SPI = 64 / 70 ≈ 0.914, shown as "0.91". When every weight
            // or planned % is zero, `wPlanned` is 0 and SPI shows 0 instead of dividing by zero.
            decimal spi = wPlanned == 0 ? 0 : wActual / wPlanned;
            txtSpi.Text = spi.ToString("0.00", CultureInfo.InvariantCulture);

            // A plain average that ignores weights, with one decimal. An empty list shows "0".
            txtAvgActual.Text = _items.Count > 0
                ? _items.Average(x => x.ActualPct).ToString("F1", CultureInfo.InvariantCulture) : "0";
            // An activity counts once even when it is both marked "Delayed" and behind plan.
            txtDelayed.Text = _items.Count(x => x.Status == "Delayed" || x.DeviationPct < 0).ToString();
            // Completion depends only on actual % reaching 100, whatever the status says.
            txtCompleted.Text = _items.Count(x => x.ActualPct >= 100).ToString();
        }
        #endregion

        #region CRUD
        /// <summary>
        /// Parses a number field leniently. It tries the invariant culture first ("12.5" → 12.5,
        /// "1e2" → 100), then the current culture, then invariant with `NumberStyles.Any`, which
        /// also allows thousands separators and currency signs. Null, empty or unreadable text
        /// gives 0, so no value ever throws.
        /// </summary>
        private static decimal Num(string? t)
        {
            var s = (t ?? "").Trim();
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return v;
            if (decimal.TryParse(s, out v)) return v;
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out v)) return v;
            return 0;
        }
        /// <summary>
        /// Integer version of `Num`. `NumberStyles.Any` accepts "5.0" as 5, but "5.5" fails both
        /// tries and gives 0, as do empty and non-numeric text.
        /// </summary>
        private static int NumI(string? t)
        {
            var s = (t ?? "").Trim();
            if (int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v)) return v;
            if (int.TryParse(s, out v)) return v;
            return 0;
        }
        /// <summary>
        /// Formats decimals for SQL literals with a dot separator whatever the UI culture, so 0.75
        /// is written as 0.75 and never as "0,75".
        /// </summary>
        private static string Inv(decimal d) => d.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// The handler can fire while `InitializeComponent` is still running, before the named
        /// controls are assigned, which is why it checks them for null. It is also called directly
        /// with null arguments from Save, New and row selection.
        /// </summary>
        private void Dates_Changed(object? sender, TextChangedEventArgs e)
        {
            // النهاية المخططة = البداية + (المدة − 1)
            if (dpPlannedStart == null || txtDuration == null || txtPlannedFinish == null) return;
            try
            {
                // The count is inclusive. A start on the 1st with duration 10 ends on the 10th,
                // and duration 1 ends on the start day.
                int dur = NumI(txtDuration.Text);
                // A duration of 0 or less, unreadable duration text or an unreadable start date
                // clears the finish. Save then stores NULL for planned finish.
                if (DateTime.TryParse(dpPlannedStart.Text, out var ps) && dur > 0)
                    txtPlannedFinish.Text = ps.AddDays(dur - 1).ToString("yyyy-MM-dd");
                else
                    txtPlannedFinish.Text = "";
            }
            catch { }
        }

        /// <summary>
        /// Recomputes the deviation box from the two percentage boxes. Save, New and row selection
        /// also call it directly.
        /// </summary>
        private void Calc_Changed(object? sender, TextChangedEventArgs e)
        {
            // الانحراف = فعلي% − مخطط%
            if (txtPlannedPct == null || txtActualPct == null || txtDeviationPct == null) return;
            try
            {
                // Example: actual "40" and planned "50" give "-10.00". Unreadable text counts as
                // 0.
                decimal dev = Num(txtActualPct.Text) - Num(txtPlannedPct.Text);
                txtDeviationPct.Text = dev.ToString("F2", CultureInfo.InvariantCulture);
            }
            catch { }
        }

        /// <summary>
        /// Validates the form and writes it as an UPDATE when `_editId` is set, or an INSERT with a
        /// generated code otherwise. It then records the change with the sync service if there is
        /// one, reloads the grid and resets the form.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Refreshes planned finish and deviation first, so the values saved match the current
            // start, duration and percentages.
            Dates_Changed(null, null);
            Calc_Changed(null, null);
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // Editing needs edit rights and adding needs add rights; the message is the same in
            // both cases.
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The feature limit is checked only for new activities. Edits are never blocked by it.
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out var limitMsg)) { msgs.Show(limitMsg); return; }
            try
            {
                // Project and activity name are the only required fields. Each check returns
                // before any database call.
                string project = (cmbProject.SelectedValue as string)?.Trim() ?? "";
                if (string.IsNullOrEmpty(project)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }

                string activityName = txtActivityName.Text?.Trim() ?? "";
                if (string.IsNullOrEmpty(activityName)) { msgs.Show(_language == 0 ? "يرجى إدخال اسم النشاط" : "Enter the activity name"); return; }

                string wbs = txtWbs.Text?.Trim() ?? "";
                string actCode = txtActivityCode.Text?.Trim() ?? "";
                string workGrp = txtWorkGroup.Text?.Trim() ?? "";
                // Combo keys pass through `SafeString` here. Typed text passes through it where
                // the SQL is built. The sync payloads therefore carry combo keys in their
                // processed form.
                string actType = DatabaseHelper.SafeString((cmbActivityType.SelectedValue as string)?.Trim() ?? "");
                string predC = txtPredecessor.Text?.Trim() ?? "";
                // With nothing selected, relation falls back to "FS" and status to "NotStarted".
                string relType = DatabaseHelper.SafeString((cmbRelation.SelectedValue as string)?.Trim() ?? "FS");
                string respC = DatabaseHelper.SafeString((cmbResponsible.SelectedValue as string)?.Trim() ?? "");
                string priC = DatabaseHelper.SafeString((cmbPriority.SelectedValue as string)?.Trim() ?? "");
                string status = DatabaseHelper.SafeString((cmbStatus.SelectedValue as string)?.Trim() ?? "NotStarted");
                string notes = txtNotes.Text?.Trim() ?? "";
                int duration = NumI(txtDuration.Text);
                int lag = NumI(txtLag.Text);
                // Weight is held to 0..1: typing 1.5 saves 1 and -0.2 saves 0. Percentages are
                // saved as parsed.
                decimal weight = Math.Clamp(Num(txtWeight.Text), 0, 1);
                decimal plannedPct = Num(txtPlannedPct.Text);
                decimal actualPct = Num(txtActualPct.Text);
                // Deviation is recomputed here from the parsed values, not read back from the
                // deviation text box.
                decimal deviation = actualPct - plannedPct;

                // Each date becomes a quoted yyyy-MM-dd literal or the bare keyword NULL. The
                // "NULL" string is checked again when building the sync payloads. Planned finish
                // comes from the box `Dates_Changed` filled.
                string ps = DateTime.TryParse(dpPlannedStart.Text, out var dPs) ? $"'{dPs:yyyy-MM-dd}'" : "NULL";
                string pf = DateTime.TryParse(txtPlannedFinish.Text, out var dPf) ? $"'{dPf:yyyy-MM-dd}'" : "NULL";
                string rs = DateTime.TryParse(dpActualStart.Text, out var dRs) ? $"'{dRs:yyyy-MM-dd}'" : "NULL";
                string rf = DateTime.TryParse(dpActualFinish.Text, out var dRf) ? $"'{dRf:yyyy-MM-dd}'" : "NULL";

                if (isEdit)
                {
                    // Matches the row by code and overwrites every editable column, stamping
                    // `modified_by` and `modified_date`. The creation columns, company and
                    // `is_deleted` are left alone.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET project_code=N'{DatabaseHelper.SafeString(project)}',
                        wbs=N'{DatabaseHelper.SafeString(wbs)}', activity_code=N'{DatabaseHelper.SafeString(actCode)}', work_group=N'{DatabaseHelper.SafeString(workGrp)}', activity_name=N'{DatabaseHelper.SafeString(activityName)}',
                        activity_type=N'{actType}', planned_duration={duration}, planned_start={ps}, planned_finish={pf},
                        actual_start={rs}, actual_finish={rf},
                        predecessor_code=N'{DatabaseHelper.SafeString(predC)}', relation_type=N'{relType}', lag_days={lag},
                        responsible=N'{respC}', priority_code=N'{priC}', activity_weight={Inv(weight)},
                        planned_pct={Inv(plannedPct)}, actual_pct={Inv(actualPct)}, deviation_pct={Inv(deviation)},
                        activity_status=N'{status}', notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    if (_syncService != null)
                    {
                        // The payload repeats the saved values, with dates as nullable `DateTime`.
                        // The same object is passed as both the old and the new state.
                        var data = new { code = _editId, project_code = project, wbs, activity_code = actCode, work_group = workGrp, activity_name = activityName, activity_type = actType, planned_duration = duration, planned_start = ps == "NULL" ? (DateTime?)null : dPs, planned_finish = pf == "NULL" ? (DateTime?)null : dPf, actual_start = rs == "NULL" ? (DateTime?)null : dRs, actual_finish = rf == "NULL" ? (DateTime?)null : dRf, predecessor_code = predC, relation_type = relType, lag_days = lag, responsible = respC, priority_code = priC, activity_weight = weight, planned_pct = plannedPct, actual_pct = actualPct, deviation_pct = deviation, activity_status = status, notes = notes };
                        _syncService.TrackUpdate(TABLE_NAME, 0, data, data);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // `@code` is left as a placeholder for `GenerateSequentialCode`. `created_by`
                    // and `Iding` both get `App.UserCode`, and `pc_nm` gets the machine name.
                    string sql = $@"INSERT INTO {TABLE_NAME}
                        (code, project_code, wbs, activity_code, work_group, activity_name, activity_type,
                         planned_duration, planned_start, planned_finish, actual_start, actual_finish,
                         predecessor_code, relation_type, lag_days, responsible, priority_code, activity_weight,
                         planned_pct, actual_pct, deviation_pct, activity_status,
                         notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(project)}', N'{DatabaseHelper.SafeString(wbs)}', N'{DatabaseHelper.SafeString(actCode)}', N'{DatabaseHelper.SafeString(workGrp)}', N'{DatabaseHelper.SafeString(activityName)}', N'{actType}',
                         {duration}, {ps}, {pf}, {rs}, {rf},
                         N'{DatabaseHelper.SafeString(predC)}', N'{relType}', {lag}, N'{respC}', N'{priC}', {Inv(weight)},
                         {Inv(plannedPct)}, {Inv(actualPct)}, {Inv(deviation)}, N'{status}',
                         N'{DatabaseHelper.SafeString(notes)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')";
                    // Receives the INSERT together with the "SA-" prefix and 4. Its return value
                    // is used as the new activity's code in the sync payload and the status
                    // message.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "SA-", 4, sql, 0, null);
                    if (_syncService != null)
                    {
                        var data = new { code = newCode, project_code = project, wbs, activity_code = actCode, work_group = workGrp, activity_name = activityName, activity_type = actType, planned_duration = duration, planned_start = ps == "NULL" ? (DateTime?)null : dPs, planned_finish = pf == "NULL" ? (DateTime?)null : dPf, actual_start = rs == "NULL" ? (DateTime?)null : dRs, actual_finish = rf == "NULL" ? (DateTime?)null : dRf, predecessor_code = predC, relation_type = relType, lag_days = lag, responsible = respC, priority_code = priC, activity_weight = weight, planned_pct = plannedPct, actual_pct = actualPct, deviation_pct = deviation, activity_status = status, notes = notes, is_deleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, data);
                    }
                    // The status message shows the new code so the user can find the row.
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // Reload first so the grid shows the change, then reset the form so `_editId` is
                // cleared and the next save inserts.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Puts the form into new-record mode. Both arguments are unused, so internal callers pass
        /// nulls.
        /// </summary>
        private void BtnNew_Click(object? s, RoutedEventArgs? e)
        {
            // Clearing this makes the next Save an INSERT.
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // No project is preselected, so Save refuses until the user picks one.
            cmbProject.SelectedIndex = -1;
            // Index 0 is "None" for type, responsible and priority, "FS" for relation and
            // "NotStarted" for status. The count checks skip combos that were left empty by a
            // failed load.
            if (cmbActivityType.Items.Count > 0) cmbActivityType.SelectedIndex = 0;
            if (cmbResponsible.Items.Count > 0) cmbResponsible.SelectedIndex = 0;
            if (cmbPriority.Items.Count > 0) cmbPriority.SelectedIndex = 0;
            if (cmbRelation.Items.Count > 0) cmbRelation.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtWbs.Text = ""; txtActivityCode.Text = ""; txtWorkGroup.Text = ""; txtActivityName.Text = "";
            txtDuration.Text = "0"; txtLag.Text = "0"; txtPredecessor.Text = "";
            txtWeight.Text = "0"; txtPlannedPct.Text = "0"; txtActualPct.Text = "0"; txtDeviationPct.Text = "0";
            txtNotes.Text = "";
            // Planned start defaults to today. With duration "0", the recompute below leaves
            // planned finish empty.
            dpPlannedStart.Text = DateTime.Today.ToString("yyyy-MM-dd"); dpActualStart.Text = ""; dpActualFinish.Text = "";
            txtPlannedFinish.Text = "";
            // Derived fields are recomputed explicitly rather than relying on the text-changed
            // events from the assignments above.
            Dates_Changed(null, null); Calc_Changed(null, null);
            cmbProject.Focus();
        }

        /// <summary>
        /// Soft-deletes the activity being edited after a permission check and a confirmation. The
        /// row is flagged, not removed, and `LoadData` hides it from then on.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With no activity selected there is nothing to delete, so no permission prompt or
            // question is shown.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا النشاط؟" : "Delete this activity?")) return;
            try
            {
                // Flags the row and stamps who changed it and when. Only rows matching `_editId`
                // are affected.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                // The sync payload holds only the code and the deleted flag.
                if (_syncService != null) { var delData = new { code = _editId, is_deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, delData, delData); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected activity into the form and enters edit mode. When the grid's
        /// selection is cleared, for example by a reload, `SelectedItem` is not an item and the
        /// form is left as it is.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is ScheduleActivityItem item)
            {
                // From here on, Save updates this code and Delete removes it.
                _editId = item.Code;
                txtCode.Text = item.Code;
                // Combos are matched by stored code. When a code is not in a combo's list, WPF
                // leaves that combo with no selection, and Save then reads its fallback value.
                cmbProject.SelectedValue = item.ProjectCode;
                cmbActivityType.SelectedValue = item.ActivityType;
                cmbResponsible.SelectedValue = item.ResponsibleCode;
                cmbPriority.SelectedValue = item.PriorityCode;
                cmbRelation.SelectedValue = item.RelationType;
                cmbStatus.SelectedValue = item.Status;
                txtWbs.Text = item.Wbs; txtActivityCode.Text = item.ActivityCode; txtWorkGroup.Text = item.WorkGroup;
                txtActivityName.Text = item.ActivityName;
                txtDuration.Text = item.PlannedDuration.ToString();
                txtLag.Text = item.LagDays.ToString();
                txtPredecessor.Text = item.PredecessorCode;
                // Weight is shown with up to four decimals and the percentages with one, all with
                // a dot separator, so `Num` reads them back on its first try.
                txtWeight.Text = item.ActivityWeight.ToString("0.####", CultureInfo.InvariantCulture);
                txtPlannedPct.Text = item.PlannedPct.ToString("F1", CultureInfo.InvariantCulture);
                txtActualPct.Text = item.ActualPct.ToString("F1", CultureInfo.InvariantCulture);
                txtNotes.Text = item.Notes;
                dpPlannedStart.Text = item.PlannedStart?.ToString("yyyy-MM-dd") ?? "";
                dpActualStart.Text = item.ActualStart?.ToString("yyyy-MM-dd") ?? "";
                dpActualFinish.Text = item.ActualFinish?.ToString("yyyy-MM-dd") ?? "";
                txtPlannedFinish.Text = item.PlannedFinish?.ToString("yyyy-MM-dd") ?? "";
                // The stored planned finish is replaced by the value derived from start and
                // duration, and the deviation by actual minus planned.
                Dates_Changed(null, null); Calc_Changed(null, null);
            }
        }
        #endregion

        #region Print
        /// <summary>
        /// Stages the current grid contents in `App`'s shared report fields and opens a modal print
        /// preview. Nothing is printed when the list is empty.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The subtitle joins the record count, SPI and average actual % exactly as the
                // dashboard currently shows them.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblSpi.Text}: {txtSpi.Text} | {lblAvgActual.Text}: {txtAvgActual.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Resets the shared column widths, heights, labels and side blocks, so settings
                // left from another report do not carry into this one.
                for (int j = 1; j <= 9; j++) App.rep_cols_w[j] = 0;
                for (int j = 0; j <= 20; j++) { App.ssrep_cols_w[j] = 0; App.ssrep_cols_h[j] = -30; App.srep_cols[j] = ""; }
                for (int j = 0; j <= 2; j++) { App.rep_cols_l[j] = 0; App.rep_cols_wl[j] = 0; App.rep_cols_l2[j] = 0; App.rep_cols_wl2[j] = 0; }
                for (int j = 1; j <= 9; j++) App.rep_cols_h[j] = 0;
                for (int j = 10; j <= 26; j++) { App.rep_cols_h[j] = -10; App.rep_cols_w[j] = 0; }
                App.doc_orin = "2";
                // Widths for the nine printed columns, in the order of the headers set below.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 7; App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;
                // Report column titles are copied from the grid headers, so they follow the
                // language `ApplyLanguage` chose.
                App.rep_cols[1] = colWbs.Header?.ToString() ?? ""; App.rep_cols[2] = colActCode.Header?.ToString() ?? "";
                App.rep_cols[3] = colActName.Header?.ToString() ?? ""; App.rep_cols[4] = colActType.Header?.ToString() ?? "";
                App.rep_cols[5] = colPStart.Header?.ToString() ?? ""; App.rep_cols[6] = colPFinish.Header?.ToString() ?? "";
                App.rep_cols[7] = colPPct.Header?.ToString() ?? ""; App.rep_cols[8] = colAPct.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";
                // Each data array gets one slot more than there are activities. Only the first
                // nine arrays are filled; the rest stay allocated with null entries.
                int rows = _items.Count + 1;
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows]; App.data4 = new string[rows];
                App.data5 = new string[rows]; App.data6 = new string[rows]; App.data7 = new string[rows]; App.data8 = new string[rows];
                App.data9 = new string[rows]; App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows]; App.data16 = new string[rows];
                App.data17 = new string[rows]; App.data18 = new string[rows]; App.data19 = new string[rows]; App.data20 = new string[rows];
                App.data21 = new string[rows]; App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows]; App.datasignature3 = new string[rows];
                App.datasignature4 = new string[rows]; App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows]; App.datasignature9 = new string[rows];
                App.datasignature10 = new string[rows]; App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows];
                App.datalast4 = new string[rows]; App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows]; App.datalast9 = new string[rows];
                App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows]; App.data_Fore_color = new System.Drawing.Color[rows];
                // Row j of each array holds activity j, using the item's display text for type,
                // dates, percentages and status.
                for (int j = 0; j < _items.Count; j++)
                {
                    App.data1[j] = _items[j].Wbs; App.data2[j] = _items[j].ActivityCode; App.data3[j] = _items[j].ActivityName;
                    App.data4[j] = _items[j].ActivityTypeName;
                    App.data5[j] = _items[j].PlannedStartDisplay; App.data6[j] = _items[j].PlannedFinishDisplay;
                    App.data7[j] = _items[j].PlannedPctDisplay; App.data8[j] = _items[j].ActualPctDisplay;
                    App.data9[j] = _items[j].StatusDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // `ShowDialog` blocks until the preview is closed.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        /// <summary>
        /// Minimize only hides the page. Its data, form and `_editId` stay as they were.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => Windows.ProjectsHelp.Show(this, "SchedulePage", _language);

        /// <summary>
        /// Inside the main `desktop` window, that window is asked to close the current page.
        /// Otherwise, when the parent is a `ContentControl`, the page is detached by clearing its
        /// content.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop desktopWindow) { desktopWindow.CloseCurrentPage(); }
            else if (Parent is ContentControl cc) { cc.Content = null; }
        }

        #region Theme & Language & Status
        /// <summary>
        /// Shows a message as a toast, in the status text and as a green (ok) or red (failure) dot.
        /// A failed toast is ignored, so the status bar is still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Also part of `IThemeable`, so the theme can be switched after the page is built. It
        /// records the mode for later use by the print preview.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Dark mode replaces the page's own brush resources by key, so each brush key has
                // a dark and a light value.
                mainGrid.Background = TB("#0F172A");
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
            // The form card's background is set directly as well as through the resources.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Makes the grid redraw its rows so the new row brushes take effect.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Creates a new brush from a hex colour string on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every caption, label, grid header and hint for the chosen language. The grid
        /// headers set here are reused as the printed column titles.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic flips the whole page to right-to-left. English sets left-to-right.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "البرنامج الزمني — الأنشطة";
                txtPageSubtitle.Text = "تخطيط أنشطة المشروع ومتابعة الإنجاز المخطط مقابل الفعلي";
                lblGridTitle.Text = "أنشطة البرنامج الزمني"; txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 الكود:"; lblProject.Text = "📁 المشروع *:";
                lblWbs.Text = "🗂️ WBS:"; lblActivityCode.Text = "🔖 كود النشاط:"; lblWorkGroup.Text = "🏗️ مجموعة العمل:";
                lblActivityName.Text = "📌 اسم النشاط *:"; lblActivityType.Text = "🏷️ نوع النشاط:";
                lblDuration.Text = "⏱️ المدة (يوم):"; lblPlannedStart.Text = "📅 بداية مخططة:"; lblPlannedFinish.Text = "🏁 نهاية مخططة:";
                lblActualStart.Text = "▶️ بداية فعلية:"; lblActualFinish.Text = "⏹️ نهاية فعلية:";
                lblPredecessor.Text = "🔗 النشاط السابق:"; lblRelation.Text = "↔️ نوع العلاقة:"; lblLag.Text = "⏳ التأخير:";
                lblResponsible.Text = "👤 المسؤول:"; lblPriority.Text = "🚩 الأولوية:";
                lblWeight.Text = "⚖️ وزن النشاط:"; lblPlannedPct.Text = "📈 مخطط %:"; lblActualPct.Text = "✅ فعلي %:"; lblDeviation.Text = "📉 الانحراف %:";
                lblStatus.Text = "🚦 الحالة:"; lblNotes.Text = "📝 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "عدد الأنشطة"; lblSpi.Text = "SPI"; lblAvgActual.Text = "متوسط الإنجاز الفعلي %";
                lblDelayed.Text = "أنشطة متأخرة"; lblCompleted.Text = "أنشطة منجزة";
                colWbs.Header = "WBS"; colActCode.Header = "كود النشاط"; colActName.Header = "اسم النشاط"; colActType.Header = "النوع";
                colPStart.Header = "بداية مخططة"; colPFinish.Header = "نهاية مخططة"; colDuration.Header = "المدة";
                colResponsible.Header = "المسؤول"; colPPct.Header = "مخطط %"; colAPct.Header = "فعلي %";
                colDeviation.Header = "الانحراف %"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 وزن النشاط يحدد أثره على SPI — النهاية المخططة والانحراف يُحسبان تلقائياً";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Schedule — Activities";
                txtPageSubtitle.Text = "Plan project activities and track planned vs actual progress";
                lblGridTitle.Text = "Schedule Activities"; txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Code:"; lblProject.Text = "📁 Project *:";
                lblWbs.Text = "🗂️ WBS:"; lblActivityCode.Text = "🔖 Activity Code:"; lblWorkGroup.Text = "🏗️ Work Group:";
                lblActivityName.Text = "📌 Activity Name *:"; lblActivityType.Text = "🏷️ Activity Type:";
                lblDuration.Text = "⏱️ Duration (d):"; lblPlannedStart.Text = "📅 Planned Start:"; lblPlannedFinish.Text = "🏁 Planned Finish:";
                lblActualStart.Text = "▶️ Actual Start:"; lblActualFinish.Text = "⏹️ Actual Finish:";
                lblPredecessor.Text = "🔗 Predecessor:"; lblRelation.Text = "↔️ Relation:"; lblLag.Text = "⏳ Lag:";
                lblResponsible.Text = "👤 Responsible:"; lblPriority.Text = "🚩 Priority:";
                lblWeight.Text = "⚖️ Weight:"; lblPlannedPct.Text = "📈 Planned %:"; lblActualPct.Text = "✅ Actual %:"; lblDeviation.Text = "📉 Deviation %:";
                lblStatus.Text = "🚦 Status:"; lblNotes.Text = "📝 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Activities"; lblSpi.Text = "SPI"; lblAvgActual.Text = "Avg Actual %";
                lblDelayed.Text = "Delayed"; lblCompleted.Text = "Completed";
                colWbs.Header = "WBS"; colActCode.Header = "Activity Code"; colActName.Header = "Activity Name"; colActType.Header = "Type";
                colPStart.Header = "Planned Start"; colPFinish.Header = "Planned Finish"; colDuration.Header = "Dur.";
                colResponsible.Header = "Responsible"; colPPct.Header = "Planned %"; colAPct.Header = "Actual %";
                colDeviation.Header = "Deviation %"; colStatus.Header = "Status";
                txtHint.Text = "💡 Activity weight drives SPI — planned finish and deviation are calculated automatically";
            }
        }
        #endregion
    }
}
