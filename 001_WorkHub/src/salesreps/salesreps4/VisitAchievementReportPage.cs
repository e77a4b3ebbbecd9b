/*
 * Builds a page that reports, for each client visit in a date range, how many of its tasks were
 * done, partly done or not done, plus totals and an overall achievement percentage. The
 * constructor checks access, sets default dates and fills the rep and company filters; each
 * Generate click rebuilds the SQL from those filters and refills the bound item collection. It
 * then recomputes the dashboard totals. Printing copies the loaded items into the shared App
 * report arrays and opens a preview. Language and theme are read once from App, and every UI text,
 * SQL name column and brush is chosen from them.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.salesreps.salesreps4
{
    public partial class VisitAchievementReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Bound to dgData once in the constructor; GenerateReport clears and refills this same
        /// instance, so the grid binding never has to be reassigned.
        /// </summary>
        private ObservableCollection<VisitAchieveItem> _items = new();
        /// <summary>
        /// 0 selects Arabic texts, Arabic name columns and right-to-left layout; any other value
        /// selects English.
        /// </summary>
        private int _language = 0;
        private bool _isDarkMode = false;
        /// <summary>
        /// Set by LoadSubsidiaries and passed to each SubsidiaryFilter call in GenerateReport, so
        /// the company join, select column and where clause all follow the same decision.
        /// </summary>
        private bool _hasSub;

        public VisitAchievementReportPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, so no defaults, filters, texts or
            // theme are applied and the grid gets no ItemsSource.
            if (!PermissionGate.RequireReportAccess(this, "salesreps", true)) return;
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "salesreps");
            _language  = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Set before any item is created, so every item built later reads the same language.
            VisitAchieveItem.SetLanguage(_language);
            // Defaults the range to the first day of the current month through today, in the
            // yyyy-MM-dd form that GenerateReport parses.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            dpDateTo.Text   = DateTime.Today.ToString("yyyy-MM-dd");
            // Runs before ApplyLanguage, which sets only the labels; the "All" caption and name
            // column here already depend on _language.
            LoadCombos();
            LoadSubsidiaries();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
        }

        // ===== فلتر الشركة (بند 6) =====
        private void LoadSubsidiaries()
        {
            // The tuple gives the company list, whether the filter should be shown, and whether
            // company data is used at all; only the last is kept for the query.
            var (list, show, has) = SubsidiaryFilter.Load(_language);
            _hasSub = has;
            cmbSubsidiary.ItemsSource       = list;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            // Index 0 is taken as the default entry of the list that SubsidiaryFilter.Load
            // returns.
            cmbSubsidiary.SelectedIndex     = 0;
            var vis = show ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis;
            cmbSubsidiary.Visibility       = vis;
            // Null-checked, while the label and combo are not, so a missing column alone does not
            // throw.
            if (colSubsidiary != null) colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        /// <summary>
        /// Fills the rep filter with an "All" entry followed by one entry per non-deleted sales
        /// rep, ordered by employee code.
        /// </summary>
        private void LoadCombos()
        {
            // Any failure leaves the rep combo without items, and the page still opens.
            try
            {
                var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The localized name falls back to the English name when the localized one is
                // null.
                var t = DatabaseHelper.ExecuteQuery($@"
                    SELECT sr.emp_code, ISNULL(e.{nameCol}, e.full_name_en) AS ename
                    FROM sales_reps sr
                    LEFT JOIN employees e ON sr.emp_code = e.emp_code
                    WHERE sr.is_deleted=0
                    ORDER BY sr.emp_code");
                // The empty key marks "All"; GenerateReport adds no rep condition when the
                // selected key is empty.
                var opts = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string,string>>
                    { new("", _language == 0 ? "— الكل —" : "— All —") };
                foreach (DataRow r in t.Rows)
                {
                    var code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    // The shown text is "code - name", for example "E12 - Name"; an unmatched
                    // employee gives just "E12 - ".
                    opts.Add(new(code, $"{code} - {r["ename"]?.ToString()?.Trim()}"));
                }
                cmbFilterRep.ItemsSource       = opts;
                cmbFilterRep.DisplayMemberPath = "Value";
                cmbFilterRep.SelectedValuePath = "Key";
                cmbFilterRep.SelectedIndex     = 0;
            }
            catch { }
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) { GenerateReport(); }

        /// <summary>
        /// Clears the grid first, so a failed query leaves it empty and shows the error message in
        /// the status bar.
        /// </summary>
        private void GenerateReport()
        {
            _items.Clear();
            try
            {
                // An unparseable From falls back to one month before today, and an unparseable To
                // falls back to today.
                var from = DateTime.TryParse(dpDateFrom.Text, out var df) ? df.ToString("yyyy-MM-dd") : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                var to   = DateTime.TryParse(dpDateTo.Text,   out var dt) ? dt.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");
                var rep  = cmbFilterRep.SelectedValue?.ToString()?.Trim() ?? "";
                var nameCol    = _language == 0 ? "full_name_ar"  : "full_name_en";
                var clientCol  = _language == 0 ? "client_name_ar": "client_name_en";
                var typeCol    = _language == 0 ? "aname"         : "ename";
                var whereSub   = cmbSubsidiary.SelectedValue as string ?? "";

                // Appending 23:59:59 to the To date keeps visits with a time on the last day
                // inside BETWEEN.
                var where = $"WHERE cv.visit_date BETWEEN '{from}' AND '{to} 23:59:59' AND cv.is_deleted=0";
                // Single quotes in the rep code are doubled before it is placed in the N''
                // literal.
                if (!string.IsNullOrEmpty(rep)) where += $" AND cv.rep_id = N'{rep.Replace("'", "''")}'";
                // صفوف لها مهام فقط
                where += " AND (SELECT COUNT(*) FROM visit_tasks vt2 WHERE vt2.visit_id=cv.code AND vt2.is_deleted=0) > 0";
                where += SubsidiaryFilter.Where(whereSub, _hasSub, "e");

                // One row per visit. The four correlated counts give the total task count and the
                // counts of Done, Partial and NotDone tasks. Because of the task filter above,
                // tasks_total is at least 1 on every row. Rows come newest visit first, then by
                // rep name.
                var sql = $@"
                    SELECT cv.visit_date, cv.duration_minutes, cv.visit_status,
                           ISNULL(e.{nameCol},   e.full_name_en)      AS rep_name,
                           ISNULL(rc.{clientCol},  rc.client_name_ar)   AS client_name,
                           ISNULL(vty.{typeCol}, '')                  AS visit_type_name,
                           (SELECT COUNT(*) FROM visit_tasks vt WHERE vt.visit_id=cv.code AND vt.is_deleted=0)                          AS tasks_total,
                           (SELECT COUNT(*) FROM visit_tasks vt WHERE vt.visit_id=cv.code AND vt.task_status='Done'    AND vt.is_deleted=0) AS tasks_done,
                           (SELECT COUNT(*) FROM visit_tasks vt WHERE vt.visit_id=cv.code AND vt.task_status='Partial' AND vt.is_deleted=0) AS tasks_partial,
                           (SELECT COUNT(*) FROM visit_tasks vt WHERE vt.visit_id=cv.code AND vt.task_status='NotDone' AND vt.is_deleted=0) AS tasks_notdone
                           {SubsidiaryFilter.Select(_hasSub, _language == 0 ? "aname" : "ename")}
                    FROM client_visits cv
                    LEFT JOIN employees   e   ON cv.rep_id       = e.emp_code
                    LEFT JOIN rep_clients rc  ON cv.client_id    = rc.code
                    LEFT JOIN visit_types vty ON cv.visit_type_id = vty.code
                    {SubsidiaryFilter.Join(_hasSub)}
                    {where}
                    ORDER BY cv.visit_date DESC, rep_name";
                var rows = DatabaseHelper.ExecuteQuery(sql);

                foreach (DataRow r2 in rows.Rows)
                {
                    // Names fall back to an empty string, and a null duration becomes 0. The
                    // subsidiary column is read only if the result contains it.
                    _items.Add(new VisitAchieveItem
                    {
                        VisitDate      = Convert.ToDateTime(r2["visit_date"]),
                        RepName        = r2["rep_name"]?.ToString()?.Trim() ?? "",
                        ClientName     = r2["client_name"]?.ToString()?.Trim() ?? "",
                        VisitTypeName  = r2["visit_type_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryName = r2.Table.Columns.Contains("subsidiary_name") ? (r2["subsidiary_name"]?.ToString()?.Trim() ?? "") : "",
                        TasksTotal     = Convert.ToInt32(r2["tasks_total"]),
                        TasksDone      = Convert.ToInt32(r2["tasks_done"]),
                        TasksPartial   = Convert.ToInt32(r2["tasks_partial"]),
                        TasksNotDone   = Convert.ToInt32(r2["tasks_notdone"]),
                        DurationMinutes= r2["duration_minutes"] != DBNull.Value ? Convert.ToInt32(r2["duration_minutes"]) : 0,
                        VisitStatus    = r2["visit_status"]?.ToString()?.Trim() ?? "",
                    });
                }

                // Runs after the loop, so the totals reflect the full reloaded set.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} زيارة" : $"{_items.Count} visits";
                UpdateStatus(_language == 0 ? "تم الإنشاء" : "Generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the summary cards from _items. A partly done task counts as half a done task.
        /// </summary>
        private void UpdateDashboard()
        {
            txtTotalVisits.Text      = _items.Count.ToString();
            var totalTasks      = _items.Sum(x => x.TasksTotal);
            var totalDone       = _items.Sum(x => x.TasksDone);
            var totalPartial    = _items.Sum(x => x.TasksPartial);
            txtTotalTasks.Text       = totalTasks.ToString();
            txtDoneTasks.Text        = totalDone.ToString();
            txtPartialTasks.Text     = totalPartial.ToString();
            // Example: 6 done, 2 partial, 10 total gives (6 + 2×0.5) / 10 × 100 = 70, shown as
            // 70%. decimal Math.Round uses banker's rounding, so 62.5 shows as 62. With no tasks
            // it shows 0%.
            var overall = totalTasks > 0
                ? Math.Round(((decimal)totalDone + (decimal)totalPartial * 0.5m) / totalTasks * 100, 0) : 0;
            txtOverallAchieve.Text   = $"{overall}%";
        }

        #region Event Handlers

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new Work_Hub.Windows.VisitAchievementHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        /// <summary>
        /// Copies the loaded rows into the shared App report fields, then opens a modal print
        /// preview.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Without this check the preview would open with an empty report.
                if (_items.Count == 0)
                { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The summary line reuses the dashboard labels and values already on screen, so it
                // matches what the page shows.
                App.rep_sub_hed1 = $"{lblTotalTasks.Text}: {txtTotalTasks.Text} | {lblDoneTasks.Text}: {txtDoneTasks.Text} | {lblOverallAchieve.Text}: {txtOverallAchieve.Text}";
                App.rep_sub_hed2 = dpDateFrom.Text + " → " + dpDateTo.Text;
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Clears the column widths, heights and titles left by any earlier report, since
                // they are shared App state.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i]=0; App.rep_cols_wl[i]=0; App.rep_cols_l2[i]=0; App.rep_cols_wl2[i]=0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";

                // Nine printed columns with weights 2,6,6,5 then 2 for each of the rest, for 29 in
                // total; rep name and client get the most room.
                App.rep_cols_w[1]=2; App.rep_cols_w[2]=6; App.rep_cols_w[3]=6; App.rep_cols_w[4]=5;
                App.rep_cols_w[5]=2; App.rep_cols_w[6]=2; App.rep_cols_w[7]=2; App.rep_cols_w[8]=2; App.rep_cols_w[9]=2;
                // Titles come from the grid headers, so they follow the current language.
                App.rep_cols[1]=colDate.Header?.ToString()??""; App.rep_cols[2]=colRepName.Header?.ToString()??"";
                App.rep_cols[3]=colClientName.Header?.ToString()??""; App.rep_cols[4]=colTasksTotal.Header?.ToString()??"";
                App.rep_cols[5]=colDone.Header?.ToString()??""; App.rep_cols[6]=colPartial.Header?.ToString()??"";
                App.rep_cols[7]=colNotDone.Header?.ToString()??""; App.rep_cols[8]=colAchieve.Header?.ToString()??"";
                App.rep_cols[9]=colVisitStatus.Header?.ToString()??"";

                // Each array has one more slot than there are items. Only data1 to data9 get
                // values; the rest are allocated and left null.
                int c = _items.Count + 1;
                App.data1 = new string[c]; App.data2 = new string[c]; App.data3 = new string[c]; App.data4 = new string[c]; App.data5 = new string[c];
                App.data6 = new string[c]; App.data7 = new string[c]; App.data8 = new string[c]; App.data9 = new string[c]; App.data10 = new string[c];
                App.data11 = new string[c]; App.data12 = new string[c]; App.data13 = new string[c]; App.data14 = new string[c]; App.data15 = new string[c];
                App.data16 = new string[c]; App.data17 = new string[c]; App.data18 = new string[c]; App.data19 = new string[c]; App.data20 = new string[c];
                App.data21 = new string[c]; App.data22 = new string[c]; App.data23 = new string[c]; App.data24 = new string[c]; App.data25 = new string[c];
                App.data26 = new string[c];
                App.datasignature1=new string[c]; App.datasignature2=new string[c]; App.datasignature3=new string[c]; App.datasignature4=new string[c];
                App.datasignature5=new string[c]; App.datasignature6=new string[c]; App.datasignature7=new string[c]; App.datasignature8=new string[c];
                App.datasignature9=new string[c]; App.datasignature10=new string[c]; App.datasignature11=new string[c]; App.datasignature12=new string[c];
                App.datasignature13=new string[c]; App.datasignature14=new string[c];
                App.datalast1=new string[c]; App.datalast2=new string[c]; App.datalast3=new string[c]; App.datalast4=new string[c]; App.datalast5=new string[c];
                App.datalast6=new string[c]; App.datalast7=new string[c]; App.datalast8=new string[c]; App.datalast9=new string[c]; App.datalast10=new string[c];
                App.datalast11=new string[c]; App.datalast12=new string[c]; App.datalast13=new string[c]; App.datalast14=new string[c];
                App.data_back_color = new System.Drawing.Color[c]; App.data_Fore_color = new System.Drawing.Color[c];

                for (int i = 0; i < _items.Count; i++)
                {
                    // The date, achievement and status use the items' display strings, not their
                    // raw values.
                    App.data1[i] = _items[i].VisitDateDisplay;
                    App.data2[i] = _items[i].RepName;
                    App.data3[i] = _items[i].ClientName;
                    App.data4[i] = _items[i].TasksTotal.ToString();
                    App.data5[i] = _items[i].TasksDone.ToString();
                    App.data6[i] = _items[i].TasksPartial.ToString();
                    App.data7[i] = _items[i].TasksNotDone.ToString();
                    App.data8[i] = _items[i].AchieveDisplay;
                    App.data9[i] = _items[i].VisitStatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                var pv = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode); pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the control; nothing is unloaded and the data is kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page is closed through that window. Otherwise, if the
            // parent is a ContentControl, its content is cleared.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        #endregion

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator below are still
            // updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator color depends on ok.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the named brushes in this control's Resources for the chosen mode and stores
        /// the mode. That mode is later passed to the help and preview windows.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = B("#0F172A");
                Resources["PageBackgroundBrush"] = B("#0F172A"); Resources["CardBackgroundBrush"] = B("#1E293B");
                Resources["GridHeaderBrush"] = B("#334155"); Resources["LabelForegroundBrush"] = B("#94A3B8");
                Resources["ValueForegroundBrush"] = B("#E2E8F0"); Resources["GridRowBrush"] = B("#1E293B");
                Resources["GridAltRowBrush"] = B("#273548"); Resources["GridTextBrush"] = B("#E2E8F0");
                Resources["InputBackgroundBrush"] = B("#334155"); Resources["InputBorderBrush"] = B("#475569");
            }
            else
            {
                mainGrid.Background = B("#F1F5F9");
                Resources["PageBackgroundBrush"] = B("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = B("#475569"); Resources["LabelForegroundBrush"] = B("#64748B");
                Resources["ValueForegroundBrush"] = B("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = B("#F8FAFC"); Resources["GridTextBrush"] = B("#1E293B");
                Resources["InputBackgroundBrush"] = B("#F8FAFC"); Resources["InputBorderBrush"] = B("#CBD5E1");
            }
            // Rebuilds the grid's row visuals so the rows pick up the replaced brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Parses a #RRGGBB string into a new SolidColorBrush each time it is called.
        /// </summary>
        private SolidColorBrush B(string hex) => new(
            (Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction, titles, labels, grid headers and formula hint for the current
        /// language. It must run before printing, because the printed titles are read from these
        /// headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير إنجاز الزيارات"; txtPageSubtitle.Text = "نسبة إنجاز المهام لكل زيارة عند كل عميل"; lblGridTitle.Text = "إنجاز المهام لكل زيارة"; txtStatus.Text = "جاهز";
                lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:"; lblFilterRep.Text = "👤 المندوب:"; txtGenerateBtn.Text = "إنشاء";
                lblTotalVisits.Text = "زيارات"; lblTotalTasks.Text = "إجمالي المهام"; lblDoneTasks.Text = "مكتملة"; lblPartialTasks.Text = "جزئية"; lblOverallAchieve.Text = "الإنجاز الكلي";
                colDate.Header = "التاريخ"; colRepName.Header = "المندوب"; colSubsidiary.Header = "الشركة"; colClientName.Header = "العميل"; colVisitType.Header = "نوع الزيارة";
                colTasksTotal.Header = "المهام"; colDone.Header = "تم"; colPartial.Header = "جزئي"; colNotDone.Header = "لم يتم"; colAchieve.Header = "% الإنجاز"; colDuration.Header = "المدة (د)"; colVisitStatus.Header = "حالة الزيارة";
                txtHint.Text = "💡 الإنجاز = (تم×1 + جزئي×0.5) ÷ الإجمالي | 🟢≥80% | 🟡≥50% | 🔴<50%";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Visit Achievement Report"; txtPageSubtitle.Text = "Task completion rate per visit at each client"; lblGridTitle.Text = "Task Achievement per Visit"; txtStatus.Text = "Ready";
                lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:"; lblFilterRep.Text = "👤 Rep:"; txtGenerateBtn.Text = "Generate";
                lblTotalVisits.Text = "Visits"; lblTotalTasks.Text = "Total Tasks"; lblDoneTasks.Text = "Completed"; lblPartialTasks.Text = "Partial"; lblOverallAchieve.Text = "Overall";
                colDate.Header = "Date"; colRepName.Header = "Rep"; colSubsidiary.Header = "Company"; colClientName.Header = "Client"; colVisitType.Header = "Type";
                colTasksTotal.Header = "Tasks"; colDone.Header = "Done"; colPartial.Header = "Partial"; colNotDone.Header = "Not"; colAchieve.Header = "Achieve %"; colDuration.Header = "Dur (m)"; colVisitStatus.Header = "Visit Status";
                txtHint.Text = "💡 Achievement = (Done×1 + Partial×0.5) ÷ Total | 🟢≥80% | 🟡≥50% | 🔴<50%";
            }
        }
    }
}
