/*
 * Shows a payroll report of employee loans, which can be narrowed to employees paid in a chosen
 * period and searched by name or code. The constructor checks report access, then applies language
 * and theme, fills the period list and loads data. LoadData rebuilds _allRows from the database.
 * ApplyFilter then derives _filteredRows, binds it to the grid and refreshes the stats. Print,
 * export and the summary figures all read _filteredRows, so they reflect the current search. Text
 * depends on _language: 0 selects Arabic labels and a right-to-left layout, any other value
 * selects English.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Windows;
using Work_Hub.Tools;

namespace Work_Hub.Payroll.Payroll4
{
    /// <summary>
    /// Flat display row for one loan, bound to the grid. paid_display and status_display are
    /// formatted text built in LoadData, while status keeps the raw database value used for
    /// counting.
    /// </summary>
    public class LoansReportRow
    {
        public int Id { get; set; }
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public decimal loan_amount { get; set; }
        public decimal installment_amount { get; set; }
        public string paid_display { get; set; } = "";
        public decimal remaining_amount { get; set; }
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
    }

    public partial class LoansReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Every loan returned by the last query; search never changes it, so clearing the search
        /// restores the full set without a new query.
        /// </summary>
        private List<LoansReportRow> _allRows = new();
        /// <summary>
        /// Subset of _allRows matching the search box; the grid, stats, print and export all read
        /// this list.
        /// </summary>
        private List<LoansReportRow> _filteredRows = new();
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Becomes true only after the constructor finishes loading, so period selection events
        /// raised while the combo is being filled do not trigger extra loads.
        /// </summary>
        private bool _loaded = false;

        public LoansReportPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If access is denied the constructor stops here, leaving the page unlocalized and
            // empty, with _loaded still false.
            if (!Services.PermissionGate.RequireReportAccess(this, "payroll", true))
                return;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadPeriods();
            LoadData();
            _loaded = true;
        }

        #region Period

        /// <summary>
        /// Appends one combo item per pay period, newest year and month first, after any items
        /// already declared for the combo. The display name falls back to the Arabic name when the
        /// English one is null. Errors are swallowed, leaving only the existing items.
        /// </summary>
        private void LoadPeriods()
        {
            try
            {
                // The column name comes from a fixed pair chosen by language, never from user
                // input, before it is placed in the SQL text.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nameCol}, aname) AS pname
                    FROM pay_periods    
                    ORDER BY pay_year DESC, pay_month DESC");
                foreach (DataRow row in dt.Rows)
                    cmbPeriod.Items.Add(new ComboBoxItem { Content = row["pname"]?.ToString() ?? "", Tag = row["code"].ToString() });
            }
            catch { }
        }

        /// <summary>
        /// Returns the period code stored in the selected item's Tag, or an empty string when
        /// nothing is selected or the Tag is null. An empty result means LoadData applies no period
        /// condition.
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

        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e)
        {
            if (!_loaded) return;
            LoadData();
        }

        #endregion

        #region Load Data — ربط بجدول loans مباشرة

        /// <summary>
        /// Queries loans joined to employees and rebuilds _allRows, then reapplies the current
        /// search. Null columns are replaced in SQL and checked again in C#, so missing counts
        /// become 1 installment and 0 paid, and missing amounts become 0. Any exception is shown in
        /// the status bar, and the previous rows stay in place.
        /// </summary>
        private void LoadData()
        {
            try
            {
                string nameExpr = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string periodCode = GetSelectedPeriodCode();

                string extraWhere = "";
                // The period does not filter loans directly. It keeps loans whose employee has at
                // least one payslip in that period, and single quotes in the code are doubled
                // before the value is embedded in the query.
                if (!string.IsNullOrEmpty(periodCode))
                    extraWhere = $"AND EXISTS (SELECT 1 FROM payslips ps WHERE ps.emp_id = e.emp_code AND ps.pay_period_id = N'{periodCode.Replace("'", "''")}')";

                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT l.Id, e.emp_code,
                        ISNULL({nameExpr}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(l.loan_amount, 0) AS loan_amount,
                        ISNULL(l.installment_amount, 0) AS installment_amount,
                        ISNULL(l.installments, 1) AS installments,
                        ISNULL(l.paid_installments, 0) AS paid_installments,
                        ISNULL(l.remaining_amount, 0) AS remaining_amount,
                        ISNULL(l.status, 'Pending') AS status
                    FROM loans l
                    INNER JOIN employees e ON l.emp_id = e.emp_code
                    WHERE l.company_id<>101 {extraWhere}
                    ORDER BY {nameExpr}");

                _allRows.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    int installments = row["installments"] != DBNull.Value ? Convert.ToInt32(row["installments"]) : 1;
                    int paidInst = row["paid_installments"] != DBNull.Value ? Convert.ToInt32(row["paid_installments"]) : 0;
                    string status = row["status"]?.ToString() ?? "Pending";

                    _allRows.Add(new LoansReportRow
                    {
                        Id = Convert.ToInt32(row["Id"]),
                        emp_code = row["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = row["emp_name"]?.ToString()?.Trim() ?? "",
                        loan_amount = row["loan_amount"] != DBNull.Value ? Convert.ToDecimal(row["loan_amount"]) : 0,
                        installment_amount = row["installment_amount"] != DBNull.Value ? Convert.ToDecimal(row["installment_amount"]) : 0,
                        paid_display = $"{paidInst}/{installments}",
                        remaining_amount = row["remaining_amount"] != DBNull.Value ? Convert.ToDecimal(row["remaining_amount"]) : 0,
                        status = status,
                        status_display = _language == 0
                            ? (status == "Active" ? "نشط" : status == "Completed" ? "مكتمل" : status == "Pending" ? "قيد الانتظار" : status)
                            : status
                    });
                }

                ApplyFilter();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Filter

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();

        /// <summary>
        /// Matches the trimmed, lower-cased search text as a substring of the employee name or
        /// code. For example, "e01" matches code "E0123". An empty search copies _allRows into a
        /// new list instead of sharing it.
        /// </summary>
        private void ApplyFilter()
        {
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredRows = string.IsNullOrEmpty(search) ? new List<LoansReportRow>(_allRows) :
                _allRows.Where(r => r.emp_name.ToLower().Contains(search) || r.emp_code.ToLower().Contains(search)).ToList();

            dgMain.ItemsSource = _filteredRows;
            UpdateStats();
        }

        #endregion

        #region Stats

        /// <summary>
        /// Counts and sums are taken over the filtered rows, except txtTotalCount, which shows all
        /// loaded rows. Only rows whose raw status is exactly "Active" are counted as active. N0
        /// rounds to whole numbers with group separators, so loan amounts of 1000.50 and 2000.25
        /// total "3,001".
        /// </summary>
        private void UpdateStats()
        {
            txtStat0.Text = _filteredRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat1.Text = _filteredRows.Count(r => r.status == "Active").ToString();
            txtStat2.Text = _filteredRows.Sum(r => r.loan_amount).ToString("N0");
            txtStat3.Text = _filteredRows.Sum(r => r.remaining_amount).ToString("N0");
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} قرض" : $"{_filteredRows.Count} loans";
        }

        #endregion

        #region Button Handlers

        /// <summary>
        /// Fills the application's shared report buffers and opens the print preview as a modal
        /// dialog. Column settings are reset before new values are set, and every data array is
        /// reallocated, so nothing from a previously printed report remains.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // Builds the first subheading from the on-screen stat labels and values, so it
                // matches the cards exactly.
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text}";
                string p = _language == 0 ? "الفترة: " + GetSelectedPeriodName() : "Period: " + GetSelectedPeriodName();
                string search = !string.IsNullOrEmpty(txtSearch.Text) ? (_language == 0 ? " | بحث: " : " | Search: ") + txtSearch.Text : "";
                App.rep_sub_hed2 = p + search;
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // Columns 1 to 6 are cleared here and then set below. Columns 7 to 26 get height
                // -10 and width 0, and the secondary column arrays are reset the same way.
                for (int i = 1; i <= 6; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                App.doc_orin = "1";
                // Six printed columns with relative widths 2, 6, 3, 3, 3 and 3, giving the
                // employee name the widest share. Their headers come from grid columns 0, 1, 2, 4,
                // 5 and 6; column 3 (installment) is not printed.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3;
                App.rep_cols[1] = col0.Header?.ToString() ?? "";
                App.rep_cols[2] = col1.Header?.ToString() ?? "";
                App.rep_cols[3] = col2.Header?.ToString() ?? "";
                App.rep_cols[4] = col4.Header?.ToString() ?? "";
                App.rep_cols[5] = col5.Header?.ToString() ?? "";
                App.rep_cols[6] = col6.Header?.ToString() ?? "";

                // Arrays get one slot more than the row count; the loop below fills only indexes 0
                // to Count-1, leaving the last slot null.
                int rc = _filteredRows.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc];
                App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc];
                App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc];
                App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
                App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc];
                App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc];
                App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc];
                App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
                App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc];
                App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];

                // Amounts are printed with N2, two decimals and group separators, unlike the
                // whole-number totals in the stats.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    App.data1[i] = _filteredRows[i].emp_code;
                    App.data2[i] = _filteredRows[i].emp_name;
                    App.data3[i] = _filteredRows[i].loan_amount.ToString("N2");
                    App.data4[i] = _filteredRows[i].paid_display;
                    App.data5[i] = _filteredRows[i].remaining_amount.ToString("N2");
                    App.data6[i] = _filteredRows[i].status_display;
                }

                App.ReportName = txtPageTitle.Text;
                var pv = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode);
                pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Writes the filtered rows as CSV to the user's desktop, named by today's date. A second
        /// export on the same day replaces the earlier file. Only the employee name is wrapped in
        /// quotes, and amounts use default decimal formatting.
        /// </summary>
        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                var sb = new StringBuilder();
                sb.AppendLine("Code,Employee,Loan Amount,Installment,Paid,Remaining,Status");
                foreach (var r in _filteredRows)
                    sb.AppendLine($"{r.emp_code},\"{r.emp_name}\",{r.loan_amount},{r.installment_amount},{r.paid_display},{r.remaining_amount},{r.status_display}");
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"LoansReport_{DateTime.Now:yyyyMMdd}.csv");
                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + path : "✅ Exported: " + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Clears the search first, so the reload's ApplyFilter shows every row of the fresh data.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; LoadData(); }
        private void BtnHelp_Click(object s, RoutedEventArgs e) { var h = new LoansReportHelpWindow(_language); h.ApplyTheme(_isDarkMode); h.Owner = Window.GetWindow(this); h.ShowDialog(); }
        /// <summary>
        /// Only hides the page. Its loaded rows and selection remain and are shown again if it is
        /// made visible.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// When hosted in the desktop window, that window closes the page. Otherwise the page
        /// detaches itself by clearing its parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop main) main.CloseCurrentPage();
            else if (Parent is ContentControl c) c.Content = null;
        }

        #endregion

        #region Status, Theme, Language

        /// <summary>
        /// Failures of the toast helper are ignored, so the status text and the green or red
        /// indicator are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces named brushes in the page's own Resources dictionary for the chosen mode. It
        /// then sets the main grid and filter card backgrounds directly and refreshes the grid
        /// items so rows are rebuilt with the new brushes. It also records the mode for dialogs
        /// opened later.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#4C1D95"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Parses a hex colour string into a new brush on every call; an invalid string throws from
        /// ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every caption, grid header and hint for the current language and switches layout
        /// direction. Print reads the column headers and stat labels set here, so this must run
        /// before printing.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير القروض"; txtPageSubtitle.Text = "تقرير شامل لقروض الموظفين";
                lblFilter.Text = "🔍 بحث:"; lblPeriod.Text = "📅 الفترة:";
                periodAll.Content = "كل الفترات"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblStat0.Text = "إجمالي القروض"; lblStat1.Text = "نشط"; lblStat2.Text = "إجمالي المبالغ"; lblStat3.Text = "المتبقي";
                lblGridTitle.Text = "تفاصيل القروض";
                col0.Header = "كود"; col1.Header = "الموظف"; col2.Header = "القرض"; col3.Header = "القسط"; col4.Header = "المدفوع"; col5.Header = "المتبقي"; col6.Header = "الحالة";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 تقرير شامل لكل قروض الموظفين — فلتر بالفترة، بحث بالاسم/الكود";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Loans Report"; txtPageSubtitle.Text = "Comprehensive employee loans report";
                lblFilter.Text = "🔍 Search:"; lblPeriod.Text = "📅 Period:";
                periodAll.Content = "All Periods"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblStat0.Text = "Total Loans"; lblStat1.Text = "Active"; lblStat2.Text = "Total Amount"; lblStat3.Text = "Remaining";
                lblGridTitle.Text = "Loan Details";
                col0.Header = "Code"; col1.Header = "Employee"; col2.Header = "Loan"; col3.Header = "Installment"; col4.Header = "Paid"; col5.Header = "Remaining"; col6.Header = "Status";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Comprehensive employee loans report — Filter by period, search by name/code";
            }
        }

        #endregion
    }
}
