/*
 * Calculates annual-leave settlements for active employees: the leave days earned since their last
 * return, what those days are worth, the month's wages and overtime up to the last working day,
 * and the net after deductions. Dates come from the two pickers, from a chosen approved leave
 * request, or from a multi-leave bulk pick. Each of these paths ends in LoadData, which queries
 * the database and builds one LeaveSettlementRow per employee in _allRows. Grid edits and date
 * popups rerun RecalculateRow on one row. Saving inserts settlement records, approval marks the
 * month's overtime as paid, cancelling reverses both, and printing fills static report fields
 * before opening a preview.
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
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Payroll.Payroll5 {
    public partial class LeaveSettlementPage : UserControl, IThemeable {
        /// <summary>
        /// 0 selects the Arabic texts and right-to-left layout, and every other value selects
        /// English. It is read once from App.Language in the constructor, and nothing in this class
        /// reads it again afterwards.
        /// </summary>
        private int _language = 0;
        private bool _isDarkMode = false;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws. Every TrackInsert and
        /// TrackUpdate call in this class checks for null first, so saving and approving still run
        /// without sync.
        /// </summary>
        private SyncService _syncService;

        // Filters
        private List<LeaveSettlementRow> _allRows = new List<LeaveSettlementRow>();
        /// <summary>
        /// Employee code chosen in the search popup; empty means all active employees. LoadBulk
        /// overwrites it for each pick and restores it afterwards.
        /// </summary>
        private string _empFilter = "";
        // التسوية من إجازة مُحدَّدة: بدايتها وعودتها المتوقعة
        private DateTime _lastWorkingDate = DateTime.Today;      // ← آخر يوم عمل (يوم قبل بداية الإجازة)
        /// <summary>
        /// Day after the leave ends; the end-date picker shows it minus one. It changes calculated
        /// figures only in pay-requested-days mode, through the approved-days subquery and
        /// LeaveDaysUntilReturn, and it also sets the manual leave period that AttachLeaveInfo
        /// attaches.
        /// </summary>
        private DateTime _expectedReturnDate = DateTime.Today.AddDays(30);
        /// <summary>
        /// Both date-changed handlers and a new employee selection clear it, so a request code is
        /// not kept alongside hand-typed dates.
        /// </summary>
        private string _selectedLeaveCode = "";                  // طلب الإجازة المختار (فارغ = كل الإجازات المعتمدة)
        /// <summary>
        /// Choices offered by PickApprovedLeave, keyed by request code, each holding start, end and
        /// day count. It is rebuilt on every pick, and searchLeave_ItemSelected looks the chosen
        /// code up here.
        /// </summary>
        private readonly Dictionary<string, (DateTime s, DateTime e, decimal days)> _leavePick = new Dictionary<string, (DateTime, DateTime, decimal)>();
        /// <summary>
        /// Leaves chosen in the bulk-pick dialog. A non-empty list is what puts the page in bulk
        /// mode: Reload, SaveSelected and ExitBulk all test its Count.
        /// </summary>
        private List<Payroll3.LeaveBulkPickWindow.PickItem> _bulk = new List<Payroll3.LeaveBulkPickWindow.PickItem>();
        /// <summary>
        /// Set as the last step of the constructor, so the SelectionChanged events raised while the
        /// pickers are first filled do not start LoadData.
        /// </summary>
        private bool _loaded = false;
        private bool _payRequestedOnly;   // وضع صرف الأيام المطلوبة فقط (إعداد شركة)
        /// <summary>
        /// Defaults to true and is not stored anywhere, unlike the three company-wide checkboxes.
        /// </summary>
        private bool _includeSalary = true;   // إضافة راتب أيام العمل للإجازة
        private bool _settingDates;   // ⛔ حارس: نمنع LoadData عند ضبط التاريخ برمجياً (تجنب استدعاءين)
        private bool _appendMode;     // تراكم الصفوف بدل المسح في LoadData (التحديد الجماعي)

        /// <summary>
        /// Order matters here. Language and theme are applied before LoadEmployees so the search
        /// list gets the right texts and colours, and the company settings are copied into the
        /// checkboxes. No data is loaded until the user picks an employee, changes a date or
        /// presses Calculate. If RequireAccess fails, the constructor returns early, _loaded stays
        /// false, and the date handlers never load.
        /// </summary>
        public LeaveSettlementPage() {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            if (!PermissionGate.RequireAccess(this, "payroll", true)) return;
            // Button permissions are applied on Loaded, once the buttons exist in the visual tree.
            Loaded += (_, __) => { PermissionGate.ApplyToButtons(this, "payroll"); };

            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            dpLastWorkingDate.SelectedDate = _lastWorkingDate.AddDays(1);   // الحقل = بداية الإجازة (يوم بعد آخر يوم عمل)
            // The end picker shows the expected return minus one day, which is today + 29 when the
            // page opens.
            dpExpectedReturn.SelectedDate = _expectedReturnDate.AddDays(-1);

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadEmployees();
            RefreshPayRequestedOption();          // إعدادات الشركة: زر الوضع + الأعمدة الجديدة
            // The three company-wide switches are visible only to admins. Other users still get
            // their effect, because the values are read from EOSCalculator regardless of
            // visibility.
            chkPayRequestedOnly.Visibility = PermissionGate.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            chkDailyRate365.IsChecked = EOSCalculator.LeaveDailyRate365;     // وضع اليوم×12/365 (إعداد شركة)
            chkDailyRate365.Visibility = PermissionGate.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            chkLlrFromHistory.IsChecked = EOSCalculator.LastReturnFromHistory;
            chkLlrFromHistory.Visibility = PermissionGate.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            chkIncludeSalary.IsChecked = _includeSalary;
            _loaded = true;
        }

        /// <summary>
        /// Rereads the company setting into _payRequestedOnly, the checkbox, and the visibility of
        /// the requested-days and remaining-days columns. LoadData calls it on every load, so a
        /// setting changed elsewhere is picked up on the next load.
        /// </summary>
        private void RefreshPayRequestedOption() {
            _payRequestedOnly = EOSCalculator.PayRequestedLeaveDaysOnly;
            chkPayRequestedOnly.IsChecked = _payRequestedOnly;
            var vs = _payRequestedOnly ? Visibility.Visible : Visibility.Collapsed;
            colRequestedDays.Visibility = vs;
            colRemainingDays.Visibility = vs;
        }

        /// <summary>
        /// Persists the company setting as "1" or null through GridColumnLayout.SetCompany. On
        /// failure the checkbox is flipped back and the error is shown, so the box keeps matching
        /// the stored value. On success the page reloads, because both the requested-days subquery
        /// and _payRequestedOnly (refreshed inside LoadData) depend on the setting.
        /// </summary>
        private void ChkPayRequestedOnly_Click(object s, RoutedEventArgs e) {
            bool nv = chkPayRequestedOnly.IsChecked == true;
            string err;
            if (!GridColumnLayout.SetCompany("leave_settle_pay_requested_only", nv ? "1" : null,
                    _syncService, out err)) {
                chkPayRequestedOnly.IsChecked = !nv;
                UpdateStatus(err, false);
                return;
            }
            Reload();
        }

        /// <summary>
        /// Uses the same persist-or-revert pattern, but needs no new query. RecalculateAll reruns
        /// RecalculateRow on the loaded rows, which reprices leave through
        /// EOSCalculator.LeaveAmount, and RenderSummary reads the setting for its formula line.
        /// </summary>
        private void ChkDailyRate365_Click(object s, RoutedEventArgs e) {
            bool nv = chkDailyRate365.IsChecked == true;
            string err;
            if (!GridColumnLayout.SetCompany("leave_settle_daily_rate_365", nv ? "1" : null, _syncService, out err)) {
                chkDailyRate365.IsChecked = !nv;
                UpdateStatus(err, false);
                return;
            }
            RecalculateAll();
        }

        /// <summary>
        /// Reloads rather than recalculates, because the last-return date comes from the SQL built
        /// in LoadData, which reads EOSCalculator.LastReturnFromHistory.
        /// </summary>
        private void ChkLlrFromHistory_Click(object s, RoutedEventArgs e) {
            bool nv = chkLlrFromHistory.IsChecked == true;
            string err;
            if (!GridColumnLayout.SetCompany("leave_settle_llr_from_history", nv ? "1" : null,
                    _syncService, out err)) {
                chkLlrFromHistory.IsChecked = !nv;
                UpdateStatus(err, false);
                return;
            }
            Reload();   // يعاد حساب «آخر إجازة» وآخر يوم عمل من جديد
        }

        /// <summary>
        /// Works only in memory. RecalculateAll recomputes wages and overtime, and
        /// ApplyIncludeSalary then zeroes them when the box is cleared.
        /// </summary>
        private void ChkIncludeSalary_Click(object s, RoutedEventArgs e) {
            _includeSalary = chkIncludeSalary.IsChecked == true;
            RecalculateAll();
        }

        /// <summary>يُعيد حساب كل الصفوف الحالية بعد تغيير إعداد في الشاشة.</summary>
        private void RecalculateAll() {
            // Nothing to do on an empty list. The refresh makes the grid reread the changed row
            // values from its copied list.
            if (_allRows.Count == 0) return;
            foreach (var r in _allRows) RecalculateRow(r);
            dgMain.Items.Refresh();
            UpdateStats();
        }

        /// <summary>يُلغي أجر أيام العمل والإضافي من الصف إذا لم تُختر إضافة الأجر أو صرفه المسير.</summary>
        private void ApplyIncludeSalary(LeaveSettlementRow row) {
            if (_includeSalary && !row.payroll_paid) return;   // صُرف فى المسير → لا يُعاد احتسابه هنا
            // Zeroing happens when wages are excluded, or when payroll has already paid the month
            // even with wages included. Either way the month's wages and overtime are not counted
            // in both places.
            row.salary_days = 0;
            row.salary_dues = 0;
            row.ot_not_hours = 0;
            row.ot_not_amount = 0;
            row.ot_fri_hours = 0;
            row.ot_fri_amount = 0;
        }

        /// <summary>
        /// الأيام المطلوبة:
        /// إدخال يدوي ⇒ هي الأيام المصروفة. تحميل الطلب تلقائياً ⇒ مستحقّ الرصيد لا أكثر.
        /// دائماً تُكتب الأيام المصروفة فعلياً وسببها في الملاحظة (مطبوعة على الكشف).
        /// </summary>
        private void ApplyRequestedDays(LeaveSettlementRow row, decimal accruedExact) {
            // Reset first, so a row recalculated after the setting is turned off, or after its
            // requested days grew, loses an earlier cap.
            row.requested_capped = false;
            row.paid_leave_days = 0;
            // When the mode is off, the method stops here and the note is left unchanged.
            if (!_payRequestedOnly) return;

            // Requested days are filled automatically only until the user edits the column, which
            // sets the flag in DgMain_CellEditEnding. An approved request's days win; without one,
            // the days come from the last working date and expected return through
            // EOSCalculator.LeaveDaysUntilReturn.
            if (!row.requested_days_edited) {
                row.requested_days = row.approved_leave_days > 0
                    ? row.approved_leave_days
                    : EOSCalculator.LeaveDaysUntilReturn(row.last_working_date, row.expected_return_date);
            }
            if (row.requested_days < 0) row.requested_days = 0;

            // A cap applies only when 0 < requested < earned, where earned is the unrounded
            // accrual. Example: earned 12.5 and requested 10 give paid 10, with the leave amount
            // repriced for 10 days. Requested 15 or 0 leaves the full earned amount, and LoadData
            // reports the 15 case as a request above the balance.
            if (row.requested_days > 0 && row.requested_days < accruedExact) {
                row.requested_capped = true;
                row.paid_leave_days = row.requested_days;
                row.accrued_leave_amount = EOSCalculator.LeaveAmount(row.basic_salary, row.requested_days);
            }
            // Runs even without a cap, so a paid-days part left from an earlier calculation is
            // removed from the note.
            row.note = WithPaidDaysNote(row);
        }

        /// <summary>يضيف الأيام المصروفة فعلياً في نص الملاحظة (الكشف يعكسه حرفياً).</summary>
        private string WithPaidDaysNote(LeaveSettlementRow row) {
            // Note parts are joined by " | ". Any part beginning with the current language's
            // prefix is dropped before a new one is added, so repeated calls keep a single
            // paid-days entry. Example: "Last returned: …" with a cap becomes "Last returned: … |
            // Paid days: 10 of 12.50 — remaining balance …".
            string prefix = _language == 0 ? "الأيام المصروفة: " : "Paid days: ";
            var parts = (row.note ?? "").Split(new[] { " | " }, StringSplitOptions.RemoveEmptyEntries)
                                        .Where(p => !p.StartsWith(prefix)).ToList();
            if (row.requested_capped)
                parts.Add(_language == 0
                    ? $"{prefix}{row.paid_leave_days:0.##} من {row.accrued_leave_days:N2} — الرصيد المتبقي {row.remaining_leave_days:N2}"
                    : $"{prefix}{row.paid_leave_days:0.##} of {row.accrued_leave_days:N2} — remaining balance {row.remaining_leave_days:N2}");
            return string.Join(" | ", parts);
        }

        /// <summary>في وضع «الأيام المطلوبة فقط» يمنع الحفظ والطباعة دون أيام مطلوبة.</summary>
        private bool RequestedDaysMissing(LeaveSettlementRow row) {
            // Returns false when the mode is off or days are present. Otherwise it reports the
            // message and returns true, and SaveRow and BtnPrint stop there.
            if (!_payRequestedOnly || row.requested_days > 0) return false;
            UpdateStatus(_language == 0
                ? "أدخل «الأيام المطلوبة» أو حدّد «تاريخ بداية الإجازة» و«تاريخ نهايتها»"
                : "Enter 'Requested Days' or set the 'Leave Start Date' and 'Leave End Date'", false);
            return true;
        }

        // ========================================================
        private void LoadEmployees() {
            // Fills the employee search with a first item whose code is empty, meaning all
            // employees, followed by active employees ordered by the current language's name
            // column. A null English name falls back to the Arabic one. Each item shows "code -
            // name" and carries the code. On a database error the list keeps whatever was added
            // before the failure.
            try {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                searchEmployee.AddItem(_language == 0 ? "— كل الموظفين النشطين —" : "— All Active Employees —", "");

                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT Id, emp_code, ISNULL({nameCol}, full_name_ar) AS ename
                    FROM employees
                    WHERE is_active = 1
                    ORDER BY {nameCol}");
                foreach (DataRow row in dt.Rows) {
                    string code = row["emp_code"]?.ToString() ?? "";
                    searchEmployee.AddItem($"{code} - {row["ename"]}", code);
                }
            } catch { }
        }

        // Employee Filter Click
        private void EmployeeFilter_Click(object sender, MouseButtonEventArgs e) {
            // Opens the popup and its search box together. The popup is closed again by
            // ItemSelected or SearchClosed.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e) {
            // A null code is treated as empty, which is the all-employees entry.
            _empFilter = e.Code ?? "";
            txtEmployeeFilter.Text = string.IsNullOrEmpty(_empFilter)
                ? (_language == 0 ? "— كل الموظفين النشطين —" : "— All Active Employees —")
                : e.Name;
            popupEmployee.IsOpen = false;

            // اختيار موظف له إجازة معتمدة ⇒ الفترة تُحدَّد من تلقاء نفسها.
            _selectedLeaveCode = "";
            ExitBulk();      // اختيار موظف يلغي وضع التحديد الجماعي
            if (!string.IsNullOrEmpty(_empFilter) && PickApprovedLeave()) return;   // انتظار اختيار الإجازة
            // Reached for all employees, or when the employee has no unsettled approved leave. The
            // current picker dates are used.
            LoadData();
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e) { popupEmployee.IsOpen = false; }

        // شرط نوع الإجازة السنوية المدفوعة (أو كل الأنواع المدفوعة إن لم يوجد نوع سنوي).
        internal static string AnnualTypeCond() {
            try {
                bool specific = DatabaseHelper.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM leave_types lt WHERE ISNULL(lt.is_paid, 1) = 1 " +
                    "AND (lt.aname LIKE N'%سنوي%' OR lt.ename LIKE '%Annual%' OR lt.ename LIKE '%annual%')") > 0;
                return specific
                    ? "(ISNULL(lt.is_paid, 1) = 1 AND (lt.aname LIKE N'%سنوي%' OR lt.ename LIKE '%Annual%' OR lt.ename LIKE '%annual%'))"
                    : "ISNULL(lt.is_paid, 1) = 1";
            } catch { return "(ISNULL(lt.is_paid, 1) = 1 AND (lt.aname LIKE N'%سنوي%' OR lt.ename LIKE '%Annual%' OR lt.ename LIKE '%annual%'))"; }
        }

        /// <summary>يحمّل طلبات الإجازة السنوية المعتمدة غير المسوّاة ويعرض اختياراً.</summary>
        private bool PickApprovedLeave() {
            // Returns true when the caller must not load: either dates were applied, which loads,
            // or the choice popup is open and its handler loads. Returns false when nothing
            // qualifies.
            _leavePick.Clear();
            try {
                // Single quotes are doubled so the code fits inside the N'…' literal below.
                string emp = _empFilter.Replace("'", "''");
                // Reads at most 12 requests, newest first. A request is skipped when a non-deleted
                // Approved or Paid settlement has a last working date of the day before the
                // request starts, which is the key ApplyLeaveDates produces. Days use total_days
                // unless it is null or 0; otherwise the inclusive span is used, so an end 5 days
                // after the start gives 6.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT TOP 12 lr.request_code, CAST(lr.start_date AS DATE) AS s, CAST(lr.end_date AS DATE) AS e,
                           ISNULL(NULLIF(lr.total_days, 0), DATEDIFF(day, lr.start_date, lr.end_date) + 1) AS days
                      FROM leave_requests lr
                      INNER JOIN leave_types lt ON lr.leave_type_id = lt.code
                     WHERE lr.emp_id = N'{emp}' AND lr.status = 'Approved'
                       AND lr.start_date IS NOT NULL AND lr.end_date IS NOT NULL AND {AnnualTypeCond()}
                       AND NOT EXISTS (SELECT 1 FROM leave_settlements ls
                                        WHERE ls.emp_code = lr.emp_id AND ISNULL(ls.is_deleted, 0) = 0
                                          AND ls.status IN ('Approved', 'Paid')
                                          AND CAST(ls.last_working_date AS DATE) = DATEADD(day, -1, CAST(lr.start_date AS DATE)))
                     ORDER BY lr.start_date DESC");
                foreach (DataRow r in dt.Rows) {
                    string code = r["request_code"]?.ToString()?.Trim() ?? "";
                    // Rows without a code or a date are dropped, and a duplicate code keeps the
                    // last row read.
                    if (code.Length == 0 || r["s"] == DBNull.Value || r["e"] == DBNull.Value) continue;
                    _leavePick[code] = (Convert.ToDateTime(r["s"]), Convert.ToDateTime(r["e"]),
                        Convert.ToDecimal(r["days"]));
                }
            } catch { _leavePick.Clear(); }

            if (_leavePick.Count == 0) {
                UpdateStatus(_language == 0
                    ? "لا توجد إجازة سنوية معتمدة غير مسوّاة لهذا الموظف — أدخل التاريخين يدوياً"
                    : "No unsettled approved annual leave for this employee — enter the dates manually", false);
                return false;
            }
            if (_leavePick.Count == 1) {
                var only = _leavePick.First();
                ApplyLeaveDates(only.Key, only.Value.s, only.Value.e);   // لا داعي للسؤال!
                return true;
            }

            searchLeave.Language = _language;
            searchLeave.ApplyTheme(_isDarkMode);
            searchLeave.Clear();
            // Each entry shows start → end and the days, with the request code as the item's key.
            foreach (var kv in _leavePick)
                searchLeave.AddItem($"{kv.Value.s:dd/MM/yyyy} → {kv.Value.e:dd/MM/yyyy}  " +
                    $"({kv.Value.days:0.#} {(_language == 0 ? "يوم" : "days")})", kv.Key);
            popupLeavePick.IsOpen = true;
            searchLeave.Open();
            return true;
        }

        /// <summary>
        /// A null or unknown code falls back to loading with the current picker dates.
        /// </summary>
        private void searchLeave_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e) {
            popupLeavePick.IsOpen = false;
            if (e.Code != null && _leavePick.TryGetValue(e.Code, out var pick))
                ApplyLeaveDates(e.Code, pick.s, pick.e);
            else LoadData();
        }

        /// <summary>
        /// Closing without choosing loads nothing, and the grid keeps its previous content.
        /// </summary>
        private void searchLeave_SearchClosed(object sender, EventArgs e) { popupLeavePick.IsOpen = false; }

        /// <summary>يضبط فترة الإجازة من الطلب المعتمد: آخر يوم عمل = اليوم قبل البداية، والعودة بعد النهاية.</summary>
        private void ApplyLeaveDates(string requestCode, DateTime start, DateTime end) {
            _settingDates = true;   // الضبط البرمجي للتواريخ لا يطلق LoadData داخل الـ handler
            try {
                dpLastWorkingDate.SelectedDate = start.Date;   // الإجازة تبدأ في هذا اليوم ⇒ آخر يوم عمل قبله مباشرة
                dpExpectedReturn.SelectedDate = end.Date;      // يُستخدم فقط عند "صرف الأيام المطلوبة فقط" وعند عدم وجود طلب
            } finally { _settingDates = false; }
            // The internal fields are set after the pickers. A leave from day 10 to day 20 gives
            // last working day 9 and return day 21. The guard above keeps the picker handlers from
            // overwriting these values or clearing the request code.
            _lastWorkingDate = start.Date.AddDays(-1);
            _expectedReturnDate = end.Date.AddDays(1);
            _selectedLeaveCode = requestCode;
            LoadData();   // تحميل واحد فقط
        }

        private void LastWorkingDate_Changed(object sender, SelectionChangedEventArgs e) {
            if (!_loaded || _settingDates) return;   // تجاهل تغييرات الضبط البرمجية
            // A cleared picker with no value changes nothing.
            if (dpLastWorkingDate.SelectedDate.HasValue) {
                // الحقل هو «تاريخ بداية الإجازة» ⇒ آخر يوم عمل = يومها - 1
                _lastWorkingDate = dpLastWorkingDate.SelectedDate.Value.Date.AddDays(-1);
                _selectedLeaveCode = "";                 // الفترة مخصصة ⇒ لا نربطها بطلب إجازة
                LoadData();
            }
        }

        private void ExpectedReturn_Changed(object sender, SelectionChangedEventArgs e) {
            if (!_loaded || _settingDates) return;   // تجاهل تغييرات الضبط البرمجية
            if (dpExpectedReturn.SelectedDate.HasValue) {
                // الحقل هو «تاريخ نهاية الإجازة» ⇒ العودة في اليوم الذي يلي نهايتها
                // (يؤثر فقط في وضع صرف الأيام المطلوبة)
                _expectedReturnDate = dpExpectedReturn.SelectedDate.Value.Date.AddDays(1);
                _selectedLeaveCode = "";   // الفترة مخصصة ⇒ لا نربطها بطلب إجازة
                // Outside pay-requested mode the end date changes no calculated figure, so nothing
                // reloads. The new value is still used by AttachLeaveInfo on the next load.
                if (_payRequestedOnly) LoadData();
            }
        }

        // ========================================================
        private void LoadData() {
            // Builds one row per active employee, or only the filtered one, from a single query.
            // It then runs per-employee queries for emergency and unaccrued days and computes
            // service, earned leave, wages and net in C#. Everything uses _lastWorkingDate and
            // _expectedReturnDate at call time, which is what lets LoadBulk set them per pick. Any
            // exception stops the load and shows its message; rows already added stay in _allRows.
            try {
                // In append mode, used by LoadBulk, earlier rows are kept and the new ones are
                // added after them.
                if (!_appendMode) {
                    dgMain.ItemsSource = null;
                    _allRows.Clear();
                }
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string empFilter = _empFilter.Replace("'", "''");

                // With no employee filter there is no extra clause. Otherwise the quote-doubled
                // code is compared as an N'…' literal.
                string whereEmp = string.IsNullOrEmpty(empFilter) ? "" : "AND e.emp_code = N'" + empFilter + "'";
                RefreshPayRequestedOption();   // أعمدة الأيام المطلوبة تظهر فقط مع الإعداد
                string annualType = AnnualTypeCond();
                // Last return is the latest end date of an approved leave of the annual type that
                // ends strictly before the last working date. The leave being settled starts after
                // that date, so it is not picked up.
                string lastLeaveExpr = $@"(SELECT MAX(lr.end_date) FROM leave_requests lr
                                     INNER JOIN leave_types lt ON lr.leave_type_id = lt.code
                                    WHERE lr.emp_id = e.emp_code AND lr.status = 'Approved' AND {annualType}
                                      AND lr.end_date < '{_lastWorkingDate:yyyy-MM-dd}')";
                // The two maxima are combined with UNION ALL. SQL MAX ignores a null side, so
                // either source alone is enough to give a date.
                if (EOSCalculator.LastReturnFromHistory)
                    // اختيار الشركة: الأحدث بين طلب الإجازة المعتمد وسجل الإجازات المستورد (بدون الطارئة وبدون أجر)
                    lastLeaveExpr = $@"(SELECT MAX(x.d) FROM (
                                    SELECT {lastLeaveExpr} AS d
                                    UNION ALL
                                    SELECT MAX(lh.travel_to) FROM leave_history lh
                                     WHERE lh.emp_code = e.emp_code AND ISNULL(LOWER(CONVERT(VARCHAR(10), lh.is_deleted)), '0') NOT IN ('1','true')
                                       AND lh.travel_to IS NOT NULL AND lh.travel_to < '{_lastWorkingDate:yyyy-MM-dd}'
                                       AND NOT (lh.leave_type LIKE N'%طارئ%' OR UPPER(ISNULL(lh.leave_type, N'')) LIKE '%EMERGENCY%')
                                       AND ISNULL(lh.pay_type, N'') <> N'Unpaid') x)";   // (2026-11-12) الوضع القديم = النتيجة السابقة

                // أيام الإجازة المطلوبة:
                // - تحميل التسوية من طلب إجازة معتمد ⇒ أيام الطلب نفسه؛
                // - الفترة المدخلة يدوياً أو كل الإجازات المعتمدة ⇒ أول إجازة معتمدة
                //   تبدأ داخل الفترة لنفس الموظف. يظهر العمود عند إعداد «صرف الأيام المطلوبة فقط».
                string f = _selectedLeaveCode.Replace("'", "''");
                // Three cases. With the mode off the value is the constant 0. A chosen request
                // gives that request's days, with emp_id checked so other employees get null.
                // Otherwise it is the earliest approved annual leave starting strictly between the
                // last working date and the expected return. A null result is read as 0 below.
                string approvedLeaveDaysExpr = !_payRequestedOnly
                    ? "0"
                    : f.Length > 0
                        ? $"(SELECT TOP 1 ISNULL(NULLIF(lr.total_days, 0), DATEDIFF(day, lr.start_date, lr.end_date) + 1)\n" +
                          $"                          FROM leave_requests lr WHERE lr.request_code = N'{f}' AND lr.emp_id = e.emp_code)"
                        : $@"(SELECT TOP 1 ISNULL(NULLIF(lr.total_days, 0), DATEDIFF(day, lr.start_date, lr.end_date) + 1)
                          FROM leave_requests lr
                          INNER JOIN leave_types lt ON lr.leave_type_id = lt.code
                          WHERE lr.emp_id = e.emp_code AND lr.status = 'Approved' AND {annualType}
                            AND lr.start_date > '{_lastWorkingDate:yyyy-MM-dd}' AND lr.start_date < '{_expectedReturnDate:yyyy-MM-dd}'
                          ORDER BY lr.start_date)";

                // Returns one row per active employee, with every figure aggregated by correlated
                // subqueries: salary parts, deductions, and unpaid-type leave days with no date
                // limit. It also returns four overtime sums for the last working day's calendar
                // month that are not yet applied to payroll, split at multiplier 1.5 (a null
                // multiplier counts as 1.0). The last return date, approved days, a payslip count
                // for periods containing the last working day, and the newest settlement status
                // complete the row.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT  e.Id, e.emp_code,
                            ISNULL(e.{nameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                            e.hire_date AS join_date,
                            -- ✅ Basic Salary بترتيب أولوية:
                            --    1) بدل النوع #1 (الراتب الأساسي) من employee_allowances — ده الأساسي اللي المستخدم بيدخله
                            --    2) employee_salaries.basic_salary — لو فيه payroll module
                            --    3) employees.basic_salary — legacy
                            ISNULL(NULLIF((SELECT SUM(amount) FROM employee_allowances ea
                                           WHERE ea.emp_id = e.emp_code
                                             AND ea.allowance_type_id = 1
                                             AND ISNULL(ea.is_active, 1) = 1
                                             AND ISNULL(ea.is_deleted, 0) = 0), 0),
                                   ISNULL(NULLIF(es.basic_salary, 0), ISNULL(e.basic_salary, 0))) AS basic_salary,
                            ISNULL(NULLIF(LTRIM(RTRIM(e.law_country)), ''), '') AS emp_law_country,
                            e.leave_days_year AS leave_days_year,
                            -- ✅ Total Allowances = كل البدلات ما عدا بدل #1 (الأساسي) عشان مايتعدّش مرتين
                            ISNULL((SELECT SUM(amount) FROM employee_allowances ea
                                    WHERE ea.emp_id = e.emp_code
                                      AND ea.allowance_type_id <> 1
                                      AND ISNULL(ea.is_active, 1) = 1
                                      AND ISNULL(ea.is_deleted, 0) = 0), 0) AS total_allowances,
                            -- ✅ مجموع الخصومات النشطة من employee_deductions (تلقائي)
                            ISNULL((SELECT SUM(amount) FROM employee_deductions ed
                                    WHERE ed.emp_id = e.emp_code
                                      AND ISNULL(ed.is_active, 1) = 1
                                      AND ISNULL(ed.is_deleted, 0) = 0), 0) AS auto_deductions,
                            -- ✅ مجموع أيام الإجازات بدون أجر / الطوارئ من leave_requests (تلقائي للـ unaccrued days)
                            ISNULL((SELECT SUM(DATEDIFF(day, lr.start_date, lr.end_date) + 1)
                                    FROM leave_requests lr
                                    INNER JOIN leave_types lt ON lr.leave_type_id = lt.code
                                    WHERE lr.emp_id = e.emp_code
                                      AND ISNULL(lt.is_paid, 1) = 0
                                      AND lr.status = 'Approved'), 0) AS auto_unaccrued,
                            -- ✅ OT NOT و FRI لشهر آخر يوم عمل (نفرّق بالـ multiplier بدل ot_type)
                            --    multiplier < 1.5 → NOT (weekday rate)
                            --    multiplier >= 1.5 → FRI (Friday/Holiday/Night/Special premium)
                            ISNULL((SELECT SUM(total_hours) FROM overtime_entries ot
                                    WHERE LTRIM(RTRIM(ot.emp_id)) = e.emp_code
                                      AND UPPER(LTRIM(RTRIM(ISNULL(ot.status,'')))) = 'APPROVED' AND ISNULL(ot.applied_to_payroll, 0) = 0
                                      AND ISNULL(ot.multiplier, 1.0) < 1.5
                                      AND YEAR(ot.ot_date) = YEAR('{_lastWorkingDate:yyyy-MM-dd}')
                                      AND MONTH(ot.ot_date) = MONTH('{_lastWorkingDate:yyyy-MM-dd}')), 0) AS ot_not_hours,
                            ISNULL((SELECT SUM(ot_amount) FROM overtime_entries ot
                                    WHERE LTRIM(RTRIM(ot.emp_id)) = e.emp_code
                                      AND UPPER(LTRIM(RTRIM(ISNULL(ot.status,'')))) = 'APPROVED' AND ISNULL(ot.applied_to_payroll, 0) = 0
                                      AND ISNULL(ot.multiplier, 1.0) < 1.5
                                      AND YEAR(ot.ot_date) = YEAR('{_lastWorkingDate:yyyy-MM-dd}')
                                      AND MONTH(ot.ot_date) = MONTH('{_lastWorkingDate:yyyy-MM-dd}')), 0) AS ot_not_amount,
                            ISNULL((SELECT SUM(total_hours) FROM overtime_entries ot
                                    WHERE LTRIM(RTRIM(ot.emp_id)) = e.emp_code
                                      AND UPPER(LTRIM(RTRIM(ISNULL(ot.status,'')))) = 'APPROVED' AND ISNULL(ot.applied_to_payroll, 0) = 0
                                      AND ISNULL(ot.multiplier, 1.0) >= 1.5
                                      AND YEAR(ot.ot_date) = YEAR('{_lastWorkingDate:yyyy-MM-dd}')
                                      AND MONTH(ot.ot_date) = MONTH('{_lastWorkingDate:yyyy-MM-dd}')), 0) AS ot_fri_hours,
                            ISNULL((SELECT SUM(ot_amount) FROM overtime_entries ot
                                    WHERE LTRIM(RTRIM(ot.emp_id)) = e.emp_code
                                      AND UPPER(LTRIM(RTRIM(ISNULL(ot.status,'')))) = 'APPROVED' AND ISNULL(ot.applied_to_payroll, 0) = 0
                                      AND ISNULL(ot.multiplier, 1.0) >= 1.5
                                      AND YEAR(ot.ot_date) = YEAR('{_lastWorkingDate:yyyy-MM-dd}')
                                      AND MONTH(ot.ot_date) = MONTH('{_lastWorkingDate:yyyy-MM-dd}')), 0) AS ot_fri_amount,
                            {lastLeaveExpr} AS last_leave_returned,
                            {approvedLeaveDaysExpr} AS approved_leave_days,
                            -- المسير صرف فعلاً الفترة التى فيها آخر يوم عمل ⇒ أجر الشهر لا يدخل التسوية
                            (SELECT COUNT(*) FROM payslips ps INNER JOIN pay_periods pp ON pp.code = ps.pay_period_id
                              WHERE ps.emp_id = e.emp_code AND ISNULL(ps.is_deleted, 0) = 0
                                AND '{_lastWorkingDate:yyyy-MM-dd}' BETWEEN CAST(pp.start_date AS DATE) AND CAST(pp.end_date AS DATE)) AS payroll_done,
                            -- ✅ آخر حالة لتسوية الإجازة (Draft / Approved / Paid)
                            ISNULL((SELECT TOP 1 status FROM leave_settlements
                                    WHERE emp_code = e.emp_code AND ISNULL(is_deleted,0) = 0
                                    ORDER BY Id DESC), '') AS settle_status
                    FROM employees e
                    LEFT JOIN employee_salaries es
                        ON e.emp_code = es.emp_id
                       AND es.is_current = 1
                    WHERE  e.is_active = 1
                      {whereEmp}
                    ORDER BY e.{nameCol}");

                // Fallback law country for employees without one: the region's code, else "QA".
                string countryCode = Work_Hub.Helpers.RegionalHelper.CountryCode ?? "QA";
                foreach (DataRow r in dt.Rows) {
                    string empCode = r["emp_code"]?.ToString()?.Trim() ?? "";
                    DateTime? joinDate = r["join_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["join_date"]);
                    // DBNull dates become null so the fallbacks below can apply.
                    DateTime? lastLeaveRetRaw = r["last_leave_returned"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["last_leave_returned"]);
                    decimal basicSalary = r["basic_salary"] != DBNull.Value ? Convert.ToDecimal(r["basic_salary"]) : 0m;
                    decimal totalAllowance = r["total_allowances"] != DBNull.Value ? Convert.ToDecimal(r["total_allowances"]) : 0m;
                    // Optional columns are checked with Columns.Contains before reading, and
                    // DBNull reads as 0.
                    decimal autoDeductions = r.Table.Columns.Contains("auto_deductions") && r["auto_deductions"] != DBNull.Value
                                             ? Convert.ToDecimal(r["auto_deductions"]) : 0m;
                    int autoUnaccruedDays = r.Table.Columns.Contains("auto_unaccrued") && r["auto_unaccrued"] != DBNull.Value
                                            ? Convert.ToInt32(r["auto_unaccrued"]) : 0;
                    decimal otNotHours = r.Table.Columns.Contains("ot_not_hours") && r["ot_not_hours"] != DBNull.Value
                                         ? Convert.ToDecimal(r["ot_not_hours"]) : 0m;
                    decimal otNotAmount = r.Table.Columns.Contains("ot_not_amount") && r["ot_not_amount"] != DBNull.Value
                                          ? Convert.ToDecimal(r["ot_not_amount"]) : 0m;
                    decimal otFriHours = r.Table.Columns.Contains("ot_fri_hours") && r["ot_fri_hours"] != DBNull.Value
                                         ? Convert.ToDecimal(r["ot_fri_hours"]) : 0m;
                    decimal otFriAmount = r.Table.Columns.Contains("ot_fri_amount") && r["ot_fri_amount"] != DBNull.Value
                                          ? Convert.ToDecimal(r["ot_fri_amount"]) : 0m;
                    string empCountry = r["emp_law_country"]?.ToString() ?? "";
                    string lawCountry = !string.IsNullOrWhiteSpace(empCountry) ? empCountry.ToUpperInvariant() : countryCode;   // بلد قانون عمل الموظف، وإلا الشركة
                    // «أيام الإجازة السنوية» (leave_days_year) للموظف:
                    // عند تحديدها هى مقدار الاستحقاق الثابت (وتلغي شريحتى القانون).
                    // عند تركها فارغة يُحسب الاستحقاق لكل فترة خدمة بمعدلها.
                    double empLeaveDaysOverride = r.Table.Columns.Contains("leave_days_year") && r["leave_days_year"] != DBNull.Value
                                                  ? Convert.ToDouble(r["leave_days_year"]) : 0d;

                    // total = آخر يوم عمل - آخر رجعة من إجازة - أيام الطوارئ
                    // الحد الأدنى = تاريخ التعيين
                    DateTime lastLeaveReturned = lastLeaveRetRaw ?? joinDate ?? DateTime.Today;
                    // lastLeaveReturned, set just above, falls back to the hire date and then to
                    // today. The warning after the loop counts rows whose return equals the hire
                    // date as having no earlier leave.
                    DateTime lastWorking       = _lastWorkingDate;
                    // Emergency days are taken out of service. Every lookup below is wrapped, so
                    // any failure leaves 0.
                    int emergencyDays = 0;
                    try {
                        string esc = empCode.Replace("'", "''");
                        // The per-employee source is read from employee_leave_info. A missing row
                        // or a read error keeps "Manual".
                        string unaccruedSource = "Manual";
                        try {
                            unaccruedSource = DatabaseHelper.ExecuteScalar<string>(
                                $"SELECT TOP 1 ISNULL(unaccrued_source,'Manual') FROM employee_leave_info WHERE emp_code = N'{esc}'") ?? "Manual";
                        } catch { }

                        // History source: one value per series_label, either its longest dated
                        // span or its days taken. Only emergency entries count, and only those
                        // starting after the latest non-emergency, non-unpaid travel_to and before
                        // the last working day. The comparison starts from an early fixed date
                        // when no such return exists.
                        if (string.Equals(unaccruedSource, "History", StringComparison.OrdinalIgnoreCase)) {
                            // من سجل الإجازات: أيام الطوارئ داخل الفترة الحالية (بعد آخر إجازة سنوية وقبل آخر يوم عمل)،
                            // وتُحتسب كل سلسلة (الأصلية وامتداداتها) مرة واحدة.
                            object histEm = DatabaseHelper.ExecuteScalar<object>($@"
                                SELECT ISNULL(SUM(v),0) FROM (
                                    SELECT series_label, MAX(CASE WHEN travel_from IS NOT NULL AND travel_to IS NOT NULL
                                                           THEN DATEDIFF(day, travel_from, travel_to) + 1
                                                           ELSE ISNULL(total_days_taken,0) END) AS v
                                    FROM leave_history
                                    WHERE emp_code = N'{esc}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                                      AND (leave_type LIKE N'%طارئ%' OR UPPER(leave_type) LIKE '%EMERGENCY%')
                                      -- ✅ استبعاد أي إجازة تاريخها = أو بعد آخر يوم عمل (مش بتدخل الحسبة)
                                      AND (travel_from IS NULL OR travel_from < '{lastWorking:yyyy-MM-dd}')
                                      -- ✅ بس الطوارئ اللي جوّه الفترة الحالية (بعد آخر إجازة سنوية)
                                      AND travel_from > ISNULL((SELECT MAX(travel_to) FROM leave_history lh2
                                            WHERE lh2.emp_code = N'{esc}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), lh2.is_deleted)), '0') NOT IN ('1','true')
                                              AND NOT (lh2.leave_type LIKE N'%طارئ%' OR UPPER(lh2.leave_type) LIKE '%EMERGENCY%')
                                              AND ISNULL(lh2.pay_type, N'') <> N'Unpaid'   -- (2026-11-12) بدون أجر ليست رجوعاً من إجازة سنوية
                                              AND lh2.travel_to IS NOT NULL), '1900-01-01')
                                    GROUP BY series_label) t");
                            // Rounded to whole days with Math.Round's default to-even rule, so 2.5
                            // becomes 2.
                            if (histEm != null && histEm != DBNull.Value) emergencyDays = (int)Math.Round(Convert.ToDecimal(histEm));
                        } else {
                            // Otherwise, approved emergency requests lying wholly between the last
                            // return and the last working day are summed inclusively.
                            object approvedEm = DatabaseHelper.ExecuteScalar<object>($@"
                                SELECT ISNULL(SUM(DATEDIFF(day, lr.start_date, lr.end_date) + 1),0)
                                FROM leave_requests lr
                                INNER JOIN leave_types lt ON lr.leave_type_id = lt.code
                                WHERE lr.emp_id = N'{esc}' AND lr.status = 'Approved'
                                  AND (lt.aname LIKE N'%طارئ%' OR lt.ename LIKE '%Emergency%' OR lt.ename LIKE '%emergency%')
                                  AND lr.start_date >= '{lastLeaveReturned:yyyy-MM-dd}'
                                  AND lr.end_date   <= '{lastWorking:yyyy-MM-dd}'");
                            if (approvedEm != null && approvedEm != DBNull.Value)
                                emergencyDays = Convert.ToInt32(approvedEm);
                        }

                        // Fallback: لو مفيش في approved — قراءة من leave_history (سجل إجازات قديم) أو employee_leave_info
                        if (emergencyDays == 0) {
                            int anyEmergencyHistory = 0;
                            try {
                                anyEmergencyHistory = DatabaseHelper.ExecuteScalar<int>(
                                    $@"SELECT COUNT(*) FROM leave_history
                                WHERE emp_code = N'{esc}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                                  AND (leave_type LIKE N'%طارئ%' OR UPPER(leave_type) LIKE '%EMERGENCY%')");
                            } catch { }

                            // The snapshot value is used only when the employee has no emergency
                            // rows in leave_history at all. With history rows present, a 0 from
                            // the queries above stays 0.
                            if (anyEmergencyHistory == 0) {
                                // Fallback: employee_leave_info snapshot
                                try {
                                    object snapEm = DatabaseHelper.ExecuteScalar<object>(
                                        $@"SELECT ISNULL(emergency_unaccrued_days,0) FROM employee_leave_info WHERE emp_code = N'{esc}'");
                                    if (snapEm != null && snapEm != DBNull.Value)
                                        emergencyDays = (int)Math.Round(Convert.ToDecimal(snapEm));
                                } catch { }
                            }
                        }
                    } catch { emergencyDays = 0; }

                    // Example: a last working day 89 days after the last return, with 2 emergency
                    // days, gives 89 + 1 − 2 = 88. The int cast drops any fraction, and a negative
                    // result becomes 0.
                    int serviceDays = (int)Math.Max(0, (lastWorking - lastLeaveReturned).TotalDays + 1 - emergencyDays);   // أيام الخدمة في الفترة

                    // أيام غير مستحقة من سجل الإجازات (over_vacation_days) قبل آخر يوم عمل
                    int historyUnaccrued = 0;
                    try {
                        // Counts over_vacation_days once per series_label, taking its maximum,
                        // from history entries starting before the last working day. There is no
                        // lower date limit.
                        object ovDays = DatabaseHelper.ExecuteScalar<object>($@"SELECT ISNULL(SUM(ov),0) FROM (
                            SELECT series_label, MAX(ISNULL(over_vacation_days,0)) AS ov
                            FROM leave_history
                            WHERE emp_code = N'{empCode.Replace("'", "''")}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                              -- ✅ استبعاد أي إجازة تاريخها = أو بعد آخر يوم عمل (مش بتدخل الحسبة)
                              AND (travel_from IS NULL OR travel_from < '{lastWorking:yyyy-MM-dd}')
                            GROUP BY series_label) t");
                        if (ovDays != null && ovDays != DBNull.Value)
                            historyUnaccrued = (int)Math.Round(Convert.ToDecimal(ovDays));
                    } catch { }

                    // Unaccrued Days = الإجازات بدون أجر المعتمدة + الأيام غير المستحقة من سجل الإجازات
                    int unaccruedDays = autoUnaccruedDays + historyUnaccrued;

                    // Annual Leave Days per Year: سنة 365 يوماً + الشريحة حسب قانون عمل الموظف
                    int lPerYear = 0;
                    decimal accrued = 0;

                    // Every accrual branch below divides by a 365-day year.
                    int basis = 365;

                    // The tiers come from GetAnnualLeaveDays called with 0 and 99 as its second
                    // argument. When both give the same number, the employee has a single rate.
                    int tierTier1Days = EOSCalculator.GetAnnualLeaveDays(lawCountry, 0, "Default");
                    int tierTier2Days = EOSCalculator.GetAnnualLeaveDays(lawCountry, 99, "Default");

                    // A per-employee yearly figure replaces both tiers. Example: 88 service days
                    // at 30 a year gives 88 × 30 / 365 ≈ 7.23 days.
                    if (empLeaveDaysOverride > 0) {
                        // أيام الاستحقاق المخصصة للموظف (إدارة الموظفين) — قيمة ثابتة
                        lPerYear = (int)Math.Round(empLeaveDaysOverride);
                        accrued  = (decimal)(serviceDays * empLeaveDaysOverride / basis);
                    } else if (tierTier1Days == tierTier2Days) {
                        lPerYear = tierTier2Days;
                        accrued = (decimal)(serviceDays * tierTier2Days / (double)basis);
                    } else {
                        // ✅ الشريحتان حسب وقت الرجوع: بعد حاجز سنوات (مصر 10 وغيرها 5) + الأيام غير المستحقة
                        // → الشريحة الثانية، وإلا الأولى. الفترة المختلطة تُجزأ بالأيام — لا تُطبّق الثانية بأثر رجعي.
                        // بلا تاريخ تعيين ⇒ الحاجز = آخر رجوع (الشريحة الثانية).
                        int eosTier = lawCountry.ToUpperInvariant() == "EG" ? 10 : 5;
                        // The threshold is the hire date plus the tier years, plus the unaccrued
                        // days, plus one day. Example: a 5-year tier with 10 unaccrued days puts
                        // it 11 days after the fifth anniversary.
                        DateTime threshold = joinDate.HasValue
                            ? joinDate.Value.AddYears(eosTier).AddDays(unaccruedDays + 1)
                            : lastLeaveReturned;
                        // If the whole period starts on or after the threshold, tier 2 applies. If
                        // the last working day is on or before it, tier 1 applies. Otherwise the
                        // period is split as below.
                        if (lastLeaveReturned >= threshold) {
                            lPerYear = tierTier2Days;
                            accrued = (decimal)(serviceDays * tierTier2Days / (double)basis);
                        } else if (lastWorking <= threshold) {
                            lPerYear = tierTier1Days;
                            accrued = (decimal)(serviceDays * tierTier1Days / (double)basis);
                        } else {
                            // days1 excludes the threshold day and days2 includes both ends, so
                            // together they equal the inclusive period. Emergency days come out of
                            // tier 1 first, and any excess is taken from tier 2. Example: days1
                            // 100, days2 50 and 120 emergency days give days1 −20, so days2
                            // becomes 30 and days1 0. With tiers of 21 and 30 that is 30 × 30 /
                            // 365 ≈ 2.47 days.
                            double days1 = (threshold - lastLeaveReturned).TotalDays;                 // الشريحة الأولى (قبل الحاجز)
                            double days2 = (lastWorking - threshold).TotalDays + 1;                   // الشريحة الثانية (بعد الحاجز)
                            days1 -= emergencyDays;
                            if (days1 < 0) { days2 += days1; days1 = 0; }
                            accrued = (decimal)((days1 * tierTier1Days + days2 * tierTier2Days) / basis);
                            lPerYear = tierTier2Days;
                        }
                    }
                    // The rounded copy is for display and saving. The unrounded accrued value goes
                    // to LeaveAmount and ApplyRequestedDays.
                    decimal accruedDays = Math.Round(accrued, 2);

                    var leaveAmount = EOSCalculator.LeaveAmount(basicSalary, accrued);
                    // راتب أيام العمل المستحقة: (الأساسي + البدلات) × يوم آخر يوم عمل ÷ أيام الشهر الفعلية
                    int salDays = lastWorking.Day;
                    int monthDaysDef = DateTime.DaysInMonth(lastWorking.Year, lastWorking.Month);
                    decimal salaryDue = monthDaysDef > 0 ? Math.Round((basicSalary + totalAllowance) * salDays / monthDaysDef, 2) : 0;
                    // الخصم التلقائي
                    decimal adjusted = autoDeductions;
                    bool payrollDone = r.Table.Columns.Contains("payroll_done")
                                       && r["payroll_done"] != DBNull.Value && Convert.ToInt32(r["payroll_done"]) > 0;   // المسير صرف الفترة — لا ازدواج
                    if (!_includeSalary || payrollDone) { salDays = 0; salaryDue = 0;
                        otNotHours = 0; otNotAmount = 0; otFriHours = 0; otFriAmount = 0; }   // أجر الشهر في المسير أو لا أجر
                    decimal totalDues = salaryDue + otNotAmount + otFriAmount + leaveAmount;
                    // Net = wages + overtime + leave amount − deductions. In pay-requested mode
                    // both are rebuilt below after the cap.
                    decimal net = totalDues - adjusted;

                    var row = new LeaveSettlementRow {
                        Id = Convert.ToInt32(r["Id"]),
                        emp_code = empCode,
                        emp_name = r["emp_name"]?.ToString()?.Trim() ?? "",
                        status = r.Table.Columns.Contains("settle_status") ? (r["settle_status"]?.ToString() ?? "") : "",

                        join_date = joinDate,
                        last_leave_returned = lastLeaveReturned,
                        last_working_date = lastWorking,
                        expected_return_date = _expectedReturnDate,

                        service_days_in_period = serviceDays,
                        emergency_days = emergencyDays,
                        unaccrued_days = unaccruedDays,

                        basic_salary = basicSalary,
                        total_allowances = totalAllowance,
                        gross_salary = basicSalary + totalAllowance,
                        salary_days = salDays,
                        month_days = monthDaysDef,
                        salary_dues = salaryDue,

                        ot_not_hours = otNotHours,
                        ot_not_amount = otNotAmount,
                        ot_fri_hours = otFriHours,
                        ot_fri_amount = otFriAmount,

                        adjustment_amount = 0,
                        adjustment_reason = "",

                        leave_days_per_year = lPerYear,
                        accrued_leave_days = accruedDays,
                        accrued_leave_amount = leaveAmount,

                        deductions = autoDeductions,   // خصومات الموظف النشطة
                        total_dues = totalDues,
                        net_settlement = net,

                        law_country = lawCountry,
                        leave_days_override = empLeaveDaysOverride,
                        note = !lastLeaveRetRaw.HasValue
                            ? (_language == 0 ? "أول إجازة (من تاريخ التعيين)" : "First leave (from hire date)")
                            : (_language == 0 ? $"آخر رجوع: {lastLeaveRetRaw.Value:yyyy-MM-dd}" : $"Last returned: {lastLeaveRetRaw.Value:yyyy-MM-dd}"),
                        payroll_paid = payrollDone
                    };
                    // approved_leave_days must be set before ApplyRequestedDays reads it. The
                    // totals are rebuilt afterwards because a cap may have lowered
                    // accrued_leave_amount.
                    if (_payRequestedOnly) {
                        row.approved_leave_days = r["approved_leave_days"] != DBNull.Value
                            ? Convert.ToDecimal(r["approved_leave_days"]) : 0m;
                        ApplyRequestedDays(row, accrued);
                        // rebase totals + net after capping
                        row.total_dues = salaryDue + otNotAmount + otFriAmount + row.accrued_leave_amount;
                        row.net_settlement = row.total_dues - adjusted;
                    }
                    _allRows.Add(row);
                }

                // Leave info is attached after all rows exist. In append mode only the new rows
                // lack leave_start, so earlier picks keep their own request data.
                AttachLeaveInfo();
                // The grid gets a copy of the list. With exactly one row, that row is selected so
                // the summary panel opens for it.
                dgMain.ItemsSource = _allRows.ToList();
                if (_allRows.Count == 1) dgMain.SelectedIndex = 0;
                UpdateStats();

                // ⚠️ Warning للموظفين اللي راتبهم = 0 أو بلا سجل إجازة سابقة
                int zeroSalaryCount = _allRows.Count(r => r.basic_salary <= 0);
                int defaultDateCount = _allRows.Count(r =>
                    r.last_leave_returned == r.join_date);   // last = join = مفيش سجل إجازة سابقة
                // These counts feed only the status line: rows without requested days, rows whose
                // month payroll already paid (relevant only when wages are included), and uncapped
                // rows whose request exceeds the balance.
                int payReqMissing = _payRequestedOnly ? _allRows.Count(r => r.requested_days <= 0) : 0;
                int paidForMonth = _includeSalary ? _allRows.Count(r => r.payroll_paid) : 0;   // صرف المسير أجر شهره فلا يُضاف للتسوية
                int capped = _payRequestedOnly ? _allRows.Count(r => !r.requested_capped && r.requested_days > r.accrued_leave_days) : 0;
                if (zeroSalaryCount > 0 || defaultDateCount > 0 || payReqMissing > 0 || capped > 0 || paidForMonth > 0) {
                    string msgAr = $"تم حساب {_allRows.Count} موظف";
                    string msgEn = $"Calculated {_allRows.Count} employees";
                    if (zeroSalaryCount > 0) {
                        msgAr += $" — ⚠ {zeroSalaryCount} بدون راتب أساسي";
                        msgEn += $" — ⚠ {zeroSalaryCount} missing basic salary";
                    }
                    if (defaultDateCount > 0) {
                        msgAr += $" — ⚠ {defaultDateCount} بدون سجل إجازة سابقة (عدّل 'آخر رجوع من إجازة' يدوياً)";
                        msgEn += $" — ⚠ {defaultDateCount} no prior leave (edit 'Last Leave Returned' manually)";
                    }
                    if (payReqMissing > 0) {
                        msgAr += $" — ⚠ {payReqMissing} بلا أيام مطلوبة (حُسب كامل الرصيد؛ حدّد تاريخى بداية الإجازة ونهايتها)";
                        msgEn += $" — ⚠ {payReqMissing} without requested days (full balance calculated; set the leave start and end dates)";
                    }
                    if (paidForMonth > 0) {
                        msgAr += $" — ℹ {paidForMonth} صرف المسير أجر شهرهم فلم يُضف للتسوية";
                        msgEn += $" — ℹ {paidForMonth} already paid for the month in payroll, so wages were not added";
                    }
                    if (capped > 0) {
                        msgAr += $" — ⚠ {capped} طلبوا أكثر من الرصيد (صُرف الرصيد المتاح)";
                        msgEn += $" — ⚠ {capped} requested more than the balance (available balance paid)";
                    }
                    // Any warning shows with ok = false and a ⚠ prefix; a clean load shows ✓.
                    UpdateStatus(_language == 0 ? msgAr : msgEn, false);
                } else {
                    UpdateStatus(_language == 0 ? $"✓ تم حساب {_allRows.Count} موظف" : $"✓ Calculated {_allRows.Count} employees", true);
                }
            } catch (Exception ex) {
                UpdateStatus(ex.Message, false);
            }
        }

        private void UpdateStats() {
            // Shows the count, total net, total earned days and average net. Average is guarded
            // because it throws on an empty sequence. The summary for the selected row is
            // refreshed as well.
            txtTotalCount.Text = _allRows.Count.ToString();
            if (txtHeaderCount != null) txtHeaderCount.Text = _allRows.Count.ToString();
            txtStat0.Text = _allRows.Count.ToString();
            txtStat1.Text = _allRows.Sum(r => r.net_settlement).ToString("N0");
            txtStat2.Text = _allRows.Sum(r => r.accrued_leave_days).ToString("N1");
            txtStat3.Text = (_allRows.Any() ? _allRows.Average(r => r.net_settlement) : 0).ToString("N0");
            RenderSummary(dgMain.SelectedItem as LeaveSettlementRow);
        }

        private void DgMain_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Selection drives the summary panel, and a null selection hides it.
            RenderSummary(dgMain.SelectedItem as LeaveSettlementRow);
        }

        /// <summary>يرفق بيانات طلب الإجازة (الكود والنوع والفترة والأيام) بالصفوف التي لا تحملها بعد.
        /// بلا طلب مختار تُؤخذ الفترة من التاريخين المدخلين.</summary>
        private void AttachLeaveInfo() {
            // With a request code, the data comes from leave_requests with no status filter. If
            // that query fails or finds nothing, start stays null and the picker period is used
            // instead. Example: last working day 9 and return day 21 give start 10, end 20 and 11
            // days.
            DateTime? start = null, end = null;
            decimal days = 0;
            string typeName = "", reqCode = "";
            if (_selectedLeaveCode.Length > 0) {
                try {
                    // The English type name falls back to the Arabic one when it is empty or null.
                    string nameCol = _language == 0 ? "lt.aname" : "ISNULL(NULLIF(lt.ename, ''), lt.aname)";
                    var dt = DatabaseHelper.ExecuteQuery($@"
                        SELECT TOP 1 lr.request_code, CAST(lr.start_date AS DATE) AS s, CAST(lr.end_date AS DATE) AS e,
                               ISNULL(NULLIF(lr.total_days, 0), DATEDIFF(day, lr.start_date, lr.end_date) + 1) AS days,
                               ISNULL({nameCol}, '') AS tname
                          FROM leave_requests lr LEFT JOIN leave_types lt ON lr.leave_type_id = lt.code
                         WHERE lr.request_code = N'{_selectedLeaveCode.Replace("'", "''")}'");
                    if (dt.Rows.Count > 0) {
                        var r = dt.Rows[0];
                        reqCode = r["request_code"]?.ToString() ?? "";
                        if (r["s"] != DBNull.Value) start = Convert.ToDateTime(r["s"]);
                        if (r["e"] != DBNull.Value) end = Convert.ToDateTime(r["e"]);
                        days = r["days"] != DBNull.Value ? Convert.ToDecimal(r["days"]) : 0;
                        typeName = r["tname"]?.ToString() ?? "";
                    }
                } catch { }
            }
            if (start == null) {   // فترة مكتوبة يدوياً: من اليوم التالي لآخر يوم عمل حتى اليوم السابق للعودة
                start = _lastWorkingDate.AddDays(1);
                end = _expectedReturnDate.AddDays(-1);
                days = end != null && start != null && end >= start ? (decimal)(end.Value - start.Value).Days + 1 : 0;
            }
            foreach (var x in _allRows.Where(x => !x.leave_start.HasValue)) {
                x.leave_request_code = reqCode; x.leave_type_name = typeName;
                x.leave_start = start; x.leave_end = end; x.leave_request_days = days;
            }
        }

        /// <summary>
        /// Rebuilds the summary grid from scratch on every call: a header row, then one row per
        /// Step. Cell and Step are local functions sharing the row counter, so Step must add its
        /// RowDefinition before its cells and increment the counter afterwards.
        /// </summary>
        private void RenderSummary(LeaveSettlementRow r) {
            gridSummary.Children.Clear();
            gridSummary.RowDefinitions.Clear();
            gridSummary.ColumnDefinitions.Clear();
            if (r == null) { pnlSummary.Visibility = Visibility.Collapsed; return; }
            pnlSummary.Visibility = Visibility.Visible;
            bool ar = _language == 0;
            lblSummaryTitle.Text = (ar ? "ملخص الحساب — " : "Calculation summary — ") + r.emp_name;

            // Five star-sized columns: item, from, to, days and amount, with the item and days
            // columns wider.
            foreach (double wt in new double[] { 2.2, 1, 1, 2.2, 1.1 })
                gridSummary.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(wt, GridUnitType.Star) });

            int row = 0;
            gridSummary.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Cell(0, ar ? "البند" : "Item", bold: true, brushKey: "LabelForegroundBrush");
            Cell(1, ar ? "من" : "From", bold: true, brushKey: "LabelForegroundBrush");
            Cell(2, ar ? "إلى" : "To", bold: true, brushKey: "LabelForegroundBrush");
            Cell(3, ar ? "الأيام" : "Days", bold: true, brushKey: "LabelForegroundBrush");
            Cell(4, ar ? "المبلغ" : "Amount", bold: true, right: true, brushKey: "LabelForegroundBrush");
            row++;

            // الإجازة: البداية والنهاية من طلب الإجازة المختار (أو الفترة المدخلة يدوياً)
            string leaveItem = (ar ? "الإجازة" : "Leave")
                + (r.leave_type_name.Length > 0 ? " — " + r.leave_type_name : "")
                + (r.leave_request_code.Length > 0 ? " (" + r.leave_request_code + ")" : ar ? " (إدخال يدوى)" : " (manual dates)");
            Step(leaveItem, r.leave_start, r.leave_end,
                r.leave_request_days > 0 ? r.leave_request_days.ToString("0.#") : "—", null);

            // Settled days are the paid days when a cap applied, and all earned days otherwise.
            decimal settled = r.requested_capped ? r.paid_leave_days : r.accrued_leave_days;
            string expl = ar
                ? $"خدمة {r.service_days_in_period:N0} · مستحق {r.accrued_leave_days:N2} · مصروف {settled:N2}"
                : $"Service {r.service_days_in_period:N0} · Eligible {r.accrued_leave_days:N2} · Settled {settled:N2}";
            if (r.requested_capped)
                expl += ar ? $" · متبقٍ {r.remaining_leave_days:N2}" : $" · Remaining {r.remaining_leave_days:N2}";
            Step(ar ? "بدل الإجازة (Leave Salary)" : "Leave Salary", r.last_leave_returned, r.last_working_date,
                expl, r.accrued_leave_amount);

            // أجر أيام العمل
            string wagesItem = ar ? "أجر أيام العمل (Wages)" : "Wages (working days)";
            // The from date is the last working date minus (salary_days − 1). When salary_days is
            // the day of the month this is the month's first day: day 10 goes back 9 days.
            if (r.salary_days > 0 && r.last_working_date.HasValue)
                Step(wagesItem, r.last_working_date.Value.AddDays(1 - r.salary_days), r.last_working_date,
                    $"{r.salary_days} / {r.month_days}", r.salary_dues);
            else
                Step(wagesItem, null, null,
                    r.payroll_paid ? (ar ? "صُرف فى مسير الرواتب" : "Already paid in payroll")
                                   : (ar ? "غير مضاف — يُصرف مع المسير" : "Not included — paid with payroll"),
                    0m);

            // الإضافي
            if (r.ot_not_amount + r.ot_fri_amount != 0)
                Step(ar ? "العمل الإضافي" : "Overtime", null, null,
                    ar ? $"عادى {r.ot_not_hours:0.##} س · جمعة/عطلة {r.ot_fri_hours:0.##} س"
                       : $"Normal {r.ot_not_hours:0.##} h · Fri/Holiday {r.ot_fri_hours:0.##} h",
                    r.ot_not_amount + r.ot_fri_amount);
            if (r.adjustment_amount != 0)
                Step((ar ? "مكافأة/تسوية" : "Bonus/Adjustment") + (r.adjustment_reason.Length > 0 ? " — " + r.adjustment_reason : ""),
                    null, null, "", r.adjustment_amount);
            if (r.deductions != 0)
                Step((ar ? "الخصومات" : "Deductions") + (r.deduction_reason.Length > 0 ? " — " + r.deduction_reason : ""),
                    null, null, "", -r.deductions);
            Step(ar ? "الصافي" : "Net", null, null, "", r.net_settlement, bold: true);

            // إيضاح المعادلة: اليومية والمستحق
            bool yearBasis = EOSCalculator.LeaveDailyRate365;      // يومية الأساسي × 12 ÷ 365 (إعداد الشركة)
            // Example: a basic of 3650 gives 3650 × 12 / 365 = 120.000 with the yearly setting, or
            // 3650 / 30 ≈ 121.667 otherwise.
            decimal daily = yearBasis ? Math.Round(r.basic_salary * 12 / 365, 3) : Math.Round(r.basic_salary / 30, 3);   // وإلا الشهر 30 يوماً
            string dailyCalc = yearBasis ? $"{r.basic_salary:N2} × 12 ÷ 365" : $"{r.basic_salary:N2} ÷ 30";
            // The single-rate wording is used only when service × per-year / 365, rounded to 2
            // places, is within 0.02 of the stored earned days. Otherwise, as after a two-tier
            // split, the two-tier wording is shown.
            string accrCalc = Math.Abs(Math.Round(r.service_days_in_period * r.leave_days_per_year / 365m, 2) - r.accrued_leave_days) < 0.02m
                ? (ar ? $"{r.service_days_in_period:N0} يوم × {r.leave_days_per_year} ÷ 365 = {r.accrued_leave_days:N2} يوم" : $"{r.service_days_in_period:N0} days × {r.leave_days_per_year} ÷ 365 = {r.accrued_leave_days:N2} days")
                : (ar ? $"{r.accrued_leave_days:N2} يوم (موزّعة على شريحتين حسب حاجز سنوات الخدمة)" : $"{r.accrued_leave_days:N2} days (split across two service tiers)");
            txtSummaryFormula.Text = ar ? $"اليومية = {dailyCalc} = {daily:N3}  ·  المستحق = {accrCalc}"
                                        : $"Daily rate = {dailyCalc} = {daily:N3}  ·  Eligible = {accrCalc}";

            void Cell(int col, string text, bool bold = false, bool right = false, string brushKey = null) {
                var tb = new TextBlock {
                    Text = text, FontSize = 12,
                    Margin = new Thickness(0, 3, 10, 3),
                    TextWrapping = TextWrapping.Wrap,
                    FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
                    TextAlignment = right ? TextAlignment.Right : TextAlignment.Left
                };
                // SetResourceReference keeps each cell linked to the page resource, so ApplyTheme
                // replacing LabelForegroundBrush or ValueForegroundBrush recolours existing
                // summary cells.
                tb.SetResourceReference(TextBlock.ForegroundProperty, brushKey ?? "ValueForegroundBrush");
                Grid.SetRow(tb, row); Grid.SetColumn(tb, col);
                gridSummary.Children.Add(tb);
            }

            void Step(string item, DateTime? fromDate, DateTime? toDate,
                      string days, decimal? amount, bool bold = false) {
                gridSummary.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Cell(0, item, bold);
                Cell(1, fromDate.HasValue ? fromDate.Value.ToString("dd/MM/yyyy") : "");
                Cell(2, toDate.HasValue ? toDate.Value.ToString("dd/MM/yyyy") : "");
                Cell(3, days);
                // A null amount is shown as "—", and the amount cell is right-aligned.
                Cell(4, amount.HasValue ? amount.Value.ToString("N2") : "—", bold, true);
                row++;
            }
        }

        // ========================================================
        private void BtnCalculate_Click(object s, RoutedEventArgs e) { Reload(); }

        /// <summary>يعيد تحميل البيانات مع المحافظة على التحديد الجماعي إن وُجد.</summary>
        private void Reload() {
            // In bulk mode a reload recalculates every picked leave; otherwise the single filter
            // and the picker dates are used.
            if (_bulk.Count > 0) { LoadBulk(); return; }
            LoadData();
        }

        /// <summary>رابط يفتح اختياراً متعدداً من الإجازات المعتمدة.</summary>
        private void BulkPick_Click(object sender, MouseButtonEventArgs e) {
            // The dialog gets the same annual-type SQL fragment, so it lists the same kind of
            // leave. Cancel or an empty selection leaves the current mode untouched.
            var dlg = new Payroll3.LeaveBulkPickWindow(_language, _isDarkMode, AnnualTypeCond());
            try { dlg.Owner = Window.GetWindow(this); } catch { }
            if (dlg.ShowDialog() != true || dlg.Selected.Count == 0) return;
            _bulk = dlg.Selected;
            txtEmployeeFilter.Text = _language == 0 ? $"☑ {_bulk.Count} إجازة مختارة" : $"☑ {_bulk.Count} selected leaves";
            // The date pickers are disabled in bulk mode because each pick brings its own period.
            // ExitBulk enables them again.
            dpLastWorkingDate.IsEnabled = false;
            dpExpectedReturn.IsEnabled = false;
            LoadBulk();
        }

        /// <summary>العودة لوضع التحميل العادي (موظف واحد/إجازة واحدة).</summary>
        private void ExitBulk() {
            // Does nothing outside bulk mode. It resets only the list and the pickers; the filter
            // text and rows are left to the caller.
            if (_bulk.Count == 0) return;
            _bulk = new List<Payroll3.LeaveBulkPickWindow.PickItem>();
            dpLastWorkingDate.IsEnabled = true;
            dpExpectedReturn.IsEnabled = true;
        }

        /// <summary>يحسب تسوية كل إجازة مختارة ويُراكم الصفوف.</summary>
        private void LoadBulk() {
            // نحفظ الحالة لنستعيدها بعد التحميل
            string savedEmp = _empFilter, savedCode = _selectedLeaveCode;
            DateTime savedLw = _lastWorkingDate, savedEx = _expectedReturnDate;

            dgMain.ItemsSource = null;
            _allRows.Clear();
            // Append mode makes each LoadData keep earlier rows. The finally block restores the
            // single-mode filter, request code and dates even if a load throws.
            _appendMode = true;
            try {
                // Each pick sets the employee, the request code and the period derived from its
                // start and end, then LoadData adds that employee's row. An inactive employee adds
                // no row, so the row count can be lower than the pick count shown below.
                foreach (var pick in _bulk) {
                    _empFilter = pick.EmpCode;
                    _selectedLeaveCode = pick.Code;
                    _lastWorkingDate = pick.Start.Date.AddDays(-1);
                    _expectedReturnDate = pick.End.Date.AddDays(1);
                    LoadData();
                }
            } finally {
                _appendMode = false;
                _empFilter = savedEmp; _selectedLeaveCode = savedCode;
                _lastWorkingDate = savedLw; _expectedReturnDate = savedEx;
            }
            // LoadData has already set ItemsSource and the status for each pick. Both are replaced
            // here with the full list and a bulk message.
            dgMain.ItemsSource = _allRows.ToList();
            UpdateStats();
            UpdateStatus(_language == 0
                ? $"✓ تم حساب {_allRows.Count} من {_bulk.Count} إجازة مختارة — الحفظ والاعتماد يشملان كل الصفوف"
                : $"✓ Calculated {_allRows.Count} of {_bulk.Count} selected leaves — Save and Approve apply to all rows", true);
        }

        /// <summary>
        /// Draft and Approved differ in status, approver and approval date, and only approval marks
        /// overtime as paid.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e) { SaveSelected("Draft"); }

        private void BtnApprove_Click(object s, RoutedEventArgs e) { SaveSelected("Approved"); }

        private void BtnHelp_Click(object s, RoutedEventArgs e) {
            var w = new Windows.LeaveSettlementHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        // نفس طريقة التسوية النهائية لإغلاق الصفحة (تجنب استيراد namespace الـ main من الـ namespace payroll)
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }

        /// <summary>
        /// Inside the main window class named desktop, the page closes through CloseCurrentPage.
        /// Otherwise it detaches itself from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) {
            var win = Window.GetWindow(this);
            if (win is desktop d) { d.CloseCurrentPage(); return; }
            if (this.Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Bulk mode saves every loaded row regardless of grid selection; single mode saves only
        /// the selected row.
        /// </summary>
        private void SaveSelected(string status) {
            // الحفظ/الاعتماد يسريان على كل الإجازات المحمّلة (تحديد جماعي)
            if (_bulk.Count > 0) {
                int ok = 0, fail = 0;
                // Each SaveRow writes its own status, and the summary message below overwrites the
                // last of them.
                foreach (var r in _allRows.ToList()) {       // نسخة من القائمة
                    if (SaveRow(r, status)) ok++; else fail++;
                }
                UpdateStatus(_language == 0
                    ? $"{(status == "Approved" ? "✅ اعتُمدت" : "💾 حُفظت")} {ok} تسوية" + (fail > 0 ? $" — ⚠ تعذّر {fail}" : "")
                    : $"{(status == "Approved" ? "✅ Approved" : "💾 Saved")} {ok} settlement(s)" + (fail > 0 ? $" — ⚠ {fail} failed" : ""), fail == 0);
                // Settled leaves are pruned from the screen only when at least one save succeeded.
                if (ok > 0) LoadBulkAfterSave();
                return;
            }
            var r1 = dgMain.SelectedItem as LeaveSettlementRow;
            if (r1 == null) { UpdateStatus(_language == 0 ? "اختر موظف من القائمة" : "Select an employee", false); return; }
            SaveRow(r1, status);
        }

        /// <summary>بعد حفظ المختار: يستبعد من الشاشة كل الإجازات التي اتسوّت (حُفظت اليوم أو في حفظ سابق) ويحدّث الشاشة والرسالة.</summary>
        private void LoadBulkAfterSave() {
            // The key is emp_code|yyyy-MM-dd of the last working day. Only Approved and Paid count
            // as settled, so a draft save removes nothing. Picks are matched by their start minus
            // one day and rows by their own last working date. When no picks remain, bulk mode
            // ends. Errors are ignored and the screen stays as it was.
            try {
                var settled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT emp_code, CAST(last_working_date AS DATE) AS lw FROM leave_settlements
                                                                    WHERE ISNULL(is_deleted, 0) = 0 AND status IN ('Approved', 'Paid')");
                foreach (DataRow row in dt.Rows) if (row["lw"] != DBNull.Value)
                    settled.Add($"{row["emp_code"]}|{Convert.ToDateTime(row["lw"]):yyyy-MM-dd}");
                // الإجازة المختارة = قبل آخر يوم عمل مباشرة ⇒ المفتاح = يومها - 1
                _bulk = _bulk.Where(b => !settled.Contains($"{b.EmpCode}|{b.Start.Date.AddDays(-1):yyyy-MM-dd}")).ToList();
                _allRows.RemoveAll(r => settled.Contains($"{r.emp_code}|{r.last_working_date:yyyy-MM-dd}"));
                dgMain.ItemsSource = _allRows.ToList();
                UpdateStats();
                if (_bulk.Count == 0) {
                    ExitBulk();
                    txtEmployeeFilter.Text = _language == 0 ? "— كل الموظفين النشطين —" : "— All Active Employees —";
                } else
                    txtEmployeeFilter.Text = _language == 0 ? $"☑ {_bulk.Count} إجازة مختارة" : $"☑ {_bulk.Count} selected leaves";
            } catch { }
        }

        /// <summary>يعلّم الإضافي المعتمد في شهر آخر يوم عمل كمصروف في التسوية المعتمدة.</summary>
        private void MarkOvertimePaid(string empCode, DateTime lastWorking) {
            // Selects the overtime the settlement counted: approved, not yet applied, and dated in
            // the last working day's month, in both multiplier groups. The codes are read before
            // the update, because afterwards applied_to_payroll = 1 no longer matches this filter.
            try {
                string esc = empCode.Replace("'", "''");
                // payroll_month is stamped with the 28th of that month. UnmarkOvertimePaid finds
                // the entries by this same date, so the two must change together.
                string monthEnd = new DateTime(lastWorking.Year, lastWorking.Month, 28).ToString("yyyy-MM-dd");
                string where = $@"LTRIM(RTRIM(emp_id)) = N'{esc}' AND UPPER(LTRIM(RTRIM(ISNULL(status,'')))) = 'APPROVED'
                                  AND ISNULL(applied_to_payroll, 0) = 0
                                  AND YEAR(ot_date) = {lastWorking.Year} AND MONTH(ot_date) = {lastWorking.Month}";
                var codes = DatabaseHelper.ExecuteQuery($"SELECT ot_code FROM overtime_entries WHERE {where}");
                if (codes.Rows.Count == 0) return;
                DatabaseHelper.ExecuteNonQuery($@"UPDATE overtime_entries SET applied_to_payroll = 1, payroll_month = '{monthEnd}',
                    Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}' WHERE {where}");
                if (_syncService != null)
                    foreach (System.Data.DataRow c in codes.Rows) {
                        string ot = c["ot_code"]?.ToString() ?? "";
                        if (ot.Length == 0) continue;
                        var rowdt = DatabaseHelper.ExecuteQuery($"SELECT * FROM overtime_entries WHERE ot_code = N'{ot.Replace("'", "''")}'");
                        if (rowdt.Rows.Count == 0) continue;
                        var d = new Dictionary<string, object>();
                        // Id, Iding and pc_nm are left out of the sync payload, and the row is
                        // identified by ot_code.
                        foreach (DataColumn col in rowdt.Columns)
                            if (col.ColumnName != "Id" && col.ColumnName != "Iding" && col.ColumnName != "pc_nm")
                                d[col.ColumnName] = rowdt.Rows[0][col] == DBNull.Value ? null : rowdt.Rows[0][col];
                        _syncService.TrackUpdate("overtime_entries", 0, new Dictionary<string, object> { ["ot_code"] = ot }, d);
                    }
            } catch { }
        }

        // إلغاء اعتماد التسوية لموظف مسوّى واحد — يعود الإضافي الذي صُرف فيها إلى المسير
        private void BtnUnapprove_Click(object s, RoutedEventArgs e) {
            // Works on the selected row and finds its newest Approved or Paid settlement with the
            // same employee and last working date. Paid settlements are refused. If a payslip
            // whose period contains that day has leave_settle_days > 0, the user is told to unlock
            // payroll first. After confirmation the settlement is cancelled and synced, the
            // month's overtime is unmarked, and the grid row's status is updated in place.
            try {
                var r = dgMain.SelectedItem as LeaveSettlementRow;
                // A row without a last working date cannot be matched to a saved settlement.
                if (r == null || r.last_working_date == null) { UpdateStatus(_language == 0 ? "اختر موظف من القائمة" : "Select an employee", false); return; }

                string esc = r.emp_code.Replace("'", "''");
                DateTime lw = r.last_working_date.Value.Date;
                var settle = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 Id, settle_code, status FROM leave_settlements
                    WHERE emp_code = N'{esc}' AND ISNULL(is_deleted, 0) = 0 AND status IN ('Approved', 'Paid')
                      AND CAST(last_working_date AS DATE) = '{lw:yyyy-MM-dd}' ORDER BY Id DESC");
                if (settle.Rows.Count == 0) {
                    UpdateStatus(_language == 0 ? $"لا توجد تسوية معتمدة لهذا الموظف بآخر يوم عمل {lw:dd/MM/yyyy}" : $"No approved settlement for this employee with last working day {lw:dd/MM/yyyy}", false);
                    return;
                }
                string code = settle.Rows[0]["settle_code"]?.ToString() ?? "";
                if (string.Equals(settle.Rows[0]["status"]?.ToString(), "Paid", StringComparison.OrdinalIgnoreCase)) {
                    UpdateStatus(_language == 0 ? "التسوية " + code + " مدفوعة — لا يُلغى اعتمادها" : "Settlement " + code + " is paid — it cannot be cancelled", false);
                    return;
                }
                // المسير استبعد أيام التسوية في فترة آخر يوم عمل ⇒ يجب فك ترحيله أولاً
                int payrollLocks = 0;
                try {
                    payrollLocks = DatabaseHelper.ExecuteScalar<int>($@"SELECT COUNT(*) FROM payslips ps INNER JOIN pay_periods pp ON pp.code = ps.pay_period_id
                        WHERE ps.emp_id = N'{esc}' AND ISNULL(ps.is_deleted, 0) = 0 AND ISNULL(ps.leave_settle_days, 0) > 0
                          AND '{lw:yyyy-MM-dd}' BETWEEN CAST(pp.start_date AS DATE) AND CAST(pp.end_date AS DATE)");
                } catch { }
                // If the payslip check itself fails, the count stays 0 and cancelling continues.
                if (payrollLocks > 0) {
                    Tools.msgs.Show(_language == 0
                        ? "مسير الرواتب استبعد أيام هذه التسوية (" + code + ") بالفعل.\nفُكّ ترحيل المسير لهذه الفترة أولاً، ثم ألغِ الاعتماد، ثم أعد تشغيل المسير."
                        : "Payroll has already excluded the days of this settlement (" + code + ").\nUnlock the payroll for this period first, cancel the approval, then run the payroll again.");
                    return;
                }
                // Answering no returns with nothing changed.
                if (!msk_ask.Show(_language == 0
                        ? $"إلغاء اعتماد التسوية {code} للموظف {r.emp_name}؟\nيعود إضافى الشهر المصروف فيها إلى المسير، وتعود الإجازة متاحة للتسوية."
                        : $"Cancel approval of settlement {code} for {r.emp_name}?\nThe month's overtime paid in it returns to payroll, and the leave becomes available for settlement again.")) return;

                // approved_by is reset to 0 and approval_date cleared. With a status other than
                // Approved or Paid, the leave shows up again in PickApprovedLeave.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_settlements SET status = 'Cancelled', approved_by = 0, approval_date = NULL,
                    Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}' WHERE settle_code = N'{code.Replace("'", "''")}'");
                SyncRow("leave_settlements", "settle_code", code);
                UnmarkOvertimePaid(r.emp_code, lw);
                try { Work_Hub.Services.ActivityLog.Add("LEAVE_SETTLE_CANCEL", "leave_settlements", code, r.emp_code, ""); } catch { }
                r.status = "Cancelled";
                dgMain.Items.Refresh();
                UpdateStatus(_language == 0 ? "⊘ أُلغى اعتماد التسوية " + code : "⊘ Settlement " + code + " approval cancelled" , true);
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // يرجع إضافى الشهر المعلَّم في التسوية لحالة غير مصروف
        private void UnmarkOvertimePaid(string empCode, DateTime lastWorking) {
            // Matches entries that are applied and stamped with the 28th of the last working day's
            // month, with no status or ot_date condition. This returns to unpaid what
            // MarkOvertimePaid marked for that month. As there, the codes are read before the
            // update changes the match.
            try {
                string esc = empCode.Replace("'", "''");
                string monthEnd = new DateTime(lastWorking.Year, lastWorking.Month, 28).ToString("yyyy-MM-dd");
                string where = $@"LTRIM(RTRIM(emp_id)) = N'{esc}' AND ISNULL(applied_to_payroll, 0) = 1 AND CAST(payroll_month AS DATE) = '{monthEnd}'";
                var codes = DatabaseHelper.ExecuteQuery($"SELECT ot_code FROM overtime_entries WHERE {where}");
                if (codes.Rows.Count == 0) return;
                DatabaseHelper.ExecuteNonQuery($@"UPDATE overtime_entries SET applied_to_payroll = 0, payroll_month = NULL,
                    Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}' WHERE {where}");
                foreach (System.Data.DataRow c in codes.Rows) SyncRow("overtime_entries", "ot_code", c["ot_code"]?.ToString() ?? "");
            } catch { }
        }

        /// <summary>يرسل الصف المتغيّر إلى خدمة المزامنة كتحديث.</summary>
        private void SyncRow(string table, string keyCol, string key) {
            // Nothing is sent without a sync service or a key. The row is read back after the
            // write, and all columns except Id, Iding and pc_nm are sent keyed by keyCol with id
            // 0. Errors are ignored.
            if (_syncService == null || string.IsNullOrEmpty(key)) return;
            try {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM {table} WHERE {keyCol} = N'{key.Replace("'", "''")}'");
                if (dt.Rows.Count == 0) return;
                var d = new Dictionary<string, object>();
                foreach (DataColumn col in dt.Columns)
                    if (col.ColumnName != "Id" && col.ColumnName != "Iding" && col.ColumnName != "pc_nm")
                        d[col.ColumnName] = dt.Rows[0][col] == DBNull.Value ? null : dt.Rows[0][col];
                _syncService.TrackUpdate(table, 0, new Dictionary<string, object> { [keyCol] = key }, d);
            } catch { }
        }

        /// <summary>يحفظ صف واحد ويُرجع true عند النجاح — يستخدم في الحفظ الفردي وفي الجماعي.</summary>
        private bool SaveRow(LeaveSettlementRow row, string status) {
            // Every call inserts a new leave_settlements record and never updates an earlier
            // draft, so saving twice gives two records. The checks run first: an empty employee
            // code, then missing requested days in that mode.
            try {
                if (string.IsNullOrEmpty(row.emp_code)) { UpdateStatus(_language == 0 ? "كود الموظف فارغ" : "Empty emp code", false); return false; }
                if (RequestedDaysMissing(row)) return false;

                string esc = row.emp_code.Replace("'", "''");
                string lawC = (row.law_country ?? "QA").Replace("'", "''");
                string noteEsc = (row.note ?? "").Replace("'", "''");
                // The approval date is quoted local time for Approved and SQL NULL otherwise;
                // missing dates likewise become NULL.
                string approvalDate = status == "Approved" ? $"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" : "NULL";
                string joinDateSql = row.join_date.HasValue ? $"'{row.join_date.Value:yyyy-MM-dd}'" : "NULL";
                string lastRetSql = row.last_leave_returned.HasValue ? $"'{row.last_leave_returned.Value:yyyy-MM-dd}'" : "NULL";
                string lastWorkSql = row.last_working_date.HasValue ? $"'{row.last_working_date.Value:yyyy-MM-dd}'" : "NULL";
                string expRetSql = row.expected_return_date.HasValue ? $"'{row.expected_return_date.Value:yyyy-MM-dd}'" : "NULL";

                // Decimals are written with the invariant culture, so the SQL always gets '.' as
                // the decimal point whatever the UI culture.
                var ci = System.Globalization.CultureInfo.InvariantCulture;
                // GenerateSequentialCode gets the table, the column, the "LV-SET-" prefix, 5, and
                // the insert text containing @code. Its return value is used as the settlement
                // code in the sync payload and the messages. Requested days, overtime and
                // adjustment have no columns here; paid days reach the record only through note.
                string code = DatabaseHelper.GenerateSequentialCode("leave_settlements", "settle_code", "LV-SET-", 5,
                    $@"
                    INSERT INTO leave_settlements
                    (settle_code, emp_code, settle_date, join_date, last_leave_returned, last_working_date, expected_return_date,
                     service_days_in_period, basic_salary, total_allowances, gross_salary,
                     salary_days, month_days, salary_dues,
                     leave_days_per_year, accrued_leave_days, accrued_leave_amount,
                     deductions, total_dues, net_settlement,
                     law_country, note, status, approved_by, approval_date,
                     company_id, created_by, created_date, Iding, pc_nm)
                    VALUES
                    (@code, N'{esc}', GETDATE(), {joinDateSql}, {lastRetSql}, {lastWorkSql}, {expRetSql},
                     {row.service_days_in_period},
                     {row.basic_salary.ToString(ci)},
                     {row.total_allowances.ToString(ci)},
                     {row.gross_salary.ToString(ci)},
                     {row.salary_days}, {row.month_days},
                     {row.salary_dues.ToString(ci)},
                     {row.leave_days_per_year},
                     {row.accrued_leave_days.ToString(ci)},
                     {row.accrued_leave_amount.ToString(ci)},
                     {row.deductions.ToString(ci)},
                     {row.total_dues.ToString(ci)},
                     {row.net_settlement.ToString(ci)},
                     N'{lawC}', N'{noteEsc}', N'{status}',
                     {(status == "Approved" ? App.UserCode : 0)}, {approvalDate},
                     {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                if (_syncService != null) {
                    // The new record's Id is taken as the table's highest Id.
                    int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM leave_settlements");
                    var data = new {
                        settle_code = code, emp_code = row.emp_code,
                        settle_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        join_date = row.join_date?.ToString("yyyy-MM-dd") ?? "",
                        last_leave_returned = row.last_leave_returned?.ToString("yyyy-MM-dd") ?? "",
                        last_working_date = row.last_working_date?.ToString("yyyy-MM-dd") ?? "",
                        expected_return_date = row.expected_return_date?.ToString("yyyy-MM-dd") ?? "",
                        service_days_in_period = row.service_days_in_period,
                        basic_salary = row.basic_salary,
                        total_allowances = row.total_allowances,
                        gross_salary = row.gross_salary,
                        salary_days = row.salary_days, month_days = row.month_days,
                        salary_dues = row.salary_dues,
                        leave_days_per_year = row.leave_days_per_year,
                        accrued_leave_days = row.accrued_leave_days,
                        accrued_leave_amount = row.accrued_leave_amount,
                        deductions = row.deductions,
                        deduction_reason = row.deduction_reason ?? "",
                        total_dues = row.total_dues,
                        net_settlement = row.net_settlement,
                        law_country = row.law_country,
                        note = row.note ?? "",
                        status = status,
                        approved_by = status == "Approved" ? App.UserCode : 0,
                        approval_date = status == "Approved" ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : "",
                        Iding = "",
                        pc_nm = ""
                    };
                    // TrackInsert receives the inserted values plus deduction_reason, with dates
                    // as text, empty strings for missing dates, and Iding and pc_nm sent empty.
                    _syncService.TrackInsert("leave_settlements", newId, data);
                }

                // اعتماد التسوية يؤكد صرف الإضافي للموظف في ذلك الشهر ⇒ لا يُصرف ثانية في المسير
                if (status == "Approved" && (row.ot_not_amount + row.ot_fri_amount) != 0 && row.last_working_date.HasValue)
                    MarkOvertimePaid(row.emp_code, row.last_working_date.Value);

                UpdateStatus(_language == 0
                    ? (status == "Approved" ? "✅ تم اعتماد التسوية — كود " + code : "💾 تم الحفظ — كود " + code)
                    : (status == "Approved" ? "✅ Approved — " + code : "💾 Saved — " + code), true);
                return true;
            } catch (Exception ex) { UpdateStatus(ex.Message, false); return false; }
        }

        // ========================================================
        /// <summary>بعد تعديل خلية يُعاد حساب الصف كله.</summary>
        private void DgMain_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e) {
            // Cancelled edits are ignored. Editing the requested-days column sets
            // requested_days_edited, so ApplyRequestedDays stops replacing the value.
            if (e.EditAction != DataGridEditAction.Commit) return;
            if (!(e.Row.Item is LeaveSettlementRow row)) return;
            if (ReferenceEquals(e.Column, colRequestedDays)) row.requested_days_edited = true;   // تعديل يدوي: الأيام المدخلة هي المصروفة
            // The work is queued at Background priority because CellEditEnding fires before the
            // edited value is written to the row. When the queued action runs, the two CommitEdit
            // calls push the value through, and only then is the row recalculated.
            Dispatcher.BeginInvoke(new Action(() => {
                try {
                    // نثبت قيمة الخلية في بيانات الصف أولاً ثم نعيد الحساب (لا تضيع قيمة المستخدم)
                    try { dgMain.CommitEdit(); } catch { }
                    try { dgMain.CommitEdit(DataGridEditingUnit.Row, true); } catch { }
                    RecalculateRow(row);
                    dgMain.Items.Refresh();
                    UpdateStats();
                    // This is only a warning. The full earned amount stays in place, because
                    // ApplyRequestedDays caps only requests smaller than the balance.
                    if (_payRequestedOnly && row.requested_days > row.accrued_leave_days)
                        UpdateStatus(_language == 0
                            ? "الأيام المطلوبة أكبر من الرصيد — تُصرف قيمة الرصيد المتاح فقط"
                            : "Requested days exceed the balance — only the available balance is paid", false);
                } catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Button.Tag carries the row. The picked date replaces the row's value and
        /// RecalcAndRefresh runs; the popup reports only set dates, so no null arrives here.
        /// </summary>
        private void DateBtn_LastLeave_Click(object sender, RoutedEventArgs e) {
            // زر التاريخ يفتح تقويماً منبثقاً
            if (sender is Button b && b.Tag is LeaveSettlementRow row)
                ShowDatePopup(b, row.last_leave_returned, picked => {
                    row.last_leave_returned = picked;
                    RecalcAndRefresh(row);
                });
        }

        private void DateBtn_LastWorking_Click(object sender, RoutedEventArgs e) {
            if (sender is Button b && b.Tag is LeaveSettlementRow row)
                ShowDatePopup(b, row.last_working_date, picked => {
                    row.last_working_date = picked;
                    RecalcAndRefresh(row);
                });
        }

        /// <summary>
        /// Deferred to Background priority, so the recalculation runs after the popup has closed
        /// and the current event has finished.
        /// </summary>
        private void RecalcAndRefresh(LeaveSettlementRow row) {
            Dispatcher.BeginInvoke(new Action(() => {
                try {
                    RecalculateRow(row);
                    dgMain.Items.Refresh();
                    UpdateStats();
                } catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }), DispatcherPriority.Background);
        }

        /// <summary>تقويم مصغّر في بوب أب تحت الزر، يغلق عند اختيار تاريخ.</summary>
        private void ShowDatePopup(FrameworkElement anchor, DateTime? current, Action<DateTime?> onPicked) {
            // Creates a new Calendar popup under the anchor on each click, and it opens as soon as
            // it is created. StaysOpen = false closes it on an outside click without calling
            // onPicked.
            var cal = new System.Windows.Controls.Calendar { SelectedDate = current, DisplayDate = current ?? DateTime.Today };
            cal.FlowDirection = FlowDirection.LeftToRight;   // التقويم نفسه باللاتيني دائماً (تواريخ DD/MM/YYYY)
            cal.Background = _isDarkMode ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"))
                                         : Brushes.White;
            cal.Foreground = _isDarkMode ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E2E8F0"))
                                         : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
            var holder = new Border {
                BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1")),
                BorderThickness = new Thickness(1),
                Background = cal.Background,
                Child = cal,
                Effect = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 2, Opacity = 0.2 }
            };
            var popup = new System.Windows.Controls.Primitives.Popup {
                Child = holder, PlacementTarget = anchor,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                StaysOpen = false, AllowsTransparency = true, IsOpen = true
            };
            // Only a set date closes the popup and calls back.
            cal.SelectedDatesChanged += (_, __) => {
                if (cal.SelectedDate.HasValue) { popup.IsOpen = false; onPicked(cal.SelectedDate); }
            };
        }

        /// <summary>
        /// Recomputes one row from its own fields, reusing the emergency and unaccrued days from
        /// the load; only overtime is queried again. Rows missing either date are left untouched.
        /// The order is service, wages, overtime, earned days, leave amount, requested-day cap,
        /// wage exclusion, totals. ApplyIncludeSalary must come after wages and overtime, since
        /// those are recomputed unconditionally first.
        /// </summary>
        private void RecalculateRow(LeaveSettlementRow row) {
            if (!row.last_leave_returned.HasValue || !row.last_working_date.HasValue) return;
            int service = (int)Math.Max(0, (row.last_working_date.Value - row.last_leave_returned.Value).TotalDays + 1 - row.emergency_days);
            row.service_days_in_period = service;

            // أجر أيام العمل = (الأساسي + البدلات) × يوم آخر يوم عمل ÷ أيام الشهر الفعلية
            int salDays = row.last_working_date.Value.Day;
            int monthDaysDef = DateTime.DaysInMonth(row.last_working_date.Value.Year, row.last_working_date.Value.Month);
            row.salary_days = salDays;
            row.month_days = monthDaysDef;
            // Gross is rebuilt from basic and allowances before the wages use it.
            row.gross_salary = row.basic_salary + row.total_allowances;
            row.salary_dues = monthDaysDef > 0 ? Math.Round(row.gross_salary * salDays / monthDaysDef, 2) : 0;

            // الإضافي (شهر آخر يوم عمل) يُعاد حسابه مع كل تعديل
            try {
                // Uses the same filter as the load: approved overtime in the last working day's
                // month not yet applied. A query error keeps the previous values.
                string escOt = (row.emp_code ?? "").Replace("'", "''");
                string d = row.last_working_date.Value.ToString("yyyy-MM-dd");
                string where = $@"FROM overtime_entries
                                   WHERE LTRIM(RTRIM(emp_id)) = N'{escOt}'
                                     AND UPPER(LTRIM(RTRIM(ISNULL(status,'')))) = 'APPROVED'
                                     AND ISNULL(applied_to_payroll, 0) = 0   -- إضافى صرفه المسير أو تسوية سابقة لا يُصرف ثانية
                                   AND YEAR(ot_date) = YEAR('{d}') AND MONTH(ot_date) = MONTH('{d}')";
                row.ot_not_hours = DatabaseHelper.ExecuteScalar<decimal>($"SELECT ISNULL(SUM(total_hours),0) {where} AND ISNULL(multiplier,1.0) < 1.5");
                row.ot_not_amount = DatabaseHelper.ExecuteScalar<decimal>($"SELECT ISNULL(SUM(ot_amount),0) {where} AND ISNULL(multiplier,1.0) < 1.5");
                row.ot_fri_hours = DatabaseHelper.ExecuteScalar<decimal>($"SELECT ISNULL(SUM(total_hours),0) {where} AND ISNULL(multiplier,1.0) >= 1.5");
                row.ot_fri_amount = DatabaseHelper.ExecuteScalar<decimal>($"SELECT ISNULL(SUM(ot_amount),0) {where} AND ISNULL(multiplier,1.0) >= 1.5");
            } catch { }

            // الشريحتان حسب وقت الاستحقاق وقانون عمل الموظف (مصر = 10 سنوات، غيرها = 5).
            // الفترة المختلطة تُجزّأ بالأيام — لا تُطبّق الشريحة الثانية بأثر رجعي.
            double yearsOfService = row.join_date.HasValue ? (row.last_working_date.Value - row.join_date.Value).TotalDays / 365.0 : 0;
            string empLaw = (row.law_country ?? "QA").ToUpperInvariant();
            int tierTier1Days = EOSCalculator.GetAnnualLeaveDays(empLaw, 0, "Default");
            int tierTier2Days = EOSCalculator.GetAnnualLeaveDays(empLaw, 99, "Default");
            decimal accrued;

            // Unlike LoadData, the tier split here needs a hire date. Without one, the last branch
            // asks GetAnnualLeaveDays for the rate at yearsOfService, which is 0 when there is no
            // hire date.
            if (row.leave_days_override > 0) {
                // أيام الاستحقاق المخصصة للموظف — قيمة ثابتة، لا شرائح
                row.leave_days_per_year = (int)Math.Round(row.leave_days_override);
                accrued = (decimal)(service * row.leave_days_override / 365);
            } else if (row.join_date.HasValue && tierTier1Days != tierTier2Days) {
                //   الرجعة بعد الحاجز (سنوات الشريحة + الأيام غير المستحقة + 1) ⇒ كل أيام الخدمة في الشريحة الثانية
                //   آخر يوم عمل قبل الحاجز ⇒ كل أيام الخدمة في الشريحة الأولى
                //   الفترة مختلطة ⇒ تجزئة بالأيام
                int eosTier = empLaw == "EG" ? 10 : 5;
                // The threshold matches LoadData: hire date plus tier years plus unaccrued days
                // plus one.
                DateTime threshold = row.join_date.Value.AddYears(eosTier).AddDays(row.unaccrued_days + 1);
                if (row.last_leave_returned.Value >= threshold) {
                    row.leave_days_per_year = tierTier2Days;
                    accrued = (decimal)(service * tierTier2Days / 365.0);
                } else if (row.last_working_date.Value <= threshold) {
                    row.leave_days_per_year = tierTier1Days;
                    accrued = (decimal)(service * tierTier1Days / 365.0);
                } else {
                    double days1 = (threshold - row.last_leave_returned.Value).TotalDays;   // فترة الشريحة الأولى
                    double days2 = (row.last_working_date.Value - threshold).TotalDays + 1;  // فترة الشريحة الثانية
                    days1 -= row.emergency_days;
                    if (days1 < 0) { days2 += days1; days1 = 0; }
                    row.leave_days_per_year = tierTier2Days;
                    accrued = (decimal)((days1 * tierTier1Days + days2 * tierTier2Days) / 365.0);
                }
            } else {
                row.leave_days_per_year = EOSCalculator.GetAnnualLeaveDays(row.law_country, yearsOfService, "Default");
                accrued = (decimal)(service * row.leave_days_per_year / 365.0);
            }
            row.accrued_leave_days = Math.Round(accrued, 2);

            row.accrued_leave_amount = EOSCalculator.LeaveAmount(row.basic_salary, accrued);
            ApplyRequestedDays(row, accrued);   // صرف الأيام المطلوبة فقط (إعداد شركة)
            ApplyIncludeSalary(row);
            // adjustment_amount is included here, unlike at load where it is 0. Deductions come
            // from the row, so grid edits apply.
            row.total_dues = row.salary_dues + row.ot_not_amount + row.ot_fri_amount
                           + row.adjustment_amount + row.accrued_leave_amount;
            row.net_settlement = row.total_dues - row.deductions;
        }

        // ========================================================
        private void PrintFinalSettlementReport(LeaveSettlementRow row) {
            // Fills one Data object from the row and hands it to the preview through the static
            // FinalSettlementReport.Current, so Current must be set before PrintPreviewWindow
            // opens. LeavePerYear falls back to 21 when the row has 0, and ExitType to "Annual
            // Leave" when there is no type name.
            var d = new global::Reports.FinalSettlementReport.Data {
                IsLeave = true,
                EmpName = row.emp_name ?? "",
                Currency = RegionalHelper.CurrencyCode ?? "QAR",
                JoinDate = row.join_date,
                LeavingDate = row.last_working_date,                          // آخر يوم عمل
                Basic = row.basic_salary,
                ExitType = string.IsNullOrWhiteSpace(row.leave_type_name) ? "Annual Leave" : row.leave_type_name,
                LeavePerYear = row.leave_days_per_year > 0 ? row.leave_days_per_year : 21
            };
            global::Reports.FinalSettlementReport.FillEmployee(d, row.emp_code ?? "", _language);
            // The header warning goes to the status line, and printing continues.
            if (d.Header != null && d.Header.Warning.Length > 0) UpdateStatus(d.Header.Warning, false);

            // قسم الإجازة — كل التفاصيل من نفس الحساب (من وإلى + الاستحقاقات)
            d.LeaveFrom = row.last_leave_returned ?? row.join_date;              // بعد آخر إجازة
            d.LeaveTo = row.last_working_date;                                    // حتى آخر يوم عمل
            d.LeaveUnpaidDays = (decimal)row.emergency_days;                      // طارئة — خارج الاستحقاق
            // The balance and the leave-salary line use the paid days when capped and the earned
            // days otherwise; the amount is the row's leave amount either way.
            decimal balance = row.requested_capped ? row.paid_leave_days : row.accrued_leave_days;   // الأيام المصروفة فعلاً
            d.LeaveBalanceDays = balance;
            d.LeaveConsumedDays = 0;
            d.LeaveAmount = row.accrued_leave_amount;

            // قسم الراتب — الأساسي = الأساسي × الأيام ÷ أيام الشهر، والباقي = بدلات
            decimal salaryBasic = row.month_days > 0 ? Math.Round(row.basic_salary * row.salary_days / row.month_days, 2) : 0;
            // Wages are split into basic and allowance parts. Gross 6000 with basic 4000 over 10
            // of 30 days gives wages 2000, basic 1333.33 and allowances 666.67. When wages were
            // excluded (0), the basic part is forced to 0 so no negative allowance line appears.
            if (row.salary_dues == 0) salaryBasic = 0;
            // The salary period runs from the first of the last working day's month to that day.
            d.SalaryFrom = row.last_working_date.HasValue ? new DateTime(row.last_working_date.Value.Year, row.last_working_date.Value.Month, 1) : (DateTime?)null;
            d.SalaryTo = row.last_working_date;
            d.SalaryBasicPart = salaryBasic;
            d.SalaryAllowPart = row.salary_dues - salaryBasic;
            if (salaryBasic != 0) d.Earnings.Add(($"Basic Salary ({row.salary_days} days)", salaryBasic));
            if (row.salary_dues - salaryBasic != 0) d.Earnings.Add(($"Allowances ({row.salary_days} days)", row.salary_dues - salaryBasic));
            if (row.ot_not_amount != 0) d.Earnings.Add(($"Overtime - Normal ({row.ot_not_hours:0.#} hrs)", row.ot_not_amount));
            if (row.ot_fri_amount != 0) d.Earnings.Add(($"Overtime - Holiday ({row.ot_fri_hours:0.#} hrs)", row.ot_fri_amount));
            if (row.adjustment_amount != 0) d.Earnings.Add(("Adjustment" + (string.IsNullOrWhiteSpace(row.adjustment_reason) ? "" : " - " + row.adjustment_reason), row.adjustment_amount));
            // The leave-salary line is added unconditionally, even when its amount is 0.
            d.Earnings.Add(($"Leave Salary ({balance:0.##} days)", row.accrued_leave_amount));
            if (row.deductions != 0) d.Deductions.Add((string.IsNullOrWhiteSpace(row.deduction_reason) ? "Other Deduction" : row.deduction_reason, row.deductions));
            if (row.requested_capped)
                d.Note = $"Paid {row.paid_leave_days:0.##} of {row.accrued_leave_days:N2} eligible leave days; remaining balance {row.remaining_leave_days:N2} days.";

            global::Reports.FinalSettlementReport.Current = d;
            App.ReportName = txtPageTitle.Text;
            var win = new Tools.PrintPreviewWindow("FinalSettlement", txtPageTitle.Text);
            win.ApplyTheme(_isDarkMode);
            win.ShowDialog();
        }

        /// <summary>
        /// Prints the selected row, or the first row when none is selected. Header data is read
        /// first. Then the general final-settlement form is used when enabled; otherwise the static
        /// SettlementForms fields are filled for the "SettlementForms" preview. Those fields are
        /// static, so every one the form uses is set on each print, which is why the unused
        /// second-tier fields are blanked.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e) {
            try {
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // طباعة التسوية المختارة، وإلا الأولى
                var selRow = dgMain.SelectedItem as LeaveSettlementRow;
                var r = selRow ?? _allRows[0];
                if (RequestedDaysMissing(r)) return;

                // حساب بيانات الرأس من الـ DB
                string dept = "", desig = "", sponsor = "", wps = "", iban = "";
                try {
                    string empEsc = (r.emp_code ?? "").Replace("'", "''");
                    string lbl = _language == 0 ? "aname" : "ename";
                    var dt = DatabaseHelper.ExecuteQuery($@"
                        SELECT  ISNULL((SELECT TOP 1 {lbl} FROM departments    WHERE code = e.dept_id), '')      AS dept,
                                ISNULL((SELECT TOP 1 {lbl} FROM job_titles     WHERE code = e.job_title_id), '') AS desig,
                                ISNULL((SELECT TOP 1 {lbl} FROM sponsors       WHERE code = e.sponsor_id), '')   AS sponsor,
                                ISNULL(e.eid_wps,'') AS wps, ISNULL(e.iban,'') AS iban
                        FROM employees e WHERE e.emp_code = N'{empEsc}'");
                    if (dt.Rows.Count > 0) {
                        dept = dt.Rows[0]["dept"]?.ToString() ?? "";
                        desig = dt.Rows[0]["desig"]?.ToString() ?? "";
                        sponsor = dt.Rows[0]["sponsor"]?.ToString() ?? "";
                        wps = dt.Rows[0]["wps"]?.ToString() ?? "";
                        iban = dt.Rows[0]["iban"]?.ToString() ?? "";
                    }
                } catch { }

                // نموذج التسوية العام إن كان مفعلاً
                if (global::Reports.FinalSettlementReport.Enabled) { PrintFinalSettlementReport(r); return; }

                // A header warning is shown, and printing continues.
                var headerInfo = global::Reports.SettlementForms.UseHeaderFor(r.emp_code ?? "");
                if (headerInfo.Warning.Length > 0) UpdateStatus(headerInfo.Warning, false);

                // The settlement date is today. The leave and salary boxes are ticked, and the
                // final-settlement box is "_".
                global::Reports.SettlementForms.settle_date = DateTime.Today.ToString("dd-MMM-yy");
                global::Reports.SettlementForms.chk_leave = "✓";
                global::Reports.SettlementForms.chk_salary = "✓";
                global::Reports.SettlementForms.chk_final = "_";

                // بيانات الموظف
                global::Reports.SettlementForms.emp_no = r.emp_code ?? "";
                global::Reports.SettlementForms.emp_name = r.emp_name ?? "";
                global::Reports.SettlementForms.dept = dept;
                global::Reports.SettlementForms.designation = desig;
                global::Reports.SettlementForms.sponsor = sponsor;
                global::Reports.SettlementForms.wps = wps;
                global::Reports.SettlementForms.join_date = r.join_date?.ToString("dd/MMM/yyyy") ?? "";
                global::Reports.SettlementForms.iban = iban;

                // الفترة
                global::Reports.SettlementForms.last_returned = r.last_leave_returned?.ToString("dd/MMM/yyyy") ?? "";
                global::Reports.SettlementForms.last_working = r.last_working_date?.ToString("dd/MMM/yyyy") ?? "";
                global::Reports.SettlementForms.total_days_worked = r.service_days_in_period.ToString("N0") + " Days";

                // حساب غير مستحق = تراكمي (Σ جميع سجلات الموظف)
                decimal cumulativeUnaccrued = 0;
                // Unlike the load, this sums over_vacation_days per series over the whole history
                // with no date limit. A query error leaves 0.
                try {
                    string empEsc = (r.emp_code ?? "").Replace("'", "''");
                    cumulativeUnaccrued = DatabaseHelper.ExecuteScalar<decimal>($@"SELECT ISNULL(SUM(ov),0) FROM (
                        SELECT series_label, MAX(ISNULL(over_vacation_days,0)) AS ov
                        FROM leave_history
                        WHERE emp_code = N'{empEsc}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                        GROUP BY series_label) t");
                } catch { }

                // Total Worked Days = آخر يوم عمل - تاريخ التعيين + 1 - الأيام غير المستحقة التراكمية
                int totalWorked = (r.join_date.HasValue && r.last_working_date.HasValue)
                    ? (int)(( r.last_working_date.Value - r.join_date.Value ).TotalDays + 1 - (double)cumulativeUnaccrued)
                    : 0;
                // Example: 1000 days from hire to last working day inclusive, minus 35 unaccrued,
                // gives 965 days, and 965 / 365 ≈ 2.64 years.
                double workedYears = totalWorked / 365.0;

                global::Reports.SettlementForms.accrued_days = r.accrued_leave_days.ToString("N2");
                global::Reports.SettlementForms.basic_salary = r.basic_salary.ToString("N2");
                global::Reports.SettlementForms.total_allowances = r.total_allowances.ToString("N2");
                global::Reports.SettlementForms.gross_salary = r.gross_salary.ToString("N2");
                global::Reports.SettlementForms.leave_per_year = r.leave_days_per_year.ToString();
                // خانة «استحقاق اجازة/سنه» بالنموذج تظل ثابتة 21 — الاستحقاق
                // الحقيقي يظهر في مبلغ الإجازة ومعادلة الملخص.
                global::Reports.SettlementForms.eos_per_year = "21";
                global::Reports.SettlementForms.unaccrued = cumulativeUnaccrued.ToString("N2");
                global::Reports.SettlementForms.unaccrued_em = r.emergency_days.ToString("N2");
                global::Reports.SettlementForms.total_worked_days = totalWorked.ToString("N0") + " Days";
                global::Reports.SettlementForms.accrued_days_eos = "0";   // الاستحقاق كله للإجازة — نهاية الخدمة لا تُحسب
                global::Reports.SettlementForms.total_worked_years = workedYears.ToString("N2") + " Year";

                // الراتب
                global::Reports.SettlementForms.a_month = r.last_working_date?.ToString("MMM.yyyy") ?? "";
                global::Reports.SettlementForms.a_gross = r.gross_salary.ToString("N2");
                global::Reports.SettlementForms.a_days = r.salary_days.ToString();
                global::Reports.SettlementForms.a_amount = r.salary_dues.ToString("N2");
                global::Reports.SettlementForms.a_ot_not_hours = r.ot_not_hours.ToString("N1");
                // Overtime amounts print as "-" when zero or negative.
                global::Reports.SettlementForms.a_ot_not_amount = r.ot_not_amount > 0 ? r.ot_not_amount.ToString("N2") : "-";
                global::Reports.SettlementForms.a_ot_fri_hours = r.ot_fri_hours.ToString("N1");
                global::Reports.SettlementForms.a_ot_fri_amount = r.ot_fri_amount > 0 ? r.ot_fri_amount.ToString("N2") : "-";
                global::Reports.SettlementForms.a_adj_reason = r.adjustment_reason ?? "";
                global::Reports.SettlementForms.a_adj_amount = r.adjustment_amount.ToString("N2");

                // ====== تقسيم أيام الإجازة إلى بندين ======
                // الفترة تقع على شريحتين: قبل حاجز سنوات الخدمة وبعده.
                // البند الثاني يظهر فقط لو فيه حاجز فعلي داخل الفترة وللموظف شريحتان مختلفتان.
                string empLaw = (r.law_country ?? "QA").ToUpperInvariant();
                // A second leave line appears only when there is no per-employee override, a hire
                // date exists, the two tier rates differ, no requested-days cap applied, and the
                // threshold falls strictly inside the period. The split mirrors LoadData, with
                // emergency days taken from the first part first.
                bool hasSecondTier = false;
                int tTier1Days = EOSCalculator.GetAnnualLeaveDays(empLaw, 0, "Default");
                int tTier2Days = EOSCalculator.GetAnnualLeaveDays(empLaw, 99, "Default");
                // أيام/سنة مخصصة للموظف = استحقاق موحد ⇒ بند واحد
                if (r.leave_days_override <= 0) {
                    int threshold = empLaw == "EG" ? 10 : 5;
                    if (r.join_date.HasValue && tTier1Days != tTier2Days && !r.requested_capped) {
                    DateTime yearlyBarDate = r.join_date.Value.AddYears(threshold);
                    DateTime bar = yearlyBarDate.AddDays(r.unaccrued_days + 1);
                    if (r.last_leave_returned.HasValue && r.last_working_date.HasValue
                        && r.last_leave_returned.Value < bar && r.last_working_date.Value > bar) {
                        hasSecondTier = true;
                        DateTime barEnd = bar;
                        double days1 = (barEnd - r.last_leave_returned.Value).TotalDays - r.emergency_days;
                        double days2 = (r.last_working_date.Value - barEnd).TotalDays + 1;
                        if (days1 < 0) { days2 += days1; days1 = 0; }
                        // Each part is rounded to 2 places and priced separately with LeaveAmount.
                        // The first line ends the day before the threshold, and the second starts
                        // on it.
                        decimal amt1 = (decimal)Math.Round(days1 * tTier1Days / 365.0, 2);
                        decimal amt2 = (decimal)Math.Round(days2 * tTier2Days / 365.0, 2);
                        decimal salAmt1 = EOSCalculator.LeaveAmount(r.basic_salary, amt1);
                        decimal salAmt2 = EOSCalculator.LeaveAmount(r.basic_salary, amt2);

                        global::Reports.SettlementForms.b_from = r.last_leave_returned.Value.ToString("dd/MMM/yyyy");
                        global::Reports.SettlementForms.b_to = barEnd.AddDays(-1).ToString("dd/MMM/yyyy");
                        global::Reports.SettlementForms.b_basic = r.basic_salary.ToString("N2") + $" @{tTier1Days}";
                        global::Reports.SettlementForms.b_days = amt1.ToString("N2");
                        global::Reports.SettlementForms.b_amount = salAmt1.ToString("N2");
                        global::Reports.SettlementForms.b2_from = barEnd.ToString("dd/MMM/yyyy");
                        global::Reports.SettlementForms.b2_to = r.last_working_date.Value.ToString("dd/MMM/yyyy");
                        global::Reports.SettlementForms.b2_basic = r.basic_salary.ToString("N2") + $" @{tTier2Days}";
                        global::Reports.SettlementForms.b2_days = amt2.ToString("N2");
                        global::Reports.SettlementForms.b2_amount = salAmt2.ToString("N2");
                    }
                }
                }   // override <= 0
                // One line covers the whole period with the paid or earned days and the row's
                // leave amount, and all b2 fields are cleared.
                if (!hasSecondTier) {
                    // مدة واحدة: يُحسب في البند الأول، والثاني يبقى فارغاً
                    global::Reports.SettlementForms.b_from = r.last_leave_returned?.ToString("dd/MMM/yyyy") ?? "";
                    global::Reports.SettlementForms.b_to = r.last_working_date?.ToString("dd/MMM/yyyy") ?? "";
                    global::Reports.SettlementForms.b_basic = r.basic_salary.ToString("N2");
                    global::Reports.SettlementForms.b_days = (r.requested_capped ? r.paid_leave_days : r.accrued_leave_days).ToString("N2");   // الأيام المصروفة فعلاً
                    global::Reports.SettlementForms.b_amount = r.accrued_leave_amount.ToString("N2");
                    global::Reports.SettlementForms.b2_from = "";
                    global::Reports.SettlementForms.b2_to = "";
                    global::Reports.SettlementForms.b2_basic = "";
                    global::Reports.SettlementForms.b2_days = "";
                    global::Reports.SettlementForms.b2_amount = "";
                }

                // The third block is left empty, with "—" as its amount.
                global::Reports.SettlementForms.c_from = "";
                global::Reports.SettlementForms.c_to = "";
                global::Reports.SettlementForms.c_amount = "—";

                global::Reports.SettlementForms.total_dues = r.total_dues.ToString("N2");
                global::Reports.SettlementForms.deductions = r.deductions.ToString("N2");
                global::Reports.SettlementForms.deductions_detail = "";
                // final_dues shows the net with no decimals, while total_dues and deductions keep
                // two.
                global::Reports.SettlementForms.final_dues = r.net_settlement.ToString("N0");
                global::Reports.SettlementForms.currency = RegionalHelper.CurrencyCode ?? "QAR";
                global::Reports.SettlementForms.in_words = _NumberToWords(r.net_settlement) + " Only";
                global::Reports.SettlementForms.remarks = "";

                App.ReportName = txtPageTitle.Text;
                // معاينة طباعة عادية مثل كل الشاشات
                var printWin = new Tools.PrintPreviewWindow("SettlementForms", txtPageTitle.Text);
                printWin.ApplyTheme(_isDarkMode);
                printWin.ShowDialog();
            } catch (Exception ex) {
                UpdateStatus(ex.Message, false);
            }
        }

        // Number to words (simple)
        private static readonly string[] _NUnits = { "", "ONE", "TWO", "THREE", "FOUR", "FIVE", "SIX", "SEVEN", "EIGHT", "NINE", "TEN",
            "ELEVEN", "TWELVE", "THIRTEEN", "FOURTEEN", "FIFTEEN", "SIXTEEN", "SEVENTEEN", "EIGHTEEN", "NINETEEN" };
        /// <summary>
        /// The index is the tens digit. Entries 0 and 1 are empty because numbers below 20 use
        /// _NUnits.
        /// </summary>
        private static readonly string[] _NTens = { "", "", "TWENTY", "THIRTY", "FORTY", "FIFTY", "SIXTY", "SEVENTY", "EIGHTY", "NINETY" };
        /// <summary>
        /// Rounds to a whole number with Math.Round's to-even rule, so 1250.6 becomes 1251, giving
        /// "ONE THOUSAND TWO HUNDRED FIFTY ONE". Negatives get "MINUS ", and anything that rounds
        /// to 0 gives "ZERO".
        /// </summary>
        private static string _NumberToWords(decimal number) {
            if (number == 0) return "ZERO";
            long n = (long)Math.Round(number);
            string result = n == 0 ? "ZERO" : n < 0 ? "MINUS " + _NTW(-n) : _NTW(n);
            return result.ToUpper().Trim();
        }
        /// <summary>
        /// Recursive. 1251 splits into _NTW(1) + " THOUSAND" + " " + _NTW(251), and 251 into "TWO
        /// HUNDRED" + " " + "FIFTY ONE". A 0 remainder returns empty, so round numbers get no
        /// trailing word. A billion or more comes back as digits.
        /// </summary>
        private static string _NTW(long n) {
            if (n == 0) return "";
            if (n < 20) return _NUnits[n];
            if (n < 100) return _NTens[n / 10] + (n % 10 > 0 ? " " + _NUnits[n % 10] : "");
            if (n < 1000) return _NUnits[n / 100] + " HUNDRED" + (n % 100 > 0 ? " " + _NTW(n % 100) : "");
            if (n < 1000000) return _NTW(n / 1000) + " THOUSAND" + (n % 1000 > 0 ? " " + _NTW(n % 1000) : "");
            if (n < 1000000000) return _NTW(n / 1000000) + " MILLION" + (n % 1000000 > 0 ? " " + _NTW(n % 1000000) : "");
            return n.ToString();
        }
        /// <summary>
        /// Sets every visible label, header, button and tooltip for the current language, and flips
        /// FlowDirection to right-to-left for language 0. The filter text is reset only when no
        /// employee is selected.
        /// </summary>
        private void ApplyLanguage() {
            if (_language == 0) {
                txtPageTitle.Text = "تسوية الإجازة";
                txtPageSubtitle.Text = "حساب مستحقات الموظف عند الذهاب في إجازة سنوية";
                lblEmployeeFilter.Text = "الموظف";
                lblLastWorking.Text = "تاريخ بداية الإجازة";
                lnkBulkPick.Text = "☑ اختيار من الإجازات المعتمدة";
                lblExpectedReturn.Text = "تاريخ نهاية الإجازة";
                btnCalculate.Content = "احسب التسوية";
                btnSave.Content = "حفظ كمسودة";
                btnApprove.Content = "اعتماد";
                btnUnapprove.Content = "إلغاء الاعتماد";
                btnPrint.Content = "طباعة";
                lblTotalCount.Text = "إجمالي السجلات:";
                lblGridTitle.Text = "قائمة الموظفين والتسويات المحسوبة";
                colCode.Header = "الكود"; colName.Header = "الاسم";
                colJoinDate.Header = "تاريخ التعيين";
                colLastLeave.Header = "آخر رجوع من إجازة"; colLastWorking.Header = "آخر يوم عمل";
                colBasic.Header = "الأساسي"; colAllowances.Header = "البدلات"; colSalaryDues.Header = "راتب آخر فترة";
                colOtAmount.Header = "إضافي";
                colAdjustment.Header = "بونص/تعديل";
                colEmergencyDays.Header = "أيام طوارئ"; colUnaccruedDays.Header = "أيام غير مستحقة";
                colAccruedDays.Header = "أيام الإجازة";
                colRequestedDays.Header = "الأيام المطلوبة"; colRemainingDays.Header = "الرصيد المتبقي";
                chkPayRequestedOnly.Content = "صرف الأيام المطلوبة فقط (للشركة)";
                chkLlrFromHistory.Content = "آخر رجوع من سجل الإجازات أيضًا (للشركة)";
                chkLlrFromHistory.ToolTip = "عند التفعيل يُؤخذ «آخر رجوع من إجازة» من الأحدث بين طلبات الإجازة المعتمدة وسجل الإجازات المستورد (لا تُحتسب الإجازات الطارئة ولا الإجازات بدون أجر).\nالتسويات المحفوظة سابقًا لا تتغير إلا بإعادة حفظها.";
                chkDailyRate365.Content = "اليومية = الأساسي × 12 ÷ 365 (للشركة)";
                chkIncludeSalary.Content = "إضافة أجر أيام العمل للإجازة";
                chkPayRequestedOnly.ToolTip = "عند التفعيل تُحسب قيمة الإجازة على الأيام المطلوبة فقط: أيام طلب الإجازة المعتمد، أو أيام الإجازة من بدايتها إلى نهايتها، دون تجاوز الرصيد.\nيمكن تعديل الأيام لكل موظف من عمود «الأيام المطلوبة».\nالتسويات المحفوظة سابقًا لا تتغير إلا بإعادة حفظها.";
                colAccruedAmount.Header = "قيمة الإجازة";
                colDeductions.Header = "الخصومات"; colNet.Header = "الصافي"; colStatus.Header = "الحالة";
                lblStat0.Text = "عدد الموظفين"; lblStat1.Text = "إجمالي المستحقات"; lblStat2.Text = "إجمالي أيام الإجازة"; lblStat3.Text = "متوسط التسوية";
            } else {
                txtPageTitle.Text = "Leave Settlement";
                txtPageSubtitle.Text = "Calculate employee dues when going on annual leave";
                lblEmployeeFilter.Text = "Employee";
                lblLastWorking.Text = "Leave Start Date";
                lnkBulkPick.Text = "☑ Select from approved leaves";
                lblExpectedReturn.Text = "Leave End Date";
                btnCalculate.Content = "Calculate";
                btnSave.Content = "Save Draft";
                btnApprove.Content = "Approve";
                btnUnapprove.Content = "Cancel approval";
                btnPrint.Content = "Print";
                lblTotalCount.Text = "Total Records:";
                lblGridTitle.Text = "Employees & Calculated Settlements";
                colCode.Header = "Code"; colName.Header = "Name";
                colJoinDate.Header = "Hire Date";
                colLastLeave.Header = "Last Returned"; colLastWorking.Header = "Last Working";
                colBasic.Header = "Basic"; colAllowances.Header = "Allowances"; colSalaryDues.Header = "Salary Dues";
                colOtAmount.Header = "Overtime";
                colAdjustment.Header = "Bonus/Adj";
                colEmergencyDays.Header = "Emergency Days"; colUnaccruedDays.Header = "Unaccrued Days";
                colAccruedDays.Header = "Leave Days";
                colRequestedDays.Header = "Requested Days"; colRemainingDays.Header = "Remaining Days";
                chkPayRequestedOnly.Content = "Pay requested days only (company)";
                chkLlrFromHistory.Content = "Last return from leave history too (company)";
                chkLlrFromHistory.ToolTip = "When enabled, «Last returned» is the latest of the approved leave requests and the imported leave history (emergency and unpaid leaves are not counted).\nPreviously saved settlements change only if saved again.";
                chkDailyRate365.Content = "Daily rate = Basic × 12 ÷ 365 (company)";
                chkIncludeSalary.Content = "Add working days with leave";
                chkPayRequestedOnly.ToolTip = "When enabled, Leave Amount is calculated on the requested days only: the approved leave request days, or the days between the Last Working Date and the Expected Return Date, up to the balance.\nDays can be edited per employee in the 'Requested Days' column.\nPreviously saved settlements change only if saved again.";
                colAccruedAmount.Header = "Leave Amount";
                colDeductions.Header = "Deductions"; colNet.Header = "Net"; colStatus.Header = "Status";
                lblStat0.Text = "Employees Count"; lblStat1.Text = "Total Dues"; lblStat2.Text = "Total Leave Days"; lblStat3.Text = "Average Settlement";
            }
            this.FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (string.IsNullOrEmpty(_empFilter))
                txtEmployeeFilter.Text = _language == 0 ? "— كل الموظفين النشطين —" : "— All Active Employees —";
        }

        /// <summary>
        /// Sets named element colours directly and also replaces the page resource brushes.
        /// Elements bound by resource reference, such as the summary cells, pick up the new
        /// brushes. The stored mode is used by later popups, the help window and the print
        /// previews.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) {
            _isDarkMode = isDarkMode;
            if (isDarkMode) {
                mainGrid.Background = TB("#0F172A");
                gridCard.Background = TB("#1E293B");
                gridHeaderBar.Background = TB("#134E4A");
                statCard0.Background = TB("#1E293B");
                statCard1.Background = TB("#1E293B");
                statCard2.Background = TB("#1E293B");
                statCard3.Background = TB("#1E293B");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#0F172A");
                Resources["InputBorderBrush"] = TB("#334155");
                Resources["GridHeaderBrush"] = TB("#134E4A");
                Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#0F172A");
                txtPageTitle.Foreground = TB("#5EEAD4");
                txtPageSubtitle.Foreground = TB("#94A3B8");
                lblGridTitle.Foreground = TB("#5EEAD4");
                lblStat0.Foreground = TB("#94A3B8");
                lblStat1.Foreground = TB("#94A3B8");
                lblStat2.Foreground = TB("#94A3B8");
                lblStat3.Foreground = TB("#94A3B8");
                txtStat0.Foreground = TB("#5EEAD4");
                txtStat1.Foreground = TB("#5EEAD4");
                txtStat2.Foreground = TB("#5EEAD4");
                txtStat3.Foreground = TB("#5EEAD4");
                txtTotalCount.Foreground = TB("#5EEAD4");
                txtStatus.Foreground = TB("#5EEAD4");
                dgMain.Background = Brushes.Transparent;
                dgMain.Foreground = TB("#E2E8F0");
                dgMain.RowBackground = TB("#1E293B");
                dgMain.AlternatingRowBackground = TB("#0F172A");
            } else {
                mainGrid.Background = TB("#F1F5F9");
                gridCard.Background = Brushes.White;
                gridHeaderBar.Background = TB("#F0FDFA");
                statCard0.Background = Brushes.White;
                statCard1.Background = Brushes.White;
                statCard2.Background = Brushes.White;
                statCard3.Background = Brushes.White;
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
                Resources["GridHeaderBrush"] = TB("#0F766E");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F0FDFA");
                txtPageTitle.Foreground = TB("#0F766E");
                txtPageSubtitle.Foreground = TB("#64748B");
                lblGridTitle.Foreground = TB("#0F766E");
                lblStat0.Foreground = TB("#64748B");
                lblStat1.Foreground = TB("#64748B");
                lblStat2.Foreground = TB("#64748B");
                lblStat3.Foreground = TB("#64748B");
                txtStat0.Foreground = TB("#0F766E");
                txtStat1.Foreground = TB("#0F766E");
                txtStat2.Foreground = TB("#0F766E");
                txtStat3.Foreground = TB("#0F766E");
                txtTotalCount.Foreground = TB("#0F766E");
                txtStatus.Foreground = TB("#0F766E");
                dgMain.Background = Brushes.Transparent;
                dgMain.Foreground = TB("#1E293B");
                dgMain.RowBackground = Brushes.White;
                dgMain.AlternatingRowBackground = TB("#F0FDFA");
            }
        }

        /// <summary>
        /// Parses a hex colour string into a new brush on every call.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>Toast + نص الحالة أسفل الشاشة.</summary>
        private void UpdateStatus(string msg, bool ok) {
            // Toast and status text are updated in separate try blocks so one failing does not
            // stop the other; ok chooses the ✓ or ⚠ prefix.
            try { Toast.Status(this, msg, ok); } catch { }
            try { txtStatus.Text = (ok ? "✓ " : "⚠ ") + msg; } catch { }
        }
    }
}
