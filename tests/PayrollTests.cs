/*
 * Checks the payroll arithmetic of end of service, monthly provisions, the payroll export schema
 * and payroll runs, using hand-built inputs in place of database rows. Each amount expected below
 * can be traced from the inputs in the comments. Provision tests share one employee from Emp() and
 * change only the fields a case needs.
 */
using Work_Hub.Payroll.Payroll3;
using Work_Hub.Services;
using Xunit;

namespace WorkHub.Tests;

// End of service (EOSCalculator, as the settlement pages call it): no database here, so the country rules
// are the built-in defaults (UAE: 21 days a year for the first 5 years, 30 after, minimum 1 year).
public class EosCalculatorTests
{
    /// <summary>
    /// Every EOS case uses a basic of 3000 in the AE country at Default category ending by
    /// EndContract; only the years and the misconduct flag vary.
    /// </summary>
    static EOSCalculator.EOSResult Eos(double years, bool misconduct = false) => EOSCalculator.Calculate(new EOSCalculator.EOSInput
    { BasicSalary = 3000m, ServiceYears = years, Country = "AE", WorkerCategory = "Default", TerminationType = "EndContract", IsGrossMisconduct = misconduct });

    [Fact]
    public void ServiceUnderTheMinimumEarnsNothing()
    {
        // Half a year is below the one-year minimum.
        var r = Eos(0.5);
        Assert.Equal("NotEligible", r.Eligibility);
        Assert.Equal(0m, r.Amount);
    }

    [Fact]
    public void YearsAfterTheTierChangeUseTheHigherRate()
    {
        // 5 years x 21 days + 2 years x 30 days, on a 30-day month of 3000
        Assert.Equal(10500m + 6000m, Eos(7).Amount);
        // the end-of-service page shows the rate the amount implies: 165 days over 7 years
        Assert.Equal(23.5714, EOSCalculator.EffectiveRate(16500m, 3000m, 7, 21));
        // With a basic of 0 no rate can be implied, so the last argument, 21, comes back. With
        // 3000, 16500 is 165 days (16500 / 100), and 165 / 7 ≈ 23.5714.
        Assert.Equal(21, EOSCalculator.EffectiveRate(16500m, 0m, 7, 21));
    }

    [Fact]
    public void GrossMisconductForfeitsTheGratuity()
    {
        // Twelve years of service still earn nothing once misconduct is set.
        var r = Eos(12, misconduct: true);
        Assert.Equal(0m, r.Amount);
        Assert.Equal("NotEligible", r.Eligibility);
    }

    [Fact]
    public void LeaveSettlementPaysTheDaysUntilReturnOnAThirtyDayMonth()
    {
        // From 10 March to 10 April is 31 calendar days, yet 30 are expected; at 3000 a month that
        // pays 3000.
        var days = EOSCalculator.LeaveDaysUntilReturn(new DateTime(2026, 3, 10), new DateTime(2026, 4, 10));
        Assert.Equal(30m, days);
        Assert.Equal(3000m, EOSCalculator.LeaveAmount(3000m, days));
        // With no start date, no days are counted.
        Assert.Equal(0m, EOSCalculator.LeaveDaysUntilReturn(null, new DateTime(2026, 4, 10)));
    }
}

public class ProvisionTests
{
    /// <summary>
    /// Hired in 2024, so January 2026 falls inside the first tier of 5 years. Opening balances: 10
    /// leave days worth 1000, EOS 5000, ticket 300, and a fare of 2400 spread over 24 months.
    /// </summary>
    static ProvisionService.Input Emp() => new()
    {
        Hire = new DateTime(2024, 1, 1), Basic = 3000m, Gross = 4500m, EosDays1 = 21, EosDays2 = 30, EosChangeYears = 5, LeaveDaysYear = 21m,
        HasOpen = true, OpenLsDays = 10m, OpenLs = 1000m, OpenEos = 5000m, OpenTk = 300m, Ticket = true, Fare = 2400m, TicketMonths = 24,
    };

    [Fact]
    public void MonthProvisionIsClosingLessOpeningPlusUsed()
    {
        var r = ProvisionService.Calc(2026, 1, Emp());
        Assert.Equal(11.75m, r.LsDays);                       // 10 + 21 / 12
        Assert.Equal(1175m, r.LsClose);                       // at the basic's daily rate of 100
        // 1175 closing less 1000 opening is 175.
        Assert.Equal(175m, r.LsMonth);
        Assert.Equal(100m, r.TkMonth);                        // 2400 over 24 months
        // 300 opening plus this month's 100.
        Assert.Equal(400m, r.TkClose);
        Assert.Equal(r.EosClose - 5000m, r.EosMonth);
        Assert.Equal(21m, r.EosRate);                         // still before the tier change
        Assert.Equal(r.LsMonth + r.EosMonth + r.TkMonth, r.MonthTotal);
    }

    [Fact]
    public void UsedBalancesAndSettlementCloseTheAccounts()
    {
        var i = Emp();
        // Every used amount is set, so the expected values show how usage and settlement act on
        // the closing balances.
        i.UsedLsDays = 11.75m; i.UsedLs = 1175m; i.UsedTk = 300m; i.UsedEos = 7000m; i.Settled = true;
        var r = ProvisionService.Calc(2026, 1, i);
        Assert.Equal(0m, r.LsClose);
        Assert.Equal(0m, r.EosClose);
        // 0 closing - 5000 opening + 7000 used = 2000.
        Assert.Equal(2000m, r.EosMonth);                      // paid 7000 against an opening of 5000
        Assert.Equal(0m, r.TkMonth);
        Assert.Equal(0m, r.TkClose);
    }

    [Fact]
    public void AJoinerAccruesOnlyForTheDaysServed()
    {
        var i = Emp();
        i.Hire = new DateTime(2026, 4, 16); i.HasOpen = false; i.OpenLs = i.OpenEos = i.OpenTk = 0;
        // Hired on 16 April, so 16 to 30 April is 15 days served out of 30.
        Assert.Equal(15, ProvisionService.DaysInMonthServed(2026, 4, i.Hire, null));
        var r = ProvisionService.Calc(2026, 4, i);
        Assert.Equal(50m, r.TkMonth);                         // half of 100
        Assert.Equal(0.88m, r.LsDays);                        // 21 / 12 / 2, rounded
        // March is before the hire date, so nothing accrues.
        Assert.Equal(0m, ProvisionService.Calc(2026, 3, i).TkMonth);
    }

    [Fact]
    public void TicketFareAndEligibilityState()
    {
        // Only the first fare applies to nationality 5 on the date checked: the second starts in
        // 2027 and the last is inactive.
        var fares = new List<ProvisionService.Fare>
        {
            new() { Nationality = 5, Adult = 1500m, Family = 4000m, From = new DateTime(2025, 1, 1) },
            new() { Nationality = 5, Adult = 1800m, From = new DateTime(2027, 1, 1) },            // not yet in force
            new() { Emp = "E7", Adult = 2200m },
            new() { Nationality = 5, Adult = 9999m, Active = false },
        };
        var asOf = new DateTime(2026, 6, 1);
        Assert.Equal(1500m, ProvisionService.FareFor(fares, "E1", 5, false, asOf));
        // The true flag picks the family fare instead of the adult one.
        Assert.Equal(4000m, ProvisionService.FareFor(fares, "E1", 5, true, asOf));
        Assert.Equal(2200m, ProvisionService.FareFor(fares, "E7", 5, true, asOf));   // the employee's own fare wins
        // With no fare for the employee or nationality 9, the result is 0.
        Assert.Equal(0m, ProvisionService.FareFor(fares, "E2", 9, false, asOf));
        // A zero fare gives NoFare whatever the second argument. With a fare, 0 gives Due, 60
        // gives Soon when the third argument is 60, and 61 gives NotYet.
        Assert.Equal("NoFare", ProvisionService.StateOf(0m, -5, 60));
        Assert.Equal("Due", ProvisionService.StateOf(1500m, 0, 60));
        Assert.Equal("Soon", ProvisionService.StateOf(1500m, 60, 60));
        Assert.Equal("NotYet", ProvisionService.StateOf(1500m, 61, 60));
    }
}

public class PayrollExportSchemaTests
{
    [Fact]
    public void NumericColumnsAreTheSnapshotTableColumnsInFileOrder()
    {
        // The test pins all 20 numeric keys and their order.
        Assert.Equal(new[] { "full_basic", "absent_days", "leave_days", "paid_days", "basic_paid", "housing", "transport", "phone", "other_allow",
                             "total_allow", "ot_hours", "ot_amount", "bonus", "gross", "deductions", "loans", "advances", "penalty", "net", "absence_ded" },
                     PayrollExportSchema.Numeric.Select(f => f.Key));
        // Header lookup ignores the extra spaces around and inside the label, and its case.
        Assert.Equal("paid_days", PayrollExportSchema.FieldByHeader(" Paid  Days ")!.Key);
        // Numeric[18] is net, so its Arabic label (true) also maps back to it.
        Assert.Equal("net", PayrollExportSchema.FieldByHeader(PayrollExportSchema.Label(PayrollExportSchema.Numeric[18], true))!.Key);
        // A lead-column header is not a numeric field, so the lookup gives null.
        Assert.Null(PayrollExportSchema.FieldByHeader(PayrollExportSchema.Lead[0].En));
    }

    [Fact]
    public void RowSignatureFollowsTheWrittenValues()
    {
        var v = new[] { 3000m, 1.5m, 0m };
        // Expected: the employee code matches after trimming and without regard to case, and 0.001
        // makes no difference from 0, while a change of 1.5 to 1.6 or in the first argument
        // changes the signature.
        var sig = PayrollExportSchema.RowSig(1, "EXP-1", "e1", v);
        Assert.Equal(sig, PayrollExportSchema.RowSig(1, "EXP-1", "E1 ", new[] { 3000.00m, 1.50m, 0.001m }));
        Assert.NotEqual(sig, PayrollExportSchema.RowSig(1, "EXP-1", "E1", new[] { 3000m, 1.6m, 0m }));
        Assert.NotEqual(sig, PayrollExportSchema.RowSig(2, "EXP-1", "E1", v));
        // Fmt writes 1.5 with no trailing zero.
        Assert.Equal("1.5", PayrollExportSchema.Fmt(1.499m + 0.001m));
        Assert.Equal("83AF", PayrollExportSchema.LegacyPasswordHash("password"));
    }
}

public class PayrollRunTests
{
    [Fact]
    public void GeneratedMonthlyPeriodsTileTheYear()
    {
        // For both cutoff 0 and cutoff 25, each month's period must start the day after the one
        // before it ends.
        foreach (var cutoff in new[] { 0, 25 })
        {
            var prev = PayrollCutoff.Range(2026, 1, cutoff);
            for (int m = 2; m <= 12; m++)
            {
                var r = PayrollCutoff.Range(2026, m, cutoff);
                Assert.Equal(prev.to.AddDays(1), r.from);
                prev = r;
            }
        }
        // Cutoff 0 gives the calendar month: February 2026 ends on the 28th.
        Assert.Equal((new DateTime(2026, 2, 1), new DateTime(2026, 2, 28)), PayrollCutoff.Range(2026, 2, 0));
        // With cutoff 28, June runs from 29 May to 28 June.
        Assert.Equal((new DateTime(2026, 5, 29), new DateTime(2026, 6, 28)), PayrollCutoff.Range(2026, 6, 28));
    }

    [Fact]
    public void PayslipProratesFixedPayAndSubtractsEveryDeduction()
    {
        // A hire on 11 March with no end date is expected to give 20 service days.
        int served = PayrollEngine.ServiceDays(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), new DateTime(2026, 3, 11), null);
        Assert.Equal(20, served);
        var s = PayrollEngine.Compute(new PayrollEngine.Input
        {
            Basic = 3000m, Housing = 600m, ExtraAllow = 300m, ServiceDays = served, AbsentDays = 2m,
            OtAmount = 150m, Bonus = 50m, FixedDed = 100m, Loan = 200m, Advance = 50m, Penalty = 25m, AbsenceDed = 10m,
        });
        // 20 service days less 2 absent days gives 18 paid days. Basic 3000 × 18 / 30 = 1800;
        // housing 360 plus extra 180 makes 540 of allowances; adding overtime 150 and bonus 50
        // gives 2540. Deductions are 100 + 200 + 50 + 25 + 10 = 385.
        Assert.Equal(18, s.PaidDays);
        Assert.Equal(1800m, s.Basic);
        Assert.Equal(540m, s.TotalAllow);
        Assert.Equal(2540m, s.Earnings);
        Assert.Equal(2540m - 385m, s.Net);
        // More absent days than service days gives 0 paid days.
        Assert.Equal(0, PayrollEngine.Compute(new PayrollEngine.Input { Basic = 3000m, ServiceDays = 3, AbsentDays = 5m }).PaidDays);
    }
}
