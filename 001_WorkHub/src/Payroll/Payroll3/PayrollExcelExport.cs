/*
 * Builds a protected Excel workbook and a database snapshot from the filtered payroll rows. Export
 * reads allowance splits from payslips, plus optional employee numbers and allowance setup, in
 * batches of up to 500 keys. It then picks an unused export code and builds one ExRow per input
 * row with rounded figures and a row signature, followed by a file signature over all rows.
 * WriteWorkbook writes the file first. SaveSnapshot then stores the same rows, and a failure there
 * is returned in Result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Work_Hub.Data;

namespace Work_Hub.Payroll.Payroll3;

/// <summary>
/// Exports the filtered Payroll 3 grid to a protected Excel workbook + a reference snapshot stored in the
/// system. Every row carries a fingerprint and the workbook carries a file fingerprint, so the figures can
/// later be compared against the snapshot.
/// </summary>
internal static class PayrollExcelExport
{
    /// <summary>
    /// Invariant culture keeps the decimal point and digits in setup text, metadata cells and
    /// timestamps the same on every machine locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// SnapshotSaved is false and SnapshotError holds the exception message when the database
    /// insert failed; by then the workbook has already been written.
    /// </summary>
    public sealed record Result(string ExportCode, int Rows, bool SnapshotSaved, string SnapshotError);

    /// <param name="ar">Arabic headers/title (RTL sheet) when the UI language is Arabic; English otherwise.</param>
    public static Result Export(string path, IReadOnlyList<PayrollRow> rows, int periodId, string periodTitle, string scopeTitle, bool ar, Work_Hub.Services.SyncService? sync)
    {
        // Read once so every row signature and the file signature in this export use the same
        // company id.
        int companyId = App.CompanyId;

        // ===================================== rows + setup (read-only) =====================================
        var slips = new Dictionary<int, DataRow>();
        // Rows with Id <= 0 are skipped here, so G later returns 0 for their allowance columns;
        // 1200 ids become IN lists of 500, 500 and 200.
        foreach (var chunk in Chunk(rows.Select(r => r.Id).Where(i => i > 0).ToList(), 500))
            foreach (DataRow d in DatabaseHelper.ExecuteQuery(
                "SELECT p.Id, ISNULL(p.housing_allowance,0) AS housing, ISNULL(p.transport_allowance,0) AS transport,\n" +
                "       ISNULL(p.phone_allowance,0) AS phone, ISNULL(p.other_allowances,0) AS other\n" +
                "  FROM payslips p WHERE p.Id IN (" + string.Join(",", chunk) + ")").Rows)
                slips[Convert.ToInt32(d["Id"])] = d;

        // Keyed by employee code, ignoring case; stays empty when the ee_no column is absent,
        // leaving Ee blank.
        var eeNo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Maps employee code to "name=amount suffix" entries, later joined with " | " into the
        // setup column.
        var setup = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        bool hasEe = false;
        // Any query error leaves hasEe false, so the ee_no lookup below is skipped rather than
        // failing the export.
        try { hasEe = DatabaseHelper.ExecuteQuery("SELECT TOP 1 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='ee_no'").Rows.Count > 0; }
        catch { /* no column */ }
        // Single quotes are doubled before Distinct, so each code can sit inside an SQL string
        // literal.
        foreach (var chunk in Chunk(rows.Select(r => r.emp_code.Replace("'", "''")).Distinct().ToList(), 500))
        {
            // Each code becomes an N'...' Unicode literal for the IN list.
            string codes = string.Join(",", chunk.Select(c => "N'" + c + "'"));
            if (hasEe)
                foreach (DataRow d in DatabaseHelper.ExecuteQuery("SELECT emp_code, ISNULL(ee_no,'') AS ee_no FROM employees WHERE emp_code IN (" + codes + ")").Rows)
                    eeNo[d["emp_code"]?.ToString()?.Trim() ?? ""] = d["ee_no"]?.ToString()?.Trim() ?? "";
            // Allowance setup — informational only (display fields)
            try
            {
                // Name follows the UI language, falls back to the other language, and falls back
                // to the type id as text when neither exists.
                string nameCol = ar ? "ISNULL(t.aname, t.ename)" : "ISNULL(t.ename, t.aname)";
                foreach (DataRow d in DatabaseHelper.ExecuteQuery(
                    $"SELECT ea.emp_id, ISNULL({nameCol}, CONVERT(NVARCHAR(10), ea.allowance_type_id)) AS nm, ISNULL(ea.amount,0) AS amt,\n" +
                    "       ISNULL(t.is_attendance_dependent, 1) AS att, ea.allowance_type_id\n  FROM employee_allowances ea\n" +
                    "  LEFT JOIN allowance_types t ON t.code = ea.allowance_type_id\n" +
                    " WHERE ea.emp_id IN (" + codes + ") AND ISNULL(ea.is_active,1) = 1 AND ISNULL(ea.is_deleted,0) = 0\n" +
                    " ORDER BY ea.emp_id, ea.allowance_type_id").Rows)
                {
                    string emp = d["emp_id"]?.ToString()?.Trim() ?? "";
                    // ISNULL defaults att to 1, so a type with no matching allowance_types row is
                    // tagged as attendance-dependent.
                    bool att = Convert.ToBoolean(d["att"]);
                    // Type id 1 gets no tag. An English type 3 with amount 250.50 and att 0 yields
                    // "name=250.5 [fixed]", because "0.##" drops trailing zeros.
                    string sufx = Convert.ToInt32(d["allowance_type_id"]) == 1 ? ""  // basic-like → surfaced as the salary
                        : att ? (ar ? " [حضور]" : " [att]") : (ar ? " [ثابت]" : " [fixed]");
                    // Creates the list the first time an employee appears; entries keep the
                    // query's type-id order.
                    if (!setup.TryGetValue(emp, out var l)) setup[emp] = l = new List<string>();
                    l.Add($"{d["nm"]}={Convert.ToDecimal(d["amt"]).ToString("0.##", Inv)}{sufx}");
                }
            }
            catch { /* setup is decorative */ }
        }

        // ================================ export header + snapshot rows (the reference) ================================
        string eCode;
        // The code is EXP-yyMMdd-HHmm followed by two hex digits from 0–255, so at most 256 codes
        // exist per minute.
        var rnd = new Random();
        // The loop repeats until Exists finds no stored export with this code; Exists also returns
        // false when its query fails, which ends the loop.
        do { eCode = "EXP-" + DateTime.Now.ToString("yyMMdd") + "-" + DateTime.Now.ToString("HHmm") + "-" + rnd.Next(256).ToString("X2"); }
        while (Exists(eCode));

        var export = new List<ExRow>();
        // Export rows keep the input order; only the file signature below re-sorts them.
        foreach (var r in rows)
        {
            // s is null when no payslip matched the id, and G then returns 0 for every allowance
            // column.
            slips.TryGetValue(r.Id, out DataRow? s);
            decimal G(string c) => s == null ? 0m : Convert.ToDecimal(s[c]);
            // working_days of zero or less is treated as 30.
            int days = r.working_days > 0 ? r.working_days : 30;
            // Example: basic 3000, days 30 and actual 25 give 3000*30/25 = 3600. When actual days
            // is 0 or less the value is 0, which avoids division by zero.
            decimal salaryDay = r.actual_working_days > 0 ? r.basic_salary * days / r.actual_working_days : 0m;
            // Position matters: the workbook headers, the snapshot columns and the "net" lookup in
            // SaveSnapshot all index V by the order of PayrollExportSchema.Numeric. Each value is
            // rounded to 2 places away from zero, so 2.345 becomes 2.35.
            var v = new[] {
                salaryDay, r.absent_days, r.leave_days, r.actual_working_days, r.basic_salary,
                G("housing"), G("transport"), G("phone"), G("other"), r.total_allowances,
                r.overtime_hours, r.overtime_amount, r.bonus_amount, r.gross_salary,
                r.total_deductions, r.loan_deduction, r.advance_deduction, r.penalty_deduction, r.net_salary,
                r.absence_deduction
            }.Select(x => Math.Round(x, 2, MidpointRounding.AwayFromZero)).ToArray();
            // Ee and Setup fall back to empty strings when the lookups found nothing for the code.
            var er = new ExRow {
                Code = r.emp_code,
                Ee = eeNo.TryGetValue(r.emp_code, out var ee) ? ee : "",
                Name = r.emp_name,
                Dept = r.dept_name,
                Company = r.subsidiary_name,
                Setup = setup.TryGetValue(r.emp_code, out var st) ? string.Join(" | ", st) : "",
                V = v
            };
            // The signature is taken over the rounded values, so the workbook, the snapshot and
            // the signature all see identical figures.
            er.Sig = PayrollExportSchema.RowSig(companyId, eCode, er.Code, er.V);
            export.Add(er);
        }
        // Row signatures are ordered by code, ignoring case, so the file signature does not depend
        // on the grid's sort order.
        string fileSig = PayrollExportSchema.FileSig(companyId, eCode, export.OrderBy(r => r.Code, StringComparer.OrdinalIgnoreCase).Select(r => r.Sig));

        // An exception here propagates, and no snapshot or activity entry is written for this
        // export code.
        WriteWorkbook(path, export, eCode, fileSig, companyId, periodTitle, scopeTitle, ar);

        // ===================================== snapshot (DB) — after the file is written =====================================
        bool saved = true;
        string snapError = "";
        // The file name alone, without its directory, is stored with the snapshot.
        try { SaveSnapshot(eCode, periodId, periodTitle, scopeTitle, export, fileSig, Path.GetFileName(path), sync); }
        catch (Exception ex) { saved = false; snapError = ex.Message; }
        // A logging failure is ignored so it cannot change the result of an export that has
        // already been written.
        try { Work_Hub.Services.ActivityLog.Add("EXPORT", "payroll_exports", eCode, $"{periodTitle} · {scopeTitle} · {export.Count}", ""); }
        catch { /* history is best-effort */ }
        return new Result(eCode, export.Count, saved, snapError);
    }

    /// <summary>
    /// Returns true only when a payroll_exports row with this code exists; any query error counts
    /// as not found.
    /// </summary>
    private static bool Exists(string code)
    {
        try { return DatabaseHelper.ExecuteQuery("SELECT TOP 1 1 FROM payroll_exports WHERE export_code = N'" + code + "'").Rows.Count > 0; }
        catch { return false; }
    }

    /// <summary>
    /// One exported employee line, shared by the workbook writer and the snapshot writer.
    /// </summary>
    private sealed class ExRow
    {
        public string Code = "", Ee = "", Name = "", Dept = "", Company = "", Setup = "", Sig = "";
        /// <summary>
        /// The default array length matches Numeric; Export replaces it with the rounded values
        /// array.
        /// </summary>
        public decimal[] V = new decimal[PayrollExportSchema.Numeric.Length];
    }

    /// <summary>
    /// Inserts one payroll_exports header, then one payroll_export_rows record per row, each
    /// reported to sync when one is given.
    /// </summary>
    private static void SaveSnapshot(string code, int periodId, string periodTitle, string scope, List<ExRow> rows, string fileSig, string fileName, Work_Hub.Services.SyncService? sync)
    {
        // Maps null to empty and doubles single quotes for use inside N'...' literals.
        static string Q(string s) => (s ?? "").Replace("'", "''");
        // Sums the column whose Numeric key is "net"; this relies on V following Numeric's order.
        decimal totalNet = rows.Sum(r => r.V[Array.FindIndex(PayrollExportSchema.Numeric, f => f.Key == "net")]);
        string byName = Q(App.UserName ?? "");
        var now = DateTime.Now;

        DatabaseHelper.ExecuteNonQuery(
            $"INSERT INTO payroll_exports (export_code, pay_period_id, period_title, scope_title, row_count, total_net, file_name, file_sig,\n" +
            $"                             export_by, export_by_name, export_date, is_deleted, company_id, pc_nm)\n" +
            $"VALUES (N'{code}', {periodId}, N'{Q(periodTitle)}', N'{Q(scope)}', {rows.Count}, {PayrollExportSchema.Fmt(totalNet)}, N'{Q(fileName)}', N'{fileSig}',\n" +
            $"        {App.UserCode}, N'{byName}', '{now.ToString("yyyy-MM-dd HH:mm:ss", Inv)}', 0, {App.CompanyId}, N'{Q(Environment.MachineName)}')");
        // The header is tracked by its export code.
        sync?.TrackInsert("payroll_exports", 0, code);

        // Column names come from Numeric keys in the same order as r.V, so each value lands in its
        // own column.
        string cols = string.Join(", ", PayrollExportSchema.Numeric.Select(f => f.Key));
        foreach (var r in rows)
        {
            DatabaseHelper.ExecuteNonQuery(
                $"INSERT INTO payroll_export_rows (export_code, emp_code, ee_no, emp_name, dept_name, {cols}, row_sig, is_deleted, company_id)\n" +
                $"VALUES (N'{code}', N'{Q(r.Code)}', N'{Q(r.Ee)}', N'{Q(r.Name)}', N'{Q(r.Dept)}', {string.Join(", ", r.V.Select(PayrollExportSchema.Fmt))}, N'{r.Sig}', 0, {App.CompanyId})");
            // Each row is tracked by the composite key of export code and employee code.
            sync?.TrackInsert("payroll_export_rows", 0, new { export_code = code, emp_code = r.Code });
        }
    }

    // ============================================================= the workbook =============================================================

    private static void WriteWorkbook(string path, List<ExRow> rows, string exportCode, string fileSig, int companyId, string periodTitle, string scopeTitle, bool ar)
    {
        // Lead entries are pairs: Item1 is the Arabic header and Item2 the English one.
        string[] leadHdr = PayrollExportSchema.Lead.Select(h => ar ? h.Item1 : h.Item2).ToArray();
        string[] numHdr = PayrollExportSchema.Numeric.Select(f => PayrollExportSchema.Label(f, ar)).ToArray();

        // Sheet 1: PAYROLL (displayed). Sheet 2: WH_META (very hidden — export code + file fingerprint).
        string[] headers = leadHdr.Concat(numHdr).Concat(new[] { ar ? "تعريف البدلات" : "Allowance Setup", "WH_SIG" }).ToArray();
        int leadN = PayrollExportSchema.Lead.Length;
        int numN = PayrollExportSchema.Numeric.Length;
        int sigCol = headers.Length - 1;

        using var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
        var workbookPart = doc.AddWorkbookPart();
        workbookPart.Workbook = new Workbook();
        var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
        stylesPart.Stylesheet = BuildStyles();
        stylesPart.Stylesheet.Save();

        var wsPart = workbookPart.AddNewPart<WorksheetPart>();
        var sheetData = new SheetData();

        var ws = new Worksheet();
        var view = new SheetView { WorkbookViewId = 0 };
        if (ar) view.RightToLeft = true;
        // Freezes rows 1–3 (title, subtitle, headers) so they stay visible while the data scrolls.
        view.Append(new Pane { VerticalSplit = 3, TopLeftCell = "A4", ActivePane = PaneValues.BottomLeft, State = PaneStateValues.Frozen });
        ws.Append(new SheetViews(view));

        var columns = new Columns();
        for (uint ci = 1; ci <= headers.Length; ci++)
        {
            int i = (int)ci - 1;
            // Index 2 gets 34, indexes 3–4 get 24, the setup column (just before the signature)
            // gets 60, the last numeric column gets 18, and all others get 13.
            double w = i == 2 ? 34 : i == 3 || i == 4 ? 24 : i == sigCol - 1 ? 60 : i == leadN + numN - 1 ? 18 : 13;
            var col = new Column { Min = ci, Max = ci, Width = w, CustomWidth = true };
            if (i == sigCol) col.Hidden = true; // the fingerprint: not for human eyes
            columns.Append(col);
        }
        ws.Append(columns);
        // SpreadsheetML requires sheetViews, cols and sheetData in this order inside a worksheet.
        ws.Append(sheetData);

        sheetData.Append(new Row(
            Str("A1", (ar ? "مسير الرواتب — " : "Payroll — ") + periodTitle + " · " + scopeTitle + "  (" + rows.Count + " " + (ar ? "موظف)" : "employees)"), 1)
        ) { RowIndex = 1 });
        sheetData.Append(new Row(
            Str("A2", (ar ? "كود التصدير: " : "Export code: ") + exportCode + (ar ? " — نسخة مرجعية محفوظة فى البرنامج؛ أى تعديل على الأرقام يظهر فى تقرير المطابقة." : " — a reference copy is kept in the system; any change to the figures shows in the comparison report."), 5)
        ) { RowIndex = 2 });

        var hdr = new Row { RowIndex = 3 };
        // Header cells use style 1: bold, wrapped and filled.
        for (int i = 0; i < headers.Length; i++) hdr.Append(Str(Col(i) + "3", headers[i], 1));
        sheetData.Append(hdr);

        // Data starts on row 4, below the title, subtitle and header rows.
        uint r3 = 4;
        decimal[] sums = new decimal[numN];
        foreach (var er in rows)
        {
            var row = new Row { RowIndex = r3 };
            string[] lead = new[] { er.Code, er.Ee, er.Name, er.Dept, er.Company };
            // The loop reads leadN values from these five lead fields in Lead's order.
            for (int c = 0; c < leadN; c++) row.Append(Str(Col(c) + r3, lead[c], 0));
            // Day-count columns use style 3 and amounts use style 2; sums are kept for every
            // column.
            for (int c = 0; c < numN; c++) { row.Append(Num(Col(leadN + c) + r3, er.V[c], PayrollExportSchema.Numeric[c].IsDays ? 3u : 2u)); sums[c] += er.V[c]; }
            row.Append(Str(Col(leadN + numN) + r3, er.Setup, 0));
            row.Append(Str(Col(sigCol) + r3, er.Sig, 0));
            sheetData.Append(row);
            r3++;
        }

        var totRow = new Row { RowIndex = r3 };
        totRow.Append(Str("A" + r3, ar ? "الإجمالى" : "TOTAL", 1));
        // Day-count columns are left blank in the total row; amounts use the bold total style 4.
        for (int c = 0; c < numN; c++) if (!PayrollExportSchema.Numeric[c].IsDays) totRow.Append(Num(Col(leadN + c) + r3, sums[c], 4));
        sheetData.Append(totRow);

        // ---- protect the sheet and the workbook structure with a random password that is never kept ----
        string protPwd = Guid.NewGuid().ToString("N");
        // sheetProtection must follow sheetData in the worksheet element order, so it is inserted
        // right after it.
        ws.InsertAfter(new SheetProtection
        {
            Password = PayrollExportSchema.LegacyPasswordHash(protPwd),
            Sheet = true, Objects = true, Scenarios = true, SelectLockedCells = false, SelectUnlockedCells = false
        }, sheetData);

        wsPart.Worksheet = ws;

        // Key/value rows on column A/B carrying the export code, company, file signature and row
        // count.
        var wsMeta = workbookPart.AddNewPart<WorksheetPart>();
        var metaData = new SheetData();
        metaData.Append(new Row(Str("A1", "export_code", 0), Str("B1", exportCode, 0)) { RowIndex = 1 });
        metaData.Append(new Row(Str("A2", "company", 0), Str("B2", companyId.ToString(Inv), 0)) { RowIndex = 2 });
        metaData.Append(new Row(Str("A3", "file_sig", 0), Str("B3", fileSig, 0)) { RowIndex = 3 });
        metaData.Append(new Row(Str("A4", "rows", 0), Str("B4", rows.Count.ToString(Inv), 0)) { RowIndex = 4 });
        wsMeta.Worksheet = new Worksheet(metaData);

        var sheets = new Sheets();
        sheets.Append(new Sheet { Id = workbookPart.GetIdOfPart(wsPart), SheetId = 1, Name = "PAYROLL" });
        // A VeryHidden sheet cannot be unhidden from Excel's interface, and the structure lock
        // below also blocks unhiding.
        sheets.Append(new Sheet { Id = workbookPart.GetIdOfPart(wsMeta), SheetId = 2, Name = "WH_META",
            State = SheetStateValues.VeryHidden });
        workbookPart.Workbook.Append(
            // Locks the workbook structure: sheets cannot be added, removed, renamed, moved or unhidden in Excel.
            new WorkbookProtection { LockStructure = true, WorkbookPassword = PayrollExportSchema.LegacyPasswordHash(protPwd) },
            sheets);
        workbookPart.Workbook.Save();
    }

    /// <summary>
    /// The CellFormats order defines the style indexes 0–5 used by Str and Num. Custom number
    /// format ids start at 164 because lower ids are built in. The first two fills are the reserved
    /// None and Gray125 entries.
    /// </summary>
    private static Stylesheet BuildStyles()
    {
        return new Stylesheet(
            new NumberingFormats(new NumberingFormat { NumberFormatId = 164, FormatCode = "#,##0.00" }) { Count = 1 },
            new Fonts(new Font(new FontSize { Val = 11 }),
                      new Font(new Bold(), new FontSize { Val = 11 }),
                      new Font(new Italic(), new FontSize { Val = 10 }, new Color { Rgb = "FF64748B" })) { Count = 3 },
            new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }),
                      new Fill(new PatternFill { PatternType = PatternValues.Gray125 }),
                      new Fill(new PatternFill(new ForegroundColor { Rgb = "FFDBEAFE" }) { PatternType = PatternValues.Solid })) { Count = 3 },
            new Borders(new Border()) { Count = 1 },
            new CellFormats(
                new CellFormat(),                                                   // 0 text
                new CellFormat(new Alignment { WrapText = true, Vertical = VerticalAlignmentValues.Center }) { FontId = 1, FillId = 2, ApplyFont = true, ApplyFill = true, ApplyAlignment = true }, // 1 header
                new CellFormat { NumberFormatId = 164, ApplyNumberFormat = true },  // 2 number
                new CellFormat { NumberFormatId = 2, ApplyNumberFormat = true },    // 3 days (0.00)
                new CellFormat { NumberFormatId = 164, FontId = 1, FillId = 2, ApplyNumberFormat = true, ApplyFont = true, ApplyFill = true }, // 4 total
                new CellFormat { FontId = 2, ApplyFont = true })                    // 5 subtitle
            { Count = 6 });
    }

    /// <summary>
    /// Inline strings put the text in the cell itself, so no shared string table part is needed.
    /// </summary>
    private static Cell Str(string refc, string v, uint style) => new()
    {
        CellReference = refc, DataType = CellValues.InlineString, StyleIndex = style,
        InlineString = new InlineString(new Text(v ?? ""))
    };

    /// <summary>
    /// With no DataType the cell is numeric, and Fmt supplies the value text.
    /// </summary>
    private static Cell Num(string refc, decimal v, uint style) => new()
    {
        CellReference = refc, StyleIndex = style, CellValue = new CellValue(PayrollExportSchema.Fmt(v))
    };

    /// <summary>
    /// Zero-based index to column letters in bijective base 26: 0→A, 25→Z, and 26 is shifted to 27,
    /// giving m=0 'A', then i=1, m=0 'A', so "AA".
    /// </summary>
    internal static string Col(int i)
    {
        string s = "";
        i++;
        while (i > 0) { int m = (i - 1) % 26; s = (char)('A' + m) + s; i = (i - 1) / 26; }
        return s;
    }

    /// <summary>
    /// Yields consecutive slices of at most n items; the last may be shorter and an empty list
    /// yields none.
    /// </summary>
    private static IEnumerable<List<T>> Chunk<T>(List<T> src, int n)
    {
        for (int i = 0; i < src.Count; i += n) yield return src.GetRange(i, Math.Min(n, src.Count - i));
    }
}
