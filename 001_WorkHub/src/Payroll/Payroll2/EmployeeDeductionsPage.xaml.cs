/*
 * Shows the payroll module's employee deductions. It loads every employee_deductions row, joined
 * to its employee and deduction type, into _allRows, then filters and pages that list in memory
 * and binds one page to dgMain. The constructor reads language and theme from App and checks
 * payroll access. It then creates an optional sync service, fills the type combo and loads the
 * data. Add, edit, double-click and import each open a modal window and call LoadData again only
 * when it reports success, while delete runs its SQL here. Print and export read the whole of
 * _filteredRows, not just the visible page, and print hands its data over through static App
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Services;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll2
{
    public partial class EmployeeDeductionsPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic text, right-to-left flow and the Arabic name columns; any
        /// other value selects English throughout.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// Holds every loaded deduction, including inactive ones; stats are computed from this list
        /// and filters never remove items from it.
        /// </summary>
        private List<EmpDeductionRow> _allRows = new();
        /// <summary>
        /// Holds the result of the last ApplyFilters call across all pages; the grid shows only one
        /// slice of it.
        /// </summary>
        private List<EmpDeductionRow> _filteredRows = new();
        /// <summary>
        /// _currentPage is 1-based, and ApplyFilters keeps _totalPages at least 1 and clamps
        /// _currentPage to it.
        /// </summary>
        private int _currentPage = 1, _pageSize = 25, _totalPages = 1;
        /// <summary>
        /// Holds the emp_code chosen in the employee popup; an empty string means no employee
        /// filter.
        /// </summary>
        private string _empFilter = "";
        /// <summary>
        /// ApplyFilters returns early while this is false, so text or selection events raised
        /// inside InitializeComponent do nothing.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Makes the employee popup list load once, on its first opening, rather than in the
        /// constructor.
        /// </summary>
        private bool _empListLoaded;

        public EmployeeDeductionsPage()
        {
            InitializeComponent();
            // It is set before the permission check, so filtering works from here on even if the
            // constructor stops early.
            _loaded = true;
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When RequireAccess returns false the constructor ends here, so no Loaded handler is
            // attached and no data is loaded.
            if (!global::Work_Hub.Services.PermissionGate.RequireAccess(this, "payroll", true)) return;
            Loaded += (s, e) => global::Work_Hub.Services.PermissionGate.ApplyToButtons(this, "payroll");
            // The service is created only when a connection string exists, and any failure leaves
            // it null; the delete path calls it with ?. so deleting still works without it.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // ApplyLanguage runs before the loads because both queries and the status text read
            // _language, and the grid headers it sets are reused as print titles.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadDeductionTypes(); LoadData();
        }

        /// <summary>
        /// Appends one item per active deduction type, with the localized name as Content and the
        /// type code as Tag; ApplyFilters parses that Tag as an int. Any error is swallowed, and
        /// the combo keeps only the items it already held.
        /// </summary>
        private void LoadDeductionTypes()
        {
            try
            {
                // The display column is picked between the two name columns by language and is
                // also used for sort order.
                string nameCol = _language == 0 ? "aname" : "ename";
                foreach (DataRow row in DatabaseHelper.ExecuteQuery($"SELECT code, {nameCol} AS tname FROM deduction_types WHERE  is_active=1 ORDER BY {nameCol}").Rows)
                    cmbDeductionType.Items.Add(new ComboBoxItem { Content = row["tname"]?.ToString() ?? "", Tag = row["code"].ToString() });
            }
            catch { }
        }

        /// <summary>
        /// Reruns the full query, rebuilds _allRows, then refreshes the stats, the filtered page
        /// and the status line. An exception stops the load and shows its message in the status
        /// bar; rows added before it stay in _allRows.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // When the chosen-language employee name is NULL, the query falls back to the
                // Arabic name and then to an empty string.
                string empNameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string dtNameCol = _language == 0 ? "dt2.aname" : "dt2.ename";
                // NULLs get defaults here: 'Fixed' method, amount and percentage 0, and recurring
                // and active 1. The INNER JOIN drops deductions whose emp_id matches no employee
                // emp_Code, while the LEFT JOIN keeps deductions of an unknown type with an empty
                // name. Inactive deductions load as well.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ed.code, ed.Id, ed.emp_id, e.emp_code,
                        ISNULL({empNameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ed.deduction_type_id, ISNULL({dtNameCol}, '') AS dt_name,
                        ISNULL(dt2.calc_method,'Fixed') AS calc_method,
                        ISNULL(ed.amount, 0) AS amount,
                        ISNULL(ed.percentage, 0) AS percentage,
                        ed.effective_from, ed.effective_to,
                        ISNULL(ed.is_recurring, 1) AS is_recurring,
                        ISNULL(ed.is_active, 1) AS is_active
                    FROM employee_deductions ed
                    INNER JOIN employees e ON ed.emp_id = e.emp_Code
                    LEFT JOIN deduction_types dt2 ON ed.deduction_type_id = dt2.code
                   
                    ORDER BY e.emp_code, ed.deduction_type_id");

                // The list is cleared first so that a reload replaces the rows instead of
                // appending duplicates.
                _allRows.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    // This check is done once because it drives both is_active and the icon shown
                    // in the Active column.
                    bool isActive = row["is_active"] != DBNull.Value && Convert.ToBoolean(row["is_active"]);
                    string calcMethod = row["calc_method"]?.ToString() ?? "Fixed";
                    // Each DB value is mapped with null handling: strings become trimmed or "",
                    // numbers 0 and dates null. In Arabic mode calc_display turns Fixed,
                    // Percentage and Days into Arabic labels and passes any other method through
                    // unchanged; English shows the stored value.
                    _allRows.Add(new EmpDeductionRow
                    {
                        Id = Convert.ToInt32(row["Id"]),
                        code = row["code"]?.ToString()?.Trim() ?? "",
                        emp_id = row["emp_id"]?.ToString()?.Trim() ?? "",
                        emp_code = row["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = row["emp_name"]?.ToString()?.Trim() ?? "",
                        deduction_type_id = row["deduction_type_id"] != DBNull.Value ? Convert.ToInt32(row["deduction_type_id"]) : 0,
                        deduction_name = row["dt_name"]?.ToString()?.Trim() ?? "",
                        calc_method = calcMethod,
                        calc_display = _language == 0 ? calcMethod switch { "Fixed" => "ثابت", "Percentage" => "نسبة%", "Days" => "أيام", _ => calcMethod } : calcMethod,
                        amount = row["amount"] != DBNull.Value ? Convert.ToDecimal(row["amount"]) : 0,
                        percentage = row["percentage"] != DBNull.Value ? Convert.ToDecimal(row["percentage"]) : 0,
                        effective_from = row["effective_from"] == DBNull.Value ? null : Convert.ToDateTime(row["effective_from"]),
                        effective_to = row["effective_to"] == DBNull.Value ? null : Convert.ToDateTime(row["effective_to"]),
                        is_recurring = row["is_recurring"] != DBNull.Value && Convert.ToBoolean(row["is_recurring"]),
                        is_active = isActive,
                        active_icon = isActive ? "✅" : "⬜"
                    });
                }

                // Stats are taken from _allRows before filtering, so the cards ignore the search,
                // type and employee filters.
                UpdateStats();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} خصم" : $"Loaded {_allRows.Count} deductions", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The total counts all rows, but the amount sum and the employee count use only active
        /// rows. For example, emp A with active rows of 100 and 50 plus emp B with one inactive row
        /// of 200 gives total 3, active 2, amount 150 and employees 1. Only the amount column is
        /// summed, so percentage rows add their stored amount, and N0 rounds to whole numbers.
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatActive.Text = _allRows.Count(r => r.is_active).ToString();
            txtStatTotalAmount.Text = _allRows.Where(r => r.is_active).Sum(r => r.amount).ToString("N0");
            txtStatEmployees.Text = _allRows.Where(r => r.is_active).Select(r => r.emp_id).Distinct().Count().ToString();
        }

        /// <summary>
        /// A row survives only if it passes all three filters: the search text, the type code and
        /// the chosen employee. The page count is recomputed from the result before the page slice
        /// is bound.
        /// </summary>
        private void ApplyFilters()
        {
            if (!_loaded) return;
            // Lower-casing both sides makes the search case-insensitive; an empty search skips the
            // text test.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            int typeFilter = 0;
            // No selection, or a selected item whose Tag is not an integer, leaves typeFilter at
            // 0, which turns the type test off.
            if (cmbDeductionType.SelectedItem is ComboBoxItem typeItem && int.TryParse(typeItem.Tag?.ToString(), out int tv)) typeFilter = tv;

            _filteredRows = _allRows.Where(r =>
            {
                // The search matches a substring of the employee name, employee code or deduction
                // name.
                if (!string.IsNullOrEmpty(search) && !r.emp_name.ToLower().Contains(search) && !r.emp_code.ToLower().Contains(search) && !r.deduction_name.ToLower().Contains(search)) return false;
                if (typeFilter > 0 && r.deduction_type_id != typeFilter) return false;
                // The employee filter needs an exact emp_code match, not a substring.
                if (!string.IsNullOrEmpty(_empFilter) && r.emp_code != _empFilter) return false;
                return true;
            }).ToList();

            // For example, 51 rows at a page size of 25 gives Ceiling(2.04) = 3 pages, and 0 rows
            // still gives 1 page.
            _totalPages = Math.Max(1, (int)Math.Ceiling(_filteredRows.Count / (double)_pageSize));
            // This clamp stops a narrowed filter from leaving the view on a page past the end.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // On page 3 of 51 rows this skips 50 and takes 1.
            dgMain.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} خصم" : $"{_filteredRows.Count} deductions";
        }

        /// <summary>
        /// Opens the dialog with an empty code rather than a row's code, and reloads only when the
        /// dialog returns true.
        /// </summary>
        private void BtnAdd_Click(object s, RoutedEventArgs e)
        {
            var win = new AddEmployeeDeductionWindow(_language, "");
            win.ApplyTheme(_isDarkMode); win.Owner = Window.GetWindow(this);
            if (win.ShowDialog() == true) LoadData();
        }

        /// <summary>
        /// Does nothing without a selected row; otherwise it passes that row's code to the dialog
        /// and reloads on a true result.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is EmpDeductionRow sel)
            {
                var win = new AddEmployeeDeductionWindow(_language, sel.code);
                win.ApplyTheme(_isDarkMode); win.Owner = Window.GetWindow(this);
                if (win.ShowDialog() == true) LoadData();
            }
        }

        /// <summary>
        /// Does the same as the Edit button, for the row that was double-clicked.
        /// </summary>
        private void DgMain_DoubleClick(object s, MouseButtonEventArgs e)
        {
            if (dgMain.SelectedItem is EmpDeductionRow sel)
            {
                var win = new AddEmployeeDeductionWindow(_language, sel.code);
                win.ApplyTheme(_isDarkMode); win.Owner = Window.GetWindow(this);
                if (win.ShowDialog() == true) LoadData();
            }
        }

        /// <summary>
        /// Needs a selected row and a positive answer from msk_ask; the row is deleted by its code,
        /// with single quotes doubled inside the SQL literal.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is EmpDeductionRow sel)
            {
                if (!msk_ask.Show(_language == 0 ? $"حذف خصم '{sel.deduction_name}' للموظف '{sel.emp_name}'؟" : $"Delete '{sel.deduction_name}' for '{sel.emp_name}'?")) return;
                try
                {
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM employee_deductions WHERE code='{(sel.code ?? "").Replace("'", "''")}'");
                    // Tracking runs only after the DELETE succeeded; if the DELETE throws, no
                    // tracking or reload happens and the error goes to the status bar.
                    _syncService?.TrackDelete("employee_deductions", 0, sel.code);
                    LoadData(); UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Fills the static App report fields, then opens the print preview. With no filtered rows
        /// it only reports "No data".
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle repeats the current stat labels and values, so it reflects all
                // loaded rows, not the filter.
                App.rep_sub_hed1 = $"{lblStatTotal.Text}: {txtStatTotal.Text} | {lblStatActive.Text}: {txtStatActive.Text} | {lblStatTotalAmount.Text}: {txtStatTotalAmount.Text}";
                App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";
                // These loops reset the shared App column settings to fixed starting values, so
                // nothing left over from another report is reused.
                for (int i = 1; i <= 7; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 7; i++) App.rep_cols_h[i] = 0;
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "2";
                // Sets widths for the seven printed columns; their titles come from the grid
                // headers, so headings follow the current language.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 2;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2;
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDeductType.Header?.ToString() ?? ""; App.rep_cols[4] = colCalcMethod.Header?.ToString() ?? "";
                App.rep_cols[5] = colAmount.Header?.ToString() ?? ""; App.rep_cols[6] = colStartDate.Header?.ToString() ?? "";
                App.rep_cols[7] = colActive.Header?.ToString() ?? "";

                // Every data, signature and last array is reallocated with one slot more than the
                // row count, but only data1 to data7 are filled below.
                int rw = _filteredRows.Count + 1;
                App.data1 = new string[rw]; App.data2 = new string[rw]; App.data3 = new string[rw]; App.data4 = new string[rw];
                App.data5 = new string[rw]; App.data6 = new string[rw]; App.data7 = new string[rw]; App.data8 = new string[rw];
                App.data9 = new string[rw]; App.data10 = new string[rw]; App.data11 = new string[rw]; App.data12 = new string[rw];
                App.data13 = new string[rw]; App.data14 = new string[rw]; App.data15 = new string[rw]; App.data16 = new string[rw];
                App.data17 = new string[rw]; App.data18 = new string[rw]; App.data19 = new string[rw]; App.data20 = new string[rw];
                App.data21 = new string[rw]; App.data22 = new string[rw]; App.data23 = new string[rw]; App.data24 = new string[rw];
                App.data25 = new string[rw]; App.data26 = new string[rw];
                App.datasignature1 = new string[rw]; App.datasignature2 = new string[rw]; App.datasignature3 = new string[rw];
                App.datasignature4 = new string[rw]; App.datasignature5 = new string[rw]; App.datasignature6 = new string[rw];
                App.datasignature7 = new string[rw]; App.datasignature8 = new string[rw]; App.datasignature9 = new string[rw];
                App.datasignature10 = new string[rw]; App.datasignature11 = new string[rw]; App.datasignature12 = new string[rw];
                App.datasignature13 = new string[rw]; App.datasignature14 = new string[rw];
                App.datalast1 = new string[rw]; App.datalast2 = new string[rw]; App.datalast3 = new string[rw];
                App.datalast4 = new string[rw]; App.datalast5 = new string[rw]; App.datalast6 = new string[rw];
                App.datalast7 = new string[rw]; App.datalast8 = new string[rw]; App.datalast9 = new string[rw];
                App.datalast10 = new string[rw]; App.datalast11 = new string[rw]; App.datalast12 = new string[rw];
                App.datalast13 = new string[rw]; App.datalast14 = new string[rw];
                App.data_back_color = new System.Drawing.Color[rw]; App.data_Fore_color = new System.Drawing.Color[rw];

                // Row i of each array holds one column. The amount uses two decimals, and a
                // missing start date prints as an empty string.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    App.data1[i] = _filteredRows[i].emp_code; App.data2[i] = _filteredRows[i].emp_name;
                    App.data3[i] = _filteredRows[i].deduction_name; App.data4[i] = _filteredRows[i].calc_display;
                    App.data5[i] = _filteredRows[i].amount.ToString("N2"); App.data6[i] = _filteredRows[i].effective_from?.ToString("yyyy-MM-dd") ?? "";
                    App.data7[i] = _filteredRows[i].active_icon;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is modal, so the method returns only after it closes.
                var pv = new PrintPreviewWindow("Store_code", txtPageTitle.Text); pv.ApplyTheme(_isDarkMode); pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Opens the import window in Deductions mode and reloads only when it reports that
        /// something was imported; errors go to a message box rather than the status bar.
        /// </summary>
        private void BtnImportDed_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var win = new DeductionsImportWindow(DeductionsImportWindow.ImportMode.Deductions, _language)
                { Owner = System.Windows.Window.GetWindow(this) };
                win.ShowDialog();
                if (win.Imported) LoadData();
            }
            catch (Exception ex) { Work_Hub.Tools.msgs.Show(ex.Message); }
        }
        /// <summary>
        /// Writes the filtered rows, every page of them, as CSV to the desktop, with one header
        /// line and one line per row. A null date interpolates as an empty field.
        /// </summary>
        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("Emp Code,Employee Name,Deduction Type,Method,Amount,Effective From,Effective To,Active");
                foreach (var r in _filteredRows)
                    sb.AppendLine($"{r.emp_code},{r.emp_name},{r.deduction_name},{r.calc_method},{r.amount},{r.effective_from:yyyy-MM-dd},{r.effective_to:yyyy-MM-dd},{r.is_active}");
                // The file name carries only the date (yyyyMMdd), and File.WriteAllText replaces
                // an existing file, so a second export on the same day overwrites the first.
                string filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), $"EmployeeDeductions_{System.DateTime.Now:yyyyMMdd}.csv");
                // The text is written as UTF-8 so that Arabic names keep their characters.
                System.IO.File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? $"✅ تم التصدير: {filePath}" : $"✅ Exported: {filePath}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// First and Last jump directly, while Prev and Next move one page only inside the
        /// 1.._totalPages range; each recomputes the filter.
        /// </summary>
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }
        /// <summary>
        /// The size is parsed from the item's Content text; non-numeric content is ignored, and a
        /// valid size returns to page 1.
        /// </summary>
        private void CmbPageSize_Changed(object s, SelectionChangedEventArgs e)
        {
            if (cmbPageSize.SelectedItem is ComboBoxItem cbi && int.TryParse(cbi.Content?.ToString(), out int ps)) { _pageSize = ps; _currentPage = 1; ApplyFilters(); }
        }
        /// <summary>
        /// Any change of search or type goes back to page 1 so the view does not start mid-list.
        /// </summary>
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void CmbFilter_Changed(object s, SelectionChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Resets the search, the type and the employee filter together, then applies them from
        /// page 1.
        /// </summary>
        private void BtnClearFilter_Click(object s, RoutedEventArgs e)
        {
            txtSearch.Text = ""; cmbDeductionType.SelectedIndex = 0;
            _empFilter = ""; txtEmployeeFilter.Text = _language == 0 ? "— كل الموظفين —" : "— All Employees —";
            _currentPage = 1; ApplyFilters();
        }

        /// <summary>
        /// Fills the employee popup with active employees, each with emp_code as its code, after an
        /// "all employees" entry whose empty code clears the filter. On error, _empListLoaded stays
        /// false, so the next click tries again.
        /// </summary>
        private void LoadEmployeesForFilter()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                searchEmployee.AddItem(_language == 0 ? "— كل الموظفين —" : "— All Employees —", "");
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                foreach (DataRow row in DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_code, ISNULL({nameCol}, full_name_ar) AS ename
                    FROM employees WHERE is_active = 1 ORDER BY {nameCol}").Rows)
                {
                    string code = row["emp_code"]?.ToString() ?? "";
                    searchEmployee.AddItem($"{code} - {row["ename"]}", code);
                }
                _empListLoaded = true;
            }
            catch { }
        }

        /// <summary>
        /// The list is loaded only on the first click that finds it missing, and the popup opens
        /// either way.
        /// </summary>
        private void EmployeeFilter_Click(object sender, MouseButtonEventArgs e)
        {
            if (!_empListLoaded) LoadEmployeesForFilter();
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        /// <summary>
        /// An empty code, as from the "all employees" entry, clears the filter and restores the
        /// default label; otherwise the item's name is shown. The view returns to page 1.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, Work_Hub.Controls.SearchItemSelectedEventArgs e)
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
        /// Only hides the popup; the current employee filter stays unchanged.
        /// </summary>
        private void searchEmployee_SearchClosed(object sender, System.EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }
    /// <summary>
    /// Clears the search and the type but keeps _empFilter, then reloads from the database.
    /// </summary>
    private void BtnRefresh_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbDeductionType.SelectedIndex = 0; LoadData(); }
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var win = new EmployeeDeductionsHelpWindow(_language);
            win.ApplyTheme(_isDarkMode); win.Owner = Window.GetWindow(this); win.ShowDialog();
        }
        /// <summary>
        /// Only collapses this control; nothing is unloaded.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside a desktop window the window closes the page; otherwise the page removes itself
        /// from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop dsk) dsk.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored so the status text and indicator still update; ok picks
        /// between the success and error colours.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Stores the mode so dialogs opened later get the same theme, and overwrites the page's
        /// brush resources for that mode. The grid items are then refreshed so rows are rebuilt.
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
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#7F1D1D"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgMain.Items.Refresh();
        }
        /// <summary>
        /// Parses a hex colour string into a new brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction and every caption for the language. The employee filter label is
        /// replaced only when no employee is chosen, so a chosen employee's name is kept.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "خصومات الموظفين";
                txtPageSubtitle.Text = "إدارة خصومات واستقطاعات الموظفين";
                lblStatTotal.Text = "الإجمالي"; lblStatActive.Text = "نشط";
                lblStatTotalAmount.Text = "إجمالي الخصومات"; lblStatEmployees.Text = "عدد الموظفين";
                typeAll.Content = "كل الأنواع"; txtSearch.ToolTip = "بحث بالاسم أو الكود";
                txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtDeleteBtn.Text = "حذف"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblPageSize.Text = "عرض:"; lblGridTitle.Text = "قائمة الخصومات";
                colEmpCode.Header = "كود الموظف"; colEmpName.Header = "اسم الموظف"; colDeductType.Header = "نوع الخصم";
                colCalcMethod.Header = "طريقة الحساب"; colAmount.Header = "المبلغ"; colStartDate.Header = "ساري من";
                colEndDate.Header = "ساري إلى"; colActive.Header = "نشط"; txtStatus.Text = "جاهز";
                txtHint.Text = "💡 الخصم ثابت أو نسبة أو أيام | اختيار النوع يملأ القيمة الافتراضية تلقائياً";
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "— كل الموظفين —";
                txtImportDedBtn.Text = "استيراد من Excel";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Employee Deductions";
                txtPageSubtitle.Text = "Manage employee deductions and withholdings";
                lblStatTotal.Text = "Total"; lblStatActive.Text = "Active";
                lblStatTotalAmount.Text = "Total Deductions"; lblStatEmployees.Text = "Employees";
                typeAll.Content = "All Types"; txtSearch.ToolTip = "Search by name or code";
                txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtDeleteBtn.Text = "Delete"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblPageSize.Text = "Show:"; lblGridTitle.Text = "Deductions List";
                colEmpCode.Header = "Emp Code"; colEmpName.Header = "Employee"; colDeductType.Header = "Deduction Type";
                colCalcMethod.Header = "Method"; colAmount.Header = "Amount"; colStartDate.Header = "Effective From";
                colEndDate.Header = "Effective To"; colActive.Header = "Active"; txtStatus.Text = "Ready";
                txtHint.Text = "💡 Fixed, percentage or days | Selecting type auto-fills default value";
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "— All Employees —";
                txtImportDedBtn.Text = "Import from Excel";
            }
        }
    }
}
