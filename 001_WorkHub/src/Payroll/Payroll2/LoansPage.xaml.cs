/*
 * Shows payroll loans in a paged, filterable grid with summary figures, and lets the user add,
 * edit, import, approve, delete and print them. LoadData reads every loan joined to its employee
 * into _allRows, then UpdateStats computes totals and ApplyFilters narrows the rows into
 * _filteredRows and binds only the current page to the grid. Search, status, paging and page-size
 * handlers change state and rerun ApplyFilters, while approve, delete and successful dialogs rerun
 * LoadData so grid and totals match the database. Printing copies the filtered rows into static
 * App fields that the print preview window reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Payroll.Payroll2
{
    public partial class LoansPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Read from App.Language at construction; 0 selects Arabic text and right-to-left layout,
        /// and any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws, so every tracking call
        /// below uses ?. and is skipped in that case.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Gates ApplyFilters, so change events that fire before it is set return without touching
        /// controls or rows.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Every loan from the last LoadData, unfiltered; UpdateStats always counts from this list,
        /// never from the filtered one.
        /// </summary>
        private List<LoanRow> _allRows = new();
        /// <summary>
        /// Search and status filter result; it feeds the visible grid page and is also the full row
        /// set that printing sends out.
        /// </summary>
        private List<LoanRow> _filteredRows = new();
        /// <summary>
        /// Paging state is 1-based; _totalPages is recomputed by ApplyFilters and is never below 1.
        /// </summary>
        private int _currentPage = 1, _pageSize = 25, _totalPages = 1;

        public LoansPage()
        {
            InitializeComponent();
            // Set right after InitializeComponent, so only change events raised while the XAML is
            // being built are blocked by the guard in ApplyFilters.
            _loaded = true;
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When access is refused the constructor stops here, so no language, theme or data is
            // applied to the page.
            if (!Services.PermissionGate.RequireAccess(this, "payroll", true)) return;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "payroll");
            // A failure to build the sync service is swallowed, and the page then works without
            // change tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Language must be applied before LoadData, because LoadData reads _language for the
            // name column and status text.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        #region Data

        /// <summary>
        /// Rebuilds _allRows from the database and refreshes totals and the grid; on any exception
        /// the message goes to the status bar and the previous rows are kept.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Arabic mode reads the Arabic name; English mode reads the English name and falls
                // back to the Arabic one, then to an empty string.
                string colName = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                // The inner join keeps only loans whose emp_id matches an employee's emp_code;
                // rows come newest start date first, and ISNULL fills defaults such as 1
                // installment and status Pending.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT l.Id, l.emp_id, e.emp_code,
                        ISNULL({colName}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(l.loan_code,'') AS loan_code,
                        ISNULL(l.loan_type,'') AS loan_type,
                        ISNULL(l.loan_amount, 0) AS loan_amount,
                        ISNULL(l.installment_amount, 0) AS installment_amount,
                        ISNULL(l.installments, 1) AS installments,
                        ISNULL(l.paid_installments, 0) AS paid_installments,
                        ISNULL(l.remaining_amount, 0) AS remaining_amount,
                        l.start_date, l.end_date, ISNULL(l.status, 'Pending') AS status
                    FROM loans l
                    INNER JOIN employees e ON l.emp_id = e.emp_code
                    
                    ORDER BY l.start_date DESC");

                // Cleared only after the query returns, so a failed query leaves the old rows in
                // place.
                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    // The DBNull checks repeat the SQL defaults, so a null column still yields 0
                    // for amounts, 1 for installments and 0 for paid.
                    string status = r["status"]?.ToString() ?? "Pending";
                    decimal loanAmt = r["loan_amount"] != DBNull.Value ? Convert.ToDecimal(r["loan_amount"]) : 0;
                    decimal remaining = r["remaining_amount"] != DBNull.Value ? Convert.ToDecimal(r["remaining_amount"]) : 0;
                    int installments = r["installments"] != DBNull.Value ? Convert.ToInt32(r["installments"]) : 1;
                    int paid = r["paid_installments"] != DBNull.Value ? Convert.ToInt32(r["paid_installments"]) : 0;

                    // paid_display joins paid and total, so 3 paid of 12 shows as 3/12; status
                    // text and both status brushes are built once here per row.
                    _allRows.Add(new LoanRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        emp_id = r["emp_id"]?.ToString()?.Trim() ?? "",
                        emp_code = r["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = r["emp_name"]?.ToString()?.Trim() ?? "",
                        loan_code = r["loan_code"]?.ToString()?.Trim() ?? "",
                        loan_type = r["loan_type"]?.ToString()?.Trim() ?? "",
                        loan_amount = loanAmt,
                        installment_amount = r["installment_amount"] != DBNull.Value ? Convert.ToDecimal(r["installment_amount"]) : 0,
                        installments = installments,
                        paid_installments = paid,
                        paid_display = $"{paid}/{installments}",
                        remaining_amount = remaining,
                        start_date = r["start_date"] != DBNull.Value ? Convert.ToDateTime(r["start_date"]) : null,
                        end_date = r["end_date"] != DBNull.Value ? Convert.ToDateTime(r["end_date"]) : null,
                        status = status,
                        status_display = GetStatusDisplay(status),
                        status_bg = new System.Windows.Media.SolidColorBrush(GetStatusColor(status, true)),
                        status_fg = new System.Windows.Media.SolidColorBrush(GetStatusColor(status, false))
                    });
                }
                // Stats come before filtering so the header totals always reflect all loaded
                // loans.
                UpdateStats();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} قرض" : $"Loaded {_allRows.Count} loans", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// In Arabic mode the three known statuses are translated and any other value passes
        /// through unchanged; English mode shows the raw status.
        /// </summary>
        private string GetStatusDisplay(string s) => _language == 0 ? s switch { "Active" => "نشط", "Completed" => "مكتمل", "Pending" => "قيد الانتظار", _ => s } : s;

        /// <summary>
        /// Returns the badge background when bg is true and the text color otherwise; Active,
        /// Completed and Pending each get their own pair and every other status shares the last
        /// pair.
        /// </summary>
        private System.Windows.Media.Color GetStatusColor(string s, bool bg)
        {
            return s switch
            {
                "Active" => bg ? System.Windows.Media.Color.FromRgb(0xDC, 0xFC, 0xE7) : System.Windows.Media.Color.FromRgb(0x16, 0x65, 0x34),
                "Completed" => bg ? System.Windows.Media.Color.FromRgb(0xDB, 0xEA, 0xFE) : System.Windows.Media.Color.FromRgb(0x1E, 0x40, 0xAF),
                "Pending" => bg ? System.Windows.Media.Color.FromRgb(0xFE, 0xF3, 0xC7) : System.Windows.Media.Color.FromRgb(0x92, 0x40, 0x0E),
                _ => bg ? System.Windows.Media.Color.FromRgb(0xF1, 0xF5, 0xF9) : System.Windows.Media.Color.FromRgb(0x64, 0x74, 0x8B)
            };
        }

        /// <summary>
        /// Total loan sums every row, while remaining sums only Active rows; both are formatted
        /// with N0, with group separators and no decimals.
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatActive.Text = _allRows.Count(r => r.status == "Active").ToString();
            txtStatCompleted.Text = _allRows.Count(r => r.status == "Completed").ToString();
            txtStatTotalLoan.Text = _allRows.Sum(r => r.loan_amount).ToString("N0");
            txtStatRemaining.Text = _allRows.Where(r => r.status == "Active").Sum(r => r.remaining_amount).ToString("N0");
        }

        /// <summary>
        /// Filters _allRows by search text and status, recomputes the page count, clamps the
        /// current page and binds one page of rows to the grid.
        /// </summary>
        private void ApplyFilters()
        {
            if (!_loaded) return;
            string s = txtSearch.Text?.Trim().ToLower() ?? "";
            // The status filter comes from the selected item's Tag; no selection or no Tag counts
            // as All.
            string sf = (cmbStatusFilter.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "All";

            _filteredRows = _allRows.Where(r =>
            {
                // Search is a case-insensitive substring match on employee name or code; an empty
                // search matches every row.
                if (!string.IsNullOrEmpty(s) && !r.emp_name.ToLower().Contains(s) && !r.emp_code.ToLower().Contains(s)) return false;
                if (sf != "All" && r.status != sf) return false;
                return true;
            }).ToList();

            // Example: 53 rows at page size 25 gives ceiling 2.12 = 3 pages; zero rows still gives
            // 1 page.
            _totalPages = Math.Max(1, (int)Math.Ceiling(_filteredRows.Count / (double)_pageSize));
            // Keeps the page valid when a filter shrinks the result, e.g. page 3 becomes page 1
            // when only 10 rows remain.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // With page 3 of 53 rows this skips 50 and shows the last 3.
            dgMain.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} قرض" : $"{_filteredRows.Count} loans";
        }

        #endregion

        #region Events

        /// <summary>
        /// Opens the import dialog in loan mode and reloads only when the window reports that rows
        /// were imported; errors are shown in a message box.
        /// </summary>
        private void BtnImportLoan_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var win = new DeductionsImportWindow(
                    DeductionsImportWindow.ImportMode.Loans,
                    _language)
                { Owner = Window.GetWindow(this) };
                win.ShowDialog();
                if (win.Imported) LoadData();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        /// <summary>
        /// A new loan dialog gets an empty loan code; the list reloads only when the dialog returns
        /// true.
        /// </summary>
        private void BtnAdd_Click(object s, RoutedEventArgs e)
        {
            var w = new Windows.AddLoanWindow(_language, "");
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            if (w.ShowDialog() == true) LoadData();
        }

        /// <summary>
        /// Does nothing without a selected row; Completed loans are refused before the dialog
        /// opens.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is LoanRow row)
            {
                if (row.status == "Completed")
                {
                    UpdateStatus(_language == 0 ? "لا يمكن تعديل قرض مكتمل" : "Cannot edit completed loan", false);
                    return;
                }
                var w = new Windows.AddLoanWindow(_language, row.loan_code);
                w.ApplyTheme(_isDarkMode);
                w.Owner = Window.GetWindow(this);
                if (w.ShowDialog() == true) LoadData();
            }
        }

        /// <summary>
        /// Unlike BtnEdit_Click, this opens the selected loan with no status check.
        /// </summary>
        private void DgMain_DoubleClick(object s, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dgMain.SelectedItem is LoanRow row)
            {
                var w = new Windows.AddLoanWindow(_language, row.loan_code);
                w.ApplyTheme(_isDarkMode);
                w.Owner = Window.GetWindow(this);
                if (w.ShowDialog() == true) LoadData();
            }
        }

        /// <summary>
        /// Approval applies only to Pending loans and needs a yes from the confirmation prompt.
        /// </summary>
        private void BtnApprove_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is not LoanRow row) return;
            if (row.status != "Pending") { UpdateStatus(_language == 0 ? "القرض ليس قيد الانتظار" : "Loan is not pending", false); return; }
            if (!Work_Hub.Tools.msk_ask.Show(_language == 0 ? $"اعتماد قرض '{row.emp_name}' بمبلغ {row.loan_amount:N2}؟" : $"Approve loan for '{row.emp_name}' {row.loan_amount:N2}?")) return;
            try
            {
                // Single quotes in the machine name and loan code are doubled so they stay inside
                // their SQL string literals; the row is matched by loan_code, not by Id.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE loans SET
                        status=N'Active', approved_by={App.UserCode}, approval_date=GETDATE(),
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName.Replace("'", "''")}'
                        WHERE loan_code='{row.loan_code.Replace("'", "''")}'");
                // Tracked only when a sync service exists; the reload after it refreshes the grid
                // and the Active count.
                _syncService?.TrackUpdate("loans", 0, new { loan_code = row.loan_code, status = "Active" }, new { loan_code = row.loan_code, status = "Active" });
                LoadData();
                UpdateStatus(_language == 0 ? "✅ تم اعتماد القرض" : "✅ Loan approved", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Loans with any paid installment are refused; otherwise, after confirmation, installments
        /// are deleted first, then the loan.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is not LoanRow row) return;
            if (row.paid_installments > 0) { UpdateStatus(_language == 0 ? "لا يمكن حذف قرض تم سداد أقساط منه" : "Cannot delete loan with paid installments", false); return; }
            if (!Work_Hub.Tools.msk_ask.Show(_language == 0 ? $"حذف قرض '{row.emp_name}'؟" : $"Delete loan for '{row.emp_name}'?")) return;
            try
            {
                // Installment rows are matched by loan_id against the loan's code.
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM loan_installments WHERE loan_id='{row.loan_code.Replace("'", "''")}'");
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM loans WHERE loan_code='{row.loan_code.Replace("'", "''")}'");
                // Both deletions are recorded only when a sync service exists.
                _syncService?.TrackDelete("loans", 0, new { loan_code = row.loan_code });
                _syncService?.TrackDelete("loan_code", 0, new { loan_code = row.loan_code });
                LoadData();
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the shared App report fields with the filtered rows and opens the print preview;
        /// an empty filter result stops with a message.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Prints every filtered row, not just the page shown in the grid.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle reuses the current stat labels and values, so it follows the page
                // language and the last loaded totals.
                App.rep_sub_hed1 = $"{lblStatTotal.Text}: {txtStatTotal.Text} | {lblStatActive.Text}: {txtStatActive.Text} | {lblStatTotalLoan.Text}: {txtStatTotalLoan.Text} | {lblStatRemaining.Text}: {txtStatRemaining.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Column slots 1 to 8 are reset, then slots 9 to 26 and the other report arrays
                // get their own fixed values before the eight used columns are set.
                for (int i = 1; i <= 8; i++) App.rep_cols_w[i] = 0; for (int i = 1; i <= 8; i++) App.rep_cols_h[i] = 0;
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "1";
                // Eight columns are used, with the employee name column given 6 and each of the
                // others 2.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2;
                // Headers come from the grid columns, so the printout matches the language set by
                // ApplyLanguage.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colLoanAmount.Header?.ToString() ?? ""; App.rep_cols[4] = colInstallment.Header?.ToString() ?? "";
                App.rep_cols[5] = colPaidCount.Header?.ToString() ?? ""; App.rep_cols[6] = colRemaining.Header?.ToString() ?? "";
                App.rep_cols[7] = colStartDate.Header?.ToString() ?? ""; App.rep_cols[8] = colStatus.Header?.ToString() ?? "";
                // Each array gets one slot more than the row count; the loop fills only indexes 0
                // to Count-1.
                int c = _filteredRows.Count + 1;
                App.data1 = new string[c]; App.data2 = new string[c]; App.data3 = new string[c]; App.data4 = new string[c];
                App.data5 = new string[c]; App.data6 = new string[c]; App.data7 = new string[c]; App.data8 = new string[c];
                App.data9 = new string[c]; App.data10 = new string[c]; App.data11 = new string[c]; App.data12 = new string[c];
                App.data13 = new string[c]; App.data14 = new string[c]; App.data15 = new string[c]; App.data16 = new string[c];
                App.data17 = new string[c]; App.data18 = new string[c]; App.data19 = new string[c]; App.data20 = new string[c];
                App.data21 = new string[c]; App.data22 = new string[c]; App.data23 = new string[c]; App.data24 = new string[c];
                App.data25 = new string[c]; App.data26 = new string[c];
                App.datasignature1 = new string[c]; App.datasignature2 = new string[c]; App.datasignature3 = new string[c]; App.datasignature4 = new string[c];
                App.datasignature5 = new string[c]; App.datasignature6 = new string[c]; App.datasignature7 = new string[c]; App.datasignature8 = new string[c];
                App.datasignature9 = new string[c]; App.datasignature10 = new string[c]; App.datasignature11 = new string[c]; App.datasignature12 = new string[c];
                App.datasignature13 = new string[c]; App.datasignature14 = new string[c];
                App.datalast1 = new string[c]; App.datalast2 = new string[c]; App.datalast3 = new string[c]; App.datalast4 = new string[c];
                App.datalast5 = new string[c]; App.datalast6 = new string[c]; App.datalast7 = new string[c]; App.datalast8 = new string[c];
                App.datalast9 = new string[c]; App.datalast10 = new string[c]; App.datalast11 = new string[c]; App.datalast12 = new string[c];
                App.datalast13 = new string[c]; App.datalast14 = new string[c];
                App.data_back_color = new System.Drawing.Color[c]; App.data_Fore_color = new System.Drawing.Color[c];
                // Only data1 to data8 are filled, one value per column; money uses N2 and a
                // missing start date prints as empty.
                for (int j = 0; j < _filteredRows.Count; j++)
                {
                    var r = _filteredRows[j];
                    App.data1[j] = r.emp_code; App.data2[j] = r.emp_name; App.data3[j] = r.loan_amount.ToString("N2");
                    App.data4[j] = r.installment_amount.ToString("N2"); App.data5[j] = r.paid_display; App.data6[j] = r.remaining_amount.ToString("N2");
                    App.data7[j] = r.start_date?.ToString("yyyy-MM-dd") ?? ""; App.data8[j] = r.status_display;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview window reads the App fields set above, so they must all be assigned
                // before it opens.
                var p = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                p.ApplyTheme(_isDarkMode);
                p.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Previous and Next move only inside 1.._totalPages; First and Last jump straight to the
        /// ends.
        /// </summary>
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }
        /// <summary>
        /// A page size that is not a number is ignored; a valid one returns to page 1 so the shown
        /// range stays inside the new page count.
        /// </summary>
        private void CmbPageSize_Changed(object s, SelectionChangedEventArgs e) { if (cmbPageSize.SelectedItem is System.Windows.Controls.ComboBoxItem i && int.TryParse(i.Content?.ToString(), out int sz)) { _pageSize = sz; _currentPage = 1; ApplyFilters(); } }
        /// <summary>
        /// Any change to search or status returns to page 1 before refiltering.
        /// </summary>
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void CmbFilter_Changed(object s, SelectionChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Refiltering comes from the change handlers that these assignments fire, not from a
        /// direct call.
        /// </summary>
        private void BtnClearFilter_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbStatusFilter.SelectedIndex = 0; }
        /// <summary>
        /// Clears filters first, so the reloaded data shows from page 1 with no search or status
        /// filter.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbStatusFilter.SelectedIndex = 0; LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new Windows.LoansHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop window the page is closed through it; otherwise the page is removed
        /// from its ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl c) c.Content = null; }

        #endregion

        #region Helpers

        /// <summary>
        /// Toast errors are swallowed so the status text and indicator are still updated; the
        /// indicator falls back to gray if the color cannot be parsed.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444") as System.Windows.Media.Color? ?? System.Windows.Media.Colors.Gray); }

        /// <summary>
        /// Stores the mode so dialogs opened later get the same theme, then swaps the brushes in
        /// the page's resource dictionary for dark or light values.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"] = TB("#4C1D95"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = System.Windows.Media.Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // Redraws existing rows so templates pick up the new brushes without rebinding the
            // data.
            dgMain.Items.Refresh();
        }
        /// <summary>
        /// Parses a hex color string into a new brush; an unparsable string throws.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets layout direction and every visible label, filter item and column header for the
        /// chosen language; printing later reads these headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "قروض الموظفين"; txtPageSubtitle.Text = "إدارة قروض الموظفين وأقساطها";
                lblStatTotal.Text = "الإجمالي"; lblStatActive.Text = "نشط"; lblStatCompleted.Text = "مكتمل";
                lblStatTotalLoan.Text = "إجمالي القروض"; lblStatRemaining.Text = "المتبقي";
                statusAll.Content = "كل الحالات"; statusActive2.Content = "نشط"; statusCompleted.Content = "مكتمل"; statusPending2.Content = "قيد الانتظار";
                txtSearch.ToolTip = "بحث بالاسم أو الكود";
                txtAddBtn.Text = "إضافة"; txtImportLoanBtn.Text = "استيراد من Excel"; txtEditBtn.Text = "تعديل"; txtDeleteBtn.Text = "حذف"; txtPrintBtn.Text = "طباعة";
                lblPageSize.Text = "عرض:"; lblGridTitle.Text = "قائمة القروض"; colEmpCode.Header = "كود"; colEmpName.Header = "الموظف"; colLoanAmount.Header = "مبلغ القرض";
                colInstallment.Header = "القسط"; colPaidCount.Header = "المدفوع"; colRemaining.Header = "المتبقي"; colStartDate.Header = "البداية"; colStatus.Header = "الحالة";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 القسط الشهري = مبلغ القرض ÷ عدد الأقساط | لا يمكن حذف قرض تم سداد أقساط منه";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employee Loans"; txtPageSubtitle.Text = "Manage employee loans and installments";
                lblStatTotal.Text = "Total"; lblStatActive.Text = "Active"; lblStatCompleted.Text = "Completed";
                lblStatTotalLoan.Text = "Total Loans"; lblStatRemaining.Text = "Remaining";
                statusAll.Content = "All"; statusActive2.Content = "Active"; statusCompleted.Content = "Completed"; statusPending2.Content = "Pending";
                txtSearch.ToolTip = "Search by name or code";
                txtAddBtn.Text = "Add"; txtImportLoanBtn.Text = "Import from Excel"; txtEditBtn.Text = "Edit"; txtDeleteBtn.Text = "Delete"; txtPrintBtn.Text = "Print";
                lblPageSize.Text = "Show:"; lblGridTitle.Text = "Loans List"; colEmpCode.Header = "Code"; colEmpName.Header = "Employee"; colLoanAmount.Header = "Loan Amount";
                colInstallment.Header = "Installment"; colPaidCount.Header = "Paid"; colRemaining.Header = "Remaining"; colStartDate.Header = "Start"; colStatus.Header = "Status";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Monthly installment = Loan / Installments | Cannot delete loan with paid installments";
            }
        }
        #endregion
    }
}
