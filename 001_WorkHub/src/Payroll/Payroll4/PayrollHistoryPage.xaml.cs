/*
 * Shows a paged, filterable history of payslips, keeping the latest payslip for each employee, pay
 * period and subsidiary, with totals, printing and CSV export. The constructor checks report
 * access, applies language and theme, fills the employee and period filters, then loads every row
 * into _allRows once. Filtering and paging happen only in memory: ApplyFilters derives
 * _filteredRows and the visible page from _allRows, and UpdateStats sums the filtered set.
 * Printing copies the filtered rows into shared App report fields before opening a preview window,
 * and export writes them to a CSV file. The _loaded flag stops selection events raised during
 * setup from refiltering early.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Data;
using System.Data;

namespace Work_Hub.Payroll.Payroll4
{
    public partial class PayrollHistoryPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic labels and Arabic name columns throughout the page; any
        /// other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Set only at the very end of a constructor that passed the access check, so it stays
        /// false when access is denied; the filter handlers test it to ignore selection events
        /// fired while controls are being filled.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Holds every row from the last LoadData; ApplyFilters rebuilds _filteredRows from it, so
        /// paging and filtering never query the database again.
        /// </summary>
        private List<PayrollHistoryRow> _allRows     = new();
        private List<PayrollHistoryRow> _filteredRows = new();
        /// <summary>
        /// Pages are numbered from 1; _totalPages is recomputed by each ApplyFilters call and never
        /// drops below 1, even with no rows.
        /// </summary>
        private int _currentPage = 1, _pageSize = 25, _totalPages = 1;
        /// <summary>
        /// Holds the emp_code picked in the search popup; an empty string means no employee filter.
        /// </summary>
        private string _empFilter = "";

        public PayrollHistoryPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor returns here, so no language, theme, filters
            // or data are applied and _loaded stays false.
            if (!PermissionGate.RequireReportAccess(this, "payroll", true)) return; // رواتب - سجل الرواتب
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            // The filters are filled before the data because LoadData ends in ApplyFilters, which
            // reads the period combo's current selection.
            LoadFilters(); LoadData();
            _loaded = true;
        }

        /// <summary>
        /// The two try blocks are independent, so a failing employee query still lets the period
        /// list load; errors in either are dropped without a status message.
        /// </summary>
        private void LoadFilters()
        {
            try
            {
                searchEmployee.Language = _language; searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                // The first entry carries an empty code, which ApplyFilters treats as no employee
                // filter.
                searchEmployee.AddItem(_language == 0 ? "كل الموظفين" : "All Employees", "");
                string ne = _language == 0 ? "full_name_ar" : "full_name_en";
                // The display name falls back to the Arabic name when the chosen-language column
                // is null, and only active employees are listed, so inactive employees' history
                // rows appear only under the all-employees choice.
                var emp = DatabaseHelper.ExecuteQuery($"SELECT emp_code, ISNULL({ne}, full_name_ar) AS ename FROM employees where   is_active=1 ORDER BY {ne}");
                // Each item shows "code - name" and carries the bare code as its value; for
                // example, code E01 is listed as "E01 - name" and filters on "E01".
                foreach (DataRow r in emp.Rows) { string c=r["emp_code"]?.ToString()??""; searchEmployee.AddItem($"{c} - {r["ename"]}", c); }
            }
            catch { }

            try
            {
                string np = _language == 0 ? "aname" : "ename";
                // Only periods whose status is not Open are listed, newest year and month first;
                // the period code goes into Tag, and ApplyFilters compares it as text with each
                // row's pay_period_id.
                var pp = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({np}, aname) AS pname FROM pay_periods  where period_status<>'{"Open"}' ORDER BY pay_year DESC, pay_month DESC");
                // Items are appended after whatever the combo already holds, so an existing first
                // item remains index 0 for BtnRefresh_Click.
                foreach (DataRow r in pp.Rows) cmbPeriod.Items.Add(new ComboBoxItem { Content = r["pname"]?.ToString() ?? "", Tag = r["code"].ToString() });
            }
            catch { }
        }

        /// <summary>
        /// Runs one query, maps each result row to a PayrollHistoryRow in _allRows, then refilters
        /// and recounts; any exception is shown in the status bar instead of being thrown.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Alias-qualified columns are chosen by language, so the query's name columns and
                // its final ORDER BY follow the UI language.
                string ne = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string np = _language == 0 ? "pp.aname"       : "pp.ename";

                // The inner query numbers each employee's non-deleted payslips per period and
                // subsidiary, with a null subsidiary grouped as an empty string, newest
                // payslip_code then Id first; keeping rn = 1 leaves one payslip per group. The
                // INNER JOIN drops payslips without a matching employee, while the LEFT JOIN keeps
                // payslips without a period, giving an empty period name and year and month 0.
                // all_ded adds total, loan, advance and penalty deductions.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ps.Id, ps.pay_period_id, ps.emp_id, e.Id AS emp_int_id, e.emp_code,
                        ISNULL({ne}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL({np}, '') AS period_name,
                        ISNULL(pp.pay_year, 0) AS pay_year,
                        ISNULL(pp.pay_month, 0) AS pay_month,
                        ISNULL(ps.basic_salary, 0) AS basic_salary,
                        ISNULL(ps.total_allowances, 0) AS total_allowances,
                        ISNULL(ps.total_earnings, 0) AS total_earnings,
                        ISNULL(ps.overtime_amount, 0) AS overtime_amount,
                        ISNULL(ps.bonus_amount, 0) AS bonus_amount,
                        ISNULL(ps.penalty_deduction, 0) AS penalty_deduction,
                        ISNULL(ps.absence_deduction, 0) AS absence_deduction,
                        (ISNULL(ps.total_deductions,0)+ISNULL(ps.loan_deduction,0)+ISNULL(ps.advance_deduction,0)
                        +ISNULL(ps.penalty_deduction,0)) AS all_ded,
                        ISNULL(ps.net_salary, 0) AS net_salary
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, p.pay_period_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                          FROM payslips p WHERE ISNULL(p.is_deleted, 0) = 0) ps   -- #71: كشف واحد لكل موظف وفترة (الأحدث)
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    LEFT JOIN pay_periods pp ON ps.pay_period_id = pp.code
                    WHERE ps.rn = 1
                    ORDER BY pp.pay_year DESC, pp.pay_month DESC, {ne}");

                // Cleared before refilling so that a refresh replaces the rows rather than
                // appending to them.
                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    // Each value defaults to 0 when the column holds DBNull, in addition to the
                    // ISNULL guards in the query.
                    decimal basic = r["basic_salary"] != DBNull.Value ? Convert.ToDecimal(r["basic_salary"]) : 0;
                    decimal allow = r["total_allowances"] != DBNull.Value ? Convert.ToDecimal(r["total_allowances"]) : 0;
                    decimal bonus = r["bonus_amount"] != DBNull.Value ? Convert.ToDecimal(r["bonus_amount"]) : 0;
                    // Bonus is read only to build the fallback gross below: a stored
                    // total_earnings above zero is used as is, otherwise the parts are summed; for
                    // example, 0 stored with basic 3000, allowances 500, bonus 200 and overtime
                    // 100 gives 3800.
                    decimal ot    = r["overtime_amount"] != DBNull.Value ? Convert.ToDecimal(r["overtime_amount"]) : 0;
                    // إجمالي المخصصات = الأساسي + البدلات + المكافآت + الإضافي
                    decimal gross = r["total_earnings"] != DBNull.Value && Convert.ToDecimal(r["total_earnings"]) > 0
                                   ? Convert.ToDecimal(r["total_earnings"])
                                   : basic + allow + bonus + ot;
                    int py = r["pay_year"]  != DBNull.Value ? Convert.ToInt32(r["pay_year"])  : 0;
                    int pm = r["pay_month"] != DBNull.Value ? Convert.ToInt32(r["pay_month"]) : 0;
                    // Formats as two-digit month, slash, year; for example, month 3 of year Y
                    // shows "03/Y". A row without a period, where year or month is 0, shows a
                    // dash.
                    string payMonthDisplay = py > 0 && pm > 0 ? $"{pm:D2}/{py}" : "—";
                    // Text fields are trimmed; bonus is not kept on the row and reaches the grid,
                    // print and export only through gross_salary.
                    _allRows.Add(new PayrollHistoryRow
                    {
                        Id               = Convert.ToInt32(r["Id"]),
                        pay_period_id    = r["pay_period_id"] != DBNull.Value ? Convert.ToInt32(r["pay_period_id"]) : 0,
                        emp_int_id       = Convert.ToInt32(r["emp_int_id"]),
                        emp_id           = r["emp_id"]?.ToString()?.Trim() ?? "",
                        emp_code         = r["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name         = r["emp_name"]?.ToString()?.Trim() ?? "",
                        period_name      = r["period_name"]?.ToString()?.Trim() ?? "",
                        pay_year         = py,
                        pay_month        = pm,
                        pay_month_display= payMonthDisplay,
                        basic_salary     = basic,
                        total_allowances = allow,
                        overtime_amount  = ot,
                        gross_salary     = gross,
                        all_deductions   = r["all_ded"] != DBNull.Value ? Convert.ToDecimal(r["all_ded"]) : 0,
                        penalty_deduction= r["penalty_deduction"] != DBNull.Value ? Convert.ToDecimal(r["penalty_deduction"]) : 0,
                        absence_deduction= r["absence_deduction"] != DBNull.Value ? Convert.ToDecimal(r["absence_deduction"]) : 0,
                        net_salary       = r["net_salary"] != DBNull.Value ? Convert.ToDecimal(r["net_salary"]) : 0
                    });
                }

                // ApplyFilters must run first because UpdateStats sums _filteredRows, which it
                // rebuilds.
                ApplyFilters(); UpdateStats();
                // The message counts all loaded rows, not the rows left after filtering.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Rebuilds _filteredRows from the employee code and selected period tag, recomputes the
        /// page count, and binds only the current page to the grid.
        /// </summary>
        private void ApplyFilters()
        {
            string empF = _empFilter;
            string perF = "";
            if (cmbPeriod.SelectedItem is ComboBoxItem pItem) perF = pItem.Tag?.ToString() ?? "";

            // An empty value, "0" or "all" each mean no filter on that field.
            bool empAll = string.IsNullOrEmpty(empF) || empF == "0" || empF == "all";
            bool perAll = string.IsNullOrEmpty(perF) || perF == "0" || perF == "all";

            // The period matches when pay_period_id, written as text, equals the combo tag; rows
            // with no period have id 0.
            _filteredRows = _allRows.Where(r =>
                (empAll || r.emp_code        == empF) &&
                (perAll || r.pay_period_id.ToString() == perF)
            ).ToList();

            // For example, 60 rows at 25 per page give ceil(2.4) = 3 pages, and 0 rows still give
            // 1 page.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // Clamps the page when a narrower filter or a larger page size leaves fewer pages than
            // before.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // For example, page 3 of 60 rows skips 50 and takes up to 25, showing the last 10
            // rows.
            dgMain.ItemsSource = _filteredRows.Skip((_currentPage-1)*_pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text   = $"{_currentPage} / {_totalPages}";
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} سجل" : $"{_filteredRows.Count} records";
        }

        /// <summary>
        /// Counts and sums cover the filtered set while txtTotalCount shows all loaded rows; N0
        /// formats the sums with no decimals in the current culture.
        /// </summary>
        private void UpdateStats()
        {
            txtStatRecords.Text    = _filteredRows.Count.ToString();
            txtTotalCount.Text     = _allRows.Count.ToString();
            txtStatGross.Text      = _filteredRows.Sum(r => r.gross_salary).ToString("N0");
            txtStatDeductions.Text = _filteredRows.Sum(r => r.all_deductions).ToString("N0");
            txtStatNetTotal.Text   = _filteredRows.Sum(r => r.net_salary).ToString("N0");
        }

        /// <summary>
        /// Returns to page 1 so the new filter is not shown from a page that may no longer exist.
        /// </summary>
        private void CmbFilter_Changed(object s, SelectionChangedEventArgs e) { if (!_loaded) return; _currentPage=1; ApplyFilters(); UpdateStats(); }

        private void EmployeeFilter_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the employee search popup; the choice comes back through
            // searchEmployee_ItemSelected.
            popupEmployee.IsOpen = true; searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Work_Hub.Controls.SearchItemSelectedEventArgs e)
        {
            // A null code is stored as empty, which means all employees.
            _empFilter = e.Code ?? "";
            txtEmployeeFilter.Text = string.IsNullOrEmpty(_empFilter)
                                     ? (_language == 0 ? "كل الموظفين" : "All Employees") : e.Name;
            popupEmployee.IsOpen = false;
            // The label and popup update even during setup, but filtering waits until _loaded is
            // set.
            if (!_loaded) return;
            _currentPage = 1; ApplyFilters(); UpdateStats();
        }

        private void searchEmployee_SearchClosed(object sender, System.EventArgs e) { popupEmployee.IsOpen = false; }

        /// <summary>
        /// The paging handlers only move _currentPage and re-slice; the filtered set is unchanged,
        /// so UpdateStats is not called.
        /// </summary>
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage=1; ApplyFilters(); }
        private void BtnPrev_Click(object s, RoutedEventArgs e)  { if (_currentPage>1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e)  { if (_currentPage<_totalPages) { _currentPage++; ApplyFilters(); } }
        /// <summary>
        /// Uses the _totalPages computed by the last ApplyFilters call.
        /// </summary>
        private void BtnLast_Click(object s, RoutedEventArgs e)  { _currentPage=_totalPages; ApplyFilters(); }
        private void CmbPageSize_Changed(object s, SelectionChangedEventArgs e)
        {
            // The page size is parsed from the item's text, and non-numeric content leaves the
            // size unchanged; this handler has no _loaded check.
            if (cmbPageSize.SelectedItem is ComboBoxItem item && int.TryParse(item.Content?.ToString(), out int ps)) { _pageSize=ps; _currentPage=1; ApplyFilters(); }
        }
        /// <summary>
        /// Fills the shared App report fields from the filtered rows and the current labels, then
        /// opens a modal print preview that reads them.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With nothing filtered, the user gets a status message and no preview opens.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1     = txtPageTitle.Text;
                // The subheading is built from the stat labels and values already on screen, so it
                // reflects the current filter and language.
                App.rep_sub_hed1 = $"{lblStatRecords.Text}: {txtStatRecords.Text} | {lblStatGross.Text}: {txtStatGross.Text} | {lblStatDeductions.Text}: {txtStatDeductions.Text} | {lblStatNetTotal.Text}: {txtStatNetTotal.Text}";
                string periodText = cmbPeriod.SelectedItem is ComboBoxItem pItem ? pItem.Content?.ToString() ?? "" : "";
                string empText    = txtEmployeeFilter.Text ?? "";
                string periodPart = _language == 0 ? "الفترة: " + periodText : "Period: " + periodText;
                // The employee part is left out when the filter label shows the all-employees text
                // in either language.
                string empPart    = !string.IsNullOrEmpty(empText) && empText != "كل الموظفين" && empText != "All Employees"
                                    ? (_language == 0 ? " | الموظف: " : " | Employee: ") + empText : "";
                App.rep_sub_hed2 = periodPart + empPart;
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Resets the shared layout slots so values left by another report do not carry
                // over; only slots 1 to 9 get widths and headers below.
                for (int i = 1; i <= 9; i++)   { App.rep_cols_w[i] = 0; App.rep_cols_h[i] = 0; }
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++)  { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++)   { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                App.doc_orin = "1";
                // widths[i] pairs with cols[i] and both go to 1-based slots; header text is read
                // from the grid columns, so it follows the current language, and the month and
                // allowance columns are not printed.
                double[] widths = { 2, 1.75, 5, 1.75, 2, 2, 1.75, 1.75, 2 };
                DataGridColumn[] cols = { colPeriod, colEmpCode, colEmpName, colBasic, colOvertime, colGross2, colDeduct, colPenalty, colNet };
                for (int i = 0; i < cols.Length; i++)
                {
                    App.rep_cols_w[i + 1] = widths[i];
                    App.rep_cols[i + 1]   = cols[i].Header?.ToString() ?? "";
                }

                var rows = _filteredRows;
                // Every shared data array is sized to the row count plus one; only data1 to data9
                // are filled below, and the other elements remain null.
                int dn = rows.Count + 1;
                App.data1 = new string[dn]; App.data2 = new string[dn]; App.data3 = new string[dn]; App.data4 = new string[dn];
                App.data5 = new string[dn]; App.data6 = new string[dn]; App.data7 = new string[dn]; App.data8 = new string[dn];
                App.data9 = new string[dn]; App.data10 = new string[dn]; App.data11 = new string[dn]; App.data12 = new string[dn];
                App.data13 = new string[dn]; App.data14 = new string[dn]; App.data15 = new string[dn]; App.data16 = new string[dn];
                App.data17 = new string[dn]; App.data18 = new string[dn]; App.data19 = new string[dn]; App.data20 = new string[dn];
                App.data21 = new string[dn]; App.data22 = new string[dn]; App.data23 = new string[dn]; App.data24 = new string[dn];
                App.data25 = new string[dn]; App.data26 = new string[dn];
                App.datasignature1 = new string[dn]; App.datasignature2 = new string[dn]; App.datasignature3 = new string[dn];
                App.datasignature4 = new string[dn]; App.datasignature5 = new string[dn]; App.datasignature6 = new string[dn];
                App.datasignature7 = new string[dn]; App.datasignature8 = new string[dn]; App.datasignature9 = new string[dn];
                App.datasignature10 = new string[dn]; App.datasignature11 = new string[dn]; App.datasignature12 = new string[dn];
                App.datasignature13 = new string[dn]; App.datasignature14 = new string[dn];
                App.datalast1 = new string[dn]; App.datalast2 = new string[dn]; App.datalast3 = new string[dn];
                App.datalast4 = new string[dn]; App.datalast5 = new string[dn]; App.datalast6 = new string[dn];
                App.datalast7 = new string[dn]; App.datalast8 = new string[dn]; App.datalast9 = new string[dn];
                App.datalast10 = new string[dn]; App.datalast11 = new string[dn]; App.datalast12 = new string[dn];
                App.datalast13 = new string[dn]; App.datalast14 = new string[dn];
                App.data_back_color = new System.Drawing.Color[dn];
                App.data_Fore_color = new System.Drawing.Color[dn];

                // Row i of the filtered list fills element i of each printed column, with amounts
                // formatted to two decimals.
                for (int i = 0; i < rows.Count; i++)
                {
                    App.data1[i] = rows[i].period_name;
                    App.data2[i] = rows[i].emp_code;
                    App.data3[i] = rows[i].emp_name;
                    App.data4[i] = rows[i].basic_salary.ToString("N2");
                    App.data5[i] = rows[i].overtime_amount.ToString("N2");
                    App.data6[i] = rows[i].gross_salary.ToString("N2");
                    App.data7[i] = rows[i].all_deductions.ToString("N2");
                    App.data8[i] = rows[i].penalty_deduction.ToString("N2");
                    App.data9[i] = rows[i].net_salary.ToString("N2");
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview is closed, and the preview reads the App
                // fields set above.
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Writes the filtered rows, not just the visible page, to a CSV file on the desktop and
        /// reports the path in the status bar.
        /// </summary>
        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                var sb = new System.Text.StringBuilder();
                // The header is always English regardless of the UI language, and it includes
                // allowance, absence and pay-month columns that are not printed.
                sb.AppendLine("Period,PayMonth,Code,Employee,Basic,Allowances,Overtime,Gross,Deductions,Penalty,Absence,Net");
                // Text fields are wrapped in quotes while amounts use default decimal formatting
                // in the current culture.
                foreach (var r in _filteredRows)
                    sb.AppendLine($"\"{r.period_name}\",\"{r.pay_month_display}\",{r.emp_code},\"{r.emp_name}\",{r.basic_salary},{r.total_allowances},{r.overtime_amount},{r.gross_salary},{r.all_deductions},{r.penalty_deduction},{r.absence_deduction},{r.net_salary}");
                // The name carries only the date, so a second export on the same day overwrites
                // the earlier file, since File.WriteAllText replaces existing content.
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"PayrollHistory_{DateTime.Now:yyyyMMdd}.csv");
                System.IO.File.WriteAllText(path, sb.ToString(), System.Text.Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + path : "✅ Exported: " + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// Clears the employee filter and selects the first period item, then reloads from the
        /// database; _currentPage is kept and only clamped by ApplyFilters.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e)
        { _empFilter=""; txtEmployeeFilter.Text = _language == 0 ? "كل الموظفين" : "All Employees"; cmbPeriod.SelectedIndex=0; LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window opens modally, owned by the window that hosts this page, with the
            // page's language and theme.
            var help = new Work_Hub.Windows.PayrollHistoryHelpWindow(_language); help.ApplyTheme(_isDarkMode); help.Owner = Window.GetWindow(this); help.ShowDialog();
        }
        /// <summary>
        /// Only hides the page; its rows, filters and page position are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }
        /// <summary>
        /// Closes through the desktop host when there is one, otherwise detaches the page from its
        /// parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        { var d = Window.GetWindow(this) as desktop; if (d != null) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

        // شريط الحالة الموحّد + رسالة موجزة.
        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored so that the status text and indicator colour, green on
            // success and red otherwise, are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the page's brush resources and card backgrounds for the chosen mode, then
        /// refreshes the grid items so rows redraw with the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"] = TB("#312E81");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            cardPager.Background  = isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            dgMain.Items.Refresh();
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Parses a hex colour string into a new SolidColorBrush; every call creates a separate
        /// brush.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new System.Windows.Media.SolidColorBrush(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Arabic switches the page to right-to-left; in both languages the employee filter label
        /// is overwritten only when no employee is selected, so an active selection keeps its name.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection       = FlowDirection.RightToLeft;
                txtPageTitle.Text   = "سجل الرواتب";
                txtPageSubtitle.Text= "سجل تاريخي لجميع مسيرات الرواتب";
                lblEmployee.Text    = "👤 الموظف:";
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "كل الموظفين";
                lblPeriod.Text      = "📅 الفترة:";    periodAll.Content   = "كل الفترات";
                txtPrintBtn.Text    = "طباعة";         txtExportBtn.Text = "تصدير";
                lblPageSize.Text    = "عرض:";
                lblStatRecords.Text = "السجلات";       lblStatGross.Text = "إجمالي المستحقات";
                lblStatDeductions.Text="إجمالي الاستقطاعات"; lblStatNetTotal.Text="صافي الرواتب";
                lblGridTitle.Text   = "سجل الرواتب التاريخي";
                colPeriod.Header="الفترة"; colMonth.Header="شهر الراتب"; colEmpCode.Header="كود"; colEmpName.Header="الموظف";
                colBasic.Header="الأساسي"; colAllow.Header="البدلات"; colOvertime.Header="الإضافي";
                colGross2.Header="الإجمالي"; colDeduct.Header="الاستقطاعات"; colPenalty.Header="العقوبات"; colNet.Header="الصافي";
                txtStatus.Text = "جاهز";
                txtHint.Text        = "💡 سجل تاريخي لكل مسيرات الرواتب — فلتر بالموظف والفترة | 25/50/100 سجل";
            }
            else
            {
                FlowDirection       = FlowDirection.LeftToRight;
                txtPageTitle.Text   = "Payroll History";
                txtPageSubtitle.Text= "Historical record of all payroll runs";
                lblEmployee.Text    = "👤 Employee:";
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "All Employees";
                lblPeriod.Text      = "📅 Period:";    periodAll.Content   = "All Periods";
                txtPrintBtn.Text    = "Print";        txtExportBtn.Text = "Export";
                lblPageSize.Text    = "Show:";
                lblStatRecords.Text = "Records";       lblStatGross.Text = "Total Gross";
                lblStatDeductions.Text="Total Deductions"; lblStatNetTotal.Text="Net Salaries";
                lblGridTitle.Text   = "Payroll History";
                colPeriod.Header="Period"; colMonth.Header="Pay Month"; colEmpCode.Header="Code"; colEmpName.Header="Employee";
                colBasic.Header="Basic";  colAllow.Header="Allow"; colOvertime.Header="OT";
                colGross2.Header="Gross"; colDeduct.Header="Deductions"; colPenalty.Header="Penalty"; colNet.Header="Net";
                txtStatus.Text = "Ready";
                txtHint.Text        = "💡 Historical record of all payroll runs — Filter by employee & period | 25/50/100 records";
            }
        }
    }
}
