/*
 * Holds one employee's attendance entry for data binding, raising PropertyChanged when status,
 * check-in or check-out change so bound controls refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Work_Hub.Training.Training2
{
    public class AttRow : INotifyPropertyChanged
    {
        public bool exists_in_db { get; set; }
        public string status
        {
            get => _st;
            // The icon is computed from _st and has no setter, so the status setter must also
            // announce status_icon.
            set { _st = value; Notify("status"); Notify("status_icon"); }
        }
        public string check_in
        {
            get => _ci;
            set { _ci = value; Notify("check_in"); }
        }
        public string check_out
        {
            get => _co;
            set { _co = value; Notify("check_out"); }
        }
        /// <summary>
        /// Any unlisted status, including null, shows the blank square.
        /// </summary>
        public string status_icon => _st switch
        {
            "Present" => "✅",
            "Absent" => "❌",
            "Late" => "⏰",
            "Excused" => "📝",
            _ => "⬜",
        };
        public event PropertyChangedEventHandler PropertyChanged;
        private void Notify(string p) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
        /// <summary>
        /// New rows start as Present, so the icon reads the check mark before any assignment.
        /// </summary>
        private string _st = "Present";
        private string _ci = "";
        private string _co = "";
        /// <summary>
        /// These auto-properties raise no notification, so later changes won't refresh bound
        /// controls.
        /// </summary>
        public string emp_code { get; set; } = "";
        public string emp_no { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string dept_name { get; set; } = "";
        public List<string> status_options { get; set; } = new();
    }
}
