/*
 * Shows interview evaluations as a filterable, paged comparison grid, with summary counts, and can
 * print the filtered rows or open one evaluation for editing. The constructor runs LoadData once:
 * it queries the evaluations joined to interviews, candidates and evaluators and turns each
 * database row into a FeedbackRow with display text and brushes already computed. The KPI counts
 * are taken from the full list in _allRows. The search box, both combos and the clickable zones
 * narrow that list into _filteredRows, and ApplyPagination shows one page of it in the grid.
 * Printing copies the filtered rows into shared App arrays before it opens the preview window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;
using ST = Stimulsoft.Report;

namespace Work_Hub.Recruitment.Recruitment4
{
    /// <summary>
    /// Interview Feedback Summary — Comparison Table
    /// table: interview_evaluations + interviews + candidates + employees
    /// الشاشة تعرض ملخص تقييم المقابلة والنتيجة والتوصية والمقارنة بين المرشحين
    /// </summary>
    public partial class InterviewFeedbackPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value gives English. It is
        /// read once in the constructor, so later changes to App.Language do not reach this page.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Every evaluation loaded by the last successful LoadData, newest interview first. If a
        /// load fails, the previous contents stay.
        /// </summary>
        private List<FeedbackRow> _allRows = new();
        /// <summary>
        /// Subset of _allRows that passes all current filters, in the same order. It feeds both the
        /// paging and the printed report.
        /// </summary>
        private List<FeedbackRow> _filteredRows = new();
        /// <summary>
        /// The zone picked by clicking a KPI card, for example "Hire" or "GradeLow". An empty
        /// string means no zone filter.
        /// </summary>
        private string _zoneFilter = "";
        private int _pageSize = 50;
        /// <summary>
        /// Page numbers start at 1. ApplyPagination clamps this value into 1.._totalPages each time
        /// it runs.
        /// </summary>
        private int _currentPage = 1;
        private int _totalPages = 1;


        /// <summary>
        /// Builds the page, then fills text, theme, combos and data in that order. If the
        /// permission check fails, the constructor returns right after InitializeComponent and
        /// nothing is loaded.
        /// </summary>
        public InterviewFeedbackPage()
        {
            InitializeComponent();
            // ── Permission gate ─────────────────────────────────────────────
            if (!PermissionGate.RequireAccess(this, "recruitment", autoClose: true)) return;
            // Button permissions are applied on Loaded and not here, so the check runs once the
            // visual tree is in place.
            this.Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");

            // _language must be set before ApplyLanguage and LoadFilterCombos run, because both
            // pick their text from it. ApplyLanguage also sets the column headers that printing
            // later copies.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadFilterCombos();
            LoadData();
         
        }

        /// <summary>
        /// Fills the recommendation and grade combos. Each item shows Name and yields Code as
        /// SelectedValue. The Codes match the values stored in the database, so ApplyFilters can
        /// compare them directly.
        /// </summary>
        private void LoadFilterCombos()
        {
            bool ar = _language == 0;

            cmbRecFilter.DisplayMemberPath = "Name"; cmbRecFilter.SelectedValuePath = "Code";
            // The first item has Code "", which ApplyFilters reads as "no filter on this field".
            cmbRecFilter.ItemsSource = new LookupOption[] {
              new LookupOption { Code = "",             Name = ar ? "— كل التوصيات —" : "— All —" },
              new LookupOption { Code = "StrongHire",   Name = ar ? "✅✅ توظيف مؤكد" : "✅✅ Strong Hire" },
              new LookupOption { Code = "Hire",         Name = ar ? "✅ توظيف"       : "✅ Hire" },
              new LookupOption { Code = "Maybe",        Name = ar ? "🤔 ربما"         : "🤔 Maybe" },
              new LookupOption { Code = "NoHire",       Name = ar ? "❌ لا توظيف"   : "❌ No Hire" },
              new LookupOption { Code = "StrongNoHire", Name = ar ? "❌❌ رفض مؤكد"  : "❌❌ Strong No" },
            };
            // Setting the index here raises SelectionChanged during construction. Filter_Changed
            // ignores it because the page is not loaded yet.
            cmbRecFilter.SelectedIndex = 0;

            cmbGradeFilter.DisplayMemberPath = "Name"; cmbGradeFilter.SelectedValuePath = "Code";
            cmbGradeFilter.ItemsSource = new LookupOption[] {
              new LookupOption { Code = "",   Name = ar ? "— كل التقديرات —" : "— All Grades —" },
              new LookupOption { Code = "A+", Name = "A+" }, new LookupOption { Code = "A", Name = "A" },
              new LookupOption { Code = "B",  Name = "B"  }, new LookupOption { Code = "C", Name = "C" },
              new LookupOption { Code = "F",  Name = "F"  },
            };
            cmbGradeFilter.SelectedIndex = 0;
        }

        // ══════════════════════════════════════════════════════════════
        //  LOAD DATA
        // ══════════════════════════════════════════════════════════════
        private void LoadData()
        {
            try
            {
                bool ar = _language == 0;
                // The name expression is chosen by language, with the other language's name as a
                // fallback. For example, an Arabic UI shows full_name_en when full_name_ar is
                // NULL. Only these two fixed strings are placed into the SQL.
                string cand = ar ? "ISNULL(c.full_name_ar, c.full_name_en)" : "ISNULL(c.full_name_en, c.full_name_ar)";
                string eval = ar ? "ISNULL(e.full_name_ar, e.full_name_en)" : "ISNULL(e.full_name_en, e.full_name_ar)";

                // The INNER JOIN keeps only evaluations whose interview exists. The LEFT JOINs
                // keep an evaluation even when the candidate is missing or the evaluator is
                // missing or inactive; in those cases the name comes back NULL and becomes "".
                // Sorting by interview_date DESC puts the newest first.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ev.interview_id,
                           ev.recommendation,
                           ISNULL(ev.overall_rating, 0) AS overall_rating,
                           ev.total_score, ev.total_pct, ev.grade,
                           ev.strengths, ev.weaknesses,
                           i.interview_date, i.interview_type, i.candidate_id,
                           {cand} AS cand_name,
                           {eval} AS eval_name
                    FROM   interview_evaluations ev
                    INNER  JOIN interviews i
                           ON  ev.interview_id = i.interview_code
                            
                    LEFT   JOIN candidates c
                           ON  i.candidate_id       = c.candidate_code
                           
                    LEFT   JOIN employees e
                           ON  ev.evaluator_id         = e.emp_code
                           AND ISNULL(e.is_active, 1)  = 1
                    
                    ORDER  BY i.interview_date DESC");

                // Projects each DataRow into a display-ready FeedbackRow. Brushes, star text and
                // formatted strings are computed once here, so the grid only binds to them.
                _allRows = dt.Rows.Cast<DataRow>().Select(r =>
                {
                    // A NULL grade arrives as DBNull, whose ToString() is empty. So gr becomes "",
                    // and it gets the default grey colors and matches neither grade KPI.
                    string gr = (r["grade"]?.ToString() ?? "—").Trim();
                    var (gBg, gFg) = GetGradeColors(gr);
                    string rec = r["recommendation"]?.ToString() ?? "";
                    var (rBg, rFg, rDisp) = GetRecStyle(rec);
                    // A NULL or unparsable total_pct becomes 0. That row then shows "0%", an empty
                    // score bar and the red color.
                    double pct = double.TryParse(r["total_pct"]?.ToString(), out double p) ? p : 0;
                    // The SQL replaces a NULL rating with 0, so the conversion has a number to
                    // work on. A rating of 0 then displays "—" instead of stars.
                    int overall = Convert.ToInt32(r["overall_rating"]);
                    string tp = r["interview_type"]?.ToString() ?? "";

                    // The score bar is pct scaled to 60 units. For example, 75% gives width 45 and
                    // green (70 or more), 55% gives amber (50 to 69), and 40% gives red. A rating
                    // of 3 yields "★★★☆☆".
                    return new FeedbackRow
                    {
                        interview_code = r["interview_id"]?.ToString() ?? "",
                        candidate_name = r["cand_name"]?.ToString() ?? "",
                        candidate_code = r["candidate_id"]?.ToString() ?? "",
                        interview_date = r["interview_date"] != DBNull.Value
                                         ? Convert.ToDateTime(r["interview_date"]).ToString("yyyy-MM-dd") : "",
                        type_display = GetTypeShort(tp),
                        evaluator_name = r["eval_name"]?.ToString() ?? "",
                        total_pct = $"{pct:F0}%",
                        total_pct_num = pct,
                        score_bar_width = pct / 100.0 * 60,
                        score_bar_color = pct >= 70 ? ToBrush("#22C55E") : pct >= 50 ? ToBrush("#F59E0B") : ToBrush("#EF4444"),
                        grade = gr,
                        grade_bg = gBg,
                        grade_fg = gFg,
                        recommendation = rec,
                        rec_display = rDisp,
                        rec_bg = rBg,
                        rec_fg = rFg,
                        overall_rating = overall,
                        rating_stars = overall > 0 ? new string('★', overall) + new string('☆', 5 - overall) : "—",
                        strengths = r["strengths"]?.ToString() ?? "",
                        weaknesses = r["weaknesses"]?.ToString() ?? "",
                    };
                }).ToList();

                // The KPIs are refreshed first, from the unfiltered list. ApplyFilters then
                // rebuilds the visible page, so the grid and the counts come from the same load.
                UpdateKPIs();
                ApplyFilters();
                // The status reports the full loaded count, not the count left after filtering.
                UpdateStatus(ar ? $"تم تحميل {_allRows.Count} تقييم" : $"Loaded {_allRows.Count} evaluations", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Turns a stored interview type into a short localized label. Any type not listed is shown
        /// as-is.
        /// </summary>
        private string GetTypeShort(string tp)
        {
            bool ar = _language == 0;
            return tp switch
            {
                "InPerson" => ar ? "حضوري" : "In-Person",
                "Phone" => ar ? "هاتفي" : "Phone",
                "Video" => ar ? "فيديو" : "Video",
                "Panel" => ar ? "لجنة" : "Panel",
                "Technical" => ar ? "تقني" : "Technical",
                "HR" => "HR",
                "Final" => ar ? "نهائي" : "Final",
                _ => tp
            };
        }

        /// <summary>
        /// Gives the badge background and text brushes for a grade. C and F share a background but
        /// use different text colors. Any other value, including "", gets grey.
        /// </summary>
        private static (SolidColorBrush bg, SolidColorBrush fg) GetGradeColors(string gr) => gr switch
        {
            "A+" => (ToBrush("#DCFCE7"), ToBrush("#166534")),
            "A" => (ToBrush("#DBEAFE"), ToBrush("#1E40AF")),
            "B" => (ToBrush("#FEF3C7"), ToBrush("#92400E")),
            "C" => (ToBrush("#FEE2E2"), ToBrush("#991B1B")),
            "F" => (ToBrush("#FEE2E2"), ToBrush("#DC2626")),
            _ => (ToBrush("#F1F5F9"), ToBrush("#475569")),
        };

        /// <summary>
        /// Gives the badge brushes and the localized short label for a recommendation code. Unknown
        /// or empty codes show "—" in grey.
        /// </summary>
        private (SolidColorBrush bg, SolidColorBrush fg, string disp) GetRecStyle(string rec)
        {
            bool ar = _language == 0;
            return rec switch
            {
                "StrongHire" => (ToBrush("#DCFCE7"), ToBrush("#166534"), ar ? "✅✅ مؤكد" : "✅✅ Strong"),
                "Hire" => (ToBrush("#D1FAE5"), ToBrush("#065F46"), ar ? "✅ توظيف" : "✅ Hire"),
                "Maybe" => (ToBrush("#FEF3C7"), ToBrush("#92400E"), ar ? "🤔 ربما" : "🤔 Maybe"),
                "NoHire" => (ToBrush("#FEE2E2"), ToBrush("#991B1B"), ar ? "❌ رفض" : "❌ No Hire"),
                "StrongNoHire" => (ToBrush("#FEE2E2"), ToBrush("#7F1D1D"), ar ? "❌❌ رفض" : "❌❌ Strong No"),
                _ => (ToBrush("#F1F5F9"), ToBrush("#475569"), "—")
            };
        }

        // ── KPIs ──────────────────────────────────────────────────
        private void UpdateKPIs()
        {
            // All counts use _allRows, so they stay the same while filters change. Each group
            // matches the zone that Zone_Click filters on with the same name.
            txtKAll.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            // The Hire card merges StrongHire and Hire, and the No Hire card merges NoHire and
            // StrongNoHire.
            txtKHire.Text = _allRows.Count(r => r.recommendation == "StrongHire" || r.recommendation == "Hire").ToString();
            txtKMaybe.Text = _allRows.Count(r => r.recommendation == "Maybe").ToString();
            txtKNoHire.Text = _allRows.Count(r => r.recommendation == "NoHire" || r.recommendation == "StrongNoHire").ToString();
            txtKGradeA.Text = _allRows.Count(r => r.grade == "A+" || r.grade == "A").ToString();
            txtKGradeLow.Text = _allRows.Count(r => r.grade == "C" || r.grade == "F").ToString();
        }

        // ── Filter / Pagination ───────────────────────────────────
        private void ApplyFilters()
        {
            // Reads all filter inputs each time it runs. The search text is lowercased so that
            // matching ignores case.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            string recF = cmbRecFilter?.SelectedValue as string ?? "";
            string gradeF = cmbGradeFilter?.SelectedValue as string ?? "";

            // A row is kept only if it passes every active filter: zone, then search, then
            // recommendation, then grade.
            _filteredRows = _allRows.Where(r =>
            {
                // "All" is treated the same as no zone. An unknown zone tag falls to the default
                // arm and keeps every row.
                if (!string.IsNullOrEmpty(_zoneFilter) && _zoneFilter != "All")
                {
                    bool z = _zoneFilter switch
                    {
                        "Hire" => r.recommendation == "StrongHire" || r.recommendation == "Hire",
                        "Maybe" => r.recommendation == "Maybe",
                        "NoHire" => r.recommendation == "NoHire" || r.recommendation == "StrongNoHire",
                        "GradeA" => r.grade == "A+" || r.grade == "A",
                        "GradeLow" => r.grade == "C" || r.grade == "F",
                        _ => true
                    };
                    if (!z) return false;
                }
                // The search matches as a substring in any of three fields: candidate name,
                // interview code or evaluator name. For example, "int-01" finds every code
                // containing it.
                if (!string.IsNullOrEmpty(search) &&
                    !r.candidate_name.ToLower().Contains(search) &&
                    !r.interview_code.ToLower().Contains(search) &&
                    !r.evaluator_name.ToLower().Contains(search)) return false;
                if (!string.IsNullOrEmpty(recF) && r.recommendation != recF) return false;
                // Grades were already trimmed when the rows were built; trimming again here keeps
                // the comparison exact.
                if (!string.IsNullOrEmpty(gradeF) && r.grade.Trim() != gradeF) return false;
                return true;
            }).ToList();

            // Paging is recomputed after every filter change, because the page count depends on
            // the filtered total.
            ApplyPagination();
        }

        private void ApplyPagination()
        {
            // The page count rounds up, with a minimum of 1. For example, 120 rows at 50 per page
            // gives 3 pages, and 0 rows still gives page 1 of 1.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            if (_currentPage < 1) _currentPage = 1;
            // Page 3 of that example skips 100 rows and shows rows 100 to 119. The grid receives a
            // new list each time.
            dgFeedback.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            // The empty message follows the filtered total, not the rows on the current page.
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyPagination(); }
        /// <summary>
        /// Prev and Next stop at the ends, but the page is redrawn even when the page number does
        /// not change.
        /// </summary>
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) _currentPage--; ApplyPagination(); }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) _currentPage++; ApplyPagination(); }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyPagination(); }
        private void PageSize_Changed(object s, SelectionChangedEventArgs e)
        {
            // This ignores the SelectionChanged raised while the XAML is still being loaded,
            // before the grid and data are ready.
            if (!IsLoaded) return;
            // The page size is parsed from the selected item's text. If parsing fails, it falls
            // back to 50. The page resets to 1 because old page numbers no longer line up.
            _pageSize = int.TryParse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString(), out int ps) ? ps : 50;
            _currentPage = 1; ApplyPagination();
        }

        // ── Filter events ─────────────────────────────────────────
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The IsLoaded guard skips the selection events raised when LoadFilterCombos sets the
        /// default indexes during construction.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (IsLoaded) { _currentPage = 1; ApplyFilters(); } }
        /// <summary>
        /// Clearing the text and combos can trigger the change handlers, which filter while the old
        /// zone is still set. The final ApplyFilters, after _zoneFilter is cleared, is the call
        /// that gives the result.
        /// </summary>
        private void BtnClearFilters_Click(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            cmbRecFilter.SelectedIndex = 0;
            cmbGradeFilter.SelectedIndex = 0;
            _zoneFilter = "";
            _currentPage = 1;
            ApplyFilters();
        }
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

        private void Zone_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border b && b.Tag is string z)
            {
                // Clicking the active zone again turns it off; clicking another zone replaces it.
                // Zones are set through the Border's string Tag.
                _zoneFilter = _zoneFilter == z ? "" : z;
                _currentPage = 1;
                ApplyFilters();
            }
        }

        private void DgFeedback_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no selected FeedbackRow does nothing. Otherwise the row's
            // interview code is passed on.
            if (dgFeedback.SelectedItem is not FeedbackRow r) return;
            // افتح شاشة InterviewEvaluationPage بنفس الـ interview_code
            OpenEvalForCandidate(r.interview_code);
        }

        // ══════════════════════════════════════════════════════════════
        //  STIMULSOFT PRINT REPORT
        // ══════════════════════════════════════════════════════════════
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty filtered list stops the print with a status message before any shared
                // report state is touched.
                if (_filteredRows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // ── 1. Reset globals (ملاحظات المقابلات) ────────────────
                App.doc_orin = "1";
                // The report title comes from the page title, which ApplyLanguage localized.
                App.rep_hed1 = txtPageTitle.Text;

                App.rep_sub_hed1 = App.rep_sub_hed2 =
                App.rep_sub_hed3 = App.rep_sub_hed4 = "";

                // These report settings live in static App fields shared across pages, so each
                // print clears them first. Otherwise values from an earlier report would carry
                // over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = App.rep_cols_wl[i] = App.rep_cols_l2[i] = App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // ── 2. Column headers from DataGrid ──────────────────────
                App.rep_cols[1] = colIntCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colCandidate.Header?.ToString() ?? "";
                App.rep_cols[3] = colDate.Header?.ToString() ?? "";
                App.rep_cols[4] = colScore.Header?.ToString() ?? "";
                App.rep_cols[5] = colGrade.Header?.ToString() ?? "";
                App.rep_cols[6] = colRecommendation.Header?.ToString() ?? "";
                App.rep_cols[7] = colRating.Header?.ToString() ?? "";

                // Column widths — 7 columns
                App.rep_cols_w[1] = 2.0;
                App.rep_cols_w[2] = 7.0;
                App.rep_cols_w[3] = 2.5;
                App.rep_cols_w[4] = 2.0;
                App.rep_cols_w[5] = 1.5;
                App.rep_cols_w[6] = 3.0;
                App.rep_cols_w[7] = 2.0;

                // Column slots 8 to 26 get zero width and these fixed values, so only the seven
                // columns filled above are laid out. The widths set above add up to 20.
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // ── 3. Data arrays ────────────────────────────────────────
                int n = _filteredRows.Count + 1;
                // Each array has one slot more than the filtered row count. Only indexes 0 to
                // count-1 are filled below, and the extra slot stays null.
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

                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];

                // Every filtered row is printed, on all pages and not only the visible one. The
                // type and evaluator columns are left out.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    App.data1[i] = r.interview_code;
                    App.data2[i] = r.candidate_name;
                    App.data3[i] = r.interview_date;
                    App.data4[i] = r.total_pct;
                    App.data5[i] = r.grade;
                    App.data6[i] = r.rec_display;
                    App.data7[i] = r.rating_stars;
                }

                // ── 4. Open PrintPreviewWindow ─────
                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview is closed, and it reads the App fields
                // filled above.
                var previewWin = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                previewWin.ApplyTheme(_isDarkMode);
                previewWin.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var w = new Windows.InterviewFeedbackHelpWindow(_language);
            // If setting the owner fails, the error is ignored and the help dialog still opens.
            try { w.Owner = Window.GetWindow(this); } catch { }
            w.ShowDialog();
        }
        /// <summary>
        /// This only collapses the control; it is not closed or unloaded.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // If the host is the desktop window, the page is closed through it. Otherwise the host
            // window is closed, and if there is no window the control is removed from its
            // ContentControl.
            var w = Window.GetWindow(this);
            if (w is desktop mw) mw.CloseCurrentPage();
            else if (w != null) w.Close();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        // ══════════════════════════════════════════════════════════════
        //  STATUS
        // ══════════════════════════════════════════════════════════════
        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored so that the inline status text and indicator still
            // update.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ══════════════════════════════════════════════════════════════
        //  THEME
        // ══════════════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // The dark and light palettes replace the brushes stored under these keys in the
            // control's own Resources. Elements that look up these keys then take the new colors.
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
        /// Parses a hex color string into a new brush. An invalid string would throw, so callers
        /// pass only fixed literals.
        /// </summary>
        private static SolidColorBrush ToBrush(string h) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(h));

        // ══════════════════════════════════════════════════════════════
        //  LANGUAGE
        // ══════════════════════════════════════════════════════════════
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic flips the whole control to right-to-left, including the grid column order.
            this.FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = ar ? "ملاحظات المقابلات" : "Interview Feedback";
            txtPageSubtitle.Text = ar ? "عرض نتائج تقييمات المقابلات ومقارنة الأداء" : "View evaluation results and compare performance";
            lblKAll.Text = ar ? "إجمالي التقييمات" : "Total Evals";
            lblKHire.Text = ar ? "توظيف" : "Hire";
            lblKMaybe.Text = ar ? "ربما" : "Maybe";
            lblKNoHire.Text = ar ? "رفض" : "No Hire";
            lblKGradeA.Text = "A / A+";
            lblKGradeLow.Text = "C / F";
            txtSearch.ToolTip = ar ? "بحث بالاسم أو الكود أو المقيّم" : "Search by name, code or evaluator";
            colIntCode.Header = ar ? "كود المقابلة" : "Int. Code";
            colCandidate.Header = ar ? "المرشح" : "Candidate";
            colDate.Header = ar ? "التاريخ" : "Date";
            colType.Header = ar ? "النوع" : "Type";
            colEvaluator.Header = ar ? "المقيّم" : "Evaluator";
            colScore.Header = ar ? "النتيجة" : "Score";
            colGrade.Header = ar ? "التقدير" : "Grade";
            colRecommendation.Header = ar ? "التوصية" : "Recommend";
            colRating.Header = ar ? "إجمالي" : "Overall";
            txtEmpty.Text = ar ? "لا توجد تقييمات بعد" : "No evaluations yet";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }

        /// <summary>
        /// Opens InterviewEvaluationPage for the given interview code in a borderless modal window
        /// of 1100 by 750.
        /// </summary>
        private void OpenEvalForCandidate(string code)
        {
            try
            {
                // افتح شاشة تقييم المقابلة في نافذة منفصلة
                var page = new InterviewEvaluationPage(code);

                // أنشئ Window لعرض الصفحة
                bool ar = _language == 0;
                var win = new Window
                {
                    Title = ar ? "تعديل تقييم المقابلة" : "Edit Interview Evaluation",
                    Content = page,
                    Width = 1100,
                    Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };

                // The page receives its host window through Tag.
                page.Tag = win;
                // Data is reloaded when the editor closes, so any saved change appears in the grid
                // and the KPIs. Because ShowDialog blocks, this reload runs before
                // OpenEvalForCandidate returns.
                win.Closed += (s2, e2) => { LoadData(); };
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

    }
}
