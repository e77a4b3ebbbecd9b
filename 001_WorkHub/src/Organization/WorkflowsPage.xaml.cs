/*
 * Edits multi-step approval workflows for the current company: a list of saved workflows, and a
 * form for the selected or new one with its names, active flag, the request category it is used
 * for, and an ordered grid of steps. Selecting a row fills the form and loads its steps. Save
 * writes the workflow row, soft-deletes and re-inserts every step, then rewrites workflow_code on
 * request_types so that the chosen category points at this workflow and no other category does.
 * The workflow code in the form is held in _editCode; it decides between insert and update and is
 * cleared by New, by reload, and after save or delete. Each write is also reported to SyncService
 * when one was created, and approver choices travel through the grid as string keys that are split
 * into type, id and employee code only at save time.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Organization
{
    /// <summary>
    /// مسارات موافقات متعددة الخطوات (workflows / workflow_steps).
    /// </summary>
    public partial class WorkflowsPage : UserControl, IThemeable
    {
        // Request categories a workflow can be used for — "" = none; others = the category of a
        // request type whose workflow_code points at the workflow.
        private static readonly string[] UsedForCats = { "", "Leave", "Overtime", "Transfer",
            "Requisition", "Offer", "Resignation", "Rejoin" };

        /// <summary>
        /// Table names used by every workflow and step query; steps are tied to their workflow
        /// through workflow_code, not through the numeric Id.
        /// </summary>
        private const string T_WF = "workflows";
        private const string T_STEP = "workflow_steps";
        /// <summary>
        /// SQL filter for a request type that counts as live: a NULL is_active counts as active and
        /// a NULL is_deleted as not deleted, and both columns are compared as lowercased text so
        /// bit values 1/0 and text values true/false are handled alike. Only LinkedWorkflow uses
        /// it.
        /// </summary>
        private const string LiveRt = "ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')";

        /// <summary>
        /// _language 0 selects Arabic texts and right-to-left layout; any other value selects
        /// English. Both fields are read from App once in the constructor.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Null when there is no connection string or construction threw; every sync call below
        /// checks for null first, so the page still saves locally without it.
        /// </summary>
        private SyncService? _syncService;

        /// <summary>
        /// _items backs the workflow list and _steps the step grid; each is assigned once as
        /// ItemsSource and afterwards only cleared and refilled, so the grids follow them through
        /// collection change notifications.
        /// </summary>
        private readonly ObservableCollection<WorkflowItem> _items = new();
        private readonly ObservableCollection<StepItem> _steps = new();
        /// <summary>
        /// Code of the workflow loaded in the form: empty means Save inserts a new workflow;
        /// non-empty means Save updates this code and Delete is allowed.
        /// </summary>
        private string _editCode = "";
        private string _templateCategory = "";

        /// <summary>
        /// Key/label pairs for the approver column, using the MGR, PH, EMP:code and USER:code key
        /// forms. These properties raise no change notification, so they are filled before
        /// DataContext is set.
        /// </summary>
        public List<KeyValuePair<string, string>> Approvers { get; set; } = new();
        // خيارات «تنطبق على» للخطوة: الفراغ = الكل، أو الموقع / المكتب / رئيس المشروع (أو تركيب منها)،
        // أو طلب توظيف ضمن الميزانية / خارجها. القيمة تُحفظ في applies_to_routes.
        public List<KeyValuePair<string, string>> RouteOptions { get; set; } = new();
        /// <summary>
        /// Holds the last approver-loading error; the users query runs after the employees query,
        /// so its error replaces an employee error.
        /// </summary>
        private string _approverErr = "";

        /// <summary>
        /// Order matters: the permission check can end construction before anything is wired, the
        /// bound lists are built before DataContext is assigned, and the New handler runs last so
        /// the page opens on an empty new-workflow form.
        /// </summary>
        public WorkflowsPage()
        {
            InitializeComponent();
            // صفحة الإدارة: يلزمها صلاحية «الإدارة التنظيمية».
            if (!PermissionGate.RequireAccess(this, "organization", true)) return;
            // Button permissions are applied on Loaded, once the buttons exist in the visual tree.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "organization");
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Any failure creating the sync service is swallowed and leaves _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // Runs before the first query on the workflow tables.
            WorkflowSchema.EnsureLocal();
            LoadApprovers();
            BuildRouteOptions();
            BuildUsedFor();
            DataContext = this;
            dgData.ItemsSource = _items; dgSteps.ItemsSource = _steps;
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
            // Calling the New handler directly with null arguments resets every form field and
            // clears the step grid.
            BtnNew_Click(null, null);
            // عرض أى خطأ تحميل الموافقين فى الشريط بدل إخفائه.
            if (!string.IsNullOrEmpty(_approverErr)) UpdateStatus(_approverErr, false);
        }

        // ---------- الموافقون: مدير مباشر + رئيس مشروع + موظفون/مستخدمون حقيقيون ----------
        private void LoadApprovers()
        {
            // MGR and PH always head the list, so they are offered even when both queries below
            // fail.
            Approvers = new List<KeyValuePair<string, string>>
            {
                new("MGR", _language == 0 ? "👤 المدير المباشر" : "👤 Direct Manager"),
                new("PH",  _language == 0 ? "🏗️ رئيس المشروع (مدير مشروع الموظف)" : "🏗️ Project head (employee's project manager)"),
            };
            // الموظفون: المدرجون فى managers (غير المحذوفين) أو المرتبطون بمستخدم فى pass.
            try
            {
                // The shown name follows the language; the SQL falls back to the Arabic name, then
                // the English one, when the preferred name is NULL or empty.
                string den = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                // Employees qualify if they appear in a not-deleted managers row or are linked to
                // a user in pass; DISTINCT keeps one entry per code and name, and ORDER BY 2 sorts
                // by the shown name.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT DISTINCT e.emp_code, ISNULL(NULLIF({den},''), ISNULL(e.full_name_ar, e.full_name_en)) AS nm
                    FROM employees e
                    WHERE e.emp_code IN (SELECT emp_code FROM managers WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true'))
                       OR e.emp_code IN (SELECT emp_code FROM pass WHERE emp_code IS NOT NULL AND LTRIM(RTRIM(emp_code)) <> '')
                    ORDER BY 2");
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    // Rows with an empty code are skipped, so no bare "EMP:" key is offered.
                    var ec = r["emp_code"]?.ToString()?.Trim() ?? ""; if (ec.Length == 0) continue;
                    // الرقم الوظيفى بصيغة العرض؛ المخزن يبقى كما هو.
                    string shown = EmpNoDisplay.Display(ec);
                    // The key keeps the stored code, while the label shows the name followed by
                    // the display form of the number.
                    Approvers.Add(new KeyValuePair<string, string>(("EMP:" + ec),
                        (_language == 0 ? "🧑‍💼 " : "🧑‍💼 ") + r["nm"]?.ToString() + " — " + shown));
                }
            }
            catch (Exception ex) { _approverErr = "employees: " + ex.Message; }

            try
            {
                // Users come from pass when active (NULL counts as active) and not deleted, sorted
                // by name.
                var du = DatabaseHelper.ExecuteQuery(
                    "SELECT code, name FROM pass WHERE ISNULL(is_active,1)<>0 AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY name");
                foreach (DataRow r in du.Rows)
                {
                    // A NULL code is skipped; otherwise the key is "USER:" plus the code as text,
                    // which ParseApproverKey later reads as an integer.
                    if (r["code"] == DBNull.Value) continue;
                    Approvers.Add(new KeyValuePair<string, string>(("USER:" + r["code"]),
                        (_language == 0 ? "🙍 مستخدم: " : "🙍 User: ") + r["name"]?.ToString()));
                }
            }
            catch (Exception ex) { _approverErr = "users(pass): " + ex.Message; }
        }

        // ---------- خيارات «تنطبق على» لخطوة المسار ----------
        private void BuildRouteOptions()
        {
            bool ar = _language == 0;
            // القيمة تُخزن فى applies_to_routes والفراغ «الكل».
            string s = ar ? "موقع" : "Site", o = ar ? "مكتب" : "Office", h = ar ? "رئيس مشروع" : "Project head";
            // Combined options store comma-joined keys such as "Site,Office"; the stored text is
            // exactly the key, and the empty key means the step applies to every route.
            RouteOptions = new List<KeyValuePair<string, string>>
            {
                new("", ar ? "الكل" : "All"),
                new("Site", s), new("Office", o), new("ProjectHead", h),
                new("Site,Office", s + " + " + o), new("Site,ProjectHead", s + " + " + h), new("Office,ProjectHead", o + " + " + h),
                new("InBudget",  ar ? "طلب توظيف ضمن الميزانية" : "Requisition within budget"),
                new("OverBudget", ar ? "طلب توظيف خارج الميزانية" : "Requisition over budget"),
            };
        }

        // ---------- ترميز/فك ترميز الموافق ----------
        // كود الموافق في الشاشة: ROLE:<n> (أدوار) | EMP:<code> (موظف) | USER:<code> (مستخدم) | MGR (المدير المباشر) | PH (رئيس المشروع).
        private static string BuildApproverKey(string type, string id, string empCode = "")
        {
            // Turns stored approver_type, approver_role_id and approver_emp_code back into a grid
            // key, the reverse of ParseApproverKey. Example: ("User", "12") gives "USER:12",
            // ("Employee", "0", "E001") gives "EMP:E001", and any other type, including "Role",
            // gives "ROLE:" plus the id.
            switch (type)
            {
                case "Manager":     return "MGR";
                case "ProjectHead": return "PH";
                case "Employee":    return "EMP:" + empCode;
                case "User":        return "USER:" + id;
                default:            return "ROLE:" + id; // أي دور آخر
            }
        }
        // كود الموظف من مفتاح الموافق (EMP:E001 → E001)؛ فراغ إن لم يكن موظفاً
        private static string ApproverEmp(string key) => (key ?? "").StartsWith("EMP:") ? key.Substring(4) : "";
        /// <summary>
        /// Splits a grid key into the approver_type and approver_role_id columns. Only USER and
        /// ROLE keys carry a number, and an unparsable one becomes 0, e.g. "USER:abc" gives
        /// ("User", 0). EMP keys give 0 because the employee code is taken separately by
        /// ApproverEmp; null or unknown keys give ("Role", 0).
        /// </summary>
        private static (string Type, int RoleId) ParseApproverKey(string key)
        {
            if (key == null) key = "";
            if (key == "MGR") return ("Manager", 0);
            if (key == "PH") return ("ProjectHead", 0);
            if (key.StartsWith("EMP:")) return ("Employee", 0);
            if (key.StartsWith("USER:")) { int u; return ("User", int.TryParse(key.Substring(5), out u) ? u : 0); }
            if (key.StartsWith("ROLE:")) { int r; return ("Role", int.TryParse(key.Substring(5), out r) ? r : 0); }
            return ("Role", 0);
        }

        // ---------- data ----------
        private void LoadData()
        {
            // Clearing _editCode here puts the form in new-workflow mode after any reload until a
            // row is selected again.
            _items.Clear(); _editCode = "";
            try
            {
                // Only the current company's not-deleted workflows, sorted by code.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM {T_WF} WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND company_id={App.CompanyId} ORDER BY code");
                // Computed once for the whole list rather than per row, since each category costs
                // one query.
                var cats = LinkedCategories(); // driven by request types' workflow_code
                foreach (DataRow r in dt.Rows)
                {
                    string nameAr = r["name_ar"]?.ToString()?.Trim() ?? "", nameEn = r["name_en"]?.ToString()?.Trim() ?? "", code = r["code"]?.ToString()?.Trim() ?? "";
                    // A workflow linked to a category gets its label appended, e.g. "  ·  🔗 🌴
                    // Leave"; the dictionary matches codes case-insensitively.
                    string link = cats.TryGetValue(code, out var catf) ? "  ·  🔗 " + CatLabel(catf) : "";
                    // A NULL is_active counts as active. The shown name prefers the current
                    // language and falls back to the other one when empty.
                    _items.Add(new WorkflowItem { DbId = Convert.ToInt32(r["Id"]), Code = r["code"]?.ToString()?.Trim() ?? "",
                        NameAr = nameAr, NameEn = nameEn, IsActive = r["is_active"] == DBNull.Value || Convert.ToBoolean(r["is_active"]),
                        DisplayName = (_language == 0 ? (string.IsNullOrEmpty(nameAr) ? nameEn : nameAr) : (string.IsNullOrEmpty(nameEn) ? nameAr : nameEn)) + link });
                }
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مسار" : $"{_items.Count} workflows";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the step grid for one workflow from its not-deleted rows in step_order. Optional
        /// columns are tested with Columns.Contains, so a table without them still loads, with
        /// empty text, false flags and 0 hours as defaults.
        /// </summary>
        private void LoadSteps(string workflowCode)
        {
            _steps.Clear();
            // An empty code leaves the grid empty, which is how a new workflow starts.
            if (string.IsNullOrEmpty(workflowCode)) return;
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM {T_STEP} WHERE workflow_code=N'{S(workflowCode)}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND company_id={App.CompanyId} ORDER BY step_order");
                foreach (DataRow r in dt.Rows)
                {
                    // A NULL step_order falls back to the row's grid position; a missing
                    // approver_type is read as Role, so such rows show as ROLE:<id>. NULL
                    // allow_reject and allow_return count as allowed, while NULL optional and
                    // reliever flags count as off.
                    _steps.Add(new StepItem
                    {
                        StepOrder = r["step_order"] != DBNull.Value ? Convert.ToInt32(r["step_order"]) : _steps.Count + 1,
                        Name = (_language == 0 ? r["name_ar"]?.ToString() : r["name_en"]?.ToString()) ?? r["name_ar"]?.ToString() ?? "",
                        ApproverKey = BuildApproverKey(r.Table.Columns.Contains("approver_type")&&r["approver_type"]!=DBNull.Value?r["approver_type"].ToString()!:"Role", r["approver_role_id"] != DBNull.Value ? r["approver_role_id"].ToString()! : "0", r.Table.Columns.Contains("approver_emp_code")?(r["approver_emp_code"]?.ToString()?.Trim()??""):""),
                        Routes = r.Table.Columns.Contains("applies_to_routes") ? r["applies_to_routes"]?.ToString() ?? "" : "",
                        Projects = r.Table.Columns.Contains("applies_to_projects") ? r["applies_to_projects"]?.ToString() ?? "" : "",
                        Titles = r.Table.Columns.Contains("applies_to_titles")   ? r["applies_to_titles"]?.ToString()   ?? "" : "",
                        Grades = r.Table.Columns.Contains("applies_to_grades")   ? r["applies_to_grades"]?.ToString()   ?? "" : "",
                        Emps   = r.Table.Columns.Contains("applies_to_emps")     ? r["applies_to_emps"]?.ToString()     ?? "" : "",
                        ExtraApprovers = r.Table.Columns.Contains("approver_emps") ? r["approver_emps"]?.ToString() ?? "" : "",
                        Optional = r.Table.Columns.Contains("is_optional") && r["is_optional"] != DBNull.Value && Convert.ToBoolean(r["is_optional"]),
                        Reliever = r.Table.Columns.Contains("requires_reliever") && r["requires_reliever"] != DBNull.Value && Convert.ToBoolean(r["requires_reliever"]),
                        AllowReject = r["allow_reject"] == DBNull.Value || Convert.ToBoolean(r["allow_reject"]),
                        AllowReturn = r["allow_return"] == DBNull.Value || Convert.ToBoolean(r["allow_return"]),
                        SlaHours = r.Table.Columns.Contains("sla_hours") && r["sla_hours"] != DBNull.Value ? Convert.ToInt32(r["sla_hours"]) : 0,
                        EscalateTo = r.Table.Columns.Contains("escalate_to") ? (r["escalate_to"]?.ToString()?.Trim() ?? "") : ""
                    });
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ---------- steps editing ----------
        private void BtnAddStep_Click(object s, RoutedEventArgs e) => _steps.Add(new StepItem { StepOrder = _steps.Count + 1, Name = "", AllowReject = true, AllowReturn = true });
        /// <summary>
        /// Removes the selected step, or the last one when nothing is selected, then renumbers so
        /// StepOrder runs 1..n again. Example: deleting step 2 of 1,2,3 leaves 1,2. An empty grid
        /// stays unchanged.
        /// </summary>
        private void BtnDelStep_Click(object s, RoutedEventArgs e)
        {
            if (dgSteps.SelectedItem is StepItem sel) _steps.Remove(sel);
            else if (_steps.Count > 0) _steps.RemoveAt(_steps.Count - 1);
            int i = 1; foreach (var st in _steps) st.StepOrder = i++;
        }

        // ---------- save ----------
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Whether the form holds an existing workflow decides both the permission needed (edit
            // or add) and, further down, update versus insert.
            bool isEdit = !string.IsNullOrEmpty(_editCode);
            if ((isEdit ? !Services.PermissionGate.CanEdit("organization") : !Services.PermissionGate.CanAdd("organization")))
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ No permission"); return; }
            // حماية من الضغط المتكرر: تعطيل الزر فوراً ومنع الدخول لحين انتهاء العملية.
            if (!btnSave.IsEnabled) return;
            // Disabled before any work; every early return below sits inside try, so finally
            // re-enables the button in each case.
            btnSave.IsEnabled = false;
            try {
            string nameAr = txtNameAr.Text?.Trim() ?? "", nameEn = txtNameEn.Text?.Trim() ?? "";
            // At least one of the two names is required; either one alone is enough.
            if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn)) { Work_Hub.Tools.msgs.Show(_language == 0 ? "أدخل اسم المسار" : "Enter workflow name"); return; }
            if (_steps.Count == 0) { Work_Hub.Tools.msgs.Show(_language == 0 ? "أضف خطوة واحدة على الأقل" : "Add at least one step"); return; }
            // Each step needs a chosen approver: a blank key, as templates leave, or "ROLE:0",
            // from an empty or unparsable role, stops the save and names the first such step.
            var bad = _steps.FirstOrDefault(x => string.IsNullOrWhiteSpace(x.ApproverKey) || x.ApproverKey == "ROLE:0");
            if (bad != null) { Work_Hub.Tools.msgs.Show(_language == 0 ? $"حدّد الموافِق للخطوة {bad.StepOrder}: {bad.Name}" : $"Choose the approver for step {bad.StepOrder}: {bad.Name}"); return; }
            int active = chkActive.IsChecked == true ? 1 : 0;
            // Empty means the workflow is saved without linking any request type.
            string cat = UsedFor;
            // Each request type uses one workflow. If this category already points at another
            // live workflow, linking will retarget it — confirm first.
            if (cat.Length > 0)
            {
                var prev = LinkedWorkflow(cat);
                // The prompt appears only when the category currently points at a different
                // workflow that still exists undeleted; a link to this same workflow or to a
                // deleted one is replaced without asking. Declining aborts the whole save.
                if (prev.Length > 0 && !string.Equals(prev, _editCode, StringComparison.OrdinalIgnoreCase) && WorkflowLive(prev))
                    if (!msk_ask.Show(_language == 0 ? $"«{CatLabel(cat)}» مربوط حالياً بالمسار {prev}. هل تريد ربطه بهذا المسار بدلاً منه؟" : $"«{CatLabel(cat)}» is currently linked to workflow {prev}. Link it to this workflow instead?")) return;
            }
            string code;
            if (isEdit)
            {
                code = _editCode;
                // An update keeps the code; only names, active flag and modifier fields change.
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE {T_WF} SET name_ar=N'{S(nameAr)}', name_en=N'{S(nameEn)}', is_active={active},
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{S(code)}' AND company_id={App.CompanyId}");
                // The sync service gets Id 0 and the same object as both old and new values.
                if (_syncService != null) { var un = new { code, name_ar = nameAr, name_en = nameEn, is_active = (active == 1) }; _syncService.TrackUpdate(T_WF, 0, un, un); }
            }
            else
            {
                // The helper supplies the new code as @code to this SQL; the DELETE removes any
                // row of the company already holding that code before the INSERT.
                code = DatabaseHelper.GenerateSequentialCode(T_WF, "code", "WF-", 3,
                    $@"DELETE FROM {T_WF} WHERE code=@code AND company_id={App.CompanyId};
                            INSERT INTO {T_WF} (code, name_ar, name_en, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (@code, N'{S(nameAr)}', N'{S(nameEn)}', {active}, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')",
                    0, $"company_id={App.CompanyId}");
                if (_syncService != null)
                {
                    // The Id is read back by code so the sync insert carries the real row Id.
                    int id = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM {T_WF} WHERE code=N'{S(code)}' AND company_id={App.CompanyId}");
                    var rec = new { code, name_ar = nameAr, name_en = nameEn, is_active = (active == 1) };
                    _syncService.TrackInsert(T_WF, id, rec);
                }
            }
            // Steps are written after the workflow row so they reference an existing code.
            SaveSteps(code);
            // Runs before linking and detaches every category other than cat, so after save the
            // workflow is linked to the chosen category at most, and choosing none clears all its
            // links.
            UnlinkWorkflow(code, cat);
            if (cat.Length > 0) LinkRequestType(cat, code, nameAr, nameEn);
            _templateCategory = "";
            UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
            // Reloading refreshes the list labels, including link suffixes, and New clears the
            // form.
            LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            finally { btnSave.IsEnabled = true; }
        }

        // Tell the sync service the step rows we are about to soft-delete, so the server copy
        // gets the is_deleted flag too.
        private void TrackStepsDeleted(string wfCode)
        {
            if (_syncService == null) return;
            // Must run before the soft-delete UPDATE, because it selects only step rows not yet
            // deleted; called afterwards it would find none.
            var dt = DatabaseHelper.ExecuteQuery(
                $"SELECT code FROM {T_STEP} WHERE workflow_code=N'{S(wfCode)}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND company_id={App.CompanyId}");
            foreach (DataRow r in dt.Rows)
            {
                string stepCode = r["code"]?.ToString() ?? "";
                // Each step is reported by code with Id 0, the deleted flag being the only change.
                if (stepCode.Length > 0) _syncService.TrackUpdate(T_STEP, 0,
                    new { code = stepCode }, new { code = stepCode, is_deleted = true });
            }
        }

        /// <summary>
        /// Replaces the stored steps with the grid contents: all existing step rows are
        /// soft-deleted, then every grid row is inserted anew with a new code. Each save therefore
        /// produces new step codes and leaves the earlier rows marked deleted.
        /// </summary>
        private void SaveSteps(string wfCode)
        {
            TrackStepsDeleted(wfCode);
            DatabaseHelper.ExecuteNonQuery($"UPDATE {T_STEP} SET is_deleted=1, modified_date=GETDATE() WHERE workflow_code=N'{S(wfCode)}' AND company_id={App.CompanyId}");
            // step_order is renumbered from 1 in grid order, regardless of each row's StepOrder
            // value.
            int ord = 1;
            foreach (var st in _steps)
            {
                // The one step name is stored in both name_ar and name_en.
                string name = S(st.Name ?? "");
                var ap = ParseApproverKey(st.ApproverKey); string atype = ap.Type; int rid = ap.RoleId;
                // Flags become 1/0 for the SQL literals; any value other than false is saved as 1.
                int rejectOk = st.AllowReject != false ? 1 : 0;
                int returnOk = st.AllowReturn != false ? 1 : 0;
                // Non-empty only for EMP keys; empty for MGR, PH, USER and ROLE.
                string empCode = ApproverEmp(st.ApproverKey);
                int opt = st.Optional != false ? 1 : 0;
                int rel = st.Reliever != false ? 1 : 0;
                // Each list column passes through NormProjects, so the stored text is
                // comma-joined, upper-case and without duplicates; routes are stored exactly as
                // chosen.
                string stepCode = DatabaseHelper.GenerateSequentialCode(T_STEP, "code", "WFS-", 4,
                    $@"INSERT INTO {T_STEP}
                        (code, workflow_code, step_order, name_ar, name_en, approver_type, approver_role_id, approver_emp_code, approver_emps, applies_to_routes, applies_to_projects, applies_to_titles, applies_to_grades, applies_to_emps, is_optional, requires_reliever, allow_reject, allow_return, sla_hours, escalate_to, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{S(wfCode)}', {ord}, N'{name}', N'{name}', N'{atype}', {rid}, N'{S(empCode)}', N'{S(NormProjects(st.ExtraApprovers))}', N'{S(st.Routes)}', N'{S(NormProjects(st.Projects))}', N'{S(NormProjects(st.Titles))}', N'{S(NormProjects(st.Grades))}', N'{S(NormProjects(st.Emps))}', {opt}, {rel}, {rejectOk}, {returnOk}, {st.SlaHours}, N'{S(st.EscalateTo)}', 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')",
                    0, $"company_id={App.CompanyId}");
                if (_syncService != null)
                {
                    int id = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM {T_STEP} WHERE code=N'{S(stepCode)}' AND company_id={App.CompanyId}");
                    // The sync record mirrors the inserted columns, with normalized lists and
                    // booleans in place of 1/0.
                    var rec = new { code = stepCode, workflow_code = wfCode, step_order = ord, name_ar = st.Name, name_en = st.Name, approver_type = atype, approver_role_id = rid, approver_emp_code = empCode, approver_emps = NormProjects(st.ExtraApprovers), applies_to_routes = st.Routes ?? "", applies_to_projects = NormProjects(st.Projects), applies_to_titles = NormProjects(st.Titles), applies_to_grades = NormProjects(st.Grades), applies_to_emps = NormProjects(st.Emps), is_optional = (opt == 1), requires_reliever = (rel == 1), allow_reject = (rejectOk == 1), allow_return = (returnOk == 1), sla_hours = st.SlaHours, escalate_to = st.EscalateTo, is_active = true };
                    _syncService.TrackInsert(T_STEP, id, rec);
                }
                ord++;
            }
        }

        // شروط الخطوة كلها (مشاريع / وظائف / درجات / موظفون) فى نافذة واحدة.
        private void BtnStepConditions_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button sits inside a step row, so its DataContext is that row's
            // StepItem; anything else is ignored.
            var st = (sender as FrameworkElement)?.DataContext as StepItem; if (st == null) return;
            var win = new StepConditionsWindow(_language, st.Projects, st.Titles, st.Grades, st.Emps)
            { Owner = Window.GetWindow(this) };
            // Cancel leaves the step unchanged; on OK all four condition lists are replaced
            // together.
            if (win.ShowDialog() != true) return;
            st.Projects = win.Projects; st.Titles = win.Titles; st.Grades = win.Grades; st.Emps = win.Emps;
        }

        // موافقون آخرون للخطوة: يُختارون من الموظفين فقط.
        private void BtnStepExtra_Click(object sender, RoutedEventArgs e)
        {
            var st = (sender as FrameworkElement)?.DataContext as StepItem; if (st == null) return;
            // Only employee approvers are offered, with the "EMP:" prefix removed so the dialog
            // handles raw employee codes; the picked codes are stored that way in ExtraApprovers.
            var emps = Approvers.Where(a => a.Key.StartsWith("EMP:", StringComparison.Ordinal))
                .Select(a => new KeyValuePair<string, string>(a.Key.Substring(4), a.Value)).ToList();
            var win = new ApproverPickWindow(_language, emps, st.ExtraApprovers) { Owner = Window.GetWindow(this) };
            if (win.ShowDialog() == true) st.ExtraApprovers = win.Codes;
        }

        /// <summary>
        /// Normalizes a list typed with commas, semicolons, spaces or Arabic commas into one form.
        /// Example: "p1; p2 ,p1" becomes "P1,P2". Null or blank input gives an empty string.
        /// </summary>
        private static string NormProjects(string v) =>
            string.Join(",", (v ?? "").Split(new[] { ',', ';', ' ', '،' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim().ToUpperInvariant()).Where(x => x.Length > 0).Distinct());

        // ---------- actions ----------
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Returns to new-workflow mode; the used-for picker goes back to none and the step
            // grid is emptied.
            _editCode = ""; _templateCategory = "";
            txtNameAr.Text = ""; txtNameEn.Text = ""; chkActive.IsChecked = true; UsedFor = ""; _steps.Clear();
            // Clearing the list selection raises SelectionChanged, which does nothing because no
            // WorkflowItem is selected.
            dgData.SelectedItem = null; txtNameAr.Focus();
        }

        /// <summary>
        /// Soft-deletes the loaded workflow and its steps; the edit permission is what allows
        /// deleting.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With no workflow loaded there is nothing to delete.
            if (string.IsNullOrEmpty(_editCode)) return;
            if (!Services.PermissionGate.CanEdit("organization"))
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ No permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا المسار وخطواته؟" : "Delete this workflow and its steps?")) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE {T_WF} SET is_deleted=1, modified_date=GETDATE() WHERE code=N'{S(_editCode)}' AND company_id={App.CompanyId}");
                UnlinkWorkflow(_editCode, "");   // detach any request type still pointing here
                // Reported before the steps' UPDATE, which would otherwise hide the rows this call
                // looks for.
                TrackStepsDeleted(_editCode);
                DatabaseHelper.ExecuteNonQuery($"UPDATE {T_STEP} SET is_deleted=1, modified_date=GETDATE() WHERE workflow_code=N'{S(_editCode)}' AND company_id={App.CompanyId}");
                if (_syncService != null) _syncService.TrackUpdate(T_WF, 0, new { code = _editCode }, new { code = _editCode, is_deleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the form from the chosen workflow; the used-for picker is taken from
        /// request_types, not from the workflow row.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is WorkflowItem it)
            {
                _editCode = it.Code; txtNameAr.Text = it.NameAr; txtNameEn.Text = it.NameEn; chkActive.IsChecked = it.IsActive;
                // An unlinked workflow makes the setter fall back to the none entry.
                UsedFor = LinkedCategories().TryGetValue(it.Code, out var cf) ? cf : ""; // live link drives the picker
                LoadSteps(it.Code);
            }
        }

        // ---------- ready-made workflow templates ----------
        private void BtnTemplates_Click(object s, RoutedEventArgs e)
        {
            bool ar = _language == 0;
            // A new menu is built on each click and takes the page's flow direction so it reads in
            // the same direction.
            var menu = new ContextMenu { FlowDirection = FlowDirection };
            // Each item captures its category and passes it to LoadTemplate when clicked.
            void add(string text, string cat) { var mi = new MenuItem { Header = text }; mi.Click += (o, a) => LoadTemplate(cat); menu.Items.Add(mi); }
            add(ar ? "🌴 اعتماد الإجازة" : "🌴 Leave approval", "Leave");
            add(ar ? "⏱ اعتماد كشف الإضافى" : "⏱ Overtime batch approval", "Overtime");
            add(ar ? "🔁 النقل بين المشاريع" : "🔁 Project transfer", "Transfer");
            add(ar ? "🧑‍💼 طلب التوظيف" : "🧑‍💼 Job requisition", "Requisition");
            add(ar ? "📄 اعتماد عرض العمل" : "📄 Job offer approval", "Offer");
            add(ar ? "🚪 اعتماد الاستقالة" : "🚪 Resignation approval", "Resignation");
            // Opened from code, anchored to the templates button.
            menu.PlacementTarget = btnTemplates; menu.IsOpen = true;
        }
        /// <summary>
        /// Replaces the form with a ready-made workflow for one category. It starts from a reset
        /// form, so unsaved edits are dropped, then fills names and steps; nothing reaches the
        /// database until Save.
        /// </summary>
        private void LoadTemplate(string cat)
        {
            // Selecting the category in the picker means saving the template also links it to that
            // request type.
            BtnNew_Click(null, null); _templateCategory = cat; UsedFor = cat;
            // Each step: (name, approver key — "PH" or empty to be chosen, routes, optional, reliever).
            var plan = cat switch
            {
                "Leave" => new (string, string, string, bool, bool)[] {
                    ("Project Head – Check", "PH", "", true, true), ("Operations Head – Verify", "", "", false, false),
                    ("HR – Verify / Approve", "", "", false, false),
                    ("GM – Approve", "", "Office,ProjectHead", false, false),
                },
                "Overtime" => new (string, string, string, bool, bool)[] {
                    ("Project Head – Check", "PH", "", false, false), ("Operations Head – Verify", "", "", false, false),
                    ("Cost Control – Verify", "", "", false, false),
                    ("Commercial – Verify", "", "", false, false),
                    ("HR – Verify", "", "", false, false), ("GM – Approve", "", "", false, false),
                },
                "Requisition" => new (string, string, string, bool, bool)[] {
                    ("Project Head – Check", "PH", "", false, false), ("Operations Head – Verify", "", "", false, false), ("HR – Approve", "", "", false, false), ("Finance – Over-budget approval", "", "OverBudget", false, false), ("GM – Over-budget approval", "", "OverBudget", false, false),
                },
                "Offer" => new (string, string, string, bool, bool)[] {
                    ("Hiring Manager – Check", "PH", "", false, false),
                    ("HR – Verify", "", "", false, false),
                    ("Finance – Above posting cap", "", "OverBudget", false, false), ("GM – Above posting cap", "", "OverBudget", false, false),
                },
                "Resignation" => new (string, string, string, bool, bool)[] {
                    ("Project Head – Check", "PH", "", false, false),
                    ("HR – Verify", "", "", false, false), ("GM – Approve", "", "", false, false),
                },
                _ => new (string, string, string, bool, bool)[] {
                    ("Project Head – Check", "PH", "", false, false), ("Operations Head – Verify", "", "", false, false), ("HR – Approve", "", "", false, false),
                },
            };
            // Transfer, and any category without its own entry, falls to the last case: it is
            // named as project transfer and, above, gets the default three steps.
            txtNameAr.Text = cat switch { "Leave" => "سير اعتماد الإجازة", "Overtime" => "سير اعتماد كشف الإضافى", "Requisition" => "سير اعتماد طلب التوظيف", "Offer" => "سير اعتماد عرض العمل", "Resignation" => "سير اعتماد الاستقالة", _ => "سير النقل بين المشاريع" };
            txtNameEn.Text = cat switch { "Leave" => "Leave approval", "Overtime" => "Overtime batch approval", "Requisition" => "Job requisition approval", "Offer" => "Job offer approval", "Resignation" => "Resignation approval", _ => "Project transfer approval" };
            int ord = 1;
            // Each tuple becomes a step numbered in order. An empty approver key becomes null,
            // which the save check rejects until an approver is chosen; every template step allows
            // reject and return.
            foreach (var (name, roleType, routes, optional, reliever) in plan)
                _steps.Add(new StepItem { StepOrder = ord++, Name = name, ApproverKey = roleType.Length > 0 ? roleType : null, Routes = routes, Optional = optional, Reliever = reliever, AllowReject = true, AllowReturn = true });
            UpdateStatus(_language == 0 ? "اختر الموظف المعتمِد لكل خطوة ثم احفظ — يُربط المسار تلقائياً بنوع الطلب." : "Choose the approver for each step, then save — the workflow is linked to the request type automatically.", true);
        }

        // ---------- «يُستعمل لـ» = link a REQUEST TYPE ----------
        // Setting «يُستعمل لـ» on the workflow rewrites the workflow_code of that category's
        // request type — the single source of truth for which workflow a type uses.
        private string CatLabel(string cat)
        {
            // Label for a category in the picker and the list; any unknown value, including the
            // empty one, shows as none.
            bool ar = _language == 0;
            switch (cat)
            {
                case "Leave":    return ar ? "🌴 الإجازة" : "🌴 Leave";
                case "Overtime": return ar ? "⏱ كشف الإضافى" : "⏱ Overtime batch";
                case "Transfer": return ar ? "🔁 النقل بين المشاريع" : "🔁 Project transfer";
                case "Requisition": return ar ? "🧑‍💼 طلب التوظيف" : "🧑‍💼 Job requisition";
                case "Offer":    return ar ? "📄 عرض العمل" : "📄 Job offer";
                case "Resignation": return ar ? "🚪 الاستقالة" : "🚪 Resignation";
                case "Rejoin":   return ar ? "🛬 مباشرة العمل بعد الإجازة" : "🛬 Rejoining after leave";
                default:         return ar ? "— لا شيء —" : "— None —";
            }
        }
        /// <summary>
        /// One picker item per UsedForCats entry, with the category key kept in Tag; the first item
        /// (none) starts selected.
        /// </summary>
        private void BuildUsedFor()
        {
            cmbUsedFor.Items.Clear();
            foreach (var k in UsedForCats) cmbUsedFor.Items.Add(new ComboBoxItem { Content = CatLabel(k), Tag = k });
            cmbUsedFor.SelectedIndex = 0;
        }
        /// <summary>
        /// Reading gives the selected item's Tag, empty when nothing is selected. Setting selects
        /// the item whose Tag matches case-insensitively; an unmatched or null value selects the
        /// none entry.
        /// </summary>
        private string UsedFor { get => (cmbUsedFor.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? ""; set
            { foreach (var o in cmbUsedFor.Items.OfType<ComboBoxItem>()) if (string.Equals(o.Tag?.ToString(), value ?? "", StringComparison.OrdinalIgnoreCase)) { cmbUsedFor.SelectedItem = o; return; } cmbUsedFor.SelectedIndex = 0; } }

        // === REQUEST-TYPE LINK ENGINE ===
        // which workflow each category's live request type points at (workflow code → category).
        private Dictionary<string, string> LinkedCategories()
        {
            // Keys compare case-insensitively, so codes differing only in case map to the same
            // entry.
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The empty category is skipped, and each remaining category costs one query.
            foreach (var c in UsedForCats) if (c.Length > 0)
            {
                string wf = LinkedWorkflow(c);
                // When two categories point at the same workflow, the one earlier in UsedForCats
                // wins.
                if (wf.Length > 0 && !map.ContainsKey(wf)) map[wf] = c;
            }
            return map;
        }
        // مسار أول نوع طلب حىّ للفئة؛ فراغ عند عدم وجوده أو عند الخطأ.
        private static string LinkedWorkflow(string cat)
        {
            try
            {
                // The live request type with the lowest Id decides the category's link; a NULL
                // workflow_code yields empty. Any error also yields empty, which callers treat as
                // not linked.
                return DatabaseHelper.ExecuteScalar<string>(
                    $"SELECT TOP 1 ISNULL(workflow_code,'') FROM request_types WHERE category = N'{DatabaseHelper.SafeString(cat)}' AND {LiveRt} AND company_id = {App.CompanyId} ORDER BY Id")?.Trim() ?? "";
            }
            catch { return ""; }
        }
        // هل المسار موجود وغير محذوف فى الشركة الحالية.
        private static bool WorkflowLive(string wfCode)
        {
            try
            {
                // An error returns false, so Save skips the retarget prompt.
                return DatabaseHelper.ExecuteScalar<int>(
                    $"SELECT COUNT(*) FROM workflows WHERE code = N'{DatabaseHelper.SafeString(wfCode)}' AND company_id = {App.CompanyId} AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')") > 0;
            }
            catch { return false; }
        }

        // before (re)linking, detach this workflow from any type we're NOT now pointing at, so the
        // workflow↔type mapping stays 1:1 and a switch actually takes effect
        private void UnlinkWorkflow(string wfCode, string keepCat)
        {
            // Selects request types in any state that point at this workflow with a category other
            // than keepCat; with keepCat empty, as from Delete, every type with a non-empty
            // category is selected. Rows with a NULL category do not match the SQL <> test.
            try { var dt = DatabaseHelper.ExecuteQuery($"SELECT code FROM request_types WHERE workflow_code = N'{S(wfCode)}' AND category <> N'{S(keepCat)}' AND company_id = {App.CompanyId}");
                // Each matched type gets an empty workflow_code and is reported to sync by its
                // code; rows without a code are skipped.
                foreach (DataRow r in dt.Rows) { string rc = r["code"]?.ToString() ?? ""; if (rc.Length == 0) continue; DatabaseHelper.ExecuteNonQuery($"UPDATE request_types SET workflow_code = N'', modified_date = GETDATE() WHERE code = N'{S(rc)}' AND company_id = {App.CompanyId}"); if (_syncService != null) { var rec = new { code = rc, workflow_code = "" }; _syncService.TrackUpdate("request_types", 0, rec, rec); } } }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        // point the category's request type at this workflow (create a minimal one if none exists)
        private void LinkRequestType(string cat, string wfCode, string nameAr, string nameEn)
        {
            try
            {
                // A non-empty result is the request type to retarget; empty means the category has
                // none yet.
                string rt = WorkflowEngine.GetDefaultRequestType(cat); // live type for the category
                if (rt.Length > 0)
                {
                    DatabaseHelper.ExecuteNonQuery($"UPDATE {"request_types"} SET workflow_code = N'{S(wfCode)}', modified_date = GETDATE() WHERE code = N'{S(rt)}' AND company_id = {App.CompanyId}");
                    if (_syncService != null) { var rec = new { code = rt, workflow_code = wfCode }; _syncService.TrackUpdate("request_types", 0, rec, rec); }
                }
                else // no request type for this category yet — create one
                {
                    // A created type for Leave gets on_approve_action "Leave" and every other
                    // category "None"; it is created active, with the workflow's names.
                    string oa = cat == "Leave" ? "Leave" : "None";
                    string code = DatabaseHelper.GenerateSequentialCode("request_types", "code", "RT-", 3,
                        $@"INSERT INTO {"request_types"} (code, name_ar, name_en, category, workflow_code, on_approve_action, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{S(nameAr)}', N'{S(nameEn)}', N'{S(cat)}', N'{S(wfCode)}', N'{oa}', 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')",
                        0, $"company_id={App.CompanyId}");
                    // The new type's Id is read back by code so the sync insert carries the real
                    // row Id.
                    if (_syncService != null) { int id = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM {"request_types"} WHERE code = N'{S(code)}' AND company_id = {App.CompanyId}"); var rec = new { code, name_ar = nameAr, name_en = nameEn, category = cat, workflow_code = wfCode, on_approve_action = oa, is_active = true }; _syncService.TrackInsert("request_types", id, rec); }
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // escape a value for direct SQL literals (our queries hand-build SQL; single-quotes are
        // the main injection vector and appear in real names).
        private static string S(string v) => DatabaseHelper.SafeString(v ?? "");

        private void BtnHelp_Click(object s, RoutedEventArgs e) => msgs.Show(_language == 0
            ? "عرّف مسار الموافقة وخطواته بالترتيب؛ كل خطوة يوافق عليها الموافِق المحدد. اختر من «يُستعمل لـ» نوع الطلب الذى يستعمل هذا المسار (الإجازة، كشف الإضافى، النقل، ...) ثم احفظ. المسار غير المربوط بنوع طلب لا يعمل، ولكل نوع مسار واحد. ولا بد من تفعيل سير الموافقات للنوع من «الإعدادات الإقليمية»."
            : "Define the approval path and its ordered steps; each step is approved by the selected approver. In «Used for», choose the request type that uses this workflow (leave, overtime batch, transfer, ...) and save. A workflow not linked to a request type never runs, and each type has one workflow. The workflow must also be enabled for that type in Regional Settings.");
        /// <summary>
        /// Only hides the page; its loaded state stays as it is.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the main desktop window the page is closed through it; otherwise it is
            // detached from whatever content host holds it.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows a message both as a toast and in the status bar; the indicator turns green for
        /// success and red for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is ignored so the status bar is still updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Only the main grid, the two cards and the page title change colour; other elements keep
        /// their own style.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            mainGrid.Background = isDarkMode ? TB("#0F172A") : TB("#F1F5F9");
            cardForm.Background = isDarkMode ? TB("#1E293B") : Brushes.White;
            headerCard.Background = isDarkMode ? TB("#1E293B") : Brushes.White;
            txtPageTitle.Foreground = isDarkMode ? TB("#F1F5F9") : TB("#1E293B");
        }
        /// <summary>
        /// Builds a new brush from a hex colour string on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets flow direction and every caption for the chosen language; it runs once from the
        /// constructor, so a later language change does not relabel an open page.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "مسارات الموافقات (Workflows)"; txtPageSubtitle.Text = "تعريف مسار الموافقة وخطواته لكل نوع طلب";
                lblListTitle.Text = "المسارات المحفوظة"; colCode.Header = "الكود"; colName.Header = "اسم المسار";
                lblNameAr.Text = "اسم المسار (عربي) *"; lblNameEn.Text = "اسم المسار (إنجليزي)"; chkActive.Content = "نشط";
                lblUsedFor.Text = "يُستعمل لـ";
                lblStepsTitle.Text = "خطوات الموافقة (بالترتيب):"; btnAddStep.Content = "➕ خطوة"; btnDelStep.Content = "🗑 حذف الخطوة";
                colStepName.Header = "اسم الخطوة"; colStepRole.Header = "الموافِق"; colStepExtra.Header = "موافقون آخرون"; colAllowReject.Header = "يسمح بالرفض"; colAllowReturn.Header = "يسمح بالإرجاع";
                colStepRoutes.Header = "تنطبق على"; colStepProjects.Header = "تخصّ (مشروع/وظيفة/درجة/موظف)"; colOptional.Header = "اختيارية"; colReliever.Header = "البديل"; colSla.Header = "المهلة (ساعة)"; colEscalate.Header = "التصعيد إلى (رقم وظيفي)";
                btnTemplates.Content = "📋 مسارات جاهزة"; btnSave.Content = "💾 حفظ"; btnNew.Content = "➕ جديد"; btnDelete.Content = "🗑 حذف المسار";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Approval Workflows"; txtPageSubtitle.Text = "Define the approval path and steps for each request type";
                lblListTitle.Text = "Saved Workflows"; colCode.Header = "Code"; colName.Header = "Workflow Name";
                lblNameAr.Text = "Name (Ar) *"; lblNameEn.Text = "Name (En)"; chkActive.Content = "Active";
                lblUsedFor.Text = "Used for";
                lblStepsTitle.Text = "Approval steps (in order):"; btnAddStep.Content = "➕ Step"; btnDelStep.Content = "🗑 Remove Step";
                colStepName.Header = "Step Name"; colStepRole.Header = "Approver"; colStepExtra.Header = "Other approvers"; colAllowReject.Header = "Reject"; colAllowReturn.Header = "Return";
                colStepRoutes.Header = "Applies to"; colStepProjects.Header = "Only for (project/title/grade/employee)"; colOptional.Header = "Optional"; colReliever.Header = "Reliever"; colSla.Header = "Time limit (h)"; colEscalate.Header = "Escalate to (EE No)";
                btnTemplates.Content = "📋 Ready workflows"; btnSave.Content = "💾 Save"; btnNew.Content = "➕ New"; btnDelete.Content = "🗑 Delete";
                txtStatus.Text = "Ready";
            }
        }
    }
}
