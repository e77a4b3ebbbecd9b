/*
 * Updates job title, pay category (employment type), accommodation type and accommodation location
 * on employees that already exist, using an Excel workbook. The constructor adds any missing
 * housing columns to the employees table. The user can download a template, then picks a file,
 * which enables Import. The import takes the first sheet whose early header row has an
 * employee-number column plus at least one data column. Each row's number is matched to an
 * emp_code through a dictionary built from the employees table. Non-empty cells become SET clauses
 * in one UPDATE per row, and each updated row is then pushed through the optional SyncService.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2
{
    /// <summary>
    /// يملأ على الموظفين الموجودين المسمى الوظيفي، فئة الدفع
    /// (نوع التوظيف: Operatives/Staff)، وخدمات الإسكان (الشركة/خاص) وموقع السكن. الموظف
    /// يُطابَق برقمه الوظيفي (أو برقم الموظف) ولا يُنشأ موظفون جدد.
    /// </summary>
    public partial class ImportHousingTitlePage : UserControl, IThemeable
    {
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or the SyncService constructor throws; it
        /// is passed on as is to the lookup and push helpers.
        /// </summary>
        private SyncService? _sync;
        /// <summary>
        /// Empty until a file is chosen; the finally block of the import uses its length to decide
        /// whether Import is enabled again.
        /// </summary>
        private string _filePath = "";

        private bool Ar => _language == 0;

        public ImportHousingTitlePage()
        {
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            InitializeComponent();
            // The empty catch lets the page load without sync, so the import still updates the
            // local database.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); }
            catch { }
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // Runs before any import, so the UPDATE statements can name employment_type,
            // accommodation_type and accommodation_location. A failure here is only logged and the
            // page still opens.
            EnsureSchema();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            ThemeHelper.Apply(this, isDarkMode);
        }

        private void ApplyLanguage()
        {
            txtTitle.Text = Ar ? "استيراد السكن والمسمى الوظيفي" : "Import Accommodation & Job Title";
            txtSubtitle.Text = Ar
                ? "يحدّث لموظفين موجودين: المسمى الوظيفي، وفئة الدفع / نوع التوظيف (Operatives/Staff)، والسكن (شركة/خاص)، وموقع السكن. يُطابَق الموظف برقمه الوظيفي أو كوده، والخانة الفارغة لا تغيّر القيمة الحالية."
                : "Updates existing employees: job title, pay category / employment type (Operatives/Staff), accommodation (Company/Self) and accommodation location. Employees are matched by employee number or code; an empty cell keeps the current value.";
            btnDownload.Content = Ar ? "⬇ تنزيل القالب" : "⬇ Download template";
            btnSelect.Content = Ar ? "📁 اختيار ملف" : "📁 Select file";
            btnImport.Content = Ar ? "🚀 استيراد" : "🚀 Import";
        }

        // ═══════════════════════════════════════════════════════════
        // Schema
        // ═══════════════════════════════════════════════════════════
        private void EnsureSchema()
        {
            try
            {
                // Each column is added only when COL_LENGTH reports it missing, so the batch can
                // run on every page load; all three columns are nullable, so existing rows need no
                // values.
                DatabaseHelper.ExecuteNonQuery(@"
                    IF COL_LENGTH('employees','employment_type') IS NULL ALTER TABLE employees ADD employment_type NVARCHAR(20) NULL;
                    IF COL_LENGTH('employees','accommodation_type') IS NULL ALTER TABLE employees ADD accommodation_type NVARCHAR(20) NULL;
                    IF COL_LENGTH('employees','accommodation_location') IS NULL ALTER TABLE employees ADD accommodation_location NVARCHAR(100) NULL;");
                // Runs after the columns may have changed, so the helper does not keep a column
                // list from before the ALTER statements.
                ExcelImportHelper.ResetColumnCache();
            }
            catch (System.Exception ex) { Log("⚠️ schema: " + ex.Message); }
        }

        // ═══════════════════════════════════════════════════════════
        // UI plumbing
        // ═══════════════════════════════════════════════════════════
        private void Log(string m) { txtLog.AppendText(m + System.Environment.NewLine); txtLog.ScrollToEnd(); }
        /// <summary>
        /// Green text means success and red means failure; the import passes errors == 0 here, so a
        /// run with row errors ends in red.
        /// </summary>
        private void Status(string m, bool ok)
        {
            txtStatus.Text = m;
            txtStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#16A34A" : "#DC2626"));
        }

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", FileName = "WorkHub_Accommodation_JobTitle_Template.xlsx" };
                if (dlg.ShowDialog() != true) return;
                // Writes one sheet named Housing whose headers are among the names the import
                // accepts. The second sample row leaves the location empty, which on import keeps
                // the current location.
                ExcelImportHelper.WriteTemplate(dlg.FileName, new[] { ("Housing",
                    new[] { "Employee No.", "Employee Name", "Job Title", "Pay Category", "Accommodation", "Accommodation Location" },
                    new List<string[]> {
                        new[] { "DW0001", "Employee name", "Cleaner - Male", "Operatives", "Company", "Barwa Al Baraha" },
                        new[] { "DS0001", "Employee name", "Project Manager", "Staff", "Self", "" },
                    }) });
                Status(Ar ? "✅ تم إنشاء القالب" : "✅ Template created", true);
            }
            catch (System.Exception ex) { Status(ex.Message, false); }
        }

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
            if (dlg.ShowDialog() != true) return;
            // Only the path is stored here; the workbook is read when Import is clicked.
            _filePath = dlg.FileName;
            lblFile.Text = System.IO.Path.GetFileName(_filePath);
            btnImport.IsEnabled = true;
            txtLog.Clear();
            Status(Ar ? "✅ جاهز" : "✅ Ready", true);
        }

        // ═══════════════════════════════════════════════════════════
        // Import — update-only for existing employees
        // ═══════════════════════════════════════════════════════════
        private static int Exact(string[] h, params string[] names)
        {
            // Headers and candidate names go through ExcelImportHelper.Key on both sides, and the
            // order of names decides which column wins. For headers "Position" and "Job Title",
            // the job-title lookup returns the "Job Title" index because that name comes first.
            var n = h.Select(ExcelImportHelper.Key).ToArray();
            foreach (var w in names) { int i = System.Array.IndexOf(n, ExcelImportHelper.Key(w)); if (i >= 0) return i; }
            return -1;
        }

        /// <summary>
        /// Tries the exact names first and falls back to ExcelImportHelper.Col with shorter names
        /// such as "Pay Cat" only when none match; the result is -1 when neither finds a column.
        /// </summary>
        private static int PayCategoryCol(string[] h) =>
            Exact(h, "Employment Type", "employment_type", "نوع التوظيف", "Pay Category", "Payroll Category", "فئة الدفع")
            is var x && x >= 0 ? x : ExcelImportHelper.Col(h, "Pay Cat", "فئة الدفع", "نوع التوظيف");

        private async void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            txtLog.Clear();
            try
            {
                var sheets = ExcelImportHelper.ReadWorkbook(_filePath);
                ExcelImportHelper.SheetRows? target = null;
                int hdr = -1, cNo = -1, cTi = -1, cEt = -1, cAc = -1, cLo = -1;

                foreach (var sh in sheets)
                {
                    // The header is the first non-blank row, and it must be within the first six
                    // rows (index 0 to 5), so a sheet with a longer title block is skipped.
                    int h = sh.Rows.FindIndex(r => !ExcelImportHelper.IsBlank(r));
                    if (h < 0 || h > 5) continue;
                    string[] hs = sh.Rows[h];
                    int no = Exact(hs, "Employee No.", "Employee No", "ee_no", "Emp No", "EE No", "emp_code",
                        "Employee Code", "Employee Number", "Staff No", "Emp Code", "الرقم الوظيفي", "رقم الموظف");
                    if (no < 0) continue;

                    int ti = Exact(hs, "Job Title", "job_title", "job_title_id", "Position", "Position / Job Title", "Designation");
                    int et = PayCategoryCol(hs);
                    int ac = Exact(hs, "Accommodation", "Accommodation Type", "Accommodation Status", "accommodation_type", "Housing", "Housing Type");
                    int lo = Exact(hs, "Accommodation Location", "accommodation_location", "Camp", "Housing Location", "Camp Location");
                    // A sheet with only an employee-number column is skipped, because it has
                    // nothing to update.
                    if (ti < 0 && et < 0 && ac < 0 && lo < 0) continue;

                    // Only the first qualifying sheet is used, even if later sheets also qualify.
                    // Columns that were not found keep the value -1.
                    target = sh; hdr = h; cNo = no; cTi = ti; cEt = et; cAc = ac; cLo = lo;
                    break;
                }
                if (target == null)
                {
                    Status(Ar ? "لم يُعثر على ورقة فيها رقم الموظف وأحد الأعمدة: المسمى الوظيفي، فئة الدفع (نوع التوظيف)، السكن، موقع السكن"
                              : "No sheet with an employee number and one of: Job Title, Pay Category (Employment Type), Accommodation, Accommodation Location", false);
                    return;
                }

                var emps = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
                // Maps both ee_no and emp_code to emp_code, with case ignored. ee_no always
                // overwrites while emp_code is added only when the key is free, so an ee_no wins
                // over another employee's emp_code with the same text. For ee_no "DW0001" and
                // emp_code "123", both "DW0001" and "123" lead to "123".
                foreach (System.Data.DataRow er in DatabaseHelper.ExecuteQuery("SELECT emp_code, ISNULL(ee_no,'') ee FROM employees").Rows)
                {
                    string code = er["emp_code"]?.ToString() ?? ""; string ee = (er["ee"]?.ToString() ?? "").Trim();
                    if (ee.Length > 0) emps[ee] = code;
                    if (code.Length > 0 && !emps.ContainsKey(code)) emps[code] = code;
                }

                // Rows with an empty employee-number cell are dropped before counting, so they
                // appear in no total.
                var rows = target.Rows.Skip(hdr + 1).Where(r => ExcelImportHelper.Cell(r, cNo).Length > 0).ToList();
                int found = rows.Count(r => emps.ContainsKey(ExcelImportHelper.Cell(r, cNo)));

                var cols = new System.Collections.Generic.List<string>();
                if (cTi >= 0) cols.Add(Ar ? "المسمى الوظيفي" : "Job Title");
                if (cEt >= 0) cols.Add(Ar ? "فئة الدفع (نوع التوظيف)" : "Pay Category (Employment Type)");
                if (cAc >= 0) cols.Add(Ar ? "السكن" : "Accommodation");
                if (cLo >= 0) cols.Add(Ar ? "موقع السكن" : "Accommodation Location");
                Log((Ar ? "📄 الورقة «" : "📄 Sheet \"") + target.Name + (Ar ? "» — الأعمدة: " : "\" — columns: ") + string.Join(Ar ? "، " : ", ", cols));

                // Nothing is written until the user confirms the counts; choosing No leaves the
                // buttons and progress bar untouched.
                if (MessageBox.Show(Ar
                    ? $"الصفوف: {rows.Count}\nموظفون موجودون: {found}\nغير موجودين: {rows.Count - found}\n\nهل تريد متابعة التحديث؟"
                    : $"Rows: {rows.Count}\nEmployees found: {found}\nNot found: {rows.Count - found}\n\nContinue with the update?",
                    Ar ? "تأكيد الاستيراد" : "Confirm import", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;

                btnImport.IsEnabled = btnSelect.IsEnabled = btnDownload.IsEnabled = false;
                pbProgress.Visibility = Visibility.Visible; pbProgress.Value = 0;
                int updated = 0, notFound = 0, unchanged = 0, badValues = 0, errors = 0, i = 0;
                // Tracks emp_codes already updated in this run; a repeated employee is logged but
                // still updated, so for each column the last non-empty value in the file wins.
                var seen = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

                foreach (var r in rows)
                {
                    i++;
                    string no = ExcelImportHelper.Cell(r, cNo);
                    try
                    {
                        if (!emps.TryGetValue(no, out var code)) { notFound++; Log((Ar ? "❓ " : "❓ ") + no + (Ar ? " غير موجود" : " not found")); continue; }
                        if (!seen.Add(code)) Log((Ar ? "ℹ️ " : "ℹ️ ") + no + (Ar ? " مكرر — يُطبَّق آخر صف" : " repeated — last row applies"));

                        var sets = new System.Collections.Generic.List<string>();

                        string ti = ExcelImportHelper.Cell(r, cTi);
                        if (ti.Length > 0)
                        {
                            // May create the job title when it is not found; when the helper
                            // returns null, the title is left out and the other columns still
                            // apply.
                            int? jid = ExcelImportHelper.ResolveOrCreateLookup("job_titles", ti, _sync, Log);
                            if (jid != null) sets.Add($"job_title_id = {jid}");
                        }

                        string et = ExcelImportHelper.Cell(r, cEt);
                        if (et.Length > 0)
                        {
                            string t = EmployeeHousing.NormalizeEmploymentType(et);
                            // An unrecognised pay category adds one to badValues but does not skip
                            // the row. A row with a bad pay category and a bad accommodation
                            // counts twice.
                            if (t.Length > 0) sets.Add($"employment_type = N'{t}'");
                            else { badValues++; Log((Ar ? $"⏭️ {no}: فئة دفع غير مفهومة «{et}» (المقبول: Staff أو Operatives/Ops)" : $"⏭️ {no}: unknown pay category \"{et}\" (use Staff or Operatives/Ops)")); }
                        }

                        string ac = ExcelImportHelper.Cell(r, cAc);
                        if (ac.Length > 0)
                        {
                            string t = EmployeeHousing.NormalizeAccommodationType(ac);
                            if (t.Length > 0) sets.Add($"accommodation_type = N'{t}'");
                            else { badValues++; Log((Ar ? $"⏭️ {no}: سكن غير مفهوم «{ac}»" : $"⏭️ {no}: unknown accommodation \"{ac}\"")); }
                        }

                        // Empty cells never produce a SET clause, so the import can set values but
                        // cannot clear one. A location that is empty after CleanLocation is
                        // ignored without counting it as bad.
                        string lo = EmployeeHousing.CleanLocation(ExcelImportHelper.Cell(r, cLo));
                        if (lo.Length > 0) sets.Add($"accommodation_location = N'{ExcelImportHelper.S(lo)}'");

                        // A row whose cells all turn out empty or unrecognised counts as
                        // unchanged, and modified_by and modified_date are not touched.
                        if (sets.Count == 0) { unchanged++; continue; }

                        sets.Add($"modified_by = {App.UserCode}");
                        sets.Add("modified_date = GETDATE()");
                        // One UPDATE per row, keyed by the resolved emp_code rather than the
                        // number in the sheet, so an ee_no match updates that employee's own row.
                        DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET {string.Join(", ", sets)} WHERE emp_code = N'{ExcelImportHelper.S(code)}'");
                        // Runs only after the local UPDATE succeeded; if either call throws, the
                        // catch counts an error and the loop moves on to the next row.
                        ExcelImportHelper.PushRow(_sync, "employees", $"emp_code = N'{ExcelImportHelper.S(code)}'", false,
                            new System.Collections.Generic.Dictionary<string, object> { ["emp_code"] = code });
                        updated++;
                    }
                    catch (System.Exception ex) { errors++; Log("❌ " + no + ": " + ex.Message); }
                    // Refreshes every ten rows and on the last row, then yields at Background
                    // priority so the window can repaint between batches. With 25 rows it
                    // refreshes at 10 (40%), 20 (80%) and 25 (100%).
                    if (i % 10 == 0 || i == rows.Count)
                    {
                        pbProgress.Value = i * 100.0 / System.Math.Max(1, rows.Count);
                        txtProgress.Text = $"{i:N0} / {rows.Count:N0}";
                        await Dispatcher.Yield(DispatcherPriority.Background);
                    }
                }

                string summary = Ar
                    ? $"🏁 اكتمل — محدَّث: {updated} · غير موجود: {notFound} · بلا قيم: {unchanged} · قيم غير مفهومة: {badValues} · أخطاء: {errors}"
                    : $"🏁 Done — updated: {updated} · not found: {notFound} · no values: {unchanged} · unknown values: {badValues} · errors: {errors}";
                Log(""); Log(summary);
                Status(summary, errors == 0);
            }
            catch (System.Exception ex) { Status(ex.Message, false); Log("❌ " + ex.Message); }
            finally
            {
                // Import is enabled again only when a file path exists, and Select and Download
                // are always enabled again, even after an exception.
                btnImport.IsEnabled = _filePath.Length > 0; btnSelect.IsEnabled = btnDownload.IsEnabled = true;
                pbProgress.Visibility = Visibility.Collapsed;
            }
        }
    }
}
