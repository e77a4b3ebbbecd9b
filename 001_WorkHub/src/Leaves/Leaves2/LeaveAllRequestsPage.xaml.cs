/*
 * Shows every leave request in one grid and lets the user filter, view, edit, cancel, delete and
 * print them. The constructor checks access, then sets language and theme. Page_Loaded fills the
 * filter lists and starts a background load. LoadDataCore reads every request into _allItems, adds
 * approval-workflow details, and ApplyFilters copies the matching rows into _filteredItems, the
 * collection the grid is bound to. Filter changes only rerun ApplyFilters in memory. Actions that
 * change data open dialogs and then reload through LoadData, except delete, which removes the row
 * locally. Print copies _filteredItems into App-wide report arrays.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Leaves.Leaves2
{
    public partial class LeaveAllRequestsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Holds every row read by the last load pass. Filtering never removes rows from it; only a
        /// delete or the next load changes it. The summary cards count over it.
        /// </summary>
        private ObservableCollection<LeaveRequestItem> _allItems = new();
        /// <summary>
        /// 0 selects the Arabic texts and right-to-left layout throughout the page; any other value
        /// selects English.
        /// </summary>
        private int _language = 0;
        private bool _isDarkMode = false;
        /// <summary>
        /// An empty string means no company filter. CmbSubsidiary_Changed sets it from the selected
        /// Id.
        /// </summary>
        private string _filterSubsidiaryId = "";
        /// <summary>
        /// Taken from the third value returned by SubsidiaryFilter.Load and passed to
        /// SubsidiaryFilter.Select and Join to shape the load query.
        /// </summary>
        private bool _hasSub = false;
        /// <summary>
        /// The grid's ItemsSource, assigned once in Page_Loaded. ApplyFilters clears and refills
        /// this same instance, so the binding never has to be reset.
        /// </summary>
        private ObservableCollection<LeaveRequestItem> _filteredItems = new();
        /// <summary>
        /// The emp_code chosen in the employee search popup. An empty value means all employees.
        /// </summary>
        private string _empFilter = "";
        /// <summary>
        /// Stays null when there is no connection string or the constructor threw. Deletes then
        /// skip sync tracking.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// ApplyFilters returns at once while this is false, so change events raised before
        /// Page_Loaded do nothing.
        /// </summary>
        private bool Loading;
        /// <summary>
        /// Set by ApplyWorkflowInfo on each load. BtnPrint reads it to decide whether the report
        /// gets a ninth, pending-with column.
        /// </summary>
        private bool _wfOn;

        public LeaveAllRequestsPage()
        {
            // Must run first, because every later step reads or writes named controls from the
            // XAML.
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused, the constructor stops here: no sync service, no language or
            // theme pass, and no Loaded handlers, so no data is ever loaded.
            if (!PermissionGate.RequireAccess(this, "leaves"))
                return;
            // Any failure while creating the sync service is swallowed and leaves _syncService
            // null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Loaded can fire again when the page re-enters the visual tree. Each time it does,
            // the filter lists are rebuilt and the data reloads.
            Loaded += Page_Loaded;
            // Button permissions are applied on every Loaded, after the page's controls exist.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "leaves");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading is set before LoadFilters, so selection changes made while the lists fill
            // can already run ApplyFilters. LoadData is async void: it returns at its first await,
            // and the binding on the next line happens while the query is still running.
            Loading = true; LoadFilters(); LoadData();
            dgRequests.ItemsSource = _filteredItems;
        }

        private void LoadFilters()
        {
            try
            {
                // البحث/اختيار الموظف — مكوّن الصفحة (Controls/SearchControl)
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                // The entry with an empty code stands for all employees.
                // searchEmployee_ItemSelected turns an empty code into no employee filter.
                searchEmployee.AddItem(_language == 0 ? "جميع الموظفين" : "All Employees", "");
                // nameCol is one of two fixed column names, so only known text is placed into the
                // SQL.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Only active employees are listed, sorted by name in the current language.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT emp_code, {nameCol} as Name FROM employees WHERE is_active=1 ORDER BY {nameCol}").Rows)
                    searchEmployee.AddItem(r["Name"]?.ToString() ?? "", r["emp_code"]?.ToString() ?? "");

                var deptItems = new ObservableCollection<object>();
                // The empty Id marks the all-departments entry. ApplyFilters skips the department
                // condition when the selection is empty.
                deptItems.Add(new LookupOption { Id = "", Name = _language == 0 ? "جميع الأقسام" : "All Departments" });
                // Uses the same language column as dept_name in the load query. That lets
                // ApplyFilters match departments by name.
                string deptNameCol = _language == 0 ? "aname" : "ename";
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT code, {deptNameCol} as Name FROM departments WHERE is_active=1 ORDER BY {deptNameCol}").Rows)
                    deptItems.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["Name"]?.ToString() ?? "" });
                cmbDepartment.ItemsSource = deptItems;
                cmbDepartment.SelectedIndex = 0;

                var typeItems = new ObservableCollection<object>();
                typeItems.Add(new LookupOption { Id = "", Name = _language == 0 ? "جميع الأنواع" : "All Types" });
                string typeNameCol = _language == 0 ? "aname" : "ename";
                // Leave types are sorted by code, while employees and departments are sorted by
                // name.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT code, {typeNameCol} as Name FROM leave_types WHERE is_active=1 ORDER BY code").Rows)
                    typeItems.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["Name"]?.ToString() ?? "" });
                cmbLeaveType.ItemsSource = typeItems;
                cmbLeaveType.SelectedIndex = 0;

                // multi controls whether the company filter is shown. The third value goes into
                // _hasSub and later changes the shape of the load query.
                var (subItems, multi, legacy) = SubsidiaryFilter.Load(_language);
                _hasSub = legacy;
                cmbSubsidiary.ItemsSource = subItems;
                cmbSubsidiary.DisplayMemberPath = "Name";
                cmbSubsidiary.SelectedValuePath = "Id";
                // SelectedValuePath is Id, so CmbSubsidiary_Changed reads the Id string of the
                // chosen entry.
                cmbSubsidiary.SelectedIndex = 0;
                // فلتر الشركة مخفي لمستخدم الشركة الواحدة
                var subVis = multi ? Visibility.Visible : Visibility.Collapsed;
                lblFilterSubsidiary.Visibility = subVis;
                cmbSubsidiary.Visibility = subVis;
                if (colSubsidiary != null) colSubsidiary.Visibility = subVis;
                lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";

                // The year list is All (Tag 0), followed by the current year and the five years
                // before it, newest first. That makes seven entries; for a current year N they run
                // from N down to N-5. A Tag of 0 turns the year filter off in ApplyFilters.
                cmbYear.Items.Clear();
                cmbYear.Items.Add(new ComboBoxItem { Content = _language == 0 ? "الكل" : "All", Tag = 0 });
                var currentYear = DateTime.Now.Year;
                for (int y = currentYear; y >= currentYear - 5; y--)
                    cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y });
                cmbYear.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Fire-and-forget entry used by Page_Loaded, Refresh and the dialogs. It swallows every
        /// exception so that none reaches the dispatcher. Callers do not wait for the load to
        /// finish.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await LoadDataAsync();
            }
            catch (Exception)
            {
                /* تحميل الخلفية: لا استثناء لا يُمسك يعبر المعالج */
            }
        }

        /// <summary>
        /// The load pass currently running, if any.
        /// </summary>
        private Task _bgRunLoadData;
        /// <summary>
        /// Set when another load is requested while a pass is running. LoadDataLoop then runs one
        /// more pass.
        /// </summary>
        private bool _bgAgainLoadData;
        /// <summary>
        /// Merges overlapping requests. While a pass is running, a call only raises the rerun flag
        /// and returns the running task. For example, three Refresh clicks during pass 1 lead to
        /// exactly one more pass, not three.
        /// </summary>
        private Task LoadDataAsync()
        {
            if (_bgRunLoadData != null && !_bgRunLoadData.IsCompleted)
            {
                _bgAgainLoadData = true;
                return _bgRunLoadData;
            }
            // A new loop starts only when there is no task yet or the previous one has completed.
            return _bgRunLoadData = LoadDataLoop();
        }

        private async Task LoadDataLoop()
        {
            // The busy cursor covers every pass of the loop. The finally block clears it even when
            // a pass throws.
            Mouse.OverrideCursor = Cursors.AppStarting;
            try
            {
                // The flag is cleared before each pass, so a request that arrives during the pass
                // triggers one more pass afterward.
                do { _bgAgainLoadData = false; await LoadDataCore(); }
                while (_bgAgainLoadData);
            }
            finally { Mouse.OverrideCursor = null; }
        }

        private async Task LoadDataCore()
        {
            // Cleared before the query. Rows are rebuilt from scratch on every pass.
            _allItems.Clear();
            try
            {
                string nameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string deptNameCol = _language == 0 ? "d.aname" : "d.ename";
                string typeNameCol = _language == 0 ? "lt.aname" : "lt.ename";
                string delegateNameCol = _language == 0 ? "del.full_name_ar" : "del.full_name_en";
                // Left without a table alias; SubsidiaryFilter.Select receives it as is.
                string subNameCol = _language == 0 ? "aname" : "ename";
                // These SQL fragments depend on _hasSub. The row mapping below checks whether the
                // subsidiary columns are present, so it works for either result shape.
                string subSel = SubsidiaryFilter.Select(_hasSub, subNameCol);
                string subJoin = SubsidiaryFilter.Join(_hasSub);

                // LEFT JOINs keep requests whose employee, department, leave type or delegate row
                // is missing; those names come back empty. The employees table is joined twice, as
                // e for the requester and as del for the delegate. Rows are ordered newest created
                // first, with Id breaking ties.
                var _rows = await DatabaseHelper.ExecuteQueryBg($@"SELECT lr.Id, lr.request_code, lr.emp_id, lr.leave_type_id,
                    lr.start_date, lr.end_date, lr.total_days, lr.is_half_day, lr.half_day_period,
                    lr.reason, lr.contact_during_leave, lr.delegate_emp_id, lr.attachment_path,
                    lr.status, lr.rejection_reason, lr.notes, lr.created_date,
                    {nameCol} as emp_name, e.emp_code,
                    {deptNameCol} as dept_name,
                    {typeNameCol} as leave_type_name,
                    {delegateNameCol} as delegate_name {subSel}
                FROM leave_requests lr
                LEFT JOIN employees e ON lr.emp_id = e.emp_code
                LEFT JOIN departments d ON e.dept_id = d.code
                LEFT JOIN leave_types lt ON lr.leave_type_id = lt.code
                LEFT JOIN employees del ON lr.delegate_emp_id = del.emp_code
                {subJoin}
                ORDER BY lr.created_date DESC, lr.Id DESC");

                foreach (DataRow row in _rows.Rows)
                {
                    // NULL text columns arrive as DBNull, whose ToString gives an empty string.
                    // NULL dates stay null, a NULL total_days becomes 0 and a NULL is_half_day
                    // becomes false.
                    _allItems.Add(new LeaveRequestItem
                    {
                        RequestId = Convert.ToInt32(row["Id"]),
                        RequestCode = row["request_code"]?.ToString() ?? "",
                        EmployeeId = row["emp_id"]?.ToString() ?? "",
                        EmployeeName = row["emp_name"]?.ToString() ?? "",
                        EmployeeCode = row["emp_code"]?.ToString() ?? "",
                        DepartmentName = row["dept_name"]?.ToString() ?? "",
                        SubsidiaryId = row.Table.Columns.Contains("subsidiary_id") ? row["subsidiary_id"]?.ToString() ?? "" : "",
                        SubsidiaryName = row.Table.Columns.Contains("subsidiary_name") ? row["subsidiary_name"]?.ToString() ?? "" : "",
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
                        AttachmentPath = row["attachment_path"]?.ToString() ?? "",
                        Status = row["status"]?.ToString() ?? "Pending",
                        RejectionReason = row["rejection_reason"]?.ToString() ?? "",
                        Notes = row["notes"]?.ToString() ?? "",
                        RequestDate = row["created_date"] != DBNull.Value ? Convert.ToDateTime(row["created_date"]) : null,
                    });
                }
                // Workflow details load in their own try, so a failure there still leaves the grid
                // filled, just without approval info.
                try
                {
                    await ApplyWorkflowInfo();
                }
                catch (Exception)
                {
                    // جدول الاعتماد غير متاح — لا تكسر العرض بسبب سجل خاطئ.
                }
                // Filtering runs before the counts, so the footer matches the grid. The cards and
                // the badge count all rows, not only the filtered ones.
                ApplyFilters();
                UpdateSummaryCards();
                txtTotalBadge.Text = _allItems.Count.ToString();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// عمود "بانتظار موافقة" + إسناد كل طلب معلق إلى خطوة اعتماد ومعتمدها.
        /// كل الرسم والإسناد يتمان هنا فقط — ApplyFilters لا يلمس حالة الاعتماد.
        /// دالة مستقلة كي يبقى هذا المسار مفصولاً عن تحميل البيانات والفلاتر الأساسية.
        /// </summary>
        private async Task ApplyWorkflowInfo()
        {
            // Turns the pending-with column on or off and swaps widths to suit: with workflow on,
            // reason is 90 and request date 80; with it off, they are 140 and 90.
            _wfOn = ApprovalFlow.Enabled("Leave");
            colWfPending.Visibility = _wfOn ? Visibility.Visible : Visibility.Collapsed;
            // تمديد عمود السبب ليملأ الفراغ المتروك بإخفاء العمود
            colReason.Width = _wfOn ? new DataGridLength(90) : new DataGridLength(140);
            colRequestDate.Width = _wfOn ? new DataGridLength(80) : new DataGridLength(90);
            // When workflow is off, no request receives workflow fields.
            if (!_wfOn) return;
            // Copied to a local so the background lambda does not read the field.
            int language = _language;
            // قراءة الاعتماد وتحويل الأدوار إلى أسماء معتمدين في الخلفية
            var (map, approverNames) = await Task.Run(() =>
            {
                var m = ApprovalFlow.PendingMap("Leave");
                var resolved = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var role in m.Values.Select(v => v.Approver).Where(a => a.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase))
                    resolved[role] = ApprovalFlow.ApproverNames(role, language);
                return (m, resolved);
            });
            foreach (var r in _allItems)
            {
                // Only pending requests get approval details. All other statuses keep their
                // default workflow fields.
                if (r.Status != "Pending") continue;
                // The map is keyed by the leave request code.
                if (map.TryGetValue(r.RequestCode, out var t))
                {
                    r.WfCode = t.ReqCode;
                    r.WfStep = t.Step;
                    r.WfApprover = t.Approver;
                    // Falls back to the raw approver role when no name was resolved for it.
                    r.WfApproverName = approverNames.TryGetValue(t.Approver, out var nm) ? nm : t.Approver;
                }
                else
                {
                    // A pending request with no workflow entry is labeled as direct approval.
                    r.WfStep = _language == 0 ? "اعتماد مباشر" : "Direct approval";
                }
            }
        }

        private void ApplyFilters()
        {
            // Does nothing until the page has loaded.
            if (!Loading) return;
            // Each active filter adds one Where to a deferred query. Nothing is evaluated until
            // the refill below enumerates it once.
            var filtered = _allItems.AsEnumerable();
            var empVal = _empFilter;
            // Compares the request's emp_id with the emp_code chosen in the search popup.
            if (!string.IsNullOrEmpty(empVal)) filtered = filtered.Where(r => r.EmployeeId == empVal);
            var deptVal = cmbDepartment.SelectedValue?.ToString() ?? "";
            // Matches by department name, because loaded rows carry dept_name and not the
            // department code.
            if (!string.IsNullOrEmpty(deptVal)) { var dn = (cmbDepartment.SelectedItem as LookupOption)?.Name; filtered = filtered.Where(r => r.DepartmentName == dn); }
            if (!string.IsNullOrEmpty(_filterSubsidiaryId)) filtered = filtered.Where(r => r.SubsidiaryId == _filterSubsidiaryId);
            var ltVal = cmbLeaveType.SelectedValue?.ToString() ?? "";
            if (!string.IsNullOrEmpty(ltVal)) filtered = filtered.Where(r => r.LeaveTypeId == ltVal);
            // The All tag skips the filter. Any other tag must equal the status text from the
            // database exactly.
            if (cmbStatus.SelectedItem is ComboBoxItem si && si.Tag?.ToString() != "All") filtered = filtered.Where(r => r.Status == si.Tag?.ToString());
            // Matches on the start date's year. When there is no start date, the request date's
            // year is used instead.
            if (cmbYear.SelectedItem is ComboBoxItem yi && yi.Tag != null && Convert.ToInt32(yi.Tag) > 0)
            { int y = Convert.ToInt32(yi.Tag); filtered = filtered.Where(r => (r.StartDate.HasValue && r.StartDate.Value.Year == y) || (!r.StartDate.HasValue && r.RequestDate.HasValue && r.RequestDate.Value.Year == y)); }
            // Requests with no start date are excluded whenever From is set.
            if (dpDateFrom.SelectedDate.HasValue) filtered = filtered.Where(r => r.StartDate.HasValue && r.StartDate.Value >= dpDateFrom.SelectedDate.Value);
            // Keeps only requests that end on or before To. With To on the 10th, a request from
            // the 8th to the 12th is dropped. Without an end date, the start date is compared;
            // with neither date, the request is dropped.
            if (dpDateTo.SelectedDate.HasValue) filtered = filtered.Where(r => (r.EndDate.HasValue && r.EndDate.Value <= dpDateTo.SelectedDate.Value) || (!r.EndDate.HasValue && r.StartDate.HasValue && r.StartDate.Value <= dpDateTo.SelectedDate.Value));
            // A case-insensitive substring search over the trimmed text across seven fields. For
            // example, "ann" matches an employee named "Anna".
            if (!string.IsNullOrWhiteSpace(txtSearch.Text)) { var ft = txtSearch.Text.Trim().ToLower(); filtered = filtered.Where(r => (r.EmployeeName?.ToLower().Contains(ft) ?? false) || (r.RequestCode?.ToLower().Contains(ft) ?? false) || (r.LeaveTypeName?.ToLower().Contains(ft) ?? false) || (r.Reason?.ToLower().Contains(ft) ?? false) || (r.DepartmentName?.ToLower().Contains(ft) ?? false) || (r.EmployeeCode?.ToLower().Contains(ft) ?? false) || (r.WfPendingWith?.ToLower().Contains(ft) ?? false)); }
            // Refills the bound collection in place, so the grid updates without rebinding.
            _filteredItems.Clear(); foreach (var r in filtered) _filteredItems.Add(r);
            UpdateRecordsCount();
            // Footer figures use the filtered rows; the summary cards are not touched here.
            UpdateFooterStats();
        }

        private void CmbFilter_SelectionChanged(object s, SelectionChangedEventArgs e) => ApplyFilters();
        /// <summary>
        /// SelectedValue is the entry's Id. Anything that is not a string gives an empty value,
        /// which means no company filter.
        /// </summary>
        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e) { _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? ""; ApplyFilters(); }

        private void EmployeeFilter_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            // An empty code clears the employee filter and puts back the all-employees text.
            _empFilter = e.Code ?? "";
            txtEmployeeFilter.Text = string.IsNullOrEmpty(_empFilter) ? (_language == 0 ? "جميع الموظفين" : "All Employees") : e.Name;
            popupEmployee.IsOpen = false;
            ApplyFilters();
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }
        private void DpDate_SelectedDateChanged(object s, SelectionChangedEventArgs e) => ApplyFilters();
        private void TxtSearch_TextChanged(object s, TextChangedEventArgs e) => ApplyFilters();
        /// <summary>
        /// Goes through the merging logic, so repeated clicks during a load do not stack up passes.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnNewRequest_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty code is passed for a new request; RequestCode is passed when editing.
                var page = new LeaveRequestPage("", true);
                // A borderless, transparent, fixed-size modal window that hosts the request page.
                var window = new Window { Title = _language == 0 ? "تعديل العقد" : "Edit Contract", Content = page, Width = 1100, Height = 750, WindowStartupLocation = WindowStartupLocation.CenterScreen, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent, ResizeMode = ResizeMode.NoResize };
                // The owner is set only when a host window is found. Errors here are ignored and
                // the dialog still opens.
                try { var owner = Window.GetWindow(this); if (owner != null) window.Owner = owner; } catch { }
                // The page receives its hosting window through Tag.
                page.Tag = window;
                window.ShowDialog();
                // Runs after the dialog closes, whatever its result.
                LoadData();
            }
            catch (Exception ex) { Tools.msgs.Show(_language == 0 ? "خطأ في فتح الإعدادات: " + ex.Message : "Error opening settings: " + ex.Message); }
        }

        /// <summary>
        /// Resets every filter except the company combo. The explicit ApplyFilters at the end
        /// applies the combined reset once more.
        /// </summary>
        private void BtnClearFilters_Click(object s, RoutedEventArgs e)
        {
            _empFilter = "";
            txtEmployeeFilter.Text = _language == 0 ? "جميع الموظفين" : "All Employees";
            cmbDepartment.SelectedIndex = 0;
            cmbLeaveType.SelectedIndex = 0;
            cmbStatus.SelectedIndex = 0;
            cmbYear.SelectedIndex = 0;
            dpDateFrom.SelectedDate = null; dpDateTo.SelectedDate = null;
            txtSearch.Text = "";
            ApplyFilters();
            UpdateStatus(_language == 0 ? "تم مسح الفلاتر" : "Filters cleared", true);
        }

        private void BtnWfStatus_Click(object s, RoutedEventArgs e)
        {
            // Opens the workflow status for the clicked row. The title is the request code and the
            // leave type joined by " · ".
            if (s is System.Windows.Controls.Button btn && btn.DataContext is LeaveRequestItem r)
                Work_Hub.Windows.WorkflowStatusWindow.ShowFor(System.Windows.Window.GetWindow(this), "Leave", r.RequestCode, r.RequestCode + " · " + r.LeaveTypeName);
        }
        private void BtnView_Click(object s, RoutedEventArgs e)
        {
            // Reloads only when the detail dialog returns true and reports that an action was
            // taken.
            if (s is Button btn && btn.DataContext is LeaveRequestItem item) { var dw = new Windows.LeaveRequestDetailWindow(item, _language); dw.Owner = Window.GetWindow(this); if (dw.ShowDialog() == true && dw.ActionTaken) LoadData(); }
        }

        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            // Only Pending or Draft requests open in the editor, hosted like a new request and
            // followed by a reload. Any other status only shows a message.
            if (s is Button btn && btn.DataContext is LeaveRequestItem item)
            { if (item.Status == "Pending" || item.Status == "Draft") { try { var page = new LeaveRequestPage(item.RequestCode, true); var window = new Window { Title = _language == 0 ? "تعديل العقد" : "Edit Contract", Content = page, Width = 1100, Height = 750, WindowStartupLocation = WindowStartupLocation.CenterScreen, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent, ResizeMode = ResizeMode.NoResize }; try { var owner = Window.GetWindow(this); if (owner != null) window.Owner = owner; } catch { } page.Tag = window; window.ShowDialog(); LoadData(); } catch (Exception ex) { Tools.msgs.Show(_language == 0 ? "خطأ في فتح الإعدادات: " + ex.Message : "Error opening settings: " + ex.Message); } } else { Tools.msgs.Show(_language == 0 ? "لا يمكن تعديل طلب تمت معالجته" : "Cannot edit a processed request"); } }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (s is Button btn && btn.DataContext is LeaveRequestItem item)
            {
                // Approved requests are never deleted. After confirmation the user is offered
                // cancellation through LeaveDecision.CancelApproved instead.
                if (item.Status == "Approved")
                {
                    if (Tools.msk_ask.Show(_language == 0 ? "الطلب '" + item.RequestCode + "' معتمد ولا يمكن حذفه.\nهل تريد إلغاءه؟ تعود أيامه إلى الرصيد، ويُحذف من سجل الإجازات، ولا يُحتسب في الرواتب ولا في تقويم الحضور." : "Request '" + item.RequestCode + "' is approved and cannot be deleted.\nCancel it? Its days return to the balance, it is removed from the leave history, and it is no longer counted in payroll or the attendance calendar."))
                    {
                        // A false result means the request was no longer approved. The user is
                        // asked to refresh and no reload happens.
                        try { if (!LeaveDecision.CancelApproved(item, _language == 0 ? "أُلغيت الإجازة المعتمدة" : "Approved leave cancelled")) { Tools.msgs.Show(_language == 0 ? "الطلب لم يعد معتمداً — حدّث الشاشة" : "The request is no longer approved — refresh the screen"); return; } UpdateStatus(_language == 0 ? "تم إلغاء الإجازة ✅" : "Leave cancelled ✅", true); LoadData(); }
                        catch (Exception ex) { UpdateStatus(ex.Message, false); }
                    }
                    return;
                }
                // Every status other than Approved gets a plain delete confirmation.
                if (!Tools.msk_ask.Show(_language == 0 ? "حذف الطلب '" + item.RequestCode + "'؟" : "Delete '" + item.RequestCode + "'?")) return;
                try
                {
                    // Only pending requests release their reservation and any pending approval
                    // instance before the row is deleted.
                    if (item.Status == "Pending")
                    {
                        // رصيد الاعتماد فقط للمعلق
                        LeaveDecision.Reserve(item.EmployeeId, item.LeaveTypeId, LeaveDecision.YearOf(item.StartDate), item.TotalDays, -1);
                        var aiR = ApprovalFlow.Instance("Leave", item.RequestCode);
                        // The approval instance is cancelled only when it exists and is still
                        // Pending.
                        if (aiR != null && (aiR["status"]?.ToString() ?? "") == "Pending") ApprovalFlow.Cancel(aiR["request_code"]?.ToString() ?? "");
                    }
                    // Single quotes in the code are doubled inside the N'' literal.
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM leave_requests WHERE request_code=N'{item.RequestCode?.Replace("'", "''")}'");
                    // Tracked by Id and code, only when a sync service exists.
                    if (_syncService != null) _syncService.TrackDelete("leave_requests", item.RequestId, item.RequestCode);
                    // The row leaves both collections directly, so no reload is needed. The
                    // counts, footer and cards are then recomputed.
                    _allItems.Remove(item); _filteredItems.Remove(item);
                    UpdateRecordsCount(); UpdateFooterStats(); UpdateSummaryCards();
                    UpdateStatus(_language == 0 ? "تم الحذف ✅" : "Deleted ✅", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        private void DgRequests_MouseDoubleClick(object s, MouseButtonEventArgs e)
        {
            // Behaves like the view button, but for the selected row.
            if (dgRequests.SelectedItem is LeaveRequestItem item) { var dw = new Windows.LeaveRequestDetailWindow(item, _language); dw.Owner = Window.GetWindow(this); if (dw.ShowDialog() == true && dw.ActionTaken) LoadData(); }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty grid only shows a status; no preview opens.
                if (_filteredItems.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";
                // Clears App-wide report settings left over from an earlier report before this
                // report's columns are set.
                for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = 0d; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0d; App.ssrep_cols_h[i] = -30d; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0d; App.rep_cols_wl[i] = 0d; App.rep_cols_l2[i] = 0d; App.rep_cols_wl2[i] = 0d; }
                for (int i = 1; i <= 6; i++) { App.rep_cols_h[i] = 0d; }
                // عمود "بانتظار موافقة" اختياري — يُظهر فقط عند تفعيل الاعتماد
                int extraHidden = _wfOn ? 10 : 9;
                // Headers are copied from the grid columns, so the report follows the current
                // language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmployee.Header?.ToString() ?? ""; App.rep_cols[3] = colLeaveType.Header?.ToString() ?? ""; App.rep_cols[4] = colStartDate.Header?.ToString() ?? ""; App.rep_cols[5] = colEndDate.Header?.ToString() ?? ""; App.rep_cols[6] = colDays.Header?.ToString() ?? ""; App.rep_cols[7] = colReason.Header?.ToString() ?? ""; App.rep_cols[8] = colStatus.Header?.ToString() ?? "";
                // The eight base widths add up to 20.5.
                App.rep_cols_w[1] = 2.5; App.rep_cols_w[2] = 3.5; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 2.5; App.rep_cols_w[6] = 1.5; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 2;
                if (_wfOn)
                {
                    App.rep_cols[9] = colWfPending.Header?.ToString() ?? "";
                    App.rep_cols_h[9] = 0;
                    // With the ninth column the other widths shrink. The nine widths, 2.5, 3.5,
                    // 2.5, 2.2, 2.2, 1.3, 1.8, 1.6 and 2.9, still add up to 20.5.
                    App.rep_cols_w[3] = 2.5; App.rep_cols_w[4] = 2.2; App.rep_cols_w[5] = 2.2; App.rep_cols_w[6] = 1.3; App.rep_cols_w[7] = 1.8; App.rep_cols_w[8] = 1.6;
                    App.rep_cols_w[9] = 2.9;
                }
                // إخفاء أي فهارس لا تُستخدم حالياً في قالب التقرير
                for (int i = extraHidden; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // One slot more than there are rows. The loop below fills only the first Count
                // slots, so the last slot stays null.
                int rowCount = _filteredItems.Count + 1;
                // Every data array is recreated on each print, so no rows from an earlier report
                // remain.
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount]; App.data3 = new string[rowCount]; App.data4 = new string[rowCount]; App.data5 = new string[rowCount]; App.data6 = new string[rowCount]; App.data7 = new string[rowCount]; App.data8 = new string[rowCount]; App.data9 = new string[rowCount]; App.data10 = new string[rowCount]; App.data11 = new string[rowCount]; App.data12 = new string[rowCount]; App.data13 = new string[rowCount]; App.data14 = new string[rowCount]; App.data15 = new string[rowCount]; App.data16 = new string[rowCount]; App.data17 = new string[rowCount]; App.data18 = new string[rowCount]; App.data19 = new string[rowCount]; App.data20 = new string[rowCount]; App.data21 = new string[rowCount]; App.data22 = new string[rowCount]; App.data23 = new string[rowCount]; App.data24 = new string[rowCount]; App.data25 = new string[rowCount]; App.data26 = new string[rowCount];
                App.datasignature1 = new string[rowCount]; App.datasignature2 = new string[rowCount]; App.datasignature3 = new string[rowCount]; App.datasignature4 = new string[rowCount]; App.datasignature5 = new string[rowCount]; App.datasignature6 = new string[rowCount]; App.datasignature7 = new string[rowCount]; App.datasignature8 = new string[rowCount]; App.datasignature9 = new string[rowCount]; App.datasignature10 = new string[rowCount]; App.datasignature11 = new string[rowCount]; App.datasignature12 = new string[rowCount]; App.datasignature13 = new string[rowCount]; App.datasignature14 = new string[rowCount];
                App.datalast1 = new string[rowCount]; App.datalast2 = new string[rowCount]; App.datalast3 = new string[rowCount]; App.datalast4 = new string[rowCount]; App.datalast5 = new string[rowCount]; App.datalast6 = new string[rowCount]; App.datalast7 = new string[rowCount]; App.datalast8 = new string[rowCount]; App.datalast9 = new string[rowCount]; App.datalast10 = new string[rowCount]; App.datalast11 = new string[rowCount]; App.datalast12 = new string[rowCount]; App.datalast13 = new string[rowCount]; App.datalast14 = new string[rowCount];
                App.data_back_color = new System.Drawing.Color[rowCount]; App.data_Fore_color = new System.Drawing.Color[rowCount];
                for (int i = 0; i < _filteredItems.Count; i++)
                {
                    var item = _filteredItems[i];
                    // Dates are written as yyyy-MM-dd. Days use "0.#", so 2 prints as "2" and 1.5
                    // as "1.5".
                    App.data1[i] = item.RequestCode; App.data2[i] = item.EmployeeName; App.data3[i] = item.LeaveTypeName; App.data4[i] = item.StartDate?.ToString("yyyy-MM-dd") ?? ""; App.data5[i] = item.EndDate?.ToString("yyyy-MM-dd") ?? ""; App.data6[i] = item.TotalDays.ToString("0.#"); App.data7[i] = item.Reason; App.data8[i] = item.StatusText;
                    // Filled only when workflow is on, matching the header set for index 9.
                    if (_wfOn) App.data9[i] = item.WfPendingWith;
                }
                App.ReportName = txtPageTitle.Text;
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                // Modal. The status updates only after the preview closes.
                preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e) { var win = new Windows.LeaveAllRequestsHelpWindow(_language); win.ApplyTheme(_isDarkMode); win.Owner = Window.GetWindow(this); win.ShowDialog(); }
        /// <summary>
        /// Only collapses the page; its data stays in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        { var parent = Window.GetWindow(this) as desktop; if (parent != null) parent.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

        private void UpdateRecordsCount() => txtRecordsCount.Text = _language == 0 ? $"{_filteredItems.Count} سجل" : $"{_filteredItems.Count} records";
        /// <summary>
        /// Counts over all loaded rows, ignoring filters. Total days sums Approved requests only.
        /// </summary>
        private void UpdateSummaryCards()
        {
            txtTotalRequests.Text = _allItems.Count.ToString();
            txtApprovedCount.Text = _allItems.Count(r => r.Status == "Approved").ToString();
            txtPendingCount.Text = _allItems.Count(r => r.Status == "Pending").ToString();
            txtRejectedCount.Text = _allItems.Count(r => r.Status == "Rejected").ToString();
            txtTotalDays.Text = _allItems.Where(r => r.Status == "Approved").Sum(r => r.TotalDays).ToString("0.#");
        }
        private void UpdateFooterStats()
        {
            txtFootApproved.Text = _filteredItems.Count(r => r.Status == "Approved").ToString();
            txtFootPending.Text = _filteredItems.Count(r => r.Status == "Pending").ToString();
            txtFootRejected.Text = _filteredItems.Count(r => r.Status == "Rejected").ToString();
            // Unlike the card, this sum covers every status in the grid. An approved 3-day request
            // and a rejected 2-day request give 5 here.
            txtFootDays.Text = _filteredItems.Sum(r => r.TotalDays).ToString("0.#");
        }
        /// <summary>
        /// A toast failure is ignored. The status text and the green or red indicator are still
        /// set.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444"); }
        /// <summary>
        /// Parses a hex color into a new brush. Only fixed color literals are passed in.
        /// </summary>
        private SolidColorBrush TB(string hex) { var c = (Color)ColorConverter.ConvertFromString(hex); return new SolidColorBrush(c); }

        /// <summary>
        /// Replaces the page-level brush resources for the chosen mode and forwards the mode to the
        /// employee search control.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["GridRowBrush"] = new SolidColorBrush(Colors.White);
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
            }
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        private void ApplyLanguage()
        {
            // Arabic (0) switches the whole page to right-to-left.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (_language == 0)
            {
                txtPageTitle.Text = "جميع طلبات الإجازات"; txtPageSubtitle.Text = "عرض وإدارة كافة طلبات الإجازات";
                lblTotalRequests.Text = "إجمالي الطلبات"; lblApprovedCard.Text = "معتمد"; lblPendingCard.Text = "معلق"; lblRejectedCard.Text = "مرفوض"; lblTotalDaysCard.Text = "إجمالي الأيام";
                // The employee filter text is reset only when no employee is selected, so an
                // active choice keeps its name.
                lblEmployee.Text = "الموظف:"; if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "جميع الموظفين"; lblDepartment.Text = "القسم:"; lblLeaveType.Text = "النوع:"; lblStatus.Text = "الحالة:";
                itemAllStatus.Content = "الكل"; itemPending.Content = "معلق"; itemApproved.Content = "معتمد"; itemRejected.Content = "مرفوض"; itemDraft.Content = "مسودة"; itemCancelled.Content = "ملغي";
                txtNewRequestBtn.Text = "طلب جديد"; txtRefreshBtn.Text = "تحديث";
                lblDateFrom.Text = "من:"; lblDateTo.Text = "إلى:"; lblYear.Text = "السنة:"; lblSearch.Text = "بحث:"; txtClearBtn.Text = "مسح";
                lblGridTitle.Text = "سجل جميع طلبات الإجازات";
                // These headers are also what BtnPrint copies into the report columns.
                colCode.Header = "رقم الطلب"; colEmployee.Header = "الموظف"; colLeaveType.Header = "نوع الإجازة"; colStartDate.Header = "من"; colEndDate.Header = "إلى"; colDays.Header = "الأيام"; colReason.Header = "السبب"; colStatus.Header = "الحالة"; colWfPending.Header = "بانتظار موافقة"; colRequestDate.Header = "تاريخ الطلب"; colActions.Header = "إجراءات";
                lblFootApproved.Text = "معتمد:"; lblFootPending.Text = "معلق:"; lblFootRejected.Text = "مرفوض:"; lblFootDays.Text = "أيام:";
                txtStatus.Text = "جاهز";
            }
            else
            {
                txtPageTitle.Text = "All Leave Requests"; txtPageSubtitle.Text = "View and manage all leave requests";
                lblTotalRequests.Text = "Total"; lblApprovedCard.Text = "Approved"; lblPendingCard.Text = "Pending"; lblRejectedCard.Text = "Rejected"; lblTotalDaysCard.Text = "Total Days";
                lblEmployee.Text = "Employee:"; if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "All Employees"; lblDepartment.Text = "Dept:"; lblLeaveType.Text = "Type:"; lblStatus.Text = "Status:";
                itemAllStatus.Content = "All"; itemPending.Content = "Pending"; itemApproved.Content = "Approved"; itemRejected.Content = "Rejected"; itemDraft.Content = "Draft"; itemCancelled.Content = "Cancelled";
                txtNewRequestBtn.Text = "New Request"; txtRefreshBtn.Text = "Refresh";
                lblDateFrom.Text = "From:"; lblDateTo.Text = "To:"; lblYear.Text = "Year:"; lblSearch.Text = "Search:"; txtClearBtn.Text = "Clear";
                lblGridTitle.Text = "All Leave Requests";
                colCode.Header = "Code"; colEmployee.Header = "Employee"; colLeaveType.Header = "Leave Type"; colStartDate.Header = "From"; colEndDate.Header = "To"; colDays.Header = "Days"; colReason.Header = "Reason"; colStatus.Header = "Status"; colWfPending.Header = "Pending With"; colRequestDate.Header = "Requested"; colActions.Header = "Actions";
                lblFootApproved.Text = "Approved:"; lblFootPending.Text = "Pending:"; lblFootRejected.Text = "Rejected:"; lblFootDays.Text = "Days:";
                txtStatus.Text = "Ready";
            }
        }
    }
}
