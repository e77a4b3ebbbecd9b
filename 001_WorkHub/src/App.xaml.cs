/*
 * Holds process-wide state as public statics that other code reads and writes directly, and runs
 * the startup sequence for the WPF application. OnStartup registers UI helpers and installs three
 * global exception handlers that write to CrashLog. Unless ZkSdkRegistrar.EnsureRegistered returns
 * true, it then deletes one registry value, loads the theme from the registry and starts a delayed
 * background update check. The plan, read-only flag and read-only reason are computed on each
 * read. Every other static keeps whatever value was last assigned, starting from the initializers
 * shown here.
 */
using System.Data.SqlClient;
using System;
using System.Data;
using System.Linq;
using Microsoft.Win32;
using System.Threading.Tasks;
using Stimulsoft.Report;
using System.Printing;
using System.Windows;
using Work_Hub.Services;
using Work_Hub.Models;

namespace Work_Hub
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// CurrentPlan has no storage of its own; each read returns the current SubscriptionPlan,
        /// so assigning SubscriptionPlan changes both, and both start as Free.
        /// </summary>
        public static SubscriptionPlan CurrentPlan =>
            SubscriptionPlan;
        public static SubscriptionPlan SubscriptionPlan { get; set; } = SubscriptionPlan.Free;

        /// <summary>
        /// Mirror of <see cref="Work_Hub.Data.ReadOnlyGate.Enabled"/>.
        /// </summary>
        public static bool IsReadOnly => Work_Hub.Data.ReadOnlyGate.Enabled;
        /// <summary>
        /// Like IsReadOnly, this reads ReadOnlyGate on every access instead of caching, so a change
        /// made through the gate shows up here at once.
        /// </summary>
        public static string ReadOnlyReason => Work_Hub.Data.ReadOnlyGate.Reason;

        /// <summary>
        /// Nothing in this file assigns CompanyId, AnnualOnly or MaxEmployeesOverride after
        /// initialization, so they stay 0, false and 0 until other code sets them.
        /// </summary>
        public static int CompanyId { get; set; } = 0;
        public static bool AnnualOnly { get; set; } = false;
        public static int MaxEmployeesOverride { get; set; } = 0;
        /// <summary>
        /// dbConns and ConnectionString have no initializer and are null until assigned, unlike the
        /// neighbouring string properties, which start empty.
        /// </summary>
        public static string dbConns { get; set; }
        public static string ServerUrl { get; set; } = ""; // رابط الموقع
        public static string StorageUrl { get; set; } = ""; // رابط وليغ الخوادم
        public static int UserCode { get; set; } = 0; // كود المستخدم
        public static string UserName { get; set; } = "";
        public static string CurrencySymbol { get; set; } = "";
        public static string NumberFormat { get; set; } = "";
        public static string ConnectionString { get; set; }
        public static bool AccountSetting { get; set; } = false;
        /// <summary>
        /// CurrentUser, UserPermissions and Settings start null, so code that reads them before
        /// they are assigned must handle null.
        /// </summary>
        public static Pass CurrentUser { get; set; } // المستخدم الحالي
        public static PerMedel UserPermissions { get; set; } // صلاحيات المستخدم
        public static int Language { get; set; } = 1; // اللغة الحالية
        public static string CompanyNameAr { get; set; } = "";
        public static string CompanyNameEn { get; set; } = "";
        public static Lics Settings { get; set; } // إعدادات التطبيق
        public static bool IsSticker { get; set; } = false; // هل يتم طباعة ملصقات الباركود
        public static bool IsPricing { get; set; } = false; // هل تم تعيين أسعار الباركود
        /// <summary>
        /// The four barcode arrays start null rather than empty, so their lengths cannot be read
        /// until they are assigned.
        /// </summary>
        public static string[] BarcodeLabels { get; set; } // بيانات الباركود
        public static string[] BarcodeCodes { get; set; } // أكواد الباركودات
        public static string[] BarcodePrices { get; set; } // أسعار الباركودات
        public static string[] BarcodeNames { get; set; } // أسماء الباركودات
        public static decimal BarcodeColumns { get; set; } // عدد الأعمدة
        public static decimal BarcodeRows { get; set; } // عدد الصفوف
        public static decimal PaperWidth { get; set; } // عرض الورقة
        public static decimal PaperHeight { get; set; } // ارتفاع الورقة
        /// <summary>
        /// paths starts empty and SettingsFile builds the settings file location from it, so it has
        /// to be assigned before settings are read or written.
        /// </summary>
        public static string paths = ""; // مسارات التطبيق
        /// <summary>
        /// PurgeCachedAiKey opens this subkey under HKEY_CURRENT_USER, and OnStartup reads its
        /// Theme value through the same path written out with the hive name.
        /// </summary>
        private const string RegistryPath = @"SOFTWARE\WorkHub";
        private const string RegistryKey = "CAK";
        public static byte[] logofile;
        public static byte[] logofile2;

        // Removes any cached AI proxy token left in HKCU by an older build.
        // Called once per app start from OnStartup.
        private static void PurgeCachedAiKey()
        {
            // OpenSubKey returns null when the subkey does not exist, and the null-conditional
            // call then skips the delete. Passing false to DeleteValue keeps a missing value from
            // throwing, and the catch absorbs any other registry error, so startup continues in
            // every case.
            try
            {
                using RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath, true);
                key?.DeleteValue(RegistryKey, false);
            }
            catch (Exception)
            {
                // Registry unavailable.
            }
        }

        /// <summary>
        /// data1 through data26 each have exactly two slots, indexes 0 and 1, and every slot starts
        /// null; the same holds for the dataing, datasignature and datalast arrays below.
        /// </summary>
        public static string[] data1 = new string[2]; // بيانات اضافية
        public static string[] data2 = new string[2];
        public static string[] data3 = new string[2];
        public static string[] data4 = new string[2];
        public static string[] data5 = new string[2];
        public static string[] data6 = new string[2];
        public static string[] data7 = new string[2];
        public static string[] data8 = new string[2];
        public static string[] data9 = new string[2];
        public static string[] data10 = new string[2];
        public static string[] data11 = new string[2];
        public static string[] data12 = new string[2];
        public static string[] data13 = new string[2];
        public static string[] data14 = new string[2];
        public static string[] data15 = new string[2];
        public static string[] data16 = new string[2];
        public static string[] data17 = new string[2];
        public static string[] data18 = new string[2];
        public static string[] data19 = new string[2];
        public static string[] data20 = new string[2];
        public static string[] data21 = new string[2];
        public static string[] data22 = new string[2];
        public static string[] data23 = new string[2];
        public static string[] data24 = new string[2];
        public static string[] data25 = new string[2];
        public static string[] data26 = new string[2];
        /// <summary>
        /// hdataing1_1 and rdataing1_1 have seven slots, and filed_print_stat has 27, the same
        /// length as the rep_cols arrays that follow.
        /// </summary>
        public static string[] hdataing1_1 = new string[7];
        public static string[] rdataing1_1 = new string[7];
        public static string[] filed_print_stat = new string[27];
        public static string[] dataing1_1 = new string[2];
        public static string[] dataing1_2 = new string[2];
        public static string[] dataing1_3 = new string[2];
        public static string[] dataing1_4 = new string[2];
        public static string[] dataing2_1 = new string[2];
        public static string[] dataing2_2 = new string[2];
        public static string[] dataing2_3 = new string[2];
        public static string[] dataing2_4 = new string[2];
        public static string[] dataing3_1 = new string[2];
        public static string[] dataing3_2 = new string[2];
        public static string[] dataing3_3 = new string[2];
        public static string[] dataing3_4 = new string[2];
        public static string[] dataing4_1 = new string[2];
        public static string[] dataing4_2 = new string[2];
        public static string[] dataing4_3 = new string[2];
        public static string[] dataing4_4 = new string[2];
        public static string[] dataing5_1 = new string[2];
        public static string[] dataing5_2 = new string[2];
        public static string[] dataing5_3 = new string[2];
        public static string[] dataing5_4 = new string[2];
        public static string[] dataing6_1 = new string[2];
        public static string[] dataing6_2 = new string[2];
        public static string[] dataing6_3 = new string[2];
        public static string[] dataing6_4 = new string[2];
        /// <summary>
        /// All of these arrays are 27 long, so a column index must stay within 0 to 26; the string
        /// arrays start with null entries and the double arrays with zeros.
        /// </summary>
        public static string[] rep_cols = new string[27]; // بيانات الجدول الرئيسي
        public static string[] srep_cols = new string[27];
        public static double[] rep_cols_h = new double[27];
        public static double[] rep_cols_w = new double[27];
        public static double[] ssrep_cols_h = new double[27];
        public static double[] ssrep_cols_w = new double[27];
        public static string[] datasignature1 = new string[2]; // بيانات التوقيع
        public static string[] datasignature2 = new string[2];
        public static string[] datasignature3 = new string[2];
        public static string[] datasignature4 = new string[2];
        public static string[] datasignature5 = new string[2];
        public static string[] datasignature6 = new string[2];
        public static string[] datasignature7 = new string[2];
        public static string[] datasignature8 = new string[2];
        public static string[] datasignature9 = new string[2];
        public static string[] datasignature10 = new string[2];
        public static string[] datasignature11 = new string[2];
        public static string[] datasignature12 = new string[2];
        public static string[] datasignature13 = new string[2];
        public static string[] datasignature14 = new string[2];
        public static string[] datalast1 = new string[2]; // بيانات التذييل
        public static string[] datalast2 = new string[2];
        public static string[] datalast3 = new string[2];
        public static string[] datalast4 = new string[2];
        public static string[] datalast5 = new string[2];
        public static string[] datalast6 = new string[2];
        public static string[] datalast7 = new string[2];
        public static string[] datalast8 = new string[2];
        public static string[] datalast9 = new string[2];
        public static string[] datalast10 = new string[2];
        public static string[] datalast11 = new string[2];
        public static string[] datalast12 = new string[2];
        public static string[] datalast13 = new string[2];
        public static string[] datalast14 = new string[2];
        /// <summary>
        /// Both colour arrays have two slots set to the default Color value, which is Color.Empty
        /// until a real colour is assigned.
        /// </summary>
        public static System.Drawing.Color[] data_back_color = new System.Drawing.Color[2]; // لون الخلفية
        public static System.Drawing.Color[] data_Fore_color = new System.Drawing.Color[2]; // لون النص
        /// <summary>
        /// code_flg_acc and print_F are strings, "0" and "N", not numbers or booleans, so code that
        /// tests them must compare against exact string values.
        /// </summary>
        public static string code_flg_acc = "0"; // كود الحساب
        public static string comp1 = ""; // بيانات الشركة
        public static string comp2 = "";
        public static string comp3 = "";
        public static string comp4 = "";
        public static string comp5 = "";
        public static string comp6 = "";
        public static string comp7 = "";
        public static string comp8 = "";
        public static string comp9 = "";
        public static string print_F = "N"; // هل سيتم اضافة تذييل للتقرير 
        public static string CurrentYear { get; set; } = "";
        public static string CurrentCompany { get; set; } = "";
        /// <summary>
        /// OnStartup overwrites the initial true from the registry Theme value, unless startup
        /// returns early after the SDK registration check.
        /// </summary>
        public static bool IsDarkMode { get; set; } = true;
        /// <summary>
        /// These four logo arrays hold three doubles each, all starting at zero.
        /// </summary>
        public static double[] rep_cols_wl = new double[3]; // بيانات الشعار
        public static double[] rep_cols_l = new double[3];
        public static double[] rep_cols_wl2 = new double[3];
        public static double[] rep_cols_l2 = new double[3];
        public static string doc_orin = "";
        public static string rep_hed1 = ""; // بيانات الرأس
        public static string rep_sub_hed1 = "";
        public static string rep_sub_hed2 = "";
        public static string rep_sub_hed3 = "";
        public static string rep_sub_hed4 = "";
        public static string rep_sub_hed5 = "";
        public static string rep_sub_hed6 = "";
        public static string rep_sub_hed7 = "";
        public static string rep_sub_hed8 = "";
        public static string rep_sub_hed9 = "";
        public static string rep_sub_hed10 = "";
        public static string ReportName = "Observer"; // اسم التقرير

        /// <summary>
        /// The defaults for ServerName, DatabaseUser, DatabasePass and DatabaseName are the same
        /// values that SettingsFile.CreateDefault substitutes for null arguments.
        /// </summary>
        public static string SqlInstance { get; set; } = "";
        public static string ServerName { get; set; } = ".";
        public static string DatabaseUser { get; set; } = "sa";
        public static string DatabasePass { get; set; } = "";
        public static string DatabaseName { get; set; } = "Work_Hub";
        public static int CompanyCode { get; set; } = 1; // كود الشركة
        /// <summary>
        /// Set while the crash message is being shown, so a further dispatcher exception raised
        /// during Show is still logged and marked handled but does not open a second message.
        /// </summary>
        private static bool _showingCrashMessage;

        // Last-resort net for exceptions that escape every try/catch.
        private void RegisterGlobalErrorHandlers()
        {
            // Runs on the UI thread. Let the shutdown finish if one is already
            // happening; otherwise report, mark handled, and keep the app alive
            // so the user can close the window normally and relaunch.
            DispatcherUnhandledException += (_, ex) =>
            {
                // Logging happens before the window check, so every dispatcher exception is
                // recorded even when the handler then leaves it unhandled.
                Services.CrashLog.Write("UI thread (Dispatcher)", ex.Exception, null);

                bool hasWindow = false;
                // If reading Windows throws, hasWindow stays false. Returning without setting
                // Handled then lets the exception continue and end the app.
                try { hasWindow = Windows.Count > 0; } catch { /* ignore */ }
                if (!hasWindow) return; // pre-window or post-shutdown: let it unwind

                // Handled is set before the re-entrancy check, so a nested exception is swallowed
                // even when no message is shown for it.
                ex.Handled = true;
                if (_showingCrashMessage) return;
                _showingCrashMessage = true;
                try
                {
                    // Language 0 selects the Arabic text, and every other value, including the
                    // default 1, selects the English text; both show the log file path and the
                    // exception message.
                    Tools.msgs.Show(Language == 0
                        ? "حدث خطأ غير متوقع، وسُجِّلت تفاصيله في الملف:\n" + Services.CrashLog.FilePath + "\n\n" + ex.Exception.Message
                        : "An unexpected error occurred. Its details were saved to:\n" + Services.CrashLog.FilePath + "\n\n" + ex.Exception.Message);
                }
                catch { /* never let the reporter itself crash the message pump */ }
                finally { _showingCrashMessage = false; }
            };

            // Any other thread. The raw exception object may not be an Exception
            // (Convert.ToString fallback covers it). Logged only; no message box is
            // shown from an arbitrary worker thread.
            AppDomain.CurrentDomain.UnhandledException += (_, ex) =>
            {
                // When ExceptionObject is not an Exception, the as-cast yields null and the third
                // argument carries its string form; for a real Exception the third argument is
                // null. The event offers no Handled flag, so a terminating exception still ends
                // the process.
                Services.CrashLog.Write(
                    $"Non-UI thread (AppDomain, terminating={ex.IsTerminating})",
                    ex.ExceptionObject as Exception,
                    ex.ExceptionObject is Exception ? null : Convert.ToString(ex.ExceptionObject));
            };

            // Fire-and-forget async work that nobody awaits.
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, ex) =>
            {
                Services.CrashLog.Write("Unobserved task", ex.Exception, null);
                // SetObserved marks the task exception as observed once it is logged, so the
                // runtime's unobserved-exception policy is not applied to it.
                ex.SetObserved();
            };
        }

        // Starts the WPF application: registers the global helpers and error handlers,
        // applies the saved theme and checks for updates in the background.
        protected override void OnStartup(StartupEventArgs e)
        {
            // base.OnStartup raises the Startup event before any of the registrations below.
            base.OnStartup(e);
            // Each helper registration has its own empty catch, so one failing helper does not
            // stop the rest. These failures are never logged, and the first two happen before the
            // global handlers exist.
            try { Feedback.FeedbackAnywhere.Register(); } catch { }
            try { Helpers.Toast.HookStatusBars(); } catch { }
            RegisterGlobalErrorHandlers();
            try { Work_Hub.Helpers.EmpNoDisplay.Register(); } catch { }
            try { Work_Hub.Helpers.ComboSearch.RegisterAutoAttach(); } catch { }

            // Registered before this check, which can return early.
            if (Helpers.ZkSdkRegistrar.EnsureRegistered())
                return;
            // When EnsureRegistered returns true, OnStartup has already returned, so the registry
            // purge, theme load and update check are skipped for that run and IsDarkMode keeps its
            // initial true.
            PurgeCachedAiKey();
            try
            {
                // GetValue returns the default 1 when the Theme value is missing and null when the
                // key itself is absent, and ?? turns null into 1. Only 1 gives dark mode: a stored
                // 0 or 2 gives light, and a value Convert.ToInt32 cannot convert throws into the
                // catch, which picks dark.
                var cur = Convert.ToInt32(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\WorkHub", "Theme", 1) ?? 1);
                IsDarkMode = cur == 1;
            }
            catch { IsDarkMode = true; }

            // The task is not awaited, so OnStartup returns at once. The 3000 ms delay postpones
            // the check by three seconds, and the empty catch keeps any failure from reaching the
            // unobserved-task handler.
            Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(3000);
                    await Services.UpdateChecker.CheckForUpdateAsync();
                }
                catch { }
            });
        }
    }
}
