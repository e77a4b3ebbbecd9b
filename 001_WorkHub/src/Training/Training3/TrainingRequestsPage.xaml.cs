/*
 * Lists training requests from the database, with filtering and paging done in memory rather than
 * by new queries. LoadData turns each row into a ReqRow with localized status and priority labels
 * and badge brushes, fills _allRows, refreshes the KPI counters and then calls ApplyFilters.
 * ApplyFilters narrows _allRows into _filteredRows and binds only the current page to the grid,
 * and every search, category, status-zone, page-size and paging handler adjusts _currentPage or
 * _statusFilter before rerunning it. Approve and reject update one Pending row, optionally report
 * the stored row to SyncService, and reload. Export and print both read _filteredRows, so they
 * cover every page of the active filter, and print fills static report fields on App before
 * opening a preview.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Services;
using Work_Hub.Windows;
using SysTasks = System.Threading.Tasks;
namespace Work_Hub.Training.Training3
{
    public partial class TrainingRequestsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Every language check in the page compares against 0 only, so any other value picks the
        /// English text and the ename and full_name_en columns.
        /// </summary>
        private readonly int _language;   // 0=AR
        /// <summary>
        /// Kept in step by ApplyTheme and handed to the print preview so the preview matches the
        /// page.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws; ChangeStatus then skips
        /// change tracking.
        /// </summary>
        private readonly SyncService _syncService;
      
        
        /// <summary>
        /// Full result of the last LoadData, newest request first; KPIs are counted from this list,
        /// never from the filtered one.
        /// </summary>
        private List<ReqRow> _allRows    = new();
        /// <summary>
        /// Rows passing search, category and status filters across all pages; the grid shows one
        /// page of it, while export and print use all of it.
        /// </summary>
        private List<ReqRow> _filteredRows = new();
        /// <summary>
        /// One-based page number, clamped by ApplyFilters to the range 1 to _totalPages.
        /// </summary>
        private int    _currentPage = 1;
        private int    _pageSize    = 25;
        private int    _totalPages  = 1;
        /// <summary>
        /// Raw status text set by the KPI zones; an empty string means no status filter.
        /// </summary>
        private string _statusFilter = "";

        // ── المُنشئ ───────────────────────────────────────────────────────
        public TrainingRequestsPage()
        {
            InitializeComponent();
            // When RequireAccess returns false the constructor stops here, so language, theme,
            // categories and data are never loaded; button permissions are applied on Loaded, once
            // the control has been loaded.
            if (!PermissionGate.RequireAccess(this, "training", true)) return; Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "training");

            _language    = App.Language;
            _isDarkMode  = App.IsDarkMode;

            // Any failure while building SyncService is swallowed and leaves the field null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Categories load before data so that, when LoadData reaches ApplyFilters, the combo
            // already sits on its empty-code entry and applies no category filter.
            LoadFilters();
            LoadData();
        }

        // ── تحميل الفلاتر ─────────────────────────────────────────────────
        private void LoadFilters()
        {
            try
            {
                // The same language-chosen column supplies the display name and the sort order.
                var nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nameCol} as nm FROM training_categories WHERE " +
                    $"  is_active=1 ORDER BY {nameCol}");
                // The leading entry has an empty Code, which ApplyFilters reads as no category
                // filter.
                var items = new List<LookupOption> { new LookupOption { Code = "", Name = _language == 0 ? "— كل التصنيفات —" : "— All Categories —" } };
                foreach (DataRow r in dt.Rows)
                    items.Add(new LookupOption { Code = r["code"]?.ToString() ?? "", Name = r["nm"]?.ToString() ?? "" });
                cmbCategory.DisplayMemberPath = "Name";
                cmbCategory.SelectedValuePath = "Code";
                cmbCategory.ItemsSource  = items;
                // Setting SelectedIndex raises Filter_Changed, which returns at once here because
                // the page is not loaded yet.
                cmbCategory.SelectedIndex = 0;
            }
            catch { }
        }

        // ── تحميل البيانات ────────────────────────────────────────────────
        private void LoadData()
        {
            try
            {
                string empCol  = _language == 0 ? "full_name_ar" : "full_name_en";
                string catCol  = _language == 0 ? "aname"        : "ename";
                var compId = App.CompanyId;

                // LEFT JOINs keep requests whose employee or category finds no match, and ISNULL
                // turns the missing names into empty strings; the DESC order by request_date is
                // kept through filtering, paging, export and print.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT r.request_code, r.course_name, r.estimated_cost,
                           r.status, r.provider_name, r.request_date, r.category_id,
                           ISNULL(e.{empCol},'') as emp_name, ISNULL(cat.{catCol},'') as cat_name,priority
                    FROM training_requests r
                    LEFT JOIN employees e ON r.emp_id=e.emp_code
                    LEFT JOIN training_categories cat ON r.category_id=cat.code  
                    
                    ORDER BY r.request_date DESC");

                _allRows = new List<ReqRow>();
                foreach (DataRow row in dt.Rows)
                {
                    // A database NULL arrives as DBNull, whose ToString gives an empty string
                    // rather than null, so the fallback does not apply to it and the empty text
                    // reaches the default branch of GetStatusStyle.
                    var statusRaw = row["status"]?.ToString() ?? "Pending";
                    var priority  = row["priority"]?.ToString() ?? "Normal";
                    // A NULL cost counts as 0, and cost_display shows a dash for any value not
                    // above 0; otherwise N0 rounds to whole units with the culture's grouping, so
                    // 12500.4 becomes 12,500 under an English culture.
                    var cost      = row["estimated_cost"] != DBNull.Value ? Convert.ToDecimal(row["estimated_cost"]) : 0m;
                    // The date is kept only as yyyy-MM-dd text, with a dash when missing.
                    var reqDate   = row["request_date"] != DBNull.Value ? Convert.ToDateTime(row["request_date"]) : (DateTime?)null;

                    var (statusDisp, sBg, sFg) = GetStatusStyle(statusRaw);
                    var (priDisp,   pBg, pFg) = GetPriorityStyle(priority);

                    _allRows.Add(new ReqRow
                    {
                        request_code     = row["request_code"]?.ToString() ?? "",
                        emp_name         = row["emp_name"]?.ToString() ?? "",
                        course_name      = row["course_name"]?.ToString() ?? "",
                        category_name    = row["cat_name"]?.ToString() ?? "",
                        estimated_cost   = cost,
                        cost_display     = cost > 0 ? cost.ToString("N0") : "—",
                        request_date     = reqDate?.ToString("yyyy-MM-dd") ?? "—",
                        status_raw       = statusRaw,
                        status_display   = statusDisp,
                        status_bg        = sBg,
                        status_fg        = sFg,
                        priority_raw     = priority,
                        priority_display = priDisp,
                        priority_bg      = pBg,
                        priority_fg      = pFg,
                        category_code    = row["category_id"]?.ToString() ?? "",
                    });
                }

                // KPIs first, from the unfiltered list, then the grid is rebuilt from the fresh
                // rows while the current page is kept, or clamped if the list shrank.
                UpdateKPIs();
                ApplyFilters();
                UpdateStatus(_language == 0
                    ? $"تم تحميل {_allRows.Count} طلب"
                    : $"Loaded {_allRows.Count} requests", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Maps the five known statuses to a localized label and a background and foreground brush
        /// pair; any other text is shown as it stands with the same brushes as Cancelled.
        /// </summary>
        private (string, SolidColorBrush, SolidColorBrush) GetStatusStyle(string status) =>
            status switch
            {
                "Pending"   => (_language == 0 ? "انتظار"   : "Pending",   ToBrush("#FEF3C7"), ToBrush("#92400E")),
                "Approved"  => (_language == 0 ? "موافق"    : "Approved",  ToBrush("#DCFCE7"), ToBrush("#166534")),
                "Rejected"  => (_language == 0 ? "مرفوض"    : "Rejected",  ToBrush("#FEE2E2"), ToBrush("#991B1B")),
                "Completed" => (_language == 0 ? "مكتمل"    : "Completed", ToBrush("#DBEAFE"), ToBrush("#1E40AF")),
                "Cancelled" => (_language == 0 ? "ملغي"     : "Cancelled", ToBrush("#F1F5F9"), ToBrush("#475569")),
                _           => (status, ToBrush("#F1F5F9"), ToBrush("#475569"))
            };

        /// <summary>
        /// Same scheme for priority; unknown values are shown unchanged with the same brushes as
        /// Low.
        /// </summary>
        private (string, SolidColorBrush, SolidColorBrush) GetPriorityStyle(string priority) =>
            priority switch
            {
                "High"   => (_language == 0 ? "عالي"   : "High",   ToBrush("#FEE2E2"), ToBrush("#991B1B")),
                "Normal" => (_language == 0 ? "عادي"   : "Normal", ToBrush("#DBEAFE"), ToBrush("#1E40AF")),
                "Low"    => (_language == 0 ? "منخفض"  : "Low",    ToBrush("#F1F5F9"), ToBrush("#475569")),
                _        => (priority, ToBrush("#F1F5F9"), ToBrush("#475569"))
            };

        /// <summary>
        /// Counts come from _allRows, so search, category and zone filters never change them; the
        /// cost total adds estimated_cost over every status, with NULL costs counted as 0.
        /// </summary>
        private void UpdateKPIs()
        {
            txtKAll.Text       = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtKPending.Text   = _allRows.Count(r => r.status_raw == "Pending").ToString();
            txtKApproved.Text  = _allRows.Count(r => r.status_raw == "Approved").ToString();
            txtKRejected.Text  = _allRows.Count(r => r.status_raw == "Rejected").ToString();
            txtKCompleted.Text = _allRows.Count(r => r.status_raw == "Completed").ToString();
            txtKCost.Text      = _allRows.Sum(r => r.estimated_cost).ToString("N0");
        }

        // ── الفلاتر ───────────────────────────────────────────────────────
        private void ApplyFilters()
        {
            // The search is trimmed and lowercased once, then matched as a substring of employee
            // name, course name or request code; any one match keeps the row.
            var search  = txtSearch.Text?.Trim().ToLower() ?? "";
            // SelectedValue is the Code of the chosen LookupOption, or null with no selection, and
            // both fall back to an empty string meaning all categories.
            var catF    = cmbCategory.SelectedValue as string ?? "";

            // The three tests are ANDed: a row must pass search, category and status to stay.
            _filteredRows = _allRows.Where(r =>
            {
                if (!string.IsNullOrEmpty(search) &&
                    !r.emp_name.ToLower().Contains(search) &&
                    !r.course_name.ToLower().Contains(search) &&
                    !r.request_code.ToLower().Contains(search))
                    return false;
                if (!string.IsNullOrEmpty(catF) && r.category_code != catF) return false;
                if (!string.IsNullOrEmpty(_statusFilter) && r.status_raw != _statusFilter) return false;
                return true;
            }).ToList();

            // Page count rounds up, with a floor of one: 60 rows at 25 per page gives ceil(2.4) =
            // 3 pages, and 0 rows still gives 1 page.
            _totalPages  = Math.Max(1, (int)Math.Ceiling(_filteredRows.Count / (double)_pageSize));
            // Needed when a reload or filter shrinks the list; on page 3 with only 10 rows left,
            // this drops back to page 1 so Skip does not run past the end.
            if (_currentPage > _totalPages) _currentPage = _totalPages;

            // Page 3 with a size of 25 skips 50 rows and takes up to 25, so 60 rows leave 10 on
            // the last page.
            dgRequests.ItemsSource = _filteredRows
                .Skip((_currentPage - 1) * _pageSize)
                .Take(_pageSize).ToList();

            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            // The empty message depends on the whole filtered list, not on the current page.
            txtEmpty.Visibility = _filteredRows.Count == 0
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Typing drops any status-zone filter and returns to page 1.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) { _statusFilter = ""; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The IsLoaded guard skips the SelectionChanged raised while LoadFilters runs in the
        /// constructor; later category changes also clear the status-zone filter.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (!IsLoaded) return; _statusFilter = ""; _currentPage = 1; ApplyFilters(); }

        private void Zone_Click(object sender, MouseButtonEventArgs e)
        {
            // The clicked Border's Tag must equal a raw status such as Pending to filter; a Tag of
            // All, or no Tag, clears the status filter.
            var tag = (sender as Border)?.Tag?.ToString() ?? "All";
            _statusFilter = tag == "All" ? "" : tag;
            _currentPage  = 1; ApplyFilters();
        }

        private void BtnClearFilters_Click(object sender, RoutedEventArgs e)
        {
            // These assignments may raise TxtSearch_Changed and Filter_Changed on their own; the
            // explicit reset and ApplyFilters after them make sure the final state is used either
            // way.
            txtSearch.Text = ""; cmbCategory.SelectedIndex = 0;
            _statusFilter = ""; _currentPage = 1; ApplyFilters();
        }

        private void PageSize_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            // The page size is parsed from the selected item's text; with no selection it falls
            // back to 25, and non-numeric item text would make int.Parse throw.
            _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25");
            _currentPage = 1; ApplyFilters();
        }
        private void BtnFirst_Click(object sender, RoutedEventArgs e) { _currentPage = 1;     ApplyFilters(); }
        /// <summary>
        /// Previous and Next move only inside 1 to _totalPages, while First and Last jump straight
        /// to the ends using the count from the last ApplyFilters.
        /// </summary>
        private void BtnPrev_Click (object sender, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click (object sender, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click (object sender, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }

        // ── موافقة / رفض ─────────────────────────────────────────────────
        private void BtnApprove_Click(object sender, RoutedEventArgs e)
            => ChangeStatus("Approved", _language == 0 ? "موافقة" : "Approve");

        private void BtnReject_Click(object sender, RoutedEventArgs e)
            => ChangeStatus("Rejected", _language == 0 ? "رفض" : "Reject");

        /// <summary>
        /// Changes the selected request only while it is Pending and only after a Yes answer; label
        /// feeds the prompt and the Arabic success text, while the English text lowercases
        /// newStatus, giving messages such as Request approved.
        /// </summary>
        private void ChangeStatus(string newStatus, string label)
        {
            // Does nothing when no row is selected.
            if ((dgRequests.SelectedItem as ReqRow) is not ReqRow r) return;
            if (r.status_raw != "Pending")
            { UpdateStatus(_language == 0 ? "يمكن تغيير حالة الطلبات المعلقة فقط" : "Can only change Pending requests", false); return; }

            if (MessageBox.Show(_language == 0
                ? $"{label} طلب '{r.request_code}'؟"
                : $"{label} request '{r.request_code}'?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            try
            {
                // Single quotes are doubled because the code is placed inside N'...' literals,
                // both in the UPDATE and in the re-read for sync.
                var rCode = r.request_code.Replace("'", "''");
                // Also records App.UserCode as approver and in Iding, the server time from
                // GETDATE() as approval_date, and the local machine name in pc_nm.
                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE training_requests SET status=N'{newStatus}'," +
                    $"approved_by={App.UserCode},approval_date=GETDATE(),Iding={App.UserCode}," +
                    $"pc_nm=N'{Environment.MachineName}'" +
                    $" WHERE request_code=N'{rCode}'" );
                if (_syncService != null)
                {
                    // The row is read back after the update so the sync record carries what is
                    // stored, including the server-set approval_date; the first object passes
                    // request_code and the second carries the full set of columns.
                    var dt2 = DatabaseHelper.ExecuteQuery("SELECT * FROM training_requests WHERE request_code=N'" + rCode + "'");
                    if (dt2 != null && dt2.Rows.Count > 0) { var dr2 = dt2.Rows[0]; _syncService.TrackUpdate("training_requests", 0, new { request_code = rCode }, new { request_code = dr2["request_code"], emp_id = dr2["emp_id"], course_name = dr2["course_name"], category_id = dr2["category_id"], provider_name = dr2["provider_name"], training_type_code = dr2["training_type_code"], objective = dr2["objective"], duration_hours = dr2["duration_hours"], priority = dr2["priority"], location = dr2["location"], estimated_cost = dr2["estimated_cost"], start_date = dr2["start_date"], end_date = dr2["end_date"], request_date = dr2["request_date"], justification = dr2["justification"], status = dr2["status"], approved_by = dr2["approved_by"], approval_date = dr2["approval_date"], rejection_reason = dr2["rejection_reason"], notes = dr2["notes"], company_id = dr2["company_id"] }); }
                }

                // Reloading rebuilds rows and KPIs, so the new status label and counters show at
                // once.
                LoadData();
                UpdateStatus(_language == 0
                    ? $"تم {label} الطلب"
                    : $"Request {newStatus.ToLower()}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── فتح طلب ──────────────────────────────────────────────────────
        private void BtnAdd_Click(object sender, RoutedEventArgs e) => OpenRequestWindow("");

        private void DgRequests_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a row opens that request for editing by its code.
            if (dgRequests.SelectedItem is ReqRow r)
                OpenRequestWindow(r.request_code);
        }

        /// <summary>
        /// An empty editCode, as sent by BtnAdd_Click, opens AddTrainingRequestPage for a new
        /// request; the page is hosted in a borderless, transparent, fixed-size window.
        /// </summary>
        private void OpenRequestWindow(string editCode)
        {
            try
            {
                var page = new AddTrainingRequestPage(editCode);
                var win  = new Window
                {
                    Title  = _language == 0 ? "طلب تدريب" : "Training Request",
                    Content = page, Width = 1100, Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        WindowStyle           = WindowStyle.None,
                        AllowsTransparency    = true,
                        Background            = System.Windows.Media.Brushes.Transparent,
                        ResizeMode            =ResizeMode.NoResize
                };
                // Owner is set only when this control sits in a window, and any failure is
                // ignored, leaving the dialog unowned.
                try { var win0 = Window.GetWindow(this); if (win0 != null) win.Owner = win0; } catch { }
                // The page gets its host window through Tag, and ShowDialog blocks until that
                // window closes; LoadData then runs whether or not anything was saved.
                page.Tag = win; win.ShowDialog();
                LoadData();
            }
            catch (Exception ex) { Tools.msgs.Show(_language == 0 ? "خطأ: " + ex.Message : "Error: " + ex.Message); }
        }

        // ── تصدير ────────────────────────────────────────────────────────
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The check is on the whole filtered list, so export writes every matching row,
                // not only the visible page.
                if (_filteredRows.Count == 0)
                { UpdateStatus(_language == 0 ? "لا توجد بيانات للتصدير" : "No data to export", false); return; }

                var isAr = _language == 0;
                var lines = new List<string> { isAr ? "طلبات التدريب" : "Training Requests" };
                // The header carries the current date and the exported row count, followed by a
                // blank line.
                lines.Add($"{(isAr ? "التاريخ" : "Date")}: {DateTime.Now:yyyy-MM-dd} | {(isAr ? "الإجمالي" : "Total")}: {_filteredRows.Count}");
                lines.Add("");

                var header = isAr
                    ? "الرقم\tالموظف\tالدورة\tالتصنيف\tالتكلفة\tالتاريخ\tالأولوية\tالحالة"
                    : "Code\tEmployee\tCourse\tCategory\tCost\tDate\tPriority\tStatus";
                lines.Add(header);

                // Rows use the display strings, so costs keep their grouping and status and
                // priority are in the page language, all tab-separated.
                foreach (var r in _filteredRows)
                    lines.Add($"{r.request_code}\t{r.emp_name}\t{r.course_name}\t{r.category_name}\t{r.cost_display}\t{r.request_date}\t{r.priority_display}\t{r.status_display}");

                // The file goes to the Desktop with a yyyyMMdd stamp, so a second export on the
                // same day overwrites the first.
                var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"TrainingRequests_{DateTime.Now:yyyyMMdd}.txt");
                System.IO.File.WriteAllLines(path, lines, System.Text.Encoding.UTF8);
                UpdateStatus((isAr ? "تم التصدير: " : "Exported: ") + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── طباعة ────────────────────────────────────────────────────────
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0)
                { UpdateStatus(_language == 0 ? "لا توجد بيانات للطباعة" : "No data to print", false); return; }

                bool ar = _language == 0;
                // Printing works through static report state on App, which must all be set before
                // the preview window is created below.
                App.doc_orin       = "1";
                App.rep_hed1       = ar ? "طلبات التدريب" : "Training Requests";
                App.rep_sub_hed1   = ""; App.rep_sub_hed2 = "";
                App.rep_sub_hed3   = ""; App.rep_sub_hed4 = "";

                // Column widths, heights, side columns and sub-report arrays are reset first so
                // that nothing from an earlier report carries over.
                for (int i = 1; i <= 9;  i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2;  i++) { App.rep_cols_l[i]=0; App.rep_cols_wl[i]=0; App.rep_cols_l2[i]=0; App.rep_cols_wl2[i]=0; }
                for (int i = 1; i <= 6;  i++) App.rep_cols_h[i] = 0;

                // Columns 1 to 8 hold this report; c marks the first column past them, from which
                // the loop below sets every column up to 26 to width 0.
                int c = 9;
                App.rep_cols[1] = ar?"الرقم":"Code";          App.rep_cols[2] = ar?"الموظف":"Employee";
                App.rep_cols[3] = ar?"الدورة":"Course";        App.rep_cols[4] = ar?"التصنيف":"Category";
                App.rep_cols[5] = ar?"التكلفة":"Cost";         App.rep_cols[6] = ar?"التاريخ":"Date";
                App.rep_cols[7] = ar?"الأولوية":"Priority";    App.rep_cols[8] = ar?"الحالة":"Status";

                // The employee and course columns get a width of 4, twice the 2 given to each
                // other column.
                App.rep_cols_w[1]=2; App.rep_cols_w[2]=4; App.rep_cols_w[3]=4;
                App.rep_cols_w[4]=2; App.rep_cols_w[5]=2; App.rep_cols_w[6]=2;
                App.rep_cols_w[7]=2; App.rep_cols_w[8]=2;
                for (int i = c; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Each array gets one slot more than there are rows; with 40 rows the arrays hold
                // 41 entries, indices 0 to 39 are filled and the last stays null.
                int n = _filteredRows.Count + 1;
                // All 26 data arrays, plus the signature, last-row and color arrays, are
                // reallocated even though only data1 to data8 get values, so every other column is
                // empty rather than left over from another report.
                App.data1  = new string[n]; App.data2  = new string[n]; App.data3  = new string[n];
                App.data4  = new string[n]; App.data5  = new string[n]; App.data6  = new string[n];
                App.data7  = new string[n]; App.data8  = new string[n]; App.data9  = new string[n];
                App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n];
                App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n];
                App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2  = new string[n];
                App.datasignature3 = new string[n]; App.datasignature4  = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6  = new string[n];
                App.datasignature7 = new string[n]; App.datasignature8  = new string[n];
                App.datasignature9 = new string[n]; App.datasignature10 = new string[n];
                App.datasignature11= new string[n]; App.datasignature12 = new string[n];
                App.datasignature13= new string[n]; App.datasignature14 = new string[n];
                App.datalast1  = new string[n]; App.datalast2  = new string[n];
                App.datalast3  = new string[n]; App.datalast4  = new string[n];
                App.datalast5  = new string[n]; App.datalast6  = new string[n];
                App.datalast7  = new string[n]; App.datalast8  = new string[n];
                App.datalast9  = new string[n]; App.datalast10 = new string[n];
                App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];

                // Rows keep the order of _filteredRows, newest request first.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    App.data1[i]=r.request_code; App.data2[i]=r.emp_name;
                    App.data3[i]=r.course_name;  App.data4[i]=r.category_name;
                    App.data5[i]=r.cost_display; App.data6[i]=r.request_date;
                    App.data7[i]=r.priority_display; App.data8[i]=r.status_display;
                }

                App.ReportName = App.rep_hed1;
                // The preview is themed to match the page and then shown modally; the status line
                // changes only after it closes.
                var preview = new Tools.PrintPreviewWindow("Store_code", App.rep_hed1);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
                UpdateStatus(ar ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── مساعدة / إغلاق / تحديث ──────────────────────────────────────
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window is modal and owned by the window hosting this page.
            var win = new Windows.TrainingReqHelpWindow(_language) { Owner = Window.GetWindow(this) };
            win.ShowDialog();
        }
        /// <summary>
        /// Minimize only collapses this control; nothing is closed or reloaded.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // When the host window is desktop, closing goes through its CloseCurrentPage;
            // otherwise a ContentControl parent simply drops this control as its Content.
            if (Window.GetWindow(this) is desktop m) m.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored so the status text and the success or failure indicator color
        /// are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool isSuccess)
        {
            try { Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text       = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Stores the mode, paints mainGrid directly and replaces brushes under fixed keys in this
        /// control's Resources; status and priority badges are not affected because their brushes
        /// are built in LoadData.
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
        /// Parses a #RRGGBB string through ColorConverter; text it cannot parse makes it throw.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Right-to-left flow for Arabic mirrors the layout of every child element.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text    = ar ? "طلبات التدريب"        : "Training Requests";
            txtPageSubtitle.Text = ar ? "إدارة طلبات التدريب والموافقات" : "Manage training requests & approvals";
            lblKAll.Text         = ar ? "الإجمالي"   : "Total";
            lblKPending.Text     = ar ? "قيد الانتظار" : "Pending";
            lblKApproved.Text    = ar ? "موافق"       : "Approved";
            lblKRejected.Text    = ar ? "مرفوض"       : "Rejected";
            lblKCompleted.Text   = ar ? "مكتمل"       : "Completed";
            lblKCost.Text        = ar ? "إجمالي التكلفة" : "Total Cost";
            txtAddBtn.Text       = ar ? "طلب جديد"    : "New Request";
            txtApproveBtn.Text   = ar ? "موافقة"      : "Approve";
            txtRejectBtn.Text    = ar ? "رفض"         : "Reject";
            txtSearch.ToolTip    = ar ? "بحث بالاسم أو الكود" : "Search by name or code";
            colCode.Header       = ar ? "الرقم"        : "Code";
            colEmp.Header        = ar ? "الموظف"       : "Employee";
            colCourse.Header     = ar ? "الدورة المطلوبة" : "Requested Course";
            colCategory.Header   = ar ? "التصنيف"      : "Category";
            colCost.Header       = ar ? "التكلفة"      : "Cost";
            colDate.Header       = ar ? "التاريخ"      : "Date";
            colPriority.Header   = ar ? "الأولوية"     : "Priority";
            colStatus.Header     = ar ? "الحالة"       : "Status";
            txtEmpty.Text        = ar ? "لا توجد طلبات" : "No requests";
            // Ready is only the first text shown, since the constructor calls LoadData next and
            // its load or error message replaces it.
            txtStatus.Text       = ar ? "جاهز"         : "Ready";
        }
    }
}
