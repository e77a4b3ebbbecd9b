/*
 * A WPF dialog that moves one employee's project manpower assignment to another project, either
 * directly or as a transfer request sent for approval. The constructor reads the current
 * assignment row, then lists every non-deleted project except the current one. Choosing a project
 * fills the position list, which shows filled/headcount counts, and the work-site list. On
 * Transfer, the click handler checks permission and input. It then either submits through
 * TransferRequests when the "Transfer" approval flow is enabled, or calls the static Execute.
 * Execute closes the old row, reopens or inserts the new one with the same pay, records sync
 * changes, reopens the old plan slot and sets the work site.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects3
{
    public partial class ManpowerTransferWindow : Window
    {
        /// <summary>
        /// Language switch used throughout as a plain equality test: 0 selects Arabic text and
        /// columns, and any other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Id of the project_manpower_assign row being moved; Execute closes this exact row and
        /// later rereads it for sync and plan cleanup.
        /// </summary>
        private int _assignId;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws; Execute then skips all
        /// TrackUpdate/TrackInsert calls.
        /// </summary>
        private SyncService _syncService;

        // بيانات العضو الحالية (من السجل)
        private string _empCode = "";
        /// <summary>
        /// Set by LoadAssignInfo and used both to hide the current project from the target list and
        /// as the "from" project written into the new row's notes.
        /// </summary>
        private string _oldProjectCode = "";
        /// <summary>
        /// Compared trimmed and case-insensitively against the target project's position
        /// descriptions to preselect an equivalent vacant position.
        /// </summary>
        private string _oldPositionDesc = "";

        public ManpowerTransferWindow(int assignId, int language = 0)
        {
            InitializeComponent();
            _assignId = assignId;
            _language = language;
            _isDarkMode = App.IsDarkMode;
            // Errors are swallowed so the window still opens; transfers then run without change
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Must run before LoadProjects, because LoadProjects reads _oldProjectCode to exclude
            // the current project from the list.
            LoadAssignInfo();
            LoadProjects();
            Helpers.ComboSearch.Attach(cmbNewProject);
            Helpers.ComboSearch.Attach(cmbNewPosition);
            // Permission gating is deferred to Loaded so it sees the fully built control tree.
            Loaded += (s, e) => PermissionGate.ApplyToForm(this, "projects", true);
        }

        private void LoadAssignInfo()
        {
            try
            {
                // Picks the name column by language; the ISNULL in the query falls back to the
                // Arabic name when the English one is NULL.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // LEFT JOINs keep the assignment row even when the employee or plan record is
                // missing; pdesc then becomes '' through ISNULL.
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT a.emp_code, a.project_code, ISNULL(e.{nameCol}, e.full_name_ar) AS ename, ISNULL(p.position_desc,'') AS pdesc
                    FROM project_manpower_assign a LEFT JOIN employees e ON a.emp_code=e.emp_code  
                    LEFT JOIN project_manpower_plan p ON a.plan_code = p.position_code WHERE a.Id={_assignId}");
                // With no matching row, or on any error swallowed by the catch, the three fields
                // stay "" and txtEmpInfo keeps its XAML text.
                if (dt.Rows.Count > 0)
                {
                    _empCode = dt.Rows[0]["emp_code"]?.ToString() ?? "";
                    _oldProjectCode = dt.Rows[0]["project_code"]?.ToString() ?? "";
                    _oldPositionDesc = dt.Rows[0]["pdesc"]?.ToString() ?? "";
                    txtEmpInfo.Text = $"👤 {dt.Rows[0]["ename"]} ({_empCode})\n📋 {dt.Rows[0]["pdesc"]}";
                }
            }
            catch { }
        }

        private void LoadProjects()
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // Doubling single quotes keeps the code valid inside the N'...' literal, e.g.
                // O'Neil becomes O''Neil.
                string oldEsc = _oldProjectCode.Replace("'", "''");
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, aname) AS pname FROM projects WHERE  is_deleted=0 AND code != N'{oldEsc}' ORDER BY {nameCol}");
                foreach (DataRow r in dt.Rows)
                {
                    cmbNewProject.Items.Add(new ComboBoxItem
                    {
                        Content = $"{r["code"]} — {r["pname"]}",
                        Tag = r["code"]?.ToString() ?? ""
                    });
                }
                // Preselects the first project so the position and site lists can be filled
                // without a manual pick.
                if (cmbNewProject.Items.Count > 0) cmbNewProject.SelectedIndex = 0;
            }
            catch { }
        }

        // تعبئة المواقع والوظائف حسب المشروع المختار — المواقع تُجلب دائماً
        // (مستقلة عن وجود بودجيت، على عكس الوظائف).
        private void CmbNewProject_Changed(object s, SelectionChangedEventArgs e)
        {
            // The Tag carries the bare project code; the Content also includes the display name.
            string projCode = (cmbNewProject.SelectedItem as ComboBoxItem)?.Tag?.ToString()?.Trim() ?? "";
            // Both lists are cleared before the empty-code return, so deselecting a project leaves
            // them empty rather than stale.
            cmbNewPosition.Items.Clear();
            cmbNewSite.Items.Clear();
            if (string.IsNullOrEmpty(projCode)) return;
            bool ar = _language == 0;
            string pc = projCode.Replace("'", "''");

            try
            {
                // ── الوظائف (من بودجيت المشروع) ──
                cmbNewPosition.Items.Add(new ComboBoxItem { Content = ar ? "تلقائي — أول وظيفة شاغرة" : "Auto — first vacant position", Tag = "" });
                // Index 0 is the "Auto" entry, whose empty Tag tells Execute to search for the
                // first vacant position itself.
                int bestIdx = 0;
                // h is the budgeted headcount and n the count of Active, non-deleted assignments
                // on that position; e.g. headcount 3 with 2 active rows shows "(2/3)".
                DataTable pos = DatabaseHelper.ExecuteQuery(
                    $@"SELECT p.position_code, ISNULL(p.position_desc,'') AS d, ISNULL(p.headcount,0) AS h,
                        (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.plan_code = p.position_code AND ISNULL(a.is_deleted,0)=0 AND a.status='Active') AS n
                    FROM project_manpower_plan p WHERE p.project_code = N'{pc}' AND ISNULL(p.is_deleted,0) = 0 ORDER BY p.position_desc, p.position_code");
                foreach (DataRow r in pos.Rows)
                {
                    int h = Convert.ToInt32(r["h"]), n = Convert.ToInt32(r["n"]);
                    string desc = r["d"]?.ToString() ?? "";
                    string code = r["position_code"]?.ToString() ?? "";
                    string suffix = n >= h ? (ar ? " — مكتملة" : " — full") : "";   // الوظيفة المكتملة تبقى قابلة للاختيار
                    cmbNewPosition.Items.Add(new ComboBoxItem { Content = $"{desc}  ({n}/{h}){suffix}", Tag = code });
                    // Only the first vacant position whose description matches the old one is
                    // chosen. For example, with an old position "Driver", a listed "Driver (2/2)"
                    // is skipped as full and a later "Driver (1/3)" is selected.
                    if (bestIdx == 0 && n < h && string.Equals(desc.Trim(), _oldPositionDesc.Trim(), StringComparison.OrdinalIgnoreCase)) bestIdx = cmbNewPosition.Items.Count - 1;
                }
                // Stays 0 (Auto) when no vacant match exists.
                cmbNewPosition.SelectedIndex = bestIdx;

                // ── المواقع (work_locations) — دايماً، مع أو بدون بودجيت ──
                string nameCol = ar ? "aname" : "ename";           // الأصل: EN→ename، AR→aname
                // is_active is compared as lowercased text so a bit 1, a 'true' string or a NULL
                // all count as active; NULLIF turns an empty localized name into the Arabic one.
                DataTable sites = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, ISNULL(NULLIF({nameCol},''), aname) AS nm FROM work_locations
                    WHERE project_code = N'{pc}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY code");
                // The placeholder has an empty Tag, which Execute treats as "no explicit site" and
                // hands to ProjectDaySource.FollowSite.
                if (sites.Rows.Count == 0)
                    cmbNewSite.Items.Add(new ComboBoxItem { Content = ar ? "— لا مواقع للمشروع (يبقى موقع الموظف كما هو) —" : "— No sites for this project (keep current) —", Tag = "" });
                foreach (DataRow r in sites.Rows)
                    cmbNewSite.Items.Add(new ComboBoxItem { Content = r["nm"]?.ToString() ?? "", Tag = r["code"]?.ToString() ?? "" });
                // Index 0 always exists here, being either the placeholder or the first site.
                cmbNewSite.SelectedIndex = 0;
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        private void BtnTransfer_Click(object s, RoutedEventArgs e)
        {
            // Rechecked at click time, independent of the form gating applied on Loaded.
            if (!PermissionGate.CanEdit("projects"))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string newProject = (cmbNewProject.SelectedItem as ComboBoxItem)?.Tag?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(newProject))
                { msgs.Show(_language == 0 ? "اختر المشروع الجديد" : "Select new project"); return; }

                var transferDate = dpTransfer.SelectedDate;
                if (!transferDate.HasValue)
                { msgs.Show(_language == 0 ? "حدد تاريخ النقل" : "Select transfer date"); return; }

                // An empty Tag here means the Auto entry was chosen.
                string newPlanCode = (cmbNewPosition.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
                string newSite = (cmbNewSite.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

                // ── اعتماد الحركة: طلب نقل يتنفّذ وقت الاعتماد النهائي ──
                if (Services.ApprovalFlow.Enabled("Transfer"))
                {
                    // In the approval path Execute is not called here; sTerm reports whether the
                    // request finished immediately because no approval steps applied, which picks
                    // the message below.
                    string tErr = TransferRequests.Submit(_empCode, _oldProjectCode, newProject, newPlanCode, newSite,
                        transferDate.Value, txtNotes.Text?.Trim() ?? "", _syncService, _language, out bool sTerm);
                    if (tErr.Length > 0) { msgs.Show(tErr); return; }
                    msgs.Show(_language == 0
                        ? (sTerm ? "تم النقل (لا خطوات اعتماد منطبقة)." : "أُرسل طلب النقل للاعتماد، ويُنفَّذ بعد الاعتماد النهائى.")
                        : (sTerm ? "Transferred (no applicable approval steps)." : "The transfer request was sent for approval; it runs after the final approval."));
                    // DialogResult true tells the caller a transfer was sent or done, so it can
                    // refresh.
                    DialogResult = true; Close(); return;
                }

                // Execute returns "" on success, otherwise a message that is shown while the
                // dialog stays open.
                string err = Execute(_assignId, _empCode, _oldProjectCode, newProject, transferDate.Value,
                                     txtNotes.Text?.Trim() ?? "", newPlanCode, newSite, _syncService, _language);
                if (err.Length > 0) { msgs.Show(err); return; }
                DialogResult = true; Close();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        // Closes the Active assign row and seats the same employee on the
        // chosen (or first vacant) position of the target project, carrying
        // the old assignment's salary, allowances and total. newPlanCode /
        // newSite are the user's pick (combos), with an automatic-search
        // fallback for the position. Returns "" on success, else the message.
        public static string Execute(int assignId, string empCode,
            string oldProjectCode, string newProject, DateTime transferDate,
            string notesRaw, string newPlanCode, string newSite,
            Services.SyncService sync, int language)
        {
            try
            {
                // The date becomes a quoted yyyy-MM-dd literal that is inserted as-is into each
                // statement.
                string transDate = $"'{transferDate:yyyy-MM-dd}'";
                string notesArg = (notesRaw ?? "").Trim().Replace("'", "''");
                newProject = (newProject ?? "").Replace("'", "''");
                string oldEsc = (oldProjectCode ?? "").Replace("'", "''");
                newPlanCode = newPlanCode ?? "";
                newSite = newSite ?? "";
                int companyId = App.CompanyId;

                // Automatic choice: the lowest position_code in this company's target project
                // whose headcount exceeds its Active assignment count; e.g. headcount 2 with 2
                // active rows is skipped.
                if (string.IsNullOrEmpty(newPlanCode))
                {
                    DataTable avail = DatabaseHelper.ExecuteQuery(
                        $@"SELECT TOP 1 p.position_code FROM project_manpower_plan p WHERE p.project_code=N'{newProject}' AND p.company_id={companyId} AND p.is_deleted=0
                        AND p.headcount > (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.plan_code = p.position_code AND a.is_deleted=0 AND a.status='Active') ORDER BY p.position_code");
                    if (avail.Rows.Count > 0) newPlanCode = avail.Rows[0]["position_code"]?.ToString() ?? "";
                    // Returning here leaves the old row Active, since nothing has been written
                    // yet.
                    if (string.IsNullOrEmpty(newPlanCode))
                        return language == 0
                            ? "لا توجد وظيفة شاغرة في المشروع الجديد.\nاختر الوظيفة من القائمة (اختيار وظيفة مكتملة = زيادة على البدجيت)."
                            : "No vacant position in the new project.\nPick a position from the list (a full position = over budget).";
                }

                // 1) أقفل الحركة الجارية فى المشروع القديم (Active → Transferred)،
                //    فى معاملة واحدة مع السجل الجديد (4): لو فشل النقل تفضل الحركة القديمة Active.
                string closeSql =
                    $@"UPDATE project_manpower_assign SET status='Transferred', end_date={transDate},
                    transfer_to_project=N'{newProject}', transfer_date={transDate}, notes=ISNULL(notes,'') + N' | نقل: {notesArg}',
                    modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={assignId}";

                // 2) سجل جديد فى المشروع الجديد للعضو نفسه بنفس الأسعار
                //    (النقل لا يعيد التسعير).
                DataTable origPrice = DatabaseHelper.ExecuteQuery($"SELECT actual_salary, actual_allowances, actual_total FROM project_manpower_assign WHERE Id={assignId}");
                // These stay 0 when the source row is missing; a NULL price column makes
                // Convert.ToDecimal throw, which the catch returns as the message.
                decimal aSalary = 0, aAllow = 0, aTotal = 0;
                if (origPrice.Rows.Count > 0)
                {
                    aSalary = Convert.ToDecimal(origPrice.Rows[0]["actual_salary"]);
                    aAllow = Convert.ToDecimal(origPrice.Rows[0]["actual_allowances"]);
                    aTotal = Convert.ToDecimal(origPrice.Rows[0]["actual_total"]);
                }

                // 3) الوظيفة فى المشروع الجديد (المختارة، وإلا أول وظيفة شاغرة تلقائياً)
                if (string.IsNullOrEmpty(newPlanCode))
                {
                    DataTable newPlan = DatabaseHelper.ExecuteQuery(
                        $@"SELECT TOP 1 p.position_code FROM project_manpower_plan p WHERE p.project_code=N'{newProject}' AND p.company_id={companyId} AND p.is_deleted=0
                    AND p.headcount > (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.plan_code = p.position_code AND a.is_deleted=0 AND a.status='Active') ORDER BY p.position_code");
                    if (newPlan.Rows.Count > 0) newPlanCode = newPlan.Rows[0]["position_code"]?.ToString() ?? "";
                }
                if (string.IsNullOrEmpty(newPlanCode))
                    return language == 0
                        ? "لا توجد وظيفة شاغرة في المشروع الجديد.\nاختر الوظيفة من القائمة (اختيار وظيفة مكتملة = زيادة على البدجيت)."
                        : "No vacant position in the new project.\nPick a position from the list (a full position = over budget).";

                // Escaped copies are used only inside SQL; the raw empCode is still passed to sync
                // and FollowSite.
                string npcEsc = newPlanCode.Replace("'", "''");
                string empEsc = empCode.Replace("'", "''");
                // 4) لو العضو كان على الوظيفة دى قبل كده وقفل (مثلاً نقل تانى) يتفتح السجل تانى بدل تكرار
                int existing = DatabaseHelper.ExecuteScalar<int>(
                    $"SELECT ISNULL(MAX(Id),0) FROM project_manpower_assign WHERE plan_code=N'{npcEsc}' AND emp_code=N'{empEsc}'");
                if (existing > 0)
                {
                    // A reused row is moved to the new project and reactivated: dates reset,
                    // transfer fields cleared, is_deleted set to 0, and notes overwritten with the
                    // transfer text.
                    DatabaseHelper.ExecuteTransaction(closeSql,
                        $@"UPDATE project_manpower_assign SET project_code=N'{newProject}', actual_salary={aSalary}, actual_allowances={aAllow}, actual_total={aTotal},
                        start_date={transDate}, end_date=NULL, status=N'Active', transfer_to_project=NULL, transfer_date=NULL, notes=N'منقول من {oldEsc}. {notesArg}', is_deleted=0,
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={existing}");
                }
                else
                {
                    // The close statement and the insert are passed together, so the old row is
                    // only closed in the same call that creates the new one.
                    DatabaseHelper.ExecuteTransaction(closeSql,
                        $@"INSERT INTO project_manpower_assign (plan_code, project_code, emp_code, actual_salary, actual_allowances, actual_total,
                    start_date, status, notes, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{npcEsc}', N'{newProject}', N'{empEsc}', {aSalary}, {aAllow}, {aTotal}, {transDate}, N'Active', N'منقول من {oldEsc}. {notesArg}',
                    {companyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                }

                // Rows are reread after the writes so the tracked values match what the database
                // now holds.
                if (sync != null)
                {
                    DataTable assignRow = DatabaseHelper.ExecuteQuery($"SELECT * FROM project_manpower_assign WHERE Id={assignId}");
                    if (assignRow != null && assignRow.Rows.Count > 0)
                    {
                        var aRow = assignRow.Rows[0];
                        sync.TrackUpdate("project_manpower_assign", assignId, new { Id = assignId },
                            new { plan_code = aRow["plan_code"], project_code = aRow["project_code"], emp_code = aRow["emp_code"], actual_salary = aRow["actual_salary"], actual_allowances = aRow["actual_allowances"], actual_total = aRow["actual_total"], start_date = aRow["start_date"], end_date = aRow["end_date"], status = aRow["status"], transfer_to_project = aRow["transfer_to_project"], transfer_date = aRow["transfer_date"], notes = aRow["notes"], is_deleted = aRow["is_deleted"], company_id = aRow["company_id"] });
                    }
                    // The new row's Id is not returned by the insert, so it is found as the newest
                    // Active row for this employee in the target project; this covers both the
                    // reused and the inserted case.
                    DataTable newAssignRow = DatabaseHelper.ExecuteQuery(
                        $"SELECT TOP 1 * FROM project_manpower_assign WHERE project_code=N'{newProject}' AND emp_code=N'{empEsc}' AND status='Active' AND is_deleted=0 ORDER BY Id DESC");
                    if (newAssignRow != null && newAssignRow.Rows.Count > 0)
                    {
                        var nRow = newAssignRow.Rows[0];
                        int nId = Convert.ToInt32(nRow["Id"]);
                        var nData = new { plan_code = nRow["plan_code"], project_code = nRow["project_code"], emp_code = nRow["emp_code"], actual_salary = nRow["actual_salary"], actual_allowances = nRow["actual_allowances"], actual_total = nRow["actual_total"], start_date = nRow["start_date"], end_date = nRow["end_date"], status = nRow["status"], transfer_to_project = nRow["transfer_to_project"], transfer_date = nRow["transfer_date"], notes = nRow["notes"], is_deleted = nRow["is_deleted"], company_id = nRow["company_id"] };
                        // A reused row is reported as an update and a fresh one as an insert,
                        // matching the write that was done.
                        if (existing > 0) sync.TrackUpdate("project_manpower_assign", nId, new { Id = nId }, nData);
                        else sync.TrackInsert("project_manpower_assign", nId, nData);
                    }
                }

                // تنظيف: لو الخطة القديمة هتبقى فاضية (status=Filled)، ارجع الحالة لـ Open
                DataTable oldPlanRow = DatabaseHelper.ExecuteQuery($"SELECT plan_code FROM project_manpower_assign WHERE Id={assignId}");
                // plan_code comes from the closed row, which the close statement does not change,
                // so it still names the old position.
                if (oldPlanRow.Rows.Count > 0)
                {
                    string oldPlanCode = oldPlanRow.Rows[0]["plan_code"]?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(oldPlanCode))
                    {
                        string opcEsc = oldPlanCode.Replace("'", "''");
                        // Only a plan marked Filled is moved back to Open; other statuses are left
                        // untouched.
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE project_manpower_plan SET status='Open', modified_date=GETDATE() WHERE position_code = N'{opcEsc}' AND status='Filled'");
                        if (sync != null)
                        {
                            DataTable planRow = DatabaseHelper.ExecuteQuery(
                                $"SELECT * FROM project_manpower_plan WHERE position_code = N'{opcEsc}'");
                            // If several plan rows share the code, only the first one returned is
                            // tracked.
                            if (planRow != null && planRow.Rows.Count > 0)
                            {
                                var pRow = planRow.Rows[0];
                                int pId = Convert.ToInt32(pRow["Id"]);
                                sync.TrackUpdate("project_manpower_plan", pId, new { position_code = pRow["position_code"] },
                                    new { project_code = pRow["project_code"], position_code = pRow["position_code"], job_title_id = pRow["job_title_id"], position_desc = pRow["position_desc"], headcount = pRow["headcount"], budgeted_salary = pRow["budgeted_salary"], budgeted_allowances = pRow["budgeted_allowances"], budgeted_total = pRow["budgeted_total"], priority = pRow["priority"], required_from = pRow["required_from"], required_to = pRow["required_to"], status = pRow["status"], notes = pRow["notes"], is_deleted = pRow["is_deleted"], company_id = pRow["company_id"] });
                            }
                        }
                    }
                }

                // 5) موقع العمل: لو اختارت واحد من الكومبو يطبّقه بالظبط، غير كده
                //    يتبع المشروع الجديد
                if (int.TryParse(newSite, out int siteId) && siteId > 0)
                {
                    // The site combo's Tag is a work_locations code; it is applied only when it
                    // parses as a positive integer, and the empty placeholder falls to FollowSite.
                    DatabaseHelper.ExecuteNonQuery(
                        $"UPDATE employees SET work_location_id = {siteId} WHERE emp_code = N'{empEsc}'");
                    // Tracked with key emp_code and id 0, since only the employee code identifies
                    // the row here.
                    sync?.TrackUpdate("employees", 0, new { emp_code = empCode }, new { emp_code = empCode, work_location_id = siteId });
                }
                else
                    ProjectDaySource.FollowSite(empCode, newProject, sync);

                // Empty string is the success signal checked by BtnTransfer_Click.
                return "";
            }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>
        /// Cancel returns false so the caller can skip refreshing.
        /// </summary>
        private void BtnCancel_Click(object s, RoutedEventArgs e) { DialogResult = false; Close(); }

        /// <summary>
        /// Replaces the window-level brush resources so controls that look up these keys pick up
        /// the new colors.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["LabelBrush"] = TB("#94A3B8"); Resources["ValueBrush"] = TB("#E2E8F0");
                Resources["InputBgBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["LabelBrush"] = TB("#475569"); Resources["ValueBrush"] = TB("#1E293B");
                Resources["InputBgBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
        }
        /// <summary>
        /// Parses a hex color string into a new brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic switches the whole window to right-to-left layout.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtTitle.Text = ar ? "نقل موظف" : "Transfer Employee";
            txtSubtitle.Text = ar ? "نقل لمشروع آخر" : "Transfer to another project";
            lblNewProject.Text = ar ? "المشروع الجديد *" : "New Project *";
            lblTransferDate.Text = ar ? "تاريخ النقل *" : "Transfer Date *";
            lblNewPosition.Text = ar ? "الوظيفة في المشروع الجديد" : "Position in new project";
            lblNewSite.Text = ar ? "موقع العمل الجديد" : "New work site";
            lblNotes.Text = ar ? "ملاحظات" : "Notes";
            btnTransfer.Content = ar ? "🔄 نقل" : "🔄 Transfer";
            btnCancel.Content = ar ? "إلغاء" : "Cancel";
        }
    }
}
