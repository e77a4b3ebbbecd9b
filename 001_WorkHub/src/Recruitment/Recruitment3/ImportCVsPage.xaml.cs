/*
 * Imports a batch of CV files from disk as candidate records. Files come from a browse dialog or a
 * drag-and-drop and are listed in a grid; BtnImport_Click then walks that list one file at a time.
 * For each file it skips names already recorded, uploads the file, optionally runs AI parsing,
 * inserts a candidate row, and optionally links it to a job posting. When a sync service exists it
 * also records each insert and update for sync. The _isImporting flag blocks every list-changing
 * handler while the awaited import loop is running, and each row's result column is updated in
 * place as the loop goes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Recruitment.Recruitment3
{
    public partial class ImportCVsPage : UserControl, IThemeable
    {
        /// <summary>
        /// When 0, every label, message and status uses Arabic text and the page flows right to
        /// left; any other value uses English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when the connection string is empty or construction throws. Every sync step
        /// in the import checks for null first, so sync is skipped and import still works.
        /// </summary>
        private readonly SyncService? _syncService;
        /// <summary>
        /// Rows shown in dgFiles. The grid is bound to this same list, and the import loop writes
        /// results straight into its rows.
        /// </summary>
        private List<CVFileRow> _files = new();
        /// <summary>
        /// Set only for the duration of BtnImport_Click. The loop awaits between files, so UI
        /// events can fire mid-import; browse, drop and clear check this flag so _files is not
        /// changed while the loop indexes into it.
        /// </summary>
        private bool _isImporting;

        public ImportCVsPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // A denied user gets the page closed, and the constructor returns before the sync
            // service, combos and grid are set up.
            if (!Work_Hub.Services.PermissionGate.CanAdd("recruitment"))
            {
                Work_Hub.Services.PermissionGate.DenyAndClose(this);
                return;
            }
            // Button permissions are applied on Loaded, not here, because the buttons are only in
            // the visual tree once the control has loaded.
            this.Loaded += (s,e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "recruitment");

            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Order matters: ApplyLanguage sets the AI checkbox label, and ApplyPlanRestrictions
            // runs last so that its restricted label replaces that text on lower plans.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadCombos();
            RefreshGrid();
            ApplyPlanRestrictions();
        }

        // ══════════════════════════════════════════════════════
        //  Plan restrictions for AI
        // ══════════════════════════════════════════════════════
        private static bool IsAiAllowed()
        {
            // Only these four plans allow AI parsing; any other plan value, including ones added
            // later, is denied.
            return App.SubscriptionPlan == SubscriptionPlan.Business
                || App.SubscriptionPlan == SubscriptionPlan.Professional
                || App.SubscriptionPlan == SubscriptionPlan.Enterprise
                || App.SubscriptionPlan == SubscriptionPlan.Corporate;
        }

        /// <summary>
        /// Unchecks and disables the AI checkbox and rewrites its label in a muted colour on plans
        /// without AI. Allowed plans keep the checkbox as the XAML defines it.
        /// </summary>
        private void ApplyPlanRestrictions()
        {
            if (!IsAiAllowed())
            {
                // Disable AI checkbox for lower plans
                chkAiParse.IsChecked = false;
                chkAiParse.IsEnabled = false;
                bool ar = _language == 0;
                chkAiParseLabel.Text = ar
                    ? "🤖 تحليل AI — متاح من باقة Business فأعلى"
                    : "🤖 AI Parsing — Available from Business plan and above";
                chkAiParseLabel.Foreground = ToBrush("#94A3B8");
            }
        }

        // ══════════════════════════════════════════════════════
        //  Load Combos
        // ══════════════════════════════════════════════════════
        private void LoadCombos()
        {
            bool ar = _language == 0;
            // ISNULL picks the title in the UI language and falls back to the other language when
            // that one is NULL.
            string titleCol = ar ? "ISNULL(job_title_ar, job_title)" : "ISNULL(job_title, job_title_ar)";

            try
            {
                // The first entry has an empty Code. BtnImport_Click treats an empty posting code
                // as "do not link to a posting".
                var postingItems = new List<object>
                {
                    new LookupOption { Code = "", Name = ar ? "— بدون ربط —" : "— No Posting —" }
                };

                // Only Open and Draft postings are offered, newest posting_date first.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT posting_code, {titleCol} as title " +
                    $"FROM job_postings WHERE status IN ('Open','Draft') " +
                    $"ORDER BY posting_date DESC");

                // Anonymous objects are mixed with the LookupOption entry. The combo binds by the
                // property names Code and Name, which both kinds have, so the list type does not
                // matter.
                foreach (DataRow r in dt.Rows)
                    postingItems.Add(new { Code = r["posting_code"]?.ToString() ?? "", Name = $"{r["posting_code"]} — {r["title"]}" });

                cmbPosting.DisplayMemberPath = "Name";
                cmbPosting.SelectedValuePath = "Code";
                cmbPosting.ItemsSource = postingItems;
                cmbPosting.SelectedIndex = 0;
            }
            catch
            {
                // If the query fails, only a placeholder with an empty code is shown, so an import
                // can still run without any posting link.
                cmbPosting.ItemsSource = new[] { new LookupOption { Code = "", Name = "—" } };
                cmbPosting.SelectedIndex = 0;
            }

            cmbSource.DisplayMemberPath = "Name";
            cmbSource.SelectedValuePath = "Code";
            cmbSource.ItemsSource = new[]
            {
                new LookupOption { Code = "Other",    Name = ar ? "أخرى" : "Other" },
                new LookupOption { Code = "LinkedIn", Name = "LinkedIn" },
                new LookupOption { Code = "Indeed",   Name = "Indeed" },
                new LookupOption { Code = "Website",  Name = ar ? "الموقع" : "Website" },
                new LookupOption { Code = "Referral", Name = ar ? "ترشيح" : "Referral" },
                new LookupOption { Code = "Agency",   Name = ar ? "وكالة" : "Agency" },
            };
            // Index 0 is "Other", which is also the fallback source used in the import when
            // nothing is selected.
            cmbSource.SelectedIndex = 0;
        }

        // ══════════════════════════════════════════════════════
        //  File Browse
        // ══════════════════════════════════════════════════════
        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while importing so the list the loop is reading cannot grow.
            if (_isImporting) return;
            var dlg = new OpenFileDialog
            {
                Filter = "CV Files|*.pdf;*.doc;*.docx;*.rtf|All Files|*.*",
                Multiselect = true,
                Title = _language == 0 ? "اختر ملفات السير الذاتية" : "Select CV Files"
            };
            if (dlg.ShowDialog() == true)
                AddFiles(dlg.FileNames);
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Refuses the drop cursor during an import, which matches OnDrop ignoring drops then.
            if (_isImporting) { e.Effects = DragDropEffects.None; return; }
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop)
                ? DragDropEffects.Copy : DragDropEffects.None;
            // Marking the event handled keeps the chosen effect from being overridden by other
            // handlers.
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (_isImporting) return;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // FileDrop data is an array of paths; these may be folders as well as files.
                var paths = (string[])e.Data.GetData(DataFormats.FileDrop);
                AddFiles(paths);
            }
        }

        /// <summary>
        /// Extensions are compared in lower case, so ".PDF" and ".pdf" both pass.
        /// </summary>
        private static readonly string[] _validExts = { ".pdf", ".doc", ".docx", ".rtf" };

        /// <summary>
        /// Expands folders, adds each file through AddSingleFile, and counts only files actually
        /// added. The grid is refreshed even when nothing was added, but the status message appears
        /// only for a count above zero.
        /// </summary>
        private void AddFiles(string[] paths)
        {
            int added = 0;
            foreach (var path in paths)
            {
                // If it's a directory, scan for all valid files
                if (Directory.Exists(path))
                {
                    // Only the folder's own files are scanned, not subfolders. Files with other
                    // extensions are dropped here before AddSingleFile sees them.
                    var dirFiles = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly)
                        .Where(f => _validExts.Contains(Path.GetExtension(f).ToLower()));
                    foreach (var dirFile in dirFiles)
                    {
                        if (AddSingleFile(dirFile)) added++;
                    }
                    continue;
                }

                // Single file
                if (AddSingleFile(path)) added++;
            }

            RefreshGrid();
            if (added > 0)
                UpdateStatus(_language == 0 ? $"تم إضافة {added} ملف" : $"Added {added} files", true);
        }

        /// <summary>
        /// Returns false for an unsupported extension or a path already in the list; the path
        /// comparison ignores case. On success it appends a "Ready" row.
        /// </summary>
        private bool AddSingleFile(string path)
        {
            var ext = Path.GetExtension(path).ToLower();
            if (!_validExts.Contains(ext)) return false;
            if (_files.Any(f => f.full_path.Equals(path, StringComparison.OrdinalIgnoreCase))) return false;

            var info = new FileInfo(path);
            // Sizes under 1 MiB (1048576 bytes) show as whole KB, larger ones as MB with one
            // decimal. For example, 500000 bytes gives 500000/1024 = 488.3, shown as "488 KB", and
            // 3145728 bytes shows "3.0 MB".
            string size = info.Length < 1048576
                ? $"{info.Length / 1024.0:F0} KB"
                : $"{info.Length / 1048576.0:F1} MB";

            // num is provisional; RefreshGrid renumbers all rows from 1 anyway.
            _files.Add(new CVFileRow
            {
                num = _files.Count + 1,
                file_name = info.Name,
                full_path = path,
                size_display = size,
                ext = ext.TrimStart('.').ToUpper(),
                candidate_name = ExtractNameFromFileName(Path.GetFileNameWithoutExtension(path)),
                result_display = _language == 0 ? "جاهز" : "Ready",
                result_bg = ToBrush("#F1F5F9"),
                result_fg = ToBrush("#475569")
            });
            return true;
        }

        /// <summary>
        /// Guesses a candidate name from the file name alone. An empty result makes the import fall
        /// back to the raw file name.
        /// </summary>
        private string ExtractNameFromFileName(string fileName)
        {
            string result = fileName;

            // Strip common CV/Resume markers around the name
            // e.g. "CV_Ahmed_Mohamed" → "Ahmed Mohamed"
            //      "Resume_John_Smith" → "John Smith"
            string[] separators = { "CV_", "cv_", "CV-", "cv-", "Resume_", "resume_", "Resume-", "resume-",
                                    "_CV", "_cv", "-CV", "-cv", "_Resume", "_resume", "-Resume", "-resume",
                                    "CV ", "cv ", "Resume ", "resume " };

            // Replace removes every occurrence anywhere in the name, not only at the start or end.
            // Only the exact case variants listed are removed.
            foreach (var sep in separators)
                result = result.Replace(sep, "");

            // Replace underscores/dashes with spaces
            result = result.Replace("_", " ").Replace("-", " ").Replace(".", " ");

            // Remove standalone numbers of 4+ digits that look like IDs
            result = System.Text.RegularExpressions.Regex.Replace(result, @"\b\d{4,}\b", "");

            // Remove random date patterns  
            result = System.Text.RegularExpressions.Regex.Replace(result, @"\b\d{1,2}[\/\-]\d{1,2}[\/\-]\d{2,4}\b", "");

            // Collapse multiple spaces
            result = System.Text.RegularExpressions.Regex.Replace(result, @"\s+", " ").Trim();

            // If result is empty after cleaning, return empty (no name extracted)
            if (string.IsNullOrEmpty(result))
                return "";

            // Worked example: "cv_First_Last_123456" loses "cv_" to give "First_Last_123456",
            // becomes "First Last 123456", loses the 6-digit run, and is trimmed to "First Last".
            return result;
        }

        private void BtnClearAll_Click(object sender, RoutedEventArgs e)
        {
            if (_isImporting) return;
            _files.Clear();
            RefreshGrid();
            UpdateStatus(_language == 0 ? "تم مسح القائمة" : "List cleared", true);
        }

        /// <summary>
        /// Renumbers rows to match list order. Then it detaches and reattaches ItemsSource, because
        /// a plain List raises no change notifications; reassigning the same reference would not
        /// make the grid re-read the rows or their updated results.
        /// </summary>
        private void RefreshGrid()
        {
            for (int i = 0; i < _files.Count; i++) _files[i].num = i + 1;
            dgFiles.ItemsSource = null;
            dgFiles.ItemsSource = _files;
            txtFileCount.Text = _files.Count.ToString();
            txtEmpty.Visibility = _files.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        // ══════════════════════════════════════════════════════
        //  Import
        // ══════════════════════════════════════════════════════
        private async void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            // The same "add files first" status is shown both for an empty list and for a click
            // during a running import.
            if (_isImporting || _files.Count == 0)
            {
                UpdateStatus(_language == 0 ? "أضف ملفات أولاً" : "Add files first", false);
                return;
            }

            bool ar = _language == 0;

            // ⛔ Plan restrictions for AI
            bool useAI = chkAiParse.IsChecked == true;
            // The plan is checked again here, not only through the disabled checkbox, so a checked
            // box on a lower plan still cannot start AI parsing.
            if (useAI && !IsAiAllowed())
            {
                msgs.Show(ar
                    ? "ميزة تحليل AI للسير الذاتية متاحة فقط لباقة Business فأعلى.\n" +
                      "يرجى الترقية للاستفادة من:\n" +
                      "• استخراج البيانات الكاملة\n" +
                      "• الاسم، الجنسية، الجنس، الهوية\n" +
                      "• المهارات، الشهادات، الخبرات\n" +
                      "• الجهة الحالية والراتب المتوقع"
                    : "AI CV parsing is available from Business plan and above.\n" +
                      "Upgrade to unlock:\n" +
                      "• Full data extraction\n" +
                      "• Name, nationality, gender, ID\n" +
                      "• Skills, certificates, experience\n" +
                      "• Current employer and expected salary");
                return;
            }
            // From here until the loop ends, the other handlers refuse changes to _files.
            _isImporting = true;
            progressCard.Visibility = Visibility.Visible;

            // Company, source and posting are read once, so every file in the batch uses the same
            // values even if the combos change mid-import.
            int cid = App.CompanyId;
            string source = (cmbSource.SelectedValue as string) ?? "Other";
            string postingCode = (cmbPosting.SelectedValue as string) ?? "";

            int success = 0, failed = 0, duplicate = 0;

            // Each file is handled inside its own try, so one failure marks that row and the loop
            // moves on to the next file.
            for (int i = 0; i < _files.Count; i++)
            {
                var f = _files[i];
                // Percent counts the current file as done. With 4 files, i = 0 gives 25%.
                double pct = (double)(i + 1) / _files.Count * 100;
                txtProgressPct.Text = $"{pct:F0}%";
                txtProgressLabel.Text = (ar ? "جاري استيراد: " : "Importing: ") + f.file_name;
                txtProgressDetail.Text = $"{i + 1} / {_files.Count}";
                // The bar width is a share of the card width minus 36, with a floor of 100. For
                // example, ActualWidth 436 at 25% gives 0.25 × 400 = 100.
                progressBar.Width = Math.Max(0, (pct / 100.0) * Math.Max(progressCard.ActualWidth - 36, 100));

                try
                {
                    // Quotes are doubled so the name can sit inside the N'...' literal of the
                    // duplicate query.
                    string fn = f.file_name.Replace("'", "''");

                    // Check duplicate by filename
                    var dupDt = DatabaseHelper.ExecuteQuery(
                        $"SELECT COUNT(*) FROM candidates WHERE cv_path LIKE N'%{fn}'");
                    // A match means some cv_path ends with this file name. Such a file is counted
                    // as a duplicate and skipped before anything is uploaded.
                    if (dupDt.Rows.Count > 0 && Convert.ToInt32(dupDt.Rows[0][0]) > 0)
                    {
                        SetRowResult(f, ar ? "مكرر" : "Duplicate", "#FEF3C7", "#92400E");
                        duplicate++;
                        continue;
                    }

                    // Generate file code
                    string fileCode = GenerateCandidateCode(cid);

                    // Upload to server
                    var upRes = await FileUploadHelper.UploadLocalFileAsync(
                        f.full_path, "cv", fileCode, 0);

                    // The upload is keyed by fileCode, from GenerateCandidateCode. A failed upload
                    // stops this file before any database insert is made.
                    if (!upRes.Success)
                    {
                        SetRowResult(f, ar ? "❌ فشل الرفع" : "❌ Upload failed", "#FEE2E2", "#991B1B");
                        failed++;
                        continue;
                    }

                    string destPath = upRes.ServerPath;

                    // AI Parse if enabled
                    var aiData = new CVParseResult();
                    // Without AI, aiData stays a freshly built result, so the values below fall
                    // back to the name taken from the file.
                    if (useAI)
                    {
                        txtProgressLabel.Text = (ar ? "🤖 تحليل AI: " : "🤖 AI Parsing: ") + f.file_name;
                        // The parser reads the local file, not the uploaded copy. Its values are
                        // copied onto the row so the grid's name and faculty columns can show
                        // them.
                        aiData = await CVParser.ParseAsync(f.full_path);

                        f.name_ar = aiData.FullNameAr;
                        f.name_en = aiData.FullNameEn;
                        f.gender = aiData.Gender;
                        f.nationality = aiData.Nationality;
                        f.national_id = aiData.NationalId;
                        f.birth_date = aiData.BirthDate;
                        f.phone = aiData.Phone;
                        f.mobile = aiData.Mobile;
                        f.email = aiData.Email;
                        f.address = aiData.Address;
                        f.qualification = aiData.Qualification;
                        f.faculty = aiData.Faculty;
                        f.grad_year = aiData.GradYear;
                        f.current_employer = aiData.CurrentEmployer;
                        f.current_title = aiData.CurrentTitle;
                        f.experience_years = aiData.ExperienceYears;
                        f.expected_salary = aiData.ExpectedSalary;
                        f.skills = aiData.Skills;
                        f.certificates = aiData.Certificates;
                        f.experience = aiData.Experience;
                        f.objective = aiData.Objective;
                        f.ai_parsed = aiData.ParsedByAI;
                    }

                    // Resolve final values
                    string candidateName = !string.IsNullOrEmpty(f.candidate_name)
                        ? f.candidate_name : Path.GetFileNameWithoutExtension(f.file_name);
                    // Names prefer the AI value, then the name guessed from the file, then the
                    // bare file name. Every text value goes through S before being placed in the
                    // SQL.
                    string nameAr = S(!string.IsNullOrEmpty(aiData.FullNameAr) ? aiData.FullNameAr : candidateName);
                    string nameEn = S(!string.IsNullOrEmpty(aiData.FullNameEn) ? aiData.FullNameEn : candidateName);
                    string gender = S(aiData.Gender);
                    string nationality = S(aiData.Nationality);
                    string natId = S(aiData.NationalId);
                    string phone = S(aiData.Phone);
                    string mobile = S(aiData.Mobile);
                    string email = S(aiData.Email);
                    string addr = S(aiData.Address);
                    string qual = S(aiData.Qualification);
                    string fac = S(aiData.Faculty);
                    string grad = S(aiData.GradYear);
                    string empr = S(aiData.CurrentEmployer);
                    string title = S(aiData.CurrentTitle);
                    // Values that are not numbers are stored as 0, e.g. "5+" years or "negotiable"
                    // salary.
                    int expYears = int.TryParse(aiData.ExperienceYears, out var ey) ? ey : 0;
                    decimal expSal = decimal.TryParse(aiData.ExpectedSalary, out var es) ? es : 0;
                    string skills = S(aiData.Skills);
                    string certs = S(aiData.Certificates);
                    string exp = S(aiData.Experience);
                    string obj = S(aiData.Objective);

                    string dtSql = "NULL";
                    // A parseable birth date is written as a quoted yyyy-MM-dd literal; otherwise
                    // the SQL keyword NULL is inserted unquoted.
                    if (!string.IsNullOrEmpty(aiData.BirthDate) && DateTime.TryParse(aiData.BirthDate, out var bd))
                        dtSql = $"'{bd:yyyy-MM-dd}'";

                    // fc starts as the upload code but is overwritten by the code returned from
                    // the insert below. That returned code is what sync and the job application
                    // use.
                    string fc = S(fileCode);
                    string fp = S(destPath);
                    string src = S(source);
                    int aiFlag = aiData.ParsedByAI ? 1 : 0;

                    // INSERT candidate (its code is taken under lock, so two imports at once get different codes)
                    fc = S(DatabaseHelper.GenerateSequentialCode("candidates", "candidate_code", "CND", 5, $@"
                        INSERT INTO candidates
                            (candidate_code,
                             full_name_ar, full_name_en,
                             address, nationality, id_number,
                             gender, birth_date,
                             email, phone, mobile,
                             current_employer, current_title,
                             experience_years, expected_salary,
                             skills, faculty, grad_year,
                             certificates, experience, objective,
                             source, cv_path,
                             status, ai_parsed,
                             company_id, created_by, Iding, pc_nm)
                        VALUES
                            (@code,
                             N'{nameAr}', N'{nameEn}',
                             N'{addr}', N'{nationality}', N'{natId}',
                             N'{gender}', {dtSql},
                             N'{email}', N'{phone}', N'{mobile}',
                             N'{empr}', N'{title}',
                             {expYears}, {expSal},
                             N'{skills}', N'{fac}', N'{grad}',
                             N'{certs}', N'{exp}', N'{obj}',
                             N'{src}', N'{fp}',
                             N'New', {aiFlag},
                             {cid}, {App.UserCode}, {App.UserCode}, N'{Environment.MachineName}')"));

                    // Sync candidate
                    if (_syncService != null)
                    {
                        // The new row's Id is taken as the highest Id in the table right after the
                        // insert.
                        int newCandId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM candidates");
                        _syncService.TrackInsert("candidates", newCandId,
                            new { candidate_code = fc, full_name_ar = nameAr, full_name_en = nameEn,
                                  address = addr, nationality, id_number = natId, gender,
                                  email, phone, mobile, current_employer = empr, current_title = title,
                                  experience_years = expYears, expected_salary = expSal,
                                  skills, faculty = fac, grad_year = grad,
                                  certificates = certs, experience = exp, objective = obj,
                                  source = src, cv_path = fp, status = "New", ai_parsed = aiFlag });
                    }

                    // Link to posting if selected
                    if (!string.IsNullOrEmpty(postingCode))
                    {
                        // The application row stores the candidate code and posting code as text
                        // in candidate_id and posting_id, not numeric Ids.
                        string pc = S(postingCode);
                        string appCode = S(DatabaseHelper.GenerateSequentialCode("job_applications", "application_code", "APP", 5, $@"
                            INSERT INTO job_applications
                                (application_code, candidate_id, posting_id,
                                 stage, status, applied_date,
                                 company_id, Iding, pc_nm)
                            VALUES
                                (@code, N'{fc}', N'{pc}',
                                 N'Applied', N'Active', GETDATE(),
                                 {cid}, {App.UserCode}, N'{Environment.MachineName}')"));

                        // Sync application
                        if (_syncService != null)
                        {
                            // As with candidates, the application's Id is taken as the current
                            // highest Id.
                            int newAppId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM job_applications");
                            _syncService.TrackInsert("job_applications", newAppId,
                                new { application_code = appCode, candidate_id = fc, posting_id = pc,
                                      stage = "Applied", status = "Active" });
                        }

                        // Update posting counter
                        DatabaseHelper.ExecuteNonQuery(
                            "UPDATE job_postings SET total_applications = ISNULL(total_applications, 0) + 1 " +
                            "WHERE posting_code = N'" + pc + "'");

                        // The counter is read back after the increment, and that value is sent as
                        // both the old and new state, with row id 0.
                        if (_syncService != null)
                        {
                            int appCount = DatabaseHelper.ExecuteScalar<int>(
                                "SELECT ISNULL(total_applications,0) FROM job_postings WHERE posting_code=N'" + pc + "'");
                            _syncService.TrackUpdate("job_postings", 0,
                                new { posting_code = pc, total_applications = appCount },
                                new { posting_code = pc, total_applications = appCount });
                        }
                    }

                    // Three outcomes: AI ran with no error gives "Done + AI"; AI was on but
                    // reported an error gives "Done" plus that error text; otherwise plain "Done".
                    // An AI error does not fail the import, because the candidate is already
                    // saved.
                    string resultLabel = useAI && aiData.ParsedByAI && aiData.RawError.Length == 0
                        ? (ar ? "✅ تم + AI" : "✅ Done + AI")
                        : useAI && aiData.RawError.Length > 0
                            ? (ar ? "✅ تم — بدون تحليل: " : "✅ Done — not analysed: ") + aiData.RawError
                            : (ar ? "✅ تم" : "✅ Done");

                    SetRowResult(f, resultLabel, "#DCFCE7", "#166534");
                    success++;
                }
                catch (Exception)
                {
                    // A failure at any step, even after the candidate insert, counts the file as
                    // failed, and earlier database writes for it are not undone here.
                    SetRowResult(f, ar ? "❌ خطأ" : "❌ Error", "#FEE2E2", "#991B1B");
                    failed++;
                }

                // Refreshing after every file makes each row's result visible as soon as it is
                // set.
                RefreshGrid();
                // The await lets WPF render the new progress and grid before the next file starts.
                await Task.Delay(50); // let UI update
            }

            // Cleared after the loop; an exception outside the per-file try would leave the flag
            // set.
            _isImporting = false;
            progressCard.Visibility = Visibility.Collapsed;

            string resultMsg = ar
                ? $"اكتمل: {success} نجح، {duplicate} مكرر، {failed} فشل"
                : $"Done: {success} success, {duplicate} duplicate, {failed} failed";

            // Duplicates do not count as failures; the status is green only when failed is 0.
            UpdateStatus(resultMsg, failed == 0);
        }

        /// <summary>
        /// Turns null into empty and doubles single quotes, e.g. O'Neil becomes O''Neil, so values
        /// fit inside '...' SQL literals.
        /// </summary>
        private static string S(string? v) => (v ?? "").Replace("'", "''");

        /// <summary>
        /// Changes only the row object. The grid shows the change on the next RefreshGrid.
        /// </summary>
        private static void SetRowResult(CVFileRow f, string label, string bg, string fg)
        {
            f.result_display = label;
            f.result_bg = ToBrush(bg);
            f.result_fg = ToBrush(fg);
        }

        /// <summary>
        /// Takes the highest CND code and adds 1, padding to 5 digits: "CND00041" becomes
        /// "CND00042". With no CND rows it returns "CND00001"; if the query or parse throws, it
        /// uses a timestamp-based code instead.
        /// </summary>
        private string GenerateCandidateCode(int cid)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT MAX(candidate_code) FROM candidates WHERE candidate_code LIKE N'CND%'");
                // When the text after "CND" is not a number, TryParse fails and the code falls
                // through to "CND00001".
                if (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value &&
                    long.TryParse(dt.Rows[0][0].ToString()!.Substring("CND".Length), out long maxNum))
                    return "CND" + (maxNum + 1).ToString("D5");
                return "CND00001";
            }
            catch { return "CND" + DateTime.Now.ToString("yyMMddHHmmss"); }
        }

        // ══════════════════════════════════════════════════════
        //  Buttons
        // ══════════════════════════════════════════════════════
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var helpWin = new Work_Hub.Windows.ImportCVsHelpWindow(_language);
            // Setting the owner can fail when there is no host window; the help window is then
            // shown without one.
            try { helpWin.Owner = Window.GetWindow(this); } catch { }
            helpWin.ShowDialog();
        }

        /// <summary>
        /// Only hides the page; its state, including the file list, is kept.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
            => this.Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            // Inside the main desktop shell only the current page is closed. A standalone window
            // is closed. With no window, the control is removed from its parent ContentControl.
            if (win is desktop d) d.CloseCurrentPage();
            else if (win != null) win.Close();
            else if (Parent is ContentControl c) c.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast errors are swallowed so the status text and indicator below are still updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green for ok, red otherwise.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Called by the constructor with the app setting and, through IThemeable, when the theme
        /// changes. It swaps the main grid background and the brushes stored under five resource
        /// keys in this control's Resources.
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
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Accepts any colour string ColorConverter understands; a string it cannot parse throws.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets only text, headers and flow direction. The combos get their language in LoadCombos,
        /// and the AI label may be replaced afterwards by ApplyPlanRestrictions.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Right-to-left mirrors the whole page layout for Arabic.
            this.FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "استيراد السير الذاتية" : "Import CVs";
            txtPageSubtitle.Text = ar ? "استيراد دفعة من ملفات CV وتسجيل المرشحين تلقائياً" : "Bulk import CV files and auto-register candidates";
            lblPosting.Text = ar ? "ربط بإعلان:" : "Link to Posting:";
            lblSource.Text = ar ? "المصدر:" : "Source:";
            lblAiParse.Text = ar ? "تحليل AI:" : "AI Parsing:";
            txtDropMain.Text = ar ? "اسحب ملفات CV هنا أو اضغط لاختيار الملفات" : "Drag CV files here or click to browse";
            txtDropSub.Text = ar ? "يدعم: PDF, Word (DOC/DOCX), RTF — يمكن اختيار عدة ملفات" : "Supports: PDF, Word (DOC/DOCX), RTF — multiple files allowed";
            lblFiles.Text = ar ? "الملفات المحددة" : "Selected Files";
            colNum.Header = "#";
            colFileName.Header = ar ? "اسم الملف" : "File Name";
            colFileSize.Header = ar ? "الحجم" : "Size";
            colFileType.Header = ar ? "النوع" : "Type";
            colCandName.Header = ar ? "الاسم (من الملف)" : "Name (from file)";
            colNameAr.Header = ar ? "الاسم عربي" : "Name AR";
            colNameEn.Header = ar ? "الاسم إنجليزي" : "Name EN";
            colPhone.Header = ar ? "التليفون" : "Phone";
            colFaculty.Header = ar ? "الكلية" : "Faculty";
            colResult.Header = ar ? "النتيجة" : "Result";
            txtClearAllBtn.Text = ar ? "🗑️ مسح الكل" : "🗑️ Clear All";
            txtBrowseBtn.Text = ar ? "📂 اختيار ملفات" : "📂 Browse Files";
            txtImportBtn.Text = ar ? "📥 بدء الاستيراد" : "📥 Start Import";
            txtProgressLabel.Text = ar ? "جاري الاستيراد..." : "Importing...";
            txtEmpty.Text = ar ? "لم يتم تحديد ملفات بعد" : "No files selected yet";
            txtStatus.Text = ar ? "جاهز" : "Ready";
            chkAiParseLabel.Text = ar ? "🤖 استخراج البيانات تلقائياً بالذكاء الاصطناعي" : "🤖 Auto-extract data using AI";
        }
    }
}
