/*
 * Brings an existing SQL Server database up to the shape the attendance-sync code expects.
 * EnsureColumnTypes retypes older columns in place. EnsureAttendanceIntegritySchema creates the
 * sheet batch and row tables, the punch log and the review table, with their lookup indexes, when
 * they are absent. Both pass their raw SQL through TrySql, which runs it on the connection the
 * caller hands in and discards any exception, so a failed step neither stops the caller nor
 * reports back. The SQL here checks sys.columns, OBJECT_ID or sys.indexes first, so a repeated
 * call skips whatever already exists.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services;

/// <summary>
/// متانة الحضور: جداول المزامنة التى يعتمدها الرفع من
/// Work Hub (شاشة «استيراد شيت الحضور»).
///
///  • attendance_sheet_batches / attendance_sheet_rows — لقطات الشيت المعتمدة
///    (لكل لقطة نسخة كاملة من صفوفها وتوقيع لكل صف = بصمة القيم التى اعتُمدت).
///  • attendance_punch_log — سجل البصمات المقروءة (جهاز + جوال) بمفتاحها الثابت.
///  • attendance_reviews — علامات المراجعة اليدوية على حالات الشاشة (بصمة
///    الحالة تتغير كلما تغيّرت أيام/ساعات الموظف فيُعاد التنبيه تلقائياً).
/// </summary>
public partial class DatabaseCreator
{
    /// <summary>
    /// تصحيح وتوسيع أنواع بعض الأعمدة فى الجداول القائمة.
    /// </summary>
    private void EnsureColumnTypes(SqlConnection conn)
    {
        // ▸ أعمدة تحمل رموز موظفين نصية داخل نظام رقمى (مصدر خطأ ثابت فى التحويل):
        //   توسعة كل الأعمدة المرسّاة على int إلى NVARCHAR بنفس أسماء الأعمدة.
        TypeFix(conn, "training_attendance", "emp_id",   "NVARCHAR(20) NULL");
        // course_id gets the same NVARCHAR(20) as emp_id in this table, so both identifiers on a
        // training_attendance row can hold text codes.
        TypeFix(conn, "training_attendance", "course_id", "NVARCHAR(20) NULL");
        TypeFix(conn, "employee_deductions", "code",     "NVARCHAR(20) NULL");
        TypeFix(conn, "leave_types",         "code",     "NVARCHAR(20) NULL");
        // Both leave_type_id columns receive the same NVARCHAR(20) type as leave_types.code, so a
        // join or comparison between them involves no implicit conversion between text and
        // numbers.
        TypeFix(conn, "leave_policies",      "leave_type_id", "NVARCHAR(20) NULL");
        TypeFix(conn, "leave_requests",      "leave_type_id", "NVARCHAR(20) NULL");

        // ▸ توسيع أعمدة الأرقام داخل payslips
        TypeWiden(conn, "payslips", "overtime_hours", "DECIMAL(9,2)", 9);
        // absent_days and leave_days both target DECIMAL(5,1), which holds up to 9,999.9 with one
        // decimal place, so a half day such as 2.5 is kept exactly. overtime_hours above gets
        // DECIMAL(9,2), up to 9,999,999.99.
        TypeWiden(conn, "payslips", "absent_days",   "DECIMAL(5,1)", 5);
        TypeWiden(conn, "payslips", "leave_days",    "DECIMAL(5,1)", 5);

        // ▸ عمود السنة فى leave_encashment نصى → يُحوَّل إلى رقمى صراحة
        //   (القيم غير الرقمية تُفرَّغ قبل التحويل)
        string encashFix = @"
        IF EXISTS (SELECT 1 FROM sys.columns c JOIN sys.types y ON c.user_type_id = y.user_type_id
                    WHERE c.object_id = OBJECT_ID('leave_encashment') AND c.name = 'encash_year'
                      AND y.name IN ('nvarchar','varchar','nchar','char'))
        BEGIN
            UPDATE leave_encashment SET encash_year = NULL
             WHERE encash_year IS NOT NULL AND TRY_CONVERT(INT, encash_year) IS NULL;

            ALTER TABLE leave_encashment ALTER COLUMN encash_year INT NULL;
        END";
        // The script acts only while encash_year is still a character type. It first sets to NULL
        // every value TRY_CONVERT cannot read as INT, because otherwise ALTER COLUMN would fail on
        // the first such value and the column would stay text. For example, '15' survives as 15
        // while 'abc' becomes NULL. Once the column is INT, the IF finds no character type and the
        // whole block is skipped.
        TrySql(conn, encashFix);
    }

    /// <summary>تنفيذ اختيارى لا يوقف الفتح عند أى خطأ.</summary>
    private void TrySql(SqlConnection conn, string sql)
    {
        // Every exception from ExecuteNonQuery is caught and dropped, and nothing is returned, so
        // callers cannot tell a successful batch from a failed one.
        try { ExecuteNonQuery(conn, sql); }
        catch (System.Exception) { }
    }

    /// <summary>
    /// Creates the four attendance tables and their indexes when missing, using two separate TrySql
    /// batches, so the punch-log and review tables are still attempted if the sheet batch fails.
    /// Batches and rows share batch_code with no foreign key, and every index is non-unique, so the
    /// database does not reject a repeated batch_code, punch_code or review_code; Id is the only
    /// key. Each index is created only when sys.indexes lacks that name on that table's object_id,
    /// so the same name on another table does not block it.
    /// </summary>
    public void EnsureAttendanceIntegritySchema(SqlConnection conn)
    {
        // ─── 1) لقطات شيت الحضور + أسطرها ───────────────────────────────────
        TrySql(conn, @"
        IF OBJECT_ID(N'attendance_sheet_batches') IS NULL
            CREATE TABLE attendance_sheet_batches (
                batch_code        NVARCHAR(30)  NOT NULL,   -- SHT-yyMMdd-HHmm-XX
                period_year       INT NULL,
                period_month      INT NULL,
                file_name         NVARCHAR(260) NULL,
                file_hash         NVARCHAR(80)  NULL,       -- SHA-256 للملف (للعلم)
                content_sig       NVARCHAR(80)  NULL,       -- توقيع المحتوى المقروء (مفتاح مطابقة الاعتماد)
                emp_count         INT NULL,
                total_hours       DECIMAL(12,2) NULL,
                total_ot          DECIMAL(12,2) NULL,
                scope_note        NVARCHAR(300) NULL,
                status            NVARCHAR(15)  NULL,       -- Pending / Approved / Rejected / Imported
                requested_by      INT NULL,
                requested_by_name NVARCHAR(100) NULL,
                requested_at      DATETIME NULL,
                decided_by        INT NULL,
                decided_by_name   NVARCHAR(100) NULL,
                decided_at        DATETIME NULL,
                decision_note     NVARCHAR(300) NULL,
                imported_by       INT NULL,
                imported_by_name  NVARCHAR(100) NULL,
                imported_at       DATETIME NULL,
                is_deleted        BIT DEFAULT 0,
                company_id        INT NULL,
                Id                INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
        IF OBJECT_ID(N'attendance_sheet_rows') IS NULL
            CREATE TABLE attendance_sheet_rows (
                batch_code      NVARCHAR(30)   NOT NULL,
                emp_code        NVARCHAR(20)   NOT NULL,
                ee_no           NVARCHAR(30)   NULL,
                emp_name        NVARCHAR(200)  NULL,
                days_text       NVARCHAR(1000) NULL,        -- 1=8;2=A;3=V… (قيم الخلايا كما هى)
                ot_normal_text  NVARCHAR(600)  NULL,        -- 5=2;12=1.5…
                ot_holiday_text NVARCHAR(600)  NULL,
                present_days    DECIMAL(6,2) NULL,
                absent_days     DECIMAL(6,2) NULL,
                leave_days      DECIMAL(6,2) NULL,
                total_hours     DECIMAL(9,2) NULL,
                total_ot        DECIMAL(9,2) NULL,
                row_sig         NVARCHAR(80) NULL,
                is_deleted      BIT DEFAULT 0,
                company_id      INT NULL,
                Id              INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
        IF OBJECT_ID(N'attendance_sheet_batches') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_shtbatch_code' AND object_id = OBJECT_ID(N'attendance_sheet_batches'))
            CREATE NONCLUSTERED INDEX IX_shtbatch_code ON attendance_sheet_batches(batch_code);
        IF OBJECT_ID(N'attendance_sheet_rows') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_shtrow_code' AND object_id = OBJECT_ID(N'attendance_sheet_rows'))
            CREATE NONCLUSTERED INDEX IX_shtrow_code ON attendance_sheet_rows(batch_code, emp_code);");

        // ─── 2) سجل البصمات المستقل + علامات المراجعة ───────────────────────
        TrySql(conn, @"
        IF OBJECT_ID(N'attendance_punch_log') IS NULL
            CREATE TABLE attendance_punch_log (
                punch_code      NVARCHAR(60)  NOT NULL,   -- D-<موظف>-yyyyMMddHHmmss (جهاز) · M-… (جوال)
                emp_code        NVARCHAR(20)  NOT NULL,
                attendance_date DATE          NULL,       -- يوم الوردية
                punch_time      DATETIME      NULL,
                source          NVARCHAR(10)  NULL,       -- Device / Mobile
                punch_kind      NVARCHAR(12)  NULL,       -- IN / OUT / BREAK_OUT / BREAK_IN / PUNCH
                device_name     NVARCHAR(100) NULL,
                lat             DECIMAL(10,7) NULL,
                lng             DECIMAL(10,7) NULL,
                batch_code      NVARCHAR(30)  NULL,
                captured_by     NVARCHAR(100) NULL,
                captured_at     DATETIME      NULL,
                row_sig         NVARCHAR(80)  NULL,
                is_deleted      BIT DEFAULT 0,
                company_id      INT NULL,
                Id              INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
        IF OBJECT_ID(N'attendance_reviews') IS NULL
            CREATE TABLE attendance_reviews (
                review_code      NVARCHAR(80)  NOT NULL,  -- <موظف>|yyyyMMdd|<نوع الحالة>
                emp_code         NVARCHAR(20)  NULL,
                attendance_date  DATE          NULL,
                issue_type       NVARCHAR(20)  NULL,
                issue_sig        NVARCHAR(40)  NULL,      -- توقيع الحالة لحظة المراجعة (تعديل لاحق ⇒ تنبيه جديد)
                reviewed_by      INT           NULL,
                reviewed_by_name NVARCHAR(100) NULL,
                reviewed_at      DATETIME      NULL,
                note             NVARCHAR(300) NULL,
                is_deleted       BIT DEFAULT 0,
                company_id       INT NULL,
                Id               INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
        IF OBJECT_ID(N'attendance_punch_log') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_punchlog_code' AND object_id = OBJECT_ID(N'attendance_punch_log'))
            CREATE NONCLUSTERED INDEX IX_punchlog_code ON attendance_punch_log(punch_code);
        IF OBJECT_ID(N'attendance_punch_log') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_punchlog_emp_date' AND object_id = OBJECT_ID(N'attendance_punch_log'))
            CREATE NONCLUSTERED INDEX IX_punchlog_emp_date ON attendance_punch_log(emp_code, attendance_date);
        IF OBJECT_ID(N'attendance_reviews') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_attrev_code' AND object_id = OBJECT_ID(N'attendance_reviews'))
            CREATE NONCLUSTERED INDEX IX_attrev_code ON attendance_reviews(review_code);");
    }
}
