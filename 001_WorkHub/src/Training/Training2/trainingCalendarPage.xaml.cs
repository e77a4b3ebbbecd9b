/*
 * Shows a monthly calendar of training courses read from the training_courses table, with
 * counters, CSV export, printing and per-course editing. LoadData fills the shared _courses cache
 * once, and every view works from that cache: BuildCalendar draws the grid, GetMonthCourses picks
 * the courses that overlap the shown month, and UpdateKPIs, export and print read that selection.
 * The month buttons change only _year and _month and then redraw, without querying again. Editing
 * a course opens a modal window, and closing it triggers a full reload so the change shows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Training.Training2
{
    public partial class TrainingCalendarPage : UserControl, IThemeable
    {
        /// <summary>
        /// Chosen once in the constructor; 0 selects Arabic text, right-to-left layout and the
        /// aname column, and any other value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Year and month currently on screen; the month is always kept in 1..12 by the navigation
        /// handlers.
        /// </summary>
        private int _year, _month;
        /// <summary>
        /// Every dated course from the last load. The calendar, counters, export and print all read
        /// this list instead of querying the database again.
        /// </summary>
        private List<CalCourse> _courses = new();
        public TrainingCalendarPage()
        {
            InitializeComponent();
            // If access is refused the constructor stops here, so no language, theme, header or
            // data setup runs for this instance.
            if (!Services.PermissionGate.RequireAccess(this, "training", true)) return;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "training");
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            _year = DateTime.Today.Year; _month = DateTime.Today.Month;
            ApplyLanguage(); ApplyTheme(_isDarkMode); BuildDayHeaders(); LoadData();
        }

        private void LoadData()
        {
            try
            {
                // Only a fixed column name is put into the SQL text. The query wraps it in ISNULL
                // with aname, so an English name that is NULL falls back to the Arabic one.
                string nameCol = (_language == 0) ? "aname" : "ename";
                var tbl = DatabaseHelper.ExecuteQuery($@"SELECT course_code, ISNULL({nameCol}, aname) AS cname, start_date, end_date, status, ISNULL(enrolled_count,0) AS enrolled_count
                    FROM training_courses WHERE  start_date IS NOT NULL ORDER BY start_date");
                // Cleared before refilling so that a reload after editing replaces the cache
                // rather than adding duplicate courses.
                _courses.Clear();
                foreach (DataRow r in tbl.Rows)
                {
                    // Guards the Convert.ToDateTime below against a NULL start date, on top of the
                    // filter in the SQL.
                    if (r["start_date"] == DBNull.Value) continue;
                    _courses.Add(new CalCourse
                    {
                        CourseCode = r["course_code"]?.ToString()?.Trim() ?? "",
                        Name = r["cname"]?.ToString()?.Trim() ?? "",
                        Start = Convert.ToDateTime(r["start_date"]),
                        End = r["end_date"] == DBNull.Value ? null : Convert.ToDateTime(r["end_date"]),
                        Status = r["status"]?.ToString() ?? "Planned",
                        Enrolled = Convert.ToInt32(r["enrolled_count"])
                    });
                }
                // The cache must be filled before these run, because both read _courses and the
                // shown month.
                BuildCalendar(); UpdateKPIs();
                txtTotalCount.Text = _courses.Count.ToString();
                UpdateStatus(_language == 0 ? $"تم تحميل {_courses.Count} دورة" : $"Loaded {_courses.Count} courses", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private List<CalCourse> GetMonthCourses()
        {
            // A course counts for the month when its date range overlaps the month, and a course
            // with no end date is treated as lasting one day. For example, a course running Jan 28
            // to Feb 3 is counted in both January and February.
            var ms = new DateTime(_year, _month, 1);
            var me = new DateTime(_year, _month, DateTime.DaysInMonth(_year, _month));
            return _courses.Where(c => c.Start.Date <= me && (c.End?.Date ?? c.Start.Date) >= ms).ToList();
        }

        private void UpdateKPIs()
        {
            var mc = GetMonthCourses();
            txtKMonth.Text = mc.Count.ToString();
            // Matching is by exact status string. Cancelled courses and any other status appear
            // only in the month total, not in these three counters.
            txtKPlanned.Text = mc.Count(c => c.Status == "Planned").ToString();
            txtKProgress.Text = mc.Count(c => c.Status == "InProgress").ToString();
            txtKDone.Text = mc.Count(c => c.Status == "Completed").ToString();
            // Total enrolment of the courses that overlap this month, so a course spanning two
            // months is added to both months.
            txtKEnrolled.Text = mc.Sum(c => c.Enrolled).ToString();
        }

        private void BuildDayHeaders()
        {
            dayHeaders.Children.Clear();
            // Headers start on Sunday to match BuildCalendar, which offsets day 1 by DayOfWeek,
            // and DayOfWeek numbers Sunday as 0.
            foreach (var d in (_language == 0) ? new[] { "الأحد", "الاثنين", "الثلاثاء", "الأربعاء", "الخميس", "الجمعة", "السبت" } : new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" })
                dayHeaders.Children.Add(new TextBlock { Text = d, FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = TB(_isDarkMode ? "#94A3B8" : "#64748B"), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 4) });
        }

        private void BuildCalendar()
        {
            calGrid.Children.Clear();
            // Arabic month names come from the "ar" culture; English uses invariant culture names.
            string monthName = (_language == 0) ? new CultureInfo("ar").DateTimeFormat.GetMonthName(_month) : CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(_month);
            txtMonthYear.Text = $"{monthName} {_year}";
            var first = new DateTime(_year, _month, 1);
            int startDow = (int)first.DayOfWeek, daysInMonth = DateTime.DaysInMonth(_year, _month);
            var today = DateTime.Today;
            // 42 cells give six rows of seven, enough for any month. Example: if the 1st is a
            // Wednesday, startDow is 3, cells 0 to 2 get days -2 to 0 and are drawn as blank, and
            // cell 3 becomes day 1.
            for (int cell = 0; cell < 42; cell++)
            {
                int day = cell - startDow + 1;
                bool valid = day >= 1 && day <= daysInMonth;
                var cellBorder = CreateCalendarCell(valid);
                var stack = new StackPanel { Margin = new Thickness(4, 2, 4, 2) };
                if (valid)
                {
                    var cellDate = new DateTime(_year, _month, day);
                    bool isToday = cellDate == today;
                    stack.Children.Add(CreateDayNumber(day, isToday));
                    // At most three course pills fit in one cell. A course appears on every day
                    // from its start through its end, or only on its start day when it has no end.
                    var dayCourses = _courses.Where(c => cellDate >= c.Start.Date && cellDate <= (c.End?.Date ?? c.Start.Date)).Take(3).ToList();
                    foreach (var course in dayCourses)
                        stack.Children.Add(CreateCoursePill(course));
                    // Counts every course on this day, not just the ones shown. Example: five
                    // courses give three pills and a "+2" label.
                    int remaining = _courses.Count(c => cellDate >= c.Start.Date && cellDate <= (c.End?.Date ?? c.Start.Date));
                    if (remaining > 3) stack.Children.Add(new TextBlock { Text = $"+{remaining - 3}", FontSize = 9, Foreground = TB("#EA580C"), FontWeight = FontWeights.SemiBold, Margin = new Thickness(2, 1, 0, 0) });
                    // Friday and Saturday cells get their own background, which is applied after
                    // CreateCalendarCell has set the normal one.
                    if (cellDate.DayOfWeek == DayOfWeek.Friday || cellDate.DayOfWeek == DayOfWeek.Saturday) cellBorder.Background = TB(_isDarkMode ? "#1A2332" : "#FFFBEB");
                }
                cellBorder.Child = stack;
                calGrid.Children.Add(cellBorder);
            }
        }

        /// <summary>
        /// Cells outside the month (valid false) get a darker or greyer background. Colours are
        /// read from _isDarkMode when the cell is built, so a theme change needs a rebuild.
        /// </summary>
        private Border CreateCalendarCell(bool valid) => new Border { Margin = new Thickness(2), CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1), BorderBrush = TB(_isDarkMode ? "#334155" : "#E2E8F0"), Background = TB(valid ? (_isDarkMode ? "#1E293B" : "White") : (_isDarkMode ? "#0F172A" : "#F8FAFC")), MinHeight = 80 };
        private Border CreateDayNumber(int dayNum, bool isToday)
        {
            var border = new Border { HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(2, 1, 0, 2) };
            // Only today's number gets the rounded orange badge and padding; other days stay plain
            // text.
            if (isToday) { border.Background = TB("#EA580C"); border.CornerRadius = new CornerRadius(10); border.Padding = new Thickness(6, 1, 6, 1); }
            border.Child = new TextBlock { Text = dayNum.ToString(), FontSize = 11, FontWeight = isToday ? FontWeights.Bold : FontWeights.Normal, Foreground = isToday ? Brushes.White : TB(_isDarkMode ? "#94A3B8" : "#475569") };
            return border;
        }
        private Border CreateCoursePill(CalCourse course)
        {
            var (bg, fg) = GetStatusColors(course.Status);
            // The course code travels in Tag so CoursePill_Click can tell which course was clicked
            // without a lookup table.
            var pill = new Border { Background = TB(bg), CornerRadius = new CornerRadius(4), Padding = new Thickness(4, 1, 4, 1), Margin = new Thickness(0, 1, 0, 0), Cursor = Cursors.Hand, Tag = course.CourseCode };
            pill.MouseLeftButtonUp += CoursePill_Click;
            // The tooltip carries the full name, date range and enrolment, because the pill text
            // itself is cut off with an ellipsis.
            string t = $"{course.Name}\n{course.Start:MM/dd}" + (course.End.HasValue ? $" → {course.End.Value:MM/dd}" : "") + $"\n👥 {course.Enrolled}";
            pill.Child = new TextBlock { Text = course.Name, FontSize = 9, Foreground = TB(fg), TextTrimming = TextTrimming.CharacterEllipsis, ToolTip = t };
            return pill;
        }
        /// <summary>
        /// Returns background and foreground hex colours for each known status; any other status
        /// gets neutral grey.
        /// </summary>
        private static (string, string) GetStatusColors(string status) => status switch
        {
            "Planned" => ("#DBEAFE", "#1E40AF"),
            "InProgress" => ("#FEF3C7", "#92400E"),
            "Completed" => ("#DCFCE7", "#166534"),
            "Cancelled" => ("#FEE2E2", "#991B1B"),
            _ => ("#F1F5F9", "#475569")
        };

        /// <summary>
        /// Stepping back from January wraps to December of the year before. The calendar and
        /// counters are redrawn from the cache without reloading data.
        /// </summary>
        private void BtnPrevMonth_Click(object s, RoutedEventArgs e) { _month--; if (_month < 1) { _month = 12; _year--; } BuildCalendar(); UpdateKPIs(); }
        /// <summary>
        /// Stepping forward from December wraps to January of the next year.
        /// </summary>
        private void BtnNextMonth_Click(object s, RoutedEventArgs e) { _month++; if (_month > 12) { _month = 1; _year++; } BuildCalendar(); UpdateKPIs(); }
        private void BtnToday_Click(object s, RoutedEventArgs e) { _year = DateTime.Today.Year; _month = DateTime.Today.Month; BuildCalendar(); UpdateKPIs(); }
        private void CoursePill_Click(object sender, MouseButtonEventArgs e)
        {
            // Ignores clicks that do not come from a pill carrying a non-empty course code.
            if (sender is not Border b || b.Tag is not string code || string.IsNullOrEmpty(code)) return;
            try
            {
                // AddCoursePage is opened with the clicked code so that it edits that course.
                var page = new AddCoursePage(code);
                var win = new Window { Title = (_language == 0) ? "تعديل الدورة" : "Edit Course" };
                win.Content = page; win.Width = 1100; win.Height = 750;
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // A borderless, transparent window, so the page supplies its own frame and chrome.
                win.WindowStyle = WindowStyle.None; win.AllowsTransparency = true;
                win.Background = Brushes.Transparent; win.ResizeMode = ResizeMode.NoResize;
                // Setting the owner is best effort; if no parent window is found or the assignment
                // throws, the dialog still opens, just without an owner.
                try { var parentWindow = Window.GetWindow(this); if (parentWindow != null) win.Owner = parentWindow; } catch { }
                // Hands the hosting window to the page through its Tag.
                page.Tag = win;
                // ShowDialog blocks until the editor closes, and the reload then shows any change
                // to the course.
                win.ShowDialog(); LoadData();
            }
            catch (Exception ex) { Tools.msgs.Show((_language == 0) ? "خطأ: " + ex.Message : "Error: " + ex.Message); }
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Exports only the courses overlapping the shown month, ordered by start date.
                var list = GetMonthCourses().OrderBy(c => c.Start).ToList();
                if (list.Count == 0) { UpdateStatus((_language == 0) ? "لا توجد دورات للتصدير" : "No courses to export", false); return; }
                var sb = new StringBuilder(); sb.AppendLine("Code,Course,Start,End,Status,Enrolled");
                // The course name is quoted and passed through DatabaseHelper.SafeString. End
                // dates left empty become an empty CSV field.
                foreach (var c in list) sb.AppendLine($"{c.CourseCode},\"{DatabaseHelper.SafeString(c.Name)}\",{c.Start:yyyy-MM-dd},{c.End?.ToString("yyyy-MM-dd") ?? ""},\"{c.Status}\",{c.Enrolled}");
                // The file goes to the user's desktop with a name built from year and two-digit
                // month, for example TrainingCalendar_202403.csv for March 2024. File.WriteAllText
                // replaces an existing file of the same name.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"TrainingCalendar_{_year}{_month:D2}.csv");
                // Encoding.UTF8 makes File.WriteAllText write a byte order mark before the text.
                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
                UpdateStatus($"{((_language == 0) ? "✅ تم التصدير: " : "✅ Exported: ")}{path}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var list = GetMonthCourses().OrderBy(c => c.Start).ToList();
                if (list.Count == 0) { UpdateStatus((_language == 0) ? "لا توجد دورات للطباعة" : "No courses to print", false); return; }
                bool isAr = (_language == 0);
                // Printing works through static report state on App, which PrintPreviewWindow
                // reads. Every field must be set before the preview is built at the end of this
                // method.
                App.doc_orin = "2";
                App.rep_hed1 = txtPageTitle.Text + " - " + txtMonthYear.Text;
                // The subheading reuses the labels and values already on screen, so it matches the
                // shown month's counters.
                App.rep_sub_hed1 = $"{lblKMonth.Text}: {txtKMonth.Text} | {lblKPlanned.Text}: {txtKPlanned.Text} | {lblKProgress.Text}: {txtKProgress.Text} | {lblKDone.Text}: {txtKDone.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // Resets report layout arrays shared with other reports, so that widths, heights
                // or captions left over from an earlier report do not carry into this one.
                for (int i = 1; i <= 5; i++) App.rep_cols_w[i] = 0.0;
                for (int i = 1; i <= 5; i++) App.rep_cols_h[i] = 0.0;
                for (int i = 6; i <= 26; i++)
                {
                    App.rep_cols_h[i] = -10.0;
                    App.rep_cols_w[i] = 0.0;
                }
                for (int i = 0; i <= 20; i++)
                {
                    App.ssrep_cols_w[i] = 0.0;
                    App.ssrep_cols_h[i] = -30.0;
                    App.srep_cols[i] = "";
                }
                for (int i = 0; i <= 2; i++)
                {
                    App.rep_cols_l[i] = 0.0;
                    App.rep_cols_wl[i] = 0.0;
                    App.rep_cols_l2[i] = 0.0;
                    App.rep_cols_wl2[i] = 0.0;
                }

                // Only columns 1 to 5 get a width, and the course column is twice as wide as the
                // others.
                App.rep_cols_w[1] = 4.0;
                App.rep_cols_w[2] = 2.0;
                App.rep_cols_w[3] = 2.0;
                App.rep_cols_w[4] = 2.0;
                App.rep_cols_w[5] = 2.0;

                App.rep_cols[1] = (isAr ? "الدورة" : "Course");
                App.rep_cols[2] = (isAr ? "البداية" : "Start");
                App.rep_cols[3] = (isAr ? "النهاية" : "End");
                App.rep_cols[4] = (isAr ? "الحالة" : "Status");
                App.rep_cols[5] = (isAr ? "مسجلون" : "Enrolled");
                // Every data array gets list.Count + 1 slots, but only the first list.Count are
                // filled below, so the last slot stays null.
                int n = list.Count + 1;
                // All twenty-six data, signature and last arrays are replaced, even though only
                // data1 to data5 are filled, so no rows from an earlier report remain in the
                // shared state.
                App.data1 = new string[n];
                App.data2 = new string[n];
                App.data3 = new string[n];
                App.data4 = new string[n];
                App.data5 = new string[n];
                App.data6 = new string[n];
                App.data7 = new string[n];
                App.data8 = new string[n];
                App.data9 = new string[n];
                App.data10 = new string[n];
                App.data11 = new string[n];
                App.data12 = new string[n];
                App.data13 = new string[n];
                App.data14 = new string[n];
                App.data15 = new string[n];
                App.data16 = new string[n];
                App.data17 = new string[n];
                App.data18 = new string[n];
                App.data19 = new string[n];
                App.data20 = new string[n];
                App.data21 = new string[n];
                App.data22 = new string[n];
                App.data23 = new string[n];
                App.data24 = new string[n];
                App.data25 = new string[n];
                App.data26 = new string[n];
                App.datasignature1 = new string[n];
                App.datasignature2 = new string[n];
                App.datasignature3 = new string[n];
                App.datasignature4 = new string[n];
                App.datasignature5 = new string[n];
                App.datasignature6 = new string[n];
                App.datasignature7 = new string[n];
                App.datasignature8 = new string[n];
                App.datasignature9 = new string[n];
                App.datasignature10 = new string[n];
                App.datasignature11 = new string[n];
                App.datasignature12 = new string[n];
                App.datasignature13 = new string[n];
                App.datasignature14 = new string[n];
                App.datalast1 = new string[n];
                App.datalast2 = new string[n];
                App.datalast3 = new string[n];
                App.datalast4 = new string[n];
                App.datalast5 = new string[n];
                App.datalast6 = new string[n];
                App.datalast7 = new string[n];
                App.datalast8 = new string[n];
                App.datalast9 = new string[n];
                App.datalast10 = new string[n];
                App.datalast11 = new string[n];
                App.datalast12 = new string[n];
                App.datalast13 = new string[n];
                App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];
                for (int row = 0; row < list.Count; row++)
                {
                    App.data1[row] = list[row].Name;
                    App.data2[row] = list[row].Start.ToString("yyyy-MM-dd");
                    App.data3[row] = list[row].End?.ToString("yyyy-MM-dd") ?? "—";
                    // Known statuses are translated for the report; any other status value is
                    // printed unchanged.
                    App.data4[row] = list[row].Status switch
                    {
                        "Planned" => (!isAr ? "Planned" : "مخطط"),
                        "InProgress" => (isAr ? "جاري" : "In Progress"),
                        "Completed" => (isAr ? "مكتمل" : "Completed"),
                        "Cancelled" => (isAr ? "ملغي" : "Cancelled"),
                        _ => list[row].Status
                    };
                    App.data5[row] = list[row].Enrolled.ToString();
                }
                App.ReportName = App.rep_hed1;
                var preview = new Tools.PrintPreviewWindow("Store_code", App.rep_hed1);
                preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var helpWindow = new TrainingCalHelpWindow(_language); helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }
        /// <summary>
        /// Only hides the page; it stays in place with its state and can be shown again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When hosted in the desktop window, closing is left to that window. Otherwise the
            // page detaches itself by clearing its ContentControl parent.
            if (Window.GetWindow(this) is desktop main) { main.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are swallowed so that the status text and indicator below are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Rewrites the page's resource brushes so that controls bound to these keys take the
            // new palette.
            if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569"); }
            else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1"); }
            cardNav.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            cardCalendar.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Grid cells and headers have their colours fixed when built, so they are rebuilt
            // here. During construction IsLoaded is still false, which avoids building twice
            // because the constructor builds them itself.
            if (IsLoaded) { BuildDayHeaders(); BuildCalendar(); }
        }
        /// <summary>
        /// Makes a new brush from a hex string on every call; ColorConverter throws for text it
        /// cannot parse.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        private void ApplyLanguage()
        {
            // Arabic switches the whole control to right-to-left, which mirrors the calendar grid
            // and header row as well.
            bool isAr = _language == 0; FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = isAr ? "تقويم التدريب" : "Training Calendar";
            txtPageSubtitle.Text = isAr ? "عرض شهري للدورات التدريبية" : "Monthly view of training courses";
            lblKMonth.Text = isAr ? "هذا الشهر" : "This Month"; lblKPlanned.Text = isAr ? "مخطط" : "Planned";
            lblKProgress.Text = isAr ? "جاري" : "In Progress"; lblKDone.Text = isAr ? "مكتمل" : "Completed";
            lblKEnrolled.Text = isAr ? "مسجلون" : "Enrolled"; txtTodayBtn.Text = isAr ? "اليوم" : "Today";
            lgPlanned.Text = isAr ? "مخطط" : "Planned"; lgProgress.Text = isAr ? "جاري" : "Progress";
            lgDone.Text = isAr ? "مكتمل" : "Done"; lgCancel.Text = isAr ? "ملغي" : "Cancelled";
            txtStatus.Text = isAr ? "جاهز" : "Ready";
            txtHint.Text = isAr ? "💡 اضغط على أي دورة في التقويم لفتحها | ◀ ▶ للتنقل بين الأشهر" : "💡 Click any course in calendar to open | ◀ ▶ to navigate months";
        }
    }
}
