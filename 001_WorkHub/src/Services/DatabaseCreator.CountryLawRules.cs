/*
 * Builds and maintains the country_law_rules table, which holds leave, end-of-service,
 * resignation, sick-leave and exit-permit parameters keyed by country code and worker category.
 * CreateCountryLawRulesTable sends four SQL batches through ExecuteNonQuery in a fixed order. The
 * first creates and fully seeds the table on a fresh database. The second adds columns missing
 * from an older table. The third fills exit_permit_policy where it is empty. The fourth inserts
 * category rows an existing table lacks. Each batch checks before it acts, so the method can run
 * on every startup.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        /// <summary>
        /// Runs its four batches on the caller's connection and returns nothing. Order matters: the
        /// ALTER batch must run before the backfill and seed batches, because both reference
        /// columns it may add. Each batch is sent as its own call, which lets later statements
        /// compile against columns added by an earlier call. On a fresh database the last three
        /// batches change nothing: the create batch has already written every column, filled
        /// exit_permit_policy and inserted every category row they would add.
        /// </summary>
        private void CreateCountryLawRulesTable(SqlConnection conn)
        {
            // The whole block runs only when no user table named country_law_rules exists, so seed
            // values here never overwrite rows on later runs. The unique key on (country_code,
            // worker_category) rejects any second row for the same pair. The INSERT lists no
            // exit_permit_policy, company_id or created_by, so all 25 seeded rows start with
            // 'None', NULL and NULL. The two EXEC updates then set Qatar rows to 'Selective' and
            // Saudi rows to 'All'. Because they sit inside BEGIN…END, they run only on this first
            // creation.
            string createTableSql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='country_law_rules' AND xtype='U')
        BEGIN
            CREATE TABLE country_law_rules (
                country_code        NVARCHAR(5)   NOT NULL,
                worker_category     NVARCHAR(50)  NOT NULL DEFAULT 'Default',
                aname               NVARCHAR(150) NULL,
                ename               NVARCHAR(150) NULL,
                -- Annual Leave Rules
                leave_tier1_days    INT DEFAULT 21,
                leave_tier2_days    INT DEFAULT 30,
                leave_tier_change_years DECIMAL(5,2) DEFAULT 5.0,
                -- EOS Rules
                eos_min_years       DECIMAL(5,2) DEFAULT 1.0,
                eos_tier1_days      INT DEFAULT 21,         -- أيام/سنة الـ tier 1 (نصف شهر = 15)
                eos_tier2_days      INT DEFAULT 30,         -- أيام/سنة الـ tier 2 (شهر كامل = 30)
                eos_tier_change_years DECIMAL(5,2) DEFAULT 5.0,
                eos_base_wage       NVARCHAR(20) DEFAULT 'Basic',     -- Basic / LastWage
                eos_calc_method     NVARCHAR(30) DEFAULT 'DaysPerYear',-- DaysPerYear / Manual / SpecialFormula
                eos_max_months      DECIMAL(5,2) NULL,              -- حد أقصى للمكافأة (الكويت: 18 شهر)
                -- Resignation Modifiers (للسعودية)
                resign_min_years    DECIMAL(5,2) DEFAULT 0,
                resign_tier1_max    DECIMAL(5,2) DEFAULT 5.0,
                resign_tier1_mult   DECIMAL(7,4) DEFAULT 1.0000,    -- 0.3333 للسعودية
                resign_tier2_max    DECIMAL(5,2) DEFAULT 10.0,
                resign_tier2_mult   DECIMAL(7,4) DEFAULT 1.0000,    -- 0.6667 للسعودية
                resign_tier3_mult   DECIMAL(7,4) DEFAULT 1.0000,
                -- Exit Permit Policy
                exit_permit_policy  NVARCHAR(20) DEFAULT 'None', -- None / All / Selective
                -- Sick Leave
                sick_full_days      INT DEFAULT 30,
                sick_partial_days   INT DEFAULT 60,
                sick_partial_pct    DECIMAL(5,2) DEFAULT 75,
                sick_unpaid_days    INT DEFAULT 30,
                sick_total_days     INT DEFAULT 120,
                -- Metadata
                law_reference       NVARCHAR(200) NULL,
                source_url          NVARCHAR(500) NULL,
                notes               NVARCHAR(1000) NULL,
                is_active           BIT DEFAULT 1,
                is_deleted          BIT DEFAULT 0,
                company_id          INT,
                created_by          INT,
                created_date        DATETIME DEFAULT GETDATE(),
                modified_by         INT,
                modified_date       DATETIME,
                Iding               INT,
                pc_nm               NVARCHAR(35),
                Id                  INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                CONSTRAINT uq_country_law UNIQUE (country_code, worker_category)
            );

            -- ✅ seed default rules لـ 7 دول
            INSERT INTO country_law_rules
                (country_code, worker_category, aname, ename,
                 leave_tier1_days, leave_tier2_days, leave_tier_change_years,
                 eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
                 eos_base_wage, eos_calc_method,
                 resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
                 law_reference) VALUES
            ('QA','Default', N'قطر — قانون العمل', N'Qatar Labor Law',
             21, 28, 5.0,  1.0, 21, 21, 5.0, 'Basic', 'DaysPerYear',
             0, 5, 1.0, 10, 1.0, 1.0,
             'Qatar Labor Law Art.54 (EOS) + Art.79 (Leave)'),
            -- ✅ قطر — وافد (نفس قانون العمل العام، أغلب العمالة فى قطر وافدين)
            ('QA','Expatriate', N'قطر — وافد', N'Qatar Expatriate',
             21, 28, 5.0,  1.0, 21, 21, 5.0, 'Basic', 'DaysPerYear',
             0, 5, 1.0, 10, 1.0, 1.0,
             'Qatar Labor Law Art.54 (EOS) + Art.79 (Leave)'),

            ('AE','Default', N'الإمارات — قانون 33/2021', N'UAE Labor Law',
             30, 30, 5.0,  1.0, 21, 30, 5.0, 'Basic', 'DaysPerYear',
             0, 5, 1.0, 10, 1.0, 1.0,
             'UAE Labor Law Art.51 + Art.29'),
            -- ✅ الإمارات — وافد
            ('AE','Expatriate', N'الإمارات — وافد', N'UAE Expatriate',
             30, 30, 5.0,  1.0, 21, 30, 5.0, 'Basic', 'DaysPerYear',
             0, 5, 1.0, 10, 1.0, 1.0,
             'UAE Labor Law Art.51 + Art.29'),

            -- 🇸🇦 السعودية: PrivateSaudi/PrivateNonSaudi/PrivateGCC (نظام العمل)
            --   EOS: نصف شهر (15 يوم) أول 5 سنوات + شهر كامل (30 يوم) بعد ذلك
            --   Resignation: <2y=0% / 2-5=33.33% / 5-10=66.67% / 10+=100%
            --   نفس القواعد لـ Default/PrivateSaudi/PrivateNonSaudi/PrivateGCC (تعمل entries منفصلة عشان المستخدم يقدر يخصّصها لاحقاً)
            ('SA','Default', N'السعودية — نظام العمل (افتراضي)', N'Saudi Labor Law (Default)',
             21, 30, 5.0,  1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
             2, 5, 0.3333, 10, 0.6667, 1.0,
             'Saudi Labor Law Art.84-85 + Art.109'),
            ('SA','PrivateSaudi', N'السعودية — موظف سعودي قطاع خاص', N'Saudi Private Sector Employee',
             21, 30, 5.0,  1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
             2, 5, 0.3333, 10, 0.6667, 1.0,
             'Saudi Labor Law Art.84-85'),
            ('SA','PrivateNonSaudi', N'السعودية — وافد قطاع خاص', N'Saudi Non-Saudi Private',
             21, 30, 5.0,  1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
             2, 5, 0.3333, 10, 0.6667, 1.0,
             'Saudi Labor Law Art.84-85'),
            ('SA','PrivateGCC', N'السعودية — مواطن خليجي', N'Saudi GCC National',
             21, 30, 5.0,  1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
             2, 5, 0.3333, 10, 0.6667, 1.0,
             'Saudi Labor Law Art.84-85'),

            -- العمالة المنزلية والزراعة (لوائح خاصة، مش نظام العمل العام)
            ('SA','DomesticWorker', N'السعودية — عمالة منزلية', N'Saudi Domestic Worker',
             30, 30, 2.0,  4.0, 30, 30, 999, 'LastWage', 'Manual',
             0, 0, 0, 0, 0, 0,
             'Saudi Domestic Workers Regulation'),
            ('SA','AgriculturePrivate', N'السعودية — عامل زراعي / راعي', N'Saudi Agriculture/Shepherd',
             30, 30, 2.0,  4.0, 30, 7.5, 4.0, 'LastWage', 'SpecialFormula',
             0, 0, 0, 0, 0, 0,
             'Saudi Agriculture/Shepherd Regulation'),

            -- ✅ فئات وافد إضافية (بطلب العميل) — نفس نظام العمل العام (15→30 EOS، 21→30 إجازة، تدرّج الاستقالة)
            ('SA','ExpatAgriculture', N'وافد — عامل زراعي / راعي', N'Expatriate Agriculture/Shepherd',
             21, 30, 5.0,  1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
             2, 5, 0.3333, 10, 0.6667, 1.0,
             'Saudi Labor Law Art.84-85'),
            ('SA','ExpatPersonalWorker', N'وافد — عامل شخصي', N'Expatriate Personal Worker',
             21, 30, 5.0,  1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
             2, 5, 0.3333, 10, 0.6667, 1.0,
             'Saudi Labor Law Art.84-85'),
            ('SA','PersonalWorker', N'عامل شخصي', N'Personal Worker',
             21, 30, 5.0,  1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
             2, 5, 0.3333, 10, 0.6667, 1.0,
             'Saudi Labor Law Art.84-85'),

            -- العقود المرنة / المؤقتة / الموسمية / التدريب — حساب يدوى حسب العقد
            ('SA','PartTime', N'السعودية — بدوام جزئي', N'Saudi Part-Time',
             21, 30, 5.0,  1.0, 15, 30, 5.0, 'LastWage', 'Manual',
             2, 5, 0.3333, 10, 0.6667, 1.0,
             'Saudi Labor Law — Part-Time Regulation'),
            ('SA','Temporary', N'السعودية — عامل مؤقت', N'Saudi Temporary',
             21, 30, 5.0,  0, 0, 0, 5.0, 'LastWage', 'Manual',
             0, 5, 0, 10, 0, 0,
             'Saudi Labor Law — Temporary Contract'),
            ('SA','Seasonal', N'السعودية — عامل موسمي', N'Saudi Seasonal',
             21, 30, 5.0,  0, 0, 0, 5.0, 'LastWage', 'Manual',
             0, 5, 0, 10, 0, 0,
             'Saudi Labor Law — Seasonal Contract'),
            ('SA','FlexibleHourly', N'السعودية — عامل مرن (بالساعة)', N'Saudi Flexible Hourly',
             0, 0, 5.0,  0, 0, 0, 5.0, 'LastWage', 'Manual',
             0, 5, 0, 10, 0, 0,
             'Saudi Labor Law — Flexible Work Regulation'),
            ('SA','Trainee', N'السعودية — متدرب', N'Saudi Trainee',
             0, 0, 5.0,  0, 0, 0, 5.0, 'LastWage', 'Manual',
             0, 5, 0, 10, 0, 0,
             'Saudi Labor Law — Training Contract'),

            ('KW','Default', N'الكويت — قانون العمل', N'Kuwait Labor Law',
             30, 30, 5.0,  1.0, 15, 30, 5.0, 'Basic', 'DaysPerYear',
             3, 5, 0.5, 10, 0.75, 1.0,
             'Kuwait Labor Law Art.51'),
            -- ✅ الكويت — وافد
            ('KW','Expatriate', N'الكويت — وافد', N'Kuwait Expatriate',
             30, 30, 5.0,  1.0, 15, 30, 5.0, 'Basic', 'DaysPerYear',
             3, 5, 0.5, 10, 0.75, 1.0,
             'Kuwait Labor Law Art.51'),

            ('OM','Default', N'عُمان — قانون العمل', N'Oman Labor Law',
             30, 30, 5.0,  1.0, 15, 30, 3.0, 'Basic', 'DaysPerYear',
             0, 5, 1.0, 10, 1.0, 1.0,
             'Oman Labor Law Art.39 + Art.61'),
            -- ✅ عُمان — وافد
            ('OM','Expatriate', N'عُمان — وافد', N'Oman Expatriate',
             30, 30, 5.0,  1.0, 15, 30, 3.0, 'Basic', 'DaysPerYear',
             0, 5, 1.0, 10, 1.0, 1.0,
             'Oman Labor Law Art.39 + Art.61'),

            ('BH','Default', N'البحرين — قانون العمل', N'Bahrain Labor Law',
             30, 30, 5.0,  1.0, 15, 30, 3.0, 'Basic', 'DaysPerYear',
             0, 5, 1.0, 10, 1.0, 1.0,
             'Bahrain Labor Law Art.116 + Art.58'),
            -- ✅ البحرين — وافد
            ('BH','Expatriate', N'البحرين — وافد', N'Bahrain Expatriate',
             30, 30, 5.0,  1.0, 15, 30, 3.0, 'Basic', 'DaysPerYear',
             0, 5, 1.0, 10, 1.0, 1.0,
             'Bahrain Labor Law Art.116 + Art.58'),

            ('EG','Default', N'مصر — قانون العمل', N'Egypt Labor Law',
             21, 30, 10.0, 1.0, 30, 30, 10.0, 'Basic', 'DaysPerYear',
             0, 5, 1.0, 10, 1.0, 1.0,
             'Egypt Labor Law 12/2003 + Art.47');

            EXEC('UPDATE country_law_rules SET exit_permit_policy = ''Selective'' WHERE country_code = ''QA''');
            EXEC('UPDATE country_law_rules SET exit_permit_policy = ''All''       WHERE country_code = ''SA''');
        END";
            // Creation and seeding happen in one call, so a fresh table is filled before the ALTER
            // and backfill batches below look at it.
            ExecuteNonQuery(conn, createTableSql);

            // ✅ ALTER لو الجدول موجود بدون الأعمدة الجديدة
            string alterSql = @"
        IF COL_LENGTH('country_law_rules','worker_category')        IS NULL ALTER TABLE country_law_rules ADD worker_category   NVARCHAR(50) DEFAULT 'Default' WITH VALUES;
        IF COL_LENGTH('country_law_rules','eos_base_wage')          IS NULL ALTER TABLE country_law_rules ADD eos_base_wage     NVARCHAR(20) DEFAULT 'Basic' WITH VALUES;
        IF COL_LENGTH('country_law_rules','eos_calc_method')        IS NULL ALTER TABLE country_law_rules ADD eos_calc_method   NVARCHAR(30) DEFAULT 'DaysPerYear' WITH VALUES;
        IF COL_LENGTH('country_law_rules','eos_max_months')         IS NULL ALTER TABLE country_law_rules ADD eos_max_months    DECIMAL(5,2) NULL;
        IF COL_LENGTH('country_law_rules','resign_tier1_mult')      IS NULL ALTER TABLE country_law_rules ADD resign_tier1_mult DECIMAL(7,4) DEFAULT 1.0 WITH VALUES;
        IF COL_LENGTH('country_law_rules','sick_total_days')        IS NULL ALTER TABLE country_law_rules ADD sick_total_days   INT DEFAULT 120 WITH VALUES;
        IF COL_LENGTH('country_law_rules','source_url')             IS NULL ALTER TABLE country_law_rules ADD source_url        NVARCHAR(500) NULL;
        IF COL_LENGTH('country_law_rules','exit_permit_policy')     IS NULL ALTER TABLE country_law_rules ADD exit_permit_policy NVARCHAR(20) DEFAULT 'None';
            ";
            // Sent separately from the UPDATE and INSERT batches, so the statements that follow
            // can compile against any column this batch has just added.
            ExecuteNonQuery(conn, alterSql);

            // ✅ Backfill exit_permit_policy للسجلات الموجودة حسب الدولة
            string backfillExitSql = @"
        UPDATE country_law_rules SET exit_permit_policy = 'Selective' WHERE country_code = 'QA' AND exit_permit_policy IS NULL;
        UPDATE country_law_rules SET exit_permit_policy = 'All'       WHERE country_code = 'SA' AND exit_permit_policy IS NULL;
        UPDATE country_law_rules SET exit_permit_policy = 'None'      WHERE country_code IN ('AE','KW','OM','BH','EG') AND ISNULL(exit_permit_policy,'') = '';
            ";
            // Must run after the ALTER batch, because that batch is what creates
            // exit_permit_policy on an older table.
            ExecuteNonQuery(conn, backfillExitSql);

            // ✅ seed السعودية: فئات جديدة (PrivateSaudi/PrivateNonSaudi/PrivateGCC/PartTime/Temporary/Seasonal/FlexibleHourly/Trainee)
            string saVariantsSql = @"
        DECLARE @cid INT = ISNULL(NULLIF((SELECT TOP 1 company_id FROM country_law_rules), 0), NULL);
        DECLARE @ub INT = ISNULL((SELECT TOP 1 created_by FROM country_law_rules), 0);

        -- PrivateSaudi
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'SA' AND worker_category = 'PrivateSaudi')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('SA','PrivateSaudi', N'السعودية — موظف سعودي قطاع خاص', N'Saudi Private Sector Employee',
                21, 30, 5.0, 1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
                2, 5, 0.3333, 10, 0.6667, 1.0,
                'All', 'Saudi Labor Law Art.84-85', 1, @cid, @ub, GETDATE());

        -- PrivateNonSaudi
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'SA' AND worker_category = 'PrivateNonSaudi')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('SA','PrivateNonSaudi', N'السعودية — وافد قطاع خاص', N'Saudi Non-Saudi Private',
                21, 30, 5.0, 1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
                2, 5, 0.3333, 10, 0.6667, 1.0,
                'All', 'Saudi Labor Law Art.84-85', 1, @cid, @ub, GETDATE());

        -- PrivateGCC
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'SA' AND worker_category = 'PrivateGCC')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('SA','PrivateGCC', N'السعودية — مواطن خليجي', N'Saudi GCC National',
                21, 30, 5.0, 1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
                2, 5, 0.3333, 10, 0.6667, 1.0,
                'All', 'Saudi Labor Law Art.84-85', 1, @cid, @ub, GETDATE());

        -- PartTime
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'SA' AND worker_category = 'PartTime')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('SA','PartTime', N'السعودية — بدوام جزئي', N'Saudi Part-Time',
                21, 30, 5.0, 1.0, 15, 30, 5.0, 'LastWage', 'Manual',
                2, 5, 0.3333, 10, 0.6667, 1.0,
                'All', 'Saudi Labor Law — Part-Time Regulation', 1, @cid, @ub, GETDATE());

        -- Temporary
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'SA' AND worker_category = 'Temporary')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename, eos_calc_method, exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('SA','Temporary', N'السعودية — عامل مؤقت', N'Saudi Temporary', 'Manual', 'All', 'Saudi Labor Law — Temporary Contract', 1, @cid, @ub, GETDATE());

        -- Seasonal
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'SA' AND worker_category = 'Seasonal')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename, eos_calc_method, exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('SA','Seasonal', N'السعودية — عامل موسمي', N'Saudi Seasonal', 'Manual', 'All', 'Saudi Labor Law — Seasonal Contract', 1, @cid, @ub, GETDATE());

        -- FlexibleHourly
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'SA' AND worker_category = 'FlexibleHourly')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename, eos_calc_method, exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('SA','FlexibleHourly', N'السعودية — عامل مرن (بالساعة)', N'Saudi Flexible Hourly', 'Manual', 'All', 'Saudi Labor Law — Flexible Work Regulation', 1, @cid, @ub, GETDATE());

        -- Trainee
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'SA' AND worker_category = 'Trainee')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename, eos_calc_method, exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('SA','Trainee', N'السعودية — متدرب', N'Saudi Trainee', 'Manual', 'All', 'Saudi Labor Law — Training Contract', 1, @cid, @ub, GETDATE());

        -- ✅ فئات وافد إضافية بطلب العميل (للعملاء الحاليين) — نفس نظام العمل العام
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'SA' AND worker_category = 'ExpatAgriculture')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('SA','ExpatAgriculture', N'وافد — عامل زراعي / راعي', N'Expatriate Agriculture/Shepherd',
                21, 30, 5.0, 1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
                2, 5, 0.3333, 10, 0.6667, 1.0,
                'All', 'Saudi Labor Law Art.84-85', 1, @cid, @ub, GETDATE());

        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'SA' AND worker_category = 'ExpatPersonalWorker')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('SA','ExpatPersonalWorker', N'وافد — عامل شخصي', N'Expatriate Personal Worker',
                21, 30, 5.0, 1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
                2, 5, 0.3333, 10, 0.6667, 1.0,
                'All', 'Saudi Labor Law Art.84-85', 1, @cid, @ub, GETDATE());

        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'SA' AND worker_category = 'PersonalWorker')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('SA','PersonalWorker', N'عامل شخصي', N'Personal Worker',
                21, 30, 5.0, 1.0, 15, 30, 5.0, 'LastWage', 'DaysPerYear',
                2, 5, 0.3333, 10, 0.6667, 1.0,
                'All', 'Saudi Labor Law Art.84-85', 1, @cid, @ub, GETDATE());

        -- ✅ Expatriate لكل دول الخليج (للعملاء الحاليين)
        --    قطر — وافد
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'QA' AND worker_category = 'Expatriate')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('QA','Expatriate', N'قطر — وافد', N'Qatar Expatriate',
                21, 28, 5.0, 1.0, 21, 21, 5.0, 'Basic', 'DaysPerYear',
                0, 5, 1.0, 10, 1.0, 1.0,
                'Selective', 'Qatar Labor Law Art.54 (EOS) + Art.79 (Leave)', 1, @cid, @ub, GETDATE());

        --    الإمارات — وافد
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'AE' AND worker_category = 'Expatriate')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('AE','Expatriate', N'الإمارات — وافد', N'UAE Expatriate',
                30, 30, 5.0, 1.0, 21, 30, 5.0, 'Basic', 'DaysPerYear',
                0, 5, 1.0, 10, 1.0, 1.0,
                'None', 'UAE Labor Law Art.51 + Art.29', 1, @cid, @ub, GETDATE());

        --    الكويت — وافد
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'KW' AND worker_category = 'Expatriate')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('KW','Expatriate', N'الكويت — وافد', N'Kuwait Expatriate',
                30, 30, 5.0, 1.0, 15, 30, 5.0, 'Basic', 'DaysPerYear',
                3, 5, 0.5, 10, 0.75, 1.0,
                'None', 'Kuwait Labor Law Art.51', 1, @cid, @ub, GETDATE());

        --    عُمان — وافد
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'OM' AND worker_category = 'Expatriate')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('OM','Expatriate', N'عُمان — وافد', N'Oman Expatriate',
                30, 30, 5.0, 1.0, 15, 30, 3.0, 'Basic', 'DaysPerYear',
                0, 5, 1.0, 10, 1.0, 1.0,
                'None', 'Oman Labor Law Art.39 + Art.61', 1, @cid, @ub, GETDATE());

        --    البحرين — وافد
        IF NOT EXISTS (SELECT 1 FROM country_law_rules WHERE country_code = 'BH' AND worker_category = 'Expatriate')
        INSERT INTO country_law_rules
            (country_code, worker_category, aname, ename,
             leave_tier1_days, leave_tier2_days, leave_tier_change_years,
             eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
             eos_base_wage, eos_calc_method,
             resign_min_years, resign_tier1_max, resign_tier1_mult, resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
             exit_permit_policy, law_reference, is_active, company_id, created_by, created_date)
        VALUES ('BH','Expatriate', N'البحرين — وافد', N'Bahrain Expatriate',
                30, 30, 5.0, 1.0, 15, 30, 3.0, 'Basic', 'DaysPerYear',
                0, 5, 1.0, 10, 1.0, 1.0,
                'None', 'Bahrain Labor Law Art.116 + Art.58', 1, @cid, @ub, GETDATE());
            ";
            // The Temporary, Seasonal, FlexibleHourly and Trainee inserts in this batch list only
            // names, calc method, policy and metadata. Their leave, end-of-service and resignation
            // fields therefore take the column defaults. For example, eos_min_years is 1.0, the
            // eos tiers are 21 and 30 days, and the resignation multipliers are 1.0. Every other
            // row inserted here spells out all of its tier values.
            ExecuteNonQuery(conn, saVariantsSql);
        }
    }
}
