/*
 * Shows the manpower plan of one project: its positions with headcount, the number of employees
 * actively assigned to each, and the budgeted costs. The constructor checks access and fills the
 * project picker, then selects the first project, which runs LoadData; choosing another project in
 * the popup goes through SelectProject to the same reload. LoadData rebuilds _allRows, the one
 * list that the grid, the stat cards, printing and CSV export all read, so each of them reflects
 * the last load. Add, edit and delete open a dialog or write to the database and then reload.
 * Language and theme are read from App once, at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects3;

public partial class ManpowerPlanningPage : UserControl, IThemeable
{
    /// <summary>
    /// The same list instance is cleared and refilled on every load, which is why the grid's
    /// ItemsSource is reset to null before it is assigned again.
    /// </summary>
    private List<ManpowerPlanRow> _allRows = new();
    private int _language;
    private bool _isDarkMode;
    /// <summary>
    /// Empty means no project is selected: LoadData then returns without querying, and adding a
    /// position is refused.
    /// </summary>
    private string _selectedProjectCode = "";
    /// <summary>
    /// Stays null when App.dbConns is empty or the constructor fails; deletes are then written
    /// without being tracked.
    /// </summary>
    private SyncService? _syncService;

    public ManpowerPlanningPage()
    {
        InitializeComponent();
        // When access is denied, the constructor stops here, so no language, theme or projects are
        // applied.
        if (!PermissionGate.RequireAccess(this, "projects", true)) return;
        Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "projects");
        _language = App.Language; _isDarkMode = App.IsDarkMode;
        // Any failure is swallowed and leaves _syncService null.
        try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
        // LoadProjects runs last because it ends by loading the first project's rows, and their
        // status text depends on the language set just before.
        ApplyLanguage(); ApplyTheme(_isDarkMode); LoadProjects();
        if (PermissionGate.HideAmounts)
        {
            // عمالة للتخطيط فقط — تكاليف بلا صلاحية لا تظهر (لا عمود فارغ، ولا مربعات أرقام)
            foreach (var c in new[] { colBudgetSal, colBudgetAllow, colBudgetOt, colAllowTotal, colBudgetTotal })
                c.Visibility = Visibility.Collapsed;
            // Hides the whole monthly budget card; txtStat4 is still computed in UpdateStats but
            // cannot be seen.
            HideCardOf(lblStat4);
            // Both the print and the export output contain salary and total amounts, so neither is
            // offered.
            btnPrint.Visibility = Visibility.Collapsed;
            btnExport.Visibility = Visibility.Collapsed;
        }
    }

    private static void HideCardOf(FrameworkElement fe) // رفع لأقرب حاوية Border (بطاقة الرقم)
    {
        DependencyObject? d = fe;
        // Climbs at most four logical parents and collapses the first Border it meets; if none is
        // found within four steps, nothing is hidden.
        for (int i = 0; i < 4 && d != null; i++)
        {
            d = LogicalTreeHelper.GetParent(d);
            if (d is Border b) { b.Visibility = Visibility.Collapsed; break; }
        }
    }

    private void LoadProjects()
    {
        try
        {
            // The name column follows the language, and ISNULL falls back to aname when the chosen
            // name is null; the list is sorted by the chosen column.
            string nameCol = _language == 0 ? "aname" : "ename";
            var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, aname) AS pname FROM projects WHERE  is_deleted=0 ORDER BY {nameCol}");
            searchProject.Language = _language; searchProject.ApplyTheme(_isDarkMode);
            // Clearing first keeps a second load from adding every project twice.
            searchProject.Clear();
            string first = ""; string firstName = "";
            foreach (DataRow row in dt.Rows)
            {
                string c = row["code"]?.ToString() ?? "";
                // The text shown is the code and the name joined by a dash, for example "P01 —
                // Tower"; the code alone is the item's key.
                string n = $"{row["code"]} — {row["pname"]}";
                searchProject.AddItem(n, c);
                // The first project in sort order becomes the default. With no projects nothing is
                // selected and the grid stays empty; errors are swallowed without a status
                // message.
                if (first.Length == 0) { first = c; firstName = n; }
            }
            if (first.Length > 0) SelectProject(first, firstName);
        }
        catch { }
    }

    /// <summary>
    /// Shared by the initial load and the popup: it records the code, shows the display text in the
    /// filter box and reloads the grid.
    /// </summary>
    private void SelectProject(string code, string name)
    {
        _selectedProjectCode = code;
        txtProjectFilter.Text = name;
        LoadData();
    }

    private void ProjectFilter_Click(object sender, MouseButtonEventArgs e)
    {
        popupProjectSearch.IsOpen = true;
        searchProject.Open();
    }

    private void SearchProject_ItemSelected(object sender, SearchItemSelectedEventArgs e)
    {
        popupProjectSearch.IsOpen = false;
        // The popup closes even when the selected item has an empty code, which is then ignored.
        if (!string.IsNullOrEmpty(e.Code)) SelectProject(e.Code, e.Name);
    }

    private void SearchProject_SearchClosed(object sender, EventArgs e) => popupProjectSearch.IsOpen = false;

    private void LoadData()
    {
        try
        {
            if (string.IsNullOrEmpty(_selectedProjectCode)) return;
            string jtName = _language == 0 ? "j.aname" : "j.ename";
            // Single quotes are doubled so the code can sit inside the N'...' literal below.
            string safeCode = _selectedProjectCode.Replace("'", "''");

            // The LEFT JOIN keeps positions without a job title (job_name becomes ''), overtime is
            // normal plus holiday with nulls counted as 0, and assigned counts only active,
            // non-deleted assignments whose plan_code equals the position code.
            var dt = DatabaseHelper.ExecuteQuery($@"SELECT p.Id, p.position_code, p.position_desc, ISNULL({jtName},'') AS job_name,
                    p.headcount, p.budgeted_salary, p.budgeted_allowances, p.budgeted_total, p.status, p.contract_daily_hours, p.contract_work_days,
                    ISNULL(p.budgeted_normal_ot,0) + ISNULL(p.budgeted_holiday_ot,0) AS budgeted_ot,
                    (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.plan_code = p.position_code AND a.is_deleted=0 AND a.status='Active') AS assigned
                    FROM project_manpower_plan p LEFT JOIN job_titles j ON p.job_title_id=j.code
                    WHERE p.project_code=N'{safeCode}' AND p.is_deleted=0 ORDER BY p.position_code");

            _allRows.Clear();
            foreach (DataRow row in dt.Rows)
            {
                // Convert.ToInt32 throws on a DBNull headcount or count; the catch then shows the
                // message in the status bar and the grid keeps its previous rows.
                int hc = Convert.ToInt32(row["headcount"]);
                int assigned = Convert.ToInt32(row["assigned"]);
                // A NULL status arrives as DBNull, whose ToString is "", so the "Open" fallback
                // does not apply and the badge shows an empty label in the neutral colours.
                decimal bt = row["budgeted_total"] != DBNull.Value ? Convert.ToDecimal(row["budgeted_total"]) : 0m; var (sd, sb, sf) = GetStatusStyle(row["status"]?.ToString() ?? "Open"); string stDisp = sd; SolidColorBrush sb2 = sb, sf2 = sf;

                // Only the line totals are multiplied by headcount: a budgeted_total of 5,000 with
                // headcount 3 gives 15,000, and allowances of 800 give 2,400. Contract text is
                // hours in "0.##" plus days, so 8.50 and 26 show as "8.5 × 26"; with no hours it
                // is empty even when days exist.
                _allRows.Add(new ManpowerPlanRow
                {
                    Id = Convert.ToInt32(row["Id"]),
                    position_code = row["position_code"]?.ToString()?.Trim() ?? "",
                    position_desc = row["position_desc"]?.ToString()?.Trim() ?? "",
                    job_title_name = row["job_name"]?.ToString()?.Trim() ?? "",
                    headcount = hc,
                    assigned_count = assigned,
                    budgeted_salary = row["budgeted_salary"] != DBNull.Value ? Convert.ToDecimal(row["budgeted_salary"]) : 0,
                    budgeted_allowances = row["budgeted_allowances"] != DBNull.Value ? Convert.ToDecimal(row["budgeted_allowances"]) : 0,
                    budgeted_total = bt,
                    budgeted_line_total = bt * hc,
                    contract_display = row["contract_daily_hours"] == DBNull.Value ? "" : Convert.ToDecimal(row["contract_daily_hours"]).ToString("0.##") + (row["contract_work_days"] == DBNull.Value ? "" : " × " + Convert.ToInt32(row["contract_work_days"]).ToString()),
                    budgeted_ot = row["budgeted_ot"] != DBNull.Value ? Convert.ToDecimal(row["budgeted_ot"]) : 0,
                    budgeted_allow_total = (row["budgeted_allowances"] != DBNull.Value ? Convert.ToDecimal(row["budgeted_allowances"]) : 0) * hc,
                    status = row["status"]?.ToString() ?? "Open",
                    status_display = stDisp,
                    status_bg = sb2,
                    status_fg = sf2
                });
            }

            // Setting null first forces the grid to rebind, because the same list object is
            // assigned again.
            dgMain.ItemsSource = null; dgMain.ItemsSource = _allRows;
            UpdateStats(); UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} وظيفة" : $"Loaded {_allRows.Count} positions", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Known statuses get a localized label and their own colour pair; any other value is shown as
    /// its raw text in neutral colours. The colours do not follow the theme.
    /// </summary>
    private (string label, SolidColorBrush bg, SolidColorBrush fg) GetStatusStyle(string st)
    {
        return st switch
        {
            "Open" => (_language == 0 ? "شاغرة" : "Open", TB("#FEF3C7"), TB("#92400E")),
            "Filled" => (_language == 0 ? "مشغولة" : "Filled", TB("#DCFCE7"), TB("#166534")),
            "Cancelled" => (_language == 0 ? "ملغاة" : "Cancelled", TB("#FEE2E2"), TB("#991B1B")),
            _ => (st, TB("#F1F5F9"), TB("#475569"))
        };
    }

    private void UpdateStats()
    {
        // The position count goes both to the header counter and to the first stat card.
        txtTotalCount.Text = _allRows.Count.ToString();
        txtStat0.Text = _allRows.Count.ToString();
        int totalHc = _allRows.Sum(r => r.headcount);
        int totalAssigned = _allRows.Sum(r => r.assigned_count);
        txtStat1.Text = totalHc.ToString();
        txtStat2.Text = totalAssigned.ToString();
        // Vacancies are headcount minus active assignments and can go negative: headcount 4 with 5
        // assigned shows -1.
        txtStat3.Text = (totalHc - totalAssigned).ToString();
        // The monthly budget is the sum of each row's total times headcount, formatted without
        // decimals.
        txtStat4.Text = _allRows.Sum(r => r.budgeted_line_total).ToString("N0");
        txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} وظيفة" : $"{_allRows.Count} positions";
    }

    private void BtnAdd_Click(object s, RoutedEventArgs e)
    {
        // When UserProjectScope.BlockManpowerEdit returns true, the handler stops; the same check
        // guards edit and delete.
        if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
        if (string.IsNullOrEmpty(_selectedProjectCode)) { UpdateStatus(_language == 0 ? "اختر المشروع أولاً" : "Select project first", false); return; }
        // An id of 0 is passed here, while edit passes the row's Id; the grid reloads only when
        // the dialog returns true.
        var w = new ManpowerPlanWindow(_selectedProjectCode, 0, _language);
        w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this);
        if (w.ShowDialog() == true) LoadData();
    }

    private void BtnEdit_Click(object s, RoutedEventArgs e)
    {
        if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
        // The clicked button's Tag must be a positive int Id, otherwise the click does nothing.
        if (s is Button b && b.Tag is int id && id > 0) { var w = new ManpowerPlanWindow(_selectedProjectCode, id, _language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); if (w.ShowDialog() == true) LoadData(); }
    }

    private void BtnDelete_Click(object s, RoutedEventArgs e)
    {
        if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
        if (s is not Button b || b.Tag is not int id || id <= 0) return;
        // Nothing is deleted unless the user confirms the prompt.
        if (!msk_ask.Show(_language == 0 ? "حذف هذه الوظيفة؟" : "Delete this position?")) return;
        try
        {
            // The Id is turned into its position_code, which is then used for the assignment
            // check, the soft delete and the sync record.
            string code = DatabaseHelper.ExecuteScalar<string>($"SELECT position_code FROM project_manpower_plan WHERE Id={id}") ?? "";
            if (string.IsNullOrEmpty(code)) { UpdateStatus(_language == 0 ? "السجل غير موجود" : "Record not found", false); return; }
            // مانع الحذف إن كانت الوظيفة عليها تعيينات نشطة — تجنّب يتيم التعيينات
            int active = DatabaseHelper.ExecuteScalar<int>(
                $"SELECT COUNT(*) FROM project_manpower_assign WHERE plan_code = N'{code.Replace("'", "''")}' AND is_deleted = 0 AND status = 'Active'");
            // This uses the same active-assignment rule as the assigned column in LoadData.
            if (active > 0)
            {
                msgs.Show(_language == 0
                    ? $"لا يمكن حذف الوظيفة — عليها {active} موظف معيَّن.\nأنهِ التعيينات أو انقلها أولاً من «تعيين العمالة»."
                    : $"Cannot delete — {active} employee(s) are assigned to it.\nEnd or transfer the assignments first in «Manpower Assignment».");
                return;
            }
            // This is a soft delete keyed by position_code, so every plan row carrying that code
            // is marked deleted, not only the row with this Id.
            DatabaseHelper.ExecuteNonQuery($"UPDATE project_manpower_plan SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE position_code = N'{code.Replace("'", "''")}'");

            if (_syncService != null)
            {
                // The row is read back after the update so the tracked data carries is_deleted =
                // 1; only the first matching row is sent.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM project_manpower_plan WHERE position_code = N'{code.Replace("'", "''")}'");
                if (dt != null && dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    var data = new
                    {
                        project_code = row["project_code"], position_code = row["position_code"], job_title_id = row["job_title_id"], position_desc = row["position_desc"],
                        headcount = row["headcount"], budgeted_salary = row["budgeted_salary"], budgeted_allowances = row["budgeted_allowances"], budgeted_total = row["budgeted_total"],
                        priority = row["priority"], required_from = row["required_from"], required_to = row["required_to"],
                        status = row["status"], notes = row["notes"], is_deleted = row["is_deleted"], company_id = row["company_id"]
                    };
                    _syncService.TrackUpdate("project_manpower_plan", id, new { position_code = code }, data);
                }
            }
            LoadData();
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    private void BtnPrint_Click(object s, RoutedEventArgs e)
    {
        try
        {
            // Printing passes everything through static App fields shared by all reports, so the
            // blocks below first reset the widths, heights and captions a previous report may have
            // set.
            if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
            App.rep_hed1 = txtPageTitle.Text;
            App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text} | {lblStat3.Text}: {txtStat3.Text} | {lblStat4.Text}: {txtStat4.Text}";
            App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
            for (int i = 1; i <= 6; i++) App.rep_cols_w[i] = 0;
            for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
            for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

            App.doc_orin = "1";
            // Six columns with relative widths; the captions come from the grid headers, so they
            // follow the language.
            App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3;
            App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colDesc.Header?.ToString() ?? "";
            App.rep_cols[3] = colHeadcount.Header?.ToString() ?? ""; App.rep_cols[4] = colAssigned.Header?.ToString() ?? "";
            App.rep_cols[5] = colBudgetSal.Header?.ToString() ?? ""; App.rep_cols[6] = colBudgetTotal.Header?.ToString() ?? "";

            // Every data, signature, last-row and colour array is replaced by a new one of count +
            // 1 entries, so no earlier report's values remain; only data1 to data6 are filled, and
            // the extra last entry stays null.
            int rows = _allRows.Count + 1;
            App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows]; App.data4 = new string[rows];
            App.data5 = new string[rows]; App.data6 = new string[rows]; App.data7 = new string[rows]; App.data8 = new string[rows];
            App.data9 = new string[rows]; App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
            App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows]; App.data16 = new string[rows];
            App.data17 = new string[rows]; App.data18 = new string[rows]; App.data19 = new string[rows]; App.data20 = new string[rows];
            App.data21 = new string[rows]; App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
            App.data25 = new string[rows]; App.data26 = new string[rows];
            App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows]; App.datasignature3 = new string[rows]; App.datasignature4 = new string[rows];
            App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows]; App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows];
            App.datasignature9 = new string[rows]; App.datasignature10 = new string[rows]; App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
            App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
            App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows]; App.datalast4 = new string[rows];
            App.datalast5 = new string[rows]; App.datalast6 = new string[rows]; App.datalast7 = new string[rows]; App.datalast8 = new string[rows];
            App.datalast9 = new string[rows]; App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
            App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
            App.data_back_color = new System.Drawing.Color[rows]; App.data_Fore_color = new System.Drawing.Color[rows];

            for (int i = 0; i < _allRows.Count; i++)
            {
                App.data1[i] = _allRows[i].position_code;
                App.data2[i] = _allRows[i].position_desc;
                App.data3[i] = _allRows[i].headcount.ToString();
                App.data4[i] = _allRows[i].assigned_count.ToString();
                // Amounts are formatted without decimals, as on the stat cards.
                App.data5[i] = _allRows[i].budgeted_salary.ToString("N0");
                App.data6[i] = _allRows[i].budgeted_line_total.ToString("N0");
            }

            App.ReportName = txtPageTitle.Text;
            var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
            preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    private void BtnExport_Click(object s, RoutedEventArgs e)
    {
        try
        {
            if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
            var sb = new System.Text.StringBuilder();
            // Text fields are quoted after DatabaseHelper.SafeString, while the code and amounts
            // are written unquoted, in the current culture's number format.
            sb.AppendLine("Code,Position,Job Title,Headcount,Assigned,Budget Salary,Budget Allowances,Total Allowances,Budget Total");
            foreach (var r in _allRows)
                sb.AppendLine($"{r.position_code},\"{DatabaseHelper.SafeString(r.position_desc)}\",\"{DatabaseHelper.SafeString(r.job_title_name)}\",{r.headcount},{r.assigned_count},{r.budgeted_salary},{r.budgeted_allowances},{r.budgeted_allow_total},{r.budgeted_line_total}");
            // The file goes to the Desktop and is named after the project code and the date in
            // yyyyMMdd, so exporting the same project twice on one day overwrites the earlier
            // file.
            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"ManpowerPlan_{_selectedProjectCode}_{DateTime.Now:yyyyMMdd}.csv");
            System.IO.File.WriteAllText(path, sb.ToString(), System.Text.Encoding.UTF8);
            UpdateStatus(_language == 0 ? $"✅ تم التصدير: {path}" : $"✅ Exported: {path}", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

    private void BtnHelp_Click(object s, RoutedEventArgs e)
    {
        var w = new Windows.ManpowerPlanHelpWindow(_language);
        w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog();
    }

    /// <summary>
    /// Only collapses the page; nothing is unloaded.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
    /// <summary>
    /// Prefers the desktop window's page handling; otherwise it empties the hosting ContentControl,
    /// and if neither applies nothing happens.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is System.Windows.Controls.ContentControl c) c.Content = null; }

    private void UpdateStatus(string msg, bool ok)
    {
        // A failing toast is ignored so that the status bar text and its indicator colour are
        // still updated.
        try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
        txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
    }

    /// <summary>
    /// Switches the page-level brush resources that the XAML reads, then refreshes the grid rows so
    /// they pick up the new brushes; searchProject is null-checked before use.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        searchProject?.ApplyTheme(isDarkMode);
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
            Resources["GridHeaderBrush"] = TB("#0C4A6E"); Resources["LabelForegroundBrush"] = TB("#64748B");
            Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
            Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
            Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
        }
        cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
        dgMain.Items.Refresh();
    }

    /// <summary>
    /// Parses a "#RRGGBB" string into a new brush on each call.
    /// </summary>
    private static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Language 0 gives Arabic text with right-to-left layout, and any other value gives English.
    /// The column headers set here are also the captions used by printing.
    /// </summary>
    private void ApplyLanguage()
    {
        if (_language == 0)
        {
            FlowDirection = FlowDirection.RightToLeft;
            txtPageTitle.Text = "تخطيط العمالة"; txtPageSubtitle.Text = "تحديد الوظائف المطلوبة والتكلفة التقديرية لكل مشروع";
            lblProject.Text = "🏗️ المشروع:"; txtAddBtn.Text = "إضافة وظيفة"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
            lblStat0.Text = "إجمالي الوظائف"; lblStat1.Text = "إجمالي العدد"; lblStat2.Text = "مشغولة"; lblStat3.Text = "شاغرة"; lblStat4.Text = "الميزانية الشهرية";
            lblGridTitle.Text = "خطة العمالة";
            colCode.Header = "كود"; colDesc.Header = "الوصف الوظيفي"; colJobTitle.Header = "المسمى"; colHeadcount.Header = "العدد"; colAssigned.Header = "معيّن";
            colBudgetSal.Header = "الراتب التقديري"; colBudgetAllow.Header = "البدلات التقديرية"; colBudgetOt.Header = "الإضافي التقديري";
            colAllowTotal.Header = "إجمالي البدلات"; colContract.Header = "الساعات المعتمدة"; colBudgetTotal.Header = "الإجمالي التقديري";
            colStatus.Header = "الحالة"; colActions.Header = "";
            txtStatus.Text = "جاهز"; txtHint.Text = "💡 حدد المشروع ← أضف الوظائف المطلوبة ← حدد العدد والتكلفة التقديرية لكل وظيفة";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight;
            txtPageTitle.Text = "Manpower Planning"; txtPageSubtitle.Text = "Define required positions and budgeted cost per project";
            lblProject.Text = "🏗️ Project:"; txtAddBtn.Text = "Add Position"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
            lblStat0.Text = "Total Positions"; lblStat1.Text = "Total Headcount"; lblStat2.Text = "Filled"; lblStat3.Text = "Vacant"; lblStat4.Text = "Monthly Budget";
            lblGridTitle.Text = "Manpower Plan";
            colCode.Header = "Code"; colDesc.Header = "Position Description"; colJobTitle.Header = "Job Title"; colHeadcount.Header = "HC"; colAssigned.Header = "Asgn";
            colBudgetSal.Header = "Budget Salary"; colBudgetAllow.Header = "Budget Allowances"; colBudgetOt.Header = "Budget OT";
            colAllowTotal.Header = "Total Allowances"; colContract.Header = "Contract Hrs"; colBudgetTotal.Header = "Budget Total";
            colStatus.Header = "Status"; colActions.Header = "";
            txtStatus.Text = "Ready"; txtHint.Text = "💡 Select project → Add required positions → Set headcount & budget per position";
        }
    }
}
