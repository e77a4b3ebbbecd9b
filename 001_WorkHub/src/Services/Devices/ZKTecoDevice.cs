/*
 * Implements the ZKTeco device's shared helpers: disabling the device, mapping raw mode codes to
 * labels, disposal, and turning each parsed punch into a record. AddCommon is the single funnel
 * for punches. It counts each one in a ReadState, drops implausible years, applies the optional
 * date window, and appends a DevicePunchRecord with readable labels. Dispose disconnects before
 * releasing the COM object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Work_Hub.Services.Devices
{
    /// <summary>
    /// ZKTeco biometric device implementation using zkemkeeper COM API.
    /// </summary>
    public partial class ZKTecoDevice : IBiometricDevice, IDisposable
    {
        public bool DisableDevice()
        {
            // Same guard as TestConnection: returns false without touching the COM object when no
            // session is open.
            if (!_connected || _zk == null) return false;
            try
            {
                return _zk.DisableDevice(_machineNumber, true);
            }
            catch
            {
                return false;
            }
        }

        // ---------------------------- helpers ----------------------------

        /// <summary>Map ZKTeco InOutMode to a human-readable label.</summary>
        private static string GetInOutLabel(int mode)
        {
            switch (mode)
            {
                case 0: return "Check-In";
                case 1: return "Check-Out";
                case 2: return "Break-Out";
                case 3: return "Break-In";
                case 4: return "OT-In";
                case 5: return "OT-Out";
                // Unmapped codes keep their number visible, e.g. mode 7 yields "Mode-7".
                default: return $"Mode-{mode}";
            }
        }

        /// <summary>Map ZKTeco VerifyMode to a human-readable label.</summary>
        private static string GetVerifyLabel(int mode)
        {
            switch (mode)
            {
                case 0: return "Password";
                case 1: return "Fingerprint";
                case 2: return "Card";
                case 3: return "FP+Pwd";
                case 4: return "FP+Card";
                case 15: return "Face";
                // Codes 5 to 14 have no label here, so e.g. 7 yields "Type-7".
                default: return $"Type-{mode}";
            }
        }
        // ---------------------------- disposal ----------------------------

        public void Dispose()
        {
            // Disconnect runs first because it still calls into _zk; after the release below _zk
            // is null and Disconnect would skip the device call.
            Disconnect();
            try
            {
                if (_zk != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(_zk);
                    // Nulling matters because Connect only creates a new COM instance when _zk is
                    // null.
                    _zk = null;
                }
            }
            catch { }
            GC.SuppressFinalize(this);
        }

        // ---------------------------- fields ----------------------------

        private int _machineNumber = 1;
        private string _ipAddress = "";
        private int _port = 4370;
        private string _lastError = "";
        private string _lastDiagnostic = "";
        private string _deviceName = "ZKTeco Device";
        public ZKTecoDevice()
        {
        }

        // ---------------------------- static helpers ----------------------------

        /// <summary>Build a "yyyy-MM-dd HH:mm:ss" string from individual components.</summary>
        internal static string BuildTs(int yy, int mm, int dd, int hh, int mi, int ss)
        {
            try
            {
                // The DateTime constructor throws on impossible parts such as month 13 or Feb 30;
                // that becomes "INVALID" rather than an exception.
                DateTime dt = new DateTime(yy, mm, dd, hh, mi, ss);
                return dt.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch { return "INVALID"; }
        }

        /// <summary>Common registration: stats, range tracking, date filter and the punch record insert.</summary>
        private void AddCommon(string emp, int vMode, int ioMode, int wCode,
                               DateTime pt, ref ReadState s)
        {
            // Counted before any filtering, so rawCount equals garbageSkipped plus filteredOut
            // plus the punches added by this call.
            s.rawCount++;
            // Firmware sanity guard: skip punches whose year is before 2015
            // or later than next year.
            if (pt.Year < 2015 || pt.Year > DateTime.Now.Year + 1)
            {
                s.garbageSkipped++;
                return;
            }
            // The range is tracked after the year guard but before the date filter, so it shows
            // what the device holds even when the window excludes everything.
            if (!s.rawMin.HasValue || pt < s.rawMin) s.rawMin = pt;
            if (!s.rawMax.HasValue || pt > s.rawMax) s.rawMax = pt;
            // Only dates are compared, so a punch at any time on toDate still passes.
            if (!s.ignoreDateFilter && (pt.Date < s.fromDate.Date || pt.Date > s.toDate.Date))
            {
                s.filteredOut++;
                return;
            }
            // Employee code and serial are trimmed, and null becomes an empty string.
            s.punches.Add(new DevicePunchRecord
            {
                EmpCode = emp?.Trim() ?? "",
                PunchTime = pt,
                InOutMode = ioMode,
                InOutLabel = GetInOutLabel(ioMode),
                VerifyMode = vMode,
                VerifyLabel = GetVerifyLabel(vMode),
                WorkCode = wCode,
                DeviceSerial = s.serial?.Trim() ?? ""
            });
        }

        /// <summary>
        /// Shared state passed to every parse method.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ReadState
        {
            /// <summary>
            /// Being a struct, ReadState must be passed by ref, as AddCommon does. A by-value copy
            /// would lose every counter and min/max update, while the punches list would still be
            /// shared.
            /// </summary>
            public int rawCount;
            public int garbageSkipped;
            public DateTime? rawMin;
            public DateTime? rawMax;
            public bool ignoreDateFilter;
            public DateTime fromDate;
            public DateTime toDate;
            public int filteredOut;
            public List<DevicePunchRecord> punches;
            public string serial;
            public StringBuilder csvRaw;
            public ZKTecoDevice device;
        }
    }
}
