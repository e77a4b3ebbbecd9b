/*
 * Keeps a per-company JSON archive of feedback entries on disk and reconciles entries sent from
 * this machine with rows later fetched from the server. Load reads and normalizes the file and
 * folds duplicates, and Save writes it back through a temporary file. AddSent appends a local-only
 * entry. MergeFromServer overwrites matched entries with server data and flags server rows that
 * vanished from a complete fetch. SetHidden and SetLocalDone locate entries with Find, edit them
 * and save. Load and Save take the shared lock, and SetHidden and SetLocalDone also hold it across
 * their whole load-modify-save.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Work_Hub.Feedback;

/// <summary>
/// أرشيف الملاحظات المرسلة — محلى وقائم بذاته.
/// </summary>
public static class FeedbackArchive
{
    /// <summary>
    /// A C# lock is re-entrant on the same thread, so Load and Save can take it again while a
    /// caller such as SetHidden already holds it.
    /// </summary>
    private static readonly object _lock = new();
    private static readonly System.Text.Json.JsonSerializerOptions _json = new() { WriteIndented = true };

    public sealed class Item
    {
        /// <summary>
        /// Id above zero marks a row the server knows. Rows written by AddSent keep the default 0,
        /// and Dedupe, Find and the merge rely on that split.
        /// </summary>
        public long Id { get; set; }
        public bool DeletedOnServer { get; set; }
        public bool Hidden { get; set; }
        public string Ticket { get; set; } = "";
        public string Date { get; set; } = "";       // yyyy-MM-dd HH:mm
        public string User { get; set; } = "";
        public string Kind { get; set; } = "";
        public string Screen { get; set; } = "";
        public string Message { get; set; } = "";
        public string Status { get; set; } = "new";
        public string Reply { get; set; } = "";
        public string AnsResult { get; set; } = "";
        public string Version { get; set; } = "";
        public string ImagePath { get; set; } = "";
        public string LocalImage { get; set; } = "";
        public string LastSeen { get; set; } = "";
    }

    // كل شركة تحفظ نسختها منفصلة — لا تختلط الملاحظات بين الشركات
    private static string FilePath
    {
        get
        {
            string dir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Work_Hub");
            System.IO.Directory.CreateDirectory(dir);
            // Any company id of zero or below shares the "_0" file.
            string suffix = App.CompanyId > 0 ? App.CompanyId.ToString() : "0";
            return System.IO.Path.Combine(dir, $"feedback_archive_{suffix}.json");
        }
    }

    public static List<Item> Load()
    {
        lock (_lock)
        {
            try
            {
                if (!System.IO.File.Exists(FilePath))
                {
                    return new List<Item>();
                }
                // A file holding JSON null deserializes to null and becomes an empty list.
                // Unreadable or malformed files fall into the catch and also yield an empty list.
                var items = System.Text.Json.JsonSerializer
                    .Deserialize<List<Item>>(System.IO.File.ReadAllText(FilePath))
                    ?? new List<Item>();
                foreach (var it in items)
                {
                    // A JSON null overwrites the property initializers, so these fields are reset
                    // to empty before the matching code reads their Length or compares them.
                    it.Ticket ??= "";
                    it.User ??= "";
                    it.Screen ??= "";
                    it.Message ??= "";
                    it.Date ??= "";
                    it.ImagePath ??= "";
                    it.AnsResult ??= "";
                }
                // The file is rewritten only when Dedupe actually removed a row.
                if (Dedupe(items))
                {
                    Save(items);
                }
                return items;
            }
            catch
            {
                return new List<Item>();
            }
        }
    }

    private static void Save(List<Item> items)
    {
        lock (_lock)
        {
            try
            {
                // The full content is written to a side file first and then swapped in with
                // Replace, or with Move the first time. A failed write leaves the previous archive
                // untouched.
                string tmp = FilePath + ".tmp";
                System.IO.File.WriteAllText(tmp, System.Text.Json.JsonSerializer.Serialize(items, _json));
                if (System.IO.File.Exists(FilePath))
                {
                    System.IO.File.Replace(tmp, FilePath, null);
                }
                else
                {
                    System.IO.File.Move(tmp, FilePath);
                }
            }
            catch
            {
                // الحفظ من طرف واحد يحمى الملف لكنه لا يمنع خدمة الملاحظة.
            }
        }
    }

    public static void AddSent(string ticket, string user, string kind, string screen,
        string message, string version, string imagePath, string localImage = "")
    {
        try
        {
        var items = Load();
        // A non-empty ticket already in the archive makes the call a no-op. An empty ticket is
        // always appended.
        if (!string.IsNullOrEmpty(ticket) && items.Any(x => x.Ticket == ticket))
        {
            return;
        }
        items.Add(new Item
        {
            Ticket = ticket ?? "",
            User = user ?? "",
            Kind = kind ?? "",
            Screen = screen ?? "",
            Message = message ?? "",
            Version = version ?? "",
            ImagePath = imagePath ?? "",
            LocalImage = localImage ?? "",
            Status = "new",
            Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture)
        });
        Save(items);
        }
        catch (Exception)
        {
            // لا يعطّل الإرسال نفسه.
        }
    }

    public static List<Item> MergeFromServer(List<Item> server, bool complete)
    {
        var cache = Load();
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

        var serverIds = new HashSet<long>();
        foreach (var row in server)
        {
            if (row.Id > 0)
            {
                serverIds.Add(row.Id);
            }
            // Matching order: same positive Id, then same non-empty ticket, then a local-only row
            // with an equal ContentKey whose ticket is empty on either side or equal. For example,
            // a local row with ticket "" and the same user, screen and message is claimed and
            // receives the server Id.
            var it = (row.Id > 0 ? cache.FirstOrDefault(x => x.Id == row.Id) : null)
                ?? (!string.IsNullOrEmpty(row.Ticket) ? cache.FirstOrDefault(x => x.Ticket == row.Ticket) : null)
                ?? cache.FirstOrDefault(x => x.Id <= 0
                    && (x.Ticket.Length == 0 || row.Ticket.Length == 0 || x.Ticket == row.Ticket)
                    && ContentKey(x) == ContentKey(row));
            if (it == null)
            {
                it = new Item();
                cache.Add(it);
            }
            // Server values win, except that an empty server ticket or image path keeps the local
            // one. Hidden and LocalImage are never touched here, so local choices survive a merge.
            it.Id = row.Id;
            if (row.Ticket.Length > 0)
            {
                it.Ticket = row.Ticket;
            }
            it.Date = row.Date;
            it.User = row.User;
            it.Kind = row.Kind;
            it.Screen = row.Screen;
            it.Message = row.Message;
            it.Status = row.Status;
            it.Reply = row.Reply;
            it.AnsResult = row.AnsResult;
            it.Version = row.Version;
            if (!string.IsNullOrEmpty(row.ImagePath))
            {
                it.ImagePath = row.ImagePath;
            }
            it.LastSeen = now;
            it.DeletedOnServer = false;
        }

        // الغياب من جلب كامل يعنى حذفًا فعليًا على السيرفر
        if (complete)
        {
            // Only a complete fetch proves absence. Positive-Id rows the server did not return are
            // flagged, and a row that reappears later is cleared again by the loop above.
            foreach (var it in cache)
            {
                if (it.Id > 0 && !serverIds.Contains(it.Id))
                {
                    it.DeletedOnServer = true;
                }
            }
        }
        // This folds in local rows that the per-row matching left over, such as two server rows
        // competing for one local row.
        Dedupe(cache);
        Save(cache);
        return cache;
    }

    /// <summary>
    /// The key trims user and screen, collapses every whitespace run in the message to one space,
    /// and joins the parts with the unit-separator character. For example, the message "  fix
    /// it\n" becomes "fix it".
    /// </summary>
    private static string ContentKey(Item x) =>
        $"{(x.User ?? "").Trim()}\x1f{(x.Screen ?? "").Trim()}\x1f{string.Join(" ", (x.Message ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries))}";

    private static bool Dedupe(List<Item> items)
    {
        bool changed = false;
        // Each content key maps to a list of server rows. Removing the used row at the end of the
        // loop lets each server row absorb at most one local row.
        var byContent = items.Where(x => x.Id > 0)
            .GroupBy(ContentKey)
            .ToDictionary(g => g.Key, g => g.ToList());

        // The snapshot is needed because items is modified inside the loop.
        foreach (var local in items.Where(x => x.Id <= 0).ToList())
        {
            if (!byContent.TryGetValue(ContentKey(local), out var serverRows))
            {
                continue;
            }
            var server = serverRows.FirstOrDefault(x =>
                x.Ticket.Length == 0 || local.Ticket.Length == 0 || x.Ticket == local.Ticket);
            if (server == null)
            {
                continue;
            }
            // Local values fill only empty server fields. Hidden is OR-ed, so either side hiding
            // the entry keeps it hidden.
            if (server.Ticket.Length == 0)
            {
                server.Ticket = local.Ticket;
            }
            if (server.ImagePath.Length == 0)
            {
                server.ImagePath = local.ImagePath;
            }
            if (server.LocalImage.Length == 0)
            {
                server.LocalImage = local.LocalImage;
            }
            server.Hidden = server.Hidden || local.Hidden;
            if (server.AnsResult.Length == 0 && local.AnsResult.Length > 0)
            {
                server.AnsResult = local.AnsResult;
            }
            items.Remove(local);
            serverRows.Remove(server);
            changed = true;
        }
        return changed;
    }

    /// <summary>
    /// A positive id matches by Id alone. Otherwise, only local-only rows are searched, by ticket
    /// when one is given, or else by exact Date and Message.
    /// </summary>
    private static Item Find(List<Item> items, long id, string ticket, string date, string message)
    {
        if (id > 0)
        {
            return items.FirstOrDefault(x => x.Id == id);
        }
        return items.FirstOrDefault(x =>
            x.Id <= 0 && ((ticket ?? "").Length > 0 ? x.Ticket == ticket : x.Date == date && x.Message == message));
    }

    /// <summary>يخفى أو يظهر عدة سجلات محلية ثم يحفظ ملف الشركة مرة واحدة فقط.</summary>
    public static int SetHidden(
        IEnumerable<(long Id, string Ticket, string Date, string Message)> keys,
        bool hidden)
    {
        lock (_lock)
        {
            var items = Load();
            int changed = 0;
            foreach (var key in keys)
            {
                Item it = Find(items, key.Id, key.Ticket, key.Date, key.Message);
                if (it != null && it.Hidden != hidden)
                {
                    it.Hidden = hidden;
                    changed++;
                }
            }
            // The file is written at most once per call, and not at all when nothing changed. The
            // return value counts rows whose flag actually flipped.
            if (changed > 0)
            {
                Save(items);
            }
            return changed;
        }
    }

    /// <summary>علامة «تمّ نقلها إلى النظام» محفوظة محليًا في الأرشيف نفسه.</summary>
    public static bool SetLocalDone(long id, string ticket, string date, string message,
        bool done, string mark)
    {
        lock (_lock)
        {
            var items = Load();
            Item it = Find(items, id, ticket, date, message);
            if (it == null)
            {
                return false;
            }
            // The mark is stored in AnsResult, where Dedupe and the merge treat it like any other
            // answer result. Clearing stores an empty string, and the file is saved even when the
            // value was already equal.
            it.AnsResult = done ? mark : "";
            Save(items);
            return true;
        }
    }
}
