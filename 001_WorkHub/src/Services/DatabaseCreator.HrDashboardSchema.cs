/*
 * Brings the HR dashboard schema up to date without ever dropping anything. Every table, column,
 * index and trigger statement first checks OBJECT_ID, COL_LENGTH or sys.indexes, so running the
 * whole method again changes nothing that already exists. Each statement goes to TrySql
 * separately, so one statement can be skipped without holding back the ones after it. The renewal
 * trigger fires when any of the five expiry columns is updated and logs only dates that moved
 * later. For example, employee 'E7' whose passport goes from 2024-01-01 to 2029-01-01 gets the row
 * code 'E7|PASSPORT|20240101|20290101', and a local_change row is queued for each newly inserted
 * code. TypeWiden and TypeFix build conditional ALTER COLUMN statements, and RunOnce with
 * ReadSchemaVersion and WriteSchemaVersion runs a batch only when the version stored for its
 * component differs.
 */
using System.Data.SqlClient;
using System;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {

        // جدول إصدارات السكيما: كل مجموعة تعديلات بإصدار (component) تتنفذ مرة واحدة وتُسجَّل.
        private const string SchemaVersionTable = "db_schema_version";

        // جداول نقل موظف بين الشركات التابعة + استثناء البصمة + المواقع + ترتيب الواجهة،
        // وأعمدة إضافية للموظفين والمدراء والورديات وخطة العمالة، وتريغر تجديد الوثائق.
        public void EnsureHrDashboardSchema(SqlConnection conn)
        {
            // ---- نقل الموظف بين الشركات التابعة (تاريخ) ----
            TrySql(conn, @"IF OBJECT_ID(N'employee_subsidiary_transfers') IS NULL CREATE TABLE employee_subsidiary_transfers (code NVARCHAR(40) NOT NULL, emp_code NVARCHAR(20) NOT NULL, from_subsidiary_id NVARCHAR(20) NULL, to_subsidiary_id NVARCHAR(20) NULL, transfer_date DATE NULL, notes NVARCHAR(300) NULL, is_deleted BIT NULL DEFAULT 0, company_id INT NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL, created_date DATETIME NULL DEFAULT GETDATE(), Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);");
            // The index is a separate guarded statement so that a rerun skips it by name. If the
            // table was not created, the OBJECT_ID check skips the index too. The unique key on
            // code allows only one transfer row per code.
            TrySql(conn, @"IF OBJECT_ID(N'employee_subsidiary_transfers') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'UX_employee_subsidiary_transfers' AND object_id = OBJECT_ID(N'employee_subsidiary_transfers')) CREATE UNIQUE NONCLUSTERED INDEX UX_employee_subsidiary_transfers ON employee_subsidiary_transfers(code);");

            // ---- موظفون مستثنون من خصم غياب البصمة ----
            TrySql(conn, @"IF OBJECT_ID(N'employee_biometric_exempt') IS NULL CREATE TABLE employee_biometric_exempt (emp_code NVARCHAR(20) NOT NULL, reason NVARCHAR(200) NULL, is_deleted BIT NULL DEFAULT 0, company_id INT NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL, Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);");
            // The unique key on emp_code does not filter on is_deleted. A second insert for the
            // same employee fails even when the earlier row has is_deleted = 1.
            TrySql(conn, @"IF OBJECT_ID(N'employee_biometric_exempt') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'UX_employee_biometric_exempt' AND object_id = OBJECT_ID(N'employee_biometric_exempt')) CREATE UNIQUE NONCLUSTERED INDEX UX_employee_biometric_exempt ON employee_biometric_exempt(emp_code);");

            // ---- مواقع إضافية للموظف (مشاريع) ----
            TrySql(conn, @"IF OBJECT_ID(N'employee_extra_sites') IS NULL CREATE TABLE employee_extra_sites (emp_code NVARCHAR(20) NOT NULL, project_code NVARCHAR(20) NOT NULL, is_deleted BIT NULL DEFAULT 0, company_id INT NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL, Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);");
            // ---- مواقع الموظف (كود الموقع) ----
            TrySql(conn, @"IF OBJECT_ID(N'employee_sites') IS NULL CREATE TABLE employee_sites (emp_code NVARCHAR(20) NOT NULL, location_code INT NOT NULL, is_deleted BIT NULL DEFAULT 0, company_id INT NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL, Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);");
            // The composite key gives one row per employee and location pair. An employee can
            // still hold several locations, but the same location cannot be listed twice.
            TrySql(conn, @"IF OBJECT_ID(N'employee_sites') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'UX_employee_sites' AND object_id = OBJECT_ID(N'employee_sites')) CREATE UNIQUE NONCLUSTERED INDEX UX_employee_sites ON employee_sites(emp_code, location_code);");
            // The extra-sites table follows the same pattern: an employee can be linked to many
            // projects, but each pair is stored only once.
            TrySql(conn, @"IF OBJECT_ID(N'employee_extra_sites') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'UX_employee_extra_sites' AND object_id = OBJECT_ID(N'employee_extra_sites')) CREATE UNIQUE NONCLUSTERED INDEX UX_employee_extra_sites ON employee_extra_sites(emp_code, project_code);");

            // ---- ترتيب/إخفاء عناصر الواجهة: مفتاح نصى حر (layout_key) + محتوى (payload) ----
            TrySql(conn, @"IF OBJECT_ID(N'ui_layouts') IS NULL CREATE TABLE ui_layouts (layout_key NVARCHAR(60) NOT NULL, payload NVARCHAR(MAX) NULL, is_deleted BIT NULL DEFAULT 0, company_id INT NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL, Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);");
            // Only layout_key is indexed, which allows one row per key. The payload is free
            // NVARCHAR(MAX) text that the schema does not interpret.
            TrySql(conn, @"IF OBJECT_ID(N'ui_layouts') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'UX_ui_layouts' AND object_id = OBJECT_ID(N'ui_layouts')) CREATE UNIQUE NONCLUSTERED INDEX UX_ui_layouts ON ui_layouts(layout_key);");

            // ---- أعمدة موظفين إضافية ----
            TrySql(conn, @"
        IF OBJECT_ID(N'employees') IS NOT NULL
        BEGIN
            IF COL_LENGTH(N'employees', N'prof_license_no')     IS NULL ALTER TABLE employees ADD prof_license_no NVARCHAR(50) NULL;
            IF COL_LENGTH(N'employees', N'prof_license_expiry') IS NULL ALTER TABLE employees ADD prof_license_expiry DATE NULL;
            IF COL_LENGTH(N'employees', N'visa_cancel_date')    IS NULL ALTER TABLE employees ADD visa_cancel_date DATE NULL;
            -- نوع التوظيف (Operative/Staff) والسكن (Company/Self + الموقع) — لوحة الموارد البشرية وتقرير السكن
            IF COL_LENGTH(N'employees', N'employment_type')        IS NULL ALTER TABLE employees ADD employment_type NVARCHAR(20) NULL;
            IF COL_LENGTH(N'employees', N'accommodation_type')     IS NULL ALTER TABLE employees ADD accommodation_type NVARCHAR(20) NULL;
            IF COL_LENGTH(N'employees', N'accommodation_location') IS NULL ALTER TABLE employees ADD accommodation_location NVARCHAR(100) NULL;
        END
        -- صلاحية المدير: تقرير الإدارة العليا (التطبيق)
        IF OBJECT_ID(N'managers') IS NOT NULL AND COL_LENGTH(N'managers', N'can_view_exec_report') IS NULL
            ALTER TABLE managers ADD can_view_exec_report BIT NOT NULL CONSTRAINT DF_managers_exec_report DEFAULT 0;
        -- تقرير الإدارة العليا لمدير المشروع: مشاريعه فقط (projects.manager_code) — رامي
        IF OBJECT_ID(N'managers') IS NOT NULL AND COL_LENGTH(N'managers', N'exec_report_own_only') IS NULL
            ALTER TABLE managers ADD exec_report_own_only BIT NOT NULL CONSTRAINT DF_managers_exec_own DEFAULT 0;
        -- صلاحية المدير: إصدار QR استثناء البصمة للعمال (rev 60 — رامي)
        IF OBJECT_ID(N'managers') IS NOT NULL AND COL_LENGTH(N'managers', N'can_issue_bio_qr') IS NULL
            ALTER TABLE managers ADD can_issue_bio_qr BIT NOT NULL CONSTRAINT DF_managers_bio_qr DEFAULT 0;
        -- الموظف يبصم من أى موقع للشركة (مستثنى من قيد موقعه المخصّص) — رامي
        IF OBJECT_ID(N'employees') IS NOT NULL AND COL_LENGTH(N'employees', N'allow_any_site') IS NULL
            ALTER TABLE employees ADD allow_any_site BIT NOT NULL CONSTRAINT DF_employees_allow_any_site DEFAULT 0;
        -- اعتماد إنجاز المهام: Pending / Approved / Returned (NULL = معتمد — السجلات القديمة)
        IF OBJECT_ID(N'task_progress') IS NOT NULL
        BEGIN
            IF COL_LENGTH(N'task_progress', N'approval_status') IS NULL ALTER TABLE task_progress ADD approval_status NVARCHAR(20) NULL;
            IF COL_LENGTH(N'task_progress', N'approved_by')     IS NULL ALTER TABLE task_progress ADD approved_by NVARCHAR(30) NULL;
        END
        -- الساعات المعتمدة لوظيفة المشروع (رامي): ما فوق (الساعات − الدوام العادى) إضافى يحتاج موافقة المدير
        IF OBJECT_ID(N'project_manpower_plan') IS NOT NULL
        BEGIN
            IF COL_LENGTH(N'project_manpower_plan', N'contract_daily_hours') IS NULL ALTER TABLE project_manpower_plan ADD contract_daily_hours DECIMAL(5,2) NULL;
            IF COL_LENGTH(N'project_manpower_plan', N'contract_work_days')   IS NULL ALTER TABLE project_manpower_plan ADD contract_work_days INT NULL;
            -- بدجيت الإضافى الشهرى للوظيفة (عادى/عطلة) — مقارنة البدجيت بالإجمالى والصافى (رامي 2026-11-04)
            IF COL_LENGTH(N'project_manpower_plan', N'budgeted_normal_ot')  IS NULL ALTER TABLE project_manpower_plan ADD budgeted_normal_ot DECIMAL(12,2) NULL;
            IF COL_LENGTH(N'project_manpower_plan', N'budgeted_holiday_ot') IS NULL ALTER TABLE project_manpower_plan ADD budgeted_holiday_ot DECIMAL(12,2) NULL;
        END
        -- #255 رامي: ساعات يومية لموظف بعينه فى تعيين العمالة (NULL = ساعات وظيفته فى الخطة)
        IF OBJECT_ID(N'project_manpower_assign') IS NOT NULL AND COL_LENGTH(N'project_manpower_assign', N'contract_daily_hours') IS NULL
            ALTER TABLE project_manpower_assign ADD contract_daily_hours DECIMAL(5,2) NULL;
        -- نظام الاستراحة لكل وردية: Company (حسب توقيت الوردية) / Employee (يبدأها الموظف من التطبيق) + السماح بتقسيمها لفترتين
        IF OBJECT_ID(N'work_shifts') IS NOT NULL
        BEGIN
            IF COL_LENGTH(N'work_shifts', N'break_mode')        IS NULL ALTER TABLE work_shifts ADD break_mode NVARCHAR(10) NULL;
            IF COL_LENGTH(N'work_shifts', N'allow_split_break') IS NULL ALTER TABLE work_shifts ADD allow_split_break BIT NULL;
        END
        IF OBJECT_ID(N'job_titles') IS NOT NULL
        BEGIN
            IF COL_LENGTH(N'job_titles', N'job_category_id')       IS NULL ALTER TABLE job_titles ADD job_category_id INT NULL;
            IF COL_LENGTH(N'job_titles', N'requires_prof_license') IS NULL ALTER TABLE job_titles ADD requires_prof_license BIT NULL DEFAULT 0;
        END
        IF OBJECT_ID(N'employee_doc_renewals') IS NULL
            CREATE TABLE employee_doc_renewals (
                code NVARCHAR(60) NULL,
                emp_code NVARCHAR(20) NULL,
                doc_type NVARCHAR(20) NULL,          -- QID / PASSPORT / HEALTH / CONTRACT / LICENSE
                old_expiry DATE NULL,
                new_expiry DATE NULL,
                renewed_date DATETIME NULL,
                company_id INT NULL,
                pc_nm NVARCHAR(35) NULL,
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
        IF OBJECT_ID(N'employee_doc_renewals') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_emp_doc_renewals_code' AND object_id = OBJECT_ID(N'employee_doc_renewals'))
            CREATE NONCLUSTERED INDEX IX_emp_doc_renewals_code ON employee_doc_renewals(code);
        IF OBJECT_ID(N'employee_doc_renewals') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_emp_doc_renewals_emp' AND object_id = OBJECT_ID(N'employee_doc_renewals'))
            CREATE NONCLUSTERED INDEX IX_emp_doc_renewals_emp ON employee_doc_renewals(emp_code, doc_type);");

            // ---- تجديد وثائق الموظف (هوية/جواز/صحي/عقد/رخصة): تريغر يسجل التجديدات + local_change ----
            TrySql(conn, @"
        IF OBJECT_ID(N'employees') IS NOT NULL AND OBJECT_ID(N'employee_doc_renewals') IS NOT NULL
           AND OBJECT_ID(N'local_change') IS NOT NULL
           AND COL_LENGTH(N'employees', N'prof_license_expiry') IS NOT NULL
           AND COL_LENGTH(N'employees', N'health_card_expiry') IS NOT NULL
           AND COL_LENGTH(N'employees', N'contract_end') IS NOT NULL
           AND OBJECT_ID(N'trg_employees_doc_renewals_v1', N'TR') IS NULL
        BEGIN
            EXEC(N'CREATE TRIGGER trg_employees_doc_renewals_v1 ON employees AFTER UPDATE AS
BEGIN
    SET NOCOUNT ON;
    IF NOT (UPDATE(national_id_expiry) OR UPDATE(passport_expiry) OR UPDATE(health_card_expiry)
            OR UPDATE(contract_end) OR UPDATE(prof_license_expiry)) RETURN;

    DECLARE @n TABLE (code NVARCHAR(60));

    INSERT INTO employee_doc_renewals (code, emp_code, doc_type, old_expiry, new_expiry, renewed_date, company_id, pc_nm)
    OUTPUT inserted.code INTO @n
    SELECT x.code, x.emp_code, x.doc_type, x.old_e, x.new_e, GETDATE(), x.company_id, LEFT(HOST_NAME(), 35)
    FROM (
        SELECT LEFT(LTRIM(RTRIM(i.emp_code)), 20) + N''|'' + v.doc_type + N''|''
                 + CONVERT(CHAR(8), v.old_e, 112) + N''|'' + CONVERT(CHAR(8), v.new_e, 112) AS code,
               LEFT(LTRIM(RTRIM(i.emp_code)), 20) AS emp_code, v.doc_type, v.old_e, v.new_e, i.company_id
        FROM inserted i
        JOIN deleted d ON d.Id = i.Id
        CROSS APPLY (VALUES
            (N''QID'',      CAST(d.national_id_expiry  AS DATE), CAST(i.national_id_expiry  AS DATE)),
            (N''PASSPORT'', CAST(d.passport_expiry     AS DATE), CAST(i.passport_expiry     AS DATE)),
            (N''HEALTH'',   CAST(d.health_card_expiry  AS DATE), CAST(i.health_card_expiry  AS DATE)),
            (N''CONTRACT'', CAST(d.contract_end        AS DATE), CAST(i.contract_end        AS DATE)),
            (N''LICENSE'',  CAST(d.prof_license_expiry AS DATE), CAST(i.prof_license_expiry AS DATE))
        ) v(doc_type, old_e, new_e)
        WHERE ISNULL(LTRIM(RTRIM(i.emp_code)), N'''') <> N''''
          AND v.old_e IS NOT NULL AND v.new_e IS NOT NULL AND v.new_e > v.old_e
    ) x
    WHERE NOT EXISTS (SELECT 1 FROM employee_doc_renewals r WHERE r.code = x.code);

    INSERT INTO local_change (table_name, record_id, action_type, change_date, new_data, is_synced, user_code, pc_nm)
    SELECT N''employee_doc_renewals'', 0, N''INSERT'', GETDATE(),
           N''{""code"":""'' + REPLACE(REPLACE(n.code, N''\'', N''''), N''""'', N'''') + N''""}'',
           ''0'', 0, N''doc_renewal_trg''
    FROM @n n;
END');
        END");
        }

        // توسيع عمود إلى نوع أوسع إذا كانت دقته (precision) أقل من الحد المطلوب.
        private void TypeWiden(SqlConnection conn, string table, string col, string newType, int minPrecision)
        {
            // The ALTER runs only while sys.columns shows a precision below minPrecision. For
            // example, a DECIMAL(10,2) column with minPrecision 18 and newType DECIMAL(18,2) is
            // altered once; the next run sees precision 18 and skips it. If the table or column is
            // absent, OBJECT_ID or the name test matches no row and nothing happens.
            string sql = $@"
        IF EXISTS (SELECT 1 FROM sys.columns
                    WHERE object_id = OBJECT_ID('{table}') AND name = '{col}' AND precision < {minPrecision})
            ALTER TABLE {table} ALTER COLUMN {col} {newType};";
            // The built statement goes through TrySql in the same way as the schema statements
            // above.
            TrySql(conn, sql);
        }

        // تحويل عمود من نوع رقمي صحيح (int/smallint/bigint/tinyint) إلى النوع المطلوب.
        private void TypeFix(SqlConnection conn, string table, string col, string newType)
        {
            // The join to sys.types by user_type_id supplies the type name, so only columns that
            // are still int, smallint, bigint or tinyint are converted. If qty is int and newType
            // is DECIMAL(12,3), the first run converts it. A later run sees 'decimal' and does
            // nothing, as long as newType is not itself one of those integer types.
            string sql = $@"
        IF EXISTS (SELECT 1 FROM sys.columns c JOIN sys.types y ON c.user_type_id = y.user_type_id
                    WHERE c.object_id = OBJECT_ID('{table}') AND c.name = '{col}'
                      AND y.name IN ('int','smallint','bigint','tinyint'))
            ALTER TABLE {table} ALTER COLUMN {col} {newType};";
            // The statement goes through TrySql; this method adds no error handling of its own.
            TrySql(conn, sql);
        }

        /// <summary>
        /// Runs sql only when the last version recorded for component is not equal to version. Any
        /// difference, not just a higher number, causes a rerun: stored "v3" with a request for
        /// "v2" still executes.
        /// </summary>
        private static void RunOnce(SqlConnection conn, string component, string version, string sql)
        {
            // The try covers the read, the execute and the write. An exception at any point leaves
            // the version unrecorded.
            try
            {
                // The comparison is ordinal and ignores case, so a stored "V5" matches a requested
                // "v5". ReadSchemaVersion returns "" when it finds no row or fails, which counts
                // as not applied.
                if (string.Equals(ReadSchemaVersion(conn, component), version, StringComparison.OrdinalIgnoreCase))
                    return; // مُنفَّذ مسبقاً
                // The batch runs as one command on the caller's open connection. Statements that
                // succeeded before an error stay applied, and the whole batch runs again next
                // time, so it must be safe to repeat.
                using var cmd = new SqlCommand(sql, conn);
                // Execution must finish before the version row is written; otherwise a
                // half-applied batch would be marked as done.
                cmd.ExecuteNonQuery();
                // Arguments are passed as version then component, which matches
                // WriteSchemaVersion's parameter order.
                WriteSchemaVersion(conn, version, component);
            }
            catch (Exception)
            {
                // لا يُسجَّل إصدار فاشل — ستُعاد المحاولة في التشغيل التالي.
            }
        }

        // قراءة آخر إصدار مسجَّل للمكوّن (ينشئ جدول الإصدارات وعمود component عند الحاجة).
        private static string ReadSchemaVersion(SqlConnection conn, string component = "tables")
        {
            // Any failure in creating the table or in the query falls through to the catch and
            // returns "".
            try
            {
                // Creates db_schema_version if it is missing (xtype 'U' means a user table). It
                // also adds the component column, defaulting to 'tables', to an existing table
                // that lacks it. This runs before the SELECT below so that the query always has a
                // table and column to read.
                using (var c = new SqlCommand(@"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='db_schema_version' AND xtype='U')
        BEGIN
            CREATE TABLE db_schema_version (
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                component NVARCHAR(40) NOT NULL DEFAULT 'tables',
                version NVARCHAR(10) NOT NULL,
                applied_at DATETIME DEFAULT GETDATE(),
                applied_by NVARCHAR(100) NULL
            )
        END;
        IF COL_LENGTH(N'db_schema_version', N'component') IS NULL
            ALTER TABLE db_schema_version ADD component NVARCHAR(40) NOT NULL DEFAULT 'tables';", conn))
                    c.ExecuteNonQuery();
                // Ordering by Id DESC returns the most recently written row, not the highest
                // version. Rows with a NULL component are read as belonging to 'tables'.
                using (var q = new SqlCommand($@"SELECT TOP 1 version FROM {SchemaVersionTable}
                        WHERE ISNULL(component, 'tables') = @component ORDER BY Id DESC", conn))
                {
                    // A null component becomes "". WriteSchemaVersion maps null the same way, so a
                    // null component reads back what it wrote.
                    q.Parameters.AddWithValue("@component", (object)component ?? "");
                    // No matching row gives a null scalar, which becomes "". Trim removes
                    // surrounding spaces before RunOnce compares the value.
                    return (q.ExecuteScalar()?.ToString() ?? "").Trim();
                }
            }
            catch
            {
                // Errors such as missing permissions are reported as "no version", which makes
                // RunOnce execute its batch.
                return "";
            }
        }

        /// <summary>
        /// Appends a new row on every call and never updates older rows, so the table keeps a full
        /// history and the reader takes the newest row.
        /// </summary>
        private static void WriteSchemaVersion(SqlConnection conn, string version, string component = "tables")
        {
            // Any insert failure is swallowed here. RunOnce then treats the batch as not applied
            // and runs it again on the next start.
            try
            {
                // applied_at is not supplied, so it takes the column default of GETDATE().
                using var c = new SqlCommand($"INSERT INTO {SchemaVersionTable} (component, version, applied_by) VALUES (@component, @v, @by)", conn);
                // Null becomes "", mirroring ReadSchemaVersion so both sides use the same key.
                c.Parameters.AddWithValue("@component", (object)component ?? "");
                // The version column is NVARCHAR(10). A longer string fails this insert, and
                // because nothing is recorded the batch keeps rerunning.
                c.Parameters.AddWithValue("@v", version);
                // applied_by records the machine name, or "" when none is returned.
                c.Parameters.AddWithValue("@by", Environment.MachineName ?? "");
                // The row is written on the caller's connection immediately after the batch that
                // RunOnce executed.
                c.ExecuteNonQuery();
            }
            catch
            {
                // تسجيل الإصدار اختياري — فشله لا يُعطّل الإعداد
            }
        }

    }
}
