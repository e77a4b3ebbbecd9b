/*
 * Holds the row model for the employee schedule grid, plus a small code-and-name pair used for
 * lookups. Schedule and shift ids raise change notifications for both the id and its display text.
 * That display text is resolved on every read from two static lookup lists that all rows share.
 * The custom off-day flags raise nothing when set, so code that changes them calls RefreshSummary
 * afterwards to make bindings re-read the flags, the summary and the badge.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>
    /// ToString returns DisplayName, so controls that show the object directly display the name.
    /// </summary>
    public class EmpLookupItem
    {
        public int Code { get; set; }
        public string DisplayName { get; set; } = "";
        public override string ToString() => DisplayName;
    }

    public class EmployeeScheduleItem : INotifyPropertyChanged
    {
        private int _scheduleId;
        private int _shiftId;
        /// <summary>
        /// A numeric row id that is separate from EmpCode; the off-days window passes it to sync
        /// tracking.
        /// </summary>
        public int Id { get; set; }
        public string EmpCode { get; set; } = "";
        public string ArabicName { get; set; } = "";
        public string EnglishName { get; set; } = "";
        public int DeptId { get; set; }
        public string DeptName { get; set; } = "";

        /// <summary>
        /// The setter raises notifications for both the id and ScheduleDisplay because the display
        /// text is derived from the id; it raises them even when the value is unchanged.
        /// </summary>
        public int ScheduleId
        {
            get => _scheduleId;
            set { _scheduleId = value; OnP("ScheduleId"); OnP("ScheduleDisplay"); }
        }
        public string ScheduleDisplay => GetName(SchedulesList, _scheduleId);

        public int ShiftId
        {
            get => _shiftId;
            set { _shiftId = value; OnP("ShiftId"); OnP("ShiftDisplay"); }
        }
        public string ShiftDisplay => GetName(ShiftsList, _shiftId);

        // 🆕 Custom off days
        public bool HasCustomOffDays { get; set; }
        /// <summary>
        /// Each flag marks one weekday off and defaults to false; they only matter while
        /// HasCustomOffDays is true.
        /// </summary>
        public bool CustomSatOff { get; set; }
        public bool CustomSunOff { get; set; }
        public bool CustomMonOff { get; set; }
        public bool CustomTueOff { get; set; }
        public bool CustomWedOff { get; set; }
        public bool CustomThuOff { get; set; }
        public bool CustomFriOff { get; set; }
        public string CustomOffNotes { get; set; } = "";

        // للعرض في الجدول
        public string CustomOffSummary
        {
            // Reads App.Language on each get, not any window's language field. In English, an
            // override with Saturday and Friday gives "📅 Sat + Fri"; an override with no days
            // gives the no-days-off text; no override gives the follows-schedule text.
            get
            {
                if (!HasCustomOffDays)
                    return App.Language == 0 ? "📋 (يتبع الجدول)" : "📋 (Follows schedule)";

                var days = new System.Collections.Generic.List<string>();
                if (App.Language == 0)
                {
                    if (CustomSatOff) days.Add("السبت");
                    if (CustomSunOff) days.Add("الأحد");
                    if (CustomMonOff) days.Add("الاثنين");
                    if (CustomTueOff) days.Add("الثلاثاء");
                    if (CustomWedOff) days.Add("الأربعاء");
                    if (CustomThuOff) days.Add("الخميس");
                    if (CustomFriOff) days.Add("الجمعة");
                }
                else
                {
                    if (CustomSatOff) days.Add("Sat");
                    if (CustomSunOff) days.Add("Sun");
                    if (CustomMonOff) days.Add("Mon");
                    if (CustomTueOff) days.Add("Tue");
                    if (CustomWedOff) days.Add("Wed");
                    if (CustomThuOff) days.Add("Thu");
                    if (CustomFriOff) days.Add("Fri");
                }

                if (days.Count == 0) return App.Language == 0 ? "🔥 بدون أيام إجازة" : "🔥 No days off";
                return "📅 " + string.Join(" + ", days);
            }
        }
        /// <summary>
        /// Mirrors HasCustomOffDays under a separate name, and RefreshSummary notifies it too.
        /// </summary>
        public bool HasCustomBadge => HasCustomOffDays;

        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnP("IsSelected"); }
        }


        /// <summary>
        /// Returns "—" for id 0, otherwise the DisplayName whose Code matches; an id missing from
        /// the list falls back to its number as text, for example 7 gives "7".
        /// </summary>
        private static string GetName(ObservableCollection<EmpLookupItem> list, int id)
        {
            if (id == 0) return "—";
            return list.FirstOrDefault(x => x.Code == id)?.DisplayName ?? id.ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnP(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
        private bool _isSelected;
        /// <summary>
        /// Raises notifications for every off-day flag, HasCustomOffDays, the summary and the
        /// badge, because none of their setters do.
        /// </summary>
        public void RefreshSummary()
        {
            OnP(nameof(HasCustomOffDays));
            OnP(nameof(CustomSatOff));
            OnP(nameof(CustomSunOff));
            OnP(nameof(CustomMonOff));
            OnP(nameof(CustomTueOff));
            OnP(nameof(CustomWedOff));
            OnP(nameof(CustomThuOff));
            OnP(nameof(CustomFriOff));
            OnP(nameof(CustomOffSummary));
            OnP(nameof(HasCustomBadge));
        }
        /// <summary>
        /// Shared by every item; the display properties look names up here on each read, and
        /// changes to these lists notify no existing item.
        /// </summary>
        public static ObservableCollection<EmpLookupItem> SchedulesList { get; } = new ObservableCollection<EmpLookupItem>();
        public static ObservableCollection<EmpLookupItem> ShiftsList { get; } = new ObservableCollection<EmpLookupItem>();
    }
}
