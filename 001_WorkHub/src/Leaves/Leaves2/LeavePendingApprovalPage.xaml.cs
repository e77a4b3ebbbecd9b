/*
 * Shows leave requests for review and lets the user approve, reject, reopen, edit or bulk-approve
 * them, and print the visible list. LoadData reads every request with joined names into _allItems,
 * tags each one with its approval-workflow step when the workflow is on, rebuilds the approver
 * filter, and then ApplyFilters copies the matching rows into _filteredItems, the grid's source.
 * The action handlers work through LeaveDecision and ApprovalFlow, and most of them finish with
 * LoadData, so the grid and counters are rebuilt from the database. ApplyFilters does nothing
 * until Page_Loaded sets Loading, and it also does nothing while _apLoading marks a rebuild of the
 * approver combo.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Leaves.Leaves2
{
    public partial class LeavePendingApprovalPage : System.Windows.Controls.UserControl, IThemeable
    {
        #region Fields
        /// <summary>
        /// Copied from App once in the constructor. A value of 0 selects the Arabic texts and name
        /// columns; any other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the current theme. ApplyTheme updates it, and the dialogs this page opens are
        /// passed this value.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Holds every request from the last LoadData, unfiltered. The summary cards and status
        /// counters count from this list, so they ignore the filters.
        /// </summary>
        private ObservableCollection<LeaveRequestItem> _allItems = new();
        /// <summary>
        /// Bound to the grid in Page_Loaded. ApplyFilters clears and refills this same instance and
        /// never replaces it, so the binding keeps tracking changes.
        /// </summary>
        private ObservableCollection<LeaveRequestItem> _filteredItems = new();
        /// <summary>
        /// Stays null when there is no connection string or when the constructor call throws. Every
        /// use goes through ?., so in that case updates are written locally without being tracked
        /// for sync.
        /// </summary>
        private Services.SyncService? _syncService;
        /// <summary>
        /// Gate for ApplyFilters. It stays false until Page_Loaded, so selection events raised
        /// while the control is being built do not filter an empty list.
        /// </summary>
        private bool Loading = false;
        // الموظف المختار للفلترة (من البحث) — فلتر محلى فى الواجهة
        private string _empFilter = "";
        // سير الموافقات
        private bool _wfOn, _wfAdmin;
        /// <summary>
        /// The current user's employee code from ApprovalFlow.MyEmpCode. WfHidden checks it against
        /// each request's approver and path lists. It is refreshed only while the workflow is on.
        /// </summary>
        private string _wfMe = "";
        /// <summary>
        /// Created by ApplyWorkflowInfo the first time the workflow is found enabled and inserted
        /// into the grid once. After that, only its visibility changes on each load.
        /// </summary>
        private System.Windows.Controls.DataGridTextColumn? _colWfStep;
        // أثناء إعادة بناء قائمة «بانتظار موافقة» لا تُطبّق الفلترة
        private bool _apLoading;
        #endregion

        #region Constructor
        /// <summary>
        /// The permission check runs first. If it fails, the constructor returns before the sync
        /// service, language, theme or Loaded handlers are set up, so the page never loads data.
        /// </summary>
        public LeavePendingApprovalPage()
        {
            InitializeComponent();

            // Read once here. A later theme change reaches the page only through ApplyTheme; a
            // later language change does not reach it at all.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            if (!Services.PermissionGate.CanEdit("leaves")) { Services.PermissionGate.DenyAndClose(this); return; }
            try
            {
                // The sync service is created only when a connection string exists. A failure
                // while creating it is swallowed, which leaves _syncService null.
                if (!string.IsNullOrEmpty(App.dbConns))
                {
                    _syncService = new Services.SyncService(App.dbConns);
                }
            }
            catch { }

            // Texts and headers are set here, before any load, because LoadFilters, the status
            // messages and BtnPrint all read _language and the column headers.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // Handlers run in the order they were added, so data is loaded first and
            // PermissionGate then applies button permissions to the loaded page.
            Loaded += Page_Loaded;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "leaves");
        }
        #endregion

        /// <summary>
        /// Sets up the casual-split checkbox, opens the filter gate, fills the filters and data,
        /// and then binds the grid.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // عرض فصل السنوية على العارضة — للأدمن فقط (قرار عام على مستوى الشركة)
            chkCasualSplit.IsChecked = Services.LeaveDecision.CasualSplitOn;
            // The checkbox shows the company-wide setting from LeaveDecision.CasualSplitOn, but
            // only admins can see it; for everyone else it is collapsed.
            chkCasualSplit.Visibility = Services.PermissionGate.IsAdmin
                ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // Set before LoadFilters and LoadData so that the ApplyFilters call at the end of
            // LoadData actually fills _filteredItems.
            Loading = true;
            LoadFilters();
            LoadData();
            // Binding after the first fill is enough, because ApplyFilters always refills this
            // same collection instance.
            dgLeaves.ItemsSource = _filteredItems;
        }

        #region Load Filters
        /// <summary>
        /// Fills the employee search list and the department and leave-type combos. Each list
        /// starts with an "all" entry whose code is empty, and ApplyFilters reads an empty code as
        /// "no filter". A single try covers all three lists, so if one query fails, the lists after
        /// it stay unfilled and no message is shown.
        /// </summary>
        private void LoadFilters()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                // The empty code for this entry becomes an empty _empFilter in
                // searchEmployee_ItemSelected, which removes the employee filter.
                searchEmployee.AddItem(_language == 0 ? "جميع الموظفين" : "All Employees", "");
                // The name column is one of two fixed column names chosen by language, so the list
                // is sorted by the name the user sees.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameCol} as Name FROM employees WHERE is_active=1 ORDER BY {nameCol}").Rows)
                {
                    searchEmployee.AddItem(row["Name"]?.ToString() ?? "", row["emp_code"]?.ToString() ?? "");
                }

                var deptItems = new ObservableCollection<object> { new LookupOption { Id = "", Name = _language == 0 ? "جميع الأقسام" : "All Departments" } };
                string deptNameCol = _language == 0 ? "aname" : "ename";
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {deptNameCol} as Name FROM departments WHERE is_active=1 ORDER BY {deptNameCol}").Rows)
                    deptItems.Add(new LookupOption { Id = row["code"]?.ToString() ?? "", Name = row["Name"]?.ToString() ?? "" });
                // Index 0 is the "All Departments" entry, so the page starts with no department
                // filter.
                cmbDepartment.ItemsSource = deptItems; cmbDepartment.SelectedIndex = 0;

                // Unlike employees and departments, leave types are sorted by code rather than by
                // name.
                var ltItems = new ObservableCollection<object> { new LookupOption { Id = "", Name = _language == 0 ? "جميع الأنواع" : "All Types" } };
                string ltName = _language == 0 ? "aname" : "ename";
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {ltName} as Name FROM leave_types WHERE is_active=1 ORDER BY code").Rows)
                    ltItems.Add(new LookupOption { Id = row["code"]?.ToString() ?? "", Name = row["Name"]?.ToString() ?? "" });
                cmbLeaveType.ItemsSource = ltItems; cmbLeaveType.SelectedIndex = 0;
                // Only search behaviour is attached here. The approver combo's items are filled
                // later by LoadApproverFilter on each LoadData.
                Helpers.ComboSearch.Attach(cmbApprover);
            }
            catch { }
        }
        #endregion

        #region Load Data
        /// <summary>
        /// Reloads everything: it reads all requests, adds workflow data, rebuilds the approver
        /// filter, reapplies the filters and refreshes the counters. Any exception in the try ends
        /// with a failure status message.
        /// </summary>
        private void LoadData()
        {
            // Called before the query and outside the try block, so an exception here goes to the
            // caller instead of becoming a status message.
            LeaveDelegateWindow.EnsureLocalColumn();
            // Cleared first, so a failed query leaves _allItems empty.
            _allItems.Clear();
            try
            {
                string empName = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string deptName = _language == 0 ? "d.aname" : "d.ename";
                string ltName = _language == 0 ? "lt.aname" : "lt.ename";

                // LEFT JOINs keep requests whose employee, department, leave type or delegate row
                // is missing; those names come back empty. Rows sort as Pending, then Draft, then
                // Approved, then every other status, newest first within each group. For example,
                // a Rejected request sorts after every Approved one.
                string query = $@"SELECT lr.Id, lr.request_code, lr.emp_id, lr.leave_type_id,
                    lr.start_date, lr.end_date, lr.total_days, lr.is_half_day, lr.half_day_period,
                    lr.reason, lr.contact_during_leave, lr.delegate_emp_id, lr.delegate_phone, lr.attachment_path,
                    lr.status, lr.rejection_reason, lr.notes, lr.created_date,
                    {empName} as emp_name, e.emp_code,
                    {deptName} as dept_name,
                    {ltName} as leave_type_name,
                    {(_language == 0 ? "del.full_name_ar" : "del.full_name_en")} as delegate_name
                FROM leave_requests lr
                LEFT JOIN employees e ON lr.emp_id = e.emp_code
                LEFT JOIN departments d ON e.dept_id = d.code
                LEFT JOIN leave_types lt ON lr.leave_type_id = lt.code
                LEFT JOIN employees del ON lr.delegate_emp_id = del.emp_code
                ORDER BY CASE lr.status WHEN 'Pending' THEN 0 WHEN 'Draft' THEN 1 WHEN 'Approved' THEN 2 ELSE 3 END, lr.created_date DESC";

                DataTable dt = DatabaseHelper.ExecuteQuery(query);
                foreach (DataRow row in dt.Rows)
                {
                    // The columns read with ?.ToString() turn DBNull into an empty string.
                    // Nullable dates become null on DBNull, and total_days becomes 0.
                    _allItems.Add(new LeaveRequestItem
                    {
                        RequestId = Convert.ToInt32(row["Id"]),
                        RequestCode = row["request_code"]?.ToString() ?? "",
                        EmployeeId = row["emp_id"]?.ToString() ?? "",
                        EmployeeName = row["emp_name"]?.ToString() ?? "",
                        EmployeeCode = row["emp_code"]?.ToString() ?? "",
                        DepartmentName = row["dept_name"]?.ToString() ?? "",
                        LeaveTypeId = row["leave_type_id"]?.ToString() ?? "",
                        LeaveTypeName = row["leave_type_name"]?.ToString() ?? "",
                        StartDate = row["start_date"] != DBNull.Value ? Convert.ToDateTime(row["start_date"]) : null,
                        EndDate = row["end_date"] != DBNull.Value ? Convert.ToDateTime(row["end_date"]) : null,
                        TotalDays = row["total_days"] != DBNull.Value ? Convert.ToDecimal(row["total_days"]) : 0,
                        IsHalfDay = row["is_half_day"] != DBNull.Value && Convert.ToBoolean(row["is_half_day"]),
                        HalfDayPeriod = row["half_day_period"]?.ToString() ?? "",
                        Reason = row["reason"]?.ToString() ?? "",
                        ContactDuringLeave = row["contact_during_leave"]?.ToString() ?? "",
                        DelegateEmpId = row["delegate_emp_id"]?.ToString() ?? "",
                        DelegateName = row["delegate_name"]?.ToString() ?? "",
                        DelegatePhone = row["delegate_phone"]?.ToString() ?? "",
                        AttachmentPath = row["attachment_path"]?.ToString() ?? "",
                        Status = row["status"]?.ToString() ?? "Pending",
                        RejectionReason = row["rejection_reason"]?.ToString() ?? "",
                        Notes = row["notes"]?.ToString() ?? "",
                        RequestDate = row["created_date"] != DBNull.Value ? Convert.ToDateTime(row["created_date"]) : null
                    });
                }

                // Order matters here. LoadApproverFilter and ApplyFilters both read the workflow
                // fields and WfHidden, so ApplyWorkflowInfo must fill those fields first.
                ApplyWorkflowInfo();
                LoadApproverFilter();
                ApplyFilters();
                UpdateSummaryCards();
                // Counts Pending requests across the whole load, regardless of the filters.
                txtTotalCount.Text = _allItems.Count(r => r.Status == "Pending").ToString();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        #region Approval workflow

        /// <summary>تحديد الطلبات التى فى نظام موافقة، وربط كل طلب بخطوته الحالية.</summary>
        private void ApplyWorkflowInfo()
        {
            // Checked again on every load, so switching the workflow on or off takes effect after
            // a refresh.
            _wfOn = Services.ApprovalFlow.Enabled("Leave");

            // عمود «الخطوة الحالية» يظهر فقط حين يكون النظام مفعلاً
            if (_colWfStep == null && _wfOn)
            {
                // The column is built in code and bound to WfDisplay. The same binding feeds the
                // tooltip, so text cut off by the ellipsis can still be read in full.
                _colWfStep = new DataGridTextColumn
                {
                    Header = _language == 0 ? "الخطوة الحالية" : "Current step",
                    Binding = new System.Windows.Data.Binding("WfDisplay"),
                    Width = 200
                };
                var cs = new Style(typeof(TextBlock));
                cs.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center));
                cs.Setters.Add(new Setter(TextBlock.MarginProperty, new Thickness(8, 0, 8, 0)));
                cs.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
                cs.Setters.Add(new Setter(TextBlock.ToolTipProperty,
                    new System.Windows.Data.Binding("WfDisplay")));
                _colWfStep.ElementStyle = cs;
                // The column is inserted just before the status column. If colStatus is not in the
                // grid, IndexOf returns -1 and the column is appended at the end.
                var idx = dgLeaves.Columns.IndexOf(colStatus);
                dgLeaves.Columns.Insert(idx < 0 ? dgLeaves.Columns.Count : idx, _colWfStep);
            }
            // The column is only created while the workflow is on. If it was created on an earlier
            // load, it is hidden when the workflow is off.
            if (_colWfStep != null)
                _colWfStep.Visibility = _wfOn ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // When the workflow is off, items keep their freshly built workflow fields. WfHidden
            // then returns false for every item, and approvals take the direct path.
            if (!_wfOn) return;

            // The identity and admin flag are read only while the workflow is on. They feed
            // WfHidden.
            _wfMe = Services.ApprovalFlow.MyEmpCode();
            _wfAdmin = Services.ApprovalFlow.IsAdmin();

            // الطلبات القديمة (قبل تفعيل النظام) تدخل سيره تلقائياً بأثر رجعى
            Services.ApprovalFlow.EnsureLeaveStarted();

            // PendingMap is keyed by request code. Requests missing from it are skipped and keep
            // empty workflow fields, which the rest of the page treats as "not in a workflow".
            var map = Services.ApprovalFlow.PendingMap("Leave");
            foreach (var item in _allItems)
            {
                if (!map.TryGetValue(item.RequestCode, out var wf)) continue;
                item.WfCode = wf.ReqCode;
                item.WfStep = wf.Step;
                item.WfApprover = wf.Approver;
                item.WfPath = wf.Path;
                // The approver field can hold several codes. ApproverNames turns them into display
                // names in the current language, and those names appear in the "awaiting" message.
                item.WfApproverName = Services.ApprovalFlow.ApproverNames(wf.Approver, _language);
            }
        }

        /// <summary>فلتر «بانتظار موافقة» — يظهر حين يكون سير الموافقات مفعلاً.</summary>
        private void LoadApproverFilter()
        {
            try
            {
                // The previous selection is remembered so it can be restored after the items are
                // replaced.
                var prevSel = cmbApprover.SelectedValue?.ToString() ?? "";
                // Only Pending requests in a workflow that the user can see count. Each request's
                // approver list is split, trimmed, cleared of blanks and de-duplicated, ignoring
                // case, and codes are then grouped across requests. For example, request A with
                // "E1, e1,E2" and request B with "E2" give E1 (1) and E2 (2), sorted by name.
                var group = _allItems.Where(r => _wfOn && r.Status == "Pending" && r.WfCode.Length > 0 && !WfHidden(r))
                        .SelectMany(r => Services.ApprovalFlow.Csv(r.WfApprover).Select(c => c.Trim())
                            .Where(c => c.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase))
                        .GroupBy(c => c, StringComparer.OrdinalIgnoreCase)
                        .Select(g => new { Code = g.Key, Name = Services.ApprovalFlow.ApproverNames(g.Key, _language), Count = g.Count() })
                        .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
                // With no approvers the panel is collapsed, and ApplyFilters then ignores the
                // approver combo entirely.
                pnlApprover.Visibility = group.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                var items = new ObservableCollection<object> { new LookupOption { Id = "", Name = _language == 0 ? "الكل" : "Everyone" } };
                // Falls back to the code when no name resolves, and appends the number of requests
                // waiting on that approver.
                foreach (var g in group) items.Add(new LookupOption { Id = g.Code, Name = (g.Name.Length > 0 ? g.Name : g.Code) + $" ({g.Count})" });
                // Replacing ItemsSource raises a selection change. _apLoading makes ApplyFilters
                // ignore it, and the finally block clears the flag even on error.
                _apLoading = true; cmbApprover.ItemsSource = items;
                // The search starts at index 1 to skip "Everyone". If the earlier approver no
                // longer appears, keep stays 0 and the filter falls back to "Everyone".
                int keep = 0;
                for (int i = 1; i < items.Count; i++)
                { if (string.Equals((items[i] as LookupOption)?.Id?.ToString(), prevSel, StringComparison.OrdinalIgnoreCase)) { keep = i; break; } }
                cmbApprover.SelectedIndex = keep;
            }
            catch { pnlApprover.Visibility = System.Windows.Visibility.Collapsed; }
            finally { _apLoading = false; }
        }

        /// <summary>طلب فى سير موافقات ومافيش صلاحية عليه: يُستبعد من القائمة.
        /// الطلبات القديمة بلا سير تبقى كما كانت تماماً.</summary>
        private bool WfHidden(LeaveRequestItem r)
        {
            // Only Pending requests inside an active workflow can be hidden. Drafts, decided
            // requests and requests outside the workflow are always listed.
            if (!_wfOn || r.Status != "Pending" || r.WfCode.Length == 0) return false;
            // Admins see everything. Others see a request only if their code is in its current
            // approver list or anywhere in its path. For example, approver "E5" and path "E2,E5"
            // stay visible to E2.
            return !_wfAdmin
                && !Services.ApprovalFlow.InList(r.WfApprover, _wfMe)
                && !Services.ApprovalFlow.InList(r.WfPath, _wfMe);
        }

        /// <summary>اعتماد خطوة فى السير. يعيد التحكم للنداء ليعرف هل اكتمل الاعتماد أم انتقل لخطوة تالية.</summary>
        private bool WfApprove(LeaveRequestItem item, bool interactive, out string message)
        {
            // The delegate values and the relief flag stay null unless the dialog supplies them.
            // In the non-interactive bulk path, nothing beyond the approval itself is saved.
            message = "";
            string? delegateEmp = null, delegatePhone = null;
            bool? requiredFlag = null;
            // Read before the dialog so the step's Reliever setting decides what the dialog shows.
            // When no step is found, false is passed.
            var stp = Services.ApprovalFlow.CurrentStep(item.WfCode);
            if (interactive)
            {
                var dlg = new LeaveDelegateWindow(_language, _isDarkMode,
                    (_language == 0 ? "اعتماد الخطوة: " : "Approve step: ") + item.WfStep,
                    _language == 0 ? $"{item.EmployeeName} · {item.LeaveTypeName} · {item.TotalDays:0.#} يوم"
                                   : $"{item.EmployeeName} · {item.LeaveTypeName} · {item.TotalDays:0.#} days",
                    _language == 0 ? "✓ اعتماد" : "✓ Approve",
                    item.EmployeeId, item.DelegateEmpId, item.DelegatePhone, stp != null && stp.Reliever);
                try { dlg.Owner = Window.GetWindow(this); } catch { }
                // Cancelling returns false with an empty message. BtnApprove_Click then shows
                // nothing and does not reload.
                if (dlg.ShowDialog() != true) return false;
                delegateEmp = dlg.DelegateEmpId;
                delegatePhone = dlg.DelegatePhone;
                requiredFlag = dlg.RelieverRequired;
            }
            // Records the approval. A Pending outcome means the request moved to another step;
            // Final means the last step was approved. Any other outcome falls through to the
            // failure message.
            var (oc, det) = Services.ApprovalFlow.Act(item.WfCode, "Approve", "");
            if (oc != Services.ApprovalFlow.Outcome.Pending)
            {
                // ApproveRequest can throw when the request is no longer Pending. The exception
                // reaches the caller's catch, and in that case the relief flag is not saved.
                if (oc == Services.ApprovalFlow.Outcome.Final)
                {
                    // اعتمدت آخر خطوة → القرار النهائى نفس الاعتماد الفردى
                    ApproveRequest(item, delegateEmp, delegatePhone);
                    if (requiredFlag.HasValue) SaveReliefRequired(item, requiredFlag.Value);
                    message = _language == 0 ? "تم الاعتماد النهائى ✅" : "Final approval ✅";
                    return true;
                }
            }
            else
            {
                // انتقل لخطوة أخرى: المفوَّض المختار يُحفظ على الطلب فوراً
                if (delegateEmp != null) SaveDelegateOnly(item, delegateEmp, delegatePhone ?? "");
                // «مطلوب تغطية؟» المدخل مع الخطوة دى
                if (requiredFlag.HasValue) SaveReliefRequired(item, requiredFlag.Value);
                // In this branch det carries the next step's description, which is shown after the
                // arrow text.
                message = (_language == 0 ? "✅ انتقل الطلب إلى: " : "✅ Moved to: ") + det;
                return true;
            }
            // Uses the workflow's own detail text when there is one, otherwise a generic message.
            message = det.Length > 0 ? det : (_language == 0 ? "تعذّر الاعتماد" : "Could not approve");
            return false;
        }

        /// <summary>
        /// Writes the delegate columns through LeaveDelegateWindow.SqlSet and stamps the modifier.
        /// The row is found by request code, and the change is recorded for sync with the same
        /// values as both arguments. Exceptions are not caught here.
        /// </summary>
        private void SaveDelegateOnly(LeaveRequestItem item, string? delId, string phone)
        {
            DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_requests SET {LeaveDelegateWindow.SqlSet(delId, phone)},
                modified_by={App.UserCode}, modified_date=GETDATE() WHERE request_code=N'{DatabaseHelper.SafeString(item.RequestCode)}'");
            _syncService?.TrackUpdate("leave_requests", item.RequestId, new { request_code = item.RequestCode, delegate_emp_id = delId, delegate_phone = phone }, new { request_code = item.RequestCode, delegate_emp_id = delId, delegate_phone = phone });
        }

        /// <summary>يحفظ «مطلوب تغطية؟» المختار فى نافذة المفوَّض على الطلب، بعد ضمان وجود العمود.</summary>
        private void SaveReliefRequired(LeaveRequestItem item, bool required)
        {
            try
            {
                // Run before the update so the reliever_required column is in place. Any failure
                // is swallowed, and the approval already recorded stays as it is.
                Services.WorkflowSchema.EnsureLocal();
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE leave_requests SET reliever_required = {(required ? 1 : 0)} WHERE request_code=N'{DatabaseHelper.SafeString(item.RequestCode)}'");
                _syncService?.TrackUpdate("leave_requests", item.RequestId,
                    new { request_code = item.RequestCode, reliever_required = required },
                    new { request_code = item.RequestCode, reliever_required = required });
            }
            catch { }
        }
        #endregion

        #region Apply Filters
        /// <summary>
        /// Builds _filteredItems from _allItems by chaining filters for visibility, employee,
        /// department, leave type, status and current approver, then refreshes the counters.
        /// </summary>
        private void ApplyFilters()
        {
            if (!Loading) return;
            if (_apLoading) return; // إعادة بناء قائمة «بانتظار موافقة» تطلق الحدث
            if (_allItems == null || _filteredItems == null) return;
            // Rows the user may not act on are removed before any other filter, so no filter
            // choice can bring them back.
            var filtered = _allItems.AsEnumerable().Where(r => !WfHidden(r));
            string empVal = _empFilter;
            if (!string.IsNullOrEmpty(empVal)) filtered = filtered.Where(r => r.EmployeeId == empVal);
            // Matches on the department name, because items carry only DepartmentName. Departments
            // that share a name therefore match together.
            if (!string.IsNullOrEmpty(cmbDepartment.SelectedValue?.ToString() ?? "")) { string deptName = ((dynamic)cmbDepartment.SelectedItem).Name; filtered = filtered.Where(r => r.DepartmentName == deptName); }
            var selLt = cmbLeaveType.SelectedValue?.ToString() ?? "";
            if (!string.IsNullOrEmpty(selLt)) filtered = filtered.Where(r => r.LeaveTypeId == selLt);
            // The status combo works by Tag. A missing Tag, or the Tag "All", leaves the status
            // unfiltered.
            if (cmbStatus.SelectedItem is ComboBoxItem si && si.Tag != null && si.Tag.ToString() is string statusTag && statusTag != "All") filtered = filtered.Where(r => r.Status == statusTag);
            // «بانتظار موافقة» — فلتر على صاحب الخطوة الحالية
            var apVal = pnlApprover.Visibility == System.Windows.Visibility.Visible ? cmbApprover.SelectedValue?.ToString() ?? "" : "";
            // Applied only while the approver panel is visible, so a stale selection in a
            // collapsed panel has no effect. Only requests inside a workflow can match.
            if (!string.IsNullOrEmpty(apVal))
                filtered = filtered.Where(r => r.WfCode.Length > 0
                        && Services.ApprovalFlow.InList(r.WfApprover, apVal));

            // Refilled in place so the grid's binding keeps working.
            _filteredItems.Clear();
            foreach (var item in filtered) _filteredItems.Add(item);
            UpdateRecordsCount();
            UpdateStatistics();
        }
        #endregion

        #region Status Operations
        /// <summary>
        /// A false result from LeaveDecision.Approve becomes an exception with the "no longer
        /// pending" text. Interactive callers show it as a status, and bulk approval counts it as a
        /// failure.
        /// </summary>
        private void ApproveRequest(LeaveRequestItem item, string? delegateEmpId = null, string? delegatePhone = null)
        {
            if (!Services.LeaveDecision.Approve(item, delegateEmpId, delegatePhone))
                throw new Exception(_language == 0 ? "الطلب " + item.RequestCode + " لم يعد معلقاً" : "Request " + item.RequestCode + " is no longer pending");
        }

        // فصل السنوية على العارضة — إعداد عام على مستوى الشركة
        private void ChkCasualSplit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The handler runs after the click, so IsChecked already holds the new state.
            bool on = chkCasualSplit.IsChecked == true;
            // Enabling is refused when CasualType returns an empty first value. The checkbox is
            // unticked and nothing is saved.
            if (on && Services.LeaveDecision.CasualType().Item1.Length == 0)
            {
                chkCasualSplit.IsChecked = false;
                msgs.Show(_language == 0
                    ? "لا يوجد نوع إجازة عارضة (Casual) مفعّل في «أنواع الإجازات». أضفه أولاً ثم فعّل التقسيم."
                    : "There is no active Casual leave type in «Leave Types». Add it first, then enable the split.");
                return;
            }
            // Stored company-wide under the key leave_casual_split: "1" when enabled and null when
            // disabled. On failure the checkbox goes back to its previous state and the error is
            // shown.
            if (!Services.GridColumnLayout.SetCompany("leave_casual_split", on ? "1" : null, _syncService, out var err))
            {
                chkCasualSplit.IsChecked = !on;
                UpdateStatus(err, false);
                return;
            }
            UpdateStatus(_language == 0
                ? (on ? "تم تفعيل تقسيم السنوية على العارضة" : "تم إيقاف تقسيم السنوية على العارضة")
                : (on ? "Annual/casual split enabled" : "Annual/casual split disabled"), true);
        }

        /// <summary>
        /// Like ApproveRequest, a false result is turned into an exception that the caller catches.
        /// </summary>
        private void RejectRequest(LeaveRequestItem item, string rejectionReason)
        {
            if (!Services.LeaveDecision.Reject(item, rejectionReason))
                throw new Exception(_language == 0 ? "الطلب " + item.RequestCode + " لم يعد معلقاً" : "Request " + item.RequestCode + " is no longer pending");
        }

        /// <summary>يتحقق من إمكانية إعادة فتح الطلب المرفوض، ويعرض سبب المنع إن وُجد.</summary>
        private bool ReopenAllowed(LeaveRequestItem item)
        {
            // An empty block string means reopening is allowed. Otherwise the string is shown to
            // the user as the reason.
            string block = Services.LeaveDecision.ReopenBlock(item, _language);
            if (block.Length == 0) return true;
            msgs.Show(block);
            return false;
        }

        /// <summary>يعيد طلبًا مرفوضًا إلى «معلق» ويرتب ما يعتمد عليه، ويُظهر تحذير الرصيد الناقص إن وُجد.</summary>
        private bool ReopenRejected(LeaveRequestItem item, out string message)
        {
            // Set by LeaveDecision.Reopen when there was no balance for the leave year, in which
            // case the days were not reserved.
            bool short_;
            // A false result is reported as the request no longer being rejected. Callers then
            // reload because the data has changed.
            if (!Services.LeaveDecision.Reopen(item, out short_))
            {
                message = _language == 0 ? "الطلب " + item.RequestCode + " لم يعد مرفوضًا" : "Request " + item.RequestCode + " is no longer rejected";
                return false;
            }
            // The workflow restarts only after the status is back to Pending. An empty result
            // means the workflow is off, the restart failed, or it did not leave the request at a
            // pending step.
            string wfStep = WfRestart(item);
            message = wfStep.Length > 0
                ? (_language == 0 ? "✅ أُعيد الطلب إلى سير الموافقات، الخطوة: " : "✅ Returned to the approval workflow, step: ") + wfStep
                : (_language == 0 ? "✅ أُعيد الطلب إلى «معلق»" : "✅ Request returned to Pending");
            // The warning names the year that LeaveDecision.YearOf derives from the start date.
            if (short_)
                message += _language == 0
                    ? $"\n⚠️ لا يوجد رصيد لهذا النوع في سنة {Services.LeaveDecision.YearOf(item.StartDate)}، فلم تُحجز الأيام"
                    : $"\n⚠️ No balance for this type in {Services.LeaveDecision.YearOf(item.StartDate)}, days not reserved";
            return true;
        }

        /// <summary>يبدأ سير موافقات جديدًا لطلب أعيد فتحه. لا تعيد الاعتماد على إمضاء قديم.</summary>
        private string WfRestart(LeaveRequestItem item)
        {
            try
            {
                // Checked live instead of relying on _wfOn, because the setting may have changed
                // since the last load.
                if (!Services.ApprovalFlow.Enabled("Leave")) return "";
                // Prefers a non-empty English name and otherwise uses the Arabic name. A missing
                // employee gives an empty string.
                string empName = DatabaseHelper.ExecuteScalar<string>(
                    "SELECT TOP 1 ISNULL(NULLIF(full_name_en,''), full_name_ar) FROM employees WHERE emp_code = N'"
                    + DatabaseHelper.SafeString(item.EmployeeId) + "'") ?? "";
                // The workflow title joins the name, the request code and the days formatted with
                // "0.#". For example, 2.5 days gives "(2.5 d)" and 3 days gives "(3 d)".
                var (oc, cd, dt) = Services.ApprovalFlow.Start("Leave", item.RequestCode, item.EmployeeId,
                    $"{empName} — {item.RequestCode} ({item.TotalDays:0.#} d)");
                // If the new workflow resolves straight to Final, it is cancelled and "" is
                // returned. The reopened request then stays Pending instead of counting as
                // approved.
                if (oc == Services.ApprovalFlow.Outcome.Final) Services.ApprovalFlow.Cancel(cd);
                return oc == Services.ApprovalFlow.Outcome.Pending ? dt : "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Builds the confirmation text: the base warning, a workflow-restart note when the
        /// workflow is enabled, an edit note when forEdit is true, and finally the question.
        /// </summary>
        private string ReopenQuestion(bool forEdit)
        {
            string extra = Services.ApprovalFlow.Enabled("Leave")
                ? (_language == 0 ? " وسيبدأ سير الموافقات من أول خطوة." : " The approval workflow will restart from the first step.")
                : "";
            string editNote = !forEdit ? "" : (_language == 0
                ? "\nسيبقى الطلب معلقًا حتى لو أُغلقت نافذة التعديل دون حفظ."
                : "\nThe request stays Pending even if the edit window is closed without saving.");
            return (_language == 0
                ? "هذا الطلب مرفوض. عند إعادة فتحه سيعود إلى «معلق» ويُعاد حجز أيامه من الرصيد." + extra
                : "This request is rejected. Reopening returns it to Pending and reserves its days again." + extra)
                + editNote
                + (_language == 0 ? "\n\nهل تريد إعادة فتح الطلب؟" : "\n\nReopen the request?");
        }

        /// <summary>
        /// With the workflow on, it only reopens the request and restarts the workflow, so approval
        /// is left to the workflow steps. With the workflow off, it collects the delegate, reopens
        /// the request and approves it at once.
        /// </summary>
        private void ReopenAndApprove(LeaveRequestItem item)
        {
            try
            {
                if (!ReopenAllowed(item)) return;
                bool wfOn = Services.ApprovalFlow.Enabled("Leave");
                string? delegateEmpId = null, delegatePhone = null;
                if (wfOn)
                {
                    // A confirmation is enough here, because the restarted workflow's own dialogs
                    // handle delegate data later.
                    if (!msk_ask.Show(ReopenQuestion(false))) return;
                }
                else
                {
                    // بدون سير موافقات تُجمع بيانات المفوض فى نافذة الموافقة نفسها.
                    var dlg = new LeaveDelegateWindow(_language, _isDarkMode,
                        _language == 0 ? "إعادة فتح الطلب المرفوض والموافقة عليه" : "Reopen and approve the rejected request",
                        _language == 0 ? $"{item.EmployeeName} · {item.LeaveTypeName} · {item.TotalDays:0.#} يوم"
                                       : $"{item.EmployeeName} · {item.LeaveTypeName} · {item.TotalDays:0.#} days",
                        _language == 0 ? "✓ موافقة" : "✓ Approve",
                        item.EmployeeId, item.DelegateEmpId, item.DelegatePhone);
                    try { dlg.Owner = Window.GetWindow(this); } catch { }
                    // Cancelling the dialog aborts before anything has changed.
                    if (dlg.ShowDialog() != true) return;
                    delegateEmpId = dlg.DelegateEmpId;
                    delegatePhone = dlg.DelegatePhone;
                }
                // On failure the list is reloaded, because the request's status changed outside
                // this page.
                if (!ReopenRejected(item, out string message))
                {
                    msgs.Show(message);
                    LoadData();
                    return;
                }
                // Approves at once only when there is no workflow. In workflow mode, the message
                // from ReopenRejected is kept.
                if (!wfOn)
                {
                    ApproveRequest(item, delegateEmpId, delegatePhone);
                    message = _language == 0 ? "✅ أُعيد فتح الطلب وتمت الموافقة عليه" : "✅ Request reopened and approved";
                }
                LoadData();
                UpdateStatus(message, true);
                msgs.Show(message);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Shared selection handler for the filter combos. Any filter change simply re-runs
        /// ApplyFilters.
        /// </summary>
        private void CmbFilter_SelectionChanged(object s, SelectionChangedEventArgs e) { ApplyFilters(); }
        // الضغط على خانة الموظف يفتح قائمة البحث
        private void EmployeeFilter_Click(object sender, MouseButtonEventArgs e)
        {
            // Opens the popup and the search control together. searchEmployee_SearchClosed closes
            // the popup again.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }
        private void searchEmployee_ItemSelected(object sender, Work_Hub.Controls.SearchItemSelectedEventArgs e)
        {
            // A null code becomes "", which clears the employee filter and shows the "all
            // employees" label.
            _empFilter = e.Code ?? "";
            txtEmployeeFilter.Text = string.IsNullOrEmpty(_empFilter)
                ? (_language == 0 ? "جميع الموظفين" : "All Employees") : e.Name;
            popupEmployee.IsOpen = false;
            ApplyFilters();
        }
        private void searchEmployee_SearchClosed(object sender, EventArgs e) { popupEmployee.IsOpen = false; }
        /// <summary>
        /// A refresh is a full LoadData, so workflow state and filter lists are rebuilt too.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadData(); }

        /// <summary>
        /// The button sits inside a grid row, so the request comes from its DataContext. Checks run
        /// in order: rejected requests go to reopen-and-approve; anything not Pending is refused; a
        /// request still outside the workflow may enter it; workflow requests need the right
        /// approver; and plain requests go through the delegate dialog.
        /// </summary>
        private void BtnApprove_Click(object s, RoutedEventArgs e)
        {
            if (s is Button btn && btn.DataContext is LeaveRequestItem item)
            {
                // Approving a rejected request means reopening it first.
                if (item.Status == "Rejected") { ReopenAndApprove(item); return; }
                if (item.Status != "Pending") { msgs.Show(_language == 0 ? "لا يمكن الموافقة على طلب غير معلق" : "Can only approve pending requests"); return; }
                // طلب ما زال خارج السير: نحاول إدخاله أول مرة (موظف جديد بلا مدير سابقاً مثلاً)
                if (item.WfCode.Length == 0 && _wfOn && Services.ApprovalFlow.EnsureLeaveStarted() > 0
                    && Services.ApprovalFlow.PendingMap("Leave").TryGetValue(item.RequestCode, out var newWf))
                { UpdateStatus((_language == 0 ? "دخل الطلب سير الموافقات — الخطوة: " : "The request entered the approval workflow — step: ") + newWf.Step, true); LoadData(); return; }
                // This check follows the entry attempt above, which reloads instead of approving
                // on the same click. CanAct decides whether the current user may act on the
                // current approver list; if not, the message names who the step is waiting for.
                if (item.WfCode.Length > 0 && !Services.ApprovalFlow.CanAct(item.WfApprover))
                { msgs.Show((_language == 0 ? "هذه الخطوة بانتظار: " : "This step is awaiting: ") + item.WfApproverName); return; }
                // طلب فى سير موافقات: الاعتماد ينقل الخطوة الحالية للتالية
                if (item.WfCode.Length > 0)
                {
                    try
                    {
                        // The interactive call shows the step dialog, so the approver can set the
                        // delegate and the relief flag.
                        bool wfDone = WfApprove(item, true, out string msg);
                        // The status colour follows the result. When WfApprove returns false with
                        // an empty message, the user cancelled and nothing is shown.
                        if (msg.Length > 0) UpdateStatus(msg, wfDone);
                        // Reloads only on success. A failure with text is also shown in a message
                        // box.
                        if (wfDone) LoadData();
                        else if (msg.Length > 0) msgs.Show(msg);
                    }
                    catch (Exception ex) { UpdateStatus(ex.Message, false); }
                    return;
                }
                // Requests outside any workflow are approved directly after the delegate dialog,
                // and that final decision is written through ApproveRequest.
                var dlg = new LeaveDelegateWindow(_language, _isDarkMode,
                    _language == 0 ? "الموافقة على الطلب" : "Approve request",
                    _language == 0 ? $"{item.EmployeeName} · {item.LeaveTypeName} · {item.TotalDays:0.#} يوم"
                                   : $"{item.EmployeeName} · {item.LeaveTypeName} · {item.TotalDays:0.#} days",
                    _language == 0 ? "✓ موافقة" : "✓ Approve",
                    item.EmployeeId, item.DelegateEmpId, item.DelegatePhone);
                try { dlg.Owner = Window.GetWindow(this); } catch { }
                if (dlg.ShowDialog() != true) return;
                // Reloads only after a successful approval. An exception leaves the list unchanged
                // and is shown as a status.
                try { ApproveRequest(item, dlg.DelegateEmpId, dlg.DelegatePhone); LoadData(); UpdateStatus(_language == 0 ? "تمت الموافقة ✅" : "Approved ✅", true); }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Refuses anything that is not Pending, asks for a reason, and rejects the workflow step
        /// first when there is one. The request itself is rejected only after the workflow accepts
        /// the rejection.
        /// </summary>
        private void BtnReject_Click(object s, RoutedEventArgs e)
        {
            if (s is Button btn && btn.DataContext is LeaveRequestItem item)
            {
                if (item.Status != "Pending") { msgs.Show(_language == 0 ? "لا يمكن رفض طلب غير معلق" : "Can only reject pending requests"); return; }
                // The reason dialog is owned by this page's window. Cancelling it aborts with no
                // change.
                if (!Services.LeaveDecision.AskRejectReason(Window.GetWindow(this), _language, out var reason)) return;
                // In a workflow, the request is marked rejected only when the workflow reports
                // Rejected. Any other outcome stops before the local rejection.
                if (item.WfCode.Length > 0)
                {
                    var (oc, det) = Services.ApprovalFlow.Act(item.WfCode, "Reject", reason);
                    if (oc != Services.ApprovalFlow.Outcome.Rejected)
                    { msgs.Show(det.Length > 0 ? det : (_language == 0 ? "تعذّر الرفض" : "Could not reject")); return; }
                }
                try { RejectRequest(item, reason); LoadData(); UpdateStatus(_language == 0 ? "تم الرفض" : "Rejected", true); }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Opens the workflow history for this request, titled with its code and leave type.
        /// </summary>
        private void BtnWfStatus_Click(object s, RoutedEventArgs e)
        {
            if (s is Button btn && btn.DataContext is LeaveRequestItem item)
                WorkflowStatusWindow.ShowFor(Window.GetWindow(this), "Leave", item.RequestCode, item.RequestCode + " · " + item.LeaveTypeName);
        }

        /// <summary>
        /// Opens the request page in read-only mode (false) inside a borderless, transparent,
        /// fixed-size dialog. The list is not reloaded afterwards.
        /// </summary>
        private void BtnView_Click(object s, RoutedEventArgs e)
        {
            if (s is Button btn && btn.DataContext is LeaveRequestItem item)
            {
                try
                {
                    var settingsPage = new LeaveRequestPage(item.RequestCode, false);
                    var settingsWindow = new Window
                    {
                        Title = _language == 0 ? "تعديل العقد" : "Edit Contract",
                        Content = settingsPage,
                        Width = 1100,
                        Height = 750,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        WindowStyle = WindowStyle.None,
                        AllowsTransparency = true,
                        Background = System.Windows.Media.Brushes.Transparent,
                        ResizeMode = ResizeMode.NoResize
                    };
                    try
                    {
                        var owner = Window.GetWindow(this);
                        if (owner != null) settingsWindow.Owner = owner;
                    }
                    catch { }
                    // The hosting window is placed in the page's Tag before the dialog opens.
                    settingsPage.Tag = settingsWindow;
                    settingsWindow.ShowDialog();
                }
                catch (Exception ex)
                {
                    msgs.Show(_language == 0 ? "خطأ في فتح الإعدادات: " + ex.Message : "Error opening settings: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Rejected requests must be reopened first, after ReopenAllowed and a confirmation.
        /// Pending and Draft requests open in the edit page, Approved requests allow only a
        /// delegate change, and anything else is refused.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (s is Button btn && btn.DataContext is LeaveRequestItem item)
            {
                // طلب مرفوض: يُسأل عن إعادة فتحه ويعود «معلق» قبل أى تعديل.
                if (item.Status == "Rejected")
                {
                    try
                    {
                        // Each step can end the flow: a reopen block, a declined confirmation, or
                        // a failed reopen, which also triggers a reload.
                        if (!ReopenAllowed(item)) return;
                        if (!msk_ask.Show(ReopenQuestion(true))) return;
                        if (!ReopenRejected(item, out string message))
                        {
                            msgs.Show(message);
                            LoadData();
                            return;
                        }
                    }
                    catch (Exception ex) { UpdateStatus(ex.Message, false); return; }
                }
                // السماح بتعديل الطلبات المعلقة والمسودات
                if (item.Status == "Pending" || item.Status == "Draft")
                {
                    try
                    {
                        // Opened in edit mode (true) with the same borderless dialog settings as
                        // BtnView_Click.
                        var settingsPage = new LeaveRequestPage(item.RequestCode, true); // true = تحرير
                        var settingsWindow = new Window
                        {
                            Title = _language == 0 ? "تعديل العقد" : "Edit Contract",
                            Content = settingsPage,
                            Width = 1100,
                            Height = 750,
                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                            WindowStyle = WindowStyle.None,
                            AllowsTransparency = true,
                            Background = System.Windows.Media.Brushes.Transparent,
                            ResizeMode = ResizeMode.NoResize
                        };
                        try
                        {
                            var owner = Window.GetWindow(this);
                            if (owner != null) settingsWindow.Owner = owner;
                        }
                        catch { }
                        settingsPage.Tag = settingsWindow;
                        // ShowDialog blocks until the edit window closes. The reload after it runs
                        // whether or not anything was saved.
                        settingsWindow.ShowDialog();

                        // Reload data after edit window closes
                        LoadData();
                    }
                    catch (Exception ex)
                    {
                        msgs.Show(_language == 0 ? "خطأ في فتح الإعدادات: " + ex.Message : "Error opening settings: " + ex.Message);
                    }
                }
                else if (item.Status == "Approved")
                {
                    // الطلب المعتمد لا يُعطّل بالكامل: يظل قابلاً للتعديل في بيانات
                    // تشغيلية لا تغيّر قرار الاعتماد — حالياً: المفوّض أثناء الإجازة.
                    EditDelegate(item);
                }
                else
                {
                    // Reached for statuses other than Pending, Draft and Approved, or for a
                    // rejected request whose status is unchanged after the branch above.
                    msgs.Show(_language == 0 ? "لا يمكن تعديل طلب تمت معالجته" : "Cannot edit a processed request");
                }
            }
        }

        /// <summary>تعديل المفوّض على طلب معتمد دون المساس بالاعتماد ولا بالرصيد.</summary>
        private void EditDelegate(LeaveRequestItem item)
        {
            var dlg = new LeaveDelegateWindow(_language, _isDarkMode,
                _language == 0 ? "المفوَّض أثناء الإجازة" : "Delegate during leave",
                _language == 0 ? $"{item.EmployeeName} · {item.LeaveTypeName} · {item.TotalDays:0.#} يوم"
                               : $"{item.EmployeeName} · {item.LeaveTypeName} · {item.TotalDays:0.#} days",
                _language == 0 ? "حفظ" : "Save",
                item.EmployeeId, item.DelegateEmpId, item.DelegatePhone);
            try { dlg.Owner = Window.GetWindow(this); } catch { }
            // Cancelling the dialog leaves the request untouched.
            if (dlg.ShowDialog() != true) return;
            try
            {
                // Updates only the delegate columns, modifier, time and machine name, matched by
                // request code. Status and balance columns are not touched.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_requests SET {LeaveDelegateWindow.SqlSet(dlg.DelegateEmpId, dlg.DelegatePhone)},
                    modified_by={App.UserCode}, modified_date=GETDATE(), pc_nm=N'{DatabaseHelper.SafeString(Environment.MachineName)}'
                    WHERE request_code='{DatabaseHelper.SafeString(item.RequestCode)}'");
                // Records the delegate change for sync, then reloads so the grid shows the new
                // delegate.
                _syncService?.TrackUpdate("leave_requests", item.RequestId, new { request_code = item.RequestCode, delegate_emp_id = dlg.DelegateEmpId, delegate_phone = dlg.DelegatePhone }, new { request_code = item.RequestCode, delegate_emp_id = dlg.DelegateEmpId, delegate_phone = dlg.DelegatePhone });
                LoadData();
                UpdateStatus(_language == 0 ? "تم حفظ المفوَّض ✅" : "Delegate saved ✅", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Approves, in one pass, every selected Pending row that is currently visible, after a
        /// single confirmation.
        /// </summary>
        private void BtnBulkApprove_Click(object s, RoutedEventArgs e)
        {
            // Only visible rows are taken, so requests hidden by the filters are never approved,
            // even if they were selected earlier.
            var selected = _filteredItems.Where(i => i.IsSelected && i.Status == "Pending").ToList();
            if (selected.Count == 0) { msgs.Show(_language == 0 ? "لم يتم تحديد أي طلبات معلقة" : "No pending requests selected"); return; }
            if (!msk_ask.Show(_language == 0 ? $"الموافقة على {selected.Count} طلب/طلبات؟" : $"Approve {selected.Count} request(s)?")) return;
            int ok = 0, fail = 0;
            foreach (var item in selected)
            {
                try
                {
                    // Workflow requests get a non-interactive WfApprove, which approves only their
                    // current step with no dialog; moving to the next step counts as success.
                    // Other requests are approved directly. Any exception counts as a failure, and
                    // the loop goes on.
                    if (item.WfCode.Length > 0) { if (WfApprove(item, false, out _)) ok++; else fail++; }
                    else { ApproveRequest(item); ok++; }
                }
                catch { fail++; }
            }
            // Reloads once after the loop instead of after each item.
            LoadData();
            string message = _language == 0 ? $"تمت الموافقة على {ok} طلب" + (fail > 0 ? $" | فشل {fail}" : "") : $"Approved {ok}" + (fail > 0 ? $" | Failed {fail}" : "");
            // The status is marked successful only when no item failed.
            UpdateStatus(message, fail == 0);
            msgs.Show(message);
        }

        /// <summary>
        /// Ticks or clears only the visible rows, then recounts the selection.
        /// </summary>
        private void ChkSelectAll_Changed(object s, RoutedEventArgs e)
        {
            bool check = chkSelectAll.IsChecked == true;
            foreach (var item in _filteredItems) item.IsSelected = check;
            UpdateSelectedCount();
        }

        private void ChkRow_Changed(object s, RoutedEventArgs e) { UpdateSelectedCount(); }

        /// <summary>
        /// Empty handler, so double-clicking a row does nothing.
        /// </summary>
        private void DgLeaves_MouseDoubleClick(object s, MouseButtonEventArgs e) { }
        #endregion

        #region Reports & Pagination
        /// <summary>
        /// Fills the shared App report fields and column arrays from _filteredItems, then opens
        /// PrintPreviewWindow. Only the rows visible after filtering are printed.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops with a failure status when no rows are visible, before any shared report
                // field is touched.
                if (_filteredItems.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Resets the shared width, header and signature slot arrays before filling them,
                // so values left by earlier reports are cleared.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Seven columns are filled. Slots from maxCol (8) through 26 get zero width in the
                // loop below.
                int maxCol = 8;
                App.rep_cols[1] = colEmployee.Header?.ToString() ?? ""; App.rep_cols[2] = colLeaveType.Header?.ToString() ?? "";
                App.rep_cols[3] = _language == 0 ? "من" : "From"; App.rep_cols[4] = _language == 0 ? "إلى" : "To";
                App.rep_cols[5] = colDays.Header?.ToString() ?? ""; App.rep_cols[6] = colReason.Header?.ToString() ?? "";
                App.rep_cols[7] = colStatus.Header?.ToString() ?? "";
                App.rep_cols_w[1] = 4; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 2;
                for (int i = maxCol; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Each array has one more slot than there are rows. For example, 5 rows give
                // arrays of 6 with indices 0 to 4 filled, and the last slot stays null.
                int len = _filteredItems.Count + 1;
                App.data1 = new string[len]; App.data2 = new string[len]; App.data3 = new string[len]; App.data4 = new string[len]; App.data5 = new string[len]; App.data6 = new string[len]; App.data7 = new string[len];
                App.data8 = new string[len]; App.data9 = new string[len]; App.data10 = new string[len]; App.data11 = new string[len]; App.data12 = new string[len]; App.data13 = new string[len]; App.data14 = new string[len];
                App.data15 = new string[len]; App.data16 = new string[len]; App.data17 = new string[len]; App.data18 = new string[len]; App.data19 = new string[len]; App.data20 = new string[len]; App.data21 = new string[len];
                App.data22 = new string[len]; App.data23 = new string[len]; App.data24 = new string[len]; App.data25 = new string[len]; App.data26 = new string[len];
                App.datasignature1 = new string[len]; App.datasignature2 = new string[len]; App.datasignature3 = new string[len]; App.datasignature4 = new string[len]; App.datasignature5 = new string[len]; App.datasignature6 = new string[len]; App.datasignature7 = new string[len]; App.datasignature8 = new string[len]; App.datasignature9 = new string[len]; App.datasignature10 = new string[len]; App.datasignature11 = new string[len]; App.datasignature12 = new string[len]; App.datasignature13 = new string[len]; App.datasignature14 = new string[len];
                App.datalast1 = new string[len]; App.datalast2 = new string[len]; App.datalast3 = new string[len]; App.datalast4 = new string[len]; App.datalast5 = new string[len]; App.datalast6 = new string[len]; App.datalast7 = new string[len]; App.datalast8 = new string[len]; App.datalast9 = new string[len]; App.datalast10 = new string[len]; App.datalast11 = new string[len]; App.datalast12 = new string[len]; App.datalast13 = new string[len]; App.datalast14 = new string[len];
                App.data_back_color = new System.Drawing.Color[len]; App.data_Fore_color = new System.Drawing.Color[len];

                for (int i = 0; i < _filteredItems.Count; i++)
                {
                    var r = _filteredItems[i];
                    // The employee cell is prefixed with EmployeeShown and a dash when
                    // EmployeeShown is non-empty.
                    App.data1[i] = r.EmployeeShown.Length > 0 ? r.EmployeeShown + " - " + r.EmployeeName : r.EmployeeName; App.data2[i] = r.LeaveTypeName;
                    // Dates print as yyyy-MM-dd, and a missing date prints empty.
                    App.data3[i] = r.StartDate?.ToString("yyyy-MM-dd") ?? ""; App.data4[i] = r.EndDate?.ToString("yyyy-MM-dd") ?? "";
                    // "0.#" prints 2.5 as "2.5" and 3 as "3".
                    App.data5[i] = r.TotalDays.ToString("0.#"); App.data6[i] = r.Reason; App.data7[i] = r.StatusText;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview opens modally. The success status is set only after it closes.
                var previewWindow = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                previewWindow.ApplyTheme(_isDarkMode);
                previewWindow.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the page's language and theme and is owned by the page's
            // window.
            var helpWindow = new Work_Hub.Windows.LeavePendingApprovalHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// Only hides the control. It stays loaded and keeps its data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }

        /// <summary>
        /// Inside the desktop window, the page is closed through CloseCurrentPage. Otherwise it
        /// detaches itself from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop dt) { dt.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }
        #endregion

        #region Count & Summary
        /// <summary>
        /// Counts only the filtered rows, shown with a language-specific word.
        /// </summary>
        private void UpdateRecordsCount()
        {
            if (_filteredItems == null) return;
            txtRecordsCount.Text = _language == 0 ? $"{_filteredItems.Count} سجل" : $"{_filteredItems.Count} records";
        }

        /// <summary>
        /// The "today" cards compare RequestDate, taken from created_date, with today. They count
        /// requests created today that now have that status, not decisions made today.
        /// </summary>
        private void UpdateSummaryCards()
        {
            if (_allItems == null) return;
            txtTotalPending.Text = _allItems.Count(r => r.Status == "Pending").ToString();
            var today = DateTime.Today;
            txtApprovedToday.Text = _allItems.Count(r => r.Status == "Approved" && r.RequestDate?.Date == today).ToString();
            txtRejectedToday.Text = _allItems.Count(r => r.Status == "Rejected" && r.RequestDate?.Date == today).ToString();
            // Adds up TotalDays over all Pending requests, formatted with "0.#".
            txtTotalPendingDays.Text = _allItems.Where(r => r.Status == "Pending").Sum(r => r.TotalDays).ToString("0.#");
        }

        /// <summary>
        /// The status-bar counts come from _allItems, so they do not change with the filters. The
        /// selection count is refreshed as well.
        /// </summary>
        private void UpdateStatistics()
        {
            if (_allItems == null) return;
            txtPendingCount.Text = _allItems.Count(r => r.Status == "Pending").ToString();
            txtApprovedCount.Text = _allItems.Count(r => r.Status == "Approved").ToString();
            txtRejectedCount.Text = _allItems.Count(r => r.Status == "Rejected").ToString();
            UpdateSelectedCount();
        }

        private void UpdateSelectedCount()
        {
            if (_filteredItems == null) return;
            // Counts ticked rows among the visible rows only.
            txtSelectedCount.Text = _filteredItems.Count(i => i.IsSelected).ToString();
        }
        #endregion

        #region Status
        /// <summary>
        /// The toast is best-effort and its failures are ignored. The status text and indicator
        /// brush are always updated, with one colour for success and another for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }
        #endregion

        #region Theme & Language
        /// <summary>
        /// Parses a hex colour string into a new brush on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)); }

        /// <summary>
        /// Sets the page background and replaces the named brushes in this control's resources for
        /// the chosen theme, then passes the theme to the employee search control.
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
                this.Resources["GridHeaderBrush"] = TB("#334155");
                this.Resources["GridRowBrush"] = TB("#1E293B");
                this.Resources["GridAltRowBrush"] = TB("#273548");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                this.Resources["LabelForegroundBrush"] = TB("#64748B");
                this.Resources["ValueForegroundBrush"] = TB("#1E293B");
                this.Resources["GridHeaderBrush"] = TB("#475569");
                this.Resources["GridRowBrush"] = new SolidColorBrush(Colors.White);
                this.Resources["GridAltRowBrush"] = TB("#F8FAFC");
            }
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        private void ApplyLanguage()
        {
            // Arabic (language 0) switches the whole page to right-to-left layout.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (_language == 0)
            {
                txtPageTitle.Text = "الموافقة على الإجازات"; txtPageSubtitle.Text = "مراجعة واعتماد طلبات الإجازات المعلقة";
                lblTotalPending.Text = "طلبات معلقة"; lblApprovedToday.Text = "تمت الموافقة اليوم"; lblRejectedToday.Text = "تم الرفض اليوم"; lblTotalPendingDays.Text = "إجمالي الأيام المعلقة";
                // The "all employees" label is written only when no employee is selected, so an
                // active employee filter keeps its name.
                lblEmployee.Text = "الموظف:"; if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "جميع الموظفين";
                lblDepartment.Text = "القسم:"; lblLeaveType.Text = "نوع الإجازة:"; lblStatus.Text = "الحالة:"; lblApprover.Text = "بانتظار موافقة:";
                itemPending.Content = "معلق"; itemAllStatus.Content = "الكل"; itemApproved.Content = "معتمد"; itemRejected.Content = "مرفوض"; itemDraft.Content = "مسودة";
                txtBulkApproveBtn.Text = "اعتماد المحدد"; txtRefreshBtn.Text = "تحديث"; lblGridTitle.Text = "طلبات الإجازات المعلقة"; lblSelectAll.Text = "تحديد الكل";
                colSelect.Header = "☐"; colEmployee.Header = "الموظف"; colLeaveType.Header = "نوع الإجازة"; colDates.Header = "الفترة"; colDays.Header = "الأيام"; colReason.Header = "السبب"; colRequestDate.Header = "تاريخ الطلب"; colStatus.Header = "الحالة"; colActions.Header = "إجراءات";
                lblPendingCount.Text = "معلق:"; lblApprovedCount.Text = "معتمد:"; lblRejectedCount.Text = "مرفوض:"; lblSelectedCount.Text = "محدد:"; txtStatus.Text = "جاهز";
                chkCasualSplit.Content = "تقسيم السنوية على العارضة عند الاعتماد (للشركة)";
                chkCasualSplit.ToolTip = "عند التفعيل، إذا تجاوزت الإجازة السنوية المعتمدة متبقي رصيد السنوية، تُؤخذ الزيادة من رصيد الإجازة العارضة بحدّه، ويُسجَّل الجزء العارض صفاً مستقلاً في سجل الإجازات.\nمثال: 24 يوماً = 21 سنوية + 3 عارضة. يلزم وجود نوع إجازة عارضة (Casual) في «أنواع الإجازات».\nالطلبات المعتمدة سابقاً لا تتغير.";
            }
            else
            {
                txtPageTitle.Text = "Leave Approval"; txtPageSubtitle.Text = "Review and approve pending leave requests";
                lblTotalPending.Text = "Pending"; lblApprovedToday.Text = "Approved Today"; lblRejectedToday.Text = "Rejected Today"; lblTotalPendingDays.Text = "Pending Days";
                // As in the Arabic branch, a selected employee's name in the filter box is kept.
                lblEmployee.Text = "Employee:"; if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "All Employees";
                lblDepartment.Text = "Department:"; lblLeaveType.Text = "Leave Type:"; lblStatus.Text = "Status:"; lblApprover.Text = "Awaiting:";
                itemPending.Content = "Pending"; itemAllStatus.Content = "All"; itemApproved.Content = "Approved"; itemRejected.Content = "Rejected"; itemDraft.Content = "Draft";
                txtBulkApproveBtn.Text = "Approve Selected"; txtRefreshBtn.Text = "Refresh"; lblGridTitle.Text = "Pending Leave Requests"; lblSelectAll.Text = "Select All";
                colSelect.Header = "☐"; colEmployee.Header = "Employee"; colLeaveType.Header = "Leave Type"; colDates.Header = "Period"; colDays.Header = "Days"; colReason.Header = "Reason"; colRequestDate.Header = "Request Date"; colStatus.Header = "Status"; colActions.Header = "Actions";
                lblPendingCount.Text = "Pending:"; lblApprovedCount.Text = "Approved:"; lblRejectedCount.Text = "Rejected:"; lblSelectedCount.Text = "Selected:"; txtStatus.Text = "Ready";
                chkCasualSplit.Content = "Split annual into casual on approval (company)";
                chkCasualSplit.ToolTip = "When enabled, if an approved annual leave exceeds the remaining annual balance, the excess is taken from the casual leave balance up to its limit, and the casual part is recorded as a separate row in the leave history.\nExample: 24 days = 21 annual + 3 casual. A Casual leave type must exist in «Leave Types».\nPreviously approved requests do not change.";
            }
        }
        #endregion
    }
}
