/*
 * Builds an income tax report per employee for one pay period. LoadPeriods fills the period combo
 * with periods in Processed, Approved or Closed status, newest first. A period change or a refresh
 * runs LoadData, which reads one payslip per employee, works out gross pay and tax from the active
 * tax brackets (or built-in fallback brackets), and stores the results in _allRows. That list is
 * the state shared by the grid, the summary figures, the printout and the CSV export, and the
 * print and export handlers stop at once when it is empty. The constructor loads nothing when the
 * report-access check returns false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Payroll.Payroll4
{
    /// <summary>
    /// One computed report line. Id holds the payslip Id, not the employee's. The grid, the summary
    /// figures, the print arrays and the CSV all read these values.
    /// </summary>
    public class TaxReportRow
    {
        public int Id { get; set; }
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public decimal gross_salary { get; set; }
        public decimal taxable_amount { get; set; }
        public decimal tax_amount { get; set; }
        public string tax_rate_display { get; set; } = "";
    }

    public partial class TaxReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic texts and Arabic name columns; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Holds the result of the last successful LoadData. It is cleared and refilled on each
        /// load and is read by UpdateStats, printing and export.
        /// </summary>
        private List<TaxReportRow> _allRows = new();

        public TaxReportPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When the gate returns false, the constructor ends here, so language, theme and
            // periods are never applied and the page keeps its XAML defaults.
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "payroll", true)) return;
            // _language is already set from App before this line, so LoadPeriods picks the
            // matching name column.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadPeriods();
        }

        private void LoadPeriods()
        {
            try
            {
                // The column name comes from a fixed pair of literals, so only those two names are
                // ever placed into the SQL. ISNULL falls back to the Arabic name when the chosen
                // one is null.
                string rnCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({rnCol}, aname) AS pname
                    FROM pay_periods
                    WHERE period_status IN (N'Processed',N'Approved',N'Closed')
                    ORDER BY pay_year DESC, pay_month DESC");
                // Tag keeps the period code as text, and LoadData parses it back into an int.
                foreach (DataRow r in dt.Rows)
                    cmbPeriod.Items.Add(new ComboBoxItem { Content = r["pname"]?.ToString() ?? "", Tag = r["code"].ToString() });
                // Selecting index 0 picks the most recent period, because of the ORDER BY, and
                // raises SelectionChanged.
                if (cmbPeriod.Items.Count > 0) cmbPeriod.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Every selection change queries the database again and rebuilds all rows.
        /// </summary>
        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e) => LoadData();

        // ================================================================
        // LOAD DATA — من payslips مباشرة
        // ================================================================
        private void LoadData()
        {
            try
            {
                // periodId stays 0 when nothing is selected or the Tag is not an integer. The
                // early return then leaves the current grid and _allRows unchanged.
                int periodId = 0;
                if (cmbPeriod.SelectedItem is ComboBoxItem cmbi) int.TryParse(cmbi.Tag?.ToString(), out periodId);
                if (periodId == 0) return;

                // Falls back to the Arabic full name when the chosen column is null. In the query
                // below, the ROW_NUMBER subquery keeps one non-deleted payslip per employee,
                // period and subsidiary, taking the highest payslip_code and then the highest Id.
                // An employee with payslips under two subsidiaries therefore still gets two rows.
                // periodId is an int, so only digits enter the SQL text.
                string nameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";

                // جلب كشوف الرواتب مع بياناتها
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ps.Id, e.emp_code,
                        ISNULL({nameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(ps.basic_salary, 0) AS basic_salary,
                        ISNULL(ps.total_allowances, 0) AS total_allowances,
                        ISNULL(ps.total_earnings, 0) AS total_earnings,
                        ISNULL(ps.overtime_amount, 0) AS overtime_amount,
                        ISNULL(ps.bonus_amount, 0) AS bonus_amount
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, p.pay_period_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                          FROM payslips p WHERE ISNULL(p.is_deleted, 0) = 0) ps   -- #71: كشف واحد لكل موظف وفترة (الأحدث)
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    WHERE ps.rn = 1 AND ps.pay_period_id={periodId}
                    ORDER BY e.emp_code");

                // ===== نأخذ شرائح الضريبة من الجدول الحقيقي =====
                var taxSlabs = new List<(decimal from, decimal to, decimal rate, decimal @fixed)>();
                // If reading tax_tables fails, the load stops with the message in the status bar.
                // The grid and _allRows still hold the previous period's rows, because they are
                // only cleared further down.
                try
                {
                    var taxDt = DatabaseHelper.ExecuteQuery(@"
                        SELECT ISNULL(from_amount,0) AS from_amount, ISNULL(to_amount,0) AS to_amount,
                            ISNULL(tax_rate,0) AS tax_rate, ISNULL(fixed_amount,0) AS fixed_amount
                        FROM tax_tables
                        WHERE is_active=1
                        ORDER BY from_amount");
                    // Rows arrive sorted by from_amount, so the first bracket the loop below
                    // matches is the lowest one. A null to_amount becomes 0, which the match test
                    // reads as "no upper limit".
                    foreach (DataRow tr in taxDt.Rows)
                        taxSlabs.Add((Convert.ToDecimal(tr["from_amount"]), Convert.ToDecimal(tr["to_amount"]),
                            Convert.ToDecimal(tr["tax_rate"]), Convert.ToDecimal(tr["fixed_amount"])));
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); return; }

                // لو مفيش شرائح، نستخدم الافتراضية
                if (taxSlabs.Count == 0)
                {
                    // These fallback brackets apply only when no active row exists. The last one
                    // uses decimal.MaxValue as an upper bound, so it covers any gross of 10000 or
                    // more.
                    taxSlabs.Add((0, 5000, 5, 0));
                    taxSlabs.Add((5000, 10000, 10, 0));
                    taxSlabs.Add((10000, decimal.MaxValue, 15, 0));
                }

                // Detaching ItemsSource before clearing keeps the grid from showing a half-built
                // list while rows are added.
                dgMain.ItemsSource = null; _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    decimal basic = r["basic_salary"] != DBNull.Value ? Convert.ToDecimal(r["basic_salary"]) : 0;
                    decimal allow = r["total_allowances"] != DBNull.Value ? Convert.ToDecimal(r["total_allowances"]) : 0;
                    decimal bonus = r["bonus_amount"] != DBNull.Value ? Convert.ToDecimal(r["bonus_amount"]) : 0;
                    decimal ot = r["overtime_amount"] != DBNull.Value ? Convert.ToDecimal(r["overtime_amount"]) : 0;
                    decimal totalEarn = r["total_earnings"] != DBNull.Value ? Convert.ToDecimal(r["total_earnings"]) : 0;
                    // Stored total_earnings wins when it is positive; otherwise the parts are
                    // summed. Example: total_earnings 0, basic 4000, allowances 500, bonus 200,
                    // overtime 300 gives gross 5000.
                    decimal gross = totalEarn > 0 ? totalEarn : basic + allow + bonus + ot;

                    // ===== حساب الضريبة حسب الشرائح الحقيقية =====
                    decimal tax = 0;
                    decimal appliedRate = 0;
                    bool matched = false;
                    foreach (var slab in taxSlabs)
                    {
                        // Both bounds are inclusive and to_amount 0 means open-ended. Tax is the
                        // bracket's fixed amount plus the rate applied only to the part above
                        // from_amount. With the fallback brackets, gross 7500 matches 5000–10000,
                        // giving 0 + 2500 × 10/100 = 250 at 10%. Gross exactly 5000 matches the
                        // first bracket, because it is checked first: 5000 × 5/100 = 250 at 5%.
                        if (gross >= slab.from && (gross <= slab.to || slab.to == 0))
                        {
                            appliedRate = slab.rate;
                            matched = true;
                            tax = slab.@fixed + ((gross - slab.from) * (slab.rate / 100));
                            break;
                        }
                    }
                    // لو مالقاش شريحة — نستخدم آخر شريحة
                    if (!matched && gross > 0 && taxSlabs.Any())
                    {
                        var lastSlab = taxSlabs.Last();
                        appliedRate = lastSlab.rate;
                        tax = lastSlab.@fixed + ((gross - lastSlab.from) * (lastSlab.rate / 100));
                    }
                    // Math.Round on a decimal uses banker's rounding by default. Any negative
                    // result is reported as 0 tax.
                    tax = Math.Max(0, Math.Round(tax, 2));
                    // الخاضع للضريبة دائماً = الإجمالي (لم تعد تُطرح الحصة العامة).
                    decimal taxable = gross;

                    // Taxable always equals gross here, so the Taxable and Gross columns show the
                    // same figure.
                    _allRows.Add(new TaxReportRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        emp_code = r["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = r["emp_name"]?.ToString()?.Trim() ?? "",
                        gross_salary = gross,
                        taxable_amount = taxable,
                        tax_amount = tax,
                        tax_rate_display = $"{appliedRate:F0}%"
                    });
                }

                // ToList hands the grid a separate list, so the next load's Clear on _allRows does
                // not change what the grid is bound to.
                dgMain.ItemsSource = _allRows.ToList();
                UpdateStats();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// Shows the row count twice, the sums of taxable and tax, and the average tax, all with N0
        /// (no decimals). The Any guard is needed because Average throws InvalidOperationException
        /// on an empty sequence; with no rows the average shows 0.
        /// </summary>
        private void UpdateStats()
        {
            txtStat0.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat1.Text = _allRows.Sum(r => r.taxable_amount).ToString("N0");
            txtStat2.Text = _allRows.Sum(r => r.tax_amount).ToString("N0");
            txtStat3.Text = (_allRows.Any() ? _allRows.Average(r => r.tax_amount) : 0m).ToString("N0");
            txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} موظف" : $"{_allRows.Count} employees";
        }
        
        // ================================================================
        // PRINT — نفس نمط MonthlyLoansReportPage
        // ================================================================
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows, nothing is printed and an error status is shown instead.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // ===== عناوين التقرير =====
                App.rep_hed1 = txtPageTitle.Text;
                // The sub-header copies the summary labels and values as they are on screen now,
                // that is, as the last UpdateStats left them.
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text}";
                string period = cmbPeriod.SelectedItem is ComboBoxItem c ? c.Content?.ToString() ?? "" : "";
                App.rep_sub_hed2 = _language == 0 ? $"الفترة: {period}" : $"Period: {period}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // ===== أعمدة بث البيانات إلى الطباعة =====
                for (int i = 1; i <= 5; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 5; i++) App.rep_cols_h[i] = 0;
                for (int i = 6; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                // ===== اتجاه التقرير =====
                App.doc_orin = "1"; // landscape

                // ===== أعمدة التقرير =====
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 4; App.rep_cols_w[5] = 3;
                // Printed column titles come from the grid headers, so they follow the language
                // ApplyLanguage set.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colTaxable.Header?.ToString() ?? "";
                App.rep_cols[4] = colTax.Header?.ToString() ?? "";
                App.rep_cols[5] = colRate.Header?.ToString() ?? "";

                // Every data, signature and "last" array is newly allocated with Count + 1
                // entries. Only data1–data5 are filled below, at indices 0 to Count-1, and the
                // other arrays keep null entries.
                int max = _allRows.Count + 1;
                App.data1 = new string[max]; App.data2 = new string[max]; App.data3 = new string[max]; App.data4 = new string[max]; App.data5 = new string[max];
                App.data6 = new string[max]; App.data7 = new string[max]; App.data8 = new string[max]; App.data9 = new string[max]; App.data10 = new string[max];
                App.data11 = new string[max]; App.data12 = new string[max]; App.data13 = new string[max]; App.data14 = new string[max]; App.data15 = new string[max];
                App.data16 = new string[max]; App.data17 = new string[max]; App.data18 = new string[max]; App.data19 = new string[max]; App.data20 = new string[max];
                App.data21 = new string[max]; App.data22 = new string[max]; App.data23 = new string[max]; App.data24 = new string[max]; App.data25 = new string[max]; App.data26 = new string[max];
                App.datasignature1 = new string[max]; App.datasignature2 = new string[max]; App.datasignature3 = new string[max]; App.datasignature4 = new string[max]; App.datasignature5 = new string[max];
                App.datasignature6 = new string[max]; App.datasignature7 = new string[max]; App.datasignature8 = new string[max]; App.datasignature9 = new string[max]; App.datasignature10 = new string[max];
                App.datasignature11 = new string[max]; App.datasignature12 = new string[max]; App.datasignature13 = new string[max]; App.datasignature14 = new string[max];
                App.datalast1 = new string[max]; App.datalast2 = new string[max]; App.datalast3 = new string[max]; App.datalast4 = new string[max]; App.datalast5 = new string[max];
                App.datalast6 = new string[max]; App.datalast7 = new string[max]; App.datalast8 = new string[max]; App.datalast9 = new string[max]; App.datalast10 = new string[max];
                App.datalast11 = new string[max]; App.datalast12 = new string[max]; App.datalast13 = new string[max]; App.datalast14 = new string[max];
                App.data_back_color = new System.Drawing.Color[max]; App.data_Fore_color = new System.Drawing.Color[max];

                // data1–data5 map to code, name, taxable, tax and rate in that order. The printout
                // has no gross column, unlike the CSV.
                for (int i = 0; i < _allRows.Count; i++)
                {
                    App.data1[i] = _allRows[i].emp_code;
                    App.data2[i] = _allRows[i].emp_name;
                    App.data3[i] = _allRows[i].taxable_amount.ToString("N2");
                    App.data4[i] = _allRows[i].tax_amount.ToString("N2");
                    App.data5[i] = _allRows[i].tax_rate_display;
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview window is closed.
                var win = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Writes the same rows as CSV, including the gross column. The name is quoted and the
        /// other fields are not. Amounts use the current culture's default decimal format.
        /// </summary>
        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("Code,Employee,Gross,Taxable,Tax,Rate");
                foreach (var r in _allRows) sb.AppendLine($"{r.emp_code},\"{r.emp_name}\",{r.gross_salary},{r.taxable_amount},{r.tax_amount},{r.tax_rate_display}");
                // The file name carries only the date, and WriteAllText replaces an existing file,
                // so a second export on the same day overwrites the first on the Desktop.
                string file = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"TaxReport_{DateTime.Now:yyyyMMdd}.csv");
                // Encoding.UTF8 makes WriteAllText write a byte order mark before the text.
                System.IO.File.WriteAllText(file, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? $"✅ تم التصدير: {file}" : $"✅ Exported: {file}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Refresh reruns the full load for the currently selected period.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the page's language and theme, and its owner is the window
            // hosting this page.
            var help = new Work_Hub.Windows.TaxReportHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = System.Windows.Window.GetWindow(this);
            help.ShowDialog();
        }
        /// <summary>
        /// Minimize only collapses the control. _allRows and the selected period are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When the hosting window is a desktop, it closes the page; otherwise the page
            // detaches itself by clearing its ContentControl parent.
            if (System.Windows.Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }
        private void UpdateStatus(string msg, bool ok)
        {
            // Any exception from the toast is swallowed, so the status text and the indicator
            // still update. Green means ok and red means failure.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the brush resources the XAML looks up, then refreshes the grid so existing rows
        /// redraw with the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569"); }
            else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#78350F"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1"); }
            // The filter card is set directly, so it follows the theme alongside the resource
            // brushes.
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgMain.Items.Refresh();
        }
        /// <summary>
        /// Parses a hex color string and returns a new brush on every call.
        /// </summary>
        private SolidColorBrush TB(string h) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(h));

        private void ApplyLanguage()
        {
            // Language 0 switches the layout to right-to-left and sets Arabic texts, any other
            // value English. These headers also become the print column titles, which is why the
            // constructor runs this before any data loads. The subtitle and hint texts are fixed
            // strings and are not built from the brackets LoadData reads.
            if (_language == 0) { FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "تقرير الضرائب"; txtPageSubtitle.Text = "تقرير ضرائب الدخل — شرائح: 5% / 10% / 15%"; lblPeriod.Text = "📅 الفترة:"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير"; lblStat0.Text = "عدد الموظفين"; lblStat1.Text = "الخاضع للضريبة"; lblStat2.Text = "إجمالي الضرائب"; lblStat3.Text = "متوسط الضريبة"; lblGridTitle.Text = "تفاصيل الضرائب"; colCode.Header = "كود"; colName.Header = "الموظف"; colGross.Header = "الإجمالي"; colTaxable.Header = "الخاضع للضريبة"; colTax.Header = "الضريبة"; colRate.Header = "النسبة"; txtStatus.Text = "جاهز"; txtHint.Text = "💡 الشرائح: 0-5000 = 5% | 5001-10000 = 10% | 10001+ = 15% | إعفاء أول 1000"; }
            else { FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Tax Report"; txtPageSubtitle.Text = "Income tax report — Brackets: 5% / 10% / 15%"; lblPeriod.Text = "📅 Period:"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export"; lblStat0.Text = "Employees"; lblStat1.Text = "Taxable Amount"; lblStat2.Text = "Total Tax"; lblStat3.Text = "Average Tax"; lblGridTitle.Text = "Tax Details"; colCode.Header = "Code"; colName.Header = "Employee"; colGross.Header = "Gross"; colTaxable.Header = "Taxable"; colTax.Header = "Tax"; colRate.Header = "Rate"; txtStatus.Text = "Ready"; txtHint.Text = "💡 Brackets: 0-5000 = 5% | 5001-10000 = 10% | 10001+ = 15% | First 1000 exempt"; }
        }
    }
}
