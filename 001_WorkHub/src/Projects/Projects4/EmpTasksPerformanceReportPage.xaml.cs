/*
 * Builds a per-employee task performance report from project tasks, optionally limited to one
 * project, and shows it in a grid with summary totals. The constructor checks report access first.
 * It then reads language and theme from App, fills the project selector, localizes the text,
 * applies colors and binds the grid to _items. GenerateReport refills _items from one grouped
 * query, then refreshes the dashboard and status line. Printing copies the same _items, the
 * dashboard text and the grid headers into App's static report fields before opening the preview,
 * so the printout always reflects the last generated report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Linq;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Windows;
using Work_Hub.Tools;
namespace Work_Hub.Projects.Projects4;
public partial class EmpTasksPerformanceReportPage:UserControl, Work_Hub.Interfaces.IThemeable
{
    /// <summary>
    /// 0 selects Arabic text, right-to-left layout and the Arabic name columns in both queries; any
    /// other value selects English.
    /// </summary>
    private int _language;
    /// <summary>
    /// Kept so that the help and preview windows opened later get the same theme; ApplyTheme
    /// updates it.
    /// </summary>
    private bool _isDarkMode;
    /// <summary>
    /// Bound to the grid once in the constructor and only cleared and refilled afterwards, so the
    /// binding stays valid and the dashboard and print read the same rows.
    /// </summary>
    private ObservableCollection<EmpPerfItem> _items = new ObservableCollection<EmpPerfItem>();

    public EmpTasksPerformanceReportPage()
    {
        // Named controls must exist before the access check and everything below touches them.
        InitializeComponent();
        // حماية الوصول — صلاحية تقارير الشؤون الهندسية (projects)
        if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "projects", autoClose: true)) return;
        // ربط أزرار الشريط بصلاحياتها
        Loaded += (_, __) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "projects");
        // Reached only when access is granted; when it is refused the page keeps no combo items
        // and no grid binding.
        _language = App.Language; _isDarkMode = App.IsDarkMode;
        // Called before any item is built, so each item's display text follows the page language.
        EmpPerfItem.SetLanguage(_language);
        // LoadCombos and ApplyLanguage both read _language, and ApplyLanguage sets the column
        // headers that printing later copies.
        LoadCombos(); ApplyLanguage(); ApplyTheme(_isDarkMode);
        dgData.ItemsSource = _items;
    }

    private void LoadCombos()
    {
        try
        {
            // ISNULL in the query falls back to aname when the chosen column is null, so English
            // mode still shows a name for projects without one.
            string fc = _language == 0 ? "aname" : "ename";
            // The empty key stands for all projects; GenerateReport adds no project filter when
            // the selected value is empty.
            var projs = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— كل المشاريع —" : "— All Projects —") };
            // Newest codes come first by descending code. Each entry's key is the trimmed code and
            // its text is "code - name", e.g. code " P12 " with name "Tower" gives key "P12" and
            // text "P12 - Tower".
            foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT code, ISNULL({fc}, aname) AS n FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                projs.Add(new(r["code"]?.ToString()?.Trim() ?? "", $"{r["code"]?.ToString()?.Trim()} - {r["n"]?.ToString()?.Trim()}"));
            // Index 0 makes "all projects" the default. A failed query is swallowed, leaving only
            // the entries added so far.
            cmbProject.ItemsSource = projs; cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key"; cmbProject.SelectedIndex = 0;
        }
        catch { }
    }

    private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

    private void GenerateReport()
    {
        // The list is cleared before the query runs, so on failure the grid is empty while the
        // dashboard keeps its previous totals, because UpdateDashboard is not reached.
        _items.Clear();
        try
        {
            string whP = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
            string nameExpr = _language == 0 ? "full_name_ar" : "full_name_en";
            // Overdue means due strictly before this date and not Done, so a task due today is not
            // yet counted as overdue.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // Single quotes are doubled inside the literal; with no project selected the fragment
            // is empty and all projects are included.
            string projF = !string.IsNullOrEmpty(whP) ? $"AND t.project_id=N'{whP.Replace("'", "''")}'" : "";

            var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT
                        t.assigned_to                                                                        AS emp_code,
                        ISNULL(e.{nameExpr}, e.full_name_en)                                                      AS emp_name,
                        COUNT(DISTINCT t.project_id)                                                         AS projects_count,
                        COUNT(*)                                                                              AS tasks_total,
                        SUM(CASE WHEN t.task_status='Done'                                   THEN 1 ELSE 0 END) AS tasks_done,
                        SUM(CASE WHEN t.task_status='InProgress'                             THEN 1 ELSE 0 END) AS tasks_working,
                        SUM(CASE WHEN t.due_date < '{today}' AND t.task_status <> 'Done'     THEN 1 ELSE 0 END) AS tasks_overdue,
                        ISNULL(SUM(t.estimated_hours), 0)                                                    AS est_hours,
                        ISNULL(SUM(t.actual_hours),    0)                                                    AS act_hours,
                        AVG(t.completion_pct)                                                                AS avg_completion
                    FROM project_tasks t
                    LEFT JOIN employees e ON t.assigned_to = e.emp_code
                    WHERE t.is_deleted=0 AND t.assigned_to IS NOT NULL AND t.assigned_to <> '' {projF}
                    GROUP BY t.assigned_to, e.{nameExpr}, e.full_name_en
                    ORDER BY tasks_done DESC, tasks_total DESC");

            // A null name becomes an empty string. avg_completion is null when every task's
            // percentage is null and is then shown as 0; a fractional average is rounded by
            // Convert.ToInt32.
            foreach (DataRow r in dt.Rows)
                _items.Add(new EmpPerfItem
                {
                    EmpCode = r["emp_code"]?.ToString()?.Trim() ?? "",
                    EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                    ProjectsCount = Convert.ToInt32(r["projects_count"]),
                    TasksTotal = Convert.ToInt32(r["tasks_total"]),
                    TasksDone = Convert.ToInt32(r["tasks_done"]),
                    TasksWorking = Convert.ToInt32(r["tasks_working"]),
                    TasksOverdue = Convert.ToInt32(r["tasks_overdue"]),
                    EstHours = Convert.ToDecimal(r["est_hours"]),
                    ActHours = Convert.ToDecimal(r["act_hours"]),
                    AvgCompletion = r.IsNull("avg_completion") ? 0 : Convert.ToInt32(r["avg_completion"])
                });

            // Runs only after all rows are added, so the totals and the count match the grid.
            UpdateDashboard();
            txtRecordsCount.Text = _language == 0 ? $"{_items.Count} موظف" : $"{_items.Count} employees";
            UpdateStatus(_language == 0 ? "تم الإنشاء" : "Generated", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    private void UpdateDashboard()
    {
        txtTotalEmps.Text = _items.Count.ToString();
        // Totals are sums of the per-employee values, so they equal the task counts across all
        // included employees.
        txtTotalTasks.Text = _items.Sum(x => x.TasksTotal).ToString();
        txtTotalDone.Text = _items.Sum(x => x.TasksDone).ToString();
        txtTotalOverdue.Text = _items.Sum(x => x.TasksOverdue).ToString();
        // This is the mean of the per-employee averages, so each employee weighs the same whatever
        // their task count; 80 and 40 give 60%. Math.Round on a decimal rounds halves to even, so
        // 62.5 shows as 62%. The count check avoids Average throwing on an empty list.
        txtAvgCompletion.Text = _items.Count > 0 ? $"{Math.Round(_items.Average(x => (decimal)x.AvgCompletion), 0)}%" : "0%";
    }

    private void BtnHelp_Click(object s, RoutedEventArgs e)
    {
        // The help window gets the current language and theme and is modal, owned by the hosting
        // window.
        var w = new EmpTasksPerfHelpWindow(_language);
        w.ApplyTheme(_isDarkMode);
        w.Owner = Window.GetWindow(this);
        w.ShowDialog();
    }

    private void BtnPrint_Click(object s, RoutedEventArgs e)
    {
        try
        {
            // Printing needs generated rows; with none it only reports the status.
            if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
            // The title and sub-header come from the on-screen text, so they show the totals of
            // the last generation in the current language.
            App.rep_hed1 = txtPageTitle.Text;
            App.rep_sub_hed1 = $"👥 {txtTotalEmps.Text} | 📋 {txtTotalTasks.Text} | ✅ {txtTotalDone.Text} | ⚠️ {txtTotalOverdue.Text} | 📈 {txtAvgCompletion.Text}";
            App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
            // App's report fields are static and persist between print calls, so every width,
            // height, label and column slot this layout touches is reset before the nine used
            // columns are set.
            for (int wi = 1; wi <= 9; wi++)
                App.rep_cols_w[wi] = 0;
            for (int wi = 0; wi <= 20; wi++)
            {
                App.ssrep_cols_w[wi] = 0;
                App.ssrep_cols_h[wi] = -30;
                App.srep_cols[wi] = "";
            }
            for (int i = 0; i <= 2; i++)
            {
                App.rep_cols_l[i] = 0;
                App.rep_cols_wl[i] = 0;
                App.rep_cols_l2[i] = 0;
                App.rep_cols_wl2[i] = 0;
            }
            for (int i = 1; i <= 9; i++)
                App.rep_cols_h[i] = 0;
            for (int i = 10; i <= 26; i++)
            {
                App.rep_cols_h[i] = -10;
                App.rep_cols_w[i] = 0;
            }
            App.doc_orin = "1";
            // Widths for printed columns 1 to 9 in the same order as the headers and data below;
            // the name column gets the widest share.
            App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 1.5; App.rep_cols_w[4] = 1.5;
            App.rep_cols_w[5] = 1.5; App.rep_cols_w[6] = 1.5; App.rep_cols_w[7] = 1.5; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 1.5;

            // Headers are read from the grid, so they follow ApplyLanguage. The projects and
            // average-progress columns are not printed.
            App.rep_cols[1] = colEmpCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
            App.rep_cols[3] = colTotal.Header?.ToString() ?? ""; App.rep_cols[4] = colDone.Header?.ToString() ?? "";
            App.rep_cols[5] = colWorking.Header?.ToString() ?? ""; App.rep_cols[6] = colOverdue.Header?.ToString() ?? "";
            App.rep_cols[7] = colCompletionRate.Header?.ToString() ?? ""; App.rep_cols[8] = colHours.Header?.ToString() ?? "";
            App.rep_cols[9] = colGrade.Header?.ToString() ?? "";

            // Every row array gets one slot more than there are employees; the last slot stays
            // null.
            int c = _items.Count + 1;
            App.data1 = new string[c];
            App.data2 = new string[c];
            App.data3 = new string[c];
            App.data4 = new string[c];
            App.data5 = new string[c];
            App.data6 = new string[c];
            App.data7 = new string[c];
            App.data8 = new string[c];
            App.data9 = new string[c];
            App.data10 = new string[c];
            App.data11 = new string[c];
            App.data12 = new string[c];
            App.data13 = new string[c];
            App.data14 = new string[c];
            App.data15 = new string[c];
            App.data16 = new string[c];
            App.data17 = new string[c];
            App.data18 = new string[c];
            App.data19 = new string[c];
            App.data20 = new string[c];
            App.data21 = new string[c];
            App.data22 = new string[c];
            App.data23 = new string[c];
            App.data24 = new string[c];
            App.data25 = new string[c];
            App.data26 = new string[c];
            App.datasignature1 = new string[c];
            App.datasignature2 = new string[c];
            App.datasignature3 = new string[c];
            App.datasignature4 = new string[c];
            App.datasignature5 = new string[c];
            App.datasignature6 = new string[c];
            App.datasignature7 = new string[c];
            App.datasignature8 = new string[c];
            App.datasignature9 = new string[c];
            App.datasignature10 = new string[c];
            App.datasignature11 = new string[c];
            App.datasignature12 = new string[c];
            App.datasignature13 = new string[c];
            App.datasignature14 = new string[c];
            App.datalast1 = new string[c];
            App.datalast2 = new string[c];
            App.datalast3 = new string[c];
            App.datalast4 = new string[c];
            App.datalast5 = new string[c];
            App.datalast6 = new string[c];
            App.datalast7 = new string[c];
            App.datalast8 = new string[c];
            App.datalast9 = new string[c];
            App.datalast10 = new string[c];
            App.datalast11 = new string[c];
            App.datalast12 = new string[c];
            App.datalast13 = new string[c];
            App.datalast14 = new string[c];
            App.data_back_color = new System.Drawing.Color[c];
            App.data_Fore_color = new System.Drawing.Color[c];

            // Only data1 to data9 are filled; the remaining arrays stay null. Columns 7 to 9 use
            // the item's display strings, so they match the grid text.
            for (int idx = 0; idx < _items.Count; idx++)
            {
                var item = _items[idx];
                App.data1[idx] = item.EmpCode;
                App.data2[idx] = item.EmpName;
                App.data3[idx] = item.TasksTotal.ToString();
                App.data4[idx] = item.TasksDone.ToString();
                App.data5[idx] = item.TasksWorking.ToString();
                App.data6[idx] = item.TasksOverdue.ToString();
                App.data7[idx] = item.CompletionRateDisplay;
                App.data8[idx] = item.HoursDisplay;
                App.data9[idx] = item.GradeDisplay;
            }

            App.ReportName = txtPageTitle.Text;
            // The preview gets the page theme and opens modally; printing continues from there.
            var p = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
            p.ApplyTheme(_isDarkMode);
            p.ShowDialog();
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Only collapses this control; its state and rows stay in place.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
    private void BtnClose_Click(object s, RoutedEventArgs e)
    {
        // Inside the desktop host the page is closed through it; otherwise the page detaches
        // itself from its ContentControl parent.
        if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
        if (Parent is ContentControl cc) cc.Content = null;
    }

    private void UpdateStatus(string msg, bool ok)
    {
        // مسار موحّد للحالة (Toast)
        try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
        // Green marks success and red marks an error.
        txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
    }

    #region Theming
    public void ApplyTheme(bool isDarkMode)
    {
        // Dark and light modes set the same resource keys, so any key the XAML uses gets a value
        // in both modes.
        _isDarkMode = isDarkMode;
        if (isDarkMode)
        {
            mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
        }
        else
        {
            mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
        }
        // Refresh makes rows that are already generated pick up the new brushes.
        dgData.Items.Refresh();
    }
    /// <summary>
    /// Parses a hex color such as "#0F172A" into a new brush; each call creates a separate
    /// instance.
    /// </summary>
    private SolidColorBrush TB(string h) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(h));
    #endregion

    #region Localization
    private void ApplyLanguage()
    {
        if (_language == 0)
        {
            // Arabic mode flips the whole page to right-to-left before setting the texts.
            FlowDirection = FlowDirection.RightToLeft;
            txtPageTitle.Text = "أداء الموظفين"; txtPageSubtitle.Text = "ملخص أداء كل موظف: المهام المسندة، المكتملة، المتأخرة، الساعات، الإنجاز";
            lblGridTitle.Text = "أداء الموظفين"; txtStatus.Text = "جاهز"; lblProject.Text = "📁 المشروع:"; txtGenerateBtn.Text = "إنشاء";
            lblTotalEmps.Text = "موظفين"; lblTotalTasks.Text = "إجمالي المهام"; lblTotalDone.Text = "مكتملة"; lblTotalOverdue.Text = "متأخرة"; lblAvgCompletion.Text = "متوسط الإنجاز";
            colEmpCode.Header = "الكود"; colEmpName.Header = "الموظف"; colProjects.Header = "المشاريع";
            colTotal.Header = "المهام"; colDone.Header = "مكتمل"; colWorking.Header = "جاري"; colOverdue.Header = "متأخر";
            colCompletionRate.Header = "% الإكمال"; colHours.Header = "الساعات"; colAvgCompletion.Header = "متوسط الإنجاز"; colGrade.Header = "التقدير";
            // The hint only describes the grades; the grade text itself comes from the item's
            // display property.
            txtHint.Text = "💡 التقدير: ⭐ ممتاز (إكمال≥90% + تأخر=0) | 🟢 جيد (≥70%) | 🟡 مقبول (≥50%) | 🔴 ضعيف (<50%)";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight;
            txtPageTitle.Text = "Employee Performance"; txtPageSubtitle.Text = "Per employee: assigned, completed, overdue, hours, progress";
            lblGridTitle.Text = "Employee Performance"; txtStatus.Text = "Ready"; lblProject.Text = "📁 Project:"; txtGenerateBtn.Text = "Generate";
            lblTotalEmps.Text = "Employees"; lblTotalTasks.Text = "Total Tasks"; lblTotalDone.Text = "Completed"; lblTotalOverdue.Text = "Overdue"; lblAvgCompletion.Text = "Avg Progress";
            colEmpCode.Header = "Code"; colEmpName.Header = "Employee"; colProjects.Header = "Projects";
            colTotal.Header = "Tasks"; colDone.Header = "Done"; colWorking.Header = "Working"; colOverdue.Header = "Overdue";
            colCompletionRate.Header = "Completion %"; colHours.Header = "Hours"; colAvgCompletion.Header = "Avg Progress"; colGrade.Header = "Grade";
            // English labels mirror the Arabic ones above, so both branches must set the same set
            // of controls.
            txtHint.Text = "💡 Grade: ⭐ Excellent (≥90% + 0 overdue) | 🟢 Good (≥70%) | 🟡 Fair (≥50%) | 🔴 Poor (<50%)";
        }
    }
    #endregion
}
