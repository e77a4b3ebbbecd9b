/*
 * Turns a locked payroll snapshot into QuickBooks journal import files and keeps the settings and
 * export history behind them. LoadSnapshot reads the per-employee amounts and LoadConfig reads the
 * account map. Build groups the lines by book and currency into balanced debit/credit rows, and
 * FileBytes writes those rows as IIF or CSV. Settings and a per-period export log are stored as
 * JSON company values; the log feeds RepeatWarning before a re-export and MarkExported after one.
 * Parts fixes the slot order that Line.Amt, the snapshot query aliases and Build all index by
 * position.
 */
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Work_Hub.Data;

namespace Work_Hub.Services;

/// <summary>
/// Salary journal for posting in QuickBooks — one dated entry per subsidiary book and currency,
/// written as an IIF or CSV import file.
/// </summary>
public static class QuickBooksJournal
{
    /// <summary>
    /// Company setting that switches the export on; Enabled treats only the exact text "1" as on.
    /// </summary>
    public const string EnabledKey = "qb_payroll_export";
    public const string MapKey = "qb_payroll_map";

    /// <summary>
    /// One export log per period, so a null or padded period still maps to a single key.
    /// </summary>
    public static string ExportKey(string period) => "qb_payroll_exp:" + (period ?? "").Trim();

    // ---------------------------------------------------------------- config

    public sealed class Book
    {
        /// <summary>
        /// Subsidiary id the book is matched on; Parse stores it trimmed, and the empty value marks
        /// the default book.
        /// </summary>
        public string Sub = "";
        public string Name = "";
        /// <summary>
        /// Part key to account name, with case-insensitive keys; a part left out here falls back to
        /// the default book in Build.
        /// </summary>
        public Dictionary<string, string> Acc = new(StringComparer.OrdinalIgnoreCase);
    }

    public sealed class Config
    {
        /// <summary>
        /// Only "iif" or "csv"; Parse and Serialize turn any other value into "iif".
        /// </summary>
        public string Format = "iif";
        public string DateFormat = "MM/dd/yyyy";
        public List<Book> Books = new();

        /// <summary>
        /// Exact, case-sensitive match on the trimmed sub; when books share a sub the first one
        /// wins.
        /// </summary>
        public Book? Get(string sub) => Books.FirstOrDefault(b => b.Sub == (sub ?? "").Trim());
    }

    /// <summary>Account slots, in column order: (key, Arabic label, English, debit?).</summary>
    public static readonly (string Key, string Arabic, string English, bool Debit)[] Parts =
    {
        ("basic",     "الراتب الأساسي",                "Basic salary",                true),
        ("housing",   "بدل السكن",                      "Housing allowance",           true),
        ("transport", "بدل المواصلات",                  "Transport allowance",         true),
        ("phone",     "بدل الهاتف",                     "Phone allowance",             true),
        ("other_allow","بدلات أخرى",                     "Other allowances",            true),
        ("overtime",  "العمل الإضافي",                  "Overtime",                    true),
        ("bonus",     "المكافآت وصرف رصيد الإجازات",    "Bonuses & leave encashment",  true),
        ("deductions","الخصومات الثابتة",                "Fixed deductions",            false),
        ("loans",     "أقساط القروض",                   "Loan installments",           false),
        ("advances",  "السلف",                          "Salary advances",             false),
        ("penalties", "الجزاءات",                       "Penalties",                   false),
        ("net",       "صافي الرواتب المستحقة",          "Net salaries payable",        false),
    };

    /// <summary>
    /// Position of the "net" slot in Parts; Build treats every slot before it as a debit or a
    /// deduction and recomputes this one.
    /// </summary>
    public const int NetIndex = 11;

    /// <summary>
    /// The first entry is the fallback for a missing or unknown date format.
    /// </summary>
    public static readonly string[] DateFormats = { "MM/dd/yyyy", "dd/MM/yyyy" };

    /// <summary>
    /// Never throws: empty text, text that is not a JSON object, or malformed JSON all give the
    /// default Config, and a failure midway keeps the books read so far.
    /// </summary>
    public static Config Parse(string? payload)
    {
        var cfg = new Config();
        if (string.IsNullOrWhiteSpace(payload)) return cfg;
        try
        {
            if (JsonNode.Parse(payload) is not JsonObject o) return cfg;
            // Any "fmt" other than exactly "csv" selects IIF.
            cfg.Format = Str(o["fmt"]) == "csv" ? "csv" : "iif";
            var df = Str(o["df"]);
            cfg.DateFormat = DateFormats.Contains(df) ? df : DateFormats[0];
            if (o["books"] is JsonArray arr)
                foreach (var node in arr.OfType<JsonObject>())
                {
                    var book = new Book { Sub = Str(node["sub"]), Name = Str(node["name"]) };
                    if (node["acc"] is JsonObject accs)
                        foreach (var kv in accs)
                        {
                            var v = Str(kv.Value);
                            // Blank account values are dropped, so they fall back to the default
                            // book instead of hiding it.
                            if (v.Length > 0) book.Acc[kv.Key] = v;
                        }
                    // A later book with the same sub as an earlier one is ignored.
                    if (cfg.Get(book.Sub) is null) cfg.Books.Add(book);
                }
        }
        catch { }
        return cfg;
    }

    /// <summary>
    /// The inverse of Parse, plus a "v" field that Parse does not read. Names and accounts go
    /// through Clean so the stored text cannot break the tab- or quote-delimited import files.
    /// </summary>
    public static string Serialize(Config c)
    {
        var books = new JsonArray();
        foreach (var b in c.Books)
        {
            var accs = new JsonObject();
            foreach (var kv in b.Acc)
            {
                var v = Clean(kv.Value);
                if (v.Length > 0) accs[kv.Key] = v;
            }
            var name = Clean(b.Name);
            // A book with no name and no accounts is not written, so clearing a row in the map
            // removes it on the next save.
            if (name.Length > 0 || accs.Count > 0)
                books.Add(new JsonObject { ["sub"] = (b.Sub ?? "").Trim(), ["name"] = name, ["acc"] = accs });
        }
        return new JsonObject
        {
            ["v"] = 1,
            ["fmt"] = c.Format == "csv" ? "csv" : "iif",
            ["df"] = DateFormats.Contains(c.DateFormat) ? c.DateFormat : DateFormats[0],
            ["books"] = books
        }.ToJsonString();
    }

    /// <summary>
    /// GetValue&lt;string&gt; throws for non-string nodes, so a number or object here reads as ""
    /// rather than failing.
    /// </summary>
    private static string Str(JsonNode? n)
    {
        try { return (n?.GetValue<string?>() ?? "").Trim(); } catch { return ""; }
    }

    /// <summary>
    /// Gives 0 for a missing or non-integer node, which makes a log entry without "rev" compare as
    /// revision 0.
    /// </summary>
    private static int Int(JsonNode? n)
    {
        try { return n?.GetValue<int>() ?? 0; } catch { return 0; }
    }

    /// <summary>QuickBooks imports delimited files — strip tabs, line breaks and quotes from everything typed.</summary>
    public static string Clean(string? s) => (s ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Replace("\"", "").Trim();

    // ---------------------------------------------------------------- build

    public sealed class Line
    {
        public string Emp = "";
        public string Sub = "";
        public string Cur = "";
        /// <summary>
        /// One amount per Parts slot, in the same order.
        /// </summary>
        public decimal[] Amt = new decimal[Parts.Length];
    }

    public sealed class Row
    {
        /// <summary>
        /// Sum of every part posted to this account; Build splits it into Debit or Credit and drops
        /// the row when it nets to zero.
        /// </summary>
        public decimal Signed;                 // + debit, − credit
        public decimal Debit;
        public decimal Credit;
        public string Account = "";
        public List<string> Items = new();
    }

    public sealed class Entry
    {
        public string BookSub = "";            // "" = all-employees journal
        public string BookName = "";
        public string Currency = "";
        public string DocNo = "";
        public int Employees;
        public decimal NetRecorded;            // what the snapshot's NET SALARY column says
        public decimal NetPosted;              // what the columns actually sum to
        public List<Row> Rows = new();
        public List<string> Missing = new();   // account part left blank for this book

        public decimal TotalDebit => Rows.Sum(r => r.Debit);
        public decimal TotalCredit => Rows.Sum(r => r.Credit);
        /// <summary>
        /// Entry is importable only when every non-zero part has an account, there are at least two
        /// rows and both sides are equal. A part skipped for lack of an account also unbalances the
        /// totals.
        /// </summary>
        public bool Ready => Missing.Count == 0 && Rows.Count >= 2 && TotalDebit == TotalCredit;
    }

    const decimal R0 = 0;

    /// <summary>
    /// Two decimals, halves rounded away from zero: 2.345 gives 2.35 and -2.345 gives -2.35.
    /// </summary>
    static decimal R(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Builds one entry per book and currency that has employees (books without a name are pooled
    /// under the default book's name). The net posted is derived from the components so the
    /// journal balances; the recorded net column is kept on the entry for comparison.
    /// </summary>
    public static List<Entry> Build(Config cfg, IEnumerable<Line> lines, string docBase, string defCurrency, bool ar)
    {
        // The book with an empty sub holds the fallback accounts and the name used for pooled
        // employees.
        var def = cfg.Get("");
        var defaultName = def is not null && def.Name.Trim().Length > 0 ? def.Name.Trim() : "QuickBooks";

        // A subsidiary gets its own entry only if a book with that sub exists and has a non-blank
        // name; otherwise its lines join the pooled "" group.
        Book? SubOf(string sub) { sub = (sub ?? "").Trim(); var b = sub.Length > 0 ? cfg.Get(sub) : null; return b is not null && b.Name.Trim().Length > 0 ? b : null; }
        // Looks in the book's own account first, then in the default book's account; an empty
        // result makes Build report the part as missing.
        string AccOf(Book? b, string part)
        {
            if (b is not null && b.Acc.TryGetValue(part, out var v) && v.Trim().Length > 0) return v.Trim();
            if (def is not null && def.Acc.TryGetValue(part, out var d)) return d.Trim();
            return "";
        }

        // Groups by book and upper-cased currency, using defCurrency when a line has none. The
        // pooled group sorts first, then books and currencies in ordinal order.
        var groups = lines
            .GroupBy(l => { var s = SubOf(l.Sub); return (Sub: s?.Sub ?? "", Cur: string.IsNullOrWhiteSpace(l.Cur) ? (defCurrency ?? "").Trim().ToUpperInvariant() : l.Cur.Trim().ToUpperInvariant()); })
            .OrderBy(g => g.Key.Sub.Length == 0 ? 0 : 1).ThenBy(g => g.Key.Sub, StringComparer.Ordinal).ThenBy(g => g.Key.Cur, StringComparer.Ordinal)
            .ToList();

        var result = new List<Entry>();
        foreach (var g in groups)
        {
            var book = g.Key.Sub.Length > 0 ? cfg.Get(g.Key.Sub) : null;
            // Entries without a named book take the default book's name, or "QuickBooks" when that
            // name is blank.
            var e = new Entry { BookSub = g.Key.Sub, BookName = book?.Name.Trim() ?? defaultName, Currency = g.Key.Cur, Employees = g.Count() };

            var total = new decimal[Parts.Length];
            foreach (var l in g)
                for (var i = 0; i < Parts.Length; i++) total[i] += l.Amt[i];
            // Kept only for display next to NetPosted; the posted figure is recomputed below.
            e.NetRecorded = R(total[NetIndex]);
            // The net is not summed from the column — it is what the wage account receives when
            // the journal balances, i.e. sum(debit side) − sum(deductions).
            decimal debit = 0, deduct = 0;
            for (var k = 0; k < NetIndex; k++)
                if (Parts[k].Debit) debit += total[k]; else deduct += total[k];
            // Example: basic 1000, housing 250 and a loan of 100 give debit 1250 and deduct 100,
            // so net is 1150. The credits (100 + 1150) then equal the debits.
            total[NetIndex] = R(debit - deduct);
            e.NetPosted = total[NetIndex];

            // Parts mapped to the same account share one row, and the match ignores case, so
            // housing and transport on one account post a single debit.
            var byAcct = new Dictionary<string, Row>(StringComparer.OrdinalIgnoreCase);
            var rows = new List<Row>();
            for (var i = 0; i < Parts.Length; i++)
            {
                var v = R(total[i]);
                if (v == R0) continue;
                var acct = AccOf(book, Parts[i].Key);
                // The part is reported by its label in the chosen language and left out of the
                // rows, so the entry is not Ready.
                if (acct.Length == 0) { e.Missing.Add(ar ? Parts[i].Arabic : Parts[i].English); continue; }
                if (!byAcct.TryGetValue(acct, out var row)) { byAcct[acct] = row = new Row { Account = acct }; rows.Add(row); }
                // Credits subtract, so a debit part and a deduction on the same account net
                // against each other on one row.
                row.Signed += Parts[i].Debit ? v : -v;
                row.Items.Add(Parts[i].English);
            }
            foreach (var row in rows)
            {
                // The signed total is rounded again after the merge; a row whose parts cancel to
                // zero is dropped.
                row.Signed = R(row.Signed);
                if (row.Signed > 0) row.Debit = row.Signed;
                else if (row.Signed < 0) row.Credit = -row.Signed;
                if (row.Signed != 0) e.Rows.Add(row);
            }
            result.Add(e);
        }

        // Document numbers: "<base>-<currency>" when a book has more than one entry.
        foreach (var e in result)
            e.DocNo = docBase + (result.Count(x => x.BookSub == e.BookSub) > 1 && e.Currency.Length > 0 ? "-" + e.Currency : "");
        // DocNo is set only after every entry exists, because the count runs over the whole list.
        // A book posted in USD and EUR gets base-EUR and base-USD, while a single-currency book
        // gets the base alone.
        return result;
    }

    // ---------------------------------------------------------------- output

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Writes the standard IIF header block once. For each entry the first row becomes the TRNS
    /// line, every following row a SPL line, and ENDTRNS closes the transaction.
    /// </summary>
    public static byte[] ToIif(IEnumerable<Entry> entries, DateTime date, string dateFormat, string memo)
    {
        var sb = new StringBuilder();
        sb.Append("!TRNS\tTRNSID\tTRNSTYPE\tDATE\tACCNT\tAMOUNT\tDOCNUM\tMEMO\r\n");
        sb.Append("!SPL\tSPLID\tTRNSTYPE\tDATE\tACCNT\tAMOUNT\tDOCNUM\tMEMO\r\n");
        sb.Append("!ENDTRNS\r\n");
        // Invariant culture keeps the separators of the configured pattern regardless of the
        // machine's locale.
        var d = date.ToString(dateFormat, Inv);
        foreach (var entry in entries)
        {
            for (var i = 0; i < entry.Rows.Count; i++)
            {
                var r = entry.Rows[i];
                // Debits positive, credits negative.
                var amt = r.Debit > 0 ? r.Debit : -r.Credit;
                // TRNSID is left empty. Each line's memo is the shared memo plus the English names
                // of the parts merged into that account, cleaned of tabs and line breaks.
                sb.Append(i == 0 ? "TRNS" : "SPL").Append("\t\tGENERAL JOURNAL\t")
                  .Append(d).Append('\t').Append(Clean(r.Account)).Append('\t').Append(amt.ToString("0.00", Inv)).Append('\t')
                  .Append(Clean(entry.DocNo)).Append('\t').Append(Clean(memo + " - " + string.Join(", ", r.Items))).Append("\r\n");
            }
            sb.Append("ENDTRNS\r\n");
        }
        // UTF-8 without a byte-order mark, so the first header cell starts the file with no extra
        // bytes before it.
        return new UTF8Encoding(false).GetBytes(sb.ToString());
    }

    static string Csv(string? s)
    {
        s ??= "";
        // A field is quoted only when it holds a comma, a quote or a line break; inner quotes are
        // doubled.
        return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// One CSV line per row; the entry's number, date, currency and memo are repeated on each line
    /// to group rows into a journal.
    /// </summary>
    public static byte[] ToCsv(IEnumerable<Entry> entries, DateTime date, string dateFormat, string memo)
    {
        var sb = new StringBuilder();
        sb.Append("Journal No,Journal Date,Currency,Memo,Account,Debits,Credits,Description\r\n");
        var d = date.ToString(dateFormat, Inv);
        foreach (var entry in entries)
        {
            foreach (var r in entry.Rows)
                sb.Append(Csv(entry.DocNo)).Append(',').Append(Csv(d)).Append(',').Append(Csv(entry.Currency)).Append(',')
                  .Append(Csv(memo)).Append(',').Append(Csv(r.Account)).Append(',')
                  .Append(r.Debit > 0 ? r.Debit.ToString("0.00", Inv) : "").Append(',')
                  .Append(r.Credit > 0 ? r.Credit.ToString("0.00", Inv) : "").Append(',')
                  .Append(Csv(string.Join(", ", r.Items))).Append("\r\n");
        }
        return new UTF8Encoding(false).GetBytes(sb.ToString());
    }

    /// <summary>
    /// Dispatches on the configured format; anything other than "csv" gives IIF.
    /// </summary>
    public static byte[] FileBytes(Config c, IEnumerable<Entry> entries, DateTime date, string memo)
        => c.Format == "csv" ? ToCsv(entries, date, c.DateFormat, memo) : ToIif(entries, date, c.DateFormat, memo);

    public static string FileName(Config c, string periodTag, string bookName)
    {
        // Removes characters that are invalid in file names and turns spaces into underscores, so
        // "Main Book" becomes "Main_Book". An empty result falls back to "QuickBooks".
        var safe = string.Concat((bookName ?? "").Split(Path.GetInvalidFileNameChars())).Trim().Replace(' ', '_');
        return $"QuickBooks_Payroll_{periodTag}_{(safe.Length > 0 ? safe : "QuickBooks")}.{(c.Format == "csv" ? "csv" : "iif")}";
    }

    // ---------------------------------------------------------------- db

    public static bool Enabled { get { try { return GridColumnLayout.GetCompany(EnabledKey) == "1"; } catch { return false; } } }

    /// <summary>
    /// Parse absorbs a missing or corrupt setting, so this returns defaults rather than failing.
    /// </summary>
    public static Config LoadConfig() => Parse(GridColumnLayout.GetCompany(MapKey));

    public static bool SaveConfig(Config c, SyncService? sync, out string? error)
        => GridColumnLayout.SetCompany(MapKey, Serialize(c), sync, out error);

    /// <summary>
    /// A missing or unreadable log comes back as an empty object, which RepeatWarning reads as
    /// never exported.
    /// </summary>
    public static JsonObject LoadLog(string period) => ParseLog(GridColumnLayout.GetCompany(ExportKey(period)));

    public static JsonObject ParseLog(string? payload)
    {
        try { if (!string.IsNullOrWhiteSpace(payload) && JsonNode.Parse(payload) is JsonObject o) return o; } catch { }
        return new JsonObject();
    }

    public static bool SaveLog(string period, JsonObject log, SyncService? sync, out string? error)
        => GridColumnLayout.SetCompany(ExportKey(period), log.ToJsonString(), sync, out error);

    public sealed class PeriodInfo
    {
        public string Code = "";
        public string Name = "";
        public string Status = "";
        public int Year;
        public int Month;
        public DateTime? End;
    }

    /// <summary>Returns null when the period is missing.</summary>
    public static PeriodInfo? LoadPeriod(int periodId, bool ar)
    {
        // The name falls back to the Arabic column when the requested column is null or empty, and
        // the status defaults to Open.
        var t = DatabaseHelper.ExecuteQuery(
            $"SELECT code, ISNULL(NULLIF({(ar ? "aname" : "ename")}, N''), aname) AS pname, pay_year, pay_month, end_date, " +
            "ISNULL(period_status, N'Open') AS st\n" +
            $"                  FROM pay_periods WHERE code = {periodId}");
        // Year and Month below read as 0 when the column is null, which makes Labels and
        // DefaultDate use their fallbacks.
        if (t.Rows.Count == 0) return null;
        var r = t.Rows[0];
        return new PeriodInfo
        {
            Code = r["code"]?.ToString()?.Trim() ?? "", Name = r["pname"]?.ToString()?.Trim() ?? "",
            Status = r["st"]?.ToString()?.Trim() ?? "",
            Year = r["pay_year"] is DBNull ? 0 : Convert.ToInt32(r["pay_year"]),
            Month = r["pay_month"] is DBNull ? 0 : Convert.ToInt32(r["pay_month"]),
            End = r["end_date"] is DateTime dt ? dt : null
        };
    }

    public sealed class Snapshot
    {
        /// <summary>
        /// Lines stays empty when Exists is false, since the line query is not run.
        /// </summary>
        public bool Exists;                 // there is a handoff row
        public int Rev;
        public int EmpCount;
        public decimal TotalNet;
        public string Status = "";
        public string LockedAt = "";
        public List<Line> Lines = new();
    }

    public static Snapshot LoadSnapshot(int periodId)
    {
        var s = new Snapshot();
        // Only the first non-deleted handoff row is read, with null numbers treated as 0.
        var t = DatabaseHelper.ExecuteQuery(
            "SELECT TOP 1 ISNULL(status, N'') AS st, ISNULL(handoff_rev, 0) AS rev, ISNULL(emp_count, 0) AS cnt,\n                       ISNULL(total_net, 0) AS net, locked_at\n                  FROM erp_payroll_handoff WHERE period_code = " + periodId + " AND ISNULL(is_deleted, 0) = 0");
        if (t.Rows.Count == 0) return s;
        var r = t.Rows[0];
        s.Exists = true;
        s.Status = r["st"]?.ToString()?.Trim() ?? "";
        s.Rev = Convert.ToInt32(r["rev"]);
        s.EmpCount = Convert.ToInt32(r["cnt"]);
        s.TotalNet = Convert.ToDecimal(r["net"], Inv);
        s.LockedAt = r["locked_at"] is DateTime d ? d.ToString("yyyy-MM-dd HH:mm", Inv) : "";

        // Aliases a0 to a11 follow the order of Parts so the loop below can read them by index;
        // "other_allow" adds two source columns together.
        var lt = DatabaseHelper.ExecuteQuery(
            "SELECT emp_code, ISNULL(CONVERT(NVARCHAR(50), subsidiary_id), N'') AS sub, ISNULL(currency_code, N'') AS cur,\n" +
            "                       ISNULL(basic, 0) AS a0, ISNULL(housing, 0) AS a1, ISNULL(transport, 0) AS a2, ISNULL(phone, 0) AS a3,\n" +
            "                       ISNULL(other_allowances, 0) + ISNULL(fixed_allow_other, 0) AS a4, ISNULL(overtime_amount, 0) AS a5, ISNULL(bonus_amount, 0) AS a6,\n" +
            "                       ISNULL(fixed_deductions, 0) AS a7, ISNULL(loan_deduction, 0) AS a8, ISNULL(advance_deduction, 0) AS a9,\n" +
            "                       ISNULL(penalty_deduction, 0) AS a10, ISNULL(net_salary, 0) AS a11\n" +
            $"                  FROM erp_payroll_handoff_line\n" +
            $"                 WHERE period_code = {periodId} AND ISNULL(is_deleted, 0) = 0\n                 ORDER BY emp_code");
        foreach (DataRow row in lt.Rows)
        {
            var line = new Line { Emp = row["emp_code"]?.ToString()?.Trim() ?? "", Sub = row["sub"]?.ToString()?.Trim() ?? "", Cur = row["cur"]?.ToString()?.Trim() ?? "" };
            // Each employee amount is rounded on load, so the group totals in Build add up
            // already-rounded values.
            for (var i = 0; i < Parts.Length; i++) line.Amt[i] = R(Convert.ToDecimal(row["a" + i], Inv));
            s.Lines.Add(line);
        }
        return s;
    }

    // ---------------------------------------------------------------- log

    public static void MarkExported(JsonObject log, string sub, int rev, string doc, string user)
    {
        // Keyed by trimmed sub, with "" for the pooled entry; a new export replaces the previous
        // record for that book.
        log[(sub ?? "").Trim()] = new JsonObject
        {
            ["rev"] = rev,
            ["at"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm", Inv),
            ["by"] = user ?? "",
            ["doc"] = doc ?? ""
        };
    }

    /// <summary>Empty string when this book was never exported for the period.</summary>
    public static string RepeatWarning(JsonObject log, string sub, string bookName, int rev, bool ar)
    {
        // Without a log record for the sub there is nothing to warn about.
        if (log[(sub ?? "").Trim()] is not JsonObject o) return "";
        var lastRev = Int(o["rev"]);
        var at = Str(o["at"]); var by = Str(o["by"]); var doc = Str(o["doc"]);
        // Same revision means this exact journal was already exported. A different revision means
        // the period was re-locked since, so the old journal has to be removed first.
        if (lastRev == rev)
            return ar
                ? $"سبق تصدير قيد «{bookName}» لهذه الفترة في {at} بواسطة {by} (رقم القيد {doc}).\nاستيراد الملف مرة أخرى في QuickBooks يكرّر قيد الرواتب.\n\nمتابعة التصدير؟"
                : $"The «{bookName}» journal for this period was already exported on {at} by {by} (journal no. {doc}).\nImporting the file again into QuickBooks duplicates the payroll journal.\n\nContinue?";
        return ar
            ? $"أُعيد قفل الفترة بعد آخر تصدير لقيد «{bookName}» ({at} — رقم القيد {doc}).\nاحذف القيد السابق من QuickBooks قبل استيراد الملف الجديد حتى لا تتكرر الرواتب.\n\nمتابعة التصدير؟"
            : $"The period was locked again after the last «{bookName}» export ({at} — journal no. {doc}).\nDelete the previous journal in QuickBooks before importing the new file so salaries are not duplicated.\n\nContinue?";
    }

    /// <summary>
    /// The document number, memo and period tag; revisions after the first get a revision suffix.
    /// </summary>
    public static (string DocNo, string Memo, string PeriodTag) Labels(string periodCode, int year, int month, int rev)
    {
        // With a valid year and month the tag is the four-digit year, a dash and the two-digit
        // month; otherwise it is "P" plus the period code. A revision above 1 adds "-R2" and so on
        // to the number, and "(rev 2)" and so on to the memo.
        var tag = year > 1900 && month is >= 1 and <= 12 ? $"{year:0000}-{month:00}" : "P" + (periodCode ?? "").Trim();
        return ("WH-PAY-" + tag + (rev > 1 ? $"-R{rev}" : ""), "WorkHub payroll " + tag + (rev > 1 ? $" (rev {rev})" : ""), tag);
    }

    /// <summary>Payday = the period's end date; falls back to the last day of the pay month, and today otherwise.</summary>
    public static DateTime DefaultDate(DateTime? end, int year, int month)
    {
        if (end.HasValue) return end.Value.Date;
        // Last day of the pay month, for example day 29 for February of a leap year.
        if (year > 1900 && month is >= 1 and <= 12) return new DateTime(year, month, DateTime.DaysInMonth(year, month));
        return DateTime.Today;
    }
}
