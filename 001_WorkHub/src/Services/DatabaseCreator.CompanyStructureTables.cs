/*
 * Creates the user, permission, company-structure and personal-data tables on an open SQL Server
 * connection, and adds columns to tables that already exist without them. Each step is a T-SQL
 * batch passed to ExecuteNonQuery and guarded by IF NOT EXISTS or COL_LENGTH checks. Running the
 * methods again against a built database therefore leaves existing tables, columns and rows alone.
 * Seed rows are written only when the rows they would add are absent: the code-0 user, the module
 * catalogue under company_id -1, and the countries, cities and marital statuses. Inside
 * CreatePassTable the batches must run in order, because later seeds read rows that earlier
 * batches wrote.
 */
using System;
using System.Data.SqlClient;
using System.Windows;

namespace Work_Hub.Services
{
    /// <summary>
    /// أداة إنشاء قاعدة البيانات والجداول تلقائياً
    /// </summary>
    public partial class DatabaseCreator
    {
        #region Users Tables (دعم صلاحيات متقدمة)

        /// <summary>
        /// Runs its batches in this order: create pass, index it, seed the code-0 row, add the
        /// newer user columns, create permission_modules, user_permissions and permission_screens
        /// with their indexes, then seed modules and grants. The grant batches select from
        /// permission_modules with company_id = -1, so they must come after both module inserts or
        /// the code-0 user gets fewer rows. Only the pass row seed depends on pass being empty;
        /// every other batch decides from its own existence checks.
        /// </summary>
        private void CreatePassTable(SqlConnection conn)
        {
            // إنشاء جدول المستخدمين
            string sql = @"
                IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='pass' AND xtype='U')
                BEGIN
                    CREATE TABLE pass (
                        code SMALLINT,
                        name NVARCHAR(75),
                        pass NVARCHAR(40),
                        gendr NVARCHAR(1),
                        photo NVARCHAR(12),
                        lev NVARCHAR(1),
                        emil NVARCHAR(75),
                        emilcc NVARCHAR(75),
                        card_pass NVARCHAR(200),
                        Iding INT,
                        pc_nm NVARCHAR(35),
                        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                        CONSTRAINT pass_code_unique UNIQUE (code)
                    )
                END";
            // The sysobjects check matches any user table named pass, whatever its columns. An
            // existing pass table is not reshaped here; the ALTER batch below adds what it lacks.
            // In SQL Server, UNIQUE (code) lets only one row have a NULL code.
            ExecuteNonQuery(conn, sql);

            // إنشاء Index للبحث السريع
            sql = @"
                IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_pass_name' AND object_id = OBJECT_ID('pass'))
                    CREATE NONCLUSTERED INDEX IX_pass_name ON pass(name)";
            // The index check filters by both index name and OBJECT_ID('pass'), so an index with
            // the same name on another table does not stop this one from being created.
            ExecuteNonQuery(conn, sql);

            // ⚠️ إنشاء مستخدم admin افتراضي (فقط إذا كان الجدول فارغاً)
            // هذا يسمح للبرنامج بالعمل حتى بدون شاشة Setup
            sql = @" IF NOT EXISTS (SELECT 1 FROM pass)
    BEGIN
        INSERT INTO pass (code, name, pass, gendr, photo, lev)
        VALUES ('0', N'Administrator', N'', '0', 'men1.png', '0')
    END";
            // Fires only when pass has no rows at all, so a database with any user keeps its own
            // accounts. The string '0' is implicitly converted to SMALLINT 0 for code. The grant
            // batches below use user_code N'0', which is this row's code in text form.
            ExecuteNonQuery(conn, sql);

            // إضافة أعمدة جديدة للمستخدمين
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'password_hash')
            ALTER TABLE pass ADD password_hash NVARCHAR(200) NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'password_salt')
            ALTER TABLE pass ADD password_salt NVARCHAR(100) NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'password_changed_at')
            ALTER TABLE pass ADD password_changed_at DATETIME NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'last_login_at')
            ALTER TABLE pass ADD last_login_at DATETIME NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'failed_login_count')
            ALTER TABLE pass ADD failed_login_count INT DEFAULT 0;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'locked_until')
            ALTER TABLE pass ADD locked_until DATETIME NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'is_active')
            ALTER TABLE pass ADD is_active BIT DEFAULT 1;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'is_deleted')
            ALTER TABLE pass ADD is_deleted BIT DEFAULT 0;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'created_by')
            ALTER TABLE pass ADD created_by INT NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'created_date')
            ALTER TABLE pass ADD created_date DATETIME DEFAULT GETDATE();
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'modified_by')
            ALTER TABLE pass ADD modified_by INT NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'modified_date')
            ALTER TABLE pass ADD modified_date DATETIME NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'emp_code')
            ALTER TABLE pass ADD emp_code NVARCHAR(20) NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('pass') AND name = 'must_change_password')
            ALTER TABLE pass ADD must_change_password BIT DEFAULT 0;";
            // Each IF tests one column independently, so a table that already has some of these
            // columns gets only the rest. A pass table made by the CREATE above has none of them,
            // so all fourteen are added on first run. The columns are nullable and added without
            // WITH VALUES. Rows already present at that moment, such as the row seeded just above,
            // therefore hold NULL in is_active, failed_login_count and similar columns. Only rows
            // inserted later receive the 0, 1 or GETDATE() defaults.
            ExecuteNonQuery(conn, sql);

            // جدول موديولات الصلاحيات
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='permission_modules' AND xtype='U')
        BEGIN
            CREATE TABLE permission_modules (
                module_code NVARCHAR(50),
                module_name_ar NVARCHAR(100),
                module_name_en NVARCHAR(100),
                icon NVARCHAR(10),
                category NVARCHAR(30),
                sort_order INT DEFAULT 0,
                is_active BIT DEFAULT 1,
                is_deleted BIT DEFAULT 0,
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                modified_by INT,
                modified_date DATETIME,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                CONSTRAINT uq_perm_modules UNIQUE (module_code, company_id)
            )
        END";
            // UNIQUE (module_code, company_id) stops a module code from appearing twice for one
            // company. The seeds below use company_id -1 for the shared catalogue rows, and the
            // grant batches read only those rows. A SQL Server unique constraint treats NULLs as
            // equal, so two rows with the same module_code and a NULL company_id also collide.
            ExecuteNonQuery(conn, sql);

            // جدول صلاحيات المستخدمين
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='user_permissions' AND xtype='U')
        BEGIN
            CREATE TABLE user_permissions (
                user_code NVARCHAR(20),
                module_code NVARCHAR(50),
                permission_level SMALLINT DEFAULT 0,
                is_deleted BIT DEFAULT 0,
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                modified_by INT,
                modified_date DATETIME,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                CONSTRAINT uq_user_perm UNIQUE (user_code, module_code, company_id)
            )
        END";
            // user_code is text (NVARCHAR(20)) while pass.code is SMALLINT, and no foreign key
            // links them. Rows match users only by the text value, as with N'0' for the seeded
            // user. The unique key allows one permission_level per user, module and company; the
            // seeds below write level 3 with company_id -1.
            ExecuteNonQuery(conn, sql);

            // Index لبحث السريع
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_user_perm_user' AND object_id = OBJECT_ID('user_permissions'))
            CREATE NONCLUSTERED INDEX IX_user_perm_user ON user_permissions(user_code, company_id)";
            // Indexed on (user_code, company_id), the pair needed to fetch every module row for
            // one user within one company.
            ExecuteNonQuery(conn, sql);

            // جدول الشاشات داخل كل موديول: permission_screens
            sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='permission_screens' AND xtype='U')
        BEGIN
            CREATE TABLE permission_screens (
                screen_key NVARCHAR(80),
                module_code NVARCHAR(50),
                screen_name_ar NVARCHAR(100),
                screen_name_en NVARCHAR(100),
                icon NVARCHAR(10),
                sort_order INT DEFAULT 0,
                is_active BIT DEFAULT 1,
                is_deleted BIT DEFAULT 0,
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                modified_by INT,
                modified_date DATETIME,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                CONSTRAINT uq_perm_screens UNIQUE (screen_key, company_id)
            )
        END";
            // Screens point to their module only through the module_code text, with no foreign
            // key. The unique key is (screen_key, company_id) and does not include module_code. A
            // screen_key can therefore exist once per company even if two modules would list it.
            // This method seeds no screen rows.
            ExecuteNonQuery(conn, sql);

            // Index للبحث السريع حسب الموديول
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_perm_screens_module' AND object_id = OBJECT_ID('permission_screens'))
            CREATE NONCLUSTERED INDEX IX_perm_screens_module ON permission_screens(module_code, company_id)";
            // Matches lookups that list one module's screens for a company, using the
            // (module_code, company_id) pair.
            ExecuteNonQuery(conn, sql);

            // === تفعيل الموديولات الجديدة في الصلاحيات ===


            sql = @"
        IF NOT EXISTS (SELECT 1 FROM permission_modules WHERE company_id = -1)
        BEGIN
            INSERT INTO permission_modules (module_code, module_name_ar, module_name_en, icon, category, sort_order, company_id)
            VALUES
                ('employees',   N'الموظفين',          'Employees',         N'👥', 'hr',         10,  -1),
                ('attendance',  N'الحضور والانصراف',  'Attendance',        N'⏰', 'hr',         20,  -1),
                ('leaves',      N'الإجازات',          'Leaves',            N'🏖', 'hr',         30,  -1),
                ('payroll',     N'الرواتب',           'Payroll',           N'💰', 'finance',    40,  -1),
                ('recruitment', N'التوظيف',           'Recruitment',       N'🎯', 'hr',         50,  -1),
                ('training',    N'التدريب',           'Training',          N'🎓', 'hr',         60,  -1),
                ('performance', N'الأداء',            'Performance',       N'📈', 'hr',         70,  -1),
                ('organization',N'الهيكل التنظيمي',   'Organization',      N'🏢', 'org',        80,  -1),
                ('settings',    N'الإعدادات',         'Settings',          N'⚙', 'settings',   90,  -1),
                ('users',       N'المستخدمين',        'Users Management',  N'🔐', 'settings',  100,  -1),
                ('salesreps',   N'المندوبين',         'Sales Reps',        N'🚗', 'sales',     110,  -1),
                ('projects',    N'المشاريع والمهام',  'Projects & Tasks',  N'📁', 'projects',  120,  -1)
        END";
            // All-or-nothing: the twelve base modules are inserted only when no company_id -1 row
            // exists at all. If even one catalogue row is present, this whole batch is skipped,
            // and the row-by-row insert further down fills gaps instead. The sort_order values
            // step by 10, from 10 to 120.
            ExecuteNonQuery(conn, sql);


            // Also all-or-nothing: it runs only when user N'0' has no permission rows of any kind.
            // It then copies every company_id -1 module at level 3, created_by 0. On a new
            // database it runs right after the twelve-module seed, so it writes twelve rows.
            sql = @"
        IF NOT EXISTS (SELECT 1 FROM user_permissions WHERE user_code = N'0')
        BEGIN
            INSERT INTO user_permissions (user_code, module_code, permission_level, company_id, created_by, created_date)
            SELECT N'0', module_code, 3, -1, 0, GETDATE()
            FROM permission_modules
            WHERE company_id = -1
        END";
            ExecuteNonQuery(conn, sql);

            // ⭐ إضافة الموديولات الجديدة للصلاحيات ⭐
            sql = @"
        INSERT INTO permission_modules (module_code, module_name_ar, module_name_en, icon, category, sort_order, company_id)
        SELECT v.code, v.ar, v.en, v.icon, v.cat, v.so, -1
        FROM (VALUES
            ('employees',   N'الموظفين',          'Employees',         N'👥', 'hr',         10),
            ('attendance',  N'الحضور والانصراف',  'Attendance',        N'⏰', 'hr',         20),
            ('leaves',      N'الإجازات',          'Leaves',            N'🏖', 'hr',         30),
            ('payroll',     N'الرواتب',           'Payroll',           N'💰', 'finance',    40),
            ('recruitment', N'التوظيف',           'Recruitment',       N'🎯', 'hr',         50),
            ('training',    N'التدريب',           'Training',          N'🎓', 'hr',         60),
            ('performance', N'الأداء',            'Performance',       N'📈', 'hr',         70),
            ('organization',N'الهيكل التنظيمي',   'Organization',      N'🏢', 'org',        80),
            ('settings',    N'الإعدادات',         'Settings',          N'⚙', 'settings',   90),
            ('users',       N'المستخدمين',        'Users Management',  N'🔐', 'settings',  100),
            ('salesreps',   N'المندوبين',         'Sales Reps',        N'🚗', 'sales',     110),
            ('projects',    N'المشاريع والمهام',  'Projects & Tasks',  N'📁', 'projects',  120),
            -- 2026-11-07: الإضافات المدفوعة — بدونها لا تظهر فى شبكة الصلاحيات فلا يراها غير الأدمن
            ('salesdist',   N'المبيعات والتوزيع', 'Sales & Distribution', N'🚚', 'addons', 130),
            ('itassets',    N'أصول تقنية المعلومات', 'IT Assets & Access', N'💻', 'addons', 140),
            ('fleet',       N'الأسطول والنقل',    'Fleet & Logistics', N'🚌', 'addons',    150),
            ('camp',        N'السكن والكامبات',   'Camp & Accommodation', N'🏠', 'addons', 160),
            ('ixverentions',N'مركز التكامل',      'Ixverention Hub',   N'🔌', 'addons',    170),
            ('ai',          N'الذكاء الاصطناعي',  'AI',                N'🤖', 'addons',    180)
        ) AS v(code, ar, en, icon, cat, so)
        WHERE NOT EXISTS (
            SELECT 1 FROM permission_modules pm
            WHERE pm.module_code = v.code AND pm.company_id = -1
        );";
            // Unlike the seed above, this insert checks each row on its own. Each of the eighteen
            // listed modules is added only if no company_id -1 row with that code exists. On a new
            // database the first twelve are already present, so only the six 'addons' rows
            // (sort_order 130 to 180) go in. On a database seeded by an earlier run, it adds
            // whichever listed codes are absent without touching the others.
            ExecuteNonQuery(conn, sql);

            // منح صلاحيات الادمن على الموديولات الجديدة أيضاً
            sql = @"
        INSERT INTO user_permissions (user_code, module_code, permission_level, company_id, created_by, created_date)
        SELECT N'0', pm.module_code, 3, -1, 0, GETDATE()
        FROM permission_modules pm
        WHERE pm.company_id = -1
          AND NOT EXISTS (
              SELECT 1 FROM user_permissions up
              WHERE up.user_code = N'0' AND up.module_code = pm.module_code
          );";
            // Grants level 3 to user N'0' for each catalogue module it has no row for. The NOT
            // EXISTS match uses only user_code and module_code, so a row for that module under any
            // company_id counts as present. Traced on a new database: the grant above wrote 12
            // rows and this batch adds the 6 addon modules, for 18 in total. A second run adds
            // nothing.
            ExecuteNonQuery(conn, sql);
        }

        #endregion

        #region Exit Permit (تصريح الخروج — الإقامة السعودية)

        /// <summary>
        /// إضافة أعمدة تصريح الخروج (سياسة الاستثناء للإقامة السعودية).
        /// </summary>
        private void EnsureExitPermitDefaults(SqlConnection conn)
        {
            // سياسة تصريح الخروج الافتراضية على مستوى الشركة
            ExecuteNonQuery(conn, @"
        IF EXISTS (SELECT * FROM sysobjects WHERE name='regional_settings' AND xtype='U')
           AND NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('regional_settings') AND name='exit_permit_policy')
            ALTER TABLE regional_settings ADD exit_permit_policy NVARCHAR(20) NULL;");

            // استثناء التصريح لكل موظف
            ExecuteNonQuery(conn, @"
        IF EXISTS (SELECT * FROM sysobjects WHERE name='employees' AND xtype='U')
           AND NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('employees') AND name='requires_exit_permit')
            ALTER TABLE employees ADD requires_exit_permit BIT DEFAULT 0;");
            // Every batch in this method checks that its target table exists and that the column
            // is absent before running ALTER. No batch creates a table, so a call made before
            // employees, job_titles, regional_settings or country_law_rules exist changes nothing,
            // and a later call adds the columns. country_law_rules.exit_permit_policy is nullable,
            // so existing rows get NULL rather than 'None'. The final updates treat NULL, 'None'
            // and '' alike as unset, so only those QA and SA rows are filled. A policy already set
            // to another value is kept.
            ExecuteNonQuery(conn, @"
        IF EXISTS (SELECT * FROM sysobjects WHERE name='employees' AND xtype='U')
           AND NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('employees') AND name='exit_permit')
            ALTER TABLE employees ADD exit_permit NVARCHAR(50) NULL;");

            // استثناء التصريح على مستوى المسمى الوظيفي
            ExecuteNonQuery(conn, @"
        IF EXISTS (SELECT * FROM sysobjects WHERE name='job_titles' AND xtype='U')
           AND NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('job_titles') AND name='requires_passport_or_exit')
            ALTER TABLE job_titles ADD requires_passport_or_exit BIT DEFAULT 0;");

            // حقل سبب تسليم تأشيرة الخروج/الجواز (اختياري)
            ExecuteNonQuery(conn, @"
        IF EXISTS (SELECT * FROM sysobjects WHERE name='employees' AND xtype='U')
           AND NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('employees') AND name='passport_release_reason')
            ALTER TABLE employees ADD passport_release_reason NVARCHAR(255) NULL;");

            // تاريخ تسليم تأشيرة الخروج / الجواز
            ExecuteNonQuery(conn, @"
        IF EXISTS (SELECT * FROM sysobjects WHERE name='employees' AND xtype='U')
           AND NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('employees') AND name='passport_release_date')
            ALTER TABLE employees ADD passport_release_date DATE NULL;");

            // سياسة تصريح الخروج على مستوى قانون الدولة
            ExecuteNonQuery(conn, @"
        IF EXISTS (SELECT * FROM sysobjects WHERE name='country_law_rules' AND xtype='U')
           AND NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('country_law_rules') AND name='exit_permit_policy')
            ALTER TABLE country_law_rules ADD exit_permit_policy NVARCHAR(20) DEFAULT 'None';");

            // قطر: انتقائي ← المملكة: الكل ← (فقط إذا لم تُحدَّد السياسة بعد)
            ExecuteNonQuery(conn, @"
        IF EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('country_law_rules') AND name='exit_permit_policy')
        BEGIN
            UPDATE country_law_rules SET exit_permit_policy = 'Selective'
             WHERE country_code = 'QA'
               AND (exit_permit_policy IS NULL OR exit_permit_policy = 'None' OR exit_permit_policy = '');

            UPDATE country_law_rules SET exit_permit_policy = 'All'
             WHERE country_code = 'SA'
               AND (exit_permit_policy IS NULL OR exit_permit_policy = 'None' OR exit_permit_policy = '');
        END");
        }

        #endregion

        #region Company Structure Tables

        /// <summary>
        /// Creates departments and its company_id index, then adds subsidiary_id to a departments
        /// table that lacks it. code is a plain SMALLINT with no unique constraint; the identity Id
        /// is the only key.
        /// </summary>
        private void CreateDepartmentsTable(SqlConnection conn)
        {
            // This CREATE already includes subsidiary_id, so for a table made here the final batch
            // of this method finds the column and does nothing.
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='departments' AND xtype='U')
        BEGIN
            CREATE TABLE departments (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                parent_dept_code SMALLINT,
                manager_emp_id INT,
                dept_phone NVARCHAR(20),
                dept_email NVARCHAR(100),
                is_active BIT DEFAULT 1,
                notes NVARCHAR(500),
                subsidiary_id NVARCHAR(20) NULL,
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

            // Index
            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_departments_company' AND object_id = OBJECT_ID('departments'))
            CREATE NONCLUSTERED INDEX IX_departments_company ON departments(company_id)";
            // Indexes company_id, the column a per-company department list filters on.
            ExecuteNonQuery(conn, sql);

            // إضافة عمود subsidiary_id إذا لم يكن موجوداً (للقواعد القديمة)
            sql = @"IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id = OBJECT_ID('departments') AND name = 'subsidiary_id')
BEGIN
    ALTER TABLE departments ADD subsidiary_id NVARCHAR(20) NULL
    
    CREATE NONCLUSTERED INDEX IX_departments_subsidiary ON departments(subsidiary_id)
END
";
            // The ALTER and the CREATE INDEX for IX_departments_subsidiary sit in the same BEGIN
            // block. The index is therefore created only in a run where this batch adds the
            // column.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates job_titles and a company_id index. job_grade_code holds a job_grades code by
        /// value, with no foreign key. EnsureExitPermitDefaults adds requires_passport_or_exit to
        /// this table once it exists.
        /// </summary>
        private void CreateJobTitlesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='job_titles' AND xtype='U')
        BEGIN
            CREATE TABLE job_titles (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                job_grade_code SMALLINT,
                is_active BIT DEFAULT 1,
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

            sql = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_job_titles_company' AND object_id = OBJECT_ID('job_titles'))
            CREATE NONCLUSTERED INDEX IX_job_titles_company ON job_titles(company_id)";
            // Same per-company index pattern as departments, keyed on company_id alone.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates job_grades only; it gets no index and no seed rows. DECIMAL(18,2) holds up to 16
        /// digits before the point and 2 after, so 15000.50 is stored exactly.
        /// </summary>
        private void CreateJobGradesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='job_grades' AND xtype='U')
        BEGIN
            CREATE TABLE job_grades (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                min_salary DECIMAL(18,2),
                max_salary DECIMAL(18,2),
                is_active BIT DEFAULT 1,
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
        }

        #endregion

        #region Personal Data Tables (البيانات الشخصية)

        /// <summary>
        /// Creates qualifications when absent. Unlike departments and job titles, it carries no
        /// created_by, modified_by or date columns, only Iding and pc_nm beside company_id. It gets
        /// no seed rows.
        /// </summary>
        private void CreateQualificationsTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='qualifications' AND xtype='U')
        BEGIN
            CREATE TABLE qualifications (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                qual_level SMALLINT,
                is_active BIT DEFAULT 1,
                notes NVARCHAR(500),
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates skills with the same reduced column set as qualifications. skill_category is
        /// free text up to 50 characters, with no lookup table behind it.
        /// </summary>
        private void CreateSkillsTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='skills' AND xtype='U')
        BEGIN
            CREATE TABLE skills (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                skill_category NVARCHAR(50),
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
        /// Creates certifications when absent. issuing_body is free text, and rows are scoped by
        /// company_id.
        /// </summary>
        private void CreateCertificationsTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='certifications' AND xtype='U')
        BEGIN
            CREATE TABLE certifications (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                issuing_body NVARCHAR(150),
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
        /// Creates nationalities with no company_id column, so its rows are shared by all
        /// companies. country_code is NVARCHAR(5) text, while countries.code below is INT, so the
        /// two columns do not share a type.
        /// </summary>
        private void CreateNationalitiesTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='nationalities' AND xtype='U')
        BEGIN
            CREATE TABLE nationalities (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                country_code NVARCHAR(5),
                is_active BIT DEFAULT 1,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates and seeds countries, then adds the audit columns to a countries table that lacks
        /// them. code is an INT primary key with no IDENTITY, so every insert must supply a code
        /// that is not already used.
        /// </summary>
        private void CreateCountriesTable(SqlConnection conn)
        {
            // كريت لو مش موجود
            string sql = @"IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = 'countries')
BEGIN
    CREATE TABLE countries (
        code INT PRIMARY KEY,
        aname NVARCHAR(100),
        ename NVARCHAR(100),
        is_active BIT DEFAULT 1,
        is_deleted BIT DEFAULT 0,
        company_id INT,
        created_by INT,
        created_date DATETIME DEFAULT GETDATE(),
        modified_by INT,
        modified_date DATETIME,
        Iding INT,
        pc_nm NVARCHAR(35)
    );

    INSERT INTO countries (code, aname, ename) VALUES
    (1, N'قطر', N'Qatar'),
    (2, N'الإمارات', N'UAE'),
    (3, N'السعودية', N'Saudi Arabia'),
    (4, N'الكويت', N'Kuwait'),
    (5, N'البحرين', N'Bahrain'),
    (6, N'عمان', N'Oman'),
    (7, N'مصر', N'Egypt');
END
";
            // The seven seed rows are inside the same BEGIN as the CREATE. They are written only
            // in the run that creates the table; an existing countries table, even an empty one,
            // gets no rows here.
            ExecuteNonQuery(conn, sql);

            // نضمن كل الأعمدة
            sql = @"
        IF COL_LENGTH('countries','is_active')    IS NULL ALTER TABLE countries ADD is_active BIT DEFAULT 1;
        IF COL_LENGTH('countries','is_deleted')   IS NULL ALTER TABLE countries ADD is_deleted BIT DEFAULT 0;
        IF COL_LENGTH('countries','company_id')   IS NULL ALTER TABLE countries ADD company_id INT NULL;
        IF COL_LENGTH('countries','created_by')   IS NULL ALTER TABLE countries ADD created_by INT NULL;
        IF COL_LENGTH('countries','created_date') IS NULL ALTER TABLE countries ADD created_date DATETIME DEFAULT GETDATE();
        IF COL_LENGTH('countries','modified_by')  IS NULL ALTER TABLE countries ADD modified_by INT NULL;
        IF COL_LENGTH('countries','modified_date') IS NULL ALTER TABLE countries ADD modified_date DATETIME NULL;
        IF COL_LENGTH('countries','Iding')        IS NULL ALTER TABLE countries ADD Iding INT NULL;
        IF COL_LENGTH('countries','pc_nm')        IS NULL ALTER TABLE countries ADD pc_nm NVARCHAR(35) NULL;
        IF COL_LENGTH('countries','sort_order')   IS NULL ALTER TABLE countries ADD sort_order INT NULL;
            ";
            // COL_LENGTH returns NULL when the column is absent, so each line adds just that
            // column. sort_order is not in the CREATE above, so it is added on the first run even
            // for a table just made here. Because the added columns are nullable, already seeded
            // rows hold NULL in them rather than their defaults.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Follows the same create, seed, then add-columns pattern as countries. country_code
        /// stores a countries.code value: Doha has country_code 1, which is code 1, Qatar, in the
        /// countries seed.
        /// </summary>
        private void CreateCitiesTable(SqlConnection conn)
        {
            // كريت لو مش موجود
            string sql = @"IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = 'cities')
BEGIN
    CREATE TABLE cities (
        code INT PRIMARY KEY,
        aname NVARCHAR(100),
        ename NVARCHAR(100),
        country_code INT,
        is_active BIT DEFAULT 1,
        is_deleted BIT DEFAULT 0,
        company_id INT,
        created_by INT,
        created_date DATETIME DEFAULT GETDATE(),
        modified_by INT,
        modified_date DATETIME,
        Iding INT,
        pc_nm NVARCHAR(35)
    );

    INSERT INTO cities (code, aname, ename, country_code) VALUES
    (1, N'الدوحة', N'Doha', 1),
    (2, N'الوكرة', N'Al Wakra', 1),
    (3, N'الخور', N'Al Khor', 1),
    (4, N'دبي', N'Dubai', 2),
    (5, N'أبوظبي', N'Abu Dhabi', 2),
    (6, N'الشارقة', N'Sharjah', 2),
    (7, N'الرياض', N'Riyadh', 3),
    (8, N'جدة', N'Jeddah', 3),
    (9, N'الدمام', N'Dammam', 3);
END
";
            // Like countries, the nine cities are seeded only in the run that creates the table.
            // Their country_code values 1, 2 and 3 depend on the countries seed using the same
            // codes.
            ExecuteNonQuery(conn, sql);

            // نضمن كل الأعمدة
            sql = @"
        IF COL_LENGTH('cities','is_active')    IS NULL ALTER TABLE cities ADD is_active BIT DEFAULT 1;
        IF COL_LENGTH('cities','is_deleted')   IS NULL ALTER TABLE cities ADD is_deleted BIT DEFAULT 0;
        IF COL_LENGTH('cities','country_code') IS NULL ALTER TABLE cities ADD country_code INT NULL;
        IF COL_LENGTH('cities','company_id')   IS NULL ALTER TABLE cities ADD company_id INT NULL;
        IF COL_LENGTH('cities','created_by')   IS NULL ALTER TABLE cities ADD created_by INT NULL;
        IF COL_LENGTH('cities','created_date') IS NULL ALTER TABLE cities ADD created_date DATETIME DEFAULT GETDATE();
        IF COL_LENGTH('cities','modified_by')  IS NULL ALTER TABLE cities ADD modified_by INT NULL;
        IF COL_LENGTH('cities','modified_date') IS NULL ALTER TABLE cities ADD modified_date DATETIME NULL;
        IF COL_LENGTH('cities','Iding')        IS NULL ALTER TABLE cities ADD Iding INT NULL;
        IF COL_LENGTH('cities','pc_nm')        IS NULL ALTER TABLE cities ADD pc_nm NVARCHAR(35) NULL;
        IF COL_LENGTH('cities','sort_order')   IS NULL ALTER TABLE cities ADD sort_order INT NULL;
            ";
            // country_code appears in this list as well, so a cities table created without it
            // gains the column. The column is added as NULL for existing rows.
            ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Creates marital_status, which has no company_id and no audit columns, then makes sure
        /// codes 1 to 5 exist.
        /// </summary>
        private void CreateMaritalStatusTable(SqlConnection conn)
        {
            string sql = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='marital_status' AND xtype='U')
        BEGIN
            CREATE TABLE marital_status (
                code SMALLINT,
                aname NVARCHAR(50),
                ename NVARCHAR(50),
                is_active BIT DEFAULT 1,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Each code is checked and inserted on its own. Deleting code 3 brings it back on the
            // next run. A row that already has code 3 keeps its own names even if they differ from
            // the ones here. Rows with other codes are never touched.
            ExecuteNonQuery(conn, sql);

            // بيانات أساسية
            string data = @"
        IF NOT EXISTS (SELECT 1 FROM marital_status WHERE code = 1)
            INSERT INTO marital_status (code, aname, ename, is_active) VALUES (1, N'أعزب', N'Single', 1);

        IF NOT EXISTS (SELECT 1 FROM marital_status WHERE code = 2)
            INSERT INTO marital_status (code, aname, ename, is_active) VALUES (2, N'متزوج', N'Married', 1);

        IF NOT EXISTS (SELECT 1 FROM marital_status WHERE code = 3)
            INSERT INTO marital_status (code, aname, ename, is_active) VALUES (3, N'مطلق', N'Divorced', 1);

        IF NOT EXISTS (SELECT 1 FROM marital_status WHERE code = 4)
            INSERT INTO marital_status (code, aname, ename, is_active) VALUES (4, N'أرمل', N'Widowed', 1);

        IF NOT EXISTS (SELECT 1 FROM marital_status WHERE code = 5)
            INSERT INTO marital_status (code, aname, ename, is_active) VALUES (5, N'منفصل', N'Separated', 1);";

            // code has no unique constraint here, so these checks are the only thing that keeps
            // the seeded codes from being inserted twice.
            ExecuteNonQuery(conn, data);
        }

        #endregion
    }
}
