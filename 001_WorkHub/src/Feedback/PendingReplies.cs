using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Work_Hub.Services;

namespace Work_Hub.Feedback
{
    /// <summary>
    /// A ticket number we want the admin's reply pushed to the user AT ONCE
    /// (persisted on disk so it survives the window closing / app restarting).
    ///
    /// Uses a DISPATCHER TIMER. It ALSO performs a check seconds after the app
    /// opens, so an already-closed or not-open chat window is never missed.
    /// </summary>
    public static class PendingReplies
    {
        private const int MaxItems = 30;
        private const int CheckMinutes = 2;
        private const int FirstCheckSeconds = 10;       // catch a reply right after opening

        public static void Add(string ticket)
        {
            if (string.IsNullOrWhiteSpace(ticket)) return;
            var list = Load();
            if (list.Any(x => x.Ticket == ticket)) return;
            list.Add((ticket, DateTime.Now));
            Save(list);
        }

        public static void Remove(string ticket)
        {
            if (string.IsNullOrWhiteSpace(ticket)) return;
            var list = Load();
            if (list.RemoveAll(x => x.Ticket == ticket) > 0) Save(list);
        }

        public static bool Any() => Load().Count > 0;

        // ---------------------------------------------------------- timer

        private static DispatcherTimer? _timer;
        private static bool _busy;
        private static Func<string>? _deviceId;

        /// <summary>
        /// Start the background checker. A Start-time check runs a few seconds after
        /// the app opens (so the reply lands even if the chat window is closed), then
        /// every few minutes while the app is running. Safe to call repeatedly.
        /// </summary>
        public static void Start(System.Windows.Window? owner, Func<string>? deviceId = null)
        {
            if (deviceId != null) _deviceId = deviceId;
            if (_timer != null) return;

            _timer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(CheckMinutes) };
            _timer.Tick += async (_, _) => await CheckAsync(owner);
            _timer.Start();

            // First pass soon after startup, independent of the periodic timer.
            var first = new DispatcherTimer { Interval = TimeSpan.FromSeconds(FirstCheckSeconds) };
            first.Tick += async (_, _) => { first.Stop(); await CheckAsync(owner); };
            first.Start();
        }

        public static async Task CheckAsync(System.Windows.Window? owner)
        {
            if (_busy) return;
            _busy = true;
            try
            {
                string id = "";
                try { id = _deviceId?.Invoke() ?? ""; } catch { }

                // Works even when the user has CLOSED this exact chat ticket: ask
                // the agent for ANY reply waiting for this app device, and if
                // there is one, reopen the chat on it and surface it.
                try
                {
                    var unseen = await FeedbackAgentClient.UnseenAsync(id);
                    if (unseen.HasAnswer || unseen.IsEscalated)
                    {
                        if (!string.IsNullOrWhiteSpace(unseen.Reason)) Remove(unseen.Reason);
                        try
                        {
                            var w = new FeedbackReplyWindow(unseen.Reason ?? "", false, unseen, "");
                            if (owner != null && owner.IsLoaded) w.Owner = owner;
                            w.Show();
                        }
                        catch { /* UI unavailable */ }
                        return;
                    }
                }
                catch
                {
                    // Agent briefly unreachable: fall through to the ticket queue,
                    // which retries on every check, so the reply is never lost.
                }

                var list = Load();
                if (list.Count == 0) return;

                // One reply at a time: the next is checked on the next timer tick.
                foreach (var (ticket, _) in list)
                {
                    FeedbackAgentClient.TriageResult r;
                    try { r = await FeedbackAgentClient.ReplyAsync(ticket); }
                    catch { return; }                       // Agent unreachable - try next tick
                    if (r.State == "error") return;

                    if (r.HasAnswer || r.IsEscalated)
                    {
                        Remove(ticket);
                        try
                        {
                            var w = new FeedbackReplyWindow(ticket, false, null, "");
                            if (owner != null && owner.IsLoaded) w.Owner = owner;
                            w.Show();
                        }
                        catch { /* UI unavailable */ }
                        return;                             // Next reply on a later tick
                    }
                    // No reply yet: leave it, check again next tick.
                }
            }
            finally { _busy = false; }
        }

        // ---------------------------------------------------------- storage

        // A reply that never arrives must not be polled forever. Expire after 14 days.
        private static readonly TimeSpan MaxAge = TimeSpan.FromDays(14);

        private static string FilePath
        {
            get
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Work_Hub");
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "feedback_pending.txt");
            }
        }

        private static List<(string Ticket, DateTime Asked)> Load()
        {
            var list = new List<(string, DateTime)>();
            try
            {
                if (!File.Exists(FilePath)) return list;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var p = line.Split('|');
                    if (p.Length >= 2 && !string.IsNullOrWhiteSpace(p[0])
                        && DateTime.TryParseExact(p[1], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d)
                        && (DateTime.Now - d) <= MaxAge)
                        list.Add((p[0], d));
                }
            }
            catch { }
            return list;
        }

        private static void Save(List<(string Ticket, DateTime Asked)> list)
        {
            try
            {
                var lines = list.OrderByDescending(x => x.Asked).Take(MaxItems)
                    .Select(x => x.Ticket + "|" + x.Asked.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                File.WriteAllLines(FilePath, lines);
            }
            catch { }
        }
    }
}
