/*
 * Shows employee penalties as a filtered, paged grid with summary counts, and lets the user add,
 * edit, delete, import and print them. LoadData reads every penalty into _allData, together with
 * the employee name and that employee's current active project, then rebuilds the project filter
 * and calls ApplyFilters. ApplyFilters uses MatchingRows, which applies the search, project, type
 * and period filters, to refresh the stats. It then applies the stat-card filter and cuts the
 * current page for the grid. Each filter and paging handler updates its field, moves to page 1
 * where needed and calls ApplyFilters again. The add, edit, import and delete actions reload from
 * the database afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Work_Hub;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee3
{
    public partial class PenaltiesListPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic labels, the Arabic name and project columns and right-to-left layout;
        /// any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Starts with no columns, so handlers that check Columns.Count == 0 do nothing until a
        /// query has succeeded; this happens, for example, when PermissionGate denies access in the
        /// constructor.
        /// </summary>
        private DataTable _allData = new DataTable();
        /// <summary>
        /// Holds every row that passes all filters, including the stat card, before paging; the
        /// grid shows one page of it and printing uses all of it.
        /// </summary>
        private List<PenaltyRow> _filteredData = new List<PenaltyRow>();
        /// <summary>
        /// Page numbers are 1-based; ApplyFilters keeps _currentPage between 1 and _totalPages.
        /// </summary>
        private int _currentPage = 1;
        private int _pageSize = 25;
        private int _totalPages = 1;
        /// <summary>
        /// Empty means no stat-card filter; "Applied" and "NotApplied" keep only rows with that
        /// payroll state.
        /// </summary>
        private string _statFilter = "";
        /// <summary>
        /// Holds a project code taken from a combo item's Tag, or "All".
        /// </summary>
        private string _filterProject = "All";
        private string _filterType = "All";
        /// <summary>
        /// Stays null when there is no connection string or the constructor throws; the delete path
        /// calls it through ?. for that reason.
        /// </summary>
        private SyncService _syncService;
        private bool _fillingProjects;  // reentrancy guard for FillProjectFilter

        // فلتر البحث — name, number, code, reason, notes, project
        private static readonly string[] SearchColumns =
            { "emp_name", "emp_id", "penalty_code", "reason", "notes", "project_name" };

        /// <summary>
        /// InitializeComponent must run first because every later step touches named controls; if
        /// PermissionGate refuses access, the page stays empty and unloaded.
        /// </summary>
        public PenaltiesListPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            if (!PermissionGate.RequireAccess(this, "employees", /*edit*/ true)) return;

            // Any failure while building the sync service is ignored, and the page works without
            // it.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // ApplyLanguage runs before LoadData because it fills the type and period combos that
            // MatchingRows reads; selecting the first type item here reaches Type_Changed while
            // _allData has no columns yet, so only _filterType is set.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
            // Button permissions are applied on Loaded, once the visual tree they act on exists.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        private void LoadData()
        {
            try
            {
                // Only one of two fixed column names is put into the SQL text, chosen by language.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string projCol = _language == 0 ? "aname" : "ename";
                // The LEFT JOIN keeps penalties with no matching employee. OUTER APPLY picks the
                // single most recent active assignment by start_date whose is_deleted, read as
                // lower-case text, is neither '1' nor 'true'. The project name falls back from the
                // language column to aname and then to the project code. Rows come newest
                // penalty_date first.
                _allData = DatabaseHelper.ExecuteQuery(
                    $@"SELECT p.*, e.{nameCol} as emp_name,
                              ISNULL(prj.project_name, '') as project_name, ISNULL(prj.project_code, '') as project_code
                       FROM penalties p
                       LEFT JOIN employees e ON p.emp_id=e.emp_code
                       -- #173: المشروع الحالى للموظف (نفس مصدر المكافآت والترقيات)
                       OUTER APPLY (SELECT TOP 1 ISNULL(NULLIF(pj.{projCol},''), ISNULL(pj.aname, pa.project_code)) AS project_name,
                                             CONVERT(NVARCHAR(50), pa.project_code) AS project_code
                                      FROM project_manpower_assign pa LEFT JOIN projects pj ON pj.code = pa.project_code
                                     WHERE pa.emp_code = e.emp_code AND pa.status = 'Active'
                                       AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                                     ORDER BY pa.start_date DESC) prj
                       ORDER BY p.penalty_date DESC");
                // Rebuilding the project list before filtering resets a selected project that no
                // longer appears to "All", so the filter never hides every row with a stale code.
                FillProjectFilter();
                ApplyFilters();
                // On failure the catch shows the message, and _allData keeps whatever the last
                // successful load left.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allData.Rows.Count} جزاء" : $"Loaded {_allData.Rows.Count} penalties", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ==================== فلاتر ====================
        // capture + restore selection, reentrancy-guarded.
        private void FillProjectFilter()
        {
            // Set inside try/finally so the flag is cleared even if filling throws; clearing and
            // reselecting items fires Project_Changed, which must ignore those events.
            _fillingProjects = true;
            try
            {
                while (cmbProject.Items.Count > 1) cmbProject.Items.RemoveAt(1);
                // DBNull converts to "", so rows with no current project are dropped; the
                // remaining distinct code/name pairs are sorted by name using current-culture,
                // case-insensitive order.
                var projects = _allData.AsEnumerable()
                    .Select(r => (code: r["project_code"]?.ToString() ?? "", name: r["project_name"]?.ToString() ?? ""))
                    .Where(p => p.code.Length > 0)
                    .Distinct()
                    .OrderBy(p => p.name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
                // Item indexes are shifted by one for the "All" entry, so a saved code found at
                // list position 2 reselects combo index 3; if it is not found, the index stays 0
                // and the filter falls back to "All".
                int selIndex = 0;
                for (int i = 0; i < projects.Count; i++)
                {
                    cmbProject.Items.Add(new ComboBoxItem { Content = projects[i].name, Tag = projects[i].code });
                    if (projects[i].code == _filterProject) selIndex = i + 1;
                }
                if (selIndex == 0) _filterProject = "All";
                cmbProject.SelectedIndex = selIndex;
            }
            finally
            {
                _fillingProjects = false;
            }
        }

        /// <summary>
        /// Tag holds the English type key that MatchingRows compares with penalty_type; Content
        /// holds the localized label.
        /// </summary>
        private void FillTypeFilter()
        {
            cmbType.Items.Clear();
            cmbType.Items.Add(new ComboBoxItem { Tag = "All", Content = _language == 0 ? "كل الأنواع" : "All types" });
            foreach (var t in new[] { "Deduction", "Suspension", "Demotion", "Termination", "Other" })
                cmbType.Items.Add(new ComboBoxItem { Tag = t, Content = GetTypeDisplay(t) });
            cmbType.SelectedIndex = 0;
        }

        // ==================== المنطق ====================
        private void UpdateStats()
        {
            // Counts come from MatchingRows, so they follow search, project, type and period but
            // ignore the stat-card filter and paging; a null amount adds nothing and a null
            // payroll flag counts as not applied.
            int all = 0, applied = 0;
            decimal totalDed = 0;
            foreach (DataRow r in MatchingRows())
            {
                all++;
                if (r["deduction_amount"] != DBNull.Value) totalDed += Convert.ToDecimal(r["deduction_amount"]);
                if (r["applied_to_payroll"] != DBNull.Value && Convert.ToBoolean(r["applied_to_payroll"])) applied++;
            }
            txtStatAll.Text = all.ToString();
            // N0 drops decimals and uses the current culture's grouping, so 1234.4 shows as 1,234
            // under an English culture.
            txtStatTotalDed.Text = totalDed.ToString("N0");
            txtStatApplied.Text = applied.ToString();
            txtStatNotApplied.Text = (all - applied).ToString();
            txtTotalCount.Text = all.ToString();
        }

        // rows passing the always-on filters (search, project, type, period) — shared by UpdateStats and
        // ApplyFilters so the stat scorecards ignore the applied/not-applied stat card and the paging.
        private IEnumerable<DataRow> MatchingRows()
        {
            // Search is trimmed and lower-cased, and a row is kept if any of the six SearchColumns
            // contains it as a substring; "ali" matches an emp_name of "Ali Hassan".
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            // The period range is read from the controls once each time the sequence is
            // enumerated, not once for each row.
            var period = PeriodFilter.Range(cmbPeriod, dpFrom, dpTo);
            foreach (DataRow r in _allData.Rows)
            {
                if (search.Length > 0 && !SearchColumns.Any(c => (r[c]?.ToString() ?? "").ToLower().Contains(search))) continue;
                if (_filterProject != "All" && (r["project_code"]?.ToString() ?? "") != _filterProject) continue;
                if (_filterType != "All" && (r["penalty_type"]?.ToString() ?? "") != _filterType) continue;
                // A null penalty_date is passed to InRange as null, which decides whether such
                // rows pass.
                DateTime? d = r["penalty_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["penalty_date"]);
                if (!PeriodFilter.InRange(d, period)) continue;
                // The sequence is lazy, so each caller re-reads the current control values while
                // it enumerates.
                yield return r;
            }
        }

        private void ApplyFilters()
        {
            // Stats are refreshed first and independently of _statFilter, so the cards keep
            // showing totals while one of them is selected.
            UpdateStats();
            _filteredData = new List<PenaltyRow>();
            foreach (DataRow r in MatchingRows())
            {
                bool applied = r["applied_to_payroll"] != DBNull.Value && Convert.ToBoolean(r["applied_to_payroll"]);
                if (_statFilter == "Applied" && !applied) continue;
                if (_statFilter == "NotApplied" && applied) continue;

                // DBNull.ToString() returns "", so the ?? fallbacks here apply only to a true
                // null; a database null deduction_type becomes "" and displays like "Fixed".
                var t = r["penalty_type"]?.ToString() ?? "";
                decimal amt = r["deduction_amount"] != DBNull.Value ? Convert.ToDecimal(r["deduction_amount"]) : 0;
                int days = r["deduction_days"] != DBNull.Value ? Convert.ToInt16(r["deduction_days"]) : 0;
                var dedType = r["deduction_type"]?.ToString() ?? "Fixed";
                // Each known type gets its own badge background and foreground pair; "Other" and
                // any unknown value share the default pair.
                var (typeBg, typeFg) = t switch
                {
                    "Deduction" => ("#FEE2E2", "#991B1B"),
                    "Suspension" => ("#FEF3C7", "#92400E"),
                    "Demotion" => ("#DBEAFE", "#1E40AF"),
                    "Termination" => ("#1E293B", "#F1F5F9"),
                    _ => ("#F1F5F9", "#64748B")
                };

                // deduction_display shows "3 d" for Days with 3 days, "10%" for Percentage with
                // 10, or the amount in N0. A Days row with 0 days falls through to the amount, and
                // no positive amount gives "—". The row's penalty_code, not its Id, is what edit
                // and delete use.
                _filteredData.Add(new PenaltyRow
                {
                    Id = Convert.ToInt32(r["Id"]),
                    penalty_code = r["penalty_code"]?.ToString() ?? "",
                    emp_name = r["emp_name"]?.ToString() ?? "",
                    project_name = r["project_name"]?.ToString() ?? "",
                    penalty_type = t,
                    type_display = GetTypeDisplay(t),
                    type_bg = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(typeBg)),
                    type_fg = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(typeFg)),
                    penalty_date = r["penalty_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["penalty_date"]),
                    deduction_amount = amt,
                    deduction_display = dedType == "Days" && days > 0 ? $"{days} {(_language == 0 ? "يوم" : "d")}" : dedType == "Percentage" ? $"{amt}%" : amt > 0 ? amt.ToString("N0") : "—",
                    applied_to_payroll = applied,
                    payroll_display = applied ? "✅" : "⬜"
                });
            }

            // For example, 60 rows at 25 per page gives ceil(2.4) = 3 pages, and 0 rows still
            // gives 1 page; the clamp keeps a shrinking result from leaving the user on an empty
            // page.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredData.Count / _pageSize));
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // Page 3 skips 50 rows and takes up to 25, which shows rows 51 to 60.
            dgPenalties.ItemsSource = _filteredData.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            // The empty message depends on the whole filtered list, not the current page.
            txtEmpty.Visibility = _filteredData.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// In Arabic, the known keys map to Arabic labels and unknown keys pass through unchanged;
        /// in English, the key itself is shown.
        /// </summary>
        private string GetTypeDisplay(string t) => _language == 0 ? t switch
        {
            "Deduction" => "خصم", "Suspension" => "إيقاف", "Demotion" => "تخفيض",
            "Termination" => "فصل", "Other" => "أخرى", _ => t
        } : t;

        /// <summary>
        /// A null or empty editId opens AddPenaltyPage in add mode; otherwise the penalty code is
        /// passed in for editing. The window reaches the page through its Tag, and the data reloads
        /// after the modal closes, whatever the outcome.
        /// </summary>
        private void OpenPenaltyWindow(string editId = null)
        {
            try
            {
                var page = new AddPenaltyPage(editId, null);
                var wnd = new Window
                {
                    Title = _language == 0 ? (!string.IsNullOrEmpty(editId) ? "تعديل الجزاء" : "إضافة جزاء جديد") : (!string.IsNullOrEmpty(editId) ? "Edit Penalty" : "Add New Penalty"),
                    Content = page, Width = 1100, Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None, AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent, ResizeMode = ResizeMode.NoResize
                };
                try
                {
                    // Failures while setting the owner are ignored, and the window is then shown
                    // without one.
                    var owner = Window.GetWindow(this);
                    if (owner != null) wnd.Owner = owner;
                }
                catch { }
                page.Tag = wnd;
                wnd.ShowDialog();
                LoadData();
            }
            catch (Exception ex) { msgs.Show(_language == 0 ? "خطأ: " + ex.Message : "Error: " + ex.Message); }
        }

        // ==================== أحداث ====================
        private void TxtSearch_Changed(object s, TextChangedEventArgs e)
        {
            // The hint is shown only while the box is empty; the null check covers the handler
            // running before the label is assigned.
            if (lblSearchHint != null)
                lblSearchHint.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
            if (_allData.Columns.Count == 0) return;
            _currentPage = 1; ApplyFilters();
        }

        private void Project_Changed(object s, SelectionChangedEventArgs e)
        {
            // Ignores the changes that FillProjectFilter makes itself, and any change made before
            // the first load.
            if (_fillingProjects || _allData.Columns.Count == 0) return;
            _filterProject = (cmbProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            _currentPage = 1; ApplyFilters();
        }

        private void Type_Changed(object s, SelectionChangedEventArgs e)
        {
            // The selection is stored before the load check, so the initial FillTypeFilter
            // selection still sets _filterType.
            _filterType = (cmbType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            if (_allData.Columns.Count == 0) return;
            _currentPage = 1; ApplyFilters();
        }

        private void Period_Changed(object s, SelectionChangedEventArgs e)
        {
            // The date pickers are shown only for the "Custom" period.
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

        /// <summary>
        /// The clicked Border's Tag picks the filter; a missing tag or "All" clears it.
        /// </summary>
        private void StatCard_Click(object sender, MouseButtonEventArgs e)
        {
            var tag = (sender as Border)?.Tag?.ToString() ?? "All";
            _statFilter = tag == "All" ? "" : tag;
            _currentPage = 1; ApplyFilters();
        }

        /// <summary>
        /// IsLoaded skips selection events raised during initialization; the item's Content text is
        /// parsed as the page size, and 25 is used when the text is missing.
        /// </summary>
        private void PageSize_Changed(object s, SelectionChangedEventArgs e) { if (!IsLoaded) return; _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25"); _currentPage = 1; ApplyFilters(); }
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Prev and Next move only within 1.._totalPages, and nothing is redrawn at either edge.
        /// </summary>
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }

        /// <summary>
        /// Resetting controls can raise their own handlers, which run ApplyFilters along the way;
        /// the final call runs once every field and control has been reset, so the grid ends up
        /// unfiltered on page 1.
        /// </summary>
        private void BtnClearFilters_Click(object s, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            _statFilter = ""; _filterProject = "All"; _filterType = "All";
            cmbProject.SelectedIndex = 0; cmbType.SelectedIndex = 0;
            cmbPeriod.SelectedIndex = 0; dpFrom.SelectedDate = null; dpTo.SelectedDate = null;
            _currentPage = 1; ApplyFilters();
        }

        private void BtnAdd_Click(object s, RoutedEventArgs e) { OpenPenaltyWindow(null); }

        /// <summary>
        /// Editing is keyed by penalty_code, the same key used by the double-click handler and by
        /// delete.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (dgPenalties.SelectedItem is PenaltyRow r) OpenPenaltyWindow(r.penalty_code);
            else msgs.Show(_language == 0 ? "الرجاء اختيار جزاء" : "Select a penalty");
        }

        /// <summary>
        /// Asks for confirmation by employee name, removes every penalty row with the selected
        /// code, then reloads; failures appear in the status bar.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (!(dgPenalties.SelectedItem is PenaltyRow r)) { msgs.Show(_language == 0 ? "الرجاء اختيار جزاء" : "Select a penalty"); return; }
            if (MessageBox.Show(_language == 0 ? $"حذف جزاء {r.emp_name}؟" : $"Delete {r.emp_name}'s penalty?", "⚠️", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    // The sync service records the deletion before the DELETE runs; this step is
                    // skipped when no service exists.
                    _syncService?.TrackDelete("penalties", 0, r.penalty_code);
                    // Single quotes in the code are doubled so it can sit inside a T-SQL string
                    // literal.
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM penalties WHERE penalty_code='{(r.penalty_code ?? "").Replace("'", "''")}'");
                    LoadData();
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        private void DgPenalties_DoubleClick(object s, MouseButtonEventArgs e)
        {
            if (dgPenalties.SelectedItem is PenaltyRow r) OpenPenaltyWindow(r.penalty_code);
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadData(); }

        /// <summary>
        /// Opens the importer in Penalties mode and reloads only when it reports that something was
        /// imported.
        /// </summary>
        private void BtnImportPen_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var w = new Payroll.Payroll2.DeductionsImportWindow(Payroll.Payroll2.DeductionsImportWindow.ImportMode.Penalties, _language)
                { Owner = Window.GetWindow(this) };
                w.ShowDialog();
                if (w.Imported) LoadData();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        /// <summary>
        /// Passes the report to the preview through static App fields. It clears them, fills seven
        /// columns from the grid headers and the whole of _filteredData, not just the current page,
        /// and then opens PrintPreviewWindow as a modal.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing to print, it stops after a status message and leaves the App report
                // fields unchanged.
                if (_filteredData == null || _filteredData.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The first subheading is the period caption, and the second repeats the four stat
                // cards as label: value pairs.
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = PeriodFilter.Caption(PeriodFilter.Range(cmbPeriod, dpFrom, dpTo), _language);
                App.rep_sub_hed2 = $"{lblStatAll.Text}: {txtStatAll.Text} | {lblStatTotalDed.Text}: {txtStatTotalDed.Text} | {lblStatApplied.Text}: {txtStatApplied.Text} | {lblStatNotApplied.Text}: {txtStatNotApplied.Text}"; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Widths, heights and headers left from an earlier report are cleared before this
                // report's columns are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0; for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 7; i++) App.rep_cols_h[i] = 0;
                // Columns 1 to 7 are used here; from j = 8 through 26, every column gets a width
                // of 0.
                int j = 8;
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? ""; App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colType.Header?.ToString() ?? ""; App.rep_cols[5] = colDate.Header?.ToString() ?? ""; App.rep_cols[6] = colDeduction.Header?.ToString() ?? ""; App.rep_cols[7] = colPayroll.Header?.ToString() ?? "";
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 4.5; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 2;
                for (int i = j; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Each array gets one slot more than there are rows; only indexes 0..Count-1 are
                // filled.
                int n = _filteredData.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                for (int i = 0; i < _filteredData.Count; i++)
                {
                    var r = _filteredData[i];
                    App.data1[i] = r.penalty_code; App.data2[i] = r.emp_name; App.data3[i] = r.project_name;
                    App.data4[i] = r.type_display; App.data5[i] = r.penalty_date?.ToString("yyyy-MM-dd") ?? ""; App.data6[i] = r.deduction_display;
                    // The payroll flag prints as a localized Yes/No instead of the grid's check
                    // symbols.
                    App.data7[i] = r.applied_to_payroll ? (_language == 0 ? "نعم" : "Yes") : (_language == 0 ? "لا" : "No");
                }
                App.ReportName = txtPageTitle.Text;
                var p = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); p.ApplyTheme(_isDarkMode); p.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // darkMode: false — حوار المساعدة يتبع المظهر الفاتح دائماً.
            var w = new Windows.PenaltyHelpWindow(_language, isAddMode: false) { Owner = Window.GetWindow(this) }; w.ShowDialog();
        }
        /// <summary>
        /// Only hides this control; its state and data stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        /// <summary>
        /// Inside a desktop window, that window closes the page; otherwise the page removes itself
        /// from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored, so the status text and its indicator still update; ok
        /// selects one of two indicator colours.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Parses a hex colour string into a new brush on every call.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// ThemeHelper.Apply runs first, and the brushes set afterwards replace the shared keys in
        /// this control's resources, so elements below that look up those keys get the
        /// page-specific colours.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            ThemeHelper.Apply(this, isDarkMode);
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// Sets every label, header and tooltip for the language. It then refills the type and
        /// period combos in both branches, which is why it must run before the first LoadData.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "الجزاءات"; txtPageSubtitle.Text = "إدارة جزاءات الموظفين";
                lblStatAll.Text = "الإجمالي"; lblStatTotalDed.Text = "إجمالي الخصومات"; lblStatApplied.Text = "مطبق على الراتب"; lblStatNotApplied.Text = "غير مطبق على الراتب";
                txtSearch.ToolTip = "بحث باسم الموظف أو رقمه أو كود الجزاء أو السبب أو الملاحظات أو المشروع"; lblSearchHint.Text = "بحث: موظف، رقم، كود، سبب، مشروع…";
                lblPeriod.Text = "الفترة:"; dpFrom.ToolTip = "من"; dpTo.ToolTip = "إلى";
                itemAllProjects.Content = "كل المشاريع"; colProject.Header = "المشروع";
                txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtDeleteBtn.Text = "حذف"; txtImportPenBtn.Text = "استيراد من Excel";
                colCode.Header = "الكود"; colEmpName.Header = "الموظف"; colType.Header = "النوع"; colDate.Header = "التاريخ"; colDeduction.Header = "الخصم"; colPayroll.Header = "الراتب";
                txtEmpty.Text = "لا توجد جزاءات"; txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Penalties"; txtPageSubtitle.Text = "Manage employee penalties";
                lblStatAll.Text = "Total"; lblStatTotalDed.Text = "Total Deductions"; lblStatApplied.Text = "Applied to Payroll"; lblStatNotApplied.Text = "Not Applied to Payroll";
                txtSearch.ToolTip = "Search by employee name or number, penalty code, reason, notes or project"; lblSearchHint.Text = "Search employee, no., code, reason, project…";
                lblPeriod.Text = "Period:"; dpFrom.ToolTip = "From"; dpTo.ToolTip = "To";
                itemAllProjects.Content = "All Projects"; colProject.Header = "Project";
                txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtDeleteBtn.Text = "Delete"; txtImportPenBtn.Text = "Import from Excel";
                colCode.Header = "Code"; colEmpName.Header = "Employee"; colType.Header = "Type"; colDate.Header = "Date"; colDeduction.Header = "Deduction"; colPayroll.Header = "Payroll";
                txtEmpty.Text = "No penalties found"; txtStatus.Text = "Ready";
            }
            FillTypeFilter(); PeriodFilter.Fill(cmbPeriod, _language);
        }
    }
}
