/*
 * Holds one attendance row read from a device for review and import in a WPF view, plus a plain
 * record describing a device. Only IsSelected, EmpCode, EmpName and ImportStatus raise change
 * notifications, so a bound view will not refresh when other properties are changed after binding.
 * Setting ImportStatus also notifies the two brush properties, which map the status, given in
 * English or Arabic, to a background and a text color.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
namespace Work_Hub.Attendance.Attendance2 {
    public class DeviceAttendanceRecord : INotifyPropertyChanged {
        /// <summary>
        /// Starts true, so every new row begins selected.
        /// </summary>
        private bool _isSelected = true;
        public bool IsSelected { get => _isSelected; set { _isSelected = value; OnP("IsSelected"); } }

        private string _empCode = "";
        public string EmpCode { get => _empCode; set { _empCode = value; OnP("EmpCode"); } }

        private string _empName = "";
        public string EmpName { get => _empName; set { _empName = value; OnP("EmpName"); } }

        public bool IsMatched { get; set; }
        public DateTime AttDate { get; set; }

        public DateTime? CheckIn { get; set; }
        public DateTime? CheckOut { get; set; }

        public DateTime? Punch1 { get; set; }
        public DateTime? Punch2 { get; set; }
        public DateTime? Punch3 { get; set; }
        public DateTime? Punch4 { get; set; }
        public DateTime? Punch5 { get; set; }
        public DateTime? Punch6 { get; set; }

        public decimal  WorkHours { get; set; }
        public decimal  BreakHours { get; set; }
        public int      DeviceId { get; set; }
        public int      LocationCode { get; set; }
        public string DeviceName { get; set; } = "";
        public string CheckInMethod { get; set; } = "Device";
        public string CheckOutMethod { get; set; } = "Device";

        private string _importStatus = "New";

        public string ImportStatus
        {
            get => _importStatus;
            // The extra notifications are needed because both brushes are computed from the
            // status; without them, bound colors would keep showing the previous status.
            set { _importStatus = value; OnP(nameof(ImportStatus)); OnP(nameof(ImportStatusColor)); OnP(nameof(ImportStatusTextColor)); }
        }

        /// <summary>
        /// Each read builds a new brush. Matching is exact and case-sensitive, so any other text,
        /// such as "new" in lowercase, falls through to the default brush.
        /// </summary>
        public SolidColorBrush ImportStatusColor => _importStatus switch
        {
            "New" or "جديد" => new(
                (Color)ColorConverter.ConvertFromString("#DCFCE7")),
            "Update" or "تحديث" => new(
                (Color)ColorConverter.ConvertFromString("#FEF3C7")),
            "إكمال" or "Complete" => new(
                (Color)ColorConverter.ConvertFromString("#DBEAFE")),
            "مكرر" or "Duplicate" => new(
                (Color)ColorConverter.ConvertFromString("#FEE2E2")),
            _ => new((Color)ColorConverter.ConvertFromString("#F1F5F9")),
        };

        /// <summary>
        /// Uses the same status groups as ImportStatusColor, so a new status must be added to both
        /// switches to keep its background and text colors paired.
        /// </summary>
        public SolidColorBrush ImportStatusTextColor => _importStatus switch
        {
            "New" or "جديد" => new(
                (Color)ColorConverter.ConvertFromString("#166534")),
            "Update" or "تحديث" => new(
                (Color)ColorConverter.ConvertFromString("#92400E")),
            "إكمال" or "Complete" => new(
                (Color)ColorConverter.ConvertFromString("#1E40AF")),
            "مكرر" or "Duplicate" => new(
                (Color)ColorConverter.ConvertFromString("#991B1B")),
            _ => new((Color)ColorConverter.ConvertFromString("#475569")),
        };

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The null-conditional call skips raising the event when nothing has subscribed.
        /// </summary>
        private void OnP(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
    /// <summary>
    /// Plain data with no change notification, so edits after binding do not reach the view.
    /// </summary>
    public class DeviceComboItem
    {
        public int Id { get; set; }
        public int Port { get; set; }
        public int LocationCode { get; set; }
        public string DisplayName { get; set; } = "";
        public string IpAddress { get; set; } = "";
        public string DeviceType { get; set; } = "";
    }

}
