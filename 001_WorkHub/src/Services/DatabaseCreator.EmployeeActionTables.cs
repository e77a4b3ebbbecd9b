/*
 * Creates, on a caller-supplied SQL Server connection, the tables that record actions on
 * employees: promotions, transfers, awards, advances, warnings, penalties and terminations, plus a
 * settlement calculation table. Each method runs a guarded T-SQL batch through ExecuteNonQuery
 * that creates its table only when no user table of that name exists. It then adds a nonclustered
 * index on the employee column only when that index is missing, so every method can run again
 * against an existing database without error. CreateTerminationsTable goes further: it also
 * creates eos_calculations, adds any of its settlement columns that are absent, and then calls two
 * more table creators on the same connection.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        /// <summary>
        /// The existence check matches on table name only, so a promotions table that already
        /// exists keeps its current columns unchanged. The old_/new_ column pairs hold before and
        /// after values side by side in one row rather than in separate history rows.
        /// </summary>
        private void CreatePromotionsTable(SqlConnection conn)
        {
            // Id is the only key: IDENTITY(1,1) gives the first row 1, the next 2, and so on.
            // promo_code carries no unique constraint, so duplicate codes are accepted.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='promotions' AND xtype='U')
        BEGIN
            CREATE TABLE promotions (
                promo_code NVARCHAR(20),
                emp_id NVARCHAR(20),
                promo_date DATE,
                old_job_title_id INT,
                new_job_title_id INT,
                old_job_grade_id INT,
                new_job_grade_id INT,
                old_dept_id INT,
                new_dept_id INT,
                old_salary DECIMAL(18,2),
                new_salary DECIMAL(18,2),
                old_project_code NVARCHAR(50),
                new_project_code NVARCHAR(50),
                old_ticket_status NVARCHAR(20),
                new_ticket_status NVARCHAR(20),
                old_family_status NVARCHAR(20),
                new_family_status NVARCHAR(20),
                reason NVARCHAR(500),
                approved_by INT,
                approval_date DATE,
                document_path NVARCHAR(500),
                notes NVARCHAR(500),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // The table batch must run before the index batch. CREATE INDEX on a missing table
            // fails, and OBJECT_ID returns NULL for it.
            ExecuteNonQuery(conn, sql);

            // The sys.indexes lookup is scoped by object_id as well as name, so an index with the
            // same name on another table does not block this one.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_promotions_emp' AND object_id = OBJECT_ID('promotions'))
            CREATE NONCLUSTERED INDEX IX_promotions_emp ON promotions(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Follows the same create-then-index pattern as promotions. Besides the before and after
        /// pairs for department, branch, manager and project, it carries a status column.
        /// </summary>
        private void CreateTransfersTable(SqlConnection conn)
        {
            // status defaults to 'Pending' only when an INSERT omits the column. An explicit NULL
            // is stored as NULL.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='transfers' AND xtype='U')
        BEGIN
            CREATE TABLE transfers (
                transfer_code NVARCHAR(20),
                emp_id NVARCHAR(20),
                transfer_date DATE,
                effective_date DATE,
                old_dept_id INT,
                new_dept_id INT,
                old_branch_id INT,
                new_branch_id INT,
                old_manager_id NVARCHAR(20),
                new_manager_id NVARCHAR(20),
                old_project_code NVARCHAR(50),
                new_project_code NVARCHAR(50),
                transfer_type NVARCHAR(30),
                reason NVARCHAR(500),
                approved_by INT,
                approval_date DATE,
                status NVARCHAR(20) DEFAULT 'Pending',
                notes NVARCHAR(500),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // The table must exist before the emp_id index below can be created.
            ExecuteNonQuery(conn, sql);

            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_transfers_emp' AND object_id = OBJECT_ID('transfers'))
            CREATE NONCLUSTERED INDEX IX_transfers_emp ON transfers(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Uses the same guarded create-then-index pattern as the other action tables, with a
        /// single amount per award row.
        /// </summary>
        private void CreateAwardsTable(SqlConnection conn)
        {
            // amount is DECIMAL(18,2), so values are stored to two decimal places. For example,
            // 150.555 is rounded to 150.56.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='awards' AND xtype='U')
        BEGIN
            CREATE TABLE awards (
                award_code NVARCHAR(20),
                emp_id NVARCHAR(20),
                award_date DATE,
                award_type NVARCHAR(50),
                award_name NVARCHAR(150),
                amount DECIMAL(18,2),
                reason NVARCHAR(500),
                approved_by INT,
                document_path NVARCHAR(500),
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

            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_awards_emp' AND object_id = OBJECT_ID('awards'))
            CREATE NONCLUSTERED INDEX IX_awards_emp ON awards(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Unlike the earlier tables, this one has is_deleted and modified_by/modified_date
        /// columns. Rows can therefore be flagged deleted and stamped on edit instead of being
        /// removed.
        /// </summary>
        private void CreateEosAdvancesTable(SqlConnection conn)
        {
            // Both amount and status carry defaults. An INSERT that names only emp_id stores
            // amount 0 and status 'Approved'.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='eos_advances' AND xtype='U')
        BEGIN
            CREATE TABLE eos_advances (
                advance_code NVARCHAR(20),
                emp_id NVARCHAR(20),
                amount DECIMAL(18,2) DEFAULT 0,
                advance_date DATE,
                reason NVARCHAR(500),
                status NVARCHAR(20) DEFAULT 'Approved',
                notes NVARCHAR(500),
                is_deleted BIT DEFAULT 0,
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

            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_eos_advances_emp' AND object_id = OBJECT_ID('eos_advances'))
            CREATE NONCLUSTERED INDEX IX_eos_advances_emp ON eos_advances(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Builds the warnings table and its emp_id index. The penalties table holds a
        /// related_warning_id column, but no foreign key links the two.
        /// </summary>
        private void CreateWarningsTable(SqlConnection conn)
        {
            // description is NVARCHAR(MAX), so it has no fixed length limit, unlike the
            // 500-character reason and notes columns elsewhere. acknowledged defaults to 0 until
            // it is set.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='warnings' AND xtype='U')
        BEGIN
            CREATE TABLE warnings (
                warning_code NVARCHAR(20),
                emp_id NVARCHAR(20),
                warning_date DATE,
                warning_type NVARCHAR(50),
                warning_level SMALLINT,
                subject NVARCHAR(200),
                description NVARCHAR(MAX),
                issued_by INT,
                acknowledged BIT DEFAULT 0,
                acknowledged_date DATE,
                document_path NVARCHAR(500),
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

            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_warnings_emp' AND object_id = OBJECT_ID('warnings'))
            CREATE NONCLUSTERED INDEX IX_warnings_emp ON warnings(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Builds the penalties table, whose rows can be marked as applied to payroll for a given
        /// payroll_month.
        /// </summary>
        private void CreatePenaltiesTable(SqlConnection conn)
        {
            // deduction_days is SMALLINT, which holds values up to 32767. applied_to_payroll
            // defaults to 0, so a new penalty starts out unapplied unless the insert sets it.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='penalties' AND xtype='U')
        BEGIN
            CREATE TABLE penalties (
                penalty_code NVARCHAR(20),
                emp_id NVARCHAR(20),
                penalty_date DATE,
                penalty_type NVARCHAR(50),
                deduction_type NVARCHAR(30),
                deduction_amount DECIMAL(18,2),
                deduction_days SMALLINT,
                reason NVARCHAR(500),
                related_warning_id INT,
                approved_by INT,
                applied_to_payroll BIT DEFAULT 0,
                payroll_month DATE,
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

            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_penalties_emp' AND object_id = OBJECT_ID('penalties'))
            CREATE NONCLUSTERED INDEX IX_penalties_emp ON penalties(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates terminations and its index, then eos_calculations with its index and column
        /// additions, and finally calls two further table creators. The steps run in that fixed
        /// order on one connection, so a failure in an early batch stops the later ones.
        /// </summary>
        private void CreateTerminationsTable(SqlConnection conn)
        {
            // leave_balance_days is DECIMAL(5,1), which holds one decimal place up to 9999.9. For
            // example, 12.25 is stored as 12.3.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='terminations' AND xtype='U')
        BEGIN
            CREATE TABLE terminations (
                term_code NVARCHAR(20),
                emp_id NVARCHAR(20),
                termination_date DATE,
                last_working_day DATE,
                termination_type NVARCHAR(30),
                reason NVARCHAR(500),
                notice_given BIT DEFAULT 0,
                notice_date DATE,
                notice_period_days SMALLINT,
                eos_amount DECIMAL(18,2),
                leave_balance_days DECIMAL(5,1),
                leave_encashment DECIMAL(18,2),
                total_settlement DECIMAL(18,2),
                clearance_completed BIT DEFAULT 0,
                approved_by INT,
                approval_date DATE,
                document_path NVARCHAR(500),
                notes NVARCHAR(MAX),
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
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_terminations_emp' AND object_id = OBJECT_ID('terminations'))
            CREATE NONCLUSTERED INDEX IX_terminations_emp ON terminations(emp_id)";
            ExecuteNonQuery(conn, sql);

            // This table keys employees by emp_code, while the action tables use emp_id.
            // service_years is DECIMAL(10,4), so 2.5 years is stored as 2.5000.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='eos_calculations' AND xtype='U')
        BEGIN
            CREATE TABLE eos_calculations (
                calc_code NVARCHAR(20),
                emp_code NVARCHAR(20),
                calc_date DATE DEFAULT GETDATE(),
                join_date DATE,
                end_date DATE,
                service_years DECIMAL(10,4) DEFAULT 0,
                unpaid_leave_days INT DEFAULT 0,
                basic_salary DECIMAL(18,2),
                eos_amount DECIMAL(18,2),
                leave_balance_days DECIMAL(5,1) DEFAULT 0,
                leave_encashment DECIMAL(18,2) DEFAULT 0,
                notice_pay DECIMAL(18,2) DEFAULT 0,
                deductions DECIMAL(18,2) DEFAULT 0,
                net_settlement DECIMAL(18,2),
                -- ✅ Settlement Form fields
                gross_salary DECIMAL(18,2) DEFAULT 0,
                total_allowances DECIMAL(18,2) DEFAULT 0,
                salary_days INT DEFAULT 0,
                month_days INT DEFAULT 30,
                salary_dues DECIMAL(18,2) DEFAULT 0,
                accrued_leave_days_total DECIMAL(10,2) DEFAULT 0,
                accrued_leave_amount DECIMAL(18,2) DEFAULT 0,
                leave_days_per_year INT DEFAULT 21,
                termination_type NVARCHAR(30),
                termination_reason NVARCHAR(500),
                eligibility NVARCHAR(20),
                law_country NVARCHAR(5),
                law_reference NVARCHAR(100),
                note NVARCHAR(500),
                status NVARCHAR(20) DEFAULT 'Draft',
                approved_by INT,
                approval_date DATE,
                paid_date DATE,
                payment_reference NVARCHAR(50),
                is_deleted BIT DEFAULT 0,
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

            // A table that already exists is skipped here, which is why the column additions
            // further down are needed to bring it up to the same layout.
            ExecuteNonQuery(conn, sql);

            // The composite index on (emp_code, status) serves lookups by employee alone, or by
            // employee and status together. It does not serve lookups by status alone.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_eos_calc_emp' AND object_id = OBJECT_ID('eos_calculations'))
            CREATE NONCLUSTERED INDEX IX_eos_calc_emp ON eos_calculations(emp_code, status)";
            ExecuteNonQuery(conn, sql);

               // COL_LENGTH returns NULL when a column is absent, so each line adds only the
               // columns an existing eos_calculations table lacks. On a table just created above,
               // every check finds its column and nothing changes. These added columns are
               // nullable, so rows already present get NULL in them rather than the default. Only
               // later inserts that omit the column receive the 0, 30 or 21 default.
               sql = @"
        IF COL_LENGTH('eos_calculations','gross_salary')              IS NULL ALTER TABLE eos_calculations ADD gross_salary             DECIMAL(18,2) DEFAULT 0;
        IF COL_LENGTH('eos_calculations','total_allowances')          IS NULL ALTER TABLE eos_calculations ADD total_allowances         DECIMAL(18,2) DEFAULT 0;
        IF COL_LENGTH('eos_calculations','salary_days')               IS NULL ALTER TABLE eos_calculations ADD salary_days              INT           DEFAULT 0;
        IF COL_LENGTH('eos_calculations','month_days')                IS NULL ALTER TABLE eos_calculations ADD month_days               INT           DEFAULT 30;
        IF COL_LENGTH('eos_calculations','salary_dues')               IS NULL ALTER TABLE eos_calculations ADD salary_dues              DECIMAL(18,2) DEFAULT 0;
        IF COL_LENGTH('eos_calculations','accrued_leave_days_total')  IS NULL ALTER TABLE eos_calculations ADD accrued_leave_days_total DECIMAL(10,2) DEFAULT 0;
        IF COL_LENGTH('eos_calculations','accrued_leave_amount')      IS NULL ALTER TABLE eos_calculations ADD accrued_leave_amount     DECIMAL(18,2) DEFAULT 0;
        IF COL_LENGTH('eos_calculations','leave_days_per_year')       IS NULL ALTER TABLE eos_calculations ADD leave_days_per_year      INT           DEFAULT 21;
            ";
            // This batch must run after the CREATE TABLE batch, because COL_LENGTH on a missing
            // table also returns NULL and ALTER TABLE would then fail.
            ExecuteNonQuery(conn, sql);
            // Both calls reuse the open connection and run only after eos_calculations and its
            // columns are in place.
            CreateLeaveSettlementsTable(conn);
            CreateCountryLawRulesTable(conn);
        }
    }
}
