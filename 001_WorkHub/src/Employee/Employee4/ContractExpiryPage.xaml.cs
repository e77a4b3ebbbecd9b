/*
 * Shows active staff whose contract has an end date, sorts each into a zone by the days left
 * (Expired, 30, 60, 90, Safe), and lets the user filter, page, edit and print the list. LoadData
 * reads everything once into _allRows and fills the zone tiles. ApplyFilters is the single path
 * from _allRows to the grid: it applies search, zone and company filters to build _filteredRows,
 * then cuts out the current page. Each filter or paging handler first adjusts its state field,
 * then calls ApplyFilters. Printing copies all of _filteredRows, across every page, into shared
 * report fields on App and opens a preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;

namespace Work_Hub.Employee.Employee4
{
    public partial class ContractExpiryPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// _currentPage is 1-based and _totalPages is never below 1, so the page arithmetic in
        /// ApplyFilters never yields a negative Skip.
        /// </summary>
        private int _language, _currentPage = 1, _pageSize = 25, _totalPages = 1;
        private bool _isDarkMode;
        /// <summary>
        /// Full result of the last LoadData; the zone tiles are counted from this list, so search
        /// and company filters never change them.
        /// </summary>
        private List<ExpiryRow> _allRows = new List<ExpiryRow>();
        /// <summary>
        /// Result of the last ApplyFilters across all pages; printing reads this list rather than
        /// the visible page.
        /// </summary>
        private List<ExpiryRow> _filteredRows = new List<ExpiryRow>();
        /// <summary>
        /// Active staff minus loaded rows, clamped at zero; it is only used to extend the status
        /// text.
        /// </summary>
        private int _noEndDate = 0;
        /// <summary>
        /// An empty string means no zone filter; other values are the zone strings set in LoadData
        /// plus "Valid", which keeps everything not expired.
        /// </summary>
        private string _zoneFilter = "";
        /// <summary>
        /// "All" is the same sentinel as the first LookupOption Id in the company combo.
        /// </summary>
        private string _filterSubsidiary = "All";
        public ContractExpiryPage()
        {
            InitializeComponent();
            // Language 0 selects Arabic text and right-to-left layout throughout the page.
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is refused, the constructor returns before any query runs, so the page
            // stays empty and no handlers have data to act on.
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "employees", true))
                return;
            // ApplyLanguage runs first because LoadData and ApplyFilters later overwrite the
            // default status and empty-list texts it sets. LoadSubsidiaryFilter must run before
            // LoadData so the combo already holds "All".
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadSubsidiaryFilter(); LoadData();
            // The Edit column appears only when the user may edit the "ContractExpiryForm" screen.
            colEdit.Visibility = Work_Hub.Services.PermissionGate.CanEditScreen("employees", "ContractExpiryForm")
                ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // Button permissions are applied on Loaded, once the buttons exist in the visual tree.
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        private void LoadSubsidiaryFilter()
        {
            try
            {
                // When the English name is NULL, ISNULL falls back to aname.
                string nameCol = _language == 0 ? "aname" : "ename";
                // is_deleted is turned into lower-case text, so both a bit value of 1 and the text
                // 'true' count as deleted, and NULL counts as '0'.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT code, ISNULL({nameCol}, aname) AS Name FROM subsidiaries WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND is_active=1 ORDER BY sort_order, {nameCol}");
                // With no companies, the combo and Company column keep their XAML visibility and
                // the filter stays "All".
                if (dt.Rows.Count < 1) return;
                var opts = new List<object> { new LookupOption { Id = "All", Name = _language == 0 ? "— كل الشركات —" : "— All Companies —" } };
                foreach (System.Data.DataRow r in dt.Rows)
                    opts.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["Name"]?.ToString() ?? "" });
                cmbFilterSubsidiary.DisplayMemberPath = "Name";
                cmbFilterSubsidiary.SelectedValuePath = "Id";
                cmbFilterSubsidiary.ItemsSource = opts;
                // This selection raises SubsidiaryFilter_Changed, which is ignored during
                // construction because IsLoaded is still false.
                cmbFilterSubsidiary.SelectedIndex = 0;
                cmbFilterSubsidiary.Visibility = System.Windows.Visibility.Visible;
                colSubsidiary.Visibility = System.Windows.Visibility.Visible;
            }
            catch { }
        }
        private void SubsidiaryFilter_Changed(object s, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The guard skips the SelectionChanged raised while the combo is first filled in the
            // constructor.
            if (!IsLoaded) return;
            // A cleared selection falls back to "All", which turns the company filter off.
            _filterSubsidiary = cmbFilterSubsidiary.SelectedValue?.ToString() ?? "All";
            _currentPage = 1; ApplyFilters();
        }

        private void LoadData()
        {
            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The same aname/ename choice is also used for the subsidiaries join in the query
                // below.
                string deptCol = _language == 0 ? "aname" : "ename";
                // Only active staff are counted. Each person's current contract is the one with the
                // latest end date, preferring any that is not Draft/Terminated; people without a
                // contract record fall back to the end date kept on the employee.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT c.contract_code, e.emp_code, e.{nameCol} as emp_name, ISNULL(d.{deptCol},'') as dept_name,
                    ISNULL(sub.{deptCol},'') as sub_name, ISNULL(e.subsidiary_id,'') as subsidiary_id,
                    c.start_date, c.end_date
                    FROM (SELECT x.contract_code, x.emp_id, x.start_date, x.end_date,
                                 ROW_NUMBER() OVER (PARTITION BY x.emp_id ORDER BY CASE WHEN x.contract_status IN ('Draft','Terminated') THEN 1 ELSE 0 END, x.end_date DESC, x.Id DESC) AS rn
                          FROM employment_contracts x WHERE x.end_date IS NOT NULL AND x.is_active=1) c
                    JOIN employees e ON c.emp_id=e.emp_code AND e.is_active=1 AND ISNULL(e.is_deleted,0)=0
                    LEFT JOIN departments d ON e.dept_id=d.code
                    LEFT JOIN subsidiaries sub ON e.subsidiary_id=sub.code
                    WHERE c.rn=1
                    UNION ALL
                    SELECT N'', e.emp_code, e.{nameCol}, ISNULL(d.{deptCol},''), ISNULL(sub.{deptCol},''), ISNULL(e.subsidiary_id,''),
                    COALESCE(e.contract_start, e.hire_date), e.contract_end FROM employees e
                    LEFT JOIN departments d ON e.dept_id=d.code
                    LEFT JOIN subsidiaries sub ON e.subsidiary_id=sub.code
                    WHERE e.contract_end IS NOT NULL AND e.is_active=1 AND ISNULL(e.is_deleted,0)=0
                      AND NOT EXISTS (SELECT 1 FROM employment_contracts x WHERE x.emp_id=e.emp_code AND x.end_date IS NOT NULL AND x.is_active=1)
                    ORDER BY end_date ASC");

                // A new list is built on each load, so Refresh replaces rows rather than adding to
                // them.
                _allRows = new List<ExpiryRow>();
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    DateTime? end = r["end_date"] == DBNull.Value ? null : Convert.ToDateTime(r["end_date"]);
                    // Days are counted between calendar dates, ignoring time of day: an end date
                    // of tomorrow gives 1, and yesterday gives -1. A missing end date gives 9999,
                    // which lands in Safe.
                    int days = end.HasValue ? (end.Value.Date - DateTime.Today).Days : 9999;
                    string zone; string icon; System.Windows.Media.SolidColorBrush zBg, zFg;
                    // Zone bounds are inclusive at the top: below 0 is Expired, 0 to 30 is "30",
                    // 31 to 60 is "60", 61 to 90 is "90", and above 90 is Safe. For example, 45
                    // days left gives "60".
                    if (days < 0) { zone = "Expired"; icon = "⛔"; zBg = TB("#FEE2E2"); zFg = TB("#991B1B"); }
                    else if (days <= 30) { zone = "30"; icon = "🔴"; zBg = TB("#FEF3C7"); zFg = TB("#92400E"); }
                    else if (days <= 60) { zone = "60"; icon = "🟡"; zBg = TB("#FEF9C3"); zFg = TB("#854D0E"); }
                    else if (days <= 90) { zone = "90"; icon = "🟢"; zBg = TB("#DCFCE7"); zFg = TB("#166534"); }
                    else { zone = "Safe"; icon = "✅"; zBg = TB("#DBEAFE"); zFg = TB("#1E40AF"); }

                    // Examples: -5 shows "Expired 5d", 0 shows "Today!", and 12 shows "12 days"
                    // (Arabic forms when language is 0).
                    string daysDisp = days < 0 ? (_language == 0 ? $"منتهي {Math.Abs(days)} يوم" : $"Expired {Math.Abs(days)}d")
                        : days == 0 ? (_language == 0 ? "اليوم!" : "Today!")
                        : $"{days} {(_language == 0 ? "يوم" : "days")}";

                    // Rows from the employee-file branch of the query have an empty contract_code,
                    // so their Id is an empty string. That Id is what BtnEditDates_Click passes
                    // on.
                    _allRows.Add(new ExpiryRow {
                        Id = Convert.ToString(r["contract_code"]),
                        emp_code = r["emp_code"]?.ToString() ?? "",
                        emp_name = r["emp_name"]?.ToString() ?? "",
                        department = r["dept_name"]?.ToString() ?? "",
                        subsidiary_name = r["sub_name"]?.ToString() ?? "",
                        subsidiary_id = r["subsidiary_id"]?.ToString() ?? "",
                        start_date = r["start_date"] == DBNull.Value ? null : (DateTime?)Convert.ToDateTime(r["start_date"]),
                        end_date = end, days_left = days, days_display = daysDisp,
                        urgency_icon = icon, zone = zone, zone_bg = zBg, zone_fg = zFg });
                }

                // The stats come from _allRows, so the tiles show totals for the whole load, not
                // for the filtered view.
                UpdateZoneStats(); ApplyFilters();
                // Active staff with no contract end date at all — they show in no zone, so say so
                // instead of letting them look like "contracts are fine".
                int totalActive = DatabaseHelper.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM employees e WHERE e.is_active=1 AND ISNULL(e.is_deleted,0)=0"); _noEndDate = Math.Max(0, totalActive - _allRows.Count);
                UpdateStatus(LoadedText(), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The note about staff with no end date is added only when _noEndDate is positive.
        /// </summary>
        private string LoadedText() =>
            _language == 0 ? $"تم تحميل {_allRows.Count} عقد لموظفين نشطين"
                + (_noEndDate > 0 ? $" — {_noEndDate} موظف نشط بلا تاريخ نهاية عقد ولا يدخلون في الأعداد" : "")
                : $"Loaded {_allRows.Count} active staff contracts"
                + (_noEndDate > 0 ? $" — {_noEndDate} active staff have no contract end date and are not counted" : "");

        /// <summary>
        /// "Valid" is the total minus Expired, so it includes the 30, 60, 90 and Safe rows.
        /// Example: 10 rows with 2 expired shows 8. Safe has no tile of its own.
        /// </summary>
        private void UpdateZoneStats()
        {
            if (_allRows == null) return;
            int exp = _allRows.Count(r => r.zone == "Expired");
            txtZoneExpired.Text = exp.ToString();
            txtZone30.Text = _allRows.Count(r => r.zone == "30").ToString();
            txtZone60.Text = _allRows.Count(r => r.zone == "60").ToString();
            txtZone90.Text = _allRows.Count(r => r.zone == "90").ToString();
            txtZoneValid.Text = (_allRows.Count - exp).ToString();
            txtZoneAll.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
        }

        /// <summary>
        /// All filters must pass together: search, then zone, then company.
        /// </summary>
        private void ApplyFilters()
        {
            if (_allRows == null) return;
            // The search is trimmed and lower-cased once, then matched as a substring against
            // lower-cased fields.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredRows = _allRows.Where(r =>
            {
                // The search covers name, code and department only; the company name is not
                // searched.
                if (!(string.IsNullOrEmpty(search) || r.emp_name.ToLower().Contains(search) || r.emp_code.ToLower().Contains(search) || r.department.ToLower().Contains(search))) return false;
                if (_zoneFilter == "Expired" && r.zone != "Expired") return false;
                if (_zoneFilter == "30" && r.zone != "30") return false;
                if (_zoneFilter == "60" && r.zone != "60") return false;
                if (_zoneFilter == "90" && r.zone != "90") return false;
                // "Valid" mirrors the tile count: it drops only Expired rows.
                if (_zoneFilter == "Valid" && r.zone == "Expired") return false;
                if (_filterSubsidiary != "All" && r.subsidiary_id != _filterSubsidiary) return false;
                return true;
            }).ToList();

            // Example: 51 rows at 25 per page gives ceil(2.04) = 3 pages; 0 rows still gives 1.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // This clamp handles a filter that shrinks the list while a later page is shown, for
            // example page 3 of a list that now has 1 page.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // Page 2 at size 25 skips 25 rows and takes rows 26 to 50.
            dgContracts.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            // The long guidance appears only when nothing loaded at all. Otherwise the short text
            // means the filters excluded every row.
            txtEmpty.Text = _allRows.Count == 0 ? (_language == 0 ? "لا توجد عقود لها تاريخ نهاية، ولا تواريخ نهاية في ملفات الموظفين النشطين.\nسجّل العقد من: الموظفين ← الإدارة ← عقود العمل، أو ارفع عمود «نهاية العقد» من شاشة «تحديث بيانات الموظفين»." : "No contracts with an end date, and no end dates in active employees' files.\nAdd the contract from: Employees → Management → Contracts, or upload the Contract End column from the Update Employees screen.") : (_language == 0 ? "لا توجد عقود" : "No contracts");
            txtEmpty.Visibility = _filteredRows.Count == 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// A new search clears any zone filter, so results are drawn from every zone.
        /// </summary>
        private void TxtSearch_Changed(object s, System.Windows.Controls.TextChangedEventArgs e)
        { _zoneFilter = ""; _currentPage = 1; ApplyFilters(); }

        private void Zone_Click(object sender, MouseButtonEventArgs e)
        {
            // The clicked tile's Tag names its zone; a tile without a Tag acts as "All".
            string zone = (sender as Border)?.Tag?.ToString() ?? "All";
            _zoneFilter = zone == "All" ? "" : zone;
            _currentPage = 1;
            ApplyFilters();
        }

        /// <summary>
        /// Setting SelectedIndex may itself call ApplyFilters through SubsidiaryFilter_Changed. The
        /// explicit field resets and the final call make the result the same either way.
        /// </summary>
        private void BtnClearFilters_Click(object s, System.Windows.RoutedEventArgs e)
        { txtSearch.Text = ""; _zoneFilter = ""; cmbFilterSubsidiary.SelectedIndex = 0; _filterSubsidiary = "All"; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The new size is read from the item's text, with 25 when nothing is selected. The
        /// IsLoaded guard skips the event raised during construction.
        /// </summary>
        private void PageSize_Changed(object s, System.Windows.Controls.SelectionChangedEventArgs e)
        { if (IsLoaded) { _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25"); _currentPage = 1; ApplyFilters(); } }
        private void BtnFirst_Click(object s, System.Windows.RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Prev and Next are bounded by 1 and _totalPages, so clicks at either end do nothing.
        /// </summary>
        private void BtnPrev_Click(object s, System.Windows.RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, System.Windows.RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        /// <summary>
        /// Last uses _totalPages from the most recent ApplyFilters.
        /// </summary>
        private void BtnLast_Click(object s, System.Windows.RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }
        /// <summary>
        /// Refresh reloads from the database but keeps the search, zone, company and page state;
        /// ApplyFilters clamps the page if the list shrank.
        /// </summary>
        private void BtnRefresh_Click(object s, System.Windows.RoutedEventArgs e) => LoadData();

        /// <summary>Edit a person's contract start/end dates.</summary>
        private void BtnEditDates_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The row comes from the DataContext of the clicked grid button; anything else is
            // ignored.
            if (!(sender is System.Windows.FrameworkElement fe) || !(fe.DataContext is ExpiryRow row)) return;
            var win = new Work_Hub.Windows.ContractDatesWindow(_language, row.Id, row.emp_code,
                row.emp_name, row.start_date, row.end_date) { Owner = System.Windows.Window.GetWindow(this) };
            // Data is reloaded only when the dialog reports success; a cancel leaves the list
            // untouched.
            if (win.ShowDialog() != true) return;
            // LoadData sets its own status, so the saved message is written after it to stay
            // visible.
            LoadData();
            UpdateStatus(_language == 0 ? "✅ تم حفظ تاريخَي العقد" : "✅ Contract dates saved", true);
        }
        private void BtnPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // An empty filtered list stops here, before any shared report state is changed.
                if (_filteredRows == null || _filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                // The sub-headers repeat the tile labels and counts as shown, so they are in the
                // page language.
                App.rep_sub_hed1 = $"{lblZoneExpired.Text}: {txtZoneExpired.Text} | {lblZone30.Text}: {txtZone30.Text} | {lblZone60.Text}: {txtZone60.Text}";
                App.rep_sub_hed2 = $"{lblZone90.Text}: {txtZone90.Text} | {lblZoneValid.Text}: {txtZoneValid.Text} | {lblZoneAll.Text}: {txtZoneAll.Text}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // The report settings are static fields on App shared by other reports, so widths,
                // heights and extra columns are reset before this report fills its own.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0; for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 7; i++) App.rep_cols_h[i] = 0;

                // Column titles are taken from the grid headers, so the printout uses the same
                // language as the screen.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDept.Header?.ToString() ?? "";
                App.rep_cols[4] = colStartDate.Header?.ToString() ?? "";
                App.rep_cols[5] = colEndDate.Header?.ToString() ?? "";
                App.rep_cols[6] = colDaysLeft.Header?.ToString() ?? "";
                App.rep_cols[7] = colUrgency.Header?.ToString() ?? "";

                // Widths are set for the seven printed columns only; the name column gets the
                // most.
                App.rep_cols_w[1] = 2.0; App.rep_cols_w[2] = 6.0; App.rep_cols_w[3] = 4.0;
                App.rep_cols_w[4] = 2.0; App.rep_cols_w[5] = 2.0; App.rep_cols_w[6] = 2.0; App.rep_cols_w[7] = 2.0;
                // Columns 8 to 26 are set to zero width.
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Every data array is one slot longer than the row count; the copy loop below
                // leaves the last slot null.
                int rowIdx = _filteredRows.Count + 1;
                // All 26 data arrays are reallocated, including the unused ones, so no values from
                // an earlier report carry over.
                App.data1 = new string[rowIdx]; App.data2 = new string[rowIdx]; App.data3 = new string[rowIdx];
                App.data4 = new string[rowIdx]; App.data5 = new string[rowIdx]; App.data6 = new string[rowIdx];
                App.data7 = new string[rowIdx]; App.data8 = new string[rowIdx]; App.data9 = new string[rowIdx];
                App.data10 = new string[rowIdx]; App.data11 = new string[rowIdx]; App.data12 = new string[rowIdx];
                App.data13 = new string[rowIdx]; App.data14 = new string[rowIdx]; App.data15 = new string[rowIdx];
                App.data16 = new string[rowIdx]; App.data17 = new string[rowIdx]; App.data18 = new string[rowIdx];
                App.data19 = new string[rowIdx]; App.data20 = new string[rowIdx]; App.data21 = new string[rowIdx];
                App.data22 = new string[rowIdx]; App.data23 = new string[rowIdx]; App.data24 = new string[rowIdx];
                App.data25 = new string[rowIdx]; App.data26 = new string[rowIdx];

                App.datasignature1 = new string[rowIdx]; App.datasignature2 = new string[rowIdx]; App.datasignature3 = new string[rowIdx];
                App.datasignature4 = new string[rowIdx]; App.datasignature5 = new string[rowIdx]; App.datasignature6 = new string[rowIdx];
                App.datasignature7 = new string[rowIdx]; App.datasignature8 = new string[rowIdx]; App.datasignature9 = new string[rowIdx];
                App.datasignature10 = new string[rowIdx]; App.datasignature11 = new string[rowIdx]; App.datasignature12 = new string[rowIdx];
                App.datasignature13 = new string[rowIdx]; App.datasignature14 = new string[rowIdx];

                App.datalast1 = new string[rowIdx]; App.datalast2 = new string[rowIdx]; App.datalast3 = new string[rowIdx];
                App.datalast4 = new string[rowIdx]; App.datalast5 = new string[rowIdx]; App.datalast6 = new string[rowIdx];
                App.datalast7 = new string[rowIdx]; App.datalast8 = new string[rowIdx]; App.datalast9 = new string[rowIdx];
                App.datalast10 = new string[rowIdx]; App.datalast11 = new string[rowIdx]; App.datalast12 = new string[rowIdx];
                App.datalast13 = new string[rowIdx]; App.datalast14 = new string[rowIdx];

                // The color arrays are allocated but not filled, so each entry keeps the default
                // Color.
                App.data_back_color = new System.Drawing.Color[rowIdx];
                App.data_Fore_color = new System.Drawing.Color[rowIdx];

                // Seven columns are copied per row, with dates as yyyy-MM-dd and empty text for a
                // missing date.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var row = _filteredRows[i];
                    App.data1[i] = row.emp_code;
                    App.data2[i] = row.emp_name;
                    App.data3[i] = row.department;
                    App.data4[i] = row.start_date?.ToString("yyyy-MM-dd") ?? "";
                    App.data5[i] = row.end_date?.ToString("yyyy-MM-dd") ?? "";
                    App.data6[i] = row.days_display;
                    App.data7[i] = row.urgency_icon;
                }

                App.ReportName = txtPageTitle.Text;
                // The preview is modal, so the App report fields stay as set here while it is
                // open.
                var p = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); p.ApplyTheme(_isDarkMode); p.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// The help window gets the page language and theme and is owned by the host window.
        /// </summary>
        private void BtnHelp_Click(object s, System.Windows.RoutedEventArgs e)
        { var h = new Work_Hub.Windows.ContractExpiryHelpWindow(_language); h.ApplyTheme(_isDarkMode); h.Owner = System.Windows.Window.GetWindow(this); h.ShowDialog(); }
        /// <summary>
        /// Minimize only collapses the control; its rows and filters stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, System.Windows.RoutedEventArgs e) => Visibility = System.Windows.Visibility.Collapsed;
        private void BtnClose_Click(object s, System.Windows.RoutedEventArgs e)
        {
            // When hosted in the desktop window, that window closes the page. Otherwise, clearing
            // the parent ContentControl's Content removes it.
            var dk = System.Windows.Window.GetWindow(this) as desktop;
            if (dk != null) dk.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Toast failures are swallowed so the status bar text and indicator are still set.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }
        /// <summary>
        /// A new brush is created on each call from a "#RRGGBB" string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Public through IThemeable, so the host can switch themes later. It replaces the named
        /// brushes in this control's Resources, which elements referencing them dynamically pick
        /// up.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// It sets only the static texts and headers. Data rows keep the language they were built
        /// with in LoadData.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic flips the whole page right-to-left, including the grid and tile order.
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "انتهاء العقود"; txtPageSubtitle.Text = "متابعة تواريخ انتهاء عقود الموظفين";
                lblZoneExpired.Text = "منتهي"; lblZoneExpiredSub.Text = "⛔ فات الموعد";
                lblZone30.Text = "خلال 30 يوم"; lblZone30Sub.Text = "🔴 عاجل";
                lblZone60.Text = "30-60 يوم"; lblZone60Sub.Text = "🟡 قريب";
                lblZone90.Text = "60-90 يوم"; lblZone90Sub.Text = "🟢 آمن";
                lblZoneValid.Text = "ساري"; lblZoneValidSub.Text = "✅ لم ينتهِ بعد";
                colEdit.Header = "تعديل";
                lblZoneAll.Text = "الإجمالي"; lblZoneAllSub.Text = "👥 الموظفون النشطون";
                txtSearch.ToolTip = "بحث بالاسم أو الكود أو القسم";
                colEmpCode.Header = "الكود"; colEmpName.Header = "الموظف"; 
                colSubsidiary.Header = "الشركة"; colDept.Header = "القسم";
                colStartDate.Header = "بداية العقد"; colEndDate.Header = "نهاية العقد";
                colDaysLeft.Header = "أيام متبقية"; colUrgency.Header = "الحالة";
                txtEmpty.Text = "لا توجد عقود"; txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Contract Expiry"; txtPageSubtitle.Text = "Track employee contract expiration dates";
                lblZoneExpired.Text = "Expired"; lblZoneExpiredSub.Text = "⛔ Past due";
                lblZone30.Text = "Within 30 days"; lblZone30Sub.Text = "🔴 Urgent";
                lblZone60.Text = "30-60 days"; lblZone60Sub.Text = "🟡 Soon";
                lblZone90.Text = "60-90 days"; lblZone90Sub.Text = "🟢 Safe";
                lblZoneValid.Text = "Valid"; lblZoneValidSub.Text = "✅ Not expired";
                colEdit.Header = "Edit";
                lblZoneAll.Text = "Total"; lblZoneAllSub.Text = "👥 Active staff";
                txtSearch.ToolTip = "Search by name, code or department";
                colEmpCode.Header = "Code"; colEmpName.Header = "Employee";
                colSubsidiary.Header = "Company"; colDept.Header = "Department";
                colStartDate.Header = "Start Date"; colEndDate.Header = "End Date";
                colDaysLeft.Header = "Days Left"; colUrgency.Header = "Status";
                txtEmpty.Text = "No contracts"; txtStatus.Text = "Ready";
            }
        }
    }
}
