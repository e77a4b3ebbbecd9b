/*
 * Shows one employee's training history. A picker lists active employees, and choosing one runs
 * two queries: one for the name, department and job title, and one for every enrolled course
 * joined to its provider and category. The course rows become display records held in _courses,
 * which feeds the grid, six KPI figures, a top-six category bar chart and a per-year completion
 * timeline. Export and print both read _courses and the KPI texts on screen, so they reflect the
 * last load. Language and theme are applied before any data loads, and every label and name column
 * follows App.Language.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Training.Training4
{
    public partial class EmployeeTrainingPage : UserControl, IThemeable
    {
        // ═══════ FIELDS ═══════
        private const int ArabicLanguage = 0;
        /// <summary>
        /// Read once from App.Language in the constructor. ArabicLanguage (0) selects Arabic text,
        /// right-to-left layout and the Arabic name columns, and any other value selects English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Set by ApplyTheme and read when category rows are built, so rows built before a theme
        /// change keep their old text colour until the next load.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Code of the employee being shown, where empty means none is chosen. It is embedded in
        /// both queries and in the export file name.
        /// </summary>
        private string _selectedEmpCode = "";
        /// <summary>
        /// Display rows from the latest LoadData, replaced as a whole on each load. It is read by
        /// the grid, KPIs, category and timeline panels, export and print.
        /// </summary>
        private List<EmpCourseRow> _courses = new List<EmpCourseRow>();
        /// <summary>
        /// Maps an employee code to the picker's "code — name" text, so a code passed to the
        /// constructor can be shown with its name.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new Dictionary<string, string>();

        /// <summary>
        /// An empty or null empCode opens the page with no employee chosen, while a non-empty one
        /// is trimmed and loaded at once.
        /// </summary>
        public EmployeeTrainingPage(string empCode = "")
        {
            InitializeComponent();
            // When report access for "training" is refused, construction stops here. No language,
            // theme, employee list or data is applied, and the button permission handler is never
            // attached.
            if (!PermissionGate.RequireReportAccess(this, "training", true)) return;
            // Runs on every Loaded event rather than once, so button permissions are applied again
            // whenever the control is loaded into a tree.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "training");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The code is stored before ApplyLanguage runs, so ApplyLanguage sees it and does not
            // overwrite txtEmployee with the placeholder.
            _selectedEmpCode = empCode?.Trim() ?? "";
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Must run before the lookup below, because it is what fills _empNames.
            LoadEmployees();

            if (!string.IsNullOrEmpty(_selectedEmpCode))
            {
                // A code missing from the active list, such as an inactive employee's, falls back
                // to showing the bare code, and both queries still run for it.
                txtEmployee.Text = _empNames.TryGetValue(_selectedEmpCode, out var nm) ? nm : _selectedEmpCode;
                LoadEmpInfo();
                LoadData();
            }
        }

        // ═══════ LOAD EMPLOYEES ═══════
        private void LoadEmployees()
        {
            // Rebuilds the picker and _empNames from active employees, sorted by name in the
            // current language. Each item shows "code — name", so code 17 with name A gives "17 —
            // A". Any exception is swallowed, leaving whatever items were added before it.
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();

                // The column name comes from two fixed strings and is used both to select the name
                // and to sort by it.
                string nmCol = _language == ArabicLanguage ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nmCol} as nm FROM employees WHERE is_active=1 ORDER BY {nmCol}");
                foreach (DataRow row in dt.Rows)
                {
                    string code = row["emp_code"]?.ToString() ?? "";
                    string nm = $"{code} — {row["nm"]}";
                    // A repeated code overwrites the dictionary entry, while the picker still
                    // receives both items.
                    _empNames[code] = nm;
                    searchEmployee.AddItem(nm, code);
                }
            }
            catch { }
        }

        // ═══════ EMPLOYEE PICKER ═══════
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            // Opens the popup and the search control together. The popup is closed again by a
            // selection or by SearchClosed.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            // A null code is treated as empty.
            _selectedEmpCode = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpCode)
                ? (_language == ArabicLanguage ? "— اختر الموظف —" : "— Select employee —")
                : e.Name;
            popupEmployee.IsOpen = false;
            // A selection with no code only resets the placeholder and skips loading, so the
            // previous employee's header, grid and panels stay on screen.
            if (!string.IsNullOrEmpty(_selectedEmpCode)) { LoadEmpInfo(); LoadData(); }
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            // Closing the search without choosing only hides the popup, and the current employee
            // and data are kept.
            popupEmployee.IsOpen = false;
        }

        // ═══════ LOAD EMPLOYEE INFO ═══════
        private void LoadEmpInfo()
        {
            // Fills the header card. deptCol serves both departments and job_titles, since both
            // are read through the same aname/ename column names, and a missing department or job
            // shows an empty value after the emoji. If no row matches, the three texts keep their
            // previous values, and any exception is swallowed.
            try
            {
                string nameCol = _language == ArabicLanguage ? "full_name_ar" : "full_name_en";
                string deptCol = _language == ArabicLanguage ? "aname" : "ename";
                // Single quotes are doubled so the code can sit inside the N'...' literal, so O'K
                // becomes O''K.
                string empSafe = _selectedEmpCode.Replace("'", "''");
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"
                    SELECT e.{nameCol} as ename, ISNULL(d.{deptCol},'') as dname, ISNULL(j.{deptCol},'') as jname
                    FROM employees e
                    LEFT JOIN departments d ON e.dept_id=d.code
                    LEFT JOIN job_titles j ON e.job_title_id=j.code
                    WHERE e.emp_code=N'{empSafe}'");
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    txtEmpName.Text = r["ename"]?.ToString() ?? "";
                    txtEmpDept.Text = $"🏢 {r["dname"]}";
                    txtEmpJob.Text = $"💼 {r["jname"]}";
                }
            }
            catch { }
        }

        // ═══════ LOAD DATA ═══════
        private void LoadData()
        {
            // Loads every enrollment of the selected employee, newest start date first, and turns
            // each row into an EmpCourseRow of formatted text. It then binds the grid and rebuilds
            // the KPIs, categories and timeline, all of which read _courses, so _courses must be
            // filled before those calls. On an exception only the status bar changes, and the grid
            // and panels keep their previous contents.
            try
            {
                string lang = _language == ArabicLanguage ? "aname" : "ename";
                string empSafe = _selectedEmpCode.Replace("'", "''");
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"
                    SELECT c.course_code, c.{lang} as cname, ISNULL(p.{lang},'') as pname,
                           c.start_date, c.total_hours, c.certification_provided,
                           c.status, ISNULL(c.total_cost,0) as cost,
                           ISNULL(cat.{lang},'') as catname
                    FROM training_enrollments en
                    JOIN training_courses c ON en.course_id=c.course_code
                    LEFT JOIN training_providers p ON c.provider_id=p.code  
                    LEFT JOIN training_categories cat ON c.category_id=cat.code  
                    WHERE en.emp_id=N'{empSafe}'
                    ORDER BY c.start_date DESC");

                // A fresh list is assigned instead of clearing the old one. If the loop throws,
                // _courses holds the partial new list while the grid still shows the old one, and
                // export and print read the partial list.
                _courses = new List<EmpCourseRow>();
                foreach (DataRow row in dt.Rows)
                {
                    string s = row["status"]?.ToString() ?? "Planned";
                    // A missing start date shows as "—" in the grid and gives year 0, which the
                    // timeline leaves out.
                    DateTime? sd = row["start_date"] != DBNull.Value ? Convert.ToDateTime(row["start_date"]) : (DateTime?)null;
                    // DBNull counts as no certificate.
                    bool hasCert = row["certification_provided"] != DBNull.Value &&
                                  Convert.ToBoolean(row["certification_provided"]);
                    // status_raw keeps the stored value for counting, while the label and brushes
                    // are used only for display.
                    var (label, bg, fg) = GetStatusStyle(s);
                    // Hours are stored as rounded "N0" text, so 12.4 becomes "12". UpdateKPIs
                    // parses this text back, so the total hours are a sum of the rounded values,
                    // and a missing value shows as "—".
                    _courses.Add(new EmpCourseRow
                    {
                        course_code = row["course_code"]?.ToString() ?? "",
                        course_name = row["cname"]?.ToString() ?? "",
                        provider_name = row["pname"]?.ToString() ?? "",
                        start_date = sd?.ToString("yyyy-MM-dd") ?? "—",
                        hours = row["total_hours"] != DBNull.Value ? Convert.ToDecimal(row["total_hours"]).ToString("N0") : "—",
                        cert_icon = hasCert ? "📜" : "",
                        status_raw = s,
                        status_display = label,
                        status_bg = bg,
                        status_fg = fg,
                        category_name = row["catname"]?.ToString() ?? "",
                        cost = row["cost"] != DBNull.Value ? Convert.ToDecimal(row["cost"]) : 0,
                        year = sd?.Year ?? 0
                    });
                }

                // Binding happens before the summaries are built, and the summaries do not depend
                // on the grid.
                dgCourses.ItemsSource = _courses;
                UpdateKPIs();
                BuildCategories();
                BuildTimeline();
                UpdateStatus(_language == ArabicLanguage
                    ? $"{_courses.Count} دورة تدريبية"
                    : $"{_courses.Count} training courses", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ═══════ STATUS STYLE ═══════
        private (string, SolidColorBrush, SolidColorBrush) GetStatusStyle(string status)
        {
            // Maps the four known status values to a localized label with background and
            // foreground brushes. Any other value, including an empty string, is shown as stored
            // with the default-case brushes.
            switch (status)
            {
                case "Planned": return (_language == ArabicLanguage ? "مخطط" : "Planned", ToBrush("#DBEAFE"), ToBrush("#1E40AF"));
                case "InProgress": return (_language == ArabicLanguage ? "جاري" : "In Progress", ToBrush("#FEF3C7"), ToBrush("#92400E"));
                case "Completed": return (_language == ArabicLanguage ? "مكتمل" : "Completed", ToBrush("#DCFCE7"), ToBrush("#166534"));
                case "Cancelled": return (_language == ArabicLanguage ? "ملغي" : "Cancelled", ToBrush("#FEE2E2"), ToBrush("#991B1B"));
                default: return (status, ToBrush("#F1F5F9"), ToBrush("#475569"));
            }
        }

        // ═══════ KPIs ═══════
        private void UpdateKPIs()
        {
            // Computes the six KPI texts from _courses. Certificates count only completed courses
            // that carry the certificate flag, and the rate is completed over total, so 3 of 4
            // gives 75 and "75%". With no courses the rate is 0 instead of a division by zero.
            int total = _courses.Count;
            int completed = _courses.Count(c => c.status_raw == "Completed");
            // Hours are parsed back from their "N0" text under the current culture, and "—" fails
            // to parse and adds 0.
            decimal totalHrs = _courses.Sum(c => decimal.TryParse(c.hours, out var h) ? h : 0);
            // Depends on cert_icon holding exactly the emoji that LoadData sets when the
            // certificate flag is true.
            int certs = _courses.Count(c => c.cert_icon == "📜" && c.status_raw == "Completed");
            decimal cost = _courses.Sum(c => c.cost);
            double rate = total > 0 ? (double)completed / total * 100 : 0;

            txtK1.Text = total.ToString();
            txtK2.Text = completed.ToString();
            txtK3.Text = totalHrs.ToString("N0");
            txtK4.Text = certs.ToString();
            txtK5.Text = cost.ToString("N0");
            txtK6.Text = $"{rate:F0}%";
        }

        // ═══════ CATEGORY BREAKDOWN ═══════
        private void BuildCategories()
        {
            // Shows at most six categories, largest first, and leaves out courses without a
            // category. Bar width is the count relative to the largest, scaled to 180, so counts 5
            // and 2 give 180 and 72, and Math.Max keeps every bar at least 4 wide.
            spCategories.Children.Clear();
            var grouped = _courses.Where(c => !string.IsNullOrEmpty(c.category_name))
                .GroupBy(c => c.category_name)
                .OrderByDescending(g => g.Count())
                .Take(6)
                .ToList();

            // The fallback of 1 only applies when grouped is empty, and then the loop below does
            // not run.
            int maxCount = grouped.Any() ? grouped.Max(g => g.Count()) : 1;
            var colors = BarColors;
            for (int i = 0; i < grouped.Count; i++)
            {
                var g = grouped[i];
                double w = (double)g.Count() / maxCount * 180;
                // Colours are picked by rank. With at most six rows, only the first six of the
                // eight BarColors are ever reached.
                string c = colors[i % colors.Length];

                var row = new Grid { Margin = new Thickness(0, 4, 0, 4) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The fixed second column holds the count, and the star column takes the rest of
                // the width.
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                var left = new StackPanel();
                left.Children.Add(new TextBlock
                {
                    Text = g.Key,
                    FontSize = 11,
                    Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B"),
                    TextTrimming = TextTrimming.CharacterEllipsis
                });
                var barBg = new Border
                {
                    Background = ToBrush("#F1F5F9"),
                    CornerRadius = new CornerRadius(3),
                    Height = 8,
                    Margin = new Thickness(0, 3, 0, 0)
                };
                var bar = new Border
                {
                    Background = ToBrush(c),
                    CornerRadius = new CornerRadius(3),
                    Height = 8,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Width = Math.Max(w, 4)
                };
                var barGrid = new Grid();
                barGrid.Children.Add(barBg);
                // The bar is added after its background so it is drawn on top of it in the same
                // grid cell.
                barGrid.Children.Add(bar);
                left.Children.Add(barGrid);
                row.Children.Add(left);

                var count = new TextBlock
                {
                    Text = g.Count().ToString(),
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = ToBrush(c),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(count, 1);
                row.Children.Add(count);
                spCategories.Children.Add(row);
            }

            // An empty breakdown shows a single "no data" line instead of an empty panel.
            if (!grouped.Any())
                spCategories.Children.Add(new TextBlock
                {
                    Text = _language == ArabicLanguage ? "لا توجد بيانات" : "No data",
                    FontSize = 11,
                    Foreground = ToBrush("#94A3B8")
                });
        }

        // ═══════ TIMELINE ═══════
        private void BuildTimeline()
        {
            // Shows up to six of the most recent years that have a start date, each with
            // done/total and a bar scaled to 220 by completion rate. 2 of 5 gives 0.4 and width
            // 88, while 1 of 50 gives 4.4, raised to 6 because something was completed. 0 done
            // gives width 0.
            spTimeline.Children.Clear();
            var years = _courses.Where(c => c.year > 0)
                .GroupBy(c => c.year)
                .OrderByDescending(g => g.Key)
                .Take(6)
                .ToList();

            foreach (var y in years)
            {
                int done = y.Count(c => c.status_raw == "Completed");
                int total = y.Count();
                double rate = total > 0 ? (double)done / total : 0;

                var item = new StackPanel { Margin = new Thickness(0, 4, 0, 4) };
                var header = new StackPanel { Orientation = Orientation.Horizontal };
                header.Children.Add(new TextBlock
                {
                    Text = $"📅 {y.Key}",
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = ToBrush("#4F46E5")
                });
                header.Children.Add(new TextBlock
                {
                    Text = $"  {done}/{total}",
                    FontSize = 11,
                    Foreground = ToBrush("#64748B"),
                    VerticalAlignment = VerticalAlignment.Center
                });
                item.Children.Add(header);

                // Full completion takes the first colour, above half the second, and half or less
                // the third, so exactly 0.5 gets the third.
                string barColor = rate >= 1 ? "#22C55E" : (rate > 0.5 ? "#3B82F6" : "#F59E0B");
                var barBg = new Border
                {
                    Background = ToBrush("#F1F5F9"),
                    CornerRadius = new CornerRadius(4),
                    Height = 10,
                    Margin = new Thickness(0, 4, 0, 0)
                };
                var bar = new Border
                {
                    Background = ToBrush(barColor),
                    CornerRadius = new CornerRadius(4),
                    Height = 10,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Width = Math.Max(rate * 220, done > 0 ? 6 : 0)
                };
                var barGrid = new Grid();
                barGrid.Children.Add(barBg);
                barGrid.Children.Add(bar);
                item.Children.Add(barGrid);

                spTimeline.Children.Add(item);
            }

            if (!years.Any())
                spTimeline.Children.Add(new TextBlock
                {
                    Text = _language == ArabicLanguage ? "لا توجد بيانات" : "No data",
                    FontSize = 11,
                    Foreground = ToBrush("#94A3B8")
                });
        }

        // ═══════ EXPORT ═══════
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Export needs at least one loaded course and otherwise only reports it.
                if (_courses.Count == 0) { UpdateStatus(_language == ArabicLanguage ? "لا توجد بيانات للتصدير" : "No data to export", false); return; }
                bool isAr = _language == ArabicLanguage;
                // The header lines copy the label and KPI texts as displayed, so the file follows
                // the current language and the last successful load.
                var lines = new List<string>
                {
                    isAr ? "سجل تدريب الموظف" : "Employee Training Record",
                    $"{txtEmpName.Text} | {txtEmpDept.Text} | {txtEmpJob.Text}",
                    $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text} | {lblK4.Text}: {txtK4.Text} | {lblK5.Text}: {txtK5.Text} | {lblK6.Text}: {txtK6.Text}",
                    ""
                };
                lines.Add(isAr
                    ? "الدورة\tالمزوّد\tالتاريخ\tساعات\tشهادة\tالحالة"
                    : "Course\tProvider\tDate\tHours\tCert\tStatus");
                foreach (var c in _courses)
                    lines.Add($"{c.course_name}\t{c.provider_name}\t{c.start_date}\t{c.hours}\t{c.cert_icon}\t{c.status_display}");

                // The file goes to the Desktop and is named with the employee code and the day. A
                // second export of the same employee on the same day writes to the same name, and
                // WriteAllLines replaces that file.
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"EmpTraining_{_selectedEmpCode}_{DateTime.Now:yyyyMMdd}.txt");
                System.IO.File.WriteAllLines(path, lines, System.Text.Encoding.UTF8);
                UpdateStatus((isAr ? "تم التصدير: " : "Exported: ") + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ═══════ PRINT ═══════
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_courses.Count == 0) { UpdateStatus(_language == ArabicLanguage ? "لا توجد بيانات للطباعة" : "No data to print", false); return; }
                bool isAr = _language == ArabicLanguage;
                // Print hands its data over through App's shared static report fields, which are
                // all set before the preview window is constructed.
                App.doc_orin = "1";
                App.rep_hed1 = isAr ? "سجل تدريب — " + txtEmpName.Text : "Training Record — " + txtEmpName.Text;
                App.rep_sub_hed1 = txtEmpDept.Text + "  " + txtEmpJob.Text;
                App.rep_sub_hed2 = isAr
                    ? $"دورات: {txtK1.Text} | مكتمل: {txtK2.Text} | ساعات: {txtK3.Text} | شهادات: {txtK4.Text} | تكلفة: {txtK5.Text} | إتمام: {txtK6.Text}"
                    : $"Courses: {txtK1.Text} | Done: {txtK2.Text} | Hours: {txtK3.Text} | Certs: {txtK4.Text} | Cost: {txtK5.Text} | Rate: {txtK6.Text}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // These shared fields may still hold another report's values, so widths, header
                // values and column texts are reset before this report's six columns are set.
                for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) { App.rep_cols_h[i] = 0; }
                // Columns 1 to 6 carry course, provider, date, hours, certificate and status, and
                // every column from 7 through 26 gets header value -10 and width 0.
                int firstUnusedCol = 7;
                App.rep_cols[1] = isAr ? "الدورة" : "Course";
                App.rep_cols[2] = isAr ? "المزوّد" : "Provider";
                App.rep_cols[3] = isAr ? "التاريخ" : "Date";
                App.rep_cols[4] = isAr ? "ساعات" : "Hours";
                App.rep_cols[5] = isAr ? "شهادة" : "Cert";
                App.rep_cols[6] = isAr ? "الحالة" : "Status";
                App.rep_cols_w[1] = 7; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 2.5; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2.5;
                for (int i = firstUnusedCol; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Arrays are sized one larger than the course count, and only indexes 0 to Count-1
                // of data1 to data6 are filled. All the other arrays are allocated but left empty.
                int arr = _courses.Count + 1;
                App.data1 = new string[arr]; App.data2 = new string[arr]; App.data3 = new string[arr]; App.data4 = new string[arr];
                App.data5 = new string[arr]; App.data6 = new string[arr]; App.data7 = new string[arr]; App.data8 = new string[arr];
                App.data9 = new string[arr]; App.data10 = new string[arr]; App.data11 = new string[arr]; App.data12 = new string[arr];
                App.data13 = new string[arr]; App.data14 = new string[arr]; App.data15 = new string[arr]; App.data16 = new string[arr];
                App.data17 = new string[arr]; App.data18 = new string[arr]; App.data19 = new string[arr]; App.data20 = new string[arr];
                App.data21 = new string[arr]; App.data22 = new string[arr]; App.data23 = new string[arr]; App.data24 = new string[arr];
                App.data25 = new string[arr]; App.data26 = new string[arr];
                App.datasignature1 = new string[arr]; App.datasignature2 = new string[arr]; App.datasignature3 = new string[arr]; App.datasignature4 = new string[arr];
                App.datasignature5 = new string[arr]; App.datasignature6 = new string[arr]; App.datasignature7 = new string[arr]; App.datasignature8 = new string[arr];
                App.datasignature9 = new string[arr]; App.datasignature10 = new string[arr]; App.datasignature11 = new string[arr]; App.datasignature12 = new string[arr];
                App.datasignature13 = new string[arr]; App.datasignature14 = new string[arr];
                App.datalast1 = new string[arr]; App.datalast2 = new string[arr]; App.datalast3 = new string[arr]; App.datalast4 = new string[arr];
                App.datalast5 = new string[arr]; App.datalast6 = new string[arr]; App.datalast7 = new string[arr]; App.datalast8 = new string[arr];
                App.datalast9 = new string[arr]; App.datalast10 = new string[arr]; App.datalast11 = new string[arr]; App.datalast12 = new string[arr];
                App.datalast13 = new string[arr]; App.datalast14 = new string[arr];
                App.data_back_color = new System.Drawing.Color[arr];
                App.data_Fore_color = new System.Drawing.Color[arr];
                for (int i = 0; i < _courses.Count; i++)
                {
                    var r = _courses[i];
                    App.data1[i] = r.course_name;
                    App.data2[i] = r.provider_name;
                    App.data3[i] = r.start_date;
                    App.data4[i] = r.hours;
                    // The certificate prints as a localized yes word instead of the emoji, and as
                    // empty when there is none.
                    App.data5[i] = r.cert_icon == "📜" ? (isAr ? "نعم" : "Yes") : "";
                    App.data6[i] = r.status_display;
                }
                App.ReportName = App.rep_hed1;
                var pw = new Tools.PrintPreviewWindow("Store_code", App.rep_hed1);
                pw.ApplyTheme(_isDarkMode);
                // ShowDialog blocks until the preview closes, so the status message appears
                // afterwards.
                pw.ShowDialog();
                UpdateStatus(isAr ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ═══════ HELP & WINDOW ═══════
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window is owned by the hosting window and shown modally in the page's
            // language.
            var help = new Windows.EmpTrainingHelpWindow(_language) { Owner = Window.GetWindow(this) };
            help.ShowDialog();
        }

        /// <summary>
        /// Only collapses the control, which keeps its selection and loaded data.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside a desktop window the page is closed through it. Otherwise the page detaches
            // itself by clearing its parent ContentControl, and if neither applies nothing
            // happens.
            var desk = Window.GetWindow(this) as desktop;
            if (desk != null) desk.CloseCurrentPage();
            else { var p = this.Parent as ContentControl; if (p != null) p.Content = null; }
        }

        // ═══════ STATUS BAR ═══════
        private void UpdateStatus(string msg, bool isSuccess)
        {
            // A failing toast is ignored so the status text and indicator still update.
            try { Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        // ═══════ THEME ═══════
        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the theme and replaces the page's own brush resources by key. Panels already
            // built keep their colours until the next load.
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
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
            // The null-conditional call skips the search control when it is absent.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Creates a new brush on each call from a hex colour string.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ═══════ LANGUAGE ═══════
        private void ApplyLanguage()
        {
            // The whole page flips to right-to-left for Arabic. The employee placeholder is set
            // only when no code is chosen, so a preselected employee's text is kept.
            bool isAr = _language == ArabicLanguage;
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = isAr ? "سجل تدريب الموظف" : "Employee Training Record";
            txtPageSubtitle.Text = isAr ? "عرض تفصيلي للدورات والشهادات" : "Detailed view of courses & certificates";
            lblSelectEmp.Text = isAr ? "اختر الموظف" : "Select Employee";
            if (string.IsNullOrEmpty(_selectedEmpCode))
                txtEmployee.Text = isAr ? "— اختر الموظف —" : "— Select employee —";
            lblK1.Text = isAr ? "الدورات" : "Courses";
            lblK2.Text = isAr ? "مكتمل" : "Completed";
            lblK3.Text = isAr ? "الساعات" : "Hours";
            lblK4.Text = isAr ? "شهادات" : "Certificates";
            lblK5.Text = isAr ? "التكلفة" : "Cost";
            lblK6.Text = isAr ? "نسبة الإتمام" : "Completion";
            lblCourseList.Text = isAr ? "📚 الدورات التدريبية" : "📚 Training Courses";
            lblCatBreak.Text = isAr ? "📂 التصنيفات" : "📂 Categories";
            lblTimeline.Text = isAr ? "📅 الجدول الزمني" : "📅 Timeline";
            colCourse.Header = isAr ? "الدورة" : "Course";
            colProvider.Header = isAr ? "المزوّد" : "Provider";
            colDate.Header = isAr ? "التاريخ" : "Date";
            colHours.Header = isAr ? "ساعات" : "Hours";
            colStatus.Header = isAr ? "الحالة" : "Status";
            txtStatus.Text = isAr ? "اختر موظفاً" : "Select an employee";
        }

        /// <summary>
        /// Eight bar colours that BuildCategories cycles through by rank.
        /// </summary>
        private static readonly string[] BarColors = { "#4F46E5", "#7E22CE", "#0F766E", "#F59E0B", "#EF4444", "#EC4899", "#3B82F6", "#06B6D4" };
    }
}
