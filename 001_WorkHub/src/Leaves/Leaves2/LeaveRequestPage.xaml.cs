/*
 * Runs a WPF form that creates or edits one leave request. It loads active employees and leave
 * types, shows the balance for the year of the start date, keeps the start date, end date and day
 * count in step, and flags overlaps, exit permits and open custody or debts before writing the row
 * with SQL. A Pending save reserves days through LeaveDecision and, for a new request, may start
 * an approval flow. An edit first releases the old Pending reservation. The _updatingDays flag
 * lets the date and day handlers write to each other's controls without re-entering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Leaves.Leaves2
{
    public partial class LeaveRequestPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language index that selects the Arabic columns, texts and right-to-left layout; any
        /// other value gets English.
        /// </summary>
        private const int LangAr = 0;
        /// <summary>
        /// Status strings are written straight into leave_requests.status and compared with
        /// old.Status. Submit stores Pending and draft stores Draft.
        /// </summary>
        private const string StPending = "Pending";
        private const string StDraft = "Draft";

        /// <summary>
        /// Taken from App.Language once in the constructor. Columns, labels and messages all branch
        /// on it, so a later change of App.Language does not reach an open page.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private SyncService? _syncService;
        /// <summary>
        /// Request code of the request being edited. Empty means a new request; the constructor
        /// maps "0" to empty as well.
        /// </summary>
        private string? _editRequestId;
        /// <summary>
        /// Numeric Id of the edited row, read in LoadExistingRequest and passed only to
        /// SyncService.TrackUpdate. It stays 0 for new requests.
        /// </summary>
        private int _editRequestIds;
        /// <summary>
        /// Last remaining balance loaded for the chosen employee, leave type and year. A value of 0
        /// or below turns the insufficient-balance warning off.
        /// </summary>
        private decimal _remainingBalance;
        private bool _requiresAttachment;
        /// <summary>
        /// Set to true only around programmatic writes to the dates or the day count, so
        /// DpStartDate, DpEndDate and TxtTotalDays handlers return at once instead of recomputing
        /// and overwriting what was just set.
        /// </summary>
        private bool _updatingDays;  // manual sync guard
        private string _selectedEmpId = "";
        private string _selectedDelegateId = "";
        /// <summary>
        /// Maps each emp_code to the text shown in the pickers, so SetEmployee and SetDelegate can
        /// show a name for a stored code.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new Dictionary<string, string>();

        /// <summary>
        /// editRequestId is a request code, not a row Id. When kind is false, the save, draft and
        /// reset buttons are hidden.
        /// </summary>
        public LeaveRequestPage(string? editRequestId = "", bool kind = true)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // "0" is treated the same as no id, so every later emptiness check means create mode.
            _editRequestId = editRequestId == "0" ? "" : editRequestId;

            // صلاحية سابقة قبل فتح الصفحة
            bool isEdit = !string.IsNullOrEmpty(_editRequestId) && _editRequestId != "0";
            // Edit mode needs edit permission and create mode needs add permission. On denial the
            // constructor stops right after InitializeComponent, so nothing is loaded.
            bool canOpen = isEdit ? PermissionGate.CanEdit("leaves") : PermissionGate.CanAdd("leaves");
            if (!canOpen) { PermissionGate.DenyAndClose(this); return; }

            // If the connection string is empty or SyncService fails to construct, _syncService
            // stays null and SaveRequest skips all sync tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) { _syncService = new SyncService(App.dbConns); } } catch { }

            // Language runs first so the labels exist before loading. LoadEmployees and
            // LoadLeaveTypes read _language to pick the Arabic or English name column.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadEmployees();
            LoadLeaveTypes();
            // In edit mode this generated code is shown only briefly, since LoadExistingRequest
            // overwrites txtRequestCode with the stored code.
            GenerateRequestCode();

            // With kind false the page offers no save, submit or reset button, though fields and
            // print still work.
            if (!kind)
            {
                BtnSaveDraft.Visibility = System.Windows.Visibility.Collapsed;
                BtnSubmit.Visibility = System.Windows.Visibility.Collapsed;
                BtnReset.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Defaults the half-day period to its first item; LoadExistingRequest changes it only
            // for stored half-day rows.
            cmbHalfDayPeriod.SelectedIndex = 0;

            // Must run after both lists are loaded: SetEmployee looks names up in _empNames, and
            // SelectedValue can only match items already in cmbLeaveType.
            if (isEdit)
            {
                LoadExistingRequest(_editRequestId!);
            }

            // اسحب صلاحيات الأزرار بعد بناء الصفحة
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "leaves");
        }

        #region Load Data

        /// <summary>
        /// Fills both the employee and the delegate pickers from the same query of active
        /// employees, ordered by the language's name column. Any failure only shows the message in
        /// the status bar, leaving the pickers empty.
        /// </summary>
        private void LoadEmployees()
        {
            try
            {
                string nameCol = _language == LangAr ? "full_name_ar" : "full_name_en";
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT emp_code, {nameCol} as Name FROM employees
                    WHERE emp_status='Active' AND is_active=1 ORDER BY {nameCol}");
                // collection-style SearchControl: configure once, then AddItem per row
                searchEmployee.Language = _language; searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                searchDelegate.Language = _language; searchDelegate.ApplyTheme(_isDarkMode);
                searchDelegate.Clear();

                // Cleared so a second call does not keep codes of employees that are no longer
                // active. Indexer assignment means a repeated code keeps its last display text.
                _empNames.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    string code = row["emp_code"]?.ToString() ?? "";
                    // Display text is the formatted employee number, " - ", then the name, e.g. a
                    // code shown as its formatted number followed by " - " and the full name.
                    string display = $"{Helpers.EmpNoDisplay.Display(code)} - {row["Name"]}";
                    _empNames[code] = display;
                    searchEmployee.AddItem(display, code);
                    searchDelegate.AddItem(display, code);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Builds anonymous items for the leave type combo. Their properties are later read by name
        /// through reflection (RequiresAttachment, DefaultDays, Name), so renaming a property here
        /// breaks CmbLeaveType_SelectionChanged, ShowBalanceFromLeaveType and printing.
        /// </summary>
        private void LoadLeaveTypes()
        {
            try
            {
                var list = new System.Collections.ObjectModel.ObservableCollection<object>();
                string nameCol = _language == LangAr ? "aname" : "ename";
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, id, {nameCol} as Name, requires_attachment, default_days, is_paid, gender_specific
                    FROM leave_types WHERE is_active=1 ORDER BY code");
                foreach (DataRow row in dt.Rows)
                {
                    // DBNull values become false for the flags, 0 for default days and an empty
                    // string for text, so the reflection readers never see null.
                    list.Add(new
                    {
                        Code = row["code"]?.ToString() ?? "",
                        Name = row["Name"]?.ToString() ?? "",
                        RequiresAttachment = row["requires_attachment"] != DBNull.Value && Convert.ToBoolean(row["requires_attachment"]),
                        DefaultDays = row["default_days"] != DBNull.Value ? Convert.ToDecimal(row["default_days"]) : 0,
                        IsPaid = row["is_paid"] != DBNull.Value && Convert.ToBoolean(row["is_paid"]),
                        GenderSpecific = row["gender_specific"]?.ToString() ?? ""
                    });
                }
                cmbLeaveType.ItemsSource = list;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Builds the next code from the highest running number already used this year, and falls
        /// back to a time-stamped code if the query throws.
        /// </summary>
        private void GenerateRequestCode()
        {
            try
            {
                // LR + year(2) + running(5) = 9 chars
                string yr = DateTime.Now.ToString("yy");
                // SUBSTRING from position 5 skips "LR" and the two year digits. If this year's
                // highest running number is 41, the query returns 42 and the code becomes LR + yy
                // + 00042. With no rows, ISNULL gives 0 + 1 = 1.
                object? result = DatabaseHelper.ExecuteScalar(
                    $@"SELECT ISNULL(MAX(CAST(SUBSTRING(request_code,5,10) AS INT)),0)+1 
                    FROM leave_requests WHERE request_code LIKE 'LR{yr}%'");
                // A null or DBNull result also yields 1, so the first code of a year ends in
                // 00001.
                int num = result != null && result != DBNull.Value ? Convert.ToInt32(result) : 1;
                txtRequestCode.Text = $"LR{yr}{num:D5}";
            }
            catch { txtRequestCode.Text = $"LR{DateTime.Now:yyMMddHHmm}"; }
        }

        #endregion

        #region Balance

        /// <summary>
        /// Fills the four balance cards and _remainingBalance for one employee, leave type and
        /// year. The year comes from the start date, so changing the start date across a year
        /// boundary switches the balance row. Any exception zeroes the cards.
        /// </summary>
        private void LoadLeaveBalance(string empId, string leaveTypeId)
        {
            try
            {
                // سنة رصيد الإجازة = سنة بداية الطلب (لا سنة النظام)
                int balYear = LeaveDecision.YearOf(dpStartDate.SelectedDate);
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT entitled_days, taken_days, pending_days, remaining_days, carried_forward, adjustment_days
                    FROM leave_balances WHERE emp_id=N'{empId.Replace("'", "''")}' AND leave_type_id=N'{leaveTypeId.Replace("'", "''")}' AND balance_year={balYear}");

                if (dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];
                    // Each column falls back to 0 when NULL, so a partly filled balance row still
                    // shows numbers.
                    decimal entitled = row["entitled_days"] != DBNull.Value ? Convert.ToDecimal(row["entitled_days"]) : 0;
                    decimal taken = row["taken_days"] != DBNull.Value ? Convert.ToDecimal(row["taken_days"]) : 0;
                    decimal pending = row["pending_days"] != DBNull.Value ? Convert.ToDecimal(row["pending_days"]) : 0;
                    decimal remaining = row["remaining_days"] != DBNull.Value ? Convert.ToDecimal(row["remaining_days"]) : 0;
                    decimal carryFwd = row["carried_forward"] != DBNull.Value ? Convert.ToDecimal(row["carried_forward"]) : 0;
                    decimal adjDays = row["adjustment_days"] != DBNull.Value ? Convert.ToDecimal(row["adjustment_days"]) : 0;

                    // The stored remaining_days is used as is, not recomputed from the other
                    // columns.
                    _remainingBalance = remaining;

                    // The entitled card adds carry-forward and adjustment, e.g. entitled 21,
                    // carried forward 3 and adjustment -1 show as 23. "0.#" keeps one decimal, so
                    // 2.5 shows as 2.5 and 3 as 3.
                    txtEntitledDays.Text = (entitled + carryFwd + adjDays).ToString("0.#");
                    txtTakenDays.Text = taken.ToString("0.#");
                    txtPendingDays.Text = pending.ToString("0.#");
                    txtRemainingDays.Text = remaining.ToString("0.#");
                    // The explanatory panel only applies to the derived-balance path, so it is
                    // hidden when a real row exists.
                    pnlBalanceInfo.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // لا سطر رصيد لهذه السنة — استنتج من إعدادات نوع الإجازة والسجل الفعلي للطلبات
                    ShowBalanceFromLeaveType(empId, leaveTypeId, balYear);
                }

                // Re-checks the warning against days already on the form, because the new balance
                // may make a previously valid count too large, or the reverse.
                if (decimal.TryParse(txtTotalDays.Text?.Trim(), out decimal currentDays) && currentDays > 0)
                {
                    UpdateBalanceWarning(currentDays);
                }
            }
            catch { ResetBalanceCards(); }
        }

        // استنتاج الرصيد من leave_types + leave_requests (عند عدم وجود سطر في leave_balances)
        private void ShowBalanceFromLeaveType(string empId, string leaveTypeId, int year)
        {
            // المستحق: من تقويم الاستحقاق
            decimal entitled = LeaveAccrualService.GetEntitledDays(
                empId, leaveTypeId, new DateTime(year, 1, 1));
            // A zero or negative accrual falls back to the leave type's DefaultDays, read by
            // reflection from the selected combo item.
            if (entitled <= 0 && cmbLeaveType.SelectedItem != null)
            {
                entitled = Convert.ToDecimal(cmbLeaveType.SelectedItem.GetType().GetProperty("DefaultDays")?.GetValue(cmbLeaveType.SelectedItem) ?? 0);
            }
            // Codes are embedded in SQL text, so single quotes are doubled before use.
            string et = empId.Replace("'", "''");
            string lt = leaveTypeId.Replace("'", "''");
            // المستخدم: الطلبات الموافَق عليها | المعلّق: الطلبات في الانتظار (في نفس السنة)
            DataTable agg = DatabaseHelper.ExecuteQuery(
                $@"SELECT ISNULL(SUM(CASE WHEN status='Approved' THEN total_days ELSE 0 END),0) AS taken,
                    ISNULL(SUM(CASE WHEN status='Pending' THEN total_days ELSE 0 END),0) AS pending
                FROM leave_requests WHERE emp_id=N'{et}' AND leave_type_id=N'{lt}' AND YEAR(start_date)={year}");
            // An aggregate without GROUP BY always returns exactly one row, and ISNULL turns empty
            // sums into 0, so Rows[0] and the conversions do not fail for an employee with no
            // requests.
            decimal taken = Convert.ToDecimal(agg.Rows[0]["taken"]);
            decimal pending = Convert.ToDecimal(agg.Rows[0]["pending"]);
            // E.g. entitled 30, taken 10, pending 5 gives 15. With no entitlement the remaining
            // balance is forced to 0, and a negative result is kept. Both cases leave
            // _remainingBalance at 0 or below, which keeps the insufficient-balance warning off.
            decimal remaining = entitled > 0 ? entitled - taken - pending : 0;
            _remainingBalance = remaining;

            txtEntitledDays.Text = entitled.ToString("0.#");
            txtTakenDays.Text = taken.ToString("0.#");
            txtPendingDays.Text = pending.ToString("0.#");
            txtRemainingDays.Text = remaining.ToString("0.#");
            txtBalanceInfo.Text = _language == LangAr
                ? $"لم يُخصَّص رصيد لهذا الموظف في سنة {year}، لذا حُسب المستحق من إعدادات نوع الإجازة والمستخدم والمعلّق من طلباته. لتثبيت الرصيد نفّذ «التخصيص السنوي»."
                : $"No balance has been allocated to this employee for {year}, so entitled days come from the leave type settings and taken/pending days from their requests. Run Annual Allocation to record the balance.";
            // The notice appears only when some entitlement was found; otherwise all cards show
            // derived values with no explanation.
            pnlBalanceInfo.Visibility = entitled > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Besides zeroing the cards, it sets _remainingBalance to 0, which disables the balance
        /// warning until a balance loads again.
        /// </summary>
        private void ResetBalanceCards()
        {
            txtEntitledDays.Text = "0"; txtTakenDays.Text = "0";
            txtPendingDays.Text = "0"; txtRemainingDays.Text = "0";
            _remainingBalance = 0;
            pnlBalanceInfo.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion

        #region Edit Existing Request

        /// <summary>
        /// Loads the request by its code, copies each stored field into the form and switches the
        /// titles to edit mode. A code with no row returns silently and leaves the create-mode
        /// form.
        /// </summary>
        private void LoadExistingRequest(string requestId)
        {
            try
            {
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM leave_requests WHERE request_code=N'{requestId.Replace("'", "''")}'");
                if (dt.Rows.Count == 0) return;

                DataRow row = dt.Rows[0];
                // Kept only for sync tracking; the UPDATE itself is keyed by request_code.
                _editRequestIds = row["Id"] != DBNull.Value ? Convert.ToInt32(row["Id"]) : 0;

                txtRequestCode.Text = row["request_code"]?.ToString() ?? "";
                // SetEmployee also runs the pre-leave alerts. The balance loads later, once a
                // leave type is selected.
                if (row["emp_id"] != DBNull.Value) SetEmployee(row["emp_id"]?.ToString());
                // Selecting the leave type sets _requiresAttachment and the attachment notice, and
                // loads the balance now that the employee is known.
                if (row["leave_type_id"] != DBNull.Value) cmbLeaveType.SelectedValue = row["leave_type_id"]?.ToString();
                if (row["start_date"] != DBNull.Value) dpStartDate.SelectedDate = Convert.ToDateTime(row["start_date"]);
                if (row["end_date"] != DBNull.Value) dpEndDate.SelectedDate = Convert.ToDateTime(row["end_date"]);
                // زر الموافقات الموحّد — يظهر إذا لهذا الطلب مسار
                try { btnWfStatus.Visibility = Work_Hub.Services.ApprovalFlow.Instance("Leave", txtRequestCode.Text) != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; } catch { btnWfStatus.Visibility = System.Windows.Visibility.Collapsed; }
                if (row["is_half_day"] != DBNull.Value && Convert.ToBoolean(row["is_half_day"]))
                {
                    chkHalfDay.IsChecked = true;
                    // A stored "PM" selects the second period item and anything else selects the
                    // first, so the Tag values saved by SaveRequest have to match this.
                    cmbHalfDayPeriod.SelectedIndex = (row["half_day_period"]?.ToString() ?? "") == "PM" ? 1 : 0;
                }

                txtReason.Text = row["reason"]?.ToString() ?? "";
                txtContact.Text = row["contact_during_leave"]?.ToString() ?? "";
                if (row["delegate_emp_id"] != DBNull.Value) SetDelegate(row["delegate_emp_id"]?.ToString());
                txtAttachmentPath.Text = row["attachment_path"]?.ToString() ?? "";
                txtNotes.Text = row["notes"]?.ToString() ?? "";

                txtPageTitle.Text = _language == LangAr ? "تعديل طلب الإجازة" : "Edit Leave Request";
                txtPageSubtitle.Text = _language == LangAr ? $"تعديل الطلب رقم {txtRequestCode.Text}" : $"Editing request {txtRequestCode.Text}";
                txtSubmitBtn.Text = _language == LangAr ? "تحديث الطلب" : "Update Request";

                // Recomputes days from the final dates, so the count shown matches the loaded
                // dates and the half-day flag whatever the change events did while fields were
                // filled.
                CalculateTotalDays();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Calculations

        /// <summary>
        /// Counts calendar days inclusively, e.g. a start day D and an end day D + 2 give 3. A
        /// single day with half-day checked gives 0.5. Weekends and holidays are not excluded.
        /// </summary>
        private void CalculateTotalDays()
        {
            if (dpStartDate.SelectedDate == null || dpEndDate.SelectedDate == null) return;

            DateTime start = dpStartDate.SelectedDate!.Value;
            DateTime end = dpEndDate.SelectedDate!.Value;

            if (end < start)
            {
                // An end before the start shows 0 in the failure color and leaves the balance
                // warning as it was. The guard keeps this write from triggering
                // CalculateEndDateFromDays.
                _updatingDays = true; txtTotalDays.Text = "0"; _updatingDays = false;
                txtTotalDays.Foreground = TB("#EF4444");
                return;
            }

            decimal days;
            if (chkHalfDay.IsChecked == true && start == end)
                days = 0.5m;
            else
                days = (decimal)(end - start).TotalDays + 1;

            // Without the guard, TxtTotalDays_Changed would call CalculateEndDateFromDays and
            // rewrite the end date from the text just produced.
            _updatingDays = true;
            txtTotalDays.Text = days.ToString("0.#");
            _updatingDays = false;
            UpdateBalanceWarning(days);
        }

        // المستخدم يكتب عدد الأيام أولاً — نحسب تاريخ النهاية: البداية + (الأيام − 1)
        private void CalculateEndDateFromDays()
        {
            if (dpStartDate.SelectedDate == null) return;
            // Text that does not parse, or values under 0.5 such as the 0 written by reset, leave
            // the end date alone.
            if (!decimal.TryParse(txtTotalDays.Text?.Trim(), out decimal days) || days < 0.5m) return;

            DateTime start = dpStartDate.SelectedDate!.Value;
            bool halfDaysOff = chkHalfDay.IsChecked == true && days <= 0.5m;
            // Partial days round up to a whole extra date: 2.5 gives Ceiling 3, so the end is the
            // start + 2. Both 1 and 0.5 keep the end on the start date.
            int addDays = halfDaysOff ? 0 : (int)Math.Ceiling(days) - 1;
            if (addDays < 0) addDays = 0;

            // The guard stops DpEndDate_SelectedDateChanged from running CalculateTotalDays, which
            // would replace a typed 2.5 with 3.
            _updatingDays = true;
            dpEndDate.SelectedDate = start.AddDays(addDays);
            _updatingDays = false;
            UpdateBalanceWarning(days);
        }

        /// <summary>
        /// Only a visual warning; SaveRequest does not block on balance. E.g. remaining 5 and
        /// requested 7 shows the warning, while a remaining of 0 never warns.
        /// </summary>
        private void UpdateBalanceWarning(decimal totalDays)
        {
            if (_remainingBalance > 0 && totalDays > _remainingBalance)
            {
                txtTotalDays.Foreground = TB("#EF4444");
                pnlBalanceWarning.Visibility = System.Windows.Visibility.Visible;
                txtBalanceWarning.Text = _language == LangAr
                    ? $"رصيد الإجازات غير كافٍ! المتبقي: {_remainingBalance:0.#} يوم، المطلوب: {totalDays:0.#} يوم"
                    : $"Insufficient balance! Remaining: {_remainingBalance:0.#} days, Requested: {totalDays:0.#} days";
            }
            else
            {
                txtTotalDays.Foreground = TB("#6366F1");
                pnlBalanceWarning.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #endregion

        #region Employee Pickers

        /// <summary>
        /// Stores the chosen code, shows its name (or the formatted code if it is not among active
        /// employees), refreshes the pre-leave alerts and reloads the balance when a leave type is
        /// already chosen. An empty or null code clears the selection.
        /// </summary>
        private void SetEmployee(string? code)
        {
            _selectedEmpId = code ?? "";
            if (string.IsNullOrEmpty(_selectedEmpId)) { txtEmployee.Text = _language == LangAr ? "— اختر الموظف —" : "— Select employee —"; }
            else { txtEmployee.Text = _empNames.TryGetValue(_selectedEmpId, out string? n) && !string.IsNullOrEmpty(n) ? n : Helpers.EmpNoDisplay.Display(_selectedEmpId); }
            CheckExitPermit(_selectedEmpId);
            if (!string.IsNullOrEmpty(_selectedEmpId) && cmbLeaveType.SelectedValue != null)
            {
                string? lt = cmbLeaveType.SelectedValue?.ToString();
                if (!string.IsNullOrEmpty(lt)) LoadLeaveBalance(_selectedEmpId, lt);
            }
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            // The popup is opened before the search control so that its list is shown inside an
            // open popup.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // Closing the popup after SetEmployee means the balance and alerts are already updated
            // when the form is visible again.
            SetEmployee(e.Code);
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e) { popupEmployee.IsOpen = false; }

        /// <summary>
        /// Same lookup as SetEmployee but with no alerts or balance. The clear button is shown only
        /// while a delegate is set.
        /// </summary>
        private void SetDelegate(string? code)
        {
            _selectedDelegateId = code ?? "";
            if (string.IsNullOrEmpty(_selectedDelegateId)) { txtDelegate.Text = _language == LangAr ? "— بدون مفوَّض —" : "— No delegate —"; }
            else { txtDelegate.Text = _empNames.TryGetValue(_selectedDelegateId, out string? n) && !string.IsNullOrEmpty(n) ? n : Helpers.EmpNoDisplay.Display(_selectedDelegateId); }
            btnClearDelegate.Visibility = string.IsNullOrEmpty(_selectedDelegateId) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private void DelegatePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupDelegate.IsOpen = true;
            searchDelegate.Open();
        }

        private void searchDelegate_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            SetDelegate(e.Code);
            popupDelegate.IsOpen = false;
        }

        private void searchDelegate_SearchClosed(object sender, EventArgs e) { popupDelegate.IsOpen = false; }

        #endregion

        #region Exit Permit & Attachment check

        private void BtnClearDelegate_Click(object sender, RoutedEventArgs e) { SetDelegate(""); }

        /// <summary>
        /// Gathers up to four alerts for the employee: an exit permit under the effective policy,
        /// assets in custody, unpaid advances and unpaid loans. Each of the three counts has its
        /// own try, so one failing table does not hide the other alerts. Any other failure hides
        /// the panel.
        /// </summary>
        private void CheckExitPermit(string empId)
        {
            try
            {
                if (string.IsNullOrEmpty(empId)) { pnlExitPermitWarning.Visibility = System.Windows.Visibility.Collapsed; return; }
                string emp = empId.Replace("'", "''");
                var alerts = new List<string>();

                // 1) تنبيه الخروجية — حسب سياسة الشركة وبلد قانون الموظف
                DataTable pp = DatabaseHelper.ExecuteQuery(
                    $"SELECT (SELECT TOP 1 ISNULL(exit_permit_policy,'None') FROM regional_settings ORDER BY Id DESC) AS company_policy, " +
                    $"ISNULL(e.law_country, '') AS emp_law_country, " +
                    $"ISNULL(e.requires_exit_permit, 0) AS emp_flag FROM employees e WHERE e.emp_code = N'{emp}'");
                // No employee row means no exit-permit alert; the custody and debt counts still
                // run.
                if (pp.Rows.Count > 0)
                {
                    // The company policy is taken from the regional_settings row with the highest
                    // Id, defaulting to 'None'.
                    string companyPolicy = pp.Rows[0]["company_policy"]?.ToString() ?? "None";
                    string empLawCountry = pp.Rows[0]["emp_law_country"]?.ToString() ?? "";
                    string effectivePolicy = Services.EOSCalculator.GetExitPermitPolicyForEmployee(empLawCountry, companyPolicy);
                    bool empFlag = pp.Rows[0]["emp_flag"] != DBNull.Value && Convert.ToBoolean(pp.Rows[0]["emp_flag"]);
                    // "All" alerts for everyone, "Selective" only for employees flagged as needing
                    // a permit, and any other effective policy adds nothing.
                    if (effectivePolicy == "All" || (effectivePolicy == "Selective" && empFlag))
                        alerts.Add(_language == LangAr ? "يحتاج خروجية" : "needs exit permit");
                }

                // 2) تنبيه العهدة و السلف و القروض
                try
                {
                    int assets = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM employee_assets WHERE emp_id = N'{emp}' AND ISNULL(status,'InCustody') = 'InCustody' AND ISNULL(is_deleted,0) = 0");
                    if (assets > 0) alerts.Add(_language == LangAr ? $"عنده {assets} أصل فى العهدة" : $"{assets} asset(s) in custody");
                }
                catch { }
                try
                {
                    int advs = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM salary_advances WHERE emp_id = N'{emp}' AND ISNULL(remaining_amount,0) > 0");
                    if (advs > 0) alerts.Add(_language == LangAr ? $"عنده {advs} سلفة غير مسدّدة" : $"{advs} unpaid advance(s)");
                }
                catch { }
                try
                {
                    int loans = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM loans WHERE emp_id = N'{emp}' AND ISNULL(remaining_amount,0) > 0");
                    if (loans > 0) alerts.Add(_language == LangAr ? $"عنده {loans} قرض غير مسدّد" : $"{loans} unpaid loan(s)");
                }
                catch { }

                // Alerts are joined with " • " after a language-specific prefix, e.g. an
                // exit-permit alert and two loans give one line with both items.
                if (alerts.Count > 0)
                {
                    pnlExitPermitWarning.Visibility = System.Windows.Visibility.Visible;
                    txtExitPermitWarning.Text = "⚠️ " + (_language == LangAr ? "تنبيهات قبل الإجازة: " : "Pre-leave alerts: ") + string.Join(" • ", alerts);
                }
                else pnlExitPermitWarning.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch { pnlExitPermitWarning.Visibility = System.Windows.Visibility.Collapsed; }
        }

        /// <summary>
        /// Reads the RequiresAttachment flag through reflection with null-forgiving casts, so a
        /// missing property throws here. It then reloads the balance when an employee is chosen. A
        /// cleared selection (null) returns early and keeps the previous attachment flag.
        /// </summary>
        private void CmbLeaveType_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (cmbLeaveType.SelectedItem == null) return;
            var item = cmbLeaveType.SelectedItem;
            _requiresAttachment = (bool)item.GetType().GetProperty("RequiresAttachment")!.GetValue(item)!;
            pnlAttachmentWarning.Visibility = _requiresAttachment
                ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            txtAttachmentWarning.Text = _language == LangAr
                ? "⚠️ هذا النوع من الإجازات يتطلب إرفاق مستند داعم"
                : "⚠️ This leave type requires a supporting document attachment";

            if (!string.IsNullOrEmpty(_selectedEmpId))
            {
                string empId = _selectedEmpId;
                string ltId = cmbLeaveType.SelectedValue?.ToString() ?? "";
                if (!string.IsNullOrEmpty(empId) && !string.IsNullOrEmpty(ltId))
                    LoadLeaveBalance(empId, ltId);
            }
        }

        /// <summary>
        /// Reloads the balance because its year follows the start date.
        /// </summary>
        private void DpStartDate_SelectedDateChanged(object s, SelectionChangedEventArgs e)
        {
            if (_updatingDays) return;   // تغيير برمجي (مزامنة) لا يعيد الدخول
            string ltId = cmbLeaveType.SelectedValue?.ToString() ?? "";
            if (!string.IsNullOrEmpty(_selectedEmpId) && !string.IsNullOrEmpty(ltId))
                LoadLeaveBalance(_selectedEmpId, ltId);
            // تاريخ بداية يُختار بعد كتابة الأيام: عبّئ النهاية من الأيام المكتوبة
            if (dpEndDate.SelectedDate == null && decimal.TryParse(txtTotalDays.Text?.Trim(), out decimal wantedDays) && wantedDays >= 0.5m)
                CalculateEndDateFromDays();
            else {
                // With no end date the end defaults to the start, giving a one-day leave.
                if (dpEndDate.SelectedDate == null && dpStartDate.SelectedDate != null)
                    dpEndDate.SelectedDate = dpStartDate.SelectedDate;
                CalculateTotalDays();
            }
        }

        private void DpEndDate_SelectedDateChanged(object s, SelectionChangedEventArgs e)
        {
            // Ignores end-date changes made by CalculateEndDateFromDays or ChkHalfDay_Changed.
            if (_updatingDays) return;
            CalculateTotalDays();
        }

        // مزامنة التاريخ ↔ عدد الأيام: إدخال الأيام أولاً يحسب النهاية
        private void TxtTotalDays_Changed(object s, TextChangedEventArgs e)
        {
            // Ignores text written by CalculateTotalDays, which would otherwise feed its result
            // back into the end date.
            if (_updatingDays) return;
            CalculateEndDateFromDays();
        }

        /// <summary>
        /// Enables the period choice only for half days. Turning half-day on forces the end onto
        /// the start under the guard, so CalculateTotalDays then yields 0.5. Turning it off leaves
        /// the dates and recomputes whole days, e.g. 1 for a single day.
        /// </summary>
        private void ChkHalfDay_Changed(object s, RoutedEventArgs e)
        {
            bool isHalf = chkHalfDay.IsChecked == true;
            cmbHalfDayPeriod.IsEnabled = isHalf;
            if (isHalf)
            {
                if (dpStartDate.SelectedDate != null)
                {
                    _updatingDays = true;
                    dpEndDate.SelectedDate = dpStartDate.SelectedDate;
                    _updatingDays = false;
                }
            }
            CalculateTotalDays();
        }

        #endregion

        #region File Browse

        /// <summary>
        /// Uploads the chosen file under "leave_attachment" with the current request code and
        /// stores the returned server path, which SaveRequest later saves. Cancel or failure
        /// returns without a message.
        /// </summary>
        private async void BtnBrowse_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var up = await Services.FileUploadHelper.PickAndUploadAsync(
                    Services.FileUploadHelper.DocumentsFilter(),
                    Services.FileUploadHelper.PickerTitle("اختر مرفق", "Select Attachment"),
                    "leave_attachment", txtRequestCode.Text?.Trim() ?? "");
                if (up.Cancelled || !up.Success) return;
                txtAttachmentPath.Text = up.ServerPath;
                UpdateStatus(_language == LangAr ? "✅ تم رفع المرفق" : "✅ Attachment uploaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Save

        /// <summary>
        /// Submit and draft share all checks except the attachment rule, which applies only to
        /// Pending.
        /// </summary>
        private void BtnSubmit_Click(object s, RoutedEventArgs e) { SaveRequest(StPending); }
        private void BtnSaveDraft_Click(object s, RoutedEventArgs e) { SaveRequest(StDraft); }

        /// <summary>
        /// Asks for confirmation, then clears every field, warning and balance card. A new request
        /// number is generated only in create mode; in edit mode the code is kept.
        /// </summary>
        private void BtnReset_Click(object s, RoutedEventArgs e)
        {
            if (!msk_ask.Show(_language == LangAr ? "هل تريد إعادة تعيين النموذج؟" : "Reset the form?")) return;
            // SetEmployee("") also hides the pre-leave alert panel and resets the picker text.
            SetEmployee("");
            cmbLeaveType.SelectedIndex = -1;
            dpStartDate.SelectedDate = null;
            dpEndDate.SelectedDate = null;
            // Dates are cleared first, so this "0" reaches CalculateEndDateFromDays, which ignores
            // values under 0.5.
            txtTotalDays.Text = "0";
            chkHalfDay.IsChecked = false;
            cmbHalfDayPeriod.SelectedIndex = 0;
            cmbHalfDayPeriod.IsEnabled = false;
            txtReason.Text = "";
            SetDelegate("");
            txtContact.Text = "";
            txtAttachmentPath.Text = "";
            txtNotes.Text = "";
            pnlAttachmentWarning.Visibility = System.Windows.Visibility.Collapsed;
            pnlBalanceWarning.Visibility = System.Windows.Visibility.Collapsed;
            ResetBalanceCards();
            if (string.IsNullOrEmpty(_editRequestId)) GenerateRequestCode();
            UpdateStatus(_language == LangAr ? "تم إعادة التعيين" : "Form reset", true);
        }

        /// <summary>
        /// Validates, rejects overlaps, inserts or updates the row, tracks sync, adjusts reserved
        /// days, may start approval, then closes the page in edit mode or resets it in create mode.
        /// Each failed check shows a message and returns before anything is written.
        /// </summary>
        private void SaveRequest(string status)
        {
            if (string.IsNullOrEmpty(_selectedEmpId))
            { msgs.Show(_language == LangAr ? "يرجى اختيار الموظف" : "Please select an employee"); return; }
            if (cmbLeaveType.SelectedValue == null)
            { msgs.Show(_language == LangAr ? "يرجى اختيار نوع الإجازة" : "Please select a leave type"); return; }
            if (dpStartDate.SelectedDate == null)
            { msgs.Show(_language == LangAr ? "يرجى تحديد تاريخ البداية" : "Please select a start date"); return; }
            if (dpEndDate.SelectedDate == null)
            { msgs.Show(_language == LangAr ? "يرجى تحديد تاريخ النهاية" : "Please select an end date"); return; }
            // The same day for start and end is allowed; only an earlier end is rejected.
            if (dpEndDate.SelectedDate < dpStartDate.SelectedDate)
            { msgs.Show(_language == LangAr ? "تاريخ النهاية يجب أن يكون بعد البداية" : "End date must be after start date"); return; }
            // Drafts may be saved without the required attachment; the rule applies when
            // submitting.
            if (_requiresAttachment && string.IsNullOrWhiteSpace(txtAttachmentPath.Text) && status == StPending)
            {
                msgs.Show(_language == LangAr ? "هذا النوع يتطلب إرفاق مستند" : "This leave type requires an attachment");
                return;
            }

            // منع تداخل الإجازات لنفس الموظف
            try
            {
                // Two ranges overlap when the existing start is on or before the new end and the
                // existing end is on or after the new start. E.g. an existing D to D + 4 and a new
                // D + 4 to D + 6 collide, because a shared day counts. Only Approved and Pending
                // rows are checked.
                string empCheck = _selectedEmpId.Replace("'", "''");
                string sDate = dpStartDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                string eDate = dpEndDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                // In edit mode the request being edited is excluded so it does not overlap with
                // itself.
                string editClause = !string.IsNullOrEmpty(_editRequestId) ? $"AND request_code <> N'{_editRequestId.Replace("'", "''")}'" : "";
                DataTable dup = DatabaseHelper.ExecuteQuery(
                    $@"SELECT TOP 1 request_code, status 
        FROM leave_requests WHERE emp_id=N'{empCheck}' AND status IN ('Approved','Pending')
        AND start_date <= '{eDate}' AND end_date >= '{sDate}' {editClause}");
                if (dup.Rows.Count > 0)
                {
                    string matchCode = dup.Rows[0]["request_code"]?.ToString() ?? "";
                    string matchStatus = dup.Rows[0]["status"]?.ToString() ?? "";
                    msgs.Show(_language == LangAr
                        ? $"يوجد طلب إجازة ({(matchStatus == "Approved" ? "معتمد" : "قيد الانتظار")}) للموظف في نفس الفترة\nرقم الطلب: {matchCode}"
                        : $"Employee has an overlapping leave request ({matchStatus})\nRequest: {matchCode}");
                    return;
                }
            }
            catch { }

            try
            {
                string empId = _selectedEmpId.Replace("'", "''");
                string ltId = cmbLeaveType.SelectedValue?.ToString()?.Replace("'", "''") ?? "";
                // A day count that is not a number throws here, and the outer catch shows it as an
                // error before anything is written.
                decimal totalDays = decimal.Parse(txtTotalDays.Text);
                bool isHalf = chkHalfDay.IsChecked == true;
                // The stored period is the Tag of the selected ComboBoxItem, or empty when not a
                // half day.
                string halfPeriod = isHalf && cmbHalfDayPeriod.SelectedItem is ComboBoxItem hi ? (hi.Tag?.ToString() ?? "") : "";
                string delegateEmp = _selectedDelegateId.Replace("'", "''");
                // Either the SQL keyword NULL or a quoted code; BuildSyncData turns this back into
                // an empty string or the bare code.
                string delegateSql = string.IsNullOrEmpty(delegateEmp) ? "NULL" : $"'{delegateEmp}'";
                string reason = txtReason.Text.Replace("'", "''");
                string contact = txtContact.Text.Replace("'", "''");
                string notes = txtNotes.Text.Replace("'", "''");
                string savedPath = txtAttachmentPath.Text.Replace("'", "''");

                // قاعدة: الموظف لا يفوّض نفسه
                if (!string.IsNullOrEmpty(delegateEmp) && empId == delegateEmp)
                {
                    msgs.Show(_language == LangAr
                        ? "لا يمكن أن يكون الموظف المفوض هو نفس مقدم الطلب"
                        : "Delegate cannot be the same as the requesting employee");
                    return;
                }

                // The previous row is read before it is overwritten, so its earlier status, days
                // and year are still available to release its reservation.
                LeaveRequestItem? old = string.IsNullOrEmpty(_editRequestId) ? null : LeaveDecision.Load(_editRequestId!);

                if (!string.IsNullOrEmpty(_editRequestId))
                {
                    // التعديل: فك حجز الحالة السابقة أولاً ثم إعادة تطبيق الجديدة
                    DatabaseHelper.ExecuteNonQuery(
                        $@"UPDATE leave_requests SET emp_id=N'{empId}', leave_type_id=N'{ltId}',
                        start_date='{dpStartDate.SelectedDate:yyyy-MM-dd}', end_date='{dpEndDate.SelectedDate:yyyy-MM-dd}',
                        total_days={totalDays}, is_half_day={(isHalf ? 1 : 0)}, half_day_period=N'{halfPeriod}',
                        reason=N'{reason}', contact_during_leave=N'{contact}',
                        delegate_emp_id=  {delegateSql}  ,
                        attachment_path=N'{savedPath}', status=N'{status}', notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE(),
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                    WHERE request_code=N'{_editRequestId!.Replace("'", "''")}'");

                    // The same new-values object is passed for both data arguments of TrackUpdate.
                    if (_syncService != null)
                    {
                        object syncData = BuildSyncData(_editRequestId!, empId, ltId, totalDays, status, dpStartDate.SelectedDate, dpEndDate.SelectedDate, isHalf, halfPeriod, reason, contact, delegateSql, savedPath, notes);
                        _syncService.TrackUpdate("leave_requests", _editRequestIds, syncData, syncData);
                    }
                }
                else
                {
                    DatabaseHelper.ExecuteNonQuery(
                        $@"INSERT INTO leave_requests(request_code, emp_id, leave_type_id,
                        start_date, end_date, total_days, is_half_day, half_day_period,
                        reason, contact_during_leave, delegate_emp_id, attachment_path,
                        status, notes, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES(N'{txtRequestCode.Text.Replace("'", "''")}', N'{empId}', N'{ltId}',
                        '{dpStartDate.SelectedDate:yyyy-MM-dd}', '{dpEndDate.SelectedDate:yyyy-MM-dd}',
                        {totalDays}, {(isHalf ? 1 : 0)}, N'{halfPeriod}', N'{reason}', N'{contact}',
                          {delegateSql}  , N'{savedPath}',
                        N'{status}', N'{notes}', {App.CompanyId},
                        {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                    if (_syncService != null)
                    {
                        // The new row's Id is taken as the table's current MAX(Id) right after the
                        // insert.
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM leave_requests");
                        object syncData = BuildSyncData(txtRequestCode.Text!, empId, ltId, totalDays, status, dpStartDate.SelectedDate, dpEndDate.SelectedDate, isHalf, halfPeriod, reason, contact, delegateSql, savedPath, notes);
                        _syncService.TrackInsert("leave_requests", newId, syncData);
                    }
                }

                // ===== تطبيق قرار الإجازة: فك حجز الحالة السابقة وإعادة تطبيق الجديدة =====
                if (old != null && old.Status == StPending)
                    LeaveDecision.Reserve(old.EmployeeId, old.LeaveTypeId, LeaveDecision.YearOf(old.StartDate), old.TotalDays, -1);
                // Only a previously Pending request held reserved days, so only then are its old
                // days released (-1) against the year of its old start date. The new days are then
                // reserved (+1) in the new start date's year.
                int bY = LeaveDecision.YearOf(dpStartDate.SelectedDate);
                // Despite its name, reserved is true when a Pending save could not reserve days
                // (Reserve returned false). Drafts never reserve, so it stays false for them.
                bool reserved = status == StPending && !LeaveDecision.Reserve(_selectedEmpId, cmbLeaveType.SelectedValue?.ToString() ?? "", bY, totalDays, +1);

                // Multi-level approval routing
                if (status == StPending && string.IsNullOrEmpty(_editRequestId))
                {
                    try
                    {
                        if (Work_Hub.Services.ApprovalFlow.Enabled("Leave"))
                        {
                            // The summary uses the English name, or the Arabic name when the
                            // English one is empty or NULL.
                            string empName = DatabaseHelper.ExecuteScalar<string>($"SELECT TOP 1 ISNULL(NULLIF(full_name_en,''), full_name_ar) FROM employees WHERE emp_code = N'{empId}'") ?? "";
                            string summary = $"{empName} — {txtRequestCode.Text} ({totalDays:0.#} d)";
                            var flow = Work_Hub.Services.ApprovalFlow.Start("Leave", txtRequestCode.Text, empId, summary, "", "", null);
                            // When Start reports Outcome.Final, the flow identified by flow.Item2
                            // is cancelled. Failures are ignored and the saved request stays.
                            if (flow.Item1 == Work_Hub.Services.ApprovalFlow.Outcome.Final)
                                Work_Hub.Services.ApprovalFlow.Cancel(flow.Item2);
                        }
                    }
                    catch { }
                }

                string okMsg = status == StDraft
                    ? (_language == LangAr ? "تم حفظ المسودة ✅" : "Draft saved ✅")
                    : (_language == LangAr ? "تم تقديم الطلب ✅" : "Request submitted ✅");
                // The note names the balance year from the start date, not the current year.
                if (reserved)
                    okMsg += _language == LangAr
                        ? $"\n⚠️ لا يوجد رصيد لهذا النوع في سنة {bY} — لم تُحجز الأيام"
                        : $"\n⚠️ No balance for this type in {bY} — days not reserved";
                msgs.Show(okMsg);

                UpdateStatus(okMsg, true);

                // Edit mode closes the page. Create mode resets the form through BtnReset_Click,
                // which asks for confirmation again, and then generates a new code even if the
                // user declines.
                if (!string.IsNullOrEmpty(_editRequestId))
                    BtnClose_Click(this, new RoutedEventArgs());
                else
                {
                    BtnReset_Click(this, new RoutedEventArgs());
                    GenerateRequestCode();
                }
            }
            catch (Exception ex)
            {
                // Errors appear both in the status bar and in a message box, and the form keeps
                // its values for another try.
                UpdateStatus(ex.Message, false);
                msgs.Show(_language == LangAr ? "خطأ: " + ex.Message : "Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Packs the saved values under their column names for SyncService. Text values arrive with
        /// quotes already doubled by SaveRequest, and dates are formatted yyyy-MM-dd or empty.
        /// </summary>
        private object BuildSyncData(string reqCode, string empId, string ltId, decimal days, string st,
            DateTime? startDate, DateTime? endDate, bool isHalf, string halfP, string reason, string contact, string delSql, string savedPath, string notes)
        {
            return new
            {
                request_code = reqCode, emp_id = empId, leave_type_id = ltId,
                start_date = startDate?.ToString("yyyy-MM-dd") ?? "", end_date = endDate?.ToString("yyyy-MM-dd") ?? "",
                total_days = days, is_half_day = isHalf, half_day_period = halfP,
                reason = reason, contact_during_leave = contact,
                delegate_emp_id = delSql == "NULL" ? "" : delSql.Trim('\''),
                attachment_path = savedPath, status = st, notes = notes
            };
        }

        #endregion

        #region Print

        /// <summary>
        /// Prints a one-row summary by filling App's static report fields and opening a preview.
        /// These fields are shared by all reports, so every slot used is reset first. The status
        /// column shows Draft for a new request and Pending in edit mode, not the saved status.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(_selectedEmpId))
                {
                    UpdateStatus(_language == LangAr ? "اختر الموظف أولاً" : "Select employee first", false);
                    return;
                }

                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = (_language == LangAr ? "الموظف" : "Employee") + ": " + txtEmployee.Text;
                App.rep_sub_hed2 = (_language == LangAr ? "رقم الطلب" : "Request") + ": " + txtRequestCode.Text;
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Clears widths, hidden-column settings and labels left over from any report
                // printed earlier.
                for (int i = 1; i <= 9; i++)
                    App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                for (int i = 1; i <= 6; i++)
                    App.rep_cols_h[i] = 0;
                int curColTest = 6;

                App.rep_cols[1] = _language == LangAr ? "نوع الإجازة" : "Leave Type";
                App.rep_cols[2] = _language == LangAr ? "من" : "From";
                App.rep_cols[3] = _language == LangAr ? "إلى" : "To";
                App.rep_cols[4] = _language == LangAr ? "الأيام" : "Days";
                App.rep_cols[5] = _language == LangAr ? "الحالة" : "Status";
                // Set App.rep_cols_w explicitly to prevent Columns from calc width after invalid columns
                App.rep_cols_w[1] = 5; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 4;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 4;
                // reset rest of columns 6..26 to prevent shifting duplicate items
                for (int i = curColTest; i <= 26; i++)
                {
                    App.rep_cols_h[i] = -10;
                    App.rep_cols_w[i] = 0;
                }

                // Each data array holds two entries and only index 0 is filled, so the report
                // shows a single row.
                int cols = 2;
                App.data1 = new string[cols]; App.data2 = new string[cols]; App.data3 = new string[cols]; App.data4 = new string[cols]; App.data5 = new string[cols];
                App.data6 = new string[cols]; App.data7 = new string[cols]; App.data8 = new string[cols]; App.data9 = new string[cols]; App.data10 = new string[cols];
                App.data11 = new string[cols]; App.data12 = new string[cols]; App.data13 = new string[cols]; App.data14 = new string[cols]; App.data15 = new string[cols];
                App.data16 = new string[cols]; App.data17 = new string[cols]; App.data18 = new string[cols]; App.data19 = new string[cols]; App.data20 = new string[cols];
                App.data21 = new string[cols]; App.data22 = new string[cols]; App.data23 = new string[cols]; App.data24 = new string[cols]; App.data25 = new string[cols];
                App.data26 = new string[cols]; App.datasignature1 = new string[cols]; App.datasignature2 = new string[cols]; App.datasignature3 = new string[cols];
                App.datasignature4 = new string[cols]; App.datasignature5 = new string[cols]; App.datasignature6 = new string[cols]; App.datasignature7 = new string[cols];
                App.datasignature8 = new string[cols]; App.datasignature9 = new string[cols]; App.datasignature10 = new string[cols]; App.datasignature11 = new string[cols];
                App.datasignature12 = new string[cols]; App.datasignature13 = new string[cols]; App.datasignature14 = new string[cols]; App.datalast1 = new string[cols];
                App.datalast2 = new string[cols]; App.datalast3 = new string[cols]; App.datalast4 = new string[cols]; App.datalast5 = new string[cols]; App.datalast6 = new string[cols];
                App.datalast7 = new string[cols]; App.datalast8 = new string[cols]; App.datalast9 = new string[cols]; App.datalast10 = new string[cols];
                App.datalast11 = new string[cols]; App.datalast12 = new string[cols]; App.datalast13 = new string[cols];
                App.datalast14 = new string[cols];
                App.data_back_color = new System.Drawing.Color[cols]; App.data_Fore_color = new System.Drawing.Color[cols];
                // The leave type name is read by reflection from the selected item's Name
                // property, and is empty when nothing is selected.
                App.data1[0] = cmbLeaveType.SelectedItem?.GetType().GetProperty("Name")?.GetValue(cmbLeaveType.SelectedItem)?.ToString() ?? "";
                App.data2[0] = dpStartDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                App.data3[0] = dpEndDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                App.data4[0] = txtTotalDays.Text;
                App.data5[0] = string.IsNullOrEmpty(_editRequestId) ? StDraft : StPending;
                App.ReportName = txtPageTitle.Text;

                var printWindow = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                printWindow.ApplyTheme(_isDarkMode);
                printWindow.ShowDialog();
                UpdateStatus(_language == LangAr ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Window Controls

        /// <summary>
        /// Opens the approval status for this request, using its code for both the key and the
        /// title argument.
        /// </summary>
        private void BtnWfStatus_Click(object s, RoutedEventArgs e)
        {
            Work_Hub.Windows.WorkflowStatusWindow.ShowFor(System.Windows.Window.GetWindow(this), "Leave", txtRequestCode.Text, txtRequestCode.Text);
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var help = new Work_Hub.Windows.LeaveRequestHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        /// <summary>
        /// Only hides this control; the page stays loaded with its state.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = System.Windows.Visibility.Collapsed; }

        /// <summary>
        /// Inside the desktop window only the current page is closed, while any other window is
        /// closed entirely. With no window, the control is detached from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            System.Windows.Window? w = System.Windows.Window.GetWindow(this);
            if (w != null) { if (w is desktop dd) dd.CloseCurrentPage(); else w.Close(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored so the status text and the indicator are still updated. The
        /// indicator uses the success color when ok is true and the failure color otherwise.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Parses a hex color string into a new brush on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)); }

        #endregion

        #region IThemeable

        /// <summary>
        /// Swaps the brushes stored under these keys in this control's resources, so elements bound
        /// to the keys follow the theme. It also re-themes both pickers, which may still be null if
        /// called early.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                this.Resources["CardBackgroundBrush"] = TB("#1E293B");
                this.Resources["LabelForegroundBrush"] = TB("#94A3B8");
                this.Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                this.Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                this.Resources["LabelForegroundBrush"] = TB("#64748B");
                this.Resources["ValueForegroundBrush"] = TB("#1E293B");
                this.Resources["BorderBrush"] = TB("#E2E8F0");
            }
            searchEmployee?.ApplyTheme(isDarkMode);
            searchDelegate?.ApplyTheme(isDarkMode);
        }

        #endregion

        #region Language

        /// <summary>
        /// Sets the flow direction and every label text for the current language. Picker
        /// placeholders are written only when nothing is selected, so a selected name is kept.
        /// </summary>
        private void ApplyLanguage()
        {
            this.FlowDirection = (_language == LangAr) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // Uses the same emptiness test as the constructor; "0" was already mapped to empty
            // there.
            bool isEdit2 = !string.IsNullOrEmpty(_editRequestId);

            if (_language == LangAr)
            {
                txtPageTitle.Text = isEdit2 ? "تعديل طلب الإجازة" : "طلب إجازة جديد";
                txtPageSubtitle.Text = isEdit2 ? "تعديل بيانات طلب الإجازة" : "تقديم طلب إجازة للموظف";
                lblEntitledDays.Text = "الرصيد المستحق"; lblTakenDays.Text = "أيام مستخدمة";
                lblPendingDays.Text = "قيد الانتظار"; lblRemainingDays.Text = "الرصيد المتبقي";
                lblSection1.Text = "بيانات الموظف ونوع الإجازة";
                lblEmployee.Text = "الموظف *";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblLeaveType.Text = "نوع الإجازة *"; lblRequestCode.Text = "رقم الطلب";
                lblSection2.Text = "تواريخ الإجازة والمدة";
                lblStartDate.Text = "تاريخ البداية *"; lblEndDate.Text = "تاريخ النهاية *";
                lblTotalDays.Text = "عدد الأيام"; lblHalfDay.Text = "نصف يوم";
                itemMorning.Content = "صباحاً"; itemAfternoon.Content = "مساءً";
                lblSection3.Text = "تفاصيل الطلب";
                lblReason.Text = "سبب الإجازة"; lblDelegate.Text = "الموظف المفوض (البديل)";
                if (string.IsNullOrEmpty(_selectedDelegateId)) txtDelegate.Text = "— بدون مفوَّض —";
                btnClearDelegate.ToolTip = "بدون مفوَّض";
                lblContact.Text = "رقم التواصل أثناء الإجازة";
                lblAttachment.Text = "مرفق (إن وجد)"; lblNotes.Text = "ملاحظات";
                txtResetBtn.Text = "إعادة تعيين"; txtSaveDraftBtn.Text = "حفظ مسودة";
                txtSubmitBtn.Text = isEdit2 ? "تحديث الطلب" : "تقديم الطلب";
                txtStatus.Text = "جاهز";
                txtAttachmentWarning.Text = "هذا النوع من الإجازات يتطلب إرفاق مستند داعم";
                txtBalanceWarning.Text = "رصيد الإجازات غير كافٍ لهذا الطلب";
            }
            else
            {
                txtPageTitle.Text = isEdit2 ? "Edit Leave Request" : "New Leave Request";
                txtPageSubtitle.Text = isEdit2 ? "Edit leave request details" : "Submit a leave request for employee";
                lblEntitledDays.Text = "Entitled Days"; lblTakenDays.Text = "Taken Days";
                lblPendingDays.Text = "Pending Days"; lblRemainingDays.Text = "Remaining";
                lblSection1.Text = "Employee & Leave Type";
                lblEmployee.Text = "Employee *";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblLeaveType.Text = "Leave Type *"; lblRequestCode.Text = "Request Code";
                lblSection2.Text = "Leave Dates & Duration";
                lblStartDate.Text = "Start Date *"; lblEndDate.Text = "End Date *";
                lblTotalDays.Text = "Total Days"; lblHalfDay.Text = "Half Day";
                itemMorning.Content = "Morning"; itemAfternoon.Content = "Afternoon";
                lblSection3.Text = "Request Details";
                lblReason.Text = "Leave Reason"; lblDelegate.Text = "Delegate Employee";
                if (string.IsNullOrEmpty(_selectedDelegateId)) txtDelegate.Text = "— No delegate —";
                btnClearDelegate.ToolTip = "No delegate";
                lblContact.Text = "Contact During Leave";
                lblAttachment.Text = "Attachment (if any)"; lblNotes.Text = "Notes";
                txtResetBtn.Text = "Reset"; txtSaveDraftBtn.Text = "Save Draft";
                txtSubmitBtn.Text = isEdit2 ? "Update Request" : "Submit Request";
                txtStatus.Text = "Ready";
                txtAttachmentWarning.Text = "This leave type requires a supporting document attachment";
                txtBalanceWarning.Text = "Insufficient leave balance for this request";
            }
        }

        #endregion
    }
}
