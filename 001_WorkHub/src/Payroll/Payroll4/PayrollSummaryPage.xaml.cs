/*
 * Shows a payroll summary for one pay period, with one row per employee built from that employee's
 * latest non-deleted payslip, and lets the user print or export it as CSV. The constructor checks
 * report permission and only then applies language and theme and fills the company and period
 * lists. Choosing a period or company calls LoadData, which queries the database, rebuilds
 * _allRows and refreshes the grid and totals. _allRows is the one shared list that the totals,
 * printing and export all read, so they always reflect the last successful load. Printing hands
 * its data to the preview window through static fields on App rather than through parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Text;
using Work_Hub.Data;
using Work_Hub.Tools;
using Stimulsoft.Base;
using Stimulsoft.Report;
using Work_Hub.Windows;
using Work_Hub.Interfaces;

namespace Work_Hub.Payroll.Payroll4
{
    public partial class PayrollSummaryPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English.
        /// </summary>
        int _language;
        bool _isDarkMode;
        /// <summary>
        /// Rows from the last successful load; the grid is bound to a copy, so changes to this list
        /// do not reach the grid until ItemsSource is reassigned.
        /// </summary>
        List<PayrollSummaryRow> _allRows = new();
        /// <summary>الكشوف مالكة للشركة — فلترة حسب شركة موظفها.</summary>
        private bool _hasSub;
        /// <summary>
        /// Empty until the user picks a company, so the first load is not narrowed by company.
        /// </summary>
        private string _filterSubsidiaryId = "";
        public PayrollSummaryPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // If access is refused, the constructor stops here and the page stays unlocalized and
            // empty, with no periods to choose.
            if (!Services.PermissionGate.RequireReportAccess(this, "payroll", true)) return;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadSubsidiaries();
            LoadPeriods();
        }

        private void LoadSubsidiaries()
        {
            // Besides the list, this returns whether more than one company is present (which
            // controls the filter's visibility) and whether subsidiary data is available (which
            // shapes the SQL in LoadData).
            var (subs, multi, hasSub) = Services.SubsidiaryFilter.Load(_language);
            _hasSub = hasSub;
            cmbSubsidiary.ItemsSource = subs;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            cmbSubsidiary.SelectedIndex = 0;
            Visibility vis = multi ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis;
            cmbSubsidiary.Visibility = vis;
            // The company grid column is shown only when there is a choice of company.
            if (colSubsidiary != null) colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex in LoadSubsidiaries happens during construction, before the
            // control is loaded, so any selection event it raises is ignored here instead of
            // starting a load too early.
            if (!IsLoaded) return;
            // A selected value that is not a string also becomes "", the same as no filter.
            _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? "";
            LoadData();
        }

        void LoadPeriods()
        {
            try
            {
                // With English chosen, a period whose English name is null falls back to its
                // Arabic name.
                string aneName = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({aneName}, aname) AS pname
                    FROM pay_periods
                    
                    ORDER BY pay_year DESC, pay_month DESC");
                // Each item shows the period name and keeps its code in Tag; LoadData later parses
                // that Tag as the numeric period id.
                foreach (DataRow r in dt.Rows) cmbPeriod.Items.Add(new ComboBoxItem { Content = r["pname"]?.ToString() ?? "", Tag = r["code"].ToString() });
                // Periods are sorted newest first, so index 0 is the latest month, and selecting
                // it raises SelectionChanged on the combo.
                if (cmbPeriod.Items.Count > 0) cmbPeriod.SelectedIndex = 0;
            }
            catch { }
        }

        void CmbPeriod_Changed(object s, SelectionChangedEventArgs e) => LoadData();

        void LoadData()
        {
            try
            {
                int periodId = 0;
                // A missing selection or a Tag that is not an integer leaves periodId at 0, and
                // the method then returns without touching the grid.
                if (cmbPeriod.SelectedItem is ComboBoxItem ci) int.TryParse(ci.Tag?.ToString(), out periodId);
                if (periodId == 0) return;

                string nameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string subNm   = _language == 0 ? "aname" : "ename";
                string subSel  = Services.SubsidiaryFilter.Select(_hasSub, subNm);
                string subJoin = Services.SubsidiaryFilter.Join(_hasSub);
                string subWhere = Services.SubsidiaryFilter.Where(_filterSubsidiaryId, _hasSub, "e");

                // The inner query drops deleted payslips first and then numbers the rest within
                // each employee, period and company, with a null company mapped to an empty string
                // so those rows share one group. Sorting by payslip_code and then Id, both
                // descending, makes rn = 1 the newest slip, so an employee with two slips for the
                // period appears once. Deductions are the sum of four columns, with nulls counted
                // as zero: for example 100 + 50 + null + 10 gives 160.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ps.Id, e.emp_code,
                        ISNULL({nameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(ps.basic_salary, 0) AS basic_salary,
                        ISNULL(ps.total_allowances, 0) AS total_allowances,
                        ISNULL(ps.overtime_amount, 0) AS overtime_amount,
                        (ISNULL(ps.total_deductions,0)+ISNULL(ps.loan_deduction,0)+ISNULL(ps.advance_deduction,0)
                        +ISNULL(ps.penalty_deduction,0)) AS all_ded,
                        ISNULL(ps.net_salary, 0) AS net_salary {subSel}
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, p.pay_period_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                          FROM payslips p WHERE ISNULL(p.is_deleted, 0) = 0) ps   -- #71: كشف واحد لكل موظف وفترة (الأحدث)
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    {subJoin}
                    WHERE ps.rn = 1 AND ps.pay_period_id={periodId}{subWhere}
                    ORDER BY e.emp_code");

                // Clears the binding before the rows are rebuilt, so if a conversion below throws,
                // the grid stays empty instead of showing stale data.
                dgMain.ItemsSource = null;
                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    _allRows.Add(new PayrollSummaryRow
                    {
                        Id               = Convert.ToInt32(r["Id"]),
                        emp_code         = r["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name         = r["emp_name"]?.ToString()?.Trim() ?? "",
                        basic_salary     = r["basic_salary"]     != DBNull.Value ? Convert.ToDecimal(r["basic_salary"])     : 0,
                        total_allowances = r["total_allowances"] != DBNull.Value ? Convert.ToDecimal(r["total_allowances"]) : 0,
                        overtime_amount  = r["overtime_amount"]  != DBNull.Value ? Convert.ToDecimal(r["overtime_amount"])  : 0,
                        total_deductions = r["all_ded"]     != DBNull.Value ? Convert.ToDecimal(r["all_ded"])     : 0,
                        net_salary       = r["net_salary"]      != DBNull.Value ? Convert.ToDecimal(r["net_salary"])      : 0,
                        subsidiary_id    = r.Table.Columns.Contains("subsidiary_id") ? r["subsidiary_id"]?.ToString() ?? "" : "",
                        subsidiary_name  = r.Table.Columns.Contains("subsidiary_name") ? r["subsidiary_name"]?.ToString() ?? "" : ""
                    });
                }

                // Binds a copy of the list, not _allRows itself.
                dgMain.ItemsSource = _allRows.ToList();
                UpdateStats();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        void UpdateStats()
        {
            // The total count and the first stat card show the same number.
            txtTotalCount.Text   = _allRows.Count.ToString();
            txtStat0.Text = _allRows.Count.ToString();
            // Gross pay is basic plus allowances plus overtime; for example 3000 + 500 + 200 gives
            // 3700. N0 rounds the totals to whole numbers for display.
            txtStat1.Text = _allRows.Sum(r => r.basic_salary + r.total_allowances + r.overtime_amount).ToString("N0");
            txtStat2.Text = _allRows.Sum(r => r.total_deductions).ToString("N0");
            // Net is summed from the stored net_salary values and is not recomputed from gross
            // minus deductions.
            txtStat3.Text = _allRows.Sum(r => r.net_salary).ToString("N0");
            txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} موظف" : $"{_allRows.Count} employees";
        }
        void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try {
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The report subtitle reuses the on-screen stat labels and values, so it follows
                // the current language and the last load.
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text}";
                string period   = (cmbPeriod.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                App.rep_sub_hed2 = _language == 0 ? "الفترة: " + period : "Period: " + period;
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Resets the static layout arrays shared with the report window, so settings left
                // by another page's print do not carry over.
                for (int i = 1; i <= 5; i++) App.rep_cols_w[i] = 0; for (int i = 1; i <= 5; i++) App.rep_cols_h[i] = 0;
                for (int i = 6; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                // The five printed columns are Code, Employee, Basic, Deductions and Net, with
                // widths 2.5, 7.5, 2.5, 2.5 and 5 (20 in total); allowances and overtime are left
                // out of the print.
                App.doc_orin = "1"; App.rep_cols_w[1] = 2.5; App.rep_cols_w[2] = 7.5; App.rep_cols_w[3] = 2.5; App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 5;
                // Column headers come from the grid headers that ApplyLanguage set, so the printed
                // titles match the UI language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colBasic.Header?.ToString() ?? ""; App.rep_cols[4] = colDeduct.Header?.ToString() ?? "";
                App.rep_cols[5] = colNet.Header?.ToString() ?? "";
                // Every array gets one slot more than the number of rows; only data1 to data5
                // receive values, and the rest stay null.
                int n = _allRows.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n];
                App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n]; App.data10 = new string[n];
                App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n];
                App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n];
                App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n];
                App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                for (int i = 0; i < _allRows.Count; i++)
                {
                    App.data1[i] = _allRows[i].emp_code; App.data2[i] = _allRows[i].emp_name;
                    // Money is printed with two decimals, unlike the whole-number totals on
                    // screen.
                    App.data3[i] = _allRows[i].basic_salary.ToString("N2"); App.data4[i] = _allRows[i].total_deductions.ToString("N2");
                    App.data5[i] = _allRows[i].net_salary.ToString("N2");
                }
                App.ReportName = txtPageTitle.Text;
                var pv = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode);
                // ShowDialog blocks until the preview window closes.
                pv.ShowDialog();
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try { if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The CSV has Code, Employee, Basic, Allowances, Deductions and Net; overtime is
                // not exported.
                var sb = new StringBuilder(); sb.AppendLine("Code,Employee,Basic,Allowances,Deductions,Net");
                // Only the name is wrapped in quotes. The numbers use the current culture's
                // default decimal format.
                foreach (var r in _allRows) sb.AppendLine($"{r.emp_code},\"{r.emp_name}\",{r.basic_salary},{r.total_allowances},{r.total_deductions},{r.net_salary}");
                // The file name carries only the date, so a second export on the same day
                // overwrites the first.
                string p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"PayrollSummary_{DateTime.Now:yyyyMMdd}.csv");
                // Encoding.UTF8 writes a byte-order mark before the text.
                File.WriteAllText(p, sb.ToString(), Encoding.UTF8); UpdateStatus(_language == 0 ? "✅ تم التصدير: " + p : "✅ Exported: " + p, true);
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        void BtnHelp_Click(object s, RoutedEventArgs e) { var hw = new PayrollSummaryHelpWindow(_language); hw.ApplyTheme(_isDarkMode); hw.Owner = Window.GetWindow(this); hw.ShowDialog(); }
        /// <summary>
        /// Collapses the page without unloading it, so its state stays as it was.
        /// </summary>
        void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        void BtnClose_Click(object s, RoutedEventArgs e)
        { var w = Window.GetWindow(this) as desktop;
          if (w != null) w.CloseCurrentPage();
          else if (Parent is ContentControl cc) cc.Content = null; }

        void UpdateStatus(string msg, bool ok)
        {
            // A failure to show the toast is ignored, so the status text and indicator below are
            // still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks failure.
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so that windows opened later from this page, such as the print preview and
            // help, use the same theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Replaces the brushes in the page's own resource dictionary; elements that look
                // these keys up dynamically take the new colors.
                Resources["PageBackgroundBrush"]   = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["GridHeaderBrush"]       = TB("#334155");
                Resources["LabelForegroundBrush"]  = TB("#94A3B8");
                Resources["ValueForegroundBrush"]  = TB("#E2E8F0");
                Resources["GridRowBrush"]          = TB("#1E293B");
                Resources["GridAltRowBrush"]       = TB("#273548");
                Resources["GridTextBrush"]         = TB("#E2E8F0");
                Resources["InputBackgroundBrush"]  = TB("#334155");
                Resources["InputBorderBrush"]      = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"]   = TB("#F1F5F9");
                Resources["CardBackgroundBrush"]   = System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"]       = TB("#0F172A");
                Resources["LabelForegroundBrush"]  = TB("#64748B");
                Resources["ValueForegroundBrush"]  = TB("#1E293B");
                Resources["GridRowBrush"]          = System.Windows.Media.Brushes.White;
                Resources["GridAltRowBrush"]       = TB("#F8FAFC");
                Resources["GridTextBrush"]         = TB("#1E293B");
                Resources["InputBackgroundBrush"]  = TB("#F8FAFC");
                Resources["InputBorderBrush"]      = TB("#CBD5E1");
            }
            // The filter card's background is set here directly instead of through a resource key.
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // Regenerates the grid rows so that row-level styles pick up the new brushes.
            dgMain.Items.Refresh();
        }
        /// <summary>
        /// Creates a new brush from a hex color string each time it is called.
        /// </summary>
        System.Windows.Media.SolidColorBrush TB(string hex) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic mirrors the whole page to right-to-left.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text    = "ملخص المسير";
                txtPageSubtitle.Text = "ملخص إجمالي لمسير الرواتب الشهري";
                lblPeriod.Text       = "📅 الفترة:";
                txtPrintBtn.Text     = "طباعة";
                txtExportBtn.Text    = "تصدير";
                lblStat0.Text = "عدد الموظفين";
                lblStat1.Text = "إجمالي المستحقات";
                lblStat2.Text = "إجمالي الخصومات";
                lblStat3.Text = "صافي الرواتب";
                lblGridTitle.Text = "ملخص المسير";
                // These headers also become the printed column titles in BtnPrint_Click, so
                // renaming a column here changes the report as well.
                colCode.Header         = "كود"; colName.Header    = "الموظف";
                colSubsidiary.Header   = "الشركة";
                colBasic.Header        = "الأساسي";
                colAllow.Header        = "البدلات";
                colDeduct.Header       = "الخصومات";
                colNet.Header          = "الصافي";
                txtStatus.Text = "جاهز";
                txtHint.Text   = "💡 ملخص مسير الرواتب لفترة محددة — أساسي + بدلات - خصومات = صافي | اختر الفترة لعرض الملخص";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text    = "Payroll Summary";
                txtPageSubtitle.Text = "Monthly payroll summary report";
                lblPeriod.Text       = "📅 Period:";
                txtPrintBtn.Text     = "Print";
                txtExportBtn.Text    = "Export";
                lblStat0.Text = "Employees";
                lblStat1.Text = "Total Gross";
                lblStat2.Text = "Total Deductions";
                lblStat3.Text = "Net Salaries";
                lblGridTitle.Text = "Payroll Summary";
                colCode.Header         = "Code"; colName.Header    = "Employee";
                colSubsidiary.Header   = "Company";
                colBasic.Header        = "Basic";
                colAllow.Header        = "Allowances";
                colDeduct.Header       = "Deductions";
                colNet.Header          = "Net";
                txtStatus.Text = "Ready";
                txtHint.Text   = "💡 Monthly payroll summary — Basic + Allowances - Deductions = Net | Select period to view";
            }
        }
    }
}
