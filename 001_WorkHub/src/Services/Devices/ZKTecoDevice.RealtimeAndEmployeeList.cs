/*
 * Receives real-time attendance events from the device SDK and reads the list of enrolled users.
 * HandleAttTransaction turns each valid transaction callback into a DevicePunchRecord and raises
 * OnPunchReceived. UnregisterRealtimeEvents detaches that handler, using _realtimeRegistered to
 * track whether it is attached. GetEmployees needs a connected session: it calls ReadAllUserID,
 * then calls SSR_GetAllUserInfo repeatedly until it returns false.
 */
using System;
using System.Collections.Generic;

namespace Work_Hub.Services.Devices
{
    /// <summary>
    /// ZKTeco device implementation.
    /// </summary>
    public partial class ZKTecoDevice : IBiometricDevice, IDisposable
    {
        // ==================== INFORMATION & STATUS ====================

        public void UnregisterRealtimeEvents()
        {
            // Returns early when nothing is registered or there is no SDK object, so repeated
            // calls do nothing.
            if (!_realtimeRegistered || _zk == null) return;
            try
            {
                _zk.OnAttTransactionEx -= new _IZKEMEvents_OnAttTransactionExEventHandler(HandleAttTransaction);
                // The flag is cleared only after the detach succeeds; if removal throws, the error
                // is swallowed and the flag stays true.
                _realtimeRegistered = false;
            }
            catch { }
        }

        private void HandleAttTransaction(string enrollNumber, int isInvalid, int attState,
            int verifyMethod, int year, int month, int day, int hour, int minute, int second, int workCode)
        {
            try
            {
                // A nonzero invalid flag drops the transaction without raising an event.
                if (isInvalid != 0) return;
                // The DateTime constructor throws on out-of-range parts; the catch below swallows
                // this, so that punch is lost silently.
                var punch = new DevicePunchRecord
                {
                    EmpCode = enrollNumber?.Trim() ?? "",
                    PunchTime = new DateTime(year, month, day, hour, minute, second),
                    InOutMode = attState,
                    InOutLabel = GetInOutLabel(attState),
                    VerifyMode = verifyMethod,
                    VerifyLabel = GetVerifyLabel(verifyMethod),
                    WorkCode = workCode
                };
                // Exceptions thrown by subscribers are also swallowed by the surrounding catch.
                OnPunchReceived?.Invoke(this, punch);
            }
            catch { }
        }

        // ==================== DATA BROWSING ====================

        public List<DeviceEmployee> GetEmployees()
        {
            var result = new List<DeviceEmployee>();
            // Returns an empty list, not null, when disconnected.
            if (!_connected || _zk == null) return result;
            try
            {
                // Loads the user data on the SDK side before the read loop below.
                _zk.ReadAllUserID(_machineNumber);
                string dwEnrollNumber = "", sName = "", sPassword = "";
                int iPrivilege = 0;
                bool bEnabled = false;
                // Each true return fills the out values with the next user, and false ends the
                // loop.
                while (_zk.SSR_GetAllUserInfo(_machineNumber,
                    out dwEnrollNumber, out sName, out sPassword, out iPrivilege, out bEnabled))
                {
                    result.Add(new DeviceEmployee
                    {
                        EmpCode = dwEnrollNumber?.Trim() ?? "",
                        Name = sName?.Trim() ?? "",
                        Password = sPassword?.Trim() ?? "",
                        Privilege = iPrivilege,
                        Enabled = bEnabled
                    });
                }
            }
            catch (Exception ex) { _lastError = ex.Message; }
            // On failure, users read before the exception are still returned, and the message is
            // kept in _lastError.
            return result;
        }
    }
}
