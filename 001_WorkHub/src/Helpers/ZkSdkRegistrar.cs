using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;

namespace Work_Hub.Helpers
{
    /// <summary>
    /// يسجّل مكتبة zkemkeeper.dll (حضور ZKTeco) في ويندوز تلقائياً مرة واحدة
    /// ثم يعيد تشغيل البرنامج ليعمل بسلاسة بدون أي إعداد يدوي.
    /// يحل مشكلة: تعذر فتح الاتصال — 81 "No application is associated with the specified file for this operation"
    /// </summary>
    public static class ZkSdkRegistrar
    {
        /// <summary>
        /// The marker lives under the current user, so another Windows account goes through the
        /// check again.
        /// </summary>
        const string RegPath = @"SOFTWARE\WorkHub";
        const string RegValueName = "ZkSdkRegisteredVersion";
        const string SdkVersion = "6.3.1.43";

        static readonly string[] ComDlls = { "zkemkeeper.dll" };

        /// <summary>
        /// تستدعى مرة واحدة في بداية البرنامج. تتحقق من وجود الملف + التسجيل.
        /// لو لم تكن مسجّلة، تطلب صلاحية المدير وتسجّل ثم تعيد التشغيل.
        /// </summary>
        public static bool EnsureRegistered()
        {
            try
            {
                var baseDir = AppDomain.CurrentDomain.BaseDirectory;

                // 1) هاد الملفات الـ COM Dlls؟
                bool anyPresent = false;
                foreach (var dll in ComDlls)
                {
                    if (File.Exists(Path.Combine(baseDir, dll))) { anyPresent = true; break; }
                }
                if (!anyPresent) return false; // البرنامج لا يتعامل مع موديل ZKTeco — لن نلمسه

                // 2) داش علينا نتحقق من التسجيل، لو بعدو سجّلنا مع حاليتو ما نعمل شي
                using (var k = Registry.CurrentUser.OpenSubKey(RegPath))
                {
                    // The stored version must match SdkVersion exactly, so changing that constant
                    // makes every user register again on the next start.
                    if ((k?.GetValue(RegValueName) as string) == SdkVersion) return false;
                }

                // 3) سجّل الـ DLL عبر regsvr32 (يتطلب صلاحية مدير)
                bool allOk = true;
                foreach (var dll in ComDlls)
                {
                    var fullPath = Path.Combine(baseDir, dll);
                    if (File.Exists(fullPath) && !RegisterDll(fullPath))
                        allOk = false;
                }

                // The marker is written only after every DLL succeeds, so a refused UAC prompt
                // means the check and prompt repeat on the next start.
                if (!allOk) return false; // فشل (مثلاً المستخدم رفض إذن المدير)

                // 4) سجّل النجاح عشان ما نعمل شي مرة تانية
                using (var k = Registry.CurrentUser.CreateSubKey(RegPath))
                {
                    k?.SetValue(RegValueName, SdkVersion);
                    k?.SetValue("ZkSdkRegisteredAt", DateTime.Now.ToString("s"));
                }

                // A true result means a new instance was started and shutdown requested, so the
                // caller should not continue startup.
                RestartApp();
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// ينفّذ regsvr32.exe مع صلاحية المدير (UAC رفع صلاحيات، يعني Run As Administrator).
        /// المستخدم رح يشوف رسالة UAC ويضغط yes مرة وحدة بس.
        /// </summary>
        static bool RegisterDll(string dllPath)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "regsvr32.exe",
                    Arguments = $"/s \"{dllPath}\"", // /s = صامت، ما بيظهر نافذة نجاح مزعجة
                    UseShellExecute = true,
                    Verb = "runas", // طلب صلاحيات المدير من ويندوز
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };
                // Verb "runas" only works with UseShellExecute true; declining the UAC prompt
                // throws here and the catch turns it into false.
                var p = Process.Start(psi);
                if (p == null) return false;
                // On timeout regsvr32 is left running and the DLL counts as not registered.
                if (!p.WaitForExit(30000)) return false; // 30 ثانية timeout
                return p.ExitCode == 0;
            }
            catch { return false; }
        }

        static void RestartApp()
        {
            try
            {
                // اعرف مسار الـ EXE اللي شغالين منه دلوقتي وعيد تشغيله
                var exe = Process.GetCurrentProcess().MainModule?.FileName
                          ?? System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "";
                if (!string.IsNullOrEmpty(exe))
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = exe,
                        UseShellExecute = true
                    });
                }
            }
            catch { /* تجاهل، نسكر القديم على كل حال */ }

            // If there is no WPF Application, the catch falls back to Environment.Exit.
            try { Application.Current.Shutdown(); }
            catch { Environment.Exit(0); }
        }
    }
}
