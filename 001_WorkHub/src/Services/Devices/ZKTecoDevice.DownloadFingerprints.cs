/*
 * Wipes the device's user records and reads fingerprint templates through the _zk SDK object. Each
 * public method first checks _connected and _zk and returns false or an empty list without
 * touching the device if either is missing. DownloadAllFingerprints gets the user list from
 * GetEmployees and calls DownloadFingerprints once per user. Both download methods report through
 * the shared _lastError and _lastDiagnostic fields.
 */
using System;
using System.Collections.Generic;

namespace Work_Hub.Services.Devices
{
    public partial class ZKTecoDevice : IBiometricDevice, IDisposable
    {
        // ── AUTO-DELETE ALL EMPLOYEES FROM DEVICE ──
        // WARNING: This removes ALL users from the device!
        public bool DeleteAllEmployees()
        {
            if (!_connected || _zk == null) return false;
            try
            {
                // The device is disabled around the clear and RefreshData, and the ClearData
                // result is returned only after the device is enabled again.
                _zk.DisableDevice(_machineNumber, true);
                bool result = _zk.ClearData(_machineNumber, 5); // 5 = Del "All User"
                _zk.RefreshData(_machineNumber);
                _zk.EnableDevice(_machineNumber, true);
                return result;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                // Any earlier step may have thrown while the device was disabled, so re-enabling
                // is tried here, and its own failure is ignored so that false is still returned.
                try { _zk.EnableDevice(_machineNumber, true); } catch { }
                return false;
            }
        }

        // ── DOWNLOAD FINGERPRINT TEMPLATES FROM DEVICE ──
        // يسحب كل قوالب البصمة (حتى 10 أصابع لكل موظف) من الجهاز.
        public List<FingerprintTemplate> DownloadFingerprints(string empCode)
        {
            var templates = new List<FingerprintTemplate>();
            if (!_connected || _zk == null) return templates;

            // FP index 0..9: أصابع اليدين العشرة.
            for (int fid = 0; fid < 10; fid++)
            {
                string tmpData = "";
                int tmpSize = 0;
                int flag = 0;
                bool ok = false;
                // The fallback runs only when the primary call throws, not when it returns false;
                // only the fallback sets flag, so templates read by the primary call keep Flag 0.
                try
                {
                    // Primary approach: SSR_GetUserTmpStr
                    ok = _zk.SSR_GetUserTmpStr(_machineNumber, empCode, fid, out tmpData, out tmpSize);
                }
                catch
                {
                    // Fallback for older firmware
                    try
                    {
                        ok = _zk.GetUserTmpExStr(_machineNumber, empCode, fid, out flag, out tmpData, out tmpSize);
                    }
                    catch { ok = false; }
                }

                // A finger counts only when the call succeeded and returned non-empty text with a
                // positive size; empty finger slots are skipped without error.
                if (ok && !string.IsNullOrEmpty(tmpData) && tmpSize > 0)
                {
                    try
                    {
                        // The template text is Base64; a malformed string throws, and only that
                        // finger is dropped while the loop moves on.
                        var bytes = Convert.FromBase64String(tmpData);
                        templates.Add(new FingerprintTemplate
                        {
                            EmpCode = empCode,
                            FingerIndex = fid,
                            TemplateData = bytes,
                            TemplateSize = tmpSize,
                            Flag = flag,
                            TemplateFormat = "ZK"
                        });
                    }
                    catch { /* conversion failed */ }
                }
            }

            return templates;
        }

        // ── DOWNLOAD ALL FINGERPRINTS FROM DEVICE ──
        // يسحب كل قوالب البصمة من كل الموظفين المسجلين على الجهاز، موظفاً موظفاً.
        public List<FingerprintTemplate> DownloadAllFingerprints()
        {
            var templates = new List<FingerprintTemplate>();
            if (!_connected || _zk == null) return templates;

            int usersWithFp = 0;
            var users = new List<DeviceEmployee>();
            // per-user polling — المصدر الرئيسي الموثوق
            try
            {
                // An exception from GetEmployees or from any user ends the loop but keeps the
                // templates already gathered.
                users = GetEmployees();
                foreach (var u in users)
                {
                    var fps = DownloadFingerprints(u.EmpCode);
                    if (fps.Count > 0) usersWithFp++;
                    templates.AddRange(fps);
                }
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
            }
            // بصمة تشخيصية موحَّدة: نوضّح لماذا قد يرجع الاستيراد صفراً
            _lastDiagnostic = $"مستخدمين/users={users.Count} | لهم بصمات/with-fp={usersWithFp} | قوالب/templates={templates.Count}";
            if (templates.Count == 0)
            {
                // This replaces any exception message set above; for example, 3 users with no
                // templates gives the second message and the diagnostic users=3, with-fp=0,
                // templates=0.
                _lastError = users.Count == 0
                    ? "لا مستخدمين على الجهاز (ReadAllUserID رجع فارغاً). / No users on device."
                    : "فيه مستخدمون لكن لا قوالب بصمات (ربما مسجَّلون بكارت/وجه/كلمة سر، أو توقيع SDK مختلف). / Users found but no fingerprint templates.";
            }
            return templates;
        }
    }
}
