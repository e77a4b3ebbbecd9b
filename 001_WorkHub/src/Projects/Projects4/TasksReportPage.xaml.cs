// =====================================================================
// 📄 TasksReportPage.xaml.cs — تقرير المهام
// المشروع: Work_Hub (WPF · .NET 10 · C#)
// =====================================================================

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects4
{
    public partial class TasksReportPage : UserControl, IThemeable
    {
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Bound to dgData once in the constructor; GenerateReport clears and refills this same
        /// instance rather than replacing it, so the binding stays valid and the grid updates as
        /// rows are added.
        /// </summary>
        private ObservableCollection<TaskReportItem> _items = new();

        public TasksReportPage()
        {
            // If the report-access gate refuses, the constructor returns here, so no Loaded
            // handler is attached, no filter lists are filled, no language or theme is applied and
            // the grid is never bound to _items.
            InitializeComponent();

            // 🔒 حماية تقرير انفرادي
            if (!PermissionGate.RequireReportAccess(this, "projects", true)) return;

            Loaded += (s, e) =>
            {
                PermissionGate.ApplyToButtons(this, "projects");
            };

            // The language and theme are copied from App before LoadCombos runs, because
            // LoadCombos and every later call read _language to pick Arabic or English columns and
            // captions.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Passes the page language to TaskReportItem before any item is built by
            // GenerateReport.
            TaskReportItem.SetLanguage(_language);
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Binding comes last, after the theme resources are set, so the first render of the
            // empty grid already uses them.
            dgData.ItemsSource = _items;
        }

        // =================================================================
        // تعبئة القوائم (مع فلاتر جديدة: مسؤول + أولوية)
        // =================================================================
        private void LoadCombos()
        {
            // Language 0 reads the Arabic name column and any other value the English one; the SQL
            // ISNULL falls back to aname when the English name is null.
            string projCol = _language == 0 ? "aname" : "ename";

            // 📁 المشاريع (أكواد نصية)
            try
            {
                // The "All" entry uses an empty key, which GenerateReport reads through
                // string.IsNullOrEmpty as "no project filter".
                var items = new List<KeyValuePair<string, string>>
                {
                    new("", _language == 0 ? "— الكل —" : "— All —")
                };
                // Each list is loaded in its own try block, so a failed query leaves only that
                // combo empty while the others still fill; newest codes come first because of
                // ORDER BY code DESC.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({projCol}, aname) AS n FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                foreach (DataRow r in dt.Rows)
                {
                    // A null code becomes "", and the shown text joins code and name, e.g. code
                    // P-01 with name Alpha gives "P-01 - Alpha".
                    string code = r["code"]?.ToString()?.Trim() ?? "";
                    items.Add(new KeyValuePair<string, string>(code, $"{code} - {r["n"]?.ToString()?.Trim()}"));
                }
                cmbProject.ItemsSource = items;
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";
                cmbProject.SelectedIndex = 0;
            }
            catch { }

            // 🚦 الحالة (ثابت)
            var statuses = new List<KeyValuePair<string, string>>
            {
                new("All",        _language == 0 ? "— الكل —" : "— All —"),
                new("Todo",       _language == 0 ? "📝 للتنفيذ" : "📝 Todo"),
                new("InProgress", _language == 0 ? "🔄 جاري"   : "🔄 Working"),
                new("Done",       _language == 0 ? "✅ مكتمل"  : "✅ Done"),
                new("Blocked",    _language == 0 ? "🔗 محظور"  : "🔗 Blocked"),
                new("OnHold",     _language == 0 ? "⏸️ متوقف"  : "⏸️ Hold")
            };
            cmbFilterStatus.ItemsSource = statuses;
            cmbFilterStatus.DisplayMemberPath = "Value";
            cmbFilterStatus.SelectedValuePath = "Key";
            cmbFilterStatus.SelectedIndex = 0;

            // 🔥 الأولوية (من task_priorities)
            try
            {
                // Like the project list, the priority "All" entry has an empty key, which
                // GenerateReport treats as "no priority filter".
                var priorities = new List<KeyValuePair<string, string>>
                {
                    new("", _language == 0 ? "— الكل —" : "— All —")
                };
                // Priorities are listed in their sort_order, and each shown entry is the icon, a
                // space and the name.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({projCol}, aname) AS n, icon FROM task_priorities WHERE is_deleted=0 ORDER BY sort_order");
                foreach (DataRow r in dt.Rows)
                {
                    priorities.Add(new KeyValuePair<string, string>(
                        r["code"]?.ToString()?.Trim() ?? "",
                        $"{r["icon"]?.ToString()?.Trim()} {r["n"]?.ToString()?.Trim()}"));
                }
                cmbFilterPriority.ItemsSource = priorities;
                cmbFilterPriority.DisplayMemberPath = "Value";
                cmbFilterPriority.SelectedValuePath = "Key";
                cmbFilterPriority.SelectedIndex = 0;
            }
            catch { }

            // 👤 المسؤول (من المهام المتوفرة)
            try
            {
                string empCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Unlike project and priority, the assignee "All" entry uses the key "All", which
                // GenerateReport compares with != "All" instead of an empty check.
                var emps = new List<KeyValuePair<string, string>>
                {
                    new("All", _language == 0 ? "— الكل —" : "— All —")
                };
                // Only people who appear as assignees on tasks that are not deleted are listed,
                // each once because of DISTINCT; the LEFT JOIN keeps an assignee code that has no
                // employees row, which then shows as "E7 - " with an empty name.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT DISTINCT t.assigned_to, ISNULL(e.{empCol}, e.full_name_en) AS n
                       FROM project_tasks t LEFT JOIN employees e ON t.assigned_to=e.emp_code
                       WHERE t.is_deleted=0 AND t.assigned_to IS NOT NULL AND t.assigned_to<>''
                       ORDER BY t.assigned_to");
                foreach (DataRow r in dt.Rows)
                {
                    emps.Add(new KeyValuePair<string, string>(
                        r["assigned_to"]?.ToString()?.Trim() ?? "",
                        $"{r["assigned_to"]?.ToString()?.Trim()} - {r["n"]?.ToString()?.Trim()}"));
                }
                cmbFilterAssigned.ItemsSource = emps;
                cmbFilterAssigned.DisplayMemberPath = "Value";
                cmbFilterAssigned.SelectedValuePath = "Key";
                cmbFilterAssigned.SelectedIndex = 0;
            }
            catch { }
        }

        // =================================================================
        // 📊 إنشاء التقرير
        // =================================================================
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        private void GenerateReport()
        {
            // The list is cleared before the try block, so a failing query leaves an empty grid
            // while the error text goes to the status bar.
            _items.Clear();
            try
            {
                string? proj     = cmbProject.SelectedValue?.ToString()?.Trim();
                // A null selection on status or assignee falls back to "All", which means no
                // filter; project and priority fall back to null, which has the same effect
                // through IsNullOrEmpty.
                string? status   = cmbFilterStatus.SelectedValue?.ToString()?.Trim() ?? "All";
                string? priority = cmbFilterPriority.SelectedValue?.ToString()?.Trim();
                string? assigned = cmbFilterAssigned.SelectedValue?.ToString()?.Trim() ?? "All";

                string projCol = _language == 0 ? "aname" : "ename";
                string empCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // The WHERE clause always excludes deleted tasks, and each chosen filter appends
                // an AND with quotes doubled and an N prefix for Unicode; e.g. project P1 and
                // status Done give "WHERE t.is_deleted=0 AND t.project_id=N'P1' AND
                // t.task_status=N'Done'".
                string where = "WHERE t.is_deleted=0";
                if (!string.IsNullOrEmpty(proj))     where += $" AND t.project_id=N'{proj.Replace("'", "''")}'";
                if (status != "All")                  where += $" AND t.task_status=N'{status.Replace("'", "''")}'";
                if (!string.IsNullOrEmpty(priority))  where += $" AND t.priority_id=N'{priority.Replace("'", "''")}'";
                if (assigned != "All")                where += $" AND t.assigned_to=N'{assigned.Replace("'", "''")}'";

                // Every join is a LEFT JOIN, so tasks with no project, assignee, priority or
                // dependency are still returned with nulls there. The self-join on project_tasks
                // as dep brings the code and status of the task this one depends on. Ordering by
                // tp.sort_order puts tasks with no priority first, because SQL Server sorts nulls
                // first in ascending order.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT t.code, t.aname, t.ename, t.task_status, t.due_date, t.estimated_hours, t.actual_hours, t.completion_pct,
                        ISNULL(proj.{projCol}, proj.aname)  AS proj_name,
                        ISNULL(e.{empCol}, e.full_name_en) AS assigned_name,
                        ISNULL(tp.{projCol}, tp.aname)      AS pri_name,
                        ISNULL(tp.icon,'')             AS pri_icon,
                        ISNULL(tp.color,'#3B82F6')     AS pri_color,
                        dep.code                       AS dep_code,
                        dep.task_status                AS dep_status
                    FROM project_tasks t
                    -- ✅ JOINs بـ code NVARCHAR
                    LEFT JOIN projects        proj ON t.project_id         = proj.code
                    LEFT JOIN employees       e    ON t.assigned_to        = e.emp_code
                    LEFT JOIN task_priorities tp   ON t.priority_id        = tp.code
                    LEFT JOIN project_tasks   dep  ON t.depends_on_task_id = dep.code
                    {where}
                    ORDER BY tp.sort_order, t.code");

                foreach (DataRow r in dt.Rows)
                {
                    // Nullable numeric and date columns are checked against DBNull before
                    // conversion; a missing due date stays null, and missing hours or completion
                    // become 0.
                    _items.Add(new TaskReportItem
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
                        DueDate = r["due_date"] != DBNull.Value ? Convert.ToDateTime(r["due_date"]) : null,
                        EstHours = r["estimated_hours"] != DBNull.Value ? Convert.ToDecimal(r["estimated_hours"]) : 0,
                        ActHours = r["actual_hours"] != DBNull.Value ? Convert.ToDecimal(r["actual_hours"]) : 0,
                        CompletionPct = r["completion_pct"] != DBNull.Value ? Convert.ToInt32(r["completion_pct"]) : 0,
                        DepCode = r["dep_code"]?.ToString()?.Trim() ?? "",
                        DepStatus = r["dep_status"]?.ToString()?.Trim() ?? "",
                    });
                }

                // The dashboard and record count are refreshed only after the list is fully built,
                // so they always describe the current filter result.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مهمة" : $"{_items.Count} tasks";
                UpdateStatus(_language == 0 ? "تم الإنشاء" : "Generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateDashboard()
        {
            txtTotal.Text = _items.Count.ToString();
            // Counts use exact status strings, so a task with any other status value, such as
            // Blocked or OnHold, adds to the total only.
            txtTodo.Text = _items.Count(x => x.TaskStatus == "Todo").ToString();
            txtWorking.Text = _items.Count(x => x.TaskStatus == "InProgress").ToString();
            txtDone.Text = _items.Count(x => x.TaskStatus == "Done").ToString();
            // A task counts as overdue only when it has a due date, its DaysLeft is negative and
            // its status is not Done.
            txtOverdue.Text = _items.Count(x => x.DueDate.HasValue && x.DaysLeft < 0 && x.TaskStatus != "Done").ToString();
            // The empty case is handled separately because Enumerable.Average throws on an empty
            // sequence. The mean is rounded with decimal Math.Round, whose default rounds halves
            // to even: 44 and 45 average 44.5 and show "44%".
            txtAvgPct.Text = _items.Count > 0 ? $"{Math.Round(_items.Average(x => (decimal)x.CompletionPct), 0)}%" : "0%";
        }

        // =================================================================
        // ℹ️ المساعدة
        // =================================================================
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the page's current language and theme, is owned by the hosting
            // window, and ShowDialog blocks until it is closed.
            var w = new TasksReportHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        // =================================================================
        // 🖨 الطباعة (9 أعمدة)
        // =================================================================
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing with no generated rows stops here with a red status and opens no
                // preview.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The report is handed to the preview through static App members, so they are all
                // reset here first; values left by an earlier print would otherwise remain until
                // overwritten.
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle is built from the dashboard's current texts, so it repeats the
                // totals and average shown on screen at the moment of printing.
                App.rep_sub_hed1 = $"{lblTotal.Text}: {txtTotal.Text} | ✅{txtDone.Text} 🔄{txtWorking.Text} 📝{txtTodo.Text} ⚠️{txtOverdue.Text} | {lblAvgPct.Text}: {txtAvgPct.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                // Nine column widths are set as relative weights (2, 6, 5, 6, 2, 2, 2, 2, 2, for a
                // total of 29), giving the project, task and assignee columns the most room.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 6; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;
                // Printed headers are read from the grid columns, so they follow the language that
                // ApplyLanguage set; the hours and dependency columns are not printed.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colProject.Header?.ToString() ?? "";
                App.rep_cols[3] = colName.Header?.ToString() ?? "";
                App.rep_cols[4] = colAssigned.Header?.ToString() ?? "";
                App.rep_cols[5] = colPriority.Header?.ToString() ?? "";
                App.rep_cols[6] = colStatus.Header?.ToString() ?? "";
                App.rep_cols[7] = colDueDate.Header?.ToString() ?? "";
                App.rep_cols[8] = colCompletion.Header?.ToString() ?? "";
                App.rep_cols[9] = colDaysLeft.Header?.ToString() ?? "";

                // Every data array is allocated one slot longer than the row count, so after the
                // loop below the final slot of each stays null.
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

                // Only data1 to data9 are filled, one per printed column, in the same order as the
                // headers; the other arrays are allocated at the same length and left empty.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].ProjectName;
                    App.data3[i] = _items[i].DisplayName;
                    App.data4[i] = _items[i].AssignedName;
                    // The priority cell joins icon and name with a space, matching how the
                    // priority combo shows entries.
                    App.data5[i] = _items[i].PriorityIcon + " " + _items[i].PriorityName;
                    App.data6[i] = _items[i].StatusDisplay;
                    App.data7[i] = _items[i].DueDateDisplay;
                    App.data8[i] = _items[i].CompletionDisplay;
                    App.data9[i] = _items[i].DaysLeftDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // The preview opens modally with the page theme, and the report title passes
                // through both App.ReportName and the constructor argument.
                var p = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                p.ApplyTheme(_isDarkMode);
                p.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Minimize only collapses this control, so it stays in memory with its filters and rows
        /// intact.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, closing goes through that window's CloseCurrentPage;
            // otherwise, if the parent is a ContentControl, clearing its Content removes the page.
            // Under any other parent the button does nothing.
            if (Window.GetWindow(this) is desktop dsk) { dsk.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // The toast is wrapped in its own try so that a failure there still lets the status
            // text and indicator update.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator turns green for success and red for failure, matching the ok flag.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // The flag is stored so that the help and print-preview windows opened later use the
            // same theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // The same set of brush keys is written in both branches, so switching theme
                // replaces every brush rather than leaving a mix from the other mode.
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
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The grid's items are refreshed so that existing rows redraw with the new brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// TB builds a new SolidColorBrush from a hex colour string on every call; a malformed
        /// string would make ColorConverter throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Language 0 switches the whole page to right-to-left along with its Arabic
                // captions; any other value uses left-to-right English.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير المهام"; txtPageSubtitle.Text = "تقرير تفصيلي لجميع المهام مع الأولويات والاعتماديات والإنجاز";
                lblGridTitle.Text = "تقرير المهام"; txtStatus.Text = "جاهز"; lblProject.Text = "📁 المشروع:";
                lblFilterStatus.Text = "🚦 الحالة:"; lblFilterPriority.Text = "🔥 الأولوية:"; lblFilterAssigned.Text = "👤 المسؤول:";
                txtGenerateBtn.Text = "إنشاء";
                lblTotal.Text = "الإجمالي"; lblTodo.Text = "للتنفيذ"; lblWorking.Text = "جاري";
                lblDone.Text = "مكتمل"; lblOverdue.Text = "متأخر"; lblAvgPct.Text = "متوسط الإنجاز";
                // The column headers set here are also what BtnPrint copies into the printed
                // report, so changing them changes the printed headers.
                colCode.Header = "الكود"; colProject.Header = "المشروع"; colName.Header = "المهمة";
                colAssigned.Header = "المسؤول"; colPriority.Header = "الأولوية"; colStatus.Header = "الحالة";
                colDueDate.Header = "الاستحقاق"; colHours.Header = "الساعات"; colCompletion.Header = "الإنجاز";
                colDep.Header = "🔗"; colDaysLeft.Header = "المتبقي";
                txtHint.Text = "💡 تقرير تفصيلي لكل مهمة: المشروع + المسؤول + الأولوية + الحالة + الاعتمادية + الإنجاز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Tasks Report"; txtPageSubtitle.Text = "Detailed task report with priorities, dependencies and progress";
                lblGridTitle.Text = "Tasks Report"; txtStatus.Text = "Ready"; lblProject.Text = "📁 Project:";
                lblFilterStatus.Text = "🚦 Status:"; lblFilterPriority.Text = "🔥 Priority:"; lblFilterAssigned.Text = "👤 Assigned:";
                txtGenerateBtn.Text = "Generate";
                lblTotal.Text = "Total"; lblTodo.Text = "Todo"; lblWorking.Text = "Working";
                lblDone.Text = "Done"; lblOverdue.Text = "Overdue"; lblAvgPct.Text = "Avg Progress";
                colCode.Header = "Code"; colProject.Header = "Project"; colName.Header = "Task";
                colAssigned.Header = "Assigned"; colPriority.Header = "Priority"; colStatus.Header = "Status";
                colDueDate.Header = "Due"; colHours.Header = "Hours"; colCompletion.Header = "Progress";
                colDep.Header = "🔗"; colDaysLeft.Header = "Left";
                txtHint.Text = "💡 Detailed per task: project + assigned + priority + status + dependency + progress";
            }
        }
    }
}
