/*
 * Drives a candidate search screen: the filter combos and text boxes become an AND-joined SQL
 * WHERE clause, and the matching candidates rows become display rows scored against free-text
 * keywords and skills, then shown a page at a time in the grid. The full result list lives in
 * _results, and each later step reads it: the KPI tiles, ApplyPagination slicing it into the grid,
 * and the print handler copying it into the App-wide report arrays before opening the preview
 * window. The constructor must pass the recruitment permission check before language, theme,
 * combos and the total count are set up. ApplyLanguage runs first because the printed column
 * titles come from the grid headers it sets. Double-clicking a row opens that candidate in a modal
 * window and reruns the search when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Recruitment.Recruitment3
{
    public partial class SearchCandidatesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language code read once at construction; 0 selects Arabic text and right-to-left layout,
        /// and any other value selects English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Current theme, kept so the print preview window opened later gets the same mode;
        /// ApplyTheme updates it.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Full filtered and scored list from the last search; the grid only ever shows a
        /// page-sized slice of it, while printing and the KPI tiles use all of it.
        /// </summary>
        private List<SearchResultRow> _results = new();
        /// <summary>
        /// Paging state: _currentPage is 1-based, and _totalPages is recomputed by ApplyPagination
        /// and never drops below 1, even with no results.
        /// </summary>
        private int _pageSize = 50, _currentPage = 1, _totalPages = 1;
        /// <summary>
        /// Row count of the whole candidates table, independent of any filter.
        /// </summary>
        private int _totalCandidates;

        public SearchCandidatesPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If the recruitment access check fails, the constructor stops here, so none of the
            // language, theme, combo or count setup below runs; autoClose is passed so the gate
            // can dismiss the page itself.
            if (!Services.PermissionGate.RequireAccess(this, "recruitment", autoClose: true)) return;
            // Button-level permissions are applied on Loaded, once the visual tree holding the
            // buttons exists.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "recruitment");

            // Must run before printing can work, because BtnPrint_Click copies the grid column
            // headers set here into the report titles.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadFilterCombos();
            LoadTotalCount();
        }

        // ──────────────────────── TOOLBAR ────────────────────────

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing to print, the report fields are left untouched and only the status
                // bar reports it.
                if (_results.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد نتائج" : "No results", false);
                    return;
                }
                // The report is described entirely through shared static fields on App that the
                // preview window reads, so the header, width and caption slots are reset first to
                // clear values left by whatever report was printed before.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = _language == 0 ? $"نتائج: {_results.Count}" : $"Results: {_results.Count}";
                App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = App.rep_cols_wl[i] = App.rep_cols_l2[i] = App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // Only seven columns are printed, titled from the current grid headers so the
                // report follows the UI language; the match, phone and CV columns are left out.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colEmail.Header?.ToString() ?? "";
                App.rep_cols[4] = colSkills.Header?.ToString() ?? "";
                App.rep_cols[5] = colRating.Header?.ToString() ?? "";
                App.rep_cols[6] = colExp.Header?.ToString() ?? "";
                App.rep_cols[7] = colStatus.Header?.ToString() ?? "";
                // Relative widths for the seven printed columns; slots 8 to 26 are zeroed just
                // below, with a header value of -10.
                App.rep_cols_w[1] = 2.0; App.rep_cols_w[2] = 4.5; App.rep_cols_w[3] = 3.5;
                App.rep_cols_w[4] = 4.5; App.rep_cols_w[5] = 2.0; App.rep_cols_w[6] = 1.5; App.rep_cols_w[7] = 2.0;
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Each data array gets one slot more than there are results; the loop fills
                // indexes 0 to Count-1 and the last slot stays null. For 3 results the arrays have
                // length 4.
                int n = _results.Count + 1;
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
                // Copies the whole _results list, not just the page visible in the grid, using the
                // same display strings the grid shows (stars, dash placeholders, localized
                // status).
                for (int i = 0; i < _results.Count; i++)
                {
                    var r = _results[i];
                    App.data1[i] = r.candidate_code; App.data2[i] = r.full_name;
                    App.data3[i] = r.email; App.data4[i] = r.skills_preview;
                    App.data5[i] = r.rating_stars; App.data6[i] = r.exp_display; App.data7[i] = r.status_display;
                }
                App.ReportName = txtPageTitle.Text;
                // Opened modally, so the shared App report fields stay as set here until the
                // preview closes.
                var wnd = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                wnd.ApplyTheme(_isDarkMode);
                wnd.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Only hides this control; nothing in this class makes it visible again.
            Visibility = Visibility.Collapsed;
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            Windows.ScreenHelp.Show(this, null);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Tries the hosts in order: the application's desktop window closes just this page,
            // any other owning window is closed outright, and as a last resort the page is
            // detached from a ContentControl parent.
            var wnd = Window.GetWindow(this);
            if (wnd is desktop desk)  { desk.CloseCurrentPage(); return; }
            if (wnd != null)          { wnd.Close();  return; }
            if (Parent is ContentControl cc) { cc.Content = null; }
        }

        // ──────────────────────── COMBOS & LOAD ────────────────────────

        private void LoadFilterCombos()
        {
            bool ar = (_language == 0);

            // Every combo shows Name and exposes Code as SelectedValue. The first entry carries an
            // empty Code (or 0 for rating), which ExecuteSearch treats as no filter, and
            // SelectedIndex 0 selects it.
            cmbSStatus.DisplayMemberPath = "Name"; cmbSStatus.SelectedValuePath = "Code";
            cmbSStatus.ItemsSource = new[]
            {
                new LookupOption { Code = "",           Name = ar ? "— الكل —"        : "— All —"         },
                new LookupOption { Code = "New",        Name = ar ? "جديد"            : "New"             },
                new LookupOption { Code = "Screening",  Name = ar ? "فرز"             : "Screening"       },
                new LookupOption { Code = "Interview",  Name = ar ? "مقابلة"          : "Interview"       },
                new LookupOption { Code = "ShortListed",Name = ar ? "قائمة قصيرة"    : "Short Listed"    },
                new LookupOption { Code = "Offered",    Name = ar ? "عرض مقدم"        : "Offered"         },
                new LookupOption { Code = "Hired",      Name = ar ? "تم التوظيف"      : "Hired"           },
                new LookupOption { Code = "Rejected",   Name = ar ? "مرفوض"           : "Rejected"        },
            };
            cmbSStatus.SelectedIndex = 0;

            cmbSSource.DisplayMemberPath = "Name"; cmbSSource.SelectedValuePath = "Code";
            cmbSSource.ItemsSource = new[]
            {
                new LookupOption { Code = "",         Name = ar ? "— الكل —" : "— All —"  },
                new LookupOption { Code = "LinkedIn", Name = "LinkedIn"                     },
                new LookupOption { Code = "Indeed",   Name = "Indeed"                       },
                new LookupOption { Code = "Website",  Name = ar ? "الموقع"  : "Website"   },
                new LookupOption { Code = "Referral", Name = ar ? "ترشيح"   : "Referral"  },
                new LookupOption { Code = "Agency",   Name = ar ? "وكالة"   : "Agency"    },
                new LookupOption { Code = "WalkIn",   Name = ar ? "مباشر"   : "Walk-In"   },
                new LookupOption { Code = "Other",    Name = ar ? "أخرى"    : "Other"     },
            };
            cmbSSource.SelectedIndex = 0;

            cmbSQual.DisplayMemberPath = "Name"; cmbSQual.SelectedValuePath = "Code";
            // Qualification codes are digit strings that ExecuteSearch compares with >=, so each
            // choice is labeled and applied as a minimum level.
            cmbSQual.ItemsSource = new[]
            {
                new LookupOption { Code = "", Name = ar ? "— الكل —" : "— All —"    },
                new LookupOption { Code = "1", Name = ar ? "ثانوية+" : "HS+"        },
                new LookupOption { Code = "2", Name = ar ? "دبلوم+"  : "Diploma+"   },
                new LookupOption { Code = "3", Name = ar ? "بكالوريوس+" : "Bachelor+" },
                new LookupOption { Code = "4", Name = ar ? "ماجستير+" : "Master+"   },
                new LookupOption { Code = "5", Name = ar ? "دكتوراه"  : "PhD"       },
            };
            cmbSQual.SelectedIndex = 0;

            cmbSMinRating.DisplayMemberPath = "Name"; cmbSMinRating.SelectedValuePath = "Code";
            var rr = new List<LookupOption> { new() { Code = "0", Name = ar ? "— الكل —" : "— All —" } };
            // "★".PadRight(i, '★') yields i stars, so i = 3 gives "★★★ (3+)"; Code holds the digit
            // that ExecuteSearch parses as the minimum rating.
            for (int i = 1; i <= 5; i++) rr.Add(new() { Code = i.ToString(), Name = "★".PadRight(i, '★') + $" ({i}+)" });
            cmbSMinRating.ItemsSource = rr;
            cmbSMinRating.SelectedIndex = 0;

            cmbSGender.DisplayMemberPath = "Name"; cmbSGender.SelectedValuePath = "Code";
            cmbSGender.ItemsSource = new[]
            {
                new LookupOption { Code = "",  Name = ar ? "— الكل —" : "— All —" },
                new LookupOption { Code = "M", Name = ar ? "ذكر"  : "Male"   },
                new LookupOption { Code = "F", Name = ar ? "أنثى" : "Female" },
            };
            cmbSGender.SelectedIndex = 0;
        }

        private void LoadTotalCount()
        {
            try
            {
                // Counts the whole table once at construction; later searches do not refresh this
                // tile.
                var dt = DatabaseHelper.ExecuteQuery("SELECT COUNT(*) FROM candidates");
                // An empty result falls back to 0; any query or conversion failure shows a dash
                // instead of a number.
                _totalCandidates = dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0][0]) : 0;
                txtKTotal.Text = _totalCandidates.ToString();
            }
            catch { txtKTotal.Text = "—"; }
        }

        // ──────────────────────── SEARCH ────────────────────────

        private void BtnSearch_Click(object sender, RoutedEventArgs e) => ExecuteSearch();

        /// <summary>
        /// Runs the whole pipeline: SQL filtering, row building and scoring, an optional re-sort,
        /// the KPI update and first-page display. Any exception is shown in the status bar instead.
        /// </summary>
        private void ExecuteSearch()
        {
            try
            {
                bool ar = (_language == 0);
                // The display name prefers the column in the UI language and falls back to the
                // other one when it is NULL.
                string nameCol = ar ? "ISNULL(c.full_name_ar, c.full_name_en)" : "ISNULL(c.full_name_en, c.full_name_ar)";

                // Each active filter appends one condition here; the conditions are joined with
                // AND, so every filter narrows the result.
                var wp = new List<string>();

                string nameSearch = txtNameSearch.Text.Trim();
                if (!string.IsNullOrEmpty(nameSearch))
                {
                    string safe = nameSearch.Replace("'", "''");
                    // Name text matches as a substring of either the Arabic or the English name.
                    wp.Add($"(c.full_name_ar LIKE N'%{safe}%' OR c.full_name_en LIKE N'%{safe}%')");
                }

                string statusVal = cmbSStatus.SelectedValue as string ?? "";
                if (!string.IsNullOrEmpty(statusVal)) wp.Add($"c.status = N'{statusVal}'");

                string srcVal = cmbSSource.SelectedValue as string ?? "";
                if (!string.IsNullOrEmpty(srcVal)) wp.Add($"c.source = N'{srcVal}'");

                string qualVal = cmbSQual.SelectedValue as string ?? "";
                // A NULL qualification is compared as '0', so it drops out as soon as any level is
                // chosen.
                if (!string.IsNullOrEmpty(qualVal)) wp.Add($"ISNULL(c.qualification_id,'0') >= N'{qualVal}'");

                // Empty or unparsable input leaves minExp at 0, which applies no experience
                // filter.
                int.TryParse(txtMinExp.Text.Trim(), out int minExp);
                if (minExp > 0) wp.Add($"ISNULL(c.experience_years,0) >= {minExp}");

                // The "All" entry has Code 0, so it also yields no rating filter.
                int minRating = int.TryParse(cmbSMinRating.SelectedValue as string, out int r2) ? r2 : 0;
                if (minRating > 0) wp.Add($"ISNULL(c.rating,0) >= {minRating}");

                string genderVal = cmbSGender.SelectedValue as string ?? "";
                if (!string.IsNullOrEmpty(genderVal)) wp.Add($"c.gender = N'{genderVal}'");

                // "Has CV only" treats a NULL cv_path and an empty one alike as missing.
                if (chkHasCV.IsChecked == true) wp.Add("ISNULL(c.cv_path,'') <> ''");

                // With no active filter the clause becomes 1=1 and all candidates are returned.
                string where = wp.Count > 0 ? string.Join(" AND ", wp) : "1=1";
                // Rows come back with the highest code first; that order holds unless keyword or
                // skill scoring re-sorts them below.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"
                    SELECT c.candidate_code, {nameCol} AS full_name,
                           c.email, c.phone, c.skills, c.notes,
                           ISNULL(c.rating,0)           AS rating,
                           ISNULL(c.experience_years,0) AS experience_years,
                           c.status, c.cv_path, c.qualification_id, c.gender, c.source
                    FROM   candidates c
                    WHERE  {where}
                    ORDER  BY c.candidate_code DESC");

                // Keyword / skill scoring
                string kwText   = txtKeywords.Text.Trim().ToLower();
                // Both inputs are lower-cased so that matching against the lower-cased row text in
                // CalculateMatchScore ignores case.
                string skillText = txtSkillSearch.Text.Trim().ToLower();
                // Keywords split on spaces, commas and semicolons, so each word is its own term.
                string[] keywords = string.IsNullOrEmpty(kwText)    ? Array.Empty<string>() : kwText.Split(new[]{' ',',',';'}, StringSplitOptions.RemoveEmptyEntries);
                // Skills split only on commas and semicolons, so a multi-word skill such as
                // "machine learning" stays one term; blanks left after trimming are dropped.
                string[] skillList = string.IsNullOrEmpty(skillText) ? Array.Empty<string>() : skillText.Split(new[]{',',';'}, StringSplitOptions.RemoveEmptyEntries).Select(s=>s.Trim()).Where(s=>s.Length>0).ToArray();

                // A new list replaces the previous results rather than being appended to.
                _results = new List<SearchResultRow>();
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    var status = row["status"]?.ToString() ?? "New";
                    var (bg, fg, statusDisp) = GetStatusStyle(status);
                    // The query already wraps rating and experience_years in ISNULL(...,0), so
                    // these conversions receive numbers even for empty columns.
                    int r3    = Convert.ToInt32(row["rating"]);
                    int exp   = Convert.ToInt32(row["experience_years"]);
                    string sk = row["skills"]?.ToString() ?? "";
                    string nt = row["notes"]?.ToString() ?? "";
                    string cvPath = row["cv_path"]?.ToString() ?? "";

                    // Calculate match score
                    int matchScore = CalculateMatchScore(
                        row["full_name"]?.ToString()?? "",
                        row["email"]?.ToString() ?? "",
                        sk, nt, r3, exp, keywords, skillList);

                    // Each row keeps raw values (rating, skills, cv_path) for the KPIs alongside
                    // display strings for the grid and print. Rating 3 reads ★★★☆☆, and a zero
                    // rating shows a dash. Skills over 40 characters are cut to 40 plus an
                    // ellipsis. match_bar scales the score to a 0 to 50 width, so 70% gives 35,
                    // and scores of 70 and up, 40 to 69, and below 40 each get their own color.
                    _results.Add(new SearchResultRow
                    {
                        candidate_code    = row["candidate_code"]?.ToString() ?? "",
                        full_name         = row["full_name"]?.ToString() ?? "",
                        email             = row["email"]?.ToString() ?? "",
                        phone             = row["phone"]?.ToString() ?? "",
                        skills            = sk,
                        skills_preview    = sk.Length > 40 ? sk[..40] + "..." : sk,
                        notes             = nt,
                        rating            = r3,
                        rating_stars      = r3 > 0 ? new string('★', r3) + new string('☆', 5 - r3) : "—",
                        experience_years  = exp,
                        exp_display       = exp > 0 ? $"{exp}" : "—",
                        status            = status,
                        status_display    = statusDisp,
                        status_bg         = bg,
                        status_fg         = fg,
                        cv_path           = cvPath,
                        cv_icon           = !string.IsNullOrEmpty(cvPath) ? "📄" : "—",
                        qualification_id  = row["qualification_id"]?.ToString() ?? "",
                        gender            = row["gender"]?.ToString() ?? "",
                        source            = row["source"]?.ToString() ?? "",
                        match_score       = matchScore,
                        match_display     = $"{matchScore}%",
                        match_bar         = (matchScore / 100.0) * 50,
                        match_color       = matchScore >= 70 ? ToBrush("#22C55E") :
                                            matchScore >= 40 ? ToBrush("#F59E0B") : ToBrush("#94A3B8")
                    });
                }

                // Sort by match score if keywords used
                if (keywords.Length > 0 || skillList.Length > 0)
                    _results = _results.OrderByDescending(r => r.match_score).ToList();

                // The KPI tiles cover all results, not the current page. The average ignores
                // unrated candidates, so ratings 4 and 5 plus one unrated candidate show ★4.5.
                txtKResults.Text   = _results.Count.ToString();
                txtKWithCV.Text    = _results.Count(r => !string.IsNullOrEmpty(r.cv_path)).ToString();
                var withRating     = _results.Where(r => r.rating > 0).ToList();
                txtKAvgRating.Text = withRating.Count > 0
                    ? $"★{withRating.Average(r => r.rating):F1}"
                    : "—";

                // Every new search starts at page 1.
                _currentPage = 1;
                ApplyPagination();

                txtEmpty.Visibility = _results.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                txtEmpty.Text = _results.Count == 0
                    ? (ar ? "لا توجد نتائج مطابقة" : "No matching results") : "";

                UpdateStatus(ar ? $"تم العثور على {_results.Count} مرشح" : $"Found {_results.Count} candidates", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Returns 50 when neither keywords nor skills were given, so unscored rows all tie.
        /// Otherwise each keyword found in name, email, skills or notes earns 15 of 15, each skill
        /// found in the skills text earns 20 of 20, rating adds rating*2 out of 10, and experience
        /// adds up to 10 out of 10. The ratio becomes a percentage capped at 100. Example: 2
        /// keywords with 1 hit, 1 skill hit, rating 5 and 3 years give (15+20+10+6)/(30+20+10+10) =
        /// 51/70, which truncates to 72.
        /// </summary>
        private int CalculateMatchScore(string name, string email, string skills, string notes,
            int rating, int exp, string[] keywords, string[] skillList)
        {
            if (keywords.Length == 0 && skillList.Length == 0) return 50;
            int score = 0, max = 0;
            string all = $"{name} {email} {skills} {notes}".ToLower();
            string sk  = skills.ToLower();
            // Contains does substring matching, so the keyword "java" also matches "javascript".
            foreach (var kw in keywords) { max += 15; if (all.Contains(kw)) score += 15; }
            foreach (var sl in skillList) { max += 20; if (sk.Contains(sl)) score += 20; }
            // At least one list is non-empty once past the early return, so max is already
            // positive here; rating and experience are added only alongside scored terms.
            if (max > 0) { score += rating * 2; max += 10; score += Math.Min(exp * 2, 10); max += 10; }
            return max > 0 ? Math.Min(100, (int)((score / (double)max) * 100)) : 50;
        }

        /// <summary>
        /// Maps a stored status code to badge colors and a localized label; an unknown code gets
        /// the neutral colors and is shown exactly as stored.
        /// </summary>
        private (SolidColorBrush bg, SolidColorBrush fg, string label) GetStatusStyle(string st)
        {
            bool ar = (_language == 0);
            switch (st)
            {
                case "New":         return (ToBrush("#DBEAFE"), ToBrush("#1E40AF"), ar ? "جديد" : "New");
                case "Screening":   return (ToBrush("#E0E7FF"), ToBrush("#3730A3"), ar ? "فرز" : "Screening");
                case "Interview":   return (ToBrush("#FEF3C7"), ToBrush("#92400E"), ar ? "مقابلة" : "Interview");
                case "ShortListed": return (ToBrush("#F3E8FF"), ToBrush("#581C87"), ar ? "قائمة قصيرة" : "Short Listed");
                case "Offered":     return (ToBrush("#ECFEFF"), ToBrush("#164E63"), ar ? "عرض مقدم" : "Offered");
                case "Hired":       return (ToBrush("#DCFCE7"), ToBrush("#166534"), ar ? "تم التوظيف" : "Hired");
                case "Rejected":    return (ToBrush("#FEE2E2"), ToBrush("#991B1B"), ar ? "مرفوض" : "Rejected");
                case "Withdrawn":   return (ToBrush("#F1F5F9"), ToBrush("#475569"), ar ? "انسحب" : "Withdrawn");
                default:            return (ToBrush("#F1F5F9"), ToBrush("#475569"), st);
            }
        }

        private void ApplyPagination()
        {
            // Example: 120 results at page size 50 give ceil(2.4) = 3 pages, and page 3 skips 100
            // rows and shows the last 20; zero results still give one empty page.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_results.Count / _pageSize));
            // Clamps the page into range, so neither the navigation buttons nor a shrinking result
            // list can select a page that does not exist.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            if (_currentPage < 1) _currentPage = 1;
            // ToList takes a snapshot of the slice, so the grid gets a fresh source on every call.
            dgResults.ItemsSource = _results.Skip((_currentPage-1)*_pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
        }

        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage=1; ApplyPagination(); }
        /// <summary>
        /// Prev and Next check the bounds before calling ApplyPagination, which clamps the page
        /// again anyway.
        /// </summary>
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage>1) _currentPage--; ApplyPagination(); }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage<_totalPages) _currentPage++; ApplyPagination(); }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage=_totalPages; ApplyPagination(); }

        private void DgResults_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a selected SearchResultRow opens the details; otherwise the double-click does
            // nothing.
            if (dgResults.SelectedItem is not SearchResultRow row) return;
            try
            {
                bool ar = (_language == 0);
                // The candidate page is built in code and hosted in a borderless, transparent,
                // fixed-size modal window centered on its owner.
                var candPage = new AddCandidatePage(row.candidate_code);
                var wnd = new Window { Title = ar ? "بيانات المرشح" : "Candidate Details",
                    Content = candPage, Width = 1100, Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle = WindowStyle.None, AllowsTransparency = true,
                    Background = Brushes.Transparent, ResizeMode = ResizeMode.NoResize };
                // The host window is handed to the page through Tag, giving the page a reference
                // to the window it sits in.
                candPage.Tag = wnd;
                // Closing the details window reruns the whole search with the current filters, so
                // edits show up, but the view returns to page 1.
                wnd.Closed += (s, ev) => ExecuteSearch();
                wnd.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            txtKeywords.Text = ""; txtSkillSearch.Text = "";
            txtNameSearch.Text = ""; txtMinExp.Text = "";
            cmbSStatus.SelectedIndex = 0; cmbSSource.SelectedIndex = 0;
            cmbSQual.SelectedIndex = 0; cmbSMinRating.SelectedIndex = 0;
            cmbSGender.SelectedIndex = 0; chkHasCV.IsChecked = false;
            // The stored results are cleared too, so paging afterwards shows an empty grid and
            // printing reports no results; the total tile is kept because it counts the whole
            // table.
            _results.Clear(); dgResults.ItemsSource = null;
            txtKResults.Text = "0"; txtKWithCV.Text = "0"; txtKAvgRating.Text = "—";
            txtEmpty.Visibility = Visibility.Visible;
            txtEmpty.Text = _language == 0 ? "أدخل معايير البحث واضغط 🔎 بحث" : "Enter criteria and press 🔎 Search";
            UpdateStatus(_language == 0 ? "تم مسح البحث" : "Search cleared", true);
        }

        // ──────────────────────── HELPERS ────────────────────────

        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { }
            // Reached even when the toast call above throws, because that call's errors are
            // swallowed; the indicator turns green for success and red otherwise.
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Both branches set the grid background and the same five resource keys, so switching
            // modes replaces the whole previous palette.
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
        /// ColorConverter parses a color string such as #RRGGBB and throws on text it cannot read;
        /// every caller in this class passes a literal.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = (_language == 0);
            // Mirrors the whole page for Arabic; each control's text below is then assigned
            // directly for the chosen language.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text    = ar ? "بحث متقدم عن المرشحين"       : "Advanced Candidate Search";
            txtPageSubtitle.Text = ar ? "بحث بمعايير متعددة مع ترتيب حسب التطابق" : "Multi-criteria search with match scoring";
            lblKTotal.Text       = ar ? "إجمالي القاعدة"   : "Total DB";
            lblKResults.Text     = ar ? "نتائج البحث"      : "Results";
            lblKWithCV.Text      = ar ? "لديهم CV"          : "With CV";
            lblKAvgRating.Text   = ar ? "متوسط التقييم"    : "Avg Rating";
            lblKeywords.Text     = ar ? "كلمات مفتاحية"    : "Keywords";
            lblSkillSearch.Text  = ar ? "مهارات (مفصولة بفاصلة)" : "Skills (comma separated)";
            lblNameSearch.Text   = ar ? "اسم المرشح"       : "Candidate Name";
            lblSStatus.Text      = ar ? "الحالة"            : "Status";
            lblSSource.Text      = ar ? "المصدر"            : "Source";
            lblSQual.Text        = ar ? "المؤهل"            : "Qualification";
            lblSMinExp.Text      = ar ? "أقل خبرة"         : "Min Exp";
            lblSMinRat.Text      = ar ? "أقل تقييم"        : "Min Rating";
            lblHasCV.Text        = ar ? "لديه CV فقط"       : "Has CV only";
            lblSGender.Text      = ar ? "الجنس:"            : "Gender:";
            txtClearBtn.Text     = ar ? "🔄 مسح"           : "🔄 Clear";
            txtSearchBtn.Text    = ar ? "🔎 بحث"           : "🔎 Search";
            colMatch.Header      = ar ? "تطابق"             : "Match";
            colCode.Header       = ar ? "الكود"             : "Code";
            colName.Header       = ar ? "اسم المرشح"       : "Name";
            colEmail.Header      = ar ? "البريد"            : "Email";
            colPhone.Header      = ar ? "الهاتف"           : "Phone";
            colSkills.Header     = ar ? "المهارات"         : "Skills";
            colRating.Header     = ar ? "التقييم"          : "Rating";
            colExp.Header        = ar ? "خبرة"             : "Exp";
            colStatus.Header     = ar ? "الحالة"           : "Status";
            colCV.Header         = "CV";
            // The same prompt that BtnClear_Click restores, shown before any search has run.
            txtEmpty.Text        = ar ? "أدخل معايير البحث واضغط 🔎 بحث" : "Enter criteria and press 🔎 Search";
            txtStatus.Text       = ar ? "جاهز" : "Ready";
        }
    }
}
