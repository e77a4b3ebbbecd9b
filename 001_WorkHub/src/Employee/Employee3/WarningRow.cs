/*
 * Plain data holder for one warning, pairing raw values with ready-made display text and WPF
 * brushes for its type and level.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Employee.Employee3
{
    public class WarningRow
    {
        public int    Id               { get; set; }
        public string warning_code     { get; set; } = "";
        public string emp_name         { get; set; } = "";
        public string subject          { get; set; } = "";
        public string warning_type     { get; set; } = "";
        public string type_display     { get; set; } = "";
        /// <summary>
        /// Until assigned, both type and level colours default to white text on gray.
        /// </summary>
        public SolidColorBrush type_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush type_fg { get; set; } = Brushes.White;
        public int    warning_level    { get; set; }
        public string level_display    { get; set; } = "";
        public SolidColorBrush level_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush level_fg { get; set; } = Brushes.White;
        /// <summary>
        /// Nullable, so an undated warning stays null.
        /// </summary>
        public DateTime? warning_date  { get; set; }
        /// <summary>
        /// Shows a dash, not empty text, when no payroll value is assigned.
        /// </summary>
        public string payroll_display  { get; set; } = "—";
        public bool   acknowledged     { get; set; }
        public string ack_display      { get; set; } = "";
    }
}
