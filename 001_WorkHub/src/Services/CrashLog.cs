using System.IO;
using System.Text;

namespace Work_Hub.Services;

/// <summary>
/// Append-only local diagnostic log. Every crash the app's handlers catch is written here with
/// the version, user, company and machine details, so the cause survives a crash, a forced
/// restart and a reinstall.
///
/// Best-effort by design: logging must never throw out of a catch block.
/// </summary>
public static class CrashLog
{
    /// <summary>%LOCALAPPDATA%\WorkHub\Logs</summary>
    public static string Folder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WorkHub", "Logs");

    public static string FilePath => Path.Combine(Folder, "workhub-errors.log");
    private static readonly object _lock = new();
    private const long MaxBytes = 2_000_000; // rotate at ~2 MB → single .old backup

    public static void Write(string source, Exception ex, string ? extra = null)
    {
        try
        {
            // The text is built before the lock is taken, so the lock covers only the file work.
            var sb = new StringBuilder();
            sb.AppendLine("════════════════════════════════════════════════════════════");
            sb.AppendLine($"Time:      {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}");
            sb.AppendLine($"Source:    {source}");
            sb.AppendLine($"Version:   {SafeVersion()}");
            sb.AppendLine($"User:      {Safe(() => App.UserCode.ToString())}  Company: {Safe(() => App.CompanyId.ToString())}");
            sb.AppendLine($"Machine:   {Environment.MachineName}  Windows: {Environment.OSVersion}  64-bit OS: {Environment.Is64BitOperatingSystem}  64-bit process: {Environment.Is64BitProcess}");
            if (!string.IsNullOrWhiteSpace(extra)) sb.AppendLine($"Details:   {extra}");
            // When ex is null, only the header lines are written.
            if (ex is not null) sb.AppendLine(ex.ToString());
            sb.AppendLine();

            lock (_lock)
            {
                Directory.CreateDirectory(Folder);
                var p = FilePath;
                // single-step rotation keeps the log a fixed, bounded footprint
                try
                {
                    // Size is checked before this entry is appended, so the file can pass MaxBytes
                    // by one entry. At 2,000,001 bytes it is copied to .old and then deleted, and
                    // this entry starts a new file.
                    if (File.Exists(p) && new FileInfo(p).Length > MaxBytes)
                        File.Copy(p, p + ".old", overwrite: true);
                    if (File.Exists(p + ".old") && File.Exists(p) && new FileInfo(p).Length > MaxBytes)
                        File.Delete(p);
                }
                catch { }
                // The BOM is written only when the file is new or empty, not on each append.
                File.AppendAllText(p, sb.ToString(), new UTF8Encoding(true));
            }
        }
        catch
        {
            // never throw while handling a crash — this runs inside the crash handlers
        }
    }

    private static string SafeVersion()
    {
        try
        {
            return System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "?";
        }
        catch
        {
            return "?";
        }
    }

    private static string Safe(Func<string> f)
    {
        try { return f(); }
        catch { return "?"; }
    }
}
