/*
 * Shows one employee's payslip history period by period, with totals, printing and CSV export. The
 * constructor checks report access, applies language and theme, then fills the employee picker and
 * the period combo from the database. Only after that is _loaded set, so selection events start
 * calling LoadData. Choosing an employee, and optionally a period, rebuilds _allRows from payslips
 * joined to pay_periods. That list is the one source for the grid, the stat tiles, printing and
 * export. Printing fills static App report fields and arrays and then opens the preview window, so
 * those statics must be set before the window is created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using MediaColor = System.Windows.Media.Color;
using MediaColorConverter = System.Windows.Media.ColorConverter;

namespace Work_Hub.Payroll.Payroll4
{
    /// <summary>
    /// رواتب الموظف - سجل كل الرواتب لموظف محدد عبر كل الشهور
    /// </summary>
    public partial class EmployeePayrollPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic text, right-to-left flow and the Arabic name columns; any
        /// other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Guards the selection handlers. It is set only as the constructor's last step, so the
        /// combo and picker can be filled without firing queries. It also stays false when access
        /// is refused.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Rows from the last successful load. The grid, stats, print and export all read this
        /// list, so they always describe the same data.
        /// </summary>
        private List<EmployeePayrollRow> _allRows = new();
        private string _selectedEmpName = "";
        /// <summary>
        /// The emp_code taken from the picker. When it is empty no employee is chosen, and LoadData
        /// returns without querying.
        /// </summary>
        private string _empFilter = "";

        public EmployeePayrollPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When report access is refused the constructor stops here. Language, theme and lists
            // are not applied, and _loaded stays false, so selection changes do not load data.
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "payroll", true)) return;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadEmployees();
            LoadPeriods();
            _loaded = true;
        }

        // ===== Employee Picker =====
        private void LoadEmployees()
        {
            // Any database error is swallowed, which leaves the picker empty or only partly
            // filled, with no status message.
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                // Picks the name column by language. The query's ISNULL falls back to the Arabic
                // name when the English one is null, and only active employees are listed.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string sql = $"SELECT emp_code, ISNULL({nameCol}, full_name_ar) AS ename FROM employees WHERE   is_active=1 ORDER BY {nameCol}";
                DataTable dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow row in dt.Rows)
                {
                    string code = row["emp_code"]?.ToString() ?? "";
                    // The display text is "code - name" and the code is kept as the item key. For
                    // example, code E12 shows as "E12 - " followed by the name.
                    searchEmployee.AddItem($"{code} - {row["ename"]}", code);
                }
            }
            catch { }
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // An empty code resets the box to the placeholder text. The stored name is reused
            // later for report titles and the export file name.
            _empFilter = e.Code ?? "";
            _selectedEmpName = e.Name ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_empFilter) ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —") : e.Name;
            popupEmployee.IsOpen = false;
            // Reloads only once construction has finished.
            if (_loaded) LoadData();
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        // ===== Period Filter =====
        private void LoadPeriods()
        {
            // Errors are swallowed here too, so the combo keeps only the items it already had.
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // Periods are listed newest first. Each item's Tag holds the period code that
                // LoadData matches against payslips.pay_period_id.
                string sql = $"SELECT code, ISNULL({nameCol}, aname) AS pname FROM pay_periods ORDER BY pay_year DESC, pay_month DESC";
                DataTable dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow row in dt.Rows)
                {
                    cmbPeriod.Items.Add(new ComboBoxItem { Content = row["pname"]?.ToString() ?? "", Tag = row["code"].ToString() });
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns an empty string when nothing is selected or the selected item has no Tag, and
        /// LoadData then applies no period filter.
        /// </summary>
        private string GetSelectedPeriodCode() =>
            (cmbPeriod.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

        private string GetSelectedPeriodName() =>
            (cmbPeriod.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";

        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e) { if (_loaded) LoadData(); }

        // ===== Data Loading =====
        private void LoadData()
        {
            try
            {
                string empCode = _empFilter;
                // With no employee chosen this returns early, so the grid and stats keep whatever
                // they showed before.
                if (string.IsNullOrEmpty(empCode)) return;

                string nameCol = _language == 0 ? "pp.aname" : "pp.ename";

                string periodCode = GetSelectedPeriodCode();
                string periodFilter = "";
                if (!string.IsNullOrEmpty(periodCode))
                    periodFilter = $"AND ps.pay_period_id = N'{periodCode.Replace("'", "''")}'";

                // The inner ROW_NUMBER groups non-deleted payslips by employee, period and
                // subsidiary, with a null subsidiary grouped as an empty string. It orders each
                // group by payslip_code and then Id, both descending, so rn = 1 keeps only the
                // latest payslip per group. One period can still give two rows when the employee
                // has payslips under two subsidiaries. The inner join drops payslips whose period
                // code is not in pay_periods. all_ded adds total, loan, advance and penalty
                // deductions, so 100 + 50 + 0 + 20 gives 170, and the penalty also appears in its
                // own column.
                string sql = $@"
                    SELECT ps.Id, ISNULL({nameCol}, '') AS period_name,
                        ISNULL(ps.basic_salary, 0) AS basic_salary,
                        ISNULL(ps.total_allowances, 0) AS total_allowances,
                        ISNULL(ps.overtime_amount, 0) AS overtime_amount,
                        ISNULL(ps.penalty_deduction, 0) AS penalty_deduction,
                        (ISNULL(ps.total_deductions,0)+ISNULL(ps.loan_deduction,0)+ISNULL(ps.advance_deduction,0)
                        +ISNULL(ps.penalty_deduction,0)) AS all_ded,
                        ISNULL(ps.net_salary, 0) AS net_salary
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, p.pay_period_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                          FROM payslips p WHERE ISNULL(p.is_deleted, 0) = 0) ps   -- #71: كشف واحد لكل موظف وفترة (الأحدث)
                    INNER JOIN pay_periods pp ON pp.code = ps.pay_period_id
                    WHERE ps.rn = 1 AND ps.emp_id=N'{empCode.Replace("'", "''")}' {periodFilter}
                    ORDER BY pp.pay_year DESC, pp.pay_month DESC";
                DataTable dt = DatabaseHelper.ExecuteQuery(sql);

                // The grid is detached before the list is cleared and is given a fresh copy at the
                // end.
                dgMain.ItemsSource = null;
                _allRows.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    // The row's total_deductions takes the combined all_ded value, not the raw
                    // total_deductions column.
                    _allRows.Add(new EmployeePayrollRow
                    {
                        Id = Convert.ToInt32(row["Id"]),
                        period_name = (row["period_name"]?.ToString() ?? "").Trim(),
                        basic_salary = row["basic_salary"] != DBNull.Value ? Convert.ToDecimal(row["basic_salary"]) : 0,
                        total_allowances = row["total_allowances"] != DBNull.Value ? Convert.ToDecimal(row["total_allowances"]) : 0,
                        overtime_amount = row["overtime_amount"] != DBNull.Value ? Convert.ToDecimal(row["overtime_amount"]) : 0,
                        total_deductions = row["all_ded"] != DBNull.Value ? Convert.ToDecimal(row["all_ded"]) : 0,
                        penalty_deduction = row["penalty_deduction"] != DBNull.Value ? Convert.ToDecimal(row["penalty_deduction"]) : 0,
                        net_salary = row["net_salary"] != DBNull.Value ? Convert.ToDecimal(row["net_salary"]) : 0
                    });
                }
                // ToList hands the grid a separate list, so later changes to _allRows do not show
                // until ItemsSource is set again.
                dgMain.ItemsSource = _allRows.ToList();
                UpdateStats();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} فترة" : $"Loaded {_allRows.Count} periods", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Every figure is derived from _allRows. N0 rounds to whole numbers in the current
        /// culture, so a basic total of 1234.6 shows as "1,235" under en-US.
        /// </summary>
        private void UpdateStats()
        {
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat0.Text = _allRows.Count.ToString();
            txtStat1.Text = _allRows.Sum(r => r.basic_salary).ToString("N0");
            txtStat2.Text = _allRows.Sum(r => r.total_deductions).ToString("N0");
            txtStat3.Text = _allRows.Sum(r => r.net_salary).ToString("N0");
            txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} فترة" : $"{_allRows.Count} periods";
        }

        // ===== Print =====
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing needs at least one loaded row.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The titles are built from on-screen text, so the printed report follows the
                // current language.
                App.rep_hed1 = txtPageTitle.Text + " - " + _selectedEmpName;
                // Gives a line such as "Periods: 3 | Total Basic: 15,000 | Total Deductions: 900 |
                // Total Net: 14,100".
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text}";
                string periodName = GetSelectedPeriodName();
                App.rep_sub_hed2 = _language == 0 ? "الفترة: " + periodName : "Period: " + periodName;
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // The App report settings are shared statics. These loops reset widths, heights
                // and text left over from any earlier report before this report's values are
                // written.
                for (int i = 1; i <= 7; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 7; i++) App.rep_cols_h[i] = 0;
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                App.doc_orin = "1";
                // Widths for the seven printed columns, 20 units in all, matching the seven
                // headers below.
                App.rep_cols_w[1] = 4; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 2;
                App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 3;

                // Headers are copied from the grid columns, which ApplyLanguage has already
                // translated.
                App.rep_cols[1] = colPeriod.Header?.ToString() ?? "";
                App.rep_cols[2] = colBasic.Header?.ToString() ?? "";
                App.rep_cols[3] = colAllow.Header?.ToString() ?? "";
                App.rep_cols[4] = colOvertime.Header?.ToString() ?? "";
                App.rep_cols[5] = colDeduct.Header?.ToString() ?? "";
                App.rep_cols[6] = colPenalty.Header?.ToString() ?? "";
                App.rep_cols[7] = colNet.Header?.ToString() ?? "";

                // Every array gets one slot more than the row count. Only the first Count slots of
                // data1 to data7 are filled, and the rest stay null.
                int n = _allRows.Count + 1;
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
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];

                for (int i = 0; i < _allRows.Count; i++)
                {
                    App.data1[i] = _allRows[i].period_name;
                    // Amounts print with two decimals, while the on-screen stats use none.
                    App.data2[i] = _allRows[i].basic_salary.ToString("N2");
                    App.data3[i] = _allRows[i].total_allowances.ToString("N2");
                    App.data4[i] = _allRows[i].overtime_amount.ToString("N2");
                    App.data5[i] = _allRows[i].total_deductions.ToString("N2");
                    App.data6[i] = _allRows[i].penalty_deduction.ToString("N2");
                    App.data7[i] = _allRows[i].net_salary.ToString("N2");
                }
                App.ReportName = txtPageTitle.Text + " - " + _selectedEmpName;
                // ShowDialog blocks until the preview closes, and it reads the App fields set
                // above.
                var printWindow = new PrintPreviewWindow("Store_code", App.ReportName);
                printWindow.ApplyTheme(_isDarkMode);
                printWindow.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ===== Export =====
        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Export, like print, needs loaded rows.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                var sb = new System.Text.StringBuilder();
                // The header is always English. Period names are wrapped in quotes, and numbers
                // are written with the current culture's default formatting.
                sb.AppendLine("Period,Basic,Allowances,Overtime,Deductions,Penalty,Net");
                foreach (var r in _allRows)
                    sb.AppendLine($"\"{r.period_name}\",{r.basic_salary},{r.total_allowances},{r.overtime_amount},{r.total_deductions},{r.penalty_deduction},{r.net_salary}");
                // Keeps the part of the name before the first '-'. A name in "E12 - ..." form
                // gives E12. An empty name gives an empty segment, not "Emp", because Split
                // returns one empty string.
                string empName = _selectedEmpName.Split('-').FirstOrDefault()?.Trim() ?? "Emp";
                // The file goes on the desktop with today's date. Exporting the same employee
                // twice on one day overwrites the earlier file.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"EmployeePayroll_{empName}_{DateTime.Now:yyyyMMdd}.csv");
                // Encoding.UTF8 writes a byte-order mark, which lets spreadsheet tools detect
                // Arabic text.
                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + path : "✅ Exported: " + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ===== Refresh =====
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the page's language and theme. It is owned by the host window
            // so it stays above it while modal.
            var helpWindow = new Work_Hub.Windows.EmployeePayrollHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// Only hides the page, so its loaded rows and selections are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page asks that window to close it. Otherwise it detaches
            // itself from a ContentControl parent, and with neither it does nothing.
            if (Window.GetWindow(this) is desktop dw) dw.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // إشعار منبثق ديناميكي (أنيق، ولا يقود like MessageBox). الشريط السفلي يبقى كمؤشر دائم.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            // The bottom bar text is updated even when the toast call fails.
            txtStatus.Text = msg;
            // Green marks success and red marks failure.
            statusIndicator.Fill = new SolidColorBrush((MediaColor)MediaColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ===== Theme =====
        public void ApplyTheme(bool isDarkMode)
        {
            // Both branches replace the brushes stored under the same resource keys, so the dark
            // and light palettes must cover the same set of keys.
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
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#1E3A5F");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Regenerates the grid's rows so they are drawn again with the new brushes.
            dgMain.Items.Refresh();
            // Passes the mode on so the employee search popup matches the page.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Builds a new brush from a "#RRGGBB" string on each call. A malformed string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((MediaColor)MediaColorConverter.ConvertFromString(hex));

        // ===== Language =====
        private void ApplyLanguage()
        {
            // The placeholder is written only when no employee is chosen, so a selected name
            // survives a language change.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "رواتب الموظف"; txtPageSubtitle.Text = "سجل رواتب موظف محدد عبر كل الفترات";
                lblEmployee2.Text = "👤 الموظف:";
                if (string.IsNullOrEmpty(_empFilter)) txtEmployee.Text = "— اختر الموظف —";
                lblPeriod.Text = "📅 الفترة:"; periodAll.Content = "كل الفترات";
                txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblStat0.Text = "عدد الفترات"; lblStat1.Text = "إجمالي الأساسي";
                lblStat2.Text = "إجمالي الخصومات"; lblStat3.Text = "إجمالي الصافي";
                lblGridTitle.Text = "سجل الرواتب";
                colPeriod.Header = "الفترة"; colBasic.Header = "الأساسي"; colAllow.Header = "البدلات";
                colOvertime.Header = "الإضافي"; colDeduct.Header = "الخصومات"; colPenalty.Header = "العقوبات"; colNet.Header = "الصافي";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 اختر الموظف والفترة (اختياري) لعرض سجل الرواتب";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employee Payroll"; txtPageSubtitle.Text = "Employee salary history across all periods";
                lblEmployee2.Text = "👤 Employee:";
                if (string.IsNullOrEmpty(_empFilter)) txtEmployee.Text = "— Select employee —";
                lblPeriod.Text = "📅 Period:"; periodAll.Content = "All Periods";
                txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblStat0.Text = "Periods"; lblStat1.Text = "Total Basic";
                lblStat2.Text = "Total Deductions"; lblStat3.Text = "Total Net";
                lblGridTitle.Text = "Salary History";
                colPeriod.Header = "Period"; colBasic.Header = "Basic"; colAllow.Header = "Allow";
                colOvertime.Header = "OT"; colDeduct.Header = "Deductions"; colPenalty.Header = "Penalty"; colNet.Header = "Net";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 Select employee and period (optional) to view salary history";
            }
        }
    }
}
