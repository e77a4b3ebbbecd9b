/*
 * Shows one employee's full profile in a tabbed WPF page, read-only except for the leave-history
 * grid. The constructor takes the employee code, language, theme and permissions. Page_Loaded then
 * calls LoadProfile, which runs a single joined query into _empRow. The Populate methods and the
 * Val/DateVal helpers read only that row. Career, documents and emergency contacts query their own
 * tables on each load. Leave history, increments/allowances and declaration templates load only
 * when their panel is visible, or when Tab_Checked switches to it. Leave-history edits and deletes
 * are written back with SQL and also passed to SyncService. The search popup and the Enter key
 * change _empId and reload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Win32;
using Reports;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Windows;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2
{
    public partial class EmployeeProfilePage : UserControl, IThemeable
    {
        /// <summary>
        /// Interface language for the whole page. 0 selects Arabic labels and Arabic name columns
        /// (aname, full_name_ar). Any other value selects English. It is copied from App.Language
        /// once, in the constructor.
        /// </summary>
        private int _language = 0;
        /// <summary>
        /// Current theme. It starts from App.IsDarkMode, is updated by ApplyTheme, and is passed on
        /// to the print preview window so that window matches the page.
        /// </summary>
        private bool _isDarkMode = false;
        /// <summary>
        /// Employee code as text; "0" means no employee is loaded. Every query embeds it after
        /// doubling single quotes. The search popup, the Enter key and the constructor argument all
        /// replace it before LoadProfile runs.
        /// </summary>
        private string _empId = "0";
        /// <summary>
        /// The single row returned by LoadProfile's joined query. It stays null until a profile
        /// loads. While it is null, the Populate methods return at once and Val/DateVal return
        /// their fallbacks.
        /// </summary>
        private DataRow _empRow;

        /// <summary>
        /// Built only when App.dbConns is non-empty and construction does not throw. When it is
        /// null, the leave-history delete and edit handlers still write to the database but skip
        /// change tracking.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Cached answer to whether the company-transfer button can apply. It is null until the
        /// first UpdateSubTransferButton call. That call computes it once, and the cached value is
        /// reused for every later profile shown on this page.
        /// </summary>
        private bool? _multiSub;

        /// <summary>
        /// Order matters here. The sync service is created before the permission check, so it
        /// exists even when access is denied. Everything after the check (search wiring, language,
        /// theme, Loaded handlers) runs only for permitted users.
        /// </summary>
        public EmployeeProfilePage(string empId = "0")
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _empId = empId;
            // Any exception while creating the sync service is swallowed, so the page still opens
            // without change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) { _syncService = new SyncService(App.dbConns); } } catch { }

            // If RequireAccess returns false the constructor stops here. No Loaded handler is
            // attached, so no profile is ever loaded, and labels keep their XAML defaults.
            if (!Services.PermissionGate.RequireAccess(this, "employees", "EmployeeProfileForm")) return;
            searchEmployee.Language = _language;
            searchEmployee.ItemSelected += searchEmployee_ItemSelected;
            // With HideAmounts set, only the two tabs are hidden. PopulateSalaryTab and the lazy
            // loaders still run, but their panels cannot be reached through these tab buttons.
            if (Services.PermissionGate.HideAmounts)
            {
                // بلا صلاحية الرواتب — نُخفي تبويبات الراتب والعلاوات
                tabSalary.Visibility = Visibility.Collapsed;
                tabIncrements.Visibility = Visibility.Collapsed;
            }
            // Labels and theme are applied before the Loaded handlers are attached, so the first
            // LoadProfile writes into already localized and themed controls.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            Loaded += Page_Loaded;
            // Button permissions are applied on Loaded, when the visual tree with all buttons
            // exists. The handler is attached after Page_Loaded, so it runs after the first
            // profile load.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "employees", "EmployeeProfileForm");
        }

        /// <summary>
        /// Puts the cursor in the code box so Enter/Escape work at once. A profile loads only when
        /// a real code was passed to the constructor; with the default "0" the page waits for a
        /// search.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmpCode.Focus();
            if (_empId != "0") LoadProfile();
        }

        #region Load Profile

        /// <summary>
        /// Central refresh, called on Loaded, on Enter in the code box and on search selection. It
        /// reloads every always-visible section for the current _empId, and reloads the lazy
        /// sections only if their panel is currently shown.
        /// </summary>
        private void LoadProfile()
        {
            // Called before the query, so the transfer button reflects the new _empId even if the
            // profile query later throws.
            UpdateSubTransferButton();
            try
            {
                // Lookup tables share aname/ename columns, so one variable picks the language for
                // every joined name. The manager join below uses the employees
                // full_name_ar/full_name_en columns instead.
                string nameCol = _language == 0 ? "aname" : "ename";
                // Quotes are doubled so the code stays inside the SQL string literal. A null
                // _empId is treated as an empty string.
                string idSafe = (_empId ?? "").Replace("'", "''");
                // Every lookup is a LEFT JOIN, so the employee row is returned even when a code
                // has no match. The joined name then comes back as DBNull, and Val shows the
                // fallback dash. The manager is found by matching another employee's emp_code to
                // manager_id.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.*,
                           d.{nameCol} as dept_name,
                           j.{nameCol} as job_title_name,
                           ISNULL(j.requires_passport_or_exit, 0) as job_requires_passport_or_exit,
                           g.{nameCol} as grade_name,
                           q.{nameCol} as qual_name,
                           n.{nameCol} as nationality_name,
                           ms.{nameCol} as marital_name,
                           bt.{nameCol} as blood_name,
                           mgr.full_name_{(_language == 0 ? "ar" : "en")} as manager_name,
                           sub.{nameCol} as subsidiary_name
                    FROM employees e
                    LEFT JOIN departments d ON e.dept_id = d.code
                    LEFT JOIN job_titles j ON e.job_title_id = j.code
                    LEFT JOIN job_grades g ON e.job_grade_id = g.code
                    LEFT JOIN qualifications q ON e.qualification_id = q.code
                    LEFT JOIN nationalities n ON e.nationality_id = n.code
                    LEFT JOIN marital_status ms ON e.marital_status_id = ms.code
                    LEFT JOIN blood_types bt ON e.blood_type_id = bt.code
                    LEFT JOIN employees mgr ON mgr.emp_code = e.manager_id
                    LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code
                    WHERE e.emp_code = '{idSafe}'");

                // An unknown code closes the page entirely (see ClosePage) rather than showing
                // empty fields; the rest of LoadProfile does not run.
                if (dt.Rows.Count == 0) { ClosePage(); return; }
                _empRow = dt.Rows[0];

                // _empRow must be assigned before these calls, because each one reads it through
                // Val/DateVal. The banner check runs right after the header so the alert appears
                // with the name.
                PopulateHeader();
                CheckPassportAlert();
                PopulatePersonalTab();
                PopulateWorkTab();
                PopulateSalaryTab();
                // Career, documents and emergency contacts query by _empId directly and do not
                // depend on _empRow.
                LoadCareerTimeline();
                LoadDocuments();
                LoadEmergencyContacts();
                // Lazy tabs reload only when visible. Hidden ones are refreshed later by
                // Tab_Checked when the user opens them, so a hidden tab never shows data from a
                // previous employee.
                if (pnlLeaveHistory.Visibility == Visibility.Visible) LoadLeaveHistory();
                if (pnlIncrements.Visibility == Visibility.Visible) { LoadAllowances(); LoadIncrements(); }
                if (pnlRequests.Visibility == Visibility.Visible) LoadTemplates();
                // Reached only when no step above threw. Any exception jumps to the catch, which
                // shows the message in the status bar. Sections filled before the failure keep
                // their new values.
                UpdateStatus(_language == 0 ? "تم تحميل الملف الشخصي" : "Profile loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #region Passport Alert

        /// <summary>
        /// Shows a blinking banner when the employee row has requires_exit_permit set, or when the
        /// job requires passport/exit handling and passport_received is false. Each flag counts as
        /// false when its column is missing. Example: job flag true and passport received, with no
        /// exit permit flag, leaves the banner hidden. The same job flag with the passport not
        /// received shows it.
        /// </summary>
        private void CheckPassportAlert()
        {
            try
            {
                if (_empRow == null) return;
                bool requires = _empRow.Table.Columns.Contains("requires_exit_permit")
                                && DatabaseHelper.ToBool(_empRow["requires_exit_permit"], false);
                bool jobRequires = _empRow.Table.Columns.Contains("job_requires_passport_or_exit")
                                   && DatabaseHelper.ToBool(_empRow["job_requires_passport_or_exit"], false);
                bool received = _empRow.Table.Columns.Contains("passport_received")
                                && DatabaseHelper.ToBool(_empRow["passport_received"], false);
                if (requires || (jobRequires && !received))
                {
                    bannerPassportAlert.Visibility = Visibility.Visible;
                    // Opacity goes from 1.0 to 0.35 in 0.6 s and back again (AutoReverse), so one
                    // full blink takes 1.2 s and repeats until removed.
                    var blink = new DoubleAnimation
                    {
                        From = 1.0, To = 0.35,
                        Duration = TimeSpan.FromSeconds(0.6),
                        AutoReverse = true,
                        RepeatBehavior = RepeatBehavior.Forever
                    };
                    bannerPassportAlert.BeginAnimation(OpacityProperty, blink);
                }
                else
                {
                    // Passing null removes any blink animation left from a previous employee, so
                    // the banner's opacity returns to its base value before it is collapsed.
                    bannerPassportAlert.BeginAnimation(OpacityProperty, null);
                    bannerPassportAlert.Visibility = Visibility.Collapsed;
                }
            }
            catch { }
        }

        #endregion

        /// <summary>
        /// Fills the header strip: name, job, department, formatted code, photo or initial, and a
        /// colored status badge. Missing values show a dash, so the header never keeps text from a
        /// previously loaded employee.
        /// </summary>
        private void PopulateHeader()
        {
            if (_empRow == null) return;
            // The variable holds whichever full name matches the interface language. An empty name
            // in that language shows a dash; there is no fallback to the other language.
            string arName = _language == 0 ? Val("full_name_ar", "") : Val("full_name_en", "");
            txtEmployeeName.Text = !string.IsNullOrEmpty(arName) ? arName : "—";
            txtJobTitle.Text = Val("job_title_name", "—");
            txtDepartment.Text = Val("dept_name", "—");
            // When emp_code is missing, the placeholder "EMP-00000" is formatted instead.
            // BtnEdit_Click and the Enter handler treat that text as meaning no employee is
            // loaded.
            txtEmpCode.Text = Helpers.EmpNoDisplay.Display(Val("emp_code", "EMP-00000"));

            string firstName = Val("first_name_ar", "");
            // The initial always comes from the Arabic first name, whatever the interface
            // language. When that name is empty, a fixed Arabic letter is shown.
            txtPhotoInitials.Text = !string.IsNullOrEmpty(firstName) ? firstName.Substring(0, 1) : "م";

            // Reset and load photo
            imgProfilePhoto.Source = null;
            // The image is cleared before the asynchronous load starts, so a previous employee's
            // photo never stays visible while the new one downloads or when it fails to load.
            string photoPath = Val("photo_path", "");
            // Fire-and-forget: the task is discarded, so header population does not wait.
            // LoadProfilePhotoAsync catches its own exceptions, so none escape unobserved.
            if (!string.IsNullOrEmpty(photoPath)) _ = LoadProfilePhotoAsync(photoPath);

            // Status badge
            string status = Val("emp_status", "Active");
            // The badge text comes from GetStatusDisplay, which knows more codes than this switch.
            // Codes such as "Dismissal" or "Retirement" get translated text but the grey default
            // colors.
            string statusText = GetStatusDisplay(status);
            txtStatusBadge.Text = statusText;
            switch (status)
            {
                case "Active":
                    badgeStatus.Background = ToBrush("#DCFCE7");
                    txtStatusBadge.Foreground = ToBrush("#166534");
                    break;
                case "OnLeave":
                    badgeStatus.Background = ToBrush("#FEF3C7");
                    txtStatusBadge.Foreground = ToBrush("#92400E");
                    break;
                case "Suspended":
                    badgeStatus.Background = ToBrush("#FFE4E6");
                    txtStatusBadge.Foreground = ToBrush("#9F1239");
                    break;
                case "Terminated":
                    badgeStatus.Background = ToBrush("#FEE2E2");
                    txtStatusBadge.Foreground = ToBrush("#991B1B");
                    break;
                case "Resigned":
                    badgeStatus.Background = ToBrush("#F3E8FF");
                    txtStatusBadge.Foreground = ToBrush("#6B21A8");
                    break;
                default:
                    badgeStatus.Background = ToBrush("#F1F5F9");
                    txtStatusBadge.Foreground = ToBrush("#64748B");
                    break;
            }
        }

        /// <summary>
        /// Resolves the photo as a local file first. If the path does not exist locally, it is
        /// treated as a key for FileCacheService.GetOrDownloadAsync. A null or empty byte array
        /// leaves the initials showing. Any error is swallowed for the same result.
        /// </summary>
        private async System.Threading.Tasks.Task LoadProfilePhotoAsync(string photoPath)
        {
            try
            {
                byte[]? bytes = null;
                if (File.Exists(photoPath))
                {
                    bytes = File.ReadAllBytes(photoPath);
                }
                else
                {
                    var cache = new FileCacheService(null);
                    bytes = await cache.GetOrDownloadAsync(photoPath);
                }

                if (bytes == null || bytes.Length == 0) return;

                // CacheOption OnLoad makes EndInit decode the whole stream at once, so the bitmap
                // stays valid after the using block disposes the MemoryStream.
                using var ms = new MemoryStream(bytes);
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = ms;
                bmp.EndInit();
                // When started from PopulateHeader on the UI thread, the await resumes on that
                // thread, so setting the image here is allowed. A slow download can still finish
                // after another employee was loaded.
                imgProfilePhoto.Source = bmp;
                imgProfilePhoto.Visibility = Visibility.Visible;
            }
            catch { }
        }

        /// <summary>
        /// Fills the personal tab from _empRow: names, gender, birth date with age, identity
        /// documents, contacts and address. Every field falls back to a dash or an empty string.
        /// </summary>
        private void PopulatePersonalTab()
        {
            if (_empRow == null) return;
            txtFullNameAr.Text = Val("full_name_ar", "—");
            txtFullNameEn.Text = Val("full_name_en", "—");
            string gender = Val("gender", "");
            // Only the codes "M" and "F" are translated; any other gender value, including empty,
            // shows a dash.
            txtGender.Text = gender == "M" ? (_language == 0 ? "ذكر" : "Male") : gender == "F" ? (_language == 0 ? "أنثى" : "Female") : "—";

            if (_empRow["birth_date"] != DBNull.Value)
            {
                DateTime bd = Convert.ToDateTime(_empRow["birth_date"]);
                txtBirthDate.Text = bd.ToString("yyyy-MM-dd");
                // Age starts as the year difference and drops by one if this year's birthday has
                // not come yet. Example: born 1990-08-31, viewed on 2024-05-01. The difference is
                // 34, but 1990-08-31 is later than 1990-05-01, so the age is 33.
                int age = DateTime.Today.Year - bd.Year;
                if (bd.Date > DateTime.Today.AddYears(-age)) age--;
                txtAge.Text = $"({age} {(_language == 0 ? "سنة" : "yrs")})";
            }
            else { txtBirthDate.Text = "—"; txtAge.Text = ""; }

            txtMaritalStatus.Text = Val("marital_name", "—");
            txtNationality.Text = Val("nationality_name", "—");
            txtReligion.Text = GetReligionDisplay(Val("religion", ""));
            txtBloodType.Text = Val("blood_name", "—");
            txtNationalId.Text = Val("national_id", "—");
            txtNidExpiry.Text = DateVal("national_id_expiry");
            txtPassportNo.Text = Val("passport_no", "—");
            txtPassportExpiry.Text = DateVal("passport_expiry");
            txtPhone.Text = Val("phone", "—");
            txtMobile.Text = Val("mobile", "—");
            txtEmail.Text = Val("email", "—");
            txtPersonalEmail.Text = Val("personal_email", "—");
            string city = Val("city", ""), country = Val("country", "");
            // The city and country are joined with " / " only when both exist. Examples: "Doha"
            // and "" give "Doha"; "Doha" and "Qatar" give "Doha / Qatar"; both empty give a dash.
            txtCityCountry.Text = !string.IsNullOrEmpty(city) || !string.IsNullOrEmpty(country) ? city + (!string.IsNullOrEmpty(city) && !string.IsNullOrEmpty(country) ? " / " : "") + country : "—";
            txtAddress.Text = Val("address", "—");
        }

        /// <summary>
        /// Fills the work tab: subsidiary (shown only when named), organization, service length,
        /// contract, education, housing and travel entitlements, all from _empRow.
        /// </summary>
        private void PopulateWorkTab()
        {
            if (_empRow == null) return;
            // الشركة الفرعية (تظهر فقط إذا كانت للموظف شركة فرعية)
            string subName = Val("subsidiary_name", "");
            if (!string.IsNullOrEmpty(subName))
            {
                txtSubsidiary.Text = subName;
                spSubsidiaryProfile.Visibility = Visibility.Visible;
            }
            else spSubsidiaryProfile.Visibility = Visibility.Collapsed;
            txtDept.Text = Val("dept_name", "—");
            txtJobTitleVal.Text = Val("job_title_name", "—");
            txtGrade.Text = Val("grade_name", "—");
            txtManager.Text = Val("manager_name", "—");

            // Hire date & service
            if (_empRow["hire_date"] != DBNull.Value)
            {
                DateTime hd = Convert.ToDateTime(_empRow["hire_date"]);
                txtHireDate.Text = hd.ToString("yyyy-MM-dd");
                var svc = DateTime.Today - hd;
                // Service length uses average lengths: 365.25 days per year, then the remainder
                // divided by 30.44 days per month, both truncated. Example: 1000 days gives 2
                // years (2.74), leaving 269.5 days, which gives 8 months (8.85).
                int years = (int)(svc.TotalDays / 365.25);
                int months = (int)((svc.TotalDays % 365.25) / 30.44);
                txtServiceYears.Text = _language == 0 ? $"({years} سنة و {months} شهر)" : $"({years}y {months}m)";
            }
            else { txtHireDate.Text = "—"; txtServiceYears.Text = ""; }

            txtProbation.Text = DateVal("probation_end_date");
            txtContractType.Text = GetContractTypeDisplay(Val("contract_type", ""));
            string cs = DateVal("contract_start"), ce = DateVal("contract_end");
            // With no contract start the whole period shows a dash, even if an end date exists.
            // With a start but no end, it shows the start, an arrow and a dash.
            txtContractPeriod.Text = cs != "—" ? cs + " → " + ce : "—";
            txtQualification.Text = Val("qual_name", "—");
            txtSpecialization.Text = Val("specialization", "—");
            txtUniversity.Text = Val("university", "—");
            string empType = Val("employment_type", "");
            string accoType = Val("accommodation_type", "");
            // Empty codes show a dash. Otherwise EmployeeHousing turns the code into a label; the
            // boolean argument is true for Arabic.
            txtEmploymentType.Text = empType == "" ? "—" : EmployeeHousing.EmploymentLabel(empType, _language == 0);
            txtAccommodation.Text = accoType == "" ? "—" : EmployeeHousing.AccommodationLabel(accoType, _language == 0);
            txtAccommodationLoc.Text = Val("accommodation_location", "—");
            // التذاكر والوضع العائلي والسيارة
            bool ar = _language == 0;
            // Arabic maps None/OneYear/TwoYears to labels. English maps only the last two and
            // shows "None" as is. Any other code passes through unchanged in both languages.
            string tk = Val("ticket_status", ""); string ticketAr = tk == "None" ? "لا يوجد" : tk == "OneYear" ? "كل سنة" : tk == "TwoYears" ? "كل سنتين" : tk;
            string ticketEn = tk == "OneYear" ? "Every year" : tk == "TwoYears" ? "Every two years" : tk;
            string fs = Val("family_status", "");
            string fsAr = fs == "Single" ? "أعزب" : fs == "Family" ? "عائلي" : fs;
            // Shows "ticket / family", with a dash in any empty half, and a single dash only when
            // both values are empty. Example in English: ticket "OneYear" and empty family status
            // give "Every year / —".
            txtTicketFamily.Text = (ticketAr == "" && fsAr == "") ? "—" : (((ar ? ticketAr : ticketEn) == "" ? "—" : (ar ? ticketAr : ticketEn)) + " / " + ((ar ? fsAr : fs) == "" ? "—" : (ar ? fsAr : fs)));
            txtParentLocation.Text = Val("parent_location", "—");
            txtTicketSectorV.Text = Val("ticket_sector", "—");
            // Both an empty count and "0" show a dash, so a zero allowance is not shown as a
            // number.
            string ft = Val("family_tickets_year", ""); txtFamilyTicketsV.Text = (ft == "" || ft == "0") ? "—" : ft;
            // Only "1" or "true" (any case) mean a company car. Empty, null or any other text
            // shows No, never a dash.
            string car = Val("company_car", "").ToLowerInvariant(); txtCompanyCarV.Text = (car == "1" || car == "true") ? (ar ? "نعم" : "Yes") : (ar ? "لا" : "No");
        }

        /// <summary>
        /// Fills the salary tab. The basic salary comes from _empRow, and allowances are summed by
        /// a separate query. The shown gross is basic plus allowances, with a breakdown line that
        /// repeats both numbers.
        /// </summary>
        private void PopulateSalaryTab()
        {
            if (_empRow == null) return;
            // A null basic salary counts as 0, so the gross then equals the allowance total alone.
            decimal basic = _empRow["basic_salary"] != DBNull.Value ? Convert.ToDecimal(_empRow["basic_salary"]) : 0;
            txtSalaryAmount.Text = basic.ToString("N2");
            string currency = Val("currency_code", "QAR");
            // Four currency codes get local symbols. Any other code is shown as the code itself
            // with a leading space. With no currency, the code defaults to QAR.
            txtSalaryCurrency.Text = currency switch { "QAR" => " ر.ق", "AED" => " د.إ", "SAR" => " ر.س", "USD" => " $", _ => " " + currency };
            txtCurrency.Text = currency;
            string pm = Val("payment_method", "—");
            // Arabic translates the three known payment codes. English shows the stored code as
            // is, for example "BankTransfer".
            txtPayMethod.Text = _language == 0
                ? (pm == "BankTransfer" ? "تحويل بنكي" : pm == "Cash" ? "نقدي" : pm == "Cheque" ? "شيك" : pm)
                : pm;
            txtBankAccount.Text = Val("bank_account_no", "—");
            txtIBAN.Text = Val("iban", "—");
            txtSocialInsurance.Text = Val("social_insurance_no", "—");

            // البدلات النشطة باستثناء النوع 1
            decimal allowances = 0;
            try
            {
                // Sums allowance amounts, excluding allowance type 1. The flags are cast to
                // lowercase text so both bit 1 and "true" match. A null is_active counts as active
                // and a null is_deleted as not deleted. LoadAllowances excludes type 1 in the same
                // way.
                var aObj = DatabaseHelper.ExecuteScalar<object>(
                    @"SELECT ISNULL(SUM(amount),0) FROM employee_allowances
                    WHERE emp_id = N'" + (_empId ?? "").Replace("'", "''") + @"'
                      AND ISNULL(allowance_type_id,0) <> 1
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                // If the query fails or returns nothing, allowances stay 0 and the gross equals
                // the basic salary.
                if (aObj != null && aObj != DBNull.Value) allowances = Convert.ToDecimal(aObj);
            }
            catch { }
            // Example: basic 5000 and allowances 1500.50 give a gross of 6500.50, shown with two
            // decimals and the current culture's digit grouping.
            decimal gross = basic + allowances;
            txtGrossSalary.Text = gross.ToString("N2");
            // This copies the suffix set earlier in this method, so it must stay after the
            // currency line.
            txtGrossCurrency.Text = txtSalaryCurrency.Text;
            txtAllowancesBreakdown.Text = _language == 0
                ? $"الأساسي {basic:N2} + بدلات {allowances:N2}"
                : $"Basic {basic:N2} + Allowances {allowances:N2}";
        }

        /// <summary>
        /// Builds one mixed timeline from four tables: promotions, awards, warnings and transfers.
        /// All four are queried, merged into a tuple list, sorted newest first across all sources,
        /// and drawn as colored cards. The panel is cleared first, so reloading for another
        /// employee does not append to old cards.
        /// </summary>
        private void LoadCareerTimeline()
        {
            pnlTimeline.Children.Clear();
            try
            {
                string idSafe = (_empId ?? "").Replace("'", "''");
                // Promotions join job_titles on Id, while transfers join departments on code. Both
                // always read the Arabic aname column, whatever the interface language.
                var data = DatabaseHelper.ExecuteQuery($@"SELECT p.*, oj.aname as old_job, nj.aname as new_job FROM promotions p LEFT JOIN job_titles oj ON p.old_job_title_id = oj.Id LEFT JOIN job_titles nj ON p.new_job_title_id = nj.Id WHERE p.emp_id = '{idSafe}' ORDER BY p.promo_date DESC");
                var aw_ = DatabaseHelper.ExecuteQuery($@"SELECT * FROM awards WHERE emp_id = '{idSafe}' ORDER BY award_date DESC");
                var wa_ = DatabaseHelper.ExecuteQuery($@"SELECT * FROM warnings WHERE emp_id = '{idSafe}' ORDER BY warning_date DESC");
                var tr_ = DatabaseHelper.ExecuteQuery($@"SELECT t.*, od.aname as old_dept, nd.aname as new_dept FROM transfers t LEFT JOIN departments od ON t.old_dept_id = od.code LEFT JOIN departments nd ON t.new_dept_id = nd.code WHERE t.emp_id = '{idSafe}' ORDER BY t.transfer_date DESC");

                var items = new List<(DateTime date, string icon, string color, string title, string detail)>();
                // A null date becomes DateTime.MinValue. That puts the item last in the descending
                // sort and shows an empty date on its card.
                foreach (DataRow r in data.Rows) items.Add((r["promo_date"] != DBNull.Value ? Convert.ToDateTime(r["promo_date"]) : DateTime.MinValue, "🏆", "#22C55E", _language == 0 ? "ترقية" : "Promotion", $"{r["old_job"]} → {r["new_job"]}"));
                foreach (DataRow r in aw_.Rows) items.Add((r["award_date"] != DBNull.Value ? Convert.ToDateTime(r["award_date"]) : DateTime.MinValue, "⭐", "#F59E0B", _language == 0 ? "مكافأة" : "Award", r["award_name"]?.ToString() ?? ""));
                foreach (DataRow r in wa_.Rows) items.Add((r["warning_date"] != DBNull.Value ? Convert.ToDateTime(r["warning_date"]) : DateTime.MinValue, "⚠️", "#EF4444", _language == 0 ? "إنذار" : "Warning", r["subject"]?.ToString() ?? ""));
                foreach (DataRow r in tr_.Rows) items.Add((r["transfer_date"] != DBNull.Value ? Convert.ToDateTime(r["transfer_date"]) : DateTime.MinValue, "🔄", "#3B82F6", _language == 0 ? "نقل" : "Transfer", $"{r["old_dept"]} → {r["new_dept"]}"));

                // With no items the placeholder shows and no cards are built. The panel was
                // already cleared above.
                if (items.Count == 0) { txtNoCareer.Visibility = Visibility.Visible; return; }
                txtNoCareer.Visibility = Visibility.Collapsed;

                // OrderByDescending is stable, so items with equal dates keep insertion order:
                // promotions, then awards, warnings and transfers.
                foreach (var item in items.OrderByDescending(i => i.date))
                {
                    var card = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(10), Padding = new Thickness(15), Margin = new Thickness(0, 0, 0, 10), BorderBrush = ToBrush("#E2E8F0"), BorderThickness = new Thickness(0) };
                    var grid = new Grid();
                    // Four columns: a 4-px colored bar, a 12-px gap, the stretching text block,
                    // and an auto-width date on the far side.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    // The negative margin cancels the card's 15-px left padding and 5 px top and
                    // bottom, so the colored bar reaches the card's edge.
                    var bar = new Border { Background = ToBrush(item.color), Width = 4, CornerRadius = new CornerRadius(2), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(-15, -5, 12, -5) };
                    Grid.SetColumn(bar, 0); grid.Children.Add(bar);

                    var textPanel = new StackPanel();
                    Grid.SetColumn(textPanel, 2);
                    var titlePanel = new StackPanel { Orientation = Orientation.Horizontal };
                    titlePanel.Children.Add(new TextBlock { Text = item.icon, FontSize = 16, Margin = new Thickness(0, 0, 8, 0) });
                    titlePanel.Children.Add(new TextBlock { Text = item.title, FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = ToBrush(item.color) });
                    textPanel.Children.Add(titlePanel);
                    // The detail line is omitted when empty. Promotions and transfers are never
                    // empty here because their text always contains the arrow.
                    if (!string.IsNullOrEmpty(item.detail)) textPanel.Children.Add(new TextBlock { Text = item.detail, FontSize = 13, Foreground = ToBrush("#64748B"), Margin = new Thickness(0, 3, 0, 0) });
                    grid.Children.Add(textPanel);

                    var dateText = new TextBlock { Text = item.date != DateTime.MinValue ? item.date.ToString("yyyy-MM-dd") : "", FontSize = 12, Foreground = ToBrush("#94A3B8"), VerticalAlignment = VerticalAlignment.Top };
                    Grid.SetColumn(dateText, 3); grid.Children.Add(dateText);

                    card.Child = grid;
                    pnlTimeline.Children.Add(card);
                }
            }
            catch { txtNoCareer.Visibility = Visibility.Visible; }
        }

        /// <summary>اسم نوع المستند حسب لغة الواجهة.</summary>
        private string GetDocTypeDisplay(string type)
        {
            // An empty or null type shows "Unspecified". Known codes map to fixed labels per
            // language, and unknown codes are shown as stored.
            if (string.IsNullOrEmpty(type)) return _language == 0 ? "غير محدد" : "Unspecified";
            if (_language == 0)
                return type switch
                {
                    "Passport" => "جواز السفر", "QID" => "البطاقة الشخصية", "Visa" => "تأشيرة",
                    "DrivingLicense" => "رخصة قيادة", "HealthCard" => "بطاقة صحية", "Degree" => "شهادة علمية",
                    "Experience" => "شهادة خبرة", "Contract" => "عقد عمل", "Medical" => "تقرير طبي",
                    "HealthCertificate" => "شهادة صحية", "PassportCustody" => "إقرار تسليم جواز السفر",
                    "Investigation" => "تحقيق", "WarningLetter" => "خطاب إنذار",
                    "JoiningRejoining" => "ورقة التحاق / إعادة التحاق", "BankDetails" => "بيانات بنكية",
                    "EmergencyLeave" => "إجازة طارئة", "VacationsSettlement" => "تسوية إجازات",
                    "FinalSettlement" => "تسوية نهائية", "AirTicket" => "تذكرة طيران",
                    "MobilityTransferIncrement" => "نقل كفالة وعلاوة", "GeneralRequests" => "طلبات عامة",
                    "Evaluation" => "تقييم", "CV" => "السيرة الذاتية", "OfferLetter" => "خطاب عرض عمل",
                    "JobDescription" => "الوصف الوظيفى", "AdvanceGratuity" => "سلفة مكافأة", "Other" => "أخرى",
                    _ => type
                };
            // الواجهة الإنجليزية
            return type switch
            {
                "Passport" => "Passport", "QID" => "QID / National ID", "Visa" => "Visa",
                "DrivingLicense" => "Driving License", "HealthCard" => "Health Card", "Degree" => "Degree/Certificate",
                "Experience" => "Experience Letter", "Contract" => "Employment Contract", "Medical" => "Medical Report",
                "HealthCertificate" => "Health Certificate", "PassportCustody" => "Passport Custody Declaration",
                "Investigation" => "Investigation", "WarningLetter" => "Warning Letter", "JoiningRejoining" => "Joining and Rejoining Paper",
                "BankDetails" => "Bank Details", "EmergencyLeave" => "Emergency Leave", "VacationsSettlement" => "Vacations Settlement",
                "FinalSettlement" => "Final Settlement", "AirTicket" => "Air Ticket", "MobilityTransferIncrement" => "Mobility Transfer and Increment",
                "GeneralRequests" => "General Requests", "Evaluation" => "Evaluation", "CV" => "CV",
                "OfferLetter" => "Offer Letter", "JobDescription" => "Job Description", "AdvanceGratuity" => "Advance Gratuity",
                "Other" => "Other",
                _ => type
            };
        }

        /// <summary>
        /// Shows the employee's non-deleted documents in a tree: one expanded node per document
        /// type with a count badge, and one child row per document. A row with a file path gets a
        /// View button and double-click preview. Any error hides the tree and shows the empty
        /// placeholder.
        /// </summary>
        private void LoadDocuments()
        {
            try
            {
                // مجمّعة حسب النوع في شجرة قابلة للطي
                treeDocuments.Items.Clear();
                string idSafe = (_empId ?? "").Replace("'", "''");
                var data = DatabaseHelper.ExecuteQuery($@"SELECT * FROM employee_documents WHERE emp_id = '{idSafe}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY doc_type, created_date DESC");
                if (data.Rows.Count == 0)
                {
                    treeDocuments.Visibility = Visibility.Collapsed;
                    txtNoDocs.Visibility = Visibility.Visible;
                    return;
                }
                treeDocuments.Visibility = Visibility.Visible;
                txtNoDocs.Visibility = Visibility.Collapsed;

                var groups = new Dictionary<string, List<DataRow>>();
                foreach (DataRow r in data.Rows)
                {
                    // A DBNull doc_type turns into an empty string, not null, so such rows group
                    // under the empty key and appear as "Unspecified". The ?? fallback only
                    // applies to a null value.
                    string t = r["doc_type"]?.ToString() ?? "Other";
                    if (!groups.ContainsKey(t)) groups[t] = new List<DataRow>();
                    groups[t].Add(r);
                }

                // Groups are ordered by their display label in the current language. Rows inside a
                // group keep the query's created_date DESC order.
                foreach (var g in groups.OrderBy(g => GetDocTypeDisplay(g.Key)))
                {
                    string typeName = GetDocTypeDisplay(g.Key);
                    int count = g.Value.Count;
                    var hdr = new StackPanel { Orientation = Orientation.Horizontal };
                    hdr.Children.Add(new TextBlock { Text = "📁 " + typeName, FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = ToBrush("#1E40AF"), VerticalAlignment = VerticalAlignment.Center });
                    var countBadge = new Border { Background = ToBrush("#DBEAFE"), CornerRadius = new CornerRadius(8), Padding = new Thickness(8, 1, 8, 1), Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                    countBadge.Child = new TextBlock { Text = count.ToString(), FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = ToBrush("#1E40AF") };
                    hdr.Children.Add(countBadge);

                    var typeNode = new TreeViewItem { Header = hdr, IsExpanded = true, Margin = new Thickness(0, 2, 0, 2) };

                    foreach (var r in g.Value)
                    {
                        string name = r["doc_name"]?.ToString() ?? "—";
                        string num = r["doc_number"]?.ToString() ?? "";
                        // The file_path column is optional. Without it, or with a blank path, the
                        // row gets no View button and no double-click preview.
                        string path = r.Table.Columns.Contains("file_path") ? (r["file_path"]?.ToString() ?? "") : "";
                        string exp = r["expiry_date"] != DBNull.Value ? Convert.ToDateTime(r["expiry_date"]).ToString("yyyy-MM-dd") : "";

                        var row = new StackPanel { Orientation = Orientation.Horizontal };
                        row.Children.Add(new TextBlock { Text = "📄 " + name, FontSize = 13, Foreground = ToBrush("#1E293B"), VerticalAlignment = VerticalAlignment.Center });
                        if (!string.IsNullOrEmpty(num)) row.Children.Add(new TextBlock { Text = "  •  " + (_language == 0 ? "رقم: " : "No: ") + num, FontSize = 12, Foreground = ToBrush("#64748B"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 0, 0) });
                        if (!string.IsNullOrEmpty(exp)) row.Children.Add(new TextBlock { Text = "  •  " + (_language == 0 ? "ينتهى: " : "Expires: ") + exp, FontSize = 12, Foreground = ToBrush("#DC2626"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 0, 0) });

                        if (!string.IsNullOrWhiteSpace(path))
                        {
                            var viewBtn = new Button { Content = _language == 0 ? "👁 عرض" : "👁 View", FontSize = 11, Padding = new Thickness(8, 1, 8, 1), Margin = new Thickness(10, 0, 0, 0), Cursor = System.Windows.Input.Cursors.Hand, Background = ToBrush("#EFF6FF"), Foreground = ToBrush("#1D4ED8"), BorderThickness = new Thickness(0), VerticalAlignment = VerticalAlignment.Center };
                            // Copies are made per row so each button's lambda opens its own
                            // document.
                            var capturedPath = path; var capturedName = name;
                            // The preview opens as a modal dialog owned by the hosting window. A
                            // failure to open it goes to the status bar instead of crashing the
                            // page.
                            viewBtn.Click += (s, e) => { try { new FilePreviewWindow(capturedPath, capturedName) { Owner = Window.GetWindow(this) }.ShowDialog(); } catch (Exception ex) { UpdateStatus(ex.Message, false); } };
                            row.Children.Add(viewBtn);
                        }

                        var item = new TreeViewItem { Header = row, Margin = new Thickness(0, 1, 0, 1) };
                        if (!string.IsNullOrWhiteSpace(path))
                        {
                            var dpath = path; var dname = name;
                            // Double-click opens the same preview as the button, and marks the
                            // event handled once the dialog closes.
                            item.MouseDoubleClick += (s, e) => { try { new FilePreviewWindow(dpath, dname) { Owner = Window.GetWindow(this) }.ShowDialog(); e.Handled = true; } catch (Exception ex) { UpdateStatus(ex.Message, false); } };
                        }
                        typeNode.Items.Add(item);
                    }

                    treeDocuments.Items.Add(typeNode);
                }
            }
            catch { treeDocuments.Visibility = Visibility.Collapsed; txtNoDocs.Visibility = Visibility.Visible; }
        }

        /// <summary>
        /// Shows one card per emergency contact, with primary contacts first because of the
        /// is_primary DESC ordering. Primary cards get a red tint, a red border and a "Primary"
        /// badge. The panel is cleared first so reloads do not stack cards.
        /// </summary>
        private void LoadEmergencyContacts()
        {
            pnlEmergencyCards.Children.Clear();
            try
            {
                string idSafe = (_empId ?? "").Replace("'", "''");
                var data = DatabaseHelper.ExecuteQuery($"SELECT * FROM emergency_contacts WHERE emp_id = '{idSafe}' ORDER BY is_primary DESC");
                if (data.Rows.Count == 0) { txtNoEmergency.Visibility = Visibility.Visible; return; }
                txtNoEmergency.Visibility = Visibility.Collapsed;

                foreach (DataRow r in data.Rows)
                {
                    // A DBNull is_primary counts as not primary.
                    bool primary = r["is_primary"] != DBNull.Value && Convert.ToBoolean(r["is_primary"]);
                    var card = new Border { Background = primary ? ToBrush("#FEF2F2") : Brushes.White, CornerRadius = new CornerRadius(10), Padding = new Thickness(15), Margin = new Thickness(0, 0, 0, 10), BorderBrush = primary ? ToBrush("#FECACA") : ToBrush("#E2E8F0"), BorderThickness = new Thickness(1) };
                    var panel = new StackPanel();
                    var namePanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
                    namePanel.Children.Add(new TextBlock { Text = "👤", FontSize = 16, Margin = new Thickness(0, 0, 8, 0) });
                    namePanel.Children.Add(new TextBlock { Text = r["contact_name"]?.ToString() ?? "—", FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = ToBrush("#1E293B") });
                    if (primary) namePanel.Children.Add(new Border { Background = ToBrush("#EF4444"), CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 2, 6, 2), Margin = new Thickness(10, 0, 0, 0), Child = new TextBlock { Text = _language == 0 ? "أساسي" : "Primary", FontSize = 11, Foreground = Brushes.White, FontWeight = FontWeights.SemiBold } });
                    panel.Children.Add(namePanel);
                    var infoGrid = new Grid();
                    infoGrid.ColumnDefinitions.Add(new ColumnDefinition()); infoGrid.ColumnDefinitions.Add(new ColumnDefinition()); infoGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    AddFieldToGrid(infoGrid, 0, _language == 0 ? "العلاقة" : "Relationship", r["relationship"]?.ToString() ?? "—");
                    AddFieldToGrid(infoGrid, 1, _language == 0 ? "الهاتف" : "Phone", r["phone"]?.ToString() ?? "—");
                    AddFieldToGrid(infoGrid, 2, _language == 0 ? "الجوال" : "Mobile", r["mobile"]?.ToString() ?? "—");
                    panel.Children.Add(infoGrid);
                    card.Child = panel;
                    pnlEmergencyCards.Children.Add(card);
                }
            }
            catch { txtNoEmergency.Visibility = Visibility.Visible; }
        }

        /// <summary>
        /// Adds a label-over-value pair to the given column of a single-row grid. Emergency cards
        /// use it for columns 0–2.
        /// </summary>
        private void AddFieldToGrid(Grid grid, int col, string label, string value)
        {
            var panel = new StackPanel { Margin = new Thickness(0, 0, 15, 0) };
            panel.Children.Add(new TextBlock { Text = label, FontSize = 12, Foreground = ToBrush("#64748B") });
            panel.Children.Add(new TextBlock { Text = value, FontSize = 13, FontWeight = FontWeights.Medium, Foreground = ToBrush("#1E293B") });
            Grid.SetColumn(panel, col); grid.Children.Add(panel);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Reads a column of _empRow as text. A null row, a missing column, DBNull or an empty
        /// string all return the fallback. For example, Val("city", "") on a NULL city returns "",
        /// while Val("phone", "—") returns a dash.
        /// </summary>
        private string Val(string col, string fallback = "")
        {
            if (_empRow == null || !_empRow.Table.Columns.Contains(col)) return fallback;
            object? v = _empRow[col];
            return v == DBNull.Value || string.IsNullOrEmpty(v?.ToString()) ? fallback : v.ToString()!;
        }

        /// <summary>
        /// Formats a date column as yyyy-MM-dd. A null row, a missing column or DBNull gives a
        /// dash, which PopulateWorkTab also tests to detect a missing contract start.
        /// </summary>
        private string DateVal(string col)
        {
            if (_empRow == null || !_empRow.Table.Columns.Contains(col) || _empRow[col] == DBNull.Value) return "—";
            return Convert.ToDateTime(_empRow[col]).ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Only Arabic is translated; English shows the stored code. Synonym pairs such as
        /// Resigned/Resignation and Cancelled/Canceled map to the same Arabic word, and unknown
        /// codes pass through.
        /// </summary>
        private string GetStatusDisplay(string status)
        {
            return _language == 0
                ? status switch {
                    "Active" => "نشط", "OnLeave" => "في إجازة", "Suspended" => "موقوف", "Terminated" => "منتهي",
                    "Resigned" or "Resignation" => "مستقيل", "Dismissal" => "مفصول",
                    "EndContract" => "انتهاء عقد", "Retirement" => "متقاعد", "Mutual" => "اتفاق متبادل",
                    "Deceased" or "Death" => "متوفى", "Cancelled" or "Canceled" => "ملغى", _ => status }
                : status;
        }

        private string GetContractTypeDisplay(string ct)
        {
            // Translates contract codes into Arabic only. Note that "Contract" maps to the Arabic
            // word for temporary, and unknown codes pass through.
            return _language == 0 ? ct switch { "Permanent" => "دائم", "Contract" => "مؤقت", "PartTime" => "جزئي", _ => ct } : ct;
        }

        private string GetReligionDisplay(string r)
        {
            return _language == 0 ? r switch { "Muslim" => "مسلم", "Christian" => "مسيحي", "Other" => "أخرى", _ => r } : r;
        }

        #endregion

        #region Tabs

        /// <summary>
        /// Shows exactly one panel for the checked tab's Tag. Events raised before the control is
        /// loaded are ignored, so nothing is switched or queried during initialization.
        /// </summary>
        private void Tab_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            pnlPersonal.Visibility = Visibility.Collapsed;
            pnlWork.Visibility = Visibility.Collapsed;
            pnlSalary.Visibility = Visibility.Collapsed;
            pnlCareer.Visibility = Visibility.Collapsed;
            pnlDocuments.Visibility = Visibility.Collapsed;
            pnlEmergency.Visibility = Visibility.Collapsed;
            pnlRequests.Visibility = Visibility.Collapsed;
            pnlLeaveHistory.Visibility = Visibility.Collapsed;
            pnlIncrements.Visibility = Visibility.Collapsed;

            // A missing sender or Tag falls back to "personal". An unknown Tag leaves every panel
            // collapsed.
            switch ((sender as RadioButton)?.Tag?.ToString() ?? "personal")
            {
                case "personal": pnlPersonal.Visibility = Visibility.Visible; break;
                case "work": pnlWork.Visibility = Visibility.Visible; break;
                case "salary": pnlSalary.Visibility = Visibility.Visible; break;
                case "career": pnlCareer.Visibility = Visibility.Visible; break;
                case "documents": pnlDocuments.Visibility = Visibility.Visible; break;
                case "emergency": pnlEmergency.Visibility = Visibility.Visible; break;
                // These three tabs query the database on every selection. The other tabs show what
                // the last LoadProfile filled in.
                case "requests": pnlRequests.Visibility = Visibility.Visible; LoadTemplates(); break;
                case "leavehistory": pnlLeaveHistory.Visibility = Visibility.Visible; LoadLeaveHistory(); break;
                case "increments": pnlIncrements.Visibility = Visibility.Visible; LoadAllowances(); LoadIncrements(); break;
            }
        }

        // ================= البدلات والزيادات (المعلومات الفعلية في الملف) =================
        /// <summary>سطر عرض البدلات.</summary>
        public class AllowanceRow
        {
            /// <summary>
            /// Display-only strings for one row of the allowances grid, already localized and
            /// formatted by LoadAllowances.
            /// </summary>
            public string TypeName { get; set; } = "";
            public string Method { get; set; } = "";
            public string Amount { get; set; } = "";
        }

        /// <summary>سطر سجل الزيادات وفقًا للسجل الأصلي salary_increments بأعمدته.</summary>
        public class IncrementRow
        {
            /// <summary>
            /// All values are preformatted strings, so the increments grid binds them without
            /// converters.
            /// </summary>
            public string EffectiveDate { get; set; } = "";
            public string IncrementType { get; set; } = "";
            public string OldBasic { get; set; } = "";
            public string Amount { get; set; } = "";
            public string Pct { get; set; } = "";
            public string NewBasic { get; set; } = "";
            public string Reason { get; set; } = "";
            public string Status { get; set; } = "";
        }

        /// <summary>تاريخ الزيادة بصيغة yyyy-MM-dd أو فارغ.</summary>
        internal static string FormatIncDate(object x) { return x != null && x != DBNull.Value ? Convert.ToDateTime(x).ToString("yyyy-MM-dd") : ""; }

        /// <summary>تنسيق المبالغ — افتراضيًا 0.00.</summary>
        internal static string FormatAmount(object x) { return x != null && x != DBNull.Value ? Convert.ToDecimal(x).ToString("N2") : "0.00"; }

        /// <summary>بدلات الموظف الحالية (النشطة) مع عرض النسبة مقابل المبلغ.</summary>
        private void LoadAllowances()
        {
            // Lists the employee's active, non-deleted allowances, excluding type 1. The type name
            // uses the current language, then falls back to the Arabic and then the English name.
            // Errors replace the placeholder text with the message and hide the grid.
            try
            {
                var list = new List<AllowanceRow>();
                string idSafe = (_empId ?? "").Replace("'", "''");
                string nameCol = _language == 0 ? "at.aname" : "at.ename";
                var dtA = DatabaseHelper.ExecuteQuery($@"
                    SELECT ISNULL({nameCol}, ISNULL(at.aname, at.ename)) AS type_name,
                           ISNULL(ea.amount,0) AS amount, ISNULL(ea.percentage,0) AS percentage
                    FROM employee_allowances ea
                    LEFT JOIN allowance_types at ON ea.allowance_type_id = at.code
                    WHERE ea.emp_id = N'{idSafe}' AND ISNULL(ea.is_active,1)=1 AND ISNULL(ea.is_deleted,0)=0
                      AND ISNULL(ea.allowance_type_id,0) <> 1
                    ORDER BY type_name");
                foreach (DataRow a in dtA.Rows)
                {
                    // A positive percentage wins over the amount: 12.50 shows as "12.5%" with
                    // method Percentage. Otherwise the fixed amount shows with two decimals.
                    decimal pct = a["percentage"] != DBNull.Value ? Convert.ToDecimal(a["percentage"]) : 0;
                    decimal amt = a["amount"] != DBNull.Value ? Convert.ToDecimal(a["amount"]) : 0;
                    list.Add(new AllowanceRow
                    {
                        TypeName = a["type_name"]?.ToString() ?? "",
                        Method = pct > 0 ? (_language == 0 ? "نسبة" : "Percentage") : (_language == 0 ? "مبلغ ثابت" : "Fixed"),
                        Amount = pct > 0 ? pct.ToString("0.##") + "%" : amt.ToString("N2")
                    });
                }
                // A new list is assigned on each load, so the grid never mixes rows from two
                // employees.
                gridAllowances.ItemsSource = list;
                txtNoAllowances.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                gridAllowances.Visibility = list.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception ex)
            {
                txtNoAllowances.Text = (_language == 0 ? "تعذّر التحميل: " : "Load error: ") + ex.Message;
                txtNoAllowances.Visibility = Visibility.Visible;
                gridAllowances.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>سجل الزيادات وفقًا للسجل الأصلي salary_increments.</summary>
        private void LoadIncrements()
        {
            // Lists salary increments, newest effective date first, with Id as the tie-breaker.
            // Null numbers become 0 and null text becomes empty in SQL, so formatting below sees
            // few DBNulls.
            try
            {
                var list = new List<IncrementRow>();
                string idSafe = (_empId ?? "").Replace("'", "''");
                var dtL = DatabaseHelper.ExecuteQuery($@"
                    SELECT effective_date,
                           ISNULL(increment_type,'')  AS increment_type,
                           ISNULL(old_basic_salary,0)  AS old_basic_salary,
                           ISNULL(increment_amount,0)  AS increment_amount,
                           ISNULL(increment_pct,0)     AS increment_pct,
                           ISNULL(new_basic_salary,0)  AS new_basic_salary,
                           ISNULL(reason,'')           AS reason, ISNULL(reason_en,'') AS reason_en,
                           approved_by, approval_date
                    FROM salary_increments
                    WHERE emp_id = N'{idSafe}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    ORDER BY effective_date DESC, Id DESC");
                foreach (DataRow d in dtL.Rows)
                {
                    decimal pct = d["increment_pct"] != DBNull.Value ? Convert.ToDecimal(d["increment_pct"]) : 0;
                    // A row counts as approved when approved_by holds non-blank text.
                    // approval_date is selected but not used.
                    bool approved = d["approved_by"] != DBNull.Value && !string.IsNullOrWhiteSpace(d["approved_by"].ToString());
                    list.Add(new IncrementRow
                    {
                        EffectiveDate = FormatIncDate(d["effective_date"]),
                        IncrementType = d["increment_type"]?.ToString() ?? "",
                        OldBasic = FormatAmount(d["old_basic_salary"]),
                        Amount = FormatAmount(d["increment_amount"]),
                        Pct = pct.ToString("0.##") + "%",
                        NewBasic = FormatAmount(d["new_basic_salary"]),
                        Reason = _language == 0 || string.IsNullOrWhiteSpace(d["reason_en"]?.ToString()) ? (d["reason"]?.ToString() ?? "") : d["reason_en"].ToString(),
                        Status = approved ? (_language == 0 ? "معتمد" : "Approved") : (_language == 0 ? "مسجّل" : "Recorded")
                    });
                }
                gridIncrements.ItemsSource = list;
                txtNoIncrements.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                gridIncrements.Visibility = list.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception ex)
            {
                txtNoIncrements.Text = (_language == 0 ? "تعذّر التحميل: " : "Load error: ") + ex.Message;
                txtNoIncrements.Visibility = Visibility.Visible;
                gridIncrements.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>صف تاريخ الإجازة المعروض في تبويب «تاريخ الإجازات».</summary>
        public class LeaveHistRow {
            /// <summary>
            /// Database Id of the leave_history row. It is 0 when the column was null, and both
            /// edit and delete handlers ignore such rows.
            /// </summary>
            public int Id { get; set; }
            /// <summary>يُحذف ويُعدَّل هنا فقط ما لم يأتِ من اعتماد طلب إجازة.</summary>
            public bool CanDelete => string.IsNullOrEmpty(RequestCode);
            public string Code { get; set; } = "";
            public string Series { get; set; } = "";
            public string LeaveType { get; set; } = "";
            public string WorkFrom { get; set; } = ""; public string WorkTo { get; set; } = "";
            public string Accrued { get; set; } = "";
            public string TravelFrom { get; set; } = ""; public string TravelTo { get; set; } = "";
            public string TotalTaken { get; set; } = ""; public string OverVacation { get; set; } = "";
            public string Remarks { get; set; } = "";
            /// <summary>
            /// Set when the row was produced by an approved leave request. A non-empty value blocks
            /// both deletion and grid edits through CanDelete.
            /// </summary>
            public string RequestCode { get; set; } = "";
            /// <summary>
            /// Stored code "Paid", "Unpaid" or empty, matching the keys of the combo column set in
            /// ApplyLanguage.
            /// </summary>
            public string PayType { get; set; } = "";
            public string PayStatus { get; set; } = "";
        }

        /// <summary>
        /// Dates show as yyyy-MM-dd; null or DBNull gives an empty cell, which TryParseLhDate reads
        /// back as no date.
        /// </summary>
        internal static string FormatLhDate(object v) { return v != null && v != DBNull.Value ? Convert.ToDateTime(v).ToString("yyyy-MM-dd") : ""; }
        /// <summary>
        /// Day counts use "0.##": 30.00 shows as "30" and 2.5 as "2.5". Null gives an empty cell,
        /// which ParseDecLh later reads as 0.
        /// </summary>
        internal static string FormatLhDays(object v) { return v != null && v != DBNull.Value ? Convert.ToDecimal(v).ToString("0.##") : ""; }

        /// <summary>
        /// Soft-deletes one manual leave-history row chosen by its button's DataContext. It asks
        /// for confirmation, sets is_deleted, reports the change to SyncService keyed by the row
        /// code, and reloads the grid.
        /// </summary>
        private void BtnDeleteLeaveHist_Click(object sender, RoutedEventArgs e)
        {
            var row = (sender as FrameworkElement)?.DataContext as LeaveHistRow;
            if (row == null || row.Id <= 0) return;
            // Rows created by approving a leave request can only be changed through that request,
            // so deletion stops here with an explanation.
            if (!row.CanDelete)
            {
                System.Windows.MessageBox.Show(_language == 0 ? ("هذا سجل ناتج عن اعتماد طلب إجازة (" + row.RequestCode + ").\nلا يُحذف من هنا — عدّل أو ألغِ الطلب الأصلي.") : "This record came from an approved leave request (" + row.RequestCode + ").\nIt can't be deleted here — edit or cancel the original request.",
                    _language == 0 ? "غير مسموح" : "Not allowed", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (System.Windows.MessageBox.Show(_language == 0 ? ("حذف سجل الإجازة (" + row.Series + ")؟\nسيُحذف من كل الأجهزة بعد المزامنة.") : "Delete leave record (" + row.Series + ")?\nWill be removed from all PCs after sync.",
                _language == 0 ? "تأكيد الحذف" : "Confirm delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                // Only the flag changes. LoadLeaveHistory filters out flagged rows, so the row
                // disappears from the grid.
                Work_Hub.Data.DatabaseHelper.ExecuteNonQuery($"UPDATE leave_history SET is_deleted=1 WHERE Id={row.Id}");
                // The payload carries the code, employee and deleted flag. A tracking failure is
                // ignored, so the local delete stands.
                if (_syncService != null) { try { _syncService.TrackUpdate("leave_history", row.Id, new Dictionary<string, object?> { { "code", row.Code } }, new { row.Code, emp_id = _empId, is_deleted = true }); } catch { } }
                LoadLeaveHistory();
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Saves an edited leave-history row. WPF raises CellEditEnding before the new cell value
        /// reaches the bound object, so the save is queued at Background priority and reads the row
        /// after the binding has updated it. Invalid dates or reversed travel dates show a warning
        /// and reload, which discards the edit.
        /// </summary>
        private void GridLeaveHistory_CellEditEnding(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits (Escape) change nothing in the database.
            if (e.EditAction != DataGridEditAction.Commit) return;
            var row = e.Row?.Item as LeaveHistRow;
            if (row == null || row.Id <= 0) return;
            if (!row.CanDelete)
            {
                System.Windows.MessageBox.Show(_language == 0 ? ("هذا سجل من اعتماد طلب إجازة (" + row.RequestCode + ") — عدّل الطلب الأصلي.") : "This record is from an approved leave request (" + row.RequestCode + ") — edit the original request.",
                    _language == 0 ? "غير مسموح" : "Not allowed", MessageBoxButton.OK, MessageBoxImage.Information);
                // Reloading after the commit throws away the typed value, so a request-derived row
                // shows its stored data again.
                Dispatcher.BeginInvoke(new Action(() => LoadLeaveHistory()), System.Windows.Threading.DispatcherPriority.Background);
                return;
            }
            // Taken from the event arguments now, while they are current, for use inside the
            // deferred save.
            bool travelEdited = (e.Column == colLhTravelFrom || e.Column == colLhTravelTo);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var ci = System.Globalization.CultureInfo.InvariantCulture;
                    // Both travel cells are re-validated on every edit, whichever column changed.
                    // Blank cells are valid and become NULL.
                    if (!TryParseLhDate(row.TravelFrom, out var travelFrom) || !TryParseLhDate(row.TravelTo, out var travelTo))
                    {
                        System.Windows.MessageBox.Show(_language == 0 ? "تاريخ غير صحيح. اكتب التاريخ بالصيغة 2026-08-31." : "Invalid date. Enter the date as 2026-08-31.", _language == 0 ? "تنبيه" : "Notice", MessageBoxButton.OK, MessageBoxImage.Warning);
                        LoadLeaveHistory(); return;
                    }
                    if (travelFrom.HasValue && travelTo.HasValue && travelTo.Value < travelFrom.Value)
                    {
                        System.Windows.MessageBox.Show(_language == 0 ? "تاريخ «سفر إلى» يجب ألا يسبق «سفر من»." : "\"Travel To\" cannot be before \"Travel From\".", _language == 0 ? "تنبيه" : "Notice", MessageBoxButton.OK, MessageBoxImage.Warning);
                        LoadLeaveHistory(); return;
                    }
                    // تعديل تواريخ السفر يعيد احتساب «إجمالي المأخوذ» (شاملاً يومي البداية والنهاية)
                    if (travelEdited && travelFrom.HasValue && travelTo.HasValue)
                        row.TotalTaken = ((travelTo.Value - travelFrom.Value).TotalDays + 1).ToString("0", ci);
                    // Unparsable or empty text becomes 0, so clearing a day cell stores 0, not
                    // NULL.
                    decimal accruedNow = ParseDecLh(row.Accrued);
                    decimal overNow = ParseDecLh(row.OverVacation);
                    decimal totalTaken = ParseDecLh(row.TotalTaken);
                    // Quotes are doubled so remarks stay inside the N'...' literal.
                    string remEsc = (row.Remarks ?? "").Replace("'", "''");
                    string tf = travelFrom.HasValue ? $"'{travelFrom.Value:yyyy-MM-dd}'" : "NULL";
                    string tt = travelTo.HasValue ? $"'{travelTo.Value:yyyy-MM-dd}'" : "NULL";
                    // Every editable field is rewritten from the row, not just the changed cell.
                    // pay_status is forced to NULL when pay type is empty, when it is "Unpaid", or
                    // when the status itself is empty.
                    Work_Hub.Data.DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_history SET
                        accrued_days={accruedNow.ToString(ci)}, over_vacation_days={overNow.ToString(ci)},
                        total_days_taken={totalTaken.ToString(ci)}, remarks=N'{remEsc}',
                        travel_from={tf}, travel_to={tt},
                        pay_type={(string.IsNullOrEmpty(row.PayType) ? "NULL" : "N'" + row.PayType + "'")},
                        pay_status={(string.IsNullOrEmpty(row.PayStatus) || row.PayType=="Unpaid" ? "NULL" : "N'" + row.PayStatus + "'")} WHERE Id={row.Id}");
                    // The tracked values mirror the ones just written to SQL, including the NULL
                    // rule for pay_status. A tracking failure does not undo the save.
                    if (_syncService != null) { try { _syncService.TrackUpdate("leave_history", row.Id, new Dictionary<string, object?> { { "code", row.Code } }, new { row.Code, emp_id = _empId, accrued_days = accruedNow, over_vacation_days = overNow, total_days_taken = totalTaken, remarks = row.Remarks ?? "", travel_from = travelFrom, travel_to = travelTo, pay_type = string.IsNullOrEmpty(row.PayType)?null:row.PayType, pay_status = (string.IsNullOrEmpty(row.PayStatus) || row.PayType=="Unpaid" ? null : row.PayStatus), is_deleted = false }); } catch { } }
                    // تعديل تواريخ السفر يُحدّث حالة الإجازة للموظفين حسب التاريخ
                    if (travelEdited && travelTo.HasValue) Work_Hub.Services.LeaveStatusService.ReconcileAll();
                    // Reloading shows the values as stored and formatted, including a recomputed
                    // total.
                    LoadLeaveHistory();
                }
                catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>يحلّل تاريخ المستخدم بصيغ كثيرة (2026-08-31، 31/08/2026، 31-Aug-2026 الخ) إلى تاريخ واحد موحّد الصيغة.</summary>
        private static bool TryParseLhDate(string s, out DateTime? value)
        {
            // Blank input is valid and yields null. Other text must match one of the formats
            // exactly in the invariant culture, and any time part is dropped. Examples:
            // "31/08/2026" matches dd/MM/yyyy, "31-Aug-2026" matches dd-MMM-yyyy, and "2026.08.31"
            // fails.
            value = null;
            s = (s ?? "").Trim();
            if (s.Length == 0) return true;
            string[] fmts = { "yyyy-MM-dd", "yyyy/MM/dd", "dd/MM/yyyy", "d/M/yyyy", "dd-MM-yyyy", "d-MMM-yyyy", "dd-MMM-yyyy", "dd MMM yyyy" };
            if (DateTime.TryParseExact(s, fmts, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d)) { value = d.Date; return true; }
            return false;
        }

        private static decimal ParseDecLh(string s)
        {
            // Parses with NumberStyles.Any in the invariant culture, so "1,234.5" gives 1234.5.
            // Null, blank or unparsable text gives 0.
            return decimal.TryParse((s ?? "").Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0m;
        }
        /// <summary>
        /// Always quotes the field and doubles inner quotes. He said "hi" becomes "He said ""hi"""
        /// and null becomes "", so commas and line breaks stay inside one field.
        /// </summary>
        internal static string CsvField(string v) { return "\"" + (v ?? "").Replace("\"", "\"\"") + "\""; }

        /// <summary>تصدير تاريخ إجازات الموظف الحالي (الصفوف المعروضة) إلى ملف CSV.</summary>
        private void BtnExportLeaveHist_Click(object sender, RoutedEventArgs e)
        {
            // Exports whatever the grid's ItemsSource holds from the last load, not a fresh query.
            // An empty or unset source gives the "nothing to export" message.
            try
            {
                var rows = ((gridLeaveHistory.ItemsSource as System.Collections.Generic.IEnumerable<LeaveHistRow>)?.ToList()) ?? new System.Collections.Generic.List<LeaveHistRow>();
                if (rows.Count == 0)
                {
                    System.Windows.MessageBox.Show(_language == 0 ? "لا يوجد تاريخ إجازات لتصديره." : "There is no leave history to export.",
                        _language == 0 ? "تصدير" : "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // The suggested name joins the employee code and today's date, for example
                // LeaveHistory_1234_20240501.csv.
                var sfd = new Microsoft.Win32.SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = $"LeaveHistory_{_empId}_{DateTime.Now:yyyyMMdd}.csv" };
                if (sfd.ShowDialog() != true) return;

                // عناوين الأعمدة حسب لغة الواجهة
                string[] hdrs = _language == 0
                    ? new[] { "الكود", "المسلسل", "نوع الإجازة", "العمل من", "العمل إلى", "المستحق", "السفر من", "السفر إلى", "إجمالى المأخوذ", "أيام زائدة", "رقم الطلب", "ملاحظات" }
                    : new[] { "Code", "Series", "Leave Type", "Work From", "Work To", "Accrued", "Travel From", "Travel To", "Total Taken", "Over Vacation", "Request", "Remarks" };
                var sb = new System.Text.StringBuilder();
                // The header and data rows list the same twelve fields in the same order. Pay type
                // and pay status are not exported.
                sb.AppendLine(string.Join(",", hdrs.Select(CsvField)));
                foreach (var r in rows)
                {
                    var cols = new[] { r.Code, r.Series, r.LeaveType, r.WorkFrom, r.WorkTo, r.Accrued, r.TravelFrom, r.TravelTo, r.TotalTaken, r.OverVacation, r.RequestCode, r.Remarks };
                    sb.AppendLine(string.Join(",", cols.Select(CsvField)));
                }
                // UTF8Encoding(true) writes a byte-order mark at the start of the file, so readers
                // can detect the encoding of Arabic text.
                System.IO.File.WriteAllText(sfd.FileName, sb.ToString(), new System.Text.UTF8Encoding(true));
                var ans = System.Windows.MessageBox.Show(
                    _language == 0 ? $"تم تصدير {rows.Count} سجلاً.\n\nهل تريد فتح الملف؟" : $"{rows.Count} record(s) exported.\n\nOpen the file?",
                    _language == 0 ? "تصدير" : "Export", MessageBoxButton.YesNo, MessageBoxImage.Information);
                // The file opens with its associated program through the shell. A failure there is
                // ignored because the export already succeeded.
                if (ans == MessageBoxResult.Yes)
                    try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sfd.FileName) { UseShellExecute = true }); } catch { }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show((_language == 0 ? "تعذّر التصدير: " : "Export failed: ") + ex.Message,
                    _language == 0 ? "تصدير" : "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>يحمّل تاريخ إجازات الموظف ويعرض إجمالي الأيام الزائدة/الطارئة ومصدر البيانات (تاريخية/يدوي).</summary>
        private void LoadLeaveHistory()
        {
            // Loads non-deleted leave history for the employee by emp_code, ordered by series
            // number (null as 0) and then Id. It totals the over/emergency days and shows a badge
            // naming where the unaccrued balance came from. Errors show in the placeholder text.
            try
            {
                var list = new List<LeaveHistRow>();
                decimal totOver = 0m;
                var dtL = DatabaseHelper.ExecuteQuery($@"
                    SELECT Id, code, series_no, series_label, leave_type, work_from, work_to, accrued_days,
                           travel_from, travel_to, total_days_taken, over_vacation_days, remarks,
                           ISNULL(request_code,'') AS request_code, ISNULL(pay_type,'') AS pay_type, ISNULL(pay_status,'') AS pay_status
                    FROM leave_history
                    WHERE emp_code = N'{DatabaseHelper.SafeString(_empId)}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    ORDER BY ISNULL(series_no,0), Id");
                foreach (DataRow r in dtL.Rows)
                {
                    decimal ov = r["over_vacation_days"] != DBNull.Value ? Convert.ToDecimal(r["over_vacation_days"]) : 0;
                    // The total sums every row: rows with 2 and 3.5 over days show "5.5". Null
                    // rows add nothing.
                    totOver += ov;
                    list.Add(new LeaveHistRow
                    {
                        Code = r["code"]?.ToString() ?? "", Series = r["series_label"]?.ToString() ?? "", LeaveType = r["leave_type"]?.ToString() ?? "",
                        WorkFrom = FormatLhDate(r["work_from"]), WorkTo = FormatLhDate(r["work_to"]), Accrued = FormatLhDays(r["accrued_days"]),
                        TravelFrom = FormatLhDate(r["travel_from"]), TravelTo = FormatLhDate(r["travel_to"]), TotalTaken = FormatLhDays(r["total_days_taken"]), OverVacation = FormatLhDays(r["over_vacation_days"]),
                        Remarks = r["remarks"]?.ToString() ?? "", RequestCode = r["request_code"]?.ToString() ?? "",
                        Id = r["Id"] != DBNull.Value ? Convert.ToInt32(r["Id"]) : 0,
                        PayType = r["pay_type"]?.ToString() ?? "", PayStatus = r["pay_status"]?.ToString() ?? ""
                    });
                }
                gridLeaveHistory.ItemsSource = list;
                txtNoLeaveHistory.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                gridLeaveHistory.Visibility = list.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
                txtLhTotalOv.Text = list.Count > 0 ? (_language == 0 ? $"إجمالي أيام زائدة/طارئة: {totOver:0.##}" : $"Total over/emergency days: {totOver:0.##}") : "";

                // مصدر البيانات: تاريخية أم يدوي
                string srcMark = "";
                // Reads the first matching unaccrued_source. "History" shows the History label,
                // any other non-empty value shows Manual, and null, empty or a query error hides
                // the badge.
                try { srcMark = Work_Hub.Data.DatabaseHelper.ExecuteScalar<string>($"SELECT TOP 1 unaccrued_source FROM employee_leave_info WHERE emp_code = N'{Work_Hub.Data.DatabaseHelper.SafeString(_empId)}'") ?? ""; } catch { }
                if (!string.IsNullOrEmpty(srcMark))
                {
                    badgeLhSource.Visibility = Visibility.Visible;
                    txtLhSource.Text = srcMark == "History" ? (_language == 0 ? "المصدر: تاريخية" : "Source: History") : (_language == 0 ? "المصدر: يدوي" : "Source: Manual");
                }
                else badgeLhSource.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                txtNoLeaveHistory.Text = (_language == 0 ? "تعذّر التحميل: " : "Load error: ") + ex.Message;
                txtNoLeaveHistory.Visibility = Visibility.Visible;
                gridLeaveHistory.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// One declaration template as loaded for the requests tab. The defaults (font 13, dark
        /// grey, 0.5 cm margin) apply when the database gives no value.
        /// </summary>
        private class TemplateRow
        {
            public string Code = "", NameAr = "", NameEn = "", BodyAr = "", BodyEn = "";
            public int FontSize = 13;
            public string Color = "#1F2937";
            public decimal PageMarginCm = 0.5m;
            public string DisplayName { get; set; } = "";
        }

        private void LoadTemplates()
        {
            try
            {
                // The selected template's code is kept so the same template can be reselected
                // after the list is rebuilt.
                string? prev = (cmbTemplate.SelectedItem as TemplateRow)?.Code;
                var list = new List<TemplateRow>();
                // Only active, non-deleted templates of the current company (App.CompanyId) are
                // listed, in code order.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM document_templates WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND company_id={App.CompanyId} ORDER BY code");
                foreach (DataRow r in dt.Rows)
                {
                    string ar = r["name_ar"]?.ToString()?.Trim() ?? "";
                    string en = r["name_en"]?.ToString()?.Trim() ?? "";
                    list.Add(new TemplateRow
                    {
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        NameAr = ar, NameEn = en,
                        BodyAr = r["body_ar"]?.ToString() ?? "",
                        BodyEn = r["body_en"]?.ToString() ?? "",
                        FontSize = r.Table.Columns.Contains("body_font_size") && r["body_font_size"] != DBNull.Value ? Convert.ToInt32(r["body_font_size"]) : 13,
                        Color = r.Table.Columns.Contains("body_color") && r["body_color"] != DBNull.Value && !string.IsNullOrWhiteSpace(r["body_color"].ToString()) ? r["body_color"]!.ToString()!.Trim() : "#1F2937",
                        PageMarginCm = DocumentTemplatesPage.ReadMargin(r),
                        DisplayName = _language == 0
                            ? (string.IsNullOrEmpty(ar) ? en : ar)
                            : (string.IsNullOrEmpty(en) ? ar : en)
                    });
                }
                // When templates exist, setting SelectedIndex raises CmbTemplate_Changed, which
                // fills the preview. The previous template is reselected when its code still
                // exists, otherwise the first one.
                cmbTemplate.ItemsSource = list;
                bool any = list.Count > 0;
                cmbTemplate.Visibility = any ? Visibility.Visible : Visibility.Collapsed;
                btnPrintDeclaration.Visibility = any ? Visibility.Visible : Visibility.Collapsed;
                txtNoTemplates.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
                if (any)
                {
                    int idx = 0;
                    if (!string.IsNullOrEmpty(prev))
                    {
                        int i = list.FindIndex(t => t.Code == prev);
                        if (i >= 0) idx = i;
                    }
                    cmbTemplate.SelectedIndex = idx;
                }
                else
                {
                    txtPreview.Text = "";
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the Arabic body with the employee's Arabic values (language 0). Values are fetched
        /// again through GetEmployeeValues on every call.
        /// </summary>
        private string FilledAr(TemplateRow t)
        {
            var v = DeclarationHelper.GetEmployeeValues(_empId, 0);
            return DeclarationHelper.Fill(t.BodyAr ?? "", v).Trim();
        }
        /// <summary>
        /// Same as FilledAr, for the English body and English values (language 1).
        /// </summary>
        private string FilledEn(TemplateRow t)
        {
            var v = DeclarationHelper.GetEmployeeValues(_empId, 1);
            return DeclarationHelper.Fill(t.BodyEn ?? "", v).Trim();
        }
        /// <summary>
        /// Fixed Arabic signature line; BtnPrintDeclaration_Click also passes it to the report
        /// fields.
        /// </summary>
        private string SignAr() => "توقيع الموظف: ____________________     المسؤول المختص: ____________________";
        private string SignEn() => "Employee Signature: ____________________     Authorized: ____________________";
        /// <summary>
        /// Bilingual date line, always today's date formatted as yyyy-MM-dd.
        /// </summary>
        private string SignDate() => $"التاريخ / Date: {DateTime.Today:yyyy-MM-dd}";

        /// <summary>
        /// Arabic signature, English signature, a blank line, then the date.
        /// </summary>
        private string SignatureText() => SignAr() + "\n" + SignEn() + "\n\n" + SignDate();

        /// <summary>
        /// Plain-text preview: Arabic body, a separator line, then the English body, with empty
        /// sides skipped. The separator appears only when both bodies have text, and the signature
        /// block is always appended. StripFormat removes markup here, while printing passes the
        /// filled text to ToRtf instead.
        /// </summary>
        private string BuildBilingualContent(TemplateRow t)
        {
            string a = DeclarationHelper.StripFormat(FilledAr(t));
            string b = DeclarationHelper.StripFormat(FilledEn(t));
            var sb = new System.Text.StringBuilder();
            if (!string.IsNullOrWhiteSpace(a)) sb.Append(a);
            if (!string.IsNullOrWhiteSpace(b))
            {
                if (sb.Length > 0) sb.Append("\n\n――――――――――――――――――――\n\n");
                sb.Append(b);
            }
            sb.Append("\n\n\n").Append(SignatureText());
            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds the preview for the selected template. The preview font is one point larger
        /// than the template's, so 13 becomes 14, and 14 is used when the size is not positive. An
        /// invalid color string throws inside the try and leaves the previous color.
        /// </summary>
        private void CmbTemplate_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (cmbTemplate.SelectedItem is TemplateRow t)
            {
                txtPreview.Text = BuildBilingualContent(t);
                try
                {
                    txtPreview.FontSize = t.FontSize > 0 ? t.FontSize + 1 : 14;
                    var col = string.IsNullOrWhiteSpace(t.Color) ? "#1F2937" : t.Color;
                    txtPreview.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(col));
                }
                catch { }
            }
        }

        /// <summary>
        /// Prints the selected template through the shared report window. The title is "Arabic /
        /// English", with the slash only when both names exist. The filled Arabic and English text
        /// is turned into RTF, and these static report fields are assigned before the
        /// PrintPreviewWindow for "DeclarationForms" is created and shown modally.
        /// </summary>
        private void BtnPrintDeclaration_Click(object sender, RoutedEventArgs e)
        {
            if (cmbTemplate.SelectedItem is not TemplateRow t)
            {
                UpdateStatus(_language == 0 ? "اختر قالباً أولاً" : "Select a template first", false);
                return;
            }
            try
            {
                string ar = t.NameAr ?? ""; string en = t.NameEn ?? "";
                string title = (string.IsNullOrEmpty(ar) ? "" : ar) + (!string.IsNullOrEmpty(ar) && !string.IsNullOrEmpty(en) ? " / " : "") + (string.IsNullOrEmpty(en) ? "" : en);
                App.rep_hed1 = title;
                // Printing uses the template size itself, not the preview's +1, with 13 when the
                // size is not positive.
                int fs = t.FontSize > 0 ? t.FontSize : 13;
                string col = string.IsNullOrWhiteSpace(t.Color) ? "#1F2937" : t.Color;

                DeclarationForms.rtf1 = DeclarationHelper.ToRtf(FilledAr(t), true, fs, col);
                DeclarationForms.rtf2 = DeclarationHelper.ToRtf(FilledEn(t), false, fs, col);
                DeclarationForms.page_margin_cm = (double)t.PageMarginCm;
                DeclarationForms.doc_sign_ar = SignAr();
                DeclarationForms.doc_sign_en = SignEn();
                DeclarationForms.doc_date = SignDate();

                App.ReportName = title;

                var reportPage = new PrintPreviewWindow("DeclarationForms", title);
                reportPage.ApplyTheme(_isDarkMode);
                var owner = Window.GetWindow(this);
                if (owner != null) reportPage.Owner = owner;
                reportPage.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Edit / Close

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help window modally, owned by the hosting window, in the page's language.
            var win = new EmployeeProfileHelpWindow(_language);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        /// <summary>
        /// Opens AddEmployeePage for the loaded employee with mode 1, titled as a new contract, in
        /// a borderless transparent 1100×750 modal window. Nothing happens when no employee is
        /// loaded or the code box still shows the placeholder.
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_empId) && _empId != "0" && txtEmpCode.Text != "EMP-00000")
            {
                try
                {
                    var addPage = new AddEmployeePage(_empId, 1);
                    var win = new Window { Title = _language == 0 ? "إضافة عقد جديد" : "Add New Contract", Content = addPage, Width = 1100, Height = 750, WindowStartupLocation = WindowStartupLocation.CenterScreen, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = System.Windows.Media.Brushes.Transparent, ResizeMode = ResizeMode.NoResize };
                    // Setting the owner is optional; a failure to find or assign it is ignored and
                    // the window still opens.
                    try { var ow = Window.GetWindow(this); if (ow != null) win.Owner = ow; } catch { }
                    // The hosting window is stored in the page's Tag before the dialog is shown.
                    addPage.Tag = win;
                    win.ShowDialog();
                }
                catch (Exception ex) { msgs.Show(_language == 0 ? "خطأ في فتح الإعدادات: " + ex.Message : "Error opening settings: " + ex.Message); }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => ClosePage();

        /// <summary>إظهار زر نقل الموظف بين الشركات الفرعية أو إخفاؤه.</summary>
        private void UpdateSubTransferButton()
        {
            try
            {
                if (_multiSub == null)
                {
                    var s = SubsidiaryFilter.Load(_language);
                    bool hasSubs = s.Item2;
                    bool chosen = s.Item3;
                    _multiSub = hasSubs && chosen;
                }
                btnSubTransfer.Visibility = (_multiSub == true && !string.IsNullOrEmpty(_empId) && _empId != "0")
                    ? Visibility.Visible : Visibility.Collapsed;
                txtSubTransferBtn.Text = _language == 0 ? "نقل بين الشركات" : "Company transfer";
                btnSubTransfer.ToolTip = _language == 0 ? "نقل الموظف إلى شركة فرعية أخرى بتاريخ" : "Transfer the employee to another company with a date";
            }
            catch { }
        }

        /// <summary>
        /// Opens the transfer dialog for the loaded employee, passing a display name. The name
        /// falls back to the Arabic one when the English name is null. A success message shows when
        /// the dialog returns true or reports Changed; the profile itself is not reloaded here.
        /// </summary>
        private void BtnSubTransfer_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_empId) || _empId == "0") return;
            string name = "";
            try
            {
                var nd = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                    $"SELECT ISNULL({(_language == 0 ? "full_name_ar" : "full_name_en")}, full_name_ar) AS n FROM employees WHERE emp_code = N'{_empId.Replace("'", "''")}'");
                if (nd.Rows.Count > 0) name = nd.Rows[0]["n"]?.ToString() ?? "";
            }
            catch { }
            var dlg = new SubsidiaryTransferWindow(_language, _empId, name) { Owner = Window.GetWindow(this) };
            if (dlg.ShowDialog() == true || dlg.Changed)
                UpdateStatus(_language == 0 ? "✓ تم تحديث شركة الموظف" : "✓ Employee company updated", true);
        }

        /// <summary>
        /// Closes the page in whatever hosts it. A desktop window closes only its current page, any
        /// other window is closed, and a page placed directly in a ContentControl is removed from
        /// it.
        /// </summary>
        private void ClosePage()
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                if (window is desktop desktop) desktop.CloseCurrentPage();
                else window.Close();
            }
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        #endregion

        #region Status / Theme

        /// <summary>
        /// Shows the message both as a toast (failures ignored) and in the status bar, with a green
        /// dot for success and a red dot for errors.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the named brushes in this control's resource dictionary and the main background,
        /// then passes the theme to the search control. Cards built in code (timeline, emergency,
        /// documents) use fixed colors and do not change with the theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
                Resources["GridAltRowBrush"] = ToBrush("#273548");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
                Resources["GridAltRowBrush"] = ToBrush("#F8FAFC");
            }

            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Creates a new brush on each call. A malformed hex string throws from ColorConverter.
        /// </summary>
        private SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every static label, tab header and grid column header for the language, along with
        /// the page's flow direction. The pay combo columns get key/label pairs: the keys are the
        /// stored codes that CellEditEnding writes back, and only the labels are translated.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtEditBtn.Text = "تعديل";
                tabPersonal.Content = "👤 البيانات الشخصية"; tabWork.Content = "💼 معلومات العمل";
                tabSalary.Content = "💰 الراتب والبنك"; tabCareer.Content = "📈 المسار الوظيفي";
                tabDocuments.Content = "📎 المستندات"; tabEmergency.Content = "🆘 الطوارئ";
                tabRequests.Content = "📝 طلبات وإقرارات";
                lblRequestsSection.Text = "طلبات وإقرارات";
                lblPickTemplate.Text = "اختر القالب:"; lblPreview.Text = "معاينة النص (الحقول تتملى تلقائياً):";
                btnPrintDeclaration.Content = "🖨 معاينة وطباعة"; txtNoTemplates.Text = "لا توجد قوالب — أضف قوالب من شاشة «قوالب الإقرارات»";
                lblPersonalBasic.Text = "البيانات الأساسية"; lblIdentitySection.Text = "الهوية والجوازات"; lblContactSection.Text = "معلومات الاتصال";
                lblFullNameAr.Text = "الاسم الكامل (عربي)"; lblFullNameEn.Text = "Full Name (English)"; lblGenderLabel.Text = "الجنس";
                lblBirthDateLabel.Text = "تاريخ الميلاد"; lblMaritalLabel.Text = "الحالة الاجتماعية"; lblNationalityLabel.Text = "الجنسية";
                lblReligionLabel.Text = "الديانة"; lblBloodLabel.Text = "فصيلة الدم"; lblNidLabel.Text = "رقم الهوية";
                lblNidExpiryLabel.Text = "انتهاء الهوية"; lblPassportLabel.Text = "رقم الجواز"; lblPassExpLabel.Text = "انتهاء الجواز";
                lblPhoneLabel.Text = "الهاتف"; lblMobileLabel.Text = "الجوال"; lblEmailLabel.Text = "البريد الرسمي"; lblPersonalEmailLabel.Text = "البريد الشخصي";
                lblCityCountryLabel.Text = "المدينة / الدولة"; lblAddressLabel.Text = "العنوان";
                lblWorkSection.Text = "معلومات العمل"; lblSubsidiaryLabel.Text = "الشركة الفرعية"; lblDeptLabel.Text = "القسم"; lblJobTitleLabel.Text = "المسمى الوظيفي"; lblGradeLabel.Text = "الدرجة الوظيفية";
                lblManagerLabel.Text = "المدير المباشر"; lblHireDateLabel.Text = "تاريخ التعيين"; lblProbationLabel.Text = "انتهاء التجربة";
                lblContractTypeLabel.Text = "نوع العقد"; lblContractPeriodLabel.Text = "فترة العقد";
                lblEmploymentTypeLabel.Text = "نوع التوظيف";
                lblAccommodationLabel.Text = "السكن"; lblAccommodationLocLabel.Text = "موقع السكن";
                lblTicketLabel.Text = "استحقاق التذاكر / الوضع العائلي";
                lblParentLocationLabel.Text = "الموقع الأب";
                lblTicketSectorLabel.Text = "قطاع تذكرة الطيران";
                lblFamilyTicketsLabel.Text = "عدد تذاكر العائلة في السنة";
                lblCompanyCarLabel.Text = "سيارة الشركة";
                lblQualLabel.Text = "المؤهل"; lblSpecLabel.Text = "التخصص"; lblUniLabel.Text = "الجامعة";
                lblSalarySection.Text = "الراتب"; lblCurrencyLabel.Text = "العملة"; lblPayMethodLabel.Text = "طريقة الدفع";
                lblBankSection.Text = "معلومات البنك"; lblBankAccLabel.Text = "رقم الحساب"; lblIbanLabel.Text = "IBAN"; lblSocialLabel.Text = "التأمينات";
                lblCareerSection.Text = "المسار الوظيفي"; txtNoCareer.Text = "لا توجد بيانات مسار وظيفي";
                lblDocsSection.Text = "المستندات"; txtNoDocs.Text = "لا توجد مستندات";
                lblEmergSection.Text = "جهات اتصال الطوارئ"; txtNoEmergency.Text = "لا توجد جهات اتصال طوارئ";
                txtStatus.Text = "جاهز";
                tabLeaveHistory.Content = "🌴 تاريخ الإجازات";
                lblLeaveHistSection.Text = "تاريخ الإجازات";
                txtNoLeaveHistory.Text = "لا يوجد تاريخ إجازات مستورد";
                btnExportLeaveHist.Content = "⬇ تصدير";
                btnExportLeaveHist.ToolTip = "تصدير تاريخ إجازات هذا الموظف";
                tabIncrements.Content = "📊 العلاوات والزيادات";
                lblIncrementsSection.Text = "الزيادات"; txtNoIncrements.Text = "لا توجد زيادات مسجّلة";
                colIncEffDate.Header = "تاريخ السريان"; colIncType.Header = "النوع"; colIncOld.Header = "الأساسي القديم";
                colIncAmount.Header = "قيمة الزيادة"; colIncPct.Header = "النسبة"; colIncNew.Header = "الأساسي الجديد";
                colIncReason.Header = "السبب"; colIncStatus.Header = "الحالة";
                lblAllowancesSection.Text = "البدلات"; txtNoAllowances.Text = "لا توجد بدلات مسجّلة";
                colAlwType.Header = "نوع البدل"; colAlwMethod.Header = "الطريقة"; colAlwAmount.Header = "القيمة";
                lblBasicLabel.Text = "الراتب الأساسي"; lblGrossLabel.Text = "إجمالي الراتب (أساسي + بدلات)";
                txtPassportAlert.Text = "تنبيه: لم يُسلَّم جواز السفر للشركة — مطلوب استلام الجواز أو مراجعة الخروجية";
                // تاريخ الإجازات
                colLhSeries.Header = "السلسلة"; colLhType.Header = "النوع";
                colLhWorkFrom.Header = "عمل من"; colLhWorkTo.Header = "عمل إلى";
                colLhAccrued.Header = "مستحق"; colLhTravelFrom.Header = "سفر من"; colLhTravelTo.Header = "سفر إلى";
                colLhTotalTaken.Header = "إجمالي مأخوذ"; colLhOver.Header = "زائد/طارئ"; colLhRemarks.Header = "ملاحظات";
                colLhPayType.Header = "الأجر"; 
                colLhPayStatus.Header = "صرف الراتب"; 
                colLhPayType.ItemsSource = new[]{ new KeyValuePair<string,string>("","—"), new KeyValuePair<string,string>("Paid","بأجر"), new KeyValuePair<string,string>("Unpaid","بدون أجر") }; 
                colLhPayStatus.ItemsSource = new[]{ new KeyValuePair<string,string>("","—"), new KeyValuePair<string,string>("Paid","صُرف"), new KeyValuePair<string,string>("Due","مستحق") };
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtEditBtn.Text = "Edit";
                tabPersonal.Content = "👤 Personal"; tabWork.Content = "💼 Work"; tabSalary.Content = "💰 Salary & Bank";
                tabCareer.Content = "📈 Career"; tabDocuments.Content = "📎 Documents"; tabEmergency.Content = "🆘 Emergency";
                tabRequests.Content = "📝 Requests & Declarations";
                lblRequestsSection.Text = "Requests & Declarations";
                lblPickTemplate.Text = "Select template:"; lblPreview.Text = "Preview (fields auto-fill):";
                btnPrintDeclaration.Content = "🖨 Preview & Print"; txtNoTemplates.Text = "No templates — add them from the Declaration Templates screen";
                lblPersonalBasic.Text = "Basic Information"; lblIdentitySection.Text = "Identity & Passport"; lblContactSection.Text = "Contact Information";
                lblFullNameAr.Text = "Full Name (Arabic)"; lblFullNameEn.Text = "Full Name (English)"; lblGenderLabel.Text = "Gender";
                lblBirthDateLabel.Text = "Birth Date"; lblMaritalLabel.Text = "Marital Status"; lblNationalityLabel.Text = "Nationality";
                lblReligionLabel.Text = "Religion"; lblBloodLabel.Text = "Blood Type"; lblNidLabel.Text = "National ID";
                lblNidExpiryLabel.Text = "ID Expiry"; lblPassportLabel.Text = "Passport No"; lblPassExpLabel.Text = "Passport Expiry";
                lblPhoneLabel.Text = "Phone"; lblMobileLabel.Text = "Mobile"; lblEmailLabel.Text = "Work Email"; lblPersonalEmailLabel.Text = "Personal Email";
                lblCityCountryLabel.Text = "City / Country"; lblAddressLabel.Text = "Address";
                lblWorkSection.Text = "Work Information"; lblSubsidiaryLabel.Text = "Subsidiary"; lblDeptLabel.Text = "Department"; lblJobTitleLabel.Text = "Job Title"; lblGradeLabel.Text = "Job Grade";
                lblManagerLabel.Text = "Direct Manager"; lblHireDateLabel.Text = "Hire Date"; lblProbationLabel.Text = "Probation End";
                lblContractTypeLabel.Text = "Contract Type"; lblContractPeriodLabel.Text = "Contract Period";
                lblEmploymentTypeLabel.Text = "Employment Type";
                lblAccommodationLabel.Text = "Accommodation"; lblAccommodationLocLabel.Text = "Accommodation Location";
                lblTicketLabel.Text = "Ticket Entitlement / Family Status";
                lblParentLocationLabel.Text = "Parent Location";
                lblTicketSectorLabel.Text = "Air Ticket Sector";
                lblFamilyTicketsLabel.Text = "Family Air Tickets / Year";
                lblCompanyCarLabel.Text = "Company Car";
                lblQualLabel.Text = "Qualification"; lblSpecLabel.Text = "Specialization"; lblUniLabel.Text = "University";
                lblSalarySection.Text = "Salary"; lblCurrencyLabel.Text = "Currency"; lblPayMethodLabel.Text = "Payment Method";
                lblBankSection.Text = "Bank Information"; lblBankAccLabel.Text = "Account No"; lblIbanLabel.Text = "IBAN"; lblSocialLabel.Text = "Social Insurance";
                lblCareerSection.Text = "Career Timeline"; txtNoCareer.Text = "No career data found";
                lblDocsSection.Text = "Documents"; txtNoDocs.Text = "No documents found";
                lblEmergSection.Text = "Emergency Contacts"; txtNoEmergency.Text = "No emergency contacts found";
                txtStatus.Text = "Ready";
                tabLeaveHistory.Content = "🌴 Leave History";
                lblLeaveHistSection.Text = "Leave History";
                txtNoLeaveHistory.Text = "No imported leave history";
                btnExportLeaveHist.Content = "⬇ Export";
                btnExportLeaveHist.ToolTip = "Export this employee's leave history";
                tabIncrements.Content = "📊 Allowances & Increments";
                lblIncrementsSection.Text = "Increments"; txtNoIncrements.Text = "No increments recorded";
                colIncEffDate.Header = "Effective Date"; colIncType.Header = "Type"; colIncOld.Header = "Old Basic";
                colIncAmount.Header = "Increase"; colIncPct.Header = "%"; colIncNew.Header = "New Basic";
                colIncReason.Header = "Reason"; colIncStatus.Header = "Status";
                lblAllowancesSection.Text = "Allowances"; txtNoAllowances.Text = "No allowances recorded";
                colAlwType.Header = "Allowance Type"; colAlwMethod.Header = "Method"; colAlwAmount.Header = "Amount";
                lblBasicLabel.Text = "Basic Salary"; lblGrossLabel.Text = "Gross Salary (Basic + Allowances)";
                txtPassportAlert.Text = "Alert: passport not handed to the company — collect passport or review exit permit";
                colLhSeries.Header = "Series"; colLhType.Header = "Type";
                colLhWorkFrom.Header = "Work From"; colLhWorkTo.Header = "Work To";
                colLhAccrued.Header = "Accrued"; colLhTravelFrom.Header = "Travel From"; colLhTravelTo.Header = "Travel To";
                colLhTotalTaken.Header = "Total Taken"; colLhOver.Header = "Over/Emerg."; colLhRemarks.Header = "Remarks";
                colLhPayType.Header="Pay"; 
                colLhPayStatus.Header="Leave salary"; 
                colLhPayType.ItemsSource=new[]{new KeyValuePair<string,string>("","—"), new KeyValuePair<string,string>("Paid","Paid"), new KeyValuePair<string,string>("Unpaid","Unpaid")}; 
                colLhPayStatus.ItemsSource=new[]{new KeyValuePair<string,string>("","—"), new KeyValuePair<string,string>("Paid","Paid"), new KeyValuePair<string,string>("Due","Due")};
            }
        }

        /// <summary>
        /// Fills the search list with every employee's name in the interface language, with the
        /// code as value. Any query error leaves the list empty.
        /// </summary>
        private void LoadSearchEmp()
        {
            searchEmployee.Clear();
            string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            try { foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT emp_code, {nameCol} FROM employees ORDER BY {nameCol}").Rows) searchEmployee.AddItem(r[1]?.ToString() ?? "", r[0]?.ToString() ?? ""); } catch { }
        }

        /// <summary>
        /// Escape always opens the search popup. Enter loads the typed code after
        /// EmpNoDisplay.ResolveInput turns the displayed form back into a stored code, unless the
        /// box still holds the placeholder, in which case it opens the search instead.
        /// </summary>
        private void txtEmpCode_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                LoadSearchEmp();
                popupEmployeeSearch.Visibility = Visibility.Visible;
                popupEmployeeSearch.IsOpen = true;
                searchEmployee.Visibility = Visibility.Visible;
                // Focus moves into the search control so typing continues there without a click.
                Application.Current.Dispatcher.Invoke(() => searchEmployee.Focus());
            }
            else if (e.Key == Key.Enter)
            {
                if (txtEmpCode.Text != "EMP-00000") { _empId = Helpers.EmpNoDisplay.ResolveInput(txtEmpCode.Text); LoadProfile(); return; }
                LoadSearchEmp();
                popupEmployeeSearch.Visibility = Visibility.Visible;
                popupEmployeeSearch.IsOpen = true;
                searchEmployee.Visibility = Visibility.Visible;
                Application.Current.Dispatcher.Invoke(() => searchEmployee.Focus());
            }
        }

        /// <summary>
        /// The check is deferred to Background priority so focus has settled. The popup closes only
        /// when focus has left both the search control and the popup, not when it moves between
        /// them.
        /// </summary>
        private void searchEmployee_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => {
                if (!searchEmployee.IsKeyboardFocusWithin && !popupEmployeeSearch.IsKeyboardFocusWithin)
                {
                    popupEmployeeSearch.IsOpen = false;
                    searchEmployee.Visibility = Visibility.Collapsed;
                    popupEmployeeSearch.Visibility = Visibility.Collapsed;
                    txtEmpCode.Focus();
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Hides the search and returns focus to the code box so Enter and Escape work again.
        /// </summary>
        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            searchEmployee.Visibility = Visibility.Collapsed;
            popupEmployeeSearch.Visibility = Visibility.Collapsed;
            txtEmpCode.Focus();
        }

        /// <summary>
        /// Loads the chosen employee. The box first shows the raw code, and LoadProfile's header
        /// then rewrites it in display form through EmpNoDisplay.Display.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            searchEmployee.Visibility = Visibility.Collapsed;
            _empId = e.Code;
            txtEmpCode.Text = _empId;
            LoadProfile();
            txtEmpCode.Focus();
        }

        #endregion
    }
}
