/*
 * Shows a paged, filterable list of employee promotions and opens add, edit, delete and print
 * actions on them. LoadData queries every promotion once into _allData, together with the employee
 * name and the employee's current project. It then rebuilds the project combo from that result and
 * calls ApplyFilters. ApplyFilters turns the matching rows into PromotionRow objects in
 * _filteredData, shows one page of them and refreshes the stats. Every filter, page and size
 * handler resets or moves _currentPage and re-runs ApplyFilters against the cached table; only
 * LoadData goes back to the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee3
{
    public partial class PromotionsListPage : UserControl, IThemeable
    {
        /// <summary>
        /// Promotion rows whose reason equals either of these two strings are dropped by the WHERE
        /// clause in LoadData, so neither value ever appears in the grid.
        /// </summary>
        private const string InitialHireReasonAr = "ترقية أولى - تعيين";
        private const string InitialHireReasonEn = "Initial - Hiring";

        /// <summary>
        /// Starts with no columns; handlers test Columns.Count == 0 to skip filtering until a query
        /// has filled it.
        /// </summary>
        private DataTable _allData = new DataTable();
        /// <summary>
        /// Holds every row that passes the current filters, not just the visible page; stats,
        /// paging and printing all read from it.
        /// </summary>
        private List<PromotionRow> _filteredData = new List<PromotionRow>();
        /// <summary>
        /// _language 0 selects the Arabic texts and columns, any other value the English ones;
        /// _currentPage is 1-based and kept within 1.._totalPages by ApplyFilters.
        /// </summary>
        private int _language, _currentPage = 1, _pageSize = 25, _totalPages = 1;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction throws; delete then skips
        /// tracking through the null-conditional call.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Either "All" or a project code taken from a combo item's Tag, compared against each
        /// row's project_code.
        /// </summary>
        private string _filterProject = "All";

        public PromotionsListPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Without employee access the constructor stops here, so no service is created, no
            // language or theme is applied and no data is loaded.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
            // Button permissions are applied on Loaded rather than inline, after the visual tree
            // is ready.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        private void LoadData()
        {
            try
            {
                // Both column names come from fixed choices on _language, so only these values are
                // spliced into the SQL text.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string projNameCol = _language == 0 ? "aname" : "ename";   // SQL column, not i18n
                // The LEFT JOIN keeps promotions whose emp_id has no employee (emp_name is then
                // NULL). OUTER APPLY takes the single latest active assignment by start_date,
                // treating is_deleted NULL as '0' and excluding '1' or 'true' in any case. The
                // name falls back from the language column to aname, then to the project code.
                _allData = DatabaseHelper.ExecuteQuery($@"SELECT p.*, e.{nameCol} as emp_name, e.emp_code,
                              ISNULL(prj.project_name, '') as project_name, ISNULL(prj.project_code, '') as project_code
                       FROM promotions p
                       LEFT JOIN employees e ON p.emp_id=e.emp_code
                       -- #168: المشروع الحالى للموظف (نفس مصدر قائمة الموظفين)
                       OUTER APPLY (SELECT TOP 1 ISNULL(NULLIF(pj.{projNameCol},''), ISNULL(pj.aname, pa.project_code)) AS project_name,
                                             CONVERT(NVARCHAR(50), pa.project_code) AS project_code
                                      FROM project_manpower_assign pa LEFT JOIN projects pj ON pj.code = pa.project_code
                                     WHERE pa.emp_code = e.emp_code AND pa.status = 'Active'
                                       AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                                     ORDER BY pa.start_date DESC) prj
                       -- #133: سجل «التعيين الأول» اللى بيتعمل تلقائياً مع الموظف الجديد مش ترقية (بيفضل فى ملف الموظف بس)
                       WHERE ISNULL(p.reason, N'') NOT IN (N'{InitialHireReasonAr}', N'{InitialHireReasonEn}')
                       ORDER BY p.promo_date DESC");
                // Must run before ApplyFilters: it resets _filterProject to "All" when the
                // selected project no longer occurs in the reloaded data.
                FillProjectFilter();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allData.Rows.Count} ترقية" : $"Loaded {_allData.Rows.Count} promotions", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Set while the combo items are rebuilt so Project_Changed ignores the selection changes
        /// that the rebuild itself raises.
        /// </summary>
        private bool _fillingProjects;

        // تعبئة فلتر المشاريع (من بيانات الترقيات نفسها — المشاريع اللى عندها ترقيات بس)
        private void FillProjectFilter()
        {
            // The flag is cleared in finally, so a failure during the rebuild cannot leave project
            // selection permanently ignored.
            _fillingProjects = true;
            try
            {
                while (cmbProject.Items.Count > 1) cmbProject.Items.RemoveAt(1);
                // Item 0 is the "all projects" entry and is kept; only project entries come from
                // the data. Distinct works on the (code, name) pair, and rows without a project
                // code are skipped.
                var projects = _allData.AsEnumerable()
                    .Select(r => (code: r["project_code"]?.ToString() ?? "", name: r["project_name"]?.ToString() ?? ""))
                    .Where(p => p.code.Length > 0).Distinct()
                    .OrderBy(p => p.name, StringComparer.CurrentCultureIgnoreCase).ToList();
                // idx 0 means the "all" item; a matching project at list position i sits at combo
                // index i + 1 because of that leading item.
                int idx = 0;
                for (int i = 0; i < projects.Count; i++)
                {
                    cmbProject.Items.Add(new ComboBoxItem { Content = projects[i].name, Tag = projects[i].code });
                    if (projects[i].code == _filterProject) idx = i + 1;
                }
                if (idx == 0) _filterProject = "All";
                cmbProject.SelectedIndex = idx;
            }
            finally { _fillingProjects = false; }
        }

        /// <summary>
        /// Fills both count labels and the average-increase card from _filteredData, so they follow
        /// all filters, not just the visible page.
        /// </summary>
        private void UpdateStats()
        {
            int all = _filteredData.Count;
            // متوسط الزيادة على الترقيات اللى ليها راتب جديد
            decimal totalInc = 0; int incCount = 0;
            // Only rows with a positive new salary count. Example: 1000→1200 and 1500→1400 give
            // 200 + (-100) = 100 over 2 rows, shown as "+50"; a row with new salary 0 is ignored.
            foreach (var r in _filteredData) { if (r.new_salary > 0) { totalInc += r.new_salary - r.old_salary; incCount++; } }
            txtStatAll.Text = all.ToString(); txtTotalCount.Text = all.ToString();
            txtStatAvgIncrease.Text = incCount > 0 ? $"+{totalInc / incCount:N0}" : "0";
        }

        private void ApplyFilters()
        {
            // Search is case-insensitive by lowering both the term and each field; an empty term
            // lets every row through this check.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            // فلتر الفترة (من/إلى/اختيارى) على تاريخ الترقية — صف فى الفترة لو تاريخه داخل النطاق
            var range = PeriodFilter.Range(cmbPeriod, dpFrom, dpTo);
            _filteredData = new List<PromotionRow>();
            foreach (DataRow row in _allData.Rows)
            {
                string name = row["emp_name"]?.ToString()?.ToLower() ?? "";
                string code = row["promo_code"]?.ToString()?.ToLower() ?? "";
                string empCode = row["emp_code"]?.ToString()?.ToLower() ?? "";
                string projName = row["project_name"]?.ToString()?.ToLower() ?? "";     // SQL column, not i18n
                // A row passes the search if the term appears in any of the employee name,
                // promotion code, employee code or project name.
                if (!string.IsNullOrEmpty(search) && !name.Contains(search) && !code.Contains(search) && !empCode.Contains(search) && !projName.Contains(search)) continue;
                // Filters on the employee's current project from the OUTER APPLY, not the project
                // at the time of promotion.
                if (_filterProject != "All")                                    // فلتر المشروع (الحالى للموظف)
                {
                    string pc = row["project_code"]?.ToString() ?? "";
                    if (pc != _filterProject) continue;
                }
                // A NULL date is passed on as null; whether it counts as in range is decided by
                // PeriodFilter.InRange.
                var promoDt = row["promo_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["promo_date"]);
                if (!PeriodFilter.InRange(promoDt, range)) continue;
                // NULL salaries become 0, so a missing new salary yields a negative diff equal to
                // minus the old salary.
                decimal oldS = row["old_salary"] != DBNull.Value ? Convert.ToDecimal(row["old_salary"]) : 0;
                decimal newS = row["new_salary"] != DBNull.Value ? Convert.ToDecimal(row["new_salary"]) : 0;
                decimal diff = newS - oldS;
                _filteredData.Add(new PromotionRow
                {
                    Id = Convert.ToInt32(row["Id"]), promo_code = row["promo_code"]?.ToString() ?? "",
                    emp_code = row["emp_code"]?.ToString() ?? "", emp_name = row["emp_name"]?.ToString() ?? "", project_name = row["project_name"]?.ToString() ?? "",
                    promo_date = row["promo_date"] == DBNull.Value ? null : Convert.ToDateTime(row["promo_date"]),
                    old_salary = oldS, new_salary = newS,
                    diff_display = diff > 0 ? $"+{diff:N0}" : diff < 0 ? $"{diff:N0}" : "—",
                    diff_color = new SolidColorBrush((Color)ColorConverter.ConvertFromString(diff > 0 ? "#059669" : diff < 0 ? "#EF4444" : "#64748B"))
                });
            }
            // Example: 51 rows at 25 per page give ceil(2.04) = 3 pages; page 3 then skips 50 rows
            // and shows 1. With no rows the count stays 1 so the page label reads "1 / 1".
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredData.Count / _pageSize));
            // When a filter shrinks the result, a page past the new end is clamped to the last
            // page instead of showing an empty grid.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            dgPromotions.ItemsSource = _filteredData.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            UpdateStats();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtEmpty.Visibility = _filteredData.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e)
        {
            // The hint overlay tracks the text even before data is loaded; the null check covers
            // calls during InitializeComponent.
            if (lblSearchHint != null) lblSearchHint.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
            if (_allData.Columns.Count == 0) return;
            _currentPage = 1; ApplyFilters();
        }
        private void PageSize_Changed(object s, SelectionChangedEventArgs e)
        {
            // Skips selection changes raised while the XAML is still being built; the size is
            // parsed from the chosen item's text, defaulting to 25.
            if (!IsLoaded) return;
            _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25");
            _currentPage = 1; ApplyFilters();
        }

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // ThemeHelper runs first; the page-specific brushes set after it replace any of the
            // same resource keys it may have set.
            ThemeHelper.Apply(this, isDarkMode);
            if (isDarkMode) { mainGrid.Background = ToBrush("#0F172A"); Resources["PageBackgroundBrush"] = ToBrush("#0F172A"); Resources["CardBackgroundBrush"] = ToBrush("#1E293B"); Resources["LabelForegroundBrush"] = ToBrush("#94A3B8"); Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0"); Resources["BorderBrush"] = ToBrush("#334155"); }
            else { mainGrid.Background = ToBrush("#F1F5F9"); Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White); Resources["LabelForegroundBrush"] = ToBrush("#64748B"); Resources["ValueForegroundBrush"] = ToBrush("#1E293B"); Resources["BorderBrush"] = ToBrush("#E2E8F0"); }
        }
        private SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "الترقيات";
                lblStatAll.Text = "إجمالي الترقيات";
                lblStatAvgIncrease.Text = "متوسط الزيادة";
                txtSearch.ToolTip = "بحث باسم الموظف أو كوده أو كود الترقية أو المشروع"; lblSearchHint.Text = "بحث بالموظف أو المشروع…";
                itemAllProjects.Content = "كل المشاريع"; colProject.Header = "المشروع";
                txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtDeleteBtn.Text = "حذف";
                colPromoCode.Header = "الكود"; colEmpName.Header = "الموظف"; colDate.Header = "التاريخ"; colOldSalary.Header = "الراتب القديم"; colNewSalary.Header = "الراتب الجديد"; colDiff.Header = "الفرق";
                txtEmpty.Text = "لا توجد ترقيات"; txtStatus.Text = "جاهز";
                lblPeriod.Text = "الفترة:"; dpFrom.ToolTip = "من"; dpTo.ToolTip = "إلى";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Promotions";
                lblStatAll.Text = "Total Promotions";
                lblStatAvgIncrease.Text = "Avg Increase";
                txtSearch.ToolTip = "Search by employee name or code, promotion code or project"; lblSearchHint.Text = "Search by employee or project…";
                itemAllProjects.Content = "All Projects"; colProject.Header = "Project";
                txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtDeleteBtn.Text = "Delete";
                colPromoCode.Header = "Code"; colEmpName.Header = "Employee"; colDate.Header = "Date"; colOldSalary.Header = "Old Salary"; colNewSalary.Header = "New Salary"; colDiff.Header = "Diff";
                txtEmpty.Text = "No promotions found"; txtStatus.Text = "Ready";
                lblPeriod.Text = "Period:"; dpFrom.ToolTip = "From"; dpTo.ToolTip = "To";
            }
            // Refills the period combo in the chosen language after the static texts are set.
            PeriodFilter.Fill(cmbPeriod, _language);
        }

        private void BtnClearFilters_Click(object sender, RoutedEventArgs e)
        {
            // Setting the search text and combo indexes raises their own handlers, which may
            // filter again; the final ApplyFilters still runs on the cleared state.
            txtSearch.Text = ""; _filterProject = "All"; cmbProject.SelectedIndex = 0;
            cmbPeriod.SelectedIndex = 0; dpFrom.SelectedDate = null; dpTo.SelectedDate = null;
            _currentPage = 1; ApplyFilters();
        }
        private void Project_Changed(object s, SelectionChangedEventArgs e)
        {
            if (_fillingProjects || _allData.Columns.Count == 0) return;
            // The "all" item has no Tag, so choosing it falls back to "All".
            _filterProject = (cmbProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            _currentPage = 1; ApplyFilters();
        }
        private void Period_Changed(object s, SelectionChangedEventArgs e)
        {
            // The date pickers are shown only for the custom period; this runs even before data is
            // loaded so the pickers start in the right state.
            bool custom = PeriodFilter.Tag(cmbPeriod) == "Custom";
            dpFrom.Visibility = dpTo.Visibility = custom ? Visibility.Visible : Visibility.Collapsed;
            if (_allData.Columns.Count == 0) return;
            _currentPage = 1; ApplyFilters();
        }
        private void PeriodDate_Changed(object s, SelectionChangedEventArgs e)
        {
            if (_allData.Columns.Count == 0) return;
            _currentPage = 1; ApplyFilters();
        }
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        /// <summary>
        /// Jumping to the last page uses _totalPages from the previous ApplyFilters run, which the
        /// same call then clamps if needed.
        /// </summary>
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }

        private void BtnAdd_Click(object s, RoutedEventArgs e) => OpenPromotionWindow(null);
        /// <summary>
        /// Edit passes the employee code as well, while a double-click passes only the promotion
        /// code.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e) { if (dgPromotions.SelectedItem is PromotionRow r) OpenPromotionWindow(r.promo_code, r.emp_code); else msgs.Show(_language == 0 ? "الرجاء اختيار ترقية" : "Please select a promotion"); }
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (!(dgPromotions.SelectedItem is PromotionRow r)) { msgs.Show(_language == 0 ? "الرجاء اختيار ترقية" : "Select a promotion"); return; }
            if (MessageBox.Show(_language == 0 ? $"حذف ترقية {r.emp_name}؟" : $"Delete {r.emp_name}'s promotion?", "⚠️", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // The delete is recorded with the sync service before the row is removed. Single
                // quotes in the code are doubled so the value stays inside the N'...' literal. The
                // list is then reloaded from the database.
                try { _syncService?.TrackDelete("promotions", r.Id, r.promo_code); DatabaseHelper.ExecuteNonQuery($"DELETE FROM promotions WHERE promo_code = N'{(r.promo_code ?? "").Replace("'", "''")}'"); LoadData(); }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }
        private void DgPromotions_DoubleClick(object s, MouseButtonEventArgs e) { if (dgPromotions.SelectedItem is PromotionRow r) OpenPromotionWindow(r.promo_code); }

        /// <summary>
        /// A null or empty editId opens the page in add mode and picks the add title; otherwise the
        /// edit title is used.
        /// </summary>
        private void OpenPromotionWindow(string? editId, string? empCode = null)
        {
            try
            {
                var page = new AddPromotionPage(editId, empCode);
                // The window has no system frame and cannot be resized, so the hosted page
                // supplies its own chrome.
                var win = new Window { Title = _language == 0 ? (!string.IsNullOrEmpty(editId) ? "تعديل الترقية" : "إضافة ترقية") : (!string.IsNullOrEmpty(editId) ? "Edit Promotion" : "Add Promotion"), Content = page, Width = 1100, Height = 750, WindowStartupLocation = WindowStartupLocation.CenterScreen, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent, ResizeMode = ResizeMode.NoResize };
                // Attaching the owner is optional; any failure leaves the dialog unowned but still
                // shown.
                try { var owner = Window.GetWindow(this); if (owner != null) win.Owner = owner; } catch { }
                // The page receives its hosting window through Tag.
                page.Tag = win;
                win.ShowDialog();
                // ShowDialog blocks until the dialog closes, and the list is then reloaded whether
                // or not anything was saved.
                LoadData();
            }
            catch (Exception ex) { msgs.Show(_language == 0 ? "خطأ: " + ex.Message : "Error: " + ex.Message); }
        }
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing uses _filteredData, so the report holds all filtered rows across pages,
                // and nothing is printed when the filter leaves none.
                if (_filteredData == null || _filteredData.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات فى الفترة المحددة" : "No data in the selected period", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = PeriodFilter.Caption(PeriodFilter.Range(cmbPeriod, dpFrom, dpTo), _language);
                App.rep_sub_hed2 = $"{lblStatAll.Text}: {txtStatAll.Text} | {lblStatAvgIncrease.Text}: {txtStatAvgIncrease.Text}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // All shared report settings in App are reset first, because these static arrays
                // keep whatever the previous report left in them.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                App.doc_orin = "1";
                int TOTAL = 20;
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3;
                // The six widths must add up to TOTAL. Here 2 + 6 + 3 × 4 = 20, so nothing
                // changes; with other widths the name column would absorb the difference.
                double sumW = 0; for (int i = 1; i <= 6; i++) sumW += App.rep_cols_w[i];
                if (sumW != TOTAL) App.rep_cols_w[2] += (int)(TOTAL - sumW);
                App.rep_cols[1] = colPromoCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? ""; App.rep_cols[3] = colDate.Header?.ToString() ?? "";
                App.rep_cols[4] = colOldSalary.Header?.ToString() ?? ""; App.rep_cols[5] = colNewSalary.Header?.ToString() ?? ""; App.rep_cols[6] = colDiff.Header?.ToString() ?? "";
                // Each data array is one slot longer than the row count; the loop below fills only
                // slots 0..Count-1.
                int R = _filteredData.Count + 1;
                App.data1 = new string[R]; App.data2 = new string[R]; App.data3 = new string[R]; App.data4 = new string[R]; App.data5 = new string[R];
                App.data6 = new string[R]; App.data7 = new string[R]; App.data8 = new string[R]; App.data9 = new string[R]; App.data10 = new string[R];
                App.data11 = new string[R]; App.data12 = new string[R]; App.data13 = new string[R]; App.data14 = new string[R]; App.data15 = new string[R];
                App.data16 = new string[R]; App.data17 = new string[R]; App.data18 = new string[R]; App.data19 = new string[R]; App.data20 = new string[R];
                App.data21 = new string[R]; App.data22 = new string[R]; App.data23 = new string[R]; App.data24 = new string[R]; App.data25 = new string[R]; App.data26 = new string[R];
                App.datasignature1 = new string[R]; App.datasignature2 = new string[R]; App.datasignature3 = new string[R]; App.datasignature4 = new string[R]; App.datasignature5 = new string[R];
                App.datasignature6 = new string[R]; App.datasignature7 = new string[R]; App.datasignature8 = new string[R]; App.datasignature9 = new string[R]; App.datasignature10 = new string[R];
                App.datasignature11 = new string[R]; App.datasignature12 = new string[R]; App.datasignature13 = new string[R]; App.datasignature14 = new string[R];
                App.datalast1 = new string[R]; App.datalast2 = new string[R]; App.datalast3 = new string[R]; App.datalast4 = new string[R]; App.datalast5 = new string[R];
                App.datalast6 = new string[R]; App.datalast7 = new string[R]; App.datalast8 = new string[R]; App.datalast9 = new string[R]; App.datalast10 = new string[R];
                App.datalast11 = new string[R]; App.datalast12 = new string[R]; App.datalast13 = new string[R]; App.datalast14 = new string[R];
                App.data_back_color = new System.Drawing.Color[R]; App.data_Fore_color = new System.Drawing.Color[R];
                for (int i = 0; i < _filteredData.Count; i++)
                {
                    var r = _filteredData[i];
                    App.data1[i] = r.promo_code; App.data2[i] = r.emp_name; App.data3[i] = r.promo_date?.ToString("yyyy-MM-dd") ?? "";
                    App.data4[i] = r.old_salary.ToString("N2"); App.data5[i] = r.new_salary.ToString("N2"); App.data6[i] = r.diff_display;
                }
                // Report columns 7 to 26 are reset after the data is filled; only the first six
                // columns carry data.
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch { }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e) { new PromotionHelpWindow(_language, false) { Owner = Window.GetWindow(this) }.ShowDialog(); }

        /// <summary>
        /// Only hides the control; it stays in the tree with its data and filters intact.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the main desktop window the page asks that window to close it; in any other host
        /// it removes itself from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop p) p.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast does not stop the status bar text and indicator from being updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }
    }
}
