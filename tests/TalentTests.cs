/*
 * Runs CVParser and CVJobMatcher where no AI seat is available. TempFile writes a uniquely named
 * file, and Pdf builds a one-page A4 PDF through PdfPig, with or without a line of text. A result
 * error equal to the no_seat reason shows that text extraction succeeded; the fixed extraction
 * message shows the file was refused earlier.
 */
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Work_Hub.Services;
using Xunit;

namespace WorkHub.Tests;

// CV import (ImportCVsPage → CVParser) and CV/job matching (CVJobMatchPage → CVJobMatcher).
// Without an AI seat nothing is sent to the server: the parser stops at the seat gate, after the text is read.
public class TalentCvTests
{
    private static string TempFile(string ext, byte[] bytes)
    {
        var path = Path.Combine(Path.GetTempPath(), "talent-cv-" + Guid.NewGuid().ToString("N") + ext);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    private static byte[] Pdf(string text)
    {
        var b = new PdfDocumentBuilder();
        var page = b.AddPage(PageSize.A4);
        // An empty text adds nothing, giving a page with no text layer, as a scanned CV would
        // have.
        if (text.Length > 0)
            page.AddText(text, 12, new PdfPoint(40, 780), b.AddStandard14Font(Standard14Font.Helvetica));
        return b.Build();
    }

    [Fact]
    public async Task PdfCvTextIsReadAndHandedOnToTheAiParser()
    {
        var path = TempFile(".pdf", Pdf("Ahmed Hassan - Civil Engineer - 8 years"));
        try
        {
            var r = await CVParser.ParseAsync(path);
            Assert.False(r.ParsedByAI);
            Assert.Equal(WorkHubAi.ReasonText("no_seat"), r.RawError);   // got past text extraction
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public async Task CvWithoutReadableTextIsRefusedBeforeAnyAiCall()
    {
        var scanned = TempFile(".pdf", Pdf(""));      // a page with no text layer
        // A .txt file is refused with the same message as the textless PDF.
        var other = TempFile(".txt", new byte[] { 65, 66 });
        try
        {
            Assert.Equal("Could not extract text from file", (await CVParser.ParseAsync(scanned)).RawError);
            Assert.Equal("Could not extract text from file", (await CVParser.ParseAsync(other)).RawError);
        }
        finally { File.Delete(scanned); File.Delete(other); }
    }

    [Fact]
    public async Task JobMatchWithoutAnAiSeatGivesNoScoreAndSaysWhy()
    {
        var match = await CVJobMatcher.MatchAsync("Civil Engineer", "Site works", "AutoCAD", 5,
            new CVProfile { Name = "Ahmed Hassan", ExperienceYears = 8, Skills = "AutoCAD" });
        // Without a seat the matcher returns null and leaves the reason in the static LastError.
        Assert.Null(match);
        Assert.Equal(WorkHubAi.ReasonText("no_seat"), CVJobMatcher.LastError);
    }
}
