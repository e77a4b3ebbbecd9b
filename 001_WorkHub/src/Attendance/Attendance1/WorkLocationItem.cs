/*
 * Holds one work location as a bindable record. Names, address, map link, coordinates and the
 * overlap text raise change notifications through one helper, so bound views refresh when they are
 * set. Code, radius, active flag, project code and the overlap flag are plain properties that
 * notify nothing. ProjectOption is a separate code and display-text pair.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using Microsoft.Win32;

namespace Work_Hub.Attendance.Attendance1
{
    public class WorkLocationItem : INotifyPropertyChanged
    {
        public int    Code             { get; set; }
        private string _arabicName = "";
        private string _englishName = "";
        private string _address     = "";
        private string _mapLink     = "";
        private double _latitude   = 0;
        private double _longitude  = 0;
        /// <summary>
        /// New items start with a radius of 200 and as active.
        /// </summary>
        public int    GeofenceRadius   { get; set; } = 200;
        public bool   IsActive         { get; set; } = true;
        public string ProjectCode      { get; set; } = "";

        /// <summary>
        /// No equality check, so assigning the same value still raises a notification.
        /// </summary>
        public string ArabicName  { get => _arabicName;  set { _arabicName = value;  OnP(nameof(ArabicName)); } }
        public string EnglishName { get => _englishName; set { _englishName = value; OnP(nameof(EnglishName)); } }
        public string Address     { get => _address;     set { _address = value;     OnP(nameof(Address)); } }
        public string MapLink     { get => _mapLink;     set { _mapLink = value;     OnP(nameof(MapLink)); } }
        public double Latitude    { get => _latitude;    set { _latitude = value;    OnP(nameof(Latitude)); } }
        public double Longitude   { get => _longitude;   set { _longitude = value;   OnP(nameof(Longitude)); } }

        private string _overlap = "";
        public string Overlap { get => _overlap; set { _overlap = value; OnP(nameof(Overlap)); } }
        /// <summary>
        /// Unlike Overlap, changing this flag does not notify bound views.
        /// </summary>
        public bool OverlapsOtherProject { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// With no subscribers the null-conditional call does nothing.
        /// </summary>
        private void OnP(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }

    public class ProjectOption
    {
        public string Code { get; set; } = "";
        public string Display { get; set; } = "";
    }
}
