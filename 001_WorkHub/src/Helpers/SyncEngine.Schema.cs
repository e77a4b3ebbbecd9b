/*
 * Maps synced tables between the local SQL Server database and the company PostgreSQL server. Each
 * table's local columns and their types are read once from INFORMATION_SCHEMA into shared caches
 * guarded by one lock. LocalValue uses these caches to convert pulled text, LocalUpsertSql builds
 * the insert-or-update or delete for one row, and PgType combines them with name rules to choose
 * server column types. EnsureLocalSchema adds missing local columns once per schema version, while
 * RunPgSchemaAsync pushes the generated server schema in batches and resends a failed batch one
 * statement at a time. LocalColumnsOf must run for a table before its type caches are read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Work_Hub.Services;

namespace Work_Hub.Helpers
{
    // Table definitions, local columns and schema (local SQL Server and the company PostgreSQL server).
    public partial class SyncEngine
    {
        /// <summary>
        /// Per-table sets of local bit columns, filled together with the other type caches in
        /// LocalColumnsOf and read under the _localColsCache lock.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> _localBitCols =
            new(StringComparer.OrdinalIgnoreCase);

        // *_time columns that hold a full date and time in these tables.
        private static readonly HashSet<string> DateTimeTables =
            new(StringComparer.OrdinalIgnoreCase) { "overtime_entries", "location_tracking" };

        /// <summary>
        /// Column names treated as a time of day unless their table is listed in DateTimeTables.
        /// </summary>
        private static readonly HashSet<string> TimeOfDayCols =
            new(StringComparer.OrdinalIgnoreCase)
            {
                "start_time", "end_time", "from_time", "to_time", "break_start", "break_end",
                "check_in_time", "check_out_time", "planned_time"
            };

        /// <summary>
        /// Built on the first call and cached; later calls return the same list.
        /// </summary>
        private static List<SyncTableDef> GetSyncTables() => _syncTablesCache ??= BuildSyncTables();

        /// <summary>Time of day (PG time): shift, interview and course times, permission hours.</summary>
        private static bool IsTimeOfDayColumn(string table, string col)
            => TimeOfDayCols.Contains(col) ? !DateTimeTables.Contains(table ?? "")
             : string.Equals(table, "training_attendance", StringComparison.OrdinalIgnoreCase) && (col == "check_in" || col == "check_out");

        /// <summary>Date and time (PG timestamp): *_at, *_datetime, *_time, attendance punches.</summary>
        private static bool IsDateTimeColumn(string col)
        {
            // Lower-cased copy so the suffix tests ignore case; a null name becomes empty and
            // matches no rule.
            string c = (col ?? "").ToLowerInvariant();
            // "punch" plus one digit, e.g. punch1, counts as a timestamp; punch10 does not,
            // because the length must be exactly six.
            return c.EndsWith("_at") || c.EndsWith("_datetime") || c.EndsWith("_time")
                || c == "check_in" || c == "check_out" || (c.StartsWith("punch") && c.Length == 6 && char.IsDigit(c[5]));
        }

        /// <summary>Date (PG date): *_date, *_expiry, *_from/_to except NotDateColumns.</summary>
        private static bool IsDateColumn(string col)
        {
            string c = (col ?? "").ToLowerInvariant();
            // Exclusions are checked against the lower-cased name before any suffix rule.
            if (NotDateColumns.Contains(c)) return false;
            return c == "date" || c.EndsWith("_date") || c.EndsWith("_expiry") || c.EndsWith("_from") || c.EndsWith("_to");
        }

        /// <summary>The columns of a local table (empty when the table is not there); loaded once with their types.</summary>
        private static HashSet<string> LocalColumnsOf(string table)
        {
            // One lock guards this cache and all the type caches, so Has and LocalValue never see
            // a half-filled entry.
            lock (_localColsCache)
            {
                if (_localColsCache.TryGetValue(table, out var cached)) return cached;
                var cols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var ints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var decs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var bits = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var lens = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    // A table that does not exist returns no rows and is cached as an empty set.
                    var dt = RawDb.ExecuteQuery(
                        "SELECT COLUMN_NAME, DATA_TYPE, ISNULL(CHARACTER_MAXIMUM_LENGTH, 0) AS len FROM INFORMATION_SCHEMA.COLUMNS " +
                        $"WHERE TABLE_NAME = N'{RawDb.SafeString(table)}'");
                    foreach (DataRow r in dt.Rows)
                    {
                        string c = r["COLUMN_NAME"].ToString(), type = r["DATA_TYPE"].ToString().ToLowerInvariant();
                        cols.Add(c);
                        // bigint is grouped with the decimal types, so its values are kept as
                        // decimal and not rounded to long.
                        if (type is "int" or "smallint" or "tinyint") ints.Add(c);
                        else if (type is "bigint" or "decimal" or "numeric" or "money" or "smallmoney" or "float" or "real") decs.Add(c);
                        else if (type == "bit") bits.Add(c);
                        else if (type.Contains("char") || type.EndsWith("text")) lens[c] = Convert.ToInt32(r["len"]);
                    }
                }
                catch { return cols; } // not cached: tried again next time
                // The type caches are written only after the query succeeds, so after a failure
                // none of them holds the table.
                _localIntCols[table] = ints; _localDecCols[table] = decs; _localBitCols[table] = bits; _colMaxLenCache[table] = lens;
                return _localColsCache[table] = cols;
            }
        }

        private static bool Has(Dictionary<string, HashSet<string>> cache, string table, string col)
        {
            // False when the table was never loaded, so the table must pass through LocalColumnsOf
            // first.
            lock (_localColsCache) return cache.TryGetValue(table, out var s) && s.Contains(col);
        }

        /// <summary>A pulled text value in the form its local column takes.</summary>
        private static object LocalValue(string table, string col, string v)
        {
            // A missing field becomes NULL, even for text columns.
            if (v == null) return DBNull.Value;
            int max = 0; bool text;
            lock (_localColsCache) text = _colMaxLenCache.TryGetValue(table, out var lens) && lens.TryGetValue(col, out max);
            // Text is cut to the column length, e.g. with a maximum of 10 a 14-character value
            // keeps its first 10; -1 keeps the whole value, and empty text stays "".
            if (text) return max > 0 && v.Length > max ? v.Substring(0, max) : v; // -1 = MAX
            // For a non-text column, an empty string means NULL.
            if (v.Length == 0) return DBNull.Value;
            bool isInt = Has(_localIntCols, table, col);
            if (isInt || Has(_localDecCols, table, col) || Has(_localBitCols, table, col))
            {
                // "true" and "false" become 1 and 0 for any numeric or bit column.
                if (bool.TryParse(v, out var b)) return b ? 1 : 0;
                if (!decimal.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return DBNull.Value;
                // Integer columns are rounded with Math.Round's default to-even rule, e.g. "2.5"
                // gives 2 and "3.5" gives 4; an unparseable number becomes NULL.
                return isInt ? (object)(long)Math.Round(d) : d;
            }
            // Time of day is checked before the date rules because names such as start_time also
            // end in _time.
            if (IsTimeOfDayColumn(table, col)) return (object)SyncDateNormalizer.NormalizeTimeOfDay(v) ?? DBNull.Value;
            // A date-like value that fails to parse falls through and is stored as the raw string.
            if ((IsDateTimeColumn(col) || IsDateColumn(col))
                && DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)) return dt;
            return v;
        }

        /// <summary>Writes one pulled row into its local table (see LocalUpsertSql).</summary>
        private void UpsertLocal(SyncTableDef def, Dictionary<string, string> row)
        {
            // LocalColumnsOf also loads the type caches that LocalValue reads while the statement
            // is built.
            var (sql, p) = LocalUpsertSql(def, row, LocalColumnsOf(def.TableName));
            RawDb.ExecuteNonQuery(sql, p);
        }

        /// <summary>
        /// The local statement for one pulled row (f1..fN in ServerColumns order): UPDATE on the key columns,
        /// INSERT when no row matches; a row deleted on the server is deleted when the table has no is_deleted.
        /// Only the columns the local table has are written.
        /// </summary>
        private static (string Sql, Dictionary<string, object> Params) LocalUpsertSql(SyncTableDef def, Dictionary<string, string> row, HashSet<string> local)
        {
            string t = def.TableName;
            var names = new List<string>();
            var p = new Dictionary<string, object>();
            // Field fN holds ServerColumns[N-1]; columns the local table lacks and repeated names
            // are skipped, so parameter numbers follow the written names, not server positions.
            for (int i = 0; i < def.ServerColumns.Length; i++)
            {
                string c = def.ServerColumns[i];
                if (!local.Contains(c) || names.Contains(c, StringComparer.OrdinalIgnoreCase)) continue;
                // Example: ServerColumns [id, extra, code] with extra missing locally gives @p0
                // from f1 for id and @p1 from f3 for code.
                p["@p" + names.Count] = LocalValue(t, c, row.TryGetValue("f" + (i + 1), out var v) ? v : null);
                names.Add(c);
            }
            // Only key columns that are actually written can go into the WHERE clause.
            var keys = (def.KeyColumns ?? Array.Empty<string>()).Where(k => names.Contains(k, StringComparer.OrdinalIgnoreCase)).ToList();
            if (keys.Count == 0) throw new InvalidOperationException($"{t}: the local table or its key columns are missing");

            // Finds a column's parameter by its position in names.
            string P(string c) => "@p" + names.FindIndex(n => n.Equals(c, StringComparison.OrdinalIgnoreCase));
            string where = string.Join(" AND ", keys.Select(k => $"[{k}] = {P(k)}"));
            int di = Array.FindIndex(def.ServerColumns, c => c.Equals("is_deleted", StringComparison.OrdinalIgnoreCase));
            // A delete is used only when the server sends is_deleted as true or 1 and the local
            // table has no such column; a local is_deleted column is written as an ordinary value
            // instead.
            if (di >= 0 && !local.Contains("is_deleted") && row.TryGetValue("f" + (di + 1), out var del) && (del == "true" || del == "1"))
                return ($"DELETE FROM [{t}] WHERE {where}", p);
            // Key columns appear only in WHERE; when every written column is a key, the statement
            // is a bare insert-if-absent with no ELSE UPDATE.
            var sets = names.Where(n => !keys.Contains(n, StringComparer.OrdinalIgnoreCase)).Select(n => $"[{n}] = {P(n)}").ToList();
            return ($"IF NOT EXISTS (SELECT 1 FROM [{t}] WHERE {where}) INSERT INTO [{t}] ({string.Join(", ", names.Select(n => "[" + n + "]"))}) VALUES ({string.Join(", ", p.Keys)})"
                + (sets.Count > 0 ? $" ELSE UPDATE [{t}] SET {string.Join(", ", sets)} WHERE {where}" : ""), p);
        }

        /// <summary>
        /// Adds every synced column a local table lacks (NVARCHAR(MAX) NULL), once per LocalSchemaVersion
        /// (db_schema_version, component local_schema). Tables that are not on this database are skipped.
        /// </summary>
        private void EnsureLocalSchema()
        {
            // Once set, later calls on this instance return at once.
            if (_localSchemaEnsured) return;
            string mark = $"SELECT COUNT(*) FROM db_schema_version WHERE component = N'{LocalSchemaComponent}' AND version = N'{LocalSchemaVersion}'";
            // A recorded version row means this version's columns were already added, so the table
            // scan is skipped.
            if (RawDb.ExecuteScalar<int>(mark) > 0) { _localSchemaEnsured = true; return; }
            foreach (var def in GetSyncTables())
            {
                var cols = LocalColumnsOf(def.TableName);
                // Tables absent from this database return an empty set and are skipped.
                if (cols.Count == 0) continue;
                var missing = def.LocalColumns.Where(c => !cols.Contains(c)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                if (missing.Count == 0) continue;
                foreach (var c in missing)
                    RawDb.ExecuteNonQuery($"ALTER TABLE [{def.TableName}] ADD [{c}] NVARCHAR(MAX) NULL");
                // Drops the cached column list so the next lookup reloads the table with the new
                // columns.
                lock (_localColsCache) _localColsCache.Remove(def.TableName);
            }
            // The version is recorded only after every table has been processed; an exception
            // earlier leaves no mark, so the next call scans again.
            RawDb.ExecuteNonQuery($"INSERT INTO db_schema_version (component, version, applied_by) VALUES (N'{LocalSchemaComponent}', N'{LocalSchemaVersion}', N'{SafeLocal(Environment.MachineName)}')");
            _localSchemaEnsured = true;
        }

        private static string PgType(string table, string col)
        {
            switch (col.ToLowerInvariant())
            {
                // These sync control columns get fixed types before any name or local-type rule
                // applies.
                case "company_code": return "INTEGER";
                case "is_deleted": return "BOOLEAN DEFAULT FALSE";
                case "modified_by_device": return "VARCHAR(64)";
            }
            // Name rules are checked before local types, so a bit column whose name ends in _date
            // still becomes DATE.
            if (IsTimeOfDayColumn(table, col)) return "TIME";
            if (IsDateTimeColumn(col)) return "TIMESTAMP";
            if (IsDateColumn(col)) return "DATE";
            if (Has(_localBitCols, table, col)) return "BOOLEAN";
            if (Has(_localIntCols, table, col)) return "INTEGER";
            if (Has(_localDecCols, table, col)) return "NUMERIC";
            // Anything else, including every column of a table absent locally, becomes TEXT.
            return "TEXT";
        }

        /// <summary>The company server's schema from the table definitions: sync_signal, each table with its
        /// server columns (added when missing, nothing dropped), and the (company_code + keys) unique constraints.</summary>
        private List<string> BuildPgSchemaStatements()
        {
            // sync_signal holds one row per company and table.
            var list = new List<string>
            {
                "CREATE TABLE IF NOT EXISTS sync_signal (company_code INTEGER NOT NULL, table_name VARCHAR(64) NOT NULL, " +
                "modified_at TIMESTAMP DEFAULT NOW(), modified_by_device VARCHAR(64), PRIMARY KEY (company_code, table_name))"
            };
            foreach (var def in GetSyncTables())
            {
                string t = def.TableName.ToLowerInvariant();
                // Called only to fill the type caches that PgType reads below.
                LocalColumnsOf(def.TableName); // local types, where the table is here
                var cols = def.ServerColumns.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                // An empty table is created first so the following ALTER can add every column with
                // IF NOT EXISTS; existing columns are neither changed nor dropped.
                list.Add($"CREATE TABLE IF NOT EXISTS {t} ()");
                list.Add($"ALTER TABLE {t} " + string.Join(", ", cols.Select(c => $"ADD COLUMN IF NOT EXISTS {c} {PgType(def.TableName, c)}")));
            }
            list.AddRange(BuildUniqueConstraintStatements());
            return list;
        }

        /// <summary>
        /// Brings the company PostgreSQL schema to PG_SCHEMA_REV. force (the migration window): always, with a
        /// report and, when asked, the master schema. Otherwise once a run, only while the revision recorded in
        /// sync_status is older, and the revision is recorded when every statement succeeded.
        /// </summary>
        private async Task RunPgSchemaAsync(bool force, MigrationReport rep)
        {
            // Quick check outside the lock; it is repeated inside because another caller may have
            // finished in the meantime.
            if (!force && _pgSchemaEnsured) return;
            await _pgSchemaLock.WaitAsync();
            try
            {
                if (!force)
                {
                    if (_pgSchemaEnsured) return;
                    // Set before the revision check, so this instance makes no second attempt even
                    // if this one fails.
                    _pgSchemaEnsured = true; // once a run
                    // The applied revision is stored as text in sync_status under a marker row; a
                    // missing or non-numeric value means the schema has not been brought up yet.
                    string done = RawDb.ExecuteScalar<string>($"SELECT last_server_timestamp FROM sync_status WHERE table_name = N'{PG_SCHEMA_REV_MARKER}'");
                    if (int.TryParse(done, out int rev) && rev >= PG_SCHEMA_REV) return;
                }
                rep ??= new MigrationReport();
                var stmts = BuildPgSchemaStatements();
                rep.Log?.Invoke($"  rev {PG_SCHEMA_REV}: {stmts.Count} statements");
                // Statements go four at a time; the unused slots of the last chunk are passed as
                // empty strings, e.g. 10 statements make chunks of 4, 4 and 2.
                for (int i = 0; i < stmts.Count; i += 4)
                {
                    var chunk = stmts.Skip(i).Take(4).ToList();
                    rep.Total += chunk.Count;
                    var (ok, err) = await ServerSyncHelper.ExecuteOnServerAsync(chunk[0], chunk.ElementAtOrDefault(1) ?? "",
                        chunk.ElementAtOrDefault(2) ?? "", chunk.ElementAtOrDefault(3) ?? "");
                    if (ok) { rep.Ok += chunk.Count; rep.ServerReached = true; continue; }
                    // A failed chunk is resent one statement at a time, so Ok and Failed are
                    // counted per statement and each error is reported with the head of its SQL.
                    foreach (var sql in chunk) // the failing one is found alone
                    {
                        var (one, oneErr) = await ServerSyncHelper.ExecuteOnServerAsync(sql);
                        if (one) { rep.Ok++; rep.ServerReached = true; continue; }
                        rep.Failed++;
                        // Only the first 80 characters of the SQL go into the report and the log.
                        string head = sql.Length > 80 ? sql.Substring(0, 80) + "…" : sql;
                        rep.Errors.Add(head + " → " + Trim(oneErr));
                        rep.Log?.Invoke("  ✖ " + head + " → " + Trim(oneErr));
                    }
                }
                // The master schema runs only when the report asks for it, after the company
                // statements.
                if (rep.IncludeMaster) rep.MasterReached = await EnsureMasterSchemaAsync();
                rep.Log?.Invoke($"  ok {rep.Ok} · failed {rep.Failed}");
                // Outside force mode, the revision is recorded only when the server was reached
                // and nothing failed; otherwise a later run tries again, and failures are logged.
                if (!force && rep.ServerReached && rep.Failed == 0) MarkSchemaRevisionDone();
                else if (!force && rep.Failed > 0) LogSync("PgSchema", $"rev {PG_SCHEMA_REV}: {rep.Failed} of {rep.Total} failed — {rep.Errors.FirstOrDefault()}", "ERROR");
            }
            catch (Exception ex) { rep?.Errors.Add(ex.Message); rep?.Log?.Invoke("  ✖ " + ex.Message); }
            finally { _pgSchemaLock.Release(); }
        }
    }
}
