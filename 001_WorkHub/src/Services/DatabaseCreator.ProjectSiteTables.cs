/*
 * Builds the project-site part of the database schema. Each method sends one T-SQL script to
 * ExecuteNonQuery on the given connection, and that script creates a table and its indexes only
 * when no user table of that name exists, so every method can run again on an existing database
 * without error. Two of the scripts also carry in-place migrations that bring tables created with
 * an older layout up to the current columns. The small lookup tables share one generator,
 * CreateSimpleLookupTable, which creates the table and then inserts a fixed seed list only into an
 * empty table. Relations marked FK in the column comments are not declared as constraints: the
 * scripts create only clustered identity primary keys and nonclustered indexes.
 */
using System.Data.SqlClient;
using System.Linq;


namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        // ─── خطة الاحتياج الأولي + تخصيص الفعلي (الهيكل التنظيمي للمشروع) ───────────
        private void project_manpower_planTable(SqlConnection conn)
        {
            // Each row is one position needed on a project, for headcount people at a budgeted
            // cost each, with status starting at Open. budgeted_total is an ordinary stored
            // column, not a computed one, so whatever writes a row has to fill it in; the database
            // only defaults it to 0. The existence check looks in sysobjects with xtype 'U', so
            // only a user table of this name counts as already present.
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='project_manpower_plan' AND xtype='U')
BEGIN
    CREATE TABLE project_manpower_plan (
        project_code        NVARCHAR(20)    NOT NULL,       -- FK → projects.code
        position_code       NVARCHAR(20)    NOT NULL,       -- auto: PMP-0001
        job_title_id        INT             NULL,           -- FK → job_titles.Id
        position_desc       NVARCHAR(200)   NULL,           -- وصف حر (مثلاً: BMS Operator /FA 1)
        headcount           INT             DEFAULT 1,      -- عدد المطلوب لنفس الوظيفة
        budgeted_salary     DECIMAL(18,2)   DEFAULT 0,      -- الراتب التقديري للواحد
        budgeted_allowances DECIMAL(18,2)   DEFAULT 0,      -- البدلات التقديرية
        budgeted_total      DECIMAL(18,2)   DEFAULT 0,      -- الإجمالي = salary + allowances
        priority            NVARCHAR(10)    DEFAULT 'Normal',-- Critical/High/Normal/Low
        required_from       DATE            NULL,           -- تاريخ الاحتياج
        required_to         DATE            NULL,           -- تاريخ نهاية الاحتياج
        status              NVARCHAR(20)    DEFAULT 'Open', -- Open/Filled/Cancelled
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

    CREATE NONCLUSTERED INDEX IX_manpower_plan_project ON project_manpower_plan(project_code)
    CREATE NONCLUSTERED INDEX IX_manpower_plan_company ON project_manpower_plan(company_id)
END";
            // The guard turns a second run into a no-op. An existing table is left exactly as it
            // is, with no per-column checks, so a column added to this definition later never
            // reaches databases that already have the table.
            ExecuteNonQuery(conn, query);
        }

        /// <summary>
        /// Creates the table that places an actual employee into a planned position. It also
        /// upgrades older copies whose link to the plan was the integer plan_id rather than the
        /// plan's position_code.
        /// </summary>
        private void project_manpower_assignTable(SqlConnection conn)
        {
            // The script runs as one batch. New databases get plan_code straight from CREATE
            // TABLE, so the migration's condition (plan_id present, plan_code absent) is false for
            // them; it fires only on tables with the older layout. Statements that name plan_code
            // go through EXEC because the whole batch compiles before the ADD runs. Step 3 gives
            // assignments with no matching plan row the fixed code PMP-0000 so the column can
            // become NOT NULL. The old index goes before plan_id because SQL Server will not drop
            // a column an index still uses. The UPDATE joins project_manpower_plan, so that table
            // has to exist when this runs.
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='project_manpower_assign' AND xtype='U')
BEGIN
    CREATE TABLE project_manpower_assign (
        plan_code           NVARCHAR(20)    NOT NULL,       -- ✅ FK → project_manpower_plan.position_code (مستقر بعد الـ sync)
        project_code        NVARCHAR(20)    NOT NULL,       -- FK → projects.code (denormalized for speed)
        emp_code            NVARCHAR(20)    NOT NULL,       -- FK → employees.emp_code
        actual_salary       DECIMAL(18,2)   DEFAULT 0,      -- الراتب الفعلي
        actual_allowances   DECIMAL(18,2)   DEFAULT 0,      -- البدلات الفعلية
        actual_total        DECIMAL(18,2)   DEFAULT 0,      -- الإجمالي الفعلي
        start_date          DATE            NULL,           -- تاريخ بداية العمل في المشروع
        end_date            DATE            NULL,           -- تاريخ نهاية (NULL = لسه شغال)
        status              NVARCHAR(20)    DEFAULT 'Active',-- Active/Transferred/Ended
        transfer_to_project NVARCHAR(20)    NULL,           -- لو اتنقل لمشروع تاني
        transfer_date       DATE            NULL,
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

    CREATE NONCLUSTERED INDEX IX_manpower_assign_plan ON project_manpower_assign(plan_code)
    CREATE NONCLUSTERED INDEX IX_manpower_assign_project ON project_manpower_assign(project_code)
    CREATE NONCLUSTERED INDEX IX_manpower_assign_emp ON project_manpower_assign(emp_code)
    CREATE NONCLUSTERED INDEX IX_manpower_assign_company ON project_manpower_assign(company_id)
END

-- ✅ Migration: الأجهزة اللي عندها الـ schema القديم بـ plan_id INT — نحوّلها لـ plan_code
-- ⚠️ مهم: لازم EXEC('...') للسطور اللي بترجع لـ plan_code لأن SQL Server بيـ parse البatch كله الأول،
--    و لو plan_code لسه ما اتعملش وقت الـ parse، هيدّي 'Invalid column name'.
--    الـ EXEC بيؤجّل الـ compilation لحد التنفيذ، فبعد ALTER TABLE ADD العمود يبقى موجود.
IF EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('project_manpower_assign') AND name = 'plan_id')
   AND NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('project_manpower_assign') AND name = 'plan_code')
BEGIN
    -- 1) ضيف العمود الجديد
    ALTER TABLE project_manpower_assign ADD plan_code NVARCHAR(20) NULL;

    -- 2) املأ القيم من الـ plan الأصلي (EXEC عشان plan_code لسه جديد)
    EXEC('UPDATE a SET plan_code = p.position_code
          FROM project_manpower_assign a
          INNER JOIN project_manpower_plan p ON a.plan_id = p.Id');

    -- 3) خلي العمود NOT NULL
    EXEC('UPDATE project_manpower_assign SET plan_code = N''PMP-0000'' WHERE plan_code IS NULL');
    EXEC('ALTER TABLE project_manpower_assign ALTER COLUMN plan_code NVARCHAR(20) NOT NULL');

    -- 4) شيل الـ index القديم على plan_id
    IF EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_manpower_assign_plan' AND object_id = OBJECT_ID('project_manpower_assign'))
        EXEC('DROP INDEX IX_manpower_assign_plan ON project_manpower_assign');

    -- 5) شيل عمود plan_id القديم
    ALTER TABLE project_manpower_assign DROP COLUMN plan_id;

    -- 6) ضيف index على plan_code
    EXEC('CREATE NONCLUSTERED INDEX IX_manpower_assign_plan ON project_manpower_assign(plan_code)');
END ";
            // Traced example: an assignment with plan_id 7, where plan row Id 7 has position_code
            // PMP-0007, ends with plan_code PMP-0007. IX_manpower_assign_plan keeps its name but
            // now indexes plan_code, so it matches the index a fresh table gets.
            ExecuteNonQuery(conn, query);
        }

        /// <summary>
        /// Creates the table of payment certificates billed on a project, recording what is due on
        /// each and how much has been collected so far.
        /// </summary>
        private void CreateProjectReceivablesTable(SqlConnection conn)
        {
            // certificate_amount, retention, deductions, net_due, collected and remaining are
            // independent stored amounts that all default to 0, and no formula in the schema links
            // them. Any code that changes collected has to keep remaining and collection_status in
            // step itself. collection_status starts at Pending, and its own index supports
            // filtering receivables by status.
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='project_receivables' AND xtype='U')
BEGIN
    CREATE TABLE project_receivables (
        code                NVARCHAR(20)    NOT NULL,       -- رقم المستخلص (RCV-0001)
        project_code        NVARCHAR(20)    NOT NULL,       -- FK → projects.code
        client_name         NVARCHAR(200)   NULL,           -- العميل
        due_date            DATE            NULL,           -- تاريخ الاستحقاق
        certificate_amount  DECIMAL(18,2)   DEFAULT 0,      -- قيمة المستخلص
        retention           DECIMAL(18,2)   DEFAULT 0,      -- محتجزات
        deductions          DECIMAL(18,2)   DEFAULT 0,      -- خصومات
        net_due             DECIMAL(18,2)   DEFAULT 0,      -- صافي المستحق
        collected           DECIMAL(18,2)   DEFAULT 0,      -- المحصل
        remaining           DECIMAL(18,2)   DEFAULT 0,      -- المتبقي
        collection_date     DATE            NULL,           -- تاريخ التحصيل
        collection_status   NVARCHAR(20)    DEFAULT N'Pending', -- Pending/Partial/Collected/Overdue
        invoice_no          NVARCHAR(50)    NULL,           -- رقم الفاتورة (ERP)
        responsible         NVARCHAR(100)   NULL,           -- المسؤول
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

    CREATE NONCLUSTERED INDEX IX_receivables_project ON project_receivables(project_code)
    CREATE NONCLUSTERED INDEX IX_receivables_company ON project_receivables(company_id)
    CREATE NONCLUSTERED INDEX IX_receivables_status  ON project_receivables(collection_status)
END";
            ExecuteNonQuery(conn, query);
        }

        // ─── طلبات التمويل (من المشروع للخزينة/المدير) ────────────────────────────
        private void CreateProjectFundingRequestsTable(SqlConnection conn)
        {
            // approval_status starts at Draft. approved_by holds a 20-character code, not the
            // integer user id kept in created_by. The migration after END sits outside the CREATE
            // block, so it is checked on every call. On a fresh table created_by_emp already
            // exists and nothing happens. A table created without that column gets it added as
            // NULL for all existing rows. No EXEC is needed here because nothing later in the
            // batch refers to the new column.
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='project_funding_requests' AND xtype='U')
BEGIN
    CREATE TABLE project_funding_requests (
        code                NVARCHAR(20)    NOT NULL,       -- رقم الطلب (FR-0001)
        request_date        DATE            NULL,           -- تاريخ الطلب
        project_code        NVARCHAR(20)    NOT NULL,       -- FK → projects.code
        request_type        NVARCHAR(30)    NULL,           -- مواد/عمالة/معدات/دعم مالي/اعتماد
        supplier            NVARCHAR(200)   NULL,           -- الجهة/المورد
        statement           NVARCHAR(500)   NULL,           -- البيان
        amount              DECIMAL(18,2)   DEFAULT 0,      -- المبلغ
        need_date           DATE            NULL,           -- تاريخ الحاجة
        priority            NVARCHAR(10)    DEFAULT N'Normal', -- الأولوية
        justification       NVARCHAR(1000)  NULL,           -- المبرر
        payment_source      NVARCHAR(200)   NULL,           -- مصدر السداد المتوقع
        approval_status     NVARCHAR(20)    DEFAULT N'Draft', -- Draft/Submitted/Approved/Rejected/OnHold
        approved_by         NVARCHAR(20)    NULL,           -- المعتمد
        approval_date       DATE            NULL,
        created_by_emp      NVARCHAR(20)    NULL,           -- مقدّم الطلب (كود الموظف — للطلبات من الموبايل)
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

    CREATE NONCLUSTERED INDEX IX_funding_project ON project_funding_requests(project_code)
    CREATE NONCLUSTERED INDEX IX_funding_company ON project_funding_requests(company_id)
    CREATE NONCLUSTERED INDEX IX_funding_status  ON project_funding_requests(approval_status)
END

-- ✅ Migration: الأجهزة اللي عملت الجدول قبل إضافة created_by_emp (طلبات الموبايل)
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('project_funding_requests') AND name = 'created_by_emp')
BEGIN
    ALTER TABLE project_funding_requests ADD created_by_emp NVARCHAR(20) NULL;
END";
            ExecuteNonQuery(conn, query);
        }

        // ─── جداول قوائم مساندة (Lookup) بسيطة - نفس بنية زمن الإنجاز ───────────────
        private void CreateSimpleLookupTable(SqlConnection conn, string table, string indexPrefix,
            string defaultColor, (string Code, string Aname, string Ename, string Color)[] seeds)
        {
            // table, indexPrefix and defaultColor are written straight into the DDL text, because
            // SQL Server takes neither object names nor DEFAULT values as query parameters. Every
            // lookup table gets the same columns. For table engineer_roles with prefix eng_roles,
            // the index becomes IX_eng_roles_company. defaultColor only fills rows inserted
            // without a color; the seed rows below always supply one.
            string query = $@"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='{table}' AND xtype='U')
BEGIN
    CREATE TABLE {table} (
        code            NVARCHAR(20)    NOT NULL,
        aname           NVARCHAR(150)   NULL,
        ename           NVARCHAR(150)   NULL,
        color           NVARCHAR(10)    DEFAULT '{defaultColor}',
        sort_order      INT             DEFAULT 0,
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

    CREATE NONCLUSTERED INDEX IX_{indexPrefix}_company ON {table}(company_id)
END";
            // The table is created before seeds are looked at, so a call with no seeds still
            // leaves an empty, usable table behind.
            ExecuteNonQuery(conn, query);

            // A null or empty seed array ends the method here, and the table stays empty or as it
            // already was.
            if (seeds == null || seeds.Length == 0) return;

            var rows = new System.Collections.Generic.List<string>();
            // i becomes sort_order, so seeds keep the order the caller lists them in, starting at
            // 1. In engineer_roles, ER-0001 gets 1 and ER-0008 gets 8.
            int i = 1;
            foreach (var s in seeds)
            {
                // Each tuple fills the twelve listed columns in order: code, Arabic name, English
                // name and color from the seed, then sort_order i, is_active 1, is_deleted 0,
                // company_id 1, created_by 1, the current time, Iding 1 and pc_nm SYSTEM. The N
                // prefix makes the names Unicode literals, so the Arabic text is not squeezed
                // through the database's code page.
                rows.Add($"(N'{s.Code}', N'{s.Aname}', N'{s.Ename}', '{s.Color}', {i}, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM')");
                i++;
            }
            // All seeds go into one multi-row INSERT, and only when the table has no rows at all,
            // soft-deleted rows included. Once a table holds anything, seeds are never re-added or
            // updated, so editing a seed list here leaves existing databases unchanged. A single
            // VALUES list in SQL Server accepts at most 1000 rows.
            query = $@"
IF NOT EXISTS (SELECT 1 FROM {table})
BEGIN
    INSERT INTO {table} (code, aname, ename, color, sort_order, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
    VALUES {string.Join(",\n           ", rows)}
END";
            // This second script runs separately from the CREATE script above, so the INSERT
            // compiles against a table that already exists.
            ExecuteNonQuery(conn, query);
        }

        // ─── جداول القوائم المساندة لزمن الإنجاز ──────────────────────────────────
        private void CreateEngineerRolesTable(SqlConnection conn)
        {
            // These are the roles that project_engineers.role_code refers to. Each seed's own
            // color wins over the #0EA5E9 column default, which only fills rows added later
            // without a color.
            CreateSimpleLookupTable(conn, "engineer_roles", "eng_roles", "#0EA5E9", new[]
            {
                (Code: "ER-0001", Aname: "مدير مشروع",     Ename: "Project Manager", Color: "#8B5CF6"),
                (Code: "ER-0002", Aname: "مهندس موقع",     Ename: "Site Engineer", Color: "#0EA5E9"),
                (Code: "ER-0003", Aname: "مهندس تنفيذ",    Ename: "Execution Engineer", Color: "#3B82F6"),
                (Code: "ER-0004", Aname: "مهندس مكتب فني", Ename: "Technical Office", Color: "#14B8A6"),
                (Code: "ER-0005", Aname: "مهندس جودة",     Ename: "QA/QC Engineer", Color: "#22C55E"),
                (Code: "ER-0006", Aname: "مهندس سلامة",    Ename: "HSE Engineer", Color: "#F97316"),
                (Code: "ER-0007", Aname: "مساح",           Ename: "Surveyor", Color: "#06B6D4"),
                (Code: "ER-0008", Aname: "فورمن",          Ename: "Foreman", Color: "#F59E0B"),
            });
        }

        /// <summary>
        /// Creates the per-employee engineering profile: role, specialty and licence number, plus
        /// the flags that allow approving daily reports and closing quality notes.
        /// </summary>
        private void CreateProjectEngineersTable(SqlConnection conn)
        {
            // role_code holds a code such as ER-0002 from engineer_roles, but nothing in the
            // schema checks it against that table. The emp_code index is nonclustered and not
            // unique, and it serves lookups of an employee's profile.
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='project_engineers' AND xtype='U')
BEGIN
    CREATE TABLE project_engineers (
        emp_code            NVARCHAR(20)    NOT NULL,       -- FK employees.emp_code
        role_code           NVARCHAR(20)    NULL,           -- FK engineer_roles
        specialty           NVARCHAR(150)   NULL,           -- مدني / كهرباء / ميكانيكا ...
        phone               NVARCHAR(20)    NULL,
        license_no          NVARCHAR(50)    NULL,           -- رقم القيد أو الرخصة المهنية
        max_projects        INT             DEFAULT 0,      -- 0 = بلا حد
        can_approve_reports BIT             DEFAULT 0,      -- يعتمد التقارير اليومية
        can_close_ncr       BIT             DEFAULT 0,      -- يقفل ملاحظات الجودة
        hire_note           NVARCHAR(300)   NULL,
        is_active           BIT             DEFAULT 1,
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

    CREATE NONCLUSTERED INDEX IX_peng_emp     ON project_engineers(emp_code)
    CREATE NONCLUSTERED INDEX IX_peng_company ON project_engineers(company_id)
END";
            ExecuteNonQuery(conn, query);
        }

        private void CreateMeasurementUnitsTable(SqlConnection conn)
        {
            // These units are what site_daily_labor.unit_code refers to. All ten seeds use the
            // same color as the table default, and sort_order runs from 1 for m2 to 10 for day.
            CreateSimpleLookupTable(conn, "measurement_units", "units", "#0EA5E9", new[]
            {
                (Code: "UOM-0001", Aname: "م2",        Ename: "m2", Color: "#0EA5E9"),
                (Code: "UOM-0002", Aname: "م3",        Ename: "m3", Color: "#0EA5E9"),
                (Code: "UOM-0003", Aname: "متر طولي", Ename: "m", Color: "#0EA5E9"),
                (Code: "UOM-0004", Aname: "عدد",       Ename: "No.", Color: "#0EA5E9"),
                (Code: "UOM-0005", Aname: "كجم",      Ename: "kg", Color: "#0EA5E9"),
                (Code: "UOM-0006", Aname: "طن",       Ename: "ton", Color: "#0EA5E9"),
                (Code: "UOM-0007", Aname: "لتر",      Ename: "L", Color: "#0EA5E9"),
                (Code: "UOM-0008", Aname: "مقطوعية",  Ename: "L.S.", Color: "#0EA5E9"),
                (Code: "UOM-0009", Aname: "ساعة",     Ename: "hr", Color: "#0EA5E9"),
                (Code: "UOM-0010", Aname: "يوم",      Ename: "day", Color: "#0EA5E9"),
            });
        }

        private void CreateSiteInspectionTypesTable(SqlConnection conn)
        {
            // Inspection categories, seeded with seven codes from IT-0001 to IT-0007 that get
            // sort_order 1 to 7. Each seed brings its own color, and #3B82F6 fills only rows added
            // without one.
            CreateSimpleLookupTable(conn, "site_inspection_types", "insp_types", "#3B82F6", new[]
            {
                (Code: "IT-0001", Aname: "مواد",           Ename: "Materials", Color: "#3B82F6"),
                (Code: "IT-0002", Aname: "أعمال إنشائية", Ename: "Structural", Color: "#8B5CF6"),
                (Code: "IT-0003", Aname: "معماري",         Ename: "Architectural", Color: "#EC4899"),
                (Code: "IT-0004", Aname: "كهرباء",         Ename: "Electrical", Color: "#F59E0B"),
                (Code: "IT-0005", Aname: "ميكانيكا",       Ename: "Mechanical", Color: "#14B8A6"),
                (Code: "IT-0006", Aname: "سباكة",          Ename: "Plumbing", Color: "#06B6D4"),
                (Code: "IT-0007", Aname: "عزل",             Ename: "Insulation", Color: "#64748B"),
            });
        }

        private void CreateSiteObstacleCategoriesTable(SqlConnection conn)
        {
            // Obstacle categories with a red default; the eight seeds get sort_order 1 to 8 in the
            // order listed, starting with Financial.
            CreateSimpleLookupTable(conn, "site_obstacle_categories", "obst_cat", "#EF4444", new[]
            {
                (Code: "OC-0001", Aname: "مالي",       Ename: "Financial", Color: "#EF4444"),
                (Code: "OC-0002", Aname: "توريد",       Ename: "Supply", Color: "#F97316"),
                (Code: "OC-0003", Aname: "استشاري",     Ename: "Consultant", Color: "#8B5CF6"),
                (Code: "OC-0004", Aname: "عميل",         Ename: "Client", Color: "#3B82F6"),
                (Code: "OC-0005", Aname: "مقاول باطن",  Ename: "Subcontractor", Color: "#14B8A6"),
                (Code: "OC-0006", Aname: "عمالة",       Ename: "Manpower", Color: "#F59E0B"),
                (Code: "OC-0007", Aname: "معدات",       Ename: "Equipment", Color: "#64748B"),
                (Code: "OC-0008", Aname: "طقس",         Ename: "Weather", Color: "#06B6D4"),
            });
        }

        private void CreateSiteMeetingTypesTable(SqlConnection conn)
        {
            // Meeting types, seeded with five codes from MT-0001 to MT-0005. The table is only
            // seeded while it is completely empty, so adding a sixth tuple here affects new
            // databases only.
            CreateSimpleLookupTable(conn, "site_meeting_types", "mtg_types", "#0EA5E9", new[]
            {
                (Code: "MT-0001", Aname: "اجتماع موقع أسبوعي", Ename: "Weekly Site Meeting", Color: "#0EA5E9"),
                (Code: "MT-0002", Aname: "اجتماع فني",          Ename: "Technical Meeting", Color: "#8B5CF6"),
                (Code: "MT-0003", Aname: "اجتماع مع الاستشاري", Ename: "Consultant Meeting", Color: "#F59E0B"),
                (Code: "MT-0004", Aname: "اجتماع مع العميل",    Ename: "Client Meeting", Color: "#22C55E"),
                (Code: "MT-0005", Aname: "اجتماع سلامة",        Ename: "Safety Meeting", Color: "#EF4444"),
            });
        }

        private void CreateSiteWeatherTypesTable(SqlConnection conn)
        {
            // Weather conditions that site_daily_reports.weather_code refers to. The six seeds
            // keep their listed order through sort_order 1 to 6.
            CreateSimpleLookupTable(conn, "site_weather_types", "weather", "#06B6D4", new[]
            {
                (Code: "WT-0001", Aname: "صحو",       Ename: "Clear", Color: "#F59E0B"),
                (Code: "WT-0002", Aname: "غائم",      Ename: "Cloudy", Color: "#94A3B8"),
                (Code: "WT-0003", Aname: "أمطار",     Ename: "Rain", Color: "#3B82F6"),
                (Code: "WT-0004", Aname: "رياح قوية",  Ename: "Windy", Color: "#06B6D4"),
                (Code: "WT-0005", Aname: "حرارة مرتفعة", Ename: "Hot", Color: "#EF4444"),
                (Code: "WT-0006", Aname: "غبار",      Ename: "Dusty", Color: "#A16207"),
            });
        }

        private void CreateSiteEquipmentStatusesTable(SqlConnection conn)
        {
            // Equipment states that site_daily_equipment.status_code refers to. Breakdown
            // (ES-0002) goes with the breakdown_reason and action_taken fields of that table.
            CreateSimpleLookupTable(conn, "site_equipment_statuses", "eqp_status", "#22C55E", new[]
            {
                (Code: "ES-0001", Aname: "تعمل",      Ename: "Operating", Color: "#22C55E"),
                (Code: "ES-0002", Aname: "متعطلة",     Ename: "Breakdown", Color: "#EF4444"),
                (Code: "ES-0003", Aname: "صيانة",      Ename: "Maintenance", Color: "#F59E0B"),
                (Code: "ES-0004", Aname: "متوقفة",     Ename: "Idle", Color: "#64748B"),
                (Code: "ES-0005", Aname: "مستأجرة",    Ename: "Rented", Color: "#8B5CF6"),
            });
        }

        private void CreateSiteDailyReportsTable(SqlConnection conn)
        {
            // A report's code, such as DR-0001, is the value site_daily_labor and
            // site_daily_equipment store in report_code. temperature as DECIMAL(5,1) holds values
            // up to 9999.9, and daily_progress_pct as DECIMAL(5,2) holds up to 999.99. Separate
            // indexes on project_code and report_date serve lookups by project and by day, and
            // report_status starts at Draft.
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_daily_reports' AND xtype='U')
BEGIN
    CREATE TABLE site_daily_reports (
        code                NVARCHAR(20)    NOT NULL,       -- رقم التقرير (DR-0001)
        report_date         DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        site_engineer       NVARCHAR(20)    NULL,           -- FK employees.emp_code
        weather_code        NVARCHAR(20)    NULL,           -- FK site_weather_types
        temperature         DECIMAL(5,1)    NULL,
        works_done          NVARCHAR(2000)  NULL,           -- الأعمال المنجزة اليوم
        works_planned       NVARCHAR(2000)  NULL,           -- المخطط لها غداً
        workers_count       INT             DEFAULT 0,
        equipment_count     INT             DEFAULT 0,
        materials_received  NVARCHAR(1000)  NULL,
        obstacles           NVARCHAR(1000)  NULL,
        consultant_notes    NVARCHAR(1000)  NULL,           -- تعليمات الاستشاري
        safety_incidents    NVARCHAR(1000)  NULL,
        daily_progress_pct  DECIMAL(5,2)    DEFAULT 0,
        report_status       NVARCHAR(20)    DEFAULT N'Draft', -- Draft/Submitted/Approved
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

    CREATE NONCLUSTERED INDEX IX_sdr_project ON site_daily_reports(project_code)
    CREATE NONCLUSTERED INDEX IX_sdr_date    ON site_daily_reports(report_date)
    CREATE NONCLUSTERED INDEX IX_sdr_company ON site_daily_reports(company_id)
END";
            ExecuteNonQuery(conn, query);
        }

        private void CreateSiteDailyLaborTable(SqlConnection conn)
        {
            // A labour line either names a registered employee through emp_code or describes a
            // group through labor_category and trade. daily_cost and productivity are stored
            // values that default to 0, so whatever writes the row sets them. Hours are
            // DECIMAL(6,2), at most 9999.99, and qty_done keeps three decimals for measured
            // quantities in unit_code.
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_daily_labor' AND xtype='U')
BEGIN
    CREATE TABLE site_daily_labor (
        code                NVARCHAR(20)    NOT NULL,       -- DL-0001
        entry_date          DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        report_code         NVARCHAR(20)    NULL,           -- FK site_daily_reports.code
        emp_code            NVARCHAR(20)    NULL,           -- موظف محدد (اختياري)
        labor_category      NVARCHAR(150)   NULL,           -- الفئة لو مش موظف مسجّل
        trade               NVARCHAR(100)   NULL,           -- المهنة
        supervisor          NVARCHAR(20)    NULL,           -- المسؤول (emp_code)
        workers_count       INT             DEFAULT 0,
        regular_hours       DECIMAL(6,2)    DEFAULT 0,
        overtime_hours      DECIMAL(6,2)    DEFAULT 0,
        hourly_rate         DECIMAL(18,2)   DEFAULT 0,
        daily_cost          DECIMAL(18,2)   DEFAULT 0,
        activity_code       NVARCHAR(20)    NULL,
        qty_done            DECIMAL(18,3)   DEFAULT 0,
        unit_code           NVARCHAR(20)    NULL,           -- FK measurement_units
        productivity        DECIMAL(18,3)   DEFAULT 0,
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

    CREATE NONCLUSTERED INDEX IX_sdl_project ON site_daily_labor(project_code)
    CREATE NONCLUSTERED INDEX IX_sdl_date    ON site_daily_labor(entry_date)
    CREATE NONCLUSTERED INDEX IX_sdl_company ON site_daily_labor(company_id)
END";
            ExecuteNonQuery(conn, query);
        }

        private void CreateSiteDailyEquipmentTable(SqlConnection conn)
        {
            // Each row is one machine's day on a project, with equipment_code and equipment_name
            // stored as free text rather than looked up. working_hours and idle_hours are
            // DECIMAL(6,2). operating_cost is stored next to hourly_rate, not computed from it.
            // responsible holds a 20-character code, and report_code ties the row to a daily
            // report only by value.
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='site_daily_equipment' AND xtype='U')
BEGIN
    CREATE TABLE site_daily_equipment (
        code                NVARCHAR(20)    NOT NULL,       -- DE-0001
        entry_date          DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        report_code         NVARCHAR(20)    NULL,
        equipment_code      NVARCHAR(30)    NULL,
        equipment_name      NVARCHAR(200)   NULL,
        status_code         NVARCHAR(20)    NULL,           -- FK site_equipment_statuses
        operator_name       NVARCHAR(150)   NULL,
        working_hours       DECIMAL(6,2)    DEFAULT 0,
        idle_hours          DECIMAL(6,2)    DEFAULT 0,
        hourly_rate         DECIMAL(18,2)   DEFAULT 0,
        operating_cost      DECIMAL(18,2)   DEFAULT 0,
        breakdown_reason    NVARCHAR(500)   NULL,
        action_taken        NVARCHAR(500)   NULL,
        responsible         NVARCHAR(20)    NULL,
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

    CREATE NONCLUSTERED INDEX IX_sde_project ON site_daily_equipment(project_code)
    CREATE NONCLUSTERED INDEX IX_sde_date    ON site_daily_equipment(entry_date)
    CREATE NONCLUSTERED INDEX IX_sde_company ON site_daily_equipment(company_id)
END";
            // Like every create script in this class, it leaves an existing site_daily_equipment
            // table untouched, including any columns it lacks compared with this definition.
            ExecuteNonQuery(conn, query);
        }
    }
}
