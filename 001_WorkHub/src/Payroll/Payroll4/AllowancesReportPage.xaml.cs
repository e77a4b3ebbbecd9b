/*
 * Shows a report of employee allowances with period, company and text filters, plus printing and
 * CSV export, in Arabic or English and a light or dark theme. The constructor checks report
 * access, then localizes, themes, fills the company and period combo boxes and runs LoadData, and
 * only after that sets _loaded so the selection handlers stop ignoring changes. LoadData queries
 * the database into _allRows, and ApplyFilter narrows that list by the search text into
 * _filteredRows. _filteredRows feeds the grid, the summary counters, printing and export. Printing
 * passes headers, column setup and row text to the preview window through static App fields, and
 * status messages go to a toast and to the status bar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;

namespace Work_Hub.Payroll.Payroll4
{
    public partial class AllowancesReportPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Copied from App.Language once, at construction; 0 selects Arabic text and Arabic name
        /// columns, and any other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Kept current by ApplyTheme and passed on to the print preview and help windows so they
        /// match this page.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Every row from the last successful query, before the search text is applied; the
        /// total-count label reads from it.
        /// </summary>
        private List<AllowancesReportRow> _allRows = new();
        /// <summary>
        /// The search-filtered copy shown in the grid and used by the stats, printing and export.
        /// </summary>
        private List<AllowancesReportRow> _filteredRows = new();
        /// <summary>
        /// Stays false until the constructor finishes, so combo selection changes raised during
        /// setup (such as SelectedIndex = 0 below) do not reload data early.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Set from SubsidiaryFilter.Load and passed to every SubsidiaryFilter query helper in
        /// LoadData.
        /// </summary>
        private bool _hasSub = false;
        private string _filterSubsidiaryId = "";

        public AllowancesReportPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If access is refused, the constructor stops here and _loaded stays false, so the
            // selection handlers never run a query.
            if (!Services.PermissionGate.RequireReportAccess(this, "payroll", true)) return;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The company list has to be loaded before LoadData, because it sets _hasSub, which
            // decides whether the query selects and joins subsidiary data.
            LoadSubsidiaries();
            LoadPeriods();
            LoadData();
            _loaded = true;
        }

        private void LoadSubsidiaries()
        {
            // showFilter decides whether the company picker and grid column are shown; hasCol is
            // kept separately for building the queries.
            var (subs, showFilter, hasCol) = Work_Hub.Services.SubsidiaryFilter.Load(_language);
            _hasSub = hasCol;
            cmbSubsidiary.ItemsSource = subs;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            // This fires CmbSubsidiary_Changed while _loaded is still false, so
            // _filterSubsidiaryId keeps its empty start value until the user picks a company.
            cmbSubsidiary.SelectedIndex = 0;
            var vis = showFilter ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis;
            cmbSubsidiary.Visibility = vis;
            if (colSubsidiary != null) colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e)
        {
            if (!_loaded) return;
            // A selected value that is not a string becomes an empty id.
            _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? "";
            LoadData();
        }

        #region Load Periods
        private void LoadPeriods()
        {
            try
            {
                // Reads the name column for the current language; ISNULL falls back to aname when
                // the English name is null.
                string periodNameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({periodNameCol}, aname) AS pname
                    FROM pay_periods 
                    ORDER BY pay_year DESC, pay_month DESC");
                // Periods are listed newest year and month first; each item keeps the display name
                // in Content and the period code in Tag, which the two getters below read back.
                foreach (DataRow row in dt.Rows)
                {
                    cmbPeriod.Items.Add(new ComboBoxItem
                    {
                        Content = row["pname"]?.ToString() ?? "",
                        Tag = row["code"].ToString()
                    });
                }
            }
            catch { }
        }

        private string GetSelectedPeriodCode()
        {
            // Returns an empty string when nothing or a non-ComboBoxItem is selected, which
            // LoadData treats as no period filter.
            if (cmbPeriod.SelectedItem is ComboBoxItem item)
                return item.Tag?.ToString() ?? "";
            return "";
        }

        private string GetSelectedPeriodName()
        {
            if (cmbPeriod.SelectedItem is ComboBoxItem item)
                return item.Content?.ToString() ?? "";
            return "";
        }

        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e)
        {
            if (!_loaded) return;
            LoadData();
        }
        #endregion

        #region Load Data
        private void LoadData()
        {
            try
            {
                string empNameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string allowNameCol = _language == 0 ? "at2.aname" : "at2.ename";
                string subNameCol = _language == 0 ? "aname" : "ename";
                string subSel = Work_Hub.Services.SubsidiaryFilter.Select(_hasSub, subNameCol);
                string subJoin = Work_Hub.Services.SubsidiaryFilter.Join(_hasSub);
                string subWhere = Work_Hub.Services.SubsidiaryFilter.Where(_filterSubsidiaryId, _hasSub, "e");
                string selectedPeriod = GetSelectedPeriodCode();
                // A selected period limits the report to employees who have a payslip in that
                // period; the allowance rows themselves are not matched to the period. Single
                // quotes in the code are doubled before it is placed in the SQL.
                string periodWhere = !string.IsNullOrEmpty(selectedPeriod)
                    ? $"AND EXISTS (SELECT 1 FROM payslips ps WHERE ps.emp_id = e.emp_code AND ps.pay_period_id = N'{selectedPeriod.Replace("'", "''")}')"
                    : "";

                // WHERE 1=1 lets every optional fragment be appended starting with AND, as
                // periodWhere does. Rows are sorted by the employee name column of the current
                // language.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ea.Id, e.emp_code,
                        ISNULL({empNameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL({allowNameCol}, '') AS allowance_name,
                        ISNULL(ea.amount, 0) AS amount,
                        ISNULL(ea.percentage, 0) AS percentage,
                        ISNULL(ea.is_active, 0) AS is_active {subSel}
                    FROM employee_allowances ea
                    INNER JOIN employees e ON ea.emp_id = e.emp_code
                    LEFT JOIN allowance_types at2 ON ea.allowance_type_id = at2.code
                    {subJoin}
                    WHERE 1=1 {periodWhere}{subWhere}
                    ORDER BY {empNameCol}");

                // The list is cleared only after the query returns, so if the query throws, the
                // previous rows stay in place and only the status changes.
                _allRows.Clear();
                foreach (DataRow dr in dt.Rows)
                {
                    bool isActive = dr["is_active"] != DBNull.Value && Convert.ToBoolean(dr["is_active"]);
                    decimal pct = dr["percentage"] != DBNull.Value ? Convert.ToDecimal(dr["percentage"]) : 0;
                    decimal amt = dr["amount"] != DBNull.Value ? Convert.ToDecimal(dr["amount"]) : 0;
                    // A row counts as a percentage allowance only when its percentage is above
                    // zero; zero or negative falls back to Fixed. For example, pct 12.5 shows as
                    // "12.5%" in English, while pct 0 shows "Fixed". The amount is kept either
                    // way.
                    string calcType = pct > 0 ? "Percentage" : "Fixed";
                    _allRows.Add(new AllowancesReportRow
                    {
                        Id = Convert.ToInt32(dr["Id"]),
                        emp_code = dr["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = dr["emp_name"]?.ToString()?.Trim() ?? "",
                        allowance_name = dr["allowance_name"]?.ToString()?.Trim() ?? "",
                        calc_display = _language == 0
                            ? (calcType == "Percentage" ? $"نسبة {pct:N1}%" : "ثابت")
                            : (calcType == "Percentage" ? $"{pct:N1}%" : "Fixed"),
                        amount = amt,
                        percentage = pct,
                        is_active = isActive,
                        active_icon = isActive ? "✅" : "⬜",
                        subsidiary_id = dr.Table.Columns.Contains("subsidiary_id") ? dr["subsidiary_id"]?.ToString() ?? "" : "",
                        subsidiary_name = dr.Table.Columns.Contains("subsidiary_name") ? dr["subsidiary_name"]?.ToString() ?? "" : ""
                    });
                }
                // Re-applies the current search text to the fresh rows, which also refreshes the
                // grid and the counters.
                ApplyFilter();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        #region Filter
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { ApplyFilter(); }

        private void ApplyFilter()
        {
            // The match is a case-insensitive substring test on employee name, code and allowance
            // name; an empty query copies all rows.
            string q = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredRows = string.IsNullOrEmpty(q)
                ? _allRows.ToList()
                : _allRows.Where(r =>
                    r.emp_name.ToLower().Contains(q) || r.emp_code.ToLower().Contains(q)
                    || r.allowance_name.ToLower().Contains(q)).ToList();
            // A new list is assigned on each pass, so the grid rebinds instead of tracking changes
            // to a shared list.
            dgMain.ItemsSource = _filteredRows;
            UpdateStats();
        }

        private void UpdateStats()
        {
            // All counters except the total describe the filtered rows. For example, three
            // filtered rows, two of them active with amounts 500 and 250, give 3, 2, "750", and
            // the number of distinct employee codes.
            txtStat0.Text = _filteredRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat1.Text = _filteredRows.Count(r => r.is_active).ToString();
            txtStat2.Text = _filteredRows.Where(r => r.is_active).Sum(r => r.amount).ToString("N0");
            txtStat3.Text = _filteredRows.Select(r => r.emp_code).Distinct().Count().ToString();
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} سجل" : $"{_filteredRows.Count} records";
        }
        #endregion

        #region Print
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no filtered rows, nothing is sent to the preview.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The sub-header repeats the four on-screen statistics, so it reflects the current
                // search and period as shown.
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text}";
                string periodName = GetSelectedPeriodName();
                string searchIndicator = !string.IsNullOrEmpty(txtSearch.Text) ? (_language == 0 ? " | بحث: " : " | Search: ") + txtSearch.Text : "";
                App.rep_sub_hed2 = (_language == 0 ? "الفترة: " + periodName : "Period: " + periodName) + searchIndicator;
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Reset arrays completely
                for (int i = 1; i <= 5; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 5; i++) App.rep_cols_h[i] = 0;
                for (int i = 6; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                // Setup columns
                App.doc_orin = "1";
                // Only the first five layout slots get widths; the subsidiary and active columns
                // of the grid are not printed.
                App.rep_cols_w[1] = 2; // code
                App.rep_cols_w[2] = 7; // employee
                App.rep_cols_w[3] = 5; // type
                App.rep_cols_w[4] = 3; // method
                App.rep_cols_w[5] = 3; // amount

                // Print headers are taken from the grid columns, so they follow the language set
                // in ApplyLanguage.
                App.rep_cols[1] = col0.Header?.ToString() ?? "";
                App.rep_cols[2] = col1.Header?.ToString() ?? "";
                App.rep_cols[3] = col2.Header?.ToString() ?? "";
                App.rep_cols[4] = col3.Header?.ToString() ?? "";
                App.rep_cols[5] = col4.Header?.ToString() ?? "";

                // Setup Data
                int count = _filteredRows.Count;
                // Every data array gets one slot more than the row count; the loop below fills
                // indexes 0 to count-1 and leaves the last slot null.
                int arraySize = count + 1;

                // All the shared data, signature and last-row arrays are reallocated, so only
                // data1 to data5 carry content for this report and the rest hold nulls.
                App.data1 = new string[arraySize]; App.data2 = new string[arraySize]; App.data3 = new string[arraySize];
                App.data4 = new string[arraySize]; App.data5 = new string[arraySize]; App.data6 = new string[arraySize];
                App.data7 = new string[arraySize]; App.data8 = new string[arraySize]; App.data9 = new string[arraySize];
                App.data10 = new string[arraySize]; App.data11 = new string[arraySize]; App.data12 = new string[arraySize];
                App.data13 = new string[arraySize]; App.data14 = new string[arraySize]; App.data15 = new string[arraySize];
                App.data16 = new string[arraySize]; App.data17 = new string[arraySize]; App.data18 = new string[arraySize];
                App.data19 = new string[arraySize]; App.data20 = new string[arraySize]; App.data21 = new string[arraySize];
                App.data22 = new string[arraySize]; App.data23 = new string[arraySize]; App.data24 = new string[arraySize];
                App.data25 = new string[arraySize]; App.data26 = new string[arraySize];
                App.datasignature1 = new string[arraySize]; App.datasignature2 = new string[arraySize]; App.datasignature3 = new string[arraySize];
                App.datasignature4 = new string[arraySize]; App.datasignature5 = new string[arraySize]; App.datasignature6 = new string[arraySize];
                App.datasignature7 = new string[arraySize]; App.datasignature8 = new string[arraySize]; App.datasignature9 = new string[arraySize];
                App.datasignature10 = new string[arraySize]; App.datasignature11 = new string[arraySize]; App.datasignature12 = new string[arraySize];
                App.datasignature13 = new string[arraySize]; App.datasignature14 = new string[arraySize];
                App.datalast1 = new string[arraySize]; App.datalast2 = new string[arraySize]; App.datalast3 = new string[arraySize];
                App.datalast4 = new string[arraySize]; App.datalast5 = new string[arraySize]; App.datalast6 = new string[arraySize];
                App.datalast7 = new string[arraySize]; App.datalast8 = new string[arraySize]; App.datalast9 = new string[arraySize];
                App.datalast10 = new string[arraySize]; App.datalast11 = new string[arraySize]; App.datalast12 = new string[arraySize];
                App.datalast13 = new string[arraySize]; App.datalast14 = new string[arraySize];
                App.data_back_color = new System.Drawing.Color[arraySize];
                App.data_Fore_color = new System.Drawing.Color[arraySize];

                for (int i = 0; i < count; i++)
                {
                    App.data1[i] = _filteredRows[i].emp_code;
                    App.data2[i] = _filteredRows[i].emp_name;
                    App.data3[i] = _filteredRows[i].allowance_name;
                    App.data4[i] = _filteredRows[i].calc_display;
                    // The amount is printed with two decimals in the current culture's number
                    // format.
                    App.data5[i] = _filteredRows[i].amount.ToString("N2");
                }

                App.ReportName = txtPageTitle.Text;

                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                // The preview is modal, so the App fields stay as set here while it is open.
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        #region Export
        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var sb = new System.Text.StringBuilder();
                // The header is always in English, but the Method column holds calc_display, whose
                // text depends on the current language.
                sb.AppendLine("Code,Employee,Allowance Type,Method,Amount,Active");
                foreach (var r in _filteredRows)
                    sb.AppendLine($"{r.emp_code},{r.emp_name},{r.allowance_name},{r.calc_display},{r.amount},{r.is_active}");
                // The file name carries only the date, so a second export on the same day replaces
                // the first.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"AllowancesReport_{DateTime.Now:yyyyMMdd}.csv");
                File.WriteAllText(path, sb.ToString(), System.Text.Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + path : "✅ Exported: " + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        #region Events & Toolbar
        /// <summary>
        /// Clearing the search raises TxtSearch_Changed, which filters the old rows once; LoadData
        /// then reloads and filters again.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var helpWindow = new Windows.AllowancesReportHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// Only this control is hidden; it keeps its state and stays in its parent.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page is closed through that window; otherwise it removes
            // itself from a ContentControl parent.
            var win = Window.GetWindow(this) as desktop;
            if (win != null) win.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator below are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator uses one of two fixed colors, depending on ok.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }
        #endregion

        #region Theme
        /// <summary>
        /// Swaps the page's own resource brushes for the chosen mode and stores the mode for the
        /// dialogs this page opens.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#065F46");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The filter card's background is set directly, in addition to the resource brushes.
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            ((System.ComponentModel.ICollectionView)dgMain.Items).Refresh();
        }

        /// <summary>
        /// Parses a hex color string into a new brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        #endregion

        #region Language
        /// <summary>
        /// Sets layout direction, labels and grid headers; since printing copies the column
        /// headers, this must run before any print.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic switches the whole control to right-to-left layout.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير البدلات";
                txtPageSubtitle.Text = "تقرير شامل لبدلات وعلاوات الموظفين";
                lblFilter.Text = "🔍 بحث:";
                lblPeriod.Text = "📅 الفترة:";
                periodAll.Content = "كل الفترات";
                txtPrintBtn.Text = "طباعة";
                txtExportBtn.Text = "تصدير";
                lblStat0.Text = "إجمالي السجلات"; lblStat1.Text = "نشط"; lblStat2.Text = "إجمالي المبالغ"; lblStat3.Text = "عدد الموظفين";
                lblGridTitle.Text = "تفاصيل البدلات";
                col0.Header = "كود"; col1.Header = "الموظف"; colSubsidiary.Header = "الشركة"; col2.Header = "نوع البدل"; col3.Header = "الطريقة";
                col4.Header = "المبلغ"; col5.Header = "نشط";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 تقرير شامل لكل بدلات الموظفين — فلتر بالفترة، بحث بالاسم/الكود";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Allowances Report";
                txtPageSubtitle.Text = "Comprehensive employee allowances report";
                lblFilter.Text = "🔍 Search:";
                lblPeriod.Text = "📅 Period:";
                periodAll.Content = "All Periods";
                txtPrintBtn.Text = "Print";
                txtExportBtn.Text = "Export";
                lblStat0.Text = "Total Records"; lblStat1.Text = "Active"; lblStat2.Text = "Total Amount"; lblStat3.Text = "Employees";
                lblGridTitle.Text = "Allowance Details";
                col0.Header = "Code"; col1.Header = "Employee"; colSubsidiary.Header = "Company"; col2.Header = "Allowance Type"; col3.Header = "Method";
                col4.Header = "Amount"; col5.Header = "Active";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 Comprehensive employee allowances report — Filter by period, search by name/code";
            }
        }
        #endregion
    }
}
