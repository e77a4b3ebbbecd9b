/*
 * Checks a remote JSON manifest for a newer build and, with the user's consent or when the release
 * is mandatory, downloads the package and hands it to an external updater before shutting the app
 * down. CheckForUpdateAsync compares the manifest version with the running assembly's
 * Major.Minor.Build. It then shows a prompt on the UI dispatcher and starts
 * DownloadAndInstallAsync without awaiting it. DownloadAndInstallAsync shows a small progress
 * window, fetches and extracts the zip under a fixed temp folder, and launches Bin\Updater.exe.
 * Errors during the check are silent; errors during the install are shown to the user.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Work_Hub.Models;

namespace Work_Hub.Services
{
    public static class UpdateChecker
    {
        /// <summary>
        /// The response must deserialize into UpdateInfo, giving version, notes_ar, notes_en,
        /// mandatory and url.
        /// </summary>
        private static readonly string UPDATE_URL = "https://updates.example/app/updates/version.json";

        /// <summary>
        /// The initial value is replaced on every check, either by the assembly version or by the
        /// fallback below.
        /// </summary>
        private static string CURRENT_VERSION = "2.4.0";

        public static async Task CheckForUpdateAsync()
        {
            try
            {
                // < الحصول على الإصدار تباعاً من تعريف الـ Assembly الفعلي للبرنامج
                var asmName = Assembly.GetExecutingAssembly().GetName();
                if (asmName.Version != null)
                {
                    CURRENT_VERSION = $"{asmName.Version.Major}.{asmName.Version.Minor}.{asmName.Version.Build}";
                }
                else
                {
                    CURRENT_VERSION = "13.0.0";
                }

                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(15);

                var response = await client.GetStringAsync(UPDATE_URL);
                var info = JsonSerializer.Deserialize<UpdateInfo>(response);

                // A null manifest or an empty version ends the check quietly. A version string
                // that cannot be parsed makes new Version throw, and the outer catch swallows it.
                if (info == null || string.IsNullOrEmpty(info.version)) return;

                var serverVersion = new Version(info.version);
                var currentVersion = new Version(CURRENT_VERSION);
                // Version compares component by component, so 2.10.0 is newer than 2.9.0, although
                // a plain string comparison would say otherwise.
                if (serverVersion <= currentVersion) return;

                // The message box and windows have to be created on the UI thread. Invoke blocks
                // this task until the prompt is answered.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Language 0 selects the Arabic texts; any other value selects English.
                    var isAr = Work_Hub.App.Language == 0;
                    string msg = isAr
                        ? $"تحديث جديد متاح ({info.version})\n{info.notes_ar}\n\nهل تريد التحديث الآن؟"
                        : $"New update available ({info.version})\n{info.notes_en}\n\nUpdate now?";
                    string title = isAr ? "تحديث" : "Update";

                    // Mandatory releases skip the Yes/No question and start downloading as soon as
                    // the notice is dismissed.
                    if (info.mandatory)
                    {
                        var mandatoryMsg = isAr
                            ? $"تحديث إجباري ({info.version})\n{info.notes_ar}\nسيتم التحديث الآن."
                            : $"Mandatory update ({info.version})\n{info.notes_en}\nUpdating now.";
                        Work_Hub.Tools.msgs.Show(mandatoryMsg);
                        // The task is discarded: the install runs on its own and reports its own
                        // errors.
                        _ = DownloadAndInstallAsync(info);
                    }
                    else
                    {
                        var result = MessageBox.Show(msg, title, MessageBoxButton.YesNo, MessageBoxImage.Information);
                        if (result == MessageBoxResult.Yes)
                        {
                            _ = DownloadAndInstallAsync(info);
                        }
                    }
                });
            }
            catch { }
        }

        private static async Task DownloadAndInstallAsync(UpdateInfo info)
        {
            try
            {
                // Assigned inside the dispatcher callback so that later Invoke calls can close it.
                // It stays null if that callback throws.
                Window progressWindow = null;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    progressWindow = new Window
                    {
                        Title = Work_Hub.App.Language == 0 ? "جاري التحديث..." : "Updating...",
                        Width = 350,
                        Height = 120,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        ResizeMode = ResizeMode.NoResize,
                        WindowStyle = WindowStyle.ToolWindow,
                        Content = new System.Windows.Controls.TextBlock
                        {
                            Text = Work_Hub.App.Language == 0 ? "جاري تنزيل التحديث...\nالرجاء الانتظار" : "Downloading update...\nPlease wait",
                            FontSize = 14,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            TextAlignment = System.Windows.TextAlignment.Center
                        }
                    };
                    progressWindow.Show();
                });

                var tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "WorkHub_Update");
                // Deleting the whole folder first removes files left by an earlier attempt,
                // because ExtractToDirectory throws when a destination file already exists.
                if (System.IO.Directory.Exists(tempPath)) System.IO.Directory.Delete(tempPath, true);
                System.IO.Directory.CreateDirectory(tempPath);

                var zipPath = System.IO.Path.Combine(tempPath, "WorkHubupdate.zip");
                
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromMinutes(10);
                // The whole package is read into memory and then written to disk. The ten-minute
                // timeout covers this download.
                var bytes = await client.GetByteArrayAsync(info.url);
                await System.IO.File.WriteAllBytesAsync(zipPath, bytes);

                var extractPath = System.IO.Path.Combine(tempPath, "extracted");
                if (System.IO.Directory.Exists(extractPath)) System.IO.Directory.Delete(extractPath, true);
                System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, extractPath);

                // The updater is looked up under App.paths, not under the install directory that
                // is passed to it.
                var updaterPath = App.paths + "\\Bin\\Updater.exe";
                if (System.IO.File.Exists(updaterPath))
                {
                    // The trailing separator is trimmed so the quoted argument doesn't end in a
                    // backslash, which would escape the closing quote.
                    var installDir = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
                    // Falls back to a fixed file name when the main module is unavailable.
                    var runExe = System.IO.Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName ?? "Work Hub.exe");

                    // The arguments are install dir, extracted folder and exe name, each quoted so
                    // that paths with spaces stay single arguments.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = updaterPath,
                        Arguments = $"\"{installDir}\" \"{extractPath}\" \"{runExe}\"",
                        UseShellExecute = true
                    });
                    
                    // The progress window is closed, then the app exits right after the updater
                    // has been launched.
                    Application.Current.Dispatcher.Invoke(() => 
                    { 
                        progressWindow?.Close(); 
                        Application.Current.Shutdown(); 
                    });
                }
                else
                {
                    // Without the updater, the extracted files stay in the temp folder and the app
                    // keeps running.
                    Application.Current.Dispatcher.Invoke(() => 
                    { 
                        progressWindow?.Close(); 
                        Work_Hub.Tools.msgs.Show(Work_Hub.App.Language == 0 ? "خطأ: Updater.exe غير موجود" : "Error: Updater.exe not found"); 
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure in download, extraction or launch is reported here with the
                // exception message.
                Application.Current.Dispatcher.Invoke(() => Work_Hub.Tools.msgs.Show($"Update failed: {ex.Message}"));
            }
        }
    }
}
