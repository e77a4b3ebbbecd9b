/*
 * Shows a payroll summary for one pay period, with one row per department, and can narrow it to
 * one subsidiary. The constructor checks report access, sets the language and theme, and fills the
 * company and period pickers. It sets _loaded last, so the pickers' change handlers only start
 * loading after setup is done. Every load request goes through a single-flight loop that runs
 * again if a request arrives during a query. Each pass rebuilds _allRows from a grouped query over
 * the newest payslip per employee, then refreshes the grid and the totals. Print and export read
 * _allRows, so they show the last load that finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.Threading.Tasks;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Helpers;

using Work_Hub.Windows;
namespace Work_Hub.Payroll.Payroll4
{
    public partial class DepartmentPayrollPage : System.Windows.Controls.UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Results of the most recent load. The grid gets a copy of this list, while the totals,
        /// print and export read this list directly.
        /// </summary>
        private List<DeptPayrollRow> _allRows = new();
        /// <summary>
        /// Read once from App.Language. A value of 0 selects Arabic text, right-to-left layout and
        /// Arabic name columns; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays false until the constructor finishes, so selection changes raised while the
        /// pickers are being filled do not start queries.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Passed with _filterSubsidiaryId to SubsidiaryFilter.Where, which builds the extra
        /// condition on the employee alias in the query.
        /// </summary>
        private bool _hasSub;
        /// <summary>
        /// Stays empty until the user picks a company.
        /// </summary>
        private string _filterSubsidiaryId = "";

        public DepartmentPayrollPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If access is refused, the constructor returns here. The page keeps its unset texts,
            // both pickers stay empty and _loaded stays false. Refresh then does nothing, because
            // no period can be selected.
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "payroll", true)) return;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadSubsidiaries();
            LoadPeriods();
            _loaded = true;
        }

        private void LoadSubsidiaries()
        {
            // multi decides whether the company picker is shown. has is kept for building the
            // query filter.
            var (subs, multi, has) = Work_Hub.Services.SubsidiaryFilter.Load(_language);
            _hasSub = has;
            cmbSubsidiary.ItemsSource = subs;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            // Selecting the first entry raises CmbSubsidiary_Changed, which returns at once
            // because _loaded is still false.
            cmbSubsidiary.SelectedIndex = 0;
            Visibility v = multi ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = v; cmbSubsidiary.Visibility = v;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        /// <summary>
        /// A selected value that is not a string becomes an empty id.
        /// </summary>
        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e)
        { if (!_loaded) return; _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? ""; LoadData(); }

        private void LoadPeriods()
        {
            try
            {
                // If the chosen-language name is null, ISNULL falls back to the Arabic name.
                string nameCol = _language == 0 ? "aname" : "ename";
                // Only periods in the three listed statuses appear. Years are newest first, but
                // months run ascending within each year.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nameCol}, aname) AS pname
                    FROM pay_periods
                    WHERE   period_status IN (N'Processed',N'Approved',N'Closed')
                    ORDER BY pay_year DESC, pay_month  ");
                // Content holds the display name, which BtnPrint_Click copies into the period
                // header. Tag holds the code as text, which LoadDataCore parses back to an int.
                foreach (DataRow row in dt.Rows)
                {
                    cmbPeriod.Items.Add(new ComboBoxItem
                    {
                        Content = row["pname"]?.ToString() ?? "",
                        Tag = row["code"].ToString()
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Nothing is selected when the page opens, so the grid stays empty until the user picks a
        /// period.
        /// </summary>
        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e)
        { if (_loaded) LoadData(); }

        /// <summary>
        /// Entry point for the event handlers. It awaits the shared load task and catches what it
        /// throws, so no exception leaves this async void method.
        /// </summary>
        private async void LoadData() { try { await LoadDataAsync(); } catch (Exception) { } }

        /// <summary>
        /// The running load loop, or null before the first load.
        /// </summary>
        private Task _bgRunLoadData;
        /// <summary>
        /// Set when a load is requested while a loop is running. The loop checks it after each
        /// pass.
        /// </summary>
        private bool _bgAgainLoadData;
        private Task LoadDataAsync()
        {
            // While a loop runs, a new request only raises the rerun flag and gets the same task
            // back. For example, if the user changes the period twice during one query, both calls
            // set the flag. After that query the loop runs once more with the current selection,
            // so three requests cost two passes.
            if (_bgRunLoadData != null && !_bgRunLoadData.IsCompleted) { _bgAgainLoadData = true; return _bgRunLoadData; }
            _bgRunLoadData = LoadDataLoop();
            return _bgRunLoadData;
        }

        private async Task LoadDataLoop()
        {
            // The busy cursor covers every pass, reruns included. The finally block restores it
            // even if a pass throws.
            Mouse.OverrideCursor = Cursors.AppStarting;
            try
            {
                do
                {
                    // Cleared before each pass, so only requests that arrive during this pass
                    // cause another one.
                    _bgAgainLoadData = false;
                    await LoadDataCore();
                }
                while (_bgAgainLoadData);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private async Task LoadDataCore()
        {
            try
            {
                // Stays 0 when no period is selected, when the Tag does not parse, or when the
                // code is 0. In those cases the method returns and leaves the grid and _allRows as
                // they were.
                int periodId = 0;
                if (cmbPeriod.SelectedItem is ComboBoxItem pi)
                    int.TryParse(pi.Tag?.ToString(), out periodId);
                if (periodId == 0) return;

                // The GROUP BY repeats the same name expression, so each label becomes exactly one
                // row. Two departments with the same name in the chosen language are merged into
                // one row.
                string deptNameCol = _language == 0 ? "d.aname" : "d.ename";
                string unspecified = _language == 0 ? "غير محدد" : "Unspecified";

                // The subquery numbers the payslips that are not deleted for each employee, period
                // and subsidiary, treating a null subsidiary as empty. Within each group it orders
                // by highest payslip_code, then highest Id, and rn = 1 keeps one slip per
                // employee. Departments are left-joined, so staff without a name fall under the
                // unspecified label. total_deduct adds four columns, penalties included. For
                // example, deductions 100, loan 50, advance 0 and penalty 20 give total_deduct 170
                // and total_penalty 20.
                DataTable dt = await DatabaseHelper.ExecuteQueryBg($@"
                    SELECT ISNULL({deptNameCol}, ISNULL(d.aname, N'{unspecified}')) AS dept_name,
                        COUNT(*) AS emp_count,
                        SUM(ISNULL(ps.basic_salary, 0)) AS total_basic,
                        SUM(ISNULL(ps.total_allowances, 0)) AS total_allow,
                        SUM(ISNULL(ps.overtime_amount, 0)) AS total_overtime,
                        SUM(ISNULL(ps.total_deductions,0)+ISNULL(ps.loan_deduction,0)+ISNULL(ps.advance_deduction,0)
                           +ISNULL(ps.penalty_deduction,0)) AS total_deduct,
                        SUM(ISNULL(ps.penalty_deduction, 0)) AS total_penalty,
                        SUM(ISNULL(ps.net_salary, 0)) AS total_net
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, p.pay_period_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                          FROM payslips p WHERE ISNULL(p.is_deleted, 0) = 0) ps   -- #71: كشف واحد لكل موظف وفترة (الأحدث)
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    LEFT JOIN departments d ON e.dept_id = d.code
                    WHERE ps.rn = 1 AND ps.pay_period_id={periodId}{SubsidiaryFilter.Where(_filterSubsidiaryId, _hasSub, "e")}
                    GROUP BY ISNULL({deptNameCol}, ISNULL(d.aname, N'{unspecified}'))
                    ORDER BY SUM(ISNULL(ps.net_salary, 0)) DESC");

                // Only reached after the query succeeded. If the query threw, the catch below
                // keeps the previous rows and grid.
                dgMain.ItemsSource = null; _allRows.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    // Id is the 1-based position in net-descending order. The DBNull checks turn
                    // null sums into 0. COUNT(*) never returns null, so emp_count needs no such
                    // check.
                    _allRows.Add(new DeptPayrollRow
                    {
                        Id = _allRows.Count + 1,
                        dept_name = row["dept_name"]?.ToString()?.Trim() ?? "",
                        emp_count = Convert.ToInt32(row["emp_count"]),
                        total_basic = row["total_basic"] != DBNull.Value ? Convert.ToDecimal(row["total_basic"]) : 0,
                        total_allow = row["total_allow"] != DBNull.Value ? Convert.ToDecimal(row["total_allow"]) : 0,
                        total_overtime = row["total_overtime"] != DBNull.Value ? Convert.ToDecimal(row["total_overtime"]) : 0,
                        total_deduct = row["total_deduct"] != DBNull.Value ? Convert.ToDecimal(row["total_deduct"]) : 0,
                        total_penalty = row["total_penalty"] != DBNull.Value ? Convert.ToDecimal(row["total_penalty"]) : 0,
                        total_net = row["total_net"] != DBNull.Value ? Convert.ToDecimal(row["total_net"]) : 0
                    });
                }

                // The grid gets a separate list, so clearing _allRows on the next load does not
                // change the rows on screen.
                dgMain.ItemsSource = _allRows.ToList();
                UpdateStats();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} قسم" : $"Loaded {_allRows.Count} departments", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The department count appears twice: in txtTotalCount and in txtStat0. The deductions
        /// total includes penalties. Both money totals use N0, which rounds to whole units, while
        /// the grid and print use N2.
        /// </summary>
        private void UpdateStats()
        {
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat0.Text = _allRows.Count.ToString();
            txtStat1.Text = _allRows.Sum(r => r.emp_count).ToString();
            txtStat2.Text = _allRows.Sum(r => r.total_deduct).ToString("N0");
            txtStat3.Text = _allRows.Sum(r => r.total_net).ToString("N0");
            txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} قسم" : $"{_allRows.Count} departments";
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing an empty list is refused with a status message instead of opening the
                // preview.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The report is passed through static App fields. Each value set here replaces
                // whatever an earlier report left there.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat3.Text}: {txtStat3.Text}";
                string period = (cmbPeriod.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                App.rep_sub_hed2 = _language == 0 ? "الفترة: " + period : "Period: " + period;
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                
                // Widths and heights for columns 1 to 26, and the auxiliary arrays, are reset
                // before the eight used columns are set. Without this, values from an earlier
                // report in these shared arrays would carry over.
                for (int i = 1; i <= 8; i++) { App.rep_cols_w[i] = 0; }
                for (int i = 1; i <= 8; i++) { App.rep_cols_h[i] = 0; }
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                
                App.doc_orin = "1";
                // Relative widths: department 5, net 3, every other column 2.
                App.rep_cols_w[1] = 5; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 2;
                App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 3;

                // Print headers are taken from the grid columns, so they follow the language
                // chosen in ApplyLanguage.
                App.rep_cols[1] = colDept.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpCount.Header?.ToString() ?? "";
                App.rep_cols[3] = colBasic.Header?.ToString() ?? "";
                App.rep_cols[4] = colAllow.Header?.ToString() ?? "";
                App.rep_cols[5] = colOvertime.Header?.ToString() ?? "";
                App.rep_cols[6] = colDeduct.Header?.ToString() ?? "";
                App.rep_cols[7] = colPenalty.Header?.ToString() ?? "";
                App.rep_cols[8] = colNet.Header?.ToString() ?? "";

                // Each array has one slot more than the row count, and the loop below fills only
                // the first Count slots. The unused data, signature and last-row arrays are still
                // reallocated, which clears anything an earlier report left in them.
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

                // Fills one column array per value. Amounts use N2 in the current culture.
                for (int i = 0; i < _allRows.Count; i++)
                {
                    App.data1[i] = _allRows[i].dept_name;
                    App.data2[i] = _allRows[i].emp_count.ToString();
                    App.data3[i] = _allRows[i].total_basic.ToString("N2");
                    App.data4[i] = _allRows[i].total_allow.ToString("N2");
                    App.data5[i] = _allRows[i].total_overtime.ToString("N2");
                    App.data6[i] = _allRows[i].total_deduct.ToString("N2");
                    App.data7[i] = _allRows[i].total_penalty.ToString("N2");
                    App.data8[i] = _allRows[i].total_net.ToString("N2");
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview is closed.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Exporting an empty list is refused with the same message as printing.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                var sb = new StringBuilder();
                // The header row is English whatever the language setting.
                sb.AppendLine("Department,Employees,Basic,Allowances,Overtime,Deductions,Penalty,Net");
                // The department name is quoted, so a comma in it stays in one field. Amounts are
                // written without the N2 grouping used in print.
                foreach (var r in _allRows)
                    sb.AppendLine($"\"{r.dept_name}\",{r.emp_count},{r.total_basic},{r.total_allow},{r.total_overtime},{r.total_deduct},{r.total_penalty},{r.total_net}");
                // The file goes to the Desktop and is named by today's date. File.WriteAllText
                // overwrites, so a second export on the same day replaces the first.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"DeptPayroll_{DateTime.Now:yyyyMMdd}.csv");
                // Encoding.UTF8 writes a byte-order mark before the text.
                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + path : "✅ Exported: " + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Reloads the current period and company through the same single-flight path.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window is modal, owned by the host window, and uses the same language and
            // theme.
            var helpWindow = new DepartmentPayrollHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// Only hides the control. The rows and pickers stay as they are, so showing it again shows
        /// the same data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;

        /// <summary>
        /// If the host window is the desktop window, that window closes the page. Otherwise, if the
        /// control sits directly in a ContentControl, its content is cleared. If neither applies,
        /// nothing happens.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            var hostWindow = Window.GetWindow(this);
            if (hostWindow is desktop desktopHost) desktopHost.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failed toast is ignored, so the status bar below still updates.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator turns green for success and red for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Stores the mode, which later help and preview windows use. It replaces the named brushes
        /// in this control's own resource dictionary, so elements that look them up get the new
        /// colors. cardFilter and mainGrid are set directly, and Items.Refresh regenerates the grid
        /// rows.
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
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#065F46");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Makes a new brush on each call. ColorConverter throws on text it cannot parse as a
        /// color.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Column headers set here are reused as print headers, and lblStat texts go into the print
        /// subtitle. The constructor calls this before any data can be loaded or printed.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "رواتب الأقسام";
                txtPageSubtitle.Text = "تقرير الرواتب مُجمّع حسب القسم";
                lblPeriod.Text = "📅 الفترة:";
                txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblStat0.Text = "عدد الأقسام"; lblStat1.Text = "الموظفين"; lblStat2.Text = "إجمالي الخصومات"; lblStat3.Text = "إجمالي الصافي";
                lblGridTitle.Text = "توزيع الرواتب على الأقسام";
                colDept.Header = "القسم"; colEmpCount.Header = "الموظفين"; colBasic.Header = "الأساسي";
                colAllow.Header = "البدلات"; colOvertime.Header = "الإضافي"; colDeduct.Header = "الخصومات";
                colPenalty.Header = "العقوبات"; colNet.Header = "الصافي";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 تقرير مُجمّع حسب القسم — مرتّب بالصافي تنازلياً";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Department Payroll";
                txtPageSubtitle.Text = "Payroll report grouped by department";
                lblPeriod.Text = "📅 Period:";
                txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblStat0.Text = "Departments"; lblStat1.Text = "Employees"; lblStat2.Text = "Total Deductions"; lblStat3.Text = "Total Net";
                lblGridTitle.Text = "Salary Distribution by Department";
                colDept.Header = "Department"; colEmpCount.Header = "Employees"; colBasic.Header = "Basic";
                colAllow.Header = "Allow"; colOvertime.Header = "OT"; colDeduct.Header = "Deductions";
                colPenalty.Header = "Penalty"; colNet.Header = "Net";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Report grouped by department — Sorted by net descending";
            }
        }
    }
}
