/*
 * Holds one daily site report as plain data, plus read-only display properties computed on every
 * read from ReportDate and Status. One static language value, shared by every instance, picks the
 * label text. StatusColor supplies a hex string that StatusColorBrush turns into a brush.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Projects.Projects6
{
    public class DailyReportItem
    {
        /// <summary>
        /// Changes the label language for all instances at once, because _lang is static.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;
        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public string ProjectName { get; set; } = "";
        public DateTime? ReportDate { get; set; }
        public string EngineerCode { get; set; } = "";
        public string EngineerName { get; set; } = "";
        public string WeatherCode { get; set; } = "";
        public string WeatherName { get; set; } = "";
        public decimal Temperature { get; set; }
        public int WorkersCount { get; set; }
        public int EquipmentCount { get; set; }
        public string WorksDone { get; set; } = "";
        public string WorksPlanned { get; set; } = "";
        public decimal DailyProgressPct { get; set; }
        public string MaterialsReceived { get; set; } = "";
        public string Obstacles { get; set; } = "";
        public string ConsultantNotes { get; set; } = "";
        public string SafetyIncidents { get; set; } = "";
        public string Status { get; set; } = "Draft";

        /// <summary>
        /// Read once from App.Language when the type is first used. 0 selects the Arabic labels and
        /// any other value selects English.
        /// </summary>
        private static int _lang = App.Language;
        public string DateDisplay => ReportDate?.ToString("yyyy-MM-dd") ?? "—";
        /// <summary>
        /// Any status other than Submitted or Approved, including an empty one, shows the Draft
        /// label.
        /// </summary>
        public string StatusDisplay => Status switch
        {
            "Submitted" => _lang == 0 ? "مرفوع" : "Submitted",
            "Approved" => _lang == 0 ? "معتمد" : "Approved",
            _ => _lang == 0 ? "مسودة" : "Draft"
        };
        /// <summary>
        /// Unknown statuses get the same grey as Draft.
        /// </summary>
        public string StatusColor => Status switch
        {
            "Submitted" => "#3B82F6",
            "Approved" => "#22C55E",
            _ => "#64748B"
        };
        public System.Windows.Media.SolidColorBrush StatusColorBrush
        {
            get
            {
                try
                {
                    // A new brush is built on every read.
                    return new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(StatusColor));
                }
                catch
                {
                    // Gray is used if the colour string cannot be parsed.
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
            }
        }
    }
}
