/*
 * Shows salary advance records in a paged, filterable grid and lets the user add, edit, approve,
 * delete and print them. LoadData reads every advance joined to its employee into _allRows and
 * works out the display text and status brushes for each row. UpdateStats then fills the counters
 * from that full list, and ApplyFilters narrows it to _filteredRows and slices out the current
 * page for the grid. Approve and delete write straight to salary_advances by advance_code, report
 * the change to the sync service when one exists, and then reload everything. Printing copies the
 * filtered rows into static App report arrays before it opens a preview window.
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
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll2
{
    public partial class SalaryAdvancesPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects the right-to-left texts and the full_name_ar column; any other
        /// value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// _allRows holds every loaded advance and feeds the counters. _filteredRows is the subset
        /// that matches the search and status filter, and both paging and printing read it, so a
        /// printout covers all filtered pages, not just the visible one.
        /// </summary>
        private List<SalaryAdvanceRow> _allRows = new();
        private List<SalaryAdvanceRow> _filteredRows = new();
        /// <summary>
        /// ApplyFilters returns early until the constructor sets this to true, so change events
        /// raised during InitializeComponent do no filtering.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Pages are numbered from 1, and _totalPages never drops below 1, even when no rows match.
        /// </summary>
        private int _currentPage = 1, _pageSize = 25, _totalPages = 1;

        public SalaryAdvancesPage()
        {
            InitializeComponent();
            _loaded = true;
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused, the constructor returns before it sets up sync, texts, theme
            // or data, so the page stays empty.
            if (!PermissionGate.RequireAccess(this, "payroll", true)) return;
            Loaded += (s, e) => { PermissionGate.ApplyToButtons(this, "payroll"); };
            // A sync service is created only when a connection string exists. Any exception here
            // is swallowed and leaves _syncService null, which is why every later tracking call
            // checks for null first.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // The language must be applied first, because LoadData and the print headers read the
            // labels and _language that it sets.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
        }

        private void LoadData()
        {
            try
            {
                // The name column follows the language. The ISNULL chain falls back to
                // full_name_ar and then to an empty string, so emp_name never comes back as NULL.
                var empName = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT sa.Id, sa.emp_id, e.emp_code,
                        ISNULL({empName}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(sa.advance_code,'') AS advance_code,
                        ISNULL(sa.amount, 0) AS amount,
                        sa.request_date,
                        ISNULL(sa.reason,'') AS reason,
                        ISNULL(sa.repayment_method,'') AS repayment_method,
                        ISNULL(sa.installments, 1) AS installments,
                        ISNULL(sa.installment_amount, 0) AS installment_amount,
                        ISNULL(sa.remaining_amount, 0) AS remaining_amount,
                        ISNULL(sa.status, 'Pending') AS status
                    FROM salary_advances sa
                    INNER JOIN employees e ON sa.emp_id = e.emp_code
                
                    ORDER BY sa.request_date DESC");
                // If the query throws, it throws before this Clear and the previously loaded rows
                // stay in place. A throw inside the loop leaves a partial list.
                _allRows.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    // SQL already turns a NULL status into 'Pending'; the ?? here only covers a
                    // null reference.
                    string status = row["status"]?.ToString() ?? "Pending";
                    // This default of 1 matches the ISNULL default for installments in the query.
                    int installments = row["installments"] != DBNull.Value ? Convert.ToInt32(row["installments"]) : 1;
                    // Each row's display values are worked out once. For example, installments 3
                    // shows "3", while 1 or 0 shows the single-payment label, and the status
                    // brushes are built from the colour pair for that row's status.
                    _allRows.Add(new SalaryAdvanceRow
                    {
                        Id = Convert.ToInt32(row["Id"]),
                        emp_id = row["emp_id"]?.ToString()?.Trim() ?? "",
                        emp_code = row["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = row["emp_name"]?.ToString()?.Trim() ?? "",
                        advance_code = row["advance_code"]?.ToString()?.Trim() ?? "",
                        amount = row["amount"] != DBNull.Value ? Convert.ToDecimal(row["amount"]) : 0,
                        request_date = row["request_date"] != DBNull.Value ? Convert.ToDateTime(row["request_date"]) : null,
                        reason = row["reason"]?.ToString()?.Trim() ?? "",
                        repayment_method = row["repayment_method"]?.ToString()?.Trim() ?? "",
                        installments = installments,
                        installment_amount = row["installment_amount"] != DBNull.Value ? Convert.ToDecimal(row["installment_amount"]) : 0,
                        remaining_amount = row["remaining_amount"] != DBNull.Value ? Convert.ToDecimal(row["remaining_amount"]) : 0,
                        installments_display = installments > 1 ? $"{installments}" : (_language == 0 ? "دفعة واحدة" : "Single"),
                        status = status,
                        status_display = GetStatusDisplay(status),
                        status_bg = new SolidColorBrush(GetStatusColor(status, true)),
                        status_fg = new SolidColorBrush(GetStatusColor(status, false))
                    });
                }
                // The counters come from the full list and the grid from the filtered list. Both
                // run after every reload.
                UpdateStats(); ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سلفة" : $"Loaded {_allRows.Count} advances", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only language 0 translates the four known statuses; any other status, and every status
        /// in English, is shown as it is stored.
        /// </summary>
        private string GetStatusDisplay(string s) => _language == 0 ? s switch { "Pending" => "قيد الانتظار", "Approved" => "معتمد", "Paid" => "مدفوع", "Rejected" => "مرفوض", _ => s } : s;

        /// <summary>
        /// Each known status maps to a background and foreground pair; any other string gets the
        /// neutral pair.
        /// </summary>
        private Color GetStatusColor(string s, bool bg)
        {
            return s switch
            {
                "Pending" => bg ? (Color)ColorConverter.ConvertFromString("#FEF3C7") : (Color)ColorConverter.ConvertFromString("#92400E"),
                "Approved" => bg ? (Color)ColorConverter.ConvertFromString("#DCFCE7") : (Color)ColorConverter.ConvertFromString("#166534"),
                "Paid" => bg ? (Color)ColorConverter.ConvertFromString("#DBEAFE") : (Color)ColorConverter.ConvertFromString("#1E40AF"),
                "Rejected" => bg ? (Color)ColorConverter.ConvertFromString("#FEE2E2") : (Color)ColorConverter.ConvertFromString("#991B1B"),
                _ => bg ? (Color)ColorConverter.ConvertFromString("#F1F5F9") : (Color)ColorConverter.ConvertFromString("#64748B")
            };
        }

        /// <summary>
        /// All counters read _allRows, so search and status filters don't change them.
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatPending.Text = _allRows.Count(r => r.status == "Pending").ToString();
            txtStatApproved.Text = _allRows.Count(r => r.status == "Approved").ToString();
            txtStatPaid.Text = _allRows.Count(r => r.status == "Paid").ToString();
            // Rejected amounts are left out, but Pending, Approved and Paid all count. For
            // example, 1000 pending plus 500 rejected shows 1,000; N0 rounds to whole units.
            txtStatTotalAmount.Text = _allRows.Where(r => r.status != "Rejected").Sum(r => r.amount).ToString("N0");
        }

        private void ApplyFilters()
        {
            if (!_loaded) return;
            // Search is a case-insensitive substring match on emp_name or emp_code; an empty box
            // matches every row.
            string s = txtSearch.Text?.Trim().ToLower() ?? "";
            // The status filter compares the selected item's Tag with the raw status string. No
            // selection or a null Tag falls back to "All".
            string sf = (cmbStatusFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            _filteredRows = _allRows.Where(r =>
            {
                if (!string.IsNullOrEmpty(s) && !(r.emp_name.ToLower().Contains(s) || r.emp_code.ToLower().Contains(s))) return false;
                if (sf != "All" && r.status != sf) return false;
                return true;
            }).ToList();

            // For example, 51 matches at a page size of 25 gives ceil(2.04) = 3 pages, and 0
            // matches still gives 1 page.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // This clamp keeps the page in range when a narrower filter or a reload shrinks the
            // list.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // On page 3 of 51 rows, Skip(50).Take(25) leaves the grid with a single row.
            dgMain.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} سلفة" : $"{_filteredRows.Count} advances";
        }

        #region Actions
        /// <summary>
        /// An empty advance code opens the window for a new advance; the list reloads only when the
        /// dialog returns true.
        /// </summary>
        private void BtnAdd_Click(object s, RoutedEventArgs e) { var win = new Work_Hub.Windows.AddSalaryAdvanceWindow(_language, ""); win.ApplyTheme(_isDarkMode); win.Owner = Window.GetWindow(this); if (win.ShowDialog() == true) LoadData(); }
        private void BtnEdit_Click(object s, RoutedEventArgs e) 
        { 
            // With nothing selected, the click does nothing and shows no message.
            if (dgMain.SelectedItem is SalaryAdvanceRow row) 
            { 
                // Editing is limited to Pending advances and stops with a status message
                // otherwise.
                if (row.status != "Pending") { UpdateStatus(_language == 0 ? "لا يمكن تعديل سلفة غير معلقة" : "Can only edit pending advances", false); return; } 
                var win = new Work_Hub.Windows.AddSalaryAdvanceWindow(_language, row.advance_code); 
                win.ApplyTheme(_isDarkMode); 
                win.Owner = Window.GetWindow(this); 
                if (win.ShowDialog() == true) LoadData(); 
            } 
        }
        /// <summary>
        /// Double-click opens the same editor for the selected advance but, unlike BtnEdit_Click,
        /// checks no status first.
        /// </summary>
        private void DgMain_DoubleClick(object s, MouseButtonEventArgs e) { if (dgMain.SelectedItem is SalaryAdvanceRow row) { var win = new Work_Hub.Windows.AddSalaryAdvanceWindow(_language, row.advance_code); win.ApplyTheme(_isDarkMode); win.Owner = Window.GetWindow(this); if (win.ShowDialog() == true) LoadData(); } }

        private void BtnApprove_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is SalaryAdvanceRow row)
            {
                // Only Pending advances can be approved.
                if (row.status != "Pending") { UpdateStatus(_language == 0 ? "السلفة ليست قيد الانتظار" : "Advance is not pending", false); return; }
                // The prompt shows the amount with two decimals; a false answer returns before
                // anything is written.
                if (!msk_ask.Show(_language == 0 ? $"اعتماد سلفة '{row.emp_name}' بمبلغ {row.amount:N2}؟" : $"Approve advance for '{row.emp_name}' {row.amount:N2}?")) return;
                try
                {
                    // The update matches on advance_code, so every row with that code changes. It
                    // stores App.UserCode in approved_by and Iding, the server time in
                    // approval_date, and the machine name with single quotes doubled.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE salary_advances SET
                        status=N'Approved', approved_by={App.UserCode}, approval_date=GETDATE(),
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName.Replace("'", "''")}'
                        WHERE advance_code='{row.advance_code.Replace("'", "''")}'");
                    // Tracking runs only after the UPDATE succeeds, because an exception skips
                    // straight to the catch. It passes 0 and the same advance_code and status
                    // object in both object arguments.
                    if (_syncService != null) _syncService.TrackUpdate("salary_advances", 0, new { advance_code = row.advance_code, status = "Approved" }, new { advance_code = row.advance_code, status = "Approved" });
                    // A full reload refreshes the counters, the filters and the current page from
                    // the database.
                    LoadData(); UpdateStatus(_language == 0 ? "✅ تم الاعتماد" : "✅ Approved", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is SalaryAdvanceRow row)
            {
                // Paid advances are blocked; Pending, Approved and Rejected ones can be deleted
                // after confirmation.
                if (row.status == "Paid") { UpdateStatus(_language == 0 ? "لا يمكن حذف سلفة مدفوعة" : "Cannot delete paid advance", false); return; }
                if (!msk_ask.Show(_language == 0 ? $"حذف سلفة '{row.emp_name}'؟" : $"Delete advance for '{row.emp_name}'?")) return;
                try
                {
                    // The delete matches on advance_code, with quotes doubled like the approve
                    // update, and removes every row with that code.
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM salary_advances WHERE advance_code='{row.advance_code.Replace("'", "''")}'");
                    if (_syncService != null) _syncService.TrackDelete("salary_advances", 0, new { advance_code = row.advance_code });
                    LoadData(); UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }
        #endregion

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty filtered list returns before any App report state is touched.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle joins the current stat labels and values. It includes total,
                // pending, approved and total amount, but not the paid count.
                App.rep_sub_hed1 = $"{lblStatTotal.Text}: {txtStatTotal.Text} | {lblStatPending.Text}: {txtStatPending.Text} | {lblStatApproved.Text}: {txtStatApproved.Text} | {lblStatTotalAmount.Text}: {txtStatTotalAmount.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // The shared report layout arrays are reset to fixed values first, so settings
                // left by another report don't carry over before the seven columns here are
                // defined.
                for (int i = 1; i <= 7; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 7; i++) App.rep_cols_h[i] = 0;
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "1";
                // These set relative widths for the seven printed columns; the name column is
                // widest at 6, then reason at 4.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 2;
                App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 2;
                // Headers are copied from the grid columns, so the printout uses the current
                // language.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colAmount.Header?.ToString() ?? ""; App.rep_cols[4] = colRequestDate.Header?.ToString() ?? "";
                App.rep_cols[5] = colInstallments.Header?.ToString() ?? ""; App.rep_cols[6] = colReason.Header?.ToString() ?? "";
                App.rep_cols[7] = colStatus.Header?.ToString() ?? "";

                // Each array gets one slot more than the row count. Only data1 to data7 are
                // filled, and the extra slot and all other arrays keep null entries.
                int n = _filteredRows.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n];
                App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n];
                App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n];
                App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n];
                App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n];
                App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n];
                App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n];
                App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n];
                App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n];
                App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n];
                App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n];
                App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];

                // Rows are copied in filtered order across all pages, with amounts as N2 and dates
                // as yyyy-MM-dd or empty. Remaining amount is not printed.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    App.data1[i] = r.emp_code; App.data2[i] = r.emp_name;
                    App.data3[i] = r.amount.ToString("N2"); App.data4[i] = r.request_date?.ToString("yyyy-MM-dd") ?? "";
                    App.data5[i] = r.installments_display; App.data6[i] = r.reason; App.data7[i] = r.status_display;
                }

                Work_Hub.App.ReportName = txtPageTitle.Text;

                // The preview opens modally after every App field above is set, since it reads its
                // content from them.
                var w = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                w.ApplyTheme(_isDarkMode);
                w.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Each paging button only changes _currentPage; ApplyFilters then filters and slices again
        /// from _allRows.
        /// </summary>
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Prev and Next check the bounds, so clicking past the first or last page does nothing.
        /// </summary>
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }
        /// <summary>
        /// The page size is parsed from the item's text; non-numeric content is ignored. A valid
        /// size goes back to page 1.
        /// </summary>
        private void CmbPageSize_Changed(object s, SelectionChangedEventArgs e) { if (cmbPageSize.SelectedItem is ComboBoxItem it) if (int.TryParse(it.Content?.ToString(), out int sz)) { _pageSize = sz; _currentPage = 1; ApplyFilters(); } }

        /// <summary>
        /// Any change to the search or status filter goes back to page 1 before filtering.
        /// </summary>
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void CmbFilter_Changed(object s, SelectionChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The grid refreshes only through the TextChanged and SelectionChanged handlers. If the
        /// box is already empty and index 0 is already selected, no event fires and nothing
        /// changes.
        /// </summary>
        private void BtnClearFilter_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbStatusFilter.SelectedIndex = 0; }
        /// <summary>
        /// Filters are cleared first, so the reloaded data appears unfiltered.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbStatusFilter.SelectedIndex = 0; LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e) { var w = new Work_Hub.Windows.SalaryAdvancesHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog(); }
        /// <summary>
        /// Minimizing only collapses this control; it stays loaded with its state.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window, the window is asked to close the current page. Otherwise a
            // ContentControl parent has its content cleared, and any other parent leaves the page
            // as it is.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl c) c.Content = null;
        }
        /// <summary>
        /// A failing toast is ignored, so the status text and indicator still update.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// The dark or light brushes go into this control's own Resources under fixed keys. The
        /// filter card is set directly, and the grid items are refreshed afterwards.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) { _isDarkMode = isDarkMode; if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569"); } else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#7C2D12"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1"); }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White; dgMain.Items.Refresh(); }
        /// <summary>
        /// Each call parses the hex string and returns a new brush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Language 0 flips the whole control to right-to-left. The column headers set here are
        /// also the ones the print routine copies.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "سلف الرواتب"; txtPageSubtitle.Text = "إدارة السلف والتسبيقات للموظفين";
                lblStatTotal.Text = "الإجمالي"; lblStatPending.Text = "قيد الانتظار"; lblStatApproved.Text = "معتمد"; lblStatPaid.Text = "مدفوع"; lblStatTotalAmount.Text = "إجمالي المبالغ";
                statusAll.Content = "كل الحالات"; statusPending.Content = "قيد الانتظار"; statusApproved.Content = "معتمد"; statusPaid.Content = "مدفوع"; statusRejected.Content = "مرفوض";
                txtSearch.ToolTip = "بحث بالاسم أو الكود"; txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtApproveBtn.Text = "اعتماد"; txtDeleteBtn.Text = "حذف"; txtPrintBtn.Text = "طباعة";
                lblPageSize.Text = "عرض:"; lblGridTitle.Text = "قائمة السلف";
                colEmpCode.Header = "كود الموظف"; colEmpName.Header = "اسم الموظف"; colAmount.Header = "المبلغ";
                colRequestDate.Header = "تاريخ الطلب"; colInstallments.Header = "الأقساط"; colRemaining.Header = "المتبقي"; colReason.Header = "السبب"; colStatus.Header = "الحالة";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 السلفة تبدأ 'قيد الانتظار' ← 'معتمد' ← 'مدفوع' | التعديل فقط للمعلقة | لا يمكن حذف المدفوعة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Salary Advances"; txtPageSubtitle.Text = "Manage employee salary advances";
                lblStatTotal.Text = "Total"; lblStatPending.Text = "Pending"; lblStatApproved.Text = "Approved"; lblStatPaid.Text = "Paid"; lblStatTotalAmount.Text = "Total Amount";
                statusAll.Content = "All Status"; statusPending.Content = "Pending"; statusApproved.Content = "Approved"; statusPaid.Content = "Paid"; statusRejected.Content = "Rejected";
                txtSearch.ToolTip = "Search by name or code"; txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtApproveBtn.Text = "Approve"; txtDeleteBtn.Text = "Delete"; txtPrintBtn.Text = "Print";
                lblPageSize.Text = "Show:"; lblGridTitle.Text = "Advances List";
                colEmpCode.Header = "Emp Code"; colEmpName.Header = "Employee"; colAmount.Header = "Amount";
                colRequestDate.Header = "Request Date"; colInstallments.Header = "Installments"; colRemaining.Header = "Remaining"; colReason.Header = "Reason"; colStatus.Header = "Status";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Advance starts 'Pending' → 'Approved' → 'Paid' | Edit only pending | Cannot delete paid";
            }
        }
    }
}
