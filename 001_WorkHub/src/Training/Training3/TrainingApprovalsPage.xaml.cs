/*
 * Shows training requests whose status is Approved or Rejected, with totals, filters, paging and
 * printing. The constructor checks the edit permission, localizes the labels, applies the theme,
 * fills the department and approver lists and then loads every decided request into `_allRows`.
 * `ApplyFilters` is the one path to the grid: each search, list, status-zone and paging handler
 * changes the filter or page fields and then calls it to rebuild `_filteredRows` and the visible
 * page. The KPI figures are taken from `_allRows`, so filtering does not change them. Printing
 * copies the filtered rows into the report fields on `App` and opens a modal preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Training.Training3
{
    // ─────────────────────────────────────────
    //  TRAINING Approvals Page
    //  عرض طلبات الموافقة والرفض
    // ─────────────────────────────────────────
    public partial class TrainingApprovalsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language index read once at construction: 0 selects Arabic text, right-to-left layout
        /// and the Arabic name columns; any other value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Every decided request from the last load, newest decision first; only `LoadData`
        /// replaces it.
        /// </summary>
        private List<ApprovalRow> _allRows = new();
        /// <summary>
        /// Rows passing the current search, department, approver and status filters, across all
        /// pages; printing uses this list, not the visible page.
        /// </summary>
        private List<ApprovalRow> _filteredRows = new();
        /// <summary>
        /// 1-based page number, kept in the range 1.._totalPages by `ApplyFilters` and the paging
        /// buttons.
        /// </summary>
        private int _currentPage = 1;
        private int _pageSize = 25;
        private int _totalPages = 1;
        /// <summary>
        /// Empty means no status filter; otherwise it holds the raw status ("Approved" or
        /// "Rejected") taken from a clicked zone's Tag.
        /// </summary>
        private string _statusFilter = "";

        // ══════════════════════════════════════════
        //  INIT
        // ══════════════════════════════════════════
        public TrainingApprovalsPage()
        {
            InitializeComponent();               // أول سطر
            // A user without edit rights on "training" gets the deny path, and the return skips
            // all loading, so none of the later setup runs.
            if (!Services.PermissionGate.CanEdit("training"))
            { Services.PermissionGate.DenyAndClose(this); return; }
            // Button permissions are applied on Loaded, when the control tree is fully built, not
            // in the constructor.
            Loaded += (_, __) => Services.PermissionGate.ApplyToButtons(this, "training");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Runs before `LoadData` so the "Ready" status it sets is replaced by the load result
            // message.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadFilters();
            LoadData();
        }

        // ══════════════════════════════════════════
        //  LOAD FILTERS
        // ══════════════════════════════════════════
        private void LoadFilters()
        {
            try
            {
                // Column names are picked from fixed literals by language, so only these two
                // values reach the interpolated SQL.
                string nameCol = _language == 0 ? "aname" : "ename";

                var dtD = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nameCol} as nm FROM departments   ORDER BY {nameCol}");
                // The first entry has Id 0, which `ApplyFilters` reads as "no department filter".
                var listD = new List<object> { new { Id = 0, Name = _language == 0 ? "— كل الأقسام —" : "— All Depts —" } };
                foreach (DataRow r in dtD.Rows)
                    listD.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["nm"]?.ToString() ?? "" });
                cmbDept.DisplayMemberPath = "Name"; cmbDept.SelectedValuePath = "Id";
                // Setting SelectedIndex here raises SelectionChanged before the page is loaded;
                // `Filter_Changed` ignores it through its IsLoaded check.
                cmbDept.ItemsSource = listD; cmbDept.SelectedIndex = 0;

                string approverNameCol = _language == 0 ? "name" : "name";
                // Only users who have approved or rejected at least one request are listed, one
                // entry each because of DISTINCT.
                var dtA = DatabaseHelper.ExecuteQuery(
                    $@"
                    SELECT DISTINCT u.code, u.{approverNameCol} as nm
                    FROM training_requests r
                    JOIN pass u ON r.approved_by=u.code
                    WHERE  r.status IN ('Approved','Rejected')
                    ORDER BY nm ");
                // Id 0 is the "all approvers" sentinel, the same convention as the department
                // list.
                var listA = new List<object> { new LookupOption { Id = 0, Name = _language == 0 ? "— كل المعتمدين —" : "— All Approvers —" } };
                foreach (DataRow r in dtA.Rows)
                    listA.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["nm"]?.ToString() ?? "" });
                cmbApprover.DisplayMemberPath = "Name"; cmbApprover.SelectedValuePath = "Id";
                cmbApprover.ItemsSource = listA; cmbApprover.SelectedIndex = 0;
            }
            catch { }
        }

        // ══════════════════════════════════════════
        //  LOAD DATA
        // ══════════════════════════════════════════
        private void LoadData()
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // LEFT JOINs keep a request even when its employee, department or approving user
                // has no row; ISNULL turns those missing names into empty strings.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT r.Id, r.request_code, r.course_name, r.estimated_cost,
                           r.status, r.request_date, r.approval_date, r.approved_by,
                           ISNULL(e.{empNameCol},'') as emp_name, ISNULL(d.{nameCol},'') as dept_name,
                           e.dept_id, ISNULL(u.name,'') as approver_name
                    FROM training_requests r
                    LEFT JOIN employees e ON r.emp_id=e.emp_code
                    LEFT JOIN departments d ON e.dept_id=d.code
                    LEFT JOIN pass u ON r.approved_by = u.code
                    WHERE   r.status IN ('Approved','Rejected')
                    ORDER BY r.approval_date DESC");

                // A new list is built, not cleared in place, so a failing query leaves the earlier
                // rows untouched.
                _allRows = new List<ApprovalRow>();

                foreach (DataRow r in dt.Rows)
                {
                    string rawStatus = r["status"]?.ToString() ?? "";
                    // NULL cost becomes 0, which shows as "—" and adds nothing to the approved
                    // cost total.
                    decimal cost = r["estimated_cost"] != DBNull.Value ? Convert.ToDecimal(r["estimated_cost"]) : 0;
                    DateTime? reqD = r["request_date"] == DBNull.Value ? null : Convert.ToDateTime(r["request_date"]);
                    DateTime? aprD = r["approval_date"] == DBNull.Value ? null : Convert.ToDateTime(r["approval_date"]);

                    // Turns the raw status into localized text plus badge background and
                    // foreground brushes for the grid.
                    var (statusDisp, bg, fg) = GetStatusStyle(rawStatus);

                    _allRows.Add(new ApprovalRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        request_code = r["request_code"]?.ToString() ?? "",
                        emp_name = r["emp_name"]?.ToString() ?? "",
                        dept_name = r["dept_name"]?.ToString() ?? "",
                        course_name = r["course_name"]?.ToString() ?? "",
                        estimated_cost = cost,
                        cost_display = cost > 0 ? cost.ToString("N0") : "—",
                        request_date = reqD?.ToString("yyyy-MM-dd") ?? "—",
                        approved_date = aprD?.ToString("yyyy-MM-dd") ?? "—",
                        approver_name = r["approver_name"]?.ToString() ?? "",
                        approver_id = r["approved_by"] != DBNull.Value ? Convert.ToInt32(r["approved_by"]) : 0,
                        status_raw = rawStatus,
                        status_display = statusDisp,
                        status_bg = bg,
                        status_fg = fg,
                        dept_id = r["dept_id"] != DBNull.Value ? Convert.ToInt32(r["dept_id"]) : 0
                    });
                }

                // KPIs are refreshed first because they depend only on `_allRows`; `ApplyFilters`
                // then rebuilds the grid from the same rows.
                UpdateKPIs();
                ApplyFilters();
                UpdateStatus(_language == 0
                    ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ══════════════════════════════════════════
        //  STATUS STYLE
        // ══════════════════════════════════════════
        private (string, SolidColorBrush, SolidColorBrush) GetStatusStyle(string status) => status switch
        {
            "Approved" => (_language == 0 ? "موافق" : "Approved", ToBrush("#DCFCE7"), ToBrush("#166534")),
            "Rejected" => (_language == 0 ? "مرفوض" : "Rejected", ToBrush("#FEE2E2"), ToBrush("#991B1B")),
            _ => (status, ToBrush("#F1F5F9"), ToBrush("#475569"))
        };

        // ══════════════════════════════════════════
        //  UPDATE KPI
        // ══════════════════════════════════════════
        private void UpdateKPIs()
        {
            // All counts come from the unfiltered rows, so the cards keep their values while the
            // user filters.
            int total = _allRows.Count;
            int approved = _allRows.Count(r => r.status_raw == "Approved");
            int rejected = _allRows.Count(r => r.status_raw == "Rejected");

            txtKAll.Text = total.ToString();
            txtTotalCount.Text = total.ToString();
            txtKApproved.Text = approved.ToString();
            txtKRejected.Text = rejected.ToString();
            // Rounded to a whole percent: 7 approved of 9 gives 77.78, shown as "78%"; with no
            // rows the card shows "—".
            txtKApprRate.Text = total > 0 ? $"{approved * 100.0 / total:F0}%" : "—";

            // Adds estimated costs of approved requests only; rejected costs are left out.
            decimal sum = _allRows.Where(r => r.status_raw == "Approved").Sum(r => r.estimated_cost);
            txtKApprovedCost.Text = sum.ToString("N0");
        }

        // ══════════════════════════════════════════
        //  APPLY FILTERS
        // ══════════════════════════════════════════
        private void ApplyFilters()
        {
            // Matching ignores case by lowering both sides; an empty or whitespace-only box turns
            // the text filter off.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            // SelectedValue is read through the "Id" path; anything not an int, including no
            // selection, counts as 0 and disables that filter.
            int deptF = cmbDept.SelectedValue is int d ? d : 0;
            int apprF = cmbApprover.SelectedValue is int a ? a : 0;

            // All four conditions must hold; each one is skipped when its filter is empty or 0, so
            // with no filters every row passes.
            _filteredRows = _allRows.Where(r =>
                (string.IsNullOrEmpty(search) ||
                  r.emp_name.ToLower().Contains(search) ||
                  r.course_name.ToLower().Contains(search) ||
                  r.request_code.ToLower().Contains(search)) &&
                (deptF <= 0 || r.dept_id == deptF) &&
                (apprF <= 0 || r.approver_id == apprF) &&
                (string.IsNullOrEmpty(_statusFilter) || r.status_raw == _statusFilter)
            ).ToList();

            // Page count is at least 1 even with no matches: 60 rows at 25 per page gives
            // ceil(2.4) = 3 pages, and 0 rows gives 1.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // A filter that shrinks the result can leave the page past the end, so it is pulled
            // back to the last page.
            if (_currentPage > _totalPages) _currentPage = _totalPages;

            // With page 3 of size 25 this skips 50 rows and shows rows 50 to 59 of a 60-row
            // result.
            dgApprovals.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        // ══════════════════════════════════════════
        //  EVENTS
        // ══════════════════════════════════════════
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e)
        {
            // Typing clears any status zone selection and returns to page 1 before filtering
            // again.
            _statusFilter = ""; _currentPage = 1; ApplyFilters();
        }
        private void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Skips selection events raised while the lists are filled in the constructor, before
            // `LoadData` has run.
            if (!IsLoaded) return;
            _statusFilter = ""; _currentPage = 1; ApplyFilters();
        }

        private void Zone_Click(object sender, MouseButtonEventArgs e)
        {
            // A sender that is not a Border, or has no Tag, is treated as "All".
            var tag = (sender as Border)?.Tag?.ToString() ?? "All";
            _statusFilter = tag == "All" ? "" : tag;
            _currentPage = 1;
            ApplyFilters();
        }

        private void BtnClearFilters_Click(object sender, RoutedEventArgs e)
        {
            // Each reset can raise its own change handler; the final `ApplyFilters` leaves the
            // grid in the fully cleared state anyway.
            txtSearch.Text = ""; cmbDept.SelectedIndex = 0; cmbApprover.SelectedIndex = 0;
            _statusFilter = ""; _currentPage = 1; ApplyFilters();
        }

        private void PageSize_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            // The page size is parsed from the selected item's text, with "25" when there is no
            // item or content.
            _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25");
            _currentPage = 1; ApplyFilters();
        }
        private void BtnFirst_Click(object sender, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void BtnPrev_Click(object sender, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object sender, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        /// <summary>
        /// Uses the page count from the last `ApplyFilters`, which is always at least 1.
        /// </summary>
        private void BtnLast_Click(object sender, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks the filtered list, so printing is refused when the filters match nothing
                // even if rows are loaded.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات للطباعة" : "No data to print", false); return; }
                bool ar = _language == 0;
                // The report is handed over through shared fields on `App`; every column, width
                // and data array is reset here so values left by an earlier report do not carry
                // over.
                App.doc_orin = "1";
                App.rep_hed1 = ar ? "سجل الموافقات" : "Training Approvals Log";
                // The subtitle reuses the KPI card texts, so it shows totals for all loaded rows,
                // not only the filtered ones.
                App.rep_sub_hed1 = ar ? $"موافق: {txtKApproved.Text} | مرفوض: {txtKRejected.Text} | نسبة الموافقة: {txtKApprRate.Text}"
                                            : $"Approved: {txtKApproved.Text} | Rejected: {txtKRejected.Text} | Rate: {txtKApprRate.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int _pw = 1; _pw <= 9; _pw++) App.rep_cols_w[_pw] = 0;
                for (int _pw = 0; _pw <= 20; _pw++) { App.ssrep_cols_w[_pw] = 0; App.ssrep_cols_h[_pw] = -30; App.srep_cols[_pw] = ""; }
                for (int _pw = 0; _pw <= 2; _pw++) { App.rep_cols_l[_pw] = 0; App.rep_cols_wl[_pw] = 0; App.rep_cols_l2[_pw] = 0; App.rep_cols_wl2[_pw] = 0; }
                for (int _pw = 1; _pw <= 6; _pw++) App.rep_cols_h[_pw] = 0;
                // Eight columns are used; slots from index 9 to 26 get a width of 0 and a height
                // value of -10.
                int repCount = 9;
                App.rep_cols[1] = ar ? "الرقم" : "Code"; App.rep_cols[2] = ar ? "الموظف" : "Employee";
                App.rep_cols[3] = ar ? "الدورة" : "Course"; App.rep_cols[4] = ar ? "التكلفة" : "Cost";
                App.rep_cols[5] = ar ? "تاريخ الطلب" : "Req Date"; App.rep_cols[6] = ar ? "تاريخ القرار" : "Decision";
                App.rep_cols[7] = ar ? "المعتمد" : "Approver"; App.rep_cols[8] = ar ? "القرار" : "Status";
                // Employee and course get width 4 and the other columns width 2.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 4;
                App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2;
                for (int _i = repCount; _i <= 26; _i++) { App.rep_cols_h[_i] = -10; App.rep_cols_w[_i] = 0; }
                // Arrays are one slot longer than the row count; the extra last slot is left null.
                int rows = _filteredRows.Count + 1;
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows];
                App.data4 = new string[rows]; App.data5 = new string[rows]; App.data6 = new string[rows];
                App.data7 = new string[rows]; App.data8 = new string[rows]; App.data9 = new string[rows];
                App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows];
                App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows];
                App.data19 = new string[rows]; App.data20 = new string[rows]; App.data21 = new string[rows];
                App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows]; App.datasignature3 = new string[rows];
                App.datasignature4 = new string[rows]; App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows]; App.datasignature9 = new string[rows];
                App.datasignature10 = new string[rows]; App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows];
                App.datalast4 = new string[rows]; App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows]; App.datalast9 = new string[rows];
                App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows]; App.data_Fore_color = new System.Drawing.Color[rows];
                // Copies every filtered row, not just the visible page, using the display strings
                // already shown in the grid.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    App.data1[i] = r.request_code; App.data2[i] = r.emp_name; App.data3[i] = r.course_name;
                    App.data4[i] = r.cost_display; App.data5[i] = r.request_date; App.data6[i] = r.approved_date;
                    App.data7[i] = r.approver_name; App.data8[i] = r.status_display;
                }
                App.ReportName = App.rep_hed1;
                var p = new PrintPreviewWindow("Store_code", App.rep_hed1);
                // The preview gets the page's current theme and runs modally, so the status
                // message appears after it closes.
                p.ApplyTheme(_isDarkMode); p.ShowDialog();
                UpdateStatus(ar ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Reloads rows and KPIs but not the department and approver lists, which were filled once
        /// in the constructor.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var help = new Work_Hub.Windows.TrainingApprovalsHelpWindow(_language);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        /// <summary>
        /// Only hides the control; its data and filter state stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside a `desktop` window the page is closed through that window; otherwise it is
            // detached from a ContentControl parent, if it has one.
            if (Window.GetWindow(this) is desktop dw) { dw.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool isSuccess)
        {
            // The toast is wrapped in its own try so a failure there still lets the status bar
            // text and indicator update.
            try { Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (System.Windows.Media.Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        // ── IThemeable ──
        public void ApplyTheme(bool isDarkMode)
        {
            // Records the mode so the print preview opened later uses the same theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                // Brushes are replaced under fixed keys in this control's own resource dictionary,
                // so the change applies within this page only.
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
                Resources["CardBackgroundBrush"] = new SolidColorBrush(System.Windows.Media.Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// ConvertFromString accepts "#RRGGBB" strings; every call here passes a fixed literal.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) =>
            new((System.Windows.Media.Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic flips the whole control to right-to-left, which also mirrors the grid and
            // paging buttons.
            this.FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "سجل الموافقات" : "Training Approvals";
            txtPageSubtitle.Text = ar ? "سجل الطلبات التي تمت الموافقة عليها أو رفضها" : "History of approved & rejected requests";
            lblKAll.Text = ar ? "الإجمالي" : "Total";
            lblKApproved.Text = ar ? "موافق عليه" : "Approved";
            lblKRejected.Text = ar ? "مرفوض" : "Rejected";
            lblKApprRate.Text = ar ? "نسبة الموافقة" : "Approval Rate";
            lblKApprovedCost.Text = ar ? "تكلفة الموافق" : "Approved Cost";
            txtSearch.ToolTip = ar ? "بحث بالاسم أو الكود أو الدورة" : "Search by name, code or course";
            colCode.Header = ar ? "الرقم" : "Code";
            colEmp.Header = ar ? "الموظف" : "Employee";
            colDept.Header = ar ? "القسم" : "Dept";
            colCourse.Header = ar ? "الدورة" : "Course";
            colCost.Header = ar ? "التكلفة" : "Cost";
            colReqDate.Header = ar ? "تاريخ الطلب" : "Req Date";
            colApprDate.Header = ar ? "تاريخ القرار" : "Decision Date";
            colApprover.Header = ar ? "المعتمد" : "Approver";
            colStatus.Header = ar ? "القرار" : "Decision";
            txtEmpty.Text = ar ? "لا توجد سجلات" : "No records";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
