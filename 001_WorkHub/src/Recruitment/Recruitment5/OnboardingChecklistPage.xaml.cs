/*
 * Edits one onboarding record for a candidate. The constructor checks screen permission, fills the
 * combo boxes, then either loads an existing record with its checklist rows or creates a new code
 * and a default task list. Tasks are held in the in-memory _tasks list. RenderTasks rebuilds the
 * visible rows from that list and stores each row's index in its checkbox and delete button Tag,
 * and UpdateProgress recomputes the percentage and can switch the status to Completed.
 * SaveOnboardingAsync writes the header row, deletes and reinserts every checklist row, notifies
 * owners of newly assigned tasks, and, when the status is Completed with an offer selected,
 * creates an employee from the candidate. Company-wide settings (the default tasks and the IT
 * owner) are read and written through GridColumnLayout company keys, and writes are mirrored to
 * SyncService when one exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;  
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment5
{
    public partial class OnboardingChecklistPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once from App.Language; 0 selects the Arabic texts throughout the page and any
        /// other value selects English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Starts from App.IsDarkMode and is overwritten by ApplyTheme; the attachments windows
        /// receive the current value.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws. Every use is
        /// null-conditional or checked against null, so sync tracking is simply skipped in that
        /// case.
        /// </summary>
        private readonly SyncService _syncService;
        // تهيئة الموظف الجديد — بروشور الشركة، مسؤول تقنية المعلومات، القائمة الافتراضية للشركة
        internal const string DefaultTasksKey = "onboarding_default_tasks"; // قائمة المهام الافتراضية للشركة (سطر لكل مهمة)
        /// <summary>
        /// The stored value is an employee code, compared directly with the Code selected in
        /// cmbNewAssigned by BtnItTasks_Click.
        /// </summary>
        internal const string ItOwnerKey     = "onboarding_it_owner";      // مسؤول تقنية المعلومات (كود الموظف)
        internal const string BrochureKind   = "CompanyBrochure";          // ملف واحد للشركة كلها — يُعرض في كل تهيئة
        /// <summary>
        /// Fixed record code paired with BrochureKind, so every onboarding opens the same
        /// attachment set instead of one per onboarding code.
        /// </summary>
        internal const string BrochureCode   = "company";
        // مهام تجهيز تقنية المعلومات — تُنسب لمسؤول تقنية المعلومات المحفوظ
        internal static readonly string[] ItTasksAr = new[]
        {
            "إنشاء البريد الإلكتروني للشركة",
            "إنشاء حسابات الأنظمة (WorkHub والأنظمة الداخلية)",
            "تسليم جهاز الحاسوب وملحقاته",
            "تسليم الهاتف وشريحة الاتصال",
            "إصدار بطاقة الدخول",
            "منح صلاحيات الشبكة والمجلدات المشتركة",
            "تسليم بروشور الشركة"
        };
        /// <summary>
        /// Mirrors ItTasksAr entry for entry. BtnItTasks_Click picks one list by language, so tasks
        /// already in the list are detected only when they are in the same language.
        /// </summary>
        internal static readonly string[] ItTasksEn = new[]
        {
            "Create company email",
            "Create system accounts (WorkHub and internal systems)",
            "Hand over laptop and accessories",
            "Hand over phone and SIM card",
            "Issue access card",
            "Grant network and shared-folder access",
            "Hand over company brochure"
        };

        /// <summary>
        /// An empty code puts the page in new-record mode, because the main constructor then calls
        /// InitNew.
        /// </summary>
        public OnboardingChecklistPage() : this("") { }
        /// <summary>
        /// Empty means the record is not saved yet. After the first insert, SaveOnboardingAsync
        /// sets it to the code, so later saves run UPDATE and attachments become available.
        /// </summary>
        private string _editingCode = "";
        /// <summary>
        /// Working copy of the checklist. List order is display order and save order, and each
        /// row's index is stored in its controls' Tag, so every change to the list must be followed
        /// by RenderTasks.
        /// </summary>
        private List<ChecklistTask> _tasks = new List<ChecklistTask>();

        public OnboardingChecklistPage(string onboardCode)
        {
            // InitializeComponent must run first, because everything below reaches the XAML
            // controls by name.
            InitializeComponent();
            _language    = App.Language;
            _isDarkMode  = App.IsDarkMode;
            // A null code is treated as empty, which selects new-record mode and the
            // add-permission check just below.
            _editingCode = onboardCode ?? "";

            // صلاحية الشاشة
            if (!(string.IsNullOrEmpty(_editingCode) ? PermissionGate.CanAdd("recruitment") : PermissionGate.CanEdit("recruitment")))
            { PermissionGate.DenyAndClose(this, null); return; }
            // The permission check above uses add rights for a new record and edit rights for an
            // existing code. On denial the constructor returns before combos or data are loaded.
            // Button-level rules are applied on Loaded, once the visual tree exists.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");
            // Any exception while creating the sync service is swallowed and leaves _syncService
            // null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Order matters here. ApplyLanguage sets default titles that InitNew or LoadExisting
            // replace. LoadCombos must run before LoadExisting, because LoadExisting selects
            // candidate, status and offer by code in lists that must already be filled.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadCombos();

            // A non-empty code loads that record. LoadExisting falls back to InitNew itself when
            // the code is not found or loading fails.
            if (!string.IsNullOrEmpty(_editingCode)) LoadExisting(_editingCode);
            else InitNew();
        }

        // ============================================
        #region Load / Init
        // ============================================

        private void LoadCombos()
        {
            int cid = App.CompanyId;
            // Arabic is language 0. Option names and name-column fallbacks below depend on this
            // flag.
            bool isAr = _language == 0;

            // ── حالة التهيئة
            cmbStatus.DisplayMemberPath = "Name";
            // Each combo shows Name and exposes Code as SelectedValue, so the rest of the page
            // reads and sets selections by code string.
            cmbStatus.SelectedValuePath = "Code";
            cmbStatus.ItemsSource = new[]
            {
                new LookupOption { Code = "Pending",    Name = isAr ? "قيد الانتظار" : "Pending"     },
                new LookupOption { Code = "InProgress", Name = isAr ? "جارية"        : "In Progress"},
                new LookupOption { Code = "Completed",  Name = isAr ? "مكتملة"       : "Completed"  },
                new LookupOption { Code = "Cancelled",  Name = isAr ? "ملغاة"        : "Cancelled"  },
            };
            // New records start as Pending, the first option.
            cmbStatus.SelectedIndex = 0;

            // ── المرشحون
            try
            {
                // SQL name expression that uses the name in the current language and falls back to
                // the other language's name when it is NULL.
                string nc = isAr ? "ISNULL(c.full_name_ar, c.full_name_en)" : "ISNULL(c.full_name_en, c.full_name_ar)";
                // Lists only candidates whose code appears as candidate_id on at least one job
                // offer, whatever that offer's status, ordered by display name.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT c.candidate_code, {nc} AS cname
                    FROM   candidates c
                    WHERE    c.candidate_code IN (
                               SELECT o.candidate_id
                               FROM   job_offers o
                               
                           )
                    ORDER  BY {nc}");

                // The leading entry has an empty Code. SaveOnboardingAsync treats that empty value
                // as "no candidate selected" and refuses to save.
                var candList = new List<object> { new LookupOption { Code = "", Name = isAr ? "— المرشح —" : "— Candidate —" } };
                foreach (DataRow r in dt.Rows)
                    candList.Add(new { Code = r["candidate_code"]?.ToString() ?? "", Name = $"{r["candidate_code"]} — {r["cname"]}" });

                cmbEmployee.DisplayMemberPath = "Name";
                cmbEmployee.SelectedValuePath = "Code";
                cmbEmployee.ItemsSource = candList;
                cmbEmployee.SelectedIndex = 0;
            }
            catch
            {
                // On query failure only a placeholder with an empty code remains, so saving stops
                // at the candidate check.
                cmbEmployee.ItemsSource = new[] { new LookupOption { Code = "", Name = "—" } };
                cmbEmployee.SelectedIndex = 0;
            }

            // ── الموظفون للمسؤول عن المهمة
            try
            {
                // Same language fallback for employee names, without a table alias.
                string nc = isAr ? "ISNULL(full_name_ar, full_name_en)" : "ISNULL(full_name_en, full_name_ar)";
                // Active filter: is_active is converted to lowercase text and a NULL counts as
                // '1', so NULL, 1 and true all pass. Inactive employees cannot be picked as task
                // owners.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT emp_code, {nc} AS ename " +
                    $"FROM   employees " +
                    $"WHERE    (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')) " +
                    $"ORDER  BY {nc}");

                // The "—" entry has an empty Code. Tasks added while it is selected get an empty
                // assigned_to and produce no notification.
                var empList = new List<object> { new LookupOption { Code = "", Name = "—" } };
                foreach (DataRow r in dt.Rows)
                    empList.Add(new { Code = r["emp_code"]?.ToString() ?? "", Name = r["ename"]?.ToString() ?? "" });

                cmbNewAssigned.DisplayMemberPath = "Name";
                cmbNewAssigned.SelectedValuePath = "Code";
                cmbNewAssigned.ItemsSource = empList;
                cmbNewAssigned.SelectedIndex = 0;
            }
            catch
            {
                // On failure the owner combo holds only the empty placeholder, so new tasks go
                // unassigned.
                cmbNewAssigned.ItemsSource = new[] { new LookupOption { Code = "", Name = "—" } };
                cmbNewAssigned.SelectedIndex = 0;
            }

            // ── العروض
            try
            {
                // Display expression: offer code, a dash, and the candidate's name from a
                // correlated TOP 1 subquery, with both parts defaulted to empty text when NULL.
                string nc = isAr
                    ? "ISNULL(o.offer_code,'') + N' — ' + ISNULL((SELECT TOP 1 ISNULL(c.full_name_ar,c.full_name_en) FROM candidates c WHERE c.candidate_code=o.candidate_id " +
                      " ),N'')"
                    : "ISNULL(o.offer_code,'') + ' — ' "+
                      " + ISNULL((SELECT TOP 1 ISNULL(c.full_name_en,c.full_name_ar) FROM candidates c WHERE c.candidate_code=o.candidate_id" +
                      " ),'')";

                // Only Accepted offers, newest offer_date first.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT o.offer_code, {nc} AS display_name " +
                    $"FROM   job_offers o " +
                    $"WHERE   o.status = 'Accepted' " +
                    $"ORDER  BY o.offer_date DESC");

                // The leading "None" entry has an empty Code. SaveOnboardingAsync turns that into
                // a SQL NULL offer_id and skips the employee transfer.
                var offList = new List<object> { new LookupOption { Code = "", Name = isAr ? "— بدون —" : "— None —" } };
                // When display_name is NULL, the offer code itself is shown.
                foreach (DataRow r in dt.Rows)
                    offList.Add(new { Code = r["offer_code"]?.ToString() ?? "", Name = r["display_name"]?.ToString() ?? r["offer_code"]?.ToString() ?? "" });

                cmbOffer.DisplayMemberPath = "Name";
                cmbOffer.SelectedValuePath = "Code";
                cmbOffer.ItemsSource = offList;
                cmbOffer.SelectedIndex = 0;
            }
            catch
            {
                cmbOffer.ItemsSource = new[] { new LookupOption { Code = "", Name = "—" } };
                cmbOffer.SelectedIndex = 0;
            }

            // Defaults for a new record: start today and due 30 days later. LoadExisting
            // overwrites both from the stored row.
            dpStartDate.SelectedDate = DateTime.Today;
            dpDueDate.SelectedDate   = DateTime.Today.AddDays(30);
        }

        // جلب العرض الوظيفي المقبول للمرشح المحدد
        private void cmbOffer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until the page is loaded, so the selections made by LoadCombos and
            // LoadExisting during construction pass through untouched.
            if (!IsLoaded) return;
            // The offer is derived from the candidate combo. When no candidate is chosen, the
            // offer is reset to the None entry.
            string selectedCandidateCode = cmbEmployee.SelectedValue as string ?? "";
            if (string.IsNullOrEmpty(selectedCandidateCode))
            {
                cmbOffer.SelectedIndex = 0; return;
            }
            try
            {
                int cid = App.CompanyId;
                // Single quotes are doubled so the code stays inside the N'...' literal.
                string safeCand = selectedCandidateCode.Replace("'", "''");
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT offer_code FROM job_offers " +
                    $"WHERE  candidate_id = N'{safeCand}' " +
                    $"  AND  status       = 'Accepted' " +
                    $"ORDER  BY offer_date DESC");
                // Row 0 is the newest accepted offer because of the descending sort. The user's
                // pick is replaced by that offer, or by None when the candidate has none. Setting
                // a value equal to the current one raises no further selection change, so the
                // handler settles.
                if (dt.Rows.Count > 0)
                    cmbOffer.SelectedValue = dt.Rows[0]["offer_code"]?.ToString() ?? "";
                else
                    cmbOffer.SelectedIndex = 0;
            }
            catch { cmbOffer.SelectedIndex = 0; }
        }

        /// <summary>
        /// Appends to _tasks without clearing it. Callers that reuse the page clear the list first,
        /// as SaveOnboardingAsync does for Save &amp; New.
        /// </summary>
        private void InitNew()
        {
            txtCode.Text = GenerateCode();
            txtPageTitle.Text = _language == 0 ? "تهيئة جديدة" : "New Onboarding";
            AddDefaultTasks();
        }

        // حفظ المهام الحالية كقائمة التهيئة الافتراضية للشركة
        private void BtnSaveDefaultTasks_Click(object sender, RoutedEventArgs e)
        {
            // The default list is shared by the whole company, so edit rights are required even on
            // a new record.
            bool isAr = _language == 0;
            // تعديل القائمة الافتراضية على مستوى الشركة يتطلب صلاحية التعديل
            if (!PermissionGate.CanEdit("recruitment"))
            { msgs.Show(isAr ? "لا تملك صلاحية التعديل." : "You do not have edit permission."); return; }
            // Names are trimmed, blanks are dropped, and exact duplicates are removed. For example
            // " Sign contract", "Sign contract" and "" become one entry. Assignees and due dates
            // are not stored, only names.
            var names = _tasks.Select(x => (x.task_name ?? "").Trim()).Where(x => x.Length > 0).Distinct().ToList();
            if (names.Count == 0) { msgs.Show(isAr ? "أضف المهام أولاً." : "Add the tasks first."); return; }
            // Nothing is saved unless the confirmation returns true.
            if (!msk_ask.Show(isAr
                ? $"حفظ هذه المهام ({names.Count}) كقائمة التهيئة الافتراضية للشركة؟ ستظهر تلقائياً في كل تهيئة جديدة على كل الأجهزة."
                : $"Save these {names.Count} tasks as the company's default onboarding list? They will appear in every new onboarding on all devices.")) return;
            // Stored as one newline-joined string, which AddDefaultTasks splits back into lines.
            // On failure the returned error text is shown instead of the success message.
            if (GridColumnLayout.SetCompany(DefaultTasksKey, string.Join("\n", names), _syncService, out var err))
                msgs.Show(isAr ? "✓ حُفظت قائمة الشركة الافتراضية" : "✓ Company default list saved");
            else msgs.Show(err);
        }

        // مهام تجهيز تقنية المعلومات: لمرة واحدة في القائمة، مُسندة لمسؤول تقنية المعلومات.
        // المسؤول المختار يُحفظ للشركة بعد التأكيد — يكفي تعيينه مرة.
        private void BtnItTasks_Click(object sender, RoutedEventArgs e)
        {
            bool isAr = _language == 0;
            // Taken from the owner combo of the add-task panel. The placeholder yields an empty
            // string.
            string assignee = cmbNewAssigned.SelectedValue as string ?? "";
            string savedOwner = (GridColumnLayout.GetCompany(ItOwnerKey) ?? "").Trim();
            // With no explicit choice, the saved company IT owner is used, and that may also be
            // empty. A choice different from the saved owner is offered for saving only to users
            // with edit rights, and the save result is ignored. The chosen employee is assigned to
            // these tasks either way.
            if (assignee.Length == 0)
                assignee = savedOwner; // الافتراضي = المسؤول التقني المحفوظ
            else if (assignee != savedOwner && PermissionGate.CanEdit("recruitment")
                && msk_ask.Show(isAr ? "حفظ الموظف المختار كمسؤول تقنية المعلومات الافتراضي للشركة؟" : "Save the selected employee as the company's default IT owner?"))
                GridColumnLayout.SetCompany(ItOwnerKey, assignee, _syncService, out _);
            // Existing names are trimmed and compared case-insensitively. Any IT task already in
            // the list is skipped, so a second press adds nothing and reports that the tasks are
            // already present.
            var existing = new HashSet<string>(_tasks.Select(t => (t.task_name ?? "").Trim()), StringComparer.OrdinalIgnoreCase);
            string[] set = isAr ? ItTasksAr : ItTasksEn;
            int added = 0;
            foreach (var name in set)
            {
                if (existing.Contains(name)) continue;
                // Each IT task is due on the onboarding start date, which may be null.
                _tasks.Add(new ChecklistTask { task_name = name, assigned_to = assignee, due_date = dpStartDate.SelectedDate, is_completed = false });
                added++;
            }
            // The list is redrawn so the new rows get index Tags. UpdateProgress also runs inside
            // RenderTasks, so the next call repeats that work.
            RenderTasks();
            UpdateProgress();
            // When the owner is still empty, the message tells the user to pick one in the Task
            // panel and press again, which then offers to save it for the company.
            if (added == 0)
                UpdateStatus(isAr ? "مهام تقنية المعلومات موجودة بالفعل" : "IT tasks are already in the list", true);
            else
                UpdateStatus(isAr ? $"أُضيفت {added} مهام لتقنية المعلومات" + (assignee.Length == 0 ? " — اختر المسؤول من لوحة «مهمة» ثم أعد الضغط ليُحفظ للشركة" : "")
                                  : $"{added} IT tasks added" + (assignee.Length == 0 ? " — pick the owner in the «Task» panel and press again to save it for the company" : ""), true);
        }

        // ملف الشركة الواحد (بروشور): غير مرتبط بتهيئة بعينها
        private void BtnBrochure_Click(object sender, RoutedEventArgs e)
        {
            bool isAr = _language == 0;
            // Uses the fixed BrochureKind/BrochureCode pair, so the file is independent of the
            // current onboarding and works even before it is saved.
            AttachmentsWindow.ShowFor(this, BrochureKind, BrochureCode,
                isAr ? "بروشور الشركة" : "Company brochure", _language, _isDarkMode, "recruitment", null);
        }

        // مرفقات التهيئة: نافذة المرفقات بالمفتاح Onboarding
        private void BtnOnbAttach_Click(object sender, RoutedEventArgs e)
        {
            bool isAr = _language == 0;
            // Onboarding attachments are keyed by the saved onboarding code, so an unsaved record
            // cannot take attachments.
            if (string.IsNullOrEmpty(_editingCode))
            { msgs.Show(isAr ? "احفظ التهيئة أولاً، ثم أرفق الملفات." : "Save the onboarding first, then attach files."); return; }
            AttachmentsWindow.ShowFor(this, "Onboarding", _editingCode,
                (isAr ? "تهيئة " : "Onboarding ") + _editingCode, _language, _isDarkMode, "recruitment", null);
        }

        // إشعار كل مسؤول بالمهام غير المكتملة المُسندة إليه حديثاً (جديدة أو تغيّر مسؤولها) — إشعار واحد بملخّص
        private void NotifyAssignees(string onboardCode, Dictionary<string, string> before)
        {
            string empName = (cmbEmployee.SelectedItem as LookupOption)?.Name ?? "";
            // Selects tasks that are incomplete, have an owner, and are either new by name or had
            // a different owner before (compared case-insensitively). For example, with before =
            // {"Sign contract": "E1"}, moving that task to E2 notifies E2, while a task still on
            // E1 notifies no one. Grouping by the trimmed owner code sends one summary per person.
            var groups = _tasks.Where(t => !t.is_completed && !string.IsNullOrWhiteSpace(t.assigned_to)
                    && (!(before.TryGetValue(t.task_name ?? "", out var old)) || !string.Equals(old, t.assigned_to, StringComparison.OrdinalIgnoreCase)))
                .GroupBy(t => t.assigned_to.Trim());
            foreach (var g in groups)
            {
                var names = g.Select(t => "• " + t.task_name).ToList();
                // The candidate label is left out when it is empty or the "—" placeholder. Each
                // task appears on its own bulleted line.
                string msg = "تهيئة " + onboardCode + (empName.Length > 0 && empName != "—" ? " — " + empName : "") + ":\n" + string.Join("\n", names);
                // The body is cut to its first 480 characters, so long lists lose their last
                // lines.
                if (msg.Length > 480) msg = msg.Substring(0, 480);
                // The title carries the task count, and the notification is linked to the
                // Onboarding record by its unescaped code.
                WorkflowEngine.InsertNotification(g.Key, $"مهام تهيئة موظف جديد ({names.Count})", msg, "Onboarding", onboardCode);
            }
        }

        private void AddDefaultTasks()
        {
            bool isAr = _language == 0;

            // مهام الشركة المحفوظة (سطر لكل مهمة) — تُستعمل كقائمة افتراضية للتهيئة
            var saved = (GridColumnLayout.GetCompany(DefaultTasksKey) ?? "")
                .Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
            if (saved.Count > 0)
            {
                foreach (var t in saved) _tasks.Add(new ChecklistTask { task_name = t, is_completed = false });
                RenderTasks();
                return;
            }

            // Built-in fallback, used only when the company list is empty. The language decides
            // which ten names are added.
            var defaults = isAr
                ? new[] { "إعداد حساب البريد الإلكتروني", "تجهيز مكان العمل والمكتب", "إصدار بطاقة الهوية", "توقيع العقد", "تسليم جهاز الكمبيوتر", "جلسة تعريفية بالشركة", "تعريف بالفريق والأقسام", "تسليم سياسات الشركة", "إعداد الحساب البنكي", "التسجيل في التأمين الصحي" }
                : new[] { "Setup email account", "Prepare workspace & desk", "Issue ID card", "Sign contract", "Deliver laptop/computer", "Company orientation session", "Team & dept introduction", "Hand over company policies", "Setup bank account", "Health insurance enrollment" };

            foreach (var t in defaults)
                _tasks.Add(new ChecklistTask { task_name = t, is_completed = false });

            RenderTasks();
        }

        private void LoadExisting(string code)
        {
            try
            {
                int cid = App.CompanyId;
                // Quotes are doubled once here, and the same escaped value is reused in both
                // queries below.
                string safe = code.Replace("'", "''");
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT * FROM onboarding WHERE onboard_code = N'{safe}'  ");

                // An unknown code switches to new-record mode. _editingCode is cleared so the next
                // save inserts instead of updating.
                if (dt.Rows.Count == 0) { _editingCode = ""; InitNew(); return; }
                var row = dt.Rows[0];
                // The onboarding's emp_id holds the candidate code, which is reused below to check
                // whether the candidate is already hired.
                string emp_id = row["emp_id"]?.ToString() ?? "";
                txtCode.Text = row["onboard_code"]?.ToString() ?? "";
                // Selection is by code, so it takes effect only if the candidate is in the list
                // built by LoadCombos.
                cmbEmployee.SelectedValue = row["emp_id"]?.ToString() ?? "";
                cmbStatus.SelectedValue = row["status"]?.ToString() ?? "Pending";
                cmbOffer.SelectedValue = row["offer_id"]?.ToString() ?? "";
                // NULL dates leave the pickers empty instead of keeping the defaults set in
                // LoadCombos.
                dpStartDate.SelectedDate = row["start_date"] != DBNull.Value ? Convert.ToDateTime(row["start_date"]) : null;
                dpDueDate.SelectedDate = row["due_date"] != DBNull.Value ? Convert.ToDateTime(row["due_date"]) : null;
                txtNotes.Text = row["notes"]?.ToString() ?? "";

                // Checklist rows of this onboarding ordered by id, with a NULL is_completed read
                // as 0.
                var items = DatabaseHelper.ExecuteQuery($@"
                    SELECT cl.id, cl.task_name, cl.assigned_to, cl.due_date,
                           ISNULL(cl.is_completed, 0) AS is_completed
                    FROM   onboarding_checklist cl
                    WHERE  cl.onboard_id  = N'{safe}'
                      
                    ORDER  BY cl.id");

                // Cleared so the rows loaded from the database replace anything InitNew may have
                // added.
                _tasks.Clear();
                foreach (DataRow r in items.Rows)
                    _tasks.Add(new ChecklistTask
                    {
                        id = Convert.ToInt32(r["id"]),
                        task_name = r["task_name"]?.ToString() ?? "",
                        assigned_to = r["assigned_to"]?.ToString() ?? "",
                        due_date = r["due_date"] != DBNull.Value ? Convert.ToDateTime(r["due_date"]) : (DateTime?)null,
                        is_completed = Convert.ToBoolean(r["is_completed"])
                    });

                // Rendering assigns index Tags and recomputes progress from the loaded completion
                // flags.
                RenderTasks();
                // Counts candidates with this code whose status is Hired.
                var dt2 = DatabaseHelper.ExecuteQuery($"SELECT COUNT(*) " +
                   $"FROM candidates " +
                   $"WHERE status   IN ('Hired') " +
                   $"AND candidate_code ='{emp_id.Replace("'", "''")}'");
                int ss = dt2.Rows.Count > 0 ? Convert.ToInt32(dt2.Rows[0][0]) : 0;
                // When the candidate is already Hired, the element named Saves is collapsed.
                if (ss > 0)
                {
                    this.Saves.Visibility = Visibility.Collapsed;
                }

                // The title switches to edit mode only after everything above succeeded.
                txtPageTitle.Text = _language == 0 ? "تعديل التهيئة" : "Edit Onboarding";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); InitNew(); }
        }

        /// <summary>
        /// Builds the next number from the largest ONB code. For example, MAX "ONB00041" gives
        /// suffix "00041", which parses to 41, so the result is "ONB00042". With no rows or a
        /// non-numeric suffix, it returns "ONB00001". If the query throws, "ONB" plus a yyMMddHHmm
        /// timestamp is used.
        /// </summary>
        private string GenerateCode()
        {
            try
            {
                _ = App.CompanyId;
                const string prefix = "ONB"; // عند تغيير الـ prefix النمط يتغيّر تلقائياً
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT MAX(onboard_code) FROM onboarding WHERE onboard_code LIKE N'{prefix}%' ");
                if (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value &&
                    int.TryParse(dt.Rows[0][0].ToString()[prefix.Length..], out int n))
                    return $"{prefix}{n + 1:D5}";
                return $"{prefix}00001";
            }
            catch { return "ONB" + DateTime.Now.ToString("yyMMddHHmm"); }
        }

        /// <summary>
        /// Same scheme with the "EMP-" prefix. For example "EMP-00009" leads to "EMP-00010". The
        /// exception fallback is "EMP" plus a yyMMddHHmm timestamp.
        /// </summary>
        private string GenerateEmpCode(int cid)
        {
            try
            {
                const string prefix = "EMP-";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT MAX(emp_code) FROM employees WHERE emp_code LIKE N'{prefix}%'  "
                    );
                if (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value &&
                    int.TryParse(dt.Rows[0][0].ToString()[prefix.Length..], out int n))
                    return $"{prefix}{n + 1:D5}";
                return $"{prefix}00001";
            }
            catch { return "EMP" + DateTime.Now.ToString("yyMMddHHmm"); }
        }

        #endregion

        // ============================================
        #region Tasks render
        // ============================================

        private void RenderTasks()
        {
            // Every call rebuilds all rows from _tasks, so indexes stored in Tag always match the
            // current list positions.
            spTasks.Children.Clear();

            for (int i = 0; i < _tasks.Count; i++)
            {
                var task = _tasks[i];
                // Even-indexed rows get a tinted background to separate the stripes.
                bool isEven = i % 2 == 0;

                var border = new Border
                {
                    Background = isEven ? ToBrush("#FAFAFA") : Brushes.Transparent,
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(4, 5, 4, 5),
                    Margin = new Thickness(0, 1, 0, 1)
                };

                var grid = new Grid();
                // Five columns: checkbox, task name filling the remaining width, owner, due date,
                // and the delete button.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(85) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });

                // ✅ Checkbox
                var chk = new CheckBox
                {
                    IsChecked = task.is_completed,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Tag = i
                };
                // Checked and Unchecked share one handler, which finds the task through the index
                // in Tag.
                chk.Checked += Chk_Changed;
                chk.Unchecked += Chk_Changed;
                // The row's checkbox is stored on the task object, so the task can reach its
                // current control.
                task.chk = chk;
                Grid.SetColumn(chk, 0);
                grid.Children.Add(chk);

                // ✅ اسم المهمة
                var txtName = new TextBlock
                {
                    Text = task.task_name,
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = task.is_completed ? ToBrush("#94A3B8") : ToBrush("#1E293B"),
                    VerticalAlignment = VerticalAlignment.Center,
                    TextDecorations = task.is_completed ? TextDecorations.Strikethrough : null
                };
                // Completed tasks are drawn muted and struck through. Chk_Changed only updates the
                // flag and progress, so the strike-through appears on the next RenderTasks.
                Grid.SetColumn(txtName, 1);
                grid.Children.Add(txtName);

                // ✅ مسند لـ
                var txtAssigned = new TextBlock
                {
                    Text = task.assigned_to,
                    FontSize = 11,
                    Foreground = ToBrush("#64748B"),
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Shows the raw owner code stored on the task, not the employee's name.
                Grid.SetColumn(txtAssigned, 2);
                grid.Children.Add(txtAssigned);

                // ✅ التاريخ
                var txtDue = new TextBlock
                {
                    Text = task.due_date?.ToString("MM-dd") ?? "",
                    FontSize = 11,
                    Foreground = ToBrush("#64748B"),
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Due dates are shown as month and day only, and missing dates as empty text.
                Grid.SetColumn(txtDue, 3);
                grid.Children.Add(txtDue);

                // ✅ زر حذف
                var btnDel = new Button
                {
                    Content = "🗑️",
                    FontSize = 11,
                    Background = Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Tag = i,
                    Width = 28,
                    Height = 28
                };
                // The delete button carries the same row index in Tag as the checkbox.
                btnDel.Click += BtnDeleteTask_Click;
                Grid.SetColumn(btnDel, 4);
                grid.Children.Add(btnDel);

                border.Child = grid;
                spTasks.Children.Add(border);
            }
            // Progress is recomputed after every rebuild, so adding or removing tasks updates the
            // bar and the counts.
            UpdateProgress();
        }

        private void Chk_Changed(object sender, RoutedEventArgs e)
        {
            // The bounds check drops events from controls whose index no longer exists in _tasks.
            if (sender is CheckBox chk && chk.Tag is int idx && idx < _tasks.Count)
            {
                _tasks[idx].is_completed = chk.IsChecked == true;
                UpdateProgress();
            }
        }

        private void UpdateProgress()
        {
            int total = _tasks.Count;
            int done = _tasks.Count(t => t.is_completed);
            // Integer percentage, truncated. For example, 2 of 3 done gives 66.67, shown as 66%.
            // An empty list gives 0 instead of dividing by zero.
            int pct = total > 0 ? (int)((double)done / total * 100) : 0;

            txtProgressPct.Text = $"{pct}%";
            txtTaskCount.Text = $"{done}/{total}";
            // The bar is 300 units wide at 100%, so 66% gives 198.
            progressBar.Width = pct / 100.0 * 300;
            // Three colour bands: 80% and above, 40% to 79%, and below 40%.
            progressBar.Background = pct >= 80
                ? ToBrush("#22C55E")
                : pct >= 40 ? ToBrush("#F59E0B") : ToBrush("#0EA5E9");

            // ✅ تغيير الحالة تلقائياً
            if (pct == 100 && (cmbStatus.SelectedValue as string) != "Completed")
            {
                // Reaching 100% only moves the status to Completed and never moves it back. A
                // later save with an offer selected then runs the employee transfer.
                cmbStatus.SelectedValue = "Completed";
                UpdateStatus(_language == 0
                    ? "🎉 تم إكمال جميع المهام!" : "🎉 All tasks completed!", true);
            }
        }
        #endregion

        // ============================================
        #region Add/Delete task
        // ============================================

        private void BtnAddTask_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the add-task panel open or closed, and moves focus to the name box.
            addTaskPanel.Visibility = addTaskPanel.Visibility == Visibility.Visible
                ? Visibility.Collapsed : Visibility.Visible;
            txtNewTask.Focus();
        }

        private void BtnConfirmTask_Click(object sender, RoutedEventArgs e)
        {
            // An empty or whitespace-only name is ignored, and the panel stays open.
            string name = txtNewTask.Text.Trim();
            if (string.IsNullOrEmpty(name)) return;

            // The owner is the selected employee code, or empty for the placeholder. The due date
            // may be null.
            _tasks.Add(new ChecklistTask
            {
                task_name = name,
                assigned_to = cmbNewAssigned.SelectedValue as string ?? "",
                due_date = dpNewTaskDue.SelectedDate,
                is_completed = false
            });

            // The panel inputs are reset after adding so the next task starts blank.
            txtNewTask.Text = "";
            cmbNewAssigned.SelectedIndex = 0;
            dpNewTaskDue.SelectedDate = null;
            addTaskPanel.Visibility = Visibility.Collapsed;
            RenderTasks();
        }

        private void BtnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            // Uses the index stored in Tag, checked against the current count.
            if (sender is Button btn && btn.Tag is int idx && idx < _tasks.Count)
            {
                if (MessageBox.Show(
                    _language == 0 ? "حذف هذه المهمة؟" : "Delete this task?",
                    "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Removal shifts later tasks up by one, so RenderTasks must reassign every
                    // index.
                    _tasks.RemoveAt(idx);
                    RenderTasks();
                }
            }
        }

        #endregion

        // ============================================
        #region Save
        // ============================================

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
            => await SaveOnboardingAsync(false);

        /// <summary>
        /// Both buttons share one save path. The flag decides whether the page resets for a new
        /// record or closes afterwards.
        /// </summary>
        private async void BtnSaveNew_Click(object sender, RoutedEventArgs e)
            => await SaveOnboardingAsync(true);

        /// <summary>
        /// Steps run in order: validation, subscription check, header insert or update, snapshot of
        /// old tasks, delete tracking, rewrite of the checklist, notifications, and the optional
        /// transfer to employees. Any exception stops at that step and is shown in the status bar,
        /// and writes already done stay in place.
        /// </summary>
        private async Task SaveOnboardingAsync(bool addNew)
        {
            try
            {
                // The code comes from the text box. On an existing record, the UPDATE below
                // matches on _editingCode instead.
                string code = txtCode.Text.Trim();
                string empId = cmbEmployee.SelectedValue as string ?? "";
                // The candidate is the only required field.
                if (string.IsNullOrEmpty(empId))
                {
                    UpdateStatus(_language == 0 ? "اختر مرشحاً" : "Select candidate", false);
                    return;
                }
                int cid = App.CompanyId;
                string safe = code.Replace("'", "''");
                string empSafe = empId.Replace("'", "''");
                string status = cmbStatus.SelectedValue as string ?? "Pending";
                string offerId = cmbOffer?.SelectedValue as string ?? "";
                // Dates become quoted yyyy-MM-dd SQL literals, or the bare word NULL when no date
                // is selected.
                string sd = dpStartDate.SelectedDate is DateTime d1 ? $"'{d1:yyyy-MM-dd}'" : "NULL";
                string dd = dpDueDate.SelectedDate is DateTime d2 ? $"'{d2:yyyy-MM-dd}'" : "NULL";
                // Notes are trimmed and quote-doubled for the N'...' literal.
                string notes = txtNotes.Text.Trim().Replace("'", "''");

                // ── نسبة الإنجاز
                int pct = _tasks.Count > 0
                    ? (int)((double)_tasks.Count(t => t.is_completed) / _tasks.Count * 100)
                    : 0;

                // An empty offer becomes SQL NULL, and any other value becomes a quoted Unicode
                // literal.
                string offerIdSql = !string.IsNullOrEmpty(offerId)
                    ? "N'" + offerId.Replace("'", "''") + "'"
                    : "NULL";

                // Completing with an offer may create a new employee, so the subscription limit is
                // checked first. Candidates already linked to an employee skip the check, because
                // no new row would be added.
                if (status == "Completed" && !string.IsNullOrEmpty(offerId))
                {
                    // تخطي فحص الاشتراك إن كان المرشح مُحوَّلاً لموظف فعلاً
                    int already = 0;
                    try
                    {
                        var chk = DatabaseHelper.ExecuteQuery(
                            $"SELECT COUNT(*) FROM employees WHERE candidate_code = N'{empSafe}'  ");
                        // If this lookup fails, already stays 0 and the limit check still runs.
                        already = chk.Rows.Count > 0 ? Convert.ToInt32(chk.Rows[0][0]) : 0;
                    }
                    catch { }

                    if (already == 0)
                    {
                        // ✅ فحص حد الاشتراك قبل النقل
                        var (canAdd, currentCount, maxAllowed) = SubscriptionHelper.CanAddEmployee(cid);
                        // When the limit is reached, the method returns before any write, so the
                        // onboarding itself is not saved either.
                        if (!canAdd)
                        {
                            msgs.Show(_language == 0
                                ? $"تم الوصول للحد الأقصى ({currentCount}/{maxAllowed} موظف). يرجى ترقية الاشتراك لإضافة موظف جديد."
                                : $"Maximum employees reached ({currentCount}/{maxAllowed}). Please upgrade your plan to add a new employee.");
                            return; // ← لا يكمل الحفظ مطلقاً
                        }
                    }
                }


                // ── 2. حفظ التهيئة
                bool isEditAll = !string.IsNullOrEmpty(_editingCode);
                // Snapshot for sync tracking. The dates pass through CleanStr, so "NULL" becomes
                // "" and quoted literals lose their quotes.
                var onboardData = new
                {
                    onboard_code = safe,
                    emp_id = empSafe,
                    offer_id = offerId ?? "",
                    status,
                    start_date = CleanStr(sd),
                    due_date = CleanStr(dd),
                    completion_pct = pct,
                    notes
                };
                // An existing record is updated by the code it was loaded or first saved with.
                if (isEditAll)
                {
                    string oc = _editingCode.Replace("'", "''");
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE onboarding SET
                            emp_id         = N'{empSafe}',
                            offer_id       = {offerIdSql},
                            status         = N'{status}',
                            start_date     = {sd},
                            due_date       = {dd},
                            completion_pct = {pct},
                            notes          = N'{notes}',
                            Iding          = {App.UserCode},
                            pc_nm          = N'{Environment.MachineName}'
                        WHERE onboard_code = N'{oc}'  ");
                    // Tracked with id 0 and the same object as both the old and the new value.
                    _syncService?.TrackUpdate("onboarding", 0, onboardData, onboardData);
                }
                else
                {
                    // A new header also stores company_id from App.CompanyId.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO onboarding
                            (onboard_code, emp_id, offer_id, status, start_date, due_date,
                             completion_pct, notes, company_id, Iding, pc_nm)
                        VALUES
                            (N'{safe}', N'{empSafe}', {offerIdSql}, N'{status}', {sd}, {dd},
                             {pct}, N'{notes}', {cid}, {App.UserCode}, N'{Environment.MachineName}')");
                    // From here on the page is in edit mode, so a repeated save updates instead of
                    // inserting again.
                    _editingCode = code;
                    if (_syncService != null)
                    {
                        // The id sent to sync is the largest Id in the table, read right after the
                        // insert.
                        int insertId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM onboarding");
                        _syncService.TrackInsert("onboarding", insertId, onboardData);
                    }
                }

                // المهام السابقة ومسؤول كل منها — لإشعار المسؤولين بالمهام الجديدة فقط
                var _oldTasks = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Maps each old task name to its old owner before the rows are deleted.
                // NotifyAssignees uses it so owners are not notified again about tasks they
                // already had. Duplicate names keep the last row, and a read failure leaves the
                // map empty, which makes every assigned task count as new.
                try
                {
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT task_name, ISNULL(assigned_to,'') AS a FROM onboarding_checklist WHERE onboard_id = N'{safe}'").Rows)
                        _oldTasks[r["task_name"]?.ToString() ?? ""] = r["a"]?.ToString() ?? "";
                }
                catch { }

                // تسجيل حذف المهام التي أُزيلت من القائمة في المزامنة قبل إعادة بنائها
                if (_syncService != null)
                {
                    // Old rows whose name is not in the current list, compared case-insensitively,
                    // are reported to sync as deletions before the table rows disappear. The
                    // onboard_id in that payload is unescaped back to the real code.
                    var deb = new HashSet<string>(_tasks.Select(x => x.task_name ?? ""), StringComparer.OrdinalIgnoreCase);
                    foreach (DataRow ob in DatabaseHelper.ExecuteQuery($"SELECT task_name FROM onboarding_checklist WHERE onboard_id = N'{safe}'").Rows)
                    {
                        string tn = ob["task_name"]?.ToString() ?? "";
                        if (tn.Length > 0 && !deb.Contains(tn))
                            _syncService.TrackDelete("onboarding_checklist", 0, new { onboard_id = safe.Replace("''", "'"), task_name = tn });
                    }
                }

                // ── 3. حفظ المهام
                DatabaseHelper.ExecuteNonQuery(
                    $"DELETE FROM onboarding_checklist WHERE onboard_id = N'{safe}'  ");

                // The checklist is rewritten in full: all rows of this onboarding are deleted
                // above, then each task is inserted in list order. Tasks unchanged since loading
                // are also deleted and reinserted.
                foreach (var task in _tasks)
                {
                    string tn = task.task_name.Replace("'", "''");
                    string ta = task.assigned_to?.Replace("'", "''") ?? "";
                    // A task due date becomes a quoted date literal, or NULL.
                    string td = task.due_date is DateTime d ? $"'{d:yyyy-MM-dd}'" : "NULL";
                    int ic = task.is_completed ? 1 : 0;

                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO onboarding_checklist
                            (onboard_id, task_name, assigned_to, due_date,
                             is_completed, company_id, Iding, pc_nm)
                        VALUES
                            (N'{safe}', N'{tn}', N'{ta}', {td},
                             {ic}, {cid}, {App.UserCode}, N'{Environment.MachineName}')");
                    
                    if (_syncService != null)
                    {
                        int insertId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM onboarding_checklist");

                        // Each inserted task is tracked with id 0. Its payload carries the
                        // quote-escaped name and owner and the date cleaned by CleanStr.
                        _syncService.TrackInsert("onboarding_checklist", 0,
                            new { onboard_id = safe, task_name = tn, assigned_to = ta,
                                due_date = CleanStr(td), is_completed = ic == 1 });
                    }
                }

                // إشعار مسؤولي المهام (لا إشعار مكرر للمهام المُسندة مسبقاً لنفس المسؤول)
                try { NotifyAssignees(safe.Replace("''", "'"), _oldTasks); } catch { }

                // Notification errors just above are swallowed, so they cannot stop the save. The
                // transfer runs only after the header and tasks are stored, and reports its own
                // errors without undoing them.
                if (status == "Completed" && !string.IsNullOrEmpty(offerId))
                {
                    await TransferCandidateToEmployeeAsync(empSafe, offerId, cid);
                }
                // Success is shown even if the transfer reported a failure in its own message.
                UpdateStatus(_language == 0 ? "تم الحفظ ✓" : "Saved ✓", true);

                // Save & New clears the edit code and the task list before InitNew, because
                // InitNew appends defaults. The selections and notes are then reset. A plain save
                // closes the host instead.
                if (addNew)
                {
                    _editingCode = "";
                    _tasks.Clear();
                    InitNew();
                    cmbEmployee.SelectedIndex = 0;
                    cmbStatus.SelectedIndex = 0;
                    cmbOffer.SelectedIndex = 0;
                    txtNotes.Text = "";
                }
                else CloseParentWindow();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Reverses the quote doubling for sync payloads. For example "O''Neil" becomes "O'Neil",
        /// and null becomes "".
        /// </summary>
        private static string Unescape(string val) => (val ?? "").Replace("''", "'");

        /// <summary>
        /// Turns a SQL literal back into plain text. For example "N'abc'" gives "abc", and "NULL"
        /// or an empty value gives "". Every single quote is removed, including quotes inside the
        /// text.
        /// </summary>
        private static string CleanStr(string val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return "";
            return val.Replace("N'", "").Replace("'", "").Trim();
        }

        // ── تحويل المرشح إلى موظف ──
        private async Task TransferCandidateToEmployeeAsync(string safeCandCode, string offerCode, int cid)
        {
            try
            {
                // If an employee row already carries this candidate code, the candidate is only
                // marked Hired and the method returns without creating another employee.
                var exist = DatabaseHelper.ExecuteQuery(
                    $"SELECT COUNT(*) FROM employees WHERE candidate_code = N'{safeCandCode}'");
                if (exist.Rows.Count > 0 && Convert.ToInt32(exist.Rows[0][0]) > 0)
                {
                    DatabaseHelper.ExecuteNonQuery(
                        $"UPDATE candidates SET status = N'Hired', modified_date = GETDATE(), Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}' " +
                        $"WHERE candidate_code = N'{safeCandCode}'");
                    _syncService?.TrackUpdate("candidates", 0,
                            new { candidate_code = safeCandCode },
                            new { candidate_code = safeCandCode, status = "Hired" });
                    return;
                }

                // Reads the candidate profile. A missing candidate ends the transfer silently,
                // with no message.
                var cand = DatabaseHelper.ExecuteQuery($@"
                    SELECT candidate_code, full_name_ar, full_name_en,
                           email, phone, mobile, address,
                           gender, nationality, id_number, birth_date,
                           faculty, grad_year, qualification_id,
                           current_employer, current_title,
                           experience_years, expected_salary,
                           skills, certificates, experience, objective,
                           source, cv_path
                    FROM candidates
                    WHERE candidate_code = N'{safeCandCode}'");

                if (cand.Rows.Count == 0) return;
                var c = cand.Rows[0];

                // ── جلب data العرض الوظيفي ──
                string safeOff = offerCode.Replace("'", "''");
                // Offer terms for salary, department, contract and dates. An empty result leaves
                // the defaults set further down.
                var offDt = DatabaseHelper.ExecuteQuery(
                    $@"
                    SELECT job_title, department_id, total_package,
                           currency, contract_type, start_date, probation_months
                    FROM job_offers WHERE offer_code = N'{safeOff}'");

                // The new employee code is generated before the insert, from the largest existing
                // EMP- code.
                string empCode = GenerateEmpCode(cid);
                string safeEmp = empCode.Replace("'", "''");
                // Names are quote-escaped before splitting, so every name part below is already
                // safe to place inside N'...' literals.
                string safeNm = (c["full_name_ar"]?.ToString() ?? "").Replace("'", "''");
                string safeNme = (c["full_name_en"]?.ToString() ?? "").Replace("'", "''");

                // ── تقسيم الاسم الكامل ──
                string fnAr = "", snAr = "", tnAr = "", lnAr = "";
                string fnEn = "", snEn = "", tnEn = "", lnEn = "";

                // ── تقسيم الاسم (ذكي — يدعم الواسطة والمركب) ──
                // 1) حاول أولاً عبر EmployeeImportAI (يستخرج 4 مقاطع + ترجمة عند الحاجة)
                // 2) إن فشل استعمل SplitName المحلي
                if (!string.IsNullOrEmpty(safeNm) || !string.IsNullOrEmpty(safeNme))
                {
                    try
                    {
                        // The import service splits and, where needed, translates the names. A
                        // null result or an exception leaves the parts empty, and the local
                        // SplitName fallback runs for them.
                        var split = await Work_Hub.Services.EmployeeImportAI.SplitAndTranslateNameAsync(safeNm, safeNme);
                        if (split != null)
                        {
                            fnAr = split.FirstAr; snAr = split.SecondAr; tnAr = split.ThirdAr; lnAr = split.LastAr;
                            fnEn = split.FirstEn; snEn = split.SecondEn; tnEn = split.ThirdEn; lnEn = split.LastEn;

                            // 4 مقاطع؟ ادمج الرابع في الثالث
                            if (!string.IsNullOrEmpty(split.FourthAr))
                                tnAr = string.IsNullOrEmpty(tnAr) ? split.FourthAr : tnAr + " " + split.FourthAr;
                            // A fourth part is appended to the third. For example, third "Ali" and
                            // fourth "Hassan" become "Ali Hassan", so the four stored columns can
                            // hold it.
                            if (!string.IsNullOrEmpty(split.FourthEn))
                                tnEn = string.IsNullOrEmpty(tnEn) ? split.FourthEn : tnEn + " " + split.FourthEn;

                            // لو الاسم فارغ — استعمل القيمة المترجمة/المُركَّبة
                            if (string.IsNullOrEmpty(safeNm)) safeNm = split.FullNameAr?.Replace("'", "''") ?? "";
                            // A language missing on the candidate is filled from the service's
                            // full name in that language, quote-escaped the same way.
                            if (string.IsNullOrEmpty(safeNme)) safeNme = split.FullNameEn?.Replace("'", "''") ?? "";
                        }
                    }
                    catch { }
                }

                // The local split runs only for a language whose first name is still empty after
                // the service call.
                if (string.IsNullOrEmpty(fnAr) && !string.IsNullOrEmpty(safeNm))
                    SplitName(safeNm, out fnAr, out snAr, out tnAr, out lnAr);
                if (string.IsNullOrEmpty(fnEn) && !string.IsNullOrEmpty(safeNme))
                    SplitName(safeNme, out fnEn, out snEn, out tnEn, out lnEn);

                // استخراج بيانات المرشح
                string email = (c["email"]?.ToString() ?? "").Replace("'", "''");
                // Each contact and profile field is read as text and quote-doubled for its
                // literal, with NULL becoming "".
                string phone = (c["phone"]?.ToString() ?? "").Replace("'", "''");
                string mobile = (c["mobile"]?.ToString() ?? "").Replace("'", "''");
                string address = (c["address"]?.ToString() ?? "").Replace("'", "''");
                string gender = (c["gender"]?.ToString() ?? "").Replace("'", "''");
                string idNum = (c["id_number"]?.ToString() ?? "").Replace("'", "''");
                string employer = (c["current_employer"]?.ToString() ?? "").Replace("'", "''");
                string title = (c["current_title"]?.ToString() ?? "").Replace("'", "''");
                // Inserted unquoted as a number, or as NULL when empty.
                string qualId = c["qualification_id"]?.ToString() ?? "";
                if (string.IsNullOrEmpty(qualId)) qualId = "NULL";

                // ── تاريخ الميلاد ──
                string bdSql = "NULL";
                // The birth date is reparsed from its text form and becomes NULL when it is
                // missing or cannot be parsed.
                if (c["birth_date"] != DBNull.Value &&
                    DateTime.TryParse(c["birth_date"].ToString(), out var bd))
                    bdSql = $"'{bd:yyyy-MM-dd}'";

                // ── بيانات العرض الوظيفي ──
                string deptId = "NULL";
                // Defaults used without an offer row: no department, salary 0, currency QAR, hire
                // date from GETDATE(), and no probation end.
                string basicSal = "0";
                string curCode = "QAR";
                string contType = "";
                string startDate = "GETDATE()";
                string probEnd = "NULL";

                if (offDt.Rows.Count > 0)
                {
                    var off = offDt.Rows[0];
                    // The department id is inserted as a raw value, or NULL.
                    deptId = off["department_id"] != DBNull.Value
                        ? off["department_id"].ToString() : "NULL";
                    // The total package is written as basic_salary with two decimals.
                    basicSal = off["total_package"] != DBNull.Value
                        ? Convert.ToDouble(off["total_package"]).ToString("F2") : "0";
                    curCode = (off["currency"]?.ToString() ?? "QAR").Replace("'", "''");
                    contType = (off["contract_type"]?.ToString() ?? "").Replace("'", "''");
                    // Probation end is computed only when the offer has a start date. For example,
                    // a start date plus 3 probation months gives a date three months later. Zero
                    // or NULL months leave it NULL.
                    if (off["start_date"] != DBNull.Value)
                    {
                        var sd = Convert.ToDateTime(off["start_date"]);
                        startDate = $"'{sd:yyyy-MM-dd}'";
                        int probM = off["probation_months"] != DBNull.Value
                            ? Convert.ToInt32(off["probation_months"]) : 0;
                        if (probM > 0)
                            probEnd = $"'{sd.AddMonths(probM):yyyy-MM-dd}'";
                    }
                }

                // ── إنشاء الموظف ──
                DatabaseHelper.ExecuteNonQuery($@"
                    INSERT INTO employees (
                        emp_code, candidate_code,
                        first_name_ar, second_name_ar, third_name_ar, last_name_ar,
                        first_name_en, second_name_en, third_name_en, last_name_en,
                        full_name_ar, full_name_en,
                        gender, birth_date,
                        national_id,
                        email, phone, mobile, address,
                        dept_id, qualification_id,
                        basic_salary, currency_code, contract_type,
                        hire_date, probation_end_date,
                        emp_status, is_active, notes,
                        company_id, created_by, created_date, Iding, pc_nm
                    ) VALUES (
                        N'{safeEmp}', N'{safeCandCode}',
                        N'{fnAr}', N'{snAr}', N'{tnAr}', N'{lnAr}',
                        N'{fnEn}', N'{snEn}', N'{tnEn}', N'{lnEn}',
                        N'{safeNm}', N'{safeNme}',
                        N'{gender}', {bdSql},
                        N'{idNum}',
                        N'{email}', N'{phone}', N'{mobile}', N'{address}',
                        {deptId}, {qualId},
                        {basicSal}, N'{curCode}', N'{contType}',
                        {startDate}, {probEnd},
                        N'Active', 1,
                        N'تم النقل من المرشح — {txtCode.Text.Replace("'", "''")} | {title} @ {employer}',
                        {cid}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}'
                    )");

                // The sync payload carries unescaped values. A hire date of GETDATE() is replaced
                // by today's local date, since the SQL expression cannot be sent as data.
                if (_syncService != null)
                {
                    // The id reported to sync is the largest Id in employees, read right after the
                    // insert.
                    int insertId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM employees");
                    _syncService.TrackInsert("employees", insertId,
                        new
                        {
                            emp_code = Unescape(safeEmp), candidate_code = Unescape(safeCandCode),
                            first_name_ar = Unescape(fnAr), second_name_ar = Unescape(snAr), third_name_ar = Unescape(tnAr), last_name_ar = Unescape(lnAr),
                            first_name_en = Unescape(fnEn), second_name_en = Unescape(snEn), third_name_en = Unescape(tnEn), last_name_en = Unescape(lnEn),
                            full_name_ar = Unescape(safeNm), full_name_en = Unescape(safeNme),
                            gender = Unescape(gender), national_id = Unescape(idNum),
                            email = Unescape(email), phone = Unescape(phone), mobile = Unescape(mobile), address = Unescape(address),
                            hire_date = startDate == "GETDATE()" ? DateTime.Now.ToString("yyyy-MM-dd") : CleanStr(startDate), contract_type = Unescape(contType),
                            basic_salary = basicSal, currency_code = Unescape(curCode),
                            emp_status = "Active", is_active = true
                        });
                }

                // The candidate is marked Hired only after the employee insert succeeded. An
                // exception before this line leaves the status unchanged.
                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE candidates SET status = N'Hired', modified_date = GETDATE(), Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}' " +
                    $"WHERE candidate_code = N'{safeCandCode}'");
                _syncService?.TrackUpdate("candidates", 0,
        new { candidate_code = safeCandCode },
        new { candidate_code = safeCandCode, status = "Hired" });

                // The success message names the new employee in the UI language, falling back to
                // the other language when that name is empty.
                var txt = _language == 0
                    ? (string.IsNullOrEmpty(safeNm) ? safeNme : safeNm)
                    : (string.IsNullOrEmpty(safeNme) ? safeNm : safeNme);
                msgs.Show(_language == 0
                    ? $"🎉 تم تسجيل «{txt}» كموظف جديد (كود: {empCode})"
                    : $"🎉 «{txt}» registered as new employee (Code: {empCode})",
                    _language == 0 ? "تم التوظيف" : "Hired");
            }
            catch (Exception ex)
            {
                // Reached for any failure inside the transfer. The onboarding and its tasks are
                // already saved at this point, and the message says so.
                msgs.Show(_language == 0
                    ? $"تم حفظ التهيئة لكن فشل نقل المرشح للموظفين: {ex.Message}"
                    : $"Onboarding saved but failed to transfer to employees: {ex.Message}");
            }
        }

        // ── تقسيم الاسم إلى أول / ثاني / ثالث / أخير ──
        // ما زاد على 4 مقاطع يُدمج في الاسم الثالث
        private static void SplitName(string fullName,
            out string p1, out string p2, out string p3, out string pLast)
        {
            // All four outputs start empty, so every early return leaves the unused parts as "".
            p1 = p2 = p3 = pLast = "";
            if (string.IsNullOrEmpty(fullName)) return;

            // Splits on spaces and drops empty entries, so repeated spaces do not create empty
            // parts.
            var parts = fullName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int len = parts.Length;

            if (len == 0) return;
            // A single word becomes the first name only. Two words fill the first and last names,
            // and three words add the second name.
            if (len == 1) { p1 = parts[0]; return; }

            p1 = parts[0];
            pLast = parts[len - 1];

            if (len == 2) return; // الاسم واسم العائلة فقط، لا وسطى

            p2 = parts[1];
            if (len == 3) return; // الاسم + واسطة + عائلة، لا اسم ثالث

            // Four words fill all four parts. With more words, everything between the second and
            // the last word joins into the third part. For example "A B C D E" gives p3 = "C D".
            if (len == 4) { p3 = parts[2]; return; }

            // أكثر من 4 — ادمج الباقي في الاسم الثالث (وسطى مركبة)
            p3 = string.Join(" ", parts[2..(len - 1)]);
        }
        #endregion

        #region Window controls, Theme, Language
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window opens modally in the current language.
            var w = new Work_Hub.Windows.OnboardingHelpWindow(_language);
            // Failure to set the owner is ignored, so the dialog still opens without one.
            try { w.Owner = Window.GetWindow(this); } catch { }
            w.ShowDialog();
        }
        /// <summary>
        /// Minimize only collapses this control. The hosting window stays open.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e) => CloseParentWindow();

        private void CloseParentWindow()
        {
            // Closing is tried in order: a window stored in Tag, a desktop host closing its
            // current page, any other parent window, and finally detaching from a ContentControl.
            if (Tag is Window w) { w.Close(); return; }
            var parent = Window.GetWindow(this);
            if (parent is desktop e) e.CloseCurrentPage();
            else if (parent != null) parent.Close();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are swallowed, so the status text and indicator below are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator colour follows the ok flag, with one colour for success and another
            // for errors.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")!);
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Swaps the brush resources used by the XAML. Task rows built by RenderTasks use fixed
            // colours and do not follow this setting.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Parses a hex colour string into a new brush on each call.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)!);

        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            // Arabic switches the whole control to right-to-left layout, and any other language
            // uses left-to-right.
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = isAr ? "قائمة مهام التهيئة" : "Onboarding Checklist";
            txtPageSubtitle.Text = isAr ? "إدارة مهام تهيئة الموظف الجديد" : "Manage new employee onboarding tasks";
            lblSec1.Text = isAr ? "بيانات التهيئة" : "Onboarding Info";
            lblCode.Text = isAr ? "الكود" : "Code";
            lblEmployee.Text = isAr ? "المرشح" : "Candidate";
            lblStatus.Text = isAr ? "الحالة" : "Status";
            lblStartDate.Text = isAr ? "تاريخ البدء" : "Start Date";
            lblDueDate.Text = isAr ? "الموعد النهائي" : "Due Date";
            lblOffer.Text = isAr ? "العرض الوظيفي" : "Job Offer";
            lblProgressTitle.Text = isAr ? "نسبة الإنجاز" : "Completion";
            lblTasksLabel.Text = isAr ? "مهمة مكتملة" : "tasks done";
            lblSec2.Text = isAr ? "قائمة المهام" : "Checklist";
            txtAddTaskBtn.Text = isAr ? "مهمة" : "Task";
            txtSaveDefaultTasks.Text = isAr ? "💾 قائمة الشركة" : "💾 Company list";
            txtItTasks.Text = isAr ? "💻 مهام تقنية المعلومات" : "💻 IT tasks";
            btnItTasks.ToolTip = isAr ? "إضافة مهام تجهيز تقنية المعلومات (البريد، الحسابات، الجهاز، الهاتف، بطاقة الدخول، الصلاحيات، البروشور) مُسندة لمسؤول تقنية المعلومات" : "Add the IT provisioning tasks (email, accounts, laptop, phone, access card, permissions, brochure) assigned to the IT owner";
            txtBrochure.Text = isAr ? "📘 بروشور الشركة" : "📘 Company brochure";
            btnBrochure.ToolTip = isAr ? "ملف بروشور الشركة — واحد للشركة كلها، يُرفع مرة ويظهر فى كل تهيئة" : "The company brochure file — one for the whole company, uploaded once";
            txtOnbAttach.Text = isAr ? "📎 المرفقات" : "📎 Attachments";
            btnOnbAttach.ToolTip = isAr ? "مرفقات هذه التهيئة" : "Attachments of this onboarding";
            btnSaveDefaultTasks.ToolTip = isAr ? "حفظ المهام الحالية كقائمة التهيئة الافتراضية للشركة" : "Save the current tasks as the company default onboarding list";
            lblHdrTask.Text = isAr ? "المهمة" : "Task";
            lblHdrAssigned.Text = isAr ? "المسؤول" : "Assigned";
            lblHdrDue.Text = isAr ? "الموعد" : "Due";
            lblSec3.Text = isAr ? "ملاحظات" : "Notes";
            txtSaveBtn.Text = isAr ? "💾 حفظ" : "💾 Save";
            txtSaveNewBtn.Text = isAr ? "💾 حفظ وجديد" : "💾 Save & New";
            // The status text starts as "Ready" until UpdateStatus replaces it.
            txtStatus.Text = isAr ? "جاهز" : "Ready";
        }
        #endregion
    }
    }
