/*
 * Turns the employee form into SQL and keeps leave records in step with manual status changes.
 * BuildUpdateSql reads nearly every control into one UPDATE of the employees row, and the status
 * combo decides is_active and termination_date. AskManualReturnDate, HasOpenLeave,
 * CloseOpenLeavesOnManualReturn and CreateLeaveOnManualOnLeave each query approved leave_requests
 * rows that have started and have no actual_return_date. ClearForm resets the controls for a new
 * entry. The small helpers turn control values into SQL literals. _language picks the message
 * language, and _syncService, when set, is told about each leave row that is written.
 */
using System;
using System.Data;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Interfaces;

namespace Work_Hub.Employee.Employee2
{
    public partial class AddEmployeePage : UserControl, IThemeable

    {
        /// <summary>يبني SQL التحديث. إذا لم توجد صورة جديدة نترك photo_path كما هو.</summary>
        private string BuildUpdateSql(string? photoPath)
        {
            // With no new photo path, photoField stays empty, so the SET list never mentions
            // photo_path and the stored value is kept. Otherwise it adds ", photo_path = N'…'" as
            // the last assignment, just before WHERE.
            string photoField = string.IsNullOrEmpty(photoPath)
                ? string.Empty
                : $", photo_path = N'{S(photoPath)}'";

            // The status tag is read once and used for emp_status, is_active and termination_date,
            // so the three columns always agree.
            string status   = GetTag(cmbStatus);
            bool   inactive = IsInactiveStatus(status); // حالات الإنهاء تُصنَّف غير نشطة
            string isActive = inactive ? "0" : "1";
            // An inactive status keeps an existing termination_date through ISNULL and stamps
            // GETDATE() only when it is empty, so saving a terminated employee again does not move
            // the date. Any other status sets termination_date to NULL.
            string termDate = inactive ? ", termination_date = ISNULL(termination_date, GETDATE())" : ", termination_date = NULL";

            // Text values go into N'…' literals after S(); dates become quoted yyyy-MM-dd or NULL.
            // Blank EOS and leave-day boxes give NULL, while unparsable text gives 0 through
            // ToDecimal. A blank basic salary becomes 0, not NULL. The row is matched on emp_code
            // from txtEmpCode.
            return $@"UPDATE employees SET
                ee_no = N'{S(txtEeNo.Text)}',
                first_name_ar = N'{S(txtFirstNameAr.Text)}', second_name_ar = N'{S(txtSecondNameAr.Text)}',
                third_name_ar = N'{S(txtThirdNameAr.Text)}', last_name_ar = N'{S(txtLastNameAr.Text)}',
                first_name_en = N'{S(txtFirstNameEn.Text)}', second_name_en = N'{S(txtSecondNameEn.Text)}',
                third_name_en = N'{S(txtThirdNameEn.Text)}', last_name_en = N'{S(txtLastNameEn.Text)}',
                full_name_ar = N'{S(BuildFullNameAr())}', full_name_en = N'{S(BuildFullNameEn())}',
                gender = N'{GetTag(cmbGender)}', birth_date = {DateSql(dpBirthDate.SelectedDate)},
                nationality_id = {NullInt(cmbNationality.SelectedValue)}, marital_status_id = {NullInt(cmbMaritalStatus.SelectedValue)},
                blood_type_id = {NullInt(cmbBloodType.SelectedValue)}, religion = N'{GetTag(cmbReligion)}',
                national_id = N'{S(txtNationalId.Text)}', national_id_expiry = {DateSql(dpNationalIdExpiry.SelectedDate)},
                passport_no = N'{S(txtPassportNo.Text)}', passport_expiry = {DateSql(dpPassportExpiry.SelectedDate)},
                passport_issue_date = {DateSql(dpPassportIssueDate.SelectedDate)},
                visa_no = N'{S(txtVisaNo.Text)}',
                sponsor_id = {NullInt(cmbSponsor.SelectedValue)},
                eid_wps = N'{S(txtEidWps.Text)}',
                profession_qid = N'{S(txtProfessionQid.Text)}',
                labor_contract_type = N'{S((cmbLaborContractType.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "")}',
                exit_permit = N'{S(txtExitPermit.Text)}',
                requires_exit_permit = {(chkRequiresExitPermit.IsChecked == true ? 1 : 0)},
                health_card_no = N'{S(txtHealthCardNo.Text)}',
                health_card_expiry = {DateSql(dpHealthCardExpiry.SelectedDate)},
                insurance = N'{S(txtInsurance.Text)}',
                passport_received = {(chkPassportReceived.IsChecked == true ? 1 : 0)},
                is_stamp_holder = {(chkStampHolder.IsChecked == true ? 1 : 0)},
                is_receipt_book_holder = {(chkReceiptBook.IsChecked == true ? 1 : 0)},
                allow_any_site = {(chkAnySite.IsChecked == true ? 1 : 0)},
                passport_release_reason = N'{S(txtPassportReleaseReason.Text)}',
                passport_release_date = {DateSql(dpPassportReleaseDate.SelectedDate)},
                passport_action_remark = N'{S(txtPassportActionRemark.Text)}',
                prof_license_no = N'{S(txtProfLicenseNo.Text)}',
                prof_license_expiry = {DateSql(dpProfLicenseExpiry.SelectedDate)},
                visa_cancel_date = {DateSql(dpVisaCancelDate.SelectedDate)},
                employment_type = N'{S(GetTag(cmbEmploymentType))}',
                approval_route = N'{S(GetTag(cmbApprovalRoute))}',
                accommodation_type = N'{S(GetTag(cmbAccommodationType))}',
                accommodation_location = N'{S(EmployeeHousing.CleanLocation(cmbAccommodationLocation.Text))}',
                phone = N'{S(txtPhone.Text)}', mobile = N'{S(txtMobile.Text)}',
                email = N'{S(txtEmail.Text)}', personal_email = N'{S(txtPersonalEmail.Text)}',
                address = N'{S(txtAddress.Text)}', city = {NullInt(cmbCity.SelectedValue)}, country = {NullInt(cmbCountry.SelectedValue)},
                law_country = N'{S(GetTag(cmbLawCountry))}', worker_category = N'{S(GetTag(cmbWorkerCategory))}',
                eos_days_year = {(string.IsNullOrWhiteSpace(txtEosDaysYear.Text) ? "NULL" : ToDecimal(txtEosDaysYear.Text))}, leave_days_year = {(string.IsNullOrWhiteSpace(txtLeaveDaysYear.Text) ? "NULL" : ToDecimal(txtLeaveDaysYear.Text))},
                dept_id = {NullInt(cmbDepartment.SelectedValue)}, job_title_id = {NullInt(cmbJobTitle.SelectedValue)},
                job_grade_id = {NullInt(cmbJobGrade.SelectedValue)}, manager_id = {ManagerSql()},
                hire_date = {DateSql(dpHireDate.SelectedDate)}, probation_end_date = {DateSql(dpProbationEnd.SelectedDate)},
                contract_type = N'{GetTag(cmbContractType)}',
                contract_start = {DateSql(dpContractStart.SelectedDate)}, contract_end = {DateSql(dpContractEnd.SelectedDate)},
                qualification_id = {NullInt(cmbQualification.SelectedValue)},
                specialization = N'{S(txtSpecialization.Text)}', university = N'{S(txtUniversity.Text)}',
                basic_salary = {ToDecimal(txtBasicSalary.Text)}, currency_code = N'{GetCurrencyTag()}',
                payment_method = N'{GetPaymentTag()}',
                emp_bank_name = N'{S(cmbBankId.Text)}', transfer_bank_id = {NullInt(cmbTransferBank.SelectedValue)},
                bank_short_name = N'{S(txtBankShort.Text)}',
                bank_account_no = N'{S(txtBankAccount.Text)}', iban = N'{S(txtIBAN.Text)}',
                social_insurance_no = N'{S(txtSocialInsurance.Text)}',
                emp_status = N'{status}', is_active = {isActive}{termDate},
                notes = N'{S(txtNotes.Text)}',
                shift_id = {NullInt(cmbShift.SelectedValue)},
                subsidiary_id = {(cmbSubsidiary.SelectedValue != null ? "N'" + S(cmbSubsidiary.SelectedValue.ToString()!) + "'" : "NULL")},
                modified_by = {App.UserCode}, modified_date = GETDATE()
                {photoField}
                WHERE emp_code = '{S(txtEmpCode.Text)}'";
        }

        // حالات الإنهاء التي تُصنَّف غير نشطة (is_active=0)
        internal static bool IsInactiveStatus(string? s)
        {
            // Null becomes an empty string, and the value is trimmed and lower-cased before
            // matching. For example, " Retired " becomes "retired" and returns true, while
            // "OnLeave" or "" returns false.
            string t = (s ?? "").Trim().ToLowerInvariant();
            // Both spellings "canceled" and "cancelled" are listed, because matching is exact
            // after lower-casing.
            return t is "terminated" or "retirement" or "resigned" or "deceased"
                    or "canceled" or "resignation" or "endcontract" or "dismissal"
                    or "dismissed" or "cancelled" or "mutual" or "death" or "retired";
        }


        /// <summary>
        /// إذا كان للموظف إجازة مُعتمدة جارية (لم يُسجَّل رجوعه) يُطلب تسجيل تاريخ الرجوع.
        /// يُرجع false عند إلغاء المربع، وtrue في غير ذلك.
        /// </summary>
        private bool AskManualReturnDate(string empCode, out DateTime? returnDate)
        {
            // returnDate stays null on every path except a confirmed dialog, so callers can use
            // null to mean that no return was recorded.
            returnDate = null;
            DateTime fallbackStart;
            DateTime? approvedEnd = null;
            try
            {
                // The date is formatted with the invariant culture, so the string compared in SQL
                // is ISO yyyy-MM-dd whatever the user's locale.
                string today = DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // الإجازة المُعتمدة الجارية حالياً (لم تُسجَّل رجوع): أقدم تاريخ بداية = أين بدأت، وأبعد تاريخ نهاية إن وُجد
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT MIN(CAST(start_date AS DATE)) AS s, MAX(CAST(end_date AS DATE)) AS e
                    FROM leave_requests
                    WHERE emp_id = N'{S(empCode)}' AND status = 'Approved'
                      AND actual_return_date IS NULL AND CAST(start_date AS DATE) <= '{today}'");
                // An aggregate without GROUP BY always returns one row. A null MIN therefore means
                // no open approved leave, and the method returns true with no date, which is
                // treated as an ordinary change. Query failures also return true.
                if (dt.Rows.Count == 0 || dt.Rows[0]["s"] == DBNull.Value)
                    return true;          // ليس في إجازة مُعتمدة جارية → تغيير عادي
                // fallbackStart is the earliest start across all open leaves. approvedEnd is the
                // latest end_date and stays null when every open leave has no end date.
                fallbackStart = Convert.ToDateTime(dt.Rows[0]["s"]).Date;
                if (dt.Rows[0]["e"] != DBNull.Value)
                    approvedEnd = Convert.ToDateTime(dt.Rows[0]["e"]).Date;
            }
            catch { return true; }

            // الافتراضي: اليوم التالي لآخر يوم إجازة إن لم يتجاوز اليوم ولم يسبق بدايتها، وإلا اليوم
            DateTime defStart = (approvedEnd.HasValue && approvedEnd.Value.AddDays(1) <= DateTime.Today
                                 && approvedEnd.Value.AddDays(1) >= fallbackStart)
                ? approvedEnd.Value.AddDays(1) : DateTime.Today;

            // The dialog is given defStart, computed just above. It is the day after approvedEnd
            // when that day is not after today and not before fallbackStart; otherwise it is
            // today. Example: a leave ending on the 10th, with today the 15th, defaults to the
            // 11th. A leave ending today would give tomorrow, so the default falls back to today.
            var w = new Work_Hub.Windows.ManualReturnWindow(_language, empCode, BuildFullNameAr(),
                fallbackStart, approvedEnd, defStart)
            { Owner = Window.GetWindow(this) };
            // Cancelling returns false so the caller can abandon the status change. After OK, the
            // window's ReturnDate is passed through as given.
            if (w.ShowDialog() != true) return false;
            returnDate = w.ReturnDate;
            return true;
        }

        /// <summary>هل للموظف إجازة مُعتمدة جارية الآن (لم تُسجَّل رجوع)؟</summary>
        private bool HasOpenLeave(string empCode)
        {
            try
            {
                // Uses the same criteria as AskManualReturnDate but compares with the server date
                // (GETDATE) rather than the client's DateTime.Today. Any error counts as no open
                // leave.
                return DatabaseHelper.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM leave_requests WHERE emp_id = N'" + S(empCode) + "' AND status = 'Approved'\n                    AND actual_return_date IS NULL AND CAST(start_date AS DATE) <= CAST(GETDATE() AS DATE)") > 0;
            }
            catch { return false; }
        }

        /// <summary>يُغلق الإجازات المُعتمدة المفتوحة بتسجيل تاريخ الرجوع الفعلي عند الرجوع اليدوي.</summary>
        private void CloseOpenLeavesOnManualReturn(string empCode, DateTime returnDate)
        {
            try
            {
                // The same ISO string is used as the cutoff for which leaves to close and as the
                // value written to actual_return_date.
                string d = returnDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // Only leaves that started on or before the return date are closed. A leave
                // starting after it stays open.
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT Id, request_code FROM leave_requests
                    WHERE emp_id = N'{S(empCode)}' AND status = 'Approved'
                      AND actual_return_date IS NULL AND CAST(start_date AS DATE) <= '{d}'");
                foreach (DataRow row in dt.Rows)
                {
                    string code = row["request_code"]?.ToString() ?? "";
                    // Rows without a request_code are skipped because the UPDATE below is keyed on
                    // request_code, not Id.
                    if (string.IsNullOrEmpty(code)) continue;
                    DatabaseHelper.ExecuteNonQuery(
                        $@"UPDATE leave_requests SET actual_return_date='{d}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE request_code=N'{S(code)}'");
                    if (_syncService != null)
                    {
                        // A null Id is reported to sync as 0. The same anonymous object is passed
                        // as both the old and the new values.
                        int lidU = row["Id"] != DBNull.Value ? Convert.ToInt32(row["Id"]) : 0;
                        var oU = new { request_code = code, actual_return_date = d };
                        _syncService.TrackUpdate("leave_requests", lidU, oU, oU);
                    }
                }
            }
            catch { /* لا تعطّل الحفظ الأساسي */ }
        }

        /// <summary>عند التحقق من حالة "في إجازة": إن لم يكن للموظف إجازة جارية مُعتمدة يُفتح
        /// مربع تسجيل إجازة جديدة (معتمدة مباشرة). نفس آلية مربع الرجوع العكسي.</summary>
        private void CreateLeaveOnManualOnLeave(string empCode)
        {
            // The empty catch lets the caller's main save go on. Leaves already updated before a
            // failure remain closed.
            try
            {
                string today = DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // If any approved leave has started and is still open, the employee is already on
                // leave, so no dialog is shown and nothing is inserted.
                if (DatabaseHelper.ExecuteScalar<int>(
                    $@"SELECT COUNT(*) FROM leave_requests
                    WHERE emp_id = N'{S(empCode)}' AND status = 'Approved'
                      AND actual_return_date IS NULL AND CAST(start_date AS DATE) <= '{today}'") > 0)
                    return; // لديه بالفعل إجازة جارية تغطي هذا التاريخ → لا حاجة لفتح مربع

                var w = new Work_Hub.Windows.ManualLeaveWindow(_language, empCode, BuildFullNameAr())
                { Owner = Window.GetWindow(this) };
                if (w.ShowDialog() != true) return; // أُلغي → لا يسجّل

                // لا تسجّل إجازة جديدة إذا كان الموظف في رصيد إجازة مُعتمدة تغطي تاريخ إبتدائها
                string startIso = w.StartDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // A leave covers startIso when it started by then and its last day is not earlier.
                // The last day is the day before actual_return_date, else end_date, else
                // open-ended (9999-12-31). Example: a leave from the 1st to the 10th returned on
                // the 8th ends on the 7th, so a new leave starting on the 8th does not overlap.
                DataTable overlap = DatabaseHelper.ExecuteQuery(
                    $@"SELECT TOP 1 request_code FROM leave_requests
                    WHERE emp_id = N'{S(empCode)}' AND status = 'Approved' AND start_date IS NOT NULL
                      AND CAST(start_date AS DATE) <= '{startIso}'
                      AND ISNULL(DATEADD(DAY, -1, CAST(actual_return_date AS DATE)), ISNULL(CAST(end_date AS DATE), '9999-12-31')) >= '{startIso}'");
                if (overlap.Rows.Count > 0)
                {
                    string ovCode = overlap.Rows[0]["request_code"]?.ToString() ?? "";
                    string notice = _language == 0
                        ? "للموظف إجازة معتمدة تغطي هذا التاريخ (" + ovCode + ")، فلم تُسجَّل إجازة جديدة."
                        : "The employee already has an approved leave covering this date (" + ovCode + "), so no new leave was recorded.";
                    // Tells the user which existing request blocked the insert; nothing is
                    // written.
                    msgs.Show(notice);
                    return;
                }

                // Codes take the form "LR" + two-digit year + five-digit number. SUBSTRING from
                // position 5 skips "LRyy". Example: if LR2500042 is the highest, the next code is
                // LR2500043. On failure, next stays 1.
                string yr = DateTime.Now.ToString("yy");
                int next = 1;
                try
                {
                    var seq = DatabaseHelper.ExecuteScalar(
                        "SELECT ISNULL(MAX(CAST(SUBSTRING(request_code,5,10) AS INT)),0)+1\n                        FROM leave_requests WHERE request_code LIKE 'LR" + yr + "%'");
                    if (seq != null && seq != DBNull.Value) next = Convert.ToInt32(seq);
                }
                catch { }
                string code = $"LR{yr}{next:D5}";

                // Start and end are sent as ISO strings; a missing end date becomes an unquoted
                // NULL.
                string start = w.StartDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                string end   = w.EndDate.HasValue ? "'" + w.EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "'" : "NULL";
                // Days are counted inclusively: the 3rd to the 5th gives 3. With no end date,
                // total_days is 0.
                decimal days = w.EndDate.HasValue ? (decimal)((w.EndDate.Value.Date - w.StartDate.Date).TotalDays + 1) : 0;
                // A blank reason is replaced by a fixed message in the current UI language.
                string reason = string.IsNullOrWhiteSpace(w.Reason)
                    ? (_language == 0 ? "تغيير حالة الموظف يدوياً إلى في إجازة" : "Manual status change to On Leave")
                    : w.Reason;
                // The row is inserted already Approved, with the current user as approver, creator
                // and Iding, and the machine name as pc_nm.
                DatabaseHelper.ExecuteNonQuery(
                    $@"INSERT INTO leave_requests
                    (request_code, emp_id, leave_type_id, start_date, end_date, total_days,
                     status, reason, approved_by, approved_date,
                     company_id, created_by, created_date, Iding, pc_nm)
                    VALUES
                    (N'{S(code)}', N'{S(empCode)}', {w.LeaveTypeCode}, '{start}', {end}, {days.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                     N'Approved', N'{S(reason)}', {App.UserCode}, GETDATE(),
                     {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                if (_syncService != null)
                {
                    // The new Id is read back by request_code, because the INSERT does not return
                    // it.
                    int newLid = DatabaseHelper.ExecuteScalar<int>(
                        "SELECT TOP 1 Id FROM leave_requests WHERE request_code = N'" + S(code) + "'");
                    var newObj = new { request_code = code, emp_id = empCode, leave_type_id = w.LeaveTypeCode, start_date = start,
                                       end_date = (w.EndDate.HasValue ? w.EndDate.Value.ToString("yyyy-MM-dd") : (string?)null),
                                       total_days = days, status = "Approved", reason, approved_by = App.UserCode };
                    _syncService.TrackInsert("leave_requests", newLid, newObj);
                }
            }
            catch { /* لا تعطّل الحفظ الأساسي */ }
        }

        /// <summary>
        /// Puts the page back into new-entry state: most lookups become unselected (-1), and the
        /// tag-based combos and status go to their first item (0). Hire and contract start default
        /// to today, and _lastGradeSalary is reset to 0.
        /// </summary>
        private void ClearForm()
        {
            txtActivationCode.Text = "";
            txtActivationExpiry.Text = "";
            txtFirstNameAr.Text = ""; txtSecondNameAr.Text = ""; txtThirdNameAr.Text = ""; txtLastNameAr.Text = "";
            txtFirstNameEn.Text = ""; txtSecondNameEn.Text = ""; txtThirdNameEn.Text = ""; txtLastNameEn.Text = "";
            cmbGender.SelectedIndex = 0; dpBirthDate.SelectedDate = null;
            cmbMaritalStatus.SelectedIndex = -1; cmbNationality.SelectedIndex = -1;
            cmbBloodType.SelectedIndex = -1; cmbReligion.SelectedIndex = 0;
            txtNationalId.Text = ""; dpNationalIdExpiry.SelectedDate = null;
            txtPassportNo.Text = ""; dpPassportExpiry.SelectedDate = null;
            txtPhone.Text = ""; txtMobile.Text = "";
            txtEmail.Text = ""; txtPersonalEmail.Text = "";
            txtAddress.Text = ""; cmbCountry.SelectedIndex = -1; cmbCity.SelectedIndex = -1;
            cmbDepartment.SelectedIndex = -1; cmbJobTitle.SelectedIndex = -1;
            cmbJobGrade.SelectedIndex = -1; cmbManager.SelectedIndex = -1;
            dpHireDate.SelectedDate = DateTime.Today; dpProbationEnd.SelectedDate = null;
            cmbContractType.SelectedIndex = 0; dpContractStart.SelectedDate = DateTime.Today; dpContractEnd.SelectedDate = null;
            cmbShift.SelectedIndex = -1;
            cmbQualification.SelectedIndex = -1; txtSpecialization.Text = ""; txtUniversity.Text = "";
            cmbEmploymentType.SelectedIndex = 0;
            cmbApprovalRoute.SelectedIndex = 0;
            cmbAccommodationType.SelectedIndex = 0;
            cmbTicketStatus.SelectedIndex = 0; cmbFamilyStatus.SelectedIndex = 0;
            cmbAccommodationLocation.Text = ""; txtTicketSector.Text = ""; txtFamilyTickets.Text = "";
            chkCompanyCar.IsChecked = false; cmbParentLocation.Text = ""; txtCompanyCarVehicle.Text = ""; txtBasicSalary.Text = ""; _lastGradeSalary = 0;
            cmbCurrency.SelectedIndex = 0; cmbPaymentMethod.SelectedIndex = 0;
            cmbTransferBank.SelectedIndex = -1; cmbBankId.Text = "";
            txtBankShort.Text = "";
            txtBankAccount.Text = ""; txtIBAN.Text = "";
            txtSocialInsurance.Text = "";
            cmbStatus.SelectedIndex = 0;
            txtNotes.Text = ""; cmbSubsidiary.SelectedIndex = -1;
            txtProfLicenseNo.Text = ""; dpProfLicenseExpiry.SelectedDate = null;
            dpVisaCancelDate.SelectedDate = null;
            txtEeNo.Text = ""; dpPassportIssueDate.SelectedDate = null;
            txtVisaNo.Text = ""; cmbSponsor.SelectedIndex = -1;
            txtEidWps.Text = ""; txtProfessionQid.Text = ""; cmbLaborContractType.SelectedIndex = -1;
            txtExitPermit.Text = ""; chkRequiresExitPermit.IsChecked = false;
            txtHealthCardNo.Text = ""; dpHealthCardExpiry.SelectedDate = null; txtInsurance.Text = "";
            chkPassportReceived.IsChecked = false; chkStampHolder.IsChecked = false;
            chkReceiptBook.IsChecked = false; chkAnySite.IsChecked = false;
            txtPassportReleaseReason.Text = ""; dpPassportReleaseDate.SelectedDate = null; txtPassportActionRemark.Text = "";
            // Runs after the exit-permit and passport checkboxes are cleared, so the dependent
            // fields are refreshed from the new values.
            ApplyExitPermitPolicy(); UpdatePassportReleaseVisibility();
            imgPhoto.Source = null;
            txtPhotoPlaceholder.Visibility = Visibility.Visible;
            btnRemovePhoto.Visibility = Visibility.Collapsed;
            // Clears both the loaded image and the stored path, so no earlier employee's photo
            // carries over.
            _selectedPhoto = null; _photoPath = null;
            // A fresh employee code is generated, and the subsidiary and project lists are
            // reloaded for the blank form.
            GenerateCode();
            LoadSubsidiaries(); LoadProjects();
            txtFirstNameAr.Focus();
        }

        // ── هيلبر ──────────────────────────────────────────
        private string S(string text) => DatabaseHelper.SafeString(text ?? "");
        /// <summary>
        /// A selected value is written unquoted as its ToString(), so it is used as a raw numeric
        /// literal. No selection gives NULL.
        /// </summary>
        private string NullInt(object? val) => val != null ? val.ToString()! : "NULL";
        private string ManagerSql()
        {
            // Unlike NullInt, the manager value is quoted as N'…'. A blank or whitespace value
            // also gives NULL.
            if (cmbManager.SelectedValue != null && !string.IsNullOrWhiteSpace(cmbManager.SelectedValue.ToString()))
                return $"N'{S(cmbManager.SelectedValue.ToString()!)}'";
            return "NULL";
        }
        /// <summary>
        /// Gives a quoted invariant yyyy-MM-dd literal, or an unquoted NULL when no date is picked.
        /// </summary>
        private string DateSql(DateTime? date) => date.HasValue ? "'" + date.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "'" : "NULL";
        /// <summary>
        /// Parses with the current culture but writes with the invariant culture. Example:
        /// "1,500.50" under an en-US culture gives 1500.50. Text that does not parse gives "0".
        /// </summary>
        private string ToDecimal(string text) => decimal.TryParse(text, out decimal v) ? v.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";

        /// <summary>
        /// Returns "" when nothing is selected, the item is not a ComboBoxItem, or it has no Tag.
        /// </summary>
        private string GetTag(System.Windows.Controls.ComboBox cmb) =>
            (cmb.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "";

        /// <summary>
        /// With no tagged selection, the currency falls back to "QAR".
        /// </summary>
        private string GetCurrencyTag() =>
            (cmbCurrency.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "QAR";

        /// <summary>
        /// With no tagged selection, the payment method falls back to "BankTransfer".
        /// </summary>
        private string GetPaymentTag() =>
            (cmbPaymentMethod.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "BankTransfer";

        private void TxtNameAr_TextChanged(object sender,
            System.Windows.Controls.TextChangedEventArgs e)
        {
            // The page subtitle follows the Arabic full name only when adding a new employee and
            // the name is not blank. In edit mode it is left alone.
            string name = BuildFullNameAr();
            if (!string.IsNullOrWhiteSpace(name) && !_isEditMode)
                txtPageSubtitle.Text = name;
        }

        /// <summary>يجلب 'الإجمالي' = مجموع بدلات الموظف النشطة المحفوظة — يعتمد فقط على رقم الموظف</summary>
        private void LoadGrandTotalSalary()
        {
            // The total is reset first, so a skipped lookup or a failure shows 0 rather than a
            // previous employee's value.
            _grandTotalSalary = 0m;
            try
            {
                string empNo = txtEmpCode.Text?.Trim() ?? "";
                // The placeholder code "EMP-00000" and an empty code are skipped, so no query runs
                // for an unsaved form.
                if (!string.IsNullOrEmpty(empNo) && empNo != "EMP-00000")
                {
                    // مجموع البدلات النشطة غير المحذوفة المرتبطة بالموظف (emp_id)
                    _grandTotalSalary = DatabaseHelper.ExecuteScalar<decimal>(
                        "SELECT ISNULL(SUM(amount),0) FROM employee_allowances" +
                        " WHERE emp_id = N'" + S(empNo) + "' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                }
            }
            catch { _grandTotalSalary = 0m; }

            // Runs on every path, including errors, so the display always matches
            // _grandTotalSalary.
            UpdateTotalSalaryDisplay();
        }

    }
}
