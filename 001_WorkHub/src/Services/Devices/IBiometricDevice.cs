using System;
using System.Collections.Generic;

namespace Work_Hub.Services.Devices;

/// <summary>
/// Universal interface that every biometric device protocol must implement.
/// </summary>
public interface IBiometricDevice : IDisposable
{
    /// <summary>
    /// The interface extends IDisposable, so holders of an instance must dispose it.
    /// </summary>
    string DeviceName { get; }
    string DeviceType { get; }
    bool IsConnected { get; }
    string LastError { get; }
    string LastDiagnostic { get; }
    string IpAddress { get; }
    int Port { get; }

    // --- Connection ---
    bool Connect(string ipAddress, int port, string username = "", string password = "");
    void Disconnect();
    bool TestConnection();

    // --- Attendance ---
    /// <summary>
    /// Fetches attendance logs between two dates.
    /// If <paramref name="ignoreDateFilter"/> is true, the date range is not applied.
    /// </summary>
    List<DevicePunchRecord> GetAttendanceLogs(DateTime fromDate, DateTime toDate, bool ignoreDateFilter = false);
    bool ClearAttendanceLogs();

    // --- Realtime Events ---
    bool RegisterRealtimeEvents();
    void UnregisterRealtimeEvents();
    event EventHandler<DevicePunchRecord> OnPunchReceived;

    // --- Employee / User Management ---
    List<DeviceEmployee> GetEmployees();
    bool AddEmployee(DeviceEmployee emp);
    bool UpdateEmployee(DeviceEmployee emp);
    bool DeleteEmployee(string empCode);
    bool DeleteAllEmployees();

    // --- Fingerprint Templates ---
    /// <summary>Download all fingerprint templates for a specific employee</summary>
    List<FingerprintTemplate> DownloadFingerprints(string empCode);
    List<FingerprintTemplate> DownloadAllFingerprints();

    /// <summary>Upload (replicate) fingerprint templates to this device</summary>
    bool UploadFingerprint(FingerprintTemplate template);

    /// <summary>Delete a fingerprint from the device</summary>
    bool DeleteFingerprint(string empCode, int fingerIndex);

    // --- Card Management ---
    Dictionary<string, string> GetEmployeeCards();
    bool SetEmployeeCard(string empCode, string cardNumber);

    // --- Device Info / Control ---
    DeviceInfoModel GetDeviceInfo();
    bool SyncDeviceTime();
    bool RestartDevice();
    bool Beep();
    bool EnableDevice();
    bool DisableDevice();
}
