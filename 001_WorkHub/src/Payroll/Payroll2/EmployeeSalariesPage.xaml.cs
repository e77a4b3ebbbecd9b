/*
 * Shows current employee salary records in a filterable, paged grid with summary counts and
 * totals, and lets the user add, edit, soft-delete and print them. The constructor checks the
 * payroll permission, then applies language and theme, fills the department list and loads data.
 * LoadData reads the rows into _allRows, refreshes the stats, and hands off to ApplyFilters.
 * ApplyFilters narrows those rows into _filteredRows and shows one page of them. Search,
 * department and paging handlers all re-run ApplyFilters. Add, edit and delete reload everything
 * from the database when they succeed, and printing copies _filteredRows into App-level report
 * fields before opening a preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using Work_Hub.Interfaces;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll2
{
    public partial class EmployeeSalariesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Zero selects Arabic names, labels and right-to-left layout; any other value selects
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when no connection string is set or construction throws, and the delete
        /// handler checks for that before tracking changes.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Guards ApplyFilters against running before the named controls exist. It is set right
        /// after InitializeComponent, so it is already true when data first loads.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Holds every row from the last successful load, unfiltered. The stat cards are computed
        /// from this list.
        /// </summary>
        private List<EmpSalaryRow> _allRows = new();
        /// <summary>
        /// Holds the search and department filter result across all pages, not just the visible
        /// page. Printing and the records count read this list.
        /// </summary>
        private List<EmpSalaryRow> _filteredRows = new();
        /// <summary>
        /// Page numbers are 1-based; ApplyFilters clamps the value to _totalPages.
        /// </summary>
        private int _currentPage = 1;
        private int _pageSize = 25;
        /// <summary>
        /// ApplyFilters keeps this at least 1, even when no rows match.
        /// </summary>
        private int _totalPages = 1;

        public EmployeeSalariesPage()
        {
            InitializeComponent();
            _loaded = true;
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When access is denied, the constructor stops here, so no theme, language or data is
            // applied.
            if (!PermissionGate.RequireAccess(this, "payroll", true)) return;
            // Button permissions are applied on Loaded, after the visual tree exists, instead of
            // in the constructor.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "payroll");

            // A failure to build the sync service is swallowed, and the page still works without
            // change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // Theme and language run before LoadData, because LoadData and ApplyFilters use
            // _language to pick column expressions and the count text.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadDepartments(); LoadData();
        }

        /// <summary>
        /// Appends one ComboBoxItem per active department, ordered by the language-specific name.
        /// Each Tag holds the department code as a string, and ApplyFilters later parses it as an
        /// int. Any query error is swallowed, which leaves only the items defined in markup.
        /// </summary>
        private void LoadDepartments()
        {
            try
            {
                // The column name is chosen from two fixed literals, never from user input.
                string nameCol = _language == 0 ? "aname" : "ename";
                // Items are added after any items already declared in markup, so index 0 stays the
                // item that BtnClearFilter and BtnRefresh select.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nameCol} AS dname FROM departments WHERE is_active=1 ORDER BY {nameCol}");
                foreach (DataRow row in dt.Rows)
                    cmbDepartment.Items.Add(new ComboBoxItem
                        { Content = row["dname"]?.ToString() ?? "", Tag = row["code"].ToString() });
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds _allRows from current salary rows, then updates the stats and the filtered
        /// page. Allowance total is computed in SQL as the sum of the four allowance columns.
        /// total_salary is taken from the stored column, not recomputed here. On any error, the
        /// message is shown in the status bar.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // If the English name is null, the SQL falls back to the Arabic name and then to
                // an empty string.
                string nameExpr = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string deptExpr = _language == 0 ? "d.aname" : "d.ename";
                string structExpr = _language == 0 ? "ss.aname" : "ss.ename";

                // INNER JOIN drops salary rows whose emp_id has no matching employee. LEFT JOINs
                // keep rows that lack a department or structure, and those get empty names and 0
                // ids.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT es.Id, es.emp_id,
                        ISNULL({nameExpr}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL({deptExpr}, '') AS dept_name, ISNULL(e.dept_id, 0) AS dept_id,
                        ISNULL({structExpr}, '') AS struct_name, ISNULL(es.salary_structure_id, 0) AS structure_id,
                        ISNULL(es.basic_salary, 0) AS basic_salary,
                        ISNULL(es.housing_allowance, 0) AS housing_allowance,
                        ISNULL(es.transport_allowance, 0) AS transport_allowance,
                        ISNULL(es.phone_allowance, 0) AS phone_allowance,
                        ISNULL(es.other_allowance, 0) AS other_allowance,
                        (ISNULL(es.housing_allowance,0) + ISNULL(es.transport_allowance,0)
                         + ISNULL(es.phone_allowance,0) + ISNULL(es.other_allowance,0)) AS total_allowances,
                        ISNULL(es.total_salary, 0) AS total_salary,
                        ISNULL(es.is_current, 1) AS is_current
                    FROM employee_salaries es
                    INNER JOIN employees e ON es.emp_id = e.emp_code
                    LEFT JOIN departments d ON e.dept_id = d.code
                    LEFT JOIN salary_structure ss ON es.salary_structure_id = ss.code
                    WHERE es.is_current = 1
                    ORDER BY {nameExpr}");

                // Cleared before refilling, so repeated loads do not accumulate duplicate rows.
                _allRows.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    // A DBNull is treated as not current. The query's ISNULL(..., 1) and WHERE
                    // clause already limit results to current rows.
                    bool isCurrent = row["is_current"] != DBNull.Value && Convert.ToBoolean(row["is_current"]);
                    string status = isCurrent ? "Active" : "Inactive";

                    // Status text and both brushes are computed once per row at load time. A
                    // language or theme change does not recolor rows until the next load.
                    _allRows.Add(new EmpSalaryRow
                    {
                        Id = Convert.ToInt32(row["Id"]),
                        emp_code = row["emp_id"]?.ToString()?.Trim() ?? "",
                        emp_name = row["emp_name"]?.ToString()?.Trim() ?? "",
                        dept_name = row["dept_name"]?.ToString()?.Trim() ?? "",
                        dept_id = Convert.ToInt32(row["dept_id"]),
                        structure_name = row["struct_name"]?.ToString()?.Trim() ?? "",
                        structure_id = row["structure_id"] != DBNull.Value ? Convert.ToInt32(row["structure_id"]) : 0,
                        basic_salary = row["basic_salary"] != DBNull.Value ? Convert.ToDecimal(row["basic_salary"]) : 0,
                        housing_allowance = row["housing_allowance"] != DBNull.Value ? Convert.ToDecimal(row["housing_allowance"]) : 0,
                        transport_allowance = row["transport_allowance"] != DBNull.Value ? Convert.ToDecimal(row["transport_allowance"]) : 0,
                        phone_allowance = row["phone_allowance"] != DBNull.Value ? Convert.ToDecimal(row["phone_allowance"]) : 0,
                        other_allowance = row["other_allowance"] != DBNull.Value ? Convert.ToDecimal(row["other_allowance"]) : 0,
                        total_allowances = row["total_allowances"] != DBNull.Value ? Convert.ToDecimal(row["total_allowances"]) : 0,
                        total_salary = row["total_salary"] != DBNull.Value ? Convert.ToDecimal(row["total_salary"]) : 0,
                        is_current = isCurrent,
                        status = status, status_display = GetStatusDisplay(status),
                        status_bg = new SolidColorBrush(GetStatusColor(status, true)),
                        status_fg = new SolidColorBrush(GetStatusColor(status, false))
                    });
                }
                // Stats come from the full list, and ApplyFilters then builds the visible page.
                // Both run only after the list is complete.
                UpdateStats(); ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} راتب" : $"Loaded {_allRows.Count} salaries", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Translates the two known statuses for Arabic and passes any other value through
        /// unchanged. English returns the key as is.
        /// </summary>
        private string GetStatusDisplay(string s) => _language == 0 ? s switch { "Active" => "نشط", "Inactive" => "غير نشط", _ => s } : s;
        /// <summary>
        /// bg selects the background color of a status pair, and false selects its foreground. Any
        /// status other than the two known ones gets a third, neutral pair.
        /// </summary>
        private System.Windows.Media.Color GetStatusColor(string s, bool bg) => s switch
        {
            "Active" => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(bg ? "#DCFCE7" : "#166534"),
            "Inactive" => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(bg ? "#FEE2E2" : "#991B1B"),
            _ => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(bg ? "#F1F5F9" : "#64748B")
        };

        /// <summary>
        /// Total and inactive counts cover all loaded rows. The salary sum and average cover
        /// current rows only, formatted with N0 (grouped, no decimals).
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString(); txtTotalCount.Text = _allRows.Count.ToString();
            txtStatActive.Text = _allRows.Count(r => r.is_current).ToString();
            txtStatSuspended.Text = _allRows.Count(r => !r.is_current).ToString();
            var activeRows = _allRows.Where(r => r.is_current).ToList();
            txtStatTotalSalary.Text = activeRows.Sum(r => r.total_salary).ToString("N0");
            // Enumerable.Average throws on an empty sequence, so the guard shows "0" when no rows
            // are current.
            txtStatAvgSalary.Text = activeRows.Any() ? activeRows.Average(r => r.total_salary).ToString("N0") : "0";
        }

        /// <summary>
        /// Filters _allRows by search text and department, recomputes the page count, clamps the
        /// current page, and binds only that page to the grid. Example: 53 matches at page size 25
        /// gives Ceiling(2.12) = 3 pages, and page 3 skips 50 and shows 3 rows.
        /// </summary>
        private void ApplyFilters()
        {
            if (!_loaded) return;
            // Matching ignores case: the search text is lowercased here and each field is
            // lowercased in the predicate.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            // An item whose Tag is missing or not an integer gives 0, which turns the department
            // filter off. That is how the "all departments" entry behaves unless its Tag is
            // numeric.
            int deptFilter = (cmbDepartment.SelectedItem as ComboBoxItem) is ComboBoxItem d && int.TryParse(d.Tag?.ToString(), out int dv) ? dv : 0;

            _filteredRows = _allRows.Where(r =>
            {
                // A row passes the search if the text appears in its name, code or department
                // name. An empty search passes every row.
                if (!string.IsNullOrEmpty(search) && !r.emp_name.ToLower().Contains(search) && !r.emp_code.ToLower().Contains(search) && !r.dept_name.ToLower().Contains(search)) return false;
                if (deptFilter > 0 && r.dept_id != deptFilter) return false;
                return true;
            }).ToList();

            // With zero matches, 0/25 gives 0 pages, and Math.Max raises it to 1, so the page info
            // reads "1 / 1".
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // Needed when a narrower filter leaves fewer pages than the page being viewed. Without
            // it, Skip would move past the end and show an empty grid.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            dgMain.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} راتب" : $"{_filteredRows.Count} salaries";
        }

        /// <summary>
        /// Opens the salary window with an empty employee code, and reloads only when the dialog
        /// returns true.
        /// </summary>
        private void BtnAdd_Click(object s, RoutedEventArgs e)
        {
            var w = new AddEmployeeSalaryWindow(_language, "");
            w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this);
            if (w.ShowDialog() == true) LoadData();
        }

        /// <summary>
        /// Edits by employee code, not by record Id. Nothing happens when no row is selected.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is EmpSalaryRow row)
            {
                var w = new AddEmployeeSalaryWindow(_language, row.emp_code);
                w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this);
                if (w.ShowDialog() == true) LoadData();
            }
        }

        /// <summary>
        /// Double-click reuses the edit path, so it also does nothing without a selected row.
        /// </summary>
        private void DgMain_DoubleClick(object s, MouseButtonEventArgs e) => BtnEdit_Click(s, e);

        /// <summary>
        /// Soft-deletes by setting is_current to 0 instead of removing the record, so the row drops
        /// out of the next load. The update targets every row with the same emp_id and effective
        /// date, not just the selected Id.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is EmpSalaryRow row)
            {
                if (!msk_ask.Show(_language == 0 ? $"حذف راتب '{row.emp_name}'؟" : $"Delete salary for '{row.emp_name}'?")) return;
                try
                {
                    // Both values are re-read from the database by Id, not taken from the grid
                    // row.
                    string empCode = DatabaseHelper.ExecuteScalar<string>($"SELECT emp_id FROM employee_salaries WHERE Id = {row.Id}") ?? "";
                    // CONVERT style 120 truncated to 10 characters yields yyyy-mm-dd, which is the
                    // date compared in the WHERE clause below.
                    string effDate = DatabaseHelper.ExecuteScalar<string>($"SELECT CONVERT(VARCHAR(10), effective_date, 120) FROM employee_salaries WHERE Id = {row.Id}") ?? "";
                    // Also records the current user code in Iding and the machine name in pc_nm.
                    // Single quotes in the text values are doubled before they are embedded.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE employee_salaries
                        SET is_current=0, Iding={App.UserCode}, pc_nm=N'{Environment.MachineName.Replace("'", "''")}'
                        WHERE emp_id=N'{empCode.Replace("'", "''")}' AND effective_date='{effDate.Replace("'", "''")}'");

                    if (_syncService != null)
                    {
                        // The same anonymous object is passed as both arguments of TrackUpdate. It
                        // carries the emp_id and date key plus the new is_current value.
                        var k = new { emp_id = empCode, effective_date = effDate, is_current = false };
                        _syncService.TrackUpdate("employee_salaries", 0, k, k);
                    }
                    // Reloads so the stats, filter and paging reflect the change before the
                    // success message is shown.
                    LoadData();
                    UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Prints the filtered rows across all pages, not just the visible page. It fills App-level
        /// report headers, column widths and data arrays, then opens a modal preview.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Stops early with a status message when nothing matches, so no empty report is
                // prepared.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle reuses the stat labels and values already on screen, so it follows
                // the current language and load.
                App.rep_sub_hed1 = $"{lblStatTotal.Text}: {txtStatTotal.Text} | {lblStatActive.Text}: {txtStatActive.Text} | {lblStatTotalSalary.Text}: {txtStatTotalSalary.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Resets column settings, including any left from a previous report, before this
                // report sets its own. Column 1 through 8 widths and heights start at 0, and the
                // higher slots get fixed values.
                for (int i = 1; i <= 8; i++) App.rep_cols_w[i] = 0; for (int i = 1; i <= 8; i++) App.rep_cols_h[i] = 0;
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                // Seven columns are printed, with relative widths 2, 6, 4, 2, 2, 2, 2 and the name
                // column widest. The structure column shown in the grid is not printed.
                App.doc_orin = "1"; App.rep_cols_w[1] = 2;App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2;
                // Headers are copied from the grid columns, so the printout uses whichever
                // language ApplyLanguage set.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDept.Header?.ToString() ?? ""; App.rep_cols[4] = colBasic.Header?.ToString() ?? "";
                App.rep_cols[5] = colAllowances.Header?.ToString() ?? ""; App.rep_cols[6] = colTotal.Header?.ToString() ?? "";
                App.rep_cols[7] = colStatus.Header?.ToString() ?? "";
                // Every array is sized one larger than the row count. Only indexes 0 to Count-1
                // are filled, and the extra slot stays null.
                int dc = _filteredRows.Count + 1;
                App.data1 = new string[dc]; App.data2 = new string[dc]; App.data3 = new string[dc]; App.data4 = new string[dc]; App.data5 = new string[dc];
                App.data6 = new string[dc]; App.data7 = new string[dc]; App.data8 = new string[dc]; App.data9 = new string[dc]; App.data10 = new string[dc];
                App.data11 = new string[dc]; App.data12 = new string[dc]; App.data13 = new string[dc]; App.data14 = new string[dc]; App.data15 = new string[dc];
                App.data16 = new string[dc]; App.data17 = new string[dc]; App.data18 = new string[dc]; App.data19 = new string[dc]; App.data20 = new string[dc];
                App.data21 = new string[dc]; App.data22 = new string[dc]; App.data23 = new string[dc]; App.data24 = new string[dc]; App.data25 = new string[dc]; App.data26 = new string[dc];
                App.datasignature1 = new string[dc]; App.datasignature2 = new string[dc]; App.datasignature3 = new string[dc]; App.datasignature4 = new string[dc]; App.datasignature5 = new string[dc];
                App.datasignature6 = new string[dc]; App.datasignature7 = new string[dc]; App.datasignature8 = new string[dc]; App.datasignature9 = new string[dc]; App.datasignature10 = new string[dc];
                App.datasignature11 = new string[dc]; App.datasignature12 = new string[dc]; App.datasignature13 = new string[dc]; App.datasignature14 = new string[dc];
                App.datalast1 = new string[dc]; App.datalast2 = new string[dc]; App.datalast3 = new string[dc]; App.datalast4 = new string[dc]; App.datalast5 = new string[dc];
                App.datalast6 = new string[dc]; App.datalast7 = new string[dc]; App.datalast8 = new string[dc]; App.datalast9 = new string[dc]; App.datalast10 = new string[dc];
                App.datalast11 = new string[dc]; App.datalast12 = new string[dc]; App.datalast13 = new string[dc]; App.datalast14 = new string[dc];
                App.data_back_color = new System.Drawing.Color[dc]; App.data_Fore_color = new System.Drawing.Color[dc];
                // Only data1 through data7 receive values. The other arrays are left allocated but
                // empty.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    App.data1[i] = _filteredRows[i].emp_code; App.data2[i] = _filteredRows[i].emp_name;
                    // Money values print with N2 (two decimals), unlike the N0 used in the stat
                    // cards.
                    App.data3[i] = _filteredRows[i].dept_name; App.data4[i] = _filteredRows[i].basic_salary.ToString("N2");
                    App.data5[i] = _filteredRows[i].total_allowances.ToString("N2"); App.data6[i] = _filteredRows[i].total_salary.ToString("N2");
                    App.data7[i] = _filteredRows[i].status_display;
                }
                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Each paging handler changes only _currentPage and relies on ApplyFilters to clamp it and
        /// re-bind the grid.
        /// </summary>
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }
        /// <summary>
        /// Reads the page size from the selected item's text content. Text that does not parse
        /// leaves the size unchanged, and a valid change returns to page 1.
        /// </summary>
        private void CmbPageSize_Changed(object s, SelectionChangedEventArgs e)
        { if ((cmbPageSize.SelectedItem as ComboBoxItem) is ComboBoxItem item && int.TryParse(item.Content?.ToString(), out int v)) { _pageSize = v; _currentPage = 1; ApplyFilters(); } }
        /// <summary>
        /// Every search keystroke returns to page 1 and re-filters the in-memory rows without
        /// querying the database.
        /// </summary>
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void CmbDepartment_Changed(object s, SelectionChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Clearing the text and selection raises the change handlers, and they re-run
        /// ApplyFilters, so no explicit call is needed here.
        /// </summary>
        private void BtnClearFilter_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbDepartment.SelectedIndex = 0; }
        /// <summary>
        /// Resets the filters like the clear button, then reloads the rows from the database.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbDepartment.SelectedIndex = 0; LoadData(); }
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        { var h = new EmployeeSalariesHelpWindow(_language); h.ApplyTheme(_isDarkMode); h.Owner = Window.GetWindow(this); h.ShowDialog(); }
        /// <summary>
        /// Only hides the control, so its state and loaded rows are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        /// <summary>
        /// Closes through the desktop host when there is one. Otherwise it detaches the page from
        /// its parent ContentControl, and in any other case does nothing.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop deskWindow) deskWindow.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A toast failure is swallowed, so the status text and indicator color are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        /// <summary>
        /// Replaces the keyed brushes in this control's own resource dictionary for the chosen
        /// mode. It also sets the main grid and filter card backgrounds directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#1E3A5F"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Re-renders the existing grid rows so they pick up the replaced brushes without
            // reloading data.
            dgMain.Items.Refresh();
        }
        /// <summary>
        /// Builds a new SolidColorBrush from a hex string on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets flow direction, titles, button text, stat labels and grid column headers for the
        /// current language. Printing later reads those headers back, so this must run before
        /// printing.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "رواتب الموظفين"; txtPageSubtitle.Text = "إدارة رواتب وتفاصيل أجور الموظفين";
                lblStatTotal.Text = "الإجمالي"; lblStatActive.Text = "نشط"; lblStatSuspended.Text = "غير نشط";
                lblStatTotalSalary.Text = "إجمالي الرواتب"; lblStatAvgSalary.Text = "متوسط الراتب";
                deptAll.Content = "كل الأقسام"; txtSearch.ToolTip = "بحث بالاسم أو الكود";
                txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtDeleteBtn.Text = "حذف"; txtPrintBtn.Text = "طباعة";
                lblPageSize.Text = "عرض:"; lblGridTitle.Text = "قائمة الرواتب";
                colEmpCode.Header = "كود الموظف"; colEmpName.Header = "اسم الموظف"; colDept.Header = "القسم";
                colStructure.Header = "الهيكل"; colBasic.Header = "الأساسي"; colAllowances.Header = "البدلات";
                colTotal.Header = "إجمالي الراتب"; colStatus.Header = "الحالة";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 إجمالي الراتب = الأساسي + البدلات | Double-click للتعديل | تصدير CSV للبيانات المصفّاة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employee Salaries"; txtPageSubtitle.Text = "Manage employee salary details";
                lblStatTotal.Text = "Total"; lblStatActive.Text = "Active"; lblStatSuspended.Text = "Inactive";
                lblStatTotalSalary.Text = "Total Salaries"; lblStatAvgSalary.Text = "Avg Salary";
                deptAll.Content = "All Departments"; txtSearch.ToolTip = "Search by name or code";
                txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtDeleteBtn.Text = "Delete"; txtPrintBtn.Text = "Print";
                lblPageSize.Text = "Show:"; lblGridTitle.Text = "Salaries List";
                colEmpCode.Header = "Emp Code"; colEmpName.Header = "Employee"; colDept.Header = "Department";
                colStructure.Header = "Structure"; colBasic.Header = "Basic"; colAllowances.Header = "Allowances";
                colTotal.Header = "Total Salary"; colStatus.Header = "Status";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Total = Basic + Allowances | Double-click to edit | CSV export for filtered data";
            }
        }
    }
}
