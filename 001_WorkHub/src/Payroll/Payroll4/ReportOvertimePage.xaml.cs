/*
 * Shows an overtime report for a date range, with optional department and status filters, and can
 * print or export what is shown. The constructor checks report permission, sets the language and
 * theme, defaults the range to the current month, fills the period and department lists, then
 * loads rows. LoadData queries the rows into _allRows, and ApplyFilters narrows them into
 * _filteredRows, which feeds the grid, the totals, printing and CSV export. The _loaded flag stays
 * false until the constructor finishes, so selection events raised while the lists fill do
 * nothing. Printing works by filling App's static report fields before opening PrintPreviewWindow.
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
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll4
{
    public partial class ReportOvertimePage : System.Windows.Controls.UserControl, IThemeable
    {
        /// <summary>
        /// Set once from App.Language; 0 selects the Arabic texts and right-to-left layout, and any
        /// other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Remembers the last theme applied so the print preview and help window open in the same
        /// mode.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Guards the selection handlers; it is set only as the constructor's last step, so it also
        /// stays false when the permission check fails.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Every row from the last query for the date range, before department and status filters.
        /// </summary>
        private List<OvertimeReportRow> _allRows = new();
        /// <summary>
        /// The subset of _allRows that the grid, totals, print and export all use; ApplyFilters
        /// replaces it with a new list each time.
        /// </summary>
        private List<OvertimeReportRow> _filteredRows = new();

        // ══════════════════════════════════════════════════════════
        //  Constructor
        // ══════════════════════════════════════════════════════════
        public ReportOvertimePage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If access is denied, the constructor stops here, so no texts, theme, lists or data
            // are loaded and _loaded stays false.
            if (!PermissionGate.RequireReportAccess(this, "payroll", true)) return;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // Defaults the range to the whole current month: day 1 through the last day, which
            // DaysInMonth gives as 28 to 31.
            dpFrom.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            dpTo.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

            // Both lists are filled before _loaded is set, so adding items cannot trigger
            // filtering or reloading part way through.
            LoadDepartments();
            LoadPeriods();
            LoadData();
            _loaded = true;
        }

        private void LoadPeriods()
        {
            try
            {
                // Picks the name column for the current language; ISNULL in the query falls back
                // to aname when the chosen column is null.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nameCol}, aname) AS pname, pay_year, pay_month
                    FROM pay_periods 
                    ORDER BY pay_year DESC, pay_month DESC");
                // Newest periods come first because of the ORDER BY; each item is added after any
                // items already in the combo.
                foreach (DataRow dr in dt.Rows)
                {
                    // The Tag holds year and month joined by a dash with the month padded to two
                    // digits, for example month 3 becomes "03"; CmbPeriod_Changed parses this
                    // format back.
                    cmbPeriod.Items.Add(new System.Windows.Controls.ComboBoxItem
                    {
                        Content = dr["pname"]?.ToString() ?? "",
                        Tag = $"{dr["pay_year"]}-{Convert.ToInt32(dr["pay_month"]):D2}"
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the visible text of the selected period, or an empty string when nothing is
        /// selected; used only for the print subtitle.
        /// </summary>
        private string GetSelectedPeriodName()
        {
            var item = cmbPeriod.SelectedItem as System.Windows.Controls.ComboBoxItem;
            return item?.Content?.ToString() ?? "";
        }

        /// <summary>
        /// Choosing a period overwrites both date pickers with that period's first and last day and
        /// reloads at once, with no need to press Search.
        /// </summary>
        private void CmbPeriod_Changed(object s, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!_loaded) return;
            var item = cmbPeriod.SelectedItem as System.Windows.Controls.ComboBoxItem;
            if (item != null)
            {
                string tag = item.Tag?.ToString() ?? "";
                if (!string.IsNullOrEmpty(tag))
                {
                    var parts = tag.Split('-');
                    // Continues only when the Tag splits into exactly two integers; items without
                    // a usable Tag are ignored.
                    if (parts.Length == 2 && int.TryParse(parts[0], out int fy) && int.TryParse(parts[1], out int fm))
                    {
                        dpFrom.SelectedDate = new DateTime(fy, fm, 1);
                        // DaysInMonth takes leap years into account, so month 2 ends on day 29 in
                        // a leap year and on day 28 otherwise.
                        dpTo.SelectedDate = new DateTime(fy, fm, DateTime.DaysInMonth(fy, fm));
                        LoadData();
                    }
                }
            }
        }
        private void LoadDepartments()
        {
            try
            {
                // Only active departments are listed, sorted by the name column for the current
                // language.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nameCol}, aname) AS dname
                    FROM departments WHERE is_active=1
                    ORDER BY {nameCol}");

                // The Tag keeps the department code as text; ApplyFilters parses it back to an int
                // to compare with each row's dept_id.
                foreach (DataRow dr in dt.Rows)
                    cmbDepartment.Items.Add(new System.Windows.Controls.ComboBoxItem
                    {
                        Content = dr["dname"]?.ToString() ?? "",
                        Tag = dr["code"].ToString()
                    });
            }
            catch { }
        }

        /// <summary>
        /// Department and status changes only refilter the rows already in memory; they do not
        /// query again.
        /// </summary>
        private void CmbFilter_Changed(object s, System.Windows.Controls.SelectionChangedEventArgs e) { if (_loaded) ApplyFilters(); }
        /// <summary>
        /// Search reloads using the dates currently in the pickers.
        /// </summary>
        private void BtnSearch_Click(object s, RoutedEventArgs e) => LoadData();

        // ══════════════════════════════════════════════════════════
        //  Load Data
        // ══════════════════════════════════════════════════════════
        private void LoadData()
        {
            try
            {
                // A cleared picker falls back to the first day of the current month for the start
                // and to today for the end; both are formatted as yyyy-MM-dd.
                string fromDate = dpFrom.SelectedDate?.ToString("yyyy-MM-dd") ?? DateTime.Now.ToString("yyyy-MM-01");
                string toDate = dpTo.SelectedDate?.ToString("yyyy-MM-dd") ?? DateTime.Now.ToString("yyyy-MM-dd");
                string empNameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string deptNameCol = _language == 0 ? "d.aname" : "d.ename";

                // ✅ emp_id في overtime_entries = emp_code
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ot.Id, e.emp_code,
                        ISNULL({empNameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(e.dept_id, 0) AS dept_id,
                        ISNULL({deptNameCol}, '') AS dept_name,
                        ot.ot_date, ISNULL(ot.total_hours, 0) AS total_hours,
                        ISNULL(ot.multiplier, 1) AS multiplier,
                        ISNULL(ot.hourly_rate, 0) AS hourly_rate,
                        ISNULL(ot.ot_amount, 0) AS ot_amount,
                        ISNULL(ot.ot_type, '') AS ot_type,
                        ISNULL(ot.status, 'Pending') AS status,
                        ISNULL(ot.applied_to_payroll, 0) AS applied_to_payroll,
                        ISNULL(ot.reason, '') AS reason
                    FROM overtime_entries ot
                    INNER JOIN employees e ON ot.emp_id = e.emp_code
                    LEFT JOIN departments d ON e.dept_id = d.code
                    WHERE ot.ot_date BETWEEN '{fromDate}' AND '{toDate}'
                    ORDER BY ot.ot_date DESC, e.emp_code");

                // Clears the previous result first, so a failed query leaves _allRows empty or
                // partly filled and the grid shows only what was read.
                _allRows.Clear();

                foreach (DataRow dr in dt.Rows)
                {
                    string statusRaw = dr["status"]?.ToString() ?? "Pending";
                    // A null date becomes DateTime.MinValue, which the display column below shows
                    // as an empty string.
                    DateTime otDate = dr["ot_date"] != DBNull.Value ? Convert.ToDateTime(dr["ot_date"]) : DateTime.MinValue;
                    bool applied = dr["applied_to_payroll"] != DBNull.Value && Convert.ToBoolean(dr["applied_to_payroll"]);

                    _allRows.Add(new OvertimeReportRow
                    {
                        Id = Convert.ToInt32(dr["Id"]),
                        emp_code = dr["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = dr["emp_name"]?.ToString()?.Trim() ?? "",
                        dept_id = dr["dept_id"] != DBNull.Value ? Convert.ToInt32(dr["dept_id"]) : 0,
                        dept_name = dr["dept_name"]?.ToString()?.Trim() ?? "",
                        ot_date = otDate,
                        ot_date_display = otDate != DateTime.MinValue ? otDate.ToString("yyyy-MM-dd") : "",
                        total_hours = dr["total_hours"] != DBNull.Value ? Convert.ToDecimal(dr["total_hours"]) : 0,
                        multiplier = dr["multiplier"] != DBNull.Value ? Convert.ToDecimal(dr["multiplier"]) : 1,
                        hourly_rate = dr["hourly_rate"] != DBNull.Value ? Convert.ToDecimal(dr["hourly_rate"]) : 0,
                        ot_amount = dr["ot_amount"] != DBNull.Value ? Convert.ToDecimal(dr["ot_amount"]) : 0,
                        ot_type = dr["ot_type"]?.ToString()?.Trim() ?? "",
                        status = statusRaw,
                        status_display = _language == 0
                        ? (statusRaw == "Approved" ? "✅ معتمد" : statusRaw == "Rejected" ? "❌ مرفوض" : statusRaw == "Pending" ? "⏳ معلق" : statusRaw)
                        : statusRaw,
                        applied_to_payroll = applied,
                        applied_icon = applied ? "✅" : "⬜",
                        reason = dr["reason"]?.ToString()?.Trim() ?? ""
                    });
                }

                // Refilters right away, so the current department and status choices still apply
                // to the reloaded rows.
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// A department id of 0 or an empty status means that filter is off. If the selected item's
        /// Tag is missing or not a number, TryParse leaves deptId at 0 and all departments are
        /// shown.
        /// </summary>
        private void ApplyFilters()
        {
            int deptId = 0;
            if (cmbDepartment.SelectedItem is System.Windows.Controls.ComboBoxItem di) int.TryParse(di.Tag?.ToString(), out deptId);
            string statusFilter = "";
            if (cmbStatus.SelectedItem is System.Windows.Controls.ComboBoxItem si) statusFilter = si.Tag?.ToString() ?? "";

            _filteredRows = _allRows
                .Where(r => (deptId == 0 || r.dept_id == deptId)
                         && (string.IsNullOrEmpty(statusFilter) || r.status == statusFilter))
                .ToList();

            // A new list is assigned each time, so the grid rebinds to exactly the filtered rows.
            dgMain.ItemsSource = _filteredRows;
            UpdateStats();
        }

        /// <summary>
        /// Totals are computed over the filtered rows, except txtTotalCount, which shows how many
        /// rows were loaded before filtering.
        /// </summary>
        private void UpdateStats()
        {
            txtStat0.Text = _filteredRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            // Hours are formatted with one decimal, for example 2.5 plus 1.24 gives "3.7"; amounts
            // are rounded to whole numbers.
            txtStat1.Text = _filteredRows.Sum(r => r.total_hours).ToString("N1");
            txtStat2.Text = _filteredRows.Sum(r => r.ot_amount).ToString("N0");
            // Counts distinct employee codes, so three rows for one employee add 1 to this total.
            txtStat3.Text = _filteredRows.Select(r => r.emp_code).Distinct().Count().ToString();
            txtStat4.Text = _filteredRows.Count(r => r.status == "Approved").ToString();
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} سجل" : $"{_filteredRows.Count} records";
        }

        // ══════════════════════════════════════════════════════════
        //  Print
        // ══════════════════════════════════════════════════════════
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing needs at least one filtered row; otherwise it reports that there is no
                // data and returns.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The summary line reuses the current stat labels and values, so it matches what
                // the page shows at that moment.
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text}";
                string periodName = GetSelectedPeriodName();
                string monthRange = $"{dpFrom.SelectedDate:yyyy-MM-dd} → {dpTo.SelectedDate:yyyy-MM-dd}";
                string deptName = (cmbDepartment.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content?.ToString() ?? "";
                string periodPart = !string.IsNullOrEmpty(periodName) ? (_language == 0 ? "الفترة: " : "Period: ") + periodName + " | " : "";
                // The department is left out when the "all" item is selected, by comparing against
                // the two labels ApplyLanguage gives that item.
                string deptPart = !string.IsNullOrEmpty(deptName) && deptName != "كل الأقسام" && deptName != "All Depts"
                    ? (_language == 0 ? " | القسم: " : " | Dept: ") + deptName : "";
                App.rep_sub_hed2 = periodPart + (_language == 0 ? "المدة: " : "Range: ") + monthRange + deptPart;
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // Resets App's shared column arrays before setting this report's eight columns, so
                // values from an earlier report in the same session do not carry over.
                for (int i = 1; i <= 8; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 8; i++) App.rep_cols_h[i] = 0;
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                // The eight column widths below line up by index with the eight titles and with
                // data1 to data8.
                App.doc_orin = "1";
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6;
                App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2;

                // Titles come from the grid column headers, so they follow the language set by
                // ApplyLanguage. The type and applied columns are not printed.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDept.Header?.ToString() ?? "";
                App.rep_cols[4] = colDate.Header?.ToString() ?? "";
                App.rep_cols[5] = colHours.Header?.ToString() ?? "";
                App.rep_cols[6] = colMultiplier.Header?.ToString() ?? "";
                App.rep_cols[7] = colAmount.Header?.ToString() ?? "";
                App.rep_cols[8] = colStatus.Header?.ToString() ?? "";

                // Each data array has one slot more than the number of filtered rows; only the
                // first Count slots are filled, and the rest are left null.
                int rows = _filteredRows.Count + 1;
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows];
                App.data4 = new string[rows]; App.data5 = new string[rows]; App.data6 = new string[rows];
                App.data7 = new string[rows]; App.data8 = new string[rows]; App.data9 = new string[rows];
                App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows];
                App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows];
                App.data19 = new string[rows]; App.data20 = new string[rows]; App.data21 = new string[rows];
                App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows]; App.datasignature3 = new string[rows];
                App.datasignature4 = new string[rows]; App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows]; App.datasignature9 = new string[rows];
                App.datasignature10 = new string[rows]; App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows];
                App.datalast4 = new string[rows]; App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows]; App.datalast9 = new string[rows];
                App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows]; App.data_Fore_color = new System.Drawing.Color[rows];

                // Copies one filtered row per index into data1 to data8, in the same column order
                // as rep_cols 1 to 8; numbers are formatted with the current culture.
                for (int irow = 0; irow < _filteredRows.Count; irow++)
                {
                    var row = _filteredRows[irow];
                    App.data1[irow] = row.emp_code; App.data2[irow] = row.emp_name; App.data3[irow] = row.dept_name;
                    App.data4[irow] = row.ot_date_display; App.data5[irow] = row.total_hours.ToString("N1");
                    App.data6[irow] = row.multiplier.ToString("N2"); App.data7[irow] = row.ot_amount.ToString("N2");
                    App.data8[irow] = row.status_display;
                }

                // All App fields are set before the preview window is created and shown as a modal
                // dialog.
                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Exports the filtered rows only, as a UTF-8 CSV with an English header row.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                var sb = new StringBuilder();
                sb.AppendLine("Code,Employee,Department,Date,Hours,Multiplier,HourlyRate,Amount,Type,Status,Applied,Reason");
                foreach (var row in _filteredRows)
                    sb.AppendLine($"{row.emp_code},\"{row.emp_name}\",\"{row.dept_name}\",{row.ot_date_display},{row.total_hours},{row.multiplier},{row.hourly_rate},{row.ot_amount},{row.ot_type},{row.status},{row.applied_to_payroll},\"{row.reason}\"");

                // The file name contains only the day, so a second export on the same day
                // overwrites the first, because WriteAllText replaces an existing file.
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"OvertimeReport_{DateTime.Now:yyyyMMdd}.csv");
                System.IO.File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + path : "✅ Exported: " + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // Opens the help window modally over the page's own window in the same language and
            // theme.
            var win = new OvertimeReportHelpWindows(_language);
            win.ApplyTheme(_isDarkMode);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        // ══════════════════════════════════════════════════════════
        //  Title Bar
        // ══════════════════════════════════════════════════════════
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        /// <summary>
        /// When hosted in the desktop window, that window closes the page; otherwise the page
        /// removes itself by clearing its parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (this.Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        // ══════════════════════════════════════════════════════════
        //  Toast
        // ══════════════════════════════════════════════════════════
        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the inline status text and indicator still update.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator uses one fixed colour for success and another for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ══════════════════════════════════════════════════════════
        //  Theme
        // ══════════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Besides the direct backgrounds, this replaces the page's named brush resources,
            // which the XAML can pick up through those keys.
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
                Resources["GridHeaderBrush"] = TB("#0C4A6E");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }

            // The filter card is set directly rather than through a resource key, so it is updated
            // here for both themes.
            cardFilter.Background = isDarkMode ? TB("#1E293B") : (Brush)Brushes.White;
            // Regenerates the grid rows so they are drawn again with the new brushes.
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex string; ConvertFromString throws if the string is not a
        /// valid colour.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ══════════════════════════════════════════════════════════
        //  Language
        // ══════════════════════════════════════════════════════════
        private void ApplyLanguage()
        {
            // Runs once in the constructor before data loads. The column headers set here are
            // later copied into the print titles, and deptAll's text is what BtnPrint_Click checks
            // for.
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير الوقت الإضافي";
                txtPageSubtitle.Text = "تقرير تفصيلي بساعات العمل الإضافي والمبالغ";
                lblFrom.Text = "📅 من:"; lblTo.Text = "إلى:";
                lblPeriod.Text = "📆 الفترة:";
                periodAll.Content = "— اختر —";
                lblDept.Text = "🏢 القسم:"; lblStatus.Text = "📋 الحالة:";
                deptAll.Content = "كل الأقسام";
                statusAll.Content = "الكل"; statusPending.Content = "معلق";
                statusApproved.Content = "معتمد"; statusRejected.Content = "مرفوض";
                txtSearchBtn.Text = "بحث"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblStat0.Text = "عدد السجلات"; lblStat1.Text = "إجمالي الساعات";
                lblStat2.Text = "إجمالي المبالغ"; lblStat3.Text = "عدد الموظفين"; lblStat4.Text = "معتمد";
                lblGridTitle.Text = "سجلات الوقت الإضافي";
                colCode.Header = "كود"; colName.Header = "الموظف"; colDept.Header = "القسم";
                colDate.Header = "التاريخ"; colHours.Header = "الساعات"; colMultiplier.Header = "المضاعف";
                colAmount.Header = "المبلغ"; colType.Header = "النوع"; colStatus.Header = "الحالة"; colApplied.Header = "مطبق";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 تقرير الوقت الإضافي — فلتر بالتاريخ والقسم والحالة | المطبق = تم احتسابه في المسير";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Overtime Report";
                txtPageSubtitle.Text = "Detailed overtime hours and amounts report";
                lblFrom.Text = "📅 From:"; lblTo.Text = "To:";
                lblPeriod.Text = "📆 Period:";
                periodAll.Content = "— Select —";
                lblDept.Text = "🏢 Dept:"; lblStatus.Text = "📋 Status:";
                deptAll.Content = "All Depts";
                statusAll.Content = "All"; statusPending.Content = "Pending";
                statusApproved.Content = "Approved"; statusRejected.Content = "Rejected";
                txtSearchBtn.Text = "Search"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblStat0.Text = "Records"; lblStat1.Text = "Total Hours";
                lblStat2.Text = "Total Amount"; lblStat3.Text = "Employees"; lblStat4.Text = "Approved";
                lblGridTitle.Text = "Overtime Records";
                colCode.Header = "Code"; colName.Header = "Employee"; colDept.Header = "Dept";
                colDate.Header = "Date"; colHours.Header = "Hours"; colMultiplier.Header = "Mult";
                colAmount.Header = "Amount"; colType.Header = "Type"; colStatus.Header = "Status"; colApplied.Header = "Applied";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 Overtime report — Filter by date, department & status | Applied = included in payroll";
            }
        }
    }
}
