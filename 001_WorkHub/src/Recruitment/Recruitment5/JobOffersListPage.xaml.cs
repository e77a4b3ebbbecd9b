/*
 * Shows every job offer in a searchable, paged grid with per-status counters, and opens the editor
 * and print preview from it. LoadData reads all offers into _allRows once per load, and
 * ApplyFilters narrows them into _filteredRows. ApplyPagination then shows one page of the
 * filtered rows in the grid. Search, zone, status and page-size changes re-run only the filter or
 * pagination steps; closing the editor window or pressing refresh reloads from the database.
 * Printing copies the filtered rows, not just the visible page, into the static report fields on
 * App before opening the preview.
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
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment5
{
    public partial class JobOffersListPage : UserControl, IThemeable
    {
        /// <summary>
        /// Zero selects the Arabic texts and right-to-left layout throughout the page; any other
        /// value selects English. It is read once in the constructor, so a language change needs a
        /// new page instance.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Holds every offer from the last successful query. _filteredRows is the subset that
        /// passes the current filters, and both the grid page and the printout are cut from it.
        /// </summary>
        private List<OfferListRow> _allRows = new();
        private List<OfferListRow> _filteredRows = new();

        /// <summary>
        /// An empty string or "All" means no zone is active. Otherwise it holds the Tag of the last
        /// clicked zone border.
        /// </summary>
        private string _zoneFilter = "";
        /// <summary>
        /// Rows per grid page; 50 is also the fallback when the page-size combo text is not a
        /// number.
        /// </summary>
        private int _pageSize = 50;
        /// <summary>
        /// One-based page index, clamped into 1.._totalPages by ApplyPagination.
        /// </summary>
        private int _currentPage = 1;
        private int _totalPages = 1;

        public JobOffersListPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, so language, theme, filters and
            // data are never set up.
            if (!Services.PermissionGate.RequireAccess(this, "recruitment", true)) return;
            // Button permissions are applied on Loaded, after the visual tree is complete.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "recruitment");
            // _language must be set before LoadStatusFilter and LoadData, because both read it to
            // pick display texts.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The status options must exist before LoadData, because ApplyFilters reads the
            // combo's selected value.
            LoadStatusFilter();
            LoadData();
        }

        // ================================================================
        // FILTER SETUP
        // ================================================================
        private void LoadStatusFilter()
        {
            // The options bind through Code and Name, so SelectedValue yields the raw status code
            // that ApplyFilters compares against.
            bool ar = _language == 0;
            cmbStatusFilter.DisplayMemberPath = "Name";
            cmbStatusFilter.SelectedValuePath = "Code";
            cmbStatusFilter.ItemsSource = new[]
            {
                new LookupOption { Code = "",           Name = ar ? "— كل الحالات —" : "— All —"    },
                new LookupOption { Code = "Draft",      Name = ar ? "مسودة"          : "Draft"      },
                new LookupOption { Code = "Sent",       Name = ar ? "مرسلة"          : "Sent"       },
                new LookupOption { Code = "Accepted",   Name = ar ? "مقبول"          : "Accepted"   },
                new LookupOption { Code = "Declined",   Name = ar ? "مرفوض"          : "Declined"   },
                new LookupOption { Code = "Negotiating",Name = ar ? "تفاوض"          : "Negotiating"},
                new LookupOption { Code = "Expired",    Name = ar ? "منتهي"          : "Expired"    },
                new LookupOption { Code = "Withdrawn",  Name = ar ? "سُحب"           : "Withdrawn"  },
            };
            cmbStatusFilter.SelectedIndex = 0;
        }

        // ================================================================
        // DATA
        // ================================================================
        private void LoadData()
        {
            try
            {
                // The name column prefers the full name in the page's language and falls back to
                // the other language when it is null.
                string nameCol = _language == 0
                    ? "ISNULL(c.full_name_ar, c.full_name_en)"
                    : "ISNULL(c.full_name_en, c.full_name_ar)";

                // A LEFT JOIN keeps offers whose candidate_id has no matching candidate; their
                // name comes back null and ends up as an empty string. Results come newest offer
                // first, and that order is kept through filtering and paging.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT o.offer_code,
                           {nameCol}                  AS cand_name,
                           o.job_title,
                           o.offer_date,
                           ISNULL(o.total_package, 0)  AS total_package,
                           o.currency,
                           o.status,
                           o.expiry_date,
                           o.start_date
                    FROM   job_offers o
                    LEFT   JOIN candidates c
                           ON  o.candidate_id          = c.candidate_code
                           
                   
                    ORDER  BY o.offer_date DESC");

                // The list is replaced before the loop. If a row throws, the catch shows the
                // message while _allRows holds only the rows read so far, and the counters and
                // grid keep their earlier values.
                _allRows = new List<OfferListRow>();
                foreach (DataRow r in dt.Rows)
                {
                    string st = r["status"]?.ToString() ?? "";
                    var (bg, fg, disp) = GetStatusStyle(st);
                    // ISNULL in the query turns a missing package into 0, so this conversion does
                    // not see DBNull.
                    double pkg  = Convert.ToDouble(r["total_package"]);
                    string cur  = r["currency"]?.ToString() ?? "QAR";

                    // Every value is stored as display-ready text. Dates become yyyy-MM-dd, or
                    // empty when null. A package of 12500 with currency "QAR" shows as "12,500
                    // QAR" under a culture that groups with commas, and zero or less shows "—".
                    _allRows.Add(new OfferListRow
                    {
                        offer_code     = r["offer_code"]?.ToString()  ?? "",
                        candidate_name = r["cand_name"]?.ToString()   ?? "",
                        job_title      = r["job_title"]?.ToString()   ?? "",
                        offer_date     = r["offer_date"] != DBNull.Value
                                            ? Convert.ToDateTime(r["offer_date"]).ToString("yyyy-MM-dd") : "",
                        salary_display = pkg > 0 ? $"{pkg:N0} {cur}" : "—",
                        status         = st,
                        status_display = disp,
                        status_bg      = bg,
                        status_fg      = fg,
                        expiry_date    = r["expiry_date"] != DBNull.Value
                                            ? Convert.ToDateTime(r["expiry_date"]).ToString("yyyy-MM-dd") : "",
                        start_date     = r["start_date"] != DBNull.Value
                                            ? Convert.ToDateTime(r["start_date"]).ToString("yyyy-MM-dd") : ""
                    });
                }

                UpdateKPIs();
                ApplyFilters();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Maps a status code to its badge background, foreground and localized label. A code not
        /// listed keeps its raw text with the same neutral brushes as Expired, and new brushes are
        /// created for every row.
        /// </summary>
        private (SolidColorBrush bg, SolidColorBrush fg, string disp) GetStatusStyle(string st)
        {
            bool ar = _language == 0;
            return st switch
            {
                "Draft"       => (ToBrush("#E0E7FF"), ToBrush("#3730A3"), ar ? "مسودة"    : "Draft"),
                "Sent"        => (ToBrush("#DBEAFE"), ToBrush("#1E40AF"), ar ? "مرسلة"    : "Sent"),
                "Accepted"    => (ToBrush("#DCFCE7"), ToBrush("#166534"), ar ? "مقبول"    : "Accepted"),
                "Declined"    => (ToBrush("#FEE2E2"), ToBrush("#991B1B"), ar ? "مرفوض"    : "Declined"),
                "Negotiating" => (ToBrush("#FEF3C7"), ToBrush("#92400E"), ar ? "تفاوض"    : "Negotiating"),
                "Expired"     => (ToBrush("#F1F5F9"), ToBrush("#475569"), ar ? "منتهي"    : "Expired"),
                "Withdrawn"   => (ToBrush("#F3E8FF"), ToBrush("#581C87"), ar ? "سُحب"    : "Withdrawn"),
                _             => (ToBrush("#F1F5F9"), ToBrush("#475569"), st)
            };
        }

        /// <summary>
        /// Counters always count the full _allRows, so they ignore search and filters. Expired and
        /// Withdrawn offers have no counter of their own but are included in the total.
        /// </summary>
        private void UpdateKPIs()
        {
            txtKAll.Text       = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtKDraft.Text     = _allRows.Count(r => r.status == "Draft").ToString();
            txtKSent.Text      = _allRows.Count(r => r.status == "Sent").ToString();
            txtKAccepted.Text  = _allRows.Count(r => r.status == "Accepted").ToString();
            txtKDeclined.Text  = _allRows.Count(r => r.status == "Declined").ToString();
            txtKNego.Text      = _allRows.Count(r => r.status == "Negotiating").ToString();
        }

        // ================================================================
        // FILTERING + PAGINATION
        // ================================================================
        private void ApplyFilters()
        {
            // The search text is trimmed and lower-cased once here; each row's fields are
            // lower-cased per comparison, which makes matching case-insensitive.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            string stF    = cmbStatusFilter?.SelectedValue as string ?? "";

            // A row must pass all three tests: zone, search text and status combo. Zone "Sent"
            // with the combo on "Accepted" therefore leaves no rows.
            _filteredRows = _allRows.Where(r =>
            {
                // Only the five zone tags listed below narrow the rows; any other non-empty tag
                // lets every row through this test.
                if (!string.IsNullOrEmpty(_zoneFilter) && _zoneFilter != "All")
                {
                    if (_zoneFilter == "Declined"   && r.status != "Declined")   return false;
                    if (_zoneFilter == "Accepted"   && r.status != "Accepted")   return false;
                    if (_zoneFilter == "Sent"       && r.status != "Sent")       return false;
                    if (_zoneFilter == "Draft"      && r.status != "Draft")      return false;
                    if (_zoneFilter == "Negotiating"&& r.status != "Negotiating")return false;
                }
                // Search is a substring match on candidate name, offer code or job title. For
                // example, "dev" matches the title "Developer".
                if (!string.IsNullOrEmpty(search) &&
                    !r.candidate_name.ToLower().Contains(search) &&
                    !r.offer_code.ToLower().Contains(search) &&
                    !r.job_title.ToLower().Contains(search)) return false;
                if (!string.IsNullOrEmpty(stF) && r.status != stF) return false;
                return true;
            }).ToList();

            ApplyPagination();
        }

        private void ApplyPagination()
        {
            // The ceiling rounds a partial last page up. For example, 120 rows at 50 per page give
            // 3 pages, and page 3 shows rows 100–119. With no rows Math.Max keeps one page, so the
            // clamp below never leaves page 0.
            _totalPages  = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            if (_currentPage < 1)           _currentPage = 1;

            // Skip/Take copy the current slice into a new list, so the grid never holds
            // _filteredRows itself.
            dgOffers.ItemsSource = _filteredRows
                .Skip((_currentPage - 1) * _pageSize)
                .Take(_pageSize)
                .ToList();

            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            // The empty message depends on the whole filtered set, not the current page.
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1;           ApplyPagination(); }
        /// <summary>
        /// Prev and Next stop at the first and last pages. They still call ApplyPagination, which
        /// refreshes the grid even when the page does not change.
        /// </summary>
        private void BtnPrev_Click(object s, RoutedEventArgs e)  { if (_currentPage > 1) _currentPage--; ApplyPagination(); }
        private void BtnNext_Click(object s, RoutedEventArgs e)  { if (_currentPage < _totalPages) _currentPage++; ApplyPagination(); }
        private void BtnLast_Click(object s, RoutedEventArgs e)  { _currentPage = _totalPages; ApplyPagination(); }

        private void PageSize_Changed(object s, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the page is loaded, such as those while the XAML
            // applies its initial selection, are ignored. The default of 50 stands until then.
            if (!IsLoaded) return;
            // The page size is parsed from the selected ComboBoxItem's content text; anything
            // non-numeric falls back to 50.
            _pageSize    = int.TryParse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString(), out int ps) ? ps : 50;
            _currentPage = 1;
            ApplyPagination();
        }

        // ================================================================
        // EVENT HANDLERS
        // ================================================================
        private void TxtSearch_Changed(object s, TextChangedEventArgs e)  { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Filter changes before load are ignored; the constructor's LoadData performs the first
        /// filtering pass itself.
        /// </summary>
        private void Filter_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) { _currentPage = 1; ApplyFilters(); } }

        /// <summary>
        /// Resets the search box, status combo and zone together, then filters once. Setting the
        /// text and selection can raise their own change handlers first, and this final call runs
        /// with all three cleared.
        /// </summary>
        private void BtnClear_Click(object s, RoutedEventArgs e)
        {
            txtSearch.Text             = "";
            cmbStatusFilter.SelectedIndex = 0;
            _zoneFilter   = "";
            _currentPage  = 1;
            ApplyFilters();
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void Zone_Click(object s, MouseButtonEventArgs e)
        {
            // Zone borders carry their status code in Tag. Clicking the active zone again sets the
            // filter back to empty, which toggles it off.
            if (s is Border b && b.Tag is string t)
            {
                _zoneFilter  = _zoneFilter == t ? "" : t;
                _currentPage = 1;
                ApplyFilters();
            }
        }

        /// <summary>
        /// An empty code tells OpenOfferPage to open the editor for a new offer.
        /// </summary>
        private void BtnAdd_Click(object s, RoutedEventArgs e) => OpenOfferPage("");

        private void DgOffers_DoubleClick(object s, MouseButtonEventArgs e)
        {
            if (dgOffers.SelectedItem is OfferListRow row)
                OpenOfferPage(row.offer_code);
        }

        /// <summary>
        /// Opens the offer editor in a borderless, transparent, fixed-size modal window. The title
        /// chooses new or edit wording from whether a code was given.
        /// </summary>
        private void OpenOfferPage(string code)
        {
            try
            {
                bool ar = _language == 0;
                bool isNew = string.IsNullOrEmpty(code);

                var page = new JobOfferPage(code);
                var win  = new Window
                {
                    Title  = isNew ? (ar ? "عرض وظيفي جديد" : "New Job Offer")
                                   : (ar ? "تعديل العرض الوظيفي" : "Edit Job Offer"),
                    Content = page,
                    Width   = 1100, Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle           = WindowStyle.None,
                    AllowsTransparency    = true,
                    Background            = Brushes.Transparent,
                    ResizeMode            = ResizeMode.NoResize
                };
                // The hosting window is handed to the editor page through its Tag.
                page.Tag = win;
                // Every close, saved or not, reloads all offers, so counters and the grid pick up
                // any change made in the editor. ShowDialog blocks until then.
                win.Closed += (s, ev) => LoadData();
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing with no filtered rows only reports the message and opens no preview.
                if (_filteredRows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // The preview reads its layout and data from static fields on App, so every one
                // used here is reset before filling. Otherwise values from an earlier report would
                // carry over.
                App.doc_orin               = "1";
                App.rep_hed1               = txtPageTitle.Text;
                App.rep_sub_hed1 = App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";

                for (int c = 1; c <= 9;  c++) App.rep_cols_w[c] = 0;
                for (int c = 0; c <= 20; c++) { App.ssrep_cols_w[c] = 0; App.ssrep_cols_h[c] = -30; App.srep_cols[c] = ""; }
                for (int c = 0; c <= 2;  c++) { App.rep_cols_l[c] = 0; App.rep_cols_wl[c] = 0; App.rep_cols_l2[c] = 0; App.rep_cols_wl2[c] = 0; }
                for (int c = 1; c <= 6;  c++) App.rep_cols_h[c] = 0;

                // Report headers come from the grid's column headers, which ApplyLanguage has
                // already localized. Only the first six columns are printed; expiry and start
                // dates are left out.
                App.rep_cols[1] = colCode.Header?.ToString()      ?? "";
                App.rep_cols[2] = colCandidate.Header?.ToString() ?? "";
                App.rep_cols[3] = colJob.Header?.ToString()       ?? "";
                App.rep_cols[4] = colDate.Header?.ToString()      ?? "";
                App.rep_cols[5] = colSalary.Header?.ToString()    ?? "";
                App.rep_cols[6] = colStatus.Header?.ToString()    ?? "";

                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 7;
                App.rep_cols_w[3] = 3.5; App.rep_cols_w[4] = 2.5;
                App.rep_cols_w[5] = 2.5; App.rep_cols_w[6] = 2.5;
                // Columns 7 to 26 get zero width, so only the six filled columns take up space.
                for (int c = 7; c <= 26; c++) { App.rep_cols_h[c] = -10; App.rep_cols_w[c] = 0; }

                // Arrays get one slot more than the row count. The loop below fills only the first
                // Count slots and leaves the last one null.
                int rows = _filteredRows.Count + 1;
                App.data1  = new string[rows]; App.data2  = new string[rows]; App.data3  = new string[rows];
                App.data4  = new string[rows]; App.data5  = new string[rows]; App.data6  = new string[rows];
                App.data7  = new string[rows]; App.data8  = new string[rows]; App.data9  = new string[rows];
                App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows];
                App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows];
                App.data19 = new string[rows]; App.data20 = new string[rows]; App.data21 = new string[rows];
                App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows];
                App.datasignature3 = new string[rows]; App.datasignature4 = new string[rows];
                App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows];
                App.datasignature9 = new string[rows]; App.datasignature10 = new string[rows];
                App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows];
                App.datalast3 = new string[rows]; App.datalast4 = new string[rows];
                App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows];
                App.datalast9 = new string[rows]; App.datalast10 = new string[rows];
                App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows];
                App.data_Fore_color = new System.Drawing.Color[rows];

                // Rows are copied in filtered order, across all pages, as the same display strings
                // the grid shows, including the localized status label.
                for (int r = 0; r < _filteredRows.Count; r++)
                {
                    var row = _filteredRows[r];
                    App.data1[r] = row.offer_code;
                    App.data2[r] = row.candidate_name;
                    App.data3[r] = row.job_title;
                    App.data4[r] = row.offer_date;
                    App.data5[r] = row.salary_display;
                    App.data6[r] = row.status_display;
                }

                App.ReportName = txtPageTitle.Text;
                // The preview is themed to match the page before it opens modally.
                var win = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var hw = new JobOfferHelpWindow(_language);
            // Setting the owner is best-effort; any failure is swallowed so the help window still
            // opens, just without an owner.
            try { hw.Owner = Window.GetWindow(this); } catch { }
            hw.ShowDialog();
        }

        /// <summary>
        /// Collapses the page itself rather than minimizing a window.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e)
            => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Closing tries three hosts in order. Inside a desktop window it asks that window to close
        /// the current page. Inside any other window it closes that window. With no window, it
        /// clears the content of a parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            var parentWindow = Window.GetWindow(this);
            if (parentWindow is desktop d)         d.CloseCurrentPage();
            else if (parentWindow != null)          parentWindow.Close();
            else if (Parent is ContentControl cc)   cc.Content = null;
        }

        // ================================================================
        // UTILITY
        // ================================================================
        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is swallowed so the status bar text and indicator below still
            // update. The indicator turns green for success and red otherwise.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text       = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ================================================================
        // THEME
        // ================================================================
        public void ApplyTheme(bool isDarkMode)
        {
            // The chosen mode is stored so the print preview opened later gets the same theme. The
            // page's resource brushes are replaced under their keys, so elements that look these
            // keys up dynamically repaint.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background                    = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"]       = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"]       = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"]      = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"]      = ToBrush("#E2E8F0");
                Resources["BorderBrush"]               = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background                    = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"]       = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"]       = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"]      = ToBrush("#64748B");
                Resources["ValueForegroundBrush"]      = ToBrush("#1E293B");
                Resources["BorderBrush"]               = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Parses a hex color string into a new brush on each call.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ================================================================
        // LANGUAGE
        // ================================================================
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic also switches the page to right-to-left layout.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text    = ar ? "العروض الوظيفية"       : "Job Offers";
            txtPageSubtitle.Text = ar ? "إدارة العروض الوظيفية للمرشحين" : "Manage job offers for candidates";
            txtAddBtn.Text       = ar ? "عرض" : "Offer";

            lblKAll.Text      = ar ? "الإجمالي"   : "Total";
            lblKDraft.Text    = ar ? "مسودة"       : "Draft";
            lblKSent.Text     = ar ? "مرسلة"       : "Sent";
            lblKAccepted.Text = ar ? "مقبول"        : "Accepted";
            lblKDeclined.Text = ar ? "مرفوض"        : "Declined";
            lblKNego.Text     = ar ? "تفاوض"        : "Negotiating";

            txtSearch.ToolTip = ar ? "بحث بالاسم أو الكود أو المسمى" : "Search by name, code or title";

            // These headers are also copied into the printed report by BtnPrint, so they must be
            // set before printing; the constructor runs this first.
            colCode.Header      = ar ? "الكود"      : "Code";
            colCandidate.Header = ar ? "المرشح"     : "Candidate";
            colJob.Header       = ar ? "المسمى"     : "Job Title";
            colDate.Header      = ar ? "تاريخ العرض": "Offer Date";
            colSalary.Header    = ar ? "الراتب"     : "Salary";
            colStatus.Header    = ar ? "الحالة"     : "Status";
            colExpiry.Header    = ar ? "انتهاء"     : "Expiry";
            colStart.Header     = ar ? "بدء"        : "Start";

            txtEmpty.Text   = ar ? "لا توجد عروض" : "No offers";
            txtStatus.Text  = ar ? "جاهز"         : "Ready";
        }
    }
}
