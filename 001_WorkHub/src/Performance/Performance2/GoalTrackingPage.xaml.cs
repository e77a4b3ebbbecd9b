/*
 * Shows a filterable, day-grouped timeline of goal progress log entries for employee and
 * department goals, and records new entries through a static method. LoadData reads both goal
 * kinds into _allLogs, newest first. ApplyFilters narrows that list into _filteredLogs from the
 * search box and the two combo boxes, then refreshes the stat counters and rebuilds the timeline
 * cards. Printing copies _filteredLogs and the current counter texts into App's shared report
 * fields before opening a preview window. LogProgress is independent of any page instance and
 * inserts one log row, then records it for sync when a connection string is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Performance.Performance2
{
    public partial class GoalTrackingPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English. It is
        /// read once from App.Language, so the language stays fixed for the life of the page.
        /// </summary>
        private readonly int    _language;
        /// <summary>
        /// Read when cards and date headers are built, so a theme change only reaches existing
        /// cards after the next rebuild.
        /// </summary>
        private          bool   _isDarkMode;
        /// <summary>
        /// Set only when App.dbConns is non-empty and the constructor succeeds; otherwise it stays
        /// null.
        /// </summary>
        private readonly SyncService? _syncService;

        /// <summary>
        /// Every loaded log, sorted newest first by LoadData; filters never change it.
        /// </summary>
        private List<TrackLog> _allLogs      = new();
        /// <summary>
        /// Result of the last ApplyFilters pass; it drives the stats, the timeline and the printed
        /// rows.
        /// </summary>
        private List<TrackLog> _filteredLogs = new();

        public GoalTrackingPage()
        {
            // The permission gate runs after InitializeComponent because it works on this
            // control's built tree. If it denies access, the constructor returns early, leaving
            // language, theme and data at their defaults and no Loaded handler attached.
            InitializeComponent();
            // ── بوابة صلاحيات ────────────────────────────────────────────
            if (!Services.PermissionGate.RequireAccess(this, "performance")) return;
            // ApplyFilters does nothing until IsLoaded is true, so the LoadData call below only
            // fills _allLogs. This handler then renders the first timeline once the control is in
            // the visual tree.
            Loaded += (s, e) =>
            {
                Services.PermissionGate.ApplyToButtons(this, "performance");
                ApplyFilters();
            };
            // These assignments sit after the gate, so a denied page keeps _language at 0 and
            // _isDarkMode at false.
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;
            // A failed SyncService construction is swallowed and the page still opens without it.
            try { if (!string.IsNullOrEmpty(App.dbConns))
                  _syncService = new SyncService(App.dbConns); } catch { }
            // Order matters: language sets the combo item texts and direction before the theme
            // colours, and LoadData runs last so its status message uses the chosen language.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        /// <summary>
        /// Rebuilds _allLogs from two queries, one per goal type, then re-sorts and reapplies
        /// filters. If the employee query throws, the outer catch reports the message, and the
        /// timeline keeps showing the previous _filteredLogs because ApplyFilters is skipped.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Picks the Arabic or English name column for employees and departments. Only
                // these fixed column names are interpolated into the SQL.
                string empName = _language == 0 ? "full_name_ar" : "full_name_en";
                string deptName = _language == 0 ? "aname" : "ename";

                // Employee entries join employee_goals for the title and employees for the owner;
                // a second employees join resolves the logger from p.logged_by, which holds an
                // emp_code. LEFT JOINs keep entries whose goal or person row is missing, and
                // ISNULL turns those gaps into empty strings.
                string empQ = $@"
            SELECT p.log_code, p.goal_id, p.goal_type,
                p.previous_percent, p.new_percent,
                p.previous_status, p.new_status, p.comments,
                p.logged_by, p.log_date,
                ISNULL(g.goal_title,'') as goal_title,
                ISNULL(e.{empName},'') as owner_name,
                ISNULL(u.{empName},'') as logger_name
            FROM goal_progress_log p
            LEFT JOIN employee_goals g ON g.goal_code = p.goal_code AND p.goal_type = 'Employee'   -- ✅ كان goal_code = goal_id (نص مقابل رقم ⇒ خطأ تحويل والشاشة ما بتتحملش)
            LEFT JOIN employees e ON e.emp_code = g.employee_id
            LEFT JOIN employees u ON u.emp_code = p.logged_by
            WHERE p.goal_type = 'Employee'";

                // Same column list and aliases as the employee query, so ParseRow can read both
                // result sets. The owner comes from departments through g.dept_id.
                string deptQ = $@"
            SELECT p.log_code, p.goal_id, p.goal_type,
                p.previous_percent, p.new_percent,
                p.previous_status, p.new_status, p.comments,
                p.logged_by, p.log_date,
                ISNULL(g.goal_title,'') as goal_title,
                ISNULL(d.{deptName},'') as owner_name,
                ISNULL(u.{empName},'') as logger_name
            FROM goal_progress_log p
            LEFT JOIN department_goals g ON g.goal_code = p.goal_code AND p.goal_type = 'Department'
            LEFT JOIN departments d ON d.code = g.dept_id
            LEFT JOIN employees u ON u.emp_code = p.logged_by
            WHERE p.goal_type = 'Department'";

                // Cleared before the first query, so a failure leaves the list empty instead of
                // half-filled.
                _allLogs.Clear();
                var dt1 = DatabaseHelper.ExecuteQuery(empQ);
                foreach (DataRow r in dt1.Rows) _allLogs.Add(ParseRow(r));

                // Department entries load in their own try block, so a failure there still shows
                // the employee entries.
                try
                {
                    var dt2 = DatabaseHelper.ExecuteQuery(deptQ);
                    foreach (DataRow r in dt2.Rows) _allLogs.Add(ParseRow(r));
                }
                catch { }

                // Newest-first order is required by BuildTimeline, which starts a new date header
                // only when the date differs from the previous card's date.
                _allLogs = _allLogs.OrderByDescending(l => l.LogDate).ToList();

                ApplyFilters();
                UpdateStatus(_language == 0
                    ? $"تم تحميل {_allLogs.Count} سجل"
                    : $"Loaded {_allLogs.Count} logs", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Maps one query row to a TrackLog. A DBNull text cell becomes an empty string through
        /// DBNull.ToString, so the ?? defaults apply only to a true null. A missing log_date
        /// becomes DateTime.Now, which sorts the entry to the top under the Today header.
        /// </summary>
        private static TrackLog ParseRow(DataRow r) => new()
        {
            LogCode    = r["log_code"]?.ToString()    ?? "",
            GoalCode   = r["goal_id"] != DBNull.Value ? Convert.ToInt32(r["goal_id"]) : 0,
            GoalType   = r["goal_type"]?.ToString()   ?? "Employee",
            PrevPct    = r["previous_percent"] != DBNull.Value ? Convert.ToDecimal(r["previous_percent"]) : 0,
            NewPct     = r["new_percent"]     != DBNull.Value ? Convert.ToDecimal(r["new_percent"])     : 0,
            PrevStatus = r["previous_status"]?.ToString() ?? "",
            NewStatus  = r["new_status"]?.ToString()      ?? "",
            Comments   = r["comments"]?.ToString()        ?? "",
            LoggedBy   = r["logged_by"]?.ToString()        ?? "",
            LogDate    = r["log_date"] != DBNull.Value ? Convert.ToDateTime(r["log_date"]) : DateTime.Now,
            GoalTitle  = r["goal_title"]?.ToString()      ?? "",
            OwnerName  = r["owner_name"]?.ToString()      ?? "",
            LoggerName = r["logger_name"]?.ToString()     ?? "",
        };

        // ==================== Filters ====================
        private void FilterChanged(object sender, object e) => ApplyFilters();

        /// <summary>
        /// Filters _allLogs in memory, so filter changes never touch the database. Any exception is
        /// swallowed and the previous stats and timeline stay on screen.
        /// </summary>
        private void ApplyFilters()
        {
            // SelectionChanged can fire while InitializeComponent is still building the combo
            // boxes, before the named controls exist. This guard skips those calls and every call
            // before Loaded.
            if (!IsLoaded || cmbFilterType == null || cmbFilterDate == null) return;
            try
            {
                // Lower-cased once so each entry's title, owner and logger can be compared as
                // substrings without regard to case.
                var search  = txtSearch.Text?.Trim().ToLower() ?? "";
                // The combo item Tag, not its translated Content, carries the filter key. A
                // missing selection or tag counts as "All".
                var typeF   = (cmbFilterType.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "All";
                var dateF   = (cmbFilterDate.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "All";

                _filteredLogs = _allLogs.Where(l =>
                {
                    // A non-empty search keeps an entry if any one of the three name fields
                    // contains it. An empty search keeps every entry.
                    if (!string.IsNullOrEmpty(search) &&
                        !l.GoalTitle.ToLower().Contains(search) &&
                        !l.OwnerName.ToLower().Contains(search) &&
                        !l.LoggerName.ToLower().Contains(search)) return false;
                    // The type tag must equal GoalType exactly, such as "Employee" or
                    // "Department".
                    if (typeF != "All" && l.GoalType != typeF) return false;
                    if (dateF == "Today"  && l.LogDate.Date != DateTime.Today) return false;
                    // The week starts on Sunday because DayOfWeek counts Sunday as 0. On a
                    // Wednesday (3) the cutoff is today minus 3 days at midnight, so entries from
                    // Sunday onward pass.
                    if (dateF == "Week"   && l.LogDate < DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek)) return false;
                    // Compares month and year together, so the same month in an earlier year is
                    // excluded.
                    if (dateF == "Month"  && (l.LogDate.Month != DateTime.Today.Month || l.LogDate.Year != DateTime.Today.Year)) return false;
                    return true;
                }).ToList();

                // Stats run before the timeline so both always reflect the same filtered list.
                UpdateStats(_filteredLogs);
                BuildTimeline(_filteredLogs);
            }
            catch { }
        }

        // ==================== Stats ====================
        private void UpdateStats(List<TrackLog> logs)
        {
            // The counters come from the filtered list. BtnPrint later reads these texts for the
            // report subtitle.
            txtStatLogs.Text      = logs.Count.ToString();
            // Equal percentages count as neither up nor down. For example, 40→40 adds to neither
            // txtStatUp nor txtStatDown.
            txtStatUp.Text        = logs.Count(l => l.NewPct > l.PrevPct).ToString();
            txtStatDown.Text      = logs.Count(l => l.NewPct < l.PrevPct).ToString();
            // Counts only transitions into Completed. An entry that was already Completed before
            // and after is not counted.
            txtStatCompleted.Text = logs.Count(l => l.NewStatus == "Completed" && l.PrevStatus != "Completed").ToString();
            // Counts distinct non-empty emp_code values in LoggedBy, not display names, so two
            // people with the same name still count twice.
            txtStatUsers.Text     = logs.Select(l => l.LoggedBy).Where(x => !string.IsNullOrEmpty(x)).Distinct().Count().ToString();
        }

        // ==================== Timeline Style ====================
        private void BuildTimeline(List<TrackLog> logs)
        {
            // Clearing also removes txtNoLogs, which is re-added below when the list is empty.
            pnlTimeline.Children.Clear();

            // The empty-state text is added as the only child, so the panel shows the message
            // instead of cards.
            if (logs.Count == 0)
            {
                txtNoLogs.Visibility = Visibility.Visible;
                pnlTimeline.Children.Add(txtNoLogs);
                return;
            }
            txtNoLogs.Visibility = Visibility.Collapsed;

            // ── تجميع حسب التاريخ ──
            string lastDate = "";
            foreach (var log in logs)
            {
                // Entries are grouped by their calendar-day string. Because the list is sorted
                // newest first, all entries of a day are adjacent and get one header. For example,
                // three entries on the same date followed by one on the day before produce two
                // headers.
                string dateStr = log.LogDate.ToString("yyyy-MM-dd");
                if (dateStr != lastDate)
                {
                    lastDate = dateStr;
                    // Today and yesterday get words in the page language; older days show the
                    // yyyy-MM-dd string itself.
                    string dayLabel = log.LogDate.Date == DateTime.Today
                        ? (_language == 0 ? "اليوم" : "Today")
                        : log.LogDate.Date == DateTime.Today.AddDays(-1)
                            ? (_language == 0 ? "أمس" : "Yesterday")
                            : dateStr;

                    pnlTimeline.Children.Add(new Border
                    {
                        Background = ToBrush(_isDarkMode ? "#334155" : "#F1F5F9"),
                        CornerRadius = new CornerRadius(8),
                        Padding = new Thickness(14, 6, 14, 6),
                        Margin = new Thickness(0, 8, 0, 6),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Child = new TextBlock
                        {
                            Text = $"📅 {dayLabel}",
                            FontSize = 12,
                            FontWeight = FontWeights.SemiBold,
                            Foreground = ToBrush(_isDarkMode ? "#94A3B8" : "#64748B")
                        }
                    });
                }

                // Each card follows the header of its day, or directly follows the previous card
                // when the date is unchanged.
                pnlTimeline.Children.Add(BuildLogCard(log));
            }
        }

        // ==================== Log Card ====================
        private Border BuildLogCard(TrackLog log)
        {
            // delta drives the direction flags, the colours, the icon and the change pill. For
            // example, 30→45 gives delta 15: isUp is true and the pill reads "+15%".
            decimal delta = log.NewPct - log.PrevPct;
            bool isUp = delta > 0;
            bool isDown = delta < 0;
            // Same rule as the Completed counter: only an entry that moves into Completed counts.
            bool isComplete = log.NewStatus == "Completed" && log.PrevStatus != "Completed";

            // Completion outranks direction. An entry going 60→100 while its status moves to
            // Completed takes the completion accent and trophy icon, not the upward ones. An entry
            // with no change in percent or completion falls through to the neutral values.
            string accent = isComplete ? "#7C3AED" : isUp ? "#16A34A" : isDown ? "#DC2626" : "#64748B";
            string pill = isComplete ? "#EDE9FE" : isUp ? "#ECFDF5" : isDown ? "#FEF2F2" : "#F1F5F9";
            string icon = isComplete ? "🏆" : isUp ? "⬆️" : isDown ? "⬇️" : "➡️";

            // The left border uses the pill colour, giving each card a 3-pixel strip keyed to its
            // change type.
            var card = new Border
            {
                Background = _isDarkMode ? ToBrush("#1E293B") : Brushes.White,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = new Thickness(0, 0, 0, 6),
                BorderBrush = ToBrush(pill),
                BorderThickness = new Thickness(3, 0, 0, 0),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 4,
                    ShadowDepth = 1,
                    Opacity = 0.05
                }
            };

            // Three columns: a fixed 50-pixel icon column, a star column for text that takes the
            // remaining width, and a fixed 120-pixel column for the percentages.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });

            // أيقونة
            var iconBorder = new Border
            {
                Background = ToBrush(pill),
                CornerRadius = new CornerRadius(10),
                Width = 40,
                Height = 40,
                VerticalAlignment = VerticalAlignment.Top,
                Child = new TextBlock
                {
                    Text = icon,
                    FontSize = 18,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            Grid.SetColumn(iconBorder, 0);
            grid.Children.Add(iconBorder);

            // نص
            var textPanel = new StackPanel { Margin = new Thickness(10, 0, 10, 0) };

            // سطر 1: العنوان + النوع
            var titleRow = new StackPanel { Orientation = Orientation.Horizontal };
            titleRow.Children.Add(new TextBlock
            {
                Text = log.GoalType == "Department" ? "🏢" : "👤",
                FontSize = 12,
                Margin = new Thickness(0, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            titleRow.Children.Add(new TextBlock
            {
                Text = log.GoalTitle,
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B"),
                VerticalAlignment = VerticalAlignment.Center
            });
            // رقم الحركة
            if (!string.IsNullOrEmpty(log.LogCode))
                titleRow.Children.Add(new Border
                {
                    Background = ToBrush("#F1F5F9"), CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(5, 1, 5, 1), Margin = new Thickness(6, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock { Text = "#" + log.LogCode, FontSize = 9,
                        Foreground = ToBrush("#94A3B8"), FontWeight = FontWeights.SemiBold }
                });
            // Any GoalType other than "Department" is styled and labelled as an employee goal.
            titleRow.Children.Add(new Border
            {
                Background = ToBrush(log.GoalType == "Department" ? "#ECFDF5" : "#DBEAFE"),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(5, 1, 5, 1),
                Margin = new Thickness(6, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = log.GoalType == "Department"
                        ? (_language == 0 ? "🏢 قسم" : "🏢 Dept")
                        : (_language == 0 ? "👤 موظف" : "👤 Emp"),
                    FontSize = 9,
                    Foreground = ToBrush(log.GoalType == "Department" ? "#059669" : "#0369A1")
                }
            });
            textPanel.Children.Add(titleRow);

            // سطر 2: المالك + المسجِّل + الوقت
            var metaRow = new StackPanel { Orientation = Orientation.Horizontal };
            metaRow.Margin = new Thickness(0, 3, 0, 0);
            // Owner and logger are shown only when the joins returned a name. The time always
            // shows, using the local 24-hour HH:mm format.
            if (!string.IsNullOrEmpty(log.OwnerName))
                metaRow.Children.Add(new TextBlock
                {
                    Text = "👥 " + log.OwnerName,
                    FontSize = 11,
                    Foreground = ToBrush("#94A3B8"),
                    Margin = new Thickness(0, 0, 12, 0)
                });
            if (!string.IsNullOrEmpty(log.LoggerName))
                metaRow.Children.Add(new TextBlock
                {
                    Text = "✍️ " + log.LoggerName,
                    FontSize = 11,
                    Foreground = ToBrush("#94A3B8"),
                    Margin = new Thickness(0, 0, 12, 0)
                });
            metaRow.Children.Add(new TextBlock
            {
                Text = $"🕒 {log.LogDate:HH:mm}",
                FontSize = 11,
                Foreground = ToBrush("#94A3B8")
            });
            textPanel.Children.Add(metaRow);

            // سطر 3: الحالة من→إلى
            if (log.PrevStatus != log.NewStatus && !string.IsNullOrEmpty(log.NewStatus))
            {
                var statusRow = new StackPanel { Orientation = Orientation.Horizontal };
                statusRow.Margin = new Thickness(0, 4, 0, 0);

                // الحالة القديمة
                var (oldFg, oldBg) = GetStatusColors(log.PrevStatus);
                var (newFg, newBg) = GetStatusColors(log.NewStatus);

                statusRow.Children.Add(new Border
                {
                    Background = ToBrush(oldBg),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(5, 1, 5, 1),
                    Child = new TextBlock { Text = GetStatusLabel(log.PrevStatus), FontSize = 10, Foreground = ToBrush(oldFg) }
                });
                statusRow.Children.Add(new TextBlock
                {
                    Text = " → ",
                    FontSize = 11,
                    Foreground = ToBrush("#94A3B8"),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(4, 0, 4, 0)
                });
                statusRow.Children.Add(new Border
                {
                    Background = ToBrush(newBg),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(5, 1, 5, 1),
                    Child = new TextBlock { Text = GetStatusLabel(log.NewStatus), FontSize = 10, Foreground = ToBrush(newFg), FontWeight = FontWeights.SemiBold }
                });
                textPanel.Children.Add(statusRow);
            }

            // سطر 4: التعليق
            if (!string.IsNullOrEmpty(log.Comments))
            {
                // MaxHeight 32 clips long comments after roughly two wrapped lines at this font
                // size.
                textPanel.Children.Add(new TextBlock
                {
                    Text = "💬 " + log.Comments,
                    FontSize = 11,
                    Foreground = ToBrush("#64748B"),
                    FontStyle = FontStyles.Italic,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 4, 0, 0),
                    MaxHeight = 32
                });
            }

            Grid.SetColumn(textPanel, 1);
            grid.Children.Add(textPanel);

            // نسبة التقدم
            var pctPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

            var pctRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            // Percentages are rounded to whole numbers with F0. For example, 45.6 shows as "46%".
            pctRow.Children.Add(new TextBlock
            {
                Text = $"{log.PrevPct:F0}%",
                FontSize = 13,
                Foreground = ToBrush("#94A3B8"),
                VerticalAlignment = VerticalAlignment.Center
            });
            pctRow.Children.Add(new TextBlock
            {
                Text = " → ",
                FontSize = 12,
                Foreground = ToBrush("#94A3B8"),
                VerticalAlignment = VerticalAlignment.Center
            });
            pctRow.Children.Add(new TextBlock
            {
                Text = $"{log.NewPct:F0}%",
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Foreground = ToBrush(accent),
                VerticalAlignment = VerticalAlignment.Center
            });
            pctPanel.Children.Add(pctRow);

            // The pill is skipped for an exact zero change. A negative delta already carries its
            // own minus sign, so only positive values get a "+" prefix. A delta of -12.5 rounds to
            // "-12%" or "-13%" depending on the framework's rounding for F0.
            if (delta != 0)
            {
                pctPanel.Children.Add(new Border
                {
                    Background = ToBrush(pill),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(8, 2, 8, 2),
                    Margin = new Thickness(0, 4, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = $"{(delta > 0 ? "+" : "")}{delta:F0}%",
                        FontSize = 12,
                        FontWeight = FontWeights.Bold,
                        Foreground = ToBrush(accent),
                        HorizontalAlignment = HorizontalAlignment.Center
                    }
                });
            }
            Grid.SetColumn(pctPanel, 2);
            grid.Children.Add(pctPanel);

            card.Child = grid;
            return card;
        }

        // ==================== Print ====================
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Fills App's static report fields, which PrintPreviewWindow reads when it is created,
            // so every field must be set before the window is constructed. The empty check looks
            // at _allLogs, while the rows come from _filteredLogs, so a filter that matches
            // nothing still opens a preview with a header and no rows.
            try
            {
                if (_allLogs.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد سجلات للطباعة" : "No logs to print", false);
                    return;
                }

                bool isAr = _language == 0;

                // The report header and subtitle are global App state. The subtitle copies the
                // on-screen counters, so it describes the currently filtered set.
                App.doc_orin = "1";
                App.rep_hed1 = isAr ? "سجل متابعة تقدم الأهداف" : "Goal Progress Tracking Log";
                App.rep_sub_hed1 = isAr
                    ? $"سجلات: {txtStatLogs.Text} | تقدم: {txtStatUp.Text} | تراجع: {txtStatDown.Text} | اكتمل: {txtStatCompleted.Text}"
                    : $"Logs: {txtStatLogs.Text} | Up: {txtStatUp.Text} | Down: {txtStatDown.Text} | Done: {txtStatCompleted.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Resets the shared column arrays first, so widths, headers and labels left by
                // another report do not carry into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++)
                {
                    App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0;
                    App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0;
                }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Columns 1 to 7 are this report's columns. From index 8 through 26, each column
                // gets width 0 and header value -10, so only the seven filled columns carry a
                // width.
                int start = 8;
                App.rep_cols[1] = isAr ? "الهدف"  : "Goal";
                App.rep_cols[2] = isAr ? "المالك" : "Owner";
                App.rep_cols[3] = isAr ? "النوع"  : "Type";
                App.rep_cols[4] = isAr ? "من %"   : "From %";
                App.rep_cols[5] = isAr ? "إلى %"  : "To %";
                App.rep_cols[6] = isAr ? "الحالة" : "Status";
                App.rep_cols[7] = isAr ? "التاريخ" : "Date";
                App.rep_cols_w[1] = 6; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 1.5; App.rep_cols_w[5] = 1.5; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2;
                for (int i = start; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Every data array gets one slot more than there are rows. Arrays this report does
                // not fill are still reallocated, so no rows from an earlier report remain in
                // them.
                int count = _filteredLogs.Count + 1;
                App.data1 = new string[count]; App.data2 = new string[count]; App.data3 = new string[count];
                App.data4 = new string[count]; App.data5 = new string[count]; App.data6 = new string[count];
                App.data7 = new string[count]; App.data8 = new string[count]; App.data9 = new string[count];
                App.data10 = new string[count]; App.data11 = new string[count]; App.data12 = new string[count];
                App.data13 = new string[count]; App.data14 = new string[count]; App.data15 = new string[count];
                App.data16 = new string[count]; App.data17 = new string[count]; App.data18 = new string[count];
                App.data19 = new string[count]; App.data20 = new string[count]; App.data21 = new string[count];
                App.data22 = new string[count]; App.data23 = new string[count]; App.data24 = new string[count];
                App.data25 = new string[count]; App.data26 = new string[count];
                App.datasignature1 = new string[count]; App.datasignature2 = new string[count];
                App.datasignature3 = new string[count]; App.datasignature4 = new string[count];
                App.datasignature5 = new string[count]; App.datasignature6 = new string[count];
                App.datasignature7 = new string[count]; App.datasignature8 = new string[count];
                App.datasignature9 = new string[count]; App.datasignature10 = new string[count];
                App.datasignature11 = new string[count]; App.datasignature12 = new string[count];
                App.datasignature13 = new string[count]; App.datasignature14 = new string[count];
                App.datalast1 = new string[count]; App.datalast2 = new string[count]; App.datalast3 = new string[count];
                App.datalast4 = new string[count]; App.datalast5 = new string[count]; App.datalast6 = new string[count];
                App.datalast7 = new string[count]; App.datalast8 = new string[count]; App.datalast9 = new string[count];
                App.datalast10 = new string[count]; App.datalast11 = new string[count]; App.datalast12 = new string[count];
                App.datalast13 = new string[count]; App.datalast14 = new string[count];
                App.data_back_color = new System.Drawing.Color[count];
                App.data_Fore_color = new System.Drawing.Color[count];

                // Only data1 to data7 receive values, matching the seven columns defined above.
                // The type column uses short translated labels instead of the raw GoalType.
                for (int i = 0; i < _filteredLogs.Count; i++)
                {
                    var log = _filteredLogs[i];
                    App.data1[i] = log.GoalTitle;
                    App.data2[i] = log.OwnerName;
                    App.data3[i] = log.GoalType == "Department" ? (isAr ? "قسم" : "Dept") : (isAr ? "موظف" : "Emp");
                    App.data4[i] = $"{log.PrevPct:F0}%";
                    App.data5[i] = $"{log.NewPct:F0}%";
                    App.data6[i] = GetStatusLabel(log.NewStatus);
                    App.data7[i] = log.LogDate.ToString("yyyy-MM-dd");
                }

                App.ReportName = App.rep_hed1;
                // ShowDialog blocks until the preview closes, so the success status is set after
                // the user returns.
                var preview = new PrintPreviewWindow("Store_code", App.rep_hed1);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
                UpdateStatus(isAr ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ==================== Helpers ====================
        private (string fg, string bg) GetStatusColors(string status) => status switch
        {
            "InProgress" => ("#0369A1", "#DBEAFE"),
            "OnTrack" => ("#16A34A", "#D1FAE5"),
            "AtRisk" => ("#92400E", "#FEF3C7"),
            "Completed" => ("#4338CA", "#E0E7FF"),
            "Cancelled" => ("#DC2626", "#FEE2E2"),
            _ => ("#64748B", "#F1F5F9")
        };

        /// <summary>
        /// Maps stored status keys to text in the page language. An unknown key is shown as stored,
        /// and an empty status yields an empty label. NotStarted has a label here but falls to the
        /// default colours in GetStatusColors.
        /// </summary>
        private string GetStatusLabel(string status) => status switch
        {
            "NotStarted" => _language == 0 ? "لم يبدأ" : "Not Started",
            "InProgress" => _language == 0 ? "قيد التنفيذ" : "In Progress",
            "OnTrack" => _language == 0 ? "على المسار" : "On Track",
            "AtRisk" => _language == 0 ? "في خطر" : "At Risk",
            "Completed" => _language == 0 ? "مكتمل" : "Completed",
            "Cancelled" => _language == 0 ? "ملغي" : "Cancelled",
            _ => status
        };

        /// <summary>
        /// Doubles single quotes and trims, so the value can sit inside the N'...' literals built
        /// in LogProgress. Null becomes an empty string.
        /// </summary>
        private static string Safe(string text) => (text ?? "").Replace("'", "''").Trim();
        /// <summary>
        /// Parses a "#RRGGBB" style string through WPF's ColorConverter; a string it cannot parse
        /// throws.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush ToBrush(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Reports to both a toast and the footer. A toast failure is swallowed so the footer text
        /// and indicator still update.
        /// </summary>
        private void UpdateStatus(string msg, bool isSuccess)
        {
            try { Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(
                    isSuccess ? "#22C55E" : "#EF4444"));
        }

        // ==================== Footer & Theme ====================
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();
        /// <summary>
        /// Opens help modally, owned by the hosting window, and passes the page language.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e) =>
            new Windows.GoalTrackingHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// Minimise only hides this control; its data and filters remain in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // When the host window is the desktop type, closing is left to it. Otherwise the page
            // detaches itself from a ContentControl parent, and with neither host nothing happens.
            if (Window.GetWindow(this) is desktop mw) { mw.CloseCurrentPage(); return; }
            if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Also called from outside through IThemeable. It replaces brushes in this control's
        /// Resources for XAML that references them dynamically, and sets a few backgrounds
        /// directly. Timeline cards built earlier keep their old colours until ApplyFilters
        /// rebuilds them.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"]  = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"]  = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"]  = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"]  = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            }
            // The stats and filter cards are set directly here, beside the CardBackgroundBrush
            // resource.
            var cardColor = isDarkMode ? ToBrush("#1E293B") : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            cardStats.Background = cardColor;
            cardFilters.Background = cardColor;
        }

        /// <summary>
        /// Runs once from the constructor. Filter items keep their Tag keys, so translating their
        /// Content does not affect ApplyFilters.
        /// </summary>
        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = isAr ? "متابعة تقدم الأهداف" : "Goal Progress Tracking";
            txtSubTitle.Text = isAr ? "سجل تحديثات التقدم والتغييرات" : "Timeline of progress updates and changes";
            lblStatLogs.Text = isAr ? "سجل تحديث" : "Updates";
            lblStatUp.Text = isAr ? "تقدم" : "Progress";
            lblStatDown.Text = isAr ? "تراجع" : "Regress";
            lblStatCompleted.Text = isAr ? "اكتمل" : "Completed";
            lblStatUsers.Text = isAr ? "محدّثين" : "Updaters";
            lblFilterType.Text = isAr ? "النوع:" : "Type:";
            lblFilterDate.Text = isAr ? "الفترة:" : "Period:";
            ftAll.Content = isAr ? "📋 الكل" : "📋 All";
            ftEmp.Content = isAr ? "👤 موظف" : "👤 Employee";
            ftDept.Content = isAr ? "🏢 قسم" : "🏢 Dept";
            fdAll.Content = isAr ? "📋 الكل" : "📋 All";
            fdToday.Content = isAr ? "📅 اليوم" : "📅 Today";
            fdWeek.Content = isAr ? "📅 هذا الأسبوع" : "📅 This Week";
            fdMonth.Content = isAr ? "📅 هذا الشهر" : "📅 This Month";
            txtNoLogs.Text = isAr ? "لا توجد سجلات تحديث" : "No tracking logs found";
            txtStatus.Text = isAr ? "جاهز" : "Ready";
        }

        // ==================== Log Progress ====================
        public static void LogProgress(
            int goalId, string goalType,
            decimal prevPct, decimal newPct,
            string prevStatus, string newStatus,
            string comments, int loggedBy, int companyId,
            string goalCode = "")
        {
            // Static entry point that records one progress change for a goal. Every failure is
            // swallowed, so callers get no signal whether the row was written or sync-tracked.
            try
            {
                // loggedBy is a numeric employee Id, but the log stores the emp_code string, which
                // the load queries join on. If the lookup fails or finds nothing, an empty code is
                // stored.
                string loggedByCode = "";
                try
                {
                    loggedByCode = DatabaseHelper.ExecuteScalar<string>(
                        $"SELECT emp_code FROM employees WHERE Id = {loggedBy}") ?? "";
                }
                catch { }

                // The insert text carries an @code placeholder that GenerateSequentialCode fills
                // with the "LOG-" sequence code it creates. Its return value is used below as this
                // row's log_code. Decimals go through Inv so the SQL literal always uses a '.'
                // separator.
                string logCode = DatabaseHelper.GenerateSequentialCode(
                    "goal_progress_log", "log_code", "LOG-", 4,
                    $@"
                    INSERT INTO goal_progress_log
                        (log_code, goal_id, goal_code, goal_type, previous_percent, new_percent,
                         previous_status, new_status, comments, logged_by,
                         company_id, Iding, pc_nm)
                    VALUES
                        (@code, {goalId}, N'{Safe(goalCode)}', N'{Safe(goalType)}', {Inv(prevPct)}, {Inv(newPct)},
                         N'{Safe(prevStatus)}', N'{Safe(newStatus)}', N'{Safe(comments)}',
                         N'{Safe(loggedByCode)}', {companyId},
                         {App.UserCode}, N'{Safe(System.Environment.MachineName)}')");

                // تتبع المزامنة
                try
                {
                    // Sync tracking runs only with a connection string. A new SyncService is
                    // created here because this static method cannot use the page's _syncService
                    // field.
                    if (!string.IsNullOrEmpty(App.dbConns))
                    {
                        var syncSvc = new SyncService(App.dbConns);
                        // The generated log_code is used to read back the identity Id of the row
                        // just inserted, which TrackInsert needs. Sync failures are swallowed
                        // separately, so a written log row is kept even when tracking fails.
                        int newId = DatabaseHelper.ExecuteScalar<int>(
                            "SELECT Id FROM goal_progress_log WHERE log_code = N'" + Safe(logCode) + "'");
                        syncSvc.TrackInsert("goal_progress_log", newId, new
                        {
                            log_code = logCode, goal_id = goalId, goal_code = goalCode,
                            goal_type = goalType, previous_percent = prevPct, new_percent = newPct,
                            previous_status = prevStatus, new_status = newStatus,
                            comments = comments ?? "", logged_by = loggedByCode
                        });
                    }
                }
                catch { }
            }
            catch { }
        }
        // InvariantCulture for decimal SQL values
        internal static string Inv(decimal d) =>
            d.ToString(System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// View model for one log entry, filled only by ParseRow. GoalCode holds the goal_id
        /// column, and LoggedBy holds the logger's emp_code while LoggerName holds the display
        /// name.
        /// </summary>
        private class TrackLog
        {
            public string LogCode { get; set; } = "";
            public int GoalCode { get; set; }
            public string GoalType { get; set; } = "Employee";
            public string GoalTitle { get; set; } = "";
            public string OwnerName { get; set; } = "";
            public string LoggedBy { get; set; } = "";
            public string LoggerName { get; set; } = "";
            public decimal PrevPct { get; set; }
            public decimal NewPct { get; set; }
            public string PrevStatus { get; set; } = "";
            public string NewStatus { get; set; } = "";
            public string Comments { get; set; } = "";
            public DateTime LogDate { get; set; }
        }
    }
}
