/*
 * Shows a project list with a data-entry form and lets the user load, filter, add, edit,
 * soft-delete and print projects held in the projects table. On construction it checks access,
 * fills the category, status and manager combo lists, applies language and theme, then loads rows
 * into an observable collection bound to the grid and clears the form. Selecting a row copies its
 * values into the form and sets the shared _editId, which tells BtnSave_Click whether to run an
 * UPDATE or an INSERT and tells BtnDelete_Click which code to mark deleted. LoadData computes each
 * project's progress from its tasks and writes that figure back to the stored completion_pct.
 * Every write is also reported to the optional sync service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Work_Hub.Interfaces;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects2
{
    public partial class ProjectsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language index read from App; 0 selects Arabic columns, labels and layout, and any other
        /// value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Bound to dgData once in the constructor; LoadData clears and refills this same instance,
        /// so the grid updates without being rebound.
        /// </summary>
        private ObservableCollection<ProjectItem> _items = new ObservableCollection<ProjectItem>();
        /// <summary>
        /// Stays null when no connection string is set or construction throws, so every sync call
        /// below is guarded by a null check or "?.".
        /// </summary>
        private Services.SyncService? _syncService;
        private const string TABLE_NAME = "projects";
        /// <summary>
        /// Code of the project being edited; empty means the form holds a new record, and this
        /// choice drives the permission check, the SQL branch in save, and whether delete does
        /// anything.
        /// </summary>
        private string _editId = ""; // code احالى

        public ProjectsPage()
        {
            InitializeComponent();

            // الصف الوظيفى للقوائم اللى مربوطة بجدول الوصول (projects) — بلا صلاحية: تفتح للمدير فقط
            if (!Services.PermissionGate.RequireAccess(this, TABLE_NAME)) return;
            // Button permissions are applied on Loaded, after the visual tree exists; if
            // RequireAccess returned false the constructor already returned, so no lists or data
            // are loaded.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, TABLE_NAME);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Sets the language on ProjectItem through a static call, before any items are built.
            ProjectItem.SetLanguage(_language);

            // A failure here is swallowed on purpose so the page still works without sync;
            // _syncService just stays null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }

            // Combos must be filled before LoadData, because LoadData reads the filter combos'
            // selected values; with no lists their SelectedValue is null, which turns into "" and
            // means no filter.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            LoadData();
            // Called with null sender and args only to reset the form into new-record mode with
            // today's start date.
            BtnNew_Click(null, null);
        }

        // ==================== تحميل القوائم ====================
        private void LoadCombos()
        {
            // The same column names, aname and ename, exist in both project_categories and
            // project_statuses, so one choice serves both queries.
            string nameCol = _language == 0 ? "aname" : "ename";

            // Each list sits in its own try block, so a failing query leaves only that combo empty
            // while the others still load.
            try
            {
                var catItems = new List<KeyValuePair<string, string>>();
                // An empty key means no category; on update an empty value keeps the stored
                // category, while on insert it is written as an empty string.
                catItems.Add(new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —"));
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nameCol} AS cname FROM project_categories WHERE is_active=1 AND is_deleted=0 ORDER BY {nameCol}");
                foreach (DataRow row in dt.Rows)
                    catItems.Add(new KeyValuePair<string, string>(row["code"]?.ToString()?.Trim() ?? "", row["cname"]?.ToString()?.Trim() ?? ""));
                cmbCategory.ItemsSource = catItems;
                cmbCategory.DisplayMemberPath = "Value";
                cmbCategory.SelectedValuePath = "Key";
                cmbCategory.SelectedIndex = 0;

                var filterCat = new List<KeyValuePair<string, string>>();
                filterCat.Add(new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —"));
                // Skip(1) drops the "none" entry and AddRange copies the rest, so the filter list
                // is a separate List and entries that EnsureComboValue later adds to the edit list
                // never reach the filter.
                filterCat.AddRange(catItems.Skip(1));
                cmbFilterCategory.ItemsSource = filterCat;
                cmbFilterCategory.DisplayMemberPath = "Value";
                cmbFilterCategory.SelectedValuePath = "Key";
                cmbFilterCategory.SelectedIndex = 0;
            }
            catch { }

            try
            {
                var statItems = new List<KeyValuePair<string, string>>();
                // Statuses are sorted by sort_order rather than by name, and this list gets no
                // blank entry, so the first status becomes the default for new projects.
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nameCol} AS sname FROM project_statuses WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order");
                foreach (DataRow row in dt.Rows)
                    statItems.Add(new KeyValuePair<string, string>(row["code"]?.ToString()?.Trim() ?? "", row["sname"]?.ToString()?.Trim() ?? ""));
                cmbStatus.ItemsSource = statItems;
                cmbStatus.DisplayMemberPath = "Value";
                cmbStatus.SelectedValuePath = "Key";
                // Guarded because setting index 0 on an empty list would be invalid; with no
                // statuses nothing is selected and statVal is empty on save.
                if (statItems.Count > 0) cmbStatus.SelectedIndex = 0;

                var filterStat = new List<KeyValuePair<string, string>>();
                filterStat.Add(new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —"));
                filterStat.AddRange(statItems);
                cmbFilterStatus.ItemsSource = filterStat;
                cmbFilterStatus.DisplayMemberPath = "Value";
                cmbFilterStatus.SelectedValuePath = "Key";
                cmbFilterStatus.SelectedIndex = 0;
            }
            catch { }

            try
            {
                string empName = _language == 0 ? "full_name_ar" : "full_name_en";
                // Only active employees are listed; ISNULL falls back to the English name when the
                // name column for the chosen language is null.
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT emp_code, ISNULL({empName}, full_name_en) AS ename FROM employees WHERE is_active=1 ORDER BY emp_code");
                var mgrItems = new List<KeyValuePair<string, string>>();
                mgrItems.Add(new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —"));
                foreach (DataRow row in dt.Rows)
                    mgrItems.Add(new KeyValuePair<string, string>(row["emp_code"]?.ToString()?.Trim() ?? "", row["emp_code"]?.ToString()?.Trim() + " - " + (row["ename"]?.ToString()?.Trim() ?? "")));
                cmbManager.ItemsSource = mgrItems;
                cmbManager.DisplayMemberPath = "Value";
                cmbManager.SelectedValuePath = "Key";
                cmbManager.SelectedIndex = 0;
                Helpers.ComboSearch.Attach(cmbManager); // بحث يظهر اثناء الكتابة
            }
            catch { }
        }

        /// <summary>
        /// The Load button only re-runs LoadData, which picks up the current filter selections.
        /// </summary>
        private void BtnGenerate_Click(object sender, RoutedEventArgs e) { LoadData(); }

        // ==================== تحميل البيانات ====================
        private void LoadData()
        {
            // Clearing first means a query exception leaves an empty grid rather than stale rows,
            // and the error goes to the status bar.
            _items.Clear();
            try
            {
                // An empty filter value, from the "All" entry or an unset combo, adds no condition
                // to the WHERE clause.
                string catFilter = ((cmbFilterCategory.SelectedValue)?.ToString()?.Trim()) ?? "";
                string statFilter = ((cmbFilterStatus.SelectedValue)?.ToString()?.Trim()) ?? "";
                string nameCol = _language == 0 ? "aname" : "ename";
                string empName = _language == 0 ? "full_name_ar" : "full_name_en";

                string where = "WHERE p.is_deleted=0";
                // Stored ids are trimmed before comparing, the same way as in the joins below, so
                // padding in category_id or status_id does not stop a match.
                if (!string.IsNullOrEmpty(catFilter)) where += $" AND LTRIM(RTRIM(p.category_id)) = N'{DatabaseHelper.SafeString(catFilter)}'";
                if (!string.IsNullOrEmpty(statFilter)) where += $" AND LTRIM(RTRIM(p.status_id)) = N'{DatabaseHelper.SafeString(statFilter)}'";

                // One query returns each live project with its category and status names in the
                // chosen language, a default status colour, the manager's name, and per-project
                // task counts plus tasks_pct; for example tasks Done, 40% and 150% count as 100,
                // 40 and 100 after clamping, so the average is 80, and a project with no live
                // tasks gets NULL from AVG.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
SELECT p.*, ISNULL(pc.{nameCol},'') AS cat_name, ISNULL(ps.{nameCol},'') AS st_name, ISNULL(ps.color,'#64748B') AS st_color,
    ISNULL(e.{empName}, e.full_name_en) AS mgr_name,
    (SELECT COUNT(*) FROM project_tasks pt WHERE pt.project_id=p.code AND pt.is_deleted=0) AS tasks_total,
    (SELECT COUNT(*) FROM project_tasks pt WHERE pt.project_id=p.code AND pt.task_status='Done' AND pt.is_deleted=0) AS tasks_done,
    -- #96: الإنجاز = متوسط إنجاز المهام (المكتملة 100%، والباقى بنسبتها) — completion_pct المشروع ما كانش بيتحدّث أبداً
    (SELECT CAST(ROUND(AVG(CAST(CASE WHEN pt.task_status='Done' THEN 100
                                     ELSE CASE WHEN ISNULL(pt.completion_pct,0) > 100 THEN 100 WHEN ISNULL(pt.completion_pct,0) < 0 THEN 0 ELSE ISNULL(pt.completion_pct,0) END END AS DECIMAL(9,2))), 0) AS INT)
       FROM project_tasks pt WHERE pt.project_id=p.code AND pt.is_deleted=0) AS tasks_pct
FROM {TABLE_NAME} p
LEFT JOIN project_categories pc ON LTRIM(RTRIM(p.category_id)) = CAST(pc.code AS NVARCHAR(20))
LEFT JOIN project_statuses ps ON LTRIM(RTRIM(p.status_id)) = CAST(ps.code AS NVARCHAR(20))
LEFT JOIN employees e ON p.manager_code=e.emp_code
{where} ORDER BY p.code DESC");

                // Each row becomes a ProjectItem; CompletionPct uses the task-based tasks_pct and
                // falls back to the stored completion_pct only when the project has no tasks, then
                // to 0 when both are NULL.
                foreach (DataRow row in dt.Rows)
                    _items.Add(new ProjectItem
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        NameAr = row["aname"]?.ToString()?.Trim() ?? "",
                        NameEn = row["ename"]?.ToString()?.Trim() ?? "",
                        Description = row["description"]?.ToString()?.Trim() ?? "",
                        CategoryId = row["category_id"]?.ToString()?.Trim() ?? "",
                        CategoryName = row["cat_name"]?.ToString()?.Trim() ?? "",
                        StatusId = row["status_id"]?.ToString()?.Trim() ?? "",
                        StatusName = row["st_name"]?.ToString()?.Trim() ?? "",
                        StatusColor = row["st_color"]?.ToString()?.Trim() ?? "#64748B",
                        ManagerCode = row["manager_code"]?.ToString()?.Trim() ?? "",
                        ManagerName = row["mgr_name"]?.ToString()?.Trim() ?? "",
                        ClientName = row["client_name"]?.ToString()?.Trim() ?? "",
                        StartDate = row["start_date"] != DBNull.Value ? Convert.ToDateTime(row["start_date"]) : (DateTime?)null,
                        EndDate = row["end_date"] != DBNull.Value ? Convert.ToDateTime(row["end_date"]) : (DateTime?)null,
                        Budget = row["budget"] != DBNull.Value ? Convert.ToDecimal(row["budget"]) : 0,
                        CompletionPct = row["tasks_pct"] != DBNull.Value ? Convert.ToInt32(row["tasks_pct"]) : (row["completion_pct"] != DBNull.Value ? Convert.ToInt32(row["completion_pct"]) : 0),
                        TasksTotal = Convert.ToInt32(row["tasks_total"]),
                        TasksDone = Convert.ToInt32(row["tasks_done"]),
                        Notes = row["notes"]?.ToString()?.Trim() ?? ""
                    });

                // مزامنة التقدم المخزّن مع المحسوب من المهام (كان كل مشروع تقدمه 0% لأن التحديث مرتبط بشاشة المهام فقط)
                foreach (DataRow row in dt.Rows)
                {
                    // Projects without live tasks have NULL tasks_pct and are skipped, so their
                    // stored percentage is left alone.
                    if (row["tasks_pct"] == DBNull.Value) continue;
                    int calc = Convert.ToInt32(row["tasks_pct"]);
                    // A NULL stored value becomes -1, which can never equal a calculated value
                    // between 0 and 100, so a NULL is always overwritten once the project has
                    // tasks.
                    int stored = row["completion_pct"] != DBNull.Value ? Convert.ToInt32(Convert.ToDecimal(row["completion_pct"])) : -1;
                    if (calc != stored)
                    {
                        try
                        {
                            string pc = row["code"]?.ToString()?.Trim() ?? "";
                            // Only rows whose stored percentage differs are updated; for example
                            // stored 0 and computed 80 writes 80, while equal values cause no
                            // write.
                            DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET completion_pct = {calc} WHERE code = N'{DatabaseHelper.SafeString(pc)}'");
                            // A failed write or sync for one project is swallowed, so the loop
                            // goes on with the remaining projects.
                            _syncService?.TrackUpdate(TABLE_NAME, 0, new { code = pc, completion_pct = calc }, new { code = pc, completion_pct = calc });
                        }
                        catch { }
                    }
                }

                // Dashboard counts and the record-count label are built from _items after it has
                // been refilled, so they follow the active filters.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مشروع" : $"{_items.Count} projects";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Sorts projects into dashboard buckets by matching substrings of the displayed status
        /// name in Arabic or English, so a status whose name has none of these words counts only in
        /// the total.
        /// </summary>
        private void UpdateDashboard()
        {
            txtTotalProjects.Text = _items.Count.ToString();
            txtInProgress.Text = _items.Count(x => x.StatusName.Contains("تنفيذ") || x.StatusName.Contains("Progress")).ToString();
            txtCompleted.Text = _items.Count(x => x.StatusName.Contains("مكتمل") || x.StatusName.Contains("Completed")).ToString();
            txtOnHold.Text = _items.Count(x => x.StatusName.Contains("متوقف") || x.StatusName.Contains("Hold")).ToString();
            // Overdue requires an end date before today, a negative DaysLeft, and a status name
            // that is neither completed nor cancelled in either language.
            txtOverdue.Text = _items.Count(x => x.EndDate.HasValue && x.EndDate.Value < DateTime.Today && x.DaysLeft < 0 && !x.StatusName.Contains("مكتمل") && !x.StatusName.Contains("Completed") && !x.StatusName.Contains("ملغي") && !x.StatusName.Contains("Cancelled")).ToString();
        }

        // ==================== الحفظ ====================
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Editing an existing code needs edit rights, and a new record needs add rights;
            // without them the save stops before any validation.
            if (!string.IsNullOrEmpty(_editId) ? !Services.PermissionGate.CanEdit(TABLE_NAME) : !Services.PermissionGate.CanAdd(TABLE_NAME))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }

            // تسعير: فحص حد المشاريع (في العرض المجاني) — للإضافة فقط، التعديل مسموح
            if (string.IsNullOrEmpty(_editId) && !Services.FeatureGate.CanAddProject(_language, out var projMsg))
            { msgs.Show(projMsg); return; }

            try
            {
                // At least one of the two names must be filled; the Arabic label is marked
                // required, but an English-only name is also accepted.
                string nameAr = txtNameAr.Text?.Trim() ?? "";
                string nameEn = txtNameEn.Text?.Trim() ?? "";
                if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn))
                {
                    msgs.Show(_language == 0 ? "يرجى إدخال اسم المشروع" : "Enter project name");
                    return;
                }

                string catVal = ((cmbCategory.SelectedValue)?.ToString()?.Trim()) ?? "";
                string statVal = ((cmbStatus.SelectedValue)?.ToString()?.Trim()) ?? "";
                // If the manager combo has a list but nothing selected, the save is blocked
                // instead of writing an empty manager, so the user must pick an entry or the
                // explicit "none" item.
                if (cmbManager.ItemsSource != null && cmbManager.SelectedItem == null)
                {
                    msgs.Show(_language == 0
                        ? "يرجى اختيار المدير من القائمة، أو اختيار «— بدون —»"
                        : "Please select the manager from the list, or choose \"— None —\"");
                    cmbManager.Focus();
                    return;
                }
                string mgr = (cmbManager.SelectedValue)?.ToString() ?? "";
                // Client and notes are escaped once here and put straight into the SQL below,
                // while the sync payload uses the raw trimmed text instead.
                string client = DatabaseHelper.SafeString(txtClient.Text?.Trim() ?? "");
                // Budget text that does not parse is saved as 0.
                decimal budget = decimal.TryParse(txtBudget.Text, out decimal b) ? b : 0;
                // Dates become quoted yyyy-MM-dd SQL literals, or the bare keyword NULL when empty
                // or unparsable, so they are placed in the SQL without extra quotes.
                string start = DateTime.TryParse(dpStartDate.Text, out DateTime sd) ? $"'{sd:yyyy-MM-dd}'" : "NULL";
                string end = DateTime.TryParse(dpEndDate.Text, out DateTime ed) ? $"'{ed:yyyy-MM-dd}'" : "NULL";
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                if (_editId != "")
                {
                    // An empty category or status choice is written as "category_id=category_id"
                    // or "status_id=status_id", which keeps the stored value; the manager, by
                    // contrast, is always overwritten, with an empty string when "none" is chosen.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET aname=N'{DatabaseHelper.SafeString(nameAr)}', ename=N'{DatabaseHelper.SafeString(nameEn)}',
                        category_id={(string.IsNullOrEmpty(catVal) ? "category_id" : "'" + DatabaseHelper.SafeString(catVal) + "'")}, status_id={(string.IsNullOrEmpty(statVal) ? "status_id" : "'" + DatabaseHelper.SafeString(statVal) + "'")}, manager_code=N'{DatabaseHelper.SafeString(mgr)}', client_name=N'{client}', budget={budget},
                        start_date={start}, end_date={end}, notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // The same object is passed twice as the two payload arguments; CleanInt and
                    // CleanStr turn the SQL-ready strings back into plain values for the payload.
                    if (_syncService != null)
                        _syncService.TrackUpdate(TABLE_NAME, 0,
                            new { code = _editId, aname = nameAr, ename = nameEn, category_id = CleanInt(catVal), status_id = CleanInt(statVal), manager_code = mgr, client_name = txtClient.Text?.Trim() ?? "", budget, start_date = CleanStr(start), end_date = CleanStr(end), notes = txtNotes.Text?.Trim() ?? "" },
                            new { code = _editId, aname = nameAr, ename = nameEn, category_id = CleanInt(catVal), status_id = CleanInt(statVal), manager_code = mgr, client_name = txtClient.Text?.Trim() ?? "", budget, start_date = CleanStr(start), end_date = CleanStr(end), notes = txtNotes.Text?.Trim() ?? "" });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // كود يحدده المستخدم (حتى 20 حرف، بلا مسافات/علامات تنصيص) وإلا يُولَّد PRJ-0001
                    string insertTpl = $@"INSERT INTO {TABLE_NAME} (code, aname, ename, category_id, status_id, manager_code, client_name, budget, start_date, end_date, completion_pct, is_active, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(nameAr)}', N'{DatabaseHelper.SafeString(nameEn)}', '{DatabaseHelper.SafeString(catVal)}', '{DatabaseHelper.SafeString(statVal)}', N'{DatabaseHelper.SafeString(mgr)}', N'{client}', {budget}, {start}, {end}, 0, 1, N'{notes}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')";
                    string typed = (txtCode.Text ?? "").Trim();
                    // The placeholder texts "(تلقائي)" and "(Auto)" count as no code, so an
                    // automatic code is generated instead.
                    if (typed == "(تلقائي)" || typed == "(Auto)") typed = "";
                    string gen;
                    if (typed.Length > 0)
                    {
                        // A typed code over 20 characters, or one with a single quote, double
                        // quote, semicolon or space, is rejected before any database call.
                        if (typed.Length > 20 || typed.IndexOfAny(new[] { '\'', '"', ';', ' ' }) >= 0)
                        { msgs.Show(_language == 0 ? "كود المشروع حتى 20 حرفاً بلا مسافات أو علامات تنصيص" : "The project code must be up to 20 characters, with no spaces or quotes"); return; }
                        // The check has no is_deleted filter, so codes of soft-deleted projects
                        // also count as taken and cannot be reused.
                        if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM {TABLE_NAME} WHERE LTRIM(RTRIM(code)) = N'{typed}'") > 0)
                        { msgs.Show(_language == 0 ? "الكود «" + typed + "» مستخدم لمشروع آخر" : "The code \"" + typed + "\" is already used by another project"); return; }
                        DatabaseHelper.ExecuteNonQuery(insertTpl.Replace("@code", "N'" + typed + "'"));
                        gen = typed;
                    }
                    else
                        gen = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "PRJ-", 4, insertTpl);
                    // An empty or blank code from either path counts as failure; the exception
                    // goes to the catch below, which shows the message in both the status bar and
                    // a dialog.
                    if (string.IsNullOrWhiteSpace(gen)) throw new InvalidOperationException(_language == 0 ? "تعذّر توليد كود المشروع — لم تتم الإضافة" : "Could not generate project code — not added");
                    DatabaseHelper.ExecuteScalar<int>($"SELECT MAX(Id) FROM projects");
                    // The insert payload always starts with completion_pct 0 and is_active true,
                    // matching the values in the INSERT template.
                    if (_syncService != null)
                        _syncService.TrackInsert(TABLE_NAME, 0,
                            new { code = gen, aname = nameAr, ename = nameEn, category_id = CleanInt(catVal), status_id = CleanInt(statVal), manager_code = mgr, client_name = txtClient.Text?.Trim() ?? "", budget, start_date = CleanStr(start), end_date = CleanStr(end), completion_pct = 0, is_active = true, notes = txtNotes.Text?.Trim() ?? "" });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + gen : "✅ Saved: " + gen, true);
                }

                // Runs after every successful save, whether insert or update; its failure never
                // undoes or blocks the save.
                try { Services.ManpowerLeavers.EndDue(_syncService); } catch { }

                // Reload before clearing the form, so the grid shows the saved row and the
                // new-record state follows.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
                msgs.Show((_language == 0 ? "❌ تعذّر حفظ المشروع:\n" : "❌ Could not save the project:\n") + ex.Message);
            }
        }

        /// <summary>
        /// Converts a combo key or SQL fragment to an int for the sync payload: "12" or "'12'"
        /// gives 12, while empty, "NULL" or non-numeric text gives 0.
        /// </summary>
        private static int CleanInt(string val) { if (string.IsNullOrEmpty(val) || val == "NULL") return 0; return int.TryParse(val.Replace("N'", "").Replace("'", "").Trim(), out int r) ? r : 0; }
        /// <summary>
        /// Strips N' and quote marks from a SQL literal, so a quoted date becomes plain yyyy-MM-dd
        /// text, and the keyword NULL becomes an empty string.
        /// </summary>
        private static string CleanStr(string val) { if (string.IsNullOrEmpty(val) || val == "NULL") return ""; return val.Replace("N'", "").Replace("'", "").Trim(); }

        // ==================== جديد ====================
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // Clearing _editId switches save to insert and makes delete do nothing, and the code
            // box becomes editable again so a custom code can be typed.
            _editId = "";
            txtCode.Text = "";
            txtCode.IsReadOnly = false;
            txtCode.ToolTip = _language == 0 ? "اتركه فارغاً لتوليد الكود تلقائياً، أو اكتب كود المشروع (مثل D26006)" : "Leave empty for an automatic code, or type the project code (e.g. D26006)";
            // Budget is reset to "0" and the start date to today; the end date is left empty,
            // which saves as NULL.
            txtNameAr.Text = ""; txtNameEn.Text = ""; txtClient.Text = ""; txtBudget.Text = "0"; txtNotes.Text = ""; dpStartDate.Text = DateTime.Today.ToString("yyyy-MM-dd"); dpEndDate.Text = "";
            cmbCategory.SelectedIndex = 0;
            // Guarded for the same reason as in LoadCombos: the status list may be empty.
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            cmbManager.SelectedIndex = 0;
            txtNameAr.Focus();
        }

        // ==================== حذف ====================
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Delete works only after a row has been selected and that code is still in the loaded
            // list, so it cannot act on a project hidden by the current filters.
            if (_editId == "") return;
            ProjectItem? f = _items.FirstOrDefault(x => x.Code == _editId);
            if (f == null) return;
            // DeleteGuard gets the final say before the user is asked to confirm; if it refuses,
            // the method returns without a prompt.
            if (!Helpers.DeleteGuard.CanDelete(TABLE_NAME, f.Code)) return;
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا المشروع؟" : "Delete this project?")) return;

            try
            {
                // A soft delete: the row is kept with is_deleted=1, so LoadData no longer shows
                // it, but the code check in save still sees it.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null) _syncService.TrackUpdate(TABLE_NAME, 0, new { code = _editId, is_deleted = true }, new { code = _editId, is_deleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ==================== اختيار سطر ====================
        private void DgData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a row loads it into the form; a selection cleared by reloading the grid
            // leaves the form and _editId as they were.
            if (dgData.SelectedItem is ProjectItem s)
            {
                _editId = s.Code;
                // The code box becomes read-only while editing, because the UPDATE locates the row
                // by this code.
                txtCode.Text = s.Code; txtCode.IsReadOnly = true;
                txtNameAr.Text = s.NameAr; txtNameEn.Text = s.NameEn;
                // EnsureComboValue is used so a category, status or manager missing from the
                // active lists, such as an inactive employee, still shows instead of leaving the
                // combo blank.
                EnsureComboValue(cmbCategory, s.CategoryId, s.CategoryName);
                EnsureComboValue(cmbStatus, s.StatusId, s.StatusName);
                // With no manager name, an empty display is passed, and EnsureComboValue then
                // shows the bare code.
                EnsureComboValue(cmbManager, s.ManagerCode, string.IsNullOrEmpty(s.ManagerName) ? "" : s.ManagerCode + " - " + s.ManagerName);
                txtClient.Text = s.ClientName;
                // Shown with no decimals, so saving without touching the field writes the rounded
                // whole number back.
                txtBudget.Text = s.Budget.ToString("F0");
                dpStartDate.Text = s.StartDate?.ToString("yyyy-MM-dd") ?? "";
                dpEndDate.Text = s.EndDate?.ToString("yyyy-MM-dd") ?? "";
                txtNotes.Text = s.Notes;
            }
        }

        /// <summary>
        /// Selects key in a combo bound to a List of key/value pairs and first appends the pair
        /// when the list lacks it; an empty key selects the "" entry, which exists in the category
        /// and manager lists but not in the status list, so a status combo is left with no
        /// selection.
        /// </summary>
        private static void EnsureComboValue(ComboBox cmb, string key, string display)
        {
            key = key?.Trim() ?? "";
            if (string.IsNullOrEmpty(key)) { cmb.SelectedValue = ""; return; }
            var items = cmb.ItemsSource as System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>;
            if (items != null && !items.Any(kv => kv.Key == key))
            {
                items.Add(new System.Collections.Generic.KeyValuePair<string, string>(key, string.IsNullOrEmpty(display) ? key : display));
                // A plain List raises no change events, so ItemsSource is reset to null and bound
                // again to make the combo show the appended item.
                cmb.ItemsSource = null;
                cmb.ItemsSource = items;
            }
            cmb.SelectedValue = key;
        }

        // ==================== مساعدة + طباعة ====================
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        { var w = new ProjectsHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog(); }

        /// <summary>
        /// Fills App's shared report fields and arrays with the nine grid columns, in grid order,
        /// then opens the preview window, which reads them.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty grid is reported in the status bar and no preview opens.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = txtRecordsCount.Text + " | " + lblInProgress.Text + ": " + txtInProgress.Text + " | " + lblCompleted.Text + ": " + txtCompleted.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // All column slots are reset first so values from an earlier report on the same
                // App fields cannot leak into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Column widths for slots one to nine; their headers come from the grid headers,
                // so the printed titles follow the current language.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 2;
                App.rep_cols_w[5] = 6; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colName.Header?.ToString() ?? ""; App.rep_cols[3] = colCategory.Header?.ToString() ?? "";
                App.rep_cols[4] = colStatus.Header?.ToString() ?? ""; App.rep_cols[5] = colManager.Header?.ToString() ?? ""; App.rep_cols[6] = colStartDate.Header?.ToString() ?? "";
                App.rep_cols[7] = colEndDate.Header?.ToString() ?? ""; App.rep_cols[8] = colTasks.Header?.ToString() ?? ""; App.rep_cols[9] = colCompletion.Header?.ToString() ?? "";
                // Arrays get one more element than there are items, and only the first
                // _items.Count entries are filled.
                int rows = _items.Count + 1;
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows]; App.data4 = new string[rows]; App.data5 = new string[rows];
                App.data6 = new string[rows]; App.data7 = new string[rows]; App.data8 = new string[rows]; App.data9 = new string[rows]; App.data10 = new string[rows];
                App.data11 = new string[rows]; App.data12 = new string[rows]; App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows];
                App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows]; App.data19 = new string[rows]; App.data20 = new string[rows];
                App.data21 = new string[rows]; App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows]; App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows]; App.datasignature3 = new string[rows]; App.datasignature4 = new string[rows]; App.datasignature5 = new string[rows];
                App.datasignature6 = new string[rows]; App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows]; App.datasignature9 = new string[rows]; App.datasignature10 = new string[rows];
                App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows]; App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows]; App.datalast4 = new string[rows]; App.datalast5 = new string[rows];
                App.datalast6 = new string[rows]; App.datalast7 = new string[rows]; App.datalast8 = new string[rows]; App.datalast9 = new string[rows]; App.datalast10 = new string[rows];
                App.datalast11 = new string[rows]; App.datalast12 = new string[rows]; App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows]; App.data_Fore_color = new System.Drawing.Color[rows];
                // Rows come from _items, so the printout matches the active filters and uses each
                // item's display formatting.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code; App.data2[i] = _items[i].DisplayName; App.data3[i] = _items[i].CategoryName;
                    App.data4[i] = _items[i].StatusName; App.data5[i] = _items[i].ManagerName; App.data6[i] = _items[i].StartDateDisplay;
                    App.data7[i] = _items[i].EndDateDisplay; App.data8[i] = _items[i].TasksDisplay; App.data9[i] = _items[i].CompletionDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                var w = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                w.ApplyTheme(_isDarkMode); w.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the page closes through CloseCurrentPage; otherwise it
            // removes itself from a hosting ContentControl.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl c) c.Content = null;
        }

        /// <summary>
        /// Shows msg as a toast, in the status text and with a green or red dot for success or
        /// failure; a failing toast is ignored, so the status bar still updates.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ==================== الثيم ====================
        public void ApplyTheme(bool isDarkMode)
        {
            // Saves the mode so the help and print windows open in the same theme later.
            _isDarkMode = isDarkMode;
            // Replaces the page-level brush resources in either branch, so the XAML reads the new
            // colours without being reloaded.
            if (isDarkMode)
            {
                mainGrid.Background = B("#0F172A"); Resources["PageBackgroundBrush"] = B("#0F172A"); Resources["CardBackgroundBrush"] = B("#1E293B");
                Resources["GridHeaderBrush"] = B("#334155"); Resources["LabelForegroundBrush"] = B("#94A3B8"); Resources["ValueForegroundBrush"] = B("#E2E8F0");
                Resources["GridRowBrush"] = B("#1E293B"); Resources["GridAltRowBrush"] = B("#273548"); Resources["GridTextBrush"] = B("#E2E8F0");
                Resources["InputBackgroundBrush"] = B("#334155"); Resources["InputBorderBrush"] = B("#475569");
            }
            else
            {
                mainGrid.Background = B("#F1F5F9"); Resources["PageBackgroundBrush"] = B("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = B("#475569"); Resources["LabelForegroundBrush"] = B("#64748B"); Resources["ValueForegroundBrush"] = B("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = B("#F8FAFC"); Resources["GridTextBrush"] = B("#1E293B");
                Resources["InputBackgroundBrush"] = B("#F8FAFC"); Resources["InputBorderBrush"] = B("#CBD5E1");
            }
            // cardForm's background is set directly in addition to the resources.
            cardForm.Background = _isDarkMode ? B("#1E293B") : Brushes.White;
            // Refreshes the grid so existing rows pick up the new row and text brushes.
            dgData.Items.Refresh();
        }
        
        /// <summary>
        /// Builds a new SolidColorBrush from a "#RRGGBB" hex string on each call.
        /// </summary>
        private SolidColorBrush B(string hex) => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(hex));

        // ==================== اللغة ====================
        private void ApplyLanguage()
        {
            // Besides the texts, this sets the page's flow direction: right-to-left for Arabic and
            // left-to-right otherwise.
            if (_language == 0) // عربى
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "المشاريع"; txtPageSubtitle.Text = "إدارة المشاريع: التخطيط، التنفيذ، المتابعة"; lblGridTitle.Text = "قائمة المشاريع"; txtStatus.Text = "جاهز";
                lblCode.Text = "🔢 الكود:"; lblNameAr.Text = "📁 الاسم (عربي) *:"; lblNameEn.Text = "📁 Name (En):"; lblCategory.Text = "📂 التصنيف:";
                lblStatus.Text = "🚦 الحالة:"; lblManager.Text = "👨‍💼 المدير:"; lblClient.Text = "🏢 العميل:"; lblBudget.Text = "💰 الميزانية:";
                lblStartDate.Text = "📅 البداية:"; lblEndDate.Text = "📅 النهاية:"; lblNotes.Text = "📎 ملاحظات:";
                lblFilterCategory.Text = "📂 التصنيف:"; lblFilterStatus.Text = "🚦 الحالة:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtGenerateBtn.Text = "تحميل";
                lblTotalProjects.Text = "المشاريع"; lblInProgress.Text = "قيد التنفيذ"; lblCompleted.Text = "مكتمل"; lblOnHold.Text = "متوقف"; lblOverdue.Text = "متأخر";
                colCode.Header = "الكود"; colName.Header = "المشروع"; colCategory.Header = "التصنيف"; colStatus.Header = "الحالة"; colManager.Header = "المدير";
                colStartDate.Header = "البداية"; colEndDate.Header = "النهاية"; colTasks.Header = "المهام"; colCompletion.Header = "الإنجاز"; colDaysLeft.Header = "المتبقي";
                txtHint.Text = "💡 المشروع يربط المهام والفريق والمراحل | الإنجاز = متوسط إنجاز المهام (المكتملة 100%)";
            }
            else // إنجليزى
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Projects"; txtPageSubtitle.Text = "Project management: Planning, Execution, Tracking"; lblGridTitle.Text = "Projects List"; txtStatus.Text = "Ready";
                lblCode.Text = "🔢 Code:"; lblNameAr.Text = "📁 Name (Ar) *:"; lblNameEn.Text = "📁 Name (En):"; lblCategory.Text = "📂 Category:";
                lblStatus.Text = "🚦 Status:"; lblManager.Text = "👨‍💼 Manager:"; lblClient.Text = "🏢 Client:"; lblBudget.Text = "💰 Budget:";
                lblStartDate.Text = "📅 Start:"; lblEndDate.Text = "📅 End:"; lblNotes.Text = "📎 Notes:";
                lblFilterCategory.Text = "📂 Category:"; lblFilterStatus.Text = "🚦 Status:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtGenerateBtn.Text = "Load";
                lblTotalProjects.Text = "Projects"; lblInProgress.Text = "In Progress"; lblCompleted.Text = "Completed"; lblOnHold.Text = "On Hold"; lblOverdue.Text = "Overdue";
                colCode.Header = "Code"; colName.Header = "Project"; colCategory.Header = "Category"; colStatus.Header = "Status"; colManager.Header = "Manager";
                colStartDate.Header = "Start"; colEndDate.Header = "End"; colTasks.Header = "Tasks"; colCompletion.Header = "Progress"; colDaysLeft.Header = "Days Left";
                txtHint.Text = "💡 Project links tasks, team & phases | Progress = average task progress (completed tasks count 100%)";
            }
        }
    }
}
