using System;

namespace Work_Hub.Services.Devices
{
    /// <summary>
    /// Implementation for ZKTeco biometric devices using the zkemkeeper COM library.
    /// Note: You need to install ZKTeco SDK and add reference to zkemkeeper.dll
    /// Download from: https://www.zkteco.com/en/download_SDK.html
    /// </summary>
    public partial class ZKTecoDevice : IBiometricDevice, IDisposable
    {
        /// <summary>
        /// Returns what ClearGLog reports. The finally block re-enables the device on every path,
        /// including the normal return.
        /// </summary>
        public bool ClearAttendanceLogs()
        {
            if (!_connected || _zk == null) return false;

            try
            {
                _zk.DisableDevice(_machineNumber, true);
                bool clearGLogSuccess = _zk.ClearGLog(_machineNumber);
                _zk.RefreshData(_machineNumber);

                return clearGLogSuccess;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
            finally
            {
                try { _zk.EnableDevice(_machineNumber, true); } catch { }
            }
        }

        public bool RegisterRealtimeEvents()
        {
            if (!_connected || _zk == null) return false;

            try
            {
                // Register OnAttTransactionEx event
                var eventSource = _zk;

                // The handler is attached to the COM object held in _zk. _realtimeRegistered
                // records that this subscription was made.
                eventSource.OnAttTransactionEx += new _IZKEMEvents_OnAttTransactionExEventHandler(HandleAttTransaction);

                _realtimeRegistered = true;
                return true;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }
    }
}
