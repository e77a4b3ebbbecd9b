/*
 * Builds a bilingual report of employee deductions, with an optional subsidiary filter and period
 * filter, and also supports printing and CSV export. LoadData does the database work: it reads
 * rows filtered by subsidiary and period into _allRows. ApplyFilter then narrows those rows in
 * memory by the search text into _filteredRows. The grid, the statistics cards, printing and
 * export all read _filteredRows. The _loaded flag stops the selection-changed handlers from
 * reloading until the constructor has finished its own first load.
 */
using Work_Hub.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Payroll.Payroll4
{
    public partial class DeductionsReportPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout throughout the page. Any other value
        /// gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private bool _loaded;
        /// <summary>
        /// Holds every row from the last query. It is cleared and refilled on each LoadData, and
        /// the search text never changes it.
        /// </summary>
        private List<DeductionsReportRow> _allRows = new();
        /// <summary>
        /// The subset of _allRows that matches the search text. The grid, the statistics, printing
        /// and export all read this list.
        /// </summary>
        private List<DeductionsReportRow> _filteredRows = new();

        // فلتر الشركة التابعة
        private bool _hasSub = false;
        /// <summary>
        /// Empty until the user picks a subsidiary. It is then set from the combo's SelectedValue,
        /// or "" when that value is not a string.
        /// </summary>
        private string _filterSubsidiaryId = "";

        public DeductionsReportPage()
        {
            // The page is built in this order: language, theme, subsidiaries, periods, data, and
            // finally the _loaded flag. Setting SelectedIndex inside LoadSubsidiaries raises
            // CmbSubsidiary_Changed while _loaded is still false. That event is therefore ignored,
            // and the first LoadData runs with no subsidiary id.
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // 🛡️ منع الدخول إن لم تكن للمستخدم صلاحية على تقرير الخصومات
            if (!Services.PermissionGate.RequireReportAccess(this, "payroll", true))
                return;
            // If the gate refuses access, the constructor returns before this point. In that case
            // no data is loaded and _loaded stays false, so changing a combo selection never
            // triggers a query.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadSubsidiaries();
            LoadPeriods();
            LoadData();
            _loaded = true;
        }

        // ─── فلتر الشركة التابعة ───
        private void LoadSubsidiaries()
        {
            // The helper returns the combo items, whether the combo should be visible, and whether
            // subsidiaries apply at all. Only the last value is stored, in _hasSub, which LoadData
            // later passes to the SQL fragment builders.
            var (list, showCombo, hasSub) = Services.SubsidiaryFilter.Load(_language);
            _hasSub = hasSub;
            cmbSubsidiary.ItemsSource = list; cmbSubsidiary.DisplayMemberPath = "Name"; cmbSubsidiary.SelectedValuePath = "Id";
            cmbSubsidiary.SelectedIndex = 0;
            var vis = showCombo ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis; cmbSubsidiary.Visibility = vis;
            // The subsidiary grid column is shown or hidden together with the filter combo.
            if (colSubsidiary != null)
                colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e)
        {
            // Ignores the selection change that happens during construction. This keeps the page
            // from loading its data twice at startup.
            if (!_loaded) return;
            _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? "";
            LoadData();
        }

        // ─── فترات الدفع من pay_periods مع دعم اللغة العربية ───
        private void LoadPeriods()
        {
            try
            {
                // English period names fall back to the Arabic name in SQL whenever the English
                // column is null. Periods are listed newest first.
                string periodNameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({periodNameCol}, aname) AS pname
                    FROM pay_periods  
                    ORDER BY pay_year DESC, pay_month DESC");

                // Period items are appended after any items already in the combo. Each item
                // carries its code in Tag, which GetSelectedPeriodCode reads back.
                foreach (DataRow dr in dt.Rows)
                {
                    cmbPeriod.Items.Add(new ComboBoxItem
                    {
                        Content = dr["pname"]?.ToString() ?? "",
                        Tag = dr["code"].ToString()
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns "" when nothing is selected or the selected item has no Tag. LoadData treats ""
        /// as no period filter.
        /// </summary>
        private string GetSelectedPeriodCode()
        {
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

        // ─── عند تغيير الفترة ───
        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e)
        {
            if (!_loaded) return;
            LoadData();
        }

        #region Data Loading
        private void LoadData()
        {
            try
            {
                // تحديد عمود الاسم الصحيح حسب اللغة
                string empNameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string deducNameCol = _language == 0 ? "dt2.aname" : "dt2.ename";
                string subSelect; string subJoin; string subWhere;
                string subNameCol = _language == 0 ? "aname" : "ename";
                subSelect = Work_Hub.Services.SubsidiaryFilter.Select(_hasSub, subNameCol);
                subJoin = Work_Hub.Services.SubsidiaryFilter.Join(_hasSub);
                subWhere = Work_Hub.Services.SubsidiaryFilter.Where(_filterSubsidiaryId, _hasSub, "e");
                string period = GetSelectedPeriodCode();
                // The period filter does not restrict the deductions themselves. It keeps only
                // employees who have a payslip in the chosen period. Single quotes are doubled, so
                // a code such as P'1 becomes N'P''1'.
                string filterByPeriod = !string.IsNullOrEmpty(period) ? $"AND EXISTS (SELECT 1 FROM payslips ps WHERE ps.emp_id = e.emp_code AND ps.pay_period_id = N'{period.Replace("'", "''")}')" : "";



                // WHERE 1=1 lets each optional fragment start with AND. The subsidiary fragments
                // come from SubsidiaryFilter and are driven by _hasSub, so the selected columns
                // can vary between runs.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ed.Id, e.emp_code,
                        ISNULL({empNameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL({deducNameCol}, '') AS deduction_name,
                        ISNULL(ed.amount, 0) AS amount,
                        ISNULL(ed.percentage, 0) AS percentage,
                        ISNULL(ed.is_active, 0) AS is_active {subSelect}
                    FROM employee_deductions ed
                    INNER JOIN employees e ON ed.emp_id = e.emp_code
                    LEFT JOIN deduction_types dt2 ON ed.deduction_type_id = dt2.code
                    {subJoin}
                    WHERE 1=1 {filterByPeriod}{subWhere}
                    ORDER BY {empNameCol}");

                // Each reload replaces the whole row set and then reapplies the current search
                // text through ApplyFilter.
                _allRows.Clear();
                foreach (DataRow dr in dt.Rows)
                {
                    bool active = dr["is_active"] != DBNull.Value && Convert.ToBoolean(dr["is_active"]);
                    // A percentage greater than 0 marks a row as percentage-based. For example,
                    // 2.5 is shown as "2.5%" in English and with an Arabic prefix in Arabic. A
                    // percentage of 0 or null is shown as Fixed. The amount is kept either way.
                    decimal pct = dr["percentage"] != DBNull.Value ? Convert.ToDecimal(dr["percentage"]) : 0;
                    // تحديد طريقة الحساب من النسبة: إذا كانت النسبة > 0 فهي نسبة مئوية
                    string method = pct > 0 ? "Percentage" : "Fixed";
                    // The subsidiary fields are read only if the query returned those columns.
                    // Otherwise they are left as "", so the same code works whether or not
                    // subsidiaries apply.
                    _allRows.Add(new DeductionsReportRow
                    {
                        Id = Convert.ToInt32(dr["Id"]),
                        emp_code = dr["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = dr["emp_name"]?.ToString()?.Trim() ?? "",
                        deduction_name = dr["deduction_name"]?.ToString()?.Trim() ?? "",
                        calc_display = _language == 0
                            ? (method == "Percentage" ? $"نسبة {pct:N1}%" : "ثابت")
                            : (method == "Percentage" ? $"{pct:N1}%" : "Fixed"),
                        amount = dr["amount"] != DBNull.Value ? Convert.ToDecimal(dr["amount"]) : 0,
                        percentage = pct,
                        is_active = active,
                        active_icon = active ? "✅" : "⬜",
                        subsidiary_id = dr.Table.Columns.Contains("subsidiary_id") ? dr["subsidiary_id"]?.ToString() ?? "" : "",
                        subsidiary_name = dr.Table.Columns.Contains("subsidiary_name") ? dr["subsidiary_name"]?.ToString() ?? "" : "",
                    });
                }
                ApplyFilter();
                // The status message reports the size of _allRows, not the number of rows that
                // match the search.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        /// <summary>
        /// Every keystroke re-filters the rows already loaded, without querying the database again.
        /// </summary>
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();

        // ─── فلتر داخلي: بحث بالنص ───
        private void ApplyFilter()
        {
            // Matching is a case-insensitive substring test on employee name, code and deduction
            // name. For example, "ab" matches the code "AB12". An empty query copies all rows into
            // a new list.
            string q = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredRows = string.IsNullOrEmpty(q) ? new List<DeductionsReportRow>(_allRows)
                : _allRows.Where(r => r.emp_name.ToLower().Contains(q) || r.emp_code.ToLower().Contains(q) || r.deduction_name.ToLower().Contains(q)).ToList();
            // The grid is given a new list each time, so it shows exactly the current filter
            // result.
            dgMain.ItemsSource = _filteredRows;
            UpdateStats();
        }

        #region Dashboard & KPIs
        /// <summary>
        /// The cards show: matching rows, all loaded rows, active matching rows, the sum of active
        /// amounts and the count of distinct employees. For example, rows A 100 active, A 50
        /// inactive and B 30 active give 3, 3, 2, 130 and 2.
        /// </summary>
        private void UpdateStats()
        {
            txtStat0.Text = _filteredRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat1.Text = _filteredRows.Count(r => r.is_active).ToString();
            // Inactive deductions are left out of the total, and N0 rounds the sum to whole units
            // for display.
            txtStat2.Text = _filteredRows.Where(r => r.is_active).Sum(r => r.amount).ToString("N0");
            txtStat3.Text = _filteredRows.Select(r => r.emp_code).Distinct().Count().ToString();
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} سجل" : $"{_filteredRows.Count} records";
        }
        #endregion

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing stops early with a status message when the current filter leaves no
                // rows.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The first subheader repeats the four statistics cards, using their current
                // labels and values.
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text}";
                string period = _language == 0 ? "الفترة: " + GetSelectedPeriodName() : "Period: " + GetSelectedPeriodName();
                string searchInfo = !string.IsNullOrEmpty(txtSearch.Text) ? (_language == 0 ? " | بحث: " : " | Search: ") + txtSearch.Text : "";
                App.rep_sub_hed2 = period + searchInfo;
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Clears the layout settings for all report columns and sets the page orientation
                // value. This happens before the five used columns are configured below.
                for (int c = 1; c <= 5; c++) App.rep_cols_w[c] = 0;
                for (int c = 1; c <= 5; c++) App.rep_cols_h[c] = 0;
                for (int c = 6; c <= 26; c++) { App.rep_cols_h[c] = -10; App.rep_cols_w[c] = 0; }
                for (int c = 0; c <= 20; c++) { App.ssrep_cols_w[c] = 0; App.ssrep_cols_h[c] = -30; App.srep_cols[c] = ""; }
                for (int c = 0; c <= 2; c++) { App.rep_cols_l[c] = 0; App.rep_cols_wl[c] = 0; App.rep_cols_l2[c] = 0; App.rep_cols_wl2[c] = 0; }
                App.doc_orin = "1";

                // The relative widths 2, 7, 5, 3 and 3 give the employee name the widest column.
                // Headers are taken from the grid's first five data columns, so the subsidiary and
                // active columns are not printed.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3;
                App.rep_cols[1] = col0.Header?.ToString() ?? ""; App.rep_cols[2] = col1.Header?.ToString() ?? "";
                App.rep_cols[3] = col2.Header?.ToString() ?? ""; App.rep_cols[4] = col3.Header?.ToString() ?? "";
                App.rep_cols[5] = col4.Header?.ToString() ?? "";

                // Every data array gets one slot more than the number of rows. Only the first
                // Count slots are filled below, and the extra slot stays null.
                int total = _filteredRows.Count + 1;
                App.data1 = new string[total]; App.data2 = new string[total]; App.data3 = new string[total];
                App.data4 = new string[total]; App.data5 = new string[total]; App.data6 = new string[total];
                App.data7 = new string[total]; App.data8 = new string[total]; App.data9 = new string[total];
                App.data10 = new string[total]; App.data11 = new string[total]; App.data12 = new string[total];
                App.data13 = new string[total]; App.data14 = new string[total]; App.data15 = new string[total];
                App.data16 = new string[total]; App.data17 = new string[total]; App.data18 = new string[total];
                App.data19 = new string[total]; App.data20 = new string[total]; App.data21 = new string[total];
                App.data22 = new string[total]; App.data23 = new string[total]; App.data24 = new string[total];
                App.data25 = new string[total]; App.data26 = new string[total];
                App.datasignature1 = new string[total]; App.datasignature2 = new string[total]; App.datasignature3 = new string[total];
                App.datasignature4 = new string[total]; App.datasignature5 = new string[total]; App.datasignature6 = new string[total];
                App.datasignature7 = new string[total]; App.datasignature8 = new string[total]; App.datasignature9 = new string[total];
                App.datasignature10 = new string[total]; App.datasignature11 = new string[total]; App.datasignature12 = new string[total];
                App.datasignature13 = new string[total]; App.datasignature14 = new string[total];
                App.datalast1 = new string[total]; App.datalast2 = new string[total]; App.datalast3 = new string[total];
                App.datalast4 = new string[total]; App.datalast5 = new string[total]; App.datalast6 = new string[total];
                App.datalast7 = new string[total]; App.datalast8 = new string[total]; App.datalast9 = new string[total];
                App.datalast10 = new string[total]; App.datalast11 = new string[total]; App.datalast12 = new string[total];
                App.datalast13 = new string[total]; App.datalast14 = new string[total];
                App.data_back_color = new System.Drawing.Color[total]; App.data_Fore_color = new System.Drawing.Color[total];

                // Only data1 to data5 receive values. The other arrays stay allocated but empty,
                // and amounts are formatted with two decimals.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    App.data1[i] = _filteredRows[i].emp_code;
                    App.data2[i] = _filteredRows[i].emp_name;
                    App.data3[i] = _filteredRows[i].deduction_name;
                    App.data4[i] = _filteredRows[i].calc_display;
                    App.data5[i] = _filteredRows[i].amount.ToString("N2");
                }

                App.ReportName = txtPageTitle.Text;
                // The report globals above are all set before the preview window is created and
                // shown modally.
                var pv = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode); pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                var sb = new StringBuilder();
                // The CSV header is always English, whatever the page language. Only the name and
                // deduction type are wrapped in quotes.
                sb.AppendLine("Code,Employee,Deduction Type,Method,Amount,Active");
                foreach (var r in _filteredRows)
                    sb.AppendLine($"{r.emp_code},\"{r.emp_name}\",\"{r.deduction_name}\",{r.calc_display},{r.amount},{r.is_active}");
                // The file name contains only the date, so exporting again on the same day
                // replaces the earlier file on the desktop.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"DeductionsReport_{DateTime.Now:yyyyMMdd}.csv");
                // Encoding.UTF8 writes a byte-order mark at the start of the file, followed by the
                // Arabic or English text.
                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + path : "✅ Exported: " + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Clearing the search box raises TxtSearch_Changed, which filters the old rows once.
        /// LoadData then reloads from the database and filters again.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; LoadData(); }
        private void BtnHelp_Click(object s, RoutedEventArgs e) { var w = new Windows.DeductionsReportHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog(); }
        /// <summary>
        /// Minimizing only collapses the page. Its data and filters are kept for when it is shown
        /// again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, the page asks that window to close it. Otherwise it
            // removes itself by clearing the content of its ContentControl parent.
            if (Window.GetWindow(this) is desktop dtp) dtp.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }
        private void UpdateStatus(string msg, bool ok)
        {
            // A failure while showing the toast is swallowed, so the status text and indicator
            // below are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator gets one of two fixed fill colors, chosen by the ok flag.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #region Theme & Language
        /// <summary>
        /// Replaces the named brushes in the page's own resource dictionary with values for the
        /// chosen mode. It then refreshes the grid items so rows are rendered again.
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
        /// Parses a hex color string and returns a new SolidColorBrush each time it is called.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Must run before LoadSubsidiaries. That method sets only the subsidiary label and
        /// visibility, relying on this method for the column headers, including the subsidiary
        /// header.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic switches the whole page to right-to-left layout. English restores
                // left-to-right.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير الخصومات"; txtPageSubtitle.Text = "تقرير شامل لخصومات واستقطاعات الموظفين";
                lblFilter.Text = "🔍 بحث:"; lblPeriod.Text = "📅 الفترة:";
                periodAll.Content = "كل الفترات"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblStat0.Text = "إجمالي السجلات"; lblStat1.Text = "نشط"; lblStat2.Text = "إجمالي المبالغ"; lblStat3.Text = "عدد الموظفين";
                lblGridTitle.Text = "تفاصيل الخصومات";
                col0.Header = "كود"; col1.Header = "الموظف"; colSubsidiary.Header = "الشركة"; col2.Header = "نوع الخصم"; col3.Header = "الطريقة"; col4.Header = "المبلغ"; col5.Header = "نشط";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 تقرير شامل لكل خصومات الموظفين — فلتر بالفترة، بحث بالاسم/الكود/النوع";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Deductions Report"; txtPageSubtitle.Text = "Comprehensive employee deductions report";
                lblFilter.Text = "🔍 Search:"; lblPeriod.Text = "📅 Period:";
                periodAll.Content = "All Periods"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblStat0.Text = "Total Records"; lblStat1.Text = "Active"; lblStat2.Text = "Total Amount"; lblStat3.Text = "Employees";
                lblGridTitle.Text = "Deduction Details";
                col0.Header = "Code"; col1.Header = "Employee"; colSubsidiary.Header = "Company"; col2.Header = "Deduction Type"; col3.Header = "Method"; col4.Header = "Amount"; col5.Header = "Active";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Comprehensive employee deductions report — Filter by period, search by name/code/type";
            }
        }
        #endregion
    }
}
