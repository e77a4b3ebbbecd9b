/*
 * Produces a monthly attendance-summary workbook for a scoped list of employees, reads a filled
 * copy of it back, and writes its day cells and overtime hours into daily_attendance and
 * overtime_entries. The window works through three buttons used in order. The template comes from
 * LoadEmployees and BuildTemplate. Check runs ParseFile and MatchEmployees into _parsed, then
 * ResolveApproval decides whether Import writes directly or sends the content for approval. Import
 * runs Apply and then SaveSheetReference. Picking another file clears _parsed, so Import always
 * needs a fresh Check. Inserts and deletes are also reported to the optional SyncService, and
 * _language picks the message text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance2
{
    public partial class ImportAttendanceSheetWindow : Window
    {
        /// <summary>
        /// Used for every number and date that goes into SQL text or is parsed from the sheet, so
        /// the machine's regional settings cannot change decimal separators or date order.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// A value of 0 selects ar-EG month names, right-to-left layout and the first text of each
        /// message pair; any other value selects English.
        /// </summary>
        private readonly int                   _language;
        /// <summary>
        /// Stays null when there is no connection string or when construction throws; every use
        /// goes through ?., so tracking is then skipped silently.
        /// </summary>
        private readonly SyncService           _sync;
        private string                         _filePath = "";
        /// <summary>
        /// Null until a Check succeeds. BtnPick_Click resets it, and BtnImport_Click refuses to run
        /// while it is null.
        /// </summary>
        private List<EmpBlock>                 _parsed;
        /// <summary>
        /// Result text of DownloadTemplate for a caller that runs it without the window. It is set
        /// to empty when the save dialog is cancelled.
        /// </summary>
        public string LastMessage { get; private set; } = "";
        /// <summary>
        /// Warnings gathered while ParseFile reads rows. BtnCheck_Click prints them after the
        /// totals, and each parse clears them first.
        /// </summary>
        private readonly List<string> _parseNotes = new List<string>();
        /// <summary>
        /// Lets each unrecognised overtime-like DETAILS label be reported once per parse, compared
        /// without regard to case.
        /// </summary>
        private readonly HashSet<string> _unknownOtLabels = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Signature of the matched content, computed by ResolveApproval and passed to
        /// AttendanceSheetBatches when a batch is created.
        /// </summary>
        private string _contentSig = "";
        private string _fileHash = "";
        /// <summary>
        /// Non-empty only when the parsed content matches a batch in Approved status.
        /// SaveSheetReference clears it after marking that batch imported.
        /// </summary>
        private string _approvedBatch = "";
        /// <summary>
        /// When true, the Import button submits the content for approval instead of writing
        /// attendance.
        /// </summary>
        private bool   _sendForApproval;

        /// <summary>
        /// Year and month preselect the combo boxes. A deptCode of 0 or less, a blank or "All"
        /// subsidiary, and an empty projectCode each mean no filter for that dimension.
        /// </summary>
        public ImportAttendanceSheetWindow(int year, int month, int language,
                                           int deptCode = 0, string subsidiary = "All",
                                           string projectCode = "")
        {
            InitializeComponent();
            _language     = language;
            _deptCode     = deptCode;
            _subsidiary   = string.IsNullOrWhiteSpace(subsidiary) ? "All" : subsidiary;
            _projectCode  = (projectCode ?? "").Trim();
            // Any failure while creating the sync service is swallowed, so the window still works,
            // just without change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();

            // Month names come from the chosen culture. The selected index plus one is the month
            // number that Month returns.
            var ci = new CultureInfo(_language == 0 ? "ar-EG" : "en-US");
            for (int m2 = 1; m2 <= 12; m2++) cmbMonth.Items.Add(ci.DateTimeFormat.GetMonthName(m2));
            // With today's year Y, the list holds Y-3 through Y+1, five entries in all.
            for (int y = DateTime.Today.Year - 3; y <= DateTime.Today.Year + 1; y++) cmbYear.Items.Add(y);
            cmbMonth.SelectedIndex = Math.Max(0, Math.Min(11, month - 1));
            cmbYear.SelectedItem = year;
            // When the requested year is outside that range, SelectedItem stays null. Count - 2
            // then selects the second-to-last entry, which is the current year.
            if (cmbYear.SelectedItem == null) cmbYear.SelectedIndex = cmbYear.Items.Count - 2;
        }

        /// <summary>
        /// Falls back to today's year when nothing is selected. Month is the 1-based month from the
        /// combo, and the constructor clamps that selection to 0..11.
        /// </summary>
        int Year  => cmbYear.SelectedItem is int y  ? y : DateTime.Today.Year;
        int Month => cmbMonth.SelectedIndex + 1;

        // ═════════════════════════ 1. قالب الاستيراد ═════════════════════════
        private void BtnTemplate_Click(object s, RoutedEventArgs e) => DownloadTemplate();

        /// <summary>
        /// Returns true only when a file was written. It returns false when the scope has no
        /// employees, when the dialog is cancelled (LastMessage emptied), or on an exception, whose
        /// message goes to LastMessage, the log and the status line.
        /// </summary>
        public bool DownloadTemplate()
        {
            try
            {
                // The day count fixes how many day columns BuildTemplate lays out, for example 28
                // or 29 for February depending on the year.
                int  days  = DateTime.DaysInMonth(Year, Month);
                var  dt    = LoadEmployees();
                // Stops before any dialog opens when the scope has no employees, so no empty
                // workbook is ever saved.
                if (dt.Rows.Count == 0)
                {
                    LastMessage = _language == 0
                        ? "لا يوجد موظفون فى هذا الشهر ضمن النطاق المختار (" + ScopeNote() + ")"
                        : "No employees for this month within the selected scope (" + ScopeNote() + ")";
                    Status(LastMessage, false);
                    return false;
                }

                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    Filter   = "Excel (*.xlsx)|*.xlsx",
                    FileName = $"ATTENDANCE_SUMMARY_{Year}_{Month:00}.xlsx"
                };
                if (dlg.ShowDialog() != true) { LastMessage = ""; return false; }

                // SpreadsheetDocument.Create writes a new package at the chosen path, replacing a
                // file that is already there.
                BuildTemplate(dlg.FileName, dt, days);
                Log(_language == 0
                    ? "✅ أُنشئ القالب: " + Path.GetFileName(dlg.FileName)
                    : "✅ Template created: " + Path.GetFileName(dlg.FileName));
                Log(_language == 0
                    ? $"   {dt.Rows.Count} موظفاً × 3 أسطر · {days} يوماً · النطاق: {ScopeNote()}"
                    : $"   {dt.Rows.Count} employee(s) × 3 lines · {days} day(s) · Scope: {ScopeNote()}");
                LastMessage = _language == 0
                    ? $"✅ تم إنشاء القالب: {Path.GetFileName(dlg.FileName)} — {dt.Rows.Count} موظفاً"
                    : $"✅ Template created: {Path.GetFileName(dlg.FileName)} — {dt.Rows.Count} employee(s)";
                Status(_language == 0 ? "✅ تم إنشاء القالب" : "✅ Template created", true);
                return true;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                Log("❌ " + ex.Message);
                Status(ex.Message, false);
                return false;
            }
        }

        // ────────── نطاق الموظفين: القسم / الشركة / المشروع ──────────
        private readonly int    _deptCode;
        /// <summary>
        /// These scope fields are set only in the constructor. The three *FilterSql helpers and
        /// ScopeNote read them.
        /// </summary>
        private readonly string _subsidiary;
        private readonly string _projectCode;

        /// <summary>
        /// Returns employees who are active, or whose termination date falls on or after the 1st of
        /// the month, and who were hired by the month's last day or have no hire date, narrowed by
        /// the scope filters. Rows are ordered numerically by ee_no, falling back to emp_code.
        /// TRY_CONVERT yields NULL for non-numeric numbers, so those sort ahead of numeric ones and
        /// are then ordered by emp_code.
        /// </summary>
        private DataTable LoadEmployees()
        {
            // Picks the aname or ename column of the lookup tables. The name expression picks
            // full_name_ar or full_name_en and falls back to full_name_en.
            var nameCol = _language == 0 ? "aname" : "ename";

            // The sheet covers everyone employed at any point in the month.
            var first = new DateTime(Year, Month, 1);
            // First day plus one month minus one day gives the month's last day, for example the
            // 30th for a 30-day month.
            var last  = first.AddMonths(1).AddDays(-1);
            // Holds the whole query. Each filter helper appends one AND clause, or nothing when
            // its scope is unset.
            var spanNote = $@"
SELECT e.emp_code,
       ISNULL(e.ee_no, e.emp_code)                              AS ee_no,
       ISNULL(e.emp_status, '')                                 AS emp_status,
       ISNULL(e.full_name_{(_language == 0 ? "ar" : "en")}, e.full_name_en) AS emp_name,
       ISNULL(j.{nameCol}, '')                                  AS designation,
       ISNULL(d.{nameCol}, '')                                  AS department,
       ISNULL(w.{nameCol}, '')                                  AS work_location
  FROM employees e
  LEFT JOIN job_titles     j ON e.job_title_id     = j.code
  LEFT JOIN departments    d ON e.dept_id          = d.code
  LEFT JOIN work_locations w ON e.work_location_id = w.code
 WHERE (e.is_active = 1 OR (e.termination_date IS NOT NULL AND e.termination_date >= '{first:yyyy-MM-dd}'))
   AND (e.hire_date IS NULL OR e.hire_date <= '{last:yyyy-MM-dd}')
{DeptFilterSql()}{SubsidiaryFilterSql()}{ProjectFilterSql(first, last)}
 ORDER BY TRY_CONVERT(INT, ISNULL(e.ee_no, e.emp_code)), e.emp_code";
            return DatabaseHelper.ExecuteQuery(spanNote);
        }

        /// <summary>
        /// Adds no clause when no department is chosen.
        /// </summary>
        private string DeptFilterSql() => _deptCode <= 0
            ? ""
            : $"   AND e.dept_id = {_deptCode} AND e.dept_id IS NOT NULL";

        /// <summary>
        /// Adds no clause when the subsidiary is "All", compared without regard to case.
        /// </summary>
        private string SubsidiaryFilterSql() =>
            string.Equals(_subsidiary, "All", StringComparison.OrdinalIgnoreCase)
                ? ""
                : "   AND e.subsidiary_id = N'" + DatabaseHelper.SafeString(_subsidiary) + "' AND e.subsidiary_id IS NOT NULL";

        /// <summary>
        /// An employee matches when their own work location belongs to the project, or when they
        /// checked in at one of the project's locations on any day of the month. Staff who only
        /// visited a project site during the month are therefore included as well.
        /// </summary>
        private string ProjectFilterSql(DateTime first, DateTime last)
        {
            if (_projectCode.Length == 0) return "";
            var pc = DatabaseHelper.SafeString(_projectCode);
            var locs = $"SELECT code FROM work_locations WHERE project_code = N'{pc}'";
            return $@"
   AND (e.work_location_id IN ({locs})
        OR EXISTS (SELECT 1 FROM daily_attendance da
                    WHERE da.emp_id = e.emp_code
                      AND da.attendance_date BETWEEN '{first:yyyy-MM-dd}' AND '{last:yyyy-MM-dd}'
                      AND da.check_in_location_id IN ({locs})))";
        }

        /// <summary>
        /// Builds one label per active filter, using the looked-up name or, when the lookup returns
        /// null or empty, the raw code. The labels are joined with " · ", and a text meaning all
        /// employees is returned when no filter is set. Each call runs up to three scalar queries.
        /// </summary>
        private string ScopeNote()
        {
            var sb = new List<string>();
            if (_deptCode > 0)
            {
                var name = DatabaseHelper.ExecuteScalar<string>(
                    $"SELECT TOP 1 {(_language == 0 ? "aname" : "ename")} FROM departments WHERE code = {_deptCode}") ?? "";
                sb.Add((_language == 0 ? "القسم: " : "Department: ") + (name == "" ? _deptCode.ToString() : name));
            }
            if (!string.Equals(_subsidiary, "All", StringComparison.OrdinalIgnoreCase))
            {
                var name = DatabaseHelper.ExecuteScalar<string>(
                    $"SELECT TOP 1 {(_language == 0 ? "aname" : "ename")} FROM subsidiaries WHERE code = N'{DatabaseHelper.SafeString(_subsidiary)}'") ?? "";
                sb.Add((_language == 0 ? "الشركة: " : "Company: ") + (name == "" ? _subsidiary : name));
            }
            if (_projectCode.Length > 0)
            {
                var name = DatabaseHelper.ExecuteScalar<string>(
                    $"SELECT TOP 1 {(_language == 0 ? "aname" : "ename")} FROM projects WHERE code = N'{DatabaseHelper.SafeString(_projectCode)}'") ?? "";
                sb.Add((_language == 0 ? "المشروع: " : "Project: ") + (name == "" ? _projectCode : name));
            }
            return sb.Count == 0
                ? (_language == 0 ? "كل الموظفين" : "All employees")
                : string.Join(_language == 0 ? " · " : " · ", sb);
        }

        // ════════════════════════ بناء ملف الملخص ════════════════════════
        private void BuildTemplate(string path, DataTable emps, int days)
        {
            // Layout: row 1 is blank, row 2 holds the title in D2, rows 3–7 are blank, and row 8
            // holds the headers. Three rows follow per employee, then a blank row and the legend.
            // ParseFile finds the header by its DETAILS cell, not by row number.
            using var doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            var workbookPart  = doc.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();

            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            var sheetData     = new SheetData();
            worksheetPart.Worksheet = new Worksheet(sheetData);

            var sheets = workbookPart.Workbook.AppendChild<Sheets>(new Sheets());
            sheets.Append(new Sheet
            {
                Id      = workbookPart.GetIdOfPart(worksheetPart),
                SheetId = 1U,
                Name    = "Sheet1"
            });

            const int descCol = 8;               // H — DETAILS

            // The next 1-based RowIndex. Each new Row takes row++, so indexes keep rising and skip
            // only the deliberate blank row before the legend.
            uint row = 1;

            // ── الصف الأول: فارغ ──
            {
                var title = new Row { RowIndex = row++ };
                sheetData.Append(title);
            }

            // ── الصف الثانى: عنوان الشهر ──
            var headerRow = new Row { RowIndex = row++ };
            // Invariant month names in upper case, so the title is English whatever _language is.
            var months = DateTimeFormatInfo.InvariantInfo.GetMonthName(Month).ToUpperInvariant();

            // The hard-coded row 2 matches headerRow, because row started at 1 and the blank first
            // row used it.
            headerRow.Append(StrCell("D", 2,
                $"ATTENDANCE SUMMARY FROM {months} 01, {Year} TO {months} {days}, {Year}"));
            sheetData.Append(headerRow);

            // ── خمسة صفوف فارغة ──
            for (int i = 0; i < 5; i++)
            {
                var r = new Row { RowIndex = row++ };
                sheetData.Append(r);
            }

            // ── صف رؤوس الجدول ──
            uint headerRowIdx = row;
            // headerRowIdx was taken before the increment, so it is 8 here, after the blank row,
            // the title row and five blank rows.
            var hr = new Row { RowIndex = row++ };

            string[] headers =
            {
                "S. N.", "EE NO.", "EMPLOYEE STATUS", "EMPLOYEE NAME AS PER QID",
                "DESIGNATION", "DEPARTMENT", "WORK LOCATION", "DETAILS"
            };
            // The eight fixed headers fill A through H, which puts DETAILS in descCol as ParseFile
            // expects.
            for (int i = 0; i < headers.Length; i++)
                hr.Append(StrCell(ColName(i + 1), headerRowIdx, headers[i]));

            // أرقام الأيام
            for (int d = 1; d <= days; d++)
                hr.Append(NumCell(ColName(descCol + d), headerRowIdx, d));

            // رؤوس أعمدة الملخص
            string[] sumHeaders =
            {
                "NORMAL DAY OT", "HOLIDAY/ FRIDAY OT", "ABSENT DAY/S", "SICK LEAVE DAY/S",
                "VACATION / EMERGENCY", "TOTAL WORK DAYS", "REMARKS"
            };
            // The summary headers start right after the last day column. For a 30-day month that
            // is column 8 + 1 + 30 = 39 (AM). These columns are left empty per employee, and
            // ParseFile reads only REMARKS among them.
            for (int i = 0; i < sumHeaders.Length; i++)
                hr.Append(StrCell(ColName(descCol + 1 + days + i), headerRowIdx, sumHeaders[i]));

            sheetData.Append(hr);

            // ── صفوف الموظفين: ثلاثة أسطر لكل موظف، البيانات الوصفية فى الأول ──
            int empCount = 0;
            // Each employee gets three rows. The WORKING STATUS row carries the descriptive
            // columns, then come NORMAL OT and FRIDAY / HOLIDAY OT. These exact labels are what
            // ParseFile compares in the DETAILS column.
            foreach (DataRow er in emps.Rows)
            {
                empCount++;

                var rWork = new Row { RowIndex = row++ };
                // The serial number is the employee's position in the query's order, starting at
                // 1.
                rWork.Append(NumCell("A", rWork.RowIndex, empCount));
                rWork.Append(StrCell("B", rWork.RowIndex, Txt(er["ee_no"])));
                rWork.Append(StrCell("C", rWork.RowIndex, Txt(er["emp_status"]).ToUpperInvariant()));
                rWork.Append(StrCell("D", rWork.RowIndex, Txt(er["emp_name"])));
                rWork.Append(StrCell("E", rWork.RowIndex, Txt(er["designation"])));
                rWork.Append(StrCell("F", rWork.RowIndex, Txt(er["department"])));
                rWork.Append(StrCell("G", rWork.RowIndex, Txt(er["work_location"])));
                rWork.Append(StrCell("H", rWork.RowIndex, "WORKING STATUS"));
                sheetData.Append(rWork);

                var rNormal = new Row { RowIndex = row++ };
                rNormal.Append(StrCell("H", rNormal.RowIndex, "NORMAL OT"));
                sheetData.Append(rNormal);

                var rOff = new Row { RowIndex = row++ };
                rOff.Append(StrCell("H", rOff.RowIndex, "FRIDAY / HOLIDAY OT"));
                sheetData.Append(rOff);
            }

            // ── كتلة الرموز وشرحها ────────────────────────────────────────
            row++;                     // صف فارغ
            // ParseFile stops reading employee blocks at this "LEGEND:" cell in the DETAILS
            // column.
            var legendTitle = new Row { RowIndex = row++ };
            legendTitle.Append(StrCell("H", legendTitle.RowIndex, "LEGEND:"));
            sheetData.Append(legendTitle);

            (string Sym, string Desc)[] legend =
            {
                ("A", "ABSENT"),
                ("S", "SICK LEAVE CERTIFICATE"),
                ("V", "VACATION"),
                ("E", "EMERGENCY"),
                ("T", "TRANSFER"),
            };
            // The legend letters are the same five symbols that Interpret accepts in
            // working-status cells.
            foreach (var (sym, desc) in legend)
            {
                var lr = new Row { RowIndex = row++ };
                lr.Append(StrCell("G", lr.RowIndex, sym));
                lr.Append(StrCell("H", lr.RowIndex, desc));
                sheetData.Append(lr);
            }

            // The using declaration disposes the document after this save, which closes the file.
            workbookPart.Workbook.Save();
        }

        // ════════════════════════ 2. قراءة الملف ════════════════════════
        private void BtnPick_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Only .xlsx is offered, because ParseFile opens the file with the OpenXml SDK.
                var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
                if (dlg.ShowDialog() != true) return;
                _filePath = dlg.FileName;
                // A new file makes any earlier parse stale, so Import stays disabled until Check
                // runs again.
                _parsed = null;
                lblFile.Text = Path.GetFileName(_filePath);
                btnCheck.IsEnabled = true; btnImport.IsEnabled = false;
                Status(_language == 0 ? "اضغط «فحص» قبل الاستيراد" : "Press 'Check' before importing", true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        private void BtnCheck_Click(object s, RoutedEventArgs e)
        {
            // Checks the file again here, because it can be moved or deleted between Pick and
            // Check.
            if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
            { Status(_language == 0 ? "اختر ملفاً" : "Select a file", false); return; }

            try
            {
                // The log is cleared so it shows only this check's results.
                txtLog.Clear();
                // A null result means the file's structure could not be read, and err says why.
                // Otherwise each block is still unmatched.
                _parsed = ParseFile(_filePath, out var err);
                if (_parsed == null) { Log("❌ " + err); Status(err, false); return; }

                // Fills EmpCode on each block it can match. An empty EmpCode marks a row that
                // Import will skip.
                MatchEmployees(_parsed);

                int matched   = _parsed.Count(b => b.EmpCode.Length > 0);
                int unmatched = _parsed.Count - matched;
                // Counts only the working-status cells of matched employees, since only those can
                // be written.
                int filled    = _parsed.Where(b => b.EmpCode.Length > 0).Sum(b => b.Work.Count);
                Log(_language == 0 ? $"قُرئ {_parsed.Count} موظفاً من الملف." : $"Read {_parsed.Count} employee(s).");
                Log(_language == 0 ? $"طوبق: {matched}   ·   لم يُطابَق: {unmatched}" : $"Matched: {matched}   ·   Unmatched: {unmatched}");
                Log(_language == 0 ? $"خلايا أيام بها قيمة: {filled}" : $"Day cells with a value: {filled}");

                var rows = _parsed.Where(b => b.EmpCode.Length > 0).ToList();
                // Overtime totals also cover matched employees only. normN and holN count
                // employees with at least one day of each kind.
                double normOt = rows.Sum(b => b.OtNormal.Values.Sum());
                double holOt  = rows.Sum(b => b.OtHoliday.Values.Sum());
                int    normN  = rows.Count(b => b.OtNormal.Count > 0);
                int    holN   = rows.Count(b => b.OtHoliday.Count > 0);
                Log(_language == 0
                    ? $"الإضافى العادى: {normOt.ToString("0.##", Inv)} ساعة لـ {normN} موظفاً   ·   إضافى الجمعة/العطلات: {holOt.ToString("0.##", Inv)} ساعة لـ {holN} موظفاً"
                    : $"Normal OT: {normOt.ToString("0.##", Inv)} h for {normN} employee(s)   ·   Friday/holiday OT: {holOt.ToString("0.##", Inv)} h for {holN} employee(s)");
                // Zero total overtime usually means the OT rows' DETAILS labels were not
                // recognised, so the hint names the exact labels.
                if (normOt + holOt == 0)
                    Log(_language == 0
                        ? "   ⚠️ لم يُقرأ أى إضافى من الملف. إن كان فيه إضافى فتأكد أن سطريه مكتوبان فى عمود DETAILS: «NORMAL OT» و«FRIDAY / HOLIDAY OT»."
                        : "   ⚠️ No overtime was read from the file. If it has overtime, make sure its rows say 'NORMAL OT' and 'FRIDAY / HOLIDAY OT' in the DETAILS column.");

                // Parse notes are printed after the totals, followed by one line per unmatched
                // block with its sheet row and code.
                foreach (var n in _parseNotes) Log(n);
                foreach (var b in _parsed.Where(b => b.EmpCode.Length == 0))
                    Log(_language == 0
                        ? $"   ⚠️ سطر {b.SheetRow}: كود «{b.EeNo}» ({b.Name}) غير موجود — سيُتخطّى"
                        : $"   ⚠️ row {b.SheetRow}: code '{b.EeNo}' ({b.Name}) not found — will be skipped");

                Log("");
                Log(chkReplaceSheet.IsChecked == true
                    ? (_language == 0
                        ? "ملاحظة: خيار الاستبدال مفعَّل — عند الضغط على «استيراد» يُحذف ما استُورد سابقاً من كشف لهذا الشهر ثم يُكتب الملف. البصمة والإدخال اليدوي لا تُمسّ."
                        : "Note: replace option is ON — pressing Import removes what was previously imported from a sheet for this month, then writes this file. Fingerprint and manual entries are kept.")
                    : (_language == 0
                        ? "ملاحظة: الاستيراد يملأ الأيام الفارغة فقط ولا يدهس أى يوم له سجل قائم. لإعادة رفع كشف مصحَّح فعّل خيار الاستبدال."
                        : "Note: import fills empty days only; existing records are never overwritten. To re-upload a corrected sheet, tick the replace option."));
                Log(_language == 0
                    ? "👉 لم يُكتب شيء بعد — اضغط «استيراد» للتنفيذ."
                    : "👉 Nothing has been written yet — press Import to apply.");
                // Import is enabled when at least one employee matched. ResolveApproval can still
                // disable it again (Pending) or relabel it for sending.
                btnImport.IsEnabled = matched > 0;
                ResolveApproval(matched);
                Status(_language == 0 ? "✅ انتهى الفحص" : "✅ Check complete", true);
            }
            catch (Exception ex) { Log("❌ " + ex.Message); Status(ex.Message, false); }
        }

        // ────────── ساعات الإضافى: «2» أو «1.5» أو «1,5» أو «1:30» ──────────
        private static bool TryOtHours(string v, out double h)
        {
            // Accepts a decimal with either separator, or h:mm. For example, "1,5" becomes 1.5,
            // and "1:30" becomes 1 + 30/60 = 1.5. "1:75" fails because minutes must be 0–59.
            // NumberStyles.Float allows a sign, so "-2" succeeds, and the caller drops values of 0
            // or less.
            h = 0;
            v = v.Trim();
            if (double.TryParse(v.Replace(',', '.'), NumberStyles.Float, Inv, out h)) return true;
            var parts = v.Split(':');
            if (parts.Length == 2 && int.TryParse(parts[0], out int hh) && int.TryParse(parts[1], out int mm)
                && mm >= 0 && mm < 60)
            { h = hh + mm / 60.0; return true; }
            return false;
        }

        /// <summary>
        /// يقرأ ملف الكشف. عمود DETAILS هو المرساة — ما قبله يُقرأ بترويسته،
        /// والأعمدة التى على يمينه هى الأيام. يعود null وفيه err عند تعذّر القراءة.
        /// </summary>
        private List<EmpBlock> ParseFile(string path, out string err)
        {
            // Notes and seen labels are reset so warnings reflect only this file.
            err = "";
            _parseNotes.Clear();
            _unknownOtLabels.Clear();
            // Opened read-only. Only the first sheet in the workbook is read.
            using var doc = SpreadsheetDocument.Open(path, false);
            var wb  = doc.WorkbookPart;
            var sst = wb?.SharedStringTablePart?.SharedStringTable;
            var sheet = wb?.Workbook.Descendants<Sheet>().FirstOrDefault();
            // A workbook without a sheet, or whose sheet has no relationship id, is reported as
            // invalid rather than throwing.
            if (sheet == null || sheet.Id?.Value == null)
            { err = _language == 0 ? "ملف غير صالح" : "Invalid file"; return null; }

            var part = (WorksheetPart)wb.GetPartById(sheet.Id.Value);
            var rows = part.Worksheet.Descendants<Row>().ToList();

            // ── تحديد الأعمدة من الترويسة: DETAILS مرساةٌ، وما عن يمينه هو الأيام ──
            int hdrIdx = -1, colDetails = -1, colNo = 1, colName = 3;
            var dayCols = new Dictionary<int, int>();   // عمود الورقة → رقم اليوم

            // Scans at most the first 40 rows for a cell reading DETAILS. The first row that has
            // one is the header row, and the scan stops there.
            for (int ri = 0; ri < rows.Count && ri < 40; ri++)
            {
                var map = BuildCellMap(rows[ri]);
                foreach (var kv in map)
                    if (GetCellValue(kv.Value, sst).Trim().Equals("DETAILS", StringComparison.OrdinalIgnoreCase))
                    { colDetails = kv.Key; break; }
                if (colDetails < 0) continue;

                hdrIdx = ri;
                foreach (var kv in map)
                {
                    var t = GetCellValue(kv.Value, sst).Trim().ToUpperInvariant();
                    // EE NO and NAME headers count only to the left of DETAILS. When none is
                    // found, the defaults 1 and 3 (zero-based B and D) match the template's
                    // layout.
                    if (kv.Key < colDetails && t.StartsWith("EE NO")) colNo = kv.Key;
                    else if (kv.Key < colDetails && t.Contains("NAME")) colName = kv.Key;
                }

                // أرقام الأيام: خلايا تحوى 1..31 وتقع على يمين DETAILS
                for (int rr = ri; rr < rows.Count && rr <= ri + 1; rr++)
                {
                    var m2 = BuildCellMap(rows[rr]);
                    foreach (var kv in m2)
                    {
                        if (kv.Key <= colDetails) continue;
                        if (int.TryParse(GetCellValue(kv.Value, sst).Trim(), NumberStyles.Integer, Inv, out int day)
                            && day >= 1 && day <= 31
                            && !dayCols.ContainsValue(day))
                            dayCols[kv.Key] = day;
                    }
                    if (dayCols.Count > 0) break;
                }
                // Only the first header row found is used.
                break;
            }

            // Both checks must pass before blocks are read. A missing header and missing day
            // numbers each have their own message.
            if (hdrIdx < 0) { err = _language == 0 ? "لم يُعثر على رأس الأعمدة (عمود DETAILS)" : "Header row not found (DETAILS column)"; return null; }
            if (dayCols.Count == 0) { err = _language == 0 ? "لم يُعثر على أعمدة الأيام" : "Day columns not found"; return null; }

            // Matches the first header cell starting with REMARK, in any case. At -1 no remarks
            // are read.
            int colRemark = -1;
            {
                var hdrMap = BuildCellMap(rows[hdrIdx]);
                foreach (var kv in hdrMap)
                    if (GetCellValue(kv.Value, sst).Trim().StartsWith("REMARK", StringComparison.OrdinalIgnoreCase))
                    { colRemark = kv.Key; break; }
            }

            // ── كتل الموظفين: ثلاثة أسطر، أولها يحمل كود الموظف ──
            var blocks = new List<EmpBlock>();
            // The latest WORKING STATUS block. OT rows attach to it, so OT rows that come before
            // any working row are ignored.
            EmpBlock cur = null;
            int dataStart = hdrIdx + 1;

            for (int ri = dataStart; ri < rows.Count; ri++)
            {
                var map = BuildCellMap(rows[ri]);
                // d is the DETAILS label of the row and decides its kind. no is the
                // employee-number cell, used only on working rows.
                string d  = map.TryGetValue(colDetails, out var dc) ? GetCellValue(dc, sst).Trim() : "";
                string no = map.TryGetValue(colNo, out var nc) ? GetCellValue(nc, sst).Trim() : "";

                // The legend marks the end of the data, so anything below it is never read.
                if (d.Equals("LEGEND:", StringComparison.OrdinalIgnoreCase)) break;

                bool isWork  = d.Equals("WORKING STATUS", StringComparison.OrdinalIgnoreCase);
                bool isNorm  = d.Equals("NORMAL OT", StringComparison.OrdinalIgnoreCase);
                // The holiday label is compared with spaces removed, so "FRIDAY/HOLIDAY OT" and
                // "FRIDAY / HOLIDAY OT" both match. NORMAL OT must match exactly apart from case.
                bool isHol   = d.Replace(" ", "").Equals("FRIDAY/HOLIDAYOT", StringComparison.OrdinalIgnoreCase);
                if (isWork)
                {
                    // SheetRow is the row's RowIndex, or 0 when that is absent. It is used in the
                    // unmatched-code warnings.
                    cur = new EmpBlock
                    {
                        SheetRow = (int)(rows[ri].RowIndex?.Value ?? 0),
                        EeNo  = no,
                        Name  = map.TryGetValue(colName, out var nm2) ? GetCellValue(nm2, sst).Trim() : "",
                        Remarks = colRemark >= 0 && map.TryGetValue(colRemark, out var rc) ? GetCellValue(rc, sst).Trim() : ""
                    };

                    // Only non-empty day cells are kept, keyed by day number, as raw text. Apply
                    // interprets them later through Interpret.
                    foreach (var kv in dayCols)
                        if (map.TryGetValue(kv.Key, out var cell))
                        {
                            string v = GetCellValue(cell, sst).Trim();
                            if (v.Length > 0) cur.Work[kv.Value] = v;
                        }
                    blocks.Add(cur);
                    continue;
                }

                // Overtime cells are parsed now. Values of 0 or less are dropped, and unreadable
                // ones become notes. A second row of the same kind under one employee overwrites
                // matching days.
                if ((isNorm || isHol) && cur != null)
                {
                    var bag = isNorm ? cur.OtNormal : cur.OtHoliday;
                    foreach (var kv in dayCols)
                    {
                        if (!map.TryGetValue(kv.Key, out var cell)) continue;
                        string v = GetCellValue(cell, sst).Trim();
                        if (v.Length == 0) continue;
                        if (TryOtHours(v, out var h))
                        {
                            if (h > 0) bag[kv.Value] = h;
                        }
                        else
                        {
                            _parseNotes.Add(_language == 0
                                ? $"   ⚠️ سطر {rows[ri].RowIndex?.Value}: قيمة إضافى غير مفهومة «{v}» يوم {kv.Value} ({cur.Name}) — تُخطّيت"
                                : $"   ⚠️ row {rows[ri].RowIndex?.Value}: unreadable overtime value '{v}' on day {kv.Value} ({cur.Name}) — skipped");
                        }
                    }
                    // A row that falls through here with a non-empty label that looks like
                    // overtime (OT, O.T or OVERTIME as a word) is noted once, and its values are
                    // ignored. Rows with an empty label are skipped without notice.
                    continue;
                }

                // سطر بخلية DETAILS بنص غير مألوف يشبه الإضافى — يُنبَّه عليه مرة واحدة
                if (cur != null && d.Length > 0
                    && !isWork && !d.Equals("DETAILS", StringComparison.OrdinalIgnoreCase)
                    && Regex.IsMatch(d, @"\bO\.?T\b|OVERTIME", RegexOptions.IgnoreCase)
                    && _unknownOtLabels.Add(d))
                    _parseNotes.Add(_language == 0
                        ? $"   ⚠️ سطر {rows[ri].RowIndex?.Value}: «{d}» فى عمود DETAILS غير معروف — المعتمد «NORMAL OT» و«FRIDAY / HOLIDAY OT»؛ لم يُقرأ"
                        : $"   ⚠️ row {rows[ri].RowIndex?.Value}: '{d}' in DETAILS is not recognised — expected 'NORMAL OT' / 'FRIDAY / HOLIDAY OT'; not read");
            }

            // Blocks come back in sheet order with EmpCode still empty. Matching is a separate
            // step.
            return blocks;
        }

        /// <summary>
        /// Loads all non-deleted employees, then matches each block's number against ee_no first
        /// and emp_code second, ignoring case. When several employees share an ee_no, the first row
        /// returned wins. For example, "105" goes to the employee whose ee_no is 105; failing that,
        /// it goes to emp_code 105 if one exists. Blocks with a blank number stay unmatched.
        /// MatchNote records which column matched.
        /// </summary>
        private void MatchEmployees(List<EmpBlock> blocks)
        {
            var byEeNo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var byCode = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                "SELECT emp_code, ISNULL(ee_no,'') AS ee_no FROM employees WHERE ISNULL(is_deleted,0) = 0").Rows)
            {
                string code = Txt(r["emp_code"]), ee = Txt(r["ee_no"]);
                byCode.Add(code);
                if (ee.Length > 0 && !byEeNo.ContainsKey(ee)) byEeNo[ee] = code;
            }
            foreach (var b in blocks)
            {
                string key = b.EeNo.Trim();
                if (key.Length == 0) continue;
                if (byEeNo.TryGetValue(key, out var code))      { b.EmpCode = code; b.MatchNote = "ee_no"; }
                else if (byCode.Contains(key))                  { b.EmpCode = key;  b.MatchNote = "emp_code"; }
            }
        }

        // ═════════════════════════ 3. الاستيراد ═════════════════════════
        private void BtnImport_Click(object s, RoutedEventArgs e)
        {
            // If BlockCompanyWide returns true, the import is abandoned before any check.
            if (UserProjectScope.BlockCompanyWide(App.Language)) return;
            // Import works only on the result of the latest Check.
            if (_parsed == null) { Status(_language == 0 ? "شغّل «فحص» أولاً" : "Run 'Check' first", false); return; }
            var targets = _parsed.Where(b => b.EmpCode.Length > 0).ToList();
            if (targets.Count == 0)
            { Status(_language == 0 ? "لا يوجد موظف مطابق" : "No matched employee", false); return; }

            // In approval mode the content is only submitted, and nothing is written to
            // attendance.
            if (_sendForApproval)
            { SubmitForApproval(targets); return; }

            // When approval is required, writing is allowed only for content that matched an
            // Approved batch during Check.
            if (AttendanceSheetBatches.ApprovalRequired() && _approvedBatch.Length == 0)
            { Status(_language == 0 ? "هذا المحتوى غير معتمد — اضغط «فحص» ثم أرسله للاعتماد" : "This content is not approved — press Check, then send it for approval", false); return; }

            // Each mode shows its own confirmation, and declining it aborts before any database
            // work.
            bool replaceSheet = chkReplaceSheet.IsChecked == true;
            if (replaceSheet &&
                !msk_ask.Show(_language == 0
                    ? $"إعادة رفع كشف {Month:00}/{Year} لـ {targets.Count} موظفاً.\n\nسيُحذف كل ما استُورد سابقاً من كشف لهؤلاء الموظفين في هذا الشهر (الحضور والإضافي)، ثم يُكتب ما في الملف.\nسجلات البصمة والجوال والإدخال اليدوي لا تُمسّ، ولا الإضافي المرحَّل للرواتب.\n\nهل تريد المتابعة؟"
                    : $"Re-upload the {Month:00}/{Year} sheet for {targets.Count} employee(s).\n\nEverything previously imported from a sheet for these employees this month (attendance and overtime) will be removed, then the file will be written.\nFingerprint, mobile and manual-entry records are not touched, nor overtime already posted to payroll.\n\nContinue?"))
                return;

            if (!replaceSheet &&
                !msk_ask.Show(_language == 0
                    ? $"سيُستورد كشف {Month:00}/{Year} لـ {targets.Count} موظفاً.\n\nلن يُدهَس أى يوم له سجل حضور قائم — يُملأ الفارغ فقط.\nساعات الإضافى من الملف تحلّ محلّ ما هو مسجَّل لنفس اليوم، وتُعتمد مباشرةً.\n\nهل تريد المتابعة؟"
                    : $"Import {Month:00}/{Year} for {targets.Count} employee(s).\n\nExisting attendance days are never overwritten — empty days only.\nOvertime from the file replaces what is recorded for the same day, and is approved immediately.\n\nContinue?"))
                return;

            try
            {
                // The button is disabled while writing and re-enabled in finally, even when Apply
                // throws.
                btnImport.IsEnabled = false;
                txtLog.Clear();
                // Apply runs first because it sets Imported, and SaveSheetReference records a
                // batch only when something was written.
                Apply(targets, replaceSheet);
                SaveSheetReference(targets);
            }
            catch (Exception ex) { Log("❌ " + ex.Message); Status(ex.Message, false); }
            finally { btnImport.IsEnabled = true; }
        }

        /// <summary>
        /// Works in stages. It computes the month range and payroll-locked days, and snapshots the
        /// existing attendance and overtime days. In replace mode it removes earlier sheet imports.
        /// It then writes each employee's attendance and overtime, then remarks, and finally
        /// reports all deletions and inserts to the sync service and logs the counts.
        /// </summary>
        private void Apply(List<EmpBlock> targets, bool replaceSheet = false)
        {
            int    days  = DateTime.DaysInMonth(Year, Month);
            string first = new DateTime(Year, Month, 1).ToString("yyyy-MM-dd", Inv);
            string last  = new DateTime(Year, Month, days).ToString("yyyy-MM-dd", Inv);
            // The machine name is stored in the pc_nm column of each inserted row.
            string pc    = DatabaseHelper.SafeString(Environment.MachineName);

            // Cells that fall on locked days are never written. In replace mode the lock clauses
            // also keep rows on those days from being deleted.
            var locked = PayrollLock.LockedDays(new DateTime(Year, Month, 1), new DateTime(Year, Month, days));
            int skippedLocked = 0;

            // Builds a comma-separated list of quoted yyyy-MM-dd dates for a NOT IN clause. It is
            // empty when nothing is locked, and then no clause is added.
            string lockedIn = locked.Count == 0 ? "" :
                string.Join(",", locked.Select(x => "'" + x.ToString("yyyy-MM-dd", Inv) + "'"));
            string attLockClause = lockedIn.Length == 0 ? "" : " AND CAST(attendance_date AS DATE) NOT IN (" + lockedIn + ")";
            string otLockClause  = lockedIn.Length == 0 ? "" : " AND CAST(ot_date AS DATE) NOT IN ("        + lockedIn + ")";

            // ما هو موجود أصلاً
            var haveAtt = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // The keys take the form "emp|yyyy-MM-dd" for every employee in the month. VARCHAR(10)
            // with style 120 keeps just the date part. A day already in this set is never
            // overwritten.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $"SELECT emp_id, CONVERT(VARCHAR(10), attendance_date, 120) AS d FROM daily_attendance " +
                $"WHERE attendance_date BETWEEN '{first}' AND '{last}'").Rows)
                haveAtt.Add(Txt(r["emp_id"]) + "|" + Txt(r["d"]));

            // Uses "< next day" so overtime rows carrying a time on the last day are still
            // included.
            var haveOt = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $"SELECT emp_id, CONVERT(VARCHAR(10), ot_date, 120) AS d FROM overtime_entries " +
                $"WHERE ot_date >= '{first}' AND ot_date < DATEADD(DAY, 1, '{last}')").Rows)
                haveOt.Add(Txt(r["emp_id"]) + "|" + Txt(r["d"]));

            // Counters feed the summary log. replacedOt collects rows removed both by the replace
            // step and by the per-day overtime delete.
            int attN = 0, skipped = 0, badStatus = 0, otN = 0, replacedOt = 0, replacedAtt = 0;
            var addedAtt = new List<(string Emp, string Day)>();
            var addedOt  = new List<(string Emp, string Day, string Code)>();

            // ساعات العقد — لتقسيم الإضافى بين معتمد تلقائياً ومعلَّق بانتظار المدير
            var contract = ContractHours.Load();
            // These count the overtime rows written as Pending because they exceed the contract
            // hours, with their total hours.
            int otPend = 0;
            decimal otPendingHours = 0;

            // Deleted rows are collected here and reported to the sync service only after all
            // writes finish.
            var deletedOtEntries = new List<(string Emp, string Day, string Code)>();
            var deletedAttKeys   = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Replace mode deletes, per employee, only attendance rows whose manual_reason starts
            // with SHEET, and overtime rows whose reason starts with either language's import
            // text. Rows applied to payroll and rows on locked days are kept. OUTPUT returns the
            // deleted dates, so the file can refill those days. Pending rows carry a different
            // reason and are not matched here, but the per-day overtime delete below still removes
            // them for days the file lists.
            if (replaceSheet)
            {
                foreach (var b in targets)
                {
                    string e = DatabaseHelper.SafeString(b.EmpCode);
                    // أيام هذا المصدر فقط — ما استُورد من كشف سابق
                    var delAtt = DatabaseHelper.ExecuteQuery(
                        $@"
DECLARE @d TABLE (d DATE);
DELETE FROM daily_attendance
OUTPUT CAST(deleted.attendance_date AS DATE) INTO @d
 WHERE emp_id = N'{e}'
   AND attendance_date >= '{first}' AND attendance_date < DATEADD(DAY, 1, '{last}')
   AND ISNULL(manual_reason, N'') LIKE N'SHEET%'{attLockClause};
SELECT CONVERT(VARCHAR(10), d, 120) AS d FROM @d;");
                    foreach (DataRow r in delAtt.Rows)
                    {
                        // Dropping the key from haveAtt makes the day count as empty, so the
                        // file's value is written to it.
                        string k0 = b.EmpCode + "|" + Txt(r["d"]);
                        haveAtt.Remove(k0);
                        deletedAttKeys.Add(k0);
                        replacedAtt++;
                    }
                    // إضافى الكشف السابق بأى من لغتى السبب، ما لم يُرحَّل للرواتب
                    var delOt = DatabaseHelper.ExecuteQuery(
                        $@"
DECLARE @o TABLE (c NVARCHAR(20), d DATE);
DELETE FROM overtime_entries
OUTPUT deleted.ot_code, CAST(deleted.ot_date AS DATE) INTO @o
 WHERE emp_id = N'{e}'
   AND ot_date >= '{first}' AND ot_date < DATEADD(DAY, 1, '{last}')
   AND (ISNULL(reason, N'') LIKE N'استيراد كشف شهرى%' OR ISNULL(reason, N'') LIKE N'Monthly sheet import%')
   AND ISNULL(LOWER(CONVERT(VARCHAR(10), applied_to_payroll)), '0') NOT IN ('1','true'){otLockClause};
SELECT ISNULL(c, '') AS c, CONVERT(VARCHAR(10), d, 120) AS d FROM @o;");
                    foreach (DataRow r in delOt.Rows)
                    {
                        string ec = Txt(r["d"]), ch = Txt(r["c"]);
                        if (ch.Length > 0) deletedOtEntries.Add((b.EmpCode, ec, ch));
                        replacedOt++;
                    }
                }
                // The overtime snapshot is rebuilt after the deletions so that haveOt reflects
                // only the rows still present.
                haveOt.Clear();
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_id, CONVERT(VARCHAR(10), ot_date, 120) AS d FROM overtime_entries " +
                    $"WHERE ot_date >= '{first}' AND ot_date < DATEADD(DAY, 1, '{last}')").Rows)
                    haveOt.Add(Txt(r["emp_id"]) + "|" + Txt(r["d"]));
            }

            // الإضافى القائم ليوم ما يُحذف مرة واحدة فقط لكل موظف/يوم
            var otEntryDays = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Each matched employee is handled in full: attendance cells first, then both overtime
            // bags, then the remark.
            foreach (var b in targets)
            {
                // حضور
                foreach (var kv in b.Work)
                {
                    // A day outside the month, such as 31 in a 30-day month, is skipped without a
                    // count.
                    int day = kv.Key;
                    if (day < 1 || day > days) continue;
                    var date = new DateTime(Year, Month, day);
                    string ds = date.ToString("yyyy-MM-dd", Inv);
                    string k  = b.EmpCode + "|" + ds;

                    // The lock check comes before the existence check, so a locked day counts as
                    // skippedLocked even when it already has a record.
                    if (locked.Contains(new DateTime(Year, Month, day))) { skippedLocked++; continue; }
                    if (haveAtt.Contains(k)) { skipped++; continue; }

                    // Cells that Interpret rejects, such as text other than the five letters or
                    // hours above 24, are counted and skipped.
                    if (!Interpret(kv.Value, out double hours, out string status, out string sym))
                        { badStatus++; continue; }

                    // Gives "SHEET" for plain hours or "SHEET:<letter>", for example "SHEET:V".
                    // The SHEET prefix is what replace mode looks for next time.
                    string manualReason = sym.Length > 0 ? "SHEET:" + sym : "SHEET";

                    // Rows go in with is_manual = 1 and zero overtime, late and early minutes.
                    // Status is always one of Interpret's fixed values.
                    DatabaseHelper.ExecuteNonQuery(
                        $@"
INSERT INTO daily_attendance
    (emp_id, attendance_date, work_hours, overtime_hours, late_minutes, early_leave_minutes,
     status, is_manual, manual_reason, notes,
     company_id, created_by, created_date, Iding, pc_nm)
VALUES
    (N'{DatabaseHelper.SafeString(b.EmpCode)}', '{ds}', {hours.ToString(Inv)}, 0, 0, 0,
     N'{status}', 1, N'{manualReason}', N'{DatabaseHelper.SafeString(_language == 0 ? "استيراد كشف شهرى" : "Monthly sheet import")}',
     {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{pc}')");

                    // Marking the key keeps a later duplicate from inserting twice. Removing it
                    // from deletedAttKeys means a day deleted and rewritten is tracked only as an
                    // insert.
                    haveAtt.Add(k);
                    deletedAttKeys.Remove(k);
                    addedAtt.Add((b.EmpCode, ds));
                    attN++;
                }

                // إضافى (عادى وجمعة/عطلات)
                foreach (var (bag, type) in new[] { (b.OtNormal, "Normal"), (b.OtHoliday, "Holiday") })
                    foreach (var kv in bag)
                    {
                        // Normal and holiday hours go through the same steps, and type is stored
                        // as ot_type.
                        int day = kv.Key;
                        // Days outside the month and hours of 0 or less are skipped.
                        if (day < 1 || day > days || kv.Value <= 0) continue;
                        var date = new DateTime(Year, Month, day);
                        string ds = date.ToString("yyyy-MM-dd", Inv);
                        string k  = b.EmpCode + "|" + ds;

                        // Unlike attendance, existing overtime does not stop the write; the file's
                        // hours replace it.
                        if (locked.Contains(new DateTime(Year, Month, day))) { skippedLocked++; continue; }
                        // ملاحظة: لا نتخطّى عند وجود إضافى لهذا اليوم — الملف هو الحقيقة.

                        if (!otEntryDays.Contains(k))
                        {
                            // The old overtime for an employee and day is deleted only once.
                            // Without this, the holiday pass would delete the normal row that was
                            // just written for the same day.
                            otEntryDays.Add(k);
                            if (haveOt.Contains(k))
                            {
                                // Deletes every non-payroll overtime row of that employee and day,
                                // whatever wrote it. The deleted codes come back joined with
                                // commas by FOR XML PATH, for example "OT-00012,OT-00013".
                                var legacy = DatabaseHelper.ExecuteQuery($@"
DECLARE @del TABLE (c NVARCHAR(20));
DELETE FROM overtime_entries
OUTPUT deleted.ot_code INTO @del
 WHERE emp_id = N'{DatabaseHelper.SafeString(b.EmpCode)}'
   AND ot_date >= '{ds}' AND ot_date < DATEADD(DAY, 1, '{ds}')
   AND ISNULL(LOWER(CONVERT(VARCHAR(10), applied_to_payroll)), '0') NOT IN ('1','true');
SELECT ISNULL(STUFF((SELECT ',' + c FROM @del FOR XML PATH('')), 1, 1, ''), '') AS codes;");
                                string codes = legacy.Rows.Count > 0 ? Txt(legacy.Rows[0]["codes"]) : "";
                                // Each removed code counts as replaced and is kept for sync
                                // tracking.
                                foreach (string code in codes.Split(',', StringSplitOptions.RemoveEmptyEntries))
                                {
                                    replacedOt++;
                                    deletedOtEntries.Add((b.EmpCode, ds, code.Trim()));
                                }
                            }
                        }

                        // Hours are converted to decimal so the split against contract hours is
                        // exact.
                        decimal ms  = Convert.ToDecimal(kv.Value);
                        // A null cap means there is no limit and all hours are approved. With 5
                        // hours and a cap of 3, 3 are approved and 2 pending. With a cap of 6, all
                        // 5 are approved and the pending part is 0.
                        var approvedHours = contract.PreApprovedOt(b.EmpCode, new DateTime(Year, Month, day), type == "Holiday");
                        decimal approvedPart = approvedHours.HasValue
                            ? Math.Min(ms, approvedHours.Value) : ms;
                        decimal pendingPart = ms - approvedPart;
                        // Up to two rows per day and type result, one Approved and one Pending. A
                        // part of 0 or less is skipped.
                        foreach (var (otHours, approved) in new[] {
                            (approvedPart, true),
                            (pendingPart,  false) })
                        {
                            if (otHours <= 0) continue;
                            // Approved rows take the current user and time as approver. Pending
                            // rows leave both NULL.
                            string status0 = approved ? "N'Approved', " + App.UserCode + ", GETDATE()"
                                                      : "N'Pending', NULL, NULL";
                            // Approved reasons begin with the import text that replace mode
                            // matches later. The pending reason does not.
                            string reason0 = approved
                                ? approvedHours.HasValue
                                    ? (_language == 0
                                        ? $"استيراد كشف شهرى — ضمن الساعات المعتمدة ({contract.HoursFor(b.EmpCode, new DateTime(Year, Month, day)):0.##} س)"
                                        : $"Monthly sheet import — within contract hours ({contract.HoursFor(b.EmpCode, new DateTime(Year, Month, day)):0.##} h)")
                                    : (_language == 0
                                        ? "استيراد كشف شهرى — معتمد تلقائياً"
                                        : "Monthly sheet import — auto-approved")
                                : (_language == 0
                                    ? "تجاوز الساعات المعتمدة — بانتظار موافقة المدير"
                                    : "Above contract hours — awaiting manager approval");
                            // The new code is the highest numeric part of the existing OT- codes
                            // plus one, zero-padded to five digits, read under TABLOCKX and
                            // HOLDLOCK. For example, OT-00041 leads to OT-00042. The multiplier is
                            // 1, and the rate and amount are 0.
                            var otRow = DatabaseHelper.ExecuteQuery(
                                $@"
DECLARE @maxOT INT = ISNULL((SELECT MAX(TRY_CAST(REPLACE(ot_code,'OT-','') AS INT)) FROM overtime_entries WITH(TABLOCKX,HOLDLOCK)), 0);
DECLARE @otCode NVARCHAR(20) = CONCAT('OT-', RIGHT('00000' + CAST((@maxOT + 1) AS NVARCHAR), 5));
INSERT INTO overtime_entries
    (ot_code, emp_id, ot_date, total_hours, ot_type, multiplier, hourly_rate, ot_amount,
     status, approved_by, approval_date, reason, notes, company_id, created_by, created_date, Iding, pc_nm)
VALUES
    (@otCode, N'{DatabaseHelper.SafeString(b.EmpCode)}', '{ds}', {otHours.ToString(Inv)}, N'{type}', 1, 0, 0,
     {status0},
     N'{DatabaseHelper.SafeString(reason0)}',
     N'{DatabaseHelper.SafeString(_language == 0 ? "من ملف الكشف" : "From sheet file")}',
     {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{pc}');
SELECT @otCode AS ot_code;");
                            // The generated code is read back so the insert can be reported to the
                            // sync service.
                            string newOtCode = otRow.Rows.Count > 0 ? Txt(otRow.Rows[0]["ot_code"]) : "";
                            addedOt.Add((b.EmpCode, ds, newOtCode));
                            if (approved) otN++;
                            else { otPend++; otPendingHours += otHours; }
                        }
                        // Marks the day as having overtime now that rows were written for it.
                        haveOt.Add(k);
                    }

                // ملاحظة المراجعة
                if (b.Remarks.Length > 0)
                    SaveRemark(b.EmpCode, b.Remarks);
            }

            // Sync changes are reported only after all database work: attendance deletions, then
            // attendance inserts, then overtime deletions, then overtime inserts. Attendance keys
            // are split back into employee and date.
            foreach (var k in deletedAttKeys)
            {
                var t = k.Split('|');
                if (t.Length == 2)
                    _sync?.TrackDelete("daily_attendance", 0, new { emp_id = t[0], attendance_date = t[1] });
            }
            foreach (var (Emp, Day) in addedAtt)
                _sync?.TrackInsert("daily_attendance", 0, new { emp_id = Emp, attendance_date = Day });
            foreach (var (Emp, Day, Code) in deletedOtEntries)
                _sync?.TrackDelete("overtime_entries", 0, new { ot_code = Code, emp_id = Emp, ot_date = Day });
            foreach (var (Emp, Day, Code) in addedOt)
                _sync?.TrackInsert("overtime_entries", 0, new { ot_code = Code, emp_id = Emp, ot_date = Day });

            if (otN > 0)
                Log(_language == 0
                    ? $"✅ إضافى مكتوب: {otN} — معتمد ويدخل المرتبات مباشرةً"
                    : $"✅ Overtime rows written: {otN} — approved, goes straight to payroll");
            if (otPend > 0)
                Log(_language == 0
                    ? $"⏳ إضافى فوق الساعات المعتمدة: {otPend} سجل ({otPendingHours:0.##} ساعة) — معلَّق بانتظار موافقة المدير ولا يدخل المرتبات قبلها"
                    : $"⏳ Overtime above contract hours: {otPend} rows ({otPendingHours:0.##} h) — pending manager approval, excluded from payroll until approved");
            Log(_language == 0 ? $"✅ سجلات حضور مكتوبة: {attN}" : $"✅ Attendance rows written: {attN}");
            if (replaceSheet)
            {
                Log(_language == 0
                    ? $"♻️ أيام من كشف سابق حُذفت قبل الكتابة: {replacedAtt}"
                    : $"♻️ Days from a previous sheet import removed before writing: {replacedAtt}");
            }
            Log(_language == 0 ? $"⏭️ أيام لها سجل قائم فتُركت كما هى: {skipped}" : $"⏭️ Days already recorded, left untouched: {skipped}");
            if (skippedLocked > 0) Log(_language == 0 ? $"🔒 خانات فى فترة رواتب مقفلة لم تُكتب: {skippedLocked}" : $"🔒 Cells in a locked payroll period not written: {skippedLocked}");
            if (badStatus > 0) Log(_language == 0 ? $"⚠️ خلايا غير مفهومة تُخطّيت: {badStatus}" : $"⚠️ Unrecognised cells skipped: {badStatus}");
            if (replacedOt > 0) Log(_language == 0 ? $"♻️ صفوف إضافى قائمة استُبدلت بما فى الملف: {replacedOt}" : $"♻️ Existing overtime rows replaced from the file: {replacedOt}");
            Status(_language == 0 ? $"✅ تم — {attN} سجل حضور و{otN} إضافى" : $"✅ Done — {attN} attendance, {otN} overtime", true);
            // True when any attendance or overtime row was written, Pending ones included.
            // SaveSheetReference checks this.
            Imported = attN + otN + otPend > 0;
        }

        /// <summary>
        /// Drops unmatched blocks and copies each dictionary, so the batch objects do not share
        /// state with _parsed.
        /// </summary>
        private List<AttendanceSheetBatches.Emp> ToEmps(IEnumerable<EmpBlock> blocks)
            => blocks.Where(b => b.EmpCode.Length > 0)
                     .Select(b => new AttendanceSheetBatches.Emp
                     {
                         EmpCode = b.EmpCode, EeNo = b.EeNo, Name = b.Name,
                         Work = new Dictionary<int,string>(b.Work),
                         OtN  = new Dictionary<int,double>(b.OtNormal),
                         OtH  = new Dictionary<int,double>(b.OtHoliday)
                     })
                     .ToList();

        /// <summary>
        /// Scope lookups that fail give an empty scope text, so a batch can still be saved.
        /// </summary>
        private string ScopeText() { try { return ScopeNote(); } catch { return ""; } }

        /// <summary>
        /// Resets the approval state on every Check, then computes the content signature and file
        /// hash. If approval is not required, the normal Import stays. Otherwise it looks up a
        /// batch with the same signature. Approved allows import under that batch code, and Pending
        /// disables Import. Rejected, Imported or no batch switch the button to send-for-approval
        /// mode.
        /// </summary>
        private void ResolveApproval(int matched)
        {
            var ar = _language == 0;
            _approvedBatch     = "";
            _sendForApproval   = false;
            txtImportBtn.Text  = ar ? "⬆ استيراد" : "⬆ Import";
            if (_parsed == null || matched == 0) return;

            var emps = ToEmps(_parsed);
            _contentSig = AttendanceSheetBatches.ContentSig(Year, Month, emps);
            _fileHash   = AttendanceSheetBatches.FileHash(_filePath);

            if (!AttendanceSheetBatches.ApprovalRequired()) return;

            // row is null when no batch has this signature, and then st is empty and only the
            // generic approval notice follows.
            var row = AttendanceSheetBatches.FindBySig(Year, Month, _contentSig);
            var st  = row?["status"]?.ToString() ?? "";

            Log("");
            switch (st)
            {
                case "Approved":
                    _approvedBatch = row["batch_code"].ToString();
                    Log(ar ? $"✅ هذا المحتوى معتمد — كشف {_approvedBatch} · اعتمده {row["decided_by_name"]} فى {row["decided_at"]:yyyy-MM-dd HH:mm}"
                           : $"✅ This content is approved — sheet {_approvedBatch} · approved by {row["decided_by_name"]} on {row["decided_at"]:yyyy-MM-dd HH:mm}");
                    return;
                case "Pending":
                    btnImport.IsEnabled = false;
                    Log(ar ? $"⏳ هذا المحتوى بانتظار الاعتماد — كشف {row["batch_code"]} أُرسل فى {row["requested_at"]:yyyy-MM-dd HH:mm} من {row["requested_by_name"]}"
                           : $"⏳ This content is awaiting approval — sheet {row["batch_code"]} sent on {row["requested_at"]:yyyy-MM-dd HH:mm} by {row["requested_by_name"]}");
                    return;
                case "Rejected":
                    Log(ar ? $"❌ رُفض هذا المحتوى من قبل ({row["batch_code"]}) — السبب: {row["decision_note"]}. يمكن إرساله مرة أخرى بعد التصحيح."
                           : $"❌ This content was rejected before ({row["batch_code"]}) — reason: {row["decision_note"]}. It can be sent again after correction.");
                    break;
            }
            // Content already imported cannot be re-imported under its old approval; it falls
            // through to send-for-approval mode.
            if (st == "Imported")
                Log(ar ? $"ℹ️ هذا المحتوى استُورد من قبل ({row["batch_code"]}) — استيراده مرة أخرى يحتاج اعتماداً جديداً."
                       : $"ℹ️ This content was imported before ({row["batch_code"]}) — importing it again needs a new approval.");

            _sendForApproval = true;
            txtImportBtn.Text = ar ? "📨 إرسال للاعتماد" : "📨 Send for approval";
            Log(ar ? "🔒 الاستيراد يتطلب اعتماد مستخدم آخر (الإعدادات الإقليمية). اضغط «إرسال للاعتماد»؛ يراجعه المدير فى «مطابقة حضور البصمة»، وبعد اعتماده افتح الملف نفسه هنا واضغط «فحص» ثم «استيراد»."
                   : "🔒 Import requires approval by another user (Regional Settings). Press \"Send for approval\"; the manager reviews it in \"Punch Attendance Integrity\". Once approved, open the same file here, press Check, then Import.");
        }

        /// <summary>
        /// Asks for confirmation, then stores the matched content as a Pending batch. Nothing is
        /// written to attendance.
        /// </summary>
        private void SubmitForApproval(List<EmpBlock> targets)
        {
            var ar = _language == 0;
            if (!msk_ask.Show(ar
                    ? $"إرسال كشف {Month:00}/{Year} ({targets.Count} موظفاً) للاعتماد؟ لن يُكتب شيء فى الحضور حتى يعتمده مستخدم آخر."
                    : $"Send the {Month:00}/{Year} sheet ({targets.Count} employees) for approval? Nothing is written to attendance until another user approves it."))
                return;
            try
            {
                // The batch keeps the file name, hash, signature, the copied employee data, the
                // scope text and the sync service.
                var code = AttendanceSheetBatches.Create(Year, Month, Path.GetFileName(_filePath), _fileHash, _contentSig,
                    ToEmps(targets), "Pending", ScopeText(), _sync);
                Log(ar ? "📨 أُرسل للاعتماد — كود الكشف " + code : "📨 Sent for approval — sheet code " + code);
                btnImport.IsEnabled = false;
                // Send mode is left, and Import is disabled, so the same content cannot be
                // submitted twice from this window.
                _sendForApproval = false;
                Status(ar ? "📨 بانتظار الاعتماد (" + code + ")" : "📨 Awaiting approval (" + code + ")", true);
            }
            catch (Exception ex) { Log("❌ " + ex.Message); Status(ex.Message, false); }
        }

        /// <summary>
        /// Runs only when Apply wrote something. An approved batch is marked imported and
        /// forgotten, so a second import needs a new Check and approval. Otherwise a new batch is
        /// saved with status Imported as a reference. Failures here are only logged and do not undo
        /// the attendance already written.
        /// </summary>
        private void SaveSheetReference(List<EmpBlock> targets)
        {
            if (!Imported) return;
            try
            {
                if (_approvedBatch.Length > 0)
                {
                    AttendanceSheetBatches.MarkImported(_approvedBatch, _sync);
                    Log(_language == 0
                        ? "🔐 الكشف المعتمد " + _approvedBatch + " عُلِّم «مستورد»"
                        : "🔐 Approved sheet " + _approvedBatch + " marked imported");
                    _approvedBatch = "";
                }
                else
                {
                    // Computes the signature here if Check did not produce one.
                    if (_contentSig.Length == 0)
                        _contentSig = AttendanceSheetBatches.ContentSig(Year, Month, ToEmps(targets));
                    var code = AttendanceSheetBatches.Create(Year, Month,
                        Path.GetFileName(_filePath), _fileHash, _contentSig, ToEmps(targets),
                        "Imported", ScopeText(), _sync);
                    Log(_language == 0
                        ? "🔐 حُفظ الكشف مرجعاً ثابتاً — " + code
                        : "🔐 Sheet saved as a fixed reference — " + code);
                }
            }
            catch (Exception ex)
            {
                Log((_language == 0
                    ? "⚠️ تعذّر حفظ مرجع الكشف: " : "⚠️ Could not save the sheet reference: ") + ex.Message);
            }
        }

        /// <summary>
        /// Runs the same parsing and matching outside the import flow, on a window instance that is
        /// never shown. The constructor's year and month are today's, which ParseFile and
        /// MatchEmployees do not use. Unmatched blocks are dropped, and the window is closed in
        /// finally even when parsing throws.
        /// </summary>
        internal static List<AttendanceSheetBatches.Emp> ParseForCompare(string path, int language, out string err)
        {
            var w = new ImportAttendanceSheetWindow(DateTime.Today.Year, DateTime.Today.Month, language);
            try
            {
                var blocks = w.ParseFile(path, out err);
                if (blocks == null) return null;
                w.MatchEmployees(blocks);
                return w.ToEmps(blocks);
            }
            finally { try { w.Close(); } catch { } }
        }

        /// <summary>ما إذا استوردت النافذة شيئاً.</summary>
        public bool Imported { get; private set; }

        // ═════════════════════════ مساعدات ═════════════════════════
        internal static bool Interpret(string raw, out double hours, out string status, out string sym)
        {
            // Turns one working-status cell into hours, a status and a legend symbol. Numbers from
            // 0 to 24 give hours, with 0 meaning Absent and symbol A. The letters A, S, V, E and
            // T, in any case, give Absent or OnLeave. For example, "8" gives Present with 8 hours,
            // "s" gives OnLeave with S, and "25" or unknown text returns false.
            hours = 0; status = "Present"; sym = "";
            string u = (raw ?? "").Trim();
            if (u.Length == 0) return false;

            // NumberStyles.Any with the invariant culture accepts a sign, a currency symbol and
            // thousands separators as well as decimals.
            if (double.TryParse(u, NumberStyles.Any, Inv, out double h))
            {
                // ساعات العمل بين 0 و24
                if (h < 0 || h > 24) return false;

                hours  = h;
                status = h > 0 ? "Present" : "Absent";
                if (h == 0) sym = "A";
                return true;
            }

            // Letter cells carry no hours, so work_hours stays 0 for leave and absence.
            switch (u.ToUpperInvariant())
            {
                case "A": status = "Absent";   sym = "A"; return true;
                case "S": status = "OnLeave";  sym = "S"; return true;   // إجازة مرضية
                case "V": status = "OnLeave";  sym = "V"; return true;   // إجازة سنوية
                case "E": status = "OnLeave";  sym = "E"; return true;   // إجازة طارئة
                case "T": status = "OnLeave";  sym = "T"; return true;   // نقل
                default:  return false;                                  // نص غير مفهوم
            }
        }

        /// <summary>
        /// يحفظ أو يحدّث ملاحظة المراجعة لموظف بمفتاح ثابت (AR-YYYYMM-empcode)،
        /// مع is_overridden = 1.
        /// </summary>
        private void SaveRemark(string empCode, string text)
        {
            // Upserts one remark per employee and month, always with is_overridden = 1. Any error
            // is swallowed so a remark cannot stop the import.
            try
            {
                if (string.IsNullOrWhiteSpace(empCode)) return;
                // The key looks like AR-<year><two-digit month>-<employee code>. Keys longer than
                // 30 characters are cut to 30.
                var key = $"AR-{Year:D4}{Month:D2}-{empCode}";
                if (key.Length > 30) key = key.Substring(0, 30);
                var kSql = DatabaseHelper.SafeString(key);
                var eSql = DatabaseHelper.SafeString(empCode);
                var tSql = DatabaseHelper.SafeString(text);
                // An existing row with this key is updated in place, so a re-import replaces the
                // remark text rather than adding a second one.
                bool isNew = DatabaseHelper.ExecuteQuery(
                    "SELECT TOP 1 Id FROM attendance_remarks WHERE remark_code = N'" + kSql + "'").Rows.Count == 0;
                if (isNew)
                {
                    DatabaseHelper.ExecuteNonQuery(
                        $@"
INSERT INTO attendance_remarks (remark_code, emp_code, period_year, period_month, remark_text, is_overridden, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
VALUES (N'{kSql}', N'{eSql}', {Year}, {Month}, N'{tSql}', 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')");
                }
                else
                {
                    DatabaseHelper.ExecuteNonQuery(
                        $@"
UPDATE attendance_remarks
   SET remark_text = N'{tSql}', is_overridden = 1, modified_by = {App.UserCode}, modified_date = GETDATE()
 WHERE remark_code = N'{kSql}'");
                }
                // The same row object is passed as both old and new values when an update is
                // tracked.
                var row = new { remark_code = key, emp_code = empCode, period_year = Year,
                                period_month = Month, remark_text = text, is_overridden = true, is_deleted = false };
                if (isNew) _sync?.TrackInsert("attendance_remarks", 0, row);
                else _sync?.TrackUpdate("attendance_remarks", 0, row, row);
            }
            catch { }
        }

        // ═════════════════ مولّدات الخلايا ═════════════════
        private static string Txt(object v) => v is null || v == DBNull.Value ? "" : v.ToString()!.Trim();

        /// <summary>
        /// Writes inline text with CellValues.String, not the shared-string table. GetCellValue
        /// therefore returns it raw.
        /// </summary>
        private static Cell StrCell(string col, uint row, string v) => new Cell
        {
            CellReference = col + row,
            CellValue     = new CellValue(v ?? ""),
            DataType      = CellValues.String
        };

        /// <summary>
        /// Numbers are written in invariant form so the stored value always uses a dot.
        /// </summary>
        private static Cell NumCell(string col, uint row, double v) => new Cell
        {
            CellReference = col + row,
            CellValue     = new CellValue(v.ToString(Inv)),
            DataType      = CellValues.Number
        };

        /// <summary>
        /// Converts a 1-based column number to letters in bijective base 26. For example, 1 gives
        /// A, 26 gives Z, 27 gives AA, and 39 gives AM (38 % 26 = 12 → M, then 1 → A).
        /// </summary>
        private static string ColName(int n)
        {
            var name = new StringBuilder();
            while (n > 0)
            {
                int rem = (n - 1) % 26;
                name.Insert(0, (char)('A' + rem));
                n = (n - 1) / 26;
            }
            return name.ToString();
        }

        /// <summary>
        /// قيمة خلية خام: الأعداد من CellValue مباشرةً، والنصوص المشتركة من sst.
        /// </summary>
        private static string GetCellValue(Cell cell, SharedStringTable sst)
        {
            // Without a CellValue, the cell's inner text is returned, which covers inline-string
            // cells. A null cell gives an empty string.
            if (cell?.CellValue is null) return cell?.InnerText ?? "";
            var raw = cell.CellValue.InnerText;
            // Shared-string cells are resolved through the table. An index outside the table
            // returns the raw number text. Other values come back as stored, with no number or
            // date formatting applied.
            if (cell.DataType?.Value == CellValues.SharedString && sst != null &&
                int.TryParse(raw, out int idx) && idx >= 0 && idx < sst.ChildElements.Count)
                return sst.ChildElements[idx].InnerText;
            return raw;
        }

        /// <summary>
        /// Zero-based column from the reference's leading letters. "A5" gives 0 and "AM8" gives 38.
        /// A reference without letters gives -1.
        /// </summary>
        private static int ColLetterToIndex(string cellRef)
        {
            if (string.IsNullOrEmpty(cellRef)) return -1;
            int col = 0;
            foreach (char c in cellRef)
            {
                if (!char.IsLetter(c)) break;
                col = col * 26 + (char.ToUpper(c) - 'A' + 1);
            }
            return col - 1;
        }

        /// <summary>
        /// Keys cells by zero-based column. Cells without a usable reference are dropped, and when
        /// a column repeats the first cell is kept.
        /// </summary>
        private static Dictionary<int, Cell> BuildCellMap(Row row)
        {
            var map = new Dictionary<int, Cell>();
            foreach (var c in row.Elements<Cell>())
            {
                int ci = ColLetterToIndex(c.CellReference?.Value ?? "");
                if (ci >= 0 && !map.ContainsKey(ci)) map[ci] = c;
            }
            return map;
        }

        /// <summary>
        /// Scrolls to the end after each line so the newest message stays visible.
        /// </summary>
        private void Log(string t) { txtLog.AppendText(t + "\n"); logScroll.ScrollToEnd(); }

        /// <summary>
        /// ok colours the status green, otherwise red.
        /// </summary>
        private void Status(string msg, bool ok)
        {
            txtStatus.Text       = msg;
            txtStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#16A34A" : "#DC2626"));
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// For language 0 only the flow direction and title are set, and the other labels keep the
        /// texts from the window's markup.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0) { FlowDirection = FlowDirection.RightToLeft; Title = "استيراد كشف الحضور"; }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                Title = "Import Attendance Sheet";
                txtTitle.Text        = "Import monthly attendance sheet";
                txtSubtitle.Text     = "Same shape as the printed sheet: three lines per employee — working status, normal OT, Friday/holiday OT.";
                lblMonth.Text        = "Month:";
                lblYear.Text         = "Year:";
                txtTemplateBtn.Text  = "⬇ Download template";
                txtPickBtn.Text      = "📂 Choose file";
                lblFile.Text         = "No file selected";
                txtCheckBtn.Text     = "🔍 Check";
                txtImportBtn.Text    = "⬆ Import";
                lblReplaceSheet.Text = "Replace what was previously imported from a sheet for this month (to re-upload a corrected sheet) — fingerprint and manual-entry records are not touched";
                txtCloseBtn.Text     = "Close";
                txtStatus.Text       = "Ready";
            }
        }
    }

    public partial class ImportAttendanceSheetWindow
    {
        /// <summary>
        /// One block per WORKING STATUS row. The dictionaries are keyed by day number 1..31: Work
        /// holds raw cell text, and the OT dictionaries hold positive hours. An empty EmpCode means
        /// unmatched, and MatchNote records "ee_no" or "emp_code".
        /// </summary>
        private sealed class EmpBlock
        {
            public int SheetRow;
            public string EeNo = "";
            public string Name = "";
            public string EmpCode = "";
            public string MatchNote = "";
            public readonly Dictionary<int, string> Work = new Dictionary<int, string>();
            public readonly Dictionary<int, double> OtNormal = new Dictionary<int, double>();
            public readonly Dictionary<int, double> OtHoliday = new Dictionary<int, double>();
            public string Remarks = "";
        }
    }
}
