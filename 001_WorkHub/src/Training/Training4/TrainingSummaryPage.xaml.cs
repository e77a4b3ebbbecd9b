/*
 * Builds a yearly training dashboard: for the selected start-date year it runs aggregate SQL
 * queries over training courses, enrollments, departments, providers and categories, and renders
 * the results as KPI texts plus bar rows and ranked lists built in code. The constructor sets
 * language and theme, fills the year combo, then calls LoadData. LoadData runs the KPI query
 * first, because the status bars divide by the course total it stores in a field. Picking a year
 * reloads every section, export writes the KPI texts to a desktop text file, and print fills
 * App-wide report fields and arrays before opening a modal preview. Language 0 selects Arabic
 * texts and the aname columns, and any other value selects English and ename.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Training.Training4;

public partial class TrainingSummaryPage : UserControl, IThemeable
{
    /// <summary>
    /// Read once in the constructor from App.Language; 0 means Arabic with right-to-left flow,
    /// anything else means English.
    /// </summary>
    private readonly int _language;
    /// <summary>
    /// Updated by ApplyTheme and read by BuildRankList for the name text color, so rank lists keep
    /// the color in force when they were built until the next LoadData.
    /// </summary>
    private bool _isDarkMode;
    /// <summary>
    /// Starts at the current year and is changed only by CmbYear_Changed; every query filter, the
    /// status text, the export file name and the print header use it.
    /// </summary>
    private int _selectedYear;

    /// <summary>
    /// Set by LoadKPIs and reused later: _totalCourses scales the status bars, and all of these
    /// values feed the print subheader.
    /// </summary>
    private int _totalCourses, _completedCourses, _totalEnrolled;
    private decimal _totalHours, _totalCost;
    /// <summary>
    /// Percentage from 0 to 100 of courses whose status is Completed; for example 2 of 3 gives
    /// 66.67, shown as "67%" through the F0 format.
    /// </summary>
    private double _completionPct;

    /// <summary>
    /// Indexed modulo its 12 entries: months use their zero-based month index and rank lists use
    /// the rank, so each of the 12 months gets a different entry.
    /// </summary>
    private static readonly string[] BarColors =
        { "#0F766E","#7E22CE","#3B82F6","#F59E0B","#EF4444","#EC4899",
          "#8B5CF6","#06B6D4","#84CC16","#F97316","#6366F1","#14B8A6" };

    /// <summary>
    /// Markers for ranks 0 to 4; BuildRankList shows the plain number rank+1 for any later rank.
    /// </summary>
    private static readonly string[] Medals = { "\U0001f947", "\U0001f948", "\U0001f949", "4\uFE0F\u20E3", "5\uFE0F\u20E3" };

    /// <summary>
    /// Maps a stored status value (en) to its Arabic label and its foreground and background
    /// colors; GetStatusConfig matches it by exact, case-sensitive comparison.
    /// </summary>
    private static readonly (string en, string ar, string fg, string bg)[] StatusConfig =
    {
        ("Planned","مخطط","#3B82F6","#DBEAFE"),
        ("InProgress","جاري","#F59E0B","#FEF3C7"),
        ("Completed","مكتمل","#22C55E","#DCFCE7"),
        ("Cancelled","ملغي","#EF4444","#FEE2E2"),
    };

    public TrainingSummaryPage()
    {
        InitializeComponent();
        // When report access is refused the constructor stops here, so the year list, theme,
        // language texts and data are never set up.
        if (!Services.PermissionGate.RequireReportAccess(this, "training", true)) return;
        // Button permissions are applied on Loaded, after the XAML elements exist in the visual
        // tree.
        Loaded += (_, _) => Services.PermissionGate.ApplyToButtons(this, "training");
        _language = App.Language;
        _isDarkMode = App.IsDarkMode;
        _selectedYear = DateTime.Today.Year;
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
        // Setting SelectedIndex inside LoadYears can raise CmbYear_Changed, but that handler
        // returns while IsLoaded is false, so the data load happens only once, on the next line.
        LoadYears();
        LoadData();
    }

    #region Year

    /// <summary>
    /// Adds six entries, from the current year Y down to Y-5, each with the int year in Tag for
    /// CmbYear_Changed, and selects the first (current) year.
    /// </summary>
    private void LoadYears()
    {
        var year = DateTime.Today.Year;
        cmbYear.Items.Clear();
        for (var y = year; y >= year - 5; y--)
            cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y });
        cmbYear.SelectedIndex = 0;
    }

    #endregion

    #region Data

    /// <summary>
    /// Runs the seven section loaders in order. An exception stops the remaining loaders and shows
    /// its message in the status bar, so sections after the failing one keep their previous
    /// content.
    /// </summary>
    private void LoadData()
    {
        try
        {
            // Column holding the localized name, spliced into the SQL of the four queries that
            // return names.
            var jn = _language == 0 ? "aname" : "ename";
            var cid = App.CompanyId;
            var yr = _selectedYear;

            LoadKPIs(cid, yr);
            LoadStatusBreakdown(cid, yr);
            LoadMonthlyTrend(cid, yr);
            LoadTopCourses(cid, yr, jn);
            LoadTopDepartments(cid, yr, jn);
            LoadTopProviders(cid, yr, jn);
            LoadCategories(cid, yr, jn);

            UpdateStatus(_language == 0 ? $"ملخص {_selectedYear} — {_totalCourses} دورة" : $"{_selectedYear} Summary — {_totalCourses} courses", true);
        }
        catch (Exception ex)
        {
            UpdateStatus(ex.Message, false);
        }
    }



    /// <summary>
    /// Returns one aggregate row; over zero matching rows COUNT gives 0 while the SUMs give NULL,
    /// and the DBNull checks turn those into 0.
    /// </summary>
    private void LoadKPIs(int cid, int yr)
    {
        var dt = DatabaseHelper.ExecuteQuery($@"
                SELECT COUNT(*) as total,
                    SUM(CASE WHEN status='Completed' THEN 1 ELSE 0 END) as completed,
                    SUM(ISNULL(enrolled_count,0)) as enrolled,
                    SUM(ISNULL(total_hours,0)) as hours,
                    SUM(ISNULL(total_cost,0)) as cost
                FROM training_courses
                WHERE   YEAR(start_date)={yr}");

        if (dt.Rows.Count > 0)
        {
            var r = dt.Rows[0];
            _totalCourses = r["total"] != DBNull.Value ? Convert.ToInt32(r["total"]) : 0;
            _completedCourses = r["completed"] != DBNull.Value ? Convert.ToInt32(r["completed"]) : 0;
            _totalEnrolled = r["enrolled"] != DBNull.Value ? Convert.ToInt32(r["enrolled"]) : 0;
            _totalHours = r["hours"] != DBNull.Value ? Convert.ToDecimal(r["hours"]) : 0;
            _totalCost = r["cost"] != DBNull.Value ? Convert.ToDecimal(r["cost"]) : 0;
        }
        else
        {
            // Used only if the query returns no row at all.
            _totalCourses = _completedCourses = _totalEnrolled = 0;
            _totalHours = _totalCost = 0;
        }

        // The guard keeps a year with no courses at 0% instead of dividing by zero.
        _completionPct = _totalCourses > 0 ? (double)_completedCourses / _totalCourses * 100 : 0;

        txtK1.Text = _totalCourses.ToString();
        txtK2.Text = _completedCourses.ToString();
        txtK3.Text = _totalEnrolled.ToString();
        // N0 adds group separators and rounds to whole numbers using the current culture.
        txtK4.Text = _totalHours.ToString("N0");
        txtK5.Text = _totalCost.ToString("N0");
        txtK6.Text = $"{_completionPct:F0}%";
    }

    /// <summary>
    /// One bar row per status, largest count first. Bar width is the status share of _totalCourses
    /// scaled to 200 units; for example 5 of 20 courses gives 50. The label column is 70 wide.
    /// </summary>
    private void LoadStatusBreakdown(int cid, int yr)
    {
        var dt = DatabaseHelper.ExecuteQuery($@"
                SELECT status, COUNT(*) as cnt
                FROM training_courses
                WHERE   YEAR(start_date)={yr}
                GROUP BY status ORDER BY cnt DESC");

        spStatus.Children.Clear();
        foreach (DataRow r in dt.Rows)
        {
            // A NULL status arrives as DBNull, whose text is empty, so GetStatusConfig returns an
            // empty label with the fallback colors.
            var status = r["status"]?.ToString() ?? "";
            var cnt = Convert.ToInt32(r["cnt"]);
            var barWidth = _totalCourses > 0 ? (double)cnt / _totalCourses * 200 : 0;
            var (label, fg, bg) = GetStatusConfig(status);

            spStatus.Children.Add(BuildBarRow(label, cnt.ToString(), fg, bg, barWidth, 70));
        }
    }

    /// <summary>
    /// Returns the localized label and colors for a known status; any other value comes back as its
    /// raw text with neutral gray colors.
    /// </summary>
    private (string label, string fg, string bg) GetStatusConfig(string status)
    {
        foreach (var c in StatusConfig)
            if (c.en == status) return (_language == 0 ? c.ar : c.en, c.fg, c.bg);
        return (status, "#475569", "#F1F5F9");
    }

    /// <summary>
    /// Bars are scaled against the busiest month out of 300 units: with a maximum of 10, a month
    /// with 4 courses gets 120. Months without courses show no number and no bar, and non-zero bars
    /// are at least 4 wide so small counts stay visible.
    /// </summary>
    private void LoadMonthlyTrend(int cid, int yr)
    {
        var dt = DatabaseHelper.ExecuteQuery($@"
                SELECT MONTH(start_date) as m, COUNT(*) as cnt
                FROM training_courses
                WHERE   YEAR(start_date)={yr}
                GROUP BY MONTH(start_date) ORDER BY m");

        spMonthly.Children.Clear();
        // The query returns only months that have courses; TryGetValue below leaves cnt at 0 for
        // the others.
        var monthData = new Dictionary<int, int>();
        var max = 0;
        foreach (DataRow r in dt.Rows)
        {
            var m = Convert.ToInt32(r["m"]);
            var cnt = Convert.ToInt32(r["cnt"]);
            monthData[m] = cnt;
            if (cnt > max) max = cnt;
        }

        // Month abbreviations come from the Arabic culture when the language is 0, otherwise from
        // the invariant culture.
        var culture = _language == 0 ? new CultureInfo("ar") : CultureInfo.InvariantCulture;

        for (var i = 1; i <= 12; i++)
        {
            monthData.TryGetValue(i, out var cnt);
            var barW = max > 0 ? (double)cnt / max * 300 : 0;
            var mName = culture.DateTimeFormat.GetAbbreviatedMonthName(i);

            // The label column is 40 wide, the font size 11 and the bar height 14, smaller than
            // the status rows.
            spMonthly.Children.Add(BuildBarRow(mName, cnt > 0 ? cnt.ToString() : "",
                BarColors[(i - 1) % BarColors.Length], "#F1F5F9", cnt > 0 ? Math.Max(barW, 4) : 0, 40, 11, 14));
        }
    }

    /// <summary>
    /// Five courses with the highest enrollment, with NULL counts treated as 0; the SQL does not
    /// set an order among tied counts.
    /// </summary>
    private void LoadTopCourses(int cid, int yr, string jn)
    {
        var dt = DatabaseHelper.ExecuteQuery($@"
                SELECT TOP 5 {jn} as cname, ISNULL(enrolled_count,0) as enrolled_count
                FROM training_courses
                WHERE     YEAR(start_date)={yr}
                ORDER BY enrolled_count DESC");

        BuildRankList(spTopCourses, dt, "cname", "enrolled_count", "\U0001f465");
    }

    /// <summary>
    /// Counts distinct enrolled employees per department name for courses starting in the year.
    /// Because the joins are inner joins, enrollments without a matching employee, department or
    /// course are left out.
    /// </summary>
    private void LoadTopDepartments(int cid, int yr, string jn)
    {
        var dt = DatabaseHelper.ExecuteQuery($@"
                SELECT TOP 5 ISNULL(d.{jn},'\u2014') as dname, COUNT(DISTINCT en.emp_id) as cnt
                FROM training_enrollments en
                JOIN employees e ON en.emp_id=e.emp_code
                JOIN departments d ON e.dept_id=d.code
                JOIN training_courses c ON en.course_id=c.course_code
                WHERE   YEAR(c.start_date)={yr}
                GROUP BY d.{jn} ORDER BY cnt DESC");

        BuildRankList(spTopDepts, dt, "dname", "cnt", "\U0001F464");
    }

    /// <summary>
    /// Counts courses per provider name; courses whose provider_id has no matching provider are
    /// left out by the inner join.
    /// </summary>
    private void LoadTopProviders(int cid, int yr, string jn)
    {
        var dt = DatabaseHelper.ExecuteQuery($@"
                SELECT TOP 5 ISNULL(p.{jn},'\u2014') as pname, COUNT(*) as cnt
                FROM training_courses c
                JOIN training_providers p ON c.provider_id=p.code
                WHERE   YEAR(c.start_date)={yr}
                GROUP BY p.{jn} ORDER BY cnt DESC");

        BuildRankList(spTopProviders, dt, "pname", "cnt", "\U0001F4DA");
    }

    /// <summary>
    /// Counts courses per category name; courses without a matching category row are left out by
    /// the inner join.
    /// </summary>
    private void LoadCategories(int cid, int yr, string jn)
    {
        var dt = DatabaseHelper.ExecuteQuery($@"
                SELECT TOP 5 ISNULL(cat.{jn},'\u2014') as catname, COUNT(*) as cnt
                FROM training_courses c
                JOIN training_categories cat ON c.category_id=cat.Id
                WHERE   YEAR(c.start_date)={yr}
                GROUP BY cat.{jn} ORDER BY cnt DESC");

        BuildRankList(spCategories, dt, "catname", "cnt", "\U0001F4C2");
    }

    #endregion

    #region UI Builders

    /// <summary>
    /// Builds a three-column row: a fixed-width label, a star-sized bar area and a 40-wide value.
    /// The bar is a background border with a left-aligned fill border on top of it in the same
    /// cell. The fill width is in absolute units, so it does not follow the actual width of the
    /// column.
    /// </summary>
    private Grid BuildBarRow(string label, string value, string fg, string bg, double barWidth, int labelWidth,
        double fontSize = 12, double barHeight = 18)
    {
        var grid = new Grid { Margin = new Thickness(0, 2, 0, 2) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(labelWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

        var lbl = new TextBlock { Text = label, FontSize = fontSize, Foreground = ToBrush(fg), VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(lbl, 0);
        grid.Children.Add(lbl);

        var barBg = new Border { Background = ToBrush(bg), CornerRadius = new CornerRadius(4), Height = barHeight };
        // Positive widths below 4 are raised to 4 and a zero width stays 0.
        var barFill = new Border
        {
            Background = ToBrush(fg), CornerRadius = new CornerRadius(4), Height = barHeight,
            HorizontalAlignment = HorizontalAlignment.Left,
            Width = Math.Max(barWidth, barWidth > 0 ? 4 : 0)
        };
        var barGrid = new Grid();
        barGrid.Children.Add(barBg);
        barGrid.Children.Add(barFill);
        Grid.SetColumn(barGrid, 1);
        grid.Children.Add(barGrid);

        var val = new TextBlock { Text = value, FontSize = fontSize, FontWeight = FontWeights.Bold, Foreground = ToBrush(fg), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(val, 2);
        grid.Children.Add(val);

        return grid;
    }

    /// <summary>
    /// Works in two passes: the first finds the largest value, the second builds one row per data
    /// row and scales its bar to 180 units. For values 12 and 6 that gives 180 and 90. Each fill is
    /// at least 4 wide, even for a value of 0.
    /// </summary>
    private void BuildRankList(StackPanel sp, DataTable dt, string nameCol, string valCol, string icon)
    {
        sp.Children.Clear();
        var maxVal = 0;
        foreach (DataRow r in dt.Rows)
        {
            // The value column is never NULL in the callers' queries, because it is either a COUNT
            // or wrapped in ISNULL.
            var v = Convert.ToInt32(r[valCol]);
            if (v > maxVal) maxVal = v;
        }

        var rank = 0;
        foreach (DataRow r in dt.Rows)
        {
            var name = r[nameCol]?.ToString() ?? "";
            var val = Convert.ToInt32(r[valCol]);
            var barW = maxVal > 0 ? (double)val / maxVal * 180 : 0;
            // The color is chosen by rank, so the bar and the value text of a row share one color.
            var color = BarColors[rank % BarColors.Length];

            var item = new Grid { Margin = new Thickness(0, 3, 0, 3) };
            item.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
            item.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            item.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            // Ranks past the fifth would show their one-based number, because Medals has only five
            // entries.
            item.Children.Add(new TextBlock { Text = rank < 5 ? Medals[rank] : (rank + 1).ToString(), FontSize = 13, VerticalAlignment = VerticalAlignment.Center });

            var info = new StackPanel();
            info.Children.Add(new TextBlock { Text = name, FontSize = 12, Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B"), TextTrimming = TextTrimming.CharacterEllipsis });
            var barBorder = new Border { Background = ToBrush("#F1F5F9"), CornerRadius = new CornerRadius(3), Height = 8, Margin = new Thickness(0, 3, 0, 0) };
            var barFill = new Border { Background = ToBrush(color), CornerRadius = new CornerRadius(3), Height = 8, HorizontalAlignment = HorizontalAlignment.Left, Width = Math.Max(barW, 4) };
            var barGrid = new Grid();
            barGrid.Children.Add(barBorder);
            barGrid.Children.Add(barFill);
            info.Children.Add(barGrid);
            Grid.SetColumn(info, 1);
            item.Children.Add(info);

            var cnt = new TextBlock { Text = $"{icon} {val}", FontSize = 11, FontWeight = FontWeights.Bold, Foreground = ToBrush(color), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(cnt, 2);
            item.Children.Add(cnt);

            sp.Children.Add(item);
            rank++;
        }

        // With no rows the list gets a single placeholder text instead of being left empty.
        if (dt.Rows.Count == 0)
            sp.Children.Add(new TextBlock { Text = _language == 0 ? "لا توجد بيانات" : "No data", FontSize = 12, Foreground = ToBrush("#94A3B8") });
    }

    #endregion

    #region Export & Print

    /// <summary>
    /// Writes a title, the year, a blank line and two KPI lines taken from the on-screen labels and
    /// values, so the file shows the last successful load. The file goes to the desktop, named by
    /// year, and File.WriteAllLines replaces any existing file with that name.
    /// </summary>
    private void BtnExport_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var ar = _language == 0;
            var lines = new List<string>
            {
                ar ? "ملخص التدريب" : "Training Summary",
                _selectedYear.ToString(),
                "",
                $"{lblK1.Text}: {txtK1.Text}  |  {lblK2.Text}: {txtK2.Text}  |  {lblK3.Text}: {txtK3.Text}",
                $"{lblK4.Text}: {txtK4.Text}  |  {lblK5.Text}: {txtK5.Text}  |  {lblK6.Text}: {txtK6.Text}"
            };
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                $"TrainingSummary_{_selectedYear}.txt");
            File.WriteAllLines(path, lines, Encoding.UTF8);
            UpdateStatus((ar ? "تم التصدير: " : "Exported: ") + path, true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Fills the App-wide report state that PrintPreviewWindow reads: header strings, column arrays
    /// reset, column titles and widths, then data arrays for the top 20 courses. All of it is set
    /// before the window is created and shown modally.
    /// </summary>
    private void BtnPrint_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var ar = _language == 0;

            App.doc_orin = "1";
            App.rep_hed1 = ar ? $"ملخص التدريب — {_selectedYear}" : $"Training Summary — {_selectedYear}";
            // The subheader uses the KPI fields cached by the last LoadKPIs; they are not queried
            // again here.
            App.rep_sub_hed1 = ar ? $"دورات: {_totalCourses} | مكتمل: {_completedCourses} | مسجلين: {_totalEnrolled} | ساعات: {_totalHours:N0} | تكلفة: {_totalCost:N0} | إنجاز: {_completionPct:F0}%"
                : $"Courses: {_totalCourses} | Completed: {_completedCourses} | Enrolled: {_totalEnrolled} | Hours: {_totalHours:N0} | Cost: {_totalCost:N0} | Rate: {_completionPct:F0}%";
            App.rep_sub_hed2 = "";
            App.rep_sub_hed3 = "";
            App.rep_sub_hed4 = "";

            // تصفير مصفوفات الطباعة
            for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
            // Clears 21 entries of each secondary column array so no layout from a previous report
            // stays behind.
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
            for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

            var jn = _language == 0 ? "aname" : "ename";
            var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT TOP 20 {jn} as cname, enrolled_count,
                        ISNULL(total_hours,0) as hours, ISNULL(total_cost,0) as cost,
                        status
                    FROM training_courses
                    WHERE   YEAR(start_date)={_selectedYear}
                    ORDER BY enrolled_count DESC");

            // Returns before column titles and data arrays are set and without opening the
            // preview, although the header fields and column arrays above are already changed.
            if (dt.Rows.Count == 0)
            {
                UpdateStatus(ar ? "لا توجد بيانات للطباعة" : "No data to print", false);
                return;
            }

            // رأس الجدول
            var ri = 6;
            // Only columns 1 to 5 get titles and widths; the shared arrays are filled at fixed
            // positions starting at 1.
            App.rep_cols[1] = ar ? "الدورة" : "Course";
            App.rep_cols[2] = ar ? "مسجلين" : "Enrolled";
            App.rep_cols[3] = ar ? "ساعات" : "Hours";
            App.rep_cols[4] = ar ? "التكلفة" : "Cost";
            App.rep_cols[5] = ar ? "الحالة" : "Status";
            App.rep_cols_w[1] = 7;
            App.rep_cols_w[2] = 3;
            App.rep_cols_w[3] = 3;
            App.rep_cols_w[4] = 4;
            App.rep_cols_w[5] = 3;
            // Entries from ri through 26 get width 0 and a header value of -10, so only the five
            // columns above have a width.
            for (int i = ri; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

            // بيانات الطباعة
            var rc = dt.Rows.Count + 1;
            // Every data, signature and last-row array is replaced by a new array with one slot
            // more than the number of rows, which removes values left by an earlier report. Only
            // data1 to data5 get values below.
            App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc];
            App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc];
            App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc];
            App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
            App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
            App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc];
            App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc];
            App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
            App.data25 = new string[rc]; App.data26 = new string[rc];
            App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc];
            App.datasignature3 = new string[rc]; App.datasignature4 = new string[rc];
            App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
            App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc];
            App.datasignature9 = new string[rc]; App.datasignature10 = new string[rc];
            App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
            App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
            App.datalast1 = new string[rc]; App.datalast2 = new string[rc];
            App.datalast3 = new string[rc]; App.datalast4 = new string[rc];
            App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
            App.datalast7 = new string[rc]; App.datalast8 = new string[rc];
            App.datalast9 = new string[rc]; App.datalast10 = new string[rc];
            App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
            App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
            App.data_back_color = new System.Drawing.Color[rc];
            App.data_Fore_color = new System.Drawing.Color[rc];

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var r = dt.Rows[i];
                App.data1[i] = r["cname"]?.ToString() ?? "";
                App.data2[i] = r["enrolled_count"]?.ToString() ?? "0";
                // Hours and cost are already wrapped in ISNULL by the query; N0 formats them the
                // same way as the KPI texts.
                App.data3[i] = Convert.ToDecimal(r["hours"] != DBNull.Value ? r["hours"] : 0).ToString("N0");
                App.data4[i] = Convert.ToDecimal(r["cost"] != DBNull.Value ? r["cost"] : 0).ToString("N0");
                var st = r["status"]?.ToString() ?? "";
                // The status is localized through the same mapping that the dashboard uses.
                var (label, _, _) = GetStatusConfig(st);
                App.data5[i] = label;
            }

            App.ReportName = App.rep_hed1;
            // ShowDialog blocks, so the status message on the next lines appears only after the
            // preview is closed.
            var pw = new PrintPreviewWindow("Store_code", App.rep_hed1);
            pw.ApplyTheme(_isDarkMode);
            pw.ShowDialog();

            UpdateStatus(ar ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    #endregion

    #region Year

    /// <summary>
    /// Ignores selection changes that happen before the page is loaded, including the one from
    /// LoadYears, and reloads only when the selected item carries an int year in Tag.
    /// </summary>
    private void CmbYear_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (!IsLoaded) return;
        if (cmbYear.SelectedItem is ComboBoxItem item && item.Tag is int yr)
        {
            _selectedYear = yr;
            LoadData();
        }
    }

    #endregion

    #region Window Chrome

    private void BtnHelp_Click(object sender, RoutedEventArgs e)
    {
        var owner = Window.GetWindow(this);
        new Windows.TrainSummaryHelpWindow(_language) { Owner = owner }.ShowDialog();
    }

    /// <summary>
    /// Only collapses the page; its data and state stay in memory.
    /// </summary>
    private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        // Inside a desktop window the page is closed through that window; otherwise a
        // ContentControl parent is cleared, and any other parent leaves the page as it is.
        if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
        else if (Parent is ContentControl p) p.Content = null;
    }

    #endregion

    #region Helpers

    private void UpdateStatus(string msg, bool isSuccess)
    {
        // Toast errors are swallowed so the status text and indicator below are still updated.
        try { Toast.Status(this, msg, isSuccess); } catch { }
        txtStatus.Text = msg;
        statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
    }

    /// <summary>
    /// Sets the main grid background and replaces five brushes in the page's resource dictionary.
    /// Rank list name colors are set once when the list is built and are not changed here.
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
            Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
            Resources["LabelForegroundBrush"] = ToBrush("#64748B");
            Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            Resources["BorderBrush"] = ToBrush("#E2E8F0");
        }
    }

    /// <summary>
    /// Parses a hex color string with the WPF ColorConverter and returns a new brush on every call.
    /// </summary>
    private static SolidColorBrush ToBrush(string hex) =>
        new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Sets the flow direction and the fixed titles, KPI labels and section headings; the loaders
    /// set the section contents and status messages.
    /// </summary>
    private void ApplyLanguage()
    {
        var ar = _language == 0;
        FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        txtPageTitle.Text = ar ? "ملخص التدريب" : "Training Summary";
        txtPageSubtitle.Text = ar ? "نظرة شاملة على أنشطة التدريب" : "Comprehensive training activities overview";

        lblK1.Text = ar ? "إجمالي الدورات" : "Total Courses";
        lblK2.Text = ar ? "مكتمل" : "Completed";
        lblK3.Text = ar ? "إجمالي المسجلين" : "Total Enrolled";
        lblK4.Text = ar ? "إجمالي الساعات" : "Total Hours";
        lblK5.Text = ar ? "إجمالي التكلفة" : "Total Cost";
        lblK6.Text = ar ? "نسبة الإنجاز" : "Completion Rate";

        lblStatusBreak.Text = ar ? "\U0001F4CB توزيع الحالات" : "\U0001F4CB Status Breakdown";
        lblMonthly.Text = ar ? "\U0001F4C5 التوزيع الشهري" : "\U0001F4C5 Monthly Distribution";
        lblTopCourses.Text = ar ? "\U0001F3C6 أعلى 5 دورات بالتسجيل" : "\U0001F3C6 Top 5 Courses by Enrollment";
        lblTopDepts.Text = ar ? "\U0001F3E2 أعلى 5 أقسام بالتدريب" : "\U0001F3E2 Top 5 Departments";
        lblTopProviders.Text = ar ? "\U0001F3EB أعلى مزوّدي التدريب" : "\U0001F3EB Top Training Providers";
        lblCategories.Text = ar ? "\U0001F4C2 توزيع التصنيفات" : "\U0001F4C2 Category Breakdown";

        txtStatus.Text = ar ? "جاهز" : "Ready";
    }

    #endregion
}
