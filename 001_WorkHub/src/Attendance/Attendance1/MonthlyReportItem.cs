/*
 * Holds one employee's monthly attendance totals for a WPF view and derives display text, an
 * attendance rate and colour brushes from them. The rate and brushes are recomputed on every read
 * from the stored counts. Setters raise no events, so after filling a row the caller must call
 * Notify to refresh bound views.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.Attendance.Attendance1;

public class MonthlyReportItem : INotifyPropertyChanged
{
    public string    EmpId          { get; set; } = "";
    public string    EmpCode        { get; set; } = "";
    public string    EmpName        { get; set; } = "";
    public string    DeptName       { get; set; } = "";
    public string    SubsidiaryName { get; set; } = "";
    public int?      SubsidiaryId   { get; set; }
    public int   PresentDays        { get; set; }
    public int   AbsentDays         { get; set; }
    public int   LateDays           { get; set; }
    public int   LeaveDays          { get; set; }
    public int   HolidayDays        { get; set; }
    public decimal TotalWorkHours   { get; set; }
    /// <summary>
    /// Zero or negative hours show "0"; positive values show one decimal, so 7.26 becomes "7.3".
    /// </summary>
    public string TotalWorkHoursDisplay => TotalWorkHours > 0 ? TotalWorkHours.ToString("F1") : "0";
    public decimal TotalOTHours     { get; set; }
    public string TotalOTHoursDisplay => TotalOTHours > 0 ? TotalOTHours.ToString("F1") : "0";
    public int   TotalLateMinutes   { get; set; }
    public int   TotalEarlyMinutes  { get; set; }
    public int   TotalDeductionMinutes { get; set; }
    public string DeductionMinutesDisplay => TotalDeductionMinutes > 0 ? TotalDeductionMinutes.ToString() : "—";
    public string DeductionsDisplay => DeductionMinutesDisplay;
    public int   WorkingDays        { get; set; }
    /// <summary>
    /// Late days count as attended: 18 present, 2 late and 22 working days give 20/22*100 =
    /// 90.909..., shown as 90.9. Zero or fewer working days give 0 instead of dividing by zero.
    /// </summary>
    public decimal AttendanceRate   =>
        WorkingDays <= 0 ? 0 : Math.Round((decimal)(PresentDays + LateDays) / WorkingDays * 100, 1);
    public string AttendanceRateDisplay => $"{AttendanceRate}%";

    /// <summary>
    /// The bands are 95 and up, 80 to under 95, 60 to under 80, and under 60. RateTextBrush uses
    /// the same bands, and each read builds a new brush.
    /// </summary>
    public SolidColorBrush RateBrush => AttendanceRate >= 95 ? TB("#DCFCE7")
        : AttendanceRate >= 80 ? TB("#FEF3C7")
        : AttendanceRate >= 60 ? TB("#FFEDD5")
        : TB("#FEE2E2");
    public SolidColorBrush RateTextBrush => AttendanceRate >= 95 ? TB("#166534")
        : AttendanceRate >= 80 ? TB("#92400E")
        : AttendanceRate >= 60 ? TB("#9A3412")
        : TB("#991B1B");

    private static SolidColorBrush TB(string hex) =>
        new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Only the listed names are announced, so HolidayDays, WorkingDays, DeductionsDisplay and the
    /// identity fields get no change event.
    /// </summary>
    public void Notify()
    {
        foreach (var n in new[] { nameof(PresentDays), nameof(AbsentDays), nameof(LateDays),
            nameof(LeaveDays), nameof(TotalWorkHours), nameof(TotalWorkHoursDisplay),
            nameof(TotalOTHours), nameof(TotalOTHoursDisplay),
            nameof(TotalLateMinutes), nameof(TotalEarlyMinutes), nameof(TotalDeductionMinutes), nameof(DeductionMinutesDisplay),
            nameof(AttendanceRate), nameof(AttendanceRateDisplay), nameof(RateBrush), nameof(RateTextBrush) })
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
