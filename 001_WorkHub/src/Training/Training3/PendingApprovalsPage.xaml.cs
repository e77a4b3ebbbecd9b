/*
 * Shows training requests whose status is Pending, lets the user filter them, approve or reject
 * single requests or approve every displayed one, and print the displayed list. LoadData reads the
 * pending rows into _allRows with display text and priority brushes worked out up front.
 * UpdateKPIs then summarises all of those rows, and ApplyFilters narrows them into _filteredRows,
 * which feeds the grid, Approve All and printing. Approving or rejecting updates the database and
 * records the change through SyncService when one exists. Once the update has gone through,
 * LoadData runs again so handled requests drop out of the list. _language selects Arabic when 0
 * and English otherwise for every text, and UpdateStatus reports each outcome.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Training.Training3
{
    public partial class PendingApprovalsPage : UserControl, IThemeable
    {
        // ══════════════════════════════════════════════════════════════════
        // ١. الحقول
        // ══════════════════════════════════════════════════════════════════
        private readonly int _language;
        /// <summary>
        /// Kept current by ApplyTheme so the print preview opens in the same theme as the page.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or creating the service throws; every use
        /// checks for null and then skips change tracking.
        /// </summary>
        private readonly SyncService _syncService;

        /// <summary>
        /// Every pending request from the last LoadData, unfiltered; the KPI cards and the Id
        /// lookups behind the row buttons use this list.
        /// </summary>
        private List<PendingRow> _allRows = new List<PendingRow>();
        /// <summary>
        /// The subset shown in the grid; Approve All and printing act only on these rows, so they
        /// follow whatever search and filters are active.
        /// </summary>
        private List<PendingRow> _filteredRows = new List<PendingRow>();

        // ══════════════════════════════════════════════════════════════════
        // ٢. البانى
        // ══════════════════════════════════════════════════════════════════
        public PendingApprovalsPage()
        {
            InitializeComponent();
            // Without training edit permission the page is closed and the constructor stops here,
            // leaving every field at its default and loading nothing.
            if (!PermissionGate.CanEdit("training")) { PermissionGate.DenyAndClose(this); return; }
            // تطبيق الصلاحيات على الأزرار
            this.Loaded += (s,e2) => PermissionGate.ApplyToButtons(this, "training");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            try
            {
                // A failure to create the sync service is swallowed so the page still opens, just
                // without change tracking.
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Language is applied first so the combos and rows built next use the chosen texts;
            // LoadData must come after LoadFilters because ApplyFilters reads the combo
            // selections.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadFilters();
            LoadData();
        }

        // ══════════════════════════════════════════════════════════════════
        // ٣. تحميل الفلاتر
        // ══════════════════════════════════════════════════════════════════
        private void LoadFilters()
        {
            // If the department query fails, the department combo stays empty and its filter reads
            // as 0, yet the priority combo below is still filled because it sits outside this try.
            try
            {
                // The name column is one of two fixed literals chosen by language and is used both
                // to select and to sort.
                string nameCol = _language == 0 ? "aname" : "ename";
                var deptTable = DatabaseHelper.ExecuteQuery(
                    $"SELECT Id, {nameCol} as nm FROM departments ORDER BY {nameCol}");

                // The first entry has Id 0, which ApplyFilters treats as no department filter.
                var depts = new List<object> {
                    new LookupOption { Id = 0, Name = _language == 0 ? "— كل الأقسام —" : "— All Depts —" }
                };
                foreach (DataRow r in deptTable.Rows)
                    depts.Add(new LookupOption
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        Name = r["nm"]?.ToString() ?? ""
                    });

                cmbDept.DisplayMemberPath = "Name";
                cmbDept.SelectedValuePath = "Id";
                cmbDept.ItemsSource = depts;
                cmbDept.SelectedIndex = 0;
            }
            catch { }

            bool isAr = _language == 0;
            cmbPriority.DisplayMemberPath = "Name";
            cmbPriority.SelectedValuePath = "Val";
            // An empty Val means all priorities; the other values must match the priority text
            // stored in the database exactly, since filtering compares strings.
            cmbPriority.ItemsSource = new List<object> {
                new LookupOption { Val = "",       Name = isAr?"— كل الأولويات —":"— All Priorities —" },
                new LookupOption { Val = "High",   Name = isAr?"🔴 عالي":"🔴 High"   },
                new LookupOption { Val = "Normal", Name = isAr?"🔵 عادي":"🔵 Normal" },
                new LookupOption { Val = "Low",    Name = isAr?"⬜ منخفض":"⬜ Low"    }
            };
            cmbPriority.SelectedIndex = 0;
        }

        // ══════════════════════════════════════════════════════════════════
        // ٤. تحميل البيانات
        // ══════════════════════════════════════════════════════════════════
        private void LoadData()
        {
            try
            {
                string deptNameCol = _language == 0 ? "aname" : "ename";
                string empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // Only Pending requests are read. The CASE puts High first, Normal second and Low
                // or any other value third, with the oldest request date first inside each group.
                // The LEFT JOINs keep requests whose employee or department is missing, giving
                // empty names and a null dept_id.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT r.Id, r.request_code, r.course_name, r.estimated_cost,
                           r.priority, r.request_date,
                           ISNULL(e.{empNameCol},'') as emp_name, ISNULL(d.{deptNameCol},'') as dept_name, d.Id as dept_id
                    FROM training_requests r
                    LEFT JOIN employees e ON r.emp_id=e.emp_code
                    LEFT JOIN departments d ON e.dept_id=d.code
                    WHERE   r.status=N'Pending'
                    ORDER BY CASE r.priority WHEN 'High' THEN 1 WHEN 'Normal' THEN 2 ELSE 3 END,
                             r.request_date");

                // A fresh list replaces the old one, so requests approved or rejected since the
                // last load disappear.
                _allRows = new List<PendingRow>();

                foreach (DataRow row in dt.Rows)
                {
                    // A database NULL arrives as DBNull, whose ToString is empty, so such a row
                    // carries an empty priority and takes GetPriorityStyle's default branch.
                    string priority = row["priority"]?.ToString() ?? "Normal";
                    decimal cost = row["estimated_cost"] != DBNull.Value
                        ? Convert.ToDecimal(row["estimated_cost"]) : 0;
                    DateTime? reqDate = row["request_date"] != DBNull.Value
                        ? (DateTime?)Convert.ToDateTime(row["request_date"]) : null;
                    // Whole days since the request date. A request made three days before today
                    // gives 3; one made today gives 0 and a future one a negative number, and both
                    // of those show as a dash.
                    int days = reqDate.HasValue
                        ? (int)(DateTime.Today - reqDate.Value.Date).TotalDays : 0;

                    var (priLabel, bg, fg) = GetPriorityStyle(priority);

                    // Numeric cost and days are stored next to their display strings so the totals
                    // and the oldest-request card work on numbers. A cost of 0 or NULL shows as a
                    // dash, and 12500.4 shows as 12,500 under an English culture.
                    _allRows.Add(new PendingRow
                    {
                        Id = Convert.ToInt32(row["Id"]),
                        request_code = row["request_code"]?.ToString() ?? "",
                        emp_name = row["emp_name"]?.ToString() ?? "",
                        dept_name = row["dept_name"]?.ToString() ?? "",
                        course_name = row["course_name"]?.ToString() ?? "",
                        estimated_cost = cost,
                        cost_display = cost > 0 ? cost.ToString("N0") : "—",
                        request_date = reqDate?.ToString("yyyy-MM-dd") ?? "—",
                        days_val = days,
                        days_waiting = days > 0 ? days.ToString() : "—",
                        priority_raw = priority,
                        priority_display = priLabel,
                        priority_bg = bg,
                        priority_fg = fg,
                        dept_id = row["dept_id"] != DBNull.Value ? Convert.ToInt32(row["dept_id"]) : 0
                    });
                }

                // KPIs are computed from all rows before filtering, so the cards do not change
                // when the user filters.
                UpdateKPIs();
                ApplyFilters();
                UpdateStatus(_language == 0
                    ? $"{_allRows.Count} طلب معلق"
                    : $"{_allRows.Count} pending requests", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Maps the stored priority to a localized label with background and foreground brushes; an
        /// unrecognized value shows its raw text with the same brushes as Low.
        /// </summary>
        private (string label, SolidColorBrush bg, SolidColorBrush fg) GetPriorityStyle(string priority)
        {
            switch (priority)
            {
                case "High": return (_language==0?"عالي":"High",
                                     ToBrush("#FEE2E2"), ToBrush("#991B1B"));
                case "Normal": return (_language==0?"عادي":"Normal",
                                     ToBrush("#DBEAFE"), ToBrush("#1E40AF"));
                case "Low": return (_language==0?"منخفض":"Low",
                                     ToBrush("#F1F5F9"), ToBrush("#475569"));
                default: return (priority, ToBrush("#F1F5F9"), ToBrush("#475569"));
            }
        }

        private void UpdateKPIs()
        {
            txtKTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtKHigh.Text = _allRows.Count(r => r.priority_raw == "High").ToString();
            txtKNormal.Text = _allRows.Count(r => r.priority_raw == "Normal").ToString();
            txtKCost.Text = _allRows.Sum(r => r.estimated_cost).ToString("N0");
            // The row with the most waiting days counts as oldest. If the list is empty or no row
            // has waited a full day, the card shows a dash; Sum above gives 0 on an empty list.
            var oldest = _allRows.OrderByDescending(r => r.days_val).FirstOrDefault();
            txtKOldest.Text = oldest != null && oldest.days_val > 0
                ? (_language == 0 ? $"{oldest.days_val} يوم" : $"{oldest.days_val} days")
                : "—";
        }

        // ══════════════════════════════════════════════════════════════════
        // ٥. الفلترة
        // ══════════════════════════════════════════════════════════════════
        private void ApplyFilters()
        {
            // The search text is lower-cased here and each field is lower-cased below, so matching
            // ignores case: 'ali' matches an employee named 'Ali Hassan'.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            // SelectedValue is an int only when a department entry is selected; otherwise the
            // filter is 0, which, like the All entry, means no department filter.
            int deptF = cmbDept.SelectedValue is int ? (int)cmbDept.SelectedValue : 0;
            string prioF = cmbPriority.SelectedValue?.ToString() ?? "";

            _filteredRows = _allRows.Where(r =>
            {
                // A row passes the search when any of employee name, course name or request code
                // contains the text, and it must also pass the department and priority checks.
                if (!string.IsNullOrEmpty(search))
                    if (!r.emp_name.ToLower().Contains(search)
                     && !r.course_name.ToLower().Contains(search)
                     && !r.request_code.ToLower().Contains(search))
                        return false;
                if (deptF > 0 && r.dept_id != deptF) return false;
                if (!string.IsNullOrEmpty(prioF) && r.priority_raw != prioF) return false;
                return true;
            }).ToList();

            dgPending.ItemsSource = _filteredRows;
            // The empty message shows whenever nothing matches, whether no requests are pending or
            // the filters exclude them all.
            txtEmpty.Visibility = _filteredRows.Count == 0
                ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) => ApplyFilters();
        /// <summary>
        /// Selection changes raised while the constructor fills the combos arrive before the page
        /// is loaded and are skipped; LoadData applies the filters itself.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (IsLoaded) ApplyFilters(); }

        // ══════════════════════════════════════════════════════════════════
        // ٦. موافقة / رفض
        // ══════════════════════════════════════════════════════════════════
        private void BtnRowApprove_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the row Id as an int, and any other sender or tag does
            // nothing. The Id is looked up in _allRows, and the update itself goes by the request
            // code.
            if (!(sender is Button btn) || !(btn.Tag is int id)) return;
            var req = _allRows.FirstOrDefault(r => r.Id == id);
            if (req == null) return;
            if (MessageBox.Show(
                _language == 0 ? $"موافقة طلب '{req.emp_name}' — {req.course_name}؟"
                               : $"Approve '{req.emp_name}' — {req.course_name}?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes)
                ProcessAction(req.request_code, "Approved", _language == 0 ? "الموافقة" : "Approved");
        }

        /// <summary>
        /// Works like approval but sets Rejected after a warning-styled confirmation.
        /// </summary>
        private void BtnRowReject_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn) || !(btn.Tag is int id)) return;
            var req = _allRows.FirstOrDefault(r => r.Id == id);
            if (req == null) return;
            if (MessageBox.Show(
                _language == 0 ? $"رفض طلب '{req.emp_name}' — {req.course_name}؟"
                               : $"Reject '{req.emp_name}' — {req.course_name}?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Warning)
                == MessageBoxResult.Yes)
                ProcessAction(req.request_code, "Rejected", _language == 0 ? "الرفض" : "Rejected");
        }

        private void BtnApproveAll_Click(object sender, RoutedEventArgs e)
        {
            if (_filteredRows.Count == 0) return;
            if (MessageBox.Show(
                _language == 0 ? $"موافقة جميع الطلبات المعروضة ({_filteredRows.Count})؟"
                               : $"Approve all displayed requests ({_filteredRows.Count})?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            // Each row is updated on its own; a row whose update throws is skipped silently and
            // not counted, so ok can be lower than the number confirmed.
            int ok = 0;
            foreach (var r in _filteredRows)
            {
                try
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE training_requests
                        SET status=N'Approved', approved_by={App.UserCode},
                            approval_date=GETDATE(), Iding={App.UserCode},
                            pc_nm=N'{Environment.MachineName.Replace("'", "''")}'
                        WHERE request_code = N'{r.request_code.Replace("'", "''")}'");
                    if (_syncService != null)
                    {
                        // The same anonymous object, holding the request code and new status, is
                        // passed as both change arguments, and the record Id comes from the
                        // displayed row.
                        var change = new { request_code = r.request_code, status = "Approved" };
                        _syncService.TrackUpdate("training_requests", r.Id, change, change);
                    }
                    ok++;
                }
                catch { }
            }
            // Reloading happens once after the loop, so _filteredRows is not replaced while it is
            // being enumerated.
            LoadData();
            UpdateStatus(_language == 0 ? $"تمت الموافقة على {ok} طلب" : $"Approved {ok} requests", true);
        }

        /// <summary>
        /// Writes the new status, approver, approval time and machine name for one request code,
        /// with quotes in the text values doubled inside the SQL literals. The record Id for sync
        /// is read from _allRows before LoadData replaces that list, and falls back to 0 if the
        /// code is not found. After the reload the request is gone from the page because only
        /// Pending rows are read.
        /// </summary>
        private void ProcessAction(string reqCode, string newStatus, string label)
        {
            try
            {
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE training_requests
                    SET status=N'{newStatus}', approved_by={App.UserCode},
                        approval_date=GETDATE(), Iding={App.UserCode},
                        pc_nm=N'{Environment.MachineName.Replace("'", "''")}'
                    WHERE request_code = N'{reqCode.Replace("'", "''")}'");
                if (_syncService != null)
                {
                    var change = new { request_code = reqCode, status = newStatus };
                    int recId = _allRows.FirstOrDefault(r => r.request_code == reqCode)?.Id ?? 0;
                    _syncService.TrackUpdate("training_requests", recId, change, change);
                }
                LoadData();
                // The label is the action word passed by the caller, so in English 'Approved'
                // yields 'Approved done'.
                UpdateStatus(_language == 0 ? $"تم {label}" : $"{label} done", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ══════════════════════════════════════════════════════════════════
        // ٧. الطباعة
        // ══════════════════════════════════════════════════════════════════
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0)
                { UpdateStatus(_language == 0 ? "لا توجد بيانات للطباعة" : "No data to print", false); return; }

                bool isAr = _language == 0;
                // The report is handed to the preview through App's static fields, and all of them
                // are filled before the window is created.
                App.doc_orin = "1";
                App.rep_hed1 = isAr ? "الطلبات المعلقة" : "Pending Approvals";
                // The subtitle reuses the KPI card texts, so it summarises every pending request
                // rather than only the filtered rows being printed.
                App.rep_sub_hed1 = isAr
                    ? $"عالي: {txtKHigh.Text} | عادي: {txtKNormal.Text} | التكلفة: {txtKCost.Text}"
                    : $"High: {txtKHigh.Text} | Normal: {txtKNormal.Text} | Cost: {txtKCost.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // The shared column settings are reset first so values left by another report do
                // not carry over into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                int offset = 9;
                App.rep_cols[1] = isAr ? "الرقم" : "Code";
                App.rep_cols[2] = isAr ? "الموظف" : "Employee";
                App.rep_cols[3] = isAr ? "القسم" : "Dept";
                App.rep_cols[4] = isAr ? "الدورة" : "Course";
                App.rep_cols[5] = isAr ? "التكلفة" : "Cost";
                App.rep_cols[6] = isAr ? "التاريخ" : "Date";
                App.rep_cols[7] = isAr ? "أيام" : "Days";
                App.rep_cols[8] = isAr ? "الأولوية" : "Priority";
                // The relative widths of the eight columns add up to 20, with the employee column
                // widest at 5.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5;
                App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 4;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 1; App.rep_cols_w[8] = 2;
                // Columns from offset 9 through 26 are unused here and get zero width.
                for (int i = offset; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Every data array gets one slot more than the number of rows. Only the first
                // Count slots are filled, and columns 9 onward plus the signature and last-row
                // arrays stay empty.
                int bp = _filteredRows.Count + 1;
                App.data1 = new string[bp]; App.data2 = new string[bp]; App.data3 = new string[bp];
                App.data4 = new string[bp]; App.data5 = new string[bp]; App.data6 = new string[bp];
                App.data7 = new string[bp]; App.data8 = new string[bp]; App.data9 = new string[bp];
                App.data10 = new string[bp]; App.data11 = new string[bp]; App.data12 = new string[bp];
                App.data13 = new string[bp]; App.data14 = new string[bp]; App.data15 = new string[bp];
                App.data16 = new string[bp]; App.data17 = new string[bp]; App.data18 = new string[bp];
                App.data19 = new string[bp]; App.data20 = new string[bp]; App.data21 = new string[bp];
                App.data22 = new string[bp]; App.data23 = new string[bp]; App.data24 = new string[bp];
                App.data25 = new string[bp]; App.data26 = new string[bp];
                App.datasignature1 = new string[bp]; App.datasignature2 = new string[bp]; App.datasignature3 = new string[bp];
                App.datasignature4 = new string[bp]; App.datasignature5 = new string[bp]; App.datasignature6 = new string[bp];
                App.datasignature7 = new string[bp]; App.datasignature8 = new string[bp]; App.datasignature9 = new string[bp];
                App.datasignature10 = new string[bp]; App.datasignature11 = new string[bp]; App.datasignature12 = new string[bp];
                App.datasignature13 = new string[bp]; App.datasignature14 = new string[bp];
                App.datalast1 = new string[bp]; App.datalast2 = new string[bp]; App.datalast3 = new string[bp];
                App.datalast4 = new string[bp]; App.datalast5 = new string[bp]; App.datalast6 = new string[bp];
                App.datalast7 = new string[bp]; App.datalast8 = new string[bp]; App.datalast9 = new string[bp];
                App.datalast10 = new string[bp]; App.datalast11 = new string[bp]; App.datalast12 = new string[bp];
                App.datalast13 = new string[bp]; App.datalast14 = new string[bp];
                App.data_back_color = new System.Drawing.Color[bp];
                App.data_Fore_color = new System.Drawing.Color[bp];

                // Printed values are the same display strings as in the grid, so dashes appear for
                // a missing cost, date or waiting time.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var row = _filteredRows[i];
                    App.data1[i] = row.request_code;
                    App.data2[i] = row.emp_name;
                    App.data3[i] = row.dept_name;
                    App.data4[i] = row.course_name;
                    App.data5[i] = row.cost_display;
                    App.data6[i] = row.request_date;
                    App.data7[i] = row.days_waiting;
                    App.data8[i] = row.priority_display;
                }

                App.ReportName = App.rep_hed1;
                var win = new Tools.PrintPreviewWindow("Store_code", App.rep_hed1);
                win.ApplyTheme(_isDarkMode);
                // ShowDialog blocks until the preview closes, so the status message appears
                // afterwards.
                win.ShowDialog();
                UpdateStatus(isAr ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var win = new Windows.PendingApprHelpWindow(_language);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        /// <summary>
        /// Hides this page only; the hosting window stays as it is.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // A desktop host closes the page through its own method; otherwise a ContentControl
            // parent drops it, and with neither host nothing happens.
            if (Window.GetWindow(this) is desktop d)
                d.CloseCurrentPage();
            else if (Parent is ContentControl cc)
                cc.Content = null;
        }

        // ══════════════════════════════════════════════════════════════════
        // ٨. الحالة والثيم
        // ══════════════════════════════════════════════════════════════════
        private void UpdateStatus(string msg, bool isSuccess)
        {
            // A failing toast is ignored so the status text and indicator below are still set.
            try { Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Public through IThemeable so the host can switch themes; replacing the entries in this
        /// control's Resources gives elements that look up these keys the new brushes.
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
        /// ColorConverter throws on a string it cannot parse; every caller here passes a fixed hex
        /// string.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            // Flow direction is flipped for Arabic so the whole layout mirrors.
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = isAr ? "الطلبات المعلقة" : "Pending Approvals";
            txtPageSubtitle.Text = isAr ? "طلبات التدريب بانتظار الموافقة" : "Training requests awaiting approval";
            lblKTotal.Text = isAr ? "إجمالي المعلق" : "Total Pending";
            lblKHigh.Text = isAr ? "أولوية عالية" : "High Priority";
            lblKNormal.Text = isAr ? "أولوية عادية" : "Normal Priority";
            lblKCost.Text = isAr ? "التكلفة المقدرة" : "Estimated Cost";
            lblKOldest.Text = isAr ? "أقدم طلب" : "Oldest Request";
            txtSearch.ToolTip = isAr ? "بحث بالاسم أو الدورة" : "Search by name or course";
            txtApproveAllBtn.Text = isAr ? "موافقة الكل" : "Approve All";
            colCode.Header = isAr ? "الرقم" : "Code";
            colEmp.Header = isAr ? "الموظف" : "Employee";
            colDept.Header = isAr ? "القسم" : "Department";
            colCourse.Header = isAr ? "الدورة المطلوبة" : "Requested Course";
            colCost.Header = isAr ? "التكلفة" : "Cost";
            colDate.Header = isAr ? "التاريخ" : "Date";
            colDays.Header = isAr ? "أيام" : "Days";
            colPriority.Header = isAr ? "الأولوية" : "Priority";
            colActions.Header = isAr ? "إجراء" : "Action";
            txtEmpty.Text = isAr ? "🎉 لا توجد طلبات معلقة" : "🎉 No pending requests";
            // This Ready text is soon replaced by the count or error that LoadData reports.
            txtStatus.Text = isAr ? "جاهز" : "Ready";
        }
    }
}
