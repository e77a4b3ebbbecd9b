/*
 * Builds a yearly dashboard of training costs. After a permission check, the constructor sets
 * language and theme, fills the year selector and calls LoadData, which runs six database reads,
 * each filtered on the year of the course start date. LoadKPIs must run before LoadDeptCostTable,
 * because it sets _totalCost, which every department percentage divides by. The department rows
 * are kept in _deptRows, and the export and print handlers read them together with the KPI text
 * boxes. The provider, category and top-course panels share BuildBarList, while the monthly panel
 * draws its own twelve rows; picking another year reloads everything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Training.Training4
{
    public partial class CostAnalysisPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic texts, the "aname" name columns and right-to-left layout;
        /// any other value selects English and "ename". It is copied once at construction, so a
        /// later change to App.Language does not reach an open page.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Read by BuildBarList for the name text colour and passed to the print preview;
        /// ApplyTheme keeps it current.
        /// </summary>
        private bool _isDarkMode = false;
        private int _selectedYear;
        /// <summary>
        /// These KPI fields are filled by LoadKPIs; _totalCost is also the denominator for the
        /// department percentages.
        /// </summary>
        private decimal _totalCost = 0;
        private int _courseCount = 0;
        private int _uniqueEmps = 0;
        /// <summary>
        /// Each load replaces this with a new list, so the grid gets a fresh ItemsSource. An empty
        /// list makes export and print stop with a status message.
        /// </summary>
        private List<DeptCostRow> _deptRows = new();
        /// <summary>
        /// The palette is indexed modulo its 12 entries: month m takes entry m-1, and bar-list rows
        /// take entries in row order.
        /// </summary>
        private static readonly string[] Colors =
            { "#15803D","#3B82F6","#7E22CE","#F59E0B","#EF4444","#EC4899",
              "#06B6D4","#8B5CF6","#14B8A6","#F97316","#6366F1","#84CC16" };

        public CostAnalysisPage()
        {
            InitializeComponent();
            // If access is refused the constructor returns here, so no language, theme or data is
            // applied and _language keeps its default of 0.
            if (!Services.PermissionGate.RequireReportAccess(this, "training", autoClose: true))
                return;
            // This is registered only after the check passes, so button permissions are applied
            // each time the page is loaded.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "training");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The year is set before the selector is filled. Any selection event raised by
            // LoadYears is ignored by CmbYear_Changed because the control is not loaded yet, so
            // the LoadData call below is the only initial load.
            _selectedYear = DateTime.Today.Year;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadYears();
            LoadData();
        }

        private void LoadYears()
        {
            int cur = DateTime.Today.Year;
            cmbYear.Items.Clear();
            // This lists six years, newest first; in 2025 it gives 2025 down to 2020. Each item
            // carries the year as an int Tag, which CmbYear_Changed reads back.
            for (int y = cur; y >= cur - 5; y--)
                cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y });
            cmbYear.SelectedIndex = 0;
        }

        private void LoadData()
        {
            try
            {
                // The column name is placed directly into the queries to pick the localized name
                // of departments, providers, categories and courses.
                string jn = _language == 0 ? "aname" : "ename";
                int cid = App.CompanyId;
                int yr = _selectedYear;
                // The order matters, since the department percentages need _totalCost. An
                // exception stops the remaining loads: panels already done show the new year and
                // the rest keep the old data, while the message goes to the status line.
                LoadKPIs(cid, yr);
                LoadDeptCostTable(cid, yr, jn);
                LoadProviderCost(cid, yr, jn);
                LoadMonthlyCost(cid, yr);
                LoadCategoryCost(cid, yr, jn);
                LoadMostExpensive(cid, yr, jn);
                UpdateStatus(_language == 0 ? $"تحليل تكاليف {_selectedYear}" : $"{_selectedYear} Cost Analysis", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void LoadKPIs(int cid, int yr)
        {
            // This aggregate always returns one row. With no matching courses COUNT is 0 and the
            // SUM and MAX columns are NULL, which is why each field below is checked for DBNull.
            DataTable dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT COUNT(*) as cnt, SUM(ISNULL(total_cost,0)) as cost,
                    SUM(ISNULL(total_hours,0)) as hrs,
                    SUM(ISNULL(enrolled_count,0)) as enrolled,
                    MAX(ISNULL(total_cost,0)) as maxcost
                FROM training_courses
                WHERE   YEAR(start_date)={yr}");
            decimal hrs = 0, maxCost = 0;
            // The fields are reset first so values from a previously selected year cannot survive
            // an empty result.
            _courseCount = 0; _totalCost = 0; _uniqueEmps = 0;
            if (dt.Rows.Count > 0)
            {
                var r = dt.Rows[0];
                _courseCount = r["cnt"] != DBNull.Value ? Convert.ToInt32(r["cnt"]) : 0;
                _totalCost = r["cost"] != DBNull.Value ? Convert.ToDecimal(r["cost"]) : 0;
                hrs = r["hrs"] != DBNull.Value ? Convert.ToDecimal(r["hrs"]) : 0;
                maxCost = r["maxcost"] != DBNull.Value ? Convert.ToDecimal(r["maxcost"]) : 0;
            }
            try
            {
                // This counts distinct employees enrolled in any course starting in the year. A
                // failure here is swallowed and leaves _uniqueEmps at 0, which makes the
                // per-employee KPI show "0".
                DataTable d2 = DatabaseHelper.ExecuteQuery(
                    $@"SELECT COUNT(DISTINCT en.emp_id) as uc
                    FROM training_enrollments en
                    JOIN training_courses c ON en.course_id=c.course_code
                    WHERE   YEAR(c.start_date)={yr}");
                if (d2.Rows.Count > 0 && d2.Rows[0]["uc"] != DBNull.Value)
                    _uniqueEmps = Convert.ToInt32(d2.Rows[0]["uc"]);
            }
            catch { }

            txtK1.Text = _totalCost.ToString("N0");
            // Each average guards against a zero divisor. For example, a total of 120000 over 8
            // courses gives 15,000; over 40 employees it gives 3,000, and over 600 hours 200. N0
            // means thousands separators and no decimals.
            txtK2.Text = _courseCount > 0 ? (_totalCost / _courseCount).ToString("N0") : "0";
            txtK3.Text = _uniqueEmps > 0 ? (_totalCost / _uniqueEmps).ToString("N0") : "0";
            txtK4.Text = hrs > 0 ? (_totalCost / hrs).ToString("N0") : "0";
            txtK5.Text = _courseCount.ToString();
            txtK6.Text = maxCost.ToString("N0");
            txtK7.Text = _uniqueEmps.ToString();
        }

        private void LoadDeptCostTable(int cid, int yr, string jn)
        {
            // Each course's cost is split evenly over its enrollments (ec.n), and each enrollment
            // adds its share to its employee's department. For example, 9000 with three enrollees,
            // two in department A and one in B, gives A 6000 and B 3000. A course with no
            // enrollments divides by 1 and puts its whole cost under the NULL department, shown as
            // "—". Rows are grouped by name, so departments with the same name are merged.
            DataTable dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT ISNULL(d.{jn},'—') as dname,
                    COUNT(DISTINCT c.course_code) as courses,
                    COUNT(DISTINCT en.emp_id) as emps,
                    SUM(ISNULL(c.total_cost,0) * 1.0 / ISNULL(ec.n,1)) as cost
                FROM training_courses c
                LEFT JOIN training_enrollments en ON c.course_code =en.course_id
                LEFT JOIN (SELECT course_id, COUNT(*) as n FROM training_enrollments GROUP BY course_id) ec ON ec.course_id=c.course_code
                LEFT JOIN employees e ON en.emp_id=e.emp_code
                LEFT JOIN departments d ON e.dept_id=d.code
                WHERE   YEAR(c.start_date)={yr}
                GROUP BY d.{jn} ORDER BY cost DESC");
            _deptRows = new();
            foreach (DataRow r in dt.Rows)
            {
                // The percentage below is this row's share of the year total. For example, 6000 of
                // 120000 gives 5.
                decimal cost = r["cost"] != DBNull.Value ? Convert.ToDecimal(r["cost"]) : 0;
                int emps = r["emps"] != DBNull.Value ? Convert.ToInt32(r["emps"]) : 0;
                double pct = _totalCost > 0 ? (double)(cost / _totalCost) * 100 : 0;
                _deptRows.Add(new DeptCostRow
                {
                    dept_name = r["dname"]?.ToString() ?? "—",
                    courses = r["courses"] != DBNull.Value ? Convert.ToInt32(r["courses"]) : 0,
                    emps = emps,
                    cost = cost,
                    cost_display = cost.ToString("N0"),
                    avg_display = emps > 0 ? (cost / emps).ToString("N0") : "—",
                    pct_display = $"{pct:F0}%",
                    bar_width = Math.Min(pct / 100 * 90, 90),
                    bar_color = pct > 40 ? ToBrush("#EF4444")
                              : pct > 20 ? ToBrush("#F59E0B")
                              : ToBrush("#22C55E")
                });
            }
            dgDeptCost.ItemsSource = _deptRows;
        }

        /// <summary>
        /// This shows the six providers with the highest summed course cost. The inner join leaves
        /// out courses whose provider_id has no match, and providers with the same name are merged.
        /// </summary>
        private void LoadProviderCost(int cid, int yr, string jn)
        {
            DataTable dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT TOP 6 ISNULL(p.{jn},'—') as pname, SUM(ISNULL(c.total_cost,0)) as cost
                FROM training_courses c
                JOIN training_providers p ON c.provider_id=p.code
                WHERE  YEAR(c.start_date)={yr}
                GROUP BY p.{jn} ORDER BY cost DESC");
            BuildBarList(spProviders, dt, "pname", "cost");
        }

        private void LoadMonthlyCost(int cid, int yr)
        {
            // Only months that have courses come back. SUM of ISNULL values is never NULL for a
            // group, so the conversions below need no DBNull check.
            DataTable dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT MONTH(start_date) as m, SUM(ISNULL(total_cost,0)) as cost
                FROM training_courses
                WHERE  YEAR(start_date)={yr}
                GROUP BY MONTH(start_date) ORDER BY m");
            spMonthly.Children.Clear();
            var byMonth = new Dictionary<int, decimal>();
            decimal maxV = 0;
            foreach (DataRow r in dt.Rows)
            {
                int m = Convert.ToInt32(r["m"]);
                decimal v = Convert.ToDecimal(r["cost"]);
                // The dictionary lets the 1-to-12 loop below show months without courses as zero.
                byMonth[m] = v;
                if (v > maxV) maxV = v;
            }
            // Month abbreviations come from the Arabic culture for language 0 and from the
            // invariant culture otherwise.
            var culture = _language == 0
                ? new System.Globalization.CultureInfo("ar")
                : System.Globalization.CultureInfo.InvariantCulture;
            for (int m = 1; m <= 12; m++)
            {
                byMonth.TryGetValue(m, out decimal cost);
                // Bars are scaled so the largest month is 160 units wide. With a maximum of 30000,
                // a month of 12000 gets 64.
                double w = maxV > 0 ? (double)(cost / maxV) * 160 : 0;
                var mn = culture.DateTimeFormat.GetAbbreviatedMonthName(m);
                var row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
                row.Children.Add(new TextBlock { Text = mn, FontSize = 10, Foreground = ToBrush("#64748B"), VerticalAlignment = VerticalAlignment.Center });
                var barBg = new Border { Background = ToBrush("#F1F5F9"), CornerRadius = new CornerRadius(3), Height = 12 };
                var barFg = new Border
                {
                    Background = ToBrush(Colors[(m - 1) % Colors.Length]),
                    CornerRadius = new CornerRadius(3),
                    Height = 12,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Width = Math.Max(w, cost > 0 ? 4 : 0)
                };
                var barGrid = new Grid();
                barGrid.Children.Add(barBg);
                barGrid.Children.Add(barFg);
                Grid.SetColumn(barGrid, 1);
                row.Children.Add(barGrid);
                var valTb = new TextBlock
                {
                    Text = cost > 0 ? cost.ToString("N0") : "",
                    FontSize = 9,
                    Foreground = ToBrush("#475569"),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(valTb, 2);
                row.Children.Add(valTb);
                spMonthly.Children.Add(row);
            }
        }

        /// <summary>
        /// This is the same pattern as the provider panel, using training categories: top six by
        /// summed cost, inner join and merging by name.
        /// </summary>
        private void LoadCategoryCost(int cid, int yr, string jn)
        {
            DataTable dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT TOP 6 ISNULL(cat.{jn},'—') as catname, SUM(ISNULL(c.total_cost,0)) as cost
                FROM training_courses c
                JOIN training_categories cat ON c.category_id=cat.code
                WHERE   YEAR(c.start_date)={yr}
                GROUP BY cat.{jn} ORDER BY cost DESC");
            BuildBarList(spCategories, dt, "catname", "cost");
        }

        private void LoadMostExpensive(int cid, int yr, string jn)
        {
            // These are the five most expensive single courses of the year. Courses with zero or
            // negative cost are excluded.
            DataTable dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT TOP 5 {jn} as cname, total_cost
                FROM training_courses
                WHERE YEAR(start_date)={yr} AND total_cost>0
                ORDER BY total_cost DESC");
            BuildBarList(spExpensive, dt, "cname", "total_cost");
        }

        /// <summary>
        /// Redraws a StackPanel as labelled horizontal bars. It makes two passes over the table:
        /// the first finds the largest value and the second builds rows scaled to 180 units.
        /// </summary>
        private void BuildBarList(StackPanel sp, DataTable dt, string nameCol, string valCol)
        {
            sp.Children.Clear();
            decimal maxV = 0;
            foreach (DataRow r in dt.Rows) { decimal v = r[valCol] != DBNull.Value ? Convert.ToDecimal(r[valCol]) : 0; if (v > maxV) maxV = v; }
            int idx = 0;
            foreach (DataRow r in dt.Rows)
            {
                // A DBNull name gives an empty string, since DBNull.ToString() returns "".
                string name = r[nameCol]?.ToString() ?? "";
                decimal val = r[valCol] != DBNull.Value ? Convert.ToDecimal(r[valCol]) : 0;
                // Example: with a maximum of 50000, a value of 20000 gives a width of 72.
                double w = maxV > 0 ? (double)(val / maxV) * 180 : 0;
                string barColor = Colors[idx % Colors.Length];
                var row = new Grid { Margin = new Thickness(0, 4, 0, 4) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                var nameSp = new StackPanel();
                nameSp.Children.Add(new TextBlock
                {
                    Text = name,
                    FontSize = 11,
                    Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B"),
                    TextTrimming = TextTrimming.CharacterEllipsis
                });
                var barBg = new Border { Background = ToBrush("#F1F5F9"), CornerRadius = new CornerRadius(3), Height = 8, Margin = new Thickness(0, 3, 0, 0) };
                // Unlike the monthly panel, every row gets at least 4 units, even with a value of
                // zero.
                var barFg = new Border { Background = ToBrush(barColor), CornerRadius = new CornerRadius(3), Height = 8, HorizontalAlignment = HorizontalAlignment.Left, Width = Math.Max(w, 4) };
                var barGrid = new Grid();
                barGrid.Children.Add(barBg);
                barGrid.Children.Add(barFg);
                nameSp.Children.Add(barGrid);
                row.Children.Add(nameSp);
                var tb = new TextBlock
                {
                    Text = val.ToString("N0"),
                    FontSize = 10,
                    FontWeight = FontWeights.Bold,
                    Foreground = ToBrush(barColor),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(tb, 1);
                row.Children.Add(tb);
                sp.Children.Add(row);
                idx++;
            }
            // An empty table leaves only this placeholder text in the panel.
            if (dt.Rows.Count == 0)
                sp.Children.Add(new TextBlock { Text = _language == 0 ? "لا توجد بيانات" : "No data", FontSize = 11, Foreground = ToBrush("#94A3B8") });
        }

        /// <summary>
        /// Writes a tab-separated summary to CostAnalysis_&lt;year&gt;.txt on the desktop,
        /// replacing any file with that name. It uses the labels and values currently shown and the
        /// formatted strings in _deptRows, so it reflects the last completed load.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_deptRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات للتصدير" : "No data to export", false); return; }
                bool isAr = _language == 0;
                var lines = new List<string>
                {
                    isAr ? "تحليل تكاليف التدريب" : "Training Cost Analysis",
                    $"{_selectedYear}", "",
                    $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text} | {lblK4.Text}: {txtK4.Text}",
                    $"{lblK5.Text}: {txtK5.Text} | {lblK6.Text}: {txtK6.Text} | {lblK7.Text}: {txtK7.Text}", "",
                    isAr ? "القسم\tدورات\tموظفون\tالتكلفة\tمتوسط/فرد\t%" : "Dept\tCourses\tEmps\tCost\tAvg/Emp\t%"
                };
                foreach (var r in _deptRows)
                    lines.Add($"{r.dept_name}\t{r.courses}\t{r.emps}\t{r.cost_display}\t{r.avg_display}\t{r.pct_display}");
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"CostAnalysis_{_selectedYear}.txt");
                File.WriteAllLines(path, lines, Encoding.UTF8);
                UpdateStatus((isAr ? "تم التصدير: " : "Exported: ") + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Passes the department table to the print preview by filling shared static report fields
        /// on App, which PrintPreviewWindow is then opened with.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_deptRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات للطباعة" : "No data to print", false); return; }
                bool isAr = _language == 0;
                App.doc_orin = "1";
                App.rep_hed1 = isAr ? $"تحليل تكاليف التدريب — {_selectedYear}" : $"Training Cost Analysis — {_selectedYear}";
                App.rep_sub_hed1 = isAr ? $"الإجمالي: {txtK1.Text} | تكلفة/دورة: {txtK2.Text} | تكلفة/موظف: {txtK3.Text} | تكلفة/ساعة: {txtK4.Text}"
                                        : $"Total: {txtK1.Text} | Per Course: {txtK2.Text} | Per Emp: {txtK3.Text} | Per Hour: {txtK4.Text}";
                App.rep_sub_hed2 = isAr ? $"دورات: {txtK5.Text} | أعلى دورة: {txtK6.Text} | موظفون: {txtK7.Text}"
                                        : $"Courses: {txtK5.Text} | Highest: {txtK6.Text} | Employees: {txtK7.Text}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Column settings left by an earlier report are reset before the six columns of
                // this one are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                int cc = 7;
                App.rep_cols[1] = isAr ? "القسم" : "Department"; App.rep_cols[2] = isAr ? "دورات" : "Courses";
                App.rep_cols[3] = isAr ? "موظفون" : "Employees"; App.rep_cols[4] = isAr ? "التكلفة" : "Cost";
                App.rep_cols[5] = isAr ? "متوسط/فرد" : "Avg/Emp"; App.rep_cols[6] = isAr ? "النسبة" : "Percentage";
                App.rep_cols_w[1] = 6; App.rep_cols_w[2] = 2.5; App.rep_cols_w[3] = 2.5; App.rep_cols_w[4] = 3.5; App.rep_cols_w[5] = 3.5; App.rep_cols_w[6] = 2;
                // Columns 7 to 26 get zero width, leaving only the six department columns with
                // space.
                for (int i = cc; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Every data array is reallocated with one slot more than there are rows, so
                // values from an earlier report cannot remain. The last slot stays null.
                int bp = _deptRows.Count + 1;
                App.data1 = new string[bp]; App.data2 = new string[bp]; App.data3 = new string[bp]; App.data4 = new string[bp]; App.data5 = new string[bp];
                App.data6 = new string[bp]; App.data7 = new string[bp]; App.data8 = new string[bp]; App.data9 = new string[bp]; App.data10 = new string[bp];
                App.data11 = new string[bp]; App.data12 = new string[bp]; App.data13 = new string[bp]; App.data14 = new string[bp]; App.data15 = new string[bp];
                App.data16 = new string[bp]; App.data17 = new string[bp]; App.data18 = new string[bp]; App.data19 = new string[bp]; App.data20 = new string[bp];
                App.data21 = new string[bp]; App.data22 = new string[bp]; App.data23 = new string[bp]; App.data24 = new string[bp]; App.data25 = new string[bp]; App.data26 = new string[bp];
                App.datasignature1 = new string[bp]; App.datasignature2 = new string[bp]; App.datasignature3 = new string[bp]; App.datasignature4 = new string[bp];
                App.datasignature5 = new string[bp]; App.datasignature6 = new string[bp]; App.datasignature7 = new string[bp]; App.datasignature8 = new string[bp];
                App.datasignature9 = new string[bp]; App.datasignature10 = new string[bp]; App.datasignature11 = new string[bp]; App.datasignature12 = new string[bp];
                App.datasignature13 = new string[bp]; App.datasignature14 = new string[bp];
                App.datalast1 = new string[bp]; App.datalast2 = new string[bp]; App.datalast3 = new string[bp]; App.datalast4 = new string[bp]; App.datalast5 = new string[bp];
                App.datalast6 = new string[bp]; App.datalast7 = new string[bp]; App.datalast8 = new string[bp]; App.datalast9 = new string[bp]; App.datalast10 = new string[bp];
                App.datalast11 = new string[bp]; App.datalast12 = new string[bp]; App.datalast13 = new string[bp]; App.datalast14 = new string[bp];
                App.data_back_color = new System.Drawing.Color[bp]; App.data_Fore_color = new System.Drawing.Color[bp];
                // The row values are copied as already-formatted strings, so the printout matches
                // the grid and the export.
                for (int i = 0; i < _deptRows.Count; i++)
                {
                    var r = _deptRows[i];
                    App.data1[i] = r.dept_name; App.data2[i] = r.courses.ToString(); App.data3[i] = r.emps.ToString();
                    App.data4[i] = r.cost_display; App.data5[i] = r.avg_display; App.data6[i] = r.pct_display;
                }
                App.ReportName = App.rep_hed1;
                var prev = new PrintPreviewWindow("Store_code", App.rep_hed1);
                prev.ApplyTheme(_isDarkMode);
                // ShowDialog blocks until the preview closes; only then is the status updated.
                prev.ShowDialog();
                UpdateStatus(isAr ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Events before the control is loaded are ignored, which prevents a second load during
        /// construction. Only items with an int Tag change the year.
        /// </summary>
        private void CmbYear_Changed(object sender, SelectionChangedEventArgs e) { if (IsLoaded) { if (cmbYear.SelectedItem is ComboBoxItem ci && ci.Tag is int yr) { _selectedYear = yr; LoadData(); } } }
        private void BtnHelp_Click(object sender, RoutedEventArgs e) => new CostAnalysisHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// This only hides the control; its data and state stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Closing is handed to a hosting desktop window when there is one. Otherwise the page
        /// removes itself from a ContentControl parent. With neither, nothing happens.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool isSuccess)
        {
            // A failing toast is swallowed so that the status text and indicator are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces this control's page brushes in its resource dictionary for the chosen mode and
        /// stores the mode for bar lists built later.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = ToBrush("#FFFFFF");
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// A new brush is created on every call; an invalid hex string makes ColorConverter throw.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// This runs before any data load and sets the flow direction and all fixed labels and grid
        /// headers from _language.
        /// </summary>
        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = isAr ? "تحليل التكاليف" : "Cost Analysis";
            txtPageSubtitle.Text = isAr ? "تحليل مصروفات التدريب والعائد" : "Training expenses & ROI analysis";
            lblK1.Text = isAr ? "إجمالي التكلفة" : "Total Cost";
            lblK2.Text = isAr ? "تكلفة/دورة" : "Cost/Course";
            lblK3.Text = isAr ? "تكلفة/موظف" : "Cost/Employee";
            lblK4.Text = isAr ? "تكلفة/ساعة" : "Cost/Hour";
            lblK5.Text = isAr ? "الدورات" : "Courses";
            lblK6.Text = isAr ? "أعلى دورة" : "Highest Course";
            lblK7.Text = isAr ? "موظفون مستفيدون" : "Benefited Employees";
            lblDeptCost.Text = isAr ? "🏢 التكلفة حسب القسم" : "🏢 Cost by Department";
            lblProvCost.Text = isAr ? "🏫 التكلفة حسب المزوّد" : "🏫 Cost by Provider";
            lblMonthlyCost.Text = isAr ? "📅 التكلفة الشهرية" : "📅 Monthly Cost";
            lblCatCost.Text = isAr ? "📂 التكلفة حسب التصنيف" : "📂 Cost by Category";
            lblExpensive.Text = isAr ? "🔺 أعلى 5 دورات تكلفة" : "🔺 Top 5 Most Expensive";
            colDept.Header = isAr ? "القسم" : "Department";
            colDCourses.Header = isAr ? "دورات" : "Courses";
            colDEmps.Header = isAr ? "موظفون" : "Employees";
            colDCost.Header = isAr ? "التكلفة" : "Cost";
            colDAvg.Header = isAr ? "متوسط/فرد" : "Avg/Emp";
            colDBar.Header = "%";
            txtStatus.Text = isAr ? "جاهز" : "Ready";
        }
    }
}
