/*
 * Tests the tender sheet parser on real workbooks, plus the claim-line arithmetic and contract
 * deductions. Book writes the given rows to a temporary xlsx through ExcelImportHelper and hands
 * back its bytes for TenderSheetParser.Parse. The claim tests trace a quantity from a percent or a
 * formula, and the advance, retention and discount taken from a claim.
 */
using System.Collections.Generic;
using System.IO;
using Work_Hub.Helpers;
using Work_Hub.Projects.Projects11;
using Xunit;

namespace WorkHub.Tests;

// Tender import, claim progress and claim deductions of the projects part.
public class ProjectsTests
{
    /// <summary>
    /// The file is deleted in finally, so no temp file is left even when writing or reading fails.
    /// </summary>
    static byte[] Book(string[] first, params string[][] rows)
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
        try
        {
            ExcelImportHelper.WriteTemplate(path, new[] { ("Sheet1", first, new List<string[]>(rows)) });
            return File.ReadAllBytes(path);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void TenderSheetExportedByThePricingPageReadsBack()
    {
        // the layout TenderPricingPage exports: items, then Total / Discount / Net under the rate column
        var bytes = Book(
            new[] { "No", "Section", "Item No", "Drawing", "Description", "Unit", "Quantity", "Unit Rate", "Total", "Lump Sum", "Est Cost/Unit", "Specification" },
            new[] { "1", "Concrete", "A1", "D-01", "Footings", "m3", "10", "250", "2500", "", "", "" },
            new[] { "2", "Finishes", "B1", "", "Painting", "LS", "1", "5000", "5000", "1", "3000", "" },
            new[] { "", "", "", "", "", "", "", "Total", "7500", "", "", "" },
            new[] { "", "", "", "", "", "", "", "Discount", "500", "", "", "" },
            new[] { "", "", "", "", "", "", "", "Net", "7000", "", "", "" });

        // The Total, Discount and Net rows sit under the rate column and are read as sheet
        // footers, not items; a "1" under Lump Sum marks that line as lump sum.
        var sheet = TenderSheetParser.Parse(bytes, false);

        Assert.Equal(2, sheet.Lines.Count);
        Assert.Equal((1, "Concrete", 10m, 250m), (sheet.Lines[0].SectionNo, sheet.Lines[0].Section, sheet.Lines[0].Qty, sheet.Lines[0].Rate));
        Assert.True(sheet.Lines[1].LumpSum);
        Assert.Equal((2, 3000m), (sheet.Lines[1].SectionNo, sheet.Lines[1].EstCost));
        // 2500 + 5000 matches the sheet's own total, so no warning is raised.
        Assert.Equal(7500m, sheet.ItemsTotal);
        Assert.Equal((7500m, 500m, 7000m), (sheet.SheetTotal.Value, sheet.Discount, sheet.SheetNet.Value));
        Assert.Empty(sheet.Warnings);
    }

    [Fact]
    public void TenderSheetTakesTitleAndSectionRowsAndFlagsUnpricedItems()
    {
        var bytes = Book(
            new[] { "Villa Project" },
            new[] { "Tender No", "T-77" },
            new[] { "الوصف", "الوحدة", "الكمية", "سعر الوحدة", "الإجمالي" },
            new[] { "أعمال الحفر" },
            new[] { "حفر", "م3", "100", "20", "2000" },
            new[] { "ردم", "م3", "50" });

        // A row holding a single cell after the header starts a section, and the lines below it
        // belong to section 1.
        var sheet = TenderSheetParser.Parse(bytes, true);

        Assert.Equal(("Villa Project", "T-77"), (sheet.Title, sheet.TenderNo));
        Assert.Equal(2, sheet.Lines.Count);
        Assert.All(sheet.Lines, l => Assert.Equal((1, "أعمال الحفر"), (l.SectionNo, l.Section)));
        // 6 is the sheet row of the item that has a quantity but no rate: title, tender number,
        // header, section, then two items.
        Assert.Equal(new List<int> { 6 }, sheet.MissingRows);
        Assert.Single(sheet.Warnings);
        // A sheet with no column the parser knows throws instead of returning an empty result.
        Assert.ThrowsAny<System.Exception>(() => TenderSheetParser.Parse(Book(new[] { "just", "text" }), false));
    }

    [Fact]
    public void ClaimLineQuantityFollowsThePercentAndFlagsOverContract()
    {
        // Contract 200 at a rate of 12.5, with 50 already claimed for 625.
        var row = new ClaimLineRow { ContractQty = 200, Rate = 12.5m, PrevQty = 50, PrevAmt = 625 };

        // 60% of 200 is 120 cumulative; less the 50 before, that is 70 now. 120 × 12.5 = 1500, and
        // 1500 - 625 = 875.
        row.PctText = "60";
        Assert.Equal((120m, 70m, 1500m, 875m, false), (row.CumQty, row.CurQty, row.CumAmt, row.CurAmt, row.Over));

        // The text is evaluated as a formula: 210 is above the contract's 200.
        row.CumQtyText = "=200+10";
        Assert.True(row.Over);
        row.CumQtyText = "-5";                      // a negative quantity is refused
        Assert.Equal(210m, row.CumQty);
    }

    /// <summary>
    /// 10% retention; the discount mode is what the two interim cases vary.
    /// </summary>
    static ContractInfo Contract(string discountMode) => new()
    {
        Gross = 1_000_000m, Advance = 100_000m, RetentionPct = 0.10m, Discount = 50_000m, DiscountMode = discountMode
    };

    [Fact]
    public void InterimClaimRecoversAdvanceAndDiscountInProportion()
    {
        // A claim of 200,000 is a fifth of the gross, so the advance recovered is 20,000 and the
        // discount 10,000, with retention of 10% = 20,000. The tuple reads (advance, retention,
        // discount).
        Assert.Equal((20_000m, 20_000m, 10_000m), ContractData.Deductions(Contract("proportional"), new ApprovedTotals(), 200_000m, false));
        // recovery never exceeds what is left of the advance; a "final" discount waits for the final claim
        Assert.Equal((5_000m, 20_000m, 0m), ContractData.Deductions(Contract("final"), new ApprovedTotals { Adv = 95_000m }, 200_000m, false));
    }

    [Fact]
    public void FinalClaimRecoversTheRemainingAdvanceAndDiscount()
    {
        var done = new ApprovedTotals { Adv = 60_000m, Disc = 30_000m };
        // The final claim takes what is left of the advance (100,000 - 60,000) and of the discount
        // (50,000 - 30,000), plus 10% retention on 100,000.
        Assert.Equal((40_000m, 10_000m, 20_000m), ContractData.Deductions(Contract("proportional"), done, 100_000m, true));
    }

    [Fact]
    public void TenderSheetKeepsAnUnmeasuredItemWhoseNameEndsLikeAFooterWord()
    {
        // "Kitchen cabinet" has no unit or quantity and its name ends in "net", yet it must stay
        // an item. "Sub-total" is taken as the sheet total of 3700, with no net row.
        var bytes = Book(
            new[] { "No", "Section", "Item No", "Drawing", "Description", "Unit", "Quantity", "Unit Rate", "Total", "Lump Sum", "Est Cost/Unit", "Specification" },
            new[] { "1", "Concrete", "A1", "D-01", "Footings", "m3", "10", "250", "2500", "", "", "" },
            new[] { "2", "Joinery", "B1", "", "Kitchen cabinet", "", "", "1200", "1200", "", "", "" },
            new[] { "", "", "", "", "Sub-total", "", "", "", "3700", "", "", "" });

        var sheet = TenderSheetParser.Parse(bytes, false);

        Assert.Equal(new[] { "Footings", "Kitchen cabinet" }, sheet.Lines.ConvertAll(l => l.Desc));
        Assert.Null(sheet.SheetNet);
        Assert.Equal((3700m, 3700m), (sheet.ItemsTotal, sheet.SheetTotal.Value));
    }
}
