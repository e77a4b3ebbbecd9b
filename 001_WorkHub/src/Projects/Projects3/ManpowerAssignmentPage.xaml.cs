/*
 * Shows one project's staffing plan as a grid with one row per planned slot, and lets the user
 * fill, replace, move or remove the employees in those slots. The constructor loads the employee
 * caches and the project list, and the project list selects the first project, which starts
 * LoadData. LoadData rebuilds _allRows from the plan and the active assignments, then runs
 * ReapplySort (which reapplies the search and location filter) and UpdateStats (which updates the
 * counters and selection UI). Every edit ends in SaveRow or ApplyRemoval. Each write is then sent
 * to the sync service when one exists, followed by RecalcPlanStatus so the plan's Filled/Open
 * status matches the count of active assignments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects3
{
    public partial class ManpowerAssignmentPage : UserControl, IThemeable
    {
        /// <summary>
        /// Unfiltered list of slot rows, rebuilt in place by LoadData. The grid binds to this same
        /// list and filters only through its default collection view, so _allRows.Count is always
        /// the total and the visible count must be read from the view.
        /// </summary>
        private List<ManpowerAssignRow> _allRows = new();
        /// <summary>
        /// Zero selects Arabic texts, right-to-left layout and the Arabic name columns in every
        /// query; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Empty means no project is chosen. LoadData then shows an empty grid, SaveRow writes
        /// nothing and the location list stays empty.
        /// </summary>
        private string _selectedProjectCode = "";
        /// <summary>
        /// Stays null when there is no connection string or construction throws. SyncAssignFullRow
        /// and RecalcPlanStatus check for null and skip syncing, so local writes still happen.
        /// </summary>
        private Work_Hub.Services.SyncService _syncService;
        /// <summary>
        /// Slot whose employee cell was clicked last; searchEmployee_ItemSelected reads it when the
        /// picker reports a choice.
        /// </summary>
        private ManpowerAssignRow _editingRow;
        /// <summary>
        /// LoadProjectLocations resets this to 0 whenever the code is not among the newly loaded
        /// project's locations.
        /// </summary>
        private int _locFilter;                // 0 = الكل، وإلا كود موقع العمل المفلتر له
        /// <summary>
        /// True while cmbLocation is being refilled, so the SelectionChanged events raised by
        /// Items.Clear and SelectedIndex do not overwrite _locFilter or refilter the grid.
        /// </summary>
        private bool _fillingLoc;
        /// <summary>
        /// Slot whose location cell was clicked; read by SearchLocation_ItemSelected.
        /// </summary>
        private ManpowerAssignRow _editingLocRow;
        /// <summary>
        /// emp_code to "number — name" label. It is used as the last fallback when a plain name is
        /// missing.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();
        private readonly List<(string Code, string Label)> _allEmployees = new();   // لبناء البحث مع تمييز المشغولين
        /// <summary>
        /// Case-insensitive so codes from the grid, the picker and the database match however their
        /// letters are cased.
        /// </summary>
        private readonly Dictionary<string, string> _plainNames = new(StringComparer.OrdinalIgnoreCase);   // الاسم بدون رقم وظيفى/كود
        private string _sortPath = "";                         // عمود الفرز المختار (يُعاد تطبيقه بعد كل تحميل)
        private ListSortDirection? _sortDir;                   // اتجاه الفرز (null = بلا فرز)
        private string _gridSearch = "";                       // نص البحث الحالى فى الجدول
        /// <summary>
        /// Filled by LoadProjectLocations in code order and used for the filter combo, the location
        /// picker and the picked location's name.
        /// </summary>
        private readonly List<(int code, string nm)> _projLocs = new();   // مواقع المشروع المحمّلة
        /// <summary>
        /// Null means not checked yet. Only a true result is kept for good; false is checked again
        /// on the next call to HasOwnHoursColumn.
        /// </summary>
        private bool? _ownHoursCol;                                       // هل عمود ساعات الموظف موجود فى جدول التعيين

        public ManpowerAssignmentPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, so no data, sync service or
            // caches are loaded.
            if (!PermissionGate.RequireAccess(this, "projects", true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects");
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Any failure here is swallowed, and the page then works with _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Work_Hub.Services.SyncService(App.dbConns); } catch { }
            // Approved transfers and due endings run before the first grid load, so the first
            // LoadData already shows their results. Each step is wrapped so a failure cannot stop
            // the page from opening.
            try { if (ApprovalFlow.Enabled("Transfer")) TransferRequests.ExecuteApproved(_syncService, _language); } catch { }   // طلبات النقل المعتمدة تنفَّذ تلقائياً
            try { ManpowerLeavers.EndDueThrottled(_syncService); } catch { }   // من استقال/انتهت إعارته: انتهاء التعيين تلقائياً
            // Language and theme are set before LoadProjects, because LoadProjects triggers the
            // first LoadData, and the headers and texts set here are what the grid and the print
            // copy show.
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            // LoadEmployees runs first so the picker caches are ready before any slot can be
            // clicked.
            LoadEmployees(); LoadProjects();
            // بدون صلاحيات التكلفة تُخفى أعمدتها وبطاقاتها
            if (PermissionGate.HideAmounts)
            {
                // A single chained assignment collapses all five cost columns at once.
                colSalary.Visibility = colAllowances.Visibility = colActual.Visibility = colBudget.Visibility = colVariance.Visibility = System.Windows.Visibility.Collapsed;
                // The statistic cards are hidden through their container Border rather than the
                // label itself, so the whole card disappears.
                foreach (var l in new[] { lblStat1, lblStat2, lblStat3, lblStat4, lblStat5 }) HideCardOf(l);
                // Both buttons are hidden because the printout and the CSV include salary and
                // budget figures.
                btnPrint.Visibility = btnExport.Visibility = Visibility.Collapsed;   // التصدير يتضمن التكاليف
            }
            // بلا صلاحية تعديل يختفى عمود التحديد وزر «إزالة المحددين» نهائياً
            if (!PermissionGate.CanEdit("projects"))
                colSelect.Visibility = chkSelectAll.Visibility = btnRemoveSelected.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Walks up at most four logical parents from the element and collapses the first Border it
        /// meets. If no Border lies within four steps, nothing is hidden. For example, a label
        /// inside a StackPanel inside a Border is hidden at the second step.
        /// </summary>
        private static void HideCardOf(FrameworkElement fe)
        {
            DependencyObject cur = fe;
            for (int i = 0; i < 4 && cur != null; i++)
            {
                cur = System.Windows.LogicalTreeHelper.GetParent(cur);
                if (cur is Border b) { b.Visibility = Visibility.Collapsed; return; }
            }
        }

        /// <summary>
        /// Rebuilds the three employee caches from active employees, ordered by the
        /// display-language name. An exception leaves them partly filled without any message.
        /// </summary>
        private void LoadEmployees()
        {
            try
            {
                // All three caches are cleared together so they always describe the same set of
                // employees.
                _empNames.Clear(); _allEmployees.Clear(); _plainNames.Clear();
                searchEmployee.Language = _language; searchEmployee.ApplyTheme(_isDarkMode); searchEmployee.Clear();
                // الاسم كما فى شاشة الموظفين (بدون أى بادئة) — الكود والرقم الوظيفى يظهران فى الأعمدة
                string nField = _language == 0 ? "full_name_ar" : "full_name_en";
                // ISNULL falls back to the Arabic name when the English one is null, so every
                // active employee gets a name. Employees whose sort column is null come first,
                // because SQL Server sorts NULL before other values in ascending order.
                var dt = RawDb.ExecuteQuery("SELECT emp_code, ISNULL(" + nField + ", full_name_ar) AS ename FROM employees WHERE is_active=1 ORDER BY " + nField);
                foreach (DataRow row in dt.Rows)
                {
                    var code = row["emp_code"]?.ToString() ?? "";
                    // An empty employee number falls back to the code. For example, code E12 with
                    // no number gives the label "E12 — name".
                    var empNo = EmployeeNoCache.Get(code);
                    var label = $"{(empNo.Length > 0 ? empNo : code)} — {row["ename"]}";   // الإدخال بالرقم الوظيفى أو الكود
                    _empNames[code] = label;
                    _plainNames[code] = row["ename"]?.ToString() ?? "";
                    // The list keeps query order, which RefreshSearchForRow preserves when it
                    // splits free and occupied employees.
                    _allEmployees.Add((code, label));
                }
            }
            catch { }
        }

        // النقر على خانة الموظف (فى أى سطر): كل سطر يملك خانة موظف — استبداله إذا أُدخل بالخطأ
        private void EmpCell_Click(object sender, MouseButtonEventArgs e)
        {
            // Either check ends the click before the picker opens, so a blocked user never gets to
            // choose an employee.
            if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
            if (!PermissionGate.CanEdit("projects")) return;
            if (sender is FrameworkElement fe && fe.DataContext is ManpowerAssignRow row)
            {
                _editingRow = row;
                // The list is rebuilt on every click because who is occupied depends on the
                // current _allRows and on which slot is being edited.
                RefreshSearchForRow(row);
                popupEmployee.IsOpen = true;
                searchEmployee.Open();
            }
        }

        // كل موظف معيّن حالياً على خانة أخرى يظهر بعلامة 📌 والوظيفة التى يشغلها — واختياره يعرض تأكيد النقل
        private void RefreshSearchForRow(ManpowerAssignRow current)
        {
            try
            {
                // Only Active rows count as occupied; vacant rows have an empty emp_code and are
                // skipped anyway.
                var used = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);   // Active على خانة أخرى (الخانة الحالية نفسها تُستثنى)
                // The row being edited is excluded, so its own current employee appears as free
                // and can be picked again.
                foreach (var r in _allRows)
                    if (!ReferenceEquals(r, current) && !string.IsNullOrEmpty(r.emp_code) && r.status == "Active")
                        used[r.emp_code] = r.position_desc;
                searchEmployee.Clear();
                // Free employees are listed first and occupied ones after them, each group in
                // _allEmployees order.
                foreach (var e in _allEmployees.Where(x => !used.ContainsKey(x.Code)))
                    searchEmployee.AddItem(e.Label, e.Code);
                // An occupied employee keeps the code as the item's code but shows the position he
                // holds. For example, "E12 — name  ·  📌 Driver".
                foreach (var e in _allEmployees.Where(x => used.ContainsKey(x.Code)))
                    searchEmployee.AddItem(e.Label + "  ·  📌 " + used[e.Code], e.Code);
            }
            catch { }
        }

        /// <summary>
        /// When the chosen employee already holds another saved active slot, the user is asked to
        /// confirm; the old slot is then soft-deleted before the new one is saved. A refusal leaves
        /// both slots unchanged.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            popupEmployee.IsOpen = false;
            // _editingRow is null unless EmpCell_Click opened the picker.
            var row = _editingRow; if (row == null) return;
            // A null code becomes empty; row.emp_code is then empty, and SaveRow returns without
            // writing.
            var pick = e.Code ?? "";
            // إذا كان هذا الموظف معيّن حالياً على خانة أخرى: تأكيد ثم تحويلها لهذه الخانة (الخانة القديمة تصبح شاغرة)
            var otherSlot = _allRows.FirstOrDefault(r => !ReferenceEquals(r, row) && r.Id > 0 && r.status == "Active"
                                                         && string.Equals(r.emp_code, pick, StringComparison.OrdinalIgnoreCase));
            bool moved = false;
            if (otherSlot != null)
            {
                var pickedName = _plainNames.TryGetValue(pick, out var pn) ? pn : pick;
                // A negative answer returns before anything is written or changed on the row.
                if (!msk_ask.Show(_language == 0
                        ? $"«{pickedName}» معيّن حالياً على وظيفة «{otherSlot.position_desc}».\n\nنقله إلى وظيفة «{row.position_desc}»؟ (يُحذف تعيينه القديم وتصبح خانته شاغرة)"
                        : $"\"{pickedName}\" is currently assigned to \"{otherSlot.position_desc}\".\n\nMove him to \"{row.position_desc}\"? (his old assignment is removed and that slot becomes vacant)",
                        _language == 0 ? "نعم — نقل" : "Yes — move", _language == 0 ? "إلغاء" : "Cancel"))
                    return;
                try
                {
                    // Soft-deletes the old assignment, syncs it and recalculates its plan status.
                    // Any exception shows the message and returns before the new slot is touched.
                    DatabaseHelper.ExecuteNonQuery($"UPDATE project_manpower_assign SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={otherSlot.Id}");
                    SyncAssignFullRow(otherSlot.Id, false);
                    RecalcPlanStatus(otherSlot.plan_code);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); return; }
                // Pay moves with the employee only when the target slot has zero salary and zero
                // allowances. For example, old slot 3000/500 and target 0/0 gives the target
                // 3000/500, and the GetEmpPay lookup below is then skipped.
                if (row.actual_salary == 0 && row.actual_allowances == 0) { row.actual_salary = otherSlot.actual_salary; row.actual_allowances = otherSlot.actual_allowances; }
                moved = true;
            }
            row.emp_code = pick;
            // Name order: plain name from the cache, then the name the picker reported, then the
            // numbered label, then empty.
            row.emp_name = _plainNames.TryGetValue(row.emp_code, out var pl) && pl.Length > 0 ? pl : (!string.IsNullOrEmpty(e.Name) ? e.Name : (_empNames.ContainsKey(row.emp_code) ? _empNames[row.emp_code] : ""));
            var jt = GetEmpJobTitle(row.emp_code);
            // The actual position comes from the employee card; an empty pair is passed when the
            // lookup finds nothing.
            row.SetActualPosition(jt.code, jt.name);
            // Card pay is read only when the slot still has no salary and no allowances, so
            // amounts the user typed or carried over are kept.
            if (row.actual_salary == 0 && row.actual_allowances == 0)
            {
                var pay = GetEmpPay(row.emp_code);
                row.actual_salary = pay.salary;
                row.actual_allowances = pay.allowances;
            }
            // SaveRow runs the duplicate checks and the database write. After a move, LoadData
            // redraws the old slot as vacant; otherwise the row updates in place.
            SaveRow(row);
            if (moved) LoadData();   // تحديث الخانة القديمة فوراً فى العرض
        }
        private void searchEmployee_SearchClosed(object sender, EventArgs e) { popupEmployee.IsOpen = false; }

        // تأتى الوظيفة والراتب من بطاقة الموظف، لكن تبقى قابلة للتعديل داخل الخانة
        private (string code, string name) GetEmpJobTitle(string empCode)
        {
            try
            {
                // The job title name is read in the display language.
                string jField = _language == 0 ? "j.aname" : "j.ename";
                // NULLIF turns an empty name into null so the Arabic name is used instead. The
                // LEFT JOIN gives an empty name when the employee has no matching job title.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT ISNULL(CONVERT(NVARCHAR(50), e.job_title_id), '') AS jt, ISNULL(NULLIF({jField},''), ISNULL(j.aname,'')) AS jt_name
                    FROM employees e LEFT JOIN job_titles j ON j.code = e.job_title_id WHERE e.emp_code = N'{empCode.Replace("'", "''")}'");
                if (dt.Rows.Count > 0)
                    return (dt.Rows[0]["jt"]?.ToString() ?? "", dt.Rows[0]["jt_name"]?.ToString() ?? "");
            }
            catch { }
            // Returns a pair of empty strings when the employee is not found or the query fails.
            return ("", "");
        }

        // راتب الموظف: السجل الحالى فى جدول الرواتب، وإلا الراتب الأساسى فى بطاقته
        // والبدلات: مجموع بدلاته النشطة غير المحذوفة (بدون النوع 1 = الراتب)
        private (decimal salary, decimal allowances) GetEmpPay(string empCode)
        {
            // Each of the three lookups below fails on its own; a failed part stays at zero.
            decimal sal = 0, alw = 0;
            string c = empCode.Replace("'", "''");
            try
            {
                // Takes the most recent current salary row by effective_date.
                var d1 = DatabaseHelper.ExecuteQuery(
                    "SELECT TOP 1 basic_salary FROM employee_salaries WHERE emp_id=N'" + c + "' AND is_current=1 ORDER BY effective_date DESC");
                if (d1.Rows.Count > 0 && d1.Rows[0]["basic_salary"] != DBNull.Value) sal = Convert.ToDecimal(d1.Rows[0]["basic_salary"]);
            }
            catch { }
            // A zero salary, whether missing or stored as zero, falls back to basic_salary on the
            // employee card.
            if (sal == 0)
            {
                try
                {
                    var d2 = DatabaseHelper.ExecuteQuery(
                        "SELECT basic_salary FROM employees WHERE emp_code=N'" + c + "'");
                    if (d2.Rows.Count > 0 && d2.Rows[0]["basic_salary"] != DBNull.Value) sal = Convert.ToDecimal(d2.Rows[0]["basic_salary"]);
                }
                catch { }
            }
            try
            {
                // is_active and is_deleted are compared as lowercase text, so both bit values and
                // "true"/"1" text match. A null counts as active and not deleted, and allowance
                // type 1 is left out of the sum.
                var d3 = DatabaseHelper.ExecuteQuery(
                    "SELECT ISNULL(SUM(amount),0) AS alw FROM employee_allowances WHERE emp_id=N'" + c +
                    "' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND ISNULL(allowance_type_id,0) <> 1");
                if (d3.Rows.Count > 0 && d3.Rows[0]["alw"] != DBNull.Value) alw = Convert.ToDecimal(d3.Rows[0]["alw"]);
            }
            catch { }
            // For example, a current salary of 4000 and active allowances of 300 and 200 give
            // (4000, 500).
            return (sal, alw);
        }

        private void LoadProjects()
        {
            try
            {
                string nf = _language == 0 ? "aname" : "ename";
                // Lists only non-deleted projects, sorted by the display-language name.
                var pt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nf}, aname) AS pname FROM projects WHERE  is_deleted=0 ORDER BY {nf}");
                searchProject.Language = _language;
                searchProject.ApplyTheme(_isDarkMode);
                searchProject.Clear();
                // Remembers the first project in sort order for the automatic selection below.
                string firstCode = "", firstName = "";
                foreach (DataRow row in pt.Rows)
                {
                    var code = row["code"]?.ToString() ?? "";
                    // The shown name carries the code in front, and SelectProject puts the same
                    // text in the filter box.
                    var name = $"{row["code"]} — {row["pname"]}";
                    searchProject.AddItem(name, code);
                    if (firstCode.Length == 0) { firstCode = code; firstName = name; }
                }
                // Selecting the first project starts LoadData. With no projects, LoadData is never
                // called from here and the grid stays unbound.
                if (firstCode.Length > 0) SelectProject(firstCode, firstName);
            }
            catch { }
        }

        // قائمة مواقع المشروع من شاشة «مواقع العمل» — أى موقع نشط يُضاف للمشروع يظهر تلقائياً
        private void LoadProjectLocations()
        {
            bool ar = _language == 0;
            // The list is cleared before the query, so no project or a failed query leaves it
            // empty.
            _projLocs.Clear();
            if (_selectedProjectCode.Length > 0)
            {
                try
                {
                    string nField = ar ? "aname" : "ename";
                    var dt2 = DatabaseHelper.ExecuteQuery($@"SELECT code, ISNULL(NULLIF({nField},''), ISNULL(aname,'')) AS nm FROM work_locations
                        WHERE project_code = N'{_selectedProjectCode.Replace("'", "''")}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY code");
                    foreach (DataRow r in dt2.Rows)
                        _projLocs.Add((Convert.ToInt32(r["code"]), r["nm"]?.ToString()?.Trim() ?? ""));
                }
                catch { }
            }
            // A filter kept from an earlier project falls back to 0 when its code is not here. For
            // example, filter 7 with locations {3, 5} becomes 0.
            if (!_projLocs.Any(x => x.code == _locFilter)) _locFilter = 0;
            // Items.Clear and SelectedIndex below raise SelectionChanged; this flag makes
            // CmbLocation_Changed ignore them.
            _fillingLoc = true;
            cmbLocation.Items.Clear();
            // The first item always has Tag 0, meaning no location filter. Its text reads "no
            // locations" when the project has none.
            cmbLocation.Items.Add(new ComboBoxItem { Content = _projLocs.Count > 0 ? (ar ? "— كل المواقع —" : "— All locations —") : (ar ? "— لا مواقع لهذا المشروع —" : "— No locations for this project —"), Tag = 0 });
            int sel = 0;
            foreach (var (code, nm) in _projLocs)
            {
                cmbLocation.Items.Add(new ComboBoxItem { Content = nm, Tag = code });
                // Index 0 is the all-locations item, so the location at list position k sits at
                // combo index k + 1.
                if (code == _locFilter) sel = cmbLocation.Items.Count - 1;
            }
            cmbLocation.SelectedIndex = sel;
            // With no locations the combo is disabled and the filter stays at 0.
            cmbLocation.IsEnabled = _projLocs.Count > 0;
            _fillingLoc = false;
        }

        // فلتر الموقع (على موقع الموظف فى الجدول)
        private void CmbLocation_Changed(object s, SelectionChangedEventArgs e)
        {
            // Skips events raised while the combo is refilled or before InitializeComponent has
            // finished.
            if (_fillingLoc || !IsInitialized) return;
            // Tag holds a boxed int; anything else, including no selection, means no filter.
            _locFilter = (cmbLocation.SelectedItem as ComboBoxItem)?.Tag is int c ? c : 0;
            ApplyGridSearch();
            UpdateRecordsText();
        }
        private void BtnLocations_Click(object s, RoutedEventArgs e)
        {
            // Works only when the page is hosted in a desktop window; otherwise the click does
            // nothing.
            if (Window.GetWindow(this) is desktop main)
                main.OpenFormByKey("WorkLocationsForm", "مواقع العمل", "Locations", "📍");
        }

        // مواقع بصمة الموظفين فى قاموس emp_code → [(كود الموقع, الاسم)] — فى استعلام واحد بدل استعلام لكل موظف
        private Dictionary<string, List<(int, string)>> LoadEmpSites(string empCondition)
        {
            // Keys are trimmed emp_code values compared ignoring case, so they match row.emp_code
            // in ApplyRowLocation.
            var sites = new Dictionary<string, List<(int, string)>>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string lf = _language == 0 ? "w.aname" : "w.ename";
                // empCondition is placed into the WHERE clause as SQL text, so callers pass a full
                // condition on es.emp_code. Soft-deleted sites are left out, and names fall back
                // to Arabic.
                var dt3 = DatabaseHelper.ExecuteQuery($@"SELECT es.emp_code, es.location_code, ISNULL(NULLIF({lf},''), ISNULL(w.aname,'')) AS nm
                    FROM employee_sites es LEFT JOIN work_locations w ON w.code = es.location_code
                    WHERE ISNULL(es.is_deleted, 0) = 0 AND {empCondition} ORDER BY es.location_code");
                foreach (DataRow r in dt3.Rows)
                {
                    var code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    // Creates the employee's list on the first site, then appends the rest in
                    // location_code order.
                    if (!sites.TryGetValue(code, out var list)) sites[code] = list = new List<(int, string)>();
                    list.Add((Convert.ToInt32(r["location_code"]), r["nm"]?.ToString()?.Trim() ?? ""));
                }
            }
            catch { }
            // On failure, returns whatever was gathered before the exception, possibly nothing.
            return sites;
        }

        // موقع العرض فى صف واحد: مواقع بصمة الموظف تتقدّم إذا وُجدت، وإلا موقع العمل فى ملفه
        private static void ApplyRowLocation(ManpowerAssignRow row, string locCode, string locName, Dictionary<string, List<(int, string)>> sites)
        {
            // location_code always holds the profile location, even when sites exist; empty or
            // non-numeric text gives 0.
            row.location_code = int.TryParse(locCode, out int lc) ? lc : 0;
            // site_codes is replaced, never merged, so a row keeps no site codes from an earlier
            // call.
            row.site_codes = new HashSet<int>();
            if (sites.TryGetValue(row.emp_code, out var list) && list.Count > 0)
            {
                foreach (var (sc, _) in list) row.site_codes.Add(sc);
                // For example, sites (3, "A") and (5, "B") give site_codes {3, 5} and the name "📌
                // A، B".
                row.location_name = "📌 " + string.Join("، ", list.Select(x => x.Item2));
            }
            else row.location_name = locName.Length > 0 ? locName : "—";
        }
        // موقع الموظف: موقع البصمة إذا حُدّد، وإلا موقع العمل فى شاشة الملف — مقروءاً من القاعدة مع ملف الموظف
        private void RefreshRowLocation(ManpowerAssignRow row)
        {
            try
            {
                // Single quotes are doubled so the code fits inside the N'…' literal.
                string ec = row.emp_code.Replace("'", "''");
                string lf = _language == 0 ? "w.aname" : "w.ename";
                // Codes are compared as text on both sides, so a numeric location code matches the
                // employee's work_location_id stored as text.
                var dt2 = DatabaseHelper.ExecuteQuery($@"SELECT ISNULL(CONVERT(NVARCHAR(20), e.work_location_id), '') AS loc_code, ISNULL(NULLIF({lf},''), ISNULL(w.aname,'')) AS loc_name
                    FROM employees e LEFT JOIN work_locations w ON CONVERT(NVARCHAR(20), w.code) = CONVERT(NVARCHAR(20), e.work_location_id) WHERE e.emp_code = N'{ec}'");
                if (dt2.Rows.Count > 0)
                {
                    // The site lookup runs only when the employee exists, and only for this one
                    // employee.
                    var sites = LoadEmpSites("es.emp_code = N'" + ec + "'");
                    ApplyRowLocation(row, dt2.Rows[0]["loc_code"]?.ToString()?.Trim() ?? "", dt2.Rows[0]["loc_name"]?.ToString()?.Trim() ?? "", sites);
                }
            }
            catch { }
        }

        // تحديد موقع بصمة الموظف من مواقع المشروع مباشرة فى شاشة التعيين
        private void LocationCell_Click(object sender, MouseButtonEventArgs e)
        {
            if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
            if (!PermissionGate.CanEdit("projects")) return;
            if (!(sender is FrameworkElement fe && fe.DataContext is ManpowerAssignRow row)) return;
            bool ar = _language == 0;
            // A vacant slot has no employee to attach a location to.
            if (string.IsNullOrEmpty(row.emp_code))
            { UpdateStatus(ar ? "عيّن موظفاً على هذه الخانة أولاً، ثم حدّد موقعه" : "Assign an employee to this slot first, then set the location", false); return; }
            // Rows with fingerprint sites are edited from the sites screen, so this picker never
            // overwrites them.
            if (row.has_sites)
            { UpdateStatus(ar ? "لهذا الموظف مواقع بصمة محددة، وتُعدَّل من شاشة «مواقع بصمة الموظف»" : "This employee has specific check-in sites; change them in «Employee Check-in Sites»", false); return; }
            // The picker offers only this project's locations, so there is nothing to choose from
            // without them.
            if (_projLocs.Count == 0)
            { UpdateStatus(ar ? "لا توجد مواقع مرتبطة بهذا المشروع. أضفها من زر ➕ بجوار فلتر الموقع" : "No locations are linked to this project. Add them with the ➕ button next to the location filter", false); return; }
            _editingLocRow = row;
            searchLocation.Language = _language; searchLocation.ApplyTheme(_isDarkMode); searchLocation.Clear();
            // Codes are passed as text and parsed back in SearchLocation_ItemSelected.
            foreach (var (code, nm) in _projLocs) searchLocation.AddItem(nm, code.ToString());
            popupLocation.IsOpen = true;
            searchLocation.Open();
        }
        private void SearchLocation_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            popupLocation.IsOpen = false;
            // Returns when no row is being edited, or the code is not a number or not positive.
            var row = _editingLocRow; if (row == null || !int.TryParse(e.Code, out int site) || site <= 0) return;
            try
            {
                // The site is stored first; only after it succeeds is the row updated locally,
                // without a full reload.
                Work_Hub.Services.ProjectDaySource.SetSite(row.emp_code, site, _syncService);
                row.location_code = site;
                // FirstOrDefault on the value-tuple list yields a default tuple with a null name
                // when the code is missing, hence the fallback to an empty string.
                row.location_name = _projLocs.FirstOrDefault(x => x.code == site).nm ?? "";
                // The filter is reapplied because the new location can hide or show this row under
                // the current location filter.
                ApplyGridSearch(); UpdateRecordsText();
                UpdateStatus(_language == 0 ? "✅ تم حفظ موقع الموظف" : "✅ Employee location saved", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        private void SearchLocation_SearchClosed(object sender, EventArgs e) { popupLocation.IsOpen = false; }

        private void SelectProject(string code, string name)
        {
            // The state is set before LoadData, which reads _selectedProjectCode.
            _selectedProjectCode = code;
            txtProjectFilter.Text = name;
            LoadData();
        }

        private void ProjectFilter_Click(object s, MouseButtonEventArgs e)
        {
            popupProjectSearch.IsOpen = true;
            searchProject.Open();
        }

        private void SearchProject_ItemSelected(object s, SearchItemSelectedEventArgs e)
        {
            popupProjectSearch.IsOpen = false;
            // An empty code is ignored, so closing without a choice keeps the current project.
            if (!string.IsNullOrEmpty(e.Code)) SelectProject(e.Code, e.Name);
        }
        private void SearchProject_SearchClosed(object s, EventArgs e) { popupProjectSearch.IsOpen = false; }

        // حفظ عمود الفرز واتجاهه ليُعاد تطبيقهما بعد كل تحميل
        private void DgMain_Sorting(object s, DataGridSortingEventArgs e)
        {
            // DataGrid raises Sorting before it flips the column's direction, so the new direction
            // is the opposite of the current one: Ascending becomes Descending, while Descending
            // or none becomes Ascending. The event is not handled, so the grid still sorts itself.
            _sortPath = e.Column.SortMemberPath ?? "";
            _sortDir = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
        }

        // بحث حى فى الجدول — يشمل كل الأعمدة المعروضة
        private void TxtGridSearch_Changed(object s, TextChangedEventArgs e)
        {
            // The text is trimmed, so spaces alone mean no search.
            _gridSearch = (txtGridSearch.Text ?? "").Trim();
            txtGridSearchHint.Visibility = _gridSearch.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            ApplyGridSearch();
            UpdateRecordsText();
        }

        // يجمع نص البحث وفلتر الموقع معاً؛ الخانات الشاغرة لا يخفيها فلتر الموقع
        private void ApplyGridSearch()
        {
            try
            {
                // Nothing to filter before LoadData has bound the list.
                if (dgMain.ItemsSource == null) return;
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(dgMain.ItemsSource);
                if (view == null) return;
                // إنهاء أى تحرير جارٍ قبل تغيير الفلتر، وإلا لا يتحدّث العرض
                try
                {
                    // The pending cell and row edits are committed first; the view refuses a new
                    // Filter while an item is being edited.
                    dgMain.CommitEdit(DataGridEditingUnit.Cell, true);
                    dgMain.CommitEdit(DataGridEditingUnit.Row, true);
                }
                catch { }
                // Covers an edit still open on the view after the grid commits.
                if (view is IEditableCollectionView ecv && ecv.IsEditingItem)
                {
                    try { ecv.CommitEdit(); } catch { }
                }
                // The lambda captures these copies, so later typing takes effect only through
                // another call.
                string q = _gridSearch; int lf = _locFilter;
                // بحث فارغ وكل المواقع: بلا فلتر
                if (q.Length == 0 && lf == 0) { view.Filter = null; return; }
                // Case-insensitive substring test; null or empty fields never match.
                bool Has(string v) => !string.IsNullOrEmpty(v) && v.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0;
                view.Filter = o =>
                {
                    if (!(o is ManpowerAssignRow r)) return false;
                    // فلتر الموقع: كود موقع ملف الموظف أو أى موقع بصمة له
                    if (lf != 0 && !string.IsNullOrEmpty(r.emp_code) && r.location_code != lf && !r.site_codes.Contains(lf)) return false;
                    if (q.Length == 0) return true;
                    return Has(r.position_desc) || Has(r.actual_position) || Has(r.plan_code) || Has(r.emp_code) ||
                           Has(r.emp_name) || Has(r.location_name) || Has(r.status_display) || Has(r.start_date) ||
                           EmployeeNoCache.Matches(r.emp_code, q);
                };
            }
            catch { }
        }

        // العدّاد يقرأ الصفوف الظاهرة من عرض الجدول نفسه
        private void UpdateRecordsText()
        {
            // The selection counter is refreshed here, because each count change may change which
            // rows are visible and selectable.
            UpdateSelectionUi();
            var total = _allRows.Count;
            // With no search and no location filter, every row is visible, so the view is not
            // enumerated.
            if (_gridSearch.Length == 0 && _locFilter == 0) { txtRecordsCount.Text = _language == 0 ? $"{total} تعيين" : $"{total} assignments"; return; }
            int shown = 0;
            // Enumerating the view yields only rows that pass the filter. For example, 12 of 40
            // rows shown gives "12 of 40 assignments".
            try { var view = System.Windows.Data.CollectionViewSource.GetDefaultView(dgMain.ItemsSource); if (view != null) foreach (var _ in view) shown++; }
            catch { }
            txtRecordsCount.Text = _language == 0 ? $"{shown} من {total} تعيين" : $"{shown} of {total} assignments";
        }

        private void ReapplySort()
        {
            // الفلتر يتبع الحالة الفعلية دائماً، والفرز فقط إذا اختير عمود
            ApplyGridSearch();
            // With no chosen column, rows keep LoadData's build order: plan code, then slot.
            if (string.IsNullOrEmpty(_sortPath) || !_sortDir.HasValue || dgMain.ItemsSource == null) return;
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(dgMain.ItemsSource);
            // Clearing first keeps a single sort description, so a column chosen earlier does not
            // act as a secondary key.
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription(_sortPath, _sortDir.Value));
            // Marks only the chosen column with the direction, so the header arrow matches the
            // sort that is applied.
            foreach (var col in dgMain.Columns)
                col.SortDirection = col.SortMemberPath == _sortPath ? _sortDir : null;
        }

        private void LoadData()
        {
            try
            {
                // The list is cleared in place because the grid holds this same instance.
                _allRows.Clear();
                // Locations are loaded first so _locFilter is checked against the current project
                // before any filter runs.
                LoadProjectLocations();
                // With no project, the grid is rebound to the empty list and the counters reset to
                // zero.
                if (string.IsNullOrEmpty(_selectedProjectCode)) { dgMain.ItemsSource = null; dgMain.ItemsSource = _allRows; ReapplySort(); UpdateStats(); return; }

                string code = _selectedProjectCode.Replace("'", "''");
                string nField = _language == 0 ? "e.full_name_ar" : "e.full_name_en";

                // ساعات الدوام العادية ولغة العرض لحساب الساعات والإضافى فى الصفوف
                ManpowerAssignRow.NormalHours = Work_Hub.Attendance.ContractHours.NormalDailyHours;
                ManpowerAssignRow.Ar = _language == 0;
                // Without the column, the query below selects a typed NULL in its place, so
                // own_hours stays unset instead of failing the query.
                bool hasOwn = HasOwnHoursColumn();
                // الخطة ثم التعيينات النشطة مرة واحدة وتُوزَّع على الخانات — بدل استعلام لكل خانة
                var planDt = DatabaseHelper.ExecuteQuery($@"SELECT p.position_code, p.position_desc, p.headcount, ISNULL(p.budgeted_total,0) AS budgeted_total, p.contract_daily_hours,
                    ISNULL(CONVERT(NVARCHAR(50), p.job_title_id), '') AS plan_jt
                    FROM project_manpower_plan p WHERE p.project_code=N'{code}' AND p.is_deleted=0 ORDER BY p.position_code");
                string lField = _language == 0 ? "w.aname" : "w.ename";
                string jField = _language == 0 ? "j.aname" : "j.ename";
                // Only active, non-deleted assignments are read, ordered by plan code and then Id,
                // so the same employee lands in the same slot number on each reload.
                var actDt = DatabaseHelper.ExecuteQuery($@"SELECT a.Id, a.plan_code, a.emp_code, ISNULL({nField}, ISNULL(e.full_name_ar,'')) AS emp_name,
                    ISNULL(a.actual_salary,0) AS actual_salary, ISNULL(a.actual_allowances,0) AS actual_allowances,
                    a.start_date, a.status, {(hasOwn ? "a.contract_daily_hours" : "CAST(NULL AS DECIMAL(5,2))")} AS own_hours,
                    ISNULL(CONVERT(NVARCHAR(20), e.work_location_id), '') AS loc_code, ISNULL(NULLIF({lField},''), ISNULL(w.aname,'')) AS loc_name,
                    ISNULL(CONVERT(NVARCHAR(50), e.job_title_id), '') AS emp_jt, ISNULL(NULLIF({jField},''), ISNULL(j.aname,'')) AS emp_jt_name
                    FROM project_manpower_assign a LEFT JOIN employees e ON a.emp_code = e.emp_code
                    LEFT JOIN work_locations w ON CONVERT(NVARCHAR(20), w.code) = CONVERT(NVARCHAR(20), e.work_location_id)
                    LEFT JOIN job_titles j ON j.code = e.job_title_id
                    WHERE a.project_code=N'{code}' AND a.is_deleted=0 AND a.status='Active' ORDER BY a.plan_code, a.Id");
                // A subquery limits the site lookup to employees actively assigned to this
                // project, so one query serves every row.
                var empSites = LoadEmpSites("es.emp_code IN (SELECT x.emp_code FROM project_manpower_assign x WHERE x.project_code=N'" + code + "' AND x.is_deleted=0 AND x.status='Active')");
                // Groups assignments by plan code so each position takes its own employees without
                // another query.
                var actByPlan = new Dictionary<string, List<DataRow>>();
                foreach (DataRow ar in actDt.Rows)
                {
                    var pcKey = ar["plan_code"]?.ToString() ?? "";
                    if (!actByPlan.ContainsKey(pcKey)) actByPlan[pcKey] = new List<DataRow>();
                    actByPlan[pcKey].Add(ar);
                }
                foreach (DataRow prow in planDt.Rows)
                {
                    var plan_code = prow["position_code"]?.ToString()?.Trim() ?? "";
                    var plan_desc = prow["position_desc"]?.ToString()?.Trim() ?? "";
                    int headcount = prow["headcount"] != DBNull.Value ? Convert.ToInt32(prow["headcount"]) : 0;
                    decimal budgeted_total = prow["budgeted_total"] != DBNull.Value ? Convert.ToDecimal(prow["budgeted_total"]) : 0;
                    // Plan hours are null when missing or not positive.
                    decimal? plan_hours = prow["contract_daily_hours"] != DBNull.Value && Convert.ToDecimal(prow["contract_daily_hours"]) > 0 ? Convert.ToDecimal(prow["contract_daily_hours"]) : (decimal?)null;
                    string plan_jt = prow["plan_jt"]?.ToString()?.Trim() ?? "";
                    var assigned = actByPlan.ContainsKey(plan_code) ? actByPlan[plan_code] : new List<DataRow>();   // كل المعيّنين على هذه الوظيفة
                    // Slots are the larger of headcount and actual assignments. For example,
                    // headcount 3 with 5 assigned gives 5 filled rows, and headcount 4 with 1
                    // assigned gives 1 filled and 3 vacant rows.
                    int slots = Math.Max(headcount, assigned.Count);
                    // A position with zero headcount and nobody assigned gets no rows.
                    if (slots <= 0) continue;

                    for (int i = 0; i < slots; i++)
                    {
                        var row = new ManpowerAssignRow { plan_code = plan_code, position_desc = plan_desc, slot_no = i + 1, budgeted_total = budgeted_total, plan_hours = plan_hours, plan_jt = plan_jt };

                        // The first assigned.Count slots take the employees in Id order; the rest
                        // stay vacant.
                        if (i < assigned.Count)
                        {
                            var arow = assigned[i];
                            row.Id = Convert.ToInt32(arow["Id"]);
                            row.emp_code = arow["emp_code"]?.ToString()?.Trim() ?? "";
                            row.emp_name = arow["emp_name"]?.ToString()?.Trim() ?? "";
                            row.actual_salary = arow["actual_salary"] != DBNull.Value ? Convert.ToDecimal(arow["actual_salary"]) : 0;
                            row.actual_allowances = arow["actual_allowances"] != DBNull.Value ? Convert.ToDecimal(arow["actual_allowances"]) : 0;
                            // The yyyy-MM-dd form is the text SaveRow writes back as the
                            // start_date literal.
                            row.start_date = arow["start_date"] != DBNull.Value ? Convert.ToDateTime(arow["start_date"]).ToString("yyyy-MM-dd") : "";
                            row.status = arow["status"]?.ToString() ?? "Active";
                            // Only positive own hours are kept; otherwise the row follows the plan
                            // hours.
                            if (arow["own_hours"] != DBNull.Value && Convert.ToDecimal(arow["own_hours"]) > 0) row.own_hours = Convert.ToDecimal(arow["own_hours"]);

                            ApplyRowLocation(row, arow["loc_code"]?.ToString()?.Trim() ?? "", arow["loc_name"]?.ToString()?.Trim() ?? "", empSites);
                            row.SetActualPosition(arow["emp_jt"]?.ToString() ?? "", arow["emp_jt_name"]?.ToString() ?? "");
                        }
                        else
                        {
                            // A vacant slot starts with today's date, so picking an employee for
                            // it saves today as the start date unless the user changes it.
                            row.status = "Open";
                            row.start_date = DateTime.Today.ToString("yyyy-MM-dd");
                        }

                        var style = GetStatusStyle(row.status);
                        row.status_display = style.text; row.status_bg = style.bg; row.status_fg = style.fg;
                        _allRows.Add(row);
                    }
                }

                // Clearing ItemsSource before setting the same list again makes the grid rebind
                // and show the rebuilt rows.
                dgMain.ItemsSource = null;
                dgMain.ItemsSource = _allRows;
                ReapplySort();
                UpdateStats();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} خانة" : $"Loaded {_allRows.Count} slots", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private (string text, SolidColorBrush bg, SolidColorBrush fg) GetStatusStyle(string st)
        {
            // Unknown status values are shown exactly as stored, with the neutral default brushes.
            string t = st switch {
                "Active" => _language == 0 ? "نشط" : "Active", "Open" => _language == 0 ? "شاغرة" : "Vacant",
                "Transferred" => _language == 0 ? "منقول" : "Transferred", "Ended" => _language == 0 ? "منتهي" : "Ended", _ => st };
            var (bg, fg) = st switch {
                "Active" => ("#DCFCE7", "#166534"), "Open" => ("#FEF9C3", "#854D0E"),
                "Transferred" => ("#FEF3C7", "#92400E"), "Ended" => ("#FEE2E2", "#991B1B"), _ => ("#F1F5F9", "#475569") };
            // New brushes are created on every call; TB parses each hex text.
            return (t, TB(bg), TB(fg));
        }

        private void UpdateStats()
        {
            // The total counts every slot row, vacant ones included, while the next counter counts
            // only Active ones.
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat0.Text = _allRows.Count(r => r.status == "Active").ToString();
            var budget = _allRows.Sum(r => r.budgeted_total);
            var actual = _allRows.Sum(r => r.actual_total);
            txtStat1.Text = budget.ToString("N0");
            txtStat2.Text = actual.ToString("N0");
            // Saved adds positive variances and exceeded adds the size of negative ones. For
            // example, variances +200, −150 and +50 give saved 250 and exceeded 150.
            var saved = _allRows.Where(r => r.variance > 0).Sum(r => r.variance);
            var exceed = _allRows.Where(r => r.variance < 0).Sum(r => Math.Abs(r.variance));
            txtStat3.Text = saved.ToString("N0");
            txtStat4.Text = exceed.ToString("N0");
            // صافي الفرق = التقديري - الفعلي: موجب = وفّر، سالب = تجاوز (ألوانه تتبع الإشارة)
            decimal net = budget - actual;
            // A negative net is shown in parentheses, so −1500 prints as (1,500) with the current
            // culture's separators.
            txtStat5.Text = net >= 0 ? net.ToString("N0") : $"({Math.Abs(net):N0})";
            bool arLbl = _language == 0;
            lblStat5.Text = net > 0 ? (arLbl ? "صافى الفرق — وفر" : "Net Difference — Saved")
                          : net < 0 ? (arLbl ? "صافى الفرق — تجاوز" : "Net Difference — Exceeded")
                          : (arLbl ? "صافى الفرق" : "Net Difference");
            string snb, snf;
            if (net > 0) { snb = "#DCFCE7"; snf = "#15803D"; }
            else if (net < 0) { snb = "#FEE2E2"; snf = "#B91C1C"; }
            else { snb = "#F1F5F9"; snf = "#334155"; }
            brdStat5.Background = TB(snb);
            txtStat5.Foreground = TB(snf);
            lblStat5.Foreground = TB(snf);
            // Also refreshes the record counter and selection state after any recalculation.
            UpdateRecordsText();
        }

        private void BtnAssign_Click(object s, RoutedEventArgs e)
        {
            if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
            // Without a project, the assign window is not opened.
            if (string.IsNullOrEmpty(_selectedProjectCode)) { UpdateStatus(_language == 0 ? "اختر المشروع أولاً" : "Select project first", false); return; }
            // Passes the project, 0, the language and the current location filter; the grid
            // reloads only when the dialog returns true.
            var win = new ManpowerAssignWindow(_selectedProjectCode, 0, _language, _locFilter);
            // يُمرَّر فلتر الموقع الحالى لنافذة التعيين
            win.ApplyTheme(_isDarkMode);
            win.Owner = Window.GetWindow(this);
            if (win.ShowDialog() == true) LoadData();
        }

        private void BtnTransfer_Click(object s, RoutedEventArgs e)
        {
            if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
            // The button's Tag holds the assignment Id; vacant rows carry no positive Id, so the
            // click does nothing there.
            if (s is Button btn && btn.Tag is int assignId && assignId > 0)
            {
                var win = new ManpowerTransferWindow(assignId, _language);
                win.ApplyTheme(_isDarkMode);
                win.Owner = Window.GetWindow(this);
                if (win.ShowDialog() == true) LoadData();
            }
        }

        // إزالة الموظف من الخانة → تصبح الخانة شاغرة.
        // السؤال يميّز بين خطأ الإدخال (حذف نهائى) والتغيير الطبيعى (إنهاء التعيين يوم تاريخه)
        private void BtnRemove_Click(object s, RoutedEventArgs e)
        {
            if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
            // Only saved assignments can be removed.
            if (!(s is Button btn && btn.Tag is int id && id > 0)) return;
            if (!PermissionGate.CanEdit("projects")) return;
            // Yes deletes the assignment; No ends it, and EndAssignment then asks for its own
            // confirmation.
            if (msk_ask.Show(_language == 0
                ? "هل أُدخل هذا الموظف بالخطأ؟\n\nنعم: حذف التعيين نهائياً (لا يظهر فى سجل الموظف ولا فى التكلفة).\nلا: إنهاء التعيين بتاريخ اليوم مع الاحتفاظ بالسجل."
                : "Was this employee assigned by mistake?\n\nYes: delete the assignment (it will not appear in the employee's history or cost).\nNo: end the assignment today and keep the record.",
                _language == 0 ? "نعم — حذف" : "Yes — delete", _language == 0 ? "لا — إنهاء التعيين" : "No — end assignment"))
                DeleteAssignment(id);
            else EndAssignment(id);
        }

        // خطأ إدخال: حذف منطقى (يختفى من السجل ومن التكلفة) وتصبح الخانة شاغرة
        private void DeleteAssignment(int id)
        {
            try
            {
                // The plan code is read first so that position's Filled/Open status can be
                // recalculated after the removal.
                string planCode = DatabaseHelper.ExecuteScalar<string>($"SELECT plan_code FROM project_manpower_assign WHERE Id={id}") ?? "";
                ApplyRemoval(id, true);
                RecalcPlanStatus(planCode);
                // Reloading redraws the removed employee's slot as vacant.
                LoadData();
                UpdateStatus(_language == 0 ? "تم حذف التعيين — أصبحت الخانة شاغرة" : "Assignment deleted — slot is now vacant", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // التغيير الطبيعى: إنهاء التعيين يوم تاريخه مع الاحتفاظ بالسجل (تظل الوظيفة شاغرة)
        private void EndAssignment(int id)
        {
            // Also called by Shift+Delete, which passes the current row's Id.
            if (id <= 0) return;
            // This second confirmation lets the user back out of ending the assignment.
            if (!msk_ask.Show(_language == 0 ? "إنهاء تعيين هذا الموظف؟ (تظل الوظيفة شاغرة)" : "End this assignment? (Position stays vacant)")) return;
            try
            {
                string planCode = DatabaseHelper.ExecuteScalar<string>($"SELECT plan_code FROM project_manpower_assign WHERE Id={id}") ?? "";
                ApplyRemoval(id, false);
                RecalcPlanStatus(planCode);
                LoadData();
                UpdateStatus(_language == 0 ? "تم إنهاء التعيين — أصبحت الخانة شاغرة" : "Assignment ended — slot is now vacant", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // تنفيذ الإزالة لصف واحد — مشترك بين زر الحذف الفردى والجماعى
        private void ApplyRemoval(int id, bool mistaken)
        {
            // A mistaken entry is soft-deleted, which removes it from every query filtering
            // is_deleted=0. A normal end sets status Ended with today's end_date, so the record
            // stays but drops out of the active queries.
            DatabaseHelper.ExecuteNonQuery(mistaken
                ? $"UPDATE project_manpower_assign SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={id}"
                : $"UPDATE project_manpower_assign SET status='Ended', end_date=GETDATE(), modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={id}");
            // Plan status is not recalculated here; every caller does it after its removals.
            SyncAssignFullRow(id, false);
        }

        // الصفوف المحدّدة من الظاهرة فقط (بعد البحث وفلتر الموقع) — والشاغرة لا تُحدّد أصلاً
        private List<ManpowerAssignRow> SelectedRows(out int selectable)
        {
            var sel = new List<ManpowerAssignRow>();
            selectable = 0;
            try
            {
                // Reads the filtered view, so rows hidden by search or location are never selected
                // or counted.
                var view = dgMain.ItemsSource == null ? null : System.Windows.Data.CollectionViewSource.GetDefaultView(dgMain.ItemsSource);
                if (view != null)
                    foreach (var o in view)
                        if (o is ManpowerAssignRow r && r.can_select)
                        {
                            // selectable counts every visible row that can be selected, used by
                            // UpdateSelectionUi to decide the select-all box.
                            selectable++;
                            if (r.is_selected) sel.Add(r);
                        }
            }
            catch { }
            return sel;
        }

        // عدّاد الزر + حالة «تحديد الكل» للظاهر فقط: بلا محدّد يُعطّل الزر
        private void UpdateSelectionUi()
        {
            // Returns while the named controls do not exist yet, which can happen when events fire
            // during InitializeComponent.
            if (btnRemoveSelected == null) return;
            int total; var sel = SelectedRows(out total);
            bool ar = _language == 0;
            txtRemoveSelected.Text = sel.Count > 0
                ? (ar ? $"إزالة المحددين ({sel.Count})" : $"Remove selected ({sel.Count})")
                : (ar ? "إزالة المحددين" : "Remove selected");
            // The button needs both a selection and edit permission.
            btnRemoveSelected.IsEnabled = sel.Count > 0 && PermissionGate.CanEdit("projects");
            chkSelectAll.IsChecked = total > 0 && sel.Count == total ? true : false;   // قيمة صريحة لا null حتى لا تبقى الحالة الثالثة
            // With no selectable visible rows, the select-all box is disabled.
            chkSelectAll.IsEnabled = total > 0;
        }
        private void ChkRow_Click(object s, RoutedEventArgs e) => UpdateSelectionUi();
        // «تحديد الكل» يشمل الصفوف الظاهرة فقط
        private void ChkSelectAll_Click(object s, RoutedEventArgs e)
        {
            // The click has already toggled the box, so IsChecked is the new state to apply.
            bool val = chkSelectAll.IsChecked == true;
            try
            {
                var view = dgMain.ItemsSource == null ? null : System.Windows.Data.CollectionViewSource.GetDefaultView(dgMain.ItemsSource);
                if (view != null)
                    foreach (var o in view)
                        if (o is ManpowerAssignRow r && r.can_select) r.is_selected = val;   // الشاغرة لا تُحدّد أبداً
            }
            catch { }
            UpdateSelectionUi();
        }
        private void BtnRemoveSelected_Click(object s, RoutedEventArgs e)
        {
            if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
            if (!PermissionGate.CanEdit("projects")) return;
            bool ar = _language == 0;
            // Removes only selected rows that are visible now; hidden ones keep their check but
            // are not removed.
            var sel = SelectedRows(out _);
            if (sel.Count == 0) { UpdateStatus(ar ? "حدّد الموظفين أولاً من خانة التحديد بجانب كل سطر" : "Select employees first using the checkbox on each row", false); return; }
            int n = sel.Count;
            // خطأ الإدخال (حذف نهائى) أم تغيير طبيعى (إنهاء بتاريخ اليوم) — فى دفعة واحدة
            bool mistaken = msk_ask.Show(ar
                ? $"إزالة {n} موظف محدد من خاناتهم.\n\nهل أُدخلوا بالخطأ؟\n\nنعم: حذف التعيينات نهائياً (لا تظهر فى سجل الموظفين ولا فى التكلفة).\nلا: إنهاء التعيينات بتاريخ اليوم مع الاحتفاظ بالسجل."
                : $"Remove {n} selected employee(s) from their slots.\n\nWere they assigned by mistake?\n\nYes: delete the assignments (they will not appear in the employees' history or cost).\nNo: end the assignments today and keep the records.",
                ar ? "نعم — حذف" : "Yes — delete", ar ? "لا — إنهاء التعيين" : "No — end assignment");
            // The second dialog confirms the count; refusing returns before anything is written.
            if (!msk_ask.Show(mistaken
                ? (ar ? $"حذف {n} تعيين نهائياً؟ (تصبح خاناتهم شاغرة)" : $"Delete {n} assignment(s)? (their slots become vacant)")
                : (ar ? $"إنهاء {n} تعيين بتاريخ اليوم؟ (تظل الوظائف شاغرة)" : $"End {n} assignment(s) today? (positions stay vacant)")))
                return;
            // touched collects plan codes so each position's status is recalculated once, however
            // many of its slots were removed.
            int done = 0; var failed = new List<string>(); var touched = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                foreach (var r in sel)
                {
                    // Each row is removed on its own; a failure is recorded and the loop goes on,
                    // and rows already removed stay removed.
                    try { ApplyRemoval(r.Id, mistaken); touched.Add(r.plan_code); done++; }
                    catch (Exception ex) { failed.Add($"{r.emp_name} ({r.position_desc}): {ex.Message}"); }
                }
                // Runs only for plans that had at least one successful removal.
                foreach (var pc in touched) RecalcPlanStatus(pc);
            }
            finally { Mouse.OverrideCursor = null; }
            LoadData();
            string msg = mistaken
                ? (ar ? $"تم حذف {done} تعيين — أصبحت خاناتهم شاغرة" : $"{done} assignment(s) deleted — slots are now vacant")
                : (ar ? $"تم إنهاء {done} تعيين — أصبحت خاناتهم شاغرة" : $"{done} assignment(s) ended — slots are now vacant");
            if (failed.Count == 0) UpdateStatus(msg, true);
            else
            {
                UpdateStatus(msg + (ar ? $" · تعذّر {failed.Count}" : $" · {failed.Count} failed"), false);
                // Lists at most ten failures, with an ellipsis when there are more.
                msgs.Show((ar ? $"تعذّرت إزالة {failed.Count} تعيين:\n\n" : $"{failed.Count} assignment(s) could not be removed:\n\n") + string.Join("\n", failed.Take(10)) + (failed.Count > 10 ? "\n…" : ""));
            }
        }

        private void DgMain_CellEditEnding(object s, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits are ignored and nothing is saved.
            if (e.EditAction != DataGridEditAction.Commit) return;
            // Cancelling keeps the old value in the cell.
            if (!PermissionGate.CanEdit("projects")) { e.Cancel = true; return; }
            if (UserProjectScope.BlockManpowerEdit(App.Language)) { e.Cancel = true; return; }
            var row = e.Row.Item as ManpowerAssignRow;
            if (row == null) return;

            var col = e.Column;
            // The work is posted at Background priority so it runs after the edit's binding has
            // written the new value into the row.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (col == colHours)
                {
                    bool ar = _language == 0;
                    // The row flags a rejected hours value; the flag is cleared and the method
                    // returns without saving.
                    if (row.hours_invalid)
                    {
                        row.hours_invalid = false;
                        UpdateStatus(ar ? "⚠️ الساعات اليومية بين 1 و24 (اتركها فارغة ليتبع الموظف ساعات وظيفته)" : "⚠️ Daily hours must be between 1 and 24 (leave empty to follow the position hours)", false);
                        return;   // لا حفظ عند القيمة المرفوضة
                    }
                    if (string.IsNullOrEmpty(row.emp_code))
                    {
                        // A vacant slot cannot keep own hours; any typed value is cleared.
                        if (row.own_hours.HasValue) row.own_hours = null;
                        UpdateStatus(ar ? "عيّن موظفاً على هذه الخانة أولاً، ثم حدّد ساعاته اليومية" : "Assign an employee to this slot first, then set his daily hours", false);
                        return;
                    }
                    // الحفظ لا يتم إلا بعد تأكيد القاعدة وجود العمود الجديد — وإلا يُفقد الإدخال صامتاً
                    if (!HasOwnHoursColumn()) { UpdateStatus(ar ? "أعد تشغيل البرنامج لتفعيل ساعات الموظف" : "Restart the program to enable employee hours", false); LoadData(); return; }
                }
                // خانة الموظف: الاسم بلا بادئة + الراتب من بطاقته إذا لم يُدخل
                if (col == colEmpPicker && !string.IsNullOrEmpty(row.emp_code))
                {
                    // A typed employee code takes the plain cached name, falling back to the
                    // numbered label.
                    if (_plainNames.TryGetValue(row.emp_code, out var pn) && pn.Length > 0) row.emp_name = pn;
                    else if (_empNames.ContainsKey(row.emp_code)) row.emp_name = _empNames[row.emp_code];
                    // Card pay fills in only when the slot has no salary and no allowances yet.
                    if ((row.actual_salary == 0 && row.actual_allowances == 0))
                    {
                        var pay = GetEmpPay(row.emp_code);
                        row.actual_salary = pay.salary;
                        row.actual_allowances = pay.allowances;
                    }
                }
                // All other columns, and the checks above that passed, reach SaveRow.
                SaveRow(row);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        // Shift+Delete: إنهاء تعيين الموظف يوم تاريخه مع الاحتفاظ بالسجل
        private void DgMain_PreviewKeyDown(object s, KeyEventArgs e)
        {
            // Only Shift+Delete on a saved row ends the assignment; a plain Delete is left to the
            // grid.
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift)
                if (dgMain.CurrentItem is ManpowerAssignRow row && row.Id > 0)
                {
                    // Handled is set before the permission checks, so the grid never acts on the
                    // keystroke even when editing is blocked.
                    e.Handled = true;
                    if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
                    if (!PermissionGate.CanEdit("projects")) return;
                    EndAssignment(row.Id);
                }
        }

        private void SaveRow(ManpowerAssignRow row)
        {
            // A vacant slot or no project writes nothing.
            if (string.IsNullOrEmpty(row.emp_code) || string.IsNullOrEmpty(_selectedProjectCode)) return;
            try
            {
                string plan_code = row.plan_code.Replace("'", "''");
                string emp_code = row.emp_code.Replace("'", "''");
                string proj_code = _selectedProjectCode.Replace("'", "''");
                // An empty date or the dash placeholder is written as NULL; any other text is
                // quoted as a literal.
                string start_date = !string.IsNullOrEmpty(row.start_date) && row.start_date != "—" ? "'" + row.start_date.Replace("'", "''") + "'" : "NULL";
                // Invariant culture writes decimals with a dot, whatever the user's locale.
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                decimal total = row.actual_total;

                // The stored employee is read back to tell a pay or date edit from a replacement
                // of the employee.
                string prevEmp = row.Id > 0 ? (DatabaseHelper.ExecuteScalar<string>($"SELECT emp_code FROM project_manpower_assign WHERE Id={row.Id}") ?? "").Trim() : "";
                // Compared trimmed and ignoring case. For example, stored "e12" against typed
                // "E12" is not a change.
                bool changingEmp = row.Id > 0 && !string.Equals(prevEmp, row.emp_code.Trim(), StringComparison.OrdinalIgnoreCase);

                // New slots and replaced employees go through the checks and the insert or revive;
                // a same-employee edit takes the plain update below.
                if (row.Id == 0 || changingEmp)
                {
                    // التحقق: هل الموظف معيّن بالفعل في مشروع آخر؟ (التعيين الجديد وتغيير الموظف فى خانة قائمة سواء)
                    var chk = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 a.project_code, ISNULL(p.position_desc, a.plan_code) AS pos
                        FROM project_manpower_assign a LEFT JOIN project_manpower_plan p ON p.position_code = a.plan_code
                        WHERE a.emp_code=N'{emp_code}' AND a.project_code<>N'{proj_code}' AND a.status='Active' AND a.is_deleted=0
                        ORDER BY a.start_date DESC");
                    if (chk.Rows.Count > 0)
                    {
                        string conflictProj = chk.Rows[0]["project_code"]?.ToString() ?? "";
                        string conflictPos = chk.Rows[0]["pos"]?.ToString() ?? "";
                        msgs.Show(_language == 0
                            ? $"هذا الموظف معيَّن حالياً على المشروع «{conflictProj}» (الوظيفة: {conflictPos}).\n\nلا يُعيَّن الموظف على مشروعين. لنقله استخدم زر «نقل» من سطره فى المشروع «{conflictProj}»."
                            : $"This employee is currently assigned to project \"{conflictProj}\" (position: {conflictPos}).\n\nAn employee cannot be assigned to two projects. To move him, use the \"Transfer\" button on his row in project \"{conflictProj}\".");
                        UpdateStatus(_language == 0 ? "⚠️ الموظف معيَّن على المشروع " + conflictProj : "⚠️ Employee is assigned to project " + conflictProj, false);
                        // Reloading reverts the slot to its stored state, so the refused employee
                        // does not stay shown.
                        LoadData();
                        return;
                    }

                    // Refuses a second active assignment of the same employee in this project; it
                    // returns without reloading.
                    if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM project_manpower_assign WHERE project_code=N'{proj_code}' AND emp_code=N'{emp_code}' AND status='Active' AND is_deleted=0") > 0)
                    { UpdateStatus(_language == 0 ? "⚠️ هذا الموظف معيّن بالفعل في المشروع" : "⚠️ Employee already assigned in project", false); return; }

                    // فى حالة التغيير: يُحذف التعيين القديم أولاً لئلا تُجمع التكلفة مرتين
                    if (changingEmp)
                    {
                        DatabaseHelper.ExecuteNonQuery($"UPDATE project_manpower_assign SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={row.Id}");
                        SyncAssignFullRow(row.Id, false);
                    }

                    // سجل سابق لنفس الموظف + الخانة (بما فيه المحذوف) يُعاد تفعيله بدل إضافة سجل مكرر
                    int revive = DatabaseHelper.ExecuteScalar<int>($"SELECT ISNULL(MAX(Id),0) FROM project_manpower_assign WHERE plan_code=N'{plan_code}' AND emp_code=N'{emp_code}'");
                    // Clearing own_hours makes HoursSet write NULL, so the slot starts on the plan
                    // hours.
                    row.own_hours = null;   // التعيين الجديد يبدأ بساعات الوظيفة
                    if (revive > 0)
                    {
                        // The revived record is moved to this project with fresh pay, start date
                        // and Active status, and its end and transfer fields are cleared.
                        DatabaseHelper.ExecuteNonQuery($@"UPDATE project_manpower_assign SET project_code=N'{proj_code}', actual_salary={row.actual_salary.ToString(inv)}, actual_allowances={row.actual_allowances.ToString(inv)},
                            actual_total={total.ToString(inv)}, start_date={start_date}, end_date=NULL, status=N'Active', transfer_to_project=NULL, transfer_date=NULL, is_deleted=0,{HoursSet(row)}
                            modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={revive}");
                        int revId = revive;
                        SyncAssignFullRow(revId, false);
                        row.Id = revId;
                    }
                    else
                    {
                        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO project_manpower_assign (plan_code, project_code, emp_code, actual_salary, actual_allowances, actual_total, start_date, status, company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (N'{plan_code}', N'{proj_code}', N'{emp_code}', {row.actual_salary.ToString(inv)}, {row.actual_allowances.ToString(inv)}, {total.ToString(inv)}, {start_date}, N'Active', {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                        // The duplicate check above leaves this employee with no other active row
                        // in the project, so the highest active Id is the one just inserted.
                        int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT ISNULL(MAX(Id),0) FROM project_manpower_assign WHERE project_code=N'{proj_code}' AND emp_code=N'{emp_code}' AND status='Active' AND is_deleted=0");
                        SyncAssignFullRow(newId, true);
                        row.Id = newId;
                    }
                    // موقع الفلتر المختار يُحدَّد للموظف إذا لم تكن له مواقع بصمة، وإلا يتبع مواقع المشروع
                    if (_locFilter > 0 && !Work_Hub.Services.ProjectDaySource.HasSites(row.emp_code)) Work_Hub.Services.ProjectDaySource.SetSite(row.emp_code, _locFilter, _syncService);
                    else Work_Hub.Services.ProjectDaySource.FollowSite(row.emp_code, _selectedProjectCode, _syncService);
                    // Reads back the profile location and sites so the location column shows what
                    // is stored.
                    RefreshRowLocation(row);
                    row.status = "Active";
                    var style = GetStatusStyle("Active");
                    row.status_display = style.text; row.status_bg = style.bg; row.status_fg = style.fg;
                    // The slot was vacant and not selectable, so the row is told its selectable
                    // state changed.
                    row.RaiseSelectable();   // كانت خانة شاغرة غير قابلة للتحديد

                    // A new active assignment can turn the position from Open to Filled.
                    RecalcPlanStatus(plan_code);
                }
                else
                {
                    // The same employee keeps his record; only pay, start date, own hours and
                    // audit fields change.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE project_manpower_assign SET actual_salary={row.actual_salary.ToString(inv)}, actual_allowances={row.actual_allowances.ToString(inv)}, actual_total={total.ToString(inv)}, start_date={start_date},{HoursSet(row)} modified_by={App.UserCode}, modified_date=GETDATE(), Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}' WHERE Id={row.Id}");
                    SyncAssignFullRow(row.Id, false);
                }

                // Totals are recalculated from the rows, which already hold the new values.
                UpdateStats();
                UpdateStatus(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // عمود ساعات الموظف (contract_daily_hours) حديث: يُعاد فحصه حتى يوجد
        private bool HasOwnHoursColumn()
        {
            // Only a positive answer is cached, so once the column is added a later call finds it
            // without a restart.
            if (_ownHoursCol == true) return true;
            // COL_LENGTH returns NULL when the column is missing; an error counts as missing and
            // is checked again on the next call.
            try { _ownHoursCol = DatabaseHelper.ExecuteScalar<int>("SELECT CASE WHEN COL_LENGTH(N'project_manpower_assign', N'contract_daily_hours') IS NULL THEN 0 ELSE 1 END") == 1; }
            catch { _ownHoursCol = false; }
            return _ownHoursCol == true;
        }
        private string HoursSet(ManpowerAssignRow row)
        {
            // Returns a SET fragment with a leading space and a trailing comma, placed before
            // modified_by; it is empty without the column. For example, own hours 9.5 gives "
            // contract_daily_hours=9.5,".
            return HasOwnHoursColumn() ? " contract_daily_hours=" + (row.own_hours.HasValue ? row.own_hours.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "NULL") + "," : "";
        }

        // مزامنة سطر التعيين كاملاً عبر خدمة المزامنة
        private void SyncAssignFullRow(int id, bool isNew)
        {
            // Syncing is optional; without a service, only the local write happens.
            if (_syncService == null) return;
            try
            {
                // Reads the whole stored row after the write, so the sync carries exactly what the
                // database now holds.
                var one = DatabaseHelper.ExecuteQuery($"SELECT * FROM project_manpower_assign WHERE Id={id}");
                if (one == null || one.Rows.Count == 0) return;
                var r = one.Rows[0];
                var vals = new Dictionary<string, object>();
                foreach (DataColumn c in one.Columns)
                {
                    var col = c.ColumnName;
                    // Id, Iding and pc_nm are left out of the synced values.
                    if (col.Equals("Id", StringComparison.OrdinalIgnoreCase) || col.Equals("Iding", StringComparison.OrdinalIgnoreCase) || col.Equals("pc_nm", StringComparison.OrdinalIgnoreCase)) continue;
                    // DBNull becomes null so the values dictionary holds plain objects.
                    vals[col] = r[c] == DBNull.Value ? null : r[c];
                }
                // A new row is tracked as an insert; any other change as an update keyed by Id.
                if (isNew) _syncService.TrackInsert("project_manpower_assign", id, vals);
                else _syncService.TrackUpdate("project_manpower_assign", id, new { Id = id }, vals);
            }
            catch { /* اختيارية — لا تقطع العمل المحلى */ }
        }

        // يعيد حساب حالة الوظيفة (مكتملة/شاغرة) من عدد المعيّنين النشطين
        private void RecalcPlanStatus(string planCode)
        {
            // An empty plan code leaves every status unchanged.
            if (string.IsNullOrEmpty(planCode)) return;
            try
            {
                string pc = planCode.Replace("'", "''");
                // Reads the headcount and the active, non-deleted assignment count in one query.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT headcount, (SELECT COUNT(*) FROM project_manpower_assign WHERE plan_code=N'{pc}' AND is_deleted=0 AND status='Active') AS assigned
                    FROM project_manpower_plan WHERE position_code=N'{pc}'");
                if (dt.Rows.Count == 0) return;
                int hc = dt.Rows[0]["headcount"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["headcount"]) : 0;
                int assignedCount = Convert.ToInt32(dt.Rows[0]["assigned"]);
                // Filled when the active count reaches the headcount. For example, headcount 3
                // with 2 active gives Open; a null headcount counts as 0, which always gives
                // Filled.
                string st = assignedCount >= hc ? "Filled" : "Open";
                DatabaseHelper.ExecuteNonQuery($"UPDATE project_manpower_plan SET status=N'{st}', modified_by={App.UserCode}, modified_date=GETDATE() WHERE position_code=N'{pc}'");
                if (_syncService != null)
                {
                    var one = DatabaseHelper.ExecuteQuery($"SELECT * FROM project_manpower_plan WHERE position_code=N'{pc}'");
                    if (one != null && one.Rows.Count > 0)
                    {
                        var r = one.Rows[0];
                        var vals = new Dictionary<string, object>();
                        foreach (DataColumn c in one.Columns)
                        {
                            var col = c.ColumnName;
                            if (col.Equals("Id", StringComparison.OrdinalIgnoreCase) || col.Equals("Iding", StringComparison.OrdinalIgnoreCase) || col.Equals("pc_nm", StringComparison.OrdinalIgnoreCase)) continue;
                            vals[col] = r[c] == DBNull.Value ? null : r[c];
                        }
                        // The plan row is synced as an update keyed by position_code, using its
                        // own Id.
                        _syncService.TrackUpdate("project_manpower_plan", Convert.ToInt32(r["Id"]), new { position_code = r["position_code"] }, vals);
                    }
                }
            }
            catch { }
        }

        // الصفوف المعروضة حالياً بعد البحث + فلتر الموقع (تشمل الشواغر) — تصدير/طباعة ما تراه لا كل التعيينات
        private List<ManpowerAssignRow> VisibleRows()
        {
            var list = new List<ManpowerAssignRow>();
            try
            {
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(dgMain.ItemsSource);
                if (view != null)
                    foreach (var o in view)
                        if (o is ManpowerAssignRow r) list.Add(r);
            }
            catch { }
            // An empty result, whether from a filter that hides every row or a failed read of the
            // view, falls back to the whole _allRows list.
            return list.Count > 0 ? list : _allRows.ToList();   // احتياط إن تعذّر قراءة العرض
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var rows = VisibleRows();
                // Nothing is printed when the project has no slots.
                if (rows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The report reads its title, subtitles, column settings and data from static App
                // fields, all set here before the preview opens.
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle copies the statistic cards as the user sees them.
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text} | {lblStat4.Text}: {txtStat4.Text} | {lblStat5.Text}: {txtStat5.Text}";
                // سطر فلتر الموقع المطبّق (فارغ عند «كل المواقع»)
                App.rep_sub_hed2 = _locFilter > 0 ? $"{lblLocation.Text} {(cmbLocation.SelectedItem as ComboBoxItem)?.Content}" : "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // إعادة ضبط إعدادات أعمدة التقرير
                for (int i = 1; i <= 11; i++) { App.rep_cols_w[i] = 0; App.rep_cols_h[i] = 0; }
                for (int i = 12; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                App.doc_orin = "2";   // عرضى
                // Widths for the eleven printed columns, in the same order as the headers and data
                // below.
                App.rep_cols_w[1] = 3.5;
                App.rep_cols_w[2] = 2;
                App.rep_cols_w[3] = 4.5;
                App.rep_cols_w[4] = 3.5;
                App.rep_cols_w[5] = 3.0;
                App.rep_cols_w[6] = 2.0;
                App.rep_cols_w[7] = 2.0;
                App.rep_cols_w[8] = 2.0;
                App.rep_cols_w[9] = 2.0;
                App.rep_cols_w[10] = 2.0;
                App.rep_cols_w[11] = 2.0;

                // الرؤوس من أعمدة الجدول نفسها (بلغة العرض)
                App.rep_cols[1] = colPosition.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpCode.Header?.ToString() ?? "";
                App.rep_cols[3] = colEmpPicker.Header?.ToString() ?? "";
                App.rep_cols[4] = colActualPosition.Header?.ToString() ?? "";
                App.rep_cols[5] = colLocation.Header?.ToString() ?? "";
                App.rep_cols[6] = colSalary.Header?.ToString() ?? "";
                App.rep_cols[7] = colAllowances.Header?.ToString() ?? "";
                App.rep_cols[8] = colActual.Header?.ToString() ?? "";
                App.rep_cols[9] = colBudget.Header?.ToString() ?? "";
                App.rep_cols[10] = colVariance.Header?.ToString() ?? "";
                App.rep_cols[11] = colStartDate.Header?.ToString() ?? "";
                // The arrays are one entry longer than the rows; only the first rows.Count entries
                // are filled.
                int rowCount = rows.Count + 1;
                // Every data, signature and last-row array is reallocated, so no earlier report's
                // data remains in the static fields.
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount]; App.data3 = new string[rowCount];
                App.data4 = new string[rowCount]; App.data5 = new string[rowCount]; App.data6 = new string[rowCount];
                App.data7 = new string[rowCount]; App.data8 = new string[rowCount]; App.data9 = new string[rowCount];
                App.data10 = new string[rowCount]; App.data11 = new string[rowCount]; App.data12 = new string[rowCount];
                App.data13 = new string[rowCount]; App.data14 = new string[rowCount]; App.data15 = new string[rowCount];
                App.data16 = new string[rowCount]; App.data17 = new string[rowCount]; App.data18 = new string[rowCount];
                App.data19 = new string[rowCount]; App.data20 = new string[rowCount]; App.data21 = new string[rowCount];
                App.data22 = new string[rowCount]; App.data23 = new string[rowCount]; App.data24 = new string[rowCount];
                App.data25 = new string[rowCount]; App.data26 = new string[rowCount];
                App.datasignature1 = new string[rowCount]; App.datasignature2 = new string[rowCount]; App.datasignature3 = new string[rowCount];
                App.datasignature4 = new string[rowCount]; App.datasignature5 = new string[rowCount]; App.datasignature6 = new string[rowCount];
                App.datasignature7 = new string[rowCount]; App.datasignature8 = new string[rowCount]; App.datasignature9 = new string[rowCount];
                App.datasignature10 = new string[rowCount]; App.datasignature11 = new string[rowCount]; App.datasignature12 = new string[rowCount];
                App.datasignature13 = new string[rowCount]; App.datasignature14 = new string[rowCount];
                App.datalast1 = new string[rowCount]; App.datalast2 = new string[rowCount]; App.datalast3 = new string[rowCount];
                App.datalast4 = new string[rowCount]; App.datalast5 = new string[rowCount]; App.datalast6 = new string[rowCount];
                App.datalast7 = new string[rowCount]; App.datalast8 = new string[rowCount]; App.datalast9 = new string[rowCount];
                App.datalast10 = new string[rowCount]; App.datalast11 = new string[rowCount]; App.datalast12 = new string[rowCount];
                App.datalast13 = new string[rowCount]; App.datalast14 = new string[rowCount];
                App.data_back_color = new System.Drawing.Color[rowCount];
                App.data_Fore_color = new System.Drawing.Color[rowCount];

                for (int i = 0; i < rows.Count; i++)
                {
                    var r = rows[i];
                    App.data1[i] = r.position_desc;
                    App.data2[i] = Work_Hub.Helpers.EmpNoDisplay.Display(r.emp_code);
                    App.data3[i] = r.emp_name;
                    // A warning mark flags a slot whose actual position differs from the budgeted
                    // one.
                    App.data4[i] = r.position_mismatch ? "⚠ " + r.actual_position : r.actual_position;
                    // The pin prefix is dropped in print, leaving only the location names.
                    App.data5[i] = r.location_name.Replace("📌 ", "");
                    App.data6[i] = r.actual_salary.ToString("N0");
                    App.data7[i] = r.actual_allowances.ToString("N0");
                    App.data8[i] = r.actual_total.ToString("N0");
                    App.data9[i] = r.budgeted_total.ToString("N0");
                    App.data10[i] = r.variance_display;
                    App.data11[i] = r.start_date;
                }

                App.ReportName = txtPageTitle.Text;
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var rows = VisibleRows();
                if (rows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                var sb = new System.Text.StringBuilder();
                // Fifteen header columns, matching the fifteen values written for each row below.
                sb.AppendLine("Budgeted Position,Emp No,Employee,Actual Position,Different Position,Location,Salary,Allowances,Total,Budget,Variance,From,Hours/Day,OT/Day,Status");
                foreach (var r in rows)
                {
                    // Text fields go through CsvEsc; numbers use invariant culture so the decimal
                    // point never clashes with the comma separator.
                    sb.AppendLine(string.Join(",", new[]
                    {
                        CsvEsc(r.position_desc), CsvEsc(Work_Hub.Helpers.EmpNoDisplay.Display(r.emp_code)), CsvEsc(r.emp_name), CsvEsc(r.actual_position),
                        r.position_mismatch ? "Yes" : "", CsvEsc(r.location_name.Replace("📌 ", "")),
                        r.actual_salary.ToString(inv), r.actual_allowances.ToString(inv), r.actual_total.ToString(inv), r.budgeted_total.ToString(inv),
                        r.variance.ToString(inv), r.start_date, r.hours_text, r.ot_text, CsvEsc(r.status_display)
                    }));
                }
                // The file goes to the user's desktop, named with the project code and today's
                // date; a second export on the same day overwrites it.
                string fp = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"ManpowerAssign_{_selectedProjectCode}_{DateTime.Now:yyyyMMdd}.csv");
                // Encoding.UTF8 writes a byte order mark, which lets spreadsheet programs read the
                // Arabic text.
                System.IO.File.WriteAllText(fp, sb.ToString(), System.Text.Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + fp : "✅ Exported: " + fp, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Always wraps the value in quotes and doubles inner quotes; null gives an empty quoted
        /// field. For example, a"b becomes "a""b".
        /// </summary>
        internal static string CsvEsc(string v) => "\"" + (v ?? "").Replace("\"", "\"\"") + "\"";

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new Windows.ManpowerAssignHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }
        /// <summary>
        /// The page is only collapsed; it stays loaded with its state.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // In a desktop window the window closes the current page; otherwise the page removes
            // itself from its ContentControl parent.
            if (Window.GetWindow(this) is desktop mf) mf.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // تنبيه عائم + شريط الحالة فى التذييل
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // The state is stored first, so later pickers and windows opened from this page use
            // the current theme.
            _isDarkMode = isDarkMode;
            // The null-conditional call allows a call before the control exists.
            searchProject?.ApplyTheme(isDarkMode);
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Brushes are replaced in the page's resource dictionary by key.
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
                Resources["GridHeaderBrush"] = TB("#065F46"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // بطاقة الفلاتر العلوية (المشروع + الموقع)
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshing the items redraws the rows with the new brushes.
            dgMain.Items.Refresh();
        }
        /// <summary>
        /// Parses a hex text into a new brush each call; text that is not a valid color throws.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Zero selects Arabic, right-to-left; any other value selects English, left-to-right.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تعيين العمالة"; txtPageSubtitle.Text = "ربط الموظفين على الوظائف المخططة في المشروع";
                // Column headers set here are also the headers BtnPrint copies into the report.
                lblProject.Text = "🏗️ المشروع:"; lblLocation.Text = "📍 الموقع:"; colLocation.Header = "الموقع";
                btnLocations.ToolTip = "إضافة موقع للمشروع من شاشة «مواقع العمل»، ثم اضغط تحديث 🔄";
                txtAssignBtn.Text = "تعيين موظف"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblStat0.Text = "معيّنين"; lblStat1.Text = "التكلفة التقديرية"; lblStat2.Text = "التكلفة الفعلية"; lblStat3.Text = "وفّرت"; lblStat4.Text = "تجاوز";
                lblGridTitle.Text = "الموظفين المعيّنين";
                txtGridSearchHint.Text = "بحث بالوظيفة أو الكود أو الرقم الوظيفى أو الاسم";
                colEmpCode.Header = "كود"; colEmpPicker.Header = "الموظف";
                colPosition.Header = "الوظيفة المعتمدة"; colActualPosition.Header = "الوظيفة الفعلية";
                colBudget.Header = "التقديري"; colActual.Header = "الإجمالي";
                colSalary.Header = "الراتب"; colAllowances.Header = "البدلات"; colVariance.Header = "الفرق";
                colStartDate.Header = "من"; colHours.Header = "ساعات/يوم"; colOt.Header = "إضافي/يوم"; colStatus.Header = "الحالة"; colActions.Header = "";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 اختر المشروع ← عيّن الموظفين على الوظائف ← الفرق = التقديري - الإجمالي | ⏱ ساعات/يوم: اكتب ساعات الموظف (الرمادي = ساعات الوظيفة) | 🔄 نقل لمشروع آخر";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Manpower Assignment"; txtPageSubtitle.Text = "Assign employees to planned positions in the project";
                lblProject.Text = "🏗️ Project:"; lblLocation.Text = "📍 Location:"; colLocation.Header = "Location";
                btnLocations.ToolTip = "Add a location to the project in «Locations», then press Refresh 🔄";
                txtAssignBtn.Text = "Assign Employee"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblStat0.Text = "Assigned"; lblStat1.Text = "Budget Cost"; lblStat2.Text = "Actual Cost";
                lblStat3.Text = "Saved"; lblStat4.Text = "Exceeded";
                lblGridTitle.Text = "Assigned Employees";
                txtGridSearchHint.Text = "Search by position, code, EE No or name";
                colEmpCode.Header = "Code"; colEmpPicker.Header = "Employee";
                colPosition.Header = "Budgeted Position"; colActualPosition.Header = "Actual Position";
                colBudget.Header = "Budget"; colActual.Header = "Total";
                colSalary.Header = "Salary"; colAllowances.Header = "Allowances"; colVariance.Header = "Variance";
                colStartDate.Header = "From"; colHours.Header = "Hrs/Day"; colOt.Header = "OT/Day"; colStatus.Header = "Status"; colActions.Header = "";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Select project → Assign employees → Variance = Budget - Total | ⏱ Hrs/Day: type the employee's hours (grey = position hours) | 🔄 Transfer to another project";
            }
            // These texts are shared by both branches and set once for the chosen language.
            bool ar = _language == 0;
            lblSelectAll.Text = ar ? "تحديد الكل" : "Select all";
            chkSelectAll.ToolTip = ar ? "تحديد كل الموظفين الظاهرين فى الجدول (بعد البحث وفلتر الموقع)" : "Select all employees shown in the table (after search and location filter)";
            txtRemoveSelected.Text = ar ? "إزالة المحددين" : "Remove selected";
            btnRemoveSelected.ToolTip = ar ? "إزالة الموظفين المحددين من خاناتهم دفعة واحدة: حذف التعيين (أُدخل بالخطأ) أو إنهاؤه بتاريخ اليوم" : "Remove the selected employees from their slots at once: delete the assignment (entered by mistake) or end it today";
        }
    }
}
