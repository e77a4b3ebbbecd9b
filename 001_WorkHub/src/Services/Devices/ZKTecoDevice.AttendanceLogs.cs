/*
 * Reads punch records from a connected ZKTeco device and returns them as DevicePunchRecord
 * objects, optionally limited to a date range. GetAttendanceLogs disables the device and loads its
 * log buffer. It then drains the buffer through up to three read strategies in turn, moving on
 * only while no raw record has been seen. Every record passes through AddPunch, which counts it,
 * sanity-checks it and filters it. The device is then re-enabled and a summary is written to
 * _lastDiagnostic; in unfiltered mode every raw row is also saved as a CSV file.
 */
using System;
using System.Collections.Generic;

namespace Work_Hub.Services.Devices
{
    /// <summary>
    /// Backend for ZKTeco devices via the official zkemkeeper.dll COM component.
    /// </summary>
    public partial class ZKTecoDevice : IBiometricDevice, IDisposable
    {
        public List<DevicePunchRecord> GetAttendanceLogs(DateTime fromDate, DateTime toDate, bool ignoreDateFilter = false)
        {
            var punches = new List<DevicePunchRecord>();
            // Cleared first so an early return never leaves the previous run's summary behind.
            _lastDiagnostic = "";

            if (!_connected || _zk == null)
            {
                _lastError = "Not connected";
                return punches;
            }

            // rawCount counts every record AddPunch receives, including garbage and filtered ones;
            // the fallback chain below checks it for zero to decide whether to try the next
            // strategy.
            int rawCount = 0, filteredOut = 0, garbageSkipped = 0;
            DateTime? rawMin = null, rawMax = null;
            var dbg = new System.Text.StringBuilder();
            string serial = "";
            // Read failures are ignored, and records then carry an empty or untrimmed serial.
            try { _zk.GetSerialNumber(_machineNumber, out serial); } catch { }

            // Each record gets a row here before any validation, so the CSV includes garbage and
            // out-of-range entries; the last column names the strategy that read it.
            var csvRaw = new System.Text.StringBuilder("enroll,year,month,day,hour,min,sec,decoded,inout,verify,workcode,strategy\r\n");
            void AddPunch(string emp, int vMode, int ioMode, int wCode, DateTime pt)
            {
                rawCount++;
                // Years before 2015 or beyond next year count as garbage and stay out of
                // rawMin/rawMax, e.g. a 2000-01-01 stamp.
                if (pt.Year < 2015 || pt.Year > DateTime.Now.Year + 1) { garbageSkipped++; return; }
                if (rawMin == null || pt < rawMin.Value) rawMin = pt;
                if (rawMax == null || pt > rawMax.Value) rawMax = pt;
                // Only dates are compared, so both bounds are whole inclusive days: with fromDate
                // 3 May 17:00, a punch at 3 May 08:00 is still kept.
                if (!ignoreDateFilter && (pt.Date < fromDate.Date || pt.Date > toDate.Date)) { filteredOut++; return; }
                punches.Add(new DevicePunchRecord
                {
                    EmpCode = emp?.Trim() ?? "",
                    PunchTime = pt,
                    InOutMode = ioMode,
                    InOutLabel = GetInOutLabel(ioMode),
                    VerifyMode = vMode,
                    VerifyLabel = GetVerifyLabel(vMode),
                    WorkCode = wCode,
                    DeviceSerial = serial?.Trim() ?? ""
                });
            }

            int ReadViaSSR()
            {
                // b snapshots rawCount so the return value is the number of records this call
                // passed to AddPunch.
                int b = rawCount;
                int safeS = 0;
                string en = ""; int vm = 0, io = 0, y = 0, mo = 0, d = 0, h = 0, mi = 0, s = 0, wc = 0;
                // The 500,000-iteration cap stops the loop if the device never reports the end of
                // its buffer.
                while (safeS++ < 500_000 && _zk.SSR_GetGeneralLogData(_machineNumber, out en, out vm, out io, out y, out mo, out d, out h, out mi, out s, ref wc))
                {
                    csvRaw.Append($"\"{(en ?? "").Replace("\"", "'")}\",{y},{mo},{d},{h},{mi},{s},\"{BuildTs(y, mo, d, h, mi, s)}\",{io},{vm},{wc},SSR\r\n");
                    // Invalid fields such as month 0 make the constructor throw, so the row is
                    // skipped silently and never counted in rawCount, though it is already in the
                    // CSV.
                    try { AddPunch(en, vm, io, wc, new DateTime(y, mo, d, h, mi, s)); } catch { }
                }
                return rawCount - b;
            }
            int ReadViaLegacy()
            {
                int b = rawCount;
                int tMachine = 0, enroll = 0, eMachine = 0, verify = 0, ioRaw = 0;
                int y = 0, mo = 0, d = 0, h = 0, mi = 0;
                // This older call returns no seconds or work code, so both are recorded as 0.
                // Unlike the SSR loop, it has no iteration cap.
                while (_zk.GetGeneralLogData(_machineNumber, out tMachine, out enroll, out eMachine, out verify, out ioRaw, out y, out mo, out d, out h, out mi))
                {
                    csvRaw.Append($"\"{enroll}\",{y},{mo},{d},{h},{mi},0,\"{BuildTs(y, mo, d, h, mi, 0)}\",{ioRaw},{verify},0,Legacy\r\n");
                    try { AddPunch(enroll.ToString(), verify, ioRaw, 0, new DateTime(y, mo, d, h, mi, 0)); } catch { }
                }
                return rawCount - b;
            }
            try
            {
                // The device stays disabled while its buffer is read and is re-enabled on both the
                // normal and the exception path.
                try { _zk.EnableDevice(_machineNumber, false); } catch { }
                int hasData = 0;
                // The status value only goes into the diagnostic trace and does not steer reading.
                try { _zk.GetDeviceStatus(_machineNumber, 6, ref hasData); } catch { }
                dbg.Append($"status6={hasData}; ");
                bool okG = false;
                try { okG = _zk.ReadGeneralLogData(_machineNumber); } catch (Exception ex) { dbg.Append($"ReadGLog-ERR:{ex.Message}; "); }
                dbg.Append($"ReadGLog={okG}; ");
                if (okG) {
                    int r = ReadViaSSR(); dbg.Append($"SSR={r}; ");
                }
                // Runs when the first pass produced no raw records, even if ReadGeneralLogData
                // reported success.
                if (rawCount == 0)
                {
                    bool okA = false;
                    try { okA = _zk.ReadAllGLogData(_machineNumber); } catch (Exception ex) { dbg.Append($"ReadAll-ERR:{ex.Message}; "); }
                    dbg.Append($"ReadAll={okA}; ");
                    if (okA) { int r = ReadViaSSR(); dbg.Append($"SSR2={r}; "); }
                }
                if (rawCount == 0)
                {
                    // آخر ملاذ: القراءة بالطريقة القديمة
                    try { _zk.ReadGeneralLogData(_machineNumber); } catch { }
                    // The buffer is reloaded before the legacy loop; the result of that reload is
                    // ignored.
                    try { dbg.Append($"Legacy={ReadViaLegacy()}; "); } catch (Exception ex) { dbg.Append($"Legacy-ERR:{ex.Message}; "); }
                }
                try { _zk.EnableDevice(_machineNumber, true); } catch { }
            }
            catch (Exception ex)
            {
                // Only exceptions the inner guards do not catch reach here, for example one thrown
                // from SSR_GetGeneralLogData.
                _lastError = ex.Message;
                // لا يترك الجهاز معطلاً أبداً
                try { _zk.EnableDevice(_machineNumber, true); } catch { /* best-effort */ }
            }

            _lastDiagnostic = $"خام/Raw={rawCount} | تالف/garbage={garbageSkipped} | " +
                              $"أول/first={(rawMin?.ToString("yyyy-MM-dd HH:mm") ?? "-")} | " +
                              $"آخر/last={(rawMax?.ToString("yyyy-MM-dd HH:mm") ?? "-")} | اتفلتر/filtered-out={filteredOut} | " +
                              $"رجع/returned={punches.Count} | [{dbg}] | PC-now={DateTime.Now:yyyy-MM-dd HH:mm}";

            // وضع التشخيص (فحص): حفظ المخزَّن الخام للملف كما هو
            if (ignoreDateFilter)
            {
                // The timestamp in the name keeps repeated diagnostic runs from overwriting each
                // other.
                string fname = $"device_punches_raw_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
                bool saved = false;
                string[] tryDirs = new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    AppDomain.CurrentDomain.BaseDirectory
                };
                // Folders are tried in order and the first successful write ends the loop.
                foreach (var dir in tryDirs)
                {
                    if (string.IsNullOrWhiteSpace(dir)) continue;
                    try
                    {
                        string path = System.IO.Path.Combine(dir, fname);
                        // UTF8Encoding(true) writes a byte order mark, which lets spreadsheet
                        // tools detect UTF-8.
                        System.IO.File.WriteAllText(path, csvRaw.ToString(), new System.Text.UTF8Encoding(true));
                        _lastDiagnostic += $" | CSV={path}";
                        saved = true;
                        break;
                    }
                    catch { /* جرب المكان التالي */ }
                }
                if (!saved) _lastDiagnostic += " | CSV-ERR: فشل الحفظ في كل الأماكن";
            }

            // Always returns the list, which may be empty when not connected or when reading
            // failed.
            return punches;
        }


    }
}
