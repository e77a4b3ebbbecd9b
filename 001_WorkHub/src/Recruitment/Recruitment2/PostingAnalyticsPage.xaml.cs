/*
 * Builds a recruitment dashboard from every row of the job postings table joined to department
 * names. LoadAnalytics reads the rows into dynamic objects, computes six KPI figures, and passes
 * the same list to four builders: status bars, department bars, monthly bars and a top-ten table.
 * Each builder scales its bars against its own largest count. The print handler later reads the
 * top-ten rows back from the grid and copies them into App's static report fields before opening a
 * print preview. Language and theme are read from App once at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Recruitment.Recruitment2
{
    /// <summary>
    /// One bar in any of the three bar charts. The status and department charts set bar_width, the
    /// monthly chart sets bar_height, and only the department chart fills pct_display.
    /// </summary>
    public class ChartBar
    {
        public string label      { get; set; } = "";
        public int    count      { get; set; }
        public double bar_width  { get; set; } = 0;
        public double bar_height { get; set; } = 0;
        public string pct_display{ get; set; } = "";
        public Brush  color      { get; set; } = null!;
    }

    /// <summary>
    /// One row of the top-postings grid. The print handler also reads these rows back from the grid
    /// as its data source.
    /// </summary>
    public class TopPostingRow
    {
        public int    rank        { get; set; }
        public string job_title   { get; set; } = "";
        public string dept        { get; set; } = "";
        public int    vacancies   { get; set; }
        public int    apps        { get; set; }
        public string rate_display{ get; set; } = "";
        public double rate_bar    { get; set; }
        public Brush  rate_color  { get; set; } = null!;
        public string status_display { get; set; } = "";
        public Brush  status_bg   { get; set; } = null!;
        public Brush  status_fg   { get; set; } = null!;
    }

    public partial class PostingAnalyticsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Captured once in the constructor, so a later change to App.Language does not reach this
        /// page until it is created again. The value 0 selects Arabic text and right-to-left
        /// layout.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Updated by ApplyTheme and passed on to the print preview window so it opens in the same
        /// theme.
        /// </summary>
        private bool         _isDarkMode;

        public PostingAnalyticsPage()
        {
            InitializeComponent();
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When the gate refuses, the constructor returns before labels, theme or data are
            // applied, so the page is left as the XAML defines it.
            if (!Services.PermissionGate.RequireReportAccess(this,
                "recruitment", true)) return;   // لا يملك صلاحية عرض التقارير
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadAnalytics();
        }

        private void LoadAnalytics()
        {
            try
            {
                int compId  = App.CompanyId;
                // The department name column and the job title expression depend on the language.
                // The title prefers the column for the current language and falls back to the
                // other when it is NULL.
                string aCol = _language == 0 ? "aname" : "ename";
                string jCol = _language == 0 ? "ISNULL(p.job_title_ar, p.job_title)" : "ISNULL(p.job_title, p.job_title_ar)";

                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT p.posting_code, {jCol} as job_title,
                           p.status, p.vacancies, ISNULL(p.total_applications,0) as total_apps,
                           p.posting_date, ISNULL(d.{aCol},'') as dept_name
                    FROM job_postings p
                    LEFT JOIN departments d ON p.dept_id=d.code  
                     ");

                // Each row becomes an anonymous object held as dynamic, so the builders must cast
                // members such as apps and status, and a misspelt member fails only at run time.
                // DBNull vacancies and application counts become 0, and a DBNull date becomes
                // null.
                var rows = new List<dynamic>();
                foreach (DataRow r in dt.Rows)
                    rows.Add(new { code=r["posting_code"]?.ToString()??"",title=r["job_title"]?.ToString()??"",
                        status=r["status"]?.ToString()??"Draft",vacancies=r["vacancies"]!=DBNull.Value?Convert.ToInt32(r["vacancies"]):0,
                        apps=r["total_apps"]!=DBNull.Value?Convert.ToInt32(r["total_apps"]):0,
                        posting_date=r["posting_date"]==DBNull.Value?(DateTime?)null:Convert.ToDateTime(r["posting_date"]),
                        dept=r["dept_name"]?.ToString()??"" });

                int total      = rows.Count;
                int totalApps  = rows.Sum(r => (int)r.apps);
                int totalVac   = rows.Sum(r => (int)r.vacancies);
                int openCount  = rows.Count(r => r.status == "Open");
                // The close rate counts both Closed and Cancelled as closed. For example, 10
                // postings with 3 Closed and 1 Cancelled give 4 / 10 * 100 = 40%. The zero checks
                // keep an empty table at 0 instead of dividing by zero.
                int closedCount= rows.Count(r => r.status == "Closed" || r.status == "Cancelled");
                double avgApps = total > 0 ? (double)totalApps / total : 0;
                double closeRt = total > 0 ? (double)closedCount / total * 100 : 0;

                // KPIs
                txtK1.Text = total.ToString();
                txtK2.Text = openCount.ToString();
                txtK3.Text = totalApps.ToString();
                txtK4.Text = totalVac.ToString();
                txtK5.Text = avgApps.ToString("F1");
                txtK6.Text = closeRt.ToString("F0") + "%";

                // Charts
                BuildStatusChart(rows);
                BuildDeptChart(rows);
                BuildMonthlyChart(rows);
                BuildTopPostings(rows);

                // Any exception from the query, a conversion or a builder is caught below and
                // shown as the status message, so the KPIs and charts may be left partly updated.
                UpdateStatus(_language==0 ? $"تم تحليل {total} إعلان" : $"Analyzed {total} postings", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Always produces five bars in a fixed order, one per known status, including bars with a
        /// count of zero. A posting whose status is not one of the five keys is not counted in any
        /// bar.
        /// </summary>
        private void BuildStatusChart(List<dynamic> rows)
        {
            var statuses = new[] {
                ("Draft",    _language==0?"مسودة":"Draft",    "#D97706","#FEF3C7"),
                ("Open",     _language==0?"مفتوح":"Open",     "#22C55E","#DCFCE7"),
                ("OnHold",   _language==0?"معلّق":"On Hold",  "#7C3AED","#F3E8FF"),
                ("Closed",   _language==0?"مغلق":"Closed",    "#4F46E5","#E0E7FF"),
                ("Cancelled",_language==0?"ملغي":"Cancelled", "#EF4444","#FEE2E2"),
            };
            // Starting max at 1 means a table with no postings gives widths of 0 rather than a
            // division by zero.
            int max = 1;
            var data = new List<ChartBar>();
            foreach (var (key, _, _, _) in statuses)
            {
                int c = rows.Count(r => (string)r.status == key);
                if (c > max) max = c;
                // The First lookups return the same tuple the loop is on. Only its display label
                // and bar colour are used here. The fourth value of each tuple is not read in this
                // method.
                data.Add(new ChartBar { label = statuses.First(s=>s.Item1==key).Item2, count = c,
                    color = ToBrush(statuses.First(s=>s.Item1==key).Item3) });
            }
            // Widths are scaled so the largest status fills 180. For example, Open 6 and Draft 3
            // give widths of 180 and 90.
            foreach (var d in data) d.bar_width = max > 0 ? (double)d.count / max * 180 : 0;
            icStatusBars.ItemsSource = data;
        }

        private void BuildDeptChart(List<dynamic> rows)
        {
            // Postings with an empty department name are left out of the groups. Ties in count
            // keep their grouping order, and only the eight largest departments are kept.
            var top = rows.GroupBy(r => (string)r.dept).Where(g => g.Key != "")
                .Select(g => new { dept = g.Key, count = g.Count() })
                .OrderByDescending(g => g.count).Take(8).ToList();
            // The fallback of 1 applies only when there are no groups, and then the loop below
            // does not run.
            int max = top.Count > 0 ? top.Max(d => d.count) : 1;
            int total = rows.Count;
            string[] colors = { "#2563EB","#7C3AED","#0891B2","#D97706","#22C55E","#EF4444","#EC4899","#6366F1" };
            var data = new List<ChartBar>();
            for (int i = 0; i < top.Count; i++)
            {
                // The percentage is taken against all postings, including those left out for
                // having no department, so the shown percentages can add up to less than 100. For
                // example, with 20 postings, a department with 5 shows 25% at width 200, and one
                // with 2 shows 10% at width 80.
                double pct = total > 0 ? (double)top[i].count / total * 100 : 0;
                data.Add(new ChartBar { label = top[i].dept, count = top[i].count,
                    bar_width = (double)top[i].count / max * 200,
                    pct_display = $" ({pct:F0}%)",
                    color = ToBrush(colors[i % colors.Length]) });
            }
            icDeptBars.ItemsSource = data;
        }

        /// <summary>
        /// Counts postings per calendar month over the current month and the eleven before it.
        /// Postings with no date or an older date are not counted.
        /// </summary>
        private void BuildMonthlyChart(List<dynamic> rows)
        {
            var now = DateTime.Now;
            var data = new List<ChartBar>();
            int max = 1;
            var months = new List<(string lbl, int cnt)>();
            // Counting i down from 11 puts the oldest month first and the current month last.
            // AddMonths keeps each step on a real calendar month even at year boundaries.
            for (int i = 11; i >= 0; i--)
            {
                var m   = now.AddMonths(-i);
                // Both year and month must match, so the same month of an earlier year is not
                // merged in.
                int cnt = rows.Count(r => ((DateTime?)r.posting_date) is DateTime d && d.Year == m.Year && d.Month == m.Month);
                // The month abbreviation comes from the current thread culture, not from
                // _language.
                string lbl = m.ToString("MMM");
                months.Add((lbl, cnt));
                if (cnt > max) max = cnt;
            }
            foreach (var (lbl, cnt) in months)
                data.Add(new ChartBar { label = lbl, count = cnt,
                    bar_height = max > 0 ? (double)cnt / max * 100 : 0,
                    color = ToBrush(cnt > 0 ? "#6366F1" : "#CBD5E1") });
            icMonthlyBars.ItemsSource = data;
        }

        private void BuildTopPostings(List<dynamic> rows)
        {
            var top10 = rows.OrderByDescending(r => (int)r.apps).Take(10).ToList();
            // The first row has the most applications because of the descending sort. Clamping to
            // 1 keeps the bar division safe when every posting has zero applications.
            int maxApps = top10.Count > 0 ? Math.Max((int)top10[0].apps, 1) : 1;
            var data = new List<TopPostingRow>();
            for (int i = 0; i < top10.Count; i++)
            {
                var r    = top10[i];
                int apps = (int)r.apps;
                int vacs = (int)r.vacancies;
                // When vacancies are 0 the ratio falls back to the raw application count, and the
                // display shows that count without the "x" suffix. For example, 12 applications
                // for 3 vacancies give 4.0x, which falls in the middle colour band (at least 2 and
                // under 5). If the top posting has 30 applications, its bar is 12 / 30 * 70 = 28.
                double rate_ratio = vacs > 0 ? (double)apps / vacs : apps;
                var (bg, fg, stText) = GetStatusStyle((string)r.status);
                data.Add(new TopPostingRow {
                    rank        = i + 1,
                    job_title   = (string)r.title,
                    dept        = (string)r.dept,
                    vacancies   = vacs,
                    apps        = apps,
                    rate_display= vacs > 0 ? $"{rate_ratio:F1}x" : $"{apps}",
                    rate_bar    = (double)apps / maxApps * 70,
                    rate_color  = rate_ratio >= 5 ? ToBrush("#22C55E") : rate_ratio >= 2 ? ToBrush("#3B82F6") : ToBrush("#94A3B8"),
                    status_display = stText,
                    status_bg   = bg,
                    status_fg   = fg
                });
            }
            dgTop.ItemsSource = data;
        }

        /// <summary>
        /// Any status outside the five known keys falls through to a neutral pair of colours and
        /// shows the raw status text unchanged.
        /// </summary>
        private (SolidColorBrush bg, SolidColorBrush fg, string text) GetStatusStyle(string st)
        {
            bool ar = _language == 0;
            return st switch {
                "Draft"    => (ToBrush("#FEF3C7"), ToBrush("#92400E"), ar?"مسودة":"Draft"),
                "Open"     => (ToBrush("#DCFCE7"), ToBrush("#166534"), ar?"مفتوح":"Open"),
                "Closed"   => (ToBrush("#E0E7FF"), ToBrush("#3730A3"), ar?"مغلق":"Closed"),
                "OnHold"   => (ToBrush("#F3E8FF"), ToBrush("#581C87"), ar?"معلّق":"On Hold"),
                "Cancelled"=> (ToBrush("#FEE2E2"), ToBrush("#991B1B"), ar?"ملغي":"Cancelled"),
                _          => (ToBrush("#F1F5F9"), ToBrush("#475569"), st)
            };
        }

        /// <summary>
        /// Works only after BuildTopPostings has filled dgTop. It copies that grid into App's
        /// shared report fields, which the preview window then reads, so every field is reset here
        /// first to clear values left by an earlier report.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var rows = dgTop.ItemsSource as List<TopPostingRow>;
                if (rows == null || rows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The subtitle reuses the KPI text blocks, so it shows the figures from the last
                // successful load.
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = _language==0?
                    $"الإجمالي: {txtK1.Text} | مفتوح: {txtK2.Text} | طلبات: {txtK3.Text} | شواغر: {txtK4.Text}":
                    $"Total: {txtK1.Text} | Open: {txtK2.Text} | Apps: {txtK3.Text} | Vacancies: {txtK4.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i]=0;App.rep_cols_wl[i]=0;App.rep_cols_l2[i]=0;App.rep_cols_wl2[i]=0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // Six columns are printed: rank, title, department, vacancies, applications and
                // status. The rate column is not printed, and columns 7 to 26 are given a width of
                // 0.
                App.rep_cols[1]=$"#";App.rep_cols[2]=colTTitle.Header?.ToString()??"";App.rep_cols[3]=colTDept.Header?.ToString()??"";
                App.rep_cols[4]=colTVac.Header?.ToString()??"";App.rep_cols[5]=colTApps.Header?.ToString()??"";
                App.rep_cols[6]=colTStatus.Header?.ToString()??"";App.rep_cols_w[1]=1.5;App.rep_cols_w[2]=7;
                App.rep_cols_w[3]=4;
                App.rep_cols_w[4]=2.5;App.rep_cols_w[5]=2.5;App.rep_cols_w[6]=2.5;
                for (int i=7;i<=26;i++){App.rep_cols_h[i]=-10;App.rep_cols_w[i]=0;}
                // Each array is sized one larger than the number of rows, and only the first
                // rows.Count entries are filled below. Every dataN, datasignatureN and datalastN
                // array is replaced, so nothing from an earlier report remains.
                int rc=rows.Count+1;
                App.data1=new string[rc];App.data2=new string[rc];App.data3=new string[rc];App.data4=new string[rc];
                App.data5=new string[rc];App.data6=new string[rc];App.data7=new string[rc];App.data8=new string[rc];
                App.data9=new string[rc];App.data10=new string[rc];App.data11=new string[rc];App.data12=new string[rc];
                App.data13=new string[rc];App.data14=new string[rc];App.data15=new string[rc];App.data16=new string[rc];
                App.data17=new string[rc];App.data18=new string[rc];App.data19=new string[rc];App.data20=new string[rc];
                App.data21=new string[rc];App.data22=new string[rc];App.data23=new string[rc];App.data24=new string[rc];
                App.data25=new string[rc];App.data26=new string[rc];
                App.datasignature1=new string[rc];App.datasignature2=new string[rc];App.datasignature3=new string[rc];
                App.datasignature4=new string[rc];App.datasignature5=new string[rc];App.datasignature6=new string[rc];
                App.datasignature7=new string[rc];App.datasignature8=new string[rc];App.datasignature9=new string[rc];
                App.datasignature10=new string[rc];App.datasignature11=new string[rc];App.datasignature12=new string[rc];
                App.datasignature13=new string[rc];App.datasignature14=new string[rc];
                App.datalast1=new string[rc];App.datalast2=new string[rc];App.datalast3=new string[rc];
                App.datalast4=new string[rc];App.datalast5=new string[rc];App.datalast6=new string[rc];
                App.datalast7=new string[rc];App.datalast8=new string[rc];App.datalast9=new string[rc];
                App.datalast10=new string[rc];App.datalast11=new string[rc];App.datalast12=new string[rc];
                App.datalast13=new string[rc];App.datalast14=new string[rc];
                App.data_back_color=new System.Drawing.Color[rc];App.data_Fore_color=new System.Drawing.Color[rc];
                for (int k = 0; k < rows.Count; k++)
                {
                    var r = rows[k];
                    App.data1[k]=r.rank.ToString();App.data2[k]=r.job_title;App.data3[k]=r.dept;
                    App.data4[k]=r.vacancies.ToString();App.data5[k]=r.apps.ToString();App.data6[k]=r.status_display;
                }
                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview is closed.
                var w = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                w.ApplyTheme(_isDarkMode); w.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadAnalytics();
        /// <summary>
        /// Only hides the page. It stays loaded, and its data is kept until the next refresh.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object sender, RoutedEventArgs e) => Windows.ScreenHelp.Show(this, null);

        /// <summary>
        /// First lets the desktop host close the page. If the host is some other window, that
        /// window is closed. With no window, the page is removed from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window is desktop d) { d.CloseCurrentPage(); return; }
            if (window != null) { window.Close(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the status text and indicator below are still updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the brushes stored under fixed keys in this control's Resources, and sets
        /// mainGrid's background directly as well. It also records the mode for the print preview.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background         = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"]  = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"]  = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"]          = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background         = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"]  = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"]  = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"]          = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// ColorConverter throws on a string it cannot parse, and any hex value used in this class
        /// goes through here.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction and every fixed label, including the grid headers that the print
        /// handler copies as report column titles.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text    = ar ? "تحليلات الإعلانات" : "Posting Analytics";
            txtPageSubtitle.Text = ar ? "لوحة تحليل أداء الإعلانات الوظيفية" : "Job posting performance dashboard";
            lblK1.Text = ar ? "إجمالي الإعلانات" : "Total Postings";
            lblK2.Text = ar ? "مفتوح" : "Open";
            lblK3.Text = ar ? "إجمالي الطلبات" : "Total Applications";
            lblK4.Text = ar ? "إجمالي الشواغر" : "Total Vacancies";
            lblK5.Text = ar ? "معدل الطلبات/إعلان" : "Avg Apps/Posting";
            lblK6.Text = ar ? "نسبة الإغلاق" : "Close Rate";
            lblChart1.Text  = ar ? "توزيع الحالات" : "Status Distribution";
            lblChart2.Text  = ar ? "الإعلانات حسب القسم" : "Postings by Department";
            lblChart3.Text  = ar ? "الإعلانات الشهرية (آخر 12 شهر)" : "Monthly Postings (Last 12 Months)";
            lblChart4.Text  = ar ? "أعلى الإعلانات من حيث الطلبات" : "Top Postings by Applications";
            colTRank.Header   = ar ? "#" : "#";
            colTTitle.Header  = ar ? "المسمى" : "Title";
            colTDept.Header   = ar ? "القسم" : "Dept";
            colTVac.Header    = ar ? "شواغر" : "Vac";
            colTApps.Header   = ar ? "طلبات" : "Apps";
            colTRate.Header   = ar ? "معدل" : "Rate";
            colTStatus.Header = ar ? "الحالة" : "Status";
            txtStatus.Text    = ar ? "جاهز" : "Ready";
        }
    }
}
