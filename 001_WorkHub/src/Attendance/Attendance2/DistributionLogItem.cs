/*
 * Holds one row of a distribution log for WPF binding. Plain properties carry the time, employee,
 * device, action and message, while Status drives two computed brushes. Setting Status raises
 * change notifications for itself and both brushes, so bound views recolour together.
 * EmployeeComboItem pairs an employee code with display text.
 */
#nullable enable
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.Attendance.Attendance2
{
    /// <summary>
    /// عنصر لعرض نتيجة التسجيل في سجل التوزيع
    /// </summary>
    public class DistributionLogItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Only Status raises this event, so changes to the other properties after binding are not
        /// pushed to views.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnP(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));

        /// <summary>
        /// Stamped with local time when the object is constructed, not when it is displayed.
        /// </summary>
        public DateTime Time { get; set; } = DateTime.Now;
        public string EmpName { get; set; } = "";
        public string ? DeviceName { get; set; } = "";
        public string Action { get; set; } = "";
        public string Message { get; set; } = "";

        /// <summary>
        /// Starts as "Pending", so a new item shows the pending colours.
        /// </summary>
        private string _status = "Pending";
        public string Status
        {
            get => _status;
            // The brush properties have no setters, so their notifications must come from here or
            // bound colours would stay stale.
            set { _status = value; OnP(nameof(Status)); OnP(nameof(StatusColor)); OnP(nameof(StatusTextColor)); }
        }

        /// <summary>
        /// Matches either the English or the Arabic status word. Any other value, such as
        /// "Skipped", falls to the neutral default. Each read builds a new brush.
        /// </summary>
        public SolidColorBrush StatusColor => _status switch
        {
            "Success" or "نجح" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCFCE7")),
            "Failed" or "فشل" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEE2E2")),
            "Pending" or "قيد التنفيذ" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEF3C7")),
            _ => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"))
        };

        public SolidColorBrush StatusTextColor => _status switch
        {
            "Success" or "نجح" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#166534")),
            "Failed" or "فشل" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#991B1B")),
            "Pending" or "قيد التنفيذ" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#92400E")),
            _ => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#475569"))
        };
    }

    public class EmployeeComboItem
    {
        public string EmpCode { get; set; } = "";
        public string DisplayName { get; set; } = "";
    }
}
