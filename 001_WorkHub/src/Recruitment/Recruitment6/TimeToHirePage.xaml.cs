/*
 * Builds a time-to-hire dashboard. After checking report access, the constructor applies language
 * and theme, then LoadData queries hired candidates. LoadData turns each candidate into a day
 * count from created date to hire date and groups those counts by source, department and hire
 * month. The groups feed four chart builders, which all draw their rows through AddBarRow. The
 * flat HiredRow list backs the grid and is copied into App's shared report arrays when printing.
 * _language picks labels, SQL name columns and flow direction, and _isDarkMode is passed on to the
 * print preview.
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
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment6;

public partial class TimeToHirePage : UserControl, IThemeable
{
    /// <summary>
    /// _language is fixed at construction from App.Language. _isDarkMode changes with ApplyTheme
    /// and is handed to the print preview window.
    /// </summary>
    private readonly int _language; private bool _isDarkMode;
    /// <summary>
    /// Every chart picks its bar colour by index modulo 8, so a ninth bar reuses the first colour.
    /// </summary>
    private static readonly string[] Clrs = { "#06B6D4","#0EA5E9","#22C55E","#D97706","#EC4899","#8B5CF6","#EF4444","#6366F1" };
    /// <summary>
    /// Starts empty, so BtnPrint_Click returns early if access was denied or nothing was loaded.
    /// </summary>
    private List<HiredRow> _hiredData = new();

    public TimeToHirePage()
    {
        InitializeComponent();
        // When RequireReportAccess returns false the constructor stops here. The page then has no
        // language, theme, data or Loaded hook applied.
        if (!PermissionGate.RequireReportAccess(this, "recruitment", true)) return;
        // Button permissions are applied once the control has loaded, not during construction.
        Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");
        _language = App.Language; _isDarkMode = App.IsDarkMode;
        // ApplyLanguage sets the label and column header texts that BtnPrint_Click later copies
        // into the report heading and columns.
        ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
    }

    private void LoadData()
    {
        try
        {
            // cid is used only by BuildStageDuration. en is true when _language is 0, and that
            // case selects the Arabic name column first and the aname department column.
            int cid = App.CompanyId; bool en = _language == 0;
            // ISNULL falls back to the other language's full name when the preferred one is null.
            var name = en ? "ISNULL(c.full_name_ar, c.full_name_en)" : "ISNULL(c.full_name_en, c.full_name_ar)";
            // The hire date column is returned as modified_date. It is the latest hire_date of an
            // employee linked by candidate_code, or the candidate's own modified_date when no
            // employee row links to it. Department comes from one linked employee row, or is
            // empty. Only Hired candidates with a created_date are returned.
            var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT c.candidate_code, {name} as nm, ISNULL(c.source,'') as src,
                           c.created_date,
                           -- ✅ تاريخ التوظيف = تعيين الموظف المنقول من المرشح ثم آخر تغيير للمرشح (التوأم بنفس القاعدة)
                           ISNULL((SELECT TOP 1 CAST(e3.hire_date AS DATETIME) FROM employees e3 WHERE e3.candidate_code=c.candidate_code ORDER BY e3.hire_date DESC), c.modified_date) as modified_date,
                           ISNULL(c.rating,0) as rating,
                           ISNULL(c.experience_years,0) as exp,
                           ISNULL((SELECT TOP 1 d.{(en ? "aname" : "ename")} FROM employees e2 INNER JOIN departments d ON e2.dept_id=d.code
  WHERE e2.candidate_code=c.candidate_code  ),'') as dept   -- ✅ كان e2.emp_code = كود المرشح ⇒ القسم ما بيتلاقاش أبداً
                    FROM candidates c WHERE   c.status='Hired'
                    AND c.created_date IS NOT NULL
                    ORDER BY c.modified_date DESC");
            // Rebuilt from scratch so a repeated load never appends to earlier rows.
            _hiredData = new List<HiredRow>();
            var allDays = new List<int>();
            // Each dictionary maps a group key to the day counts of its hires. The chart builders
            // average these lists.
            var bySource = new Dictionary<string, List<int>>();
            var byDept = new Dictionary<string, List<int>>();
            var byMonth = new Dictionary<string, List<int>>();

            foreach (DataRow r in dt.Rows)
            {
                // created_date cannot be DBNull here because the query filters those rows out.
                var created = Convert.ToDateTime(r["created_date"]);
                // When both hire-date sources are null, today is used, so the duration is measured
                // up to now.
                var hired = r["modified_date"] != DBNull.Value ? Convert.ToDateTime(r["modified_date"]) : DateTime.Today;
                // TotalDays is truncated toward zero. For example, 9.96 elapsed days becomes 9.
                int days = (int)(hired - created).TotalDays;
                // A hire date before the application date is clamped to 0 instead of giving a
                // negative duration.
                if (days < 0) days = 0;
                allDays.Add(days);
                int rating = Convert.ToInt32(r["rating"]);
                // A null or empty source joins a shared Other group, so it still appears in the
                // source chart.
                var src = r["src"]?.ToString() ?? "Other"; if (string.IsNullOrEmpty(src)) src = "Other";

                SolidColorBrush bg, fg;
                // Badge bands: 0–14 days is green, 15–30 is amber and 31 or more is red. For
                // example, 20 days is amber.
                if (days <= 14) { bg = ToBrush("#DCFCE7"); fg = ToBrush("#166534"); }
                else if (days <= 30) { bg = ToBrush("#FEF3C7"); fg = ToBrush("#92400E"); }
                else { bg = ToBrush("#FEE2E2"); fg = ToBrush("#991B1B"); }

                // Dates are formatted yyyy-MM-dd for the grid and the printout. A rating of 3
                // becomes three stars, while 0 or below becomes a dash.
                _hiredData.Add(new HiredRow {
                    name = r["nm"]?.ToString() ?? "", source = src,
                    created_date = created.ToString("yyyy-MM-dd"), hired_date = hired.ToString("yyyy-MM-dd"),
                    days = days, days_display = en ? $"{days} يوم" : $"{days} days", days_bg = bg, days_fg = fg,
                    rating_stars = rating > 0 ? new string('★', rating) : "—"
                });

                if (!bySource.ContainsKey(src)) bySource[src] = new List<int>(); bySource[src].Add(days);
                var deptName = r["dept"]?.ToString() ?? "";
                // Hires with no department are left out of the department chart but still count in
                // every other total.
                if (!string.IsNullOrEmpty(deptName)) { if (!byDept.ContainsKey(deptName)) byDept[deptName] = new List<int>(); byDept[deptName].Add(days); }
                // The yyyy-MM key sorts chronologically as a plain string, which BuildMonthlyTrend
                // relies on.
                var mk = hired.ToString("yyyy-MM");
                if (!byMonth.ContainsKey(mk)) byMonth[mk] = new List<int>(); byMonth[mk].Add(days);
            }

            // KPIs
            double avg = allDays.Count > 0 ? allDays.Average() : 0;
            // With no rows, average, min and max all show 0, because Average, Min and Max would
            // throw on an empty list.
            int min = allDays.Count > 0 ? allDays.Min() : 0;
            int max = allDays.Count > 0 ? allDays.Max() : 0;
            // F0 rounds the average to whole days, so 7.6 is shown as 8.
            txtK1.Text = $"{avg:F0}"; txtK2.Text = min.ToString(); txtK3.Text = max.ToString();
            txtK4.Text = allDays.Count.ToString();

            // Avg application to interview
            try
            {
                // Averages interview_date minus created_date over every interview joined to its
                // candidate, hired or not. A candidate with three interviews therefore counts
                // three times. SQL Server's AVG over the integer DATEDIFF returns an integer.
                var dt2 = DatabaseHelper.ExecuteQuery(@"SELECT AVG(DATEDIFF(DAY, c.created_date, i.interview_date)) as avg_days FROM interviews i INNER JOIN candidates c ON i.candidate_id=c.candidate_code  
  WHERE c.created_date IS NOT NULL AND i.interview_date IS NOT NULL");
                // A null average (no matching interviews) shows a dash, and so does a failed query
                // in the catch below.
                txtK5.Text = dt2.Rows.Count > 0 && dt2.Rows[0][0] != DBNull.Value ? $"{Convert.ToInt32(dt2.Rows[0][0])}" : "—";
            }
            catch { txtK5.Text = "—"; }

            // The charts are drawn from the dictionaries filled above. The grid is bound last, to
            // the rebuilt list.
            BuildBySource(bySource); BuildByDept(byDept); BuildStageDuration(cid); BuildMonthlyTrend(byMonth);
            dgHired.ItemsSource = _hiredData;
        }
        catch { }
    }

    /// <summary>
    /// Draws one bar per source, slowest average first. Widths are scaled so the slowest source
    /// spans about 280 pixels.
    /// </summary>
    private void BuildBySource(Dictionary<string, List<int>> data)
    {
        spBySource.Children.Clear(); int max = 1;
        var avgs = data.Select(kv => (kv.Key, avg: kv.Value.Count > 0 ? kv.Value.Average() : 0)).OrderByDescending(x => x.avg).ToList();
        // max is truncated to int with a floor of 1, which prevents division by zero. Averages
        // 12.7 and 6 give max 12 and widths 296.3 and 140, so the top bar can slightly exceed 280.
        if (avgs.Count > 0) max = (int)Math.Max(avgs.Max(x => x.avg), 1);
        int ci = 0;
        foreach (var (src, avg) in avgs)
        {
            double barW = avg / max * 280; string clr = Clrs[ci % Clrs.Length]; ci++;
            AddBarRow(spBySource, src, barW, $"{avg:F0}", _language == 0 ? "يوم" : "d", clr);
        }
    }

    private void BuildByDept(Dictionary<string, List<int>> data)
    {
        spByDept.Children.Clear(); int max = 1;
        // Uses the same scaling as BuildBySource but keeps only the eight slowest departments.
        var avgs = data.Select(kv => (kv.Key, avg: kv.Value.Count > 0 ? kv.Value.Average() : 0)).OrderByDescending(x => x.avg).Take(8).ToList();
        if (avgs.Count > 0) max = (int)Math.Max(avgs.Max(x => x.avg), 1);
        int ci = 0;
        foreach (var (dept, avg) in avgs)
        {
            double barW = avg / max * 280; string clr = Clrs[ci % Clrs.Length]; ci++;
            // Labels longer than 15 characters are cut to 15 and followed by two dots.
            AddBarRow(spByDept, dept.Length > 15 ? dept.Substring(0, 15) + ".." : dept, barW, $"{avg:F0}", _language == 0 ? "يوم" : "d", clr);
        }
    }

    /// <summary>
    /// Runs four aggregate queries, each averaging the day gap between two recruitment steps, and
    /// charts them against the largest result. The Offer → Accept row measures offer_date to
    /// expiry_date for Accepted offers.
    /// </summary>
    private void BuildStageDuration(int cid)
    {
        spStageDuration.Children.Clear();
        bool en = _language == 0;

        // Avg days between stages
        var stages = new (string label, string query)[]
        {
            (en?"تقديم → مقابلة":"Apply → Interview", "SELECT AVG(DATEDIFF(DAY,c.created_date,i.interview_date)) FROM interviews i INNER JOIN candidates c ON i.candidate_id=c.candidate_code   WHERE   c.created_date IS NOT NULL"),
            (en?"مقابلة → تقييم":"Interview → Eval", "SELECT AVG(DATEDIFF(DAY,i.interview_date,ev.evaluation_date)) FROM interview_evaluations ev INNER JOIN interviews i ON ev.interview_id=i.interview_code  "),
            (en?"تقييم → عرض":"Eval → Offer", "SELECT AVG(DATEDIFF(DAY,ev.evaluation_date,o.offer_date)) FROM job_offers o INNER JOIN candidates c ON o.candidate_id=c.candidate_code  INNER JOIN interviews i ON i.candidate_id=c.candidate_code  INNER JOIN interview_evaluations ev ON ev.interview_id=i.interview_code "),
            (en?"عرض → قبول":"Offer → Accept", "SELECT AVG(DATEDIFF(DAY,o.offer_date,o.expiry_date)) FROM job_offers o WHERE    o.status='Accepted'")
        };

        int max = 1;
        var results = new List<(string label, int days)>();
        foreach (var (label, q) in stages)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(q);
                // A negative average is shown as its magnitude. A null average or an empty result
                // becomes 0.
                int d = dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value ? Math.Abs(Convert.ToInt32(dt.Rows[0][0])) : 0;
                // max starts at 1 and only grows, so the scaling below never divides by zero. A
                // failing query still adds a 0 row, so all four stage labels always appear.
                results.Add((label, d)); if (d > max) max = d;
            }
            catch { results.Add((label, 0)); }
        }

        int ci = 0;
        foreach (var (label, days) in results)
        {
            // Zero-day stages get a 3-pixel stub, and the rest scale against the largest stage.
            // For example, 5 and 20 days give widths of 70 and 280.
            double barW = days > 0 ? days / (double)max * 280 : 3;
            string clr = Clrs[ci % Clrs.Length]; ci++;
            AddBarRow(spStageDuration, label, barW, days.ToString(), _language == 0 ? "يوم" : "d", clr);
        }
    }

    /// <summary>
    /// Keeps the six latest yyyy-MM keys, oldest first, and charts each month's average days.
    /// </summary>
    private void BuildMonthlyTrend(Dictionary<string, List<int>> data)
    {
        spMonthlyTrend.Children.Clear();
        var sorted = data.OrderBy(kv => kv.Key).TakeLast(6).ToList();
        int max = 1;

        // Each month list holds at least one value because keys are created only just before an
        // Add, so Average cannot throw here.
        if (sorted.Count > 0)
            max = (int)Math.Max(sorted.Max(x => x.Value.Average()), 1);

        int ci = 0;

        foreach (var kv in sorted)
        {
            string month = kv.Key;
            double avg = kv.Value.Average();

            double barW = avg / max * 280;
            string clr = Clrs[ci % Clrs.Length];
            ci++;

            AddBarRow(
                spMonthlyTrend,
                month,
                barW,
                $"{avg:F0}",
                _language == 0 ? "يوم" : "d",
                clr);
        }
    }
    /// <summary>
    /// Builds a three-column row: a 90-pixel trimmed label, a star-width column holding the bar,
    /// and a 50-pixel value plus unit. The bar is never narrower than 3 pixels, so near-zero values
    /// stay visible.
    /// </summary>
    private void AddBarRow(StackPanel parent, string label, double barW, string value, string unit, string color)
    {
        var row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

        row.Children.Add(new TextBlock { Text = label, FontSize = 10, Foreground = ToBrush("#475569"), VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis });
        var bar = new Border { Background = ToBrush(color), CornerRadius = new CornerRadius(3), Height = 16, Width = Math.Max(barW, 3), HorizontalAlignment = HorizontalAlignment.Left, Opacity = 0.8 };
        Grid.SetColumn(bar, 1); row.Children.Add(bar);
        var numPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
        numPanel.Children.Add(new TextBlock { Text = value, FontSize = 10, FontWeight = FontWeights.Bold, Foreground = ToBrush(color) });
        numPanel.Children.Add(new TextBlock { Text = " " + unit, FontSize = 8, Foreground = ToBrush("#94A3B8"), VerticalAlignment = VerticalAlignment.Bottom });
        Grid.SetColumn(numPanel, 2); row.Children.Add(numPanel);

        parent.Children.Add(row);
    }

    /// <summary>
    /// Fills App's static report fields from the page and _hiredData, then opens a modal print
    /// preview. The report heading carries the title and the first three KPIs.
    /// </summary>
    private void BtnPrint_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Nothing is printed when no hired rows were loaded.
            if (_hiredData.Count == 0) return; bool en = _language == 0;
            App.doc_orin = "2"; App.rep_hed1 = txtPageTitle.Text;
            App.rep_sub_hed1 = $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text}";
            App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
            // Width, height and label arrays are reset first, so values from any earlier report
            // setup are cleared.
            for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
            for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
            App.rep_cols[1] = colName.Header?.ToString() ?? ""; App.rep_cols[2] = colSource.Header?.ToString() ?? "";
            App.rep_cols[3] = colCreated.Header?.ToString() ?? ""; App.rep_cols[4] = colHired.Header?.ToString() ?? "";
            App.rep_cols[5] = colDays.Header?.ToString() ?? ""; App.rep_cols[6] = colRating.Header?.ToString() ?? "";
            // Only columns 1–6 get a width. The name column is twice as wide as the days and
            // rating columns.
            App.rep_cols_w[1] = 5; App.rep_cols_w[2] = 2.5; App.rep_cols_w[3] = 2.5;
            App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2;
            // Columns 7–26 get zero width, leaving six visible columns.
            for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
            // Every data array is sized one longer than the row count. Only indices 0 to Count-1
            // of data1–data6 are filled, and all other entries stay null.
            int n = _hiredData.Count + 1;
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
            for (int i = 0; i < _hiredData.Count; i++)
            {
                var r = _hiredData[i];
                App.data1[i] = r.name; App.data2[i] = r.source; App.data3[i] = r.created_date;
                App.data4[i] = r.hired_date; App.data5[i] = r.days.ToString(); App.data6[i] = r.rating_stars;
            }
            App.ReportName = txtPageTitle.Text;
            var printWindow = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
            printWindow.ApplyTheme(_isDarkMode);
            printWindow.ShowDialog();
        }
        catch { }
    }

    /// <summary>
    /// Setting Owner is wrapped in a try, so a failure there still lets the help window open.
    /// </summary>
    private void BtnHelp_Click(object s, RoutedEventArgs e) { var h = new TimeToHireHelpWindow(_language); try { h.Owner = Window.GetWindow(this); } catch { } h.ShowDialog(); }
    /// <summary>
    /// Only hides the page. Its data and state stay in place.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
    /// <summary>
    /// Prefers the desktop host's own page closing, then closing the containing window, and as a
    /// last resort clears the parent ContentControl.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e)
    {
        var window = Window.GetWindow(this);
        if (window is desktop dsk) { dsk.CloseCurrentPage(); return; }
        if (window != null) { window.Close(); return; }
        if (Parent is ContentControl cc) cc.Content = null;
    }

    /// <summary>
    /// Sets the grid background and replaces five named brushes in the page resources with dark or
    /// light colours.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        if (isDarkMode)
        {
            mainGrid.Background = ToBrush("#0F172A");
            Resources["PageBackgroundBrush"] = ToBrush("#0F172A"); Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
            Resources["LabelForegroundBrush"] = ToBrush("#94A3B8"); Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
            Resources["BorderBrush"] = ToBrush("#334155");
        }
        else
        {
            mainGrid.Background = ToBrush("#F1F5F9");
            Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
            Resources["LabelForegroundBrush"] = ToBrush("#64748B"); Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            Resources["BorderBrush"] = ToBrush("#E2E8F0");
        }
    }

    /// <summary>
    /// Parses a hex colour string such as #RRGGBB and returns a new brush on every call.
    /// </summary>
    private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// When _language is 0, Arabic text and right-to-left flow are applied. Any other value gives
    /// English text and left-to-right flow.
    /// </summary>
    private void ApplyLanguage()
    {
        bool en = _language == 0;
        FlowDirection = en ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        txtPageTitle.Text = en ? "وقت التوظيف" : "Time to Hire";
        txtPageSubtitle.Text = en ? "تحليل المدة الزمنية لعملية التوظيف" : "Hiring duration analysis";
        lblK1.Text = en ? "متوسط وقت التوظيف" : "Avg Time to Hire";
        lblK2.Text = en ? "أسرع توظيف" : "Fastest Hire";
        lblK3.Text = en ? "أبطأ توظيف" : "Slowest Hire";
        lblK4.Text = en ? "تم التوظيف" : "Total Hired";
        lblK5.Text = en ? "متوسط للمقابلة" : "Avg to Interview";

        string dayUnit = en ? " يوم" : " days";
        // K4 shows a count, so it gets no day unit.
        lblK1Unit.Text = dayUnit; lblK2Unit.Text = dayUnit; lblK3Unit.Text = dayUnit; lblK5Unit.Text = dayUnit;

        lblChart1.Text = en ? "الوقت حسب المصدر" : "Time by Source";
        lblChart2.Text = en ? "الوقت حسب القسم" : "Time by Dept";
        lblChart3.Text = en ? "مدة كل مرحلة" : "Stage Duration";
        lblChart4.Text = en ? "الاتجاه الشهري" : "Monthly Trend";
        lblTable.Text = en ? "تفاصيل الموظفين" : "Hired Details";

        colName.Header = en ? "الاسم" : "Name"; colSource.Header = en ? "المصدر" : "Source";
        colCreated.Header = en ? "تقديم" : "Applied"; colHired.Header = en ? "توظيف" : "Hired";
        colDays.Header = en ? "الأيام" : "Days"; colRating.Header = en ? "التقييم" : "Rating";
    }
}
