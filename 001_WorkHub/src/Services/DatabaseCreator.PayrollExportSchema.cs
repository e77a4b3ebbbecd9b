/*
 * Creates, when absent, the tables that snapshot a payroll sheet export. payroll_exports gets one
 * row per export and payroll_export_rows one row per exported employee, and the two are linked
 * only by export_code. EnsurePayrollExportSchema runs the whole definition as a single TrySql
 * batch, so errors never reach the caller.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services;

/// <summary>
/// متانة الرواتب: جداول حزمة تصدير كشف الرواتب.
///
///  • payroll_exports / payroll_export_rows — لقطة «حزمة تصدير كشف الرواتب» فى
///    لحظة الإصدار: صف لكل موظف بما صُدِّر فعلاً،
///    باسم المصدِّر ومرجع المزامنة (EXP-…) وتوقيع للحزمة والصفوف.
/// </summary>
public partial class DatabaseCreator
{
    /// <summary>
    /// Existing tables are left untouched because each CREATE is guarded by OBJECT_ID, so a column
    /// added to the definition here would not appear in a database that already has the table.
    /// </summary>
    public void EnsurePayrollExportSchema(SqlConnection conn)
    {
        // No foreign key or unique constraint ties payroll_export_rows to payroll_exports. The
        // (export_code, emp_code) index lets one export's rows, or one employee inside it, be
        // located by seek, but two rows for the same employee in one export are still accepted.
        // Amounts use DECIMAL(18,2) and day or hour counts use DECIMAL(9,2), e.g. 21.5 paid days.
        TrySql(conn, @"
        IF OBJECT_ID(N'payroll_exports') IS NULL
            CREATE TABLE payroll_exports (
                export_code     NVARCHAR(30)   NOT NULL,        -- EXP-yyMMdd-HHmm-XX (فريد بين الأجهزة)
                pay_period_id   INT            NULL,
                period_title    NVARCHAR(150)  NULL,
                scope_title     NVARCHAR(150)  NULL,            -- القسم المصدَّر أو «الكل»
                row_count       INT            NULL,
                total_net       DECIMAL(18,2)  NULL,
                file_name       NVARCHAR(260)  NULL,
                file_sig        NVARCHAR(80)   NULL,            -- توقيع مجموع الصفوف
                export_by       INT            NULL,
                export_by_name  NVARCHAR(100)  NULL,
                export_date     DATETIME       NULL,
                is_deleted      BIT            DEFAULT 0,
                company_id      INT            NULL,
                pc_nm           NVARCHAR(60)   NULL,
                Id              INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
        IF OBJECT_ID(N'payroll_export_rows') IS NULL
            CREATE TABLE payroll_export_rows (
                export_code  NVARCHAR(30) NOT NULL,
                emp_code     NVARCHAR(20) NOT NULL,
                ee_no        NVARCHAR(30)  NULL,
                emp_name     NVARCHAR(200) NULL,
                dept_name    NVARCHAR(150) NULL,
                full_basic   DECIMAL(18,2) NULL, absent_days DECIMAL(9,2) NULL, leave_days DECIMAL(9,2) NULL, paid_days DECIMAL(9,2) NULL,
                basic_paid   DECIMAL(18,2) NULL, housing DECIMAL(18,2) NULL, transport DECIMAL(18,2) NULL, phone DECIMAL(18,2) NULL,
                other_allow  DECIMAL(18,2) NULL, total_allow DECIMAL(18,2) NULL, ot_hours DECIMAL(9,2) NULL, ot_amount DECIMAL(18,2) NULL,
                bonus        DECIMAL(18,2) NULL, gross DECIMAL(18,2) NULL, deductions DECIMAL(18,2) NULL, loans DECIMAL(18,2) NULL,
                advances     DECIMAL(18,2) NULL, penalty DECIMAL(18,2) NULL, net DECIMAL(18,2) NULL, absence_ded DECIMAL(18,2) NULL,
                row_sig      NVARCHAR(80)  NULL,
                is_deleted   BIT DEFAULT 0,
                company_id   INT NULL,
                Id           INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
        IF OBJECT_ID(N'payroll_exports') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_payexp_code' AND object_id = OBJECT_ID(N'payroll_exports'))
            CREATE NONCLUSTERED INDEX IX_payexp_code ON payroll_exports(export_code);
        IF OBJECT_ID(N'payroll_export_rows') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_payexprow_code' AND object_id = OBJECT_ID(N'payroll_export_rows'))
            CREATE NONCLUSTERED INDEX IX_payexprow_code ON payroll_export_rows(export_code, emp_code);");
    }
}
