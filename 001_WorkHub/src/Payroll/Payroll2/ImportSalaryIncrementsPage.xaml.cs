/*
 * Imports salary increments from the first worksheet of an .xlsx file into the salary_increments
 * table, and can also write a template workbook with the expected headers. The constructor creates
 * or extends the table. The user then picks a file, which enables Import. ProcessFile maps header
 * names to columns and matches each data row to an employee, first by code and then by name, using
 * maps loaded once from employees. It passes the row to InsertIncrement, which fills in missing
 * salary figures, inserts through the sequential code generator and, when a sync service exists,
 * records the insert. Per-row results go to the log box and the final summary to the status line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Payroll2
{
    public partial class ImportSalaryIncrementsPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Set once at construction. A value of 0 selects Arabic text and right-to-left layout; any
        /// other value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Numbers are parsed and decimals written into SQL with the invariant culture, so a
        /// machine locale that uses a comma decimal separator cannot change the statement text.
        /// </summary>
        private readonly CultureInfo _inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Null when no connection string is set or when construction threw; inserts then skip
        /// change tracking.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Empty until a file is chosen; BtnImport_Click refuses to run while it is empty or the
        /// file no longer exists.
        /// </summary>
        private string _filePath;

        // Column set for the Excel import/template
        private static readonly string[] TemplateColumns =
        {
            "emp_code", "employee_name", "effective_date", "increment_type",
            "old_basic", "increment_amount", "increment_pct", "new_basic",
            "reason", "reason_en"
        };

        public ImportSalaryIncrementsPage()
        {
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _filePath = "";
            InitializeComponent();
            // A failure to create the sync service is swallowed so that the page still opens.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // Runs before any import can start, so the columns named in the INSERT exist by then.
            EnsureSchema();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        public void ApplyTheme(bool isDarkMode) { _isDarkMode = isDarkMode; Work_Hub.Helpers.ThemeHelper.Apply(this, isDarkMode); }

        private void ApplyLanguage()
        {
            txtTitle.Text = _language == 0 ? "استيراد الزيادات" : "Import Salary Increments";
            txtSubtitle.Text = _language == 0
                ? "كل صف = زيادة لموظف. الربط بالكود أولاً ثم بالاسم. لو الأساسي الجديد فاضي يتحسب (القديم + الزيادة)، وتُعتمد تلقائياً."
                : "Each row = an employee increment. Linked by emp_code then name. New basic auto-computed if blank; auto-approved.";
            btnDownload.Content = _language == 0 ? "⬇ تنزيل القالب" : "⬇ Download template";
            btnSelect.Content = _language == 0 ? "📁 اختيار ملف" : "📁 Select file";
            btnImport.Content = _language == 0 ? "🚀 استيراد" : "🚀 Import";
        }

        /// <summary>
        /// Can run repeatedly: it creates the table only when it is missing and adds four columns
        /// only to tables that lack them. Errors are logged rather than thrown, so the page still
        /// loads.
        /// </summary>
        private void EnsureSchema()
        {
            try
            {
                DatabaseHelper.ExecuteNonQuery(@"
                    IF OBJECT_ID('salary_increments','U') IS NULL
                    CREATE TABLE salary_increments (
                        Id INT IDENTITY(1,1) PRIMARY KEY,
                        increment_code NVARCHAR(20) NULL,
                        emp_id NVARCHAR(20) NULL,
                        effective_date DATE NULL,
                        old_basic_salary DECIMAL(18,2) NULL,
                        new_basic_salary DECIMAL(18,2) NULL,
                        increment_amount DECIMAL(18,2) NULL,
                        increment_pct DECIMAL(10,2) NULL,
                        increment_type NVARCHAR(50) NULL,
                        reason NVARCHAR(255) NULL,
                        reason_en NVARCHAR(300) NULL,
                        approved_by INT NULL, approval_date DATETIME NULL,
                        is_deleted BIT DEFAULT 0,
                        company_id INT NULL, created_by INT NULL, created_date DATETIME NULL,
                        modified_by INT NULL, modified_date DATETIME NULL,
                        Iding INT NULL, pc_nm NVARCHAR(100) NULL);

                    IF COL_LENGTH('salary_increments','approved_by')   IS NULL ALTER TABLE salary_increments ADD approved_by INT NULL;
                    IF COL_LENGTH('salary_increments','approval_date')  IS NULL ALTER TABLE salary_increments ADD approval_date DATETIME NULL;
                    IF COL_LENGTH('salary_increments','increment_code') IS NULL ALTER TABLE salary_increments ADD increment_code NVARCHAR(20) NULL;
                    IF COL_LENGTH('salary_increments','is_deleted')     IS NULL ALTER TABLE salary_increments ADD is_deleted BIT DEFAULT 0;");
            }
            catch (Exception ex) { Log("⚠️ schema: " + ex.Message); }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e) => Work_Hub.Windows.ScreenHelp.Show(this, null);

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", FileName = "WorkHub_SalaryIncrements_Template.xlsx" };
                if (dlg.ShowDialog() != true) return;
                CreateTemplate(dlg.FileName);
                Status(_language == 0 ? "✅ تم إنشاء القالب" : "✅ Template created", true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
                if (dlg.ShowDialog() != true) return;
                _filePath = dlg.FileName; lblFile.Text = Path.GetFileName(_filePath);
                btnImport.IsEnabled = true; Status(_language == 0 ? "✅ جاهز" : "✅ Ready", true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Writes one sheet named Increments with the TemplateColumns header in row 1 and a sample
        /// in row 2. Every cell is a plain string, so the numbers and the date are text that DecV
        /// and DateSqlOrNull parse back on import.
        /// </summary>
        private void CreateTemplate(string path)
        {
            using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart(); wb.Workbook = new Workbook();
                var wsPart = wb.AddNewPart<WorksheetPart>();
                var sheetData = new SheetData();
                wsPart.Worksheet = new Worksheet(sheetData);
                wb.Workbook.AppendChild(new Sheets(new Sheet
                {
                    Id = wb.GetIdOfPart(wsPart), SheetId = 1, Name = "Increments"
                }));

                var hdr = new Row { RowIndex = 1 };
                foreach (var h in TemplateColumns) hdr.Append(StrCell(h));
                sheetData.Append(hdr);
                var sample = new Row { RowIndex = 2 };
                foreach (var v in new[]
                {
                    "EMP-00080", "SAMPLE EMPLOYEE", "2026-01-01", "Annual",
                    "1000", "200", "20", "1200", "زيادة سنوية"
                }) sample.Append(StrCell(v));
                sheetData.Append(sample);
                wb.Workbook.Save();
            }
        }

        /// <summary>
        /// A null value becomes an empty string, so CellValue always receives text.
        /// </summary>
        private static Cell StrCell(string v) => new() { CellValue = new CellValue(v ?? ""), DataType = CellValues.String };

        /// <summary>
        /// The button is disabled while the file is processed and re-enabled in finally, even when
        /// ProcessFile throws.
        /// </summary>
        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath)) { Status(_language == 0 ? "اختر ملف" : "Select a file", false); return; }
            try
            {
                btnImport.IsEnabled = false; txtLog.Clear();
                ProcessFile(_filePath);
            }
            catch (Exception ex) { Log("❌ " + ex.Message); Status(ex.Message, false); }
            finally { btnImport.IsEnabled = true; }
        }

        /// <summary>
        /// ok counts inserted rows. err counts both unresolved employees and failed inserts.
        /// empCodes counts distinct employees across successful rows, ignoring case.
        /// </summary>
        private void ProcessFile(string path)
        {
            int ok = 0, err = 0;
            var empCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Build maps from employees: code -> emp_code(as stored), and name -> emp code
            var (nameToEmp, codeSet) = BuildEmpMaps();

            // The workbook is opened read-only.
            using var doc = SpreadsheetDocument.Open(path, false);
            var workbookPart = doc.WorkbookPart;
            // Null when the workbook has no shared string table; GetCellValue then returns each
            // cell's raw text.
            var sst = workbookPart?.SharedStringTablePart?.SharedStringTable;
            // Only the first sheet in workbook order is read.
            var sheet = workbookPart?.Workbook.Descendants<Sheet>().FirstOrDefault();
            if (sheet == null || sheet.Id?.Value == null) { Status(_language == 0 ? "ملف غير صالح" : "Invalid file", false); return; }

            var wsPart = (WorksheetPart)workbookPart!.GetPartById(sheet.Id!.Value);
            var rows = wsPart.Worksheet.Descendants<Row>().ToList();
            // Row 1 holds the headers, so fewer than two stored rows means there is nothing to
            // import.
            if (rows.Count < 2) { Status(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

            // Maps header text to column index, ignoring case; with a duplicate header the
            // leftmost column wins. Columns are found by name, so their order in the file does not
            // matter.
            var headerMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var (c, cell) in BuildCellMap(rows[0]))
            {
                var t = GetCellValue(cell, sst).Trim();
                if (!string.IsNullOrEmpty(t) && !headerMap.ContainsKey(t)) headerMap[t] = c;
            }

            // r indexes the list of stored rows from 0, and messages report r + 1 as the row
            // number.
            for (int r = 1; r < rows.Count; r++)
            {
                var map = BuildCellMap(rows[r]);
                // Returns an empty string when the header is absent or the row has no cell in that
                // column.
                string Get(string col)
                {
                    if (!headerMap.TryGetValue(col, out int ci) || !map.TryGetValue(ci, out var cell)) return "";
                    return GetCellValue(cell, sst).Trim();
                }

                string empCodeRaw = Get("emp_code");
                string empName = Get("employee_name");
                // Rows with neither a code nor a name are skipped silently and not counted as
                // errors.
                if (string.IsNullOrEmpty(empCodeRaw) && string.IsNullOrEmpty(empName)) continue;

                // Resolve employee: 1) by emp_code  2) by name
                string emp = "";
                // The code matches only if it exists in employees, compared without regard to
                // case. The name is used only when the code is blank or unknown.
                if (!string.IsNullOrEmpty(empCodeRaw) && codeSet.Contains(empCodeRaw)) emp = empCodeRaw;
                if (string.IsNullOrEmpty(emp) && !string.IsNullOrEmpty(empName) && nameToEmp.TryGetValue(empName, out var byName)) emp = byName;

                if (string.IsNullOrEmpty(emp)) { err++; Log(_language == 0 ? $"❌ صف {r + 1}: موظف غير موجود ({(!string.IsNullOrEmpty(empCodeRaw) ? empCodeRaw : empName)})" : $"❌ Row {r + 1}: employee not found"); continue; }

                try
                {
                    InsertIncrement(
                        emp,
                        Get("effective_date"),
                        Get("increment_type"),
                        Get("old_basic"),
                        Get("increment_amount"),
                        Get("increment_pct"),
                        Get("new_basic"),
                        Get("reason"),
                        Get("reason_en"));
                    // An employee is counted only after its insert succeeds.
                    empCodes.Add(emp);
                    ok++;
                }
                catch (Exception ex) { err++; Log($"❌ صف {r + 1}: {ex.Message}"); }
            }

            var summary = _language == 0
                ? $"تم: {ok} زيادة، {err} خطأ، {empCodes.Count} موظف"
                : $"Done: {ok} increments, {err} errors, {empCodes.Count} employees";
            Log("─────────────");
            Log(summary);
            // The status shows green only when no row failed.
            Status(summary, err == 0);
        }

        /// <summary>Insert one increment row. emp_id holds the resolved emp code (linked by code/name).
        /// Computes the missing side: if new basic blank → old + amount; if amount blank → new - old; if pct blank → amount/old*100. Auto-approved.</summary>
        private void InsertIncrement(string empCode, string effDate, string incType,
            string oldBasic, string amount, string pct, string newBasic, string reason, string reasonEn = "")
        {
            // Blank or unparsable text becomes 0, so in the fill-in rules below 0 means a missing
            // value.
            decimal oldB = DecV(oldBasic);
            decimal inc = DecV(amount);
            decimal incPct = DecV(pct);
            decimal newB = DecV(newBasic);
            // Example with old 1000, pct 20 and amount and new blank: this line sets inc to 200,
            // the next sets newB to 1200, and the pct stays 20. Example with old 1000 and new
            // 1150: the line after next sets inc to 150, and the pct is computed as 15.00.
            if (inc == 0 && newB == 0 && incPct != 0 && oldB != 0) inc = Math.Round(oldB * incPct / 100, 2); // amount = old×pct/100
            if (newB == 0 && (inc != 0 || oldB != 0)) newB = oldB + inc;       // new = old + amount
            if (inc == 0 && newB != 0) inc = newB - oldB;                      // amount = new - old
            if (incPct == 0 && oldB != 0) incPct = Math.Round(inc / oldB * 100, 2); // pct = amount/old×100
            // A blank type defaults to Annual.
            if (string.IsNullOrWhiteSpace(incType)) incType = "Annual";

            // Code format INC-00001; the INSERT is handed to the generator, which supplies @code.
            string insertSql =
                $"INSERT INTO salary_increments " +
                $"(increment_code, emp_id, effective_date, old_basic_salary, new_basic_salary, " +
                $"increment_amount, increment_pct, increment_type, reason, reason_en, " +
                $"approved_by, approval_date, is_deleted, company_id, created_by, created_date, Iding, pc_nm) " +
                $"VALUES (@code, N'{S(empCode)}', {DateSqlOrNull(effDate)}, {oldB.ToString(_inv)}, {newB.ToString(_inv)}, " +
                $" {inc.ToString(_inv)}, {incPct.ToString(_inv)}, N'{S(incType)}', N'{S(reason)}', N'{S(reasonEn)}', " +
                $" {App.UserCode}, GETDATE(), 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(System.Environment.MachineName)}')";
            // The INSERT text carries the @code placeholder, and the code count is limited to the
            // current company. The returned code is then used to find the new row's Id.
            string incCode = DatabaseHelper.GenerateSequentialCode("salary_increments", "increment_code", "INC-", 5, insertSql, 0, $"company_id={App.CompanyId}");

            if (_syncService != null)
            {
                try
                {
                    int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM salary_increments WHERE increment_code=N'{S(incCode)}' AND company_id={App.CompanyId}");
                    // DateSqlOrNull returns either a quoted yyyy-MM-dd literal or NULL. Trimming
                    // the quotes leaves the bare date or the word NULL, which becomes null here.
                    string effTrack = DateSqlOrNull(effDate).Trim('\'');
                    var vals = new
                    {
                        increment_code = incCode, emp_id = empCode,
                        effective_date = effTrack == "NULL" ? null : effTrack,
                        created_by = App.UserCode, created_date = DateTime.Now,
                        old_basic_salary = oldB, new_basic_salary = newB,
                        increment_amount = inc, increment_pct = incPct,
                        increment_type = incType, reason = reason, reason_en = reasonEn,
                        is_deleted = false,
                    };
                    // A tracking failure is swallowed; the row is already inserted and still
                    // counts as a success.
                    _syncService.TrackInsert("salary_increments", newId, vals);
                }
                catch { }
            }
            Log($"✓ {empCode} — {incType} (+{inc.ToString(_inv)})");
        }

        /// <summary>emp_code → (code as stored in DB, set of codes); name(ar/en) → code.</summary>
        private (Dictionary<string, string> nameToEmp, HashSet<string> codes) BuildEmpMaps()
        {
            // Both lookups ignore case, so file values match regardless of capitalisation.
            var nameToEmp = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var dt = DatabaseHelper.ExecuteQuery("SELECT emp_code, ISNULL(full_name_ar,'') AS ar, ISNULL(full_name_en,'') AS en FROM employees");
                foreach (DataRow dr in dt.Rows)
                {
                    string code = dr["emp_code"]?.ToString()?.Trim() ?? "";
                    if (string.IsNullOrEmpty(code)) continue;
                    codes.Add(code);
                    string ar = dr["ar"]?.ToString()?.Trim() ?? "";
                    string en = dr["en"]?.ToString()?.Trim() ?? "";
                    // An Arabic name overwrites any earlier entry, so among duplicates the last
                    // employee read wins. An English name is added only when its key is still
                    // free, so it never replaces an existing entry.
                    if (!string.IsNullOrEmpty(ar)) nameToEmp[ar] = code;
                    if (!string.IsNullOrEmpty(en) && !nameToEmp.ContainsKey(en)) nameToEmp[en] = code;
                }
            }
            catch { }
            // If the query fails, the maps come back empty and every row reports that the employee
            // was not found.
            return (nameToEmp, codes);
        }

        private string S(string t) => DatabaseHelper.SafeString(t ?? "");

        private decimal DecV(string v)
        {
            // Commas are removed as thousands separators, for example "1,250.50" becomes 1250.50.
            v = (v ?? "").Replace(",", "").Trim();
            if (!decimal.TryParse(v, NumberStyles.Any, _inv, out decimal r)) return 0;
            return r;
        }

        /// <summary>
        /// Returns a SQL literal ready for insertion into the statement: a quoted date, or NULL for
        /// blank or unrecognised input.
        /// </summary>
        private string DateSqlOrNull(string v)
        {
            v = (v ?? "").Trim();
            if (v == "") return "NULL";
            // DateTime.TryParse uses the current culture. Text it rejects, such as a plain number,
            // falls through to the numeric branch below.
            if (DateTime.TryParse(v, out var dt)) return $"'{dt:yyyy-MM-dd}'";
            if (double.TryParse(v, NumberStyles.Any, _inv, out double oa))
            {
                // A number is treated as a spreadsheet serial date. FromOADate throws for
                // out-of-range values, and that case falls back to NULL.
                try { return $"'{DateTime.FromOADate(oa):yyyy-MM-dd}'"; } catch { }
            }
            return "NULL";
        }

        // ---- cell helpers ----
        private static string GetCellValue(Cell? cell, SharedStringTable? sst)
        {
            // A missing cell or a cell without a value reads as an empty string.
            if (cell?.CellValue == null) return "";
            string raw = cell.CellValue.InnerText;
            // The cell value is an index into the shared string table; an unparsable or
            // out-of-range index falls back to the raw text.
            if (cell.DataType?.Value == CellValues.SharedString && sst != null)
                if (int.TryParse(raw, out int idx) && idx < sst.ChildElements.Count)
                    return sst.ChildElements[idx].InnerText;
            return raw;
        }

        /// <summary>
        /// Reads the letter prefix of the reference as a base-26 number. For example, "AB12" gives
        /// A=1, then 1×26+2=28, and subtracting 1 gives index 27. Reading stops at the first digit,
        /// and an empty reference returns -1.
        /// </summary>
        private static int ColLetterToIndex(string? cellRef)
        {
            if (string.IsNullOrEmpty(cellRef)) return -1;
            int sum = 0;
            foreach (var ch in cellRef!)
            {
                if (!char.IsLetter(ch)) break;
                sum = sum * 26 + (char.ToUpper(ch) - 'A' + 1);
            }
            return sum - 1;
        }

        /// <summary>
        /// Keys cells by column index so that gaps in sparse rows line up with headerMap. Cells
        /// without a reference are dropped, and the first cell in each column wins.
        /// </summary>
        private static Dictionary<int, Cell> BuildCellMap(Row row)
        {
            var map = new Dictionary<int, Cell>();
            foreach (var c in row.Elements<Cell>())
            {
                int idx = ColLetterToIndex(c.CellReference?.Value);
                if (idx >= 0 && !map.ContainsKey(idx)) map[idx] = c;
            }
            return map;
        }

        private void Status(string msg, bool ok)
        {
            txtStatus.Text = msg;
            // Green text signals success and red signals failure.
            txtStatus.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#16A34A" : "#DC2626"));
        }
        /// <summary>
        /// Appends the line and scrolls so the latest entry stays visible.
        /// </summary>
        private void Log(string line) { txtLog.AppendText(line + Environment.NewLine); txtLog.ScrollToEnd(); }
    }
}
