/*
 * Creates the database tables and brings older layouts up to date, by sending T-SQL batches over
 * the given open SqlConnection through ExecuteNonQuery. Each method first checks whether a user
 * table of that name exists and creates it only if not; several then run follow-up batches that
 * add columns or indexes missing from databases built earlier. Because every batch checks first,
 * calling the methods again on the same database keeps existing tables and data and only fills
 * gaps. Every table ends with Iding, pc_nm and an identity Id clustered primary key, and all but
 * company_profile carry company_id. The follow-up batch in CreateAttendancePresenceGapTable also
 * alters emp_presence_state, so CreateEmpPresenceStateTable must run before it.
 */
using System.Data.SqlClient;
using System.Windows;
using Work_Hub.Services;

namespace Work_Hub.Services
{
    /// <summary>
    /// مسؤول عن إنشاء وتحديث هيكل قاعدة البيانات
    /// </summary>
    public partial class DatabaseCreator
    {
        /// <summary>
        /// Creates attendance_liveness_job, one settings row per job title, only when no user table
        /// of that name exists. Its two indexes sit inside the same BEGIN block, so they are built
        /// only together with a new table; an existing table is left untouched, and no follow-up
        /// batch adds indexes or columns to it. is_enabled defaults to 0, so a row inserted without
        /// that value stays switched off.
        /// </summary>
        private void CreateAttendanceLivenessJobTable(SqlConnection conn)
        {
            // sysobjects with xtype 'U' matches user tables by name alone, whatever their schema.
            // Keeping CREATE INDEX inside the IF block stops a second run from failing on index
            // names that already exist.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='attendance_liveness_job' AND xtype='U')
BEGIN
    CREATE TABLE attendance_liveness_job (
        job_title_id                    INT             NOT NULL,    -- FK job_titles.code
        is_enabled                      BIT             DEFAULT 0,
        rule_still_minutes              INT             NULL,        -- NULL = يرث
        rule_outside_minutes            INT             NULL,
        heartbeat_minutes               INT             NULL,
        max_checks_per_shift            INT             NULL,
        min_gap_between_checks_minutes  INT             NULL,
        alert_count                     INT             NULL,
        alert_interval_minutes          INT             NULL,
        response_grace_minutes          INT             NULL,
        skip_if_device_used_minutes     INT             NULL,
        notes                           NVARCHAR(500)   NULL,
        is_deleted                      BIT             DEFAULT 0,
        company_id                      INT             NULL,
        created_by                      INT             NULL,
        created_date                    DATETIME        DEFAULT GETDATE(),
        modified_by                     INT             NULL,
        modified_date                   DATETIME        NULL,
        Iding                           INT             NULL,
        pc_nm                           NVARCHAR(35)    NULL,
        Id                              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )

    CREATE NONCLUSTERED INDEX IX_aljob_job     ON attendance_liveness_job(job_title_id)
    CREATE NONCLUSTERED INDEX IX_aljob_company ON attendance_liveness_job(company_id)
END";
            // The whole IF block goes as one batch, so the table and both indexes are created
            // together or the error surfaces from this call.
            ExecuteNonQuery(conn, sql);
        }


        /// <summary>
        /// Creates emp_presence_state, which holds the latest known position, verification and
        /// device data per employee. The emp_code index is not unique, so keeping a single row per
        /// employee is left to the code that writes this table. Defaults start a new row as inside
        /// (is_inside 1), verified (is_verified 1), at distance 0 and with checks_done_today 0.
        /// Tables built before device_used_at and state_date existed get those columns from the
        /// upgrade batch in CreateAttendancePresenceGapTable, not here.
        /// </summary>
        private void CreateEmpPresenceStateTable(SqlConnection conn)
        {
            // As with the other attendance tables, the two indexes are created only in the same
            // run that creates the table.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='emp_presence_state' AND xtype='U')
BEGIN
    CREATE TABLE emp_presence_state (
        emp_code            NVARCHAR(20)    NOT NULL,
        last_beat_at        DATETIME        NULL,        -- آخر نبضة — غيابها هو الدليل
        last_lat            DECIMAL(12,8)   NULL,
        last_lng            DECIMAL(12,8)   NULL,
        last_distance_m     INT             DEFAULT 0,
        is_inside           BIT             DEFAULT 1,
        is_verified         BIT             DEFAULT 1,
        verified_at         DATETIME        NULL,
        still_since         DATETIME        NULL,        -- بداية السكون الحالي
        checks_done_today   INT             DEFAULT 0,
        last_check_at       DATETIME        NULL,
        device_used_at      DATETIME        NULL,        -- آخر استخدام للجهاز (الإلغاء الذكي)
        device_platform     NVARCHAR(20)    NULL,        -- Android / iOS
        battery_pct         INT             NULL,
        state_date          DATE            NULL,        -- لتصفير العداد اليومي
        is_deleted          BIT             DEFAULT 0,
        company_id          INT             NULL,
        created_by          INT             NULL,
        created_date        DATETIME        DEFAULT GETDATE(),
        modified_by         INT             NULL,
        modified_date       DATETIME        NULL,
        Iding               INT             NULL,
        pc_nm               NVARCHAR(35)    NULL,
        Id                  INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )

    CREATE NONCLUSTERED INDEX IX_epstate_emp     ON emp_presence_state(emp_code)
    CREATE NONCLUSTERED INDEX IX_epstate_company ON emp_presence_state(company_id)
END";
            // Sends the create batch; nothing else runs for this table in this method.
            ExecuteNonQuery(conn, sql);
        }


        /// <summary>
        /// Creates attendance_presence_gap, one row per detected period without confirmed presence,
        /// then runs a second batch that adds columns missing from older copies of both this table
        /// and emp_presence_state. response_status and review_status both start as 'Pending' when
        /// not supplied, and deducted_minutes and minutes start at 0. The (emp_code, gap_date)
        /// index serves lookups of one employee's gaps by day, and the review_status index serves
        /// lists filtered by review state.
        /// </summary>
        private void CreateAttendancePresenceGapTable(SqlConnection conn)
        {
            // gap_code is NOT NULL but has no default and no unique constraint, so whatever
            // inserts a row must supply its own code and keep it distinct.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='attendance_presence_gap' AND xtype='U')
BEGIN
    CREATE TABLE attendance_presence_gap (
        gap_code                    NVARCHAR(20)    NOT NULL,    -- GAP-0001
        emp_code                    NVARCHAR(20)    NOT NULL,
        job_title_id                INT             NULL,        -- لقطة وقت الرصد، لا يتغير بنقل الموظف
        gap_date                    DATE            NULL,
        started_at                  DATETIME        NULL,
        ended_at                    DATETIME        NULL,
        minutes                     INT             DEFAULT 0,
        trigger_rule                NVARCHAR(20)    NULL,        -- Still / Outside / NoHeartbeat
        last_lat                    DECIMAL(12,8)   NULL,
        last_lng                    DECIMAL(12,8)   NULL,
        last_distance_m             INT             DEFAULT 0,
        battery_pct_at_last_beat    INT             NULL,
        device_platform             NVARCHAR(20)    NULL,
        was_rebooted                BIT             DEFAULT 0,
        challenge_sent_at           DATETIME        NULL,
        challenge_responded_at      DATETIME        NULL,
        alerts_sent                 INT             DEFAULT 0,
        response_status             NVARCHAR(20)    DEFAULT N'Pending',   -- Pending / Confirmed / Missed
        review_status               NVARCHAR(20)    DEFAULT N'Pending',   -- Pending / Excused / Deducted
        reviewed_by                 INT             NULL,
        reviewed_at                 DATETIME        NULL,
        review_note                 NVARCHAR(500)   NULL,
        deducted_minutes            INT             DEFAULT 0,
        notes                       NVARCHAR(500)   NULL,
        is_deleted                  BIT             DEFAULT 0,
        company_id                  INT             NULL,
        created_by                  INT             NULL,
        created_date                DATETIME        DEFAULT GETDATE(),
        modified_by                 INT             NULL,
        modified_date               DATETIME        NULL,
        Iding                       INT             NULL,
        pc_nm                       NVARCHAR(35)    NULL,
        Id                          INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )

    CREATE NONCLUSTERED INDEX IX_apgap_emp     ON attendance_presence_gap(emp_code, gap_date)
    CREATE NONCLUSTERED INDEX IX_apgap_review  ON attendance_presence_gap(review_status)
    CREATE NONCLUSTERED INDEX IX_apgap_company ON attendance_presence_gap(company_id)
END";
            // Runs the create batch first so that the upgrade below always finds
            // attendance_presence_gap present.
            ExecuteNonQuery(conn, sql);

            // ترقية الجداول القائمة
            sql = @"
IF COL_LENGTH('attendance_presence_gap','job_title_id') IS NULL
    ALTER TABLE attendance_presence_gap ADD job_title_id INT NULL;
IF COL_LENGTH('attendance_presence_gap','alerts_sent') IS NULL
    ALTER TABLE attendance_presence_gap ADD alerts_sent INT DEFAULT 0;
IF COL_LENGTH('emp_presence_state','device_used_at') IS NULL
    ALTER TABLE emp_presence_state ADD device_used_at DATETIME NULL;
IF COL_LENGTH('emp_presence_state','state_date') IS NULL
    ALTER TABLE emp_presence_state ADD state_date DATE NULL;";
            // COL_LENGTH returns NULL both when the column is missing and when the table itself is
            // missing; in the second case the ALTER fails, which is why emp_presence_state has to
            // be created first. alerts_sent is added as a nullable column with DEFAULT 0 and no
            // WITH VALUES, so on an upgraded table existing rows read NULL there and only rows
            // inserted afterwards get 0.
            ExecuteNonQuery(conn, sql);
        }
        /// <summary>
        /// Creates users only if absent, then adds its company index through a separate guarded
        /// batch. The UNIQUE (username, company_id) constraint lets the same username appear in
        /// different companies but not twice in one; SQL Server treats NULLs as equal in unique
        /// constraints, so two rows with the same username and both company_id NULL also collide.
        /// language and theme default to 'AR' and 'Light' when not supplied.
        /// </summary>
        private void CreateUsersTable(SqlConnection conn)
        {

            // ==========================================================
            // 1. جدول المستخدمين الأساسي
            // ==========================================================
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='users' AND xtype='U')
        BEGIN
            CREATE TABLE users (
                user_code NVARCHAR(20),                 -- AUTO-زيادة في النظام
                username NVARCHAR(50),                  -- اسم المستخدم للدخول
                password_hash NVARCHAR(256),            -- كلمة المرور مشفرة
                password_salt NVARCHAR(128),            -- Salt للتشفير
                emp_id INT,                             -- ربط بالموظف
                full_name_en NVARCHAR(150),             -- الاسم الكامل إنجليزي
                full_name_ar NVARCHAR(150),             -- الاسم الكامل عربي
                email NVARCHAR(100),                    -- البريد الإلكتروني
                phone NVARCHAR(20),                     -- الهاتف
                role_id INT,                            -- الدور الوظيفي
                group_id INT,                           -- مجموعة الصلاحيات
                is_admin BIT DEFAULT 0,                 -- مدير النظام (ما له صلاحيات مقيدة)
                is_active BIT DEFAULT 1,                -- متفعل
                is_locked BIT DEFAULT 0,                -- محظور
                locked_until DATETIME,                  -- محظور حتى
                failed_login_count SMALLINT DEFAULT 0,  -- عدد محاولات الدخول الفاشلة
                last_login DATETIME,                    -- آخر تسجيل دخول
                last_password_change DATETIME,          -- آخر تغيير كلمة مرور
                force_password_change BIT DEFAULT 0,    -- إجبار تغيير كلمة المرور
                language NVARCHAR(5) DEFAULT 'AR',      -- اللغة المفضلة
                theme NVARCHAR(10) DEFAULT 'Light',     -- الثيم
                photo_path NVARCHAR(500),               -- صورة المستخدم
                
                -- حقول إجبارية
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                modified_by INT,
                modified_date DATETIME,
                Iding INT,         
                pc_nm NVARCHAR(35),                
                
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                CONSTRAINT user_username_unique UNIQUE (username, company_id)
            )
        END";
            // The create batch carries no index, so the index batch below runs on every call
            // whether the table is new or old.
            ExecuteNonQuery(conn, sql);

            // فهارس مستقلة لضمان الأداء في حال الجدول كان موجوداً قديماً
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_users_company' AND object_id = OBJECT_ID('users'))
            CREATE NONCLUSTERED INDEX IX_users_company ON users(company_id)";
            // The sys.indexes check is scoped by object_id, so an index of the same name on
            // another table does not stop this one from being created.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates user_roles if absent, with no follow-up batch. code is a plain SMALLINT, not an
        /// IDENTITY, so whatever inserts a role must choose its value, and it cannot go above
        /// 32,767; Id is the only column the database numbers itself.
        /// </summary>
        private void CreateUserRolesTable(SqlConnection conn)
        {
            // ==========================================================
            // 2. جدول الأدوار الوظيفية
            // ==========================================================
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='user_roles' AND xtype='U')
        BEGIN
            CREATE TABLE user_roles (
                code SMALLINT,                  -- AUTO-زيادة
                aname NVARCHAR(100),            -- اسم الدور عربي
                ename NVARCHAR(100),            -- اسم الدور إنجليزي
                description NVARCHAR(300),      -- وصف
                is_system BIT DEFAULT 0,        -- دور أساسي (ما يتحذف)
                is_active BIT DEFAULT 1,        -- متفعل
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,         
                pc_nm NVARCHAR(35), 
                             
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Sends the single create batch; an existing user_roles table is left as it is.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates role_permissions, one row per role and screen, with each permission held as a
        /// one-character flag. Defaults give a row inserted without explicit flags 'Y' for per_view
        /// and 'N' for the other six, so such a row grants viewing only. The unique pair (role_id,
        /// menu_code) does not include company_id, so the same role and screen pair can exist only
        /// once in the whole table, whatever the company.
        /// </summary>
        private void CreateRolePermissionsTable(SqlConnection conn)
        {
            // ==========================================================
            // 3. صلاحيات الأدوار على الشاشات
            // ==========================================================
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='role_permissions' AND xtype='U')
        BEGIN
            CREATE TABLE role_permissions (
                role_id INT,                    -- الدور (user_roles.code)
                menu_code INT,                  -- رمز الشاشة
                per_add NVARCHAR(1) DEFAULT 'N', -- صلاحية الإضافة
                per_edit NVARCHAR(1) DEFAULT 'N', -- صلاحية التعديل
                per_delete NVARCHAR(1) DEFAULT 'N', -- صلاحية الحذف
                per_view NVARCHAR(1) DEFAULT 'Y', -- صلاحية العرض
                per_print NVARCHAR(1) DEFAULT 'N', -- صلاحية الطباعة
                per_export NVARCHAR(1) DEFAULT 'N', -- صلاحية التصدير
                per_approve NVARCHAR(1) DEFAULT 'N', -- صلاحية الاعتماد
                company_id INT,
                Iding INT,         
                pc_nm NVARCHAR(35),     
                         
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                CONSTRAINT role_perm_unique UNIQUE (role_id, menu_code)
            )
        END";
            // Sends the create batch; the unique constraint is created only with a new table.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates user_groups if absent. Like user_roles, code is a SMALLINT the inserting code
        /// must fill, but this table has no created_by or created_date columns, so none are
        /// recorded here.
        /// </summary>
        private void CreateUserGroupsTable(SqlConnection conn)
        {
            // ==========================================================
            // 4. مجموعات المستخدمين
            // ==========================================================
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='user_groups' AND xtype='U')
        BEGIN
            CREATE TABLE user_groups (
                code SMALLINT,                  -- AUTO-زيادة
                aname NVARCHAR(100),            -- اسم المجموعة عربي
                ename NVARCHAR(100),            -- اسم المجموعة إنجليزي
                description NVARCHAR(300),      -- وصف
                is_active BIT DEFAULT 1,        -- متفعل
                company_id INT,
                Iding INT,         
                pc_nm NVARCHAR(35),     
                                
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Sends the single create batch; no columns or indexes are added to an existing
            // user_groups table.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates activity_log, then runs three more batches: one that adds, one by one, every
        /// listed column missing from an older table, and two that add the user and date indexes if
        /// absent. Because each follow-up checks first, the method can run on a fresh, partly built
        /// or complete table and ends with the same listed columns and indexes. old_values and
        /// new_values are NVARCHAR(MAX), so they hold full before and after texts of any length.
        /// </summary>
        private void CreateActivityLogTable(SqlConnection conn)
        {
            // ==========================================================
            // 5. سجل العمليات (Activity Log)
            // ==========================================================
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='activity_log' AND xtype='U')
        BEGIN
            CREATE TABLE activity_log (
                user_id INT,                    -- المستخدم
                action_type NVARCHAR(20),       -- نوع العملية
                table_name NVARCHAR(50),        -- الجدول المتأثر
                record_id INT,                  -- رقم السجل
                action_detail NVARCHAR(500),    -- تفاصيل العملية
                old_values NVARCHAR(MAX),       -- القيم القديمة
                new_values NVARCHAR(MAX),       -- القيم الجديدة
                ip_address NVARCHAR(50),        -- IP
                device_info NVARCHAR(200),      -- معلومات الجهاز
                action_date DATETIME DEFAULT GETDATE(), -- تاريخ العملية
                
                company_id INT,
                Iding INT,         
                pc_nm NVARCHAR(35), 
                             
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Runs the create batch first so that the column checks below always find the table.
            ExecuteNonQuery(conn, sql);

            // تحصين أعمدة الجدول
            sql = @"
        IF COL_LENGTH('activity_log', 'user_id') IS NULL
            ALTER TABLE activity_log ADD user_id INT NULL;
        IF COL_LENGTH('activity_log', 'action_type') IS NULL
            ALTER TABLE activity_log ADD action_type NVARCHAR(20) NULL;
        IF COL_LENGTH('activity_log', 'table_name') IS NULL
            ALTER TABLE activity_log ADD table_name NVARCHAR(50) NULL;
        IF COL_LENGTH('activity_log', 'record_id') IS NULL
            ALTER TABLE activity_log ADD record_id INT NULL;
        IF COL_LENGTH('activity_log', 'action_detail') IS NULL
            ALTER TABLE activity_log ADD action_detail NVARCHAR(500) NULL;
        IF COL_LENGTH('activity_log', 'old_values') IS NULL
            ALTER TABLE activity_log ADD old_values NVARCHAR(MAX) NULL;
        IF COL_LENGTH('activity_log', 'new_values') IS NULL
            ALTER TABLE activity_log ADD new_values NVARCHAR(MAX) NULL;
        IF COL_LENGTH('activity_log', 'ip_address') IS NULL
            ALTER TABLE activity_log ADD ip_address NVARCHAR(50) NULL;
        IF COL_LENGTH('activity_log', 'device_info') IS NULL
            ALTER TABLE activity_log ADD device_info NVARCHAR(200) NULL;
        IF COL_LENGTH('activity_log', 'action_date') IS NULL
            ALTER TABLE activity_log ADD action_date DATETIME DEFAULT GETDATE();
        IF COL_LENGTH('activity_log', 'company_id') IS NULL
            ALTER TABLE activity_log ADD company_id INT NULL;
        IF COL_LENGTH('activity_log', 'Iding') IS NULL
            ALTER TABLE activity_log ADD Iding INT NULL;
        IF COL_LENGTH('activity_log', 'pc_nm') IS NULL
            ALTER TABLE activity_log ADD pc_nm NVARCHAR(35) NULL;";
            // Every ALTER is guarded by its own COL_LENGTH check, so a table missing only some
            // columns gets just those. All added columns are nullable, which lets ALTER succeed on
            // a table that already has rows. action_date is added with DEFAULT GETDATE() but
            // without WITH VALUES, so rows that existed before the upgrade read NULL there and
            // only later inserts get the current time.
            ExecuteNonQuery(conn, sql);

            // فهارس الأداء المستقلة
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_activity_user' AND object_id = OBJECT_ID('activity_log'))
            CREATE NONCLUSTERED INDEX IX_activity_user ON activity_log(user_id)";
            // Index batches run after the column batch so that user_id is sure to exist when the
            // index on it is created.
            ExecuteNonQuery(conn, sql);

            // Indexing action_date serves reading the log by time range.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_activity_date' AND object_id = OBJECT_ID('activity_log'))
            CREATE NONCLUSTERED INDEX IX_activity_date ON activity_log(action_date)";
            // Each index goes in its own batch, so an error in one does not keep the other from
            // being checked.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates login_history, one row per login attempt with its session details, then adds
        /// missing columns and the user index in the same pattern as activity_log. is_success
        /// defaults to 1, so a row inserted without that value counts as a successful login; failed
        /// attempts need it set to 0 explicitly.
        /// </summary>
        private void CreateLoginHistoryTable(SqlConnection conn)
        {
            // ==========================================================
            // 6. سجل تسجيلات الدخول (Login History)
            // ==========================================================
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='login_history' AND xtype='U')
        BEGIN
            CREATE TABLE login_history (
                user_id INT,                    -- المستخدم
                login_date DATETIME DEFAULT GETDATE(), -- تاريخ الدخول
                logout_date DATETIME,           -- تاريخ الخروج
                login_type NVARCHAR(20),        -- نوع الدخول (Desktop/Web/Mobile)
                ip_address NVARCHAR(50),        -- IP
                device_info NVARCHAR(200),      -- معلومات الجهاز
                os_info NVARCHAR(100),          -- نظام التشغيل
                browser_info NVARCHAR(100),     -- المتصفح
                location NVARCHAR(100),         -- الموقع الجغرافي
                is_success BIT DEFAULT 1,       -- هل نجح الدخول؟
                failure_reason NVARCHAR(200),   -- سبب الفشل
                session_token NVARCHAR(256),    -- رمز الجلسة
                
                company_id INT,
                Iding INT,         
                pc_nm NVARCHAR(35),   
                             
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Runs the create batch before the column checks so that the table is present for
            // them.
            ExecuteNonQuery(conn, sql);

            // تحصين أعمدة الجدول
            sql = @"
        IF COL_LENGTH('login_history', 'user_id') IS NULL
            ALTER TABLE login_history ADD user_id INT NULL;
        IF COL_LENGTH('login_history', 'login_date') IS NULL
            ALTER TABLE login_history ADD login_date DATETIME DEFAULT GETDATE();
        IF COL_LENGTH('login_history', 'logout_date') IS NULL
            ALTER TABLE login_history ADD logout_date DATETIME NULL;
        IF COL_LENGTH('login_history', 'login_type') IS NULL
            ALTER TABLE login_history ADD login_type NVARCHAR(20) NULL;
        IF COL_LENGTH('login_history', 'ip_address') IS NULL
            ALTER TABLE login_history ADD ip_address NVARCHAR(50) NULL;
        IF COL_LENGTH('login_history', 'device_info') IS NULL
            ALTER TABLE login_history ADD device_info NVARCHAR(200) NULL;
        IF COL_LENGTH('login_history', 'os_info') IS NULL
            ALTER TABLE login_history ADD os_info NVARCHAR(100) NULL;
        IF COL_LENGTH('login_history', 'browser_info') IS NULL
            ALTER TABLE login_history ADD browser_info NVARCHAR(100) NULL;
        IF COL_LENGTH('login_history', 'location') IS NULL
            ALTER TABLE login_history ADD location NVARCHAR(100) NULL;
        IF COL_LENGTH('login_history', 'is_success') IS NULL
            ALTER TABLE login_history ADD is_success BIT DEFAULT 1;
        IF COL_LENGTH('login_history', 'failure_reason') IS NULL
            ALTER TABLE login_history ADD failure_reason NVARCHAR(200) NULL;
        IF COL_LENGTH('login_history', 'session_token') IS NULL
            ALTER TABLE login_history ADD session_token NVARCHAR(256) NULL;
        IF COL_LENGTH('login_history', 'company_id') IS NULL
            ALTER TABLE login_history ADD company_id INT NULL;
        IF COL_LENGTH('login_history', 'Iding') IS NULL
            ALTER TABLE login_history ADD Iding INT NULL;
        IF COL_LENGTH('login_history', 'pc_nm') IS NULL
            ALTER TABLE login_history ADD pc_nm NVARCHAR(35) NULL;";
            // Each column is added only if COL_LENGTH reports it missing. login_date and
            // is_success keep their defaults when added, but existing rows read NULL in them
            // because the columns are nullable and the clause has no WITH VALUES.
            ExecuteNonQuery(conn, sql);

            // فهارس الأداء المستقلة
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_login_user' AND object_id = OBJECT_ID('login_history'))
            CREATE NONCLUSTERED INDEX IX_login_user ON login_history(user_id)";
            // Runs after the column batch so that user_id exists before it is indexed.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates audit_trail, one row per changed field of a record, then adds missing columns
        /// and two indexes in the same way as activity_log. old_value and new_value are
        /// NVARCHAR(500), unlike the NVARCHAR(MAX) columns of activity_log, so each stored value is
        /// capped at 500 characters.
        /// </summary>
        private void CreateAuditTrailTable(SqlConnection conn)
        {
            // ==========================================================
            // 7. جدول التغييرات على البيانات (Audit Trail)
            // ==========================================================
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='audit_trail' AND xtype='U')
        BEGIN
            CREATE TABLE audit_trail (
                user_id INT,                    -- المستخدم
                action NVARCHAR(20),            -- نوع العملية (INSERT/UPDATE/DELETE)
                module NVARCHAR(50),            -- الوحدة
                table_name NVARCHAR(50),        -- الجدول
                record_id INT,                  -- رقم السجل
                field_name NVARCHAR(50),        -- اسم الحقل
                old_value NVARCHAR(500),        -- القيمة القديمة
                new_value NVARCHAR(500),        -- القيمة الجديدة
                action_date DATETIME DEFAULT GETDATE(), -- تاريخ العملية
                ip_address NVARCHAR(50),        -- IP
                
                company_id INT,
                Iding INT,         
                pc_nm NVARCHAR(35),  
                            
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // The create batch runs first so that every later check finds the table.
            ExecuteNonQuery(conn, sql);

            // تحصين أعمدة الجدول
            sql = @"
        IF COL_LENGTH('audit_trail', 'user_id') IS NULL
            ALTER TABLE audit_trail ADD user_id INT NULL;
        IF COL_LENGTH('audit_trail', 'action') IS NULL
            ALTER TABLE audit_trail ADD action NVARCHAR(20) NULL;
        IF COL_LENGTH('audit_trail', 'module') IS NULL
            ALTER TABLE audit_trail ADD module NVARCHAR(50) NULL;
        IF COL_LENGTH('audit_trail', 'table_name') IS NULL
            ALTER TABLE audit_trail ADD table_name NVARCHAR(50) NULL;
        IF COL_LENGTH('audit_trail', 'record_id') IS NULL
            ALTER TABLE audit_trail ADD record_id INT NULL;
        IF COL_LENGTH('audit_trail', 'field_name') IS NULL
            ALTER TABLE audit_trail ADD field_name NVARCHAR(50) NULL;
        IF COL_LENGTH('audit_trail', 'old_value') IS NULL
            ALTER TABLE audit_trail ADD old_value NVARCHAR(500) NULL;
        IF COL_LENGTH('audit_trail', 'new_value') IS NULL
            ALTER TABLE audit_trail ADD new_value NVARCHAR(500) NULL;
        IF COL_LENGTH('audit_trail', 'action_date') IS NULL
            ALTER TABLE audit_trail ADD action_date DATETIME DEFAULT GETDATE();
        IF COL_LENGTH('audit_trail', 'ip_address') IS NULL
            ALTER TABLE audit_trail ADD ip_address NVARCHAR(50) NULL;
        IF COL_LENGTH('audit_trail', 'company_id') IS NULL
            ALTER TABLE audit_trail ADD company_id INT NULL;
        IF COL_LENGTH('audit_trail', 'Iding') IS NULL
            ALTER TABLE audit_trail ADD Iding INT NULL;
        IF COL_LENGTH('audit_trail', 'pc_nm') IS NULL
            ALTER TABLE audit_trail ADD pc_nm NVARCHAR(35) NULL;";
            // Each ALTER depends on its own COL_LENGTH check, so running this batch on a complete
            // table changes nothing.
            ExecuteNonQuery(conn, sql);

            // فهارس الأداء المستقلة
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_audit_date' AND object_id = OBJECT_ID('audit_trail'))
            CREATE NONCLUSTERED INDEX IX_audit_date ON audit_trail(action_date)";
            // Indexing action_date serves reading the trail by time range.
            ExecuteNonQuery(conn, sql);

            // The composite (table_name, record_id) index serves reading the change history of a
            // single record, looked up by table first and then by record id.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_audit_table' AND object_id = OBJECT_ID('audit_trail'))
            CREATE NONCLUSTERED INDEX IX_audit_table ON audit_trail(table_name, record_id)";
            // Sent as its own batch after the date index, with its own existence check.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates company_profile if absent, with no follow-up batch, so an existing table never
        /// gains columns here. Unlike every other table in this class it has no company_id.
        /// weekend_days holds day names as one comma-separated string, for example the default
        /// 'Friday,Saturday'. date_format, time_format, currency_code and timezone also exist in
        /// regional_settings as separate columns with their own defaults and sizes, and nothing
        /// here keeps the two tables in step.
        /// </summary>
        private void CreateCompanyProfileTable(SqlConnection conn)
        {
            // ==========================================================
            // company_profile table (company identity / logo / reports).
            // ==========================================================
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='company_profile' AND xtype='U')
        BEGIN
            CREATE TABLE company_profile (
                company_name_en NVARCHAR(200),
                company_name_ar NVARCHAR(200),
                trade_name_en NVARCHAR(200),
                trade_name_ar NVARCHAR(200),
                cr_number NVARCHAR(30),
                tax_number NVARCHAR(30),
                establishment_id NVARCHAR(30),
                mol_number NVARCHAR(30),
                industry NVARCHAR(100),
                country NVARCHAR(50),
                city NVARCHAR(50),
                address NVARCHAR(500),
                po_box NVARCHAR(20),
                postal_code NVARCHAR(10),
                phone NVARCHAR(20),
                fax NVARCHAR(20),
                email NVARCHAR(100),
                website NVARCHAR(200),
                logo_path NVARCHAR(500),
                currency_code NVARCHAR(5),
                fiscal_year_start SMALLINT DEFAULT 1,
                weekend_days NVARCHAR(30) DEFAULT 'Friday,Saturday',
                date_format NVARCHAR(20) DEFAULT 'dd/MM/yyyy',
                time_format NVARCHAR(10) DEFAULT 'hh:mm tt',
                timezone NVARCHAR(50),
                subscription_plan NVARCHAR(20),
                max_employees INT,
                storage_limit_gb INT,
                subscription_start DATE,
                subscription_end DATE,
                is_active BIT DEFAULT 1,
                created_date DATETIME DEFAULT GETDATE(),
                modified_by INT,
                modified_date DATETIME,
                -- حقول إجبارية
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Sends the single create batch.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates regional_settings if absent, then runs one upgrade batch that adds the overtime,
        /// daily-hours and exit-permit columns and fills some NULLs. A freshly created table
        /// already has ot_rate_method and ot_fixed_rate with defaults, but standard_daily_hours,
        /// auto_overtime, min_ot_minutes, deduct_break and exit_permit_policy are not in the CREATE
        /// TABLE, so even a brand-new database gets them only from the upgrade batch. This makes
        /// the upgrade step necessary on every call, not just on old databases.
        /// </summary>
        private void Createregional_settingsTable(SqlConnection conn)
        {
            // ==========================================================
            // 8. إعدادات التواقيت والعمالات (Regional Settings)
            // ==========================================================
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='regional_settings' AND xtype='U')
BEGIN
    CREATE TABLE regional_settings (
        date_format NVARCHAR(30) DEFAULT 'dd/MM/yyyy',      -- تنسيق التاريخ العالمي
        time_format NVARCHAR(20) DEFAULT 'hh:mm tt',        -- تنسيق التوقيت
        calendar_type NVARCHAR(20) DEFAULT 'Gregorian',     -- نوع التقويم
        first_day_of_week NVARCHAR(20) DEFAULT 'Sunday',    -- بداية الأسبوع
        currency_code NVARCHAR(10) DEFAULT 'QAR',           -- رمز العملة
        currency_symbol NVARCHAR(10) DEFAULT N'ر.ق',        -- رمز صورة العملة
        decimal_places SMALLINT DEFAULT 2,                  -- الخانات العشرية
        decimal_separator NVARCHAR(5) DEFAULT '.',          -- فاصل نقطة الفاصلة
        thousand_separator NVARCHAR(5) DEFAULT ',',         -- فاصل الآلاف
        currency_position NVARCHAR(10) DEFAULT 'before',    -- موقع العملة في الترقيم
        system_language NVARCHAR(10) DEFAULT 'ar',          -- لغة النظام
        country_code NVARCHAR(10) DEFAULT 'QA',             -- رمز الدولة
        timezone_id NVARCHAR(80) DEFAULT 'Arab Standard Time', -- التوقيت المرجعي للبرنامج
        show_hijri BIT DEFAULT 1,                           -- إظهار التاريخ الهجري معاً
        use_arabic_numerals BIT DEFAULT 0,                  -- استخدام الأرقام العربية الشرقية (٠١٢٣)
        ot_rate_method NVARCHAR(20) NULL DEFAULT 'calculated', -- طريقة احتساب أجر الإضافي
        ot_fixed_rate DECIMAL(10, 4) NULL DEFAULT 0,        -- سعر الساعة الثابتة للإضافي
        is_active BIT DEFAULT 1,                            -- هل السجل فعال
        company_id INT,                                     -- رقم الشركة
        modified_by INT,                                    -- أخر مستخدم حدث البيانات
        modified_date DATETIME,                             -- تاريخ التعديل
        Iding INT,                                          -- معرّف الإضافة
        pc_nm NVARCHAR(35),                                 -- اسم الجهاز أو الخادم
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED -- المعرف الفريد
    )
END";
            // Runs the create batch first so that sys.columns checks in the upgrade batch look at
            // an existing table.
            ExecuteNonQuery(conn, sql);

            // كود ترقية القاعدة الحالية وتحصينها
            sql = @"
-- ═══ 1. إضافة ot_rate_method ═══
IF NOT EXISTS (
    SELECT * FROM sys.columns 
    WHERE object_id = OBJECT_ID(N'regional_settings') AND name = N'ot_rate_method'
)
BEGIN
    EXEC('ALTER TABLE regional_settings ADD ot_rate_method NVARCHAR(20) NULL');
END
 
-- ═══ 2. إضافة ot_fixed_rate ═══
IF NOT EXISTS (
    SELECT * FROM sys.columns 
    WHERE object_id = OBJECT_ID(N'regional_settings') AND name = N'ot_fixed_rate'
)
BEGIN
    EXEC('ALTER TABLE regional_settings ADD ot_fixed_rate DECIMAL(10, 4) NULL');
END
 
-- ═══ 2b. ساعات العمل اليومية القياسية (بلاغ #56) — NULL/0 = حسب الوردية ═══
IF NOT EXISTS (
    SELECT * FROM sys.columns 
    WHERE object_id = OBJECT_ID(N'regional_settings') AND name = N'standard_daily_hours'
)
BEGIN
    EXEC('ALTER TABLE regional_settings ADD standard_daily_hours DECIMAL(4, 2) NULL');
END

-- ═══ 2c. الإضافى التلقائى (سامي فارس 11/10/2026) — NULL = السلوك القديم ═══
--     auto_overtime NULL/0 = لا حساب تلقائى · min_ot_minutes NULL/0 = بلا حدّ أدنى
--     deduct_break NULL/1 = تُخصم الاستراحة كما كان
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'regional_settings') AND name = N'auto_overtime')
BEGIN
    EXEC('ALTER TABLE regional_settings ADD auto_overtime BIT NULL');
END
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'regional_settings') AND name = N'min_ot_minutes')
BEGIN
    EXEC('ALTER TABLE regional_settings ADD min_ot_minutes INT NULL');
END
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'regional_settings') AND name = N'deduct_break')
BEGIN
    EXEC('ALTER TABLE regional_settings ADD deduct_break BIT NULL');
END

-- ═══ 3. تحديث القيم الفاضية بـ EXEC عشان نفصل الـ batch ═══
-- (لازم EXEC هنا عشان الـ compiler ما يفحصش العمود قبل ما الـ ALTER ينفذ)
EXEC('UPDATE regional_settings SET ot_rate_method = ''calculated'' WHERE ot_rate_method IS NULL');
EXEC('UPDATE regional_settings SET ot_fixed_rate = 0 WHERE ot_fixed_rate IS NULL');

-- ═══ 4. سياسة الخروجية (Exit Permit) — None / All / Selective ═══
--    None      = مفيش خروجية خالص (مثل مصر)
--    All       = كل الموظفين محتاجين خروجية (مثل السعودية)
--    Selective = انتقائى — حسب الموظف (مثل قطر)
IF NOT EXISTS (
    SELECT * FROM sys.columns
    WHERE object_id = OBJECT_ID(N'regional_settings') AND name = N'exit_permit_policy'
)
BEGIN
    EXEC('ALTER TABLE regional_settings ADD exit_permit_policy NVARCHAR(20) NULL');
END
EXEC('UPDATE regional_settings SET exit_permit_policy = ''None'' WHERE exit_permit_policy IS NULL');
";
            // Each ALTER and UPDATE is wrapped in EXEC so that it is compiled only when reached;
            // SQL Server compiles a whole batch up front, and an UPDATE that names ot_rate_method
            // would fail to compile on an old table where the column is only added earlier in the
            // same batch. The added columns have no DEFAULT, so on an upgraded table a row
            // inserted without them keeps NULL until the next run, when the UPDATEs reset
            // ot_rate_method to 'calculated', ot_fixed_rate to 0 and exit_permit_policy to 'None'.
            // standard_daily_hours, auto_overtime, min_ot_minutes and deduct_break are never
            // backfilled. DECIMAL(4,2) stores up to 99.99, so a value of 8.5 hours is held as
            // 8.50.
            ExecuteNonQuery(conn, sql);
        }
    }
}
