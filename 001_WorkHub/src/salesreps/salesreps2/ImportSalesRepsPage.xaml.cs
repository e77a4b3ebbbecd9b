/*
 * Imports sales reps from the first worksheet of an .xlsx file into the sales_reps table, and can
 * also write a template workbook for users to fill in. The user picks a file through
 * BtnSelectFile_Click, and BtnImport_Click then passes it to ProcessFile. ProcessFile maps header
 * names to column positions and hands each data row to ProcessRow, skipping blank and note rows.
 * ProcessRow links the row to an employee, resolves or creates its territory, then skips, revives
 * or inserts the rep and reports changes to the optional SyncService. Four counters are shared
 * page state: they are reset at the start of each import and shown by UpdateStats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using SpreadsheetCell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using SpreadsheetRow = DocumentFormat.OpenXml.Spreadsheet.Row;
using Color = System.Windows.Media.Color;

namespace Work_Hub.salesreps.salesreps2
{
    public partial class ImportSalesRepsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Zero selects Arabic text and right-to-left layout throughout the page; any other value
        /// selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays empty until a file is chosen; BtnImport_Click checks both that it is set and that
        /// the file still exists on disk.
        /// </summary>
        private string _filePath = "";

        /// <summary>
        /// Stays null when App.dbConns is empty or the constructor throws, and every sync call
        /// below is skipped in that case.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Running totals for one import: rows counted as data, rows written, rows linked to an
        /// employee, and rows that threw.
        /// </summary>
        private int _totalRows = 0, _importedRows = 0, _matched = 0, _errors = 0;

        public ImportSalesRepsPage()
        {
            InitializeComponent();

            // When adding reps is not permitted, the early return skips language, theme and plan
            // setup, because the page is being closed anyway.
            if (!Services.PermissionGate.CanAdd("salesreps"))
            {
                Services.PermissionGate.DenyAndClose(this);
                return;
            }
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "salesreps");


            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // A failure to build the sync service is swallowed, so imports still write to the
            // database but record no sync changes.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            CheckPlanAccess();
        }

        /// <summary>
        /// Only these four subscription plans unlock the import; any other plan value makes the
        /// page read-only.
        /// </summary>
        private static bool IsImportAllowed()
            => App.SubscriptionPlan == Models.SubscriptionPlan.Business
            || App.SubscriptionPlan == Models.SubscriptionPlan.Professional
            || App.SubscriptionPlan == Models.SubscriptionPlan.Enterprise
            || App.SubscriptionPlan == Models.SubscriptionPlan.Corporate;

        private void CheckPlanAccess()
        {
            if (!IsImportAllowed())
            {
                // All three action buttons are disabled together, so on a lower plan neither a
                // template nor a file can be obtained.
                btnDownloadTemplate.IsEnabled = false; btnSelectFile.IsEnabled = false; btnImport.IsEnabled = false;
                string msg = _language == 0
                    ? $"🔒 ميزة استيراد المندوبين متاحة فقط لباقة Business فما فوق.\nباقتك الحالية: {App.SubscriptionPlan}"
                    : $"🔒 Sales Reps Import requires Business plan and above.\nYour plan: {App.SubscriptionPlan}";
                AppendLog(msg);
                UpdateStatus(_language == 0 ? "🔒 Business+ مطلوبة" : "🔒 Business+ required", false);
                // The popup is queued at Background priority so that it shows after construction
                // has finished, not from inside the constructor; display errors are ignored.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try { Tools.msgs.Show(msg, _language == 0 ? "ترقية مطلوبة" : "Upgrade Required"); } catch { }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void BtnDownloadTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the dialog title is localized; the suggested file name is the same in both
                // languages.
                var dlg = new SaveFileDialog { Filter = "Excel Files (*.xlsx)|*.xlsx", FileName = "WorkHub_SalesReps_Template.xlsx", Title = _language == 0 ? "حفظ القالب" : "Save Template" };
                if (dlg.ShowDialog() != true) return;
                CreateTemplateFile(dlg.FileName);
                UpdateStatus(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
                AppendLog(_language == 0 ? "📋 افتح القالب واملأه ثم ارفعه." : "📋 Open template, fill it, then upload.");
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new OpenFileDialog { Filter = "Excel Files (*.xlsx)|*.xlsx" };
                if (dlg.ShowDialog() != true) return;
                _filePath = dlg.FileName;
                lblSelectedFile.Text = Path.GetFileName(_filePath);
                // The Start button becomes usable only after a file is picked; the plan check in
                // BtnImport_Click still guards the import itself.
                btnImport.IsEnabled = true;
                UpdateStatus(_language == 0 ? "✅ جاهز" : "✅ Ready", true);
                AppendLog("📁 " + _filePath);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            // The plan is checked again here so the import cannot run even when the button has
            // been enabled.
            if (!IsImportAllowed()) return;
            if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
            {
                UpdateStatus(_language == 0 ? "اختر ملف أولاً" : "Select a file", false);
                return;
            }
            try
            {
                btnImport.IsEnabled = false; btnSelectFile.IsEnabled = false; btnDownloadTemplate.IsEnabled = false;
                // Counters and the log are cleared so that totals reflect only this run.
                _totalRows = 0; _importedRows = 0; _matched = 0; _errors = 0;
                txtLog.Text = "";
                AppendLog(_language == 0 ? "🚀 بدء الاستيراد..." : "🚀 Starting...");
                ProcessFile(_filePath);
                AppendLog(_language == 0 ? $"\n🏁 تم: {_importedRows}/{_totalRows} | ربط بموظفين: {_matched} | أخطاء: {_errors}" : $"\n🏁 Done: {_importedRows}/{_totalRows} | matched: {_matched} | errors: {_errors}");
                UpdateStats();
                UpdateStatus(_language == 0 ? $"✅ {_importedRows} مندوب" : $"✅ {_importedRows} reps", true);
            }
            catch (Exception ex) { AppendLog("❌ " + ex.Message); UpdateStatus(ex.Message, false); }
            finally { btnImport.IsEnabled = btnSelectFile.IsEnabled = btnDownloadTemplate.IsEnabled = true; }
        }

        #region Template

        /// <summary>
        /// These names are the header keys that ProcessFile looks up case-insensitively; their
        /// order in the template does not matter when reading.
        /// </summary>
        private static readonly string[] TemplateColumns = { "emp_code", "employee_name", "territory", "rep_type", "phone", "car_plate", "driving_license", "notes" };

        private void CreateTemplateFile(string path)
        {
            using var doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            var wbPart = doc.AddWorkbookPart(); wbPart.Workbook = new Workbook();
            var wsPart = wbPart.AddNewPart<WorksheetPart>();
            var sheetData = new SheetData(); wsPart.Worksheet = new Worksheet(sheetData);
            wbPart.Workbook.AppendChild(new Sheets()).Append(new Sheet { Id = wbPart.GetIdOfPart(wsPart), SheetId = 1, Name = "SalesReps" });

            var header = new SpreadsheetRow { RowIndex = 1 };
            foreach (var col in TemplateColumns)
                header.Append(new SpreadsheetCell { CellValue = new CellValue(col), DataType = CellValues.String });
            sheetData.Append(header);

            // This example row has no note prefix, so IsEmptyOrNote does not filter it; if it is
            // left in the file, it is imported like real data.
            var ex = new SpreadsheetRow { RowIndex = 2 };
            foreach (var v in new[] { "EMP-0001", "أحمد محمد علي", "الرياض", "Field", "0501234567", "ABC 1234", "DL123", "" })
                ex.Append(new SpreadsheetCell { CellValue = new CellValue(v), DataType = CellValues.String });
            sheetData.Append(ex);

            // This row explains each column; its employee_name cell begins with a prefix that
            // IsEmptyOrNote treats as a note, so the row is skipped on import.
            var note = new SpreadsheetRow { RowIndex = 3 };
            foreach (var v in new[] { "كود الموظف (الأفضل) — يُطابق مباشرة", "اسم الموظف الكامل — يُستخدم لو الكود فاضي (مطابقة نص مضبوطة)",
                "اسم المنطقة (سيُكوّد تلقائياً لو غير موجود)", "Field / Office", "", "", "", "ملاحظات اختيارية" })
                note.Append(new SpreadsheetCell { CellValue = new CellValue(v), DataType = CellValues.String });
            sheetData.Append(note);

            wbPart.Workbook.Save();
        }

        #endregion

        #region Processing

        /// <summary>
        /// Reads only the first sheet listed in the workbook, treats its first row as headers and
        /// every later row as candidate data.
        /// </summary>
        private void ProcessFile(string path)
        {
            using var doc = SpreadsheetDocument.Open(path, false);
            var wbPart = doc.WorkbookPart ?? throw new Exception("Invalid Excel");
            var sheet = wbPart.Workbook.Descendants<Sheet>().FirstOrDefault();
            if (sheet?.Id == null) throw new Exception("No sheet");
            var wsPart = (WorksheetPart)wbPart.GetPartById(sheet.Id!);
            var sst = wbPart.SharedStringTablePart?.SharedStringTable;
            var rows = wsPart.Worksheet.Descendants<SpreadsheetRow>().ToList();
            // A sheet with only a header row, or with no rows, logs a warning and leaves all
            // counters at zero.
            if (rows.Count < 2) { AppendLog("⚠️ Empty"); return; }

            // Header keys are matched case-insensitively, and the first column with a given name
            // wins. For example, "EMP_CODE" in column C maps emp_code to index 2.
            var hdrMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var (idx, c) in BuildCellMap(rows[0]))
            {
                string name = GetCellValue(c, sst).Trim();
                if (!string.IsNullOrEmpty(name) && !hdrMap.ContainsKey(name)) hdrMap[name] = idx;
            }

            for (int r = 1; r < rows.Count; r++)
            {
                // Skipped rows are not counted in _totalRows at all.
                if (IsEmptyOrNote(rows[r], sst, hdrMap)) continue;
                _totalRows++;
                // _importedRows is incremented only when ProcessRow returns without throwing;
                // ProcessRow undoes that increment for duplicates.
                try { ProcessRow(rows[r], sst, hdrMap); _importedRows++; }
                catch (Exception ex) { _errors++; AppendLog($"❌ Row {r + 1}: {ex.Message}"); }
                // Refreshing the stats every five counted rows keeps the display moving without
                // redrawing on every row.
                if (_totalRows % 5 == 0) UpdateStats();
            }
        }

        private void ProcessRow(SpreadsheetRow row, DocumentFormat.OpenXml.Spreadsheet.SharedStringTable? sst, Dictionary<string, int> hdrMap)
        {
            var cells = BuildCellMap(row);
            // Returns the trimmed cell text for a header name. It returns "" when the header is
            // absent from the file or the row has no cell in that column.
            string ValueOf(string col) => hdrMap.TryGetValue(col, out int i) && cells.TryGetValue(i, out var c) ? GetCellValue(c, sst).Trim() : "";

            string empCode = ValueOf("emp_code");
            string empName = ValueOf("employee_name");
            if (string.IsNullOrEmpty(empCode) && string.IsNullOrEmpty(empName))
                throw new Exception(_language == 0 ? "كود أو اسم الموظف مطلوب" : "emp_code or employee_name required");

            // resolve employee: code → exact name
            string? resolvedCode = null;
            if (!string.IsNullOrEmpty(empCode))
            {
                // An emp_code is accepted only if it exists in employees. An unknown code falls
                // through to the name lookup below.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 emp_code FROM employees WHERE emp_code = N'{S(empCode)}'");
                if (dt.Rows.Count > 0) resolvedCode = dt.Rows[0][0]?.ToString();
            }
            // The name must equal either the Arabic or English full name exactly after trimming.
            // When several employees match, the first row returned is used.
            if (string.IsNullOrEmpty(resolvedCode) && !string.IsNullOrEmpty(empName))
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 emp_code FROM employees WHERE full_name_ar = N'{S(empName)}' OR full_name_en = N'{S(empName)}'");
                if (dt.Rows.Count > 0) resolvedCode = dt.Rows[0][0]?.ToString();
            }
            // Throwing here makes ProcessFile count the row as an error, and nothing is written
            // for it.
            if (string.IsNullOrEmpty(resolvedCode))
                throw new Exception((_language == 0 ? "موظف غير موجود: " : "Employee not found: ") + (string.IsNullOrEmpty(empCode) ? empName : empCode));
            // A match is counted before the duplicate check, so skipped duplicates still add to
            // _matched.
            _matched++;

            string territoryCode = ValueOf("territory");
            // A blank territory cell yields null, which is stored as SQL NULL below.
            string? territoryId = ResolveOrCreateTerritory(territoryCode);

            // An empty rep_type defaults to "Field", the first of the two values the template
            // suggests.
            string repType = ValueOf("rep_type"); if (string.IsNullOrEmpty(repType)) repType = "Field";
            string phone = ValueOf("phone");
            string carPlate = ValueOf("car_plate");
            string dl = ValueOf("driving_license");
            string notes = ValueOf("notes");

            // An active (non-deleted) rep for this employee means the row is skipped. Decrementing
            // _importedRows cancels the increment ProcessFile makes when this method returns
            // normally.
            int count = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM sales_reps WHERE emp_code = N'{S(resolvedCode)}' AND is_deleted = 0");
            if (count > 0) { AppendLog($"⏭ {resolvedCode} موجود مسبقاً — تم التخطي"); _importedRows--; return; }

            string terSql = territoryId != null ? $"N'{S(territoryId)}'" : "NULL";

            // This second count includes deleted rows. Since active ones were already excluded
            // above, a match here means a soft-deleted rep that the UPDATE revives with the new
            // values.
            int existed = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM sales_reps WHERE emp_code = N'{S(resolvedCode)}'");
            if (existed > 0)
            {
                DatabaseHelper.ExecuteNonQuery($@"UPDATE sales_reps SET territory_id = {terSql}, rep_type = N'{S(repType)}', phone = N'{S(phone)}',
                    car_plate = N'{S(carPlate)}', driving_license = N'{S(dl)}', is_active = 1, notes = N'{S(notes)}', is_deleted = 0,
                    modified_by = {App.UserCode}, modified_date = GETDATE() WHERE emp_code = N'{S(resolvedCode)}'");
                if (_syncService != null)
                {
                    // The same values object is passed to TrackUpdate as both arguments.
                    var vals = new { emp_code = resolvedCode, territory_id = territoryId, rep_type = repType, phone, car_plate = carPlate, driving_license = dl, is_active = true, notes, is_deleted = false };
                    // If several rows share this emp_code, the lowest Id is the one reported to
                    // sync, while the UPDATE above changes all of them.
                    int repId = DatabaseHelper.ExecuteScalar<int>($"SELECT TOP 1 Id FROM sales_reps WHERE emp_code = N'{S(resolvedCode)}' ORDER BY Id");
                    _syncService.TrackUpdate("sales_reps", repId, vals, vals);
                }
                AppendLog($"♻ {resolvedCode} — {empName}");
                return;
            }

            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO sales_reps (
                emp_code, territory_id, rep_type, phone, car_plate, driving_license,
                is_active, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm
            ) VALUES (
                N'{S(resolvedCode)}', {terSql}, N'{S(repType)}', N'{S(phone)}',
                N'{S(carPlate)}', N'{S(dl)}',
                1, N'{S(notes)}', 0,
                {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}'
            )");
            // The new row's Id is taken as the table's highest Id right after the insert, and that
            // Id is what gets reported to sync.
            int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM sales_reps");
            if (_syncService != null)
            {
                var vals = new { emp_code = resolvedCode, territory_id = territoryId, rep_type = repType, phone, car_plate = carPlate, driving_license = dl, is_active = true, notes, is_deleted = false };
                _syncService.TrackInsert("sales_reps", newId, vals);
            }
            AppendLog($"✓ {resolvedCode} — {empName}");
        }

        /// <summary>Territory by name: matches existing (aname/ename), else auto-creates and returns its new code.</summary>
        private string? ResolveOrCreateTerritory(string? name)
        {
            // Returns the territory code, not its Id, and returns null for a blank name so that
            // the rep is stored without a territory.
            if (string.IsNullOrWhiteSpace(name)) return null;
            name = name.Trim();
            string nm = S(name);

            // A name matches either the Arabic or English column of a non-deleted territory; when
            // several match, the lowest Id wins.
            string existing = DatabaseHelper.ExecuteScalar<string>($"SELECT TOP 1 code FROM territories WHERE (aname = N'{nm}' OR ename = N'{nm}') AND ISNULL(is_deleted,0) = 0 ORDER BY Id") ?? "";
            if (!string.IsNullOrWhiteSpace(existing)) return existing.Trim();

            // A new territory gets the same text in both name columns. Its code comes from
            // GenerateSequentialCode with the "TER-" prefix and width 4, which the help text shows
            // as TER-NNNN; the @code parameter in the INSERT receives that code.
            string newCode = DatabaseHelper.GenerateSequentialCode("territories", "code", "TER-", 4,
                $@"INSERT INTO territories (code, aname, ename, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                   VALUES (@code, N'{nm}', N'{nm}', 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
            // An empty code means creation failed; the exception fails the whole row through
            // ProcessFile's handler.
            if (string.IsNullOrWhiteSpace(newCode)) throw new Exception((_language == 0 ? "تعذّر إنشاء المنطقة: " : "Could not create territory: ") + name);

            AppendLog($"  🆕 territories ← '{name}' ({newCode})");
            if (_syncService != null)
            {
                // The new row is looked up by its code to get the Id that the sync record needs.
                int lid = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM territories WHERE code = N'{S(newCode)}'");
                _syncService.TrackInsert("territories", lid, new { code = newCode, aname = name, ename = name, is_active = true, is_deleted = false });
            }
            return newCode;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Treats a row as non-data when both employee columns are empty, or when the first
        /// non-empty of employee_name and emp_code starts with one of the listed prefixes.
        /// </summary>
        private bool IsEmptyOrNote(SpreadsheetRow row, DocumentFormat.OpenXml.Spreadsheet.SharedStringTable? sst, Dictionary<string, int> hdrMap)
        {
            var cells = BuildCellMap(row);
            string ValueOf(string col) => hdrMap.TryGetValue(col, out int i) && cells.TryGetValue(i, out var c) ? GetCellValue(c, sst).Trim() : "";
            string empCode = ValueOf("emp_code"), empName = ValueOf("employee_name");
            if (string.IsNullOrEmpty(empCode) && string.IsNullOrEmpty(empName)) return true;
            // employee_name is tested before emp_code. For the template's note row, the name
            // cell's prefix is enough to skip the row even though its code cell also holds text.
            string first = !string.IsNullOrEmpty(empName) ? empName : empCode;
            // The Arabic prefixes are compared exactly, while "Write" ignores case.
            return first.StartsWith("اكتب", StringComparison.Ordinal) || first.StartsWith("كود", StringComparison.Ordinal)
                || first.StartsWith("اسم", StringComparison.Ordinal) || first.StartsWith("Write", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null argument is turned into "" before being passed to DatabaseHelper.SafeString,
        /// which every value built into SQL here goes through.
        /// </summary>
        private static string S(string t) => DatabaseHelper.SafeString(t ?? "");

        /// <summary>
        /// Converts the leading letters of an A1-style reference into a zero-based column number,
        /// reading them as base 26 with A=1. For example, "AB12" gives 1, then 1*26+2=28, stops at
        /// '1', and returns 27. A reference with no leading letters returns -1.
        /// </summary>
        private static int ColLetterToIndex(string cellRef)
        {
            if (string.IsNullOrEmpty(cellRef)) return -1;
            int result = 0;
            foreach (var ch in cellRef) { if (!char.IsLetter(ch)) break; result = result * 26 + (char.ToUpper(ch) - 'A' + 1); }
            return result - 1;
        }

        /// <summary>
        /// Keys each cell by its zero-based column, so that sparse rows, where empty cells are
        /// omitted, still line up with the header indexes.
        /// </summary>
        private static Dictionary<int, SpreadsheetCell> BuildCellMap(SpreadsheetRow row)
        {
            var map = new Dictionary<int, SpreadsheetCell>();
            int autoIdx = 0;
            foreach (var c in row.Elements<SpreadsheetCell>())
            {
                int ci = ColLetterToIndex(c.CellReference?.Value ?? "");
                // A cell without a usable reference is placed one column after the previous cell,
                // or at column 0 when it is first in the row.
                if (ci < 0) ci = autoIdx;
                // When two cells claim the same column, the first one in document order is kept.
                if (!map.ContainsKey(ci)) map[ci] = c;
                autoIdx = ci + 1;
            }
            return map;
        }

        /// <summary>
        /// Plain cells return their stored text. Shared-string cells hold an index that is looked
        /// up in the workbook's shared string table.
        /// </summary>
        private static string GetCellValue(SpreadsheetCell c, DocumentFormat.OpenXml.Spreadsheet.SharedStringTable? sst)
        {
            if (c == null || c.CellValue == null) return "";
            string v = c.CellValue.InnerText;
            // When there is no table, or the index does not parse or is past the end, the raw
            // index text is returned instead.
            if (c.DataType?.Value == CellValues.SharedString && sst != null && int.TryParse(v, out int idx) && idx < sst.ChildElements.Count)
                return sst.ChildElements[idx].InnerText;
            return v;
        }

        /// <summary>
        /// The log only grows during a run and is cleared at the start of each import; it is kept
        /// scrolled to its newest line.
        /// </summary>
        private void AppendLog(string m) { txtLog.Text += m + Environment.NewLine; logScroll.ScrollToEnd(); }
        private void UpdateStats() { txtStatTotal.Text = _totalRows.ToString(); txtStatImported.Text = _importedRows.ToString(); txtStatMatched.Text = _matched.ToString(); txtStatErrors.Text = _errors.ToString(); }
        /// <summary>
        /// Toast errors are ignored, so the status text and the green or red indicator are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string m, bool ok) { try { Helpers.Toast.Status(this, m, ok); } catch { } txtStatus.Text = m; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help content is built fresh each time in the current language and shown as a
            // modal window owned by the page's window.
            var sections = new List<GenericHelpWindow.HelpSection>();
            if (_language == 0)
            {
                sections.Add(new GenericHelpWindow.HelpSection { Icon = "📌", Title = "خطوات الاستيراد", Content = "1. حمّل القالب، املأه بكود الموظف (أو اسمه الكامل) + المنطقة + النوع.\n2. ارفع الملف واضغط 'بدء'." });
                sections.Add(new GenericHelpWindow.HelpSection { Icon = "🔗", Title = "طريقة الربط", Content = "• الربط بالموظف يتم بكود الموظف أولاً، ولو فاضي بالاسم الكامل المضبوط\n• تكويد المناطق المفقودة تلقائياً (TER-NNNN)" });
                sections.Add(new GenericHelpWindow.HelpSection { Icon = "🔒", Title = "متطلبات الاشتراك", Content = "متاح لباقة Business فما فوق فقط." });
            }
            else
            {
                sections.Add(new GenericHelpWindow.HelpSection { Icon = "📌", Title = "Import Steps", Content = "1. Download template, fill with emp_code (or full name) + territory + type.\n2. Upload the file and click 'Start'." });
                sections.Add(new GenericHelpWindow.HelpSection { Icon = "🔗", Title = "Matching", Content = "• Linked to the employee by emp_code first, then by exact full name\n• Auto-codes missing territories (TER-NNNN)" });
                sections.Add(new GenericHelpWindow.HelpSection { Icon = "🔒", Title = "Plan Requirements", Content = "Available for Business plan and above only." });
            }
            new GenericHelpWindow(_language,
                _language == 0 ? "مساعدة — استيراد المندوبين" : "Help — Import Sales Reps",
                _language == 0 ? "دليل استخدام شاشة الاستيراد" : "Import screen user guide",
                "🧑‍💼", "#8B5CF6", sections) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop host, the host closes the page. Otherwise, a ContentControl
            // parent simply drops it, and any other parent leaves it in place.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Besides the grid background, the brushes are stored under fixed keys in the control's
        /// own resources, where elements that look up those keys will find them.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"]=TB("#0F172A"); Resources["CardBackgroundBrush"]=TB("#1E293B"); Resources["LabelForegroundBrush"]=TB("#94A3B8"); Resources["ValueForegroundBrush"]=TB("#E2E8F0"); }
            else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"]=TB("#F1F5F9"); Resources["CardBackgroundBrush"]=Brushes.White; Resources["LabelForegroundBrush"]=TB("#64748B"); Resources["ValueForegroundBrush"]=TB("#1E293B"); }
        }
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Called once from the constructor, so changing App.Language later does not relabel an
        /// open page.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft; txtPageTitle.Text="استيراد المندوبين"; txtPageSubtitle.Text="رفع Excel — ربط بالموظفين بالكود أو الاسم، وتكويد المناطق تلقائياً"; txtDownloadBtn.Text="تحميل القالب"; txtSelectBtn.Text="اختيار Excel"; txtImportBtn.Text="بدء"; lblSelectedFile.Text="لم يتم اختيار ملف"; lblStatTotal.Text="إجمالي الصفوف"; lblStatImported.Text="تم"; lblStatMatched.Text="ربط بموظف"; lblStatErrors.Text="أخطاء"; lblLogTitle.Text="السجل"; txtStatus.Text="جاهز";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight; txtPageTitle.Text="Import Sales Reps"; txtPageSubtitle.Text="Upload Excel — link to employees by code or name, auto-code territories"; txtDownloadBtn.Text="Template"; txtSelectBtn.Text="Select File"; txtImportBtn.Text="Start"; lblSelectedFile.Text="No file selected"; lblStatTotal.Text="Total"; lblStatImported.Text="Imported"; lblStatMatched.Text="Matched"; lblStatErrors.Text="Errors"; lblLogTitle.Text="Log"; txtStatus.Text="Ready";
            }
        }
        #endregion
    }
}
