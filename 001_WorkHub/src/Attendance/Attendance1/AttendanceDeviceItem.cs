/*
 * Holds one attendance device's connection and identity settings as a bindable object, plus a
 * small code-and-text pair type.
 */
using System.ComponentModel;
namespace Work_Hub.Attendance.Attendance1;

public class AttendanceDeviceItem : INotifyPropertyChanged
{
    /// <summary>
    /// Code, Port, LocationId, LastSync and IsActive are plain auto-properties, so setting them
    /// raises no PropertyChanged and bound views won't refresh for them.
    /// </summary>
    public int Code { get; set; }
    private string _deviceName = "";
    public string DeviceName { get => _deviceName; set { _deviceName = value; OnP("DeviceName"); } }
    private string _deviceType = "ZKTeco";
    public string DeviceType { get => _deviceType; set { _deviceType = value; OnP("DeviceType"); } }
    private string _serialNumber = "";
    public string SerialNumber { get => _serialNumber; set { _serialNumber = value; OnP("SerialNumber"); } }
    private string _ipAddress = "";
    public string IpAddress { get => _ipAddress; set { _ipAddress = value; OnP("IpAddress"); } }
    public int Port { get; set; } = 4370;
    public int LocationId { get; set; }
    public string LastSync { get; set; } = "";
    public bool IsActive { get; set; } = true;
    private string _username = "";
    public string Username { get => _username; set { _username = value; OnP("Username"); } }
    private string _password = "";
    public string Password { get => _password; set { _password = value; OnP("Password"); } }
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// The caller must pass the exact property name, or listeners watching that property miss the
    /// update; there is no equality check, so assigning an unchanged value still notifies.
    /// </summary>
    private void OnP(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}

/// <summary>
/// Pairs a numeric key with display text and raises no change notifications, so edits made after
/// binding aren't pushed.
/// </summary>
public class LocationComboItem
{
    public int Code { get; set; }
    public string DisplayName { get; set; } = "";
}
