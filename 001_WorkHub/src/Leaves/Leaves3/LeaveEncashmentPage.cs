/*
 * Lets a user list, search, create, edit, delete and print leave encashment records, which turn
 * leave days into a cash amount. The constructor checks edit permission, then fills the lookups in
 * LoadCombos and the grid in LoadData. LoadData rebuilds _allRows; UpdateKPIs and ApplyFilter
 * derive the counters and _filtered from it, and the grid shows _filtered. Selecting a row copies
 * it into the form through FillForm, which sets _editId and _editEncashCode; BtnSave_Click uses
 * them to pick UPDATE or INSERT, and ClearForm resets them before the reload. Saves and deletes
 * are also reported to SyncService when it could be created, and printing copies _filtered into
 * static App report arrays before opening a preview.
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
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Leaves.Leaves3
{
    public partial class LeaveEncashmentPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic texts, the full_name_ar and aname columns, and right-to-left layout;
        /// any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Zero means the form holds a new record, so saving inserts; FillForm sets it to the row
        /// Id, so saving updates.
        /// </summary>
        private int _editId = 0;
        /// <summary>
        /// Holds the code as it was loaded, because the UPDATE matches on this value while also
        /// writing the code from the form, so the code can be edited and still update the original
        /// row.
        /// </summary>
        private string _editEncashCode = "";
        /// <summary>
        /// Stays null when App.dbConns is empty or construction fails, and each Track call below
        /// checks for null first.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// The full result of the last LoadData; _filtered is the searched subset, bound to the
        /// grid and used for printing.
        /// </summary>
        private List<EncashRow> _allRows = new();
        private List<EncashRow> _filtered = new();

        public LeaveEncashmentPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Without edit rights the page is denied and the constructor returns early, so no
            // combos, data or sync service are set up.
            if (!PermissionGate.CanEdit("leaves")) { PermissionGate.DenyAndClose(this, null); return; }
            // Button permissions are applied each time Loaded fires.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "leaves");
            // A failure to build the sync service is swallowed, and the page then works without
            // change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // ApplyLanguage runs before LoadData, so the load result written by UpdateStatus
            // replaces the "Ready" text.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadCombos(); LoadData();
        }

        // ══════════════════════════════════════════════════════════════
        // Load combos
        // ══════════════════════════════════════════════════════════════
        // ══════════════════════════════════════════════════════════════
        // Employee picker — SearchControl
        // ══════════════════════════════════════════════════════════════
        private Dictionary<string, string> _empNames = new();

        /// <summary>
        /// Fills the employee picker, the leave type, year and status combos, using the current
        /// language for both the text and the SQL column names.
        /// </summary>
        private void LoadCombos()
        {
            // A failed query skips the rest of this block silently, but the year and status combos
            // below are filled anyway because they sit outside the try.
            try
            {
                // Employee search source + name lookup
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                // The column name is chosen by language and placed straight into the query text.
                string enameSql = _language == 0 ? "full_name_ar" : "full_name_en";
                foreach (DataRow er in DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {enameSql} as nm FROM employees WHERE is_active=1 ORDER BY {enameSql}").Rows)
                {
                    // A null code becomes an empty string, which is then stored and listed like
                    // any other key.
                    string code = er["emp_code"]?.ToString() ?? "";
                    string nm = $"{code} - {er["nm"]}";
                    // Keyed by code, so a repeated code overwrites the earlier entry. SetEmployee
                    // uses it to show "code - name" from a code alone, for example "E001 - name".
                    _empNames[code] = nm;
                    searchEmployee.AddItem(nm, code);
                }

                string lc = _language == 0 ? "aname" : "ename";
                var dtLt = DatabaseHelper.ExecuteQuery($"SELECT code, {lc} as nm FROM leave_types WHERE is_active=1 ORDER BY {lc}");
                // The first entry has an empty Id and acts as a placeholder; BtnSave_Click rejects
                // an empty leave type, so it blocks saving.
                var ltList = new List<object> { new LookupOption { Id = "", Name = _language == 0 ? "— اختر —" : "— Select —" } };
                foreach (DataRow r in dtLt.Rows)
                    ltList.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["nm"]?.ToString() ?? "" });
                cmbLeaveType.DisplayMemberPath = "Name"; cmbLeaveType.SelectedValuePath = "Id";
                cmbLeaveType.ItemsSource = ltList; cmbLeaveType.SelectedIndex = 0;
            }
            catch { }

            // Year combo (current year and past 3)
            int cy = DateTime.Today.Year;
            cmbYear.Items.Clear();
            // Adds four years, newest first (cy, cy-1, cy-2, cy-3), so index 0 is the current
            // year; the int in Tag is what saving and FillForm read.
            for (int y = cy; y >= cy - 3; y--) { cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y }); }
            cmbYear.SelectedIndex = 0;

            // Val holds the status string stored in the database, Name the localized label; the
            // same four values drive the badge switch in LoadData.
            var stList = new List<object>
            {
                new LookupOption { Val = "Pending",  Name = _language==0?"⏳ معلق":"⏳ Pending" },
                new LookupOption { Val = "Approved", Name = _language==0?"✅ معتمد":"✅ Approved" },
                new LookupOption { Val = "Paid",     Name = _language==0?"💰 مدفوع":"💰 Paid" },
                new LookupOption { Val = "Rejected", Name = _language==0?"❌ مرفوض":"❌ Rejected" },
            };
            cmbStatus.DisplayMemberPath = "Name"; cmbStatus.SelectedValuePath = "Val";
            // Index 0 makes Pending the default status for a new record.
            cmbStatus.ItemsSource = stList; cmbStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// The only source of the employee code used when saving; empty means none chosen.
        /// </summary>
        private string _selectedEmpId = "";

        /// <summary>
        /// Null or empty shows the placeholder. Otherwise it shows the looked-up "code - name", and
        /// falls back to the raw code when the code is missing from _empNames, as happens for an
        /// employee not returned by the is_active=1 query.
        /// </summary>
        private void SetEmployee(string? code)
        {
            _selectedEmpId = code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : (_empNames.TryGetValue(_selectedEmpId, out var nm) && !string.IsNullOrEmpty(nm) ? nm : _selectedEmpId);
        }

        /// <summary>
        /// Opens the popup first, then the search control inside it.
        /// </summary>
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        /// <summary>
        /// Picking an item stores its code through SetEmployee and closes the popup.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, Work_Hub.Controls.SearchItemSelectedEventArgs e)
        {
            SetEmployee(e.Code);
            popupEmployee.IsOpen = false;
        }

        /// <summary>
        /// Closing the search without a choice also closes the popup and leaves the selection
        /// unchanged.
        /// </summary>
        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        // ══════════════════════════════════════════════════════════════
        // Load data
        // ══════════════════════════════════════════════════════════════
        private void LoadData()
        {
            try
            {
                string ec = _language == 0 ? "full_name_ar" : "full_name_en";
                string lc = _language == 0 ? "aname" : "ename";

                // LEFT JOINs keep encashment rows whose employee or leave type has no match; ename
                // and ltname are then null. Rows come newest first by created_date.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT le.*, e.{ec} as ename,
                          e.emp_code, lt.{lc} as ltname
                    FROM leave_encashment le
                    LEFT JOIN employees e ON le.emp_id=e.emp_code
                    LEFT JOIN leave_types lt ON le.leave_type_id=lt.code
                    ORDER BY le.created_date DESC");

                // Replaced with a new list rather than cleared, so the old _filtered list still
                // bound to the grid is left untouched until ApplyFilter runs.
                _allRows = new List<EncashRow>();
                foreach (DataRow r in dt.Rows)
                {
                    // A database NULL becomes an empty string here. That value, like any unknown
                    // status, falls into the default case and shows the pending badge, but it is
                    // not counted as Pending in UpdateKPIs.
                    string status = r["status"]?.ToString() ?? "Pending";
                    SolidColorBrush bg, fg; string st;
                    switch (status)
                    {
                        case "Approved": bg = TB("#DCFCE7"); fg = TB("#166534"); st = _language == 0 ? "✅ معتمد" : "✅ Approved"; break;
                        case "Paid": bg = TB("#F3E8FF"); fg = TB("#581C87"); st = _language == 0 ? "💰 مدفوع" : "💰 Paid"; break;
                        case "Rejected": bg = TB("#FEE2E2"); fg = TB("#991B1B"); st = _language == 0 ? "❌ مرفوض" : "❌ Rejected"; break;
                        default: bg = TB("#FEF3C7"); fg = TB("#92400E"); st = _language == 0 ? "⏳ معلق" : "⏳ Pending"; break;
                    }
                    // A NULL total counts as 0; amount_display uses N0, so 1500 shows as "1,500"
                    // under an en-US culture.
                    decimal amt = r["total_amount"] != DBNull.Value ? Convert.ToDecimal(r["total_amount"]) : 0;
                    // For an unmatched employee, emp_name becomes " - " because both joined values
                    // are empty.
                    _allRows.Add(new EncashRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        encash_code = r["encash_code"]?.ToString() ?? "",
                        emp_name = $"{r["emp_code"]} - {r["ename"]}",
                        leave_type = r["ltname"]?.ToString() ?? "",
                        days_display = r["days_encashed"] != DBNull.Value ? Convert.ToDecimal(r["days_encashed"]).ToString("N1") : "",
                        amount_display = amt.ToString("N0"),
                        status_text = st,
                        status_bg = bg,
                        status_fg = fg,
                        emp_code = r["emp_id"]?.ToString() ?? "",
                        leave_type_code = r["leave_type_id"]?.ToString() ?? "",
                        year = r["encash_year"] != DBNull.Value ? Convert.ToInt32(r["encash_year"]) : 0,
                        days_encashed = r["days_encashed"] != DBNull.Value ? Convert.ToDecimal(r["days_encashed"]) : 0,
                        daily_rate = r["daily_rate"] != DBNull.Value ? Convert.ToDecimal(r["daily_rate"]) : 0,
                        total_amount = amt,
                        status = status,
                        payroll_month = dt.Columns.Contains("payroll_month") && r["payroll_month"] != DBNull.Value
                            ? Convert.ToDateTime(r["payroll_month"]) : (DateTime?)null
                    });
                }
                // The KPIs are computed from all rows. The filter is reapplied so the current
                // search text still applies after a reload.
                UpdateKPIs();
                ApplyFilter();
                UpdateStatus(_language == 0 ? $"{_allRows.Count} طلب صرف" : $"{_allRows.Count} encashments", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Counts over _allRows, not the filtered view. For example, rows Approved 100, Paid 50 and
        /// Pending 30 give K1 3, K2 1, K3 2 and K4 150.
        /// </summary>
        private void UpdateKPIs()
        {
            if (_allRows == null) return;
            txtK1.Text = _allRows.Count.ToString();
            txtK2.Text = _allRows.Count(r => r.status == "Pending").ToString();
            txtK3.Text = _allRows.Count(r => r.status == "Approved" || r.status == "Paid").ToString();
            txtK4.Text = _allRows.Where(r => r.status == "Approved" || r.status == "Paid").Sum(r => r.total_amount).ToString("N0");
        }

        /// <summary>
        /// Matches case-insensitively as a substring of emp_name or encash_code; an empty search
        /// copies all rows.
        /// </summary>
        private void ApplyFilter()
        {
            if (_allRows == null) return;
            string s = txtSearch.Text?.Trim().ToLower() ?? "";
            _filtered = string.IsNullOrEmpty(s) ? _allRows.ToList()
                : _allRows.Where(r => r.emp_name.ToLower().Contains(s) || r.encash_code.ToLower().Contains(s)).ToList();
            // A new list is assigned each time, so the grid rebinds to the current results.
            dgEncash.ItemsSource = _filtered;
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();

        /// <summary>
        /// When the selection becomes null, as in ClearForm, the pattern fails and the form is not
        /// refilled.
        /// </summary>
        private void DgEncash_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgEncash.SelectedItem is EncashRow r) FillForm(r);
        }

        /// <summary>
        /// Loads a grid row into the form and switches it to edit mode by setting _editId and
        /// _editEncashCode.
        /// </summary>
        private void FillForm(EncashRow r)
        {
            _editId = r.Id; _editEncashCode = r.encash_code;
            txtEncCode.Text = r.encash_code;
            SetEmployee(r.emp_code ?? "");
            cmbLeaveType.SelectedValue = r.leave_type_code;
            // Selects the year by its Tag; if the row's year is not one of the four listed, the
            // previous selection stays.
            foreach (ComboBoxItem ci in cmbYear.Items) if (ci.Tag is int y && y == r.year) { cmbYear.SelectedItem = ci; break; }
            // Zero values are shown as blank fields rather than 0.
            txtDaysEnc.Text = r.days_encashed > 0 ? r.days_encashed.ToString("N1") : "";
            txtDailyRate.Text = r.daily_rate > 0 ? r.daily_rate.ToString("N2") : "";
            // Display only; saving recomputes the total from days and rate.
            txtTotal.Text = r.total_amount > 0 ? r.total_amount.ToString("N2") : "";
            cmbStatus.SelectedValue = r.status;
            dpPayrollMonth.SelectedDate = r.payroll_month;
        }

        /// <summary>
        /// Unparsable text counts as 0. For example, days 2.5 and rate 100 give "250.00". Parsing
        /// accepts group separators, so the N2 values written by FillForm read back correctly.
        /// </summary>
        private void TxtCalc_Changed(object s, TextChangedEventArgs e)
        {
            decimal days = decimal.TryParse(txtDaysEnc.Text, out var d) ? d : 0;
            decimal rate = decimal.TryParse(txtDailyRate.Text, out var rt) ? rt : 0;
            txtTotal.Text = (days * rate).ToString("N2");
        }

        // ══════════════════════════════════════════════════════════════
        // CRUD
        // ══════════════════════════════════════════════════════════════
        private string GenCode()
        {
            try
            {
                // Takes the text after "EN-" (SUBSTRING from position 4), turns non-numeric parts
                // into NULL, which MAX ignores, and adds 1; with no matching codes the result is 0
                // + 1 = 1.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(encash_code, 4, 50) AS INT)), 0) + 1 AS mx
                    FROM leave_encashment
                    WHERE encash_code LIKE 'EN-%'");
                int n = dt.Rows.Count > 0 && dt.Rows[0]["mx"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["mx"]) : 1;
                // Pads to five digits, so a highest code of EN-00041 yields EN-00042.
                return $"EN-{n:D5}";
            }
            catch
            {
                // If the query fails, a code is built from the time of day, so 14:05:09 gives
                // "EN-140509".
                return $"EN-{DateTime.Now:HHmmss}";
            }
        }

        /// <summary>
        /// New clears the form and proposes a code; saving keeps that code unless the field is
        /// empty.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e) { ClearForm(); txtEncCode.Text = GenCode(); }
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        /// <summary>
        /// Resets every field and the edit state, so the next save inserts.
        /// </summary>
        private void ClearForm()
        {
            _editId = 0; _editEncashCode = "";
            txtEncCode.Text = "";
            SetEmployee("");
            cmbLeaveType.SelectedIndex = 0; cmbYear.SelectedIndex = 0;
            txtDaysEnc.Text = ""; txtDailyRate.Text = ""; txtTotal.Text = "";
            // Clearing the grid selection fires SelectionChanged, but FillForm is skipped because
            // the item is null.
            cmbStatus.SelectedIndex = 0; dgEncash.SelectedItem = null;
            dpPayrollMonth.SelectedDate = null;
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Both the employee and a non-placeholder leave type are required before anything
                // is written.
                string emp = _selectedEmpId;
                string lt = cmbLeaveType.SelectedValue?.ToString() ?? "";
                if (string.IsNullOrEmpty(emp) || string.IsNullOrEmpty(lt))
                { UpdateStatus(_language == 0 ? "اختر الموظف والنوع" : "Select employee & type", false); return; }

                string code = txtEncCode.Text.Trim();
                // A code is generated at save time when the user left the field empty.
                if (string.IsNullOrEmpty(code)) code = GenCode();

                // Falls back to the current year when no year item is selected.
                int year = (cmbYear.SelectedItem as ComboBoxItem)?.Tag is int yr ? yr : DateTime.Today.Year;
                decimal days = decimal.TryParse(txtDaysEnc.Text, out var d) ? d : 0;
                decimal rate = decimal.TryParse(txtDailyRate.Text, out var rt) ? rt : 0;
                // The total is recomputed from days × rate, and the txtTotal text is ignored.
                decimal total = days * rate;
                string status = cmbStatus.SelectedValue?.ToString() ?? "Pending";
                // The approver and approval date are written only when the status is Approved or
                // Paid, and this fragment is appended only to the UPDATE.
                string approveCol = (status == "Approved" || status == "Paid")
                    ? $",approved_by={App.UserCode},approval_date=GETDATE()" : "";

                // Normalised to the first day of the chosen month, so any date in March is stored
                // as that year's March 1 in yyyy-MM-dd form; with no date it writes SQL NULL.
                string payrollMonth = dpPayrollMonth.SelectedDate.HasValue
                    ? $"'{new DateTime(dpPayrollMonth.SelectedDate.Value.Year, dpPayrollMonth.SelectedDate.Value.Month, 1):yyyy-MM-dd}'"
                    : "NULL";

                // A positive _editId, set only by FillForm, means update; zero means insert.
                if (_editId > 0)
                {
                    // Matches the row by the code as it was loaded, so a changed code in the form
                    // renames that row.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_encashment SET encash_code=N'{Sql(code)}', emp_id=N'{Sql(emp)}', leave_type_id=N'{Sql(lt)}', encash_year={year},
                        days_encashed={days}, daily_rate={rate}, total_amount={total}, status=N'{Sql(status)}', payroll_month={payrollMonth},
                        Iding={App.UserCode}, pc_nm=N'{Sql(Environment.MachineName)}'{approveCol} WHERE encash_code=N'{Sql(_editEncashCode)}'");
                    // Tracks the change under _editId with the saved values.
                    if (_syncService != null) _syncService.TrackUpdate("leave_encashment", _editId, new { encash_code = code, emp_id = emp, leave_type_id = lt, encash_year = year, days_encashed = days, daily_rate = rate, total_amount = total, status }, new { encash_code = code, emp_id = emp, leave_type_id = lt, encash_year = year, days_encashed = days, daily_rate = rate, total_amount = total, status });
                }
                else
                {
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO leave_encashment(encash_code,emp_id,leave_type_id,encash_year,days_encashed,daily_rate,total_amount,
                        status,payroll_month,created_by,created_date,Iding,pc_nm)
                        VALUES(N'{Sql(code)}',N'{Sql(emp)}',N'{Sql(lt)}',{year},{days},{rate},{total},N'{Sql(status)}',{payrollMonth},{App.UserCode},GETDATE(),{App.UserCode},N'{Sql(Environment.MachineName)}')");
                    if (_syncService != null)
                    {
                        // Reads the new row's Id as the largest Id in the table right after the
                        // insert.
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM leave_encashment");
                        _syncService.TrackInsert("leave_encashment", newId, new { encash_code = code, emp_id = emp, leave_type_id = lt, encash_year = year, days_encashed = days, daily_rate = rate, total_amount = total, status });
                    }
                }
                // ClearForm runs before LoadData, so edit mode ends and the form is empty when the
                // refreshed grid appears.
                ClearForm(); LoadData(); UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Needs a selected grid row and a Yes confirmation.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgEncash.SelectedItem is not EncashRow r) return;
            // The delete is tracked by Id before the row is removed, and the DELETE matches on
            // encash_code.
            if (MessageBox.Show(_language == 0 ? $"حذف '{r.encash_code}'؟" : $"Delete '{r.encash_code}'?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                try { if (_syncService != null) _syncService.TrackDelete("leave_encashment", r.Id, new { r.encash_code }); DatabaseHelper.ExecuteNonQuery($"DELETE FROM leave_encashment WHERE encash_code=N'{Sql(r.encash_code)}'"); ClearForm(); LoadData(); UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true); }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Prints what the grid currently shows (_filtered), not all rows.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty view reports "No data" and opens no preview.
                if (_filtered == null || _filtered.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The report is passed through static App fields, so every header, width and data
                // array is reset here; otherwise values from an earlier report would remain.
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text}";
                App.rep_sub_hed2 = $"{lblK4.Text}: {txtK4.Text}"; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // Columns from this index through 26 get zero width and an rep_cols_h of -10, and
                // only columns 1 to 6 carry data.
                int dataStart = 7;
                // Headers are read from the grid columns, so the printout uses the language set by
                // ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmp.Header?.ToString() ?? "";
                App.rep_cols[3] = colType.Header?.ToString() ?? "";
                App.rep_cols[4] = colDays.Header?.ToString() ?? "";
                App.rep_cols[5] = colAmount.Header?.ToString() ?? "";
                App.rep_cols[6] = colStatus.Header?.ToString() ?? "";
                App.rep_cols_w[1] = 2.0; App.rep_cols_w[2] = 6.0; App.rep_cols_w[3] = 3.0; App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 3.5; App.rep_cols_w[6] = 3.0;
                for (int i = dataStart; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Each array is one element longer than the row count, so its last slot stays
                // null.
                int cnt = _filtered.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt]; App.data4 = new string[cnt];
                App.data5 = new string[cnt]; App.data6 = new string[cnt]; App.data7 = new string[cnt]; App.data8 = new string[cnt];
                App.data9 = new string[cnt]; App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
                App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt]; App.data16 = new string[cnt];
                App.data17 = new string[cnt]; App.data18 = new string[cnt]; App.data19 = new string[cnt]; App.data20 = new string[cnt];
                App.data21 = new string[cnt]; App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
                App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt]; App.datasignature4 = new string[cnt];
                App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt]; App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt];
                App.datasignature9 = new string[cnt]; App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
                App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt]; App.datalast4 = new string[cnt];
                App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt]; App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt];
                App.datalast9 = new string[cnt]; App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
                App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];
                // Copies the display strings, so printed values match the grid formatting; only
                // data1 to data6 are filled.
                for (int i = 0; i < _filtered.Count; i++)
                {
                    var r = _filtered[i]; App.data1[i] = r.encash_code; App.data2[i] = r.emp_name; App.data3[i] = r.leave_type;
                    App.data4[i] = r.days_display; App.data5[i] = r.amount_display; App.data6[i] = r.status_text;
                }
                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes.
                var pp = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pp.ApplyTheme(_isDarkMode); pp.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the page language and theme and is owned by the hosting window.
            var h = new Work_Hub.Windows.EncashHelpWindow(_language);
            h.ApplyTheme(_isDarkMode); h.Owner = Window.GetWindow(this); h.ShowDialog();
        }
        /// <summary>
        /// Collapses only this control; the hosting window stays open.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // In a desktop window the page is closed through that window; otherwise it is removed
            // from its parent ContentControl.
            if (Window.GetWindow(this) is desktop dw) dw.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failed toast is ignored, so the status text and indicator are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }
        /// <summary>
        /// Builds a new brush on each call; an invalid hex string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        /// <summary>
        /// Doubles single quotes so the value can sit inside an N'...' literal, for example it's
        /// becomes it''s; null becomes empty.
        /// </summary>
        private static string Sql(string v) => (v ?? "").Replace("'", "''");

        /// <summary>
        /// Stores the mode and replaces the page brushes in Resources, then passes the mode to the
        /// search control.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
            // The null check covers a call made when searchEmployee is not yet available.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Sets layout direction and all static texts, including the grid column headers that
        /// printing later reuses.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "صرف الإجازات"; txtPageSubtitle.Text = "تحويل رصيد الإجازة إلى مبلغ نقدي";
                lblK1.Text = "إجمالي الطلبات"; lblK2.Text = "معلقة"; lblK3.Text = "معتمدة"; lblK4.Text = "إجمالي المبلغ";
                txtNewBtn.Text = "جديد"; txtDelBtn.Text = "حذف"; txtSaveBtn.Text = "حفظ"; txtClearBtn.Text = "مسح";
                lblFormTitle.Text = "💵 بيانات الصرف"; lblEncCode.Text = "رمز الصرف"; lblEmployee.Text = "الموظف";
                // The placeholder is written only when no employee is chosen, so a selected name
                // is not overwritten.
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblLeaveType.Text = "نوع الإجازة"; lblYear.Text = "السنة";
                lblDaysEnc.Text = "أيام الصرف"; lblDailyRate.Text = "سعر اليوم"; lblTotal.Text = "إجمالي المبلغ";
                lblStatus.Text = "الحالة"; lblPayrollMonth.Text = "شهر المسير (يُصرف فيه مع الراتب)";
                colCode.Header = "الرمز"; colEmp.Header = "الموظف"; colType.Header = "النوع"; colDays.Header = "أيام"; colAmount.Header = "المبلغ"; colStatus.Header = "الحالة";
                txtSearch.ToolTip = "بحث"; txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Leave Encashment"; txtPageSubtitle.Text = "Convert leave balance to cash payment";
                lblK1.Text = "Total Requests"; lblK2.Text = "Pending"; lblK3.Text = "Approved"; lblK4.Text = "Total Amount";
                txtNewBtn.Text = "New"; txtDelBtn.Text = "Delete"; txtSaveBtn.Text = "Save"; txtClearBtn.Text = "Clear";
                lblFormTitle.Text = "💵 Encashment Details"; lblEncCode.Text = "Encash Code"; lblEmployee.Text = "Employee";
                // Same rule as the Arabic branch: a chosen employee's text is kept.
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblLeaveType.Text = "Leave Type"; lblYear.Text = "Year";
                lblDaysEnc.Text = "Days to Encash"; lblDailyRate.Text = "Daily Rate"; lblTotal.Text = "Total Amount";
                lblStatus.Text = "Status"; lblPayrollMonth.Text = "Payroll month (paid with salary)";
                colCode.Header = "Code"; colEmp.Header = "Employee"; colType.Header = "Type"; colDays.Header = "Days"; colAmount.Header = "Amount"; colStatus.Header = "Status";
                txtSearch.ToolTip = "Search"; txtStatus.Text = "Ready";
            }
        }
    }
}
