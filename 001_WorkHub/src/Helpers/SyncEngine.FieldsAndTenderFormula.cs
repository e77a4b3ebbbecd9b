/*
 * Holds shared settings and caches for the sync engine, builds PostgreSQL literals, runs a
 * one-time repair of empty task assignees, and evaluates tender rate formulas. The repair reads
 * server tasks with no assignee and finds a local row with the same code and project that has one.
 * It queues an update for each, pushes until the project_tasks change queue drains, then resets
 * that table's pull watermark and writes a marker row so the repair does not repeat. TenderFormula
 * first normalizes Arabic-keyboard text, then parses it by recursive descent: Expr, Term and
 * Factor share one position index passed by ref. TenderLine and TenderSheet hold the data of one
 * BOQ workbook.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Work_Hub.Data;
using Work_Hub.Models;
using Work_Hub.Services;

using static Work_Hub.App;
namespace Work_Hub.Helpers
{
    public partial class SyncEngine : IDisposable
    {
        private static readonly object _lock = new();

        public enum SyncStatus { Disconnected, Syncing, Connected, Error }
        private static readonly TimeSpan PULL_TIME_BUDGET = TimeSpan.FromMinutes(3);
        private static readonly TimeSpan HEARTBEAT_SCAN_EVERY = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan FULL_SCAN_EVERY = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan FAILED_RESET_EVERY = TimeSpan.FromHours(1);

        /// <summary>
        /// Every statement can be rerun. The tables use CREATE TABLE IF NOT EXISTS and the column
        /// uses ADD COLUMN IF NOT EXISTS. Each catalog seed ends in ON CONFLICT (addon_key,
        /// tier_no) DO NOTHING, so a catalog row that already exists keeps its stored values and is
        /// not overwritten by the prices written here.
        /// </summary>
        private static readonly string[] MasterMigrations =
        {
            "ALTER TABLE companies ADD COLUMN IF NOT EXISTS addons VARCHAR(200) DEFAULT ''",

            "CREATE TABLE IF NOT EXISTS app_min_version (\n" +
            "                platform VARCHAR(10) PRIMARY KEY, min_build INT DEFAULT 0, mode VARCHAR(10) DEFAULT 'warn',\n" +
            "                store_url VARCHAR(300) DEFAULT '', updated_at TIMESTAMP DEFAULT NOW(), updated_by VARCHAR(60))",

            "CREATE TABLE IF NOT EXISTS addon_catalog (\n" +
            "                addon_key VARCHAR(40) NOT NULL, tier_no INT NOT NULL,\n" +
            "                name_ar VARCHAR(150), name_en VARCHAR(150),\n" +
            "                desc_ar VARCHAR(600), desc_en VARCHAR(600),\n" +
            "                tier_label_ar VARCHAR(150), tier_label_en VARCHAR(150),\n" +
            "                max_users INT DEFAULT 0, price_qar INT DEFAULT 0, setup_fee_qar INT DEFAULT 0,\n" +
            "                min_plan VARCHAR(20) DEFAULT 'Starter', is_active BOOLEAN DEFAULT TRUE, sort_order INT DEFAULT 0,\n" +
            "                CONSTRAINT pk_addon_catalog PRIMARY KEY (addon_key, tier_no))",

            "CREATE TABLE IF NOT EXISTS company_addons (\n" +
            "                company_code INT NOT NULL, addon_key VARCHAR(40) NOT NULL, tier_no INT,\n" +
            "                status VARCHAR(20) DEFAULT 'Active', period VARCHAR(10),\n" +
            "                start_date DATE, end_date DATE, price_qar INT,\n" +
            "                setup_paid BOOLEAN DEFAULT FALSE, invoice_id VARCHAR(60), notes VARCHAR(300),\n" +
            "                created_at TIMESTAMP DEFAULT NOW(), updated_at TIMESTAMP DEFAULT NOW(),\n" +
            "                CONSTRAINT pk_company_addons PRIMARY KEY (company_code, addon_key))",

            "CREATE TABLE IF NOT EXISTS addon_payments (\n" +
            "                id SERIAL PRIMARY KEY, company_code INT, addon_key VARCHAR(40), tier_no INT,\n" +
            "                period VARCHAR(10), months INT, amount_qar NUMERIC(12,2), setup_fee_qar NUMERIC(12,2),\n" +
            "                currency_code VARCHAR(5), amount_paid NUMERIC(14,3), invoice_id VARCHAR(60),\n" +
            "                paid_at TIMESTAMP DEFAULT NOW())",

            "INSERT INTO addon_catalog (addon_key, tier_no, name_ar, name_en, desc_ar, desc_en, tier_label_ar, tier_label_en,\n" +
            "                    max_users, price_qar, setup_fee_qar, min_plan, is_active, sort_order) VALUES\n" +
            "                ('sales_dist', 1, 'المبيعات والتوزيع', 'Sales & Distribution',\n" +
            "                 'أوردرات مندوب الدعاية من الجوال، وتنفيذ مندوب التوزيع وتحصيله ومرتجعاته، ومديونية كل عميل، ولوحات لمديري المناطق والإدارة.',\n" +
            "                 'Promo reps place orders on mobile; delivery reps record delivery, collections and returns; live client balances and dashboards for area managers and management.',\n" +
            "                 'حتى 10 مناديب', 'Up to 10 reps', 10, 199, 1500, 'Starter', TRUE, 1),\n" +
            "                ('sales_dist', 2, 'المبيعات والتوزيع', 'Sales & Distribution', NULL, NULL,\n" +
            "                 'من 11 إلى 30 مندوباً', '11 to 30 reps', 30, 449, 1500, 'Starter', TRUE, 2),\n" +
            "                ('sales_dist', 3, 'المبيعات والتوزيع', 'Sales & Distribution', NULL, NULL,\n" +
            "                 'من 31 إلى 75 مندوباً', '31 to 75 reps', 75, 799, 1500, 'Starter', TRUE, 3),\n" +
            "                ('sales_dist', 4, 'المبيعات والتوزيع', 'Sales & Distribution', NULL, NULL,\n" +
            "                 'أكثر من 75 مندوباً — عرض خاص', 'More than 75 reps — custom offer', 0, 0, 0, 'Starter', TRUE, 4)\n" +
            "             ON CONFLICT (addon_key, tier_no) DO NOTHING",

            "INSERT INTO addon_catalog (addon_key, tier_no, name_ar, name_en, desc_ar, desc_en, tier_label_ar, tier_label_en,\n" +
            "                    max_users, price_qar, setup_fee_qar, min_plan, is_active, sort_order) VALUES\n" +
            "                ('fleet', 1, 'إدارة الأسطول والنقل', 'Fleet & Logistics',\n" +
            "                 'سجل المركبات ومستنداتها، وتعيين السائقين من الموظفين، والوقود، والصيانة الدورية، والحوادث والمخالفات مع خصمها من الراتب بعد اعتماد الموارد البشرية، ونقل العمال حسب المشروع، والفحص اليومى من الجوال.',\n" +
            "                 'Vehicle register and documents, drivers assigned from employees, fuel, scheduled maintenance, accidents and fines deducted from salary after HR approval, worker transport by project, and daily mobile inspections.',\n" +
            "                 'حتى 25 مركبة', 'Up to 25 vehicles', 25, 750, 0, 'Starter', TRUE, 1),\n" +
            "                ('fleet', 2, 'إدارة الأسطول والنقل', 'Fleet & Logistics', NULL, NULL, 'من 26 إلى 75 مركبة', '26 to 75 vehicles', 75, 1250, 0, 'Starter', TRUE, 2),\n" +
            "                ('fleet', 3, 'إدارة الأسطول والنقل', 'Fleet & Logistics', NULL, NULL, 'من 76 إلى 150 مركبة', '76 to 150 vehicles', 150, 1750, 0, 'Starter', TRUE, 3),\n" +
            "                ('fleet', 4, 'إدارة الأسطول والنقل', 'Fleet & Logistics', NULL, NULL, 'من 151 إلى 300 مركبة', '151 to 300 vehicles', 300, 2500, 0, 'Starter', TRUE, 4),\n" +
            "                ('fleet', 5, 'إدارة الأسطول والنقل', 'Fleet & Logistics', NULL, NULL,\n" +
            "                 'أكثر من 300 مركبة — 2,500 ريال + 8 ريال لكل مركبة إضافية', 'More than 300 vehicles — QAR 2,500 + QAR 8 per extra vehicle', 0, 0, 0, 'Starter', TRUE, 5),\n" +
            "                ('it_assets', 1, 'أصول تقنية المعلومات والصلاحيات', 'IT Assets & Access',\n" +
            "                 'سجل الأجهزة بأرقامها التسلسلية والرخص، وتسليمها للموظفين واستلامها، ومنح صلاحيات الأنظمة، وسحب الأجهزة والصلاحيات تلقائياً عند انتهاء الخدمة.',\n" +
            "                 'Device register with serial numbers and licences, hand-over to and return from employees, system access grants, and automatic recovery of devices and access when service ends.',\n" +
            "                 'حتى 150 أصلاً', 'Up to 150 assets', 150, 300, 0, 'Starter', TRUE, 1),\n" +
            "                ('it_assets', 2, 'أصول تقنية المعلومات والصلاحيات', 'IT Assets & Access', NULL, NULL, 'من 151 إلى 500 أصل', '151 to 500 assets', 500, 500, 0, 'Starter', TRUE, 2),\n" +
            "                ('it_assets', 3, 'أصول تقنية المعلومات والصلاحيات', 'IT Assets & Access', NULL, NULL, 'من 501 إلى 1,500 أصل', '501 to 1,500 assets', 1500, 800, 0, 'Starter', TRUE, 3),\n" +
            "                ('it_assets', 4, 'أصول تقنية المعلومات والصلاحيات', 'IT Assets & Access', NULL, NULL, 'أكثر من 1,500 أصل', 'More than 1,500 assets', 0, 1200, 0, 'Starter', TRUE, 4)\n" +
            "             ON CONFLICT (addon_key, tier_no) DO NOTHING",

            "INSERT INTO addon_catalog (addon_key, tier_no, name_ar, name_en, desc_ar, desc_en, tier_label_ar, tier_label_en,\n" +
            "                    max_users, price_qar, setup_fee_qar, min_plan, is_active, sort_order) VALUES\n" +
            "                ('camp', 1, 'إدارة السكن والكامبات', 'Camp & Accommodation',\n" +
            "                 'مواقع السكن وغرفها وأسرّتها، وإسكان الموظفين ونقلهم وإخلاؤهم، والصيانة والتفتيش والشكاوى، ونسب الإشغال، وإخلاء من انتهت خدمته.',\n" +
            "                 'Accommodation sites, rooms and beds, housing, moving and vacating employees, maintenance, inspections and complaints, occupancy, and vacating employees whose service ended.',\n" +
            "                 'حتى 200 سرير', 'Up to 200 beds', 200, 300, 0, 'Starter', TRUE, 1),\n" +
            "                ('camp', 2, 'إدارة السكن والكامبات', 'Camp & Accommodation', NULL, NULL, 'من 201 إلى 1,000 سرير', '201 to 1,000 beds', 1000, 600, 0, 'Starter', TRUE, 2),\n" +
            "                ('camp', 3, 'إدارة السكن والكامبات', 'Camp & Accommodation', NULL, NULL, 'من 1,001 إلى 3,000 سرير', '1,001 to 3,000 beds', 3000, 1000, 0, 'Starter', TRUE, 3),\n" +
            "                ('camp', 4, 'إدارة السكن والكامبات', 'Camp & Accommodation', NULL, NULL, 'أكثر من 3,000 سرير — عرض خاص', 'More than 3,000 beds — custom offer', 0, 0, 0, 'Starter', TRUE, 4)\n" +
            "             ON CONFLICT (addon_key, tier_no) DO NOTHING",

            "INSERT INTO addon_catalog (addon_key, tier_no, name_ar, name_en, desc_ar, desc_en, tier_label_ar, tier_label_en,\n" +
            "                    max_users, price_qar, setup_fee_qar, min_plan, is_active, sort_order) VALUES\n" +
            "                ('ai', 1, 'الذكاء الاصطناعى', 'AI',\n" +
            "                 'مساعد ذكى يجيب عن أسئلة الإدارة عن الموظفين والحضور والإجازات والرواتب والمشاريع، وذكاء المشاريع: خطة العمالة المقترحة، وتوقّع التكلفة والعائد، وتحليل المشروع. الاشتراك بعدد المستخدمين، والدفع سنوى.',\n" +
            "                 'An AI assistant that answers management questions about employees, attendance, leave, payroll and projects, plus project intelligence: suggested manpower plan, cost and return forecast, and project analysis. Priced per user, billed annually.',\n" +
            "                 'مستخدم واحد', '1 user', 1, 1200, 0, 'Starter', TRUE, 1),\n" +
            "                ('ai', 2, 'الذكاء الاصطناعى', 'AI', NULL, NULL, 'مستخدمان', '2 users', 2, 2400, 0, 'Starter', TRUE, 2),\n" +
            "                ('ai', 3, 'الذكاء الاصطناعى', 'AI', NULL, NULL, '3 مستخدمين', '3 users', 3, 3600, 0, 'Starter', TRUE, 3),\n" +
            "                ('ai', 4, 'الذكاء الاصطناعى', 'AI', NULL, NULL, '5 مستخدمين', '5 users', 5, 6000, 0, 'Starter', TRUE, 4),\n" +
            "                ('ai', 5, 'الذكاء الاصطناعى', 'AI', NULL, NULL, '10 مستخدمين', '10 users', 10, 12000, 0, 'Starter', TRUE, 5),\n" +
            "                ('ai', 6, 'الذكاء الاصطناعى', 'AI', NULL, NULL, 'أكثر من 10 مستخدمين — باتفاق', 'More than 10 users — by agreement', 0, 0, 0, 'Starter', TRUE, 6)\n" +
            "             ON CONFLICT (addon_key, tier_no) DO NOTHING",

            "INSERT INTO addon_catalog (addon_key, tier_no, name_ar, name_en, desc_ar, desc_en, tier_label_ar, tier_label_en,\n" +
            "                    max_users, price_qar, setup_fee_qar, min_plan, is_active, sort_order) VALUES\n" +
            "                ('ixverention_hub', 1, 'مركز التكامل', 'Ixverention Hub',\n" +
            "                 'مفاتيح API لقراءة بيانات الموظفين والحضور والإجازات والرواتب والمشاريع بصلاحيات محددة، وإشعارات Webhook موقّعة فور تغيّر البيانات، وسجل الإرسال ودليل الربط للمطوّرين.',\n" +
            "                 'API keys to read employee, attendance, leave, payroll and project data with specific scopes, signed webhooks as soon as data changes, a delivery log and a developer guide.',\n" +
            "                 'اشتراك شهرى', 'Monthly subscription', 0, 750, 0, 'Starter', TRUE, 1)\n" +
            "             ON CONFLICT (addon_key, tier_no) DO NOTHING",
        };

        /// <summary>
        /// Starts at DateTime.MinValue, which is earlier than any real time.
        /// </summary>
        private static System.DateTime _throttleUntil = DateTime.MinValue;

        /// <summary>
        /// Entries take the form table.column and are matched ignoring case.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> KeepEarliestCols =
            new(System.StringComparer.OrdinalIgnoreCase) { "rep_clients.created_date" };

        /// <summary>
        /// These per-table caches, and the two that follow, are keyed ignoring case, so table names
        /// that differ only in case share one entry.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> _localColsCache =
            new(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Dictionary<string, int>> _colMaxLenCache =
            new(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, HashSet<string>> _localIntCols =
            new(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, HashSet<string>> _localDecCols =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Column names matched ignoring case, so a differently cased name such as Assigned_To
        /// still hits the set.
        /// </summary>
        private static readonly HashSet<string> NotDateColumns =
            new(StringComparer.OrdinalIgnoreCase)
            {
                "assigned_to", "salary_from", "salary_to", "reports_to", "delegated_to", "transferred_to",
                "escalate_to", "escalated_to", "received_from"
            };

        #region Table Definitions
        private static List<SyncEngine.SyncTableDef>? _syncTablesCache = null;
        #endregion

        /// <summary>Quoted PostgreSQL text literal, or a typed NULL for null/DBNull.</summary>
        private string PgTextOrNull(object o)
        {
            // Both null and DBNull give the typed NULL::text, so the result is always usable where
            // a text value is expected. Any other value is turned into a string and passed through
            // SafePg before it is quoted.
            if (o != null && o != DBNull.Value)
                return "'" + SafePg(o.ToString() ?? "") + "'";
            return "NULL::text";
        }

        /// <summary>PostgreSQL literal for a bool, date, time, number or text value.</summary>
        private string PgLiteral(object v)
        {
            // Arm order matters: DateTime and TimeSpan also implement IFormattable, so their arms
            // must come before the IFormattable arm or they would lose their fixed formats.
            // Numbers use the invariant culture, so 1234.5m gives '1234.5' whatever the machine's
            // locale. DateTimes keep only whole seconds. The TimeSpan pattern writes only the
            // hours component, so days are not written: 1.02:03:04 gives '02:03:04'. Null values
            // are handled by PgTextOrNull, not here.
            return v switch
            {
                bool b => b ? "'true'" : "'false'",
                DateTime d => "'" + d.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'",
                TimeSpan ts => $"'{ts:hh\\:mm\\:ss}'",
                IFormattable f => "'" + f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) + "'",
                _ => "'" + SafePg(v.ToString() ?? "") + "'"
            };
        }

        public async Task RepairTaskAssigneesOnceAsync()
        {
            // The method runs only when three things hold: the initial pull has finished, the
            // read-only gate is off, and the marker row is absent from sync_status. Once the
            // marker exists, every later call does nothing.
            if (!IsInitialPullPending() && !Work_Hub.Data.ReadOnlyGate.Enabled && RawDb.ExecuteScalar<int>("SELECT COUNT(*) FROM sync_status WHERE table_name = N'__repair_task_assignee_v1'") == 0)
            {
                (bool Success, List<Dictionary<string, string>> Data, string Error) repair = await ServerSyncHelper.QueryFromServerAsync(
                    $"SELECT code, project_id FROM project_tasks\n                    WHERE company_code = '{CompanyId}'\n                      AND COALESCE(TRIM(assigned_to), '') = ''\n                      AND COALESCE(is_deleted, false) = false", 2);
                // A failed server query leaves the marker unwritten, so the repair is tried again
                // on a later call.
                if (repair.Success && repair.Data != null)
                {
                    int rescued = 0;
                    // After the first pass sets _assigneeRepairQueued, a later call loops over an
                    // empty list. It queues nothing new but still drains the queue and can write
                    // the marker.
                    foreach (var t in _assigneeRepairQueued ? new List<Dictionary<string, string>>() : repair.Data)
                    {
                        // The method reads the values stored under f1 and f2 as the task code and
                        // the project id, trimming them and using empty strings when they are
                        // missing.
                        var code = (t.TryGetValue("f1", out var rawCode) ? rawCode : "")?.Trim() ?? "";
                        var pid = (t.TryGetValue("f2", out var rawPid) ? rawPid : "")?.Trim() ?? "";
                        if (code.Length == 0) continue;
                        // Looks for a local row with the same code and project that has a
                        // non-blank assignee. Ordering by ISNULL(is_deleted, 0) puts non-deleted
                        // rows first, and Id DESC then picks the newest of those.
                        var familyAssigned = RawDb.ExecuteScalar<string>(
                            "SELECT TOP 1 LTRIM(RTRIM(assigned_to)) FROM project_tasks\n                        WHERE code = N'" + SafeLocal(code) + "' AND project_id = N'" + SafeLocal(pid) + "'\n                          AND ISNULL(LTRIM(RTRIM(assigned_to)), N'') <> N''\n                        ORDER BY ISNULL(is_deleted, 0), Id DESC") ?? "";
                        if (familyAssigned.Length == 0) continue;
                        // The update carries code and project_id so the change can be matched to
                        // the server row, with the local assignee as the new value.
                        QueueRecurringChange("project_tasks", "UPDATE",
                            new Dictionary<string, object?> { ["code"] = code, ["project_id"] = pid, ["assigned_to"] = familyAssigned });
                        rescued++;
                    }
                    _assigneeRepairQueued = true;
                    // Keep pushing while the queue shrinks; a stalled queue leaves the
                    // repair unmarked so it is tried again later.
                    if (RawDb.ExecuteScalar<int>(
                        "SELECT COUNT(*) FROM local_change WHERE table_name = N'project_tasks' AND is_synced = '0'") > 0)
                    {
                        // The loop pushes at most 40 times. It gives up without writing the marker
                        // when the count stops shrinking after more than three tries. For example,
                        // if the counts read 5, 5, 5, 5, 5, the method returns on the fifth check
                        // after four pushes.
                        int last = int.MaxValue, tries = 0;
                        while (tries < 40)
                        {
                            // The count covers every unsynced project_tasks change, not only the
                            // ones this repair queued.
                            int now = RawDb.ExecuteScalar<int>(
                                "SELECT COUNT(*) FROM local_change WHERE table_name = N'project_tasks' AND is_synced = '0'");
                            if (now == 0) break;
                            // Returning here skips the watermark reset and the marker, which
                            // leaves the repair pending for a later call.
                            if (now >= last && tries > 3) return;
                            last = now;
                            await PushLocalChanges();
                            tries++;
                        }
                        // The queue can still hold changes after the 40 tries are used up. In that
                        // case the method again leaves the repair unmarked.
                        if (RawDb.ExecuteScalar<int>("SELECT COUNT(*) FROM local_change WHERE table_name = N'project_tasks' AND is_synced = '0'") > 0)
                            return;
                        // The log line is written only when a push was needed and the queue then
                        // emptied.
                        LogSync("TaskAssigneeRepair", $"رُفع مسؤول {rescued} مهمة كان فارغاً على السيرفر", "INFO");
                    }
                    // The reset happens before the marker is written, and the INSERT runs only if
                    // the marker is absent, so a second caller cannot add a duplicate row.
                    ResetPullWatermark("project_tasks");
                    RawDb.ExecuteNonQuery("\nIF NOT EXISTS (SELECT 1 FROM sync_status WHERE table_name = N'__repair_task_assignee_v1')\n    INSERT INTO sync_status (table_name, last_sync_at, last_server_timestamp, rows_synced)\n    VALUES (N'__repair_task_assignee_v1', GETDATE(), '', 0)");
                }
            }
        }

        /// <summary>
        /// Holds a migration run's target server, a flag for including the master database, an
        /// optional log callback, an error list and counters for total, succeeded and failed
        /// statements.
        /// </summary>
        public sealed class MigrationReport
        {
            public string Server = "";
            public bool IncludeMaster;
            public System.Action<string>? Log;
            public readonly List<string> Errors = new();
            public int Total, Ok, Failed;
            public bool ServerReached, MasterReached;
        }

        public class SyncTableDef
        {
            public string[] ServerColumns { get; set; }
            public string[] LocalColumns { get; set; }
            public string[] KeyColumns { get; set; }

            /// <summary>
            /// The parameter names differ from the properties they fill: SharedColumns goes to
            /// ServerColumns, InsertOnlyColumns to LocalColumns, and LogicalKey to KeyColumns. The
            /// arrays are stored as references, not copied.
            /// </summary>
            public SyncTableDef(string tableName, string[] SharedColumns, string[] InsertOnlyColumns, string[] LogicalKey)
            {
                TableName = tableName;
                ServerColumns = SharedColumns;
                LocalColumns = InsertOnlyColumns;
                KeyColumns = LogicalKey;
            }

            public string TableName { get; set; }
        }
    }

    public static class TenderFormula
    {
        /// <summary>
        /// The invariant culture keeps '.' as the decimal point when parsing, so the result does
        /// not depend on the user's locale.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>Converts Arabic digits and separators/operators so a formula typed with an Arabic keyboard still computes.</summary>
        public static string Normalize(string t)
        {
            // Null, empty and whitespace-only input all give "", which IsFormula and TryEval treat
            // as "not a formula" and null.
            if (string.IsNullOrWhiteSpace(t)) return "";
            var sb = new System.Text.StringBuilder();
            // Example: "=١٬٢٥٠٫٥ × ٢" becomes "1250.5*2". The ٬ is dropped, ٫ becomes '.', ×
            // becomes '*', spaces are removed and the leading '=' is stripped. Because ',' is
            // dropped too, "1,5" reads as 15. Because any x or X becomes '*', letters in plain
            // text also change.
            foreach (char ch in t.Trim())
            {
                if (ch >= '٠' && ch <= '٩') sb.Append((char)('0' + (ch - '٠')));   // ٠-٩ Arabic-Indic
                else if (ch >= '۰' && ch <= '۹') sb.Append((char)('0' + (ch - '۰'))); // ۰-۹ Arabic decimal (Eastern Arabic-Indic)
                else if (ch == '٫') sb.Append('.');                                     // ٫ Arabic decimal separator
                else if (ch == '٬' || ch == ',') continue;                               // ٬ or , — thousands separators are dropped
                else if (ch == '×' || ch == 'x' || ch == 'X') sb.Append('*');
                else if (ch == '÷') sb.Append('/');
                else if (!char.IsWhiteSpace(ch)) sb.Append(ch);
            }

            // The input was trimmed first, so the '=' check sees the first visible character. Only
            // one leading '=' is removed.
            var s = sb.ToString();
            return s.StartsWith("=") ? s.Substring(1) : s;
        }

        /// <summary>True only when the cell is an actual expression, a bare number or a name stays text.</summary>
        public static bool IsFormula(string t)
        {
            // The scan starts at index 1, so a leading sign alone does not count: "-12" gives
            // false, "3*4" gives true and "(7)" gives true. Any text with an operator after its
            // first character also gives true, for example "a-b".
            var s = Normalize(t);
            if (s.Length == 0) return false;
            for (int i = 1; i < s.Length; i++) if ("+-*/()".IndexOf(s[i]) >= 0) return true;
            return s[0] == '(';
        }

        /// <summary>Evaluates arithmetic with + - * / ( ), unary minus, and decimals.</summary>
        /// <returns>null when the text isn't numeric and isn't a formula, or hasve a division by zero</returns>
        public static decimal? TryEval(string t)
        {
            var s = Normalize(t);
            if (s.Length == 0) return null;
            // Plain numbers are parsed directly with NumberStyles.Float, which also accepts a sign
            // and an exponent. So "1e3" gives 1000 even though the parser below has no exponent
            // support.
            if (decimal.TryParse(s, System.Globalization.NumberStyles.Float, Inv, out var plain)) return plain;
            try
            {
                int p = 0;
                // The whole string must be consumed. In "2)3" the parse stops at ')' and returns
                // null. The catch turns a FormatException, a DivideByZeroException or a decimal
                // OverflowException into null.
                var v = Expr(s, ref p);
                return p == s.Length ? v : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Applies + and - from left to right over Term results, giving them lower precedence than
        /// * and /. "10-4-3" gives 3, and "2+3*4" gives 14 because Term returns 12 for "3*4" before
        /// the '+' is applied.
        /// </summary>
        private static decimal Expr(string s, ref int p)
        {
            decimal v = Term(s, ref p);
            while (p < s.Length && (s[p] == '+' || s[p] == '-'))
            {
                char op = s[p++];
                var r = Term(s, ref p);
                v = op == '+' ? v + r : v - r;
            }
            return v;
        }

        /// <summary>
        /// Applies * and / from left to right over Factor results. The explicit zero check throws
        /// so that "1/0" reaches TryEval's catch and gives null.
        /// </summary>
        private static decimal Term(string s, ref int p)
        {
            decimal v = Factor(s, ref p);
            while (p < s.Length && (s[p] == '*' || s[p] == '/'))
            {
                char op = s[p++];
                var r = Factor(s, ref p);
                if (op == '*') v *= r;
                else
                {
                    if (r == 0) throw new DivideByZeroException();
                    v /= r;
                }
            }
            return v;
        }

        private static decimal Factor(string s, ref int p)
        {
            // A unary sign recurses into Factor, so signs can stack: "--2" gives 2 and "-(1+2)"
            // gives -3.
            if (p < s.Length && s[p] == '-') { p++; return -Factor(s, ref p); }
            if (p < s.Length && s[p] == '+') { p++; return Factor(s, ref p); }
            if (p < s.Length && s[p] == '(')
            {
                p++;
                var v = Expr(s, ref p);
                // A missing closing parenthesis, as in "(1+2", throws here and TryEval returns
                // null.
                if (p >= s.Length || s[p] != ')') throw new FormatException();
                p++;
                return v;
            }
            // Digits and dots are collected as a single token, so "1.2.3" reaches decimal.Parse
            // and throws. An operator with no number after it, as in "2+", fails at the start == p
            // check.
            int start = p;
            while (p < s.Length && (char.IsDigit(s[p]) || s[p] == '.')) p++;
            if (start == p) throw new FormatException();
            return decimal.Parse(s.Substring(start, p - start), System.Globalization.NumberStyles.Float, Inv);
        }
    }

    /// <summary>One BOQ line as it sits on the sheet, kept RAW.</summary>
    public sealed class TenderLine
    {
        public int Row;

        public int SectionNo;

        public string Section = "";
        public string LineRef = "";
        public string Drawing = "";
        public string Desc = "";
        public string Spec = "";
        public string Unit = "";

        public decimal Qty;
        public decimal Rate;
        public decimal Total;
        public decimal EstCost;

        public string RateFormula = "";

        public bool LumpSum;
    }

    /// <summary>One BOQ workbook: its lines plus the sheet's own totals.</summary>
    public sealed class TenderSheet
    {
        public string Title = "";
        public string TenderNo = "";

        public string SheetName = "";
        public List<TenderLine> Lines = new List<TenderLine>();
        /// <summary>
        /// The total is recomputed on each read from the lines' Total values, and is 0 when there
        /// are no lines. It is kept separate from SheetTotal and SheetNet, which can stay null.
        /// </summary>
        public decimal ItemsTotal => Lines.Sum(l => l.Total);

        public decimal? SheetTotal, SheetNet;
        public decimal Discount;
        public List<int> MissingRows = new List<int>();
        public List<string> Warnings = new List<string>();
    }
}
