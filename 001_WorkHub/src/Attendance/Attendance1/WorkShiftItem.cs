/*
 * Holds one work shift's settings (names, time strings, break, grace, flex window and flags) and
 * raises PropertyChanged when its string values change, so bound views can refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Work_Hub.Attendance.Attendance1
{
    public class WorkShiftItem : INotifyPropertyChanged
    {
        public int    Code       { get; set; }
        /// <summary>
        /// Each string setter stores the value and then raises the event every time, even when the
        /// new value equals the old one.
        /// </summary>
        public string ArabicName { get => _arabicName; set { _arabicName = value; OnPropertyChanged(nameof(ArabicName)); } }
        public string EnglishName{ get => _englishName; set { _englishName = value; OnPropertyChanged(nameof(EnglishName)); } }
        public string StartTime  { get => _startTime; set { _startTime = value; OnPropertyChanged(nameof(StartTime)); } }
        public string EndTime    { get => _endTime; set { _endTime = value; OnPropertyChanged(nameof(EndTime)); } }
        public string BreakStart { get => _breakStart; set { _breakStart = value; OnPropertyChanged(nameof(BreakStart)); } }
        public string BreakEnd   { get => _breakEnd; set { _breakEnd = value; OnPropertyChanged(nameof(BreakEnd)); } }
        /// <summary>
        /// The numeric and boolean properties are plain auto-properties, so changing them sends no
        /// change notice to bindings.
        /// </summary>
        public int BreakDurationMin { get; set; }
        public int GraceInMin       { get; set; }
        public int GraceOutMin      { get; set; }
        public decimal MinHours      { get; set; }
        public bool IsNightShift     { get; set; }
        public bool IsFlexible       { get; set; }
        public bool AllowSplitBreak    { get; set; }
        /// <summary>
        /// The backing fields start empty rather than null, so a new item reads as blank text.
        /// </summary>
        private string _arabicName = ""; private string _englishName = "";
        private string _startTime  = ""; private string _endTime  = "";
        private string _breakStart = ""; private string _breakEnd = "";
        /// <summary>
        /// This starts true for a new item and, like the other flags, raises no notification.
        /// </summary>
        public bool   EmployeeBreak       { get; set; } = true;
        public string FlexStartFrom { get => _flexStartFrom; set { _flexStartFrom = value; OnPropertyChanged(nameof(FlexStartFrom)); } }
private string _flexStartFrom = "";
        public string FlexStartTo { get => _flexStartTo; set { _flexStartTo = value; OnPropertyChanged(nameof(FlexStartTo)); } }
private string _flexStartTo = "";
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is null while nothing is subscribed, and ?. then skips the raise.
        /// </summary>
        protected void OnPropertyChanged(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
