/*
 * Holds one purchase commitment for display: plain properties carry the amounts, dates and status,
 * and read-only properties turn them into display text and WPF brushes for binding. The status
 * text depends on a language flag that every row shares. The flag is read from App.Language when
 * the type is first used and can be changed through SetLanguage. The class raises no change
 * notifications, so a bound view shows new text only when it reads the properties again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Stimulsoft.Report;
using Work_Hub;

namespace Work_Hub.Projects.Projects8
{
    public class CommitmentRow
    {
        public int    DbId           { get; set; }
        public string Code           { get; set; } = "";
        public string PoNumber       { get; set; } = "";
        public string ProjectCode    { get; set; } = "";
        public string ProjectName    { get; set; } = "";
        public string CostCode       { get; set; } = "";
        public string CategoryCode   { get; set; } = "";
        public string CategoryName   { get; set; } = "";
        public string Supplier       { get; set; } = "";
        public string ItemDesc       { get; set; } = "";
        public DateTime? PoDate      { get; set; }
        public decimal CommittedAmount  { get; set; }
        public decimal ReceivedAmount   { get; set; }
        public decimal InvoicedAmount   { get; set; }
        public decimal RemainingAmount  { get; set; }
        public DateTime? ExpectedDate   { get; set; }
        public DateTime? DeliveryDate   { get; set; }
        public int    DelayDays  { get; set; }
        /// <summary>
        /// The default is "Open". Any value not matched below, including an empty string, is shown
        /// and colored as Open.
        /// </summary>
        public string Status     { get; set; } = "Open";
        public string Notes      { get; set; } = "";

        /// <summary>
        /// A value of 0 selects Arabic status text; any other value selects English.
        /// </summary>
        private static int _lang = App.Language;

        public static void SetLanguage(int lang) => _lang = lang;

        /// <summary>
        /// A missing date shows as an em dash. Dates use a fixed year-month-day order whatever the
        /// culture.
        /// </summary>
        public string PoDateDisplay      => PoDate?.ToString("yyyy-MM-dd") ?? "—";
        public string ExpectedDisplay    => ExpectedDate?.ToString("yyyy-MM-dd") ?? "—";
        public string DeliveryDisplay    => DeliveryDate?.ToString("yyyy-MM-dd") ?? "—";
        /// <summary>
        /// "N2" uses the current culture's grouping with two decimals, so 1234.5 shows as 1,234.50
        /// under en-US.
        /// </summary>
        public string CommittedDisplay   => CommittedAmount.ToString("N2");
        public string ReceivedDisplay    => ReceivedAmount.ToString("N2");
        public string InvoicedDisplay    => InvoicedAmount.ToString("N2");
        public string RemainingDisplay   => RemainingAmount.ToString("N2");

        /// <summary>
        /// Any positive delay is shown in red; zero or negative delays use the dark default color.
        /// </summary>
        public string DelayColor => DelayDays > 0 ? "#EF4444" : "#1E293B";
        public SolidColorBrush DelayColorBrush
        {
            get
            {
                // A new brush is built on every read, and a failed parse falls back to gray.
                try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(DelayColor)); }
                catch { return new SolidColorBrush(Colors.Gray); }
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "closed" falls through to the Open branch.
        /// </summary>
        public string StatusDisplay => Status switch
        {
            "Partial"   => _lang == 0 ? "جزئي"   : "Partial",
            "Closed"    => _lang == 0 ? "مغلق"    : "Closed",
            "Cancelled" => _lang == 0 ? "ملغي" : "Cancelled",
            _           => _lang == 0 ? "مفتوح"      : "Open"
        };

        public string StatusColor => Status switch
        {
            "Partial"   => "#3B82F6",
            "Closed"    => "#22C55E",
            "Cancelled" => "#64748B",
            _           => "#F59E0B"
        };

        public SolidColorBrush StatusColorBrush
        {
            get
            {
                try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); }
                catch { return new SolidColorBrush(Colors.Gray); }
            }
        }
    }
}
