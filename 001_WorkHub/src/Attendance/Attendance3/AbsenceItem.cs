/*
 * A bindable record for one employee absence, used as a WPF data item. Each setter raises
 * PropertyChanged so bound views refresh as fields are edited. The status text and brushes are
 * computed on every read from IsExcused and the shared _lang flag, so the setters that affect them
 * also announce them.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Work_Hub.Attendance.Attendance3
{
    public class AbsenceItem : INotifyPropertyChanged
    {
        public int    Code           { get; set; }
        public int    EmpId          { get; set; }
        public string EmpCode        { get; set; } = "";
        public string EmpName        { get; set; } = "";
        public string DeptName       { get; set; } = "";
        public int?   SubsidiaryId   { get; set; }
        public string SubsidiaryName { get; set; } = "";

        private DateTime _absenceDate = DateTime.Today;
        public DateTime AbsenceDate
        { get => _absenceDate; set { _absenceDate = value; OnP(nameof(AbsenceDate)); } }

        private string _absenceTypeKey = "Unexcused";
        public string AbsenceTypeKey
        {
            get => _absenceTypeKey;
            // Also announces the three status properties so bindings re-read them, even though
            // their values depend only on IsExcused and _lang.
            set { _absenceTypeKey = value; OnP(nameof(AbsenceTypeKey));
                  OnP(nameof(StatusDisplay)); OnP(nameof(StatusBrush)); OnP(nameof(StatusTextBrush)); }
        }

        private int _daysCount = 1;
        /// <summary>
        /// Values below 1 are stored as 1, so setting 0 or -3 gives a DaysCount of 1.
        /// </summary>
        public int DaysCount
        { get => _daysCount; set { _daysCount = value < 1 ? 1 : value; OnP(nameof(DaysCount)); } }

        private bool _isExcused;
        public bool IsExcused
        {
            get => _isExcused;
            set { _isExcused = value; OnP(nameof(IsExcused));
                  OnP(nameof(StatusDisplay)); OnP(nameof(StatusBrush)); OnP(nameof(StatusTextBrush)); }
        }

        private string _reason = "";
        public string Reason
        { get => _reason; set { _reason = value; OnP(nameof(Reason)); } }

        private decimal _deductionAmount;
        public decimal DeductionAmount
        { get => _deductionAmount; set { _deductionAmount = value; OnP(nameof(DeductionAmount)); } }

        // Display helpers
        public string StatusDisplay => IsExcused
            ? (_lang == 0 ? "بعذر"      : "Excused")
            : (_lang == 0 ? "بدون عذر"  : "Unexcused");

        /// <summary>
        /// A new brush is built from a hex string on each read, with one background color for
        /// excused and another for unexcused.
        /// </summary>
        public SolidColorBrush StatusBrush => IsExcused
            ? new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#DBEAFE"))
            : new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FEE2E2"));

        public SolidColorBrush StatusTextBrush => IsExcused
            ? new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E40AF"))
            : new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#991B1B"));

        /// <summary>
        /// Shared by all instances: 0 selects the Arabic status text and any other value selects
        /// English. Changing it raises no notification, so bound text stays the same until a status
        /// property is announced again.
        /// </summary>
        internal static int _lang;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event even when a setter stores an unchanged value, and does nothing when
        /// there are no subscribers.
        /// </summary>
        private void OnP(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
