/*
 * Shows a paged, filterable grid of employee allowance records and lets the user add, edit,
 * delete, import, bulk-date, and print them. LoadData reads every allowance joined to its employee
 * and type into _allRows and refreshes the header stats. ApplyFilters then narrows those rows into
 * _filteredRows and binds only the current page to the grid. Filter, search and pager handlers
 * only change state and call ApplyFilters again. Any handler that writes to the database reloads
 * through LoadData and records the change with the optional sync service, so the grid, stats and
 * sync queue stay aligned.
 */
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using System.Windows.Controls.Primitives;

namespace Work_Hub.Payroll.Payroll2
{
    public partial class EmployeeAllowancesPage : UserControl, IThemeable
    {
        /// <summary>
        /// UI language selector: 0 picks Arabic column names, labels and right-to-left layout, and
        /// any other value picks English.
        /// </summary>
        private int      _language;
        private bool     _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction throws, so delete and
        /// bulk-date changes are written locally but not tracked for sync.
        /// </summary>
        private SyncService? _syncService;
        private bool _loaded = false; // guard: InitializeComponent fires event handlers before construction finishes

        // ✅ Reveal-on-demand for the Total Amount stat
        private bool _amountRevealed = false;

        // ✅ Rows: employee_allowances joined with employees and allowance_types
        private List<EmpAllowanceRow>   _allRows      = new();
        /// <summary>
        /// Holds the whole filtered result across all pages; the grid is bound only to the current
        /// page's slice of it, while print, bulk dates and the total amount use the full list.
        /// </summary>
        private List<EmpAllowanceRow>   _filteredRows = new();

        // Pagination
        private int _currentPage = 1;
        /// <summary>
        /// A value picked in cmbPageSize replaces this default, and the page resets to 1 when it
        /// does.
        /// </summary>
        private int _pageSize    = 25;
        private int _totalPages  = 1;

        // Filter state
        private string _empFilter  = "";   // emp_code
        private bool   _empListLoaded = false;  // load searchEmployee once

        // ─── Constructor ───────────────────────────────────────────────────────

        public EmployeeAllowancesPage()
        {
            // Must run before _loaded is set; any SelectionChanged or TextChanged handler that
            // fires while the XAML loads still sees _loaded false, so ApplyFilters returns without
            // touching half-built controls.
            InitializeComponent();
            _loaded      = true;
            _language  = App.Language;
            _isDarkMode  = App.IsDarkMode;

            // Permission gate.
            if (!PermissionGate.RequireAccess(this, "payroll", true))
                return;

            // Button permissions are applied on Loaded rather than here, so the buttons exist in
            // the visual tree when they are checked.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "payroll");

            try
            {
                // Sync tracking is optional, and any exception from SyncService is swallowed so
                // the page still opens without it.
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Labels and theme are set first, then the type combo is filled, then the data is
            // loaded. LoadAllowanceTypes and LoadData both choose their name columns from
            // _language.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadAllowanceTypes();
            LoadData();
        }

        // ─── Load allowance types for filter combo ────────────────────────────

        private void LoadAllowanceTypes()
        {
            // Any query failure is swallowed, leaving the combo with only the items declared in
            // XAML, so type filtering is simply unavailable.
            try
            {
                // Only active types are listed, sorted by their localized name.
                string nameCol = _language == 0 ? "aname" : "ename";
                string q = $"SELECT code, {nameCol} AS tname FROM allowance_types WHERE  is_active=1 ORDER BY {nameCol}";
            
                DataTable dt = DatabaseHelper.ExecuteQuery(q);

                // Filter panel
                foreach (DataRow r in dt.Rows)
                {
                    // The type code is stored as a string in Tag; ApplyFilters parses it back into
                    // an int and compares it with allowance_type_id.
                    cmbAllowanceType.Items.Add(new ComboBoxItem
                    {
                        Content = r["tname"]?.ToString() ?? "",
                        Tag     = r["code"].ToString()
                    });
                }
            }
            catch { }
        }

        // ─── Load from employee_allowances ────────────────────────────────────

        private void LoadData()
        {
            // Any exception lands in the status bar and keeps the previously loaded rows. _allRows
            // is cleared only after the query succeeds.
            try
            {
                // The employee name falls back to the Arabic name and then to an empty string, so
                // English mode still shows something when full_name_en is null.
                string empNameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string atNameCol  = _language == 0 ? "at.aname"       : "at.ename";

                // The INNER JOIN drops allowances whose emp_id matches no employees.emp_code. The
                // LEFT JOIN keeps allowances with a missing type, which then get an empty name and
                // the 'Fixed' method. Both active and inactive allowances are loaded; the flags
                // only affect the stats and icons.
                string q = $@"
                    SELECT ea.code, ea.Id, ea.emp_id, e.emp_code,
                        ISNULL({empNameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ea.allowance_type_id, ISNULL({atNameCol}, '') AS at_name,
                        ISNULL(at.calc_method,'Fixed') AS calc_method,
                        ISNULL(ea.amount, 0) AS amount,
                        ISNULL(ea.percentage, 0) AS percentage,
                        ea.effective_from, ea.effective_to,
                        ISNULL(ea.is_recurring, 1) AS is_recurring,
                        ISNULL(ea.is_active, 1) AS is_active
                    FROM employee_allowances ea
                    INNER JOIN employees e ON ea.emp_id = e.emp_code
                    LEFT JOIN allowance_types at ON ea.allowance_type_id = at.code

                    ORDER BY e.emp_code, ea.allowance_type_id ";

                DataTable dt = DatabaseHelper.ExecuteQuery(q);
                _allRows.Clear();

                // Maps each result row into an EmpAllowanceRow, replacing DBNull with 0, empty
                // strings or null dates so the filter and stats lambdas can run without null
                // checks.
                foreach (DataRow dr in dt.Rows)
                {
                    bool isActive    = dr["is_active"]    != DBNull.Value && Convert.ToBoolean(dr["is_active"]);
                    bool isRecurring = dr["is_recurring"] != DBNull.Value && Convert.ToBoolean(dr["is_recurring"]);
                    // The SQL ISNULL already defaults calc_method to 'Fixed'. In Arabic, 'Fixed'
                    // maps to one label and every other method maps to the percentage label.
                    string calcSrv = dr["calc_method"]?.ToString() ?? "Fixed";
                    _allRows.Add(new EmpAllowanceRow
                    {
                        Id                 = Convert.ToInt32(dr["Id"]),
                        code               = dr["code"]?.ToString()?.Trim() ?? "",
                        emp_id             = dr["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_code           = dr["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name           = dr["emp_name"]?.ToString()?.Trim() ?? "",
                        allowance_type_id  = dr["allowance_type_id"] != DBNull.Value ? Convert.ToInt32(dr["allowance_type_id"]) : 0,
                        allowance_name     = dr["at_name"]?.ToString()?.Trim() ?? "",
                        calc_method        = calcSrv,
                        calc_display       = _language == 0 ? (calcSrv == "Fixed" ? "ثابت" : "نسبة%") : calcSrv,
                        amount             = dr["amount"]                   != DBNull.Value ? Convert.ToDecimal(dr["amount"])    : 0,
                        percentage         = dr["percentage"]               != DBNull.Value ? Convert.ToDecimal(dr["percentage"]): 0,
                        effective_from     = dr["effective_from"]           != DBNull.Value ? Convert.ToDateTime(dr["effective_from"]) : (DateTime?)null,
                        effective_to       = dr["effective_to"]             != DBNull.Value ? Convert.ToDateTime(dr["effective_to"])   : (DateTime?)null,
                        is_recurring       = isRecurring,
                        is_active          = isActive,
                        active_icon        = isActive    ? "✅" : "⬜",
                        recurring_icon     = isRecurring ? "🔄" : "1\uFE0F\u20E3",
                    });
                }

                // Stats are computed before ApplyFilters, but UpdateTotalAmountDisplay runs again
                // at the end of ApplyFilters, so the amount always reflects the new filter.
                UpdateStats();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} بدل"
                                            : $"Loaded {_allRows.Count} allowances", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ─── Stats ────────────────────────────────────────────────────────────

        private void UpdateStats()
        {
            // Both total counters count every loaded row, including inactive ones, and ignore the
            // current filter. The active and employee counts also use _allRows.
            txtStatTotal.Text     = _allRows.Count.ToString();
            txtTotalCount.Text    = _allRows.Count.ToString();
            txtStatActive.Text    = _allRows.Count(r => r.is_active).ToString();
            // Counts distinct employees with at least one active allowance. For example, one
            // employee with two active rows and another with only an inactive row gives 1.
            txtStatEmployees.Text = _allRows.Where(r => r.is_active).Select(r => r.emp_id).Distinct().Count().ToString();
            UpdateTotalAmountDisplay();
        }

        /// <summary>
        /// Sums the amount column of active rows only, so percentage-based rows add their stored
        /// amount (often 0) rather than a computed value. For example, active rows of 1,000 and 250
        /// plus an inactive 500 show "1,250" when revealed.
        /// </summary>
        private void UpdateTotalAmountDisplay()
        {
            // Returns early if the XAML element is not yet created, since the method can run
            // before construction finishes.
            if (txtStatTotalAmount == null) return;
            // After construction this uses the filtered rows, so the amount follows the search,
            // type and employee filters, unlike the counts beside it.
            var src = (_loaded ? _filteredRows : _allRows) ?? _allRows;
            decimal total = src.Where(r => r.is_active).Sum(r => r.amount);
            // Stays masked until the user reveals it; the value is recomputed on every refresh,
            // not cached.
            txtStatTotalAmount.Text = _amountRevealed ? total.ToString("N0") : "••••";
        }

        /// <summary>
        /// Toggles whether the total amount is shown or masked and swaps the button icon to match.
        /// </summary>
        private void BtnToggleTotalAmount_Click(object sender, RoutedEventArgs e)
        {
            _amountRevealed = !_amountRevealed;
            btnToggleTotalAmount.Content = _amountRevealed ? "🙈" : "👁";
            UpdateTotalAmountDisplay();
        }

        // ─── Filters ──────────────────────────────────────────────────────────

        private void ApplyFilters()
        {
            // The existing guard matters because XAML can raise change events while grid and combo
            // fields are still null.
            if (!_loaded) return; // guard: called by SelectionChanged during InitializeComponent
            // Search is a case-insensitive substring match on employee name, employee code or
            // allowance name; an empty box matches everything.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            int typeFilter = 0;
            // A selected item whose Tag is missing or not an integer leaves typeFilter at 0, which
            // disables the type filter.
            if (cmbAllowanceType.SelectedItem is ComboBoxItem at && int.TryParse(at.Tag?.ToString(), out int tid))
                typeFilter = tid;

            // The three filters combine with AND: a row must pass the search, the type and the
            // picked employee code to be kept.
            _filteredRows = _allRows.Where(r =>
            {
                if (!string.IsNullOrEmpty(search)
                    && !r.emp_name.ToLower().Contains(search)
                    && !r.emp_code.ToLower().Contains(search)
                    && !r.allowance_name.ToLower().Contains(search))
                    return false;
                if (typeFilter > 0 && r.allowance_type_id != typeFilter) return false;
                if (!string.IsNullOrEmpty(_empFilter) && r.emp_code != _empFilter) return false;

                return true;
            }).ToList();

            // Always at least 1 page, even when nothing matches. For example, 60 rows at 25 per
            // page gives ceil(2.4) = 3 pages.
            _totalPages  = Math.Max(1, (int)Math.Ceiling(_filteredRows.Count / (double)_pageSize));
            // Pulls the page back when the result shrinks. For example, if the user was on page 3
            // and a search leaves 10 rows, the view moves to page 1.
            if (_currentPage > _totalPages) _currentPage = _totalPages;

            // Binds a fresh list holding one page. With 60 rows on page 3, Skip(50).Take(25)
            // yields the last 10 rows.
            dgMain.ItemsSource = _filteredRows
                .Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();

            txtPageInfo.Text    = $"{_currentPage} / {_totalPages}";
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} بدل" : $"{_filteredRows.Count} allowances";
            UpdateTotalAmountDisplay();
        }

        // ═══════════════════════════════════════════════════════════════════════
        // 📥 استيراد جماعي من Excel
        // ═══════════════════════════════════════════════════════════════════════
        private void BtnImportAll_Click(object s, RoutedEventArgs e)
        {
            // Any error opening or running the import dialog is shown in a message box rather than
            // the status bar.
            try
            {
                // Reuses the deductions import window in its allowances mode, owned by the host
                // window so it stays modal over it.
                var win = new DeductionsImportWindow(DeductionsImportWindow.ImportMode.Allowances, _language) { Owner = System.Windows.Window.GetWindow(this) };
                win.ShowDialog();
                // Reloads only when the dialog reports that something was imported.
                if (win.Imported) LoadData();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        // ─── Add / Edit / Delete ──────────────────────────────────────────────

        private void BtnAdd_Click(object s, RoutedEventArgs e)
        {
            // An empty code opens the allowance editor in add mode; the edit paths pass the
            // selected row's code instead.
            var win = new Work_Hub.Windows.AddEmployeeAllowanceWindow(_language, "");
            win.ApplyTheme(_isDarkMode);
            win.Owner = System.Windows.Window.GetWindow(this);
            if (win.ShowDialog() == true)
                LoadData();
        }

        /// <summary>
        /// Does nothing when no row is selected. A reload happens only when the dialog returns
        /// true.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is EmpAllowanceRow row)
            {
                var win = new Work_Hub.Windows.AddEmployeeAllowanceWindow(_language, row.code);
                win.ApplyTheme(_isDarkMode);
                win.Owner = System.Windows.Window.GetWindow(this);
                if (win.ShowDialog() == true) LoadData();
            }
        }

        /// <summary>
        /// Same behavior as the Edit button, so a double-click edits the clicked row.
        /// </summary>
        private void DgMain_DoubleClick(object s, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dgMain.SelectedItem is EmpAllowanceRow row)
            {
                var win = new Work_Hub.Windows.AddEmployeeAllowanceWindow(_language, row.code);
                win.ApplyTheme(_isDarkMode);
                win.Owner = System.Windows.Window.GetWindow(this);
                if (win.ShowDialog() == true) LoadData();
            }
        }

        /// <summary>
        /// Deletes the single selected row after asking for confirmation. Multi-selection is
        /// ignored and the selected item is used.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is not EmpAllowanceRow row) return;
            var cf = Tools.msk_ask.Show(_language == 0
                ? $"حذف بدل '{row.allowance_name}' للموظف '{row.emp_name}'؟"
                : $"Delete '{row.allowance_name}' for '{row.emp_name}'?");
            if (!cf) return;
            try
            {
                // Deletes by the text code, doubling single quotes inside the literal. The code is
                // also the key sent to sync tracking.
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM employee_allowances WHERE code='{row.code.Replace("'", "''")}'");
                // Recorded with only the code as payload, and only when a sync service exists.
                _syncService?.TrackDelete("employee_allowances", 0, new { row.code });
                LoadData();
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Sets effective_from, and optionally effective_to, on many rows in one UPDATE. It checks
        /// edit permission itself because it changes many rows.
        /// </summary>
        private void BtnBulkDates_Click(object s, RoutedEventArgs e)
        {
            if (!PermissionGate.CanEdit("payroll"))
            {
                UpdateStatus(_language == 0 ? "❌ ليس لديك صلاحية التعديل" : "❌ No edit permission", false);
                return;
            }
            // Works on the filtered set, so an empty filter result stops here before the dialog
            // opens.
            if (_filteredRows.Count == 0)
            {
                UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                return;
            }

            // Rows the user selected in the grid (Ctrl/Shift multi-select);
            // the dialog decides whether to apply to them or to every row currently shown.
            var selectedRows = dgMain.SelectedItems.Cast<EmpAllowanceRow>().ToList();
            // The dialog gets both counts so it can offer "all shown rows" versus "selected rows".
            var win = new Work_Hub.Windows.BulkUpdateAllowanceDatesWindow(
                _language, _filteredRows.Count, selectedRows.Count);
            win.Owner = System.Windows.Window.GetWindow(this);
            if (win.ShowDialog() != true) return;

            // When not limited to the selection, this uses every filtered row across all pages,
            // not only the visible page.
            var targetRows = win.ApplyToSelectedOnly ? selectedRows : _filteredRows;
            // Rows with an empty code are dropped because the code is the key in both the UPDATE
            // and the sync payload.
            targetRows = targetRows
                .Where(r => !string.IsNullOrEmpty(r.code))
                .ToList();
            if (targetRows.Count == 0)
            {
                UpdateStatus(_language == 0 ? "لا توجد صفوف مستهدفة" : "No target rows", false);
                return;
            }

            string startStr = win.StartDate.ToString("yyyy-MM-dd");
            // When false, effective_to is left out of the UPDATE entirely and existing end dates
            // are kept.
            bool clearedEnd = win.UpdateEndDate;          // also set/clear the end date
            string endSql   = "NULL";                     // the effective_to value to write
            string endTrk   = "";                         // the value tracked for sync
            // Three outcomes for the end date: untouched, set to the chosen date, or cleared to
            // NULL. A clear is sent to sync as the "__CLEAR__" marker, because an empty string
            // already means "not tracked".
            if (clearedEnd)
            {
                if (win.EndDate.HasValue)
                {
                    endSql = $"'{win.EndDate.Value:yyyy-MM-dd}'";
                    endTrk = win.EndDate.Value.ToString("yyyy-MM-dd");
                }
                else
                {
                    endSql = "NULL";                      // clear open-ended
                    endTrk = "__CLEAR__";
                }
            }

            string startLabel = startStr;
            // Builds the confirmation suffix in both languages, naming the new end date or saying
            // it will be cleared.
            string endSuffixAr = clearedEnd
                ? (win.EndDate.HasValue ? " وإلى " + endTrk : " وبدون تاريخ نهاية")
                : "";
            string endSuffixEn = clearedEnd
                ? (win.EndDate.HasValue ? " and to " + endTrk : " and clearing the end date")
                : "";
            bool confirm = msk_ask.Show(_language == 0
                ? $"تحديث تاريخ سريان {targetRows.Count} بدل إلى {startLabel}{endSuffixAr}؟\nسيتم المزامنة مع السيرفر والأجهزة."
                : $"Update effective date of {targetRows.Count} allowance(s) to {startLabel}{endSuffixEn}?\nThis will sync to the server and devices.");
            if (!confirm) return;

            try
            {
                // Every updated row is also stamped with the current user code and machine name.
                string sets = $"effective_from='{startStr}'";
                if (clearedEnd) sets += $", effective_to={endSql}";
                sets += $", Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'";

                // Builds the IN list from quoted codes with doubled single quotes. For example,
                // codes A1 and B'2 become 'A1','B''2'.
                var inList = string.Join(",", targetRows.Select(r => "'" + r.code.Replace("'", "''") + "'"));
                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE employee_allowances SET {sets} WHERE code IN ({inList})");

                int tracked = 0;
                if (_syncService != null)
                {
                    // Each row is tracked separately with the same object passed as both
                    // arguments, so tracked equals the number of target rows, or 0 without a sync
                    // service.
                    foreach (var r in targetRows)
                    {
                        object trkVal = clearedEnd
                            ? (object)new { r.code, effective_from = startStr, effective_to = endTrk }
                            : (object)new { r.code, effective_from = startStr };
                        _syncService.TrackUpdate("employee_allowances", 0, trkVal, trkVal);
                        tracked++;
                    }
                }

                // Reloads from the database so the grid and stats show the new dates.
                LoadData();
                UpdateStatus(_language == 0
                    ? $"✅ تم تحديث {targetRows.Count} بدل — جارٍ المزامنة ({tracked})"
                    : $"✅ Updated {targetRows.Count} allowance(s) — syncing ({tracked})", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ─── Print ────────────────────────────────────────────────────────────

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Fills shared static report fields on App and then opens the print preview, which
            // reads them. The order matters: everything must be set before ShowDialog.
            try
            {
                if (_filteredRows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // The report header uses the current page title and the stat texts, so a masked
                // total prints as the mask.
                App.rep_hed1        = txtPageTitle.Text;
                App.rep_sub_hed1    = $"{lblStatTotal.Text}: {txtStatTotal.Text} | {lblStatActive.Text}: {txtStatActive.Text} | {lblStatTotalAmount.Text}: {txtStatTotalAmount.Text}";
                App.rep_sub_hed2    = "";
                App.rep_sub_hed3    = "";
                App.rep_sub_hed4    = "";

                // Resets every report column, sub-report and layout array before setting the seven
                // used columns, so widths or headers left from an earlier report do not leak in.
                for (int i = 1; i <= 7;  i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 7;  i++) App.rep_cols_h[i] = 0;
                for (int i = 8; i <= 26; i++) App.rep_cols_h[i] = -10;
                for (int i = 8; i <= 26; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) App.ssrep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) App.ssrep_cols_h[i] = -30;
                for (int i = 0; i <= 20; i++) App.srep_cols[i]    = "";
                for (int i = 0; i <= 2;  i++) App.rep_cols_l[i]   = 0;
                for (int i = 0; i <= 2;  i++) App.rep_cols_wl[i]  = 0;
                for (int i = 0; i <= 2;  i++) App.rep_cols_l2[i]  = 0;
                for (int i = 0; i <= 2;  i++) App.rep_cols_wl2[i] = 0;

                App.doc_orin = "1";

                // Relative widths for the seven printed columns add up to 20, with the employee
                // name the widest at 6.
                App.rep_cols_w[1] = 2;  // كود الموظف
                App.rep_cols_w[2] = 6;  // اسم الموظف
                App.rep_cols_w[3] = 4;  // نوع البدل
                App.rep_cols_w[4] = 2;  // طريقة الحساب
                App.rep_cols_w[5] = 2;  // المبلغ
                App.rep_cols_w[6] = 2;  // من تاريخ
                App.rep_cols_w[7] = 2;  // نشط

                // Report headers are copied from the grid column headers, so they follow the
                // current language.
                App.rep_cols[1] = colEmpCode.Header?.ToString()    ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString()    ?? "";
                App.rep_cols[3] = colAllowType.Header?.ToString()  ?? "";
                App.rep_cols[4] = colCalcMethod.Header?.ToString() ?? "";
                App.rep_cols[5] = colAmount.Header?.ToString()     ?? "";
                App.rep_cols[6] = colStartDate.Header?.ToString()  ?? "";
                App.rep_cols[7] = colActive.Header?.ToString()     ?? "";

                // Each data array gets one slot per filtered row plus one extra. Only data1 to
                // data7 are filled; the rest are allocated but left empty.
                int rows = _filteredRows.Count + 1;
                App.data1  = new string[rows]; App.data2  = new string[rows]; App.data3  = new string[rows];
                App.data4  = new string[rows]; App.data5  = new string[rows]; App.data6  = new string[rows];
                App.data7  = new string[rows]; App.data8  = new string[rows]; App.data9  = new string[rows];
                App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows];
                App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows];
                App.data19 = new string[rows]; App.data20 = new string[rows]; App.data21 = new string[rows];
                App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1  = new string[rows]; App.datasignature2  = new string[rows]; App.datasignature3  = new string[rows];
                App.datasignature4  = new string[rows]; App.datasignature5  = new string[rows]; App.datasignature6  = new string[rows];
                App.datasignature7  = new string[rows]; App.datasignature8  = new string[rows]; App.datasignature9  = new string[rows];
                App.datasignature10 = new string[rows]; App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1  = new string[rows]; App.datalast2  = new string[rows]; App.datalast3  = new string[rows];
                App.datalast4  = new string[rows]; App.datalast5  = new string[rows]; App.datalast6  = new string[rows];
                App.datalast7  = new string[rows]; App.datalast8  = new string[rows]; App.datalast9  = new string[rows];
                App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows];
                App.data_Fore_color = new System.Drawing.Color[rows];

                // Prints every filtered row, not just the visible page. Amounts use two decimals
                // and start dates use yyyy-MM-dd.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    App.data1[i] = _filteredRows[i].emp_code;
                    App.data2[i] = _filteredRows[i].emp_name;
                    App.data3[i] = _filteredRows[i].allowance_name;
                    App.data4[i] = _filteredRows[i].calc_display;
                    App.data5[i] = _filteredRows[i].amount.ToString("N2");
                    App.data6[i] = _filteredRows[i].effective_from?.ToString("yyyy-MM-dd") ?? "";
                    App.data7[i] = _filteredRows[i].active_icon;
                }

                App.ReportName = txtPageTitle.Text;
                // The first argument is passed as a fixed string.
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ─── Pagination ───────────────────────────────────────────────────────

        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1;           ApplyFilters(); }
        /// <summary>
        /// Previous and Next change the page only within 1.._totalPages; First and Last set it
        /// directly. Each then rebinds through ApplyFilters.
        /// </summary>
        private void BtnPrev_Click (object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click (object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click (object s, RoutedEventArgs e) { _currentPage = _totalPages;  ApplyFilters(); }
        /// <summary>
        /// Parses the page size from the item's content text. Non-numeric items are ignored and the
        /// size stays as it is.
        /// </summary>
        private void CmbPageSize_Changed(object s, SelectionChangedEventArgs e)
        {
            if (cmbPageSize.SelectedItem is ComboBoxItem item && int.TryParse(item.Content?.ToString(), out int sz))
            { _pageSize = sz; _currentPage = 1; ApplyFilters(); }
        }

        // ─── Filter events ────────────────────────────────────────────────────

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Any filter change goes back to page 1 so the user never lands past the end of a smaller
        /// result.
        /// </summary>
        private void CmbFilter_Changed(object s, SelectionChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Resets the search text, type and employee filters and re-filters the rows already
        /// loaded. It does not touch the database.
        /// </summary>
        private void BtnClearFilter_Click(object s, RoutedEventArgs e)
        {
            txtSearch.Text = ""; cmbAllowanceType.SelectedIndex = 0;
            _empFilter = "";
            txtEmployeeFilter.Text = _language == 0 ? "— كل الموظفين —" : "— All Employees —";
            _currentPage = 1; ApplyFilters();
        }
        /// <summary>
        /// Same reset as clearing the filter, but reloads from the database. LoadData then
        /// re-applies the now-empty filters.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e)
        {
            txtSearch.Text = ""; cmbAllowanceType.SelectedIndex = 0;
            _empFilter = "";
            txtEmployeeFilter.Text = _language == 0 ? "— كل الموظفين —" : "— All Employees —";
            LoadData();
        }

        // ─── Employee searchable picker ──────────────────────────────────────
        // emp_code links employee_allowances ↔ employees (matches LoadData's SQL),
        // so both the list display and the filter key off emp_code.

        private void LoadEmployeesForFilter()
        {
            // The employee list loads once on first use. If it throws, _empListLoaded stays false
            // and the next click retries.
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                // The first entry has an empty code, which ApplyFilters treats as "no employee
                // filter".
                searchEmployee.AddItem(_language == 0 ? "— كل الموظفين —" : "— All Employees —", "");
                string nameCol = (_language == 0 ? "full_name_ar" : "full_name_en");
                // Only active employees appear in the picker, even though the grid can show
                // allowances of inactive ones.
                string q = $"SELECT emp_code, ISNULL({nameCol}, full_name_ar) AS ename FROM employees WHERE is_active = 1 ORDER BY {nameCol}";
                var dt = DatabaseHelper.ExecuteQuery(q);
                foreach (DataRow r in dt.Rows)
                {
                    string no = r["emp_code"]?.ToString() ?? "";
                    searchEmployee.AddItem($"{no} - {r["ename"]}", no);
                }
                _empListLoaded = true;
            }
            catch { /* allowances page already has cmbAllowanceType filter */ }
        }

        /// <summary>
        /// Loads the list lazily, then opens both the popup and the search control's own list.
        /// </summary>
        private void EmployeeFilter_Click(object sender, MouseButtonEventArgs e)
        {
            if (!_empListLoaded) LoadEmployeesForFilter();
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        /// <summary>
        /// Stores the picked emp_code as the filter, shows its display name, closes the popup and
        /// goes back to page 1.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            _empFilter = e.Code ?? "";
            txtEmployeeFilter.Text = string.IsNullOrEmpty(_empFilter)
                ? (_language == 0 ? "— كل الموظفين —" : "— All Employees —")
                : e.Name;
            popupEmployee.IsOpen = false;
            _currentPage = 1;
            ApplyFilters();
        }

        /// <summary>
        /// Keeps the popup in step when the search control closes on its own.
        /// </summary>
        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        // ─── Help ───────────────────────────────────────────────────────────

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // Opens the localized help window, themed to match and owned by the host window.
            var win = new Work_Hub.Windows.EmployeeAllowancesHelpWindow(_language);
            win.ApplyTheme(_isDarkMode);
            win.Owner = System.Windows.Window.GetWindow(this);
            win.ShowDialog();
        }

        /// <summary>
        /// Only hides the page; its state and loaded rows are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = System.Windows.Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window, that window closes the page. Otherwise the page detaches
            // itself from its ContentControl parent.
            if (System.Windows.Window.GetWindow(this) is desktop dt) dt.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Toast failures are swallowed so the status bar text and its green or red indicator are
        /// always updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text            = msg;
            statusIndicator.Fill      = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the page-level brush resources that the XAML presumably resolves dynamically,
        /// then refreshes the grid items so existing rows pick up the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"]  = TB("#0F172A");
                Resources["CardBackgroundBrush"]  = TB("#1E293B");
                Resources["GridHeaderBrush"]      = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"]         = TB("#1E293B");
                Resources["GridAltRowBrush"]      = TB("#273548");
                Resources["GridTextBrush"]        = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"]     = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"]  = TB("#F1F5F9");
                Resources["CardBackgroundBrush"]  = System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"]      = TB("#065F46");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"]         = System.Windows.Media.Brushes.White;
                Resources["GridAltRowBrush"]      = TB("#F8FAFC");
                Resources["GridTextBrush"]        = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"]     = TB("#CBD5E1");
            }
            // The filter card is colored directly instead of through a resource.
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex string on each call; an invalid string would throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every label and grid header for the chosen language. The print headers read these
        /// column headers, so this must run before printing.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text    = "بدلات الموظفين";
                txtPageSubtitle.Text = "إدارة بدلات وعلاوات الموظفين";
                lblStatTotal.Text    = "الإجمالي";
                lblStatActive.Text   = "نشط";
                lblStatTotalAmount.Text = "إجمالي المبالغ";
                lblStatEmployees.Text   = "عدد الموظفين";
                typeAll.Content      = "كل الأنواع";
                txtSearch.ToolTip    = "بحث بالاسم أو الكود";
                txtAddBtn.Text       = "إضافة";
                txtImportAllBtn.Text = "استيراد من Excel"; 
                txtEditBtn.Text      = "تعديل";
                txtDeleteBtn.Text    = "حذف";
                txtBulkDatesBtn.Text = "التواريخ";
                txtPrintBtn.Text     = "طباعة";
                lblPageSize.Text     = "عرض:";
                lblGridTitle.Text    = "قائمة البدلات";
                colEmpCode.Header    = "كود الموظف";
                colEmpName.Header    = "اسم الموظف";
                colAllowType.Header  = "نوع البدل";
                colCalcMethod.Header = "طريقة الحساب";
                colAmount.Header     = "المبلغ";
                colStartDate.Header  = "من تاريخ";
                colEndDate.Header    = "إلى تاريخ";
                colActive.Header     = "نشط";
                txtStatus.Text       = "جاهز";
                txtHint.Text         = "💡 البدل ثابت أو نسبة من الراتب | اختيار النوع يملأ القيمة الافتراضية تلقائياً";
                // The employee filter caption is replaced only when no employee is picked, so an
                // active filter keeps its name.
                if (string.IsNullOrEmpty(_empFilter))  txtEmployeeFilter.Text  = "— كل الموظفين —";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text    = "Employee Allowances";
                txtPageSubtitle.Text = "Manage employee allowances and benefits";
                lblStatTotal.Text    = "Total";
                lblStatActive.Text   = "Active";
                lblStatTotalAmount.Text = "Total Amount";
                lblStatEmployees.Text   = "Employees";
                typeAll.Content      = "All Types";
                txtSearch.ToolTip    = "Search by name or code";
                txtAddBtn.Text       = "Add";
                txtImportAllBtn.Text = "Import from Excel"; 
                txtEditBtn.Text      = "Edit";
                txtDeleteBtn.Text    = "Delete";
                txtBulkDatesBtn.Text = "Dates";
                txtPrintBtn.Text     = "Print";
                lblPageSize.Text     = "Show:";
                lblGridTitle.Text    = "Allowances List";
                colEmpCode.Header    = "Emp Code";
                colEmpName.Header    = "Employee";
                colAllowType.Header  = "Type";
                colCalcMethod.Header = "Method";
                colAmount.Header     = "Amount";
                colStartDate.Header  = "Start";
                colEndDate.Header    = "End";
                colActive.Header     = "Active";
                txtStatus.Text       = "Ready";
                txtHint.Text         = "💡 Fixed or percentage of salary | Selecting type auto-fills default value";
                if (string.IsNullOrEmpty(_empFilter))  txtEmployeeFilter.Text  = "— All Employees —";
            }
        }
    }
}
