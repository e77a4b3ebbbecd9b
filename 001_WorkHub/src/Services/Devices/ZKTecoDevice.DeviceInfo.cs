/*
 * Reads identity strings and record counts from a connected biometric device into a
 * DeviceInfoModel, using the shared _zk handle and _machineNumber held by the partial class. A
 * live connection is required; without one, or after an exception, the caller gets a model without
 * device values instead of an exception. As side effects, it stores any error message in
 * _lastError and refreshes the cached _deviceName.
 */
using System;

namespace Work_Hub.Services.Devices
{
    public partial class ZKTecoDevice : IBiometricDevice, IDisposable
    {
        public DeviceInfoModel GetDeviceInfo()
        {
            DeviceInfoModel info = new DeviceInfoModel();

            // Without a connection the freshly created model is returned unchanged, so callers see
            // default values rather than a failure.
            if (!_connected || _zk == null) return info;

            try
            {
                string serial = "", firmware = "", dev = "", mac = "", platform = "";
                // The counters start at zero because ref arguments must be definitely assigned
                // before the calls below.
                int userCount = 0, fpCount = 0, faceCount = 0, cardCount = 0;
                int attCount = 0, adminCount = 0, maxUsers = 0, maxFp = 0;
                int maxFace = 0, maxAtt = 0;

                _zk.GetSerialNumber(_machineNumber, out serial);
                _zk.GetFirmwareVersion(_machineNumber, out firmware);
                _zk.GetDeviceStrInfo(_machineNumber, 1, out dev);
                _zk.GetDeviceMAC(_machineNumber, out mac);
                _zk.GetPlatform(_machineNumber, out platform);

                _zk.GetDeviceStatus(_machineNumber, 2, ref userCount);
                _zk.GetDeviceStatus(_machineNumber, 3, ref fpCount);
                _zk.GetDeviceStatus(_machineNumber, 21, ref faceCount);
                _zk.GetDeviceStatus(_machineNumber, 9, ref cardCount);
                _zk.GetDeviceStatus(_machineNumber, 6, ref attCount);
                _zk.GetDeviceStatus(_machineNumber, 1, ref adminCount);
                _zk.GetDeviceStatus(_machineNumber, 8, ref maxUsers);
                _zk.GetDeviceStatus(_machineNumber, 7, ref maxFp);
                _zk.GetDeviceStatus(_machineNumber, 22, ref maxFace);
                _zk.GetDeviceStatus(_machineNumber, 9, ref maxAtt);

                // Each string is trimmed and a null becomes an empty string, so DeviceName is
                // never null when its Length is read below.
                info.SerialNumber = serial?.Trim() ?? "";
                info.FirmwareVersion = firmware?.Trim() ?? "";
                info.DeviceName = dev?.Trim() ?? "";
                info.MacAddress = mac?.Trim() ?? "";
                info.Platform = platform?.Trim() ?? "";
                info.UserCount = userCount;
                info.FingerprintCount = fpCount;
                info.FaceCount = faceCount;
                info.CardCount = cardCount;
                info.AttendanceCount = attCount;
                info.AdminCount = adminCount;
                info.MaxUsers = maxUsers;
                info.MaxFingerprints = maxFp;
                info.MaxFaces = maxFace;
                info.MaxAttendance = maxAtt;

                // Fallback when the device reports no name: an empty name with serial "ABC123"
                // gives "ZKTeco ABC123", built from the untrimmed serial.
                _deviceName = info.DeviceName.Length > 0 ? info.DeviceName : "ZKTeco " + serial;
            }
            catch (Exception ex)
            {
                // Only the message is kept, and the method still returns the model normally.
                _lastError = ex.Message;
            }

            return info;
        }
    }
}
