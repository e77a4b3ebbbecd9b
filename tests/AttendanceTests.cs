/*
 * Checks the overtime arithmetic and the leave-history sheet parser through their static helpers,
 * with no database. The overtime tests trace shift hours, worked hours, raw overtime and the
 * choice of overtime type. The import tests feed rows whose first entry is the header and check
 * the parsed values or the error of each data row.
 */
using Work_Hub.Attendance;
using Work_Hub.Leaves.Leaves2;
using Xunit;

namespace WorkHub.Tests;

// Automatic overtime: a day's punches against its shift (AutoOvertimeProcessor).
public class AutoOvertimeTests
{
    /// <summary>
    /// One fixed working date, so every punch time below is an hour offset from its midnight.
    /// </summary>
    private static readonly DateTime Day = new(2026, 3, 2);
    private static readonly string[] AllRules = { "Normal", "Holiday", "Night" };

    [Fact]
    public void WorkingDayOvertimeIsTheHoursBeyondTheShiftLessTheActualBreak()
    {
        // Shift 08:00 to 17:00 is 9 hours, less the 60-minute break, which gives 8.
        decimal shift = AutoOvertimeProcessor.ShiftHours(new TimeSpan(8, 0, 0), new TimeSpan(17, 0, 0), 60, deductBreak: true);
        // 08:00 to 19:30 is 11.5 hours; because break punches are passed, their half hour is
        // deducted instead of the shift's 60 minutes, which leaves 11.
        decimal worked = AutoOvertimeProcessor.WorkedHours(Day.AddHours(8), Day.AddHours(19.5), 60, true,
                                                           Day.AddHours(12), Day.AddHours(12.5));
        Assert.Equal(8m, shift);
        Assert.Equal(11m, worked);                       // the half-hour break punched, not the shift's hour
        Assert.Equal(3m, AutoOvertimeProcessor.RawOvertime(worked, shift, restOrHoliday: false));
        Assert.Equal("Normal", AutoOvertimeProcessor.OtType(false, false, AllRules));
    }

    [Fact]
    public void ShiftBreakIsDeductedOnlyWhenTheDayIsLongerThanItAndOnlyIfTheSettingSaysSo()
    {
        // 08:00 to 18:00 is 10 hours, less the 60-minute break, which gives 9.
        Assert.Equal(9m, AutoOvertimeProcessor.WorkedHours(Day.AddHours(8), Day.AddHours(18), 60, true));
        // A 1.25-hour day keeps all its hours: the 60-minute break is not taken from it.
        Assert.Equal(1.25m, AutoOvertimeProcessor.WorkedHours(Day.AddHours(8), Day.AddHours(9.25), 60, true));
        // With the last flag false, no break is deducted and all 10 hours count.
        Assert.Equal(10m, AutoOvertimeProcessor.WorkedHours(Day.AddHours(8), Day.AddHours(18), 60, false));
        Assert.Equal(9m, AutoOvertimeProcessor.ShiftHours(new TimeSpan(8, 0, 0), new TimeSpan(17, 0, 0), 60, false));
    }

    [Fact]
    public void NightShiftWrapsPastMidnightAndItsOvertimeIsNight()
    {
        // The end time is before the start, so the shift runs past midnight: 22:00 to 06:00 gives
        // 8 hours.
        decimal shift = AutoOvertimeProcessor.ShiftHours(new TimeSpan(22, 0, 0), new TimeSpan(6, 0, 0), 0, true);
        // 22:00 to 08:00 the next day is 10 worked hours, so overtime is 10 - 8 = 2.
        decimal worked = AutoOvertimeProcessor.WorkedHours(Day.AddHours(22), Day.AddDays(1).AddHours(8), 0, true);
        Assert.Equal(8m, shift);
        Assert.Equal(2m, AutoOvertimeProcessor.RawOvertime(worked, shift, false));
        // The first flag marks a rest day or holiday and the second a night; the last argument
        // lists the overtime rules that exist.
        Assert.Equal("Night", AutoOvertimeProcessor.OtType(false, true, AllRules));
    }

    [Fact]
    public void RestDayOrHolidayMakesEveryHourHolidayOvertime()
    {
        // On a rest day all 6 worked hours are overtime, even though that is less than the 8-hour
        // shift.
        Assert.Equal(6m, AutoOvertimeProcessor.RawOvertime(6m, 8m, restOrHoliday: true));
        // Holiday wins over Night when both flags are set.
        Assert.Equal("Holiday", AutoOvertimeProcessor.OtType(true, true, AllRules));
        // When no Holiday rule exists, the type falls back to Normal.
        Assert.Equal("Normal", AutoOvertimeProcessor.OtType(true, false, new[] { "Normal" }));   // no Holiday rule
    }

    [Fact]
    public void NoOvertimeWithinTheShiftOrWithoutAKnownShift()
    {
        Assert.Equal(0m, AutoOvertimeProcessor.RawOvertime(7.5m, 8m, false));
        // A shift of zero hours means no known shift, so 10 worked hours still give no overtime.
        Assert.Equal(0m, AutoOvertimeProcessor.RawOvertime(10m, 0m, false));
    }
}

// Leave history import: rows of a sheet for leave_history (LeaveHistoryImport).
public class LeaveHistoryImportTests
{
    [Fact]
    public void DaysTakenAreCountedFromTheTravelDatesBothIncluded()
    {
        // Records mode with the Days cell blank: days taken are counted from start to end with
        // both days included, so 1 to 21 July is 21 and a single day is 1.
        var rows = LeaveHistoryImport.Parse(new List<string[]>
        {
            new[] { "Employee No", "Leave Type", "Leave From", "Leave To", "Days" },
            new[] { "1001", "Annual Leave", "2025-07-01", "2025-07-21", "" },
            new[] { "1002", "Emergency", "2025-08-10", "2025-08-10", "" },
        }, recordsMode: true, ar: false);
        Assert.Equal(new[] { 21m, 1m }, rows.Select(r => r.Taken.Value));
        Assert.All(rows, r => Assert.True(r.Ok));
    }

    [Fact]
    public void RecordsNeedATypeAndBothDatesInOrder()
    {
        // Errors come back in row order, one per data row, each row breaking a different rule.
        var rows = LeaveHistoryImport.Parse(new List<string[]>
        {
            new[] { "Employee No", "Leave Type", "Leave From", "Leave To" },
            new[] { "1001", "", "2025-07-01", "2025-07-03" },
            new[] { "1001", "Annual", "2025-07-01", "" },
            new[] { "1001", "Annual", "2025-07-05", "2025-07-01" },
            new[] { "", "Annual", "2025-07-01", "2025-07-02" },
        }, true, false);
        Assert.Equal(new[] { "Leave type is empty", "Start and end dates are required", "The end date is before the start", "Employee number is empty" },
                     rows.Select(r => r.Error));
    }

    [Fact]
    public void HistoryRowKeepsItsPeriodsAndNeedsADate()
    {
        // History mode: the second data row has accrued days but no dates, so it is not Ok.
        var rows = LeaveHistoryImport.Parse(new List<string[]>
        {
            new[] { "Employee No", "Series No", "Work From", "Work To", "Accrued Days", "Travel From", "Travel To", "Total Days Taken", "Over Vacation Days" },
            new[] { "1001", "2", "2024-01-01", "2024-12-31", "30", "2025-01-05", "2025-02-03", "28", "3" },
            new[] { "1001", "3", "", "", "10", "", "", "", "" },
        }, false, false);
        var r = rows[0];
        Assert.True(r.Ok);
        Assert.Equal((30m, 28m, 3m, 2), (r.Accrued.Value, r.Taken.Value, r.Over.Value, r.SeriesNo.Value));
        // The code is built as LH-, the employee code, -IMP-, the travel start as yyyyMMdd, then
        // the series number.
        Assert.Equal("LH-E1-IMP-20250105-2", new LeaveHistoryImport.Row { EmpCode = "E1", TravelFrom = r.TravelFrom, SeriesNo = 2 }.Code);
        Assert.False(rows[1].Ok);
        // A sheet with no recognised column gives null rather than an empty list.
        Assert.Null(LeaveHistoryImport.Parse(new List<string[]> { new[] { "Name" }, new[] { "x" } }, false, false));
    }
}
