/*
 * Shows salary increment records in a paged, filterable grid and lets the user add, edit, apply,
 * delete and print them. LoadData joins salary_increments with employees, turns each row into an
 * IncrementRow with its status text and colours, and then refreshes the summary figures and the
 * grid. ApplyFilters is the one path to the grid: it narrows _allRows by search text and status,
 * then slices the result into the current page. Applying an increment writes the new basic salary
 * to the employee's current salary row, marks the increment approved, records both changes with
 * the sync service when one exists, and reloads. Language and theme are held in fields and read by
 * the labels, grid headers, status text and print output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Windows;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Payroll.Payroll2
{
    public partial class SalaryIncrementsPage : UserControl, IThemeable
    {
        /// <summary>
        /// _allRows holds every loaded increment; _filteredRows is the subset that matches the
        /// search and status filter, across all pages, and is also what BtnPrint_Click prints.
        /// </summary>
        List<IncrementRow> _allRows = new(), _filteredRows = new();
        /// <summary>
        /// _language 0 selects Arabic text and right-to-left layout, and any other value selects
        /// English. _currentPage is 1-based and is clamped by ApplyFilters so it never exceeds
        /// _totalPages.
        /// </summary>
        int _language, _currentPage = 1, _pageSize = 25, _totalPages = 1;
        /// <summary>
        /// _loaded is set right after InitializeComponent, so change events raised while the
        /// controls are still being built return early from ApplyFilters.
        /// </summary>
        bool _isDarkMode, _loaded;
        /// <summary>
        /// Stays null when there is no connection string or construction throws; every sync call
        /// below is skipped in that case.
        /// </summary>
        SyncService? _syncService;

        public SalaryIncrementsPage()
        {
            // _loaded must be true before LoadData runs, because LoadData ends by calling
            // ApplyFilters, which does nothing while the flag is false.
            InitializeComponent(); _loaded = true;
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Without payroll access the constructor stops here, so no language, theme or data is
            // applied.
            if (!Services.PermissionGate.RequireAccess(this, "payroll", true)) return;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "payroll");
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
        }

        #region Data
        /// <summary>
        /// Rebuilds _allRows from the database and then refreshes the stats and the grid. Any
        /// exception shows as a red status message and leaves the earlier rows in place only if it
        /// is thrown before the Clear call.
        /// </summary>
        void LoadData()
        {
            try
            {
                // The display name uses the column for the current language and falls back to the
                // Arabic name, then to an empty string, when that value is NULL.
                string nameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    "\r\n                    SELECT si.Id, si.emp_id, e.emp_code,\r\n                        ISNULL(" + nameCol + ", ISNULL(e.full_name_ar,'')) AS emp_name,\r\n                        ISNULL(si.increment_code,'') AS increment_code,\r\n                        ISNULL(si.increment_type,'') AS increment_type,\r\n                        ISNULL(si.old_basic_salary, 0) AS old_basic_salary,\r\n                        ISNULL(si.increment_amount, 0) AS increment_amount,\r\n                        ISNULL(si.increment_pct, 0) AS increment_pct,\r\n                        ISNULL(si.new_basic_salary, 0) AS new_basic_salary,\r\n                        si.effective_date, ISNULL(si.reason,'') AS reason, ISNULL(si.reason_en,'') AS reason_en,\r\n                        si.approved_by, si.approval_date\r\n                    FROM salary_increments si\r\n                    INNER JOIN employees e ON si.emp_id = e.emp_code\r\n               \r\n                    ORDER BY si.effective_date DESC");

                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    decimal pct = r["increment_pct"] != DBNull.Value ? Convert.ToDecimal(r["increment_pct"]) : 0;
                    // A row counts as applied only when approved_by is set; approval_date plays no
                    // part in the status.
                    bool isApproved = r["approved_by"] != DBNull.Value;
                    string statusKey = isApproved ? "Applied" : "Pending";

                    // pct_display formats the percentage to one decimal, for example 7.5 becomes
                    // "7.5%". In English the reason falls back to the Arabic text when reason_en
                    // is blank.
                    _allRows.Add(new IncrementRow
                    {
                        Id = Convert.ToInt32(r["Id"]), emp_id = r["emp_id"]?.ToString()?.Trim() ?? "",
                        emp_code = r["emp_code"]?.ToString()?.Trim() ?? "", emp_name = r["emp_name"]?.ToString()?.Trim() ?? "",
                        increment_code = r["increment_code"]?.ToString()?.Trim() ?? "",
                        increment_type = r["increment_type"]?.ToString()?.Trim() ?? "",
                        old_basic_salary = r["old_basic_salary"] != DBNull.Value ? Convert.ToDecimal(r["old_basic_salary"]) : 0,
                        increment_amount = r["increment_amount"] != DBNull.Value ? Convert.ToDecimal(r["increment_amount"]) : 0,
                        increment_pct = pct, pct_display = $"{pct:N1}%",
                        new_basic_salary = r["new_basic_salary"] != DBNull.Value ? Convert.ToDecimal(r["new_basic_salary"]) : 0,
                        effective_date = r["effective_date"] == DBNull.Value ? null : Convert.ToDateTime(r["effective_date"]),
                        reason = _language == 0 ? (r["reason"]?.ToString()?.Trim() ?? "") : (!string.IsNullOrWhiteSpace(r["reason_en"]?.ToString()) ? r["reason_en"].ToString().Trim() : r["reason"]?.ToString()?.Trim() ?? ""),
                        is_approved = isApproved,
                        status_display = GetStatusDisplay(statusKey),
                        status_bg = new SolidColorBrush(GetStatusColor(statusKey, true)),
                        status_fg = new SolidColorBrush(GetStatusColor(statusKey, false))
                    });
                }
                // UpdateStats uses every loaded row, while ApplyFilters uses the current filter
                // and page, so the cards stay the same while the user filters.
                UpdateStats(); ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} زيادة" : $"Loaded {_allRows.Count} increments", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Arabic swaps in translated labels for the two known keys; English shows the key itself,
        /// and an unknown key is shown unchanged in both languages.
        /// </summary>
        string GetStatusDisplay(string s) => _language == 0 ? s switch { "Pending" => "قيد الانتظار", "Applied" => "مطبّق", _ => s } : s;
        /// <summary>
        /// bg true gives the light pill background and false gives the darker text colour for the
        /// same status. Any key other than Pending or Applied falls back to grey.
        /// </summary>
        Color GetStatusColor(string s, bool bg) => s switch
        { "Pending" => (Color)ColorConverter.ConvertFromString(bg ? "#FEF3C7" : "#92400E"), "Applied" => (Color)ColorConverter.ConvertFromString(bg ? "#DCFCE7" : "#166534"),
          _ => (Color)ColorConverter.ConvertFromString(bg ? "#F1F5F9" : "#64748B") };

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; null becomes
        /// an empty string.
        /// </summary>
        static string Esc(string? v) => (v ?? "").Replace("'", "''");

        /// <summary>
        /// The total-increase card sums increment_amount over applied rows only.
        /// </summary>
        void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatApplied.Text = _allRows.Count(r => r.is_approved).ToString();
            txtStatPending.Text = _allRows.Count(r => !r.is_approved).ToString();
            txtStatTotalIncrease.Text = _allRows.Where(r => r.is_approved).Sum(r => r.increment_amount).ToString("N0");
            // The average counts only applied rows with a positive percentage. For example,
            // applied rows at 5% and 10% plus one at 0% give 7.5%. With no such rows the card
            // shows "0%".
            var applied = _allRows.Where(r => r.is_approved && r.increment_pct > 0).ToList();
            txtStatAvgPct.Text = applied.Any() ? $"{applied.Average(r => r.increment_pct):N1}%" : "0%";
        }
        #endregion

        #region Filters & Paging
        /// <summary>
        /// Every search, filter, page size and paging event goes through here, so the grid, page
        /// label and record count always match each other.
        /// </summary>
        void ApplyFilters()
        {
            if (!_loaded) return;
            // A status item with no Tag is treated as "All", which applies no status filter.
            string search = txtSearch.Text?.Trim().ToLower() ?? ""; string statusF = (cmbStatusFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            _filteredRows = _allRows.Where(r =>
            {
                // Search is a case-insensitive substring match against either the employee name or
                // the employee code.
                if (!string.IsNullOrEmpty(search) && !r.emp_name.ToLower().Contains(search) && !r.emp_code.ToLower().Contains(search)) return false;
                if (statusF == "Applied" && !r.is_approved) return false; if (statusF == "Pending" && r.is_approved) return false;
                return true;
            }).ToList();
            // For example, 60 matches with page size 25 give Ceiling(2.4) = 3 pages. An empty
            // result still counts as one page, so _currentPage never drops below 1.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize)); if (_currentPage > _totalPages) _currentPage = _totalPages;
            // Page 3 in that example skips 50 rows and shows the remaining 10.
            dgMain.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}"; txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} زيادة" : $"{_filteredRows.Count} increments";
        }
        #endregion

        #region Events
        /// <summary>
        /// Opens the editor with an empty increment code, where the edit paths pass the selected
        /// row's code. The list reloads only when the dialog returns true.
        /// </summary>
        void BtnAdd_Click(object s, RoutedEventArgs e) { var w = new AddSalaryIncrementWindow(_language, ""); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); if (w.ShowDialog() == true) LoadData(); }

        void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is not IncrementRow r) return;
            // Applied increments are locked. The same check guards double-click and delete.
            if (r.is_approved) { UpdateStatus(_language == 0 ? "لا يمكن تعديل زيادة مطبّقة" : "Cannot edit applied increment", false); return; }
            var w = new AddSalaryIncrementWindow(_language, r.increment_code); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this);
            if (w.ShowDialog() == true) LoadData();
        }

        /// <summary>
        /// Does the same as BtnEdit_Click, so a change to the edit rules has to be made in both
        /// places.
        /// </summary>
        void DgMain_DoubleClick(object s, MouseButtonEventArgs e)
        { if (dgMain.SelectedItem is not IncrementRow r) return; if (r.is_approved) { UpdateStatus(_language == 0 ? "لا يمكن تعديل زيادة مطبّقة" : "Cannot edit applied increment", false); return; } var w = new AddSalaryIncrementWindow(_language, r.increment_code); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); if (w.ShowDialog() == true) LoadData(); }

        /// <summary>تطبيق الزيادة: يحدّث الراتب الأساسي في employee_salaries</summary>
        void BtnApply_Click(object s, RoutedEventArgs e)
        {
            // This is the only handler here that checks edit permission itself; the others rely on
            // the PermissionGate.ApplyToButtons call made on Loaded.
            if (!PermissionGate.CanEdit("payroll")) { Tools.msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (dgMain.SelectedItem is not IncrementRow r) return;
            if (r.is_approved) { UpdateStatus(_language == 0 ? "الزيادة مطبّقة بالفعل" : "Already applied", false); return; }

            // The confirmation shows old, new and increment amounts to two decimals. A false
            // result from msk_ask.Show cancels with no changes made.
            if (!msk_ask.Show(_language == 0
                ? $"تطبيق زيادة '{r.emp_name}'؟\nالراتب: {r.old_basic_salary:N2} → {r.new_basic_salary:N2} (+{r.increment_amount:N2})"
                : $"Apply increment for '{r.emp_name}'?\nSalary: {r.old_basic_salary:N2} → {r.new_basic_salary:N2} (+{r.increment_amount:N2})"))
                return;
            try
            {
                // 1) تحديث الراتب الأساسي في employee_salaries (is_current=1) — مع sync
                string empCode = DatabaseHelper.ExecuteScalar<string>(
                    $"SELECT emp_code FROM employees WHERE emp_code='{Esc(r.emp_id)}'") ?? "";

                if (!string.IsNullOrEmpty(empCode))
                {
                    // Only the row flagged is_current=1 changes. total_salary is rebuilt as the
                    // new basic plus four allowances, with NULL counting as 0: a basic of 5000
                    // with housing 1000, transport 500, no phone and other 200 gives 6700.
                    DatabaseHelper.ExecuteNonQuery(
                        $@"UPDATE employee_salaries SET
                            basic_salary={r.new_basic_salary},
                            total_salary={r.new_basic_salary} + ISNULL(housing_allowance,0) + ISNULL(transport_allowance,0) + ISNULL(phone_allowance,0) + ISNULL(other_allowance,0),
                            Iding={App.UserCode}, pc_nm=N'{Esc(Environment.MachineName)}'
                            WHERE emp_id=N'{Esc(empCode)}' AND is_current=1");

                    if (_syncService != null)
                    {
                        // The updated row is read back so the sync record carries the values the
                        // database now holds, not the values computed locally.
                        var sd = DatabaseHelper.ExecuteQuery(
                            $"SELECT effective_date, basic_salary, total_salary FROM employee_salaries WHERE emp_id=N'{Esc(empCode)}' AND is_current=1");
                        if (sd.Rows.Count > 0)
                        {
                            // effective_date is sent as yyyy-MM-dd text. The same anonymous object
                            // is passed as both arguments of TrackUpdate.
                            var pk = new { emp_id = empCode, effective_date = Convert.ToDateTime(sd.Rows[0]["effective_date"]).ToString("yyyy-MM-dd"), basic_salary = sd.Rows[0]["basic_salary"], total_salary = sd.Rows[0]["total_salary"] };
                            _syncService.TrackUpdate("employee_salaries", 0, pk, pk);
                        }
                    }
                }

                // 2) تحديث حالة الزيادة → مطبّقة — مع sync
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE salary_increments SET
                        approved_by={App.UserCode}, approval_date=GETDATE(),
                        Iding={App.UserCode}, pc_nm=N'{Esc(Environment.MachineName)}'
                        WHERE increment_code='{Esc(r.increment_code)}'");

                // approval_date in the sync record comes from the local clock, while the database
                // row uses the server's GETDATE.
                if (_syncService != null)
                {
                    var pk = new { increment_code = r.increment_code, approved_by = App.UserCode, approval_date = DateTime.Now };
                    _syncService.TrackUpdate("salary_increments", 0, pk, pk);
                }

                // The reload recomputes the row's status, so it shows as Applied and becomes
                // locked against edit and delete.
                LoadData();
                UpdateStatus(_language == 0 ? "✅ تم تطبيق الزيادة وتحديث الراتب" : "✅ Increment applied & salary updated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only pending increments can be deleted. The row is matched by increment_code, and the
        /// sync record carries only that code.
        /// </summary>
        void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is not IncrementRow r) return;
            if (r.is_approved) { UpdateStatus(_language == 0 ? "لا يمكن حذف زيادة مطبّقة" : "Cannot delete applied increment", false); return; }
            if (!msk_ask.Show(_language == 0 ? "حذف زيادة '" + r.emp_name + "'؟" : "Delete increment for '" + r.emp_name + "'?")) return;
            try { DatabaseHelper.ExecuteNonQuery("DELETE FROM salary_increments WHERE increment_code='" + Esc(r.increment_code) + "'"); if (_syncService != null) _syncService.TrackDelete("salary_increments", 0, new { increment_code = r.increment_code }); LoadData(); UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true); } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Loads the filtered rows from every page into the App report buffers and opens the print
        /// preview. Nothing is printed when the filter matches no rows.
        /// </summary>
        void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The subtitle is built from the stat labels and values as they are shown, so it
                // follows the current language.
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = $"{lblStatTotal.Text}: {txtStatTotal.Text} | {lblStatApplied.Text}: {txtStatApplied.Text} | {lblStatTotalIncrease.Text}: {txtStatTotalIncrease.Text} | {lblStatAvgPct.Text}: {txtStatAvgPct.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Clears column widths and headers before the eight used columns are set, so
                // values left over from another report are not carried over.
                for (int i = 1; i <= 8; i++) { App.rep_cols_w[i] = 0; }
                for (int i = 1; i <= 8; i++) App.rep_cols_h[i] = 0;
                for (int i = 9; i <= 26; i++)
                { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "1";
                // The employee name column gets the widest share; the other seven stay narrow.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6.5; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 1.5; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2;
                // Report headers are read from the grid column headers that ApplyLanguage sets, so
                // the printout uses the current language.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? ""; App.rep_cols[3] = colOldSalary.Header?.ToString() ?? ""; App.rep_cols[4] = colIncAmount.Header?.ToString() ?? ""; App.rep_cols[5] = colIncPct.Header?.ToString() ?? ""; App.rep_cols[6] = colNewSalary.Header?.ToString() ?? ""; App.rep_cols[7] = colEffDate.Header?.ToString() ?? ""; App.rep_cols[8] = colStatus.Header?.ToString() ?? "";
                // Each buffer has one slot more than the row count; the loop below fills only the
                // first Count slots.
                int n = _filteredRows.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                // The reason column is not included in the printout. Dates are printed as
                // yyyy-MM-dd and a missing date prints as empty.
                for (int i = 0; i < _filteredRows.Count; i++) { var r = _filteredRows[i]; App.data1[i] = r.emp_code; App.data2[i] = r.emp_name; App.data3[i] = r.old_basic_salary.ToString("N2"); App.data4[i] = r.increment_amount.ToString("N2"); App.data5[i] = r.pct_display; App.data6[i] = r.new_basic_salary.ToString("N2"); App.data7[i] = r.effective_date?.ToString("yyyy-MM-dd") ?? ""; App.data8[i] = r.status_display; }
                App.ReportName = txtPageTitle.Text; var pv = new PrintPreviewWindow("Store_code", txtPageTitle.Text); pv.ApplyTheme(_isDarkMode); pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Prev and Next stay within 1.._totalPages; First and Last jump straight to the ends.
        /// </summary>
        void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }
        /// <summary>
        /// The page size is parsed from the item's Content text; an item that does not parse leaves
        /// the size and page unchanged.
        /// </summary>
        void CmbPageSize_Changed(object s, SelectionChangedEventArgs e) { if (cmbPageSize.SelectedItem is ComboBoxItem si && int.TryParse(si.Content?.ToString(), out int v)) { _pageSize = v; _currentPage = 1; ApplyFilters(); } }
        /// <summary>
        /// Any change of search or filter goes back to page 1, so a narrower result never opens on
        /// a page past its end.
        /// </summary>
        void TxtSearch_Changed(object s, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        void CmbFilter_Changed(object s, SelectionChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Re-filtering relies on the change handlers fired by these two assignments; no explicit
        /// ApplyFilters call is made.
        /// </summary>
        void BtnClearFilter_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbStatusFilter.SelectedIndex = 0; }
        /// <summary>
        /// Clears the filters and then reloads from the database.
        /// </summary>
        void BtnRefresh_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbStatusFilter.SelectedIndex = 0; LoadData(); }

        void BtnHelp_Click(object s, RoutedEventArgs e) { var w = new Windows.SalaryIncrementsHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog(); }
        /// <summary>
        /// Only hides the control; the page stays loaded and keeps its state.
        /// </summary>
        void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        /// <summary>
        /// Inside a desktop window the page is closed through that window; otherwise it is detached
        /// from a ContentControl parent, and in any other case nothing happens.
        /// </summary>
        void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }
        #endregion

        #region Theme
        /// <summary>
        /// A failed toast is ignored, so the status text and the green or red indicator are still
        /// updated.
        /// </summary>
        void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }
        /// <summary>
        /// Swaps the brushes stored under fixed resource keys in this control for dark or light
        /// values, then refreshes the grid items so rows are drawn again. Status pill colours are
        /// set per row in LoadData and do not change with the theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569"); }
            else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#14532D"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1"); }
            // The filter card is set directly rather than through a resource key.
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgMain.Items.Refresh();
        }
        /// <summary>
        /// Creates a new brush from a hex colour string each time it is called.
        /// </summary>
        SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets labels, button text, filter items and grid headers for the current language, and
        /// the layout direction to match. LoadData reads _language separately for names, reasons
        /// and status text.
        /// </summary>
        void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "زيادات الرواتب"; txtPageSubtitle.Text = "إدارة الزيادات والعلاوات السنوية للموظفين";
                lblStatTotal.Text = "الإجمالي"; lblStatApplied.Text = "مطبّق"; lblStatPending.Text = "قيد الانتظار"; lblStatTotalIncrease.Text = "إجمالي الزيادات"; lblStatAvgPct.Text = "متوسط النسبة";
                statusAll.Content = "كل الحالات"; statusPending2.Content = "قيد الانتظار"; statusApplied.Content = "مطبّق";
                txtSearch.ToolTip = "بحث بالاسم أو الكود";
                txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtApplyBtn.Text = "تطبيق"; txtDeleteBtn.Text = "حذف"; txtPrintBtn.Text = "طباعة";
                lblPageSize.Text = "عرض:"; lblGridTitle.Text = "قائمة الزيادات";
                colEmpCode.Header = "كود"; colEmpName.Header = "الموظف"; colOldSalary.Header = "الراتب القديم"; colIncAmount.Header = "الزيادة"; colIncPct.Header = "النسبة"; colNewSalary.Header = "الراتب الجديد"; colEffDate.Header = "تاريخ السريان"; colReason.Header = "السبب"; colStatus.Header = "الحالة";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 'تطبيق' يحدّث الراتب الأساسي تلقائياً | لا يمكن تعديل/حذف المطبّقة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Salary Increments"; txtPageSubtitle.Text = "Manage employee salary increases";
                lblStatTotal.Text = "Total"; lblStatApplied.Text = "Applied"; lblStatPending.Text = "Pending"; lblStatTotalIncrease.Text = "Total Increase"; lblStatAvgPct.Text = "Avg %";
                statusAll.Content = "All"; statusPending2.Content = "Pending"; statusApplied.Content = "Applied";
                txtSearch.ToolTip = "Search by name or code";
                txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtApplyBtn.Text = "Apply"; txtDeleteBtn.Text = "Delete"; txtPrintBtn.Text = "Print";
                lblPageSize.Text = "Show:"; lblGridTitle.Text = "Increments List";
                colEmpCode.Header = "Code"; colEmpName.Header = "Employee"; colOldSalary.Header = "Old Salary"; colIncAmount.Header = "Increase"; colIncPct.Header = "%"; colNewSalary.Header = "New Salary"; colEffDate.Header = "Effective"; colReason.Header = "Reason"; colStatus.Header = "Status";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 'Apply' auto-updates basic salary | Cannot edit/delete applied";
            }
        }
        #endregion
    }
}
