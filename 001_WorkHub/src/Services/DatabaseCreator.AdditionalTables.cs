/*
 * Creates the tables for construction pricing, management alerts, engineer evaluations, attendance
 * liveness settings and remarks, project cost control and project attachments. Each method
 * receives a SqlConnection and hands ExecuteNonQuery one T-SQL batch that creates a single table
 * and its nonclustered indexes, but only when no user table of that name exists yet. The pricing
 * categories method is the exception: it passes a table description and twelve seed rows to
 * CreateSimpleLookupTable. Links between tables, such as quote_code to pricing_header.code, are
 * plain code columns with no declared foreign key, so the order of the batches shown here does not
 * matter to SQL Server.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        #region جداول الدعم الترويسي الجديدة

        #region الفئات السعرية
        /// <summary>
        /// Builds the pricing category lookup through the shared lookup helper rather than raw SQL,
        /// so the column layout of pricing_categories depends on CreateSimpleLookupTable and not on
        /// this method.
        /// </summary>
        private void CreatePricingCategoriesTable(SqlConnection conn)
        {
            // Arguments are the table name, the "prc_cat" value and a default color, passed as
            // written, then twelve seed tuples PC-0001 to PC-0012. Each tuple holds a code, an
            // Arabic name, an English name and a hex color. The codes here are the values that
            // pricing_materials.category_code and pricing_boq.category_code are meant to carry.
            CreateSimpleLookupTable(conn, "pricing_categories", "prc_cat", "#8B5CF6",
            [
                ("PC-0001", "الأعمال التمهيدية", "Preliminaries", "#94A3B8"),
                ("PC-0002", "الأعمال الترابية", "Earthworks", "#A16207"),
                ("PC-0003", "الخرسانة والهيكل", "Concrete", "#64748B"),
                ("PC-0004", "المباني والبلاستر", "Masonry", "#F59E0B"),
                ("PC-0005", "العزل", "Insulation", "#06B6D4"),
                ("PC-0006", "التشطيبات", "Finishes", "#EC4899"),
                ("PC-0007", "الأبواب والنوافذ", "Doors & Windows", "#8B5CF6"),
                ("PC-0008", "الكهرباء", "Electrical", "#EAB308"),
                ("PC-0009", "السباكة", "Plumbing", "#3B82F6"),
                ("PC-0010", "التكييف", "HVAC", "#14B8A6"),
                ("PC-0011", "الأعمال الخارجية", "External Works", "#22C55E"),
                ("PC-0012", "أعمال خاصة والتسليم", "Special & Handover", "#0EA5E9"),
            ]);
        }
        #endregion

        #region أصناف المواد
        /// <summary>
        /// Adds the material price list. Each row gives a unit price for one material, linked by
        /// code to a category and a measurement unit.
        /// </summary>
        private void CreatePricingMaterialsTable(SqlConnection conn)
        {
            // The guard queries sysobjects with xtype 'U', which matches only user tables, so the
            // batch creates the table once and does nothing on later runs. Because the CREATE
            // INDEX statements sit inside the same BEGIN...END, the indexes are also built only on
            // first creation. Columns added to this CREATE TABLE later will not reach databases
            // that already have the table. waste_pct is a fraction: DECIMAL(6,4) holds 0.03 for
            // 3%, and its largest value is 99.9999.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='pricing_materials' AND xtype='U')
BEGIN
    CREATE TABLE pricing_materials (
        code                NVARCHAR(20)    NOT NULL,       -- MAT-0001
        category_code       NVARCHAR(20)    NULL,           -- FK pricing_categories
        material_desc       NVARCHAR(500)   NULL,
        unit_code           NVARCHAR(20)    NULL,           -- FK measurement_units
        unit_price          DECIMAL(18,4)   DEFAULT 0,
        supplier            NVARCHAR(200)   NULL,
        price_date          DATE            NULL,
        lead_time_days      INT             DEFAULT 0,
        waste_pct           DECIMAL(6,4)    DEFAULT 0,      -- نسبة الهدر (0.03 = 3%)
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

    CREATE NONCLUSTERED INDEX IX_pmat_cat     ON pricing_materials(category_code)
    CREATE NONCLUSTERED INDEX IX_pmat_company ON pricing_materials(company_id)
END";
            // The batch is run as given on the supplied connection. Any SQL error here surfaces
            // through ExecuteNonQuery.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #region أجر العمالة والمهن
        /// <summary>
        /// Adds the labor rate table, one row per job title and specialty, with a monthly cost and
        /// the work pattern used to spread it over days and hours.
        /// </summary>
        private void CreatePricingLaborTable(SqlConnection conn)
        {
            // work_days defaults to 26 and day_hours to 8. daily_cost and hourly_cost are ordinary
            // stored columns defaulting to 0, not SQL computed columns. Whatever writes a row must
            // set them itself and keep them in step with monthly_cost, work_days and day_hours. As
            // with the other tables, the indexes are created only together with the table.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='pricing_labor' AND xtype='U')
BEGIN
    CREATE TABLE pricing_labor (
        code                NVARCHAR(20)    NOT NULL,       -- LAB-0001
        job_title           NVARCHAR(200)   NULL,           -- المسمى
        specialty           NVARCHAR(150)   NULL,           -- التخصص
        monthly_cost        DECIMAL(18,2)   DEFAULT 0,
        work_days           INT             DEFAULT 26,
        day_hours           DECIMAL(5,2)    DEFAULT 8,
        daily_cost          DECIMAL(18,4)   DEFAULT 0,      -- محسوب
        hourly_cost         DECIMAL(18,4)   DEFAULT 0,      -- محسوب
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

    CREATE NONCLUSTERED INDEX IX_plab_company ON pricing_labor(company_id)
END";
            // Sends the labor table batch. A second call finds the table through sysobjects and
            // changes nothing.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #region رأس عرض التسعير
        /// <summary>
        /// Adds the quote header, which holds the pricing inputs for a quote (area, duration,
        /// overhead, risk and profit rates) next to the stored cost and price results.
        /// </summary>
        private void CreatePricingHeaderTable(SqlConnection conn)
        {
            // project_code is nullable so a quote can exist before it is tied to a project. The
            // three rates admin_pct, risk_pct and profit_pct are fractions in DECIMAL(6,4).
            // direct_cost, indirect_cost, total_cost, bid_price and the per-square-metre figures
            // are stored values with no formula in the table. quote_status starts as 'Draft', and
            // the comment lists the statuses used. The trailing COL_LENGTH block lies outside
            // BEGIN...END, so it runs on every call. It adds is_manual_cost only to an older
            // pricing_header that lacks it. On a fresh table the column already exists, COL_LENGTH
            // returns its length and the ALTER is skipped.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='pricing_header' AND xtype='U')
BEGIN
    CREATE TABLE pricing_header (
        code                NVARCHAR(20)    NOT NULL,       -- PRC-0001
        project_code        NVARCHAR(20)    NULL,           -- قد يكون عرض سعر قبل ترسية المشروع
        quote_name          NVARCHAR(300)   NULL,
        client_name         NVARCHAR(200)   NULL,
        area_sqm            DECIMAL(18,2)   DEFAULT 0,      -- المساحة
        duration_months     INT             DEFAULT 0,
        finish_level        NVARCHAR(100)   NULL,           -- مستوى التشطيب
        quote_date          DATE            NULL,
        admin_pct           DECIMAL(6,4)    DEFAULT 0,      -- نسبة المصاريف الإدارية
        risk_pct            DECIMAL(6,4)    DEFAULT 0,      -- نسبة الاحتياطي والمخاطر
        profit_pct          DECIMAL(6,4)    DEFAULT 0,      -- نسبة الربح المستهدفة
        direct_cost         DECIMAL(18,2)   DEFAULT 0,      -- محسوب من BOQ
        indirect_cost       DECIMAL(18,2)   DEFAULT 0,      -- محسوب من المصاريف
        admin_cost          DECIMAL(18,2)   DEFAULT 0,
        risk_cost           DECIMAL(18,2)   DEFAULT 0,
        total_cost          DECIMAL(18,2)   DEFAULT 0,
        bid_price           DECIMAL(18,2)   DEFAULT 0,      -- سعر العطاء
        expected_profit     DECIMAL(18,2)   DEFAULT 0,
        profit_margin       DECIMAL(9,4)    DEFAULT 0,
        cost_per_sqm        DECIMAL(18,4)   DEFAULT 0,
        price_per_sqm       DECIMAL(18,4)   DEFAULT 0,
        quote_status        NVARCHAR(20)    DEFAULT N'Draft', -- Draft/Submitted/Won/Lost
        notes               NVARCHAR(1000)  NULL,
        is_manual_cost      BIT             DEFAULT 0, -- 1 = التكلفة مكتوبة يدوياً مش مسحوبة من بنود الكميات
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

    CREATE NONCLUSTERED INDEX IX_phdr_project ON pricing_header(project_code)
    CREATE NONCLUSTERED INDEX IX_phdr_company ON pricing_header(company_id)
END

-- ✅ ترقية القواعد القديمة
IF COL_LENGTH('pricing_header','is_manual_cost') IS NULL
    ALTER TABLE pricing_header ADD is_manual_cost BIT DEFAULT 0;";
            // One batch holds both the create-if-missing and the column upgrade. Running it again
            // keeps the table and its data unchanged.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #region بنود جدول الكميات (BOQ)
        /// <summary>
        /// Adds the bill-of-quantities lines. Each line belongs to one quote through quote_code and
        /// splits the unit cost into material, labor, equipment and subcontract rates.
        /// </summary>
        private void CreatePricingBoqTable(SqlConnection conn)
        {
            // quote_code is NOT NULL, so a line cannot be saved without naming its quote. The DDL
            // does not check that the named quote exists. Rates are DECIMAL(18,4), quantity is
            // DECIMAL(18,3) and the cost and total columns are DECIMAL(18,2), so any product
            // stored there keeps two decimals. For example, 12.345 × 10.1234 = 124.973373 is held
            // as 124.97. item_status defaults to 'Priced'. IX_boq_quote supports loading every
            // line of one quote.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='pricing_boq' AND xtype='U')
BEGIN
    CREATE TABLE pricing_boq (
        code                NVARCHAR(20)    NOT NULL,       -- BOQ-0001
        quote_code          NVARCHAR(20)    NOT NULL,       -- FK pricing_header.code
        wbs                 NVARCHAR(30)    NULL,
        item_code           NVARCHAR(30)    NULL,
        category_code       NVARCHAR(20)    NULL,           -- FK pricing_categories
        item_desc           NVARCHAR(500)   NULL,
        unit_code           NVARCHAR(20)    NULL,           -- FK measurement_units
        quantity            DECIMAL(18,3)   DEFAULT 0,
        material_rate       DECIMAL(18,4)   DEFAULT 0,      -- مواد/وحدة
        labor_rate          DECIMAL(18,4)   DEFAULT 0,      -- عمالة/وحدة
        equipment_rate      DECIMAL(18,4)   DEFAULT 0,      -- معدات/وحدة
        subcontract_rate    DECIMAL(18,4)   DEFAULT 0,      -- مقاول باطن/وحدة
        waste_pct           DECIMAL(6,4)    DEFAULT 0,
        material_cost       DECIMAL(18,2)   DEFAULT 0,      -- محسوب
        labor_cost          DECIMAL(18,2)   DEFAULT 0,
        equipment_cost      DECIMAL(18,2)   DEFAULT 0,
        subcontract_cost    DECIMAL(18,2)   DEFAULT 0,
        direct_cost         DECIMAL(18,2)   DEFAULT 0,      -- إجمالي التكلفة المباشرة للبند
        unit_price          DECIMAL(18,4)   DEFAULT 0,      -- سعر البيع للوحدة
        total_price         DECIMAL(18,2)   DEFAULT 0,      -- إجمالي سعر البيع
        item_status         NVARCHAR(20)    DEFAULT N'Priced', -- Priced/Pending/NeedQuote/NA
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

    CREATE NONCLUSTERED INDEX IX_boq_quote   ON pricing_boq(quote_code)
    CREATE NONCLUSTERED INDEX IX_boq_company ON pricing_boq(company_id)
END";
            // Creates pricing_boq and its two indexes on first run only.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #region التكاليف غير المباشرة لعرض التسعير
        /// <summary>
        /// Adds the indirect cost lines of a quote, such as monthly site overheads or lump sums,
        /// linked to pricing_header by quote_code.
        /// </summary>
        private void CreatePricingIndirectCostsTable(SqlConnection conn)
        {
            // basis records how the charge is applied, per the column comment. qty_months and
            // unit_price are inputs, and total_amount is stored with a default of 0 rather than
            // computed by SQL Server, so the writer has to fill it. IX_pic_quote serves reading
            // all indirect lines of one quote, in the same way IX_boq_quote does for BOQ lines.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='pricing_indirect_costs' AND xtype='U')
BEGIN
    CREATE TABLE pricing_indirect_costs (
        code                NVARCHAR(20)    NOT NULL,       -- IC-0001
        quote_code          NVARCHAR(20)    NOT NULL,       -- FK pricing_header.code
        item_desc           NVARCHAR(500)   NULL,
        basis               NVARCHAR(50)    NULL,           -- أساس التحميل (شهري/مقطوعية/نسبة)
        qty_months          DECIMAL(18,3)   DEFAULT 0,
        unit_price          DECIMAL(18,4)   DEFAULT 0,
        total_amount        DECIMAL(18,2)   DEFAULT 0,      -- محسوب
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

    CREATE NONCLUSTERED INDEX IX_pic_quote   ON pricing_indirect_costs(quote_code)
    CREATE NONCLUSTERED INDEX IX_pic_company ON pricing_indirect_costs(company_id)
END";
            // Sends the indirect cost batch, which is skipped once the table exists.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #region تنبيهات الإدارة
        /// <summary>
        /// Adds the management alert log. Each alert is tied to a project, has a type, priority,
        /// owner and due date, and moves through a status.
        /// </summary>
        private void CreateExecAlertsTable(SqlConnection conn)
        {
            // alert_status starts as 'Open'. It has its own index, IX_alrt_status, so filtering on
            // open or closed alerts does not need a full scan. is_auto defaults to 0 and marks
            // alerts the system generated itself. priority_code refers by value to
            // task_priorities. responsible is a 20-character code column, not a free name.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='exec_alerts' AND xtype='U')
BEGIN
    CREATE TABLE exec_alerts (
        code                NVARCHAR(20)    NOT NULL,       -- AL-0001
        alert_date          DATE            NULL,
        project_code        NVARCHAR(20)    NULL,
        alert_type          NVARCHAR(30)    NULL,           -- مالي/زمني/تحصيل/توريد/جودة/سلامة
        description         NVARCHAR(2000)  NULL,
        priority_code       NVARCHAR(20)    NULL,           -- FK task_priorities
        responsible         NVARCHAR(20)    NULL,
        required_action     NVARCHAR(1000)  NULL,
        due_date            DATE            NULL,
        close_date          DATE            NULL,
        alert_status        NVARCHAR(20)    DEFAULT N'Open', -- Open/InProgress/Closed
        is_auto             BIT             DEFAULT 0,      -- تنبيه مُولَّد تلقائياً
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

    CREATE NONCLUSTERED INDEX IX_alrt_project ON exec_alerts(project_code)
    CREATE NONCLUSTERED INDEX IX_alrt_status  ON exec_alerts(alert_status)
    CREATE NONCLUSTERED INDEX IX_alrt_company ON exec_alerts(company_id)
END";
            // Runs the alerts batch. Its three indexes exist only if this call created the table.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #region تقييم المهندسين
        /// <summary>
        /// Adds periodic engineer evaluations. Each row gives one employee seven scores, each with
        /// its own weight, for one year and month.
        /// </summary>
        private void CreateEngineerEvaluationsTable(SqlConnection conn)
        {
            // The default weights 25, 20, 15, 10, 10, 10 and 10 add up to 100, so a weighted sum
            // divided by 100 stays on the same scale as the scores. final_score and rating are
            // stored columns that start at 0 and NULL, so the code that saves a row has to compute
            // them. The IX_eeval_period index on (eval_year, eval_month) also serves queries on
            // eval_year alone, because that is its leading column.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='engineer_evaluations' AND xtype='U')
BEGIN
    CREATE TABLE engineer_evaluations (
        code                NVARCHAR(20)    NOT NULL,       -- EE-0001
        emp_code            NVARCHAR(20)    NOT NULL,       -- FK employees
        eval_year           INT             DEFAULT 0,
        eval_month          INT             DEFAULT 0,
        projects_count      INT             DEFAULT 0,
        schedule_score      DECIMAL(6,2)    DEFAULT 0,      -- الالتزام الزمني
        cost_score          DECIMAL(6,2)    DEFAULT 0,      -- التحكم بالتكلفة
        quality_score       DECIMAL(6,2)    DEFAULT 0,
        safety_score        DECIMAL(6,2)    DEFAULT 0,
        reporting_score     DECIMAL(6,2)    DEFAULT 0,      -- التقارير
        problem_score       DECIMAL(6,2)    DEFAULT 0,      -- حل المشكلات
        collection_score    DECIMAL(6,2)    DEFAULT 0,      -- التحصيل/الدعم
        schedule_weight     DECIMAL(6,2)    DEFAULT 25,
        cost_weight         DECIMAL(6,2)    DEFAULT 20,
        quality_weight      DECIMAL(6,2)    DEFAULT 15,
        safety_weight       DECIMAL(6,2)    DEFAULT 10,
        reporting_weight    DECIMAL(6,2)    DEFAULT 10,
        problem_weight      DECIMAL(6,2)    DEFAULT 10,
        collection_weight   DECIMAL(6,2)    DEFAULT 10,
        final_score         DECIMAL(6,2)    DEFAULT 0,      -- محسوب
        rating              NVARCHAR(30)    NULL,           -- محسوب من الدرجة
        delayed_projects    INT             DEFAULT 0,
        open_issues         INT             DEFAULT 0,
        mgmt_decision       NVARCHAR(500)   NULL,
        notes               NVARCHAR(1000)  NULL,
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

    CREATE NONCLUSTERED INDEX IX_eeval_emp     ON engineer_evaluations(emp_code)
    CREATE NONCLUSTERED INDEX IX_eeval_period  ON engineer_evaluations(eval_year, eval_month)
    CREATE NONCLUSTERED INDEX IX_eeval_company ON engineer_evaluations(company_id)
END";
            // Creates engineer_evaluations with its employee, period and company indexes on first
            // run.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #endregion

        #region إعدادات فحص الهوية الحسية للحضور

        /// <summary>
        /// Adds the settings table for attendance liveness checks. It holds on/off switches and
        /// minute thresholds, and unlike the other tables it has no code column.
        /// </summary>
        private void CreateAttendanceLivenessSettingsTable(SqlConnection conn)
        {
            // Rows are told apart only by Id and company_id, and company_id is indexed for that
            // lookup. is_enabled defaults to 0, so a row inserted with defaults leaves the feature
            // off while rules A, B and C default to on. The timing columns are in minutes. With
            // the defaults, four random checks per shift at least 90 minutes apart need a span of
            // at least 270 minutes between the first and the last. require_manager_approval
            // defaults to 1, which the column comment ties to no automatic deduction.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='attendance_liveness_settings' AND xtype='U')
BEGIN
    CREATE TABLE attendance_liveness_settings (
        is_enabled                      BIT             DEFAULT 0,   -- المفتاح العام
        rule_still_enabled              BIT             DEFAULT 1,   -- قاعدة أ: السكون
        rule_still_minutes              INT             DEFAULT 10,
        rule_outside_enabled            BIT             DEFAULT 1,   -- قاعدة ب: خارج النطاق
        rule_outside_minutes            INT             DEFAULT 30,
        rule_heartbeat_enabled          BIT             DEFAULT 1,   -- قاعدة ج: انقطاع النبضة
        heartbeat_minutes               INT             DEFAULT 5,
        gap_threshold_android_minutes   INT             DEFAULT 15,
        gap_threshold_ios_minutes       INT             DEFAULT 30,
        max_checks_per_shift            INT             DEFAULT 4,   -- سقف الفحوص العشوائية
        min_gap_between_checks_minutes  INT             DEFAULT 90,
        alert_count                     INT             DEFAULT 3,   -- عدد التنبيهات
        alert_interval_minutes          INT             DEFAULT 2,
        response_grace_minutes          INT             DEFAULT 15,  -- مهلة الرد قبل تسجيل فجوة
        skip_if_device_used_minutes     INT             DEFAULT 5,   -- الإلغاء الذكي
        daily_grace_minutes             INT             DEFAULT 0,
        require_manager_approval        BIT             DEFAULT 1,   -- لا خصم تلقائي
        notes                           NVARCHAR(500)   NULL,
        is_deleted                      BIT             DEFAULT 0,
        company_id                      INT             NULL,
        created_by                      INT             NULL,
        created_date                    DATETIME        DEFAULT GETDATE(),
        modified_by                     INT             NULL,
        modified_date                   DATETIME        NULL,
        Iding                           INT             NULL,
        pc_nm                           NVARCHAR(35)    NULL,
        Id                              INT             NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )

    CREATE NONCLUSTERED INDEX IX_alset_company ON attendance_liveness_settings(company_id)
END";
            // Sends the liveness settings batch. A table that already exists is left as it is,
            // including its defaults.
            ExecuteNonQuery(conn, sQry);
        }

        #endregion

        #region التدفق النقدي
        /// <summary>
        /// Adds the monthly cash flow table, with planned and actual income and expense, opening
        /// and closing balances, and the cash gap per project or for the whole company.
        /// </summary>
        private void CreateCostCashflowTable(SqlConnection conn)
        {
            // A NULL project_code marks a company-level row, per the column comment. period_year
            // and period_month default to 0, so a row saved without them carries period 0/0 rather
            // than failing. All figures are stored DECIMAL(18,2) values with no formula linking
            // opening_balance, actual_net and closing_balance, so the writer keeps them
            // consistent. cf_status defaults to 'Good'.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='cost_cashflow' AND xtype='U')
BEGIN
    CREATE TABLE cost_cashflow (
        code                NVARCHAR(20)    NOT NULL,       -- CF-0001
        project_code        NVARCHAR(20)    NULL,           -- فارغ = على مستوى الشركة
        period_year         INT             DEFAULT 0,
        period_month        INT             DEFAULT 0,
        opening_balance     DECIMAL(18,2)   DEFAULT 0,      -- رصيد أول المدة
        planned_income      DECIMAL(18,2)   DEFAULT 0,
        actual_income       DECIMAL(18,2)   DEFAULT 0,
        planned_expense     DECIMAL(18,2)   DEFAULT 0,
        actual_expense      DECIMAL(18,2)   DEFAULT 0,
        planned_net         DECIMAL(18,2)   DEFAULT 0,
        actual_net          DECIMAL(18,2)   DEFAULT 0,
        closing_balance     DECIMAL(18,2)   DEFAULT 0,      -- رصيد آخر المدة
        cash_gap            DECIMAL(18,2)   DEFAULT 0,      -- الفجوة النقدية
        support_needed      DECIMAL(18,2)   DEFAULT 0,      -- الدعم المطلوب
        cf_status           NVARCHAR(20)    DEFAULT N'Good', -- Good/Watch/Risk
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

    CREATE NONCLUSTERED INDEX IX_cf_project ON cost_cashflow(project_code)
    CREATE NONCLUSTERED INDEX IX_cf_period  ON cost_cashflow(period_year, period_month)
    CREATE NONCLUSTERED INDEX IX_cf_company ON cost_cashflow(company_id)
END";
            // Creates cost_cashflow and its project, period and company indexes on first run.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #region التزامات التوريد (PO deferred costs)
        /// <summary>
        /// Adds purchase order commitments for a project. Each one tracks its committed, received,
        /// invoiced and remaining amounts and its expected and actual delivery dates.
        /// </summary>
        private void CreateCostCommitmentsTable(SqlConnection conn)
        {
            // project_code is NOT NULL here, unlike in cost_cashflow. remaining_amount and
            // delay_days are stored and default to 0, so they change only when the writing code
            // sets them; they are not derived from the amount and date columns. po_status starts
            // as 'Open' and is indexed for status filtering. The default code example and the
            // column name po_number are separate fields: code is the record key pattern, and
            // po_number is the order's own number.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='cost_commitments' AND xtype='U')
BEGIN
    CREATE TABLE cost_commitments (
        code                NVARCHAR(20)    NOT NULL,       -- PO-0001
        po_number           NVARCHAR(50)    NULL,           -- رقم أمر الشراء
        po_date             DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        cost_code           NVARCHAR(30)    NULL,
        category_code       NVARCHAR(20)    NULL,
        supplier            NVARCHAR(200)   NULL,
        item_desc           NVARCHAR(500)   NULL,
        committed_amount    DECIMAL(18,2)   DEFAULT 0,      -- قيمة الالتزام
        received_amount     DECIMAL(18,2)   DEFAULT 0,      -- المستلم
        invoiced_amount     DECIMAL(18,2)   DEFAULT 0,      -- المفوتر
        remaining_amount    DECIMAL(18,2)   DEFAULT 0,      -- المتبقي
        expected_date       DATE            NULL,           -- تاريخ التوريد المتوقع
        delivery_date       DATE            NULL,           -- تاريخ التوريد الفعلي
        delay_days          INT             DEFAULT 0,
        po_status           NVARCHAR(20)    DEFAULT N'Open', -- Open/Partial/Closed/Cancelled
        notes               NVARCHAR(1000)  NULL,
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

    CREATE NONCLUSTERED INDEX IX_ccom_project ON cost_commitments(project_code)
    CREATE NONCLUSTERED INDEX IX_ccom_status  ON cost_commitments(po_status)
    CREATE NONCLUSTERED INDEX IX_ccom_company ON cost_commitments(company_id)
END";
            // Runs the commitments batch. It is skipped when cost_commitments exists.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #region أوامر التغيير (VO)
        /// <summary>
        /// Adds variation orders for a project, recording the value, the cost impact and the time
        /// impact in days, along with an approval status.
        /// </summary>
        private void CreateVariationOrdersTable(SqlConnection conn)
        {
            // vo_status starts as 'Draft'. approval_date is nullable and is not tied to the status
            // by any constraint. cost_impact and time_impact_days default to 0, so a variation
            // with no stated impact reads as zero rather than unknown.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='cost_variation_orders' AND xtype='U')
BEGIN
    CREATE TABLE cost_variation_orders (
        code                NVARCHAR(20)    NOT NULL,       -- VO-0001
        vo_number           NVARCHAR(50)    NULL,
        vo_date             DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        description         NVARCHAR(2000)  NULL,
        client_name         NVARCHAR(200)   NULL,
        vo_amount           DECIMAL(18,2)   DEFAULT 0,
        cost_impact         DECIMAL(18,2)   DEFAULT 0,      -- أثر التكلفة
        time_impact_days    INT             DEFAULT 0,      -- أثر المدة
        vo_status           NVARCHAR(20)    DEFAULT N'Draft', -- Draft/Submitted/Approved/Rejected
        approval_date       DATE            NULL,
        notes               NVARCHAR(1000)  NULL,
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

    CREATE NONCLUSTERED INDEX IX_vo_project ON cost_variation_orders(project_code)
    CREATE NONCLUSTERED INDEX IX_vo_company ON cost_variation_orders(company_id)
END";
            // Creates cost_variation_orders with its project and company indexes on first run.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #region التكاليف الفعلية
        /// <summary>
        /// Adds actual cost entries. Each entry is one amount charged to a project, with a date,
        /// cost code, category, payee and reference number.
        /// </summary>
        private void CreateCostActualsTable(SqlConnection conn)
        {
            // payment_status defaults to 'Recorded'. IX_cact_date serves date-range reads, and
            // IX_cact_project serves per-project totals. supplier_employee is a free-text field of
            // up to 200 characters, not a code column, so it cannot be matched to another table by
            // key.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='cost_actuals' AND xtype='U')
BEGIN
    CREATE TABLE cost_actuals (
        code                NVARCHAR(20)    NOT NULL,       -- CA-0001
        entry_date          DATE            NULL,
        project_code        NVARCHAR(20)    NOT NULL,
        cost_code           NVARCHAR(30)    NULL,
        category_code       NVARCHAR(20)    NULL,
        supplier_employee   NVARCHAR(200)   NULL,           -- المورد/الموظف
        amount              DECIMAL(18,2)   DEFAULT 0,
        reference_no        NVARCHAR(100)   NULL,           -- المرجع (فاتورة/سند)
        payment_status      NVARCHAR(20)    DEFAULT N'Recorded', -- Recorded/Paid
        notes               NVARCHAR(1000)  NULL,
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

    CREATE NONCLUSTERED INDEX IX_cact_project ON cost_actuals(project_code)
    CREATE NONCLUSTERED INDEX IX_cact_date    ON cost_actuals(entry_date)
    CREATE NONCLUSTERED INDEX IX_cact_company ON cost_actuals(company_id)
END";
            // Sends the actuals batch. On a database that already has cost_actuals, nothing is
            // created or altered.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #region مرفقات المشاريع (عروض أسعار، إيصالات، صور ميدانية)
        /// <summary>
        /// Adds file attachments that can belong to records of several kinds. The pair entity_kind
        /// and entity_code identifies the owning record.
        /// </summary>
        private void CreateProjectAttachmentsTable(SqlConnection conn)
        {
            // One table serves several owners: entity_kind names the kind of record, as listed in
            // the column comment, and entity_code holds that record's code. No single foreign key
            // could cover this, and none is declared. The composite index IX_patt_entity puts kind
            // first, so it serves "all attachments of this record" and "all attachments of this
            // kind". file_size defaults to 0.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='project_attachments' AND xtype='U')
BEGIN
    CREATE TABLE project_attachments (
        code                NVARCHAR(20)    NOT NULL,       -- ATT-0001
        entity_kind         NVARCHAR(30)    NOT NULL,       -- Quote / Receivable / Inspection / Variation
        entity_code         NVARCHAR(30)    NOT NULL,       -- كود السجل المرتبط
        file_name           NVARCHAR(300)   NULL,
        file_path           NVARCHAR(500)   NULL,
        blob_url            NVARCHAR(500)   NULL,
        file_size           BIGINT          DEFAULT 0,
        content_type        NVARCHAR(100)   NULL,
        description         NVARCHAR(500)   NULL,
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

    CREATE NONCLUSTERED INDEX IX_patt_entity  ON project_attachments(entity_kind, entity_code)
    CREATE NONCLUSTERED INDEX IX_patt_company ON project_attachments(company_id)
END";
            // Creates project_attachments and its entity and company indexes on first run.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion

        #region ملاحظات الحضور
        /// <summary>
        /// Adds one text remark per employee per month for attendance, with a flag for overridden
        /// entries.
        /// </summary>
        private void CreateAttendanceRemarksTable(SqlConnection conn)
        {
            // remark_code follows AR-YYYYMM-<emp_code>. "AR-", six digits and the second hyphen
            // take 10 characters, which leaves exactly 20 for an emp_code of up to NVARCHAR(20)
            // within NVARCHAR(30). period_year and period_month are NOT NULL here, unlike the
            // defaulted period columns elsewhere. The index on (period_year, period_month,
            // emp_code) matches a lookup of one employee in one month.
            string sQry = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='attendance_remarks' AND xtype='U')
BEGIN
    CREATE TABLE attendance_remarks (
        remark_code     NVARCHAR(30)    NOT NULL,       -- AR-YYYYMM-<emp_code>
        emp_code        NVARCHAR(20)    NOT NULL,
        period_year     INT             NOT NULL,
        period_month    INT             NOT NULL,
        remark_text     NVARCHAR(300)   NULL,
        is_overridden   BIT             DEFAULT 0,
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

    CREATE NONCLUSTERED INDEX IX_attrem_period ON attendance_remarks(period_year, period_month, emp_code)
END";
            // Sends the attendance remarks batch, which is skipped once the table exists.
            ExecuteNonQuery(conn, sQry);
        }
        #endregion
    }
}
