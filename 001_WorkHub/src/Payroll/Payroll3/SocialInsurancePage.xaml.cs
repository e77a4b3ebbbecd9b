/*
 * Shows, prints and exports the social insurance contributions for one pay period. The constructor
 * checks payroll access, applies language and theme, then fills the period combo box. Choosing a
 * period runs LoadData, which reads payslips joined to each employee's active insurance record,
 * computes the employee and company shares in C#, and stores them in _allRows. The grid, the
 * summary cards and the print and export handlers all read that list, so they reflect the last
 * successful load. Printing fills static report fields on App before opening PrintPreviewWindow.
 */
using Stimulsoft.Report.Components.DragDrop;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll3
{
    /// <summary>
    /// One grid line per payslip: the basic salary, the two percentages used, and the amounts
    /// derived from them in LoadData.
    /// </summary>
    public class SocialInsuranceRow
    {
        public int Id { get; set; }
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public decimal basic_salary { get; set; }
        public decimal emp_share_pct { get; set; }
        public decimal comp_share_pct { get; set; }
        /// <summary>
        /// Equal to basic_salary * emp_share_pct / 100, stored unrounded; only the display and
        /// print formatting round it.
        /// </summary>
        public decimal emp_share { get; set; }
        public decimal comp_share { get; set; }
        /// <summary>
        /// Always emp_share + comp_share, so the total rate is the sum of both percentages.
        /// </summary>
        public decimal total_insurance { get; set; }
    }

    public partial class SocialInsurancePage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic (right-to-left) everywhere in this page; any other value selects
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode, _loaded;
        /// <summary>
        /// Filled only by LoadData and reused as the same instance on every reload, which is why
        /// the grid source is reset before reassignment.
        /// </summary>
        private List<SocialInsuranceRow> _allRows = new List<SocialInsuranceRow>();
        /// <summary>
        /// Created only when App.dbConns is non-empty; if construction throws it stays null.
        /// </summary>
        private SyncService _syncService;

        public SocialInsurancePage()
        {
            InitializeComponent();
            // Language and theme are read once here, so a later change in App is not picked up
            // unless ApplyTheme is called again.
            _language = App.Language; _loaded = true; _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor stops here, so language, theme and periods
            // are never applied or loaded.
            if (!PermissionGate.RequireAccess(this, "payroll", true)) return;
            Loaded += (_, __) => PermissionGate.ApplyToButtons(this, "payroll");
            // Any error from creating the sync service is swallowed so the page still opens.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadPeriods();
        }

        private void LoadPeriods()
        {
            try
            {
                // Period names fall back to aname in SQL when the English column is null.
                string nc = _language == 0 ? "aname" : "ename";
                // Only processed, approved or closed periods are listed, newest year and month
                // first; each item's Tag carries the period code that LoadData parses as an
                // integer.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nc}, aname) AS pname
                    FROM pay_periods
                    WHERE  period_status IN (N'Processed',N'Approved',N'Closed')
                    ORDER BY pay_year DESC, pay_month DESC").Rows)
                    cmbPeriod.Items.Add(new ComboBoxItem { Content = r["pname"]?.ToString() ?? "", Tag = r["code"].ToString() });
                // Selecting the first, most recent period raises SelectionChanged, the event
                // CmbPeriod_Changed reloads on, so data appears without user action. With no
                // periods nothing is selected and the grid stays empty.
                if (cmbPeriod.Items.Count > 0) cmbPeriod.SelectedIndex = 0;
            }
            catch { }
        }

        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e) => LoadData();

        private void LoadData()
        {
            try
            {
                int periodId = 0;
                // A missing selection, a non-numeric Tag or a code of 0 all leave periodId at 0,
                // and the method returns without touching the grid, so earlier rows stay visible.
                if (cmbPeriod.SelectedItem is ComboBoxItem ci) int.TryParse(ci.Tag?.ToString(), out periodId);
                if (periodId == 0) return;
                string nameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";

                // The inner join to social_insurance keeps only employees with an active insurance
                // record; an employee with more than one active record gets one row per record.
                // Missing percentages default to 5 and 12 here.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ps.Id, e.emp_code,
                        ISNULL({nameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(ps.basic_salary, 0) AS basic_salary,
                        ISNULL(si.employee_share_pct, 5) AS emp_pct,
                        ISNULL(si.company_share_pct, 12) AS comp_pct
                    FROM payslips ps
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    INNER JOIN social_insurance si ON si.emp_id = e.emp_code
                        AND si.is_active=1
                    WHERE   ps.pay_period_id={periodId}
                    ORDER BY e.emp_code");

                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    // The same defaults are repeated in C# so a DBNull still yields numbers.
                    // Example: basic 10000 at 5% and 12% gives an employee share of 500, a company
                    // share of 1200 and a total of 1700.
                    decimal basic = r["basic_salary"] != DBNull.Value ? Convert.ToDecimal(r["basic_salary"]) : 0;
                    decimal empPct = r["emp_pct"] != DBNull.Value ? Convert.ToDecimal(r["emp_pct"]) : 5;
                    decimal compPct = r["comp_pct"] != DBNull.Value ? Convert.ToDecimal(r["comp_pct"]) : 12;
                    decimal empShare = basic * empPct / 100;
                    decimal compShare = basic * compPct / 100;

                    _allRows.Add(new SocialInsuranceRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        emp_code = r["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = r["emp_name"]?.ToString()?.Trim() ?? "",
                        basic_salary = basic,
                        emp_share_pct = empPct,
                        comp_share_pct = compPct,
                        emp_share = empShare,
                        comp_share = compShare,
                        total_insurance = empShare + compShare,
                    });
                }

                // Clearing ItemsSource first forces the DataGrid to rebind, because the same List
                // instance is reassigned and a List raises no change notifications.
                dgMain.ItemsSource = null;
                dgMain.ItemsSource = _allRows;
                UpdateStats();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateStats()
        {
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat0.Text = _allRows.Count.ToString();
            // Totals use N0 and so are rounded to whole numbers for display, while grid rows keep
            // full precision.
            txtStat1.Text = _allRows.Sum(r => r.emp_share).ToString("N0");
            txtStat2.Text = _allRows.Sum(r => r.comp_share).ToString("N0");
            txtStat3.Text = _allRows.Sum(r => r.total_insurance).ToString("N0");
            txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} سجل" : $"{_allRows.Count} records";
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows loaded nothing is written to the App report fields.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The sub-header is built from the current label and card texts, so it follows the
                // language chosen in ApplyLanguage and the totals from the last UpdateStats.
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Report column settings in App are static and shared, so every slot this report
                // might read is reset first to clear values left by another page's report.
                for (int i = 1; i <= 5; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 5; i++) App.rep_cols_h[i] = 0;
                for (int i = 6; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "2";
                // Five columns are defined, with the name column given twice the width weight of
                // the others; headers are copied from the grid so they match the current language.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2;
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colEmpShare.Header?.ToString() ?? "";
                App.rep_cols[4] = colCompShare.Header?.ToString() ?? "";
                App.rep_cols[5] = colTotal.Header?.ToString() ?? "";
                // Every data, signature and last-row array is allocated one slot longer than the
                // row count; the loop below fills only the first Count entries of data1 to data5.
                int total = _allRows.Count + 1;
                App.data1 = new string[total]; App.data2 = new string[total]; App.data3 = new string[total];
                App.data4 = new string[total]; App.data5 = new string[total]; App.data6 = new string[total];
                App.data7 = new string[total]; App.data8 = new string[total]; App.data9 = new string[total];
                App.data10 = new string[total]; App.data11 = new string[total]; App.data12 = new string[total];
                App.data13 = new string[total]; App.data14 = new string[total]; App.data15 = new string[total];
                App.data16 = new string[total]; App.data17 = new string[total]; App.data18 = new string[total];
                App.data19 = new string[total]; App.data20 = new string[total]; App.data21 = new string[total];
                App.data22 = new string[total]; App.data23 = new string[total]; App.data24 = new string[total];
                App.data25 = new string[total]; App.data26 = new string[total];
                App.datasignature1 = new string[total]; App.datasignature2 = new string[total]; App.datasignature3 = new string[total];
                App.datasignature4 = new string[total]; App.datasignature5 = new string[total]; App.datasignature6 = new string[total];
                App.datasignature7 = new string[total]; App.datasignature8 = new string[total]; App.datasignature9 = new string[total];
                App.datasignature10 = new string[total]; App.datasignature11 = new string[total]; App.datasignature12 = new string[total];
                App.datasignature13 = new string[total]; App.datasignature14 = new string[total];
                App.datalast1 = new string[total]; App.datalast2 = new string[total]; App.datalast3 = new string[total];
                App.datalast4 = new string[total]; App.datalast5 = new string[total]; App.datalast6 = new string[total];
                App.datalast7 = new string[total]; App.datalast8 = new string[total]; App.datalast9 = new string[total];
                App.datalast10 = new string[total]; App.datalast11 = new string[total]; App.datalast12 = new string[total];
                App.datalast13 = new string[total]; App.datalast14 = new string[total];
                App.data_back_color = new System.Drawing.Color[total];
                App.data_Fore_color = new System.Drawing.Color[total];
                for (int i = 0; i < _allRows.Count; i++)
                {
                    App.data1[i] = _allRows[i].emp_code; App.data2[i] = _allRows[i].emp_name;
                    App.data3[i] = _allRows[i].emp_share.ToString("N2");
                    App.data4[i] = _allRows[i].comp_share.ToString("N2");
                    App.data5[i] = _allRows[i].total_insurance.ToString("N2");
                }
                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview is closed.
                var p = new PrintPreviewWindow("Store_code", txtPageTitle.Text); p.ApplyTheme(_isDarkMode); p.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Values are written with no quoting or escaping, and decimals use the current
                // culture's default format rather than the N2 used in print.
                var csv = new System.Text.StringBuilder();
                csv.AppendLine("Code,Employee,Basic Salary,Employee Share,Company Share,Total");
                foreach (var r in _allRows)
                    csv.AppendLine($"{r.emp_code},{r.emp_name},{r.basic_salary},{r.emp_share},{r.comp_share},{r.total_insurance}");
                // The file name carries only the date, so a second export on the same day replaces
                // the earlier file on the Desktop.
                string fn = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"SocialInsurance_{DateTime.Now:yyyyMMdd}.csv");
                System.IO.File.WriteAllText(fn, csv.ToString(), System.Text.Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + fn : "✅ Exported: " + fn, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        private void BtnHelp_Click(object s, RoutedEventArgs e) { var h = new Windows.SocialInsuranceHelpWindow(_language); h.ApplyTheme(_isDarkMode); h.Owner = Window.GetWindow(this); h.ShowDialog(); }
        /// <summary>
        /// Only hides the page; its state and _allRows are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the main desktop window the window closes the page itself; otherwise the page
            // detaches itself from a ContentControl parent, and in any other host nothing happens.
            if (Window.GetWindow(this) is desktop dw) dw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the status bar text and indicator below are still
            // updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator colour depends only on ok: one colour for success, another for
            // failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces brushes in the page's own resource dictionary, so controls that look them up
        /// dynamically change at once; the grid and filter card are set directly and refreshed.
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
                Resources["GridHeaderBrush"] = TB("#701A75"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Items.Refresh regenerates the rows so row and text brushes from the new resources
            // are applied.
            dgMain.Items.Refresh();
        }
        /// <summary>
        /// Builds a new brush on every call from a hex colour string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // The column headers and stat labels set here are also read by BtnPrint_Click for
            // report headings, so this must run before printing, as the constructor ensures.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "التأمينات الاجتماعية"; txtPageSubtitle.Text = "تقرير التأمينات الاجتماعية — حصة الموظف + حصة الشركة";
                lblPeriod.Text = "📅 الفترة:"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblStat0.Text = "عدد الموظفين"; lblStat1.Text = "حصة الموظفين"; lblStat2.Text = "حصة الشركة"; lblStat3.Text = "إجمالي التأمينات";
                lblGridTitle.Text = "تفاصيل التأمينات";
                colCode.Header = "كود"; colName.Header = "الموظف"; colBasic.Header = "الأساسي";
                colEmpShare.Header = "حصة الموظف"; colCompShare.Header = "حصة الشركة"; colTotal.Header = "الإجمالي";
                // The hint restates the 5% and 12% defaults that LoadData applies when a record
                // has no rates.
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 النسب حسب سجل التأمينات لكل موظف | الافتراضي: موظف 5% + شركة 12% = 17% (للقطريين فقط)";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Social Insurance"; txtPageSubtitle.Text = "Social insurance report — Employee + Company shares";
                lblPeriod.Text = "📅 Period:"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblStat0.Text = "Employees"; lblStat1.Text = "Employee Share"; lblStat2.Text = "Company Share"; lblStat3.Text = "Total Insurance";
                lblGridTitle.Text = "Insurance Details";
                colCode.Header = "Code"; colName.Header = "Employee"; colBasic.Header = "Basic";
                colEmpShare.Header = "Employee Share"; colCompShare.Header = "Company Share"; colTotal.Header = "Total";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Rates per employee insurance record | Default: Employee 5% + Company 12% = 17% (Qatari nationals only)";
            }
        }
    }
}
