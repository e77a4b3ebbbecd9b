/*
 * Builds and upgrades the SQL Server tables for performance reviews, employee letter, travel and
 * general requests, an organisation chart, sales distribution, and field sales reps with their
 * territories, clients, visit and task types and monthly targets. Every method takes an open
 * SqlConnection and passes T-SQL text to the class's ExecuteNonQuery helper. Each CREATE TABLE,
 * CREATE INDEX and ALTER TABLE is guarded by an existence check, so a method can run again on a
 * database that already has some or all of these objects. Inside a method, the table statement
 * runs before its index and column statements, because those look the table up by name. None of
 * the methods calls another; CreateVisitTypesTable also seeds default rows once and hands them to
 * a SyncService kept in the shared _syncService field, and every table carries company_id, Iding,
 * pc_nm and an IDENTITY Id clustered primary key.
 */
using System;
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
       
        /// <summary>
        /// Set by CreateVisitTypesTable from App.dbConns and replaced only when that method builds
        /// a new instance, so if construction is skipped or throws, the instance from an earlier
        /// call, or null, stays in place.
        /// </summary>
        SyncService _syncService;

        #region Performance Module
         
        /// <summary>
        /// Creates performance_reviews, then two nonclustered indexes so reviews can be filtered by
        /// emp_id and by cycle_id without a table scan. emp_id here is NVARCHAR(20), while
        /// letter_requests and travel_requests store emp_id as INT, so a query joining them has to
        /// convert one side.
        /// </summary>
        private void CreatePerformanceReviewsTable(SqlConnection conn)
        {
            var sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='performance_reviews' AND xtype='U')
        BEGIN
            CREATE TABLE performance_reviews (
                review_code NVARCHAR(20),
                emp_id NVARCHAR(20), 
                cycle_id INT,
                reviewer_id NVARCHAR(20),
                review_type NVARCHAR(20),
                template_id INT,
                review_date DATE,
                overall_score DECIMAL(5,2),
                overall_rating SMALLINT,
                strengths NVARCHAR(MAX),
                improvements NVARCHAR(MAX),
                manager_comments NVARCHAR(MAX),
                employee_comments NVARCHAR(MAX),
                development_plan NVARCHAR(MAX),
                status NVARCHAR(20) DEFAULT 'Draft',
                submitted_date DATETIME,
                acknowledged_by_emp BIT DEFAULT 0,
                acknowledged_date DATETIME,
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                modified_by INT,
                modified_date DATETIME,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
            // The sys.indexes check pairs the index name with the table's OBJECT_ID, so an index
            // of the same name on another table does not stop this one from being created.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_reviews_emp' AND object_id = OBJECT_ID('performance_reviews'))
            CREATE NONCLUSTERED INDEX IX_reviews_emp ON performance_reviews(emp_id)";
            ExecuteNonQuery(conn, sql);
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_reviews_cycle' AND object_id = OBJECT_ID('performance_reviews'))
            CREATE NONCLUSTERED INDEX IX_reviews_cycle ON performance_reviews(cycle_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates review_scores with no unique key other than Id, so the table accepts the same
        /// review_id and kpi_id pair twice. score, weight and weighted_score are DECIMAL(5,2) and
        /// hold at most 999.99, so storing 1000 raises an arithmetic overflow, while target_value
        /// and actual_value as DECIMAL(10,2) reach 99,999,999.99.
        /// </summary>
        private void CreateReviewScoresTable(SqlConnection conn)
        {
            var sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='review_scores' AND xtype='U')
        BEGIN
            CREATE TABLE review_scores (
                review_id INT,
                kpi_id INT,
                target_value DECIMAL(10,2),
                actual_value DECIMAL(10,2),
                score DECIMAL(5,2),
                weight DECIMAL(5,2),
                weighted_score DECIMAL(5,2),
                comments NVARCHAR(300),
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates feedback_360 with no index beyond the primary key; rows inserted without
        /// is_anonymous get 0 there.
        /// </summary>
        private void CreateFeedback360Table(SqlConnection conn)
        {
            var sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='feedback_360' AND xtype='U')
        BEGIN
            CREATE TABLE feedback_360 (
                review_id INT,
                reviewer_emp_id INT,
                reviewer_role NVARCHAR(20),
                overall_score DECIMAL(5,2),
                feedback NVARCHAR(MAX),
                submitted_date DATETIME,
                is_anonymous BIT DEFAULT 0,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates letter_requests plus an emp_id index. Inserts that omit them get language 'AR',
        /// urgency 'Normal' and status 'Pending'; language is only NVARCHAR(5), so a longer value
        /// fails with a truncation error under SQL Server's default settings.
        /// </summary>
        private void CreateLetterRequestsTable(SqlConnection conn)
        {
            var sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='letter_requests' AND xtype='U')
        BEGIN
            CREATE TABLE letter_requests (
                request_code NVARCHAR(20),
                emp_id INT,
                letter_type NVARCHAR(50),
                purpose NVARCHAR(300),
                addressed_to NVARCHAR(200),
                language NVARCHAR(5) DEFAULT 'AR',
                urgency NVARCHAR(10) DEFAULT 'Normal',
                specific_details NVARCHAR(500),
                status NVARCHAR(20) DEFAULT 'Pending',
                approved_by INT,
                approval_date DATE,
                generated_path NVARCHAR(500),
                notes NVARCHAR(300),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_letter_req_emp' AND object_id = OBJECT_ID('letter_requests'))
            CREATE NONCLUSTERED INDEX IX_letter_req_emp ON letter_requests(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates travel_requests, then adds is_deleted, modified_at and modified_by_device if
        /// they are absent, then indexes emp_id. On a new database the CREATE already includes
        /// those three columns, so the ALTER checks find them and do nothing; they matter only for
        /// an existing table that lacks them.
        /// </summary>
        private void CreateTravelRequestsTable(SqlConnection conn)
        {
            var sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='travel_requests' AND xtype='U')
        BEGIN
            CREATE TABLE travel_requests (
                request_code NVARCHAR(20),
                emp_id INT,
                travel_type NVARCHAR(30),
                destination NVARCHAR(200),
                departure_date DATE,
                return_date DATE,
                total_days SMALLINT,
                purpose NVARCHAR(500),
                estimated_cost DECIMAL(18,2),
                ticket_required BIT DEFAULT 0,
                hotel_required BIT DEFAULT 0,
                per_diem_amount DECIMAL(18,2),
                status NVARCHAR(20) DEFAULT 'Pending',
                approved_by INT,
                approval_date DATE,
                actual_cost DECIMAL(18,2),
                notes NVARCHAR(500),
                is_deleted BIT DEFAULT 0,
                modified_at DATETIME DEFAULT GETDATE(),
                modified_by_device NVARCHAR(50),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
            // Each column has its own IF, so a table missing only some of the three gains just
            // those. Because the ALTER has a DEFAULT but no WITH VALUES, rows already in the table
            // get NULL in the new column rather than 0 or the current time; only later inserts
            // receive the default.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('travel_requests') AND name = 'is_deleted')
            ALTER TABLE travel_requests ADD is_deleted BIT DEFAULT 0;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('travel_requests') AND name = 'modified_at')
            ALTER TABLE travel_requests ADD modified_at DATETIME DEFAULT GETDATE();
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('travel_requests') AND name = 'modified_by_device')
            ALTER TABLE travel_requests ADD modified_by_device NVARCHAR(50) NULL;";
            ExecuteNonQuery(conn, sql);
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_travel_req_emp' AND object_id = OBJECT_ID('travel_requests'))
            CREATE NONCLUSTERED INDEX IX_travel_req_emp ON travel_requests(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates general_requests with priority 'Normal' and status 'Pending' as defaults and no
        /// index beyond the primary key. Here assigned_to and approved_by are NVARCHAR(20), whereas
        /// approved_by is INT in letter_requests and travel_requests.
        /// </summary>
        private void CreateGeneralRequestsTable(SqlConnection conn)
        {
            var sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='general_requests' AND xtype='U')
        BEGIN
            CREATE TABLE general_requests (
                request_code NVARCHAR(20),
                emp_id INT,
                request_type NVARCHAR(50),
                subject NVARCHAR(200),
                description NVARCHAR(MAX),
                priority NVARCHAR(10) DEFAULT 'Normal',
                attachment_path NVARCHAR(500),
                status NVARCHAR(20) DEFAULT 'Pending',
                assigned_to NVARCHAR(20),
                approved_by  NVARCHAR(20),
                approval_date DATE,
                resolution NVARCHAR(500),
                resolved_date DATE,
                notes NVARCHAR(500),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }
        #endregion
        /// <summary>
        /// Creates org_chart and indexes company_id, parent_id and emp_id, so rows can be fetched
        /// by company, by parent or by employee without a scan. Each row has its own node_code with
        /// parent_id (default 0) and a nullable parent_code; no foreign key ties these together, so
        /// the code writing the chart has to keep them consistent.
        /// </summary>
        private void CreateOrgChartTable(SqlConnection conn)
        {
            // Id is declared first here, unlike every other table in this class, which only
            // affects column order in SELECT *; node_code is required, and node_level and
            // sort_order start at 0.
            var sql = @"
    IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='org_chart' AND xtype='U')
    BEGIN
        CREATE TABLE org_chart (
            Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
            node_code INT NOT NULL, 
            parent_id INT DEFAULT 0,
            parent_code INT NULL,
            node_level INT DEFAULT 0,
            position_title NVARCHAR(200),
            position_title_en NVARCHAR(200),
            emp_id NVARCHAR(20),
            sort_order INT DEFAULT 0,
            node_color NVARCHAR(20),
            is_active BIT DEFAULT 1,
            notes NVARCHAR(MAX),
            company_id INT,
            created_by INT,
            created_date DATETIME DEFAULT GETDATE(),
            modified_by INT,
            modified_date DATETIME,
            Iding INT,
            pc_nm NVARCHAR(35)
        )
    END";
            ExecuteNonQuery(conn, sql);

            sql = @"
    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_org_chart_company' AND object_id = OBJECT_ID('org_chart'))
        CREATE NONCLUSTERED INDEX IX_org_chart_company ON org_chart(company_id)";
            ExecuteNonQuery(conn, sql);

            sql = @"
    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_org_chart_parent' AND object_id = OBJECT_ID('org_chart'))
        CREATE NONCLUSTERED INDEX IX_org_chart_parent ON org_chart(parent_id)";
            ExecuteNonQuery(conn, sql);

            sql = @"
    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_org_chart_emp' AND object_id = OBJECT_ID('org_chart'))
        CREATE NONCLUSTERED INDEX IX_org_chart_emp ON org_chart(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        #region Sales Distribution

        /// <summary>
        /// Creates the eight sd_ tables and then their indexes. Each array entry is a single
        /// guarded statement, so none needs BEGIN and END. Table statements come before index
        /// statements because an index statement run before its table exists passes the NOT EXISTS
        /// check and then fails on CREATE INDEX.
        /// </summary>
        private void CreateSalesDistributionTables(SqlConnection conn)
        {
            // The UX_ indexes make code unique in sd_products, order_code in sd_orders,
            // (order_code, line_no) in sd_order_lines, client_code in sd_opening_balances and
            // (emp_code, territory_id) in sd_area_managers, none scoped by company_id and none
            // filtered on is_deleted, so soft-deleted rows still hold their keys. If a table
            // already holds duplicates, creating its unique index fails, and what follows depends
            // on how ExecuteNonQuery reports the error.
            string[] sqls = new string[] {
            @"IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sd_products' AND xtype='U')
CREATE TABLE sd_products (
    code NVARCHAR(30) NOT NULL, name_ar NVARCHAR(200), name_en NVARCHAR(200),
    unit NVARCHAR(30), category NVARCHAR(100), price DECIMAL(18,2) DEFAULT 0,
    is_active BIT DEFAULT 1, is_deleted BIT DEFAULT 0,
    company_id INT, created_by INT, created_date DATETIME DEFAULT GETDATE(), Iding INT, pc_nm NVARCHAR(35),
    Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)",

            @"IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sd_orders' AND xtype='U')
CREATE TABLE sd_orders (
    order_code NVARCHAR(30) NOT NULL, client_code NVARCHAR(50), client_name NVARCHAR(200), territory_id NVARCHAR(20),
    promo_rep NVARCHAR(20), dist_rep NVARCHAR(20), ordered_at DATETIME, required_date DATE,
    status NVARCHAR(20) DEFAULT 'New', not_delivered_reason NVARCHAR(300),
    total_amount DECIMAL(18,2) DEFAULT 0, delivered_amount DECIMAL(18,2) DEFAULT 0,
    invoice_no NVARCHAR(50), invoice_amount DECIMAL(18,2), delivered_at DATETIME, notes NVARCHAR(500),
    is_deleted BIT DEFAULT 0,
    company_id INT, created_by INT, created_date DATETIME DEFAULT GETDATE(), Iding INT, pc_nm NVARCHAR(35),
    Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)",

            @"IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sd_order_lines' AND xtype='U')
CREATE TABLE sd_order_lines (
    order_code NVARCHAR(30) NOT NULL, line_no INT NOT NULL,
    product_code NVARCHAR(30), product_name NVARCHAR(200),
    qty DECIMAL(12,2) DEFAULT 0, bonus_qty DECIMAL(12,2) DEFAULT 0, price DECIMAL(18,2) DEFAULT 0,
    discount_pct DECIMAL(5,2) DEFAULT 0, line_total DECIMAL(18,2) DEFAULT 0, delivered_qty DECIMAL(12,2),
    is_deleted BIT DEFAULT 0,
    company_id INT, Iding INT, pc_nm NVARCHAR(35),
    Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)",

            @"IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sd_collections' AND xtype='U')
CREATE TABLE sd_collections (
    code NVARCHAR(30) NOT NULL, client_code NVARCHAR(50), order_code NVARCHAR(30), rep_emp NVARCHAR(20),
    amount DECIMAL(18,2) DEFAULT 0, method NVARCHAR(20), coll_date DATE, ref_no NVARCHAR(50), notes NVARCHAR(300),
    is_deleted BIT DEFAULT 0,
    company_id INT, created_by INT, created_date DATETIME DEFAULT GETDATE(), Iding INT, pc_nm NVARCHAR(35),
    Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)",

            @"IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sd_returns' AND xtype='U')
CREATE TABLE sd_returns (
    code NVARCHAR(30) NOT NULL, client_code NVARCHAR(50), order_code NVARCHAR(30), rep_emp NVARCHAR(20),
    product_code NVARCHAR(30), product_name NVARCHAR(200), qty DECIMAL(12,2) DEFAULT 0, amount DECIMAL(18,2) DEFAULT 0,
    reason NVARCHAR(300), ret_date DATE,
    is_deleted BIT DEFAULT 0,
    company_id INT, created_by INT, created_date DATETIME DEFAULT GETDATE(), Iding INT, pc_nm NVARCHAR(35),
    Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)",

            @"IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sd_opening_balances' AND xtype='U')
CREATE TABLE sd_opening_balances (
    client_code NVARCHAR(50) NOT NULL, amount DECIMAL(18,2) DEFAULT 0, as_of_date DATE, notes NVARCHAR(300),
    is_deleted BIT DEFAULT 0,
    company_id INT, Iding INT, pc_nm NVARCHAR(35),
    Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)",

            @"IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sd_area_managers' AND xtype='U')
CREATE TABLE sd_area_managers (
    emp_code NVARCHAR(20) NOT NULL, territory_id NVARCHAR(20) NOT NULL,
    is_deleted BIT DEFAULT 0,
    company_id INT, Iding INT, pc_nm NVARCHAR(35),
    Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)",

            @"IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sd_settings' AND xtype='U')
CREATE TABLE sd_settings (
    overdue_hours INT DEFAULT 24, notes NVARCHAR(300),
    is_deleted BIT DEFAULT 0,
    company_id INT, Iding INT, pc_nm NVARCHAR(35),
    Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)",

            @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='UX_sd_products_code' AND object_id = OBJECT_ID('sd_products'))
    CREATE UNIQUE NONCLUSTERED INDEX UX_sd_products_code ON sd_products(code)",
            @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='UX_sd_orders_code' AND object_id = OBJECT_ID('sd_orders'))
    CREATE UNIQUE NONCLUSTERED INDEX UX_sd_orders_code ON sd_orders(order_code)",
            @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_sd_orders_status' AND object_id = OBJECT_ID('sd_orders'))
    CREATE NONCLUSTERED INDEX IX_sd_orders_status ON sd_orders(status, ordered_at)",
            @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_sd_orders_client' AND object_id = OBJECT_ID('sd_orders'))
    CREATE NONCLUSTERED INDEX IX_sd_orders_client ON sd_orders(client_code)",
            @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='UX_sd_order_lines' AND object_id = OBJECT_ID('sd_order_lines'))
    CREATE UNIQUE NONCLUSTERED INDEX UX_sd_order_lines ON sd_order_lines(order_code, line_no)",
            @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_sd_collections_client' AND object_id = OBJECT_ID('sd_collections'))
    CREATE NONCLUSTERED INDEX IX_sd_collections_client ON sd_collections(client_code)",
            @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_sd_returns_client' AND object_id = OBJECT_ID('sd_returns'))
    CREATE NONCLUSTERED INDEX IX_sd_returns_client ON sd_returns(client_code)",
            @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='UX_sd_opening_client' AND object_id = OBJECT_ID('sd_opening_balances'))
    CREATE UNIQUE NONCLUSTERED INDEX UX_sd_opening_client ON sd_opening_balances(client_code)",
            @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='UX_sd_area_managers' AND object_id = OBJECT_ID('sd_area_managers'))
    CREATE UNIQUE NONCLUSTERED INDEX UX_sd_area_managers ON sd_area_managers(emp_code, territory_id)"
        };
            // Statements run one at a time in array order on the same connection with no
            // transaction; objects created before a failure remain, and the next run's existence
            // checks skip them.
            foreach (var sql in sqls) ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates territories with a required code and an optional parent_id of type NVARCHAR(20).
        /// That is the same type as the territory_id columns in sales_reps, rep_clients, sd_orders
        /// and sd_area_managers. No index or uniqueness is placed on code.
        /// </summary>
        private void CreateTerritoriesTable(SqlConnection conn)
        {
            // DDL
            var sql = @"
    IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='territories' AND xtype='U')
    BEGIN
         CREATE TABLE territories (
        code NVARCHAR(20) NOT NULL,
        aname NVARCHAR(150) NULL,
        ename NVARCHAR(150) NULL,
        city NVARCHAR(100) NULL,
        parent_id NVARCHAR(20)  NULL,
        is_active BIT DEFAULT 1,
        notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0,
        company_id INT NULL,
        created_by INT NULL,
        created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL,
        modified_date DATETIME NULL,
        Iding INT NULL,
        pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
       
    END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates visit_types and, only when the table holds no rows, seeds eight default types
        /// and passes them to the sync service. Types inserted without them get color '#F59E0B' and
        /// requires_gps 1.
        /// </summary>
        private void CreateVisitTypesTable(SqlConnection conn)
        {
            // DDL
            var sql = @" 
    IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='visit_types' AND xtype='U')
    BEGIN
        CREATE TABLE visit_types (
        code NVARCHAR(20) NOT NULL,
        aname NVARCHAR(150) NULL,
        ename NVARCHAR(150) NULL,
        color NVARCHAR(10) DEFAULT '#F59E0B',
        requires_gps BIT DEFAULT 1,
        is_active BIT DEFAULT 1,
        notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0,
        company_id INT NULL,
        created_by INT NULL,
        created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL,
        modified_date DATETIME NULL,
        Iding INT NULL,
        pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
       
    END";
            ExecuteNonQuery(conn, sql);

            // أنواع زيارة افتراضية لو الجدول فاضي
            object cnt = Work_Hub.Data.DatabaseHelper.ExecuteScalars("SELECT COUNT(1) FROM visit_types ");
            // The count includes rows with is_deleted = 1, so seeding runs only on an empty table,
            // and deleting some defaults does not bring them back. It is read through
            // DatabaseHelper.ExecuteScalars rather than conn, so this relies on that helper
            // reaching the same database; Convert.ToInt32 turns a null result into 0, which lets
            // seeding go ahead.
            if (Convert.ToInt32(cnt) > 0) return;

            // RESEED resets the identity counter before the insert, so the seeded Ids do not
            // continue from rows deleted earlier. Every seeded row gets company_id 1, created_by
            // 1, Iding 1 and pc_nm 'SYSTEM'.
            sql = @"
DBCC CHECKIDENT ('visit_types', RESEED, 0);
INSERT INTO visit_types 
    (code, aname, ename, color, requires_gps, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm) 
VALUES
    (N'VT-0001', N'بيع',       N'Sale',         '#22C55E', 1, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'VT-0002', N'تحصيل',     N'Collection',   '#3B82F6', 1, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'VT-0003', N'صيانة',     N'Maintenance',  '#F59E0B', 1, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'VT-0004', N'عرض منتج',  N'Product Demo', '#8B5CF6', 1, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'VT-0005', N'متابعة',    N'Follow-up',    '#06B6D4', 0, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'VT-0006', N'توصيل',     N'Delivery',     '#EF4444', 1, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'VT-0007', N'استطلاع',   N'Survey',       '#EC4899', 0, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM'),
    (N'VT-0008', N'تدريب',     N'Training',     '#14B8A6', 1, 1, 0, 1, 1, GETDATE(), 1, N'SYSTEM')";
            ExecuteNonQuery(conn, sql);

            // تتبع الأنواع الافتراضية ضمن مزامنة الفرع
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // Sync tracking happens only on the seeding path, because the method returns earlier
            // when rows exist. The field is rebuilt whenever App.dbConns is non-empty; an
            // exception from the SyncService constructor is swallowed, leaving the field as it
            // was.
            if (_syncService != null)
            {
                // These tuples repeat the eight rows of the INSERT above as a separate list, so
                // any change to a code, name, colour or flag must be made in both places, or what
                // goes to TrackInsert will not match the inserted rows. The tuples carry no Id,
                // company_id or Iding.
                var defVt = new (string code, string aname, string ename, string color, bool gps, bool act)[]
                {
            ("VT-0001", "بيع",      "Sale",         "#22C55E", true,  true),
            ("VT-0002", "تحصيل",    "Collection",   "#3B82F6", true,  true),
            ("VT-0003", "صيانة",    "Maintenance",  "#F59E0B", true,  true),
            ("VT-0004", "عرض منتج", "Product Demo", "#8B5CF6", true,  true),
            ("VT-0005", "متابعة",   "Follow-up",    "#06B6D4", false, true),
            ("VT-0006", "توصيل",    "Delivery",     "#EF4444", true,  true),
            ("VT-0007", "استطلاع",  "Survey",       "#EC4899", false, true),
            ("VT-0008", "تدريب",    "Training",     "#14B8A6", true,  true),
                };
                foreach (var vt in defVt)
                {
                    _syncService.TrackInsert("visit_types", 0, vt);
                }
            }
        }
        /// <summary>
        /// Creates rep_task_types, where requires_photo and requires_signature default to 0 and
        /// is_active to 1. Unlike visit_types, no rows are seeded, and code has no index or unique
        /// key.
        /// </summary>
        private void CreateRepTaskTypesTable(SqlConnection conn)
        {
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='rep_task_types' AND xtype='U')
BEGIN
    CREATE TABLE rep_task_types (
        code                NVARCHAR(20)    NOT NULL,
        aname               NVARCHAR(150)   NULL,
        ename               NVARCHAR(150)   NULL,
        requires_photo      BIT             DEFAULT 0,
        requires_signature  BIT             DEFAULT 0,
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
END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates sales_reps with a required emp_code, an optional territory_id, and rep_type
        /// defaulting to 'Field'. The statement that follows adds can_view_all_clients to an
        /// existing table that lacks it.
        /// </summary>
        private void CreateSalesRepsTable(SqlConnection conn)
        {
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sales_reps' AND xtype='U')
BEGIN
    CREATE TABLE sales_reps (
        emp_code              NVARCHAR(20)    NOT NULL,
        territory_id          NVARCHAR(20)             NULL,
        rep_type              NVARCHAR(20)    DEFAULT 'Field',
        phone                 NVARCHAR(20)    NULL,
        car_plate             NVARCHAR(20)    NULL,
        driving_license       NVARCHAR(30)    NULL,
        is_active             BIT             DEFAULT 1,
        can_view_all_clients  BIT             DEFAULT 0,
        notes                 NVARCHAR(500)   NULL,
        is_deleted            BIT             DEFAULT 0,
        company_id            INT             NULL,
        created_by            INT             NULL,
        created_date          DATETIME        DEFAULT GETDATE(),
        modified_by           INT             NULL,
        modified_date         DATETIME        NULL,
        Iding                 INT             NULL,
        pc_nm                 NVARCHAR(35)    NULL,
        Id                    INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            ExecuteNonQuery(conn, sql);

            // Migration للأعمدة الجديدة على الجداول اللي موجودة
            sql = @"
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('sales_reps') AND name = 'can_view_all_clients')
    ALTER TABLE sales_reps ADD can_view_all_clients BIT DEFAULT 0;";
            // With no WITH VALUES on the ALTER, rows already present get NULL in
            // can_view_all_clients, not 0; only rows inserted afterwards receive the default.
            ExecuteNonQuery(conn, sql);
        }
        /// <summary>
        /// Creates rep_clients with a UNIQUE constraint on (company_id, code), so a client code can
        /// repeat across companies but not within one. SQL Server treats NULLs as equal in a unique
        /// constraint, so each code can appear only once with a NULL company_id; rep_id is
        /// required.
        /// </summary>
        private void CreateRepClientsTable(SqlConnection conn)
        {
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='rep_clients' AND xtype='U')
BEGIN
    CREATE TABLE rep_clients (
        code            NVARCHAR(50)    NOT NULL,
        rep_id          NVARCHAR(20)             NOT NULL,
        client_name_ar  NVARCHAR(200)   NULL,
        client_name_en  NVARCHAR(200)   NULL,
        phone           NVARCHAR(20)    NULL,
        mobile          NVARCHAR(20)    NULL,
        address         NVARCHAR(500)   NULL,
        territory_id    NVARCHAR(20)             NULL,
        latitude        DECIMAL(10,7)   NULL,
        longitude       DECIMAL(10,7)   NULL,
        priority        NVARCHAR(10)    DEFAULT 'Normal',
        client_status   NVARCHAR(20)    DEFAULT 'Active',
        notes           NVARCHAR(500)   NULL,
        is_deleted      BIT             DEFAULT 0,
        company_id      INT             NULL,
        created_by      INT             NULL,
        created_date    DATETIME        DEFAULT GETDATE(),
        modified_by     INT             NULL,
        modified_date   DATETIME        NULL,
        Iding           INT             NULL,
        pc_nm           NVARCHAR(35)    NULL,
        Id              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED ,
        CONSTRAINT UQ_rep_clients_code UNIQUE (company_id, code)
    )
END";
            ExecuteNonQuery(conn, sql);

            // Migration للأعمدة الجديدة
            sql = @"
        IF COL_LENGTH('rep_clients','mobile')    IS NULL ALTER TABLE rep_clients ADD mobile NVARCHAR(20) NULL;
        IF COL_LENGTH('rep_clients','latitude')  IS NULL ALTER TABLE rep_clients ADD latitude DECIMAL(10,7) NULL;
        IF COL_LENGTH('rep_clients','longitude') IS NULL ALTER TABLE rep_clients ADD longitude DECIMAL(10,7) NULL;
        IF COL_LENGTH('rep_clients','notes')     IS NULL ALTER TABLE rep_clients ADD notes NVARCHAR(500) NULL;
        IF COL_LENGTH('rep_clients','address')   IS NULL ALTER TABLE rep_clients ADD address NVARCHAR(500) NULL;
        IF COL_LENGTH('rep_clients','priority')  IS NULL ALTER TABLE rep_clients ADD priority NVARCHAR(10) DEFAULT 'Normal';
            ";
            // COL_LENGTH returns NULL when a column is missing, so each line adds only the columns
            // that are absent. As with sales_reps, priority added this way stays NULL on existing
            // rows. latitude and longitude as DECIMAL(10,7) keep seven decimal places and three
            // integer digits, enough for values from -180 to 180.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates sales_targets with rep_id, target_year and target_month required and the three
        /// target figures defaulting to 0. There is no unique key and no range check, so the table
        /// accepts a second row for the same rep and month, or a target_month of 13.
        /// </summary>
        private void CreateSalesTargetsTable(SqlConnection conn)
        {
            var sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sales_targets' AND xtype='U')
BEGIN
    CREATE TABLE sales_targets (
        rep_id              NVARCHAR(20)              NOT NULL,
        target_year         INT             NOT NULL,
        target_month        INT             NOT NULL,
        target_visits       INT             DEFAULT 0,
        target_new_clients  INT             DEFAULT 0,
        target_amount       DECIMAL(18,2)   DEFAULT 0,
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
            ExecuteNonQuery(conn, sql);
        }
        #endregion
    }
}
