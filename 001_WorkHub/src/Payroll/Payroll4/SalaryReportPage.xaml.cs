/*
 * A payroll salary report page that lists one payslip per employee for a chosen pay period,
 * optionally narrowed to one company, and can print or export that list. The constructor checks
 * report access, then fills the company and period boxes. Selecting the first period starts the
 * first load. Every load goes through a coalescing loop that runs the query, rebuilds the shared
 * _allRows list, and refreshes the grid and totals. The print and CSV export handlers read only
 * _allRows, so they reflect the most recent completed load.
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

namespace Work_Hub.Payroll.Payroll4
{
    public partial class SalaryReportPage : UserControl, Interfaces.IThemeable
    {
        private int _language;
        /// <summary>
        /// _hasSub records whether the payslip data has a company column, which decides whether the
        /// query adds the company select, join and filter. The company combo's own visibility uses
        /// a separate flag from the same call.
        /// </summary>
        private bool _isDarkMode; private bool _hasSub;
        /// <summary>
        /// Holds the rows of the last completed load. It is cleared and refilled on each load, and
        /// the print, export and totals code all read from it.
        /// </summary>
        private List<SalaryReportRow> _allRows = new();
        /// <summary>
        /// An empty string means no company filter. It is passed as-is to SubsidiaryFilter.Where.
        /// </summary>
        private string _filterSubsidiaryId = "";
        /// <summary>
        /// The load currently in progress, if any. _bgAgainLoadData is set when another load is
        /// requested while it runs.
        /// </summary>
        private System.Threading.Tasks.Task? _bgRunLoadData;
        private bool _bgAgainLoadData;

        public SalaryReportPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If access is refused, the constructor stops here, so the page keeps its designer
            // text and never loads periods or data.
            if (!Services.PermissionGate.RequireReportAccess(this, "payroll", true)) return;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Companies are loaded before periods because choosing the first period triggers the
            // first data load, which reads _hasSub.
            LoadSubsidiaries();
            LoadPeriods();
        }

        private void LoadSubsidiaries()
        {
            // hasSub controls whether the company filter is shown, while hasSubColumn controls
            // whether the SQL includes company columns.
            var (subs, hasSub, hasSubColumn) = Services.SubsidiaryFilter.Load(_language);
            _hasSub = hasSubColumn;
            cmbSubsidiary.ItemsSource = subs;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            // Setting index 0 raises CmbSubsidiary_Changed. Because the constructor is still
            // running, IsLoaded is false and that handler returns without loading.
            cmbSubsidiary.SelectedIndex = 0;
            var v = hasSub ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = v;
            cmbSubsidiary.Visibility = v;
            if (colSubsidiary != null) colSubsidiary.Visibility = v;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }
        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e)
        {
            // Skips the load that would otherwise fire while the page is still being built.
            // _filterSubsidiaryId keeps its empty default until the user picks a company.
            if (!IsLoaded) return;
            _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? "";
            LoadData();
        }

        private void LoadPeriods()
        {
            try
            {
                // Language 0 selects the aname column and the right-to-left texts, and any other
                // value selects ename. ISNULL falls back to aname when ename is null.
                string fld = _language == 0 ? "aname" : "ename";
                // Only periods with one of the three listed statuses are offered, newest year and
                // month first, so index 0 is the latest period.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({fld}, aname) AS pname
                    FROM pay_periods
                    WHERE   period_status IN (N'Processed',N'Approved',N'Closed')
                    ORDER BY pay_year DESC, pay_month DESC");
                foreach (DataRow row in dt.Rows)
                {
                    cmbPeriod.Items.Add(new ComboBoxItem
                    {
                        Content = row["pname"]?.ToString() ?? "",
                        Tag = row["code"].ToString()
                    });
                }
                // Unlike the company box, this change handler has no IsLoaded guard, so selecting
                // index 0 here starts the first load from inside the constructor.
                if (cmbPeriod.Items.Count > 0) cmbPeriod.SelectedIndex = 0;
            }
            catch { }
        }

        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e) { LoadData(); }

        /// <summary>
        /// An async void entry point for event handlers. Any exception escaping the load is
        /// swallowed here.
        /// </summary>
        private async void LoadData()
        {
            try { await LoadDataAsync(); } catch (Exception) { }
        }

        private System.Threading.Tasks.Task LoadDataAsync()
        {
            // If a load is already running, the request only raises the flag and shares the
            // running task. For example, three filter changes during one load cause exactly one
            // extra pass, not three.
            if (_bgRunLoadData != null && !_bgRunLoadData.IsCompleted) { _bgAgainLoadData = true; return _bgRunLoadData; }
            return _bgRunLoadData = LoadDataLoop();
        }
        private async System.Threading.Tasks.Task LoadDataLoop()
        {
            // The busy cursor covers all passes of the loop. It is cleared in finally even if a
            // pass throws.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;
            // The flag is reset before each pass, so a request arriving during that pass triggers
            // one more pass with the latest selections.
            try { do { _bgAgainLoadData = false; await LoadDataCore(); } while (_bgAgainLoadData); }
            finally { System.Windows.Input.Mouse.OverrideCursor = null; }
        }
        private async System.Threading.Tasks.Task LoadDataCore()
        {
            try
            {
                int periodId = 0;
                // A missing selection or a non-numeric tag leaves periodId at 0, and the method
                // then returns without touching the grid.
                if (cmbPeriod.SelectedItem is ComboBoxItem pi)
                    int.TryParse(pi.Tag?.ToString(), out periodId);
                if (periodId == 0) return;

                string nameField = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string sName = _language == 0 ? "aname" : "ename";
                string subSelCols = Services.SubsidiaryFilter.Select(_hasSub, sName);
                string subJoin = Services.SubsidiaryFilter.Join(_hasSub);
                string subWhere = Services.SubsidiaryFilter.Where(_filterSubsidiaryId, _hasSub, "e");

                // The inner ROW_NUMBER keeps, for each employee, period and company (a null
                // company counts as an empty string), only the non-deleted payslip with the
                // highest payslip_code and then the highest Id. all_ded adds total, loan, advance
                // and penalty deductions, so the penalty amount is also counted inside it.
                DataTable payslips = await DatabaseHelper.ExecuteQueryBg($@"
                    SELECT ps.Id, e.emp_code,
                        ISNULL({nameField}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(ps.basic_salary, 0) AS basic_salary,
                        ISNULL(ps.total_allowances, 0) AS total_allowances,
                        ISNULL(ps.total_earnings, 0) AS total_earnings,
                        ISNULL(ps.overtime_amount, 0) AS overtime_amount,
                        ISNULL(ps.bonus_amount, 0) AS bonus_amount,
                        ISNULL(ps.penalty_deduction, 0) AS penalty_deduction,
                        (ISNULL(ps.total_deductions,0)+ISNULL(ps.loan_deduction,0)+ISNULL(ps.advance_deduction,0)
                        +ISNULL(ps.penalty_deduction,0)) AS all_ded,
                        ISNULL(ps.net_salary, 0) AS net_salary {subSelCols}
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, p.pay_period_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                          FROM payslips p WHERE ISNULL(p.is_deleted, 0) = 0) ps   -- #71: كشف واحد لكل موظف وفترة (الأحدث)
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    {subJoin}
                    WHERE ps.rn = 1 AND ps.pay_period_id={periodId}{subWhere}
                    ORDER BY e.emp_code");

                // The code after the await runs on the UI thread, so the grid and _allRows can be
                // changed here directly.
                dgMain.ItemsSource = null;
                _allRows.Clear();

                foreach (DataRow row in payslips.Rows)
                {
                    decimal basic = row["basic_salary"] != DBNull.Value ? Convert.ToDecimal(row["basic_salary"]) : 0;
                    decimal allow = row["total_allowances"] != DBNull.Value ? Convert.ToDecimal(row["total_allowances"]) : 0;
                    decimal bonus = row["bonus_amount"] != DBNull.Value ? Convert.ToDecimal(row["bonus_amount"]) : 0;
                    decimal overtime = row["overtime_amount"] != DBNull.Value ? Convert.ToDecimal(row["overtime_amount"]) : 0;
                    decimal te = row["total_earnings"] != DBNull.Value ? Convert.ToDecimal(row["total_earnings"]) : 0;
                    // total_earnings is used when positive. Otherwise gross is rebuilt from its
                    // parts. For example, te 0, basic 3000, allowances 500, bonus 200 and overtime
                    // 100 gives 3800. Bonus is part of this fallback even though it has no column
                    // of its own.
                    decimal gross = te > 0 ? te : basic + allow + bonus + overtime;

                    _allRows.Add(new SalaryReportRow
                    {
                        Id = Convert.ToInt32(row["Id"]),
                        emp_code = row["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = row["emp_name"]?.ToString()?.Trim() ?? "",
                        basic_salary = basic,
                        total_allowances = allow,
                        overtime_amount = overtime,
                        gross_salary = gross,
                        total_deductions = row["all_ded"] != DBNull.Value ? Convert.ToDecimal(row["all_ded"]) : 0,
                        penalty_deduction = row["penalty_deduction"] != DBNull.Value ? Convert.ToDecimal(row["penalty_deduction"]) : 0,
                        net_salary = row["net_salary"] != DBNull.Value ? Convert.ToDecimal(row["net_salary"]) : 0,
                        subsidiary_id = row.Table.Columns.Contains("subsidiary_id") ? row["subsidiary_id"]?.ToString() ?? "" : "",
                        subsidiary_name = row.Table.Columns.Contains("subsidiary_name") ? row["subsidiary_name"]?.ToString() ?? "" : ""
                    });
                }

                // The grid is given a copy, so clearing _allRows on the next load does not change
                // the list it is currently showing.
                dgMain.ItemsSource = _allRows.ToList();
                UpdateStats();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateStats()
        {
            txtStat0.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            // The totals are rounded to whole numbers (N0) for the summary cards, while print uses
            // two decimals (N2).
            txtStat1.Text = _allRows.Sum(r => r.basic_salary).ToString("N0");
            txtStat2.Text = _allRows.Sum(r => r.total_deductions).ToString("N0");
            txtStat3.Text = _allRows.Sum(r => r.net_salary).ToString("N0");
            txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} موظف" : $"{_allRows.Count} employees";
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows, print stops before any shared App report state is changed.
                if (_allRows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // The report is passed to PrintPreviewWindow through static App fields. Every
                // field used here is reset or overwritten first, so values left by another report
                // do not carry over.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text}";
                string period = (cmbPeriod.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                App.rep_sub_hed2 = _language == 0 ? $"الفترة: {period}" : $"Period: {period}";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // These fill loops clear the width, header and layout entries across their full
                // ranges before this report's nine columns are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                App.doc_orin = "1";
                // Width entries 1 to 9 line up with the nine column headers below and with data1
                // to data9.
                App.rep_cols_w[1] = 1.75; App.rep_cols_w[2] = 5;
                App.rep_cols_w[3] = 1.75; App.rep_cols_w[4] = 1.75;
                App.rep_cols_w[5] = 1.75; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;

                // The headers are taken from the grid columns, so the printed headings follow the
                // language set in ApplyLanguage. The company column is not printed.
                App.rep_cols[1] = col1.Header?.ToString() ?? "";
                App.rep_cols[2] = col2.Header?.ToString() ?? "";
                App.rep_cols[3] = col3.Header?.ToString() ?? "";
                App.rep_cols[4] = col4.Header?.ToString() ?? "";
                App.rep_cols[5] = colOvertime.Header?.ToString() ?? "";
                App.rep_cols[6] = col5.Header?.ToString() ?? "";
                App.rep_cols[7] = col6.Header?.ToString() ?? "";
                App.rep_cols[8] = colPenalty.Header?.ToString() ?? "";
                App.rep_cols[9] = col7.Header?.ToString() ?? "";

                // Each data array gets one slot more than the row count. Only the first
                // _allRows.Count slots are filled, and arrays 10 to 26 and the signature and
                // last-row arrays are left with null entries.
                int count = _allRows.Count + 1;
                App.data1 = new string[count]; App.data2 = new string[count]; App.data3 = new string[count];
                App.data4 = new string[count]; App.data5 = new string[count]; App.data6 = new string[count];
                App.data7 = new string[count]; App.data8 = new string[count]; App.data9 = new string[count];
                App.data10 = new string[count]; App.data11 = new string[count]; App.data12 = new string[count];
                App.data13 = new string[count]; App.data14 = new string[count]; App.data15 = new string[count];
                App.data16 = new string[count]; App.data17 = new string[count]; App.data18 = new string[count];
                App.data19 = new string[count]; App.data20 = new string[count]; App.data21 = new string[count];
                App.data22 = new string[count]; App.data23 = new string[count]; App.data24 = new string[count];
                App.data25 = new string[count]; App.data26 = new string[count];
                App.datasignature1 = new string[count]; App.datasignature2 = new string[count];
                App.datasignature3 = new string[count]; App.datasignature4 = new string[count];
                App.datasignature5 = new string[count]; App.datasignature6 = new string[count];
                App.datasignature7 = new string[count]; App.datasignature8 = new string[count];
                App.datasignature9 = new string[count]; App.datasignature10 = new string[count];
                App.datasignature11 = new string[count]; App.datasignature12 = new string[count];
                App.datasignature13 = new string[count]; App.datasignature14 = new string[count];
                App.datalast1 = new string[count]; App.datalast2 = new string[count];
                App.datalast3 = new string[count]; App.datalast4 = new string[count];
                App.datalast5 = new string[count]; App.datalast6 = new string[count];
                App.datalast7 = new string[count]; App.datalast8 = new string[count];
                App.datalast9 = new string[count]; App.datalast10 = new string[count];
                App.datalast11 = new string[count]; App.datalast12 = new string[count];
                App.datalast13 = new string[count]; App.datalast14 = new string[count];
                App.data_back_color = new System.Drawing.Color[count]; App.data_Fore_color = new System.Drawing.Color[count];

                for (int i = 0; i < _allRows.Count; i++)
                {
                    App.data1[i] = _allRows[i].emp_code;
                    App.data2[i] = _allRows[i].emp_name;
                    App.data3[i] = _allRows[i].basic_salary.ToString("N2");
                    App.data4[i] = _allRows[i].total_allowances.ToString("N2");
                    App.data5[i] = _allRows[i].overtime_amount.ToString("N2");
                    App.data6[i] = _allRows[i].gross_salary.ToString("N2");
                    App.data7[i] = _allRows[i].total_deductions.ToString("N2");
                    App.data8[i] = _allRows[i].penalty_deduction.ToString("N2");
                    App.data9[i] = _allRows[i].net_salary.ToString("N2");
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes, so the App fields stay unchanged
                // while it reads them.
                var pw = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pw.ApplyTheme(_isDarkMode);
                pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_allRows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }
                var sb = new System.Text.StringBuilder();
                // Column order matches the print layout. The name is the only quoted field, and
                // the numbers use the current culture's default decimal format.
                sb.AppendLine("Code,Employee,Basic,Allowances,Overtime,Gross,Deductions,Penalty,Net");
                foreach (var r in _allRows)
                    sb.AppendLine($"{r.emp_code},\"{r.emp_name}\",{r.basic_salary},{r.total_allowances},{r.overtime_amount},{r.gross_salary},{r.total_deductions},{r.penalty_deduction},{r.net_salary}");

                // The file name contains only the date, so a second export on the same day
                // overwrites the first through File.WriteAllText.
                string path = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    $"SalaryReport_{DateTime.Now:yyyyMMdd}.csv");
                // Write failures, such as a missing desktop folder, are caught below and shown in
                // the status bar.
                System.IO.File.WriteAllText(path, sb.ToString(), System.Text.Encoding.UTF8);
                UpdateStatus(_language == 0 ? $"✅ تم التصدير: {path}" : $"✅ Exported: {path}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new Work_Hub.Windows.SalaryReportHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        /// <summary>
        /// Minimize only hides the control. It stays in place with its loaded data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop host window, closing is left to that window. Otherwise the page
            // removes itself from a ContentControl parent, and in any other host nothing happens.
            if (Window.GetWindow(this) is desktop dw) { dw.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored, so the status text and the indicator colour are always
        /// updated whether ok is true or false.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        /// <summary>
        /// Swaps the brushes in the page's resource dictionary that the markup can look up by key.
        /// The filter card's background is set directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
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
                Resources["GridHeaderBrush"] = TB("#1E3A5F"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshes the grid so its existing rows are drawn again after the brushes are
            // replaced.
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex string on every call. An invalid string would make
        /// ConvertFromString throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Language 0 switches the whole page to right-to-left along with the texts.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير الرواتب";
                txtPageSubtitle.Text = "تقرير تفصيلي بالرواتب — الخصومات تشمل: خصومات + قروض + سلف + عقوبات + غياب";
                lblFilter.Text = "📅 الفترة:"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblStat0.Text = "عدد الموظفين"; lblStat1.Text = "إجمالي الأساسي"; lblStat2.Text = "إجمالي الخصومات"; lblStat3.Text = "صافي الرواتب";
                lblGridTitle.Text = "تقرير الرواتب التفصيلي";
                // The company column may be absent from the markup, hence the null check. These
                // headers are what BtnPrint_Click copies into the printed report.
                col1.Header = "كود"; col2.Header = "الموظف"; if (colSubsidiary != null) colSubsidiary.Header = "الشركة"; col3.Header = "الأساسي"; col4.Header = "البدلات"; colOvertime.Header = "الإضافي"; col5.Header = "الإجمالي"; col6.Header = "الخصومات"; colPenalty.Header = "العقوبات"; col7.Header = "الصافي";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 تقرير تفصيلي للرواتب لفترة محددة — الخصومات تشمل: خصومات + قروض + سلف + عقوبات + غياب";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Salary Report";
                txtPageSubtitle.Text = "Detailed salary report — Deductions include: deductions + loans + advances + penalties + absences";
                lblFilter.Text = "📅 Period:"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblStat0.Text = "Employees"; lblStat1.Text = "Total Basic"; lblStat2.Text = "Total Deductions"; lblStat3.Text = "Net Salaries";
                lblGridTitle.Text = "Detailed Salary Report";
                // Same layout as the language-0 branch, with English headers. Any language value
                // other than 0 lands here.
                col1.Header = "Code"; col2.Header = "Employee"; if (colSubsidiary != null) colSubsidiary.Header = "Company"; col3.Header = "Basic"; col4.Header = "Allowances"; colOvertime.Header = "OT"; col5.Header = "Gross"; col6.Header = "Deductions"; colPenalty.Header = "Penalty"; col7.Header = "Net";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Detailed salary report — Deductions include: deductions + loans + advances + penalties + absences";
            }
        }
    }
}
