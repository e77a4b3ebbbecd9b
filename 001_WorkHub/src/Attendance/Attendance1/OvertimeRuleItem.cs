/*
 * Holds one overtime rule for binding. Only ArabicName, EnglishName and OtType raise
 * PropertyChanged, so changes to Code, Multiplier, the hour limits or RequiresApproval do not
 * refresh bound views.
 */
using System.ComponentModel;

namespace Work_Hub.Attendance.Attendance1
{
    public class OvertimeRuleItem : INotifyPropertyChanged
    {
        public int Code { get; set; }
        private string _arabicName = "";
        public string ArabicName { get => _arabicName; set { _arabicName = value; OnP(nameof(ArabicName)); } }
        private string _englishName = "";
        public string EnglishName { get => _englishName; set { _englishName = value; OnP(nameof(EnglishName)); } }
        private string _otType = "";
        public string OtType  { get => _otType;  set { _otType  = value; OnP(nameof(OtType));  } }
        /// <summary>
        /// A new rule starts with a multiplier of 1.5 and with approval required.
        /// </summary>
        public double Multiplier       { get; set; } = 1.5;
        public double MaxDailyHours    { get; set; }
        public double MaxMonthlyHours  { get; set; }
        public bool   RequiresApproval { get; set; } = true;

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnP(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
