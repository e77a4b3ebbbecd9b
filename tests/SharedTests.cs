/*
 * Saves a one-sheet workbook through XlsxBook with grouped headers, a band row and a totals row.
 * It then opens the file with the Open XML SDK and checks the sheet name, cells, merges, the
 * right-to-left view and the totals formulas. The temporary file is deleted in finally.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Work_Hub.Services;
using Xunit;

namespace WorkHub.Tests;

// The reports export their sheets through XlsxBook; the book is read back the way Excel would.
public class XlsxBookTests
{
    [Fact]
    public void BookHasGroupedHeaderBandRowAndSumRow()
    {
        // Excel does not allow a slash in a sheet name, and it comes back as a space.
        var sheet = new XlsxBook.Sheet { Name = "Pay/May", Title = "Payroll", TotalLabel = "Total", FreezeCols = 1 };
        sheet.SubLines.Add("May 2026");
        sheet.Cols.Add(new XlsxBook.Col("name", "", "Name", XlsxBook.Kind.Text, 20));
        sheet.Cols.Add(new XlsxBook.Col("basic", "Salary", "Basic", XlsxBook.Kind.Money));
        sheet.Cols.Add(new XlsxBook.Col("allow", "Salary", "Allowance", XlsxBook.Kind.Money, 12));
        sheet.Cols.Add(new XlsxBook.Col("days", "", "Days", XlsxBook.Kind.Int, 6, sum: false));
        // A row with _band set is written as one text merged across all columns instead of as
        // values.
        sheet.Rows.Add(new Dictionary<string, object> { ["name"] = "P1 — Tower", ["_band"] = true });
        sheet.Rows.Add(new Dictionary<string, object> { ["name"] = "Ali", ["basic"] = 1000.5m, ["allow"] = 200m, ["days"] = 30 });
        sheet.Rows.Add(new Dictionary<string, object> { ["name"] = "Sara", ["basic"] = 1500m, ["allow"] = 300m, ["days"] = 28 });

        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
        try
        {
            XlsxBook.Save(path, new List<XlsxBook.Sheet> { sheet }, rtl: true);

            using var doc = SpreadsheetDocument.Open(path, false);
            var wb = doc.WorkbookPart;
            var entry = wb.Workbook.Sheets.Elements<Sheet>().Single();
            Assert.Equal("Pay May", entry.Name.Value);
            var ws = ((WorksheetPart)wb.GetPartById(entry.Id.Value)).Worksheet;
            var cells = ws.Descendants<Cell>().ToDictionary(c => c.CellReference.Value);
            // Falls back from an inline string to the cell value, and to empty for a missing cell,
            // so an absent total reads as empty.
            string Text(string r) => cells.TryGetValue(r, out var c) ? (c.InlineString?.InnerText ?? c.CellValue?.Text ?? "") : "";
            var merged = ws.Descendants<MergeCell>().Select(m => m.Reference.Value).ToList();

            // 1 title, 2 sub line, 3 blank, 4 groups, 5 heads, 6 band, 7-8 rows, 9 totals
            Assert.Equal("Payroll", Text("A1"));
            Assert.Equal("May 2026", Text("A2"));
            Assert.Equal("Name", Text("A4"));
            // A column with no group name spans both header rows; the columns sharing the group
            // Salary get one merged group cell over them.
            Assert.Contains("A4:A5", merged);
            Assert.Equal("Salary", Text("B4"));
            Assert.Contains("B4:C4", merged);
            Assert.Equal(new[] { "Basic", "Allowance" }, new[] { Text("B5"), Text("C5") });
            Assert.Equal("Days", Text("D4"));
            Assert.True(ws.Descendants<SheetView>().Single().RightToLeft.Value);

            Assert.Equal("P1 — Tower", Text("A6"));
            Assert.Contains("A6:D6", merged);
            Assert.Equal("Ali", Text("A7"));
            Assert.Equal(1000.5m, decimal.Parse(Text("B7"), System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("28", Text("D8"));

            Assert.Equal("Total", Text("A9"));
            // The sum starts at the band row, which holds no money value, so 1000.5 + 1500 gives
            // 2500.5. The cached value beside the formula is read as invariant text.
            Assert.Equal("SUM(B6:B8)", cells["B9"].CellFormula.Text);
            Assert.Equal(2500.5m, decimal.Parse(Text("B9"), System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(500m, decimal.Parse(Text("C9"), System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("", Text("D9"));   // Days is not summed
        }
        finally
        {
            File.Delete(path);
        }
    }
}
