/*
 * Tests how SyncDateNormalizer turns OLE serial numbers, early dates and legacy date-time texts
 * into ISO text and PostgreSQL literals, with NULL for a time it cannot read.
 */
using System.Text.Json;
using Work_Hub.Services;
using Xunit;

namespace WorkHub.Tests;

// The sync engine sends dates and times to the company server through SyncDateNormalizer.
public class SyncDateNormalizerTests
{
    [Fact]
    public void OleSerialBecomesIsoDate()
    {
        Assert.Equal("2019-03-03", SyncDateNormalizer.NormalizeDate(43527d));
        Assert.Equal("'2019-03-03'", SyncDateNormalizer.ToPgDateLiteral(JsonDocument.Parse("43527").RootElement));
    }

    [Fact]
    public void DateBeforeTheMinimumIsRaisedToIt()
    {
        // 1900-01-01 is below the minimum and comes out as 1936-03-01.
        Assert.Equal("1936-03-01", SyncDateNormalizer.NormalizeDate(new DateTime(1900, 1, 1)));
    }

    [Fact]
    public void TimeOfDayIsTakenFromALegacyDateTimeText()
    {
        Assert.Equal("08:30:00", SyncDateNormalizer.NormalizeTimeOfDay("1900-01-01 08:30:00.000"));
        Assert.Equal("NULL", SyncDateNormalizer.ToPgTimeLiteral(JsonDocument.Parse("\"not a time\"").RootElement));
    }
}
