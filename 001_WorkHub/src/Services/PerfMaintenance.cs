/*
 * Reads SQL Server catalog views to report the largest tables and the fragmented indexes, then
 * reorganizes or rebuilds those indexes and refreshes statistics. FixFragmentation works through
 * the list that Fragmented returns and picks REBUILD or REORGANIZE from FragIndex.Heavy.
 * AutoWeekly ties these together. It reads the last-run time that StampNow keeps in sync_config,
 * and skips the run if that time is under seven days old. Otherwise it takes a session-owned
 * application lock, runs PerfAdvisor.AutoRound, UpdateStats and StampNow, and then releases the
 * lock. Most methods catch their own errors and fall back to an empty list, MinValue or false.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Work_Hub.Services;

/// <summary>
/// صيانة عادية للـSQL نفسه: فهارس بتتجزّأ مع الوقت وإحصائيات بتبوظ
/// — الخطّة بتبطّل تلاقي المسار اللي كانت اشتغلت معاه.
/// </summary>
public static class PerfMaintenance
{
    /// <summary>
    /// Holds one row of Fragmented's result: the table name, index name, fragmentation percent and
    /// page count.
    /// </summary>
    public sealed class FragIndex
    {
        public string Table = "";
        public string Index = "";
        public double Percent;
        public long Pages;
        /// <summary>
        /// At 30% or more the index is rebuilt, so 45% gives REBUILD; 18% gives REORGANIZE, because
        /// Fragmented never returns anything under 10%.
        /// </summary>
        public bool Heavy => Percent >= RebuildFrom;
    }

    /// <summary>
    /// Holds one row of TopTables: the row count from the heap or clustered index, and the
    /// allocated size in MB.
    /// </summary>
    public sealed class TableSize
    {
        public string Name = "";
        public long Rows;
        public double Mb;
    }

    // حدود الـREORGANIZE والـREBUILD من التوثيق الرسمي: 10٪ و30٪
    private const double ReorgFrom = 10;
    private const double RebuildFrom = 30;
    /// <summary>
    /// This value and ReorgFrom are interpolated into Fragmented's WHERE clause, so indexes below
    /// them never reach FixFragmentation.
    /// </summary>
    private const int MinPages = 1000; // فهرس صغير ما يستاهلش تعب الصيانة

    /// <summary>أكبر الجداول حجماً فعلي (الصفوف والمساحة) — عشان التشخيص واضح من البيانات مش من الشعور.</summary>
    public static List<TableSize> TopTables(SqlConnection conn, int top = 15)
    {
        var list = new List<TableSize>();
        // Rows are summed only for index_id 0 or 1, but pages are summed over every allocation
        // unit. Pages are 8 KB, so 12800 pages × 8 / 1024 gives 100 MB.
        string sql = $@"
SELECT TOP {top} t.name,
       SUM(CASE WHEN p.index_id IN (0,1) THEN p.rows ELSE 0 END) AS rws,
       SUM(a.total_pages) * 8.0 / 1024 AS mb
  FROM sys.tables t
  JOIN sys.partitions p ON p.object_id = t.object_id
  JOIN sys.allocation_units a ON a.container_id = p.partition_id
 GROUP BY t.name
 ORDER BY mb DESC;";
        // On any failure the method returns whatever rows were already read, which may be none.
        try
        {
            using var cmd = new SqlCommand(sql, conn) { CommandTimeout = 120 };
            using var r = cmd.ExecuteReader();
            while (r.Read())
                list.Add(new TableSize
                {
                    Name = r.GetString(0),
                    Rows = Convert.ToInt64(r.GetValue(1)),
                    Mb = Convert.ToDouble(r.GetValue(2))
                });
        }
        catch { }
        return list;
    }

    /// <summary>الفهارس اللي محتاجة صيانة — القرار بيعتمد على العيار الرسمي</summary>
    public static List<FragIndex> Fragmented(SqlConnection conn)
    {
        var list = new List<FragIndex>();
        // LIMITED mode keeps the scan light. Heaps drop out because their name is NULL. Results
        // are ordered worst first.
        string sql = $@"
SELECT OBJECT_NAME(s.object_id) AS tbl, i.name AS idx,
       s.avg_fragmentation_in_percent AS pct, s.page_count AS pages
  FROM sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL, NULL, 'LIMITED') s
  JOIN sys.indexes i ON i.object_id = s.object_id AND i.index_id = s.index_id
 WHERE i.name IS NOT NULL
   AND s.page_count >= {MinPages}
   AND s.avg_fragmentation_in_percent >= {ReorgFrom}
   AND OBJECTPROPERTY(s.object_id,'IsUserTable') = 1
 ORDER BY s.avg_fragmentation_in_percent DESC;";
        try
        {
            // The physical-stats function walks every index in the database, hence the long
            // timeout.
            using var cmd = new SqlCommand(sql, conn) { CommandTimeout = 600 };
            using var r = cmd.ExecuteReader();
            while (r.Read())
                list.Add(new FragIndex
                {
                    Table = r.GetString(0),
                    Index = r.GetString(1),
                    Percent = Convert.ToDouble(r.GetValue(2)),
                    Pages = Convert.ToInt64(r.GetValue(3))
                });
        }
        catch { }
        return list;
    }

    /// <summary>يصلّح كل اللي محتاج — REORGANIZE للمتوسط وREBUILD للكبير</summary>
    public static int FixFragmentation(SqlConnection conn, Action<string>? log = null)
    {
        int done = 0;
        foreach (var f in Fragmented(conn))
        {
            // اسم الجدول والفهرس من الكتالوج، مش من المستخدم
            string tbl = f.Table.Replace("]", "]]");
            string idx = f.Index.Replace("]", "]]");
            string sql = f.Heavy
                ? $"ALTER INDEX [{idx}] ON [{tbl}] REBUILD"
                : $"ALTER INDEX [{idx}] ON [{tbl}] REORGANIZE";
            try
            {
                // إعادة البناء بتحاول أونلاين الأول
                if (f.Heavy)
                {
                    try
                    {
                        using var online = new SqlCommand(sql + " WITH (ONLINE = ON)", conn) { CommandTimeout = 0 };
                        online.ExecuteNonQuery();
                        log?.Invoke($"✅ {f.Table}.{f.Index} ({f.Percent:F0}٪ ⇐ إعادة بناء أونلاين)");
                        done++; continue;
                    }
                    catch { /* Standard edition ما بيدعمه ⇒ نمشي عادي */ }
                }
                // A CommandTimeout of 0 means no client-side limit, since a large rebuild can run
                // for a long time.
                using var cmd = new SqlCommand(sql, conn) { CommandTimeout = 0 };
                cmd.ExecuteNonQuery();
                log?.Invoke($"✅ {f.Table}.{f.Index} ({f.Percent:F0}٪)");
                done++;
            }
            catch (Exception ex)
            {
                // One index failing is logged and the loop moves on, so done counts successes
                // only; five listed with one failure returns 4.
                log?.Invoke($"⚠️ {f.Table}.{f.Index}: {ex.Message}");
            }
        }
        return done;
    }

    /// <summary>تحديث الإحصائيات — بدونها المُحسِّن يخمّن غلط وحتى الفهرس الكويس مش بيفيد</summary>
    public static bool UpdateStats(SqlConnection conn, Action<string>? log = null)
    {
        try
        {
            // sp_updatestats covers every table in the connection's current database.
            using var cmd = new SqlCommand("EXEC sp_updatestats", conn) { CommandTimeout = 0 };
            cmd.ExecuteNonQuery();
            log?.Invoke("✅ الإحصائيات اتحدّثت");
            return true;
        }
        catch (Exception ex)
        {
            log?.Invoke($"⚠️ {ex.Message}");
            return false;
        }
    }

    /// <summary>المفتاح اللي بيحفظ آخر تشغيل للصيانة على السيرڤر</summary>
    private const string StampKey = "PERF_LAST_RUN";

    /// <summary>آخر تشغيل مسجّل على السيرڤر (MinValue لو مفيش)</summary>
    public static DateTime LastRun(SqlConnection conn)
    {
        try
        {
            using var cmd = new SqlCommand(
                "IF OBJECT_ID('sync_config','U') IS NULL SELECT NULL ELSE SELECT TOP 1 config_value FROM sync_config WHERE config_key = N'PERF_LAST_RUN'",
                conn) { CommandTimeout = 60 };
            var v = cmd.ExecuteScalar();
            // The value is stored as text and parsed with the current culture. A missing table,
            // missing row or unparsable value all end in MinValue.
            if (v != null && v != DBNull.Value && DateTime.TryParse(v.ToString(), out var d)) return d;
        }
        catch { }
        // MinValue makes the elapsed time in AutoWeekly very large, so a database with no stamp
        // runs at once.
        return DateTime.MinValue;
    }

    /// <summary>يسجّل وقت التشغيل على السيرڤر نفسه</summary>
    public static void StampNow(SqlConnection conn)
    {
        // Uses local time in the format that LastRun parses back.
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        try
        {
            // Updates the row if it exists and inserts it otherwise. If sync_config is absent
            // nothing is written, and LastRun keeps returning MinValue.
            string sql = "IF OBJECT_ID('sync_config','U') IS NOT NULL BEGIN " +
                         $"IF EXISTS (SELECT 1 FROM sync_config WHERE config_key = N'{StampKey}') " +
                         $"UPDATE sync_config SET config_value = N'{now}', last_updated = GETDATE() WHERE config_key = N'{StampKey}' " +
                         "ELSE INSERT INTO sync_config (config_key, config_value, description) " +
                         $"VALUES (N'{StampKey}', N'{now}', N'performance advisor last run'); END";
            using var cmd = new SqlCommand(sql, conn) { CommandTimeout = 60 };
            cmd.ExecuteNonQuery();
        }
        catch { }
    }

    /// <summary>التشغيل الأسبوعي بدون تدخّل: توصيات الفهارس + الإحصائيات</summary>
    public static void AutoWeekly(SqlConnection conn, string lockName)
    {
        try
        {
            // مرة في الأسبوع على الأكثر
            if ((DateTime.Now - LastRun(conn)).TotalDays < 7) return;

            bool gotLock = false;
            try
            {
                // With LockTimeout 0 the call does not wait. sp_getapplock returns 0 or 1 when the
                // lock is granted and a negative code when it is not, and a null result maps to
                // -1.
                using var cmd = new SqlCommand(
                    "DECLARE @r int; EXEC @r = sp_getapplock @Resource = @res, @LockMode='Exclusive', @LockOwner='Session', @LockTimeout=0; SELECT @r;", conn)
                { CommandTimeout = 60 };
                cmd.Parameters.AddWithValue("@res", lockName ?? "");
                gotLock = Convert.ToInt32(cmd.ExecuteScalar() ?? -1) >= 0;
            }
            catch { gotLock = false; }
            if (!gotLock) return;

            try
            {
                // Waits 30 seconds while holding the lock, before any work starts.
                System.Threading.Thread.Sleep(30000);
                PerfAdvisor.AutoRound(conn);
                UpdateStats(conn);
                // The stamp is written only after both steps finish. If AutoRound throws, no stamp
                // is written and the next call tries again.
                StampNow(conn);
            }
            finally
            {
                try
                {
                    // The lock is session-owned, so without this release it would stay held until
                    // the connection closes.
                    using var rel = new SqlCommand(
                        "EXEC sp_releaseapplock @Resource = @res, @LockOwner='Session';", conn)
                    { CommandTimeout = 60 };
                    rel.Parameters.AddWithValue("@res", lockName ?? "");
                    rel.ExecuteNonQuery();
                }
                catch { }
            }
        }
        catch (Exception ex)
        {
            // Errors only reach debug output; the caller sees nothing.
            System.Diagnostics.Debug.WriteLine($"[perf] {ex.Message}");
        }
    }
}
