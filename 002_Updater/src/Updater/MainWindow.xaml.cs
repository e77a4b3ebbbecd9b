/*
 * Waits for a running application process to exit, killing it if it stays open, then copies every
 * file from an update folder into the application folder and relaunches the application. Paths
 * come from the command line once the window loads, and StartUpdate begins 600 ms later. The slow
 * waiting and copying run on thread-pool threads, and every UI change goes back through
 * Dispatcher.Invoke. If every file copies, OnUpdateDone leads to a restart. If any copy fails, the
 * error panel stays open until the close button is pressed. _totalFiles and _copiedFiles are
 * shared by the scan and copy steps and drive the progress bar.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Updater;

public partial class MainWindow : Window
{
    // ── config (from args) ────────────────────────────────────────────────
    private string _appPath    = "";
    private string _updatePath = "";
    private string _exeName    = "Work Hub.exe";
    /// <summary>
    /// Starts at 1, and every later assignment goes through Math.Max(…, 1), so the percentage
    /// division can never divide by zero.
    /// </summary>
    private int    _totalFiles = 1;
    private int    _copiedFiles = 0;

    public MainWindow()
    {
        InitializeComponent();
        Loaded += MainWindow_Loaded;
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Parse command-line args: appPath  updatePath  exeName
        var args = Environment.GetCommandLineArgs();
        // With fewer than two arguments both paths stay empty, so the file scan fails and the run
        // ends in the error panel.
        if (args.Length >= 3)
        {
            _appPath    = args[1];
            _updatePath = args[2];
            if (args.Length >= 4) _exeName = args[3];
        }

        // Set version label
        var ver = Assembly.GetExecutingAssembly().GetName().Version;
        VersionText.Text = ver is not null ? $"v{ver.Major}.{ver.Minor}.{ver.Build}" : "v—";

        // Start animations
        var fadeIn     = (Storyboard)Resources["FadeIn"];
        var pulseRing1 = (Storyboard)Resources["PulseRing1"];
        var pulseRing2 = (Storyboard)Resources["PulseRing2"];
        var pulseRing3 = (Storyboard)Resources["PulseRing3"];
        var spinArc    = (Storyboard)Resources["SpinArc"];

        fadeIn.Begin();
        pulseRing1.Begin();
        pulseRing2.Begin();
        pulseRing3.Begin();
        spinArc.Begin();

        // Begin update logic after short delay so UI settles
        Task.Delay(600).ContinueWith(_ => Dispatcher.Invoke(StartUpdate));
    }

    private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed) DragMove();
    }

    // ── Update logic ──────────────────────────────────────────────────────

    private async void StartUpdate()
    {
        SetStatus("Waiting for application to close...", 0);
        // Runs on the thread pool so the sleeps in WaitForAppToClose do not freeze the animations.
        await Task.Run(WaitForAppToClose);

        SetStatus("Scanning update files...", 5);
        await Task.Delay(400);

        // Count files first
        try
        {
            var files = Directory.GetFiles(_updatePath, "*.*", SearchOption.AllDirectories);
            // This count only matters until CopyAllFiles scans the folder again and replaces it.
            _totalFiles = Math.Max(files.Length, 1);
        }
        catch { /* will surface in CopyAllFiles */ }

        SetStatus("Copying files...", 10);
        await Task.Run(CopyAllFiles);
    }

    private void WaitForAppToClose()
    {
        // The process keeps running without error if the application is still alive after this
        // wait.
        Thread.Sleep(2500); // give app a moment to receive our signal

        // Process names have no extension, so "Work Hub.exe" is looked up as "Work Hub".
        var procName = Path.GetFileNameWithoutExtension(_exeName);
        // Up to 20 rounds of killing every matching process and then waiting 800 ms, about 16 s in
        // all; after that the copy starts even if the process never exited.
        for (int attempt = 0; attempt < 20; attempt++)
        {
            var procs = Process.GetProcessesByName(procName);
            if (procs.Length == 0) break;

            foreach (var proc in procs)
            {
                try { proc.Kill(); } catch { }
            }
            Thread.Sleep(800);
        }
    }

    private void CopyAllFiles()
    {
        try
        {
            var sourceFiles = Directory.GetFiles(_updatePath, "*.*", SearchOption.AllDirectories);
            _totalFiles = Math.Max(sourceFiles.Length, 1);
            _copiedFiles = 0;
            int failedFiles = 0;

            foreach (var src in sourceFiles)
            {
                var relative = src[(_updatePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1)..];
                // Only an Updater.exe at the top level matches; a copy in a subfolder is still
                // written.
                if (relative.Equals("Updater.exe", StringComparison.OrdinalIgnoreCase)) continue;

                var dest = Path.Combine(_appPath, relative);
                try
                {
                    var destDir = Path.GetDirectoryName(dest);
                    if (!string.IsNullOrEmpty(destDir)) Directory.CreateDirectory(destDir);
                    File.Copy(src, dest, overwrite: true);
                    _copiedFiles++;

                    // Maps copied files onto 10–95 percent of the bar. For example, 17 of 34 files
                    // gives 10 + 0.5 × 85 = 52.5.
                    double pct = 10 + (_copiedFiles / (double)_totalFiles * 85);
                    Dispatcher.Invoke(() =>
                    {
                        SetStatus($"Copying  {relative}", pct);
                        AddLog($"✓  {relative}");
                    });
                }
                catch (Exception copyEx)
                {
                    // A failed file is logged and counted, and the loop goes on with the remaining
                    // files.
                    failedFiles++;
                    Dispatcher.Invoke(() => AddLog($"✗  {relative}: {copyEx.Message}", isError: true));
                }
            }

            if (failedFiles > 0)
            {
                var failMsg = $"{failedFiles} file(s) could not be updated.";
                Dispatcher.Invoke(() => ShowError(failMsg));
            }
            else
                Dispatcher.Invoke(OnUpdateDone);
        }
        catch (Exception ex)
        {
            // Catches failures of the scan itself, such as a missing or empty update path; in that
            // case nothing is copied.
            Dispatcher.Invoke(() => ShowError(ex.Message));
        }
    }

    private void OnUpdateDone()
    {
        SetStatus("Done!", 100);

        // Stop pulse animations
        ((Storyboard)Resources["PulseRing1"]).Stop();
        ((Storyboard)Resources["PulseRing2"]).Stop();
        ((Storyboard)Resources["PulseRing3"]).Stop();
        ((Storyboard)Resources["SpinArc"]).Stop();

        // Swap panels
        var fadeOut = new System.Windows.Media.Animation.DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(300));
        // Runs after the 300 ms fade-out, so the panels swap only once the updating panel is
        // invisible. The restart is scheduled from here, 2 s later.
        fadeOut.Completed += (_, _) =>
        {
            UpdatingPanel.Visibility = Visibility.Collapsed;
            DonePanel.Visibility = Visibility.Visible;

            ((Storyboard)Resources["ShowDone"]).Begin();

            // Auto-restart after 2 s
            Task.Delay(2000).ContinueWith(_ => Dispatcher.Invoke(RestartApp));
        };
        UpdatingPanel.BeginAnimation(OpacityProperty, fadeOut);
    }

    private void RestartApp()
    {
        var exePath = Path.Combine(_appPath, _exeName);
        try
        {
            if (File.Exists(exePath))
                Process.Start(new ProcessStartInfo { FileName = exePath, UseShellExecute = true });
        }
        catch { }
        // Shuts down whether or not the application was found and launched.
        Application.Current.Shutdown();
    }

    private void ShowError(string msg)
    {
        ((Storyboard)Resources["PulseRing1"]).Stop();
        ((Storyboard)Resources["PulseRing2"]).Stop();
        ((Storyboard)Resources["PulseRing3"]).Stop();
        ((Storyboard)Resources["SpinArc"]).Stop();

        // Unlike the success path, the error path swaps panels without a fade-out and schedules no
        // restart.
        UpdatingPanel.Visibility = Visibility.Collapsed;
        ErrorMsg.Text = msg;
        ErrorPanel.Visibility = Visibility.Visible;
        var fadeIn = new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(400));
        ErrorPanel.BeginAnimation(OpacityProperty, fadeIn);
    }

    private void CloseBtn_Click(object sender, RoutedEventArgs e) => Application.Current.Shutdown();

    // ── UI Helpers ────────────────────────────────────────────────────────

    private void SetStatus(string text, double progressPct)
    {
        StatusText.Text = text;
        // The bar is 320 units wide at 100 percent. For example, 52.5 percent gives 168, and
        // larger values are clamped to 320.
        double targetWidth = Math.Min(progressPct / 100.0 * 320, 320);
        var anim = new System.Windows.Media.Animation.DoubleAnimation(
            ProgressFill.Width, targetWidth, TimeSpan.FromMilliseconds(500))
        {
            EasingFunction = new System.Windows.Media.Animation.CubicEase
            {
                EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut
            }
        };
        // The animation starts from the current width, so repeated calls continue smoothly from
        // wherever the bar is.
        ProgressFill.BeginAnimation(WidthProperty, anim);
    }

    private void AddLog(string line, bool isError = false)
    {
        // Opacity starts at 0 so the fade-in below is what makes the line appear.
        var tb = new System.Windows.Controls.TextBlock
        {
            Text = line,
            Foreground = isError
                ? new SolidColorBrush(Color.FromRgb(255, 100, 100))
                : new SolidColorBrush(Color.FromRgb(60, 180, 120)),
            FontSize = 10,
            FontFamily = new System.Windows.Media.FontFamily("Consolas"),
            Margin = new Thickness(0, 1, 0, 1),
            Opacity = 0
        };
        LogPanel.Children.Add(tb);

        var fadeIn = new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200));
        tb.BeginAnimation(OpacityProperty, fadeIn);

        // After scrolling, the oldest entries are removed until at most 8 lines remain.
        LogScroll.ScrollToBottom();

        // Trim old entries (keep last 8)
        while (LogPanel.Children.Count > 8)
            LogPanel.Children.RemoveAt(0);
    }
}
