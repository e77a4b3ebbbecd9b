/*
 * Adds missing approval-workflow columns and tables to the local database by running one batch of
 * T-SQL. Each ALTER runs only when its table exists and the column is absent, checked with
 * OBJECT_ID and COL_LENGTH. Each CREATE TABLE runs only when the table is absent. EnsureLocal runs
 * the batch and records success in a static flag, so later calls in the same process return at
 * once. The two resignation_requests ALTERs come after that table's CREATE, so the table exists by
 * the time their checks run. The NOT NULL bit columns carry DEFAULT constraints because SQL Server
 * needs a default to add a NOT NULL column to a table that already has rows.
 */
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>
/// ضمان البنية الناقصة للموافقات محلياً — فلا يتوقّف الحفظ/الإرسال لو لم تُطبَّق
/// الأعمدة والجداول الجديدة بعد. كل عبارة مشروطة بوجود الجدول وغياب العمود.
/// </summary>
public static class WorkflowSchema
{
    /// <summary>عام: يكفي تنفيذها مرّة واحدة لكل جلسة (idempotent أصلاً).</summary>
    private static bool _done;

    /// <summary>الخطة المقترحة — هيكل فقط، بلا بيانات.</summary>
    public const string Sql = """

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
        -- سالم 11/11 (PG rev 97) — طلبات الاستقالة من الجوال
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
        IF OBJECT_ID(N'resignation_requests') IS NOT NULL AND COL_LENGTH(N'resignation_requests', N'required_notice_days') IS NULL ALTER TABLE resignation_requests ADD required_notice_days INT NULL;
        """;

    /// <summary>يضمن البنية المحلية مرّة واحدة بالجلسة. لا يرمي أي استثناء.</summary>
    public static void EnsureLocal()
    {
        // The flag lives for the process only. A new process runs the batch again, and the guards
        // skip every part that is already present.
        if (_done) { return; }
        // The whole script is sent as one command. The flag is set only after the command returns,
        // so if it throws, the exception is dropped, callers continue with the existing schema,
        // and the next call retries.
        try { DatabaseHelper.ExecuteNonQuery(Sql); _done = true; }
        catch { }
    }
}
