/*
 * Turns a menu form name into a newly built WPF page for the desktop window, after first running
 * an SQL batch that brings each employee's is_active flag into line with their emp_status.
 * CreatePage takes one string, sends that batch through DatabaseHelper.ExecuteQuery, then switches
 * on the exact name and returns a new instance. Many entries share one page class and differ only
 * by constructor arguments, such as a lookup key with bilingual labels, a section enum value, an
 * integer index, a string report key or a boolean mode. A name that matches no case returns null,
 * so the caller decides what happens when no page exists for a menu entry.
 */
using System.Windows;
using Work_Hub.Data;
using Work_Hub.Windows;
using Work_Hub.Windows.Setting;
using Work_Hub.Recruitment;
using Work_Hub.Projects;
using Work_Hub.Recruitment.Recruitment4;
using Work_Hub.Tools;
using System.Windows.Controls;
using System.Windows.Threading;
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using Work_Hub;
using Work_Hub.Employee;

namespace Work_Hub
{
    public partial class desktop : Window
    {
        // ── Lazy page factory ──────────────────────────────────────
        // Creates the UserControl for *formName* on demand.
        // Returns null for unknown names.
        private UserControl CreatePage(string formName)
        {
            // Safety-net: reconcile stale is_active flags for Terminated / Resigned /
            // Suspended employees.  Runs on every page navigation so counts
            // (Terminations, Resignations) are always correct by the time any page
            // queries the table.
            const string _reconcileEmpStatusSql =
                // Suspended is still with the company — keep them Active rather
                // than making them disappear from the roster.
                "UPDATE employees SET is_active = 1 " +
                "WHERE emp_status IN (N'Active', N'OnLeave', N'Suspended') AND ISNULL(is_active, 0) <> 1; " +
                "UPDATE employees SET is_active = 0 " +
                "WHERE emp_status IN (N'Terminated', N'Resigned') AND ISNULL(is_active, 1) <> 0; " +
                "SELECT COUNT(*) as cnt FROM employees WHERE is_active=1 AND emp_status=N'Active'";
            // The batch is sent before the switch, so it runs on every call to CreatePage, even
            // when the name matches nothing and the result is null. The two UPDATEs only touch
            // rows whose flag disagrees, so running them again changes nothing. The ISNULL
            // defaults decide how a missing flag is handled. An OnLeave row with is_active NULL
            // reads as 0, which is not 1, so it becomes 1. A Resigned row with NULL reads as 1,
            // which is not 0, so it becomes 0. Rows with any other emp_status keep whatever flag
            // they had.
            DatabaseHelper.ExecuteQuery(_reconcileEmpStatusSql);

            // Matching compares the whole string, case-sensitively, so "departmentsform" or a name
            // with a trailing space falls to default. A null formName matches no label and also
            // reaches default instead of throwing. C# rejects two identical case labels, so a new
            // menu name can go anywhere in this switch but cannot reuse an existing label.
            // Different labels can still build the same class, and several below do.
            switch (formName)
            {
                case "DepartmentsForm":
                    // DefinitionPage is built by fifteen cases in this switch, all with the same
                    // argument shape. The arguments are a string key (here "departments"), an icon
                    // glyph, two hex colour strings, and then Arabic and English pairs for the
                    // title, the subtitle and the list heading. A new list of this kind needs only
                    // another case with these ten arguments.
                    return new DefinitionPage("departments", "🏢", "#3B82F6", "#2563EB",
                        "الأقسام", "Departments",
                        "إدارة أقسام الشركة", "Manage company departments",
                        "قائمة الأقسام", "Departments List");

                // Organizational Subsidiaries
                case "SubsidiariesForm":
                    // Subsidiaries use their own class from the Employee.Employee1 namespace
                    // instead of a DefinitionPage entry. Like every non-default branch, this
                    // builds a new object on each call, and nothing here keeps or reuses an
                    // earlier instance.
                    return new Employee.Employee1.SubsidiariesPage();

                // System Workflows
                case "WorkflowsForm":
                    // Names such as Organization.WorkflowsPage are looked up from inside the
                    // Work_Hub namespace. That is why the workflow, request and approval pages
                    // compile without a using directive that names Organization.
                    return new Organization.WorkflowsPage();
                case "RequestTypesForm":
                    return new Organization.RequestTypesPage();
                case "MyRequestsForm":
                    return new Organization.MyRequestsPage();
                case "MyPoliciesForm":
                    // This menu entry passes true. The CompanyPoliciesForm case under Settings
                    // passes false to Work_Hub.Windows.Setting.CompanyPoliciesPage. This entry
                    // writes the class name without qualification and that one spells out the full
                    // namespace.
                    return new CompanyPoliciesPage(true);
                case "ApprovalsInboxForm":
                    return new Organization.ApprovalsInboxPage();
                case "ApprovalPathReportForm":
                    return new Organization.ApprovalPathReportPage();

                // ── Tools - Definitions ─────────────────────
                case "JobTitlesForm":
                    // Job titles, grades, qualifications, skills, certifications and nationalities
                    // all reuse DefinitionPage. From one case to the next, only the key, the icon,
                    // the two colours and the six bilingual strings change.
                    return new DefinitionPage("job_titles", "💼", "#8B5CF6", "#7C3AED",
                        "المسميات الوظيفية", "Job Titles",
                        "إدارة المسميات الوظيفية", "Manage job titles",
                        "قائمة المسميات الوظيفية", "Job Titles List");

                case "JobGradesForm":
                    // The second colour in each DefinitionPage call is written as a separate hex
                    // string beside the first one, here "#F59E0B" and "#D97706". Both are passed
                    // through without change.
                    return new DefinitionPage("job_grades", "📊", "#F59E0B", "#D97706",
                        "الدرجات الوظيفية", "Job Grades",
                        "إدارة الدرجات الوظيفية", "Manage job grades",
                        "قائمة الدرجات الوظيفية", "Job Grades List");

                case "QualificationsForm":
                    return new DefinitionPage("qualifications", "🎓", "#06B6D4", "#0891B2",
                        "المؤهلات العلمية", "Qualifications",
                        "إدارة المؤهلات العلمية", "Manage qualifications",
                        "قائمة المؤهلات", "Qualifications List");

                case "SkillsForm":
                    return new DefinitionPage("skills", "⚡", "#EC4899", "#DB2777",
                        "المهارات", "Skills",
                        "إدارة المهارات", "Manage skills",
                        "قائمة المهارات", "Skills List");

                case "CertificationsForm":
                    return new DefinitionPage("certifications", "📜", "#14B8A6", "#0D9488",
                        "الشهادات المهنية", "Certifications",
                        "إدارة الشهادات المهنية", "Manage certifications",
                        "قائمة الشهادات", "Certifications List");

                case "NationalitiesForm":
                    // The nationalities and countries entries that follow use the same globe
                    // glyph. Each case passes its own key and labels, so the two pages stay
                    // separate.
                    return new DefinitionPage("nationalities", "🌍", "#6366F1", "#4F46E5",
                        "الجنسيات", "Nationalities",
                        "إدارة الجنسيات", "Manage nationalities",
                        "قائمة الجنسيات", "Nationalities List");

                case "CountriesForm":
                    return new DefinitionPage("Countries", "🌍", "#3B82F6", "#3B82F6",
                        "الدول", "Countries",
                        "إدارة الدول", "Manage countries",
                        "قائمة الدول", "Countries List");

                case "CitiesForm":
                    // Cities break the DefinitionPage pattern used by the entries around them.
                    // They construct Employee.Employee1.CitiesPage with no arguments.
                    return new Employee.Employee1.CitiesPage();

                case "MaritalStatusForm":
                    return new DefinitionPage("marital_status", "💍", "#F43F5E", "#E11D48",
                        "الحالة الاجتماعية", "Marital Status",
                        "إدارة الحالات الاجتماعية", "Manage marital status",
                        "قائمة الحالات الاجتماعية", "Marital Status List");

                case "BloodTypesForm":
                    return new DefinitionPage("blood_types", "🩸", "#EF4444", "#DC2626",
                        "فصائل الدم", "Blood Types",
                        "إدارة فصائل الدم", "Manage blood types",
                        "قائمة فصائل الدم", "Blood Types List");

                // ── Employee ──────────────────────────────────
                case "ImportEmployeesForm":
                    // The employee pages from import through assets are built from the
                    // Employee.Employee2 namespace. Each takes no arguments unless its case shows
                    // some.
                    return new Employee.Employee2.ImportEmployeesPage();

                // ── Employee: Update page (inline) ─────────────────────
                case "UpdateEmployeesForm":
                    return new Employee.Employee2.UpdateEmployeesPage();

                // ── Employee: Import Housing Title ─────────
                case "ImportHousingTitleForm":
                    return new Employee.Employee2.ImportHousingTitlePage();

                // ── Employee: Add multiple employees (inline) ──────────
                case "AddEmployeesForm":
                    return new Employee.Employee2.AddEmployeesPage();

                // ── Employee: Add Employee (inline page) ────────────────
                case "AddEmployeeForm":
                    // The add-employee page is opened from the menu with two arguments, an empty
                    // string and null. This method never passes anything else for this entry.
                    return new Employee.Employee2.AddEmployeePage("", null);

                // ── Employee: Employees List ─────────────────────────
                case "EmployeesListForm":
                    return new Employee.Employee2.EmployeesListPage();

                // ── Employee: Employee Profile ────────────────────────
                case "EmployeeProfileForm":
                    // The profile entry passes the string literal "0", not an integer. The goals
                    // entry further down, MyGoalsForm, does the same with its own constructor.
                    return new Employee.Employee2.EmployeeProfilePage("0");

                // ── Employee: Direct Managers ─────────────────────────
                case "ManagersForm":
                    return new Employee.Employee2.ManagersPage();

                // ── Employee: Send Notification ───────────────────────
                case "SendNotificationForm":
                    return new Employee.Employee2.SendNotificationPage();

                // ── Employee: Notifications List ───────────────────────
                case "NotificationsListForm":
                    return new Employee.Employee2.NotificationsListPage();

                // ── Employee: Sponsors ──────────────────────────────────
                case "SponsorsForm":
                    return new Employee.Employee2.SponsorsPage();

                // ── Employee: Insurance Companies ────────────────────────
                case "InsuranceCompaniesForm":
                    // Insurance companies and health insurance companies share
                    // InsuranceCompaniesPage. The boolean is false here and true for
                    // HealthInsuranceCompaniesForm, so that argument is the only difference
                    // between the two menu entries.
                    return new Employee.Employee2.InsuranceCompaniesPage(false);

                // ── Employee: Health Insurance Companies ───────────────────
                case "HealthInsuranceCompaniesForm":
                    return new Employee.Employee2.InsuranceCompaniesPage(true);

                // ── Employee: Employment Contracts ─────────────────────────
                case "EmploymentContractsForm":
                    // The contracts and documents entries build list pages, ContractsListPage and
                    // DocumentsListPage. Their menu names end in Form like the rest of this group.
                    return new Employee.Employee2.ContractsListPage();

                // ── Employee: Employee Documents ─────────────────────────
                case "EmployeeDocumentsForm":
                    return new Employee.Employee2.DocumentsListPage();

                // ── Employee: Exit Permit ────
                case "ExitPermitListForm":
                    return new Employee.Employee2.ExitPermitListPage();

                // ── Employee: Pro Transactions ───────────────────────────
                case "ProTransactionsForm":
                    // The Pro transactions, types, follow-up and deductions pages come from
                    // Employee.EmployeePro, not Employee2, although they sit in the same employee
                    // block of the switch.
                    return new Employee.EmployeePro.ProTransactionsPage();

                // ── Employee: Pro Types ──────────────────────────────────
                case "ProTypesForm":
                    return new Employee.EmployeePro.ProTypesPage();

                // ── Employee: Pro Follow-Up ──────────────────────────────
                case "ProFollowUpForm":
                    return new Employee.EmployeePro.ProFollowUpPage();

                // ── Employee: Pro Deductions ─────────────────────────────
                case "ProDeductionsForm":
                    return new Employee.EmployeePro.ProDeductionsPage();

                // ── Employee: Document Templates ─────────────────────────
                case "DocumentTemplatesForm":
                    return new Employee.Employee2.DocumentTemplatesPage();

                // ── Employee: Employee Assets ────────────────────────────
                case "EmployeeAssetsForm":
                    return new Employee.Employee2.EmployeeAssetsPage();

                case "DependentsForm":
                    // Dependents and emergency contacts open list page classes. The menu names
                    // drop the word List that the class names contain.
                    return new Employee.Employee2.DependentsListPage();

                case "EmergencyContactsForm":
                    return new Employee.Employee2.EmergencyContactsListPage();

                // ── Employee: Lifecycle & HR Actions ─────────────────────
                case "PromotionsForm":
                    // The lifecycle entries, from promotions through the requests report, are
                    // built from Employee.Employee3. All of them use parameterless constructors.
                    return new Employee.Employee3.PromotionsListPage();

                case "TransfersForm":
                    return new Employee.Employee3.TransfersListPage();

                case "AwardsForm":
                    return new Employee.Employee3.AwardsListPage();

                case "WarningsForm":
                    return new Employee.Employee3.WarningsListPage();

                case "PenaltiesForm":
                    return new Employee.Employee3.PenaltiesListPage();

                case "TerminationsForm":
                    return new Employee.Employee3.TerminationsListPage();

                case "ResignationRequestsForm":
                    return new Employee.Employee3.ResignationRequestsPage();

                case "TrainingHistoryForm":
                    return new Employee.Employee3.TrainingHistoryPage();

                case "EmployeeRequestsInboxForm":
                    return new Employee.Employee3.EmployeeRequestsInboxPage();

                case "EmployeeRequestsReportForm":
                    return new Employee.Employee3.EmployeeRequestsReportPage();

                // ── Employee: Employee Reports ───────────────────────────
                case "EmployeeDirectoryForm":
                    // The employee report pages come from Employee.Employee4. EmployeesByDeptForm
                    // is shortened in the key, while the class it builds is spelled out as
                    // EmployeesByDepartmentPage.
                    return new Employee.Employee4.EmployeeDirectoryPage();

                case "EmployeesByDeptForm":
                    return new Employee.Employee4.EmployeesByDepartmentPage();

                case "HeadcountReportForm":
                    return new Employee.Employee4.HeadcountReportPage();

                case "ContractExpiryForm":
                    return new Employee.Employee4.ContractExpiryPage();

                case "BirthdaysForm":
                    return new Employee.Employee4.BirthdaysPage();

                case "TurnoverReportForm":
                    return new Employee.Employee4.TurnoverReportPage();

                case "HrMonthlyDashboardForm":
                    return new Employee.Employee4.HrMonthlyDashboardPage();

                case "HousingReportForm":
                    return new Employee.Employee4.HousingReportPage();

                case "AppActivationReportForm":
                    return new Employee.Employee4.AppActivationReportPage();

                case "EmployeeDetailReportForm":
                    return new Employee.Employee4.EmployeeDetailReportPage();

                // ── Attendance & Time: Attendance setup ──────────
                case "WorkShiftsForm":
                    // The attendance setup block mixes namespaces. Most pages come from
                    // Attendance1, the geofence page from Attendance3 and the three presence pages
                    // from Attendance5, so the number in a namespace does not follow the comment
                    // heading above it.
                    return new Attendance.Attendance1.WorkShiftsPage();

                case "WorkSchedulesForm":
                    return new Attendance.Attendance1.WorkSchedulesPage();

                case "EmployeeScheduleForm":
                    return new Attendance.Attendance1.EmployeeSchedulesPage();

                case "PublicHolidaysForm":
                    return new Attendance.Attendance1.PublicHolidaysPage();

                case "OvertimeRulesForm":
                    return new Attendance.Attendance1.OvertimeRulesPage();

                case "WorkLocationsForm":
                    return new Attendance.Attendance1.WorkLocationsPage();

                case "ExtraSitesForm":
                    return new Attendance.Attendance1.ExtraSitesPage();

                case "EmployeeSitesForm":
                    return new Attendance.Attendance1.EmployeeSitesPage();

                case "BiometricExemptForm":
                    return new Attendance.Attendance1.BiometricExemptPage();

                case "AttendanceGeofenceForm":
                    return new Attendance.Attendance3.AttendanceGeofencePage();

                case "PresenceSettingsForm":
                    return new Attendance.Attendance5.PresenceSettingsPage();

                case "PresenceJobsForm":
                    return new Attendance.Attendance5.PresenceJobsPage();

                case "PresenceGapsForm":
                    return new Attendance.Attendance5.PresenceGapsPage();

                case "AttendanceDevicesForm":
                    return new Attendance.Attendance1.AttendanceDevicesPage();

                // ── Attendance & Time: Biometric / Real-Time ────
                case "FingerprintRegistration":
                    // The fingerprint key, FingerprintRegistration, has no Form suffix. The menu
                    // has to send exactly this string.
                    return new Attendance.Attendance2.EmployeeFingerprintRegisterPage();

                case "LiveAttendance":
                    return new Attendance.Attendance2.LiveAttendancePage();

                // ── Attendance & Time: Daily Attendance ──────────
                case "LiveAttendancePage":
                    // Both LiveAttendance and LiveAttendancePage build
                    // Attendance.Attendance2.LiveAttendancePage. Each call returns a separate new
                    // instance, whichever of the two names is used.
                    return new Attendance.Attendance2.LiveAttendancePage();

                case "DailyAttendanceForm":
                    return new Attendance.Attendance2.DailyAttendancePage();

                case "AttendanceIntegrityForm":
                    return new Attendance.Attendance2.AttendanceIntegrityPage();

                case "ManualAttendanceForm":
                    return new Attendance.Attendance2.ManualAttendanceEntryPage();

                case "ImportAttendanceForm":
                    // The import entry is the only attendance case that passes an argument, the
                    // integer -1.
                    return new Attendance.Attendance2.ImportFromDevicePage(-1);

                case "AttendanceCalendarForm":
                    return new Attendance.Attendance2.AttendanceCalendarPage();

                // ── Attendance & Time: Overtime, Absences & Exceptions ─
                case "OvertimeEntryForm":
                    return new Attendance.Attendance3.OvertimeEntryPage();

                case "OvertimeBatchesForm":
                    return new Attendance.Attendance3.OvertimeBatchesPage();

                case "AbsencesForm":
                    return new Attendance.Attendance3.AbsencesPage();

                case "LateArrivalsForm":
                    return new Attendance.Attendance3.LateArrivalsPage();

                case "EarlyDeparturesForm":
                    return new Attendance.Attendance3.EarlyDeparturesPage();

                case "AttendancePermissionsForm":
                    // Attendance permissions and processing are listed under the exceptions
                    // heading but are built from Attendance2, not Attendance3.
                    return new Attendance.Attendance2.AttendancePermissionsPage();

                case "AttendanceProcessing":
                    return new Attendance.Attendance2.AttendanceProcessingPage();

                // ── Attendance & Time: Attendance Reports ────────
                case "DailyAttendanceReportForm":
                    // The daily attendance report comes from Attendance4. The other report pages
                    // in this group come from Attendance1.
                    return new Attendance.Attendance4.DailyReportPage();

                case "MonthlyAttendanceReportForm":
                    return new Attendance.Attendance1.MonthlyReportPage();

                case "EmployeeAttendanceReportForm":
                    return new Attendance.Attendance1.EmployeeReportPage();

                case "DeptAttendanceReportForm":
                    return new Attendance.Attendance1.DepartmentReportPage();

                case "OvertimeReportForm":
                    return new Attendance.Attendance1.OvertimeReportPage();

                case "AbsenceReportForm":
                    return new Attendance.Attendance1.AbsenceReportPage();

                case "AttendanceSummaryForm":
                    return new Attendance.Attendance1.SummaryReportPage();

                // ── Leaves & Permissions: Leave Setup ────────────
                case "LeaveTypesForm":
                    // The leave setup pages come from Leaves.Leaves1. The two import entries,
                    // which sit between them, come from Leaves.Leaves2.
                    return new Leaves.Leaves1.LeaveTypesPage();

                case "LeavePoliciesForm":
                    return new Leaves.Leaves1.LeavePoliciesPage();

                case "AccrualRulesForm":
                    return new Leaves.Leaves1.LeaveAccrualRulesPage();

                case "ImportLeaveHistoryForm":
                    return new Leaves.Leaves2.ImportLeaveHistoryPage();

                case "ImportLeaveRecordsForm":
                    // ImportLeaveHistoryForm and ImportLeaveRecordsForm both build
                    // ImportLeaveHistoryPage. This case uses the constructor that takes true, and
                    // the other uses the parameterless one.
                    return new Leaves.Leaves2.ImportLeaveHistoryPage(true);

                case "CarryoverRulesForm":
                    return new Leaves.Leaves1.LeaveCarryoverPage();

                case "LeaveApprovalWorkflowForm":
                    // LeaveApprovalWorkflowForm builds the same LeaveTypesPage class as
                    // LeaveTypesForm, with no argument to tell the two apart.
                    return new Leaves.Leaves1.LeaveTypesPage();

                // ── Leaves & Permissions: Leave Operations ──────
                case "NewLeaveRequestForm":
                    // A new leave request is opened with an empty string and true. It is the only
                    // leave operation here that passes arguments.
                    return new Leaves.Leaves2.LeaveRequestPage("", true);

                case "PendingLeaveApprovalsForm":
                    return new Leaves.Leaves2.LeavePendingApprovalPage();

                case "AllLeaveRequestsForm":
                    return new Leaves.Leaves2.LeaveAllRequestsPage();

                case "LeaveCalendarForm":
                    return new Leaves.Leaves2.LeaveCalendarPage();

                case "ReturnFromLeaveForm":
                    return new Leaves.Leaves2.ReturnFromLeavePage();

                // ── Leaves & Permissions: Balances & Policies ───
                case "LeaveBalancesForm":
                    // The balance pages come from Leaves.Leaves3. The leave report pages below
                    // come from Leaves.Leaves4.
                    return new Leaves.Leaves3.LeaveBalancesPage();

                case "AdjustLeaveBalanceForm":
                    return new Leaves.Leaves3.AdjustBalancePage();

                case "LeaveEncashmentForm":
                    return new Leaves.Leaves3.LeaveEncashmentPage();

                case "AnnualLeaveAllocationForm":
                    return new Leaves.Leaves3.AnnualAllocationPage();

                // ── Leaves & Permissions: Leave Reports ─────────
                case "LeaveSummaryForm":
                    return new Leaves.Leaves4.LeaveSummaryPage();

                case "LeaveBalanceReportForm":
                    return new Leaves.Leaves4.BalanceReportPage();

                case "EmployeeLeaveReportForm":
                    return new Leaves.Leaves4.EmployeeLeavePage();

                case "DeptLeaveReportForm":
                    return new Leaves.Leaves4.DepartmentLeavePage();

                case "LeaveTrendAnalysisForm":
                    return new Leaves.Leaves4.LeaveTrendPage();

                case "LeaveDetailReportForm":
                    return new Leaves.Leaves4.LeaveDetailReportPage();

                // ── Payroll & Salary: Pay Structure ──────────────
                case "SalaryStructureForm":
                    // The pay structure pages come from Payroll.Payroll1 and take no arguments.
                    // CountryLawRulesForm, lower down, also builds a Payroll1 page even though it
                    // sits in the processing block.
                    return new Payroll.Payroll1.SalaryStructurePage();

                case "AllowanceTypesForm":
                    return new Payroll.Payroll1.AllowanceTypesPage();

                case "DeductionTypesForm":
                    return new Payroll.Payroll1.DeductionTypesPage();

                case "TaxTablesForm":
                    return new Payroll.Payroll1.TaxTablesPage();

                case "BankAccountsForm":
                    return new Payroll.Payroll1.BankAccountsPage();

                case "CurrenciesForm":
                    return new Payroll.Payroll1.CurrenciesPage();

                case "PayPeriodsForm":
                    return new Payroll.Payroll1.PayPeriodsPage();

                // ── Payroll & Salary: Payroll / Deductions & Advances ─
                case "EmployeeSalariesForm":
                    // The salary, allowance, deduction, advance, loan, bonus and increment pages
                    // come from Payroll.Payroll2. AllowancesForm and DeductionsForm map to classes
                    // whose names begin with Employee.
                    return new Payroll.Payroll2.EmployeeSalariesPage();

                case "AllowancesForm":
                    return new Payroll.Payroll2.EmployeeAllowancesPage();

                case "DeductionsForm":
                    return new Payroll.Payroll2.EmployeeDeductionsPage();

                case "SalaryAdvancesForm":
                    return new Payroll.Payroll2.SalaryAdvancesPage();

                case "EosAdvancesForm":
                    return new Payroll.Payroll2.EosAdvancesPage();

                case "LoansForm":
                    return new Payroll.Payroll2.LoansPage();

                case "BonusesForm":
                    return new Payroll.Payroll2.BonusesPage();

                case "SalaryIncrementsForm":
                    return new Payroll.Payroll2.SalaryIncrementsPage();

                case "ImportSalaryIncrementsForm":
                    return new Payroll.Payroll2.ImportSalaryIncrementsPage();

                // ── Payroll & Salary: Payroll Processing ─────────
                case "ProcessPayrollForm":
                    // The processing pages come from Payroll.Payroll3. End of service and leave
                    // settlement, a few cases down, come from Payroll.Payroll5.
                    return new Payroll.Payroll3.PayrollProcessingPage();

                case "PayrollCompareForm":
                    return new Payroll.Payroll3.PayrollComparePage();

                case "PayslipsForm":
                    return new Payroll.Payroll3.PayslipsPage();

                case "BankTransfersForm":
                    return new Payroll.Payroll3.BankTransfersPage();

                case "ApprovePayrollForm":
                    return new Payroll.Payroll3.ApprovePayrollPage();

                case "SocialInsuranceForm":
                    return new Payroll.Payroll3.SocialInsurancePage();

                case "EndOfServiceForm":
                    return new Payroll.Payroll5.EndOfServicePage();

                case "LeaveSettlementForm":
                    return new Payroll.Payroll5.LeaveSettlementPage();

                case "CountryLawRulesForm":
                    return new Payroll.Payroll1.CountryLawRulesPage();

                // ── Payroll reports ──────────
                case "PayrollHistoryForm":
                    return new Payroll.Payroll4.PayrollHistoryPage();

                case "SalaryReport":
                    return new Payroll.Payroll4.SalaryReportPage();

                case "OvertimeReportPage":
                    // There are two overtime report keys. OvertimeReportForm opens the attendance
                    // overtime report, and this key, OvertimeReportPage, opens
                    // Payroll4.ReportOvertimePage. The suffix is the only difference between the
                    // two strings.
                    return new Payroll.Payroll4.ReportOvertimePage();

                case "DeductionsReport":
                    return new Payroll.Payroll4.DeductionsReportPage();

                case "AllowancesReport":
                    return new Payroll.Payroll4.AllowancesReportPage();

                case "LoansReportReport":
                    // The key is matched exactly as written, LoansReportReport, so a menu that
                    // sends LoansReport would get null.
                    return new Payroll.Payroll4.LoansReportPage();

                case "PayrollSummaryForm":
                    return new Payroll.Payroll4.PayrollSummaryPage();

                case "EmployeePayrollReportForm":
                    return new Payroll.Payroll4.EmployeePayrollPage();

                case "DeptPayrollReportForm":
                    return new Payroll.Payroll4.DepartmentPayrollPage();

                case "BankReportForm":
                    return new Payroll.Payroll4.BankReportPage();

                case "TaxReportForm":
                    return new Payroll.Payroll4.TaxReportPage();

                case "SalaryAnalysisForm":
                    return new Payroll.Payroll4.SalaryAnalysisPage();

                case "SalaryMasterForm":
                    return new Payroll.Payroll4.SalaryMasterReportPage();

                // ── Payroll reports ──────────
                case "EosSettledReportForm":
                    // One SettledReportPage class serves both settled reports. The string passed,
                    // "eos" here and "leave" in the next case, is the only difference between
                    // them.
                    return new Payroll.Payroll4.SettledReportPage("eos");

                case "LeaveSettledReportForm":
                    return new Payroll.Payroll4.SettledReportPage("leave");

                // ── Payroll reports ──────────
                case "JoinersReportForm":
                    // HrExtraReportPage is built by six entries, each with its own string:
                    // joiners, photos, promotions, onleave, paycat and statement. All of them sit
                    // under payroll report headings but come from the HrReports namespace.
                    return new HrReports.HrExtraReportPage("joiners");

                case "EmployeePhotoListForm":
                    return new HrReports.HrExtraReportPage("photos");

                // ── Payroll reports ──────────
                case "PromotionCompareReportForm":
                    return new HrReports.HrExtraReportPage("promotions");

                case "EmployeesOnLeaveReportForm":
                    return new HrReports.HrExtraReportPage("onleave");

                // ── Payroll reports ──────────
                case "PayCategorySummaryForm":
                    return new HrReports.HrExtraReportPage("paycat");

                case "SalaryStatementReportForm":
                    return new HrReports.HrExtraReportPage("statement");

                // ── Employee Provisions & Benefits ──────────
                case "ProvisionCalcForm":
                    // The provision, air ticket fare, eligibility and claim pages all come from
                    // Payroll.Provisions and take no constructor arguments.
                    return new Payroll.Provisions.ProvisionCalcPage();

                case "ProvisionReportForm":
                    return new Payroll.Provisions.ProvisionReportPage();

                case "AirTicketFaresForm":
                    return new Payroll.Provisions.AirTicketFaresPage();

                case "TicketEligibilityForm":
                    return new Payroll.Provisions.TicketEligibilityPage();

                case "TicketClaimsForm":
                    return new Payroll.Provisions.TicketClaimsPage();

                // ── Recruitment: Recruitment setup ──────────
                case "JobCategoriesForm":
                    // Job categories and employment types go back to DefinitionPage inside the
                    // recruitment block, with the same ten-argument shape used for departments.
                    return new DefinitionPage("job_categories", "📂", "#6366F1", "#4F46E5",
                        "فئات الوظائف", "Job Categories",
                        "إدارة فئات الوظائف", "Manage job categories",
                        "قائمة فئات الوظائف", "Job Categories List");

                case "EmploymentTypesForm":
                    return new DefinitionPage("employment_types", "📋", "#14B8A6", "#0D9488",
                        "أنواع التوظيف", "Employment Types",
                        "إدارة أنواع التوظيف", "Manage employment types",
                        "قائمة أنواع التوظيف", "Employment Types List");

                case "InterviewTemplatesForm":
                    // The interview template, evaluation criteria and email template pages come
                    // from Recruitment.Recruitment1. The requisitions page after them comes from
                    // Recruitment5.
                    return new Recruitment.Recruitment1.InterviewTemplatesPage();

                case "EvaluationCriteriaForm":
                    return new Recruitment.Recruitment1.EvaluationCriteriaPage();

                case "RecruitmentEmailTemplatesForm":
                    return new Recruitment.Recruitment1.RecruitmentEmailTemplatesPage();

                // ── Recruitment: Job Requisitions ──────────────────────
                case "JobRequisitionsForm":
                    return new Recruitment.Recruitment5.JobRequisitionsPage();

                // ── Hiring & Onboarding — Hiring Flow ───────────────────
                case "RecFlowBoardForm":
                    // The five hiring-flow entries all build RecruitFlowPage and differ only in
                    // the integer, from 0 for RecFlowBoardForm through 4 for RecAgenciesForm, in
                    // the order of the cases. Changing a number here changes which value each
                    // entry opens with.
                    return new Recruitment.Recruitment5.RecruitFlowPage(0);

                case "RecOfferApprovalForm":
                    return new Recruitment.Recruitment5.RecruitFlowPage(1);

                case "RecDocsForm":
                    return new Recruitment.Recruitment5.RecruitFlowPage(2);

                case "RecChannelsForm":
                    return new Recruitment.Recruitment5.RecruitFlowPage(3);

                // Hiring agencies
                case "RecAgenciesForm":
                    return new Recruitment.Recruitment5.RecruitFlowPage(4);

                // ── HR — IT & Assets ────────────────────────────────────
                case "ItAssetsForm":
                    // The IT entries follow the same pattern with ItAssetsPage. Five keys pass 0
                    // to 4 in order, from ItAssetsForm to ItReadinessForm.
                    return new Employee.EmployeeIt.ItAssetsPage(0);

                case "ItAccessForm":
                    return new Employee.EmployeeIt.ItAssetsPage(1);

                case "ItExitForm":
                    return new Employee.EmployeeIt.ItAssetsPage(2);

                case "ItRequestsForm":
                    return new Employee.EmployeeIt.ItAssetsPage(3);

                case "ItReadinessForm":
                    return new Employee.EmployeeIt.ItAssetsPage(4);

                // ==================================================
                //  إدارة الأسطول — Fleet & Transport Management
                //  One consolidated page class (FleetPage, FleetSection enum).
                // ==================================================
                case "FleetForm":
                    // Eleven fleet keys are handled, each mapped to one FleetSection value, from
                    // Overview through ServiceWorkOrders. Adding a section needs both a new enum
                    // member and a case here.
                    return new Projects.Fleet.FleetPage(Projects.Fleet.FleetSection.Overview);
                case "FleetLogForm":
                    return new Projects.Fleet.FleetPage(Projects.Fleet.FleetSection.MovementLog);
                case "FleetDeductionsForm":
                    return new Projects.Fleet.FleetPage(Projects.Fleet.FleetSection.Deductions);
                case "FleetAlertsForm":
                    return new Projects.Fleet.FleetPage(Projects.Fleet.FleetSection.Alerts);
                case "FleetTransportForm":
                    return new Projects.Fleet.FleetPage(Projects.Fleet.FleetSection.Transport);
                case "FleetCostForm":
                    return new Projects.Fleet.FleetPage(Projects.Fleet.FleetSection.Cost);
                case "FleetAssignForm":
                    return new Projects.Fleet.FleetPage(Projects.Fleet.FleetSection.Assignments);
                case "FleetDriversForm":
                    return new Projects.Fleet.FleetPage(Projects.Fleet.FleetSection.Drivers);
                case "FleetFuelForm":
                    return new Projects.Fleet.FleetPage(Projects.Fleet.FleetSection.Fuel);
                case "FleetUtilForm":
                    return new Projects.Fleet.FleetPage(Projects.Fleet.FleetSection.Utilization);
                case "FleetServiceForm":
                    // FleetServiceForm maps to ServiceWorkOrders, and FleetLogForm above maps to
                    // MovementLog. In these cases the key and the enum name do not share wording.
                    return new Projects.Fleet.FleetPage(Projects.Fleet.FleetSection.ServiceWorkOrders);
                // ── Vehicle Inspection & Quality System ──
                // ONE consolidated page class (FleetInspectionPage) —
                // Today / History / Report tabs.
                case "FleetInspTodayForm":
                    return new Projects.Fleet.FleetInspectionPage(Projects.Fleet.FleetInspectionSection.Today);
                case "FleetInspLogForm":
                    return new Projects.Fleet.FleetInspectionPage(Projects.Fleet.FleetInspectionSection.History);
                case "FleetInspItemsForm":
                    // FleetInspItemsForm opens the Report section, while the log key opens
                    // History. The three inspection keys each pass a different
                    // FleetInspectionSection value.
                    return new Projects.Fleet.FleetInspectionPage(Projects.Fleet.FleetInspectionSection.Report);

                // ── Employee: Labor Camp Management ─────────────────
                // ONE consolidated page class (CampPage) — one tab per section.
                case "CampRoomsForm":   return new Employee.EmployeeCamp.CampPage(Employee.EmployeeCamp.CampSection.Rooms);
                // Ten camp keys build CampPage, spread over two blocks here plus CampDamagesForm
                // further down after the integration cases. Every one passes a different
                // CampSection value.
                case "CampTicketsForm": return new Employee.EmployeeCamp.CampPage(Employee.EmployeeCamp.CampSection.Tickets);
                case "CampExitForm":    return new Employee.EmployeeCamp.CampPage(Employee.EmployeeCamp.CampSection.Exit);

                // ── Employee: Labor Camp — unified single-page tabbed views
                case "CampForm":        return new Employee.EmployeeCamp.CampPage(Employee.EmployeeCamp.CampSection.Camps);
                case "CampSitesForm":   return new Employee.EmployeeCamp.CampPage(Employee.EmployeeCamp.CampSection.Sites);
                // CampInspectForm passes the Inspections section and CampChecklistForm passes
                // Checklists, so the keys are shortened forms of the enum names.
                case "CampTransferForm":   return new Employee.EmployeeCamp.CampPage(Employee.EmployeeCamp.CampSection.Transfer);
                case "CampInspectForm":    return new Employee.EmployeeCamp.CampPage(Employee.EmployeeCamp.CampSection.Inspections);
                case "CampComplianceForm": return new Employee.EmployeeCamp.CampPage(Employee.EmployeeCamp.CampSection.Compliance);
                case "CampChecklistForm":  return new Employee.EmployeeCamp.CampPage(Employee.EmployeeCamp.CampSection.Checklists);

                // ── Employee: Voice & Employee Engagement — ONE consolidated
                //   page class (EmployeeVoicePage), the same pattern as FleetPage/CampPage.
                case "VoiceSurveysForm":  return new Employee.EmployeeVoice.EmployeeVoicePage(Employee.EmployeeVoice.EmployeeVoiceSection.Surveys);
                // The voice entries build EmployeeVoicePage with Surveys, Results or Cases, one
                // section per key.
                case "VoiceResultsForm":  return new Employee.EmployeeVoice.EmployeeVoicePage(Employee.EmployeeVoice.EmployeeVoiceSection.Results);
                case "VoiceCasesForm":    return new Employee.EmployeeVoice.EmployeeVoicePage(Employee.EmployeeVoice.EmployeeVoiceSection.Cases);

                // ── HR › المساعد الذكي (AI Assistant) — admin governance ──
                case "AiSeatsForm":         return new AI.AiSeatsPage();

                // ── HR › المساعد الذكي (AI Assistant) — the user-facing chat surface ──
                case "AiAssistantForm":     return new AI.AiAssistantPage();

                // ── HR › المساعد الذكي (AI Assistant) — Project Intelligence ──
                case "AiProjectIntelForm":  return new AI.ProjectIntelPage();

                // ── HR › المساعد الذكي (AI Assistant) — the نظرة عامة (overview) dashboard ──
                case "AiReportsForm":       return new AI.AiReportsPage();

                // ── HR › التكاملات (Integration Hub) — ONE consolidated tabbed page class
                //   (IntegrationHubPage), one tab per section. ──
                case "IntKeysForm":     return new Integrations.IntegrationHubPage(Integrations.IntegrationHubSection.ApiKeys);
                // The four integration keys map to ApiKeys, Webhooks, DeliveryHistory and
                // Examples. IntLogForm and IntGuideForm do not spell their section names.
                case "IntHooksForm":    return new Integrations.IntegrationHubPage(Integrations.IntegrationHubSection.Webhooks);
                case "IntLogForm":      return new Integrations.IntegrationHubPage(Integrations.IntegrationHubSection.DeliveryHistory);
                case "IntGuideForm":    return new Integrations.IntegrationHubPage(Integrations.IntegrationHubSection.Examples);

                // CampDamagesForm belongs to the same CampPage family as the camp cases above,
                // with the Damages section, even though it sits after the integration entries.
                case "CampDamagesForm": return new Employee.EmployeeCamp.CampPage(Employee.EmployeeCamp.CampSection.Damages);

                // ── Recruitment: Job Postings ──────────────────────────
                case "CreateJobPostingForm":
                    // The job posting pages come from Recruitment.Recruitment2. ActivePostingsForm
                    // builds JobPostingsListPage.
                    return new Recruitment.Recruitment2.CreateJobPostingPage();

                case "ActivePostingsForm":
                    return new Recruitment.Recruitment2.JobPostingsListPage();

                case "PostingAnalyticsForm":
                    return new Recruitment.Recruitment2.PostingAnalyticsPage();

                // ── Recruitment: Candidates ────────────────────────────
                case "AddCandidateForm":
                    // The candidate pages, from adding through the talent pool, come from
                    // Recruitment.Recruitment3 and take no arguments.
                    return new Recruitment.Recruitment3.AddCandidatePage();

                case "CandidatesListForm":
                    return new Recruitment.Recruitment3.CandidatesListPage();

                case "ImportCVsForm":
                    return new Recruitment.Recruitment3.ImportCVsPage();

                case "CVJobMatchForm":
                    return new Recruitment.Recruitment3.CVJobMatchPage();

                case "SearchCandidatesForm":
                    return new Recruitment.Recruitment3.SearchCandidatesPage();

                case "TalentPoolForm":
                    return new Recruitment.Recruitment3.TalentPoolPage();

                // ── Recruitment: Interviews ────────────────────────────
                case "ScheduleInterviewForm":
                    // The interview pages are written with Recruitment.Recruitment4 even though
                    // that namespace is also imported by a using directive, so both ways of naming
                    // resolve to the same namespace here.
                    return new Recruitment.Recruitment4.ScheduleInterviewPage();

                case "InterviewCalendarForm":
                    return new Recruitment.Recruitment4.InterviewCalendarPage();

                case "EvaluationFormsForm":
                    // EvaluationFormsForm builds InterviewEvaluationPage.
                    return new Recruitment.Recruitment4.InterviewEvaluationPage();

                case "InterviewFeedbackForm":
                    return new Recruitment.Recruitment4.InterviewFeedbackPage();

                // ── Recruitment: Offers & Onboarding ───────────────────
                case "JobOffersForm":
                    // The offers, onboarding and pipeline pages come from Recruitment5, the same
                    // namespace as the requisitions and hiring-flow pages above.
                    return new Recruitment.Recruitment5.JobOffersListPage();

                case "OnboardingForm":
                    return new Recruitment.Recruitment5.OnboardingPage();

                case "HiringPipelineForm":
                    return new Recruitment.Recruitment5.HiringPipelinePage();

                // ── Recruitment: Reports ───────────────────────────────
                case "RecruitmentSummaryForm":
                    // The recruitment report pages come from Recruitment.Recruitment6.
                    return new Recruitment.Recruitment6.RecruitmentSummaryPage();

                case "SourceAnalysisForm":
                    return new Recruitment.Recruitment6.SourceAnalysisPage();

                case "TimeToHireForm":
                    return new Recruitment.Recruitment6.TimeToHirePage();

                case "CostPerHireForm":
                    return new Recruitment.Recruitment6.CostPerHirePage();

                // ── Training & Development ─────────
                case "TrainingCategoriesForm":
                    // Training categories and training types both use DefinitionPage with the same
                    // pair of colours. Only the key, the icon and the labels separate them.
                    return new DefinitionPage("training_categories", "📁", "#3B82F6", "#2563EB",
                        "تصنيفات التدريب", "Training Categories",
                        "إدارة تصنيفات التدريب", "Manage Training Categories",
                        "قائمة تصنيفات التدريب", "Training Categories List");

                case "TrainingTypesForm":
                    return new DefinitionPage("training_types", "🏷️", "#3B82F6", "#2563EB",
                        "أنواع التدريب", "Training Types",
                        "إدارة أنواع التدريب", "Manage Training Types",
                        "قائمة أنواع التدريب", "Training Types List");

                case "TrainingProvidersForm":
                    return new Training.Training1.TrainingProvidersPage();

                case "TrainingVenuesForm":
                    return new Training.Training1.TrainingVenuesPage();

                case "CreateCourseForm":
                    // The create-course entry passes an empty string to AddCoursePage. The
                    // employee training report further down passes one to EmployeeTrainingPage.
                    return new Training.Training2.AddCoursePage("");

                case "CoursesListForm":
                    return new Training.Training2.CoursesListPage();

                case "TrainingCalendarForm":
                    return new Training.Training2.TrainingCalendarPage();

                case "EnrollEmployeesForm":
                    return new Training.Training2.EnrollEmployeesPage();

                case "TrainingAttendanceForm":
                    return new Training.Training2.TrainingAttendancePage();

                case "TrainingRequestForm":
                    // The training request and approval pages come from Training.Training3.
                    // TrainingApprovalsForm and PendingTrainingApprovalsForm build two different
                    // classes.
                    return new Training.Training3.TrainingRequestsPage();

                case "TrainingApprovalsForm":
                    return new Training.Training3.TrainingApprovalsPage();

                case "PendingTrainingApprovalsForm":
                    return new Training.Training3.PendingApprovalsPage();

                case "TrainingBudgetForm":
                    return new Training.Training3.TrainingBudgetPage();

                case "TrainingSummaryForm":
                    // The training report pages come from Training.Training4.
                    // TrainingCostAnalysisForm builds CostAnalysisPage.
                    return new Training.Training4.TrainingSummaryPage();

                case "EmployeeTrainingReportForm":
                    return new Training.Training4.EmployeeTrainingPage("");

                case "TrainingCostAnalysisForm":
                    return new Training.Training4.CostAnalysisPage();

                case "TrainingEffectivenessForm":
                    return new Training.Training4.TrainingEffectivenessPage();

                // ==================================================
                //  Sales Representatives
                // ==================================================
                case "TerritoriesPage":
                    // The sales representative pages live in the lowercase salesreps namespace.
                    // salesreps1 holds territories and the visit and task types, salesreps2 reps,
                    // clients, targets and their imports, salesreps3 visits, tasks and evaluation,
                    // and salesreps4 the reports.
                    return new salesreps.salesreps1.TerritoriesPage();
                case "VisitTypesPage":
                    return new salesreps.salesreps1.VisitTypesPage();
                case "RepTaskTypesPage":
                    return new salesreps.salesreps1.RepTaskTypesPage();
                case "SalesRepsPage":
                    return new salesreps.salesreps2.SalesRepsPage();
                case "RepClientsPage":
                    return new salesreps.salesreps2.RepClientsPage();
                case "SalesTargetsPage":
                    return new salesreps.salesreps2.SalesTargetsPage();
                case "ImportSalesRepsForm":
                    return new salesreps.salesreps2.ImportSalesRepsPage();
                case "ImportRepClientsForm":
                    return new salesreps.salesreps2.ImportRepClientsPage();
                case "ClientVisitsPage":
                    return new salesreps.salesreps3.ClientVisitsPage();
                case "VisitTasksPage":
                    return new salesreps.salesreps3.VisitTasksPage();
                case "RepEvaluationPage":
                    return new salesreps.salesreps3.RepEvaluationPage();
                case "RecurringTaskTemplatesPage":
                    // The RecurringTaskTemplatesPage and MaintenanceForm keys sit inside the sales
                    // block but build pages from Work_Hub.Tools. The code writes out the full
                    // namespace for both.
                    return new Work_Hub.Tools.RecurringTaskTemplatesPage();
                case "MaintenanceForm":
                    return new Work_Hub.Tools.MaintenancePage();
                case "RepsReport":
                    return new salesreps.salesreps4.RepsReportPage();
                case "VisitsMap":
                    // The VisitsMap and RouteTracking keys build VisitsMapReportPage and
                    // LocationTrackingReportPage. These report keys carry no Form or Page suffix.
                    return new salesreps.salesreps4.VisitsMapReportPage();
                case "RouteTracking":
                    return new salesreps.salesreps4.LocationTrackingReportPage();
                case "VisitsReport":
                    return new salesreps.salesreps4.VisitsReportPage();
                case "VisitDurationReport":
                    return new salesreps.salesreps4.VisitDurationReportPage();
                case "VisitAchievementReport":
                    return new salesreps.salesreps4.VisitAchievementReportPage();
                case "TargetVsAchievementReport":
                    return new salesreps.salesreps4.TargetVsAchievementReportPage();
                case "TerritoryPerformanceReport":
                    return new salesreps.salesreps4.TerritoryPerformanceReportPage();
                case "RepEvaluationReport":
                    return new salesreps.salesreps4.RepEvaluationReportPage();

                // ==================================================
                //  Project Management System — إعداد المشاريع
                // ==================================================
                case "ProjectCategoriesPage":
                    // The project setup pages come from Projects.Projects1. The project, phase and
                    // team pages that follow come from Projects2.
                    return new Projects.Projects1.ProjectCategoriesPage();
                case "TaskPrioritiesPage":
                    return new Projects.Projects1.TaskPrioritiesPage();
                case "ProjectStatusesPage":
                    return new Projects.Projects1.ProjectStatusesPage();

                // ==================================================
                //  Project Management System — قاعدة بيانات المشاريع
                // ==================================================
                case "ProjectsPage":
                    return new Projects.Projects2.ProjectsPage();
                case "ProjectPhasesPage":
                    return new Projects.Projects2.ProjectPhasesPage();
                case "ProjectTeamPage":
                    return new Projects.Projects2.ProjectTeamPage();

                // ==================================================
                //  Project Management System — إدارة المهام
                // ==================================================
                case "TasksPage":
                    // The task, progress, manpower, transfer and import pages all come from
                    // Projects.Projects3.
                    return new Projects.Projects3.TasksPage();
                case "TaskProgressPage":
                    return new Projects.Projects3.TaskProgressPage();
                case "ManpowerPlanning":
                    return new Projects.Projects3.ManpowerPlanningPage();
                case "ManpowerAssignment":
                    return new Projects.Projects3.ManpowerAssignmentPage();
                case "TransferRequestsForm":
                    return new Projects.Projects3.TransferRequestsPage();
                case "ImportProjectsForm":
                    return new Projects.Projects3.ImportProjectsPage();

                // ==================================================
                //  Project Management System — المستحقات المالية
                // ==================================================
                case "ProjectReceivablesPage":
                    // The receivables, funding request and receipt voucher pages come from
                    // Projects.Projects5.
                    return new Projects.Projects5.ProjectReceivablesPage();
                case "ProjectFundingRequestsPage":
                    return new Projects.Projects5.ProjectFundingRequestsPage();
                case "ProjectReceiptVouchersPage":
                    return new Projects.Projects5.ProjectReceiptVouchersPage();

                // ==================================================
                //  لوحة الإدارة التنفيذية, مركز الإنذارات,
                //  تقييم أداء المهندسين
                // ==================================================
                case "ExecutiveDashboardPage":
                    // The executive dashboard, alerts and engineer evaluation pages come from
                    // Projects.Projects10.
                    return new Projects.Projects10.ExecutiveDashboardPage();
                case "ExecAlertsPage":
                    return new Projects.Projects10.ExecAlertsPage();
                case "EngineerEvaluationPage":
                    return new Projects.Projects10.EngineerEvaluationPage();

                // ==================================================
                //  نظام التكاليف والمتابعة المالية
                // ==================================================
                case "CostBudgetPage":
                    // The cost budget, actuals, commitments, variation order and cash flow pages
                    // come from Projects.Projects8. The cost categories lookup after them comes
                    // from Projects6.
                    return new Projects.Projects8.CostBudgetPage();
                case "CostActualsPage":
                    return new Projects.Projects8.CostActualsPage();
                case "CostCommitmentsPage":
                    return new Projects.Projects8.CostCommitmentsPage();
                case "VariationOrdersPage":
                    return new Projects.Projects8.VariationOrdersPage();
                case "CashFlowPage":
                    return new Projects.Projects8.CashFlowPage();
                case "CostCategoriesPage":
                    // SiteLookupPage is built by ten cases in this switch. Its argument list
                    // differs from DefinitionPage: a string key, then a short prefix ending in a
                    // hyphen such as "CC-", an icon, two hex colours, and Arabic and English
                    // titles and descriptions, with no list heading.
                    return new Projects.Projects6.SiteLookupPage("cost_categories", "CC-", "🏷️", "#0EA5E9", "#0284C7",
                        "فئات التكلفة", "Cost Categories", "تصنيف بنود التكلفة في المشاريع", "Classification of project cost items");

                // ==================================================
                //  التسعير والعروض, النظام المالي
                // ==================================================
                case "PricingQuotesPage":
                    return new Projects.Projects9.PricingQuotesPage();
                case "PricingBoqPage":
                    return new Projects.Projects9.PricingBoqPage();
                // المناقصات والعقود (Unified Tender Pricing Hub) +
                // النظام المالي (Contracts & Progress Claims — المستخلصات)
                case "TenderPricingPage":
                    // The tender pricing, contract and progress claim pages come from
                    // Projects.Projects11. They are placed between Projects9 pricing entries.
                    return new Projects.Projects11.TenderPricingPage();
                case "ContractsPage":
                    return new Projects.Projects11.ContractsPage();
                case "ProgressClaimsPage":
                    return new Projects.Projects11.ProgressClaimsPage();
                case "PricingIndirectCostsPage":
                    return new Projects.Projects9.PricingIndirectCostsPage();
                case "PricingMaterialsPage":
                    return new Projects.Projects9.PricingMaterialsPage();
                case "PricingLaborPage":
                    return new Projects.Projects9.PricingLaborPage();
                case "PricingCategoriesPage":
                    // The pricing categories lookup passes "PC-" as its prefix. Each
                    // SiteLookupPage case here uses its own prefix string.
                    return new Projects.Projects6.SiteLookupPage("pricing_categories", "PC-", "🏷️", "#8B5CF6", "#7C3AED",
                        "فئات التسعير", "Pricing Categories", "تصنيف بنود جدول الكميات", "Classification of BOQ items");

                // ==================================================
                //  جدولة المشاريع والبرنامج الزمني
                // ==================================================
                case "SchedulePage":
                    // The schedule, Gantt, milestone and weekly update pages come from
                    // Projects.Projects7. The activity types lookup uses SiteLookupPage from
                    // Projects6.
                    return new Projects.Projects7.SchedulePage();
                case "ScheduleGanttPage":
                    return new Projects.Projects7.ScheduleGanttPage();
                case "ScheduleMilestonesPage":
                    return new Projects.Projects7.ScheduleMilestonesPage();
                case "ScheduleWeeklyUpdatePage":
                    return new Projects.Projects7.ScheduleWeeklyUpdatePage();
                case "ScheduleActivityTypesPage":
                    return new Projects.Projects6.SiteLookupPage("schedule_activity_types", "AT-", "🏷️", "#8B5CF6", "#7C3AED",
                        "أنواع الأنشطة", "Activity Types", "تصنيف أنشطة البرنامج الزمني", "Classification of schedule activities");

                // ==================================================
                //  إدارة موقع المشروع واليوميات الميدانية
                // ==================================================
                case "SiteDailyReportPage":
                    // The site daily report, labor, equipment, progress, inspection, NCR, safety,
                    // obstacle, photo, meeting, consultant visit and handover pages all come from
                    // Projects.Projects6, the same namespace as SiteLookupPage.
                    return new Projects.Projects6.SiteDailyReportPage();
                case "SiteDailyLaborPage":
                    return new Projects.Projects6.SiteDailyLaborPage();
                case "SiteDailyEquipmentPage":
                    return new Projects.Projects6.SiteDailyEquipmentPage();
                case "SiteWorkProgressPage":
                    return new Projects.Projects6.SiteWorkProgressPage();
                case "SiteInspectionRequestsPage":
                    return new Projects.Projects6.SiteInspectionRequestsPage();
                case "SiteNcrPage":
                    return new Projects.Projects6.SiteNcrPage();
                case "SiteSafetyPage":
                    return new Projects.Projects6.SiteSafetyPage();
                case "SiteObstaclesPage":
                    return new Projects.Projects6.SiteObstaclesPage();
                case "SitePhotosPage":
                    return new Projects.Projects6.SitePhotosPage();
                case "SiteMeetingsPage":
                    return new Projects.Projects6.SiteMeetingsPage();
                case "SiteConsultantVisitsPage":
                    return new Projects.Projects6.SiteConsultantVisitsPage();
                case "SiteHandoversPage":
                    return new Projects.Projects6.SiteHandoversPage();

                // ==================================================
                //  إدارة مهندسي المشاريع (HR)
                // ==================================================
                case "ProjectEngineersPage":
                    return new Projects.Projects6.ProjectEngineersPage();
                case "EngineerRolesPage":
                    // The engineer roles lookup shares the HR engineers block with
                    // ProjectEngineersPage and uses the "ER-" prefix.
                    return new Projects.Projects6.SiteLookupPage("engineer_roles", "ER-", "🎖️", "#0EA5E9", "#0284C7",
                        "أدوار المهندسين", "Engineer Roles", "تصنيف أدوار مهندسي المشاريع", "Classification of project engineer roles");

                // ==================================================
                //  Setup & Configuration / Reference Data System
                // ==================================================
                case "MeasurementUnitsPage":
                    // The six reference-data lookups that start here all use SiteLookupPage. Each
                    // passes its own key, prefix, icon, colours and bilingual texts.
                    return new Projects.Projects6.SiteLookupPage("measurement_units", "UOM-", "📐", "#0EA5E9", "#0284C7",
                        "وحدات القياس", "Measurement Units", "وحدات الكميات المستخدمة في الموقع والتسعير", "Units used for quantities and pricing");
                case "SiteInspectionTypesPage":
                    return new Projects.Projects6.SiteLookupPage("site_inspection_types", "IT-", "🔍", "#3B82F6", "#2563EB",
                        "أنواع الفحص", "Inspection Types", "أنواع طلبات الفحص والاعتماد", "Types of inspection and approval requests");
                case "SiteObstacleCategoriesPage":
                    return new Projects.Projects6.SiteLookupPage("site_obstacle_categories", "OC-", "⛔", "#EF4444", "#B91C1C",
                        "فئات العوائق", "Obstacle Categories", "تصنيف أسباب العوائق والتأخيرات", "Categories of obstacles and delays");
                case "SiteMeetingTypesPage":
                    return new Projects.Projects6.SiteLookupPage("site_meeting_types", "MT-", "🗒️", "#0EA5E9", "#0284C7",
                        "أنواع الاجتماعات", "Meeting Types", "أنواع اجتماعات ومحاضر الموقع", "Types of site meetings and minutes");
                case "SiteWeatherTypesPage":
                    return new Projects.Projects6.SiteLookupPage("site_weather_types", "WT-", "🌤️", "#06B6D4", "#0891B2",
                        "حالات الطقس", "Weather Types", "حالات الطقس المسجلة في التقرير اليومي", "Weather conditions logged in the daily report");
                case "SiteEquipmentStatusesPage":
                    return new Projects.Projects6.SiteLookupPage("site_equipment_statuses", "ES-", "🚜", "#14B8A6", "#0D9488",
                        "حالات المعدات", "Equipment Statuses", "حالات تشغيل المعدات في الموقع", "Operating statuses of site equipment");

                // ==================================================
                //  Project Management System — التقارير والمتابعة
                // ==================================================
                case "ProjectsSummaryReport":
                    // The project summary, task, manpower cost, overdue task and task performance
                    // reports come from Projects.Projects4.
                    return new Projects.Projects4.ProjectsSummaryReportPage();

                case "TasksReport":
                    return new Projects.Projects4.TasksReportPage();

                case "ManpowerCostReport":
                    return new Projects.Projects4.ManpowerCostReportPage();

                // New Reports
                case "ExecutiveReportForm":
                    return new Projects.Projects4.ExecutiveReportPage();

                case "BudgetCompareReportForm":
                    // PeriodSheetsReportPage comes from Payroll.Payroll4 even though it is reached
                    // from the project reports block. Its string, "budget", "costing" or
                    // "timesheet", is the only difference between the three entries.
                    return new Payroll.Payroll4.PeriodSheetsReportPage("budget");

                case "CostingReportForm":
                    return new Payroll.Payroll4.PeriodSheetsReportPage("costing");

                case "TimesheetReportForm":
                    return new Payroll.Payroll4.PeriodSheetsReportPage("timesheet");

                case "OverdueTasksReport":
                    return new Projects.Projects4.OverdueTasksReportPage();

                case "EmpTasksPerformanceReport":
                    return new Projects.Projects4.EmpTasksPerformanceReportPage();

                // ==================================================
                //  Performance Management System
                // ==================================================
                case "KPICategoriesForm":
                    // KPI categories use DefinitionPage with the same ten-argument shape as the HR
                    // definition lists.
                    return new DefinitionPage("kpi_categories", "📊", "#F97316", "#EA580C",
                        "فئات مؤشرات الأداء", "KPI Categories",
                        "إدارة فئات مؤشرات الأداء", "Manage KPI categories",
                        "قائمة فئات مؤشرات الأداء", "KPI Categories List");

                case "KPILibraryForm":
                    // The KPI library, templates, cycles and rating scales come from
                    // Performance.Performance1. The goal pages below come from Performance2.
                    return new Performance.Performance1.KPILibraryPage();

                case "ReviewTemplatesForm":
                    return new Performance.Performance1.ReviewTemplatesPage();

                case "ReviewCyclesForm":
                    return new Performance.Performance1.ReviewCyclesPage();

                case "RatingScalesForm":
                    return new Performance.Performance1.RatingScalesPage();

                case "SetGoalsForm":
                    return new Performance.Performance2.EmployeeGoalsPage();

                case "MyGoalsForm":
                    // MyGoalsForm builds SingleEmployeeGoalsPage with the string "0", while
                    // SetGoalsForm builds EmployeeGoalsPage with no argument.
                    return new Performance.Performance2.SingleEmployeeGoalsPage("0");

                // ── Performance: Goal Cascading & Coaching ─
                case "TeamManagement":
                    return new Performance.Performance2.TeamManagementPage();

                case "TeamGoalsForm":
                    return new Performance.Performance2.TeamGoalsPage();

                case "GoalTrackingForm":
                    return new Performance.Performance2.GoalTrackingPage();

                case "DepartmentGoalsForm":
                    return new Performance.Performance2.DepartmentGoalsPage();

                case "CreateReviewForm":
                    // CreateReviewForm passes an empty string to CreateReviewPage. The pending
                    // reviews page takes no argument.
                    return new Performance.Performance3.CreateReviewPage("");

                case "PendingReviewsForm":
                    return new Performance.Performance3.PendingReviewsPage();

                // ── Performance: Performance Reports ───────
                case "PerformanceSummaryForm":
                    return new Performance.Performance4.PerformanceSummaryPage();

                case "IndividualPerformanceForm":
                    return new Performance.Performance4.IndividualReportPage();

                case "DeptPerformanceForm":
                    // The class name here ends in Pages, and the case only compiles with that
                    // exact spelling.
                    return new Performance.Performance4.DepartmentReportPages();

                case "TeamReviewsForm":
                    return new Performance.Performance4.TeamReportPage();

                case "PerformanceTrendForm":
                    return new Performance.Performance4.TrendAnalysisPage();

                case "TopPerformersForm":
                    return new Performance.Performance4.TopPerformersPage();

                // ==================================================
                //  Organization Management
                // ==================================================
                case "OrgChartForm":
                    // The org chart comes from Organization.Organization1, while the staffing and
                    // vacancy reports come from Organization2. StaffingReportForm builds
                    // WorkforceReportPage.
                    return new Organization.Organization1.OrgChartPage();

                case "StaffingReportForm":
                    return new Organization.Organization2.WorkforceReportPage();

                case "VacancyReportForm":
                    return new Organization.Organization2.VacancyReportPage();

                // ==================================================
                //  Settings / Admin
                // ==================================================
                case "AddUserForm":
                    // AddUserForm opens UsersManagementPage, the same class a users list entry
                    // would build. No separate add form is constructed.
                    return new Work_Hub.Windows.Setting.UsersManagementPage();

                case "ActivityLogForm":
                    return new Work_Hub.Windows.Setting.ActivityLogPage();

                case "CompanyProfileForm":
                    return new Work_Hub.Windows.Setting.CompanyProfilePage();

                case "LogoBrandingForm":
                    return new Work_Hub.Windows.Setting.LogoBrandingPage();

                case "CompanyDocumentsForm":
                    return new Work_Hub.Windows.Setting.CompanyDocumentsPage();

                case "CompanyPoliciesForm":
                    return new Work_Hub.Windows.Setting.CompanyPoliciesPage(false);

                case "RegionalSettingsForm":
                    // RegionalSettingsWindow and the other Window-named types below leave this
                    // method through its UserControl return type. Each must therefore convert to
                    // UserControl, even though the desktop class itself derives from Window.
                    return new Work_Hub.Windows.RegionalSettingsWindow();

                case "EmailSettingsForm":
                    return new Work_Hub.Windows.EmailSettingsWindow();

                case "NotificationSettingsForm":
                    return new Work_Hub.Windows.NotificationSettingsWindow();

                case "ManualSyncForm":
                    // ManualSyncPage is the last Setting page before the sales distribution
                    // entries. All of those come from the SalesDist namespace.
                    return new Work_Hub.Windows.Setting.ManualSyncPage();

                // ── مبيعات التوزيع، إعدادات شاشة التطبيق المحمول
                // └ والتحكم في الدخول الموحّد SSO ─────────────
                case "SdOrdersForm":
                    // The seven SalesDist entries, from orders through settings, build
                    // parameterless page classes that share an Sd prefix with their keys.
                    return new SalesDist.SdOrdersPage();

                case "SdCollectionsForm":
                    return new SalesDist.SdCollectionsPage();

                case "SdReturnsForm":
                    return new SalesDist.SdReturnsPage();

                case "SdBalancesForm":
                    return new SalesDist.SdBalancesPage();

                case "SdDashboardForm":
                    return new SalesDist.SdDashboardPage();

                case "SdProductsForm":
                    return new SalesDist.SdProductsPage();

                case "SdSettingsForm":
                    return new SalesDist.SdSettingsPage();

                case "MobileScreensForm":
                    // The mobile screens and SSO settings pages come from Work_Hub.Windows.Setting
                    // and are written with the full namespace, like the other settings pages.
                    return new Work_Hub.Windows.Setting.MobileScreensPage();

                case "SsoSettingsForm":
                    return new Work_Hub.Windows.Setting.SsoSettingsPage();

                case "BackupNowForm":
                    // Backup, restore, user guide, FAQ, contact support and about are all
                    // Window-named types from Work_Hub.Windows, returned as UserControl like the
                    // regional settings entries.
                    return new Work_Hub.Windows.BackupNowWindow();

                case "RestoreDataForm":
                    return new Work_Hub.Windows.RestoreDataWindow();

                case "UserGuideForm":
                    return new Work_Hub.Windows.UserGuideWindow();

                case "FAQForm":
                    return new Work_Hub.Windows.FAQWindow();

                case "ContactSupportForm":
                    return new Work_Hub.Windows.ContactSupportWindow();

                case "AboutForm":
                    return new Work_Hub.Windows.AboutWindow();

                // This branch is reached for any name not listed and for null. The reconciliation
                // batch has already run by this point, so even a lookup that produces no page has
                // sent the employees updates to the database.
                default:
                    return null;
            }
        }
    }

}
