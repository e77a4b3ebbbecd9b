/*
 * Shows salary statistics per department for one pay period, chosen from a combo of processed,
 * approved or closed periods. The constructor checks report access, applies language and theme,
 * then fills the period list and selects its first entry. LoadData runs one grouped query for the
 * selected period and rebuilds `_allRows`. UpdateStats, the print handler and the CSV export all
 * read that same list, so they reflect the last successful load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Payroll4
{
    /// <summary>
    /// One aggregated department line as shown in the grid, with salaries summarised over that
    /// department's payslips for the period.
    /// </summary>
    public class SalaryAnalysisRow
    {
        /// <summary>
        /// Set in LoadData to the row's 1-based position in query order; because the query sorts by
        /// total descending, 1 is the department with the highest payroll.
        /// </summary>
        public int Id { get; set; }
        public string dept_name { get; set; } = "";
        public int emp_count { get; set; }
        public decimal min_salary { get; set; }
        public decimal max_salary { get; set; }
        public decimal avg_salary { get; set; }
        public decimal total_salary { get; set; }
    }

    public partial class SalaryAnalysisPage : UserControl, IThemeable
    {
        /// <summary>
        /// Value 0 selects the Arabic name columns, right-to-left layout and Arabic texts; any
        /// other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Replaced on each successful LoadData and read by UpdateStats, BtnPrint_Click and
        /// BtnExport_Click, so all three work from the same snapshot.
        /// </summary>
        private List<SalaryAnalysisRow> _allRows = new();

        public SalaryAnalysisPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is refused, the constructor returns before labels, theme and periods are
            // set, so the page keeps its markup defaults and never loads data.
            if (!PermissionGate.RequireReportAccess(this, "payroll", true)) return;
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            LoadPeriods();
        }

        private void LoadPeriods()
        {
            try
            {
                // The localized name column is picked per language; ISNULL falls back to `aname`
                // when the English name is null.
                string nc = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nc}, aname) AS pname
                    FROM pay_periods
                    WHERE 
                          period_status IN (N'Processed',N'Approved',N'Closed')
                    ORDER BY pay_year DESC, pay_month DESC");
                // The period code is kept as a string in Tag; LoadData parses it back to an int.
                foreach (DataRow r in dt.Rows)
                    cmbPeriod.Items.Add(new ComboBoxItem { Content = r["pname"]?.ToString() ?? "", Tag = r["code"].ToString() });
                // The query sorts newest year and month first, so index 0 preselects the latest
                // period and raises the combo's selection change.
                if (cmbPeriod.Items.Count > 0) cmbPeriod.SelectedIndex = 0;
            }
            catch { }
        }

        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e) => LoadData();

        private void LoadData()
        {
            try
            {
                int pid = 0;
                // TryParse leaves pid at 0 for a missing selection or a non-numeric tag, and the
                // method then returns without touching the grid.
                if (cmbPeriod.SelectedItem is ComboBoxItem cb) int.TryParse(cb.Tag?.ToString(), out pid);
                if (pid == 0) return;

                string deptName = _language == 0 ? "d.aname" : "d.ename";
                // Employees whose department does not match (LEFT JOIN gives null) are grouped
                // together under this fallback label instead of being dropped.
                string noDept = _language == 0 ? "بدون قسم" : "No Department";

                // ROW_NUMBER keeps one non-deleted payslip per employee, period and subsidiary (a
                // null subsidiary counts as an empty string), preferring the highest payslip_code,
                // then the highest Id. If one employee has slips with codes 5 and 7 for the same
                // period, only slip 7's net_salary is counted. Slips under different subsidiaries
                // still count separately, and the INNER JOIN drops slips with no matching
                // employee.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"
                    SELECT ISNULL({deptName}, N'{noDept}') AS dept_name,
                        COUNT(*) AS emp_count,
                        MIN(ps.net_salary) AS min_sal,
                        MAX(ps.net_salary) AS max_sal,
                        AVG(ps.net_salary) AS avg_sal,
                        SUM(ps.net_salary) AS total_sal
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, p.pay_period_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                          FROM payslips p WHERE ISNULL(p.is_deleted, 0) = 0) ps   -- #71: كشف واحد لكل موظف وفترة (الأحدث)
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    LEFT JOIN departments d ON e.dept_id = d.code
                    WHERE ps.rn = 1 AND ps.pay_period_id={pid}
                    GROUP BY ISNULL({deptName}, N'{noDept}')
                    ORDER BY SUM(ps.net_salary) DESC");

                dgMain.ItemsSource = null;
                _allRows.Clear();

                foreach (DataRow r in dt.Rows)
                {
                    // Id is taken from the list count before the add, giving 1, 2, 3… in query
                    // order. A NULL aggregate becomes 0 instead of failing Convert.
                    _allRows.Add(new SalaryAnalysisRow
                    {
                        Id = _allRows.Count + 1,
                        dept_name = r["dept_name"]?.ToString()?.Trim() ?? "",
                        emp_count = Convert.ToInt32(r["emp_count"]),
                        min_salary = r["min_sal"] != DBNull.Value ? Convert.ToDecimal(r["min_sal"]) : 0,
                        max_salary = r["max_sal"] != DBNull.Value ? Convert.ToDecimal(r["max_sal"]) : 0,
                        avg_salary = r["avg_sal"] != DBNull.Value ? Convert.ToDecimal(r["avg_sal"]) : 0,
                        total_salary = r["total_sal"] != DBNull.Value ? Convert.ToDecimal(r["total_sal"]) : 0
                    });
                }
                // The grid receives a copy, so later changes to `_allRows` appear only after
                // ItemsSource is assigned again.
                dgMain.ItemsSource = _allRows.ToList();
                UpdateStats();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} قسم" : $"Loaded {_allRows.Count} departments", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Totals are computed over the whole loaded list. With no rows, the average and range fall
        /// back to 0 instead of dividing by zero or calling Max on an empty sequence.
        /// </summary>
        private void UpdateStats()
        {
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat0.Text = _allRows.Count.ToString();
            txtStat1.Text = _allRows.Sum(r => r.emp_count).ToString();
            // This is a weighted average, total salary divided by total employees, not a mean of
            // department averages. For A (2 employees, 10,000) and B (1 employee, 8,000) it gives
            // 18,000 / 3 = 6,000, whereas averaging the two department averages would give 6,500.
            txtStat2.Text = (_allRows.Sum(r => r.emp_count) > 0 ? _allRows.Sum(r => r.total_salary) / _allRows.Sum(r => r.emp_count) : 0).ToString("N0");
            txtStat3.Text = _allRows.Sum(r => r.total_salary).ToString("N0");
            // The range spans departments: the highest max_salary of any department minus the
            // lowest min_salary of any department.
            txtStat4.Text = _allRows.Any() ? (_allRows.Max(r => r.max_salary) - _allRows.Min(r => r.min_salary)).ToString("N0") : "0";
            txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} قسم" : $"{_allRows.Count} departments";
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The report is described entirely through App's static fields, so they must all
                // be set before the preview window is created.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text}";
                string period = (cmbPeriod.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                App.rep_sub_hed2 = _language == 0 ? $"الفترة: {period}" : $"Period: {period}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Width and height slots are reset first so settings left by an earlier report do
                // not carry over; only columns 1–6 then get widths.
                for (int i = 1; i <= 6; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "1";
                App.rep_cols_w[1] = 6.5; App.rep_cols_w[2] = 2f; App.rep_cols_w[3] = 2.5f;
                App.rep_cols_w[4] = 2.5f; App.rep_cols_w[5] = 2.5f; App.rep_cols_w[6] = 4f;
                // Print column titles reuse the grid headers that ApplyLanguage localized, so the
                // printout follows the page language.
                App.rep_cols[1] = colDept.Header?.ToString() ?? "";
                App.rep_cols[2] = colCount.Header?.ToString() ?? "";
                App.rep_cols[3] = colMin.Header?.ToString() ?? "";
                App.rep_cols[4] = colMax.Header?.ToString() ?? "";
                App.rep_cols[5] = colAvg2.Header?.ToString() ?? "";
                App.rep_cols[6] = colTotalNet.Header?.ToString() ?? "";

                // Every array has one slot more than there are rows; the extra slot is left null.
                int total = _allRows.Count + 1;
                // All data, signature and last-row arrays are reallocated, even though only
                // data1–data6 get values, so no content from a previous report remains in them.
                App.data1 = new string[total]; App.data2 = new string[total]; App.data3 = new string[total]; App.data4 = new string[total]; App.data5 = new string[total]; App.data6 = new string[total];
                App.data7 = new string[total]; App.data8 = new string[total]; App.data9 = new string[total]; App.data10 = new string[total]; App.data11 = new string[total]; App.data12 = new string[total];
                App.data13 = new string[total]; App.data14 = new string[total]; App.data15 = new string[total]; App.data16 = new string[total]; App.data17 = new string[total];
                App.data18 = new string[total]; App.data19 = new string[total]; App.data20 = new string[total]; App.data21 = new string[total]; App.data22 = new string[total];
                App.data23 = new string[total]; App.data24 = new string[total]; App.data25 = new string[total]; App.data26 = new string[total];
                App.datasignature1 = new string[total]; App.datasignature2 = new string[total]; App.datasignature3 = new string[total]; App.datasignature4 = new string[total]; App.datasignature5 = new string[total]; App.datasignature6 = new string[total];
                App.datasignature7 = new string[total]; App.datasignature8 = new string[total]; App.datasignature9 = new string[total]; App.datasignature10 = new string[total]; App.datasignature11 = new string[total]; App.datasignature12 = new string[total];
                App.datasignature13 = new string[total]; App.datasignature14 = new string[total];
                App.datalast1 = new string[total]; App.datalast2 = new string[total]; App.datalast3 = new string[total]; App.datalast4 = new string[total]; App.datalast5 = new string[total]; App.datalast6 = new string[total];
                App.datalast7 = new string[total]; App.datalast8 = new string[total]; App.datalast9 = new string[total]; App.datalast10 = new string[total]; App.datalast11 = new string[total]; App.datalast12 = new string[total];
                App.datalast13 = new string[total]; App.datalast14 = new string[total];
                App.data_back_color = new System.Drawing.Color[total]; App.data_Fore_color = new System.Drawing.Color[total];

                // Money is formatted with two decimals here, while the summary cards use N0.
                for (int i = 0; i < _allRows.Count; i++)
                {
                    App.data1[i] = _allRows[i].dept_name; App.data2[i] = _allRows[i].emp_count.ToString();
                    App.data3[i] = _allRows[i].min_salary.ToString("N2"); App.data4[i] = _allRows[i].max_salary.ToString("N2");
                    App.data5[i] = _allRows[i].avg_salary.ToString("N2"); App.data6[i] = _allRows[i].total_salary.ToString("N2");
                }
                App.ReportName = txtPageTitle.Text;
                // The first argument is passed as the literal text shown; the page title names the
                // preview.
                var w = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                w.ApplyTheme(_isDarkMode);
                w.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Exporting an empty list is refused with a status message, so no empty file is
                // written.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("Department,Employees,Min Salary,Max Salary,Average,Total");
                // The department name is quoted because it is the only free-text column; the
                // numeric values are written with their default ToString.
                foreach (var r in _allRows) sb.AppendLine($"\"{r.dept_name}\",{r.emp_count},{r.min_salary},{r.max_salary},{r.avg_salary},{r.total_salary}");
                // The file name carries only the date, so a second export on the same day replaces
                // the first file on the desktop.
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"SalaryAnalysis_{DateTime.Now:yyyyMMdd}.csv");
                System.IO.File.WriteAllText(path, sb.ToString(), System.Text.Encoding.UTF8);
                UpdateStatus(_language == 0 ? $"✅ تم التصدير: {path}" : $"✅ Exported: {path}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new Work_Hub.Windows.SalaryAnalysisHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }
        /// <summary>
        /// Only hides the control; it stays in its parent and keeps its loaded data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the `desktop` window, closing goes through its page handling; otherwise the
            // control detaches itself by clearing its ContentControl host.
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is swallowed so that the status text and indicator below are still
            // updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator shows one of two fixed colors, chosen by `ok`.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // The flag is stored so that windows opened later (print preview, help) use the same
            // theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
        {
            // Dark palette: the brushes are written into the control's own Resources under fixed
            // keys, and the page and grid styles pick them up by those names.
            mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
            Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
            Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
            Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569"); }
            else
        {
            mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
            Resources["GridHeaderBrush"] = TB("#312E81"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
            Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
            Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1"); }
            // The filter card is colored directly rather than through a resource key.
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshing the grid's items re-renders the existing rows so the new row brushes take
            // effect without reloading data.
            dgMain.Items.Refresh();
        }
        /// <summary>
        /// Each call parses the hex text and creates a new brush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new(((Color)ColorConverter.ConvertFromString(hex)));
        /// <summary>
        /// Sets layout direction and every visible text in one of two blocks; the Arabic block
        /// returns early so the English block runs only when `_language` is not 0.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "تحليل الرواتب";
                txtPageSubtitle.Text = "تحليل إحصائي للرواتب حسب القسم — الحد الأدنى/الأعلى/المتوسط";
                lblPeriod.Text = "📅 الفترة:"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblStat0.Text = "عدد الأقسام"; lblStat1.Text = "الموظفين"; lblStat2.Text = "متوسط الراتب"; lblStat3.Text = "إجمالي الرواتب"; lblStat4.Text = "المدى (أعلى-أدنى)";
                lblGridTitle.Text = "تحليل الرواتب حسب القسم";
                colDept.Header = "القسم"; colCount.Header = "العدد"; colMin.Header = "الحد الأدنى"; colMax.Header = "الحد الأعلى";
                colAvg2.Header = "المتوسط"; colTotalNet.Header = "الإجمالي";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 تحليل إحصائي حسب القسم — الحد الأدنى + الأعلى + المتوسط + الإجمالي | المدى = أعلى راتب - أدنى راتب"; return;
            }
            FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Salary Analysis";
            txtPageSubtitle.Text = "Statistical salary analysis by department — Min/Max/Average";
            lblPeriod.Text = "📅 Period:"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
            lblStat0.Text = "Departments"; lblStat1.Text = "Employees"; lblStat2.Text = "Avg Salary"; lblStat3.Text = "Total Salaries"; lblStat4.Text = "Range (Max-Min)";
            lblGridTitle.Text = "Salary Analysis by Department";
            colDept.Header = "Department"; colCount.Header = "Count"; colMin.Header = "Min"; colMax.Header = "Max";
            colAvg2.Header = "Average"; colTotalNet.Header = "Total";
            txtStatus.Text = "Ready"; txtHint.Text = "💡 Statistical analysis by dept — Min + Max + Average + Total | Range = Highest salary - Lowest salary";
        }
    }
}
