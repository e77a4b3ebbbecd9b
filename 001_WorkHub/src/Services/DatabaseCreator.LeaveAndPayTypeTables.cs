/*
 * These DatabaseCreator methods each take an open SqlConnection and send guarded T-SQL through the
 * class's ExecuteNonQuery helper to create attendance, leave and payroll reference tables when
 * they are absent. Every statement checks for its table, index or column first, so running the
 * same method again against an existing database only adds what is missing and leaves existing
 * tables and rows alone. Within each method the CREATE TABLE runs first, because the index, ALTER
 * and seed statements that follow depend on the table and on columns added earlier in the same
 * method. CreateAllowanceTypesTable is the only method that also writes rows, by calling
 * SeedAllowanceTypes once the table and its flag column exist.
 */
#nullable disable

using System.Data.SqlClient;
using System.Data.Common;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        /// <summary>
        /// Builds early_departures and then three nonclustered indexes, one per call. Because the
        /// existence check looks only at the table name, a table that already exists is left
        /// untouched even if its columns differ from this definition; no later step here adds or
        /// changes columns.
        /// </summary>
        private void CreateEarlyDeparturesTable(SqlConnection conn)
        {
            // xtype 'U' limits the lookup to user tables. Each table in this file gets the same
            // trailing Id column, an IDENTITY(1,1) clustered primary key, so the first inserted
            // row gets 1, the next 2, and so on.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='early_departures' AND xtype='U')
BEGIN
    CREATE TABLE early_departures (
        emp_id NVARCHAR(20),
        early_date DATE,
        early_minutes INT DEFAULT 0,
        severity NVARCHAR(20),
        is_excused BIT DEFAULT 0,
        excuse_reason NVARCHAR(300),
        deduction_minutes INT DEFAULT 0,
        deduction_amount DECIMAL(18,2),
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

            // Index checks match both the index name and the table's object_id. An index with the
            // same name on another table therefore does not block creation here.
            sql = @"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_early_dep_emp' AND object_id = OBJECT_ID('early_departures'))
    CREATE NONCLUSTERED INDEX IX_early_dep_emp ON early_departures(emp_id)";
            ExecuteNonQuery(conn, sql);

            sql = @"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_early_dep_date' AND object_id = OBJECT_ID('early_departures'))
    CREATE NONCLUSTERED INDEX IX_early_dep_date ON early_departures(early_date)";
            ExecuteNonQuery(conn, sql);

            // emp_id leads this composite key, so it can serve lookups by employee alone as well
            // as lookups by employee over a range of early_date values.
            sql = @"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_early_dep_emp_date' AND object_id = OBJECT_ID('early_departures'))
    CREATE NONCLUSTERED INDEX IX_early_dep_emp_date ON early_departures(emp_id, early_date)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Builds late_arrivals with the same columns as early_departures, except that the date and
        /// minute fields are named late_ instead of early_. It creates the same three-index pattern
        /// on emp_id, late_date and the pair.
        /// </summary>
        private void CreateLateArrivalsTable(SqlConnection conn)
        {
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='late_arrivals' AND xtype='U')
BEGIN
    CREATE TABLE late_arrivals (
        emp_id NVARCHAR(20),
        late_date DATE,
        late_minutes INT DEFAULT 0,
        severity NVARCHAR(20),
        is_excused BIT DEFAULT 0,
        excuse_reason NVARCHAR(300),
        deduction_minutes INT DEFAULT 0,
        deduction_amount DECIMAL(18,2),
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
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_late_arr_emp' AND object_id = OBJECT_ID('late_arrivals'))
    CREATE NONCLUSTERED INDEX IX_late_arr_emp ON late_arrivals(emp_id)";
            ExecuteNonQuery(conn, sql);

            sql = @"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_late_arr_date' AND object_id = OBJECT_ID('late_arrivals'))
    CREATE NONCLUSTERED INDEX IX_late_arr_date ON late_arrivals(late_date)";
            ExecuteNonQuery(conn, sql);

            sql = @"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_late_arr_emp_date' AND object_id = OBJECT_ID('late_arrivals'))
    CREATE NONCLUSTERED INDEX IX_late_arr_emp_date ON late_arrivals(emp_id, late_date)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates attendance_permissions and its two indexes. from_time and to_time are stored as
        /// text of up to eight characters, so a value such as 08:30:00 fits exactly. created_by is
        /// NVARCHAR(20) while modified_by is INT, so code that writes these columns must supply
        /// different types for each.
        /// </summary>
        private void CreateAttendancePermissionsTable(SqlConnection conn)
        {
            // Rows inserted without a status receive 'Pending', and rows inserted without
            // is_deleted receive 0.
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='attendance_permissions' AND xtype='U')
BEGIN
    CREATE TABLE attendance_permissions (
        permission_code   NVARCHAR(20),
        emp_id            NVARCHAR(20),
        permission_type   NVARCHAR(20),
        permission_date   DATE,
        from_time         NVARCHAR(8),
        to_time           NVARCHAR(8),
        hours             DECIMAL(18,2),
        reason            NVARCHAR(500),
        status            NVARCHAR(20) DEFAULT 'Pending',
        approved_by       NVARCHAR(20),
        approval_date     DATETIME,
        rejection_reason  NVARCHAR(500),
        is_deleted        BIT DEFAULT 0,
        company_id        INT,
        created_by        NVARCHAR(20),
        created_date      DATETIME DEFAULT GETDATE(),
        modified_by       INT,
        modified_date     DATETIME,
        modified_at       DATETIME,
        modified_by_device NVARCHAR(50),
        Iding             INT,
        pc_nm             NVARCHAR(35),
        Id                INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            ExecuteNonQuery(conn, sql);

            // Both index checks travel in one batch. Each IF guards only its own CREATE, so an
            // existing emp_id index does not stop the permission_date index from being created.
            sql = @"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_att_perm_emp' AND object_id = OBJECT_ID('attendance_permissions'))
    CREATE NONCLUSTERED INDEX IX_att_perm_emp ON attendance_permissions(emp_id);
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_att_perm_date' AND object_id = OBJECT_ID('attendance_permissions'))
    CREATE NONCLUSTERED INDEX IX_att_perm_date ON attendance_permissions(permission_date);";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates employee_requests, whose details field holds up to 1000 characters and whose
        /// status defaults to 'Pending'. It then adds indexes on emp_id, status and request_date in
        /// one guarded batch.
        /// </summary>
        private void CreateEmployeeRequestsTable(SqlConnection conn)
        {
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employee_requests' AND xtype='U')
BEGIN
    CREATE TABLE employee_requests (
        request_code      NVARCHAR(20),
        emp_id            NVARCHAR(20),
        request_type      NVARCHAR(40),
        request_details   NVARCHAR(1000),
        request_date      DATE,
        status            NVARCHAR(20) DEFAULT 'Pending',
        approved_by       NVARCHAR(20),
        approval_date     DATETIME,
        rejection_reason  NVARCHAR(500),
        hr_remarks        NVARCHAR(500),
        is_deleted        BIT DEFAULT 0,
        company_id        INT,
        created_by        NVARCHAR(20),
        created_date      DATETIME DEFAULT GETDATE(),
        modified_at       DATETIME,
        modified_by_device NVARCHAR(50),
        Iding             INT,
        pc_nm             NVARCHAR(35),
        Id                INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            ExecuteNonQuery(conn, sql);

            sql = @"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_emp_req_emp' AND object_id = OBJECT_ID('employee_requests'))
    CREATE NONCLUSTERED INDEX IX_emp_req_emp ON employee_requests(emp_id);
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_emp_req_status' AND object_id = OBJECT_ID('employee_requests'))
    CREATE NONCLUSTERED INDEX IX_emp_req_status ON employee_requests(status);
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_emp_req_date' AND object_id = OBJECT_ID('employee_requests'))
    CREATE NONCLUSTERED INDEX IX_emp_req_date ON employee_requests(request_date);";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates leave_types with no indexes and no later column additions. DECIMAL(5,1) day
        /// fields hold values up to 9999.9 in steps of 0.1, so half days such as 10.5 fit.
        /// min_days_per_request is DECIMAL(3,1), which caps it at 99.9, and it defaults to 0.5 when
        /// an insert omits it.
        /// </summary>
        private void CreateLeaveTypesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='leave_types' AND xtype='U')
        BEGIN
            CREATE TABLE leave_types (
                code NVARCHAR(20),
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                default_days DECIMAL(5,1),
                is_paid BIT DEFAULT 1,
                is_carry_forward BIT DEFAULT 0,
                max_carry_days DECIMAL(5,1),
                requires_attachment BIT DEFAULT 0,
                min_days_per_request DECIMAL(3,1) DEFAULT 0.5,
                max_days_per_request DECIMAL(5,1),
                advance_notice_days SMALLINT DEFAULT 0,
                gender_specific NVARCHAR(1),
                deduct_from_salary BIT DEFAULT 0,
                is_active BIT DEFAULT 1,
                color_code NVARCHAR(10),
                notes NVARCHAR(300),
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates leave_policies, whose code is SMALLINT and so limited to 32767. leave_type_id is
        /// NVARCHAR(20) here, as in leave_balances and leave_encashment. leave_accrual_rules,
        /// leave_carryover_rules and leave_requests hold it as INT, so a value meant to match
        /// across these tables must fit both types.
        /// </summary>
        private void CreateLeavePoliciesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='leave_policies' AND xtype='U')
        BEGIN
            CREATE TABLE leave_policies (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                leave_type_id NVARCHAR(20),
                annual_entitlement DECIMAL(5,1),
                accrual_method NVARCHAR(20),
                accrual_frequency NVARCHAR(20),
                probation_allowed BIT DEFAULT 0,
                carry_forward_max DECIMAL(5,1),
                encashment_allowed BIT DEFAULT 0,
                encashment_max_days DECIMAL(5,1),
                min_service_months SMALLINT DEFAULT 0,
                is_active BIT DEFAULT 1,
                notes NVARCHAR(1000) NULL,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates leave_accrual_rules, which keys a rule by leave type, policy, job grade and a
        /// band of service years running from from_service_years to to_service_years.
        /// days_per_period and max_accumulation are INT, so unlike the DECIMAL day fields elsewhere
        /// they cannot hold half days.
        /// </summary>
        private void Createleave_accrual_rulesTable(SqlConnection conn)
        {
            // created_at and updated_at get GETDATE() only at insert time. Nothing in this method
            // refreshes updated_at when a row later changes.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='leave_accrual_rules' AND xtype='U')
        BEGIN
           CREATE TABLE leave_accrual_rules
(
    code                 SMALLINT  ,
    aname              NVARCHAR(200)   NULL,
    ename              NVARCHAR(200)   NULL,
    leave_type_id      INT             NULL,
    policy_id          INT             NULL,
    job_grade_id       INT             NULL,
    from_service_years INT             NULL,
    to_service_years   INT             NULL,
    days_per_period    INT             NULL,
    calc_method        NVARCHAR(50)    NULL,
    frequency          NVARCHAR(50)    NULL,
    accrual_start      NVARCHAR(50)    NULL,
    max_accumulation   INT             NULL,
    is_prorated        BIT             DEFAULT 0,
    round_up           BIT             DEFAULT 0,
    is_active          BIT             DEFAULT 1,
    company_id         INT             NULL,
    Iding              INT             NULL,
    pc_nm              NVARCHAR(100)   NULL,
    created_at         DATETIME        DEFAULT GETDATE(),
    updated_at         DATETIME        DEFAULT GETDATE(),
  Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
 
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates leave_carryover_rules, which has no code column and identifies a rule by
        /// leave_type_id and apply_year. cap_percentage is DECIMAL(5,2), holding up to 999.99, and
        /// defaults to 100. expiry_months defaults to 0 when an insert omits it.
        /// </summary>
        private void Createleave_carryover_rulesTable(SqlConnection conn)
        {
            string sql = @"
         IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='leave_carryover_rules' AND xtype='U')
                    BEGIN CREATE TABLE leave_carryover_rules (
                        leave_type_id INT,
                        apply_year SMALLINT, 
                        is_allowed BIT DEFAULT 1,
                        max_carry_days DECIMAL(5,1),
                        expiry_months SMALLINT DEFAULT 0,
                        carry_method NVARCHAR(20),
                        cap_percentage DECIMAL(5,2) DEFAULT 100,
                        auto_process BIT DEFAULT 0,
                        notify_employee BIT DEFAULT 1, 
                        notify_hr BIT DEFAULT 1,
                        notes NVARCHAR(300),
                        is_active BIT DEFAULT 1,
                        company_id INT,
                        Iding INT,
                        pc_nm NVARCHAR(35),
                        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)
            
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates leave_approval_workflow, with one row per approval level ordered by level_order.
        /// auto_approve_days is DECIMAL(3,1), so its largest value is 99.9. escalation_hours is
        /// SMALLINT.
        /// </summary>
        private void CreateLeaveApprovalWorkflowTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='leave_approval_workflow' AND xtype='U')
        BEGIN
            CREATE TABLE leave_approval_workflow (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                level_order SMALLINT,
                approver_type NVARCHAR(30),
                approver_id INT,
                auto_approve_days DECIMAL(3,1),
                escalation_hours SMALLINT,
                is_active BIT DEFAULT 1,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates leave_requests, indexes it on emp_id, adds any columns an older copy of the
        /// table lacks, and then indexes status. Unlike the other request tables in this file,
        /// status here defaults to 'Draft'.
        /// </summary>
        private void CreateLeaveRequestsTable(SqlConnection conn)
        {
            // The CREATE already includes approval_date, actual_return and actual_return_date. On
            // a freshly created table, the matching ALTER steps below therefore find those columns
            // present and do nothing.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='leave_requests' AND xtype='U')
        BEGIN
            CREATE TABLE leave_requests (
                        request_code NVARCHAR(20),
                        emp_id NVARCHAR(20), leave_type_id INT,
                        start_date DATE, end_date DATE,
                        total_days DECIMAL(5,1) DEFAULT 0,
                        is_half_day BIT DEFAULT 0,
                        half_day_period NVARCHAR(5),
                        reason NVARCHAR(500),
                        contact_during_leave NVARCHAR(30),
                        delegate_emp_id NVARCHAR(20),
                        attachment_path NVARCHAR(500),
                        status NVARCHAR(20) DEFAULT 'Draft',
                        notes NVARCHAR(500),
approval_date DATE,
actual_return DATE,
actual_return_date DATE,
                        approved_by INT, approved_date DATETIME,
                        rejection_reason NVARCHAR(500),
                        company_id INT, created_by INT, created_date DATETIME,
                        modified_by INT, modified_date DATETIME,
                        Iding INT, pc_nm NVARCHAR(35),
                        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)
        END";
            ExecuteNonQuery(conn, sql);

            // The emp_id index is created before the ALTER batch because it only needs the base
            // columns.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_leave_req_emp' AND object_id = OBJECT_ID('leave_requests'))
            CREATE NONCLUSTERED INDEX IX_leave_req_emp ON leave_requests(emp_id)";
            ExecuteNonQuery(conn, sql);

            // COL_LENGTH returns NULL when the column is absent, so each ADD runs at most once.
            // ticket_provided gets DEFAULT 0 only for later inserts: rows already present keep
            // NULL, because SQL Server adding a nullable column with a default does not fill
            // existing rows unless WITH VALUES is used. The backfill UPDATE is wrapped in EXEC so
            // it compiles only when reached, after the ALTER in the same batch has added
            // actual_return_date. A plain UPDATE naming that column would fail compilation of the
            // whole batch while the column is still missing.
            sql = @"
        IF COL_LENGTH('leave_requests','flight_departure_date') IS NULL
            ALTER TABLE leave_requests ADD flight_departure_date DATE NULL;
        IF COL_LENGTH('leave_requests','flight_return_date') IS NULL
            ALTER TABLE leave_requests ADD flight_return_date DATE NULL;
        IF COL_LENGTH('leave_requests','flight_details') IS NULL
            ALTER TABLE leave_requests ADD flight_details NVARCHAR(300) NULL;
        IF COL_LENGTH('leave_requests','ticket_provided') IS NULL
            ALTER TABLE leave_requests ADD ticket_provided BIT DEFAULT 0;
        -- ✅ FIX: أعمدة تسجيل العودة كانت موجودة في CREATE بس — القواعد القديمة مكنش فيها،
        --    فأي استعلام بيستخدم actual_return_date كان بيفشل (كروت الداشبورد كلها كانت بتقع مع بعض).
        IF COL_LENGTH('leave_requests','actual_return_date') IS NULL
        BEGIN
            ALTER TABLE leave_requests ADD actual_return_date DATE NULL;
            -- ✅ backfill لمرة واحدة عند إضافة العمود: الإجازات المعتمدة اللى تاريخ نهايتها عدّى
            --    نعتبر الرجوع اتسجّل فيه. من غير ده كل إجازة قديمة تفضل «مفتوحة» ويتحوّل
            --    كل الموظفين لـ OnLeave بالغلط ويختفوا من كارت «مطلوب إجراء للجواز».
            EXEC('UPDATE leave_requests SET actual_return_date = end_date
                  WHERE status = N''Approved'' AND actual_return_date IS NULL
                    AND end_date IS NOT NULL AND CAST(end_date AS DATE) < CAST(GETDATE() AS DATE)');
        END
        IF COL_LENGTH('leave_requests','actual_return') IS NULL
            ALTER TABLE leave_requests ADD actual_return DATE NULL;
        IF COL_LENGTH('leave_requests','approval_date') IS NULL
            ALTER TABLE leave_requests ADD approval_date DATE NULL;";
            ExecuteNonQuery(conn, sql);

            // The status index is created last, after the column additions, so it is built on the
            // table in its final shape.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_leave_req_status' AND object_id = OBJECT_ID('leave_requests'))
            CREATE NONCLUSTERED INDEX IX_leave_req_status ON leave_requests(status)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates leave_balances with a unique constraint on emp_id, leave_type_id, balance_year
        /// and company_id, so a second row with the same four values is rejected with an error. SQL
        /// Server's unique constraints treat NULL as one value, so there can be only one
        /// NULL-company row per employee, type and year. days is SMALLINT while the other day
        /// fields are DECIMAL(5,1).
        /// </summary>
        private void CreateLeaveBalancesTable(SqlConnection conn)
        {
            // remaining_days is a plain stored column, not a computed one, so whatever writes a
            // row must set it alongside the other day totals.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='leave_balances' AND xtype='U')
        BEGIN
            CREATE TABLE leave_balances (
                emp_id NVARCHAR(20),
                leave_type_id NVARCHAR(20),
                adjustment_date DATE,
                action_type NVARCHAR(20),
                days SMALLINT,
                reason  NVARCHAR(200),
                notes  NVARCHAR(200),
                balance_year SMALLINT,
                entitled_days DECIMAL(5,1),
                carried_forward DECIMAL(5,1) DEFAULT 0,
                adjustment_days DECIMAL(5,1) DEFAULT 0,
                taken_days DECIMAL(5,1) DEFAULT 0,
                pending_days DECIMAL(5,1) DEFAULT 0,
                remaining_days DECIMAL(5,1),
                encashed_days DECIMAL(5,1) DEFAULT 0,
carried_days DECIMAL(5,1) DEFAULT 0,
                company_id INT,
                created_by INT,
                created_date DATETIME,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                CONSTRAINT lb_emp_type_year UNIQUE (emp_id, leave_type_id, balance_year, company_id)
            )
        END";
            ExecuteNonQuery(conn, sql);

            // The (emp_id, balance_year) index matches lookups of one employee's balances for a
            // given year.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_leave_bal_emp' AND object_id = OBJECT_ID('leave_balances'))
            CREATE NONCLUSTERED INDEX IX_leave_bal_emp ON leave_balances(emp_id, balance_year)";
            ExecuteNonQuery(conn, sql);

            // The sys.columns checks play the same role as COL_LENGTH, adding each column at most
            // once. is_active_period gets DEFAULT 1 only for new inserts, so rows present when the
            // column is added keep NULL.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('leave_balances') AND name = 'period_start_date')
            ALTER TABLE leave_balances ADD period_start_date DATE NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('leave_balances') AND name = 'period_end_date')
            ALTER TABLE leave_balances ADD period_end_date DATE NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('leave_balances') AND name = 'is_active_period')
            ALTER TABLE leave_balances ADD is_active_period BIT DEFAULT 1;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('leave_balances') AND name = 'previous_period_id')
            ALTER TABLE leave_balances ADD previous_period_id INT NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('leave_balances') AND name = 'modified_by')
            ALTER TABLE leave_balances ADD modified_by INT NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('leave_balances') AND name = 'modified_date')
            ALTER TABLE leave_balances ADD modified_date DATETIME NULL;";
            ExecuteNonQuery(conn, sql);
            // COL_LENGTH reports bytes, and NVARCHAR uses two bytes per character. An action_type
            // of NVARCHAR(10) reports 20, which is below 40, so it is widened to NVARCHAR(20) and
            // made nullable. A column already NVARCHAR(20) reports 40, and a wider NVARCHAR(50)
            // reports 100, so both are skipped and the column is never narrowed.
            sql = @"
        IF COL_LENGTH('leave_balances','action_type') IS NOT NULL
           AND COL_LENGTH('leave_balances','action_type') < 40
            ALTER TABLE leave_balances ALTER COLUMN action_type NVARCHAR(20) NULL;";
            ExecuteNonQuery(conn, sql);

            // This index must come after the batch above, because it names is_active_period, which
            // that batch may just have added.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_leave_bal_active' AND object_id = OBJECT_ID('leave_balances'))
            CREATE NONCLUSTERED INDEX IX_leave_bal_active ON leave_balances(emp_id, leave_type_id, is_active_period)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates leave_encashment. days_encashed, daily_rate and total_amount are separate stored
        /// columns with no computed relation in the table. status defaults to 'Pending', and
        /// payroll_month is a DATE rather than a month number.
        /// </summary>
        private void CreateLeaveEncashmentTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='leave_encashment' AND xtype='U')
        BEGIN
            CREATE TABLE leave_encashment (
                encash_code NVARCHAR(20),
                emp_id NVARCHAR(20),
                leave_type_id NVARCHAR(20),
                leave_encashment SMALLINT,
                days_encashed DECIMAL(5,1),
                daily_rate DECIMAL(18,2),
                total_amount DECIMAL(18,2),
                status NVARCHAR(20) DEFAULT 'Pending',
                approved_by INT,
                approval_date DATE,
                paid_date DATE,
                payroll_month DATE,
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

        /// <summary>
        /// Creates salary_structure, whose five percentage columns are DECIMAL(5,2), each holding
        /// up to 999.99 and defaulting to 0. The table itself puts no constraint on what they add
        /// up to.
        /// </summary>
        private void CreateSalaryStructureTable(SqlConnection conn)
        {
            string sql = @"
         IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='salary_structure' AND xtype='U')
 BEGIN
                    CREATE TABLE salary_structure (
                        code INT,
                        aname NVARCHAR(150), ename NVARCHAR(150),
                        basic_percent DECIMAL(5,2) DEFAULT 0,
                        housing_percent DECIMAL(5,2) DEFAULT 0,
                        transport_percent DECIMAL(5,2) DEFAULT 0,
                        food_percent DECIMAL(5,2) DEFAULT 0,
                        other_percent DECIMAL(5,2) DEFAULT 0,
                        description NVARCHAR(500),
                        is_active BIT DEFAULT 1,
                        company_id INT, created_by INT, created_date DATETIME,
                        modified_by INT, modified_date DATETIME,
                        Iding INT, pc_nm NVARCHAR(35),
                        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates allowance_types if absent and adds is_attendance_dependent to an older copy that
        /// lacks it, both in one batch. Seeding then runs, and it must come after this batch
        /// because its INSERT names that column.
        /// </summary>
        private void CreateAllowanceTypesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='allowance_types' AND xtype='U')
        BEGIN
           CREATE TABLE allowance_types (
                        code INT,
                        aname NVARCHAR(150), ename NVARCHAR(150),
                        calc_method NVARCHAR(20) DEFAULT 'Fixed',
                        default_value DECIMAL(12,2) DEFAULT 0,
                        max_value DECIMAL(12,2) DEFAULT 0,
                        is_taxable BIT DEFAULT 0,
                        is_attendance_dependent BIT DEFAULT 1,  -- ✅ 1 = يُحسب على أيام الحضور، 0 = مبلغ ثابت
                        is_active BIT DEFAULT 1,
                        company_id INT, created_by INT, created_date DATETIME,
                        modified_by INT, modified_date DATETIME,
                        Iding INT, pc_nm NVARCHAR(35),
                        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)
        END;

        -- ✅ ALTER لو الجدول قديم وما عندوش العمود
        IF COL_LENGTH('allowance_types', 'is_attendance_dependent') IS NULL
            ALTER TABLE allowance_types ADD is_attendance_dependent BIT DEFAULT 1;";
            // When the ALTER adds the flag to an existing table, existing rows get NULL rather
            // than 1. The UPDATE branch in SeedAllowanceTypes fills in those NULLs for the seeded
            // codes.
            ExecuteNonQuery(conn, sql);

            SeedAllowanceTypes(conn);
        }

        /// <summary>
        /// Seeds thirteen shared allowance types, codes 1 to 13, each with NULL company_id. For
        /// each code it inserts a row if no NULL-company row has that code; otherwise it sets the
        /// flag only where it is NULL. Rows with a non-null company_id are neither counted nor
        /// changed. For example, an old code 2 row whose flag became NULL when the column was added
        /// gets 0, while a code 3 row already holding 0 keeps 0, so a flag changed after seeding
        /// survives a rerun.
        /// </summary>
        private void SeedAllowanceTypes(SqlConnection conn)
        {
            // (code, aname, ename, calc_method, is_attendance_dependent)
            // ✅ is_attendance_dependent: 1 = يُحسب على أيام الحضور، 0 = مبلغ ثابت كل شهر
            var allowances = new[]
            {
                (1,  "الراتب الاساسى",        "Basic Salary",     "Fixed", 1),  // ✅ راتب أساسي = على أيام الحضور
                (2,  "بدل سكن",              "Housing Allowance", "Fixed", 0),  // ✅ سكن = مبلغ ثابت
                (3,  "بدل مواصلات",          "Transport Allowance","Fixed", 1), // ✅ مواصلات = على أيام الحضور
                (4,  "بدل طعام",             "Food Allowance",    "Fixed", 1),  // ✅ طعام = على أيام الحضور
                (5,  "بدل تشجيع/حافز",       "Incentive",         "Fixed", 0),  // ✅ حافز = مبلغ ثابت
                (6,  "بدل موبايل/اتصالات",    "Mobile/Communication","Fixed", 0),// ✅ موبايل = مبلغ ثابت
                (7,  "إضافى ثابت",           "Fixed Overtime",    "Fixed", 1),  // ✅ إضافي = على أيام الحضور
                (8,  "بدل طبيعة عمل",         "Nature of Duty",    "Fixed", 1),  // ✅ طبيعة عمل = على أيام الحضور
                (9,  "بدل اجتماعى",          "Social Allowance",  "Fixed", 0),  // ✅ اجتماعي = مبلغ ثابت
                (10, "بدل عُهدة/تخليص",       "Custody/Clearance", "Fixed", 0),  // ✅ عهدة = مبلغ ثابت
                (11, "بدلات أخرى",           "Other Allowances",  "Fixed", 0),  // ✅ أخرى = مبلغ ثابت
                (12, "بدل إجازة",            "Leave Allowance",   "Fixed", 0),  // ✅ إجازة = مبلغ ثابت
                (13, "مكافأة",               "Bonus",            "Fixed", 0),   // ✅ مكافأة = مبلغ ثابت
            };

            // Each tuple is deconstructed and spliced into its own batch. isDep becomes the
            // literal 1 or 0 for the BIT column. The names sit inside N'...' so the Arabic text is
            // sent as Unicode into the NVARCHAR columns.
            foreach (var (c, aname, ename, method, isDep) in allowances)
            {
                string sql = $@"
                IF NOT EXISTS (SELECT 1 FROM allowance_types WHERE code = {c} AND company_id IS NULL)
                BEGIN
                    INSERT INTO allowance_types (code, aname, ename, calc_method, default_value, max_value, is_taxable, is_attendance_dependent, is_active, company_id, created_date)
                    VALUES ({c}, N'{aname}', N'{ename}', N'{method}', 0, 0, 0, {isDep}, 1, NULL, GETDATE())
                END
                ELSE
                BEGIN
                    -- ✅ لو موجود، حدّث الـ flag (للإصدارات القديمة)
                    UPDATE allowance_types
                       SET is_attendance_dependent = {isDep}
                     WHERE code = {c} AND company_id IS NULL AND is_attendance_dependent IS NULL
                END";
                // This makes one ExecuteNonQuery call per tuple, thirteen in all, each checking
                // and writing independently of the others.
                ExecuteNonQuery(conn, sql);
            }
        }

        /// <summary>
        /// Creates deduction_types with the same layout as allowance_types, but with is_mandatory
        /// and is_pre_tax in place of is_taxable and is_attendance_dependent. Nothing in this file
        /// seeds it.
        /// </summary>
        private void CreateDeductionTypesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='deduction_types' AND xtype='U')
        BEGIN
             CREATE TABLE deduction_types (
                        code INT,
                        aname NVARCHAR(150), ename NVARCHAR(150),
                        calc_method NVARCHAR(20) DEFAULT 'Fixed',
                        default_value DECIMAL(12,2) DEFAULT 0,
                        max_value DECIMAL(12,2) DEFAULT 0,
                        is_mandatory BIT DEFAULT 0,
                        is_pre_tax BIT DEFAULT 0,
                        is_active BIT DEFAULT 1,
                        company_id INT, created_by INT, created_date DATETIME,
                        modified_by INT, modified_date DATETIME,
                        Iding INT, pc_nm NVARCHAR(35),
                        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates tax_tables, where each row carries an amount band from from_amount to to_amount,
        /// a tax_rate and a fixed_amount for a tax_year. DECIMAL(14,2) amounts reach
        /// 999,999,999,999.99, and DECIMAL(5,2) rates reach 999.99.
        /// </summary>
        private void CreateTaxTablesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='tax_tables' AND xtype='U')
        BEGIN
          CREATE TABLE tax_tables (
                        code INT,
                        aname NVARCHAR(150), ename NVARCHAR(150),
                        from_amount DECIMAL(14,2) DEFAULT 0,
                        to_amount DECIMAL(14,2) DEFAULT 0,
                        tax_rate DECIMAL(5,2) DEFAULT 0,
                        fixed_amount DECIMAL(14,2) DEFAULT 0,
                        tax_year INT,
                        is_active BIT DEFAULT 1,
                        company_id INT, created_by INT, created_date DATETIME,
                        modified_by INT, modified_date DATETIME,
                        Iding INT, pc_nm NVARCHAR(35),
                        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates bank_accounts, whose currency_code becomes 'QAR' when an insert omits it.
        /// is_default is a per-row flag, and the table does not limit how many rows may have it
        /// set.
        /// </summary>
        private void CreateBankAccountsTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='bank_accounts' AND xtype='U')
        BEGIN
            CREATE TABLE bank_accounts (
                        code INT,
                        aname NVARCHAR(200), ename NVARCHAR(200),
                        swift_code NVARCHAR(20), branch_name NVARCHAR(150),
                        account_no NVARCHAR(50), iban NVARCHAR(50),
                        currency_code NVARCHAR(10) DEFAULT 'QAR',
                        short_name NVARCHAR(10),
                        commercial_reg NVARCHAR(30),
                        employer_eid NVARCHAR(20),
                        contact_person NVARCHAR(100), phone NVARCHAR(30),
                        is_default BIT DEFAULT 0, is_active BIT DEFAULT 1,
                        company_id INT, created_by INT, created_date DATETIME,
                        modified_by INT, modified_date DATETIME,
                        Iding INT, pc_nm NVARCHAR(35),
                        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)
        END";
            ExecuteNonQuery(conn, sql);
        }
    }
}
