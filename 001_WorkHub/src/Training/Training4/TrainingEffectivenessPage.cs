/*
 * Builds a yearly training-effectiveness dashboard from SQL queries over training courses,
 * enrollments, attendance, categories, providers and departments. It shows the results as KPI text
 * cards, bar rows built in code and a department grid. LoadData drives each refresh for
 * _selectedYear: it runs the KPI queries first, then fills the rating distribution, top courses,
 * category and provider panels and the department table, and finally writes a status line. Manager
 * and employee ratings are merged through CombineRating, weighted 40/60 when both exist. The
 * department rows kept in _deptRows are reused by the export and print handlers, and the year
 * combo box triggers a full reload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;

namespace Work_Hub.Training.Training4
{
    public partial class TrainingEffectivenessPage : UserControl, IThemeable
    {
        /// <summary>
        /// Zero selects Arabic text and the aname columns; any other value selects English and
        /// ename. It is read once in the constructor, so a later change of App.Language only takes
        /// effect in a new page.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// The row builders read this flag to pick name text colors, so it must be set before
        /// LoadData runs; ApplyTheme updates it.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Used in every query's YEAR(c.start_date) filter and in the export file name and print
        /// headers. It starts at the current year and changes through CmbYear_Changed.
        /// </summary>
        private int _selectedYear;
        /// <summary>
        /// Holds the last department table result. It becomes the grid's ItemsSource and is the
        /// only data source for the export's table section and for printing. It starts empty, so
        /// printing before a successful load reports that there is no data.
        /// </summary>
        private List<DeptEffRow> _deptRows = new List<DeptEffRow>();

        // ── Palette ───────────────────
        private static readonly string[] ChartColors = new[]
            { "#DB2777","#7E22CE","#4F46E5","#0F766E","#F59E0B","#EF4444","#3B82F6","#06B6D4" };

        public TrainingEffectivenessPage()
        {
            InitializeComponent();
            // When the report-access gate fails, the constructor stops here, before language,
            // theme, years and data are set up, so no query runs.
            if (!Services.PermissionGate.RequireReportAccess(this, "training", autoClose: true)) return;
            // Button permissions are applied on Loaded rather than here, once the visual tree is
            // ready; the handler is attached only when the gate passed.
            this.Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "training");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _selectedYear = DateTime.Today.Year;
            // Theme and language are applied before LoadData for two reasons: the dynamic rows
            // read _isDarkMode for their text color, and LoadData's status message replaces the
            // "Ready" text that ApplyLanguage writes.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Years are filled before the first load. CmbYear_Changed ignores the selection change
            // this can raise, because the control is not loaded yet, so the data is queried once,
            // below.
            LoadYears();
            LoadData();
        }

        private void LoadYears()
        {
            int curYear = DateTime.Today.Year;
            cmbYear.Items.Clear();
            // Lists six years, newest first: for current year Y the items are Y, Y-1 … Y-5. Each
            // item keeps its year as an int in Tag, which CmbYear_Changed pattern-matches.
            for (int y = curYear; y >= curYear - 5; y--)
                cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y });
            // Index 0 is the current year, which matches the default of _selectedYear.
            cmbYear.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs every panel load for the selected year and reports the course count in the status
        /// bar. The first query in LoadKPIs has no try of its own, so if it throws, the catch here
        /// skips all later panels and shows the message as a failed status. Each later loader
        /// catches its own errors, which leaves its panel empty but lets the rest continue.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // jn is spliced into the SQL as a column name, choosing the Arabic or English name
                // column of courses, categories, providers and departments.
                string jn = _language == 0 ? "aname" : "ename";
                int cid = App.CompanyId;
                int yr = _selectedYear;

                // The returned count of courses starting in the year feeds the status message
                // below.
                int total = LoadKPIs(cid, yr);
                LoadRatingDistribution(cid, yr);
                LoadTopCourses(cid, yr, jn);
                LoadCategoryEffectiveness(cid, yr, jn);
                LoadProviderEffectiveness(cid, yr, jn);
                LoadDeptTable(cid, yr, jn);

                // Builds the success message in the page language; a year with no courses gives a
                // count of 0.
                UpdateStatus(_language == 0
                    ? $"تحليل فعالية {yr} — {total} دورة"
                    : $"{yr} Effectiveness — {total} courses", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // تقييم مدمج: مدير 40% + موظفين 60%، أو المتوفر منهما
        private static double CombineRating(double mgr, double emp)
        {
            // With both ratings above zero, the result is 40% manager plus 60% employee: mgr 4 and
            // emp 3 give 1.6 + 1.8 = 3.4. A zero counts as no rating, so the other side is used
            // alone (mgr 0 and emp 3.5 give 3.5). When both are zero the result is 0, which
            // callers show as a dash or a low score.
            if (mgr > 0 && emp > 0) return mgr * 0.4 + emp * 0.6;
            if (mgr > 0) return mgr;
            if (emp > 0) return emp;
            return 0;
        }

        // ── KPI Cards ─────────────────
        private int LoadKPIs(int cid, int yr)
        {
            // ─── تقييم المدير (من training_courses.rating) ───
            // ─── تقييم الموظفين (من training_enrollments.rating) ───
            // ─── نسبة الإكمال ───
            // ─── الشهادات = SUM(enrolled_count) للدورات المكتملة ذات certification_provided=1
            string S0 = $@"
                SELECT 
                    AVG(CAST(c.rating AS FLOAT)) as mgr_avg,
                    SUM(CASE WHEN c.status='Completed' THEN 1 ELSE 0 END)*100.0/NULLIF(COUNT(*),0) as comp_pct,
                    SUM(CASE WHEN c.certification_provided=1 AND c.status='Completed'
                        THEN ISNULL(c.enrolled_count,0) ELSE 0 END) as certs,
                    SUM(ISNULL(c.total_cost,0)) as total_cost,
                    SUM(ISNULL(c.enrolled_count,0)) as total_enrolled,
                    COUNT(*) as total_courses
                FROM training_courses c
                WHERE  YEAR(c.start_date)={yr}";
            // Returns one aggregate row over the year's courses: the manager average, the
            // percentage with status Completed (3 of 4 gives 75.0), certificates as the
            // enrolled_count of completed certified courses, total cost, total enrolled and the
            // course count. NULLIF turns an empty year into a NULL percentage instead of a
            // division by zero.
            var dt = DatabaseHelper.ExecuteQuery(S0);

            double mgrRating = 0, compPct = 0;
            int certs = 0, totalEnrolled = 0, totalCourses = 0;
            decimal totalCost = 0;

            // Each column is checked for DBNull because AVG and the percentage come back NULL when
            // no course matches; such values stay at 0.
            if (dt.Rows.Count > 0)
            {
                var r = dt.Rows[0];
                mgrRating = r["mgr_avg"] != DBNull.Value ? Convert.ToDouble(r["mgr_avg"]) : 0;
                compPct = r["comp_pct"] != DBNull.Value ? Convert.ToDouble(r["comp_pct"]) : 0;
                certs = r["certs"] != DBNull.Value ? Convert.ToInt32(r["certs"]) : 0;
                totalCost = r["total_cost"] != DBNull.Value ? Convert.ToDecimal(r["total_cost"]) : 0;
                totalEnrolled = r["total_enrolled"] != DBNull.Value ? Convert.ToInt32(r["total_enrolled"]) : 0;
                totalCourses = r["total_courses"] != DBNull.Value ? Convert.ToInt32(r["total_courses"]) : 0;
            }

            // تقييم الموظفين من جدول التسجيلات
            double empRating = 0;
            // The employee average has its own query and try block. If it fails, empRating stays
            // 0, the card shows a dash, and CombineRating falls back to the manager rating alone.
            try
            {
                string S1 = $@"
                    SELECT AVG(CAST(en.rating AS FLOAT)) as emp_avg
                    FROM training_enrollments en
                    JOIN training_courses c ON en.course_id=c.course_code
                    WHERE   YEAR(c.start_date)={yr}
                      AND en.rating IS NOT NULL AND en.rating > 0";
                var dt1 = DatabaseHelper.ExecuteQuery(S1);
                // Zero and NULL ratings are excluded in SQL, so emp_avg is NULL only when no
                // enrollment in the year has a positive rating.
                if (dt1.Rows.Count > 0 && dt1.Rows[0]["emp_avg"] != DBNull.Value)
                    empRating = Convert.ToDouble(dt1.Rows[0]["emp_avg"]);
            }
            catch { }

            // تكلفة/فرد
            decimal costPerEmp = totalEnrolled > 0
                ? totalCost / totalEnrolled : 0;

            // ROI: نسبة الإكمال × التقييم المدمج (مدير 40% + موظفين 60%) من 5
            double combinedRating = CombineRating(mgrRating, empRating);
            // ROI is the completion fraction times the combined rating out of 5, as a percentage.
            // For example, 80% completion with a combined rating of 3.4 gives 0.8 × 3.4 / 5 × 100
            // = 54.4, shown as "54". ROI is 0, and shown as a dash, when either factor is 0. Cost
            // per employee above divides total cost by total enrolled seats and is 0 when nobody
            // is enrolled.
            double roi = compPct > 0 && combinedRating > 0
                ? compPct / 100.0 * combinedRating / 5.0 * 100.0 : 0;

            // تعبئة بطاقات KPI
            txtK1.Text = mgrRating > 0 ? $"{mgrRating:F1}" : "—";
            txtK2.Text = $"{compPct:F0}%";
            // Attendance starts as a dash and is replaced only if the attendance query below
            // succeeds and returns a value.
            txtK3.Text = "—";
            txtK4.Text = empRating > 0 ? $"{empRating:F1}" : "—";
            txtK5.Text = costPerEmp.ToString("N0");
            txtK6.Text = certs.ToString();
            txtKROI.Text = roi > 0 ? $"{roi:F0}" : "—";

            // نسبة الحضور
            try
            {
                // Computes the share of attendance records marked Present among all records for
                // courses starting in the year. COUNT over the CASE counts only Present rows, and
                // NULLIF yields NULL when there are no records.
                string S2 = $@"
                    SELECT COUNT(CASE WHEN a.status='Present' THEN 1 END)*100.0/NULLIF(COUNT(*),0) as att_pct
                    FROM training_attendance a
                    JOIN training_courses c ON a.course_id=c.course_code
                    WHERE   YEAR(c.start_date)={yr}";
                var dt2 = DatabaseHelper.ExecuteQuery(S2);
                if (dt2.Rows.Count > 0 && dt2.Rows[0]["att_pct"] != DBNull.Value)
                    txtK3.Text = $"{Convert.ToDouble(dt2.Rows[0]["att_pct"]):F0}%";
            }
            catch { }

            // Returned for LoadData's status line; it is 0 if the first query returned no row.
            return totalCourses;
        }

        // ── Rating Distribution ───────
        private void LoadRatingDistribution(int cid, int yr)
        {
            // The panel is cleared before the query, so a failure leaves it empty rather than
            // still showing the previous year.
            spRatings.Children.Clear();
            try
            {
                // جمع تقييمات المدير + تقييمات الموظفين بشكل منفصل
                string S = $@"
                    SELECT rating_val, SUM(cnt) as cnt FROM (
                        SELECT c.rating as rating_val, COUNT(*) as cnt
                        FROM training_courses c
                        WHERE    YEAR(c.start_date)={yr} AND c.rating IS NOT NULL
                        GROUP BY c.rating
                        UNION ALL
                        SELECT en.rating, COUNT(*)
                        FROM training_enrollments en
                        JOIN training_courses c ON en.course_id=c.course_code
                        WHERE   YEAR(c.start_date)={yr} AND en.rating IS NOT NULL AND en.rating>0
                        GROUP BY en.rating
                    ) t
                    GROUP BY rating_val ORDER BY rating_val DESC";
                // The per-value counts merge course ratings (one per rated course) with positive
                // enrollment ratings. UNION ALL keeps both sets, and the outer GROUP BY adds the
                // counts for equal values.
                var dt = DatabaseHelper.ExecuteQuery(S);

                // The largest count among all returned rows sets the scale, so the most frequent
                // value gets the full 200-pixel width.
                int maxCnt = 0;
                foreach (DataRow r in dt.Rows)
                { int c = Convert.ToInt32(r["cnt"]); if (c > maxCnt) maxCnt = c; }

                // Builds five rows, from 5 stars down to 1, including values with no ratings, so
                // the panel layout stays fixed.
                for (int star = 5; star >= 1; star--)
                {
                    int cnt = 0;
                    foreach (DataRow r in dt.Rows)
                        if (Convert.ToInt32(r["rating_val"]) == star) { cnt = Convert.ToInt32(r["cnt"]); break; }

                    // Width is proportional to the maximum: with maxCnt 40, a count of 10 gives 10
                    // / 40 × 200 = 50 pixels.
                    double barW = maxCnt > 0 ? (double)cnt / maxCnt * 200 : 0;
                    string color = GetRatingColor(star);

                    var row = new Grid { Margin = new Thickness(0, 3, 0, 3) };
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                    row.Children.Add(new TextBlock
                    {
                        Text = new string('⭐', star),
                        FontSize = 10, VerticalAlignment = VerticalAlignment.Center
                    });

                    var barBg = new Border
                    {
                        Background = ToBrush("#F1F5F9"),
                        CornerRadius = new CornerRadius(4), Height = 16
                    };
                    // A non-zero count gets at least 4 pixels so a tiny share stays visible; a
                    // zero count draws no bar over the track.
                    var bar = new Border
                    {
                        Background = ToBrush(color),
                        CornerRadius = new CornerRadius(4),
                        Height = 16,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Width = Math.Max(barW, cnt > 0 ? 4 : 0)
                    };
                    // Track and bar share one grid cell, so the colored bar overlays the
                    // full-width track from the left.
                    var barGrid = new Grid();
                    barGrid.Children.Add(barBg);
                    barGrid.Children.Add(bar);
                    Grid.SetColumn(barGrid, 1);
                    row.Children.Add(barGrid);

                    var cntTb = new TextBlock
                    {
                        Text = cnt.ToString(), FontSize = 11,
                        FontWeight = FontWeights.Bold,
                        Foreground = ToBrush(color),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    Grid.SetColumn(cntTb, 2);
                    row.Children.Add(cntTb);
                    spRatings.Children.Add(row);
                }
            }
            catch { }
        }

        // ── Top Courses ───────────────
        private void LoadTopCourses(int cid, int yr, string jn)
        {
            spTopCourses.Children.Clear();
            try
            {
                // Picks up to five of the year's courses that have a manager rating or a positive
                // employee rating. The order applies the 40/60 weights with a missing side as 0,
                // and enrolled_count breaks ties. A course rated only by employees at 5 therefore
                // sorts at 3.0, while its color below comes from CombineRating, which gives 5.
                string S = $@"
                    SELECT TOP 5 c.{jn} as cname, c.rating as mgr_r,
                        (SELECT AVG(CAST(en.rating AS FLOAT))
                         FROM training_enrollments en
                         WHERE en.course_id=c.course_code AND en.rating IS NOT NULL AND en.rating>0) as emp_r,
                        c.enrolled_count
                    FROM training_courses c
                    WHERE   YEAR(c.start_date)={yr}
                      AND (c.rating IS NOT NULL OR EXISTS(
                            SELECT 1 FROM training_enrollments x
                            WHERE x.course_id=c.course_code AND x.rating IS NOT NULL AND x.rating>0))
                    ORDER BY
                        ISNULL(c.rating,0)*0.4 +
                        ISNULL((SELECT AVG(CAST(e2.rating AS FLOAT))
                                FROM training_enrollments e2
                                WHERE e2.course_id=c.course_code AND e2.rating>0),0)*0.6 DESC,
                        c.enrolled_count DESC";

                var dt = DatabaseHelper.ExecuteQuery(S);

                // TOP 5 in the query bounds the rows, so rank stays within these five labels.
                string[] medals = { "🥇", "🥈", "🥉", "4️⃣", "5️⃣" };

                int rank = 0;
                foreach (DataRow r in dt.Rows)
                {
                    double mr = r["mgr_r"] != DBNull.Value ? Convert.ToDouble(r["mgr_r"]) : 0;
                    double er = r["emp_r"] != DBNull.Value ? Convert.ToDouble(r["emp_r"]) : 0;
                    // Uses the double overload, which has three bands: 4 and above, 3 up to below
                    // 4, and below 3.
                    string color = GetRatingColor(CombineRating(mr, er));

                    var row = new Grid { Margin = new Thickness(0, 4, 0, 4) };
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75) });

                    row.Children.Add(new TextBlock
                    {
                        Text = medals[rank], FontSize = 12,
                        VerticalAlignment = VerticalAlignment.Center
                    });

                    var nameTb = new TextBlock
                    {
                        Text = r["cname"]?.ToString() ?? "",
                        FontSize = 12,
                        Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B"),
                        TextTrimming = TextTrimming.CharacterEllipsis
                    };
                    Grid.SetColumn(nameTb, 1);
                    row.Children.Add(nameTb);

                    // Manager ratings show no decimals and employee averages show one. With a
                    // single source the "/5" suffix is added; with both, the two values appear
                    // side by side.
                    string sc = mr > 0 && er > 0 ? $"👔{mr:F0} 👥{er:F1}"
                              : mr > 0 ? $"👔{mr:F0}/5" : $"👥{er:F1}/5";
                    var scTb = new TextBlock
                    {
                        Text = sc,
                        FontSize = 10, FontWeight = FontWeights.Bold,
                        Foreground = ToBrush(color),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    Grid.SetColumn(scTb, 2);
                    row.Children.Add(scTb);

                    spTopCourses.Children.Add(row);
                    rank++;
                }

                // The placeholder is added only when the query returned nothing; a failed query is
                // caught below and leaves the panel empty.
                if (dt.Rows.Count == 0)
                    spTopCourses.Children.Add(new TextBlock
                    {
                        Text = _language == 0 ? "لا توجد تقييمات" : "No ratings",
                        FontSize = 11, Foreground = ToBrush("#94A3B8")
                    });
            }
            catch { }
        }

        // ── Category Effectiveness ────
        private void LoadCategoryEffectiveness(int cid, int yr, string jn)
        {
            // Returns one row per category name that has at least one rated course in the year.
            // The manager rating is averaged over courses that have one. The employee rating is
            // averaged over the per-course averages from ea, so each course counts once however
            // many people enrolled. The inner join drops courses with no matching category.
            string S = $@"
                SELECT cat.{jn} as gname,
                    AVG(CASE WHEN c.rating IS NOT NULL THEN CAST(c.rating AS FLOAT) END) as mgr_r,
                    AVG(ea.emp_r) as emp_r,
                    COUNT(DISTINCT c.course_code) as cnt
                FROM training_courses c
                JOIN training_categories cat ON c.category_id=cat.code  
                LEFT JOIN (SELECT course_id, AVG(CAST(rating AS FLOAT)) as emp_r
                           FROM training_enrollments WHERE rating IS NOT NULL AND rating>0 GROUP BY course_id) ea ON ea.course_id=c.course_code
                WHERE   YEAR(c.start_date)={yr}
                  AND (c.rating IS NOT NULL OR ea.emp_r IS NOT NULL)
                GROUP BY cat.{jn}
                ORDER BY ISNULL(AVG(CASE WHEN c.rating IS NOT NULL THEN CAST(c.rating AS FLOAT) END),0)*0.4+ISNULL(AVG(ea.emp_r),0)*0.6 DESC";
            // Rendering, the six-row limit and error handling are shared with the provider panel;
            // BuildGroupEffectiveness expects gname, mgr_r and emp_r columns.
            BuildGroupEffectiveness(spCategories, S);
        }

        // ── Provider Effectiveness ────
        private void LoadProviderEffectiveness(int cid, int yr, string jn)
        {
            // Has the same shape as the category query but groups through training_providers, so
            // both panels return identical column names.
            string S = $@"
                SELECT p.{jn} as gname,
                    AVG(CASE WHEN c.rating IS NOT NULL THEN CAST(c.rating AS FLOAT) END) as mgr_r,
                    AVG(ea.emp_r) as emp_r,
                    COUNT(DISTINCT c.course_code) as cnt
                FROM training_courses c
                JOIN training_providers p ON c.provider_id=p.code  
                LEFT JOIN (SELECT course_id, AVG(CAST(rating AS FLOAT)) as emp_r
                           FROM training_enrollments WHERE rating IS NOT NULL AND rating>0 GROUP BY course_id) ea ON ea.course_id=c.course_code
                WHERE YEAR(c.start_date)={yr}
                  AND (c.rating IS NOT NULL OR ea.emp_r IS NOT NULL)
                GROUP BY p.{jn}
                ORDER BY ISNULL(AVG(CASE WHEN c.rating IS NOT NULL THEN CAST(c.rating AS FLOAT) END),0)*0.4+ISNULL(AVG(ea.emp_r),0)*0.6 DESC";
            BuildGroupEffectiveness(spProviders, S);
        }

        // ── Dept Table ────────────────
        private void LoadDeptTable(int cid, int yr, string jn)
        {
            try
            {
                // Returns one row per department of the enrolled employees. Enrollment rows
                // multiply course rows, so course and employee counts use COUNT DISTINCT. A course
                // with no enrollments, or an employee with no department match, falls into a NULL
                // department shown as '—'. Cost per person spreads each course's cost over its
                // enrollments from ec, sums the shares and divides by distinct employees. For
                // example, a 1000 course with 4 enrollments gives 250 per row, and two such rows
                // for two employees give 500 / 2 = 250.
                string S = $@"
                    SELECT ISNULL(d.{jn},'—') as dname,
                        COUNT(DISTINCT c.course_code) as courses,
                        COUNT(DISTINCT en.emp_id) as emps,
                        COUNT(DISTINCT CASE WHEN c.status='Completed' THEN c.course_code END)*100.0/NULLIF(COUNT(DISTINCT c.course_code),0) as comp_pct,
                        AVG(CASE WHEN c.rating IS NOT NULL THEN CAST(c.rating AS FLOAT) END) as mgr_r,
                        AVG(CASE WHEN en.rating IS NOT NULL AND en.rating>0 THEN CAST(en.rating AS FLOAT) END) as emp_r,
                        SUM(ISNULL(c.total_cost,0)*1.0/NULLIF(ec.n,0))/NULLIF(COUNT(DISTINCT en.emp_id),0) as cost_per
                    FROM training_courses c
                    LEFT JOIN training_enrollments en ON c.course_code=en.course_id
                    LEFT JOIN (SELECT course_id, COUNT(*) as n
                               FROM training_enrollments GROUP BY course_id) ec ON ec.course_id=c.course_code
                    LEFT JOIN employees e ON en.emp_id=e.emp_code
                    LEFT JOIN departments d ON e.dept_id=d.Id
                    WHERE   YEAR(c.start_date)={yr}
                    GROUP BY d.{jn}, d.Id
                    ORDER BY ISNULL(AVG(CASE WHEN c.rating IS NOT NULL THEN CAST(c.rating AS FLOAT) END),0)*0.4+
                             ISNULL(AVG(CASE WHEN en.rating IS NOT NULL AND en.rating>0 THEN CAST(en.rating AS FLOAT) END),0)*0.6 DESC";
                var dt = DatabaseHelper.ExecuteQuery(S);

                // A new list replaces the old one, so the grid, export and print all use the same
                // latest result.
                _deptRows = new List<DeptEffRow>();
                foreach (DataRow r in dt.Rows)
                {
                    double mgrR = r["mgr_r"] != DBNull.Value ? Convert.ToDouble(r["mgr_r"]) : 0;
                    double empR = r["emp_r"] != DBNull.Value ? Convert.ToDouble(r["emp_r"]) : 0;
                    double comp = r["comp_pct"] != DBNull.Value ? Convert.ToDouble(r["comp_pct"]) : 0;
                    decimal cost = r["cost_per"] != DBNull.Value ? Convert.ToDecimal(r["cost_per"]) : 0;

                    // The score is half completion and half combined rating out of 5. For example,
                    // 60% completion with a combined 4.0 gives (0.3 + 0.4) × 100 = 70, which
                    // reaches GetScoreColor's top band. The bar width is the score clamped to
                    // 0–100.
                    double combined = CombineRating(mgrR, empR);
                    // نصف للإكمال ونصف للتقييم المدمج
                    double score = (comp / 100.0 * 0.5 + combined / 5.0 * 0.5) * 100.0;

                    // Values are formatted into strings here, dashes included, so export and print
                    // reuse the grid's text as is.
                    _deptRows.Add(new DeptEffRow
                    {
                        dept_name = r["dname"]?.ToString() ?? "",
                        courses = r["courses"] != DBNull.Value ? Convert.ToInt32(r["courses"]) : 0,
                        emps = r["emps"] != DBNull.Value ? Convert.ToInt32(r["emps"]) : 0,
                        completion_pct = $"{comp:F0}%",
                        mgr_rating = mgrR > 0 ? $"👔{mgrR:F1}" : "—",
                        emp_rating = empR > 0 ? $"👥{empR:F1}" : "—",
                        cost_per = cost > 0 ? cost.ToString("N0") : "—",
                        score_display = $"{score:F0}%",
                        score_width = Math.Min(Math.Max(score / 100.0 * 100, 0), 100),
                        score_color = GetScoreColor(score)
                    });
                }
                // If the query throws, the catch leaves both _deptRows and the grid as they were.
                dgDepts.ItemsSource = _deptRows;
            }
            catch { }
        }

        // ── Helpers ───────────────────
        private static string GetRatingColor(int r) =>
            r >= 4 ? "#22C55E" : r == 3 ? "#F59E0B" : "#EF4444";
        /// <summary>
        /// The int overload, used for star rows, gives the middle color only to exactly 3. This
        /// overload gives it to anything from 3 up to 4, so a combined 3.4 gets the middle color.
        /// </summary>
        private static string GetRatingColor(double r) =>
            r >= 4 ? "#22C55E" : r >= 3 ? "#F59E0B" : "#EF4444";
        /// <summary>
        /// Score bands are 70 and above, 50 up to 70, and below 50.
        /// </summary>
        private static SolidColorBrush GetScoreColor(double s) =>
            ToBrush(s >= 70 ? "#22C55E" : s >= 50 ? "#F59E0B" : "#EF4444");

        /// <summary>
        /// Renders rows in the query's ORDER BY from a query returning gname, mgr_r and emp_r.
        /// </summary>
        private void BuildGroupEffectiveness(StackPanel sp, string sql)
        {
            sp.Children.Clear();
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(sql);
                int count = 0;
                foreach (DataRow r in dt.Rows)
                {
                    // Caps the panel at six rows; later rows are skipped.
                    if (count >= 6) break;
                    double mgr = r["mgr_r"] != DBNull.Value ? Convert.ToDouble(r["mgr_r"]) : 0;
                    double emp = r["emp_r"] != DBNull.Value ? Convert.ToDouble(r["emp_r"]) : 0;
                    double combined = CombineRating(mgr, emp);
                    // Scales the combined rating so that 5 fills 180 pixels; 3.4 gives 122.4
                    // pixels.
                    double barW = combined / 5.0 * 180;
                    string color = GetRatingColor(combined);

                    var row = new Grid { Margin = new Thickness(0, 4, 0, 4) };
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75) });

                    var left = new StackPanel();
                    left.Children.Add(new TextBlock
                    {
                        Text = r["gname"]?.ToString() ?? "",
                        FontSize = 11,
                        Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B"),
                        TextTrimming = TextTrimming.CharacterEllipsis
                    });
                    var barBg = new Border
                    {
                        Background = ToBrush("#F1F5F9"),
                        CornerRadius = new CornerRadius(3), Height = 8,
                        Margin = new Thickness(0, 3, 0, 0)
                    };
                    // Unlike the star rows, the 4-pixel minimum applies to every row, including a
                    // combined rating of 0.
                    var bar = new Border
                    {
                        Background = ToBrush(color),
                        CornerRadius = new CornerRadius(3), Height = 8,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Width = Math.Max(barW, 4)
                    };
                    var barCont = new Grid();
                    barCont.Children.Add(barBg);
                    barCont.Children.Add(bar);
                    left.Children.Add(barCont);
                    row.Children.Add(left);

                    // Both averages show one decimal; a group with a single source shows only that
                    // value.
                    string ratingStr = mgr > 0 && emp > 0 ? $"👔{mgr:F1} 👥{emp:F1}"
                                    : mgr > 0 ? $"👔{mgr:F1}" : $"👥{emp:F1}";
                    var sc = new TextBlock
                    {
                        Text = ratingStr,
                        FontSize = 10, FontWeight = FontWeights.Bold,
                        Foreground = ToBrush(color),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    Grid.SetColumn(sc, 1);
                    row.Children.Add(sc);
                    sp.Children.Add(row);
                    count++;
                }
                // As in the top-courses panel, the placeholder appears only for an empty result,
                // not after a caught error.
                if (dt.Rows.Count == 0)
                    sp.Children.Add(new TextBlock
                    {
                        Text = _language == 0 ? "لا توجد بيانات" : "No data",
                        FontSize = 11, Foreground = ToBrush("#94A3B8")
                    });
            }
            catch { }
        }

        // ── Event Handlers ────────────
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writes a plain-text summary in the page language: the title, the year, and one
                // line pairing each KPI label with its card text. When department rows exist, it
                // adds a tab-separated table of the grid's formatted strings.
                bool ar = _language == 0;
                var lines = new List<string>
                {
                    ar ? "فعالية التدريب" : "Training Effectiveness",
                    _selectedYear.ToString(),
                    $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text} | {lblK4.Text}: {txtK4.Text} | {lblK5.Text}: {txtK5.Text} | {lblK6.Text}: {txtK6.Text} | {lblKROI.Text}: {txtKROI.Text}"
                };
                if (_deptRows.Count > 0)
                {
                    lines.Add("");
                    lines.Add(ar ? "القسم\tدورات\tموظفون\tإكمال\tتقييم مدير\tتقييم موظفين\tتكلفة/فرد\tScore"
                                  : "Dept\tCourses\tEmps\tCompl.\tMgr\tEmp\tCost/Emp\tScore");
                    foreach (var r in _deptRows)
                        lines.Add($"{r.dept_name}\t{r.courses}\t{r.emps}\t{r.completion_pct}\t{r.mgr_rating}\t{r.emp_rating}\t{r.cost_per}\t{r.score_display}");
                }
                // The file goes to the user's desktop and is named after the year, so exporting
                // the same year again writes to the same path.
                string fp = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    $"TrainingEffectiveness_{_selectedYear}.txt");
                // File.WriteAllLines replaces any existing file; UTF-8 keeps the Arabic text.
                System.IO.File.WriteAllLines(fp, lines, System.Text.Encoding.UTF8);
                UpdateStatus((ar ? "تم التصدير: " : "Exported: ") + fp, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing needs department rows; without them, only a status message is shown.
                if (_deptRows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات للطباعة" : "No data to print", false);
                    return;
                }
                bool ar = _language == 0;
                // The header, sub-header and column layout go into static fields on App, which are
                // filled before the preview window is created.
                App.doc_orin = "1";
                App.rep_hed1 = ar ? $"فعالية التدريب — {_selectedYear}" :
                                     $"Training Effectiveness — {_selectedYear}";
                App.rep_sub_hed1 = ar
                    ? $"تقييم مدير: {txtK1.Text} | إكمال: {txtK2.Text} | حضور: {txtK3.Text} | تقييم موظفين: {txtK4.Text} | تكلفة: {txtK5.Text} | شهادات: {txtK6.Text} | ROI: {txtKROI.Text}"
                    : $"Mgr: {txtK1.Text} | Compl: {txtK2.Text} | Attend: {txtK3.Text} | Emp: {txtK4.Text} | Cost: {txtK5.Text} | Certs: {txtK6.Text} | ROI: {txtKROI.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // أعمدة التقرير
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                // Resets the layout arrays for indices 0–20 to zero widths, -30 heights and empty
                // names, so settings from another report do not carry over.
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // الأعمدة غير المستخدمة تبدأ عند i=9
                const int QTD = 9;

                App.rep_cols[1] = ar ? "القسم" : "Dept";
                App.rep_cols[2] = ar ? "دورات" : "Courses";
                App.rep_cols[3] = ar ? "موظفون" : "Emps";
                App.rep_cols[4] = ar ? "إكمال" : "Compl";
                App.rep_cols[5] = ar ? "تقييم مدير" : "Mgr";
                App.rep_cols[6] = ar ? "تقييم موظفين" : "Emp";
                App.rep_cols[7] = ar ? "تكلفة/فرد" : "Cost/Emp";
                App.rep_cols[8] = "Score";
                App.rep_cols_w[1] = 6;
                App.rep_cols_w[2] = 2f;
                App.rep_cols_w[3] = 2f;
                App.rep_cols_w[4] = 2f;
                App.rep_cols_w[5] = 2f;
                App.rep_cols_w[6] = 2f;
                App.rep_cols_w[7] = 2f;
                App.rep_cols_w[8] = 2f;
                // Gives indices from QTD (9) to 26 zero width and -10 height, which leaves only
                // the eight department columns above with widths.
                for (int i = QTD; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Arrays are sized one more than the department count. The loop below fills
                // indices up to Count - 1, and the data9–data26, signature and last arrays are
                // allocated but left empty.
                int rows = _deptRows.Count + 1;
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows];
                App.data4 = new string[rows]; App.data5 = new string[rows]; App.data6 = new string[rows];
                App.data7 = new string[rows]; App.data8 = new string[rows]; App.data9 = new string[rows];
                App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows];
                App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows];
                App.data19 = new string[rows]; App.data20 = new string[rows]; App.data21 = new string[rows];
                App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows]; App.datasignature3 = new string[rows];
                App.datasignature4 = new string[rows]; App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows]; App.datasignature9 = new string[rows];
                App.datasignature10 = new string[rows]; App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows];
                App.datalast4 = new string[rows]; App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows]; App.datalast9 = new string[rows];
                App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows];
                App.data_Fore_color = new System.Drawing.Color[rows];

                // Row i of the department list maps to index i of data1–data8 in column order:
                // name, courses, employees, completion, manager rating, employee rating, cost per
                // person, score.
                for (int i = 0; i < _deptRows.Count; i++)
                {
                    var r = _deptRows[i];
                    App.data1[i] = r.dept_name; App.data2[i] = r.courses.ToString(); App.data3[i] = r.emps.ToString();
                    App.data4[i] = r.completion_pct; App.data5[i] = r.mgr_rating; App.data6[i] = r.emp_rating;
                    App.data7[i] = r.cost_per; App.data8[i] = r.score_display;
                }

                App.ReportName = App.rep_hed1;
                // ShowDialog blocks until the preview closes, so the status message appears
                // afterwards.
                var preview = new Tools.PrintPreviewWindow("Store_code", App.rep_hed1);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
                UpdateStatus(ar ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void CmbYear_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes before the control is loaded are ignored, so the initial selection
            // from LoadYears does not trigger a second load. After that, each change with an int
            // Tag sets the year and reloads all panels.
            if (!this.IsLoaded) return;
            if (cmbYear.SelectedItem is ComboBoxItem item && item.Tag is int yr)
            { _selectedYear = yr; LoadData(); }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window receives the page language and is owned by the hosting window, shown
            // modally.
            var h = new Windows.EffectivenessHelpWindow(_language) { Owner = Window.GetWindow(this) };
            h.ShowDialog();
        }
        /// <summary>
        /// Minimizing only collapses the page; its data and fields stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) =>
            this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside a desktop window, the page asks that window to close it. Otherwise it removes
            // itself from a ContentControl parent, and under any other parent it does nothing.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        // ── Theme & Language ──────────
        void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so that the status text and indicator below are still
            // updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Changes only the stored flag, the main grid background and the page's resource
            // brushes. Rows already built keep their text colors until the next LoadData rebuilds
            // them.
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
        /// Converts a "#RRGGBB" string into a new brush; used for every color on the page.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic switches the whole page to right-to-left layout; other languages use
            // left-to-right.
            this.FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "فعالية التدريب" : "Training Effectiveness";
            txtPageSubtitle.Text = ar ? "تحليل العائد والأثر التدريبي" : "ROI & training impact analysis";
            lblK1.Text = ar ? "تقييم المدير" : "Mgr Rating";
            lblK2.Text = ar ? "نسبة الإكمال" : "Completion";
            lblK3.Text = ar ? "نسبة الحضور" : "Attendance";
            lblK4.Text = ar ? "تقييم الموظفين" : "Emp Rating";
            lblK5.Text = ar ? "تكلفة/موظف" : "Cost/Emp";
            lblK6.Text = ar ? "شهادات" : "Certificates";
            lblKROI.Text = "ROI";
            lblRatingDist.Text = ar ? "⭐ توزيع التقييمات" : "⭐ Rating Distribution";
            lblTopEffective.Text = ar ? "🏆 أعلى الدورات فعالية" : "🏆 Top Effective Courses";
            lblCatEffect.Text = ar ? "📂 فعالية التصنيفات" : "📂 Category Effectiveness";
            lblProvEffect.Text = ar ? "🏫 فعالية المزوّدين" : "🏫 Provider Effectiveness";
            lblDeptEffect.Text = ar ? "🏢 فعالية التدريب حسب القسم" : "🏢 Training Effectiveness by Dept";
            colDept.Header = ar ? "القسم" : "Department";
            colCourses.Header = ar ? "دورات" : "Courses";
            colEmps.Header = ar ? "موظفون" : "Employees";
            colComplete.Header = ar ? "إكمال" : "Compl.";
            colMgrRating.Header = ar ? "تقييم مدير" : "Mgr";
            colEmpRating.Header = ar ? "تقييم موظفين" : "Emp";
            colCost.Header = ar ? "تكلفة/فرد" : "Cost/Emp";
            colScore.Header = "Score";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
