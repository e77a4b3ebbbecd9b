/*
 * Shows one month of interviews as a 42-cell calendar grid, with counters, two status filters,
 * month navigation and a printable list. The constructor checks permission, applies language and
 * theme, fills the filter combo and builds the headers, then calls LoadData. LoadData puts the
 * month's rows into _allInterviews, and UpdateKPIs, BuildCalendar and UpdateMonthTitle all read
 * that list. The combo box and the clickable KPI zones only narrow what BuildCalendar draws; they
 * never change the loaded list or the counters. Clicking a day or a card opens the scheduling page
 * in a modal window, and closing that window reloads the month.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment4
{
    public partial class InterviewCalendarPage : UserControl, IThemeable
    {
        /// <summary>
        /// Zero selects Arabic text and right-to-left layout in every method; any other value gives
        /// English. It is fixed once, in the constructor.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Always the first day of the shown month. The query range and the grid's leading offset
        /// both depend on it being day 1.
        /// </summary>
        private DateTime _currentMonth;
        /// <summary>
        /// The whole loaded month, unfiltered. It is replaced on each successful load.
        /// </summary>
        private List<CalendarInterview> _allInterviews = new();
        /// <summary>
        /// Tag of the KPI zone that is toggled on; an empty string means no zone filter.
        /// BuildCalendar applies it on top of the combo filter.
        /// </summary>
        private string _statusFilter = "";

        public InterviewCalendarPage()
        {
            InitializeComponent();
            // When access is refused, the constructor returns right here. Language, theme, filter
            // items and data are then never set up, and _currentMonth keeps its default value.
            if (!PermissionGate.RequireAccess(this, "recruitment", autoClose: true)) return;
            // Button permissions are applied on every Loaded event, not just once in the
            // constructor.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Any day of the current month maps to the 1st of that month, for example the 17th
            // becomes the 1st.
            _currentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            ApplyLanguage();
            // ApplyTheme already calls BuildCalendar, but the list is still empty and the combo
            // has no items at that point. The LoadData call at the end redraws the grid with real
            // data.
            ApplyTheme(_isDarkMode);
            // The combo must be filled before LoadData, because BuildCalendar reads its
            // SelectedValue.
            LoadStatusFilter();
            BuildDayHeaders();
            LoadData();
        }

        private void LoadStatusFilter()
        {
            bool ar = _language == 0;
            // BuildCalendar reads SelectedValue as the Code string. The first option's empty Code
            // means no filter.
            cmbStatusFilter.DisplayMemberPath = "Name";
            cmbStatusFilter.SelectedValuePath = "Code";
            cmbStatusFilter.ItemsSource = new[]
            {
                new LookupOption { Code = "",          Name = ar ? "— كل الحالات —" : "— All Status —" },
                new LookupOption { Code = "Scheduled", Name = ar ? "مجدولة" : "Scheduled" },
                new LookupOption { Code = "Confirmed", Name = ar ? "مؤكدة" : "Confirmed" },
                new LookupOption { Code = "Completed", Name = ar ? "مكتملة" : "Completed" },
                new LookupOption { Code = "Cancelled", Name = ar ? "ملغاة" : "Cancelled" },
                new LookupOption { Code = "NoShow",    Name = ar ? "لم يحضر" : "No Show" },
            };
            // Setting the index raises StatusFilter_Changed, which does nothing here because the
            // control is not loaded yet.
            cmbStatusFilter.SelectedIndex = 0;
        }

        private void LoadData()
        {
            try
            {
                var companyId = App.CompanyId;
                bool ar = _language == 0;

                // This column expression is spliced into the SELECT. It prefers the candidate name
                // in the UI language and falls back to the other language when that name is null.
                string candN  = ar
                    ? "ISNULL(c.full_name_ar, c.full_name_en)"
                    : "ISNULL(c.full_name_en, c.full_name_ar)";
                // from and to are the first and last day of the month, for example the 1st and the
                // 30th of a 30-day month. SQL BETWEEN includes both ends.
                string from   = _currentMonth.ToString("yyyy-MM-dd");
                string to     = _currentMonth.AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd");

                // The LEFT JOIN keeps interviews that have no matching candidate; their name
                // column comes back null.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT i.interview_code,
                           {candN} AS cand_name,
                           i.interview_date,
                           i.start_time,
                           i.interview_type,
                           i.status
                    FROM   interviews i
                    LEFT JOIN candidates c
                           ON i.candidate_id = c.candidate_code
                    WHERE   i.interview_date BETWEEN '{from}' AND '{to}'
                    ORDER BY i.interview_date, i.start_time");

                // Null text columns arrive as DBNull, whose ToString gives an empty string. A null
                // date becomes DateTime.MinValue, which never matches any day cell, so that row is
                // only counted and printed. If the query throws, control skips to the catch, so
                // the previous list, counters, grid and title stay as they were.
                _allInterviews = new List<CalendarInterview>();
                foreach (DataRow r in dt.Rows)
                    _allInterviews.Add(new CalendarInterview
                    {
                        interview_code  = r["interview_code"]?.ToString() ?? "",
                        candidate_name  = r["cand_name"]?.ToString() ?? "",
                        time_from       = r["start_time"]?.ToString() ?? "",
                        interview_type  = r["interview_type"]?.ToString() ?? "",
                        status          = r["status"]?.ToString() ?? "",
                        interview_date  = r["interview_date"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r["interview_date"]),
                    });

                // The counters are refreshed before the grid and the title; a failure in any of
                // these steps goes to the status bar.
                UpdateKPIs();
                BuildCalendar();
                UpdateMonthTitle();
                UpdateStatus(ar ? $"تم تحميل {_allInterviews.Count} مقابلة" : $"Loaded {_allInterviews.Count} interviews", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ═══════════════════════════════════════════════
        // KPIs — click to filter
        // ═══════════════════════════════════════════════

        private void UpdateKPIs()
        {
            // The counters always show the full loaded month, whatever filters are active.
            // Confirmed counts as Scheduled, InProgress as Completed and Rescheduled as Cancelled.
            // NoShow is counted only in the total.
            txtKAll.Text       = _allInterviews.Count.ToString();
            txtKScheduled.Text = _allInterviews.Count(i => i.status == "Scheduled" || i.status == "Confirmed").ToString();
            txtKCompleted.Text = _allInterviews.Count(i => i.status == "Completed" || i.status == "InProgress").ToString();
            txtKCancelled.Text = _allInterviews.Count(i => i.status == "Cancelled" || i.status == "Rescheduled").ToString();
            // This counter can only be non-zero when the shown month contains today.
            txtKToday.Text     = _allInterviews.Count(i => i.interview_date.Date == DateTime.Today).ToString();
        }

        // ═══════════════════════════════════════════════
        // BUILD DAY HEADERS
        // ═══════════════════════════════════════════════

        private void BuildDayHeaders()
        {
            // The headers are cleared first because this runs in the constructor and again on
            // every ApplyTheme.
            dayHeaders.Children.Clear();
            bool ar = _language == 0;
            // Sunday comes first, matching DayOfWeek, where Sunday is 0. BuildCalendar relies on
            // that to compute its offset.
            string[] days = ar
                ? new[] { "الأحد", "الإثنين", "الثلاثاء", "الأربعاء", "الخميس", "الجمعة", "السبت" }
                : new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

            foreach (var d in days)
            {
                dayHeaders.Children.Add(new TextBlock
                {
                    Text = d,
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Foreground = ToBrush("#6366F1"),
                    Margin = new Thickness(0, 4, 0, 4)
                });
            }
        }

        // ═══════════════════════════════════════════════
        // BUILD CALENDAR GRID
        // ═══════════════════════════════════════════════

        private void BuildCalendar()
        {
            // The grid is rebuilt from scratch on each call, from loads, filter changes and theme
            // changes.
            calendarGrid.Children.Clear();
            var first = _currentMonth;
            // The number of blank cells before day 1. For a month that starts on a Wednesday it is
            // 3, so cells 0 to 2 stay blank.
            int startOffset = (int)first.DayOfWeek; // 0=Sun
            int daysInMonth = DateTime.DaysInMonth(_currentMonth.Year, _currentMonth.Month);

            // Status filter
            string sf = (cmbStatusFilter?.SelectedValue as string) ?? "";
            // The combo groups statuses the same way the KPI counters do. NoShow matches exactly.
            // An empty selection keeps the loaded list as it is.
            var filtered = string.IsNullOrEmpty(sf) ? _allInterviews : _allInterviews.Where(i =>
                sf == "Scheduled" ? (i.status == "Scheduled" || i.status == "Confirmed") :
                sf == "Completed" ? (i.status == "Completed" || i.status == "InProgress") :
                sf == "Cancelled" ? (i.status == "Cancelled" || i.status == "Rescheduled") :
                i.status == sf).ToList();

            // Apply KPI filter
            if (!string.IsNullOrEmpty(_statusFilter) && _statusFilter != "All")
            {
                // The KPI filter narrows the combo result further, so an interview must pass both.
                // For example, combo Completed with zone Today shows only today's Completed or
                // InProgress interviews. A zone tagged All clears nothing and filters nothing.
                filtered = _statusFilter switch
                {
                    "Scheduled" => filtered.Where(i => i.status == "Scheduled" || i.status == "Confirmed").ToList(),
                    "Completed" => filtered.Where(i => i.status == "Completed" || i.status == "InProgress").ToList(),
                    "Cancelled" => filtered.Where(i => i.status == "Cancelled" || i.status == "Rescheduled").ToList(),
                    "Today"     => filtered.Where(i => i.interview_date.Date == DateTime.Today).ToList(),
                    _ => filtered
                };
            }

            // 6 weeks x 7 days = 42 cells
            for (int i = 0; i < 42; i++)
            {
                // With an offset of 3, cell 3 gives day 1 and cell 33 gives day 31. In a 30-day
                // month, day 31 fails the range check and that cell stays blank. 42 cells always
                // suffice, since the largest offset, 6, plus 31 days is 37.
                int dayNum = i - startOffset + 1;
                bool isCurrentMonth = dayNum >= 1 && dayNum <= daysInMonth;
                // Cells outside the month carry DateTime.MinValue in their Tag. DayCell_Click
                // rejects that value.
                var cellDate = isCurrentMonth ? new DateTime(_currentMonth.Year, _currentMonth.Month, dayNum) : DateTime.MinValue;
                bool isToday = isCurrentMonth && cellDate.Date == DateTime.Today;

                var cell = new Border
                {
                    BorderBrush = ToBrush("#F1F5F9"),
                    BorderThickness = new Thickness(0.5),
                    Background = isToday ? ToBrush("#EEF2FF") : (isCurrentMonth ? Brushes.Transparent : ToBrush("#F8FAFC")),
                    Margin = new Thickness(1),
                    Padding = new Thickness(3, 2, 3, 2),
                    Cursor = isCurrentMonth ? Cursors.Hand : Cursors.Arrow,
                    Tag = cellDate
                };

                // Only real days get the click handler and the hand cursor.
                if (isCurrentMonth)
                    cell.MouseLeftButtonUp += DayCell_Click;

                var stack = new StackPanel();

                if (isCurrentMonth)
                {
                    // Day number
                    stack.Children.Add(new TextBlock
                    {
                        Text = dayNum.ToString(),
                        FontSize = isToday ? 13 : 11,
                        FontWeight = isToday ? FontWeights.ExtraBold : FontWeights.SemiBold,
                        Foreground = isToday ? ToBrush("#4F46E5") : ToBrush("#566f93"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Margin = new Thickness(0, 0, 2, 2)
                    });

                    // Interview cards
                    var dayInterviews = filtered.Where(x => x.interview_date.Date == cellDate.Date).ToList();
                    // At most three cards are drawn, in query order: by date, then start time.
                    foreach (var iv in dayInterviews.Take(3))
                        stack.Children.Add(CreateInterviewCard(iv));

                    // More indicator
                    int more = dayInterviews.Count(x => x.interview_date.Date == cellDate.Date) - 3;
                    // For example, 5 interviews on a day give 3 cards and a "+2" label.
                    if (more > 0)
                        stack.Children.Add(new TextBlock
                        {
                            Text = "+" + more,
                            FontSize = 9,
                            Foreground = ToBrush("#6366F1"),
                            FontWeight = FontWeights.Bold,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Margin = new Thickness(0, 1, 0, 0)
                        });
                }

                cell.Child = stack;
                calendarGrid.Children.Add(cell);
            }
        }

        private Border CreateInterviewCard(CalendarInterview iv)
        {
            // Colours are chosen by exact status. An unknown or empty status gets the grey
            // default.
            var (bg, fg) = GetStatusColor(iv.status);
            // Names longer than 14 characters are cut to 14 characters plus "..", so a
            // 20-character name shows 16 characters. The tooltip keeps the full name.
            string shortName = iv.candidate_name.Length > 14 ? iv.candidate_name[..14] + ".." : iv.candidate_name;
            // Any type not listed, including an empty one, gets the microphone icon.
            string typeIcon = iv.interview_type switch { "Phone" => "📞", "Video" => "💻", "Panel" => "👥", "Technical" => "⚙️", "HR" => "🏢", "Final" => "🏆", _ => "🎤" };

            // The Tag carries the interview code, which InterviewCard_Click reads to open that
            // interview.
            var card = new Border
            {
                Background = bg,
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(3, 1, 3, 1),
                Margin = new Thickness(0, 1, 0, 0),
                Cursor = Cursors.Hand,
                Tag = iv.interview_code,
                ToolTip = $"{iv.candidate_name}\n{iv.time_from} — {iv.interview_type}\n{iv.status}"
            };
            card.MouseLeftButtonUp += InterviewCard_Click;

            var stack = new StackPanel();
            stack.Children.Add(new TextBlock
            {
                Text = $"{typeIcon} {iv.time_from} {shortName}",
                FontSize = 9,
                Foreground = fg,
                TextTrimming = TextTrimming.CharacterEllipsis
            });

            card.Child = stack;
            return card;
        }

        /// <summary>
        /// InProgress and NoShow share the same amber pair, so they look alike on the grid.
        /// </summary>
        private static (SolidColorBrush bg, SolidColorBrush fg) GetStatusColor(string st) => st switch
        {
            "Scheduled"   => (ToBrush("#E0E7FF"), ToBrush("#3730A3")),
            "Confirmed"   => (ToBrush("#DBEAFE"), ToBrush("#1E40AF")),
            "InProgress"  => (ToBrush("#FEF3C7"), ToBrush("#92400E")),
            "Completed"   => (ToBrush("#DCFCE7"), ToBrush("#166534")),
            "Cancelled"   => (ToBrush("#FEE2E2"), ToBrush("#991B1B")),
            "NoShow"      => (ToBrush("#FEF3C7"), ToBrush("#92400E")),
            "Rescheduled" => (ToBrush("#F3E8FF"), ToBrush("#581C87")),
            _             => (ToBrush("#F1F5F9"), ToBrush("#475569"))
        };

        private void UpdateMonthTitle()
        {
            bool ar = _language == 0;
            if (ar)
            {
                string[] arMonths = { "يناير","فبراير","مارس","أبريل","مايو","يونيو","يوليو","أغسطس","سبتمبر","أكتوبر","نوفمبر","ديسمبر" };
                // Month 1 to 12 maps to index 0 to 11 of the Arabic names.
                txtMonthYear.Text = $"{arMonths[_currentMonth.Month - 1]} {_currentMonth.Year}";
            }
            else
                txtMonthYear.Text = _currentMonth.ToString("MMMM yyyy", CultureInfo.InvariantCulture);
        }

        // ═══════════════════════════════════════════════
        // NAVIGATION
        // ═══════════════════════════════════════════════

        private void BtnPrevMonth_Click(object s, RoutedEventArgs e) { _currentMonth = _currentMonth.AddMonths(-1); LoadData(); }
        /// <summary>
        /// Each move reloads the new month from the database. The combo and KPI filters stay as
        /// they are and apply to the new data.
        /// </summary>
        private void BtnNextMonth_Click(object s, RoutedEventArgs e) { _currentMonth = _currentMonth.AddMonths(1); LoadData(); }
        private void BtnToday_Click(object s, RoutedEventArgs e) { _currentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1); LoadData(); }

        private void StatusFilter_Changed(object s, SelectionChangedEventArgs e)
        {
            // The IsLoaded guard ignores the change raised while the constructor fills the combo.
            // After that, a change only redraws the grid, with no new query.
            if (IsLoaded) BuildCalendar();
        }

        // ═══════════════════════════════════════════════
        // KPI FILTER
        // ═══════════════════════════════════════════════

        private void Zone_Click(object sender, MouseButtonEventArgs e)
        {
            // The zone's Tag string is the KPI key that BuildCalendar switches on.
            if (sender is not Border zone) return;
            string? z = zone.Tag as string;
            if (z == null) return;
            // Clicking the active zone again clears it. For example, Today then Today again gives
            // no zone filter.
            _statusFilter = (_statusFilter == z) ? "" : z;
            BuildCalendar();
        }

        // ═══════════════════════════════════════════════
        // CLICK HANDLERS
        // ═══════════════════════════════════════════════

        private void DayCell_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border cell) return;
            // Rejects cells that carry no real date.
            if (cell.Tag is not DateTime dt || dt == DateTime.MinValue) return;
            // Opens only when the click landed on text that parses as an integer: the day number,
            // and also the "+n" label, since a leading sign parses. Clicks on empty cell space do
            // nothing.
            if (e.OriginalSource is not TextBlock tb || string.IsNullOrEmpty(tb.Text) || !int.TryParse(tb.Text.Trim(), out _)) return;
            // An empty code means a new interview, with the date picker preset to the clicked day.
            OpenSchedulePage("", presetDate: dt);
        }

        private void InterviewCard_Click(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled first stops the same click from bubbling up to the
            // enclosing day cell and opening a second window.
            e.Handled = true;
            if (sender is Border card && card.Tag is string code && !string.IsNullOrEmpty(code))
                OpenSchedulePage(code);
        }

        private void BtnAddInterview_Click(object sender, RoutedEventArgs e) => OpenSchedulePage("");

        /// <summary>
        /// An empty code opens the page for a new interview; presetDate, when given, fills its date
        /// picker.
        /// </summary>
        private void OpenSchedulePage(string code, DateTime? presetDate = null)
        {
            try
            {
                var page = new ScheduleInterviewPage(code);
                // The date is set after the page is constructed, so it replaces whatever the page
                // put in the picker itself.
                if (presetDate.HasValue) page.dpDate.SelectedDate = presetDate.Value;
                bool ar = _language == 0;
                var win = new Window
                {
                    Title = ar ? "جدولة مقابلة" : "Schedule Interview",
                    Content = page,
                    Width = 1100, Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };
                // The page gets a reference to its hosting window through its Tag.
                page.Tag = win;
                // The reload runs after any close, whether saved or cancelled. The handler is
                // attached before ShowDialog, which blocks until the window closes.
                win.Closed += (s, ev) => LoadData();
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ═══════════════════════════════════════════════
        // PRINT
        // ═══════════════════════════════════════════════

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool ar = _language == 0;
                // An empty month prints nothing and only shows a status message.
                if (_allInterviews.Count == 0) { UpdateStatus(ar ? "لا توجد مقابلات" : "No interviews", false); return; }
                // The report settings live in shared App fields that PrintPreviewWindow reads.
                // Each column array is reset here before the six used columns are filled.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = txtMonthYear.Text;
                App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";
                for (int c = 1; c <= 9; c++) App.rep_cols_w[c] = 0;
                for (int c = 0; c <= 20; c++) { App.ssrep_cols_w[c] = 0; App.ssrep_cols_h[c] = -30; App.srep_cols[c] = ""; }
                for (int c = 0; c <= 2; c++) { App.rep_cols_l[c] = App.rep_cols_wl[c] = App.rep_cols_l2[c] = App.rep_cols_wl2[c] = 0; }
                for (int c = 1; c <= 6; c++) App.rep_cols_h[c] = 0;
                App.rep_cols[1] = ar ? "الكود" : "Code";
                App.rep_cols[2] = ar ? "المرشح" : "Candidate";
                App.rep_cols[3] = ar ? "التاريخ" : "Date";
                App.rep_cols[4] = ar ? "الوقت" : "Time";
                App.rep_cols[5] = ar ? "النوع" : "Type";
                App.rep_cols[6] = ar ? "الحالة" : "Status";
                // Widths for the six printed columns; the candidate column is widest at 8.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 8; App.rep_cols_w[3] = 2.5;
                App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 2.5; App.rep_cols_w[6] = 2.5;
                // Columns 7 to 26 get zero width and a height of -10.
                for (int c = 7; c <= 26; c++) { App.rep_cols_h[c] = -10; App.rep_cols_w[c] = 0; }
                // Sorted by date and then by the start-time text, so the order follows string
                // comparison of time_from.
                var sorted = _allInterviews.OrderBy(i => i.interview_date).ThenBy(i => i.time_from).ToList();
                // Every data array has one more slot than there are rows, so its last element
                // stays null.
                int rc = sorted.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc];
                App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc]; App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc]; App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc];
                App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc]; App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc]; App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc]; App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc]; App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc]; App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc]; App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc]; App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc]; App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];
                for (int i = 0; i < sorted.Count; i++)
                {
                    var iv = sorted[i];
                    App.data1[i] = iv.interview_code;
                    App.data2[i] = iv.candidate_name;
                    App.data3[i] = iv.interview_date.ToString("yyyy-MM-dd");
                    App.data4[i] = iv.time_from;
                    App.data5[i] = iv.interview_type;
                    App.data6[i] = iv.status;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is modal and themed to match this page.
                var win = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var win = new InterviewCalendarHelpWindow(_language);
            // Setting the owner is best-effort. If it fails, the help dialog is shown without an
            // owner.
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ShowDialog();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Minimize only collapses this control; it neither closes nor unloads anything.
            this.Visibility = Visibility.Collapsed;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var parentWindow = Window.GetWindow(this);
            // Closing tries the desktop host's page close first, then closes any other hosting
            // window, and finally just detaches from a ContentControl parent.
            if (parentWindow is desktop d) { d.CloseCurrentPage(); return; }
            if (parentWindow != null) { parentWindow.Close(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }
        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is ignored, so the status text and the green or red dot are always
            // updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ═══════════════════════════════════════════════
        // THEME + LANG
        // ═══════════════════════════════════════════════

        public void ApplyTheme(bool isDarkMode)
        {
            // Overwrites the brush resources on this control, then rebuilds the headers and cells,
            // which are created in code.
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
            // The headers and cells are recreated here, so the day cells reflect the resources
            // just set.
            BuildDayHeaders();
            BuildCalendar();
        }

        /// <summary>
        /// Creates a new brush from a hex colour string on each call.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic flips the whole control to right-to-left, including the calendar grid.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "تقويم المقابلات" : "Interview Calendar";
            txtPageSubtitle.Text = ar ? "عرض شهري للمقابلات المجدولة" : "Monthly view of scheduled interviews";
            txtAddBtn.Text = ar ? "مقابلة" : "Interview";
            txtTodayBtn.Text = ar ? "📌 اليوم" : "📌 Today";
            lblKAll.Text = ar ? "هذا الشهر" : "This Month";
            lblKScheduled.Text = ar ? "مجدولة" : "Scheduled";
            lblKCompleted.Text = ar ? "مكتملة" : "Completed";
            lblKCancelled.Text = ar ? "ملغاة" : "Cancelled";
            lblKToday.Text = ar ? "اليوم" : "Today";
            lgScheduled.Text = ar ? "مجدولة" : "Scheduled";
            lgCompleted.Text = ar ? "مكتملة" : "Completed";
            lgCancelled.Text = ar ? "ملغاة" : "Cancelled";
            lgNoShow.Text = ar ? "لم يحضر" : "No Show";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
