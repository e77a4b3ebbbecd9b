/*
 * Loads every row of the candidates table into memory, turns each into a display-ready
 * CandidateRow with localized status and source labels, brushes, star strings and CV markers, and
 * shows them in a paged grid. Filtering happens on the client. The search box, the source and
 * minimum-rating combos and the clickable status zones set state that ApplyFilters reads to build
 * _filteredRows from _allRows, and ApplyPagination then puts the current slice in the grid. KPI
 * counts are always taken from the full, unfiltered list. Adding, editing and deleting end in
 * LoadData, which rebuilds the list, counts and filtered view, while printing copies the filtered
 * rows into static App report arrays before opening a preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment3
{
    public partial class CandidatesListPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language code, read once in the constructor: 0 selects Arabic text and right-to-left
        /// layout, and any other value selects English. An open page does not follow later changes
        /// to App.Language.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction throws, and the delete
        /// path then skips change tracking through the null-conditional call.
        /// </summary>
        private readonly SyncService?     _syncService;

        /// <summary>
        /// Every loaded candidate. LoadData replaces it as a whole, and it is the only source for
        /// the KPI tiles and for filtering.
        /// </summary>
        private List<CandidateRow> _allRows      = new();
        /// <summary>
        /// The rows that pass the current filters, in query order. Pagination and printing read
        /// from it, so a printout covers every filtered row and not just the visible page.
        /// </summary>
        private List<CandidateRow> _filteredRows = new();
        /// <summary>
        /// Status-group key set by Zone_Click. An empty string or "All" turns the status filter
        /// off.
        /// </summary>
        private string _statusFilter    = "";
        /// <summary>
        /// Rows per page. 25 is both the start value and the fallback when the page-size combo text
        /// is not a number.
        /// </summary>
        private int    _pageSize        = 25;
        /// <summary>
        /// One-based page index, clamped into 1.._totalPages by ApplyPagination.
        /// </summary>
        private int    _currentPage     = 1;
        /// <summary>
        /// Never below 1, even when nothing matches, so "1 / 1" is shown for an empty result.
        /// </summary>
        private int    _totalPages      = 1;

        public CandidatesListPage()
        {
            InitializeComponent();
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When access is refused the constructor stops here, so no data, combos or Loaded
            // handler are set up for this instance.
            if (!PermissionGate.RequireAccess(this, "recruitment", true)) return;

            // Button permissions are applied on Loaded, once the visual tree exists, and not in
            // the constructor body.
            Loaded += (s, e) => { PermissionGate.ApplyToButtons(this, "recruitment"); };

            // A failure to create the sync service is swallowed, so the page still works, just
            // without delete tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Order matters: headers and texts come first, and the combos must hold their "all"
            // entries before LoadData runs ApplyFilters, which reads their SelectedValue.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadFilterCombos();
            LoadData();
        }

        // ══════════════════════════════════════════════════════════════
        //  Filter combos
        // ══════════════════════════════════════════════════════════════
        private void LoadFilterCombos()
        {
            // Same Arabic/English switch used throughout the page: language 0 means Arabic labels.
            bool ar = _language == 0;

            // With SelectedValuePath set to Code, SelectedValue is the stored source code, which
            // ApplyFilters compares exactly with each row's source field. The first entry's empty
            // code means no source filter.
            cmbSourceFilter.DisplayMemberPath  = "Name";
            cmbSourceFilter.SelectedValuePath  = "Code";
            cmbSourceFilter.ItemsSource = new[]
            {
                new LookupOption { Code = "",           Name = ar ? "— كل المصادر —" : "— All Sources —" },
                new LookupOption { Code = "LinkedIn",   Name = "LinkedIn" },
                new LookupOption { Code = "Indeed",     Name = "Indeed" },
                new LookupOption { Code = "Website",    Name = ar ? "الموقع" : "Website" },
                new LookupOption { Code = "Referral",   Name = ar ? "ترشيح" : "Referral" },
                new LookupOption { Code = "Agency",     Name = ar ? "وكالة" : "Agency" },
                new LookupOption { Code = "WalkIn",     Name = ar ? "مباشر" : "Walk-In" },
                new LookupOption { Code = "Other",      Name = ar ? "أخرى" : "Other" },
            };
            // Setting the index here raises no filtering, because Filter_Changed ignores events
            // until the page is loaded.
            cmbSourceFilter.SelectedIndex = 0;

            cmbRatingFilter.DisplayMemberPath  = "Name";
            cmbRatingFilter.SelectedValuePath  = "Code";
            // The first entry has an empty code, meaning any rating. The loop then adds 5 down to
            // 1, so for i = 3 the entry shows "★★★ (3+)" with code "3", and ApplyFilters keeps
            // ratings of 3 or more.
            var ratings = new List<object>
            {
                new LookupOption { Code = "", Name = ar ? "— كل التقييمات —" : "— All Ratings —" }
            };
            for (int i = 5; i >= 1; i--)
                ratings.Add(new LookupOption { Code = i.ToString(), Name = new string('★', i) + $" ({i}+)" });
            cmbRatingFilter.ItemsSource = ratings;
            cmbRatingFilter.SelectedIndex = 0;
        }

        // ══════════════════════════════════════════════════════════════
        //  Load data
        // ══════════════════════════════════════════════════════════════
        private void LoadData()
        {
            try
            {
                int companyId = App.CompanyId;
                // Picks the name in the UI language and falls back to the other language when it
                // is NULL. For example, the Arabic UI shows full_name_en for a candidate with no
                // Arabic name.
                string nameCol = _language == 0 ? "ISNULL(c.full_name_ar, c.full_name_en)" : "ISNULL(c.full_name_en, c.full_name_ar)";

                // Rows come back ordered by pipeline stage (New first, Rejected seventh), and any
                // other status, Withdrawn included, sorts last as 8. Within a stage,
                // candidate_code runs in descending order. Filtering keeps this order.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT c.candidate_code,
                           {nameCol} AS full_name,
                           c.email, c.phone, c.mobile,
                           c.source, c.rating, c.experience_years,
                           c.faculty, c.grad_year,
                           c.status, c.cv_path
                    FROM   candidates c
                 
                    ORDER BY
                        CASE c.status
                            WHEN 'New'        THEN 1
                            WHEN 'Screening'  THEN 2
                            WHEN 'Interview'  THEN 3
                            WHEN 'ShortListed'THEN 4
                            WHEN 'Offered'    THEN 5
                            WHEN 'Hired'      THEN 6
                            WHEN 'Rejected'   THEN 7
                            ELSE 8 END,
                        c.candidate_code DESC");

                _allRows = new List<CandidateRow>();
                foreach (DataRow r in dt.Rows)
                {
                    string status = r["status"]?.ToString() ?? "New";
                    var (stBg, stFg, stLabel) = GetStatusStyle(status);

                    // A source the style switch does not know, including an empty one, still gets
                    // a neutral brush pair and a fallback label.
                    string src = r["source"]?.ToString() ?? "";
                    var (srcBg, srcFg, srcLabel) = GetSourceStyle(src);

                    // A NULL rating becomes 0. It shows as "—" and is dropped by any rating
                    // filter, since every filter minimum is at least 1.
                    int rating = r["rating"] != DBNull.Value ? Convert.ToInt32(r["rating"]) : 0;
                    int exp    = r["experience_years"] != DBNull.Value ? Convert.ToInt32(r["experience_years"]) : 0;
                    string cv  = r["cv_path"]?.ToString() ?? "";

                    // Display fields are computed once per load. Rating 3 gives "★★★☆☆" and rating
                    // 0 gives "—". Experience 0 shows "—". A CV path such as "cvs\a.pdf" gives the
                    // icon and the tooltip "a.pdf", and an empty path gives "—" with no tooltip.
                    _allRows.Add(new CandidateRow
                    {
                        candidate_code   = r["candidate_code"]?.ToString() ?? "",
                        full_name        = r["full_name"]?.ToString() ?? "",
                        email            = r["email"]?.ToString() ?? "",
                        phone            = r["phone"]?.ToString() ?? "",
                        mobile           = r["mobile"]?.ToString() ?? "",
                        source           = src,
                        source_display   = srcLabel,
                        source_bg        = srcBg,
                        source_fg        = srcFg,
                        rating           = rating,
                        rating_stars     = rating > 0 ? new string('★', rating) + new string('☆', 5 - rating) : "—",
                        experience_years = exp,
                        exp_display      = exp > 0 ? $"{exp}" : "—",
                        faculty          = r["faculty"]?.ToString() ?? "",
                        grad_year        = r["grad_year"]?.ToString() ?? "",
                        status           = status,
                        status_display   = stLabel,
                        status_bg        = stBg,
                        status_fg        = stFg,
                        cv_path          = cv,
                        cv_icon          = !string.IsNullOrEmpty(cv) ? "📄" : "—",
                        cv_tooltip       = !string.IsNullOrEmpty(cv) ? System.IO.Path.GetFileName(cv) : ""
                    });
                }

                // KPIs first, from the full list. ApplyFilters then reapplies the current search,
                // combo and status state, so filters survive a reload. The current page is kept
                // but clamped if the result got shorter.
                UpdateKPIs();
                ApplyFilters();
                // This status message is overwritten by callers such as the delete handler, which
                // write their own message after reloading.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} مرشح" : $"Loaded {_allRows.Count} candidates", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Maps a stored status to a background brush, a foreground brush and a localized label.
        /// Any unlisted status gets the same brush pair as Withdrawn, with its raw text as the
        /// label.
        /// </summary>
        private (SolidColorBrush bg, SolidColorBrush fg, string label) GetStatusStyle(string st)
        {
            bool ar = _language == 0;
            return st switch
            {
                "New"         => (ToBrush("#DBEAFE"), ToBrush("#1E40AF"), ar ? "جديد"        : "New"),
                "Screening"   => (ToBrush("#E0E7FF"), ToBrush("#3730A3"), ar ? "فرز"         : "Screening"),
                "Interview"   => (ToBrush("#FEF3C7"), ToBrush("#92400E"), ar ? "مقابلة"      : "Interview"),
                "ShortListed" => (ToBrush("#F3E8FF"), ToBrush("#581C87"), ar ? "قائمة قصيرة": "Short Listed"),
                "Offered"     => (ToBrush("#ECFEFF"), ToBrush("#164E63"), ar ? "عرض مقدم"   : "Offered"),
                "Hired"       => (ToBrush("#DCFCE7"), ToBrush("#166534"), ar ? "تم التوظيف": "Hired"),
                "Rejected"    => (ToBrush("#FEE2E2"), ToBrush("#991B1B"), ar ? "مرفوض"      : "Rejected"),
                "Withdrawn"   => (ToBrush("#F1F5F9"), ToBrush("#475569"), ar ? "انسحب"      : "Withdrawn"),
                _             => (ToBrush("#F1F5F9"), ToBrush("#475569"), st)
            };
        }

        /// <summary>
        /// Same idea for candidate sources. LinkedIn and Indeed keep their names in both languages.
        /// "Other" and any unknown code fall to the default and show the raw code, while an empty
        /// source shows "—".
        /// </summary>
        private (SolidColorBrush bg, SolidColorBrush fg, string label) GetSourceStyle(string src)
        {
            bool ar = _language == 0;
            return src switch
            {
                "LinkedIn" => (ToBrush("#DBEAFE"), ToBrush("#1E40AF"), "LinkedIn"),
                "Indeed"   => (ToBrush("#E0E7FF"), ToBrush("#3730A3"), "Indeed"),
                "Website"  => (ToBrush("#ECFEFF"), ToBrush("#164E63"), ar ? "الموقع" : "Website"),
                "Referral" => (ToBrush("#DCFCE7"), ToBrush("#166534"), ar ? "ترشيح"  : "Referral"),
                "Agency"   => (ToBrush("#F3E8FF"), ToBrush("#581C87"), ar ? "وكالة"   : "Agency"),
                "WalkIn"   => (ToBrush("#FEF3C7"), ToBrush("#92400E"), ar ? "مباشر"  : "Walk-In"),
                _          => (ToBrush("#F1F5F9"), ToBrush("#475569"), string.IsNullOrEmpty(src) ? "—" : src)
            };
        }

        /// <summary>
        /// Counts ignore every filter. The tiles group statuses the same way as the switch in
        /// ApplyFilters, so with search, source and rating cleared, choosing the "New" key lists
        /// exactly txtKNew's count of rows (New plus Screening).
        /// </summary>
        private void UpdateKPIs()
        {
            txtKAll.Text        = _allRows.Count.ToString();
            txtTotalCount.Text  = _allRows.Count.ToString();
            txtKNew.Text        = _allRows.Count(r => r.status == "New" || r.status == "Screening").ToString();
            txtKInterview.Text  = _allRows.Count(r => r.status == "Interview").ToString();
            txtKShort.Text      = _allRows.Count(r => r.status is "ShortListed" or "Offered").ToString();
            txtKHired.Text      = _allRows.Count(r => r.status == "Hired").ToString();
            txtKRejected.Text   = _allRows.Count(r => r.status is "Rejected" or "Withdrawn").ToString();
        }

        /// <summary>
        /// Rebuilds _filteredRows from _allRows, and a row must pass every active condition. All
        /// callers except LoadData reset _currentPage to 1 first.
        /// </summary>
        private void ApplyFilters()
        {
            // The search text is trimmed and lowercased once here. Name, code, email and faculty
            // are lowercased per row, while phone and mobile are matched as stored.
            string search  = txtSearch.Text?.Trim().ToLower() ?? "";
            string srcF    = cmbSourceFilter.SelectedValue as string ?? "";
            string ratingF = cmbRatingFilter.SelectedValue as string ?? "";
            // Empty or non-numeric combo values give 0, which turns the rating condition off.
            int minRating  = int.TryParse(ratingF, out int mr) ? mr : 0;

            _filteredRows = _allRows.Where(r =>
            {
                // A key not listed in the switch matches every row through the default arm.
                if (!string.IsNullOrEmpty(_statusFilter) && _statusFilter != "All")
                {
                    bool matchStat = _statusFilter switch
                    {
                        "New"         => r.status == "New" || r.status == "Screening",
                        "Interview"   => r.status == "Interview",
                        "ShortListed" => r.status == "ShortListed" || r.status == "Offered",
                        "Hired"       => r.status == "Hired",
                        "Rejected"    => r.status == "Rejected" || r.status == "Withdrawn",
                        _             => true
                    };
                    if (!matchStat) return false;
                }

                // A row is dropped only when the search text appears in none of the six fields.
                // For example, "ahm" keeps a row whose name is "Ahmed".
                if (!string.IsNullOrEmpty(search) &&
                    !r.full_name.ToLower().Contains(search) &&
                    !r.candidate_code.ToLower().Contains(search) &&
                    !r.email.ToLower().Contains(search) &&
                    !r.phone.Contains(search) &&
                    !r.mobile.Contains(search) &&
                    !r.faculty.ToLower().Contains(search)) return false;

                if (!string.IsNullOrEmpty(srcF) && r.source != srcF) return false;
                // A minimum of 4 keeps ratings 4 and 5.
                if (minRating > 0 && r.rating < minRating) return false;

                return true;
            }).ToList();

            ApplyPagination();
        }

        private void ApplyPagination()
        {
            // Example: 60 rows at 25 per page gives ceil(2.4) = 3 pages. With 0 rows the ceiling
            // is 0, and Max lifts it to 1.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // Clamping handles a result that shrank, or a larger page size, after the page index
            // was set.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            if (_currentPage < 1) _currentPage = 1;

            // Page 3 of 60 rows at 25 per page skips 50 and shows the last 10. The grid gets a new
            // list on every call.
            dgCandidates.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            // The empty-state text depends on the whole filtered set, not on the current slice.
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// First and Last set the index directly. Prev and Next only move within 1.._totalPages,
        /// and all four refresh the grid.
        /// </summary>
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1;           ApplyPagination(); }
        private void BtnPrev_Click (object s, RoutedEventArgs e) { if (_currentPage > 1) _currentPage--;          ApplyPagination(); }
        private void BtnNext_Click (object s, RoutedEventArgs e) { if (_currentPage < _totalPages) _currentPage++; ApplyPagination(); }
        private void BtnLast_Click (object s, RoutedEventArgs e) { _currentPage = _totalPages;   ApplyPagination(); }
        private void PageSize_Changed(object s, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the page is loaded are ignored, so _pageSize keeps
            // its value until the user picks.
            if (!IsLoaded) return;
            // The size comes from the selected item's text, such as "50". Anything that does not
            // parse falls back to 25, and the view restarts at page 1.
            _pageSize    = int.TryParse((cmbPageSize.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content?.ToString(), out int v) ? v : 25;
            _currentPage = 1;
            ApplyPagination();
        }

        // ══════════════════════════════════════════════════════════════
        //  Add / Edit / Delete
        // ══════════════════════════════════════════════════════════════
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Passes an empty code, unlike the double-click path, which passes the selected
            // candidate's code.
            OpenCandidatePage("");
        }

        private void DgCandidates_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only acts when a CandidateRow is selected, so a double-click with nothing selected
            // does nothing.
            if (dgCandidates.SelectedItem is CandidateRow row)
                OpenCandidatePage(row.candidate_code);
        }

        private void OpenCandidatePage(string code)
        {
            try
            {
                // The candidate page is hosted in a fixed-size, borderless, transparent modal
                // window.
                var u = new AddCandidatePage(code);
                var w = new Window
                {
                    Title                 = _language == 0 ? "بيانات المرشح" : "Candidate Details",
                    Content               = u,
                    Width                 = 1100,
                    Height                = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle           = WindowStyle.None,
                    AllowsTransparency    = true,
                    Background            = System.Windows.Media.Brushes.Transparent,
                    ResizeMode            = ResizeMode.NoResize
                };
                // The hosting window is stored in the page's Tag, where the hosted page can reach
                // it.
                u.Tag = w;
                // The list reloads whenever the window closes, whether or not anything was saved,
                // so edits and additions appear right away.
                w.Closed += (s, ev) => LoadData();
                w.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selected row, and nothing is deleted unless the user
            // answers Yes.
            if (dgCandidates.SelectedItem is not CandidateRow row) return;
            if (MessageBox.Show(
                _language == 0 ? $"حذف مرشح «{row.full_name}»؟" : $"Delete candidate «{row.full_name}»?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

            try
            {
                // Single quotes are doubled so the code can sit inside the N'...' literal below.
                string code = row.candidate_code.Replace("'", "''");
                DatabaseHelper.ExecuteNonQuery(
                    $"DELETE FROM candidates WHERE candidate_code = N'{code}'");
                // Tracking runs only after the DELETE succeeded, keyed by the original, unescaped
                // candidate code.
                _syncService?.TrackDelete("candidates", 0, new { candidate_code = row.candidate_code });
                // Reload before the message, because LoadData writes its own "Loaded" status.
                // Writing "Deleted" afterwards leaves that message visible.
                LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Every keystroke refilters the in-memory list and returns to page 1. There is no IsLoaded
        /// guard here, unlike the combo handler.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void Filter_Changed  (object sender, SelectionChangedEventArgs e) { if (IsLoaded) { _currentPage = 1; ApplyFilters(); } }

        /// <summary>
        /// Clearing the text and combos raises their change handlers, which may already refilter.
        /// The final call is the one that also applies the cleared status filter.
        /// </summary>
        private void BtnClearFilters_Click(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            cmbSourceFilter.SelectedIndex = 0;
            cmbRatingFilter.SelectedIndex = 0;
            _statusFilter = "";
            _currentPage  = 1;
            ApplyFilters();
        }
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

        private void Zone_Click(object sender, MouseButtonEventArgs e)
        {
            // The zone's Tag holds the status key. Clicking the active zone again sets the key
            // back to empty, which turns the status filter off.
            if (sender is Border b && b.Tag is string status)
            {
                _statusFilter = _statusFilter == status ? "" : status;
                _currentPage  = 1;
                ApplyFilters();
            }
        }

        // ══════════════════════════════════════════════════════════════
        //  Print
        // ══════════════════════════════════════════════════════════════
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool ar = _language == 0;
                // An empty filtered set stops printing with a message.
                if (_filteredRows.Count == 0) { UpdateStatus(ar ? "لا توجد بيانات" : "No data", false); return; }

                // Fills the static App report state that PrintPreviewWindow reads, resetting the
                // report fields first so values from an earlier report do not carry over.
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed4 = App.rep_sub_hed3 = App.rep_sub_hed2 = App.rep_sub_hed1 = "";
                for (int i = 1; i <= 9;  i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2;  i++) { App.rep_cols_l[i] = App.rep_cols_wl[i] = App.rep_cols_l2[i] = App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6;  i++) App.rep_cols_h[i] = 0;

                // Headers are copied from the grid columns, so the printout uses the language
                // ApplyLanguage set.
                App.rep_cols[1] = colCode.Header?.ToString()   ?? "";
                App.rep_cols[2] = colName.Header?.ToString()   ?? "";
                App.rep_cols[3] = colEmail.Header?.ToString()  ?? "";
                App.rep_cols[4] = colPhone.Header?.ToString()  ?? "";
                App.rep_cols[5] = colSource.Header?.ToString() ?? "";
                App.rep_cols[6] = colRating.Header?.ToString() ?? "";
                App.rep_cols[7] = colExp.Header?.ToString()    ?? "";
                App.rep_cols[8] = colStatus.Header?.ToString() ?? "";
                // Widths for the eight printed columns. Columns 9 to 26 are set to zero width
                // below.
                App.rep_cols_w[1] = 1.5; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 4;
                App.rep_cols_w[4] = 2;   App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 1.5; App.rep_cols_w[8] = 2;
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Every array is sized one longer than the filtered count. Only the first Count
                // entries of data1..data8 are filled, and the other arrays stay empty.
                int cnt = _filteredRows.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt]; App.data4 = new string[cnt];
                App.data5 = new string[cnt]; App.data6 = new string[cnt]; App.data7 = new string[cnt]; App.data8 = new string[cnt];
                App.data9 = new string[cnt]; App.data10= new string[cnt]; App.data11= new string[cnt]; App.data12= new string[cnt];
                App.data13= new string[cnt]; App.data14= new string[cnt]; App.data15= new string[cnt]; App.data16= new string[cnt];
                App.data17= new string[cnt]; App.data18= new string[cnt]; App.data19= new string[cnt]; App.data20= new string[cnt];
                App.data21= new string[cnt]; App.data22= new string[cnt]; App.data23= new string[cnt]; App.data24= new string[cnt];
                App.data25= new string[cnt]; App.data26= new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt]; App.datasignature4 = new string[cnt];
                App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt]; App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt];
                App.datasignature9 = new string[cnt]; App.datasignature10= new string[cnt]; App.datasignature11= new string[cnt]; App.datasignature12= new string[cnt];
                App.datasignature13= new string[cnt]; App.datasignature14= new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt]; App.datalast4 = new string[cnt];
                App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt]; App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt];
                App.datalast9 = new string[cnt]; App.datalast10= new string[cnt]; App.datalast11= new string[cnt]; App.datalast12= new string[cnt];
                App.datalast13= new string[cnt]; App.datalast14= new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];

                // Exports display strings (localized labels, star text, "—" placeholders) rather
                // than raw values, in the same order as the filtered grid.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    App.data1[i] = r.candidate_code;
                    App.data2[i] = r.full_name;
                    App.data3[i] = r.email;
                    App.data4[i] = r.phone;
                    App.data5[i] = r.source_display;
                    App.data6[i] = r.rating_stars;
                    App.data7[i] = r.exp_display;
                    App.data8[i] = r.status_display;
                }
                App.ReportName = txtPageTitle.Text;
                var printWin = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                // The preview follows the page's current theme, which ApplyTheme keeps in
                // _isDarkMode.
                printWin.ApplyTheme(_isDarkMode);
                printWin.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var win = new CandidatesListHelpWindow(_language);
            // A failure to set the owner is ignored, and the help window still opens.
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ShowDialog();
        }
        /// <summary>
        /// Only hides this control. Its state and data stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this);
            // A host window of type desktop handles the close itself, any other window is closed,
            // and without a window the page is removed from its ContentControl parent.
            if (w is desktop dp) dp.CloseCurrentPage();
            else if (w != null) w.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are swallowed so the status bar text and indicator below are still
            // updated: green for ok, red for an error.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Stores the flag so later dialogs, such as the print preview, get the current theme. It
        /// then swaps the brushes under fixed keys in this control's own Resources, and elements
        /// that look these keys up dynamically pick up the change.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"]= ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"]= ToBrush("#E2E8F0");
                Resources["BorderBrush"]         = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"]= ToBrush("#64748B");
                Resources["ValueForegroundBrush"]= ToBrush("#1E293B");
                Resources["BorderBrush"]         = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Each call creates a new brush. A string ColorConverter cannot parse throws.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the layout direction and all static texts. The column headers set here are also the
        /// headers BtnPrint_Click copies into the report.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text    = ar ? "قائمة المرشحين" : "Candidates List";
            txtPageSubtitle.Text = ar ? "جميع المرشحين المسجلين" : "All registered candidates";
            txtAddBtn.Text       = ar ? "مرشح جديد" : "New Candidate";

            lblKAll.Text         = ar ? "الإجمالي"     : "Total";
            lblKNew.Text         = ar ? "جديد/فرز"    : "New";
            lblKInterview.Text   = ar ? "مقابلة"      : "Interview";
            lblKShort.Text       = ar ? "قائمة قصيرة" : "Short List";
            lblKHired.Text       = ar ? "تم التوظيف"  : "Hired";
            lblKRejected.Text    = ar ? "مرفوض"       : "Rejected";

            txtSearch.ToolTip    = ar ? "بحث بالاسم أو الكود أو البريد أو الهاتف أو الجوال أو التخصص"
                                      : "Search by name, code, email, phone, mobile or faculty";

            colCode.Header       = ar ? "الكود"         : "Code";
            colName.Header       = ar ? "اسم المرشح"    : "Candidate Name";
            colEmail.Header      = ar ? "البريد"        : "Email";
            colPhone.Header      = ar ? "الهاتف"        : "Phone";
            colSource.Header     = ar ? "المصدر"        : "Source";
            colRating.Header     = ar ? "التقييم"       : "Rating";
            colExp.Header        = ar ? "خبرة"          : "Exp";
            colStatus.Header     = ar ? "الحالة"        : "Status";
            colCV.Header         = "CV";

            txtEmpty.Text        = ar ? "لا يوجد مرشحون" : "No candidates";
            txtStatus.Text       = ar ? "جاهز" : "Ready";
        }
    }
}
