/*
 * Creates the SQL Server tables for several feature areas if they are missing: client visits with
 * their follow-up items and tasks, recurring task templates and their generated instances, rep
 * evaluations, location-tracking sessions, and projects with their categories, statuses,
 * priorities, phases, tasks, team members and progress entries. Each private method builds one or
 * more T-SQL scripts. Every statement in them is guarded by a check on sysobjects, sys.columns,
 * sys.indexes or COL_LENGTH, so running a method again on an existing database keeps current data
 * and adds only what is missing. Every script goes to ExecuteNonQuery together with the caller's
 * SqlConnection, and the methods share no other state. The visit_tasks migration reads
 * client_visits when it converts old rows, so that table should already exist on the same
 * connection.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        // ============================================================
        //  client_visits  (mirror of cpanel late_rep7)
        // ============================================================
        private void CreateClientVisitsTable(SqlConnection conn)
        {
            // Builds one batch with three guarded stages in this order. First it creates
            // client_visits if no user table of that name exists. The sysobjects check matches by
            // name only, so a table of that name in any schema counts as present. Second, for
            // older tables that lack latitude, it adds latitude and longitude and copies the
            // check-in coordinates into them. Third, it adds the seven follow-up columns one at a
            // time. On a new database the first stage already includes latitude, so the second
            // stage is skipped. The COL_LENGTH checks return NULL for a missing column, so the
            // third stage still adds all seven columns right after creation.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='client_visits' AND xtype='U')
BEGIN
    CREATE TABLE client_visits (
        code            NVARCHAR(20)    NOT NULL,
        rep_id          NVARCHAR(20)             NOT NULL,
        client_id       NVARCHAR(20)             NOT NULL,
        visit_type_id   NVARCHAR(20)             NULL,
        visit_date      DATE            NOT NULL,
        check_in_time   TIME            NULL,
        check_out_time  TIME            NULL,
        duration_minutes INT            DEFAULT 0,
        latitude        DECIMAL(10,7)   NULL,   -- ✅ تطابق PostgreSQL (الموبيل بيخزن هنا)
        longitude       DECIMAL(10,7)   NULL,   -- ✅ تطابق PostgreSQL
        check_in_lat    DECIMAL(10,7)   NULL,
        check_in_lng    DECIMAL(10,7)   NULL,
        check_out_lat   DECIMAL(10,7)   NULL,
        check_out_lng   DECIMAL(10,7)   NULL,
        visit_status    NVARCHAR(20)    DEFAULT 'Planned',
        notes           NVARCHAR(500)   NULL,
        is_deleted      BIT             DEFAULT 0,
        company_id      INT             NULL,
        created_by      INT             NULL,
        created_date    DATETIME        DEFAULT GETDATE(),
        modified_by     INT             NULL,
        modified_date   DATETIME        NULL,
        Iding           INT             NULL,
        pc_nm           NVARCHAR(35)    NULL,
        Id              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END

-- ✅ Migration: ضيف latitude/longitude للأجهزة القديمة
IF EXISTS (SELECT * FROM sysobjects WHERE name='client_visits' AND xtype='U')
   AND NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('client_visits') AND name = 'latitude')
BEGIN
    ALTER TABLE client_visits ADD latitude DECIMAL(10,7) NULL;
    ALTER TABLE client_visits ADD longitude DECIMAL(10,7) NULL;
    -- نقل القيم القديمة من check_in_lat لـ latitude لو موجودة
    EXEC('UPDATE client_visits SET latitude = check_in_lat, longitude = check_in_lng
          WHERE latitude IS NULL AND check_in_lat IS NOT NULL');
END

-- ✅ 2026-09-07 — متابعة المندوب من الجوال (شاشة «زياراتي»):
--    وقت الزيارة المخطط + ما تم + الخطوة القادمة + موعد المتابعة + مرحلة الصفقة
--    + القيمة المتوقعة + وقت تذكير الزيارة. كلها اختيارية ولا تمس منطق الديسكتوب القائم.
IF COL_LENGTH('client_visits','planned_time')     IS NULL ALTER TABLE client_visits ADD planned_time     TIME           NULL;
IF COL_LENGTH('client_visits','outcome')          IS NULL ALTER TABLE client_visits ADD outcome          NVARCHAR(500)  NULL;
IF COL_LENGTH('client_visits','next_step')        IS NULL ALTER TABLE client_visits ADD next_step        NVARCHAR(500)  NULL;
IF COL_LENGTH('client_visits','next_action_date') IS NULL ALTER TABLE client_visits ADD next_action_date DATE           NULL;
IF COL_LENGTH('client_visits','deal_stage')       IS NULL ALTER TABLE client_visits ADD deal_stage       NVARCHAR(20)   NULL;
IF COL_LENGTH('client_visits','expected_amount')  IS NULL ALTER TABLE client_visits ADD expected_amount  DECIMAL(18,2)  NULL;
IF COL_LENGTH('client_visits','reminder_at')      IS NULL ALTER TABLE client_visits ADD reminder_at      DATETIME       NULL;";
            // The whole string is sent as one batch. That is why the coordinate copy sits inside
            // EXEC. When the batch is compiled, the columns added by ALTER in that same batch do
            // not exist yet, so a direct UPDATE naming them would fail before any statement ran.
            // The copy fills only rows whose latitude is NULL and whose check_in_lat is set. For
            // example, a row with check_in_lat 30.0444 and latitude NULL ends up with latitude
            // 30.0444 and with longitude taken from check_in_lng.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  visit_followups  (متابعة المندوب — بنود قائمة بعد الزيارة)
        //  جداول خفيفة الوزن: حد أقصى 20-25 بند لكل زيارة (مش بالآلاف
        //  زى الجداول التشغيلية) فالـ sync الكامل بسيط وآمن على بلوتوث.
        // ============================================================
        private void CreateVisitFollowupsTable(SqlConnection conn)
        {
            // Creates visit_followups, which holds list items for a visit. visit_id carries the
            // visit's text code, not its Id, and no constraint here checks that the visit exists.
            // Both nonclustered indexes, on visit_id and on rep_id, sit inside the same BEGIN
            // block, so they are built only in the run that creates the table. An existing
            // visit_followups table gets no column or index check at all. is_done, sort_order and
            // is_deleted default to 0 when an insert omits them.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='visit_followups' AND xtype='U')
BEGIN
    CREATE TABLE visit_followups (
        code            NVARCHAR(20)    NOT NULL,       -- F + آخر 4 من كود المندوب + طابع زمنى
        visit_id        NVARCHAR(20)    NOT NULL,       -- client_visits.code
        rep_id          NVARCHAR(20)    NULL,
        client_id       NVARCHAR(20)    NULL,
        item_text       NVARCHAR(500)   NOT NULL,       -- نص البند
        due_at          DATETIME        NULL,           -- الاستحقاق
        reminder_at     DATETIME        NULL,           -- وقت التذكير على الجهاز
        is_done         BIT             DEFAULT 0,
        done_at         DATETIME        NULL,
        sort_order      INT             DEFAULT 0,
        is_deleted      BIT             DEFAULT 0,
        company_id      INT             NULL,
        created_by      INT             NULL,
        created_date    DATETIME        DEFAULT GETDATE(),
        modified_by     INT             NULL,
        modified_date   DATETIME        NULL,
        Iding           INT             NULL,
        pc_nm           NVARCHAR(35)    NULL,
        Id              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )

    CREATE NONCLUSTERED INDEX IX_vfu_visit ON visit_followups(visit_id)
    CREATE NONCLUSTERED INDEX IX_vfu_rep   ON visit_followups(rep_id)
END";
            // The script only creates. Once visit_followups exists, this call leaves its columns
            // and indexes exactly as they are.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  visit_tasks  (mirror of cpanel late_rep63)
        // ============================================================
        private void CreateVisitTasksTable(SqlConnection conn)
        {
            // One batch that creates visit_tasks if it is absent, then runs two type migrations
            // against whichever table is now present. Each migration finds the column's current
            // type by joining sys.columns to sys.types on system_type_id. It acts only while the
            // old integer type is still there, so once a column is converted, later runs skip that
            // migration. The created_by conversion turns existing integer values into their
            // decimal text, so 17 becomes '17', and NULL values stay NULL.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='visit_tasks' AND xtype='U')
BEGIN
    CREATE TABLE visit_tasks (
        visit_id        NVARCHAR(20)             NOT NULL,
        task_type_id    NVARCHAR(20)             NOT NULL,
        task_status     NVARCHAR(20)    DEFAULT 'Pending',
        notes           NVARCHAR(500)   NULL,
        photo_path      NVARCHAR(500)   NULL,
        signature_path  NVARCHAR(500)   NULL,
        is_deleted      BIT             DEFAULT 0,
        company_id      INT             NULL,
        -- ✅ created_by = emp_code (string) عشان يطابق PG schema:
        --    public.visit_tasks.created_by = VARCHAR(20)
        created_by      NVARCHAR(20)    NULL,
        created_date    DATETIME        DEFAULT GETDATE(),
        modified_by     INT             NULL,
        modified_date   DATETIME        NULL,
        Iding           INT             NULL,
        pc_nm           NVARCHAR(35)    NULL,
        Id              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END

-- ✅ Migration للـ DBs الموجودة: لو created_by لسه INT، حوّله NVARCHAR(20).
--    SQL Server يقبل تحويل INT → NVARCHAR ضمنياً (طالما القيم NULL أو أرقام).
IF EXISTS (
    SELECT 1 FROM sys.columns c
    INNER JOIN sys.types t ON c.system_type_id = t.system_type_id
    WHERE c.object_id = OBJECT_ID('visit_tasks')
      AND c.name = 'created_by'
      AND t.name = 'int'
)
    ALTER TABLE visit_tasks ALTER COLUMN created_by NVARCHAR(20) NULL;

-- 🔴 Migration: visit_id لازم يكون NVARCHAR(20).
--
--    العمود بيحمل client_visits.code (مثال: CV-00002)، لكن قواعد البيانات القديمة
--    أنشأته INT وكان يحمل client_visits.Id. أى استعلام يقارنه بـ cv.code يرمى:
--        Conversion failed when converting the nvarchar value 'CV-00002' to data type int
--    لأن SQL Server يحوّل الطرف النصى إلى int (أسبقية النوع)، فيسقط التقرير كله.
--    وهذا سبب البلاغين #24 (تقرير الزيارات) و#25 (تقرير المندوبين).
--
--    الترتيب مقصود: نغيّر النوع أولاً (فتصير القيم '1','2'...)، ثم نترجم كل قيمة
--    رقمية إلى الكود المقابل لها فى client_visits عبر Id — لأن هذا ما كان العمود
--    يشير إليه فعلاً. الصفوف التى لا تجد مقابلاً تُترك كما هى ولا تُحذف.
IF EXISTS (
    SELECT 1 FROM sys.columns c
    INNER JOIN sys.types t ON c.system_type_id = t.system_type_id
    WHERE c.object_id = OBJECT_ID('visit_tasks')
      AND c.name = 'visit_id'
      AND t.name IN ('int', 'bigint', 'smallint', 'tinyint')
)
BEGIN
    -- أى فهرس على العمود يمنع ALTER COLUMN، فيُسقط أولاً.
    DECLARE @ix NVARCHAR(MAX) = N'';
    SELECT @ix = @ix + N'DROP INDEX ' + QUOTENAME(i.name) + N' ON visit_tasks;' + CHAR(10)
      FROM sys.indexes i
      INNER JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
      INNER JOIN sys.columns c        ON c.object_id  = ic.object_id AND c.column_id = ic.column_id
     WHERE i.object_id = OBJECT_ID('visit_tasks')
       AND c.name = 'visit_id'
       AND i.is_primary_key = 0
       AND i.type > 0;
    IF LEN(@ix) > 0 EXEC(@ix);

    ALTER TABLE visit_tasks ALTER COLUMN visit_id NVARCHAR(20) NOT NULL;

    UPDATE vt
       SET vt.visit_id = cv.code
      FROM visit_tasks vt
      INNER JOIN client_visits cv ON cv.Id = TRY_CONVERT(INT, vt.visit_id)
     WHERE TRY_CONVERT(INT, vt.visit_id) IS NOT NULL
       AND ISNULL(cv.code, N'') <> N'';
END";
            // In the visit_id migration the steps must run in this order. Indexes on visit_id are
            // dropped first. Their DROP INDEX statements are built into @ix and run through EXEC,
            // skipping the primary key and heap entries (type 0), and they are not recreated
            // afterwards. Next the column becomes NVARCHAR(20). Then each numeric value is
            // replaced with a code. Example: a task whose visit_id was 17 holds '17' after the
            // ALTER; TRY_CONVERT gives 17, the join finds the visit with Id 17, and that visit's
            // code replaces '17'. If no visit has Id 17, or its code is NULL or empty, '17' stays.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  recurring_task_templates  (mirror of cpanel late_rep9)
        // ============================================================
        private void CreateRecurringTaskTemplatesTable(SqlConnection conn)
        {
            // Creates recurring_task_templates if it is missing. Unlike the code columns of most
            // tables here, template_code has no NOT NULL rule, so a template row without a code is
            // accepted. New templates get day_of_month 1 and is_active 1 when an insert omits
            // them. The table carries both modified_date/modified_by and
            // modified_at/modified_by_device, and it does not fill any of them itself.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='recurring_task_templates' AND xtype='U')
BEGIN
    CREATE TABLE recurring_task_templates (
        template_code         NVARCHAR(20),
        template_name         NVARCHAR(200)   NOT NULL,
        task_scope            NVARCHAR(20)    DEFAULT 'General',
        target_emp_id         NVARCHAR(20)    NULL,
        target_ref_id         NVARCHAR(20)    NULL,
        notes                 NVARCHAR(500)   NULL,
        day_of_month          INT        DEFAULT 1,
        is_active             BIT         DEFAULT 1,
        last_generated_month  NVARCHAR(7)     NULL,
        is_deleted            BIT         DEFAULT 0,
        company_id            INT        NULL,
        created_by            NVARCHAR(20)    NULL,
        created_date          DATETIME        DEFAULT GETDATE(),
        modified_by           INT        NULL,
        modified_date         DATETIME        NULL,
        modified_at           DATETIME        NULL,
        modified_by_device    NVARCHAR(50)    NULL,
        Iding                 INT        NULL,
        pc_nm                 NVARCHAR(35)    NULL,
        Id                    INT        NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            // The template script runs before the instance script is built. The two scripts have
            // separate existence checks, so a database that already has one of the tables still
            // gets the other.
            ExecuteNonQuery(conn, sql);

            // Creates recurring_task_instances. Its template_code links back to a template by text
            // code, not by Id, and no constraint ties the two tables together. An instance row can
            // therefore exist while no template with that code exists. instance_code is nullable
            // as well. task_status starts as 'Pending' and is_deleted as 0 when an insert omits
            // them.
            sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='recurring_task_instances' AND xtype='U')
BEGIN
    CREATE TABLE recurring_task_instances (
        instance_code         NVARCHAR(20),
        template_code         NVARCHAR(20),
        task_name             NVARCHAR(200),
        target_emp_id         NVARCHAR(20)    NULL,
        task_month            NVARCHAR(7)     NULL,
        task_status           NVARCHAR(20)    DEFAULT 'Pending',
        notes                 NVARCHAR(500)   NULL,
        completed_date        DATETIME        NULL,
        is_deleted            BIT         DEFAULT 0,
        company_id            INT        NULL,
        created_date          DATETIME        DEFAULT GETDATE(),
        modified_at           DATETIME        NULL,
        modified_by_device    NVARCHAR(50)    NULL,
        Iding                 INT        NULL,
        pc_nm                 NVARCHAR(35)    NULL,
        Id                    INT        NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            // Runs the instance script on the same connection. Like the template script, it only
            // creates the table and never alters an existing one.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  rep_evaluations  (mirror of cpanel late_rep27)
        // ============================================================
        private void CreateRepEvaluationsTable(SqlConnection conn)
        {
            // Creates rep_evaluations. Each row scores rep_id for the year and month held in
            // eval_year and eval_month. No unique constraint is declared, so the table itself
            // allows two rows for the same rep, year and month. The six score columns default to 0
            // and have no range check. rep_id is text, while evaluator_id, created_by and
            // modified_by are INT.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='rep_evaluations' AND xtype='U')
BEGIN
    CREATE TABLE rep_evaluations (
        rep_id              NVARCHAR(20)             NOT NULL,
        eval_year           INT             NOT NULL,
        eval_month          INT             NOT NULL,
        commitment          INT             DEFAULT 0,
        visit_score         INT             DEFAULT 0,
        achievement_score   INT             DEFAULT 0,
        communication       INT             DEFAULT 0,
        appearance          INT             DEFAULT 0,
        knowledge           INT             DEFAULT 0,
        evaluator_id        INT             NULL,
        notes               NVARCHAR(500)   NULL,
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
END";
            // Sends the evaluation script on conn. The table is created once, and an existing one
            // is left as it is.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  location_tracking  (mirror of cpanel)
        // ============================================================
        private void Createlocation_trackingTable(SqlConnection conn)
        {
            // Creates dbo.location_tracking, which holds one row per tracking session. Its
            // defaults are named constraints, and it has a unique key on company_code plus
            // session_code. A SQL Server unique constraint treats NULLs as equal, so among rows
            // with a NULL company_code each session_code can appear only once. end_time stays NULL
            // until something sets it. route_data is NVARCHAR(MAX), so route text has no column
            // length cap. Unlike the other tables here, the key column is the lowercase id and the
            // schema is named explicitly.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='location_tracking' AND xtype='U')
BEGIN
    CREATE TABLE [dbo].[location_tracking] (
        [id]                 INT             IDENTITY(1,1) NOT NULL,
        [company_code]       SMALLINT        NULL,
        [rep_id]             VARCHAR(20)     NOT NULL,                      -- emp_code المندوب
        [session_code]       VARCHAR(40)     NOT NULL,                      
        [session_date]       DATE            NOT NULL,                      -- يوم التتبع (للفلتر السريع)
        [start_time]         DATETIME        NOT NULL,                      -- بداية الجلسة
        [end_time]           DATETIME        NULL,                          -- نهاية الجلسة (NULL = شغال)
        [end_reason]         VARCHAR(20)     NULL,                          -- 'manual'/'timeout'/'app_closed'
        [points_count]       INT             NULL CONSTRAINT DF_loc_track_points DEFAULT (0),
        [route_data]         NVARCHAR(MAX)   NULL,                          -- ⚠️ MAX لأن النص ممكن يبقى ضخم
        [distance_km]        DECIMAL(10, 2)  NULL CONSTRAINT DF_loc_track_dist DEFAULT (0),
        [is_active]          BIT             NULL CONSTRAINT DF_loc_track_active DEFAULT (1),
        [notes]              NVARCHAR(500)   NULL,
        [modified_at]        DATETIME        NULL CONSTRAINT DF_loc_track_modat DEFAULT (GETDATE()),
        [modified_by_device] VARCHAR(50)     NULL,

        CONSTRAINT [PK_location_tracking]      PRIMARY KEY CLUSTERED ([id] ASC),
        CONSTRAINT [UQ_location_tracking]      UNIQUE NONCLUSTERED ([company_code] ASC, [session_code] ASC)
    );
 
END
";
            // The table goes first, and each index follows in its own guarded script. That way an
            // index can still be added to a location_tracking table that was created before the
            // index existed.
            ExecuteNonQuery(conn, sql);

            // Looks up IX_loc_track_rep_date by name and table in sys.indexes before creating it.
            // The key is company, rep and session_date, newest first. The INCLUDE list carries the
            // session summary columns, so a query for a rep's sessions by day that reads only
            // these columns can be answered from the index without touching the table.
            sql = @"IF NOT EXISTS (SELECT 1 FROM sys.indexes
               WHERE name = 'IX_loc_track_rep_date'
                 AND object_id = OBJECT_ID('dbo.location_tracking'))
BEGIN
    CREATE NONCLUSTERED INDEX [IX_loc_track_rep_date]
        ON [dbo].[location_tracking] ([company_code] ASC, [rep_id] ASC, [session_date] DESC)
        INCLUDE ([session_code], [start_time], [end_time], [points_count], [distance_km], [is_active]);

    PRINT N'✅ Created index: IX_loc_track_rep_date';
END
";
            // Runs the rep/date index script. When the index already exists, the IF skips both the
            // CREATE and the PRINT message.
            ExecuteNonQuery(conn, sql);

            // Creates a filtered index that holds only rows with is_active = 1, ordered by
            // start_time newest first within each company. The optimizer can use it only for
            // queries whose filter matches that predicate. A row leaves the index as soon as
            // is_active becomes 0 or NULL.
            sql = @"IF NOT EXISTS (SELECT 1 FROM sys.indexes
               WHERE name = 'IX_loc_track_active'
                 AND object_id = OBJECT_ID('dbo.location_tracking'))
BEGIN
    CREATE NONCLUSTERED INDEX [IX_loc_track_active]
        ON [dbo].[location_tracking] ([company_code] ASC, [is_active] ASC, [start_time] DESC)
        INCLUDE ([rep_id], [session_code], [points_count])
        WHERE [is_active] = 1;

    PRINT N'✅ Created filtered index: IX_loc_track_active';
END";
            // Runs the active-session index script. It is independent of the rep/date index, so a
            // failure here does not undo that index.
            ExecuteNonQuery(conn, sql);

            // Creates IX_loc_track_sync on company_code and modified_at, newest first, which gives
            // an ordered path to rows changed after a given time. modified_at is set by its
            // default only on insert. An update must set modified_at itself, or a changed row
            // keeps its old position in this ordering.
            sql = @"IF NOT EXISTS (SELECT 1 FROM sys.indexes
               WHERE name = 'IX_loc_track_sync'
                 AND object_id = OBJECT_ID('dbo.location_tracking'))
BEGIN
    CREATE NONCLUSTERED INDEX [IX_loc_track_sync]
        ON [dbo].[location_tracking] ([company_code] ASC, [modified_at] DESC);

    PRINT N'✅ Created sync index: IX_loc_track_sync';
END
";
            // Last of the four scripts. Each one is guarded on its own, so calling the method
            // again changes nothing once the table and all three indexes exist.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  project_categories
        // ============================================================
        private void CreateProjectCategoriesTable(SqlConnection conn)
        {
            // Creates project_categories as a lookup table with no seed rows. Unlike
            // task_priorities and project_statuses, it is empty until categories are entered.
            // color defaults to a fixed hex string and is_active to 1 when an insert omits them.
            // Nothing here makes code unique.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='project_categories' AND xtype='U')
BEGIN
    CREATE TABLE project_categories (
        code            NVARCHAR(20)    NOT NULL,
        aname           NVARCHAR(150)   NULL,
        ename           NVARCHAR(150)   NULL,
        color           NVARCHAR(10)    DEFAULT '#0EA5E9',
        is_active       BIT             DEFAULT 1,
        notes           NVARCHAR(500)   NULL,
        is_deleted      BIT             DEFAULT 0,
        company_id      INT             NULL,
        created_by      INT             NULL,
        created_date    DATETIME        DEFAULT GETDATE(),
        modified_by     INT             NULL,
        modified_date   DATETIME        NULL,
        Iding           INT             NULL,
        pc_nm           NVARCHAR(35)    NULL,
        Id              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            // Runs the category script on conn. An existing project_categories table and its rows
            // are left untouched.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  task_priorities
        // ============================================================
        private void CreateTaskPrioritiesTable(SqlConnection conn)
        {
            // Creates task_priorities and, inside the same BEGIN block, inserts five seed rows,
            // TP-0001 to TP-0005, with sort_order 1 to 5. The insert runs only in the call that
            // creates the table, so a later run never restores seed rows that were edited or
            // deleted. Each seed row gets company_id 1, created_by 1, Iding 1, and 'SYSTEM' in
            // both Notes and pc_nm. The column list leaves out Id, so the identity fills it as 1
            // to 5 on a fresh table.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='task_priorities' AND xtype='U')
BEGIN
    CREATE TABLE task_priorities (
        code            NVARCHAR(20)    NOT NULL,
        aname           NVARCHAR(150)   NULL,
        ename           NVARCHAR(150)   NULL,
        icon            NVARCHAR(10)    DEFAULT N'🔵',
        color           NVARCHAR(10)    DEFAULT '#3B82F6',
        sort_order      INT             DEFAULT 0,
        Notes  NVARCHAR(500)    NULL,
        is_deleted      BIT             DEFAULT 0,
        company_id      INT             NULL,
        created_by      INT             NULL,
        created_date    DATETIME        DEFAULT GETDATE(),
        modified_by     INT             NULL,
        modified_date   DATETIME        NULL,
        Iding           INT             NULL,
        pc_nm           NVARCHAR(35)    NULL,
         Id              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )

    INSERT INTO task_priorities (code, aname, ename, icon, color, sort_order,Notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm) VALUES
    (N'TP-0001', N'حرجة', N'Critical', N'🔴', '#EF4444', 1, N'SYSTEM', 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'TP-0002', N'عالية', N'High', N'🟠', '#F97316', 2, N'SYSTEM', 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'TP-0003', N'متوسطة', N'Medium', N'🟡', '#F59E0B', 3, N'SYSTEM', 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'TP-0004', N'عادية', N'Normal', N'🔵', '#3B82F6', 4, N'SYSTEM', 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'TP-0005', N'منخفضة', N'Low', N'⚪', '#94A3B8', 5, N'SYSTEM', 0, 1, 1, GETDATE(), 1, N'SYSTEM')
END";
            // Runs the priority script. The seeds arrive in the same batch as the CREATE, so a new
            // table is never left empty by this call.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  project_statuses
        // ============================================================
        private void CreateProjectStatusesTable(SqlConnection conn)
        {
            // Creates project_statuses and seeds six rows, PS-0001 to PS-0006, again only in the
            // call that creates the table. Only PS-0005 (Completed) and PS-0006 (Cancelled) have
            // is_final = 1; the other four have 0. All six rows are active. Unlike the priority
            // seed, this insert leaves notes NULL.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='project_statuses' AND xtype='U')
BEGIN
    CREATE TABLE project_statuses (
        code            NVARCHAR(20)    NOT NULL,
        aname           NVARCHAR(150)   NULL,
        ename           NVARCHAR(150)   NULL,
        color           NVARCHAR(10)    DEFAULT '#64748B',
        sort_order      INT             DEFAULT 0,
        is_final        BIT             DEFAULT 0,
        is_active       BIT             DEFAULT 1,
        notes           NVARCHAR(500)   NULL,
        is_deleted      BIT             DEFAULT 0,
        company_id      INT             NULL,
        created_by      INT             NULL,
        created_date    DATETIME        DEFAULT GETDATE(),
        modified_by     INT             NULL,
        modified_date   DATETIME        NULL,
        Iding           INT             NULL,
        pc_nm           NVARCHAR(35)    NULL,
        Id              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )

    INSERT INTO project_statuses (code, aname, ename, color, sort_order, is_final, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm) VALUES
    (N'PS-0001', N'مخطط', N'Planned', '#94A3B8', 1, 0, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'PS-0002', N'قيد التنفيذ', N'In Progress', '#3B82F6', 2, 0, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'PS-0003', N'متوقف', N'On Hold', '#F59E0B', 3, 0, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'PS-0004', N'مراجعة', N'Under Review', '#8B5CF6', 4, 0, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'PS-0005', N'مكتمل', N'Completed', '#22C55E', 5, 1, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'PS-0006', N'ملغي', N'Cancelled', '#EF4444', 6, 1, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM')
END";
            // Runs the status script on conn. Reruns neither add nor change the six seeded
            // statuses.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  projects
        // ============================================================
        private void CreateProjectsTable(SqlConnection conn)
        {
            // Creates projects. category_id and status_id are NVARCHAR(20) with no foreign key
            // declared, so the table does not check them against project_categories or
            // project_statuses. manager_code and client_name are free text as well. completion_pct
            // is DECIMAL(5,2), so it can hold values up to 999.99, and no check keeps it at or
            // below 100. budget and completion_pct default to 0 and is_active to 1.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='projects' AND xtype='U')
BEGIN
    CREATE TABLE projects (
        code            NVARCHAR(20)    NOT NULL,
        aname           NVARCHAR(200)   NULL,
        ename           NVARCHAR(200)   NULL,
        description     NVARCHAR(2000)  NULL,
        category_id     NVARCHAR(20)               NULL,
        status_id       NVARCHAR(20)               NULL,
        manager_code    NVARCHAR(20)    NULL,
        client_name     NVARCHAR(200)   NULL,
        start_date      DATE            NULL,
        end_date        DATE            NULL,
        actual_end_date DATE            NULL,
        budget          DECIMAL(18,2)   DEFAULT 0,
        completion_pct  DECIMAL(5,2)             DEFAULT 0,
        is_active       BIT             DEFAULT 1,
        notes           NVARCHAR(1000)  NULL,
        is_deleted      BIT             DEFAULT 0,
        company_id      INT             NULL,
        created_by      INT             NULL,
        created_date    DATETIME        DEFAULT GETDATE(),
        modified_by     INT             NULL,
        modified_date   DATETIME        NULL,
        Iding           INT             NULL,
        pc_nm           NVARCHAR(35)    NULL,
        Id              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            // Runs the project script. The table is created once, with no later column migration
            // in this method.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  project_phases
        // ============================================================
        private void CreateProjectPhasesTable(SqlConnection conn)
        {
            // Creates project_phases. Each row holds its project_id as text and its own code. No
            // unique key covers project_id and code, so duplicates are accepted. sort_order
            // defaults to 0, so phases inserted without an order all share 0. phase_status starts
            // as 'Planned'.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='project_phases' AND xtype='U')
BEGIN
    CREATE TABLE project_phases (
        project_id      NVARCHAR(20)               NOT NULL,
        code            NVARCHAR(20)    NOT NULL,
        aname           NVARCHAR(200)   NULL,
        ename           NVARCHAR(200)   NULL,
        sort_order      INT             DEFAULT 0,
        start_date      DATE            NULL,
        end_date        DATE            NULL,
        actual_end_date DATE            NULL,
        completion_pct  DECIMAL(5,2)             DEFAULT 0,
        phase_status    NVARCHAR(20)    DEFAULT N'Planned',
        notes           NVARCHAR(1000)  NULL,
        is_deleted      BIT             DEFAULT 0,
        company_id      INT             NULL,
        created_by      INT             NULL,
        created_date    DATETIME        DEFAULT GETDATE(),
        modified_by     INT             NULL,
        modified_date   DATETIME        NULL,
        Iding           INT             NULL,
        pc_nm           NVARCHAR(35)    NULL,
        Id              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            // Runs the phase script on conn. An existing project_phases table is left as it is.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  project_tasks
        // ============================================================
        private void CreateProjectTasksTable(SqlConnection conn)
        {
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='project_tasks' AND xtype='U')
BEGIN
    CREATE TABLE project_tasks (
        project_id          NVARCHAR(20)              NOT NULL,
        phase_id            NVARCHAR(20)              NULL,
        code                NVARCHAR(20)    NOT NULL,
        aname               NVARCHAR(300)   NULL,
        ename               NVARCHAR(300)   NULL,
        description         NVARCHAR(2000)  NULL,
        assigned_to         NVARCHAR(20)    NULL,
        priority_id         NVARCHAR(20)              NULL,
        depends_on_task_id  NVARCHAR(20)              NULL,
        task_status         NVARCHAR(20)    DEFAULT N'Todo',
        start_date          DATE            NULL,
        due_date            DATE            NULL,
        actual_start_date   DATE            NULL,
        actual_end_date     DATE            NULL,
        estimated_hours     DECIMAL(8,2)    DEFAULT 0,
        actual_hours        DECIMAL(8,2)    DEFAULT 0,
        completion_pct      DECIMAL(5,2)             DEFAULT 0,
        notes               NVARCHAR(1000)  NULL,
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
END";
            // Runs the project task script. Like the other creators, it never alters an existing
            // table.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  project_team
        // ============================================================
        private void CreateProjectTeamTable(SqlConnection conn)
        {
            // Creates project_team, linking emp_code to project_id. team_role defaults to 'Member'
            // and allocation_pct to 100. allocation_pct is an INT with no range check, so values
            // above 100 or below 0 are stored as given. No unique key stops the same employee from
            // being listed twice on one project.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='project_team' AND xtype='U')
BEGIN
    CREATE TABLE project_team (
        project_id      NVARCHAR(20)             NOT NULL,
        emp_code        NVARCHAR(20)    NOT NULL,
        team_role       NVARCHAR(50)    DEFAULT N'Member',
        join_date       DATE            NULL,
        leave_date      DATE            NULL,
        allocation_pct  INT             DEFAULT 100,
        notes           NVARCHAR(500)   NULL,
        is_deleted      BIT             DEFAULT 0,
        company_id      INT             NULL,
        created_by      INT             NULL,
        created_date    DATETIME        DEFAULT GETDATE(),
        modified_by     INT             NULL,
        modified_date   DATETIME        NULL,
        Iding           INT             NULL,
        pc_nm           NVARCHAR(35)    NULL,
        Id              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            // Runs the team script on conn. Existing memberships are left untouched.
            ExecuteNonQuery(conn, sql);
        }

        // ============================================================
        //  task_progress
        // ============================================================
        private void CreateTaskProgressTable(SqlConnection conn)
        {
            // Creates task_progress, one entry per recorded change of a task's percentage. For
            // example, a move from 40 to 65 with hours_spent 3.50 stores old_pct 40 and new_pct
            // 65. The percentages are INT, so only whole values fit, unlike the DECIMAL(5,2)
            // completion_pct in project_tasks. project_id is nullable, so an entry may carry only
            // task_id.
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='task_progress' AND xtype='U')
BEGIN
    CREATE TABLE task_progress (
        task_id         NVARCHAR(20)             NOT NULL,
        project_id      NVARCHAR(20)    NULL,
        progress_date   DATE            NOT NULL,
        old_pct         INT             DEFAULT 0,
        new_pct         INT             DEFAULT 0,
        hours_spent     DECIMAL(8,2)    DEFAULT 0,
        notes           NVARCHAR(1000)  NULL,
        is_deleted      BIT             DEFAULT 0,
        company_id      INT             NULL,
        created_by      INT             NULL,
        created_date    DATETIME        DEFAULT GETDATE(),
        modified_by     INT             NULL,
        modified_date   DATETIME        NULL,
        Iding           INT             NULL,
        pc_nm           NVARCHAR(35)    NULL,
        Id              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            // Last creator here. It only creates task_progress and leaves an existing table
            // untouched.
            ExecuteNonQuery(conn, sql);
        }
    }
}
