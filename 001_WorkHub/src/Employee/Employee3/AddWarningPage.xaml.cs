/*
 * Provides the form that adds or edits an employee warning and turns its optional suspension and
 * deduction into a linked row in the penalties table. The constructor checks permissions, fills
 * the employee list and the proposed code, then loads an existing warning in edit mode. On save,
 * SaveWarning validates, writes the warnings row, queues a sync record when a SyncService exists,
 * and calls SavePayrollEffect to insert, update or delete the matching penalty. It then recomputes
 * the status of every employee affected by a suspension. The computed properties read the
 * suspension dates, days and amount from the controls each time they are used, so validation, SQL,
 * sync data and the summary panel all see the same values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Helpers;
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee3
{
    public partial class AddWarningPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects the Arabic texts and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private bool _isEditMode;
        /// <summary>
        /// Warning code of the record being edited; it is used as the WHERE key, so the stored code
        /// itself is never changed by an update.
        /// </summary>
        private string? _editId;
        /// <summary>
        /// Employee code passed in by the caller; it is applied on a new form and applied again
        /// after every ClearForm.
        /// </summary>
        private string? _preselectedEmpId;
        /// <summary>
        /// Stays null when App.dbConns is empty or SyncService construction throws, and every sync
        /// step below is then skipped.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Server path returned by the upload helper; it reaches the database only when the warning
        /// is saved.
        /// </summary>
        private string? _documentPath;

        /// <summary>
        /// كود الجزاء الآلي المرتبط بإنذار معين، يُشتق من كود الإنذار بإبدال البادئة WRN- بـ PEN-W.
        /// </summary>
        public static string PenaltyCodeFor(string warningCode)
            => "PEN-W" + (warningCode.Length > 4 ? warningCode.Substring(4) : warningCode);

        /// <summary>
        /// GetTag falls back to "1" when nothing is selected, so an empty type selection counts as
        /// not a suspension.
        /// </summary>
        private bool IsSuspension => GetTag(cmbWarningType) == "Suspended";
        /// <summary>
        /// For any other type these return null even if the date pickers still hold dates, so dates
        /// left hidden in the collapsed suspension grid are never saved.
        /// </summary>
        private DateTime? SuspFrom => IsSuspension ? dpSuspFrom.SelectedDate?.Date : null;
        private DateTime? SuspTo => IsSuspension ? dpSuspTo.SelectedDate?.Date : null;

        /// <summary>
        /// عدد أيام الإيقاف شاملًا يومي البداية والنهاية، وصفر إن لم يكتمل النطاق أو كانت النهاية قبل البداية.
        /// </summary>
        private int SuspDays
        {
            // Example: from the 1st to the 3rd gives a difference of 2 days, plus 1 for the
            // inclusive range, so 3.
            get
            {
                if (SuspFrom == null || SuspTo == null) return 0;
                if (SuspTo.Value < SuspFrom.Value) return 0;
                return (SuspTo.Value - SuspFrom.Value).Days + 1;
            }
        }

        /// <summary>الأيام المخصومة هي أيام الإيقاف إذا فُعّل خصمها، غير ذلك لا خصم</summary>
        private int DeductDays => chkDeductDays.IsChecked == true ? SuspDays : 0;

        /// <summary>
        /// An invalid or negative entry yields 0 here rather than an error; ValidateData is what
        /// rejects such input before saving.
        /// </summary>
        private decimal DeductAmount
            => TryGetAmount(out var a) ? a : 0m;

        /// <summary>
        /// قراءة مبلغ الخصم: الحقل الفارغ يعني لا خصم، والمبلغ غير الرقمي أو السالب مرفوض.
        /// </summary>
        private bool TryGetAmount(out decimal amount)
        {
            // Starts at zero so that an empty field reports success with an amount of zero.
            amount = 0m;
            string raw = (txtDeductionAmount.Text ?? "").Trim();
            if (raw.Length == 0) return true;                       // الخصم اختياري
            // InvariantCulture makes "." the decimal mark and "," the group separator on every
            // machine, so "1,500.50" reads as 1500.50.
            return decimal.TryParse(raw, System.Globalization.NumberStyles.Number,
                       System.Globalization.CultureInfo.InvariantCulture, out amount)
                   && amount >= 0;
        }

        /// <summary>
        /// True when the linked penalty is already in a payroll run; ValidateData then skips the
        /// suspension checks because those fields cannot be edited.
        /// </summary>
        private bool _penaltyApplied;

        /// <summary>
        /// بعد دخول خصم الإنذار مسير رواتب تُقفل حقول الموظف والنوع وبيانات الخصم.
        /// </summary>
        private void SetPayrollLocked(bool locked)
        {
            // The subject, date, description and notes stay editable, but SavePayrollEffect
            // returns early for a locked penalty, so changes to the subject do not reach the
            // penalty's reason.
            _penaltyApplied = locked;
            cmbWarningType.IsEnabled = brdEmployee.IsEnabled = txtDeductionAmount.IsEnabled =
                chkDeductDays.IsEnabled = dpSuspTo.IsEnabled = dpSuspFrom.IsEnabled = !locked;
            txtPayrollLocked.Visibility = locked ? Visibility.Visible : Visibility.Collapsed;
            if (locked)
                txtPayrollLocked.Text = _language == 0
                    ? "🔒 دخل خصم هذا الإنذار مسير الرواتب، فلا يمكن تعديل الموظف أو النوع أو بيانات الخصم. لتعديلها اعكس معالجة المسير أولًا."
                    : "🔒 This warning's deduction is already in a payroll run, so the employee, type and deduction cannot be changed. Reverse the payroll processing first.";
        }

        /// <summary>
        /// Keeps one penalty row per warning, keyed by PenaltyCodeFor; for example WRN-00012 maps
        /// to PEN-W00012. It must run after the warning row is written, because it looks up that
        /// row's Id for related_warning_id.
        /// </summary>
        private void SavePayrollEffect(string warningCode)
        {
            string code = PenaltyCodeFor(warningCode);
            string safeCode = Safe(code);

            // جزاء دخل مسير رواتب لا يُمس
            var exist = DatabaseHelper.ExecuteQuery(
                $"SELECT applied_to_payroll FROM penalties WHERE penalty_code=N'{safeCode}'");
            // Records whether a penalty row already exists; this decides below between delete,
            // update and insert, and between the update and insert sync calls.
            bool exists = exist.Rows.Count > 0;
            // A penalty whose applied_to_payroll is true is left exactly as it is, including its
            // amount, days and dates.
            if (exists && exist.Rows[0][0] != DBNull.Value && Convert.ToBoolean(exist.Rows[0][0]))
                return;

            // Outside a suspension SuspFrom is null, so days is 0 and only a fixed amount can
            // produce a penalty.
            int days = DeductDays;
            decimal amount = DeductAmount;

            // لا خصم أصلًا: إن كان هناك سجل تلقائي قديم (أُزيل الخصم) فاحذفه وإلا ظل الخصم مطبَّقًا
            if (days <= 0 && amount <= 0m)
            {
                // Deletes an existing penalty when the deduction has been removed; otherwise there
                // is nothing to create, and the method returns without touching the table.
                if (exists)
                {
                    // The delete is queued for sync before the row is removed, keyed by penalty
                    // code because no Id is passed.
                    _syncService?.TrackDelete("penalties", 0, new { penaltyCode = code });
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM penalties WHERE penalty_code=N'{safeCode}'");
                }
                return;
            }

            // تاريخ الجزاء هو أول يوم إيقاف، وإلا تاريخ الإنذار
            DateTime? penaltyDate = SuspFrom ?? dpWarningDate.SelectedDate;
            string penaltyType = IsSuspension ? "Suspension" : "Deduction";
            // ValidateData forbids ticking days together with a non-zero amount, so each penalty
            // normally uses one method; Days takes precedence if both are present.
            string dedType = days > 0 ? "Days" : "Fixed";
            // Written with InvariantCulture so that the number in the SQL text always uses "." as
            // its decimal mark.
            string dedAmt = amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            string notes = _language == 0
                ? "مُنشأ تلقائيًا من الإنذار " + warningCode
                : "Created automatically from warning " + warningCode;
            // Looks up the numeric Id of the warning that SaveWarning has just inserted or
            // updated.
            int warningId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM warnings WHERE warning_code=N'{Safe(warningCode)}'");

            if (exists)
            {
                // Rewrites every field of the existing penalty, so a change of employee, dates or
                // amounts on the warning moves the penalty with it.
                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE penalties SET emp_id='{Safe(_selectedEmpId)}', penalty_date={DateSql(penaltyDate)}, penalty_type=N'{penaltyType}', " +
                    $"deduction_type=N'{dedType}', deduction_amount={dedAmt}, deduction_days={days}, " +
                    $"reason=N'{Safe(txtSubject.Text)}', related_warning_id={warningId}, " +
                    $"notes=N'{Safe(notes)}' WHERE penalty_code=N'{safeCode}'");
            }
            else
            {
                // New penalties start with applied_to_payroll 0 and no payroll month, which leaves
                // them open to later edits from this form.
                DatabaseHelper.ExecuteNonQuery(
                    $@"INSERT INTO penalties (penalty_code, emp_id, penalty_date, penalty_type, deduction_type, deduction_amount, deduction_days,
                                              reason, related_warning_id, approved_by, applied_to_payroll, payroll_month, notes,
                                              company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{safeCode}', '{Safe(_selectedEmpId)}', {DateSql(penaltyDate)}, N'{penaltyType}', N'{dedType}', {dedAmt}, {days},
                            N'{Safe(txtSubject.Text)}', {warningId}, {App.UserCode}, 0, NULL, N'{Safe(notes)}', {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
            }

            // مزامنة الجزاء مع النسخ الأخرى
            if (_syncService != null)
            {
                // Sync data for the penalty; applied and payrollMonth repeat the unapplied state
                // written to the database.
                var payroll = new
                {
                    penaltyCode = code,
                    employeeCode = _selectedEmpId,
                    penaltyDate = penaltyDate?.ToString("yyyy-MM-dd") ?? "",
                    penaltyType, dedType, amount, days,
                    subject = txtSubject.Text, warningId,
                    applied = false, payrollMonth = (string?)null, notes
                };
                // The same object is passed as both arguments of TrackUpdate. For an insert the
                // highest Id in penalties is taken as the id of the new row.
                if (exists) _syncService.TrackUpdate("penalties", 0, payroll, payroll);
                else _syncService.TrackInsert("penalties",
                    DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM penalties"), payroll);
            }
        }



        /// <summary>
        /// emp_code of the chosen employee; an empty string means none is chosen, and ValidateData
        /// then stops the save.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps emp_code to the display name in the current language, so SetEmployee can show a
        /// name for a stored code.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new Dictionary<string, string>();

        /// <summary>
        /// Both parameters are optional: editId switches to edit mode and empId pre-selects an
        /// employee on a new form.
        /// </summary>
        public AddWarningPage(string? editId = null, string? empId = null)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editId = editId;
            _preselectedEmpId = empId;
            _isEditMode = !string.IsNullOrEmpty(_editId);

            // Editing requires edit permission on "employees" and adding requires add permission;
            // on denial the constructor returns before any data is loaded.
            if (!(_isEditMode ? Work_Hub.Services.PermissionGate.CanEdit("employees") : Work_Hub.Services.PermissionGate.CanAdd("employees")))
            { Work_Hub.Services.PermissionGate.DenyAndClose(this, null); return; }
            // Any failure while creating the sync service is ignored, and the form then works
            // without sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // ApplyLanguage runs after _isEditMode is set, so the page title already matches the
            // mode.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadComboBoxes();
            GenerateCode();

            // Defaults are set before LoadWarning, so stored values overwrite them in edit mode
            // and they remain for a new warning.
            cmbWarningType.SelectedIndex = 0;
            cmbWarningLevel.SelectedIndex = 0;
            dpWarningDate.SelectedDate = DateTime.Today;

            // The pre-selected employee is used only on a new form; in edit mode the stored
            // employee is shown instead.
            if (_isEditMode) LoadWarning();
            else if (!string.IsNullOrEmpty(_preselectedEmpId)) SetEmployee(_preselectedEmpId);

            // Button permissions are applied on Loaded, after the visual tree exists.
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        #region Setup

        /// <summary>
        /// Shows a proposed next code for new warnings only. On insert, the stored code comes from
        /// DatabaseHelper.GenerateSequentialCode, and the box is replaced with the value it
        /// returns.
        /// </summary>
        private void GenerateCode()
        {
            if (!_isEditMode)
            {
                try
                {
                    // SUBSTRING starts at position 5 because SQL positions are 1-based and "WRN-"
                    // takes positions 1 to 4; TRY_CAST turns non-numeric suffixes into NULL, which
                    // MAX ignores. Example: highest WRN-00041 gives 42; an empty table gives
                    // ISNULL 0 + 1 = 1.
                    int nextNum = DatabaseHelper.ExecuteScalar<int>(@"
                        SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(warning_code, 5, 50) AS INT)), 0) + 1
                        FROM warnings
                        WHERE warning_code LIKE 'WRN-%'");
                    // D5 pads to five digits, for example 42 becomes WRN-00042; numbers above
                    // 99999 simply get more digits.
                    txtWarningCode.Text = $"WRN-{nextNum:D5}";
                }
                catch { txtWarningCode.Text = "WRN-00001"; }
            }
        }

        /// <summary>
        /// Only active employees are listed, sorted by the name in the current language; an
        /// exception leaves the list empty without any message.
        /// </summary>
        private void LoadComboBoxes()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                // Chooses the name column for the current language; the value is one of two fixed
                // strings, not user input.
                string nameField = _language == 0 ? "full_name_ar" : "full_name_en";
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameField} as Name FROM employees " +
                    $"WHERE is_active=1 ORDER BY {nameField}").Rows)
                {
                    string code = row[0]?.ToString() ?? "";
                    string name = row[1]?.ToString() ?? "";
                    // A repeated emp_code overwrites the earlier name in the dictionary, while the
                    // search control still receives both entries.
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code);
                }
            }
            catch { }
        }

        /// <summary>
        /// A null or empty code clears the selection and shows the placeholder; otherwise it shows
        /// the name from _empNames, or the bare code when the employee is not in the active list,
        /// for example an inactive employee on an old warning.
        /// </summary>
        private void SetEmployee(string code)
        {
            _selectedEmpId = code ?? "";
            if (string.IsNullOrEmpty(_selectedEmpId))
                txtEmployee.Text = _language == 0 ? "— اختر الموظف —" : "— Select employee —";
            else
                txtEmployee.Text = _empNames.TryGetValue(_selectedEmpId, out var nm) && !string.IsNullOrEmpty(nm)
                    ? nm : _selectedEmpId;
            // The summary panel is refreshed after every employee change.
            UpdateSummary();
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            // Opens the popup first and then the search inside it; the popup is closed again on
            // selection or when the search closes.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object? sender, EventArgs e) => popupEmployee.IsOpen = false;

        #endregion

        #region Load

        /// <summary>
        /// A missing warning code closes the page. Fields are filled from the row, the linked
        /// penalty decides whether the payroll fields are locked, and any exception is shown in the
        /// status bar.
        /// </summary>
        private void LoadWarning()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT * FROM warnings WHERE warning_code=N'{Safe(_editId ?? "")}'");
                // Nothing can be edited when the record does not exist, so the page closes instead
                // of showing an empty form in edit mode.
                if (dt.Rows.Count == 0) { ClosePage(); return; }
                var r = dt.Rows[0];

                txtWarningCode.Text = r["warning_code"]?.ToString();
                if (r["emp_id"] != DBNull.Value)
                    SetEmployee(r["emp_id"]?.ToString() ?? "");
                if (r["warning_date"] != DBNull.Value)
                    dpWarningDate.SelectedDate = Convert.ToDateTime(r["warning_date"]);
                // An unknown type tag leaves the default selection from the constructor in place.
                SetComboByTag(cmbWarningType, r["warning_type"]?.ToString() ?? "");
                // The stored level is converted through Int16 to text such as "2", so it matches
                // the item tags that SetComboByTag compares.
                if (r["warning_level"] != DBNull.Value)
                    SetComboByTag(cmbWarningLevel, Convert.ToInt16(r["warning_level"]).ToString());
                txtSubject.Text = r["subject"]?.ToString();
                txtDescription.Text = r["description"]?.ToString();
                txtNotes.Text = r["notes"]?.ToString();
                chkAcknowledged.IsChecked = r["acknowledged"] != DBNull.Value && Convert.ToBoolean(r["acknowledged"]);
                if (r["acknowledged_date"] != DBNull.Value)
                    dpAckDate.SelectedDate = Convert.ToDateTime(r["acknowledged_date"]);
                // The acknowledgement date can be edited only while the box is ticked, matching
                // the rule in ChkAck_Changed.
                dpAckDate.IsEnabled = chkAcknowledged.IsChecked == true;
                _documentPath = r["document_path"]?.ToString();
                if (!string.IsNullOrEmpty(_documentPath))
                {
                    // Only the file name is shown; the full server path is kept in _documentPath
                    // and written back on save.
                    txtAttachName.Text = "✅ " + System.IO.Path.GetFileName(_documentPath);
                    btnRemoveAttach.Visibility = Visibility.Visible;
                }

                // بيانات الإيقاف والخصم
                if (r["suspension_from"] != DBNull.Value) dpSuspFrom.SelectedDate = Convert.ToDateTime(r["suspension_from"]);
                // The dates are loaded whatever the type; SuspFrom and SuspTo ignore them unless
                // the type is Suspended.
                if (r["suspension_to"] != DBNull.Value) dpSuspTo.SelectedDate = Convert.ToDateTime(r["suspension_to"]);
                // The tick is restored from the stored day count, because the warning does not
                // store the checkbox itself.
                chkDeductDays.IsChecked = r["deduction_days"] != DBNull.Value && Convert.ToInt32(r["deduction_days"]) > 0;
                // A NULL amount counts as zero.
                decimal dAmt = r["deduction_amount"] != DBNull.Value ? Convert.ToDecimal(r["deduction_amount"]) : 0m;
                // Zero is shown as an empty field, which TryGetAmount reads as no deduction;
                // "0.##" drops trailing zeros, so 150.50 is shown as 150.5.
                txtDeductionAmount.Text = dAmt > 0m ? dAmt.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "";

                // قفل الحقول إن كان الجزاء المرتبط قد دخل مسير الرواتب
                var link = DatabaseHelper.ExecuteQuery(
                    "SELECT applied_to_payroll FROM penalties WHERE penalty_code=N'" + Safe(PenaltyCodeFor(_editId ?? "")) + "'");
                // Locks the fields only when the penalty row exists and its applied_to_payroll is
                // true.
                SetPayrollLocked(link.Rows.Count > 0 && link.Rows[0][0] != DBNull.Value && Convert.ToBoolean(link.Rows[0][0]));

                txtPageTitle.Text = _language == 0 ? "تعديل الإنذار" : "Edit Warning";
                UpdateSummary();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Save

        /// <summary>
        /// Selects the first item whose Tag text equals the given tag; with no match the selection
        /// is left unchanged.
        /// </summary>
        private void SetComboByTag(ComboBox c, string tag)
        {
            foreach (ComboBoxItem item in c.Items)
                if (item.Tag?.ToString() == tag) { c.SelectedItem = item; return; }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, showing one message in the
        /// current language and, where useful, focusing the field at fault.
        /// </summary>
        private bool ValidateData()
        {
            if (string.IsNullOrEmpty(_selectedEmpId))
            {
                Msg("الرجاء اختيار الموظف", "Please select employee");
                return false;
            }
            if (cmbWarningType.SelectedItem == null)
            {
                Msg("الرجاء اختيار نوع الإنذار", "Please select warning type");
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtSubject.Text))
            {
                Msg("الرجاء إدخال الموضوع", "Please enter subject");
                txtSubject.Focus();
                return false;
            }
            if (dpWarningDate.SelectedDate == null)
            {
                Msg("الرجاء تحديد التاريخ", "Please select date");
                return false;
            }
            // The amount is checked even on a locked record, so invalid text in the field blocks
            // the save.
            if (!TryGetAmount(out _))
            {
                Msg("مبلغ الخصم غير صحيح. أدخل رقمًا موجبًا، مثل 150.50",
                    "Invalid deduction amount. Enter a positive number, e.g. 150.50");
                txtDeductionAmount.Focus();
                return false;
            }

            // على سجل مرحَّل لا تُعدَّل بيانات الإيقاف، فلا داعي لفحصها
            if (IsSuspension && !_penaltyApplied)
            {
                if (SuspTo != null && SuspFrom == null)
                {
                    Msg("الرجاء تحديد تاريخ بداية الإيقاف", "Please select the suspension start date");
                    return false;
                }
                if (SuspFrom != null && SuspTo != null && SuspTo.Value < SuspFrom.Value)
                {
                    Msg("تاريخ نهاية الإيقاف يسبق تاريخ بدايته", "The suspension end date is before its start date");
                    return false;
                }
                // خصم أيام الإيقاف يحتاج نطاق تاريخ كاملًا
                if (chkDeductDays.IsChecked == true && SuspDays == 0)
                {
                    Msg("لخصم أيام الإيقاف حدّد تاريخ البداية والنهاية",
                        "To deduct the suspension days, select the start and end dates");
                    return false;
                }
                // طريقة خصم واحدة فقط: أيام الإيقاف أو مبلغ ثابت
                if (chkDeductDays.IsChecked == true && TryGetAmount(out var amt) && amt > 0)
                {
                    Msg("اختر طريقة خصم واحدة: أزل علامة «خصم أيام الإيقاف» أو امسح مبلغ الخصم",
                        "Choose one deduction method: untick \"Deduct suspension days\" or clear the deduction amount");
                    return false;
                }
            }
            return true;
        }

        private void Msg(string ar, string en)
            => msgs.Show(_language == 0 ? ar : en);

        /// <summary>
        /// The flag chooses between Save, which closes the page, and Save &amp; New, which clears
        /// the form for another warning.
        /// </summary>
        private void SaveWarning(bool closeAfterSave)
        {
            if (!ValidateData()) return;

            try
            {
                // The employee and type are read before the update so that an employee who loses a
                // suspension, through a change of employee or type, also has their status
                // recomputed below.
                var prevData = _isEditMode ? DatabaseHelper.ExecuteQuery(
                    "SELECT emp_id, warning_type FROM warnings WHERE warning_code=N'" + Safe(_editId ?? "") + "'") : null;
                if (_isEditMode)
                {
                    DatabaseHelper.ExecuteNonQuery(BuildUpdateSql());
                }
                else
                {
                    // The insert SQL contains an @code placeholder; GenerateSequentialCode
                    // receives the prefix, the five-digit width and that SQL, and the code it
                    // returns replaces the proposed one.
                    string code = DatabaseHelper.GenerateSequentialCode(
                        "warnings", "warning_code", "WRN-", 5, BuildInsertSql());
                    if (!string.IsNullOrEmpty(code)) txtWarningCode.Text = code;
                }

                // مزامنة الإنذار مع النسخ الأخرى
                if (_syncService != null)
                {
                    // In edit mode the key is the original code, which is also the code used by
                    // the WHERE clause of the update.
                    string key = _isEditMode ? _editId! : txtWarningCode.Text;
                    // Sync data for the warning, built from the same computed properties that the
                    // SQL uses; dates are written as yyyy-MM-dd, and missing ones as empty text or
                    // null.
                    var payroll = new
                    {
                        warningCode = key, empId = _selectedEmpId,
                        warningDate = dpWarningDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
                        type = GetTag(cmbWarningType), level = GetTag(cmbWarningLevel),
                        subject = txtSubject.Text, desc = txtDescription.Text,
                        acknowledged = chkAcknowledged.IsChecked == true,
                        ackDate = dpAckDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "",
                        documentPath = _documentPath ?? "", notes = txtNotes.Text,
                        suspFrom = SuspFrom?.ToString("yyyy-MM-dd"),
                        suspTo = SuspTo?.ToString("yyyy-MM-dd"),
                        deductDays = DeductDays, deductAmount = DeductAmount
                    };
                    // For an insert the highest Id in warnings is taken as the id of the new row.
                    if (_isEditMode) _syncService.TrackUpdate("warnings", 0, payroll, payroll);
                    else _syncService.TrackInsert("warnings",
                        DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM warnings"), payroll);
                }
                // Runs after the warning row is written, because SavePayrollEffect looks up that
                // row's Id.
                SavePayrollEffect(txtWarningCode.Text);

                // Update employee status if suspended
                var warningData = DatabaseHelper.ExecuteQuery(
                    "SELECT emp_id, warning_type FROM warnings WHERE warning_code='" + Safe(txtWarningCode.Text) + "'");
                string savedEmpId = warningData.Rows.Count > 0 ? (warningData.Rows[0]["emp_id"]?.ToString() ?? "") : "";
                string warningTypeToUpdate = warningData.Rows.Count > 0 ? (warningData.Rows[0]["warning_type"]?.ToString() ?? "") : "";
                var empsToRecompute = new List<string>();
                if (warningTypeToUpdate == "Suspended" && !string.IsNullOrEmpty(savedEmpId)) empsToRecompute.Add(savedEmpId);
                // Adds the previous employee only when the earlier version was a suspension, and
                // the check below keeps the list free of duplicates.
                string prevEmpId = prevData != null && prevData.Rows.Count > 0 && prevData.Rows[0]["warning_type"]?.ToString() == "Suspended"
                    ? (prevData.Rows[0]["emp_id"]?.ToString() ?? "") : "";
                if (!string.IsNullOrEmpty(prevEmpId) && !empsToRecompute.Contains(prevEmpId)) empsToRecompute.Add(prevEmpId);

                // حالة الموظف: نشط، أو موقوف إن وُجد له إنذار إيقاف، أو مُنهى الخدمة إن وُجد له إنهاء خدمة
                foreach (string empIdToUpdate in empsToRecompute)
                {
                    // Starts from Active and then raises the status, so the last matching rule
                    // wins. Example: with one suspension warning and no termination, the result is
                    // Suspended; any termination row gives Terminated with is_active 0.
                    DatabaseHelper.ExecuteNonQuery(
                        "UPDATE employees SET emp_status='Active' WHERE emp_code='" + Safe(empIdToUpdate) + "'");
                    int susCount = DatabaseHelper.ExecuteScalar<int>(
                        "SELECT COUNT(*) FROM warnings WHERE emp_id='" + Safe(empIdToUpdate) + "' AND warning_type='Suspended'");
                    if (susCount > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            "UPDATE employees SET emp_status='Suspended' WHERE emp_code='" + Safe(empIdToUpdate) + "'");
                    // إنهاء الخدمة يتقدم على الإيقاف
                    int termCount = DatabaseHelper.ExecuteScalar<int>(
                        "SELECT COUNT(*) FROM terminations WHERE emp_id='" + Safe(empIdToUpdate) + "'");
                    if (termCount > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            "UPDATE employees SET emp_status='Terminated', is_active=0 WHERE emp_code='" + Safe(empIdToUpdate) + "'");

                    // The sync record repeats the same precedence in memory: termination first,
                    // then suspension, otherwise Active.
                    if (_syncService != null)
                    {
                        string nextStatus = "Active";
                        bool isActive = true;
                        if (termCount > 0) { nextStatus = "Terminated"; isActive = false; }
                        else if (susCount > 0) nextStatus = "Suspended";
                        var roster = new { empCode = empIdToUpdate, empStatus = nextStatus, isActive };
                        _syncService.TrackUpdate("employees", 0, roster, roster);
                    }
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح ✓" : "Saved ✓", true);

                // Save & New switches to add mode and resets the titles before clearing, so
                // GenerateCode inside ClearForm proposes a new code.
                if (closeAfterSave) ClosePage();
                else { _isEditMode = false; _editId = null; txtPageTitle.Text = _language == 0 ? "إضافة إنذار / تحذير" : "Add Warning"; txtPageSubtitle.Text = _language == 0 ? "أدخل بيانات الإنذار" : "Enter warning details"; ClearForm(); }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Builds the insert text with every form value inline; the level is inserted unquoted, as
        /// a number, from its tag.
        /// </summary>
        private string BuildInsertSql()
        {
            return $@"INSERT INTO warnings (warning_code, emp_id, warning_date, warning_type, warning_level, subject, description,
                        issued_by, acknowledged, acknowledged_date, document_path, notes,
                        suspension_from, suspension_to, deduction_days, deduction_amount,
                        company_id, created_by, created_date, Iding, pc_nm)
            VALUES (@code, '{Safe(_selectedEmpId)}', {DateSql(dpWarningDate.SelectedDate)}, N'{GetTag(cmbWarningType)}', {GetTag(cmbWarningLevel)},
                    N'{Safe(txtSubject.Text)}', N'{Safe(txtDescription.Text)}', {App.UserCode},
                    {(chkAcknowledged.IsChecked == true ? 1 : 0)}, {DateSql(dpAckDate.SelectedDate)},
                    N'{Safe(_documentPath ?? "")}', N'{Safe(txtNotes.Text)}',
                    {DateSql(SuspFrom)}, {DateSql(SuspTo)}, {DeductDays}, {DeductAmount.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                    {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')";
        }

        /// <summary>
        /// document_path is always written, so removing the attachment stores an empty path. The
        /// WHERE clause uses the original code.
        /// </summary>
        private string BuildUpdateSql()
        {
            string docClause = ", document_path=N'" + Safe(_documentPath ?? "") + "'";
            return $@"UPDATE warnings SET emp_id='{Safe(_selectedEmpId)}',
            warning_date={DateSql(dpWarningDate.SelectedDate)}, warning_type=N'{GetTag(cmbWarningType)}',
            warning_level={GetTag(cmbWarningLevel)}, subject=N'{Safe(txtSubject.Text)}',
            description=N'{Safe(txtDescription.Text)}', acknowledged={(chkAcknowledged.IsChecked == true ? 1 : 0)},
            acknowledged_date={DateSql(dpAckDate.SelectedDate)}, notes=N'{Safe(txtNotes.Text)}',
            suspension_from={DateSql(SuspFrom)}, suspension_to={DateSql(SuspTo)},
            deduction_days={DeductDays}, deduction_amount={DeductAmount.ToString(System.Globalization.CultureInfo.InvariantCulture)}
            {docClause}
            WHERE warning_code=N'{Safe(_editId ?? "")}'";
        }

        #endregion

        #region Buttons

        /// <summary>
        /// Resets all inputs to the same defaults a new form starts with, including unlocking the
        /// payroll fields and proposing a new code, then re-applies any pre-selected employee.
        /// </summary>
        private void ClearForm()
        {
            SetEmployee(""); cmbWarningType.SelectedIndex = 0; cmbWarningLevel.SelectedIndex = 0;
            dpWarningDate.SelectedDate = DateTime.Today; txtSubject.Text = "";
            txtDescription.Text = ""; txtNotes.Text = "";
            chkAcknowledged.IsChecked = false; dpAckDate.SelectedDate = null; dpAckDate.IsEnabled = false;
            _documentPath = null; txtAttachName.Text = ""; btnRemoveAttach.Visibility = Visibility.Collapsed;
            dpSuspFrom.SelectedDate = null; dpSuspTo.SelectedDate = null;
            chkDeductDays.IsChecked = false; txtDeductionAmount.Text = "";
            // Unlocks the fields and sets _penaltyApplied to false, so the suspension checks in
            // ValidateData apply again.
            SetPayrollLocked(false);
            txtSummaryEmpName.Text = "—"; txtSummaryType.Text = "—";
            txtSummarySubject.Text = "—"; txtSummaryLevel.Text = "—"; txtSummaryAck.Text = "—";
            GenerateCode();
            if (!string.IsNullOrEmpty(_preselectedEmpId)) SetEmployee(_preselectedEmpId);
        }

        private string Safe(string t) => DatabaseHelper.SafeString(t ?? "");
        /// <summary>
        /// Produces a quoted yyyy-MM-dd literal or the SQL keyword NULL, so callers can embed the
        /// result directly in SQL text.
        /// </summary>
        private string DateSql(DateTime? d) => d == null ? "NULL" : $"'{d.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'";
        /// <summary>
        /// Returns "1" when nothing is selected or the item has no tag; for the level this means
        /// the lowest level.
        /// </summary>
        private string GetTag(ComboBox c) => (c.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "1";

        /// <summary>
        /// Rebuilds the summary panel from the current control values; the event handlers call it
        /// after each relevant change.
        /// </summary>
        private void UpdateSummary()
        {
            txtSummaryEmpName.Text = string.IsNullOrEmpty(_selectedEmpId) ? "—" : txtEmployee.Text;
            txtSummaryType.Text = (cmbWarningType.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "—";
            txtSummarySubject.Text = string.IsNullOrWhiteSpace(txtSubject.Text) ? "—" : txtSubject.Text;

            // Level
            string lvl = GetTag(cmbWarningLevel);
            // Each level from "1" to "4" gets its own background, text colour and label; any other
            // tag shows a dash on neutral colours.
            var (levelBg, levelFg, levelTxt) = lvl switch
            {
                "1" => ("#DCFCE7", "#166534", _language == 0 ? "1 — منخفض" : "1 — Low"),
                "2" => ("#FEF3C7", "#92400E", _language == 0 ? "2 — متوسط" : "2 — Medium"),
                "3" => ("#FFE4E6", "#9F1239", _language == 0 ? "3 — عالي" : "3 — High"),
                "4" => ("#FEE2E2", "#991B1B", _language == 0 ? "4 — حرج" : "4 — Critical"),
                _ => ("#F1F5F9", "#64748B", "—")
            };
            borderSummaryLevel.Background = TB(levelBg);
            txtSummaryLevel.Foreground = TB(levelFg);
            txtSummaryLevel.Text = levelTxt;

            // Days take precedence over the amount. The amount uses "#,0.##" with the current
            // culture, so 1500.5 shows as 1,500.5 under a culture that uses "," for groups.
            txtSummaryPayroll.Text = DeductDays > 0 ? $"{DeductDays} {(_language == 0 ? "يوم" : "days")}"
                : (DeductAmount > 0 ? DeductAmount.ToString("#,0.##") : "—");

            // Ack
            if (chkAcknowledged.IsChecked == true)
            { txtSummaryAck.Text = _language == 0 ? "✅ تم الاطلاع" : "✅ Acknowledged"; borderSummaryAck.Background = TB("#DCFCE7"); txtSummaryAck.Foreground = TB("#166534"); }
            else
            { txtSummaryAck.Text = _language == 0 ? "❌ لم يطلع" : "❌ Not Acknowledged"; borderSummaryAck.Background = TB("#FEE2E2"); txtSummaryAck.Foreground = TB("#991B1B"); }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Shows the suspension fields only for the Suspended type and refreshes the day count,
        /// which becomes empty as soon as the type is not a suspension.
        /// </summary>
        private void WarningType_Changed(object s, SelectionChangedEventArgs e)
        {
            gridSuspension.Visibility = IsSuspension ? Visibility.Visible : Visibility.Collapsed;
            // Example: from the 1st to the 3rd shows 3; an incomplete or reversed range shows an
            // empty box rather than 0.
            txtSuspDays.Text = SuspDays > 0 ? SuspDays.ToString() : "";
            UpdateSummary();
        }

        private void SuspDate_Changed(object s, SelectionChangedEventArgs e)
        {
            txtSuspDays.Text = SuspDays > 0 ? SuspDays.ToString() : "";
            UpdateSummary();
        }

        private void Payroll_Changed(object s, RoutedEventArgs e) => UpdateSummary();
        private void Amount_Changed(object s, TextChangedEventArgs e) => UpdateSummary();

        /// <summary>
        /// Ticking fills today's date when none is set; unticking clears the date, so an
        /// unacknowledged warning saves no acknowledgement date.
        /// </summary>
        private void ChkAck_Changed(object s, RoutedEventArgs e)
        {
            dpAckDate.IsEnabled = chkAcknowledged.IsChecked == true;
            if (chkAcknowledged.IsChecked == true && dpAckDate.SelectedDate == null)
                dpAckDate.SelectedDate = DateTime.Today;
            if (chkAcknowledged.IsChecked != true) dpAckDate.SelectedDate = null;
            UpdateSummary();
        }

        /// <summary>
        /// Uploads the file under the category "warning" and the current code; cancelling or
        /// failing keeps the previous attachment unchanged.
        /// </summary>
        private async void BtnAttach_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var res = await FileUploadHelper.PickAndUploadAsync(
                    FileUploadHelper.DocumentsFilter(),
                    FileUploadHelper.PickerTitle("اختر مرفق الإنذار", "Select Warning Attachment"),
                    "warning", txtWarningCode.Text?.Trim() ?? "");
                if (res.Cancelled) return;
                if (!res.Success) return;
                _documentPath = res.ServerPath;
                txtAttachName.Text = "✅ " + res.OriginalFileName;
                btnRemoveAttach.Visibility = Visibility.Visible;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Clears the attachment only in memory; the stored path is cleared on the next save.
        /// </summary>
        private void BtnRemoveAttach_Click(object s, RoutedEventArgs e)
        {
            _documentPath = null; txtAttachName.Text = ""; btnRemoveAttach.Visibility = Visibility.Collapsed;
        }

        private void BtnSave_Click(object s, RoutedEventArgs e) => SaveWarning(true);
        private void BtnSaveNew_Click(object s, RoutedEventArgs e) => SaveWarning(false);
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        private void BtnCancel_Click(object s, RoutedEventArgs e) => ClosePage();
        private void BtnClose_Click(object s, RoutedEventArgs e) => ClosePage();
        /// <summary>
        /// Only collapses this control; the host window stays open.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e)
            => new Work_Hub.Windows.WarningHelpWindow(_language, _isEditMode) { Owner = Window.GetWindow(this) }.ShowDialog();

        /// <summary>
        /// Closes through the desktop host when present, otherwise closes whatever window holds the
        /// control, and without a window detaches it from its parent ContentControl.
        /// </summary>
        private void ClosePage()
        {
            var window = Window.GetWindow(this);
            if (window is desktop dt) dt.CloseCurrentPage();
            else if (window is not null) window.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failure in the toast is ignored, so the status text and the coloured indicator are
        /// always updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }
        /// <summary>
        /// Builds a new brush from hex text on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        #endregion

        #region Theme

        /// <summary>
        /// Stores the two brush sets under the same resource keys in this control's resources, so
        /// switching themes replaces the values and not the keys; the search control is themed as
        /// well.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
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
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        #endregion

        #region Language

        /// <summary>
        /// Sets every label, the combo item texts and the flow direction for the current language.
        /// The employee placeholder is written only when no employee is chosen, so a shown name is
        /// not replaced.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = _isEditMode ? "تعديل الإنذار" : "إضافة إنذار / تحذير";
                txtPageSubtitle.Text = "أدخل بيانات الإنذار";
                lblSectionBasic.Text = "بيانات الإنذار"; lblSectionDesc.Text = "التفاصيل والملاحظات";
                lblEmployee.Text = "الموظف"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblWarningCode.Text = "كود الإنذار"; lblWarningType.Text = "نوع الإنذار"; lblWarningLevel.Text = "مستوى الخطورة";
                lblWarningDate.Text = "تاريخ الإنذار"; lblSubject.Text = "الموضوع";
                lblAcknowledged.Text = "تم الاطلاع"; lblAckText.Text = "نعم، اطلع عليه"; lblAckDate.Text = "تاريخ الاطلاع";
                lblDescription.Text = "وصف المخالفة"; lblNotes.Text = "ملاحظات"; txtAttachBtn.Text = "إرفاق مستند";
                lblSectionPayroll.Text = "الأثر على الراتب";
                lblSuspFrom.Text = "الإيقاف من"; lblSuspTo.Text = "الإيقاف إلى"; lblSuspDays.Text = "عدد الأيام";
                lblDeductDays.Text = "الراتب"; lblDeductDaysText.Text = "خصم أيام الإيقاف";
                lblDeductionAmount.Text = "مبلغ الخصم"; lblSummaryPayroll.Text = "خصم الراتب";
                txtPayrollHint.Text = "يُخصم المبلغ أو أيام الإيقاف في مسير الفترة التي يقع فيها تاريخ الإنذار أو أول يوم إيقاف، ويظهر الخصم في شاشة الجزاءات. إذا كان الموظف يُسجَّل غائبًا في أيام الإيقاف فلا تفعّل خصم الأيام حتى لا يُخصم مرتين.";
                itemVerbal.Content = "إنذار شفهي"; itemWritten.Content = "إنذار كتابي"; itemFinal.Content = "إنذار نهائي"; itemSuspension.Content = "إيقاف عن العمل";
                itemLevel1.Content = "1 — منخفض"; itemLevel2.Content = "2 — متوسط"; itemLevel3.Content = "3 — عالي"; itemLevel4.Content = "4 — حرج";
                lblSummaryTitle.Text = "ملخص الإنذار"; lblSummaryEmp.Text = "الموظف"; lblSummaryType.Text = "النوع";
                lblSummarySubject.Text = "الموضوع"; lblSummaryLevel.Text = "مستوى الخطورة"; lblSummaryAck.Text = "الاطلاع";
                txtSaveBtn.Text = "حفظ"; txtSaveNewBtn.Text = "حفظ وجديد"; txtClearBtn.Text = "مسح"; txtCancelBtn.Text = "إلغاء";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = _isEditMode ? "Edit Warning" : "Add Warning";
                txtPageSubtitle.Text = "Enter warning details";
                lblSectionBasic.Text = "Warning Info"; lblSectionDesc.Text = "Details & Notes";
                lblEmployee.Text = "Employee"; if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblWarningCode.Text = "Warning Code"; lblWarningType.Text = "Warning Type"; lblWarningLevel.Text = "Severity Level";
                lblWarningDate.Text = "Warning Date"; lblSubject.Text = "Subject";
                lblAcknowledged.Text = "Acknowledged"; lblAckText.Text = "Yes, acknowledged"; lblAckDate.Text = "Ack. Date";
                lblDescription.Text = "Violation Description"; lblNotes.Text = "Notes"; txtAttachBtn.Text = "Attach Document";
                lblSectionPayroll.Text = "Payroll Effect";
                lblSuspFrom.Text = "Suspended From"; lblSuspTo.Text = "Suspended To"; lblSuspDays.Text = "Days";
                lblDeductDays.Text = "Payroll"; lblDeductDaysText.Text = "Deduct suspension days";
                lblDeductionAmount.Text = "Deduction Amount"; lblSummaryPayroll.Text = "Payroll Ded.";
                txtPayrollHint.Text = "The amount or suspension days are deducted in the payroll of the period containing the warning date or the first suspension day, and appear in the Penalties screen. If the employee is recorded absent on suspension days, do not enable the days deduction, to avoid deducting twice.";
                itemVerbal.Content = "Verbal Warning"; itemWritten.Content = "Written Warning"; itemFinal.Content = "Final Warning"; itemSuspension.Content = "Suspension";
                itemLevel1.Content = "1 — Low"; itemLevel2.Content = "2 — Medium"; itemLevel3.Content = "3 — High"; itemLevel4.Content = "4 — Critical";
                lblSummaryTitle.Text = "Warning Summary"; lblSummaryEmp.Text = "Employee"; lblSummaryType.Text = "Type";
                lblSummarySubject.Text = "Subject"; lblSummaryLevel.Text = "Severity"; lblSummaryAck.Text = "Acknowledged";
                txtSaveBtn.Text = "Save"; txtSaveNewBtn.Text = "Save & New"; txtClearBtn.Text = "Clear"; txtCancelBtn.Text = "Cancel";
                txtStatus.Text = "Ready";
            }
        }

        #endregion
    }
}
