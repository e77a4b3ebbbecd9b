using Observer;
using Reports;
using Stimulsoft.Report.Components;
using Work_Hub.Attendance.Attendance2;
using Xunit;

namespace WorkHub.Tests;

// The monthly attendance sheet print: AttendanceSheetReport.BuildConverted turns the sheet that the attendance
// calendar page built into the "sheet" rows of AttendanceSheetA4rep, which Render repeats in its data bands.
public class AttendanceSheetReportTests
{
    /// <summary>
    /// Sets the static inputs of AttendanceSheetReport that BuildConverted reads. This is why the
    /// assembly runs tests one at a time.
    /// </summary>
    private static void UseSheet(bool a3)
    {
        var sheet = new AttendanceSheetBuilder.Result
        {
            DaysInMonth = 28, PeriodStart = new DateTime(2026, 2, 1), PeriodEnd = new DateTime(2026, 2, 28)
        };
        var ali = new AttendanceSheetRow { Sn = 1, EeNo = "E1", EmpName = "Ali", NormalDayOt = 2.5m, Remarks = "REJOINED" };
        // Work and OtNormal are indexed by day of the month, starting at 1.
        ali.Work[1] = "8"; ali.OtNormal[1] = "2"; ali.Work[17] = "A";
        ali.InService[2] = true;                      // in service on a holiday with no work cell: printed "H"
        sheet.HolidayDays.Add(2);
        sheet.Rows.Add(ali);
        sheet.Rows.Add(new AttendanceSheetRow { Sn = 2, EeNo = "E2", EmpName = "Sara" });
        AttendanceSheetReport.Source = sheet;
        AttendanceSheetReport.Language = 1;
        AttendanceSheetReport.PeriodTitle = "FEBRUARY 2026";
        AttendanceSheetReport.UseA3 = a3;
    }

    // The title's company line reads App.comp1, and App (WPF) does not load here: its two texts keep their design value.
    private static AttendanceSheetA4rep Build()
    {
        var report = (AttendanceSheetA4rep)AttendanceSheetReport.BuildConverted();
        report.Txt1.GetValue -= report.Txt1__GetValue;
        report.Txt70.GetValue -= report.Txt70__GetValue;
        return report;
    }

    private static List<StiDataBand> Rows(StiPage page) => page.Components.OfType<StiDataBand>().ToList();

    private static string Text(StiContainer c, string name) =>
        c.Components.OfType<StiText>().Single(t => t.Name == name).Text;

    [Fact]
    public void A4SheetPrintsThreeLinesPerEmployeeAcrossItsTwoPages()
    {
        UseSheet(a3: false);
        var report = Build();
        report.Render();

        Assert.Equal(2, report.RenderedPages.Count);
        var part1 = report.RenderedPages[0];
        var rows = Rows(part1);
        // Two employees with three lines each give 6 data bands.
        Assert.Equal(6, rows.Count);
        Assert.Equal("Ali", Text(rows[0], "Txt47"));
        Assert.Equal("WORKING STATUS", Text(rows[0], "Txt51"));
        Assert.Equal("8", Text(rows[0], "Txt52"));            // D1 of the work line
        Assert.Equal("H", Text(rows[0], "Txt53"));            // D2: holiday in service
        Assert.Equal("", Text(rows[1], "Txt47"));             // O.T lines leave the identity empty
        Assert.Equal("2", Text(rows[1], "Txt52"));            // normal O.T of day 1
        Assert.Equal("Sara", Text(rows[3], "Txt47"));

        var header = part1.Components.OfType<StiPageHeaderBand>().Single();
        // Txt12 heads day 1, and 1 February 2026 is a Sunday.
        Assert.Equal("SUN", Text(header, "Txt12"));           // 1 Feb 2026
        Assert.Equal("FEBRUARY 2026", Text(part1.Components.OfType<StiReportTitleBand>().Single(), "Txt2"));

        // On A4 the later days move to a second page, so day 17 is read there.
        var part2 = Rows(report.RenderedPages[1]);
        Assert.Equal("A", Text(part2[0], "Txt118"));           // D17
        // The day-29 header cell is still printed, but left blank because the month has 28 days.
        Assert.Equal("", Text(report.RenderedPages[1].Components.OfType<StiPageHeaderBand>().Single(), "Txt101"));  // day 29 of February
        // Ali's NormalDayOt and Remarks print on part two, on the same row as day 17.
        Assert.Equal("2.5", Text(part2[0], "Txt133"));
        Assert.Equal("REJOINED", Text(part2[0], "Txt139"));
    }

    [Fact]
    public void A3SheetPutsPartTwoBesidePartOneOnOneLandscapePage()
    {
        UseSheet(a3: true);
        var report = Build();
        report.Render();

        var page = Assert.Single(report.RenderedPages);
        Assert.Equal(StiPageOrientation.Landscape, page.Orientation);
        // 42 is two A4 widths of 21 side by side.
        Assert.Equal(42, page.PageWidth);
        var first = Rows(page)[0];
        Assert.Equal("8", Text(first, "Txt52"));
        Assert.Equal("A", Text(first, "Txt118"));             // day 17 on the same row
        var d17 = first.Components.OfType<StiText>().Single(t => t.Name == "Txt118");
        // Part-two cells shift right by one A4 width: 21 plus the cell's own 5.6.
        Assert.Equal(21 + 5.6, d17.ClientRectangle.X, 6);     // one A4 width to the right
    }
}

// The declaration print of the employee profile: the filled template's RTF, signature lines and margin.
public class DeclarationFormsTests
{
    [Fact]
    public void DeclarationPrintsBothTemplatesAndTheSignatureLinesWithinTheTemplateMargin()
    {
        // These inputs are static fields, so they are set before the report is created.
        DeclarationForms.rtf1 = @"{\rtf1 اقرار}";
        DeclarationForms.rtf2 = @"{\rtf1 Declaration}";
        DeclarationForms.page_margin_cm = 1.5;
        DeclarationForms.doc_sign_ar = "توقيع الموظف";
        DeclarationForms.doc_sign_en = "Employee Signature";
        DeclarationForms.doc_date = "Date: 2026-03-01";

        var report = new DeclarationForms();
        report.Render();

        var page = Assert.Single(report.RenderedPages);
        Assert.Equal(1.5, page.Margins.Left);
        var rich = page.Components.OfType<StiRichText>().ToList();
        Assert.Equal(new[] { @"{\rtf1 اقرار}", @"{\rtf1 Declaration}" }, rich.Select(r => r.RtfText));
        var texts = page.Components.OfType<StiText>().ToList();
        Assert.Equal(new[] { "توقيع الموظف", "Employee Signature", "Date: 2026-03-01" }, texts.Select(t => t.Text));
        // 29.7 page height, less both 1.5 margins, less 0.8 gives 25.9. The date is the last line
        // of the page.
        Assert.Equal(29.7 - 3 - 0.8, texts[2].ClientRectangle.Y, 6);   // the date closes the page
    }
}
