using System.Text;

namespace Work_Hub.Data
{
    /// <summary>
    /// System-level READ-ONLY mode when the subscription lapses.
    ///
    /// When enabled, every write statement passed to <see cref="Assert"/> (and every
    /// call to <see cref="AssertWriteApi"/>) throws <see cref="ReadOnlyModeException"/>,
    /// unless it runs inside a <see cref="SystemWrite"/> scope.
    /// The system-write scope is per-thread.
    /// </summary>
    public static class ReadOnlyGate
    {
        /// <summary>True while the read-only lock is engaged.</summary>
        public static bool Enabled { get; private set; }

        /// <summary>
        /// The message shown to the user (Arabic headline).
        /// ReadOnlyModeException is raised with this text.
        /// </summary>
        public const string UserMessageAr =
            "الاشتراك منتهٍ — البرنامج يعمل حالياً بوضع الاستعلام فقط.\n" +
            "يمكن عرض البيانات وطباعتها، ولا يمكن الإدخال أو التعديل حتى تجديد الاشتراك.";

        /// <summary>Same message in English.</summary>
        public const string UserMessageEn =
            "Subscription expired — the program is running in query-only mode.\n" +
            "Data can be viewed and printed; entry and editing resume after renewal.";

        /// <summary>Why the gate engaged (for logs only).</summary>
        public static string Reason { get; private set; } = "";

        public static void Enable(string reason)
        {
            Enabled = true;
            Reason = reason ?? "";
        }

        public static void Disable()
        {
            Enabled = false;
            Reason = "";
        }

        // ─────────────────────────────── system writes

        /// <summary>
        /// True while a guard / license write may pass through on the current thread.
        /// </summary>
        [System.ThreadStatic] private static int _systemDepth;
        /// <summary>
        /// A depth counter lets scopes nest, and being per-thread it never exempts writes on
        /// another thread.
        /// </summary>
        public static bool InSystemWrite => _systemDepth > 0;
        public static System.IDisposable SystemWrite() => new SystemWriteScope();
        private sealed class SystemWriteScope : System.IDisposable
        {
            public SystemWriteScope() { _systemDepth++; }
            /// <summary>
            /// The depth never drops below zero, even on an extra Dispose.
            /// </summary>
            public void Dispose() { if (_systemDepth > 0) _systemDepth--; }
        }

        // ─────────────────────────────── write detection

        private static readonly string[] WriteVerbs =
        {
            "INSERT", "UPDATE", "DELETE", "MERGE", "TRUNCATE", "DROP", "ALTER"
        };

        /// <summary>True ⇔ the statement contains a keyword of a write the gate refuses.</summary>
        public static bool IsWriteStatement(string? sql)
        {
            // Null, empty or blank text is treated as a read.
            if (string.IsNullOrWhiteSpace(sql)) return false;

            string stripped = StripLiteralsAndComments(sql);
            var word = new StringBuilder();
            // Runs one step past the end with a synthetic space so a keyword at the very end is
            // still flushed; "DELETE" as the whole text matches only on that extra step.
            for (int i = 0; i <= stripped.Length; i++)
            {
                char c = i < stripped.Length ? stripped[i] : ' ';
                // Only whole words made of letters count, so "UPDATED" is not taken for UPDATE.
                if (char.IsLetter(c))
                {
                    word.Append(char.ToUpperInvariant(c));
                }
                else if (word.Length > 0)
                {
                    string token = word.ToString();
                    word.Clear();
                    foreach (var verb in WriteVerbs)
                        if (token == verb) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Masked characters become spaces rather than being dropped, so the words on either side
        /// never join into a new keyword.
        /// </summary>
        private static string StripLiteralsAndComments(string sql)
        {
            var sb = new StringBuilder(sql.Length);
            bool inSingle = false, inBracket = false, inLine = false, inBlock = false;

            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                char n = i + 1 < sql.Length ? sql[i + 1] : '\0';

                // The newline is kept so the line comment ends and scanning resumes on the next
                // line.
                if (inLine)        { if (c == '\n') { inLine = false; sb.Append('\n'); } else sb.Append(' '); continue; }
                if (inBlock)       { if (c == '*' && n == '/') { inBlock = false; sb.Append("  "); i++; } else sb.Append(' '); continue; }
                // A doubled quote is an escaped quote and stays inside the literal, so 'it''s' is
                // masked as one literal.
                if (inSingle)      { if (c == '\'') { if (n == '\'') { sb.Append("  "); i++; } else { inSingle = false; sb.Append(' '); } } else sb.Append(' '); continue; }
                // Bracketed identifiers such as [Delete] are masked, so column or table names are
                // not taken for verbs.
                if (inBracket)     { if (c == ']') { inBracket = false; sb.Append(' '); } else sb.Append(' '); continue; }

                if (c == '-' && n == '-') { inLine = true; sb.Append("  "); i++; continue; }
                if (c == '/' && n == '*') { inBlock = true; sb.Append("  "); i++; continue; }
                if (c == '\'') { inSingle = true; sb.Append(' '); continue; }
                if (c == '[') { inBracket = true; sb.Append(' '); continue; }

                sb.Append(c);
            }
            return sb.ToString();
        }

        // ─────────────────────────────── the asserts

        /// <summary>
        /// Throws <see cref="ReadOnlyModeException"/> when engaged and the
        /// statement is a write (and we are not inside a <see cref="SystemWrite"/> scope).
        /// </summary>
        public static void Assert(string? sql)
        {
            if (!Enabled) return;
            // The scope check comes before parsing, so exempted writes skip the scan entirely.
            if (InSystemWrite)   return;
            if (!IsWriteStatement(sql)) return;
            throw new ReadOnlyModeException(UserMessageAr);
        }

        /// <summary>For write APIs called without SQL (Transaction.Commit, CreateTableUsingSchema, …).</summary>
        public static void AssertWriteApi()
        {
            if (!Enabled) return;
            if (InSystemWrite) return;
            throw new ReadOnlyModeException(UserMessageAr);
        }
    }
}
