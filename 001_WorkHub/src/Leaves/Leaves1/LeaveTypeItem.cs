/*
 * Holds one leave type's settings as a bindable record whose other properties start with preset
 * defaults. Only ArabicName, EnglishName and GenderSpecific raise PropertyChanged when set, so
 * bound views refresh just those three.
 */
using System.Windows;
namespace Work_Hub.Leaves.Leaves1 {
    public class LeaveTypeItem : System.ComponentModel.INotifyPropertyChanged {
        public int Code { get; set; }
        private string _arabicName = "";
        public string ArabicName { get => _arabicName; set { _arabicName = value; OnP("ArabicName"); } }
        private string _englishName = "";
        public string EnglishName { get => _englishName; set { _englishName = value; OnP("EnglishName"); } }
        /// <summary>
        /// The remaining properties are plain auto-properties, so changing them in code does not
        /// notify bound views.
        /// </summary>
        public double DefaultDays { get; set; } = 21;
        public bool IsPaid { get; set; } = true;
        public bool IsCarryForward { get; set; } = false;
        public double MaxCarryDays { get; set; } = 0;
        public bool RequiresAttachment { get; set; } = false;
        public double MinDaysPerRequest { get; set; } = 0.5;
        public double MaxDaysPerRequest { get; set; } = 0;
        public int AdvanceNoticeDays { get; set; } = 0;
        private string _genderSpecific = "A";
        public string GenderSpecific { get => _genderSpecific; set { _genderSpecific = value; OnP("GenderSpecific"); } }
        public bool DeductFromSalary { get; set; } = false;
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The name passed in must match the property name exactly, or listeners will not refresh
        /// that property.
        /// </summary>
        private void OnP(string n) { PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n)); }
    }
}
