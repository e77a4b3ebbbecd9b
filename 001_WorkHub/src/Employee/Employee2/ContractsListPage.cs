/*
 * Lists employment contracts in a paged, filterable grid with status count cards, soft delete, add
 * and edit dialogs and a print preview. LoadData runs one SQL query into _allData, joining each
 * contract to its employee and that employee's latest active project assignment. FillProjects,
 * UpdateStats and ApplyFilters then build the project choices, the cards and the visible page from
 * that table. ScopedRows is the shared gate for the active-employees option, so cards, list,
 * status text and print all see the same rows. Two company settings, active employees only and
 * hide salary, are read at start and written back through GridColumnLayout. Printing copies
 * _filteredData and the grid headers into static App report fields before opening
 * PrintPreviewWindow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee2
{
    public partial class ContractsListPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// _language 0 selects Arabic text and right-to-left layout, and any other value selects
        /// English. _currentPage is one-based and ApplyFilters clamps it into 1.._totalPages.
        /// _pageSize starts at 25 and then follows the page-size combo.
        /// </summary>
        private int _language, _currentPage = 1, _pageSize = 25, _totalPages = 1;
        /// <summary>
        /// Raw result of the LoadData query, one row per active contract; each reload replaces it
        /// whole and nothing edits it in place.
        /// </summary>
        private DataTable _allData = new DataTable();
        /// <summary>
        /// Holds every ContractRow that passes the current filters, across all pages. The grid
        /// shows a page-sized slice of it, while printing and the empty-state label use the whole
        /// list.
        /// </summary>
        private List<object> _filteredData = new List<object>();
        /// <summary>
        /// Last theme given to ApplyTheme; BtnPrint passes it on to the preview window.
        /// </summary>
        private bool _isDarkMode;

        // فلتر المشروع في القائمة + خيار إظهار الموظفين الحاليين فقط (مخزَّن للشركة)
        private string _filterProject = "";
        /// <summary>
        /// Company-level setting key. A stored value of "1" turns the option on, and unchecking
        /// writes null rather than "0".
        /// </summary>
        public const string ActiveOnlyKey = "contracts_active_employees_only";
        public const string HideSalaryKey = "contracts_hide_salary";
        /// <summary>
        /// _activeOnly restricts ScopedRows to contracts whose employee is live; _hideSalary drops
        /// the Total column from the grid and from the printout.
        /// </summary>
        private bool _activeOnly;
        private bool _hideSalary;
        /// <summary>
        /// True while FillProjects rebuilds the project combo, so Project_Changed ignores the
        /// selection events raised by the rebuild and does not overwrite _filterProject halfway
        /// through.
        /// </summary>
        private bool _fillingProjects;

        // عرض إنشاء العقود من ملفات الموظفين مرة واحدة فقط
        private bool _offered;

        // خدمة المزامنة
        private SyncService _syncService;

        /// <summary>
        /// The order matters here. The permission check runs before anything loads, and
        /// ApplyLanguage sets the column headers that printing later reads. LoadCompanyOptions sets
        /// _activeOnly before LoadData builds the cards and the list from it.
        /// </summary>
        public ContractsListPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // بوابة صلاحيات الشاشة: بلا وصول لا تُحمَّل بيانات ولا يعمل شيء.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "employees")) return;
            // Applied on each Loaded event rather than here; like the rest of the setup, this
            // handler is hooked only when access was granted.
            this.Loaded += (s2, e2) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "employees");
            // _syncService stays null when there is no connection string or when construction
            // throws. The delete path checks for null, while ContractsFromEmployees.Create and
            // GridColumnLayout.SetCompany get whatever value it holds.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadCompanyOptions();
            LoadData();
            // The offer to create missing contracts waits for Loaded, so the prompt comes with the
            // page on screen; _offered keeps it to one prompt even if Loaded fires again.
            this.Loaded += (s, e) => OfferContractsFromEmployees();
        }

        // ───── خيار: إظهار الموظفين الحاليين فقط (لجميع مستخدمي الشركة) ─────
        private void LoadCompanyOptions()
        {
            // Only the exact string "1" enables an option; a missing setting or any other value
            // leaves it off.
            _activeOnly = GridColumnLayout.GetCompany(ActiveOnlyKey) == "1";
            chkActiveOnly.IsChecked = _activeOnly;
            _hideSalary = GridColumnLayout.GetCompany(HideSalaryKey) == "1";
            chkHideSalary.IsChecked = _hideSalary;
            // The hide-salary checkbox is visible only to admins. That is what limits
            // ChkHideSalary_Click to admins, since that handler makes no role check of its own.
            chkHideSalary.Visibility = PermissionGate.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            ApplySalaryColumn();
        }

        private void ApplySalaryColumn()
        {
            // The Total column hides when either the user's HideAmounts permission or the company
            // hide-salary setting calls for it. Clearing the company setting never reveals amounts
            // to a user under HideAmounts.
            colTotal.Visibility = PermissionGate.HideAmounts || _hideSalary ? Visibility.Collapsed : Visibility.Visible;
        }

        // ────────── إنشاء العقود من بيانات ملفات الموظفين ──────────
        private void OfferContractsFromEmployees()
        {
            // Set before any work, so neither a second Loaded nor an exception below brings the
            // prompt back for this page instance.
            if (_offered) return;
            _offered = true;
            try
            {
                int missing = ContractsFromEmployees.CountMissing();
                // With nothing to offer, it returns quietly with no prompt and no status message.
                if (missing == 0) return;
                if (!msk_ask.Show(_language == 0
                    ? $"يوجد {missing:N0} موظفاً فى ملفاتهم بيانات عقد (النوع/البداية/النهاية) ولا عقد مسجَّل لهم فى «العقود».\n\nإنشاء عقودهم الآن من بيانات ملفاتهم؟"
                    : $"{missing:N0} employee(s) have contract data (type/start/end) in their file but no contract in «Contracts».\n\nCreate their contracts now from their files?"))
                    return;
                // The wait cursor covers only the creation call. The finally restores it even when
                // Create throws, and the outer catch then puts the error in the status bar.
                Mouse.OverrideCursor = Cursors.Wait;
                int created;
                try { created = ContractsFromEmployees.Create(_syncService); }
                finally { Mouse.OverrideCursor = null; }
                // Reloads so the new contracts show in the cards, the project list and the grid
                // before the created count is reported.
                LoadData();
                UpdateStatus(_language == 0 ? $"✅ أُنشئ {created:N0} عقداً" : $"✅ {created:N0} contract(s) created", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ═══════════════════════════════════════════════════════════════
        // تحميل بيانات الكروت والقائمة
        // ═══════════════════════════════════════════════════════════════
        private void LoadData()
        {
            try
            {
                // Employee names and project labels follow the UI language. In the SQL, an empty
                // or null localized project name falls back to aname and then to the assignment's
                // project code.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string projCol = _language == 0 ? "aname" : "ename";
                // آخر تعيين نشط في جدول التعيين project_manpower_assign
                string query = $@"SELECT c.*, e.{nameCol} as emp_name, ISNULL(e.ee_no,'') as emp_ee_no,
                           CASE WHEN e.emp_code IS NOT NULL AND ISNULL(e.is_active, 1) = 1 THEN 1 ELSE 0 END as emp_is_live,
                           ISNULL(prj.project_name,'') as emp_project_name, ISNULL(prj.project_code,'') as emp_project_code
                    FROM employment_contracts c
                    LEFT JOIN employees e ON c.emp_id = e.emp_code
                    LEFT JOIN (SELECT pa.emp_code,
                                      ISNULL(NULLIF(p.{projCol},''), ISNULL(p.aname, pa.project_code)) AS project_name,
                                      CONVERT(NVARCHAR(50), pa.project_code) AS project_code,
                                      ROW_NUMBER() OVER (PARTITION BY pa.emp_code ORDER BY pa.start_date DESC, pa.Id DESC) AS rn
                                 FROM project_manpower_assign pa LEFT JOIN projects p ON p.code = pa.project_code
                                WHERE pa.status = 'Active'
                                  AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')) prj
                           ON prj.emp_code = c.emp_id AND prj.rn = 1
                    WHERE   c.is_active = 1
                    ORDER BY c.created_date DESC";
                // Only contracts with is_active = 1 come back, so soft-deleted ones drop out of
                // every view. For each employee the derived table ranks active, non-deleted
                // assignments by start_date and then Id, newest first, and joins only rank 1. An
                // employee assigned in January and again in March shows the March project.
                // emp_is_live is 1 when the employee row exists and its is_active is 1 or null.
                // is_deleted counts as deleted when it reads '1' or 'true' in any case, and null
                // counts as not deleted.
                _allData = DatabaseHelper.ExecuteQuery(query);
                // FillProjects runs before ApplyFilters because it may reset _filterProject to
                // empty when the chosen project is gone from the new data.
                FillProjects();
                // A failure in the query lands in the catch and becomes the status message,
                // leaving _allData and the grid as they were.
                UpdateStats(); ApplyFilters(); UpdateStatus(LoadedText(), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private string LoadedText()
        {
            // Counts scoped rows, so with active employees only the message reports contracts of
            // live employees, not everything loaded.
            int count = ScopedRows().Count();
            return _language == 0 ? $"تم تحميل {count} عقد" : $"Loaded {count} contracts";
        }

        // الصفوف حسب خيار "الموظفون النشطون فقط" (يسري على الكروت والقائمة والطباعة)
        private IEnumerable<DataRow> ScopedRows() =>
            _allData.Rows.Cast<DataRow>().Where(r => !_activeOnly || Convert.ToInt32(r["emp_is_live"]) == 1);

        // ملء/تحديث قائمة المشروع من المشاريع الحالية للعقود المحمَّلة
        private void FillProjects()
        {
            // The flag is cleared in finally, so a failure here cannot leave Project_Changed muted
            // for good.
            _fillingProjects = true;
            try
            {
                // Codes are compared without regard to case, and the first row seen supplies the
                // display name. Rows arrive newest contract first, so that contract's project name
                // is the one used.
                var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (DataRow r in _allData.Rows)
                {
                    string code = r["emp_project_code"]?.ToString()?.Trim() ?? "";
                    if (code.Length > 0 && !map.ContainsKey(code))
                        map[code] = r["emp_project_name"]?.ToString()?.Trim() ?? code;
                }
                // The empty key is the all-projects entry and always comes first. Real projects
                // follow, sorted by name in the current culture.
                var items = new List<KeyValuePair<string, string>>
                { new KeyValuePair<string, string>("", _language == 0 ? "كل المشاريع" : "All projects") };
                items.AddRange(map.OrderBy(kv => kv.Value, StringComparer.CurrentCultureIgnoreCase));
                // A project filter whose code is missing from the reloaded data is cleared, so the
                // list does not filter on a project the combo cannot show.
                if (!map.ContainsKey(_filterProject)) _filterProject = "";
                cmbProject.ItemsSource = items;
                // Reselects by key; with _filterProject empty this picks the all-projects entry.
                cmbProject.SelectedValue = _filterProject;
            }
            finally { _fillingProjects = false; }
        }

        /// <summary>
        /// Fills the cards from scoped rows only and ignores the search, status and project
        /// filters. The cards therefore describe the whole scope while the grid may show a subset.
        /// </summary>
        private void UpdateStats()
        {
            var rows = ScopedRows().ToList();
            // With active employees only, the first card counts distinct employee ids instead of
            // contracts. One employee holding an Active and a Renewed contract adds 1 here but 2
            // to txtTotalCount.
            int all = _activeOnly
                ? rows.Select(r => r["emp_id"]?.ToString()?.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Count()
                : rows.Count;
            // Status counts compare exact, case-sensitive strings. Draft and any other status
            // appear in no card but are still counted in the totals.
            int active = CountByStatus(rows, "Active"), expired = CountByStatus(rows, "Expired");
            int renewed = CountByStatus(rows, "Renewed"), terminated = CountByStatus(rows, "Terminated");
            lblStatAll.Text = _activeOnly
                ? (_language == 0 ? "عدد الموظفين النشطين" : "Active Staff Count")
                : (_language == 0 ? "الإجمالي" : "Total");
            txtStatAll.Text = all.ToString();
            txtStatActive.Text = active.ToString(); txtStatExpired.Text = expired.ToString();
            txtStatRenewed.Text = renewed.ToString(); txtStatTerminated.Text = terminated.ToString();
            txtTotalCount.Text = rows.Count.ToString();
        }
        private static int CountByStatus(List<DataRow> rows, string status)
            => rows.Count(r => r["contract_status"]?.ToString() == status);

        // ═══════════════════════════════════════════════════════════════
        // الفلترة والبحث
        // ═══════════════════════════════════════════════════════════════
        private void ApplyFilters()
        {
            // The search text is trimmed and lowercased once, and each candidate column value is
            // lowercased too, so matching is a case-insensitive substring test.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            // The status combo keeps the stored status in each item's Tag; an empty or missing Tag
            // means no status filter.
            string statusFilter = (cmbStatusFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            var filtered = new List<DataRow>();
            foreach (DataRow r in ScopedRows())
            {
                // A row must pass the status, project and search tests in turn, and failing any
                // one of them skips it.
                if (!string.IsNullOrEmpty(statusFilter) && r["contract_status"]?.ToString() != statusFilter) continue;
                // فلتر المشروع: المشروع الحالي للعقد
                if (_filterProject.Length > 0
                    && !string.Equals(r["emp_project_code"]?.ToString()?.Trim(), _filterProject, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (!string.IsNullOrEmpty(search))
                {
                    // البحث أيضاً باسم المشروع الحالي
                    string[] searchCols = { "contract_code", "emp_name", "emp_id", "emp_ee_no", "emp_project_name" };
                    // A row matches if any of the five columns contains the text. Searching "12"
                    // finds a row whose contract code, employee id or employee number contains 12.
                    if (!searchCols.Any(col => (r[col]?.ToString()?.ToLower() ?? "").Contains(search)))
                        continue;
                }
                filtered.Add(r);
            }
            // The whole filtered set is turned into ContractRow objects, not only the current
            // page, because printing reads _filteredData in full.
            _filteredData = new List<object>();
            foreach (DataRow r in filtered)
            {
                // Null dates stay null, so the grid and the printout show blanks; a null salary
                // becomes 0. Status text and brushes are worked out per row from the stored
                // status.
                _filteredData.Add(new ContractRow
                {
                    Id = Convert.ToInt32(r["Id"]),
                    contract_code = r["contract_code"]?.ToString() ?? "",
                    emp_name = r["emp_name"]?.ToString() ?? "",
                    project_name = r["emp_project_name"]?.ToString() ?? "",
                    contract_type_display = GetTypeDisplay(r["contract_type"]?.ToString() ?? ""),
                    start_date = r["start_date"] != DBNull.Value ? Convert.ToDateTime(r["start_date"]) : null,
                    end_date = r["end_date"] != DBNull.Value ? Convert.ToDateTime(r["end_date"]) : null,
                    total_salary = r["total_salary"] != DBNull.Value ? Convert.ToDecimal(r["total_salary"]) : 0,
                    contract_status = r["contract_status"]?.ToString() ?? "",
                    status_display = GetStatusDisplay(r["contract_status"]?.ToString() ?? ""),
                    status_bg = new SolidColorBrush(GetStatusBg(r["contract_status"]?.ToString() ?? "")),
                    status_fg = new SolidColorBrush(GetStatusFg(r["contract_status"]?.ToString() ?? ""))
                });
            }
            // Worked example: 51 rows at 25 per page gives ceil(2.04) = 3 pages. 0 rows still
            // gives 1 page, so the label reads 1 / 1 rather than 1 / 0.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredData.Count / _pageSize));
            // After a narrower filter or a larger page size, the current page may lie past the
            // end. It is pulled back to the last page instead of showing an empty slice.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // Page 3 at 25 per page skips 50 rows and takes up to 25, which means rows 51 to 75.
            var pageData = _filteredData.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            dgContracts.ItemsSource = pageData;
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            // The empty message depends on the whole filtered set, not on the page slice.
            txtEmpty.Visibility = _filteredData.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Arabic gets a translated label for the five known type codes and the raw code for
        /// anything else; English always shows the raw code.
        /// </summary>
        private string GetTypeDisplay(string t) => _language == 0 ? t switch
        {
            "Permanent" => "دائم",
            "Fixed" => "محدد المدة",
            "PartTime" => "جزئي",
            "Temporary" => "مؤقت",
            "Freelance" => "مستقل",
            _ => t
        } : t;
        /// <summary>
        /// In English only Active is relabelled, as Valid, matching the card and filter captions;
        /// other statuses show as stored.
        /// </summary>
        private string GetStatusDisplay(string s) => _language == 0 ? s switch
        {
            "Active" => "ساري",
            "Expired" => "منتهي",
            "Renewed" => "مجدد",
            "Terminated" => "ملغي",
            "Draft" => "مسودة",
            _ => s
        } : (s == "Active" ? "Valid" : s);

        /// <summary>
        /// Each of the four known statuses has its own background, and every other status, Draft
        /// included, shares one default. GetStatusFg follows the same cases for the text color.
        /// </summary>
        private System.Windows.Media.Color GetStatusBg(string s) => s switch
        {
            "Active" => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#DCFCE7"),
            "Expired" => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FEF3C7"),
            "Renewed" => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#EDE9FE"),
            "Terminated" => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FEE2E2"),
            _ => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9")
        };
        private System.Windows.Media.Color GetStatusFg(string s) => s switch
        {
            "Active" => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#166534"),
            "Expired" => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#92400E"),
            "Renewed" => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#5B21B6"),
            "Terminated" => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#991B1B"),
            _ => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#64748B")
        };

        /// <summary>
        /// The null check covers a call that arrives before the placeholder field is assigned.
        /// Every edit goes back to page one before refiltering.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e)
        {
            if (txtSearchPlaceholder != null)
                txtSearchPlaceholder.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
            _currentPage = 1; ApplyFilters();
        }
        private void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Selection events raised while the page is still being built are ignored, since
            // LoadData in the constructor does the first filtering itself.
            if (!IsLoaded) return;
            _currentPage = 1; ApplyFilters();
        }
        private void Project_Changed(object s, SelectionChangedEventArgs e)
        {
            // Ignores events during FillProjects and before load. Otherwise the combo's key
            // becomes the filter, and null maps to empty, which means all projects.
            if (_fillingProjects || !IsLoaded) return;
            _filterProject = cmbProject.SelectedValue?.ToString() ?? "";
            _currentPage = 1; ApplyFilters();
        }

        // "الموظفون النشطون فقط": المدير يحفظه للشركة (يقصر الكروت والقائمة والطباعة على الموظفين النشطين)، وغيره فلتر شخصي
        private void ChkActiveOnly_Click(object s, RoutedEventArgs e)
        {
            // Admins save the choice for the whole company first; if saving fails, the checkbox
            // flips back and nothing else changes. Other users change only this page's in-memory
            // option, and a new page takes the company value again through LoadCompanyOptions.
            bool v = chkActiveOnly.IsChecked == true;
            if (PermissionGate.IsAdmin)
            {
                if (!GridColumnLayout.SetCompany(ActiveOnlyKey, v ? "1" : null, _syncService, out string err))
                { chkActiveOnly.IsChecked = !v; UpdateStatus(err, false); return; }
            }
            _activeOnly = v;
            _currentPage = 1;
            // Cards, list and status text are all refreshed, because each reads ScopedRows, which
            // depends on _activeOnly.
            UpdateStats(); ApplyFilters(); UpdateStatus(LoadedText(), true);
        }

        // إخفاء عمود الراتب: إعداد شركة للمدير فقط، ويُخفى من القائمة والطباعة
        private void ChkHideSalary_Click(object s, RoutedEventArgs e)
        {
            // A failed save puts the checkbox back and leaves _hideSalary and the column as they
            // were.
            bool v = chkHideSalary.IsChecked == true;
            if (!GridColumnLayout.SetCompany(HideSalaryKey, v ? "1" : null, _syncService, out string err))
            { chkHideSalary.IsChecked = !v; UpdateStatus(err, false); return; }
            _hideSalary = v;
            ApplySalaryColumn();
        }

        /// <summary>
        /// Clicking a card only changes the status combo; Filter_Changed then resets the page and
        /// refilters. A tag that matches no combo item changes nothing.
        /// </summary>
        private void StatCard_Click(object s, MouseButtonEventArgs e)
        {
            var tag = (s as Border)?.Tag?.ToString() ?? "All";
            if (tag == "All") { cmbStatusFilter.SelectedIndex = 0; return; }
            foreach (ComboBoxItem item in cmbStatusFilter.Items)
                if (item.Tag?.ToString() == tag) { cmbStatusFilter.SelectedItem = item; break; }
        }
        private void PageSize_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            // The page size is parsed from the selected item's text, falling back to 25 when
            // nothing is selected.
            _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25");
            _currentPage = 1; ApplyFilters();
        }
        /// <summary>
        /// Prev and Next stop at the ends, and First and Last jump straight there; each one reruns
        /// ApplyFilters to slice the new page.
        /// </summary>
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }
        /// <summary>
        /// Setting the search text and the combos fires their own change handlers, which already
        /// refilter. The final ApplyFilters makes sure the list reflects the cleared state even
        /// when no control actually changed.
        /// </summary>
        private void BtnClearFilters_Click(object s, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            cmbStatusFilter.SelectedIndex = 0;
            // _filterProject is cleared before the combo moves, so Project_Changed, if it fires,
            // reads the same empty key.
            _filterProject = ""; cmbProject.SelectedIndex = 0;
            _currentPage = 1; ApplyFilters();
        }

        // ═══════════════════════════════════════════════════════════════
        // CRUD
        // ═══════════════════════════════════════════════════════════════
        private void BtnAdd_Click(object s, RoutedEventArgs e)
        {
            // Opens AddContractPage with no code in a borderless, transparent, fixed-size modal
            // window. The page receives that window through its Tag. LoadData runs after the
            // dialog closes, whether or not anything was saved.
            try
            {
                var addPage = new AddContractPage();
                var new_win = new Window
                {
                    Title = _language == 0 ? "إضافة عقد جديد" : "Add New Contract",
                    Content = addPage, Width = 1100, Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None, AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent, ResizeMode = ResizeMode.NoResize
                };
                // A failure to find or set an owner is ignored, and the dialog then opens without
                // an owner, centred on screen.
                try { var owner = Window.GetWindow(this); if (owner != null) new_win.Owner = owner; } catch { }
                System.Windows.Controls.Control targetWindow = new_win;
                addPage.Tag = targetWindow;
                new_win.ShowDialog();
                LoadData();
            }
            catch (Exception ex) { msgs.Show(_language == 0 ? $"خطأ في فتح الإعدادات: " + ex.Message : $"Error opening settings: " + ex.Message); }
        }
        /// <summary>
        /// Edit needs a selected row and opens the same dialog with that contract's code; without a
        /// selection it only shows a prompt.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (dgContracts.SelectedItem is ContractRow row)
            {
                try
                {
                    var addPage = new AddContractPage(row.contract_code);
                    var new_win = new Window
                    {
                        Title = _language == 0 ? "تعديل العقد" : "Edit Contract",
                        Content = addPage, Width = 1100, Height = 750,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        WindowStyle = WindowStyle.None, AllowsTransparency = true,
                        Background = System.Windows.Media.Brushes.Transparent, ResizeMode = ResizeMode.NoResize
                    };
                    try { var owner = Window.GetWindow(this); if (owner != null) new_win.Owner = owner; } catch { }
                    System.Windows.Controls.Control targetWindow = new_win;
                    addPage.Tag = targetWindow;
                    new_win.ShowDialog();
                    LoadData();
                }
                catch (Exception ex) { msgs.Show(_language == 0 ? $"خطأ في فتح الإعدادات: " + ex.Message : $"Error opening settings: " + ex.Message); }
            }
            else msgs.Show(_language == 0 ? "الرجاء اختيار عقد" : "Please select a contract");
        }
        /// <summary>
        /// After confirmation the contract is marked inactive rather than removed. The LoadData
        /// query filters on is_active = 1, so the contract disappears from every view here.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgContracts.SelectedItem is not ContractRow row)
            { msgs.Show(_language == 0 ? "الرجاء اختيار عقد" : "Please select a contract"); return; }
            if (msk_ask.Show(_language == 0 ? $"هل تريد حذف العقد {row.contract_code}؟" : $"Delete contract {row.contract_code}?"))
            {
                try
                {
                    // Single quotes in the code are doubled before it goes into the SQL text.
                    string safeCode = (row.contract_code ?? "").Replace("'", "''");
                    DatabaseHelper.ExecuteNonQuery($"UPDATE employment_contracts SET is_active = 0, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE contract_code = '{safeCode}'  ");
                    // When a sync service exists, the deletion is also recorded under the row Id,
                    // with a key made from the contract code and 0.
                    if (_syncService != null) { var pk = new Proj_par<string, int>(row.contract_code, 0); _syncService.TrackDelete("employment_contracts", row.Id, pk); }
                    LoadData(); UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }
        /// <summary>
        /// Double-clicking a row opens the same edit dialog as the Edit button; with no row
        /// selected it does nothing.
        /// </summary>
        private void DgContracts_DoubleClick(object s, MouseButtonEventArgs e)
        {
            if (dgContracts.SelectedItem is ContractRow row)
            {
                try
                {
                    var addPage = new AddContractPage(row.contract_code);
                    var new_win = new Window
                    {
                        Title = _language == 0 ? "تعديل العقد" : "Edit Contract",
                        Content = addPage, Width = 1100, Height = 750,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        WindowStyle = WindowStyle.None, AllowsTransparency = true,
                        Background = System.Windows.Media.Brushes.Transparent, ResizeMode = ResizeMode.NoResize
                    };
                    try { var owner = Window.GetWindow(this); if (owner != null) new_win.Owner = owner; } catch { }
                    System.Windows.Controls.Control targetWindow = new_win;
                    addPage.Tag = targetWindow;
                    new_win.ShowDialog();
                    LoadData();
                }
                catch (Exception ex) { msgs.Show(_language == 0 ? $"خطأ في فتح الإعدادات: " + ex.Message : $"Error opening settings: " + ex.Message); }
            }
        }

        // ───── الطباعة: القائمة المفلترة كاملة عبر نافذة معاينة التقرير ─────
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Prints the whole filtered list across all pages. The subtitle names the
            // active-employees and project filters; search and status shape the rows but are not
            // named.
            try
            {
                App.rep_hed1 = txtPageTitle.Text;
                var subParts = new List<string>();
                if (_activeOnly) subParts.Add(chkActiveOnly.Content?.ToString() ?? "");
                if (_filterProject.Length > 0)
                    subParts.Add((_language == 0 ? "المشروع: " : "Project: ") + (cmbProject.Text ?? _filterProject));
                App.rep_sub_hed1 = string.Join(" | ", subParts);
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // The report settings are static App fields, so they are reset first, and nothing
                // left from an earlier report carries into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                App.doc_orin = "1";

                // Column widths are relative units meant to add up to 20. The six fixed columns
                // total 16, and Total and Status add 2 each, for 20. With the salary column hidden
                // the sum is 18, and the missing 2 go to the employee column, widening it from 5
                // to 7.
                int totalWidth = 20;
                var cols = new List<(string Header, double Width, Func<ContractRow, string> Value)>
                {
                    (colCode.Header?.ToString() ?? "", 2, r => r.contract_code),
                    (colEmpName.Header?.ToString() ?? "", 5, r => r.emp_name),
                    (colProject.Header?.ToString() ?? "", 3, r => r.project_name),
                    (colType.Header?.ToString() ?? "", 2, r => r.contract_type_display),
                    (colStart.Header?.ToString() ?? "", 2, r => r.start_date?.ToString("yyyy-MM-dd") ?? ""),
                    (colEnd.Header?.ToString() ?? "", 2, r => r.end_date?.ToString("yyyy-MM-dd") ?? "")
                };
                // Only the company setting drops the Total column. For a user under HideAmounts it
                // stays, but prints *** in place of each amount.
                if (!_hideSalary)
                    cols.Add((colTotal.Header?.ToString() ?? "", 2, r => PermissionGate.HideAmounts ? "***" : r.total_salary.ToString("N2")));
                cols.Add((colStatus.Header?.ToString() ?? "", 2, r => r.status_display));

                double usedWidth = 0;
                for (int i = 0; i < cols.Count; i++)
                {
                    App.rep_cols[i + 1] = cols[i].Header;
                    App.rep_cols_w[i + 1] = cols[i].Width;
                    App.rep_cols_h[i + 1] = 0;
                    usedWidth += cols[i].Width;
                }
                // rep_cols_w[2] is the employee column, because columns are stored from index 1
                // and the employee column is second.
                if (usedWidth != totalWidth) App.rep_cols_w[2] += totalWidth - usedWidth;

                // Every report data array is reallocated one slot larger than the row count,
                // including the arrays this report leaves empty.
                int n = _filteredData.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
                App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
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

                // At most eight columns are printed, so eight data arrays are enough; column c of
                // row m goes into targets[c][m].
                string[][] targets = { App.data1, App.data2, App.data3, App.data4, App.data5, App.data6, App.data7, App.data8 };
                for (int m = 0; m < _filteredData.Count; m++)
                {
                    var row = (ContractRow)_filteredData[m];
                    for (int c = 0; c < cols.Count; c++)
                        targets[c][m] = cols[c].Value(row);
                }
                // Report slots after the used columns get width 0 and a header value of -10.
                for (int p = cols.Count + 1; p <= 26; p++) { App.rep_cols_h[p] = -10; App.rep_cols_w[p] = 0; }

                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch { }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        private void BtnHelp_Click(object s, RoutedEventArgs e) => new Work_Hub.Windows.ContractHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// Minimize only collapses this control, so it stays loaded and keeps its filters and page.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop window the page is closed through that window. Otherwise, when hosted
        /// straight in a ContentControl, it detaches itself by clearing that content.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop desk) desk.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }
        /// <summary>
        /// A toast failure is swallowed, so the status text and indicator are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }
        /// <summary>
        /// Public as part of IThemeable. The grid items are refreshed so rows render again under
        /// the new theme, then the page's own brush resources are swapped for dark or light values.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            Work_Hub.Helpers.ThemeHelper.Apply(this, isDarkMode);
            try { dgContracts?.Items.Refresh(); } catch { }
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A"); Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8"); Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B"); Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }
        private SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        /// <summary>
        /// Language 0 sets Arabic text and right-to-left flow, and any other value English and
        /// left-to-right. The column headers set here are reused as print headings. The active-only
        /// tooltip differs for admins because only admins save that choice for the company.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "عقود الموظفين"; lblStatAll.Text = "الإجمالي"; lblStatActive.Text = "ساري"; lblStatExpired.Text = "منتهي";
                lblStatRenewed.Text = "مجدد"; lblStatTerminated.Text = "ملغي"; txtSearch.ToolTip = "بحث بكود العقد أو اسم الموظف أو رقمه أو اسم المشروع"; txtSearchPlaceholder.Text = "🔍 الموظف أو المشروع أو كود العقد";
                cmbProject.ToolTip = "المشروع الحالي للموظف (آخر تعيين نشط)"; colProject.Header = "المشروع";
                chkActiveOnly.Content = "الموظفون النشطون فقط"; chkActiveOnly.ToolTip = PermissionGate.IsAdmin
                    ? "يقصر الكروت والقائمة والطباعة على عقود الموظفين النشطين. اختيارك يُحفظ لكل مستخدمي الشركة."
                    : "يقصر الكروت والقائمة والطباعة على عقود الموظفين النشطين، ويسري على هذا العرض فقط.";
                chkHideSalary.Content = "إخفاء عمود الراتب (للشركة)"; chkHideSalary.ToolTip = "يخفي عمود الإجمالي من القائمة والطباعة فقط، وتبقى بيانات الراتب في نافذة العقد.";
                filterAll.Content = "جميع الحالات"; filterActive.Content = "ساري"; filterExpired.Content = "منتهي"; filterRenewed.Content = "مجدد"; filterTerminated.Content = "ملغي"; filterDraft.Content = "مسودة";
                txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtDeleteBtn.Text = "حذف"; txtPrintBtn.Text = "طباعه";
                colCode.Header = "كود العقد"; colEmpName.Header = "الموظف"; colType.Header = "النوع"; colStart.Header = "البداية"; colEnd.Header = "النهاية"; colTotal.Header = "الإجمالي"; colStatus.Header = "الحالة";
                txtEmpty.Text = "لا توجد عقود"; txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employee Contracts"; lblStatAll.Text = "Total"; lblStatActive.Text = "Valid"; lblStatExpired.Text = "Expired";
                lblStatRenewed.Text = "Renewed"; lblStatTerminated.Text = "Terminated";
                txtSearch.ToolTip = "Search by contract code, employee name or number, or project name"; txtSearchPlaceholder.Text = "🔍 Employee, project or contract code";
                cmbProject.ToolTip = "The employee's current project (latest active assignment)"; colProject.Header = "Project";
                chkActiveOnly.Content = "Active employees only"; chkActiveOnly.ToolTip = PermissionGate.IsAdmin
                    ? "Limits the cards, list and print to contracts of active employees. Your choice is saved for all company users."
                    : "Limits the cards, list and print to contracts of active employees, for this view only.";
                chkHideSalary.Content = "Hide salary column (company)"; chkHideSalary.ToolTip = "Hides the Total column from the list and print only. Salary details stay in the contract window.";
                filterAll.Content = "All Statuses"; filterActive.Content = "Valid"; filterExpired.Content = "Expired"; filterRenewed.Content = "Renewed"; filterTerminated.Content = "Terminated"; filterDraft.Content = "Draft";
                txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtDeleteBtn.Text = "Delete"; txtPrintBtn.Text = "Print";
                colCode.Header = "Code"; colEmpName.Header = "Employee"; colType.Header = "Type"; colStart.Header = "Start"; colEnd.Header = "End"; colTotal.Header = "Total"; colStatus.Header = "Status";
                txtEmpty.Text = "No contracts found"; txtStatus.Text = "Ready";
            }
        }
    }
}
