using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Work_Hub.Helpers;

namespace Work_Hub.Projects.Projects11;

/// <summary>
/// Reads a priced BOQ workbook (the tender sheet) into a <see cref="TenderSheet"/>: the header row is found by its
/// column titles (Arabic or English), section rows open a new section, footer rows give the sheet's own total,
/// discount and net. The sheet exported by the tender page reads back the same way.
/// </summary>
public static class TenderSheetParser
{
    /// <summary>
    /// Invariant culture keeps decimal points and thousands separators the same whatever the
    /// machine's regional settings are.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // column → accepted header keys (normalised: lower case, letters and digits only)
    static readonly (string col, string[] keys)[] Columns =
    {
        ("no", new[] { "no", "sn", "م", "مسلسل", "رقمالباب" }),
        ("section", new[] { "section", "bill", "الباب", "القسم" }),
        ("ref", new[] { "itemno", "item", "ref", "رقمالبند", "البند" }),
        ("drawing", new[] { "drawing", "dwg", "الرسم", "رقمالرسم" }),
        ("desc", new[] { "description", "desc", "الوصف", "البيان" }),
        ("unit", new[] { "unit", "uom", "الوحدة" }),
        ("qty", new[] { "quantity", "qty", "الكمية" }),
        ("rate", new[] { "unitrate", "rate", "unitprice", "سعرالوحدة", "الفئة", "السعر" }),
        ("total", new[] { "total", "amount", "الإجمالي", "الاجمالي", "المبلغ" }),
        ("lump", new[] { "lumpsum", "ls", "مقطوعية" }),
        ("est", new[] { "estcostunit", "estcost", "تكلفةتقديريةوحدة", "تكلفةتقديرية" }),
        ("spec", new[] { "specification", "spec", "المواصفات" }),
    };

    /// <summary>
    /// The text and the formula are stored apart so that a rate typed as arithmetic can keep its
    /// formula.
    /// </summary>
    sealed class CellData { public string Text = ""; public string Formula = ""; }

    /// <summary>
    /// Returns the first sheet that has a header row and at least one line, and ignores any sheets
    /// after it. Throws when no sheet qualifies. The arabic flag only picks the language of the
    /// messages.
    /// </summary>
    public static TenderSheet Parse(byte[] bytes, bool arabic)
    {
        string L(string ar, string en) => arabic ? ar : en;
        using var ms = new MemoryStream(bytes);
        using var doc = SpreadsheetDocument.Open(ms, false);
        var wb = doc.WorkbookPart ?? throw new Exception(L("ملف Excel غير صالح", "Invalid Excel file"));
        var sst = wb.SharedStringTablePart?.SharedStringTable;

        foreach (var sh in wb.Workbook.Descendants<Sheet>())
        {
            if (sh.Id == null || wb.GetPartById(sh.Id!) is not WorksheetPart ws) continue;
            var rows = ReadRows(ws, sst);
            // The header is the first row that maps a description column plus a quantity or rate
            // column. Rows above it are read as the title block.
            int hdr = rows.FindIndex(r => r.cells.Count > 0 && HeaderMap(r.cells) is var m && m.ContainsKey("desc") && (m.ContainsKey("qty") || m.ContainsKey("rate")));
            if (hdr < 0) continue;
            var sheet = new TenderSheet { SheetName = sh.Name?.Value ?? "" };
            ReadTitle(rows.Take(hdr), sheet);
            ReadLines(rows.Skip(hdr + 1), HeaderMap(rows[hdr].cells), sheet, L);
            // A sheet that has a header but gives no lines falls through to the next sheet.
            if (sheet.Lines.Count == 0) continue;
            return sheet;
        }
        throw new Exception(L("لم يُعثر على جدول بنود (عمود الوصف والكمية أو السعر) في الملف", "No BOQ table (description and quantity or rate columns) was found in the file"));
    }

    /// <summary>
    /// Empty rows are kept with an empty dictionary. A row with no index gets its position in the
    /// list plus one.
    /// </summary>
    static List<(int row, Dictionary<int, CellData> cells)> ReadRows(WorksheetPart ws, SharedStringTable sst)
    {
        var list = new List<(int, Dictionary<int, CellData>)>();
        foreach (var row in ws.Worksheet.Descendants<Row>())
        {
            var cells = new Dictionary<int, CellData>();
            int col = -1;
            foreach (var c in row.Elements<Cell>())
            {
                // a cell without a reference follows the one before it
                int at = ColIndex(c.CellReference?.Value ?? "");
                // Because col starts at -1, a first cell with no reference lands in column 0.
                col = at >= 0 ? at : col + 1;
                var d = new CellData { Text = ExcelImportHelper.CellText(c, sst), Formula = (c.CellFormula?.Text ?? "").Trim() };
                if (d.Text.Length > 0 || d.Formula.Length > 0) cells[col] = d;
            }
            list.Add(((int)(row.RowIndex?.Value ?? (uint)(list.Count + 1)), cells));
        }
        return list;
    }

    /// <summary>
    /// Turns the leading letters into a zero-based column in base 26: "A1" → 0, "Z3" → 25, "AB12" →
    /// 1*26+2-1 = 27. Returns -1 when the reference has no leading letters.
    /// </summary>
    static int ColIndex(string cellRef)
    {
        int col = 0; bool any = false;
        foreach (char ch in cellRef)
        {
            if (!char.IsLetter(ch)) break;
            col = col * 26 + (char.ToUpperInvariant(ch) - 'A' + 1); any = true;
        }
        return any ? col - 1 : -1;
    }

    /// <summary>
    /// Each column takes at most one cell and each cell serves at most one column. Within a pass,
    /// columns earlier in the list claim first.
    /// </summary>
    static Dictionary<string, int> HeaderMap(Dictionary<int, CellData> cells)
    {
        var map = new Dictionary<string, int>();
        // exact titles first, then titles that start with a key ("Unit Rate (QAR)")
        foreach (bool exact in new[] { true, false })
            foreach (var (col, keys) in Columns)
                foreach (var kv in cells.OrderBy(x => x.Key))
                {
                    // The order matters: "Unit Rate (QAR)" normalises to "unitrateqar", which also
                    // starts with "unit". It only reaches rate because an exact "Unit" cell
                    // already holds the unit column.
                    if (map.ContainsKey(col) || map.ContainsValue(kv.Key)) continue;
                    string k = ExcelImportHelper.Key(kv.Value.Text);
                    if (k.Length > 0 && keys.Any(x => exact ? k == x : k.StartsWith(x, StringComparison.Ordinal))) map[col] = kv.Key;
                }
        return map;
    }

    /// <summary>
    /// Only the first tender number and the first title are kept. The tender number is the
    /// non-empty cell right after its label.
    /// </summary>
    static void ReadTitle(IEnumerable<(int row, Dictionary<int, CellData> cells)> rows, TenderSheet sheet)
    {
        foreach (var (_, cells) in rows)
        {
            var texts = cells.OrderBy(x => x.Key).Select(x => x.Value.Text).Where(t => t.Length > 0).ToList();
            if (texts.Count == 0) continue;
            int i = texts.FindIndex(t => ExcelImportHelper.Key(t) is var k && (k.StartsWith("tenderno") || k.StartsWith("رقمالمناقصة")));
            if (i >= 0) { if (i + 1 < texts.Count && sheet.TenderNo.Length == 0) sheet.TenderNo = texts[i + 1]; }
            else if (sheet.Title.Length == 0) sheet.Title = texts[0];
        }
    }

    static void ReadLines(IEnumerable<(int row, Dictionary<int, CellData> cells)> rows, Dictionary<string, int> map,
        TenderSheet sheet, Func<string, string, string> L)
    {
        string Get(Dictionary<int, CellData> c, string col) => map.TryGetValue(col, out int i) && c.TryGetValue(i, out var d) ? d.Text : "";
        // Commas are stripped before parsing, so "1,250.5" → 1250.5. Text that is not a plain
        // number is tried as a formula. The result is null when neither works.
        decimal? Num(string t) => decimal.TryParse(t.Replace(",", ""), NumberStyles.Float, Inv, out var v) ? v : TenderFormula.TryEval(t);
        int sectionNo = 0; string section = "";

        foreach (var (row, cells) in rows)
        {
            if (cells.Count == 0) continue;
            string desc = Get(cells, "desc"), unit = Get(cells, "unit");
            decimal? qty = Num(Get(cells, "qty")), rate = Num(Get(cells, "rate")), total = Num(Get(cells, "total"));

            // footer: a text label ("Total", "Discount", "Net"), a value and no quantity
            string labelText = string.Join(" ", cells.OrderBy(x => x.Key).Select(x => x.Value.Text).Where(t => Num(t) == null));
            string label = ExcelImportHelper.Key(labelText);
            string word = labelText.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => ExcelImportHelper.Key(t)).LastOrDefault(k => k.Length > 0) ?? "";
            // A footer value may sit in the rate column when the total column is empty.
            decimal? footerValue = total ?? rate;
            // A footer-shaped row with an unknown last word goes on to be read as a section or a
            // line.
            if (qty == null && footerValue != null && label.Length > 0)
            {
                // The discount is kept positive whichever sign the sheet uses.
                if (word == "discount" || word == "الخصم") { sheet.Discount = Math.Abs(footerValue.Value); continue; }
                if (word == "net" || word == "الصافي") { sheet.SheetNet = footerValue; continue; }
                if (word.EndsWith("total") || word == "الإجمالي" || word == "الاجمالي") { sheet.SheetTotal = footerValue; continue; }
            }

            // a section: its own column, or a titled row with no numbers
            string sec = Get(cells, "section");
            // A section title row has no section cell, no numbers, no unit, and a description.
            // Each such row adds one to the section number.
            if (sec.Length == 0 && qty == null && rate == null && total == null && desc.Length > 0 && unit.Length == 0)
            {
                section = desc; sectionNo++;
                continue;
            }
            if (sec.Length > 0 && sec != section)
            {
                section = sec;
                // The "no" column gives the section number when it holds a positive integer;
                // otherwise the number is the previous one plus one. Repeating the same section
                // value does not renumber.
                sectionNo = int.TryParse(Get(cells, "no"), NumberStyles.Integer, Inv, out int n) && n > 0 ? n : sectionNo + 1;
            }
            // Rows with neither a description nor a quantity or rate are dropped.
            if (desc.Length == 0 && qty == null && rate == null) continue;

            var ln = new TenderLine
            {
                Row = row, SectionNo = Math.Max(1, sectionNo), Section = section,
                LineRef = Get(cells, "ref"), Drawing = Get(cells, "drawing"), Desc = desc, Spec = Get(cells, "spec"), Unit = unit,
                Qty = qty ?? 0, Rate = rate ?? 0, EstCost = Num(Get(cells, "est")) ?? 0
            };
            // a rate typed as arithmetic (=120*1.15) keeps its formula; formulas that point at cells keep the value only
            if (map.TryGetValue("rate", out int rc) && cells.TryGetValue(rc, out var rcell) && TenderFormula.IsFormula(rcell.Formula)
                && TenderFormula.TryEval(rcell.Formula) is decimal fv)
            { ln.RateFormula = TenderFormula.Normalize(rcell.Formula); ln.Rate = fv; }
            // A line counts as lump sum if the lump column says yes or the unit itself is LS.
            string lump = ExcelImportHelper.Key(Get(cells, "lump")), unitKey = ExcelImportHelper.Key(unit);
            ln.LumpSum = lump is "1" or "y" or "yes" or "true" or "نعم" || unitKey is "ls" or "lumpsum" or "مقطوعية";
            // The sheet's own total wins. Otherwise the total is qty × rate rounded to 2 places:
            // 2.5 × 10.333 = 25.8325 → 25.83.
            ln.Total = total ?? Math.Round(ln.Qty * ln.Rate, 2);
            // A line missing its quantity or rate is still added with 0, and its row number is
            // recorded.
            if (qty == null || rate == null) sheet.MissingRows.Add(row);
            sheet.Lines.Add(ln);
        }

        // The count covers every such row, but only the first 20 rows are listed.
        if (sheet.MissingRows.Count > 0)
            sheet.Warnings.Add(L($"⚠️ {sheet.MissingRows.Count} بند بدون كمية أو سعر (الصفوف: {string.Join(", ", sheet.MissingRows.Take(20))})",
                                 $"⚠️ {sheet.MissingRows.Count} items without a quantity or rate (rows: {string.Join(", ", sheet.MissingRows.Take(20))})"));
        // A gap of up to 1 in either direction is tolerated to absorb rounding.
        if (sheet.SheetTotal is decimal st && Math.Abs(st - sheet.ItemsTotal) > 1)
            sheet.Warnings.Add(L($"⚠️ إجمالي الشيت {st.ToString("N2", Inv)} يختلف عن مجموع البنود {sheet.ItemsTotal.ToString("N2", Inv)}",
                                 $"⚠️ The sheet's total {st.ToString("N2", Inv)} differs from the items' total {sheet.ItemsTotal.ToString("N2", Inv)}"));
    }
}
