/*
 * Sends control commands to the connected ZKTeco device handle. Each method returns false instead
 * of throwing when there is no open connection or the SDK call fails.
 */
using System;
using Work_Hub.Services;

namespace Work_Hub.Services.Devices
{
    /// <summary>
    /// Driver for ZKTeco Biometric Devices.
    /// </summary>
    public partial class ZKTecoDevice : IBiometricDevice, IDisposable
    {
        public bool SyncDeviceTime()
        {
            if (_zk == null || !_connected) return false;
            try
            {
                // Captured once so every date and time part sent comes from the same instant. This
                // is local machine time, not UTC.
                DateTime now = DateTime.Now;
                return _zk.SetDeviceTime2(_machineNumber, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            }
            catch (Exception ex)
            {
                // Keeps the failure text in _lastError so a caller can learn why false was
                // returned.
                _lastError = ex.Message;
                return false;
            }
        }

        public bool RestartDevice()
        {
            if (_zk == null || !_connected) return false;
            try
            {
                return _zk.RestartDevice(_machineNumber);
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        public bool Beep()
        {
            if (_zk == null || !_connected) return false;
            try
            {
                // Unlike SyncDeviceTime and RestartDevice, failures here are swallowed without
                // updating _lastError.
                return _zk.Beep(1000);
            }
            catch { return false; }
        }

        public bool EnableDevice()
        {
            if (_zk == null || !_connected) return false;
            try
            {
                // Exceptions are swallowed without setting _lastError, so a false result carries
                // no recorded reason.
                return _zk.EnableDevice(_machineNumber, true);
            }
            catch { return false; }
        }
    }
}
