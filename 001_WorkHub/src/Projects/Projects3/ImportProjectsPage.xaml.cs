/*
 * Imports a single Excel workbook into four tables: projects, work_locations,
 * project_manpower_plan (budget positions) and project_manpower_assign (employee assignments). A
 * Check runs ReadFile, LoadEmployees and Analyze and only logs what would happen. An Import
 * repeats those steps, asks for confirmation, then calls RunImport. RunImport writes projects,
 * sites, budget positions and assignments in that order, because each later phase reads state the
 * earlier ones leave behind: _knownProjects, _mainSite, _siteByName and the in-memory plan and
 * assignment lists. Existing rows are matched by project code, by site name and coordinates, by
 * project plus title key plus salary, and by plan plus employee, so a second upload updates rows
 * instead of duplicating them. Every write is followed by ExcelImportHelper.PushRow with the
 * optional sync service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Projects.Projects3
{
    /// <summary>
    /// استيراد المشاريع وبنود البدجيت وإسناد الموظفين من ملف Excel واحد:
    ///  1) Projects        → projects
    ///  2) Sites           → Work_Locations (with project_code link)
    ///  3) Budget          → project_manpower_plan  (one line per required position)
    ///  4) Assignment      → project_manpower_assign (one employee per position line)
    /// الرفع مسموح جزء بجزء؛ والموظف يُطابَق (ee_no أو code) دائماً.
    /// </summary>
    public partial class ImportProjectsPage : UserControl, IThemeable
    {
        /// <summary>
        /// UI language, read once in the constructor. A value of 0 selects Arabic text and
        /// right-to-left layout; any other value selects English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Current theme flag, replaced whenever ApplyTheme is called.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Sync service handed to every PushRow call. It stays null when App.dbConns is empty or
        /// the SyncService constructor throws, and that null is passed on to PushRow as is.
        /// </summary>
        private SyncService? _sync;

        /// <summary>
        /// Path of the chosen workbook. It is empty until a file is picked, and SetBusy uses its
        /// length to decide whether Check and Import may be enabled.
        /// </summary>
        private string _filePath = "";
        /// <summary>
        /// Set only by SetBusy. Both the analyze and import handlers return at once while it is
        /// true, so a second click cannot start an overlapping run.
        /// </summary>
        private bool _busy;

        // ─── Parsed rows ─────────────────────────────────────
        private sealed class PrjRow { public int Line; public string Code = "", NameEn = "", NameAr = "", Client = "", MgrNo = "", Pilot = "", Notes = ""; public DateTime? Start, End; public decimal? Contract, Monthly; }
        /// <summary>
        /// Parsed site row. Lat and Lng may be filled from the map link when the sheet leaves
        /// either of them empty or zero.
        /// </summary>
        private sealed class SiteRow { public int Line; public string Project = "", Name = "", Link = "", Notes = ""; public decimal? Lat, Lng, Radius; }
        /// <summary>
        /// Budget line. Headcount defaults to 1 and Salary and Allow default to 0 when their cells
        /// are blank. CHours and CDays both come from the free-text working-hours cell through
        /// ParseWorkHours.
        /// </summary>
        private sealed class BudRow
        {
            public int Line, Headcount; public string Project = "", Title = "", Desc = "", Priority = "", Notes = "";
            public decimal Salary, Allow; public decimal? NormalOt, PhOt, CHours; public int? CDays;
            public DateTime? From, To;
        }
        /// <summary>
        /// Assignment row keyed by the employee number exactly as typed. Title has already been
        /// through NormTitle, while MainSite is kept raw for the site-name lookup.
        /// </summary>
        private sealed class AsgRow { public int Line; public string EmpNo = "", EmpName = "", Project = "", Title = "", MainSite = "", Notes = ""; public decimal? Salary, Allow; public DateTime? Start; }
        /// <summary>
        /// Employee as loaded from the database. Loc is the current work_location_id and is updated
        /// in memory when Assign moves the employee.
        /// </summary>
        private sealed class Emp { public string Code = "", EeNo = "", Status = "", Name = ""; public int Loc; }
        /// <summary>
        /// Budget position, either existing or created during this run. TitleKey is the TKey of the
        /// position description. Assigned counts active assignments and is adjusted in memory while
        /// the import runs, so capacity checks see earlier rows.
        /// </summary>
        private sealed class Plan { public string Code = "", Project = "", TitleKey = ""; public decimal Salary; public int Headcount, Assigned; }
        /// <summary>
        /// Work location row. Lat and Lng are 0 when the database column is null, and Project is
        /// empty when the site is linked to no project.
        /// </summary>
        private sealed class Loc { public int Code; public string AName = "", EName = "", Project = ""; public decimal Lat, Lng; }
        /// <summary>
        /// Non-deleted assignment row. Assign changes Status in memory as it ends, transfers or
        /// reactivates assignments.
        /// </summary>
        private sealed class Asg { public int Id; public string Plan = "", Project = "", Emp = "", Status = ""; }

        /// <summary>
        /// Rows parsed from each sheet. ReadFile clears all four lists before every Check or
        /// Import, so they always reflect the file as it was last read.
        /// </summary>
        private List<PrjRow> _prj = new();
        private List<SiteRow> _sites = new();
        private List<BudRow> _bud = new();
        private List<AsgRow> _asg = new();
        /// <summary>
        /// Employee lookup keyed by both ee_no and emp_code, ignoring case. The same Emp object can
        /// therefore be reached under two different keys.
        /// </summary>
        private Dictionary<string, Emp> _emps = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Progress counters for Step. _total is set to the sum of the four row counts just before
        /// RunImport starts.
        /// </summary>
        private int _done, _total;
        /// <summary>
        /// Project codes confirmed to exist during this import. EnsureProject skips its database
        /// check for any code already in this set.
        /// </summary>
        private readonly HashSet<string> _knownProjects = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// First site code recorded for each project. It is the fallback work location for assigned
        /// employees whose Main Site cell does not resolve.
        /// </summary>
        private readonly Dictionary<string, int> _mainSite = new(StringComparer.OrdinalIgnoreCase); // project -> site code
        /// <summary>
        /// Site code keyed by the upper-cased project code, a bar, then the Key of the site name.
        /// Both the sheet name and the final (possibly suffixed) name are registered.
        /// </summary>
        private readonly Dictionary<string, int> _siteByName = new(StringComparer.OrdinalIgnoreCase); // project + site name -> site code
        /// <summary>
        /// Number of employees whose work_location_id was changed, reported in the final summary.
        /// </summary>
        private int _locChanged;

        /// <summary>
        /// InitializeComponent has to run before the later steps, because they set the flow
        /// direction, texts and theme on named controls.
        /// </summary>
        public ImportProjectsPage()
        {
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            InitializeComponent();
            // Any exception from the SyncService constructor is swallowed, so the page still opens
            // with _sync left null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // Runs on every construction of the page. Its statements alter the table only when a
            // column is missing, so repeated runs are harmless.
            EnsureSchema();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// IThemeable entry point. It records the flag and restyles the whole control tree through
        /// ThemeHelper.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            ThemeHelper.Apply(this, isDarkMode);
        }

        /// <summary>
        /// True for Arabic (language 0). Every user-facing string on the page picks its wording
        /// with this property.
        /// </summary>
        private bool Ar => _language == 0;

        /// <summary>
        /// Sets the title, subtitle, button and checkbox texts in the chosen language. The subtitle
        /// tells the user the same matching and skipping rules that Analyze and Assign apply.
        /// </summary>
        private void ApplyLanguage()
        {
            txtTitle.Text    = Ar ? "استيراد المشاريع والبدجيت" : "Import Projects & Budget";
            txtSubtitle.Text = Ar
                ? "ملف واحد بأربعة أوراق: المشاريع، والمواقع، والبدجيت (الوظائف المطلوبة)، وتوزيع الموظفين. يمكن رفع ورقة أو أكثر. الموظف يُطابَق برقمه الوظيفي أو كوده، ويُتخطّى المستقيل والمنتهية خدمته، وتُسجَّل وظائف «Additional» أو غير الموجودة في البدجيت كزيادة على البدجيت. إعادة رفع الملف تُحدِّث البيانات ولا تكرّرها."
                : "One file with four sheets: Projects, Sites, Budget (required positions) and Assignment. One or more sheets may be uploaded. Employees are matched by employee number or code; resigned/terminated employees are skipped; \"Additional\" or positions not in the budget are recorded as over-budget. Re-uploading the file updates the data without duplicating it.";
            btnDownload.Content   = Ar ? "⬇ تنزيل القالب" : "⬇ Download template";
            btnSelect.Content     = Ar ? "📁 اختيار ملف" : "📁 Select file";
            btnAnalyze.Content    = Ar ? "🔍 فحص الملف" : "🔍 Check file";
            btnImport.Content     = Ar ? "🚀 استيراد" : "🚀 Import";
            chkUpdateLocation.Content = Ar
                ? "تحديث موقع عمل الموظف ليطابق موقع المشروع المُسنَد إليه"
                : "Update the employee's work location to match the assigned project's site";
        }

        // ═══════════════ Schema ═══════════════

        private void EnsureSchema()
        {
            // Adds project_code and map_link to work_locations when that table exists and the
            // column is absent. A failure is only logged, so the page keeps loading.
            try
            {
                // Project link and map link on work_locations
                DatabaseHelper.ExecuteNonQuery(@"
                    IF OBJECT_ID('work_locations','U') IS NOT NULL AND COL_LENGTH('work_locations','project_code') IS NULL
                        ALTER TABLE work_locations ADD project_code NVARCHAR(20) NULL;
                    IF OBJECT_ID('work_locations','U') IS NOT NULL AND COL_LENGTH('work_locations','map_link') IS NULL
                        ALTER TABLE work_locations ADD map_link NVARCHAR(500) NULL;");
                // The helper's column cache is reset after a possible ALTER. Otherwise the later
                // Columns("work_locations") check in UpsertSite could miss a newly added map_link
                // column.
                ExcelImportHelper.ResetColumnCache();
            }
            catch (Exception ex) { Log("⚠️ schema: " + ex.Message); }
        }

        // ═══════════════ UI helpers ═══════════════

        private void Log(string m)
        {
            // Appends the message as a new line to the log box.
            txtLog.AppendText(m + Environment.NewLine);
            // Scrolls so the newest line stays visible during long imports.
            txtLog.ScrollToEnd();
        }

        /// <summary>
        /// Shows a one-line status. The ok flag chooses between two foreground colours, one for
        /// success and one for failure.
        /// </summary>
        private void Status(string m, bool ok)
        {
            txtStatus.Text = m;
            txtStatus.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#16A34A" : "#DC2626"));
        }

        /// <summary>
        /// Switches the page between idle and running. Download and Select are disabled while busy.
        /// Check and Import return only when a file has been selected.
        /// </summary>
        private void SetBusy(bool b)
        {
            _busy = b;
            btnDownload.IsEnabled = btnSelect.IsEnabled = !b;
            btnAnalyze.IsEnabled = btnImport.IsEnabled = !b && _filePath.Length > 0;
            pbProgress.Visibility = b ? Visibility.Visible : Visibility.Collapsed;
            // Progress bar and label are reset each time a busy period begins.
            if (b) { pbProgress.Value = 0; txtProgress.Text = ""; }
        }

        /// <summary>
        /// Counts one processed row and redraws the progress every tenth row and on the last row.
        /// It yields to the dispatcher at background priority so the bar can repaint while the
        /// import runs on the UI thread. Example: with _total = 45, the display updates at 10, 20,
        /// 30, 40 and 45.
        /// </summary>
        private async Task Step(string label)
        {
            _done++;
            if (_done % 10 == 0 || _done == _total)
            {
                // Percentage is capped at 100, and a zero total shows 0 instead of dividing by
                // zero.
                pbProgress.Value = _total > 0 ? Math.Min(100, _done * 100.0 / _total) : 0;
                txtProgress.Text = $"{label}  {_done:N0} / {_total:N0}";
                // Yield returns control to the dispatcher, so pending layout and render work runs
                // before the next row is processed.
                await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        // ═══════════════ Actions ═══════════════

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Writes a template workbook with four sheets, each holding one example row. The
            // headers here are the names the parse methods look up, so renaming one affects
            // detection and parsing.
            try
            {
                var sfd = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", FileName = "WorkHub_Projects_Budget_Template.xlsx" };
                if (sfd.ShowDialog() != true) return;
                // Sheet names carry number prefixes, but ReadFile ignores names and finds each
                // sheet by its header columns.
                ExcelImportHelper.WriteTemplate(sfd.FileName, new[] {
                    // 1- Projects
                    ("1-Projects", new[] { "Project Ref", "Project Name (EN)", "Project Name (AR)", "Client", "Start Date", "End Date", "Contract Value (QAR)", "Monthly Labour Budget (QAR)", "Project Manager (Employee No.)", "Pilot Project (Y/N)", "Notes" },
                        new List<string[]> { new[] { "P0001", "Head Office Maintenance", "صيانة المقر الرئيسي", "Client name", "2026-01-01", "2028-12-31", "", "150000", "DS0001", "N", "" } }),
                    // 2- Sites
                    ("2-Sites", new[] { "Project Ref", "Site Name", "Google Maps Link", "Latitude", "Longitude", "Attendance Radius (m)", "Notes" },
                        new List<string[]> { new[] { "P0001", "Head Office", "https://www.google.com/maps?q=25.285034,51.528056", "25.285034", "51.528056", "200", "" } }),
                    // 3- Budget (one line per required position)
                    ("3-Budget", new[] { "Project Ref", "Position / Job Title", "Position Description", "Headcount", "Budgeted Basic Salary (QAR)", "Budgeted Allowances (QAR)", "Normal Overtime Allowance", "Public Holiday OT", "Required From", "Required To", "Priority", "Notes", "Working Hours" },
                        new List<string[]> { new[] { "P0001", "Cleaner - Male", "", "4", "1000", "0", "", "", "2026-01-01", "2028-12-31", "Normal", "", "12 hours 6 Days" } }),
                    // 4- Assignment
                    ("4-Assignment", new[] { "Employee No.", "Employee Name", "Project Ref", "Position / Job Title", "Main Site", "Start Date on Project", "Actual Basic Salary (QAR)", "Actual Allowances (QAR)", "Notes" },
                        new List<string[]> { new[] { "DW0001", "Employee name", "P0001", "Cleaner - Male", "Head Office", "2026-01-01", "1000", "", "" } }) });
                // Only the template file is written; nothing touches the database.
                Status(Ar ? "✅ تم إنشاء القالب" : "✅ Template created", true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Stores the chosen path and clears the previous log. Parsing happens only later, on Check
        /// or Import.
        /// </summary>
        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
            if (dlg.ShowDialog() != true) return;
            _filePath = dlg.FileName;
            lblFile.Text = Path.GetFileName(_filePath);
            // Check and Import become available as soon as a file is chosen, matching the rule in
            // SetBusy.
            btnAnalyze.IsEnabled = btnImport.IsEnabled = true;
            txtLog.Clear();
            Status(Ar ? "✅ جاهز — يُنصح بفحص الملف أولاً" : "✅ Ready — checking the file first is recommended", true);
        }

        /// <summary>
        /// Read-only check: it parses the file, loads employees and lets Analyze log every issue.
        /// The status turns to the success colour only when Analyze returned zero issues.
        /// </summary>
        private void BtnAnalyze_Click(object sender, RoutedEventArgs e)
        {
            // Returns while an import is still running.
            if (_busy) return;
            txtLog.Clear();
            try
            {
                // ReadFile has already set the status when it returns false, so the handler just
                // stops.
                if (!ReadFile()) return;
                LoadEmployees();
                int issues = Analyze(out string summary);
                Status(summary, issues == 0);
            }
            catch (Exception ex) { Status(ex.Message, false); Log("❌ " + ex.Message); }
        }

        /// <summary>
        /// Full import: repeats the check, shows its summary for confirmation, then writes through
        /// RunImport. SetBusy(false) runs in the finally block, so buttons come back even after an
        /// exception.
        /// </summary>
        private async void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            // Returns before any work when UserProjectScope.BlockCompanyWide reports true for the
            // current language.
            if (Work_Hub.Services.UserProjectScope.BlockCompanyWide(App.Language)) return;
            // Ignores the click while a previous import is still running.
            if (_busy) return;
            txtLog.Clear();
            try
            {
                if (!ReadFile()) return;
                LoadEmployees();
                // The issue count is ignored here; the user decides from the summary shown in the
                // dialog.
                Analyze(out string summary);
                if (MessageBox.Show(Ar ? summary + "\n\nهل تريد متابعة الاستيراد؟" : summary + "\n\nContinue with the import?",
                        Ar ? "تأكيد الاستيراد" : "Confirm import", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;

                // Buttons are disabled only after confirmation, so cancelling the dialog leaves
                // the page idle.
                SetBusy(true);
                _done = 0;
                // One step per parsed row. Budget rows are grouped in RunImport but still stepped
                // one by one, so the count reaches _total.
                _total = _prj.Count + _sites.Count + _bud.Count + _asg.Count;
                Log(""); Log(Ar ? "════════ بدء الاستيراد ════════" : "════════ Import started ════════");
                // RunImport runs on the UI thread. Awaiting it only gives way to the dispatcher
                // inside Step.
                var summary2 = await RunImport();
                Log(""); Log(summary2);
                // Success colour is used even when the summary reports row errors; those appear as
                // the error count in the text.
                Status(summary2, true);
            }
            catch (Exception ex) { Status(ex.Message, false); Log("❌ " + ex.Message); }
            finally { SetBusy(false); }
        }

        // ═══════════════ File parsing (sheet-by-signature) ═══════════════

        private bool ReadFile()
        {
            // Fails with a status message when no file is chosen or the file no longer exists at
            // that path.
            if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
            { Status(Ar ? "اختر الملف أولاً" : "Select a file first", false); return false; }

            // All sheets of the workbook are read into memory before any parsing.
            var sheets = ExcelImportHelper.ReadWorkbook(_filePath);
            // Lists are cleared before parsing, so a sheet missing from this file leaves its list
            // empty instead of keeping earlier rows.
            _prj.Clear(); _sites.Clear(); _bud.Clear(); _asg.Clear();

            // Sheets are recognised by their header columns, so renamed sheets
            // can still be uploaded one or a few at a time.
            var p = Pick(sheets, r => ExcelImportHelper.Col(r, "Project Ref") >= 0 && ExcelImportHelper.Col(r, "Project Name") >= 0);
            // Any sheet with a Site Name column in its header row is taken as the sites sheet.
            var s = Pick(sheets, r => ExcelImportHelper.Col(r, "Site Name") >= 0);
            // Budget needs Headcount and a position column and must not have an employee number
            // column. Assignment needs an employee number and Project Ref and must not have
            // Headcount. These exclusions stop each of the two sheets from matching the other's
            // signature.
            var b = Pick(sheets, r => ExcelImportHelper.Col(r, "Headcount") >= 0 && ExcelImportHelper.Col(r, "Position / Job Title", "Position") >= 0 && ExcelImportHelper.Col(r, "Emp No", "Employee No") < 0);
            var a = Pick(sheets, r => ExcelImportHelper.Col(r, "Employee No", "Emp No") >= 0 && ExcelImportHelper.Col(r, "Project Ref") >= 0 && ExcelImportHelper.Col(r, "Headcount") < 0);

            Log((Ar ? "📄 الملف: " : "📄 File: ") + Path.GetFileName(_filePath));
            // Logs which sheet was matched for each part, showing the trimmed sheet name, or a
            // dash when no sheet matched.
            Log((Ar ? "   الأوراق المستخدمة: " : "   Sheets used: ") +
                string.Join(" · ", new[] { (p, Ar ? "المشاريع" : "Projects"), (s, Ar ? "المواقع" : "Sites"), (b, Ar ? "البدجيت" : "Budget"), (a, Ar ? "التوزيع" : "Assignment") }
                    .Select(x => x.Item2 + " ← " + (x.Item1.HasValue ? "«" + x.Item1.Value.sr.Name.Trim() + "»" : "—"))));

            // Each parser runs only when its sheet was found, so a file with only some sheets
            // imports just those parts.
            if (p != null) ParseProjects(p.Value.sr, p.Value.hi);
            if (s != null) ParseSites(s.Value.sr, s.Value.hi);
            if (b != null) ParseBudget(b.Value.sr, b.Value.hi);
            if (a != null) ParseAssignment(a.Value.sr, a.Value.hi);

            // Fails when the matched sheets hold no data rows with the key column filled.
            if (_prj.Count + _sites.Count + _bud.Count + _asg.Count == 0)
            { Status(Ar ? "لم يُعثر على بيانات بأعمدة القالب — نزّل القالب واملأه" : "No data with template columns found — download the template", false); return false; }
            return true;
        }

        // The sheet whose header row contains the signature; a sheet whose name has no parenthesis wins over copies.
        private static (ExcelImportHelper.SheetRows sr, int hi)? Pick(List<ExcelImportHelper.SheetRows> sheets, Func<string[], bool> sig)
        {
            // Pick: the header row is the first non-blank row of a sheet and must sit within the
            // first six rows (index 0 to 5) to be tested against the signature.
            var hits = new List<(ExcelImportHelper.SheetRows sr, int hi)>();
            foreach (var sh in sheets)
            {
                var hi = sh.Rows.FindIndex(r => !ExcelImportHelper.IsBlank(r));
                if (hi >= 0 && hi <= 5 && sig(sh.Rows[hi])) hits.Add((sh, hi));
            }
            if (hits.Count == 0) return null;
            // Among several matching sheets, the first whose name contains no "(" is preferred. If
            // every match has a parenthesis, the first match is used. A default tuple has a null
            // sr, and that is how "no such sheet" is detected.
            var t = hits.FirstOrDefault(x => !x.sr.Name.Contains("("));
            return t.sr != null ? t : hits[0];
        }

        /// <summary>
        /// Looks up each column by name, with alternative spellings, then turns every row that has
        /// a project code into a PrjRow. Rows without a code are skipped silently.
        /// </summary>
        private void ParseProjects(ExcelImportHelper.SheetRows s, int hi)
        {
            var h = s.Rows[hi];
            int iRef = ExcelImportHelper.Col(h, "Project Ref", "Project Code"), iEn = ExcelImportHelper.Col(h, "Project Name (EN)", "Project Name");
            int iAr = ExcelImportHelper.Col(h, "Project Name (AR)"), iCli = ExcelImportHelper.Col(h, "Client");
            int iSt = ExcelImportHelper.Col(h, "Start Date"), iEnd = ExcelImportHelper.Col(h, "End Date");
            int iCo = ExcelImportHelper.Col(h, "Contract Value"), iBud = ExcelImportHelper.Col(h, "Monthly Labour Budget", "Monthly Labor Budget");
            int iMgr = ExcelImportHelper.Col(h, "Project Manager"), iPil = ExcelImportHelper.Col(h, "Pilot"), iNo = ExcelImportHelper.Col(h, "Notes");
            // When the Arabic lookup resolves to the same column as the English name, it is
            // dropped (-1) so one column is not read twice. UpsertProject then copies the English
            // name into the Arabic column.
            if (iAr == iEn) iAr = -1;
            for (int i = hi + 1; i < s.Rows.Count; i++)
            {
                var r = s.Rows[i];
                // Code is Cut to 20, the size of the project_code column that EnsureSchema adds to
                // work_locations.
                string code = ExcelImportHelper.Cut(ExcelImportHelper.Cell(r, iRef), 20);
                if (code.Length == 0) continue;
                _prj.Add(new PrjRow
                {
                    Line = i + 1, Code = code,
                    NameEn = ExcelImportHelper.Cut(ExcelImportHelper.Cell(r, iEn), 200),
                    NameAr = ExcelImportHelper.Cut(ExcelImportHelper.Cell(r, iAr), 200),
                    Client = ExcelImportHelper.Cut(ExcelImportHelper.Cell(r, iCli), 200),
                    Start = ExcelImportHelper.Date(ExcelImportHelper.Cell(r, iSt)),
                    End = ExcelImportHelper.Date(ExcelImportHelper.Cell(r, iEnd)),
                    Contract = ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iCo)),
                    Monthly = ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iBud)),
                    MgrNo = ExcelImportHelper.Cell(r, iMgr), Pilot = ExcelImportHelper.Cell(r, iPil), Notes = ExcelImportHelper.Cell(r, iNo)
                });
            }
        }

        /// <summary>
        /// Keeps every row that has a project code or a site name. A row with no site name takes
        /// the project code as its name.
        /// </summary>
        private void ParseSites(ExcelImportHelper.SheetRows s, int hi)
        {
            var h = s.Rows[hi];
            int iPr = ExcelImportHelper.Col(h, "Project Ref", "Project Code"), iNm = ExcelImportHelper.Col(h, "Site Name");
            int iLk = ExcelImportHelper.Col(h, "Google Maps Link", "Map Link", "Link"), iLa = ExcelImportHelper.Col(h, "Latitude");
            int iLo = ExcelImportHelper.Col(h, "Longitude"), iRd = ExcelImportHelper.Col(h, "Attendance Radius", "Radius");
            int iNo = ExcelImportHelper.Col(h, "Notes");
            for (int i = hi + 1; i < s.Rows.Count; i++)
            {
                var r = s.Rows[i];
                // Project is Cut to 20 and the name to 100, matching the lengths used when the
                // site is written.
                string pr = ExcelImportHelper.Cut(ExcelImportHelper.Cell(r, iPr), 20), nm = ExcelImportHelper.Cut(ExcelImportHelper.Cell(r, iNm), 100);
                if (pr.Length == 0 && nm.Length == 0) continue;
                var row = new SiteRow
                {
                    Line = i + 1, Project = pr, Name = nm.Length > 0 ? nm : pr,
                    Link = ExcelImportHelper.Cut(ExcelImportHelper.Cell(r, iLk), 500),
                    Lat = ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iLa)), Lng = ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iLo)),
                    Radius = ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iRd)), Notes = ExcelImportHelper.Cell(r, iNo)
                };
                // When latitude or longitude is missing or zero, both are replaced from the map
                // link, but only if CoordsFromLink gives a non-null latitude.
                if (((row.Lat ?? 0) == 0 || (row.Lng ?? 0) == 0) && ExcelImportHelper.CoordsFromLink(row.Link) is var (la, lo) && la != null)
                {
                    row.Lat = la;
                    row.Lng = lo;
                }
                _sites.Add(row);
            }
        }

        /// <summary>
        /// Keeps only rows that have both a project code and a non-empty title after NormTitle.
        /// </summary>
        private void ParseBudget(ExcelImportHelper.SheetRows s, int hi)
        {
            var h = s.Rows[hi];
            int iPr = ExcelImportHelper.Col(h, "Project Ref", "Project Code"), iT = ExcelImportHelper.Col(h, "Position / Job Title", "Position", "Job Title");
            int iDe = ExcelImportHelper.Col(h, "Position Description", "Description"), iHc = ExcelImportHelper.Col(h, "Headcount");
            int iBs = ExcelImportHelper.Col(h, "Budgeted Basic Salary", "Basic Salary"), iAl = ExcelImportHelper.Col(h, "Budgeted Allowances", "Allowances");
            int iNo = ExcelImportHelper.Col(h, "Normal Overtime", "Normal OT"), iPh = ExcelImportHelper.Col(h, "Public Holiday");
            int iFr = ExcelImportHelper.Col(h, "Required From"), iTo = ExcelImportHelper.Col(h, "Required To");
            int iPr2 = ExcelImportHelper.Col(h, "Priority"), iNt = ExcelImportHelper.Col(h, "Notes");
            int iChrs = ExcelImportHelper.Col(h, "Working Hours", "Contract Hours");
            // Same guard as for projects: a description column that resolves to the title column
            // is ignored.
            if (iDe == iT) iDe = -1;
            for (int i = hi + 1; i < s.Rows.Count; i++)
            {
                var r = s.Rows[i];
                // Title is normalised here, so grouping and matching later all work on the same
                // form.
                string pr = ExcelImportHelper.Cut(ExcelImportHelper.Cell(r, iPr), 20), title = NormTitle(ExcelImportHelper.Cell(r, iT));
                if (pr.Length == 0 || title.Length == 0) continue;
                // Headcount is rounded, with 1 used when the cell is blank. Math.Round on a
                // decimal rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. Salary and
                // allowances default to 0, while OT values stay null when blank.
                _bud.Add(new BudRow
                {
                    Line = i + 1, Project = pr, Title = title,
                    Desc = ExcelImportHelper.Cell(r, iDe),
                    Headcount = (int)Math.Round(ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iHc)) ?? 1),
                    Salary = ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iBs)) ?? 0,
                    Allow = ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iAl)) ?? 0,
                    NormalOt = ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iNo)),
                    PhOt = ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iPh)),
                    From = ExcelImportHelper.Date(ExcelImportHelper.Cell(r, iFr)),
                    To = ExcelImportHelper.Date(ExcelImportHelper.Cell(r, iTo)),
                    Priority = ExcelImportHelper.Cell(r, iPr2), Notes = ExcelImportHelper.Cell(r, iNt),
                    CHours = ParseWorkHours(ExcelImportHelper.Cell(r, iChrs), out var days),
                    CDays = days
                });
            }
        }

        /// <summary>
        /// Reads contract hours free text (e.g. "12 hours 6 Days", "9 hrs", "8"). Returns the daily
        /// hours and, separately, the working days when stated on the same line; either or both may be null.
        /// </summary>
        private static decimal? ParseWorkHours(string v, out int? days)
        {
            // Days starts as null, so every early return leaves it unset.
            days = null;
            // Null input is treated as empty, and empty text returns null.
            v = (v ?? "").Trim();
            if (v.Length == 0) return null;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            // Looks first for a number followed by an hour word in English or Arabic. "12 hours 6
            // Days" and "9 hrs" both match here, giving 12 and 9.
            var hm = System.Text.RegularExpressions.Regex.Match(v, @"(\d+(?:\.\d+)?)\s*(h|hr|hrs|hour|hours|ساعة|ساعات)\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Otherwise the whole text must be a bare number such as "8". Text like "about 8"
            // matches neither pattern, so hours come back null.
            if (!hm.Success) hm = System.Text.RegularExpressions.Regex.Match(v, @"^\s*(\d+(?:\.\d+)?)\s*$");
            // Days need a number followed by a day word; the search is independent of the hours
            // match.
            var dm = System.Text.RegularExpressions.Regex.Match(v, @"(\d+)\s*(d|day|days|يوم|أيام|ايام)\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Only 1 to 7 is kept: "12 hours 6 Days" gives 6 and "10 days" gives none. Days are
            // set even when the hours later turn out null.
            if (dm.Success && int.TryParse(dm.Groups[1].Value, out var d) && d >= 1 && d <= 7) days = d;
            // Invariant culture makes "7.5" parse the same whatever the machine's regional
            // settings are.
            if (!hm.Success || !decimal.TryParse(hm.Groups[1].Value, System.Globalization.NumberStyles.Number, inv, out var h)) return null;
            // Hours outside the range above 0 up to 24 are discarded, so "30 hours" and "0 h" both
            // return null.
            return h > 0 && h <= 24 ? h : (decimal?)null;
        }

        /// <summary>
        /// Keeps every row with an employee number. A blank project or title is handled later in
        /// Assign.
        /// </summary>
        private void ParseAssignment(ExcelImportHelper.SheetRows s, int hi)
        {
            var h = s.Rows[hi];
            // "Employee Code" is accepted as a third header name for the employee number column.
            int iNo = ExcelImportHelper.Col(h, "Employee No", "Emp No", "Employee Code"), iNm = ExcelImportHelper.Col(h, "Employee Name");
            int iPr = ExcelImportHelper.Col(h, "Project Ref", "Project Code"), iT = ExcelImportHelper.Col(h, "Position / Job Title", "Position", "Job Title");
            int iSi = ExcelImportHelper.Col(h, "Main Site", "Site"), iSt = ExcelImportHelper.Col(h, "Start Date on Project", "Start Date");
            int iBs = ExcelImportHelper.Col(h, "Actual Basic Salary", "Basic Salary"), iAl = ExcelImportHelper.Col(h, "Actual Allowances", "Allowances");
            int iNt = ExcelImportHelper.Col(h, "Notes");
            for (int i = hi + 1; i < s.Rows.Count; i++)
            {
                var r = s.Rows[i];
                string no = ExcelImportHelper.Cell(r, iNo);
                if (no.Length == 0) continue;
                _asg.Add(new AsgRow
                {
                    Line = i + 1, EmpNo = no,
                    EmpName = ExcelImportHelper.Cell(r, iNm),
                    Project = ExcelImportHelper.Cut(ExcelImportHelper.Cell(r, iPr), 20),
                    Title = NormTitle(ExcelImportHelper.Cell(r, iT)),
                    MainSite = ExcelImportHelper.Cell(r, iSi),
                    Start = ExcelImportHelper.Date(ExcelImportHelper.Cell(r, iSt)),
                    Salary = ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iBs)),
                    Allow = ExcelImportHelper.Num(ExcelImportHelper.Cell(r, iAl)),
                    Notes = ExcelImportHelper.Cell(r, iNt)
                });
            }
        }

        /// <summary>Common normalisations: spacing, dash spacing, leading Male/Female moved to the end.</summary>
        private static string NormTitle(string t)
        {
            // Collapses whitespace runs to single spaces. With the dash rule below, "Cleaner-
            // Male", "Cleaner -Male" and "Cleaner–Male" all become "Cleaner - Male".
            t = System.Text.RegularExpressions.Regex.Replace(t ?? "", @"\s+", " ").Trim();
            // dashes spaced on one side only, and en/em dashes → « - »
            t = System.Text.RegularExpressions.Regex.Replace(t, @"\s+[-–—]\s+|\s*[–—]\s*|\s+-(?=\S)|(?<=\S)-\s+", " - ").Trim();
            // leading audience word («Male Cleaner», «female cleaner») → «Cleaner - Male»
            var m = System.Text.RegularExpressions.Regex.Match(t, @"^(male|female)\s+(.+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // A title that starts with Male or Female, and has no " - " in the rest, gets that
            // word moved to the end with its first letter upper-cased. "female cleaner" becomes
            // "cleaner - Female", and "Male Cleaner" becomes "Cleaner - Male".
            if (m.Success && !m.Groups[2].Value.Contains(" - "))
                t = m.Groups[2].Value + " - " + char.ToUpperInvariant(m.Groups[1].Value[0]) + m.Groups[1].Value.Substring(1).ToLowerInvariant();
            // Result is Cut to 200 characters.
            return ExcelImportHelper.Cut(t, 200);
        }
        /// <summary>
        /// Every comparison between sheet titles and stored position descriptions goes through this
        /// key. That lets spacing, dash and Male/Female-order variants of one title match.
        /// </summary>
        private static string TKey(string t) => ExcelImportHelper.Key(NormTitle(t));
        /// <summary>
        /// A title counts as Additional when its key equals "additional". Such rows never match a
        /// budget line and end up on a zero-headcount "Additional" line.
        /// </summary>
        private static bool IsAdditional(string t) => TKey(t) == "additional";

        /// <summary>
        /// Picks the priority from the start of the key: crit, high or low map to Critical, High or
        /// Low. Anything else, including a blank cell, becomes Normal.
        /// </summary>
        private static string NormPriority(string p)
        {
            var k = ExcelImportHelper.Key(p);
            return k.StartsWith("crit") ? "Critical" : k.StartsWith("high") ? "High" : k.StartsWith("low") ? "Low" : "Normal";
        }

        /// <summary>
        /// Rebuilds the lookup from all employee rows. A null status counts as Active, and the name
        /// falls back to the Arabic name when the English one is empty.
        /// </summary>
        private void LoadEmployees()
        {
            _emps.Clear();
            var dt = DatabaseHelper.ExecuteQuery(@"SELECT emp_code, ISNULL(ee_no,'') AS ee_no, ISNULL(emp_status,'Active') AS emp_status,
                    ISNULL(work_location_id,0) AS work_location_id, ISNULL(NULLIF(full_name_en,''), full_name_ar) AS nm FROM employees");
            foreach (DataRow r in dt.Rows)
            {
                var e = new Emp
                {
                    Code = r["emp_code"]?.ToString() ?? "", EeNo = r["ee_no"]?.ToString() ?? "", Status = r["emp_status"]?.ToString() ?? "",
                    Loc = r["work_location_id"] == DBNull.Value ? 0 : Convert.ToInt32(r["work_location_id"]), Name = r["nm"]?.ToString() ?? ""
                };
                // ee_no keys are trimmed and always overwrite an earlier entry under the same key.
                if (e.EeNo.Length > 0) _emps[e.EeNo.Trim()] = e;
                // emp_code keys are added only when the key is free, so they never replace an
                // entry made by another employee's ee_no or code.
                if (e.Code.Length > 0 && !_emps.ContainsKey(e.Code)) _emps[e.Code] = e;
            }
        }

        /// <summary>
        /// Trims the typed number before the lookup and returns null when nothing matches.
        /// </summary>
        private Emp? FindEmp(string no) => _emps.TryGetValue((no ?? "").Trim(), out var e) ? e : null;
        /// <summary>
        /// Only Active and OnLeave employees (ignoring case) are assignable; Analyze and Assign
        /// skip every other status.
        /// </summary>
        private static bool IsActive(Emp e) =>
            string.Equals(e.Status, "Active", StringComparison.OrdinalIgnoreCase) || string.Equals(e.Status, "OnLeave", StringComparison.OrdinalIgnoreCase);

        // ═══════════════ Analyze (read-only) ═══════════════

        private int Analyze(out string summary)
        {
            // Counts as issues only duplicate project codes, unknown managers, sites without
            // coordinates, and unknown or repeated employees. Inactive, Additional and over-budget
            // rows are counted and logged but do not add to the return value.
            var issues = 0;
            Log("");
            Log(Ar ? $"📊 المشاريع: {_prj.Count} · المواقع: {_sites.Count} · وظائف البدجيت: {_bud.Count} · التوزيع: {_asg.Count}"
                   : $"📊 Projects: {_prj.Count} · Sites: {_sites.Count} · Budget positions: {_bud.Count} · Assignments: {_asg.Count}");

            // Local helper that counts each warning it logs.
            void warn(string m) { issues++; Log("   ⚠️ " + m); }

            // duplicates / unknown references inside the file
            foreach (var g in _prj.GroupBy(p => p.Code, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1))
                warn(Ar ? $"المشروع {g.Key} مكرر في ورقة المشاريع — يُستخدم آخر صف" : $"Project {g.Key} repeated in Projects — last row is used");
            // A manager number that resolves to no employee is reported, and UpsertProject later
            // leaves the manager unset for it.
            foreach (var p in _prj.Where(p => p.MgrNo.Length > 0 && FindEmp(p.MgrNo) == null))
                warn(Ar ? $"مدير المشروع {p.MgrNo} ({p.Code}) غير موجود في الموظفين" : $"Project manager {p.MgrNo} ({p.Code}) not found");
            // A zero value counts as missing, the same rule UpsertSite uses for hasCoords.
            foreach (var s in _sites.Where(s => (s.Lat ?? 0) == 0 || (s.Lng ?? 0) == 0))
                warn(Ar ? $"الموقع «{s.Name}» ({s.Project}) بلا إحداثيات — أكملها من شاشة مواقع العمل" : $"Site \"{s.Name}\" ({s.Project}) has no coordinates");

            // Positions in this file keyed as upper-cased project plus title key. Assignment rows
            // are checked against these and against positions already stored in the database.
            var knownPositions = new HashSet<string>(_bud.Select(b => b.Project.ToUpperInvariant() + "|" + TKey(b.Title)));
            // Rows sharing project, title key and salary become one position in RunImport. This
            // only informs and adds no issue: rows of 2 and 3 cleaners at 1000 are logged with
            // headcount 5.
            foreach (var b in _bud.GroupBy(b => (b.Project.ToUpperInvariant(), TKey(b.Title), b.Salary)).Where(g => g.Count() > 1).ToList())
                Log(Ar ? $"   ℹ️ وظيفة «{b.First().Title}» ({b.Key.Item1}) مكررة بنفس الراتب — يُجمع العدد: {b.Sum(x => x.Headcount)}" : $"   ℹ️ Position \"{b.First().Title}\" ({b.Key.Item1}) repeated with the same salary — headcount summed: {b.Sum(x => x.Headcount)}");

            int notFound = 0, inactive = 0, additional = 0, outBudget = 0, dup = 0;
            // Holds employee codes, not typed numbers, so a person entered once by ee_no and once
            // by code is caught as a repeat.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var planKeys = LoadPlanKeys();
            foreach (var a in _asg)
            {
                // Checks run in the same order as in Assign (not found, inactive, repeated), so
                // the counts here predict what the import will skip.
                var e = FindEmp(a.EmpNo);
                if (e == null) { notFound++; Log(Ar ? $"   ❓ السطر {a.Line}: الموظف {a.EmpNo} غير موجود" : $"   ❓ Line {a.Line}: employee {a.EmpNo} not found"); continue; }
                if (!IsActive(e)) { inactive++; Log(Ar ? $"   ⏭️ السطر {a.Line}: {a.EmpNo} حالته {e.Status} — يُتخطّى" : $"   ⏭️ Line {a.Line}: {a.EmpNo} is {e.Status} — skipped"); continue; }
                if (!seen.Add(e.Code)) { dup++; Log(Ar ? $"   ⚠️ السطر {a.Line}: الموظف {a.EmpNo} مكرر في التوزيع — يُستخدم أول صف" : $"   ⚠️ Line {a.Line}: employee {a.EmpNo} repeated — first row is used"); continue; }
                string key = a.Project.ToUpperInvariant() + "|" + TKey(a.Title);
                // Additional rows are counted before the budget check, so they are never reported
                // as over budget.
                if (IsAdditional(a.Title)) { additional++; continue; }
                // A key found neither in the file's positions nor among the stored plans means an
                // over-budget line will be used. It is logged but not counted as an issue.
                if (!knownPositions.Contains(key) && !planKeys.Contains(key))
                { outBudget++; Log(Ar ? $"   ➕ السطر {a.Line}: «{a.Title}» غير موجودة في بدجيت {a.Project} — زيادة على البدجيت" : $"   ➕ Line {a.Line}: \"{a.Title}\" not in {a.Project} budget — over budget"); }
            }
            // Unknown and repeated employees join the warnings counted above.
            issues += notFound + dup;
            summary = Ar
                ? $"المشاريع {_prj.Count} · المواقع {_sites.Count} · وظائف البدجيت {_bud.Count} · التوزيع {_asg.Count}\n" +
                  $"غير موجودين: {notFound} · مستقيلون/منتهية خدمتهم (يُتخطّون): {inactive} · Additional: {additional} · خارج البدجيت: {outBudget} · مكرر: {dup}"
                : $"Projects {_prj.Count} · Sites {_sites.Count} · Budget positions {_bud.Count} · Assignments {_asg.Count}\n" +
                  $"Not found: {notFound} · Resigned/terminated (skipped): {inactive} · Additional: {additional} · Out of budget: {outBudget} · Duplicates: {dup}";
            Log(""); Log(summary);
            return issues;
        }

        /// <summary>
        /// Keys of all non-deleted positions in the database, built the same way as knownPositions.
        /// Any query failure returns an empty set, and then every assignment not in the file's
        /// budget is reported as over budget.
        /// </summary>
        private HashSet<string> LoadPlanKeys()
        {
            var set = new HashSet<string>();
            try
            {
                var dt = DatabaseHelper.ExecuteQuery("SELECT project_code, ISNULL(position_desc,'') AS d FROM project_manpower_plan WHERE ISNULL(is_deleted,0) = 0");
                foreach (DataRow r in dt.Rows) set.Add((r["project_code"]?.ToString() ?? "").ToUpperInvariant() + "|" + TKey(r["d"]?.ToString() ?? ""));
            }
            catch { }
            return set;
        }

        // ═══════════════ Import (write) ═══════════════

        private string Pc => ExcelImportHelper.S(ExcelImportHelper.Cut(Environment.MachineName, 35));

        /// <summary>
        /// Runs the four phases in order, each row inside its own try/catch so a failure is logged
        /// and counted without stopping the rest. The sites and budget phases call EnsureProject,
        /// which relies on _knownProjects filled by UpsertProject. Assign relies on _mainSite and
        /// _siteByName from the site phase and on the plans list updated by the budget phase.
        /// </summary>
        private async Task<string> RunImport()
        {
            // These three maps are cleared per run, so nothing from an earlier import on the same
            // page carries over.
            _knownProjects.Clear();
            _mainSite.Clear();
            _siteByName.Clear();
            int pNew = 0, pUpd = 0, sNew = 0, sUpd = 0, bNew = 0, bUpd = 0, aNew = 0, aUpd = 0, aSkip = 0, aMoved = 0, errors = 0;
            _locChanged = 0;

            // ---------------- Projects ----------------
            foreach (var p in _prj.GroupBy(x => x.Code, StringComparer.OrdinalIgnoreCase).Select(g => g.Last()))
            {
                // Repeated codes were reduced to their last row, matching the warning Analyze
                // gives.
                try { if (UpsertProject(p)) pNew++; else pUpd++; } catch (Exception ex) { errors++; Log("❌ " + p.Code + ": " + ex.Message); }
                await Step(Ar ? "المشاريع" : "Projects");
            }

            // ---------------- Sites ----------------
            var locs = LoadLocations();
            // Site codes already matched or created in this run. Two sheet rows therefore never
            // update the same existing location.
            var claimed = new HashSet<int>();
            foreach (var s in _sites)
            {
                try
                {
                    // Creates a code-only project when a site names a code found neither in the
                    // Projects sheet nor in the database.
                    EnsureProject(s.Project);
                    if (UpsertSite(s, locs, claimed)) sNew++; else sUpd++;
                }
                catch (Exception ex) { errors++; Log($"❌ {s.Project}/{s.Name}: {ex.Message}"); }
                await Step(Ar ? "المواقع" : "Sites");
            }
            // a site already linked to a project counts as its main site when none was imported
            foreach (var l in locs.Where(l => l.Project.Length > 0))
                if (!_mainSite.ContainsKey(l.Project)) _mainSite[l.Project] = l.Code;

            // ---------------- Budget ----------------
            var plans = LoadPlans();
            // Rows with the same project, title key and salary are written as one position with
            // their headcount summed. The same title at another salary becomes a separate
            // position.
            foreach (var grp in _bud.GroupBy(b => (b.Project.ToUpperInvariant(), TKey(b.Title), b.Salary)))
            {
                try
                {
                    // A group's first row decides the project code that EnsureProject checks.
                    EnsureProject(grp.First().Project);
                    if (UpsertPlan(grp.ToList(), plans)) bNew++; else bUpd++;
                }
                catch (Exception ex) { errors++; Log($"❌ {grp.First().Project}/{grp.First().Title}: {ex.Message}"); }
                // One Step per row in the group keeps the progress count in line with _total.
                foreach (var _ in grp) await Step(Ar ? "البدجيت" : "Budget");
            }

            // ---------------- Assignment ----------------
            var active = LoadActiveAssignments();
            // Shared across all assignment rows, so an employee's second row is skipped during the
            // import just as Analyze predicted.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Projects where an assignment was inserted or updated, so their position statuses are
            // refreshed afterwards.
            var touchedProjects = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var a in _asg)
            {
                try
                {
                    int r = Assign(a, plans, active, seen);
                    // Return codes from Assign map to the counters. A move counts both as new and
                    // as moved, and 0 counts as skipped.
                    if (r == 1) aNew++; else if (r == 2) aUpd++; else if (r == 3) { aNew++; aMoved++; } else aSkip++;
                    // r > 0 covers inserts, updates and moves, but not skips.
                    if (r > 0) touchedProjects.Add(a.Project);
                }
                catch (Exception ex) { errors++; Log("❌ " + a.EmpNo + ": " + ex.Message); }
                await Step(Ar ? "التوزيع" : "Assignment");
            }

            // refresh Open/Filled status on affected plans
            foreach (var proj in _bud.Select(b => b.Project).Concat(touchedProjects).Distinct(StringComparer.OrdinalIgnoreCase))
                RefreshPlanStatus(proj);

            // Bar is set to full after the status refresh, which does not go through Step.
            pbProgress.Value = 100;
            return Ar
                ? $"🏁 اكتمل — المشاريع: {pNew} جديد / {pUpd} محدَّث · المواقع: {sNew} / {sUpd} · وظائف البدجيت: {bNew} / {bUpd} · التوزيع: {aNew} جديد (منهم {aMoved} نُقلوا من مشروع آخر) / {aUpd} محدَّث / {aSkip} متخطّى · مواقع عمل موظفين حُدِّثت: {_locChanged} · أخطاء: {errors}"
                : $"🏁 Done — Projects: {pNew} new / {pUpd} updated · Sites: {sNew} / {sUpd} · Budget positions: {bNew} / {bUpd} · Assignments: {aNew} new ({aMoved} moved from another project) / {aUpd} updated / {aSkip} skipped · Employee work locations updated: {_locChanged} · Errors: {errors}";
        }

        // ----------------------------------------------------------------
        // Projects
        // ----------------------------------------------------------------

        /// <summary>true = inserted, false = updated.</summary>
        private bool UpsertProject(PrjRow p)
        {
            // S is applied before the code is embedded in SQL. The raw p.Code is used for PushRow
            // keys, logs and _knownProjects.
            var code = ExcelImportHelper.S(p.Code);
            bool exists = DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM projects WHERE code = N'" + code + "'") > 0;
            // The two names fall back to each other, so a row with only one name fills both
            // columns.
            var en = p.NameEn.Length > 0 ? p.NameEn : p.NameAr;
            var ar = p.NameAr.Length > 0 ? p.NameAr : p.NameEn;
            // The manager is stored by emp_code even when the sheet gave an ee_no; it stays null
            // when no employee matches.
            string? mgr = null;
            if (p.MgrNo.Length > 0) { var m = FindEmp(p.MgrNo); if (m != null && m.Code.Length > 0) mgr = m.Code; }
            // projects.budget takes the contract value, or the monthly labour budget when no
            // contract value is given; the monthly labour budget is also written to the notes.
            decimal? budget = p.Contract ?? p.Monthly;
            // Notes join the monthly budget line, the pilot flag and the row's own notes with " |
            // ". With 150000 and Y this gives "Monthly labour budget: 150,000 | Pilot project"
            // under an English culture, since N0 formatting follows the current culture.
            var note = new List<string>();
            if (p.Monthly.HasValue) note.Add((Ar ? "ميزانية العمالة الشهرية: " : "Monthly labour budget: ") + p.Monthly.Value.ToString("N0"));
            // Any pilot value starting with Y, ignoring case (Y, Yes), marks a pilot project.
            if (p.Pilot.Trim().StartsWith("Y", StringComparison.OrdinalIgnoreCase)) note.Add(Ar ? "مشروع تجريبي" : "Pilot project");
            if (p.Notes.Length > 0) note.Add(p.Notes);
            string notes = ExcelImportHelper.S(ExcelImportHelper.Cut(string.Join(" | ", note), 1000));

            // An update sets only the fields that have values, so blank cells keep what is stored.
            // The row is always undeleted and reactivated, and modified_by and modified_date are
            // stamped.
            if (exists)
            {
                var sets = new List<string>();
                // Names change together whenever either name was given, because en has already
                // taken the Arabic name as its fallback.
                if (en.Length > 0) { sets.Add("ename = N'" + ExcelImportHelper.S(en) + "'"); sets.Add("aname = N'" + ExcelImportHelper.S(ar) + "'"); }
                if (p.Client.Length > 0) sets.Add("client_name = N'" + ExcelImportHelper.S(p.Client) + "'");
                if (p.Start != null) sets.Add("start_date = " + ExcelImportHelper.DateSql(p.Start));
                if (p.End != null) sets.Add("end_date = " + ExcelImportHelper.DateSql(p.End));
                if (budget != null) sets.Add("budget = " + ExcelImportHelper.NumSql(budget));
                if (mgr != null) sets.Add("manager_code = N'" + ExcelImportHelper.S(mgr) + "'");
                if (notes.Length > 0) sets.Add("notes = N'" + notes + "'");
                sets.Add("is_deleted = 0"); sets.Add("is_active = 1"); sets.Add($"modified_by = {App.UserCode}"); sets.Add("modified_date = GETDATE()");
                DatabaseHelper.ExecuteNonQuery($"UPDATE projects SET {string.Join(", ", sets)} WHERE code = N'{code}'");
                ExcelImportHelper.PushRow(_sync, "projects", "code = N'" + code + "'", false, new Dictionary<string, object?> { ["code"] = p.Code });
                Log(Ar ? "🏗️ تحديث المشروع " + p.Code + ": " + en : "🏗️ Updated project " + p.Code + ": " + en);
            }
            else
            {
                // A new project gets the code as name when both names are blank, completion 0,
                // active, and the current company and user.
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO projects (code, aname, ename, client_name, start_date, end_date, budget, manager_code, notes,
                        completion_pct, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{code}', N'{ExcelImportHelper.S(ar.Length > 0 ? ar : p.Code)}', N'{ExcelImportHelper.S(en.Length > 0 ? en : p.Code)}', N'{ExcelImportHelper.S(p.Client)}', {ExcelImportHelper.DateSql(p.Start)}, {ExcelImportHelper.DateSql(p.End)},
                        {ExcelImportHelper.NumSql(budget)}, {(mgr != null ? "N'" + ExcelImportHelper.S(mgr) + "'" : "NULL")}, N'{notes}',
                        0, 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Pc}')");
                ExcelImportHelper.PushRow(_sync, "projects", "code = N'" + code + "'", true, new Dictionary<string, object?> { ["code"] = p.Code });
                Log(Ar ? "🏗️ مشروع جديد " + p.Code + ": " + en : "🏗️ New project " + p.Code + ": " + en);
            }
            // An unknown manager is logged here too. The update leaves manager_code as it was, and
            // an insert writes NULL.
            if (p.MgrNo.Length > 0 && mgr == null) Log(Ar ? "   ⚠️ مدير المشروع " + p.MgrNo + " غير موجود" : "   ⚠️ Project manager " + p.MgrNo + " not found");
            // Marks the code as known, so EnsureProject skips it in the later phases.
            _knownProjects.Add(p.Code);
            return !exists;
        }

        /// <summary>
        /// Makes sure a project row exists for a code used by sites, budget or assignments. When
        /// none exists, it inserts a placeholder whose names are the code and whose budget is 0. An
        /// empty code is ignored.
        /// </summary>
        private void EnsureProject(string code)
        {
            code = ExcelImportHelper.Cut(code, 20);
            if (code.Length == 0 || _knownProjects.Contains(code)) return;
            var c = ExcelImportHelper.S(code);
            if (DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM projects WHERE code = N'" + c + "'") == 0)
            {
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO projects (code, aname, ename, budget, completion_pct, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{c}', N'{c}', N'{c}', 0, 0, 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Pc}')");
                ExcelImportHelper.PushRow(_sync, "projects", "code = N'" + c + "'", true, new Dictionary<string, object?> { ["code"] = code });
                Log(Ar ? "🏗️ مشروع جديد " + code + " (من الكود فقط — أكمل بياناته من ورقة المشاريع)" : "🏗️ New project " + code + " (code only)");
            }
            // Added whether created or found, so each code is checked against the database at most
            // once per import.
            _knownProjects.Add(code);
        }

        // ----------------------------------------------------------------
        // Sites (work_locations)
        // ----------------------------------------------------------------

        private static List<Loc> LoadLocations()
        {
            // Loads every work location, active or not. Null coordinates read as 0 and a null
            // project as empty.
            var list = new List<Loc>();
            var dt = DatabaseHelper.ExecuteQuery("SELECT code, ISNULL(aname,'') a, ISNULL(ename,'') e, ISNULL(project_code,'') p, ISNULL(latitude,0) la, ISNULL(longitude,0) lo FROM work_locations");
            foreach (DataRow r in dt.Rows)
                list.Add(new Loc { Code = Convert.ToInt32(r["code"]), AName = r["a"]?.ToString() ?? "", EName = r["e"]?.ToString() ?? "", Project = r["p"]?.ToString() ?? "", Lat = Convert.ToDecimal(r["la"]), Lng = Convert.ToDecimal(r["lo"]) });
            return list;
        }

        /// <summary>
        /// Coordinates within 0.0005 count as the same place. 25.2850 and 25.2854 (difference
        /// 0.0004) match; 25.2850 and 25.2856 do not.
        /// </summary>
        private static bool Near(decimal a, decimal b) => Math.Abs(a - b) < 0.0005m;
        /// <summary>
        /// Compares n with either the trimmed Arabic or English name, ignoring case. n itself is
        /// not trimmed here.
        /// </summary>
        private static bool SameName(Loc l, string n) => string.Equals(l.AName.Trim(), n, StringComparison.OrdinalIgnoreCase) || string.Equals(l.EName.Trim(), n, StringComparison.OrdinalIgnoreCase);

        /// <summary>true = inserted, false = updated.</summary>
        private bool UpsertSite(SiteRow s, List<Loc> locs, HashSet<int> claimed)
        {
            // Radius defaults to 200, and a value that rounds to 0 or below also becomes 200, so
            // 0.4 gives 200.
            string P = s.Project, name0 = s.Name;
            decimal lat = s.Lat ?? 0, lng = s.Lng ?? 0;
            int rad = (int)Math.Round(s.Radius ?? 200); if (rad <= 0) rad = 200;
            // A site has coordinates only when both values are non-zero.
            bool hasCoords = lat != 0 && lng != 0;

            // Three tries, each skipping claimed sites. First, the same project and name, where
            // coordinates are not given, not stored, or Near the stored ones. Second, a site of
            // the same project named after the project code and with no stored coordinates. Third,
            // a site with no project and the same name, under the same coordinate rule.
            Loc? hit =
                // same project + same name (+ coordinates if given)
                locs.FirstOrDefault(l => !claimed.Contains(l.Code) && string.Equals(l.Project, P, StringComparison.OrdinalIgnoreCase) && SameName(l, name0) && (!hasCoords || (l.Lat == 0 && l.Lng == 0) || (Near(l.Lat, lat) && Near(l.Lng, lng)))) ??
                // same project, site named after the project code, no coordinates recorded yet
                locs.FirstOrDefault(l => !claimed.Contains(l.Code) && string.Equals(l.Project, P, StringComparison.OrdinalIgnoreCase) && SameName(l, P) && l.Lat == 0 && l.Lng == 0) ??
                // site with no project yet, same name (+ coordinates if given)
                locs.FirstOrDefault(l => !claimed.Contains(l.Code) && l.Project.Length == 0 && SameName(l, name0) && (!hasCoords || (l.Lat == 0 && l.Lng == 0) || (Near(l.Lat, lat) && Near(l.Lng, lng))));
            string name = name0;
            // A new site gets a numeric suffix while its name is taken within the project. "Head
            // Office" becomes "Head Office (2)", then "(3)", and so on.
            if (hit == null)
            {
                // keep site names unique within the project
                int n = 1;
                while (locs.Any(l => string.Equals(l.Project, P, StringComparison.OrdinalIgnoreCase) && SameName(l, name))) name = name0 + " (" + (++n) + ")";
            }
            // The same text goes into both aname and ename.
            var en = ExcelImportHelper.S(ExcelImportHelper.Cut(name, 100));
            var link = ExcelImportHelper.S(s.Link);
            var proj = ExcelImportHelper.S(P);
            var note = ExcelImportHelper.S(ExcelImportHelper.Cut(s.Notes, 300));
            // Invariant culture keeps a dot as the decimal separator in the SQL literal.
            var la = lat.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var lo = lng.ToString(System.Globalization.CultureInfo.InvariantCulture);

            int code;
            if (hit != null)
            {
                code = hit.Code;
                // On update, the site is renamed, linked to the project, given the radius and
                // reactivated. Coordinates change only when given, and map_link only when a link
                // is given and the column exists.
                var sets = new List<string> { "aname = N'" + en + "'", "ename = N'" + en + "'", "project_code = N'" + proj + "'", $"geofence_radius = {rad}", "is_active = 1" };
                if (hasCoords) { sets.Add("latitude = " + la); sets.Add("longitude = " + lo); }
                if (s.Link.Length > 0 && ExcelImportHelper.Columns("work_locations").Contains("map_link")) sets.Add("map_link = N'" + link + "'");
                DatabaseHelper.ExecuteNonQuery($"UPDATE work_locations SET {string.Join(", ", sets)} WHERE code = {code}");
                ExcelImportHelper.PushRow(_sync, "work_locations", $"code = {code}", false, new Dictionary<string, object?> { ["code"] = code }, code);
                // The in-memory Loc mirrors the update, so later rows and the suffix loop compare
                // against current values.
                hit.AName = hit.EName = name; hit.Project = P;
                if (hasCoords) { hit.Lat = lat; hit.Lng = lng; }
                Log(Ar ? $"📍 تحديث الموقع #{code}: {name} ← {P}" : $"📍 Updated site #{code}: {name} → {P}");
            }
            else
            {
                // New code is the current maximum plus one, which is 1 for an empty table.
                code = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(code),0) + 1 FROM work_locations");
                // Notes are stored in the address column. A site without coordinates is written
                // with 0 for both.
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO work_locations (code, aname, ename, address, map_link, latitude, longitude, geofence_radius, is_active, project_code,
                        company_id, created_by, created_date, Iding, pc_nm)
                    VALUES ({code}, N'{en}', N'{en}', N'{note}', N'{link}', {la}, {lo}, {rad}, 1, N'{proj}',
                        {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Pc}')");
                ExcelImportHelper.PushRow(_sync, "work_locations", $"code = {code}", true, new Dictionary<string, object?> { ["code"] = code }, code);
                // Added to the list, so later sheet rows and the naming loop see the new site.
                locs.Add(new Loc { Code = code, AName = name, EName = name, Project = P, Lat = lat, Lng = lng });
                Log(Ar ? $"📍 موقع جديد #{code}: {name} ← {P}" : $"📍 New site #{code}: {name} → {P}");
            }
            // Missing coordinates are only warned about; the site is still written.
            if (!hasCoords) Log(Ar ? "   ⚠️ «" + name + "» بلا إحداثيات — الحضور من الجوال يحتاجها" : "   ⚠️ \"" + name + "\" has no coordinates");
            // Claiming the code keeps later rows from matching this site again.
            claimed.Add(code);
            // The first site processed for a project becomes its main site; later rows never
            // replace it.
            if (!_mainSite.ContainsKey(P)) _mainSite[P] = code;
            // Registered under both the sheet name and the final name, which differ when a suffix
            // was added, so an assignment's Main Site cell can use either.
            _siteByName[P.ToUpperInvariant() + "|" + ExcelImportHelper.Key(s.Name)] = code;
            _siteByName[P.ToUpperInvariant() + "|" + ExcelImportHelper.Key(name)] = code;
            return hit == null;
        }

        // ----------------------------------------------------------------
        // Budget (project_manpower_plan)
        // ----------------------------------------------------------------

        private static List<Plan> LoadPlans()
        {
            // Loads non-deleted positions. Assigned is the number of non-deleted assignments with
            // status Active on each position.
            var list = new List<Plan>();
            var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT p.position_code, p.project_code, ISNULL(p.position_desc,'') d, ISNULL(p.budgeted_salary,0) s, ISNULL(p.headcount,0) h,
                           (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.plan_code = p.position_code AND ISNULL(a.is_deleted,0) = 0 AND a.status = 'Active') n
                    FROM project_manpower_plan p WHERE ISNULL(p.is_deleted,0) = 0");
            foreach (DataRow r in dt.Rows)
                list.Add(new Plan { Code = r["position_code"]?.ToString() ?? "", Project = r["project_code"]?.ToString() ?? "", TitleKey = TKey(r["d"]?.ToString() ?? ""), Salary = Convert.ToDecimal(r["s"]), Headcount = Convert.ToInt32(r["h"]), Assigned = Convert.ToInt32(r["n"]) });
            return list;
        }

        /// <summary>true = inserted, false = updated.</summary>
        private bool UpsertPlan(List<BudRow> rows, List<Plan> plans)
        {
            // The group's first row supplies the title, salary, allowances, priority and dates;
            // headcount is the sum over all rows.
            var b = rows[0];
            string P = b.Project, tk = TKey(b.Title);
            int headcount = rows.Sum(x => x.Headcount);
            // Job title id is looked up or created in job_titles from the title and may come back
            // null.
            int? jt = ExcelImportHelper.ResolveOrCreateLookup("job_titles", b.Title, _sync, Log);

            // Notes gather the descriptions, non-zero OT values and notes of every row, then drop
            // duplicates and join them with " | ".
            var notes = new List<string>();
            foreach (var r in rows)
            {
                if (r.Desc.Length > 0) notes.Add(r.Desc);
                if (r.NormalOt != null && r.NormalOt != 0) notes.Add("Normal OT: " + r.NormalOt.Value.ToString("0.##"));
                if (r.PhOt != null && r.PhOt != 0) notes.Add("PH OT: " + r.PhOt.Value.ToString("0.##"));
                if (r.Notes.Length > 0) notes.Add(r.Notes);
            }
            string note = ExcelImportHelper.S(ExcelImportHelper.Cut(string.Join(" | ", notes.Distinct()), 500));
            // Total is salary plus allowances, so 1000 and 200 give 1200.
            string sal = ExcelImportHelper.NumSql(b.Salary), alw = ExcelImportHelper.NumSql(b.Allow), tot = ExcelImportHelper.NumSql(b.Salary + b.Allow);
            // Priority is taken from the first row only.
            string prio = NormPriority(b.Priority);
            string jtSql = jt != null ? jt.Value.ToString() : "NULL";
            string ttl = ExcelImportHelper.S(b.Title);

            // contract hours: the first row of the position that states them wins
            var hr = rows.FirstOrDefault(x => x.CHours != null);
            // Hours and days come from the same row. "9 hrs" with no day word gives 9 hours and
            // NULL days.
            string chSql = hr != null && hr.CHours != null ? ExcelImportHelper.NumSql(hr.CHours) : "NULL";
            string cdSql = hr != null && hr.CDays != null ? hr.CDays.Value.ToString() : "NULL";
            // OT values come from the first row that has either one; that row's missing value
            // becomes NULL.
            var ot = rows.FirstOrDefault(x => x.NormalOt != null || x.PhOt != null);
            string noSql = ot != null && ot.NormalOt != null ? ExcelImportHelper.NumSql(ot.NormalOt.Value) : "NULL";
            string nhSql = ot != null && ot.PhOt != null ? ExcelImportHelper.NumSql(ot.PhOt.Value) : "NULL";

            // An existing position is matched by project, title key and exact salary, the same key
            // used for grouping.
            var ex = plans.FirstOrDefault(p => string.Equals(p.Project, P, StringComparison.OrdinalIgnoreCase) && p.TitleKey == tk && p.Salary == b.Salary);
            if (ex != null)
            {
                // When no row in the group stated hours or OT, those columns are set to themselves
                // and keep their stored values. Once a row states them, its missing half is
                // written as NULL. Title, salary, dates, priority and notes are always
                // overwritten.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE project_manpower_plan SET position_desc = N'{ttl}', job_title_id = {jtSql}, headcount = {headcount},
                        budgeted_salary = {sal}, budgeted_allowances = {alw}, budgeted_total = {tot}, priority = N'{prio}',
                        required_from = {ExcelImportHelper.DateSql(b.From)}, required_to = {ExcelImportHelper.DateSql(b.To)}, notes = N'{note}', is_deleted = 0,
                        contract_daily_hours = {(hr != null ? chSql : "contract_daily_hours")}, contract_work_days = {(hr != null ? cdSql : "contract_work_days")},
                        budgeted_normal_ot = {(ot != null ? noSql : "budgeted_normal_ot")}, budgeted_holiday_ot = {(ot != null ? nhSql : "budgeted_holiday_ot")},
                        modified_by = {App.UserCode}, modified_date = GETDATE()
                    WHERE position_code = N'{ExcelImportHelper.S(ex.Code)}'");
                ExcelImportHelper.PushRow(_sync, "project_manpower_plan", "position_code = N'" + ExcelImportHelper.S(ex.Code) + "'", false, new Dictionary<string, object?> { ["position_code"] = ex.Code });
                // Only headcount is refreshed in memory; Assigned keeps the count loaded from the
                // database.
                ex.Headcount = headcount;
                Log(Ar ? $"📋 تحديث وظيفة {ex.Code}: {b.Title} × {headcount} ({P})" : $"📋 Updated position {ex.Code}: {b.Title} × {headcount} ({P})");
                return false;
            }

            // GenerateSequentialCode supplies @code (prefix PMP-, width 4) for the insert and
            // returns the code. An empty result is treated as failure.
            string code = DatabaseHelper.GenerateSequentialCode("project_manpower_plan", "position_code", "PMP-", 4, $@"
                INSERT INTO project_manpower_plan (project_code, position_code, job_title_id, position_desc, headcount, budgeted_salary, budgeted_allowances, budgeted_total,
                    priority, required_from, required_to, status, notes, contract_daily_hours, contract_work_days, budgeted_normal_ot, budgeted_holiday_ot, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                VALUES (N'{ExcelImportHelper.S(P)}', @code, {jtSql}, N'{ttl}', {headcount}, {sal}, {alw}, {tot}, N'{prio}', {ExcelImportHelper.DateSql(b.From)}, {ExcelImportHelper.DateSql(b.To)}, N'Open', N'{note}', {chSql}, {cdSql}, {noSql}, {nhSql}, 0,
                    {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Pc}')");
            if (string.IsNullOrEmpty(code)) throw new Exception("position code not generated");
            ExcelImportHelper.PushRow(_sync, "project_manpower_plan", "position_code = N'" + ExcelImportHelper.S(code) + "'", true, new Dictionary<string, object?> { ["position_code"] = code });
            // New plan starts with Assigned 0, so Assign can fill it in the same run.
            plans.Add(new Plan { Code = code, Project = P, TitleKey = tk, Salary = b.Salary, Headcount = headcount });
            Log(Ar ? $"📋 وظيفة جديدة {code}: {b.Title} × {headcount} ({P})" : $"📋 New position {code}: {b.Title} × {headcount} ({P})");
            return true;
        }

        /// <summary>Position line that records over-budget assignments for this project.</summary>
        private Plan OverBudgetPlan(string P, string title, List<Plan> plans)
        {
            // Returns a zero-headcount position for the project and title, creating one when
            // absent. Titles that key to Additional share one "Additional" line with no job title.
            bool add = IsAdditional(title);
            string t = add ? "Additional" : title;
            string tk = TKey(t);
            // Only lines with headcount 0 are reused, so a budgeted line with the same title is
            // never taken as the over-budget line.
            var ex = plans.FirstOrDefault(p => string.Equals(p.Project, P, StringComparison.OrdinalIgnoreCase) && p.TitleKey == tk && p.Headcount == 0);
            if (ex != null) return ex;
            int? jt = add ? (int?)null : ExcelImportHelper.ResolveOrCreateLookup("job_titles", t, _sync, Log);
            string note = ExcelImportHelper.S(Ar ? "زيادة على البدجيت — أُنشئت من استيراد التوزيع" : "Over budget — created by assignment import");
            // A new over-budget line has headcount, salary and allowances of 0, Normal priority
            // and Open status.
            string code = DatabaseHelper.GenerateSequentialCode("project_manpower_plan", "position_code", "PMP-", 4, $@"
                INSERT INTO project_manpower_plan (project_code, position_code, job_title_id, position_desc, headcount, budgeted_salary, budgeted_allowances, budgeted_total,
                    priority, status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                VALUES (N'{ExcelImportHelper.S(P)}', @code, {(jt != null ? jt.Value.ToString() : "NULL")}, N'{ExcelImportHelper.S(t)}', 0, 0, 0, 0, N'Normal', N'Open', N'{note}', 0,
                    {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Pc}')");
            if (string.IsNullOrEmpty(code)) throw new Exception("position code not generated");
            ExcelImportHelper.PushRow(_sync, "project_manpower_plan", "position_code = N'" + ExcelImportHelper.S(code) + "'", true, new Dictionary<string, object?> { ["position_code"] = code });
            // Added to plans, so later assignments to the same project and title reuse it.
            var np = new Plan { Code = code, Project = P, TitleKey = tk, Salary = 0, Headcount = 0 };
            plans.Add(np);
            Log(Ar ? $"➕ وظيفة زيادة على البدجيت {code}: {t} ({P})" : $"➕ Over-budget position {code}: {t} ({P})");
            return np;
        }

        // ----------------------------------------------------------------
        // Assignment (project_manpower_assign)
        // ----------------------------------------------------------------

        private static List<Asg> LoadActiveAssignments()
        {
            // Loads all non-deleted assignments of any status; callers filter on Status
            // themselves.
            var list = new List<Asg>();
            var dt = DatabaseHelper.ExecuteQuery("SELECT Id, plan_code, project_code, emp_code, ISNULL(status,'') st FROM project_manpower_assign WHERE ISNULL(is_deleted,0) = 0");
            foreach (DataRow r in dt.Rows)
                list.Add(new Asg { Id = Convert.ToInt32(r["Id"]), Plan = r["plan_code"]?.ToString() ?? "", Project = r["project_code"]?.ToString() ?? "", Emp = r["emp_code"]?.ToString() ?? "", Status = r["st"]?.ToString() ?? "" });
            return list;
        }

        /// <returns>1 = inserted, 2 = updated, 3 = inserted after moving from another project, 0 = skipped.</returns>
        private int Assign(AsgRow a, List<Plan> plans, List<Asg> all, HashSet<string> seen)
        {
            // Checks run in the same order as in Analyze: unknown, inactive, then repeated. Each
            // returns 0 with a log line.
            var e = FindEmp(a.EmpNo);
            if (e == null) { Log(Ar ? "❓ " + a.EmpNo + " غير موجود — يُتخطّى" : "❓ " + a.EmpNo + " not found — skipped"); return 0; }
            if (!IsActive(e)) { Log(Ar ? $"⏭️ {a.EmpNo} ({e.Status}) — يُتخطّى" : $"⏭️ {a.EmpNo} ({e.Status}) — skipped"); return 0; }
            if (!seen.Add(e.Code)) { Log(Ar ? "⚠️ " + a.EmpNo + " مكرر في التوزيع — يُتخطّى" : "⚠️ " + a.EmpNo + " repeated — skipped"); return 0; }
            // A row without a project code is skipped after the employee has already been recorded
            // in seen.
            if (a.Project.Length == 0) { Log(Ar ? "⚠️ " + a.EmpNo + " بلا كود مشروع — يُتخطّى" : "⚠️ " + a.EmpNo + " has no project — skipped"); return 0; }
            EnsureProject(a.Project);
            string P = a.Project, tk = TKey(a.Title);

            // A blank or Additional title never matches a budget line and goes straight to an
            // over-budget line.
            var cands = (tk.Length == 0 || IsAdditional(a.Title)) ? new List<Plan>() : plans.Where(p => string.Equals(p.Project, P, StringComparison.OrdinalIgnoreCase) && p.TitleKey == tk).ToList();
            // Chooses a line with the same salary and a free slot, else any line with a free slot,
            // else the first matching line even when full, else an over-budget line. With lines at
            // 1000 (2 of 2 filled) and 1100 (1 of 3), a row with salary 1000 takes the 1100 line.
            Plan? plan = cands.FirstOrDefault(p => a.Salary != null && p.Salary == a.Salary.Value && p.Assigned < p.Headcount)
                      ?? cands.FirstOrDefault(p => p.Assigned < p.Headcount)
                      ?? cands.FirstOrDefault()
                      ?? OverBudgetPlan(P, tk.Length == 0 ? "Additional" : a.Title, plans);

            // Missing salary or allowances are written as 0.
            decimal sal = a.Salary ?? 0, alw = a.Allow ?? 0;
            string sd = ExcelImportHelper.DateSql(a.Start);
            string note = ExcelImportHelper.S(ExcelImportHelper.Cut(a.Notes, 500));
            string emp = ExcelImportHelper.S(e.Code), pc = ExcelImportHelper.S(plan.Code);

            // Existing assignment of this employee on the chosen plan, in any status. When found,
            // it is reactivated instead of a new row being inserted.
            var same = all.FirstOrDefault(x => x.Plan == plan.Code && string.Equals(x.Emp, e.Code, StringComparison.OrdinalIgnoreCase));
            // Every other active assignment of the employee. Each is closed before the new one
            // starts, so afterwards the loaded list holds one active assignment for the employee.
            var others = all.Where(x => string.Equals(x.Emp, e.Code, StringComparison.OrdinalIgnoreCase) && x.Status == "Active" && x != same).ToList();
            int result = same == null ? 1 : 2;
            bool moved = false;
            foreach (var o in others)
            {
                // An assignment on another project becomes Transferred and gets the transfer
                // fields. One on the same project but another position becomes Ended.
                bool tr = !string.Equals(o.Project, P, StringComparison.OrdinalIgnoreCase);
                // End date is the new start date when the sheet gives one, otherwise today's date.
                string endSd = a.Start != null ? sd : "CAST(GETDATE() AS DATE)";
                DatabaseHelper.ExecuteNonQuery($@"UPDATE project_manpower_assign SET status = N'{(tr ? "Transferred" : "Ended")}', end_date = {endSd},
                        {(tr ? $"transfer_to_project = N'{ExcelImportHelper.S(P)}', transfer_date = {endSd}," : "")} modified_by = {App.UserCode}, modified_date = GETDATE()
                    WHERE Id = {o.Id}");
                ExcelImportHelper.PushRow(_sync, "project_manpower_assign", $"Id = {o.Id}", false, new Dictionary<string, object?> { ["plan_code"] = o.Plan, ["emp_code"] = o.Emp });
                var op = plans.FirstOrDefault(p => p.Code == o.Plan);
                // Frees a slot in the old position's in-memory count, never going below 0.
                if (op != null && op.Assigned > 0) op.Assigned--;
                o.Status = tr ? "Transferred" : "Ended";
                // A transfer makes the result 3, unless the same-plan update below replaces it
                // with 2.
                if (tr) { moved = true; result = 3; Log(Ar ? $"   ↪️ {a.EmpNo} نُقل من {o.Project} إلى {P}" : $"   ↪️ {a.EmpNo} moved from {o.Project} to {P}"); }
            }

            if (same != null)
            {
                // The count rises only when the row was reactivated from another status, so
                // re-importing an unchanged row leaves Assigned as it was.
                bool wasActive = same.Status == "Active";
                // Start date changes only when given and notes only when non-empty. end_date is
                // cleared and the project code is reset to P.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE project_manpower_assign SET project_code = N'{ExcelImportHelper.S(P)}', actual_salary = {ExcelImportHelper.NumSql(sal)}, actual_allowances = {ExcelImportHelper.NumSql(alw)},
                        actual_total = {ExcelImportHelper.NumSql(sal + alw)}, {(a.Start != null ? "start_date = " + sd + "," : "")} status = N'Active', end_date = NULL,
                        {(note.Length > 0 ? "notes = N'" + note + "'," : "")} is_deleted = 0, modified_by = {App.UserCode}, modified_date = GETDATE()
                    WHERE Id = {same.Id}");
                ExcelImportHelper.PushRow(_sync, "project_manpower_assign", $"Id = {same.Id}", false, new Dictionary<string, object?> { ["plan_code"] = same.Plan, ["emp_code"] = same.Emp });
                if (!wasActive) plan.Assigned++;
                same.Status = "Active";
                // An update is reported as 2 even when another assignment was transferred in the
                // loop above.
                result = 2;
            }
            else
            {
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO project_manpower_assign (plan_code, project_code, emp_code, actual_salary, actual_allowances, actual_total,
                        start_date, status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{pc}', N'{ExcelImportHelper.S(P)}', N'{emp}', {ExcelImportHelper.NumSql(sal)}, {ExcelImportHelper.NumSql(alw)}, {ExcelImportHelper.NumSql(sal + alw)}, {sd}, N'Active', N'{note}', 0,
                        {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Pc}')");
                // Id is read back as the newest row for this plan and employee.
                int aid = DatabaseHelper.ExecuteScalar<int>($"SELECT TOP 1 Id FROM project_manpower_assign WHERE plan_code = N'{pc}' AND emp_code = N'{emp}' ORDER BY Id DESC");
                ExcelImportHelper.PushRow(_sync, "project_manpower_assign", $"Id = {aid}", true, new Dictionary<string, object?> { ["plan_code"] = plan.Code, ["emp_code"] = e.Code }, aid);
                // Added to the shared list, so later rows see this assignment.
                all.Add(new Asg { Id = aid, Plan = plan.Code, Project = P, Emp = e.Code, Status = "Active" });
                plan.Assigned++;
                // A plain insert gives 1; after a transfer the result stays 3.
                if (!moved) result = 1;
            }

            // keep the employee's work location aligned with the named main site, else the project's main site
            if (chkUpdateLocation.IsChecked == true)
            {
                // Site to use: the Main Site name under this project, else the project's main
                // site. A value of 0 means no change.
                int site = 0;
                // TryGetValue leaves site at 0 when the name is unknown, which lets the next line
                // fall back.
                if (a.MainSite.Length > 0) _siteByName.TryGetValue(P.ToUpperInvariant() + "|" + ExcelImportHelper.Key(a.MainSite), out site);
                if (site == 0) _mainSite.TryGetValue(P, out site);
                // Written only when a site was found and it differs from the employee's current
                // location.
                if (site > 0 && site != e.Loc)
                {
                    DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET work_location_id = {site}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE emp_code = N'{emp}'");
                    ExcelImportHelper.PushRow(_sync, "employees", "emp_code = N'" + emp + "'", false, new Dictionary<string, object?> { ["emp_code"] = e.Code });
                    // The change is mirrored in memory and counted for the summary.
                    e.Loc = site;
                    _locChanged++;
                }
            }
            return result;
        }

        /// <summary>
        /// For one project, recounts Active, non-deleted assignments on each non-cancelled,
        /// non-deleted position. A position becomes Filled when its headcount is above 0 and the
        /// count reaches it, otherwise Open. Headcount 4 with 4 active gives Filled, and
        /// zero-headcount over-budget lines always stay Open.
        /// </summary>
        private void RefreshPlanStatus(string project)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT p.position_code, ISNULL(p.status,'Open') st, ISNULL(p.headcount,0) h,
                           (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.plan_code = p.position_code AND ISNULL(a.is_deleted,0) = 0 AND a.status = 'Active') n
                    FROM project_manpower_plan p
                    WHERE p.project_code = N'" + ExcelImportHelper.S(project) + @"' AND ISNULL(p.is_deleted,0) = 0 AND ISNULL(p.status,'Open') <> 'Cancelled'");
                foreach (DataRow r in dt.Rows)
                {
                    int h = Convert.ToInt32(r["h"]), n = Convert.ToInt32(r["n"]);
                    string want = h > 0 && n >= h ? "Filled" : "Open";
                    // Writes only when the stored status differs, ignoring case, so unchanged
                    // positions are not touched or pushed.
                    if (!string.Equals(r["st"]?.ToString(), want, StringComparison.OrdinalIgnoreCase))
                    {
                        string code = r["position_code"]?.ToString() ?? "";
                        DatabaseHelper.ExecuteNonQuery($"UPDATE project_manpower_plan SET status = N'{want}', modified_date = GETDATE() WHERE position_code = N'{ExcelImportHelper.S(code)}'");
                        ExcelImportHelper.PushRow(_sync, "project_manpower_plan", "position_code = N'" + ExcelImportHelper.S(code) + "'", false, new Dictionary<string, object?> { ["position_code"] = code });
                    }
                }
            }
            catch (Exception ex) { Log("⚠️ status: " + ex.Message); }
        }
    }
}
