/*
 * Drives a WPF page that creates a new job posting or edits an existing one in the job_postings
 * table, keyed by posting code. The constructor checks permissions, fills the combo boxes and then
 * either loads the row for the given code or prepares a fresh form with a generated code. Saving
 * builds an INSERT or UPDATE from the form fields, with quotes doubled, and then reports the
 * change to an optional sync service. The values sent to sync are parsed back out of the SQL
 * literals by the Clean helpers. Whether a save inserts or updates depends only on _editingCode,
 * which loading and inserting both change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment2 {

    /// <summary>شاشة إنشاء/تعديل إعلان وظيفي (Job Posting).
    /// تحميل الصفحة التعبوية من وإلى database.job_postings.
    /// نظام الكود: JPYYxxxx (سنة تلقائي)</summary>
    public partial class CreateJobPostingPage : UserControl, Interfaces.IThemeable {
        /// <summary>
        /// Read once from App at construction; 0 selects Arabic text and right-to-left layout, any
        /// other value English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Kept current by ApplyTheme, which the page also calls itself during construction.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Empty means the page is creating a posting; non-empty is the code of the row that
        /// SavePosting will UPDATE.
        /// </summary>
        private string _editingCode = "";
        /// <summary>
        /// Stays null when App.dbConns is empty or the SyncService constructor throws, so every use
        /// is guarded by a null check.
        /// </summary>
        private readonly SyncService _syncService;

        /// <summary>
        /// The parameterless form passes an empty code, which opens the page in create mode.
        /// </summary>
        public CreateJobPostingPage()
            : this("") { }

        public CreateJobPostingPage(string postingCode) {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // A null code is normalised to empty so the isEdit test and later checks need no null
            // handling.
            _editingCode = postingCode ?? "";

            bool isEdit = !string.IsNullOrEmpty(_editingCode);
            // Edit mode needs the edit right and create mode the add right; on denial the
            // constructor returns at once, so combos, language and theme are never set up.
            if (isEdit ? !PermissionGate.CanEdit("recruitment") : !PermissionGate.CanAdd("recruitment")) { PermissionGate.DenyAndClose(this); return; }
            // Button permissions are applied on Loaded, after the visual tree exists, rather than
            // here.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");

            // Sync is optional: any failure while creating the service is swallowed and saves
            // still go to the database without tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // ApplyLanguage writes the create-mode title and the "Ready" status, so it must run
            // before LoadExisting, whose edit title and load message overwrite them.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Combos are filled before LoadExisting because setting SelectedValue only matches
            // items that are already in ItemsSource.
            LoadCombos();
            if (isEdit)
                LoadExisting(_editingCode);
            else
                InitNew();
        }

        // ======================== Combos ========================
        private void LoadCombos() {
            // Fills the status and minimum-qualification combos from fixed lists and the category,
            // employment-type and department combos from their lookup tables, each with an
            // empty-code first entry. cid is read here but no query in this method filters on it.
            int cid = App.CompanyId;
            string nameCol = _language == 0 ? "aname" : "ename";

            // الحالة
            var statusOpts = new List<object> {
                new LookupOption { Code = "Draft", Name = _language == 0 ? "مسودة" : "Draft" },
                new LookupOption { Code = "Open", Name = _language == 0 ? "مفتوح" : "Open" },
                new LookupOption { Code = "Closed", Name = _language == 0 ? "مغلق" : "Closed" },
                new LookupOption { Code = "OnHold", Name = _language == 0 ? "معلّق" : "On Hold" },
                new LookupOption { Code = "Cancelled", Name = _language == 0 ? "ملغي" : "Cancelled" },
            };
            // The Code property is the selected value, so SavePosting and LoadExisting work with
            // codes such as "Draft" while the user sees the localized Name.
            cmbStatus.DisplayMemberPath = "Name";
            cmbStatus.SelectedValuePath = "Code";
            cmbStatus.ItemsSource = statusOpts;
            // Index 0 is "Draft", the default for a new posting.
            cmbStatus.SelectedIndex = 0;

            // التصنيفات المساندة
            LoadLookup(cmbCategory, "job_categories", nameCol, cid, _language == 0 ? "— اختر التصنيف —" : "— Select Category —");
            LoadLookup(cmbEmpType, "employment_types", nameCol, cid, _language == 0 ? "— اختر نوع التوظيف —" : "— Select Type —");
            LoadLookup(cmbDept, "departments", nameCol, cid, _language == 0 ? "— اختر القسم —" : "— Select Department —");

            // الحد الأدنى للمؤهل
            var minQualOpts = new List<object> {
                new LookupOption { Code = "", Name = _language == 0 ? "— بدون —" : "— None —" },
                new LookupOption { Code = "1", Name = _language == 0 ? "ثانوية عامة" : "High School" },
                new LookupOption { Code = "2", Name = _language == 0 ? "دبلوم" : "Diploma" },
                new LookupOption { Code = "3", Name = _language == 0 ? "بكالوريوس" : "Bachelor" },
                new LookupOption { Code = "4", Name = _language == 0 ? "ماجستير" : "Master" },
                new LookupOption { Code = "5", Name = _language == 0 ? "دكتوراه" : "PhD" },
            };
            cmbMinQual.DisplayMemberPath = "Name";
            cmbMinQual.SelectedValuePath = "Code";
            cmbMinQual.ItemsSource = minQualOpts;
            cmbMinQual.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds a placeholder-first list from any table with code, name and is_active columns,
        /// sorted by the chosen language's name column. On any exception the combo gets a single
        /// "—" item with an empty code, so saving still writes NULL for it.
        /// </summary>
        private void LoadLookup(ComboBox cmb, string table, string nameCol, int cid, string defaultText) {
            try {
                var list = new List<object> {
                    new LookupOption { Code = "", Name = defaultText }
                };
                // Table and column names are placed into the SQL text directly; callers pass only
                // fixed table names and "aname" or "ename".
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nameCol} as lname FROM {table} WHERE is_active=1  ORDER BY {nameCol}");
                foreach (DataRow r in dt.Rows)
                    list.Add(new LookupOption { Code = r["code"]?.ToString() ?? "", Name = r["lname"]?.ToString() ?? "" });

                cmb.DisplayMemberPath = "Name";
                cmb.SelectedValuePath = "Code";
                cmb.ItemsSource = list;
                cmb.SelectedIndex = 0;
            } catch {
                // The fallback item has an empty code, so an unreachable lookup behaves as
                // "nothing selected" rather than leaving the combo empty.
                cmb.ItemsSource = new LookupOption[] { new LookupOption { Code = "", Name = "—" } };
                cmb.SelectedIndex = 0;
            }
        }

        // ======================== Init ========================
        private void InitNew() {
            // The code is generated from the database when the form opens; nothing here reserves
            // it, and SavePosting inserts whatever txtCode holds.
            txtCode.Text = GenerateCode();
            dpPostDate.SelectedDate = DateTime.Today;
            // The closing date defaults to thirty days after the posting date.
            dpCloseDate.SelectedDate = DateTime.Today.AddDays(30);
            cmbStatus.SelectedValue = "Draft";
            txtPageTitle.Text = _language == 0 ? "إنشاء إعلان وظيفي" : "Create Job Posting";
        }

        /// <summary>
        /// Reads one row by posting code and copies each column into its control. A missing row
        /// switches the page to create mode.
        /// </summary>
        private void LoadExisting(string code) {
            try {
                // Single quotes are doubled because the code is placed inside an N'...' literal in
                // the query text.
                string escaped = code.Replace("'", "''");
                int cid = App.CompanyId;

                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT posting_code, job_title, job_title_ar, job_category_id, dept_id,
                           employment_type_id, branch_id, vacancies, description, requirements,
                           min_experience_years, min_qualification_id,
                           salary_from, salary_to, show_salary,
                           posting_date, closing_date, status, published_channels
                    FROM job_postings
                    WHERE posting_code=N'{escaped}' ");

                if (dt.Rows.Count == 0) {
                    UpdateStatus(_language == 0 ? "لم يتم العثور على الإعلان" : "Posting not found", false);
                    // Clearing _editingCode turns the next save into an INSERT, and InitNew gives
                    // the form a newly generated code.
                    _editingCode = "";
                    InitNew();
                    return;
                }

                var r = dt.Rows[0];
                // A NULL column comes back as DBNull, whose ToString is an empty string, so the ??
                // "" fallbacks here only apply to a null indexer result.
                txtCode.Text = r["posting_code"]?.ToString() ?? "";
                txtJobTitle.Text = r["job_title"]?.ToString() ?? "";
                txtJobTitleAr.Text = r["job_title_ar"]?.ToString() ?? "";
                // A NULL vacancy count shows as 1 and a NULL minimum experience as 0, the same
                // defaults SavePosting uses for unparsable input.
                txtVacancies.Text = r["vacancies"] != DBNull.Value ? Convert.ToInt32(r["vacancies"]).ToString() : "1";
                txtDescription.Text = r["description"]?.ToString() ?? "";
                txtRequirements.Text = r["requirements"]?.ToString() ?? "";
                txtMinExp.Text = r["min_experience_years"] != DBNull.Value ? Convert.ToInt32(r["min_experience_years"]).ToString() : "0";
                txtChannels.Text = r["published_channels"]?.ToString() ?? "";
                // F0 rounds to a whole number for display, so a stored 1500.75 shows as 1501.
                txtSalaryFrom.Text = r["salary_from"] != DBNull.Value ? Convert.ToDecimal(r["salary_from"]).ToString("F0") : "";
                txtSalaryTo.Text = r["salary_to"] != DBNull.Value ? Convert.ToDecimal(r["salary_to"]).ToString("F0") : "";
                // NULL counts as unchecked; otherwise the stored value is converted to a boolean.
                chkShowSalary.IsChecked = r["show_salary"] != DBNull.Value && Convert.ToBoolean(r["show_salary"]);
                dpPostDate.SelectedDate = r["posting_date"] != DBNull.Value ? Convert.ToDateTime(r["posting_date"]) : (DateTime?)null;
                dpCloseDate.SelectedDate = r["closing_date"] != DBNull.Value ? Convert.ToDateTime(r["closing_date"]) : (DateTime?)null;
                // A status code that is not in the status list matches no item.
                cmbStatus.SelectedValue = r["status"]?.ToString() ?? "Draft";

                // تصنيفات
                cmbCategory.SelectedValue = r["job_category_id"]?.ToString() ?? "";
                cmbEmpType.SelectedValue = r["employment_type_id"]?.ToString() ?? "";
                cmbDept.SelectedValue = r["dept_id"]?.ToString() ?? "";
                // cmbBranch is not filled by LoadCombos, so this selection only works if the
                // combo's items come from elsewhere.
                cmbBranch.SelectedValue = r["branch_id"]?.ToString() ?? "";
                cmbMinQual.SelectedValue = r["min_qualification_id"]?.ToString() ?? "";

                // Edit mode replaces the create-mode title that ApplyLanguage wrote.
                txtPageTitle.Text = _language == 0 ? "تعديل الإعلان الوظيفي" : "Edit Job Posting";
                UpdateStatus(_language == 0 ? "تم تحميل الإعلان" : "Posting loaded", true);
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ======================== Code Generation ========================
        private string GenerateCode() {
            // Codes are "JP", a two-digit year and a four-digit sequence. For prefix "JPyy" with
            // highest code "JPyy0041", the text after the prefix is "0041", which parses to 41, so
            // the result is "JPyy0042".
            try {
                string prefix = "JP";
                // Despite the variable name, the "yy" format gives only the two-digit year.
                string yymm = DateTime.Now.ToString("yy");
                string prefixFull = prefix + yymm;

                // MAX compares the codes as strings; this matches numeric order as long as every
                // suffix has the same number of digits.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT MAX(posting_code) FROM job_postings WHERE posting_code LIKE N'{prefixFull}%' ");
                // If there is no match, the column is NULL or the suffix is not numeric, the code
                // falls through to sequence 0001. D4 pads to four digits, and sequence 10000 or
                // higher gets five.
                if (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value && int.TryParse(dt.Rows[0][0].ToString().Substring(prefixFull.Length), out int num))
                    return prefixFull + (num + 1).ToString("D4");

                return prefixFull + "0001";
            } catch {
                // If the query throws, the code is built from the current time down to the minute
                // instead of a sequence.
                return "JP" + DateTime.Now.ToString("yyMMddHHmm");
            }
        }

        // ======================== Events ========================
        private void BtnDraft_Click(object sender, RoutedEventArgs e) => SavePosting("Draft");
        /// <summary>
        /// Draft always saves as "Draft"; Save uses the status chosen in the combo, or "Open" when
        /// nothing is selected.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e) => SavePosting(cmbStatus.SelectedValue as string ?? "Open");

        /// <summary>
        /// Turns every field into a SQL literal, runs an UPDATE when _editingCode is set and an
        /// INSERT otherwise, reports the change to sync, and then closes the page. Any exception is
        /// shown in the status bar and the page stays open.
        /// </summary>
        private void SavePosting(string status) {
            try {
                string code = txtCode.Text.Trim();
                string jobTitle = txtJobTitle.Text.Trim();
                string jobTitleAr = txtJobTitleAr.Text.Trim();
                int cid = App.CompanyId;

                // Either title is enough; only when both are empty is the save refused.
                if (string.IsNullOrEmpty(jobTitle) && string.IsNullOrEmpty(jobTitleAr)) {
                    UpdateStatus(_language == 0 ? "أدخل المسمى الوظيفي" : "Enter job title", false);
                    return;
                }

                // Every text value is quote-doubled here because all values are placed inside
                // N'...' literals in the SQL text.
                string escCode = code.Replace("'", "''");
                string escTitle = jobTitle.Replace("'", "''");
                string escTitleAr = jobTitleAr.Replace("'", "''");
                string escDesc = txtDescription.Text.Trim().Replace("'", "''");
                string escReq = txtRequirements.Text.Trim().Replace("'", "''");
                string escChannels = txtChannels.Text.Trim().Replace("'", "''");
                string escStatus = status.Replace("'", "''");

                // An unparsable vacancy count falls back to 1 and an unparsable minimum experience
                // to 0, without an error message.
                int vacancies = int.TryParse(txtVacancies.Text.Trim(), out int v) ? v : 1;
                int minExp = int.TryParse(txtMinExp.Text.Trim(), out int me) ? me : 0;

                string qCategory = ComboVal(cmbCategory);
                string qEmpType = ComboVal(cmbEmpType);
                string qDept = ComboVal(cmbDept);
                string qBranch = ComboVal(cmbBranch);
                string qMinQual = ComboVal(cmbMinQual);

                // Salaries are parsed with the current culture but written with the invariant
                // culture, so the SQL always uses '.' as the decimal separator; in an en-US
                // culture "1,500" becomes 1500.00. Empty or invalid input becomes NULL.
                string qSalaryFrom = decimal.TryParse(txtSalaryFrom.Text.Trim(), out decimal sf) ? sf.ToString("F2", CultureInfo.InvariantCulture) : "NULL";
                string qSalaryTo = decimal.TryParse(txtSalaryTo.Text.Trim(), out decimal st) ? st.ToString("F2", CultureInfo.InvariantCulture) : "NULL";
                int showSalary = chkShowSalary.IsChecked == true ? 1 : 0;

                // Dates are written as quoted yyyy-MM-dd literals, or NULL when no date is picked.
                string qPostDate = dpPostDate.SelectedDate.HasValue ? $"'{dpPostDate.SelectedDate.Value:yyyy-MM-dd}'" : "NULL";
                string qCloseDate = dpCloseDate.SelectedDate.HasValue ? $"'{dpCloseDate.SelectedDate.Value:yyyy-MM-dd}'" : "NULL";

                // The WHERE clause uses _editingCode, not the code text box, so the row that was
                // loaded is the one updated.
                if (!string.IsNullOrEmpty(_editingCode)) {
                    string editEsc = _editingCode.Replace("'", "''");
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE job_postings SET
                            job_title=N'{escTitle}', job_title_ar=N'{escTitleAr}',
                            job_category_id={qCategory}, dept_id={qDept},
                            employment_type_id={qEmpType}, branch_id={qBranch},
                            vacancies={vacancies}, description=N'{escDesc}', requirements=N'{escReq}',
                            min_experience_years={minExp}, min_qualification_id={qMinQual},
                            salary_from={qSalaryFrom}, salary_to={qSalaryTo}, show_salary={showSalary},
                            posting_date={qPostDate}, closing_date={qCloseDate},
                            status=N'{escStatus}', published_channels=N'{escChannels}',
                            modified_by={App.UserCode}, modified_date=GETDATE(),
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE posting_code=N'{editEsc}' ");
                    // Passes id 0 and two snapshots of the same row: the first uses the
                    // quote-doubled strings, the second the raw trimmed text. The Clean helpers
                    // turn the SQL literals back into plain ints, decimals and strings.
                    if (_syncService != null)
                        _syncService.TrackUpdate("job_postings", 0,
                            new {
                                posting_code = editEsc, job_title = escTitle, job_title_ar = escTitleAr,
                                job_category_id = CleanInt(qCategory), dept_id = CleanInt(qDept),
                                employment_type_id = CleanInt(qEmpType), branch_id = CleanInt(qBranch),
                                vacancies, description = escDesc, requirements = escReq,
                                min_experience_years = minExp, min_qualification_id = CleanInt(qMinQual),
                                salary_from = CleanDec(qSalaryFrom), salary_to = CleanDec(qSalaryTo),
                                show_salary = showSalary == 1,
                                posting_date = CleanStr(qPostDate), closing_date = CleanStr(qCloseDate),
                                status = escStatus, published_channels = escChannels
                            },
                            new {
                                posting_code = _editingCode, job_title = jobTitle, job_title_ar = jobTitleAr,
                                job_category_id = CleanInt(qCategory), dept_id = CleanInt(qDept),
                                employment_type_id = CleanInt(qEmpType), branch_id = CleanInt(qBranch),
                                vacancies, description = txtDescription.Text.Trim(), requirements = txtRequirements.Text.Trim(),
                                min_experience_years = minExp, min_qualification_id = CleanInt(qMinQual),
                                salary_from = CleanDec(qSalaryFrom), salary_to = CleanDec(qSalaryTo),
                                show_salary = showSalary == 1,
                                posting_date = CleanStr(qPostDate), closing_date = CleanStr(qCloseDate),
                                status, published_channels = txtChannels.Text.Trim()
                            });
                } else {
                    // New rows start with total_applications 0 and take company_id from
                    // App.CompanyId.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO job_postings
                            (posting_code, job_title, job_title_ar, job_category_id, dept_id,
                             employment_type_id, branch_id, vacancies, description, requirements,
                             min_experience_years, min_qualification_id,
                             salary_from, salary_to, show_salary,
                             posting_date, closing_date, status, published_channels,
                             total_applications, company_id, created_by, Iding, pc_nm)
                        VALUES
                            (N'{escCode}', N'{escTitle}', N'{escTitleAr}',
                             {qCategory}, {qDept}, {qEmpType}, {qBranch},
                             {vacancies}, N'{escDesc}', N'{escReq}',
                             {minExp}, {qMinQual},
                             {qSalaryFrom}, {qSalaryTo}, {showSalary},
                             {qPostDate}, {qCloseDate}, N'{escStatus}', N'{escChannels}',
                             0, {cid}, {App.UserCode}, {App.UserCode}, N'{Environment.MachineName}')");
                    // Once inserted, the page is in edit mode for this code, so any later save
                    // from it runs UPDATE instead of a second INSERT.
                    _editingCode = code;
                    if (_syncService != null) {
                        // The id reported to sync is read as the highest Id in job_postings right
                        // after the insert.
                        int idEvent = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM job_postings");
                        _syncService.TrackInsert("job_postings", idEvent, new {
                            posting_code = code, job_title = jobTitle, job_title_ar = jobTitleAr,
                            job_category_id = CleanInt(qCategory), dept_id = CleanInt(qDept),
                            employment_type_id = CleanInt(qEmpType), branch_id = CleanInt(qBranch),
                            vacancies, description = txtDescription.Text.Trim(), requirements = txtRequirements.Text.Trim(),
                            min_experience_years = minExp, min_qualification_id = CleanInt(qMinQual),
                            salary_from = CleanDec(qSalaryFrom), salary_to = CleanDec(qSalaryTo),
                            show_salary = showSalary == 1,
                            posting_date = CleanStr(qPostDate), closing_date = CleanStr(qCloseDate),
                            status, published_channels = txtChannels.Text.Trim(),
                            total_applications = 0
                        });
                    }
                }

                // The message depends only on whether the saved status is "Draft", whichever
                // button was used.
                string msg = status == "Draft"
                    ? (_language == 0 ? "تم الحفظ كمسودة" : "Saved as draft")
                    : (_language == 0 ? "تم الحفظ والنشر" : "Saved and published");
                UpdateStatus(msg, true);
                // The page closes only after a successful save; on failure the catch leaves it
                // open with the error shown.
                CloseParentWindow();
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ======================== Helpers ========================

        private string ComboVal(ComboBox cmb) {
            // Turns the selected code into a SQL literal: an empty code becomes NULL, "12" becomes
            // N'12', and "O'N" becomes N'O''N'.
            string val = cmb.SelectedValue as string ?? "";
            return string.IsNullOrEmpty(val) ? "NULL" : "N'" + val.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Reverses ComboVal for sync: N'12' gives 12, while NULL or a non-numeric code gives 0.
        /// </summary>
        private static int CleanInt(string val) {
            if (string.IsNullOrEmpty(val) || val == "NULL") return 0;
            return int.TryParse(val.Replace("N'", "").Replace("'", "").Trim(), out int v) ? v : 0;
        }

        /// <summary>
        /// Removes the quotes from a literal such as a quoted date, and returns an empty string for
        /// NULL.
        /// </summary>
        private static string CleanStr(string val) {
            if (string.IsNullOrEmpty(val) || val == "NULL") return "";
            return val.Replace("N'", "").Replace("'", "").Trim();
        }

        /// <summary>
        /// Parses with the invariant culture to match the F2 text SQL received, so "1500.00" gives
        /// 1500.00m; NULL gives 0.
        /// </summary>
        private static decimal CleanDec(string val) {
            if (string.IsNullOrEmpty(val) || val == "NULL") return 0m;
            return decimal.TryParse(val.Replace("N'", "").Replace("'", "").Trim(), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out decimal v) ? v : 0m;
        }

        /// <summary>
        /// Opens help as a modal dialog; if the owner cannot be set, the dialog still opens without
        /// one.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e) {
            var win = new CreateJobPostingHelpWindow(_language);
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ShowDialog();
        }
        /// <summary>
        /// Minimizing only collapses this control; it stays alive and keeps its field values.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            CloseParentWindow();
        }

        /// <summary>ابحث عن النافذة الأب (Window) والصفحة الأم (ContentControl) وأغلقها.</summary>
        private void CloseParentWindow() {
            // 1. إذا كان Tag يحتوي النافذة نفسها (عند الفتح كنافذة منفصلة)
            if (Tag is Window w1) { w1.Close(); return; }
            // 2. إذا كان للنافذة الأم
            var parent = Window.GetWindow(this);
            // When the host window is a desktop, only its current page is closed rather than the
            // whole window.
            if (parent is desktop d) { d.CloseCurrentPage(); return; }
            // Any other host window is closed entirely; clearing a parent ContentControl is used
            // only when there is no window at all.
            if (parent != null) { parent.Close(); return; }
            // 3. آخر حل: تفريغ الحاوية
            if (Parent is ContentControl cc) cc.Content = null;
        }

                /// <summary>
                /// A toast failure is ignored, so the status text and indicator colour are still
                /// updated; ok selects one of two fixed colours.
                /// </summary>
                private void UpdateStatus(string msg, bool ok) {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the brushes stored under fixed keys in this control's Resources and sets the
        /// grid background directly. Called from the constructor and through IThemeable when the
        /// theme changes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) {
            _isDarkMode = isDarkMode;
            if (isDarkMode) {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            } else {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// The hex string is converted through ColorConverter, so it must be a valid colour string
        /// or the call throws.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the layout direction and every label for the current language. It runs once, in the
        /// constructor, and is never called again if App.Language changes later.
        /// </summary>
        private void ApplyLanguage() {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // This is always the create-mode title; LoadExisting replaces it when a row is loaded.
            txtPageTitle.Text = ar ? "إنشاء إعلان وظيفي" : "Create Job Posting";
            txtPageSubtitle.Text = ar ? "نشر فرصة عمل جديدة" : "Publish a new job opportunity";

            // Section 1
            lblSec1.Text = ar ? "المعلومات الأساسية" : "Basic Information";
            lblCode.Text = ar ? "كود الإعلان" : "Posting Code";
            lblStatus.Text = ar ? "الحالة" : "Status";
            lblJobTitle.Text = ar ? "المسمى الوظيفي (إنجليزي)" : "Job Title (English)";
            lblJobTitleAr.Text = ar ? "المسمى الوظيفي (عربي)" : "Job Title (Arabic)";
            lblCategory.Text = ar ? "التصنيف الوظيفي" : "Job Category";
            lblEmpType.Text = ar ? "نوع التوظيف" : "Employment Type";
            lblDept.Text = ar ? "القسم" : "Department";
            lblBranch.Text = ar ? "الفرع" : "Branch";
            lblVacancies.Text = ar ? "عدد الشواغر" : "Vacancies";
            lblChannels.Text = ar ? "قنوات النشر" : "Published Channels";

            // Section 2
            lblSec2.Text = ar ? "المتطلبات" : "Requirements";
            lblMinExp.Text = ar ? "الحد الأدنى للخبرة (سنوات)" : "Min Experience (years)";
            lblMinQual.Text = ar ? "الحد الأدنى للمؤهل" : "Min Qualification";
            lblDescription.Text = ar ? "الوصف الوظيفي" : "Job Description";
            lblRequirements.Text = ar ? "المتطلبات التفصيلية" : "Detailed Requirements";

            // Section 3
            lblSec3.Text = ar ? "الراتب والتواريخ" : "Salary & Dates";
            lblSalaryFrom.Text = ar ? "الراتب من" : "Salary From";
            lblSalaryTo.Text = ar ? "الراتب إلى" : "Salary To";
            lblShowSalary.Text = ar ? "إظهار الراتب" : "Show Salary";
            lblPostDate.Text = ar ? "تاريخ النشر" : "Posting Date";
            lblCloseDate.Text = ar ? "تاريخ الإغلاق" : "Closing Date";

            // Buttons
            txtDraftBtn.Text = ar ? "📝 حفظ كمسودة" : "📝 Save Draft";
            txtSaveBtn.Text = ar ? "💾 حفظ ونشر" : "💾 Save & Publish";

            // The initial "Ready" text is replaced by the first UpdateStatus call.
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
