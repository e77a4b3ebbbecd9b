/*
 * Creates the SQL Server tables behind attendance, shifts and schedules, holidays, overtime,
 * absences, leave settlements, work locations, attendance devices and fingerprint templates, and
 * adds their indexes and later columns. Each method builds T-SQL text and passes it with the
 * caller's open connection to ExecuteNonQuery, one batch at a time. Every batch is guarded by IF
 * NOT EXISTS against sysobjects, sys.indexes, sys.columns or the table's rows, so the methods can
 * run again on a database that already has these objects. Within a method the CREATE TABLE batch
 * comes first, because the later index and column batches locate the table through OBJECT_ID.
 * Createteraw_puncheTable also alters attendance_devices, so it depends on
 * CreateAttendanceDevicesTable having run first.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        /// <summary>
        /// Creates leave_settlements, then adds an index on (emp_code, status). The table check
        /// matches on name with xtype 'U' (user table), so an existing table is left as it is and
        /// no missing columns are added to it. Rows are identified only by the identity Id.
        /// settle_code and emp_code can repeat. status starts as 'Draft' when the insert does not
        /// supply a value.
        /// </summary>
        private void CreateLeaveSettlementsTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='leave_settlements' AND xtype='U')
        BEGIN
            CREATE TABLE leave_settlements (
                settle_code NVARCHAR(20),
                emp_code NVARCHAR(20),
                settle_date DATE DEFAULT GETDATE(),
                join_date DATE,
                last_leave_returned DATE,                  -- ✅ تاريخ آخر رجوع من إجازة (أو hire_date لأول مرة)
                last_working_date DATE,                    -- ✅ آخر يوم عمل قبل الإجازة
                expected_return_date DATE,                 -- ✅ التاريخ المتوقع للرجوع
                service_days_in_period INT DEFAULT 0,    -- عدد أيام الفترة من last_leave_returned إلى last_working_date
                basic_salary DECIMAL(18,2),
                total_allowances DECIMAL(18,2) DEFAULT 0,
                gross_salary DECIMAL(18,2) DEFAULT 0,
                -- Salary Dues
                salary_days INT DEFAULT 0,
                month_days INT DEFAULT 30,
                salary_dues DECIMAL(18,2) DEFAULT 0,
                -- Leave Dues (Accrued)
                leave_days_per_year INT DEFAULT 21,
                accrued_leave_days DECIMAL(10,2) DEFAULT 0,
                accrued_leave_amount DECIMAL(18,2) DEFAULT 0,
                -- Deductions
                deductions DECIMAL(18,2) DEFAULT 0,
                deduction_reason NVARCHAR(500),
                -- Totals
                total_dues DECIMAL(18,2) DEFAULT 0,
                net_settlement DECIMAL(18,2),
                -- Metadata
                law_country NVARCHAR(5),
                note NVARCHAR(500),
                status NVARCHAR(20) DEFAULT 'Draft',           -- Draft / Approved / Paid
                approved_by INT,
                approval_date DATE,
                paid_date DATE,
                payment_reference NVARCHAR(50),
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
            // Runs before the index batch. If leave_settlements did not exist,
            // OBJECT_ID('leave_settlements') would return NULL, the existence check would pass,
            // and CREATE INDEX would fail on the missing table.
            ExecuteNonQuery(conn, query);

            // The sys.indexes check filters on both the index name and the table's object_id. An
            // index with the same name on another table therefore does not block this one.
            query = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_leave_settle_emp' AND object_id = OBJECT_ID('leave_settlements'))
            CREATE NONCLUSTERED INDEX IX_leave_settle_emp ON leave_settlements(emp_code, status);";
            // Leading with emp_code and then status lets a query read one employee's settlements,
            // narrowed to a single status, from the index.
            ExecuteNonQuery(conn, query);
        }



        /// <summary>
        /// Creates work_shifts with no extra indexes. grace_in_min and grace_out_min default to 0
        /// and is_active defaults to 1. min_hours is DECIMAL(4,2), so it holds values up to 99.99.
        /// The flex_start_from and flex_start_to columns are plain nullable TIME values, and
        /// nothing in the table ties them to is_flexible.
        /// </summary>
        private void CreateWorkShiftsTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='work_shifts' AND xtype='U')
        BEGIN
            CREATE TABLE work_shifts (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                start_time TIME,
                end_time TIME,
                break_start TIME,
                break_end TIME,
                break_duration_min SMALLINT,
                grace_in_min SMALLINT DEFAULT 0,
                grace_out_min SMALLINT DEFAULT 0,
                min_hours DECIMAL(4,2),
                is_night_shift BIT DEFAULT 0,
                is_flexible BIT DEFAULT 0,
                flex_start_from TIME,
                flex_start_to TIME,
                is_active BIT DEFAULT 1,
                notes NVARCHAR(300),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, query);
        }

        /// <summary>
        /// Creates work_schedules with one shift id column and one off flag for each weekday. The
        /// shift ids are plain INT columns with no foreign key to work_shifts. The defaults mark
        /// Friday and Saturday as off and the other five days as working. An insert that supplies
        /// only the shift ids therefore gives a Sunday-to-Thursday week.
        /// </summary>
        private void CreateWorkSchedulesTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='work_schedules' AND xtype='U')
        BEGIN
            CREATE TABLE work_schedules (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                schedule_type NVARCHAR(20),
                sunday_shift_id INT,
                monday_shift_id INT,
                tuesday_shift_id INT,
                wednesday_shift_id INT,
                thursday_shift_id INT,
                friday_shift_id INT,
                saturday_shift_id INT,
                sunday_off BIT DEFAULT 0,
                monday_off BIT DEFAULT 0,
                tuesday_off BIT DEFAULT 0,
                wednesday_off BIT DEFAULT 0,
                thursday_off BIT DEFAULT 0,
                friday_off BIT DEFAULT 1,
                saturday_off BIT DEFAULT 1,
                is_active BIT DEFAULT 1,
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, query);
        }

        /// <summary>
        /// Creates public_holidays. total_days is a stored column, not derived from start_date and
        /// end_date, so the writer must set it to match the date range. For example, 1 to 3 of a
        /// month inclusive would be stored as 3. holiday_year is likewise stored separately from
        /// the dates.
        /// </summary>
        private void CreatePublicHolidaysTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='public_holidays' AND xtype='U')
        BEGIN
            CREATE TABLE public_holidays (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                start_date DATE,
                end_date DATE,
                total_days SMALLINT,
                holiday_year SMALLINT,
                is_recurring BIT DEFAULT 0,
                applies_to_all BIT DEFAULT 1,
                notes NVARCHAR(300),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, query);
        }


        /// <summary>
        /// Creates employee_off_days, which holds one row of seven off flags for each employee.
        /// Unlike work_schedules, every day defaults to 0, so a new row marks no day off unless the
        /// insert sets one. The UNIQUE constraint covers emp_code alone, not company_id. The same
        /// emp_code therefore cannot appear under two companies, and a second insert for an
        /// employee fails rather than adding a row.
        /// </summary>
        private void CreateEmployeeOffDaysTable(SqlConnection conn)
        {
            string query = @"
    IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employee_off_days' AND xtype='U')
    BEGIN
        CREATE TABLE employee_off_days (
            emp_code NVARCHAR(20),
            saturday_off BIT DEFAULT 0,
            sunday_off BIT DEFAULT 0,
            monday_off BIT DEFAULT 0,
            tuesday_off BIT DEFAULT 0,
            wednesday_off BIT DEFAULT 0,
            thursday_off BIT DEFAULT 0,
            friday_off BIT DEFAULT 0,
            notes NVARCHAR(200),
            company_id INT,
            created_by INT,
            created_date DATETIME DEFAULT GETDATE(),
            modified_by INT,
            modified_date DATETIME,
            Iding INT,
            pc_nm NVARCHAR(35),
            Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
            CONSTRAINT emp_off_days_unique UNIQUE (emp_code )
        )
    END";
            ExecuteNonQuery(conn, query);

            // Adds a named nonclustered index on emp_code, separate from the index SQL Server
            // builds to enforce the UNIQUE constraint.
            query = @"
    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_employee_off_days_emp' AND object_id = OBJECT_ID('employee_off_days'))
        CREATE NONCLUSTERED INDEX IX_employee_off_days_emp ON employee_off_days(emp_code)";
            ExecuteNonQuery(conn, query);
        }

        /// <summary>
        /// Creates overtime_rules. multiplier is DECIMAL(3,2), so it can hold values from 0.00 to
        /// 9.99 and defaults to 1.50 when omitted. requires_approval and is_active both default to
        /// 1.
        /// </summary>
        private void CreateOvertimeRulesTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='overtime_rules' AND xtype='U')
        BEGIN
            CREATE TABLE overtime_rules (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                ot_type NVARCHAR(30),
                multiplier DECIMAL(3,2) DEFAULT 1.50,
                max_daily_hours DECIMAL(4,2),
                max_monthly_hours DECIMAL(5,2),
                requires_approval BIT DEFAULT 1,
                is_active BIT DEFAULT 1,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            // Must run before the seed batch, because that batch reads from overtime_rules.
            ExecuteNonQuery(conn, query);

            // The seed is inserted only when overtime_rules has no rows at all. A single existing
            // row of any kind skips all four inserts, while emptying the table makes the next run
            // insert them again. The seeded rows leave company_id NULL and leave max_daily_hours
            // and max_monthly_hours NULL.
            ExecuteNonQuery(conn, @"
        IF NOT EXISTS (SELECT 1 FROM overtime_rules)
        BEGIN
            INSERT INTO overtime_rules (code, aname, ename, ot_type, multiplier, requires_approval, is_active)
            VALUES (1, N'عادي',  N'Normal',    N'Normal',    1.00, 1, 1),
                   (2, N'عطلة',  N'Holiday',   N'Holiday',   2.00, 1, 1),
                   (3, N'ليلي',  N'Night',     N'Night',     1.50, 1, 1),
                   (4, N'طوارئ', N'Emergency', N'Emergency', 2.50, 1, 1);
        END");
        }

        /// <summary>
        /// Creates work_locations. latitude and longitude are DECIMAL(10,7): three digits before
        /// the point and seven after, which covers ±180 degrees with a step of 0.0000001 degrees.
        /// geofence_radius defaults to 200 when omitted. project_code is nullable, so a location
        /// can exist without a project.
        /// </summary>
        private void CreateWorkLocationsTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='work_locations' AND xtype='U')
        BEGIN
            CREATE TABLE work_locations (
                code SMALLINT,
                aname NVARCHAR(100),
                ename NVARCHAR(100),
                address NVARCHAR(300),
                map_link NVARCHAR(500),
                latitude DECIMAL(10,7),
                longitude DECIMAL(10,7),
                geofence_radius INT DEFAULT 200,
                is_active BIT DEFAULT 1,
                project_code NVARCHAR(20) NULL,   -- #86: المشروع الذى يتبعه الموقع (يتزامن)
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, query);
        }


        /// <summary>
        /// Creates attendance_geofence_events, one row per location event for an employee.
        /// distance_meters and inside_geofence are stored as written by the caller; the table does
        /// not compute them from the coordinates. attendance_date is kept apart from event_at, so
        /// events can be grouped by workday without casting the timestamp.
        /// </summary>
        private void CreateAttendanceGeofenceEventsTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='attendance_geofence_events' AND xtype='U')
        BEGIN
            CREATE TABLE attendance_geofence_events (
                emp_code NVARCHAR(20),
                work_location_id INT,
                event_type NVARCHAR(20),       -- CHECKIN, EXIT, ENTER, CHECKOUT
                event_at DATETIME DEFAULT GETDATE(),
                latitude DECIMAL(10,7),
                longitude DECIMAL(10,7),
                distance_meters INT,
                inside_geofence BIT,
                attendance_date DATE,
                notes NVARCHAR(500),
                is_deleted BIT DEFAULT 0,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, query);

            query = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_geofence_emp_date' AND object_id = OBJECT_ID('attendance_geofence_events'))
            CREATE NONCLUSTERED INDEX IX_geofence_emp_date ON attendance_geofence_events(emp_code, attendance_date);";
            // The (emp_code, attendance_date) index serves lookups of one employee's events for a
            // single day.
            ExecuteNonQuery(conn, query);
        }


        /// <summary>
        /// Creates attendance_location_moves, keyed by emp_id rather than emp_code. Each move
        /// stores the from and to location ids, codes and names on the row itself. A move can
        /// therefore be read without joining work_locations and keeps its names after a location is
        /// renamed.
        /// </summary>
        private void CreateAttendanceLocationMovesTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='attendance_location_moves' AND xtype='U')
        BEGIN
            CREATE TABLE attendance_location_moves (
                emp_id NVARCHAR(20),
                attendance_date DATE,
                move_at DATETIME,
                from_location_id INT,
                from_location_code INT,
                from_location_name NVARCHAR(150),
                to_location_id INT,
                to_location_code INT,
                to_location_name NVARCHAR(150),
                latitude DECIMAL(10,7),
                longitude DECIMAL(10,7),
                device_id NVARCHAR(64),
                notes NVARCHAR(300),
                is_deleted BIT DEFAULT 0,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, query);

            query = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_att_loc_moves_emp_date' AND object_id = OBJECT_ID('attendance_location_moves'))
            CREATE NONCLUSTERED INDEX IX_att_loc_moves_emp_date ON attendance_location_moves(emp_id, attendance_date);";
            // The (emp_id, attendance_date) index serves reads of one employee's moves on a given
            // day.
            ExecuteNonQuery(conn, query);
        }


        /// <summary>
        /// Creates mobile_screen_settings. emp_id is NOT NULL and defaults to '*', so a row
        /// inserted without an emp_id is stored under '*' rather than NULL. screen_key is required.
        /// </summary>
        private void CreateMobileScreenSettingsTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='mobile_screen_settings' AND xtype='U')
        BEGIN
            CREATE TABLE mobile_screen_settings (
                emp_id NVARCHAR(20) NOT NULL DEFAULT '*',
                screen_key NVARCHAR(50) NOT NULL,
                is_visible BIT DEFAULT 1,
                is_deleted BIT DEFAULT 0,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, query);

            // The unique index allows at most one row for each (emp_id, screen_key) pair,
            // including the '*' rows. is_deleted is not part of the key, so a soft-deleted row
            // still blocks inserting the same pair again. company_id is not part of the key
            // either.
            query = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='UX_mobile_screen_settings' AND object_id = OBJECT_ID('mobile_screen_settings'))
            CREATE UNIQUE NONCLUSTERED INDEX UX_mobile_screen_settings ON mobile_screen_settings(emp_id, screen_key);";
            ExecuteNonQuery(conn, query);
        }



        /// <summary>
        /// Creates attendance_devices, then makes sure the columns that later code reads exist.
        /// port is SMALLINT, so values above 32767 cannot be stored.
        /// </summary>
        private void CreateAttendanceDevicesTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='attendance_devices' AND xtype='U')
        BEGIN
            CREATE TABLE attendance_devices (
                code SMALLINT,
                device_name NVARCHAR(100),
                device_type NVARCHAR(30),
                serial_number NVARCHAR(50),
                ip_address NVARCHAR(20),
                port SMALLINT,
                location_id INT,
                last_sync DATETIME,
                is_active BIT DEFAULT 1,
                company_id INT,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
            )
        END";
            ExecuteNonQuery(conn, query);

            // Adds username, password and serial_number to an attendance_devices table that was
            // created without them. On a table just created by the previous batch, serial_number
            // already exists and its branch does nothing. Each ALTER is wrapped in EXEC, so it is
            // compiled only when its branch actually runs.
            query = @"
IF NOT EXISTS (SELECT * FROM sys.columns 
               WHERE object_id = OBJECT_ID(N'attendance_devices') AND name = N'username')
BEGIN
    EXEC('ALTER TABLE attendance_devices ADD username NVARCHAR(50) NULL');
END

IF NOT EXISTS (SELECT * FROM sys.columns 
               WHERE object_id = OBJECT_ID(N'attendance_devices') AND name = N'password')
BEGIN
    EXEC('ALTER TABLE attendance_devices ADD password NVARCHAR(100) NULL');
END

IF NOT EXISTS (SELECT * FROM sys.columns 
               WHERE object_id = OBJECT_ID(N'attendance_devices') AND name = N'serial_number')
BEGIN
    EXEC('ALTER TABLE attendance_devices ADD serial_number NVARCHAR(50) NULL');
END
";
            ExecuteNonQuery(conn, query);
        }


        /// <summary>
        /// Creates raw_punche, which holds punches as received from devices, and then extends
        /// attendance_devices. The three indexes sit inside the same BEGIN block as CREATE TABLE,
        /// so they are built only when the table is created. An existing raw_punche table that
        /// lacks them does not get them here.
        /// </summary>
        private void Createteraw_puncheTable(SqlConnection conn)
        {
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='raw_punche' AND xtype='U')
BEGIN
    CREATE TABLE raw_punche (
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
        device_id INT,
        device_serial NVARCHAR(50),
        emp_code NVARCHAR(50) NOT NULL,
        punch_time DATETIME NOT NULL,
        in_out_mode INT DEFAULT 0,              -- 0=In, 1=Out, 2=BreakOut, 3=BreakIn
        verify_mode INT DEFAULT 0,              -- 0=Pwd, 1=FP, 2=Card, 15=Face
        work_code INT DEFAULT 0,
        received_at DATETIME DEFAULT GETDATE(),
        received_via NVARCHAR(20) DEFAULT 'realtime',  -- 'realtime', 'pull', 'push'
        imported BIT DEFAULT 0,
        imported_at DATETIME NULL,
        company_id INT
    );
    
    CREATE UNIQUE INDEX IX_raw_punche_unique 
        ON raw_punche(device_serial, emp_code, punch_time);
    CREATE INDEX IX_raw_punche_imported ON raw_punche(imported, punch_time);
    CREATE INDEX IX_raw_punche_emp ON raw_punche(emp_code, punch_time);
END


";
            // Must finish before the next batch, although that batch touches attendance_devices
            // rather than raw_punche.
            ExecuteNonQuery(conn, query);

            // Alters attendance_devices, so that table must already exist. Otherwise OBJECT_ID
            // returns NULL, every sys.columns check finds nothing, and the first ALTER fails.
            // sync_fingerprints is added as a nullable BIT with DEFAULT 1 and without WITH VALUES,
            // so rows already present get NULL while rows inserted later get 1. A reader that
            // treats NULL as 1 sees the same result for old and new devices.
            query = @"IF NOT EXISTS (SELECT * FROM sys.columns 
               WHERE object_id = OBJECT_ID(N'attendance_devices') AND name = N'serial_number')
BEGIN
    EXEC('ALTER TABLE attendance_devices ADD serial_number NVARCHAR(50) NULL');
END

IF NOT EXISTS (SELECT * FROM sys.columns 
               WHERE object_id = OBJECT_ID(N'attendance_devices') AND name = N'username')
BEGIN
    EXEC('ALTER TABLE attendance_devices ADD username NVARCHAR(50) NULL');
END

IF NOT EXISTS (SELECT * FROM sys.columns 
               WHERE object_id = OBJECT_ID(N'attendance_devices') AND name = N'password')
BEGIN
    EXEC('ALTER TABLE attendance_devices ADD password NVARCHAR(100) NULL');
END

-- ✅ هل الجهاز يشارك في FingerprintHub؟ (بعض الأجهزة قد لا نريد المشاركة معها)
IF NOT EXISTS (SELECT * FROM sys.columns 
               WHERE object_id = OBJECT_ID(N'attendance_devices') AND name = N'sync_fingerprints')
BEGIN
    EXEC('ALTER TABLE attendance_devices ADD sync_fingerprints BIT DEFAULT 1');
END

-- ✅ آخر sync بصمات
IF NOT EXISTS (SELECT * FROM sys.columns 
               WHERE object_id = OBJECT_ID(N'attendance_devices') AND name = N'last_fp_sync')
BEGIN
    EXEC('ALTER TABLE attendance_devices ADD last_fp_sync DATETIME NULL');
END";
            ExecuteNonQuery(conn, query);
        }

        /// <summary>
        /// Creates template_distribution_log, with one row per fingerprint action for one finger of
        /// one employee on one device. status defaults to 'pending', attempt_count to 0 and
        /// scheduled_at to the insert time. Nothing makes (emp_code, finger_index, device_id)
        /// unique, so the same action can be logged more than once.
        /// </summary>
        private void Createtemplate_distribution_logTable(SqlConnection conn)
        {
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='template_distribution_log' AND xtype='U')
BEGIN
    CREATE TABLE template_distribution_log (
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
        emp_code NVARCHAR(50) NOT NULL,
        finger_index INT NOT NULL,
        device_id INT NOT NULL,                 -- code من attendance_devices
        device_serial NVARCHAR(50),
        action NVARCHAR(20) NOT NULL,           -- 'upload', 'delete', 'update'
        status NVARCHAR(20) DEFAULT 'pending',  -- 'pending', 'success', 'failed', 'skipped'
        error_message NVARCHAR(500),
        attempt_count INT DEFAULT 0,
        scheduled_at DATETIME DEFAULT GETDATE(),
        completed_at DATETIME NULL,
        template_version INT DEFAULT 1
    );
    
    CREATE INDEX IX_tdl_status ON template_distribution_log(status, scheduled_at);
    CREATE INDEX IX_tdl_emp_device ON template_distribution_log(emp_code, device_id);
END

";
            ExecuteNonQuery(conn, query);
        }

        /// <summary>
        /// Creates employee_templates, which stores the binary fingerprint templates. The unique
        /// index on (emp_code, finger_index) allows one template per finger per employee, whatever
        /// the company or template_format. Replacing a finger is therefore an UPDATE, not a second
        /// INSERT.
        /// </summary>
        private void Createemployee_templatesTable(SqlConnection conn)
        {
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='employee_templates' AND xtype='U')
BEGIN
    CREATE TABLE employee_templates (
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
        emp_code NVARCHAR(50) NOT NULL,
        finger_index INT NOT NULL,              -- 0-9 (10 أصابع)
        template_data VARBINARY(MAX) NOT NULL,  -- البصمة نفسها
        template_size INT DEFAULT 0,
        template_format NVARCHAR(20) DEFAULT 'ZK',  -- ZK, ANSI, ISO
        quality INT DEFAULT 0,
        flag INT DEFAULT 1,                     -- 1=Valid, 3=Duress
        captured_at DATETIME DEFAULT GETDATE(),
        captured_from_device NVARCHAR(50),      -- serial الجهاز اللي اتسحبت منه
        company_id INT,
        is_active BIT DEFAULT 1,
        last_modified DATETIME DEFAULT GETDATE(),
        version INT DEFAULT 1                   -- ✅ للـ versioning عند التحديث
    );
    
    CREATE UNIQUE INDEX IX_emp_templates_unique 
        ON employee_templates(emp_code, finger_index);
    CREATE INDEX IX_emp_templates_emp ON employee_templates(emp_code);
    CREATE INDEX IX_emp_templates_modified ON employee_templates(last_modified);
END

";
            // As in raw_punche, the three indexes are built only in the same run that creates the
            // table.
            ExecuteNonQuery(conn, query);
        }
        /// <summary>
        /// Creates daily_attendance with one row per employee per day per company, adds the punch1
        /// to punch6 columns, then builds three indexes. In a SQL Server UNIQUE constraint, NULLs
        /// count as equal. For example, two rows for the same emp_id and attendance_date with
        /// company_id NULL in both cannot coexist. status defaults to 'Present'. work_hours and
        /// overtime_hours are DECIMAL(5,2), so they hold up to 999.99.
        /// </summary>
        private void CreateDailyAttendanceTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='daily_attendance' AND xtype='U')
        BEGIN
            CREATE TABLE daily_attendance (
                emp_id NVARCHAR(20),
                attendance_date DATE,
                shift_id INT,
                check_in DATETIME,
                check_out DATETIME,
                check_in_method NVARCHAR(20),
                check_out_method NVARCHAR(20),
                check_in_location_id INT,
                check_out_location_id INT,
                check_in_lat DECIMAL(10,7),
                check_in_lng DECIMAL(10,7),
                check_out_lat DECIMAL(10,7),
                check_out_lng DECIMAL(10,7),
                check_in_photo NVARCHAR(500),
                check_out_photo NVARCHAR(500),
                face_match_score_in DECIMAL(5,2),
                face_match_score_out DECIMAL(5,2),
                work_hours DECIMAL(5,2),
                overtime_hours DECIMAL(5,2),
                late_minutes INT DEFAULT 0,
                early_leave_minutes INT DEFAULT 0,
                status NVARCHAR(20) DEFAULT 'Present',
                is_manual BIT DEFAULT 0,
                manual_reason NVARCHAR(200),
                approved_by INT,
                notes NVARCHAR(300),
                company_id INT,
                created_by INT,
                created_date DATETIME DEFAULT GETDATE(),
                modified_by INT,
                modified_date DATETIME,
                Iding INT,
                pc_nm NVARCHAR(35),
                Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED,
                CONSTRAINT att_emp_date_unique UNIQUE (emp_id, attendance_date, company_id)
            )
        END";
            ExecuteNonQuery(conn, query);
            // 🆕 إضافة أعمدة punches متعددة إذا لم تكن موجودة
            query = @"
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('daily_attendance') AND name='punch1') ALTER TABLE daily_attendance ADD punch1 DATETIME NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('daily_attendance') AND name='punch2') ALTER TABLE daily_attendance ADD punch2 DATETIME NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('daily_attendance') AND name='punch3') ALTER TABLE daily_attendance ADD punch3 DATETIME NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('daily_attendance') AND name='punch4') ALTER TABLE daily_attendance ADD punch4 DATETIME NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('daily_attendance') AND name='punch5') ALTER TABLE daily_attendance ADD punch5 DATETIME NULL;
        IF NOT EXISTS (SELECT * FROM sys.columns WHERE object_id=OBJECT_ID('daily_attendance') AND name='punch6') ALTER TABLE daily_attendance ADD punch6 DATETIME NULL;";
            // The six ALTER statements are independent of each other, so a table missing only
            // punch5 and punch6 gains just those two. All six columns are nullable, so the ALTER
            // succeeds on a table that already has rows, and those rows hold NULL in every new
            // punch column.
            ExecuteNonQuery(conn, query);
            // Indexes
            query = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_attendance_date' AND object_id = OBJECT_ID('daily_attendance'))
            CREATE NONCLUSTERED INDEX IX_attendance_date ON daily_attendance(attendance_date)";
            // The attendance_date index serves scans of all employees for a date or date range.
            ExecuteNonQuery(conn, query);

            query = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_attendance_emp' AND object_id = OBJECT_ID('daily_attendance'))
            CREATE NONCLUSTERED INDEX IX_attendance_emp ON daily_attendance(emp_id)";
            ExecuteNonQuery(conn, query);

            query = @"
        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_attendance_company' AND object_id = OBJECT_ID('daily_attendance'))
            CREATE NONCLUSTERED INDEX IX_attendance_company ON daily_attendance(company_id, attendance_date)";
            // Leading with company_id and then attendance_date lets a query for one company's date
            // range read a contiguous part of the index.
            ExecuteNonQuery(conn, query);
        }

        /// <summary>
        /// Creates overtime_entries and then its four indexes. ot_type is stored as text rather
        /// than as an overtime_rules Id. The entry also has its own multiplier and hourly_rate
        /// columns, so a saved row keeps the values written with it even if overtime_rules changes
        /// later. status defaults to 'Pending' and applied_to_payroll to 0.
        /// </summary>
        private void CreateOvertimeEntriesTable(SqlConnection conn)
        {
            string query = @"
        IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='overtime_entries' AND xtype='U')
        BEGIN
           CREATE TABLE overtime_entries (
    ot_code NVARCHAR(20),           -- يفضل string زي باقي الأكواد
    emp_id NVARCHAR(20),            -- emp_code — زي daily_attendance
    ot_date DATETIME,
    start_time DATETIME,            -- datetime أفضل من TIME للحسابات
    end_time DATETIME,
    total_hours DECIMAL(5,2),
    ot_type NVARCHAR(20),           -- أفضل من ot_rule_id
    multiplier DECIMAL(3,2),
    hourly_rate DECIMAL(10,2),      -- مفيد للحساب
    ot_amount DECIMAL(10,2),
    reason NVARCHAR(300),
    status NVARCHAR(20) DEFAULT 'Pending',  -- خليه status بس الكود يستخدم نفس الاسم
    approved_by INT,
    approval_date DATETIME,
    applied_to_payroll BIT DEFAULT 0,   -- مهم للرواتب
    payroll_month DATETIME,             -- مهم للرواتب
    notes NVARCHAR(500),
    company_id INT,
    created_by INT,
    created_date DATETIME DEFAULT GETDATE(),
    Iding INT,
    pc_nm NVARCHAR(35),
    Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
)
        END";
            ExecuteNonQuery(conn, query);

            // The batch holds four separately guarded CREATE INDEX statements, so any that already
            // exist are skipped and only the missing ones are built. The (emp_id, ot_date) index
            // serves one employee's entries over a date range. The single-column indexes serve
            // filters on only the employee, the date or the status.
            query = @"
      -- الموجود
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_overtime_emp' AND object_id = OBJECT_ID('overtime_entries'))
    CREATE NONCLUSTERED INDEX IX_overtime_emp ON overtime_entries(emp_id);

-- إضافة: بحث بالتاريخ (أهم filter)
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_overtime_date' AND object_id = OBJECT_ID('overtime_entries'))
    CREATE NONCLUSTERED INDEX IX_overtime_date ON overtime_entries(ot_date);

-- إضافة: بحث بالحالة
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_overtime_status' AND object_id = OBJECT_ID('overtime_entries'))
    CREATE NONCLUSTERED INDEX IX_overtime_status ON overtime_entries(status);

-- إضافة: composite للبحث المتكرر (موظف + تاريخ)
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_overtime_emp_date' AND object_id = OBJECT_ID('overtime_entries'))
    CREATE NONCLUSTERED INDEX IX_overtime_emp_date ON overtime_entries(emp_id, ot_date);";
            ExecuteNonQuery(conn, query);
        }


        /// <summary>
        /// Creates absences and three indexes. days_count is DECIMAL(5,2) and defaults to 1, so a
        /// fractional value such as 0.5 can be stored. is_excused defaults to 0. deduction_amount
        /// has no default and stays NULL unless written.
        /// </summary>
        private void CreateAbsencesTable(SqlConnection conn)
        {
            string query = @"
IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='absences' AND xtype='U')
BEGIN
    CREATE TABLE absences (
        code NVARCHAR(20),
        emp_id NVARCHAR(20),
        absence_date DATE,
        absence_type NVARCHAR(20),
        days_count DECIMAL(5,2) DEFAULT 1,
        is_excused BIT DEFAULT 0,
        reason NVARCHAR(300),
        deduction_amount DECIMAL(18,2),
        company_id INT,
        created_by INT,
        created_date DATETIME DEFAULT GETDATE(),
        Iding INT,
        pc_nm NVARCHAR(35),
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED
    )
END";
            ExecuteNonQuery(conn, query);

            query = @"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_absences_emp' AND object_id = OBJECT_ID('absences'))
    CREATE NONCLUSTERED INDEX IX_absences_emp ON absences(emp_id)";
            // Each index is sent in its own batch after the table batch, because
            // OBJECT_ID('absences') must resolve for the existence check.
            ExecuteNonQuery(conn, query);

            query = @"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_absences_date' AND object_id = OBJECT_ID('absences'))
    CREATE NONCLUSTERED INDEX IX_absences_date ON absences(absence_date)";
            // Single-column index on absence_date, for reading all employees' absences on a date
            // or over a range.
            ExecuteNonQuery(conn, query);

            query = @"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='IX_absences_emp_date' AND object_id = OBJECT_ID('absences'))
    CREATE NONCLUSTERED INDEX IX_absences_emp_date ON absences(emp_id, absence_date)";
            // The (emp_id, absence_date) index serves one employee's absences in a date range. The
            // emp_id-only index serves lookups that have no date.
            ExecuteNonQuery(conn, query);
        }
    }
}
