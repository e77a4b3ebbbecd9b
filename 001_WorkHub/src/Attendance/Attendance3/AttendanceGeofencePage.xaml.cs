/*
 * Shows, for one chosen day, each employee's latest geofence state in a grid and lets the user
 * drill into that employee's events. The constructor checks read permission, localizes the page,
 * selects today and calls LoadData. LoadData runs one query that collapses each employee's
 * non-deleted events for the day into a single row: the latest event, the first check-in, the last
 * check-out and the exit count. It then turns each row into an EmpRow, classifies it through
 * SetStatus and refreshes the counters in UpdateStats. The date picker and the refresh button
 * reload the grid, and a double-click opens a chronological event list for the selected row.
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
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance3
{
    public partial class AttendanceGeofencePage : UserControl
    {
        /// <summary>
        /// Grid row built fresh by LoadData; times are preformatted strings with "—" meaning no
        /// value, and CurrentStatus, StatusDisplay and the two brushes are filled only by
        /// SetStatus.
        /// </summary>
        public class EmpRow
        {
            public string EmpCode { get; set; } = "";
            public string Name { get; set; } = "";
            public string CheckInTime { get; set; } = "—";
            public string CheckOutTime { get; set; } = "—";
            public int ExitCount { get; set; }
            public string CurrentStatus { get; set; } = "";
            public string StatusDisplay { get; set; } = "";
            public Brush StatusBg { get; set; } = Brushes.Transparent;
            public Brush StatusFg { get; set; } = Brushes.Black;
            public string LastEventDisplay { get; set; } = "—";
            public DateTime LastEventAt { get; set; }
        }

        /// <summary>
        /// Language and theme are read once at construction, so a later change to the App settings
        /// does not affect a page that is already open.
        /// </summary>
        private readonly int _language;
        private readonly bool _isDarkMode;
        private ObservableCollection<EmpRow> _rows = new();

        public AttendanceGeofencePage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The permission check comes before any localization or query, and the early return
            // keeps a denied page from loading data.
            if (!Services.PermissionGate.CanRead("attendance"))
            {
                Services.PermissionGate.DenyAndClose(this);
                return;
            }

            ApplyLanguage();
            dpDate.SelectedDate = DateTime.Today;
            LoadData();
        }

        private void ApplyLanguage()
        {
            if (_language == (int)LanguageC.arabic)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "رصد نطاق الحضور";
                txtPageSubtitle.Text = "عرض الموظفين الموجودين داخل/خارج نطاق العمل";
                lblStatInside.Text = "داخل النطاق";
                lblStatOutside.Text = "خارج النطاق";
                lblStatCheckedOut.Text = "منصرف";
                lblDate.Text = "التاريخ:";
                colEmpCode.Header = "كود";
                colName.Header = "الاسم";
                colCheckIn.Header = "حضور";
                colCheckOut.Header = "انصراف";
                colStatus.Header = "الحالة";
                colExits.Header = "مرات الخروج";
                colLastEvent.Header = "آخر حدث";
                lblEmpty.Text = "لا توجد بيانات لهذا اليوم";
                lblEmptySub.Text = "اضغط على موظف لعرض تفاصيل أحداث النطاق";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Geofence Attendance Monitor";
                txtPageSubtitle.Text = "View employees inside/outside work area";
                lblStatInside.Text = "Inside Area";
                lblStatOutside.Text = "Outside Area";
                lblStatCheckedOut.Text = "Checked Out";
                lblDate.Text = "Date:";
                colEmpCode.Header = "Code";
                colName.Header = "Name";
                colCheckIn.Header = "Check-In";
                colCheckOut.Header = "Check-Out";
                colStatus.Header = "Status";
                colExits.Header = "Exits";
                colLastEvent.Header = "Last Event";
                lblEmpty.Text = "No data for this day";
                lblEmptySub.Text = "Double-click an employee to view geofence events";
                txtStatus.Text = "Ready";
            }
        }

        private void LoadData()
        {
            try
            {
                // With no date selected the method returns before clearing, so the grid keeps
                // whatever it showed before.
                if (dpDate.SelectedDate == null) return;
                // The day is formatted as yyyy-MM-dd and compared with attendance_date as a string
                // literal in every CTE.
                var d = dpDate.SelectedDate.Value.ToString("yyyy-MM-dd");

                // last_events numbers each employee's events newest first so that rn = 1 picks the
                // latest one; the other CTEs take the earliest CHECKIN, the latest CHECKOUT and
                // the count of EXIT events. The is_deleted test maps null to '0' and drops '1' or
                // 'true', so it works for both bit and text columns. Only employees with at least
                // one event that day appear. The name falls back to full_name_ar when the
                // other-language name is null.
                var sql = $@"WITH last_events AS (
                           SELECT emp_code,
                                  event_type,
                                  event_at,
                                  inside_geofence,
                                  ROW_NUMBER() OVER (PARTITION BY emp_code ORDER BY event_at DESC) AS rn
                           FROM attendance_geofence_events
                           WHERE  attendance_date = '{d}'
                             AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                       ),
                       checkin_times AS (
                           SELECT emp_code, MIN(event_at) AS check_in
                           FROM attendance_geofence_events
                           WHERE   attendance_date = '{d}'
                             AND event_type = 'CHECKIN'
                             AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                           GROUP BY emp_code
                       ),
                       checkout_times AS (
                           SELECT emp_code, MAX(event_at) AS check_out
                           FROM attendance_geofence_events
                           WHERE  attendance_date = '{d}'
                             AND event_type = 'CHECKOUT'
                             AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                           GROUP BY emp_code
                       ),
                       exit_counts AS (
                           SELECT emp_code, COUNT(*) AS exit_count
                           FROM attendance_geofence_events
                           WHERE  attendance_date = '{d}'
                             AND event_type = 'EXIT'
                             AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                           GROUP BY emp_code
                       )
                       SELECT le.emp_code,
                              ISNULL(e.{(_language == (int)LanguageC.arabic ? "full_name_ar" : "full_name_en")}, e.full_name_ar) AS nm,
                              ci.check_in,
                              co.check_out,
                              le.event_type AS last_event,
                              le.event_at AS last_event_at,
                              le.inside_geofence,
                              ISNULL(ec.exit_count, 0) AS exits
                       FROM last_events le
                       LEFT JOIN employees e ON le.emp_code = e.emp_code  
                       LEFT JOIN checkin_times ci ON le.emp_code = ci.emp_code
                       LEFT JOIN checkout_times co ON le.emp_code = co.emp_code
                       LEFT JOIN exit_counts ec ON le.emp_code = ec.emp_code
                       WHERE le.rn = 1
                       ORDER BY le.event_at DESC";

                var dt = DatabaseHelper.ExecuteQuery(sql);
                _rows.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    var empCode = row["emp_code"]?.ToString()?.Trim() ?? "";
                    var name = row["nm"]?.ToString() ?? empCode;
                    var lastEvent = row["last_event"]?.ToString() ?? "";
                    // DateTime.MinValue marks a missing last event and makes LastEventDisplay show
                    // "—".
                    var lastEventAt = row["last_event_at"] != DBNull.Value ? Convert.ToDateTime(row["last_event_at"]) : DateTime.MinValue;
                    // Nullable so that a missing inside flag can be told apart from false; below,
                    // only an explicit false counts as outside.
                    var insideGeofence = row["inside_geofence"] == DBNull.Value ? (bool?)null : Convert.ToBoolean(row["inside_geofence"]);
                    var exits = row["exits"] != DBNull.Value ? Convert.ToInt32(row["exits"]) : 0;

                    // Example: check_in 08:05 and a last EXIT event at 11:20 give CheckInTime
                    // "08:05" and, in English, LastEventDisplay "🚪 Exited Area @ 11:20".
                    var er = new EmpRow
                    {
                        EmpCode = empCode,
                        Name = name,
                        CheckInTime = row["check_in"] != DBNull.Value ? Convert.ToDateTime(row["check_in"]).ToString("HH:mm") : "—",
                        CheckOutTime = row["check_out"] != DBNull.Value ? Convert.ToDateTime(row["check_out"]).ToString("HH:mm") : "—",
                        ExitCount = exits,
                        LastEventAt = lastEventAt,
                        LastEventDisplay = lastEventAt == DateTime.MinValue ? "—" : $"{GetEventLabel(lastEvent)} @ {lastEventAt:HH:mm}"
                    };

                    // A final CHECKOUT wins over the inside flag. Otherwise, for example, EXIT
                    // with inside_geofence 0 gives OUTSIDE, while ENTER with the flag null or 1
                    // gives INSIDE.
                    if (lastEvent == "CHECKOUT")
                        SetStatus(er, "CHECKED_OUT");
                    else if (insideGeofence == false)
                        SetStatus(er, "OUTSIDE");
                    else
                        SetStatus(er, "INSIDE");

                    _rows.Add(er);
                }

                dgEmployees.ItemsSource = _rows;
                // The empty-state panel is shown only when the query returned no rows.
                pnlEmpty.Visibility = _rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                UpdateStats();
                Status(_language == (int)LanguageC.arabic ? $"تم تحميل {_rows.Count} موظف" : $"Loaded {_rows.Count} employees", true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Sets the status code that UpdateStats counts, together with a localized label and fixed
        /// colors that do not depend on dark mode. A status other than the three cases leaves the
        /// label and brushes at their defaults.
        /// </summary>
        private void SetStatus(EmpRow row, string status)
        {
            row.CurrentStatus = status;
            switch (status)
            {
                case "INSIDE":
                    row.StatusDisplay = _language == (int)LanguageC.arabic ? "✅ داخل النطاق" : "✅ Inside Area";
                    row.StatusBg = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCFCE7"));
                    row.StatusFg = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#15803D"));
                    break;
                case "OUTSIDE":
                    row.StatusDisplay = _language == (int)LanguageC.arabic ? "⚠️ خارج النطاق" : "⚠️ Outside Area";
                    row.StatusBg = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEE2E2"));
                    row.StatusFg = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B91C1C"));
                    break;
                case "CHECKED_OUT":
                    row.StatusDisplay = _language == (int)LanguageC.arabic ? "🏁 منصرف" : "🏁 Checked Out";
                    row.StatusBg = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                    row.StatusFg = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#475569"));
                    break;
            }
        }

        /// <summary>
        /// Maps an event code to a localized label with an icon; an unknown code is shown as it is.
        /// </summary>
        private string GetEventLabel(string eventType) => eventType switch
        {
            "CHECKIN" => _language == (int)LanguageC.arabic ? "🟢 تسجيل حضور" : "🟢 Check-In",
            "EXIT" => _language == (int)LanguageC.arabic ? "🚪 خرج من النطاق" : "🚪 Exited Area",
            "ENTER" => _language == (int)LanguageC.arabic ? "↩️ رجع للنطاق" : "↩️ Re-entered",
            "CHECKOUT" => _language == (int)LanguageC.arabic ? "🏁 تسجيل خروج" : "🏁 Check-Out",
            _ => eventType
        };

        /// <summary>
        /// LoadData gives every row one of the three statuses, so the three counters add up to the
        /// total shown in txtRowCount.
        /// </summary>
        private void UpdateStats()
        {
            txtStatInside.Text = _rows.Count(r => r.CurrentStatus == "INSIDE").ToString();
            txtStatOutside.Text = _rows.Count(r => r.CurrentStatus == "OUTSIDE").ToString();
            txtStatCheckedOut.Text = _rows.Count(r => r.CurrentStatus == "CHECKED_OUT").ToString();
            txtRowCount.Text = _language == (int)LanguageC.arabic ? $"{_rows.Count} موظف" : $"{_rows.Count} employees";
        }

        private void Status(string msg, bool ok) { txtStatus.Text = msg; }

        private void DpDate_Changed(object sender, SelectionChangedEventArgs e) => LoadData();
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();
        /// <summary>
        /// The help window is modal, owned by the page's host window, and receives the page's
        /// language and theme.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var helpWindow = new AttendanceGeofenceHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }
        /// <summary>
        /// Inside the desktop shell only the current page is closed; any other host window is
        /// closed, and with no host window nothing happens.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window is desktop dt) dt.CloseCurrentPage();
            else window?.Close();
        }

        /// <summary>
        /// Does nothing unless a row is selected, and uses today's date if the picker has been
        /// cleared.
        /// </summary>
        private void DgEmployees_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgEmployees.SelectedItem is EmpRow row)
            {
                var d = dpDate.SelectedDate?.ToString("yyyy-MM-dd") ?? DateTime.Today.ToString("yyyy-MM-dd");
                ShowEventsDialog(row.EmpCode, row.Name, d);
            }
        }

        private void ShowEventsDialog(string empCode, string name, string date)
        {
            try
            {
                // Single quotes are doubled so that the values fit inside the SQL string literals
                // below.
                var safeEmpCode = (empCode ?? "").Replace("'", "''");
                var safeDate = (date ?? "").Replace("'", "''");
                        var sql = $@"SELECT event_type, event_at, distance_meters, inside_geofence, notes
                       FROM attendance_geofence_events
                       WHERE   emp_code = '{safeEmpCode}'
                         AND attendance_date = '{safeDate}'
                         AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                       ORDER BY event_at ASC";

                var dt = DatabaseHelper.ExecuteQuery(sql);
                // With no events, a short message is shown and no detail dialog opens.
                if (dt.Rows.Count == 0)
                {
                    msgs.Show(_language == (int)LanguageC.arabic ? "لا توجد أحداث" : "No events");
                    return;
                }

                var sb = new System.Text.StringBuilder();
                sb.AppendLine(_language == (int)LanguageC.arabic ? $"تفاصيل الأحداث — {name}" : $"Event Details — {name}");
                sb.AppendLine(_language == (int)LanguageC.arabic ? $"التاريخ: {date}" : $"Date: {date}");
                sb.AppendLine(new string('─', 50));

                // Events come oldest first. Each line shows a HH:mm:ss time, the label, and the
                // distance when present, with any notes on an indented line below. Example:
                // "08:05:12  🟢 Check-In (35 م)".
                foreach (DataRow r in dt.Rows)
                {
                    var evType = GetEventLabel(r["event_type"]?.ToString() ?? "");
                    // A null event_at makes Convert.ToDateTime throw, and the catch below reports
                    // it.
                    var time = Convert.ToDateTime(r["event_at"]).ToString("HH:mm:ss");
                    var dist = r["distance_meters"] != DBNull.Value ? $" ({r["distance_meters"]} م)" : "";
                    var notes = r["notes"]?.ToString() ?? "";
                    sb.AppendLine($"{time}  {evType}{dist}");
                    if (!string.IsNullOrEmpty(notes)) sb.AppendLine($"          {notes}");
                }

                msgs.Show(sb.ToString(), _language == (int)LanguageC.arabic ? "تفاصيل الأحداث" : "Event Details");
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }
    }
}
