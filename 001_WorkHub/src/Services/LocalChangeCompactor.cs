using System;
using System.Data.SqlClient;

namespace Work_Hub.Services;

/// <summary>
/// صيانة جدول <c>local_change</c> على قاعدة L2: سجل كامل (قيم قديمة + جديدة) لكل عملية
/// لا يُمسح إطلاقاً، فيتضخم الجدول مع الوقت حتى يصطدم البرنامج بسقف حجم القاعدة المحلية.
///
/// لا يحذف إلا ما تمت مزامنته (حذف غير المتزامن = ضياع عمليات لم تصل السيرفر).
/// </summary>
public static class LocalChangeCompactor
{
    /// <summary>يحتفظ بثلاثة أيام مما تمت مزامنته.</summary>
    public const int KeepSyncedDays = 3;

    /// <summary>الحذف بدفعات قصيرة: تقليل القفل المتصاعد (Lock Escalation).</summary>
    private const int BatchSize = 5000;

    private const double ShrinkMinFreeMb = 512;   // لا يستحق كل هذا التعقيد دون مساحة حرة معتبرة

    private static int _running;

    /// <summary>يبدأ الصيانة في الخلفية بعد استقرار الإقلاع.</summary>
    public static void RunInBackground(string connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString)) return;
        // Exchange returns the previous flag, so a call made while a run is active returns
        // immediately. The finally block resets it, so a failed run does not block later ones.
        if (System.Threading.Interlocked.Exchange(ref _running, 1) == 1) return;   // لا تشغيل متزامن

        _ = System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                // The 45-second delay keeps the heavy work out of the startup period.
                await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(45));
                LastOutcome = Run(connectionString);
            }
            catch (Exception ex)
            {
                LastOutcome = "ERROR: " + ex.Message;
            }
            finally
            {
                System.Threading.Interlocked.Exchange(ref _running, 0);
            }
        });
    }

    /// <returns>نص الحصيلة لسجل النشاط</returns>
    public static string Run(string connectionString)
    {
        using var cn = new SqlConnection(connectionString);
        cn.Open();

        // الصيانة يجب ألا تعرقل الإدخال ولا المزامنة: إن اصطدمت بها العملية سقطت هي لا أحد منهم
        Exec(cn, "SET DEADLOCK_PRIORITY LOW", 15);

        // OBJECT_ID yields NULL when the table does not exist.
        if (Scalar(cn, "SELECT OBJECT_ID(N'local_change', N'U')") is null or DBNull)
            return "NO_TABLE";

        // 1) حذف العمليات المتزامنة الأقدم من المهلة — دفعات قصيرة
        long deleted = 0;
        // The guard caps a run at 2000 batches, which is at most 10,000,000 rows. A batch shorter
        // than BatchSize means nothing more matched.
        for (int guard = 0; guard < 2000; guard++)
        {
            int n = Exec(cn,
                $@"DELETE TOP ({BatchSize}) FROM local_change
                                    WHERE is_synced = '1' AND ISNULL(sync_date, change_date) < DATEADD(DAY, -{KeepSyncedDays}, GETDATE())", 120);
            deleted += n;
            if (n < BatchSize) break;
        }

        // 2) تفريغ القيم القديمة من كل العمليات
        long cleared = 0;
        for (int guard = 0; guard < 2000; guard++)
        {
            int n = Exec(cn,
                $@"UPDATE TOP ({BatchSize}) local_change SET old_data = NULL WHERE old_data IS NOT NULL", 120);
            cleared += n;
            if (n < BatchSize) break;
        }

        // 3) إعادة تنظيم الفهارس وضغط نصوص JSON داخل الصفحات
        bool reorganized = false;
        // Reorganizing runs only if rows changed or more than 64 MB is allocated but unused. A
        // failure still lets the shrink step run.
        if (deleted + cleared > 0 || UnusedMb(cn) > 64)
        {
            try { Exec(cn, "ALTER INDEX ALL ON local_change REORGANIZE WITH (LOB_COMPACTION = ON)", 1800); reorganized = true; }
            catch { /* تنظيم غير ممكن الآن: الحذف أصل المكسب والفهرس لاحق */ }
        }

        // 4) تقليص حجم ملف البيانات نفسه. بدون هذا يظل يحتل مكانه: الحذف يُخلِّي
        //    صفحات داخل الملف لكن الملف لا ينكمش، فتبقى القاعدة على حجمها القديم.
        string shrink = ShrinkDataFileIfLarge(cn);

        return $"OK deleted={deleted} old_data_cleared={cleared} reorganized={reorganized} {shrink}";
    }

    /// <summary>مساحة مخصصة وغير مستخدمة في جدول local_change (ميغابايت).</summary>
    private static double UnusedMb(SqlConnection cn)
    {
        try
        {
            object? v = Scalar(cn,
                @"SELECT (SUM(a.total_pages) - SUM(a.used_pages)) * 8.0 / 1024
                                     FROM sys.partitions p JOIN sys.allocation_units a ON a.container_id = p.partition_id
                                     WHERE p.object_id = OBJECT_ID(N'local_change')");
            // NULL comes back when the table has no allocation units, and it counts as zero.
            return (v == null || v == DBNull.Value) ? 0 : Convert.ToDouble(v);
        }
        catch { return 0; }
    }

    /// <summary>
    /// يُقلِّص ملف البيانات إن وُجدت مساحة حرة معتبرة (DBCC SHRINKFILE).
    /// العملية ثقيلة لذا لا تجري إلا إذا بلغت المساحة الحرة الحدّ وربع حجم الملف.
    /// </summary>
    private static string ShrinkDataFileIfLarge(SqlConnection cn)
    {
        try
        {
            string file = "";
            double sizeMb = 0, usedMb = 0;
            using (var cmd = new SqlCommand(
                @"SELECT TOP 1 name, size * 8.0 / 1024, FILEPROPERTY(name, 'SpaceUsed') * 8.0 / 1024
                                                  FROM sys.database_files WHERE type_desc = 'ROWS' ORDER BY size DESC", cn) { CommandTimeout = 30 })
            using (var r = cmd.ExecuteReader())
                if (r.Read())
                {
                    file = r.GetString(0);
                    sizeMb = Convert.ToDouble(r.GetValue(1));
                    usedMb = r.IsDBNull(2) ? 0 : Convert.ToDouble(r.GetValue(2));
                }

            // A NULL SpaceUsed reads as zero, and the shrink is then skipped rather than targeting
            // a guessed size.
            if (file.Length == 0 || usedMb <= 0) return "shrink=skip";

            double free = sizeMb - usedMb;
            // Both limits must pass. A 4000 MB file with 600 MB free clears 512 MB but not the
            // 1000 MB quarter, so it is not shrunk.
            if (free < ShrinkMinFreeMb || free < sizeMb * 0.25)
                return $"shrink=no(size={sizeMb:0}MB free={free:0}MB)";

            // هامش فوق المستخدَم الفعلي حتى لا ينمو ثانيةً من أول إدخال
            int targetMb = (int)Math.Ceiling(usedMb * 1.15 + 256);
            // The file name is quote-doubled because it is embedded in the DBCC literal.
            Exec(cn, $"DBCC SHRINKFILE (N'{file.Replace("'", "''")}', {targetMb})", 3600);

            // الفهارس تنتقل مواضعها مع الضغط — تنظيمها ثانيةً يُبقي الاستعلامات سريعة
            try { Exec(cn, "ALTER INDEX ALL ON local_change REORGANIZE", 1800); } catch { }

            return $"shrink=done({sizeMb:0}MB→~{targetMb}MB)";
        }
        catch (Exception ex)
        {
            return "shrink=fail:" + ex.Message;
        }
    }

    private static int Exec(SqlConnection cn, string sql, int timeout)
    {
        using var cmd = new SqlCommand(sql, cn) { CommandTimeout = timeout };
        // Returns the affected row count, which the batch loops use to detect the last batch.
        return cmd.ExecuteNonQuery();
    }

    private static object? Scalar(SqlConnection cn, string sql)
    {
        using var cmd = new SqlCommand(sql, cn) { CommandTimeout = 30 };
        return cmd.ExecuteScalar();
    }

    /// <summary>نتيجة آخر تشغيل — تظهر في سجل النشاط للتشخيص.</summary>
    public static string LastOutcome { get; private set; } = "";
}
