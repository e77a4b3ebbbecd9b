/*
 * Builds the recruitment, onboarding, training, KPI, review and goal tables, one private method
 * per table, each taking a SqlConnection from its caller. Each method puts a T-SQL batch in a
 * local string and passes it, with the connection, to ExecuteNonQuery. Methods that add
 * nonclustered indexes reuse that string and run each index as its own batch after the table
 * batch. Every CREATE sits behind an existence check, so a repeated call leaves an existing table
 * and a same-named index untouched. No table declares a foreign key, so the methods can run in any
 * order relative to each other.
 */
using System;
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        /// <summary>
        /// Creates interviews, one row per scheduled interview with its times, panel, rating and
        /// feedback. When an insert leaves out status, it becomes 'Scheduled', and created_date
        /// becomes the server's GETDATE() time. A DEFAULT fills only a column left out of the
        /// INSERT column list, so an explicit NULL for status is stored as NULL.
        /// </summary>
        private void CreateInterviewsTable(SqlConnection conn)
        {
            // sysobjects with xtype 'U' matches only user tables, so a view or procedure with the
            // same name does not count. Because the whole CREATE sits inside the IF, a database
            // that already has interviews keeps its old columns, and a column added here reaches
            // only new databases. round_number is NVARCHAR(3), so '12' fits, while a
            // four-character value raises a truncation error under default settings. Id, declared
            // last, is an IDENTITY(1,1) clustered primary key: the first row gets 1 and each
            // insert the next number.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='interviews' AND xtype='U')
        BEGIN
            CREATE TABLE interviews (
                interview_code NVARCHAR(20),
                application_id NVARCHAR(20),
                candidate_id NVARCHAR(20),
                interviewer_id NVARCHAR(20),
                interview_date DATE,
                start_time TIME,
                end_time TIME,
posting_id NVARCHAR(20),
panel_members NVARCHAR(MAX),
round_number NVARCHAR(3),
                interview_type NVARCHAR(30),
                location NVARCHAR(200),
                meeting_link NVARCHAR(300),
                template_id INT,
                status NVARCHAR(20) DEFAULT 'Scheduled',
                overall_rating SMALLINT,
                recommendation NVARCHAR(20),
                feedback NVARCHAR(MAX),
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

        /// <summary>
        /// Creates interview_scores, one score row per interview and criterion. No constraint ties
        /// interview_id or criteria_id to another table or stops two rows for the same pair, so the
        /// inserting code decides whether a criterion is scored once. score is SMALLINT, so it
        /// takes whole numbers from -32768 to 32767.
        /// </summary>
        private void CreateInterviewScoresTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='interview_scores' AND xtype='U')
        BEGIN
            CREATE TABLE interview_scores (
                interview_id NVARCHAR(20),
                criteria_id NVARCHAR(20),
                score SMALLINT,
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
        /// Creates interview_evaluations, one evaluator's verdict on an interview. overall_rating,
        /// total_score and total_pct are stored as text of up to 20 characters, not as numbers, so
        /// arithmetic on them in SQL needs a conversion first. evaluation_date gets the server time
        /// only when an insert omits it.
        /// </summary>
        private void CreateInterview_evaluationsTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='interview_evaluations' AND xtype='U')
        BEGIN
            CREATE TABLE interview_evaluations (
                interview_id NVARCHAR(20),
                evaluator_id NVARCHAR(20),
                recommendation NVARCHAR(20),
                overall_rating NVARCHAR(20),
                strengths NVARCHAR(200),
                weaknesses NVARCHAR(200),
                evaluator_notes NVARCHAR(200),
                total_score NVARCHAR(20),
                total_pct NVARCHAR(20),
evaluation_date DATETIME DEFAULT GETDATE(),
                grade NVARCHAR(10), 
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates job_offers, one row per offer with its pay, dates and the candidate's answer.
        /// The money columns are DECIMAL(18,2), which allows 16 digits before the point and 2
        /// after, such as 12500.75. total_package is a plain column with no computed expression. It
        /// equals base_salary plus the three allowances only if the writing code stores that sum,
        /// for example 10000 + 2000 + 500 + 0 = 12500.
        /// </summary>
        private void CreateJobOffersTable(SqlConnection conn)
        {
            // status starts as 'Draft' when omitted. candidate_response and response_date stay
            // NULL until an update sets them. contract_duration_months and probation_months are
            // SMALLINT, so any whole month count up to 32767 fits.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='job_offers' AND xtype='U')
        BEGIN
            CREATE TABLE job_offers (
                offer_code NVARCHAR(20),
                application_id NVARCHAR(20),
                candidate_id NVARCHAR(20),
                posting_id NVARCHAR(20),
                job_title NVARCHAR(150),
                department_id INT,
                base_salary DECIMAL(18,2),
                currency NVARCHAR(10),
                housing_allowance DECIMAL(18,2),
                transport_allowance DECIMAL(18,2),
other_allowance DECIMAL(18,2),
                benefits NVARCHAR(500),
conditions NVARCHAR(500),
                total_package DECIMAL(18,2),
                start_date DATE,
work_schedule NVARCHAR(30),
                contract_type NVARCHAR(30),
                contract_duration_months SMALLINT,
                probation_months SMALLINT,
                offer_date DATE,
                expiry_date DATE,
pay_cycle NVARCHAR(20),
                status NVARCHAR(20) DEFAULT 'Draft',
                candidate_response NVARCHAR(20),
                response_date DATE,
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
        }

        /// <summary>
        /// Creates onboarding, one row per onboarding run, with status 'In Progress' by default.
        /// completion_pct is DECIMAL(5,2) with default 0: three digits before the point and two
        /// after. A value of 100.00 fits, and anything above 999.99 overflows with an arithmetic
        /// error.
        /// </summary>
        private void CreateOnboardingTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='onboarding' AND xtype='U')
        BEGIN
            CREATE TABLE onboarding (
                onboard_code NVARCHAR(20),
                emp_id NVARCHAR(20),
                offer_id NVARCHAR(20),
                start_date DATE,
  due_date DATE,
                buddy_emp_id INT,
                status NVARCHAR(20) DEFAULT 'In Progress',
                completion_date DATE,
                completion_pct DECIMAL(5,2) DEFAULT 0,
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

        /// <summary>
        /// Creates onboarding_checklist, the tasks of an onboarding run grouped by onboard_id.
        /// task_order has no uniqueness constraint, so two tasks may share a position, and reading
        /// tasks in order needs an explicit ORDER BY task_order. is_completed is a BIT that starts
        /// at 0 and stays 0 until an update sets it, along with completed_date and completed_by.
        /// </summary>
        private void CreateOnboardingChecklistTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='onboarding_checklist' AND xtype='U')
        BEGIN
            CREATE TABLE onboarding_checklist (
                onboard_id NVARCHAR(20),
                task_order SMALLINT,
                task_name NVARCHAR(200),
                task_name_ar NVARCHAR(200),
                assigned_to NVARCHAR(20),
                due_date DATE,
                is_completed BIT DEFAULT 0,
                completed_date DATE,
                completed_by INT,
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
        /// Creates recruitment_costs, one row per company per month of spending. This method checks
        /// INFORMATION_SCHEMA.TABLES without a TABLE_TYPE filter, so a view named recruitment_costs
        /// also counts as existing. Id comes first and is declared PRIMARY KEY without CLUSTERED.
        /// SQL Server makes it clustered by default because the table has no other clustered index.
        /// </summary>
        private void Createrecruitment_costsTable(SqlConnection conn)
{
    // The UNIQUE constraint on cost_year, cost_month and company_id allows one row per month. Two
    // inserts for month 3 of the same year and company_id 1 make the second fail, so a later
    // change to a month must update the existing row. The index is created inside the same BEGIN
    // block, so it is built only along with a new table and is never checked again. total_cost has
    // no expression tying it to the five cost columns.
    string sql = @"
        IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'recruitment_costs')
BEGIN
    CREATE TABLE recruitment_costs (
        Id                  INT IDENTITY(1,1) PRIMARY KEY,
        cost_year           INT NOT NULL,
        cost_month          INT NOT NULL,
        job_ads_cost        DECIMAL(18,2) DEFAULT 0,
        agency_cost         DECIMAL(18,2) DEFAULT 0,
        tools_cost          DECIMAL(18,2) DEFAULT 0,
        events_cost         DECIMAL(18,2) DEFAULT 0,
        other_cost          DECIMAL(18,2) DEFAULT 0,
        total_cost          DECIMAL(18,2) DEFAULT 0,
        budget              DECIMAL(18,2) DEFAULT 0,
        company_id          INT NOT NULL,
        Iding               INT NULL,
        pc_nm               NVARCHAR(100) NULL,
        created_date        DATETIME DEFAULT GETDATE(),

        CONSTRAINT UQ_recruitment_costs_year_month_company 
            UNIQUE (cost_year, cost_month, company_id)
    );

    CREATE INDEX IX_recruitment_costs_company 
        ON recruitment_costs (company_id, cost_year DESC, cost_month DESC);
END";
    ExecuteNonQuery(conn, sql);
}

        /// <summary>
        /// Creates training_categories, a lookup with two name columns, aname and ename. code is a
        /// plain SMALLINT with no identity or uniqueness, so the inserting code must assign it;
        /// only the generated Id is guaranteed unique. The same holds for the code column of the
        /// other lookup tables below. is_active defaults to 1, so new rows are active unless the
        /// insert sets 0.
        /// </summary>
        private void CreateTrainingCategoriesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='training_categories' AND xtype='U')
        BEGIN
            CREATE TABLE training_categories (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                parent_cat_id INT,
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
        /// Creates training_types, a lookup whose is_internal and is_active flags both default to 1
        /// when an insert leaves them out.
        /// </summary>
        private void CreateTrainingTypesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='training_types' AND xtype='U')
        BEGIN
            CREATE TABLE training_types (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                is_internal BIT DEFAULT 1,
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
        /// Creates training_providers, a lookup of outside trainers with contact details, a
        /// SMALLINT rating and an is_active flag that defaults to 1. Columns other than Id have no
        /// NOT NULL constraint, so a provider row can be saved with only a name.
        /// </summary>
        private void CreateTrainingProvidersTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='training_providers' AND xtype='U')
        BEGIN
            CREATE TABLE training_providers (
                code SMALLINT,
                aname NVARCHAR(150),
                ename NVARCHAR(150),
                contact_person NVARCHAR(100),
                phone NVARCHAR(20),
                email NVARCHAR(100),
                website NVARCHAR(200),
                address NVARCHAR(300),
                specialization NVARCHAR(200),
                rating SMALLINT,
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
        /// Creates training_venues. capacity is SMALLINT, so it holds up to 32767 seats.
        /// has_projector and has_internet default to 0, meaning absent until set, while is_active
        /// defaults to 1.
        /// </summary>
        private void CreateTrainingVenuesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='training_venues' AND xtype='U')
        BEGIN
            CREATE TABLE training_venues (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                venue_type NVARCHAR(30),
                address NVARCHAR(300),
                capacity SMALLINT,
                has_projector BIT DEFAULT 0,
                has_internet BIT DEFAULT 0,
                contact_phone NVARCHAR(20),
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
        /// Creates training_courses and then an index on status. enrolled_count starts at 0 and is
        /// a stored number, not counted from training_enrollments. The two stay matching only if
        /// the code that adds or removes an enrollment also changes this column. total_hours is
        /// DECIMAL(5,1), so 12.5 fits and the maximum is 9999.9. total_cost is stored separately
        /// from cost_per_person and max_participants.
        /// </summary>
        private void CreateTrainingCoursesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='training_courses' AND xtype='U')
        BEGIN
            CREATE TABLE training_courses (
                course_code NVARCHAR(20),
                aname NVARCHAR(200),
                ename NVARCHAR(200),
                category_id INT,
                type_id INT,
                provider_id INT,
                venue_id INT,
                trainer_name NVARCHAR(100),
                start_date DATE,
                end_date DATE,
                start_time TIME,
                end_time TIME,
                total_hours DECIMAL(5,1),
                max_participants SMALLINT,
                enrolled_count SMALLINT DEFAULT 0,
                cost_per_person DECIMAL(18,2),
                total_cost DECIMAL(18,2),
                currency_code NVARCHAR(5),
                description NVARCHAR(MAX),
                objectives NVARCHAR(MAX),
                prerequisites NVARCHAR(500),
                certification_provided BIT DEFAULT 0,
                status NVARCHAR(20) DEFAULT 'Planned',
                notes NVARCHAR(500),
rating SMALLINT,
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

            // The check matches the index name together with the table's object_id, because index
            // names need only be unique within one table. An IX_courses_status on another table
            // therefore does not block this one. This batch must run after the table batch, since
            // CREATE INDEX fails when training_courses does not exist. The guard is evaluated on
            // every call, so an index missing from a database whose table already existed gets
            // added.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_courses_status' AND object_id = OBJECT_ID('training_courses'))
            CREATE NONCLUSTERED INDEX IX_courses_status ON training_courses(status)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates training_enrollments, one row per employee per course. The enroll_unique
        /// constraint rejects a second row with the same course_id and emp_id, so a repeat
        /// enrollment must update the existing row instead. SQL Server treats NULLs as equal in a
        /// UNIQUE constraint, so a course can have only one row with a null emp_id. passed is a
        /// nullable BIT, so NULL stands apart from both 0 and 1.
        /// </summary>
        private void CreateTrainingEnrollmentsTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='training_enrollments' AND xtype='U')
        BEGIN
            CREATE TABLE training_enrollments (
                course_id INT,
                emp_id NVARCHAR(20),
                enrollment_date DATETIME DEFAULT GETDATE(),
                status NVARCHAR(20) DEFAULT 'Enrolled',
                attendance_pct DECIMAL(5,2),
                score DECIMAL(5,2),
                grade NVARCHAR(5),
                passed BIT,
                certificate_no NVARCHAR(50),
                certificate_path NVARCHAR(500),
                feedback NVARCHAR(500),
                rating SMALLINT,
                completed_date DATE,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                CONSTRAINT enroll_unique UNIQUE (course_id, emp_id)
            )
        END";
            ExecuteNonQuery(conn, sql);

            // The unique constraint's index leads with course_id, so it cannot serve a search on
            // emp_id alone. This separate index covers per-employee lookups, such as listing every
            // course one employee has joined.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_enrollments_emp' AND object_id = OBJECT_ID('training_enrollments'))
            CREATE NONCLUSTERED INDEX IX_enrollments_emp ON training_enrollments(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates training_attendance, one row per employee per session date. No uniqueness
        /// constraint exists, so the same session can be recorded twice. status becomes 'Present'
        /// when an insert omits it. course_id here is NVARCHAR(20), while training_enrollments
        /// stores course_id as INT.
        /// </summary>
        private void CreateTrainingAttendanceTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='training_attendance' AND xtype='U')
        BEGIN
            CREATE TABLE training_attendance (
                course_id NVARCHAR(20),
                emp_id NVARCHAR(20),
                session_date DATE,
                check_in TIME,
                check_out TIME,
                status NVARCHAR(20) DEFAULT 'Present',
                notes NVARCHAR(200),
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates training_requests, an employee's request for training that waits for approval.
        /// status starts as 'Pending'. approved_by, approval_date and rejection_reason stay NULL
        /// until a decision is written. duration_hours is text of up to six characters, not a
        /// number.
        /// </summary>
        private void CreateTrainingRequestsTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='training_requests' AND xtype='U')
        BEGIN
            CREATE TABLE training_requests (
                request_code NVARCHAR(20),
                emp_id NVARCHAR(20) ,
                course_name NVARCHAR(200),
                category_id INT,
                provider_name NVARCHAR(20),
training_type_code NVARCHAR(20),
objective NVARCHAR(500),
duration_hours NVARCHAR(6),
priority  NVARCHAR(20),
   location NVARCHAR(100),
                estimated_cost DECIMAL(18,2),
                start_date DATE,
                end_date DATE,
request_date DATE,
                justification NVARCHAR(MAX),
                status NVARCHAR(20) DEFAULT 'Pending',
                approved_by INT,
                approval_date DATE,
                rejection_reason NVARCHAR(300),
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

            // Indexes emp_id so that one employee's requests can be found without scanning the
            // table. It has its own guard, so it is added even when the table already existed.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_training_req_emp' AND object_id = OBJECT_ID('training_requests'))
            CREATE NONCLUSTERED INDEX IX_training_req_emp ON training_requests(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates training_budget, one allocation row per budget year and department. spent_amount
        /// defaults to 0, and remaining_amount has no default or formula. With 10000 allocated and
        /// 2500 spent, the row shows 7500 remaining only if the writing code stores 7500 and
        /// updates it on each spend. budget_year as SMALLINT holds any four-digit year.
        /// </summary>
        private void CreateTrainingBudgetTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='training_budget' AND xtype='U')
        BEGIN
            CREATE TABLE training_budget (
                code SMALLINT,
                budget_year SMALLINT,
                dept_id INT,
                allocated_amount DECIMAL(18,2),
                spent_amount DECIMAL(18,2) DEFAULT 0,
                remaining_amount DECIMAL(18,2),
                currency_code NVARCHAR(5),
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
        }

        /// <summary>
        /// Creates kpi_categories, a lookup with aname, ename and an is_active flag that defaults
        /// to 1.
        /// </summary>
        private void CreateKPICategoriesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='kpi_categories' AND xtype='U')
        BEGIN
            CREATE TABLE kpi_categories (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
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
        /// Creates kpi_library, the reusable KPI definitions. default_target is DECIMAL(10,2), up
        /// to 99,999,999.99. default_weight is DECIMAL(5,2), up to 999.99. target_type and
        /// measurement_unit are free text, so the schema does not limit them to a fixed set.
        /// </summary>
        private void CreateKPILibraryTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='kpi_library' AND xtype='U')
        BEGIN
            CREATE TABLE kpi_library (
                kpi_code NVARCHAR(20),
                aname NVARCHAR(200),
                ename NVARCHAR(200),
                category_id INT,
                description NVARCHAR(500),
                measurement_unit NVARCHAR(30),
                target_type NVARCHAR(20),
                default_target DECIMAL(10,2),
                default_weight DECIMAL(5,2),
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
        /// Creates review_templates. A new template includes self and manager review and excludes
        /// peer and 360 review unless the insert sets those flags. total_weight defaults to 100.
        /// </summary>
        private void CreateReviewTemplatesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='review_templates' AND xtype='U')
        BEGIN
            CREATE TABLE review_templates (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                review_type NVARCHAR(30),
                includes_self_review BIT DEFAULT 1,
                includes_manager_review BIT DEFAULT 1,
                includes_peer_review BIT DEFAULT 0,
                includes_360 BIT DEFAULT 0,
                total_weight DECIMAL(5,2) DEFAULT 100,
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
        /// Creates review_template_items, the KPIs in a template, each with an order and a weight.
        /// Nothing makes the item weights add up to the template's total_weight. For example, three
        /// items weighted 40, 30 and 30 reach 100 only because the inserting code chose those
        /// values.
        /// </summary>
        private void CreateReviewTemplateItemsTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='review_template_items' AND xtype='U')
        BEGIN
            CREATE TABLE review_template_items (
                template_id INT,
                kpi_id NVARCHAR(20),
                item_order SMALLINT,
                weight DECIMAL(5,2),
                is_required BIT DEFAULT 1,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates goal_progress_log, a history of changes to a goal's percent and status. Each row
        /// holds the before and after values. goal_id is NOT NULL, so every log row must name a
        /// goal. goal_type defaults to 'Employee' when omitted. log_date and created_date both
        /// default to the server time at insert.
        /// </summary>
        private void Creategoal_progress_logTable(SqlConnection conn)
{
    string sql = @"
       IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='goal_progress_log' AND xtype='U')
BEGIN
    CREATE TABLE goal_progress_log (
        goal_id INT NOT NULL,
        goal_code NVARCHAR(20) NULL,   -- كود الهدف (الربط الثابت بين الأجهزة — 13.0.81)
        log_code  NVARCHAR(20),
        goal_type NVARCHAR(20) DEFAULT 'Employee',  -- 'Employee' or 'Department'
        previous_percent DECIMAL(5,2),
        new_percent DECIMAL(5,2),
        previous_status NVARCHAR(20),
        new_status NVARCHAR(20),
        comments NVARCHAR(500),
        logged_by NVARCHAR(20),
        log_date DATETIME DEFAULT GETDATE(),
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

    // The composite index leads with goal_id. It serves lookups by goal_id alone or by goal_id and
    // goal_type together, but not by goal_type alone.
    sql = @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_goal_progress_log_goal' AND object_id = OBJECT_ID('goal_progress_log'))
    CREATE NONCLUSTERED INDEX IX_goal_progress_log_goal ON goal_progress_log(goal_id, goal_type);
";
    ExecuteNonQuery(conn, sql);

    // Orders log_date newest first, which suits reading the latest progress entries across all
    // goals.
    sql = @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_goal_progress_log_date' AND object_id = OBJECT_ID('goal_progress_log'))
    CREATE NONCLUSTERED INDEX IX_goal_progress_log_date ON goal_progress_log(log_date DESC);";
    ExecuteNonQuery(conn, sql);
}

        /// <summary>
        /// Creates department_goals. dept_id and goal_title are NOT NULL, so an insert without them
        /// fails. When omitted, category becomes 'Performance', priority 'Medium', goal_status
        /// 'NotStarted' with no space, and progress_percent 0. target_value and actual_value are
        /// DECIMAL(18,2), wider than the DECIMAL(10,2) used in employee_goals.
        /// </summary>
        private void Createdepartment_goalsTable(SqlConnection conn)
{
    string sql = @"
       IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='department_goals' AND xtype='U')
BEGIN
    CREATE TABLE department_goals (
        goal_code NVARCHAR(20),
        dept_id INT NOT NULL,
        goal_title NVARCHAR(200) NOT NULL,
        description NVARCHAR(1000),
        category NVARCHAR(30) DEFAULT 'Performance',
        priority NVARCHAR(10) DEFAULT 'Medium',
        goal_status NVARCHAR(20) DEFAULT 'NotStarted',
        progress_percent DECIMAL(5,2) DEFAULT 0,
        start_date DATE,
        target_date DATE,
        completion_date DATE,
        target_value DECIMAL(18,2),
        actual_value DECIMAL(18,2),
        kpi_id NVARCHAR(20),
        assigned_to NVARCHAR(20),
        manager_comments NVARCHAR(500),
        is_active BIT DEFAULT 1,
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

    // Indexes company_id and then dept_id. It serves lookups of one company's goals, narrowed by
    // department if needed, but not lookups by dept_id alone.
    sql = @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_dept_goals_company' AND object_id = OBJECT_ID('department_goals'))
    CREATE NONCLUSTERED INDEX IX_dept_goals_company ON department_goals(company_id, dept_id);";
    ExecuteNonQuery(conn, sql);
}

        /// <summary>
        /// Creates review_cycles, one row per review period with its self-review and manager-review
        /// deadlines and the template it uses. status starts as 'Planning' and is_active as 1.
        /// </summary>
        private void CreateReviewCyclesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='review_cycles' AND xtype='U')
        BEGIN
            CREATE TABLE review_cycles (
                cycle_code NVARCHAR(20),
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                cycle_year SMALLINT,
                cycle_type NVARCHAR(20),
                start_date DATE,
                end_date DATE,
                self_review_deadline DATE,
                manager_review_deadline DATE,
                template_id INT,
                status NVARCHAR(20) DEFAULT 'Planning',
                is_active BIT DEFAULT 1,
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
        /// Creates rating_scales, where each row maps a score band from min_score to max_score onto
        /// a scale_value, two labels and a color. DECIMAL(5,2) allows bounds such as 80.00 and
        /// 89.99. The schema does not check the order of the bounds or the gaps between bands.
        /// </summary>
        private void CreateRatingScalesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='rating_scales' AND xtype='U')
        BEGIN
            CREATE TABLE rating_scales (
                code SMALLINT,
                scale_value SMALLINT,
                label_en NVARCHAR(50),
                label_ar NVARCHAR(50),
                min_score DECIMAL(5,2),
                max_score DECIMAL(5,2),
                color_code NVARCHAR(10),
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
        /// Creates employee_goals. It has columns much like department_goals but no NOT NULL
        /// columns, no modified_by or modified_date, and no index. goal_status defaults to
        /// 'NotStarted' and priority to 'Medium'. target_value and actual_value are DECIMAL(10,2),
        /// so the largest value is 99,999,999.99.
        /// </summary>
        private void Createemployee_goalsTable(SqlConnection conn)
{
    string sql = @"IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employee_goals' AND xtype='U')
                BEGIN
                    CREATE TABLE employee_goals (
                        goal_code NVARCHAR(20),    
                        employee_id NVARCHAR(20),
                        goal_title NVARCHAR(200),
                        description NVARCHAR(1000),
                        category NVARCHAR(30),
                        priority NVARCHAR(20) DEFAULT 'Medium',
                        goal_status NVARCHAR(20) DEFAULT 'NotStarted',
                        start_date DATE,
                        target_date DATE,
                        completion_date DATE,
                        progress_percent DECIMAL(5,2) DEFAULT 0,
                        target_value DECIMAL(10,2),
                        actual_value DECIMAL(10,2),
                        kpi_id NVARCHAR(20),
                        cycle_id INT,
                        manager_comments NVARCHAR(500),
                        is_active BIT DEFAULT 1,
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
        /// Creates performance_goals and then two indexes. emp_id and kpi_id are INT here, not
        /// NVARCHAR as in employee_goals. The default status is 'Not Started' with a space, unlike
        /// 'NotStarted' in the other goal tables, so code that filters on status must use the
        /// spelling of the table it reads.
        /// </summary>
        private void CreatePerformanceGoalsTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='performance_goals' AND xtype='U')
        BEGIN
            CREATE TABLE performance_goals (
                goal_code NVARCHAR(20),
                emp_id INT,
                cycle_id INT,
                goal_title_en NVARCHAR(200),
                goal_title_ar NVARCHAR(200),
                description NVARCHAR(MAX),
                kpi_id INT,
                target_value DECIMAL(10,2),
                actual_value DECIMAL(10,2),
                weight DECIMAL(5,2),
                start_date DATE,
                due_date DATE,
                completion_pct DECIMAL(5,2) DEFAULT 0,
                status NVARCHAR(20) DEFAULT 'Not Started',
                parent_goal_id INT,
                dept_id INT,
                approved_by INT,
                notes NVARCHAR(500),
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

            // Separate single-column indexes on emp_id and cycle_id, each with its own guard. A
            // query filtering on both columns can use one of them, but neither index covers the
            // pair.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_goals_emp' AND object_id = OBJECT_ID('performance_goals'))
            CREATE NONCLUSTERED INDEX IX_goals_emp ON performance_goals(emp_id)";
            ExecuteNonQuery(conn, sql);

            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_goals_cycle' AND object_id = OBJECT_ID('performance_goals'))
            CREATE NONCLUSTERED INDEX IX_goals_cycle ON performance_goals(cycle_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates goal_updates, a history of completion changes. Each row holds the old and new
        /// percent, so a change from 40.00 to 65.00 is stored as those two values and not as a
        /// difference. No index is created on goal_id, so finding one goal's updates reads the
        /// whole table.
        /// </summary>
        private void CreateGoalUpdatesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='goal_updates' AND xtype='U')
        BEGIN
            CREATE TABLE goal_updates (
                goal_id INT,
                update_date DATETIME DEFAULT GETDATE(),
                old_completion_pct DECIMAL(5,2),
                new_completion_pct DECIMAL(5,2),
                actual_value DECIMAL(10,2),
                comments NVARCHAR(500),
                updated_by INT,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }
    }
}
