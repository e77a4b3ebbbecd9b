using System;
using System.Data.SqlClient;

namespace Work_Hub.Services;

/// <summary>
/// يمنع ملف سجل المعاملات للقاعدة من النمو دون حدّ.
///
/// القاعدة المُنشأة فيها نموذج الاسترداد الكامل: وسلوك full عند غياب
/// نسخة سجل احتياطي حقيقي هو الاستمرار في تراكم السجل، لا تدويره، فإذا
/// تُرك دون أن يبرمج المدير نسخاً احتياطية للسجل فإنه ينمو حتى يمتلئ القرص ويجمد النظام كله، فإن كانت هناك
/// نسخ احتياطية سجل فالمدير ملتزم بها ولن يُغيَّر شيء.
/// </summary>
public static class LogSizeGuard
{
    /// <summary>
    /// Log files at or below 64 MB are left alone, and larger ones shrink toward this size.
    /// </summary>
    private const int TargetLogMb = 64;

    /// <summary>
    /// يضبط نموذج الاسترداد SIMPLE لأي قاعدة جديدة فور إنشائها.
    ///
    /// و SET RECOVERY SIMPLE لا يقبل معاملة نشطة، فالاستدعاء قبل البدء.
    /// </summary>
    public static void ApplySimpleToNew(SqlConnection master, string dbName)
    {
        try
        {
            // The database name cannot be a parameter in ALTER DATABASE, so Q brackets and escapes
            // it.
            using var cmd = new SqlCommand(
                "ALTER DATABASE " + Q(dbName) + " SET RECOVERY SIMPLE", master)
            { CommandTimeout = 30 };
            cmd.ExecuteNonQuery();
        }
        catch { }
    }

    /// <summary>يبدّل النموذج في الخلفية — التبديل سريع لكن لا يستحق تأخير الاتصال.</summary>
    public static void EnsureInBackground(string masterConnectionString, string dbName)
    {
        if (string.IsNullOrWhiteSpace(masterConnectionString) || string.IsNullOrWhiteSpace(dbName)) return;
        _ = System.Threading.Tasks.Task.Run(() =>
        {
            try { LastOutcome = Ensure(masterConnectionString, dbName); }
            catch (Exception ex) { LastOutcome = "UNKNOWN: " + ex.Message; }
        });
    }

    /// <returns>SWITCHED | KEPT_HAS_LOG_BACKUPS | ALREADY_SIMPLE | UNKNOWN</returns>
    public static string Ensure(string masterConnectionString, string dbName)
    {
        using var cn = new SqlConnection(masterConnectionString);
        cn.Open();

        string recovery;
        using (var cmd = new SqlCommand(
            "SELECT recovery_model_desc FROM sys.databases WHERE name = @n", cn))
        {
            cmd.Parameters.AddWithValue("@n", dbName);
            cmd.CommandTimeout = 15;
            // ExecuteScalar returns null for an unknown name, which becomes empty and reports
            // UNKNOWN.
            recovery = cmd.ExecuteScalar()?.ToString() ?? "";
        }
        if (recovery.Length == 0) return "UNKNOWN: القاعدة غير موجودة";
        if (recovery.Equals("SIMPLE", StringComparison.OrdinalIgnoreCase))
            return "ALREADY_SIMPLE";

        int logBackups;
        try
        {
            using var cmd = new SqlCommand(
                "SELECT COUNT(*) FROM msdb.dbo.backupset " +
                "WHERE database_name = @n AND type = 'L'", cn);
            cmd.Parameters.AddWithValue("@n", dbName);
            cmd.CommandTimeout = 15;
            // Any log backup recorded in msdb means someone manages log backups, so the full model
            // is kept.
            logBackups = Convert.ToInt32(cmd.ExecuteScalar() ?? 0);
        }
        catch { return "UNKNOWN: تعذّر فحص سجل النسخ الاحتياطي"; }

        if (logBackups > 0)
            return "KEPT_HAS_LOG_BACKUPS: " + logBackups;

        using (var cmd = new SqlCommand(
            "ALTER DATABASE " + Q(dbName) + " SET RECOVERY SIMPLE", cn))
        {
            cmd.CommandTimeout = 30;
            cmd.ExecuteNonQuery();
        }

        // Switching alone does not give back disk space; the shrink releases the accumulated log.
        ShrinkLog(masterConnectionString, dbName);
        return "SWITCHED";
    }

    /// <summary>يصرف السجل القديم ويقلّص الملف إلى حجم معتدل.</summary>
    public static void ShrinkLog(string masterConnectionString, string dbName)
    {
        try
        {
            // sys.database_files describes only the current database, so this connection points at
            // dbName instead of master.
            var csb = new SqlConnectionStringBuilder(masterConnectionString) { InitialCatalog = dbName };
            using var cn = new SqlConnection(csb.ConnectionString);
            cn.Open();

            string logFile = "";
            double sizeMb = 0;
            using (var cmd = new SqlCommand(
                "SELECT TOP 1 name, size * 8.0 / 1024 FROM sys.database_files " +
                "WHERE type_desc = 'LOG'", cn))
            using (var r = cmd.ExecuteReader())
                if (r.Read()) { logFile = r.GetString(0); sizeMb = Convert.ToDouble(r.GetValue(1)); }

            // The log is shrunk only after a CHECKPOINT, so space freed by the switch can actually
            // be released.
            if (logFile.Length == 0 || sizeMb <= TargetLogMb) return;

            // CHECKPOINT هنا يجعل ما غادر دائرة الاسترداد يختفي فعلاً.
            using (var cmd = new SqlCommand("CHECKPOINT", cn) { CommandTimeout = 300 })
                cmd.ExecuteNonQuery();

            using var shrink = new SqlCommand(
                $"DBCC SHRINKFILE (N'{logFile.Replace("'", "''")}', {TargetLogMb})", cn)
            { CommandTimeout = 600 };
            shrink.ExecuteNonQuery();
        }
        catch { }
    }

    /// <summary>هل توجد نسخ احتياطية للسجل لهذه القاعدة؟</summary>
    public static bool? HasLogBackups(string masterConnectionString, string dbName)
    {
        try
        {
            using var cn = new SqlConnection(masterConnectionString);
            cn.Open();
            using var cmd = new SqlCommand(
                "SELECT COUNT(*) FROM msdb.dbo.backupset " +
                "WHERE database_name = @n AND type = 'L'", cn);
            cmd.Parameters.AddWithValue("@n", dbName);
            cmd.CommandTimeout = 15;
            // null means the check failed, which callers can tell apart from false, meaning no log
            // backups.
            return Convert.ToInt32(cmd.ExecuteScalar() ?? 0) > 0;
        }
        catch { return null; }
    }

    /// <summary>
    /// معرّف قاعدة آمن بالأقواس؛ يُهرَّب «]» بمضاعفته.
    /// </summary>
    private static string Q(string name) => "[" + name.Replace("]", "]]") + "]";

    /// <summary>
    /// Written from the background task in EnsureInBackground; it keeps the last result or error
    /// text.
    /// </summary>
    public static string LastOutcome { get; private set; } = "";
}
