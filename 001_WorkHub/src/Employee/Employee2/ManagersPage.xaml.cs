/*
 * Shows the current company's managers with their level and permission flags, and supports
 * searching, adding, editing, soft-deleting and printing them. The constructor checks access, then
 * sets language and theme, then loads. LoadData fills _allRows from the database. ApplyFilter
 * narrows that list into _filteredRows, which the grid, the counters and the print export all
 * read. Add, edit and delete each end by calling LoadData again, so the grid always shows the
 * database state after a change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee2
{
    public partial class ManagersPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// _allRows holds every loaded manager. _filteredRows is the subset matching the search box
        /// and is replaced with a new list on each filter, never edited in place.
        /// </summary>
        private List<ManagerRow> _allRows = new();
        private List<ManagerRow> _filteredRows = new();
        /// <summary>
        /// Stays null when there is no connection string or construction throws; deletes then skip
        /// change tracking.
        /// </summary>
        private SyncService? _syncService;

        public ManagersPage()
        {
            InitializeComponent();
            // Copied once here, so later changes to App.Language are not picked up; the theme can
            // still change through ApplyTheme.
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor stops here, so the page keeps its XAML
            // defaults with no data and no sync service.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            // Any failure building the sync service is swallowed so the page still opens without
            // it.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
            // Button permissions are applied once the control is loaded, and only on the path
            // where access was granted.
            this.Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        private void LoadData()
        {
            try
            {
                // The name column follows the UI language and is also used for ORDER BY. SQL
                // Server sorts NULLs first, so managers without a name in that language come
                // first.
                string nameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                // The LEFT JOIN keeps managers that have no matching employee. For those, emp_name
                // comes back NULL and becomes "" below. A NULL is_deleted counts as not deleted.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT m.id AS Id, m.emp_code, ISNULL({nameCol}, ISNULL(e.full_name_ar, e.full_name_en)) AS emp_name,
                    m.manager_level, m.can_view_all_teams, m.can_view_reports, m.can_approve_leave, m.can_activate_device, m.can_set_location, m.is_active
                    FROM managers m LEFT JOIN employees e ON m.emp_code = e.emp_code  
                    WHERE m.company_code={App.CompanyId} AND ISNULL(m.is_deleted,0)=0 ORDER BY {nameCol}");

                // Cleared so a reload replaces the list instead of appending to it.
                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    // DBNull.ToString() returns "", so a NULL level becomes an empty string rather
                    // than "TeamLead" and gets the default grey style.
                    string lvl = r["manager_level"]?.ToString() ?? "TeamLead";
                    var (levelDisplay, levelBg, levelFg) = GetLevelStyle(lvl);
                    // Each flag is false when the column is NULL; otherwise it is converted from
                    // the stored value.
                    bool canAll = r["can_view_all_teams"] != DBNull.Value && Convert.ToBoolean(r["can_view_all_teams"]);
                    bool canRep = r["can_view_reports"] != DBNull.Value && Convert.ToBoolean(r["can_view_reports"]);
                    bool canLv = r["can_approve_leave"] != DBNull.Value && Convert.ToBoolean(r["can_approve_leave"]);
                    bool canDev = r["can_activate_device"] != DBNull.Value && Convert.ToBoolean(r["can_activate_device"]);
                    bool canLoc = r["can_set_location"] != DBNull.Value && Convert.ToBoolean(r["can_set_location"]);

                    // The ✅/⬜ icons are worked out here so the grid can bind to plain strings.
                    _allRows.Add(new ManagerRow
                    {
                        Id = Convert.ToInt32(r["Id"]), emp_code = r["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = r["emp_name"]?.ToString()?.Trim() ?? "", manager_level = lvl,
                        level_display = levelDisplay, level_bg = levelBg, level_fg = levelFg,
                        can_view_all = canAll, can_reports = canRep, can_leave = canLv, can_device = canDev, can_location = canLoc,
                        icon_view_all = canAll ? "✅" : "⬜", icon_reports = canRep ? "✅" : "⬜",
                        icon_leave = canLv ? "✅" : "⬜", icon_device = canDev ? "✅" : "⬜", icon_location = canLoc ? "✅" : "⬜",
                    });
                }
                // Re-applies the current search text, so a reload keeps the user's filter.
                ApplyFilter();
                // For example, 12 loaded rows give "Loaded 12 managers".
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} مدير" : $"Loaded {_allRows.Count} managers", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Returns the display text, background brush and foreground brush for a level. Unknown
        /// levels show their raw text on grey, and every call creates new brushes.
        /// </summary>
        private (string, SolidColorBrush, SolidColorBrush) GetLevelStyle(string lvl) => lvl switch
        {
            "Admin" => (_language == 0 ? "مسؤول" : "Admin", TB("#FEE2E2"), TB("#991B1B")),
            "Director" => (_language == 0 ? "مدير عام" : "Director", TB("#EDE9FE"), TB("#5B21B6")),
            "Manager" => (_language == 0 ? "مدير" : "Manager", TB("#DBEAFE"), TB("#1E40AF")),
            "TeamLead" => (_language == 0 ? "مشرف" : "Team Lead", TB("#DCFCE7"), TB("#166534")),
            _ => (lvl, TB("#F1F5F9"), TB("#475569"))
        };

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();
        /// <summary>
        /// Every change in the search box re-filters the rows and recounts the stats.
        /// </summary>
        private void ApplyFilter()
        {
            // Matching is a case-insensitive substring test on name or code; an empty query copies
            // all rows.
            string q = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredRows = string.IsNullOrEmpty(q) ? _allRows.ToList()
                : _allRows.Where(r => r.emp_name.ToLower().Contains(q) || r.emp_code.ToLower().Contains(q)).ToList();
            // A new list is assigned each time, so the grid rebinds to the new contents.
            dgMain.ItemsSource = _filteredRows;
            UpdateStats();
        }

        private void UpdateStats()
        {
            // The total counts all loaded rows, while the other counters count only the filtered
            // ones. For example, 10 loaded rows with 3 matching, 2 of which can approve leave,
            // give 10, 3 and 2.
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat0.Text = _filteredRows.Count.ToString();
            txtStat1.Text = _filteredRows.Count.ToString();
            txtStat2.Text = _filteredRows.Count(r => r.can_leave).ToString();
            txtStat3.Text = _filteredRows.Count(r => r.can_device).ToString();
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} مدير" : $"{_filteredRows.Count} managers";
        }

        /// <summary>
        /// An empty code opens ManagerWindow for a new manager. The list reloads only when the
        /// dialog returns true.
        /// </summary>
        private void BtnAdd_Click(object s, RoutedEventArgs e) { var w = new ManagerWindow("", _language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); if (w.ShowDialog() == true) LoadData(); }
        /// <summary>
        /// The button's Tag carries the emp_code; a missing, empty or non-string Tag does nothing.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e) { if (s is Button b && b.Tag is string c && c != "") { var w = new ManagerWindow(c, _language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); if (w.ShowDialog() == true) LoadData(); } }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing is deleted unless the user confirms the prompt.
            if (s is Button b && b.Tag is string c && c != "" && msk_ask.Show(_language == 0 ? "حذف هذا المدير؟" : "Delete this manager?"))
            {
                try
                {
                    // Doubling single quotes keeps the code inside the N'...' T-SQL literal.
                    string safeCode = c.Replace("'", "''");
                    // Reads the stored emp_code before the update so the sync payload carries it;
                    // "" when no row matches.
                    var empCode = DatabaseHelper.ExecuteScalar<string>($"SELECT emp_code FROM managers WHERE company_code={App.CompanyId} AND emp_code=N'{safeCode}'") ?? "";
                    // This is a soft delete: the row stays in the table with is_deleted=1, and
                    // LoadData's filter hides it.
                    DatabaseHelper.ExecuteNonQuery($"UPDATE managers SET is_deleted=1, modified_at=GETDATE() WHERE company_code={App.CompanyId} AND emp_code=N'{safeCode}'");
                    // Tracked as an update to "managers" with id 0, using the same object as both
                    // the old and new values.
                    if (_syncService != null) { var mo = new { emp_code = empCode, is_deleted = true }; _syncService.TrackUpdate("managers", 0, mo, mo); }
                    LoadData();
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty result stops here, before any of the shared App report state is
                // touched.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subheader repeats the on-screen counters with their labels, e.g. "Total
                // Managers: 3 | Can Approve Leave: 2 | Can Activate Device: 1".
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // These loops clear layout values that an earlier report may have left in the
                // shared App arrays, before this report sets its own.
                for (int i = 1; i <= 6; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                bool ar = _language == 0;
                App.doc_orin = "2";
                // Relative widths: the name gets 4 parts, code and level 2 each, and the three
                // flag columns 1 each.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 1; App.rep_cols_w[5] = 1; App.rep_cols_w[6] = 1;
                App.rep_cols[1] = ar ? "كود" : "Code";
                App.rep_cols[2] = ar ? "الموظف" : "Employee";
                App.rep_cols[3] = ar ? "المستوى" : "Level";
                App.rep_cols[4] = ar ? "إجازات" : "Leave";
                App.rep_cols[5] = ar ? "أجهزة" : "Device";
                App.rep_cols[6] = ar ? "تقارير" : "Reports";
                // Arrays get one slot more than the row count, so the last slot stays null. All
                // the data, signature and last arrays are reallocated to this length, even though
                // only data1 to data6 are filled.
                int cnt = _filteredRows.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt]; App.data4 = new string[cnt]; App.data5 = new string[cnt]; App.data6 = new string[cnt];
                App.data7 = new string[cnt]; App.data8 = new string[cnt]; App.data9 = new string[cnt]; App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt]; App.data13 = new string[cnt]; App.data14 = new string[cnt];
                App.data15 = new string[cnt]; App.data16 = new string[cnt]; App.data17 = new string[cnt]; App.data18 = new string[cnt]; App.data19 = new string[cnt]; App.data20 = new string[cnt]; App.data21 = new string[cnt]; App.data22 = new string[cnt];
                App.data23 = new string[cnt]; App.data24 = new string[cnt]; App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt]; App.datasignature4 = new string[cnt]; App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt]; App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt];
                App.datasignature9 = new string[cnt]; App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt]; App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt]; App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt]; App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt];
                App.datalast9 = new string[cnt]; App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt]; App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];

                // Rows are exported in grid order, with ✓/— in place of the on-screen icons.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    App.data1[i] = _filteredRows[i].emp_code;
                    App.data2[i] = _filteredRows[i].emp_name;
                    App.data3[i] = _filteredRows[i].level_display;
                    App.data4[i] = _filteredRows[i].can_leave ? "✓" : "—";
                    App.data5[i] = _filteredRows[i].can_device ? "✓" : "—";
                    App.data6[i] = _filteredRows[i].can_reports ? "✓" : "—";
                }
                App.ReportName = txtPageTitle.Text;
                // The preview opens modally and reads the App fields set above.
                var p = new PrintPreviewWindow("Store_code", txtPageTitle.Text); p.ApplyTheme(_isDarkMode); p.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// If the box was not empty, clearing it fires TextChanged first; LoadData then reloads and
        /// filters again.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e) { var w = new ManagersHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog(); }
        /// <summary>
        /// The page is only hidden, not closed; its state and data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // A desktop host closes the page itself; otherwise the page detaches from its
            // ContentControl parent.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Toast failures are ignored, so the status bar text and the green/red indicator are
        /// always updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        /// <summary>
        /// Changes the brush keys in this control's Resources and stores the mode for dialogs
        /// opened later. Items.Refresh redraws rows that are already shown.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569"); }
            else
            { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#134E4A"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1"); }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Parses a hex string into a new brush; an invalid string throws from ColorConverter.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction, static texts and column headers from _language. Row data keeps
        /// the language it was loaded with until the next LoadData.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            if (ar)
            { FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "إدارة المديرين"; txtPageSubtitle.Text = "تحديد المديرين وصلاحياتهم — اعتماد الإجازات، تفعيل الأجهزة، التقارير"; lblSearch.Text = "🔍 بحث:"; txtAddBtn.Text = "إضافة مدير"; txtPrintBtn.Text = "طباعة"; lblStat0.Text = "إجمالي المديرين"; lblStat1.Text = "نشط"; lblStat2.Text = "يعتمد إجازات"; lblStat3.Text = "يفعّل أجهزة"; lblGridTitle.Text = "قائمة المديرين"; colCode.Header = "كود"; colName.Header = "الموظف"; colLevel.Header = "المستوى"; colViewAll.Header = "👁️ الكل"; colReports.Header = "📊 تقارير"; colLeave.Header = "📋 إجازات"; colDevice.Header = "📱 أجهزة"; colLocation.Header = "📍 موقع"; colActions.Header = ""; txtStatus.Text = "جاهز"; txtHint.Text = "💡 ✅ = مفعّل | ⬜ = غير مفعّل | المستويات: مشرف → مدير → مدير عام → مسؤول"; }
            else
            { FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Managers"; txtPageSubtitle.Text = "Define managers and permissions — Approve leave, Activate devices, Reports"; lblSearch.Text = "🔍 Search:"; txtAddBtn.Text = "Add Manager"; txtPrintBtn.Text = "Print"; lblStat0.Text = "Total Managers"; lblStat1.Text = "Active"; lblStat2.Text = "Can Approve Leave"; lblStat3.Text = "Can Activate Device"; lblGridTitle.Text = "Managers List"; colCode.Header = "Code"; colName.Header = "Employee"; colLevel.Header = "Level"; colViewAll.Header = "👁️ All"; colReports.Header = "📊 Reports"; colLeave.Header = "📋 Leave"; colDevice.Header = "📱 Device"; colLocation.Header = "📍 Location"; colActions.Header = ""; txtStatus.Text = "Ready"; txtHint.Text = "💡 ✅ = Enabled | ⬜ = Disabled | Levels: TeamLead → Manager → Director → Admin"; }
        }
    }
}
