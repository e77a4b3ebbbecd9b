/*
 * Writes the automatic history rows that go with an employee record, and builds the INSERT
 * statement for the employee itself. SaveAutoTransfer and SaveAutoPromotion look up rows whose
 * emp_id equals the code in txtEmpCode. If there are none, they add one initial row describing the
 * hire; in edit mode they rewrite the earliest existing row from the current form values. New rows
 * get their codes from DatabaseHelper.GenerateSequentialCode, which receives INSERT text that
 * refers to the code as @code, and BuildInsertSql returns text in the same @code form. Every value
 * is read from the page controls at call time, so the form must hold the employee's data when
 * these run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2
{
    public partial class AddEmployeePage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        #region إنشاء مسار ووظيفة ترقية أولية تلقائية

        /// <summary>
        /// Records the employee's first placement (department and manager) as an already approved
        /// transfer dated on the hire date. The employee is identified by txtEmpCode.Text, not by
        /// the empId argument.
        /// </summary>
        private void SaveAutoTransfer(string empId)
        {
            // The catch below swallows every exception, so a failed lookup, insert or sync call
            // ends the method silently.
            try
            {
                // The count decides the branch. For example, 0 means a new insert; 1 in edit mode
                // means an update; 1 outside edit mode means the method does nothing.
                int exists = DatabaseHelper.ExecuteScalar<int>(
                    $"SELECT COUNT(*) FROM transfers WHERE emp_id = N'{S(txtEmpCode.Text)}'");

                // For an initial row the old department, branch and manager are NULL and the new
                // branch is NULL, because there is no earlier placement. transfer_date,
                // effective_date and approval_date all take the hire date, and created_by and
                // Iding both take App.UserCode.
                if (exists == 0)
                {
                    // The prefix "TRF-" and the width 5 are passed with the INSERT text. The
                    // returned code is reused below as transfer_code in the sync payload.
                    string transferCode = DatabaseHelper.GenerateSequentialCode("transfers", "transfer_code", "TRF-", 5,
                        $@"INSERT INTO transfers (transfer_code, emp_id, transfer_date, effective_date,
                            old_dept_id, new_dept_id, old_branch_id, new_branch_id,
                            old_manager_id, new_manager_id, transfer_type, reason,
                            approved_by, approval_date, status, notes,
                            company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{S(txtEmpCode.Text)}', {DateSql(dpHireDate.SelectedDate)},
                            {DateSql(dpHireDate.SelectedDate)},
                            NULL, {NullInt(cmbDepartment.SelectedValue)},
                            NULL, NULL,
                            NULL, {ManagerSql()}, N'Initial',
                            N'{(_language == 0 ? "تعيين أولي" : "Initial Assignment")}',
                            {App.UserCode}, {DateSql(dpHireDate.SelectedDate)}, N'Approved',
                            N'{(_language == 0 ? "تم الإنشاء تلقائياً مع بيانات الموظف" : "Auto-created with employee data")}',
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                    // Sync tracking is optional; without a sync service only the local database
                    // row is written.
                    if (_syncService != null)
                    {
                        // The highest Id in transfers is taken as the key of the row just
                        // inserted, so this read must follow the insert.
                        var newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM transfers");
                        // The payload holds the raw control values (SelectedValue, SelectedDate),
                        // not the SQL literals used in the INSERT.
                        _syncService.TrackInsert("transfers", newId, new
                        {
                            transfer_code = transferCode,
                            emp_id = txtEmpCode.Text,
                            transfer_date = dpHireDate.SelectedDate,
                            effective_date = dpHireDate.SelectedDate,
                            new_dept_id = cmbDepartment.SelectedValue,
                            new_manager_id = cmbManager.SelectedValue,
                            transfer_type = "Initial",
                            reason = _language == 0 ? "تعيين أولي" : "Initial Assignment",
                            approved_by = App.UserCode,
                            approval_date = dpHireDate.SelectedDate,
                            status = "Approved"
                        });
                    }
                }
                else if (_isEditMode)
                {
                    // Update existing auto transfer for edit mode
                    var existingCode = DatabaseHelper.ExecuteScalar<string>(
                        $"SELECT TOP(1) transfer_code FROM transfers WHERE emp_id = N'{S(txtEmpCode.Text)}' ORDER BY Id") ?? "";
                    // An empty code, whether from a NULL result or a blank column, skips the
                    // update.
                    if (!string.IsNullOrEmpty(existingCode))
                    {
                        // Only the new department and the new manager are refreshed. The dates,
                        // reason and status from the original insert stay as they were, while
                        // created_date is reset to the current server time.
                        DatabaseHelper.ExecuteNonQuery(
                            $@"UPDATE transfers SET new_dept_id = {NullInt(cmbDepartment.SelectedValue)},
                                new_manager_id = {ManagerSql()}, created_date = GETDATE()
                              WHERE transfer_code = N'{S(existingCode)}'");

                        if (_syncService != null)
                        {
                            // The Id is looked up by code so that the update can be reported
                            // against the same row.
                            var existingId = DatabaseHelper.ExecuteScalar<int>(
                                $"SELECT TOP(1) Id FROM transfers WHERE transfer_code = N'{S(existingCode)}'");
                            // The same object is passed as both the old and the new values, so the
                            // tracked change carries only the current values of these three
                            // fields.
                            var updated = new { transfer_code = existingCode, emp_id = txtEmpCode.Text, new_dept_id = cmbDepartment.SelectedValue };
                            _syncService.TrackUpdate("transfers", existingId, updated, updated);
                        }
                    }
                }
            }
            catch { /* Table may not exist - ignore */ }
        }

        /// <summary>
        /// Records the employee's starting job title, grade, department and salary as an initial
        /// promotion on the hire date. Unlike SaveAutoTransfer, it checks the edit-mode case first.
        /// </summary>
        private void SaveAutoPromotion(string empId)
        {
            try
            {
                // This lookup and the INSERT below compare emp_id with a non-N-prefixed literal,
                // while the other promotion queries use N'...'.
                int exists = DatabaseHelper.ExecuteScalar<int>(
                    $"SELECT COUNT(*) FROM promotions WHERE emp_id = '{S(txtEmpCode.Text)}'");
                // Outside edit mode, an employee who already has promotion rows gets no change at
                // all, because the else branch needs a count of zero.
                if (_isEditMode && exists > 0)
                {
                    var existingCode = DatabaseHelper.ExecuteScalar<string>(
                        $"SELECT TOP(1) promo_code FROM promotions WHERE emp_id = N'{S(txtEmpCode.Text)}' ORDER BY Id") ?? "";
                    if (!string.IsNullOrEmpty(existingCode))
                    {
                        // In edit mode the earliest promotion row is overwritten with the current
                        // title, grade, department and salary, and created_by and created_date are
                        // restamped.
                        DatabaseHelper.ExecuteNonQuery(
                            $@"UPDATE promotions SET new_job_title_id = {NullInt(cmbJobTitle.SelectedValue)},
                                new_job_grade_id = {NullInt(cmbJobGrade.SelectedValue)},
                                new_dept_id = {NullInt(cmbDepartment.SelectedValue)},
                                new_salary = {ToDecimal(txtBasicSalary.Text)},
                                created_by = {App.UserCode}, created_date = GETDATE()
                              WHERE promo_code = N'{S(existingCode)}'");

                        // The Id is fetched by promo_code so that the sync record points at the
                        // row that was just updated.
                        if (_syncService != null)
                        {
                            var existingId = DatabaseHelper.ExecuteScalar<int>(
                                $"SELECT TOP(1) Id FROM promotions WHERE promo_code = N'{S(existingCode)}'");
                            // new_salary is sent as the text box string, while the UPDATE stores
                            // the result of ToDecimal on that text.
                            var updated = new { promo_code = existingCode, emp_id = txtEmpCode.Text, new_job_title_id = cmbJobTitle.SelectedValue, new_job_grade_id = cmbJobGrade.SelectedValue, new_dept_id = cmbDepartment.SelectedValue, new_salary = txtBasicSalary.Text };
                            _syncService.TrackUpdate("promotions", existingId, updated, updated);
                        }
                    }
                }
                else if (exists == 0)
                {
                    // old_salary is written as 0 and the other old_* columns as NULL, since hiring
                    // has no prior job. document_path is an empty string and promo_date equals the
                    // hire date.
                    string promoCode = DatabaseHelper.GenerateSequentialCode("promotions", "promo_code", "PRM-", 5,
                        $@"INSERT INTO promotions (promo_code, emp_id, promo_date,
                            old_job_title_id, new_job_title_id, old_job_grade_id, new_job_grade_id,
                            old_dept_id, new_dept_id, old_salary, new_salary,
                            reason, approved_by, approval_date, document_path, notes,
                            company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, '{S(txtEmpCode.Text)}', {DateSql(dpHireDate.SelectedDate)},
                            NULL, {NullInt(cmbJobTitle.SelectedValue)}, NULL, {NullInt(cmbJobGrade.SelectedValue)},
                            NULL, {NullInt(cmbDepartment.SelectedValue)}, 0, {ToDecimal(txtBasicSalary.Text)},
                            N'{(_language == 0 ? "ترقية أولى - تعيين" : "Initial - Hiring")}',
                            {App.UserCode}, {DateSql(dpHireDate.SelectedDate)}, N'',
                            N'{(_language == 0 ? "تم الإنشاء تلقائياً مع بيانات الموظف" : "Auto-created with employee data")}',
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                    // As with transfers, the new row's Id is read as MAX(Id) after the insert
                    // completes.
                    if (_syncService != null)
                    {
                        // This read must stay after GenerateSequentialCode, or it would return the
                        // previous row's Id.
                        var newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM promotions");
                        _syncService.TrackInsert("promotions", newId, new
                        {
                            promo_code = promoCode,
                            emp_id = txtEmpCode.Text,
                            promo_date = dpHireDate.SelectedDate,
                            new_job_title_id = cmbJobTitle.SelectedValue,
                            new_job_grade_id = cmbJobGrade.SelectedValue,
                            new_dept_id = cmbDepartment.SelectedValue,
                            old_salary = 0,
                            new_salary = txtBasicSalary.Text
                        });
                    }
                }
            }
            catch { /* Table may not exist - ignore */ }
        }

        #endregion


        private string BuildInsertSql(string photoPath)
        {
            // The labor_contract_type column takes the visible Content of the selected
            // ComboBoxItem, and an empty string when nothing is selected. The law_country column
            // is filled separately from the tag of cmbLawCountry.
            string lawCountry = (cmbLaborContractType.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";

            // The column list and the VALUES list are matched by position, so adding or moving a
            // column means editing both lists in the same order. Checkboxes map IsChecked true to
            // 1 and both false and null to 0. is_active is always 1. Blank EOS or leave days
            // become NULL rather than 0, and the subsidiary is written as a quoted string or as
            // NULL when nothing is selected.
            return $@"INSERT INTO employees (
                emp_code, ee_no, first_name_ar, second_name_ar, third_name_ar, last_name_ar,
                first_name_en, second_name_en, third_name_en, last_name_en,
                full_name_ar, full_name_en,
                gender, birth_date, nationality_id, marital_status_id, blood_type_id, religion,
                national_id, national_id_expiry, passport_no, passport_expiry,
                passport_issue_date, visa_no, sponsor_id, eid_wps, profession_qid,
                labor_contract_type, exit_permit, requires_exit_permit, health_card_no, health_card_expiry, insurance,
                phone, mobile, email, personal_email, address, city, country,
                dept_id, job_title_id, job_grade_id, manager_id,
                hire_date, probation_end_date, contract_type, contract_start, contract_end,
                qualification_id, specialization, university,
                basic_salary, currency_code, payment_method,
                emp_bank_name, transfer_bank_id, bank_short_name, bank_account_no, iban, social_insurance_no,
                emp_status, is_active, notes, photo_path,
                law_country, worker_category, eos_days_year, leave_days_year,
                passport_received, is_stamp_holder, is_receipt_book_holder, allow_any_site,
                passport_release_reason, passport_release_date, passport_action_remark,
                prof_license_no, prof_license_expiry, visa_cancel_date,
                employment_type, accommodation_type, accommodation_location, approval_route,
                company_id, created_by, created_date, Iding, pc_nm, shift_id, subsidiary_id
            ) VALUES (
                @code, N'{S(txtEeNo.Text)}',
                N'{S(txtFirstNameAr.Text)}', N'{S(txtSecondNameAr.Text)}', N'{S(txtThirdNameAr.Text)}', N'{S(txtLastNameAr.Text)}',
                N'{S(txtFirstNameEn.Text)}', N'{S(txtSecondNameEn.Text)}', N'{S(txtThirdNameEn.Text)}', N'{S(txtLastNameEn.Text)}',
                N'{S(BuildFullNameAr())}', N'{S(BuildFullNameEn())}',
                N'{GetTag(cmbGender)}', {DateSql(dpBirthDate.SelectedDate)},
                {NullInt(cmbNationality.SelectedValue)}, {NullInt(cmbMaritalStatus.SelectedValue)},
                {NullInt(cmbBloodType.SelectedValue)}, N'{GetTag(cmbReligion)}',
                N'{S(txtNationalId.Text)}', {DateSql(dpNationalIdExpiry.SelectedDate)},
                N'{S(txtPassportNo.Text)}', {DateSql(dpPassportExpiry.SelectedDate)},
                {DateSql(dpPassportIssueDate.SelectedDate)}, N'{S(txtVisaNo.Text)}', {NullInt(cmbSponsor.SelectedValue)},
                N'{S(txtEidWps.Text)}', N'{S(txtProfessionQid.Text)}',
                N'{S(lawCountry)}', N'{S(txtExitPermit.Text)}', {(chkRequiresExitPermit.IsChecked == true ? 1 : 0)}, N'{S(txtHealthCardNo.Text)}', {DateSql(dpHealthCardExpiry.SelectedDate)}, N'{S(txtInsurance.Text)}',
                N'{S(txtPhone.Text)}', N'{S(txtMobile.Text)}', N'{S(txtEmail.Text)}',
                N'{S(txtPersonalEmail.Text)}', N'{S(txtAddress.Text)}', {NullInt(cmbCity.SelectedValue)}, {NullInt(cmbCountry.SelectedValue)},
                {NullInt(cmbDepartment.SelectedValue)}, {NullInt(cmbJobTitle.SelectedValue)},
                {NullInt(cmbJobGrade.SelectedValue)}, {ManagerSql()},
                {DateSql(dpHireDate.SelectedDate)}, {DateSql(dpProbationEnd.SelectedDate)},
                N'{GetTag(cmbContractType)}', {DateSql(dpContractStart.SelectedDate)}, {DateSql(dpContractEnd.SelectedDate)},
                {NullInt(cmbQualification.SelectedValue)}, N'{S(txtSpecialization.Text)}', N'{S(txtUniversity.Text)}',
                {ToDecimal(txtBasicSalary.Text)}, N'{GetCurrencyTag()}', N'{GetPaymentTag()}',
                N'{S(cmbBankId.Text)}', {NullInt(cmbTransferBank.SelectedValue)}, N'{S(txtBankShort.Text)}',
                N'{S(txtBankAccount.Text)}', N'{S(txtIBAN.Text)}', N'{S(txtSocialInsurance.Text)}',
                N'{GetTag(cmbStatus)}', 1, N'{S(txtNotes.Text)}', N'{S(photoPath)}',
                N'{S(GetTag(cmbLawCountry))}', N'{S(GetTag(cmbWorkerCategory))}',
                {(string.IsNullOrWhiteSpace(txtEosDaysYear.Text) ? "NULL" : ToDecimal(txtEosDaysYear.Text))}, {(string.IsNullOrWhiteSpace(txtLeaveDaysYear.Text) ? "NULL" : ToDecimal(txtLeaveDaysYear.Text))},
                {(chkPassportReceived.IsChecked == true ? 1 : 0)}, {(chkStampHolder.IsChecked == true ? 1 : 0)}, {(chkReceiptBook.IsChecked == true ? 1 : 0)}, {(chkAnySite.IsChecked == true ? 1 : 0)},
                N'{S(txtPassportReleaseReason.Text)}', {DateSql(dpPassportReleaseDate.SelectedDate)}, N'{S(txtPassportActionRemark.Text)}',
                N'{S(txtProfLicenseNo.Text)}', {DateSql(dpProfLicenseExpiry.SelectedDate)}, {DateSql(dpVisaCancelDate.SelectedDate)},
                N'{S(GetTag(cmbEmploymentType))}', N'{S(GetTag(cmbAccommodationType))}', N'{S(EmployeeHousing.CleanLocation(cmbAccommodationLocation.Text))}', N'{S(GetTag(cmbApprovalRoute))}',
                {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}', {NullInt(cmbShift.SelectedValue)}, {(cmbSubsidiary.SelectedValue != null ? $"N'{S(cmbSubsidiary.SelectedValue.ToString())}'" : "NULL")}
            )";
        }

    }
}
