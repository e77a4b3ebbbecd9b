/*
 * Tests LoginRules without a database or window. Check turns a typed name, a password, the user
 * row found (or null) and a time into a SignInResult. AfterFailure counts failed attempts toward a
 * lock, and DecideLicense sets the plan and the read-only state.
 */
using Work_Hub;
using Work_Hub.Models;
using Xunit;
using R = Work_Hub.LoginRules.SignInResult;

namespace WorkHub.Tests;

// The login window signs users in against table `pass` and decides the plan/licence state through LoginRules.
public class StartTests
{
    /// <summary>
    /// A fixed time keeps the lock and grace comparisons independent of the clock.
    /// </summary>
    private static readonly DateTime Now = new DateTime(2026, 3, 10, 9, 0, 0);

    [Fact]
    public void SeededAdministratorWithEmptyLegacyPasswordSignsInAndWrongOrEmptyNameIsRefused()
    {
        var admin = new LoginRules.UserRow { Code = 0, Name = "Administrator", Lev = "0", LegacyPass = "" };
        Assert.Equal(R.Ok, LoginRules.Check("Administrator", "", admin, Now));
        Assert.Equal(R.WrongPassword, LoginRules.Check("Administrator", "x", admin, Now));
        // A blank name is refused as empty before the user row is considered, even though a row is
        // passed.
        Assert.Equal(R.EmptyUserName, LoginRules.Check("  ", "", admin, Now));
        Assert.Equal(R.UnknownUser, LoginRules.Check("nobody", "", null, Now));
    }

    [Fact]
    public void StoredHashIsCheckedAndTheLegacyColumnNoLongerCounts()
    {
        // With a hash and salt stored, only the password hashed with that salt matches; the old
        // legacy value is refused.
        var u = new LoginRules.UserRow { Name = "sara", LegacyPass = "old", PasswordSalt = "s1",
                                         PasswordHash = LoginRules.HashPassword("N3w!pass", "s1") };
        Assert.Equal(R.Ok, LoginRules.Check("sara", "N3w!pass", u, Now));
        Assert.Equal(R.WrongPassword, LoginRules.Check("sara", "old", u, Now));
        Assert.NotEqual(LoginRules.HashPassword("N3w!pass", "s1"), LoginRules.HashPassword("N3w!pass", "s2"));
    }

    [Fact]
    public void DisabledDeletedOrLockedAccountsAreRefusedEvenWithTheRightPassword()
    {
        LoginRules.UserRow U() => new LoginRules.UserRow { Name = "ali", LegacyPass = "pw" };
        var off = U(); off.IsActive = false;
        var gone = U(); gone.IsDeleted = true;
        // A lock in the future refuses the right password; a lock already past lets it in.
        var locked = U(); locked.LockedUntil = Now.AddMinutes(5);
        var unlocked = U(); unlocked.LockedUntil = Now.AddMinutes(-1);
        Assert.Equal(R.Inactive, LoginRules.Check("ali", "pw", off, Now));
        Assert.Equal(R.Inactive, LoginRules.Check("ali", "pw", gone, Now));
        Assert.Equal(R.Locked, LoginRules.Check("ali", "pw", locked, Now));
        Assert.Equal(R.Ok, LoginRules.Check("ali", "pw", unlocked, Now));
    }

    [Fact]
    public void TheFifthWrongPasswordLocksTheAccount()
    {
        Assert.Equal((4, (DateTime?)null), LoginRules.AfterFailure(3, Now));
        // The fourth failure sets no lock; the fifth sets the lock time to now plus LockDuration.
        Assert.Equal((5, (DateTime?)(Now + LoginRules.LockDuration)), LoginRules.AfterFailure(4, Now));
    }

    [Fact]
    public void LapsedPlanPastItsGraceTurnsReadOnlyAndWithinGraceItDoesNot()
    {
        var end = new DateTime(2026, 3, 1);
        // The plan ended on 1 March. Three days later, with a grace of 2, it is read-only but
        // keeps its Business plan. Two days later it is not read-only, and DaysLeft is -2.
        var lapsed = LoginRules.DecideLicense(true, "Business", end, 2, end.AddDays(3), true);
        Assert.True(lapsed.ReadOnly);
        Assert.Equal(SubscriptionPlan.Business, lapsed.Plan);

        var grace = LoginRules.DecideLicense(true, "Business", end, 2, end.AddDays(2), true);
        Assert.False(grace.ReadOnly);
        Assert.Equal(-2, grace.DaysLeft);

        Assert.False(LoginRules.DecideLicense(true, "Free", null, 2, Now, true).ReadOnly);
    }

    [Fact]
    public void UnverifiedLicenceOrTooManyOfflineStartsTurnReadOnly()
    {
        Assert.True(LoginRules.DecideLicense(false, "Corporate", null, 0, Now, true).ReadOnly);
        // A false last argument makes even a plan with a year left read-only.
        Assert.True(LoginRules.DecideLicense(true, "Corporate", Now.AddYears(1), 2, Now, false).ReadOnly);
    }
}
