/*
 * Lists the non-deleted subsidiaries in a searchable grid. Each row carries the counts of its
 * active employees and of its departments. The constructor checks access first, then applies
 * language and theme, and then loads the rows. LoadData fills _allRows from the database, and
 * ApplyFilter derives _filteredRows, which feeds both the grid and the summary counters. Add, edit
 * and delete reload the list after they change it. Print copies the filtered rows into App's
 * shared report fields before it opens the preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee1
{
    /// <summary>
    /// One grid row. LoadData builds color_brush from color, so the two always describe the same
    /// colour, and it sets default_icon only when is_default is true.
    /// </summary>
    public class SubsidiaryRow
    {
        public int    Id             { get; set; }
        public string code           { get; set; } = "";
        public string name           { get; set; } = "";
        public string short_name     { get; set; } = "";
        public string cr_number      { get; set; } = "";
        public string color          { get; set; } = "#0284C7";
        public SolidColorBrush color_brush { get; set; } = Brushes.Gray;
        public int    emp_count      { get; set; }
        public int    dept_count     { get; set; }
        public bool   is_default     { get; set; }
        public string default_icon   { get; set; } = "";
    }

    public partial class SubsidiariesPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout, and the SQL name column. Any other value
        /// selects English.
        /// </summary>
        private int  _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or when construction throws, so every use
        /// of it goes through ?. and syncing is skipped.
        /// </summary>
        private Services.SyncService? _syncService;

        /// <summary>
        /// _allRows holds everything LoadData read. _filteredRows is the search subset that the
        /// grid, the stats and the printout use.
        /// </summary>
        private List<SubsidiaryRow> _allRows      = new();
        private List<SubsidiaryRow> _filteredRows = new();

        public SubsidiariesPage()
        {
            InitializeComponent();
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;

            // If access is denied the constructor stops here, so language, theme, data and button
            // permissions are never applied.
            if (!Services.PermissionGate.RequireAccess(this, "employees", true)) return;

            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new Services.SyncService(App.dbConns);
            }
            catch { }

            // ApplyLanguage runs before LoadData because it resets txtStatus to "Ready". Reversing
            // the order would overwrite the load result message.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
            // Button permissions are applied on Loaded, once the visual tree holding the buttons
            // exists.
            this.Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        private void LoadData()
        {
            try
            {
                // For language 0, aname is preferred. The ISNULL chain then falls back to aname
                // and then to ename, so a missing translation still shows a name.
                var nameCol = _language == 0 ? "s.aname" : "s.ename";
                // Both counts are correlated subqueries that match subsidiary_id against s.code,
                // not s.Id. Rows with is_deleted=1, which BtnDelete sets, are excluded.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT s.Id,
                           s.code, ISNULL({nameCol}, ISNULL(s.aname,s.ename)) AS sname, ISNULL(s.short_name,'') AS short_name,
                           ISNULL(s.cr_number,'') AS cr_number, ISNULL(s.color,'#0284C7') AS color, ISNULL(s.is_default,0) AS is_default,
                           (SELECT COUNT(*) FROM employees e WHERE e.subsidiary_id=s.code AND e.is_active=1) AS emp_count,
                           (SELECT COUNT(*) FROM departments d WHERE d.subsidiary_id=s.code ) AS dept_count
                    FROM subsidiaries s WHERE ISNULL(s.is_deleted,0)=0
                    ORDER BY s.sort_order, {nameCol}");

                // Cleared before refilling so that repeated loads do not duplicate rows. If a
                // later row throws, the rows already added remain, but ApplyFilter is not reached.
                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    string color = r["color"]?.ToString() ?? "#0284C7";
                    // The DBNull check guards the conversion even though the query already maps
                    // NULL to 0.
                    bool isDef = r["is_default"] != DBNull.Value && Convert.ToBoolean(r["is_default"]);
                    _allRows.Add(new SubsidiaryRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        code       = r["code"]?.ToString()?.Trim() ?? "",
                        name       = r["sname"]?.ToString()?.Trim() ?? "",
                        short_name = r["short_name"]?.ToString()?.Trim() ?? "",
                        cr_number  = r["cr_number"]?.ToString()?.Trim() ?? "",
                        color      = color,
                        color_brush = TB(color),
                        emp_count  = Convert.ToInt32(r["emp_count"]),
                        dept_count = Convert.ToInt32(r["dept_count"]),
                        is_default = isDef,
                        default_icon = isDef ? "⭐" : "",
                    });
                }

                ApplyFilter();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} شركة" : $"Loaded {_allRows.Count} subsidiaries", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();

        /// <summary>
        /// Case-insensitive substring match on name, code or short_name. For example, "ab" matches
        /// code "AB01". An empty query copies all rows. A new list is assigned each time, so the
        /// grid rebinds to it.
        /// </summary>
        private void ApplyFilter()
        {
            var q = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredRows = string.IsNullOrEmpty(q)
                ? _allRows.ToList()
                : _allRows.Where(r => r.name.ToLower().Contains(q) || r.code.ToLower().Contains(q) || r.short_name.ToLower().Contains(q)).ToList();

            dgMain.ItemsSource = _filteredRows;
            UpdateStats();
        }

        /// <summary>
        /// Total comes from all rows, and stat 0 and stat 1 both show the filtered count. Stat 2
        /// adds up employees, so filtered rows with 4, 0 and 6 employees show 10.
        /// </summary>
        private void UpdateStats()
        {
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat0.Text = _filteredRows.Count.ToString();
            txtStat1.Text = _filteredRows.Count.ToString();
            txtStat2.Text = _filteredRows.Sum(r => r.emp_count).ToString();
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} شركة" : $"{_filteredRows.Count} subsidiaries";
        }

        private void BtnAdd_Click(object s, RoutedEventArgs e)
        {
            // An empty code opens the window for a new subsidiary. The list is reloaded only when
            // the dialog returns true.
            var win = new SubsidiaryWindow("", _language);
            win.ApplyTheme(_isDarkMode);
            win.Owner = Window.GetWindow(this);
            if (win.ShowDialog() == true) LoadData();
        }

        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            // The row's code arrives through the clicked button's Tag. A missing or empty tag does
            // nothing.
            if (s is Button btn && btn.Tag is string code && code != "")
            {
                var win = new SubsidiaryWindow(code, _language);
                win.ApplyTheme(_isDarkMode);
                win.Owner = Window.GetWindow(this);
                if (win.ShowDialog() == true) LoadData();
            }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (s is Button btn && btn.Tag is string code && code != "")
            {
                // Single quotes are doubled so that the code stays inside the quoted SQL literal
                // in both statements below.
                var safeCode = code.Replace("'", "''");
                // تحقق إن ما فيه موظفين
                var chk = DatabaseHelper.ExecuteQuery($"SELECT COUNT(*) AS cnt FROM employees WHERE subsidiary_id='{safeCode}' AND is_active=1 ");
                // Deletion is refused while any active employee references this code. Departments
                // are not checked.
                if (chk.Rows.Count > 0 && Convert.ToInt32(chk.Rows[0]["cnt"]) > 0)
                {
                    msgs.Show(_language == 0 ? "لا يمكن حذف شركة عليها موظفين" : "Cannot delete subsidiary with employees");
                    return;
                }
                if (msk_ask.Show(_language == 0 ? "حذف هذه الشركة الفرعية؟" : "Delete this subsidiary?"))
                {
                    try
                    {
                        // This is a soft delete. Setting is_deleted makes LoadData's filter hide
                        // the row, and the record stays in the table.
                        DatabaseHelper.ExecuteNonQuery($"UPDATE subsidiaries SET is_deleted=1, " +
                            $"modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{safeCode}'");
                        // Tracked under id 0, with the code and deleted flag passed as both the
                        // old and the new values.
                        _syncService?.TrackUpdate("subsidiaries", 0, new { code, is_deleted = true }, new { code, is_deleted = true });
                        LoadData();
                    }
                    catch (Exception ex) { UpdateStatus(ex.Message, false); }
                }
            }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // en is true for language 0, so it selects the Arabic headers below.
                bool en = _language == 0;
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Resets App's shared report layout: columns 1 to 5 start at zero, and columns 6
                // to 26 get height -10 and width 0. This keeps earlier reports' settings from
                // leaking into this one.
                for (int i = 1; i <= 5; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 5; i++) App.rep_cols_h[i] = 0;
                for (int i = 6; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "1";

                // Widths for the five printed columns, in the same order as the headers and the
                // data1 to data5 arrays.
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 3.5;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3.5;
                App.rep_cols[1] = en ? "كود" : "Code";
                App.rep_cols[2] = en ? "الشركة" : "Subsidiary";
                App.rep_cols[3] = en ? "السجل التجاري" : "CR Number";
                App.rep_cols[4] = en ? "الموظفين" : "Employees";
                App.rep_cols[5] = en ? "الأقسام" : "Departments";

                // Each array gets one slot more than the row count, so the last slot stays null.
                // For example, 3 rows give arrays of length 4.
                int cnt = _filteredRows.Count + 1;
                // Every shared data, signature and last-row array is reallocated, so arrays from a
                // previous report are replaced even though only data1 to data5 are filled here.
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt];
                App.data4 = new string[cnt]; App.data5 = new string[cnt]; App.data6 = new string[cnt];
                App.data7 = new string[cnt]; App.data8 = new string[cnt]; App.data9 = new string[cnt];
                App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
                App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt];
                App.data16 = new string[cnt]; App.data17 = new string[cnt]; App.data18 = new string[cnt];
                App.data19 = new string[cnt]; App.data20 = new string[cnt]; App.data21 = new string[cnt];
                App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
                App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt];
                App.datasignature3 = new string[cnt]; App.datasignature4 = new string[cnt];
                App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt];
                App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt];
                App.datasignature9 = new string[cnt]; App.datasignature10 = new string[cnt];
                App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
                App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt];
                App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt];
                App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt]; App.datalast9 = new string[cnt];
                App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
                App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];

                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    App.data1[i] = _filteredRows[i].code;
                    App.data2[i] = _filteredRows[i].name;
                    App.data3[i] = _filteredRows[i].cr_number;
                    App.data4[i] = _filteredRows[i].emp_count.ToString();
                    App.data5[i] = _filteredRows[i].dept_count.ToString();
                }
                App.ReportName = txtPageTitle.Text;
                var w = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                w.ApplyTheme(_isDarkMode);
                w.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e)
        {
            // LoadData ends in ApplyFilter, so the cleared search text takes effect on the fresh
            // rows.
            txtSearch.Text = "";
            LoadData();
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new Work_Hub.Windows.SubsidiariesHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }
        /// <summary>
        /// Only hides the page. Its data and state remain for when it is shown again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, the window closes the page. Otherwise the page is
            // detached by clearing the parent ContentControl's content.
            if (Window.GetWindow(this) is desktop dw) dw.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator still update.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green for success and red for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the brushes stored under these keys in the page's resources, then refreshes the
        /// grid items so that rows redraw with them. The stored flag is also passed to dialogs
        /// opened later.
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
                Resources["GridHeaderBrush"] = TB("#1E3A5F");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // cardFilter's background is set directly, not through a resource key.
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Parses a colour string such as "#0F172A" into a new brush. An unparsable string throws.
        /// </summary>
        private static SolidColorBrush TB(string h) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(h));

        /// <summary>
        /// Language 0 switches the page to right-to-left with Arabic labels. Any other value gives
        /// left-to-right with English labels. Both branches set the same controls, including every
        /// grid header.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "الشركات الفرعية"; txtPageSubtitle.Text = "إدارة الشركات الفرعية تحت نفس الاشتراك — إن كانت لديك شركة واحدة فتجاهل هذه الشاشة";
                lblSearch.Text = "🔍 بحث:"; txtAddBtn.Text = "إضافة شركة"; txtPrintBtn.Text = "طباعة";
                lblStat0.Text = "إجمالي الشركات"; lblStat1.Text = "نشطة"; lblStat2.Text = "إجمالي الموظفين";
                lblGridTitle.Text = "الشركات الفرعية";
                colCode.Header = "كود"; colColor.Header = ""; colName.Header = "اسم الشركة";
                colShort.Header = "الاختصار"; colCR.Header = "السجل التجاري"; colEmpCount.Header = "الموظفين";
                colDeptCount.Header = "الأقسام"; colDefault.Header = "⭐"; colActions.Header = "";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 إن كانت لديك شركة واحدة فقط — تجاهل هذه الشاشة | ⭐ = الشركة الافتراضية";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Subsidiaries"; txtPageSubtitle.Text = "Manage subsidiary companies under same subscription — Ignore if single company";
                lblSearch.Text = "🔍 Search:"; txtAddBtn.Text = "Add Company"; txtPrintBtn.Text = "Print";
                lblStat0.Text = "Total Companies"; lblStat1.Text = "Active"; lblStat2.Text = "Total Employees";
                lblGridTitle.Text = "Subsidiaries";
                colCode.Header = "Code"; colColor.Header = ""; colName.Header = "Company Name";
                colShort.Header = "Short"; colCR.Header = "CR Number"; colEmpCount.Header = "Employees";
                colDeptCount.Header = "Depts"; colDefault.Header = "⭐"; colActions.Header = "";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Ignore this screen if you have only one company | ⭐ = Default company";
            }
        }
    }
}
