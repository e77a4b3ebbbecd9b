/*
 * A bindable row of one employee's monthly attendance figures, where every display string and
 * brush is computed from the settable counts each time its getter runs. Rate combines PresentDays,
 * LateDays and WorkingDays, and then drives RateDisplay and both rate brushes. TB turns each hex
 * literal into a new brush on every call.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.Attendance.Attendance1;

/// <summary>
/// Dept × Emp 對照報表列 — 顯示指定月份、指定部門內每位員工的出勤統計。
///
/// 鎖定單一 Dept 後把該 Dept 內所有員工列出。
///
/// 欄位分兩組：
///   • 統計值（PresentDays / LateDays / ...）— 顯示實際資料
///   • 工時欄位 — TotalWorkHours / TotalOT / Deductions
///
/// 若該員工無資料 → 全為 0 或 "—"，方便對照「哪些員工沒有打卡」。
/// </summary>
public class DeptEmpSummary : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    // ── 基本資訊 ─────────────────────────────────────────────
    public string EmpId   { get; set; } = "";
    public string EmpCode { get; set; } = "";
    public string EmpName { get; set; } = "";

    // ── 出勤統計 ─────────────────────────────────────────────
    public int PresentDays { get; set; }
    public int AbsentDays  { get; set; }
    public int LateDays    { get; set; }
    public int LeaveDays   { get; set; }

    // ── 工時 ─────────────────────────────────────────────────
    /// <summary>總工時（小時），0 則顯示成「0」。</summary>
    public decimal TotalWorkHours { get; set; }
    /// <summary>
    /// Positive hours show one decimal place, so 8 becomes "8.0"; zero or negative hours show "0".
    /// </summary>
    public string TotalWorkHoursDisplay =>
        TotalWorkHours > 0 ? TotalWorkHours.ToString("F1") : "0";

    /// <summary>總 OT 計算工時（小時）。</summary>
    public decimal TotalOT { get; set; }
    /// <summary>
    /// This uses the same rule as TotalWorkHoursDisplay, so positive OT shows one decimal and
    /// anything else shows "0".
    /// </summary>
    public string TotalOTDisplay =>
        TotalOT > 0 ? TotalOT.ToString("F1") : "0";

    /// <summary>遲到合計（分鐘）。</summary>
    public int TotalLateMinutes  { get; set; }
    /// <summary>早退合計（分鐘）。</summary>
    public int TotalEarlyMinutes { get; set; }
    /// <summary>總扣款分鐘。</summary>
    public int TotalDeductionMinutes { get; set; }
    /// <summary>扣款顯示字串：0 分「—」、否則分鐘數。</summary>
    public string DeductionMinutesDisplay =>
        TotalDeductionMinutes <= 0 ? "—" : $"{TotalDeductionMinutes}";

    /// <summary>舊欄位保留。已改名。</summary>
    public string DeductionsDisplay => DeductionMinutesDisplay;

    /// <summary>該月份工作日數。</summary>
    public int WorkingDays { get; set; }

    /// <summary>出勤率 = (正常 + 遲到) ÷ WorkingDays × 100。</summary>
    public decimal Rate
    {
        get
        {
            // This avoids division by zero, so a month with no working days reports 0%.
            if (WorkingDays <= 0) return 0m;
            // Late days count as attended, and the result is not clamped to 100. For example, 18
            // present plus 2 late over 22 working days gives 20 / 22 * 100 = 90.909..., which
            // rounds to 90.9.
            return Math.Round(
                (PresentDays + LateDays) / (decimal)WorkingDays * 100m, 1);
        }
    }
    public string RateDisplay => $"{Rate}%";

    // 出勤率背景色：≥95 綠 / 80-94 黃 / 60-79 橘 / <60 紅
    public SolidColorBrush RateBrush
    {
        get
        {
            // The bands are checked from highest down, so the first match wins; 90.9 gets the
            // second, yellow, band.
            if (Rate >= 95m) return TB("#DCFCE7");
            if (Rate >= 80m) return TB("#FEF3C7");
            if (Rate >= 60m) return TB("#FFEDD5");
            return TB("#FEE2E2");
        }
    }
    public SolidColorBrush RateTextBrush
    {
        get
        {
            // These bands match RateBrush, so each background keeps its paired text colour.
            if (Rate >= 95m) return TB("#166534");
            if (Rate >= 80m) return TB("#92400E");
            if (Rate >= 60m) return TB("#9A3412");
            return TB("#991B1B");
        }
    }

    // ── 同列 Rank（該部門內第幾名）─────────────────────────
    public int Rank { get; set; }
    public SolidColorBrush RankBrush
    {
        get
        {
            // Only ranks 1 to 3 get distinct colours; 0 or any other rank falls to the default.
            switch (Rank)
            {
                case 1: return TB("#F59E0B");
                case 2: return TB("#94A3B8");
                case 3: return TB("#CD7F32");
                default: return TB("#64748B");
            }
        }
    }

    /// <summary>
    /// Each call parses the hex string and returns a new brush instance.
    /// </summary>
    private static SolidColorBrush TB(string hex)
        => new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString(hex));
}
