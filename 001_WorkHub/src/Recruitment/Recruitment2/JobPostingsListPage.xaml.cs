/*
 * Shows the company's job postings as a filterable, paged grid and lets the user add, edit,
 * delete, close and reopen them. The same control runs in two modes chosen at construction: the
 * normal list shows postings that are not Closed or Cancelled, and archive mode shows only those
 * two statuses and relabels the summary cards. LoadData reads every matching posting into
 * _allRows, and UpdateKPIs computes the card counts from it. ApplyFilters narrows that list into
 * _filteredRows by status, search text, category and employment type, and ApplyPagination then
 * shows one page of it. Every action that changes the database ends by calling LoadData, which
 * refreshes the cards, filters and page together.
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
using Work_Hub.Helpers;
using Work_Hub.Services;

namespace Work_Hub.Recruitment.Recruitment2
{
    public partial class JobPostingsListPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Captured once from App.Language: 0 selects Arabic texts, the aname lookup columns and
        /// right-to-left flow, and any other value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when no connection string is set or when SyncService construction throws, so
        /// every tracking call below is guarded or null-conditional.
        /// </summary>
        private readonly SyncService? _syncService;
        /// <summary>
        /// Fixed for the lifetime of the page; it decides the SQL filter and sort, the card
        /// meanings, the status-zone mapping and which of the Archive and Reopen buttons is shown.
        /// </summary>
        private readonly bool _archiveMode;

        /// <summary>
        /// Parameterless form opens the normal, non-archived list.
        /// </summary>
        public JobPostingsListPage() : this(false) { }

        public JobPostingsListPage(bool archiveMode)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _archiveMode = archiveMode;
            // When access is refused the constructor stops here, so no combos, data or button
            // visibility are set up.
            if (!Services.PermissionGate.RequireAccess(this, "recruitment", true)) return;
            // Permissions are applied to buttons on Loaded because the visual tree is only
            // complete at that point.
            Loaded += (s, e) => { Services.PermissionGate.ApplyToButtons(this, "recruitment"); };

            // Failures are swallowed so the list still works without change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }

            // Language comes before data loading so column headers and labels are set first. The
            // combos are also filled before LoadData, so the ApplyFilters call it makes reads
            // their initial "all" entries.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadCombos();
            LoadData();

            // إعدادات الوضع المؤرشف
            if (_archiveMode)
            {
                // تغيير الأيقونة والألوان لتدل على أرشيف
                icon_bak.Background = ToBrush("#64748B");
                page_icons.Text = "🗄️";
                // Only one of Archive and Reopen is visible at a time: archive mode offers Reopen,
                // and the normal list offers Archive.
                btnArchive.Visibility = Visibility.Collapsed;
                btnReopen.Visibility = Visibility.Visible;
            }
            else
            {
                btnArchive.Visibility = Visibility.Visible;
                btnReopen.Visibility = Visibility.Collapsed;
            }
        }

        #region Data

        /// <summary>
        /// Every posting returned by the last successful LoadData for the current mode; card counts
        /// are always computed from this list, not from the filtered one.
        /// </summary>
        private List<PostingRow> _allRows = new();
        /// <summary>
        /// Subset of _allRows that passes the current filters; pagination and printing both read
        /// from it.
        /// </summary>
        private List<PostingRow> _filteredRows = new();
        /// <summary>
        /// Holds a raw status value; empty or "All" means no status filter. Zone_Click toggles it.
        /// </summary>
        private string _statusFilter = "";

        /// <summary>
        /// Fills the category and employment-type filter combos, each headed by an "all" entry in
        /// the current language.
        /// </summary>
        private void LoadCombos()
        {
            int cid = App.CompanyId;
            string nameCol = _language == 0 ? "aname" : "ename";
            bool ar = _language == 0;

            LoadLookupFilter(cmbCategory, "job_categories", nameCol, cid,
                ar ? "— كل التصنيفات —" : "— All Categories —");
            LoadLookupFilter(cmbEmpType, "employment_types", nameCol, cid,
                ar ? "— كل الأنواع —" : "— All Types —");
        }

        /// <summary>
        /// Builds the option list with a leading entry whose Code is empty, which ApplyFilters
        /// treats as "no filter". Rows are limited to is_active=1 and sorted by the language's name
        /// column.
        /// </summary>
        private void LoadLookupFilter(ComboBox cmb, string table, string nameCol, int cid, string defaultText)
        {
            try
            {
                // The "all" entry is added before the query so it stays at index 0 ahead of the
                // sorted rows.
                var items = new List<LookupOption> { new LookupOption { Code = "", Name = defaultText } };
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, {nameCol} as lname FROM {table}
                    WHERE is_active=1   ORDER BY {nameCol}");
                foreach (DataRow r in dt.Rows)
                    items.Add(new LookupOption
                    {
                        Code = r["code"]?.ToString() ?? "",
                        Name = r["lname"]?.ToString() ?? ""
                    });
                cmb.DisplayMemberPath = "Name";
                cmb.SelectedValuePath = "Code";
                cmb.ItemsSource = items;
                // Index 0 is the empty-code "all" option, so the grid starts unfiltered on this
                // field.
                cmb.SelectedIndex = 0;
            }
            catch
            {
                // On any query failure the combo gets a single placeholder with an empty code, so
                // filtering on this field stays off instead of failing.
                cmb.ItemsSource = new[] { new LookupOption { Code = "", Name = "—" } };
                cmb.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Reloads all postings for the current mode and recomputes cards, filters and the current
        /// page. If the query throws, the previous rows and grid stay as they were and only the
        /// status bar shows the error.
        /// </summary>
        private void LoadData()
        {
            try
            {
                int cid = App.CompanyId;
                string nameCol = _language == 0 ? "aname" : "ename";
                // Prefers the title in the UI language and falls back to the other when it is
                // null.
                string titleCol = _language == 0 ? "ISNULL(p.job_title_ar, p.job_title)" : "ISNULL(p.job_title, p.job_title_ar)";

                // Lookup names come from LEFT JOINs, so a posting with a missing category,
                // department or type still appears, with an empty name. Archive mode sorts by most
                // recent closing date. The normal mode sorts Open first, then Draft, then OnHold,
                // then anything else, with newest posting date first inside each group.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT p.posting_code, {titleCol} as job_title,
                           p.job_category_id, ISNULL(cat.{nameCol},'') as cat_name,
                           p.dept_id, ISNULL(d.{nameCol},'') as dept_name,
                           p.employment_type_id, ISNULL(et.{nameCol},'') as emp_type_name,
                           p.vacancies, ISNULL(p.total_applications,0) as total_apps,
                           p.salary_from, p.salary_to, p.show_salary,
                           p.posting_date, p.closing_date, p.status
                    FROM job_postings p
                    LEFT JOIN job_categories cat ON p.job_category_id=cat.code  
                    LEFT JOIN departments d ON p.dept_id=d.code  
                    LEFT JOIN employment_types et ON p.employment_type_id=et.code  
                    WHERE 1=1   -- ✅ كان الشرط بيبدأ بـ AND من غير WHERE ⇒ خطأ صياغة والقائمة ما بتتحملش أبداً
                      {(_archiveMode ? "AND p.status IN ('Closed','Cancelled')" : "AND p.status NOT IN ('Closed','Cancelled')")}
                    ORDER BY
                        {(_archiveMode ? "p.closing_date DESC, p.posting_date DESC" : "CASE p.status WHEN 'Open' THEN 1 WHEN 'Draft' THEN 2 WHEN 'OnHold' THEN 3 ELSE 4 END, p.posting_date DESC")}");

                // A new list is built instead of clearing the old one, so _filteredRows never
                // shares the collection that is being refilled.
                _allRows = new List<PostingRow>();
                foreach (DataRow r in dt.Rows)
                {
                    string status = r["status"]?.ToString() ?? "Draft";
                    // Colours and localized text are resolved once per row here, so the grid only
                    // binds to ready-made values.
                    var (statusBg, statusFg, statusText) = GetStatusStyle(status);

                    string salaryDisplay = "—";
                    // A database null salary is treated as 0, which means "not set" in the display
                    // rules that follow.
                    decimal salFrom = r["salary_from"] != DBNull.Value ? Convert.ToDecimal(r["salary_from"]) : 0;
                    decimal salTo = r["salary_to"] != DBNull.Value ? Convert.ToDecimal(r["salary_to"]) : 0;
                    // For example, 5000 and 8000 give "5,000 - 8,000", 5000 and 0 give "5,000+", 0
                    // and 8000 give "≤ 8,000", and both 0 give "—". The grouping separator follows
                    // the current culture.
                    if (salFrom > 0 && salTo > 0) salaryDisplay = $"{salFrom:N0} - {salTo:N0}";
                    else if (salFrom > 0) salaryDisplay = $"{salFrom:N0}+";
                    else if (salTo > 0) salaryDisplay = $"≤ {salTo:N0}";

                    // Only month and day are shown, so the year is not visible in the list.
                    string postDate = r["posting_date"] != DBNull.Value
                        ? Convert.ToDateTime(r["posting_date"]).ToString("MM/dd") : "—";
                    string closeDate = r["closing_date"] != DBNull.Value
                        ? Convert.ToDateTime(r["closing_date"]).ToString("MM/dd") : "—";
                    // A missing date on either side shows as "—", e.g. "03/01 → —".
                    string dateRange = postDate + " → " + closeDate;

                    // Both the display names and the raw codes are kept: names are searched and
                    // shown, while codes are compared against the combo selections.
                    _allRows.Add(new PostingRow
                    {
                        posting_code = r["posting_code"]?.ToString() ?? "",
                        job_title = r["job_title"]?.ToString() ?? "",
                        category_name = r["cat_name"]?.ToString() ?? "",
                        category_code = r["job_category_id"]?.ToString() ?? "",
                        dept_name = r["dept_name"]?.ToString() ?? "",
                        dept_code = r["dept_id"]?.ToString() ?? "",
                        emp_type_name = r["emp_type_name"]?.ToString() ?? "",
                        emp_type_code = r["employment_type_id"]?.ToString() ?? "",
                        vacancies = r["vacancies"] != DBNull.Value ? Convert.ToInt32(r["vacancies"]) : 1,
                        total_applications = r["total_apps"] != DBNull.Value ? Convert.ToInt32(r["total_apps"]) : 0,
                        salary_display = salaryDisplay,
                        date_range = dateRange,
                        status = status,
                        status_display = statusText,
                        status_bg = statusBg,
                        status_fg = statusFg
                    });
                }

                // Cards are updated before filtering because they describe all loaded rows,
                // whatever filter is active.
                UpdateKPIs();
                ApplyFilters();
                // Reports the loaded row count; a nonzero count does not mean the current filters
                // leave any rows visible.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} إعلان {(_archiveMode ? "مؤرشف" : "")}" : $"Loaded {_allRows.Count} {(_archiveMode ? "archived " : "")}postings", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Maps a status to background brush, foreground brush and localized label. An unrecognized
        /// status gets neutral brushes and its own raw text as the label.
        /// </summary>
        private (SolidColorBrush bg, SolidColorBrush fg, string text) GetStatusStyle(string st)
        {
            bool ar = _language == 0;
            return st switch
            {
                "Draft" => (ToBrush("#FEF3C7"), ToBrush("#92400E"), ar ? "مسودة" : "Draft"),
                "Open" => (ToBrush("#DCFCE7"), ToBrush("#166534"), ar ? "مفتوح" : "Open"),
                "Closed" => (ToBrush("#E0E7FF"), ToBrush("#3730A3"), ar ? "مغلق" : "Closed"),
                "OnHold" => (ToBrush("#F3E8FF"), ToBrush("#581C87"), ar ? "معلّق" : "On Hold"),
                "Cancelled" => (ToBrush("#FEE2E2"), ToBrush("#991B1B"), ar ? "ملغي" : "Cancelled"),
                _ => (ToBrush("#F1F5F9"), ToBrush("#475569"), st),
            };
        }

        /// <summary>
        /// The same four cards change meaning by mode. In archive mode they show Closed count,
        /// Cancelled count, total vacancies and postings with at least one application, matching
        /// the labels set in ApplyLanguage.
        /// </summary>
        private void UpdateKPIs()
        {
            txtKAll.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            // Sums the applications on every loaded posting, not only those on the current page or
            // filter.
            txtKApplicants.Text = _allRows.Sum(r => r.total_applications).ToString();

            if (_archiveMode)
            {
                // بطاقات مختلفة في الأرشيف: مغلق، ملغي، شواغر، طلبات
                txtKDraft.Text = _allRows.Count(r => r.status == "Closed").ToString();
                txtKOpen.Text = _allRows.Count(r => r.status == "Cancelled").ToString();
                // This card shows a sum of vacancies, not a count of postings; a null vacancies
                // value was read as 1 in LoadData.
                txtKHold.Text = _allRows.Sum(r => r.vacancies).ToString();
                txtKClosed.Text = _allRows.Count(r => r.total_applications > 0).ToString();
            }
            else
            {
                txtKDraft.Text = _allRows.Count(r => r.status == "Draft").ToString();
                txtKOpen.Text = _allRows.Count(r => r.status == "Open").ToString();
                txtKHold.Text = _allRows.Count(r => r.status == "OnHold").ToString();
                txtKClosed.Text = _allRows.Count(r => r.status == "Closed").ToString();
            }
        }

        /// <summary>
        /// Paging state. _currentPage is 1-based and ApplyPagination keeps it inside
        /// 1.._totalPages.
        /// </summary>
        private int _pageSize = 25;
        private int _currentPage = 1;
        private int _totalPages = 1;

        /// <summary>
        /// All conditions must hold together. The search is a case-insensitive substring match on
        /// title, code or department name, and each combo filters only when its selected code is
        /// not empty.
        /// </summary>
        private void ApplyFilters()
        {
            // Lower-cased once here so each row only needs its own ToLower before Contains.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            var catF = cmbCategory.SelectedValue as string ?? "";
            var etF = cmbEmpType.SelectedValue as string ?? "";

            _filteredRows = _allRows.Where(r =>
            {
                if (!string.IsNullOrEmpty(_statusFilter) && _statusFilter != "All" && r.status != _statusFilter) return false;
                if (!string.IsNullOrEmpty(search) && !r.job_title.ToLower().Contains(search)
                    && !r.posting_code.ToLower().Contains(search)
                    && !r.dept_name.ToLower().Contains(search)) return false;
                if (!string.IsNullOrEmpty(catF) && r.category_code != catF) return false;
                if (!string.IsNullOrEmpty(etF) && r.emp_type_code != etF) return false;
                return true;
            }).ToList();

            // Callers that change filters reset _currentPage to 1 first, and ApplyPagination still
            // clamps it in case the result has fewer pages.
            ApplyPagination();
        }

        /// <summary>
        /// Works out the page count and shows one slice of _filteredRows. For example, 60 rows at
        /// 25 per page give Ceiling(2.4) = 3 pages, and page 3 skips 50 rows and shows the last 10.
        /// Zero rows still give 1 page and make the empty-state text visible.
        /// </summary>
        private void ApplyPagination()
        {
            // Math.Max keeps at least one page, so "1 / 1" shows for an empty result instead of "1
            // / 0".
            _totalPages = Math.Max(1, (int)Math.Ceiling(_filteredRows.Count / (double)_pageSize));
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            if (_currentPage < 1) _currentPage = 1;

            var page = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            dgPostings.ItemsSource = page;
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Prev and Next only move inside the valid range, and all four buttons redraw through
        /// ApplyPagination.
        /// </summary>
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyPagination(); }
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) _currentPage--; ApplyPagination(); }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) _currentPage++; ApplyPagination(); }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyPagination(); }
        private void PageSize_Changed(object s, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while the XAML is still initializing, before the grid and
            // data are ready, so changes before Loaded are ignored.
            if (!IsLoaded) return;
            // Reads the number from the chosen ComboBoxItem's content and falls back to 25 when it
            // cannot be parsed.
            _pageSize = int.TryParse((cmbPageSize.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content?.ToString(), out var n) ? n : 25;
            _currentPage = 1; ApplyPagination();
        }

        #endregion

        #region Actions

        /// <summary>
        /// An empty code opens the editor for a new posting.
        /// </summary>
        private void BtnAdd_Click(object sender, RoutedEventArgs e) => OpenCreatePage("");

        private void DgPostings_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click opens the selected posting for editing by its code and does nothing
            // when no row is selected.
            if (dgPostings.SelectedItem is PostingRow row) OpenCreatePage(row.posting_code);
        }

        /// <summary>
        /// Hosts the editor page in a borderless, transparent, fixed-size modal window. The window
        /// is handed to the page through Tag.
        /// </summary>
        private void OpenCreatePage(string code)
        {
            try
            {
                var page = new CreateJobPostingPage(code);
                var win = new Window
                {
                    Title = _language == 0 ? "إنشاء إعلان وظيفي" : "Create Job Posting",
                    Content = page,
                    Width = 1100,
                    Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };
                page.Tag = win;
                // The list reloads whenever the editor window closes, whether or not anything was
                // saved.
                win.Closed += (s, ev) => LoadData();
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Deletes the selected posting after a Yes confirmation, records the delete for sync when
        /// tracking is available, and reloads the list.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dgPostings.SelectedItem is not PostingRow row) return;
            var result = MessageBox.Show(
                _language == 0 ? $"حذف إعلان «{row.job_title}»؟" : $"Delete posting «{row.job_title}»?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result != MessageBoxResult.Yes) return;
            try
            {
                // Single quotes are doubled so the code stays inside the N'...' literal of the
                // statement.
                string code = row.posting_code.Replace("'", "''");
                DatabaseHelper.ExecuteNonQuery($@"DELETE FROM job_postings WHERE posting_code=N'{code}'  ");
                _syncService?.TrackDelete("job_postings", 0, new { posting_code = row.posting_code });
                LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Closes an open posting: after the permission check and confirmation, it sets status to
        /// Closed and the closing date to now, then reloads. The posting leaves the normal list and
        /// shows up in archive mode.
        /// </summary>
        private void BtnArchive_Click(object sender, RoutedEventArgs e)
        {
            if (!Services.PermissionGate.CanEdit("recruitment")) { Work_Hub.Tools.msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (dgPostings.SelectedItem is not PostingRow row) return;
            // Postings that are already Closed or Cancelled are rejected with a status message
            // instead of being updated again.
            if (row.status == "Closed" || row.status == "Cancelled")
            {
                UpdateStatus(_language == 0 ? "الإعلان مغلق بالفعل" : "Posting already closed", false);
                return;
            }
            var result = MessageBox.Show(
                _language == 0 ? $"إغلاق وأرشفة إعلان «{row.job_title}»؟\nلن يستقبل طلبات جديدة." : $"Close and archive «{row.job_title}»?\nNo new applications will be accepted.",
                "", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;
            try
            {
                string code = row.posting_code.Replace("'", "''");
                int cid = App.CompanyId;
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE job_postings SET
                        status=N'Closed', closing_date=GETDATE(),
                        modified_by={App.UserCode}, modified_date=GETDATE(),
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                    WHERE posting_code=N'{code}' ");
                // The same values are passed as both arguments of TrackUpdate.
                if (_syncService != null) _syncService.TrackUpdate("job_postings", 0, new { posting_code = code, status = "Closed" }, new { posting_code = code, status = "Closed" });
                LoadData();
                UpdateStatus(_language == 0 ? $"تم أرشفة «{row.job_title}»" : $"Archived «{row.job_title}»", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Reopens the selected archived posting, sets its status back to Open with a new closing
        /// date, and reloads. The posting then leaves the archive list and appears in the normal
        /// one.
        /// </summary>
        private void BtnReopen_Click(object sender, RoutedEventArgs e)
        {
            if (!Services.PermissionGate.CanEdit("recruitment")) { Work_Hub.Tools.msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (dgPostings.SelectedItem is not PostingRow row) return;
            var result = MessageBox.Show(
                _language == 0 ? $"إعادة فتح إعلان «{row.job_title}»؟\nسيعود لاستقبال الطلبات." : $"Reopen «{row.job_title}»?\nWill accept new applications again.",
                "", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;
            try
            {
                string code = row.posting_code.Replace("'", "''");
                int cid = App.CompanyId;
                // إعادة فتح بتاريخ إغلاق جديد (30 يوم من الآن)
                string newCloseDate = $"'{DateTime.Now.AddDays(30):yyyy-MM-dd}'";
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE job_postings SET
                        status=N'Open', closing_date={newCloseDate},
                        modified_by={App.UserCode}, modified_date=GETDATE(),
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                    WHERE posting_code=N'{code}'  ");
                // The same quoted date string is also passed to sync tracking.
                if (_syncService != null) _syncService.TrackUpdate("job_postings", 0, new { posting_code = code, status = "Open", closing_date = newCloseDate }, new { posting_code = code, status = "Open", closing_date = newCloseDate });
                LoadData();
                UpdateStatus(_language == 0 ? $"تم إعادة فتح «{row.job_title}»" : $"Reopened «{row.job_title}»", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Filters & Navigation

        /// <summary>
        /// Every search keystroke refilters immediately and returns to page 1.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The IsLoaded guard skips the SelectionChanged events raised while the combos are filled
        /// in the constructor.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (IsLoaded) { _currentPage = 1; ApplyFilters(); } }

        /// <summary>
        /// Resets search text, both combos and the status filter, then refilters once. The combo
        /// and text changes also raise their own change handlers before this call.
        /// </summary>
        private void BtnClearFilters_Click(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            cmbCategory.SelectedIndex = 0;
            cmbEmpType.SelectedIndex = 0;
            _statusFilter = "";
            _currentPage = 1;
            ApplyFilters();
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Status cards filter the list through their Tag. Clicking the active card again clears
        /// the filter.
        /// </summary>
        private void Zone_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border b && b.Tag is string st)
            {
                string mapped = st;
                // In archive mode the Draft and Open cards show Closed and Cancelled counts, so
                // their tags are mapped to those statuses. Other tags pass through unchanged.
                if (_archiveMode)
                {
                    // Map for archive mode: Draft=Closed, Open=Cancelled
                    mapped = st switch { "Draft" => "Closed", "Open" => "Cancelled", _ => st };
                }
                _statusFilter = _statusFilter == mapped ? "" : mapped;
                _currentPage = 1;
                ApplyFilters();
            }
        }

        /// <summary>
        /// Prints the filtered rows, across all pages, through shared App report fields that
        /// PrintPreviewWindow reads. All slots are reset before the new values are written so
        /// nothing from a previous report remains.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Column widths 1..9, header flags and the secondary column arrays are cleared
                // before this report's columns are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                int colCount = 9;
                // Eight columns are printed, taken from the grid headers in the current language.
                // The Period column is not included.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colTitle.Header?.ToString() ?? "";
                App.rep_cols[3] = colCategory.Header?.ToString() ?? ""; App.rep_cols[4] = colDept.Header?.ToString() ?? "";
                App.rep_cols[5] = colVacancies.Header?.ToString() ?? ""; App.rep_cols[6] = colApplicants.Header?.ToString() ?? "";
                App.rep_cols[7] = colSalary.Header?.ToString() ?? ""; App.rep_cols[8] = colStatus.Header?.ToString() ?? "";
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5.5; App.rep_cols_w[3] = 2.5;
                App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 1.5; App.rep_cols_w[6] = 1.5;
                App.rep_cols_w[7] = 2.5; App.rep_cols_w[8] = 2;
                // Runs after columns 1..8 are set and starts at 9, so only unused columns from 9
                // to 26 are cleared.
                for (int i = colCount; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Every data array is allocated one slot longer than the row count, so the final
                // slot is left null.
                int rowCount = _filteredRows.Count + 1;
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount]; App.data3 = new string[rowCount];
                App.data4 = new string[rowCount]; App.data5 = new string[rowCount]; App.data6 = new string[rowCount];
                App.data7 = new string[rowCount]; App.data8 = new string[rowCount]; App.data9 = new string[rowCount];
                App.data10 = new string[rowCount]; App.data11 = new string[rowCount]; App.data12 = new string[rowCount];
                App.data13 = new string[rowCount]; App.data14 = new string[rowCount]; App.data15 = new string[rowCount];
                App.data16 = new string[rowCount]; App.data17 = new string[rowCount]; App.data18 = new string[rowCount];
                App.data19 = new string[rowCount]; App.data20 = new string[rowCount]; App.data21 = new string[rowCount];
                App.data22 = new string[rowCount]; App.data23 = new string[rowCount]; App.data24 = new string[rowCount];
                App.data25 = new string[rowCount]; App.data26 = new string[rowCount];
                App.datasignature1 = new string[rowCount]; App.datasignature2 = new string[rowCount];
                App.datasignature3 = new string[rowCount]; App.datasignature4 = new string[rowCount];
                App.datasignature5 = new string[rowCount]; App.datasignature6 = new string[rowCount];
                App.datasignature7 = new string[rowCount]; App.datasignature8 = new string[rowCount];
                App.datasignature9 = new string[rowCount]; App.datasignature10 = new string[rowCount];
                App.datasignature11 = new string[rowCount]; App.datasignature12 = new string[rowCount];
                App.datasignature13 = new string[rowCount]; App.datasignature14 = new string[rowCount];
                App.datalast1 = new string[rowCount]; App.datalast2 = new string[rowCount];
                App.datalast3 = new string[rowCount]; App.datalast4 = new string[rowCount];
                App.datalast5 = new string[rowCount]; App.datalast6 = new string[rowCount];
                App.datalast7 = new string[rowCount]; App.datalast8 = new string[rowCount];
                App.datalast9 = new string[rowCount]; App.datalast10 = new string[rowCount];
                App.datalast11 = new string[rowCount]; App.datalast12 = new string[rowCount];
                App.datalast13 = new string[rowCount]; App.datalast14 = new string[rowCount];
                App.data_back_color = new System.Drawing.Color[rowCount];
                App.data_Fore_color = new System.Drawing.Color[rowCount];
                // Only data1..data8 are filled, one per printed column. The rest stay allocated
                // but empty.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    App.data1[i] = r.posting_code; App.data2[i] = r.job_title;
                    App.data3[i] = r.category_name; App.data4[i] = r.dept_name;
                    App.data5[i] = r.vacancies.ToString(); App.data6[i] = r.total_applications.ToString();
                    App.data7[i] = r.salary_display; App.data8[i] = r.status_display;
                }
                App.ReportName = txtPageTitle.Text;
                var win = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window is owned by this page's window when one can be found; failures to
            // set the owner are ignored.
            var win = new Windows.JobPostingsListHelpWindow(_language);
            try { win.Owner = System.Windows.Window.GetWindow(this); } catch { }
            win.ShowDialog();
        }

        /// <summary>
        /// Hides the control without closing it, so its state and loaded data remain.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Closing goes through the desktop host's page handling when there is one. Otherwise it
        /// closes the containing window, or finally detaches the control from a parent
        /// ContentControl.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window is desktop deskWindow) deskWindow.CloseCurrentPage();
            else if (window != null) window.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The toast is optional and its failures are ignored. The status text and the indicator,
        /// success or error colour, are always updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #endregion

        #region Theme & Language

        /// <summary>
        /// Replaces entries in this control's own resource dictionary, so elements that reference
        /// these keys pick up the brushes for the chosen mode. It also records the mode used for
        /// the print preview.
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
        /// Parses a "#RRGGBB" string through ColorConverter; a malformed string throws.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets flow direction and every visible text for the language and mode. In archive mode
        /// the four status cards get relabelled to match UpdateKPIs.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = _archiveMode ? (ar ? "الإعلانات المؤرشفة" : "Archived Postings") : (ar ? "الإعلانات الوظيفية" : "Job Postings");
            txtPageSubtitle.Text = _archiveMode ? (ar ? "الإعلانات المغلقة والملغية" : "Closed and cancelled postings") : (ar ? "قائمة جميع الإعلانات الوظيفية" : "All job postings list");
            txtAddBtn.Text = ar ? "إعلان جديد" : "New Posting";
            lblKAll.Text = ar ? "الإجمالي" : "Total";
            if (_archiveMode)
            {
                lblKDraft.Text = ar ? "مغلق" : "Closed";
                lblKOpen.Text = ar ? "ملغي" : "Cancelled";
                lblKHold.Text = ar ? "شواغر" : "Vacancies";
                lblKClosed.Text = ar ? "لها طلبات" : "With Apps";
            }
            else
            {
                lblKDraft.Text = ar ? "مسودة" : "Draft";
                lblKOpen.Text = ar ? "مفتوح" : "Open";
                lblKHold.Text = ar ? "معلّق" : "On Hold";
                lblKClosed.Text = ar ? "مغلق" : "Closed";
            }
            lblKApplicants.Text = ar ? "طلبات" : "Applications";
            txtSearch.ToolTip = ar ? "بحث بالعنوان أو الكود أو القسم" : "Search by title, code or department";
            colCode.Header = ar ? "الكود" : "Code";
            colTitle.Header = ar ? "المسمى الوظيفي" : "Job Title";
            colCategory.Header = ar ? "التصنيف" : "Category";
            colDept.Header = ar ? "القسم" : "Department";
            colVacancies.Header = ar ? "شواغر" : "Vacancies";
            colApplicants.Header = ar ? "طلبات" : "Apps";
            colSalary.Header = ar ? "الراتب" : "Salary";
            colDates.Header = ar ? "الفترة" : "Period";
            colStatus.Header = ar ? "الحالة" : "Status";
            txtEmpty.Text = ar ? "لا توجد إعلانات" : "No postings";
            txtStatus.Text = ar ? "جاهز" : "Ready";
            txtArchiveLabel.Text = ar ? "أرشفة" : "Archive";
            txtReopenLabel.Text = ar ? "إعادة فتح" : "Reopen";
        }

        #endregion
    }
}
