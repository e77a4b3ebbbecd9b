/*
 * Lists approved leave requests, plus leave-history trips that have started but not ended, so a
 * user can record or correct an employee's return to work, or send that return through an approval
 * workflow. LoadData builds _allRows from both sources and puts the history rows first.
 * AttachRejoin then adds each row's latest pending or approved rejoin instance, UpdateKPIs counts
 * the summary figures, and ApplyFilter binds the visible subset to the grid. When the rejoin
 * approval flow is on, Record Return starts a workflow in SubmitRejoin, and a final approval later
 * calls RecordReturn; otherwise RecordReturn writes the return at once. Each successful return
 * write or date edit reconciles employee statuses through LeaveStatusService and then calls
 * LoadData, so the grid, KPIs and workflow columns are rebuilt from the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Leaves.Leaves2
{
    public partial class ReturnFromLeavePage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects the Arabic texts and right-to-left layout; any other value selects
        /// English. It is read once from App.Language and is not refreshed afterwards.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Holds every row from the last LoadData, with history rows first. _filtered is the subset
        /// bound to the grid, and export and print read it too.
        /// </summary>
        private List<ReturnRow> _allRows = new();
        private List<ReturnRow> _filtered = new();
        /// <summary>
        /// Stays null when App.dbConns is empty or the constructor throws. Every use is
        /// null-checked, so database writes still happen without change tracking.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Read once at construction. When true, Record Return submits the return for approval
        /// instead of writing it, and the rejoin panel and column are forced visible.
        /// </summary>
        private bool _rjOn;

        public ReturnFromLeavePage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Without edit rights the page is denied and the constructor returns here, so no data
            // is loaded and the later fields keep their defaults.
            if (!PermissionGate.CanEdit("leaves")) { PermissionGate.DenyAndClose(this); return; }
            // Button permissions are reapplied on every Loaded event instead of once in the
            // constructor.
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "leaves");
            // Any failure while creating the sync service is swallowed and leaves _syncService
            // null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            _rjOn = ApprovalFlow.Enabled("Rejoin");
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            // Defaults to today; DgLeaves_SelectionChanged later replaces it with a row's recorded
            // or requested return date.
            dpReturnDate.SelectedDate = DateTime.Today;
            LoadData();
        }

        /// <summary>
        /// Rebuilds all page state from the database. An exception in the main query ends in the
        /// catch below and leaves the previous grid contents in place.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // The employee name column and the leave-type name column are both chosen by
                // language and aliased, so the rest of the method reads fixed column names.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string ltNameCol = _language == 0 ? "aname" : "ename";
                var today = DateTime.Today;

                // Only Approved requests are loaded. The sort puts unreturned leaves (null
                // actual_return_date sorts as 0) before returned ones, and within each group the
                // latest end date comes first.
                var dt = DatabaseHelper.ExecuteQuery($@"
                SELECT lr.Id, lr.request_code, lr.emp_id, lr.leave_type_id,
                    e.{nameCol} as ename, e.emp_code, lt.{ltNameCol} as ltname,
                    lr.start_date, lr.end_date, lr.total_days, lr.actual_return, lr.actual_return_date
                FROM leave_requests lr
                LEFT JOIN employees e ON lr.emp_id = e.emp_code
                LEFT JOIN leave_types lt ON lr.leave_type_id = lt.code
                WHERE lr.status='Approved'
                ORDER BY CASE WHEN lr.actual_return_date IS NULL THEN 0 ELSE 1 END, lr.end_date DESC");

                _allRows = new List<ReturnRow>();
                foreach (DataRow row in dt.Rows)
                {
                    var endDate = row["end_date"] != DBNull.Value ? Convert.ToDateTime(row["end_date"]) : (DateTime?)null;
                    // The expected return is the stored actual_return column when present,
                    // otherwise the day after end_date. For example, a leave ending on the 10th is
                    // expected back on the 11th.
                    var expReturn = row["actual_return"] != DBNull.Value ? Convert.ToDateTime(row["actual_return"]) :
                                    endDate.HasValue ? endDate.Value.AddDays(1) : (DateTime?)null;
                    var actualReturn = row["actual_return_date"] != DBNull.Value ? Convert.ToDateTime(row["actual_return_date"]) : (DateTime?)null;

                    string statusText; SolidColorBrush statusBg; SolidColorBrush statusFg;
                    // Checks run in order: Returned, then Overdue (expected return on or before
                    // today), then On Leave (end on or after today), then Awaiting. A leave ending
                    // today is expected tomorrow, so it shows On Leave. One that ended yesterday
                    // is expected today and already shows Overdue. Awaiting covers rows with no
                    // dates, or an end date in the past with a stored expected return still ahead.
                    if (actualReturn.HasValue)
                    { statusText = _language==0?"✅ عاد":"✅ Returned"; statusBg = TB("#DCFCE7"); statusFg = TB("#166534"); }
                    else if (expReturn.HasValue && expReturn.Value <= today)
                    { statusText = _language==0?"⚠️ متأخر":"⚠️ Overdue"; statusBg = TB("#FEE2E2"); statusFg = TB("#991B1B"); }
                    else if (endDate.HasValue && endDate.Value >= today)
                    { statusText = _language==0?"🏖️ في إجازة":"🏖️ On Leave"; statusBg = TB("#DBEAFE"); statusFg = TB("#1E40AF"); }
                    else { statusText = _language==0?"⏳ ينتظر":"⏳ Awaiting"; statusBg = TB("#FEF3C7"); statusFg = TB("#92400E"); }

                    // emp_name joins the code and the name, so the search box matches either.
                    // Start and end are shown as MM/dd without a year, and total_days with one
                    // decimal.
                    _allRows.Add(new ReturnRow
                    {
                        Id = Convert.ToInt32(row["Id"]),
                        request_code = row["request_code"]?.ToString() ?? "",
                        emp_id = row["emp_id"]?.ToString() ?? "",
                        leave_type_id = row["leave_type_id"]?.ToString() ?? "",
                        emp_name = $"{row["emp_code"]} - {row["ename"]}",
                        leave_type = row["ltname"]?.ToString() ?? "",
                        start_display = row["start_date"] != DBNull.Value ? Convert.ToDateTime(row["start_date"]).ToString("MM/dd") : "",
                        end_display = endDate?.ToString("MM/dd") ?? "",
                        total_days = row["total_days"] != DBNull.Value ? Convert.ToDecimal(row["total_days"]).ToString("N1") : "",
                        expected_return = expReturn?.ToString("yyyy-MM-dd") ?? "",
                        actual_return = actualReturn?.ToString("yyyy-MM-dd") ?? "—",
                        return_status = statusText, return_bg = statusBg, return_fg = statusFg,
                        end_date = endDate, actual_return_date = actualReturn,
                        start_date = row["start_date"] != DBNull.Value ? Convert.ToDateTime(row["start_date"]) : (DateTime?)null,
                    });
                }
                // Leaves recorded only in leave_history without a request code —
                // still on leave until a return is recorded here.
                var histRows = new List<ReturnRow>();
                // Errors in the history query are swallowed, so a failure here only drops the
                // history rows while the request rows still load.
                try
                {
                    string hn = _language == 0 ? "full_name_ar" : "full_name_en";
                    // Picks non-deleted history entries that have a travel start, no travel end
                    // and an empty request code. These are trips still open, with nothing else
                    // tracking them.
                    var dtH = DatabaseHelper.ExecuteQuery(
                        "SELECT lh.Id, lh.code, lh.emp_code, e." + hn + @" AS ename,
                        lh.series_label, lh.leave_type, lh.travel_from
                    FROM leave_history lh
                    LEFT JOIN employees e ON e.emp_code = lh.emp_code
                    WHERE ISNULL(lh.is_deleted, 0) = 0
                      AND lh.travel_from IS NOT NULL AND lh.travel_to IS NULL
                      AND ISNULL(lh.request_code, N'') = N''
                    ORDER BY lh.travel_from");
                    foreach (DataRow hr in dtH.Rows)
                    {
                        // travel_from becomes start_date. It is the lower bound for a return date
                        // and the base of the day count in RecordHistoryReturn.
                        var ts = hr["travel_from"] != DBNull.Value ? Convert.ToDateTime(hr["travel_from"]) : (DateTime?)null;
                        // FromHistory sends writes to RecordHistoryReturn. series_label fills the
                        // code column. With no end_date these rows never count as overdue, and
                        // UpdateKPIs counts them as currently on leave. The start date is shown as
                        // yyyy-MM-dd, not MM/dd.
                        histRows.Add(new ReturnRow
                        {
                            Id = Convert.ToInt32(hr["Id"]),
                            FromHistory = true,
                            hist_code = hr["code"]?.ToString() ?? "",
                            request_code = hr["series_label"]?.ToString() ?? "",
                            emp_id = hr["emp_code"]?.ToString() ?? "",
                            emp_name = $"{hr["emp_code"]} - {hr["ename"]}",
                            leave_type = hr["leave_type"]?.ToString() ?? "",
                            start_display = ts?.ToString("yyyy-MM-dd") ?? "",
                            end_display = "",
                            total_days = "",
                            expected_return = "",
                            actual_return = "—",
                            return_status = _language == 0 ? "🏖️ في إجازة (سجل الإجازات)" : "🏖️ On Leave (Leave History)",
                            return_bg = TB("#DBEAFE"), return_fg = TB("#1E40AF"),
                            start_date = ts,
                        });
                    }
                }
                catch { }
                // Inserting at index 0 places all history rows above the request rows, keeping
                // their travel_from order.
                _allRows.InsertRange(0, histRows);

                // Runs after both row sources are merged and before ApplyFilter, so the rows bound
                // to the grid already carry their workflow fields.
                int rjPending = AttachRejoin();
                UpdateKPIs();
                ApplyFilter();
                // The count covers history rows as well as requests. The pending-rejoin suffix
                // appears only when at least one instance is pending.
                UpdateStatus((_language == 0 ? $"{_allRows.Count} إجازة معتمدة" : $"{_allRows.Count} approved leaves")
                    + (rjPending > 0 ? (_language == 0 ? $" · {rjPending} مباشرة بانتظار الاعتماد" : $" · {rjPending} returns awaiting approval") : ""), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Maps each ref_code to one workflow instance and copies that instance's fields onto
        /// unreturned rows. Because the query sorts Pending first and then by descending Id, and
        /// only the first row per key is kept, a pending instance wins over an approved one, and
        /// the newest wins within the same status. Returns the number of rows given a pending
        /// instance.
        /// </summary>
        private int AttachRejoin()
        {
            var latest = new Dictionary<string,System.Data.DataRow>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // Any failure here or in the query below is swallowed and leaves the map empty, so
                // rows then show no workflow state.
                WorkflowSchema.EnsureLocal();
                // The category, company and Pending/Approved status filter the instances.
                // is_deleted is compared as lower-case text, so both '1' and 'true' count as
                // deleted.
                var d = DatabaseHelper.ExecuteQuery($@"
                    SELECT ref_code, request_code, status, ISNULL(payload,'') AS payload, ISNULL(step_name,'') AS step_name,
                        ISNULL(NULLIF(current_approvers,''), ISNULL(current_approver,'')) AS approvers
                    FROM request_instances
                    WHERE category = N'{ApprovalFlow.CatRejoin}' AND company_id = {App.CompanyId} AND status IN ('Pending','Approved')
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    ORDER BY CASE WHEN status = 'Pending' THEN 0 ELSE 1 END, Id DESC");
                foreach (System.Data.DataRow r in d.Rows)
                {
                    string k = r["ref_code"]?.ToString()?.Trim() ?? "";
                    // Keys are trimmed and compared case-insensitively. Empty keys are skipped,
                    // and a key already present is not overwritten.
                    if (k.Length > 0 && !latest.ContainsKey(k)) latest[k] = r;
                }
            }
            catch { }
            int pending = 0;
            bool any = false;
            foreach (var r in _allRows)
            {
                // Rows with a recorded return never take workflow state, so an old approved
                // instance does not reappear on them.
                if (r.actual_return_date.HasValue) continue;
                // RefCode is the same key that SubmitRejoin passes to ApprovalFlow.Start and that
                // BtnRjFlow_Click looks up.
                if (!latest.TryGetValue(r.RefCode, out var w)) continue;
                r.rj_code = w["request_code"]?.ToString() ?? "";
                r.rj_state = w["status"]?.ToString() ?? "";
                // The payload is expected to be exactly yyyy-MM-dd in the invariant culture, as
                // SubmitRejoin writes it. Anything else leaves rj_date null, and
                // BtnRjApprove_Click then refuses to approve.
                r.rj_date = DateTime.TryParseExact((w["payload"]?.ToString() ?? "").Trim(), "yyyy-MM-dd",
                                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dd) ? dd : (DateTime?)null;
                r.rj_approvers = w["approvers"]?.ToString() ?? "";
                string dtxt = r.rj_date?.ToString("yyyy-MM-dd") ?? "";
                // A pending display shows the requested date, the step name and, if any resolve,
                // the approver names. An approved one tells the user to press Record Return, which
                // then records rj_date.
                if (r.rj_state == "Pending")
                {
                    pending++;
                    string who = ApprovalFlow.ApproverNames(r.rj_approvers, _language);
                    r.rj_display = (_language == 0 ? $"⏳ {dtxt} · بانتظار: {w["step_name"]}" : $"⏳ {dtxt} · Awaiting: {w["step_name"]}")
                                   + (who.Length > 0 ? " — " + who : "");
                }
                else r.rj_display = _language == 0 ? $"☑ اعتُمدت {dtxt} — اضغط «تسجيل مباشرة»" : $"☑ Approved {dtxt} — click «Record Return»";
                any = true;
            }
            // The panel and column also stay visible when the setting is off but some row still
            // carries workflow state.
            bool show = _rjOn || any;
            pnlRejoin.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            colRejoin.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            return pending;
        }

        /// <summary>
        /// K1 counts unreturned rows that are history entries or have not yet ended. K2 counts
        /// unreturned rows whose end date is past; it looks at end_date only, so a row shown as
        /// Awaiting is counted here too. K3 counts returns dated today, and K4 counts returns since
        /// the first of the current month.
        /// </summary>
        private void UpdateKPIs()
        {
            var today = DateTime.Today;
            var monthStart = new DateTime(today.Year, today.Month, 1);
            txtK1.Text = _allRows.Count(r => !r.actual_return_date.HasValue && (r.FromHistory || (r.end_date.HasValue && r.end_date.Value >= today))).ToString();
            txtK2.Text = _allRows.Count(r => !r.actual_return_date.HasValue && r.end_date.HasValue && r.end_date.Value < today).ToString();
            txtK3.Text = _allRows.Count(r => r.actual_return_date.HasValue && r.actual_return_date.Value == today).ToString();
            txtK4.Text = _allRows.Count(r => r.actual_return_date.HasValue && r.actual_return_date.Value >= monthStart).ToString();
        }

        /// <summary>
        /// The search text is trimmed and lower-cased, then matched as a substring of emp_name or
        /// request_code; empty text shows every row. A new list is bound each time, so the grid
        /// refreshes.
        /// </summary>
        private void ApplyFilter()
        {
            var f = txtSearch.Text?.Trim().ToLower() ?? "";
            _filtered = string.IsNullOrEmpty(f) ? _allRows.ToList() :
                _allRows.Where(r => r.emp_name.ToLower().Contains(f) || r.request_code.ToLower().Contains(f)).ToList();
            dgLeaves.ItemsSource = _filtered;
        }

        /// <summary>
        /// Filtering runs in memory on each keystroke, with no database query.
        /// </summary>
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();

        /// <summary>
        /// The checks run in this order: a row must be selected and not yet returned. An approved
        /// rejoin records its own date, ignoring the picker. A pending rejoin with the flow on is
        /// refused. Otherwise the picker date is checked, then either submitted for approval or
        /// written directly.
        /// </summary>
        private void BtnRecordReturn_Click(object s, RoutedEventArgs e)
        {
            if (dgLeaves.SelectedItem is not ReturnRow row) { UpdateStatus(_language == 0 ? "اختر إجازة" : "Select a leave", false); return; }
            if (row.actual_return_date.HasValue) { UpdateStatus(_language == 0 ? "تم تسجيل العودة مسبقاً" : "Already returned", false); return; }
            // No confirmation prompt and no cancellation follow here, because the date was already
            // approved in the workflow.
            if (row.rj_state == "Approved" && row.rj_date.HasValue) { RecordReturn(row, row.rj_date.Value.Date, true, ""); return; }
            if (row.rj_state == "Pending" && _rjOn) { UpdateStatus(_language == 0 ? "مباشرة هذه الإجازة بانتظار الاعتماد بالفعل — تُسجَّل تلقائيًا عند الاعتماد النهائي" : "This return is already awaiting approval — it is recorded on final approval", false); return; }
            // An empty picker falls back to today.
            var rd = (dpReturnDate.SelectedDate ?? DateTime.Today).Date;
            if (rd > DateTime.Today) { UpdateStatus(_language == 0 ? "لا يمكن أن يكون تاريخ المباشرة فى المستقبل" : "Return date cannot be in the future", false); return; }
            // The return must fall strictly after the leave start. With a start on the 5th, a
            // return on the 5th is rejected and one on the 6th is accepted.
            if (row.start_date.HasValue && rd <= row.start_date.Value.Date) { UpdateStatus(_language == 0 ? "تاريخ المباشرة يجب أن يكون بعد بداية الإجازة" : "Return date must be after the leave start", false); return; }
            if (_rjOn) { SubmitRejoin(row, rd); return; }
            // With the flow now off, a still-pending instance's code is passed along so that
            // instance is cancelled once the direct write succeeds.
            RecordReturn(row, rd, true, row.rj_state == "Pending" ? row.rj_code : "");
        }

        /// <summary>
        /// Sends the write to the history or request path by FromHistory. cancelFlow is cancelled
        /// only when the write reports success, and okPrefix goes in front of the success message.
        /// </summary>
        private bool RecordReturn(ReturnRow row, DateTime returnDate, bool confirm, string cancelFlow, string okPrefix = "")
        {
            bool ok = row.FromHistory
                ? RecordHistoryReturn(row, returnDate, confirm, okPrefix)
                : RecordLeaveReturn(row, returnDate, confirm, okPrefix);
            if (ok && cancelFlow.Length > 0) ApprovalFlow.Cancel(cancelFlow);
            return ok;
        }

        /// <summary>
        /// The prompt appears only when confirm is true; the approval paths pass false because the
        /// approver has already confirmed. Returns false on cancel or on any exception.
        /// </summary>
        private bool RecordLeaveReturn(ReturnRow row, DateTime returnDate, bool confirm, string okPrefix)
        {
            if (confirm && !msk_ask.Show(_language == 0 ? $"تسجيل مباشرة '{row.emp_name}' بتاريخ {returnDate:yyyy-MM-dd}؟"
                                                        : $"Record return for '{row.emp_name}' on {returnDate:yyyy-MM-dd}?")) return false;
            try
            {
                // The row is matched by request_code, not Id, with single quotes doubled inside
                // the literal.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_requests SET actual_return_date='{returnDate:yyyy-MM-dd}',
                    modified_by={App.UserCode}, modified_date=GETDATE() WHERE request_code=N'{row.request_code.Replace("'", "''")}'");
                if (_syncService != null)
                {
                    var upd = new { request_code = row.request_code, actual_return_date = returnDate.ToString("yyyy-MM-dd") };
                    // The same anonymous object is passed as both arguments, with the row Id
                    // naming the record.
                    _syncService.TrackUpdate("leave_requests", row.Id, upd, upd);
                }

                // إعادة مطابقة حالات الموظفين بعد تسجيل المباشرة
                Work_Hub.Services.LeaveStatusService.ReconcileAll();

                // Accrual runs only for carry-forward leave types with both employee and type
                // codes present. Its boolean result decides whether the renewal note is added.
                if (IsAnnualLeaveType(row.leave_type_id) && !string.IsNullOrEmpty(row.emp_id) && !string.IsNullOrEmpty(row.leave_type_id))
                {
                    var accrualRenewed = Services.LeaveAccrualService.OnReturnFromLeave(
                        row.emp_id, row.leave_type_id, returnDate, _syncService);

                    string renewalInfo = accrualRenewed ? (_language== 0 ? " | 🔄 تجديد دورة الاستحقاق" : " | 🔄 Accrual cycle renewed") : "";
                    // LoadData writes its own count into the status line, so the success message
                    // must come after it to remain visible.
                    LoadData();
                    UpdateStatus(okPrefix + (_language == 0 ? $"تم تسجيل المباشرة ✅" : "Return recorded ✅") + renewalInfo, true);
                }
                else
                {
                    LoadData();
                    UpdateStatus(okPrefix + (_language == 0 ? "تم تسجيل المباشرة ✅" : "Return recorded ✅"), true);
                }
                return true;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); return false; }
        }

        /// <summary>
        /// Shown when rejoin approval is enabled but ApprovalFlow reports no linked workflow for
        /// the rejoin category.
        /// </summary>
        private string NoWorkflowMsg() => _language == 0
            ? "اعتماد مباشرة العمل عبر سير الموافقات مفعّل في «الإعدادات الإقليمية»، لكن لا يوجد مسار له خطوات مربوط بـ«مباشرة العمل بعد الإجازة».\nافتح «مسارات الموافقات»، واختر المسار، وحدّد «مباشرة العمل بعد الإجازة» من «يُستعمل لـ» ثم احفظ. لن تُسجَّل المباشرة قبل ذلك."
            : "Approving rejoining after leave through the workflow is enabled in «Regional Settings», but no workflow with steps is linked to «Rejoining after leave».\nOpen «Approval Workflows», select the workflow, choose «Rejoining after leave» in «Used for» and save. Returns cannot be recorded until then.";

        /// <summary>
        /// Checks for a linked workflow, asks for confirmation, then starts an instance keyed by
        /// RefCode. The return date goes as an invariant yyyy-MM-dd payload, which AttachRejoin
        /// parses back. Pending reloads the page. Final (no step applies) records the return at
        /// once with no second prompt. NotConfigured shows the setup message, and any other outcome
        /// shows a generic failure.
        /// </summary>
        private void SubmitRejoin(ReturnRow row, DateTime d)
        {
            if (!ApprovalFlow.HasLinkedWorkflow(ApprovalFlow.CatRejoin)) { msgs.Show(NoWorkflowMsg()); return; }
            if (!msk_ask.Show(_language == 0 ? $"إرسال مباشرة '{row.emp_name}' بتاريخ {d:yyyy-MM-dd} للاعتماد؟\n\nلن تُسجَّل المباشرة ولن يعود الموظف «نشطًا» إلا بعد الاعتماد النهائي."
                                             : $"Send the return of '{row.emp_name}' on {d:yyyy-MM-dd} for approval?\n\nThe return is not recorded and the employee does not become «Active» until final approval.")) return;
            // Description text for the workflow instance, built from the employee, the code and
            // the date.
            string d1 = $"{row.emp_name} — {row.request_code} ({d:yyyy-MM-dd})";
            var (o, _, stepName) = ApprovalFlow.Start(ApprovalFlow.CatRejoin, row.RefCode, row.emp_id, d1, "", "", d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            switch (o)
            {
                case ApprovalFlow.Outcome.Pending:
                    LoadData();
                    UpdateStatus((_language == 0 ? "أُرسلت المباشرة للاعتماد ✅ — الخطوة الحالية: " : "Return sent for approval ✅ — current step: ") + stepName, true);
                    break;
                case ApprovalFlow.Outcome.Final:
                    RecordReturn(row, d, false, "", _language == 0 ? "لا توجد خطوة اعتماد تنطبق على هذا الموظف — " : "No approval step applies to this employee — ");
                    break;
                case ApprovalFlow.Outcome.NotConfigured: msgs.Show(NoWorkflowMsg()); break;
                default: UpdateStatus(_language == 0 ? "تعذّر إرسال المباشرة للاعتماد" : "Could not send the return for approval", false); break;
            }
        }

        /// <summary>
        /// Guard shared by approve and reject. It needs a selected row, a pending instance with a
        /// request code, and a current user who can act on the stored approvers. On failure it sets
        /// the status and returns null.
        /// </summary>
        private ReturnRow PendingRejoinRow()
        {
            if (dgLeaves.SelectedItem is not ReturnRow row) { UpdateStatus(_language == 0 ? "اختر إجازة" : "Select a leave", false); return null; }
            if (row.rj_state != "Pending" || row.rj_code.Length == 0) { UpdateStatus(_language == 0 ? "لا توجد مباشرة بانتظار الاعتماد لهذه الإجازة" : "There is no return awaiting approval for this leave", false); return null; }
            if (!ApprovalFlow.CanAct(row.rj_approvers))
            {
                string who = ApprovalFlow.ApproverNames(row.rj_approvers, _language);
                UpdateStatus((_language == 0 ? "هذه الخطوة ليست لك — بانتظار: " : "This step is not assigned to you — awaiting: ") + who, false); return null;
            }
            return row;
        }

        /// <summary>
        /// Approves the current step. Pending means the instance moved on, and msg is shown as the
        /// next step. Final records the requested date through RecordReturn with no further prompt.
        /// Any other outcome shows msg, or a fallback text when msg is empty.
        /// </summary>
        private void BtnRjApprove_Click(object s, RoutedEventArgs e)
        {
            var row = PendingRejoinRow(); if (row == null) return;
            // A pending instance without a parseable date cannot be approved, since there would be
            // no date to record.
            if (!row.rj_date.HasValue) { UpdateStatus(_language == 0 ? "تاريخ المباشرة غير محفوظ في الطلب — ارفضه وأرسله من جديد" : "The return date is missing — reject it and send it again", false); return; }
            if (!msk_ask.Show(_language == 0 ? $"اعتماد مباشرة '{row.emp_name}' بتاريخ {row.rj_date:yyyy-MM-dd}؟" : $"Approve the return of '{row.emp_name}' on {row.rj_date:yyyy-MM-dd}?")) return;
            var (o, msg) = ApprovalFlow.Act(row.rj_code, "Approve", "");
            if (o == ApprovalFlow.Outcome.Pending) { LoadData(); UpdateStatus((_language == 0 ? "✅ انتقلت المباشرة إلى: " : "✅ Moved to: ") + msg, true); return; }
            if (o == ApprovalFlow.Outcome.Final) { RecordReturn(row, row.rj_date.Value.Date, false, "", _language == 0 ? "اعتماد نهائي — " : "Final approval — "); return; }
            msgs.Show(msg.Length > 0 ? msg : (_language == 0 ? "تعذّر الاعتماد" : "Could not approve"));
        }

        /// <summary>
        /// Only a Rejected outcome counts as success. After the reload the rejected instance is no
        /// longer Pending or Approved, so AttachRejoin drops it from the row and a new return can
        /// be submitted.
        /// </summary>
        private void BtnRjReject_Click(object s, RoutedEventArgs e)
        {
            var row = PendingRejoinRow(); if (row == null) return;
            if (!LeaveDecision.AskRejectReason(Window.GetWindow(this), _language, out var reason)) return;
            var (o, msg) = ApprovalFlow.Act(row.rj_code, "Reject", reason);
            if (o != ApprovalFlow.Outcome.Rejected) { msgs.Show(msg.Length > 0 ? msg : (_language == 0 ? "تعذّر الرفض" : "Could not reject")); return; }
            LoadData();
            UpdateStatus(_language == 0 ? "رُفضت المباشرة — يبقى الموظف في إجازة، ويمكن إرسال مباشرة جديدة بالتاريخ الصحيح" : "Return rejected — the employee stays on leave; a new return can be sent with the correct date", true);
        }

        /// <summary>
        /// Opens the workflow status window only if ApprovalFlow finds an instance for the row's
        /// RefCode in the rejoin category.
        /// </summary>
        private void BtnRjFlow_Click(object s, RoutedEventArgs e)
        {
            if (dgLeaves.SelectedItem is not ReturnRow row) { UpdateStatus(_language == 0 ? "اختر إجازة" : "Select a leave", false); return; }
            if (ApprovalFlow.Instance(ApprovalFlow.CatRejoin, row.RefCode) == null)
            { UpdateStatus(_language == 0 ? "لم تُرسل مباشرة هذه الإجازة للاعتماد" : "No return was sent for approval for this leave", false); return; }
            WorkflowStatusWindow.ShowFor(Window.GetWindow(this), ApprovalFlow.CatRejoin, row.RefCode, row.emp_name);
        }

        /// <summary>
        /// Fills the picker with the recorded return date, or else with the requested rejoin date.
        /// Rows with neither leave the picker unchanged.
        /// </summary>
        private void DgLeaves_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgLeaves.SelectedItem is ReturnRow r && r.actual_return_date.HasValue) dpReturnDate.SelectedDate = r.actual_return_date.Value.Date;
            else if (dgLeaves.SelectedItem is ReturnRow r2 && r2.rj_date.HasValue) dpReturnDate.SelectedDate = r2.rj_date.Value.Date;
        }

        /// <summary>تعديل تاريخ مباشرة عمل مسجَّلة مسبقًا لطلب إجازة.</summary>
        private void BtnEditReturn_Click(object s, RoutedEventArgs e)
        {
            if (dgLeaves.SelectedItem is not ReturnRow row) { UpdateStatus(_language == 0 ? "اختر إجازة" : "Select a leave", false); return; }
            // Only request rows with a recorded return can be edited; open history trips go
            // through Record Return instead.
            if (row.FromHistory || !row.actual_return_date.HasValue) { UpdateStatus(_language == 0 ? "لم تُسجَّل مباشرة لهذه الإجازة بعد — استخدم «تسجيل مباشرة»" : "No return recorded for this leave yet — use \"Record Return\"", false); return; }
            var oldD = row.actual_return_date.Value.Date;
            var newD = (dpReturnDate.SelectedDate ?? DateTime.Today).Date;
            // Selecting the row already set the picker to the recorded date, so an unchanged
            // picker means no new date was chosen.
            if (newD == oldD) { UpdateStatus(_language == 0 ? "اختر التاريخ الصحيح من خانة تاريخ المباشرة" : "Pick the correct date in the return date box", false); return; }
            if (newD > DateTime.Today) { UpdateStatus(_language == 0 ? "لا يمكن أن يكون تاريخ المباشرة فى المستقبل" : "Return date cannot be in the future", false); return; }
            if (row.start_date.HasValue && newD <= row.start_date.Value.Date) { UpdateStatus(_language == 0 ? "تاريخ المباشرة يجب أن يكون بعد بداية الإجازة" : "Return date must be after the leave start", false); return; }
            if (!msk_ask.Show(_language == 0
                ? $"تعديل مباشرة '{row.emp_name}'\n\nمن {oldD:yyyy-MM-dd} إلى {newD:yyyy-MM-dd}؟\n\nأعد تشغيل مسير الرواتب للأشهر المتأثرة بعد التعديل."
                : $"Change the return of '{row.emp_name}'\n\nfrom {oldD:yyyy-MM-dd} to {newD:yyyy-MM-dd}?\n\nRun the payroll again for the affected months afterwards.")) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_requests SET actual_return_date='{newD:yyyy-MM-dd}',
                    modified_by={App.UserCode}, modified_date=GETDATE() WHERE request_code=N'{row.request_code.Replace("'", "''")}'");
                if (_syncService != null)
                {
                    var upd = new { request_code = row.request_code, actual_return_date = newD.ToString("yyyy-MM-dd") };
                    _syncService.TrackUpdate("leave_requests", row.Id, upd, upd);
                }

                // دورة الاستحقاق: تُنقل بدايتها من تاريخ المباشرة القديم إلى الجديد.
                string accrualInfo = "";
                // For carry-forward types, ShiftPeriodStart moves the accrual period start from
                // the old return date to the new one. Its result decides whether the note is
                // added.
                if (IsAnnualLeaveType(row.leave_type_id) && !string.IsNullOrEmpty(row.emp_id)
                    && Services.LeaveAccrualService.ShiftPeriodStart(row.emp_id, row.leave_type_id, oldD, newD, _syncService))
                    accrualInfo = _language == 0 ? " | 🔄 نُقلت بداية دورة الاستحقاق" : " | 🔄 Accrual cycle start moved";

                // إعادة مطابقة حالات الموظفين بعد التعديل.
                Work_Hub.Services.LeaveStatusService.ReconcileAll();
                // Reloads after reconciliation so the grid and KPIs show the new date.
                LoadData();
                UpdateStatus((_language == 0 ? "تم تعديل تاريخ المباشرة ✅" : "Return date changed ✅") + accrualInfo, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // مباشرة إجازة مسجَّلة بسجل الإجازات فقط: يُغلق السفر
        // (نهاية السفر = يوم قبل المباشرة).
        private bool RecordHistoryReturn(ReturnRow row, DateTime returnDate, bool confirm, string okPrefix)
        {
            // Closes an open history trip. travel_to is set to the day before the return, and the
            // inclusive day count runs from travel_from. A trip starting on the 1st with a return
            // on the 11th gets travel_to on the 10th and 10 days.
            if (!row.start_date.HasValue) { UpdateStatus(_language == 0 ? "لا يوجد تاريخ سفر" : "No travel date", false); return false; }
            var travelTo = returnDate.AddDays(-1);
            decimal days = (decimal)((travelTo.Date - row.start_date.Value.Date).TotalDays + 1);
            // The prompt shows the travel range and the day count rounded to a whole number.
            if (confirm && !msk_ask.Show(_language == 0 ? $"تسجيل مباشرة '{row.emp_name}' بتاريخ {returnDate:yyyy-MM-dd}؟\n\n{row.request_code}: السفر {row.start_date:yyyy-MM-dd} ← العودة {travelTo:yyyy-MM-dd} ({days:0} يوماً)"
                                                         : $"Record return for '{row.emp_name}' on {returnDate:yyyy-MM-dd}?\n\n{row.request_code}: travel {row.start_date:yyyy-MM-dd} → {travelTo:yyyy-MM-dd} ({days:0} days)")) return false;
            try
            {
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                string ec = row.hist_code.Replace("'", "''");
                // The row is matched by hist_code. days is formatted with the invariant culture so
                // the SQL literal always uses a dot as the decimal separator.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_history SET travel_to='{travelTo:yyyy-MM-dd}',
                    total_days_taken={days.ToString(inv)} WHERE code=N'{ec}'");
                if (_syncService != null)
                {
                    // Sync tracking errors are swallowed, so the local update stands even when
                    // tracking fails.
                    try
                    {
                        _syncService.TrackUpdate("leave_history", row.Id,
                            new Dictionary<string, object> { { "code", row.hist_code } },
                            new
                            {
                                code = row.hist_code,
                                personnel_number = row.emp_id,
                                travel_to = travelTo,
                                total_days_taken = days,
                                is_returned = false,
                            });
                    }
                    catch { }
                }
                // Once travel_to is set the entry no longer meets the history query's condition,
                // so the reload removes it from the list.
                Work_Hub.Services.LeaveStatusService.ReconcileAll();
                LoadData();
                UpdateStatus(okPrefix + (_language == 0 ? "تم تسجيل المباشرة ✅" : "Return recorded ✅"), true);
                return true;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); return false; }
        }

        /// <summary>
        /// التحقق من نوع الإجازة إن كان "سنوية" عبر is_carry_forward
        /// </summary>
        private bool IsAnnualLeaveType(string leaveTypeCode)
        {
            // Treats a type as annual when its is_carry_forward flag is true. An empty code, a
            // missing row, a null value or any exception returns false, and the accrual steps are
            // then skipped.
            try
            {
                if (string.IsNullOrEmpty(leaveTypeCode)) return false;
                var v = DatabaseHelper.ExecuteScalar<object>("\r\n                    SELECT ISNULL(is_carry_forward, 0)\r\n                    FROM leave_types\r\n                    WHERE code = N'"+ leaveTypeCode.Replace("'", "''") + "'\r\n                      ");
                return v != null && v != DBNull.Value && Convert.ToBoolean(v);
            }
            catch { return false; }
        }

        /// <summary>
        /// Writes a UTF-8, tab-separated text file to the desktop. It holds the title, a KPI line,
        /// a header and the filtered rows (without total_days). The file name carries only the
        /// date, so a second export on the same day overwrites the first.
        /// </summary>
        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var lines = new List<string> { txtPageTitle.Text, $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text} | {lblK4.Text}: {txtK4.Text}", "" };
                lines.Add(_language == 0 ? "الرقم\tالموظف\tالنوع\tمن\tإلى\tمفترض\tفعلي\tالحالة" : "Code\tEmployee\tType\tFrom\tTo\tExpected\tActual\tStatus");
                foreach (var r in _filtered) lines.Add($"{r.request_code}\t{r.emp_name}\t{r.leave_type}\t{r.start_display}\t{r.end_display}\t{r.expected_return}\t{r.actual_return}\t{r.return_status}");
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"ReturnFromLeave_{DateTime.Now:yyyyMMdd}.txt");
                System.IO.File.WriteAllLines(path, lines, System.Text.Encoding.UTF8);
                UpdateStatus((_language == 0 ? "تم التصدير: " : "Exported: ") + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the shared App report fields for the preview window. Eight columns get headers and
        /// widths, the remaining columns are zeroed, and only data1 to data8 are filled from
        /// _filtered. The header line carries the first three KPIs only. With no visible rows it
        /// stops before touching any App field.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_filtered.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Clears values that an earlier report may have left in the shared App arrays.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0; for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i]=0;App.rep_cols_wl[i]=0;App.rep_cols_l2[i]=0;App.rep_cols_wl2[i]=0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                int cc = 9;
                App.rep_cols[1] = colReqCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colType.Header?.ToString() ?? ""; App.rep_cols[4] = colStart.Header?.ToString() ?? "";
                App.rep_cols[5] = colEnd.Header?.ToString() ?? ""; App.rep_cols[6] = colDays.Header?.ToString() ?? "";
                App.rep_cols[7] = colExpReturn.Header?.ToString() ?? ""; App.rep_cols[8] = colActReturn.Header?.ToString() ?? "";
                App.rep_cols_w[1]=2;App.rep_cols_w[2]=5;App.rep_cols_w[3]=2;App.rep_cols_w[4]=2;App.rep_cols_w[5]=2;App.rep_cols_w[6]=2;App.rep_cols_w[7]=2.5;App.rep_cols_w[8]=2.5;
                for (int i = cc; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Each data array gets one slot more than the row count; the last slot is never
                // filled.
                int rc = _filtered.Count + 1;
                App.data1=new string[rc];App.data2=new string[rc];App.data3=new string[rc];App.data4=new string[rc];App.data5=new string[rc];App.data6=new string[rc];App.data7=new string[rc];App.data8=new string[rc];App.data9=new string[rc];App.data10=new string[rc];App.data11=new string[rc];App.data12=new string[rc];App.data13=new string[rc];App.data14=new string[rc];App.data15=new string[rc];App.data16=new string[rc];App.data17=new string[rc];App.data18=new string[rc];App.data19=new string[rc];App.data20=new string[rc];App.data21=new string[rc];App.data22=new string[rc];App.data23=new string[rc];App.data24=new string[rc];App.data25=new string[rc];App.data26=new string[rc];
                App.datasignature1=new string[rc];App.datasignature2=new string[rc];App.datasignature3=new string[rc];App.datasignature4=new string[rc];App.datasignature5=new string[rc];App.datasignature6=new string[rc];App.datasignature7=new string[rc];App.datasignature8=new string[rc];App.datasignature9=new string[rc];App.datasignature10=new string[rc];App.datasignature11=new string[rc];App.datasignature12=new string[rc];App.datasignature13=new string[rc];App.datasignature14=new string[rc];
                App.datalast1=new string[rc];App.datalast2=new string[rc];App.datalast3=new string[rc];App.datalast4=new string[rc];App.datalast5=new string[rc];App.datalast6=new string[rc];App.datalast7=new string[rc];App.datalast8=new string[rc];App.datalast9=new string[rc];App.datalast10=new string[rc];App.datalast11=new string[rc];App.datalast12=new string[rc];App.datalast13=new string[rc];App.datalast14=new string[rc];
                App.data_back_color=new System.Drawing.Color[rc];App.data_Fore_color=new System.Drawing.Color[rc];
                for (int i = 0; i < _filtered.Count; i++) { var r = _filtered[i]; App.data1[i]=r.request_code;App.data2[i]=r.emp_name;App.data3[i]=r.leave_type;App.data4[i]=r.start_display;App.data5[i]=r.end_display;App.data6[i]=r.total_days;App.data7[i]=r.expected_return;App.data8[i]=r.actual_return; }
                App.ReportName = txtPageTitle.Text;
                var pw = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Opens the help window modally, owned by the host window and using the current theme.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var h = new ReturnLeaveHelpWindow(_language); h.ApplyTheme(_isDarkMode); h.Owner = Window.GetWindow(this); h.ShowDialog();
        }
        /// <summary>
        /// Only hides the page; its data and state stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Closes through the desktop host window when it is the owner; otherwise clears the parent
        /// ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop m) m.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl c) c.Content = null;
        }
        /// <summary>
        /// Toast errors are ignored, and the status text and indicator colour are always updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444"); }
        /// <summary>
        /// Parses a hex string into a new brush on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Also stores the mode, so dialogs opened later (help, print preview) use the same theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// Called once in the constructor. Column headers set here are later read as print headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "مباشرة العمل"; txtPageSubtitle.Text = "تسجيل عودة الموظفين من الإجازة";
                lblK1.Text = "في إجازة حالياً"; lblK2.Text = "تأخر في العودة"; lblK3.Text = "عاد اليوم"; lblK4.Text = "عادوا هذا الشهر";
                txtReturnBtn.Text = "تسجيل مباشرة"; txtEditReturnBtn.Text = "تعديل تاريخ المباشرة"; txtSearch.ToolTip = "بحث";
                lblReturnDate.Text = "تاريخ المباشرة:";
                colReqCode.Header = "رقم الطلب"; colEmpName.Header="الموظف"; colType.Header="النوع"; colStart.Header="بداية";
                colEnd.Header="نهاية"; colDays.Header="أيام"; colExpReturn.Header="مفترض العودة"; colActReturn.Header="العودة الفعلية"; colRStatus.Header="الحالة";
                txtStatus.Text = "جاهز";
                txtRjApproveBtn.Text = "✓ اعتماد المباشرة"; txtRjRejectBtn.Text = "✗ رفض المباشرة"; txtRjFlowBtn.Text = "🧭 حالة الاعتماد";
                colRejoin.Header = "اعتماد المباشرة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Return from Leave"; txtPageSubtitle.Text = "Record employee return from leave";
                lblK1.Text = "Currently On Leave"; lblK2.Text = "Overdue Return"; lblK3.Text = "Returned Today"; lblK4.Text = "Returned This Month";
                txtReturnBtn.Text = "Record Return"; txtEditReturnBtn.Text = "Edit Return Date"; txtSearch.ToolTip = "Search";
                lblReturnDate.Text = "Return date:";
                colReqCode.Header="Code"; colEmpName.Header="Employee"; colType.Header="Type"; colStart.Header="Start";
                colEnd.Header="End"; colDays.Header="Days"; colExpReturn.Header="Expected Return"; colActReturn.Header="Actual Return"; colRStatus.Header="Status";
                txtStatus.Text = "Ready";
                txtRjApproveBtn.Text = "✓ Approve Return"; txtRjRejectBtn.Text = "✗ Reject Return"; txtRjFlowBtn.Text = "🧭 Approval Status";
                colRejoin.Header = "Return Approval";
            }
        }
    }
}
