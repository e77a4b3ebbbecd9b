/*
 * Builds a payroll report of net salaries grouped by bank for one pay period, optionally narrowed
 * to one subsidiary. The constructor checks report access, applies language and theme, and fills
 * the company and period lists. It sets _loaded only after that, so selection events raised while
 * the lists fill run no query. Changing period or company, or pressing refresh, goes through
 * LoadData, which funnels every request into one background task that reruns if more requests
 * arrived meanwhile. Each load rebuilds _allRows, which the grid, the statistics, printing and CSV
 * export all read; printing copies it into App's shared report arrays before opening the preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Payroll.Payroll4
{
    /// <summary>
    /// One aggregated row per bank name; Id is the 1-based position in query order, largest total
    /// first, and percentage_display is filled afterwards by UpdateStats, not by the query.
    /// </summary>
    public class BankReportRow
    {
        public int Id { get; set; }
        public string bank_name { get; set; } = "";
        public int emp_count { get; set; }
        public decimal total_amount { get; set; }
        public decimal avg_amount { get; set; }
        public string percentage_display { get; set; } = "";
    }

    public partial class BankReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Current result set, cleared and refilled on each load; the grid receives a list copy
        /// that shares these row objects.
        /// </summary>
        private List<BankReportRow> _allRows = new List<BankReportRow>();

        private int _language;
        private bool _isDarkMode;
        private bool _loaded = false;
        /// <summary>
        /// _hasSub comes from SubsidiaryFilter.Load and, with the selected company id, is passed to
        /// SubsidiaryFilter.Where to build the extra SQL condition on the employees alias.
        /// </summary>
        private bool _hasSub; private string _filterSubsidiaryId = "";
        /// <summary>
        /// The running load task; _bgAgainLoadData records that another load was requested while it
        /// ran, so the loop does one more pass instead of starting a parallel query.
        /// </summary>
        private Task _bgRunLoadData;
        private bool _bgAgainLoadData;

        public BankReportPage()
        {
            InitializeComponent();
            // Language 0 is Arabic throughout this page, as the label texts show.
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // صلاحية عرض التقارير لصفحات التقارير
            if (!Services.PermissionGate.RequireReportAccess(this, "payroll", true)) return;
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            LoadSubsidiaries();
            LoadPeriods();
            // Set last because both loaders assign SelectedIndex = 0, which raises the change
            // handlers; with _loaded still false those handlers return, so no query runs during
            // construction.
            _loaded = true;
            // لا نحمّل — نحتاج اختيار الفترة أولاً
        }

        // فلتر الشركات — نفس نمط باقي شاشات الرواتب (بيانات عامة، الفلتر في الاستعلام)
        private void LoadSubsidiaries()
        {
            var (subs, visible, has) = Services.SubsidiaryFilter.Load(_language);
            _hasSub = has;
            cmbSubsidiary.ItemsSource = subs; cmbSubsidiary.DisplayMemberPath = "Name"; cmbSubsidiary.SelectedValuePath = "Id";
            // Raises CmbSubsidiary_Changed, ignored during construction, so _filterSubsidiaryId
            // stays empty until the user picks a company.
            cmbSubsidiary.SelectedIndex = 0;
            var vis = visible ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis; cmbSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e)
        {
            if (!_loaded) return;
            // If SelectedValue is not a string the as cast gives null and the filter id becomes
            // empty.
            _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? "";  // metadata — بدون DB
            LoadData();
        }

        private void LoadPeriods()
        {
            try
            {
                // The chosen name column falls back to the Arabic name through ISNULL when the
                // English one is null.
                string col = _language == 0 ? "aname" : "ename";
                // Only periods in these statuses are listed, newest year and month first, so index
                // 0 is the latest.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({col}, aname) AS pname
                    FROM pay_periods
                    WHERE  period_status IN (N'Processed',N'Approved',N'Closed')
                    ORDER BY pay_year DESC, pay_month DESC");
                foreach (DataRow r in dt.Rows)
                    cmbPeriod.Items.Add(new ComboBoxItem { Content = r["pname"]?.ToString() ?? "", Tag = r["code"].ToString() });
                // Any query failure is swallowed, leaving the list empty or partly filled; with
                // nothing selected LoadDataCore returns at once.
                if (cmbPeriod.Items.Count > 0) cmbPeriod.SelectedIndex = 0;
            }
            catch { }
        }

        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e) { if (_loaded) LoadData(); }

        /// <summary>
        /// Errors escaping the load are swallowed here; LoadDataCore reports its own failures
        /// through UpdateStatus.
        /// </summary>
        private async void LoadData()
        {
            try { await LoadDataAsync(); }   // تحميل غير متزامن (الحاسبة لا تتجمد)
            catch (Exception) { }
        }

        private Task LoadDataAsync()
        {
            // Example: the user changes the period and then the company quickly; the first load
            // keeps running, the second request only sets the flag, and the loop reruns once with
            // the latest selections. Further requests in that window also only set the flag.
            if (_bgRunLoadData != null && !_bgRunLoadData.IsCompleted) { _bgAgainLoadData = true; return _bgRunLoadData; }
            return _bgRunLoadData = LoadDataLoop();
        }

        private async Task LoadDataLoop()
        {
            // The cursor is reset in the finally block even when a pass throws.
            Mouse.OverrideCursor = Cursors.AppStarting;   // مؤشر الانتظار أثناء جلب البيانات من الخادم
            try
            {
                // The flag is cleared before each pass, so a request that arrives during the pass
                // causes exactly one more pass.
                do { _bgAgainLoadData = false; await LoadDataCore(); }
                while (_bgAgainLoadData);
            }
            finally { Mouse.OverrideCursor = null; }
        }

        private async Task LoadDataCore()
        {
            try
            {
                int periodId = 0;
                if (cmbPeriod.SelectedItem is ComboBoxItem pi)
                    int.TryParse(pi.Tag?.ToString(), out periodId);
                // A missing selection, non-numeric code or zero code leaves the grid and previous
                // results untouched.
                if (periodId == 0) return;

                // بنك الراتب من جدول البنوك — كل موظف واحد براتب واحد
                string nameCol = _language == 0 ? "ba.aname" : "ba.ename";
                // Label used as the bank name when no bank row matches.
                string noneLabel = _language == 0 ? "غير محدد" : "Unspecified";
                string subWhere = SubsidiaryFilter.Where(_filterSubsidiaryId, _hasSub, "e");  // فلتر شركة موحّد

                string latestJoin = ""; // تم دمج أحدث راتب داخل الاستعلام الرئيسي

                // The inner query numbers each employee's non-deleted payslips per period and
                // subsidiary, newest payslip_code then Id first, and rn = 1 keeps only that one.
                // The bank is the payslip's bank_id unless null or 0, else the latest current
                // salary record's bank, else the employee's transfer_bank_id. Example: payslip
                // bank 0 and current salary bank 5 joins bank code 5. Grouping is by display name,
                // so banks sharing a name merge.
                var dt = await DatabaseHelper.ExecuteQueryBg($@"
                    SELECT ISNULL({nameCol}, ISNULL(ba.aname, N'{noneLabel}')) AS bank_name,
                        COUNT(*) AS emp_count,
                        SUM(ISNULL(ps.net_salary, 0)) AS total_amount,
                        AVG(ISNULL(ps.net_salary, 0)) AS avg_amount
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, p.pay_period_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                          FROM payslips p WHERE ISNULL(p.is_deleted, 0) = 0) ps   -- #71: كشف واحد لكل موظف وفترة (الأحدث)
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    -- البنك: الكشف ما بيتختمش ببنك ⇒ بنك الراتب الحالى ثم بنك تحويل الموظف (كان كله «غير محدد»)
                    OUTER APPLY (SELECT TOP 1 es.bank_id FROM employee_salaries es WHERE es.emp_id = ps.emp_id AND es.is_current = 1 ORDER BY es.effective_date DESC) esb
                    LEFT JOIN bank_accounts ba ON ba.code = COALESCE(NULLIF(ps.bank_id, 0), NULLIF(esb.bank_id, 0), TRY_CONVERT(INT, e.transfer_bank_id))
                    {latestJoin}
                    WHERE ps.rn = 1 AND ps.pay_period_id={periodId}{subWhere}
                    GROUP BY ISNULL({nameCol}, ISNULL(ba.aname, N'{noneLabel}'))
                    ORDER BY SUM(ISNULL(ps.net_salary, 0)) DESC");

                // The grid is cleared first; if a row conversion throws, it stays empty and the
                // status shows the error.
                dgMain.ItemsSource = null;
                _allRows.Clear();

                foreach (DataRow r in dt.Rows)
                {
                    _allRows.Add(new BankReportRow
                    {
                        Id = _allRows.Count + 1,
                        bank_name = r["bank_name"]?.ToString()?.Trim() ?? "",
                        emp_count = Convert.ToInt32(r["emp_count"]),
                        total_amount = r["total_amount"] != DBNull.Value ? Convert.ToDecimal(r["total_amount"]) : 0,
                        avg_amount = r["avg_amount"] != DBNull.Value ? Convert.ToDecimal(r["avg_amount"]) : 0
                    });
                }

                // Must run before the grid is bound, because it writes percentage_display onto the
                // row objects the grid copy shares.
                UpdateStats();
                dgMain.ItemsSource = _allRows.ToList();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} بنك" : $"Loaded {_allRows.Count} banks", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateStats()
        {
            // Example: totals 30000 and 10000 give 75.0% and 25.0%; a zero or negative sum gives
            // "0%" for every row and avoids division by zero. Each share is rounded on its own, so
            // the shown values may not add to exactly 100.0.
            decimal totalSum = _allRows.Sum(r => r.total_amount);
            foreach (var r in _allRows)
                r.percentage_display = totalSum > 0 ? $"{r.total_amount / totalSum * 100:F1}%" : "0%";

            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat0.Text = _allRows.Count.ToString();
            txtStat1.Text = _allRows.Sum(r => r.emp_count).ToString();
            txtStat2.Text = totalSum.ToString("N0");
            // Overall average per employee, total divided by total employees, e.g. 40000 / 8 =
            // 5000; zero employees gives 0. This weights banks by headcount, unlike averaging the
            // per-bank avg_amount values.
            txtStat3.Text = (_allRows.Sum(r => r.emp_count) > 0 ? totalSum / _allRows.Sum(r => r.emp_count) : 0).ToString("N0");
            txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} بنك" : $"{_allRows.Count} banks";
        }

        // ==================== Click Handlers ====================
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing with no rows stops here and leaves the shared App report fields
                // unchanged.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The preview reads its title and subtitle lines from these App fields.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text}";
                string periodDisplay = (cmbPeriod.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                App.rep_sub_hed2 = _language == 0 ? $"الفترة: {periodDisplay}" : $"Period: {periodDisplay}";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // Every shared column setting is reset before this report's five columns are set,
                // so values left by an earlier report do not carry over.
                for (int i = 1; i <= 5; i++) { App.rep_cols_w[i] = 0; App.rep_cols_h[i] = 0; }
                for (int i = 6; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                App.doc_orin = "1";
                // Widths at indexes 1 to 5 line up with the titles in rep_cols[1..5] and the data
                // in data1 to data5.
                App.rep_cols_w[1] = 6.5; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 4.5; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3;

                App.rep_cols[1] = colBank.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpCount.Header?.ToString() ?? "";
                App.rep_cols[3] = colTotal.Header?.ToString() ?? "";
                App.rep_cols[4] = colAvg.Header?.ToString() ?? "";
                App.rep_cols[5] = colPct.Header?.ToString() ?? "";

                // Each array gets one slot more than the rows; the fill loop leaves the last slot
                // unset.
                int count = _allRows.Count + 1;
                // All data arrays are reallocated, not only the five used, so unused columns come
                // through empty instead of holding another report's data.
                App.data1 = new string[count]; App.data2 = new string[count]; App.data3 = new string[count];
                App.data4 = new string[count]; App.data5 = new string[count]; App.data6 = new string[count];
                App.data7 = new string[count]; App.data8 = new string[count]; App.data9 = new string[count];
                App.data10 = new string[count]; App.data11 = new string[count]; App.data12 = new string[count];
                App.data13 = new string[count]; App.data14 = new string[count]; App.data15 = new string[count];
                App.data16 = new string[count]; App.data17 = new string[count]; App.data18 = new string[count];
                App.data19 = new string[count]; App.data20 = new string[count]; App.data21 = new string[count];
                App.data22 = new string[count]; App.data23 = new string[count]; App.data24 = new string[count];
                App.data25 = new string[count]; App.data26 = new string[count];
                App.datasignature1 = new string[count]; App.datasignature2 = new string[count]; App.datasignature3 = new string[count];
                App.datasignature4 = new string[count]; App.datasignature5 = new string[count]; App.datasignature6 = new string[count];
                App.datasignature7 = new string[count]; App.datasignature8 = new string[count]; App.datasignature9 = new string[count];
                App.datasignature10 = new string[count]; App.datasignature11 = new string[count]; App.datasignature12 = new string[count];
                App.datasignature13 = new string[count]; App.datasignature14 = new string[count];
                App.datalast1 = new string[count]; App.datalast2 = new string[count]; App.datalast3 = new string[count];
                App.datalast4 = new string[count]; App.datalast5 = new string[count]; App.datalast6 = new string[count];
                App.datalast7 = new string[count]; App.datalast8 = new string[count]; App.datalast9 = new string[count];
                App.datalast10 = new string[count]; App.datalast11 = new string[count]; App.datalast12 = new string[count];
                App.datalast13 = new string[count]; App.datalast14 = new string[count];
                App.data_back_color = new System.Drawing.Color[count]; App.data_Fore_color = new System.Drawing.Color[count];

                for (int i = 0; i < _allRows.Count; i++)
                {
                    App.data1[i] = _allRows[i].bank_name; App.data2[i] = _allRows[i].emp_count.ToString();
                    // Amounts are printed with two decimals and thousands separators, unlike the
                    // CSV export.
                    App.data3[i] = _allRows[i].total_amount.ToString("N2"); App.data4[i] = _allRows[i].avg_amount.ToString("N2");
                    App.data5[i] = _allRows[i].percentage_display;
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
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                var sb = new StringBuilder();
                // Only the bank name and percentage are quoted; amounts use decimal's default
                // ToString in the current culture, with no grouping separators.
                sb.AppendLine("Bank,Employees,Total,Average,Percentage");
                foreach (var r in _allRows)
                    sb.AppendLine($"\"{r.bank_name}\",{r.emp_count},{r.total_amount},{r.avg_amount},\"{r.percentage_display}\"");
                // The file goes to the desktop, named by today's date, so a second export the same
                // day overwrites the first.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    $"BankReport_{DateTime.Now:yyyyMMdd}.csv");
                // Encoding.UTF8 makes WriteAllText emit a byte order mark before the text.
                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? $"✅ تم التصدير: {path}" : $"✅ Exported: {path}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e)
        {
            // Goes through the same coalescing path, so repeated clicks during a load cause at
            // most one extra pass.
            LoadData();
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new Work_Hub.Windows.BankReportHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            // Owned by the hosting window, so the dialog stays above it while open.
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        /// <summary>
        /// Only hides the control; its state and loaded rows are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page is closed through its CloseCurrentPage; otherwise
            // it is detached from its ContentControl parent.
            if (Window.GetWindow(this) is desktop mainWindow)
                mainWindow.CloseCurrentPage();
            else if (this.Parent is ContentControl cc)
                cc.Content = null;
        }
        // ==================== Helpers ====================
        private void UpdateStatus(string msg, bool ok)
        {
            // إشعار عام عائم (يفصل تلقائياً) بدل الشريط الثابت — مع إبقاء الشريط كنسخة احتياطية
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            // The status bar is written even when the toast call throws.
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so the print preview and help window opened later use the same theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Replaces brushes by key in this control's own Resources, leaving other pages
                // untouched.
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
                Resources["GridHeaderBrush"] = TB("#0C4A6E"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = isDarkMode ? TB("#1E293B") : Brushes.White;
            // Forces the rows to be regenerated so they pick up the new brushes.
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Parses a hex color string into a new brush on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic lays the page out right to left.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير البنوك"; txtPageSubtitle.Text = "تقرير الرواتب مُجمّع حسب البنك";
                lblPeriod.Text = "📅 الفترة:"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblStat0.Text = "عدد البنوك"; lblStat1.Text = "الموظفين"; lblStat2.Text = "إجمالي التحويلات"; lblStat3.Text = "متوسط التحويل";
                lblGridTitle.Text = "توزيع الرواتب على البنوك";
                // These headers also become the printed column titles in BtnPrint_Click, so
                // renaming them changes the report.
                colBank.Header = "البنك"; colEmpCount.Header = "الموظفين"; colTotal.Header = "الإجمالي"; colAvg.Header = "المتوسط"; colPct.Header = "النسبة%";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 تقرير مُجمّع للرواتب حسب البنك — يعرض عدد الموظفين والإجمالي والنسبة لكل بنك";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Bank Report"; txtPageSubtitle.Text = "Salary report grouped by bank";
                lblPeriod.Text = "📅 Period:"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblStat0.Text = "Banks"; lblStat1.Text = "Employees"; lblStat2.Text = "Total Transfers"; lblStat3.Text = "Average";
                lblGridTitle.Text = "Salary Distribution by Bank";
                colBank.Header = "Bank"; colEmpCount.Header = "Employees"; colTotal.Header = "Total"; colAvg.Header = "Average"; colPct.Header = "%";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Salary report grouped by bank — Shows employees count, total and percentage per bank";
            }
        }
    }
}
