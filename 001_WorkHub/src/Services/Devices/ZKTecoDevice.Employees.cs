/*
 * Adds, updates and deletes employee records on the connected device through the dynamically bound
 * SDK object. Each write disables the device, makes the SDK call, refreshes device data and then
 * re-enables it. Any exception stores its message in _lastError and still tries to re-enable the
 * device.
 */
using System;

namespace Work_Hub.Services.Devices
{
    /// <summary>
    /// Adapter for ZKTeco biometric devices.
    /// Wraps the ZKemKeeper COM SDK via late/dynamic binding.
    /// </summary>
    public partial class ZKTecoDevice : IBiometricDevice, IDisposable
    {
        /// <summary>
        /// Returns false without touching the device when not connected, otherwise the success flag
        /// from SSR_SetUserInfo.
        /// </summary>
        public bool AddEmployee(DeviceEmployee emp)
        {
            if (!_connected || _zk == null) return false;
            try
            {
                dynamic zk = _zk;
                zk.DisableDevice(_machineNumber, true);
                var result = (bool)zk.SSR_SetUserInfo(_machineNumber, emp.EmpCode, emp.Name, emp.Password, emp.Privilege, emp.Enabled);
                zk.RefreshData(_machineNumber);
                // If an earlier call throws, the catch retries this re-enable and swallows any
                // second failure.
                zk.EnableDevice(_machineNumber, true);
                return result;
            }
            catch (Exception ex) { _lastError = ex.Message; try { dynamic zk = _zk; if (zk != null) zk.EnableDevice(_machineNumber, true); } catch { } return false; }
        }

        /// <summary>
        /// Updates follow the same SSR_SetUserInfo path, so add and update behave identically.
        /// </summary>
        public bool UpdateEmployee(DeviceEmployee emp) => AddEmployee(emp);

        public bool DeleteEmployee(string empCode)
        {
            if (!_connected || _zk == null) return false;
            try
            {
                dynamic zk = _zk;
                zk.DisableDevice(_machineNumber, true);
                var result = (bool)zk.SSR_DeleteEnrollData(_machineNumber, empCode, 12);
                zk.RefreshData(_machineNumber);
                zk.EnableDevice(_machineNumber, true);
                return result;
            }
            catch (Exception ex) { _lastError = ex.Message; try { dynamic zk = _zk; if (zk != null) zk.EnableDevice(_machineNumber, true); } catch { } return false; }
        }
    }
}
