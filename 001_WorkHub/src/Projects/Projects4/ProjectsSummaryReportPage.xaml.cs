/*
 * Builds a filtered summary report of projects for display, on-screen totals and printing. The
 * constructor checks report access for "projects", then fills the category and status filter
 * lists, sets the texts and theme, and binds the grid to one observable collection. Generating
 * runs one query that joins each project to its category, status and manager and counts phases,
 * team, tasks and hours per project, then refills that collection and recomputes the dashboard
 * tiles from it. Printing copies the collection and the tile texts into static App report fields
 * and then opens a preview, so a report must be generated first.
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
using static Work_Hub.Services.PermissionGate;

namespace Work_Hub.Projects.Projects4
{
    public partial class ProjectsSummaryReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once from App.Language in the constructor; 0 selects Arabic column names and texts,
        /// and any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// The grid is bound to this collection once, so GenerateReport clears and refills it in
        /// place rather than replacing it; the dashboard and printing also read from it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ProjectSummaryItem> _items = new();

        public ProjectsSummaryReportPage()
        {
            InitializeComponent();
            // 🔒 الصلاحيات — فتح صفحة التقارير
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "projects", true)) return;
            // 🔒 الصلاحيات — الأزرار والعناصر
            Loaded += (_, _) => ApplyToButtons(this, "projects");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Passed to the item type before any item is created or bound.
            ProjectSummaryItem.SetLanguage(_language);
            LoadCombos(); ApplyLanguage(); ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
        }

        private void LoadCombos()
        {
            // Chosen only from two fixed literals, so the column name placed into the SQL depends
            // on the language alone.
            string col = _language == 0 ? "aname" : "ename";
            try
            {
                // The first entry has an empty key and means "no filter": GenerateReport adds no
                // condition for an empty value, and SelectedIndex 0 makes it the default.
                var data = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— الكل —" : "— All —") };
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT code, {col} AS n FROM project_categories WHERE is_active=1 AND is_deleted=0 ORDER BY {col}").Rows)
                    data.Add(new(r["code"]?.ToString()?.Trim() ?? "", r["n"]?.ToString()?.Trim() ?? ""));
                cmbFilterCategory.ItemsSource = data; cmbFilterCategory.DisplayMemberPath = "Value"; cmbFilterCategory.SelectedValuePath = "Key"; cmbFilterCategory.SelectedIndex = 0;
            }
            catch { }
            // Statuses load in their own try, so a failed category query does not stop them; if
            // this query fails the combo has no items and its null SelectedValue is read as "no
            // filter".
            try
            {
                var data = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— الكل —" : "— All —") };
                // Statuses are ordered by sort_order, unlike categories, which are ordered by
                // name.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT code, {col} AS n FROM project_statuses WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order").Rows)
                    data.Add(new(r["code"]?.ToString()?.Trim() ?? "", r["n"]?.ToString()?.Trim() ?? ""));
                cmbFilterStatus.ItemsSource = data; cmbFilterStatus.DisplayMemberPath = "Value"; cmbFilterStatus.SelectedValuePath = "Key"; cmbFilterStatus.SelectedIndex = 0;
            }
            catch { }
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        private void GenerateReport()
        {
            // Cleared before the try: if the query fails, the grid keeps only the rows added so
            // far, while the tiles and record count keep their previous values because
            // UpdateDashboard is never reached.
            _items.Clear();
            try
            {
                // A missing selection or a null SelectedValue becomes "", which skips the filter.
                string flt = cmbFilterCategory.SelectedValue?.ToString()?.Trim() ?? "";
                string flt2 = cmbFilterStatus.SelectedValue?.ToString()?.Trim() ?? "";
                string colCat = _language == 0 ? "aname" : "ename";
                string colSt = _language == 0 ? "aname" : "ename";
                // The SQL falls back to full_name_en when the localized name is NULL; with no
                // matching employee both are NULL, and DBNull.ToString() gives "".
                string colMgr = _language == 0 ? "full_name_ar" : "full_name_en";

                // Soft-deleted projects are excluded every time, and each filter is appended with
                // AND. Single quotes are doubled inside the N'' literal, so a code O'X becomes
                // N'O''X'.
                string where = "WHERE p.is_deleted=0";
                if (!string.IsNullOrEmpty(flt)) where += " AND p.category_id=N'" + flt.Replace("'", "''") + "'";
                if (!string.IsNullOrEmpty(flt2)) where += " AND p.status_id=N'" + flt2.Replace("'", "''") + "'";

                // LEFT JOINs keep projects that have no matching category, status or manager;
                // ISNULL turns those into '' or the fallback color. The counts and sums are
                // correlated subqueries per project, and the sums are wrapped in ISNULL so a
                // project with no tasks gives 0 instead of NULL, which Convert.ToDecimal could not
                // take.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"
                    SELECT p.code, p.aname, p.ename, p.end_date, p.completion_pct,
                        ISNULL(pc.{colCat},'')              AS cat_name,
                        ISNULL(ps.{colSt},'')              AS st_name,
                        ISNULL(ps.color,'#64748B')      AS st_color,
                        ISNULL(e.{colMgr}, e.full_name_en)  AS mgr_name,
                        -- ✅ Subqueries: project_id=p.code NVARCHAR
                        (SELECT COUNT(*) FROM project_phases ph WHERE ph.project_id=p.code AND ph.is_deleted=0)                            AS phases_count,
                        (SELECT COUNT(*) FROM project_team   pt2 WHERE pt2.project_id=p.code AND pt2.is_deleted=0)                         AS team_count,
                        (SELECT COUNT(*) FROM project_tasks  t   WHERE t.project_id=p.code AND t.is_deleted=0)                             AS tasks_total,
                        (SELECT COUNT(*) FROM project_tasks  t   WHERE t.project_id=p.code AND t.task_status='Done' AND t.is_deleted=0)    AS tasks_done,
                        ISNULL((SELECT SUM(t.estimated_hours) FROM project_tasks t WHERE t.project_id=p.code AND t.is_deleted=0),0)        AS est_hours,
                        ISNULL((SELECT SUM(t.actual_hours)    FROM project_tasks t WHERE t.project_id=p.code AND t.is_deleted=0),0)        AS act_hours
                    FROM projects p
                    -- ✅ JOINs بـ code NVARCHAR
                    LEFT JOIN project_categories pc ON p.category_id  = pc.code
                    LEFT JOIN project_statuses   ps ON p.status_id    = ps.code
                    LEFT JOIN employees          e  ON p.manager_code = e.emp_code
                    {where}
                    ORDER BY p.code DESC").Rows)
                {
                    // A NULL end_date gives a null EndDate and a NULL completion_pct gives 0. The
                    // COUNT and ISNULL columns are never NULL, so converting them directly is
                    // fine.
                    _items.Add(new ProjectSummaryItem
                    {
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        NameAr = r["aname"]?.ToString()?.Trim() ?? "", NameEn = r["ename"]?.ToString()?.Trim() ?? "",
                        EndDate = r["end_date"] != DBNull.Value ? Convert.ToDateTime(r["end_date"]) : null,
                        CompletionPct = r["completion_pct"] != DBNull.Value ? Convert.ToInt32(r["completion_pct"]) : 0,
                        CategoryName = r["cat_name"]?.ToString()?.Trim() ?? "", StatusName = r["st_name"]?.ToString()?.Trim() ?? "",
                        StatusColor = r["st_color"]?.ToString()?.Trim() ?? "#64748B", ManagerName = r["mgr_name"]?.ToString()?.Trim() ?? "",
                        PhasesCount = Convert.ToInt32(r["phases_count"]), TeamCount = Convert.ToInt32(r["team_count"]),
                        TasksTotal = Convert.ToInt32(r["tasks_total"]), TasksDone = Convert.ToInt32(r["tasks_done"]),
                        EstHours = Convert.ToDecimal(r["est_hours"]), ActHours = Convert.ToDecimal(r["act_hours"]),
                    });
                }
                // Tiles are recomputed only after every row has loaded successfully.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مشروع" : $"{_items.Count} projects";
                UpdateStatus(_language == 0 ? "تم الإنشاء" : "Generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateDashboard()
        {
            txtTotal.Text = _items.Count.ToString();
            // Projects are classified by substring matches on the localized status name, in both
            // languages. A name containing "Completed" counts as completed; "Cancelled" counts as
            // neither active nor completed; an empty status name counts as active.
            txtActive.Text = _items.Count(x => !x.StatusName.Contains("مكتمل") && !x.StatusName.Contains("Completed") && !x.StatusName.Contains("ملغي") && !x.StatusName.Contains("Cancelled")).ToString();
            txtCompleted.Text = _items.Count(x => x.StatusName.Contains("مكتمل") || x.StatusName.Contains("Completed")).ToString();
            // Overdue needs an end date, a negative DaysLeft, and a status that is neither
            // completed nor cancelled, checked with the same substrings as Active.
            txtOverdue.Text = _items.Count(x => x.EndDate.HasValue && x.DaysLeft < 0 && !x.StatusName.Contains("مكتمل") && !x.StatusName.Contains("Completed") && !x.StatusName.Contains("ملغي") && !x.StatusName.Contains("Cancelled")).ToString();
            txtTotalTasks.Text = _items.Sum(x => x.TasksTotal).ToString();
            // The count check avoids Average, which throws on an empty sequence. Math.Round on a
            // decimal rounds midpoints to even by default, so 62.5 shows as "62%" and 63.5 as
            // "64%".
            txtAvgCompletion.Text = _items.Count > 0 ? $"{Math.Round(_items.Average(x => (decimal)x.CompletionPct), 0)}%" : "0%";
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window takes the current language and theme, is owned by the host window,
            // and blocks until it is closed.
            var h = new ProjectsSummaryHelpWindow(_language); h.ApplyTheme(_isDarkMode);
            h.Owner = Window.GetWindow(this); h.ShowDialog();
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing is refused until a generated report has at least one row.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // Built from the label and tile texts, so the subheader shows the last generation
                // in the current language.
                App.rep_sub_hed1 = $"{lblTotal.Text}: {txtTotal.Text} | {lblActive.Text}: {txtActive.Text} | {lblCompleted.Text}: {txtCompleted.Text} | {lblOverdue.Text}: {txtOverdue.Text} | {lblAvgCompletion.Text}: {txtAvgCompletion.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // The App report fields are static and shared, so they are reset here before this
                // report fills them; otherwise values left by the previously printed report would
                // carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "1";
                // Widths for the nine printed columns; column 2 (the project name) is the widest
                // at 5, followed by the manager column at 4.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 1.5; App.rep_cols_w[4] = 1.5; App.rep_cols_w[5] = 4; App.rep_cols_w[6] = 1.5; App.rep_cols_w[7] = 1.5; App.rep_cols_w[8] = 1.5; App.rep_cols_w[9] = 1.5;
                // Headers are copied from the grid columns, so the printout uses the current
                // language. The category, end date and team columns are not printed.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colName.Header?.ToString() ?? ""; App.rep_cols[3] = colStatus.Header?.ToString() ?? "";
                App.rep_cols[4] = colPhases.Header?.ToString() ?? ""; App.rep_cols[5] = colManager.Header?.ToString() ?? ""; App.rep_cols[6] = colTasks.Header?.ToString() ?? "";
                App.rep_cols[7] = colHours.Header?.ToString() ?? ""; App.rep_cols[8] = colCompletion.Header?.ToString() ?? ""; App.rep_cols[9] = colDaysLeft.Header?.ToString() ?? "";
                // One slot larger than the row count, and only indices 0..Count-1 are filled: 3
                // projects give arrays of 4 whose last slot stays null.
                int rc = _items.Count + 1;
                // All 26 data arrays and the signature and last-row arrays are reallocated, so no
                // rows from an earlier report remain. Only data1 to data9 are filled below.
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc]; App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc]; App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc]; App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc]; App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc]; App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc]; App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc]; App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc]; App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc]; App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc]; App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc]; App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc]; App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc]; App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc]; App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];
                // Row i fills data1..data9 in the same order as rep_cols 1..9, using the items'
                // display strings.
                for (int i = 0; i < _items.Count; i++) { 
                    App.data1[i] = _items[i].Code; App.data2[i] = _items[i].DisplayName; App.data3[i] = _items[i].StatusName; 
                    App.data4[i] = _items[i].PhasesDisplay; App.data5[i] = _items[i].ManagerName; App.data6[i] = _items[i].TasksDisplay; 
                    App.data7[i] = _items[i].HoursDisplay; App.data8[i] = _items[i].CompletionDisplay; App.data9[i] = _items[i].DaysLeftDisplay; }
                App.ReportName = txtPageTitle.Text;
                // The preview reads the App fields set above, so they must be complete before it
                // is created.
                var pp = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pp.ApplyTheme(_isDarkMode); pp.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its items and filters stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the host closes the page; otherwise the page detaches itself
            // from a ContentControl parent. With neither, nothing happens.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator still update.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green for success and red for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Stores the mode so dialogs opened later (help, print preview) use the same theme. The
        /// brushes are swapped in the page's Resources, and the grid is refreshed so existing rows
        /// render again.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush; an invalid string throws from
        /// ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Called only from the constructor. Arabic also switches the whole page to
            // right-to-left, and both branches reset the status text to "ready".
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "ملخص المشاريع"; txtPageSubtitle.Text = "نظرة شاملة على كل المشاريع: الحالة، التقدم، المهام، التأخر";
                lblGridTitle.Text = "ملخص المشاريع"; txtStatus.Text = "جاهز";
                lblFilterCategory.Text = "📂 التصنيف:"; lblFilterStatus.Text = "🚦 الحالة:"; txtGenerateBtn.Text = "إنشاء";
                lblTotal.Text = "المشاريع"; lblActive.Text = "نشط"; lblCompleted.Text = "مكتمل"; lblOverdue.Text = "متأخر"; lblTotalTasks.Text = "المهام"; lblAvgCompletion.Text = "متوسط الإنجاز";
                colCode.Header = "الكود"; colName.Header = "المشروع"; colCategory.Header = "التصنيف"; colStatus.Header = "الحالة"; colManager.Header = "المدير";
                colEndDate.Header = "النهاية"; colPhases.Header = "المراحل"; colTeam.Header = "الفريق"; colTasks.Header = "المهام"; colHours.Header = "الساعات"; colCompletion.Header = "الإنجاز"; colDaysLeft.Header = "المتبقي";
                txtHint.Text = "💡 ملخص شامل: المراحل + الفريق + المهام (منجز/إجمالي) + الساعات (فعلي/مقدر) + الإنجاز + التأخر";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Projects Summary"; txtPageSubtitle.Text = "Overview of all projects: status, progress, tasks, overdue";
                lblGridTitle.Text = "Projects Summary"; txtStatus.Text = "Ready";
                lblFilterCategory.Text = "📂 Category:"; lblFilterStatus.Text = "🚦 Status:"; txtGenerateBtn.Text = "Generate";
                lblTotal.Text = "Projects"; lblActive.Text = "Active"; lblCompleted.Text = "Completed"; lblOverdue.Text = "Overdue"; lblTotalTasks.Text = "Tasks"; lblAvgCompletion.Text = "Avg Completion";
                colCode.Header = "Code"; colName.Header = "Project"; colCategory.Header = "Category"; colStatus.Header = "Status"; colManager.Header = "Manager";
                colEndDate.Header = "End"; colPhases.Header = "Phases"; colTeam.Header = "Team"; colTasks.Header = "Tasks"; colHours.Header = "Hours"; colCompletion.Header = "Progress"; colDaysLeft.Header = "Left";
                txtHint.Text = "💡 Summary: phases + team + tasks (done/total) + hours (actual/est) + progress + overdue";
            }
        }
    }
}
