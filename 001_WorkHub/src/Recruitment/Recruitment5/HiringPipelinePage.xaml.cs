/*
 * Shows candidates as cards on a seven-column hiring board, and lets the user search, filter by
 * job posting, advance or reject a candidate, open a candidate's details and print the visible
 * list. The constructor checks recruitment access, then sets language and theme, fills the posting
 * filter and loads candidates. LoadData reads every candidate into _allCandidates, ApplyFilters
 * narrows that list into _filtered, and BuildPipeline turns _filtered into cards and counts. A
 * stage change is written to the candidates table, passed to the sync service when one exists,
 * patched into the cached list and redrawn without a new query. Closing the details dialog or
 * pressing refresh reloads from the database, and printing copies _filtered into shared report
 * arrays on App.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Recruitment.Recruitment5
{
    // ============================================================
    // HiringPipelinePage — لوحة تحكم مسار التوظيف (Pipeline)
    // عرض مرئي للمرشحين على مراحل التوظيف
    // القراءة/الكتابة من قاعدة البيانات (candidates, job_applications)
    // ============================================================
    public partial class HiringPipelinePage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once from App in the constructor; 0 selects the Arabic texts and the Arabic-first
        /// name and title columns throughout this page, and any other value selects the English
        /// ones.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Updated by ApplyTheme and handed to the print preview so that the preview uses the same
        /// theme as the page.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or building the service throws; every use
        /// goes through ?., so a stage change is then only written through DatabaseHelper.
        /// </summary>
        private readonly SyncService? _syncService;

        /// <summary>
        /// Every candidate from the last LoadData, with its status already mapped to a board stage;
        /// UpdateCandidateStatus edits entries here in place so the board can be redrawn without
        /// querying again.
        /// </summary>
        private List<PipelineCandidate> _allCandidates = new();
        /// <summary>
        /// The part of _allCandidates that passes the current search and posting filter, in query
        /// order; both the board and the printed report are built from this list.
        /// </summary>
        private List<PipelineCandidate> _filtered = new();

        // Pipeline stages order
        private static readonly string[] StageOrder = {
            "New", "Screening", "Interview", "ShortListed", "Offered", "Hired", "Rejected"
        };

        public HiringPipelinePage()
        {
            InitializeComponent();
            // If RequireAccess returns false the constructor stops here, so language, theme,
            // posting filter and data are never set up and the fields keep their default values.
            if (!PermissionGate.RequireAccess(this, "recruitment", true)) return;
            // Button permissions are applied on Loaded, once the buttons are in the visual tree,
            // and again whenever the control is loaded again.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // Any failure while building the sync service is swallowed and leaves _syncService
            // null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The posting filter is filled before LoadData because ApplyFilters reads its selected
            // value, and the first entry's empty code means no posting filter.
            LoadPostingFilter();
            LoadData();
        }

        // ══════════════════════════════════════════════════════════
        // LOAD POSTING FILTER
        // ══════════════════════════════════════════════════════════

        private void LoadPostingFilter()
        {
            // Fills the posting combo with an "all postings" entry followed by one entry per job
            // posting. Any exception is swallowed and leaves the combo without items, so
            // SelectedValue is null and ApplyFilters applies no posting filter.
            bool ar = _language == 0;
            try
            {
                // ISNULL falls back to the other language's title when the preferred one is NULL.
                string titleCol = ar
                    ? "ISNULL(job_title_ar, job_title)"
                    : "ISNULL(job_title, job_title_ar)";
                // Postings are listed newest first by posting_date.
                string sql =
                    $"SELECT posting_code, {titleCol} AS title " +
                    $"FROM job_postings " +
                    $"ORDER BY posting_date DESC";

                DataTable dt = DatabaseHelper.ExecuteQuery(sql);
                // The leading entry's empty Code is the "no filter" value that ApplyFilters checks
                // for.
                var items = new List<object>
                {
                    new LookupOption { Code = "", Name = ar ? "— كل الإعلانات —" : "— All Postings —" }
                };
                // Each option's Code is the bare posting code, which ApplyFilters compares with a
                // candidate's posting code; the Name shows the code and the title joined by a
                // dash.
                foreach (DataRow r in dt.Rows)
                    items.Add(new LookupOption
                    {
                        Code = r["posting_code"]?.ToString() ?? "",
                        Name = $"{r["posting_code"]} — {r["title"]}"
                    });

                // The combo displays Name and reports Code as its SelectedValue.
                cmbPostingFilter.DisplayMemberPath = "Name";
                cmbPostingFilter.SelectedValuePath = "Code";
                cmbPostingFilter.ItemsSource = items;
                cmbPostingFilter.SelectedIndex = 0;
            }
            catch { }
        }

        // ══════════════════════════════════════════════════════════
        // LOAD DATA — candidates grouped by status
        // ══════════════════════════════════════════════════════════

        private void LoadData()
        {
            try
            {
                int companyId = App.CompanyId;
                bool ar = _language == 0;

                // The posting is resolved via the newest job_application (posting_id) for filtering.
                string nameCol = ar
                    ? "ISNULL(c.full_name_ar, c.full_name_en)"
                    : "ISNULL(c.full_name_en, c.full_name_ar)";
                // Each row carries the posting of the candidate's most recent application, found
                // by the TOP 1 subquery ordered by application_date. A candidate with no
                // application gets '' and so appears only under "all postings". Rows are sorted by
                // rating and then experience, highest first, and that order carries through
                // filtering into each column and the printout.
                string sql = $@"
                    SELECT c.candidate_code,
                           {nameCol} AS cname,
                           c.status,
                           ISNULL(c.rating, 0)           AS rating,
                           ISNULL(c.experience_years, 0) AS exp,
                           ISNULL(c.source, '')           AS source,
                           ISNULL((
                               SELECT TOP 1 ja.posting_id
                               FROM   job_applications ja
                               WHERE  ja.candidate_id = c.candidate_code
                               ORDER  BY ja.application_date DESC
                           ), '') AS posting_code
                    FROM   candidates c
                   
                    ORDER BY c.rating DESC, c.experience_years DESC";

                DataTable dt = DatabaseHelper.ExecuteQuery(sql);
                // A new list replaces the old one, so a reload also drops candidates the query no
                // longer returns.
                _allCandidates = new();

                foreach (DataRow r in dt.Rows)
                {
                    // A NULL status arrives as DBNull, whose ToString is empty rather than null,
                    // so the ?? fallback does not apply; such rows keep an empty status and land
                    // in the New column through BuildPipeline's default case.
                    string status = r["status"]?.ToString() ?? "New";
                    // Map unusual statuses to pipeline stages
                    if (status == "Withdrawn") status = "Rejected";
                    // Withdrawn and Evaluation are folded into existing stages here, so the board
                    // and the advance button only meet StageOrder names; the database value stays
                    // as it is until the candidate is moved.
                    if (status == "Evaluation") status = "ShortListed";

                    // rating and exp are never NULL because of the ISNULL calls in the query, so
                    // Convert.ToInt32 always receives a number.
                    _allCandidates.Add(new PipelineCandidate
                    {
                        candidate_code = r["candidate_code"]?.ToString() ?? "",
                        name = r["cname"]?.ToString() ?? "",
                        status = status,
                        rating = Convert.ToInt32(r["rating"]),
                        experience = Convert.ToInt32(r["exp"]),
                        source = r["source"]?.ToString() ?? "",
                        posting_code = r["posting_code"]?.ToString() ?? ""
                    });
                }

                // Filters and redraws with the fresh data while keeping the current search text
                // and posting choice.
                ApplyFilters();
                UpdateStatus(ar ? $"تم تحميل {_allCandidates.Count} مرشح" : $"Loaded {_allCandidates.Count} candidates", true);
            }
            catch (Exception ex)
            {
                // When the query fails, the previous board stays as it was and only the status bar
                // reports the error.
                UpdateStatus(ex.Message, false);
            }
        }

        // ══════════════════════════════════════════════════════════
        // APPLY FILTERS
        // ══════════════════════════════════════════════════════════

        private void ApplyFilters()
        {
            // The search is trimmed and lowercased, then matched as a substring of the lowercased
            // name or candidate code; for example, "ali" matches "Ali Hassan". An empty search and
            // an empty posting code each let every candidate through, and the two tests combine
            // with AND.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            string pf = (cmbPostingFilter?.SelectedValue as string) ?? "";

            _filtered = _allCandidates.Where(c =>
            {
                if (!string.IsNullOrEmpty(search) &&
                    !c.name.ToLower().Contains(search) &&
                    !c.candidate_code.ToLower().Contains(search))
                    return false;

                // The posting test is an exact match against the posting code of the candidate's
                // latest application.
                if (!string.IsNullOrEmpty(pf) && c.posting_code != pf) return false;

                return true;
            }).ToList();

            BuildPipeline();
        }

        // ══════════════════════════════════════════════════════════
        // BUILD PIPELINE BOARD
        // ══════════════════════════════════════════════════════════

        private void BuildPipeline()
        {
            // Clear all columns
            spNew.Children.Clear();
            // All seven columns are emptied and rebuilt from _filtered on every call, so existing
            // cards are never updated in place.
            spScreening.Children.Clear();
            spInterview.Children.Clear();
            spEvaluation.Children.Clear();
            spOffered.Children.Clear();
            spHired.Children.Clear();
            spRejected.Children.Clear();

            foreach (var c in _filtered)
            {
                var card = CreateCandidateCard(c);

                // The ShortListed stage is shown in the spEvaluation column, and any status
                // outside StageOrder, such as an empty one, falls back to the New column.
                switch (c.status)
                {
                    case "New": spNew.Children.Add(card); break;
                    case "Screening": spScreening.Children.Add(card); break;
                    case "Interview": spInterview.Children.Add(card); break;
                    case "ShortListed": spEvaluation.Children.Add(card); break;
                    case "Offered": spOffered.Children.Add(card); break;
                    case "Hired": spHired.Children.Add(card); break;
                    case "Rejected": spRejected.Children.Add(card); break;
                    default: spNew.Children.Add(card); break;
                }
            }

            // Update counts
            int cNew = spNew.Children.Count;
            // Counts are read back from the panels, so a card placed by the default case is
            // counted under New.
            int cScreening = spScreening.Children.Count;
            int cInterview = spInterview.Children.Count;
            int cEval = spEvaluation.Children.Count;
            int cOffer = spOffered.Children.Count;
            int cHired = spHired.Children.Count;
            int cRejected = spRejected.Children.Count;

            txtColNewCount.Text = cNew.ToString();
            txtColScreenCount.Text = cScreening.ToString();
            txtColInterviewCount.Text = cInterview.ToString();
            txtColEvalCount.Text = cEval.ToString();
            txtColOfferCount.Text = cOffer.ToString();
            txtColHiredCount.Text = cHired.ToString();
            txtColRejectedCount.Text = cRejected.ToString();

            // The same seven counts fill both the column headers and the summary strip.
            txtFNew.Text = cNew.ToString();
            txtFScreen.Text = cScreening.ToString();
            txtFInterview.Text = cInterview.ToString();
            txtFEval.Text = cEval.ToString();
            txtFOffer.Text = cOffer.ToString();
            txtFHired.Text = cHired.ToString();
            txtFRejected.Text = cRejected.ToString();

            int total = _filtered.Count;
            // The conversion rate is hired cards over all filtered cards, rejected ones included;
            // for example, 3 hired out of 40 gives 7.5%. With no cards shown it is set to 0
            // instead of dividing 0 by 0.
            double convRate = total > 0 ? ((double)cHired / total) * 100 : 0;
            txtTotalCount.Text = total.ToString();
            txtConvRate.Text = $"{convRate:F1}%";
        }

        // ══════════════════════════════════════════════════════════
        // CREATE CANDIDATE CARD
        // ══════════════════════════════════════════════════════════

        private Border CreateCandidateCard(PipelineCandidate c)
        {
            bool ar = _language == 0;

            // Tag holds the candidate itself, which is the same object as the entry in
            // _allCandidates, so Card_Click and both buttons get it back without a lookup.
            var card = new Border
            {
                Background = new SolidColorBrush(Colors.White),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(8, 6, 8, 6),
                Margin = new Thickness(0, 0, 0, 4),
                Cursor = Cursors.Hand,
                Tag = c,
                Effect = new DropShadowEffect
                {
                    ShadowDepth = 1,
                    BlurRadius = 3,
                    Opacity = 0.06
                }
            };
            // Releasing the left mouse button anywhere on the card opens the candidate's details.
            card.MouseLeftButtonUp += Card_Click;

            var stack = new StackPanel();

            // Name
            stack.Children.Add(new TextBlock
            {
                Text = c.name,
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = ToBrush("#1E293B"),
                TextTrimming = TextTrimming.CharacterEllipsis
            });

            // Info line
            var infoPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 3) };

            // Rating
            if (c.rating > 0)
            {
                // Shows one star per rating point, so a rating of 4 gives four stars; the > 0
                // check also keeps new string from receiving a negative count.
                infoPanel.Children.Add(new TextBlock
                {
                    Text = new string('★', c.rating),
                    FontSize = 9,
                    Foreground = ToBrush("#F59E0B"),
                    Margin = new Thickness(0, 0, 6, 0)
                });
            }

            // Experience
            if (c.experience > 0)
            {
                // The experience badge shows whole years with a short suffix in the current
                // language.
                infoPanel.Children.Add(new Border
                {
                    Background = ToBrush("#F1F5F9"),
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(3, 0, 3, 0),
                    Margin = new Thickness(0, 0, 4, 0),
                    Child = new TextBlock
                    {
                        Text = ar ? $"{c.experience}س" : $"{c.experience}y",
                        FontSize = 8,
                        Foreground = ToBrush("#475569")
                    }
                });
            }

            // Source badge
            if (!string.IsNullOrEmpty(c.source))
            {
                // Badge colours come from GetSourceColor, and unknown sources get the neutral
                // pair.
                var (bg, fg) = GetSourceColor(c.source);
                infoPanel.Children.Add(new Border
                {
                    Background = bg,
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(3, 0, 3, 0),
                    Child = new TextBlock { Text = c.source, FontSize = 8, Foreground = fg }
                });
            }

            stack.Children.Add(infoPanel);

            // Move buttons (only for non-hired/rejected)
            if (c.status != "Hired" && c.status != "Rejected")
            {
                // Advance and reject buttons appear only on cards that are not yet Hired or
                // Rejected, which are the two stages BtnAdvance_Click refuses to move.
                var actionsPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right
                };

                var btnAdvance = new Button
                {
                    Content = "▶",
                    FontSize = 10,
                    Width = 22,
                    Height = 18,
                    Cursor = Cursors.Hand,
                    Background = ToBrush("#DCFCE7"),
                    Foreground = ToBrush("#166534"),
                    BorderThickness = new Thickness(0),
                    Tag = c,
                    ToolTip = ar ? "نقل للمرحلة التالية" : "Move to next stage"
                };
                btnAdvance.Click += BtnAdvance_Click;

                var btnReject = new Button
                {
                    Content = "✕",
                    FontSize = 10,
                    Width = 22,
                    Height = 18,
                    Cursor = Cursors.Hand,
                    Background = ToBrush("#FEE2E2"),
                    Foreground = ToBrush("#991B1B"),
                    BorderThickness = new Thickness(0),
                    Tag = c,
                    Margin = new Thickness(4, 0, 0, 0),
                    ToolTip = ar ? "رفض" : "Reject"
                };
                btnReject.Click += BtnReject_Click;

                actionsPanel.Children.Add(btnAdvance);
                actionsPanel.Children.Add(btnReject);
                stack.Children.Add(actionsPanel);
            }

            card.Child = stack;

            return card;
        }

        /// <summary>
        /// Matches the source text exactly and case-sensitively; anything else, including a
        /// different casing, gets the grey default. New brushes are created on every call.
        /// </summary>
        private static (SolidColorBrush bg, SolidColorBrush fg) GetSourceColor(string src) => src switch
        {
            "LinkedIn" => (ToBrush("#DBEAFE"), ToBrush("#1E40AF")),
            "Indeed" => (ToBrush("#E0E7FF"), ToBrush("#3730A3")),
            "Referral" => (ToBrush("#DCFCE7"), ToBrush("#166534")),
            "Agency" => (ToBrush("#F3E8FF"), ToBrush("#581C87")),
            _ => (ToBrush("#F1F5F9"), ToBrush("#475569"))
        };

        // ══════════════════════════════════════════════════════════
        // CARD ACTIONS
        // ══════════════════════════════════════════════════════════

        private void BtnAdvance_Click(object sender, RoutedEventArgs e)
        {
            // Advance moves the candidate one step along StageOrder. The check idx < Length - 2
            // admits indices 0 to 4, New through Offered, so Offered (4) becomes Hired (5), while
            // Hired, Rejected and unknown statuses (IndexOf returns -1) do nothing. For example,
            // Interview at index 2 moves to ShortListed.
            if (sender is Button btn && btn.Tag is PipelineCandidate c)
            {
                int idx = Array.IndexOf(StageOrder, c.status);
                if (idx >= 0 && idx < StageOrder.Length - 2) // Hired and Rejected do not advance
                {
                    string next = StageOrder[idx + 1];
                    UpdateCandidateStatus(c.candidate_code, next);
                }
            }
        }

        private void BtnReject_Click(object sender, RoutedEventArgs e)
        {
            // A rejection asks for confirmation first and is written only when the user answers
            // Yes.
            if (sender is Button btn && btn.Tag is PipelineCandidate c)
            {
                var result = MessageBox.Show(
                    _language == 0 ? "رفض " + c.name + "؟" : "Reject " + c.name + "?",
                    "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                    UpdateCandidateStatus(c.candidate_code, "Rejected");
            }
        }

        private void UpdateCandidateStatus(string code, string newStatus)
        {
            try
            {
                // Single quotes in the code are doubled so that it fits inside the N'...' literal.
                // The same statement also records the modification time, App.UserCode and the
                // machine name.
                string safeCode = code.Replace("'", "''");
                string sql =
                    $"UPDATE candidates SET status = N'{newStatus}', modified_date = GETDATE(), " +
                    $"Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}' " +
                    $"WHERE candidate_code = N'{safeCode}'";
                DatabaseHelper.ExecuteNonQuery(sql);

                // Push candidate status change to main
                var updateCand = new
                {
                    candidate_code = safeCode,
                    status = newStatus
                };
                // When a sync service exists, the change is also passed to it under the candidates
                // table, carrying the code and the new status.
                _syncService?.TrackUpdate("candidates", 0, updateCand, updateCand);

                // Update local data
                var candidate = _allCandidates.FirstOrDefault(x => x.candidate_code == code);
                // The board is patched from memory instead of being queried again: the cached
                // entry gets the new status and ApplyFilters redraws, so the card changes column
                // or loses its buttons at once. If the update throws, neither the cache nor the
                // board changes.
                if (candidate != null) candidate.status = newStatus;

                ApplyFilters();
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        private void Card_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border b && b.Tag is PipelineCandidate c)
            {
                try
                {
                    // Details open in a borderless, transparent, fixed-size modal window that
                    // hosts AddCandidatePage for this candidate's code; the page's Tag is set to
                    // that window, which gives the page a reference to its host.
                    var page = new Work_Hub.Recruitment.Recruitment3.AddCandidatePage(c.candidate_code);
                    var win = new Window
                    {
                        Title = _language == 0 ? "بيانات المرشح" : "Candidate Details",
                        Content = page,
                        Width = 1100,
                        Height = 750,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        WindowStyle = WindowStyle.None,
                        AllowsTransparency = true,
                        Background = System.Windows.Media.Brushes.Transparent,
                        ResizeMode = ResizeMode.NoResize
                    };
                    page.Tag = win;
                    // Closing the dialog reloads everything from the database, so edits made there
                    // reach the board; the handler is attached before ShowDialog, which blocks
                    // until the window closes.
                    win.Closed += (s, ev) => LoadData();
                    win.ShowDialog();
                }
                catch (Exception ex)
                {
                    UpdateStatus(ex.Message, false);
                }
            }
        }

        // ══════════════════════════════════════════════════════════
        // EVENT HANDLERS
        // ══════════════════════════════════════════════════════════

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilters();
        /// <summary>
        /// Selection changes that arrive before the control is loaded are ignored, so no board
        /// rebuild happens during construction.
        /// </summary>
        private void Filter_Changed(object s, SelectionChangedEventArgs e)
        {
            if (IsLoaded) ApplyFilters();
        }

        /// <summary>
        /// Refresh runs the full candidate query again, but the posting list is not reloaded.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing fills the report state shared on App and then opens the preview, and
                // nothing happens when no cards are shown.
                if (_filtered.Count == 0) return;
                bool ar = _language == 0;

                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";

                // Header texts and all width, height and label slots are reset first, so values
                // left by an earlier report do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Six visible columns are set: code, name, stage, rating, experience and source,
                // with the widths given below; slots 7 to 26 get zero width.
                App.rep_cols[1] = ar ? "الكود" : "Code";
                App.rep_cols[2] = ar ? "الاسم" : "Name";
                App.rep_cols[3] = ar ? "المرحلة" : "Stage";
                App.rep_cols[4] = ar ? "التقييم" : "Rating";
                App.rep_cols[5] = ar ? "الخبرة" : "Exp";
                App.rep_cols[6] = ar ? "المصدر" : "Source";
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 2.5; App.rep_cols_w[6] = 3;
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Every data, signature and last-row array is allocated again with one slot more
                // than the row count; only the first Count slots are filled, and the others stay
                // null.
                int n = _filtered.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n];
                App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n];
                App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n];
                App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n];
                App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n];
                App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n];
                App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6 = new string[n];
                App.datasignature7 = new string[n]; App.datasignature8 = new string[n];
                App.datasignature9 = new string[n]; App.datasignature10 = new string[n];
                App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n];
                App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n];
                App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n];
                App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];

                for (int i = 0; i < _filtered.Count; i++)
                {
                    var c = _filtered[i];
                    // Rows follow _filtered, so the report shows exactly the current search and
                    // posting filter in the board's order. The stage is printed as the internal
                    // English status name, and a rating of zero prints as a dash.
                    App.data1[i] = c.candidate_code;
                    App.data2[i] = c.name;
                    App.data3[i] = c.status;
                    App.data4[i] = c.rating > 0 ? new string('★', c.rating) : "—";
                    App.data5[i] = c.experience.ToString();
                    App.data6[i] = c.source;
                }

                App.ReportName = txtPageTitle.Text;
                var pv = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                // The preview receives the page's current theme, and ShowDialog blocks until the
                // preview is closed.
                pv.ApplyTheme(_isDarkMode);
                pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }


        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var win = new Work_Hub.Windows.HiringPipelineHelpWindow(_language);
            // Setting the owner is best-effort; if it fails, the help window still opens, only
            // without an owner.
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ShowDialog();
        }
        /// <summary>
        /// Minimize only collapses the control, which stays in memory and can be shown again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Closing first uses the desktop host's own page closing, otherwise closes the hosting
            // window, and otherwise detaches the control from a ContentControl parent.
            var w = Window.GetWindow(this);
            if (w is desktop d) { d.CloseCurrentPage(); return; }
            if (w != null) { w.Close(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // The toast is best-effort, while the status text and the green or red indicator are
            // always set.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ══════════════════════════════════════════════════════════
        // THEME & LANGUAGE
        // ══════════════════════════════════════════════════════════

        public void ApplyTheme(bool isDarkMode)
        {
            // Only the page background and the brushes in this control's own resource dictionary
            // change; candidate cards are built with fixed colours and do not follow the theme.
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
        /// Parses a hex colour string into a new brush on each call.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // The Arabic setting also switches the whole control to right-to-left layout.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = ar ? "مسار التوظيف" : "Hiring Pipeline";
            txtPageSubtitle.Text = ar ? "عرض مرئي لمراحل التوظيف" : "Visual view of hiring stages";
            txtSearch.ToolTip = ar ? "بحث بالاسم أو الكود" : "Search by name or code";

            lblFNew.Text = ar ? "جديد" : "New";
            lblFScreen.Text = ar ? "فرز" : "Screen";
            lblFInterview.Text = ar ? "مقابلة" : "Interview";
            lblFEval.Text = ar ? "تقييم" : "Eval";
            lblFOffer.Text = ar ? "عرض" : "Offer";
            lblFHired.Text = ar ? "تم التوظيف" : "Hired";
            lblFRejected.Text = ar ? "مرفوض" : "Rejected";

            lblColNew.Text = ar ? "🆕 جديد" : "🆕 New";
            lblColScreen.Text = ar ? "🔍 فرز" : "🔍 Screen";
            lblColInterview.Text = ar ? "🎤 مقابلة" : "🎤 Interview";
            lblColEval.Text = ar ? "⭐ تقييم" : "⭐ Eval";
            lblColOffer.Text = ar ? "📨 عرض" : "📨 Offer";
            lblColHired.Text = ar ? "✅ تم التوظيف" : "✅ Hired";
            lblColRejected.Text = ar ? "❌ مرفوض" : "❌ Rejected";

            lblConvRate.Text = ar ? "معدل التحويل:" : "Conversion Rate:";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
