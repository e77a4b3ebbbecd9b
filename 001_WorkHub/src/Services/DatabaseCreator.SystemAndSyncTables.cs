/*
 * Creates and migrates the SQL Server tables for company details, settings, notifications,
 * printing, backups, branding and the sync bookkeeping, on a connection the caller supplies
 * already open. Each Create method builds a T-SQL batch guarded by an existence check against
 * sysobjects (xtype 'U' means user table), so it can run again on a database that already has the
 * table. Some methods send further batches after the table batch to add missing columns, seed
 * default rows or create indexes; those batches name the table, so they must run after it. Every
 * batch goes through the private ExecuteNonQuery helper, which ignores only SQL error 2714 and
 * rethrows anything else. The static TableExists, IndexExists and DropTable helpers query or
 * change the catalog directly.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;

namespace Work_Hub.Services
{
    /// <summary>
    /// إنشاء الجداول الجديدة في قاعدة البيانات
    /// ⚠️ لا يحذف أي جدول قائم — CREATE TABLE IF NOT EXISTS + ALTER TABLE فقط
    /// </summary>
    public partial class DatabaseCreator
    {
        // ============================================================
        // SECTION 1: COMPANY & SYSTEM
        // ============================================================

        private void Createcompany_infoTable(SqlConnection conn)
        {
            // company_info allows one row per company_code through the unique constraint, and Id
            // is the identity key. The storage_url block after END runs in the same batch every
            // time: on a table just created here the column already exists and nothing happens,
            // while an older table without it gets the column added as nullable. Column defaults
            // such as 'QAR' or 50 apply only to inserts that leave the column out.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='company_info' AND xtype='U')
BEGIN
    CREATE TABLE company_info (
        company_code SMALLINT NOT NULL,
        company_name_ar NVARCHAR(200) NOT NULL,
        company_name_en NVARCHAR(200),
        trade_name_ar NVARCHAR(200),
        trade_name_en NVARCHAR(200),
        
        cr_number NVARCHAR(30),
        tax_number NVARCHAR(30),
        establishment_id NVARCHAR(30),
        mol_number NVARCHAR(30),
        license_number NVARCHAR(30),
        industry NVARCHAR(50),
        
        country NVARCHAR(50),
        city NVARCHAR(50),
        address NVARCHAR(500),
        po_box NVARCHAR(20),
        postal_code NVARCHAR(10),
        phone NVARCHAR(20),
        phone2 NVARCHAR(20),
        fax NVARCHAR(20),
        email NVARCHAR(100),
        website NVARCHAR(200),
        
        currency_code NVARCHAR(5) DEFAULT 'QAR',
        fiscal_year_start SMALLINT DEFAULT 1,
        
        timezone NVARCHAR(50) DEFAULT 'Arab Standard Time',
        weekend_days NVARCHAR(30) DEFAULT 'Friday,Saturday',
        date_format NVARCHAR(20) DEFAULT 'dd/MM/yyyy',
        system_language NVARCHAR(5) DEFAULT 'ar',
        
        subscription_plan NVARCHAR(20) DEFAULT 'Basic',
        max_employees INT DEFAULT 50,
        max_users INT DEFAULT 10,
        subscription_end DATE,
        
        logo_path NVARCHAR(500),
        primary_color NVARCHAR(10) DEFAULT '#1976D2',
        
        is_active BIT DEFAULT 1,
        
        last_sync_date DATETIME,
        sync_status NVARCHAR(20),
        server_url NVARCHAR(200),
        storage_url NVARCHAR(200),

        created_date DATETIME DEFAULT GETDATE(),
        modified_by INT,
        modified_date DATETIME,
        Iding INT,
        pc_nm NVARCHAR(35),
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
        
        CONSTRAINT company_info_code_unique UNIQUE (company_code)
    )
END
-- ✅ Migration للـ DBs القديمة اللى اتعملت قبل ما يبقى فى storage_url
IF NOT EXISTS (
    SELECT 1 FROM sys.columns
    WHERE Name = N'storage_url' AND Object_ID = Object_ID(N'company_info'))
BEGIN
    ALTER TABLE company_info ADD storage_url NVARCHAR(200) NULL
END";
            // One round trip runs both the CREATE and the storage_url migration, so an existing
            // table skips the CREATE but still gets the column check.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// system_settings stores key/value pairs per company, with the unique constraint on
        /// (setting_key, company_id). SQL Server treats NULLs as equal in a unique constraint, so
        /// only one row per key can have a NULL company_id.
        /// </summary>
        private void CreateSystemSettingsTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='system_settings' AND xtype='U')
        BEGIN
            CREATE TABLE system_settings (
                setting_key NVARCHAR(100),
                setting_value NVARCHAR(500),
                setting_type NVARCHAR(20),
                category NVARCHAR(50),
                description_en NVARCHAR(200),
                description_ar NVARCHAR(200),
                is_editable BIT DEFAULT 1,
                company_id INT,
                modified_by INT,
                modified_date DATETIME,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                CONSTRAINT setting_key_unique UNIQUE (setting_key, company_id)
            )
        END";
            // This method only creates the table and adds no columns afterwards, so a table that
            // already exists keeps whatever columns it has.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// email_settings holds the SMTP host, port, SSL flag, sender identity and login. The table
        /// encrypts nothing itself; password_encrypted stores whatever text up to 256 characters
        /// the writer supplies.
        /// </summary>
        private void CreateEmailSettingsTable(SqlConnection conn)
        {
            // No unique constraint is declared, so more than one row per company_id can exist.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='email_settings' AND xtype='U')
        BEGIN
            CREATE TABLE email_settings (
                smtp_host NVARCHAR(100),
                smtp_port SMALLINT,
                use_ssl BIT DEFAULT 1,
                sender_email NVARCHAR(100),
                sender_name NVARCHAR(100),
                username NVARCHAR(100),
                password_encrypted NVARCHAR(256),
                is_active BIT DEFAULT 1,
                company_id INT,
                modified_by INT,
                modified_date DATETIME,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// notification_settings has one row per event type with a flag for each delivery channel.
        /// New rows default to email, push and in-app on, and SMS off.
        /// </summary>
        private void CreateNotificationSettingsTable(SqlConnection conn)
        {
            // template_body is NVARCHAR(MAX), so message bodies have no length limit, while the
            // subject is limited to 200 characters.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='notification_settings' AND xtype='U')
        BEGIN
            CREATE TABLE notification_settings (
                event_type NVARCHAR(50),
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                notify_email BIT DEFAULT 1,
                notify_push BIT DEFAULT 1,
                notify_sms BIT DEFAULT 0,
                notify_inapp BIT DEFAULT 1,
                template_subject NVARCHAR(200),
                template_body NVARCHAR(MAX),
                is_active BIT DEFAULT 1,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        // NOTIFICATIONS COLUMNS MIGRATION
        // ============================================================

        private void CreateNotificationsTable(SqlConnection conn)
        {
            // Three batches run in order: create the table, add any columns an older table lacks,
            // then create the indexes. The index batch names user_id, emp_code and is_read, so it
            // has to come after the other two.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='notifications' AND xtype='U')
        BEGIN
            CREATE TABLE notifications (
                user_id INT,
                emp_code NVARCHAR(20),
                title NVARCHAR(200),
                message NVARCHAR(500),
                notification_type NVARCHAR(30),
                module NVARCHAR(30),
                reference_id INT,
                reference_type NVARCHAR(50),
                is_read BIT DEFAULT 0,
                read_date DATETIME,
                is_sent BIT DEFAULT 0,
                sent_date DATETIME,
                created_date DATETIME DEFAULT GETDATE(),
                created_by INT,
                is_deleted BIT DEFAULT 0,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);

            // إضافة الأعمدة الناقصة في الجدول القائم (server قديم / local قديم)
            sql = @"
        IF COL_LENGTH('notifications', 'emp_code') IS NULL
            ALTER TABLE notifications ADD emp_code NVARCHAR(20) NULL;
        IF COL_LENGTH('notifications', 'title') IS NULL
            ALTER TABLE notifications ADD title NVARCHAR(200) NULL;
        IF COL_LENGTH('notifications', 'message') IS NULL
            ALTER TABLE notifications ADD message NVARCHAR(500) NULL;
        IF COL_LENGTH('notifications', 'notification_type') IS NULL
            ALTER TABLE notifications ADD notification_type NVARCHAR(30) NULL;
        IF COL_LENGTH('notifications', 'module') IS NULL
            ALTER TABLE notifications ADD module NVARCHAR(30) NULL;
        IF COL_LENGTH('notifications', 'reference_id') IS NULL
            ALTER TABLE notifications ADD reference_id INT NULL;
        IF COL_LENGTH('notifications', 'reference_type') IS NULL
            ALTER TABLE notifications ADD reference_type NVARCHAR(50) NULL;
        IF COL_LENGTH('notifications', 'is_read') IS NULL
            ALTER TABLE notifications ADD is_read BIT DEFAULT 0;
        IF COL_LENGTH('notifications', 'created_date') IS NULL
            ALTER TABLE notifications ADD created_date DATETIME DEFAULT GETDATE();
        IF COL_LENGTH('notifications', 'created_by') IS NULL
            ALTER TABLE notifications ADD created_by INT NULL;
        IF COL_LENGTH('notifications', 'is_deleted') IS NULL
            ALTER TABLE notifications ADD is_deleted BIT DEFAULT 0;
        IF COL_LENGTH('notifications', 'company_id') IS NULL
            ALTER TABLE notifications ADD company_id INT NULL;
        IF COL_LENGTH('notifications', 'Iding') IS NULL
            ALTER TABLE notifications ADD Iding INT NULL;
        IF COL_LENGTH('notifications', 'pc_nm') IS NULL
            ALTER TABLE notifications ADD pc_nm NVARCHAR(35) NULL;";
            // Each COL_LENGTH check adds one column only when it is absent, so running this again
            // changes nothing. The ADDs with a DEFAULT have no WITH VALUES, so rows already in the
            // table get NULL in is_read, created_date and is_deleted, and only later inserts get 0
            // or GETDATE().
            ExecuteNonQuery(conn, sql);

            // الفهرسة للـ polling السريع
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_notif_user' AND object_id = OBJECT_ID('notifications'))
            CREATE NONCLUSTERED INDEX IX_notif_user ON notifications(user_id, is_read);
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_notif_emp' AND object_id = OBJECT_ID('notifications'))
            CREATE NONCLUSTERED INDEX IX_notif_emp ON notifications(emp_code, is_read);";
            // The two indexes serve unread lookups by (user_id, is_read) and by (emp_code,
            // is_read). Each one is created only if no index of that name exists on notifications.
            ExecuteNonQuery(conn, sql);
        }

        private void CreatePrintSettingsTable(SqlConnection conn)
        {
            // print_settings has one layout row per report name. The defaults are A4 portrait with
            // logo, header and footer shown and margins of 20 top and bottom and 15 left and
            // right, stored as SMALLINT.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='print_settings' AND xtype='U')
        BEGIN
            CREATE TABLE print_settings (
                report_name NVARCHAR(100),
                paper_size NVARCHAR(10) DEFAULT 'A4',
                orientation NVARCHAR(10) DEFAULT 'Portrait',
                show_logo BIT DEFAULT 1,
                show_header BIT DEFAULT 1,
                show_footer BIT DEFAULT 1,
                header_text NVARCHAR(300),
                footer_text NVARCHAR(300),
                margin_top SMALLINT DEFAULT 20,
                margin_bottom SMALLINT DEFAULT 20,
                margin_left SMALLINT DEFAULT 15,
                margin_right SMALLINT DEFAULT 15,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // This method only creates the table, so changes to the column list reach existing
            // databases only through a separate ALTER.
            ExecuteNonQuery(conn, sql);
        }

        private void CreateBackupLogTable(SqlConnection conn)
        {
            // backup_log records one row per backup run. file_size_mb is DECIMAL(10,2), which
            // holds values up to 99,999,999.99, and backup_date defaults to the insert time.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='backup_log' AND xtype='U')
        BEGIN
            CREATE TABLE backup_log (
                backup_date DATETIME DEFAULT GETDATE(),
                backup_type NVARCHAR(20),
                backup_path NVARCHAR(500),
                file_size_mb DECIMAL(10,2),
                status NVARCHAR(20),
                duration_seconds INT,
                error_message NVARCHAR(500),
                created_by INT,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        private void Createcompany_brandingTable(SqlConnection conn)
        {
            // Here a single CREATE TABLE follows the IF directly, so no BEGIN/END is needed. Id is
            // a plain PRIMARY KEY, which SQL Server makes clustered by default. This table has no
            // Iding or pc_nm columns. The logo can be stored as a path, as bytes in logo_data, or
            // both. updated_date gets GETDATE() only on insert; an UPDATE changes it only if it
            // sets the column.
            string sql = @"
                IF NOT EXISTS (SELECT * FROM sysobjects WHERE name = 'company_branding' AND xtype = 'U')
                CREATE TABLE company_branding (
                    Id              INT IDENTITY(1,1) PRIMARY KEY,
                    company_id      INT NOT NULL DEFAULT 0,
                    line_ar1        NVARCHAR(200) NULL,
                    line_ar2        NVARCHAR(200) NULL,
                    line_ar3        NVARCHAR(200) NULL,
                    line_ar4        NVARCHAR(200) NULL,
                    line_en1        NVARCHAR(200) NULL,
                    line_en2        NVARCHAR(200) NULL,
                    line_en3        NVARCHAR(200) NULL,
                    line_en4        NVARCHAR(200) NULL,
                    line_footer     NVARCHAR(300) NULL,
                    logo_path       NVARCHAR(500) NULL,
                    logo_data       VARBINARY(MAX) NULL,
                    created_date    DATETIME DEFAULT GETDATE(),
                    updated_date    DATETIME DEFAULT GETDATE()
                )";
            ExecuteNonQuery(conn, sql);
        }
        private void CreateBackupScheduleTable(SqlConnection conn)
        {
            // backup_schedule stores each schedule as a frequency text plus day_of_week or
            // day_of_month and a TIME of day. retention_days defaults to 30, and last_run and
            // next_run are left for the writer to fill in.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='backup_schedule' AND xtype='U')
        BEGIN
            CREATE TABLE backup_schedule (
                schedule_name NVARCHAR(100),
                backup_type NVARCHAR(20),
                frequency NVARCHAR(20),
                run_time TIME,
                day_of_week SMALLINT,
                day_of_month SMALLINT,
                retention_days SMALLINT DEFAULT 30,
                backup_path NVARCHAR(500),
                is_active BIT DEFAULT 1,
                last_run DATETIME,
                next_run DATETIME,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// local_change is the journal of local edits. Each row names a table, a record id and an
        /// action, holds old and new snapshots as NVARCHAR(MAX) text, and carries is_synced as the
        /// text '0' or '1' along with a retry counter and the last sync_error.
        /// </summary>
        private void CreateLocalChangeTable(SqlConnection conn)
        {
            // The block after END widens sync_error on older tables. In sys.columns max_length is
            // -1 for MAX types, so any other length, for example 510 bytes for NVARCHAR(255),
            // triggers ALTER COLUMN to NVARCHAR(MAX). Existing text keeps its value because the
            // column only gets wider.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='local_change' AND xtype='U')
        BEGIN
            CREATE TABLE local_change (
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                table_name NVARCHAR(50) NOT NULL,
                record_id INT NOT NULL,
                action_type NVARCHAR(10) NOT NULL,
                change_date DATETIME NOT NULL DEFAULT GETDATE(),
                old_data NVARCHAR(MAX),
                new_data NVARCHAR(MAX),
                is_synced NVARCHAR(1) DEFAULT '0',
                sync_date DATETIME,
                -- ✅ NVARCHAR(MAX) عشان PG errors بتاع multi-action sync بتعدى 255 بسهولة
                sync_error NVARCHAR(MAX),
                retry_count SMALLINT DEFAULT 0,
                user_code SMALLINT,
                pc_nm NVARCHAR(35),
                Iding INT
            )
        END
        -- ✅ Migration للـ DBs الموجودة: لو الـ column نوعه قديم NVARCHAR(255)، كبّره
        IF EXISTS (
            SELECT 1 FROM sys.columns
            WHERE Name = N'sync_error'
              AND Object_ID = Object_ID(N'local_change')
              AND max_length <> -1  -- max_length = -1 يعنى NVARCHAR(MAX)
        )
            ALTER TABLE local_change ALTER COLUMN sync_error NVARCHAR(MAX) NULL;";
            ExecuteNonQuery(conn, sql);

            // The four indexes cover scans for unsynced rows (is_synced), lookups by table,
            // ordering by change_date, and finding every change to one record by (table_name,
            // record_id). Each is created only if its name is not already on local_change.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_local_change_synced' AND object_id = OBJECT_ID('local_change'))
            CREATE NONCLUSTERED INDEX IX_local_change_synced ON local_change(is_synced);
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_local_change_table' AND object_id = OBJECT_ID('local_change'))
            CREATE NONCLUSTERED INDEX IX_local_change_table ON local_change(table_name);
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_local_change_date' AND object_id = OBJECT_ID('local_change'))
            CREATE NONCLUSTERED INDEX IX_local_change_date ON local_change(change_date);
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_local_change_record' AND object_id = OBJECT_ID('local_change'))
            CREATE NONCLUSTERED INDEX IX_local_change_record ON local_change(table_name, record_id);";
            ExecuteNonQuery(conn, sql);
        }

        private void CreateSyncLogTable(SqlConnection conn)
        {
            // sync_log has one row per sync run. sync_start is the only required value, and the
            // three counters start at 0 so a run can be inserted before any totals are known.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sync_log' AND xtype='U')
        BEGIN
            CREATE TABLE sync_log (
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                sync_start DATETIME NOT NULL,
                sync_end DATETIME,
                sync_type NVARCHAR(20),
                direction NVARCHAR(10),
                status NVARCHAR(20),
                total_records INT DEFAULT 0,
                success_count INT DEFAULT 0,
                error_count INT DEFAULT 0,
                error_message NVARCHAR(500),
                server_name NVARCHAR(100),
                database_name NVARCHAR(50),
                user_code SMALLINT,
                pc_nm NVARCHAR(35),
                Iding INT
            )
        END";
            ExecuteNonQuery(conn, sql);

            // These indexes support listing runs by start time and filtering by status.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_sync_log_date' AND object_id = OBJECT_ID('sync_log'))
            CREATE NONCLUSTERED INDEX IX_sync_log_date ON sync_log(sync_start);
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_sync_log_status' AND object_id = OBJECT_ID('sync_log'))
            CREATE NONCLUSTERED INDEX IX_sync_log_status ON sync_log(status);";
            ExecuteNonQuery(conn, sql);
        }

        private void CreateSyncConfigTable(SqlConnection conn)
        {
            // sync_config is a key/value table in which config_key is unique, so each setting
            // appears at most once. is_active is the text '1' or '0' rather than a BIT.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sync_config' AND xtype='U')
        BEGIN
            CREATE TABLE sync_config (
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                config_key NVARCHAR(50) NOT NULL,
                config_value NVARCHAR(255),
                description NVARCHAR(100),
                is_active NVARCHAR(1) DEFAULT '1',
                last_updated DATETIME DEFAULT GETDATE(),
                user_code SMALLINT,
                pc_nm NVARCHAR(35),
                Iding INT,
                CONSTRAINT sync_config_unique UNIQUE (config_key)
            )
        END";
            // The table batch runs first so that the seed batch below has a table to read and
            // insert into.
            ExecuteNonQuery(conn, sql);

            // إدراج الإعدادات الافتراضية
            sql = @"
        IF NOT EXISTS (SELECT * FROM sync_config WHERE config_key = 'SYNC_ENABLED')
        BEGIN
            INSERT INTO sync_config (config_key, config_value, description) VALUES 
            ('SYNC_ENABLED', '0', 'Enable/Disable Sync'),
            ('SYNC_SERVER', '', 'Remote Server Address'),
            ('SYNC_DATABASE', '', 'Remote Database Name'),
            ('SYNC_USER', '', 'Remote Database User'),
            ('SYNC_PASS', '', 'Remote Database Password'),
            ('SYNC_INTERVAL', '30', 'Sync Interval in Minutes'),
            ('SYNC_AUTO', '0', 'Auto Sync Enabled'),
            ('LAST_SYNC_DATE', '', 'Last Successful Sync Date'),
            ('SYNC_TABLES', '', 'Tables to Sync (comma separated)')
        END";
            // The seed checks only for SYNC_ENABLED. If that key exists, none of the nine rows are
            // inserted even when others are absent. All nine go in through one INSERT, so a
            // duplicate config_key on any row raises a unique-key error (2627, not 2714), which
            // ExecuteNonQuery rethrows.
            ExecuteNonQuery(conn, sql);
        }

        private void CreateSyncDevicesTable(SqlConnection conn)
        {
            // sync_devices registers each device once through the unique device_id. is_active and
            // is_master are '0'/'1' text flags, and register_date defaults to the insert time.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sync_devices' AND xtype='U')
        BEGIN
            CREATE TABLE sync_devices (
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                device_id NVARCHAR(50) NOT NULL,
                device_name NVARCHAR(100),
                device_type NVARCHAR(20),
                ip_address NVARCHAR(20),
                mac_address NVARCHAR(20),
                is_active NVARCHAR(1) DEFAULT '1',
                is_master NVARCHAR(1) DEFAULT '0',
                last_sync DATETIME,
                register_date DATETIME DEFAULT GETDATE(),
                user_code SMALLINT,
                pc_nm NVARCHAR(35),
                Iding INT,
                CONSTRAINT sync_devices_unique UNIQUE (device_id)
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        private void CreateSyncConflictTable(SqlConnection conn)
        {
            // sync_conflict stores the local and remote versions of one record side by side.
            // resolved is the text '0' until resolution, resolved_date and resolved_by are filled
            // in.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sync_conflict' AND xtype='U')
        BEGIN
            CREATE TABLE sync_conflict (
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                table_name NVARCHAR(50) NOT NULL,
                record_id INT NOT NULL,
                local_data NVARCHAR(MAX),
                remote_data NVARCHAR(MAX),
                conflict_date DATETIME DEFAULT GETDATE(),
                resolved NVARCHAR(1) DEFAULT '0',
                resolution NVARCHAR(20),
                resolved_date DATETIME,
                resolved_by SMALLINT,
                user_code SMALLINT,
                pc_nm NVARCHAR(35),
                Iding INT
            )
        END";
            ExecuteNonQuery(conn, sql);

            // Indexing resolved makes it cheap to find the conflicts still marked '0'.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_sync_conflict_resolved' AND object_id = OBJECT_ID('sync_conflict'))
            CREATE NONCLUSTERED INDEX IX_sync_conflict_resolved ON sync_conflict(resolved);";
            ExecuteNonQuery(conn, sql);
        }

        private void CreateSyncStatusTable(SqlConnection conn)
        {
            // sync_status keeps one row per synced table through the unique table_name, with the
            // last server timestamp stored as NVARCHAR(50) text and a running rows_synced count.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sync_status' AND xtype='U')
BEGIN
    CREATE TABLE sync_status (
        table_name NVARCHAR(100) NOT NULL,
        last_sync_at DATETIME DEFAULT GETDATE(),
        last_server_timestamp NVARCHAR(50),
        rows_synced INT DEFAULT 0,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
        CONSTRAINT sync_status_table_unique UNIQUE (table_name)
    )
END";
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        // HELPER METHODS
        // ============================================================

        private void ExecuteNonQuery(SqlConnection conn, string sql)
        {
            // Error 2714 is SQL Server's "an object with this name already exists", for example
            // when another connection creates the table between the IF NOT EXISTS check and the
            // CREATE. The exception filter lets only that number through silently.
            try
            {
                // A new command is made for each batch and disposed when the using block ends. No
                // transaction is attached, so each statement commits on its own, and statements
                // that finished before an error in the same batch stay applied.
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    // The command keeps the SqlCommand default timeout of 30 seconds, which also
                    // limits the ALTER and CREATE INDEX statements on large tables.
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlException ex) when (ex.Number == 2714) // Object already exists
            {
                // الجدول موجود بالفعل - نتجاهل الخطأ
            }
            catch (Exception)
            {
                // Every other failure, including a SqlException with a different Number, goes back
                // to the caller with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// TableExists counts user tables whose name matches exactly. Passing the name as a
        /// parameter keeps it out of the SQL text.
        /// </summary>
        public static bool TableExists(SqlConnection conn, string tableName)
        {
            using (SqlCommand cmd = new SqlCommand(
                "SELECT COUNT(*) FROM sysobjects WHERE name=@tableName AND xtype='U'", conn))
            {
                // A null name is sent as DBNull. The comparison name = NULL matches nothing, so
                // the method returns false.
                cmd.Parameters.AddWithValue("@tableName", (object)tableName ?? DBNull.Value);
                // COUNT(*) always returns one integer, so ExecuteScalar is never null here, and
                // any count above zero means the table exists.
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Index names only have to be unique within a table, so the lookup is scoped by OBJECT_ID
        /// of the table. If the table is missing or tableName is null, OBJECT_ID yields NULL,
        /// nothing matches, and the result is false.
        /// </summary>
        public static bool IndexExists(SqlConnection conn, string indexName, string tableName)
        {
            using (SqlCommand cmd = new SqlCommand(
                "SELECT COUNT(*) FROM sys.indexes WHERE name=@indexName AND object_id = OBJECT_ID(@tableName)", conn))
            {
                cmd.Parameters.AddWithValue("@indexName", (object)indexName ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@tableName", (object)tableName ?? DBNull.Value);
                // Any count above zero means the named index exists on that table.
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// The name is used twice. It is passed as a parameter for the existence check and also
        /// inserted into the DROP text as a bracketed identifier, because an identifier cannot be a
        /// parameter. Doubling each ] keeps the bracket quoting intact; for example, a]b becomes
        /// [a]]b]. A null name becomes empty text inside the brackets.
        /// </summary>
        public static void DropTable(SqlConnection conn, string tableName)
        {
            // ⚠️ استخدام بحذر - يمسح الجدول
            string quotedName = "[" + (tableName ?? "").Replace("]", "]]") + "]";
            // DROP runs only when a user table with that exact name exists, so a missing table
            // causes no error. A drop removes the table's rows and indexes along with it.
            using (SqlCommand cmd = new SqlCommand(
                "IF EXISTS (SELECT * FROM sysobjects WHERE name=@tableName AND xtype='U') DROP TABLE " + quotedName, conn))
            {
                cmd.Parameters.AddWithValue("@tableName", (object)tableName ?? DBNull.Value);
                // Nothing is caught here, so any error from the drop, such as the table being
                // referenced by a foreign key, goes straight to the caller.
                cmd.ExecuteNonQuery();
            }
        }
    }
}
