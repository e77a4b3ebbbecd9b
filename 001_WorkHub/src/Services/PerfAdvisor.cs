/*
 * Reads SQL Server's missing-index statistics for the current database and turns each suggestion
 * into a Candidate that can build its own CREATE INDEX statement. Scan reads the rows, Vet marks
 * weak suggestions with a Reason, and suggestions whose leading key columns already begin an index
 * are also marked. The result is sorted by Score. Build runs one candidate's statement, trying an
 * online build first. AutoRound takes the usable candidates on tables under BigTableRows and
 * builds them, at most MaxAutoPerTable per table per round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;

namespace Work_Hub.Services;

/// <summary>
/// مُساعد الفهارس: الـSQL في السيرڤر بيسجّل بنفسه كل فهرس كان ناقص
/// ويمكن يوفر وقت التشغيل — بنسحبه ونعرضه للمستخدم بدل ما الأداء يفضل
/// يتحسّن بالمحاولة والخطأ.
/// حدود صريحة: الاقتراح بيستند لإحصائية تراكمية منذ آخر إعادة تشغيل
/// للسيرڤر — يعني لازم استخدام طبيعي كافٍ قبل ما التوصيات تبقى مضمونة.
/// </summary>
public static class PerfAdvisor
{
    /// <summary>
    /// One missing-index suggestion. Equality columns come before inequality columns in the key,
    /// and Include holds the non-key columns.
    /// </summary>
    public sealed class Candidate
    {
        public string Schema = "dbo";
        public string Table = "";
        public List<string> Equality = new();
        public List<string> Inequality = new();
        public List<string> Include = new();
        public long Seeks;
        public double Impact;
        /// <summary>
        /// Score is the server's average query cost × average impact × (seeks + scans). For
        /// example, 2.5 × 80 × 100 gives 20000, and this value sets the order of the list.
        /// </summary>
        public double Score;
        /// <summary>
        /// Row total of the heap or clustered index (index_id 0 or 1), summed over partitions.
        /// </summary>
        public long TableRows;

        /// <summary>جدول ضخم ⇒ مستبعد من الإنشاء التلقائي</summary>
        public bool Big => TableRows >= BigTableRows;
        /// <summary>
        /// Empty means the candidate passed every check; otherwise it holds the first rule it
        /// failed, in Arabic, for display.
        /// </summary>
        public string Reason = "";
        public bool Usable => Reason.Length == 0;

        public IEnumerable<string> KeyCols => Equality.Concat(Inequality);

        /// <summary>IX_auto_&lt;Table&gt;_&lt;cols&gt;</summary>
        public string IndexName
        {
            get
            {
                // For example, table "pay periods" with keys emp_id and date gives
                // IX_auto_payperiods_emp_id_date.
                string cols = string.Join("_", KeyCols.Select(Slug));
                string name = $"IX_auto_{Slug(Table)}_{cols}";
                // Cut to 120 characters, which stays under SQL Server's 128-character limit for
                // identifiers.
                return name.Length > 120 ? name[..120] : name;
            }
        }

        public string Sql
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                sb.Append("CREATE NONCLUSTERED INDEX [").Append(IndexName)
                  .Append("] ON [").Append(Schema).Append("].[").Append(Table).Append("] (")
                  .Append(string.Join(", ", KeyCols.Select(c => $"[{c}]"))).Append(')');
                // The INCLUDE clause is added only when there are included columns. Vet has
                // already trimmed it to MaxIncludeCols.
                if (Include.Count > 0)
                    sb.Append(" INCLUDE (").Append(string.Join(", ", Include.Select(c => $"[{c}]"))).Append(')');
                return sb.ToString();
            }
        }

        public string Describe => $"[{Table}] ({string.Join(", ", KeyCols)})"
            + (Include.Count > 0 ? $" +{Include.Count} عمود" : "")
            + $"  ·  {TableRows:N0} سطر  ·  تحسّن ~{Impact:F0}٪  ·  {Seeks:N0} بحث";
    }

    /// <summary>
    /// Vet compares Seeks and Impact against the next constants, checking them in the order Vet
    /// lists them.
    /// </summary>
    private const int MinSeeks = 50;           // عيّنة أقل من كده مش كافية
    // الجداول الضخمة (من الحد ده وطالع) مستبعدة من التشغيل التلقائي.
    public const long BigTableRows = 100_000;
    private const double MinImpact = 30;      // التحسّن المتوقّع بالنسبة لكلفة الاستعلام
    private const int MaxKeyCols = 4;         // فهرس واسع بيكلّف على كل INSERT/UPDATE
    private const int MaxIncludeCols = 8;
    private const int MaxAutoPerTable = 2;    // الحدّ الأقصى في الدورة الواحدة لكل جدول

    /// <summary>
    /// Keeps only letters, digits and underscores, so the result can be used inside an index name.
    /// If nothing is left, it returns "x" so the name never has an empty part.
    /// </summary>
    private static string Slug(string s)
    {
        var sb = new System.Text.StringBuilder();
        foreach (char ch in s ?? "")
            if (char.IsLetterOrDigit(ch) || ch == '_') sb.Append(ch);
        return sb.Length > 0 ? sb.ToString() : "x";
    }

    /// <summary>
    /// The statistics views give column lists like "[a], [b]". These become ["a","b"], and empty
    /// entries are dropped.
    /// </summary>
    private static List<string> Split(string s)
        => (s ?? "").Split(',').Select(x => x.Trim().Trim('[', ']')).Where(x => x.Length > 0).ToList();

    /// <summary>الاقتراحات اللي تستاهل فهرس فعلاً — مرتبة حسب قيمة التحسين</summary>
    public static List<Candidate> Scan(SqlConnection conn)
    {
        var list = new List<Candidate>();
        const string sql = @"
SELECT  OBJECT_SCHEMA_NAME(d.object_id)               AS sch,
        OBJECT_NAME(d.object_id)                      AS tbl,
        ISNULL(d.equality_columns,'')                 AS eq,
        ISNULL(d.inequality_columns,'')               AS ineq,
        ISNULL(d.included_columns,'')                 AS inc,
        s.user_seeks                                  AS seeks,
        s.avg_user_impact                             AS impact,
        s.avg_total_user_cost * s.avg_user_impact * (s.user_seeks + s.user_scans) AS score,
        ISNULL((SELECT SUM(p.rows) FROM sys.partitions p
                 WHERE p.object_id = d.object_id AND p.index_id IN (0,1)),0) AS tblrows
  FROM  sys.dm_db_missing_index_details d
  JOIN  sys.dm_db_missing_index_groups g   ON g.index_handle = d.index_handle
  JOIN  sys.dm_db_missing_index_group_stats s ON s.group_handle = g.index_group_handle
 WHERE  d.database_id = DB_ID()
   AND  OBJECTPROPERTY(d.object_id,'IsUserTable') = 1
 ORDER BY score DESC;";
        // A two-minute timeout, because the missing-index views can be slow on busy servers.
        using (var cmd = new SqlCommand(sql, conn) { CommandTimeout = 120 })
        using (var r = cmd.ExecuteReader())
        {
            while (r.Read())
            {
                var c = new Candidate
                {
                    Schema = r.GetString(0),
                    Table = r.GetString(1),
                    Equality = Split(r.GetString(2)),
                    Inequality = Split(r.GetString(3)),
                    Include = Split(r.GetString(4)),
                    Seeks = Convert.ToInt64(r.GetValue(5)),
                    Impact = Convert.ToDouble(r.GetValue(6)),
                    Score = Convert.ToDouble(r.GetValue(7)),
                    TableRows = Convert.ToInt64(r.GetValue(8))
                };
                // Rejected candidates are still added to the list, so the caller can show why each
                // one was skipped.
                Vet(c);
                list.Add(c);
            }
        }

        // فلتر الحوكمة: فهرس موجود بنفس مقدمة الأعمدة؟ إحصائيات الفهارس الناقصة
        // ما بتحسبش إن الفهرس المقترح موجود فعلاً من سكربت سابق أو يدوي.
        var existing = ExistingKeys(conn);
        foreach (var c in list.Where(x => x.Usable))
        {
            // The key is the table name plus the first one or two key columns, in lower case, in
            // the same "table|col1,col2" form that ExistingKeys builds. It only matches when those
            // leading columns are the same and in the same order.
            string key = c.Table.ToLowerInvariant() + "|" + string.Join(",", c.KeyCols.Take(2).Select(x => x.ToLowerInvariant()));
            if (existing.Contains(key)) c.Reason = "فهرس بنفس بداية الأعمدة موجود";
        }

        // Sorted again by Score, because the rejection marks above do not change the order.
        return list.OrderByDescending(x => x.Score).ToList();
    }

    private static void Vet(Candidate c)
    {
        // The checks run in a fixed order and the first one that fails sets Reason and stops. For
        // example, a candidate with 10 seeks is marked for its low sample even if its impact is
        // also low.
        if (c.KeyCols.Count() == 0) { c.Reason = "بلا أعمدة مفتاح"; return; }
        if (c.Seeks < MinSeeks) { c.Reason = $"عدد البحث قليل ({c.Seeks}) — عيّنة مش كافية"; return; }
        if (c.Impact < MinImpact) { c.Reason = $"التحسّن المتوقَّع واطى ({c.Impact:F0}٪)"; return; }
        if (c.KeyCols.Count() > MaxKeyCols) { c.Reason = "أعمدة المفتاح كتير"; return; }
        // Too many included columns only trims the list. It does not reject the candidate.
        if (c.Include.Count > MaxIncludeCols) c.Include = c.Include.Take(MaxIncludeCols).ToList();
    }

    /// <summary>أول عمودين من كل فهرس موجود — لمقارنة سريعة مع الاقتراحات</summary>
    private static HashSet<string> ExistingKeys(SqlConnection conn)
    {
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            const string sql = @"
SELECT OBJECT_NAME(i.object_id) AS tbl, c.name AS col, ic.key_ordinal
  FROM sys.indexes i
  JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
  JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id
 WHERE ic.is_included_column = 0 AND ic.key_ordinal <= 2
   AND OBJECTPROPERTY(i.object_id,'IsUserTable') = 1
 ORDER BY tbl, i.index_id, ic.key_ordinal;";
            // Rows are ordered by table, index and key position, so each index's columns arrive
            // together, starting at key_ordinal 1.
            using var cmd = new SqlCommand(sql, conn) { CommandTimeout = 120 };
            using var r = cmd.ExecuteReader();
            string cur = "";
            List<string> cols = new();
            while (r.Read())
            {
                string tbl = r.GetString(0);
                string col = r.GetString(1);
                int ord = Convert.ToInt32(r.GetValue(2));
                if (ord == 1) // بداية فهرس جديد
                {
                    // The columns collected so far belong to the previous index, so they are saved
                    // before a new one starts.
                    if (cols.Count > 0) set.Add(cur.ToLowerInvariant() + "|" + string.Join(",", cols));
                    cols = new List<string>();
                    cur = tbl;
                }
                cols.Add(col.ToLowerInvariant());
            }
            // The loop only saves an index when the next one starts, so the last index is saved
            // here.
            if (cols.Count > 0) set.Add(cur.ToLowerInvariant() + "|" + string.Join(",", cols));
        }
        catch { /* فشل القراءة ⇒ مفيش فلترة */ }
        // If the read failed, an empty set is returned and no candidate is marked as a duplicate.
        return set;
    }

    /// <summary>ينفّذ CREATE INDEX — يجرّب الإنشاء أونلاين الأول.</summary>
    public static bool Build(SqlConnection conn, Candidate c, Action<string>? log = null)
    {
        string sql = c.Sql;
        try
        {
            // محاولة أونلاين أولاً حسب الـEdition
            try
            {
                // CommandTimeout 0 means no time limit, so building a large index is not cut off.
                using var online = new SqlCommand(sql + " WITH (ONLINE = ON)", conn) { CommandTimeout = 0 };
                online.ExecuteNonQuery();
                log?.Invoke($"✅ {c.IndexName} (أونلاين)");
                return true;
            }
            catch { /* Standard edition ⇒ إنشاء عادي */ }

            using var cmd = new SqlCommand(sql, conn) { CommandTimeout = 0 };
            cmd.ExecuteNonQuery();
            log?.Invoke($"✅ {c.IndexName}");
            return true;
        }
        catch (Exception ex)
        {
            // Logs the error instead of throwing it, so AutoRound can go on with the other
            // candidates.
            log?.Invoke($"⚠️ {c.IndexName}: {ex.Message}");
            return false;
        }
    }

    /// <summary>يختار الاقتراحات المقبولة ويبنيها كلها</summary>
    public static int AutoRound(SqlConnection conn, Action<string>? log = null)
    {
        // الجداول الضخمة مستبعدة من التشغيل التلقائي.
        var cands = Scan(conn).Where(c => c.Usable && !c.Big).ToList();
        int built = 0;
        // Counts successful builds per table, ignoring case in table names.
        var tblCount = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var c in cands)
        {
            tblCount.TryGetValue(c.Table, out int done);
            if (done >= MaxAutoPerTable) continue;
            // Only successful builds count toward MaxAutoPerTable, so a failed build lets the next
            // candidate for that table try. Candidates come in Score order, so with a limit of 2 a
            // table with three usable suggestions gets its two highest-scoring ones if both
            // succeed.
            if (Build(conn, c, log)) { tblCount[c.Table] = done + 1; built++; }
        }
        // Returns how many indexes were created, not how many were tried.
        return built;
    }
}
