/*
 * Records an employee's end of service in the terminations table, either as a new row or as an
 * edit of an existing row found by its code, and can also mark the employee file inactive. The
 * constructor checks add or edit permission, applies language and theme, fills the employee picker
 * and proposes the next code. It then loads the edited record, or pre-selects an employee and
 * copies end-of-service data from an inactive employee file; the resignation constructor adds
 * resignation details on top. Edits keep a settlement total and a summary panel current. Saving
 * writes SQL built from the control values, reports the change to the sync service when one
 * exists, updates the employee row once the last working day has passed, raises Saved and then
 * closes or resets the form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Employee.Employee3
{
    public partial class AddTerminationPage : UserControl, IThemeable
    {
        /// <summary>يُطلَق بعد الحفظ بكود الإنهاء المحفوظ.</summary>
        public event Action<string> Saved;

        /// <summary>
        /// وضع <b>«تحويل استقالة إلى إنهاء خدمة»</b>.
        ///
        /// يُعبَّأ البلوك مسبقاً بنوع «استقالة» وآخر يوم عمل وتاريخ الإشعار ومدتَّه والسبب.
        /// **لا** يحفظ شيئاً — يظل الحفظ زراً يضغطه المستخدم.
        /// </summary>
        public AddTerminationPage(ResignationPrefill p)
            : this(null, p.EmpCode)
        {
            // The chained constructor has already run. An empty employee here means the permission
            // check returned early or the request carried no code, so nothing is prefilled.
            if (string.IsNullOrEmpty(_selectedEmpId)) return;
            // Overrides any type that PrefillFromEmployeeFile chose, and puts the resignation's
            // last day into both the termination date and the last working day.
            SetComboByTag(cmbTermType, "Resignation");
            dpTermDate.SelectedDate = p.LastDay.Date;
            dpLastDay.SelectedDate = p.LastDay.Date;
            chkNotice.IsChecked = true;
            dpNoticeDate.SelectedDate = p.SubmitDate.Date;
            // Written with the invariant culture so no culture-specific formatting reaches a field
            // that is parsed as an integer on save.
            txtNoticeDays.Text = p.NoticeDays.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // A reason already copied from the employee file wins; the resignation reason only
            // fills an empty box.
            if (string.IsNullOrWhiteSpace(txtReason.Text))
                txtReason.Text = p.Reason;
            // Refreshes the summary so it shows the prefilled type and date.
            UpdateSummary();
        }

        /// <summary>معطيات التعبئة المسبقة من طلب استقالة موافَق عليه.</summary>
        public sealed class ResignationPrefill
        {
            public string   EmpCode     = "";
            /// <summary>
            /// Becomes the notice date.
            /// </summary>
            public DateTime SubmitDate;
            /// <summary>
            /// Only its date part is used, for both the termination date and the last working day.
            /// </summary>
            public DateTime LastDay;
            public int      NoticeDays;
            public string   Reason      = "";
        }
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// True when the page was opened with an edit code. Save &amp; New clears it, so the next
        /// save inserts.
        /// </summary>
        private bool _isEditMode;
        /// <summary>
        /// Term code of the record being edited. It is used by LoadTermination, in the WHERE of the
        /// update and as the tracked code.
        /// </summary>
        private string _editId;
        /// <summary>
        /// Restored by ClearForm after every reset, so a page opened for one employee keeps that
        /// employee.
        /// </summary>
        private string _preselectedEmpId;
        /// <summary>
        /// Stays null when there is no connection string or construction failed; all sync tracking
        /// is then skipped.
        /// </summary>
        private Services.SyncService _syncService;
        /// <summary>
        /// Server path of the uploaded attachment. Null means none, and it is written as an empty
        /// string.
        /// </summary>
        private string _documentPath;
        /// <summary>
        /// An empty string means no employee is chosen, and ValidateData then blocks saving.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps employee code to display name, filled by LoadComboBoxes and read by SetEmployee.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();

        public AddTerminationPage(string editId = null, string empId = null)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editId = editId;
            _preselectedEmpId = empId;
            _isEditMode = !string.IsNullOrEmpty(_editId);

            // بوابة الصلاحيات — حسب وضع التشغيل: إضافة/تعديل.
            if (!(_isEditMode ? Services.PermissionGate.CanEdit("employees")
                              : Services.PermissionGate.CanAdd("employees")))
            {
                // After denial the constructor loads nothing, so _selectedEmpId stays empty.
                Services.PermissionGate.DenyAndClose(this);
                return;
            }
            // A failure to create the sync service is ignored, and saving goes on without
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Must run before LoadTermination or SetEmployee, because they look names up in
            // _empNames.
            LoadComboBoxes();
            GenerateCode();
            // Defaults the type to the first item and the date to today, so only the employee
            // remains for validation.
            cmbTermType.SelectedIndex = 0;
            dpTermDate.SelectedDate = DateTime.Today;
            if (_isEditMode)
                LoadTermination();
            else if (!string.IsNullOrEmpty(_preselectedEmpId))
            {
                SetEmployee(_preselectedEmpId);
                // Runs after SetEmployee and may replace the default type, date and reason when
                // the employee is no longer active.
                PrefillFromEmployeeFile(_preselectedEmpId);
            }
            // Button-level permissions are applied on every Loaded event of the page.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        /// <summary>
        /// يعبّئ البلوك من ملف الموظف إن لم يعد نشطاً.
        ///
        /// <para>النوع يأتي من <b>حالة الموظف</b> (emp_status)، ويبقى قابلاً للتغيير يدوياً.</para>
        /// </summary>
        private void PrefillFromEmployeeFile(string empCode)
        {
            try
            {
                // TOP 1 by employee code; no matching row leaves the form untouched.
                var t = DatabaseHelper.ExecuteQuery(
                    "SELECT TOP 1 emp_status, termination_date, termination_reason, is_active " +
                    "FROM employees WHERE emp_code = N'" + Safe(empCode) + "'");
                if (t.Rows.Count == 0) return;
                var r = t.Rows[0];

                // A null is_active counts as active, so nothing is prefilled for such a row.
                if (r["is_active"] == DBNull.Value ? true : Convert.ToBoolean(r["is_active"]))
                    return; // ما زال في الخدمة — لا إنهاء يُعبَّأ

                // نوع الجدول ← حالة الملف. يبقى قابلاً للتغيير يدوياً بعدها.
                string raw = r["emp_status"]?.ToString()?.Trim() ?? "";
                // Maps the two file statuses whose names differ from the combo tags; any other
                // status is used as the tag directly, e.g. "Resigned" becomes "Resignation".
                string tag = raw switch
                {
                    "Resigned" => "Resignation",
                    "Death"    => "Deceased",
                    _          => raw,
                };

                // Case-insensitive match, unlike SetComboByTag. With no match the current
                // selection stays.
                foreach (var obj in cmbTermType.Items)
                    if (obj is ComboBoxItem it &&
                        string.Equals(it.Tag?.ToString(), tag, StringComparison.OrdinalIgnoreCase))
                    { cmbTermType.SelectedItem = it; break; }

                // The file's termination date sets the termination date, and sets the last working
                // day only when that is still empty.
                if (r["termination_date"] != DBNull.Value)
                {
                    DateTime d = Convert.ToDateTime(r["termination_date"]).Date;
                    dpTermDate.SelectedDate = d;
                    if (!dpLastDay.SelectedDate.HasValue)
                        dpLastDay.SelectedDate = d;
                }

                // The file's reason only fills an empty reason box.
                string reason = r["termination_reason"]?.ToString() ?? "";
                if (string.IsNullOrWhiteSpace(txtReason.Text) && !string.IsNullOrWhiteSpace(reason))
                    txtReason.Text = reason;
            }
            catch { /* التعبئة راحة لا شرط */ }
        }

        #region Data

        private void GenerateCode()
        {
            // Only new records get a proposed code; in edit mode the loaded code stays.
            if (!_isEditMode)
            {
                try
                {
                    // SUBSTRING from character 5 takes the part after "TRM-". TRY_CAST turns
                    // non-numeric suffixes into NULL, which MAX ignores, and ISNULL gives 0 when
                    // there are none. E.g. highest TRM-00041 gives 42, and no rows gives 1.
                    int nextNum = DatabaseHelper.ExecuteScalar<int>(
                        @"
                        SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(term_code, 5, 50) AS INT)), 0) + 1
                        FROM terminations
                        WHERE term_code LIKE 'TRM-%'");
                    // D5 pads to five digits, e.g. 42 becomes "TRM-00042". Numbers above 99999
                    // keep all their digits.
                    txtTermCode.Text = $"TRM-{nextNum:D5}";
                }
                catch
                {
                    // If the query fails, the first code is shown. The code actually saved comes
                    // from GenerateSequentialCode on insert.
                    txtTermCode.Text = "TRM-00001";
                }
            }
        }

        /// <summary>يعبئ منتقي الموظف (البحث) بأسماء الموظفين وأكوادهم.</summary>
        private void LoadComboBoxes()
        {
            try
            {
                // The picker gets language and theme before it is filled.
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();

                // Language 0 reads the Arabic name column, any other value the English one, and
                // the list is sorted by that name.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var emp = DatabaseHelper.ExecuteQuery($"SELECT emp_code, {nameCol} as Name FROM employees ORDER BY {nameCol}");
                foreach (DataRow r in emp.Rows)
                {
                    string code = r[0]?.ToString() ?? "";
                    string name = r[1]?.ToString() ?? "";
                    // Indexer assignment, so a repeated code keeps the last name instead of
                    // throwing.
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code);
                }
            }
            catch { }
        }

        /// <summary>يضبط الموظف المختار ويعرض اسمه في المنتقي.</summary>
        private void SetEmployee(string code)
        {
            // Null is stored as empty, meaning no selection.
            _selectedEmpId = code ?? "";
            // Shows a placeholder when nothing is chosen. Otherwise it shows the name from
            // _empNames, or the raw code when the code is unknown or its name is empty.
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : (_empNames.TryGetValue(_selectedEmpId, out var n) && !string.IsNullOrEmpty(n) ? n : _selectedEmpId);
            // Must follow the text update, because the summary copies txtEmployee.
            UpdateSummary();
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }
        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            // A null code clears the selection.
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }
        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        private void LoadTermination()
        {
            try
            {
                // Loads the record by the edit code.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM terminations WHERE term_code=N'{Safe(_editId ?? "")}'");
                // A missing record closes the page instead of showing an empty edit form.
                if (dt.Rows.Count == 0) { ClosePage(); return; }
                var r = dt.Rows[0];

                txtTermCode.Text = r["term_code"]?.ToString();
                // Goes through SetEmployee so the name is resolved from _empNames and the summary
                // is refreshed.
                if (r["emp_id"] != DBNull.Value) SetEmployee(r["emp_id"]?.ToString() ?? "");
                if (r["termination_date"] != DBNull.Value) dpTermDate.SelectedDate = Convert.ToDateTime(r["termination_date"]);
                if (r["last_working_day"] != DBNull.Value) dpLastDay.SelectedDate = Convert.ToDateTime(r["last_working_day"]);
                if (r["approval_date"] != DBNull.Value) dpApprovalDate.SelectedDate = Convert.ToDateTime(r["approval_date"]);
                // Exact tag match. An unknown stored type leaves the first item selected.
                SetComboByTag(cmbTermType, r["termination_type"]?.ToString() ?? "");
                // A null flag counts as no notice.
                chkNotice.IsChecked = r["notice_given"] != DBNull.Value && Convert.ToBoolean(r["notice_given"]);
                if (r["notice_date"] != DBNull.Value) dpNoticeDate.SelectedDate = Convert.ToDateTime(r["notice_date"]);
                txtNoticeDays.Text = r["notice_period_days"] != DBNull.Value ? Convert.ToInt16(r["notice_period_days"]).ToString() : "";
                // Keeps the notice inputs enabled in step with the checkbox, as ChkNotice_Changed
                // does for clicks.
                dpNoticeDate.IsEnabled = chkNotice.IsChecked == true;
                txtNoticeDays.IsEnabled = chkNotice.IsChecked == true;
                // Settlement figures are shown as the database returns them; a null gives an empty
                // box.
                txtEOS.Text = r["eos_amount"]?.ToString();
                txtLeaveDays.Text = r["leave_balance_days"]?.ToString();
                txtLeaveEnc.Text = r["leave_encashment"]?.ToString();
                txtTotalSettle.Text = r["total_settlement"]?.ToString();
                chkClearance.IsChecked = r["clearance_completed"] != DBNull.Value && Convert.ToBoolean(r["clearance_completed"]);
                txtReason.Text = r["reason"]?.ToString();
                txtNotes.Text = r["notes"]?.ToString();

                // Keeps the full server path for saving but displays only the file name.
                _documentPath = r["document_path"]?.ToString();
                if (!string.IsNullOrEmpty(_documentPath))
                {
                    txtAttachName.Text = "✅ " + System.IO.Path.GetFileName(_documentPath);
                    btnRemoveAttach.Visibility = Visibility.Visible;
                }

                txtPageTitle.Text = _language == 0 ? "تعديل إنهاء الخدمة" : "Edit Termination";
                UpdateSummary();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void SetComboByTag(ComboBox c, string tag)
        {
            // Casts each item to ComboBoxItem and selects the first whose tag matches exactly.
            // With no match the selection is unchanged.
            foreach (ComboBoxItem i in c.Items)
                if (i.Tag?.ToString() == tag) { c.SelectedItem = i; return; }
        }

        #endregion

        #region Save

        private bool ValidateData()
        {
            // Checks run in order and stop at the first failure. Only employee, type and
            // termination date are required; other fields may be empty and are saved as NULL or 0.
            if (string.IsNullOrEmpty(_selectedEmpId))
            { Msg("الرجاء اختيار الموظف", "Please select employee"); return false; }
            if (cmbTermType.SelectedItem == null)
            { Msg("الرجاء اختيار نوع الإنهاء", "Please select type"); return false; }
            if (dpTermDate.SelectedDate == null)
            { Msg("الرجاء تحديد التاريخ", "Please select date"); return false; }

            return true;
        }

        /// <summary>
        /// Language 0 shows the Arabic text, any other value the English one.
        /// </summary>
        private void Msg(string ar, string en) { Tools.msgs.Show(_language == 0 ? ar : en); }

        private void SaveTermination(bool closeAfterSave)
        {
            if (!ValidateData()) return;
            try
            {
                // Stays 0 unless an insert is tracked.
                int newId = 0;

                if (_isEditMode)
                {
                    DatabaseHelper.ExecuteNonQuery(BuildUpdateSql());
                }
                else
                {
                    // The insert text carries @code in place of the proposed code. A non-empty
                    // code returned by GenerateSequentialCode replaces the one in the box, so
                    // tracking and Saved use it.
                    string savedCode = DatabaseHelper.GenerateSequentialCode(
                        "terminations", "term_code", "TRM-", 5, BuildInsertSql());
                    if (!string.IsNullOrEmpty(savedCode)) txtTermCode.Text = savedCode;
                }

                // تتبع المزامنة
                if (_syncService != null)
                {
                    // The tracked code is the edit code in edit mode, otherwise the code now in
                    // the box.
                    string sTermCode = _isEditMode ? _editId : txtTermCode.Text;
                    string sEmpCode  = _selectedEmpId;
                    string sTermDate = dpTermDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                    string sLastDay  = dpLastDay.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                    string sTermType = GetTag(cmbTermType);
                    string sReason   = txtReason.Text;
                    bool   bNotice   = chkNotice.IsChecked == true;
                    string sNoticeDt = dpNoticeDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                    // Unparseable numbers count as 0, matching ToInt and ToDec in the SQL.
                    int    nNoticeDs = int.TryParse(txtNoticeDays.Text, out var nd) ? nd : 0;
                    decimal dEos     = decimal.TryParse(txtEOS.Text,        out var eo) ? eo : 0;
                    decimal dLeaveD  = decimal.TryParse(txtLeaveDays.Text,  out var ld) ? ld : 0;
                    decimal dLeaveEn = decimal.TryParse(txtLeaveEnc.Text,   out var le) ? le : 0;
                    decimal dTotal   = decimal.TryParse(txtTotalSettle.Text, out var ts) ? ts : 0;
                    bool   bClear    = chkClearance.IsChecked == true;
                    string sApprDt   = dpApprovalDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "";

                    // Field names follow the terminations columns, with dates as yyyy-MM-dd
                    // strings or empty.
                    var newRec = new
                    {
                        term_code = sTermCode, emp_id = sEmpCode, termination_date = sTermDate,
                        last_working_day = sLastDay, termination_type = sTermType, reason = sReason,
                        notice_given = bNotice, notice_date = sNoticeDt, notice_period_days = nNoticeDs,
                        eos_amount = dEos, leave_balance_days = dLeaveD, leave_encashment = dLeaveEn,
                        total_settlement = dTotal, clearance_completed = bClear, approval_date = sApprDt, document_path = _documentPath ?? "", notes = txtNotes.Text
                    };

                    if (_isEditMode)
                    {
                        _syncService.TrackUpdate("terminations", 0, newRec, newRec);
                    }
                    else
                    {
                        // Takes the largest Id after the insert as the tracked row id.
                        newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM terminations");
                        _syncService.TrackInsert("terminations", newId, newRec);
                    }
                }

                // This value is the term code passed to Saved: the edit code in edit mode,
                // otherwise the box.
                string savedEmpCode = _isEditMode ? _editId : txtTermCode.Text;
                if (savedEmpCode == null) savedEmpCode = "";
                string termCode = savedEmpCode;
                // The last working day decides, then the termination date, then today. E.g. last
                // day tomorrow keeps the employee active; last day yesterday updates the file now.
                // A last day of today also stays active.
                DateTime termDate = dpLastDay.SelectedDate ?? dpTermDate.SelectedDate ?? DateTime.Today;
                // الحالة على ملف الموظف تُحدَّث الآن فقط إن مضى آخر يوم عمل،
                // وإلا يبقى الموظف نشطاً حتى ذلك اليوم.
                bool stillActive = termDate.Date >= DateTime.Today;

                if (!stillActive)
                {
                    // Sets the status to the selected type's tag, copies the termination date and
                    // reason, and sets is_active to 0.
                    DatabaseHelper.ExecuteNonQuery(
                        $"UPDATE employees SET emp_status=N'{GetTag(cmbTermType)}', termination_date={DateSql(dpTermDate.SelectedDate)}, termination_reason=N'{Safe(txtReason.Text)}', is_active=0 WHERE emp_code='{Safe(_selectedEmpId)}'");
                }

                if (_syncService != null && !stillActive)
                {
                    string sEmpCode = _selectedEmpId;
                    string sEmpType = GetTag(cmbTermType);
                    string sEmpDate = dpTermDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                    var origEmp = new { emp_code = sEmpCode, emp_status = sEmpType, termination_date = sEmpDate, termination_reason = txtReason.Text, is_active = false };
                    _syncService.TrackUpdate("employees", 0, origEmp, origEmp);
                }

                // إنهاء ما حان موعده فوراً بدل انتظار الدورة اليومية.
                try { Services.ManpowerLeavers.EndDue(_syncService); } catch { }

                // When the employee stays active, the message adds the date on which the status
                // will change.
                string baseMsg = _language == 0 ? "تم الحفظ بنجاح ✓" : "Saved ✓";
                UpdateStatus(
                    stillActive
                        ? (_language == 0
                            ? $"{baseMsg} — يبقى الموظف نشطاً حتى آخر يوم عمل ({termDate:yyyy-MM-dd})"
                            : $"Saved ✓ — the employee stays active until the last working day ({termDate:yyyy-MM-dd})")
                        : baseMsg,
                    true);

                // إبلاغ المشتركين بكود الإنهاء المحفوظ.
                try { if (termCode.Length > 0) Saved?.Invoke(termCode); } catch { }
                
                if (closeAfterSave) ClosePage();
                else
                {
                    // Switches to add mode, so the next save inserts instead of updating the same
                    // record.
                    _isEditMode = false;
                    _editId = null;
                    txtPageTitle.Text = _language == 0 ? "إنهاء خدمة" : "Termination";
                    txtPageSubtitle.Text = _language == 0 ? "أدخل بيانات إنهاء الخدمة" : "Enter termination details";
                    // ClearForm now proposes a fresh code, because edit mode is off.
                    ClearForm();
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private string BuildInsertSql()
        {
            // Dates go through DateSql (NULL when empty), numbers through ToInt and ToDec, and
            // flags become 1 or 0. approved_by, created_by and Iding all take App.UserCode,
            // created_date is set by GETDATE and pc_nm by the machine name.
            return $@"INSERT INTO terminations (term_code,emp_id,termination_date,last_working_day,termination_type,reason,notice_given,notice_date,notice_period_days,eos_amount,leave_balance_days,leave_encashment,total_settlement,clearance_completed,approved_by,approval_date,document_path,notes,company_id,created_by,created_date,Iding,pc_nm)
            VALUES(@code,'{Safe(_selectedEmpId)}',{DateSql(dpTermDate.SelectedDate)},{DateSql(dpLastDay.SelectedDate)},N'{GetTag(cmbTermType)}',N'{Safe(txtReason.Text)}',{(chkNotice.IsChecked == true ? 1 : 0)},{DateSql(dpNoticeDate.SelectedDate)},{ToInt(txtNoticeDays.Text)},{ToDec(txtEOS.Text)},{ToDec(txtLeaveDays.Text)},{ToDec(txtLeaveEnc.Text)},{ToDec(txtTotalSettle.Text)},{(chkClearance.IsChecked == true ? 1 : 0)},{App.UserCode},{DateSql(dpApprovalDate.SelectedDate)},N'{Safe(_documentPath ?? "")}',N'{Safe(txtNotes.Text)}',{App.CompanyId},{App.UserCode},GETDATE(),{App.UserCode},N'{Environment.MachineName}')";
        }

        private string BuildUpdateSql()
        {
            // document_path is always written, so a removed attachment is cleared on update as an
            // empty string.
            string attachSql = ",document_path=N'" + Safe(_documentPath ?? "") + "'";
            // Leaves term_code and the creation columns untouched and targets the row by the edit
            // code.
            return $@"UPDATE terminations SET emp_id='{Safe(_selectedEmpId)}',termination_date={DateSql(dpTermDate.SelectedDate)},last_working_day={DateSql(dpLastDay.SelectedDate)},termination_type=N'{GetTag(cmbTermType)}',reason=N'{Safe(txtReason.Text)}',notice_given={(chkNotice.IsChecked == true ? 1 : 0)},notice_date={DateSql(dpNoticeDate.SelectedDate)},notice_period_days={ToInt(txtNoticeDays.Text)},eos_amount={ToDec(txtEOS.Text)},leave_balance_days={ToDec(txtLeaveDays.Text)},leave_encashment={ToDec(txtLeaveEnc.Text)},total_settlement={ToDec(txtTotalSettle.Text)},clearance_completed={(chkClearance.IsChecked == true ? 1 : 0)},approval_date={DateSql(dpApprovalDate.SelectedDate)},notes=N'{Safe(txtNotes.Text)}'{attachSql} WHERE term_code=N'{Safe(_editId ?? "")}'";
        }

        private void ClearForm()
        {
            // Clearing the employee also refreshes the summary, whose remaining fields are reset
            // below.
            SetEmployee("");
            cmbTermType.SelectedIndex = 0;
            dpTermDate.SelectedDate = DateTime.Today;
            dpLastDay.SelectedDate = null;
            dpApprovalDate.SelectedDate = null;
            chkNotice.IsChecked = false;
            dpNoticeDate.SelectedDate = null; txtNoticeDays.Text = "";
            dpNoticeDate.IsEnabled = false; txtNoticeDays.IsEnabled = false;
            txtEOS.Text = ""; txtLeaveDays.Text = ""; txtLeaveEnc.Text = ""; txtTotalSettle.Text = "";
            chkClearance.IsChecked = false;
            txtReason.Text = ""; txtNotes.Text = "";
            _documentPath = null; txtAttachName.Text = ""; btnRemoveAttach.Visibility = Visibility.Collapsed;
            txtSumEmpName.Text = "—"; txtSumType.Text = "—"; txtSumDate.Text = "—"; txtSumTotal.Text = "—"; txtSumClear.Text = "—";
            // Proposes a new code, which only happens in add mode.
            GenerateCode();
            // A preselected employee is put back, so Save & New keeps the same employee.
            if (!string.IsNullOrEmpty(_preselectedEmpId))
                SetEmployee(_preselectedEmpId);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Null becomes empty before DatabaseHelper.SafeString.
        /// </summary>
        private string Safe(string t) => DatabaseHelper.SafeString(t ?? "");
        /// <summary>
        /// Quoted invariant yyyy-MM-dd date, or the bare word NULL when there is no date.
        /// </summary>
        private string DateSql(DateTime? d) => d.HasValue ? "'" + d.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "'" : "NULL";
        /// <summary>
        /// Parses in the current culture and writes with the invariant culture, so the SQL always
        /// has a "." decimal point; unparseable text becomes "0".
        /// </summary>
        private string ToDec(string t) => decimal.TryParse(t, out var n) ? n.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
        private string ToInt(string t) => int.TryParse(t, out var n) ? n.ToString() : "0";
        /// <summary>
        /// Empty when nothing is selected.
        /// </summary>
        private string GetTag(ComboBox c) => (c.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

        private void CalcSettlement()
        {
            // Total is end-of-service plus leave encashment, with unparseable text counted as 0;
            // leave days are not part of it. E.g. 12000 and 3500.5 give 15500.50, shown in N2
            // format.
            decimal eos = decimal.TryParse(txtEOS.Text, out var e) ? e : 0;
            decimal leave = decimal.TryParse(txtLeaveEnc.Text, out var l) ? l : 0;
            decimal total = eos + leave;
            // A total of zero or less empties the box instead of showing 0.
            txtTotalSettle.Text = total > 0 ? total.ToString("N2") : "";
        }

        private void UpdateSummary()
        {
            txtSumEmpName.Text = !string.IsNullOrEmpty(_selectedEmpId) ? txtEmployee.Text : "—";
            // Shows the item's Content, which is the localised label, not the tag.
            txtSumType.Text = ((cmbTermType.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "—");
            txtSumDate.Text = dpTermDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "—";
            // N0 rounds to whole units, e.g. 15500.25 shows as 15,500. Zero or unparseable shows a
            // dash.
            txtSumTotal.Text = (decimal.TryParse(txtTotalSettle.Text, out var t) && t > 0) ? t.ToString("N0") : "—";
            // Text and colours switch between done and pending.
            if (chkClearance.IsChecked == true)
            {
                txtSumClear.Text = _language == 0 ? "✅ تم" : "✅ Done";
                borderSumClear.Background = TB("#DCFCE7"); txtSumClear.Foreground = TB("#166534");
            }
            else
            {
                txtSumClear.Text = _language == 0 ? "❌ لم يتم" : "❌ Pending";
                borderSumClear.Background = TB("#FEE2E2"); txtSumClear.Foreground = TB("#991B1B");
            }
        }

        #endregion

        #region Events

        private void Settlement_Changed(object s, TextChangedEventArgs e)
        {
            // The total is recalculated first so the summary reads the new value.
            CalcSettlement(); UpdateSummary();
        }

        private void ChkNotice_Changed(object s, RoutedEventArgs e)
        {
            // Unticking only disables the inputs; their values stay and are still written on save.
            dpNoticeDate.IsEnabled = chkNotice.IsChecked == true;
            txtNoticeDays.IsEnabled = chkNotice.IsChecked == true;
            // Ticking with no notice date fills in today.
            if (chkNotice.IsChecked == true && !dpNoticeDate.SelectedDate.HasValue)
                dpNoticeDate.SelectedDate = DateTime.Today;
        }

        private async void BtnAttach_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Uploads under the "termination" category, keyed by the current code text; in add
                // mode that is the proposed code.
                var result = await Services.FileUploadHelper.PickAndUploadAsync(
                    Services.FileUploadHelper.DocumentsFilter(),
                    Services.FileUploadHelper.PickerTitle("اختر مرفق إنهاء الخدمة", "Select Termination Attachment"),
                    "termination", txtTermCode.Text?.Trim() ?? "");
                // Cancellation or failure keeps any previous attachment.
                if (result.Cancelled || !result.Success) return;
                _documentPath = result.ServerPath;
                txtAttachName.Text = "✅ " + result.OriginalFileName;
                btnRemoveAttach.Visibility = Visibility.Visible;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRemoveAttach_Click(object s, RoutedEventArgs e)
        {
            // Only clears the local path; the stored value changes on the next save.
            _documentPath = null; txtAttachName.Text = ""; btnRemoveAttach.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Save closes the page, while Save &amp; New resets the form for another entry.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e) => SaveTermination(true);
        private void BtnSaveNew_Click(object s, RoutedEventArgs e) => SaveTermination(false);
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        private void BtnCancel_Click(object s, RoutedEventArgs e) => ClosePage();
        private void BtnClose_Click(object s, RoutedEventArgs e) => ClosePage();
        /// <summary>
        /// Minimize only collapses the control; no data is touched.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // Opened modally with the owning window as owner, in the current language and mode.
            var win = new Work_Hub.Windows.TerminationHelpWindow(_language, _isEditMode);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        private void ClosePage()
        {
            var w = Window.GetWindow(this);
            // A desktop host closes its current page, any other window is closed, and with no
            // window the parent's content is cleared.
            if (w is desktop d) d.CloseCurrentPage();
            else if (w != null) w.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored; the status bar below is always updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        #endregion

        #region Theme & Language

        /// <summary>
        /// Parses a hex colour string into a new brush each call; an invalid string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Replaces the page's brush resources under fixed keys and the grid background, then
        /// themes the picker.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
            // Null-conditional because ApplyTheme is public through IThemeable and may be called
            // on its own.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        private void ApplyLanguage()
        {
            // Language 0 gives Arabic text with right-to-left flow; any other value gives English
            // with left-to-right flow.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = _isEditMode ? "تعديل إنهاء الخدمة" : "إنهاء خدمة";
                txtPageSubtitle.Text = "أدخل بيانات إنهاء الخدمة";
                lblS1.Text = "بيانات إنهاء الخدمة"; lblS2.Text = "فترة الإشعار"; lblS3.Text = "التسوية المالية"; lblS4.Text = "السبب والملاحظات";
                // The placeholder is set only when no employee is chosen, so a chosen name is not
                // overwritten.
                lblEmployee.Text = "الموظف"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblTermCode.Text = "الكود"; lblTermType.Text = "نوع الإنهاء"; lblTermDate.Text = "تاريخ الإنهاء";
                lblLastDay.Text = "آخر يوم عمل"; lblApprovalDate.Text = "تاريخ الاعتماد";
                lblNoticeGiven.Text = "تم الإشعار"; lblNoticeText.Text = "نعم"; lblNoticeDate.Text = "تاريخ الإشعار"; lblNoticeDays.Text = "مدة الإشعار (يوم)";
                lblEOS.Text = "مكافأة نهاية الخدمة"; lblLeaveDays.Text = "رصيد الإجازات (يوم)"; lblLeaveEnc.Text = "بدل الإجازات"; lblTotalSettle.Text = "إجمالي التسوية";
                lblReason.Text = "السبب"; lblNotes.Text = "ملاحظات"; lblClearanceText.Text = "تم إخلاء الطرف";
                txtAttachBtn.Text = "إرفاق";
                // Only item Content is translated; tags stay fixed, so the saved type does not
                // depend on language.
                itemResignation.Content = "استقالة"; itemTerminated.Content = "منتهي الخدمة"; itemDismissal.Content = "فصل"; itemEndContract.Content = "انتهاء عقد"; itemRetirement.Content = "تقاعد"; itemMutual.Content = "اتفاق متبادل"; itemDeath.Content = "وفاة";
                lblSumTitle.Text = "ملخص الإنهاء"; lblSumEmp.Text = "الموظف"; lblSumType.Text = "النوع"; lblSumDate.Text = "التاريخ"; lblSumTotal.Text = "إجمالي التسوية"; lblSumClearance.Text = "إخلاء الطرف";
                txtSaveBtn.Text = "حفظ"; txtSaveNewBtn.Text = "حفظ وجديد"; txtClearBtn.Text = "مسح"; txtCancelBtn.Text = "إلغاء"; txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = _isEditMode ? "Edit Termination" : "Termination";
                txtPageSubtitle.Text = "Enter termination details";
                lblS1.Text = "Termination Info"; lblS2.Text = "Notice Period"; lblS3.Text = "Financial Settlement"; lblS4.Text = "Reason & Notes";
                lblEmployee.Text = "Employee"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblTermCode.Text = "Code"; lblTermType.Text = "Type"; lblTermDate.Text = "Termination Date";
                lblLastDay.Text = "Last Working Day"; lblApprovalDate.Text = "Approval Date";
                lblNoticeGiven.Text = "Notice Given"; lblNoticeText.Text = "Yes"; lblNoticeDate.Text = "Notice Date"; lblNoticeDays.Text = "Notice Period (days)";
                lblEOS.Text = "End of Service"; lblLeaveDays.Text = "Leave Balance (days)"; lblLeaveEnc.Text = "Leave Encashment"; lblTotalSettle.Text = "Total Settlement";
                lblReason.Text = "Reason"; lblNotes.Text = "Notes"; lblClearanceText.Text = "Clearance Completed";
                txtAttachBtn.Text = "Attach";
                itemResignation.Content = "Resignation"; itemTerminated.Content = "Terminated"; itemDismissal.Content = "Dismissal"; itemEndContract.Content = "End of Contract"; itemRetirement.Content = "Retirement"; itemMutual.Content = "Mutual Agreement"; itemDeath.Content = "Death";
                lblSumTitle.Text = "Summary"; lblSumEmp.Text = "Employee"; lblSumType.Text = "Type"; lblSumDate.Text = "Date"; lblSumTotal.Text = "Total Settlement"; lblSumClearance.Text = "Clearance";
                txtSaveBtn.Text = "Save"; txtSaveNewBtn.Text = "Save & New"; txtClearBtn.Text = "Clear"; txtCancelBtn.Text = "Cancel"; txtStatus.Text = "Ready";
            }
        }

        #endregion
    }
}
