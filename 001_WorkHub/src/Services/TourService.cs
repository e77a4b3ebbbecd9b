using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace Work_Hub.Services
{
    /// <summary>
    /// PHASED GUIDED TOUR engine — reads definitions embedded in the executable, overlaid by optional
    /// tour.json and tours/*.json files next to it, and tracks, per user, which step versions were already
    /// shown. A step auto-shows only once; bumping its "ver" in the file re-shows it for everyone.
    /// </summary>
    public static class TourService
    {
        /// <summary>
        /// Guards the lazy definition load and every read or write of _session.
        /// </summary>
        private static readonly object _lock = new object();
        private static TourFile _defs;

        /// <summary>
        /// Keys recorded in this process; LoadSeen unions them in, so marked steps stay hidden even
        /// when persisting them failed.
        /// </summary>
        private static readonly HashSet<string> _session = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Optional host callback for form access; when null, a step's form is not checked.
        /// </summary>
        public static Func<string, bool> FormAllowed { get; set; }
        private const string OffKey = "*off";
        private static string StoreKey => $"tour.u{App.UserCode}";

        // ── definitions ──
        public static TourFile Definitions
        {
            // Built on first access and cached; nothing in this class clears _defs, so later file
            // edits need a restart.
            get { lock (_lock) return _defs ?? (_defs = LoadDefinitions()); }
        }

        private static TourFile LoadDefinitions()
        {
            // Tolerates comments and trailing commas in hand-edited override files.
            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            var merged = new TourFile();
            var asm = typeof(TourService).Assembly;

            // (1) EMBEDDED in the executable: the core tour file first, then the /tours/*.json resources.
            var names = new List<string>();
            try { names.AddRange(asm.GetManifestResourceNames()); } catch { }
            // The core resource matches by exact name and comes first; the tours.*.json resources
            // follow in case-insensitive name order, so a later pack can replace an earlier one's
            // tours by id.
            var pack = names.Where(n => n == "WorkHub.Lang.tour.json")
                .Concat(names.Where(n => n.StartsWith("WorkHub.Lang.tours.", StringComparison.OrdinalIgnoreCase) && n.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                             .OrderBy(n => n, StringComparer.OrdinalIgnoreCase));
            foreach (var res in pack)
            {
                // An unreadable or malformed resource is skipped without stopping the rest.
                try { using var s = asm.GetManifestResourceStream(res); if (s != null) Merge(JsonSerializer.Deserialize<TourFile>(s, opts), merged); }
                catch { }
            }

            // (2) External overrides — optional, for replacing/adding tours without recompiling.
            //     Core tour.json is overlaid first (replaces embedded tours by id), extra /tours/*.json after.
            try
            {
                var baseDir = AppContext.BaseDirectory;
                var files = new List<string>();
                var coreFile = Path.Combine(baseDir, "tour.json");
                if (File.Exists(coreFile)) files.Add(coreFile);
                var toursDir = Path.Combine(baseDir, "tours");
                // External files merge after all embedded ones, so they win on a shared tour id or
                // ui key.
                if (Directory.Exists(toursDir)) files.AddRange(Directory.GetFiles(toursDir, "*.json").OrderBy(x => x, StringComparer.OrdinalIgnoreCase));
                foreach (var f in files)
                {
                    try { Merge(JsonSerializer.Deserialize<TourFile>(File.ReadAllText(f), opts), merged); }
                    catch { }
                }
            }
            catch { }
            return merged;
        }

        public static TourDef Find(string tourId)
            => Definitions.tours.FirstOrDefault(t => string.Equals(t.id, tourId, StringComparison.OrdinalIgnoreCase));

        public static bool Has(string tourId) => (Find(tourId)?.steps.Count ?? 0) > 0;

        public static string Pick(TourText t)
        {
            if (t == null) return "";
            // Arabic (language 0) falls back to English and the other way round; "" when both are
            // blank.
            return App.Language == 0 ? First(t.ar, t.en) : First(t.en, t.ar);
        }

        public static string Ui(string key, string ar, string en)
        {
            // An override is used only when non-blank; for example, a blank Arabic override with
            // ar "Next" yields "Next".
            try { if (Definitions.ui.TryGetValue(key, out var t) && t != null) { var v = App.Language == 0 ? First(t.ar, ar) : First(t.en, en); if (v.Length > 0) return v; } }
            catch { }
            return App.Language == 0 ? ar : en;
        }

        private static string First(params string[] v) { foreach (var s in v) if (!string.IsNullOrWhiteSpace(s)) return s; return ""; }

        public static bool IsStepAllowed(TourStepDef s)
        {
            try
            {
                if (s.adminOnly && !PermissionGate.IsAdmin) return false;
                // Any exception from the admin check or the callback leaves the step allowed.
                if (!string.IsNullOrWhiteSpace(s.form) && FormAllowed != null && !FormAllowed(s.form)) return false;
            }
            catch { }
            return true;
        }

        public static List<TourStepDef> Pending(string tourId, bool replay)
        {
            var def = Find(tourId);
            if (def == null) return new List<TourStepDef>();
            // Replay ignores both the stored history and the off switch, but IsStepAllowed still
            // filters.
            var seen = replay ? new HashSet<string>() : LoadSeen();
            if (!replay && seen.Contains(OffKey)) return new List<TourStepDef>();
            // Steps without an id are never returned, because they could not be marked as seen.
            return def.steps.Where(s => !string.IsNullOrWhiteSpace(s.id))
                            .Where(s => !seen.Contains(Key(tourId, s)))
                            .Where(IsStepAllowed)
                            .ToList();
        }

        /// <summary>
        /// Tour "home", step "grid", ver 2 gives "home.grid@2", so bumping ver yields a key not yet
        /// stored.
        /// </summary>
        private static string Key(string tourId, TourStepDef s) => $"{tourId}.{s.id}@{s.ver}";

        public static bool IsDisabled => LoadSeen().Contains(OffKey);

        public static void DisableAll() { var s = LoadSeen(); lock (_lock) _session.Add(OffKey); if (s.Add(OffKey)) SaveSeen(s); }
        public static void EnableAll() { var s = LoadSeen(); lock (_lock) _session.Remove(OffKey); if (s.Remove(OffKey)) SaveSeen(s); }

        private static HashSet<string> LoadSeen()
        {
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var raw = GridColumnLayout.GetCompany(StoreKey) ?? "";
                // Accepts comma-, semicolon- or newline-separated stored text; SaveSeen always
                // writes commas.
                foreach (var k in raw.Split(new[] { ',', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var t = k.Trim();
                    if (t.Length > 0) set.Add(t);
                }
            }
            catch { }
            lock (_lock) set.UnionWith(_session);
            return set;
        }

        public static void MarkSeen(string tourId, IEnumerable<TourStepDef> steps)
        {
            var seen = LoadSeen();
            var changed = false;
            foreach (var s in steps)
            {
                if (string.IsNullOrWhiteSpace(s.id)) continue;
                var k = Key(tourId, s);
                var prefix = tourId + "." + s.id + "@";
                // Marking "home.grid@2" drops a stored "home.grid@1", keeping one version per
                // step; the trailing "@" stops "home.grid2@…" from matching.
                var obsolete = seen.Where(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && !string.Equals(x, k, StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (var old in obsolete) { seen.Remove(old); changed = true; }
                if (seen.Add(k)) changed = true;
                lock (_lock) _session.Add(k);
            }
            if (changed) SaveSeen(seen);
        }

        public static void ResetCurrentUser()
        {
            lock (_lock) _session.Clear();
            // Also clears the stored "*off" entry, so tours show again.
            SaveSeen(new HashSet<string>());
        }

        private static void SaveSeen(HashSet<string> seen)
        {
            try
            {
                var joined = string.Join(",", seen.OrderBy(x => x, StringComparer.OrdinalIgnoreCase));
                SyncService svc = null;
                // Without a connection string a null SyncService is passed; any failure while
                // saving is swallowed.
                try { if (!string.IsNullOrEmpty(App.dbConns)) svc = new SyncService(App.dbConns); } catch { }
                string _el; GridColumnLayout.SetCompany(StoreKey, joined, svc, out _el);
            }
            catch { }
        }

        private static void Merge(TourFile add, TourFile into)
        {
            if (add == null) return;
            // Same-key ui entries are overwritten by the later file.
            foreach (var kv in add.ui) into.ui[kv.Key] = kv.Value;
            foreach (var t in add.tours)
            {
                if (string.IsNullOrWhiteSpace(t.id)) continue;
                // A tour with an id already present replaces the earlier one and moves to the end
                // of the list.
                into.tours.RemoveAll(x => string.Equals(x.id, t.id, StringComparison.OrdinalIgnoreCase));
                into.tours.Add(t);
            }
        }
    }
}
