/*
 * Brings a SQL Server database up to the schema this program expects, in one pass through
 * CreateAllTables on a connection the caller supplies. Every call first runs several Ensure*
 * steps, a series of RunOnce data and column scripts, and some guarded ALTER/CREATE batches whose
 * errors are swallowed. It then reads the stored "tables" schema version and returns early when it
 * already equals "n". Otherwise it calls a long ordered list of Create* methods and further
 * guarded batches for contract, government transaction, recruitment, IT, fleet and housing tables.
 * It then repeats five of the Ensure* steps and finally writes "n" as the tables version, so later
 * calls stop at the gate. All of this runs inside one ReadOnlyGate.SystemWrite scope.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public partial class DatabaseCreator
    {
        /// <summary>
        /// Static entry point. The caller supplies the connection and keeps owning it; it is left
        /// open afterwards whether or not this method opened it. Everything before the version
        /// check runs on every call, so it must stay rerunnable. Everything after the check runs
        /// only until one call completes and records the tables version.
        /// </summary>
        public static void CreateAllTables(SqlConnection conn)
        {
            // The using block wraps every step, so the object returned by
            // ReadOnlyGate.SystemWrite() is disposed in three cases: on the normal end, on the
            // early return at the version gate, and when an exception escapes.
            using (Work_Hub.Data.ReadOnlyGate.SystemWrite())
            {
                // Open() is called only when the state is not Open. An already open connection is
                // reused as is, so a second call on the same connection does not reopen it.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // One instance is created and used for every instance call below, and all of them
                // receive the same open connection.
                DatabaseCreator creator = new DatabaseCreator();
                // These seven Ensure* steps sit before the version gate, so they run on every
                // call, even on a database already at the current tables version. The last five
                // are called again near the end of the full path, after the Create* methods, so on
                // that path each of those five runs twice.
                creator.EnsureMissingColumns(conn);
                creator.EnsureColumnTypes(conn);
                creator.EnsureHrDashboardSchema(conn);
                creator.EnsureReceiptVoucherSchema(conn);
                creator.EnsurePayrollExportSchema(conn);
                creator.EnsureErpHandoffSchema(conn);
                creator.EnsureAttendanceIntegritySchema(conn);

                // Sets eos_tier2_days to eos_tier1_days on every 'QA' row of country_law_rules
                // where the two differ, and stamps modified_date. ISNULL(..., -1) makes NULLs
                // comparable. With tier1 = 21 and tier2 NULL, the test is 21 <> -1, so tier2
                // becomes 21. With both NULL, the test is -1 = -1 and the row is skipped. The
                // OBJECT_ID guard turns the script into a no-op when the table does not exist.
                RunOnce(conn, "qa_eos_tier2_flat", "1", @"
        IF OBJECT_ID(N'country_law_rules') IS NOT NULL
            UPDATE country_law_rules SET eos_tier2_days = eos_tier1_days, modified_date = GETDATE()
             WHERE country_code = 'QA' AND ISNULL(eos_tier2_days, -1) <> ISNULL(eos_tier1_days, -1);");

                // Runs only when overtime_entries and company_info exist and the company_code from
                // SELECT TOP 1 on company_info is 1016. An empty company_info gives NULL, ISNULL
                // turns it into 0, and the block is skipped. Entries whose status is exactly
                // 'Pending' become 'Approved'; a NULL status compares as '' and is left alone.
                // OUTPUT collects each changed ot_code, and one local_change row per non-blank
                // code is queued with is_synced '0'. Backslashes and double quotes are stripped so
                // the hand-built JSON stays valid: OT-7 gives {"ot_code":"OT-7"}.
                RunOnce(conn, "ot_approve_backfill", "1", @"
        IF OBJECT_ID(N'overtime_entries') IS NOT NULL
           AND OBJECT_ID(N'company_info') IS NOT NULL
           AND ISNULL((SELECT TOP 1 company_code FROM company_info), 0) = 1016   -- الواحة
        BEGIN
            DECLARE @touched TABLE (ot_code NVARCHAR(20));

            UPDATE overtime_entries
               SET status = N'Approved', approval_date = GETDATE()
            OUTPUT inserted.ot_code INTO @touched
             WHERE ISNULL(status, '') = 'Pending';

            INSERT INTO local_change
                (table_name, record_id, action_type, change_date, new_data, is_synced, user_code, pc_nm)
            SELECT N'overtime_entries', 0, N'UPDATE', GETDATE(),
                   N'{""ot_code"":""' + REPLACE(REPLACE(t.ot_code, '\', ''), '""', '') + N'""}',
                   '0', 0, N'ot_backfill'
              FROM @touched t
             WHERE t.ot_code IS NOT NULL AND LTRIM(RTRIM(t.ot_code)) <> '';
        END");

                // Upserts five map settings into system_settings through a table variable and a
                // MERGE keyed on setting_key. For a key that already exists, only setting_value is
                // replaced and modified_date refreshed, so an earlier value is overwritten while
                // the descriptions, type and category stay as they were. A missing key is inserted
                // as an editable 'string' setting in category 'map' with company_id 0. This call
                // passes version "2" where the other RunOnce calls pass "1".
                RunOnce(conn, "map_settings", "2", @"
        IF OBJECT_ID(N'system_settings') IS NOT NULL
        BEGIN
            DECLARE @map TABLE (k NVARCHAR(100), v NVARCHAR(500), d_en NVARCHAR(200), d_ar NVARCHAR(200));

            INSERT INTO @map (k, v, d_en, d_ar) VALUES
             (N'map_engine',         N'pmtiles',
              N'Map engine: raster | pmtiles',       N'محرّك الخريطة'),
             (N'map_pmtiles_url',    N'https://maps.tiles.example/gulf-egypt.pmtiles',
              N'URL of the .pmtiles archive',        N'رابط ملف بلاطات الخريطة'),
             (N'map_pmtiles_flavor', N'whisper',
              N'whisper|light|dark|white|grayscale', N'نمط ألوان الخريطة'),
             (N'map_pmtiles_lang',   N'ar',
              N'Label language code',                N'لغة أسماء المعالم'),
             (N'map_tile_maxzoom',   N'19',
              N'Maximum zoom level',                 N'أقصى تقريب');

            MERGE system_settings AS t
            USING (SELECT k, v, d_en, d_ar FROM @map) AS s
               ON t.setting_key = s.k
            WHEN MATCHED THEN
                UPDATE SET t.setting_value = s.v, t.modified_date = GETDATE()
            WHEN NOT MATCHED THEN
                INSERT (setting_key, setting_value, setting_type, category,
                        description_en, description_ar, is_editable,
                        company_id, modified_date)
                VALUES (s.k, s.v, N'string', N'map', s.d_en, s.d_ar, 1, 0, GETDATE());
        END");

                // Hard-deletes duplicate project_tasks among rows not flagged is_deleted. Rows
                // sharing project_id and code are numbered by Id descending, and every row except
                // number 1 is removed, so the highest Id survives. Example: Ids 5, 9 and 12 with
                // the same pair get rn 3, 2 and 1, so 5 and 9 are deleted. Rows already flagged
                // deleted are neither counted nor removed, and NULL project_id values fall into
                // one shared partition. The leading semicolon ends any prior statement, which a
                // WITH clause requires.
                RunOnce(conn, "project_tasks_dedupe", "1", @"
        IF OBJECT_ID(N'project_tasks') IS NOT NULL
        BEGIN
            ;WITH d AS (
                SELECT Id, ROW_NUMBER() OVER (PARTITION BY project_id, code ORDER BY Id DESC) AS rn
                  FROM project_tasks
                 WHERE ISNULL(is_deleted, 0) = 0
            )
            DELETE FROM project_tasks WHERE Id IN (SELECT Id FROM d WHERE rn > 1);
        END");

                // Adds task_progress.project_id when it is missing, then fills it by matching
                // task_id to project_tasks.code. The UPDATE goes through EXEC so it is compiled
                // only after the ALTER has run; written inline, the batch would fail to compile
                // against a column that does not exist yet. Only codes whose live rows point to
                // exactly one project are used: T1 found only under P1 sets P1, while T2 under
                // both P1 and P2 stays NULL. Rows that already have a project_id are not changed.
                RunOnce(conn, "task_progress_project", "1", @"
        IF OBJECT_ID(N'task_progress') IS NOT NULL AND OBJECT_ID(N'project_tasks') IS NOT NULL
        BEGIN
            IF COL_LENGTH('task_progress', 'project_id') IS NULL
                ALTER TABLE task_progress ADD project_id NVARCHAR(20) NULL;
            EXEC(N'
                UPDATE tp SET project_id = x.project_id
                  FROM task_progress tp
                  JOIN (SELECT code, MIN(project_id) AS project_id
                          FROM project_tasks
                         WHERE ISNULL(is_deleted, 0) = 0
                         GROUP BY code
                        HAVING COUNT(DISTINCT project_id) = 1) x ON x.code = tp.task_id
                 WHERE tp.project_id IS NULL');
        END");

                // Adds goal_progress_log.goal_code when it is missing and copies codes from the
                // matching goal table, joining goal_id to Id. A NULL goal_type is treated as
                // 'Employee' and read from employee_goals. Only 'Department' rows read
                // department_goals, and any other type stays NULL. Each source table is checked on
                // its own, and only rows whose goal_code is still NULL are written. The doubled
                // quotes inside the EXEC text are SQL escapes for single quotes.
                RunOnce(conn, "goal_log_code", "1", @"
        IF OBJECT_ID(N'goal_progress_log') IS NOT NULL
        BEGIN
            IF COL_LENGTH('goal_progress_log', 'goal_code') IS NULL
                ALTER TABLE goal_progress_log ADD goal_code NVARCHAR(20) NULL;
            IF OBJECT_ID(N'employee_goals') IS NOT NULL
                EXEC(N'UPDATE p SET goal_code = g.goal_code FROM goal_progress_log p JOIN employee_goals g ON g.Id = p.goal_id
                        WHERE p.goal_code IS NULL AND ISNULL(p.goal_type, ''Employee'') = ''Employee''');
            IF OBJECT_ID(N'department_goals') IS NOT NULL
                EXEC(N'UPDATE p SET goal_code = g.goal_code FROM goal_progress_log p JOIN department_goals g ON g.Id = p.goal_id
                        WHERE p.goal_code IS NULL AND p.goal_type = ''Department''');
        END");

                // COL_LENGTH reports bytes, and NVARCHAR(200) takes 400, so a card_pass column
                // measured below 400 is changed to NVARCHAR(200) NULL. For example, NVARCHAR(50)
                // reports 100 and is altered, while a column reporting 400 bytes or more is left
                // as it is. A missing table or column skips the statement.
                RunOnce(conn, "pass_card_pass_200", "1", @"
        IF OBJECT_ID(N'pass') IS NOT NULL AND COL_LENGTH('pass', 'card_pass') IS NOT NULL AND COL_LENGTH('pass', 'card_pass') < 400
            ALTER TABLE pass ALTER COLUMN card_pass NVARCHAR(200) NULL;");

                // Adds org_chart.parent_code when it is missing and fills it through a self-join:
                // a node whose parent_id matches another row's Id receives that row's node_code.
                // Rows with parent_id NULL or 0, or with parent_code already set, are skipped, so
                // root nodes keep NULL. As in the task_progress script, EXEC defers compilation
                // until after the ALTER.
                RunOnce(conn, "org_parent_code", "1", @"
        IF OBJECT_ID(N'org_chart') IS NOT NULL
        BEGIN
            IF COL_LENGTH('org_chart', 'parent_code') IS NULL
                ALTER TABLE org_chart ADD parent_code INT NULL;
            EXEC(N'UPDATE c SET parent_code = p.node_code FROM org_chart c JOIN org_chart p ON p.Id = c.parent_id
                    WHERE c.parent_code IS NULL AND ISNULL(c.parent_id, 0) > 0');
        END");

                // Unlike the RunOnce scripts, this batch and the four after it go straight through
                // SqlCommand on every call. Repeats change nothing because each CREATE or ALTER is
                // guarded by OBJECT_ID or COL_LENGTH, and the 'U' argument limits OBJECT_ID to
                // user tables.
                try
                {
                    // The new table takes an IDENTITY Id as primary key. Its days column is
                    // DECIMAL(10,2), so the largest value it holds is 99,999,999.99. Adding
                    // delegate_phone also depends on leave_requests existing.
                    using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID('leave_balance_adjustments','U') IS NULL
    CREATE TABLE leave_balance_adjustments (
        Id INT IDENTITY(1,1) PRIMARY KEY, code NVARCHAR(30) NULL,
        emp_id NVARCHAR(20) NULL, leave_type_id NVARCHAR(20) NULL, balance_year INT NULL,
        action_type NVARCHAR(10) NULL, days DECIMAL(10,2) NULL, adjustment_date DATE NULL,
        reason NVARCHAR(200) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME NULL,
        Iding INT NULL, pc_nm NVARCHAR(100) NULL);
IF OBJECT_ID('leave_requests','U') IS NOT NULL AND COL_LENGTH('leave_requests','delegate_phone') IS NULL
    ALTER TABLE leave_requests ADD delegate_phone NVARCHAR(30) NULL;", conn))
                    {
                        // Any exception from this batch, including a connection or permission
                        // error, is discarded by the empty catch. The method carries on and
                        // nothing records the failure.
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // Creates IX_local_change_pending once: the sys.indexes lookup by name on
                    // local_change skips creation when an index with that name already exists
                    // there. The key order is is_synced, retry_count, change_date, Id, with
                    // table_name, record_id and action_type included, so a query that filters on
                    // sync state and reads those columns is served from the index alone.
                    using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID('local_change','U') IS NOT NULL
   AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_local_change_pending' AND object_id = OBJECT_ID('local_change'))
    CREATE NONCLUSTERED INDEX IX_local_change_pending
        ON local_change (is_synced, retry_count, change_date, Id)
        INCLUDE (table_name, record_id, action_type);", conn))
                    {
                        // Building the index reads the whole table, so the timeout is raised from
                        // the 30-second SqlCommand default to 300 seconds. If a run still exceeds
                        // it, the catch below swallows the timeout and the index is attempted
                        // again on the next call.
                        cmd.CommandTimeout = 300;
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // Adds promotions.applied_date as a nullable DATETIME, only when the table
                    // exists and lacks the column.
                    using (SqlCommand cmd = new SqlCommand(@"IF OBJECT_ID('promotions','U') IS NOT NULL AND COL_LENGTH('promotions','applied_date') IS NULL
                    ALTER TABLE promotions ADD applied_date DATETIME NULL;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // Two independent guarded statements. Each employees column is added only if
                    // that column alone is missing, so a database that already has one of them
                    // still gets the other.
                    using (SqlCommand cmd = new SqlCommand(@"IF OBJECT_ID('employees','U') IS NOT NULL AND COL_LENGTH('employees','ticket_status') IS NULL
                    ALTER TABLE employees ADD ticket_status NVARCHAR(20) NULL;
                IF OBJECT_ID('employees','U') IS NOT NULL AND COL_LENGTH('employees','family_status') IS NULL
                    ALTER TABLE employees ADD family_status NVARCHAR(20) NULL;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // logo_path has its own guard, but the four header columns are added in one
                    // ALTER keyed only on hdr_ar1. A table missing hdr_ar1 gets all four; a table
                    // that has it gets none from this statement.
                    using (SqlCommand cmd = new SqlCommand(@"IF OBJECT_ID('sponsors','U') IS NOT NULL AND COL_LENGTH('sponsors','logo_path') IS NULL
                    ALTER TABLE sponsors ADD logo_path NVARCHAR(500) NULL;
                IF OBJECT_ID('sponsors','U') IS NOT NULL AND COL_LENGTH('sponsors','hdr_ar1') IS NULL
                    ALTER TABLE sponsors ADD hdr_ar1 NVARCHAR(200) NULL, hdr_ar2 NVARCHAR(200) NULL, hdr_en1 NVARCHAR(200) NULL, hdr_en2 NVARCHAR(200) NULL;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                }

                // Version gate. Everything above runs on every call; everything below runs only
                // while the stored "tables" version differs from "n", compared ignoring case, so
                // "N" also matches. A null version read compares unequal, so the full path runs.
                // The same value is written at the very end, so once a call finishes the list,
                // later calls stop here.
                if (string.Equals(ReadSchemaVersion(conn, "tables"), "n", StringComparison.OrdinalIgnoreCase))
                {
                    // Returning inside the using block still disposes the SystemWrite scope, and
                    // the connection stays open for the caller.
                    return;
                }

                // The Create* calls run in this fixed order on the same connection, and none is
                // wrapped in try/catch here. If one throws, the exception leaves the method before
                // the version is written, so the next call starts the whole list again from the
                // top.
                creator.CreatePassTable(conn);
                creator.CreateLocalChangeTable(conn);
                creator.CreateSyncLogTable(conn);
                creator.CreateSyncConfigTable(conn);
                creator.CreateSyncDevicesTable(conn);
                creator.CreateSyncConflictTable(conn);
                creator.CreateSyncStatusTable(conn);
                creator.CreateDepartmentsTable(conn);
                creator.CreateJobTitlesTable(conn);
                creator.CreateJobGradesTable(conn);
                creator.CreateQualificationsTable(conn);
                creator.CreateSkillsTable(conn);
                creator.CreateCertificationsTable(conn);
                creator.CreateNationalitiesTable(conn);
                creator.CreateCountriesTable(conn);
                creator.CreateCitiesTable(conn);
                creator.CreateMaritalStatusTable(conn);
                creator.CreateBloodTypesTable(conn);
                creator.CreatesubsidiariesTable(conn);
                creator.CreateSponsorsTable(conn);
                creator.CreateInsuranceCompaniesTable(conn);
                creator.CreateHealthInsuranceCompaniesTable(conn);
                creator.CreateEmployeesTable(conn);
                creator.CreateEmploymentContractsTable(conn);
                creator.CreateEmployeeDocumentsTable(conn);
                creator.CreateEmployeeAssetsTable(conn);
                creator.CreatemanagersTable(conn);
                creator.CreateDependentsTable(conn);
                creator.CreateEmergencyContactsTable(conn);
                creator.CreateEmployeeSkillsTable(conn);
                creator.CreateEmployeeCertificationsTable(conn);
                creator.CreatePromotionsTable(conn);
                creator.CreateTransfersTable(conn);
                creator.CreateAwardsTable(conn);
                creator.CreateWarningsTable(conn);
                creator.CreatePenaltiesTable(conn);
                creator.CreateTerminationsTable(conn);
                creator.CreateEosAdvancesTable(conn);
                creator.CreateWorkShiftsTable(conn);
                creator.CreateWorkSchedulesTable(conn);
                creator.CreatePublicHolidaysTable(conn);
                creator.CreateEmployeeOffDaysTable(conn);
                creator.CreateOvertimeRulesTable(conn);
                creator.CreateWorkLocationsTable(conn);
                creator.CreateAttendanceGeofenceEventsTable(conn);
                creator.CreateAttendanceLocationMovesTable(conn);
                creator.CreateMobileScreenSettingsTable(conn);
                creator.CreateAttendanceDevicesTable(conn);
                creator.Createemployee_templatesTable(conn);
                creator.Createtemplate_distribution_logTable(conn);
                creator.Createteraw_puncheTable(conn);
                creator.CreateDailyAttendanceTable(conn);
                creator.CreateOvertimeEntriesTable(conn);
                creator.CreateAbsencesTable(conn);
                creator.CreateEarlyDeparturesTable(conn);
                creator.CreateLateArrivalsTable(conn);
                creator.CreateAttendancePermissionsTable(conn);
                creator.CreateEmployeeRequestsTable(conn);
                creator.CreateLeaveTypesTable(conn);
                creator.CreateLeavePoliciesTable(conn);
                creator.Createleave_accrual_rulesTable(conn);
                creator.Createleave_carryover_rulesTable(conn);
                creator.CreateLeaveApprovalWorkflowTable(conn);
                creator.CreateLeaveRequestsTable(conn);
                creator.CreateLeaveBalancesTable(conn);
                creator.CreateLeaveEncashmentTable(conn);
                creator.CreateSalaryStructureTable(conn);
                creator.CreateAllowanceTypesTable(conn);
                creator.CreateDeductionTypesTable(conn);
                creator.CreateTaxTablesTable(conn);
                creator.CreateBankAccountsTable(conn);
                creator.CreateCurrenciesTable(conn);
                creator.CreatePayPeriodsTable(conn);
                creator.CreateEmployeeSalariesTable(conn);
                creator.CreateEmployeeAllowancesTable(conn);
                creator.CreateEmployeeDeductionsTable(conn);
                creator.CreateSalaryAdvancesTable(conn);
                creator.CreateLoansTable(conn);
                creator.CreateLoanInstallmentsTable(conn);
                creator.CreateBonusesTable(conn);
                creator.CreateSalaryIncrementsTable(conn);
                creator.CreatePayrollRunsTable(conn);
                creator.CreatePayslipsTable(conn);
                creator.CreateBankTransfersTable(conn);
                creator.CreateSocialInsuranceTable(conn);
                creator.CreateEndOfServiceTable(conn);
                creator.CreateJobCategoriesTable(conn);
                creator.CreateEmploymentTypesTable(conn);
                creator.CreateInterviewTemplatesTable(conn);
                creator.CreateEvaluationCriteriaTable(conn);
                creator.CreateRecruitmentEmailTemplatesTable(conn);
                creator.CreateJobPostingsTable(conn);
                creator.CreateCandidatesTable(conn);
                creator.CreateJobApplicationsTable(conn);
                creator.CreateInterviewsTable(conn);
                creator.CreateInterviewScoresTable(conn);
                creator.CreateInterview_evaluationsTable(conn);
                creator.CreateJobOffersTable(conn);
                creator.CreateOnboardingTable(conn);
                creator.CreateOnboardingChecklistTable(conn);
                creator.Createrecruitment_costsTable(conn);
                creator.CreateTrainingCategoriesTable(conn);
                creator.CreateTrainingTypesTable(conn);
                creator.CreateTrainingProvidersTable(conn);
                creator.CreateTrainingVenuesTable(conn);
                creator.CreateTrainingCoursesTable(conn);
                creator.CreateTrainingEnrollmentsTable(conn);
                creator.CreateTrainingAttendanceTable(conn);
                creator.CreateTrainingRequestsTable(conn);
                creator.CreateTrainingBudgetTable(conn);
                creator.CreateKPICategoriesTable(conn);
                creator.CreateKPILibraryTable(conn);
                creator.CreateReviewTemplatesTable(conn);
                creator.CreateReviewTemplateItemsTable(conn);
                creator.Createdepartment_goalsTable(conn);
                creator.Creategoal_progress_logTable(conn);
                creator.CreateReviewCyclesTable(conn);
                creator.CreateRatingScalesTable(conn);
                creator.CreatePerformanceGoalsTable(conn);
                creator.CreateGoalUpdatesTable(conn);
                creator.Createemployee_goalsTable(conn);
                creator.CreatePerformanceReviewsTable(conn);
                creator.CreateReviewScoresTable(conn);
                creator.CreateFeedback360Table(conn);
                creator.CreateLetterRequestsTable(conn);
                creator.CreateTravelRequestsTable(conn);
                creator.CreateGeneralRequestsTable(conn);
                creator.CreateOrgChartTable(conn);
                creator.CreateTerritoriesTable(conn);
                creator.CreateVisitTypesTable(conn);
                creator.CreateRepTaskTypesTable(conn);
                creator.CreateSalesRepsTable(conn);
                creator.CreateRepClientsTable(conn);
                creator.CreateSalesDistributionTables(conn);
                creator.CreateSalesTargetsTable(conn);
                creator.CreateClientVisitsTable(conn);
                creator.CreateVisitTasksTable(conn);
                creator.CreateVisitFollowupsTable(conn);
                creator.CreateRecurringTaskTemplatesTable(conn);
                creator.CreateRepEvaluationsTable(conn);
                creator.Createlocation_trackingTable(conn);
                creator.CreateProjectCategoriesTable(conn);
                creator.CreateTaskPrioritiesTable(conn);
                creator.CreateProjectStatusesTable(conn);
                creator.CreateProjectsTable(conn);
                creator.CreateProjectPhasesTable(conn);
                creator.CreateProjectTasksTable(conn);
                creator.CreateProjectTeamTable(conn);
                creator.CreateTaskProgressTable(conn);
                creator.project_manpower_planTable(conn);
                creator.project_manpower_assignTable(conn);
                creator.CreateProjectReceivablesTable(conn);
                creator.CreateProjectFundingRequestsTable(conn);
                creator.CreateEngineerRolesTable(conn);
                creator.CreateProjectEngineersTable(conn);
                creator.CreateMeasurementUnitsTable(conn);
                creator.CreateSiteInspectionTypesTable(conn);
                creator.CreateSiteObstacleCategoriesTable(conn);
                creator.CreateSiteMeetingTypesTable(conn);
                creator.CreateSiteWeatherTypesTable(conn);
                creator.CreateSiteEquipmentStatusesTable(conn);
                creator.CreateSiteDailyReportsTable(conn);
                creator.CreateSiteDailyLaborTable(conn);
                creator.CreateSiteDailyEquipmentTable(conn);
                creator.CreateSiteWorkProgressTable(conn);
                creator.CreateSiteInspectionRequestsTable(conn);
                creator.CreateSiteNcrTable(conn);
                creator.CreateSiteSafetyTable(conn);
                creator.CreateSiteObstaclesTable(conn);
                creator.CreateSitePhotosTable(conn);
                creator.CreateSiteConsultantVisitsTable(conn);
                creator.CreateSiteHandoversTable(conn);
                creator.CreateSiteMeetingsTable(conn);
                creator.CreateScheduleActivityTypesTable(conn);
                creator.CreateScheduleActivitiesTable(conn);
                creator.CreateScheduleMilestonesTable(conn);
                creator.CreateScheduleWeeklyUpdatesTable(conn);
                creator.CreateCostCategoriesTable(conn);
                creator.CreateCostBudgetItemsTable(conn);
                creator.CreateCostActualsTable(conn);
                creator.CreateCostCommitmentsTable(conn);
                creator.CreateVariationOrdersTable(conn);
                creator.CreateCostCashflowTable(conn);
                creator.CreateAttendanceRemarksTable(conn);
                creator.CreateProjectAttachmentsTable(conn);
                creator.CreatePricingCategoriesTable(conn);
                creator.CreatePricingMaterialsTable(conn);
                creator.CreatePricingLaborTable(conn);
                creator.CreatePricingHeaderTable(conn);
                creator.CreatePricingBoqTable(conn);
                creator.CreatePricingIndirectCostsTable(conn);

                // Contracts, variation orders and progress claims
                try
                {
                    // Extends pricing_header with revision, discount, price and contract-link
                    // columns, and pricing_boq with section, reference, spec, rate and lump-sum
                    // columns. It links cost_variation_orders and site_work_progress to contracts,
                    // adds claim options to regional_settings, and creates five contract, BOQ,
                    // variation-line, claim and claim-line tables. The script goes through the
                    // instance ExecuteNonQuery helper as one batch. Each statement has its own
                    // existence guard, so reruns add only what is missing. The bare catch discards
                    // any failure, so the later blocks still run and the version can still be
                    // written.
                    creator.ExecuteNonQuery(conn, @"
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
                }
                catch
                {
                }

                // Government transactions: types, stages, steps, costs and log
                try
                {
                    // Creates six tables, then seven nonclustered indexes, each only when no index
                    // of that name exists on its table. An index on the same columns under another
                    // name does not stop a new one being created. regional_settings then gains
                    // pro_auto_open, and pro_transaction_costs gains five ded_* columns. Because
                    // those ALTERs come after the CREATE, a costs table built before the ded_*
                    // columns existed is brought up to date too.
                    creator.ExecuteNonQuery(conn, @"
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
                }
                catch
                {
                }

                // Job requisitions
                try
                {
                    // Creates job_requisitions when it does not exist. It holds proposed pay,
                    // budget per head and plan headcount next to filled, reserved and open_slots
                    // counts, plus the request and posting codes it links to. A failure is
                    // discarded by the bare catch, as in the other blocks.
                    creator.ExecuteNonQuery(conn, @"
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
                }
                catch
                {
                }

                // Recruitment postings, agencies and offer approvals
                try
                {
                    // Creates four recruitment tables, each only if absent. rec_offer_docs records
                    // each document against offer_code and candidate_code, with required, status
                    // and expiry fields. No columns are added to tables that already exist, so an
                    // older copy of any of these tables keeps its shape.
                    creator.ExecuteNonQuery(conn, @"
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
                }
                catch
                {
                }

                // IT assets, access and requests
                try
                {
                    // Creates it_assets with assignment and custody fields, it_asset_moves with
                    // one action row per asset_code, it_access for granted and revoked system
                    // accounts, and it_requests tied to an employee or onboarding code. Each
                    // CREATE is skipped when its table already exists.
                    creator.ExecuteNonQuery(conn, @"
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
                }
                catch
                {
                }

                // Fleet vehicles, logs, drivers and assignments
                try
                {
                    // Creates fleet_vehicles and fleet_logs, then adds service_interval_km and
                    // service_interval_months through COL_LENGTH checks, so a fleet_vehicles table
                    // that already exists without them still receives them. fleet_logs carries the
                    // same ded_* deduction fields as transaction costs. fleet_drivers and
                    // fleet_assignments follow; assignments record odometer and condition both out
                    // and in.
                    creator.ExecuteNonQuery(conn, @"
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
                }
                catch
                {
                }

                // Staff housing: sites, rooms, allocations, tickets and inspections
                try
                {
                    // Creates the housing tables in the order sites, rooms, allocations, tickets.
                    // It then extends camp_allocations with move, key-return, damage and deduction
                    // fields in one ALTER keyed only on from_alloc, and adds inspection_days to
                    // camp_sites. The checklist items, inspections and inspection lines come last.
                    // An inspection line can point to a ticket_code, and inspections store totals,
                    // passed, failed and a DECIMAL(5,1) score, whose largest value is 9999.9.
                    creator.ExecuteNonQuery(conn, @"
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
                catch
                {
                }

                // This second run of Create* calls comes after the guarded batches and, like the
                // first list, is not wrapped in try/catch.
                creator.CreateExecAlertsTable(conn);
                creator.CreateEngineerEvaluationsTable(conn);
                creator.CreateAttendanceLivenessSettingsTable(conn);
                creator.CreateAttendanceLivenessJobTable(conn);
                creator.CreateEmpPresenceStateTable(conn);
                creator.CreateAttendancePresenceGapTable(conn);
                creator.CreateUsersTable(conn);
                creator.CreateUserRolesTable(conn);
                creator.CreateRolePermissionsTable(conn);
                creator.CreateUserGroupsTable(conn);
                creator.CreateActivityLogTable(conn);
                creator.CreateLoginHistoryTable(conn);
                creator.CreateAuditTrailTable(conn);
                creator.CreateCompanyProfileTable(conn);
                creator.Createregional_settingsTable(conn);
                creator.Createcompany_infoTable(conn);
                creator.CreateSystemSettingsTable(conn);
                creator.CreateEmailSettingsTable(conn);
                creator.CreateNotificationSettingsTable(conn);
                creator.CreateNotificationsTable(conn);
                creator.CreatePrintSettingsTable(conn);
                creator.CreateBackupLogTable(conn);
                creator.CreateBackupScheduleTable(conn);
                creator.Createcompany_brandingTable(conn);
                // EnsureExitPermitDefaults runs only on the full path, unlike the Ensure* steps at
                // the top.
                creator.EnsureExitPermitDefaults(conn);
                // Second run of five of the schema steps from the start of the method; on this
                // path they come after every Create* call and guarded batch.
                creator.EnsureHrDashboardSchema(conn);
                creator.EnsureReceiptVoucherSchema(conn);
                creator.EnsurePayrollExportSchema(conn);
                creator.EnsureErpHandoffSchema(conn);
                creator.EnsureAttendanceIntegritySchema(conn);
                // Stores "n" under the "tables" key that the gate reads. It is reached only when
                // nothing above threw out of the method, so an interrupted run is retried in full
                // next time. A new Create* call placed below the gate would need a new value both
                // here and at the gate before databases already marked "n" would run it.
                WriteSchemaVersion(conn, "n", "tables");
            }
        }
    }
}
