/*
 * Brings an existing SQL Server database up to the column and table layout the rest of the program
 * reads and writes, without touching data already stored. EnsureMissingColumns takes a
 * SqlConnection and hands a fixed series of T-SQL batches, one at a time, to the class's TrySql
 * helper. Each statement first checks the catalog (OBJECT_ID, COL_LENGTH or sys.indexes) and only
 * changes what is absent, so the method can run on a new or an older database and can be repeated.
 * The batches cover payroll and leave, pricing and contract claims, the pro_ transaction tables,
 * recruitment, IT assets, fleet and camp housing.
 */
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;
using System.Windows;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        /// <summary>
        /// Runs its batches in a fixed order and never opens, closes or disposes conn itself. Most
        /// statements use the same two-part guard: OBJECT_ID(...) IS NOT NULL skips tables this
        /// database does not have, and COL_LENGTH(...) IS NULL adds a column only when it is
        /// absent. On a second run every guard is false and nothing changes. The guard only tests
        /// whether a column exists, not its type. A column that is already there with another type
        /// or size stays as it is, except for the leave_history code width check, which compares
        /// the byte length instead.
        /// </summary>
        private void EnsureMissingColumns(SqlConnection conn)
        {
            // إضافة الأعمدة الناقصة في الجداول
            string columnsCode = @"
        -- كشف الحضور: بدون هذا العمود يسقط استعلام الأوفر تايم كاملاً (صامتاً)
        IF OBJECT_ID(N'overtime_entries') IS NOT NULL AND COL_LENGTH(N'overtime_entries', N'is_deleted') IS NULL
            ALTER TABLE overtime_entries ADD is_deleted BIT DEFAULT 0;

        -- ناصر 12/11 — سجل الإجازات: الإجازة بأجر/بدون أجر (pay_type) + حالة صرف راتب الإجازة (pay_status)
        IF OBJECT_ID(N'leave_history') IS NOT NULL AND COL_LENGTH(N'leave_history', N'pay_type') IS NULL
            ALTER TABLE leave_history ADD pay_type NVARCHAR(10) NULL;
        IF OBJECT_ID(N'leave_history') IS NOT NULL AND COL_LENGTH(N'leave_history', N'pay_status') IS NULL
            ALTER TABLE leave_history ADD pay_status NVARCHAR(10) NULL;
        -- ناصر 12/11 — كود الإجازة المعتمدة LH-{موظف}-REQ-{طلب}[-C] يتجاوز 20 حرفاً (COL_LENGTH بالبايت: NVARCHAR(50) = 100)
        IF OBJECT_ID(N'leave_history') IS NOT NULL AND COL_LENGTH(N'leave_history', N'code') < 100
            ALTER TABLE leave_history ALTER COLUMN code NVARCHAR(50) NULL;

        -- #256 ناصر: ملاحظات سياسة الإجازة
        IF OBJECT_ID(N'leave_policies') IS NOT NULL AND COL_LENGTH(N'leave_policies', N'notes') IS NULL
            ALTER TABLE leave_policies ADD notes NVARCHAR(1000) NULL;

        -- قوائم الأقسام/المسمّيات فى شاشة سياسات الشركة وشاشة وظائف التواجد
        -- #209: قاعدة الاستحقاق يمكن أن تخص درجة وظيفية واحدة (فارغ = كل الدرجات)
        IF OBJECT_ID(N'leave_accrual_rules') IS NOT NULL AND COL_LENGTH(N'leave_accrual_rules', N'job_grade_id') IS NULL
            ALTER TABLE leave_accrual_rules ADD job_grade_id INT NULL;

        -- ناصر 10/11 — أجر أيام العمل المصروف فى «تسوية الإجازة» يُستبعد من المسير ويظهر فى عمود مستقل
        IF OBJECT_ID(N'payslips') IS NOT NULL AND COL_LENGTH(N'payslips', N'leave_settle_days') IS NULL
            ALTER TABLE payslips ADD leave_settle_days INT NULL;
        IF OBJECT_ID(N'payslips') IS NOT NULL AND COL_LENGTH(N'payslips', N'leave_settle_amount') IS NULL
            ALTER TABLE payslips ADD leave_settle_amount DECIMAL(18,2) NULL;

        -- #172: الإنذار يسجّل مدة الإيقاف وخصم الراتب
        IF OBJECT_ID(N'warnings') IS NOT NULL AND COL_LENGTH(N'warnings', N'suspension_from') IS NULL
            ALTER TABLE warnings ADD suspension_from DATE NULL;
        IF OBJECT_ID(N'warnings') IS NOT NULL AND COL_LENGTH(N'warnings', N'suspension_to') IS NULL
            ALTER TABLE warnings ADD suspension_to DATE NULL;
        IF OBJECT_ID(N'warnings') IS NOT NULL AND COL_LENGTH(N'warnings', N'deduction_days') IS NULL
            ALTER TABLE warnings ADD deduction_days INT NULL;
        IF OBJECT_ID(N'warnings') IS NOT NULL AND COL_LENGTH(N'warnings', N'deduction_amount') IS NULL
            ALTER TABLE warnings ADD deduction_amount DECIMAL(18,2) NULL;

        -- #169: النقل يسجّل المشروع (قبل ← بعد)
        IF OBJECT_ID(N'transfers') IS NOT NULL AND COL_LENGTH(N'transfers', N'old_project_code') IS NULL
            ALTER TABLE transfers ADD old_project_code NVARCHAR(50) NULL;
        IF OBJECT_ID(N'transfers') IS NOT NULL AND COL_LENGTH(N'transfers', N'new_project_code') IS NULL
            ALTER TABLE transfers ADD new_project_code NVARCHAR(50) NULL;

        -- #168: الترقية تسجّل المشروع واستحقاق التذاكر والوضع العائلى (قبل ← بعد)
        IF OBJECT_ID(N'promotions') IS NOT NULL AND COL_LENGTH(N'promotions', N'old_project_code') IS NULL
            ALTER TABLE promotions ADD old_project_code NVARCHAR(50) NULL;
        IF OBJECT_ID(N'promotions') IS NOT NULL AND COL_LENGTH(N'promotions', N'new_project_code') IS NULL
            ALTER TABLE promotions ADD new_project_code NVARCHAR(50) NULL;
        IF OBJECT_ID(N'promotions') IS NOT NULL AND COL_LENGTH(N'promotions', N'old_ticket_status') IS NULL
            ALTER TABLE promotions ADD old_ticket_status NVARCHAR(20) NULL;
        IF OBJECT_ID(N'promotions') IS NOT NULL AND COL_LENGTH(N'promotions', N'new_ticket_status') IS NULL
            ALTER TABLE promotions ADD new_ticket_status NVARCHAR(20) NULL;
        IF OBJECT_ID(N'promotions') IS NOT NULL AND COL_LENGTH(N'promotions', N'old_family_status') IS NULL
            ALTER TABLE promotions ADD old_family_status NVARCHAR(20) NULL;
        IF OBJECT_ID(N'promotions') IS NOT NULL AND COL_LENGTH(N'promotions', N'new_family_status') IS NULL
            ALTER TABLE promotions ADD new_family_status NVARCHAR(20) NULL;

        IF OBJECT_ID(N'departments') IS NOT NULL AND COL_LENGTH(N'departments', N'is_deleted') IS NULL
            ALTER TABLE departments ADD is_deleted BIT DEFAULT 0;
        IF OBJECT_ID(N'job_titles') IS NOT NULL AND COL_LENGTH(N'job_titles', N'is_deleted') IS NULL
            ALTER TABLE job_titles ADD is_deleted BIT DEFAULT 0;
        IF OBJECT_ID(N'employees') IS NOT NULL AND COL_LENGTH(N'employees', N'is_deleted') IS NULL
            ALTER TABLE employees ADD is_deleted BIT DEFAULT 0;

        -- تعديل طلب تدريب: الإضافة كانت تنجح والتعديل يفشل
        IF OBJECT_ID(N'training_requests') IS NOT NULL AND COL_LENGTH(N'training_requests', N'modified_by') IS NULL
            ALTER TABLE training_requests ADD modified_by INT NULL;
        IF OBJECT_ID(N'training_requests') IS NOT NULL AND COL_LENGTH(N'training_requests', N'modified_date') IS NULL
            ALTER TABLE training_requests ADD modified_date DATETIME NULL;

        -- سنة صرف الرصيد: الاسم المحلى القديم leave_encashment (خطأ نسخ) والسيرفر
        -- encash_year. على الأجهزة التى سبق أن عالجها EnsureLocalSchema سيكون
        -- العمود موجوداً بنوع NVARCHAR(MAX) فيُتخطّى؛ والقواعد الجديدة تأخذه INT.
        IF OBJECT_ID(N'leave_encashment') IS NOT NULL AND COL_LENGTH(N'leave_encashment', N'encash_year') IS NULL
            ALTER TABLE leave_encashment ADD encash_year INT NULL;

        -- #88: «يوم العمل بلا أى سجل حضور = غياب» فى المسير — NULL/0 = السلوك القديم
        IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'absent_without_attendance') IS NULL
            ALTER TABLE regional_settings ADD absent_without_attendance BIT NULL;

        -- كشف الحضور الشهرى لا يُستورد إلا بعد اعتماده من شخص آخر — NULL/0 = بلا اعتماد
        IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'sheet_import_approval') IS NULL
            ALTER TABLE regional_settings ADD sheet_import_approval BIT NULL;

        -- #138b: الملتحق والعائد من الإجازة يُصرفان بأيام الشهر الفعلية — NULL/0 = ثلاثون يوماً للجميع
        IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'partial_month_actual_days') IS NULL
            ALTER TABLE regional_settings ADD partial_month_actual_days BIT NULL;

        -- ناصر (11/2026): الراحة الأسبوعية/العطلة بين يومى غياب تُحتسب غياباً — NULL/0 = السلوك القديم
        IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'rest_between_absences') IS NULL
            ALTER TABLE regional_settings ADD rest_between_absences BIT NULL;

        -- ناصر (2026-11-04): يوم إقفال الرواتب — NULL/0 = الشهر الميلادى، 20 = فترة الشهر من 21 السابق إلى 20
        IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'payroll_cutoff_day') IS NULL
            ALTER TABLE regional_settings ADD payroll_cutoff_day INT NULL;
        -- ناصر (2026-11-05): مشروع اليوم من تعيين الموظف لا موقع الحضور · إنهاء تعيينات المشروع بعد تاريخ نهايته (NULL/0 = السلوك القديم)
        IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'project_by_assignment') IS NULL
            ALTER TABLE regional_settings ADD project_by_assignment BIT NULL;
        IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'release_on_project_end') IS NULL
            ALTER TABLE regional_settings ADD release_on_project_end BIT NULL;

        -- #144 (ناصر): إيقاف صرف موظف — لا يدخل مسير الرواتب ما دام موقوفاً
        IF OBJECT_ID(N'employees') IS NOT NULL AND COL_LENGTH(N'employees', N'payroll_hold') IS NULL
            ALTER TABLE employees ADD payroll_hold BIT NULL;
        IF OBJECT_ID(N'employees') IS NOT NULL AND COL_LENGTH(N'employees', N'payroll_hold_reason') IS NULL
            ALTER TABLE employees ADD payroll_hold_reason NVARCHAR(300) NULL;

        -- السماح باستثناء البصمة بـ QR من المشرف فى تطبيق الجوال — NULL/0 = مقفول (rev 60)
        IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'bio_qr_override') IS NULL
            ALTER TABLE regional_settings ADD bio_qr_override BIT NULL;

        -- #86: ربط موقع العمل بالمشروع صار يتزامن — العمود لازم يوجد قبل أول سحب
        IF OBJECT_ID(N'work_locations') IS NOT NULL AND COL_LENGTH(N'work_locations', N'project_code') IS NULL
            ALTER TABLE work_locations ADD project_code NVARCHAR(20) NULL;

        -- ربط نكست ERP: القسم والشركة الفرعية والعملة تُختم على الكشف لحظة التشغيل
        -- (نقل الموظف لاحقاً لا يغيّر توزيع مسير شهر مقفول)
        IF OBJECT_ID(N'payslips') IS NOT NULL AND COL_LENGTH(N'payslips', N'dept_id') IS NULL
            ALTER TABLE payslips ADD dept_id INT NULL;
        IF OBJECT_ID(N'payslips') IS NOT NULL AND COL_LENGTH(N'payslips', N'subsidiary_id') IS NULL
            ALTER TABLE payslips ADD subsidiary_id NVARCHAR(20) NULL;
        IF OBJECT_ID(N'payslips') IS NOT NULL AND COL_LENGTH(N'payslips', N'currency_code') IS NULL
            ALTER TABLE payslips ADD currency_code NVARCHAR(10) NULL;";

            // Each ALTER in this batch adds a nullable column. For a nullable column that is added
            // without WITH VALUES, SQL Server gives existing rows NULL, not the DEFAULT 0, so old
            // rows end up with is_deleted = NULL. The settings flags also start as NULL, which the
            // inline notes define as the old behaviour. The code width check works in bytes: an
            // NVARCHAR(20) column reports 40, which is below 100, so it is widened to NVARCHAR(50)
            // and then reports 100 and is skipped. A missing code column reports NULL, the
            // comparison is not true, and nothing happens. An NVARCHAR(MAX) column reports -1 and
            // would also be altered.
            TrySql(conn, columnsCode);

            // Extends the pricing tables and then creates five contract and claim tables only if
            // they are absent. Quantities use three decimal places, rates four and money amounts
            // two. The links between these tables are plain NVARCHAR columns with no foreign keys:
            // contract_code ties BOQ items, VO lines and claims to a contract, vo_code ties to a
            // variation, and claim_code ties lines to a claim. Nothing in the database rejects
            // orphaned or mismatched codes. New rows get contract_status 'Active', claim_type
            // 'Interim' and claim_status 'Draft' when the insert leaves them out. In each table
            // created here, code is NOT NULL but not unique, and the clustered key is the identity
            // Id.
            TrySql(conn, @"
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'pricing_mode') IS NULL ALTER TABLE pricing_header ADD pricing_mode NVARCHAR(10) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'tender_no') IS NULL ALTER TABLE pricing_header ADD tender_no NVARCHAR(60) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'discount_type') IS NULL ALTER TABLE pricing_header ADD discount_type NVARCHAR(10) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'discount_value') IS NULL ALTER TABLE pricing_header ADD discount_value DECIMAL(18,4) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'discount_amount') IS NULL ALTER TABLE pricing_header ADD discount_amount DECIMAL(18,2) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'gross_price') IS NULL ALTER TABLE pricing_header ADD gross_price DECIMAL(18,2) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'net_price') IS NULL ALTER TABLE pricing_header ADD net_price DECIMAL(18,2) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'revision_no') IS NULL ALTER TABLE pricing_header ADD revision_no INT NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'parent_quote_code') IS NULL ALTER TABLE pricing_header ADD parent_quote_code NVARCHAR(20) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'contract_code') IS NULL ALTER TABLE pricing_header ADD contract_code NVARCHAR(20) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'section_no') IS NULL ALTER TABLE pricing_boq ADD section_no INT NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'section_name') IS NULL ALTER TABLE pricing_boq ADD section_name NVARCHAR(200) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'sort_order') IS NULL ALTER TABLE pricing_boq ADD sort_order INT NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'line_ref') IS NULL ALTER TABLE pricing_boq ADD line_ref NVARCHAR(30) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'drawing_ref') IS NULL ALTER TABLE pricing_boq ADD drawing_ref NVARCHAR(60) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'spec_text') IS NULL ALTER TABLE pricing_boq ADD spec_text NVARCHAR(2000) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'unit_text') IS NULL ALTER TABLE pricing_boq ADD unit_text NVARCHAR(30) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'sell_rate') IS NULL ALTER TABLE pricing_boq ADD sell_rate DECIMAL(18,4) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'sell_formula') IS NULL ALTER TABLE pricing_boq ADD sell_formula NVARCHAR(200) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'est_cost_rate') IS NULL ALTER TABLE pricing_boq ADD est_cost_rate DECIMAL(18,4) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'is_lump_sum') IS NULL ALTER TABLE pricing_boq ADD is_lump_sum BIT NULL;
IF OBJECT_ID(N'cost_variation_orders') IS NOT NULL AND COL_LENGTH(N'cost_variation_orders', N'contract_code') IS NULL ALTER TABLE cost_variation_orders ADD contract_code NVARCHAR(20) NULL;
IF OBJECT_ID(N'cost_variation_orders') IS NOT NULL AND COL_LENGTH(N'cost_variation_orders', N'lines_applied') IS NULL ALTER TABLE cost_variation_orders ADD lines_applied BIT NULL;
IF OBJECT_ID(N'site_work_progress') IS NOT NULL AND COL_LENGTH(N'site_work_progress', N'contract_item_code') IS NULL ALTER TABLE site_work_progress ADD contract_item_code NVARCHAR(20) NULL;
IF OBJECT_ID(N'site_work_progress') IS NOT NULL AND COL_LENGTH(N'site_work_progress', N'qty_approved') IS NULL ALTER TABLE site_work_progress ADD qty_approved BIT NULL;
IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'claim_discount_mode') IS NULL ALTER TABLE regional_settings ADD claim_discount_mode NVARCHAR(12) NULL;
IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'claim_approval_stages') IS NULL ALTER TABLE regional_settings ADD claim_approval_stages INT NULL;
IF OBJECT_ID(N'project_contracts') IS NULL
    CREATE TABLE project_contracts (
        code NVARCHAR(20) NOT NULL, contract_no NVARCHAR(60) NULL, project_code NVARCHAR(20) NULL, quote_code NVARCHAR(20) NULL,
        client_name NVARCHAR(200) NULL, contract_date DATE NULL, start_date DATE NULL, end_date DATE NULL,
        gross_value DECIMAL(18,2) DEFAULT 0, discount_amount DECIMAL(18,2) DEFAULT 0, contract_value DECIMAL(18,2) DEFAULT 0,
        revised_gross DECIMAL(18,2) DEFAULT 0, revised_value DECIMAL(18,2) DEFAULT 0,
        advance_amount DECIMAL(18,2) DEFAULT 0, retention_pct DECIMAL(9,4) DEFAULT 0, discount_mode NVARCHAR(12) NULL,
        advance_rcv_code NVARCHAR(20) NULL, retention_rcv_code NVARCHAR(20) NULL,
        contract_status NVARCHAR(20) DEFAULT N'Active', notes NVARCHAR(1000) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'contract_boq_items') IS NULL
    CREATE TABLE contract_boq_items (
        code NVARCHAR(20) NOT NULL, contract_code NVARCHAR(20) NOT NULL, section_no INT NULL, section_name NVARCHAR(200) NULL,
        sort_order INT NULL, line_ref NVARCHAR(30) NULL, drawing_ref NVARCHAR(60) NULL, item_desc NVARCHAR(500) NULL,
        spec_text NVARCHAR(2000) NULL, unit_text NVARCHAR(30) NULL, is_lump_sum BIT NULL,
        orig_qty DECIMAL(18,3) DEFAULT 0, revised_qty DECIMAL(18,3) DEFAULT 0, unit_rate DECIMAL(18,4) DEFAULT 0,
        orig_amount DECIMAL(18,2) DEFAULT 0, revised_amount DECIMAL(18,2) DEFAULT 0, est_cost_rate DECIMAL(18,4) DEFAULT 0,
        source NVARCHAR(10) NULL, vo_code NVARCHAR(20) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'contract_vo_lines') IS NULL
    CREATE TABLE contract_vo_lines (
        code NVARCHAR(20) NOT NULL, vo_code NVARCHAR(20) NOT NULL, contract_code NVARCHAR(20) NULL, item_code NVARCHAR(20) NULL,
        change_type NVARCHAR(10) NULL, section_name NVARCHAR(200) NULL, item_desc NVARCHAR(500) NULL, unit_text NVARCHAR(30) NULL,
        unit_rate DECIMAL(18,4) DEFAULT 0, old_qty DECIMAL(18,3) DEFAULT 0, new_qty DECIMAL(18,3) DEFAULT 0,
        delta_amount DECIMAL(18,2) DEFAULT 0, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'project_claims') IS NULL
    CREATE TABLE project_claims (
        code NVARCHAR(20) NOT NULL, contract_code NVARCHAR(20) NOT NULL, project_code NVARCHAR(20) NULL, claim_no INT NULL,
        claim_type NVARCHAR(10) DEFAULT N'Interim', claim_date DATE NULL, period_from DATE NULL, period_to DATE NULL,
        cum_gross DECIMAL(18,2) DEFAULT 0, prev_gross DECIMAL(18,2) DEFAULT 0, current_gross DECIMAL(18,2) DEFAULT 0,
        advance_recovery DECIMAL(18,2) DEFAULT 0, retention_amount DECIMAL(18,2) DEFAULT 0, discount_applied DECIMAL(18,2) DEFAULT 0,
        other_deductions DECIMAL(18,2) DEFAULT 0, other_ded_note NVARCHAR(300) NULL, net_due DECIMAL(18,2) DEFAULT 0,
        claim_status NVARCHAR(20) DEFAULT N'Draft', consult_by NVARCHAR(100) NULL, consult_date DATE NULL,
        approved_by NVARCHAR(100) NULL, approved_date DATE NULL, receivable_code NVARCHAR(20) NULL, notes NVARCHAR(1000) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'project_claim_lines') IS NULL
    CREATE TABLE project_claim_lines (
        code NVARCHAR(30) NOT NULL, claim_code NVARCHAR(20) NOT NULL, contract_code NVARCHAR(20) NULL, item_code NVARCHAR(20) NULL,
        sort_order INT NULL, contract_qty DECIMAL(18,3) DEFAULT 0, unit_rate DECIMAL(18,4) DEFAULT 0,
        prev_qty DECIMAL(18,3) DEFAULT 0, current_qty DECIMAL(18,3) DEFAULT 0, cum_qty DECIMAL(18,3) DEFAULT 0,
        prev_amount DECIMAL(18,2) DEFAULT 0, current_amount DECIMAL(18,2) DEFAULT 0, cum_amount DECIMAL(18,2) DEFAULT 0,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);");

            // Creates the pro_ tables, then their indexes, then adds columns. Each index is
            // created only when sys.indexes has no row with that name for that table. An index
            // that already exists under the same name is kept even if it has different key
            // columns. The indexes on code are non-unique, so duplicate codes are still accepted.
            // The ded_* columns are added after the CREATE TABLE statements, so a new database and
            // an older one with a pre-existing pro_transaction_costs end up with the same columns.
            // New type rows get is_active = 1 unless the insert sets it.
            TrySql(conn, @"
IF OBJECT_ID(N'pro_transaction_types') IS NULL
    CREATE TABLE pro_transaction_types (
        code NVARCHAR(30) NOT NULL, aname NVARCHAR(150) NULL, ename NVARCHAR(150) NULL,
        category NVARCHAR(20) NULL, scope NVARCHAR(12) NULL, doc_field NVARCHAR(12) NULL,
        auto_open_days INT NULL, validity_months INT NULL, default_fee DECIMAL(18,2) NULL, fee_bearer NVARCHAR(10) NULL,
        delay_basis NVARCHAR(6) NULL, delay_rate DECIMAL(18,2) NULL, delay_grace_days INT NULL, delay_cap DECIMAL(18,2) NULL,
        delay_start NVARCHAR(10) NULL, delay_bearer NVARCHAR(10) NULL,
        sort_order INT NULL, is_active BIT DEFAULT 1, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'pro_type_stages') IS NULL
    CREATE TABLE pro_type_stages (
        code NVARCHAR(40) NOT NULL, type_code NVARCHAR(30) NOT NULL, stage_no INT NULL,
        aname NVARCHAR(150) NULL, ename NVARCHAR(150) NULL, sla_days INT NULL, responsible NVARCHAR(10) NULL,
        required_docs NVARCHAR(300) NULL, requires_attachment BIT NULL, default_cost DECIMAL(18,2) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'pro_transactions') IS NULL
    CREATE TABLE pro_transactions (
        code NVARCHAR(30) NOT NULL, type_code NVARCHAR(30) NULL, emp_code NVARCHAR(20) NULL, dep_code NVARCHAR(30) NULL,
        subject NVARCHAR(200) NULL, sponsor_code NVARCHAR(20) NULL, gov_ref_no NVARCHAR(60) NULL,
        status NVARCHAR(12) NULL, current_stage INT NULL, source NVARCHAR(10) NULL, priority NVARCHAR(10) NULL, assigned_to NVARCHAR(100) NULL,
        opened_date DATE NULL, due_date DATE NULL, completed_date DATE NULL,
        old_expiry DATE NULL, new_expiry DATE NULL, new_doc_no NVARCHAR(60) NULL,
        fees_total DECIMAL(18,2) NULL, delay_days INT NULL, delay_months INT NULL, delay_cost DECIMAL(18,2) NULL,
        delay_frozen BIT NULL, total_cost DECIMAL(18,2) NULL,
        notes NVARCHAR(1000) NULL, created_by_name NVARCHAR(100) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'pro_transaction_steps') IS NULL
    CREATE TABLE pro_transaction_steps (
        code NVARCHAR(50) NOT NULL, txn_code NVARCHAR(30) NOT NULL, stage_no INT NULL,
        aname NVARCHAR(150) NULL, ename NVARCHAR(150) NULL, responsible NVARCHAR(10) NULL,
        status NVARCHAR(10) NULL, started_date DATE NULL, due_date DATE NULL, done_date DATE NULL, late_days INT NULL,
        done_by NVARCHAR(100) NULL, remarks NVARCHAR(500) NULL, attachment_path NVARCHAR(400) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'pro_transaction_costs') IS NULL
    CREATE TABLE pro_transaction_costs (
        code NVARCHAR(50) NOT NULL, txn_code NVARCHAR(30) NOT NULL, cost_type NVARCHAR(12) NULL,
        description NVARCHAR(200) NULL, amount DECIMAL(18,2) NULL, paid_date DATE NULL, receipt_no NVARCHAR(60) NULL,
        bearer NVARCHAR(10) NULL, stage_no INT NULL, deduction_code NVARCHAR(30) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'pro_transaction_log') IS NULL
    CREATE TABLE pro_transaction_log (
        code NVARCHAR(60) NOT NULL, txn_code NVARCHAR(30) NOT NULL, log_at DATETIME NULL, action NVARCHAR(20) NULL,
        from_status NVARCHAR(12) NULL, to_status NVARCHAR(12) NULL, stage_no INT NULL, by_user NVARCHAR(100) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'pro_transaction_types') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_pro_types_code' AND object_id = OBJECT_ID(N'pro_transaction_types'))
    CREATE NONCLUSTERED INDEX IX_pro_types_code ON pro_transaction_types(code);
IF OBJECT_ID(N'pro_type_stages') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_pro_stages_type' AND object_id = OBJECT_ID(N'pro_type_stages'))
    CREATE NONCLUSTERED INDEX IX_pro_stages_type ON pro_type_stages(type_code, stage_no);
IF OBJECT_ID(N'pro_transactions') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_pro_txn_code' AND object_id = OBJECT_ID(N'pro_transactions'))
    CREATE NONCLUSTERED INDEX IX_pro_txn_code ON pro_transactions(code);
IF OBJECT_ID(N'pro_transactions') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_pro_txn_emp' AND object_id = OBJECT_ID(N'pro_transactions'))
    CREATE NONCLUSTERED INDEX IX_pro_txn_emp ON pro_transactions(emp_code, type_code, status);
IF OBJECT_ID(N'pro_transaction_steps') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_pro_steps_txn' AND object_id = OBJECT_ID(N'pro_transaction_steps'))
    CREATE NONCLUSTERED INDEX IX_pro_steps_txn ON pro_transaction_steps(txn_code, stage_no);
IF OBJECT_ID(N'pro_transaction_costs') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_pro_costs_txn' AND object_id = OBJECT_ID(N'pro_transaction_costs'))
    CREATE NONCLUSTERED INDEX IX_pro_costs_txn ON pro_transaction_costs(txn_code);
IF OBJECT_ID(N'pro_transaction_log') IS NOT NULL AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_pro_log_txn' AND object_id = OBJECT_ID(N'pro_transaction_log'))
    CREATE NONCLUSTERED INDEX IX_pro_log_txn ON pro_transaction_log(txn_code, log_at);
IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'pro_auto_open') IS NULL ALTER TABLE regional_settings ADD pro_auto_open BIT NULL;
IF OBJECT_ID(N'pro_transaction_costs') IS NOT NULL AND COL_LENGTH(N'pro_transaction_costs', N'ded_status') IS NULL ALTER TABLE pro_transaction_costs ADD ded_status NVARCHAR(10) NULL;
IF OBJECT_ID(N'pro_transaction_costs') IS NOT NULL AND COL_LENGTH(N'pro_transaction_costs', N'ded_month') IS NULL ALTER TABLE pro_transaction_costs ADD ded_month DATE NULL;
IF OBJECT_ID(N'pro_transaction_costs') IS NOT NULL AND COL_LENGTH(N'pro_transaction_costs', N'ded_by') IS NULL ALTER TABLE pro_transaction_costs ADD ded_by NVARCHAR(100) NULL;
IF OBJECT_ID(N'pro_transaction_costs') IS NOT NULL AND COL_LENGTH(N'pro_transaction_costs', N'ded_date') IS NULL ALTER TABLE pro_transaction_costs ADD ded_date DATE NULL;
IF OBJECT_ID(N'pro_transaction_costs') IS NOT NULL AND COL_LENGTH(N'pro_transaction_costs', N'ded_note') IS NULL ALTER TABLE pro_transaction_costs ADD ded_note NVARCHAR(300) NULL;");

            // Creates job_requisitions with its budget figures (proposed amounts, plan headcount,
            // filled, reserved, open slots) as stored columns rather than computed ones. Whatever
            // writes a row must therefore keep them consistent itself. CREATE TABLE runs only when
            // the table is missing. If a table of this name already exists, it is left alone even
            // if its columns differ. Adding a column later needs a COL_LENGTH-guarded ALTER like
            // those in the first batch. No index is created for this table here.
            TrySql(conn, @"
IF OBJECT_ID(N'job_requisitions') IS NULL
    CREATE TABLE job_requisitions (
        code NVARCHAR(30) NOT NULL, project_code NVARCHAR(20) NULL, plan_code NVARCHAR(20) NULL,
        job_title_id INT NULL, position_desc NVARCHAR(200) NULL, headcount INT NULL,
        proposed_salary DECIMAL(18,2) NULL, proposed_allowances DECIMAL(18,2) NULL, proposed_total DECIMAL(18,2) NULL,
        budget_per_head DECIMAL(18,2) NULL, plan_headcount INT NULL, filled INT NULL, reserved INT NULL, open_slots INT NULL,
        budget_status NVARCHAR(12) NULL, over_reason NVARCHAR(400) NULL, justification NVARCHAR(1000) NULL, needed_by DATE NULL,
        requested_by NVARCHAR(20) NULL, requested_name NVARCHAR(150) NULL, status NVARCHAR(12) NULL,
        request_code NVARCHAR(30) NULL, posting_code NVARCHAR(40) NULL, decided_by NVARCHAR(100) NULL, decided_date DATE NULL,
        notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);");

            // Creates the four rec_ tables, each only if it is absent, in a single batch. Unlike
            // the pricing and pro_ batches, this one contains no ALTER statements. Any column
            // listed here therefore reaches only databases where the table did not exist yet.
            // rec_agencies rows default to is_active = 1. rec_offer_docs keys a document to both
            // offer_code and candidate_code, and neither is declared NOT NULL. As with every table
            // created in this method, the trailing audit columns and the identity Id primary key
            // follow the same shared layout.
            TrySql(conn, @"
IF OBJECT_ID(N'rec_postings') IS NULL
    CREATE TABLE rec_postings (
        code NVARCHAR(20) NOT NULL, scope NVARCHAR(10) NULL, channels NVARCHAR(200) NULL, agencies NVARCHAR(300) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'rec_agencies') IS NULL
    CREATE TABLE rec_agencies (
        code NVARCHAR(30) NOT NULL, name NVARCHAR(150) NULL, country NVARCHAR(80) NULL, scope NVARCHAR(10) NULL, contact NVARCHAR(150) NULL,
        email NVARCHAR(150) NULL, phone NVARCHAR(40) NULL, is_active BIT DEFAULT 1, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'rec_offer_approvals') IS NULL
    CREATE TABLE rec_offer_approvals (
        code NVARCHAR(20) NOT NULL, status NVARCHAR(12) NULL, route NVARCHAR(12) NULL, request_code NVARCHAR(30) NULL, submitted_by NVARCHAR(100) NULL,
        submitted_date DATE NULL, decided_by NVARCHAR(100) NULL, decided_date DATE NULL, comment NVARCHAR(500) NULL, is_technician BIT NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'rec_offer_docs') IS NULL
    CREATE TABLE rec_offer_docs (
        code NVARCHAR(40) NOT NULL, offer_code NVARCHAR(20) NULL, candidate_code NVARCHAR(20) NULL, doc_type NVARCHAR(20) NULL, required BIT NULL,
        status NVARCHAR(10) NULL, received_date DATE NULL, verified_by NVARCHAR(100) NULL, expiry_date DATE NULL, notes NVARCHAR(300) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);");

            // Creates the it_ asset, movement, access and request tables, each only if it is
            // missing. it_asset_moves.asset_code is NOT NULL, so a movement row cannot be stored
            // without naming an asset. The link to it_assets.code is not a foreign key, though, so
            // an unknown code is accepted. Current holder and custody are kept on the asset row in
            // assigned_to, assigned_date and custody_code, while it_asset_moves keeps the history.
            // The same NOT NULL code column and identity Id clustered primary key apply here.
            TrySql(conn, @"
IF OBJECT_ID(N'it_assets') IS NULL
    CREATE TABLE it_assets (
        code NVARCHAR(30) NOT NULL, asset_type NVARCHAR(20) NULL, name NVARCHAR(150) NULL, brand NVARCHAR(80) NULL, model NVARCHAR(100) NULL,
        serial_no NVARCHAR(100) NULL, tag_no NVARCHAR(60) NULL, purchase_date DATE NULL, cost DECIMAL(18,2) NULL, supplier NVARCHAR(150) NULL,
        warranty_end DATE NULL, license_seats INT NULL, license_expiry DATE NULL, status NVARCHAR(12) NULL,
        assigned_to NVARCHAR(20) NULL, assigned_date DATE NULL, custody_code NVARCHAR(30) NULL, project_code NVARCHAR(20) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'it_asset_moves') IS NULL
    CREATE TABLE it_asset_moves (
        code NVARCHAR(30) NOT NULL, asset_code NVARCHAR(30) NOT NULL, action NVARCHAR(12) NULL, emp_code NVARCHAR(20) NULL,
        move_date DATE NULL, condition NVARCHAR(100) NULL, notes NVARCHAR(500) NULL, done_by NVARCHAR(100) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'it_access') IS NULL
    CREATE TABLE it_access (
        code NVARCHAR(30) NOT NULL, emp_code NVARCHAR(20) NULL, system_name NVARCHAR(100) NULL, account_name NVARCHAR(150) NULL,
        access_level NVARCHAR(60) NULL, granted_date DATE NULL, granted_by NVARCHAR(100) NULL, revoked_date DATE NULL, revoked_by NVARCHAR(100) NULL,
        status NVARCHAR(10) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'it_requests') IS NULL
    CREATE TABLE it_requests (
        code NVARCHAR(30) NOT NULL, emp_code NVARCHAR(20) NULL, onboard_code NVARCHAR(20) NULL, kind NVARCHAR(12) NULL, item NVARCHAR(30) NULL,
        description NVARCHAR(300) NULL, status NVARCHAR(10) NULL, due_date DATE NULL, done_date DATE NULL, done_by NVARCHAR(100) NULL, ref_code NVARCHAR(30) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);");

            // The two service_interval ALTERs check only COL_LENGTH and have no OBJECT_ID guard.
            // They depend on fleet_vehicles existing, which the CREATE TABLE earlier in this same
            // batch ensures when the table was missing. A new database and an older fleet_vehicles
            // table therefore end up with the same two columns. fleet_logs carries its own ded_*
            // deduction columns, alongside bearer and deduction_code, matching the ones added to
            // pro_transaction_costs. fleet_assignments records odometer and condition both going
            // out and coming back in, on a single row per assignment.
            TrySql(conn, @"
IF OBJECT_ID(N'fleet_vehicles') IS NULL
    CREATE TABLE fleet_vehicles (
        code NVARCHAR(30) NOT NULL, plate_no NVARCHAR(30) NULL, vehicle_type NVARCHAR(12) NULL, make NVARCHAR(60) NULL, model NVARCHAR(60) NULL, model_year INT NULL,
        capacity INT NULL, ownership NVARCHAR(10) NULL, lessor NVARCHAR(150) NULL, monthly_rent DECIMAL(18,2) NULL,
        registration_expiry DATE NULL, insurance_expiry DATE NULL, insurer NVARCHAR(150) NULL, status NVARCHAR(12) NULL,
        project_code NVARCHAR(20) NULL, driver_emp NVARCHAR(20) NULL, odometer INT NULL, next_service_km INT NULL, next_service_date DATE NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'fleet_logs') IS NULL
    CREATE TABLE fleet_logs (
        code NVARCHAR(30) NOT NULL, vehicle_code NVARCHAR(30) NULL, log_type NVARCHAR(12) NULL, log_date DATE NULL, odometer INT NULL,
        liters DECIMAL(18,2) NULL, amount DECIMAL(18,2) NULL, description NVARCHAR(500) NULL, emp_code NVARCHAR(20) NULL, project_code NVARCHAR(20) NULL,
        ref_no NVARCHAR(60) NULL, bearer NVARCHAR(10) NULL, ded_status NVARCHAR(10) NULL, ded_month DATE NULL, deduction_code NVARCHAR(30) NULL,
        ded_by NVARCHAR(100) NULL, ded_date DATE NULL, ded_note NVARCHAR(300) NULL, result NVARCHAR(12) NULL, entered_by NVARCHAR(100) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF COL_LENGTH('fleet_vehicles', 'service_interval_km') IS NULL ALTER TABLE fleet_vehicles ADD service_interval_km INT NULL;
IF COL_LENGTH('fleet_vehicles', 'service_interval_months') IS NULL ALTER TABLE fleet_vehicles ADD service_interval_months INT NULL;
IF OBJECT_ID(N'fleet_drivers') IS NULL
    CREATE TABLE fleet_drivers (
        code NVARCHAR(30) NOT NULL, emp_code NVARCHAR(20) NULL, license_no NVARCHAR(40) NULL, license_class NVARCHAR(40) NULL, license_expiry DATE NULL,
        status NVARCHAR(12) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'fleet_assignments') IS NULL
    CREATE TABLE fleet_assignments (
        code NVARCHAR(30) NOT NULL, vehicle_code NVARCHAR(30) NULL, project_code NVARCHAR(20) NULL, driver_emp NVARCHAR(20) NULL,
        from_date DATE NULL, to_date DATE NULL, odo_out INT NULL, odo_in INT NULL, cond_out NVARCHAR(300) NULL, cond_in NVARCHAR(300) NULL,
        purpose NVARCHAR(300) NULL, status NVARCHAR(10) NULL, done_by NVARCHAR(100) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);");

            // The camp_allocations ALTER adds twelve columns in one statement but checks only that
            // from_alloc is missing. If from_alloc already exists, none of the other eleven are
            // added, so the twelve are treated as one unit. Like the fleet ALTERs, these two
            // COL_LENGTH checks rely on the CREATE TABLE statements earlier in this batch.
            // camp_inspections.score is DECIMAL(5,1), so it holds values up to 9999.9 with one
            // decimal. camp_inspection_lines.result allows six characters, and its ticket_code
            // links a failed line to a camp_tickets row without a foreign key.
            TrySql(conn, @"
IF OBJECT_ID(N'camp_sites') IS NULL
    CREATE TABLE camp_sites (
        code NVARCHAR(30) NOT NULL, name NVARCHAR(150) NULL, site_type NVARCHAR(12) NULL, location NVARCHAR(200) NULL, project_code NVARCHAR(20) NULL,
        manager_emp NVARCHAR(20) NULL, is_active BIT DEFAULT 1, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'camp_rooms') IS NULL
    CREATE TABLE camp_rooms (
        code NVARCHAR(30) NOT NULL, site_code NVARCHAR(30) NULL, room_no NVARCHAR(30) NULL, block NVARCHAR(60) NULL, floor_no NVARCHAR(20) NULL,
        beds INT NULL, category NVARCHAR(20) NULL, status NVARCHAR(12) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'camp_allocations') IS NULL
    CREATE TABLE camp_allocations (
        code NVARCHAR(30) NOT NULL, site_code NVARCHAR(30) NULL, room_code NVARCHAR(30) NULL, bed_no INT NULL, emp_code NVARCHAR(20) NULL,
        check_in DATE NULL, check_out DATE NULL, status NVARCHAR(10) NULL, notes NVARCHAR(500) NULL, done_by NVARCHAR(100) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'camp_tickets') IS NULL
    CREATE TABLE camp_tickets (
        code NVARCHAR(30) NOT NULL, site_code NVARCHAR(30) NULL, room_code NVARCHAR(30) NULL, kind NVARCHAR(12) NULL, category NVARCHAR(30) NULL,
        description NVARCHAR(1000) NULL, priority NVARCHAR(10) NULL, status NVARCHAR(12) NULL, reported_date DATE NULL, reported_by NVARCHAR(100) NULL,
        closed_date DATE NULL, closed_by NVARCHAR(100) NULL, cost DECIMAL(18,2) NULL, result NVARCHAR(10) NULL, action_taken NVARCHAR(1000) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF COL_LENGTH('camp_allocations', 'from_alloc') IS NULL ALTER TABLE camp_allocations ADD from_alloc NVARCHAR(30) NULL, move_reason NVARCHAR(200) NULL,
    keys_returned BIT NULL, room_condition NVARCHAR(12) NULL, damage_desc NVARCHAR(300) NULL, damage_amount DECIMAL(18,2) NULL,
    ded_status NVARCHAR(10) NULL, ded_month DATE NULL, deduction_code NVARCHAR(30) NULL, ded_by NVARCHAR(100) NULL, ded_date DATE NULL, ded_note NVARCHAR(300) NULL;
IF COL_LENGTH('camp_sites', 'inspection_days') IS NULL ALTER TABLE camp_sites ADD inspection_days INT NULL;
IF OBJECT_ID(N'camp_inspection_items') IS NULL
    CREATE TABLE camp_inspection_items (
        code NVARCHAR(30) NOT NULL, name_ar NVARCHAR(150) NULL, name_en NVARCHAR(150) NULL, category NVARCHAR(30) NULL, sort_order INT NULL, is_active BIT DEFAULT 1,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'camp_inspections') IS NULL
    CREATE TABLE camp_inspections (
        code NVARCHAR(30) NOT NULL, site_code NVARCHAR(30) NULL, room_code NVARCHAR(30) NULL, insp_date DATE NULL, inspector NVARCHAR(100) NULL,
        total_items INT NULL, passed INT NULL, failed INT NULL, score DECIMAL(5,1) NULL, result NVARCHAR(10) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'camp_inspection_lines') IS NULL
    CREATE TABLE camp_inspection_lines (
        code NVARCHAR(40) NOT NULL, insp_code NVARCHAR(30) NULL, item_code NVARCHAR(30) NULL, item_name NVARCHAR(150) NULL, result NVARCHAR(6) NULL,
        remark NVARCHAR(300) NULL, ticket_code NVARCHAR(30) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);");
        }

    }
}
