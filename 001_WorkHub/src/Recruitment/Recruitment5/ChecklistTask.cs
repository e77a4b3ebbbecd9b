/*
 * Holds one checklist task's values and an optional reference to a WPF CheckBox.
 */
using System;
using System.Windows.Controls;

namespace Work_Hub.Recruitment.Recruitment5
{
    public class ChecklistTask
    {
        public int id { get; set; }
        public string task_name { get; set; } = "";
        public string assigned_to { get; set; } = "";
        /// <summary>
        /// Null means the task has no due date.
        /// </summary>
        public DateTime? due_date { get; set; }
        public bool is_completed { get; set; }
        public CheckBox? chk { get; set; }
    }
}
