/*
 * Holds one onboarding record as plain settable properties, pairing raw values with ready-made
 * display text, a bar width and brushes, with no logic linking them.
 */
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace Work_Hub.Recruitment.Recruitment5
{
    // ══════════════════════════════════════════════════════════════════════════
    // VIEW MODELS
    // ══════════════════════════════════════════════════════════════════════════
    public class OnboardRow
    {
        /// <summary>
        /// Text fields start as empty strings, so none reads null before being assigned.
        /// </summary>
        public string onboard_code { get; set; } = "";
        public string employee_name { get; set; } = "";
        public string department_name { get; set; } = "";
        public string start_date { get; set; } = "";
        /// <summary>
        /// Nothing keeps the percentage, its text, bar width and colour in step, so whoever fills a
        /// row must set each.
        /// </summary>
        public int completion_pct { get; set; }
        public string pct_display { get; set; } = "";
        public double progress_width { get; set; }
        /// <summary>
        /// Until assigned, the bar and status background stay gray and the status text white.
        /// </summary>
        public SolidColorBrush progress_color { get; set; } = Brushes.Gray;
        /// <summary>
        /// tasks_display does not follow these counts and must be set separately.
        /// </summary>
        public int total_tasks { get; set; }
        public int done_tasks { get; set; }
        public string tasks_display { get; set; } = "";
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
        public string due_date { get; set; } = "";
        public bool is_overdue { get; set; }
    }
}
