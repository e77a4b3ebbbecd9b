/*
 * Tests the rate and display properties of the sales target, target-versus-actual and territory
 * items, and the RegionalHelper formats. Also checks that a password made by UserPassword.Create
 * passes LoginRules.PasswordMatches.
 */
using System.Globalization;
using Work_Hub;
using Work_Hub.Helpers;
using Work_Hub.salesreps.salesreps2;
using Work_Hub.salesreps.salesreps4;
using Work_Hub.Windows.Setting;
using Xunit;

namespace WorkHub.Tests;

// Sales reps and settings: the rules behind the sales targets page, the target vs achievement and
// territory performance reports, and the regional number/date formats.
public class WindowsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts under the invariant culture,
    /// whatever an earlier test set.
    /// </summary>
    public WindowsTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

    [Fact]
    public void SalesTargetOverallRateAveragesOnlyTheTargetsThatAreSet()
    {
        var t = new SalesTargetItem { TargetVisits = 40, ActualVisits = 30, ActualNewClients = 5 };
        // 30 of 40 visits gives 75.
        Assert.Equal(75.0m, t.VisitRate);
        Assert.Equal(75.0m, t.OverallRate);            // no new-clients target: not averaged in
        t.TargetNewClients = 4;
        Assert.Equal(100.0m, t.OverallRate);           // (75 + 125) / 2
        // With no target set there is nothing to average, and the overall rate is 0.
        Assert.Equal(0m, new SalesTargetItem { ActualVisits = 9 }.OverallRate);
    }

    [Fact]
    public void TargetVsAchievementShowsTheGapAndNoRateWithoutATarget()
    {
        var r = new TargetVsActualItem { TargetVisits = 20, ActualVisits = 17, TargetClients = 0, ActualClients = 3 };
        Assert.Equal("-3", r.VisitDiffDisplay);
        Assert.Equal(85m, r.VisitRate);
        // The clients target is 0, so there is no client rate, and the overall rate is the visit
        // rate alone.
        Assert.Equal("—", r.ClientRateDisplay);
        Assert.Equal(85m, r.OverallRate);
        r.ActualVisits = 25;
        Assert.Equal("+5", r.VisitDiffDisplay);
    }

    [Fact]
    public void TerritoryPerformanceRatesPerRepAndCompletion()
    {
        var t = new TerritoryPerfItem { RepsCount = 4, ClientsCount = 10, VisitsCount = 30, CompletedCount = 24, TasksTotal = 8, TasksDone = 6 };
        // 24 of 30 visits completed gives 80; 10 clients and 30 visits over 4 reps give 2.5 and
        // 7.5.
        Assert.Equal(80m, t.CompletionRate);
        Assert.Equal("80%", t.CompletionDisplay);
        Assert.Equal("2.5", t.ClientsPerRepDisplay);
        Assert.Equal("7.5", t.VisitsPerRepDisplay);
        Assert.Equal("6/8", t.TasksDisplay);

        // With no reps or visits, each of these ratios shows a dash.
        var empty = new TerritoryPerfItem();
        Assert.Equal("—", empty.CompletionDisplay);
        Assert.Equal("—", empty.ClientsPerRepDisplay);
        Assert.Equal("—", empty.AvgDurationDisplay);
    }

    [Fact]
    public void RegionalDefaultsFormatNumbersDatesAndCurrency()
    {
        Assert.Equal("1,234,567.89", RegionalHelper.FormatNumber(1234567.891));
        Assert.Equal("05/03/2026", RegionalHelper.FormatDate(new DateTime(2026, 3, 5)));   // Gregorian: no Hijri part
        Assert.Equal("ر.ق 5,000.00", RegionalHelper.FormatCurrency(5000m));
        Assert.Equal(5000.5, RegionalHelper.ParseNumber("ر.ق ٥,٠٠٠.٥٠"));
    }

    // Users management stores a salted hash; the login compares against it, or against the legacy pass column.
    [Fact]
    public void PasswordSetOnTheUsersPageSignsInThroughTheLoginRules()
    {
        var (hash, salt) = UserPassword.Create("s3cret!");
        var user = new LoginRules.UserRow { PasswordHash = hash, PasswordSalt = salt, LegacyPass = "" };
        Assert.True(LoginRules.PasswordMatches(user, "s3cret!"));
        // The match is case-sensitive, and an empty password fails against a set hash.
        Assert.False(LoginRules.PasswordMatches(user, "S3cret!"));
        Assert.False(LoginRules.PasswordMatches(user, ""));
        Assert.NotEqual(hash, UserPassword.Create("s3cret!").Hash);      // a new salt each time
    }
}
