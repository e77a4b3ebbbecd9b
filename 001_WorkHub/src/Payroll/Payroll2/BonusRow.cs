/*
 * Holds one bonus entry as plain settable properties, pairing raw values such as the amount, dates
 * and status code with separate display strings and status colours; nothing here computes one from
 * the other.
 */
using Stimulsoft.Report.Components.DragDrop;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll2
{
    public class BonusRow
    {
        public int Id { get; set; }
        public string emp_id { get; set; } = "";
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string bonus_code { get; set; } = "";
        public string bonus_type { get; set; } = "";
        public string type_display { get; set; } = "";
        public decimal amount { get; set; }
        /// <summary>
        /// Both dates are nullable, so a row may carry no date. payroll_month_display is not
        /// derived from payroll_month here.
        /// </summary>
        public DateTime? bonus_date { get; set; }
        public DateTime? payroll_month { get; set; }
        public string payroll_month_display { get; set; } = "";
        public bool is_taxable { get; set; }
        public bool applied_to_payroll { get; set; }
        public string reason { get; set; } = "";
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        /// <summary>
        /// Until assigned, the status colours default to a gray background with white text.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
    }
}
