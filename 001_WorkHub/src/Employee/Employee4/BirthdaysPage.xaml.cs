/*
 * Loads active employees who have a birth date, works out each one's next birthday, days left, the
 * age they will turn and an urgency zone, and shows them in a paged, filterable grid. LoadData
 * builds _allRows sorted by days left, and ApplyFilters narrows it by search text, month, zone and
 * company into _filteredRows, binds one page to the grid, then refreshes the wish and selection
 * buttons. Wishes go to today's unsent birthdays, to checked rows or to a single row through a
 * modal window, and the data is reloaded when that window reports sends. Printing copies the
 * filtered rows into shared App report arrays before opening a preview.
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
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee4
{
    public partial class BirthdaysPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text, Arabic name columns and right-to-left layout; any other value
        /// selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private bool _canSendWishes;
        /// <summary>
        /// Every loaded employee, sorted by days until birthday; _filteredRows is the filtered
        /// subset across all pages, not just the page on screen.
        /// </summary>
        private List<BirthdayRow> _allRows = new();
        private List<BirthdayRow> _filteredRows = new();
        /// <summary>
        /// One-based page number; ApplyFilters clamps it to _totalPages, which is never below 1.
        /// </summary>
        private int _currentPage = 1;
        private int _pageSize = 25;
        private int _totalPages = 1;
        /// <summary>
        /// Empty means no zone restriction; only "Today", "Week", "Month" and "Next" narrow the
        /// rows in ApplyFilters.
        /// </summary>
        private string _zoneFilter = "";
        /// <summary>
        /// Either the sentinel "All" or a subsidiary code compared against each row's
        /// subsidiary_id.
        /// </summary>
        private string _filterSubsidiary = "All";

        // إعداد التهنئة التلقائية (داخل النظام)
        private Work_Hub.Windows.BirthdayWishes.AutoSettings _auto = new();

        /// <summary>
        /// Setup order matters: the permission flag must be known before LoadData bakes it into
        /// every row, and both combo boxes must be filled before LoadData runs ApplyFilters, which
        /// reads the month combo.
        /// </summary>
        public BirthdaysPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When report access is refused the constructor stops here, so no filters, data or
            // theme are set up.
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "employees", true)) return;
            // Read once; later permission changes are not seen until the page is rebuilt, because
            // rows carry their own can_send and can_select copies.
            _canSendWishes = Work_Hub.Services.PermissionGate.CanAdd("employees");
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadSubsidiaryFilter();
            LoadMonthFilter();
            LoadData();
            // Button permissions are applied only after the control is loaded, not during
            // construction.
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        private void LoadSubsidiaryFilter()
        {
            // Any query or binding error is swallowed, so the company filter stays unpopulated and
            // _filterSubsidiary keeps "All", which filters nothing.
            try
            {
                // The name column follows the language; the query falls back to aname when the
                // chosen column is null.
                string nc = _language == 0 ? "aname" : "ename";
                // is_deleted is compared as lowercase text, so both a bit 1 and a text "true"
                // count as deleted, and a null is read as "0" and kept.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nc}, aname) AS Name FROM subsidiaries WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND is_active=1 ORDER BY sort_order, {nc}");
                // The combo and the company column are made visible only when at least one
                // subsidiary comes back; with none they are left untouched.
                if (dt.Rows.Count >= 1)
                {
                    var items = new List<object>();
                    // The "All" Id is the same sentinel that _filterSubsidiary and ApplyFilters
                    // use for no company restriction.
                    items.Add(new LookupOption { Id = "All", Name = _language == 0 ? "— كل الشركات —" : "— All Companies —" });
                    foreach (DataRow r in dt.Rows)
                        items.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["Name"]?.ToString() ?? "" });
                    cmbFilterSubsidiary.DisplayMemberPath = "Name";
                    cmbFilterSubsidiary.SelectedValuePath = "Id";
                    cmbFilterSubsidiary.ItemsSource = items;
                    cmbFilterSubsidiary.SelectedIndex = 0;
                    cmbFilterSubsidiary.Visibility = System.Windows.Visibility.Visible;
                    colSubsidiary.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch { }
        }

        /// <summary>
        /// Changing company sends the view back to page 1 and re-filters.
        /// </summary>
        private void SubsidiaryFilter_Changed(object s, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Ignores selection changes raised before the control is loaded, such as the
            // SelectedIndex = 0 set while the constructor fills the combo.
            if (!IsLoaded) return;
            _filterSubsidiary = cmbFilterSubsidiary.SelectedValue?.ToString() ?? "All";
            _currentPage = 1;
            ApplyFilters();
        }

        /// <summary>
        /// Builds the month combo with integer Ids, which ApplyFilters needs because it reads
        /// SelectedValue with an "is int" pattern.
        /// </summary>
        private void LoadMonthFilter()
        {
            var items = new List<object>();
            // Id 0 means all months; ApplyFilters treats any value that is not above zero as no
            // month restriction.
            items.Add(new LookupOption { Id = 0, Name = _language == 0 ? "— كل الشهور —" : "— All Months —" });
            for (int m = 1; m <= 12; m++)
            {
                // Arabic month names come from the "ar" culture, English ones from the invariant
                // culture; the option's Id stays the month number 1 to 12.
                string mn = _language == 0 ? new System.Globalization.CultureInfo("ar").DateTimeFormat.GetMonthName(m)
                    : System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(m);                items.Add(new LookupOption { Id = m, Name = mn });
            }
            cmbMonthFilter.DisplayMemberPath = "Name";
            cmbMonthFilter.SelectedValuePath = "Id";
            cmbMonthFilter.ItemsSource = items;
            cmbMonthFilter.SelectedIndex = 0;
        }

        // ══════════════════════════════════════
        //  LOAD
        // ══════════════════════════════════════
        private void LoadData()
        {
            // Any failure is reported in the status bar and the grid keeps whatever it showed
            // before.
            try
            {
                // nameCol sets both the displayed name and the SQL sort order, which survives as
                // the tie-break after the later sort by days.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string nc = _language == 0 ? "aname" : "ename";

                // Only active employees with a birth date are read; the LEFT JOINs keep employees
                // with no department or company, giving them empty names and an empty
                // subsidiary_id.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT e.Id, e.emp_code, e.{nameCol} as emp_name, e.full_name_ar as name_ar, e.full_name_en as name_en, e.birth_date, e.dept_id,
                    ISNULL(d.{nc},'') as dept_name, ISNULL(sub.{nc},'') as sub_name, ISNULL(e.subsidiary_id,'') as subsidiary_id
                    FROM employees e
                    LEFT JOIN departments d ON e.dept_id=d.code
                    LEFT JOIN subsidiaries sub ON e.subsidiary_id=sub.code
                    WHERE e.is_active=1 AND e.birth_date IS NOT NULL ORDER BY e.{nameCol}");

                _allRows = new List<BirthdayRow>();
                var today = DateTime.Today;
                // قائمة التهاني المُرسلة مسبقًا لهذا العام
                var sent = Work_Hub.Windows.BirthdayWishes.LoadSent() ?? new HashSet<string>();

                foreach (DataRow r in dt.Rows)
                {
                    // The birth year is kept only for the age; month and day are projected onto
                    // the current or next year below.
                    DateTime bd = Convert.ToDateTime(r["birth_date"]);
                    // The day is clamped to the target month's length, so a 29 February birthday
                    // falls on 28 February in a non-leap year such as 2025.
                    DateTime thisYear = new DateTime(today.Year, bd.Month, Math.Min(bd.Day, DateTime.DaysInMonth(today.Year, bd.Month)));
                    // A birthday already past this year rolls to next year: on 10 March 2025 a 5
                    // March birthday becomes 5 March 2026. A birthday on today's date is not
                    // earlier, so it stays with zero days.
                    if (thisYear < today)
                        thisYear = new DateTime(today.Year + 1, bd.Month, Math.Min(bd.Day, DateTime.DaysInMonth(today.Year + 1, bd.Month)));

                    // Both dates are at midnight, so Days is a whole day count, never negative.
                    int daysUntil = (thisYear - today).Days;
                    // The age the employee turns on that next birthday: born 1990 with the next
                    // birthday in 2026 gives 36.
                    int age = thisYear.Year - bd.Year;

                    string code = r["emp_code"]?.ToString() ?? "";
                    // حالة التهنئة لهذا العام (لتمييز من أُرسلت التهنئة له)
                    bool wishSent = sent.Contains(Work_Hub.Windows.BirthdayWishes.SentKey(code, thisYear.Year));

                    string zone;
                    string icon;
                    SolidColorBrush zoneBg;
                    SolidColorBrush zoneFg;
                    // Zone bands by days left: 0 is Today, 1 to 7 Week, 8 to 30 Month, 31 to 60
                    // Next, above 60 Later; for example 45 days gives Next.
                    if (daysUntil == 0) { zone = "Today"; icon = "🎂"; zoneBg = TB("#FCE7F3"); zoneFg = TB("#9D174D"); }
                    else if (daysUntil <= 7) { zone = "Week"; icon = "🎈"; zoneBg = TB("#FEF3C7"); zoneFg = TB("#92400E"); }
                    else if (daysUntil <= 30) { zone = "Month"; icon = "🎁"; zoneBg = TB("#DBEAFE"); zoneFg = TB("#1E40AF"); }
                    else if (daysUntil <= 60) { zone = "Next"; icon = "📅"; zoneBg = TB("#EDE9FE"); zoneFg = TB("#5B21B6"); }
                    else { zone = "Later"; icon = "👤"; zoneBg = TB("#F1F5F9"); zoneFg = TB("#64748B"); }

                    string days = daysUntil == 0 ? (_language == 0 ? "اليوم! 🎉" : "Today! 🎉") : $"{daysUntil} " + (_language == 0 ? "يوم" : "days");

                    // can_send needs permission and a non-blank code; can_select also needs the
                    // wish not yet sent, so wished rows can only be resent one at a time from the
                    // row button. The tooltip checks permission first, then code, then sent state.
                    _allRows.Add(new BirthdayRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        emp_code = code,
                        emp_name = r["emp_name"]?.ToString() ?? "",
                        name_ar = r["name_ar"]?.ToString() ?? "",
                        name_en = r["name_en"]?.ToString() ?? "",
                        wish_year = thisYear.Year,
                        wish_sent = wishSent,
                        can_send = _canSendWishes && !string.IsNullOrWhiteSpace(code),
                        can_select = _canSendWishes && !string.IsNullOrWhiteSpace(code) && !wishSent,
                        wish_icon = wishSent ? "✅" : "🎉",
                        wish_tip = !_canSendWishes ? (_language == 0 ? "ليست لديك صلاحية إرسال الإشعارات" : "You do not have permission to send notifications")
                            : string.IsNullOrWhiteSpace(code) ? (_language == 0 ? "لا يوجد كود لهذا الموظف" : "This employee has no code")
                            : wishSent ? (_language == 0 ? "تم إرسال التهنئة. اضغط لإعادة الإرسال" : "Wishes sent. Click to send again")
                            : (_language == 0 ? "إرسال تهنئة" : "Send wishes"),
                        department = r["dept_name"]?.ToString() ?? "",
                        subsidiary_name = r["sub_name"]?.ToString() ?? "",
                        subsidiary_id = r["subsidiary_id"]?.ToString() ?? "",
                        birth_date = bd,
                        birth_display = bd.ToString("MM-dd"),
                        age = age,
                        age_display = $"{age} " + (_language == 0 ? "سنة" : "yrs"),
                        days_until = daysUntil,
                        days_display = days,
                        icon = icon,
                        zone = zone,
                        birth_month = bd.Month,
                        zone_bg = zoneBg,
                        zone_fg = zoneFg
                    });
                }

                // OrderBy is stable, so rows with the same days left keep the name order from the
                // query.
                _allRows = _allRows.OrderBy(r => r.days_until).ToList();
                // Auto-send settings are re-read on every load, which is how changes saved in the
                // settings dialog reach the button.
                _auto = Work_Hub.Windows.BirthdayWishes.LoadAuto();
                UpdateAutoButton();
                UpdateZoneStats();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} موظف" : $"Loaded {_allRows.Count} employees", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Counts come from _allRows and ignore every filter; the Later zone has no counter of its
        /// own and shows only in the total.
        /// </summary>
        private void UpdateZoneStats()
        {
            if (_allRows == null) return;
            txtZToday.Text = _allRows.Count(r => r.zone == "Today").ToString();
            txtZWeek.Text = _allRows.Count(r => r.zone == "Week").ToString();
            txtZMonth.Text = _allRows.Count(r => r.zone == "Month").ToString();
            txtZNext.Text = _allRows.Count(r => r.zone == "Next").ToString();
            txtZAll.Text = _allRows.Count.ToString();
        }

        // ══════════════════════════════════════
        //  FILTER
        // ══════════════════════════════════════
        private void ApplyFilters()
        {
            // Search is a lowercase substring match against name, code or department, and any one
            // match keeps the row.
            if (_allRows == null) return;
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            // A non-integer selection, including none, is read as 0 and means all months.
            int monthF = cmbMonthFilter.SelectedValue is int m ? m : 0;

            // All conditions must pass for a row to stay; search, month, zone and company combine
            // with AND.
            _filteredRows = _allRows.Where(r =>
            {
                if (!string.IsNullOrEmpty(search) && !r.emp_name.ToLower().Contains(search) && !r.emp_code.ToLower().Contains(search) && !r.department.ToLower().Contains(search)) return false;
                if (monthF > 0 && r.birth_month != monthF) return false;
                // Only these four zone values restrict rows; an empty or any other _zoneFilter
                // lets every zone through.
                if (_zoneFilter == "Today" && r.zone != "Today") return false;
                if (_zoneFilter == "Week" && r.zone != "Week") return false;
                if (_zoneFilter == "Month" && r.zone != "Month") return false;
                if (_zoneFilter == "Next" && r.zone != "Next") return false;
                if (_filterSubsidiary != "All" && r.subsidiary_id != _filterSubsidiary) return false;
                return true;
            }).ToList();

            // Page count rounds up and is at least 1: 51 rows at 25 per page gives 3, and 0 rows
            // gives 1.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // Keeps the page valid after a filter shrinks the result, e.g. from page 3 back to
            // page 1 when only 20 rows remain.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // A fresh list is bound on every pass; page 3 skips 50 rows and shows the rest up to
            // 25, so with 51 rows only the last row appears.
            dgBirthdays.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            // Every filter pass also refreshes the wish and selection controls, which the
            // select-all handler relies on.
            UpdateWishButton();
        }

        // ══════════════════════════════════════
        //  BIRTHDAY WISHES
        // ══════════════════════════════════════

        /// <summary>صفوف يوم اليوم فقط، بعد تطبيق فلتر الشركة.</summary>
        private List<BirthdayRow> TodayRows()
        {
            // Reads _allRows, so search, month and zone filters are ignored and only the company
            // filter applies; rows without a code are left out because nothing can be sent to
            // them.
            return _allRows.Where(r => r.zone == "Today" && !string.IsNullOrWhiteSpace(r.emp_code)
                && (_filterSubsidiary == "All" || r.subsidiary_id == _filterSubsidiary)).ToList();
        }

        /// <summary>تحديث زر التهنئة في الشريط بعدد مواليد اليوم، وتعطيله إن لم يوجد مولود.</summary>
        private void UpdateWishButton()
        {
            var today = TodayRows();
            // Pending counts only today's rows not yet wished; the button label shows this number.
            int pending = today.Count(r => !r.wish_sent);
            txtSendWishes.Text = (_language == 0 ? "🎉 تهنئة مواليد اليوم" : "🎉 Wish Today's Birthdays") + $" ({pending})";
            // Enabled only with send permission and at least one pending row; the tooltip below
            // explains which of these failed, in that order.
            btnSendWishes.IsEnabled = _canSendWishes && pending > 0;
            btnSendWishes.ToolTip = !_canSendWishes ? (_language == 0 ? "ليست لديك صلاحية إرسال الإشعارات" : "You do not have permission to send notifications")
                : today.Count == 0 ? (_language == 0 ? "لا توجد أعياد ميلاد اليوم" : "No birthdays today")
                : pending == 0 ? (_language == 0 ? "تمت تهنئة جميع مواليد اليوم" : "All of today's birthdays have been wished")
                : (_language == 0 ? "إرسال تهنئة لمواليد اليوم عبر إشعارات تطبيق الجوال" : "Send wishes to today's birthdays through mobile app notifications");
            // The selection counters are refreshed here, so every path that updates the wish
            // button also updates them.
            UpdateSelectionUi();
        }

        private void BtnSendWishes_Click(object s, RoutedEventArgs e)
        {
            var today = TodayRows();
            // Only the unsent rows are sent; the count already wished is passed along separately
            // and resend stays false.
            OpenWishWindow(today.Where(r => !r.wish_sent).ToList(), today.Count(r => r.wish_sent), false);
        }

        /// <summary>
        /// Checked rows are taken from all rows, not the filtered page, so a row hidden by a later
        /// filter still counts; can_select drops rows that cannot or need not be sent.
        /// </summary>
        private List<BirthdayRow> SelectedRows() => _allRows.Where(r => r.is_selected && r.can_select).ToList();

        private void UpdateSelectionUi()
        {
            int selected = SelectedRows().Count;
            bool canSend = _canSendWishes && selected > 0;
            txtSendSelected.Text = (_language == 0 ? "🎉 تهنئة المحددين" : "🎉 Wish Selected") + $" ({selected})";
            btnSendSelected.IsEnabled = canSend;
            btnSendSelected.Opacity = canSend ? 1 : .55;
            btnSendSelected.ToolTip = !_canSendWishes ? (_language == 0 ? "ليست لديك صلاحية إرسال الإشعارات" : "You do not have permission to send notifications")
                : selected == 0 ? (_language == 0 ? "حدد الموظفين من الجدول أولًا" : "Select employees in the table first")
                : (_language == 0 ? "إرسال تهنئة واحدة لكل الموظفين المحددين" : "Send the wishes to all selected employees");

            // The header checkbox looks at all filtered rows on every page and is checked only
            // when each selectable one is selected.
            var visibleSelectable = _filteredRows.Where(r => r.can_select).ToList();
            chkSelectAll.IsEnabled = visibleSelectable.Count > 0;
            chkSelectAll.IsChecked = visibleSelectable.Count > 0 && visibleSelectable.All(r => r.is_selected);
        }

        /// <summary>
        /// Selects or clears every selectable filtered row on all pages, not just the visible page.
        /// </summary>
        private void ChkSelectAll_Click(object s, RoutedEventArgs e)
        {
            bool selected = chkSelectAll.IsChecked == true;
            foreach (var row in _filteredRows.Where(r => r.can_select))
                row.is_selected = selected;
            // Re-filtering rebinds the grid so row checkboxes show the new state and the counters
            // update.
            ApplyFilters();
        }

        private void RowSelect_Click(object s, RoutedEventArgs e)
        {
            // Updates only the clicked row and the counters; the grid is not rebound, so the page
            // and scroll position stay.
            if (s is CheckBox cb && cb.DataContext is BirthdayRow row)
                row.is_selected = cb.IsChecked == true;
            UpdateSelectionUi();
        }

        /// <summary>
        /// Selected rows already exclude wished ones, so no already-sent count and no resend flag
        /// are passed.
        /// </summary>
        private void BtnSendSelected_Click(object s, RoutedEventArgs e) => OpenWishWindow(SelectedRows(), 0, false);

        /// <summary>تلوين زر الإعداد وتوضيح حالته في شريط التحكم.</summary>
        private void UpdateAutoButton()
        {
            bool isAdmin = Work_Hub.Services.PermissionGate.IsAdmin;
            // With auto-send off the template is not checked; when on, it counts as fine only if
            // UsableTemplate returns something.
            bool templateOk = !_auto.Enabled || Work_Hub.Windows.BirthdayWishes.UsableTemplate(_auto.Template) != null;
            // The hour is zero-padded, so 9 shows as 09:00.
            string time = $"{_auto.Hour:00}:00";
            txtAutoWish.Text = !_auto.Enabled
                ? (_language == 0 ? "⏰ الإرسال التلقائي: متوقف" : "⏰ Auto Send: Off")
                : templateOk
                    ? (_language == 0 ? "⏰ الإرسال التلقائي: " + time : "⏰ Auto Send: " + time)
                    : (_language == 0 ? "⚠️ الإرسال التلقائي: راجع القالب" : "⚠️ Auto Send: Check Template");
            // Grey means off, green means on with a usable template, amber means on but the
            // template needs attention.
            btnAutoWish.Background = TB(!_auto.Enabled ? "#64748B" : (templateOk ? "#059669" : "#D97706"));
            // Only administrators can open the settings; others see the button dimmed with an
            // explanatory tooltip.
            btnAutoWish.IsEnabled = isAdmin;
            btnAutoWish.Opacity = isAdmin ? 1 : .55;
            btnAutoWish.ToolTip = !isAdmin ? (_language == 0 ? "هذا الإعداد لمدير النظام فقط" : "This setting is for administrators only")
                : !templateOk ? (_language == 0 ? "القالب المختار غير موجود أو غير صالح، ولن تُرسل التهاني حتى تختار قالبًا صالحًا" : "The selected template is missing or invalid. No wishes will be sent until you choose a valid template")
                : (_language == 0 ? "ضبط إرسال التهنئة تلقائيًا لمواليد كل يوم" : "Set up automatic wishes for each day's birthdays");
        }

        private void BtnAutoWish_Click(object s, RoutedEventArgs e)
        {
            var dlg = new BirthdayAutoWishWindow(_language);
            // Setting the owner is best effort; a failure leaves the dialog without an owner.
            try { dlg.Owner = Window.GetWindow(this); } catch { }
            dlg.ShowDialog();
            // Cancelling the dialog changes nothing on the page.
            if (!dlg.Saved) return;
            // إن كانت التهنئة التلقائية مفعّلة، فربما تستحق أعياد اليوم إرسال فوري.
            int sentNow = Work_Hub.Windows.BirthdayWishes.RunAutoIfDue();
            // Reloading refreshes the sent icons and re-reads the auto settings for the button.
            LoadData();
            UpdateStatus(sentNow > 0
                ? (_language == 0 ? $"تم حفظ الإعداد وإرسال التهنئة إلى {sentNow} موظف" : $"Settings saved and wishes sent to {sentNow} employee(s)")
                : (_language == 0 ? "تم حفظ إعداد الإرسال التلقائي" : "Automatic send settings saved"), true);
        }

        private void BtnRowWish_Click(object s, RoutedEventArgs e)
        {
            // The clicked button's DataContext is its grid row; anything else is ignored.
            if ((s as FrameworkElement)?.DataContext is not BirthdayRow row) return;
            bool resend = false;
            // A row already wished this year needs confirmation, and the resend flag then tells
            // the wish window this is deliberate.
            if (row.wish_sent)
            {
                var ok = MessageBox.Show(_language == 0 ? "سبق إرسال تهنئة إلى " + row.emp_name + " لهذا العام. هل تريد إرسالها مرة أخرى؟"
                    : row.emp_name + " has already been wished this year. Send again?",
                    _language == 0 ? "تأكيد" : "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (ok != MessageBoxResult.Yes) return;
                resend = true;
            }
            OpenWishWindow(new List<BirthdayRow> { row }, 0, resend);
        }

        private void OpenWishWindow(List<BirthdayRow> rows, int alreadySent, bool resend)
        {
            // With no rows no window opens and nothing reloads.
            if (rows.Count == 0) return;
            // Codes are trimmed before sending; Year is the year of the upcoming birthday, which
            // is next year for a birthday that already passed.
            var targets = rows.Select(r => new Work_Hub.Windows.BirthdayWishTarget
            {
                EmpCode = r.emp_code.Trim(),
                DisplayName = r.emp_name,
                NameAr = r.name_ar,
                NameEn = r.name_en,
                Age = r.age,
                Year = r.wish_year,
                DaysUntil = r.days_until
            }).ToList();
            var win = new Work_Hub.Windows.BirthdayWishWindow(targets, alreadySent, resend, _language);
            try { win.Owner = Window.GetWindow(this); } catch { }
            // The page waits here until the modal wish window closes.
            win.ShowDialog();
            // تحديث الأيقونات إذا نجح الإرسال
            UpdateAutoButton();
            // Data is reloaded only when the window reports sends, so wished rows pick up their
            // new icon and drop out of selection.
            if (win.SentCount > 0) { LoadData(); UpdateStatus(_language == 0 ? $"تم إرسال التهنئة إلى {win.SentCount} موظف" : $"Wishes sent to {win.SentCount} employee(s)", true); }
        }
        // ══════════════════════════════════════
        //  SEARCH / FILTER
        // ══════════════════════════════════════
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { _zoneFilter = ""; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Picking a month or typing a search clears any zone restriction; the IsLoaded guard skips
        /// the selection set while the constructor fills the combo.
        /// </summary>
        private void MonthFilter_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) { _zoneFilter = ""; _currentPage = 1; ApplyFilters(); } }

        /// <summary>
        /// Zone cards carry their zone name in Tag; a card with no Tag acts as All.
        /// </summary>
        private void Zone_Click(object sender, MouseButtonEventArgs e)
        {
            string zone = (sender as System.Windows.Controls.Border)?.Tag?.ToString() ?? "All";
            // Resetting the month may fire MonthFilter_Changed, which clears _zoneFilter, so the
            // zone must be assigned after this line or it would be wiped.
            cmbMonthFilter.SelectedIndex = 0;
            _zoneFilter = zone == "All" ? "" : zone;
            _currentPage = 1;
            ApplyFilters();
        }

        /// <summary>
        /// Each reset may trigger its control's own change handler and filter pass; the explicit
        /// field resets and final ApplyFilters leave the same end state either way.
        /// </summary>
        private void BtnClearFilters_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbMonthFilter.SelectedIndex = 0; cmbFilterSubsidiary.SelectedIndex = 0; _zoneFilter = ""; _filterSubsidiary = "All"; _currentPage = 1; ApplyFilters(); }

        // ══════════════════════════════════════
        //  PAGINATION
        // ══════════════════════════════════════
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Previous and Next stop at the first and last page; Last uses the page count from the
        /// latest filter pass.
        /// </summary>
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void DgBirthdays_DoubleClick(object s, MouseButtonEventArgs e)
        {
            // Only a real BirthdayRow selection opens a profile; double-clicking empty space does
            // nothing.
            if (dgBirthdays.SelectedItem is not BirthdayRow r) return;

            try
            {
                var profileView = new Work_Hub.Employee.Employee2.EmployeeProfilePage(r.emp_code);
                var profileWin = new Window
                {
                    Title = _language == 0 ? "ملف الموظف" : "Employee Profile",
                    Content = profileView,
                    Width = 1100,
                    Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };

                // The owner is set only when a hosting window exists, and failures are ignored so
                // the profile still opens.
                try { var owner = Window.GetWindow(this); if (owner != null) profileWin.Owner = owner; } catch { }

                // The profile page receives its hosting window through Tag.
                profileView.Tag = profileWin;
                profileWin.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any error while building or showing the profile window is reported instead of
                // propagating.
                msgs.Show(_language == 0 ? "خطأ: " + ex.Message : "Error: " + ex.Message);
            }
        }

        // ══════════════════════════════════════
        //  PRINT
        // ══════════════════════════════════════
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing uses all filtered rows across pages and stops with a status message
                // when there are none.
                if (_filteredRows == null || _filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The report is passed to the preview through shared static App fields, so every
                // field is reset here before use.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                // Subtitles reuse the zone labels and counts on screen, which cover all rows
                // rather than only the filtered ones.
                App.rep_sub_hed1 = $"{lblZToday.Text}: {txtZToday.Text} | {lblZWeek.Text}: {txtZWeek.Text} | {lblZMonth.Text}: {txtZMonth.Text}";
                App.rep_sub_hed2 = lblZAll.Text + ": " + txtZAll.Text;
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Column titles come from the grid headers, so they follow the language set in
                // ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDept.Header?.ToString() ?? "";
                App.rep_cols[4] = colBirthDate.Header?.ToString() ?? "";
                App.rep_cols[5] = colAge.Header?.ToString() ?? "";
                App.rep_cols[6] = colDaysUntil.Header?.ToString() ?? "";

                // Only the first six columns get widths; columns 7 to 26 are zeroed in the next
                // loop.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 3;
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Every data array is sized one larger than the row count and allocated fresh, so
                // data from an earlier report cannot leak into this one.
                int cnt = _filteredRows.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt];
                App.data4 = new string[cnt]; App.data5 = new string[cnt]; App.data6 = new string[cnt];
                App.data7 = new string[cnt]; App.data8 = new string[cnt]; App.data9 = new string[cnt];
                App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
                App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt];
                App.data16 = new string[cnt]; App.data17 = new string[cnt]; App.data18 = new string[cnt];
                App.data19 = new string[cnt]; App.data20 = new string[cnt]; App.data21 = new string[cnt];
                App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
                App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt];
                App.datasignature4 = new string[cnt]; App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt];
                App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt]; App.datasignature9 = new string[cnt];
                App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
                App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt];
                App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt];
                App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt]; App.datalast9 = new string[cnt];
                App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
                App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];

                // Only data1 to data6 are filled, in the filtered order; the other arrays stay
                // empty.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    App.data1[i] = r.emp_code; App.data2[i] = r.emp_name; App.data3[i] = r.department;
                    App.data4[i] = r.birth_display; App.data5[i] = r.age_display; App.data6[i] = r.days_display;
                }

                App.ReportName = txtPageTitle.Text;
                // The preview reads the App fields prepared above and opens modally.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var help = new BirthdaysHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        // ══════════════════════════════════════
        //  NAVIGATION
        // ══════════════════════════════════════
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop host the page is closed through it; otherwise the page detaches
        /// itself from its parent content control.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop dk) { dk.CloseCurrentPage(); return; }
            if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        // ══════════════════════════════════════
        //  STATUS & THEME
        // ══════════════════════════════════════
        private void UpdateStatus(string msg, bool ok) { try { Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444"); }
        /// <summary>
        /// Parses a hex color such as "#22C55E" into a new brush on each call; an unparsable string
        /// throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Brushes are swapped in the page's Resources, so elements that reference these keys
        /// restyle; the stored flag is reused by print preview and help.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155"); }
            else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["BorderBrush"] = TB("#E2E8F0"); }
        }

        private void ApplyLanguage()
        {
            // Arabic also switches the page to right-to-left; the headers set here are what the
            // print routine copies.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أعياد الميلاد"; txtPageSubtitle.Text = "متابعة أعياد ميلاد الموظفين";
                lblZToday.Text = "اليوم"; lblZWeek.Text = "هذا الأسبوع"; lblZMonth.Text = "هذا الشهر"; lblZNext.Text = "الشهر القادم"; lblZAll.Text = "الإجمالي";
                txtSearch.ToolTip = "بحث بالاسم أو الكود";
                colCode.Header = "الكود"; colName.Header = "الموظف"; colSubsidiary.Header = "الشركة"; colDept.Header = "القسم"; colBirthDate.Header = "تاريخ الميلاد"; colAge.Header = "العمر"; colDaysUntil.Header = "بعد"; colWish.Header = "تهنئة";
                txtEmpty.Text = "لا توجد نتائج"; txtStatus.Text = "جاهز";
                // The tooltip says select-all covers every filtered row on all pages, matching
                // ChkSelectAll_Click.
                chkSelectAll.ToolTip = "تحديد كل الموظفين المعروضين حسب البحث والفلتر، في جميع الصفحات";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Birthdays"; txtPageSubtitle.Text = "Track employee birthdays";
                lblZToday.Text = "Today"; lblZWeek.Text = "This Week"; lblZMonth.Text = "This Month"; lblZNext.Text = "Next Month"; lblZAll.Text = "Total";
                txtSearch.ToolTip = "Search by name or code";
                colCode.Header = "Code"; colName.Header = "Employee"; colSubsidiary.Header = "Company"; colDept.Header = "Department"; colBirthDate.Header = "Birthday"; colAge.Header = "Age"; colDaysUntil.Header = "In"; colWish.Header = "Wish";
                txtEmpty.Text = "No results"; txtStatus.Text = "Ready";
                chkSelectAll.ToolTip = "Select all employees shown by the search and filters, on all pages";
            }
        }
    }
}
