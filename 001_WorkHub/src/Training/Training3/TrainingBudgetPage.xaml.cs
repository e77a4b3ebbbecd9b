/*
 * Shows a yearly training budget page. For the year picked in the combo box it totals course costs
 * by department, adds a configured allocation and the cost of approved requests, then fills
 * summary cards, a two-layer progress bar and a department grid. LoadData is the single refresh
 * path; the year selector and the allocation dialog both call it. It rebuilds _rows, which export
 * and print read afterwards. Each row's display strings come from ApplyRowBarStyle during
 * LoadData, so export and print rely on that pass having run. Printing hands data over through
 * static report fields on App.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Work_Hub;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Training.Training3
{
    public partial class TrainingBudgetPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language code read once at construction; 0 selects Arabic text and right-to-left layout,
        /// any other value English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Year used by every query; it starts at the current year and changes only through the
        /// year combo box.
        /// </summary>
        private int _selectedYear;
        /// <summary>
        /// Department rows from the last successful LoadData; export and print refuse to run while
        /// it is empty.
        /// </summary>
        private List<BudgetDeptRow> _rows = new();

        public TrainingBudgetPage()
        {
            InitializeComponent();
            // When access is denied the constructor stops here, so language, theme, years and data
            // are never loaded and _language keeps its default.
            if (!Services.PermissionGate.RequireAccess(this, "training", autoClose: true)) return;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "training");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _selectedYear = DateTime.Today.Year;

            // Text is applied before LoadData, so the final status message comes from the load
            // result rather than the initial "Ready".
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadYears();
            LoadData();
        }

        // ── Init ─────────────────────────────────────────────────

        private void LoadYears()
        {
            // Offers the current year and the five before it, newest first, with the int year in
            // Tag; CmbYear_Changed reads the Tag, not the text.
            int curYear = DateTime.Today.Year;
            cmbYear.Items.Clear();
            for (int y = curYear; y >= curYear - 5; y--)
                cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y });
            // Index 0 matches _selectedYear's starting value; a SelectionChanged raised here
            // during construction is ignored by the IsLoaded guard.
            cmbYear.SelectedIndex = 0;
        }

        // ── Load ──────────────────────────────────────────────────

        private void LoadData()
        {
            try
            {
                // Department names come from the Arabic or English column. Employees without a
                // matching department, and courses with no enrollments, fall into one localized
                // unassigned group.
                string nameField = _language == 0 ? "aname" : "ename";
                // GetBudgetAllocation returns 0 when the year has no training_budget rows or the
                // query fails; that 0 later triggers the fallback to the summed department totals.
                int companyId = App.CompanyId;

                // Budget allocation from the budget table (or sum of dept budgets)
                decimal allocated = GetBudgetAllocation(companyId);

                // Spent = completed or in-progress courses in the selected year
                var dtSpent = DatabaseHelper.ExecuteQuery($@"
                    SELECT ISNULL(d.{nameField}, N'{(_language == 0 ? "غير محدد" : "Unassigned")}') as dept_name,
                           d.code as dept_id,
                           COUNT(DISTINCT c.Id) as courses,
                           COUNT(DISTINCT en.emp_id) as emps,
                           SUM(CASE WHEN c.status IN ('Completed','InProgress')
                               THEN ISNULL(c.total_cost,0) * 1.0 / ISNULL(cnt.n,1) ELSE 0 END) as spent,
                           SUM(ISNULL(c.total_cost,0) * 1.0 / ISNULL(cnt.n,1)) as total_budget
                    FROM training_courses c
                    LEFT JOIN (SELECT course_id, COUNT(*) as n FROM training_enrollments GROUP BY course_id) cnt ON c.course_code=cnt.course_id
                    LEFT JOIN training_enrollments en ON c.course_code=en.course_id
                    LEFT JOIN employees e ON en.emp_id=e.emp_code
                    LEFT JOIN departments d ON e.dept_id=d.code
                    WHERE   YEAR(c.start_date)={_selectedYear}
                    GROUP BY d.{nameField}, d.code
                    ORDER BY spent DESC");

                // Each query row is one department. A course's total_cost is divided by its
                // enrollment count, and that share is added once per enrolled employee: a 900
                // course with 3 enrollees adds 300 to each enrollee's department. total_budget
                // counts every course starting in the year; spent counts only Completed or
                // InProgress ones.
                decimal totalSpent = 0;
                decimal totalAllocated = 0;
                _rows = new List<BudgetDeptRow>();

                foreach (DataRow r in dtSpent.Rows)
                {
                    // NULL sums, for departments whose courses carry no cost, become 0 so the
                    // running totals stay numeric.
                    decimal spent     = r["spent"] != DBNull.Value ? Convert.ToDecimal(r["spent"]) : 0;
                    decimal totBudget = r["total_budget"] != DBNull.Value ? Convert.ToDecimal(r["total_budget"]) : 0;
                    totalSpent     += spent;
                    totalAllocated += totBudget;

                    // Rows keep the query order, highest spent first; display strings, bar width
                    // and color are filled later by ApplyRowBarStyle.
                    _rows.Add(new BudgetDeptRow
                    {
                        dept_name   = r["dept_name"]?.ToString() ?? "—",
                        course_count= r["courses"] != DBNull.Value ? Convert.ToInt32(r["courses"]) : 0,
                        emp_count   = r["emps"] != DBNull.Value ? Convert.ToInt32(r["emps"]) : 0,
                        allocated   = totBudget,
                        spent       = spent,
                        remaining   = totBudget - spent
                    });
                }

                // Use configured allocation or sum of department budgets
                if (allocated == 0) allocated = totalAllocated > 0 ? totalAllocated : 1;
                // By here allocated is nonzero: the configured amount, else the summed department
                // budgets, else 1, so the utilization division below always has a divisor.
                decimal pendingCost = GetPendingCost(companyId);
                // Approved request costs are reserved against the budget, so remaining can go
                // negative. Allocated 10,000, spent 6,000 and pending 2,500 give 1,500 remaining
                // and 60% utilization, since pending is not counted in utilization.
                decimal remaining   = allocated - totalSpent - pendingCost;
                double utilPct      = allocated > 0 ? (double)(totalSpent / allocated) * 100 : 0;

                // Update cards
                txtKAllocated.Text = allocated.ToString("N0");
                txtKSpent.Text     = totalSpent.ToString("N0");
                txtKRemaining.Text = remaining.ToString("N0");
                txtKPending.Text   = pendingCost.ToString("N0");
                // The card shows a whole percent and the progress label one decimal, both from the
                // same utilPct.
                txtKUtil.Text      = $"{utilPct:F0}%";
                txtProgressPct.Text= $"{utilPct:F1}%";

                // Update progress bar
                UpdateProgressBar(allocated, totalSpent, pendingCost, utilPct);

                // Build bar width for each row
                foreach (var row in _rows)
                    ApplyRowBarStyle(row);

                // ItemsSource is assigned only after every row has been styled, so the grid
                // receives finished display values.
                dgBudget.ItemsSource = _rows;
                UpdateStatus(_language == 0
                    ? $"ميزانية {_selectedYear} — {_rows.Count} أقسام"
                    : $"{_selectedYear} budget — {_rows.Count} departments", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Sums all allocated_amount rows for the selected year; errors are swallowed and, like an
        /// empty table, yield 0.
        /// </summary>
        private decimal GetBudgetAllocation(int companyId)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT SUM(allocated_amount) as total FROM training_budget 
                    WHERE   budget_year={_selectedYear}");
                
                // SUM over no rows returns a single NULL row, which this check turns into 0.
                if (dt.Rows.Count > 0 && dt.Rows[0]["total"] != DBNull.Value)
                    return Convert.ToDecimal(dt.Rows[0]["total"]);
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Totals estimated_cost of requests with status 'Approved' whose request_date falls in the
        /// selected year; failures return 0 so the page still loads.
        /// </summary>
        private decimal GetPendingCost(int companyId)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT SUM(estimated_cost) as pc FROM training_requests
                    WHERE   status='Approved' AND YEAR(request_date)={_selectedYear}");
                if (dt.Rows.Count > 0 && dt.Rows[0]["pc"] != DBNull.Value)
                    return Convert.ToDecimal(dt.Rows[0]["pc"]);
            }
            catch { }
            return 0;
        }

        private void UpdateProgressBar(decimal allocated, decimal spent,
            decimal pending, double utilPct)
        {
            // Both bars share a 700-pixel scale. The spent bar covers spent's share of allocated,
            // and the pending bar spans spent plus pending, so its extra length beyond the spent
            // bar matches the pending amount. With 6,000 spent and 2,500 pending out of 10,000,
            // the bars are 420 and 595 pixels.
            double barMax = 700;
            double spentW   = allocated > 0 ? Math.Min((double)(spent / allocated) * barMax, barMax) : 0;
            double pendingW = allocated > 0 ? Math.Min((double)((spent + pending) / allocated) * barMax, barMax) : 0;

            // Max with 0 stops negative amounts from producing a negative Width, which WPF does
            // not accept.
            barSpent.Width   = Math.Max(spentW, 0);
            barPending.Width = Math.Max(pendingW, 0);

            // Color based on utilization
            var (utilColor, barColor) = utilPct > 90
                ? ("#EF4444", "#EF4444")
                : utilPct > 70
                    ? ("#F59E0B", "#F59E0B")
                    : ("#3B82F6", "#7E22CE");

            // Above 90% both labels take the first color and above 70% the second; otherwise the
            // card and the progress label get different colors. For example, 75% picks the middle
            // tier.
            txtKUtil.Foreground = ToBrush(utilColor);
            txtProgressPct.Foreground = ToBrush(barColor);
        }

        /// <summary>
        /// Fills a row's display strings and bar from its own allocated and spent, independent of
        /// the page-wide allocation. Allocated 4,000 and spent 3,400 give 85%, a 102-pixel bar and
        /// the middle color tier; past 100% the bar stays capped at 120.
        /// </summary>
        private static void ApplyRowBarStyle(BudgetDeptRow row)
        {
            // A department with no course cost shows 0% instead of dividing by zero.
            double pct = row.allocated > 0 ? (double)(row.spent / row.allocated) * 100 : 0;
            row.allocated_display = row.allocated.ToString("N0");
            row.spent_display     = row.spent.ToString("N0");
            row.remaining_display = row.remaining.ToString("N0");
            row.util_pct          = $"{pct:F0}%";

            // Bar width (0-120px)
            row.bar_width = Math.Min(Math.Max((pct / 100.0) * 120, 0), 120);

            // Color
            row.bar_color = pct > 90
                ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,239,68,68))
                : pct > 70
                    ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,245,158,11))
                    : new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,34,197,94));
        }

        // ── Export ────────────────────────────────────────────────

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is written when the last load produced no rows.
                if (_rows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات للتصدير" : "No data to export", false); return; }
                bool isAr = _language == 0;
                var lines = new List<string>
                {
                    isAr ? "ميزانية التدريب" : "Training Budget",
                    $"{_selectedYear} | {(isAr?"المخصص":"Allocated")}: {txtKAllocated.Text} | {(isAr?"المصروف":"Spent")}: {txtKSpent.Text} | {(isAr?"المتبقي":"Remaining")}: {txtKRemaining.Text}",
                    ""
                };
                // The column order of this header must match the order of values in the row lines
                // below.
                lines.Add(isAr ? "القسم\tدورات\tموظفون\tالمخصص\tالمصروف\tالمتبقي\tالاستخدام"
                               : "Dept\tCourses\tEmps\tAllocated\tSpent\tRemaining\tUtil");
                foreach (var row in _rows)
                    lines.Add($"{row.dept_name}\t{row.course_count}\t{row.emp_count}\t{row.allocated_display}\t{row.spent_display}\t{row.remaining_display}\t{row.util_pct}");

                // The file goes to the Desktop, named by year; WriteAllLines replaces any existing
                // file of that name. Header totals reuse the formatted card texts.
                string path = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    $"TrainingBudget_{_selectedYear}.txt");
                System.IO.File.WriteAllLines(path, lines, System.Text.Encoding.UTF8);
                UpdateStatus((isAr ? "تم التصدير: " : "Exported: ") + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── Print ─────────────────────────────────────────────────

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_rows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات للطباعة" : "No data to print", false); return; }
                bool isAr = _language == 0;

                // Report content is handed over through static App fields, which keep whatever an
                // earlier report left in them, so they are all reset here before this report's
                // headings and columns are set.
                App.doc_orin      = "1";
                App.rep_hed1      = isAr ? $"ميزانية التدريب — {_selectedYear}" : $"Training Budget — {_selectedYear}";
                App.rep_sub_hed1  = isAr
                    ? $"المخصص: {txtKAllocated.Text} | المصروف: {txtKSpent.Text} | المتبقي: {txtKRemaining.Text} | الاستخدام: {txtKUtil.Text}"
                    : $"Allocated: {txtKAllocated.Text} | Spent: {txtKSpent.Text} | Remaining: {txtKRemaining.Text} | Util: {txtKUtil.Text}";
                App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";

                for (int i = 1; i <= 9; i++)  App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i]=0; App.ssrep_cols_h[i]=-30; App.srep_cols[i]=""; }
                for (int i = 0; i <= 2; i++)  { App.rep_cols_l[i]=0; App.rep_cols_wl[i]=0; App.rep_cols_l2[i]=0; App.rep_cols_wl2[i]=0; }
                for (int i = 1; i <= 6; i++)   App.rep_cols_h[i] = 0;

                int cc = 8; // columns: dept, courses, emps, allocated, spent, remaining, util
                App.rep_cols[1]=isAr?"القسم":"Department"; App.rep_cols[2]=isAr?"دورات":"Courses";
                App.rep_cols[3]=isAr?"موظفون":"Employees"; App.rep_cols[4]=isAr?"المخصص":"Allocated";
                App.rep_cols[5]=isAr?"المصروف":"Spent"; App.rep_cols[6]=isAr?"المتبقي":"Remaining"; App.rep_cols[7]=isAr?"الاستخدام":"Utilization";
                App.rep_cols_w[1]=4; App.rep_cols_w[2]=2; App.rep_cols_w[3]=3; App.rep_cols_w[4]=3; App.rep_cols_w[5]=3; App.rep_cols_w[6]=3; App.rep_cols_w[7]=2;
                // Columns 1–7 get headings and relative widths; columns 8 through 26 get zero
                // width and a height of -10.
                for (int i = cc; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Arrays hold one slot more than the row count. Only data1–data7 receive values;
                // every other array is created empty at the same size.
                int count = _rows.Count + 1;
                App.data1=new string[count]; App.data2=new string[count]; App.data3=new string[count];
                App.data4=new string[count]; App.data5=new string[count]; App.data6=new string[count]; App.data7=new string[count]; App.data8=new string[count]; App.data9=new string[count];
                App.data10=new string[count]; App.data11=new string[count]; App.data12=new string[count]; App.data13=new string[count];
                App.data14=new string[count]; App.data15=new string[count]; App.data16=new string[count]; App.data17=new string[count];
                App.data18=new string[count]; App.data19=new string[count]; App.data20=new string[count]; App.data21=new string[count];
                App.data22=new string[count]; App.data23=new string[count]; App.data24=new string[count]; App.data25=new string[count]; App.data26=new string[count];
                App.datasignature1=new string[count]; App.datasignature2=new string[count]; App.datasignature3=new string[count];
                App.datasignature4=new string[count]; App.datasignature5=new string[count]; App.datasignature6=new string[count]; App.datasignature7=new string[count];
                App.datasignature8=new string[count]; App.datasignature9=new string[count]; App.datasignature10=new string[count]; App.datasignature11=new string[count];
                App.datasignature12=new string[count]; App.datasignature13=new string[count]; App.datasignature14=new string[count];
                App.datalast1=new string[count]; App.datalast2=new string[count]; App.datalast3=new string[count]; App.datalast4=new string[count]; App.datalast5=new string[count]; App.datalast6=new string[count]; App.datalast7=new string[count]; App.datalast8=new string[count]; App.datalast9=new string[count];
                App.datalast10=new string[count]; App.datalast11=new string[count]; App.datalast12=new string[count]; App.datalast13=new string[count]; App.datalast14=new string[count];
                App.data_back_color=new System.Drawing.Color[count]; App.data_Fore_color=new System.Drawing.Color[count];

                for (int i = 0; i < _rows.Count; i++)
                {
                    var row=_rows[i];
                    App.data1[i]=row.dept_name; App.data2[i]=row.course_count.ToString(); App.data3[i]=row.emp_count.ToString();
                    App.data4[i]=row.allocated_display; App.data5[i]=row.spent_display; App.data6[i]=row.remaining_display; App.data7[i]=row.util_pct;
                }
                App.ReportName = App.rep_hed1;
                // ShowDialog blocks until the preview closes, so the status update below runs
                // after that.
                var preview = new PrintPreviewWindow("Store_code", App.rep_hed1);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
                UpdateStatus(isAr ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── Events ───────────────────────────────────────────────

        private void BtnAlloc_Click(object sender, RoutedEventArgs e)
        {
            // The allocation dialog is modal, and LoadData runs after it closes however it was
            // closed, so allocations saved for this year show at once.
            var win = new TrainingBudgetAllocWindow(_selectedYear)
            { Owner = Window.GetWindow(this) };
            win.ShowDialog();
            LoadData();
        }

        private void CmbYear_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the page is loaded are ignored; the constructor's
            // own LoadData covers the first load.
            if (!IsLoaded) return;
            // Only a ComboBoxItem whose Tag is an int, as LoadYears builds them, changes the year
            // and reloads.
            if (cmbYear.SelectedItem is ComboBoxItem item && item.Tag is int y)
            { _selectedYear = y; LoadData(); }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
            => new TrainingBudgetHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();

        // ── Window Controls ───────────────────────────────────────

        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Hidden;

        /// <summary>
        /// Inside the desktop host window, the host closes the page; elsewhere the page removes
        /// itself from its ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool isSuccess)
        {
            // Toast failures are ignored, so the inline status text and indicator still update.
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (System.Windows.Media.Color)ColorConverter.ConvertFromString(
                    isSuccess ? "#22C55E" : "#EF4444"));
        }

        // ── Theme + Language ──────────────────────────────────────

        public void ApplyTheme(bool isDarkMode)
        {
            // The mode is stored so the print preview opens in the same theme. Brushes are
            // replaced under fixed resource keys on this page, and the main grid background is set
            // directly.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"]  = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"]  = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"]          = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"]  = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"]  = new SolidColorBrush(
                    (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFFFFF"));
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"]          = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Parses a hex color string through ColorConverter; an unparsable string throws.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) =>
            new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            // Language 0 flips the whole page to right-to-left along with the Arabic text.
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text    = isAr ? "ميزانية التدريب" : "Training Budget";
            txtPageSubtitle.Text = isAr ? "تتبع المصروفات والميزانية المخصصة" : "Track expenses & allocated budget";
            lblKAllocated.Text   = isAr ? "المخصص"    : "Allocated";
            lblKSpent.Text       = isAr ? "المصروف"   : "Spent";
            lblKRemaining.Text   = isAr ? "المتبقي"   : "Remaining";
            lblKPending.Text     = isAr ? "معلق"      : "Pending";
            lblKUtil.Text        = isAr ? "نسبة الاستخدام" : "Utilization";
            lblProgress.Text     = isAr ? "استهلاك الميزانية" : "Budget Consumption";
            lgSpent.Text         = isAr ? "مصروف" : "Spent";
            lgPending.Text       = isAr ? "معلق"  : "Pending";
            lgRemaining.Text     = isAr ? "متبقي" : "Remaining";
            lblDeptBreakdown.Text= isAr ? "📊 توزيع المصروفات حسب القسم" : "📊 Spending by Department";
            colDept.Header       = isAr ? "القسم"    : "Department";
            colCourses.Header    = isAr ? "دورات"    : "Courses";
            colEmps.Header       = isAr ? "موظفون"   : "Employees";
            colAllocated.Header  = isAr ? "المخصص"   : "Allocated";
            colSpent.Header      = isAr ? "المصروف"  : "Spent";
            colRemain.Header     = isAr ? "المتبقي"  : "Remaining";
            colBar.Header        = isAr ? "الاستخدام" : "Utilization";
            txtStatus.Text       = isAr ? "جاهز" : "Ready";
        }
    }
}
