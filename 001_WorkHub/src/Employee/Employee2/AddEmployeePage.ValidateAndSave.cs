/*
 * Validates, builds names for, saves and syncs the employee shown on the add/edit form, and issues
 * its app activation code. SaveEmployee calls ApplyGradeFromSalary and ValidateData. It then
 * updates or inserts the employees row and writes the ticket and company-car columns in a separate
 * step. Next it records promotion, transfer and project assignment, and, when _syncService is set,
 * queues the whole form as a sync payload. The activation-code handler and every post-save step
 * key on txtEmpCode, so they need the employee to have a code already. _language 0 picks the
 * Arabic text of each message and any other value picks English.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee2;

public partial class AddEmployeePage : UserControl, IThemeable
{
    #region التوليد
        /// <summary>
        /// Issues a fresh activation code for the saved employee, stores it with a 24-hour expiry,
        /// shows it, and queues a sync update. An empty employee code means the record was never
        /// saved, so the handler stops with a status message and touches nothing.
        /// </summary>
        private void BtnGenerateCode_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtEmpCode.Text)) { UpdateStatus(_language == 0 ? "احفظ الموظف أولاً" : "Save employee first", false); return; }
            try
            {
                // A code is valid for 24 hours from generation. Warn before overwriting an
                // active one; expired/absent codes are regenerated freely.
                DataTable active = DatabaseHelper.ExecuteQuery(
                    $"SELECT app_activation_code, app_activation_expiry FROM employees WHERE emp_code=N'{S(txtEmpCode.Text)}'");
                // With no matching row or a NULL expiry, there is no active code, so generation
                // goes ahead without asking.
                if (active.Rows.Count > 0 && active.Rows[0]["app_activation_expiry"] != DBNull.Value)
                {
                    DateTime curExpiry = Convert.ToDateTime(active.Rows[0]["app_activation_expiry"]);
                    // Both this check and the stored expiry use local DateTime.Now, so a code
                    // generated at 09:30 still counts as active until 09:30 the next day.
                    if (curExpiry > DateTime.Now)
                    {
                        // A NULL code column shows as an empty string in the prompt rather than
                        // throwing.
                        string curCode = active.Rows[0]["app_activation_code"]?.ToString() ?? "";
                        if (MessageBox.Show(_language == 0
                                ? $"يوجد كود فعال: {curCode}\nينتهي: {curExpiry:yyyy-MM-dd HH:mm}\n\nهل تريد توليد كود جديد?"
                                : $"Active code exists: {curCode}\nExpires: {curExpiry:yyyy-MM-dd HH:mm}\n\nGenerate new code?",
                                "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                            return;
                    }
                }

                string code = GenerateActivationCode(txtEmpCode.Text);
                DateTime generatedDate = DateTime.Now;
                // Worked example: generated at 14:05 gives an expiry of 14:05 the following day.
                DateTime expiryDate = generatedDate.AddHours(24);

                // Timestamps are written as yyyy-MM-dd HH:mm:ss literals. The expiry box below
                // shows the same instant without seconds.
                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE employees SET app_activation_code = N'{S(code)}', app_activation_date = '{generatedDate:yyyy-MM-dd HH:mm:ss}', app_activation_expiry = '{expiryDate:yyyy-MM-dd HH:mm:ss}' WHERE emp_code = N'{S(txtEmpCode.Text)}'");

                txtActivationCode.Text = code;
                txtActivationExpiry.Text = expiryDate.ToString("yyyy-MM-dd HH:mm");

                if (_syncService != null)
                {
                    // The payload repeats the current form fields plus the new code and dates.
                    // resignation_date is sent as the "__CLEAR__" marker, not as a date.
                    var codeData = new { emp_code = txtEmpCode.Text, first_name_ar = txtFirstNameAr.Text, second_name_ar = txtSecondNameAr.Text, third_name_ar = txtThirdNameAr.Text, last_name_ar = txtLastNameAr.Text, first_name_en = txtFirstNameEn.Text, second_name_en = txtSecondNameEn.Text, third_name_en = txtThirdNameEn.Text, last_name_en = txtLastNameEn.Text, full_name_ar = BuildFullNameAr(), full_name_en = BuildFullNameEn(), gender = GetTag(cmbGender), birth_date = dpBirthDate.SelectedDate, nationality_id = cmbNationality.SelectedValue, marital_status_id = cmbMaritalStatus.SelectedValue, blood_type_id = cmbBloodType.SelectedValue, religion = GetTag(cmbReligion), national_id = txtNationalId.Text, national_id_expiry = dpNationalIdExpiry.SelectedDate, passport_no = txtPassportNo.Text, passport_expiry = dpPassportExpiry.SelectedDate, phone = txtPhone.Text, mobile = txtMobile.Text, email = txtEmail.Text, personal_email = txtPersonalEmail.Text, address = txtAddress.Text, city_id = cmbCity.SelectedValue, country_id = cmbCountry.SelectedValue, department_id = cmbDepartment.SelectedValue, job_title_id = cmbJobTitle.SelectedValue, job_grade_id = cmbJobGrade.SelectedValue, manager_id = cmbManager.SelectedValue, hire_date = dpHireDate.SelectedDate, probation_end_date = dpProbationEnd.SelectedDate, contract_type = GetTag(cmbContractType), contract_start_date = dpContractStart.SelectedDate, contract_end_date = dpContractEnd.SelectedDate, qualification_id = cmbQualification.SelectedValue, specialization = txtSpecialization.Text, university = txtUniversity.Text, basic_salary = txtBasicSalary.Text, salary_currency = GetCurrencyTag(), payment_method = GetPaymentTag(), bank_id = cmbBankId.Text, bank_name = cmbTransferBank.SelectedValue, bank_short = txtBankShort.Text, bank_account = txtBankAccount.Text, iban = txtIBAN.Text, social_insurance_no = txtSocialInsurance.Text, emp_status = GetTag(cmbStatus), shift_id = cmbShift.SelectedValue, notes = txtNotes.Text, app_activation_code = code, app_activation_date = generatedDate.ToString("yyyy-MM-dd HH:mm:ss"), app_activation_expiry = expiryDate.ToString("yyyy-MM-dd HH:mm:ss"), resignation_date = "__CLEAR__", ticket_status = GetTag(cmbTicketStatus), family_status = GetTag(cmbFamilyStatus), ticket_sector = txtTicketSector.Text.Trim(), family_tickets_year = FamilyTicketsVal(), company_car = chkCompanyCar.IsChecked == true, parent_location = cmbParentLocation.Text.Trim() };
                    // The same object goes in as both the key and the value argument, with record
                    // id 0.
                    _syncService.TrackUpdate("employees", 0, codeData, codeData);
                }

                UpdateStatus(_language == 0 ? "✅ تم توليد كود التفعيل: " + code : "✅ Activation code generated: " + code, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Gives ActivationCodeHelper.New a predicate that is true when a candidate code already
        /// appears in employees (COUNT &gt; 0), so the helper can tell taken codes from free ones.
        /// </summary>
        private string GenerateActivationCode(string empCode) => ActivationCodeHelper.New(
            c => DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM employees WHERE app_activation_code=N'" + S(c) + "'") > 0);
    #endregion

    #region صورة
        /// <summary>
        /// Shows stored photo bytes in the image box. CacheOption OnLoad makes EndInit read the
        /// whole stream, so the MemoryStream can be disposed when the method returns. If decoding
        /// throws, including on null bytes, the placeholder and remove button keep their earlier
        /// state.
        /// </summary>
        private void LoadPhotoFromBytes(byte[] photoData)
        {
            try
            {
                using var ms = new MemoryStream(photoData);
                var bitmap = new BitmapImage();
                bitmap.BeginInit(); bitmap.CacheOption = BitmapCacheOption.OnLoad; bitmap.StreamSource = ms; bitmap.EndInit();
                imgPhoto.Source = bitmap;
                txtPhotoPlaceholder.Visibility = Visibility.Collapsed;
                btnRemovePhoto.Visibility = Visibility.Visible;
            }
            catch { /* ignore broken image */ }
        }
    #endregion

    #region التحقق
        // Family tickets per year: null when empty or not a positive number.
        private int? FamilyTicketsVal()
        {
            // Examples: " 3 " gives 3, while "0", "-2" and "abc" all give null. A 0 that
            // ValidateData accepts is therefore saved as NULL.
            if (!int.TryParse(txtFamilyTickets.Text.Trim(), out int n) || n <= 0) return null;
            return n;
        }

        // Lists up to three fleet vehicles driven by the employee next to «Company car».
        private void ShowCompanyVehicle(string emp)
        {
            // Clearing first means an empty code or a failed query never leaves the previous
            // employee's vehicles on screen.
            txtCompanyCarVehicle.Text = "";
            if (string.IsNullOrWhiteSpace(emp)) return;
            try
            {
                // The OBJECT_ID guard lets the query run on databases without a fleet_vehicles
                // table. is_deleted is compared as lowercase text, so a bit 1 and the string
                // 'true' both count as deleted, and NULL counts as not deleted.
                DataTable t = DatabaseHelper.ExecuteQuery(
                    "IF OBJECT_ID(N'fleet_vehicles') IS NOT NULL\n" +
                    "                    SELECT TOP 3 plate_no, ISNULL(make, N'') AS make, ISNULL(model, N'') AS model FROM fleet_vehicles\n" +
                    "                    WHERE driver_emp = N'" + S(emp) + "' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                if (t == null || t.Rows.Count == 0) return;
                // Each row becomes "plate make model", trimmed so that an empty make or model
                // leaves no trailing space.
                var names = t.Rows.Cast<DataRow>().Select(r => $"{r["plate_no"]} {r["make"]} {r["model"]}".Trim());
                txtCompanyCarVehicle.Text = (_language == 0 ? "🚗 في الأسطول: " : "🚗 In the fleet: ") + string.Join(" · ", names);
            }
            catch { /* informational only */ }
        }

        /// <summary>
        /// Runs its checks in order and stops at the first failure after showing one message and,
        /// where a field exists, focusing it. The order is family tickets, then Arabic first name,
        /// then the plan limit, which only new records face.
        /// </summary>
        private bool ValidateData()
        {
            // Family tickets per year: allow empty or a whole number 0-20.
            if (txtFamilyTickets.Text.Trim().Length > 0)
            {
                // Examples: "20" and "0" pass, while "21", "-1" and "2.5" fail because TryParse
                // rejects decimals.
                if (!int.TryParse(txtFamilyTickets.Text.Trim(), out int _ftv) || _ftv < 0 || _ftv > 20)
                {
                    msgs.Show(_language == 0 ? "عدد تذاكر العائلة في السنة يجب أن يكون رقماً صحيحاً من 0 إلى 20" : "Family tickets per year must be a whole number from 0 to 20");
                    txtFamilyTickets.Focus();
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(txtFirstNameAr.Text))
            {
                msgs.Show(_language == 0 ? "الرجاء إدخال الاسم الأول للموظف" : "Please enter the employee's first name in Arabic");
                txtFirstNameAr.Focus();
                return false;
            }

            // Subscription ceiling applies to NEW employees only — editing must stay possible.
            if (!_isEditMode)
            {
                // used and max only feed the message text, such as "(50/50)".
                var (allowed, used, max) = SubscriptionHelper.CanAddEmployee(App.CompanyId);
                if (!allowed)
                {
                    msgs.Show(_language == 0
                        ? $"تم الوصول للحد الأقصى ({used}/{max} موظف). يرجى ترقية الاشتراك"
                        : $"Maximum employees reached ({used}/{max}). Please upgrade your plan");
                    return false;
                }
            }
            return true;
        }
    #endregion

    #region بناء الاسم الرباعي والثلاثي
        /// <summary>
        /// Joins the non-blank Arabic name parts, trimmed, with single spaces in
        /// first-second-third-last order. With only first "Ali" and last "Hassan" filled it gives
        /// "Ali Hassan", and with all four blank it gives "".
        /// </summary>
        private string BuildFullNameAr()
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(txtFirstNameAr.Text)) parts.Add(txtFirstNameAr.Text.Trim());
            if (!string.IsNullOrWhiteSpace(txtSecondNameAr.Text)) parts.Add(txtSecondNameAr.Text.Trim());
            if (!string.IsNullOrWhiteSpace(txtThirdNameAr.Text)) parts.Add(txtThirdNameAr.Text.Trim());
            if (!string.IsNullOrWhiteSpace(txtLastNameAr.Text)) parts.Add(txtLastNameAr.Text.Trim());
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Same rules as BuildFullNameAr, applied to the English name boxes.
        /// </summary>
        private string BuildFullNameEn()
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(txtFirstNameEn.Text)) parts.Add(txtFirstNameEn.Text.Trim());
            if (!string.IsNullOrWhiteSpace(txtSecondNameEn.Text)) parts.Add(txtSecondNameEn.Text.Trim());
            if (!string.IsNullOrWhiteSpace(txtThirdNameEn.Text)) parts.Add(txtThirdNameEn.Text.Trim());
            if (!string.IsNullOrWhiteSpace(txtLastNameEn.Text)) parts.Add(txtLastNameEn.Text.Trim());
            return string.Join(" ", parts);
        }
    #endregion

    #region الحفظ
        /// <summary>
        /// Writes the form to the database and then to sync. closeAfterSave picks between closing
        /// the page and clearing the form for the next entry. Any exception thrown after validation
        /// ends the save with its message in the status bar. Steps already written stay written,
        /// because only the new-employee insert batch runs in a transaction.
        /// </summary>
        private void SaveEmployee(bool closeAfterSave)
        {
            // Enforce basic>grade at the single point of truth, whichever button was clicked.
            ApplyGradeFromSalary();
            // A failed check returns before any database write; ValidateData has already shown its
            // message.
            if (!ValidateData()) return;
            try
            {
                // With no photo chosen, an empty path is saved.
                string photoPath = _photoPath ?? "";
                if (_isEditMode)
                {
                    // Return date picked when the status is moved off «On Leave» manually.
                    DateTime? manualReturn = null;
                    // Rejoin after leave goes through the request flow only — never status picking.
                    if (_originalEmpStatus == "OnLeave" && GetTag(cmbStatus) != "OnLeave" && !IsInactiveStatus(GetTag(cmbStatus))
                        && Services.ApprovalFlow.Enabled("Rejoin") && HasOpenLeave(txtEmpCode.Text))
                    {
                        // Returns without saving anything, so the status change is dropped until
                        // the user restores «On Leave».
                        msgs.Show(_language == 0
                            ? "مباشرة العمل بعد الإجازة تُعتمد عبر سير الموافقات.\nأبقِ الحالة «في إجازة» واحفظ، ثم سجّل المباشرة من «الإجازات ← العودة من الإجازة» لتُرسل للاعتماد؛ تعود الحالة «نشط» تلقائيًا بعد الاعتماد النهائي."
                            : "Rejoining after leave is approved through the approval workflow.\nKeep the status «On Leave» and save, then record the return from «Leaves → Return from Leave» to send it for approval; the status becomes «Active» automatically after final approval.");
                        return;
                    }
                    // Moving off «On Leave» asks for the return date. If the user cancels,
                    // AskManualReturnDate returns false and the whole save is abandoned.
                    if (_originalEmpStatus == "OnLeave" && GetTag(cmbStatus) != "OnLeave" && !AskManualReturnDate(txtEmpCode.Text, out manualReturn)) return;

                    // The row is updated before the leave records are adjusted, so those helpers
                    // see the new status.
                    DatabaseHelper.ExecuteNonQuery(BuildUpdateSql(photoPath));
                    // If no return date came back, today's date closes the open leaves. Moving
                    // into «On Leave» from any other status creates a leave record instead.
                    if (_originalEmpStatus == "OnLeave" && GetTag(cmbStatus) != "OnLeave")
                        CloseOpenLeavesOnManualReturn(txtEmpCode.Text, manualReturn ?? DateTime.Today);
                    else if (_originalEmpStatus != "OnLeave" && GetTag(cmbStatus) == "OnLeave")
                        CreateLeaveOnManualOnLeave(txtEmpCode.Text);
                }
                else
                {
                    // The next code is generated under an update lock inside the same
                    // transaction as the insert.
                    string? generated = DatabaseHelper.ExecuteScalar<string>(@"
                        SET XACT_ABORT ON;
                        DECLARE @code NVARCHAR(20);
                        BEGIN TRAN;
                        SELECT @code = 'EMP-' + FORMAT(ISNULL(MAX(TRY_CAST(SUBSTRING(emp_code, 5, 50) AS INT)), 0) + 1, 'D5')
                            FROM employees WITH (UPDLOCK, HOLDLOCK) WHERE emp_code LIKE 'EMP-%';
                        " + BuildInsertSql(photoPath) + @";
                        COMMIT;
                        SELECT @code;") ?? "";
                    // Example: the highest numeric suffix EMP-00041 gives 41 + 1, so EMP-00042.
                    // TRY_CAST skips non-numeric suffixes, and with no EMP- rows the code is
                    // EMP-00001. The box is only filled when the batch returns a code, and later
                    // steps key on it.
                    if (!string.IsNullOrEmpty(generated))
                        txtEmpCode.Text = generated;
                }

                // Ticket and company-car fields are applied after the save so a schema
                // without these columns still saves everything else.
                try
                {
                    DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET ticket_status = N'{S(GetTag(cmbTicketStatus))}', family_status = N'{S(GetTag(cmbFamilyStatus))}' WHERE emp_code = N'{S(txtEmpCode.Text)}'");
                    int? ftF = FamilyTicketsVal();
                    // family_tickets_year becomes SQL NULL whenever FamilyTicketsVal returns null,
                    // including for 0. company_car is written as 1 or 0.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE employees SET ticket_sector = N'{S(txtTicketSector.Text.Trim())}', family_tickets_year = {(ftF.HasValue ? ftF.Value.ToString() : "NULL")},
                        company_car = {(chkCompanyCar.IsChecked == true ? 1 : 0)}, parent_location = N'{S(cmbParentLocation.Text.Trim())}' WHERE emp_code = N'{S(txtEmpCode.Text)}'");
                }
                catch { /* ticket/company-car fields missing in this schema — keep the rest of the save */ }

                // For a new employee the id is read as the largest Id right after the insert.
                int empId = _isEditMode ? _editId!.Value : DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM employees");

                // Record automatic promotion and transfer history.
                SaveAutoPromotion(txtEmpCode.Text);
                SaveAutoTransfer(txtEmpCode.Text);

                // An empty string means there is nothing to report. Otherwise the text is shown
                // once the save status is set.
                string assignMsg = SaveProjectAssignment();

                // Sync payload uses the employees table's column names
                string empStatus = GetTag(cmbStatus);
                bool isInactive = IsInactiveStatus(empStatus);
                bool isActive = !isInactive;
                // Worked cases: Active to an inactive status sets resDate to today. Inactive to
                // another inactive status keeps resDate null. Inactive to active leaves resDate
                // null and sets wasInactive.
                DateTime? resDate = isInactive && !IsInactiveStatus(_originalEmpStatus) ? DateTime.Today : null;
                bool wasInactive = !isInactive && IsInactiveStatus(_originalEmpStatus);

                if (_syncService != null)
                {
                    // Text that will not parse as a decimal is sent as null.
                    decimal? eosDaysYr = null; if (decimal.TryParse(txtEosDaysYear.Text, out var _eod)) eosDaysYr = _eod;
                    decimal? leaveDaysYr = null; if (decimal.TryParse(txtLeaveDaysYear.Text, out var _ld)) leaveDaysYr = _ld;
                    var data = new { emp_code = txtEmpCode.Text, eeno = txtEeNo.Text, first_name_ar = txtFirstNameAr.Text, second_name_ar = txtSecondNameAr.Text, third_name_ar = txtThirdNameAr.Text, last_name_ar = txtLastNameAr.Text, first_name_en = txtFirstNameEn.Text, second_name_en = txtSecondNameEn.Text, third_name_en = txtThirdNameEn.Text, last_name_en = txtLastNameEn.Text, full_name_ar = BuildFullNameAr(), full_name_en = BuildFullNameEn(), gender = GetTag(cmbGender), birth_date = dpBirthDate.SelectedDate, nationality_id = cmbNationality.SelectedValue, marital_status_id = cmbMaritalStatus.SelectedValue, blood_type_id = cmbBloodType.SelectedValue, religion = GetTag(cmbReligion), national_id = txtNationalId.Text, national_id_expiry = dpNationalIdExpiry.SelectedDate, passport_no = txtPassportNo.Text, passport_expiry = dpPassportExpiry.SelectedDate, phone = txtPhone.Text, mobile = txtMobile.Text, email = txtEmail.Text, personal_email = txtPersonalEmail.Text, address = txtAddress.Text, city_id = cmbCity.SelectedValue, country_id = cmbCountry.SelectedValue, department_id = cmbDepartment.SelectedValue, job_title_id = cmbJobTitle.SelectedValue, job_grade_id = cmbJobGrade.SelectedValue, manager_id = cmbManager.SelectedValue, hire_date = dpHireDate.SelectedDate, probation_end_date = dpProbationEnd.SelectedDate, contract_type = GetTag(cmbContractType), contract_start_date = dpContractStart.SelectedDate, contract_end_date = dpContractEnd.SelectedDate, qualification_id = cmbQualification.SelectedValue, specialization = txtSpecialization.Text, university = txtUniversity.Text, basic_salary = txtBasicSalary.Text, salary_currency = GetCurrencyTag(), payment_method = GetPaymentTag(), bank_id = cmbBankId.Text, bank_name = cmbTransferBank.SelectedValue, bank_short = txtBankShort.Text, bank_account = txtBankAccount.Text, iban = txtIBAN.Text, social_insurance_no = txtSocialInsurance.Text, emp_status = empStatus, is_active = isActive, resignation_date = resDate, shift_id = cmbShift.SelectedValue, requires_exit_permit = chkRequiresExitPermit.IsChecked == true, passport_received = chkPassportReceived.IsChecked == true, stamp_holder = chkStampHolder.IsChecked == true, receipt_book_holder = chkReceiptBook.IsChecked == true, any_site = chkAnySite.IsChecked == true, passport_release_reason = txtPassportReleaseReason.Text, passport_release_date = dpPassportReleaseDate.SelectedDate, passport_action_remark = txtPassportActionRemark.Text, notes = txtNotes.Text, photo_path = photoPath, sponsor_id = cmbSponsor.SelectedValue, health_card_no = txtHealthCardNo.Text, health_card_expiry = dpHealthCardExpiry.SelectedDate, passport_issue_date = dpPassportIssueDate.SelectedDate, visa_no = txtVisaNo.Text, eid_wps = txtEidWps.Text, profession_qid = txtProfessionQid.Text, labor_contract_type = (cmbLaborContractType.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "", exit_permit = txtExitPermit.Text, insurance_no = txtInsurance.Text, prof_license_no = txtProfLicenseNo.Text, prof_license_expiry = dpProfLicenseExpiry.SelectedDate, visa_cancel_date = dpVisaCancelDate.SelectedDate, law_country = GetTag(cmbLawCountry), worker_category = GetTag(cmbWorkerCategory), employment_type = GetTag(cmbEmploymentType), approval_route = GetTag(cmbApprovalRoute), accommodation_type = GetTag(cmbAccommodationType), accommodation_location = EmployeeHousing.CleanLocation(cmbAccommodationLocation.Text), eos_days_year = eosDaysYr, leave_days_year = leaveDaysYr, subsidiary_id = cmbSubsidiary.SelectedValue, ticket_status = GetTag(cmbTicketStatus), family_status = GetTag(cmbFamilyStatus), ticket_sector = txtTicketSector.Text.Trim(), family_tickets_year = FamilyTicketsVal(), company_car = chkCompanyCar.IsChecked == true, parent_location = cmbParentLocation.Text.Trim() };
                    // Edits are tracked as updates under the existing id; new employees are
                    // tracked as inserts under the id read above.
                    if (_isEditMode) _syncService.TrackUpdate("employees", empId, data, data);
                    else _syncService.TrackInsert("employees", empId, data);
                    if (wasInactive) // leaving inactivity clears the resignation date
                    {
                        // resDate is null on this path, so the "__CLEAR__" marker goes out as its
                        // own update.
                        var cleared = new { emp_code = txtEmpCode.Text, resignation_date = "__CLEAR__" };
                        _syncService.TrackUpdate("employees", empId, cleared, cleared);
                    }
                }

                UpdateStatus(_language == 0 ? "تم الحفظ بنجاح ✓" : "Saved successfully ✓", true);
                if (assignMsg.Length > 0)
                    msgs.Show(assignMsg);
                if (closeAfterSave) ClosePage();
                else ClearForm();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
    #endregion
}
