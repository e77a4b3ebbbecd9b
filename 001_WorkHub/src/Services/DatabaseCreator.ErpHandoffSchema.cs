/*
 * Creates, when absent, the header and line tables that record a payroll period's ERP handoff at
 * lock time. EnsureErpHandoffSchema sends a single SQL batch through TrySql, so any error is
 * discarded and the caller carries on. In SQL, header rows are keyed only by the IDENTITY Id. The
 * period_code index, like the line index on (period_code, emp_code), is non-unique and serves
 * lookups rather than enforcing one row per period or per employee.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services;

/// <summary>
/// متانة الرواتب: حزمة تسليم الرواتب إلى ERP عند «قفل الفترة».
/// الربط بين الرأس والبنود بـ (period_code + emp_code)، والمفتاح الفريد بواسطة IDENTITY.
///  • erp_payroll_handoff      : لقطة لحظة القفل (عدد الموظفين + الإجماليات
///                               + التوقيع + رقم المراجعة وحالة القفل/إعادة الفتح).
///  • erp_payroll_handoff_line : بند حزمة لكل موظف: الأساسى والبدلات
///                               والإضافى والمكافأة وإجمالى الاستحقاق
///                               والاستقطاعات والصافى + project_code (من موقع عمل الموظف)
///                               + work_location_id.
/// </summary>
public partial class DatabaseCreator
{
    /// <summary>
    /// Can be called repeatedly: each CREATE TABLE runs only when OBJECT_ID returns NULL, and each
    /// CREATE INDEX only when sys.indexes has no row with that name for that table. An existing
    /// table keeps its columns even if they differ from the definition here.
    /// </summary>
    public void EnsureErpHandoffSchema(SqlConnection conn)
    {
        // Because IX_erphand_period does not enforce uniqueness, a period that is locked, reopened
        // and locked again can hold two header rows. For instance, one could have handoff_rev 1
        // and status Reopened, and another handoff_rev 2 and status Closed, so readers must pick
        // among them. period_code is INT here, while emp_code is NVARCHAR(20) to carry text
        // employee codes.
        TrySql(conn, @"
        IF OBJECT_ID(N'erp_payroll_handoff') IS NULL
            CREATE TABLE erp_payroll_handoff (
                period_code          INT            NOT NULL,       -- pay_periods.code
                pay_year             INT            NULL,
                pay_month            INT            NULL,
                emp_count            INT            NULL,
                total_gross          DECIMAL(18,2)  NULL,           -- مجموع total_earnings
                total_net            DECIMAL(18,2)  NULL,
                total_deductions_all DECIMAL(18,2)  NULL,           -- ثابتة + قروض + سلف + جزاءات
                currency_code        NVARCHAR(10)   NULL,
                sig                  NVARCHAR(80)   NULL,           -- SHA-256 على سطور اللقطة المرتّبة
                handoff_rev          INT            NULL,           -- يزيد مع كل قفل لنفس الفترة
                locked_at            DATETIME       NULL,
                locked_by            INT            NULL,
                locked_by_name       NVARCHAR(100)  NULL,
                reopened_at          DATETIME       NULL,
                reopened_by          INT            NULL,
                status               NVARCHAR(15)   NULL,           -- Closed / Reopened
                is_deleted           BIT            DEFAULT 0,
                company_id           INT            NULL,
                pc_nm                NVARCHAR(60)   NULL,
                Id                   INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
        IF OBJECT_ID(N'erp_payroll_handoff_line') IS NULL
            CREATE TABLE erp_payroll_handoff_line (
                period_code        INT            NOT NULL,
                emp_code           NVARCHAR(20)   NOT NULL,
                subsidiary_id      NVARCHAR(20)   NULL,
                dept_id            INT            NULL,
                work_location_id   INT            NULL,
                project_code       NVARCHAR(20)   NULL,             -- من موقع عمل الموظف
                currency_code      NVARCHAR(10)   NULL,
                basic              DECIMAL(18,2)  NULL,
                housing            DECIMAL(18,2)  NULL,
                transport          DECIMAL(18,2)  NULL,
                phone              DECIMAL(18,2)  NULL,
                other_allowances   DECIMAL(18,2)  NULL,
                fixed_allow_other  DECIMAL(18,2)  NULL,             -- total_allowances − البدلات الأربعة المسمّاة
                overtime_amount    DECIMAL(18,2)  NULL,
                bonus_amount       DECIMAL(18,2)  NULL,
                total_earnings     DECIMAL(18,2)  NULL,
                fixed_deductions   DECIMAL(18,2)  NULL,
                loan_deduction     DECIMAL(18,2)  NULL,
                advance_deduction  DECIMAL(18,2)  NULL,
                penalty_deduction  DECIMAL(18,2)  NULL,
                net_salary         DECIMAL(18,2)  NULL,
                is_deleted         BIT            DEFAULT 0,
                company_id         INT            NULL,
                Id                 INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
        IF OBJECT_ID(N'erp_payroll_handoff') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_erphand_period' AND object_id = OBJECT_ID(N'erp_payroll_handoff'))
            CREATE NONCLUSTERED INDEX IX_erphand_period ON erp_payroll_handoff(period_code);
        IF OBJECT_ID(N'erp_payroll_handoff_line') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_erphandline_key' AND object_id = OBJECT_ID(N'erp_payroll_handoff_line'))
            CREATE NONCLUSTERED INDEX IX_erphandline_key ON erp_payroll_handoff_line(period_code, emp_code);");
    }
}
