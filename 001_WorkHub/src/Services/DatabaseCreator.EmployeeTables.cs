/*
 * Builds and upgrades the SQL Server schema for employee records: blood types, insurance
 * companies, sponsors, employees, subsidiaries, employment contracts and employee assets, plus
 * leave tables that are created alongside employees. Each method takes an open SqlConnection and
 * sends one or more T-SQL batches to ExecuteNonQuery. Every statement is guarded by an existence
 * check (sysobjects, sys.indexes, COL_LENGTH, OBJECT_ID or sys.columns), so calling a method again
 * only adds objects that are still missing. Within a method, the table batch runs before its index
 * and upgrade batches because those later batches reference the table. The methods share no state
 * other than the connection passed in.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        /// <summary>
        /// Creates the blood_types lookup table and seeds eight rows, code 1 to 8 in the order A+,
        /// A-, B+, B-, AB+, AB-, O+, O-, with the same text in aname and ename. No unique
        /// constraint is declared on code, so the NOT EXISTS check in each insert is the only thing
        /// that stops reruns from adding duplicate codes.
        /// </summary>
        private void CreateBloodTypesTable(SqlConnection conn)
        {
            // إنشاء الجدول
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='blood_types' AND xtype='U')
        BEGIN
            CREATE TABLE blood_types (
                code SMALLINT,
                aname NVARCHAR(10),
                ename NVARCHAR(10),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Runs the guarded CREATE. The xtype='U' filter restricts the lookup to user tables.
            // If blood_types already exists, the batch does nothing and its columns are not
            // compared with this definition.
            ExecuteNonQuery(conn, sql);

            // إدخال البيانات
            string insertSql = @"
        IF NOT EXISTS (SELECT 1 FROM blood_types WHERE code = 1)
            INSERT INTO blood_types (code, aname, ename) VALUES (1, N'A+', N'A+');

        IF NOT EXISTS (SELECT 1 FROM blood_types WHERE code = 2)
            INSERT INTO blood_types (code, aname, ename) VALUES (2, N'A-', N'A-');

        IF NOT EXISTS (SELECT 1 FROM blood_types WHERE code = 3)
            INSERT INTO blood_types (code, aname, ename) VALUES (3, N'B+', N'B+');

        IF NOT EXISTS (SELECT 1 FROM blood_types WHERE code = 4)
            INSERT INTO blood_types (code, aname, ename) VALUES (4, N'B-', N'B-');

        IF NOT EXISTS (SELECT 1 FROM blood_types WHERE code = 5)
            INSERT INTO blood_types (code, aname, ename) VALUES (5, N'AB+', N'AB+');

        IF NOT EXISTS (SELECT 1 FROM blood_types WHERE code = 6)
            INSERT INTO blood_types (code, aname, ename) VALUES (6, N'AB-', N'AB-');

        IF NOT EXISTS (SELECT 1 FROM blood_types WHERE code = 7)
            INSERT INTO blood_types (code, aname, ename) VALUES (7, N'O+', N'O+');

        IF NOT EXISTS (SELECT 1 FROM blood_types WHERE code = 8)
            INSERT INTO blood_types (code, aname, ename) VALUES (8, N'O-', N'O-');";
            // The seed runs as a separate batch after the table batch. On a freshly created table
            // the eight inserts run in order and take Id 1 to 8 from IDENTITY(1,1), so Id matches
            // code. On an existing table only the missing codes are inserted, each taking the next
            // identity value; for example, a re-added code 3 can get Id 9, so code and Id can
            // differ.
            ExecuteNonQuery(conn, insertSql);
        }

        /// <summary>
        /// Creates insurance_companies once, with no index or seed step. Rows carry is_active
        /// (default 1) and is_deleted (default 0) flags instead of a status column, and
        /// created_date defaults to the server time at insert.
        /// </summary>
        public void CreateInsuranceCompaniesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='insurance_companies' AND xtype='U')
        BEGIN
            CREATE TABLE insurance_companies (
                code INT,
                aname NVARCHAR(200),
                ename NVARCHAR(200),
                policy_type NVARCHAR(50),
                phone NVARCHAR(30),
                mobile NVARCHAR(30),
                email NVARCHAR(100),
                address NVARCHAR(300),
                contact_person NVARCHAR(150),
                notes NVARCHAR(MAX),
                is_active BIT DEFAULT 1,
                is_deleted BIT DEFAULT 0,
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Unlike sponsors and employees, this table gets no company_id index, so lookups by
            // company scan the clustered Id key.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Uses the same column layout as insurance_companies, except that network_type replaces
        /// policy_type. The two tables are created independently, and no key in this schema links
        /// them or links employees to either one.
        /// </summary>
        public void CreateHealthInsuranceCompaniesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='health_insurance_companies' AND xtype='U')
        BEGIN
            CREATE TABLE health_insurance_companies (
                code INT,
                aname NVARCHAR(200),
                ename NVARCHAR(200),
                network_type NVARCHAR(50),
                phone NVARCHAR(30),
                mobile NVARCHAR(30),
                email NVARCHAR(100),
                address NVARCHAR(300),
                contact_person NVARCHAR(150),
                notes NVARCHAR(MAX),
                is_active BIT DEFAULT 1,
                is_deleted BIT DEFAULT 0,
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
        /// Creates sponsors, which hold registration numbers, the eid_wps establishment id, a logo
        /// path and two Arabic plus two English header lines, then indexes company_id in a separate
        /// batch.
        /// </summary>
        public void CreateSponsorsTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='sponsors' AND xtype='U')
        BEGIN
            CREATE TABLE sponsors (
                code INT,
                aname NVARCHAR(200),                  -- اسم الكفيل بالعربى
                ename NVARCHAR(200),                  -- اسم الكفيل بالإنجليزى
                sponsor_no NVARCHAR(50),              -- رقم الكفيل / Computer Card No
                cr_no NVARCHAR(50),                   -- السجل التجارى
                eid_wps NVARCHAR(30),                 -- Establishment ID (EID) للـ WPS
                phone NVARCHAR(30),
                mobile NVARCHAR(30),
                email NVARCHAR(100),
                address NVARCHAR(300),
                contact_person NVARCHAR(150),
                notes NVARCHAR(MAX),
                logo_path NVARCHAR(500),              -- شعار الكفيل فى ترويسة نموذج التسوية (سيرفر الملفات)
                hdr_ar1 NVARCHAR(200),                -- سطرا ترويسة الكفيل (عربى/إنجليزى)
                hdr_ar2 NVARCHAR(200),
                hdr_en1 NVARCHAR(200),
                hdr_en2 NVARCHAR(200),
                is_active BIT DEFAULT 1,
                is_deleted BIT DEFAULT 0,
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // The table batch must run before the index batch because CREATE INDEX needs the
            // table. If the table already exists, the index batch still runs and adds the index
            // only when it is missing.
            ExecuteNonQuery(conn, sql);

            // The index check matches both the index name and the table's object_id, so an index
            // with the same name on a different table does not stop this one from being created.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_sponsors_company' AND object_id = OBJECT_ID('sponsors'))
            CREATE NONCLUSTERED INDEX IX_sponsors_company ON sponsors(company_id);";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates employees and its three indexes, then runs one upgrade batch that adds columns
        /// missing from older copies of the table and creates the leave tables, and ends with
        /// standalone guarded statements for leave_balance_adjustments, leave_requests and
        /// subsidiary_id. The upgrade batch matters on fresh databases too: requires_exit_permit,
        /// eos_days_year, leave_days_year, annual_leave_days, ticket_entitlement, labor_law and
        /// original_gross_salary exist only there, not in the CREATE TABLE.
        /// </summary>
        private void CreateEmployeesTable(SqlConnection conn)
        {

            // emp_code_unique makes emp_code unique per company. For example, ('E001', 1) and
            // ('E001', 2) can both exist, while a second ('E001', 1) is rejected. Id is the
            // clustered key. manager_id, like the employee columns in the other tables here, is an
            // NVARCHAR(20) of the same size as emp_code, and no foreign keys are declared.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employees' AND xtype='U')
        BEGIN
            CREATE TABLE employees (
                emp_code NVARCHAR(20),
                ee_no NVARCHAR(30),
                candidate_code NVARCHAR(20),
                first_name_en NVARCHAR(50),
                second_name_en NVARCHAR(50),
                third_name_en NVARCHAR(50),
                last_name_en NVARCHAR(50),
                first_name_ar NVARCHAR(50),
                second_name_ar NVARCHAR(50),
                third_name_ar NVARCHAR(50),
                last_name_ar NVARCHAR(50),
                full_name_en NVARCHAR(200),
                full_name_ar NVARCHAR(200),
                gender NVARCHAR(1),
                birth_date DATE,
                nationality_id INT,
                marital_status_id INT,
                blood_type_id INT,
                religion NVARCHAR(30),
                national_id NVARCHAR(20),
                national_id_expiry DATE,
                passport_no NVARCHAR(20),
                passport_expiry DATE,
                passport_issue_date DATE,
                passport_country NVARCHAR(5),
                visa_no NVARCHAR(30),
                sponsor_id INT,
                eid_wps NVARCHAR(30),
                profession_qid NVARCHAR(100),
                labor_contract_type NVARCHAR(50),
                exit_permit NVARCHAR(50),
                health_card_no NVARCHAR(30),
                health_card_expiry DATE,
                insurance NVARCHAR(50),
                remarks NVARCHAR(MAX),
                phone NVARCHAR(20),
                mobile NVARCHAR(20),
                email NVARCHAR(100),
                personal_email NVARCHAR(100),
                address NVARCHAR(500),
                city INT ,
                country INT ,
                postal_code NVARCHAR(10),
                photo_path NVARCHAR(500),
                face_data NVARCHAR(MAX),
                dept_id INT,
                job_title_id INT,
                job_grade_id INT,
                manager_id  NVARCHAR(20),
                branch_id INT,
                hire_date DATE,
                probation_end_date DATE,
                contract_type NVARCHAR(20),
                contract_start DATE,
                contract_end DATE,
                work_location_id INT,
                shift_id INT,
                schedule_id INT,
                basic_salary DECIMAL(18,2),
                currency_code NVARCHAR(5),
                payment_method NVARCHAR(20),
                bank_id INT,
                emp_bank_name NVARCHAR(100),
                bank_account_no NVARCHAR(30),
                iban NVARCHAR(40),
                transfer_bank_id INT,
                bank_short_name NVARCHAR(10),
                social_insurance_no NVARCHAR(20),
                tax_id NVARCHAR(20),
                medical_insurance_no NVARCHAR(30),
                law_country NVARCHAR(5),                              -- ✅ دولة قانون العمل المطبّق (QA/SA/AE/...)
                worker_category NVARCHAR(50),                         -- ✅ فئة العمالة (Default/PrivateSaudi/DomesticWorker/AgriculturePrivate/...)
                passport_received BIT DEFAULT 0,                  -- ✅ الموظف استلم جوازه
                is_stamp_holder BIT DEFAULT 0,                    -- ✅ حامل ختم الشركة
                is_receipt_book_holder BIT DEFAULT 0,             -- ✅ حامل دفتر الإيصالات
                passport_action_remark NVARCHAR(200),                 -- ✅ حالة/ملاحظة إجراء الجواز (STATUS/REMARKS)
                qualification_id INT,
                specialization NVARCHAR(100),
                university NVARCHAR(100),
                graduation_year SMALLINT,
                emp_status NVARCHAR(20) DEFAULT 'Active',
                termination_date DATE,
                termination_reason NVARCHAR(200),
                is_active BIT DEFAULT 1,
                notes NVARCHAR(MAX),
app_activation_code NVARCHAR(20),
app_activation_date DATETIME,
app_activation_expiry DATETIME,
subsidiary_id NVARCHAR(20) NULL,
            
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                modified_by INT,
                modified_date DATETIME,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                CONSTRAINT emp_code_unique UNIQUE (emp_code, company_id)
            )
        END";
            // If employees already exists this batch does nothing. That is why new columns must
            // also be added through the COL_LENGTH upgrade batch below; adding them to this CREATE
            // alone would reach new databases only.
            ExecuteNonQuery(conn, sql);

            // Three single-column nonclustered indexes follow, on company_id, dept_id and
            // emp_status. Each is in its own guarded batch, so an index that already exists does
            // not prevent the others from being created.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_employees_company' AND object_id = OBJECT_ID('employees'))
            CREATE NONCLUSTERED INDEX IX_employees_company ON employees(company_id)";
            ExecuteNonQuery(conn, sql);

            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_employees_dept' AND object_id = OBJECT_ID('employees'))
            CREATE NONCLUSTERED INDEX IX_employees_dept ON employees(dept_id)";
            ExecuteNonQuery(conn, sql);

            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_employees_status' AND object_id = OBJECT_ID('employees'))
            CREATE NONCLUSTERED INDEX IX_employees_status ON employees(emp_status)";
            ExecuteNonQuery(conn, sql);

            // ترقية الأعمدة لقاعدة موجودة بالفعل
            sql = @"
        IF COL_LENGTH('employees','passport_issue_date') IS NULL ALTER TABLE employees ADD passport_issue_date DATE NULL;
        IF COL_LENGTH('employees','visa_no')             IS NULL ALTER TABLE employees ADD visa_no NVARCHAR(30) NULL;
        IF COL_LENGTH('employees','sponsor_id')          IS NULL ALTER TABLE employees ADD sponsor_id INT NULL;
        IF COL_LENGTH('employees','eid_wps')             IS NULL ALTER TABLE employees ADD eid_wps NVARCHAR(30) NULL;
        IF COL_LENGTH('employees','profession_qid')      IS NULL ALTER TABLE employees ADD profession_qid NVARCHAR(100) NULL;
        IF COL_LENGTH('employees','labor_contract_type') IS NULL ALTER TABLE employees ADD labor_contract_type NVARCHAR(50) NULL;
        IF COL_LENGTH('employees','exit_permit')         IS NULL ALTER TABLE employees ADD exit_permit NVARCHAR(50) NULL;
        -- ✅ علم: الموظف ده يحتاج خروجية؟ (يُستخدم لما سياسة الشركة = Selective، مثل قطر)
        IF COL_LENGTH('employees','requires_exit_permit') IS NULL ALTER TABLE employees ADD requires_exit_permit BIT DEFAULT 0;
        -- ✅ override يدوي لأيام المكافأة/سنة (NULL = حسب القانون، قيمة = معدّل ثابت من أول سنة)
        IF COL_LENGTH('employees','eos_days_year') IS NULL ALTER TABLE employees ADD eos_days_year DECIMAL(6,2) NULL;
        -- ✅ override يدوي لأيام الإجازة/سنة (NULL = حسب القانون، قيمة = معدّل ثابت من أول سنة)
        IF COL_LENGTH('employees','leave_days_year') IS NULL ALTER TABLE employees ADD leave_days_year DECIMAL(6,2) NULL;
        IF COL_LENGTH('employees','health_card_no')  IS NULL ALTER TABLE employees ADD health_card_no NVARCHAR(30) NULL;
        IF COL_LENGTH('employees','health_card_expiry') IS NULL ALTER TABLE employees ADD health_card_expiry DATE NULL;
        IF COL_LENGTH('employees','insurance') IS NULL ALTER TABLE employees ADD insurance NVARCHAR(50) NULL;
        IF COL_LENGTH('employees','remarks')             IS NULL ALTER TABLE employees ADD remarks NVARCHAR(MAX) NULL;
        IF COL_LENGTH('employees','annual_leave_days')   IS NULL ALTER TABLE employees ADD annual_leave_days SMALLINT NULL;
        IF COL_LENGTH('employees','ticket_entitlement')  IS NULL ALTER TABLE employees ADD ticket_entitlement BIT DEFAULT 0;
        IF COL_LENGTH('employees','ee_no')               IS NULL ALTER TABLE employees ADD ee_no NVARCHAR(30) NULL;
        -- ✅ دولة قانون العمل المطبّق على الموظف (QA/SA/AE/...) — لو فاضى يـ fallback لـ RegionalHelper
        IF COL_LENGTH('employees','law_country')         IS NULL ALTER TABLE employees ADD law_country NVARCHAR(5) NULL;
        IF COL_LENGTH('employees','labor_law')         IS NULL ALTER TABLE employees ADD labor_law NVARCHAR(50) NULL;
        IF COL_LENGTH('employees','original_gross_salary') IS NULL    ALTER TABLE employees ADD original_gross_salary DECIMAL(18,2) NULL;
-- ✅ فئة العمالة (مهم للسعودية: PrivateSaudi/PrivateNonSaudi/DomesticWorker/AgriculturePrivate/...)
        IF COL_LENGTH('employees','worker_category')     IS NULL ALTER TABLE employees ADD worker_category NVARCHAR(50) NULL;
-- ✅ حقول الداشبورد: استلام الجواز / حامل ختم الشركة / حامل دفتر الإيصالات
        IF COL_LENGTH('employees','passport_received')       IS NULL ALTER TABLE employees ADD passport_received BIT DEFAULT 0;
        IF COL_LENGTH('employees','is_stamp_holder')         IS NULL ALTER TABLE employees ADD is_stamp_holder BIT DEFAULT 0;
        IF COL_LENGTH('employees','is_receipt_book_holder')  IS NULL ALTER TABLE employees ADD is_receipt_book_holder BIT DEFAULT 0;
        IF COL_LENGTH('employees','passport_action_remark')  IS NULL ALTER TABLE employees ADD passport_action_remark NVARCHAR(200) NULL;
        -- ✅ حالة الموظف (Active/OnLeave/...) — لازمة لكروت الداشبورد ولمصالحة الإجازات
        IF COL_LENGTH('employees','emp_status') IS NULL
        BEGIN
            ALTER TABLE employees ADD emp_status NVARCHAR(20) NULL;
            -- ✅ backfill لمرة واحدة: من غيره الحالة تفضل NULL فمصالحة الإجازات مش هتشتغل أصلاً
            EXEC('UPDATE employees SET emp_status = N''Active'' WHERE emp_status IS NULL AND ISNULL(is_active,1)=1');
        END

        IF COL_LENGTH('employees','created_by')          IS NULL ALTER TABLE employees ADD created_by INT NULL;
        IF COL_LENGTH('employees','created_date')        IS NULL ALTER TABLE employees ADD created_date DATETIME DEFAULT GETDATE();
        IF COL_LENGTH('employees','modified_by')         IS NULL ALTER TABLE employees ADD modified_by INT NULL;
        IF COL_LENGTH('employees','modified_date')       IS NULL ALTER TABLE employees ADD modified_date DATETIME NULL;
        IF COL_LENGTH('employees','Iding')               IS NULL ALTER TABLE employees ADD Iding INT NULL;
        IF COL_LENGTH('employees','pc_nm')               IS NULL ALTER TABLE employees ADD pc_nm NVARCHAR(35) NULL;
-- ✅ مصدر حساب الأيام غير المستحقة (Manual/History) + جدول تاريخ الإجازات
        IF OBJECT_ID('employee_leave_info','U') IS NULL
            CREATE TABLE employee_leave_info (
                Id INT IDENTITY(1,1) PRIMARY KEY,
                emp_code NVARCHAR(20) NULL,
                last_working_day DATE NULL, leave_from DATE NULL, leave_to DATE NULL,
                latest_rejoining_paid DATE NULL, latest_rejoining_emergency DATE NULL,
                flight_departure_date DATE NULL, flight_return_date DATE NULL,
                leave_entitlement_days INT NULL,
                emergency_unaccrued_days DECIMAL(18,2) NULL,
                over_vacation_unaccrued_days DECIMAL(18,2) NULL,
                unaccrued_source NVARCHAR(10) NULL,
                company_id INT NULL, created_by INT NULL, created_date DATETIME NULL,
                Iding INT NULL, pc_nm NVARCHAR(100) NULL);
        IF OBJECT_ID('employee_leave_info','U') IS NOT NULL AND COL_LENGTH('employee_leave_info','unaccrued_source') IS NULL
            ALTER TABLE employee_leave_info ADD unaccrued_source NVARCHAR(10) NULL;
        IF OBJECT_ID('leave_history','U') IS NULL
            CREATE TABLE leave_history (
                Id INT IDENTITY(1,1) PRIMARY KEY, code NVARCHAR(50) NULL, emp_code NVARCHAR(20) NULL,
                series_no INT NULL, series_label NVARCHAR(30) NULL, leave_type NVARCHAR(50) NULL,
                work_from DATE NULL, work_to DATE NULL, accrued_days DECIMAL(10,2) NULL,
                travel_from DATE NULL, travel_to DATE NULL, total_days_taken DECIMAL(10,2) NULL,
                over_vacation_days DECIMAL(10,2) NULL, remarks NVARCHAR(200) NULL,
                request_code NVARCHAR(50) NULL,
                is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME NULL,
                modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(100) NULL);
        IF OBJECT_ID('leave_history','U') IS NOT NULL AND COL_LENGTH('leave_history','request_code') IS NULL
            ALTER TABLE leave_history ADD request_code NVARCHAR(50) NULL;
-- ✅ PG rev 66: سجل تعديلات الرصيد — كان بيتكتب صفوف جوه leave_balances بنفس مفتاح الرصيد (ما بتتزامنش، والحذف كان بيمسح الرصيد نفسه)
        IF OBJECT_ID('leave_balance_adjustments','U') IS NULL
            CREATE TABLE leave_balance_adjustments (
                Id INT IDENTITY(1,1) PRIMARY KEY, code NVARCHAR(30) NULL,
                emp_id NVARCHAR(20) NULL, leave_type_id NVARCHAR(20) NULL, balance_year INT NULL,
                action_type NVARCHAR(10) NULL, days DECIMAL(10,2) NULL, adjustment_date DATE NULL,
                reason NVARCHAR(200) NULL, notes NVARCHAR(500) NULL,
                is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME NULL,
                Iding INT NULL, pc_nm NVARCHAR(100) NULL);";
            // Each ADD with BIT DEFAULT 0 or DATETIME DEFAULT GETDATE() creates a nullable column
            // without WITH VALUES. Rows already present therefore get NULL, and only later inserts
            // get the default. When emp_status has to be added, its UPDATE goes through EXEC so
            // that it compiles after the ALTER; a direct UPDATE naming the new column in the same
            // batch would fail to compile. The backfill sets Active where is_active is 1 or NULL,
            // so is_active NULL becomes Active while is_active 0 stays NULL.
            ExecuteNonQuery(conn, sql);
            // The same guarded CREATE also ends the batch above, so whichever statement runs
            // second finds the table and does nothing. employee_leave_info and leave_history are
            // created only in that batch. Their unaccrued_source and request_code columns have
            // separate guarded ADDs, so copies of those tables that lack the columns also gain
            // them.
            ExecuteNonQuery(conn, @"IF OBJECT_ID('leave_balance_adjustments','U') IS NULL
            CREATE TABLE leave_balance_adjustments (
                Id INT IDENTITY(1,1) PRIMARY KEY, code NVARCHAR(30) NULL,
                emp_id NVARCHAR(20) NULL, leave_type_id NVARCHAR(20) NULL, balance_year INT NULL,
                action_type NVARCHAR(10) NULL, days DECIMAL(10,2) NULL, adjustment_date DATE NULL,
                reason NVARCHAR(200) NULL, notes NVARCHAR(500) NULL,
                is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME NULL,
                Iding INT NULL, pc_nm NVARCHAR(100) NULL);");
            // Changes leave_requests only if that table already exists. If it does not exist yet
            // when this runs, nothing is added here.
            ExecuteNonQuery(conn, @"IF OBJECT_ID('leave_requests','U') IS NOT NULL AND COL_LENGTH('leave_requests','delegate_phone') IS NULL
            ALTER TABLE leave_requests ADD delegate_phone NVARCHAR(30) NULL;");
            // Uses sys.columns instead of COL_LENGTH to check for the column. When subsidiary_id
            // is missing, the column and IX_employees_subsidiary are created together inside one
            // BEGIN...END. When the column already exists, the index step is skipped along with
            // it.
            sql = @"IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('employees') AND name = 'subsidiary_id')
BEGIN
    ALTER TABLE employees ADD subsidiary_id NVARCHAR(20) NULL

    CREATE NONCLUSTERED INDEX IX_employees_subsidiary ON employees(subsidiary_id)
END
";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates subsidiaries with a required code, Arabic and English names, registration and
        /// tax numbers, and display settings. color defaults to a fixed hex string, sort_order to
        /// 0, is_active to 1, and is_default and is_deleted to 0. No constraint limits is_default
        /// to one row or makes code unique.
        /// </summary>
        private void CreatesubsidiariesTable(SqlConnection conn)
        {
            string sql = @"
     IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='subsidiaries' AND xtype='U')
BEGIN
    CREATE TABLE subsidiaries (
        code            NVARCHAR(20)    NOT NULL,
        aname           NVARCHAR(200)   NULL,
        ename           NVARCHAR(200)   NULL,
        short_name      NVARCHAR(50)    NULL,
        logo_path       NVARCHAR(500)   NULL,
        address         NVARCHAR(500)   NULL,
        phone           NVARCHAR(20)    NULL,
        email           NVARCHAR(100)   NULL,
        cr_number       NVARCHAR(30)    NULL,       -- السجل التجاري
        tax_number      NVARCHAR(30)    NULL,       -- الرقم الضريبي
        color           NVARCHAR(10)    DEFAULT '#0284C7',
        sort_order      INT             DEFAULT 0,
        is_active       BIT             DEFAULT 1,
        is_default      BIT             DEFAULT 0,  -- الشركة الافتراضية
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

    CREATE NONCLUSTERED INDEX IX_subsidiaries_company ON subsidiaries(company_id)
END";
            // The company_id index sits inside the same BEGIN...END as the CREATE TABLE, so it is
            // built only in the call that creates subsidiaries.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates employment_contracts, one row per contract with salary components, probation,
        /// notice, hours, leave and status fields, then indexes emp_id. total_salary is a plain
        /// column, so the schema does not derive it from basic_salary and the allowances. Defaults
        /// are QAR for currency, BankTransfer for payment_method, Active for contract_status and 0
        /// for renewal_count.
        /// </summary>
        private void CreateEmploymentContractsTable(SqlConnection conn)
        {
            string sql = @"
    IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employment_contracts' AND xtype='U')
    BEGIN
        CREATE TABLE employment_contracts (
            contract_code NVARCHAR(20),
            emp_id NVARCHAR(20),
            contract_type NVARCHAR(30),
            start_date DATE,
            end_date DATE,
            basic_salary DECIMAL(18,2),
            housing_allowance DECIMAL(18,2),
            transport_allowance DECIMAL(18,2),
            food_allowance DECIMAL(18,2),
            phone_allowance DECIMAL(18,2),
            other_allowance DECIMAL(18,2),
            probation_months SMALLINT,
            attachment_path NVARCHAR(300),
            total_salary DECIMAL(18,2),
            currency_code NVARCHAR(10) DEFAULT 'QAR',
            payment_method NVARCHAR(20) DEFAULT 'BankTransfer',
            probation_days SMALLINT,
            notice_period_days SMALLINT,
            working_hours SMALLINT,
            annual_leave_days SMALLINT,
            renewal_count SMALLINT DEFAULT 0,
            contract_status NVARCHAR(20) DEFAULT 'Active',
            signed_date DATE,
            document_path NVARCHAR(500),
            notes NVARCHAR(500),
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

            ExecuteNonQuery(conn, sql);
            // The index is guarded by name and table, so repeated calls create it once.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_contracts_emp' AND object_id = OBJECT_ID('employment_contracts'))
            CREATE NONCLUSTERED INDEX IX_contracts_emp ON employment_contracts(emp_id)";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates employee_assets to track items assigned to an employee by emp_id, with
        /// assigned_date and returned_date. New rows start with status InCustody and is_deleted 0.
        /// modified_date, modified_at, modified_by and modified_by_device have no defaults, so they
        /// stay NULL until an update writes them.
        /// </summary>
        private void CreateEmployeeAssetsTable(SqlConnection conn)
        {
            string sql = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employee_assets' AND xtype='U')
BEGIN
    CREATE TABLE employee_assets (
        asset_code        NVARCHAR(20),
        emp_id            NVARCHAR(20),
        asset_name        NVARCHAR(200),
        asset_type        NVARCHAR(50),
        serial_no         NVARCHAR(100),
        assigned_date     DATE,
        returned_date     DATE,
        status            NVARCHAR(20) DEFAULT 'InCustody',
        notes             NVARCHAR(500),
        is_deleted        BIT DEFAULT 0,
        company_id        INT,
        created_by        INT,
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
            // Adds the emp_id index in its own batch after the table exists. The batch is skipped
            // when an index with this name is already on employee_assets.
            sql = @"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_emp_assets_emp' AND object_id = OBJECT_ID('employee_assets'))
    CREATE NONCLUSTERED INDEX IX_emp_assets_emp ON employee_assets(emp_id);";
            ExecuteNonQuery(conn, sql);
        }
    }
}
