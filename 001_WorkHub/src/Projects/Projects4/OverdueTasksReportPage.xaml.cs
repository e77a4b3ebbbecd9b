/*
 * Builds a report of overdue project tasks: tasks not deleted, with a due date before today and a
 * status other than Done, optionally narrowed by project and assignee. The constructor fills both
 * filter combos and sets language and theme. On Generate, one joined SQL query refills the
 * observable collection that the grid is bound to, and then five summary counters are computed
 * from it. Print copies the current rows, grid headers and counters into static report fields on
 * App before opening a modal preview, so it reflects the last generated result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Data;
using Work_Hub.Interfaces;
namespace Work_Hub.Projects.Projects4
{
    public partial class OverdueTasksReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language selector used everywhere below: 0 picks Arabic texts, right-to-left layout and
        /// the aname/full_name_ar columns, and any other value picks English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Bound to the grid once in the constructor and then only cleared and refilled, so the
        /// grid follows each regeneration without rebinding.
        /// </summary>
        private ObservableCollection<OverdueTaskItem> _items = new ObservableCollection<OverdueTaskItem>();

        public OverdueTasksReportPage()
        {
            InitializeComponent();
            // If the report-access check fails, the constructor returns here and skips the
            // language, combo, theme and ItemsSource setup below.
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "projects", true)) return;
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "projects");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Set before any OverdueTaskItem is created so rows built by GenerateReport pick up
            // the current language.
            OverdueTaskItem.SetLanguage(_language);
            // Combos are filled before ApplyLanguage, and both run before the grid gets its
            // ItemsSource.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
        }

        private void LoadCombos()
        {
            // Localized name column for projects; the ISNULL below falls back to aname when the
            // English name is null.
            string nameCol = _language == 0 ? "aname" : "ename";
            try
            {
                // The first entry has an empty key, and GenerateReport treats an empty project
                // value as "no project filter".
                var projects = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT code, ISNULL(" + nameCol + ", aname) AS n FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                    projects.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["code"]?.ToString()?.Trim() + " - " + r["n"]?.ToString()?.Trim()));
                cmbProject.ItemsSource = projects;
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";
                cmbProject.SelectedIndex = 0;
            }
            catch { }
            try
            {
                string empCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // This combo's "all" entry uses the key "All" rather than an empty string, and
                // GenerateReport compares against exactly that word.
                var assigned = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("All", _language == 0 ? "— الكل —" : "— All —") };
                // Lists only assignees that appear on non-deleted tasks, not all employees; the
                // LEFT JOIN keeps an assignee code even when no employee row matches, and its name
                // part is then empty.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT DISTINCT t.assigned_to, ISNULL(e." + empCol + ", e.full_name_en) AS n FROM project_tasks t LEFT JOIN employees e ON t.assigned_to=e.emp_code WHERE t.is_deleted=0 AND t.assigned_to IS NOT NULL AND t.assigned_to<>'' ORDER BY t.assigned_to").Rows)
                    assigned.Add(new KeyValuePair<string, string>(r["assigned_to"]?.ToString()?.Trim() ?? "", r["assigned_to"]?.ToString()?.Trim() + " - " + r["n"]?.ToString()?.Trim()));
                cmbFilterAssigned.ItemsSource = assigned;
                cmbFilterAssigned.DisplayMemberPath = "Value";
                cmbFilterAssigned.SelectedValuePath = "Key";
                cmbFilterAssigned.SelectedIndex = 0;
            }
            catch { }
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        private void GenerateReport()
        {
            // Cleared before the try, so a failed query leaves an empty grid or only the rows
            // added before the failure; in that case the counters and record count are not
            // refreshed.
            _items.Clear();
            try
            {
                string project = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // When nothing is selected, the fallbacks "" and "All" mean no filter, matching
                // the first entries of each combo.
                string assigned = cmbFilterAssigned.SelectedValue?.ToString()?.Trim() ?? "All";
                string nameCol = _language == 0 ? "aname" : "ename";
                string empCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Formatted as yyyy-MM-dd and compared with due_date using strict less-than, so a
                // task due today is not yet overdue.
                string today = DateTime.Today.ToString("yyyy-MM-dd");
                string where = "WHERE t.is_deleted=0 AND t.due_date < '" + today + "' AND t.task_status NOT IN ('Done')";
                // Single quotes are doubled before being put in the literal, so a code such as P'1
                // is sent as N'P''1'.
                if (!string.IsNullOrEmpty(project)) where += " AND t.project_id=N'" + project.Replace("'", "''") + "'";
                if (assigned != "All") where += " AND t.assigned_to=N'" + assigned.Replace("'", "''") + "'";
                // Every join is LEFT, so a task with no project, employee, priority or dependency
                // still appears, with NULL in those columns.
                string sql = $@"
                    SELECT t.code, t.aname, t.ename, t.task_status, t.due_date, t.completion_pct,
                        ISNULL(proj.{nameCol}, proj.aname)   AS proj_name,
                        ISNULL(e.{empCol}, e.full_name_en)  AS assigned_name,
                        ISNULL(tp.{nameCol}, tp.aname)       AS pri_name,
                        ISNULL(tp.icon,'')              AS pri_icon,
                        ISNULL(tp.color,'#3B82F6')      AS pri_color,
                        dep.code                        AS dep_code,
                        dep.task_status                 AS dep_status
                    FROM project_tasks t
                    -- ✅ JOIN بـ code NVARCHAR
                    LEFT JOIN projects        proj ON t.project_id          = proj.code
                    LEFT JOIN employees       e    ON t.assigned_to         = e.emp_code
                    LEFT JOIN task_priorities tp   ON t.priority_id         = tp.code
                    LEFT JOIN project_tasks   dep  ON t.depends_on_task_id  = dep.code
                    {where}
                    ORDER BY t.due_date ASC";
                // Rows with a NULL due_date cannot pass the less-than filter, so
                // Convert.ToDateTime always gets a value here.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(sql).Rows)
                {
                    // Missing texts become empty strings, the priority color falls back to #3B82F6
                    // as in the SQL, and a NULL completion_pct becomes 0.
                    _items.Add(new OverdueTaskItem
                    {
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        NameAr = r["aname"]?.ToString()?.Trim() ?? "",
                        NameEn = r["ename"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["proj_name"]?.ToString()?.Trim() ?? "",
                        AssignedName = r["assigned_name"]?.ToString()?.Trim() ?? "",
                        PriorityName = r["pri_name"]?.ToString()?.Trim() ?? "",
                        PriorityIcon = r["pri_icon"]?.ToString()?.Trim() ?? "",
                        PriorityColor = r["pri_color"]?.ToString()?.Trim() ?? "#3B82F6",
                        TaskStatus = r["task_status"]?.ToString()?.Trim() ?? "",
                        DueDate = Convert.ToDateTime(r["due_date"]),
                        CompletionPct = r["completion_pct"] != DBNull.Value ? Convert.ToInt32(r["completion_pct"]) : 0,
                        DepCode = r["dep_code"]?.ToString()?.Trim() ?? "",
                        DepStatus = r["dep_status"]?.ToString()?.Trim() ?? ""
                    });
                }
                // The counters are recomputed only after the collection is fully refilled.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مهمة متأخرة" : $"{_items.Count} overdue tasks";
                UpdateStatus(_language == 0 ? "تم الإنشاء" : "Generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Works only on the rows in memory, so the counters always match what the grid shows after
        /// a generate.
        /// </summary>
        private void UpdateDashboard()
        {
            txtTotalOverdue.Text = _items.Count.ToString();
            // Counts a row as critical when its priority name contains the Arabic or English word
            // for critical or high, in either language.
            txtCritical.Text = _items.Count(x => x.PriorityName.Contains("حرجة") || x.PriorityName.Contains("Critical") || x.PriorityName.Contains("عالية") || x.PriorityName.Contains("High")).ToString();
            // Math.Round on a decimal rounds halves to even: days late 2 and 3 average 2.5, shown
            // as 2, while 3, 4 and 6 average about 4.33, shown as 4.
            txtAvgDaysLate.Text = _items.Count > 0 ? Math.Round(_items.Average(x => (decimal)x.DaysLate), 0).ToString() : "0";
            // && binds tighter than ||, so a row counts when its status is Blocked, or when it has
            // a dependency whose status is not Done.
            txtBlocked.Text = _items.Count(x => x.TaskStatus == "Blocked" || x.HasDep && x.DepStatus != "Done").ToString();
            // Guarded by Count > 0 because Average throws on an empty sequence; an empty report
            // shows "0%".
            txtAvgPct.Text = _items.Count > 0 ? $"{Math.Round(_items.Average(x => (decimal)x.CompletionPct), 0)}%" : "0%";
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the page's current language and theme, and is owned by the
            // hosting window while it runs modally.
            var help = new Work_Hub.Windows.OverdueTasksHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing is refused when nothing has been generated, so the preview never opens
                // with empty arrays.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subheader reuses the dashboard labels and values, so it carries the numbers
                // from the last Generate in the current language.
                App.rep_sub_hed1 = $"⚠️ {txtTotalOverdue.Text} | {lblCritical.Text}: {txtCritical.Text} | {lblAvgDaysLate.Text}: {txtAvgDaysLate.Text} | {lblBlocked.Text}: {txtBlocked.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Report layout fields on App are shared by all reports, so widths, headers and
                // label slots are reset before this report sets its own.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Column widths 2,5,6,6,2,2,2,2,2 (total 29) give project, task name and assignee
                // the most room.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 6; App.rep_cols_w[4] = 6;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;
                // Headers come from the grid columns, which ApplyLanguage has set, so the printed
                // headers follow the chosen language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colProject.Header?.ToString() ?? "";
                App.rep_cols[3] = colName.Header?.ToString() ?? "";
                App.rep_cols[4] = colAssigned.Header?.ToString() ?? "";
                App.rep_cols[5] = colPriority.Header?.ToString() ?? "";
                App.rep_cols[6] = colDueDate.Header?.ToString() ?? "";
                App.rep_cols[7] = colDaysLate.Header?.ToString() ?? "";
                App.rep_cols[8] = colCompletion.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";
                // Each array has one slot more than the number of rows; the loop below fills only
                // indexes 0 to Count-1, so the last slot stays null.
                int count = _items.Count + 1;
                App.data1 = new string[count]; App.data2 = new string[count]; App.data3 = new string[count];
                App.data4 = new string[count]; App.data5 = new string[count]; App.data6 = new string[count];
                App.data7 = new string[count]; App.data8 = new string[count]; App.data9 = new string[count];
                App.data10 = new string[count]; App.data11 = new string[count]; App.data12 = new string[count];
                App.data13 = new string[count]; App.data14 = new string[count]; App.data15 = new string[count];
                App.data16 = new string[count]; App.data17 = new string[count]; App.data18 = new string[count];
                App.data19 = new string[count]; App.data20 = new string[count]; App.data21 = new string[count];
                App.data22 = new string[count]; App.data23 = new string[count]; App.data24 = new string[count];
                App.data25 = new string[count]; App.data26 = new string[count];
                App.datasignature1 = new string[count]; App.datasignature2 = new string[count]; App.datasignature3 = new string[count];
                App.datasignature4 = new string[count]; App.datasignature5 = new string[count]; App.datasignature6 = new string[count];
                App.datasignature7 = new string[count]; App.datasignature8 = new string[count]; App.datasignature9 = new string[count];
                App.datasignature10 = new string[count]; App.datasignature11 = new string[count]; App.datasignature12 = new string[count];
                App.datasignature13 = new string[count]; App.datasignature14 = new string[count];
                App.datalast1 = new string[count]; App.datalast2 = new string[count]; App.datalast3 = new string[count];
                App.datalast4 = new string[count]; App.datalast5 = new string[count]; App.datalast6 = new string[count];
                App.datalast7 = new string[count]; App.datalast8 = new string[count]; App.datalast9 = new string[count];
                App.datalast10 = new string[count]; App.datalast11 = new string[count]; App.datalast12 = new string[count];
                App.datalast13 = new string[count]; App.datalast14 = new string[count];
                App.data_back_color = new System.Drawing.Color[count]; App.data_Fore_color = new System.Drawing.Color[count];
                // Only data1 to data9 are filled, one per printed column in the header order
                // above; the other data, signature and last arrays are just allocated empty at the
                // same size.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].ProjectName;
                    App.data3[i] = _items[i].DisplayName;
                    App.data4[i] = _items[i].AssignedName;
                    App.data5[i] = _items[i].PriorityIcon + " " + _items[i].PriorityName;
                    App.data6[i] = _items[i].DueDateDisplay;
                    App.data7[i] = _items[i].DaysLateDisplay;
                    App.data8[i] = _items[i].CompletionDisplay;
                    App.data9[i] = _items[i].StatusDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // Runs modally, so the App fields set above stay as they are while the preview
                // reads them.
                Work_Hub.Tools.PrintPreviewWindow preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its state and rows stay in place.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window, that window closes the page; otherwise the page removes
            // itself from its ContentControl parent.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (this.Parent is ContentControl c) c.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored so the status text and indicator below still update.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green for success, red for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces brush entries in this control's own Resources, so only elements inside the page
        /// change, and stores the mode so dialogs opened later use it.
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
                Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // Refresh re-renders the grid rows so row and alternate-row brushes take the new
            // colors.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex string each call; an invalid string would make
        /// ColorConverter throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the layout direction and every label, button and column header; the column headers
        /// set here are later read by BtnPrint_Click.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // The Arabic texts use right-to-left layout, which also mirrors the grid's column
                // order.
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "المهام المتأخرة"; txtPageSubtitle.Text = "المهام التي تجاوزت تاريخ الاستحقاق ولم تكتمل بعد";
                lblGridTitle.Text = "المهام المتأخرة"; txtStatus.Text = "جاهز";
                lblProject.Text = "📁 المشروع:"; lblFilterAssigned.Text = "👤 المسؤول:";
                txtGenerateBtn.Text = "إنشاء";
                lblTotalOverdue.Text = "متأخرة"; lblCritical.Text = "حرجة/عالية"; lblAvgDaysLate.Text = "متوسط التأخر (يوم)";
                lblBlocked.Text = "محظورة"; lblAvgPct.Text = "متوسط الإنجاز";
                colCode.Header = "الكود"; colProject.Header = "المشروع"; colName.Header = "المهمة";
                colAssigned.Header = "المسؤول"; colPriority.Header = "الأولوية"; colDueDate.Header = "الاستحقاق";
                colDaysLate.Header = "أيام التأخر"; colCompletion.Header = "الإنجاز"; colStatus.Header = "الحالة"; colDep.Header = "🔗";
                txtHint.Text = "💡 مرتب حسب أيام التأخر تنازلياً | 🔴 >14 يوم خطير | 🟠 7-14 يوم تحذير | 🟡 1-6 أيام بسيط";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Overdue Tasks"; txtPageSubtitle.Text = "Tasks past due date that are not yet completed";
                lblGridTitle.Text = "Overdue Tasks"; txtStatus.Text = "Ready";
                lblProject.Text = "📁 Project:"; lblFilterAssigned.Text = "👤 Assigned:";
                txtGenerateBtn.Text = "Generate";
                lblTotalOverdue.Text = "Overdue"; lblCritical.Text = "Critical/High"; lblAvgDaysLate.Text = "Avg Days Late";
                lblBlocked.Text = "Blocked"; lblAvgPct.Text = "Avg Progress";
                colCode.Header = "Code"; colProject.Header = "Project"; colName.Header = "Task";
                colAssigned.Header = "Assigned"; colPriority.Header = "Priority"; colDueDate.Header = "Due";
                colDaysLate.Header = "Days Late"; colCompletion.Header = "Progress"; colStatus.Header = "Status"; colDep.Header = "🔗";
                txtHint.Text = "💡 Sorted by days late desc | 🔴 >14d critical | 🟠 7-14d warning | 🟡 1-6d minor";
            }
        }
    }
}
