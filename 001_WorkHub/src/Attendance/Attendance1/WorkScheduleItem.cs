/*
 * Holds one work schedule row for WPF binding: its names, its schedule type and, for each of the
 * seven days, a shift code plus an off flag. Each day is exposed four ways: the raw ShiftId, the
 * Off flag, a combined Value where -1 means off, and a Display text. Every setter ends in
 * NotifyDay, which raises changes for all four day properties so bound controls stay in step.
 * Display text looks shift codes up in the static ShiftsList, which is shared by every item and
 * filled from outside.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>
    /// A code and name pair for a shift. ToString returns DisplayName, so a control that shows
    /// items through ToString shows the name.
    /// </summary>
    public class ShiftLookupItem
    {
        public int    Code        { get; set; }
        public string DisplayName { get; set; } = "";
        public override string ToString() => DisplayName;
    }
    public class WorkScheduleItem : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Any Value setter given -1 marks the day off and stores shift id 0. Any Value getter
        /// returns -1 while the day's Off flag is set.
        /// </summary>
        public const int OFF_VALUE = -1; // قيمة الإجازة في Combobox

        /// <summary>
        /// Static, so one list serves every schedule item. If a code is missing from it, GetDisp
        /// shows the bare number, for example "7".
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<ShiftLookupItem> ShiftsList { get; }
            = new();

        public int    Code           { get; set; }

        private string _arabicName = "";
        private string _englishName = "";
        public string ArabicName  { get => _arabicName;  set { _arabicName  = value; OnP(nameof(ArabicName));  } }
        public string EnglishName { get => _englishName; set { _englishName = value; OnP(nameof(EnglishName)); } }

        private string _scheduleType = "weekly";
        public string ScheduleType
        {
            get => _scheduleType;
            // ScheduleTypeDisplay is derived from this field, so both names are raised.
            set { _scheduleType = value; OnP(nameof(ScheduleType)); OnP(nameof(ScheduleTypeDisplay)); }
        }
        /// <summary>
        /// App.Language 0 gives the Arabic label, any other value gives English. An unrecognised
        /// type is shown as stored.
        /// </summary>
        public string ScheduleTypeDisplay => _scheduleType switch
        {
            "weekly"   => App.Language == 0 ? "أسبوعي"  : "Weekly",
            "monthly"  => App.Language == 0 ? "شهري"  : "Monthly",
            "rotating" => App.Language == 0 ? "متناوب" : "Rotating",
            "custom"   => App.Language == 0 ? "مخصص"  : "Custom",
            _          => _scheduleType
        };

        // ── أيام الأسبوع: ShiftId + IsOff ──
        private int  _satShiftId, _sunShiftId;
        /// <summary>
        /// Saturday and Friday start off. The other days start with shift 0 and not off, which
        /// Display shows as "—".
        /// </summary>
        private bool _satOff = true, _sunOff;
        private int  _monShiftId, _tueShiftId, _wedShiftId, _thuShiftId;
        private bool _monOff, _tueOff, _wedOff, _thuOff;
        private int  _friShiftId;
        private bool _friOff = true;

        /// <summary>
        /// The raw setters change only the id. While the day's Off flag is true, Value still reads
        /// -1 and Display still reads off.
        /// </summary>
        public int SaturdayShiftId  { get => _satShiftId;  set { _satShiftId  = value; NotifyDay("Saturday");  } }
        public int SundayShiftId    { get => _sunShiftId;  set { _sunShiftId  = value; NotifyDay("Sunday");    } }
        public int MondayShiftId    { get => _monShiftId;  set { _monShiftId  = value; NotifyDay("Monday");    } }
        public int TuesdayShiftId   { get => _tueShiftId;  set { _tueShiftId  = value; NotifyDay("Tuesday");   } }
        public int WednesdayShiftId { get => _wedShiftId;  set { _wedShiftId  = value; NotifyDay("Wednesday"); } }
        public int ThursdayShiftId  { get => _thuShiftId;  set { _thuShiftId  = value; NotifyDay("Thursday");  } }
        public int FridayShiftId    { get => _friShiftId;  set { _friShiftId  = value; NotifyDay("Friday");    } }

        /// <summary>
        /// Setting Off to false brings back whatever id was kept, because only SetDayValue zeroes
        /// the id.
        /// </summary>
        public bool SaturdayOff  { get => _satOff;  set { _satOff  = value; NotifyDay("Saturday");  } }
        public bool SundayOff    { get => _sunOff;  set { _sunOff  = value; NotifyDay("Sunday");    } }
        public bool MondayOff    { get => _monOff;  set { _monOff  = value; NotifyDay("Monday");    } }
        public bool TuesdayOff   { get => _tueOff;  set { _tueOff  = value; NotifyDay("Tuesday");   } }
        public bool WednesdayOff { get => _wedOff;  set { _wedOff  = value; NotifyDay("Wednesday"); } }
        public bool ThursdayOff  { get => _thuOff;  set { _thuOff  = value; NotifyDay("Thursday");  } }
        public bool FridayOff    { get => _friOff;  set { _friOff  = value; NotifyDay("Friday");    } }

        // ── Combobox: OFF_VALUE = -1 → إجازة ──
        public int SaturdayValue  { get => _satOff  ? OFF_VALUE : _satShiftId;  set => SetDayValue("Saturday",  value); }
        public int SundayValue    { get => _sunOff  ? OFF_VALUE : _sunShiftId;  set => SetDayValue("Sunday",    value); }
        public int MondayValue    { get => _monOff  ? OFF_VALUE : _monShiftId;  set => SetDayValue("Monday",    value); }
        public int TuesdayValue   { get => _tueOff  ? OFF_VALUE : _tueShiftId;  set => SetDayValue("Tuesday",   value); }
        public int WednesdayValue { get => _wedOff  ? OFF_VALUE : _wedShiftId;  set => SetDayValue("Wednesday", value); }
        public int ThursdayValue  { get => _thuOff  ? OFF_VALUE : _thuShiftId;  set => SetDayValue("Thursday",  value); }
        public int FridayValue    { get => _friOff  ? OFF_VALUE : _friShiftId;  set => SetDayValue("Friday",    value); }

        // ── DisplayField ──
        public string SaturdayDisplay  => GetDisp(_satOff,  _satShiftId);
        public string SundayDisplay    => GetDisp(_sunOff,  _sunShiftId);
        public string MondayDisplay    => GetDisp(_monOff,  _monShiftId);
        public string TuesdayDisplay   => GetDisp(_tueOff,  _tueShiftId);
        public string WednesdayDisplay => GetDisp(_wedOff,  _wedShiftId);
        public string ThursdayDisplay  => GetDisp(_thuOff,  _thuShiftId);
        public string FridayDisplay    => GetDisp(_friOff,  _friShiftId);

        /// <summary>
        /// Writes both fields for the named day. For example, 5 gives off false and id 5, while -1
        /// gives off true and id 0. An unknown day name changes nothing but still raises
        /// notifications.
        /// </summary>
        private void SetDayValue(string day, int value)
        {
            bool off = value == OFF_VALUE;
            int  sid = off ? 0 : value;
            switch (day)
            {
                case "Saturday":  _satOff = off; _satShiftId = sid; break;
                case "Sunday":    _sunOff = off; _sunShiftId = sid; break;
                case "Monday":    _monOff = off; _monShiftId = sid; break;
                case "Tuesday":   _tueOff = off; _tueShiftId = sid; break;
                case "Wednesday": _wedOff = off; _wedShiftId = sid; break;
                case "Thursday":  _thuOff = off; _thuShiftId = sid; break;
                case "Friday":    _friOff = off; _friShiftId = sid; break;
            }
            NotifyDay(day);
        }

        /// <summary>
        /// Off is checked before the id, so an off day never shows a shift name. Language is read
        /// each time the text is built.
        /// </summary>
        private string GetDisp(bool off, int shiftId)
        {
            if (off) return App.Language == 0 ? "🔴 إجازة" : "🔴 Off";
            if (shiftId == 0) return "—";
            // Takes the first entry with a matching code, so with duplicate codes the earlier
            // entry wins.
            var s = ShiftsList.FirstOrDefault(x => x.Code == shiftId);
            return s?.DisplayName ?? shiftId.ToString();
        }

        /// <summary>
        /// Builds property names by appending a suffix to the day, such as "Friday" plus "Value"
        /// giving FridayValue. Each name must match a real property exactly.
        /// </summary>
        private void NotifyDay(string day)
        {
            OnP(day + "ShiftId");
            OnP(day + "Off");
            OnP(day + "Value");
            OnP(day + "Display");
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// new(n) creates PropertyChangedEventArgs. The null check skips raising when nothing is
        /// subscribed.
        /// </summary>
        private void OnP(string n) => PropertyChanged?.Invoke(this, new(n));
    }
}
