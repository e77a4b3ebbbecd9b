/*
 * A WPF control that lists training courses. The constructor checks training access, reads
 * language and theme from App, builds the category and year filter lists, and then loads every
 * course into _allRows. ApplyFilters narrows _allRows into _filteredRows using the search text,
 * category, year and status tile, and then binds one page of that result to the grid. Each filter,
 * paging and rating handler adjusts that state and then calls ApplyFilters again. Rating and
 * delete actions write to the database and, when a SyncService exists, also record the change with
 * it. Printing copies _filteredRows into static App report arrays, which the print preview window
 * then reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Training.Training2
{
    public partial class CoursesListPage : UserControl, IThemeable
    {
        /// <summary>
        /// Set once in the constructor. The value 0 selects the Arabic texts and the aname columns;
        /// any other value selects the English texts and the ename columns.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Updated by ApplyTheme and passed on to the print preview, so the preview follows the
        /// page's current theme.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Holds every course from the last LoadData. _filteredRows holds the subset that matches
        /// the current filters, and paging and printing both read from _filteredRows.
        /// </summary>
        private List<CourseRow> _allRows = new List<CourseRow>();
        private List<CourseRow> _filteredRows = new List<CourseRow>();
        /// <summary>
        /// _currentPage is 1-based, and ApplyFilters clamps it to _totalPages. _pageSize starts at
        /// 25 and changes through the page-size combo.
        /// </summary>
        private int _currentPage = 1, _pageSize = 25, _totalPages = 1;
        /// <summary>
        /// Holds the status chosen by clicking a KPI tile. An empty value means no status filter,
        /// and the search box and both combos clear it whenever they change.
        /// </summary>
        private string _statusFilter = "";
        /// <summary>
        /// Stays null when there is no connection string or when construction throws. Every sync
        /// call checks for null first, so database writes still happen without it.
        /// </summary>
        private readonly SyncService? _syncService;

        public CoursesListPage()
        {
            InitializeComponent();
            // نظام الصلاحيات
            if (!Services.PermissionGate.RequireAccess(this, "training", autoClose: true)) return;
            // Button permissions are applied on Loaded rather than here, so the buttons they
            // target already exist. If the access check above fails, the constructor returns
            // before anything below runs.
            this.Loaded += (s, e) =>
                Services.PermissionGate.ApplyToButtons(this, "training");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Any exception from creating the SyncService is swallowed, which leaves _syncService
            // null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // LoadFilters runs before LoadData, so ApplyFilters (reached through LoadData) sees
            // the "all" entries already selected in both combos.
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            LoadFilters(); LoadData();
        }

        /// <summary>
        /// Builds both filter combos. Each combo starts with an "all" entry: empty Code for
        /// categories and Id 0 for years. ApplyFilters treats exactly those values as "no filter".
        /// If the category query fails, that combo gets a single placeholder entry instead.
        /// </summary>
        private void LoadFilters()
        {
            try
            {
                // The column name is interpolated into the SQL, but only one of two fixed literals
                // can ever appear there.
                string nc = _language == 0 ? "aname" : "ename";
                var cats = DatabaseHelper.ExecuteQuery($"SELECT code, {nc} as cname FROM training_categories WHERE is_active=1 ORDER BY {nc}");
                var items = new List<object> { new LookupOption { Code = "", Name = _language == 0 ? "— كل التصنيفات —" : "— All Categories —" } };
                foreach (DataRow r in cats.Rows) items.Add(new LookupOption { Code = r["code"]?.ToString() ?? "", Name = r["cname"]?.ToString() ?? "" });
                cmbCategory.DisplayMemberPath = "Name"; cmbCategory.SelectedValuePath = "Code";
                cmbCategory.ItemsSource = items; cmbCategory.SelectedIndex = 0;
            }
            catch { cmbCategory.ItemsSource = new[] { new LookupOption { Code = "", Name = "—" } }; cmbCategory.SelectedIndex = 0; }

            // For a current year Y, the year list is Y, Y-1 … Y-5, which is six years after the
            // "all" entry.
            int cur = DateTime.Today.Year;
            var years = new List<object> { new LookupOption { Id = 0, Name = _language == 0 ? "— كل السنوات —" : "— All Years —" } };
            for (int y = cur; y >= cur - 5; y--) years.Add(new LookupOption { Id = y, Name = y.ToString() });
            cmbYear.DisplayMemberPath = "Name"; cmbYear.SelectedValuePath = "Id";
            cmbYear.ItemsSource = years; cmbYear.SelectedIndex = 0;
        }

        /// <summary>
        /// Reloads all courses, rebuilds _allRows, and then refreshes the KPIs and the visible
        /// page. It runs from the constructor, after the add/edit dialog closes, after a delete,
        /// and on refresh. Errors only reach the status bar.
        /// </summary>
        private void LoadData()
        {
            try
            {
                string nc = _language == 0 ? "aname" : "ename";
                // The LEFT JOINs keep courses whose category or provider is missing, and ISNULL
                // turns those names into empty strings. Rows come newest start date first.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT c.course_code, c.{nc} as cname, c.trainer_name,
                           c.start_date, c.end_date, c.total_hours,
                           c.enrolled_count, c.max_participants, c.status,
                           c.category_id, c.rating,
                           ISNULL(cat.{nc},'') as cat_name,
                           ISNULL(p.{nc},'') as prov_name
                    FROM training_courses c
                    LEFT JOIN training_categories cat ON c.category_id=cat.code  
                    LEFT JOIN training_providers p ON c.provider_id=p.code  
                    
                    ORDER BY c.start_date DESC");

                _allRows = new List<CourseRow>();
                foreach (DataRow dr in dt.Rows)
                {
                    string status = dr["status"]?.ToString() ?? "Planned";
                    // A missing start date later yields "—" as the date range and 0 as
                    // course_year. Such a course therefore appears only under "All Years".
                    DateTime? sDate = dr["start_date"] != DBNull.Value ? Convert.ToDateTime(dr["start_date"]) : null;
                    DateTime? eDate = dr["end_date"] != DBNull.Value ? Convert.ToDateTime(dr["end_date"]) : null;
                    // Missing counts and ratings default to 0. Across this page, a rating of 0
                    // means unrated.
                    int enrolled = dr["enrolled_count"] != DBNull.Value ? Convert.ToInt32(dr["enrolled_count"]) : 0;
                    int maxP = dr["max_participants"] != DBNull.Value ? Convert.ToInt32(dr["max_participants"]) : 0;
                    int rating = dr["rating"] != DBNull.Value ? Convert.ToInt32(dr["rating"]) : 0;
                    var (sLabel, sBg, sFg) = GetStatusStyle(status);
                    // Dates are shown as MM/dd without the year. With both dates you get "start →
                    // end"; with only a start you get the start alone. Without a start the result
                    // is "—", even if an end date exists.
                    string dateRange = sDate.HasValue ? sDate.Value.ToString("MM/dd") + (eDate.HasValue ? " → " + eDate.Value.ToString("MM/dd") : "") : "—";

                    _allRows.Add(new CourseRow
                    {
                        course_code = dr["course_code"]?.ToString() ?? "",
                        course_name = dr["cname"]?.ToString() ?? "",
                        category_name = dr["cat_name"]?.ToString() ?? "",
                        provider_name = dr["prov_name"]?.ToString() ?? "",
                        trainer_name = dr["trainer_name"]?.ToString() ?? "",
                        date_range = dateRange,
                        hours_display = dr["total_hours"] != DBNull.Value ? Convert.ToDecimal(dr["total_hours"]).ToString("F0") : "—",
                        enrolled_count = enrolled,
                        max_participants = maxP,
                        enroll_display = maxP > 0 ? $"{enrolled}/{maxP}" : enrolled.ToString(),
                        status_raw = status,
                        status_display = sLabel,
                        status_bg = sBg,
                        status_fg = sFg,
                        category_code = dr["category_id"]?.ToString() ?? "",
                        course_year = sDate.HasValue ? sDate.Value.Year : 0,
                        rating = rating
                    });
                }

                // The KPIs count all loaded rows. ApplyFilters keeps the current page unless it
                // now exceeds the page count.
                UpdateKPIs(); ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} دورة" : $"Loaded {_allRows.Count} courses", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Maps a raw status to a localized label plus badge background and foreground brushes. An
        /// unrecognized status keeps its raw text and gets a fallback color pair.
        /// </summary>
        private (string label, System.Windows.Media.SolidColorBrush bg, System.Windows.Media.SolidColorBrush fg) GetStatusStyle(string status) => status switch
        {
            "Planned" => (_language == 0 ? "مخطط" : "Planned", ToBrush("#DBEAFE"), ToBrush("#1E40AF")),
            "InProgress" => (_language == 0 ? "جاري" : "In Progress", ToBrush("#FEF3C7"), ToBrush("#92400E")),
            "Completed" => (_language == 0 ? "مكتمل" : "Completed", ToBrush("#DCFCE7"), ToBrush("#166534")),
            "Cancelled" => (_language == 0 ? "ملغي" : "Cancelled", ToBrush("#FEE2E2"), ToBrush("#991B1B")),
            _ => (status, ToBrush("#F1F5F9"), ToBrush("#475569"))
        };

        /// <summary>
        /// The KPI tiles always reflect _allRows, so filtering changes the grid but never these
        /// counts. The enrolled tile is the sum of enrolled_count over every course.
        /// </summary>
        private void UpdateKPIs()
        {
            txtKAll.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtKPlanned.Text = _allRows.Count(r => r.status_raw == "Planned").ToString();
            txtKProgress.Text = _allRows.Count(r => r.status_raw == "InProgress").ToString();
            txtKDone.Text = _allRows.Count(r => r.status_raw == "Completed").ToString();
            txtKCancel.Text = _allRows.Count(r => r.status_raw == "Cancelled").ToString();
            txtKEnrolled.Text = _allRows.Sum(r => r.enrolled_count).ToString();
        }
        /// <summary>
        /// Handles a star click. The button's Tag holds the star number and its DataContext is the
        /// row. Clicking the star equal to the current rating clears it. For example, with rating
        /// 3, clicking 3 gives 0 and clicking 4 gives 4.
        /// </summary>
        private void StarBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Buttons whose Tag isn't an integer, or that aren't bound to a CourseRow, are
                // ignored.
                if (!(sender is Button btn) || !int.TryParse(btn.Tag?.ToString(), out int star)) return;
                if (!(btn.DataContext is CourseRow row)) return;

                // نقرة: إذا كان التقييم الحالي = النجمة المنقورة ⇒ مسح (NULL)، غيره ⇒ حفظ القيمة
                int newVal = row.rating == star ? 0 : star;
                // This quote-doubled copy goes only into the sync key. The UPDATE below binds the
                // raw code as a parameter.
                string code = row.course_code.Replace("'", "''");
                int cid = App.CompanyId;

                // A new value of 0 is stored as NULL, and LoadData reads NULL back as 0. The
                // update only touches rows of the current company.
                DatabaseHelper.ExecuteNonQuery(
                    "UPDATE training_courses SET rating=@Rating WHERE course_code=@Code AND company_id=@CompanyId",
                    new Dictionary<string, object> { { "@Rating", newVal > 0 ? (object)newVal : DBNull.Value }, { "@Code", row.course_code }, { "@CompanyId", cid } });

                // Tracking happens after the database write succeeds. If the write throws, nothing
                // is tracked and the catch reports the error.
                if (_syncService != null)
                {
                    var key = new { course_code = code, company_id = cid };
                    var data = new { rating = newVal > 0 ? (object)newVal : null };
                    _syncService.TrackUpdate("training_courses", 0, key, data);
                }

                // تحديث العرض دون إعادة تحميل كامل (الحفاظ على الصفحة الحالية)
                row.rating = newVal;
                // Grid items are the same objects as in _allRows, so this normally finds the row
                // itself. The lookup by code keeps _allRows correct either way.
                var target = _allRows.FirstOrDefault(r => r.course_code == row.course_code);
                if (target != null) target.rating = newVal;
                // Rebinds the current page from memory without re-querying, which redraws the
                // stars and keeps _currentPage.
                ApplyFilters();

                string m = newVal > 0
                    ? (_language == 0 ? $"تم تقييم «{row.course_name}» بـ {newVal} نجوم" : $"Rated «{row.course_name}» {newVal} stars")
                    : (_language == 0 ? $"تم إزالة تقييم «{row.course_name}»" : $"Cleared rating for «{row.course_name}»");
                UpdateStatus(m, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Filter conditions are combined with AND, and an empty string or 0 disables each one.
        /// Search is a lowercased substring match against name, code, trainer and provider.
        /// Category matches by exact code, year by the start year, and status by the raw status
        /// value.
        /// </summary>
        private void ApplyFilters()
        {
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            string catF = cmbCategory.SelectedValue as string ?? "";
            int yearF = cmbYear.SelectedValue is int y ? y : 0;

            _filteredRows = _allRows.Where(r =>
                (string.IsNullOrEmpty(search) || r.course_name.ToLower().Contains(search) || r.course_code.ToLower().Contains(search) || r.trainer_name.ToLower().Contains(search) || r.provider_name.ToLower().Contains(search)) &&
                (string.IsNullOrEmpty(catF) || r.category_code == catF) &&
                (yearF == 0 || r.course_year == yearF) &&
                (string.IsNullOrEmpty(_statusFilter) || r.status_raw == _statusFilter)
            ).ToList();

            // For example, 51 rows at page size 25 gives Ceiling(2.04) = 3 pages. 0 rows still
            // gives 1 page, so the page info reads "1 / 1" and the empty message shows.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // Pulls the page back when filtering shrinks the result. For example, being on page 3
            // when only 30 rows remain at page size 25 moves to page 2.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // The page number is 1-based, so page 2 at size 25 skips 25 rows and takes the next
            // 25.
            dgCourses.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Event Handlers
        /// <summary>
        /// Each keystroke clears the KPI status filter and restarts at page 1.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) { _statusFilter = ""; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The IsLoaded guard ignores SelectionChanged events raised while LoadFilters sets
        /// SelectedIndex during construction.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (!IsLoaded) return; _statusFilter = ""; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The tile's Border Tag holds the status. "All", or a missing tag, removes the status
        /// filter.
        /// </summary>
        private void Zone_Click(object sender, MouseButtonEventArgs e) { string filter = (sender as Border)?.Tag?.ToString() ?? "All"; _statusFilter = filter == "All" ? "" : filter; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Assigning the text and indices may also raise the change handlers. The final explicit
        /// call applies the fully reset state regardless.
        /// </summary>
        private void BtnClearFilters_Click(object sender, RoutedEventArgs e) { txtSearch.Text = ""; cmbCategory.SelectedIndex = 0; cmbYear.SelectedIndex = 0; _statusFilter = ""; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The page size is parsed from the selected ComboBoxItem's content, falling back to "25"
        /// when nothing is selected. The content must be numeric for int.Parse.
        /// </summary>
        private void PageSize_Changed(object sender, SelectionChangedEventArgs e) { if (!IsLoaded) return; _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25"); _currentPage = 1; ApplyFilters(); }
        private void BtnFirst_Click(object sender, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void BtnPrev_Click(object sender, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        /// <summary>
        /// _totalPages comes from the last ApplyFilters, so Next stops at the last page of the
        /// current filter.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object sender, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }
        private void BtnAdd_Click(object sender, RoutedEventArgs e) => OpenCourseWindow("");
        /// <summary>
        /// Double-clicking with no selected row does nothing.
        /// </summary>
        private void DgCourses_DoubleClick(object sender, MouseButtonEventArgs e) { if (dgCourses.SelectedItem is CourseRow row) OpenCourseWindow(row.course_code); }

        /// <summary>
        /// An empty code opens the editor in add mode; any other code opens it in edit mode. The
        /// dialog is modal, and LoadData runs after it closes whether or not anything was saved.
        /// </summary>
        private void OpenCourseWindow(string courseCode)
        {
            try
            {
                bool isEdit = !string.IsNullOrEmpty(courseCode);
                var page = isEdit ? new AddCoursePage(courseCode) : new AddCoursePage("");
                var window = new Window
                {
                    Title = _language == 0 ? (isEdit ? "تعديل الدورة" : "إضافة دورة جديدة") : (isEdit ? "Edit Course" : "Add New Course"),
                    Content = page, Width = 1100, Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle = WindowStyle.None, AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };
                // The owner is set only when this control sits inside a window. CenterOwner
                // positioning depends on it, and failures are ignored.
                try { if (Window.GetWindow(this) is Window parent) window.Owner = parent; } catch { }
                // The page receives its hosting window through Tag.
                page.Tag = window;
                window.ShowDialog();
                LoadData();
            }
            catch (Exception ex) { Work_Hub.Tools.msgs.Show(_language == 0 ? "خطأ في فتح النافذة: " + ex.Message : "Error opening window: " + ex.Message); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected course row, the delete does nothing. A "No" answer to the
            // confirmation also returns without changes.
            if (dgCourses.SelectedItem is not CourseRow row) return;
            if (MessageBox.Show(_language == 0 ? $"حذف الدورة '{row.course_name}'؟\nسيتم حذف جميع التسجيلات والحضور المرتبطة." : $"Delete course '{row.course_name}'?\nAll related enrollments and attendance will be deleted.", "", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                string code = row.course_code.Replace("'", "''");
                // The delete matches on course code only. The success message and reload follow
                // only if no exception is thrown.
                DatabaseHelper.ExecuteNonQuery(
                    "DELETE FROM training_courses WHERE course_code=@Code",
                    new Dictionary<string, object> { { "@Code", row.course_code } });
                if (_syncService != null)
                {
                    // The sync key for a delete carries only the quote-doubled course code.
                    var key = new { course_code = code };
                    _syncService.TrackDelete("training_courses", 0, key);
                }
                LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Prepares the static App report state that PrintPreviewWindow reads. It prints every
        /// filtered row across all pages, not just the visible page. It returns early with a
        /// message when nothing matches.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات للطباعة" : "No data to print", false); return; }
                App.doc_orin = "2"; App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // These loops reset widths, heights and captions left in the shared App arrays by
                // any earlier report.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // rc is the first column index after the ten used here. Columns rc through 26 get
                // zero width.
                const int rc = 11;
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colName.Header?.ToString() ?? ""; App.rep_cols[3] = colCategory.Header?.ToString() ?? "";
                App.rep_cols[4] = colProvider.Header?.ToString() ?? ""; App.rep_cols[5] = colTrainer.Header?.ToString() ?? ""; App.rep_cols[6] = colDates.Header?.ToString() ?? "";
                // Headers come from the grid columns, which ApplyLanguage has already localized.
                // Rating uses its own text without the star prefix.
                App.rep_cols[7] = colHours.Header?.ToString() ?? ""; App.rep_cols[8] = colEnrolled.Header?.ToString() ?? ""; App.rep_cols[9] = _language == 0 ? "تقييم" : "Rating"; App.rep_cols[10] = colStatus.Header?.ToString() ?? "";
                App.rep_cols_w[1]=2; App.rep_cols_w[2]=5; App.rep_cols_w[3]=3; App.rep_cols_w[4]=3; App.rep_cols_w[5]=3; App.rep_cols_w[6]=3; App.rep_cols_w[7]=3; App.rep_cols_w[8]=2; App.rep_cols_w[9]=2; App.rep_cols_w[10]=3;
                for (int i = rc; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // The arrays have one more slot than there are rows, and the extra slot stays
                // null.
                int cp = _filteredRows.Count + 1;
                // Every data array is reallocated, including ones this report leaves empty, so no
                // values from an earlier report remain in them.
                App.data1=new string[cp];App.data2=new string[cp];App.data3=new string[cp];App.data4=new string[cp];App.data5=new string[cp];App.data6=new string[cp];App.data7=new string[cp];App.data8=new string[cp];App.data9=new string[cp];App.data10=new string[cp];App.data11=new string[cp];App.data12=new string[cp];App.data13=new string[cp];App.data14=new string[cp];App.data15=new string[cp];App.data16=new string[cp];App.data17=new string[cp];App.data18=new string[cp];App.data19=new string[cp];App.data20=new string[cp];App.data21=new string[cp];App.data22=new string[cp];App.data23=new string[cp];App.data24=new string[cp];App.data25=new string[cp];App.data26=new string[cp];
                App.datasignature1=new string[cp];App.datasignature2=new string[cp];App.datasignature3=new string[cp];App.datasignature4=new string[cp];App.datasignature5=new string[cp];App.datasignature6=new string[cp];App.datasignature7=new string[cp];App.datasignature8=new string[cp];App.datasignature9=new string[cp];App.datasignature10=new string[cp];App.datasignature11=new string[cp];App.datasignature12=new string[cp];App.datasignature13=new string[cp];App.datasignature14=new string[cp];
                App.datalast1=new string[cp];App.datalast2=new string[cp];App.datalast3=new string[cp];App.datalast4=new string[cp];App.datalast5=new string[cp];App.datalast6=new string[cp];App.datalast7=new string[cp];App.datalast8=new string[cp];App.datalast9=new string[cp];App.datalast10=new string[cp];App.datalast11=new string[cp];App.datalast12=new string[cp];App.datalast13=new string[cp];App.datalast14=new string[cp];
                App.data_back_color=new System.Drawing.Color[cp];App.data_Fore_color=new System.Drawing.Color[cp];
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    App.data1[i]=r.course_code;App.data2[i]=r.course_name;App.data3[i]=r.category_name;App.data4[i]=r.provider_name;App.data5[i]=r.trainer_name;
                    // Ratings print as "n/5", and unrated courses print as "—".
                    App.data6[i]=r.date_range;App.data7[i]=r.hours_display;App.data8[i]=r.enroll_display;App.data9[i]=r.rating>0?$"{r.rating}/5":"—";App.data10[i]=r.status_display;
                }
                App.ReportName = txtPageTitle.Text;
                var printWin = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                printWin.ApplyTheme(_isDarkMode); printWin.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();
        private void BtnHelp_Click(object sender, RoutedEventArgs e) { new Work_Hub.Windows.CoursesListHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog(); }
        /// <summary>
        /// Minimize only collapses this control; it is not destroyed.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        /// <summary>
        /// Closes through the desktop host when there is one, otherwise closes the hosting window.
        /// If there is no window, it detaches itself from its ContentControl.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this);
            if (w is desktop dsk) dsk.CloseCurrentPage();
            else if (w != null) w.Close();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }
        #endregion

        /// <summary>
        /// Toast failures are ignored, so the status text and the indicator color are always
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool isSuccess)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the named brushes in this control's Resources and the grid background. It is
        /// public through IThemeable so a host can switch the theme after construction.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A"); Resources["PageBackgroundBrush"] = ToBrush("#0F172A"); Resources["CardBackgroundBrush"] = ToBrush("#1E293B"); Resources["LabelForegroundBrush"] = ToBrush("#94A3B8"); Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0"); Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9"); Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9"); Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White); Resources["LabelForegroundBrush"] = ToBrush("#64748B"); Resources["ValueForegroundBrush"] = ToBrush("#1E293B"); Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }
        /// <summary>
        /// Falls back to transparent when the conversion returns something other than a Color.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush ToBrush(string hex) => new(System.Windows.Media.ColorConverter.ConvertFromString(hex) is System.Windows.Media.Color c ? c : System.Windows.Media.Colors.Transparent);

        /// <summary>
        /// Arabic also switches the flow direction to right-to-left. The column headers set here
        /// are reused as the print report's column titles.
        /// </summary>
        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            FlowDirection = isAr ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            txtPageTitle.Text = isAr ? "الدورات التدريبية" : "Training Courses"; txtPageSubtitle.Text = isAr ? "قائمة جميع الدورات التدريبية" : "All training courses list";
            lblKAll.Text = isAr ? "الإجمالي" : "Total"; lblKPlanned.Text = isAr ? "مخطط" : "Planned"; lblKProgress.Text = isAr ? "جاري" : "In Progress"; lblKDone.Text = isAr ? "مكتمل" : "Completed"; lblKCancel.Text = isAr ? "ملغي" : "Cancelled"; lblKEnrolled.Text = isAr ? "مسجلون" : "Enrolled";
            txtAddBtn.Text = isAr ? "دورة جديدة" : "New Course"; txtSearch.ToolTip = isAr ? "بحث بالاسم أو الكود أو المدرب" : "Search by name, code or trainer";
            colCode.Header = isAr ? "الكود" : "Code"; colName.Header = isAr ? "اسم الدورة" : "Course Name"; colCategory.Header = isAr ? "التصنيف" : "Category"; colProvider.Header = isAr ? "المزوّد" : "Provider"; colTrainer.Header = isAr ? "المدرب" : "Trainer"; colDates.Header = isAr ? "الفترة" : "Dates"; colHours.Header = isAr ? "ساعات" : "Hours"; colEnrolled.Header = isAr ? "مسجلون" : "Enrolled"; colRating.Header = isAr ? "⭐ تقييم" : "⭐ Rating"; colStatus.Header = isAr ? "الحالة" : "Status";
            txtEmpty.Text = isAr ? "لا توجد دورات" : "No courses"; txtStatus.Text = isAr ? "جاهز" : "Ready";
        }
    }
}
