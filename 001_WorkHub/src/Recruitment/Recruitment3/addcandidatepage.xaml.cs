/*
 * Provides a form for creating or editing a row in the candidates table. The constructor checks
 * the recruitment add or edit permission, sets the language and theme, and fills the lookup
 * combos. It then either loads an existing row by code or prepares a blank form with a generated
 * code. The CV and photo are uploaded as soon as they are picked, and only the returned server
 * paths are kept in fields until save. Saving builds one INSERT or UPDATE string from
 * quote-escaped form values and can record the change with the sync service. It then either resets
 * the form for another entry or closes the hosting window.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment3
{
    /// <summary>
    /// إضافة / تعديل مرشح
    /// </summary>
    public partial class AddCandidatePage : UserControl, IThemeable
    {
        // ── متغيرات ──
        private readonly int    _language;
        /// <summary>
        /// Current theme flag, reassigned by ApplyTheme whenever the host switches themes.
        /// </summary>
        private bool            _isDarkMode;
        /// <summary>
        /// Empty means add mode. Otherwise it holds the candidate_code of the row being edited,
        /// which SaveCandidate uses as the UPDATE key, and it is also set right after an insert.
        /// </summary>
        private string          _editingCode = "";
        /// <summary>
        /// Holds the server path returned by the upload or read from cv_path, not a local file
        /// path; txtCVPath only shows the file name.
        /// </summary>
        private string          _cvFilePath  = "";   // ← ملف الـ CV المحدد
        /// <summary>
        /// Same rule for the photo: a stored or uploaded path, written unchanged to photo_path on
        /// save.
        /// </summary>
        private string          _photoFilePath = ""; // ← ملف الصورة المحدد
        /// <summary>
        /// Stays null when no connection string is configured or construction throws, and every
        /// sync call below is skipped in that case.
        /// </summary>
        private readonly SyncService? _syncService;

        /// <summary>
        /// Opens in add mode by delegating with an empty code.
        /// </summary>
        public AddCandidatePage() : this("") { }

        public AddCandidatePage(string candidateCode)
        {
            InitializeComponent();
            _language  = App.Language;
            _isDarkMode = App.IsDarkMode;
            // A null argument is treated the same as an empty one, which means add mode.
            _editingCode = candidateCode ?? "";

            // ── صلاحيات: فتح المرشح ─ تعديل / فتح جديد ─ إضافة ──
            var cmpForPerm = !string.IsNullOrEmpty(_editingCode);
            // Edit permission is required when a code was passed, and add permission otherwise.
            if (!(cmpForPerm ? PermissionGate.CanEdit("recruitment") : PermissionGate.CanAdd("recruitment")))
            {
                PermissionGate.DenyAndClose(this);
                // Returning here leaves the combos unfilled and no data loaded, so nothing below
                // runs for a denied user.
                return;
            }
            // Button permissions are applied on Loaded, when the buttons defined in the markup
            // exist in the visual tree.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");

            // Errors while creating the sync service are swallowed, so the form still works
            // against the database alone.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // ApplyLanguage sets the add-mode title, and LoadExisting or InitNew overwrites it
            // afterwards, so this order matters for the edit title.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Combos must be filled before loading, because setting SelectedValue only matches
            // items already present in ItemsSource.
            LoadCombos();

            if (!string.IsNullOrEmpty(_editingCode))
                LoadExisting(_editingCode);
            else
                InitNew();
        }

        // ══════════════════════════════════
        // تحميل الـ Combos
        // ══════════════════════════════════
        private void LoadCombos()
        {
            // Language 0 shows Arabic captions; any other value shows English.
            bool ar = _language == 0;

            // Each combo displays Name and exposes Code as SelectedValue, and the Code is what
            // ends up in the database.
            cmbStatus.DisplayMemberPath  = "Name";
            cmbStatus.SelectedValuePath  = "Code";
            cmbStatus.ItemsSource = new[]
            {
                new LookupOption { Code = "New",          Name = ar ? "جديد"          : "New"           },
                new LookupOption { Code = "Screening",    Name = ar ? "فرز"           : "Screening"     },
                new LookupOption { Code = "Interview",    Name = ar ? "مقابلة"        : "Interview"     },
                new LookupOption { Code = "ShortListed",  Name = ar ? "قائمة قصيرة"  : "Short Listed"  },
                new LookupOption { Code = "Offered",      Name = ar ? "عرض مقدم"     : "Offered"       },
                new LookupOption { Code = "Hired",        Name = ar ? "تم التوظيف"   : "Hired"         },
                new LookupOption { Code = "Rejected",     Name = ar ? "مرفوض"        : "Rejected"      },
                new LookupOption { Code = "Withdrawn",    Name = ar ? "انسحب"        : "Withdrawn"     },
            };
            // Index 0 is New, so a fresh form starts in that status even before InitNew sets it by
            // value.
            cmbStatus.SelectedIndex = 0;

            cmbGender.DisplayMemberPath  = "Name";
            cmbGender.SelectedValuePath  = "Code";
            cmbGender.ItemsSource = new[]
            {
                new LookupOption { Code = "",  Name = ar ? "— غير محدد —" : "— Not Set —" },
                new LookupOption { Code = "M", Name = ar ? "ذكر"          : "Male"        },
                new LookupOption { Code = "F", Name = ar ? "أنثى"         : "Female"      },
            };
            cmbGender.SelectedIndex = 0;

            cmbQual.DisplayMemberPath = "Name";
            cmbQual.SelectedValuePath = "Code";
            // Codes are the strings 1 to 5. ComboVal wraps the chosen one as N'3' for
            // qualification_id, and the empty None option becomes NULL.
            cmbQual.ItemsSource = new[]
            {
                new LookupOption { Code = "",  Name = ar ? "— بدون —"         : "— None —"   },
                new LookupOption { Code = "1", Name = ar ? "ثانوية عامة"      : "High School" },
                new LookupOption { Code = "2", Name = ar ? "دبلوم"            : "Diploma"     },
                new LookupOption { Code = "3", Name = ar ? "بكالوريوس"        : "Bachelor"    },
                new LookupOption { Code = "4", Name = ar ? "ماجستير"          : "Master"      },
                new LookupOption { Code = "5", Name = ar ? "دكتوراه"          : "PhD"         },
            };
            cmbQual.SelectedIndex = 0;

            cmbSource.DisplayMemberPath  = "Name";
            cmbSource.SelectedValuePath  = "Code";
            // The empty code becomes NULL in the source column. LinkedIn and Indeed keep the same
            // caption in both languages.
            cmbSource.ItemsSource = new[]
            {
                new LookupOption { Code = "",          Name = ar ? "— غير محدد —" : "— Not Set —"       },
                new LookupOption { Code = "LinkedIn",  Name = "LinkedIn"                                 },
                new LookupOption { Code = "Indeed",    Name = "Indeed"                                   },
                new LookupOption { Code = "Website",   Name = ar ? "الموقع الرسمي" : "Company Website" },
                new LookupOption { Code = "Referral",  Name = ar ? "ترشيح"         : "Referral"          },
                new LookupOption { Code = "Agency",    Name = ar ? "وكالة توظيف"  : "Agency"            },
                new LookupOption { Code = "WalkIn",    Name = ar ? "حضور مباشر"   : "Walk-In"           },
                new LookupOption { Code = "Other",     Name = ar ? "أخرى"          : "Other"             },
            };
            cmbSource.SelectedIndex = 0;

            cmbRating.DisplayMemberPath  = "Name";
            cmbRating.SelectedValuePath  = "Code";
            // A list of object is used because it mixes a LookupOption with anonymous items; the
            // Name and Code paths are resolved by property name on each item.
            var ratings = new System.Collections.Generic.List<object>
            {
                new LookupOption { Code = "0", Name = ar ? "— بدون تقييم —" : "— No Rating —" },
            };
            // Builds filled and empty stars. For example, i = 3 gives ★★★☆☆ (3) with Code "3".
            for (int i = 1; i <= 5; i++)
                ratings.Add(new { Code = i.ToString(), Name = new string('★', i) + new string('☆', 5 - i) + $" ({i})" });
            cmbRating.ItemsSource = ratings;
            cmbRating.SelectedIndex = 0;
        }

        // ══════════════════════════════════
        // تهيئة مرشح جديد
        // ══════════════════════════════════
        private void InitNew()
        {
            // Asks the database for the next code in the CND sequence; see GenerateCode for how
            // the number is derived.
            txtCode.Text = GenerateCode();
            // Selects by value, so the status is New regardless of item order.
            cmbStatus.SelectedValue = "New";
            txtPageTitle.Text = _language == 0 ? "إضافة مرشح" : "Add Candidate";
        }

        // ══════════════════════════════════
        // تحميل بيانات مرشح موجود
        // ══════════════════════════════════
        private void LoadExisting(string code)
        {
            try
            {
                // Single quotes are doubled so the code fits inside the N'...' literal; for
                // example, A'1 becomes A''1.
                string safeCode = code.Replace("'", "''");
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT candidate_code,
                           full_name_ar, full_name_en,
                           email, phone, mobile, address,
                           gender, birth_date,
                           nationality, id_number,
                           qualification_id, experience_years,
                           faculty, grad_year,
                           certificates, experience, objective,
                           source, rating,
                           skills, notes,
                           cv_path, photo_path, status
                    FROM   candidates
                    WHERE  candidate_code = N'{safeCode}'");

                // An unknown code shows a failure status and falls back to a blank form with a
                // freshly generated code.
                if (dt.Rows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "المرشح غير موجود" : "Candidate not found", false);
                    InitNew();
                    return;
                }

                DataRow r = dt.Rows[0];

                // DBNull.ToString() returns an empty string, so null text columns show as empty
                // boxes.
                txtCode.Text         = r["candidate_code"]?.ToString() ?? "";
                txtNameAr.Text       = r["full_name_ar"]?.ToString() ?? "";
                txtNameEn.Text       = r["full_name_en"]?.ToString() ?? "";
                txtEmail.Text        = r["email"]?.ToString() ?? "";
                txtPhone.Text        = r["phone"]?.ToString() ?? "";
                txtMobile.Text       = r["mobile"]?.ToString() ?? "";
                txtAddress.Text      = r["address"]?.ToString() ?? "";
                txtNationality.Text  = r["nationality"]?.ToString() ?? "";
                txtIdNumber.Text     = r["id_number"]?.ToString() ?? "";
                // A null experience count shows as 0, the same value ClearForm puts back.
                txtExp.Text          = r["experience_years"] != DBNull.Value ? Convert.ToInt32(r["experience_years"]).ToString() : "0";
                txtFaculty.Text      = r["faculty"]?.ToString() ?? "";
                txtGradYear.Text     = r["grad_year"]?.ToString() ?? "";
                txtCertificates.Text = r["certificates"]?.ToString() ?? "";
                txtExperience.Text   = r["experience"]?.ToString() ?? "";
                txtObjective.Text    = r["objective"]?.ToString() ?? "";
                txtSkills.Text       = r["skills"]?.ToString() ?? "";
                txtNotes.Text        = r["notes"]?.ToString() ?? "";

                // ── ملفات ──
                _cvFilePath    = r["cv_path"]?.ToString()    ?? "";
                _photoFilePath = r["photo_path"]?.ToString() ?? "";
                // Only the file name part is displayed; the full path stays in the field for
                // saving.
                txtCVPath.Text    = string.IsNullOrEmpty(_cvFilePath)    ? "" : System.IO.Path.GetFileName(_cvFilePath);
                txtPhotoPath.Text = string.IsNullOrEmpty(_photoFilePath) ? "" : System.IO.Path.GetFileName(_photoFilePath);

                // A null birth date clears the picker instead of showing a default date.
                dpDOB.SelectedDate  = r["birth_date"] != DBNull.Value ? Convert.ToDateTime(r["birth_date"]) : (DateTime?)null;

                // Stored codes are matched against the Code values loaded in LoadCombos; a null
                // status selects New.
                cmbStatus.SelectedValue  = r["status"]?.ToString() ?? "New";
                cmbGender.SelectedValue  = r["gender"]?.ToString() ?? "";
                cmbQual.SelectedValue    = r["qualification_id"]?.ToString() ?? "";
                cmbSource.SelectedValue  = r["source"]?.ToString() ?? "";
                // Rating is matched as text, so a stored 4 becomes "4" to select the four-star
                // item, and null selects the no-rating item.
                cmbRating.SelectedValue  = r["rating"] != DBNull.Value ? Convert.ToInt32(r["rating"]).ToString() : "0";

                txtPageTitle.Text = _language == 0 ? "تعديل بيانات المرشح" : "Edit Candidate";
                UpdateStatus(_language == 0 ? "تم تحميل بيانات المرشح" : "Candidate loaded", true);
            }
            catch (Exception ex)
            {
                // Query or conversion errors are shown in the status bar, and fields set before
                // the failure keep their values.
                UpdateStatus(ex.Message, false);
            }
        }

        // ══════════════════════════════════
        // توليد كود
        // ══════════════════════════════════
        private string GenerateCode()
        {
            // If the query throws, the fallback code is CND followed by ten digits: the two-digit
            // year, month, day, hour and minute.
            try
            {
                // Reads the largest existing code that starts with CND.
                DataTable result = DatabaseHelper.ExecuteQuery(
                    "SELECT MAX(candidate_code) FROM candidates WHERE candidate_code LIKE N'CND%'");
                if (result.Rows.Count > 0)
                {
                    var val = result.Rows[0][0];
                    if (val != DBNull.Value)
                    {
                        string lastCode  = val.ToString() ?? "CND00000";
                        // Strips the three-letter prefix and keeps the numeric tail.
                        string numPart   = lastCode.Substring("CND".Length);
                        // Example: CND00042 gives 42, so the next code is CND00043. D5 only pads
                        // to at least five digits, so 99999 yields CND100000.
                        if (long.TryParse(numPart, out long num))
                            return "CND" + (num + 1).ToString("D5");
                    }
                }
                // No rows, a NULL maximum, or a non-numeric tail all start numbering at CND00001.
                return "CND00001";
            }
            catch { return "CND" + DateTime.Now.ToString("yyMMddHHmm"); }
        }

        // ══════════════════════════════════
        // رفع ملف المرشح
        // ══════════════════════════════════

        private async void BtnBrowseCV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Picks a file and uploads it at once under the cv category and the code currently
                // in txtCode, before the candidate itself is saved.
                var res = await FileUploadHelper.PickAndUploadAsync(
                    FileUploadHelper.CvFilter(),
                    FileUploadHelper.PickerTitle("اختر السيرة الذاتية", "Select CV"),
                    "cv", txtCode.Text?.Trim() ?? "");
                // A cancelled pick or a failed upload leaves the previously chosen CV path
                // untouched.
                if (res.Cancelled || !res.Success) return;
                // The server path is what gets saved, while the text box shows the original file
                // name.
                _cvFilePath      = res.ServerPath;
                txtCVPath.Text   = res.OriginalFileName;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Same flow as the CV button, with an image filter, the candidate_photo category, and a
        /// size cap of 2L * 1024 * 1024 = 2,097,152 bytes, computed in long arithmetic.
        /// </summary>
        private async void BtnBrowsePhoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var res = await FileUploadHelper.PickAndUploadAsync(
                    FileUploadHelper.ImagesFilter(),
                    FileUploadHelper.PickerTitle("اختر صورة شخصية", "Select Photo"),
                    "candidate_photo", txtCode.Text?.Trim() ?? "",
                    2L * 1024 * 1024);   // الصورة الشخصية ≤ 2 MB
                // As with the CV, a cancelled or failed pick keeps the earlier photo.
                if (res.Cancelled || !res.Success) return;
                _photoFilePath      = res.ServerPath;
                txtPhotoPath.Text   = res.OriginalFileName;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ══════════════════════════════════
        // حفظ
        // ══════════════════════════════════
        private void BtnSave_Click(object sender, RoutedEventArgs e)
            => SaveCandidate(false);

        /// <summary>
        /// Saves the candidate and then resets the form for another entry instead of closing.
        /// </summary>
        private void BtnSaveNew_Click(object sender, RoutedEventArgs e)
            => SaveCandidate(true);

        /// <summary>
        /// addNew decides what happens after a successful save: reset the form for another
        /// candidate, or close the host.
        /// </summary>
        private void SaveCandidate(bool addNew)
        {
            try
            {
                string code    = txtCode.Text.Trim();
                string nameAr  = txtNameAr.Text.Trim();
                string nameEn  = txtNameEn.Text.Trim();
                int    compId  = App.CompanyId;

                // Either name is enough and no other field is required; nothing is written when
                // both names are blank.
                if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn))
                {
                    UpdateStatus(_language == 0 ? "أدخل اسم المرشح" : "Enter candidate name", false);
                    return;
                }

                // ── بناء قيم SQL ──
                string cvPathVal  = _cvFilePath    ?? "";
                string photoVal   = _photoFilePath ?? "";
                // Every free-text value goes through S, so embedded single quotes are doubled
                // before the value is placed in an N'...' literal.
                string cvEsc  = S(code);
                string naEsc  = S(nameAr);
                string neEsc  = S(nameEn);
                string emEsc  = S(txtEmail.Text.Trim());
                string phEsc  = S(txtPhone.Text.Trim());
                string mbEsc  = S(txtMobile.Text.Trim());
                string adEsc  = S(txtAddress.Text.Trim());
                string natEsc = S(txtNationality.Text.Trim());
                string idEsc  = S(txtIdNumber.Text.Trim());
                string skEsc  = S(txtSkills.Text.Trim());
                string noEsc  = S(txtNotes.Text.Trim());
                string cvEsc2 = S(cvPathVal);
                string pvEsc  = S(photoVal);
                string facEsc = S(txtFaculty.Text.Trim());
                string gyEsc  = S(txtGradYear.Text.Trim());
                string certEsc= S(txtCertificates.Text.Trim());
                string expEsc = S(txtExperience.Text.Trim());
                string objEsc = S(txtObjective.Text.Trim());
                // Status and gender come from the fixed Code lists and are used as they are. When
                // no item is selected, status falls back to New.
                string status = cmbStatus.SelectedValue as string ?? "New";
                string gender = cmbGender.SelectedValue  as string ?? "";
                // ComboVal returns a ready SQL fragment: either the keyword NULL or a quoted
                // literal.
                string qual   = ComboVal(cmbQual);
                string source = cmbSource.SelectedValue as string ?? "";

                // Non-numeric experience text becomes 0; for example, "5 yrs" fails to parse and 0
                // is saved.
                int expYears = int.TryParse(txtExp.Text.Trim(), out int ex) ? ex : 0;
                // The rating code "0" to "5" becomes the stored integer, and no selection gives 0.
                int rating   = int.TryParse(cmbRating.SelectedValue as string, out int rt) ? rt : 0;

                // The date is written as a quoted yyyy-MM-dd literal, or as the bare keyword NULL
                // when no date is picked.
                string dobVal = dpDOB.SelectedDate.HasValue
                    ? $"'{dpDOB.SelectedDate.Value:yyyy-MM-dd}'"
                    : "NULL";

                // Gender and source become NULL when empty and N-quoted literals otherwise, so the
                // SQL below inserts them without adding quotes.
                string genderVal = string.IsNullOrEmpty(gender) ? "NULL" : $"N'{gender}'";
                string sourceVal = string.IsNullOrEmpty(source) ? "NULL" : $"N'{S(source)}'";

                // This is decided by _editingCode, not by txtCode, so it reflects how the page was
                // opened or whether an insert already happened.
                bool isEdit = !string.IsNullOrEmpty(_editingCode);

                // ── تعديل ──
                if (isEdit)
                {
                    // The WHERE key is the original code. candidate_code is not in the SET list,
                    // so changes typed into txtCode are not written.
                    string origEsc = S(_editingCode);
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE candidates SET
                            full_name_ar     = N'{naEsc}',
                            full_name_en     = N'{neEsc}',
                            email            = N'{emEsc}',
                            phone            = N'{phEsc}',
                            mobile           = N'{mbEsc}',
                            address          = N'{adEsc}',
                            gender           = {genderVal},
                            birth_date       = {dobVal},
                            nationality      = N'{natEsc}',
                            id_number        = N'{idEsc}',
                            qualification_id = {qual},
                            experience_years = {expYears},
                            faculty          = N'{facEsc}',
                            grad_year        = N'{gyEsc}',
                            certificates     = N'{certEsc}',
                            experience       = N'{expEsc}',
                            objective        = N'{objEsc}',
                            source           = {sourceVal},
                            rating           = {rating},
                            skills           = N'{skEsc}',
                            notes            = N'{noEsc}',
                            cv_path          = N'{cvEsc2}',
                            photo_path       = N'{pvEsc}',
                            status           = N'{status}',
                            Iding            = {App.UserCode},
                            pc_nm            = N'{Environment.MachineName}'
                        WHERE candidate_code = N'{origEsc}'");

                    // The sync snapshot uses the trimmed text without quote escaping. Gender,
                    // date, qualification and source are passed as SQL fragments, and
                    // BuildSyncData unwraps them.
                    if (_syncService != null)
                    {
                        var updateData = BuildSyncData(_editingCode, nameAr, nameEn, txtEmail.Text.Trim(), txtPhone.Text.Trim(), txtMobile.Text.Trim(), txtAddress.Text.Trim(),
                            genderVal, dobVal, txtNationality.Text.Trim(), txtIdNumber.Text.Trim(), qual, expYears, txtFaculty.Text.Trim(), txtGradYear.Text.Trim(), txtCertificates.Text.Trim(), txtExperience.Text.Trim(),
                            txtObjective.Text.Trim(), sourceVal, rating, txtSkills.Text.Trim(), txtNotes.Text.Trim(), cvPathVal, photoVal, status);
                        // The change is tracked with id 0, and the same snapshot is passed for
                        // both data arguments.
                        _syncService.TrackUpdate("candidates", 0, updateData, updateData);
                    }
                }
                else // ── إضافة ──
                {
                    // New rows also record the company, the user, and the machine name; created_by
                    // and Iding both take App.UserCode.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO candidates
                            (candidate_code,
                             full_name_ar, full_name_en,
                             email, phone, mobile, address,
                             gender, birth_date,
                             nationality, id_number,
                             qualification_id, experience_years,
                             faculty, grad_year,
                             certificates, experience, objective,
                             source, rating,
                             skills, notes,
                             cv_path, photo_path, status,
                             company_id, created_by, Iding, pc_nm)
                        VALUES
                            (N'{cvEsc}',
                             N'{naEsc}', N'{neEsc}',
                             N'{emEsc}', N'{phEsc}', N'{mbEsc}', N'{adEsc}',
                             {genderVal}, {dobVal},
                             N'{natEsc}', N'{idEsc}',
                             {qual}, {expYears},
                             N'{facEsc}', N'{gyEsc}',
                             N'{certEsc}', N'{expEsc}', N'{objEsc}',
                             {sourceVal}, {rating},
                             N'{skEsc}', N'{noEsc}',
                             N'{cvEsc2}', N'{pvEsc}', N'{status}',
                             {compId}, {App.UserCode}, {App.UserCode},
                             N'{Environment.MachineName}')");

                    // From here on the page counts as editing this code, so a later save on the
                    // same page updates this row instead of inserting it again.
                    _editingCode = code;
                    if (_syncService != null)
                    {
                        // The new row's Id is read as the largest Id in the table, right after the
                        // insert.
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM candidates");
                        var insertData = BuildSyncData(code, nameAr, nameEn, txtEmail.Text.Trim(), txtPhone.Text.Trim(), txtMobile.Text.Trim(), txtAddress.Text.Trim(),
                            genderVal, dobVal, txtNationality.Text.Trim(), txtIdNumber.Text.Trim(), qual, expYears, txtFaculty.Text.Trim(), txtGradYear.Text.Trim(), txtCertificates.Text.Trim(), txtExperience.Text.Trim(),
                            txtObjective.Text.Trim(), sourceVal, rating, txtSkills.Text.Trim(), txtNotes.Text.Trim(), cvPathVal, photoVal, status);
                        _syncService.TrackInsert("candidates", newId, insertData);
                    }
                }

                // The message uses isEdit, which was captured before _editingCode was changed, so
                // it still tells an update apart from an insert.
                UpdateStatus(_language == 0
                    ? (isEdit ? "تم التعديل" : "تم الحفظ")
                    : (isEdit ? "Updated" : "Saved"), true);

                if (addNew)
                {
                    // Clearing _editingCode returns the page to add mode before the form is reset
                    // and a new code is generated.
                    _editingCode = "";
                    ClearForm();
                    InitNew();
                }
                else
                {
                    CloseParentWindow();
                }
            }
            catch (Exception ex)
            {
                // Any database error is shown in the status bar and the form keeps its input, so
                // the user can correct it and save again.
                UpdateStatus(ex.Message, false);
            }
        }

        // ══════════════════════════════════
        // مساعدات
        // ══════════════════════════════════
        private static object BuildSyncData(
            string code, string nameAr, string nameEn, string email, string phone, string mobile,
            string address, string genderVal, string dob, string nationality, string idNumber,
            string qualVal, int expYears, string faculty, string gradYear, string certs, string exp,
            string objective, string sourceVal, int rating, string skills, string notes,
            string cvPath, string photoPath, string status)
            => new
            {
                  candidate_code = code, full_name_ar = nameAr, full_name_en = nameEn
                , email = email, phone = phone, mobile = mobile, address = address
                , gender = CleanStr(genderVal), birth_date = CleanStr(dob)
                , nationality = nationality, id_number = idNumber
                , qualification_id = CleanInt(qualVal), experience_years = expYears
                , faculty = faculty, grad_year = gradYear, certificates = certs
                , experience = exp, objective = objective
                , source = CleanStr(sourceVal), rating = rating
                , skills = skills, notes = notes
                , cv_path = cvPath, photo_path = photoPath, status = status
            };

        /// <summary>
        /// Doubles single quotes and turns null into an empty string; for example, it's becomes
        /// it''s.
        /// </summary>
        private static string S(string v) => (v ?? "").Replace("'", "''");

        /// <summary>
        /// Reverses a fragment built by ComboVal: NULL or empty gives 0, N'3' gives 3, and anything
        /// non-numeric after unwrapping also gives 0.
        /// </summary>
        private static int CleanInt(string val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return 0;
            return int.TryParse(val.Replace("N'", "").Replace("'", "").Trim(), out int n) ? n : 0;
        }

        /// <summary>
        /// Turns a SQL fragment back into plain text; for example, N'M' gives M, N'Referral' gives
        /// Referral, and NULL gives an empty string.
        /// </summary>
        private static string CleanStr(string val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return "";
            return val.Replace("N'", "").Replace("'", "").Trim();
        }

        /// <summary>
        /// Unwraps a fragment the same way as CleanInt but parses it as a decimal with the
        /// invariant culture, so the decimal point is always a dot; failures give 0.
        /// </summary>
        private static decimal CleanDec(string val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return 0;
            return decimal.TryParse(val.Replace("N'", "").Replace("'", "").Trim(),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out decimal n) ? n : 0;
        }

        /// <summary>
        /// An empty selection or a non-string value returns the keyword NULL; otherwise the code is
        /// escaped and N-quoted.
        /// </summary>
        private string ComboVal(ComboBox cmb)
        {
            string v = cmb.SelectedValue as string ?? "";
            return string.IsNullOrEmpty(v) ? "NULL" : $"N'{S(v)}'";
        }

        /// <summary>
        /// Resets the inputs and stored file paths but not txtCode or the page title, which InitNew
        /// sets afterwards.
        /// </summary>
        private void ClearForm()
        {
            txtNameAr.Text = txtNameEn.Text = txtEmail.Text = txtPhone.Text
                = txtMobile.Text = txtAddress.Text = txtNationality.Text
                = txtIdNumber.Text = txtSkills.Text = txtNotes.Text = "";
            txtFaculty.Text = txtGradYear.Text = txtCertificates.Text = "";
            txtExperience.Text = txtObjective.Text = "";
            txtExp.Text = "0";
            txtCVPath.Text = txtPhotoPath.Text = "";
            // Clearing the stored paths keeps the next candidate from being saved with the
            // previous candidate's files.
            _cvFilePath = _photoFilePath = "";
            dpDOB.SelectedDate = null;
            // Index 0 in every combo is the default or not-set item built in LoadCombos.
            cmbStatus.SelectedIndex = 0;
            cmbGender.SelectedIndex = 0;
            cmbQual.SelectedIndex   = 0;
            cmbSource.SelectedIndex = 0;
            cmbRating.SelectedIndex = 0;
        }

        // ══════════════════════════════════
        // أزرار
        // ══════════════════════════════════
        // زر تعليمات الشاشة
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window is shown in the page's current language.
            var help = new AddCandidateHelpWindow(_language);
            // Failures while assigning the owner are ignored, so the dialog still opens.
            try { help.Owner = Window.GetWindow(this); } catch { }
            help.ShowDialog();
        }

        /// <summary>
        /// Only hides this control; nothing in this page makes it visible again.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
            => this.Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object sender, RoutedEventArgs e)
            => CloseParentWindow();

        /// <summary>
        /// Tries hosts in order: a standalone window passed through Tag, then the desktop host,
        /// then any other window, and finally a plain content container whose content is cleared.
        /// </summary>
        private void CloseParentWindow()
        {
            // ① النافذة المخصّصة (خارج تبويب الموارد البشرية)
            if (Tag is Window standalone)
            {
                standalone.Close();
                return;
            }

            // ② داخل التبويب — ابحث عن حاوية التبويب
            var window = Window.GetWindow(this);
            // Inside the desktop host only the current page closes, not the whole application
            // window.
            if (window is desktop dt)
                dt.CloseCurrentPage();
            else if (window != null)
                window.Close();
            else if (Parent is ContentControl cc)
                cc.Content = null;
        }

        /// <summary>
        /// ok selects both the toast style and which of the two indicator colors is used.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the inline status text and indicator still update.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text       = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ══════════════════════════════════
        // IThemeable
        // ══════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // The flag is stored so the page keeps track of its current theme between calls.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                // These brush keys live in this control's own resources, so elements that look
                // them up here pick up the new palette.
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"]          = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"]          = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Parses a #RRGGBB string into a new brush on every call.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic mirrors the whole layout from right to left.
            this.FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // These are the add-mode captions; InitNew or LoadExisting replaces the title
            // afterwards.
            txtPageTitle.Text    = ar ? "إضافة مرشح"                        : "Add Candidate";
            txtPageSubtitle.Text = ar ? "تسجيل مرشح جديد في قاعدة البيانات" : "Register a new candidate";

            lblSec1.Text        = ar ? "البيانات الشخصية"    : "Personal Information";
            lblCode.Text        = ar ? "كود المرشح"          : "Candidate Code";
            lblStatus.Text      = ar ? "الحالة"              : "Status";
            lblNameAr.Text      = ar ? "الاسم بالعربية"      : "Arabic Name";
            lblNameEn.Text      = ar ? "الاسم بالإنجليزية"  : "English Name";
            lblGender.Text      = ar ? "الجنس"               : "Gender";
            lblDOB.Text         = ar ? "تاريخ الميلاد"       : "Date of Birth";
            lblNationality.Text = ar ? "الجنسية"             : "Nationality";
            lblIdNumber.Text    = ar ? "رقم الهوية"          : "ID Number";

            lblSec2.Text        = ar ? "التواصل والمستندات"  : "Contact & Documents";
            lblEmail.Text       = ar ? "البريد الإلكتروني"  : "Email";
            lblPhone.Text       = ar ? "رقم الهاتف"          : "Phone";
            lblMobile.Text      = ar ? "رقم الجوال"          : "Mobile";
            lblAddress.Text     = ar ? "العنوان"             : "Address";
            lblCV.Text          = ar ? "السيرة الذاتية (CV)": "CV / Resume";
            lblPhoto.Text       = ar ? "الصورة الشخصية"      : "Photo";
            txtBrowseCVBtn.Text = ar ? " اختيار ملف"         : " Browse";
            txtBrowsePhotoBtn.Text = ar ? " اختيار صورة"     : " Browse";

            lblSec3.Text        = ar ? "المؤهلات والتعليم"   : "Education & Qualifications";
            lblQual.Text        = ar ? "المؤهل العلمي"       : "Qualification";
            lblFaculty.Text     = ar ? "الكلية / التخصص"    : "Faculty / Major";
            lblGradYear.Text    = ar ? "سنة التخرج"          : "Graduation Year";
            lblCertificates.Text= ar ? "الشهادات"            : "Certificates";
            lblExp.Text         = ar ? "سنوات الخبرة"        : "Experience (years)";
            lblExperience.Text  = ar ? "الخبرات (من الـ CV)" : "Experience (from CV)";
            lblObjective.Text   = ar ? "الهدف الوظيفي"      : "Career Objective";

            lblSec4.Text        = ar ? "بيانات إضافية"       : "Additional Info";
            lblSource.Text      = ar ? "مصدر المرشح"        : "Source";
            lblRating.Text      = ar ? "التقييم المبدئي (1-5)": "Initial Rating (1-5)";
            lblSkills.Text      = ar ? "المهارات (مفصولة بفاصلة)": "Skills (comma separated)";
            lblNotes.Text       = ar ? "ملاحظات"             : "Notes";

            txtSaveBtn.Text    = ar ? "💾 حفظ"      : "💾 Save";
            txtSaveNewBtn.Text = ar ? "💾 حفظ وجديد": "💾 Save & New";

            // This is only the initial text; UpdateStatus replaces it after each load or save.
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
