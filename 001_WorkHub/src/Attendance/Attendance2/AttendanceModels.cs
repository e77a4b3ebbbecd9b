/*
 * Models for attendance screens: a work location with a display label, and a daily attendance row
 * per employee that raises PropertyChanged so bindings refresh. The row holds check-in, check-out
 * and four break punches. Display strings show times past midnight as hours beyond 24, counted
 * from the attendance date. Edited HH:mm text is parsed back into dates, and every punch setter
 * recomputes WorkHours from the in/out span minus break pairs. Status keys map to display text
 * through a static dictionary that SetLanguage swaps, and brushes are picked from the status key
 * or the location in-range flags.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.Attendance.Attendance2;
/// <summary>
/// Label appends the project only when it is non-empty and not already inside the name, ignoring
/// case. For example, "Site A" with "North" gives "Site A · North", while "North Gate" with "north"
/// stays "North Gate".
/// </summary>
public class WorkLocationInfo
{
    public short Code { get; set; }
    public string Name { get; set; } = "";
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public int GeofenceRadius { get; set; } = 200;
    public string Project { get; set; } = "";
    /// <summary>الاسم · المشروع</summary>
    public string Label => Project.Length > 0
        && Name.IndexOf(Project, System.StringComparison.OrdinalIgnoreCase) < 0
        ? $"{Name} · {Project}" : Name;
}

public class DailyAttendanceItem : INotifyPropertyChanged
{
    public string EmpId { get; set; } = "";
    public string EmpCode { get; set; } = "";
    public string EmpName { get; set; } = "";
    public string DeptName { get; set; } = "";
    private DateTime _attendanceDate = DateTime.Today;
    /// <summary>
    /// Every display string passes the attendance date to ExtendedClock, so they are re-announced
    /// here. Work hours are not recomputed because they depend only on differences between punches.
    /// </summary>
    public DateTime AttendanceDate { get => _attendanceDate; set { _attendanceDate = value; OnP(nameof(AttendanceDate)); OnP(nameof(CheckInDisplay)); OnP(nameof(CheckOutDisplay)); OnP(nameof(BreakDisplay)); } }
    public int ShiftId { get; set; }
    private DateTime? _checkInTime;
    /// <summary>
    /// Each punch setter raises its own properties first and then calls CalcWorkHours, which raises
    /// WorkHours in turn.
    /// </summary>
    public DateTime? CheckInTime { get => _checkInTime; set { _checkInTime = value; OnP(nameof(CheckInTime)); OnP(nameof(CheckInText)); OnP(nameof(CheckInDisplay)); CalcWorkHours(); } }
    private DateTime? _checkOutTime;
    public DateTime? CheckOutTime { get => _checkOutTime; set { _checkOutTime = value; OnP(nameof(CheckOutTime)); OnP(nameof(CheckOutText)); OnP(nameof(CheckOutDisplay)); CalcWorkHours(); } }

    // ===== وقت التشغيل: فوق 24 ساعة ليظهر تجاوز الدوام =====
    public static string ExtendedClock(DateTime? t, DateTime attendanceDate)
    {
        // A missing punch shows a placeholder rather than an empty string.
        if (!t.HasValue) return "--:--";
        var diff = t.Value - attendanceDate.Date;
        // Times before the attendance date, or 72 hours or more after it, fall back to a plain
        // HH:mm clock.
        if (diff < TimeSpan.Zero || diff.TotalHours >= 72) return t.Value.ToString("HH:mm");
        // For example, with attendance day D and a punch at 02:15 on D+1, diff is 26h15m, so the
        // result is "26:15".
        int hours = (int)Math.Floor(diff.TotalHours);
        return $"{hours:00}:{diff.Minutes:00}";
    }
    public string CheckInDisplay => ExtendedClock(_checkInTime, _attendanceDate);
    public string CheckOutDisplay => ExtendedClock(_checkOutTime, _attendanceDate);
    private DateTime? _punch2;
    public DateTime? Punch2 { get => _punch2; set { _punch2 = value; OnP(nameof(Punch2)); OnP(nameof(BreakOutTime)); OnP(nameof(BreakOutText)); OnP(nameof(BreakDisplay)); CalcWorkHours(); } }
    private DateTime? _punch3;
    public DateTime? Punch3 { get => _punch3; set { _punch3 = value; OnP(nameof(Punch3)); OnP(nameof(BreakInTime)); OnP(nameof(BreakInText)); OnP(nameof(BreakDisplay)); CalcWorkHours(); } }
    private DateTime? _punch4;
    /// <summary>
    /// Punch4 and Punch5 have no text editor or alias; they are only set directly.
    /// </summary>
    public DateTime? Punch4 { get => _punch4; set { _punch4 = value; OnP(nameof(Punch4)); OnP(nameof(BreakDisplay)); CalcWorkHours(); } }
    private DateTime? _punch5;
    public DateTime? Punch5 { get => _punch5; set { _punch5 = value; OnP(nameof(Punch5)); OnP(nameof(BreakDisplay)); CalcWorkHours(); } }
    // مدة فترة بين بصمتي خروج/دخول
    private static double PairMinutes(DateTime? o, DateTime? i)
    {
        // If either punch is missing, the pair counts as no break time.
        if (!o.HasValue || !i.HasValue) return 0;
        var d = i.Value - o.Value;
        // A negative span is treated as crossing midnight. Out at 23:50 and in at 00:20 on the
        // same date gives -23h30m, plus 24h is 30 minutes. Anything still negative is clamped to
        // 0.
        if (d.TotalHours < 0) d = d.Add(TimeSpan.FromHours(24));
        return d.TotalMinutes > 0 ? d.TotalMinutes : 0;
    }
    /// <summary>
    /// These aliases route through the Punch2/Punch3 setters, so notifications and the work-hours
    /// recalculation still run.
    /// </summary>
    public DateTime? BreakOutTime { get => Punch2; set => Punch2 = value; }
    public DateTime? BreakInTime { get => Punch3; set => Punch3 = value; }

    // التحرير بالنص — HH:mm أو HH:mm:ss
    public string CheckInText { get => Clock(_checkInTime); set => CheckInTime = ParseClock(value, _checkInTime, false); }
    public string CheckOutText { get => Clock(_checkOutTime); set => CheckOutTime = ParseClock(value, _checkOutTime, true); }
    public string BreakOutText { get => Clock(_punch2); set => Punch2 = ParseClock(value, _punch2, true); }
    public string BreakInText { get => Clock(_punch3); set => Punch3 = ParseClock(value, _punch3, true); }
    private static string Clock(DateTime? d) => d?.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) ?? "";
    /// <summary>
    /// The result is always anchored to the attendance date. The current value is passed in so that
    /// bad input can return it unchanged.
    /// </summary>
    private DateTime? ParseClock(string? v, DateTime? current, bool afterCheckIn)
    {
        v = (v ?? "").Trim();
        if (v.Length == 0) return null;
        // With the invariant culture, "8:30" and "08:30:15" both parse. A bare number such as "7"
        // parses as days, fails the under-one-day check, and leaves the value unchanged.
        if (!TimeSpan.TryParse(v, System.Globalization.CultureInfo.InvariantCulture, out var ts)
            || ts < TimeSpan.Zero || ts >= TimeSpan.FromDays(1))
            return current;
        // "00:00" on an empty field stays empty instead of creating a midnight punch.
        if (ts == TimeSpan.Zero && current is null) return null;
        var t = _attendanceDate.Date + ts;
        // وقت الخروج بعد منتصف الليل (ق12 صبحاً) = من نفس يوم العمل — ليس يوماً جديداً
        if (afterCheckIn && _checkInTime is { } cin && t < cin) t = t.AddDays(1);
        return t;
    }
    /// <summary>
    /// Only the punches that are present are joined, and each one uses the extended clock. The
    /// minutes summary is then appended.
    /// </summary>
    public string BreakDisplay => string.Join(" · ",
        new[] { Punch2, Punch3, Punch4, Punch5 }.Where(p => p.HasValue).Select(p => ExtendedClock(p, _attendanceDate)))
        + BreakExtra();
    // دقائق الفترات: 2-3 دائماً (استراحة)؛ 4-5 تُحسب فقط إن أُضيفت
    public int BreakMinutes => (Punch2 is null || Punch3 is null) ? -1
        : (int)Math.Round(PairMinutes(Punch2, Punch3) + PairMinutes(Punch4, Punch5));
    // تجاوز مدة الاستراحة المسموح بها من الشفت (يُعين من صفحة الحضور — 0 = غير محدد)
    public int BreakAllowMin { get; set; }
    /// <summary>
    /// With an allowance of 30 and 55 break minutes the excess is 25. An allowance of 0 or a
    /// BreakMinutes of -1 yields 0.
    /// </summary>
    public int BreakExcessMin => BreakAllowMin > 0 && BreakMinutes > BreakAllowMin ? BreakMinutes - BreakAllowMin : 0;
    private string BreakExtra()
    {
        var m = BreakMinutes;
        if (m < 0) return "";
        // App.Language 0 selects the Arabic unit, matching SetLanguage's use of 0 for Arabic.
        // English output looks like " (55m ⚠+25m)".
        var unit = App.Language == 0 ? "د" : "m";
        return $" ({m}{unit}" + (BreakExcessMin > 0 ? $" ⚠+{BreakExcessMin}{unit}" : "") + ")";
    }
    private string? _checkInMethod = "";
    public string CheckInMethod { get => _checkInMethod!; set { _checkInMethod = value; OnP(nameof(CheckInMethod)); } }
    public string CheckInPhoto { get; set; } = "";
    private string? _checkOutMethod = "";
    public string CheckOutMethod { get => _checkOutMethod!; set { _checkOutMethod = value; OnP(nameof(CheckOutMethod)); } }
    public string CheckOutPhoto { get; set; } = "";
    public int CheckInLocationId { get; set; }
    public int CheckOutLocationId { get; set; }
    public decimal CheckInLat { get; set; }
    public decimal CheckInLng { get; set; }
    public decimal CheckOutLat { get; set; }
    public decimal CheckOutLng { get; set; }
    public decimal FaceMatchScoreIn { get; set; }
    public decimal FaceMatchScoreOut { get; set; }
    private string? _checkInLocationName = "";
    /// <summary>
    /// The location brushes depend on whether a check-in exists and on CheckInInRange, so they are
    /// re-announced when the name changes.
    /// </summary>
    public string CheckInLocationName { get => _checkInLocationName!; set { _checkInLocationName = value; OnP(nameof(CheckInLocationName)); OnP(nameof(CheckInLocationColor)); OnP(nameof(CheckInLocationTextColor)); } }
    public short? CheckInLocationResolvedId { get; set; }
    public bool CheckInInRange { get; set; }
    /// <summary>
    /// There are three cases: one brush for in range, one for out of range, and a neutral one when
    /// there is no check-in. A new brush is built on every read.
    /// </summary>
    public SolidColorBrush CheckInLocationColor => _checkInTime != null ? (CheckInInRange ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCFCE7")!) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEE2E2")!)) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9")!);
    public SolidColorBrush CheckInLocationTextColor => _checkInTime != null ? (CheckInInRange ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#166534")!) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#991B1B")!)) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#94A3B8")!);
    private string? _checkOutLocationName = "";
    public string CheckOutLocationName { get => _checkOutLocationName!; set { _checkOutLocationName = value; OnP(nameof(CheckOutLocationName)); OnP(nameof(CheckOutLocationColor)); OnP(nameof(CheckOutLocationTextColor)); } }
    public short? CheckOutLocationResolvedId { get; set; }
    public bool CheckOutInRange { get; set; }
    public SolidColorBrush CheckOutLocationColor => _checkOutTime != null ? (CheckOutInRange ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCFCE7")!) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEE2E2")!)) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9")!);
    public SolidColorBrush CheckOutLocationTextColor => _checkOutTime != null ? (CheckOutInRange ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#166534")!) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#991B1B")!)) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#94A3B8")!);
    private decimal _workHours;
    /// <summary>
    /// CalcWorkHours writes WorkHours through this setter, and so can outside code. Any outside
    /// value is overwritten on the next punch change.
    /// </summary>
    public decimal WorkHours { get => _workHours; set { _workHours = value; OnP(nameof(WorkHours)); } }
    private decimal _overtimeHours;
    public decimal OvertimeHours { get => _overtimeHours; set { _overtimeHours = value; OnP(nameof(OvertimeHours)); } }
    private int _lateMinutes;
    public int LateMinutes { get => _lateMinutes; set { _lateMinutes = value; OnP(nameof(LateMinutes)); } }
    private int _earlyLeaveMinutes;
    public int EarlyLeaveMinutes { get => _earlyLeaveMinutes; set { _earlyLeaveMinutes = value; OnP(nameof(EarlyLeaveMinutes)); } }
    public int? SubsidiaryId { get; set; }
    public string SubsidiaryName { get; set; } = "";
    private string _statusKey = "Present";

    public TimeSpan? ShiftStart { get; set; }
    public TimeSpan? ShiftEnd { get; set; }
    public int GraceIn { get; set; }
    public int GraceOut { get; set; }

    // English key → Arabic display
    private static Dictionary<string, string> _statusDisplayMap = new()
    {
        { "Present", "حاضر" }, { "Absent", "غائب" }, { "Late", "متأخر" },
        { "OnLeave", "إجازة" }, { "Holiday", "عطلة" }, { "HalfDay", "نصف يوم" }
    };
    /// <summary>
    /// The map is static, so one call switches the display text for every row. 0 selects Arabic and
    /// any other value selects English, with the same six keys in both.
    /// </summary>
    public static void SetLanguage(int lang)
    {
        _statusDisplayMap = lang == 0
            ? new Dictionary<string, string> { { "Present", "حاضر" }, { "Absent", "غائب" }, { "Late", "متأخر" }, { "OnLeave", "إجازة" }, { "Holiday", "عطلة" }, { "HalfDay", "نصف يوم" } }
            : new Dictionary<string, string> { { "Present", "Present" }, { "Absent", "Absent" }, { "Late", "Late" }, { "OnLeave", "On Leave" }, { "Holiday", "Holiday" }, { "HalfDay", "Half Day" } };
    }

    /// <summary>
    /// Returns the current shared map, whose keys are status keys and whose values are their
    /// display text.
    /// </summary>
    public Dictionary<string, string> StatusOptions => _statusDisplayMap;

    /// <summary>English key: "Present", "Absent", "Late", etc. Display via Status.</summary>
    public string StatusKey { get => _statusKey; set { _statusKey = value; OnP(nameof(StatusKey)); OnP(nameof(Status)); OnP(nameof(StatusColor)); OnP(nameof(StatusTextColor)); } }
    /// <summary>Localized display text for current StatusKey.</summary>
    public string Status => _statusDisplayMap.TryGetValue(_statusKey, out var s) ? s : _statusKey;

    /// <summary>
    /// Any key not listed here gets the neutral brush. Status likewise shows an unknown key as-is.
    /// </summary>
    public SolidColorBrush StatusColor => _statusKey == "Present" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCFCE7")!)
        : _statusKey == "Absent" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEE2E2")!)
        : _statusKey == "Late" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEF3C7")!)
        : _statusKey == "OnLeave" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBEAFE")!)
        : _statusKey == "Holiday" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F3E8FF")!)
        : _statusKey == "HalfDay" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFEDD5")!)
        : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9")!);

    public SolidColorBrush StatusTextColor => _statusKey == "Present" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#166534")!)
        : _statusKey == "Absent" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#991B1B")!)
        : _statusKey == "Late" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#92400E")!)
        : _statusKey == "OnLeave" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E40AF")!)
        : _statusKey == "Holiday" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6B21A8")!)
        : _statusKey == "HalfDay" ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9A3412")!)
        : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#475569")!);
    private bool _isManual;
    public bool IsManual { get => _isManual; set { _isManual = value; OnP(nameof(IsManual)); } }
    private string? _manualReason = "";
    public string ManualReason { get => _manualReason!; set { _manualReason = value; OnP(nameof(ManualReason)); } }
    private string? _notes = "";
    public string Notes { get => _notes!; set { _notes = value; OnP(nameof(Notes)); } }
    public int ApprovedBy { get; set; }
    // تفاصيل نقل موقع الإشراف ليلتها (وارد/منقول + المشاريع) — للبروفايل فقط
    public string SiteMovesText { get; set; } = "";
    public int CompanyId { get; set; }
    public int DbId { get; set; }
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Used by every notifying setter, often several times in a row for dependent properties.
    /// </summary>
    private void OnP(string n) => PropertyChanged?.Invoke(this, new(n));
    /// <summary>
    /// For example, in at 08:00 and out at 17:00 with a 12:00–12:45 break gives 9 − 0.75 = 8.25.
    /// Unlike BreakMinutes, the Punch4/Punch5 pair is subtracted even when Punch2 or Punch3 is
    /// missing.
    /// </summary>
    private void CalcWorkHours()
    {
        if (_checkInTime != null && _checkOutTime != null)
        {
            var diff = _checkOutTime.Value - _checkInTime.Value;
            // An out time earlier than the in time is treated as an overnight shift and wrapped
            // forward by 24 hours.
            if (diff.TotalHours < 0) diff = diff.Add(TimeSpan.FromHours(24));
            var h = (decimal)diff.TotalHours;
            h -= (decimal)((PairMinutes(_punch2, _punch3) + PairMinutes(_punch4, _punch5)) / 60.0);
            // Breaks longer than the span clamp to 0, and the result is rounded to two decimals.
            WorkHours = Math.Round(h < 0 ? 0 : h, 2);
        }
        else { WorkHours = 0; }
    }
}
