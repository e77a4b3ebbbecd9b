/*
 * Builds the payroll, compensation and recruitment tables of the SQL Server schema. Each method
 * takes an open SqlConnection and sends one or more T-SQL batches to ExecuteNonQuery. Every CREATE
 * is guarded by an existence check, so calling a method again leaves an existing table and its
 * rows untouched. Because that CREATE never changes a table that already exists, several methods
 * follow it with separately guarded batches that add or widen columns or create nonclustered
 * indexes; these must run after the CREATE so that OBJECT_ID and COL_LENGTH can find the table.
 * Every table gets a clustered identity Id plus company_id, Iding and pc_nm, and no foreign keys
 * are declared between tables.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        
        /// <summary>جدول العملات</summary>
        private void CreateCurrenciesTable(SqlConnection conn)
        {
            // sysobjects with xtype 'U' lists user tables by name only, not by schema, so a table
            // named currencies in any schema skips the CREATE. exchange_rate DECIMAL(14,6) keeps 8
            // integer and 6 fractional digits, which allows up to 99,999,999.999999, and it
            // defaults to 1. created_date has no default here, so it stays NULL unless the insert
            // sets it.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='currencies' AND xtype='U')
        BEGIN
             CREATE TABLE currencies (
                        currency_code NVARCHAR(10),
                        aname NVARCHAR(150), ename NVARCHAR(150),
                        symbol NVARCHAR(10), exchange_rate DECIMAL(14,6) DEFAULT 1,
                        decimal_places INT DEFAULT 2,
                        is_default BIT DEFAULT 0, is_active BIT DEFAULT 1,
                        company_id INT, created_by INT, created_date DATETIME,
                        modified_by INT, modified_date DATETIME,
                        Iding INT, pc_nm NVARCHAR(35),
                        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)
        END";
            // The whole guarded batch is sent as a single command, so the existence check and the
            // CREATE are evaluated together on the server.
            ExecuteNonQuery(conn, sql);
        }
        
        /// <summary>جدول فترات الدفع</summary>
        private void CreatePayPeriodsTable(SqlConnection conn)
        {
            // The period type defaults to 'Monthly' and the status to 'Open' when an insert omits
            // them. pay_year and pay_month are stored next to the start, end and pay dates, and
            // nothing in the table keeps them consistent with each other.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='pay_periods' AND xtype='U')
        BEGIN
             CREATE TABLE pay_periods (
                        code INT,
                        aname NVARCHAR(150), ename NVARCHAR(150),
                        period_type NVARCHAR(20) DEFAULT 'Monthly',
                        pay_year INT, pay_month INT,
                        start_date DATE, end_date DATE, pay_date DATE,
                        period_status NVARCHAR(20) DEFAULT 'Open',
                        company_id INT, created_by INT, created_date DATETIME,
                        modified_by INT, modified_date DATETIME,
                        Iding INT, pc_nm NVARCHAR(35),
                        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED)
        END";
            // Like currencies, this table has no created_date default, so the inserting code must
            // supply the value.
            ExecuteNonQuery(conn, sql);
        }
         
        /// <summary>جدول مرتبات الموظفين</summary>
        private void CreateEmployeeSalariesTable(SqlConnection conn)
        {
            // emp_id is NVARCHAR(20) here, and the other payroll tables above social_insurance use
            // the same type. total_salary is a stored column, not a computed one, so nothing in
            // the schema keeps it equal to the basic salary plus the allowances. is_current
            // defaults to 1, so a new row counts as current unless the insert says otherwise.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employee_salaries' AND xtype='U')
        BEGIN
            CREATE TABLE employee_salaries (
                emp_id NVARCHAR(20),
                effective_date DATE,
                basic_salary DECIMAL(18,2),
                housing_allowance DECIMAL(18,2),
                transport_allowance DECIMAL(18,2),
                phone_allowance DECIMAL(18,2),
                other_allowance DECIMAL(18,2),
                total_salary DECIMAL(18,2),
                currency_code NVARCHAR(5),
                salary_structure_id INT,
                payment_method NVARCHAR(20),
                bank_id INT,
                bank_account_no NVARCHAR(30),
                iban NVARCHAR(40),
                is_current BIT DEFAULT 1,
                notes NVARCHAR(300),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // The table must exist before the index batch below, because
            // OBJECT_ID('employee_salaries') returns NULL for a missing table and the index guard
            // would then not match.
            ExecuteNonQuery(conn, sql);

            // The guard matches the index by both name and table, so the same index name on
            // another table does not stop this CREATE INDEX. Indexing emp_id supports lookups of
            // one employee's salary history.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_emp_sal_emp' AND object_id = OBJECT_ID('employee_salaries'))
            CREATE NONCLUSTERED INDEX IX_emp_sal_emp ON employee_salaries(emp_id)";
            // A second call finds IX_emp_sal_emp and does nothing, so the method can be re-run.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>جدول البدلات الشهرية للموظفين</summary>
        private void CreateEmployeeAllowancesTable(SqlConnection conn)
        {
            // Each row carries both an amount and a percentage, with a DECIMAL(5,2) percentage
            // capped at 999.99. The effective_from and effective_to dates bound the row, and
            // is_recurring defaults to 1.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employee_allowances' AND xtype='U')
        BEGIN
            CREATE TABLE employee_allowances (
                code INT,
                emp_id NVARCHAR(20),
                allowance_type_id INT,
                amount DECIMAL(18,2),
                percentage DECIMAL(5,2),
                effective_from DATE,
                effective_to DATE,
                is_recurring BIT DEFAULT 1,
                is_active BIT DEFAULT 1,
                is_deleted BIT DEFAULT 0,
                notes NVARCHAR(200),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // On a new database this CREATE gives the table is_deleted but not modified_by or
            // modified_date. The batch below adds those two straight away, so both new and older
            // tables end up with the same column set.
            ExecuteNonQuery(conn, sql);

            // ترحيل للجداول القديمة — إضافة is_deleted / modified_by / modified_date إن مش موجودة
            sql = @"
        IF COL_LENGTH('employee_allowances','is_deleted') IS NULL
            ALTER TABLE employee_allowances ADD is_deleted BIT DEFAULT 0;
        IF COL_LENGTH('employee_allowances','modified_by') IS NULL
            ALTER TABLE employee_allowances ADD modified_by INT NULL;
        IF COL_LENGTH('employee_allowances','modified_date') IS NULL
            ALTER TABLE employee_allowances ADD modified_date DATETIME NULL;";
            // COL_LENGTH returns NULL when the column is missing, so each ALTER runs at most once.
            // When is_deleted is added to an existing table without WITH VALUES, its old rows hold
            // NULL rather than 0, because the default applies only to later inserts.
            ExecuteNonQuery(conn, sql);
        }
         
      
        /// <summary>جدول الخصومات للموظفين</summary>
        private void CreateEmployeeDeductionsTable(SqlConnection conn)
        {
            // code is NVARCHAR(20) here, while the code column of employee_allowances is INT.
            // Apart from that and the missing modified columns, the layout matches the allowances
            // table.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employee_deductions' AND xtype='U')
        BEGIN
            CREATE TABLE employee_deductions (
                 code NVARCHAR(20),
                emp_id NVARCHAR(20),
                deduction_type_id INT,
                amount DECIMAL(18,2),
                percentage DECIMAL(5,2),
                effective_from DATE,
                effective_to DATE,
                is_recurring BIT DEFAULT 1,
                is_active BIT DEFAULT 1,
                is_deleted BIT DEFAULT 0,
                notes NVARCHAR(200),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // This CREATE already includes is_deleted, so the migration below changes only tables
            // made before that column existed.
            ExecuteNonQuery(conn, sql);

            // ترحيل
            sql = @"
        IF COL_LENGTH('employee_deductions','is_deleted') IS NULL
            ALTER TABLE employee_deductions ADD is_deleted BIT DEFAULT 0;";
            // No modified_by or modified_date columns are added to this table, unlike
            // employee_allowances.
            ExecuteNonQuery(conn, sql);
        }
        
        /// <summary>جدول السلف</summary>
        private void CreateSalaryAdvancesTable(SqlConnection conn)
        {
            // status defaults to 'Pending' and installments defaults to 1. installment_amount and
            // remaining_amount are stored values that the code writing the rows has to keep up to
            // date; the table does not derive them.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='salary_advances' AND xtype='U')
        BEGIN
            CREATE TABLE salary_advances (
                advance_code NVARCHAR(20),
                
                emp_id NVARCHAR(20),
                request_date DATE,
                amount DECIMAL(18,2),
                reason NVARCHAR(300),
                repayment_method NVARCHAR(20),
                installments SMALLINT DEFAULT 1,
                installment_amount DECIMAL(18,2),
                remaining_amount DECIMAL(18,2),
                status NVARCHAR(20) DEFAULT 'Pending',
                approved_by INT,
                approval_date DATE,
                paid_date DATE,
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // The index batch depends on the table created just above, for the same reason as in
            // the salary table.
            ExecuteNonQuery(conn, sql);

            // The index on emp_id serves per-employee queries of advances, and its guard checks
            // both the index name and the table.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_advances_emp' AND object_id = OBJECT_ID('salary_advances'))
            CREATE NONCLUSTERED INDEX IX_advances_emp ON salary_advances(emp_id)";
            // A repeated call finds the existing index and does nothing.
            ExecuteNonQuery(conn, sql);
        }
        
        /// <summary>جدول القروض</summary>
        private void CreateLoansTable(SqlConnection conn)
        {
            // interest_rate defaults to 0 and paid_installments defaults to 0. total_repayment,
            // installment_amount and remaining_amount are plain stored values, not computed
            // columns, so the code that records payments must keep them consistent.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='loans' AND xtype='U')
        BEGIN
            CREATE TABLE loans (
                loan_code NVARCHAR(20),
              
                emp_id NVARCHAR(20),
                loan_type NVARCHAR(30),
                loan_amount DECIMAL(18,2),
                interest_rate DECIMAL(5,2) DEFAULT 0,
                total_repayment DECIMAL(18,2),
                installments SMALLINT,
                installment_amount DECIMAL(18,2),
                paid_installments SMALLINT DEFAULT 0,
                remaining_amount DECIMAL(18,2),
                start_date DATE,
                end_date DATE,
                status NVARCHAR(20) DEFAULT 'Pending',
                approved_by INT,
                approval_date DATE,
                notes NVARCHAR(300),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Runs before the index batch so that OBJECT_ID('loans') resolves.
            ExecuteNonQuery(conn, sql);

            // Indexes emp_id so that one employee's loans can be found without a full scan.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_loans_emp' AND object_id = OBJECT_ID('loans'))
            CREATE NONCLUSTERED INDEX IX_loans_emp ON loans(emp_id)";
            // A guard on name and table lets the method be re-run safely.
            ExecuteNonQuery(conn, sql);
        }
        
        /// <summary>جدول أقساط القروض</summary>
        private void CreateLoanInstallmentsTable(SqlConnection conn)
        {
            // loan_id is NVARCHAR(20), the same type as loans.loan_code, not the INT identity Id
            // of loans. is_paid defaults to 0, and payroll_month is a DATE rather than a month
            // number.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='loan_installments' AND xtype='U')
        BEGIN
            CREATE TABLE loan_installments (
                loan_id NVARCHAR(20),
                installment_no SMALLINT,
                due_date DATE,
                amount DECIMAL(18,2),
                is_paid BIT DEFAULT 0,
                paid_date DATE,
                payroll_month DATE,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // This table gets no index and no migration batch.
            ExecuteNonQuery(conn, sql);
        }
        
        
        /// <summary>جدول مكافآت الموظفين</summary>
        private void CreateBonusesTable(SqlConnection conn)
        {
            // is_taxable defaults to 1, status to 'Pending' and applied_to_payroll to 0. A bonus
            // row therefore starts out taxable, pending and not yet taken into a payroll month.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='bonuses' AND xtype='U')
        BEGIN
            CREATE TABLE bonuses (
                bonus_code NVARCHAR(20),
             
                emp_id NVARCHAR(20),
                bonus_type NVARCHAR(50),
                bonus_date DATE,
                amount DECIMAL(18,2),
                reason NVARCHAR(300),
                is_taxable BIT DEFAULT 1,
                status NVARCHAR(20) DEFAULT 'Pending',
                approved_by INT,
                applied_to_payroll BIT DEFAULT 0,
                payroll_month DATE,
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // This table gets no extra index or column batch.
            ExecuteNonQuery(conn, sql);
        }
        
        /// <summary>جدول زيادات المرتبات</summary>
        private void CreateSalaryIncrementsTable(SqlConnection conn)
        {
            // Old and new basic salary, amount and percentage are all stored as separate values,
            // so nothing in the schema recalculates increment_amount or increment_pct from the two
            // salaries. Unlike the other methods, the column fixes follow END in the same batch,
            // so they also run on every call against a table that already exists.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='salary_increments' AND xtype='U')
        BEGIN
            CREATE TABLE salary_increments (
                increment_code NVARCHAR(20),
             
                emp_id NVARCHAR(20),
                effective_date DATE,
                old_basic_salary DECIMAL(18,2),
                new_basic_salary DECIMAL(18,2),
                increment_amount DECIMAL(18,2),
                increment_pct DECIMAL(18,2),
                increment_type NVARCHAR(30),
                reason NVARCHAR(300),
                reason_en NVARCHAR(300),
                approved_by INT,
                approval_date DATE,
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END
        -- ✅ توسيع الأعمدة الرقمية للجداول الموجودة بالفعل (الـ CREATE فوق مبيأثرش عليها):
        --    نسب الزيادات القديمة بتوصل 1233% والمبالغ كبيرة → arithmetic overflow على DECIMAL(5,2)
        IF COL_LENGTH('salary_increments','reason_en')        IS NULL     ALTER TABLE salary_increments ADD reason_en NVARCHAR(300) NULL;
        IF COL_LENGTH('salary_increments','increment_pct')    IS NOT NULL ALTER TABLE salary_increments ALTER COLUMN increment_pct DECIMAL(18,2) NULL;
        IF COL_LENGTH('salary_increments','old_basic_salary') IS NOT NULL ALTER TABLE salary_increments ALTER COLUMN old_basic_salary DECIMAL(18,2) NULL;
        IF COL_LENGTH('salary_increments','new_basic_salary') IS NOT NULL ALTER TABLE salary_increments ALTER COLUMN new_basic_salary DECIMAL(18,2) NULL;
        IF COL_LENGTH('salary_increments','increment_amount') IS NOT NULL ALTER TABLE salary_increments ALTER COLUMN increment_amount DECIMAL(18,2) NULL;";
            // With DECIMAL(18,2), a value of 1233.00 fits, whereas DECIMAL(5,2) allows only three
            // integer digits, a ceiling of 999.99. On a new table the ALTER COLUMN statements keep
            // the type DECIMAL(18,2) and mark the columns nullable, so re-running them is
            // harmless.
            ExecuteNonQuery(conn, sql);
        }
        
        
        // ═══════════════════════════════════════════════════════════
        //  PAYROLL RUNS — دفعات الرواتب
        // ═══════════════════════════════════════════════════════════
        /// <summary>جدول دفعات الرواتب</summary>
        private void CreatePayrollRunsTable(SqlConnection conn)
        {
            // Each row holds the totals of one run for a pay period, referenced by the INT
            // pay_period_id. status defaults to 'Draft', and the totals are stored values rather
            // than sums computed from payslips.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='payroll_runs' AND xtype='U')
        BEGIN
            CREATE TABLE payroll_runs (
                run_code NVARCHAR(20),
                pay_period_id INT,
                run_date DATETIME,
                total_employees INT,
                total_basic DECIMAL(18,2),
                total_allowances DECIMAL(18,2),
                total_deductions DECIMAL(18,2),
                total_overtime DECIMAL(18,2),
                total_net DECIMAL(18,2),
                total_social_insurance DECIMAL(18,2),
                total_tax DECIMAL(18,2),
                status NVARCHAR(20) DEFAULT 'Draft',
                processed_by INT,
                approved_by INT,
                approval_date DATETIME,
                paid_date DATE,
                notes NVARCHAR(500),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // This table gets no index or migration batch.
            ExecuteNonQuery(conn, sql);
        }

        // ═══════════════════════════════════════════════════════════
        //  PAYSLIPS — قسائم الرواتب
        // ═══════════════════════════════════════════════════════════
        /// <summary>جدول قسائم الرواتب الفردية</summary>
        private void CreatePayslipsTable(SqlConnection conn)
        {
            // Each row is one employee's payslip, linked to the run by payroll_run_id and to the
            // period by pay_period_id. The earnings, deduction and net figures are all stored
            // columns, so nothing in the table ties net_salary to total_earnings minus
            // total_deductions. absent_days and leave_days use DECIMAL(5,1), which allows half
            // days such as 0.5.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='payslips' AND xtype='U')
        BEGIN
            CREATE TABLE payslips (
                payslip_code NVARCHAR(50),
                payroll_run_id INT,
                emp_id NVARCHAR(20),
                pay_period_id INT,
                basic_salary DECIMAL(18,2),
                housing_allowance DECIMAL(18,2),
                transport_allowance DECIMAL(18,2),
                phone_allowance DECIMAL(18,2),
                other_allowances DECIMAL(18,2),
                total_allowances DECIMAL(18,2),
                overtime_hours DECIMAL(9,2),
                overtime_amount DECIMAL(18,2),
                bonus_amount DECIMAL(18,2),
                total_earnings DECIMAL(18,2),
                social_insurance_emp DECIMAL(18,2),
                social_insurance_comp DECIMAL(18,2),
                tax_amount DECIMAL(18,2),
                loan_deduction DECIMAL(18,2),
                advance_deduction DECIMAL(18,2),
                penalty_deduction DECIMAL(18,2),
                absence_deduction DECIMAL(18,2),
                other_deductions DECIMAL(18,2),
                total_deductions DECIMAL(18,2),
                net_salary DECIMAL(18,2),
                payment_method NVARCHAR(20),
                bank_id INT,
                bank_account_no NVARCHAR(30),
                payment_status NVARCHAR(20) DEFAULT 'Pending',
                paid_date DATE,
                working_days SMALLINT,
                actual_working_days SMALLINT,
                absent_days DECIMAL(5,1),
                leave_days DECIMAL(5,1),
                currency_code NVARCHAR(5),
                notes NVARCHAR(300),
                company_id INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                is_deleted BIT DEFAULT 0,
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // After this runs the table exists, and the three follow-up batches can inspect and
            // change it.
            ExecuteNonQuery(conn, sql);

            // لو الجدول موجود بعمود payslip_code قديم بطول 20 نعمل تكبير له إلى 50.
            sql = @"
IF EXISTS (SELECT * FROM sys.columns
           WHERE object_id = OBJECT_ID('payslips')
           AND name = 'payslip_code'
           AND max_length < 50)
    ALTER TABLE payslips ALTER COLUMN payslip_code NVARCHAR(50)";
            // In sys.columns, max_length counts bytes at two per NVARCHAR character. An old
            // NVARCHAR(20) column therefore reports 40 and is widened, while the NVARCHAR(50)
            // created above reports 100 and is left alone.
            ExecuteNonQuery(conn, sql);

            // ترحيل — إضافة is_deleted للجداول القديمة
            sql = @"
        IF COL_LENGTH('payslips','is_deleted') IS NULL
            ALTER TABLE payslips ADD is_deleted BIT DEFAULT 0;";
            // For older tables that lack is_deleted, the new column holds NULL in existing rows,
            // because the default without WITH VALUES covers only later inserts.
            ExecuteNonQuery(conn, sql);

            // The index on emp_id lets one employee's payslips be read without a full scan.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_payslips_emp' AND object_id = OBJECT_ID('payslips'))
            CREATE NONCLUSTERED INDEX IX_payslips_emp ON payslips(emp_id)";
            // Like the other index batches, this one is skipped when the index already exists on
            // this table.
            ExecuteNonQuery(conn, sql);

            // The second index, on payroll_run_id, serves reading every payslip belonging to one
            // run.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_payslips_run' AND object_id = OBJECT_ID('payslips'))
            CREATE NONCLUSTERED INDEX IX_payslips_run ON payslips(payroll_run_id)";
            // Both index batches depend on the table having been created first in this method.
            ExecuteNonQuery(conn, sql);
        }



        // ═══════════════════════════════════════════════════════════
        //  BANK TRANSFERS — تحاويل بنكية
        // ═══════════════════════════════════════════════════════════
        /// <summary>جدول تحاويل بنكية (ملفات WPS)</summary>
        private void CreateBankTransfersTable(SqlConnection conn)
        {
            // Each row describes one transfer for a payroll run through a bank, and points to the
            // produced file through file_path and file_format. status defaults to 'Pending'.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='bank_transfers' AND xtype='U')
        BEGIN
            CREATE TABLE bank_transfers (
                transfer_code NVARCHAR(20),
                payroll_run_id INT,
                bank_id INT,
                total_amount DECIMAL(18,2),
                total_employees INT,
                file_format NVARCHAR(10),
                file_path NVARCHAR(500),
                transfer_date DATE,
                reference_no NVARCHAR(50),
                status NVARCHAR(20) DEFAULT 'Pending',
                wps_mol_id NVARCHAR(30),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // This table gets no index or migration batch.
            ExecuteNonQuery(conn, sql);
        }
        
        // ═══════════════════════════════════════════════════════════
        //  SOCIAL INSURANCE — تأمينات اجتماعية
        // ═══════════════════════════════════════════════════════════
        /// <summary>جدول التأمينات الاجتماعية</summary>
        private void CreateSocialInsuranceTable(SqlConnection conn)
        {
            // emp_id is INT here, unlike the NVARCHAR(20) emp_id of the payroll tables above, so
            // joining the two needs a conversion. The share percentages use DECIMAL(5,2), and the
            // share amounts are stored next to them rather than computed.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='social_insurance' AND xtype='U')
        BEGIN
            CREATE TABLE social_insurance (
                emp_id INT,
                si_number NVARCHAR(20),
                registration_date DATE,
                base_salary DECIMAL(18,2),
                employee_share_pct DECIMAL(5,2),
                company_share_pct DECIMAL(5,2),
                employee_share_amount DECIMAL(18,2),
                company_share_amount DECIMAL(18,2),
                is_active BIT DEFAULT 1,
                country_code NVARCHAR(5),
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // This table gets no index or migration batch.
            ExecuteNonQuery(conn, sql);
        }

        // ═══════════════════════════════════════════════════════════
        //  END OF SERVICE — نهاية الخدمة / مكافأة الإنهاء
        // ═══════════════════════════════════════════════════════════
        /// <summary>جدول نهاية الخدمة</summary>
        private void CreateEndOfServiceTable(SqlConnection conn)
        {
            // emp_id is INT, as in social_insurance. total_service_years DECIMAL(5,2) allows up to
            // 999.99. The amounts split by the first five years and by later years, the totals and
            // the net are stored values with no computed columns.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='end_of_service' AND xtype='U')
        BEGIN
            CREATE TABLE end_of_service (
                eos_code NVARCHAR(20),
                emp_id INT,
                termination_id INT,
                hire_date DATE,
                termination_date DATE,
                total_service_years DECIMAL(5,2),
                last_basic_salary DECIMAL(18,2),
                eos_calculation_basis NVARCHAR(20),
                first_5_years_amount DECIMAL(18,2),
                after_5_years_amount DECIMAL(18,2),
                total_eos_amount DECIMAL(18,2),
                deductions DECIMAL(18,2),
                net_eos_amount DECIMAL(18,2),
                leave_balance_days DECIMAL(5,1),
                leave_encashment DECIMAL(18,2),
                other_dues DECIMAL(18,2),
                total_settlement DECIMAL(18,2),
                payment_status NVARCHAR(20) DEFAULT 'Pending',
                paid_date DATE,
                country_code NVARCHAR(5),
                notes NVARCHAR(MAX),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // notes is NVARCHAR(MAX), unlike the bounded notes columns elsewhere in this file.
            ExecuteNonQuery(conn, sql);
        }
        // ═══════════════════════════════════════════════════════════
        //  SETTINGS + SYSTEM TABLES — جداول الإعدادات والنظام
        // ═══════════════════════════════════════════════════════════

        private void CreateJobCategoriesTable(SqlConnection conn)
        {
            // This is a simple bilingual lookup table keyed by a SMALLINT code, and it is created
            // empty with no seed rows.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='job_categories' AND xtype='U')
        BEGIN
            CREATE TABLE job_categories (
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
            // This table gets no index or seed batch.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// This lookup table has the same shape as job_categories, but its names are limited to 50
        /// characters.
        /// </summary>
        private void CreateEmploymentTypesTable(SqlConnection conn)
        {
            // The table is created empty, so its rows must come from elsewhere.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employment_types' AND xtype='U')
        BEGIN
            CREATE TABLE employment_types (
                code SMALLINT,
                aname NVARCHAR(50),
                ename NVARCHAR(50),
                is_active BIT DEFAULT 1,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // This table gets no follow-up batch.
            ExecuteNonQuery(conn, sql);
        }

        // ═══════════════════════════════════════════════════════════
        //  SMART INTERVIEW SYSTEM — نظام المقابلات الذكية
        // ═══════════════════════════════════════════════════════════

        /// <summary>جدول قوالب المقابلات</summary>
        private void CreateInterviewTemplatesTable(SqlConnection conn)
        {
            // template_content is NVARCHAR(MAX), and job_category_id is a plain INT with no
            // declared link to job_categories.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='interview_templates' AND xtype='U')
        BEGIN
            CREATE TABLE interview_templates (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                template_content NVARCHAR(MAX),
                job_category_id INT,
                is_active BIT DEFAULT 1,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // This table gets no index or seed batch.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>جدول معايير التقييم</summary>
        private void CreateEvaluationCriteriaTable(SqlConnection conn)
        {
            // ✅ بيانات تجريبية: 5 معايير تقييم افتراضية بالعربي والإنجليزي
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='evaluation_criteria' AND xtype='U')
        BEGIN
            CREATE TABLE evaluation_criteria (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                max_score SMALLINT DEFAULT 10,
                weight DECIMAL(5,2) DEFAULT 1,
                is_active BIT DEFAULT 1,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
INSERT INTO evaluation_criteria (code, aname, ename, max_score, weight, is_active)
VALUES 
('1', N'المهارات التقنية',    'Technical Skills',    10, 1.0, 1),
('2', N'مهارات التواصل',     'Communication',        10, 1.0, 1),
('3', N'حل المشكلات',        'Problem Solving',      10, 1.0, 1),
('4', N'الشخصية والمظهر',    'Personality',          10, 0.5, 1),
('5', N'الخبرة العملية',     'Work Experience',      10, 1.5, 1)
        END";
            // The INSERT sits inside BEGIN...END, so the seed rows are written only when this call
            // creates the table, and re-runs add no duplicates. The codes are passed as strings
            // and converted to SMALLINT on insert. company_id, Iding and pc_nm are left NULL for
            // these rows. Each criterion has max_score 10, and the weights add up to 5.0.
            ExecuteNonQuery(conn, sql);
        }
 
        /// <summary>جدول قوالب الرسائل المؤتمتة للمقابلات</summary>
        private void CreateRecruitmentEmailTemplatesTable(SqlConnection conn)
        {
            // template_type is free text of up to 30 characters, and body_html is NVARCHAR(MAX).
            // The table is created with no seed rows.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='recruitment_email_templates' AND xtype='U')
        BEGIN
            CREATE TABLE recruitment_email_templates (
                code SMALLINT,
                template_name NVARCHAR(100),
                template_type NVARCHAR(30),
                subject NVARCHAR(200),
                body_html NVARCHAR(MAX),
                is_active BIT DEFAULT 1,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // This table gets no index or follow-up batch.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>جدول إعلانات الوظائف</summary>
        private void CreateJobPostingsTable(SqlConnection conn)
        {
            // vacancies defaults to 1, show_salary to 0, status to 'Draft' and total_applications
            // to 0. total_applications is a stored counter, not derived from job_applications.
            var sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='job_postings' AND xtype='U')
        BEGIN
            CREATE TABLE job_postings (
                posting_code NVARCHAR(20),
                job_title NVARCHAR(150),
                job_title_ar NVARCHAR(150),
                job_category_id INT,
                dept_id INT,
                employment_type_id INT,
                branch_id INT,
                vacancies SMALLINT DEFAULT 1,
                description NVARCHAR(MAX),
                requirements NVARCHAR(MAX),
                min_experience_years SMALLINT,
                min_qualification_id INT,
                salary_from DECIMAL(18,2),
                salary_to DECIMAL(18,2),
                show_salary BIT DEFAULT 0,
                posting_date DATE,
                closing_date DATE,
                status NVARCHAR(20) DEFAULT 'Draft',
                published_channels NVARCHAR(200),
                total_applications INT DEFAULT 0,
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
            // Runs before the index batch so that OBJECT_ID('job_postings') resolves.
            ExecuteNonQuery(conn, sql);

            // The index on status serves filtering postings by state, for example the default
            // 'Draft'.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_postings_status' AND object_id = OBJECT_ID('job_postings'))
            CREATE NONCLUSTERED INDEX IX_postings_status ON job_postings(status)";
            // A guard on name and table makes a repeated call do nothing.
            ExecuteNonQuery(conn, sql);
        }
        
        /// <summary>جدول المرشحين</summary>
        private void CreateCandidatesTable(SqlConnection conn)
        {
            // Candidate details are stored as free text, with NVARCHAR(MAX) for skills,
            // certificates, experience and objective. ai_parsed is a SMALLINT that defaults to 0,
            // gender holds one character, and status defaults to 'New'.
            var sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='candidates' AND xtype='U')
        BEGIN
            CREATE TABLE candidates (
                candidate_code      NVARCHAR(20),
                full_name_ar        NVARCHAR(200),
                full_name_en        NVARCHAR(200),
                address             NVARCHAR(150),
                nationality         NVARCHAR(50),
                id_number           NVARCHAR(50),
                skills              NVARCHAR(MAX),
                email               NVARCHAR(100),
                phone               NVARCHAR(20),
                mobile              NVARCHAR(20),
                nationality_id      INT,
                gender              NVARCHAR(1),
                birth_date          DATE,
                current_employer    NVARCHAR(100),
                current_title       NVARCHAR(100),
                experience_years    SMALLINT,
                expected_salary     DECIMAL(18,2),
                qualification_id    INT,
                faculty             NVARCHAR(200),
                grad_year           NVARCHAR(10),
                certificates        NVARCHAR(MAX),
                experience          NVARCHAR(MAX),
                objective           NVARCHAR(MAX),
                ai_parsed           SMALLINT DEFAULT 0,
                cv_path             NVARCHAR(500),
                cv_blob_url         NVARCHAR(500),
                photo_path          NVARCHAR(500),
                source              NVARCHAR(50),
                source_detail       NVARCHAR(200),
                status              NVARCHAR(20) DEFAULT 'New',
                rating              SMALLINT,
                tags                NVARCHAR(300),
                notes               NVARCHAR(MAX),
                company_id          INT,
                created_by          INT,
                created_date        DATETIME DEFAULT GETDATE(),
                modified_by         INT,
                modified_date       DATETIME,
                Iding               INT,
                pc_nm               NVARCHAR(35),
                Id                  INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // The table has to exist before the status index below can be created.
            ExecuteNonQuery(conn, sql);

            // The index on status supports listing candidates by stage of review.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_candidates_status' AND object_id = OBJECT_ID('candidates'))
            CREATE NONCLUSTERED INDEX IX_candidates_status ON candidates(status)";
            // This is the last batch of the method, and like the others it is skipped if the index
            // already exists.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>جدول طلبات التوظيف (ربط مرشح بإعلان)</summary>
        private void CreateJobApplicationsTable(SqlConnection conn)
        {
            // candidate_id and posting_id are NVARCHAR(20), the same type as
            // candidates.candidate_code and job_postings.posting_code, not the INT identity Ids.
            // application_date defaults to GETDATE(), applied_date has no default, stage starts as
            // 'Applied' and status as 'Active'.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='job_applications' AND xtype='U')
        BEGIN
            CREATE TABLE job_applications (
                application_code NVARCHAR(20),
                candidate_id NVARCHAR(20),
                posting_id NVARCHAR(20),
                application_date DATETIME DEFAULT GETDATE(),
                stage NVARCHAR(30) DEFAULT 'Applied',
                status NVARCHAR(20) DEFAULT 'Active',
                cover_letter NVARCHAR(MAX),
                screening_score SMALLINT,
                notes NVARCHAR(500),
applied_date DATE,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Creates the table before the index batch that refers to it.
            ExecuteNonQuery(conn, sql);

            // Only posting_id is indexed, which serves listing the applications for one posting;
            // lookups by candidate_id have no index.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_applications_posting' AND object_id = OBJECT_ID('job_applications'))
            CREATE NONCLUSTERED INDEX IX_applications_posting ON job_applications(posting_id)";
            // A repeated call finds the existing index and changes nothing.
            ExecuteNonQuery(conn, sql);
        }
    }
}
