/*
 * Runs a bilingual screen for company policies with three tabs: the policies that apply to the
 * signed-in employee, an editor for company_policies rows, and an acknowledgement report for one
 * policy at a time. LoadData is the hub. It reloads active employees, acknowledgement records and
 * policy rows, then rebuilds the editor grid, the personal list and the report's policy picker,
 * and that picker drives BuildReport. The in-memory state is shared through _allRows, _emps and
 * _acks. _acks is keyed by policy code, employee code and version, so a policy saved under a new
 * version needs fresh acknowledgements. Saves, soft deletes and acknowledgements write straight to
 * the database, are passed to SyncService when one was created, and end with a call to LoadData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Microsoft.Win32;

namespace Work_Hub.Windows.Setting
{
    // ==========================================
    // Company Policies Page
    // Manages company policies & procedures, tracks employee
    // acknowledgement (read & agree). Policies live in company_policies,
    // proof of acknowledgement lives in policy_acknowledgements.
    // ==========================================

    public partial class CompanyPoliciesPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English. Every
        /// label and name fallback in the page branches on this value.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Fixed at construction. It chooses which permission module and screen key are checked,
        /// and it hides the manage and report tabs.
        /// </summary>
        private readonly bool _employeeMode;
        private readonly string _module;
        private readonly string _screenKey;
        /// <summary>
        /// Stays null when App.dbConns is empty or the constructor of SyncService throws. Every
        /// tracking call checks for null first, so the page still saves without tracking.
        /// </summary>
        private SyncService _syncService;

        /// <summary>
        /// Id of the row loaded into the editor form; 0 means Save inserts a new policy. _editCode
        /// holds that row's policy_code, which is the key the UPDATE and the sync data use.
        /// </summary>
        private int _editId = 0;
        private string _editCode = "";
        /// <summary>
        /// Original file name written to the file_name column. It comes from the last upload, or
        /// from the row loaded by FillForm, so saving again without a new upload keeps the stored
        /// name.
        /// </summary>
        private string _uploadedFileName = "";
        /// <summary>
        /// Employee code linked to the signed-in user. It stays empty when no link is found, and
        /// then acknowledging is refused and the pending label shows a warning.
        /// </summary>
        private string _myEmpCode = "";

        /// <summary>
        /// _allRows holds every non-deleted policy from the last LoadData, newest effective date
        /// first. _myRows is the subset shown to the current employee. _reportRows holds every
        /// targeted employee for the chosen policy, before the status filter is applied.
        /// </summary>
        private List<PolicyRow> _allRows = new List<PolicyRow>();
        private List<PolicyRow> _myRows = new List<PolicyRow>();
        private List<PolicyAckRow> _reportRows = new List<PolicyAckRow>();
        /// <summary>
        /// Active employees with display names already resolved for the current language. Targeting
        /// counts, target labels and the report all read this list.
        /// </summary>
        private List<PolEmp> _emps = new List<PolEmp>();
        /// <summary>
        /// Both stay 0 when the employee cannot be resolved. Then TargetsMe passes only policies
        /// whose department and job targets are both 0.
        /// </summary>
        private int _myDeptId = 0;
        private int _myJobId = 0;
        /// <summary>
        /// Stays false while the constructor fills combo boxes. BuildReport and LoadData return at
        /// once until it is set, so selection events raised during setup do no loading.
        /// </summary>
        private bool _ready = false;

        // acknowledgement state keyed by "policy_code|emp_code|version"
        private Dictionary<string, string> _acks = new Dictionary<string, string>();

        /// <summary>
        /// With employeeMode true the page checks module "organization" and screen
        /// "MyPoliciesForm"; otherwise it checks "settings" and "CompanyPoliciesForm".
        /// </summary>
        public CompanyPoliciesPage(bool employeeMode = false)
        {
            InitializeComponent();
            _employeeMode = employeeMode;
            _module = employeeMode ? "organization" : "settings";
            _screenKey = employeeMode ? "MyPoliciesForm" : "CompanyPoliciesForm";

            // When access is denied the constructor stops here. _ready stays false and nothing is
            // loaded.
            if (!PermissionGate.RequireAccess(this, _module, _screenKey, autoClose: true))
                return;

            // Button permissions are applied on Loaded rather than here, once the page's buttons
            // are in place.
            this.Loaded += (s, e) =>
            {
                PermissionGate.ApplyToButtons(this, _module, _screenKey);
            };

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // A failure to create the sync service is swallowed; _syncService simply stays null.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // Order matters. The policy types must be in cmbPolicyType before LoadData, because
            // TypeLabelOf reads its items. The current employee must be resolved before
            // BuildMyList filters by department and job.
            LoadPolicyTypes();
            ResolveCurrentEmployee();
            LoadLookups();

            // In employee mode only the "My Policies" tab is available for personal acknowledgement.
            if (_employeeMode)
            {
                tabManage.Visibility = Visibility.Collapsed;
                tabReport.Visibility = Visibility.Collapsed;
                tabs.SelectedItem = tabMy;
            }

            // _ready is set only after all combos are filled, so this LoadData is the first real
            // load.
            _ready = true;
            LoadData();
        }

        // ====================================================================
        // Lookups
        // ====================================================================

        private void LoadPolicyTypes()
        {
            // V is the code stored in company_policies.policy_type, and L is the label in the
            // current language. The first entry is the default selection for new policies.
            var items = new List<object>
            {
                new LookupOption { V = "HR_Policy",       L = _language == 0 ? "سياسة موارد بشرية" : "HR Policy" },
                new LookupOption { V = "Code_Of_Conduct", L = _language == 0 ? "ميثاق السلوك المهني" : "Code of Conduct" },
                new LookupOption { V = "Attendance",      L = _language == 0 ? "سياسة الحضور والانصراف" : "Attendance Policy" },
                new LookupOption { V = "Leave_Policy",    L = _language == 0 ? "سياسة الإجازات" : "Leave Policy" },
                new LookupOption { V = "Payroll_Policy",  L = _language == 0 ? "سياسة الرواتب والبدلات" : "Payroll Policy" },
                new LookupOption { V = "Safety",          L = _language == 0 ? "الصحة والسلامة المهنية" : "Health & Safety" },
                new LookupOption { V = "IT_Security",     L = _language == 0 ? "أمن المعلومات" : "IT & Information Security" },
                new LookupOption { V = "Anti_Harassment", L = _language == 0 ? "مكافحة التحرش والتمييز" : "Anti-Harassment" },
                new LookupOption { V = "Confidentiality", L = _language == 0 ? "السرية وحماية البيانات" : "Confidentiality & Data Protection" },
                new LookupOption { V = "Travel_Expense",  L = _language == 0 ? "سياسة السفر والمصروفات" : "Travel & Expense" },
                new LookupOption { V = "Disciplinary",    L = _language == 0 ? "الجزاءات واللائحة التأديبية" : "Disciplinary Policy" },
                new LookupOption { V = "Procedure",       L = _language == 0 ? "إجراء / دليل عمل" : "Procedure / Manual" },
                new LookupOption { V = "Other",           L = _language == 0 ? "أخرى" : "Other" }
            };

            cmbPolicyType.DisplayMemberPath = "L";
            cmbPolicyType.SelectedValuePath = "V";
            cmbPolicyType.ItemsSource = items;
            cmbPolicyType.SelectedIndex = 0;

            // BuildReport reads these values: "YES" keeps acknowledged rows, "NO" keeps the rest,
            // and anything else shows everyone.
            var repFilter = new List<object>
            {
                new LookupOption { V = "ALL", L = _language == 0 ? "الكل" : "All" },
                new LookupOption { V = "YES", L = _language == 0 ? "أقرّوا فقط" : "Acknowledged only" },
                new LookupOption { V = "NO",  L = _language == 0 ? "لم يقرّوا فقط" : "Not acknowledged only" }
            };
            cmbReportFilter.DisplayMemberPath = "L";
            cmbReportFilter.SelectedValuePath = "V";
            cmbReportFilter.ItemsSource = repFilter;
            cmbReportFilter.SelectedIndex = 0;
        }

        /// <summary>
        /// Finds the label by reading the V and L properties of each combo item by reflection. A
        /// stored code with no matching item, such as "Legacy", is returned unchanged; the code is
        /// also returned when the matched label is null.
        /// </summary>
        private string TypeLabelOf(string v)
        {
            foreach (var it in cmbPolicyType.Items)
            {
                if (it == null) continue;
                var dyn = it;
                var val = dyn.GetType().GetProperty("V")?.GetValue(dyn) as string;
                if (val == v) return dyn.GetType().GetProperty("L")?.GetValue(dyn) as string ?? v;
            }
            return v;
        }

        /// <summary>
        /// Each combo starts with a V="0" entry meaning all. Save parses that value to 0, and
        /// TargetsEmp treats 0 as matching everyone. Both queries share one try block, so if the
        /// department query fails the job title combo is not filled either.
        /// </summary>
        private void LoadLookups()
        {
            try
            {
                var depts = new List<object>
                {
                    new LookupOption { V = "0", L = _language == 0 ? "— كل الأقسام —" : "— All Departments —" }
                };
                // is_deleted is converted to lowercase text so that both a bit 1 and the text
                // 'true' are excluded. A null is treated as '0', meaning not deleted.
                var dtDept = DatabaseHelper.ExecuteQuery(@"
                    SELECT code, ISNULL(aname,'') AS aname, ISNULL(ename,'') AS ename
                    FROM departments
                    WHERE ISNULL(is_active,1)=1
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    ORDER BY code");
                foreach (DataRow r in dtDept.Rows)
                {
                    string a = r["aname"]?.ToString() ?? "";
                    string e = r["ename"]?.ToString() ?? "";
                    // In Arabic mode the Arabic name is used unless it is empty, then the English
                    // one; English mode uses the reverse order. A null code falls back to "0".
                    depts.Add(new LookupOption { V = r["code"]?.ToString() ?? "0", L = _language == 0 ? (a != "" ? a : e) : (e != "" ? e : a) });
                }
                cmbDept.DisplayMemberPath = "L";
                cmbDept.SelectedValuePath = "V";
                cmbDept.ItemsSource = depts;
                cmbDept.SelectedIndex = 0;

                var jobs = new List<object>
                {
                    new LookupOption { V = "0", L = _language == 0 ? "— كل المسميات —" : "— All Job Titles —" }
                };
                var dtJob = DatabaseHelper.ExecuteQuery(@"
                    SELECT code, ISNULL(aname,'') AS aname, ISNULL(ename,'') AS ename
                    FROM job_titles
                    WHERE ISNULL(is_active,1)=1
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    ORDER BY code");
                foreach (DataRow r in dtJob.Rows)
                {
                    string a = r["aname"]?.ToString() ?? "";
                    string e = r["ename"]?.ToString() ?? "";
                    jobs.Add(new LookupOption { V = r["code"]?.ToString() ?? "0", L = _language == 0 ? (a != "" ? a : e) : (e != "" ? e : a) });
                }
                cmbJobTitle.DisplayMemberPath = "L";
                cmbJobTitle.SelectedValuePath = "V";
                cmbJobTitle.ItemsSource = jobs;
                cmbJobTitle.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>Resolve the logged-in employee's dept / job title for "My Policies".</summary>
        private void ResolveCurrentEmployee()
        {
            // Maps App.UserCode to an employee through the pass table, then reads that employee's
            // department and job title. Any exception is swallowed and leaves the defaults: an
            // empty code and ids of 0.
            try
            {
                _myEmpCode = DatabaseHelper.ExecuteScalar<string>(
                    $"SELECT TOP 1 emp_code FROM pass WHERE code = N'{App.UserCode}'") ?? "";

                if (!string.IsNullOrWhiteSpace(_myEmpCode))
                {
                    // Single quotes are doubled so that a quote inside the code does not end the
                    // N'...' literal in the query text.
                    string em = _myEmpCode.Replace("'", "''");
                    var dt = DatabaseHelper.ExecuteQuery($@"
                        SELECT ISNULL(dept_id,0) AS dept_id, ISNULL(job_title_id,0) AS job_title_id
                        FROM employees WHERE emp_code = N'{em}'");
                    if (dt.Rows.Count > 0)
                    {
                        _myDeptId = Convert.ToInt32(dt.Rows[0]["dept_id"]);
                        _myJobId = Convert.ToInt32(dt.Rows[0]["job_title_id"]);
                    }
                }
            }
            catch { }
        }

        private void LoadEmployees()
        {
            // The list is cleared before the query, so a failed load leaves it empty rather than
            // holding stale entries.
            _emps.Clear();
            try
            {
                // The LEFT JOINs keep employees who have no department or job title. Their names
                // come back empty through ISNULL, and their ids come back as 0.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT e.emp_code,
                           ISNULL(e.full_name_ar,'') AS na, ISNULL(e.full_name_en,'') AS ne,
                           ISNULL(e.dept_id,0) AS dept_id, ISNULL(e.job_title_id,0) AS job_id,
                           ISNULL(d.aname,'') AS da, ISNULL(d.ename,'') AS de,
                           ISNULL(j.aname,'') AS ja, ISNULL(j.ename,'') AS je
                    FROM employees e
                    LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN job_titles  j ON j.code = e.job_title_id
                    WHERE ISNULL(e.is_active,1)=1
                    ORDER BY e.emp_code");
                foreach (DataRow row in dt.Rows)
                {
                    string na = row["na"]?.ToString() ?? "";
                    string ne = row["ne"]?.ToString() ?? "";
                    string da = row["da"]?.ToString() ?? "";
                    string de = row["de"]?.ToString() ?? "";
                    string ja = row["ja"]?.ToString() ?? "";
                    string je = row["je"]?.ToString() ?? "";

                    _emps.Add(new PolEmp
                    {
                        emp_code = row["emp_code"]?.ToString() ?? "",
                        name = _language == 0 ? (na != "" ? na : ne) : (ne != "" ? ne : na),
                        dept_id = Convert.ToInt32(row["dept_id"]),
                        job_id = Convert.ToInt32(row["job_id"]),
                        dept_name = _language == 0 ? (da != "" ? da : de) : (de != "" ? de : da),
                        job_name = _language == 0 ? (ja != "" ? ja : je) : (je != "" ? je : ja)
                    });
                }
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>Loads ack state keyed by "policy_code|emp_code|version".</summary>
        private void LoadAcks()
        {
            // If two non-deleted rows share the same key, the one read last sets the date. A row
            // with a null ack_date still adds its key with an empty date, so it counts as
            // acknowledged.
            _acks.Clear();
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT ISNULL(policy_code,'') AS policy_code, ISNULL(emp_code,'') AS emp_code,
                           ISNULL(version,'') AS version, ack_date
                    FROM policy_acknowledgements
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                foreach (DataRow r in dt.Rows)
                {
                    // The key is built from the raw column values in the same "code|emp|version"
                    // form that every lookup in this page uses.
                    string key = $"{r["policy_code"]}|{r["emp_code"]}|{r["version"]}";
                    string date = r["ack_date"] != DBNull.Value
                        ? Convert.ToDateTime(r["ack_date"]).ToString("yyyy-MM-dd HH:mm") : "";
                    _acks[key] = date;
                }
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// 0 on either target is a wildcard, and both the department and the job must pass. For
        /// example, a policy with department 3 and job 0 matches every employee in department 3 and
        /// no one in department 4.
        /// </summary>
        private bool TargetsEmp(PolicyRow p, PolEmp e)
        {
            bool deptOk = p.target_dept_id == 0 || p.target_dept_id == e.dept_id;
            bool jobOk = p.target_job_title_id == 0 || p.target_job_title_id == e.job_id;
            return deptOk && jobOk;
        }

        /// <summary>
        /// Same rule as TargetsEmp, applied to the current user's resolved ids. A user with
        /// department 0 fails any policy aimed at a specific department.
        /// </summary>
        private bool TargetsMe(PolicyRow p)
        {
            bool deptOk = p.target_dept_id == 0 || p.target_dept_id == _myDeptId;
            bool jobOk = p.target_job_title_id == 0 || p.target_job_title_id == _myJobId;
            return deptOk && jobOk;
        }

        // ====================================================================
        // Data
        // ====================================================================

        private void LoadData()
        {
            // Returns until the constructor has set _ready. Employees and acknowledgements are
            // reloaded first because the counts and target labels built below read them.
            if (!_ready) return;
            try
            {
                LoadEmployees();
                LoadAcks();
                _allRows.Clear();
                // The grids are detached before _allRows is refilled, so they never show a
                // half-rebuilt list.
                dgPolicies.ItemsSource = null;
                dgMy.ItemsSource = null;

                // Deleted rows are excluded with the same is_deleted test used for the lookups.
                // Missing targets come back as 0, meaning everyone, and a missing requires_ack or
                // is_active comes back as 1.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT Id, policy_code,
                           ISNULL(title_ar,'') AS title_ar, ISNULL(title_en,'') AS title_en,
                           ISNULL(policy_type,'') AS policy_type, ISNULL(version,'') AS version,
                           effective_date, expiry_date,
                           ISNULL(target_dept_id,0) AS target_dept_id,
                           ISNULL(target_job_title_id,0) AS target_job_title_id,
                           ISNULL(summary_ar,'') AS summary_ar, ISNULL(summary_en,'') AS summary_en,
                           ISNULL(file_path,'') AS file_path, ISNULL(file_name,'') AS file_name,
                           ISNULL(requires_ack,1) AS requires_ack, ISNULL(is_active,1) AS is_active
                    FROM company_policies
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    ORDER BY effective_date DESC, Id DESC");

                foreach (DataRow r in dt.Rows)
                {
                    string ar = r["title_ar"]?.ToString() ?? "";
                    string en = r["title_en"]?.ToString() ?? "";
                    string sAr = r["summary_ar"]?.ToString() ?? "";
                    string sEn = r["summary_en"]?.ToString() ?? "";

                    var row = new PolicyRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        policy_code = r["policy_code"]?.ToString() ?? "",
                        title_ar = ar,
                        title_en = en,
                        policy_type = r["policy_type"]?.ToString() ?? "",
                        version = r["version"]?.ToString() ?? "",
                        effective_date = r["effective_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["effective_date"]),
                        expiry_date = r["expiry_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["expiry_date"]),
                        target_dept_id = Convert.ToInt32(r["target_dept_id"]),
                        target_job_title_id = Convert.ToInt32(r["target_job_title_id"]),
                        summary_ar = sAr,
                        summary_en = sEn,
                        file_path = r["file_path"]?.ToString() ?? "",
                        file_name = r["file_name"]?.ToString() ?? "",
                        requires_ack = Convert.ToBoolean(r["requires_ack"]),
                        is_active = Convert.ToBoolean(r["is_active"])
                    };
                    // Title and Summary follow the language fallback: the current language first,
                    // then the other language when it is empty.
                    row.Title = _language == 0 ? (ar != "" ? ar : en) : (en != "" ? en : ar);
                    row.Summary = _language == 0 ? (sAr != "" ? sAr : sEn) : (sEn != "" ? sEn : sAr);
                    row.TypeLabel = TypeLabelOf(row.policy_type);
                    row.TargetLabel = BuildTargetLabel(row);

                    // Only acknowledgements of the policy's current version count. For example, 12
                    // targeted employees with 5 matching keys give "5 / 12"; after the version
                    // changes from 1.0 to 2.0 the same data gives "0 / 12".
                    int applicable = _emps.Count(e => TargetsEmp(row, e));
                    int acked = _emps.Count(e => TargetsEmp(row, e) && _acks.ContainsKey($"{row.policy_code}|{e.emp_code}|{row.version}"));
                    row.AckSummary = $"{acked} / {applicable}";

                    _allRows.Add(row);
                }
                // The three views are rebuilt from the new rows. BuildReportPolicyList also
                // refreshes the report through the picker's selection change.
                ApplyFilter();
                BuildMyList();
                BuildReportPolicyList();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سياسة" : $"Loaded {_allRows.Count} policies", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// A department or job name is taken from the first loaded employee who has that id. A
        /// target with no active employees therefore shows its numeric id. When both targets are 0
        /// the label reads all employees.
        /// </summary>
        private string BuildTargetLabel(PolicyRow p)
        {
            string dept = p.target_dept_id == 0
                ? (_language == 0 ? "كل الأقسام" : "All departments")
                : (_emps.FirstOrDefault(e => e.dept_id == p.target_dept_id)?.dept_name ?? p.target_dept_id.ToString());
            string job = p.target_job_title_id == 0
                ? (_language == 0 ? "كل المسميات" : "All job titles")
                : (_emps.FirstOrDefault(e => e.job_id == p.target_job_title_id)?.job_name ?? p.target_job_title_id.ToString());
            bool all = p.target_dept_id == 0 && p.target_job_title_id == 0;
            return all ? (_language == 0 ? "كل الموظفين" : "All employees") : $"{dept} / {job}";
        }

        private void ApplyFilter()
        {
            // The search is case-insensitive and matches a substring in either title, the code or
            // the type label. txtSearch is null-checked, and an empty search shows every row.
            string s = txtSearch?.Text?.Trim().ToLower() ?? "";
            var list = string.IsNullOrEmpty(s) ? _allRows : _allRows.Where(r =>
                r.title_ar.ToLower().Contains(s) || r.title_en.ToLower().Contains(s) ||
                r.policy_code.ToLower().Contains(s) || r.TypeLabel.ToLower().Contains(s)).ToList();
            // The grid gets a new list, so the ItemsSource it holds is never _allRows itself.
            dgPolicies.ItemsSource = list.ToList();
            txtTotalCount.Text = list.Count.ToString();
        }

        private void BuildMyList()
        {
            // The policy is included only if it is active, already effective, not past its expiry
            // and targeted at the current user. A policy that expires today still shows; one that
            // becomes effective tomorrow does not.
            _myRows.Clear();
            var today = DateTime.Today;
            foreach (var p in _allRows)
            {
                if (!p.is_active) continue;
                if (p.effective_date.HasValue && p.effective_date.Value.Date > today) continue;
                if (p.expiry_date.HasValue && p.expiry_date.Value.Date < today) continue;
                if (!TargetsMe(p)) continue;

                var row = p;
                // The key uses _myEmpCode. When that is empty no acknowledgement can match, so
                // every policy that requires acknowledgement shows as awaiting.
                string key = $"{p.policy_code}|{_myEmpCode}|{p.version}";
                bool acked = _acks.ContainsKey(key);
                row.IsAcknowledged = acked;
                // A policy that does not require acknowledgement always shows the reading-only
                // label, whatever acknowledgements exist. Otherwise the label includes the stored
                // date when the user has acknowledged.
                row.AckLabel = !p.requires_ack
                    ? (_language == 0 ? "للاطلاع فقط" : "For reading only")
                    : (acked
                        ? (_language == 0 ? "✅ أقررت — " + _acks[key] : "✅ Acknowledged — " + _acks[key])
                        : (_language == 0 ? "⚠️ في انتظار إقرارك" : "⚠️ Awaiting your acknowledgement"));
                _myRows.Add(row);
            }

            dgMy.ItemsSource = _myRows.ToList();
            // Only policies that require acknowledgement and are not yet acknowledged count as
            // pending.
            int pending = _myRows.Count(r => r.requires_ack && !r.IsAcknowledged);
            lblMyPending.Text = pending == 0
                ? (_language == 0 ? "✅ لا توجد سياسات في انتظار إقرارك" : "✅ Nothing awaiting your acknowledgement")
                : (_language == 0 ? $"⚠️ {pending} سياسة في انتظار إقرارك" : $"⚠️ {pending} policy(ies) awaiting acknowledgement");
            // This replaces the pending text set just above, because without a linked employee the
            // count has no meaning.
            if (string.IsNullOrWhiteSpace(_myEmpCode))
                lblMyPending.Text = _language == 0 ? "⚠️ المستخدم الحالي غير مرتبط بملف موظف" : "⚠️ Current user is not linked to an employee record";
        }

        private void DgMy_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // The acknowledge and open buttons are enabled only here, when the selection changes.
            // BtnMyAck_Click therefore checks its conditions again.
            var sel = dgMy.SelectedItem as PolicyRow;
            if (sel == null) { txtMySummary.Text = ""; return; }
            txtMySummary.Text = string.IsNullOrWhiteSpace(sel.Summary)
                ? (_language == 0 ? "لا يوجد ملخص — افتح الملف لقراءة السياسة كاملة." : "No summary — open the file to read the full policy.")
                : sel.Summary;
            btnMyAck.IsEnabled = sel.requires_ack && !sel.IsAcknowledged && !string.IsNullOrWhiteSpace(_myEmpCode);
            btnMyOpen.IsEnabled = !string.IsNullOrWhiteSpace(sel.file_path);
        }

        private async void BtnMyOpen_Click(object s, RoutedEventArgs e)
        {
            // Falls back to the editor grid's selection, so the same handler can open a file from
            // either tab.
            var sel = (dgMy.SelectedItem as PolicyRow) ?? (dgPolicies.SelectedItem as PolicyRow);
            if (sel == null || string.IsNullOrWhiteSpace(sel.file_path))
            { UpdateStatus(_language == 0 ? "اختر سياسة لها ملف" : "Select a policy that has a file", false); return; }
            try
            {
                // 1) المسار المحلي موجود → افتحه مباشرة
                if (File.Exists(sel.file_path))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sel.file_path) { UseShellExecute = true });
                    return;
                }

                // 2) ملف على الخادم → حمّله وافتح نسخة مؤقتة مفكوكة التشفير
                UpdateStatus(_language == 0 ? "⏳ جارٍ تحميل الملف..." : "⏳ Downloading file...", true);
                // Otherwise the stored value is treated as a server path. The cache service
                // returns a local temporary path, which is then opened the same way. Errors in
                // this async void handler are caught below rather than escaping.
                var cache = new Work_Hub.Services.FileCacheService(null);
                string opened = await cache.GetTempDecryptedPathAsync(sel.file_path);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(opened) { UseShellExecute = true });
                UpdateStatus(_language == 0 ? "✅ تم فتح الملف" : "✅ File opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Checks selection, employee link, whether acknowledgement is required, and whether an
        /// acknowledgement already exists for this exact version. Only then does it ask for
        /// confirmation and insert.
        /// </summary>
        private void BtnMyAck_Click(object s, RoutedEventArgs e)
        {
            var sel = dgMy.SelectedItem as PolicyRow;
            if (sel == null) { UpdateStatus(_language == 0 ? "اختر السياسة أولاً" : "Select a policy first", false); return; }
            if (string.IsNullOrWhiteSpace(_myEmpCode))
            { msgs.Show(_language == 0 ? "❌ المستخدم الحالي غير مرتبط بملف موظف — لا يمكن تسجيل الإقرار" : "❌ Current user is not linked to an employee record — cannot acknowledge"); return; }
            if (!sel.requires_ack) { UpdateStatus(_language == 0 ? "هذه السياسة للاطلاع فقط" : "This policy is for reading only", true); return; }

            string key = $"{sel.policy_code}|{_myEmpCode}|{sel.version}";
            // Because the key includes the version, an employee who acknowledged version 1.0 can
            // acknowledge again once the policy becomes 2.0.
            if (_acks.ContainsKey(key))
            { UpdateStatus(_language == 0 ? "سبق إقرارك لهذه النسخة" : "Already acknowledged this version", true); return; }

            bool ok = msk_ask.Show(_language == 0
                ? $"هل تقر بأنك قرأت وفهمت ووافقت على «{sel.Title}» (نسخة {sel.version})؟"
                : $"Do you confirm you have read, understood and agree to \"{sel.Title}\" (version {sel.version})?");
            if (!ok) return;

            try
            {
                string pc = sel.policy_code.Replace("'", "''");
                string ec = _myEmpCode.Replace("'", "''");
                string ver = sel.version.Replace("'", "''");

                // Receives the "ACK-" prefix, a width of 5 and an INSERT in which @code stands for
                // the generated ack_code. The returned code is reused for the sync data below.
                string code = DatabaseHelper.GenerateSequentialCode("policy_acknowledgements", "ack_code", "ACK-", 5, $@"
                    INSERT INTO policy_acknowledgements
                        (ack_code, policy_code, emp_code, version, ack_date, ack_method, device_name,
                         company_id, created_by, created_date, Iding, pc_nm)
                    VALUES
                        (@code, N'{pc}', N'{ec}', N'{ver}', GETDATE(), N'Desktop', N'{Environment.MachineName}',
                         {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                if (_syncService != null)
                {
                    var pkData = new { ack_code = code, policy_code = sel.policy_code, emp_code = _myEmpCode, version = sel.version, ack_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ack_method = "Desktop", device_name = Environment.MachineName };
                    // The new row's Id for sync tracking is taken as the highest Id in the table
                    // right after the insert.
                    int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM policy_acknowledgements");
                    _syncService.TrackInsert("policy_acknowledgements", newId, pkData);
                }

                UpdateStatus(_language == 0 ? "✅ تم تسجيل إقرارك" : "✅ Your acknowledgement was recorded", true);
                // A full reload refreshes _acks, so the personal list, the pending count and the
                // report all show the new acknowledgement.
                LoadData();
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        // ====================================================================
        // Manage Tab Events
        // ====================================================================

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();

        private void DgPolicies_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgPolicies.SelectedItem is PolicyRow sel) FillForm(sel);
        }

        /// <summary>
        /// Matches on the string value V, which is why integer target ids are converted to strings
        /// before the call. When nothing matches, the first item is selected. A policy aimed at a
        /// department no longer in the list therefore shows "All", and saving without changing the
        /// combo writes 0.
        /// </summary>
        private static void SelectByValue(ComboBox cmb, string v)
        {
            foreach (var it in cmb.Items)
            {
                if (it == null) continue;
                var val = it.GetType().GetProperty("V")?.GetValue(it) as string;
                if (val == v) { cmb.SelectedItem = it; return; }
            }
            if (cmb.Items.Count > 0) cmb.SelectedIndex = 0;
        }

        private void FillForm(PolicyRow r)
        {
            // _editId and _editCode decide whether Save updates or inserts. _uploadedFileName is
            // kept so that saving without a new upload keeps the file name.
            _editId = r.Id;
            _editCode = r.policy_code;
            _uploadedFileName = r.file_name;
            txtTitleAr.Text = r.title_ar;
            txtTitleEn.Text = r.title_en;
            SelectByValue(cmbPolicyType, r.policy_type);
            txtVersion.Text = r.version;
            dpEffective.SelectedDate = r.effective_date;
            dpExpiry.SelectedDate = r.expiry_date;
            SelectByValue(cmbDept, r.target_dept_id.ToString());
            SelectByValue(cmbJobTitle, r.target_job_title_id.ToString());
            txtSummaryAr.Text = r.summary_ar;
            txtSummaryEn.Text = r.summary_en;
            txtFilePath.Text = r.file_path;
            chkRequiresAck.IsChecked = r.requires_ack;
            chkActive.IsChecked = r.is_active;
        }

        private void ClearForm()
        {
            // Resets to the new-policy state: version "1.0", effective today, no expiry, all
            // departments and job titles, and both checkboxes on.
            _editId = 0;
            _editCode = "";
            _uploadedFileName = "";
            txtTitleAr.Text = "";
            txtTitleEn.Text = "";
            cmbPolicyType.SelectedIndex = 0;
            txtVersion.Text = "1.0";
            dpEffective.SelectedDate = DateTime.Today;
            dpExpiry.SelectedDate = null;
            if (cmbDept.Items.Count > 0) cmbDept.SelectedIndex = 0;
            if (cmbJobTitle.Items.Count > 0) cmbJobTitle.SelectedIndex = 0;
            txtSummaryAr.Text = "";
            txtSummaryEn.Text = "";
            txtFilePath.Text = "";
            chkRequiresAck.IsChecked = true;
            chkActive.IsChecked = true;
            // Clearing the grid selection raises DgPolicies_SelectionChanged, but that handler
            // only fills the form when a PolicyRow is selected.
            dgPolicies.SelectedItem = null;
        }

        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();

        private async void BtnBrowse_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // رفع ملف السياسة في مجلد مشترك للشركة، ويُحفظ مساره على الخادم
                var up = await FileUploadHelper.PickAndUploadAsync(
                    FileUploadHelper.DocumentsFilter(),
                    FileUploadHelper.PickerTitle("اختر ملف السياسة (PDF / Word)", "Select Policy File (PDF / Word)"),
                    category: "company_policy",
                    entityId: App.CompanyId.ToString(),
                    maxSizeBytes: 0);

                // A cancelled pick returns silently. A failed upload shows its error message when
                // one is given.
                if (up.Cancelled || !up.Success)
                {
                    if (!up.Cancelled && !string.IsNullOrEmpty(up.ErrorMessage))
                        UpdateStatus(up.ErrorMessage, false);
                    return;
                }

                // Save requires a non-empty path in txtFilePath, so this upload must succeed
                // before a new policy can be saved.
                txtFilePath.Text = up.ServerPath;
                _uploadedFileName = up.OriginalFileName ?? "";
                UpdateStatus(_language == 0 ? "✅ تم رفع الملف" : "✅ File uploaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // A loaded row (_editId > 0) needs edit permission on this screen; a new one needs add
            // permission.
            if (_editId > 0 ? !PermissionGate.CanEditScreen(_module, _screenKey): !PermissionGate.CanAddScreen(_module, _screenKey))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            try
            {
                string titleAr = txtTitleAr.Text.Trim();
                string titleEn = txtTitleEn.Text.Trim();
                // One title is enough in either language; the display fallback fills in the other.
                if (string.IsNullOrEmpty(titleAr) && string.IsNullOrEmpty(titleEn))
                {
                    UpdateStatus(_language == 0 ? "الرجاء إدخال عنوان السياسة" : "Policy title is required", false);
                    return;
                }
                // The version is part of every acknowledgement key. Saving an existing policy with
                // a different version sets its acknowledged count back to 0 and makes it pending
                // again for every targeted employee.
                string version = txtVersion.Text.Trim();
                if (string.IsNullOrEmpty(version))
                {
                    UpdateStatus(_language == 0 ? "الرجاء إدخال رقم النسخة" : "Version is required", false);
                    return;
                }
                if (dpEffective.SelectedDate == null)
                {
                    UpdateStatus(_language == 0 ? "الرجاء تحديد تاريخ السريان" : "Effective date is required", false);
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtFilePath.Text))
                {
                    UpdateStatus(_language == 0 ? "الرجاء رفع ملف السياسة" : "Policy file is required", false);
                    return;
                }

                string type = cmbPolicyType.SelectedValue?.ToString() ?? "Other";
                // A combo value that does not parse, including a missing selection, becomes 0,
                // meaning all departments or all job titles.
                int deptId = int.TryParse(cmbDept.SelectedValue?.ToString(), out var dIdV) ? dIdV : 0;
                int jobId = int.TryParse(cmbJobTitle.SelectedValue?.ToString(), out var jIdV) ? jIdV : 0;
                int reqAck = chkRequiresAck.IsChecked == true ? 1 : 0;
                int active = chkActive.IsChecked == true ? 1 : 0;

                // Each text value has its single quotes doubled before it is placed inside an
                // N'...' literal. The sync data below uses the unmodified values.
                string tAr = titleAr.Replace("'", "''");
                string tEn = titleEn.Replace("'", "''");
                string sAr = txtSummaryAr.Text.Trim().Replace("'", "''");
                string sEn = txtSummaryEn.Text.Trim().Replace("'", "''");
                string fPath = txtFilePath.Text.Trim().Replace("'", "''");
                string fName = _uploadedFileName.Replace("'", "''");
                string ver = version.Replace("'", "''");
                // Dates are written as quoted yyyy-MM-dd literals. A missing expiry becomes the
                // SQL keyword NULL without quotes.
                string effDate = $"'{dpEffective.SelectedDate:yyyy-MM-dd}'";
                string expDate = dpExpiry.SelectedDate != null ? $"'{dpExpiry.SelectedDate:yyyy-MM-dd}'" : "NULL";
                string payCode = _editId > 0 && !string.IsNullOrEmpty(_editCode) ? _editCode : "";

                if (_editId > 0)
                {
                    string pc = payCode.Replace("'", "''");
                    // The update is keyed by policy_code, not by Id, and it rewrites every
                    // editable column, including the file path and name.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE company_policies
                           SET title_ar = N'{tAr}', title_en = N'{tEn}', policy_type = N'{type}',
                               version = N'{ver}', effective_date = {effDate}, expiry_date = {expDate},
                               target_dept_id = {deptId}, target_job_title_id = {jobId},
                               summary_ar = N'{sAr}', summary_en = N'{sEn}',
                               file_path = N'{fPath}', file_name = N'{fName}',
                               requires_ack = {reqAck}, is_active = {active},
                               modified_by = {App.UserCode}, modified_date = GETDATE(),
                               Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}'
                         WHERE policy_code = N'{pc}'  ");
                }
                else
                {
                    // For new rows the generated "POL-" code is returned and becomes payCode,
                    // which is shown in the status message and sent to sync.
                    payCode = DatabaseHelper.GenerateSequentialCode("company_policies", "policy_code", "POL-", 5, $@"
                        INSERT INTO company_policies
                            (policy_code, title_ar, title_en, policy_type, version, effective_date, expiry_date,
                             target_dept_id, target_job_title_id, summary_ar, summary_en, file_path, file_name,
                             requires_ack, is_active, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            (@code, N'{tAr}', N'{tEn}', N'{type}', N'{ver}', {effDate}, {expDate},
                             {deptId}, {jobId}, N'{sAr}', N'{sEn}', N'{fPath}', N'{fName}',
                             {reqAck}, {active}, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                }

                if (_syncService != null)
                {
                    var pkData = new
                    {
                        policy_code = payCode, title_ar = titleAr, title_en = titleEn,
                        policy_type = type, version = version,
                        effective_date = dpEffective.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
                        expiry_date = dpExpiry.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
                        target_dept_id = deptId, target_job_title_id = jobId,
                        summary_ar = txtSummaryAr.Text.Trim(), summary_en = txtSummaryEn.Text.Trim(),
                        file_path = txtFilePath.Text.Trim(), file_name = _uploadedFileName,
                        requires_ack = reqAck == 1, is_active = active == 1
                    };
                    if (_editId > 0)
                    {
                        // The same data object is passed as both arguments of TrackUpdate.
                        _syncService.TrackUpdate("company_policies", _editId, pkData, pkData);
                    }
                    else
                    {
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM company_policies");
                        _syncService.TrackInsert("company_policies", newId, pkData);
                    }
                }

                UpdateStatus(_language == 0 ? (_editId > 0 ? "✅ تم التحديث" : "✅ تم الحفظ — " + payCode) : (_editId > 0 ? "✅ Updated" : "✅ Saved — " + payCode), true);
                // The form is cleared before the reload, so after saving the editor is ready for a
                // new policy.
                ClearForm();
                LoadData();
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Two checks must both pass: the user must be an administrator and must also have
            // delete permission on this screen.
            if (!PermissionGate.IsAdmin)
            {
                msgs.Show(_language == 0 ? "❌ الحذف من هذه الشاشة متاح لمدير النظام فقط" : "❌ Deleting from this screen is restricted to the system administrator");
                return;
            }
            if (!PermissionGate.CanDeleteScreen(_module, _screenKey))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية الحذف" : "❌ You don't have delete permission");
                return;
            }
            if (!(dgPolicies.SelectedItem is PolicyRow sel))
            {
                UpdateStatus(_language == 0 ? "اختر سياسة" : "Select a policy", false);
                return;
            }
            if (!msk_ask.Show(_language == 0 ? "تأكيد حذف السياسة «" + sel.Title + "»؟" : "Delete policy \"" + sel.Title + "\"?")) return;
            try
            {
                string pc = sel.policy_code.Replace("'", "''");
                // This is a soft delete. Setting is_deleted removes the policy from every query in
                // this page, while its acknowledgement rows stay in their table.
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE company_policies
                       SET is_deleted = 1, modified_by = {App.UserCode}, modified_date = GETDATE()
                     WHERE policy_code = N'{pc}'  ");

                if (_syncService != null)
                    _syncService.TrackDelete("company_policies", sel.Id, new { policy_code = sel.policy_code });

                ClearForm();
                LoadData();
                UpdateStatus(_language == 0 ? "🗑️ تم الحذف" : "🗑️ Deleted", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        // ====================================================================
        // Report Tab Events
        // ====================================================================

        private void BuildReportPolicyList()
        {
            // Remembers the selected policy code so the report stays on the same policy after a
            // reload, as long as that code still exists.
            try
            {
                // حافظ على السياسة المختارة
                string keep = cmbReportPolicy.SelectedValue?.ToString();

                var repPol = _allRows.Select(p => new LookupOption
                {
                    V = p.policy_code,
                    L = p.Title + "  (v" + p.version + ")"
                }).Cast<object>().ToList();

                cmbReportPolicy.DisplayMemberPath = "L";
                cmbReportPolicy.SelectedValuePath = "V";
                cmbReportPolicy.ItemsSource = repPol;

                // Assigning the selection raises CmbReportPolicy_Changed, which rebuilds the
                // report. With no policies nothing changes selection, so BuildReport is called
                // directly to clear the totals. Any exception here is swallowed.
                if (!string.IsNullOrEmpty(keep) && _allRows.Any(p => p.policy_code == keep))
                    cmbReportPolicy.SelectedValue = keep;
                else if (repPol.Count > 0)
                    cmbReportPolicy.SelectedIndex = 0;   // هذا يُطلق BuildReport أيضاً
                else
                    BuildReport();                       // لا سياسات → فرّغ التقرير
            }
            catch { }
        }

        /// <summary>
        /// A change to either the policy picker or the status filter rebuilds the whole report from
        /// the in-memory lists, without going back to the database.
        /// </summary>
        private void CmbReportPolicy_Changed(object s, SelectionChangedEventArgs e) => BuildReport();
        private void CmbReportFilter_Changed(object s, SelectionChangedEventArgs e) => BuildReport();

        private void BuildReport()
        {
            if (!_ready) return;
            try
            {
                _reportRows.Clear();
                dgReport.ItemsSource = null;

                string code = cmbReportPolicy.SelectedValue?.ToString() ?? "";
                // When no policy matches the selected code, the totals are reset to zero and the
                // grid stays empty.
                var pol = _allRows.FirstOrDefault(x => x.policy_code == code);
                if (pol == null)
                {
                    txtReadCount.Text = "0"; txtNotReadCount.Text = "0"; txtPct.Text = "0%";
                    return;
                }

                string filter = cmbReportFilter.SelectedValue?.ToString() ?? "ALL";

                // One row per active employee targeted by the policy. An employee counts as
                // acknowledged only when a record exists for the policy's current version.
                foreach (var e in _emps.Where(x => TargetsEmp(pol, x)))
                {
                    string key = $"{pol.policy_code}|{e.emp_code}|{pol.version}";
                    bool acked = _acks.TryGetValue(key, out string date);
                    _reportRows.Add(new PolicyAckRow
                    {
                        emp_code = e.emp_code,
                        emp_name = e.name,
                        dept_name = e.dept_name,
                        job_name = e.job_name,
                        IsAcknowledged = acked,
                        StatusLabel = acked ? (_language == 0 ? "✅ أقرّ" : "✅ Acknowledged") : (_language == 0 ? "⚠️ لم يقرّ" : "⚠️ Not acknowledged"),
                        AckDateLabel = acked ? (date ?? "") : "—"
                    });
                }

                // Totals are counted before the status filter, so they do not change when the
                // filter changes. For example, 5 acknowledged out of 12 gives 5, 7 and 41.67
                // rounded by F0 to "42%".
                int read = _reportRows.Count(r => r.IsAcknowledged);
                int notRead = _reportRows.Count - read;
                txtReadCount.Text = read.ToString();
                txtNotReadCount.Text = notRead.ToString();
                txtPct.Text = _reportRows.Count == 0 ? "0%" : $"{(read * 100.0 / _reportRows.Count):F0}%";

                var shown = filter == "YES" ? _reportRows.Where(r => r.IsAcknowledged).ToList()
                          : filter == "NO" ? _reportRows.Where(r => !r.IsAcknowledged).ToList()
                          : _reportRows.ToList();
                dgReport.ItemsSource = shown;
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Exports exactly what the grid shows, which is the filtered list. An empty or
                // missing list stops the export before the save dialog opens.
                var rows = dgReport.ItemsSource as System.Collections.Generic.IEnumerable<PolicyAckRow>;
                if (rows == null || !rows.Any())
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات للتصدير" : "Nothing to export", false);
                    return;
                }

                var dlg = new SaveFileDialog
                {
                    Filter = "CSV (*.csv)|*.csv",
                    FileName = $"policy_acknowledgements_{DateTime.Now:yyyyMMdd_HHmm}.csv"
                };
                if (dlg.ShowDialog() != true) return;

                var sb = new StringBuilder();
                sb.AppendLine(_language == 0 ? "كود الموظف,الاسم,القسم,المسمى الوظيفي,الحالة,تاريخ الإقرار" : "Employee Code,Name,Department,Job Title,Status,Acknowledged On");
                foreach (var r in rows)
                    sb.AppendLine($"{Csv(r.emp_code)},{Csv(r.emp_name)},{Csv(r.dept_name)},{Csv(r.job_name)},{Csv(r.StatusLabel)},{Csv(r.AckDateLabel)}");

                // UTF8Encoding(true) writes a byte order mark, so programs reading the file can
                // detect UTF-8 and show the Arabic text correctly.
                File.WriteAllText(dlg.FileName, sb.ToString(), new UTF8Encoding(true));
                UpdateStatus(_language == 0 ? "✅ تم التصدير" : "✅ Exported", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// A field is quoted only when it contains a comma or a double quote, and inner quotes are
        /// doubled. For example, He said "hi" becomes "He said ""hi""". A null becomes an empty
        /// field.
        /// </summary>
        private static string Csv(string v)
        {
            if (v == null) v = "";
            if (v.Contains(',') || v.Contains('"')) return "\"" + v.Replace("\"", "\"\"") + "\"";
            return v;
        }

        // ====================================================================
        // Toolbar / Theme / Language
        // ====================================================================

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        /// <summary>
        /// Minimize only collapses this control; its state and data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object sender, RoutedEventArgs e) => ScreenHelp.Show(this);

        /// <summary>
        /// Inside the desktop host window the host closes the page. Otherwise the page removes
        /// itself from its parent content control.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop win) { win.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// The toast and the status bar are updated in separate try blocks, so a failure in one
        /// does not stop the other. UpdateStatus never throws back into the many callers that use
        /// it from their catch blocks.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }

            try
            {
                txtStatus.Text = msg;
                // The indicator gets one of two fixed fill colors, chosen by ok.
                statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
            }
            catch { }
        }

        /// <summary>
        /// Replaces the page-level brush resources by key for the chosen mode, sets the form card
        /// directly, and refreshes all three grids so their existing rows are restyled. The
        /// constructor calls it, and it is also public through IThemeable.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#4C1D95");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#6D28D9");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
            }
            try { cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White; } catch { }
            try { dgPolicies.Items.Refresh(); dgMy.Items.Refresh(); dgReport.Items.Refresh(); } catch { }
        }

        /// <summary>
        /// Builds a new brush from a hex color string; an invalid string throws from
        /// ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// In this file only the constructor calls this, before any data loads. The names built
        /// from the database follow _language in the same way, so a language change takes effect
        /// only in a new page.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic mode mirrors the whole page, including its grids and forms, by setting
                // right-to-left flow on the root control.
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "سياسات الشركة";
                txtPageSubtitle.Text = "رفع السياسات واللوائح، وإقرار الموظفين بقراءتها";
                btnRefresh.ToolTip = "تحديث";
                tabMy.Header = "📜 سياساتي";
                tabManage.Header = "⚙️ إدارة السياسات";
                tabReport.Header = "📊 تقرير الإقرارات";

                lblMyTitle.Text = "السياسات المطبقة عليك";
                txtMyOpenBtn.Text = "فتح الملف";
                txtMyAckBtn.Text = "قرأت ووافقت";
                colMyTitle.Header = "عنوان السياسة";
                colMyType.Header = "النوع";
                colMyVersion.Header = "النسخة";
                colMyEffective.Header = "تاريخ السريان";
                colMyStatus.Header = "حالة الإقرار";

                lblFormTitle.Text = "📝 بيانات السياسة";
                lblTitleAr.Text = "📄 العنوان بالعربي *";
                lblTitleEn.Text = "📄 العنوان بالإنجليزي";
                lblType.Text = "🏷️ نوع السياسة";
                lblVersion.Text = "🔢 رقم النسخة *";
                lblEffective.Text = "📅 تاريخ السريان *";
                lblExpiry.Text = "⏰ تاريخ الانتهاء (اختياري)";
                lblDept.Text = "🏢 القسم المستهدف";
                lblJob.Text = "💼 المسمى الوظيفي المستهدف";
                lblSummaryAr.Text = "📝 ملخص السياسة (عربي)";
                lblSummaryEn.Text = "📝 ملخص السياسة (إنجليزي)";
                lblFile.Text = "📎 ملف السياسة (PDF / Word) *";
                chkRequiresAck.Content = "✍️ يتطلب إقرار الموظف";
                chkActive.Content = "✅ سارية";
                txtSaveBtn.Text = "حفظ";
                txtClearBtn.Text = "جديد";
                txtDeleteBtn.Text = "حذف";
                lblGridTitle.Text = "قائمة السياسات";
                txtSearch.ToolTip = "بحث";
                colCode.Header = "الكود";
                colTitle.Header = "العنوان";
                colType.Header = "النوع";
                colVersion.Header = "النسخة";
                colEffective.Header = "السريان";
                colTarget.Header = "المستهدف";
                colAckCount.Header = "أقرّوا";

                lblReportPolicy.Text = "📜 اختر السياسة";
                lblReportFilter.Text = "🔎 الحالة";
                lblReadCap.Text = "أقرّوا";
                lblNotReadCap.Text = "لم يقرّوا";
                lblPctCap.Text = "النسبة";
                lblReportTitle.Text = "من قرأ ومن لم يقرأ";
                txtExportBtn.Text = "تصدير CSV";
                colRepCode.Header = "كود الموظف";
                colRepName.Header = "الاسم";
                colRepDept.Header = "القسم";
                colRepJob.Header = "المسمى الوظيفي";
                colRepStatus.Header = "الحالة";
                colRepDate.Header = "تاريخ الإقرار";

                // The status text is reset here, so any message set before this call is replaced.
                txtStatus.Text = "جاهز";
            }
            else
            {
                // Any value of _language other than 0 takes this English, left-to-right branch.
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Company Policies";
                txtPageSubtitle.Text = "Publish policies & procedures and track employee acknowledgement";
                btnRefresh.ToolTip = "Refresh";
                tabMy.Header = "📜 My Policies";
                tabManage.Header = "⚙️ Manage Policies";
                tabReport.Header = "📊 Acknowledgement Report";

                lblMyTitle.Text = "Policies that apply to you";
                txtMyOpenBtn.Text = "Open File";
                txtMyAckBtn.Text = "I have read & agree";
                colMyTitle.Header = "Policy Title";
                colMyType.Header = "Type";
                colMyVersion.Header = "Version";
                colMyEffective.Header = "Effective Date";
                colMyStatus.Header = "Acknowledgement";

                lblFormTitle.Text = "📝 Policy Details";
                lblTitleAr.Text = "📄 Arabic Title *";
                lblTitleEn.Text = "📄 English Title";
                lblType.Text = "🏷️ Policy Type";
                lblVersion.Text = "🔢 Version *";
                lblEffective.Text = "📅 Effective Date *";
                lblExpiry.Text = "⏰ Expiry Date (optional)";
                lblDept.Text = "🏢 Target Department";
                lblJob.Text = "💼 Target Job Title";
                lblSummaryAr.Text = "📝 Summary (Arabic)";
                lblSummaryEn.Text = "📝 Summary (English)";
                lblFile.Text = "📎 Policy File (PDF / Word) *";
                chkRequiresAck.Content = "✍️ Requires employee acknowledgement";
                chkActive.Content = "✅ Active";
                txtSaveBtn.Text = "Save";
                txtClearBtn.Text = "New";
                txtDeleteBtn.Text = "Delete";
                lblGridTitle.Text = "Policies List";
                txtSearch.ToolTip = "Search";
                colCode.Header = "Code";
                colTitle.Header = "Title";
                colType.Header = "Type";
                colVersion.Header = "Version";
                colEffective.Header = "Effective";
                colTarget.Header = "Target";
                colAckCount.Header = "Acked";

                lblReportPolicy.Text = "📜 Select Policy";
                lblReportFilter.Text = "🔎 Status";
                lblReadCap.Text = "Acknowledged";
                lblNotReadCap.Text = "Not acknowledged";
                lblPctCap.Text = "Rate";
                lblReportTitle.Text = "Who read and who didn't";
                txtExportBtn.Text = "Export CSV";
                colRepCode.Header = "Employee Code";
                colRepName.Header = "Name";
                colRepDept.Header = "Department";
                colRepJob.Header = "Job Title";
                colRepStatus.Header = "Status";
                colRepDate.Header = "Acknowledged On";

                // As in the Arabic branch, the status bar starts with a neutral ready message
                // until the first load reports its count.
                txtStatus.Text = "Ready";
            }
        }
    }
}
