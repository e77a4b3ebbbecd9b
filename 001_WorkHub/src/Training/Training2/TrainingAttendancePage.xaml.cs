/*
 * Shows the employees enrolled in a training course for one session date, lets the user set each
 * person's attendance status and times, and saves them to the attendance table. Choosing a course
 * or date reloads _rows from the database, and _rows is the single list that the grid, the KPI
 * counters, export, print and save all read. Save inserts or updates one record per row and then
 * recalculates each enrollee's attendance percentage for the whole course. When a sync service is
 * available, every write is also reported to it. Theme and language are applied once in the
 * constructor, and ApplyTheme can be called again later.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using System.Windows.Shapes;
using System.IO;
using System.Text;
using Work_Hub.Services;
using Microsoft.Win32;
using System.Windows.Threading;

namespace Work_Hub.Training.Training2
{
    public partial class TrainingAttendancePage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once in the constructor; 0 selects the right-to-left Arabic texts and the Arabic
        /// name columns in queries, and any other value selects English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Kept up to date by ApplyTheme so that the print preview opens in the same theme as the
        /// page.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// An empty string means no course is chosen; LoadAttendance and Save both stop early in
        /// that case.
        /// </summary>
        private string _selectedCourseCode = "";

        /// <summary>
        /// Stays null when there is no connection string or the constructor throws; every tracking
        /// call checks for null first, so saving still works without sync.
        /// </summary>
        private readonly SyncService _syncService;
        /// <summary>
        /// One shared list instance serves as the status choices for every row.
        /// </summary>
        private static readonly List<string> StatusOptions = new List<string> { "Present", "Absent", "Late", "Excused" };

        /// <summary>
        /// Holds the rows currently shown; each row's exists_in_db flag decides whether Save runs
        /// an UPDATE or an INSERT.
        /// </summary>
        private List<AttRow> _rows = new List<AttRow>();

        public TrainingAttendancePage()
        {
            // The permission check runs right after the controls are created; if access is
            // refused, the constructor returns before language, theme or courses are set up.
            InitializeComponent();
            if (!PermissionGate.RequireAccess(this, "training", autoClose: true)) return;
            // Button permissions are applied on Loaded, when the button elements are in the visual
            // tree.
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "training");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Today is the default session date. If a date-change event fires here,
            // DpSession_Changed ignores it because the control is not loaded yet.
            dpSession.SelectedDate = DateTime.Today;
            // Any failure while building the sync service is swallowed, so the page opens with
            // _syncService left null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Courses load last so that the texts and theme are already in place when the combo
            // box fills.
            LoadCourses();
        }

        private void LoadCourses()
        {
            // Only courses in the three listed statuses are offered, newest start date first; a
            // query failure shows its message in the status bar and leaves the combo box empty.
            try
            {
                // The course name column is chosen by language; the value is a fixed literal,
                // never user input.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT course_code, {nameCol} as cname
                    FROM training_courses
                    WHERE  status IN ('Planned','InProgress','Completed')
                    ORDER BY start_date DESC");

                // A placeholder with an empty Code always comes first, so selecting it clears
                // _selectedCourseCode and shows the empty-state message.
                var opts = new List<object> { new LookupOption {
                    Code = "", Name = _language == 0 ? "— اختر الدورة —" : "— Select Course —" } };
                foreach (DataRow r in dt.Rows)
                    opts.Add(new LookupOption {
                        Code = r["course_code"]?.ToString() ?? "", Name = r["cname"]?.ToString() ?? "" });

                cmbCourse.DisplayMemberPath = "Name";
                cmbCourse.SelectedValuePath = "Code";
                cmbCourse.ItemsSource = opts;
                // Selecting index 0 picks the placeholder; if the selection-changed handler is
                // wired, it runs LoadAttendance with no course and the grid stays empty.
                cmbCourse.SelectedIndex = 0;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ════════════════════════════════════════════════════════════
        //  DATA LOADING
        // ════════════════════════════════════════════════════════════

        private void LoadAttendance()
        {
            // Clears the list and the grid before any check, so a failed or empty load never
            // leaves the previous course's rows on screen or counted in the KPIs.
            _rows = new List<AttRow>();
            dgAttendance.ItemsSource = null;

            // Without both a course and a date, only the empty-state message and zeroed KPIs are
            // shown.
            if (string.IsNullOrEmpty(_selectedCourseCode) || !dpSession.SelectedDate.HasValue)
            {
                txtEmpty.Visibility = Visibility.Visible;
                UpdateKPIs();
                return;
            }

            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string dptCol = _language == 0 ? "aname" : "ename";
                // Doubling single quotes keeps a code such as A'B inside the SQL literal as A''B;
                // the same escaping is used when saving.
                string courseEsc = _selectedCourseCode.Replace("'", "''");
                // yyyy-MM-dd is the same format Save writes, so reloading a saved date finds its
                // records.
                string sessionDate = dpSession.SelectedDate.Value.ToString("yyyy-MM-dd");

                // Load enrolled employees for this course
                var empDt = DatabaseHelper.ExecuteQuery($@"
                    SELECT en.emp_id, e.emp_code, e.{nameCol} as ename, ISNULL(d.{dptCol},'') as dname
                    FROM training_enrollments en
                    JOIN employees e ON en.emp_id=e.emp_code
                    LEFT JOIN departments d ON e.dept_id=d.Id
                    WHERE en.course_id=N'{courseEsc}'
                    ORDER BY e.{nameCol}");

                // Load existing attendance for this course+date
                var attDt = DatabaseHelper.ExecuteQuery($@"
                    SELECT * FROM training_attendance
                    WHERE course_id=N'{courseEsc}' AND session_date='{sessionDate}'");

                // Maps employee id to its existing attendance record for this course and date; if
                // there are duplicate ids, the last row read wins.
                var attMap = new Dictionary<string, DataRow>();
                foreach (DataRow r in attDt.Rows)
                    attMap[r["emp_id"]?.ToString() ?? ""] = r;

                // Every enrolled employee gets a row, whether or not attendance was recorded, so
                // the grid lists the full enrollment.
                foreach (DataRow er in empDt.Rows)
                {
                    string code = er["emp_code"]?.ToString() ?? "";
                    var row = new AttRow
                    {
                        emp_code = code,
                        emp_no = code,
                        emp_name = er["ename"]?.ToString() ?? "",
                        dept_name = er["dname"]?.ToString() ?? "",
                        status_options = StatusOptions
                    };

                    // Enrollment joins emp_id to emp_code, so the emp_code value is used as the
                    // key into the attendance map.
                    if (attMap.TryGetValue(code, out DataRow? att))
                    {
                        row.exists_in_db = true;
                        row.status = att["status"]?.ToString() ?? "Present";
                        // Stored times are shown as HH:mm only, and NULL becomes an empty string;
                        // for example, a stored time of 08:30:00 shows as 08:30.
                        row.check_in = att["check_in"] == DBNull.Value ? "" :
                            Convert.ToDateTime(att["check_in"]).ToString("HH:mm");
                        row.check_out = att["check_out"] == DBNull.Value ? "" :
                            Convert.ToDateTime(att["check_out"]).ToString("HH:mm");
                    }
                    else
                    {
                        // No record exists yet for this person and date; Save will INSERT one, and
                        // until then the row counts as Present in the KPIs.
                        row.exists_in_db = false;
                        row.status = "Present";   // default
                    }

                    _rows.Add(row);
                }

                dgAttendance.ItemsSource = _rows;
                // The empty message also shows when a course has no enrollments.
                txtEmpty.Visibility = _rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                UpdateKPIs();
                UpdateStatus(_language == 0
                    ? $"تم تحميل {_rows.Count} موظف"
                    : $"Loaded {_rows.Count} employees", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Total counts every row, including Excused rows, which are not counted in the present,
        /// absent or late figures.
        /// </summary>
        private void UpdateKPIs()
        {
            int total = _rows.Count;
            int present = _rows.Count(r => r.status == "Present");
            int absent = _rows.Count(r => r.status == "Absent");
            int late = _rows.Count(r => r.status == "Late");

            txtKTotal.Text = total.ToString();
            txtKPresent.Text = present.ToString();
            txtKAbsent.Text = absent.ToString();
            txtKLate.Text = late.ToString();
            // Late counts as attended. For example, 9 rows with 6 Present and 1 Late gives 700/9 ≈
            // 77.8, shown as 78%; with no rows the rate shows a dash.
            txtKRate.Text = total > 0 ? $"{(present + late) * 100.0 / total:F0}%" : "—";
        }

        /// <summary>
        /// Used for printing; any status outside the four known values is returned unchanged.
        /// </summary>
        private string GetLocalizedStatus(string status)
        {
            bool ar = _language == 0;
            switch (status)
            {
                case "Present": return ar ? "حاضر" : "Present";
                case "Absent": return ar ? "غائب" : "Absent";
                case "Late": return ar ? "متأخر" : "Late";
                case "Excused": return ar ? "مستأذن" : "Excused";
                default: return status;
            }
        }

        // ════════════════════════════════════════════════════════════
        //  QUICK ACTIONS
        // ════════════════════════════════════════════════════════════

        private void BtnMarkAllPresent_Click(object sender, RoutedEventArgs e)
        {
            // This only changes the rows in memory; nothing reaches the database until Save. The
            // grid is refreshed so it re-reads the changed values.
            foreach (var r in _rows) r.status = "Present";
            dgAttendance.Items.Refresh();
            UpdateKPIs();
        }

        /// <summary>
        /// Like the all-present action, this is in memory only until Save; the KPIs are recounted
        /// right after.
        /// </summary>
        private void BtnMarkAllAbsent_Click(object sender, RoutedEventArgs e)
        {
            foreach (var r in _rows) r.status = "Absent";
            dgAttendance.Items.Refresh();
            UpdateKPIs();
        }

        // ════════════════════════════════════════════════════════════
        //  SAVE
        // ════════════════════════════════════════════════════════════

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to save without a course, a date and at least one loaded row; this returns
            // without any message.
            if (string.IsNullOrEmpty(_selectedCourseCode) || !dpSession.SelectedDate.HasValue
                || _rows.Count == 0) return;

            try
            {
                string courseEsc = _selectedCourseCode.Replace("'", "''");
                string sessionDate = dpSession.SelectedDate.Value.ToString("yyyy-MM-dd");
                int companyId = App.CompanyId;
                // Counts rows written; the final message reports it.
                int saved = 0;

                foreach (var row in _rows)
                {
                    // emp_code is the same value that LoadAttendance matched against emp_id, so it
                    // is written as emp_id.
                    string empEsc = row.emp_code.Replace("'", "''");

                    // Build check_in/check_out strings or NULL
                    string checkInStr = !string.IsNullOrWhiteSpace(row.check_in)
                        ? $"'{sessionDate} {row.check_in.Replace("'", "''")}'" : "NULL";
                    // A filled time is written as the session date followed by the typed text, for
                    // example '<session date> 08:30'; a blank or whitespace-only time becomes NULL
                    // in both columns.
                    string checkOutStr = !string.IsNullOrWhiteSpace(row.check_out)
                        ? $"'{sessionDate} {row.check_out.Replace("'", "''")}'" : "NULL";

                    // exists_in_db comes from LoadAttendance, or from an earlier save in this
                    // session, and decides between UPDATE and INSERT.
                    if (row.exists_in_db)
                    {
                        // UPDATE existing record
                        DatabaseHelper.ExecuteNonQuery($@"
                            UPDATE training_attendance
                            SET status=N'{row.status}', check_in={checkInStr}, check_out={checkOutStr},
                                Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                            WHERE course_id=N'{courseEsc}'
                              AND emp_id=N'{empEsc}'
                              AND session_date='{sessionDate}'");

                        // TRACK: attendance status
                        if (_syncService != null)
                        {
                            // The snapshot identifies the record by course, employee and date
                            // rather than by its row id.
                            var snap = new { course_code = _selectedCourseCode, emp_id = row.emp_code,
                                            session_date = sessionDate, status = row.status };
                            // The same snapshot is passed as both the before and after values,
                            // with id 0.
                            _syncService.TrackUpdate("training_attendance", 0, snap, snap);
                        }
                    }
                    else
                    {
                        // INSERT new record
                        DatabaseHelper.ExecuteNonQuery($@"
                            INSERT INTO training_attendance
                                (course_id, emp_id, session_date, status, check_in, check_out,
                                 company_id, Iding, pc_nm)
                            VALUES
                                (N'{courseEsc}', N'{empEsc}', '{sessionDate}', N'{row.status}',
                                 {checkInStr}, {checkOutStr}, {companyId}, {App.UserCode},
                                 N'{Environment.MachineName}')");

                        // TRACK: new attendance
                        if (_syncService != null)
                        {
                            // The new record's id is looked up as the largest Id for this course,
                            // employee and date, and then passed to the insert tracking.
                            int newId = DatabaseHelper.ExecuteScalar<int>(
                                $@"SELECT MAX(Id) FROM training_attendance
                                   WHERE course_id=N'{courseEsc}' AND emp_id=N'{empEsc}' AND session_date='{sessionDate}'");
                            var snap = new { course_code = _selectedCourseCode, emp_id = row.emp_code,
                                            session_date = sessionDate, status = row.status };
                            _syncService.TrackInsert("training_attendance", newId, snap);
                        }
                    }

                    // Marking the row as stored makes a second Save on the same data UPDATE
                    // instead of inserting again.
                    row.exists_in_db = true;
                    saved++;
                }

                // Recalculate attendance_pct for each employee in this course
                try
                {
                    // Each enrollee's percentage covers all recorded sessions of the course, not
                    // just this date. For example, 3 Present, 1 Late and 1 Absent gives 4*100.0/5
                    // = 80.00, and an enrollee with no records gets 0.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE training_enrollments
                        SET attendance_pct = (
                            SELECT CASE WHEN COUNT(*)=0 THEN 0
                                ELSE CAST(SUM(CASE WHEN a.status IN ('Present','Late') THEN 1 ELSE 0 END)*100.0/COUNT(*) AS DECIMAL(5,2))
                            END
                            FROM training_attendance a
                            WHERE a.course_id=N'{courseEsc}'
                              AND a.emp_id=training_enrollments.emp_id)
                        WHERE course_id=N'{courseEsc}'");

                    // TRACK: attendance_pct changed
                    if (_syncService != null)
                    {
                        // Re-reads every enrollee's new percentage so each one can be reported to
                        // the sync service.
                        var empRows = DatabaseHelper.ExecuteQuery(
                            $"SELECT emp_id, attendance_pct FROM training_enrollments WHERE course_id=N'{courseEsc}'");
                        foreach (DataRow er in empRows.Rows)
                        {
                            var snap = new { course_id = courseEsc,
                                            emp_id = er["emp_id"]?.ToString(),
                                            attendance_pct = er["attendance_pct"] };
                            _syncService.TrackUpdate("training_enrollments", 0, snap, snap);
                        }
                    }
                }
                catch { }

                // Any failure in the percentage step is swallowed, so this success message still
                // appears once the attendance rows are written. An exception inside the row loop
                // skips this message, and rows already written stay saved.
                UpdateStatus(_language == 0
                    ? $"تم حفظ حضور {saved} موظف"
                    : $"Saved attendance for {saved} employees", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ════════════════════════════════════════════════════════════
        //  EXPORT / PRINT
        // ════════════════════════════════════════════════════════════

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Export needs loaded rows; an empty list only shows a message.
                if (_rows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات للتصدير" : "No data to export", false);
                    return;
                }

                // The summary line copies the KPI text boxes, so it reflects the last UpdateKPIs
                // call.
                bool ar = _language == 0;
                var lines = new List<string>
                {
                    ar ? "تقرير حضور التدريب" : "Training Attendance Report",
                    (ar ? "التاريخ" : "Date") + ": " + dpSession.SelectedDate?.ToString("yyyy-MM-dd"),
                    $"{(ar?"الإجمالي":"Total")}: {_rows.Count} | {(ar?"حاضر":"Present")}: {txtKPresent.Text} | {(ar?"غائب":"Absent")}: {txtKAbsent.Text} | {(ar?"نسبة":"Rate")}: {txtKRate.Text}",
                    ""
                };
                // The header column order matches the tab-separated fields written for each row
                // below; status is exported as stored, not localized.
                string header = ar
                    ? "الرقم\tالموظف\tالقسم\tالحالة\tدخول\tخروج"
                    : "No.\tEmployee\tDept\tStatus\tIn\tOut";
                lines.Add(header);

                foreach (var r in _rows)
                    lines.Add($"{r.emp_no}\t{r.emp_name}\t{r.dept_name}\t{r.status}\t{r.check_in}\t{r.check_out}");

                // The file goes to the user's Desktop and is named after the session date; the
                // course is not part of the name.
                string path = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    $"Attendance_{dpSession.SelectedDate?.ToString("yyyyMMdd")}.txt");

                // WriteAllLines replaces any existing file with the same name, so exporting two
                // courses for one date keeps only the last export.
                System.IO.File.WriteAllLines(path, lines, System.Text.Encoding.UTF8);
                UpdateStatus((ar ? "تم التصدير: " : "Exported: ") + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// طباعة حضور التدريب
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Fills the report values held on App and then opens the print preview modally; the
            // preview reads what is set here.
            try
            {
                if (_rows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات للطباعة" : "No data to print", false);
                    return;
                }

                bool ar = _language == 0;
                string dateStr = dpSession.SelectedDate?.ToString("yyyy-MM-dd") ?? "";

                App.doc_orin = "1";
                App.rep_hed1 = ar
                    ? $"حضور التدريب - {dateStr}"
                    : $"Training Attendance - {dateStr}";
                App.rep_sub_hed1 = $"{(ar?"حاضر":"Present")}: {txtKPresent.Text} | {(ar?"غائب":"Absent")}: {txtKAbsent.Text} | {(ar?"نسبة":"Rate")}: {txtKRate.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // The App report arrays are shared by every report, so widths, header values and
                // texts are reset first; otherwise values left by an earlier report would remain.
                for (int p = 1; p <= 9; p++) App.rep_cols_w[p] = 0d;
                for (int p = 0; p <= 20; p++)
                {
                    App.ssrep_cols_w[p] = 0d;
                    App.ssrep_cols_h[p] = -30d;
                    App.srep_cols[p] = "";
                }
                for (int p = 0; p <= 2; p++)
                {
                    App.rep_cols_l[p] = 0d; App.rep_cols_wl[p] = 0d;
                    App.rep_cols_l2[p] = 0d; App.rep_cols_wl2[p] = 0d;
                }
                for (int p = 1; p <= 6; p++) App.rep_cols_h[p] = 0d;

                // Columns from q onward are set to zero width below, and the six columns before it
                // carry this report's data.
                const int q = 7;
                App.rep_cols[1] = ar ? "الرقم" : "No.";
                App.rep_cols[2] = ar ? "الموظف" : "Employee";
                App.rep_cols[3] = ar ? "القسم" : "Department";
                App.rep_cols[4] = ar ? "الحالة" : "Status";
                App.rep_cols[5] = ar ? "دخول" : "In";
                App.rep_cols[6] = ar ? "خروج" : "Out";
                // Relative widths of the six printed columns add up to 20, with the employee name
                // getting the largest share.
                App.rep_cols_w[1] = 2.0d;
                App.rep_cols_w[2] = 6.0d;
                App.rep_cols_w[3] = 5.0d;
                App.rep_cols_w[4] = 3.0d;
                App.rep_cols_w[5] = 2.0d;
                App.rep_cols_w[6] = 2.0d;

                // Every column from q through 26 receives the same header value and zero width.
                for (int p = q; p <= 26; p++)
                {
                    App.rep_cols_h[p] = -10d;
                    App.rep_cols_w[p] = 0d;
                }

                // Each data array gets one slot more than there are rows, so the last slot stays
                // null.
                int numRows = _rows.Count + 1;
                App.data1 = new string[numRows]; App.data2 = new string[numRows];
                App.data3 = new string[numRows]; App.data4 = new string[numRows];
                App.data5 = new string[numRows]; App.data6 = new string[numRows];
                App.data7 = new string[numRows]; App.data8 = new string[numRows];
                App.data9 = new string[numRows]; App.data10 = new string[numRows];
                App.data11 = new string[numRows]; App.data12 = new string[numRows];
                App.data13 = new string[numRows]; App.data14 = new string[numRows];
                App.data15 = new string[numRows]; App.data16 = new string[numRows];
                App.data17 = new string[numRows]; App.data18 = new string[numRows];
                App.data19 = new string[numRows]; App.data20 = new string[numRows];
                App.data21 = new string[numRows]; App.data22 = new string[numRows];
                App.data23 = new string[numRows]; App.data24 = new string[numRows];
                App.data25 = new string[numRows]; App.data26 = new string[numRows];
                App.datasignature1 = new string[numRows]; App.datasignature2 = new string[numRows];
                App.datasignature3 = new string[numRows]; App.datasignature4 = new string[numRows];
                App.datasignature5 = new string[numRows]; App.datasignature6 = new string[numRows];
                App.datasignature7 = new string[numRows]; App.datasignature8 = new string[numRows];
                App.datasignature9 = new string[numRows]; App.datasignature10 = new string[numRows];
                App.datasignature11 = new string[numRows]; App.datasignature12 = new string[numRows];
                App.datasignature13 = new string[numRows]; App.datasignature14 = new string[numRows];
                App.datalast1 = new string[numRows]; App.datalast2 = new string[numRows];
                App.datalast3 = new string[numRows]; App.datalast4 = new string[numRows];
                App.datalast5 = new string[numRows]; App.datalast6 = new string[numRows];
                App.datalast7 = new string[numRows]; App.datalast8 = new string[numRows];
                App.datalast9 = new string[numRows]; App.datalast10 = new string[numRows];
                App.datalast11 = new string[numRows]; App.datalast12 = new string[numRows];
                App.datalast13 = new string[numRows]; App.datalast14 = new string[numRows];
                // The colour arrays are created but not filled, so each entry keeps its default
                // value.
                App.data_back_color = new System.Drawing.Color[numRows];
                App.data_Fore_color = new System.Drawing.Color[numRows];

                // Only data1 to data6 are filled, in the same order as the column headers; the
                // other arrays stay null.
                for (int n = 0; n < _rows.Count; n++)
                {
                    var row = _rows[n];
                    App.data1[n] = row.emp_no;
                    App.data2[n] = row.emp_name;
                    App.data3[n] = row.dept_name;
                    // Print shows the localized status, unlike export, which writes the stored
                    // value.
                    App.data4[n] = GetLocalizedStatus(row.status);
                    App.data5[n] = row.check_in;
                    App.data6[n] = row.check_out;
                }

                App.ReportName = App.rep_hed1;
                // The title set above is passed both as the report name and to the preview window.
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", App.rep_hed1);
                preview.ApplyTheme(_isDarkMode);
                // ShowDialog blocks until the preview is closed, so the status message appears
                // only afterwards.
                preview.ShowDialog();
                UpdateStatus(ar ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ════════════════════════════════════════════════════════════
        //  COURSE SELECTED
        // ════════════════════════════════════════════════════════════

        private void CmbCourse_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The placeholder's empty Code, or a null value, becomes an empty string, which makes
            // LoadAttendance show the empty state.
            _selectedCourseCode = cmbCourse.SelectedValue as string ?? "";
            LoadAttendance();
        }

        private void DpSession_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Date changes are ignored until the control has loaded, so a date change made during
            // construction does not trigger a load.
            if (IsLoaded) LoadAttendance();
        }

        /// <summary>
        /// Reloads from the database and discards any unsaved edits in the grid.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadAttendance();

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window is owned by the page's window and opened modally.
            new Work_Hub.Windows.AttendanceHelpWindow(_language)
                { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // This only hides the page; its rows and unsaved edits stay in memory.
            this.Visibility = Visibility.Collapsed;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // When the hosting window is a desktop, it closes the page itself; otherwise the page
            // removes itself from a parent ContentControl, and in any other host nothing happens.
            if (Window.GetWindow(this) is desktop desktopWindow)
                desktopWindow.CloseCurrentPage();
            else if (this.Parent is ContentControl parentControl)
                parentControl.Content = null;
        }

        private void UpdateStatus(string msg, bool isSuccess)
        {
            // A failing toast is ignored so that the status text and indicator are still updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            // The indicator turns green for success and red for failure.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        // ════════════════════════════════════════════════════════════
        //  THEME + LANGUAGE
        // ════════════════════════════════════════════════════════════

        public void ApplyTheme(bool isDarkMode)
        {
            // Replaces the brushes under five fixed resource keys in this control's own dictionary
            // and sets the main grid background directly; the keys must match the names the markup
            // looks up.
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
        /// Converts a hex colour string into a new brush each time it is called.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Language 0 switches the whole control to right-to-left layout along with the texts.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = ar ? "حضور التدريب" : "Training Attendance";
            txtPageSubtitle.Text = ar ? "تسجيل حضور الموظفين في الجلسات التدريبية"
                                      : "Record employee attendance per training session";

            lblKTotal.Text = ar ? "المسجلون" : "Enrolled";
            lblKPresent.Text = ar ? "حاضر" : "Present";
            lblKAbsent.Text = ar ? "غائب" : "Absent";
            lblKLate.Text = ar ? "متأخر" : "Late";
            lblKRate.Text = ar ? "نسبة الحضور" : "Attendance Rate";

            txtMarkAllBtn.Text = ar ? "الكل حاضر" : "All Present";
            txtAbsentAllBtn.Text = ar ? "الكل غائب" : "All Absent";
            txtSaveBtn.Text = ar ? "حفظ" : "Save";

            colEmpNo.Header = ar ? "الرقم" : "No.";
            colEmpName.Header = ar ? "الموظف" : "Employee";
            colDept.Header = ar ? "القسم" : "Department";
            colStatus.Header = ar ? "الحالة" : "Status";
            colCheckIn.Header = ar ? "دخول" : "In";
            colCheckOut.Header = ar ? "خروج" : "Out";

            // The empty-state message and the status bar both start by prompting for a course and
            // date.
            txtEmpty.Text = ar ? "اختر الدورة والتاريخ" : "Select course and date";
            txtStatus.Text = ar ? "اختر الدورة والتاريخ" : "Select course and date";
        }
    }
}
