/*
 * Fills the employee edit form from one employees row looked up by emp_code, then fetches the
 * employee's app device id from the server. LoadEmployeeAsync drives the flow. It reads the row
 * and copies each column into its text box, date picker, check box or combo. Tag-keyed combos go
 * through SetComboByTag and the status goes through SetStatusCombo. FetchDeviceIdFromServerAsync
 * is awaited last. Columns read directly must exist, while optional ones are checked with
 * Columns.Contains and wrapped so a bad value skips only that field; any other failure stops the
 * load and shows the exception message in the status line.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2
{
    public partial class AddEmployeePage : UserControl, IThemeable
    {
        // ══════════════════════════════════════════
        // EDIT — load employee data
        // ══════════════════════════════════════════
        private async Task LoadEmployeeAsync()
        {
            try
            {
                // SELECT * — resilient if optional columns don't exist yet; each
                // optional field is read defensively below.
                string sql = @"SELECT * FROM employees WHERE emp_code = '" + (_emp_code ?? "").Replace("'", "''") + "'";

                // The query text above doubles each apostrophe in _emp_code, so a code such as A'1
                // is sent as 'A''1'.
                var dt = DatabaseHelper.ExecuteQuery(sql);
                // With no matching row the page is closed and nothing else runs; when several rows
                // match, only the first is used.
                if (dt.Rows.Count == 0) { ClosePage(); return; }

                var row = dt.Rows[0];
                // S returns the column text, or "" when the column is absent or DBNull, so its
                // callers need no Contains or null checks of their own.
                string S(string col) => row.Table.Columns.Contains(col) && row[col] != DBNull.Value ? row[col].ToString() ?? "" : "";

                // ── Personal ──
                txtEmpCode.Text       = row["emp_code"]?.ToString();
                // Columns read as row["name"] without Contains must exist: a missing one throws,
                // the outer catch reports it, and every field after it stays unfilled. Guarded
                // optional columns such as ee_no skip only themselves on failure.
                try { if (row.Table.Columns.Contains("ee_no")) txtEeNo.Text = row["ee_no"]?.ToString(); } catch { }
                txtFirstNameAr.Text   = row["first_name_ar"]?.ToString();
                txtSecondNameAr.Text  = row["second_name_ar"]?.ToString();
                txtThirdNameAr.Text   = row["third_name_ar"]?.ToString();
                txtLastNameAr.Text    = row["last_name_ar"]?.ToString();
                txtFirstNameEn.Text   = row["first_name_en"]?.ToString();
                txtSecondNameEn.Text  = row["second_name_en"]?.ToString();
                txtThirdNameEn.Text   = row["third_name_en"]?.ToString();
                txtLastNameEn.Text    = row["last_name_en"]?.ToString();

                // Only the exact value "F" selects the second item; any other non-null value
                // selects the first.
                if (row["gender"] != DBNull.Value)
                    cmbGender.SelectedIndex = row["gender"].ToString() == "F" ? 1 : 0;

                if (row["birth_date"] != DBNull.Value)
                    dpBirthDate.SelectedDate = Convert.ToDateTime(row["birth_date"]);

                // Id columns are converted to int before being assigned to SelectedValue; a null
                // id leaves the combo's current selection unchanged.
                if (row["marital_status_id"] != DBNull.Value)
                    cmbMaritalStatus.SelectedValue = Convert.ToInt32(row["marital_status_id"]);

                if (row["nationality_id"] != DBNull.Value)
                    cmbNationality.SelectedValue = Convert.ToInt32(row["nationality_id"]);

                if (row["blood_type_id"] != DBNull.Value)
                    cmbBloodType.SelectedValue = Convert.ToInt32(row["blood_type_id"]);

                if (row["shift_id"] != DBNull.Value)
                    cmbShift.SelectedValue = Convert.ToInt32(row["shift_id"]);

                txtNationalId.Text = row["national_id"]?.ToString();
                if (row["national_id_expiry"] != DBNull.Value)
                    dpNationalIdExpiry.SelectedDate = Convert.ToDateTime(row["national_id_expiry"]);

                txtPassportNo.Text = row["passport_no"]?.ToString();
                if (row["passport_expiry"] != DBNull.Value)
                    dpPassportExpiry.SelectedDate = Convert.ToDateTime(row["passport_expiry"]);
                try { if (row.Table.Columns.Contains("passport_issue_date") && row["passport_issue_date"] != DBNull.Value)
                    dpPassportIssueDate.SelectedDate = Convert.ToDateTime(row["passport_issue_date"]); } catch { }

                try { if (row.Table.Columns.Contains("visa_no")) txtVisaNo.Text = row["visa_no"]?.ToString(); } catch { }
                try { if (row.Table.Columns.Contains("sponsor_id") && row["sponsor_id"] != DBNull.Value) cmbSponsor.SelectedValue = Convert.ToInt32(row["sponsor_id"]); } catch { }
                try { if (row.Table.Columns.Contains("eid_wps")) txtEidWps.Text = row["eid_wps"]?.ToString(); } catch { }
                try { if (row.Table.Columns.Contains("profession_qid")) txtProfessionQid.Text = row["profession_qid"]?.ToString(); } catch { }
                try
                {
                    if (row.Table.Columns.Contains("labor_contract_type") && row["labor_contract_type"] != DBNull.Value)
                    {
                        string lct = row["labor_contract_type"].ToString() ?? "";
                        // Unlike the tag-based combos, the labor contract type is matched against
                        // each item's displayed Content text; no match leaves the selection as it
                        // was.
                        foreach (var it in cmbLaborContractType.Items) { if (it is ComboBoxItem ci && ci.Content?.ToString() == lct) { cmbLaborContractType.SelectedItem = ci; break; } }
                    }
                } catch { }
                try { if (row.Table.Columns.Contains("exit_permit")) txtExitPermit.Text = row["exit_permit"]?.ToString(); } catch { }
                try { if (row.Table.Columns.Contains("requires_exit_permit")) chkRequiresExitPermit.IsChecked = DatabaseHelper.ToBool(row["requires_exit_permit"]); } catch { }
                try { if (row.Table.Columns.Contains("passport_received")) chkPassportReceived.IsChecked = DatabaseHelper.ToBool(row["passport_received"]); } catch { }
                try { if (row.Table.Columns.Contains("passport_release_reason")) txtPassportReleaseReason.Text = row["passport_release_reason"]?.ToString(); } catch { }
                try { if (row.Table.Columns.Contains("passport_release_date") && row["passport_release_date"] != DBNull.Value) dpPassportReleaseDate.SelectedDate = Convert.ToDateTime(row["passport_release_date"]); } catch { }
                // Runs once the passport check box and release fields hold the loaded values, so
                // the visibility reflects them.
                try { UpdatePassportReleaseVisibility(); } catch { }
                try { if (row.Table.Columns.Contains("is_stamp_holder")) chkStampHolder.IsChecked = DatabaseHelper.ToBool(row["is_stamp_holder"]); } catch { }
                try { if (row.Table.Columns.Contains("is_receipt_book_holder")) chkReceiptBook.IsChecked = DatabaseHelper.ToBool(row["is_receipt_book_holder"]); } catch { }
                // An absent allow_any_site column sets the box to false rather than leaving it
                // untouched, unlike the other guarded check boxes.
                try { chkAnySite.IsChecked = row.Table.Columns.Contains("allow_any_site") && DatabaseHelper.ToBool(row["allow_any_site"]); } catch { }
                try { if (row.Table.Columns.Contains("passport_action_remark")) txtPassportActionRemark.Text = row["passport_action_remark"]?.ToString(); } catch { }
                try { if (row.Table.Columns.Contains("health_card_no")) txtHealthCardNo.Text = row["health_card_no"]?.ToString(); } catch { }
                try { if (row.Table.Columns.Contains("health_card_expiry") && row["health_card_expiry"] != DBNull.Value) dpHealthCardExpiry.SelectedDate = Convert.ToDateTime(row["health_card_expiry"]); } catch { }
                try { if (row.Table.Columns.Contains("insurance")) txtInsurance.Text = row["insurance"]?.ToString(); } catch { }
                try { if (row.Table.Columns.Contains("prof_license_no")) txtProfLicenseNo.Text = row["prof_license_no"]?.ToString(); } catch { }
                try { if (row.Table.Columns.Contains("prof_license_expiry") && row["prof_license_expiry"] != DBNull.Value) dpProfLicenseExpiry.SelectedDate = Convert.ToDateTime(row["prof_license_expiry"]); } catch { }
                try { if (row.Table.Columns.Contains("visa_cancel_date") && row["visa_cancel_date"] != DBNull.Value) dpVisaCancelDate.SelectedDate = Convert.ToDateTime(row["visa_cancel_date"]); } catch { }

                // ── Contact ──
                txtPhone.Text        = row["phone"]?.ToString();
                txtMobile.Text       = row["mobile"]?.ToString();
                txtEmail.Text        = row["email"]?.ToString();
                txtPersonalEmail.Text = row["personal_email"]?.ToString();
                txtAddress.Text      = row["address"]?.ToString();

                if (row["country"] != DBNull.Value)
                {
                    cmbCountry.SelectedValue = Convert.ToInt32(row["country"]);
                    // Ensure cities load
                    Dispatcher.BeginInvoke(new Action(() => { LoadCities(); SelectCity(row); }), System.Windows.Threading.DispatcherPriority.Background);
                }
                // law_country and the following tag-keyed fields are optional: each is applied
                // only when its column exists and is non-null.
                if (row.Table.Columns.Contains("law_country") && row["law_country"] != DBNull.Value)
                    SetComboByTag(cmbLawCountry, row["law_country"].ToString() ?? "");
                if (row.Table.Columns.Contains("worker_category") && row["worker_category"] != DBNull.Value)
                    SetComboByTag(cmbWorkerCategory, row["worker_category"].ToString() ?? "");
                if (row.Table.Columns.Contains("employment_type") && row["employment_type"] != DBNull.Value)
                    SetComboByTag(cmbEmploymentType, row["employment_type"].ToString() ?? "");
                if (row.Table.Columns.Contains("ticket_status") && row["ticket_status"] != DBNull.Value)
                    SetComboByTag(cmbTicketStatus, row["ticket_status"].ToString() ?? "");
                if (row.Table.Columns.Contains("family_status") && row["family_status"] != DBNull.Value)
                    SetComboByTag(cmbFamilyStatus, row["family_status"].ToString() ?? "");
                txtTicketSector.Text = S("ticket_sector");
                // A stored 0 shows as an empty box; any other text is shown as is.
                txtFamilyTickets.Text = S("family_tickets_year") switch { "0" => "", string s => s };
                string carVal = S("company_car").ToLowerInvariant();
                // Only "1" or "true" in any letter case counts as yes; an absent column gives ""
                // and leaves the box unchecked.
                chkCompanyCar.IsChecked = carVal == "1" || carVal == "true";
                cmbParentLocation.Text = S("parent_location");
                // The code passed here comes from the row itself, not from the text box.
                ShowCompanyVehicle(S("emp_code"));

                // ── خط الاعتماد ── القيمة القديمة "Site" تُعامل كقيمة فارغة
                string routeVal = (row.Table.Columns.Contains("approval_route") && row["approval_route"] != DBNull.Value)
                    ? row["approval_route"].ToString() ?? "" : "";
                if (routeVal == "Site") routeVal = "";
                // An empty route makes SetComboByTag return early, so the combo keeps whatever
                // selection it had.
                SetComboByTag(cmbApprovalRoute, routeVal);
                if (row.Table.Columns.Contains("accommodation_type") && row["accommodation_type"] != DBNull.Value)
                    SetComboByTag(cmbAccommodationType, row["accommodation_type"].ToString() ?? "");
                if (row.Table.Columns.Contains("accommodation_location") && row["accommodation_location"] != DBNull.Value)
                    cmbAccommodationLocation.Text = row["accommodation_location"].ToString() ?? "";
                // Decimals show at most two fractional digits, e.g. 30.50 becomes "30.5" and 21.00
                // becomes "21".
                try { if (row.Table.Columns.Contains("eos_days_year") && row["eos_days_year"] != DBNull.Value)
                    txtEosDaysYear.Text = Convert.ToDecimal(row["eos_days_year"]).ToString("0.##"); } catch { }
                try { if (row.Table.Columns.Contains("leave_days_year") && row["leave_days_year"] != DBNull.Value)
                    txtLeaveDaysYear.Text = Convert.ToDecimal(row["leave_days_year"]).ToString("0.##"); } catch { }

                // ── Employment ──
                if (row["dept_id"] != DBNull.Value)
                    cmbDepartment.SelectedValue = Convert.ToInt32(row["dept_id"]);

                // _suppressJobLink is raised only around the job title assignment and lowered
                // right after, so it covers just the selection change that assignment causes.
                _suppressJobLink = true;
                if (row["job_title_id"] != DBNull.Value)
                    cmbJobTitle.SelectedValue = Convert.ToInt32(row["job_title_id"]);
                _suppressJobLink = false;

                if (row["job_grade_id"] != DBNull.Value)
                    cmbJobGrade.SelectedValue = Convert.ToInt32(row["job_grade_id"]);
                if (row["manager_id"] != DBNull.Value)
                    cmbManager.SelectedValue = row["manager_id"];

                if (row["hire_date"] != DBNull.Value)
                    dpHireDate.SelectedDate   = Convert.ToDateTime(row["hire_date"]);
                if (row["probation_end_date"] != DBNull.Value)
                    dpProbationEnd.SelectedDate = Convert.ToDateTime(row["probation_end_date"]);
                if (row["contract_start"] != DBNull.Value)
                    dpContractStart.SelectedDate = Convert.ToDateTime(row["contract_start"]);
                if (row["contract_end"] != DBNull.Value)
                    dpContractEnd.SelectedDate   = Convert.ToDateTime(row["contract_end"]);

                if (row["qualification_id"] != DBNull.Value)
                    cmbQualification.SelectedValue = Convert.ToInt32(row["qualification_id"]);

                txtSpecialization.Text = row["specialization"]?.ToString();
                txtUniversity.Text     = row["university"]?.ToString();

                // contract_type, currency_code and payment_method must exist as columns, but a
                // null value simply leaves its combo unchanged through SetComboByTag.
                SetComboByTag(cmbContractType, row["contract_type"]?.ToString());
                SetStatusCombo(row);
                // The status is kept as stored, before SetStatusCombo normalises it.
                _originalEmpStatus = row["emp_status"]?.ToString() ?? "";

                // Religion
                var rel = row["religion"]?.ToString() ?? "";
                // Only the exact texts "Christian" and "Other" pick items 1 and 2; null, empty or
                // any other value picks item 0.
                if (rel == "Christian") cmbReligion.SelectedIndex = 1;
                else if (rel == "Other")     cmbReligion.SelectedIndex = 2;
                else cmbReligion.SelectedIndex = 0;

                // ── Salary ──
                txtBasicSalary.Text = row["basic_salary"]?.ToString();
                // _lastGradeSalary is read back from the text box just filled, so this must follow
                // the basic salary assignment.
                _lastGradeSalary    = ReadBasicSalary();
                LoadGrandTotalSalary();
                SetComboByTag(cmbCurrency, row["currency_code"]?.ToString());
                SetComboByTag(cmbPaymentMethod, row["payment_method"]?.ToString());
                txtActivationCode.Text = row["app_activation_code"]?.ToString() ?? "";
                if (row["app_activation_expiry"] != DBNull.Value)
                {
                    var exp = Convert.ToDateTime(row["app_activation_expiry"]);
                    txtActivationExpiry.Text = exp.ToString("yyyy-MM-dd HH:mm");
                    // An expiry earlier than the local current time is shown in red; a later one
                    // keeps the default colour.
                    if (exp < DateTime.Now) txtActivationExpiry.Foreground = ToBrush("#EF4444");
                }

                // ── Bank (per-employee fields) ──
                txtBankAccount.Text  = row["bank_account_no"]?.ToString();
                txtIBAN.Text         = row["iban"]?.ToString();
                txtSocialInsurance.Text = row["social_insurance_no"]?.ToString();
                cmbBankId.Text    = row["emp_bank_name"]?.ToString() ?? "";
                // emp_bank_name goes into the bank combo's editable text rather than selecting an
                // item.
                txtBankShort.Text = row["bank_short_name"]?.ToString() ?? "";

                if (row["transfer_bank_id"] != DBNull.Value)
                    cmbTransferBank.SelectedValue = Convert.ToInt32(row["transfer_bank_id"]);

                if (row["subsidiary_id"] != DBNull.Value)
                    cmbSubsidiary.SelectedValue = row["subsidiary_id"];

                LoadCurrentProject();

                // ── Extra ──
                txtNotes.Text = row["notes"]?.ToString();

                // Load photo — prefer local, else download through the file cache
                var photoVal = row["photo_path"]?.ToString() ?? "";
                // An empty photo_path leaves _photoPath and the current image untouched.
                if (!string.IsNullOrEmpty(photoVal))
                {
                    _photoPath = photoVal;
                    // A path that exists on this machine is read directly; otherwise the value is
                    // handed to FileCacheService to fetch. A failure in either branch is
                    // swallowed, leaving _photoPath set but no image loaded.
                    if (File.Exists(photoVal))
                    {
                        try { _selectedPhoto = File.ReadAllBytes(photoVal); LoadPhotoFromBytes(_selectedPhoto); }
                        catch { }
                    }
                    else
                    {
                        try
                        {
                            var cache = new FileCacheService();
                            var bytes = await cache.GetOrDownloadAsync(photoVal);
                            _selectedPhoto = bytes;
                            LoadPhotoFromBytes(_selectedPhoto);
                        }
                        catch { }
                    }
                }

                // Headers
                txtPageTitle.Text    = _language == 0 ? "تعديل بيانات الموظف" : "Edit Employee";
                // _language 0 selects the Arabic name and title; any other value selects English.
                var name = _language == 0 ? row["full_name_ar"]?.ToString() : row["full_name_en"]?.ToString();
                txtPageSubtitle.Text = name ?? "";

                // ── Fetch current device_id from server ──
                app_device_id = await FetchDeviceIdFromServerAsync(txtEmpCode.Text);

                // Success is reported only after the device id fetch returns; that fetch yields ""
                // instead of throwing, so it never reaches the catch below.
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex)
            {
                // Any unguarded failure, such as a missing required column or a bad conversion,
                // ends the load here with the exception text shown as an error.
                UpdateStatus(ex.Message, false);
            }
        }
        /// <summary>
        /// Replaces '/', '+', apostrophe and '#' with fixed text tokens and CRLF pairs with single
        /// spaces; for example "a/b+c" becomes "asdatebpdatec". A lone \r or \n is left as it is.
        /// </summary>
        private string EncodeSqlForGet(string sql)
        {
            return sql
                .Replace("/", "sdate")
                .Replace("+", "pdate")
                .Replace("'", "qdate")
                .Replace("\r\n", " ")
                .Replace("#", "malhyhushmalhy");
        }
        // ══════════════════════════════════════════
        // FETCH device_id من السيرفر
        // ══════════════════════════════════════════
        private async Task<string> FetchDeviceIdFromServerAsync(string empCode)
        {
            // Returns the employee's app_device_id, or "" when the server has none, the code
            // matches no row, or any step fails, since every exception is caught.
            try
            {
                const string _pgDatabase = "Work_Hub";
                const string _pgUser     = "user";
                const string _pgPass     = "user";

                // COALESCE turns a NULL device id into an empty string; the code is escaped by
                // doubling apostrophes as in LoadEmployeeAsync.
                string sql = "SELECT COALESCE(app_device_id, '')\n" +
                             "                       FROM employees\n" +
                             "                       WHERE   emp_code = '" + (empCode ?? "").Replace("'", "''") + "' \n" +
                             "                       LIMIT 1";

                // Whisper first, then the legacy GET if allowed.

                var (wOk, wHasRows, wRows, _wErr) = await Work_Hub.Helpers.WhisperClient.QueryAsync(
                    App.ServerUrl, sql, 1);

                // When the Whisper query succeeds its answer is final: the first row's f1 value is
                // returned, or "" if there are no rows, and the legacy path is not tried.
                if (wOk)
                {
                    if (wHasRows && wRows != null && wRows.Count > 0 &&
                        wRows[0].TryGetValue("f1", out var wVal))
                        return wVal;
                    return "";
                }

                // Whisper failed → legacy direct GET
                if (!Work_Hub.Helpers.WhisperClient.LegacyFallback) return "";
                string host = App.ServerUrl.Replace("https://", "").Replace("http://", "").TrimEnd('/');
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                string h = sql;
                // The SQL text goes into the URL path as is, together with the constant database
                // and user values, the host and a trailing 1.
                var url = $"{App.ServerUrl}/mobile/Query2/{_pgDatabase}/{_pgUser}/{_pgPass}/{host}/{h}/1";
                var response = await client.GetAsync(url);
                // A non-success status code yields "" rather than an exception.
                if (!response.IsSuccessStatusCode) return "";

                var json = await response.Content.ReadAsStringAsync();
                var doc  = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(json);
                // The reply must be a JSON array, or EnumerateArray throws and the catch returns
                // "". Only the first element carrying acc1 is used, and a literal "false" is read
                // as no device id.
                foreach (var row in doc.EnumerateArray())
                {
                    if (row.TryGetProperty("acc1", out var val))
                    {
                        var v = val.GetString() ?? "";
                        if (v == "false") return "";
                        return v;
                    }
                }
                // An empty array, or elements without acc1, give "".
                return "";
            }
            catch { return ""; }
        }
        // ══════════════════════════════════════════
        // STATUS COMBO — OJT
        // ══════════════════════════════════════════
        private void SetStatusCombo(System.Data.DataRow row)
        {
            // ابحث عن emp_status في الـ Tag
            var status = (row["emp_status"]?.ToString() ?? "").Trim();

            // Inactive when is_active is stored as 0/false
            bool isInactive = false;
            // is_active of "0" or "false", ignoring case and surrounding spaces, marks the
            // employee inactive; an absent or null column counts as active.
            if (row.Table.Columns.Contains("is_active") && row["is_active"] != DBNull.Value)
            {
                string flag = (row["is_active"].ToString() ?? "").Trim().ToLowerInvariant();
                isInactive = flag == "0" || flag == "false";
            }

            // Normalise lowercase/spaced values stored by other flows (Resignation / Death / OnLeave)
            // to the canonical tag so the combo shows the right selection.
            string NormalizeStatus(string raw)
            {
                // Matching ignores case, so "Dead" and "DEATH" both become "Deceased"; unknown
                // values pass through unchanged.
                switch (raw.ToLowerInvariant())
                {
                    case "resigned":                        return "Resignation";
                    case "dead":        case "death":      return "Deceased";
                    case "dismissed":                       return "Dismissal";
                    case "retired":                         return "Retirement";
                    case "onleave":     case "on leave":   return "OnLeave";
                    default:                               return raw;
                }
            }
            // For example, emp_status "on leave" with is_active 0 normalises to "OnLeave" and is
            // then forced to "Terminated" by the check below.
            status = NormalizeStatus(status);

            // Inactive (is_active false) must NEVER show as Active/OnLeave
            if (isInactive && (string.IsNullOrEmpty(status)
                              || string.Equals(status, "Active", StringComparison.OrdinalIgnoreCase)
                              || string.Equals(status, "OnLeave", StringComparison.OrdinalIgnoreCase)))
                status = "Terminated";

            // إذا ما في قيمة — خليه Active (الافتراضي)
            if (string.IsNullOrEmpty(status)) return;

            // حاول تلاقي الـ item مع نفس الـ Tag
            foreach (var it in cmbStatus.Items)
            {
                // Tags are compared ignoring case, and the first matching item is selected.
                if (it is ComboBoxItem item && string.Equals(item.Tag?.ToString(), status, StringComparison.OrdinalIgnoreCase))
                {
                    cmbStatus.SelectedItem = item;
                    return;
                }
            }

            // ما وجدناها — أضفها ديناميكياً
            string statusContent = status.ToLowerInvariant() switch
            {
                "cancelled" or "canceled" => _language == 0 ? "ملغى (Cancelled)" : "Cancelled",
                _ => status
            };
            // With no matching tag, a new item is added and selected so the stored status is still
            // shown. Cancelled or canceled gets a fixed label; any other status shows its own
            // text. A later load finds this item by its tag, so it is not added twice.
            var extra = new ComboBoxItem { Content = statusContent, Tag = status };
            cmbStatus.Items.Add(extra);
            cmbStatus.SelectedItem = extra;
        }

        // helper لتحديد ComboBox عن طريق Tag
        private void SetComboByTag(System.Windows.Controls.ComboBox cmb, string tag)
        {
            // A null or empty tag leaves the combo as it is.
            if (string.IsNullOrEmpty(tag)) return;
            for (int i = 0; i < cmb.Items.Count; i++)
            {
                // Comparison is exact and case-sensitive, unlike SetStatusCombo. Items that are
                // not ComboBoxItem are skipped, and no match leaves the selection unchanged.
                if ((cmb.Items[i] as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() == tag)
                { cmb.SelectedIndex = i; return; }
            }
        }
    }
}
