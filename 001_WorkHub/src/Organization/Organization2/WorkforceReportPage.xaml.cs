/*
 * Builds a per-department headcount report for active departments, shown in a grid with five
 * summary cards, and can print it. The constructor checks report access, applies language and
 * theme, and fills the department filter. GenerateReport queries counts grouped by department,
 * computes each row's share of the grand total, and stores the rows in _reportData. PrintReport
 * copies _reportData, the grid headers and the summary card texts into static App fields and opens
 * the print preview, so it needs a report generated first. A _language of 0 selects Arabic
 * columns, text and right-to-left layout; any other value selects English.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Organization.Organization2
{
    /// <summary>
    /// One grid and print row; Percentage is stored already formatted with one decimal and a
    /// percent sign and is printed as is.
    /// </summary>
    public class WorkforceRow
    {
        public int DeptId { get; set; }
        public string DeptName { get; set; } = "";
        public string ManagerName { get; set; } = "";
        public int TotalEmps { get; set; }
        public int ActiveEmps { get; set; }
        public int InactiveEmps { get; set; }
        public string Percentage { get; set; } = "0%";
    }

    public partial class WorkforceReportPage : UserControl, IThemeable
    {
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Filled only by GenerateReport and read by PrintReport; it stays empty until the first
        /// report is generated.
        /// </summary>
        private List<WorkforceRow> _reportData = new();

        public WorkforceReportPage()
        {
            InitializeComponent();
            // When this returns false, the constructor stops here, so language, theme, departments
            // and the empty state are never set up.
            if (!Services.PermissionGate.RequireReportAccess(this, "organization", true)) return;
            // Button permissions are applied on Loaded, when the buttons in the visual tree exist.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "organization");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadDepartments();
            // The empty state shows until GenerateReport finds at least one department.
            emptyState.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Fills the filter with an "All Departments" item tagged 0, then one item per active
        /// department tagged with its code. GenerateReport treats tag 0 as no filter. On error the
        /// status bar shows the message and the combo may be left empty.
        /// </summary>
        private void LoadDepartments()
        {
            try
            {
                // The column name comes from one of two fixed literals, which are the only values
                // placed into this SQL text.
                string deptCol = _language == 0 ? "aname" : "ename";
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, {deptCol} as dept_name 
                    FROM departments 
                    WHERE is_active = 1 
                    ORDER BY {deptCol}");

                cmbDepartment.Items.Clear();
                cmbDepartment.Items.Add(new ComboBoxItem 
                { 
                    Content = _language == 0 ? "— جميع الأقسام —" : "— All Departments —", 
                    Tag = 0 
                });

                foreach (DataRow row in dt.Rows)
                {
                    cmbDepartment.Items.Add(new ComboBoxItem
                    {
                        Content = row["dept_name"]?.ToString() ?? "",
                        Tag = Convert.ToInt32(row["code"])
                    });
                }

                // Index 0 is the "All" item; CmbDepartment_Changed is empty, so this selection
                // does not generate a report.
                cmbDepartment.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        private void GenerateReport()
        {
            try
            {
                int selectedDept = 0;
                // With no selected item or a null Tag, selectedDept stays 0 and the query covers
                // all departments.
                if (cmbDepartment.SelectedItem is ComboBoxItem item && item.Tag != null)
                    selectedDept = Convert.ToInt32(item.Tag);

                bool showInactive = chkShowInactive.IsChecked == true;
                string deptCol = _language == 0 ? "aname" : "ename";
                // In the query that follows, employees are LEFT JOINed so that a department with
                // no staff still yields a row with a count of 0. When inactive staff are hidden,
                // the is_active test sits in the ON clause rather than WHERE, which keeps those
                // empty departments. The manager name comes from a second join on manager_emp_id.
                string empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // ✅ القسم = نسبة 100% من القسم (المجموع الكلي لكل الأقسام)
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT 
                        d.code as dept_id,
                        d.{deptCol} as dept_name,
                        ISNULL(mgr.{empNameCol}, '{(_language == 0 ? "— لا يوجد —" : "— None —")}') as manager_name,
                        COUNT(e.Id) as total_emps,
                        SUM(CASE WHEN e.is_active = 1 THEN 1 ELSE 0 END) as active_emps,
                        SUM(CASE WHEN e.is_active = 0 THEN 1 ELSE 0 END) as inactive_emps
                    FROM departments d
                    LEFT JOIN employees e ON e.dept_id = d.code  
                        {(showInactive ? "" : "AND e.is_active = 1")}
                    LEFT JOIN employees mgr ON mgr.emp_code = d.manager_emp_id   -- ✅ كان = e.emp_code ⇒ كل موظف صف لوحده والمدير = الموظف نفسه
                    WHERE  d.is_active = 1
                        {(selectedDept > 0 ? $"AND d.code = {selectedDept}" : "")}
                    GROUP BY d.code, d.{deptCol}, mgr.{empNameCol}
                    ORDER BY COUNT(e.emp_code) DESC");

                // حساب النسبة من المجموع الكلي لكل الأقسام
                int grandTotal = 0;
                // A first pass over the rows sums the totals, because each percentage needs the
                // grand total. For example, totals of 30, 10 and 0 give 40, so the rows show
                // 75.0%, 25.0% and 0.0%. With one department selected, its own total is the grand
                // total, so it shows 100.0%.
                foreach (DataRow row in dt.Rows)
                    grandTotal += row["total_emps"] != DBNull.Value ? Convert.ToInt32(row["total_emps"]) : 0;

                _reportData.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    // A NULL count is read as 0, so Convert.ToInt32 is never given DBNull.
                    int total = row["total_emps"] != DBNull.Value ? Convert.ToInt32(row["total_emps"]) : 0;
                    int active = row["active_emps"] != DBNull.Value ? Convert.ToInt32(row["active_emps"]) : 0;
                    int inactive = row["inactive_emps"] != DBNull.Value ? Convert.ToInt32(row["inactive_emps"]) : 0;
                    // When grandTotal is 0 (no rows, or every department empty), each row gets 0
                    // instead of a division by zero.
                    double percentage = grandTotal > 0 ? ((double)total / grandTotal) * 100 : 0;

                    _reportData.Add(new WorkforceRow
                    {
                        DeptId = Convert.ToInt32(row["dept_id"]),
                        DeptName = row["dept_name"]?.ToString() ?? "",
                        ManagerName = row["manager_name"]?.ToString() ?? "",
                        TotalEmps = total,
                        ActiveEmps = active,
                        InactiveEmps = inactive,
                        Percentage = $"{percentage:F1}%"
                    });
                }

                // The same list instance is reused and does not raise change notifications, so
                // ItemsSource is cleared first to make the grid rebind.
                dgReport.ItemsSource = null;
                dgReport.ItemsSource = _reportData;

                int totalDepts = _reportData.Count;
                int totalEmps = _reportData.Sum(r => r.TotalEmps);
                int totalActive = _reportData.Sum(r => r.ActiveEmps);
                int totalInactive = _reportData.Sum(r => r.InactiveEmps);
                // For example, 40 employees over 3 departments gives 13.3 after formatting with
                // F1; with no departments it shows 0.0.
                double avgPerDept = totalDepts > 0 ? (double)totalEmps / totalDepts : 0;

                txtSumm1Val.Text = totalDepts.ToString();
                txtSumm2Val.Text = totalEmps.ToString();
                txtSumm3Val.Text = totalActive.ToString();
                txtSumm4Val.Text = totalInactive.ToString();
                txtSumm5Val.Text = avgPerDept.ToString("F1");
                txtTotalEmps.Text = totalEmps.ToString();

                emptyState.Visibility = _reportData.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                txtRowCount.Text = _language == 0 ? $"{_reportData.Count} قسم" : $"{_reportData.Count} depts";
                UpdateStatus(_language == 0 ? $"تم إنشاء التقرير: {totalDepts} قسم، {totalEmps} موظف" : $"Report generated: {totalDepts} depts, {totalEmps} employees", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        // ═══════════════════════════════════════════════════
        // ✅ طباعة تقرير القوى العاملة
        // ═══════════════════════════════════════════════════
        private void PrintReport()
        {
            // PrintReport passes everything to the preview through static App fields rather than
            // parameters. With no generated rows it shows a message and stops before touching
            // those fields.
            if (_reportData.Count == 0)
            {
                Work_Hub.Tools.msgs.Show(_language == 0 ? "لا توجد بيانات للطباعة. اضغط 'إنشاء التقرير' أولاً" : "No data to print. Click 'Generate' first");
                return;
            }

            try
            {
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // مسح الأعمدة
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                // The column arrays are reset before filling so that settings left by a report
                // printed earlier do not carry into this one.
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                App.doc_orin = "2"; // أفقي

                // ✅ العناوين الفرعية (القسم المختار)
                if (cmbDepartment.SelectedItem is ComboBoxItem deptItem && Convert.ToInt32(deptItem.Tag) > 0)
                {
                    // The subtitle names a department only when a specific one is selected (tag
                    // above 0); "All" leaves it blank.
                    App.rep_sub_hed1 = deptItem.Content?.ToString() ?? "";
                }
                // The summary line is read from the summary card texts, so it matches the last
                // generated report even if the filter has changed since.
                App.rep_sub_hed2 = _language == 0 ? $"إجمالي: {txtSumm2Val.Text} موظف | نشط: {txtSumm3Val.Text} | غير نشط: {txtSumm4Val.Text} | متوسط لكل قسم: {txtSumm5Val.Text}"
                                                  : $"Total: {txtSumm2Val.Text} emps | Active: {txtSumm3Val.Text} | Inactive: {txtSumm4Val.Text} | Avg/dept: {txtSumm5Val.Text}";

                // ✅ إعداد الأعمدة
                App.rep_cols_w[1] = 8;    // القسم
                // Only columns 1 to 6 get widths; 7 to 26 are set to zero width further down.
                App.rep_cols_w[2] = 8;    // المدير
                App.rep_cols_w[3] = 3.25; // إجمالي
                App.rep_cols_w[4] = 3.25; // نشط
                App.rep_cols_w[5] = 3.25; // غير نشط
                App.rep_cols_w[6] = 3.25; // النسبة

                // Headings are copied from the grid headers, so the printout uses the language
                // that ApplyLanguage set.
                App.rep_cols[1] = colDeptName.Header?.ToString() ?? "";
                App.rep_cols[2] = colManager.Header?.ToString() ?? "";
                App.rep_cols[3] = colTotalEmps.Header?.ToString() ?? "";
                App.rep_cols[4] = colActive.Header?.ToString() ?? "";
                App.rep_cols[5] = colInactive.Header?.ToString() ?? "";
                App.rep_cols[6] = colPercentage.Header?.ToString() ?? "";

                // ✅ تحويل البيانات
                int rows = _reportData.Count + 1;
                // Every array gets _reportData.Count + 1 entries. Only data1 to data6 receive
                // values; the other data, signature and last arrays stay filled with nulls.
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows];
                App.data4 = new string[rows]; App.data5 = new string[rows]; App.data6 = new string[rows];
                App.data7 = new string[rows]; App.data8 = new string[rows]; App.data9 = new string[rows];
                App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows];
                App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows];
                App.data19 = new string[rows]; App.data20 = new string[rows]; App.data21 = new string[rows];
                App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];

                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows];
                App.datasignature3 = new string[rows]; App.datasignature4 = new string[rows];
                App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows];
                App.datasignature9 = new string[rows]; App.datasignature10 = new string[rows];
                App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];

                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows];
                App.datalast4 = new string[rows]; App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows]; App.datalast9 = new string[rows];
                App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];

                // Color is a struct, so entries not set below keep the default Color value.
                App.data_back_color = new System.Drawing.Color[rows];
                App.data_Fore_color = new System.Drawing.Color[rows];

                for (int i = 0; i < _reportData.Count; i++)
                {
                    var row = _reportData[i];
                    App.data1[i] = row.DeptName;
                    App.data2[i] = row.ManagerName;
                    App.data3[i] = row.TotalEmps.ToString();
                    App.data4[i] = row.ActiveEmps.ToString();
                    App.data5[i] = row.InactiveEmps.ToString();
                    App.data6[i] = row.Percentage;

                    // تلوين الصف إذا كان القسم فارغاً
                    if (row.TotalEmps == 0)
                    {
                        // A department with no employees is printed with a light red background.
                        App.data_back_color[i] = System.Drawing.Color.FromArgb(254, 226, 226);
                    }
                }

                // Columns 7 to 26 are given a width of 0 and a height value of -10, unlike the 1
                // to 6 range cleared above.
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.ReportName = txtPageTitle.Text;

                // ShowDialog makes the preview modal; this method stays blocked until it closes.
                Work_Hub.Tools.PrintPreviewWindow previewWindow = new Work_Hub.Tools.PrintPreviewWindow(
                    "Store_code", txtPageTitle.Text);
                previewWindow.ApplyTheme(_isDarkMode);
                previewWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();
        private void BtnPrint_Click(object s, RoutedEventArgs e) => PrintReport();
        /// <summary>
        /// Reloading the departments resets the selection to "All", so Refresh regenerates the
        /// report for every department, not for the earlier filter.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadDepartments(); GenerateReport(); }
        /// <summary>
        /// These handlers are empty, so changing the department or the checkbox has no effect until
        /// Generate is clicked.
        /// </summary>
        private void CmbDepartment_Changed(object s, SelectionChangedEventArgs e) { }
        private void ChkShowInactive_Changed(object s, RoutedEventArgs e) { }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var win = new Work_Hub.Windows.WorkforceReportHelpWindow(_language);
            // If setting the owner throws, the error is ignored and the help window still opens.
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ApplyTheme(_isDarkMode);
            win.ShowDialog();
        }

        /// <summary>
        /// Minimize only collapses this control; it stays attached and keeps its data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e)
            => this.Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, that window closes the page. Otherwise the control
            // detaches itself from a ContentControl parent; with any other parent, nothing
            // happens.
            if (Window.GetWindow(this) is desktop desktopWindow)
                desktopWindow.CloseCurrentPage();
            else if (this.Parent is ContentControl cc)
                cc.Content = null;
        }

        /// <summary>
        /// Errors from the toast are swallowed, so the status text and the green or red dot are
        /// still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)
                System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// The stored flag is later passed to the print preview and help windows. The page resource
        /// brushes are replaced, and the summary cards get their background set directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }

            var cardBg = _isDarkMode ? ToBrush("#1E293B") : System.Windows.Media.Brushes.White;
            summCard1.Background = cardBg;
            summCard2.Background = cardBg;
            summCard3.Background = cardBg;
            summCard4.Background = cardBg;
            summCard5.Background = cardBg;
        }

        /// <summary>
        /// ConvertFromString throws on text that is not a valid color, so only fixed hex literals
        /// are passed in.
        /// </summary>
        private System.Windows.Media.SolidColorBrush ToBrush(string hex)
            => new((System.Windows.Media.Color)
                   System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every label and column header for the chosen language. The headers set here are
        /// what PrintReport copies into the printed column headings.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير القوى العاملة";
                txtSubTitle.Text = "توزيع الموظفين على الأقسام والإدارات";
                lblDept.Text = "📂 القسم:";
                lblShowInactive.Text = "إظهار غير النشطين";
                txtGenerate.Text = "إنشاء التقرير";
                txtPrintBtn.Text = "طباعة";
                lblSumm1.Text = "الأقسام";
                lblSumm2.Text = "إجمالي الموظفين";
                lblSumm3.Text = "نشط";
                lblSumm4.Text = "غير نشط";
                lblSumm5.Text = "متوسط لكل قسم";
                colDeptName.Header = "القسم / الإدارة";
                colManager.Header = "المدير";
                colTotalEmps.Header = "إجمالي";
                colActive.Header = "نشط";
                colInactive.Header = "غير نشط";
                colPercentage.Header = "النسبة %";
                txtEmptyTitle.Text = "لا توجد بيانات";
                txtEmptyHint.Text = "اضغط 'إنشاء التقرير' لعرض البيانات";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Workforce Report";
                txtSubTitle.Text = "Employee distribution across departments";
                lblDept.Text = "📂 Department:";
                lblShowInactive.Text = "Show Inactive";
                txtGenerate.Text = "Generate Report";
                txtPrintBtn.Text = "Print";
                lblSumm1.Text = "Departments";
                lblSumm2.Text = "Total Employees";
                lblSumm3.Text = "Active";
                lblSumm4.Text = "Inactive";
                lblSumm5.Text = "Avg per Dept";
                colDeptName.Header = "Department";
                colManager.Header = "Manager";
                colTotalEmps.Header = "Total";
                colActive.Header = "Active";
                colInactive.Header = "Inactive";
                colPercentage.Header = "Percentage %";
                txtEmptyTitle.Text = "No data available";
                txtEmptyHint.Text = "Click 'Generate Report' to view data";
                txtStatus.Text = "Ready";
            }
        }
    }
}
