/*
 * Shows the recruitment talent pool: active candidates who are rated 3 or higher, or who are
 * short-listed or offered and not rated 2. LoadData runs one query, turns each row into a
 * display-ready PoolRow in _allRows, refreshes the KPI counts from that full list, then calls
 * ApplyFilters. ApplyFilters narrows _allRows into _filteredRows using the zone tile, the search
 * text and the two combo filters, and ApplyPagination shows one page of that result in the grid.
 * Every filter handler resets _currentPage to 1 before it runs. Opening a candidate or removing
 * one from the pool ends in LoadData, so the counts and the grid are rebuilt from the database.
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
using Work_Hub.Helpers;
using Work_Hub.Interfaces;

namespace Work_Hub.Recruitment.Recruitment3
{
    public partial class TalentPoolPage : UserControl, IThemeable
    {
        /// <summary>
        /// Fixed when the page is built; 0 selects Arabic text and right-to-left layout throughout,
        /// and any other value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Full result of the last query; KPI counts always come from this list, never from the
        /// filtered one.
        /// </summary>
        private List<PoolRow> _allRows = new();
        /// <summary>
        /// Subset of _allRows that passes every active filter; paging and printing both read from
        /// this list.
        /// </summary>
        private List<PoolRow> _filteredRows = new();
        /// <summary>
        /// Empty means no zone filter, and "All" is treated the same way by ApplyFilters;
        /// Zone_Click toggles it on and off.
        /// </summary>
        private string _zoneFilter = "";  // "Star5","Star4","WithCV","Senior","Fresh"
        /// <summary>
        /// _currentPage is 1-based and ApplyPagination keeps it between 1 and _totalPages.
        /// </summary>
        private int _pageSize = 25, _currentPage = 1, _totalPages = 1;

        /// <summary>
        /// Stays null when there is no connection string or construction throws, so every use goes
        /// through ?. and removals still work without sync tracking.
        /// </summary>
        private readonly Work_Hub.Services.SyncService? _syncService;

        public TalentPoolPage()
        {
            // Language and theme are read from App once, before any text or brush is applied.
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // صلاحيات الجزء الفرعي — بوابة نظام التوظيف إلزامية (الصفحة)
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "recruitment", autoClose: true)) return;

            // إخفاء أزرار لا صلاحية للمستخدم عليها
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "recruitment");

            // Sync setup errors are swallowed on purpose so the page still opens and works without
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Work_Hub.Services.SyncService(App.dbConns); } catch { /* ignore */ }
            // Order matters: text and theme first, then the combos must have their "all" entries
            // selected before LoadData calls ApplyFilters, which reads their SelectedValue.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadFilterCombos();
            LoadData();
        }

        private void LoadFilterCombos()
        {
            // Each combo holds a first entry with an empty Code that means "no filter";
            // ApplyFilters skips a filter whose code is empty.
            bool isAr = _language == 0;
            cmbQualFilter.DisplayMemberPath = "Name";
            cmbQualFilter.SelectedValuePath = "Code";
            // The codes "1" to "5" must match the qualification_id values in candidates and the
            // cases in GetQualStyle, or the filter matches nothing.
            cmbQualFilter.ItemsSource = new[] {
                new LookupOption { Code = "", Name = isAr ? "— كل المؤهلات —" : "— All —" },
                new LookupOption { Code = "1", Name = isAr ? "ثانوية"   : "High School" },
                new LookupOption { Code = "2", Name = isAr ? "دبلوم"    : "Diploma" },
                new LookupOption { Code = "3", Name = isAr ? "بكالوريوس": "Bachelor" },
                new LookupOption { Code = "4", Name = isAr ? "ماجستير"  : "Master" },
                new LookupOption { Code = "5", Name = isAr ? "دكتوراه"  : "PhD" },
            };
            cmbQualFilter.SelectedIndex = 0;
            cmbSourceFilter.DisplayMemberPath = "Name";
            cmbSourceFilter.SelectedValuePath = "Code";
            // Source codes are compared exactly with candidates.source, so a stored value with
            // different casing will not match.
            cmbSourceFilter.ItemsSource = new[] {
                new LookupOption { Code = "", Name = isAr ? "— كل المصادر —" : "— All —" },
                new LookupOption { Code = "LinkedIn",  Name = "LinkedIn" },
                new LookupOption { Code = "Indeed",    Name = "Indeed" },
                new LookupOption { Code = "Referral",  Name = isAr ? "ترشيح" : "Referral" },
                new LookupOption { Code = "Agency",    Name = isAr ? "وكالة" : "Agency" },
                new LookupOption { Code = "Other",     Name = isAr ? "أخرى"  : "Other" },
            };
            cmbSourceFilter.SelectedIndex = 0;
        }

        private void LoadData()
        {
            try
            {
                bool isAr = _language == 0;
                // Falls back to the other language's name when the preferred one is NULL, so the
                // name column is only empty if both are missing.
                string nameExpr = isAr ? "ISNULL(c.full_name_ar, c.full_name_en)" : "ISNULL(c.full_name_en, c.full_name_ar)";

                // Pool rule: drop Hired, Rejected and Withdrawn; keep rating 3 or more, or
                // ShortListed/Offered with any rating except 2. A short-listed candidate with
                // rating 0 is kept; setting the rating to 2 drops them, which is what
                // BtnRemovePool_Click relies on. Rows come back best rating first, then most
                // experience.
                var t = DatabaseHelper.ExecuteQuery($@"
                    SELECT c.candidate_code, {nameExpr} AS full_name, c.email,
                           ISNULL(c.rating,0)           AS rating,
                           ISNULL(c.experience_years,0) AS experience_years,
                           c.qualification_id, c.skills, c.source, c.cv_path, c.status
                    FROM   candidates c
                    WHERE  c.status NOT IN ('Hired','Rejected','Withdrawn')
                      AND  (ISNULL(c.rating,0) >= 3 OR (c.status IN ('ShortListed','Offered') AND ISNULL(c.rating,0) <> 2))
                    ORDER  BY c.rating DESC, c.experience_years DESC");

                // A new list is built rather than the old one cleared, so the previous rows stay
                // in place until the loop finishes.
                _allRows = new List<PoolRow>();
                foreach (DataRow r in t.Rows)
                {
                    // NULL rating and experience are already turned into 0 by ISNULL in the query,
                    // so these conversions get a number.
                    int    rt  = Convert.ToInt32(r["rating"]);
                    int    exp = Convert.ToInt32(r["experience_years"]);
                    string qi  = r["qualification_id"]?.ToString() ?? "";
                    var    qs  = GetQualStyle(qi);
                    string src = r["source"]?.ToString() ?? "";
                    var    ss  = GetSourceStyle(src);
                    string sk  = r["skills"]?.ToString() ?? "";
                    string cv  = r["cv_path"]?.ToString() ?? "";

                    // Each row carries both raw values for filtering and ready-made display
                    // strings and brushes for the grid, so no conversion is done during binding.
                    _allRows.Add(new PoolRow
                    {
                        candidate_code    = r["candidate_code"]?.ToString() ?? "",
                        full_name         = r["full_name"]?.ToString() ?? "",
                        email             = r["email"]?.ToString() ?? "",
                        rating            = rt,
                        rating_stars      = rt > 0 ? new string('★', rt) + new string('☆', 5 - rt) : "—",
                        experience_years  = exp,
                        exp_display       = exp > 0 ? exp.ToString() : "—",
                        qualification_id  = qi,
                        qual_display      = qs.Label,
                        qual_bg           = qs.Bg,
                        qual_fg           = qs.Fg,
                        skills            = sk,
                        skills_preview    = sk.Length > 45 ? sk.Substring(0,45) + "..." : sk,
                        source            = src,
                        source_display    = ss.Label,
                        source_bg         = ss.Bg,
                        source_fg         = ss.Fg,
                        cv_path           = cv,
                        cv_icon           = !string.IsNullOrEmpty(cv) ? "📄" : "—",
                        status            = r["status"]?.ToString() ?? ""
                    });
                }

                // KPIs are computed before filtering because they describe the whole pool;
                // ApplyFilters then keeps the current page, which ApplyPagination clamps if the
                // list has shrunk.
                UpdateKPIs();
                ApplyFilters();
                UpdateStatus(isAr ? $"مجمع المواهب: {_allRows.Count} مرشح" : $"Talent Pool: {_allRows.Count} candidates", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Maps a qualification code to a label and badge colours; any code outside "1" to "5",
        /// including empty, shows a dash in a neutral badge. The grid label for "1" is "HS",
        /// shorter than the combo's "High School".
        /// </summary>
        private (string Label, SolidColorBrush Bg, SolidColorBrush Fg) GetQualStyle(string qualId)
        {
            bool isAr = _language == 0;
            switch (qualId)
            {
                case "5": return (isAr ? "دكتوراه"   : "PhD",      ToBrush("#FEE2E2"), ToBrush("#991B1B"));
                case "4": return (isAr ? "ماجستير"   : "Master",   ToBrush("#F3E8FF"), ToBrush("#581C87"));
                case "3": return (isAr ? "بكالوريوس" : "Bachelor", ToBrush("#DBEAFE"), ToBrush("#1E40AF"));
                case "2": return (isAr ? "دبلوم"     : "Diploma",  ToBrush("#DCFCE7"), ToBrush("#166534"));
                case "1": return (isAr ? "ثانوية"    : "HS",       ToBrush("#FEF3C7"), ToBrush("#92400E"));
                default:  return ("—", ToBrush("#F1F5F9"), ToBrush("#475569"));
            }
        }

        /// <summary>
        /// Known sources get fixed colours and, for Referral and Agency, a translated label; any
        /// other non-empty source, "Other" included, shows its raw text in the neutral badge, and
        /// an empty one shows a dash.
        /// </summary>
        private (SolidColorBrush Bg, SolidColorBrush Fg, string Label) GetSourceStyle(string src) => src switch
        {
            "LinkedIn"  => (ToBrush("#DBEAFE"), ToBrush("#1E40AF"), "LinkedIn"),
            "Indeed"    => (ToBrush("#E0E7FF"), ToBrush("#3730A3"), "Indeed"),
            "Referral"  => (ToBrush("#DCFCE7"), ToBrush("#166534"), _language == 0 ? "ترشيح" : "Referral"),
            "Agency"    => (ToBrush("#F3E8FF"), ToBrush("#581C87"), _language == 0 ? "وكالة" : "Agency"),
            _           => (ToBrush("#F1F5F9"), ToBrush("#475569"), string.IsNullOrEmpty(src) ? "—" : src)
        };

        /// <summary>
        /// Senior (5 years or more) and Fresh (1 year or less) use the same thresholds as the
        /// matching zones in ApplyFilters, so a tile count equals the rows shown when that zone is
        /// picked with no other filter.
        /// </summary>
        private void UpdateKPIs()
        {
            txtKAll.Text     = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtK5Star.Text   = _allRows.Count(r => r.rating == 5).ToString();
            txtK4Star.Text   = _allRows.Count(r => r.rating == 4).ToString();
            txtKCV.Text      = _allRows.Count(r => !string.IsNullOrEmpty(r.cv_path)).ToString();
            txtKSenior.Text  = _allRows.Count(r => r.experience_years >= 5).ToString();
            txtKFresh.Text   = _allRows.Count(r => r.experience_years <= 1).ToString();
        }

        private void ApplyFilters()
        {
            // Search is trimmed and lower-cased once here; each field is lower-cased per row, so
            // matching ignores case.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            string qualF  = cmbQualFilter.SelectedValue as string ?? "";
            string srcF   = cmbSourceFilter.SelectedValue as string ?? "";

            _filteredRows = _allRows.Where(r =>
            {
                // Filters are combined with AND: a row must pass the zone, then the text search,
                // then qualification, then source.
                if (!string.IsNullOrEmpty(_zoneFilter) && _zoneFilter != "All")
                {
                    // An unknown zone tag lets every row through rather than hiding all of them.
                    bool ok = _zoneFilter switch {
                        "Star5"  => r.rating == 5,
                        "Star4"  => r.rating == 4,
                        "WithCV" => !string.IsNullOrEmpty(r.cv_path),
                        "Senior" => r.experience_years >= 5,
                        "Fresh"  => r.experience_years <= 1,
                        _        => true
                    };
                    if (!ok) return false;
                }
                // A row fails the search only when none of name, code, skills or email contains
                // the text; for example "sql" matches any candidate whose skills contain "SQL".
                if (!string.IsNullOrEmpty(search) &&
                    !r.full_name.ToLower().Contains(search) &&
                    !r.candidate_code.ToLower().Contains(search) &&
                    !r.skills.ToLower().Contains(search) &&
                    !r.email.ToLower().Contains(search)) return false;
                if (!string.IsNullOrEmpty(qualF) && r.qualification_id != qualF) return false;
                if (!string.IsNullOrEmpty(srcF)  && r.source != srcF) return false;
                return true;
            }).ToList();

            // Filtering never changes _currentPage itself; callers that want to restart paging set
            // it to 1 first.
            ApplyPagination();
        }

        private void ApplyPagination()
        {
            // With 60 rows and 25 per page this gives 3 pages; with 0 rows it gives 1, so the page
            // info reads "1 / 1" rather than "1 / 0".
            _totalPages  = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // Clamping here covers a page that no longer exists after a filter or reload shrank
            // the list.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            if (_currentPage < 1)           _currentPage = 1;
            // Page 3 of 60 rows skips 50 and takes the last 10; ToList gives the grid a fixed
            // snapshot of that page.
            dgPool.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text   = $"{_currentPage} / {_totalPages}";
            // The empty message depends on the whole filtered list, not the current page.
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyPagination(); }
        /// <summary>
        /// Prev and Next stop at the first and last page; ApplyPagination still runs so the page
        /// info is redrawn.
        /// </summary>
        private void BtnPrev_Click (object s, RoutedEventArgs e) { if (_currentPage > 1) _currentPage--; ApplyPagination(); }
        private void BtnNext_Click (object s, RoutedEventArgs e) { if (_currentPage < _totalPages) _currentPage++; ApplyPagination(); }
        private void BtnLast_Click (object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyPagination(); }
        private void PageSize_Changed(object s, SelectionChangedEventArgs e)
        {
            // Selection events raised before the page is loaded are ignored so they do not page
            // the grid early.
            if (!IsLoaded) return;
            // Reads the size from the selected item's text; anything that is not a number falls
            // back to 25.
            _pageSize = int.TryParse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString(), out int v) ? v : 25;
            _currentPage = 1; ApplyPagination();
        }

        private void DgPool_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only acts on a real PoolRow selection; double-clicks on headers or empty space with
            // nothing selected do nothing.
            if (dgPool.SelectedItem is not PoolRow r) return;
            try
            {
                bool isAr = _language == 0;
                var editPage = new AddCandidatePage(r.candidate_code);
                var win = new Window
                {
                    Title = isAr ? "بيانات المرشح" : "Candidate Details",
                    Content = editPage,
                    Width = 1100, Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true, Background = Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };
                // The host window is stored in the page's Tag, which is the only link the edit
                // page is given to its borderless window.
                editPage.Tag = win;
                // The pool is reloaded whenever the window closes, saved or not, because an edit
                // can change the rating or status that decides pool membership.
                win.Closed += (s, ev) => { LoadData(); };
                // ShowDialog blocks this page until the candidate window closes.
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRemovePool_Click(object sender, RoutedEventArgs e)
        {
            if (dgPool.SelectedItem is not PoolRow r) return;
            // Removal only goes ahead on an explicit Yes; closing the box or choosing No leaves
            // the candidate unchanged.
            if (MessageBox.Show(_language == 0
                    ? $"إزالة «{r.full_name}» من مجمع المواهب؟\nسيتم تخفيض تقييمه إلى 2."
                    : $"Remove «{r.full_name}» from talent pool?\nRating will be set to 2.",
                "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                // Single quotes in the code are doubled so the value stays inside its N'...' SQL
                // literal.
                string ccEsc = r.candidate_code.Replace("'", "''");
                // Setting the rating to 2 is what removes the candidate: the pool query excludes
                // rating 2 even for ShortListed and Offered candidates. The user code and machine
                // name are written with the change.
                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE candidates SET rating = 2, " +
                    $"Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}' " +
                    $"WHERE candidate_code = N'{ccEsc}'  ");
                // The same values are passed as both the before and after objects, and the table
                // key argument is 0.
                _syncService?.TrackUpdate("candidates", 0, new { candidate_code = ccEsc, rating = 2 }, new { candidate_code = ccEsc, rating = 2 });
                // Reloading after the update drops the row from the grid and updates the KPIs.
                LoadData();
                UpdateStatus(_language == 0 ? "تم إزالته من المجمع" : "Removed from pool", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Each keystroke refilters the whole in-memory list; no query is run.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The IsLoaded check keeps selection events raised during setup from filtering before
        /// LoadData has filled _allRows.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (IsLoaded) { _currentPage = 1; ApplyFilters(); } }
        /// <summary>
        /// Clearing the search text and resetting the combos can raise their own change events; the
        /// final ApplyFilters makes sure the result matches the cleared state either way.
        /// </summary>
        private void BtnClearFilters_Click(object sender, RoutedEventArgs e) { txtSearch.Text = ""; cmbQualFilter.SelectedIndex = 0; cmbSourceFilter.SelectedIndex = 0; _zoneFilter = ""; _currentPage = 1; ApplyFilters(); }
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();
        /// <summary>
        /// Each zone tile is a Border whose Tag holds its zone name; clicking the active tile again
        /// sets the zone back to empty, which shows everything.
        /// </summary>
        private void Zone_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border b && b.Tag is string tag)
            { _zoneFilter = _zoneFilter == tag ? "" : tag; _currentPage = 1; ApplyFilters(); }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing uses only the filtered rows, so an empty filter result stops here with
                // a red status.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The report is configured through shared static fields on App, so every one used
                // here is reset before the new values are set, so that settings from an earlier
                // report do not carry over.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = App.rep_cols_wl[i] = App.rep_cols_l2[i] = App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // Report column headers are taken from the grid's current headers, so the printout
                // follows the page language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colRating.Header?.ToString() ?? "";
                App.rep_cols[4] = colExp.Header?.ToString() ?? "";
                App.rep_cols[5] = colQual.Header?.ToString() ?? "";
                App.rep_cols[6] = colSkills.Header?.ToString() ?? "";
                App.rep_cols[7] = colEmail.Header?.ToString() ?? "";
                // Widths for the seven printed columns; columns 8 onward are given a width of 0.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 4.5; App.rep_cols_w[3] = 2;
                App.rep_cols_w[4] = 1.5; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 4;
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Each data array gets one slot more than the row count; only the first Count
                // slots are filled.
                int len = _filteredRows.Count + 1;
                App.data1=new string[len];App.data2=new string[len];App.data3=new string[len];App.data4=new string[len];App.data5=new string[len];
                App.data6=new string[len];App.data7=new string[len];App.data8=new string[len];App.data9=new string[len];App.data10=new string[len];
                App.data11=new string[len];App.data12=new string[len];App.data13=new string[len];App.data14=new string[len];App.data15=new string[len];
                App.data16=new string[len];App.data17=new string[len];App.data18=new string[len];App.data19=new string[len];App.data20=new string[len];
                App.data21=new string[len];App.data22=new string[len];App.data23=new string[len];App.data24=new string[len];App.data25=new string[len];App.data26=new string[len];
                App.datasignature1=new string[len];App.datasignature2=new string[len];App.datasignature3=new string[len];App.datasignature4=new string[len];App.datasignature5=new string[len];
                App.datasignature6=new string[len];App.datasignature7=new string[len];App.datasignature8=new string[len];App.datasignature9=new string[len];App.datasignature10=new string[len];
                App.datasignature11=new string[len];App.datasignature12=new string[len];App.datasignature13=new string[len];App.datasignature14=new string[len];
                App.datalast1=new string[len];App.datalast2=new string[len];App.datalast3=new string[len];App.datalast4=new string[len];App.datalast5=new string[len];
                App.datalast6=new string[len];App.datalast7=new string[len];App.datalast8=new string[len];App.datalast9=new string[len];App.datalast10=new string[len];
                App.datalast11=new string[len];App.datalast12=new string[len];App.datalast13=new string[len];App.datalast14=new string[len];
                App.data_back_color=new System.Drawing.Color[len]; App.data_Fore_color=new System.Drawing.Color[len];

                // Only the first seven data arrays are filled, in the same order as the headers
                // above: code, name, stars, experience, qualification, skills preview and email.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    App.data1[i]=r.candidate_code; App.data2[i]=r.full_name; App.data3[i]=r.rating_stars;
                    App.data4[i]=r.exp_display; App.data5[i]=r.qual_display; App.data6[i]=r.skills_preview; App.data7[i]=r.email;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview reads the App fields set above, so they must be filled before this
                // window is created.
                var win = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var win = new Windows.TalentPoolHelpWindow(_language);
            // Setting the owner is attempted but any failure is ignored, so help still opens
            // without an owner.
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ShowDialog();
        }
        /// <summary>
        /// Only hides the page; its data, filters and paging are kept.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Tries three ways to close, in order: through the desktop host, by closing the
            // containing window, or by clearing the parent content.
            var w = Window.GetWindow(this);
            if (w is desktop dt) { dt.CloseCurrentPage(); return; }
            if (w != null) { w.Close(); return; }
            if (Parent is ContentControl c) c.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored so the status bar below still updates.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green for success and red for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Stores the mode so later windows such as the print preview open in the same theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                // Brushes are replaced in the page's resources, so elements that use them as
                // dynamic resources pick up the new theme.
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
                Resources["CardBackgroundBrush"]  = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"]          = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Builds a brush from a hex colour string.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            // Arabic also flips the whole page to right-to-left.
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text    = isAr ? "مجمع المواهب" : "Talent Pool";
            txtPageSubtitle.Text = isAr ? "المرشحون المميزون والمؤهلون للفرص المستقبلية" : "Top candidates qualified for future opportunities";
            lblKAll.Text         = isAr ? "مجمع المواهب" : "Pool";
            // Star labels are the same in both languages and match the rating_stars format for 5
            // and 4.
            lblK5Star.Text       = "★★★★★"; lblK4Star.Text = "★★★★☆";
            lblKCV.Text          = isAr ? "لديهم CV" : "With CV";
            lblKSenior.Text      = isAr ? "خبرة 5+" : "5+ yrs"; lblKFresh.Text = isAr ? "حديثون" : "Fresh";
            txtSearch.ToolTip    = isAr ? "بحث بالاسم أو الكود أو المهارات أو البريد" : "Search by name, code, skills or email";
            txtRemoveBtn.Text    = isAr ? "🚫 إزالة" : "🚫 Remove";
            // These headers are also the printed column titles in BtnPrint_Click, so renaming them
            // changes the report.
            colCode.Header   = isAr ? "الكود" : "Code";
            colName.Header   = isAr ? "اسم المرشح" : "Name";
            colRating.Header = isAr ? "التقييم" : "Rating";
            colExp.Header    = isAr ? "خبرة" : "Exp";
            colQual.Header   = isAr ? "المؤهل" : "Qual";
            colSkills.Header = isAr ? "المهارات" : "Skills";
            colSource.Header = isAr ? "المصدر" : "Source";
            colEmail.Header  = isAr ? "البريد" : "Email";
            colCV.Header     = "CV";
            txtEmpty.Text    = isAr ? "لا يوجد مرشحون في المجمع" : "No candidates in pool";
            txtStatus.Text   = isAr ? "جاهز" : "Ready";
        }
    }
}
