/*
 * Reads .xlsx workbooks into per-sheet grids of trimmed cell text, finds columns by normalised
 * header names, and turns cell text into dates, numbers, coordinates and SQL literal fragments.
 * Lookup names are resolved to numeric codes, and unknown names are inserted as new rows using
 * only the columns the table actually has. Each inserted row is then read back and handed to a
 * sync service. Table column sets are cached in shared state until ResetColumnCache clears them.
 * The helper also writes template workbooks made of a header row and optional sample rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Helpers;

/// <summary>
/// Bulk-import support: workbook reading, header matching, value parsing, lookups and sync.
/// </summary>
public static class ExcelImportHelper
{
    /// <summary>
    /// Invariant culture makes "." the decimal separator whatever the machine locale is.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // ------------------------------------------------------------------ workbook

    public sealed class SheetRows
    {
        public string Name = "";
        public List<string[]> Rows = new();          // Rows[0] is the header
        public string[] Header => Rows.Count > 0 ? Rows[0] : Array.Empty<string>();
    }

    /// <summary>
    /// Rows come only from row elements stored in the file, so rows the sheet never stored are
    /// absent and list positions need not match sheet row numbers. Each array is sized to the
    /// rightmost cell referenced in its row, and gaps are filled with "".
    /// </summary>
    public static List<SheetRows> ReadWorkbook(string path)
    {
        var sheets = new List<SheetRows>();
        using var doc = SpreadsheetDocument.Open(path, false);
        var wb = doc.WorkbookPart ?? throw new Exception("Invalid Excel file");
        var sst = wb.SharedStringTablePart?.SharedStringTable;

        foreach (var sheet in wb.Workbook.Descendants<Sheet>())
        {
            if (sheet.Id == null) continue;
            if (wb.GetPartById(sheet.Id!) is not WorksheetPart wsPart) continue;

            var data = new SheetRows { Name = sheet.Name?.Value ?? "" };
            foreach (var row in wsPart.Worksheet.Descendants<Row>())
            {
                var cells = new Dictionary<int, string>();
                int maxCol = -1;
                foreach (var c in row.Elements<Cell>())
                {
                    // A cell's position comes from its reference letters, so "C5" goes to index 2;
                    // a cell with no usable reference gets -1 and is dropped.
                    int idx = ColIndex(c.CellReference?.Value ?? "");
                    if (idx < 0) continue;
                    cells[idx] = CellText(c, sst);
                    if (idx > maxCol) maxCol = idx;
                }
                // A row with no placed cells leaves maxCol at -1 and yields an empty array, which
                // IsBlank treats as blank.
                var line = new string[Math.Max(0, maxCol + 1)];
                for (int i = 0; i < line.Length; i++) line[i] = cells.TryGetValue(i, out var v) ? v : "";
                data.Rows.Add(line);
            }
            sheets.Add(data);
        }
        return sheets;
    }

    /// <summary>
    /// Inline strings return their own text, and shared strings are looked up by index. Anything
    /// else returns the stored raw value, such as a date serial. A shared index past the table's
    /// end falls through to the index text itself.
    /// </summary>
    public static string CellText(Cell? c, SharedStringTable? sst)
    {
        if (c == null) return "";
        if (c.DataType?.Value == CellValues.InlineString) return (c.InlineString?.InnerText ?? "").Trim();
        if (c.CellValue == null) return "";
        string v = c.CellValue.InnerText;
        if (c.DataType?.Value == CellValues.SharedString && sst != null && int.TryParse(v, out var i))
            if (i < sst.ChildElements.Count) return sst.ChildElements[i].InnerText.Trim();
        return (v ?? "").Trim();
    }

    /// <summary>
    /// Letters are read as base 26 until the first non-letter: "A" gives 0 and "AB" gives
    /// (1*26+2)-1 = 27.
    /// </summary>
    private static int ColIndex(string cellRef)
    {
        int col = 0; bool any = false;
        foreach (char ch in cellRef)
        {
            if (!char.IsLetter(ch)) break;
            col = col * 26 + (char.ToUpperInvariant(ch) - 'A' + 1); any = true;
        }
        return any ? col - 1 : -1;
    }

    // ------------------------------------------------------------------ headers

    /// <summary>Lower-case, alnum only — so "Site code", "site_code" and "SiteCode" all match.</summary>
    public static string Key(string? h) => Regex.Replace((h ?? "").ToLowerInvariant(), @"[^\p{L}\p{N}]", "");

    /// <summary>First matching column among the given header candidates, or -1.</summary>
    public static int Col(string[] header, params string[] keyPrefixes)
    {
        // All candidates are tried for an exact key match before any prefix match, so an exact hit
        // on a later candidate beats a prefix hit on an earlier one. For example, the header "Site
        // code" has the key "sitecode", which the candidate "site" reaches only in the second
        // pass.
        var keys = header.Select(Key).ToArray();
        foreach (var want in keyPrefixes)
        {
            var k = Key(want);
            for (int i = 0; i < keys.Length; i++)
                if (keys[i] == k) return i;
        }
        foreach (var want in keyPrefixes)
        {
            var k = Key(want);
            for (int i = 0; i < keys.Length; i++)
                if (k.Length > 0 && keys[i].StartsWith(k)) return i;
        }
        return -1;
    }

    /// <summary>
    /// A negative index (Col's -1) or one past the row's end reads as "", so missing columns behave
    /// like blank cells.
    /// </summary>
    public static string Cell(string[] row, int idx)
        => idx >= 0 && idx < row.Length ? (row[idx] ?? "").Trim() : "";

    public static bool IsBlank(string[] row) => row.All(string.IsNullOrWhiteSpace);

    // ------------------------------------------------------------------ values

    /// <summary>Excel serial (45870.5) or real date → date part, else null.</summary>
    public static DateTime? Date(string v)
    {
        v = (v ?? "").Trim();
        if (v.Length == 0) return null;

        // Any number between 1000 and 100000 is always read as an OLE Automation serial rather
        // than as text; 45870.5 keeps only its date part.
        if (double.TryParse(v, NumberStyles.Float, Inv, out var d) && d > 1000 && d < 100000)
        {
            try { return DateTime.FromOADate(d).Date; } catch { /* fall through to text parsing */ }
        }

        // The formats are matched in array order, so an ambiguous "03/04/2024" becomes 3 April
        // through "dd/MM/yyyy". Only values like "04/25/2024", whose second field cannot be a
        // month, reach "MM/dd/yyyy".
        string[] fmts = { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss",
                          "dd/MM/yyyy", "d/M/yyyy", "dd-MM-yyyy", "d-M-yyyy", "dd.MM.yyyy",
                          "dd-MMM-yyyy", "d-MMM-yyyy", "dd MMM yyyy", "MM/dd/yyyy" };
        if (DateTime.TryParseExact(v, fmts, Inv, DateTimeStyles.None, out var exact)) return exact.Date;
        // Any other shape gets a free invariant parse, and the time part is dropped.
        if (DateTime.TryParse(v, Inv, DateTimeStyles.None, out var any)) return any.Date;
        return null;
    }

    /// <summary>
    /// The result is an ISO date in quotes or the bare word NULL, meant to be spliced into SQL
    /// text.
    /// </summary>
    public static string DateSql(DateTime? d) => d.HasValue ? "'" + d.Value.ToString("yyyy-MM-dd", Inv) + "'" : "NULL";

    /// <summary>
    /// An invariant decimal parse is tried first. "1,234.50" fails it, because thousands separators
    /// aren't allowed, and is then read as 1234.50 after the commas are stripped. Otherwise the
    /// first number in the text is used: "SAR 12.5" gives 12.5 and "10-20" gives 10.
    /// </summary>
    public static decimal? Num(string v)
    {
        v = (v ?? "").Trim();
        if (v.Length == 0) return null;
        if (decimal.TryParse(v, NumberStyles.Float, Inv, out var d)) return d;
        var m = Regex.Match(v.Replace(",", ""), @"-?\d+(\.\d+)?");
        return m.Success && decimal.TryParse(m.Value, NumberStyles.Float, Inv, out d) ? d : null;
    }

    /// <summary>
    /// Unlike DateSql, a missing value becomes 0 rather than NULL.
    /// </summary>
    public static string NumSql(decimal? v) => (v ?? 0).ToString(Inv);

    public static string S(string v) => DatabaseHelper.SafeString(v ?? "");

    /// <summary>Trim + clip, for NVARCHAR columns.</summary>
    public static string Cut(string v, int max)
    {
        // Whitespace runs collapse to single spaces before clipping, so max counts the normalised
        // text.
        v = Regex.Replace((v ?? "").Trim(), @"\s+", " ");
        return v.Length <= max ? v : v.Substring(0, max);
    }

    /// <summary>
    /// "lat,lng" buried inside a maps URL. Falls back to null pair — never represents (0,0).
    /// Common shapes: ...?q=24.7136,46.6753  /  ...@24.7136,46.6753,17z  /  ...ll=24.71,46.67
    /// </summary>
    public static (decimal? lat, decimal? lng) CoordsFromLink(string link)
    {
        if (string.IsNullOrWhiteSpace(link)) return (null, null);
        // Both parts need a decimal point: latitude has 1-2 integer digits and longitude 1-3. The
        // first match in the link wins, and text with no match returns two nulls.
        var m = Regex.Match(link,
            @"(?:[?&]q=|@|ll=|query=)(-?\d{1,2}\.\d+)\s*,\s*(-?\d{1,3}\.\d+)");
        if (!m.Success) return (null, null);
        return (decimal.Parse(m.Groups[1].Value, Inv), decimal.Parse(m.Groups[2].Value, Inv));
    }

    // ------------------------------------------------------------------ schema

    private static readonly Dictionary<string, HashSet<string>> _cols = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Results are cached per table name, ignoring case. When the query throws, an empty set is
    /// cached and stays until ResetColumnCache.
    /// </summary>
    public static HashSet<string> Columns(string table)
    {
        if (_cols.TryGetValue(table, out var set)) return set;
        set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $"SELECT name FROM sys.columns WHERE object_id = OBJECT_ID(N'{S(table)}')").Rows)
                set.Add(r[0]?.ToString() ?? "");
        }
        catch { /* table missing — caller checks */ }
        _cols[table] = set;
        return set;
    }

    /// <summary>
    /// Clearing the cache makes the next Columns call query sys.columns again.
    /// </summary>
    public static void ResetColumnCache() => _cols.Clear();

    // ------------------------------------------------------------------ lookups

    /// <summary>
    /// Resolve a name to its numeric `code`, inserting a new active/undeleted row when the
    /// name is unknown. Returns null only when the input is blank.
    /// </summary>
    public static int? ResolveOrCreateLookup(string table, string name, SyncService? sync, Action<string>? log = null)
    {
        // The name is normalised before matching, so surrounding and repeated spaces don't create
        // duplicates.
        name = Cut(name, 200);
        if (name.Length == 0) return null;
        string esc = S(name);
        var cols = Columns(table);
        bool hasDel = cols.Contains("is_deleted");

        // Soft-deleted rows are skipped only where the table has is_deleted; a deleted match
        // therefore leads to a new row.
        string del = hasDel ? " AND ISNULL(is_deleted,0) = 0" : "";
        // Either the Arabic-named or the English-named column may match, and among duplicates the
        // lowest code wins. A NULL or 0 code counts as not found.
        int found = DatabaseHelper.ExecuteScalar<int>(
            $"SELECT TOP 1 ISNULL(code,0) FROM {table} WHERE (aname = N'{esc}' OR ename = N'{esc}'){del} ORDER BY code");
        if (found > 0) return found;

        // New codes are MAX(code)+1, so an empty table starts at 1.
        int next = DatabaseHelper.ExecuteScalar<int>($"SELECT ISNULL(MAX(code),0) + 1 FROM {table}");
        if (next <= 0) next = 1;

        // Only insert columns that actually exist (schemas differ slightly per install).
        var candidates = new List<(string col, string val)>
        {
            ("code", next.ToString()),
            ("aname", "N'" + esc + "'"), ("ename", "N'" + esc + "'"),
            ("is_active", "1"), ("is_deleted", "0"),
            ("company_id", App.CompanyId.ToString()),
            ("created_by", App.UserCode.ToString()), ("created_date", "GETDATE()"),
            ("Iding", App.UserCode.ToString()), ("pc_nm", "N'" + S(Cut(Environment.MachineName, 35)) + "'"),
        };
        var use = candidates.Where(x => cols.Contains(x.col)).ToList();

        DatabaseHelper.ExecuteNonQuery(
            $"INSERT INTO {table} ({string.Join(",", use.Select(x => x.col))}) VALUES ({string.Join(",", use.Select(x => x.val))})");

        // Push the read-back row (not a hand-built one) so the column DEFAULTs are synced too.
        PushRow(sync, table, $"code = {next}", isNew: true,
            new Dictionary<string, object?> { ["code"] = next }, recordId: next);

        log?.Invoke($"   🆕 {table}: {name} (#{next})");
        return next;
    }

    public static void PushRow(SyncService? sync, string table, string where, bool isNew,
        Dictionary<string, object?> keys, int recordId = 0)
    {
        // Without a sync service nothing is read or tracked. Any failure is swallowed, so the
        // import itself carries on.
        if (sync == null) return;
        try
        {
            var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM {table} WHERE {where}");
            if (dt == null || dt.Rows.Count == 0) return;
            var row = dt.Rows[0];
            var data = new Dictionary<string, object?>();
            foreach (DataColumn col in dt.Columns)
            {
                var cn = col.ColumnName;
                // The Id, Iding and pc_nm columns are left out of the synced data; DBNull values
                // become null.
                if (cn.Equals("Id", StringComparison.OrdinalIgnoreCase) ||
                    cn.Equals("Iding", StringComparison.OrdinalIgnoreCase) ||
                    cn.Equals("pc_nm", StringComparison.OrdinalIgnoreCase)) continue;
                object? val = row[col] == DBNull.Value ? null : row[col];
                data[cn] = val;
            }
            // New rows are tracked as inserts, while existing rows are tracked as updates
            // identified by keys.
            if (isNew) sync.TrackInsert(table, recordId, data);
            else sync.TrackUpdate(table, recordId, keys, data);
        }
        catch { /* sync is best-effort */ }
    }

    // ------------------------------------------------------------------ template (write)

    public static void WriteTemplate(string path, IEnumerable<(string name, string[] header, List<string[]> sample)> sheets)
    {
        // Each tuple becomes one sheet with its header in row 1 and samples from row 2, and sheet
        // ids count up from 1. A single column definition sets a width of 24 across the header's
        // span.
        using var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
        var wb = doc.AddWorkbookPart();
        wb.Workbook = new Workbook();
        var sheetsEl = wb.Workbook.AppendChild(new Sheets());
        uint sheetId = 1;

        foreach (var (name, header, sample) in sheets)
        {
            var wsPart = wb.AddNewPart<WorksheetPart>();
            var sd = new SheetData();
            wsPart.Worksheet = new Worksheet(new Columns(new Column
            {
                Min = 1, Max = (uint)Math.Max(1, header.Length), Width = 24, CustomWidth = true
            }), sd);

            uint row = 1;
            var r = new Row { RowIndex = row++ };
            foreach (var h in header) r.Append(Txt(h));
            sd.Append(r);
            if (sample != null)
            {
                foreach (var s in sample)
                {
                    var line = new Row { RowIndex = row++ };
                    foreach (var v in s) line.Append(Txt(v));
                    sd.Append(line);
                }
            }

            sheetsEl.Append(new Sheet
            {
                Id = wb.GetIdOfPart(wsPart), SheetId = sheetId++, Name = name
            });
        }
        wb.Workbook.Save();
    }

    /// <summary>
    /// Values are written as literal string cells rather than shared strings, so every sample
    /// value, numbers included, is stored as text.
    /// </summary>
    private static Cell Txt(string v) => new() { CellValue = new CellValue(v ?? ""), DataType = CellValues.String };
}
