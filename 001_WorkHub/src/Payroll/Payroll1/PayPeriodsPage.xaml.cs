/*
 * Manages pay period records in the pay_periods table through a WPF page. A grid lists the
 * periods, a side form adds or edits one, and buttons generate a year of monthly periods, delete a
 * period or print the list. LoadData reads every row into _allRows, and ApplySearch narrows them
 * into _filteredRows, which both the grid and the printout use. Every write ends with ClearForm
 * followed by LoadData. The form's mode depends on _editId: empty means add, while a grid
 * selection stores the row code there for edit mode, which also stops the auto-fill from
 * overwriting loaded values. For a new monthly period, changing the year or month runs
 * AutoFillFromMonth, which derives the dates and names from the central cutoff range and the most
 * recent pay day.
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

namespace Work_Hub.Payroll.Payroll1
{
    /// <summary>
    /// One grid row per pay_periods record. The raw columns are kept next to display copies
    /// (period_name, type_display, status_display and the two brushes), which LoadData resolves
    /// once for the current language and status.
    /// </summary>
    public class PayPeriodRow
    {
        public int Id { get; set; }
        public string code { get; set; } = "";
        public string aname { get; set; } = "";
        public string ename { get; set; } = "";
        /// <summary>
        /// Holds aname when the language is 0 (Arabic) and ename otherwise; searching and printing
        /// both read this field.
        /// </summary>
        public string period_name { get; set; } = "";
        public string period_type { get; set; } = "";
        public string type_display { get; set; } = "";
        /// <summary>
        /// pay_year and pay_month become 0 when the column is DB null, so such rows sort and search
        /// as year 0.
        /// </summary>
        public int pay_year { get; set; }
        public int pay_month { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? pay_date { get; set; }
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        public System.Windows.Media.Brush? status_bg { get; set; }
        public System.Windows.Media.Brush? status_fg { get; set; }
    }

    public partial class PayPeriodsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language 0 selects Arabic text with a right-to-left layout; any other value selects
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Code of the record being edited, or empty in add mode. It gates every auto-fill and
        /// chooses between UPDATE and INSERT in BtnSave_Click.
        /// </summary>
        private string _editId = "";

        /// <summary>
        /// Full list from the last LoadData. The statistics and the pay-day suggestion read it,
        /// while _filteredRows holds the search result that is bound to the grid and printed.
        /// </summary>
        private List<PayPeriodRow> _allRows = new();
        private List<PayPeriodRow> _filteredRows = new();
        /// <summary>
        /// Stays null when no connection string is configured or when construction throws; saves,
        /// generations and deletes then skip sync tracking.
        /// </summary>
        private Work_Hub.Services.SyncService? _syncService;
        /// <summary>
        /// The last names written by AutoFillFromMonth. A name box is rewritten only while it is
        /// empty or still holds this value, so text the user typed survives a change of year or
        /// month.
        /// </summary>
        private string _autoAName = "", _autoEName = "";

        public PayPeriodsPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access to payroll is refused, the constructor stops here: no data is loaded and
            // the year and month boxes get no auto-fill handlers.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "payroll", true)) return;

            // تطبيق الصلاحيات على أزرار الشاشة بما فيها حذف الفترة
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(
                (System.Windows.DependencyObject)this, "payroll");

            // القيم الافتراضية = الشهر الحالي، ثم يقترح SuggestNextPeriod() الشهر
            // التالي بعد تحميل الفترات، ويربط TextChanged إعادة الحساب عند تعديل
            // السنة/الشهر يدوياً.
            txtYear.Text = DateTime.Now.Year.ToString();
            txtMonth.Text = DateTime.Now.Month.ToString();
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Work_Hub.Services.SyncService(App.dbConns); } catch { }
            // ApplyLanguage runs before LoadData because LoadData bakes language-dependent display
            // text into each row.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();

            // These handlers are attached after LoadData so the pay-day lookup in
            // AutoFillFromMonth sees the loaded rows. They are attached before SuggestNextPeriod
            // so its text changes also trigger the auto-fill.
            txtYear.TextChanged += (s, e) => AutoFillFromMonth();
            txtMonth.TextChanged += (s, e) => AutoFillFromMonth();
            SuggestNextPeriod();
        }

        /// <summary>اقتراح فترة الشهر التالي لآخر فترة موجودة (أو الشهر الحالي إن لم توجد فترات).</summary>
        private void SuggestNextPeriod()
        {
            // عند التعديل لا نتدخل في الشهر/السنة المحمّلة
            if (!string.IsNullOrEmpty(_editId)) return;

            // آخر فترة شهرية = أكبر (سنة*100 + شهر)؛ آخر فترة فعلية لا تكفي لأن
            // الفترات قد تُضاف بترتيب غير زمني
            DateTime suggested = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            try
            {
                // The largest year*100+month key among monthly rows gives the last period, with
                // rows of null type counted as monthly. Example: a key of 202412 becomes December
                // 2024 plus one month, that is January 2025. With no monthly rows the MAX returns
                // 0 and the current month stays.
                int last = DatabaseHelper.ExecuteScalar<int>(
                    "SELECT ISNULL(MAX(pay_year * 100 + pay_month), 0) FROM pay_periods " +
                    "WHERE ISNULL(period_type, N'Monthly') = N'Monthly' " +
                    "AND pay_year BETWEEN 2000 AND 2100 AND pay_month BETWEEN 1 AND 12");
                // The BETWEEN filters keep last/100 and last%100 within valid DateTime ranges, so
                // the constructor below cannot throw. Any query failure also leaves the current
                // month in place.
                if (last > 0)
                    suggested = new DateTime(last / 100, last % 100, 1).AddMonths(1);
            }
            catch { }

            // Each assignment fires TextChanged and therefore an intermediate auto-fill. The
            // explicit call afterwards makes sure one run uses both final values, even when the
            // text did not change and no event fired.
            txtYear.Text = suggested.Year.ToString();
            txtMonth.Text = suggested.Month.ToString();
            AutoFillFromMonth();
        }

        private void AutoFillFromMonth()
        {
            if (!string.IsNullOrEmpty(_editId)) return; // don't overwrite when editing
            // Unparsable or out-of-range input returns quietly, so partial typing such as a
            // two-digit year leaves the dates untouched.
            if (!int.TryParse(txtYear.Text, out int year) || year < 2000 || year > 2100) return;
            if (!int.TryParse(txtMonth.Text, out int month) || month < 1 || month > 12) return;

            // نطبّق القواعد المركزية فقط للفترة الشهرية؛ الأسبوعي/نصف الشهري
            // يُدخل تواريخه يدوياً
            string pt = (cmbPeriodType.SelectedItem as ComboBoxItem)?.Tag?.ToString();
            if (pt != null && pt != "Monthly") return;

            int daysInMonth = DateTime.DaysInMonth(year, month);

            // الفترة الشهرية = نطاق القطع المركزي (نفس موحد الدوام الشهري)
            var (pStart, pEnd) = Work_Hub.Services.PayrollCutoff.Range(year, month, 0);
            DateTime start = pStart;
            DateTime end = pEnd;
            dpStartDate.SelectedDate = start;
            dpEndDate.SelectedDate = end;

            // تاريخ الصرف لحقل التوثيق: نفس يوم صرف آخر فترة موجودة مع تقييده
            // بأيام الشهر، وإلا آخر يوم في الشهر.
            int payDay = daysInMonth;
            try
            {
                // Among rows that have a pay date, this takes the one with the latest
                // year*100+month and reuses its day. Example: a last pay date on the 31st applied
                // to February 2025 gives min(31, 28) = 28. With no such row the last day of the
                // month stays.
                var last = _allRows
                    .Where(r => r.pay_date.HasValue)
                    .OrderByDescending(r => r.pay_year * 100 + r.pay_month)
                    .FirstOrDefault();
                if (last != null)
                {
                    var ld = last.pay_date!.Value;
                    payDay = Math.Min(ld.Day, daysInMonth);
                }
            }
            catch { }
            // The month was checked to be 1–12 and payDay is at most daysInMonth, so this date is
            // always valid.
            dpPayDate.SelectedDate = new DateTime(year, month, payDay);

            // Names take the form "month year". The English month comes from the invariant culture
            // so it does not depend on the machine locale; for example, month 3 of 2025 gives
            // "March 2025".
            string arName = $"{GetArabicMonth(month)} {year}";
            string enName = $"{System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month)} {year}";
            if (string.IsNullOrWhiteSpace(txtAName.Text) || txtAName.Text == _autoAName)
            { txtAName.Text = arName; _autoAName = arName; }
            if (string.IsNullOrWhiteSpace(txtEName.Text) || txtEName.Text == _autoEName)
            { txtEName.Text = enName; _autoEName = enName; }
        }

        private void LoadData()
        {
            try
            {
                // Newest periods come first, and the grid shows this order until the user sorts
                // it.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT Id, code, aname, ename, period_type, pay_year, pay_month, 
                        start_date, end_date, pay_date, period_status
                    FROM pay_periods  
                    ORDER BY pay_year DESC, pay_month DESC");

                // A fresh list replaces the old one so deleted records disappear. If a row fails
                // to convert, the catch shows the message, the stats and grid are not refreshed,
                // and _allRows keeps only the rows read so far.
                _allRows = new List<PayPeriodRow>();
                foreach (DataRow r in dt.Rows)
                {
                    string? pt = r["period_type"]?.ToString() ?? "Monthly";
                    string? status = r["period_status"]?.ToString() ?? "Open";

                    _allRows.Add(new PayPeriodRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        code = r["code"]?.ToString() ?? "",
                        aname = r["aname"]?.ToString() ?? "",
                        ename = r["ename"]?.ToString() ?? "",
                        period_name = _language == 0 ? r["aname"]?.ToString() ?? "" : r["ename"]?.ToString() ?? "",
                        period_type = pt,
                        type_display = GetTypeDisplay(pt!),
                        pay_year = r["pay_year"] != DBNull.Value ? Convert.ToInt32(r["pay_year"]) : 0,
                        pay_month = r["pay_month"] != DBNull.Value ? Convert.ToInt32(r["pay_month"]) : 0,
                        start_date = r["start_date"] != DBNull.Value ? Convert.ToDateTime(r["start_date"]) : (DateTime?)null,
                        end_date = r["end_date"] != DBNull.Value ? Convert.ToDateTime(r["end_date"]) : (DateTime?)null,
                        pay_date = r["pay_date"] != DBNull.Value ? Convert.ToDateTime(r["pay_date"]) : (DateTime?)null,
                        status = status!,
                        status_display = GetStatusDisplay(status!),
                        status_bg = new SolidColorBrush(GetStatusBg(status!)),
                        status_fg = new SolidColorBrush(GetStatusFg(status!)),
                    });
                }
                // The stats count all rows, while ApplySearch reapplies the current search text,
                // so the grid keeps its filter after a reload.
                UpdateStats(); ApplySearch();
                UpdateStatus(_language == 0 ? $"{_allRows.Count} فترة" : $"{_allRows.Count} periods", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only language 0 translates. English mode and unknown codes show the stored value
        /// unchanged, so "BiWeekly" appears as is in English.
        /// </summary>
        private string GetTypeDisplay(string t) => _language == 0 ? t switch
        {
            "Monthly" => "شهري",
            "Weekly" => "أسبوعي",
            "BiWeekly" => "نصف شهري",
            _ => t
        } : t;

        private string GetStatusDisplay(string s) => _language == 0 ? s switch
        {
            "Open" => "مفتوح",
            "Processed" => "تمت المعالجة",
            "Closed" => "مغلق",
            _ => s
        } : s;

        /// <summary>
        /// Background and foreground colours are paired by status, with one neutral pair for any
        /// status other than the three known ones.
        /// </summary>
        private System.Windows.Media.Color GetStatusBg(string s) => s switch
        {
            "Open" => (System.Windows.Media.Color)ColorConverter.ConvertFromString("#DCFCE7"),
            "Processed" => (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FEF3C7"),
            "Closed" => (System.Windows.Media.Color)ColorConverter.ConvertFromString("#DBEAFE"),
            _ => (System.Windows.Media.Color)ColorConverter.ConvertFromString("#F1F5F9"),
        };

        private System.Windows.Media.Color GetStatusFg(string s) => s switch
        {
            "Open" => (System.Windows.Media.Color)ColorConverter.ConvertFromString("#166534"),
            "Processed" => (System.Windows.Media.Color)ColorConverter.ConvertFromString("#92400E"),
            "Closed" => (System.Windows.Media.Color)ColorConverter.ConvertFromString("#1E40AF"),
            _ => (System.Windows.Media.Color)ColorConverter.ConvertFromString("#64748B"),
        };

        /// <summary>
        /// The largest code cast to an integer, plus one, or 1 for an empty table. Any error,
        /// including a code that cannot be cast, also falls back to 1. Example: codes 7 and 202501
        /// give 202502. Monthly inserts later replace this value with the year-month code.
        /// </summary>
        private int GetNextCode()
        {
            try { return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM pay_periods"); }
            catch { return 1; }
        }

        /// <summary>
        /// An unknown month number yields an empty string, so the period name would start with a
        /// space.
        /// </summary>
        private string GetArabicMonth(int m) => m switch
        {
            1 => "يناير",
            2 => "فبراير",
            3 => "مارس",
            4 => "أبريل",
            5 => "مايو",
            6 => "يونيو",
            7 => "يوليو",
            8 => "أغسطس",
            9 => "سبتمبر",
            10 => "أكتوبر",
            11 => "نوفمبر",
            12 => "ديسمبر",
            _ => "",
        };

        /// <summary>
        /// All counts come from _allRows rather than the filtered list, so they ignore the search
        /// box.
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatOpen.Text = _allRows.Count(r => r.status == "Open").ToString();
            txtStatProcessed.Text = _allRows.Count(r => r.status == "Processed").ToString();
            txtStatClosed.Text = _allRows.Count(r => r.status == "Closed").ToString();
        }

        /// <summary>
        /// Matching is case-insensitive on period_name, and plain substring matching on the year
        /// text and on the code. Example: "202" matches every period of the years 2020 to 2029 as
        /// well as any code containing "202".
        /// </summary>
        private void ApplySearch()
        {
            var s = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredRows = string.IsNullOrEmpty(s) ? _allRows.ToList() : _allRows.Where(r =>
                (r.period_name ?? "").ToLower().Contains(s) || r.pay_year.ToString().Contains(s) || (r.code ?? "").Contains(s)).ToList();
            // A new list is assigned each time, so the grid rebinds instead of tracking changes.
            dgMain.ItemsSource = _filteredRows;
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { ApplySearch(); }

        private void DgMain_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Deselection, including the one ClearForm causes, fails this type test and leaves the
            // form as it is.
            if (dgMain.SelectedItem is PayPeriodRow row)
            {
                // _editId is set first so the year and month assignments below, which fire
                // TextChanged, hit the edit-mode guard in AutoFillFromMonth. Otherwise the loaded
                // dates and names would be replaced.
                _editId = row.code;
                txtCode.Text = row.code;
                txtAName.Text = row.aname;
                txtEName.Text = row.ename;
                txtYear.Text = row.pay_year.ToString();
                txtMonth.Text = row.pay_month.ToString();
                dpStartDate.SelectedDate = row.start_date;
                dpEndDate.SelectedDate = row.end_date;
                dpPayDate.SelectedDate = row.pay_date;
                // The combo boxes are matched on Tag. A stored type or status with no matching
                // item leaves the previous selection in place.
                foreach (ComboBoxItem item in cmbPeriodType.Items)
                    if (item.Tag?.ToString() == row.period_type) { cmbPeriodType.SelectedItem = item; break; }
                foreach (ComboBoxItem item in cmbStatus.Items)
                    if (item.Tag?.ToString() == row.status) { cmbStatus.SelectedItem = item; break; }

                // تحديث عنوان الفورم
                txtFormTitle.Text = _language == 0 ? "📅 تعديل فترة الدفع" : "📅 Edit Pay Period";
                txtSaveBtn.Text = _language == 0 ? "تحديث" : "Update";
            }
        }

        private void ClearForm()
        {
            // Switching back to add mode first lets the year and month changes below run the
            // auto-fill again.
            _editId = "";
            txtCode.Text = ""; txtAName.Text = ""; txtEName.Text = "";
            txtYear.Text = DateTime.Now.Year.ToString();
            txtMonth.Text = DateTime.Now.Month.ToString();
            dpStartDate.SelectedDate = null; dpEndDate.SelectedDate = null; dpPayDate.SelectedDate = null;
            cmbPeriodType.SelectedIndex = 0; cmbStatus.SelectedIndex = 0;
            dgMain.SelectedItem = null;

            // إعادة العنوان الافتراضي
            txtFormTitle.Text = _language == 0 ? "📅 إضافة فترة دفع جديدة" : "📅 Add New Pay Period";
            txtSaveBtn.Text = _language == 0 ? "حفظ" : "Save";
            // The remembered auto names are forgotten before SuggestNextPeriod runs the auto-fill
            // for the suggested month.
            _autoAName = ""; _autoEName = "";
            SuggestNextPeriod();
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // A true result from UserProjectScope.BlockCompanyWide ends the save before any check
            // or write.
            if (Work_Hub.Services.UserProjectScope.BlockCompanyWide(App.Language)) return;

            // تحقق الصلاحيات
            bool canProceed = string.IsNullOrEmpty(_editId)
                ? Work_Hub.Services.PermissionGate.CanAdd("payroll")
                : Work_Hub.Services.PermissionGate.CanEdit("payroll");
            // Adding requires the add right and updating requires the edit right; which one
            // applies depends on whether _editId is empty.
            if (!canProceed)
            {
                Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            try
            {
                // Single quotes are doubled because the names go inside N'...' literals in the SQL
                // below. The sync payloads therefore carry the doubled form as well.
                string aname = txtAName.Text?.Trim().Replace("'", "''") ?? "";
                string ename = txtEName.Text?.Trim().Replace("'", "''") ?? "";
                // Either name alone is enough; only two empty names stop the save.
                if (string.IsNullOrEmpty(aname) && string.IsNullOrEmpty(ename)) { UpdateStatus(_language == 0 ? "أدخل الاسم" : "Enter name", false); return; }

                // Edit mode keeps the code shown in txtCode. Add mode takes the next numeric code,
                // which the insert branch replaces for monthly periods.
                string code = _editId == "" ? GetNextCode().ToString() : txtCode.Text;
                string pType = (cmbPeriodType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Monthly";
                if (!int.TryParse(txtYear.Text, out var year) || year < 2000 || year > 2100)
                { UpdateStatus(_language == 0 ? "أدخل سنة صحيحة للفترة" : "Enter a valid period year", false); return; }
                if (!int.TryParse(txtMonth.Text, out var month) || month < 1 || month > 12)
                { UpdateStatus(_language == 0 ? "أدخل شهر الفترة (من 1 إلى 12)" : "Enter the period month (1 to 12)", false); return; }
                // Each date becomes a quoted yyyy-MM-dd literal or the bare word NULL, ready to
                // insert into the SQL text.
                string startDate = dpStartDate.SelectedDate.HasValue ? $"'{dpStartDate.SelectedDate:yyyy-MM-dd}'" : "NULL";
                string endDate = dpEndDate.SelectedDate.HasValue ? $"'{dpEndDate.SelectedDate:yyyy-MM-dd}'" : "NULL";
                string payDate = dpPayDate.SelectedDate.HasValue ? $"'{dpPayDate.SelectedDate:yyyy-MM-dd}'" : "NULL";
                string status = (cmbStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Open";

                // تحقق اتساق الشهر مع التواريخ: مصدران للشهر (حقل الشهر وتاريخ
                // البداية) يمكن أن يتباعدا، فتنزاح قوائم الدفع الشهرية بصمت
                // لأنها تُطابق pay_month — يُمنع حفظ فترة بشهر لا يوافق تاريخيها.
                if (dpStartDate.SelectedDate.HasValue && dpEndDate.SelectedDate.HasValue)
                {
                    var ds = dpStartDate.SelectedDate.Value;
                    var de = dpEndDate.SelectedDate.Value;
                    if (de.Date < ds.Date)
                    { UpdateStatus(_language == 0 ? "تاريخ نهاية الفترة يسبق تاريخ بدايتها" : "The period end date is before its start date", false); return; }
                    // The month is accepted when either the start date or the end date falls in
                    // it, which allows cutoff ranges that span two calendar months. Example: a
                    // start of 2025-01-26 and an end of 2025-02-25 pass for month 1 or 2 of 2025
                    // but fail for month 3. The check runs only when both dates are set.
                    bool endMatches = de.Year == year && de.Month == month;
                    if (!(ds.Year == year && ds.Month == month) && !endMatches)
                    {
                        string msg = _language == 0
                            ? $"شهر الفترة ({month}/{year}) لا يوافق تاريخيها.\nعدّل الشهر أو التاريخين حتى يتوافقا."
                            : $"The period month ({month}/{year}) does not match its dates.\nAdjust the month or the dates so they match.";
                        Tools.msgs.Show(msg);
                        UpdateStatus(msg.Split('\n')[0], false);
                        return;
                    }
                }

                // منع تكرار الفترة الشهرية لنفس الشهر (فترات الأسبوع/النصف الشهري حرة).
                if (pType == "Monthly")
                {
                    // In edit mode the record's own code is excluded, so resaving an unchanged
                    // monthly period does not count itself as a duplicate. Rows with a null
                    // period_type count as monthly here.
                    string excl = string.IsNullOrEmpty(_editId)
                        ? ""
                        : " AND code <> '" + _editId.Replace("'", "''") + "'";
                    int cnt = DatabaseHelper.ExecuteScalar<int>(
                        $"SELECT COUNT(*) FROM pay_periods WHERE pay_year={year} AND pay_month={month} " +
                        $"AND ISNULL(period_type,N'Monthly')=N'Monthly'{excl}");
                    if (cnt > 0)
                    {
                        string msg = _language == 0
                            ? $"توجد فترة شهرية أخرى لشهر {month}/{year}.\nلا يجوز تكرار الفترة الشهرية لنفس الشهر."
                            : $"Another monthly period already exists for {month}/{year}.\nA month cannot have two monthly periods.";
                        Tools.msgs.Show(msg);
                        UpdateStatus(msg.Split('\n')[0], false);
                        return;
                    }
                }

                if (_editId != "")
                {
                    // The WHERE clause uses the original code from _editId, so editing txtCode
                    // changes the stored code. modified_by and Iding both take the current user
                    // code.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE pay_periods SET code='{code.Replace("'", "''")}', aname=N'{aname}', ename=N'{ename}',
                            period_type=N'{pType}', pay_year={year}, pay_month={month},
                            start_date={startDate}, end_date={endDate}, pay_date={payDate},
                            period_status=N'{status}', modified_by={App.UserCode}, modified_date=GETDATE(),
                            Iding={App.UserCode}, pc_nm=N'{System.Environment.MachineName}' WHERE code='{_editId.Replace("'", "''")}'");
                    if (_syncService != null)
                    {
                        // CleanStr turns the SQL date literals back into bare values for the sync
                        // payload. The same object is passed as both the old and the new data.
                        var syncData = new { code, aname, ename, period_type=pType, pay_year=year, pay_month=month, start_date=CleanStr(startDate), end_date=CleanStr(endDate), pay_date=CleanStr(payDate), period_status=status };
                        _syncService.TrackUpdate("pay_periods", 0, syncData, syncData);
                    }
                }
                else
                {
                    // Monthly periods get a code made by joining the year and month text without
                    // padding. Example: 2025 and 3 give 20253, while 2025 and 11 give 202511.
                    if (pType == "Monthly") code = $"{year}{month}";
                    // The code is written unquoted, as a bare number, which both GetNextCode and
                    // the year-month join supply.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO pay_periods(code, aname, ename, period_type, pay_year, pay_month,
                            start_date, end_date, pay_date, period_status, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES({code}, N'{aname}', N'{ename}', N'{pType}', {year}, {month},
                            {startDate}, {endDate}, {payDate}, N'{status}',
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{System.Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        var syncData = new { code, aname, ename, period_type=pType, pay_year=year, pay_month=month, start_date=CleanStr(startDate), end_date=CleanStr(endDate), pay_date=CleanStr(payDate), period_status=status };
                        _syncService.TrackInsert("pay_periods", 0, syncData);
                    }
                }

                // ClearForm runs before LoadData. Its SuggestNextPeriod queries the database
                // directly, so a newly saved period already moves the suggestion forward.
                ClearForm(); LoadData();
                UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Example: "'2025-01-26'" becomes "2025-01-26", and "NULL" or an empty value becomes an
        /// empty string.
        /// </summary>
        private static string CleanStr(string val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return "";
            return val.Replace("N'", "").Replace("'", "").Trim();
        }

        /// <summary>
        /// Packs the given values under the pay_periods column names, without any dates.
        /// </summary>
        private object BuildSyncData(string code, string an, string en, string pt, int yr, int mo, string st)
            => new { code, aname = an, ename = en, period_type = pt, pay_year = yr, pay_month = mo, period_status = st };

        private void BtnGenerate_Click(object s, RoutedEventArgs e)
        {
            if (Work_Hub.Services.UserProjectScope.BlockCompanyWide(App.Language)) return;
            // An unparsable year parses to 0 and falls back to the current year.
            int.TryParse(txtYear.Text, out var year); if (year == 0) year = DateTime.Now.Year;
            if (MessageBox.Show(_language == 0 ? $"توليد 12 فترة شهرية لسنة {year}؟" : $"Generate 12 monthly periods for {year}?", "",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                // Offset passed to PayrollCutoff.Range for each month of the generated year.
                int gridOffset1 = 0;

                for (int m = 1; m <= 12; m++)
                {
                    // نفس نطاق القطع المركزي لا الشهر الميلادي الكامل
                    var (start, end) = Work_Hub.Services.PayrollCutoff.Range(year, m, gridOffset1);
                    // The pay date is the 25th unless the cutoff range ends earlier, in which case
                    // it is the end date. Example: a range ending on the 20th gives a pay date on
                    // the 20th.
                    DateTime payDate = new DateTime(year, m, 25);
                    if (payDate > end) payDate = end;
                    string an = $"{GetArabicMonth(m)} {year}", en = $"{System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(m)} {year}";

                    // A month is skipped when a period of any type already has that year and
                    // month. Generating twice therefore adds nothing, and existing rows are never
                    // changed.
                    var dt = DatabaseHelper.ExecuteQuery($"SELECT COUNT(*) as cnt FROM pay_periods WHERE pay_year={year} AND pay_month={m} ");
                    if (dt.Rows.Count > 0 && Convert.ToInt32(dt.Rows[0]["cnt"]) > 0) continue;

                    // Codes use the same unpadded year-month join as BtnSave_Click, so generated
                    // and hand-saved monthly periods get the same code for the same month.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO pay_periods(code, aname, ename, period_type, pay_year, pay_month,
                            start_date, end_date, pay_date, period_status, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES({(year.ToString() + m.ToString())}, N'{an}', N'{en}', N'Monthly', {year}, {m},
                            '{start:yyyy-MM-dd}', '{end:yyyy-MM-dd}', '{payDate:yyyy-MM-dd}', N'Open',
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{System.Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        var syncData = new { code = (year.ToString() + m.ToString()), aname = an, ename = en, period_type = "Monthly", pay_year = year, pay_month = m, start_date = start.ToString("yyyy-MM-dd"), end_date = end.ToString("yyyy-MM-dd"), pay_date = payDate.ToString("yyyy-MM-dd"), period_status = "Open" };
                        _syncService.TrackInsert("pay_periods", 0, syncData);
                    }
                }
                ClearForm(); LoadData();
                UpdateStatus(_language == 0 ? $"تم توليد فترات سنة {year}" : $"Generated periods for {year}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (Work_Hub.Services.UserProjectScope.BlockCompanyWide(App.Language)) return;
            if (dgMain.SelectedItem is not PayPeriodRow row) return;
            // Periods marked Closed or Processed cannot be deleted. The check uses the status
            // loaded into the grid row, not a fresh database read.
            if (row.status == "Closed" || row.status == "Processed")
            {
                UpdateStatus(_language == 0 ? "لا يمكن حذف فترة مغلقة أو تمت معالجتها" : "Cannot delete closed or processed period", false);
                return;
            }
            if (MessageBox.Show(_language == 0 ? $"حذف '{row.period_name}'؟" : $"Delete '{row.period_name}'?", "",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                // Deletion matches on code, so every row carrying this code is removed.
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM pay_periods WHERE code='{row.code.Replace("'", "''")}'");
                if (_syncService != null)
                    _syncService.TrackDelete("pay_periods", 0, new { code = row.code });
                ClearForm(); LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing uses _filteredRows, so the report shows exactly what the search left in
                // the grid. An empty list stops here.
                if (_filteredRows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // The report content is passed through static fields on App; the headings and
                // column settings are reset here before this page fills them.
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = ""; App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                for (int i = 1; i <= 9; i++)
                    App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Columns 1 to 6 carry data, with widths 5, 3, 3, 3, 3 and 3. Columns 7 to 26 get
                // width 0 and a header value of -10, so the App column arrays need at least 27
                // entries.
                int i1 = 7;
                App.rep_cols[1] = colAName.Header?.ToString() ?? "";
                App.rep_cols[2] = colType.Header?.ToString() ?? "";
                App.rep_cols[3] = colStart.Header?.ToString() ?? "";
                App.rep_cols[4] = colEnd.Header?.ToString() ?? "";
                App.rep_cols[5] = colPay.Header?.ToString() ?? "";
                App.rep_cols[6] = colStatus.Header?.ToString() ?? "";
                App.rep_cols_w[1] = 5; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3;
                for (int i = i1; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Each array gets one slot more than the row count. Only data1 to data6 are
                // filled; the rest stay null.
                var rowCount = _filteredRows.Count + 1;
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount]; App.data3 = new string[rowCount];
                App.data4 = new string[rowCount]; App.data5 = new string[rowCount]; App.data6 = new string[rowCount];
                App.data7 = new string[rowCount]; App.data8 = new string[rowCount]; App.data9 = new string[rowCount];
                App.data10 = new string[rowCount]; App.data11 = new string[rowCount]; App.data12 = new string[rowCount];
                App.data13 = new string[rowCount]; App.data14 = new string[rowCount]; App.data15 = new string[rowCount];
                App.data16 = new string[rowCount]; App.data17 = new string[rowCount]; App.data18 = new string[rowCount];
                App.data19 = new string[rowCount]; App.data20 = new string[rowCount]; App.data21 = new string[rowCount];
                App.data22 = new string[rowCount]; App.data23 = new string[rowCount]; App.data24 = new string[rowCount];
                App.data25 = new string[rowCount]; App.data26 = new string[rowCount];
                App.datasignature1 = new string[rowCount]; App.datasignature2 = new string[rowCount]; App.datasignature3 = new string[rowCount];
                App.datasignature4 = new string[rowCount]; App.datasignature5 = new string[rowCount]; App.datasignature6 = new string[rowCount];
                App.datasignature7 = new string[rowCount]; App.datasignature8 = new string[rowCount]; App.datasignature9 = new string[rowCount];
                App.datasignature10 = new string[rowCount]; App.datasignature11 = new string[rowCount]; App.datasignature12 = new string[rowCount];
                App.datasignature13 = new string[rowCount]; App.datasignature14 = new string[rowCount];
                App.datalast1 = new string[rowCount]; App.datalast2 = new string[rowCount]; App.datalast3 = new string[rowCount];
                App.datalast4 = new string[rowCount]; App.datalast5 = new string[rowCount]; App.datalast6 = new string[rowCount];
                App.datalast7 = new string[rowCount]; App.datalast8 = new string[rowCount]; App.datalast9 = new string[rowCount];
                App.datalast10 = new string[rowCount]; App.datalast11 = new string[rowCount]; App.datalast12 = new string[rowCount];
                App.datalast13 = new string[rowCount]; App.datalast14 = new string[rowCount];
                App.data_back_color = new System.Drawing.Color[rowCount]; App.data_Fore_color = new System.Drawing.Color[rowCount];

                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var row = _filteredRows[i];
                    App.data1[i] = row.period_name;
                    App.data2[i] = row.type_display;
                    App.data3[i] = row.start_date?.ToString("yyyy-MM-dd") ?? "";
                    App.data4[i] = row.end_date?.ToString("yyyy-MM-dd") ?? "";
                    App.data5[i] = row.pay_date?.ToString("yyyy-MM-dd") ?? "";
                    App.data6[i] = row.status_display;
                }

                App.ReportName = txtPageTitle.Text;
                // The preview is modal, so the status message below appears only after it is
                // closed.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { ClearForm(); LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var win = new Work_Hub.Windows.PayPeriodsHelpWindow(_language);
            win.ApplyTheme(_isDarkMode);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        /// <summary>
        /// Minimizing only collapses the control; it stays loaded and keeps its state.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, the host closes the page. Otherwise the control removes
            // itself by clearing its ContentControl parent.
            if (Window.GetWindow(this) is desktop desk) desk.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator still update.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Only the first character of the input is tested, which for a normal keystroke is the
        /// whole input.
        /// </summary>
        private void IntegerOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Allow only digits
            e.Handled = !char.IsDigit(e.Text[0]);
        }

        private void NumericPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string? text = (string?)e.DataObject.GetData(typeof(string));
                // With default styles, int.TryParse also accepts a leading sign and surrounding
                // white space, so a paste such as " -3" goes through, while "12a" is cancelled.
                if (!int.TryParse(text, out _))
                    e.CancelCommand();
            }
            else
            {
                // Pasted data that is not text is always refused.
                e.CancelCommand();
            }
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // The brushes are stored as resources on this page under fixed keys, so elements that
            // look up these keys pick up the new colours.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// Builds a new brush from a hex colour string on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Arabic mode also switches the page to right-to-left. The column headers set here are
            // reused as print headings by BtnPrint_Click, so the report follows the page language.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "فترات الدفع"; txtPageSubtitle.Text = "إدارة فترات صرف الرواتب";
                lblGridTitle.Text = "قائمة الفترات";
                lblStatTotal.Text = "الإجمالي"; lblStatOpen.Text = "مفتوح"; lblStatProcessed.Text = "تمت المعالجة"; lblStatClosed.Text = "مغلق";
                txtFormTitle.Text = "📅 إضافة فترة دفع جديدة";
                lblAName.Text = "الاسم بالعربي"; lblEName.Text = "الاسم بالإنجليزي"; lblPeriodType.Text = "نوع الفترة";
                typeMonthly.Content = "شهري"; typeWeekly.Content = "أسبوعي"; typeBiWeekly.Content = "نصف شهري";
                lblYear.Text = "السنة"; lblMonth.Text = "الشهر"; lblStartDate.Text = "تاريخ البداية"; lblEndDate.Text = "تاريخ النهاية"; lblPayDate.Text = "تاريخ الصرف";
                dpPayDate.ToolTip = "تاريخ صرف رواتب هذه الفترة للموظفين — للتوثيق فقط، ولا يدخل في حساب الرواتب";
                lblStatus.Text = "الحالة"; statusOpen.Content = "مفتوح"; statusProcessed.Content = "تمت المعالجة"; statusClosed.Content = "مغلق";
                txtSaveBtn.Text = "حفظ"; txtGenerateBtn.Text = "توليد سنة";
                txtSearch.ToolTip = "بحث";
                colAName.Header = "الفترة"; colType.Header = "النوع"; colStart.Header = "البداية"; colEnd.Header = "النهاية"; colPay.Header = "الصرف"; colStatus.Header = "الحالة";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Pay Periods"; txtPageSubtitle.Text = "Manage salary payment periods";
                lblGridTitle.Text = "Periods List";
                lblStatTotal.Text = "Total"; lblStatOpen.Text = "Open"; lblStatProcessed.Text = "Processed"; lblStatClosed.Text = "Closed";
                txtFormTitle.Text = "📅 Add New Pay Period";
                lblAName.Text = "Arabic Name"; lblEName.Text = "English Name"; lblPeriodType.Text = "Period Type";
                typeMonthly.Content = "Monthly"; typeWeekly.Content = "Weekly"; typeBiWeekly.Content = "Bi-Weekly";
                lblYear.Text = "Year"; lblMonth.Text = "Month"; lblStartDate.Text = "Start Date"; lblEndDate.Text = "End Date"; lblPayDate.Text = "Pay Date";
                dpPayDate.ToolTip = "The date this period's salaries are paid to employees — for reference only; it does not affect the payroll calculation";
                lblStatus.Text = "Status"; statusOpen.Content = "Open"; statusProcessed.Content = "Processed"; statusClosed.Content = "Closed";
                txtSaveBtn.Text = "Save"; txtGenerateBtn.Text = "Generate Year";
                txtSearch.ToolTip = "Search";
                colAName.Header = "Period"; colType.Header = "Type"; colStart.Header = "Start"; colEnd.Header = "End"; colPay.Header = "Pay Date"; colStatus.Header = "Status";
                txtStatus.Text = "Ready";
            }
        }
    }
}
