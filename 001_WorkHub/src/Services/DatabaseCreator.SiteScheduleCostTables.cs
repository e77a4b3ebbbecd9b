/*
 * Creates the SQL Server tables for daily site records, the project schedule and cost budgets,
 * each through its own private method that takes a SqlConnection from the caller. Most methods
 * build one T-SQL batch that checks sysobjects for a user table of that name. Only when none
 * exists does the batch create the table and its nonclustered indexes, and the method then passes
 * the batch to ExecuteNonQuery. The two lookup methods instead hand a table name, a short key, a
 * colour and a fixed list of rows to CreateSimpleLookupTable. No script declares foreign key
 * constraints, so the SQL-building methods can run in any order, and running them again leaves
 * existing tables as they are.
 */
using System.Windows;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        /// <summary>
        /// Neither opens nor closes conn; the caller owns the connection and its state. This method
        /// only supplies the daily progress script to ExecuteNonQuery.
        /// </summary>
        private void CreateSiteWorkProgressTable(SqlConnection conn)
        {
            // The IF NOT EXISTS guard matches on name and xtype 'U' alone, so any user table
            // called site_work_progress skips the whole BEGIN block, indexes included, and a table
            // that already exists is never altered to add a column listed here. Quantities use
            // DECIMAL(18,3) and keep three decimal places. The percentage columns use
            // DECIMAL(5,2), whose largest value is 999.99, while deviation_pct gets DECIMAL(6,2),
            // up to 9999.99 of either sign. The cumulative and percentage columns are plain stored
            // values with DEFAULT 0, so the table never recomputes them when today_qty changes.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_work_progress' AND xtype='U')
BEGIN
    CREATE TABLE site_work_progress (
        code                NVARCHAR(20)    NOT NULL,       -- WP-0001
        entry_date          DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        activity_code       NVARCHAR(20)    NULL,
        item_desc           NVARCHAR(500)   NULL,           -- البند
        location            NVARCHAR(200)   NULL,           -- الموقع داخل المشروع
        unit_code           NVARCHAR(20)    NULL,           -- FK measurement_units
        total_qty           DECIMAL(18,3)   DEFAULT 0,
        planned_to_date     DECIMAL(18,3)   DEFAULT 0,
        prev_qty            DECIMAL(18,3)   DEFAULT 0,      -- المنفذ السابق
        today_qty           DECIMAL(18,3)   DEFAULT 0,      -- المنفذ اليوم
        cumulative_qty      DECIMAL(18,3)   DEFAULT 0,      -- التراكمي
        actual_pct          DECIMAL(5,2)    DEFAULT 0,
        planned_pct         DECIMAL(5,2)    DEFAULT 0,
        deviation_pct       DECIMAL(6,2)    DEFAULT 0,
        responsible         NVARCHAR(20)    NULL,
        progress_status     NVARCHAR(20)    DEFAULT N'InProgress',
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

    CREATE NONCLUSTERED INDEX IX_swp_project ON site_work_progress(project_code)
    CREATE NONCLUSTERED INDEX IX_swp_date    ON site_work_progress(entry_date)
    CREATE NONCLUSTERED INDEX IX_swp_company ON site_work_progress(company_id)
END";
            // The three indexes are created inside the same BEGIN...END as the table. If the table
            // already exists but an index was dropped, running this again does not restore the
            // index.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Rows here, as in every table in this file, are keyed by the identity Id. The code column
        /// is only NOT NULL and has no unique constraint, so the database does not reject two
        /// requests with the same code.
        /// </summary>
        private void CreateSiteInspectionRequestsTable(SqlConnection conn)
        {
            // inspection_datetime is DATETIME and keeps the time of the appointment, whereas
            // request_date and result_date are DATE and hold no time part. The type column is
            // described as pointing to site_inspection_types, but no constraint is declared, so
            // any string up to 20 characters is accepted. reinspection_no and waiting_days get 0
            // only when an INSERT omits them. An explicit NULL is stored as NULL, because neither
            // column is NOT NULL.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_inspection_requests' AND xtype='U')
BEGIN
    CREATE TABLE site_inspection_requests (
        code                NVARCHAR(20)    NOT NULL,       -- IR-0001
        request_date        DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        inspection_type     NVARCHAR(20)    NULL,           -- FK site_inspection_types
        activity_code       NVARCHAR(20)    NULL,
        item_desc           NVARCHAR(500)   NULL,
        location            NVARCHAR(200)   NULL,
        inspection_datetime DATETIME        NULL,           -- موعد الفحص
        engineer_code       NVARCHAR(20)    NULL,
        consultant_name     NVARCHAR(200)   NULL,
        result              NVARCHAR(30)    NULL,           -- مقبول/مقبول مع ملاحظات/مرفوض/إعادة فحص/قيد المراجعة
        result_date         DATE            NULL,
        reinspection_no     INT             DEFAULT 0,
        request_status      NVARCHAR(20)    DEFAULT N'Open',
        waiting_days        INT             DEFAULT 0,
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

    CREATE NONCLUSTERED INDEX IX_sir_project ON site_inspection_requests(project_code)
    CREATE NONCLUSTERED INDEX IX_sir_status  ON site_inspection_requests(request_status)
    CREATE NONCLUSTERED INDEX IX_sir_company ON site_inspection_requests(company_id)
END";
            // The request_status index lets lookups by status seek instead of scanning the whole
            // table. It is a plain index and does not filter out rows whose is_deleted is 1.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Hands the site_ncr script to ExecuteNonQuery on the caller's connection and reports
        /// nothing itself.
        /// </summary>
        private void CreateSiteNcrTable(SqlConnection conn)
        {
            // severity_code is NVARCHAR(20) with no constraint, so its link to task_priorities
            // exists only in the column comment. treatment_cost is DECIMAL(18,2): two decimal
            // places and up to 16 integer digits. close_days is a stored INT and is not derived
            // from ncr_date and close_date. A row that gets a close_date still reads close_days 0
            // unless the writer also sets it.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_ncr' AND xtype='U')
BEGIN
    CREATE TABLE site_ncr (
        code                NVARCHAR(20)    NOT NULL,       -- NCR-0001
        ncr_date            DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        item_desc           NVARCHAR(500)   NULL,
        location            NVARCHAR(200)   NULL,
        description         NVARCHAR(2000)  NULL,
        severity_code       NVARCHAR(20)    NULL,           -- FK task_priorities (حرجة/عالية/...)
        cause_party         NVARCHAR(200)   NULL,           -- المسبب
        immediate_action    NVARCHAR(1000)  NULL,
        corrective_action   NVARCHAR(1000)  NULL,
        responsible         NVARCHAR(20)    NULL,
        due_date            DATE            NULL,
        close_date          DATE            NULL,
        close_days          INT             DEFAULT 0,
        ncr_status          NVARCHAR(20)    DEFAULT N'Open',
        treatment_cost      DECIMAL(18,2)   DEFAULT 0,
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

    CREATE NONCLUSTERED INDEX IX_ncr_project ON site_ncr(project_code)
    CREATE NONCLUSTERED INDEX IX_ncr_status  ON site_ncr(ncr_status)
    CREATE NONCLUSTERED INDEX IX_ncr_company ON site_ncr(company_id)
END";
            // The batch has no GO separators. The CREATE INDEX statements can still name site_ncr
            // because they run after CREATE TABLE inside the same block.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Runs the site_safety script. Like the other site tables, it takes project_code as NOT
        /// NULL, so an INSERT without a project fails.
        /// </summary>
        private void CreateSiteSafetyTable(SqlConnection conn)
        {
            // record_type is NVARCHAR(50) rather than the NVARCHAR(20) used for coded columns, and
            // takes the text labels shown in its column comment. delay_days is stored with DEFAULT
            // 0 and is not computed from due_date or close_date. safety_status starts as N'Open'
            // when an INSERT omits it.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_safety' AND xtype='U')
BEGIN
    CREATE TABLE site_safety (
        code                NVARCHAR(20)    NOT NULL,       -- SF-0001
        safety_date         DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        record_type         NVARCHAR(50)    NULL,           -- ملاحظة/حادث/حادث وشيك
        location            NVARCHAR(200)   NULL,
        description         NVARCHAR(2000)  NULL,
        severity_code       NVARCHAR(20)    NULL,
        person_involved     NVARCHAR(200)   NULL,           -- اسم العامل/المقاول
        immediate_action    NVARCHAR(1000)  NULL,
        corrective_action   NVARCHAR(1000)  NULL,
        responsible         NVARCHAR(20)    NULL,
        due_date            DATE            NULL,
        close_date          DATE            NULL,
        safety_status       NVARCHAR(20)    DEFAULT N'Open',
        delay_days          INT             DEFAULT 0,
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

    CREATE NONCLUSTERED INDEX IX_sfty_project ON site_safety(project_code)
    CREATE NONCLUSTERED INDEX IX_sfty_status  ON site_safety(safety_status)
    CREATE NONCLUSTERED INDEX IX_sfty_company ON site_safety(company_id)
END";
            // The status and company indexes are separate single-column indexes; no composite
            // index covers both columns.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Runs the site_obstacles script on the caller's connection.
        /// </summary>
        private void CreateSiteObstaclesTable(SqlConnection conn)
        {
            // impact_start and impact_end are separate DATE columns, and delay_days is stored
            // apart from them. A row with an impact from the 1st to the 10th of a month still
            // reads delay_days 0 until a writer fills it. liable_party holds up to 200 characters
            // of free text, while internal_owner is a 20-character code column. estimated_cost
            // keeps two decimal places.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_obstacles' AND xtype='U')
BEGIN
    CREATE TABLE site_obstacles (
        code                NVARCHAR(20)    NOT NULL,       -- OB-0001
        log_date            DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        category_code       NVARCHAR(20)    NULL,           -- FK site_obstacle_categories
        description         NVARCHAR(2000)  NULL,
        affected_activity   NVARCHAR(500)   NULL,
        impact_start        DATE            NULL,
        impact_end          DATE            NULL,
        delay_days          INT             DEFAULT 0,
        estimated_cost      DECIMAL(18,2)   DEFAULT 0,
        liable_party        NVARCHAR(200)   NULL,           -- الطرف المسؤول
        internal_owner      NVARCHAR(20)    NULL,           -- المسؤول الداخلي
        required_action     NVARCHAR(1000)  NULL,
        due_date            DATE            NULL,
        close_date          DATE            NULL,
        obstacle_status     NVARCHAR(20)    DEFAULT N'Open',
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

    CREATE NONCLUSTERED INDEX IX_obst_project ON site_obstacles(project_code)
    CREATE NONCLUSTERED INDEX IX_obst_status  ON site_obstacles(obstacle_status)
    CREATE NONCLUSTERED INDEX IX_obst_company ON site_obstacles(company_id)
END";
            // Like the other scripts, this one is sent as a single batch; any error inside it is
            // raised by ExecuteNonQuery.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Runs the site_photos script. This table has no status, due or close columns, so it only
        /// stores entries and does not track follow-up.
        /// </summary>
        private void CreateSitePhotosTable(SqlConnection conn)
        {
            // file_name, file_path and blob_url are independent nullable columns, and the table
            // does not require any of them to be filled. latitude and longitude are DECIMAL(10,7),
            // which allows three integer digits and seven decimal places. That range, up to
            // ±999.9999999, covers ±90 and ±180 degrees.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_photos' AND xtype='U')
BEGIN
    CREATE TABLE site_photos (
        code                NVARCHAR(20)    NOT NULL,       -- PH-0001
        photo_date          DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        activity_code       NVARCHAR(20)    NULL,
        item_desc           NVARCHAR(500)   NULL,
        location            NVARCHAR(200)   NULL,
        description         NVARCHAR(1000)  NULL,
        file_name           NVARCHAR(300)   NULL,
        file_path           NVARCHAR(500)   NULL,
        blob_url            NVARCHAR(500)   NULL,
        engineer_code       NVARCHAR(20)    NULL,
        latitude            DECIMAL(10,7)   NULL,
        longitude           DECIMAL(10,7)   NULL,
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

    CREATE NONCLUSTERED INDEX IX_sph_project ON site_photos(project_code)
    CREATE NONCLUSTERED INDEX IX_sph_date    ON site_photos(photo_date)
    CREATE NONCLUSTERED INDEX IX_sph_company ON site_photos(company_id)
END";
            // photo_date is indexed here, where the other site tables index their status column,
            // so date-range lookups can seek.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Runs the site_consultant_visits script on the caller's connection.
        /// </summary>
        private void CreateSiteConsultantVisitsTable(SqlConnection conn)
        {
            // completion_pct is DECIMAL(9,2), so it accepts values above 999.99. site_meetings
            // uses DECIMAL(5,2) for its completion_pct, and a value such as 1200.00 fits here but
            // not there. Each row has its own responsible, due_date, close_date and visit_status,
            // so follow-up is tracked row by row.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_consultant_visits' AND xtype='U')
BEGIN
    CREATE TABLE site_consultant_visits (
        code                NVARCHAR(20)    NOT NULL,       -- CV-0001
        visit_date          DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        consultant_firm     NVARCHAR(200)   NULL,           -- جهة الاستشاري (دار الهندسة…)
        visitor_name        NVARCHAR(200)   NULL,           -- اسم الزائر
        visitor_role        NVARCHAR(100)   NULL,           -- صفته
        visit_scope         NVARCHAR(300)   NULL,           -- نطاق الزيارة
        observation         NVARCHAR(1000)  NULL,           -- الملاحظة / التوجيه
        required_action     NVARCHAR(1000)  NULL,           -- الإجراء المطلوب
        responsible         NVARCHAR(20)    NULL,
        priority_code       NVARCHAR(20)    NULL,
        due_date            DATE            NULL,
        close_date          DATE            NULL,
        visit_status        NVARCHAR(20)    DEFAULT N'Open',
        delay_days          INT             DEFAULT 0,
        completion_pct      DECIMAL(9,2)    DEFAULT 0,
        reference           NVARCHAR(200)   NULL,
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

    CREATE NONCLUSTERED INDEX IX_scv_project ON site_consultant_visits(project_code)
    CREATE NONCLUSTERED INDEX IX_scv_date    ON site_consultant_visits(visit_date)
    CREATE NONCLUSTERED INDEX IX_scv_company ON site_consultant_visits(company_id)
END";
            // The three indexes follow the project, date and company pattern used for the other
            // dated site tables.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Runs the site_handovers script on the caller's connection.
        /// </summary>
        private void CreateSiteHandoversTable(SqlConnection conn)
        {
            // handover_type and result are expected to hold the English codes listed in their
            // column comments. The longest, AcceptedWithNotes, is 17 characters and fits the
            // NVARCHAR(30) result column. The warranty has only a start date and a month count,
            // with no end-date column. The end is derived by readers, for example DATEADD(month,
            // 12, warranty_start) when warranty_months is 12. warranty_months defaults to 0.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_handovers' AND xtype='U')
BEGIN
    CREATE TABLE site_handovers (
        code                NVARCHAR(20)    NOT NULL,       -- HO-0001
        handover_date       DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        handover_type       NVARCHAR(20)    NULL,           -- Item / Partial / Preliminary / Final
        activity_code       NVARCHAR(20)    NULL,
        item_desc           NVARCHAR(500)   NULL,           -- البند المستلم
        location            NVARCHAR(200)   NULL,
        handover_pct        DECIMAL(9,2)    DEFAULT 0,      -- نسبة الأعمال المستلمة
        consultant_name     NVARCHAR(200)   NULL,           -- المستلم عن الاستشاري
        engineer_code       NVARCHAR(20)    NULL,           -- المهندس المسلّم
        result              NVARCHAR(30)    NULL,           -- Accepted / AcceptedWithNotes / Rejected
        snag_note           NVARCHAR(1000)  NULL,           -- ملاحظة الاستلام
        responsible         NVARCHAR(20)    NULL,
        due_date            DATE            NULL,
        close_date          DATE            NULL,
        handover_status     NVARCHAR(20)    DEFAULT N'Open',
        delay_days          INT             DEFAULT 0,
        warranty_start      DATE            NULL,           -- بداية فترة الضمان
        warranty_months     INT             DEFAULT 0,
        reference           NVARCHAR(200)   NULL,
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

    CREATE NONCLUSTERED INDEX IX_sho_project ON site_handovers(project_code)
    CREATE NONCLUSTERED INDEX IX_sho_date    ON site_handovers(handover_date)
    CREATE NONCLUSTERED INDEX IX_sho_company ON site_handovers(company_id)
END";
            // The handover_date index supports lookups by date; the table has no index on
            // handover_status.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Runs the site_meetings script on the caller's connection.
        /// </summary>
        private void CreateSiteMeetingsTable(SqlConnection conn)
        {
            // Each row carries its own subject_decision, responsible, due_date, status and
            // completion_pct, so tracking happens per row rather than per meeting date.
            // meeting_type and priority_code name lookup tables only in their column comments, and
            // no constraint checks them. completion_pct tops out at 999.99.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_meetings' AND xtype='U')
BEGIN
    CREATE TABLE site_meetings (
        code                NVARCHAR(20)    NOT NULL,       -- MN-0001
        meeting_date        DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        meeting_type        NVARCHAR(20)    NULL,           -- FK site_meeting_types
        subject_decision    NVARCHAR(2000)  NULL,           -- الموضوع/القرار
        responsible         NVARCHAR(20)    NULL,
        priority_code       NVARCHAR(20)    NULL,           -- FK task_priorities
        due_date            DATE            NULL,
        close_date          DATE            NULL,
        meeting_status      NVARCHAR(20)    DEFAULT N'Open',
        delay_days          INT             DEFAULT 0,
        completion_pct      DECIMAL(5,2)    DEFAULT 0,
        reference           NVARCHAR(200)   NULL,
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

    CREATE NONCLUSTERED INDEX IX_smtg_project ON site_meetings(project_code)
    CREATE NONCLUSTERED INDEX IX_smtg_status  ON site_meetings(meeting_status)
    CREATE NONCLUSTERED INDEX IX_smtg_company ON site_meetings(company_id)
END";
            // Once this batch has run, later runs find site_meetings in sysobjects and do nothing.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Passes CreateSimpleLookupTable the table name, the key "act_types", the colour #8B5CF6
        /// and six rows. Its behaviour with these values is defined by that method.
        /// </summary>
        private void CreateScheduleActivityTypesTable(SqlConnection conn)
        {
            // Each tuple holds a code, an Arabic label, an English label and a hex colour, and the
            // codes run AT-0001 to AT-0006. These codes fit the NVARCHAR(20) activity_type column
            // in schedule_activities, which names this table in its column comment.
            CreateSimpleLookupTable(conn, "schedule_activity_types", "act_types", "#8B5CF6", new[]
            {
                ("AT-0001", "نشاط",        "Activity",   "#3B82F6"),
                ("AT-0002", "معلم رئيسي", "Milestone",  "#8B5CF6"),
                ("AT-0003", "اعتماد",     "Approval",   "#F59E0B"),
                ("AT-0004", "توريد",      "Supply",     "#14B8A6"),
                ("AT-0005", "اختبار",     "Testing",    "#06B6D4"),
                ("AT-0006", "تسليم",      "Handover",   "#22C55E"),
            });
        }

        /// <summary>
        /// Runs the schedule_activities script on the caller's connection.
        /// </summary>
        private void CreateScheduleActivitiesTable(SqlConnection conn)
        {
            // code (NVARCHAR(20)) and activity_code (NVARCHAR(30)) are separate columns.
            // predecessor_code has the same width as activity_code and holds a single predecessor
            // per row. relation_type is NVARCHAR(5) and defaults to N'FS'. activity_weight is
            // DECIMAL(9,6), so a weight of 1/8 is stored as 0.125000. No CHECK enforces the 0-1
            // range in its column comment. planned_duration is stored on its own and is not
            // derived from planned_start and planned_finish.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='schedule_activities' AND xtype='U')
BEGIN
    CREATE TABLE schedule_activities (
        code                NVARCHAR(20)    NOT NULL,       -- SA-0001
        project_code        NVARCHAR(20)    NOT NULL,
        wbs                 NVARCHAR(30)    NULL,           -- رمز WBS (01 / 01.02 ...)
        activity_code       NVARCHAR(30)    NULL,           -- كود النشاط داخل المشروع (01-001)
        work_group          NVARCHAR(200)   NULL,           -- مجموعة العمل
        activity_name       NVARCHAR(500)   NULL,
        activity_type       NVARCHAR(20)    NULL,           -- FK schedule_activity_types
        planned_duration    INT             DEFAULT 0,      -- بالأيام
        planned_start       DATE            NULL,
        planned_finish      DATE            NULL,
        actual_start        DATE            NULL,
        actual_finish       DATE            NULL,
        predecessor_code    NVARCHAR(30)    NULL,           -- النشاط السابق
        relation_type       NVARCHAR(5)     DEFAULT N'FS',  -- FS / SS / FF / SF
        lag_days            INT             DEFAULT 0,      -- فترة السماح
        responsible         NVARCHAR(20)    NULL,           -- FK employees.emp_code
        priority_code       NVARCHAR(20)    NULL,           -- FK task_priorities
        activity_weight     DECIMAL(9,6)    DEFAULT 0,      -- وزن النشاط ضمن المشروع (0-1)
        planned_pct         DECIMAL(5,2)    DEFAULT 0,
        actual_pct          DECIMAL(5,2)    DEFAULT 0,
        deviation_pct       DECIMAL(6,2)    DEFAULT 0,
        activity_status     NVARCHAR(20)    DEFAULT N'NotStarted', -- NotStarted/InProgress/Delayed/Done/OnHold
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

    CREATE NONCLUSTERED INDEX IX_sact_project ON schedule_activities(project_code)
    CREATE NONCLUSTERED INDEX IX_sact_status  ON schedule_activities(activity_status)
    CREATE NONCLUSTERED INDEX IX_sact_company ON schedule_activities(company_id)
END";
            // The status index lets rows be picked by activity_status, which starts as
            // N'NotStarted' when omitted.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Runs the schedule_milestones script on the caller's connection.
        /// </summary>
        private void CreateScheduleMilestonesTable(SqlConnection conn)
        {
            // deviation_days is stored with DEFAULT 0 and is not computed. A milestone planned for
            // the 10th and done on the 15th still reads 0 until a writer sets it. is_contractual
            // defaults to 0. Unlike most tables here, this one gets only project and company
            // indexes and none on milestone_status.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='schedule_milestones' AND xtype='U')
BEGIN
    CREATE TABLE schedule_milestones (
        code                NVARCHAR(20)    NOT NULL,       -- MS-0001
        project_code        NVARCHAR(20)    NOT NULL,
        milestone_name      NVARCHAR(500)   NULL,
        planned_date        DATE            NULL,
        actual_date         DATE            NULL,
        deviation_days      INT             DEFAULT 0,
        responsible         NVARCHAR(20)    NULL,
        milestone_status    NVARCHAR(20)    DEFAULT N'NotStarted',
        is_contractual      BIT             DEFAULT 0,      -- التزام تعاقدي؟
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

    CREATE NONCLUSTERED INDEX IX_smst_project ON schedule_milestones(project_code)
    CREATE NONCLUSTERED INDEX IX_smst_company ON schedule_milestones(company_id)
END";
            // If this batch fails partway, for example on one of the index statements, the
            // exception reaches the caller through ExecuteNonQuery.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Runs the schedule_weekly_updates script on the caller's connection.
        /// </summary>
        private void CreateScheduleWeeklyUpdatesTable(SqlConnection conn)
        {
            // activity_name is stored in this table as its own column, so renaming an activity in
            // schedule_activities does not change existing update rows. week_no defaults to 0, so
            // a row inserted without a week number is filed under week 0.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='schedule_weekly_updates' AND xtype='U')
BEGIN
    CREATE TABLE schedule_weekly_updates (
        code                NVARCHAR(20)    NOT NULL,       -- WU-0001
        project_code        NVARCHAR(20)    NOT NULL,
        week_no             INT             DEFAULT 0,
        report_date         DATE            NULL,
        activity_code       NVARCHAR(30)    NULL,           -- كود النشاط
        activity_name       NVARCHAR(500)   NULL,
        responsible         NVARCHAR(20)    NULL,
        planned_pct         DECIMAL(5,2)    DEFAULT 0,
        actual_pct          DECIMAL(5,2)    DEFAULT 0,
        deviation_pct       DECIMAL(6,2)    DEFAULT 0,
        done_this_week      NVARCHAR(2000)  NULL,
        planned_next_week   NVARCHAR(2000)  NULL,
        obstacle            NVARCHAR(1000)  NULL,
        mgmt_support        NVARCHAR(1000)  NULL,           -- المطلوب من الإدارة
        corrective_action   NVARCHAR(1000)  NULL,
        close_date          DATE            NULL,
        update_status       NVARCHAR(20)    DEFAULT N'Open',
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

    CREATE NONCLUSTERED INDEX IX_swu_project ON schedule_weekly_updates(project_code)
    CREATE NONCLUSTERED INDEX IX_swu_week    ON schedule_weekly_updates(project_code, week_no)
    CREATE NONCLUSTERED INDEX IX_swu_company ON schedule_weekly_updates(company_id)
END";
            // The composite (project_code, week_no) index serves lookups of one week within one
            // project. The single-column project index sits beside it as a separate index.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Passes CreateSimpleLookupTable the table name, the key "cost_cat", the colour #0EA5E9
        /// and seven rows. None of the rows uses that colour itself.
        /// </summary>
        private void CreateCostCategoriesTable(SqlConnection conn)
        {
            // The codes run CC-0001 to CC-0007, and each is under the 20-character width of the
            // category_code column in cost_budget_items.
            CreateSimpleLookupTable(conn, "cost_categories", "cost_cat", "#0EA5E9", new[]
            {
                ("CC-0001", "مواد",         "Materials",       "#3B82F6"),
                ("CC-0002", "عمالة",        "Labor",           "#F59E0B"),
                ("CC-0003", "معدات",        "Equipment",       "#14B8A6"),
                ("CC-0004", "مقاول باطن",   "Subcontractor",   "#8B5CF6"),
                ("CC-0005", "مصاريف عامة",  "Overheads",       "#64748B"),
                ("CC-0006", "نقل ومواصلات", "Transportation",  "#06B6D4"),
                ("CC-0007", "أخرى",          "Other",           "#94A3B8"),
            });
        }

        /// <summary>
        /// Runs the cost_budget_items script on the caller's connection.
        /// </summary>
        private void CreateCostBudgetItemsTable(SqlConnection conn)
        {
            // remaining_amount, cost_variance, cpi and earned_value are ordinary columns with
            // DEFAULT 0, not computed columns. A row that nobody has updated reads 0 in all of
            // them, and keeping them in step with budget_amount and actual_amount is up to the
            // code that writes rows. cpi is DECIMAL(9,4), so a ratio of 0.95 is stored as 0.9500
            // and the largest value is 99999.9999. budget_status starts as N'OnBudget'.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='cost_budget_items' AND xtype='U')
BEGIN
    CREATE TABLE cost_budget_items (
        code                NVARCHAR(20)    NOT NULL,       -- BG-0001
        project_code        NVARCHAR(20)    NOT NULL,
        wbs                 NVARCHAR(30)    NULL,
        cost_code           NVARCHAR(30)    NULL,           -- كود التكلفة
        category_code       NVARCHAR(20)    NULL,           -- FK cost_categories
        item_desc           NVARCHAR(500)   NULL,
        budget_amount       DECIMAL(18,2)   DEFAULT 0,      -- الميزانية
        committed_amount    DECIMAL(18,2)   DEFAULT 0,      -- الالتزامات (محسوبة/مُدخلة)
        actual_amount       DECIMAL(18,2)   DEFAULT 0,      -- التكلفة الفعلية
        remaining_amount    DECIMAL(18,2)   DEFAULT 0,      -- المتبقي
        cost_variance       DECIMAL(18,2)   DEFAULT 0,      -- انحراف التكلفة
        cpi                 DECIMAL(9,4)    DEFAULT 0,      -- مؤشر أداء التكلفة
        earned_value        DECIMAL(18,2)   DEFAULT 0,      -- القيمة المكتسبة
        budget_status       NVARCHAR(20)    DEFAULT N'OnBudget', -- OnBudget/Warning/Over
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

    CREATE NONCLUSTERED INDEX IX_cbi_project ON cost_budget_items(project_code)
    CREATE NONCLUSTERED INDEX IX_cbi_company ON cost_budget_items(company_id)
END";
            // This is the last table in this part of the class. Like every other SQL-building
            // method here, it returns once ExecuteNonQuery completes.
            ExecuteNonQuery(conn, sql);
        }
    }
}
