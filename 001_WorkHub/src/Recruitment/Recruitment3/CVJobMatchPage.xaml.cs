/*
 * Ranks recently added candidates against a job description by sending each one to CVJobMatcher
 * and showing the best scores in a grid. The constructor checks recruitment permission, applies
 * language and theme, sets a 60-day candidate window and fills the posting picker from
 * job_postings. Choosing a posting copies its title, description, requirements and minimum years
 * into the editable fields. Preview and Match both call LoadCandidates, which reads the date
 * pickers and status combo at the time of the click and queries the candidates table. Match awaits
 * the matcher one candidate at a time, collects rows in _results, then sorts, takes the top N and
 * numbers their ranks. The plan check runs once in the constructor to disable inputs and again at
 * the start of every match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using LookupOption = Work_Hub.LookupOption;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment3
{
    /// <summary>
    /// AI-powered Job ↔ Candidates matching.
    ///
    /// Flow:
    ///   1. Pick a job posting OR enter criteria manually
    ///   2. Apply date + status filters; Preview count first
    ///   3. For each candidate, build mini CVProfile from candidates row
    ///   4. Run CVJobMatcher.MatchAsync per candidate → score 0-100
    ///   5. Sort by score, show top N with strengths + gaps
    /// </summary>
    public partial class CVJobMatchPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once from App.Language in the constructor; 0 selects Arabic text and right-to-left
        /// layout, and any other value selects English.
        /// </summary>
        private int  _language;
        /// <summary>
        /// Kept in step by ApplyTheme, which the constructor calls with App.IsDarkMode and which
        /// can be called again through IThemeable.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Holds every candidate that scored in the last run, not only the top N shown;
        /// BtnMatch_Click clears it at the start of each run.
        /// </summary>
        private readonly List<MatchRow> _results = new();
        /// <summary>
        /// Used by the picker bounds, the clamp in DateFilter_Changed and the query in
        /// LoadCandidates. The user-facing messages write 60 as literal text, so changing this
        /// value does not change them.
        /// </summary>
        private const int MAX_DAYS_BACK = 60;

        /// <summary>
        /// Constructor order matters: ApplyLanguage writes "Ready" into the status line before
        /// CheckPlanAccess runs, so a plan lock message written afterwards is the one that stays
        /// visible.
        /// </summary>
        public CVJobMatchPage()
        {
            InitializeComponent();
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;

            // ── Permission guard ──
            if (!Services.PermissionGate.RequireAccess(this, "recruitment", true)) return;
            // Reached only when access is granted. On denial the early return leaves the page with
            // no language, theme, date defaults or postings applied. Button permissions are
            // applied on Loaded, once the visual tree exists.
            Loaded += (_, __) => Services.PermissionGate.ApplyToButtons(this, "recruitment");

            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // Default candidate filter: last 60 days
            dpCandFrom.SelectedDate = DateTime.Today.AddDays(-MAX_DAYS_BACK);
            // Both defaults are relative to DateTime.Today, so the window is the 60 days up to and
            // including the current day.
            dpCandTo.SelectedDate   = DateTime.Today;

            // 60-day cap on the date pickers themselves (greyed out beyond it)
            dpCandFrom.DisplayDateStart = DateTime.Today.AddDays(-MAX_DAYS_BACK);
            // DisplayDateStart and DisplayDateEnd only limit what the calendar shows as
            // selectable. Typed or stale values are still clamped in DateFilter_Changed and again
            // in LoadCandidates.
            dpCandFrom.DisplayDateEnd   = DateTime.Today;
            dpCandTo.DisplayDateStart   = DateTime.Today.AddDays(-MAX_DAYS_BACK);
            dpCandTo.DisplayDateEnd     = DateTime.Today;

            // ── Load job postings into picker ──
            LoadPostings();

            // ── Plan gate ──
            CheckPlanAccess();
        }

        // ════════════════════════════════════════════════════════
        // 60-day cap — auto-clamp + show warning if exceeded
        // ════════════════════════════════════════════════════════
        private void DateFilter_Changed(object s, EventArgs e)
        {
            // Any filter change makes the previous count stale, so it resets to a dash until
            // Preview is pressed again. The null checks let the handler run even when a named
            // control has not been assigned yet.
            if (txtPreviewCount != null) txtPreviewCount.Text = "—";

            // Only the From date is clamped here. The To date is neither checked against today nor
            // against From at this point.
            var minDate = DateTime.Today.AddDays(-MAX_DAYS_BACK);
            if (dpCandFrom != null && dpCandFrom.SelectedDate.HasValue && dpCandFrom.SelectedDate.Value < minDate)
            {
                // Setting SelectedDate can raise this handler again. The second pass finds the
                // date equal to minDate rather than below it, so it stops there.
                dpCandFrom.SelectedDate = minDate;
                UpdateStatus(_language == 0
                    ? "⚠️ الحد الأقصى للبحث: آخر 60 يوم (الموظفون النشطون)"
                    : "⚠️ Max range: last 60 days (active job-seekers only)", false);
            }
        }

        // ════════════════════════════════════════════════════════
        // Preview count
        // ════════════════════════════════════════════════════════
        private void BtnPreview_Click(object s, RoutedEventArgs e)
        {
            // Preview runs the same query that matching will use, so the count shown is the number
            // of candidates a match would send to the AI at that moment.
            try
            {
                var candidates = LoadCandidates();
                int n = candidates.Count;
                // The count is shown before any warnings, so it is visible even when the status
                // line turns red.
                txtPreviewCount.Text = _language == 0 ? $"{n} مرشح" : $"{n} candidates";

                // Zero, more than 100, and 1 to 100 give three different messages. Only the last
                // is shown in green.
                if (n == 0)
                    UpdateStatus(_language == 0
                        ? "⚠️ لا يوجد مرشحون يطابقون الفلتر — جرب تعديل التاريخ أو الحالة"
                        : "⚠️ No candidates match the filter — try adjusting date or status", false);
                else if (n > 100)
                {
                    // ~3 sec/candidate → estimate
                    int seconds = n * 3 / 1;
                    // The estimate assumes 3 seconds per candidate and truncates to whole minutes.
                    // For example, 150 candidates gives 450 seconds, which is shown as "~7 min".
                    int minutes = seconds / 60;
                    string est = minutes > 0
                        ? (_language == 0 ? $"~{minutes} دقيقة" : $"~{minutes} min")
                        : (_language == 0 ? $"~{seconds} ثانية" : $"~{seconds}s");
                    UpdateStatus(_language == 0
                        ? $"⚠️ {n} مرشح — قد تستغرق العملية {est}"
                        : $"⚠️ {n} candidates — process may take {est}", false);
                }
                else
                    UpdateStatus(_language == 0 ? $"✓ {n} مرشح جاهز للمطابقة" : $"✓ {n} candidates ready", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ════════════════════════════════════════════════════════
        // Plan gate (Professional+ required)
        // ════════════════════════════════════════════════════════
        private static bool IsAllowed()
        {
            // Any plan other than these three is treated as locked. The value is re-read from App
            // on each call, so BtnMatch_Click sees the current plan rather than the one at
            // construction.
            return App.SubscriptionPlan == SubscriptionPlan.Professional
                || App.SubscriptionPlan == SubscriptionPlan.Enterprise
                || App.SubscriptionPlan == SubscriptionPlan.Corporate;
        }

        /// <summary>
        /// Does nothing on an allowed plan. Otherwise it disables every input and both action
        /// buttons, leaving Close and Help usable.
        /// </summary>
        private void CheckPlanAccess()
        {
            if (IsAllowed()) return;

            // BtnMatch_Click also checks IsAllowed itself, so matching is blocked even if the
            // button is re-enabled elsewhere.
            btnMatch.IsEnabled       = false;
            cmbPosting.IsEnabled     = false;
            txtJobTitle.IsEnabled    = false;
            txtJobDescription.IsEnabled = false;
            txtSkills.IsEnabled      = false;
            txtMinYears.IsEnabled    = false;
            txtTopN.IsEnabled        = false;
            dpCandFrom.IsEnabled     = false;
            dpCandTo.IsEnabled       = false;
            cmbCandStatus.IsEnabled  = false;
            btnPreview.IsEnabled     = false;

            // The message embeds the current plan name by calling ToString on
            // App.SubscriptionPlan.
            string msg = _language == 0
                ? "🔒 ميزة المطابقة الذكية مع الوظائف متاحة فقط لباقة Professional فما فوق.\n\n" +
                  $"باقتك الحالية: {App.SubscriptionPlan}\n\n" +
                  "ترقّى للاستفادة من:\n" +
                  "• تحليل عميق للسيرة الذاتية\n" +
                  "• درجة مطابقة 0-100 لكل مرشح\n" +
                  "• تحديد نقاط القوة والفجوات\n" +
                  "• توصية اتخاذ القرار (Strongly Recommend / Consider / Not a Fit)"
                : "🔒 AI Job Matching requires Professional plan and above.\n\n" +
                  $"Your plan: {App.SubscriptionPlan}\n\n" +
                  "Upgrade to unlock:\n• Deep CV analysis\n• 0-100 match score\n• Strengths & gaps\n• Hiring recommendation";

            // Written to the status line right away, so the lock shows on the page even if the
            // modal below fails.
            UpdateStatus(_language == 0 ? "🔒 Professional+ مطلوبة" : "🔒 Professional+ required", false);

            // Show modal after the page finishes loading
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Queued at Background priority so the dialog opens after the constructor returns
                // and the page has had a chance to render. Any exception from the dialog is
                // swallowed.
                try { Work_Hub.Tools.msgs.Show(msg, _language == 0 ? "ترقية مطلوبة" : "Upgrade Required"); }
                catch { }
            }));
        }

        // ════════════════════════════════════════════════════════
        // Load postings + populate posting picker
        //
        // Pulls directly from job_postings and uses the columns
        // title, min_experience_years, requirements, description.
        // On any error the picker simply stays empty and the user
        // can fill the fields manually.
        // ════════════════════════════════════════════════════════
        private void LoadPostings()
        {
            try
            {
                // The flag is taken from _language at load time. A language change after
                // construction does not reload the picker titles.
                bool ar = _language == 0;
                // Prefer the title in the active language,
                // fall back to the other if it's missing.
                string titleExpr = ar
                    ? "ISNULL(job_title_ar, job_title)"
                    : "ISNULL(job_title, job_title_ar)";

                // Newest postings come first. ISNULL turns missing description, requirements and
                // years into empty strings or 0, so the picker always gets values to copy into the
                // form.
                string sql = $@"
                    SELECT posting_code,
                           {titleExpr} AS title,
                           ISNULL(description, '') AS descr,
                           ISNULL(requirements, '') AS skills,
                           ISNULL(min_experience_years, 0) AS min_yrs
                    FROM job_postings
                    ORDER BY posting_date DESC";

                var dt   = DatabaseHelper.ExecuteQuery(sql);
                // The first entry is a sentinel with an empty Code. CmbPosting_Changed treats it
                // as manual entry and leaves the fields untouched.
                var items = new List<object> { new LookupOption { Code = "", Name = ar ? "— اختر يدوياً —" : "— Manual entry —" } };

                foreach (DataRow r in dt.Rows)
                {
                    // Postings are anonymous objects while the sentinel is a LookupOption. Because
                    // the list mixes types, CmbPosting_Changed reads the properties by name
                    // through reflection. Renaming Code, Title, Desc, Skills or MinYrs here
                    // silently turns those reads into empty values.
                    items.Add(new
                    {
                        Code = r["posting_code"]?.ToString() ?? "",
                        Name = $"{r["posting_code"]} — {r["title"]}",
                        Title = r["title"]?.ToString() ?? "",
                        Desc = r["descr"]?.ToString() ?? "",
                        Skills = r["skills"]?.ToString() ?? "",
                        MinYrs = r["min_yrs"]?.ToString() ?? "0",
                    });
                }

                // Name is the text shown in the list and Code is the selected value. For a
                // posting, Name reads as the code, a dash and the title.
                cmbPosting.DisplayMemberPath = "Name";
                cmbPosting.SelectedValuePath = "Code";
                cmbPosting.ItemsSource = items;
                // Selecting index 0 starts the page on manual entry.
                cmbPosting.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Fills the editable fields from the chosen posting. The user can still edit them before
        /// matching, and BtnMatch_Click reads the text boxes, not the posting.
        /// </summary>
        private void CmbPosting_Changed(object s, SelectionChangedEventArgs e)
        {
            if (cmbPosting.SelectedItem == null) return;
            try
            {
                var sel = cmbPosting.SelectedItem;
                // When the manual-entry sentinel is picked, or the item has no Code property, the
                // method returns and keeps whatever text is already in the fields. It does not
                // clear them.
                if (string.IsNullOrEmpty(sel.GetType().GetProperty("Code")?.GetValue(sel)?.ToString() ?? "")) return;

                txtJobTitle.Text         = sel.GetType().GetProperty("Title")?.GetValue(sel)?.ToString() ?? "";
                txtJobDescription.Text   = sel.GetType().GetProperty("Desc")?.GetValue(sel)?.ToString() ?? "";
                txtSkills.Text           = sel.GetType().GetProperty("Skills")?.GetValue(sel)?.ToString() ?? "";
                // MinYrs is copied as text. BtnMatch_Click later parses it back and falls back to
                // 0 if parsing fails.
                txtMinYears.Text         = sel.GetType().GetProperty("MinYrs")?.GetValue(sel)?.ToString() ?? "0";
            }
            catch { }
        }

        // ════════════════════════════════════════════════════════
        // Run matching
        // ════════════════════════════════════════════════════════
        private async void BtnMatch_Click(object s, RoutedEventArgs e)
        {
            // Checked again here because the handler is async void and can be invoked regardless
            // of the constructor's earlier disabling.
            if (!IsAllowed()) return;

            string title  = txtJobTitle.Text.Trim();
            string desc   = txtJobDescription.Text.Trim();
            string skills = txtSkills.Text.Trim();
            // Title and description are required. Skills may be empty and is passed through as an
            // empty string.
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(desc))
            {
                UpdateStatus(_language == 0 ? "املأ المسمى والوصف" : "Fill title + description", false);
                return;
            }
            // Non-numeric input becomes 0. A negative number is passed through unchanged.
            int minYears = int.TryParse(txtMinYears.Text, out var my) ? my : 0;
            // The value is clamped to the range 1 to 100 and defaults to 10 when it does not
            // parse. For example, "0" becomes 1, "250" becomes 100 and "abc" becomes 10.
            int topN     = int.TryParse(txtTopN.Text, out var tn) ? Math.Min(Math.Max(tn, 1), 100) : 10;

            try
            {
                // Disabling the button prevents overlapping runs while awaits are pending. The
                // finally block re-enables it on every exit, including the early returns.
                btnMatch.IsEnabled = false;
                _results.Clear();
                // The old grid is cleared before loading, so a run that fails early leaves the
                // grid empty rather than showing stale results.
                dgResults.ItemsSource = null;

                UpdateStatus(_language == 0 ? "🤖 جاري تحميل المرشحين..." : "🤖 Loading candidates...", true);
                // The candidate list is fixed here, so filter changes made during the run do not
                // affect it.
                var candidates = LoadCandidates();
                if (candidates.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "⚠️ لا يوجد مرشحون" : "⚠️ No candidates", false);
                    return;
                }

                // processed counts every attempt, including failures. failed and lastErr feed the
                // final status message.
                int processed = 0, failed = 0;
                string lastErr = "";
                foreach (var c in candidates)
                {
                    processed++;
                    UpdateStatus(_language == 0
                        ? $"🤖 مطابقة {processed}/{candidates.Count} — {c.Name}..."
                        : $"🤖 Matching {processed}/{candidates.Count} — {c.Name}...", true);

                    // Each call is awaited before the next starts, so candidates are matched one
                    // at a time. A null result means failure, and the reason is read from
                    // CVJobMatcher.LastError.
                    var match = await CVJobMatcher.MatchAsync(title, desc, skills, minYears, c);
                    if (match == null)
                    {
                        failed++;
                        // Only the most recent error text is kept. Earlier failure messages are
                        // overwritten.
                        lastErr = CVJobMatcher.LastError;
                        // Surface first failure immediately so user doesn't have to wait the whole batch
                        if (_results.Count == 0 && processed == 1)
                        {
                            UpdateStatus("⚠️ " + (lastErr.Length > 0 ? lastErr
                                : (_language == 0 ? "تعذّرت المطابقة" : "Matching failed")), false);
                            // A failure on the very first candidate aborts the whole batch.
                            // Failures after that are counted and skipped.
                            return;
                        }
                        continue;
                    }

                    // Strengths and gaps are joined with bullets into single strings so each fits
                    // in one grid cell.
                    _results.Add(new MatchRow
                    {
                        Score           = match.Score,
                        ScoreDisplay    = $"{match.Score}/100",
                        CandidateCode   = c.CandidateCode,
                        Name            = c.Name,
                        CurrentTitle    = c.CurrentTitle,
                        ExperienceYears = c.ExperienceYears,
                        Recommendation  = match.Recommendation,
                        StrengthsDisplay = string.Join(" • ", match.Strengths),
                        GapsDisplay      = string.Join(" • ", match.Gaps),
                    });
                }

                // Sorting covers all scored rows, and only then is the list cut to topN.
                // OrderByDescending is stable, so tied scores keep the order the query returned.
                var sorted = _results.OrderByDescending(r => r.Score).Take(topN).ToList();
                // Ranks start at 1 and are assigned after the cut, so they run 1 to N with no gaps
                // even when scores tie.
                for (int i = 0; i < sorted.Count; i++) sorted[i].Rank = i + 1;
                dgResults.ItemsSource = sorted;

                // The total is every loaded candidate, including those that failed. For example,
                // 40 loaded, 2 failed and topN 10 shows "10 of 40 candidates".
                txtRecordsCount.Text = _language == 0
                    ? $"{sorted.Count} مرشح من {candidates.Count}"
                    : $"{sorted.Count} of {candidates.Count} candidates";

                // The status turns green only when no candidate failed. If any did, it appends the
                // failure count and the last error text to the top score.
                UpdateStatus((_language == 0
                    ? $"✅ اكتمل — أعلى مرشح: {(sorted.Count > 0 ? sorted[0].Score : 0)}/100"
                    : $"✅ Done — top score: {(sorted.Count > 0 ? sorted[0].Score : 0)}/100")
                    + (failed > 0 ? (_language == 0 ? $" — تعذّرت مطابقة {failed}: {lastErr}" : $" — {failed} failed: {lastErr}") : ""),
                    failed == 0);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            finally { btnMatch.IsEnabled = true; }
        }

        // ════════════════════════════════════════════════════════
        // Load candidates matching filter (build CVProfile from row data)
        // ════════════════════════════════════════════════════════
        private List<CVProfile> LoadCandidates()
        {
            // Called by both Preview and Match, so the filter rules live in one place.
            var list = new List<CVProfile>();
            // The name uses the active language's column first and falls back to the other
            // language.
            string nameCol = _language == 0 ? "ISNULL(full_name_ar, full_name_en)" : "ISNULL(full_name_en, full_name_ar)";

            // Date cap: never beyond MAX_DAYS_BACK (60 days)
            DateTime minDate = DateTime.Today.AddDays(-MAX_DAYS_BACK);
            DateTime from = dpCandFrom.SelectedDate ?? minDate;
            // From is clamped again here because a picker value can still be older than 60 days. A
            // null picker defaults to minDate.
            if (from < minDate) from = minDate;
            // To has no clamp. If it is earlier than From, the BETWEEN below matches nothing and
            // the list comes back empty.
            DateTime to   = dpCandTo.SelectedDate ?? DateTime.Today;
            string fromStr = from.ToString("yyyy-MM-dd");
            // Only the date part is kept. The query appends 23:59:59 to the end date so candidates
            // created at any time on that day are included.
            string toStr   = to.ToString("yyyy-MM-dd");

            // The combo item's Tag selects the filter. "new" and "interviewed" pick a single
            // status, and any other tag or no selection includes both. ISNULL makes rows with no
            // status count as New.
            string statusCond = (cmbCandStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() switch
            {
                "new"          => "AND ISNULL(status, 'New') = 'New'",
                "interviewed"  => "AND ISNULL(status, 'New') = 'Interview'",
                _              => "AND ISNULL(status, 'New') IN ('New','Interview')",
            };

            // Only rows with ai_parsed set to 1 are returned. ISNULL fills text columns with empty
            // strings and experience with 0, so every CVProfile field is non-null.
            string sql = $@"SELECT candidate_code,
                          {nameCol} AS name,
                          ISNULL(current_title, '') AS current_title,
                          ISNULL(current_employer, '') AS current_employer,
                          ISNULL(experience_years, 0) AS exp_yrs,
                          ISNULL(faculty, '') AS faculty,
                          ISNULL(skills, '') AS skills,
                          ISNULL(certificates, '') AS certs,
                          ISNULL(experience, '') AS exp_summary,
                          ISNULL(objective, '') AS objective
                   FROM candidates
                   WHERE  ISNULL(ai_parsed, 0) = 1
                     {statusCond}
                     AND created_date BETWEEN '{fromStr}' AND '{toStr} 23:59:59'";

            // The table is materialised before iterating, and each row becomes one CVProfile for
            // CVJobMatcher.MatchAsync.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(sql).Rows)
            {
                list.Add(new CVProfile
                {
                    CandidateCode   = r["candidate_code"]?.ToString() ?? "",
                    Name            = r["name"]?.ToString() ?? "",
                    CurrentTitle    = r["current_title"]?.ToString() ?? "",
                    CurrentEmployer = r["current_employer"]?.ToString() ?? "",
                    ExperienceYears = r["exp_yrs"] == DBNull.Value ? 0 : Convert.ToInt32(r["exp_yrs"]),
                    Faculty         = r["faculty"]?.ToString() ?? "",
                    Skills          = r["skills"]?.ToString() ?? "",
                    Certificates    = r["certs"]?.ToString() ?? "",
                    ExperienceSummary = r["exp_summary"]?.ToString() ?? "",
                    Objective       = r["objective"]?.ToString() ?? "",
                });
            }
            // An empty list is a normal result. Callers report it as "no candidates" rather than
            // treating it as an error.
            return list;
        }

        // ════════════════════════════════════════════════════════
        // Utility
        // ════════════════════════════════════════════════════════
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When hosted in a desktop window, the page asks that window to close it. Otherwise it
            // detaches itself from a ContentControl parent. If neither applies, nothing happens.
            if (Window.GetWindow(this) is desktop dw) dw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// ok selects green (#22C55E) or red (#EF4444) for the indicator. Exceptions from the toast
        /// are swallowed so the inline status text and dot still update.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ════════════════════════════════════════════════════════
        // Help
        // ════════════════════════════════════════════════════════
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The sections are built in the active language. Arabic is used when _language is 0,
            // and English otherwise.
            var secs = new List<GenericHelpWindow.HelpSection>();
            if (_language == 0)
            {
                secs.Add(new() { Icon="📌", Title="خطوات المطابقة", Content=
                    "1. اختر إعلان وظيفي من القائمة أو املأ التفاصيل يدوياً.\n" +
                    "2. حدد الحد الأدنى لسنوات الخبرة.\n" +
                    "3. اضغط 'ابدأ المطابقة'." });
                secs.Add(new() { Icon="🤖", Title="تحليل AI لكل مرشح", Content=
                    "• Score من 0 إلى 100\n• أفضل 3 نقاط قوة\n• الفجوات بين المرشح والمطلوب\n" +
                    "• توصية: Strongly Recommend / Recommend / Consider / Not a Fit" });
                secs.Add(new() { Icon="✓", Title="ملاحظات", Content=
                    "• ترتيب المرشحين من الأفضل للأقل\n• يعمل فقط على المرشحين بـ ai_parsed = 1" });
                secs.Add(new() { Icon="🔒", Title="متطلبات الاشتراك", Content=
                    "متاح لباقة Professional فما فوق فقط." });
            }
            else
            {
                secs.Add(new() { Icon="📌", Title="Matching Steps", Content=
                    "1. Pick a job posting from the list or fill in details manually.\n" +
                    "2. Set the minimum years of experience.\n" +
                    "3. Click 'Start Matching'." });
                secs.Add(new() { Icon="🤖", Title="AI Analysis per Candidate", Content=
                    "• Score 0–100\n• Top 3 strengths\n• Gaps between candidate and requirement\n" +
                    "• Recommendation: Strongly Recommend / Recommend / Consider / Not a Fit" });
                secs.Add(new() { Icon="✓", Title="Notes", Content=
                    "• Candidates ranked best to worst\n• Works only on candidates with ai_parsed = 1" });
                secs.Add(new() { Icon="🔒", Title="Plan Requirements", Content=
                    "Available for Professional plan and above only." });
            }
            // The help window is owned by this page's window and opened modally, so the page waits
            // until it is closed.
            var hw = new GenericHelpWindow(
                _language,
                _language==0?"مساعدة — مطابقة CV ↔ وظيفة":"Help — CV ↔ Job Match",
                _language==0?"دليل استخدام شاشة المطابقة":"Matching screen user guide",
                "🎯", "#0EA5E9", secs) { Owner = Window.GetWindow(this) };
            hw.ShowDialog();
        }

        // ════════════════════════════════════════════════════════
        // IThemeable
        // ════════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Brushes are replaced in the page's own Resources dictionary under fixed keys, so
            // elements that look these keys up dynamically pick up the new colours. mainGrid's
            // background is set directly.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"]  = TB("#0F172A");
                Resources["CardBackgroundBrush"]  = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"]  = TB("#F1F5F9");
                // The light theme uses the shared Brushes.White for cards instead of a parsed
                // brush.
                Resources["CardBackgroundBrush"]  = Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
            }
        }

        /// <summary>
        /// Parses a hex colour such as "#0F172A" into a new brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets layout direction and every label, column header and option text for the current
        /// language. It also resets the status text to "Ready", so it must run before any status
        /// message that should stay visible.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Right-to-left is set on the whole page, so the grid columns and the input layout
                // mirror for Arabic.
                FlowDirection         = FlowDirection.RightToLeft;
                txtPageTitle.Text     = "مطابقة المرشحين مع الوظيفة 🤖";
                txtPageSubtitle.Text  = "AI يحلل CVs المرشحين ويرشّح الأنسب للوظيفة — Professional+ فما فوق";
                lblPosting.Text       = "📋 الوظيفة:";
                lblJobTitle.Text      = "🏷️ المسمى:";
                lblJobDesc.Text       = "📝 الوصف:";
                lblSkills.Text        = "🛠️ المهارات المطلوبة:";
                lblMinYears.Text      = "⏱️ خبرة أدنى:";
                lblTopN.Text          = "🏆 أعلى:";
                txtMatchBtn.Text      = "ابدأ المطابقة";
                lblResultsTitle.Text  = "نتائج المطابقة";
                colRank.Header        = "#";
                colScore.Header       = "النقاط";
                colCode.Header        = "الكود";
                colName.Header        = "الاسم";
                colTitle.Header       = "المسمى الحالي";
                colExp.Header         = "الخبرة";
                colRecommend.Header   = "التوصية";
                colStrengths.Header   = "نقاط القوة";
                colGaps.Header        = "الفجوات";
                lblCandFilterTitle.Text = "فلترة المرشحين (آخر 60 يوم):";
                lblCandFrom.Text      = "من تاريخ:";
                lblCandTo.Text        = "إلى:";
                lblCandStatus.Text    = "الحالة:";
                statusNewAndInterview.Content = "الجدد + الذين تمت مقابلتهم";
                statusNew.Content     = "جدد فقط (New)";
                statusInterview.Content = "تمت المقابلة فقط";
                txtPreviewBtn.Text    = "معاينة";
                txtStatus.Text        = "جاهز";
                txtHint.Text          = "💡 البحث محصور على آخر 60 يوم + المرشحين النشطين (المعيّن مستبعد تلقائياً)";
            }
            else
            {
                // Any language value other than 0 uses this English, left-to-right branch.
                FlowDirection         = FlowDirection.LeftToRight;
                txtPageTitle.Text     = "AI Job-Candidate Matching 🤖";
                txtPageSubtitle.Text  = "AI ranks candidates by fit to the job — Professional+ only";
                lblPosting.Text       = "📋 Posting:";
                lblJobTitle.Text      = "🏷️ Title:";
                lblJobDesc.Text       = "📝 Description:";
                lblSkills.Text        = "🛠️ Required skills:";
                lblMinYears.Text      = "⏱️ Min years:";
                lblTopN.Text          = "🏆 Top:";
                txtMatchBtn.Text      = "Start Matching";
                lblResultsTitle.Text  = "Match Results";
                colRank.Header        = "#";
                colScore.Header       = "Score";
                colCode.Header        = "Code";
                colName.Header        = "Name";
                colTitle.Header       = "Current Title";
                colExp.Header         = "Years";
                colRecommend.Header   = "Recommendation";
                colStrengths.Header   = "Strengths";
                colGaps.Header        = "Gaps";
                lblCandFilterTitle.Text = "Filter candidates (last 60 days):";
                lblCandFrom.Text      = "From:";
                lblCandTo.Text        = "To:";
                lblCandStatus.Text    = "Status:";
                statusNewAndInterview.Content = "New + Interviewed";
                statusNew.Content     = "New only";
                statusInterview.Content = "Interviewed only";
                txtPreviewBtn.Text    = "Preview";
                txtStatus.Text        = "Ready";
                txtHint.Text          = "💡 Limited to last 60 days + active candidates (Hired automatically excluded)";
            }
        }
    }
}
