/*
 * Shows employees in a paged, filterable grid loaded by a single query, with status cards, search,
 * filters, salary masking, CSV export, print preview and saved column layouts. LoadData goes
 * through LoadDataAsync and LoadDataLoop so that only one load runs at a time. LoadDataCore then
 * replaces _allData, adds display columns and calls FillProjectFilter, ApplyFilters and
 * UpdateStats in that order. ApplyFilters rebuilds _filteredRows from _allData and the filter
 * fields and binds the current page; the search, filter, paging and salary handlers set fields and
 * then call it. Export and print read _filteredRows, so they cover every filtered row and not just
 * the visible page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee2
{
    public partial class EmployeesListPage : UserControl, IThemeable
    {
        // ==================== الحقول الأساسية ====================
        private DataTable _allData = new DataTable();
        /// <summary>
        /// Rows of _allData that pass the status, department, subsidiary, project and search
        /// filters, across all pages. ApplyFilters rebuilds this list on each call, and export and
        /// print read it, so they see the whole filtered set rather than the 25 or so rows on
        /// screen.
        /// </summary>
        private List<DataRow> _filteredRows = new List<DataRow>();
        /// <summary>
        /// One-based page number. ApplyFilters clamps it to 1.._totalPages after filtering, so a
        /// shrinking result set never leaves it past the last page.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// Rows per page. CmbPageSize_Changed replaces it with the numeric Tag of the chosen
        /// page-size item.
        /// </summary>
        private int _pageSize = 25;
        /// <summary>
        /// Never below 1, even when no row matches, so the page label reads "1 / 1" instead of "1 /
        /// 0".
        /// </summary>
        private int _totalPages = 1;
        /// <summary>
        /// 0 selects Arabic labels and Arabic name columns throughout the page, and any other value
        /// selects English. It is read from App.Language once, in the constructor.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Lower-cased once per ApplyFilters call and matched as a substring; an empty or
        /// whitespace-only value turns the search off.
        /// </summary>
        private string _searchText = "";
        /// <summary>
        /// Holds "All" or a status key. ApplyFilters compares it with StatusGroup of each row, so
        /// "Terminated" and "Resigned" act as group keys while values such as "Active" or "OnLeave"
        /// match exactly.
        /// </summary>
        private string _filterStatus = "All";
        /// <summary>
        /// Subsidiary code taken from the chosen item's Tag and compared as text with each row's
        /// subsidiary_id; "All" turns the filter off.
        /// </summary>
        private string _filterSubsidiary = "All";
        /// <summary>
        /// Project code taken from the project combo's Tag. FillProjectFilter resets it to "All"
        /// when a reload no longer contains that project.
        /// </summary>
        private string _filterProject = "All";
        // ---- إخفاء/إظهار المرتبات ----
        private bool _salaryRevealed = false;
        /// <summary>
        /// 0 turns the department filter off. Filter_Changed fills it through int.TryParse of the
        /// item's Tag, so a Tag that is missing or not numeric also gives 0.
        /// </summary>
        private int _filterDeptId;
        /// <summary>
        /// True only while FillProjectFilter rebuilds the project combo. Filter_Changed returns
        /// early while it is set, so the SelectionChanged events raised by removing and re-adding
        /// items do not re-filter halfway through the rebuild.
        /// </summary>
        private bool _fillingProjects;
        /// <summary>
        /// Left null when there is no connection string or when construction throws. Each caller
        /// checks for null, so change tracking is simply skipped in that case.
        /// </summary>
        private readonly Work_Hub.Services.SyncService? _syncService;

        // ==================== تحميل واحد في كل مرة ====================
        // طلب تحميل أثناء تحميل جارٍ → يُعاد التحميل مرة بعد انتهاء الحالي.
        private System.Threading.Tasks.Task? _bgRunLoadData;
        /// <summary>
        /// Set when a load is asked for while one is already running. LoadDataLoop sees it after
        /// the current pass and runs exactly one more pass, however many requests arrived in the
        /// meantime.
        /// </summary>
        private bool _bgAgainLoadData = false;

        // ================== تخطيط الأعمدة (إظهار/إخفاء) ==================
        // مفتاح تخزين تخطيط أعمدة هذه الشاشة.
        private const string LayoutKey = "employees_list";

        // علامة «ترتيب الأعمدة» داخل قيمة الحفظ ⇒ يُطبَّق الترتيب المحفوظ.
        // الحفظ القديم بدونها يبقى بالترتيب الافتراضي.
        private const string OrderMarker = "name";

        // هل طُبِّق ترتيب محفوظ — للعودة للترتيب الافتراضي عند إلغائه.
        private bool _orderApplied = false;

        /// <summary>
        /// Maps layout keys such as "code" or "salary" to grid columns, ignoring case so that saved
        /// keys match in any case. Only the columns registered here can be hidden, shown or
        /// reordered by a saved layout.
        /// </summary>
        private readonly Dictionary<string, DataGridColumn> _layoutCols = new Dictionary<string, DataGridColumn>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Visibility of each registered column as set in XAML, captured at registration.
        /// ApplyColumnLayout falls back to it when the saved layout has no entry for a key.
        /// </summary>
        private readonly Dictionary<string, bool> _layoutDefaults = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        // الترتيب الافتراضي (الـ XAML) — للعودة إليه وقت إلغاء إعداد الشركة.
        private List<DataGridColumn> _defaultOrder = new List<DataGridColumn>();

        /// <summary>
        /// Builds the page in a fixed order: permission check, sync service, language, theme,
        /// salary hiding, filters, column layout, then data. A failed permission check returns
        /// before any query runs and before the Loaded handler is attached.
        /// </summary>
        public EmployeesListPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // الصلاحيات قبل أي تحميل
            if (!Services.PermissionGate.RequireAccess(this, "employees", "EmployeesListForm", true))
                return;

            // Any failure while creating the sync service is swallowed, which leaves _syncService
            // null and disables sync tracking for exit-permit changes, deletes and layout saves.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                {
                    _syncService = new Services.SyncService(App.dbConns);
                }
            }
            catch { /* صامت */ }

            // Language comes before InitColumnLayout because the columns dialog later reads column
            // headers, and those headers are set here.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // إخفاء المرتبات بالكامل لأصحاب صلاحية «إخفاء الأرقام المالية»
            if (Services.PermissionGate.HideAmounts)
            {
                // Under HideAmounts the salary columns are collapsed here, and InitColumnLayout
                // then does not register them, so no saved layout can make them visible again.
                btnToggleSalary.Visibility = Visibility.Collapsed;
                colSalary.Visibility = Visibility.Collapsed;
                colGross.Visibility = Visibility.Collapsed;
            }

            // Must run before InitColumnLayout. The subsidiary combo becomes visible only when at
            // least one active subsidiary exists, and InitColumnLayout registers colSubsidiary for
            // layout only in that case.
            LoadSubsidiaryFilter();
            InitColumnLayout();
            LoadDepartmentFilter();
            // Not awaited. The constructor returns while the query is still running, and the grid
            // fills in when LoadDataCore finishes.
            LoadData();

            // Focus and button permissions wait for Loaded, after the control has joined a window.
            // The handler is attached only when the permission check at the top has passed.
            Loaded += (s, e) =>
            {
                txtSearch.Focus();
                Services.PermissionGate.ApplyToButtons(this, "employees", "EmployeesListForm");
            };
        }

        // ==================== تحميل الفلاتر ====================
        private void LoadSubsidiaryFilter()
        {
            try
            {
                // Language selects the name column, and ISNULL falls back to aname when the
                // English name is null.
                string nameCol = _language == 0 ? "aname" : "ename";
                // is_deleted is converted to lower-case text, so a bit 1 and the strings '1' or
                // 'true' all count as deleted, and NULL counts as not deleted. Rows are sorted by
                // sort_order, then by name.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, aname) AS Name FROM subsidiaries WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND is_active=1 ORDER BY sort_order, {nameCol}");
                // With no subsidiaries, the combo and colSubsidiary keep their XAML visibility.
                // New items are appended after any existing items, such as the "all companies"
                // entry. Any query error is swallowed and leaves the combo unchanged.
                if (dt.Rows.Count >= 1)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        cmbFilterSubsidiary.Items.Add(new ComboBoxItem
                        {
                            Content = dr["Name"]?.ToString(),
                            Tag = dr["code"]?.ToString()
                        });
                    }
                    cmbFilterSubsidiary.Visibility = Visibility.Visible;
                    colSubsidiary.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        private void LoadDepartmentFilter()
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // Each item's Tag holds the department code, which Filter_Changed parses as an
                // integer into _filterDeptId. Any failure is swallowed, so the combo then keeps
                // only its XAML items.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nameCol} as Name FROM departments WHERE is_active = 1 ORDER BY code");
                foreach (DataRow dr in dt.Rows)
                {
                    cmbFilterDept.Items.Add(new ComboBoxItem
                    {
                        Content = dr["Name"]?.ToString(),
                        Tag = dr["code"]?.ToString()
                    });
                }
            }
            catch { }
        }

        // ==================== تحميل البيانات ====================
        private async void LoadData()
        {
            try
            {
                await LoadDataAsync();
            }
            catch (Exception)
            {
                // مؤشّر الانتظار تديره LoadDataLoop — لا نلمسه هنا
            }
        }

        /// <summary>
        /// Returns the running task if there is one, marking that another pass is wanted. For
        /// example, if Refresh is clicked twice during load A, both calls set the flag and return
        /// A, and the loop then runs one extra pass after A, not two.
        /// </summary>
        private System.Threading.Tasks.Task LoadDataAsync()
        {
            if (_bgRunLoadData != null && !_bgRunLoadData.IsCompleted)
            {
                // تحميل قيد التنفيذ → نعيد التحميل بعده بدل تخطّي الطلب بصمت
                _bgAgainLoadData = true;
                return _bgRunLoadData;
            }
            // Starts the loop and stores its task, so later calls can see whether a load is still
            // in progress.
            return _bgRunLoadData = LoadDataLoop();
        }

        private async System.Threading.Tasks.Task LoadDataLoop()
        {
            // The busy cursor covers every pass of the loop, including repeat passes, and the
            // finally block restores it even if a pass throws.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;
            try
            {
                do
                {
                    // The flag is cleared before each pass, so only requests that arrive during
                    // this pass cause one more iteration.
                    _bgAgainLoadData = false;
                    await LoadDataCore();
                } while (_bgAgainLoadData);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Loads all employees into _allData, adds display columns, and then refreshes the project
        /// filter, the grid and the stats. A timeout or any other error leaves the previous
        /// _allData in place, because the assignment happens only after the query returns.
        /// </summary>
        private async System.Threading.Tasks.Task LoadDataCore()
        {
            try
            {
                    // Column choices by language: Arabic uses the *_ar or aname columns, and
                    // English uses *_en or ename.
                    string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                    string deptCol = _language == 0 ? "d.aname" : "d.ename";
                    string jobCol = _language == 0 ? "j.aname" : "j.ename";
                    string subCol = _language == 0 ? "sub.aname" : "sub.ename";
                    string sponsorCol = _language == 0 ? "spn.aname" : "spn.ename";

                    // One row per employee, ordered by emp_code. The alw subquery sums the active,
                    // non-deleted allowances other than type 1 for each employee, and gross_salary
                    // is basic plus that sum, with NULLs counted as 0. The prj subquery numbers
                    // each employee's active, non-deleted project assignments by newest
                    // start_date, then by Id, and rn = 1 keeps only the latest.
                    // requires_exit_permit is turned into a bit from text forms such as 'true' or
                    // 'yes'. Nationality and project names fall back to Arabic when the localized
                    // name is empty.
                    _allData = await DatabaseHelper.ExecuteQueryBg($@"
                    SELECT e.Id, e.emp_code, ISNULL(e.ee_no,'') as ee_no, e.{nameCol} as full_name, e.full_name_ar, e.full_name_en,
                           {deptCol} as dept_name, {jobCol} as job_title_name,
                           ISNULL({subCol},'') as subsidiary_name, e.subsidiary_id,
                           e.mobile, e.phone, e.email, e.hire_date, e.basic_salary, e.currency_code,
                           ISNULL(alw.alw_total,0) as total_allowances,
                           (ISNULL(e.basic_salary,0) + ISNULL(alw.alw_total,0)) as gross_salary,
                           CAST(CASE WHEN LOWER(CAST(ISNULL(e.requires_exit_permit,0) AS NVARCHAR(10))) IN ('1','true','t','yes') THEN 1 ELSE 0 END AS BIT) as requires_exit_permit,
                           e.emp_status, e.is_active, e.dept_id, e.job_title_id, e.job_grade_id, e.gender, e.nationality_id,
                           ISNULL({sponsorCol}, '') as sponsor_name,
                           ISNULL(e.health_card_no,'') as health_card_no, e.health_card_expiry,
                           ISNULL(e.law_country,'') as law_country, ISNULL(e.worker_category,'') as worker_category,
                           ISNULL(e.national_id,'') as national_id, e.national_id_expiry,
                           ISNULL(prj.project_name,'') as project_name, ISNULL(prj.project_code,'') as project_code,
                           ISNULL(NULLIF(nat.{(_language == 0 ? "aname" : "ename")},''), ISNULL(nat.aname,'')) as nationality_name,
                           ISNULL(e.passport_no,'') as passport_no, ISNULL(e.employment_type,'') as employment_type
                    FROM employees e
                    LEFT JOIN nationalities nat ON e.nationality_id = nat.code
                    LEFT JOIN departments d ON e.dept_id = d.code
                    LEFT JOIN job_titles j ON e.job_title_id = j.code
                    LEFT JOIN sponsors spn ON e.sponsor_id = spn.code
                    LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code AND ISNULL(sub.is_deleted,0) = 0
                    LEFT JOIN (SELECT emp_id, SUM(ISNULL(amount,0)) AS alw_total FROM employee_allowances WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND ISNULL(allowance_type_id,0) <> 1 GROUP BY emp_id) alw ON alw.emp_id = e.emp_code
                    LEFT JOIN (SELECT pa.emp_code,
                                      ISNULL(NULLIF(p.{(_language == 0 ? "aname" : "ename")},''), ISNULL(p.aname, pa.project_code)) AS project_name,
                                      CONVERT(NVARCHAR(50), pa.project_code) AS project_code,
                                      ROW_NUMBER() OVER (PARTITION BY pa.emp_code ORDER BY pa.start_date DESC, pa.Id DESC) AS rn
                                 FROM project_manpower_assign pa LEFT JOIN projects p ON p.code = pa.project_code
                                WHERE pa.status = 'Active'
                                  AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')) prj
                           ON prj.emp_code = e.emp_code AND prj.rn = 1
                    ORDER BY e.emp_code", 120);

                    // Display-only columns are added after the query. salary_disp and gross_disp
                    // stay empty here; ApplyFilters fills them per page according to the reveal
                    // flag.
                    if (!_allData.Columns.Contains("status_display")) _allData.Columns.Add("status_display", typeof(string));
                    if (!_allData.Columns.Contains("salary_disp")) _allData.Columns.Add("salary_disp", typeof(string));
                    if (!_allData.Columns.Contains("gross_disp")) _allData.Columns.Add("gross_disp", typeof(string));
                    if (!_allData.Columns.Contains("pay_category")) _allData.Columns.Add("pay_category", typeof(string));

                    foreach (DataRow dr in _allData.Rows)
                    {
                        // A NULL status arrives as DBNull, whose ToString is empty, and
                        // GetStatusDisplay then returns that empty text unchanged.
                        string status = dr["emp_status"]?.ToString() ?? "Active";
                        dr["status_display"] = GetStatusDisplay(status);
                        // Pay category is computed once per load, from employment_type through
                        // PayCategoryText.
                        dr["pay_category"] = PayCategoryText(dr["employment_type"]?.ToString());
                    }

                    // The project list is rebuilt before ApplyFilters, so a project filter whose
                    // project vanished from the new data is reset to "All" before filtering uses
                    // it.
                    FillProjectFilter();
                    ApplyFilters();
                    // Stats count _allData rather than _filteredRows, so the cards ignore the
                    // current filters.
                    UpdateStats();
                    UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (System.Data.SqlClient.SqlException ex) when (ex.Number == -2)
            {
                // SqlException number -2 is the client-side timeout. It gets a message suggesting
                // Refresh instead of the raw error text.
                UpdateStatus(_language == 0
                    ? "استغرق تحميل بيانات الموظفين وقتًا طويلًا فتوقف. اضغط زر «تحديث» لإعادة المحاولة."
                    : "Loading the employees took too long and was stopped. Click Refresh to try again.", false);
            }
            catch (Exception ex)
            {
                // Any other failure shows its message in the status bar and as a toast, through
                // UpdateStatus.
                UpdateStatus(ex.Message, false);
            }
        }

        // نوع التوظيف → فئة الدفع المعروضة (تشغيلي/موظفون)
        string PayCategoryText(string? raw) =>
            EmployeeHousing.NormalizeEmploymentType(raw) switch
            {
                "Operative" => _language == 0 ? "عمالة تشغيلية" : "Operative",
                "Staff" => _language == 0 ? "موظفون" : "Staff",
                _ => ""
            };

        // قائمة المشاريع من البيانات المحمّلة، مع الإبقاء على المشروع المختار إن وُجد
        private void FillProjectFilter()
        {
            _fillingProjects = true;
            try
            {
                // Item 0, the "all projects" entry, is kept, and every project item after it is
                // removed.
                while (cmbFilterProject.Items.Count > 1)
                    cmbFilterProject.Items.RemoveAt(1);

                // Distinct applies to (code, name) pairs, so one code with two different names
                // would appear twice. Blank codes, meaning employees with no active project, are
                // dropped. Sorting is by name, case-insensitive, in the current culture.
                var projects = _allData.AsEnumerable()
                    .Select(r => (code: r["project_code"]?.ToString() ?? "", name: r["project_name"]?.ToString() ?? ""))
                    .Where(p => p.code.Length > 0)
                    .Distinct()
                    .OrderBy(p => p.name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();

                int selectedIndex = 0;
                for (int i = 0; i < projects.Count; i++)
                {
                    cmbFilterProject.Items.Add(new ComboBoxItem
                    {
                        Content = projects[i].name,
                        Tag = projects[i].code
                    });
                    // The combo index is one more than the list index because of the leading "all"
                    // item. For example, if the chosen project code sits at list index 2,
                    // selectedIndex becomes 3.
                    if (projects[i].code == _filterProject)
                        selectedIndex = i + 1;
                }
                // The chosen project no longer appears in any loaded row, so the filter goes back
                // to "All" and index 0 is selected.
                if (selectedIndex == 0)
                    _filterProject = "All";
                cmbFilterProject.SelectedIndex = selectedIndex;
            }
            finally
            {
                // Cleared in finally, so Filter_Changed never stays blocked even if filling the
                // list throws.
                _fillingProjects = false;
            }
        }

        // البيانات تُخزّن بالإنجليزية — العرض حسب اللغة فقط
        private string GetStatusDisplay(string status)
        {
            if (_language != 0)
            {
                return status; // البيانات والقائمة بالإنجليزية — لا تحوّل
            }
            return status switch
            {
                "Active" => "نشط",
                "OnLeave" => "في إجازة",
                "Suspended" => "موقوف",
                "Terminated" => "منتهي",
                "Resigned" => "مستقيل",
                "Resignation" => "مستقيل",
                "Dismissal" => "مفصول",
                "EndContract" => "انتهاء عقد",
                "Retirement" => "متقاعد",
                "Mutual" => "اتفاق متبادل",
                "Deceased" or "Death" => "متوفى",
                "Cancelled" or "Canceled" => "ملغى",
                _ => status
            };
        }

        // تجميع حالات المغادرة لعدّاد «منتهي / مستقيل» في البطاقات
        private static string StatusGroup(string s) => s switch
        {
            "Resigned" or "Resignation" => "Resigned",
            "Terminated" or "Dismissal" or "EndContract" or "Retirement"
                or "Mutual" or "Deceased" or "Death" or "Cancelled" or "Canceled" => "Terminated",
            _ => s ?? ""
        };


        // ==================== الإحصائيات ====================
        private void UpdateStats()
        {
            // All counts run over the full _allData, so they do not change with search or filters.
            int total = _allData.Rows.Count;
            // Active and OnLeave use exact matches through DataTable.Select, while terminated and
            // resigned go through StatusGroup. Statuses in neither group, such as Suspended, count
            // only toward the total.
            int active = _allData.Select("emp_status = 'Active'").Length;
            int onLeave = _allData.Select("emp_status = 'OnLeave'").Length;
            int terminated = _allData.AsEnumerable().Count(r => StatusGroup(r["emp_status"]?.ToString()) == "Terminated");
            int resigned = _allData.AsEnumerable().Count(r => StatusGroup(r["emp_status"]?.ToString()) == "Resigned");


            txtStatTotal.Text = total.ToString();
            txtStatActive.Text = active.ToString();
            txtStatLeave.Text = onLeave.ToString();
            txtStatTerminated.Text = terminated.ToString();
            txtStatResigned.Text = resigned.ToString();
            txtTotalCount.Text = total.ToString();
        }

        // ==================== الفلترة ====================
        private void ApplyFilters()
        {
            // Starts from every loaded row on each call, so filters never stack on a previous
            // result. The filters then narrow the list in turn: status, department, subsidiary,
            // project and search.
            _filteredRows = _allData.AsEnumerable().ToList();

            if (_filterStatus != "All")
                _filteredRows = _filteredRows.Where(r => StatusGroup(r["emp_status"]?.ToString()) == _filterStatus).ToList();

            // الكود قد يأتي كـ Int32/Int64/Decimal/String حسب SqlDataReader.GetValue
            if (_filterDeptId > 0)
                _filteredRows = _filteredRows
                    .Where(r =>
                    {
                        // Rows with a NULL dept_id are left out whenever a department is chosen.
                        // Convert.ToInt32 accepts whichever numeric type the reader returned for
                        // the code.
                        object v = r["dept_id"];
                        return v != DBNull.Value && Convert.ToInt32(v) == _filterDeptId;
                    })
                    .ToList();

            if (_filterSubsidiary != "All")
                _filteredRows = _filteredRows.Where(r => r["subsidiary_id"]?.ToString() == _filterSubsidiary).ToList();

            if (_filterProject != "All")
                _filteredRows = _filteredRows.Where(r => r["project_code"]?.ToString() == _filterProject).ToList();

            if (!string.IsNullOrWhiteSpace(_searchText))
            {
                // The search term is lower-cased once. Names, codes, EE No, project name, national
                // ID and email are lower-cased before the substring test, while the mobile number
                // is matched on its raw text.
                string search = _searchText.ToLower();
                _filteredRows = _filteredRows.Where(r =>
                    (r["full_name"]?.ToString()?.ToLower().Contains(search) ?? false) ||
                    (r["full_name_ar"]?.ToString()?.ToLower().Contains(search) ?? false) ||
                    (r["full_name_en"]?.ToString()?.ToLower().Contains(search) ?? false) ||
                    (r["emp_code"]?.ToString()?.ToLower().Contains(search) ?? false) ||
                    (r["ee_no"]?.ToString()?.ToLower().Contains(search) ?? false) ||
                    (r["project_name"]?.ToString()?.ToLower().Contains(search) ?? false) ||
                    (r["national_id"]?.ToString()?.ToLower().Contains(search) ?? false) ||
                    (r["mobile"]?.ToString()?.Contains(search) ?? false) ||
                    (r["email"]?.ToString()?.ToLower().Contains(search) ?? false)
                ).ToList();
            }

            // Ceiling division. For example, 51 rows at 25 per page gives 3 pages, and 0 rows
            // gives Max(1, 0) = 1.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // Clamps the page after the count may have shrunk. Page 4 of a result that now has 2
            // pages becomes page 2.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            if (_currentPage < 1) _currentPage = 1;

            // Page 3 of 51 rows skips 50 rows and takes the single remaining row.
            var pageRows = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();

            // Clone copies only the schema, and ImportRow copies each row into that new table. The
            // grid therefore binds to a separate per-page table, and salary masking written below
            // never changes _allData.
            var dtPage = _allData.Clone();
            foreach (var dr in pageRows)
                dtPage.ImportRow(dr);

            foreach (DataRow dr in dtPage.Rows)
            {
                // NULL salaries count as 0, so they show 0.00 when revealed. When hidden, both
                // columns show bullets no matter what the value is.
                decimal basic = dr["basic_salary"] != DBNull.Value ? Convert.ToDecimal(dr["basic_salary"]) : 0;
                decimal gross = dr["gross_salary"] != DBNull.Value ? Convert.ToDecimal(dr["gross_salary"]) : 0;
                dr["salary_disp"] = _salaryRevealed ? basic.ToString("N2") : "••••••";
                dr["gross_disp"] = _salaryRevealed ? gross.ToString("N2") : "••••••";
            }

            // Binding the fresh page view replaces the old one, which also clears any current grid
            // selection.
            dgEmployees.ItemsSource = dtPage.DefaultView;

            // The empty panel depends on the total filtered count, not on the current page, so it
            // appears only when nothing matches at all.
            pnlEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            dgEmployees.Visibility = _filteredRows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            UpdatePageInfo();
        }

        /// <summary>
        /// Writes "current / total" and enables the navigation buttons by position. On a single
        /// page, all four buttons are disabled.
        /// </summary>
        private void UpdatePageInfo()
        {
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            btnFirstPage.IsEnabled = _currentPage > 1;
            btnPrevPage.IsEnabled = _currentPage > 1;
            btnNextPage.IsEnabled = _currentPage < _totalPages;
            btnLastPage.IsEnabled = _currentPage < _totalPages;
        }

        // ==================== تبديل «تصريح الخروج» ====================
        private void ChkExitPermit_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox cb) return;
            if (cb.DataContext is not DataRowView drv) return;
            // The employee is identified by emp_code from the row behind the checkbox, and rows
            // without a code are ignored.
            string code = drv["emp_code"]?.ToString() ?? "";
            if (string.IsNullOrWhiteSpace(code)) return;
            // A null IsChecked, the third state, is stored as 0.
            bool newVal = cb.IsChecked ?? false;
            try
            {
                // Single quotes in the code are doubled inside the N'...' literal, so for example
                // O'Neil becomes N'O''Neil'.
                DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET requires_exit_permit = {(newVal ? 1 : 0)} WHERE emp_code = N'{code.Replace("'", "''")}'");
                // تحديث الكاش المحلي ليظهر التغيير فوراً بدون إعادة تحميل
                try
                {
                    // The grid shows a copy of the page, so the cached source row is updated here
                    // as well; otherwise the next ApplyFilters would bring back the old value.
                    // Only the first row with that code is changed.
                    foreach (DataRow r in _allData.Rows)
                    {
                        if ((r["emp_code"]?.ToString() ?? "") == code)
                        {
                            r["requires_exit_permit"] = newVal;
                            break;
                        }
                    }
                }
                catch { }
                if (_syncService != null)
                {
                    try
                    {
                        var u = new { emp_code = code, requires_exit_permit = newVal };
                        // Tracked with 0 as the id and the same object as both the before and the
                        // after state.
                        _syncService.TrackUpdate("employees", 0, u, u);
                    }
                    catch { }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        // ==================== الإجراءات ====================
        private string? GetSelectedEmployeeId()
        {
            if (dgEmployees.SelectedItem is DataRowView drv)
                return Convert.ToString(drv["emp_code"]); // يعمل مع Int32/Int64/decimal/string
            return null;
        }

        /// <summary>
        /// Returns the numeric Id column of the selected row, which DeleteEmployee passes to sync
        /// tracking.
        /// </summary>
        private int? GetSelectedEmployeeIds()
        {
            if (dgEmployees.SelectedItem is DataRowView drv)
                return Convert.ToInt32(drv["Id"]);
            return null;
        }

        /// <summary>
        /// Opens the add form in a modal, borderless, transparent window and gives the page its
        /// window through Tag. The data is reloaded after the dialog closes, whether or not
        /// anything was saved. Errors are shown through msgs.
        /// </summary>
        private void OpenAddPage()
        {
            try
            {
                // An empty code and null are what select the add mode of AddEmployeePage, as
                // opposed to the code and 1 used by OpenEditPage.
                var addPage = new AddEmployeePage("", null);
                var w = new System.Windows.Window { Title = (_language == 0 ? "إضافة موظف جديد" : "Add New Employee"), Content = addPage, Width = 1100, Height = 750, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = System.Windows.Media.Brushes.Transparent, ResizeMode = ResizeMode.NoResize };
                // The owner is set only when this control already sits in a window, and any
                // failure is ignored, so the dialog can still open with no owner.
                try { var ownerAdd = System.Windows.Window.GetWindow(this); if (ownerAdd != null) w.Owner = ownerAdd; } catch { }
                addPage.Tag = w;
                w.ShowDialog();
                LoadData();
            }
            catch (Exception ex) { msgs.Show((_language == 0 ? "خطأ في فتح الإعدادات: " : "Error opening settings: ") + ex.Message); }
        }

        /// <summary>
        /// Same modal window pattern as OpenAddPage, but larger. It passes the selected emp_code
        /// and 1 to AddEmployeePage and reloads after the dialog closes.
        /// </summary>
        private void OpenEditPage(string empId)
        {
            try
            {
                var editPage = new AddEmployeePage(empId, 1);
                var w = new System.Windows.Window { Title = (_language == 0 ? "تعديل بيانات الموظف" : "Edit Employee"), Content = editPage, Width = 1200, Height = 850, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = System.Windows.Media.Brushes.Transparent, ResizeMode = ResizeMode.NoResize };
                try { var ownerEd = System.Windows.Window.GetWindow(this); if (ownerEd != null) w.Owner = ownerEd; } catch { }
                editPage.Tag = w;
                w.ShowDialog();
                LoadData();
            }
            catch (Exception ex) { msgs.Show((_language == 0 ? "خطأ في فتح الإعدادات: " : "Error opening settings: ") + ex.Message); }
        }

        /// <summary>
        /// Opens the read-only profile page for the code in the same kind of modal window. It
        /// reloads afterwards, because changes made from the profile should appear in the list.
        /// </summary>
        private void OpenProfilePage(string empId)
        {
            try
            {
                var profilePage = new EmployeeProfilePage(empId);
                var w = new System.Windows.Window { Title = (_language == 0 ? "ملف الموظف" : "Employee Profile"), Content = profilePage, Width = 1200, Height = 850, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = System.Windows.Media.Brushes.Transparent, ResizeMode = ResizeMode.NoResize };
                try { var ownerPr = System.Windows.Window.GetWindow(this); if (ownerPr != null) w.Owner = ownerPr; } catch { }
                profilePage.Tag = w;
                w.ShowDialog();
                LoadData();
            }
            catch (Exception ex) { msgs.Show((_language == 0 ? "خطأ في فتح الملف: " : "Error opening profile: ") + ex.Message); }
        }

        /// <summary>
        /// Soft delete after a confirmation prompt. The row stays in employees but becomes inactive
        /// and Terminated with today's termination date, so after the reload it moves into the
        /// Terminated stat card. Failures are reported in the status bar.
        /// </summary>
        private void DeleteEmployee()
        {
            string? empId = GetSelectedEmployeeId();
            int? empIdInt = GetSelectedEmployeeIds();
            if (empId == null)
            {
                msgs.Show(_language == 0 ? "الرجاء اختيار موظف" : "Please select an employee");
                return;
            }
            // The full name comes from the selected row and is used only in the confirmation
            // question.
            string name = (dgEmployees.SelectedItem as DataRowView)?["full_name"]?.ToString() ?? "";
            if (msk_ask.Show(_language == 0 ? $"هل تريد حذف الموظف: {name}؟" : $"Delete employee: {name}?"))
            {
                try
                {
                    // Marks the employee inactive and Terminated instead of deleting the row.
                    // modified_by is set to App.UserCode, and emp_code has its quotes doubled.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE employees SET
                        is_active = 0, emp_status = 'Terminated', termination_date = GETDATE(),
                        modified_by = {App.UserCode}, modified_date = GETDATE()
                        WHERE emp_code = '{empId.Replace("'", "''")}'");
                    if (_syncService != null)
                    {
                        // The before state always records active and Active, whatever the row held
                        // before, and the after state adds today's date as termination_date.
                        var before = new { emp_code = empId, is_active = true, emp_status = "Active" };
                        var after = new { emp_code = empId, is_active = false, emp_status = "Terminated", termination_date = DateTime.Today, termination_reason = "__CLEAR__" };
                        _syncService.TrackUpdate("employees", empIdInt!.Value, before, after);
                    }
                    UpdateStatus(_language == 0 ? "تم الحذف ✓" : "Deleted ✓", true);
                    LoadData();
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        // ==================== تصدير Excel ====================
        private void ExportToExcel()
        {
            try
            {
                if (_filteredRows.Count == 0)
                {
                    msgs.Show(_language == 0 ? "لا توجد بيانات للتصدير" : "No data to export");
                    return;
                }

                // اختيار الوضع: تفاصيل الموظف كاملةً أو ما يظهر في الجدول فقط
                if (msk_ask.Show(
                        _language == 0
                            ? $"تصدير {_filteredRows.Count:N0} موظف.\n\nكل البيانات = كل حقول ملف الموظف (الهوية والجواز والإقامة والعقد والبنك والسكن ...).\nالأعمدة الظاهرة = أعمدة الجدول الحالية فقط."
                            : $"Export {_filteredRows.Count:N0} employee(s).\n\nAll details = every field of the employee file (ID, passport, residency, contract, bank, housing ...).\nVisible columns = the current grid columns only.",
                        _language == 0 ? "كل البيانات" : "All details",
                        _language == 0 ? "الأعمدة الظاهرة" : "Visible columns"))
                {
                    ExportAllDetails();
                    return;
                }

                // The filter and the default file name choose .csv. The file is plain
                // comma-separated text, and each value is quoted through Quote.
                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "Excel Files (*.csv)|*.csv",
                    FileName = $"Employees_{DateTime.Now:yyyyMMdd}",
                    Title = (_language == 0 ? "تصدير إلى Excel" : "Export to Excel")
                };

                if (dlg.ShowDialog() == true)
                {
                    // Keeps the visible columns in the order shown on screen. Columns whose data
                    // field ExportCol cannot find, or whose field is not in _allData, are left
                    // out. Under HideAmounts, both salary fields are dropped even if their columns
                    // are visible.
                    var exportCols = dgEmployees.Columns
                        .Where(c => c.Visibility == Visibility.Visible)
                        .OrderBy(c => c.DisplayIndex)
                        .Select(c => ExportCol(c))
                        .Where(x => !string.IsNullOrEmpty(x.field) && _allData.Columns.Contains(x.field))
                        // لا تُصدَّر المرتبات لأصحاب صلاحية إخفاء الأرقام المالية
                        .Where(x => !Services.PermissionGate.HideAmounts
                                    || (x.field != "basic_salary" && x.field != "gross_salary"))
                        .ToList();

                    // The first line is the header, built from the columns' current headers, which
                    // follow the active language.
                    var lines = new List<string> { string.Join(",", exportCols.Select(c => Quote(c.header))) };

                    foreach (var r in _filteredRows)
                    {
                        lines.Add(string.Join(",", exportCols.Select(c =>
                        {
                            // Values come from the cached rows in _filteredRows, so the real
                            // salaries are written even while the grid shows bullets. Dates use
                            // yyyy-MM-dd, decimals use N2 with group separators inside the quotes,
                            // and booleans become Yes or an empty cell.
                            var v = r[c.field!];
                            if (v == DBNull.Value) return "\"\"";
                            if (v is DateTime)
                                return Quote(((DateTime)v).ToString("yyyy-MM-dd"));
                            if (v is decimal)
                                return Quote(((decimal)v).ToString("N2"));
                            if (v is bool bv) return Quote(bv ? (_language == 0 ? "نعم" : "Yes") : "");
                            return Quote(v);
                        })));
                    }

                    // Encoding.UTF8 writes a byte order mark, which helps spreadsheet tools read
                    // the Arabic names correctly.
                    File.WriteAllLines(dlg.FileName, lines, Encoding.UTF8);
                    UpdateStatus(_language == 0 ? $"تم التصدير: {_filteredRows.Count} سجل ✓" : $"Exported: {_filteredRows.Count} records ✓", true);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Wraps a value in double quotes and doubles any quote inside it. For example, He said
        /// "hi" becomes "He said ""hi""", and null becomes "".
        /// </summary>
        private string Quote(object? val)
        {
            string s = val?.ToString() ?? "";
            s = s.Replace("\"", "\"\"");
            return $"\"{s}\"";
        }

        // تصدير «كل البيانات»: ملف الموظف كاملاً من قاعدة البيانات
        // (own fields + joined descriptions: القسم/الوظيفة/الدرجة/الجنسية/الكفيل/الشركة الفرعية/جهة الموقع/المدير)،
        // رأس عربي/إنجليزي حسب اللغة، والحقول الأساسية أولاً.
        private void ExportAllDetails()
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Excel Files (*.csv)|*.csv",
                FileName = $"Employees_AllDetails_{DateTime.Now:yyyyMMdd}",
                Title = (_language == 0 ? "تصدير كل البيانات" : "Export all details")
            };
            if (dlg.ShowDialog() != true) return;

            bool ar = _language == 0;
            string nm = ar ? "aname" : "ename";

            // الفلتر الحالي (البطاقات والبحث والقوائم): التصدير لكل الصفوف المفلترة.
            var exCodes = _filteredRows
                .Select(r => r["emp_code"]?.ToString() ?? "")
                .Where(c => c.Length > 0)
                .ToList();
            // Each code becomes an N'...' literal with its quotes doubled, joined by commas. For
            // example, codes 101 and O'Neil give N'101',N'O''Neil'.
            string inList = string.Join(",", exCodes.Select(c => "N'" + c.Replace("'", "''") + "'"));

            // Localized name with an Arabic fallback. In English, Loc("d") gives
            // ISNULL(NULLIF(d.ename, ''), d.aname), so an empty or NULL English name shows the
            // Arabic one.
            string Loc(string alias) => $"ISNULL(NULLIF({alias}.{nm}, ''), {alias}.aname)";
            // e.* brings every employee column, and the x_ aliases add readable names. OUTER APPLY
            // takes the latest active, non-deleted project assignment by start_date, giving at
            // most one project per employee. Work location codes are compared as text, so numeric
            // and text codes can still match.
            string sql = $@"SELECT e.*,
                       {Loc("d")} AS x_department, {Loc("j")} AS x_job_title, {Loc("g")} AS x_job_grade, {Loc("n")} AS x_nationality,
                       {Loc("spn")} AS x_sponsor, {Loc("sub")} AS x_subsidiary, {Loc("wl")} AS x_work_location,
                       ISNULL(NULLIF(m.{(ar ? "full_name_ar" : "full_name_en")}, ''), m.full_name_ar) AS x_manager,
                       prj.project_code AS x_project_code, prj.project_name AS x_project
                  FROM employees e
                  LEFT JOIN departments d ON d.code = e.dept_id
                  LEFT JOIN job_titles j ON j.code = e.job_title_id
                  LEFT JOIN job_grades g ON g.code = e.job_grade_id
                  LEFT JOIN nationalities n ON n.code = e.nationality_id
                  LEFT JOIN sponsors spn ON spn.code = e.sponsor_id
                  LEFT JOIN subsidiaries sub ON sub.code = e.subsidiary_id
                  LEFT JOIN work_locations wl ON CONVERT(NVARCHAR(20), wl.code) = CONVERT(NVARCHAR(20), e.work_location_id)
                  LEFT JOIN employees m ON m.emp_code = e.manager_id
                  OUTER APPLY (SELECT TOP 1 pa.project_code, ISNULL(NULLIF(p.{nm}, ''), ISNULL(p.aname, pa.project_code)) AS project_name
                                 FROM project_manpower_assign pa LEFT JOIN projects p ON p.code = pa.project_code
                                WHERE pa.emp_code = e.emp_code AND pa.status = 'Active'
                                  AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                                ORDER BY pa.start_date DESC) prj
                 WHERE e.emp_code IN ({inList})
                 ORDER BY e.emp_code";
            DataTable dt;
            // If the joined query fails, the plain employees query is used instead. The x_ columns
            // are then missing, and the header ordering below simply finds fewer fields from the
            // front list.
            try { dt = DatabaseHelper.ExecuteQuery(sql); }
            catch { dt = DatabaseHelper.ExecuteQuery("SELECT e.* FROM employees e WHERE e.emp_code IN (" + inList + ") ORDER BY e.emp_code"); }

            // حقول داخلية لا تُصدَّر: المعرّف والصورة وبيانات تفعيل الجهاز والتدقيق وأجزاء الاسم
            var skip = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "Id", "photo_path", "app_device_id", "app_activation_code", "app_activation_date", "app_activation_expiry",
                "Iding", "pc_nm", "company_id", "created_by", "created_date", "modified_by",
                "modified_date", "modified_at", "modified_by_device", "is_deleted",
                "first_name_ar", "second_name_ar", "third_name_ar", "last_name_ar",
                "first_name_en", "second_name_en", "third_name_en", "last_name_en"
            };
            // لأصحاب صلاحية إخفاء الأرقام المالية: لا تُصدَّر أعمدة الرواتب والبدلات
            bool hide = Services.PermissionGate.HideAmounts;
            // Drops internal columns from the skip set and, under HideAmounts, any column whose
            // name contains salary or allowance.
            var cols = dt.Columns.Cast<DataColumn>().Where(c =>
                    !skip.Contains(c.ColumnName)
                    && !(hide && IsSalaryCol(c.ColumnName)))
                .ToList();
            // الحقول الأساسية بترتيب ثابت، الباقي بترتيب الجدول
            string[] front = { "emp_code", "ee_no", "full_name_ar", "full_name_en", "x_department",
                "x_job_title", "x_job_grade", "x_project", "x_project_code", "x_work_location",
                "x_manager", "x_nationality", "x_sponsor", "x_subsidiary" };
            // OrderBy is stable, so listed fields take their index in front (0 to 13) and every
            // other column gets 100 and keeps its query order. For example, x_manager sorts at 10,
            // and an unlisted column like mobile comes after all the listed ones.
            cols = cols.OrderBy(c =>
            {
                int i = Array.FindIndex(front, f => f.Equals(c.ColumnName, StringComparison.OrdinalIgnoreCase));
                return i >= 0 ? i : 100;
            }).ToList();

            var lines = new List<string> { string.Join(",", cols.Select(c => Quote(ExportHeader(c.ColumnName, ar)))) };
            foreach (DataRow r in dt.Rows)
            {
                lines.Add(string.Join(",", cols.Select(c =>
                {
                    var v = r[c];
                    if (v == DBNull.Value) return "\"\"";
                    // A date with no time part prints as yyyy-MM-dd, and any other date adds
                    // HH:mm. Decimals use 0.##, so 1500.50 prints as 1500.5 with no group
                    // separator. Booleans print Yes/No or their Arabic equivalents.
                    if (v is DateTime dv) return Quote(dv.TimeOfDay == TimeSpan.Zero ? dv.ToString("yyyy-MM-dd") : dv.ToString("yyyy-MM-dd HH:mm"));
                    if (v is decimal dm) return Quote(dm.ToString("0.##"));
                    if (v is bool bv) return Quote(bv ? (ar ? "نعم" : "Yes") : (ar ? "لا" : "No"));
                    return Quote(v);
                })));
            }
            // new UTF8Encoding(true) writes the byte order mark, and the status message reports
            // rows × fields, for example 120 employees × 45 fields.
            File.WriteAllLines(dlg.FileName, lines, new UTF8Encoding(true));
            UpdateStatus(ar
                ? $"تم تصدير كل البيانات: {dt.Rows.Count:N0} موظف × {cols.Count} حقل ✓"
                : $"Exported all details: {dt.Rows.Count:N0} employees × {cols.Count} fields ✓", true);
        }

        // عناوين ثنائية اللغة للأعمدة المعروفة، وإلا اسم العمود
        internal static string ExportHeader(string col, bool ar)
        {
            var names = new Dictionary<string, (string ar, string en)>(StringComparer.OrdinalIgnoreCase)
            {
                ["emp_code"] = ("كود الموظف", "Employee Code"),
                ["ee_no"] = ("رقم الموظف", "EE No"),
                ["full_name_ar"] = ("الاسم بالعربى", "Arabic Name"),
                ["full_name_en"] = ("الاسم بالإنجليزى", "English Name"),
                ["x_department"] = ("القسم", "Department"),
                ["x_job_title"] = ("المسمى الوظيفى", "Job Title"),
                ["x_job_grade"] = ("الدرجة", "Grade"),
                ["x_project"] = ("المشروع", "Project"),
                ["x_project_code"] = ("كود المشروع", "Project Code"),
                ["x_work_location"] = ("موقع العمل", "Work Location"),
                ["x_manager"] = ("المدير المباشر", "Direct Manager"),
                ["x_nationality"] = ("الجنسية", "Nationality"),
                ["x_sponsor"] = ("الكفيل", "Sponsor"),
                ["x_subsidiary"] = ("الشركة الفرعية", "Subsidiary"),
                ["gender"] = ("النوع", "Gender"),
                ["birth_date"] = ("تاريخ الميلاد", "Birth Date"),
                ["religion"] = ("الديانة", "Religion"),
                ["national_id"] = ("رقم الهوية / الإقامة", "QID / National ID"),
                ["national_id_expiry"] = ("انتهاء الهوية / الإقامة", "QID Expiry"),
                ["passport_no"] = ("رقم الجواز", "Passport No"),
                ["passport_expiry"] = ("انتهاء الجواز", "Passport Expiry"),
                ["passport_issue_date"] = ("إصدار الجواز", "Passport Issue Date"),
                ["visa_no"] = ("رقم التأشيرة", "Visa No"),
                ["health_card_no"] = ("رقم البطاقة الصحية", "Health Card No"),
                ["health_card_expiry"] = ("انتهاء البطاقة الصحية", "Health Card Expiry"),
                ["prof_license_no"] = ("رقم الترخيص المهنى", "Professional License No"),
                ["prof_license_expiry"] = ("انتهاء الترخيص المهنى", "Professional License Expiry"),
                ["mobile"] = ("الجوال", "Mobile"),
                ["phone"] = ("الهاتف", "Phone"),
                ["email"] = ("البريد", "Email"),
                ["personal_email"] = ("البريد الشخصى", "Personal Email"),
                ["address"] = ("العنوان", "Address"),
                ["hire_date"] = ("تاريخ التعيين", "Hire Date"),
                ["probation_end_date"] = ("نهاية فترة التجربة", "Probation End"),
                ["contract_type"] = ("نوع العقد", "Contract Type"),
                ["contract_start"] = ("بداية العقد", "Contract Start"),
                ["contract_end"] = ("نهاية العقد", "Contract End"),
                ["basic_salary"] = ("الراتب الأساسى", "Basic Salary"),
                ["currency_code"] = ("العملة", "Currency"),
                ["payment_method"] = ("طريقة الدفع", "Payment Method"),
                ["bank_account_no"] = ("رقم الحساب", "Bank Account No"),
                ["iban"] = ("IBAN", "IBAN"),
                ["emp_bank_name"] = ("البنك", "Bank"),
                ["emp_status"] = ("الحالة", "Status"),
                ["is_active"] = ("نشط", "Active"),
                ["termination_date"] = ("تاريخ إنهاء الخدمة", "Termination Date"),
                ["termination_reason"] = ("سبب إنهاء الخدمة", "Termination Reason"),
                ["employment_type"] = ("نوع التوظيف", "Employment Type"),
                ["accommodation_type"] = ("السكن", "Accommodation"),
                ["accommodation_location"] = ("موقع السكن", "Accommodation Location"),
                ["labor_contract_type"] = ("نوع عقد العمل", "Labor Contract Type"),
                ["profession_qid"] = ("المهنة فى الإقامة", "Profession (QID)"),
                ["notes"] = ("ملاحظات", "Notes"),
            };
            return names.TryGetValue(col, out var p) ? (ar ? p.ar : p.en) : col;
        }

        // ==================== أحداث ====================
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change in search text jumps back to page 1, so the results are never shown from
            // a page past the new end.
            _searchText = txtSearch.Text;
            _currentPage = 1;
            // The placeholder is checked for null because TextChanged can fire before every named
            // element has been connected.
            if (txtSearchPlaceholder != null)
                txtSearchPlaceholder.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
            ApplyFilters();
        }

        /// <summary>
        /// Reads all four combos on every change instead of only the sender, so one handler serves
        /// them all. It is skipped before Loaded, while XAML sets the initial selections, and
        /// during FillProjectFilter.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded || _fillingProjects) return;

            if (cmbFilterProject.SelectedItem is ComboBoxItem projectItem)
                _filterProject = projectItem.Tag?.ToString() ?? "All";

            if (cmbFilterStatus.SelectedItem is ComboBoxItem statusItem)
                _filterStatus = statusItem.Tag?.ToString() ?? "All";

            if (cmbFilterDept.SelectedItem is ComboBoxItem deptItem)
            {
                // A Tag that is missing or not numeric, as on the "all departments" item, parses
                // to 0 and turns the department filter off.
                int.TryParse(deptItem.Tag?.ToString(), out _filterDeptId);
            }

            if (cmbFilterSubsidiary.SelectedItem is ComboBoxItem subItem)
                _filterSubsidiary = subItem.Tag?.ToString() ?? "All";

            // Any filter change returns to page 1 before rebuilding the grid.
            _currentPage = 1;
            ApplyFilters();
        }

        // ---- إظهار/إخفاء الراتب ----
        private void BtnToggleSalary_Click(object sender, RoutedEventArgs e)
        {
            // Under HideAmounts the toggle does nothing, so the salaries stay masked even if the
            // button were reached some other way.
            if (Services.PermissionGate.HideAmounts) return;
            _salaryRevealed = !_salaryRevealed;
            txtToggleSalary.Text = _salaryRevealed
                ? (_language == 0 ? "🙈 إخفاء الراتب" : "🙈 Hide Salary")
                : (_language == 0 ? "👁 إظهار الراتب" : "👁 Show Salary");
            // Masked text is written only while a page is built, so the page is rebuilt to show or
            // hide the numbers.
            ApplyFilters(); // يعيد بناء العرض بحسب الحالة
        }

        /// <summary>
        /// Clicking a stat card filters by the status in its Tag. This handler never calls
        /// ApplyFilters itself; it selects the combo item with the same Tag, and the resulting
        /// SelectionChanged runs Filter_Changed, which applies the filter. If no item matches, the
        /// first item is selected instead.
        /// </summary>
        private void StatCard_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border card && card.Tag is string status)
            {
                _filterStatus = status;
                for (int i = 0; i < cmbFilterStatus.Items.Count; i++)
                {
                    if (cmbFilterStatus.Items[i] is ComboBoxItem item && item.Tag?.ToString() == status)
                    {
                        cmbFilterStatus.SelectedIndex = i;
                        return;
                    }
                }
                cmbFilterStatus.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Resetting the text and the combos raises TextChanged and Filter_Changed, which each
        /// re-filter. The fields are then set explicitly and applied once more, so the final state
        /// does not depend on the Tags of the first items.
        /// </summary>
        private void BtnClearFilters_Click(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            cmbFilterStatus.SelectedIndex = 0;
            cmbFilterDept.SelectedIndex = 0;
            cmbFilterSubsidiary.SelectedIndex = 0;
            cmbFilterProject.SelectedIndex = 0;

            _searchText = "";
            _filterStatus = "All";
            _filterDeptId = 0;
            _filterSubsidiary = "All";
            _filterProject = "All";
            _currentPage = 1;

            ApplyFilters();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e) => OpenAddPage();

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Edit needs a selection; without one, a prompt is shown and nothing opens.
            string? id = GetSelectedEmployeeId();
            if (id == null) { msgs.Show(_language == 0 ? "الرجاء اختيار موظف للتعديل" : "Please select an employee to edit"); return; }
            OpenEditPage(id.ToString()!);
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e) => DeleteEmployee();

        private void BtnExportExcel_Click(object sender, RoutedEventArgs e) => ExportToExcel();

        // طباعة كل الصفوف المفلترة بالأعمدة الأساسية عبر معاينة الطباعة الموحدة (App.*)
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++)
                    App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++)
                {
                    App.ssrep_cols_w[i] = 0;
                    App.ssrep_cols_h[i] = -30;
                    App.srep_cols[i] = "";
                }
                for (int i = 0; i <= 2; i++)
                {
                    App.rep_cols_l[i] = App.rep_cols_wl[i] = App.rep_cols_l2[i] = App.rep_cols_wl2[i] = 0;
                }
                for (int i = 1; i <= 6; i++)
                {
                    App.rep_cols_h[i] = 0;
                }

                App.doc_orin = "2";
                // عروض الأعمدة الثمانية (الراتب في الثامن) بإجمالي 29 سم
                App.rep_cols_w[1] = 2;
                App.rep_cols_w[2] = 6.5;
                App.rep_cols_w[3] = 4.5;
                App.rep_cols_w[4] = 4.5;
                App.rep_cols_w[5] = 3;
                App.rep_cols_w[6] = 2.5;
                App.rep_cols_w[7] = 3;
                App.rep_cols_w[8] = 3;
                // الراتب لا يُطبع مع صلاحية إخفاء الأرقام المالية أو إخفاء عموده — عرضه يذهب للاسم
                bool hideSalary = Services.PermissionGate.HideAmounts || colSalary.Visibility != Visibility.Visible;
                // With no salary column, its 3 goes to the name column, which becomes 9.5, so the
                // total stays 29.
                if (hideSalary)
                {
                    App.rep_cols_w[2] += App.rep_cols_w[8];
                    App.rep_cols_w[8] = 0;
                }
                // ضبط مجموع العروض على 29 سم بتعديل عمود الاسم
                double twAll = 0;
                for (int ci = 1; ci <= 8; ci++) twAll += App.rep_cols_w[ci];
                // Corrects only whole-centimetre differences, because the gap is truncated to int
                // before being added to the name column. With the widths above, the sum is already
                // 29 and nothing changes.
                if (twAll != 29) App.rep_cols_w[2] += (int)(29 - twAll);

                // رقم الموظف بدل الكود إن كان عمود الكود مخفياً وعمود رقم الموظف ظاهراً
                bool codeIsEeNo = colCode.Visibility != Visibility.Visible && colEeNo.Visibility == Visibility.Visible;
                App.rep_cols[1] = (codeIsEeNo ? colEeNo.Header : colCode.Header)?.ToString() ?? "";
                App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDept.Header?.ToString() ?? "";
                App.rep_cols[4] = colJobTitle.Header?.ToString() ?? "";
                App.rep_cols[5] = colMobile.Header?.ToString() ?? "";
                App.rep_cols[6] = colHireDate.Header?.ToString() ?? "";
                App.rep_cols[7] = colStatus.Header?.ToString() ?? "";
                App.rep_cols[8] = hideSalary ? "" : (colSalary.Header?.ToString() ?? "");

                // Copies every filtered row, not just the visible page, into a separate table, so
                // the report does not depend on paging.
                var dtCur = _allData.Clone();
                foreach (var dr in _filteredRows) dtCur.ImportRow(dr);

                // مصفوفات بيانات التقرير بعدد الصفوف + 1
                int n = dtCur.Rows.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n];
                App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n];
                App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n];
                App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n];
                App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n];
                App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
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

                for (int i = 0; i < dtCur.Rows.Count; i++)
                {
                    DataRow dr = dtCur.Rows[i];
                    string? empCode = dr["emp_code"]?.ToString();
                    // Stops at the first row with a blank emp_code, so that row and all later rows
                    // stay out of the report.
                    if (string.IsNullOrWhiteSpace(empCode)) break;

                    // Falls back to emp_code for employees whose EE No is blank, even in EE No
                    // mode.
                    App.data1[i] = (codeIsEeNo && !string.IsNullOrWhiteSpace(dr["ee_no"]?.ToString()))
                        ? dr["ee_no"].ToString()
                        : empCode;
                    App.data2[i] = dr["full_name"]?.ToString()?.Trim() ?? "";
                    App.data3[i] = dr["dept_name"]?.ToString()?.Trim() ?? "";
                    App.data4[i] = dr["job_title_name"]?.ToString()?.Trim() ?? "";
                    App.data5[i] = dr["mobile"]?.ToString()?.Trim() ?? "";
                    App.data6[i] = dr["hire_date"] != DBNull.Value ? Convert.ToDateTime(dr["hire_date"]).ToString("yyyy-MM-dd") : "";
                    // Prints the localized status text added by LoadDataCore, and falls back to
                    // the raw emp_status when that column is missing.
                    App.data7[i] = dtCur.Columns.Contains("status_display") ? (dr["status_display"]?.ToString() ?? "") : (dr["emp_status"]?.ToString() ?? "");
                    App.data8[i] = hideSalary ? "" : (dr["basic_salary"] != DBNull.Value ? Convert.ToDecimal(dr["basic_salary"]).ToString("N2") : "0");
                }

                // تصفير الأعمدة غير المستخدمة
                for (int i = 9; i <= 26; i++)
                {
                    App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0;
                }
                App.ReportName = txtPageTitle.Text;
                var pv = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode);
                pv.ShowDialog();
            }
            catch (Exception ex)
            {
                msgs.Show((_language == 0 ? "❌ تعذّرت الطباعة: " : "❌ Print failed: ") + ex.Message);
            }
        }

        /// <summary>
        /// Runs through the same single-load guard, so clicking repeatedly queues at most one extra
        /// pass.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

        // ---- التفعيل الجماعى ----
        private void BtnBulkActivation_Click(object sender, RoutedEventArgs e)
        {
            var w = new BulkActivationWindow { Owner = Window.GetWindow(this) };
            w.ShowDialog();
            LoadData();
        }

        /// <summary>
        /// Double-click opens the edit form when "open for edit" is checked, and the profile
        /// otherwise. Nothing happens if no row is selected.
        /// </summary>
        private void DgEmployees_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var id = GetSelectedEmployeeId(); if (id == null) return;
            // مع «فتح للتعديل» يفتح الدبل-كليك تعديل بيانات الموظف، وإلا ملف الموظف
            if (chkEditMode.IsChecked == true) OpenEditPage(id.ToString()!);
            else OpenProfilePage(id.ToString()!);
        }

        /// <summary>
        /// Edit and Delete stay disabled until a row is selected. Rebinding a page clears the
        /// selection and disables them again.
        /// </summary>
        private void DgEmployees_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool hasSelection = dgEmployees.SelectedItem != null;
            btnEdit.IsEnabled = hasSelection;
            btnDelete.IsEnabled = hasSelection;
        }

        // Pagination
        private void BtnFirstPage_Click(object sender, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Prev and Next move only inside the valid range, and ApplyFilters clamps the page again
        /// anyway.
        /// </summary>
        private void BtnPrevPage_Click(object sender, RoutedEventArgs e) { if (_currentPage > 1) _currentPage--; ApplyFilters(); }
        private void BtnNextPage_Click(object sender, RoutedEventArgs e) { if (_currentPage < _totalPages) _currentPage++; ApplyFilters(); }
        /// <summary>
        /// Jumps to the page count from the last filter run.
        /// </summary>
        private void BtnLastPage_Click(object sender, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }

        /// <summary>
        /// A new page size restarts at page 1. An item whose Tag is not a number is ignored and
        /// keeps the current size.
        /// </summary>
        private void CmbPageSize_Changed(object sender, SelectionChangedEventArgs e)
        {
            // قبل التحميل لا تكون عناصر الشاشة جاهزة
            if (!IsLoaded) return;
            if (cmbPageSize.SelectedItem is ComboBoxItem item)
            {
                if (int.TryParse(item.Tag?.ToString(), out int size))
                {
                    _pageSize = size;
                    _currentPage = 1;
                    ApplyFilters();
                }
            }
        }

        // ---- أزرار الشريط ----
        private void BtnHelp_Click(object sender, RoutedEventArgs e) =>
            new Windows.EmployeesListHelpWindow(_language)
            {
                Owner = Window.GetWindow(this)
            }.ShowDialog();

        /// <summary>
        /// Only collapses this control; its data and filters stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // يخفي الشاشة فقط — تبقى مفتوحة
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closes through the hosting desktop window when there is one. Otherwise it clears the
        /// parent ContentControl, which detaches this page.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d)
                d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        // ==================== الحالة والثيم ====================
        private void UpdateStatus(string message, bool isSuccess)
        {
            // إشعار Toast بالإضافة إلى شريط الحالة
            try { Work_Hub.Helpers.Toast.Status(this, message, isSuccess); } catch { /* صامت */ }
            txtStatus.Text = message;
            // The indicator colour is chosen by success and parsed from hex on each call.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the brushes stored in this control's own resources, keyed by name. Elements
        /// that look these keys up dynamically repaint with the new theme. The mode is stored so
        /// the print preview opens in the same theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
                Resources["RowAlternateBrush"] = ToBrush("#273548");
                Resources["RowHoverBrush"] = ToBrush("#334155");
                Resources["GridSelectedBrush"] = ToBrush("#1E3A5F");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
                Resources["RowAlternateBrush"] = ToBrush("#F8FAFC");
                Resources["RowHoverBrush"] = ToBrush("#F8FAFC");
                Resources["GridSelectedBrush"] = ToBrush("#DBEAFE");
            }
        }

        private SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction and every label, column header and filter item for the current
        /// language. It runs once, from the constructor, before the column layout is read, so the
        /// columns dialog shows translated headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "قائمة الموظفين";
                txtPageSubtitle.Text = "إدارة بيانات الموظفين";
                txtTotalLabel.Text = " موظف";
                lblStatTotal.Text = "الإجمالي"; lblStatActive.Text = "نشط"; lblStatLeave.Text = "إجازة"; lblStatTerminated.Text = "منتهي"; lblStatResigned.Text = "مستقيل";
                txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtDeleteBtn.Text = "حذف";
                txtBulkActivationBtn.Text = "تفعيل جماعي";
                chkEditMode.Content = "فتح للتعديل";
                chkEditMode.ToolTip = "عند التفعيل: الدبل-كليك يفتح تعديل بيانات الموظف بدل ملف الموظف";
                // The toggle text follows the current reveal state, not a fixed default.
                txtToggleSalary.Text = _salaryRevealed ? "🙈 إخفاء الراتب" : "👁 إظهار الراتب";
                itemAllSubs.Content = "كل الشركات"; itemAllDepts.Content = "كل الأقسام"; itemAllStatus.Content = "كل الحالات"; itemAllProjects.Content = "كل المشاريع";
                colNationality.Header = "الجنسية"; colPayCategory.Header = "فئة الدفع"; colPassportNo.Header = "رقم الجواز";
                itemFilterActive.Content = "نشط"; itemFilterLeave.Content = "في إجازة"; itemFilterSuspended.Content = "موقوف"; itemFilterTerminated.Content = "منتهي"; itemFilterResigned.Content = "مستقيل";
                colCode.Header = "الكود"; colEeNo.Header = "رقم الموظف"; colName.Header = "الاسم"; colSubsidiary.Header = "الشركة";
                colDept.Header = "القسم"; colJobTitle.Header = "المسمى الوظيفي";
                colSponsor.Header = "الكفيل"; colWorkerCat.Header = "فئة العمالة"; colLaw.Header = "قانون العمل"; colHealthCardNo.Header = "البطاقة الصحية"; colHealthCardExpiry.Header = "انتهاء البطاقة الصحية";
                colMobile.Header = "الجوال"; colHireDate.Header = "تاريخ التعيين"; colStatus.Header = "الحالة";
                colSalary.Header = "الراتب"; colGross.Header = "إجمالي الراتب"; colExitPermit.Header = "خروجية";
                colProject.Header = "المشروع"; colQidNo.Header = "رقم البطاقة الشخصية"; colQidExpiry.Header = "انتهاء البطاقة الشخصية";
                txtColumnsBtn.Text = "⚙ الأعمدة";
                txtEmptyMessage.Text = "لا توجد بيانات"; txtEmptyHint.Text = "اضغط على 'إضافة' لإضافة موظف جديد";
                txtSearchPlaceholder.Text = "🔍 بحث بالاسم أو الكود...";
                txtShowingLabel.Text = "عرض"; txtRowsLabel.Text = " سطر";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employees List";
                txtPageSubtitle.Text = "Manage employee data";
                txtTotalLabel.Text = " employees";
                lblStatTotal.Text = "Total"; lblStatActive.Text = "Active"; lblStatLeave.Text = "On Leave"; lblStatTerminated.Text = "Terminated"; lblStatResigned.Text = "Resigned";
                txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtDeleteBtn.Text = "Delete";
                txtBulkActivationBtn.Text = "Bulk Activation";
                chkEditMode.Content = "Open for Edit";
                chkEditMode.ToolTip = "When enabled: double-click opens the employee edit form instead of the profile";
                txtToggleSalary.Text = _salaryRevealed ? "🙈 Hide Salary" : "👁 Show Salary";
                itemAllSubs.Content = "All Companies"; itemAllDepts.Content = "All Departments"; itemAllStatus.Content = "All Status"; itemAllProjects.Content = "All Projects";
                colNationality.Header = "Nationality"; colPayCategory.Header = "Pay Category"; colPassportNo.Header = "Passport No";
                itemFilterActive.Content = "Active"; itemFilterLeave.Content = "On Leave"; itemFilterSuspended.Content = "Suspended"; itemFilterTerminated.Content = "Terminated"; itemFilterResigned.Content = "Resigned";
                colCode.Header = "Code"; colEeNo.Header = "EE No"; colName.Header = "Name"; colSubsidiary.Header = "Company";
                colDept.Header = "Department"; colJobTitle.Header = "Job Title";
                colSponsor.Header = "Sponsor"; colWorkerCat.Header = "Worker Category"; colLaw.Header = "Labor Law"; colHealthCardNo.Header = "Health Card No"; colHealthCardExpiry.Header = "Health Card Expiry";
                colMobile.Header = "Mobile"; colHireDate.Header = "Hire Date"; colStatus.Header = "Status";
                colSalary.Header = "Salary"; colGross.Header = "Gross Salary"; colExitPermit.Header = "Exit Permit";
                colProject.Header = "Project"; colQidNo.Header = "QID No"; colQidExpiry.Header = "QID Expiry";
                txtColumnsBtn.Text = "⚙ Columns";
                txtEmptyMessage.Text = "No data found"; txtEmptyHint.Text = "Click 'Add' to add a new employee";
                txtSearchPlaceholder.Text = "🔍 Search by name or code...";
                txtShowingLabel.Text = "Show"; txtRowsLabel.Text = " rows";
                txtStatus.Text = "Ready";
            }
        }

        // ================== إظهار/إخفاء الأعمدة ==================
        // عنوان العمود وحقل البيانات المقابل له للتصدير
        private (string header, string? field) ExportCol(DataGridColumn c)
        {
            // الحالة تُصدَّر بنصّها المعروض، والمرتبات بقيمها الحقيقية لا المخفية بالنجوم
            string? f = c == colStatus ? "status_display"
                     : c == colSalary ? "basic_salary"
                     : c == colGross ? "gross_salary"
                     : c == colExitPermit ? "requires_exit_permit"
                     : (c as DataGridBoundColumn)?.Binding is Binding b ? b.Path?.Path
                     : null;
            return (c.Header?.ToString() ?? "", f);
        }

        // أعمدة الرواتب والبدلات (حسب اسم العمود)
        static bool IsSalaryCol(string key) =>
            key.Contains("salary", StringComparison.OrdinalIgnoreCase)
            || key.Contains("allowance", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Registers the columns that layouts may control, records their XAML visibility as
        /// defaults, keeps the XAML order for resets, and applies the saved layout. colName is
        /// never registered, so it cannot be hidden, and the salary columns are skipped under
        /// HideAmounts.
        /// </summary>
        private void InitColumnLayout()
        {
            _layoutCols.Clear();
            _layoutDefaults.Clear();
            // Later registration under the same key would overwrite both the column and its
            // default, because the dictionaries are keyed by layout key.
            void Reg(string k, DataGridColumn c) { _layoutCols[k] = c; _layoutDefaults[k] = c.Visibility == Visibility.Visible; }
            Reg("code", colCode);
            Reg("ee_no", colEeNo);
            Reg("project", colProject);
            if (cmbFilterSubsidiary.Visibility == Visibility.Visible) Reg("subsidiary", colSubsidiary);
            Reg("sponsor", colSponsor);
            Reg("worker_category", colWorkerCat);
            Reg("labor_law", colLaw);
            Reg("qid_no", colQidNo);
            Reg("qid_expiry", colQidExpiry);
            Reg("health_card_no", colHealthCardNo);
            Reg("health_card_expiry", colHealthCardExpiry);
            Reg("department", colDept);
            Reg("job_title", colJobTitle);
            Reg("nationality", colNationality);
            Reg("pay_category", colPayCategory);
            Reg("passport_no", colPassportNo);
            Reg("mobile", colMobile);
            Reg("hire_date", colHireDate);
            Reg("status", colStatus);
            Reg("exit_permit", colExitPermit);
            if (!Services.PermissionGate.HideAmounts)
            {
                Reg("salary", colSalary);
                Reg("gross", colGross);
            }
            // Captured before any saved order is applied, so it holds the XAML order that
            // ApplyColumnOrder falls back to.
            _defaultOrder = dgEmployees.Columns.ToList(); // ترتيب الشاشة المصمّم أصلاً (للاسترجاع عند إلغاء إعداد الشركة)
            ApplyColumnLayout();
        }

        // ترتيب الأعمدة من الحفظ: يُطبَّق عند وجود علامة الترتيب فقط
        // عمود «الاسم» غير قابل للإخفاء ويُمثَّل بالعلامة نفسها.
        private void ApplyColumnOrder(Dictionary<string, bool> eff)
        {
            bool hasOrder = eff.ContainsKey(OrderMarker);
            if (!hasOrder && !_orderApplied) return; // لا ترتيب محفوظ ولا مطبّق — الترتيب الحالي هو المصمّم
            if (!dgEmployees.IsLoaded) // الجدول لم يُحمَّل بعد — يُطبَّق عند التحميل
            {
                RoutedEventHandler? once = null;
                once = (_, _) =>
                {
                    dgEmployees.Loaded -= once;
                    ApplyColumnOrder(eff);
                };
                dgEmployees.Loaded += once;
                return;
            }

            var ordered = new List<DataGridColumn>();
            if (hasOrder)
            {
                // Columns follow the order in which eff yields its keys, and the marker stands for
                // the name column. For example, keys status, name, code place status at 0, colName
                // at 1 and colCode at 2, with every other column following in the XAML order.
                foreach (var k in eff.Keys)
                {
                    if (k.Equals(OrderMarker, StringComparison.OrdinalIgnoreCase))
                        ordered.Add(colName);
                    else if (_layoutCols.TryGetValue(k, out var c))
                        ordered.Add(c);
                }
            }
            // Columns missing from the saved keys keep their XAML order after the saved ones, so
            // every column gets a unique DisplayIndex.
            ordered.AddRange(_defaultOrder.Where(c => !ordered.Contains(c)));
            for (int i = 0; i < ordered.Count; i++) ordered[i].DisplayIndex = i;
            _orderApplied = hasOrder;
        }

        // قيمة الحفظ: إن كان الترتيب محفوظاً يُحفظ الاختيار بترتيب الأعمدة الحالي مع علامة «الاسم»،
        // وإلا الاختيار وحده.
        private string LayoutPayload(Dictionary<string, bool> selection)
        {
            if (!Services.GridColumnLayout.Effective(LayoutKey).ContainsKey(OrderMarker))
                return Services.GridColumnLayout.Serialize(selection);
            // يُحفظ ترتيب الأعمدة كما يظهر الآن + علامة «الاسم» (غير قابلة للإخفاء)
            var byCol = _layoutCols.ToDictionary(kv => kv.Value, kv => kv.Key);
            var sel = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in dgEmployees.Columns.OrderBy(c => c.DisplayIndex))
            {
                if (c == colName) sel[OrderMarker] = true;
                else if (byCol.TryGetValue(c, out var k) && selection.TryGetValue(k, out var on)) sel[k] = on;
            }
            return Services.GridColumnLayout.Serialize(sel);
        }

        // وضع مختصر: رقم الموظف / الاسم / الوظيفة / الجنسية / تاريخ التعيين /
        // المشروع / فئة الدفع / الكفيل / رقم البطاقة / الجواز / الحالة؛ الباقي مخفي.
        private static readonly string[] CompactLayout =
        {
            "ee_no", "name", "job_title", "nationality", "hire_date",
            "project", "pay_category", "sponsor", "qid_no", "passport_no", "status"
        };

        // كل عمود خارج الوضع المختصر يُحفظ مخفياً
        private string CompactLayoutPayload()
        {
            // Every registered column outside the compact list is saved as hidden. For example,
            // code, department, mobile and the salary columns get false, and the compact keys get
            // true.
            var sel = CompactLayout.ToDictionary(k => k, _ => true, StringComparer.OrdinalIgnoreCase);
            foreach (var k in _layoutCols.Keys)
                if (!sel.ContainsKey(k)) sel[k] = false;
            return Services.GridColumnLayout.Serialize(sel);
        }

        /// <summary>
        /// Applies the effective layout: the saved value per key, or else the XAML default. The
        /// salary toggle is shown only when at least one salary column is visible, and the order
        /// step comes last.
        /// </summary>
        private void ApplyColumnLayout()
        {
            var eff = Services.GridColumnLayout.Effective(LayoutKey);
            foreach (var (k, c) in _layoutCols)
            {
                bool on = eff.TryGetValue(k, out var v) ? v : _layoutDefaults[k];
                c.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
            }
            if (!Services.PermissionGate.HideAmounts)
            {
                btnToggleSalary.Visibility = (colSalary.Visibility == Visibility.Visible || colGross.Visibility == Visibility.Visible)
                    ? Visibility.Visible : Visibility.Collapsed;
            }
            ApplyColumnOrder(eff); // ترتيب الأعمدة — يُطبَّق عند وجود علامة الترتيب فقط
        }

        /// <summary>
        /// Opens the columns dialog with the registered columns in their current order, then saves
        /// the chosen action as a user or company layout and re-applies it. Any save failure
        /// reports its error and returns before re-applying, so the grid stays as it was.
        /// </summary>
        private void BtnColumns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // كل الأعمدة بترتيبها الحالي في الجدول
                var columns = _layoutCols
                    .OrderBy(kv => kv.Value.DisplayIndex)
                    .Select(kv => (kv.Key, (kv.Value.Header?.ToString() ?? kv.Key),
                                   kv.Value.Visibility == Visibility.Visible))
                    .ToList();
                // Tells the dialog whether user and company layouts exist, which decides the reset
                // and clear actions it can offer.
                bool hasUser = Services.GridColumnLayout.GetUser(LayoutKey) != null;
                bool hasCompany = Services.GridColumnLayout.GetCompany(LayoutKey) != null;
                // عرض رقم الموظف عام لكل المستخدمين والشاشات، محفوظ كإعداد شركة بالمفتاح employee_no_display
                bool eeNoOn = Helpers.EmpNoDisplay.Enabled;
                var dlg = new Services.GridColumnsDialog(columns, _language,
                    Services.PermissionGate.IsAdmin, hasUser, hasCompany,
                    (_language == 0 ? "عرض الرقم الوظيفى (EE No) بدل كود البرنامج فى كل الشاشات — لكل المستخدمين" : "Show the Employee No. (EE No) instead of the system code on all screens — all users", eeNoOn),
                    (_language == 0 ? "تطبيق التخطيط المختصر كافتراضى للشركة (رقم الموظف، الاسم، المسمى، الجنسية، تاريخ التعيين، المشروع، فئة الدفع، الكفيل، رقم البطاقة، الجواز، الحالة)"
                                    : "Apply the compact layout as company default (EE No, Name, Job Title, Nationality, Hire Date, Project, Pay Category, Sponsor, QID No, Passport No, Status)"))
                {
                    Owner = Window.GetWindow(this)
                };
                if (dlg.ShowDialog() != true) return;

                // خيار رقم الموظف يُحفظ للشركة عند تغييره (للمسؤول فقط)
                if (Services.PermissionGate.IsAdmin && dlg.CompanyOptionValue is bool newEeNoComp && newEeNoComp != eeNoOn)
                {
                    if (Services.GridColumnLayout.SetCompany("employee_no_display", newEeNoComp ? "ee_no" : null, _syncService, out string empEeErr))
                    { Helpers.EmpNoDisplay.Invalidate(); UpdateStatus(_language == 0 ? "تم حفظ عرض رقم الموظف — يظهر عند فتح الشاشات من جديد ✓" : "Employee No. display saved — applies when screens are reopened ✓", true); }
                    else UpdateStatus(empEeErr, false);
                }

                switch (dlg.Action)
                {
                    case Services.GridColumnsDialog.DialogAction.ApplyPreset:
                        // The compact preset is a company-wide setting, so non-admins return
                        // without changing anything.
                        if (!Services.PermissionGate.IsAdmin) return;
                        if (Services.GridColumnLayout.SetCompany(LayoutKey, CompactLayoutPayload(), _syncService, out string compErr))
                        {
                            // Removes this user's own layout after a company save, because a user
                            // layout would otherwise keep hiding the new company default for this
                            // user.
                            Services.GridColumnLayout.SetUser(LayoutKey, null);
                            UpdateStatus(_language == 0 ? "تم تطبيق التخطيط المختصر للشركة — يصل لكل الأجهزة مع المزامنة ✓" : "Compact layout applied for the company — it reaches all devices with sync ✓", true);
                        }
                        else { UpdateStatus(compErr, false); return; }
                        break;
                    case Services.GridColumnsDialog.DialogAction.SaveUser:
                        // A selection with every column hidden is refused, because the grid would
                        // then show only the name column.
                        if (!dlg.Selection.Values.Any(v => v)) { msgs.Show(_language == 0 ? "اختر عموداً واحداً على الأقل" : "Select at least one column"); return; }
                        Services.GridColumnLayout.SetUser(LayoutKey, LayoutPayload(dlg.Selection));
                        UpdateStatus(_language == 0 ? "تم حفظ الأعمدة لك ✓" : "Columns saved for you ✓", true);
                        break;
                    case Services.GridColumnsDialog.DialogAction.SaveCompany:
                        if (!dlg.Selection.Values.Any(v => v)) { msgs.Show(_language == 0 ? "اختر عموداً واحداً على الأقل" : "Select at least one column"); return; }
                        if (Services.GridColumnLayout.SetCompany(LayoutKey, LayoutPayload(dlg.Selection), _syncService, out string saveErr))
                        {
                            Services.GridColumnLayout.SetUser(LayoutKey, null); // يعود المستخدم لإعداد الشركة الجديد
                            UpdateStatus(_language == 0 ? "تم حفظ الأعمدة كافتراضى للشركة — تصل لكل الأجهزة مع المزامنة ✓" : "Saved as the company default — it reaches all devices with sync ✓", true);
                        }
                        else { UpdateStatus(saveErr, false); return; }
                        break;
                    case Services.GridColumnsDialog.DialogAction.ResetUser:
                        // Deleting the user layout makes the company layout, or the XAML defaults,
                        // take effect again.
                        Services.GridColumnLayout.SetUser(LayoutKey, null);
                        UpdateStatus(_language == 0 ? "تمت العودة لإعداد الشركة ✓" : "Back to the company layout ✓", true);
                        break;
                    case Services.GridColumnsDialog.DialogAction.ClearCompany:
                        // Removes the company layout. If an order had been applied,
                        // ApplyColumnLayout then restores the XAML order through _orderApplied.
                        if (Services.GridColumnLayout.SetCompany(LayoutKey, null, _syncService, out string clearErr))
                            UpdateStatus(_language == 0 ? "تم إلغاء إعداد الشركة ✓" : "Company layout removed ✓", true);
                        else { UpdateStatus(clearErr, false); return; }
                        break;
                }
                // Re-reads the effective layout so that visibility, the salary toggle and the
                // order all reflect what was just saved.
                ApplyColumnLayout();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
    }
}
