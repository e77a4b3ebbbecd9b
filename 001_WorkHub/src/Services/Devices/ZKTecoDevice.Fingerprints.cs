/*
 * Writes and deletes fingerprint templates on a connected device through `_zk`. Each call disables
 * the device, makes the change, refreshes its data, then re-enables it. On an exception the
 * message goes to `_lastError` and the device is still re-enabled before returning false.
 */
using System;
using Work_Hub.Models;

namespace Work_Hub.Services.Devices
{
    public partial class ZKTecoDevice : IBiometricDevice, IDisposable
    {
        public bool UploadFingerprint(FingerprintTemplate template)
        {
            if (!_connected || _zk == null) return false;
            // This check comes before DisableDevice, so rejected input leaves the device state
            // untouched.
            if (template.TemplateData == null || template.TemplateData.Length == 0) { _lastError = "Empty template data"; return false; }

            try
            {
                _zk.DisableDevice(_machineNumber, true);
                string base64Template = Convert.ToBase64String(template.TemplateData);
                bool result = _zk.SSR_SetUserTmpStr(_machineNumber, template.EmpCode, template.FingerIndex,
                    template.Flag == 0 ? 1 : template.Flag, base64Template);
                // RefreshData and EnableDevice run even when the set returned false.
                _zk.RefreshData(_machineNumber);
                _zk.EnableDevice(_machineNumber, true);
                if (!result) _lastError = "SSR_SetUserTmpStr failed";
                return result;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                // Errors from this re-enable are swallowed, so `_lastError` keeps the original
                // exception message.
                try
                {
                    _zk.EnableDevice(_machineNumber, true);
                }
                catch { }

                return false;
            }
        }

        public bool DeleteFingerprint(string empCode, int fingerIndex)
        {
            if (!_connected || _zk == null) return false;

            try
            {
                _zk.DisableDevice(_machineNumber, true);
                bool result = _zk.SSR_DelUserTmpExt(_machineNumber, empCode, fingerIndex);
                _zk.RefreshData(_machineNumber);
                _zk.EnableDevice(_machineNumber, true);
                // A false result here leaves `_lastError` unchanged, unlike UploadFingerprint.
                return result;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                try { _zk.EnableDevice(_machineNumber, true); } catch { }
                return false;
            }
        }
    }
}
