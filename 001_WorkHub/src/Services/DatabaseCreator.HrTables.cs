/*
 * Creates and upgrades the SQL Server tables for employee and company documents, company policies
 * and their acknowledgements, letter templates, a multi-step request approval engine, document
 * alert dismissals, uploaded-file records, managers, dependents, emergency contacts, skills and
 * certifications. Each method sends a series of T-SQL batches through ExecuteNonQuery on the
 * connection it receives, one table or index at a time. Every CREATE is guarded by an existence
 * check against sysobjects, sys.indexes or OBJECT_ID. Columns added after a table first existed
 * are added separately behind COL_LENGTH or sys.columns checks, so the methods can run against
 * both new and existing databases.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        /// <summary>
        /// Despite its name, this method builds far more than employee_documents: it also creates
        /// company documents, policies, acknowledgements, templates, the whole workflow and request
        /// engine, dismissals and file storage. Its batches run in a fixed order because each index
        /// or column step assumes the table created just before it already exists.
        /// </summary>
        private void CreateEmployeeDocumentsTable(SqlConnection conn)
        {
            // The guard matches only on a user table ('U') with this name, in any schema. When the
            // table already exists, the whole CREATE block is skipped, so columns placed here
            // never reach an existing database. Any new column must also get a COL_LENGTH step
            // like the ones that follow.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employee_documents' AND xtype='U')
        BEGIN
            CREATE TABLE employee_documents (
                doc_code SMALLINT,
                emp_id NVARCHAR(20),
                doc_type NVARCHAR(50),
                doc_name NVARCHAR(150),
                doc_number NVARCHAR(50),
                issue_date DATE,
                expiry_date DATE,
                issuing_authority NVARCHAR(100),
                file_path NVARCHAR(500),
                blob_url NVARCHAR(500),
                file_size BIGINT,
                is_verified BIT DEFAULT 0,
                -- ✅ مرئى للموظف على الموبايل؟ (0 = محجوب)
                visible_to_employee BIT DEFAULT 1,
                -- ✅ Soft delete — الـ profile بيفلتر بيه والـ sync بيستخدمه
                is_deleted BIT DEFAULT 0,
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

            // On a fresh database both COL_LENGTH checks find the columns from the CREATE above
            // and do nothing. On an older table, ADD of a nullable column with DEFAULT leaves
            // existing rows NULL, not the default. For example, a document that existed before the
            // upgrade gets is_deleted = NULL, while rows inserted later get 0 or 1.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_emp_docs_emp' AND object_id = OBJECT_ID('employee_documents'))
            CREATE NONCLUSTERED INDEX IX_emp_docs_emp ON employee_documents(emp_id);
        -- ✅ Migration للـ DBs الموجودة
        IF COL_LENGTH('employee_documents','visible_to_employee') IS NULL
            ALTER TABLE employee_documents ADD visible_to_employee BIT DEFAULT 1;
        -- ✅ FIX: العمود is_deleted كان ناقص من الجدول المحلي رغم إن استعلام
        --    ملف الموظف (LoadDocuments) بيفلتر بيه، فكان بيرمي Invalid column name
        --    ويقع في الـ catch ويعرض لا توجد مستندات لكل الموظفين. نضيفه هنا.
        IF COL_LENGTH('employee_documents','is_deleted') IS NULL
            ALTER TABLE employee_documents ADD is_deleted BIT DEFAULT 0;";
            ExecuteNonQuery(conn, sql);

            // Here doc_code is NVARCHAR(30), whereas employee_documents stores doc_code as
            // SMALLINT, which cannot exceed 32,767. Code that handles both kinds of document
            // cannot treat the two codes as the same type.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='company_documents' AND xtype='U')
        BEGIN
            CREATE TABLE company_documents (
                doc_code NVARCHAR(30),
                doc_type NVARCHAR(50),
                doc_name NVARCHAR(150),
                doc_number NVARCHAR(50),
                issue_date DATE,
                expiry_date DATE,
                issuing_authority NVARCHAR(100),
                renewal_period_months SMALLINT,
                file_path NVARCHAR(500),
                blob_url NVARCHAR(500),
                file_size BIGINT,
                is_verified BIT DEFAULT 0,
                is_critical BIT DEFAULT 0,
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

            // The index leads with company_id and then expiry_date. It suits lookups of one
            // company's documents by expiry date or expiry range, but does not help searches on
            // expiry_date alone.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_comp_docs_expiry' AND object_id = OBJECT_ID('company_documents'))
            CREATE NONCLUSTERED INDEX IX_comp_docs_expiry ON company_documents(company_id, expiry_date)";
            ExecuteNonQuery(conn, sql);

            // ✅ سياسات الشركة (الـ policies) — واحدة لكل (policy_code + version)
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='company_policies' AND xtype='U')
        BEGIN
            CREATE TABLE company_policies (
                policy_code NVARCHAR(30),
                title_ar NVARCHAR(200),
                title_en NVARCHAR(200),
                policy_type NVARCHAR(50),
                version NVARCHAR(20),
                effective_date DATE,
                expiry_date DATE,
                target_dept_id INT DEFAULT 0,
                target_job_title_id INT DEFAULT 0,
                summary_ar NVARCHAR(1000),
                summary_en NVARCHAR(1000),
                file_path NVARCHAR(500),
                file_name NVARCHAR(255),
                file_size BIGINT,
                requires_ack BIT DEFAULT 1,
                is_active BIT DEFAULT 1,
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
            // Nothing in this schema enforces one row per policy_code and version: there is no
            // unique constraint, and the later index covers policy_code only. target_dept_id and
            // target_job_title_id default to 0 when an insert omits them.
            ExecuteNonQuery(conn, sql);

            // The index is non-unique, so several versions of the same policy_code can share it.
            // Lookups by code return every version, and callers must filter on version themselves.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_company_policies_code' AND object_id = OBJECT_ID('company_policies'))
            CREATE NONCLUSTERED INDEX IX_company_policies_code ON company_policies(policy_code)";
            ExecuteNonQuery(conn, sql);

            // ✅ إقرارات الموظفين — كل إقرار مربوط بنسخة بعينها من السياسة
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='policy_acknowledgements' AND xtype='U')
        BEGIN
            CREATE TABLE policy_acknowledgements (
                ack_code NVARCHAR(30),
                policy_code NVARCHAR(30),
                emp_code NVARCHAR(20),
                version NVARCHAR(20),
                ack_date DATETIME,
                ack_method NVARCHAR(20),
                device_name NVARCHAR(50),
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
            // Acknowledgements refer to policies and employees by text codes (policy_code,
            // emp_code), not by the Id identity column. Storing version on the row lets an
            // acknowledgement of an older version stay distinct from one of the current version.
            ExecuteNonQuery(conn, sql);

            // The column order policy_code, emp_code, version serves a check such as whether this
            // employee acknowledged this version of this policy. The index is not unique, so the
            // database itself does not block duplicate acknowledgements.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_policy_ack_lookup' AND object_id = OBJECT_ID('policy_acknowledgements'))
            CREATE NONCLUSTERED INDEX IX_policy_ack_lookup ON policy_acknowledgements(policy_code, emp_code, version)";
            ExecuteNonQuery(conn, sql);

            // ✅ قوالب الخطابات
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='document_templates' AND xtype='U')
        BEGIN
            CREATE TABLE document_templates (
                code NVARCHAR(30),
                name_ar NVARCHAR(150),
                name_en NVARCHAR(150),
                body_ar NVARCHAR(MAX),
                body_en NVARCHAR(MAX),
                body_font_size INT DEFAULT 13,
                body_color NVARCHAR(20),
                is_active BIT DEFAULT 1,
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
            // body_font_size defaults to 13 when an insert omits it. body_ar and body_en are
            // NVARCHAR(MAX), so template bodies have no fixed length limit.
            ExecuteNonQuery(conn, sql);

            // ✅ Migration: أعمدة حجم/لون الخط والهامش لو الجدول متعمل من قبل
            sql = @"
        IF COL_LENGTH('document_templates','body_font_size') IS NULL
            ALTER TABLE document_templates ADD body_font_size INT DEFAULT 13;
        IF COL_LENGTH('document_templates','body_color') IS NULL
            ALTER TABLE document_templates ADD body_color NVARCHAR(20);
        IF COL_LENGTH('document_templates','page_margin_cm') IS NULL
            ALTER TABLE document_templates ADD page_margin_cm DECIMAL(4,2) DEFAULT 0.5;";
            // page_margin_cm appears only in this step, not in the CREATE above, so even a
            // brand-new database gets the column from here. This step must stay after the CREATE.
            // On an older table, existing templates get NULL margins rather than 0.5, because the
            // added column is nullable.
            ExecuteNonQuery(conn, sql);

            // ============================================================
            // ✅ جداول محرك الطلبات (الموافقات متعدّدة المراحل)
            //    كل طلب (إجازة/وثيقة/أي حاجة) بيمشي على مراحل موافقة (Workflow Steps)،
            //    والموافق ممكن يكون "المدير المباشر" (approver_type = Manager) أو دور أو مستخدم،
            //    والموافقة / الرفض / الإرجاع لكل مرحلة بتتسجل في سجل الموافقات.
            //    كل جدول فيه Id (IDENTITY) + code (NVARCHAR) زي باقي جداول النظام.
            // ============================================================

            // تعريف المسار (النموذج)
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='workflows' AND xtype='U')
        BEGIN
            CREATE TABLE workflows (
                code NVARCHAR(30),
                name_ar NVARCHAR(150),
                name_en NVARCHAR(150),
                is_active BIT DEFAULT 1,
                is_deleted BIT DEFAULT 0,
                company_id INT,
                created_by INT, created_date DATETIME DEFAULT GETDATE(),
                modified_by INT, modified_date DATETIME,
                Iding INT, pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Workflows are referenced by code from workflow_steps, request_types and
            // request_instances through plain NVARCHAR columns. No foreign keys are declared, so
            // renaming or deleting a code is not checked by the database.
            ExecuteNonQuery(conn, sql);

            // خطوات المسار (بالترتيب) — كل خطوة = موافِق واحد (دور أو المدير المباشر)
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='workflow_steps' AND xtype='U')
        BEGIN
            CREATE TABLE workflow_steps (
                code NVARCHAR(30),
                workflow_code NVARCHAR(30),
                step_order SMALLINT,
                name_ar NVARCHAR(150),
                name_en NVARCHAR(150),
                approver_type NVARCHAR(20) DEFAULT 'Role',   -- Manager / Role / User
                approver_role_id INT,                   -- معرّف الموافِق: كود الدور أو كود المستخدم (0 للمدير المباشر)
                allow_reject BIT DEFAULT 1,
                allow_return BIT DEFAULT 1,
                is_active BIT DEFAULT 1,
                is_deleted BIT DEFAULT 0,
                company_id INT,
                created_by INT, created_date DATETIME DEFAULT GETDATE(),
                modified_by INT, modified_date DATETIME,
                Iding INT, pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Steps belong to a workflow through workflow_code and run in step_order, a SMALLINT.
            // approver_type defaults to 'Role' when an insert omits it. allow_reject and
            // allow_return default to 1, so a step permits both actions unless one is turned off.
            ExecuteNonQuery(conn, sql);

            // أنواع الطلبات — Leave / Document / Custom، وكل نوع بيشاور على مسار موافقة
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='request_types' AND xtype='U')
        BEGIN
            CREATE TABLE request_types (
                code NVARCHAR(30),
                name_ar NVARCHAR(150),
                name_en NVARCHAR(150),
                category NVARCHAR(20),            -- Leave / Document / Custom
                workflow_code NVARCHAR(30),
                on_approve_action NVARCHAR(20),   -- Leave / PrintDoc / None
                is_active BIT DEFAULT 1,
                is_deleted BIT DEFAULT 0,
                company_id INT,
                created_by INT, created_date DATETIME DEFAULT GETDATE(),
                modified_by INT, modified_date DATETIME,
                Iding INT, pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Each request type names its workflow through workflow_code. A request created from
            // it can therefore find its approval steps by that code plus step_order.
            ExecuteNonQuery(conn, sql);

            // الطلبات الفعلية (وبتتمشى في خطوات المسار)
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='request_instances' AND xtype='U')
        BEGIN
            CREATE TABLE request_instances (
                request_code NVARCHAR(30),
                request_type_code NVARCHAR(30),
                emp_id NVARCHAR(20),
                title NVARCHAR(200),
                payload NVARCHAR(MAX),
                workflow_code NVARCHAR(30),
                current_step SMALLINT DEFAULT 1,
                status NVARCHAR(20) DEFAULT 'Pending',   -- Draft/Pending/Approved/Rejected/Returned
                ref_code NVARCHAR(30),
                is_deleted BIT DEFAULT 0,
                company_id INT,
                created_by INT, created_date DATETIME DEFAULT GETDATE(),
                modified_by INT, modified_date DATETIME,
                Iding INT, pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // A new request starts at current_step 1 with status 'Pending' when the insert omits
            // them, which lines up with the first step_order of its workflow. payload is
            // NVARCHAR(MAX), so request details of any length fit in one row.
            ExecuteNonQuery(conn, sql);

            // سجل الموافقات — كل خطوة موافقة/رفض/إرجاع سطر واحد
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='request_approvals' AND xtype='U')
        BEGIN
            CREATE TABLE request_approvals (
                code NVARCHAR(30),
                request_code NVARCHAR(30),
                step_order SMALLINT,
                approver_id INT,
                action NVARCHAR(20),              -- Approve / Reject / Return
                comment NVARCHAR(500),
                action_date DATETIME DEFAULT GETDATE(),
                is_deleted BIT DEFAULT 0,
                company_id INT,
                Iding INT, pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Each approver action adds one row here, keyed to the request by request_code and to
            // the step by step_order. action_date defaults to the insert time. Unlike most tables
            // in this method, this one has no created_by or modified columns.
            ExecuteNonQuery(conn, sql);

            // On a fresh database the CREATE above already holds approver_type, so this step does
            // nothing. On an older table the nullable column is added, but existing steps get NULL
            // rather than 'Role', since no WITH VALUES is given.
            sql = @"IF COL_LENGTH('workflow_steps','approver_type') IS NULL
                        ALTER TABLE workflow_steps ADD approver_type NVARCHAR(20) DEFAULT 'Role';";
            // The workflow and request tables exist from this point on, which the next batch
            // relies on. Its OBJECT_ID guards skip any table that is absent, so column additions
            // on employees, regional_settings, leave_requests and overtime_entries take effect
            // only if those tables were created before this runs, or on a later run.
            ExecuteNonQuery(conn, sql);

            // ✅ محرك الموافقات متعدد المسارات — مرشحات الخطوة + مسار الموظف
            //    كل أمر بـ COL_LENGTH عشان الترقية تبقى idempotent (DBs قديمة) + fail-soft: أي خطأ ما يكسرش تهيئة القاعدة كاملة.
            // ✅ مرجع اختياري لموظف معيّن في الخطوة (كبديل للدور).
            try
            {
                // All these statements go in a single call. If it throws, the empty catch discards
                // the error and the remaining steps of this method still run, although the batch
                // may be only partly applied. Each statement is guarded, so a later run adds
                // whatever is still absent. is_optional and requires_reliever are NOT NULL with
                // named defaults, so existing rows are filled with 0. The named constraints
                // DF_wfs_optional and DF_wfs_reliever may be created only once, which the
                // COL_LENGTH guards ensure.
                ExecuteNonQuery(conn, @"
IF OBJECT_ID(N'workflow_steps') IS NOT NULL AND COL_LENGTH(N'workflow_steps', N'approver_emp_code') IS NULL ALTER TABLE workflow_steps ADD approver_emp_code NVARCHAR(20) NULL;
IF OBJECT_ID(N'workflow_steps') IS NOT NULL AND COL_LENGTH(N'workflow_steps', N'applies_to_routes') IS NULL ALTER TABLE workflow_steps ADD applies_to_routes NVARCHAR(60) NULL;
IF OBJECT_ID(N'workflow_steps') IS NOT NULL AND COL_LENGTH(N'workflow_steps', N'applies_to_projects') IS NULL ALTER TABLE workflow_steps ADD applies_to_projects NVARCHAR(500) NULL;
IF OBJECT_ID(N'workflow_steps') IS NOT NULL AND COL_LENGTH(N'workflow_steps', N'applies_to_titles') IS NULL ALTER TABLE workflow_steps ADD applies_to_titles NVARCHAR(1000) NULL;
IF OBJECT_ID(N'workflow_steps') IS NOT NULL AND COL_LENGTH(N'workflow_steps', N'applies_to_grades') IS NULL ALTER TABLE workflow_steps ADD applies_to_grades NVARCHAR(500) NULL;
IF OBJECT_ID(N'workflow_steps') IS NOT NULL AND COL_LENGTH(N'workflow_steps', N'applies_to_emps') IS NULL ALTER TABLE workflow_steps ADD applies_to_emps NVARCHAR(2000) NULL;
IF OBJECT_ID(N'workflow_steps') IS NOT NULL AND COL_LENGTH(N'workflow_steps', N'is_optional') IS NULL ALTER TABLE workflow_steps ADD is_optional BIT NOT NULL CONSTRAINT DF_wfs_optional DEFAULT 0;
IF OBJECT_ID(N'workflow_steps') IS NOT NULL AND COL_LENGTH(N'workflow_steps', N'requires_reliever') IS NULL ALTER TABLE workflow_steps ADD requires_reliever BIT NOT NULL CONSTRAINT DF_wfs_reliever DEFAULT 0;
IF OBJECT_ID(N'request_instances') IS NOT NULL AND COL_LENGTH(N'request_instances', N'category') IS NULL ALTER TABLE request_instances ADD category NVARCHAR(20) NULL;
IF OBJECT_ID(N'request_instances') IS NOT NULL AND COL_LENGTH(N'request_instances', N'current_approver') IS NULL ALTER TABLE request_instances ADD current_approver NVARCHAR(20) NULL;
IF OBJECT_ID(N'request_instances') IS NOT NULL AND COL_LENGTH(N'request_instances', N'step_name') IS NULL ALTER TABLE request_instances ADD step_name NVARCHAR(150) NULL;
IF OBJECT_ID(N'request_instances') IS NOT NULL AND COL_LENGTH(N'request_instances', N'project_code') IS NULL ALTER TABLE request_instances ADD project_code NVARCHAR(20) NULL;
IF OBJECT_ID(N'request_approvals') IS NOT NULL AND COL_LENGTH(N'request_approvals', N'approver_emp') IS NULL ALTER TABLE request_approvals ADD approver_emp NVARCHAR(20) NULL;
IF OBJECT_ID(N'request_approvals') IS NOT NULL AND COL_LENGTH(N'request_approvals', N'step_name') IS NULL ALTER TABLE request_approvals ADD step_name NVARCHAR(150) NULL;
IF OBJECT_ID(N'employees') IS NOT NULL AND COL_LENGTH(N'employees', N'approval_route') IS NULL ALTER TABLE employees ADD approval_route NVARCHAR(20) NULL;
IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'wf_leave_enabled') IS NULL ALTER TABLE regional_settings ADD wf_leave_enabled BIT NULL;
IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'wf_overtime_enabled') IS NULL ALTER TABLE regional_settings ADD wf_overtime_enabled BIT NULL;
IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'wf_transfer_enabled') IS NULL ALTER TABLE regional_settings ADD wf_transfer_enabled BIT NULL;
IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'wf_resignation_enabled') IS NULL ALTER TABLE regional_settings ADD wf_resignation_enabled BIT NULL;
IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'wf_rejoin_enabled') IS NULL ALTER TABLE regional_settings ADD wf_rejoin_enabled BIT NULL;
IF OBJECT_ID(N'leave_requests') IS NOT NULL AND COL_LENGTH(N'leave_requests', N'reliever_required') IS NULL ALTER TABLE leave_requests ADD reliever_required BIT NULL;
IF OBJECT_ID(N'overtime_entries') IS NOT NULL AND COL_LENGTH(N'overtime_entries', N'batch_code') IS NULL ALTER TABLE overtime_entries ADD batch_code NVARCHAR(30) NULL;
IF OBJECT_ID(N'workflow_steps') IS NOT NULL AND COL_LENGTH(N'workflow_steps', N'approver_emps') IS NULL ALTER TABLE workflow_steps ADD approver_emps NVARCHAR(2000) NULL;
IF OBJECT_ID(N'request_instances') IS NOT NULL AND COL_LENGTH(N'request_instances', N'current_approvers') IS NULL ALTER TABLE request_instances ADD current_approvers NVARCHAR(2000) NULL;
IF OBJECT_ID(N'request_instances') IS NOT NULL AND COL_LENGTH(N'request_instances', N'path_approvers') IS NULL ALTER TABLE request_instances ADD path_approvers NVARCHAR(4000) NULL;
IF OBJECT_ID(N'workflow_steps') IS NOT NULL AND COL_LENGTH(N'workflow_steps', N'sla_hours') IS NULL ALTER TABLE workflow_steps ADD sla_hours INT NULL;
IF OBJECT_ID(N'workflow_steps') IS NOT NULL AND COL_LENGTH(N'workflow_steps', N'escalate_to') IS NULL ALTER TABLE workflow_steps ADD escalate_to NVARCHAR(20) NULL;
IF OBJECT_ID(N'request_escalations') IS NULL
    CREATE TABLE request_escalations (
        code NVARCHAR(60) NOT NULL, request_code NVARCHAR(30) NULL, step_order INT NULL, notified_emp NVARCHAR(20) NULL,
        escalated_to NVARCHAR(20) NULL, waited_hours INT NULL, escalated_at DATETIME NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(), pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'overtime_batches') IS NULL
    CREATE TABLE overtime_batches (
        batch_code NVARCHAR(30) NOT NULL, project_code NVARCHAR(20), period_year INT, period_month INT,
        rows_count INT DEFAULT 0, total_hours DECIMAL(12,2) DEFAULT 0, total_amount DECIMAL(16,2) DEFAULT 0,
        status NVARCHAR(20) DEFAULT 'Pending', request_code NVARCHAR(30), prepared_by NVARCHAR(30), prepared_name NVARCHAR(150),
        prepared_at DATETIME DEFAULT GETDATE(), notes NVARCHAR(500), is_deleted BIT DEFAULT 0, company_id INT,
        modified_at DATETIME DEFAULT GETDATE(), modified_by_device NVARCHAR(64),
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'project_transfer_requests') IS NULL
    CREATE TABLE project_transfer_requests (
        code NVARCHAR(30) NOT NULL, emp_code NVARCHAR(20), from_project NVARCHAR(20), to_project NVARCHAR(20),
        to_plan NVARCHAR(30), to_site NVARCHAR(20), effective_date DATE, reason NVARCHAR(500), status NVARCHAR(20) DEFAULT 'Pending',
        request_code NVARCHAR(30), requested_by NVARCHAR(30), requested_name NVARCHAR(150), requested_at DATETIME DEFAULT GETDATE(),
        executed_at DATETIME NULL, is_deleted BIT DEFAULT 0, company_id INT,
        modified_at DATETIME DEFAULT GETDATE(), modified_by_device NVARCHAR(64),
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
-- كريم 11/11 (PG rev 97) — طلبات الاستقالة من الجوال
IF OBJECT_ID(N'resignation_requests') IS NULL
    CREATE TABLE resignation_requests (
        code NVARCHAR(30) NOT NULL, emp_code NVARCHAR(20), submit_date DATE, notice_option NVARCHAR(10), notice_days INT,
        last_working_day DATE, reason NVARCHAR(1000), status NVARCHAR(20) DEFAULT 'Pending', request_code NVARCHAR(30),
        requested_by NVARCHAR(30), requested_name NVARCHAR(150), requested_at DATETIME DEFAULT GETDATE(),
        decided_by NVARCHAR(30), decided_name NVARCHAR(150), decided_at DATETIME NULL, decision_note NVARCHAR(500), term_code NVARCHAR(30),
        is_deleted BIT DEFAULT 0, company_id INT, modified_at DATETIME DEFAULT GETDATE(), modified_by_device NVARCHAR(64),
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
-- #245 (PG rev 98) — تاريخ سريان الاستقالة (بداية الإنذار) ومدة الإنذار المطلوبة ⇒ رصيد الإنذار
IF OBJECT_ID(N'resignation_requests') IS NOT NULL AND COL_LENGTH(N'resignation_requests', N'effective_from') IS NULL ALTER TABLE resignation_requests ADD effective_from DATE NULL;
IF OBJECT_ID(N'resignation_requests') IS NOT NULL AND COL_LENGTH(N'resignation_requests', N'required_notice_days') IS NULL ALTER TABLE resignation_requests ADD required_notice_days INT NULL;");
            }
            catch { }

            // ✅ سجل إخفاء تنبيهات الوثائق لكل مستخدم، مع آخر تاريخ انتهاء اتشاف
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='document_dismissals' AND xtype='U')
        BEGIN
            CREATE TABLE document_dismissals (
                user_code INT,
                doc_kind NVARCHAR(20),
                doc_code NVARCHAR(30),
                last_expiry_date DATE,
                dismissed_at DATETIME DEFAULT GETDATE(),
                is_deleted BIT DEFAULT 0,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // last_expiry_date records the expiry date in force when the user dismissed the alert.
            // Comparing it with a document's current expiry date tells whether the document
            // changed, for example after a renewal, and the alert should show again. doc_kind and
            // doc_code identify the document without a foreign key.
            ExecuteNonQuery(conn, sql);

            // The index column order matches finding one user's dismissal for a given document
            // kind and code. Because it is non-unique, repeated dismissals of the same document
            // can coexist as separate rows.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_doc_dismiss_user' AND object_id = OBJECT_ID('document_dismissals'))
            CREATE NONCLUSTERED INDEX IX_doc_dismiss_user ON document_dismissals(user_code, doc_kind, doc_code)";
            ExecuteNonQuery(conn, sql);

            // ✅ جدول سجلات الملفات المرفوعة
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='file_storage' AND xtype='U')
        BEGIN
            CREATE TABLE file_storage (
                file_code NVARCHAR(30),
                server_path NVARCHAR(500),
                original_name NVARCHAR(255),
                category NVARCHAR(50),
                entity_id NVARCHAR(50),
                file_size BIGINT DEFAULT 0,
                mime_type NVARCHAR(100),
                uploaded_by INT,
                uploaded_at DATETIME DEFAULT GETDATE(),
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
            // file_size defaults to 0 rather than NULL, so sums over file_size count absent values
            // as zero. uploaded_at and created_date both default to the insert time.
            ExecuteNonQuery(conn, sql);

            // One index serves lookups by company and server path, and the other lists a company's
            // files for one category and entity. Both lead with company_id, so queries that omit
            // it cannot seek on either index.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_file_storage_path' AND object_id = OBJECT_ID('file_storage'))
            CREATE NONCLUSTERED INDEX IX_file_storage_path ON file_storage(company_id, server_path);
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_file_storage_entity' AND object_id = OBJECT_ID('file_storage'))
            CREATE NONCLUSTERED INDEX IX_file_storage_entity ON file_storage(company_id, category, entity_id);";
            ExecuteNonQuery(conn, sql);
        }
        /// <summary>
        /// Every permission flag defaults to 0 and is_active to 1, so a manager row inserted with
        /// only its required fields is active but holds no permissions. company_code and company_id
        /// are NOT NULL SMALLINT, so every insert must supply both.
        /// </summary>
        private void CreatemanagersTable(SqlConnection conn)
        {
            string sql = @"
       IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='managers' AND xtype='U')
BEGIN
    CREATE TABLE managers (
        emp_code NVARCHAR(20) NOT NULL,
        manager_level NVARCHAR(20),
        can_view_all_teams BIT DEFAULT 0,
        can_view_reports BIT DEFAULT 0,
        can_approve_leave BIT DEFAULT 0,
        can_activate_device BIT DEFAULT 0,
        can_set_location BIT DEFAULT 0,
        can_view_tracking BIT DEFAULT 0,
        is_active BIT DEFAULT 1,
        is_deleted BIT DEFAULT 0,
        company_code SMALLINT NOT NULL,
        company_id SMALLINT NOT NULL,
        modified_at DATETIME DEFAULT GETDATE(),
        modified_by_device NVARCHAR(50),
        Iding INT,
        pc_nm NVARCHAR(35),
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            ExecuteNonQuery(conn, sql);

            // This step checks sys.columns rather than COL_LENGTH, with the same effect. On an
            // older table, existing managers get NULL for can_view_tracking, not 0, because the
            // added column is nullable.
            ExecuteNonQuery(conn, @"
IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('managers') AND name = 'can_view_tracking')
    ALTER TABLE managers ADD can_view_tracking BIT DEFAULT 0;");
        }
        private void CreateDependentsTable(SqlConnection conn)
        {
            // dep_code is SMALLINT, capped at 32,767. Dependents attach to an employee through
            // emp_id as NVARCHAR(20).
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='dependents' AND xtype='U')
        BEGIN
            CREATE TABLE dependents (
                dep_code SMALLINT,
                emp_id NVARCHAR(20),
                full_name_en NVARCHAR(150),
                full_name_ar NVARCHAR(150),
                relationship NVARCHAR(30),
                birth_date DATE,
                gender NVARCHAR(1),
                national_id NVARCHAR(20),
                phone NVARCHAR(20),
                is_insured BIT DEFAULT 0,
                insurance_no NVARCHAR(30),
                notes NVARCHAR(300),
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);

            // The index on emp_id serves loading one employee's dependents.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_dependents_emp' AND object_id = OBJECT_ID('dependents'))
            CREATE NONCLUSTERED INDEX IX_dependents_emp ON dependents(emp_id)";
            ExecuteNonQuery(conn, sql);
        }
        private void CreateEmergencyContactsTable(SqlConnection conn)
        {
            // is_primary defaults to 0. Nothing here limits an employee to a single primary
            // contact, so callers decide which row counts as primary.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='emergency_contacts' AND xtype='U')
        BEGIN
            CREATE TABLE emergency_contacts (
                contact_code SMALLINT,
                emp_id NVARCHAR(20),
                contact_name NVARCHAR(150),
                relationship NVARCHAR(30),
                phone NVARCHAR(20),
                mobile NVARCHAR(20),
                email NVARCHAR(100),
                address NVARCHAR(300),
                is_primary BIT DEFAULT 0,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);

            // The index on emp_id serves loading one employee's emergency contacts.
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_emergency_emp' AND object_id = OBJECT_ID('emergency_contacts'))
            CREATE NONCLUSTERED INDEX IX_emergency_emp ON emergency_contacts(emp_id)";
            ExecuteNonQuery(conn, sql);
        }
        private void CreateEmployeeSkillsTable(SqlConnection conn)
        {
            // Here emp_id is INT, unlike the NVARCHAR(20) emp_id of dependents and
            // emergency_contacts, so joins between them need a conversion. This table gets no
            // index, so lookups by employee scan it.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employee_skills' AND xtype='U')
        BEGIN
            CREATE TABLE employee_skills (
                emp_id INT,
                skill_id INT,
                proficiency_level SMALLINT,
                years_experience SMALLINT,
                notes NVARCHAR(200),
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }
        private void CreateEmployeeCertificationsTable(SqlConnection conn)
        {
            // As in employee_skills, emp_id is INT and no index is created. expiry_date can be
            // NULL for certifications without an expiry.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employee_certifications' AND xtype='U')
        BEGIN
            CREATE TABLE employee_certifications (
                emp_id INT,
                cert_id INT,
                cert_number NVARCHAR(50),
                issue_date DATE,
                expiry_date DATE,
                document_path NVARCHAR(500),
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
