/*
 * Shows employee bonus records in a paged, filterable grid, with add, edit, approve, delete and
 * print actions in Arabic or English. LoadData reads every bonus joined to its employee into
 * _allRows and turns each row into a display-ready BonusRow. UpdateStats counts over the full
 * list, and ApplyFilters narrows it into _filteredRows and shows one page in dgMain. Each action
 * that changes the database writes to the table, records the change through SyncService when one
 * exists, then calls LoadData again, so the stats, filters and page are rebuilt from fresh data.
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
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;
using Work_Hub.Interfaces;
using Work_Hub.Helpers;

namespace Work_Hub.Payroll.Payroll2
{
    public partial class BonusesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language index read once from App; 0 selects Arabic text and right-to-left layout, and
        /// any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws, so every sync call below
        /// checks for null first and the page works without syncing.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Guards ApplyFilters; it is false until InitializeComponent has finished, so change
        /// handlers raised while the XAML loads do not filter against half-built controls.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Every bonus from the last load, in database order; the stat cards and later filtering
        /// both read from it.
        /// </summary>
        private List<BonusRow> _allRows = new();
        /// <summary>
        /// The subset that matches the current search and filters, across all pages; printing uses
        /// this whole list, not just the visible page.
        /// </summary>
        private List<BonusRow> _filteredRows = new();
        /// <summary>
        /// One-based page index, clamped into 1.._totalPages by ApplyFilters.
        /// </summary>
        private int _currentPage = 1;
        private int _pageSize = 25;
        /// <summary>
        /// Recomputed on each filter pass and never below 1, so an empty result still shows page 1
        /// of 1.
        /// </summary>
        private int _totalPages = 1;

        public BonusesPage()
        {
            InitializeComponent();
            _loaded = true;
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor stops here, so no language, theme or data is
            // applied and the page stays as the XAML built it.
            if (!Services.PermissionGate.RequireAccess(this, "payroll", true))
            {
                return;
            }
            // Button permissions are applied on Loaded rather than here, after the visual tree
            // with its buttons exists.
            Loaded += delegate
            {
                Services.PermissionGate.ApplyToButtons(this, "payroll");
            };
            // Any failure while building the sync service is swallowed, leaving _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // Language runs before LoadData because the filter combo items and column headers it
            // sets are read later by ApplyFilters and printing.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        /// <summary>
        /// Reloads all bonuses, rebuilds _allRows, refreshes the stats and the current page, and
        /// reports the row count or the exception message on the status bar.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // The name column follows the UI language; the SQL ISNULL then falls back to the
                // Arabic name and finally to an empty string.
                string nameCol = (_language == 0) ? "e.full_name_ar" : "e.full_name_en";
                // The inner join matches bonuses.emp_id against employees.emp_code, so a bonus
                // with no matching employee is left out of the list; newest bonus_date comes
                // first.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT b.Id, b.emp_id, e.emp_code,
                        ISNULL({nameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(b.bonus_code,'') AS bonus_code,
                        ISNULL(b.bonus_type,'Other') AS bonus_type,
                        ISNULL(b.amount, 0) AS amount,
                        b.bonus_date, b.payroll_month,
                        ISNULL(b.reason,'') AS reason,
                        ISNULL(b.is_taxable, 1) AS is_taxable,
                        ISNULL(b.applied_to_payroll, 0) AS applied_to_payroll,
                        ISNULL(b.status, 'Pending') AS status
                    FROM bonuses b
                    INNER JOIN employees e ON b.emp_id = e.emp_code
                   
                    ORDER BY b.bonus_date DESC");

                // Cleared in place rather than replaced, so a failed query above leaves the
                // previous rows untouched.
                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    // Status and type feed both the raw fields used for filtering and the
                    // translated display and color fields built below.
                    string statusDb = r["status"]?.ToString() ?? "Pending";
                    string typeDb = r["bonus_type"]?.ToString() ?? "Other";
                    // Payroll month stays nullable; a NULL shows as an empty
                    // payroll_month_display, otherwise it is formatted as year-month only, such as
                    // "2025-03".
                    DateTime? payMonth = r["payroll_month"] != DBNull.Value ? Convert.ToDateTime(r["payroll_month"]) : null;

                    _allRows.Add(new BonusRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        emp_id = r["emp_id"]?.ToString()?.Trim() ?? "",
                        emp_code = r["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = r["emp_name"]?.ToString()?.Trim() ?? "",
                        bonus_code = r["bonus_code"]?.ToString()?.Trim() ?? "",
                        bonus_type = typeDb,
                        type_display = GetTypeDisplay(typeDb),
                        amount = r["amount"] != DBNull.Value ? Convert.ToDecimal(r["amount"]) : 0,
                        bonus_date = r["bonus_date"] != DBNull.Value ? Convert.ToDateTime(r["bonus_date"]) : null,
                        payroll_month = payMonth,
                        payroll_month_display = payMonth.HasValue ? payMonth.Value.ToString("yyyy-MM") : "",
                        reason = r["reason"]?.ToString()?.Trim() ?? "",
                        is_taxable = r["is_taxable"] != DBNull.Value && Convert.ToBoolean(r["is_taxable"]),
                        applied_to_payroll = r["applied_to_payroll"] != DBNull.Value && Convert.ToBoolean(r["applied_to_payroll"]),
                        status = statusDb,
                        status_display = GetStatusDisplay(statusDb),
                        status_bg = new SolidColorBrush(GetStatusColor(statusDb, true)),
                        status_fg = new SolidColorBrush(GetStatusColor(statusDb, false))
                    });
                }
                // Stats come before filtering because they always describe every loaded row,
                // whatever the search or filters are.
                UpdateStats();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} مكافأة" : $"Loaded {_allRows.Count} bonuses", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Arabic mode maps the four known type codes to labels; an unknown code, and any code in
        /// English mode, is shown as stored.
        /// </summary>
        private string GetTypeDisplay(string t) => _language == 0 ? t switch { "Performance" => "أداء", "Annual" => "سنوية", "Project" => "مشروع", "Other" => "أخرى", _ => t } : t;
        /// <summary>
        /// Same approach as the type labels: the three known statuses are translated for Arabic,
        /// and anything else is shown raw.
        /// </summary>
        private string GetStatusDisplay(string s) => _language == 0 ? s switch { "Pending" => "قيد الانتظار", "Approved" => "معتمد", "Paid" => "مدفوع", _ => s } : s;
        /// <summary>
        /// Returns a background or a foreground color for a status pill; statuses outside the three
        /// known ones get the default pair.
        /// </summary>
        private Color GetStatusColor(string s, bool bg) => s switch
        {
            "Pending" => bg ? (Color)ColorConverter.ConvertFromString("#FEF3C7") : (Color)ColorConverter.ConvertFromString("#92400E"),
            "Approved" => bg ? (Color)ColorConverter.ConvertFromString("#DCFCE7") : (Color)ColorConverter.ConvertFromString("#166534"),
            "Paid" => bg ? (Color)ColorConverter.ConvertFromString("#DBEAFE") : (Color)ColorConverter.ConvertFromString("#1E40AF"),
            _ => bg ? (Color)ColorConverter.ConvertFromString("#F1F5F9") : (Color)ColorConverter.ConvertFromString("#64748B"),
        };

        /// <summary>
        /// Total and the Approved and Pending counts cover all rows; the amount sums every row
        /// whose status is not "Rejected" and is shown with no decimals, so amounts 1500.75 and 200
        /// show as "1,701".
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatApproved.Text = _allRows.Count(r => r.status == "Approved").ToString();
            txtStatPending.Text = _allRows.Count(r => r.status == "Pending").ToString();
            txtStatTotalAmount.Text = _allRows.Where(r => r.status != "Rejected").Sum(r => r.amount).ToString("N0");
        }

        /// <summary>
        /// Filters _allRows, clamps the page and binds one page slice to the grid; every paging,
        /// search and filter handler ends here.
        /// </summary>
        private void ApplyFilters()
        {
            if (!_loaded) return;
            // The search is trimmed and lower-cased once, then matched as a substring against
            // lower-cased name, employee code and reason; an empty search matches everything.
            string s = txtSearch.Text?.Trim().ToLower() ?? "";
            // Type and status filters come from the Tag of the selected combo item; no selection
            // or no Tag counts as "All".
            string tf = (cmbBonusType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            string sf = (cmbStatusFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";

            _filteredRows = _allRows.Where(r =>
            {
                if (!string.IsNullOrEmpty(s) && !r.emp_name.ToLower().Contains(s) && !r.emp_code.ToLower().Contains(s) && !r.reason.ToLower().Contains(s)) return false;
                if (tf != "All" && r.bonus_type != tf) return false;
                if (sf != "All" && r.status != sf) return false;
                return true;
            }).ToList();

            // Page count is rounded up: 60 matches at 25 per page gives ceil(2.4) = 3 pages, and 0
            // matches gives Max(1, 0) = 1.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // Keeps the current page in range when a filter shrinks the result, so it never points
            // past the last page.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // For page 3 of 60 matches at size 25 this skips 50 and takes 25, which shows the last
            // 10 rows.
            dgMain.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} مكافأة" : $"{_filteredRows.Count} bonuses";
        }

        /// <summary>
        /// An empty bonus code opens the editor for a new bonus; the list reloads only when the
        /// dialog returns true.
        /// </summary>
        private void BtnAdd_Click(object s, RoutedEventArgs e)
        {
            var w = new AddBonusWindow(_language, "");
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            if (w.ShowDialog() == true) LoadData();
        }

        /// <summary>
        /// Paid bonuses are blocked before the editor opens; any other status can be edited through
        /// its bonus_code.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is BonusRow row)
            {
                if (row.status == "Paid") { UpdateStatus(_language == 0 ? "لا يمكن تعديل مكافأة مدفوعة" : "Cannot edit paid bonus", false); return; }
                var w = new AddBonusWindow(_language, row.bonus_code);
                w.ApplyTheme(_isDarkMode);
                w.Owner = Window.GetWindow(this);
                if (w.ShowDialog() == true) LoadData();
            }
        }

        /// <summary>
        /// Does the same as the Edit button, so changes to the edit rules must be made in both
        /// handlers.
        /// </summary>
        private void DgMain_DoubleClick(object s, MouseButtonEventArgs e)
        {
            if (dgMain.SelectedItem is BonusRow row)
            {
                if (row.status == "Paid") { UpdateStatus(_language == 0 ? "لا يمكن تعديل مكافأة مدفوعة" : "Cannot edit paid bonus", false); return; }
                var w = new AddBonusWindow(_language, row.bonus_code);
                w.ApplyTheme(_isDarkMode);
                w.Owner = Window.GetWindow(this);
                if (w.ShowDialog() == true) LoadData();
            }
        }

        /// <summary>
        /// Only a Pending bonus can be approved, and only after the user confirms a prompt that
        /// shows the name and the amount to two decimals.
        /// </summary>
        private void BtnApprove_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is BonusRow row)
            {
                if (row.status != "Pending") { UpdateStatus(_language == 0 ? "المكافأة ليست قيد الانتظار" : "Bonus not pending", false); return; }
                string msg = _language == 0 ? $"اعتماد مكافأة '{row.emp_name}' بمبلغ {row.amount:N2}؟" : $"Approve bonus for '{row.emp_name}' {row.amount:N2}?";
                if (!msk_ask.Show(msg)) return;
                try
                {
                    // Besides the status, the update stamps App.UserCode into approved_by and
                    // Iding and the machine name into pc_nm; the bonus_code has its single quotes
                    // doubled before it goes into the SQL literal.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE bonuses SET
                        status=N'Approved', approved_by={App.UserCode},
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE bonus_code='{row.bonus_code.Replace("'", "''")}'");
                    // The sync record is keyed by bonus_code with 0 as the id, and passes the same
                    // object as both values.
                    if (_syncService != null) _syncService.TrackUpdate("bonuses", 0, new { bonus_code = row.bonus_code, status = "Approved" }, new { bonus_code = row.bonus_code, status = "Approved" });
                    // Reloading picks up the new status, so the row leaves a "Pending" filter and
                    // the stat counts move.
                    LoadData();
                    UpdateStatus(_language == 0 ? "✅ تم الاعتماد" : "✅ Approved", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Paid bonuses cannot be deleted; any other status can, after confirmation, and the row is
        /// matched by its bonus_code.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is BonusRow row)
            {
                if (row.status == "Paid") { UpdateStatus(_language == 0 ? "لا يمكن حذف مكافأة مدفوعة" : "Cannot delete paid bonus", false); return; }
                string msg = _language == 0 ? $"حذف مكافأة '{row.emp_name}'؟" : $"Delete bonus for '{row.emp_name}'?";
                if (!msk_ask.Show(msg)) return;
                try
                {
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM bonuses WHERE bonus_code='{row.bonus_code.Replace("'", "''")}'");
                    // The delete is recorded for sync by bonus_code only, with 0 as the id.
                    if (_syncService != null) _syncService.TrackDelete("bonuses", 0, new { bonus_code = row.bonus_code });
                    LoadData();
                    UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Loads the shared App report fields with the filtered rows across all pages, not just the
        /// visible page, then opens the print preview.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Nothing is printed when the filter leaves no rows.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle reuses the on-screen stat labels and values, so it reflects all
                // loaded rows rather than only the filtered ones.
                App.rep_sub_hed1 = $"{lblStatTotal.Text}: {txtStatTotal.Text} | {lblStatApproved.Text}: {txtStatApproved.Text} | {lblStatTotalAmount.Text}: {txtStatTotalAmount.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // The report columns and their settings in App are reset on every print, so values
                // left by another page's report do not carry over.
                for (int i = 1; i <= 7; i++) { App.rep_cols_w[i] = 0; }
                for (int i = 1; i <= 7; i++) { App.rep_cols_h[i] = 0; }
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "2";
                // Seven printed columns; the employee name gets width 5 and the reason 4, the rest
                // 2. Payroll month is not printed.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 2;
                // Column titles come from the grid headers set by ApplyLanguage, so the report
                // uses the current UI language.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colBonusType.Header?.ToString() ?? ""; App.rep_cols[4] = colAmount.Header?.ToString() ?? "";
                App.rep_cols[5] = colDate.Header?.ToString() ?? ""; App.rep_cols[6] = colReason.Header?.ToString() ?? "";
                App.rep_cols[7] = colStatus.Header?.ToString() ?? "";
                // Each shared array gets one slot more than the row count; only indexes 0 to
                // Count-1 are filled below, and the rest stay null.
                int c = _filteredRows.Count + 1;
                App.data1 = new string[c]; App.data2 = new string[c]; App.data3 = new string[c]; App.data4 = new string[c]; App.data5 = new string[c];
                App.data6 = new string[c]; App.data7 = new string[c]; App.data8 = new string[c]; App.data9 = new string[c]; App.data10 = new string[c];
                App.data11 = new string[c]; App.data12 = new string[c]; App.data13 = new string[c]; App.data14 = new string[c]; App.data15 = new string[c];
                App.data16 = new string[c]; App.data17 = new string[c]; App.data18 = new string[c]; App.data19 = new string[c]; App.data20 = new string[c];
                App.data21 = new string[c]; App.data22 = new string[c]; App.data23 = new string[c]; App.data24 = new string[c]; App.data25 = new string[c]; App.data26 = new string[c];
                App.datasignature1 = new string[c]; App.datasignature2 = new string[c]; App.datasignature3 = new string[c]; App.datasignature4 = new string[c]; App.datasignature5 = new string[c];
                App.datasignature6 = new string[c]; App.datasignature7 = new string[c]; App.datasignature8 = new string[c]; App.datasignature9 = new string[c]; App.datasignature10 = new string[c];
                App.datasignature11 = new string[c]; App.datasignature12 = new string[c]; App.datasignature13 = new string[c]; App.datasignature14 = new string[c];
                App.datalast1 = new string[c]; App.datalast2 = new string[c]; App.datalast3 = new string[c]; App.datalast4 = new string[c]; App.datalast5 = new string[c];
                App.datalast6 = new string[c]; App.datalast7 = new string[c]; App.datalast8 = new string[c]; App.datalast9 = new string[c]; App.datalast10 = new string[c];
                App.datalast11 = new string[c]; App.datalast12 = new string[c]; App.datalast13 = new string[c]; App.datalast14 = new string[c];
                App.data_back_color = new System.Drawing.Color[c]; App.data_Fore_color = new System.Drawing.Color[c];
                // Row i goes into index i of data1..data7, in the same order as the headers: code,
                // name, type, amount to two decimals, date as yyyy-MM-dd or blank, reason and
                // status.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    App.data1[i] = _filteredRows[i].emp_code; App.data2[i] = _filteredRows[i].emp_name;
                    App.data3[i] = _filteredRows[i].type_display; App.data4[i] = _filteredRows[i].amount.ToString("N2");
                    App.data5[i] = _filteredRows[i].bonus_date?.ToString("yyyy-MM-dd") ?? "";
                    App.data6[i] = _filteredRows[i].reason; App.data7[i] = _filteredRows[i].status_display;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is modal and has no Owner set, unlike the editor dialogs.
                var pw = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pw.ApplyTheme(_isDarkMode);
                pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Each paging handler changes _currentPage and then re-runs ApplyFilters, which clamps the
        /// page and rebinds the slice; Prev and Next do nothing at the first and last pages.
        /// </summary>
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }
        /// <summary>
        /// The page size is parsed from the item's Content text; content that is not a number
        /// leaves the size unchanged. A new size returns to page 1.
        /// </summary>
        private void CmbPageSize_Changed(object s, SelectionChangedEventArgs e) { if (cmbPageSize.SelectedItem is ComboBoxItem item) { if (int.TryParse(item.Content?.ToString(), out int v)) { _pageSize = v; _currentPage = 1; ApplyFilters(); } } }
        /// <summary>
        /// Search and filter changes return to page 1 so the new result is viewed from its start.
        /// </summary>
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void CmbFilter_Changed(object s, SelectionChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// ApplyFilters is not called here; the grid refreshes only through the change handlers
        /// that these assignments raise.
        /// </summary>
        private void BtnClearFilter_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbBonusType.SelectedIndex = 0; cmbStatusFilter.SelectedIndex = 0; }
        /// <summary>
        /// Resets the search and filters, then reloads from the database, and LoadData reapplies
        /// the filters itself.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbBonusType.SelectedIndex = 0; cmbStatusFilter.SelectedIndex = 0; LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new BonusesHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }
        /// <summary>
        /// Only hides the page; its data and state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page asks that window to close it; anywhere else it
            // detaches itself from a ContentControl parent, and in any other host nothing happens.
            if (Window.GetWindow(this) is desktop desk) { desk.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Writes the message to the status bar and turns the indicator green or red; a failing
        /// toast is ignored so the status bar is still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the page-level brushes in Resources for the dark or light set, and sets the grid
        /// and filter card backgrounds directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#854D0E"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refresh regenerates the grid rows so they pick up the swapped brushes; the status
            // pill colors in each row are fixed when the row is loaded and do not follow the
            // theme.
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex color string for each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every visible caption, combo item, tooltip and column header for the chosen
        /// language, along with the page flow direction.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "المكافآت"; txtPageSubtitle.Text = "إدارة مكافآت وحوافز الموظفين";
                lblStatTotal.Text = "الإجمالي"; lblStatApproved.Text = "معتمد"; lblStatPending.Text = "قيد الانتظار"; lblStatTotalAmount.Text = "إجمالي المبالغ";
                typeAll.Content = "كل الأنواع"; typePerformance.Content = "أداء"; typeAnnual.Content = "سنوية"; typeProject.Content = "مشروع"; typeOther.Content = "أخرى";
                statusAll.Content = "كل الحالات"; statusPending2.Content = "قيد الانتظار"; statusApproved2.Content = "معتمد"; statusPaid2.Content = "مدفوع";
                txtSearch.ToolTip = "بحث بالاسم أو الكود أو السبب";
                txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtApproveBtn.Text = "اعتماد"; txtDeleteBtn.Text = "حذف"; txtPrintBtn.Text = "طباعة";
                lblPageSize.Text = "عرض:"; lblGridTitle.Text = "قائمة المكافآت";
                // These headers also become the printed column titles; the payroll month header is
                // set here but that column is not printed.
                colEmpCode.Header = "كود"; colEmpName.Header = "الموظف"; colBonusType.Header = "النوع"; colAmount.Header = "المبلغ"; colDate.Header = "التاريخ"; colPayMonth.Header = "شهر الصرف"; colReason.Header = "السبب"; colStatus.Header = "الحالة";
                // The hint shows the status order Pending, then Approved, then Paid, which the
                // edit, approve and delete checks above follow.
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 المكافأة تبدأ 'قيد الانتظار' ← 'معتمد' ← 'مدفوع' | لا يمكن تعديل/حذف المدفوعة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Bonuses"; txtPageSubtitle.Text = "Manage employee bonuses and incentives";
                lblStatTotal.Text = "Total"; lblStatApproved.Text = "Approved"; lblStatPending.Text = "Pending"; lblStatTotalAmount.Text = "Total Amount";
                typeAll.Content = "All Types"; typePerformance.Content = "Performance"; typeAnnual.Content = "Annual"; typeProject.Content = "Project"; typeOther.Content = "Other";
                statusAll.Content = "All Status"; statusPending2.Content = "Pending"; statusApproved2.Content = "Approved"; statusPaid2.Content = "Paid";
                txtSearch.ToolTip = "Search by name, code or reason";
                txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtApproveBtn.Text = "Approve"; txtDeleteBtn.Text = "Delete"; txtPrintBtn.Text = "Print";
                lblPageSize.Text = "Show:"; lblGridTitle.Text = "Bonuses List";
                colEmpCode.Header = "Code"; colEmpName.Header = "Employee"; colBonusType.Header = "Type"; colAmount.Header = "Amount"; colDate.Header = "Date"; colPayMonth.Header = "Payroll Month"; colReason.Header = "Reason"; colStatus.Header = "Status";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Bonus starts 'Pending' → 'Approved' → 'Paid' | Cannot edit/delete paid bonuses";
            }
        }
    }
}
