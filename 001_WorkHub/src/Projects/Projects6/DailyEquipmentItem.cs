/*
 * Holds one daily equipment record as a mutable data object whose string properties start empty,
 * and adds read-only display helpers that format the entry date and turn the status colour text
 * into a brush.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects6
{
    public class DailyEquipmentItem
    {
        /// <summary>
        /// Static, so one value is shared by every item; it is read from App.Language once when the
        /// class is first used, and SetLanguage replaces it for all items at once.
        /// </summary>
        private static int _lang = App.Language;
        public static void SetLanguage(int lang) => _lang = lang;

        public int      DbId           { get; set; }
        public string   Code           { get; set; } = "";
        public string   ProjectCode    { get; set; } = "";
        public string   ProjectName    { get; set; } = "";
        public string   ReportCode     { get; set; } = "";
        public string   EquipmentCode  { get; set; } = "";
        public string   EquipmentName  { get; set; } = "";
        public string   StatusCode     { get; set; } = "";
        public string   StatusName     { get; set; } = "";
        public string   StatusColor    { get; set; } = "";
        public string   OperatorName   { get; set; } = "";
        public string   BreakdownReason{ get; set; } = "";   // أسباب الأعطال إن وجدت
        public string   ActionTaken    { get; set; } = "";   // الإجراء التصحيحي/الوقائي
        public string   Responsible    { get; set; } = "";
        public string   ResponsibleName{ get; set; } = "";
        public string   Notes          { get; set; } = "";
        public DateTime? EntryDate     { get; set; }
        public decimal  WorkingHours   { get; set; }
        public decimal  IdleHours      { get; set; }
        public decimal  HourlyRate     { get; set; }
        public decimal  OperatingCost  { get; set; }
        public bool     IsDeleted      { get; set; }

        /// <summary>
        /// A missing date shows as a dash; 5 March 2024 shows as "2024-03-05".
        /// </summary>
        public string DateDisplay =>
            EntryDate?.ToString("yyyy-MM-dd") ?? "—";

        public SolidColorBrush StatusColorBrush
        {
            get
            {
                try
                {
                    // A blank StatusColor falls back to slate "#64748B". Text the converter cannot
                    // parse, such as "blue-ish", throws and is caught, giving gray instead. Each
                    // read builds a new brush.
                    return new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString(
                            string.IsNullOrWhiteSpace(StatusColor) ? "#64748B" : StatusColor));
                }
                catch { return new SolidColorBrush(Colors.Gray); }
            }
        }
    }
}
