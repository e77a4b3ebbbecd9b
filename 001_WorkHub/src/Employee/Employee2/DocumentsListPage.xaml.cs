/*
 * Shows one list of employee documents with counts by expiry state, filters, paging and print.
 * LoadData reads employee_documents rows joined to employee names and appends one display row per
 * dated field from the employee file, marked src = "file". It then loads each employee's current
 * project, rebuilds the type and project lists from the loaded rows, and runs ApplyFilters.
 * ApplyFilters walks every row, counts it by expiry state, builds DocumentRow items and binds one
 * page to the grid. Add, edit, delete, import and print read or refresh this shared state. Edit,
 * delete and open are refused for employee-file rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee2
{
    public partial class DocumentsListPage : UserControl, IThemeable
    {
        // ── البيانات ──
        private DataTable _allData = new DataTable();
        /// <summary>
        /// Every row that passed all filters, across all pages. The grid gets only the current
        /// page's slice, while print uses the whole list.
        /// </summary>
        private List<DocumentRow> _filteredData = new List<DocumentRow>();
        /// <summary>
        /// Stays null when there is no connection string or construction throws. A delete then
        /// skips sync tracking through the null-conditional call.
        /// </summary>
        private SyncService? _syncService;

        // Pagination
        private int _currentPage = 1;
        /// <summary>
        /// Replaced by PageSize_Changed with the number shown in the page-size combo.
        /// </summary>
        private int _pageSize = 25;
        /// <summary>
        /// Recomputed on every ApplyFilters, never below 1. BtnNext and BtnLast read the value from
        /// the last run.
        /// </summary>
        private int _totalPages = 1;

        /// <summary>
        /// 0 selects Arabic text and the full_name_ar column everywhere in this page; any other
        /// value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Empty means no card filter; otherwise "Valid", "Expiring" or "Expired", taken from the
        /// clicked card's Tag. "All" is never stored; StatCard_Click turns it into an empty string.
        /// </summary>
        private string _statFilter = ""; // فلتر بالضغط على البطاقة

        // أسماء أشهر أنواع المستندات = القيم الفعلية لعمود doc_type. أي نوع آخر موجود
        // في البيانات يُضاف تلقائياً من القيم الفعلية في FillFilterLists —
        // فلا يختفي أي مستند من فلتر "النوع" المعروض للمستخدم.
        private static readonly string[] KnownDocTypes =
        {
            "Passport", "QID", "Visa", "DrivingLicense", "HealthCard", "Degree", "Experience",
            "Contract", "Medical", "HealthCertificate", "PassportCustody", "Investigation",
            "WarningLetter", "JoiningRejoining", "BankDetails", "EmergencyLeave",
            "VacationsSettlement", "FinalSettlement", "AirTicket", "MobilityTransferIncrement",
            "GeneralRequests", "Evaluation", "CV", "OfferLetter", "JobDescription",
            "AdvanceGratuity", "ProfLicense", "Other"
        };

        // كود واسم المشروع النشط لكل موظف — يُحمَّل مع كل تحميل للبيانات
        // لتعبئة فلتر المشروع والفلترة به.
        private readonly Dictionary<string, (string Code, string Name)> _empProjects = new(StringComparer.OrdinalIgnoreCase);

        // ── كتم تفاعل الفلاتر أثناء تعبئة القائمتين ──
        // تعبئة ComboBox تُطلق SelectionChanged، فلا تُعاد الفلترة أثناء بناء القائمة —
        // الفلترة تتم فقط عند تغيير المستخدم للاختيار.
        private bool _fillingFilters;

        /// <summary>
        /// Reads language and theme from App once, so later App changes reach this page only
        /// through ApplyTheme calls.
        /// </summary>
        public DocumentsListPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // ─── فحص الصلاحية: صفحة مستندات الموظفين تحت قسم الموظفين.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            // SyncService اختياري — يُتجاهل إن تعذّر إنشاؤه
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Reached only when PermissionGate.RequireAccess allows the page; otherwise it stays
            // without texts, theme or data.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Runs before the control is loaded, so IsLoaded is false and Filter_Changed ignores
            // the selection events raised while the combos are first filled.
            LoadData();
            // أزرار الإضافة/التعديل/الحذف تخضع لصلاحيات المستخدم على قسم الموظفين
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        /// <summary>
        /// Rebuilds everything from the database in a fixed order: documents, file rows, projects,
        /// filter lists, filtered view, then the status line.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Picks the Arabic or English employee name column, returned as emp_name.
                string nameField = _language == 0 ? "full_name_ar" : "full_name_en";
                // The WHERE clause comes from DocumentExpiryService and filters on the joined
                // employees alias e. Rows are ordered by employee, then newest first. ApplyFilters
                // keeps this order, and employee-file rows appended later come after all stored
                // documents.
                string sql = $@"
                    SELECT d.*, e.{nameField} as emp_name
                    FROM employee_documents d
                    LEFT JOIN employees e ON d.emp_id = e.emp_code
                    WHERE {DocumentExpiryService.ActiveEmpWhere("e")}
                    ORDER BY d.emp_id, d.created_date DESC";
                // Replaces the table on every load, so file rows appended by an earlier load are
                // dropped and added again fresh.
                _allData = DatabaseHelper.ExecuteQuery(sql);
                // حقول ملف الموظف ذات تاريخ الانتهاء تُضاف كسطور عرض
                AppendEmployeeFileDocs();

                // Must run before FillFilterLists and ApplyFilters, because the project list and
                // the project filter both read _empProjects through EmpProject.
                bool projectsOk = LoadEmployeeProjects();
                FillFilterLists();   // قبل ApplyFilters — يعبّئ قائمة "النوع" من القيم الفعلية
                ApplyFilters();
                // The count is every row in _allData, file rows included, before any filter.
                string msg = _language == 0 ? $"تم تحميل {_allData.Rows.Count} مستند" : $"Loaded {_allData.Rows.Count} documents";
                // فشل تحميل المشاريع لا يخفي رسالة التحميل — يُضاف إليها
                UpdateStatus(projectsOk ? msg : msg + (_language == 0 ? " — تعذّر تحميل المشاريع" : " — projects could not be loaded"), projectsOk);
            }
            catch (Exception ex)
            {
                // An exception anywhere above shows its message with the red indicator. The grid
                // keeps whatever the last completed ApplyFilters bound.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>يحمّل المشروع النشط الذي يعمل عليه كل موظف — false عند تعذّر القراءة.</summary>
        private bool LoadEmployeeProjects()
        {
            // Cleared first, so a failed query leaves an empty map. Then no row has a project and
            // the project list holds only its first fixed item.
            _empProjects.Clear();
            try
            {
                // Picks the Arabic or English project name column. The SQL falls back to aname and
                // then to the project code when that name is empty.
                string nameCol = _language == 0 ? "aname" : "ename";
                // كود المشروع يُقرأ من سجل التعيين نفسه (project_code) وليس من جدول المشاريع —
                // فيبقى الكود حتى لو لم يعد المشروع موجوداً في projects.
                string sql = $@"SELECT e.emp_code, prj.project_code, prj.project_name
                    FROM employees e
                    CROSS APPLY (SELECT TOP 1 ISNULL(NULLIF(p.{nameCol},''), ISNULL(p.aname, pa.project_code)) AS project_name,
                                        CONVERT(NVARCHAR(50), pa.project_code) AS project_code
                                   FROM project_manpower_assign pa LEFT JOIN projects p ON p.code = pa.project_code
                                  WHERE pa.emp_code = e.emp_code AND pa.status = 'Active'
                                    AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                                  ORDER BY pa.start_date DESC) prj";
                // CROSS APPLY with TOP 1 ordered by start_date DESC keeps only the latest active,
                // non-deleted assignment per employee; employees without one produce no row. Keys
                // are trimmed and compared ignoring case.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(sql).Rows)
                    _empProjects[r["emp_code"]?.ToString()?.Trim() ?? ""] = (r["project_code"]?.ToString()?.Trim() ?? "", r["project_name"]?.ToString() ?? "");
                // True only when the query and the map fill both completed. LoadData uses this to
                // add a warning to its status text.
                return true;
            }
            catch { return false; }
        }

        // ── تعبئة قائمتي "النوع" و"المشروع" بالقيم الفعلية الموجودة في البيانات ──
        private void FillFilterLists()
        {
            // Display names are sorted culture-aware and case-insensitive, so Arabic and English
            // labels both order naturally.
            var nameComparer = StringComparer.CurrentCultureIgnoreCase;

            // نوع المستند = القيم الفعلية لعمود doc_type كما هي: _allData يحوي سطور
            // employee_documents نفسها + سطور ملف الموظف، وكل نوع غير معروف يُضاف كبند خاص.
            var distinctTypes = _allData.AsEnumerable()
                .Select(r => r["doc_type"]?.ToString()?.Trim() ?? "")
                .Where(t => t.Length > 0 && !KnownDocTypes.Contains(t, StringComparer.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase);
            // All known types are always listed, even with no rows. Any other doc_type found in
            // the data is added under its raw text, and "Other" is sorted last. Example: a row
            // with doc_type "Permit" adds an item with Code "Permit" and Display "Permit". A row
            // with "passport" adds nothing, because it matches "Passport" ignoring case and is
            // filtered under that item. The tuple names Display and Name differ, but C# tuple
            // names do not affect the conversion.
            var typeItems = KnownDocTypes.Concat(distinctTypes)
                .Select(t => (Code: t, Display: GetTypeDisplay(t)))
                .OrderBy(t => t.Code == "Other" ? 1 : 0).ThenBy(t => t.Display, nameComparer);
            FillCombo(cmbDocTypeFilter, typeItems);

            // Lists only projects that at least one loaded row belongs to. Each code comes from an
            // _empProjects value, so First always finds a match for the name. Distinct here
            // compares codes case-sensitively.
            var projectItems = _allData.AsEnumerable()
                .Select(r => EmpProject(r).Code).Where(c => c.Length > 0)
                .Distinct()
                .Select(c => (Code: c, Name: _empProjects.Values.First(p => p.Code == c).Name))
                .OrderBy(p => p.Name, nameComparer);
            FillCombo(cmbProjectFilter, projectItems);
        }

        /// <summary>يعبّئ قائمة منسدلة للفلترة — يحفظ الاختيار الحالي (بالكود، لا بالموضع)
        /// ويكتم معالج SelectionChanged طوال التعبئة حتى لا تُعاد الفلترة في كل بند.</summary>
        private void FillCombo(ComboBox cmb, System.Collections.Generic.IEnumerable<(string Code, string Name)> items)
        {
            // Remembers the current choice by its Tag code, so the same project or type stays
            // selected after a reload even if its position changes.
            string current = (cmb.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            // Set for the whole rebuild; Filter_Changed checks it and skips filtering while items
            // are removed, added and selected.
            _fillingFilters = true;
            try
            {
                while (cmb.Items.Count > 1) cmb.Items.RemoveAt(1);
                // Stays 0, the fixed first item, when the remembered code is no longer in the new
                // list. This silently resets that filter.
                int sel = 0;
                foreach (var it in items)
                {
                    cmb.Items.Add(new ComboBoxItem { Content = it.Name, Tag = it.Code });
                    // Only the first item after index 0 is kept at index 0; items from index 1 on
                    // are removed and re-added each time.
                    if (it.Code == current) sel = cmb.Items.Count - 1;
                }
                // Raises SelectionChanged while the flag is still set, so no filtering happens
                // here; LoadData calls ApplyFilters itself right after.
                cmb.SelectedIndex = sel;
            }
            finally { _fillingFilters = false; }
        }

        /// <summary>
        /// Looks up the row's trimmed emp_id in _empProjects. An employee with no active assignment
        /// gets empty code and name, so any chosen project filter excludes that row.
        /// </summary>
        private (string Code, string Name) EmpProject(DataRow r)
        {
            string ec = r["emp_id"]?.ToString()?.Trim() ?? "";
            return _empProjects.TryGetValue(ec, out var p) ? p : ("", "");
        }

        /// <summary>
        /// بعد تحميل جدول المستندات يُضاف كل حقل تاريخ في ملف الموظف
        /// كسطر عرض مستقل يحمل src = "file".
        /// </summary>
        private void AppendEmployeeFileDocs()
        {
            // A failure anywhere in the append is swallowed, leaving the table with the stored
            // documents that were already loaded.
            try
            {
                // _allData مأخوذ من جدول المستندات — تُزال المفاتيح والقيود
                // حتى لا ترفض سطور ملف الموظف المضافة.
                if (!_allData.Columns.Contains("src")) _allData.Columns.Add("src", typeof(string));
                // Appended rows all carry Id 0 and doc_code 0 and leave many columns empty. A
                // primary key, unique, auto-increment, not-null or read-only setting from the fill
                // would reject them, so all are lifted. Each lift is tried separately so one
                // failure does not stop the rest.
                try { _allData.PrimaryKey = Array.Empty<DataColumn>(); _allData.Constraints.Clear(); } catch { }
                // Relaxes each column one by one; a column that refuses a change keeps its setting
                // and the loop goes on.
                foreach (DataColumn dc in _allData.Columns)
                    try { dc.AutoIncrement = false; dc.Unique = false; dc.AllowDBNull = true; dc.ReadOnly = false; } catch { }

                // Each source row must supply emp_id, emp_name, doc_type, doc_name, doc_number and
                // expiry_date.
                foreach (DataRow fr in DocumentExpiryService.EmployeeFileDocs("", true).Rows)
                {
                    // NewRow gives the row the table's full schema, so columns not written below
                    // stay DBNull.
                    var r = _allData.NewRow();
                    // تُكتب القيمة فقط عند وجود العمود، ولا يسقط السطر إن فشلت الكتابة
                    void Add(string col, object v){
                        // Writes only to columns the table has, turns null into DBNull, and
                        // ignores write errors so one bad value does not drop the row.
                        if (_allData.Columns.Contains(col)) try { r[col] = v ?? DBNull.Value; } catch { }
                    }
                    // Id and doc_code 0 mean no stored document. BlockFileRow keeps these rows
                    // away from edit, delete and open, so 0 never reaches them.
                    Add("Id", 0); Add("doc_code", 0);
                    Add("emp_id", fr["emp_id"]); Add("emp_name", fr["emp_name"]);
                    Add("doc_type", fr["doc_type"]); Add("doc_name", fr["doc_name"]);
                    Add("doc_number", fr["doc_number"]); Add("expiry_date", fr["expiry_date"]);
                    // src "file" is the marker IsFileRow checks. Stored documents have DBNull in
                    // this added column.
                    Add("file_path", ""); Add("is_verified", false); Add("src", "file");
                    _allData.Rows.Add(r);
                }
            }
            catch { /* لا نكسر العرض */ }
        }

        /// <summary>
        /// Stored rows read DBNull here, whose ToString is empty, so only appended employee-file
        /// rows return true.
        /// </summary>
        private static bool IsFileRow(DataRow r) => r.Table.Columns.Contains("src") && r["src"]?.ToString() == "file";

        /// <summary>سطور employee_documents فقط تُعدَّل/تُحذف من هنا — سطور ملف الموظف تُعدَّل من ملف الموظف نفسه.</summary>
        private bool BlockFileRow(DocumentRow row)
        {
            // Uploaded documents pass straight through; file rows get an explanation pointing to
            // the employee file screen.
            if (!row.from_file) return false;
            msgs.Show(_language == 0
                ? "هذا السطر من بيانات ملف الموظف وليس مستنداً مرفوعاً.\nيُعدَّل رقمه وتاريخ انتهائه من ملف الموظف (قسم «الهوية والجواز» أو «الإقامة والتأمين»)،\nأو ارفع صورة المستند بزر «إضافة» ليظهر كمستند مرفق."
                : "This row comes from the employee file, not from an uploaded document.\nEdit its number and expiry date in the employee file (\"Identity & Passport\" or \"Residency & Insurance\" section),\nor upload a copy with \"Add\" so it appears as an attached document.");
            // True tells the caller to stop.
            return true;
        }

        /// <summary>
        /// The counts cover rows that passed the type, project and search filters but not the card
        /// filter. Clicking a card narrows the grid without changing the numbers.
        /// </summary>
        private void ShowStats(int total, int valid, int expiring, int expired)
        {
            txtStatAll.Text = total.ToString();
            txtStatValid.Text = valid.ToString();
            txtStatExpiring.Text = expiring.ToString();
            txtStatExpired.Text = expired.ToString();
            txtTotalCount.Text = total.ToString();

            // تحديث البطاقات
            HighlightCard(cardAll, "All", "#7C3AED");
            HighlightCard(cardValid, "Valid", "#22C55E");
            HighlightCard(cardExpiring, "Expiring", "#F59E0B");
            HighlightCard(cardExpired, "Expired", "#EF4444");
        }

        private void HighlightCard(Border card, string tag, string hex)
        {
            // An empty filter highlights the All card. Example: with _statFilter "Expired", only
            // cardExpired gets its colored border and the other three become transparent.
            card.BorderBrush = (_statFilter.Length == 0 ? "All" : _statFilter) == tag ? ToBrush(hex) : Brushes.Transparent;
        }

        /// <summary>
        /// Walks all of _allData and applies the filters in order: type, project, search, counting,
        /// card filter. It builds DocumentRow items and binds the current page. Every filter event,
        /// page button and reload ends here.
        /// </summary>
        private void ApplyFilters()
        {
            // Search text is trimmed and lowercased once; each field is lowercased before
            // comparing.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            // A selected item without a Tag gives an empty string, which turns that filter off.
            string docType = (cmbDocTypeFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            string project = (cmbProjectFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

            // Reset each run; they count only rows reaching the counting step below.
            int total = 0, valid = 0, expiring = 0, expired = 0;
            // A new list each run, so print and paging never see rows from an earlier filter.
            _filteredData = new List<DocumentRow>();

            foreach (DataRow r in _allData.Rows)
            {
                // The trimmed raw doc_type is used both to filter, ignoring case, and to look up
                // the display name.
                string dt = r["doc_type"]?.ToString()?.Trim() ?? "";

                // فلتر نوع المستند = القيمة الفعلية لعمود doc_type كما هي — بلا توفيق ولا
                // توحيد — فكل نوع مختلف (بما فيه الذي يأتي من ملف الموظف) له بند خاص
                // ويعرض سطوره الخاصة به فقط.
                if (!string.IsNullOrEmpty(docType) && !string.Equals(dt, docType, StringComparison.OrdinalIgnoreCase)) continue;
                // فلتر المشروع = كود المشروع الذي يعمل عليه الموظف
                if (!string.IsNullOrEmpty(project) && EmpProject(r).Code != project) continue;

                // A missing doc_code becomes 0, the same value employee-file rows carry.
                int code = r["doc_code"] != DBNull.Value ? Convert.ToInt32(r["doc_code"]) : 0;
                string empName = r["emp_name"]?.ToString()?.ToLower() ?? "";
                string docName = r["doc_name"]?.ToString()?.ToLower() ?? "";
                string docNum = r["doc_number"]?.ToString()?.ToLower() ?? "";
                // Trimmed so codes padded in the database still match a search and the project
                // lookup.
                string empCode = r["emp_id"]?.ToString()?.Trim() ?? "";
                // A row passes the search if any of these matches: employee name, document name,
                // number, or code as a substring, or EmployeeNoCache.Matches on the code. An empty
                // search passes every row.
                if (!string.IsNullOrEmpty(search) && !empName.Contains(search) && !docName.Contains(search) && !docNum.Contains(search)
                    && !empCode.ToLower().Contains(search) && !EmployeeNoCache.Matches(empCode, search)) continue;

                // تحديد الحالة
                int expiryDate;
                // The difference in whole days from today decides the status. Example: expiry ten
                // days ahead gives 10, yesterday gives -1, and no date gives int.MaxValue.
                DateTime? expiry = r["expiry_date"] != DBNull.Value ? Convert.ToDateTime(r["expiry_date"]) : null;
                expiryDate = expiry.HasValue ? (expiry.Value - DateTime.Today).Days : int.MaxValue;

                // A missing is_verified value counts as not verified.
                bool isVerified = r["is_verified"] != DBNull.Value ? Convert.ToBoolean(r["is_verified"]) : false;

                // Decided once and reused for the display marker, the verified icon and from_file.
                bool isFileRow = IsFileRow(r); // سطر من ملف الموظف — لا يُعدَّل ولا يُحذف من هنا
                // الإحصاءات: بلا تاريخ أو أكثر من 30 يوماً = ساري
                total++;
                // Ranges: no date or more than 30 days is Valid, below 0 is Expired, and 0 to 30
                // inclusive is Expiring. Example: 30 days is Expiring, 31 is Valid, and a document
                // expiring today (0) is Expiring.
                if (!expiry.HasValue || expiryDate > 30) valid++;
                else if (expiryDate < 0) expired++;
                else expiring++; // ينتهي خلال 30 يوماً

                // فلتر البطاقة (الإحصاءات أعلاه تبقى شاملة لكل الوثائق)
                if (_statFilter == "Valid" && expiry.HasValue && expiryDate <= 30) continue;
                // The card filters use the same ranges as the counts. Valid (the line above) keeps
                // rows with no date or more than 30 days; this line keeps 0 to 30; the next keeps
                // negative days. So a card's number equals the rows it shows across all pages.
                if (_statFilter == "Expiring" && !(expiry.HasValue && expiryDate >= 0 && expiryDate <= 30)) continue;
                if (_statFilter == "Expired" && !(expiry.HasValue && expiryDate < 0)) continue;

                // The label differs from the count here: a row with no date shows "No Expiry" but
                // is counted under Valid.
                string statusDisplay; string statusBg; string statusFg;
                // Colors are parsed for each row, so every DocumentRow gets its own brushes.
                if (!expiry.HasValue) { statusDisplay = _language == 0 ? "بدون تاريخ" : "No Expiry"; statusBg = "#F1F5F9"; statusFg = "#64748B"; }
                else if (expiryDate < 0) { statusDisplay = _language == 0 ? "منتهي" : "Expired"; statusBg = "#FEE2E2"; statusFg = "#991B1B"; }
                else if (expiryDate <= 30) { statusDisplay = _language == 0 ? "قريب" : "Expiring"; statusBg = "#FEF3C7"; statusFg = "#92400E"; }
                else { statusDisplay = _language == 0 ? "ساري" : "Valid"; statusBg = "#DCFCE7"; statusFg = "#166534"; }

                // from_file is what BlockFileRow reads. expiry_days keeps int.MaxValue for rows
                // without a date, and file rows get the clipboard marker in both the type text and
                // the verified column.
                _filteredData.Add(new DocumentRow
                {
                    Id = r["Id"] != DBNull.Value ? Convert.ToInt32(r["Id"]) : 0,
                    emp_id = r["emp_id"]?.ToString() ?? "",
                    emp_name = r["emp_name"]?.ToString() ?? "",
                    from_file = isFileRow, // سطر من ملف الموظف — يُعدَّل من شاشة الملف وليس من هنا
                    doc_code = code,
                    doc_type = dt,
                    doc_type_display = GetTypeDisplay(dt) + (isFileRow ? (_language == 0 ? " 📋" : " 📋") : ""),
                    doc_name = r["doc_name"]?.ToString() ?? "",
                    doc_number = r["doc_number"]?.ToString() ?? "",
                    expiry_date = expiry,
                    file_path = r["file_path"]?.ToString() ?? "",
                    status_display = statusDisplay,
                    status_bg = new SolidColorBrush((Color)ColorConverter.ConvertFromString(statusBg)),
                    status_fg = new SolidColorBrush((Color)ColorConverter.ConvertFromString(statusFg)),
                    verified_icon = isFileRow ? "📋" : (isVerified ? "✅" : "⬜"),
                    expiry_days = expiryDate
                });
            }

            // عرض الإحصاءات (تبقى كما هي بعد فلتر البطاقة لأنها تعكس كل الوثائق)
            ShowStats(total, valid, expiring, expired);

            // ─── Pagination ───
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredData.Count / _pageSize));
            // Clamps the page after filters shrink the list. Example: 53 rows at 25 per page gives
            // 3 pages. If the filter then leaves 20 rows, there is 1 page and page 3 becomes 1.
            // Zero rows still give 1 page.
            if (_currentPage > _totalPages) _currentPage = _totalPages;

            // Example: page 2 with 25 per page skips 25 and takes rows 25 to 49 of the filtered
            // list.
            var pageData = _filteredData.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            // A new list instance each call, so the grid always rebinds.
            dgDocuments.ItemsSource = pageData;

            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            // Depends on the whole filtered list, not the current page.
            txtEmpty.Visibility = _filteredData.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Maps a raw doc_type to a label in the current language. Empty gives "Unspecified", and
        /// unknown values come back unchanged. The match is case-sensitive, so "passport" shows as
        /// typed even though the filter groups it under Passport.
        /// </summary>
        private string GetTypeDisplay(string t)
        {
            if (string.IsNullOrEmpty(t)) return _language == 0 ? "غير محدد" : "Unspecified";
            return t switch
            {
                "Passport" => _language == 0 ? "جواز السفر" : "Passport",
                "QID" => _language == 0 ? "البطاقة الشخصية" : "QID / National ID",
                "Visa" => _language == 0 ? "تأشيرة" : "Visa",
                "DrivingLicense" => _language == 0 ? "رخصة قيادة" : "Driving License",
                "HealthCard" => _language == 0 ? "بطاقة صحية" : "Health Card",
                "Degree" => _language == 0 ? "شهادة علمية" : "Degree/Certificate",
                "Experience" => _language == 0 ? "شهادة خبرة" : "Experience Letter",
                "Contract" => _language == 0 ? "عقد عمل" : "Employment Contract",
                "Medical" => _language == 0 ? "تقرير طبي" : "Medical Report",
                "HealthCertificate" => _language == 0 ? "شهادة صحية" : "Health Certificate",
                "PassportCustody" => _language == 0 ? "إقرار تسليم جواز السفر" : "Passport Custody Declaration",
                "Investigation" => _language == 0 ? "تحقيق" : "Investigation",
                "WarningLetter" => _language == 0 ? "خطاب إنذار" : "Warning Letter",
                "JoiningRejoining" => _language == 0 ? "ورقة التحاق / إعادة التحاق" : "Joining and Rejoining Paper",
                "BankDetails" => _language == 0 ? "بيانات بنكية" : "Bank Details",
                "EmergencyLeave" => _language == 0 ? "إجازة طارئة" : "Emergency Leave",
                "VacationsSettlement" => _language == 0 ? "تسوية إجازات" : "Vacations Settlement",
                "FinalSettlement" => _language == 0 ? "تسوية نهائية" : "Final Settlement",
                "AirTicket" => _language == 0 ? "تذكرة طيران" : "Air Ticket",
                "MobilityTransferIncrement" => _language == 0 ? "نقل كفالة وعلاوة" : "Mobility Transfer and Increment",
                "GeneralRequests" => _language == 0 ? "طلبات عامة" : "General Requests",
                "Evaluation" => _language == 0 ? "تقييم" : "Evaluation",
                "CV" => _language == 0 ? "السيرة الذاتية" : "CV",
                "OfferLetter" => _language == 0 ? "خطاب عرض عمل" : "Offer Letter",
                "JobDescription" => _language == 0 ? "الوصف الوظيفى" : "Job Description",
                "AdvanceGratuity" => _language == 0 ? "سلفة مكافأة" : "Advance Gratuity",
                "ProfLicense" => _language == 0 ? "الترخيص المهنى" : "Professional License",
                "Other" => _language == 0 ? "أخرى" : "Other",
                _ => t
            };
        }

        // ═══════════════════════ Events ═══════════════════════
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// IsLoaded drops events fired before the page is shown. _fillingFilters drops those fired
        /// while FillCombo rebuilds a list. A real change restarts at page 1.
        /// </summary>
        private void Filter_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded && !_fillingFilters) { _currentPage = 1; ApplyFilters(); } }

        private void StatCard_Click(object sender, MouseButtonEventArgs e)
        {
            // A click on a card toggles it. Example: clicking Expired sets "Expired", clicking
            // Expired again clears it, and clicking All always clears it.
            string card = (sender as Border)?.Tag?.ToString() ?? "All";
            _statFilter = (card == "All" || card == _statFilter) ? "" : card;
            _currentPage = 1;
            ApplyFilters();
        }

        private void PageSize_Changed(object s, SelectionChangedEventArgs e)
        {
            // Ignores the selection set while the XAML loads, before the grid is ready.
            if (!IsLoaded) return;
            // The page size is the combo item's text parsed as an integer. With no selected item
            // it falls back to 25.
            _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25");
            _currentPage = 1;
            ApplyFilters();
        }

        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Previous and Next stay within 1 and the last computed page count; out-of-range clicks do
        /// nothing.
        /// </summary>
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        /// <summary>
        /// Uses _totalPages from the last ApplyFilters; ApplyFilters clamps it again anyway.
        /// </summary>
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }

        private void BtnClearFilters_Click(object s, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            // Clearing the text and resetting both combos each fire their change handlers, which
            // filter while _statFilter still holds the old card. The final ApplyFilters runs after
            // the card filter is cleared too.
            cmbDocTypeFilter.SelectedIndex = 0;
            cmbProjectFilter.SelectedIndex = 0;
            _statFilter = "";
            _currentPage = 1;
            ApplyFilters();
        }

        // ═══════════════════════ CRUD ═══════════════════════
        private void BtnAdd_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Null arguments open the page for a new document.
                var addPage = new AddDocumentPage(null, null);
                // A borderless, transparent, fixed-size host; the page receives the window through
                // Tag below.
                var win = new System.Windows.Window
                {
                    Title = _language == 0 ? "إضافة عقد جديد" : "Add New Contract",
                    Content = addPage,
                    Width = 1100,
                    Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };
                // The owner is set only when this control sits in a window, so CenterOwner has
                // something to center on.
                try { var owner = System.Windows.Window.GetWindow(this); if (owner != null) win.Owner = owner; } catch { }
                addPage.Tag = win;

                // Blocks until the dialog closes, then reloads whether or not anything was saved.
                win.ShowDialog();
                LoadData();
            }
            catch (Exception ex)
            {
                msgs.Show(_language == 0 ? "خطأ في فتح الإعدادات: " + ex.Message : "Error opening settings: " + ex.Message);
            }
        }

        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (dgDocuments.SelectedItem is DocumentRow row)
            {
                // Employee-file rows are refused here with an explanation, before any dialog
                // opens.
                if (BlockFileRow(row)) return;
                try
                {
                    // Passes the selected row's doc_code so the page opens that document for
                    // editing.
                    var addPage = new AddDocumentPage(row.doc_code, null);
                    var win = new System.Windows.Window
                    {
                        Title = _language == 0 ? "إضافة عقد جديد" : "Add New Contract",
                        Content = addPage,
                        Width = 1100,
                        Height = 750,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        WindowStyle = WindowStyle.None,
                        AllowsTransparency = true,
                        Background = System.Windows.Media.Brushes.Transparent,
                        ResizeMode = ResizeMode.NoResize
                    };
                    try { var owner = System.Windows.Window.GetWindow(this); if (owner != null) win.Owner = owner; } catch { }
                    addPage.Tag = win;

                    win.ShowDialog();
                    LoadData();
                }
                catch (Exception ex)
                {
                    msgs.Show(_language == 0 ? "خطأ في فتح الإعدادات: " + ex.Message : "Error opening settings: " + ex.Message);
                }
            }
            else msgs.Show(_language == 0 ? "الرجاء اختيار مستند" : "Please select a document");
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgDocuments.SelectedItem is not DocumentRow row)
            {
                msgs.Show(_language == 0 ? "الرجاء اختيار مستند" : "Please select a document");
                return;
            }
            if (BlockFileRow(row)) return;
            // Deletes only after the user confirms; rejection leaves everything as is.
            if (msk_ask.Show(_language == 0 ? $"هل تريد حذف المستند \"{row.doc_name}\"؟" : $"Delete document \"{row.doc_name}\"?"))
            {
                try
                {
                    // The key values are taken before the reload replaces the rows and handed to
                    // sync tracking with the delete.
                    var keys = new { row.doc_code, row.emp_id };
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM employee_documents WHERE doc_code = {row.doc_code}  ");
                    _syncService?.TrackDelete("employee_documents", row.doc_code, keys);
                    // Reloads so counts, lists and paging reflect the removed document.
                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        private void BtnOpenDoc_Click(object s, RoutedEventArgs e)
        {
            // A selected employee-file row is stopped with the file-row explanation rather than
            // the "No file attached" message.
            if (dgDocuments.SelectedItem is DocumentRow sel && BlockFileRow(sel)) return;
            // No selection or an empty file_path both end in the "No file attached" message.
            if (dgDocuments.SelectedItem is DocumentRow row && !string.IsNullOrEmpty(row.file_path))
            {
                try
                {
                    var preview = new FilePreviewWindow(row.file_path, row.doc_name);
                    preview.Owner = System.Windows.Window.GetWindow(this);
                    preview.ShowDialog();
                }
                catch (Exception ex)
                {
                    msgs.Show(_language == 0 ? "خطأ في فتح الملف: " + ex.Message : "Error opening file: " + ex.Message);
                }
            }
            else msgs.Show(_language == 0 ? "لا يوجد ملف مرفق" : "No file attached");
        }

        /// <summary>
        /// Same flow as the Edit button, but with no selection it does nothing instead of showing a
        /// message.
        /// </summary>
        private void DgDocuments_DoubleClick(object s, MouseButtonEventArgs e)
        {
            if (dgDocuments.SelectedItem is DocumentRow row)
            {
                if (BlockFileRow(row)) return;
                try
                {
                    var addPage = new AddDocumentPage(row.doc_code, null);
                    var win = new System.Windows.Window
                    {
                        Title = _language == 0 ? "إضافة عقد جديد" : "Add New Contract",
                        Content = addPage,
                        Width = 1100,
                        Height = 750,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        WindowStyle = WindowStyle.None,
                        AllowsTransparency = true,
                        Background = System.Windows.Media.Brushes.Transparent,
                        ResizeMode = ResizeMode.NoResize
                    };
                    try { var owner = System.Windows.Window.GetWindow(this); if (owner != null) win.Owner = owner; } catch { }
                    addPage.Tag = win;

                    win.ShowDialog();
                    LoadData();
                }
                catch (Exception ex)
                {
                    msgs.Show(_language == 0 ? "خطأ في فتح الإعدادات: " + ex.Message : "Error opening settings: " + ex.Message);
                }
            }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Report settings live in static App fields that PrintPreviewWindow reads, so
                // every buffer is reset before the new values are written.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int j = 1; j <= 9; j++) App.rep_cols_w[j] = 0;
                for (int j = 0; j <= 20; j++) { App.ssrep_cols_w[j] = 0; App.ssrep_cols_h[j] = -30; App.srep_cols[j] = ""; }
                for (int j = 0; j <= 2; j++) { App.rep_cols_l[j] = 0; App.rep_cols_wl[j] = 0; App.rep_cols_l2[j] = 0; App.rep_cols_wl2[j] = 0; }
                for (int j = 1; j <= 8; j++) App.rep_cols_h[j] = 0;
                App.doc_orin = "1";

                // The eight column widths must add up to w. They currently add to 20, so no
                // adjustment happens. If they change, column 2, the employee name, absorbs the
                // difference.
                int w = 20;
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 2;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2;
                double currentW = 0; for (int j = 1; j <= 8; j++) currentW += App.rep_cols_w[j];
                if (currentW != w) App.rep_cols_w[2] += (int)(w - currentW);

                // Headers are read from the grid, so the report follows the current language and
                // employee-number setting.
                App.rep_cols[1] = colEmpNo.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDocType.Header?.ToString() ?? "";
                App.rep_cols[4] = colDocName.Header?.ToString() ?? "";
                App.rep_cols[5] = colDocNumber.Header?.ToString() ?? "";
                App.rep_cols[6] = colExpiry.Header?.ToString() ?? "";
                App.rep_cols[7] = colStatus.Header?.ToString() ?? "";
                App.rep_cols[8] = colVerified.Header?.ToString() ?? "";

                // One slot per filtered row plus one spare, which is left null.
                int rows = _filteredData.Count + 1;
                // All data buffers are reallocated, including the ones this report does not fill,
                // so nothing from an earlier report is printed.
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows];
                App.data4 = new string[rows]; App.data5 = new string[rows]; App.data6 = new string[rows];
                App.data7 = new string[rows]; App.data8 = new string[rows];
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
                App.data_back_color = new System.Drawing.Color[rows];
                App.data_Fore_color = new System.Drawing.Color[rows];

                // Prints every filtered row, not just the page shown in the grid.
                for (int i = 0; i < _filteredData.Count; i++)
                {
                    var r = _filteredData[i];
                    // The employee column uses EmpNoDisplay.Display instead of the raw emp_id.
                    App.data1[i] = EmpNoDisplay.Display(r.emp_id);
                    App.data2[i] = r.emp_name;
                    App.data3[i] = r.doc_type_display;
                    App.data4[i] = r.doc_name;
                    App.data5[i] = r.doc_number;
                    App.data6[i] = r.expiry_date?.ToString("yyyy-MM-dd") ?? "";
                    App.data7[i] = r.status_display;
                    App.data8[i] = r.verified_icon;
                }

                // Columns 9 to 26 get width 0, so only the eight filled columns take space.
                for (int j = 9; j <= 26; j++) { App.rep_cols_h[j] = -10; App.rep_cols_w[j] = 0; }
                App.ReportName = txtPageTitle.Text;
                // Any error in preparing or showing the report is swallowed with no message.
                var pv = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode);
                pv.ShowDialog();
            }
            catch { }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        private void BtnBulkImport_Click(object s, RoutedEventArgs e)
        {
            // Checked again here, on top of the button rules applied when the page loads.
            if (!PermissionGate.CanAdd("employees"))
            { msgs.Show(_language == 0 ? "ليست لديك صلاحية الإضافة" : "You don't have permission to add"); return; }
            var win = new BulkDocumentsImportWindow(_language) { Owner = Window.GetWindow(this) };
            win.ShowDialog();
            // Reloads only when the import window reports that something was imported.
            if (win.Imported) LoadData();
        }
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            new DocumentHelpWindow(_language, false) { Owner = Window.GetWindow(this) }.ShowDialog();
        }
        /// <summary>
        /// Only collapses this control; its data and state stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the page is closed through CloseCurrentPage; otherwise it
            // detaches itself from its ContentControl parent.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        // ═══════════════════════ Status & Theme ═══════════════════════
        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast does not stop the status bar update below.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green for success and red for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so the print preview opened later uses the same theme.
            _isDarkMode = isDarkMode;
            ThemeHelper.Apply(this, isDarkMode);

            // نفس ألوان الخلفية والبطاقات والحدود في الوضعين
            try { dgDocuments?.Items.Refresh(); } catch { }
            // Replaces the brushes under these keys in this control's own Resources, together with
            // the main grid's background.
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
        /// Parses a hex color string into a new brush on each call.
        /// </summary>
        private SolidColorBrush ToBrush(string hex) => new(
            (Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic switches the whole page to right-to-left layout.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "مستندات الموظفين";
                lblStatAll.Text = "الإجمالي"; lblStatValid.Text = "ساري";
                lblStatExpiring.Text = "قريب الانتهاء"; lblStatExpired.Text = "منتهي";
                txtSearch.ToolTip = "بحث باسم الموظف أو كوده أو رقمه الوظيفي أو رقم المستند";
                filterAll.Content = "جميع الأنواع";
                filterAllProjects.Content = "كل المشاريع";
                txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtDeleteBtn.Text = "حذف";
                // ترويسة كود الموظف تتبع إعداد عرض الرقم الوظيفي
                colEmpNo.Header = EmpNoDisplay.Enabled ? EmpNoDisplay.HeaderText : "كود الموظف";
                colEmpName.Header = "الموظف";
                colDocType.Header = "النوع"; colDocName.Header = "الاسم"; colDocNumber.Header = "الرقم";
                colExpiry.Header = "الانتهاء"; colStatus.Header = "الحالة"; colVerified.Header = "✓";
                txtPrintBtn.Text = "طباعه";
                txtEmpty.Text = "لا توجد مستندات";
                // The initial status text; LoadData replaces it right after in the constructor.
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employee Documents";
                lblStatAll.Text = "Total"; lblStatValid.Text = "Valid";
                lblStatExpiring.Text = "Expiring"; lblStatExpired.Text = "Expired";
                txtSearch.ToolTip = "Search by employee name, code, employee no. or document number";
                filterAll.Content = "All Types";
                filterAllProjects.Content = "All Projects";
                txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtDeleteBtn.Text = "Delete";
                colEmpNo.Header = EmpNoDisplay.Enabled ? EmpNoDisplay.HeaderText : "Emp Code";
                colEmpName.Header = "Employee";
                colDocType.Header = "Type"; colDocName.Header = "Name"; colDocNumber.Header = "Number";
                colExpiry.Header = "Expiry"; colStatus.Header = "Status"; colVerified.Header = "✓";
                txtPrintBtn.Text = "Print";
                txtEmpty.Text = "No documents found";
                txtStatus.Text = "Ready";
            }
        }
    }
}
