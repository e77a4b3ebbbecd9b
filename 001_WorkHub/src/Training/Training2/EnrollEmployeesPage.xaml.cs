/*
 * Lets a user pick a planned or in-progress training course and see every active employee, marked
 * as enrolled in it or not, then enroll or unenroll a checked set in bulk. The constructor checks
 * the "training" add permission and then loads the department filter and the course list. Choosing
 * a course sets _selectedCourseCode, and LoadEmployees uses it to rebuild _enrolledEmpCodes and
 * _allEmps. The search box and department combo narrow _allEmps into _filteredEmps for the grid,
 * while counts and the enroll and unenroll actions read the is_selected flags on the whole of
 * _allEmps. After each bulk change the course's enrolled_count is recounted, the change is
 * reported to the optional SyncService, and both lists reload with the same course reselected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Training.Training2
{
    public partial class EnrollEmployeesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Fixed at construction; 0 selects the Arabic name columns, Arabic text and right-to-left
        /// layout, and any other value selects English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Changed by ApplyTheme; LoadCourses reads it to pick row colors, so rows already built
        /// keep their old colors until the next reload.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws, and every Track call checks
        /// for null first, so the page still works without sync.
        /// </summary>
        private readonly Services.SyncService _syncService;
        /// <summary>
        /// An empty string means no course is chosen; the enroll, unenroll, print and filter
        /// handlers all return early on it.
        /// </summary>
        private string _selectedCourseCode = "";
        /// <summary>
        /// Holds the whole course list from the last load; ApplyCourseSearch filters it in memory
        /// without querying again.
        /// </summary>
        private List<CourseItem> _allCourses = new();
        /// <summary>
        /// Holds every active employee with per-row check flags; counts and bulk actions read this
        /// list rather than the filtered one, so a checked row hidden by a filter still takes part.
        /// </summary>
        private List<EmpEnrollRow> _allEmps = new();
        /// <summary>
        /// The subset currently bound to the grid; Select All and Clear act only on these rows.
        /// </summary>
        private List<EmpEnrollRow> _filteredEmps = new();
        /// <summary>
        /// emp_id values enrolled in the current course, matched against emp_code to mark each row.
        /// </summary>
        private HashSet<string> _enrolledEmpCodes = new();

        public EnrollEmployeesPage()
        {
            InitializeComponent();
            // Without add permission the page is denied and the constructor returns before any
            // data loads, leaving every field at its default.
            if (!Services.PermissionGate.CanAdd("training"))
            { Services.PermissionGate.DenyAndClose(this); return; }
            // Button gating waits for Loaded so that the buttons exist in the visual tree.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "training");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // A failure to create the sync service is swallowed, and the page runs without sync
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Only departments and courses load here; employees wait until a course is selected.
            LoadDepts();
            LoadCourses();
        }

        private void LoadDepts()
        {
            try
            {
                // The name column depends on the language and is aliased nm, so the reading code
                // is the same for both.
                string col = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {col} as nm FROM departments ORDER BY {col}");
                // The leading option with an empty Code means all departments, because
                // ApplyEmpFilters skips the department test on an empty value.
                var list = new List<object> { new LookupOption { Code = "", Name = _language == 0 ? "— كل الأقسام —" : "— All Departments —" } };
                foreach (DataRow row in dt.Rows)
                    list.Add(new LookupOption { Code = row["code"]?.ToString() ?? "", Name = row["nm"]?.ToString() ?? "" });
                cmbDept.DisplayMemberPath = "Name";
                cmbDept.SelectedValuePath = "Code";
                cmbDept.ItemsSource = list;
                // Index 0 picks the all-departments option; on any error the combo is left as it
                // was and nothing is reported.
                cmbDept.SelectedIndex = 0;
            }
            catch { }
        }

        private void LoadCourses()
        {
            try
            {
                string col = _language == 0 ? "aname" : "ename";
                // Lists only Planned and InProgress courses, the latest start date first.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT course_code, {col} as cname, start_date, status, enrolled_count, max_participants
                    FROM training_courses
                    WHERE   status IN ('Planned','InProgress')
                    ORDER BY start_date DESC");

                // A new list replaces the old one, so a reload after a bulk change shows fresh
                // counts.
                _allCourses = new();
                foreach (DataRow r in dt.Rows)
                {
                    string status = r["status"]?.ToString() ?? "Planned";
                    // Null counts become 0, and a max_participants of 0 is shown as having no
                    // limit.
                    int    enrolled = r["enrolled_count"] != DBNull.Value ? Convert.ToInt32(r["enrolled_count"]) : 0;
                    int    max_p    = r["max_participants"] != DBNull.Value ? Convert.ToInt32(r["max_participants"]) : 0;
                    DateTime? sd    = r["start_date"] == DBNull.Value ? null : Convert.ToDateTime(r["start_date"]);

                    // Example: enrolled 12 and max 30 gives enroll_text "12/30", while enrolled 12
                    // and max 0 gives "12"; a null start date shows a dash.
                    var (txt, col2) = GetCourseStatusDisplay(status);
                    _allCourses.Add(new CourseItem
                    {
                        course_code = r["course_code"]?.ToString() ?? "",
                        name        = r["cname"]?.ToString() ?? "",
                        date_display = sd?.ToString("yyyy-MM-dd") ?? "—",
                        status_display = txt,
                        status_color = col2,
                        enrolled    = enrolled,
                        max_p       = max_p,
                        enroll_text = max_p > 0 ? $"{enrolled}/{max_p}" : $"{enrolled}",
                        bg = ToBrush(_isDarkMode ? "#1E293B" : "#F8FAFC"),
                        fg = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B"),
                    });
                }
                // Reapplies the current search text so a reload keeps the visible filter.
                ApplyCourseSearch();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Maps a course status to a label in the current language and a badge color; any other
        /// status is shown as raw text with a fallback color.
        /// </summary>
        private (string, SolidColorBrush) GetCourseStatusDisplay(string status) => status switch
        {
            "Planned"    => (_language == 0 ? "مخطط" : "Planned", ToBrush("#3B82F6")),
            "InProgress" => (_language == 0 ? "جاري" : "In Progress", ToBrush("#F59E0B")),
            _            => (status, ToBrush("#64748B")),
        };

        private void LoadEmployees()
        {
            try
            {
                string empCol  = _language == 0 ? "full_name_ar" : "full_name_en";
                string deptCol = _language == 0 ? "aname" : "ename";
                // Doubles single quotes so the course code can be placed inside a SQL string
                // literal.
                string c = _selectedCourseCode.Replace("'", "''");

                // جلب الموظفين المسجلين في هذه الدورة
                _enrolledEmpCodes = new HashSet<string>();
                var enrDt = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_id FROM training_enrollments WHERE course_id=N'{c}'");
                foreach (DataRow r in enrDt.Rows)
                    _enrolledEmpCodes.Add(r["emp_id"]?.ToString() ?? "");

                // Loads every active employee, whatever their department; the left joins keep
                // employees with no department or job title, and ISNULL turns the missing names
                // into empty strings.
                var empDt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.emp_code, e.{empCol} as ename,
                           ISNULL(d.{deptCol},'') as dname, 
                           ISNULL(j.{deptCol},'') as jname, 
                           e.dept_id
                    FROM employees e
                    LEFT JOIN departments d ON e.dept_id=d.Id
                    LEFT JOIN job_titles j ON e.job_title_id=j.Id
                    WHERE e.is_active=1
                    ORDER BY e.{empCol}");

                // Rebuilding resets every is_selected to false, so checks are lost on each reload
                // or course change.
                _allEmps = new();
                foreach (DataRow r in empDt.Rows)
                {
                    string code = r["emp_code"]?.ToString() ?? "";
                    bool alreadyEnrolled = _enrolledEmpCodes.Contains(code);
                    _allEmps.Add(new EmpEnrollRow
                    {
                        emp_code   = code,
                        emp_no     = code,
                        emp_name   = r["ename"]?.ToString() ?? "",
                        dept_name  = r["dname"]?.ToString() ?? "",
                        job_name   = r["jname"]?.ToString() ?? "",
                        dept_code  = r["dept_id"]?.ToString() ?? "",
                        already_enrolled = alreadyEnrolled,
                        already_icon = alreadyEnrolled ? "✅" : "",
                        is_selected = false
                    });
                }
                ApplyEmpFilters();
                // Example: 120 active rows and 8 enrollment ids give "Loaded 120 employees (8
                // enrolled)"; the second figure counts enrollment ids, which need not all be among
                // the active rows.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allEmps.Count} موظف ({_enrolledEmpCodes.Count} مسجل)" : $"Loaded {_allEmps.Count} employees ({_enrolledEmpCodes.Count} enrolled)", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void ApplyCourseSearch()
        {
            // Case-insensitive substring match on the course name only; an empty query binds the
            // full list itself.
            string q = txtCourseSearch.Text?.Trim().ToLower() ?? "";
            lstCourses.ItemsSource = string.IsNullOrEmpty(q) ? _allCourses :
                _allCourses.Where(c => c.name.ToLower().Contains(q)).ToList();
        }

        private void ApplyEmpFilters()
        {
            string q    = txtEmpSearch.Text?.Trim().ToLower() ?? "";
            string deptF = cmbDept.SelectedValue as string ?? "";

            // A row passes when the query is empty or occurs in its name or number, and the
            // department is empty or equals dept_code; for example "ali" with no department keeps
            // every row whose name or number contains "ali".
            _filteredEmps = _allEmps.Where(r =>
            {
                if (!string.IsNullOrEmpty(q)
                    && !r.emp_name.ToLower().Contains(q)
                    && !r.emp_no.ToLower().Contains(q)) return false;
                if (!string.IsNullOrEmpty(deptF) && r.dept_code != deptF) return false;
                return true;
            }).ToList();

            dgEmployees.ItemsSource = _filteredEmps;
            // The count reads _allEmps, so narrowing the filter does not change it.
            UpdateSelectedCount();
        }

        private void UpdateSelectedCount()
        {
            // Counts only checked rows not yet enrolled, which is exactly the set Enroll would
            // insert; checked enrolled rows, which Unenroll acts on, are left out.
            int count = _allEmps.Count(e => e.is_selected && !e.already_enrolled);
            txtKSelected.Text = count.ToString();
        }

        private void BtnUnenroll_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_selectedCourseCode)) return;

            // Only checked rows that are already enrolled are removed.
            var toUnenroll = _allEmps.Where(emp => emp.is_selected && emp.already_enrolled).ToList();
            if (toUnenroll.Count == 0)
            {
                UpdateStatus(_language == 0 ? "لم يتم تحديد موظفين مسجلين" : "No enrolled employees selected", false);
                return;
            }

            // Any answer other than Yes cancels with no change.
            if (MessageBox.Show(
                _language == 0 ? $"إلغاء تسجيل {toUnenroll.Count} موظف من الدورة؟" : $"Unenroll {toUnenroll.Count} employees?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

            try
            {
                string c = _selectedCourseCode.Replace("'", "''");
                int comp = App.CompanyId;
                // Each employee runs in its own try block, so one failed delete is counted and the
                // loop goes on.
                int deleted = 0, failed = 0;

                foreach (var emp in toUnenroll)
                {
                    try
                    {
                        string empC = emp.emp_code.Replace("'", "''");
                        DatabaseHelper.ExecuteNonQuery($@"
                    DELETE FROM training_enrollments
                    WHERE course_id=N'{c}' AND emp_id=N'{empC}'");

                        if (_syncService != null)
                            _syncService.TrackDelete("training_enrollments", 0,
                                new { course_id = c, emp_id = emp.emp_code });
                        deleted++;
                    }
                    catch { failed++; }
                }

                try
                {
                    // The count is rebuilt from the enrollment table instead of being decremented,
                    // so it matches the stored rows even when some deletes failed; a failure of
                    // this step is swallowed and not shown.
                    DatabaseHelper.ExecuteNonQuery($@"
                UPDATE training_courses
                SET enrolled_count=(SELECT COUNT(*) FROM training_enrollments 
                                    WHERE course_id=N'{c}')
                WHERE course_code=N'{c}'");
                    if (_syncService != null)
                    {
                        // The count is read back so the sync record carries the same value that
                        // was stored.
                        int enrolledCount = DatabaseHelper.ExecuteScalar<int>(
                            "SELECT COUNT(*) FROM training_enrollments WHERE course_id=N'" + c + "'");
                        var _upE = new { course_code = c, enrolled_count = enrolledCount };
                        _syncService.TrackUpdate("training_courses", 0, _upE, _upE);
                    }
                }
                catch
                {
                }

                string msg = _language == 0
                    ? $"تم إلغاء تسجيل {deleted} موظف" + (failed > 0 ? $" ({failed} فشل)" : "")
                    : $"Unenrolled {deleted} employees" + (failed > 0 ? $" ({failed} failed)" : "");
                // The status is green only when every delete succeeded.
                UpdateStatus(msg, failed == 0);
                // The code is kept first because reloading the courses replaces the list items and
                // the selection handler can reset _selectedCourseCode; reselecting by code
                // restores the course when it is still listed.
                string selCode = _selectedCourseCode;
                LoadCourses();
                lstCourses.SelectedItem = _allCourses.FirstOrDefault(c => c.course_code == selCode);
                LoadEmployees();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnEnroll_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_selectedCourseCode)) return;

            // Mirrors unenroll: only checked rows that are not yet enrolled are inserted.
            var toEnroll = _allEmps.Where(emp => emp.is_selected && !emp.already_enrolled).ToList();
            if (toEnroll.Count == 0)
            {
                UpdateStatus(_language == 0 ? "لم يتم تحديد موظفين جدد" : "No new employees selected", false);
                return;
            }

            if (MessageBox.Show(
                _language == 0 ? $"تسجيل {toEnroll.Count} موظف في الدورة؟" : $"Enroll {toEnroll.Count} employees?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            try
            {
                string c    = _selectedCourseCode.Replace("'", "''");
                int    comp = App.CompanyId;
                int enrolled = 0, failed = 0;

                foreach (var emp in toEnroll)
                {
                    try
                    {
                        string empC = emp.emp_code.Replace("'", "''");
                        // Each new row gets the server time from GETDATE(), status Enrolled, the
                        // company id, App.UserCode and the machine name.
                        DatabaseHelper.ExecuteNonQuery($@"
                            INSERT INTO training_enrollments
                                (course_id, emp_id, enrollment_date, status, company_id, Iding, pc_nm)
                            VALUES
                                (N'{c}', N'{empC}', GETDATE(), N'Enrolled',
                                 {comp}, {App.UserCode}, N'{Environment.MachineName}')");

                        if (_syncService != null)
                        {
                            var row = new { course_id = c, emp_id = emp.emp_code, status = "Enrolled" };
                            // The Id sent to sync is taken as the highest Id in the enrollment
                            // table right after the insert.
                            int tEnrId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM training_enrollments");
                            _syncService.TrackInsert("training_enrollments", tEnrId, row);
                        }
                        enrolled++;
                    }
                    catch { failed++; }
                }

                try
                {
                    // Same recount as in unenroll, so enrolled_count equals the number of
                    // enrollment rows for the course.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE training_courses
                        SET enrolled_count=(SELECT COUNT(*) FROM training_enrollments 
                                            WHERE course_id=N'{c}'  )
                        WHERE course_code=N'{c}'  ");
                    if (_syncService != null)
                    {
                        int enrolledCount = DatabaseHelper.ExecuteScalar<int>(
                            "SELECT COUNT(*) FROM training_enrollments WHERE course_id=N'" + c + "'");
                        var _up2 = new { course_code = c, enrolled_count = enrolledCount };
                        _syncService.TrackUpdate("training_courses", 0, _up2, _up2);
                    }
                }
                catch
                {
                }

                string msg = _language == 0
                    ? $"تم تسجيل {enrolled} موظف" + (failed > 0 ? $" ({failed} فشل)" : "")
                    : $"Enrolled {enrolled} employees" + (failed > 0 ? $" ({failed} failed)" : "");
                UpdateStatus(msg, failed == 0);
                // Same reselection as in unenroll, followed by an employee reload that shows the
                // new check marks.
                string selCode = _selectedCourseCode;
                LoadCourses();
                lstCourses.SelectedItem = _allCourses.FirstOrDefault(c => c.course_code == selCode);
                LoadEmployees();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prints every enrolled row of the current course, whatever the filters or checks;
                // with no course the list is empty and only a message is shown.
                var all = !string.IsNullOrEmpty(_selectedCourseCode) ? _allEmps.Where(emp => emp.already_enrolled).ToList() : new List<EmpEnrollRow>();
                if (all.Count == 0) { UpdateStatus(_language == 0 ? "لا يوجد موظفين مسجلين للطباعة" : "No enrolled employees to print", false); return; }

                bool ar = _language == 0;
                // The report title uses the course name shown in the header card.
                string capt = txtKCourse.Text;
                App.doc_orin = "1";
                App.rep_hed1 = (ar ? "قائمة المسجلين - " : "Enrolled Employees - ") + capt;
                App.rep_sub_hed1 = App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";

                // Report settings live in shared App fields, so each one used is reset before
                // filling, or values from an earlier report would remain.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = App.rep_cols_wl[i] = App.rep_cols_l2[i] = App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Only columns 1 to 4 carry data; columns from startCol through 26 get width 0 and
                // the header value -10.
                int startCol = 5;
                App.rep_cols[1] = ar ? "الرقم"    : "No.";
                App.rep_cols[2] = ar ? "الموظف" : "Employee";
                App.rep_cols[3] = ar ? "القسم"  : "Department";
                App.rep_cols[4] = ar ? "الوظيفة" : "Job Title";
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 9;
                App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 4;
                for (int i = startCol; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // The arrays hold one slot more than there are rows, and only indices 0 to Count-1
                // are filled; for example 3 enrolled employees give arrays of length 4 with the
                // last slot null.
                int rc = all.Count + 1;
                // Every data, signature, last-row and color array is reallocated, so none keeps
                // rows from an earlier report.
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc]; App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc]; App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc]; App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc]; App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc]; App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc]; App.data25 = new string[rc]; App.data26 = new string[rc]; App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc]; App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc]; App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc]; App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc]; App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc]; App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc]; App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc]; App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc]; App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc]; App.datalast13 = new string[rc]; App.datalast14 = new string[rc]; App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];

                for (int i = 0; i < all.Count; i++)
                {
                    var r = all[i];
                    App.data1[i] = r.emp_no;
                    App.data2[i] = r.emp_name;
                    App.data3[i] = r.dept_name;
                    App.data4[i] = r.job_name;
                }

                App.ReportName = App.rep_hed1;
                // The preview is modal, so the status line changes only after it closes.
                var win = new Work_Hub.Tools.PrintPreviewWindow("Store_code", App.rep_hed1);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
                UpdateStatus(ar ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void LstCourses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selected course fills the header cards and loads its employees; a max of 0 shows
            // capacity as "∞".
            if (lstCourses.SelectedItem is CourseItem c)
            {
                btnUnenroll.IsEnabled = true;
                _selectedCourseCode = c.course_code;
                txtKCourse.Text     = c.name;
                txtKCapacity.Text   = c.max_p > 0 ? c.max_p.ToString() : "∞";
                txtKEnrolled.Text   = c.enrolled.ToString();
                btnEnroll.IsEnabled = true;
                LoadEmployees();
            }
            else
            {
                // On deselection only the buttons and course code are cleared, and the cards and
                // grid keep their earlier contents.
                btnUnenroll.IsEnabled = false;
                _selectedCourseCode = "";
                btnEnroll.IsEnabled = false;
            }
        }
        private void ChkEmp_Click(object sender, RoutedEventArgs e) => UpdateSelectedCount();
        private void TxtCourseSearch_Changed(object sender, TextChangedEventArgs e) => ApplyCourseSearch();
        /// <summary>
        /// Ignores changes before Loaded, such as the combo's SelectedIndex set while the
        /// constructor runs, and while no course is chosen.
        /// </summary>
        private void TxtEmpSearch_Changed(object sender, TextChangedEventArgs e)
        { if (IsLoaded && !string.IsNullOrEmpty(_selectedCourseCode)) ApplyEmpFilters(); }
        private void CmbDept_Changed(object sender, SelectionChangedEventArgs e)
        { if (IsLoaded && !string.IsNullOrEmpty(_selectedCourseCode)) ApplyEmpFilters(); }
        /// <summary>
        /// Checks only the filtered rows that are not yet enrolled, then redraws the grid so the
        /// checkboxes show the new flags.
        /// </summary>
        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        { foreach (var emp in _filteredEmps.Where(emp => !emp.already_enrolled)) emp.is_selected = true; dgEmployees.Items.Refresh(); UpdateSelectedCount(); }
        /// <summary>
        /// Unchecks every filtered row, including enrolled ones checked for unenroll.
        /// </summary>
        private void BtnDeselectAll_Click(object sender, RoutedEventArgs e)
        { foreach (var emp in _filteredEmps) emp.is_selected = false; dgEmployees.Items.Refresh(); UpdateSelectedCount(); }
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var help = new Windows.EnrollHelpWindow(_language) { Owner = Window.GetWindow(this) };
            help.ShowDialog();
        }
        /// <summary>
        /// Only collapses the page; its state is kept.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Prefers the host desktop window's page closing; otherwise it clears the parent
            // ContentControl, and if neither applies nothing happens.
            if ((Window.GetWindow(this)) is desktop D) { D.CloseCurrentPage(); return; }
            if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool isSuccess)
        {
            // A toast failure is ignored, so the status text and indicator below are always
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Sets the grid background and page-level brush resources for either theme; course rows
        /// already built keep their colors until LoadCourses runs again.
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
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Parses a hex color string into a brush; ColorConverter throws on a string it cannot
        /// parse.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic switches the whole page to right-to-left layout.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text    = ar ? "تسجيل الموظفين في الدورات" : "Enroll Employees";
            txtPageSubtitle.Text = ar ? "إضافة موظفين إلى دورة تدريبية" : "Add employees to a training course";
            lblKCourse.Text   = ar ? "الدورة" : "Course";
            lblKCapacity.Text = ar ? "السعة" : "Capacity";
            lblKEnrolled.Text = ar ? "مسجل حالياً" : "Currently Enrolled";
            lblKSelected.Text = ar ? "محدد للتسجيل" : "Selected to Enroll";
            lblSelectCourse.Text = ar ? "اختر الدورة" : "Select Course";
            txtCourseSearch.ToolTip = ar ? "بحث في الدورات" : "Search courses";
            txtEmpSearch.ToolTip    = ar ? "بحث بالاسم أو الرقم" : "Search by name or number";
            txtSelectAllBtn.Text = ar ? "الكل" : "All";
            txtDeselectBtn.Text  = ar ? "إلغاء" : "Clear";
            colEmpNo.Header       = ar ? "الرقم" : "No.";
            colEmpName.Header     = ar ? "الموظف" : "Employee";
            colDept.Header        = ar ? "القسم" : "Department";
            colJob.Header         = ar ? "الوظيفة" : "Job Title";
            colAlready.Header     = ar ? "مسجل" : "Enrolled";
            txtUnenrollBtn.Text   = ar ? "إلغاء تسجيل المحددين" : "Unenroll Selected";
            txtEnrollBtn.Text     = ar ? "تسجيل المحددين" : "Enroll Selected";
            // The status line starts as a prompt to pick a course, since no employees are shown
            // until one is selected.
            txtStatus.Text        = ar ? "اختر دورة أولاً" : "Select a course first";
        }
    }
}
