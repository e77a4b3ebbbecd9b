/*
 * Presents one job title's presence-tracking settings as a display row, turning nullable numeric
 * settings into text and the enabled flag into a localized label and a colored brush. A null
 * setting is shown as an "inherit" word. The language is shared by all rows through a static field
 * that starts from App.Language and is changed by SetLanguage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Work_Hub.Attendance.Attendance5
{
    public class PresenceJobRow
    {
        public int DbId { get; set; }
        public int JobTitleId { get; set; }
        public string JobName  { get; set; } = "";
        public bool IsEnabled  { get; set; }
        /// <summary>
        /// Nullable settings: null means this job sets no value of its own, and D shows the inherit
        /// word for it.
        /// </summary>
        public int? StillMinutes    { get; set; }
        public int? OutsideMinutes  { get; set; }
        public int? HeartbeatMinutes { get; set; }
        public int? MaxChecks       { get; set; }
        public int? MinGapChecks    { get; set; }
        public int? AlertCount      { get; set; }
        public int? AlertInterval   { get; set; }
        public int? Grace           { get; set; }
        public int? SkipUsed        { get; set; }
        public int EmpCount { get; set; }
        public string Notes { get; set; } = "";

        /// <summary>
        /// Because this field is static, one SetLanguage call affects every row. A value of 0
        /// selects the Arabic text and any other value selects English.
        /// </summary>
        static int _lang = App.Language;
        public static void SetLanguage(int lang) { _lang = lang; }
        static string Inherit => _lang == 0 ? "يرث" : "inherit";

        public string EnabledDisplay => IsEnabled ? (_lang==0?"مفعَّلة":"On") : (_lang==0?"معطَّلة":"Off");
        /// <summary>
        /// Green when enabled, slate when disabled. If the hex string fails to convert, the catch
        /// falls back to a gray brush.
        /// </summary>
        public SolidColorBrush EnabledBrush
        { get { try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(IsEnabled ? "#22C55E" : "#94A3B8")); } catch { return new SolidColorBrush(Colors.Gray); } } }

        /// <summary>
        /// Invariant culture keeps the number text the same whatever the current culture is, so 15
        /// shows as "15".
        /// </summary>
        static string D(int? v) => v.HasValue ? v.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : Inherit;
        public string StillDisplay     => D(StillMinutes);
        public string OutsideDisplay   => D(OutsideMinutes);
        public string BeatDisplay      => D(HeartbeatMinutes);
        public string MaxChecksDisplay => D(MaxChecks);
    }
}
