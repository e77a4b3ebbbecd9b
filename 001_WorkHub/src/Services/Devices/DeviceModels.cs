using System;
using System.Collections.Generic;

namespace Work_Hub.Services.Devices
{
    /// <summary>
    /// يمثل سجل حضور واحد من الجهاز
    /// </summary>
    public class DevicePunchRecord
    {
        public string EmpCode { get; set; } = "";       // كود الموظف على الجهاز
        public DateTime PunchTime { get; set; }         // وقت الحضور
        public int InOutMode { get; set; }              // 0=Check In, 1=Check Out, 2=Break Out, 3=Break In, 4=OT In, 5=OT Out
        public string InOutLabel { get; set; } = "";    // نص التصنيف
        public int VerifyMode { get; set; }             // طريقة التحقق
        public string VerifyLabel { get; set; } = "";   // نص طريقة التحقق
        public int WorkCode { get; set; }               // كود العمل
        public string DeviceSerial { get; set; } = "";  // رقم تسلسلي الجهاز المصدر
        public int DeviceId { get; set; }               // Id في النظام

        public override string ToString() =>
            $"{EmpCode} @ {PunchTime:yyyy-MM-dd HH:mm:ss} ({InOutLabel} via {VerifyLabel})";
    }

    /// <summary>
    /// يمثل موظف مسجل في الجهاز
    /// </summary>
    public class DeviceEmployee
    {
        public string EmpCode { get; set; } = "";       // الرقم الوظيفي
        public string Name { get; set; } = "";          // الاسم
        public string Password { get; set; } = "";      // كلمة السر على الجهاز
        public int Privilege { get; set; } = 0;         // الصلاحية
        public string CardNumber { get; set; } = "";    // رقم الكرت
        public bool Enabled { get; set; } = true;       // مفعل أم لا
        /// <summary>
        /// Starts as an empty list, so callers can add without a null check.
        /// </summary>
        public List<FingerprintTemplate> Fingerprints { get; set; } = new();  // البصمات
        public byte[]? FacePhoto { get; set; }          // صورة الوجه
    }

    /// <summary>
    /// بيانات البصمة
    /// </summary>
    public class FingerprintTemplate
    {
        public string EmpCode { get; set; } = "";
        public int FingerIndex { get; set; }            // رقم الإصبع
        public byte[] TemplateData { get; set; } = Array.Empty<byte>();  // البيانات الثنائية للبصمة
        public int TemplateSize { get; set; }
        public string TemplateFormat { get; set; } = "ZK";
        public int Quality { get; set; } = 0;
        /// <summary>
        /// Stamped with local time when the object is created, not when the finger was scanned.
        /// </summary>
        public DateTime CapturedAt { get; set; } = DateTime.Now;
        public int Flag { get; set; } = 1;
    }

    /// <summary>
    /// معلومات الجهاز
    /// </summary>
    public class DeviceInfoModel
    {
        public string SerialNumber { get; set; } = "";
        public string FirmwareVersion { get; set; } = "";
        public string DeviceName { get; set; } = "";
        public string MacAddress { get; set; } = "";
        public string Platform { get; set; } = "";
        public int UserCount { get; set; }
        public int FingerprintCount { get; set; }
        public int FaceCount { get; set; }
        public int CardCount { get; set; }
        public int AttendanceCount { get; set; }        // عدد السجلات
        public int AdminCount { get; set; }
        public int MaxUsers { get; set; }
        public int MaxFingerprints { get; set; }
        public int MaxFaces { get; set; }
        public int MaxAttendance { get; set; }
    }

    /// <summary>
    /// Writes punches to a CSV file and returns either the saved path or an error string.
    /// </summary>
    internal static class DevicePunchCsv
    {
        /// حفظ السجلات الخام كما أرجعها الجهاز (بدون أي تحويل للمناطق الزمنية)
        public static string SavePunches(List<DevicePunchRecord> punches, string tag)
        {
            try
            {
                // Header names six columns. Each row below must append values in this same order.
                // Lines end in CRLF.
                var sb = new System.Text.StringBuilder("enroll,decoded,inout,verify,workcode,serial\r\n");
                // An empty list still produces a file that holds only the header row.
                foreach (var p in punches)
                    sb.Append($"\"{(p.EmpCode ?? "").Replace("\"", "'")}\",\"{p.PunchTime:yyyy-MM-dd HH:mm:ss}\",{p.InOutMode},{p.VerifyMode},{p.WorkCode},\"{p.DeviceSerial}\"\r\n");
                // Name is unique only to the second. A second save with the same tag in the same
                // second overwrites the first file.
                string fileName = $"device_punches_raw_{tag}_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
                // Tried in order: Desktop, Documents, then the app folder. The first successful
                // write wins.
                string[] dirs = new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    AppDomain.CurrentDomain.BaseDirectory
                };
                foreach (string dir in dirs)
                {
                    if (string.IsNullOrWhiteSpace(dir)) continue;
                    try
                    {
                        string path = System.IO.Path.Combine(dir, fileName);
                        // The true argument writes a UTF-8 byte-order mark, so readers that check
                        // for it detect the encoding.
                        System.IO.File.WriteAllText(path, sb.ToString(), new System.Text.UTF8Encoding(true));
                        return path;
                    }
                    catch { /* جرّب المسار التالي */ }
                }
                // Failures are returned, never thrown. Callers must check for the "CSV-ERR" prefix
                // to tell a path from an error.
                return "CSV-ERR: فشل الحفظ في كل الأماكن";
            }
            catch (Exception ex)
            {
                return "CSV-ERR:" + ex.Message;
            }
        }
    }
}
