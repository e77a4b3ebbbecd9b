/*
 * Holds one presence-gap record and turns its stored fields into display text, a hex color string
 * and a brush. It covers dates, battery level, trigger rule, response status and review status.
 * One static language flag, shared by every instance and seeded from App.Language, chooses between
 * the two label sets. SetLanguage changes it for all rows at once, and the display properties pick
 * up the new value the next time they are read.
 */
namespace Work_Hub.Attendance.Attendance5;

public class PresenceGapRow
{
    /// <summary>
    /// Static, so one SetLanguage call switches every row; 0 selects the first label of each pair,
    /// and any other value selects English.
    /// </summary>
    private static int _lang = App.Language;

    public static void SetLanguage(int lang) => _lang = lang;

    public int DbId { get; set; }
    public string GapCode { get; set; } = "";
    public string EmpCode { get; set; } = "";
    public string EmpName { get; set; } = "";
    public string JobName { get; set; } = "";
    public DateTime? StartedAt { get; set; }
    public DateTime? EndedAt { get; set; }
    public int Minutes { get; set; }
    public string TriggerRule { get; set; } = "";
    public decimal? LastLat { get; set; }
    public decimal? LastLng { get; set; }
    public int LastDistanceM { get; set; }
    public int? BatteryPct { get; set; }
    public bool WasRebooted { get; set; }
    public string DevicePlatform { get; set; } = "";
    public DateTime? ChallengeSentAt { get; set; }
    public DateTime? ChallengeRespondedAt { get; set; }
    public string ResponseStatus { get; set; } = "Pending";
    public int AlertsSent { get; set; }
    public string ReviewStatus { get; set; } = "Pending";
    public string ReviewNote { get; set; } = "";
    public string StartDisplay => StartedAt?.ToString("yyyy-MM-dd HH:mm") ?? "—";
    /// <summary>
    /// A null EndedAt means the gap has not closed, so the end shows as ongoing rather than the
    /// dash used for a missing start.
    /// </summary>
    public string EndDisplay => EndedAt?.ToString("yyyy-MM-dd HH:mm") ?? (_lang == 0 ? "مستمرة" : "ongoing");
    public string BatteryDisplay => BatteryPct.HasValue ? $"{BatteryPct.Value}%" : "—";

    /// <summary>
    /// Unrecognised rule codes fall through unchanged, so a new rule still shows its raw code.
    /// </summary>
    public string RuleDisplay => TriggerRule switch
    {
        "Still" => _lang == 0 ? "سكون" : "Still",
        "Outside" => _lang == 0 ? "خارج النطاق" : "Outside",
        "NoHeartbeat" => _lang == 0 ? "انقطاع النبضة" : "No heartbeat",
        _ => TriggerRule,
    };

    public int DeductedMinutes { get; set; }

    /// <summary>
    /// Any status other than the two known values, including the empty string, reads as pending.
    /// </summary>
    public string ResponseDisplay => ResponseStatus switch
    {
        "Confirmed" => _lang == 0 ? "أكّد" : "Confirmed",
        "Missed" => _lang == 0 ? "فوّت" : "Missed",
        _ => _lang == 0 ? "بانتظار" : "Pending",
    };

    public string ReviewDisplay => ReviewStatus switch
    {
        "Excused" => _lang == 0 ? "معذورة" : "Excused",
        "Deducted" => _lang == 0 ? "مخصومة" : "Deducted",
        _ => _lang == 0 ? "بانتظار" : "Pending",
    };

    /// <summary>
    /// Follows ReviewDisplay case for case: the two known statuses get their own colors and
    /// everything else gets the pending color.
    /// </summary>
    public string ReviewColor => ReviewStatus switch
    {
        "Excused" => "#22C55E",
        "Deducted" => "#EF4444",
        _ => "#F59E0B",
    };

    /// <summary>
    /// A new brush is built on each read; if ReviewColor cannot be parsed, the conversion throws
    /// and gray is returned instead.
    /// </summary>
    public System.Windows.Media.SolidColorBrush ReviewBrush
    {
        get
        {
            try
            {
                return new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ReviewColor));
            }
            catch
            {
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
            }
        }
    }
}
